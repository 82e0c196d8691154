/*
 * Runs admin and member scenarios over HTTP against the server that the ServeurLance fixture
 * launches. Each helper call opens a new signed-in client from an email address. Tests reach into
 * the server's in-memory Monde for ids and entities the API does not return. Each test does an
 * action, then reads it back through another call or another member's client. Failures are checked
 * through ApiErreur's Code or Champ.
 */
using System.Text.Json.Nodes;
using garnevan.sydario.com.Services;
using garnevan.sydario.com.Services.Api;
using garnevan.sydario.com.Services.Api.Simulation;
using garnevan.sydario.com.Services.Lcu;
using ServeurBriberix;

namespace garnevan.sydario.com.Tests;

/// <summary>
/// L'administration, en mode mixte, contre le stand-in du serveur : l'administrateur semé fait l'action principale
/// de chaque page et relit ce qu'elle change. Puis /appel, /carte-joueur et /comptes pour un membre.
/// </summary>
[Collection(nameof(ServeurLance))]
public class AdministrationTests(ServeurLance serveur) : IClassFixture<ServeurLance>
{
	static Task<ApiBriberixMixte> Admin() => ServeurLance.Connecter(Monde.AdminCompilationCourriel);
	/// <summary>
	/// The short name is the local part of a seeded email address, not the user name; Id takes the
	/// full user name.
	/// </summary>
	static Task<ApiBriberixMixte> Membre(string nom) => ServeurLance.Connecter(nom + "@briberix.test");
	/// <summary>
	/// Reads the server's own world, so an unknown name fails with a NullReferenceException rather
	/// than an API error.
	/// </summary>
	long Id(string nom) => serveur.Serveur.Monde.MembreNomme(nom)!.Id;
	/// <summary>
	/// Builds the loose field map that ActionEvenementAsync sends; a repeated key makes
	/// ToDictionary throw.
	/// </summary>
	static Dictionary<string, object> Champs(params (string Cle, object Valeur)[] c) => c.ToDictionary(x => x.Cle, x => x.Valeur);

	[Fact]
	public async Task Administration_donne_des_jetons_reserve_l_application_et_regle_la_saison()
	{
		var admin = await Admin();
		await admin.DonnerJetonsAsync("hibou_gris", 50, "merci");
		// Restricting access while adding one account returns a list with only that account; the
		// last assertion checks that a member not added loses app access.
		var acces = await admin.ChangerAccesAppAsync(restreint: true, ajouter: "Renard Roux");

		Assert.Equal(50, (await (await Membre("hibou")).MoiAsync()).Jetons);
		Assert.Equal(["renard_roux"], acces.Comptes.Select(c => c.NomUtilisateur));
		Assert.Equal((true, false), ((await (await Membre("renard")).MoiAsync()).AccesApp, (await (await Membre("loup")).MoiAsync()).AccesApp));
		// The restriction is lifted again before the season and Cup steps, so members keep app
		// access.
		await admin.ChangerAccesAppAsync(restreint: false);
		// Le départ de la saison est ramené au samedi suivant.
		Assert.Equal("2026-09-05", await admin.ChangerDebutSaisonAsync("2026-09-02"));
		var liste = await admin.FermerCupsAsync(true);
		// Fermées : le vote d'un joueur est refusé, sa place dans la liste d'attente arrive à l'admin sous le nom de sa Cup.
		var hibou = await Membre("hibou");
		Assert.Equal("cups_fermees", (await Assert.ThrowsAsync<ApiErreur>(() => hibou.VoterCupAsync("division_toxique"))).Code);
		await hibou.ReserverPlaceCupsAsync();
		Assert.True(liste.Fermees);
		// Once Cups are closed, a member's reserved waiting place is listed to the admin under the
		// Cup's display name.
		Assert.Equal("Fury Cup", (await admin.ListeCupsAdminAsync()).Joueurs.Single(j => j.Utilisateur == "hibou_gris").NomCup);
		await admin.ReglerCupAsync("amy", new(Inscriptions: "a_venir"));
		Assert.Equal("a_venir", (await hibou.EtatCupsAsync()).Single(c => c.Cle == "supreme_toxicite").Inscriptions);
		// Removing the first waiting entry returns the updated list, which must no longer hold
		// that id.
		Assert.DoesNotContain((await admin.RetirerDeListeCupsAsync(liste.Joueurs[0].Id)).Joueurs, j => j.Id == liste.Joueurs[0].Id);
	}

	[Fact]
	public async Task Le_guet_voit_les_sondages_bloque_et_deconnecte()
	{
		var admin = await Admin();
		// Three wrong-password logins from an anonymous client must each throw; the alerts then
		// count exactly 3 attempts from the test machine.
		for (var i = 0; i < 3; i++)
			await Assert.ThrowsAsync<ApiErreur>(() => new ApiBriberixHttp().ConnexionAsync(new DemandeConnexion("chouette@briberix.test", "faux", "7j", new Appareil("9", "x"))));
		Assert.Equal(3, (int)(await admin.AlertesSecuriteAsync(1))["sondages"]!.AsArray().Single(s => (string?)s!["ip"] == "127.0.0.1")!["tentatives"]!);

		// While the one-hour block holds, even a correct login is refused with code "bloque".
		await admin.BloquerAsync("ip", "127.0.0.1", "1h", "essaie des mots de passe");
		Assert.Equal("bloque", (await Assert.ThrowsAsync<ApiErreur>(() => Membre("chouette"))).Code);
		// Single expects exactly one block to be listed, and lifts it by its id.
		await admin.DebloquerAsync((long)(await admin.AlertesSecuriteAsync(1))["blocages"]!.AsArray().Single()!["id"]!);
		await admin.MarquerCorrectAsync("ip", "127.0.0.1", "mon poste");
		Assert.Empty((await admin.AlertesSecuriteAsync(1))["sondages"]!.AsArray());

		var chouette = await Membre("chouette");
		// Signing out everywhere invalidates the client opened just before, so its next call
		// reports NonConnecte.
		await admin.DeconnecterPartoutAsync(Id("chouette"));
		Assert.True((await Assert.ThrowsAsync<ApiErreur>(() => chouette.MoiAsync())).NonConnecte);
		// Une liste officielle qui n'a pas cette copie-ci la fait voir comme inconnue.
		await admin.EnregistrerHashesAsync([new string('a', 64)]);
		// After a hash list that lacks the running copy's hash is registered, IntegriteApp.Hash
		// must show up among the unknown hashes.
		Assert.Contains(IntegriteApp.Hash, (await admin.AlertesSecuriteAsync(1))["hashInconnus"]!.AsArray().Select(h => (string?)h!["hash"]));
	}

	[Fact]
	public async Task L_application_compte_les_installations_et_se_remet_a_zero()
	{
		var admin = await Admin();
		await admin.SignalerInstallationAsync("poste-essai", "1.2.0", "Linux");
		await admin.PingAppAsync("poste-essai", true);
		var s = await admin.StatistiquesAppAsync();
		Assert.Equal((1, 1, 1), (s.Installations, s.OuvertesMaintenant, s.OuverturesTotal));
		// Setting the minimum to 2.0 marks the one reported version, 1.2.0, as below the minimum.
		Assert.Equal("2.0", await admin.RegleVersionMinimaleAsync("2.0"));
		Assert.True((await admin.VersionsOuvertesAsync())!.Versions.Single().SousMinimale);

		// A wrong password is refused on the motDePasse field; the seeded password then erases one
		// installation.
		Assert.Equal("motDePasse", (await Assert.ThrowsAsync<ApiErreur>(() => admin.RemettreStatistiquesAZeroAsync("faux", false))).Champ);
		Assert.Equal(1, (await admin.RemettreStatistiquesAZeroAsync(Monde.MotDePasseSeme, false)).Efface["installations"]);
		Assert.Equal(0, (await admin.StatistiquesAppAsync()).Installations);
	}

	[Fact]
	public async Task Un_aidant_demande_puis_approuve_des_roles_et_un_ajout_a_une_equipe()
	{
		var renard = await Membre("renard");
		// The member asks for helper status through the profile; the admin then approves the
		// pending request by the member's id.
		await renard.ModifierMoiAsync(new ModificationMoi(Aidant: true));
		var admin = await Admin();
		await admin.DeciderAidantAsync((await admin.AidantsAdminAsync()).Demandes.Single(d => d.Joueur.NomUtilisateur == "renard_roux").Joueur.Id, true);

		Assert.Equal("oui", (await renard.MoiAsync()).Aidant);
		Assert.Equal(["coach", "joueur"], (await admin.RolesMembreAdminAsync("Renard Roux", ["coach", "joueur"])).Roles);
		var meute = serveur.Serveur.Monde.Equipes.Single(e => e.Slug == "la-meute").Id;
		await admin.AjouterMembreAdminAsync(meute, "corbeau", "sub");
		// Adding the same member again, even with another role, is refused with deja_membre.
		Assert.Equal("deja_membre", (await Assert.ThrowsAsync<ApiErreur>(() => admin.AjouterMembreAdminAsync(meute, "corbeau", "main"))).Code);
	}

	[Fact]
	public async Task Une_relance_par_etape_et_par_jour_a_qui_a_lie_Discord()
	{
		var admin = await Admin();
		await admin.RelancerMembreAsync(Id("hibou_gris"), "riot");

		// After a reminder for the "riot" step, that step carries a reminder time; a second one
		// the same day is refused.
		Assert.NotNull((await admin.MembresEtapesAsync()).Single(m => m.Id == Id("hibou_gris")).EtapesRestantes.Single(e => e.Cle == "riot").RelanceLe);
		Assert.Equal("deja_relance", (await Assert.ThrowsAsync<ApiErreur>(() => admin.RelancerMembreAsync(Id("hibou_gris"), "riot"))).Code);
		// A member with no linked Discord cannot be reminded.
		Assert.Equal("sans_discord", (await Assert.ThrowsAsync<ApiErreur>(() => admin.RelancerMembreAsync(Id("corbeau"), "riot"))).Code);
	}

	[Fact]
	public async Task Les_tournois_gratuits_pour_un_joueur_trouve_et_une_organisation()
	{
		var admin = await Admin();
		// The partial search must match exactly one player.
		var trouve = Assert.Single(await admin.RechercheJoueursAdminAsync("renar"));
		await admin.ChangerTournoisGratuitsAsync(new(Joueur: trouve.NomUtilisateur, Gratuit: true));
		var clan = (await admin.OrganisationsListeAdminAsync()).Single(o => o.Slug == "le-clan-modele");
		await admin.ChangerTournoisGratuitsAsync(new(OrganisationId: clan.Id, Gratuit: true));
		var g = await admin.ChangerTournoisGratuitsAsync(new(PrixParDefaut: 750));
		// La redevance des tournois qu'ils créent : au prix réglé, rien à payer pour le membre aux tournois gratuits.
		async Task<RedevanceTournoi> Redevance(string nom)
		{
			var api = await Membre(nom);
			await api.CreerTournoiOrgAsync(98765, new("Coupe d'essai", "Un soir.", "2030-01-10T19:00", 4, "rapide", "ouvert"));
			return (await api.TournoiOrgAsync(serveur.Serveur.Monde.TournoisOrg[^1].Id)).Redevance!;
		}
		// Both fees use the default price of 750 CAD; the third value is true only for the member
		// given free tournaments.
		Assert.Equal(new RedevanceTournoi(750, "CAD", true), await Redevance("renard"));
		Assert.Equal(new RedevanceTournoi(750, "CAD", false), await Redevance("hibou"));

		Assert.Contains("renard_roux", g.Joueurs.Select(TournoisGratuits.Libelle));
		Assert.Equal((750, clan.Id), (g.PrixParDefaut, TournoisGratuits.Identifiant(g.Organisations.Single())));
		Assert.True((await admin.OrganisationsListeAdminAsync()).Single(o => o.Id == clan.Id).Gratuit);
	}

	[Fact]
	public async Task Un_gain_Ironman_se_marque_verse_s_il_a_son_adresse_Interac()
	{
		var admin = await Admin();
		var gains = (await admin.GainsIronmanAsync())!;
		// Exactly one gain must have an Interac address; only that one can be marked as paid.
		var donne = gains.Single(g => g.Interac is not null);
		await admin.VerserGainIronmanAsync(donne.Id);

		Assert.Equal("verse", (await admin.GainsIronmanAsync())!.Single(g => g.Interac is not null).Statut);
		// Le champion le voit sur la page de la compétition qu'il a jouée.
		var champion = await ServeurLance.Connecter(serveur.Serveur.Monde.Membres.Single(m => m.NomAffiche == donne.Joueur).Courriel);
		var sien = (await champion.IronmanAsync(donne.Competition.Id)).MonGain;
		Assert.Equal(("verse", donne.Place, donne.Montant.Cents), (sien.Statut, sien.Place, sien.Cents));
		// Paying the gain with no Interac address is refused with sans_interac.
		Assert.Equal("sans_interac", (await Assert.ThrowsAsync<ApiErreur>(() => admin.VerserGainIronmanAsync(gains.Single(g => g.Interac is null).Id))).Code);
		Assert.Equal("du", (await admin.SkinsIronmanAdminAsync())![0].Statut);
	}

	[Fact]
	public async Task Un_signalement_fonde_devient_la_mesure_du_joueur_signale()
	{
		await (await Membre("renard")).SignalerAsync(new NouveauSignalement("cup", "42", Id("loup_blanc"), "abandon", 12, "A quitté la partie."));
		var admin = await Admin();
		// The admin sees the report as open, with the reporting member's name.
		var s = (await admin.SignalementsAdminAsync()).Single(x => x.Motif == "abandon");
		Assert.Equal(("ouvert", "Renard Roux"), (s.Statut, s.Par.Nom));
		await admin.DeciderSignalementAsync(s.Id, "fonde", "Suspendu des Cups une semaine.");

		Assert.Equal("fonde", (await admin.SignalementsAdminAsync()).Single(x => x.Id == s.Id).Statut);
		// The decision text becomes the sanction on the reported member's appeal page.
		Assert.Equal("Suspendu des Cups une semaine.", (await (await Membre("loup")).AppelAsync()).Mesure.Sanction);
	}

	[Fact]
	public async Task Appel_d_une_mesure_une_fois_jusqu_a_la_reponse()
	{
		var corbeau = await Membre("corbeau");
		// A text that is too short is refused on the texte field, before any appeal is recorded.
		Assert.Equal("texte", (await Assert.ThrowsAsync<ApiErreur>(() => corbeau.FaireAppelAsync("Trop court."))).Champ);
		var vue = await corbeau.FaireAppelAsync("Je n'ai pas vu que ce champion était déjà joué dans la série.");

		Assert.Equal(("recu", "Champion déjà joué (Ironman)"), (vue.Appels.Single().Statut, vue.Mesure.Motif));
		// A second appeal is refused while the first is waiting for an answer; a member without a
		// measure has none to appeal.
		Assert.Equal("appel_en_cours", (await Assert.ThrowsAsync<ApiErreur>(() => corbeau.FaireAppelAsync("Un second appel avant la réponse au premier."))).Code);
		Assert.Null((await (await Membre("hibou")).AppelAsync()).Mesure);
	}

	[Fact]
	public async Task Une_annonce_de_l_organisation_passe_a_l_accueil_puis_s_efface()
	{
		var admin = await Admin();
		var clan = (await admin.MesOrganisationsAnnoncesAsync()).Single(o => o.Slug == "le-clan-modele");
		// Une autre est déjà à l'accueil : le serveur demande laquelle garder, et l'erreur porte les choix.
		var choix = await Assert.ThrowsAsync<ApiErreur>(() => admin.PublierAnnonceAccueilAsync(clan.Id, new("Scrims du jeudi", "Ouverts à tous.", "/lices", null!)));
		// The refusal lists its options in Details; the second option's value, "actuelle", is sent
		// back on the retry.
		Assert.Equal(("choix_requis", "actuelle"), (choix.Code, (string?)choix.Details?["options"]?[1]?["valeur"]));
		var a = await admin.PublierAnnonceAccueilAsync(clan.Id, new("Scrims du jeudi", "Ouverts à tous.", "/lices", "actuelle"));
		Assert.Equal(clan.ALAccueil, a.ALAccueil);
		Assert.Equal(a.Id, await admin.AfficherAnnonceAccueilAsync(clan.Id, a.Id));
		Assert.Equal("Scrims du jeudi", (await admin.AnnoncesAccueilAsync()).Single(x => x.Organisation!.Slug == "le-clan-modele").Titre);

		await admin.SupprimerAnnonceAccueilAsync(a.Id);
		Assert.DoesNotContain(await admin.AnnoncesAccueilAsync(), x => x.Organisation!.Slug == "le-clan-modele");
		// A link that is not a web link is refused on the lien field.
		Assert.Equal("lien", (await Assert.ThrowsAsync<ApiErreur>(() => admin.PublierAnnonceAccueilAsync(clan.Id, new("Ailleurs", "", "ftp://x", null!)))).Champ);
	}

	[Fact]
	public async Task Le_Grand_Tournoi_demarre_avec_des_equipes_d_essai_jusqu_au_champion()
	{
		var admin = await Admin();
		var hibou = await Membre("hibou");
		// Le panneau a les Cups que les joueurs voient en direct.
		Assert.Equal((await hibou.EvenementAsync()).Select(c => c.Cup), (await admin.EvenementAsync()).Select(c => c.Cup));
		// Creating three test teams returns a state with three entries; starting with a 15-minute
		// delay moves the mode to 1.
		Assert.Equal(3, (await admin.ActionEvenementAsync("troll_smurf", "factices", Champs(("n", "3")))).Etat.Count);
		Assert.Equal(1, (await admin.ActionEvenementAsync("troll_smurf", "demarrer", Champs(("minutes", "15")))).Etat.Mode);
		var monde = serveur.Serveur.Monde;
		monde.Edition("troll_smurf", monde.SemaineCourante).Depart = Monde.Maintenant.AddMinutes(-20); // l'heure du dévoilement est passée

		// Trois équipes : un match et une exemptée au premier tour, puis la finale.
		var m = (await admin.PanneauEvenementAsync("troll_smurf")).Etat.Matches.Single(x => x.Winner == 0);
		// Declaring team A the winner leaves exactly one match in the state, the final, which must
		// hold that team.
		var finale = Assert.Single((await admin.ActionEvenementAsync("troll_smurf", "gagnant", Champs(("round", 1), ("idx", m.Idx), ("team", m.A.Id!.Value)))).Etat.Matches);
		Assert.Contains(m.A.Id, new[] { finale.A.Id, finale.B.Id });
		await admin.ActionEvenementAsync("troll_smurf", "gagnant", Champs(("round", 2), ("idx", 0), ("team", finale.B.Id!.Value)));
		var fin = (await hibou.EvenementAsync()).Single(c => c.Cup == "troll_smurf").Etat;
		// After team B wins round 2, a member sees mode 4 and team B as champion.
		Assert.Equal((4, finale.B.Id), (fin.Mode, fin.Champion!.Id));
	}

	[Fact]
	public async Task Les_clics_de_l_application_arrivent_au_fil_du_guet()
	{
		var p = Environnement.Mixte();
		var hibou = await ServeurLance.Connecter("hibou@briberix.test", p);
		var session = new SessionBriberix(hibou, new CoffreJetons(), p, new SansNotification());
		session.Mettre(await hibou.MoiAsync());
		// Clicks are sent to the server in the background, so the admin side polls up to 20 times,
		// 500 ms apart, about 10 seconds.
		JournalClics.Demarrer(hibou, session);
		JournalClics.Noter("button : Entrer", "/seuil", null);

		var admin = await Admin();
		for (var i = 0; i < 20 && !(await Clics()).Any(); i++) await Task.Delay(500);
		Assert.Contains("button : Entrer", (string?)(await Clics()).Single()!["detail"]);

		// Keeps only click events for that member from the admin's security event feed.
		async Task<IEnumerable<JsonNode?>> Clics() => (await admin.EvenementsSecuriteAsync(null))["elements"]!.AsArray()
			.Where(e => (string?)e!["sorte"] == "clics" && (string?)e["nomUtilisateur"] == "hibou_gris");
	}

	[Fact]
	public async Task La_carte_du_joueur_se_lit_et_s_enregistre()
	{
		var chouette = await Membre("chouette");
		// The with-expression keeps every field read from the card except the three changed.
		await chouette.ModifierCarteJoueurAsync((await chouette.CarteJoueurAsync()) with { RiotId = "Chouette#QC1", Serveur = "na", PostePrincipal = "support" });
		var carte = await chouette.CarteJoueurAsync();
		Assert.Equal(("Chouette#QC1", "support"), (carte.RiotId, carte.PostePrincipal));
	}

	[Fact]
	public async Task Comptes_deux_comptes_gardes_et_on_passe_de_l_un_a_l_autre()
	{
		var p = Environnement.Mixte();
		var api = Environnement.Api(p);
		var session = new SessionBriberix(api, new CoffreJetons(), p, new SansNotification());
		DemandeConnexion Demande(string nom) => new(nom + "@briberix.test", Monde.MotDePasseSeme, "7j", session.Appareil);
		session.Ouvrir(await api.ConnexionAsync(Demande("hibou")));
		// Opening the second account makes it the active one, as the next call returns its user
		// name.
		await session.OuvrirSmurfAsync(await api.ConnexionAsync(Demande("renard")));
		Assert.Equal("renard_roux", (await api.MoiAsync()).NomUtilisateur);

		await session.LireApercusAsync();
		// Both stored accounts must still have a valid preview after reading.
		Assert.True(session.Apercus[Id("hibou_gris")].Valide && session.Apercus[Id("renard_roux")].Valide);
		await session.ChangerDeCompteAsync(session.Comptes.Single(c => c.Id == Id("hibou_gris")));
		// Switching changes both the session's current member and the account the API calls use.
		Assert.Equal(("hibou_gris", "hibou_gris"), (session.Moi!.NomUtilisateur, (await api.MoiAsync()).NomUtilisateur));
	}
}
