using Bunit;
using garnevan.sydario.com.Components.Pages;

namespace garnevan.sydario.com.Tests;

/// <summary>Les joutes : la taverne, les calendriers, les lices, les rediffusions.</summary>
[Collection(nameof(PagesTests))]
public class JoutesTests : BancPages
{
	[Fact]
	public async Task La_taverne_repond_a_une_recherche_et_fait_entrer_au_bassin()
	{
		var cut = Render<Taverne>();
		cut.WaitForElement("article.recherche button.poste", Delai);
		await cut.Cliquer("article.recherche button.poste");
		var recherche = Assert.Single(await Api.RecherchesAsync(), r => r.Reponses.Any(x => x.Joueur.Id == Session.Moi!.Id));
		Assert.Equal($"{recherche.Auteur.Nom} sait que tu viens jouer {Session.Referentiel!.Poste(recherche.Reponses[0].Poste)}.", cut.Find(".bandeau.info").TextContent);

		await cut.Cliquer("button.onglet:nth-child(2)");
		await cut.Saisir("fieldset input[type=checkbox]", false);
		await cut.Envoyer();
		Assert.StartsWith("Choisis au moins un rôle", cut.Find(".bandeau.erreur").TextContent);
		await cut.Saisir("fieldset input[type=checkbox]", true);
		await cut.Envoyer();
		Assert.Equal("Te voilà dans le bassin de la semaine.", cut.Find(".bandeau.info").TextContent);
		Assert.Equal("sub", Assert.Single(await Api.BassinAsync(null), o => o.Joueur.Id == Session.Moi!.Id).Sorte);
	}
}
