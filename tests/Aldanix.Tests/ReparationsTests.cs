/*
 * Checks fixes to the pages in demo mode, with everything simulated. InitializeAsync points
 * Reglages.DossierLol at a fresh folder before the base initialization. Only the lobby test starts
 * a simulated client in that folder, so DisposeAsync disposes a client only if one was started.
 */
using Bunit;
using ClientLol;
using garnevan.sydario.com.Components.Pages;
using garnevan.sydario.com.Services;
using garnevan.sydario.com.Services.Api;
using garnevan.sydario.com.Services.Lcu;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.DependencyInjection;

namespace garnevan.sydario.com.Tests;

/// <summary>
/// Les écarts vus en essayant l'application, par ses pages et ses services, en mode démo,
/// tout simulé : la session démarre avant toute connexion, comme l'application, puis le compte démo entre.
/// </summary>
[Collection(nameof(PagesTests))]
public class ReparationsTests : BancPages
{
	readonly string _dossierLol = Path.Combine(Environnement.Donnees, "lol-" + Guid.NewGuid().ToString("N"));
	ClientSimule? _client;

	public override Task InitializeAsync()
	{
		Reglages.DossierLol = _dossierLol;
		return base.InitializeAsync();
	}

	public override async Task DisposeAsync()
	{
		if (_client is not null) await _client.DisposeAsync();
	}

	[Fact]
	public void Les_lices_ont_le_referentiel_du_demarrage_et_gardent_la_date_choisie()
	{
		var cut = Render<Lices>();
		// The click sits inside WaitForAssertion, so it is retried until the button exists.
		cut.WaitForAssertion(() => cut.FindAll("button").First(b => b.TextContent.Contains("Proposer un scrim")).Click(), Delai);
		// Once the startup referential is loaded, the form's select must offer three options.
		Assert.Equal(3, cut.Find("form.formulaire select").QuerySelectorAll("option").Length);
		cut.Find("input[type=datetime-local]").Change("2027-01-16T20:30:00");
		cut.Find("form.formulaire").Submit();
		// The chosen time must appear in the list formatted as ", 20:30".
		cut.WaitForAssertion(() => Assert.Contains(", 20:30", cut.Markup), Delai);
	}

	[Fact]
	public void Les_lois_donnent_le_titre_puis_la_version()
	{
		var cut = Render<Lois>();
		cut.WaitForAssertion(() => Assert.Equal(["Règlements des compétitions", "Conditions d'utilisation"], cut.FindAll("li strong").Select(e => e.TextContent)), Delai);
		// The version follows the title in its own span.
		Assert.Equal("· version 3.0", cut.Find("li .sous-texte").TextContent);
	}

	[Fact]
	public async Task Apres_la_deuxieme_etape_le_compte_porte_la_2fa()
	{
		// The 2FA account answers the login with a challenge, and the code given here completes it
		// in the simulation.
		var defi = (await Api.ConnexionAsync(new DemandeConnexion("demo2fa@sydario.com", "secret", "7j", new Appareil("1", "test")))).Defi!;
		var moi = (await Api.ConnexionCodeAsync(defi, "123456", false)).Utilisateur;
		// Both the flag and the "2fa" step must be set on the returned account.
		Assert.True(moi.DeuxFacteurs && moi.Etapes.Single(e => e.Cle == "2fa").Faite);
	}

	[Fact]
	public void L_infolettre_mene_aux_ecrans_de_l_application()
	{
		var cut = Render<InfolettrePage>();
		cut.WaitForAssertion(() => cut.FindAll("button").First(b => b.TextContent == "Ouvrir le palmarès").Click(), Delai);
		// The button must navigate to a URI ending in /palmares.
		Assert.EndsWith("/palmares", Services.GetRequiredService<NavigationManager>().Uri);
	}

	[Fact]
	public void La_confrerie_publique_montre_le_blason_de_l_equipe()
	{
		var cut = Render<ConfreriePublique>(p => p.Add(c => c.Slug, "braises-du-nord"));
		// The crest in the header must show the team's tag, "BDN".
		cut.WaitForAssertion(() => Assert.Equal("BDN", cut.Find("header svg.blason text").TextContent), Delai);
	}

	[Fact]
	public async Task Le_salon_nomme_les_postes_que_donne_le_client()
	{
		// The client is started here, in the folder set by InitializeAsync. A lobby is opened
		// through ActionsLcu, and the page must name both positions the client reports.
		_client = await ClientSimule.DemarrerAsync(_dossierLol, 0);
		var lol = Services.GetRequiredService<SurveillantLol>();
		await lol.Relire();
		await Services.GetRequiredService<ActionsLcu>().OuvrirSalonAsync(440);
		await lol.Relire();
		var cut = Render<Lobby>();
		cut.WaitForAssertion(() => Assert.Contains("Mid · Support", cut.Markup), Delai);
	}
}
