/*
 * Runs the mixed-mode API against the server launched by the ServeurLance fixture and checks team,
 * organisation and tournament rules end to end. The helpers read the server's seeded world
 * directly to turn usernames and slugs into ids, and Attendre turns the API's event stream into a
 * task that a test starts before the action that should raise the event. Each test connects seeded
 * accounts by email and chains calls, then checks either the returned views or the Code of the
 * ApiErreur thrown. All tests in the class share one fixture, so changes one test makes stay
 * visible to the others.
 */
using garnevan.sydario.com.Services.Api;
using ServeurBriberix;

namespace garnevan.sydario.com.Tests;

/// <summary>Les équipes, les organisations et les missives en mode mixte, face au stand-in du serveur.</summary>
[Collection(nameof(ServeurLance))]
public class EquipesServeurTests(ServeurLance serveur) : IClassFixture<ServeurLance>
{
	/// <summary>
	/// Ids come straight from the server's seed data rather than through the API. With the
	/// null-forgiving operator, an unknown username fails with an exception instead of yielding an
	/// id, and First throws if no team has the slug.
	/// </summary>
	Monde Monde => serveur.Serveur.Monde;
	long Id(string nom) => Monde.MembreNomme(nom)!.Id;
	long Equipe(string slug) => Monde.Equipes.First(e => e.Slug == slug).Id;

	/// <summary>Ouvre le flux de l'API et rend le premier événement de ce type (10 s au plus).</summary>
	static Task<EvenementFlux> Attendre(ApiBriberixMixte api, string type)
	{
		// RunContinuationsAsynchronously keeps the awaiting test from resuming inline on the
		// thread that raises Evenement, so event delivery is not held up by test code.
		var recu = new TaskCompletionSource<EvenementFlux>(TaskCreationOptions.RunContinuationsAsynchronously);
		// The handler is attached before the stream opens so the first matching event cannot be
		// missed. TrySetResult quietly ignores any later matches instead of throwing on a second
		// result.
		api.Evenement += e => { if (e.Type == type) recu.TrySetResult(e); };
		api.OuvrirFlux();
		// WaitAsync makes a missing event fail with a TimeoutException after 10 s instead of
		// hanging the test.
		return recu.Task.WaitAsync(TimeSpan.FromSeconds(10));
	}

	[Fact]
	public async Task Le_capitaine_convoque_le_convoque_accepte_puis_role_bannissement_et_levee()
	{
		var (hibou, corbeau) = (await ServeurLance.Connecter("hibou@briberix.test"), await ServeurLance.Connecter("corbeau@briberix.test"));
		var hiboux = (await hibou.MesEquipesAsync()).Single(m => m.Capitaine).Equipe;
		Assert.Equal("Les Hiboux", hiboux.Nom);
		// Both waits are started before the invitation is sent, so the notification to corbeau and
		// the team event to hibou are both captured.
		var (convocation, arrivee) = (Attendre(corbeau, "invitation"), Attendre(hibou, "equipe"));
		// Awaiting a presence event on each stream ensures both connections are live before the
		// action that must reach them.
		await Task.WhenAll(Attendre(corbeau, "presence"), Attendre(hibou, "presence"));
		await hibou.InviterJoueurAsync(hiboux.Id, "corbeau");
		Assert.Equal("Les Hiboux t'invite à rejoindre son effectif.", (await convocation).Resume);
		var invitation = (await corbeau.InvitationsAsync()).Single();
		// The invitation counter reflects the single pending invitation just received.
		Assert.Equal(1, (await corbeau.MoiAsync()).Compteurs.Invitations);
		await corbeau.RepondreInvitationAsync(invitation.Id, true);
		// The event carries the team id as a string, hence the ToString comparison.
		Assert.Equal(hiboux.Id.ToString(), (await arrivee).Id);
		Assert.Equal(hiboux.Id, (await corbeau.MesEquipesAsync()).Single().Equipe.Id);

		var apres = await hibou.ChangerRoleMembreAsync(hiboux.Id, Id("corbeau"), "coach");
		Assert.Equal("coach", apres.Membres.Single(m => m.Joueur.NomUtilisateur == "corbeau").Role);
		var banni = await hibou.BannirAsync(hiboux.Id, Id("corbeau"));
		Assert.Equal("corbeau", banni.Bannis!.Single().Joueur.NomUtilisateur);
		// The ban blocks rejoining with the team's invite code, giving code "banni". After the ban
		// is lifted, the same code succeeds.
		Assert.Equal("banni", (await Assert.ThrowsAsync<ApiErreur>(() => corbeau.RejoindreEquipeAsync(banni.CodeInvitation!))).Code);
		Assert.Empty((await hibou.LeverBannissementAsync(hiboux.Id, Id("corbeau"))).Bannis!);
		Assert.Equal("Les Hiboux", (await corbeau.RejoindreEquipeAsync(banni.CodeInvitation!)).Equipe.Nom);
	}

	[Fact]
	public async Task Un_nouveau_compte_fonde_une_equipe_et_la_dissout()
	{
		var api = Environnement.Api(Environnement.Mixte());
		// The token from registration is set on the API so every following call runs as the new
		// account.
		api.Jeton = (await api.InscriptionAsync(new DemandeInscription("pic_vert", "pic@briberix.test", "motdepasse1", "Paul", "Vert", "fr", "", new Appareil("1", "test")))).Jeton;
		var pics = await api.CreerEquipeAsync(new NouvelleEquipe("Les Pics", "pic", ""));
		// The tag is given as "pic" and comes back as "PIC", and the founder is allowed to
		// dissolve.
		Assert.Equal(("PIC", true), (pics.Equipe.Tag, pics.Peut!.Dissoudre));
		Assert.Contains((await api.EquipesAsync("pics", null)).Elements, e => e.Id == pics.Equipe.Id);
		await api.DissoudreEquipeAsync(pics.Equipe.Id);
		// After dissolution the team is gone both from the account's memberships and from search.
		Assert.Empty(await api.MesEquipesAsync());
		Assert.Empty((await api.EquipesAsync("pics", null)).Elements);
	}

	[Fact]
	public async Task L_ordre_de_sydario_invite_les_hiboux_et_leur_capitaine_accepte()
	{
		var (syd, hibou) = (await ServeurLance.Connecter("donotreply@sydario.com"), await ServeurLance.Connecter("hibou@briberix.test"));
		var maison = (await syd.MesOrganisationsAsync()).Single(m => m.Organisation.Slug == "sydario");
		Assert.True(maison.Chef);
		var invitee = await syd.InviterEquipeAsync(maison.Organisation.Id, "Les Hiboux");
		Assert.Equal("Les Hiboux", invitee.InvitationsEquipes!.Single().Nom);
		// Only the organisation's chief may invite teams, so hibou gets "pas_chef".
		Assert.Equal("pas_chef", (await Assert.ThrowsAsync<ApiErreur>(() => hibou.InviterEquipeAsync(maison.Organisation.Id, "La Meute"))).Code);
		// Sorte "organisation_equipe" picks the organisation's invitation out of any others hibou
		// has.
		await hibou.RepondreInvitationAsync((await hibou.InvitationsAsync()).Single(i => i.Sorte == "organisation_equipe").Id, true);
		Assert.Equal(["Les Hiboux"], (await syd.GestionOrganisationAsync(maison.Organisation.Id)).Equipes.Select(e => e.Nom));
		// Par "equipe" shows hibou belongs to the organisation through the team, not personally.
		Assert.Equal("equipe", (await hibou.MesOrganisationsAsync()).Single().Par);
	}

	[Fact]
	public async Task L_administrateur_cree_un_tournoi_de_la_maison_ou_hibou_inscrit_ses_hiboux()
	{
		var (admin, hibou) = (await ServeurLance.Connecter("donotreply@sydario.com"), await ServeurLance.Connecter("hibou@briberix.test"));
		var maison = (await admin.OrganisationAsync("sydario")).Organisation;
		// The creation call returns null on success, which is what is asserted, and the tournament
		// is then read back from the organisation.
		Assert.Null(await admin.CreerTournoiOrgAsync(maison.Id, new("Coupe de la Maison", "Un soir.", "2030-01-10T19:00", 8, "rapide", "ouvert")));
		var tournoi = (await admin.OrganisationAsync("sydario")).Tournois.Single();
		Assert.Equal(("Coupe de la Maison", "inscriptions"), (tournoi.Nom, tournoi.Etat));
		// Passing true registers the team, and again a null return means success.
		Assert.Null(await hibou.InscriptionTournoiOrgAsync(tournoi.Id, true));
		Assert.True((await hibou.OrganisationAsync("sydario")).Tournois.Single().Inscrite);
	}

	[Fact]
	public async Task L_administrateur_ajoute_un_joueur_que_la_page_de_l_equipe_montre()
	{
		var admin = await ServeurLance.Connecter("donotreply@sydario.com");
		var hiboux = (await admin.EquipesAsync("hib", null)).Elements.Single();
		await admin.AjouterMembreAdminAsync(hiboux.Id, "dingo", "main");
		var page = await admin.EquipeAsync(hiboux.Slug);
		// Cinq principaux au plus : il entre remplaçant.
		Assert.Equal("sub", page.Membres.Single(m => m.Joueur.NomUtilisateur == "dingo").Role);
		// The page view from EquipeAsync carries no invitation code, even for the administrator.
		Assert.Null(page.CodeInvitation);
	}

	[Fact]
	public async Task Le_capitaine_prend_un_manager_qui_accepte_et_fait_un_remplacement()
	{
		var (hibou, chouette) = (await ServeurLance.Connecter("hibou@briberix.test"), await ServeurLance.Connecter("chouette@briberix.test"));
		var hiboux = Equipe("les-hiboux");
		await hibou.InviterManagerAsync(hiboux, "chouette");
		// Sorte "manager" selects the manager invitation among chouette's pending ones.
		await chouette.RepondreInvitationAsync((await chouette.InvitationsAsync()).Single(i => i.Sorte == "manager").Id, true);
		Assert.Equal("manager", (await chouette.MesEquipesAsync()).Single(m => m.Equipe.Id == hiboux).Role);
		// Swaps grive, who was a starter, for colibri, and the role pair checked below confirms
		// the exchange.
		await hibou.RemplacementAsync(hiboux, Id("grive"), Id("colibri"));
		var gestion = await chouette.GestionEquipeAsync(hiboux);
		Assert.Contains(gestion.Managers!, m => m.Joueur.NomUtilisateur == "chouette");
		Assert.Equal(("sub", "main"), (gestion.Membres.Single(m => m.Joueur.NomUtilisateur == "grive").Role, gestion.Membres.Single(m => m.Joueur.NomUtilisateur == "colibri").Role));
	}

	[Fact]
	public async Task Postuler_arrive_au_capitaine_qui_accueille_le_joueur()
	{
		var (coyote, grizzli) = (await ServeurLance.Connecter("coyote@briberix.test"), await ServeurLance.Connecter("grizzli@briberix.test"));
		// The last filter limits the availability board to teams.
		var ours = (await coyote.TableauDisposAsync(new FiltresDispos(null, null, null, null, "equipes"))).Equipes.Single(e => e.Nom == "Les Ours");
		await coyote.DemanderARejoindreAsync(ours.Id, "");
		Assert.Equal("Coyote demande à rejoindre Les Ours.", (await grizzli.NotificationsAsync()).Elements.Single().Corps);
		// Demandes holds the pending requests, and accepting one returns the updated team.
		var demande = (await grizzli.GestionEquipeAsync(ours.Id)).Demandes!.Single();
		var apres = await grizzli.RepondreDemandeAsync(ours.Id, demande.Joueur.Id, true);
		Assert.Contains(apres.Membres, m => m.Joueur.NomUtilisateur == "coyote");
	}

	[Fact]
	public async Task Les_regles_de_l_effectif_alignement_fige_capitanat_et_recrutement()
	{
		var (loup, hibou, coyote) = (await ServeurLance.Connecter("loup@briberix.test"), await ServeurLance.Connecter("hibou@briberix.test"), await ServeurLance.Connecter("coyote@briberix.test"));
		// La Meute joue la DoDo Cup en direct : son alignement est figé.
		var fige = await Assert.ThrowsAsync<ApiErreur>(() => loup.ChangerRoleMembreAsync(Equipe("la-meute"), Id("chouette"), "sub"));
		// The frozen lineup also removes the right to dissolve.
		Assert.False((await loup.GestionEquipeAsync(Equipe("la-meute"))).Peut!.Dissoudre);
		var ceder = await Assert.ThrowsAsync<ApiErreur>(() => hibou.QuitterEquipeAsync(Equipe("les-hiboux")));
		var ferme = await Assert.ThrowsAsync<ApiErreur>(() => coyote.DemanderARejoindreAsync(Equipe("les-hiboux"), ""));
		// One tuple comparison checks all three refusal codes at once.
		Assert.Equal(("alignement_fige", "capitaine_doit_ceder", "ne_recrute_pas"), (fige.Code, ceder.Code, ferme.Code));
	}
}
