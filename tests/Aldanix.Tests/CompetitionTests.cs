/*
 * Integration tests that log accounts in with ServeurLance.Connecter and drive the competition API
 * end to end against the running server. They cover weekly Cups, archived standings, the grand
 * tournament draft and result, match lists, organisation tournaments (through the API and through
 * a rendered page), Ironman, the card game and uploads from the LoL client. Each class gets the
 * fixture through its primary constructor and reads or changes Monde directly to set up or inspect
 * state the API does not return. Inside a test, calls run in order because each one relies on the
 * state the previous one left, such as a launch before naming a winner.
 */
using System.Text.Json.Nodes;
using Bunit;
using garnevan.sydario.com.Services.Api;
using ServeurBriberix;

namespace garnevan.sydario.com.Tests;

// La compétition en mode mixte, contre le stand-in du serveur : Cups, palmarès, Grand Tournoi, matchs, tournois
// d'organisation, Ironman, cartes et parties du client. Chaque classe a son monde neuf.

[Collection(nameof(ServeurLance))]
public class CupsTests(ServeurLance serveur) : IClassFixture<ServeurLance>
{
	/// <summary>
	/// Reads the world through the fixture on each access, so changes made here, such as closing
	/// the Cups, stay in place for the rest of the class.
	/// </summary>
	Monde Monde => serveur.Serveur.Monde;

	[Fact]
	public async Task Les_Cups_de_la_semaine_du_vote_a_la_place_liberee()
	{
		var hibou = await ServeurLance.Connecter("hibou@briberix.test");
		var renard = await ServeurLance.Connecter("renard@briberix.test");
		var vote = await hibou.VoterCupAsync("division_toxique");
		// Le dernier vote rend le choix prêt ; seul le capitaine le confirme.
		Assert.Equal("division_toxique", vote.Etat.VoteReady!.Division);
		// The other account is not captain, so confirming is refused; the 403 is checked further
		// down.
		var pasCapitaine = await Assert.ThrowsAsync<ApiErreur>(renard.ConfirmerCupAsync);
		var place = await hibou.ConfirmerCupAsync();
		// The slots are checked later under the first main's Id as a string key, which is how the
		// state dictionary indexes them.
		await hibou.ChoisirPlagesAsync([0, 2]);
		var pige = await hibou.PigerAsync(7);
		// The sub is taken from the roster returned by the confirmation, before any replacement,
		// and then swapped in for the second main.
		var sub = place.Etat.Roster.First(r => r.Role == "sub");
		var remplace = await hibou.RemplacerAsync(place.Etat.Mains[1].Id, sub.Id);
		// The refused change must fail with the cup_fermee code while the next change to another
		// division succeeds.
		var hors = await Assert.ThrowsAsync<ApiErreur>(() => hibou.ChangerCupAsync("supreme_toxicite"));
		var changee = await hibou.ChangerCupAsync("troll_smurf");
		var liberee = await hibou.LibererPlaceAsync();

		Assert.Equal(403, pasCapitaine.Statut);
		Assert.Equal("division_toxique", place.Etat.Entry.Division);
		Assert.Equal([0, 2], pige.Etat.TimeSlot.Mine[pige.Etat.Mains[0].Id.ToString()]);
		Assert.True(pige.Etat.Draw.Mine);
		Assert.Contains(sub.Id, remplace.Etat.LineupIds);
		Assert.Equal("cup_fermee", hors.Code);
		Assert.Equal("troll_smurf", changee.Etat.Entry.Division);
		Assert.Null(liberee.Etat.Entry);
		// Zero entries after freeing shows that the change moved the entry and that freeing
		// removed it.
		Assert.Equal(0, (await hibou.CupsAsync()).Single(c => c.Cup == "troll_smurf").Inscrites);

		// Fermées par l'administration : les joueurs gardent leur place dans la liste d'attente.
		Monde.CupsFermees = true;
		// The count is read before reserving, so a new reservation lands at the end of the list:
		// with N entries, the place is N + 1.
		var avant = Monde.ListeCups.Count;
		Assert.Equal(avant + 1, (await hibou.ReserverPlaceCupsAsync()).MaPlace);
		// Déjà dans la liste : sa place ne change pas.
		var sienne = (await renard.ListeCupsAsync()).MaPlace;
		// Reserving again reports the Cups as closed and leaves the already held place unchanged.
		Assert.Equal((true, sienne), ((await renard.ReserverPlaceCupsAsync()).Fermees, (await renard.ListeCupsAsync()).MaPlace));
		// Withdrawing clears the place, so the next read has a null position.
		Assert.Null((await hibou.RetirerPlaceCupsAsync()).MaPlace);
	}
}

[Collection(nameof(ServeurLance))]
public class PalmaresTests(ServeurLance serveur) : IClassFixture<ServeurLance>
{
	[Fact]
	public async Task Le_palmares_se_calcule_des_tableaux_joues()
	{
		var api = await ServeurLance.Connecter("chouette@briberix.test");
		var trimestre = await api.ClassementAsync("division_toxique");
		var archives = await api.ArchivesAsync();
		var semaine = await api.ArchiveAsync(archives[0].Semaine);
		var joueurs = await api.ClassementJoueursAsync("division_toxique");
		var tournoi = await api.TournoiSaisonAsync("division_toxique");

		// Le titre de la semaine archivée est celui de son tableau, et compte au classement du trimestre.
		var championne = archives[0].Championnes.Single(c => c.Cup == "division_toxique").Equipe;
		Assert.Equal(championne.Id, semaine.Cups.Single(c => c.Cup == "division_toxique").Tableau.Champion!.Id);
		Assert.Equal(8, archives.Count);
		// Comparing the points with their descending order proves the quarter lines are sorted
		// best first.
		Assert.Equal(trimestre.Lignes.Select(l => l.Points).OrderDescending(), trimestre.Lignes.Select(l => l.Points));
		Assert.True(trimestre.Lignes.Single(l => l.Equipe.Id == championne.Id).Titres >= 1);
		// Huit samedis de quatre équipes : 5 points chacune, 10 par série du premier tour, 20 pour la finale, 10 pour le titre.
		Assert.Equal(8 * (4 * 5 + 2 * 10 + 20 + 10), trimestre.Lignes.Sum(l => l.Points));
		// Every line of the player standings must carry the same points as that one team's line in
		// the team standings.
		Assert.All(joueurs.Lignes, l => Assert.Equal(trimestre.Lignes.Single(t => t.Equipe.Nom == "Les Hiboux").Points, l.Points));
		// The first four teams of the quarter, in order, must be the seeds of the season
		// tournament.
		Assert.Equal(trimestre.Lignes.Take(4).Select(l => l.Equipe.Id), tournoi.Tournoi.Tableau.Seeds.Select(s => s.Id!.Value));
		// A week absent from the archives answers 404 rather than an empty result.
		Assert.Equal(404, (await Assert.ThrowsAsync<ApiErreur>(() => api.ArchiveAsync("209901"))).Statut);
	}
}

[Collection(nameof(ServeurLance))]
public class GrandTournoiTests(ServeurLance serveur) : IClassFixture<ServeurLance>
{
	Monde Monde => serveur.Serveur.Monde;

	[Fact]
	public async Task Le_grand_tournoi_de_l_appel_au_resultat_de_la_partie()
	{
		var loup = await ServeurLance.Connecter("loup@briberix.test");
		// Exactly one event cup has a live state, and its matches are used below.
		var direct = (await loup.EvenementAsync()).Single(c => c.Etat.St is not null);
		var moi = await loup.MonEvenementAsync();
		var message = await loup.RepondreAppelAsync(false);
		// The duel is found by the team's Id on either side, A or B.
		var duel = direct.Etat.Matches.Single(m => m.A.Id == moi.Equipe!.Id || m.B.Id == moi.Equipe!.Id);
		// La sélection : La Meute choisit à chacun de ses tours, l'équipe du monde joue d'elle-même.
		var s = await loup.SelectionAsync(duel.Draft);
		var cote = s.Mine.Single();
		// On its own turn the test locks the first simulated champion not yet taken; otherwise it
		// reads the selection again so the other side can move, until the status leaves draft.
		while (s.Status == "draft")
			s = s.Turn!.Side == cote ? await loup.VerrouillerAsync(duel.Draft, SimChampions().Except(s.Taken).First()) : await loup.SelectionAsync(duel.Draft);
		var pick = s.Sides!.De(cote)!.Picks[0];
		// After the draft, the first pick goes to the first roster member; each later step returns
		// the new selection state, which is checked at the end.
		s = await loup.AttribuerChampionAsync(duel.Draft, cote, pick.Id, s.Sides.De(cote)!.Roster[0].Id);
		s = await loup.ChoisirSkinAsync(duel.Draft, cote, pick.Id, 1);
		s = await loup.ExigerClassiqueAsync(duel.Draft, cote, "tous", true);
		s = await loup.PretAsync(duel.Draft, cote);
		// The Riot tournament code is read once the side is ready and must not be empty.
		var code = (await loup.MonEvenementAsync()).Match!.Time.Code;
		await loup.SignalerPartieAsync(direct.Cup, duel.Round, duel.Idx);

		// La partie envoyée du client par un joueur de La Meute inscrit le résultat et donne l'analyse.
		var equipe = Monde.Equipe(moi.Equipe.Id);
		// Members without a Riot id get one built from their user name; this changes Monde, so the
		// uploaded players below can be matched to members.
		var riot = equipe.Membres.Keys.Select(id => Monde.Membre(id)).Select(c => c.RiotId ??= c.NomUtilisateur + "#QC1").ToList();
		// One game in which every team member plays on side 100 and wins, with kills equal to the
		// player's index, so each entry differs.
		var envoi = await loup.EnvoyerPartiesClientAsync(new JsonObject
		{
			["riotId"] = riot[0],
			["parties"] = new JsonArray(new JsonObject
			{
				["id"] = 424242, ["file"] = 0, ["date"] = "2026-01-10T20:00:00Z", ["dureeSec"] = 1700,
				["joueurs"] = new JsonArray([.. riot.Select((r, i) => (JsonNode)new JsonObject { ["riotId"] = r, ["equipe"] = 100, ["champion"] = "Ahri", ["victoire"] = true, ["k"] = i, ["d"] = 1, ["a"] = 2 })]),
			}),
		});
		var apres = (await loup.EvenementAsync()).Single(c => c.Cup == direct.Cup).Etat;
		var analyse = await loup.AnalyseMatchAsync(direct.Cup, duel.Round, duel.Idx);

		Assert.True(moi.Participe);
		Assert.Contains("avisé", message.Message);
		Assert.Equal("avise", (await loup.MonEvenementAsync()).Appel!.State);
		Assert.Equal(("done", true, 1), (s.Status, s.AllClassic.De(cote), s.Sides!.De(cote)!.Picks[0].Skin!.Num));
		Assert.False(string.IsNullOrEmpty(code));
		Assert.Equal(1, envoi.Recues);
		Assert.Equal(3, apres.Mode);
		Assert.Contains(apres.Matches, m => m.A.Id == equipe.Id || m.B.Id == equipe.Id);
		// The analysis lists one entry for each uploaded player.
		Assert.Equal(riot.Count, analyse["joueurs"]!.AsArray().Count);
		// The uploaded game now counts as one detailed game for the member's partners.
		Assert.Equal(1, (await loup.PartenairesAsync("loup_blanc")).PartiesDetaillees);

		// Une demande de remplacement d'une autre équipe : acceptée, elle ne revient plus.
		var hibou = await ServeurLance.Connecter("hibou@briberix.test");
		// Single requires exactly one pending request for this team; after accepting it, the list
		// must be empty.
		var demande = (await hibou.MonEvenementAsync()).DemandesRemplacement!.Single();
		await hibou.RepondreDemandeRemplacementAsync(demande.Id, true);
		Assert.Empty((await hibou.MonEvenementAsync()).DemandesRemplacement!);
	}

	/// <summary>
	/// Candidate champions for the draft; the loop above skips those already taken.
	/// </summary>
	static string[] SimChampions() => Services.Api.Simulation.SimChampions.Liste;
}

[Collection(nameof(ServeurLance))]
public class MatchsTests(ServeurLance serveur) : IClassFixture<ServeurLance>
{
	[Fact]
	public async Task Mes_matchs_le_match_en_cours_et_la_demonstration()
	{
		var loup = await ServeurLance.Connecter("loup@briberix.test");
		var mes = await loup.MesMatchsAsync();
		var enCours = await loup.MesMatchsEnCoursAsync();
		var direct = await loup.MatchsEnDirectAsync("cup");
		// The demo is built from a seed; a second call with the same seed must give the same frame
		// texts.
		var demo = await loup.DemoTournoiAsync(42);

		var match = mes.Matchs.Single(m => m.EnCours);
		Assert.Equal(1, mes.EnCours);
		Assert.Contains(mes.Matchs, m => m.Resultat is "victoire" or "defaite");
		Assert.Contains(enCours.Matchs.Single().Camp, j => j.NomUtilisateur == "loup_blanc");
		Assert.Equal(enCours.Matchs.Single().Ref, direct.Single(d => d.Joueurs.Any(j => j.NomUtilisateur == "loup_blanc")).Ref);
		Assert.Equal("Les Ours", match.Adversaire!.Nom);
		Assert.Equal(demo.Images.Select(i => i.Texte), (await loup.DemoTournoiAsync(42)).Images.Select(i => i.Texte));
		// The last frame is the end step, with exactly one team marked champion.
		Assert.Equal(("fin", 1), (demo.Images[^1].Etape, demo.Images[^1].Equipes.Count(e => e.Etat == "championne")));
	}
}

[Collection(nameof(ServeurLance))]
public class TournoisOrgTests(ServeurLance serveur) : IClassFixture<ServeurLance>
{
	Monde Monde => serveur.Serveur.Monde;

	[Fact]
	public async Task Un_tournoi_d_organisation_cree_inscrit_lance_et_classe()
	{
		var admin = await ServeurLance.Connecter(Monde.AdminCompilationCourriel);
		var hibou = await ServeurLance.Connecter("hibou@briberix.test");
		var loup = await ServeurLance.Connecter("loup@briberix.test");
		var clan = Monde.Organisations[0].Id;
		var g = await admin.GabaritsTournoiAsync(clan);
		// Builds a request with the first rule set offered by the organisation's templates, so no
		// rule key is hard-coded.
		NouveauTournoiOrg Nouveau(string nom) => new(nom, "Un soir.", "2030-01-10T19:00", 4, g.Regles.Keys.First(), "ouvert");
		// A null answer means the creation raised no error.
		Assert.Null(await admin.CreerTournoiOrgAsync(clan, Nouveau("Coupe du test")));
		// A newly created tournament is the last entry of Monde.TournoisOrg, which is how its Id
		// is found here and below.
		var id = Monde.TournoisOrg[^1].Id;
		Assert.Null(await hibou.InscriptionTournoiOrgAsync(id, true));
		Assert.Null(await loup.InscriptionTournoiOrgAsync(id, true));
		await admin.ActionTournoiOrgAsync(id, "lancer");
		var t = await admin.TournoiOrgAsync(id);
		// The final is the single match of the last round of the bracket built when the tournament
		// was launched.
		var finale = t.Tableau![^1].Single();
		// Side A of the final is declared winner, which ends the tournament and feeds the
		// organisation standings.
		await admin.ActionTournoiOrgAsync(id, "gagnant", new { tour = finale.Tour, idx = finale.Idx, equipe_id = EquipeVue.Lire(finale.A)!.Id });
		// The season model switches to classique, and the standings below are read under that
		// model.
		await admin.ChangerSaisonOrganisationAsync(clan, "classique", null, "2029-01-01");
		var classement = await admin.ClassementOrganisationAsync(clan);

		// Un organisateur sans droit : le tournoi est créé, mais sa redevance reste à payer et il ne se lance pas.
		Assert.Null(await hibou.CreerTournoiOrgAsync(98765, Nouveau("Coupe des Veilleurs")));
		var veilleurs = Monde.TournoisOrg[^1].Id;
		var redevance = await hibou.PayerRedevanceTournoiAsync(veilleurs);
		// The first tournament with a cash fee, used to check that registering for it waits for
		// payment.
		var payant = Monde.TournoisOrg.First(x => x.DroitArgentCents is not null).Id;

		Assert.Equal("termine", (await admin.TournoiOrgAsync(id)).Etat);
		// The leader of the classique standings must have 3 + 1 + 5 = 9 points.
		Assert.Equal(("classique", 3 + 1 + 5), (classement.Modele, classement.Lignes[0].Points));
		Assert.Equal("a_payer", redevance.Statut);
		// The payment link must start with the same scheme, host and port as the API base.
		Assert.StartsWith(ApiBriberixHttp.Base.GetLeftPart(UriPartial.Authority), redevance.Url);
		// The unpaid tournament cannot be launched: 402.
		Assert.Equal(402, (await Assert.ThrowsAsync<ApiErreur>(() => hibou.ActionTournoiOrgAsync(veilleurs, "lancer"))).Statut);
		Assert.Equal("a_payer", (await hibou.InscriptionTournoiOrgAsync(payant, true)).Statut);
		// A pending payment does not count as registration.
		Assert.False((await hibou.TournoiOrgAsync(payant)).MonEquipeInscrite);
	}
}

/// <summary>La page d'un tournoi d'organisation lancé, ouverte par hibou, capitaine d'une équipe et pas gérant.</summary>
[Collection(nameof(PagesTests))]
public class TournoiOrgPageTests : BancPages, IClassFixture<ServeurLance>
{
	readonly ServeurLance _serveur;
	Monde Monde => _serveur.Serveur.Monde;

	public TournoiOrgPageTests(ServeurLance serveur)
	{
		_serveur = serveur;
		// Copies the mixed environment's API sources into the settings, so the rendered page calls
		// the running server.
		foreach (var (cle, source) in Environnement.Mixte().SourcesApi) Reglages.SourcesApi[cle] = source;
	}

	/// <summary>
	/// Login used by the page bench: the captain account with the seeded password.
	/// </summary>
	protected override DemandeConnexion Connexion => new("hibou@briberix.test", Monde.MotDePasseSeme, "7j", new Appareil("1", "test"));

	[Fact]
	public async Task Un_joueur_choisit_son_match_au_tableau_et_en_prend_le_code()
	{
		var admin = await ServeurLance.Connecter(Monde.AdminCompilationCourriel);
		var g = await admin.GabaritsTournoiAsync(Monde.Organisations[0].Id);
		await admin.CreerTournoiOrgAsync(Monde.Organisations[0].Id, new("Coupe des joueurs", "Un soir.", "2030-01-10T19:00", 4, g.Regles.Keys.First(), "ouvert"));
		var id = Monde.TournoisOrg[^1].Id;
		await Api.InscriptionTournoiOrgAsync(id, true);
		await (await ServeurLance.Connecter("loup@briberix.test")).InscriptionTournoiOrgAsync(id, true);
		await admin.ActionTournoiOrgAsync(id, "lancer");

		var cut = Render<Components.Pages.TournoiOrgPage>(p => p.Add(x => x.Id, id));
		// Waits until the bracket has loaded and shows the team, since the page fetches it
		// asynchronously.
		cut.WaitForAssertion(() => Assert.Contains(cut.FindAll(".arbre-match"), m => m.TextContent.Contains("Les Hiboux")), Delai);
		// Clicks run through InvokeAsync so the component handles them on its renderer's
		// dispatcher.
		await cut.InvokeAsync(() => cut.FindAll(".arbre-match").First(m => m.TextContent.Contains("Les Hiboux")).ClickAsync(new()));
		await cut.InvokeAsync(() => cut.FindAll("button").Single(b => b.TextContent.Contains("Prendre le code Riot")).ClickAsync(new()));
		cut.WaitForAssertion(() => Assert.Contains("Code de tournoi", cut.Markup), Delai);
		// Only the picked first-round match gets a code, and the code starts with ORG.
		Assert.StartsWith("ORG", Monde.TournoisOrg[^1].Tours[0].Single(m => m.Code is not null).Code);
	}
}

[Collection(nameof(ServeurLance))]
public class IronmanTests(ServeurLance serveur) : IClassFixture<ServeurLance>
{
	Monde Monde => serveur.Serveur.Monde;

	[Fact]
	public async Task L_ironman_inscriptions_billets_equipes_et_classements()
	{
		var hibou = await ServeurLance.Connecter("hibou@briberix.test");
		var renard = await ServeurLance.Connecter("renard@briberix.test");
		var avenir = await hibou.IronmansAsync("a-venir");
		// One free 1v1 event and one paid event are picked from the upcoming list.
		var gratuit = avenir.First(i => i.Prix.Cents == 0 && i.Format == "1v1");
		var payant = avenir.First(i => i.Prix.Cents > 0);

		Assert.Equal("inscrit", (await hibou.InscrireIronmanAsync(gratuit.Id)).Statut);
		Assert.True((await hibou.IronmanAsync(gratuit.Id)).JeSuisInscrit);
		await hibou.RetirerIronmanAsync(gratuit.Id);
		// Rien ne se paie ici : l'équipe payante attend, puis le paiement s'annule.
		var equipe = (await hibou.MesEquipesIronmanAsync()).Equipes.Single(e => e.Format == payant.Format);
		// The captain pays for the team, so the registration stays a_payer and the account does
		// not show as registered.
		var aPayer = await hibou.InscrireIronmanAsync(payant.Id, equipe: equipe.Id, paiement: "capitaine");
		Assert.Equal(("a_payer", false), (aPayer.Statut, (await hibou.IronmanAsync(payant.Id)).JeSuisInscrit));
		// Cancelling needs the registration Id returned when registering.
		Assert.True(await hibou.AnnulerPaiementIronmanAsync(payant.Id, aPayer.Inscription!.Value));
		// Le billet offert à demander va dans la réserve ; celui qu'un ami a donné inscrit en 1v1.
		Assert.Equal("accorde", await renard.DemanderBilletOffertAsync(payant.Id));
		Assert.Equal("attente", await hibou.DemanderBilletOffertAsync(payant.Id));
		var billet = (await hibou.MesBilletsDonnesAsync()).Billets.Single();
		// The given ticket registers on the free 1v1 event with no team; once used, its status
		// becomes utilise.
		Assert.Equal("inscrit", await hibou.UtiliserBilletDonneAsync(billet.Id, gratuit.Id, null));
		Assert.Equal("utilise", (await hibou.MesBilletsDonnesAsync()).Billets.Single().Statut);

		// Les équipes : créer, rejoindre par le code, retirer, dissoudre.
		var creee = (await hibou.CreerEquipeIronmanAsync(new NouvelleEquipeIronman("Les Plumes", "PLU", "3v3"))).Equipes.Single(e => e.Nom == "Les Plumes");
		// Joining by the team code brings the team to two players; removing one leaves one, and
		// dissolving drops the team from the list.
		Assert.Equal(2, (await renard.RejoindreEquipeIronmanAsync(creee.Code)).Equipes.Single(e => e.Id == creee.Id).Joueurs.Count);
		Assert.Single((await hibou.RetirerJoueurEquipeIronmanAsync(creee.Id, Monde.MembreNomme("renard_roux")!.Id)).Equipes.Single(e => e.Id == creee.Id).Joueurs);
		Assert.DoesNotContain((await hibou.DissoudreEquipeIronmanAsync(creee.Id)).Equipes, e => e.Id == creee.Id);

		// Les classements sortent des compétitions terminées : chaque titre vaut 10 points de saison.
		var saison = await hibou.SaisonIronmanAsync("1v1", "faille", "officiel", "");
		var ladder = await hibou.LadderIronmanAsync("1v1", "faille", "officiel");
		Assert.Equal(2, saison!.Lignes.Sum(l => l.Titres));
		// Each title adds 10 season points: with 2 titles, points = victories + 20 + 5 per second
		// place.
		Assert.Equal(saison.Lignes.Sum(l => l.Victoires) + 20, saison.Lignes.Sum(l => l.Points) - 5 * saison.Lignes.Sum(l => l.Deuxiemes));
		// The ladder and the season must count the same total number of games.
		Assert.Equal(saison.Lignes.Sum(l => l.Parties), ladder!.Sum(l => l.Parties));
		Assert.Contains((await hibou.IronmanJoueurAsync("hibou_gris"))!.Competitions, c => c.Tableau.Count == 7);
	}
}

[Collection(nameof(ServeurLance))]
public class CartesServeurTests(ServeurLance serveur) : IClassFixture<ServeurLance>
{
	[Fact]
	public async Task Une_partie_rapide_de_cartes_notee_au_bilan()
	{
		var api = await ServeurLance.Connecter("corbeau@briberix.test");
		var catalogue = await api.CatalogueCartesAsync();
		var deck = await api.DeckCartesAsync("hibou_gris");
		// Card ids are read as long into a set, so each deck id can be checked against the
		// catalogue.
		var ids = catalogue!["cartes"]!.AsArray().Select(c => (long)c!["id"]!).ToHashSet();

		Assert.All(deck.Deck, id => Assert.Contains(id, ids));
		// Sans partie jouée, le deck est tiré au hasard, toujours le même pour ce joueur.
		Assert.Equal("hasard", deck.Source);
		// With no game played, the deck source is hasard, and a second read gives the same deck.
		Assert.Equal(deck.Deck, (await api.DeckCartesAsync("hibou_gris")).Deck);
		await api.NoterPartieCartesAsync("hibou_gris", true, 7);
		var bilan = await api.NoterPartieCartesAsync("loup_blanc", false, 9);
		// After one win and one loss, the second call's record shows 2 games and 1 win overall,
		// and 1 game with no win against that opponent.
		Assert.Equal((2, 1, 1, 0), (bilan.Parties, bilan.Victoires, bilan.Contre.Parties, bilan.Contre.Victoires));
		// Against the first opponent, the record holds the single win.
		Assert.Equal((1, 1), ((await api.BilanCartesAsync("hibou_gris")).Contre.Parties, (await api.BilanCartesAsync("hibou_gris")).Contre.Victoires));
	}
}

[Collection(nameof(ServeurLance))]
public class ClientLolServeurTests(ServeurLance serveur) : IClassFixture<ServeurLance>
{
	Monde Monde => serveur.Serveur.Monde;

	[Fact]
	public async Task Le_client_LoL_ses_parties_et_les_partenaires()
	{
		var admin = await ServeurLance.Connecter(Monde.AdminCompilationCourriel);
		var hibou = await ServeurLance.Connecter("hibou@briberix.test");
		// The Riot id of a seeded member, used as the sender of the upload below.
		var riot = Monde.MembreNomme("sydario")!.RiotId!;
		var lot = new JsonObject
		{
			["riotId"] = riot,
			["parties"] = new JsonArray(
				new JsonObject { ["id"] = 7001, ["file"] = 0, ["joueurs"] = new JsonArray(new JsonObject { ["riotId"] = riot, ["equipe"] = 100, ["victoire"] = true }, new JsonObject { ["riotId"] = "Brume#QC1", ["equipe"] = 200 }) },
				new JsonObject { ["id"] = 7000, ["file"] = 420, ["joueurs"] = new JsonArray() }),
		};

		// The same Riot id shows as owned by the admin account and not by the other account.
		Assert.Equal((true, false), ((await admin.ClientRiotAsync(riot)).AMoi, (await hibou.ClientRiotAsync(riot)).AMoi));
		Assert.Equal("sydario", (await hibou.ClientRiotAsync(riot)).CompteLie!.Nom.ToLowerInvariant());
		// Sending games for a Riot id the account does not own is refused with 403.
		Assert.Equal(403, (await Assert.ThrowsAsync<ApiErreur>(() => hibou.EnvoyerPartiesClientAsync(lot))).Statut);
		// The first upload takes one game and ignores the other; sending the same batch again
		// takes none, ignores one and reports one as already stored.
		Assert.Equal((1, 1, 0), Envoi(await admin.EnvoyerPartiesClientAsync(lot)));
		Assert.Equal((0, 1, 1), Envoi(await admin.EnvoyerPartiesClientAsync(lot)));
		var partenaires = await hibou.PartenairesAsync("sydario");
		// The one opponent has one game, and one other player is counted as off-site.
		Assert.Equal(("Brume#QC1", 1, 1), (partenaires.Contre.Single().RiotId, partenaires.Contre.Single().Parties, partenaires.AutresHorsSite));
		// Les indices de boost sont pour l'administration.
		Assert.Equal(403, (await Assert.ThrowsAsync<ApiErreur>(() => hibou.IndicesBoostAsync("hibou_gris"))).Statut);
		Assert.Contains((await admin.IndicesBoostAsync("hibou_gris")).Indices, i => i.Cle == "partenaire_haut");

		// Turns an upload result into a (received, ignored, already stored) tuple so each upload
		// is compared in one assertion.
		static (int, int, int) Envoi(EnvoiPartiesClient e) => (e.Recues, e.Ignorees, e.Deja);
	}
}
