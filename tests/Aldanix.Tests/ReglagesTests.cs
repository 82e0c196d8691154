/*
 * Tests Parametres and the objects around it without the shared page bench. The tests cover saving
 * and reloading, how an API domain's source is resolved, per-account "seen" marks, and the layout
 * editor's per-account storage. The last test builds its own bUnit context around a hand-made
 * simulated API and session, so it can switch the connected account with Mettre.
 */
using Bunit;
using garnevan.sydario.com.Components.Grimoire;
using garnevan.sydario.com.Services;
using garnevan.sydario.com.Services.Api;
using garnevan.sydario.com.Services.Api.Simulation;
using garnevan.sydario.com.Services.Lcu;
using Microsoft.Extensions.DependencyInjection;

namespace garnevan.sydario.com.Tests;

public class ReglagesTests
{
	[Fact]
	public void Parametres_enregistres_se_relisent_et_signalent_la_modification()
	{
		var p = Parametres.Charger();
		var signale = false;
		// Modifies must fire when Enregistrer saves.
		p.Modifies += () => signale = true;
		p.Theme = "nuit";
		p.SourcesApi["cartes"] = DomainesApi.Simulation;
		p.Enregistrer();

		Assert.True(signale);
		Assert.StartsWith(Environnement.Donnees, Parametres.DossierDonnees);
		var relu = Parametres.Charger();
		Assert.Equal("nuit", relu.Theme);
		Assert.Equal(DomainesApi.Simulation, relu.SourcesApi["cartes"]);
	}

	[Fact]
	public void Hors_demonstration_un_domaine_en_ligne_va_au_serveur_les_autres_sont_bientot()
	{
		var p = new Parametres();
		// Uses the first online domain and the first offline one. A fresh Parametres must send the
		// online domain to the server even without an entry for it.
		var enLigne = DomainesApi.Tous.First(d => d.EnLigne).Cle;
		var horsLigne = DomainesApi.Tous.First(d => !d.EnLigne).Cle;
		p.SourcesApi[horsLigne] = DomainesApi.Simulation;

		Assert.Equal(DomainesApi.Serveur, DomainesApi.Source(p, enLigne));
		// The offline domain forced to Simulation still resolves to Bientot, and so does an
		// unknown key.
		Assert.Equal(DomainesApi.Bientot, DomainesApi.Source(p, horsLigne));
		Assert.Equal(DomainesApi.Bientot, DomainesApi.Source(p, "inconnu"));
	}

	[Fact]
	public void Marquer_vu_ne_compte_qu_une_fois_par_compte_et_jamais_sans_compte()
	{
		var p = new Parametres();
		// MarquerVu returns true only the first time for an account and key. Account 0 is never
		// marked, and a mark for account 7 does not show for account 8.
		Assert.True(p.MarquerVu(7, "accueil"));
		Assert.False(p.MarquerVu(7, "accueil"));
		Assert.False(p.MarquerVu(0, "accueil"));
		Assert.True(p.EstVu(7, "accueil"));
		Assert.False(p.EstVu(8, "accueil"));
	}

	// L'éditeur de disposition enregistre ce que le script lui envoie sous le compte connecté,
	// et redonne au script, à chaque changement de compte, la disposition de ce compte-là.
	[Fact]
	public async Task La_disposition_se_garde_par_compte()
	{
		var p = new Parametres();
		var api = new ApiBriberixSimulee(new SurveillantLol(p, new DataDragon()));
		var moi = (await api.ConnexionAsync(new DemandeConnexion("demo@sydario.com", "secret", "7j", new Appareil("1", "test")))).Utilisateur;
		// A second account made by copying the first with the next id.
		var autre = moi with { Id = moi.Id + 1 };
		var session = new SessionBriberix(api, new CoffreJetons(), p, new SansNotification());
		session.Mettre(moi);
		using var ctx = new BunitContext();
		// Loose mode makes JavaScript calls that were not set up return a default instead of
		// failing.
		ctx.JSInterop.Mode = JSRuntimeMode.Loose;
		ctx.Services.AddSingleton(session).AddSingleton(p).AddSingleton(new CanevasEtat());
		var editeur = ctx.Render<EditeurDisposition>();

		// Saves "a" under the first account, switches, saves "b" under the second, then switches
		// back.
		editeur.Instance.Enregistrer("{\"actif\":\"a\"}");
		await editeur.InvokeAsync(() => session.Mettre(autre));
		editeur.Instance.Enregistrer("{\"actif\":\"b\"}");
		await editeur.InvokeAsync(() => session.Mettre(moi));

		// The first account's layout is read back from disk; the second is checked in the
		// in-memory instance.
		Assert.Equal("{\"actif\":\"a\"}", Parametres.Charger().Dispositions[moi.Id.ToString()]);
		Assert.Equal("{\"actif\":\"b\"}", p.Dispositions[autre.Id.ToString()]);
		var departs = ctx.JSInterop.Invocations["briberixDisposition.demarrer"].Select(i => i.Arguments[1]);
		// Arguments[1] of each start call is the layout handed to the script: null at the first
		// render, null for the second account, which has nothing saved yet, then "a" on the way
		// back.
		Assert.Equal(new object?[] { null, null, "{\"actif\":\"a\"}" }, departs);
	}
}

/// <summary>Les notifications, qu'un test n'affiche pas.</summary>
sealed class SansNotification : INotificateur
{
	/// <summary>
	/// Discards every notification.
	/// </summary>
	public void Afficher(string titre, string message, Uri? ouvrir = null) { }
}
