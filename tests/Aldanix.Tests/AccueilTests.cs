/*
 * Uses bUnit to render the home page and the app router against the shared page bench. One test
 * signs up a new account and checks that the getting-started checklist marks two steps done once
 * the player profile is filled in and two-factor sign-in is turned on. The other checks that an
 * unknown route shows the not-found page.
 */
using Bunit;
using garnevan.sydario.com.Components;
using garnevan.sydario.com.Components.Pages;
using garnevan.sydario.com.Services.Api;

namespace garnevan.sydario.com.Tests;

/// <summary>L'accueil et le routeur de l'application.</summary>
[Collection(nameof(PagesTests))]
public class AccueilTests : BancPages
{
	[Fact]
	public async Task Par_ou_commencer_suit_le_compte_fiche_remplie_et_second_sceau()
	{
		Session.Ouvrir(await Api.InscriptionAsync(new DemandeInscription("lea_roy", "lea@sydario.com", "motdepasse", "Léa", "Roy", "fr", null, Session.Appareil)));
		var cut = Render<Home>();
		(string, string) Etapes() => (cut.FindAll("ol.etapes li").Single(l => l.TextContent == "Remplir ta fiche de joueur").ClassName!.Trim(),
			cut.FindAll("ol.etapes li").Single(l => l.TextContent.StartsWith("Activer la double")).ClassName!.Trim());
		Assert.Equal(("a-faire", "a-faire"), Etapes());
		Assert.Equal("0 / 6", cut.Find("section.debut small").TextContent);

		var bestiaire = Render<Bestiaire>();
		bestiaire.WaitForElement("form select", Delai);
		await bestiaire.Saisir("form select", "jungle");
		await bestiaire.Envoyer();
		await Api.Commencer2faAsync();
		await Api.Activer2faAsync("123456");
		await Session.RafraichirAsync();
		// The home page is not rendered again; WaitForAssertion keeps retrying within Delai until
		// the refreshed session reaches it.
		cut.WaitForAssertion(() => Assert.Equal(("faite", "faite"), Etapes()), Delai);
		Assert.Equal("1 / 6", cut.Find("section.debut small").TextContent);
	}

	[Fact]
	public void Une_adresse_inconnue_montre_page_introuvable()
	{
		Nav.NavigateTo("nulle-part");
		var cut = Render<Routes>();
		cut.WaitForAssertion(() => Assert.Equal("Page introuvable", cut.Find("h1").TextContent), Delai);
	}
}
