/*
 * Checks the simulated server's rules through the mixed API in fully simulated mode. Connecte
 * builds a fresh API and logs in the demo account, so each test starts from its own state. Refus
 * awaits a call expected to throw ApiErreur and returns its Code, so every refusal is checked by
 * its code rather than its message.
 */
using garnevan.sydario.com.Services;
using garnevan.sydario.com.Services.Api;
using garnevan.sydario.com.Services.Api.Simulation;
using garnevan.sydario.com.Services.Lcu;

namespace garnevan.sydario.com.Tests;

/// <summary>Les règles du serveur simulé, par <see cref="ApiBriberixMixte"/> en mode démo, tout simulé.</summary>
public class SimulationTests
{
	/// <summary>
	/// The same device is sent with every request.
	/// </summary>
	static readonly Appareil Poste = new("1", "test");

	static async Task<IApiBriberix> Connecte()
	{
		var p = Environnement.ToutSimule();
		IApiBriberix api = Environnement.Api(p);
		await api.ConnexionAsync(new DemandeConnexion("demo@sydario.com", "secret", "7j", Poste));
		return api;
	}

	/// <summary>
	/// The caller creates the task, so the call has already started when it gets here; ThrowsAsync
	/// only awaits it.
	/// </summary>
	static async Task<string> Refus(Task action) => (await Assert.ThrowsAsync<ApiErreur>(() => action)).Code;

	[Fact]
	public async Task Inscription_puis_connexion_et_leurs_refus()
	{
		var api = await Connecte();
		// An empty password gives identifiants_invalides. A username with a space and capitals
		// gives nom_invalide.
		Assert.Equal("identifiants_invalides", await Refus(api.ConnexionAsync(new DemandeConnexion("demo@sydario.com", "", "7j", Poste))));
		Assert.Equal("nom_invalide", await Refus(api.InscriptionAsync(new DemandeInscription("Nom Faux", "a@b.c", "motdepasse", "A", "B", "fr", "", Poste))));

		var r = await api.InscriptionAsync(new DemandeInscription("nouvelle", "n@b.ca", "motdepasse", "Anne", "Roy", "fr", "", Poste));
		// A new account starts with no roles chosen, so creating a team is refused with
		// barriere_roles.
		Assert.Equal(("nouvelle", false), (r.Utilisateur.NomUtilisateur, r.Utilisateur.RolesChoisis));
		Assert.Equal("barriere_roles", await Refus(api.CreerEquipeAsync(new NouvelleEquipe("Les Neuves", "NEU", ""))));

		r = await api.ConnexionAsync(new DemandeConnexion("demo@sydario.com", "secret", "7j", Poste));
		// Tokens from the simulation start with "sim-".
		Assert.StartsWith("sim-", r.Jeton);
		Assert.Equal("Les Hiboux", r.Utilisateur.EquipeActive.Nom);
	}

	[Fact]
	public async Task Une_equipe_se_cree_invite_et_seul_son_capitaine_la_gere()
	{
		var api = await Connecte();
		var e = await api.CreerEquipeAsync(new NouvelleEquipe("Les Chouettes", "cho", "Nouvelle"));
		// The tag "cho" comes back as "CHO", and the creator is the only member and captain. A
		// name that differs only by case is refused as nom_pris.
		Assert.Equal(("CHO", true), (e.Equipe.Tag, e.Membres.Single().Capitaine));
		Assert.Equal("nom_pris", await Refus(api.CreerEquipeAsync(new NouvelleEquipe("les chouettes", "CH2", ""))));

		e = await api.InviterJoueurAsync(e.Equipe.Id, "renard_fou");
		Assert.Equal("renard_fou", e.InvitationsEnvoyees!.Single().Joueur.NomUtilisateur);
		// The same player, given this time with different case and a # suffix, counts as already
		// invited.
		Assert.Equal("deja_invite", await Refus(api.InviterJoueurAsync(e.Equipe.Id, "Renard_Fou#QC8")));

		var hiboux = (await api.MesEquipesAsync()).Single(m => m.Equipe.Nom == "Les Hiboux").Equipe.Id;
		var autre = (await api.GestionEquipeAsync(hiboux)).Membres.First(m => !m.Capitaine).Joueur.Id;
		// After captaincy passes to a member of the demo team who is not captain, regenerating the
		// team code is refused with pas_capitaine.
		await api.CederCapitanatAsync(hiboux, autre);
		Assert.Equal("pas_capitaine", await Refus(api.RegenererCodeEquipeAsync(hiboux)));
	}

	[Fact]
	public async Task Une_recherche_se_publie_une_par_joueur_et_celle_d_un_autre_se_repond()
	{
		var api = await Connecte();
		var n = new NouvelleRecherche("flex", 2, "mid", ["top", "adc"], "h1", "", "", "Ce soir");
		await api.PublierRechercheAsync(n);
		// The second publication leaves a single listing for the author, with the id returned
		// last. The same request in mode "solo" is refused with code "nb".
		var mienne = await api.PublierRechercheAsync(n with { Note = "Demain" });
		Assert.Equal("nb", await Refus(api.PublierRechercheAsync(n with { Mode = "solo" })));

		var toutes = await api.RecherchesAsync();
		Assert.Equal(mienne.Id, Assert.Single(toutes, r => r.Auteur.Id == mienne.Auteur.Id).Id);
		var autre = toutes.First(r => r.Auteur.Id != mienne.Auteur.Id);
		// Answering one's own listing gives sa_recherche. Answering the same listing twice gives
		// deja_repondu.
		Assert.Equal("sa_recherche", await Refus(api.RepondreRechercheAsync(mienne.Id, "top")));
		var repondue = await api.RepondreRechercheAsync(autre.Id, "adc");
		Assert.Equal("adc", repondue.Reponses.Single().Poste);
		Assert.Equal("deja_repondu", await Refus(api.RepondreRechercheAsync(autre.Id, "adc")));
	}

	[Fact]
	public async Task Un_scrim_se_propose_se_reserve_et_s_annule_par_son_hote()
	{
		var api = await Connecte();
		// A scrim set for the current moment is refused with "date". One three hours ahead opens;
		// its host cannot reserve it but can cancel it.
		Assert.Equal("date", await Refus(api.PublierScrimAsync(new NouveauScrim(DateTimeOffset.UtcNow, "bo1", ""))));
		var s = await api.PublierScrimAsync(new NouveauScrim(DateTimeOffset.UtcNow.AddHours(3), "bo1", "Pratique"));
		Assert.Equal(("ouvert", false, true), (s.Etat, s.Peut.Reserver, s.Peut.Annuler));

		var ouvert = (await api.ScrimsAsync()).First(x => x.Hote.Id != s.Hote.Id);
		// Reserving another team's open scrim makes the demo team its guest. The guest cannot
		// cancel it, and a "Scrim réservé" notification appears.
		var reserve = await api.ReserverScrimAsync(ouvert.Id);
		Assert.Equal(("reserve", s.Hote.Id), (reserve.Etat, reserve.Invite.Id));
		Assert.Equal("annulation_impossible", await Refus(api.AnnulerScrimAsync(reserve.Id)));
		Assert.Contains((await api.NotificationsAsync()).Elements, m => m.Titre == "Scrim réservé");

		// Cancelling one's own scrim marks it annule and removes it from the list.
		Assert.Equal("annule", (await api.AnnulerScrimAsync(s.Id)).Etat);
		Assert.DoesNotContain(await api.ScrimsAsync(), x => x.Id == s.Id);
	}

	[Fact]
	public async Task Mes_disponibilites_prennent_chaque_sorte_de_la_grille()
	{
		var api = await Connecte();
		// A slot on day 1, from 18:00 to 21:00, accepts all four kinds and keeps them in order.
		// The kind "aram" is refused with sorte_invalide.
		var d = await api.ModifierMesDisponibilitesAsync(new Disponibilites([new Creneau(1, "18:00", "21:00", ["duo", "3v3", "5v5", "coaching"])], []));
		Assert.Equal(["duo", "3v3", "5v5", "coaching"], d.Creneaux.Single().Sortes);
		Assert.Equal("sorte_invalide", await Refus(api.ModifierMesDisponibilitesAsync(new Disponibilites([new Creneau(1, "18:00", "21:00", ["aram"])], []))));
	}
}
