/*
 * Drives the player pages through bUnit on the shared test bench. Each test renders a page, acts
 * through the Saisir, Envoyer and Cliquer helpers, then checks two things: the banner text, and
 * what the API returns afterwards. A change therefore has to reach both the page and the stored
 * state. The class is in the page collection, which disables parallel runs, so these tests run one
 * after another with the other page tests.
 */
using Bunit;
using garnevan.sydario.com.Components.Pages;
using garnevan.sydario.com.Services.Api;

namespace garnevan.sydario.com.Tests;

/// <summary>Le joueur : sa fiche et son Discord (bestiaire), ses missives.</summary>
[Collection(nameof(PagesTests))]
public class JoueurTests : BancPages
{
	[Fact]
	public async Task La_fiche_veut_un_poste_principal_puis_s_enregistre()
	{
		var cut = Render<Bestiaire>();
		// Waits up to Delai for the select before acting, so the first Saisir does not run before
		// the form has rendered.
		cut.WaitForElement("form select", Delai);
		// An empty primary position must be refused first. Only the start of the error is
		// compared, so any detail after it can change freely.
		await cut.Saisir("form select", "");
		await cut.Envoyer();
		Assert.StartsWith("Choisis ton poste principal", cut.Find(".bandeau.erreur").TextContent);
		await cut.Saisir("form select", "jungle");
		await cut.Envoyer();
		Assert.Equal("Ta fiche est enregistrée.", cut.Find(".bandeau.info").TextContent);
		// Reading the sheet back through the API shows the save reached the service, not just the
		// banner.
		Assert.Equal("jungle", (await Api.FicheAsync()).PosteMain);
		// A fresh render must preselect the saved position, which shows the page fills its form
		// from the stored sheet.
		Assert.Equal("jungle", Render<Bestiaire>().WaitForElement("form select", Delai).GetAttribute("value"));
	}

	[Fact]
	public async Task Discord_se_lie_par_l_autorisation_et_son_nom_se_montre_ou_se_cache()
	{
		// Signs up a new account and opens the session on it, so Discord starts unlinked. The
		// linked name checked below is that username followed by "_discord".
		Session.Ouvrir(await Api.InscriptionAsync(new DemandeInscription("lea_roy", "lea@sydario.com", "motdepasse", "Léa", "Roy", "fr", null, Session.Appareil)));
		var cut = Render<Bestiaire>();
		cut.WaitForElement("form select", Delai);
		// The third tab holds the Discord section. The last click confirms the link in the
		// .fenetre dialog.
		await cut.Cliquer("button.onglet:nth-child(3)");
		await cut.Cliquer("section.discord button.bouton");
		await cut.Cliquer(".fenetre button.bouton");
		// The visibility checkbox only appears once the link exists, so waiting for it marks the
		// end of the linking.
		cut.WaitForElement("section.discord input[type=checkbox]", Delai);
		Assert.Equal("Discord est lié : les équipes sont débloquées.", cut.Find(".bandeau.info").TextContent);
		Assert.Equal("lea_roy_discord", Session.Moi!.Discord.Nom);

		await cut.Saisir("section.discord input[type=checkbox]", true);
		Assert.Equal("Ton nom Discord est visible.", cut.Find(".bandeau.info").TextContent);
		// Index 0 of the connections is taken as the Discord link of this new account. Each toggle
		// must change Visible through the API, not only on screen.
		Assert.True((await Api.ConnexionsAsync())[0].Visible);
		await cut.Saisir("section.discord input[type=checkbox]", false);
		Assert.False((await Api.ConnexionsAsync())[0].Visible);
	}

	[Fact]
	public async Task Les_missives_se_lisent_une_ou_toutes_et_partent_au_feu()
	{
		var cut = Render<Missives>();
		cut.WaitForElement(".missive", Delai);
		// The demo mailbox starts with two sealed, unread missives. Reading one leaves one sealed
		// and the unread counter at 1; the header's read-all then brings both to zero.
		Assert.Equal(2, cut.FindAll(".missive.scellee").Count);
		await cut.Cliquer(".missive.scellee button.lien-plume");
		Assert.Single(cut.FindAll(".missive.scellee"));
		Assert.Equal(1, Session.Moi!.Compteurs.NotificationsNonLues);
		await cut.Cliquer("header button.bouton-plume");
		Assert.Empty(cut.FindAll(".missive.scellee"));
		Assert.Equal(0, Session.Moi!.Compteurs.NotificationsNonLues);
		// Deleting one missive leaves one. The danger button asks for confirmation in .fenetre
		// before it clears the rest.
		await cut.Cliquer(".missive button.lien-plume");
		Assert.Single(cut.FindAll(".missive"));
		await cut.Cliquer("header button.danger");
		await cut.Cliquer(".fenetre button.bouton");
		Assert.Equal("Les missives sont parties en fumée.", cut.Find(".bandeau.info").TextContent);
		Assert.Empty((await Api.NotificationsAsync()).Elements);
	}

	[Fact]
	public async Task Une_invitation_de_l_ordre_s_accepte_dans_les_missives()
	{
		// La confrérie du compte passe dans un autre ordre ; l'ordre qu'il a fondé l'invite de nouveau.
		var ordre = await Api.CreerOrganisationAsync("Les Veilleurs", "VEI", "");
		// Joining another order by its code moves the account's team out of the order just
		// founded, so that order must invite it back.
		await Api.RejoindreOrganisationAsync("ORDRE-CDH");
		// Sans invitation de cet ordre, l'équipe n'y entre pas.
		Assert.Equal("introuvable", (await Assert.ThrowsAsync<ApiErreur>(() => Api.RepondreInvitationAsync($"organisation_equipe:{ordre.Organisation.Id}", true))).Code);
		// Inviting the team by its tag creates the missive the page lists with an accept button.
		await Api.InviterEquipeAsync(ordre.Organisation.Id, "HIB");
		var cut = Render<Missives>();
		cut.WaitForElement(".liste button.bouton-plume", Delai);
		Assert.Contains("Les Veilleurs invite ton équipe Les Hiboux.", cut.Find(".liste").TextContent);
		await cut.Cliquer(".liste button.bouton-plume");
		Assert.Equal("Bienvenue chez Les Veilleurs !", cut.Find(".bandeau.info").TextContent);
		// Once the invitation is accepted, the invitation list disappears and the session's active
		// team belongs to the new order.
		Assert.Empty(cut.FindAll(".liste"));
		Assert.Equal("Les Veilleurs", Session.Moi!.EquipeActive!.Organisation!.Nom);
	}
}
