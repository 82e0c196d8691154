/*
 * Drives three pages through bUnit on the shared BancPages bench: each test renders a page, waits
 * up to Delai for its content, acts through the Saisir and Cliquer helpers and checks the banners,
 * and two tests re-render with the unknown slug "nulle-part" to reach the error path.
 */
using Bunit;
using garnevan.sydario.com.Components.Pages;

namespace garnevan.sydario.com.Tests;

/// <summary>Les pages du site dans l'application : l'infolettre, la bibliothèque, la bourse.</summary>
[Collection(nameof(PagesTests))]
public class SiteTests : BancPages
{
	[Fact]
	public async Task L_infolettre_se_quitte_et_se_reprend_et_un_numero_inconnu_le_dit()
	{
		var cut = Render<InfolettrePage>();
		// Waits for the toggle so that Saisir does not run before the page has rendered it.
		cut.WaitForElement(".interrupteur input", Delai);
		await cut.Saisir(".interrupteur input", false);
		Assert.Equal("Tu ne recevras plus l'infolettre par courriel.", cut.Find(".bandeau.info").TextContent);
		// Reads the settings back from the API, so the test proves the change was saved and not
		// only announced.
		Assert.False((await Api.ReglagesNotificationsAsync()).Infolettre);
		await cut.Saisir(".interrupteur input", true);
		Assert.Equal("Tu recevras l'infolettre par courriel.", cut.Find(".bandeau.info").TextContent);
		Assert.True((await Api.ReglagesNotificationsAsync()).Infolettre);

		cut = Render<InfolettrePage>(p => p.Add(c => c.Slug, "nulle-part"));
		cut.WaitForElement(".bandeau.erreur", Delai);
		Assert.Equal("Infolettre introuvable.", cut.Find(".bandeau.erreur").TextContent);
	}

	[Fact]
	public async Task La_bibliotheque_refuse_un_mot_trop_court_puis_l_envoie_et_dit_un_article_inconnu()
	{
		var cut = Render<Bibliotheque>();
		cut.WaitForElement("article", Delai);
		// Single also fails the test if the page shows no button, or several buttons, with this
		// text.
		await cut.InvokeAsync(() => cut.FindAll("button.lien-plume").Single(b => b.TextContent == "Laisser un mot").ClickAsync(new()));
		// "Bug" is 3 characters, under the 10-character minimum, so the first send must be
		// refused.
		await cut.Saisir(".fenetre textarea", "Bug");
		await cut.Cliquer(".fenetre .ligne-actions button.bouton");
		Assert.Equal("Écris au moins quelques mots (10 caractères).", cut.Find(".fenetre .bandeau.erreur").TextContent);
		await cut.Saisir(".fenetre textarea", "Le bouton Fonder ne répond pas.");
		await cut.Cliquer(".fenetre .ligne-actions button.bouton");
		Assert.Equal("Merci ! Ton mot est arrivé à l'équipe du site.", cut.Find(".bandeau.info").TextContent);
		Assert.Empty(cut.FindAll(".fenetre"));

		cut = Render<Bibliotheque>(p => p.Add(c => c.Slug, "nulle-part"));
		cut.WaitForElement(".bandeau.erreur", Delai);
		Assert.Equal("Cet article n'existe pas.", cut.Find(".bandeau.erreur").TextContent);
	}

	[Fact]
	public async Task La_bourse_fait_le_devis_des_billets_d_une_cup_pour_le_trimestre()
	{
		var cut = Render<Bourse>();
		cut.WaitForElement(".carte-cup .actions-cup", Delai);
		Assert.Equal("Pour le trimestre (9 sem.)", cut.Find(".actions-cup button:nth-child(3)").TextContent);
		await cut.Cliquer(".carte-cup:first-child .actions-cup button:nth-child(3)");
		// Closest climbs from the quote to its card, so the title check confirms that the quote
		// opened on the first card.
		var carte = cut.Find(".devis-cup").Closest(".carte-cup")!;
		Assert.Equal("Fury Cup", carte.QuerySelector(".titre")!.TextContent);
		var lignes = carte.QuerySelectorAll(".devis-cup tr").Select(l => l.TextContent).ToList();
		Assert.Equal(9 + 3, lignes.Count);
		Assert.All(lignes[..9], l => Assert.Matches(@"^sorciere_pale · semaine \d+(\+\d)?5,00 \$$", l));
		// Nine weeks at 5,00 $ give 45,00 $, and adding 6,74 $ of taxes gives the 51,74 $ total.
		Assert.Equal(["Montant45,00 $", "Taxes6,74 $", "Total51,74 $"], lignes[^3..]);
	}
}
