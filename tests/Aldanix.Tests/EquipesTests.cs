/*
 * Renders the team pages with bUnit and drives them like a user, using the Render, Api, Session
 * and Delai members from BancPages and the Saisir, Envoyer and Cliquer helpers. Each test waits
 * for the first async render, then acts through form fields and buttons. It reads the info or
 * error banner, and often confirms the result through the Api so the check does not rest on
 * component state alone.
 */
using Bunit;
using garnevan.sydario.com.Components.Pages;
using garnevan.sydario.com.Services.Api;
using Microsoft.AspNetCore.Components;

namespace garnevan.sydario.com.Tests;

/// <summary>Les équipes : les registres, la confrérie, les pages publiques des confréries et des ordres.</summary>
[Collection(nameof(PagesTests))]
public class EquipesTests : BancPages
{
	[Fact]
	public async Task Les_registres_cherchent_confreries_et_joueurs_avec_leurs_filtres()
	{
		// Turning off recruiting on the account's first team is what makes the recruiting checkbox
		// later drop Les Hiboux from the three results.
		await Api.ModifierEquipeAsync((await Api.MesEquipesAsync())[0].Equipe.Id, new ModificationEquipe(Recrute: false));
		var cut = Render<Registres>();
		// Loading is asynchronous, so the test waits for the first cards, up to Delai.
		cut.WaitForElement("a.carte-registre", Delai);
		// The local function queries the DOM again on each call, so it always reflects the latest
		// render.
		string[] Noms() => [.. cut.FindAll("a.carte-registre strong").Select(c => c.TextContent)];
		Assert.Equal(["Braises du Nord", "Les Hiboux", "Les Loups de Québec"], Noms());
		await cut.Saisir("form input[type=checkbox]", true);
		await cut.Envoyer();
		Assert.Equal(["Braises du Nord", "Les Loups de Québec"], Noms());
		// The input event goes through InvokeAsync, and no submit follows: typing alone applies
		// the search, and "zzz" matches no team.
		await cut.InvokeAsync(() => cut.Find("form input:not([type])").InputAsync(new ChangeEventArgs { Value = "zzz" }));
		Assert.Equal("Aucune confrérie ne correspond.", cut.Find(".vide-grand").TextContent);

		// The second tab lists players. The search text typed earlier is still in place, so it
		// matches no one until it is cleared.
		await cut.Cliquer("button.onglet:nth-child(2)");
		Assert.Equal("Aucun joueur ne correspond.", cut.Find(".vide-grand").TextContent);
		await cut.InvokeAsync(() => cut.Find("form input:not([type])").InputAsync(new ChangeEventArgs { Value = "" }));
		await cut.Saisir("form select", "jungle");
		await cut.Envoyer();
		Assert.Equal(["croc bleu", "givre nord", "plume vive"], cut.FindAll(".portrait-nom").Select(c => c.TextContent));
	}

	/// <summary>
	/// Renders the team page, waits for the roster, then opens a tab by its 1-based position: 1 is
	/// the roster, 3 is invitations and 4 is the charter.
	/// </summary>
	async Task<IRenderedComponent<Confrerie>> MaConfrerie(int onglet)
	{
		var cut = Render<Confrerie>();
		cut.WaitForElement("table.effectif", Delai);
		await cut.Cliquer($"button.onglet:nth-child({onglet})");
		return cut;
	}

	[Fact]
	public async Task L_effectif_change_un_role_bannit_et_leve_le_bannissement()
	{
		var cut = await MaConfrerie(1);
		// The first select in the roster belongs to hibou gris, who becomes a substitute.
		await cut.Saisir("table.effectif select", "sub");
		Assert.Equal("hibou gris est maintenant remplaçant.", cut.Find(".bandeau.info").TextContent);
		// The name is read before banning because the row disappears afterwards. Four rows remain
		// out of five.
		var banni = cut.Find("tbody tr:nth-child(3) .portrait-nom").TextContent;
		await cut.Cliquer("tbody tr:nth-child(3) button:last-child");
		// Banning asks for confirmation in a dialog, and this click confirms it.
		await cut.Cliquer(".fenetre button.bouton");
		Assert.Equal($"{banni} est banni de la confrérie.", cut.Find(".bandeau.info").TextContent);
		Assert.Equal(4, cut.FindAll("table.effectif tbody tr").Count);
		var bannis = (await Api.GestionEquipeAsync(Session.Moi!.EquipeActive!.Id)).Bannis!;
		Assert.Equal(banni, Assert.Single(bannis).Joueur.Nom);
		await cut.Cliquer(".liste button.bouton-plume");
		Assert.Equal($"{banni} n'est plus banni.", cut.Find(".bandeau.info").TextContent);
		var equipe = await Api.GestionEquipeAsync(Session.Moi!.EquipeActive!.Id);
		Assert.Empty(equipe.Bannis ?? []);
		// The role change made before the ban survives both the ban and the unban.
		Assert.Equal("sub", equipe.Membres.Single(m => m.Joueur.Nom == "hibou gris").Role);
	}

	[Fact]
	public async Task La_confrerie_convoque_un_joueur_connu_et_scelle_sa_charte()
	{
		var cut = await MaConfrerie(3);
		await cut.Saisir("form input", "Personne#XX");
		await cut.Envoyer();
		// StartsWith allows extra text after the message.
		Assert.StartsWith("Joueur introuvable.", cut.Find(".bandeau.erreur").TextContent);
		await cut.Saisir("form input", "loup_alpha");
		await cut.Envoyer();
		Assert.Equal("Convocation envoyée à loup_alpha.", cut.Find(".bandeau.info").TextContent);
		Assert.Contains("loup alpha", cut.Find(".grille-2:last-child .liste").TextContent);

		await cut.Cliquer("button.onglet:nth-child(4)");
		// A one-letter tag is refused. "hbx" is then saved and read back as "HBX".
		await cut.Saisir("form input[maxlength='3']", "X");
		await cut.Envoyer();
		Assert.StartsWith("Un nouveau tag fait 2 ou 3", cut.Find(".bandeau.erreur").TextContent);
		await cut.Saisir("form input[maxlength='3']", "hbx");
		await cut.Saisir("form textarea", "Les chouettes de nuit.");
		await cut.Envoyer();
		Assert.Equal("La charte est scellée.", cut.Find(".bandeau.info").TextContent);
		// A fresh render proves the charter was saved, not just kept in the form.
		cut = await MaConfrerie(4);
		Assert.Equal("HBX", cut.Find("form input[maxlength='3']").GetAttribute("value"));
		Assert.Equal("Les chouettes de nuit.", cut.Find("form textarea").GetAttribute("value"));
	}

	[Fact]
	public async Task Une_confrerie_se_fonde_puis_se_dissout()
	{
		var cut = await MaConfrerie(1);
		await cut.Cliquer(".en-tete-actions button");
		await cut.Saisir("form input[maxlength='32']", "Les Corbeaux");
		await cut.Saisir("form input[maxlength='3']", "cor");
		await cut.Envoyer();
		Assert.Equal("La confrérie Les Corbeaux est fondée !", cut.Find(".bandeau.info").TextContent);
		var corbeaux = (await Api.MesEquipesAsync()).Single(m => m.Equipe.Nom == "Les Corbeaux").Equipe;
		Assert.Equal("COR", corbeaux.Tag);
		// Selecting the new team by id makes the charter tab act on Les Corbeaux rather than Les
		// Hiboux.
		await cut.Saisir(".en-tete-actions select", corbeaux.Id.ToString());
		await cut.Cliquer("button.onglet:nth-child(4)");
		// The last button of the danger zone opens the dissolve confirmation.
		await cut.Cliquer(".zone-grave button:last-child");
		await cut.Cliquer(".fenetre button.bouton");
		Assert.Equal("Les Corbeaux est dissoute.", cut.Find(".bandeau.info").TextContent);
		Assert.Equal(["Les Hiboux"], (await Api.MesEquipesAsync()).Select(m => m.Equipe.Nom));
	}

	[Fact]
	public async Task Une_confrerie_publique_recoit_une_missive_et_une_demande()
	{
		var cut = Render<ConfreriePublique>(p => p.Add(c => c.Slug, "les-loups-de-quebec"));
		cut.WaitForElement(".en-tete-actions button.bouton-plume", Delai);
		await cut.Cliquer(".en-tete-actions button.bouton-plume");
		await cut.Saisir(".fenetre textarea", "Salut");
		await cut.Cliquer(".fenetre button.bouton");
		// "Salut" is under the 10-character minimum, so the dialog stays open with an error.
		Assert.Equal("Écris un message d'au moins 10 caractères.", cut.Find(".bandeau.erreur").TextContent);
		await cut.Saisir(".fenetre textarea", "On scrim samedi ?");
		await cut.Cliquer(".fenetre button.bouton");
		Assert.Equal("Ta missive est partie.", cut.Find(".bandeau.info").TextContent);
		Assert.Empty(cut.FindAll(".fenetre"));

		await cut.Cliquer(".en-tete-actions button.bouton");
		await cut.Saisir(".fenetre textarea", "Je joue support.");
		await cut.Cliquer(".fenetre button.bouton");
		Assert.Equal("Ta demande est envoyée au capitaine.", cut.Find(".bandeau.info").TextContent);
		// After the request is sent, the join button is disabled.
		Assert.True(cut.Find(".en-tete-actions button.bouton").HasAttribute("disabled"));
	}

	[Fact]
	public async Task La_page_publique_d_un_ordre_montre_ses_confreries_et_ses_annonces()
	{
		// The order is created through the API, and its page is then expected to list Les Hiboux
		// as its only team.
		var ordre = (await Api.CreerOrganisationAsync("Les Veilleurs", "VEI", "")).Organisation;
		await Api.AnnoncerOrganisationAsync(ordre.Id, "annonce", "Grande Cup samedi soir !");
		var cut = Render<OrdrePublic>(p => p.Add(c => c.Slug, ordre.Slug));
		cut.WaitForElement(".carte-registre", Delai);
		Assert.Equal("Les Veilleurs", cut.Find("h1").TextContent);
		Assert.Contains("Les Hiboux", Assert.Single(cut.FindAll(".carte-registre")).TextContent);
		// Trim removes the whitespace around the announcement text before the prefix check.
		Assert.StartsWith("Grande Cup samedi soir !", cut.Find(".liste .liste-corps").TextContent.Trim());
	}
}
