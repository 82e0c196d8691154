/*
 * Exercises the exchange features through the API client against the launched test server. Each
 * test logs in seeded members with ServeurLance.Connecter and checks both the returned objects and
 * the Code, Champ or Statut of the ApiErreur it expects. Id turns a seeded member name into its id
 * in Monde. Messaging encrypts and decrypts inside the test with ChiffreMessages, so the server
 * only stores ciphertext and keys. Some tests act on Monde directly to pay a coaching order or a
 * donation, which no client call here does. Many tests gather their results first and assert at
 * the end.
 */
using garnevan.sydario.com.Services;
using garnevan.sydario.com.Services.Api;
using garnevan.sydario.com.Services.Messagerie;
using ServeurBriberix;

namespace garnevan.sydario.com.Tests;

/// <summary>Les échanges en mode mixte, face au stand-in : messagerie, chat, réseaux, outils des équipes, Généa, coaching, boutique et soutien.</summary>
[Collection(nameof(ServeurLance))]
public class EchangesTests(ServeurLance serveur) : IClassFixture<ServeurLance>
{
	Monde Monde => serveur.Serveur.Monde;
	/// <summary>
	/// Looks a seeded member up by name; an unknown name fails with a null reference when Id is
	/// read.
	/// </summary>
	long Id(string nom) => Monde.MembreNomme(nom)!.Id;

	[Fact]
	public async Task La_messagerie_relaie_ce_que_l_application_a_chiffre()
	{
		var (syd, hibou) = (await ServeurLance.Connecter("donotreply@sydario.com"), await ServeurLance.Connecter("hibou@briberix.test"));
		// Creates a key pair protected by a passphrase. The public key and the encrypted private
		// copy, with its salt, IV and round count, are registered, and the returned value
		// identifies the sender's key.
		var cle = ChiffreMessages.CreerCle("phrase de sydario");
		var mienne = await syd.NouvelleCleMessagerieAsync(cle.ClePublique, cle.Copie.ClePriveeChiffree, cle.Copie.Sel, cle.Copie.Iv, cle.Copie.Tours);
		var fil = await syd.FilMessagesAsync(Id("hibou_gris"));
		// The thread reports the recipient's current key. CleDePaire derives the shared key from
		// the sender's PKCS#8 private key and both key identifiers, so encryption runs entirely on
		// the client.
		var paire = ChiffreMessages.CleDePaire(cle.Pkcs8, mienne, fil.Cle!.Valeur, fil.Cle.Cle);
		foreach (var texte in new[] { "Scrim ce soir ?", "Je joue jungle." })
		{
			// Each text is encrypted for this sender and recipient pair, and the call returns the
			// IV alongside the ciphertext.
			var (iv, chiffre) = ChiffreMessages.Chiffrer(paire, Id("sydario"), Id("hibou_gris"), texte);
			await syd.EnvoyerMessageAsync(Id("hibou_gris"), iv, chiffre, mienne, fil.Cle.Cle);
		}
		// Sending with a key id that is not the sender's current one is refused, and the final
		// check expects 409.
		var perimee = await Assert.ThrowsAsync<ApiErreur>(() => syd.EnvoyerMessageAsync(Id("hibou_gris"), "iv", "x", "une-autre-cle", fil.Cle.Cle));

		// Both messages count as unread for the recipient until the thread is opened. After
		// reading it, the conversation list shows 0 unread.
		Assert.Equal(2, (await hibou.NouveauxMessagesAsync(0)).NonLus);
		var sienne = (await hibou.MaMessagerieAsync()).Cles.Single();
		var recu = (await hibou.FilMessagesAsync(Id("sydario"))).Messages;
		// The recipient unwraps its own private key with its seeded passphrase and derives the
		// same pair key from the other side, which must decrypt both texts in order.
		var paireHibou = ChiffreMessages.CleDePaire(ChiffreMessages.Deballer(new(sienne.ClePriveeChiffree, sienne.Sel, sienne.Iv, sienne.Tours), Monde.PhraseHibou), sienne.Cle, cle.ClePublique, mienne);
		Assert.Equal(["Scrim ce soir ?", "Je joue jungle."], recu.Select(m => ChiffreMessages.Dechiffrer(paireHibou, m.De, m.A, m.Iv, m.TexteChiffre)));
		Assert.Equal((409, 0), (perimee.Statut, (await hibou.ConversationsAsync()).NonLus));

		await hibou.SignalerMessageAsync(recu[0].Id, "Scrim ce soir ?", "essai");
		await hibou.BloquerMessagesAsync(Id("sydario"), true);
		// Once the recipient blocks the sender, the sender can no longer write.
		Assert.False((await syd.FilMessagesAsync(Id("hibou_gris"))).PeutEcrire);
		await hibou.SupprimerConversationAsync(Id("sydario"));
		Assert.Empty((await hibou.ConversationsAsync()).Conversations);
		// Deleting the conversation only empties the recipient's list, and the sender still sees
		// both messages.
		Assert.Equal(2, (await syd.FilMessagesAsync(Id("hibou_gris"))).Messages.Count);
	}

	[Fact]
	public async Task Le_chat_garde_ce_qu_on_y_ecrit()
	{
		var api = await ServeurLance.Connecter("renard@briberix.test");
		// Keeps the newest message id so the later fetch returns only what was posted after it.
		var dernier = (await api.ChatAsync(null)).Messages[^1].Id;
		await api.EcrireChatAsync("  Bonsoir !  ");
		// Surrounding spaces are trimmed on storage, and 501 characters are refused.
		await Assert.ThrowsAsync<ApiErreur>(() => api.EcrireChatAsync(new string('a', 501)));

		var nouveaux = (await api.ChatAsync(dernier)).Messages;
		// Moi marks the message as written by the caller.
		Assert.Equal(("Bonsoir !", true), (nouveaux.Single().Texte, nouveaux.Single().Moi));
	}

	[Fact]
	public async Task Reseaux_communaute_domaines_social_et_titres_discord()
	{
		var api = await ServeurLance.Connecter("hibou@briberix.test");
		await api.ChoisirCommunauteAsync("qc", true);
		// Choosing and then confirming the community locks it, so PeutChoisir turns false.
		var communaute = await api.ConfirmerCommunauteAsync(true);
		// A value that is not shaped like a code is refused on the 'code' field.
		var code = await Assert.ThrowsAsync<ApiErreur>(() => api.EnregistrerCodeDiscordAsync("lcm", "dh=pas-un-code"));
		await api.EnregistrerCodeDiscordAsync("lcm", "dh=0123456789abcdef01");
		// The domain list returned here has the chosen name's address first, and its second entry
		// reports a registered code.
		var domaines = await api.ChoisirDomaineAsync("Grand-Hibou");
		await api.CreerSocialAsync("motdepasse-social");

		Assert.Equal(["qc"], communaute.Mienne.Select(m => m.Cle));
		Assert.False(communaute.PeutChoisir);
		Assert.Equal("code", code.Champ);
		Assert.Equal(("grand-hibou.sydario.com", true), (domaines.Domaines[0].Adresse, domaines.Domaines[1].CodeEnregistre));
		Assert.True((await api.SocialAsync()).Lie);

		var admin = await ServeurLance.Connecter("donotreply@sydario.com");
		var ordre = Monde.Organisations[0].Id;
		// An unknown server id is refused on the 'serveur' field. A known one, with one role id
		// marked as a title, leaves Coach as the only title.
		var inconnu = await Assert.ThrowsAsync<ApiErreur>(() => admin.ReglerTitresDiscordAsync(ordre, "999", []));
		var titres = await admin.ReglerTitresDiscordAsync(ordre, "734000000000000001", ["734000000000000013"]);
		await admin.SynchroniserTitresDiscordAsync(ordre);
		Assert.Equal("serveur", inconnu.Champ);
		Assert.Equal(["Coach"], titres.Roles.Where(r => r.Titre).Select(r => r.Nom));
		// A regular member cannot read the organisation's Discord titles.
		await Assert.ThrowsAsync<ApiErreur>(() => api.TitresDiscordAsync(ordre));
	}

	[Fact]
	public async Task Un_try_out_recoit_avis_partie_note_et_decision()
	{
		var (hibou, renard, chouette) = (await ServeurLance.Connecter("hibou@briberix.test"), await ServeurLance.Connecter("renard@briberix.test"), await ServeurLance.Connecter("chouette@briberix.test"));
		var equipe = (await hibou.TryoutsAsync()).EquipesGerees.Single().Id;
		var t = await hibou.CreerTryoutAsync(new NouveauTryout(equipe, "chouette", "scrim", ["Placer des balises"], "Support"));
		// A too-short comment is rejected on the 'commentaire' field. A longer one naming
		// objective index 0 is accepted.
		var court = await Assert.ThrowsAsync<ApiErreur>(() => renard.AvisTryoutAsync(t.Id, "oui", "Bien.", [0]));
		await renard.AvisTryoutAsync(t.Id, "oui", "Très bon placement des balises.", [0]);
		// A bare number is refused as a match id, while the regional form with its prefix is
		// linked.
		await Assert.ThrowsAsync<ApiErreur>(() => hibou.RelierPartieTryoutAsync(t.Id, "12345"));
		await hibou.RelierPartieTryoutAsync(t.Id, "NA1_5677646436");
		await hibou.AjouterNoteEquipeAsync(equipe, Id("chouette"), "Disponible le samedi.");
		var fin = await hibou.DeciderTryoutAsync(t.Id, "accepte");

		Assert.Equal(("commentaire", "accepte", true), (court.Champ, fin.Etat, fin.InvitationEnvoyee));
		// The objectives reached, the linked match id and the note text are checked together in
		// one formatted string.
		Assert.Equal("1 NA1_5677646436 Disponible le samedi.", $"{string.Join(",", fin.ObjectifsAtteints)} {fin.Parties.Single().Id} {fin.Notes.Single().Texte}");
		// The objective given at creation ends up among the team's kept objectives.
		Assert.Contains((await hibou.TryoutsAsync()).EquipesGerees.Single().ObjectifsGardes!, g => g.Nom == "Support");
		var vu = await chouette.TryoutAsync(t.Id);
		// Seen by the evaluated player, the review hides its author and the team notes are
		// withheld.
		Assert.Equal((true, null, 0), (vu.JeSuisEvalue, vu.Avis.Single().Auteur, vu.Notes.Count));
	}

	[Fact]
	public async Task Le_recrutement_est_reserve_aux_recruteurs()
	{
		var (renard, corbeau, admin) = (await ServeurLance.Connecter("renard@briberix.test"), await ServeurLance.Connecter("corbeau@briberix.test"), await ServeurLance.Connecter("donotreply@sydario.com"));
		var refus = await Assert.ThrowsAsync<ApiErreur>(renard.RecrutementAsync);
		var r = await corbeau.RecrutementAsync();
		var meute = r.Equipes.Single(e => e.Nom == "La Meute").Id;
		var faucons = r.Equipes.Single(e => e.Nom == "Les Faucons").Id;
		await Assert.ThrowsAsync<ApiErreur>(() => corbeau.AjoutRecrutementAsync(new ActionRecrutement(faucons, "mesange", "main")));
		var ajout = await admin.AjoutRecrutementAsync(new ActionRecrutement(meute, "mesange", "main"));
		await admin.CapitaineRecrutementAsync(new ActionRecrutement(faucons, "mesange"));

		// The non-recruiter is refused with 'interdit'. The recruiter works at team level without
		// captain rights, so acting on the other team fails while the administrator succeeds.
		Assert.Equal(("interdit", "equipe", false), (refus.Code, r.Niveau, r.PeutCapitaine));
		// Adding the player as main is accepted but lowered to sub, and PosteReduit flags the
		// change.
		Assert.Equal(("sub", true), (ajout.Poste, ajout.PosteReduit));
		var apres = await admin.RecrutementAsync();
		Assert.Equal("Mésange", apres.Equipes.Single(e => e.Id == faucons).Capitaine);
		// History lists the newest action first, so the captain change comes before the add.
		Assert.Equal(["capitaine", "ajout"], apres.Historique.Select(h => h.Action));
	}

	[Fact]
	public async Task Managers_suivi_remplacement_et_equipes_sans_capitaine()
	{
		var p = Environnement.Mixte();
		// Routes the teams domain to the server instead of the mixed default, and both clients use
		// this configuration.
		p.SourcesApi["equipes"] = DomainesApi.Serveur;
		var (hibou, admin) = (await ServeurLance.Connecter("hibou@briberix.test", p), await ServeurLance.Connecter("donotreply@sydario.com", p));
		var hiboux = Monde.Equipes.Single(e => e.Slug == "les-hiboux").Id;
		// Inviting a member who has no linked Discord account is refused with discord_requis.
		var sansDiscord = await Assert.ThrowsAsync<ApiErreur>(() => hibou.InviterManagerAsync(hiboux, "corbeau"));
		await hibou.InviterManagerAsync(hiboux, "loup_blanc");
		await hibou.RemplacementAsync(hiboux, Id("renard_roux"), Id("mesange"));
		var gestion = await hibou.GestionEquipeAsync(hiboux);
		Assert.Equal(("discord_requis", "Loup Blanc", "Sydario"), (sansDiscord.Code, gestion.ManagersInvites!.Single().Joueur.NomAffiche, gestion.Managers!.Single().Joueur.NomAffiche));
		// The replacement swaps roles: the replaced player becomes sub and the replacing one main.
		Assert.Equal(("sub", "main"), (gestion.Membres.Single(m => m.Joueur.NomUtilisateur == "renard_roux").Role, gestion.Membres.Single(m => m.Joueur.NomUtilisateur == "mesange").Role));
		await hibou.AnnulerInvitationManagerAsync(hiboux, Id("loup_blanc"));

		await admin.RelancerJoueurAsync(hiboux, Id("renard_roux"));
		// A second reminder right after the first is refused, and the first one shows as RelanceLe
		// in the manager follow-up.
		await Assert.ThrowsAsync<ApiErreur>(() => admin.RelancerJoueurAsync(hiboux, Id("renard_roux")));
		Assert.NotNull((await admin.SuiviManagerAsync()).Single(s => s.Equipe.Id == hiboux).Joueurs.Single(j => j.Joueur.NomUtilisateur == "renard_roux").RelanceLe);

		var tag = await Assert.ThrowsAsync<ApiErreur>(() => admin.CreerEquipeSansCapitaineAsync(new NouvelleEquipeSansCapitaine("Les Milans", "A-", null, null)));
		var milans = await admin.CreerEquipeSansCapitaineAsync(new NouvelleEquipeSansCapitaine("Les Milans", "MIL", null, Monde.Organisations[0].Id));
		Assert.Contains(await admin.MesEquipesSansCapitaineAsync(), e => e.Equipe.Tag == "MIL");
		await admin.SupprimerEquipeSansCapitaineAsync(milans.Equipe.Id);
		// The tag A- was rejected on 'tag'. A valid tag with an organisation id creates the team
		// under that organisation, and deleting it removes it from the list.
		Assert.Equal(("tag", "Le Clan Modèle"), (tag.Champ, milans.Organisation.Nom));
		Assert.DoesNotContain(await admin.MesEquipesSansCapitaineAsync(), e => e.Equipe.Tag == "MIL");
		// Creating a team as manager gives the caller the manager role.
		Assert.Equal("manager", (await admin.CreerEquipeManagerAsync("Les Ducs", "DUC", "")).Role);
	}

	[Fact]
	public async Task Le_tableau_des_disponibilites_suit_ses_filtres()
	{
		var api = await ServeurLance.Connecter("hibou@briberix.test");
		var tout = await api.TableauDisposAsync(new FiltresDispos());
		var supports = await api.TableauDisposAsync(new FiltresDispos(Poste: "support", Voir: "joueurs"));

		Assert.Equal(["Chouette", "Corbeau"], tout.Joueurs.Select(j => j.Texte));
		Assert.Equal(["Loup Blanc"], tout.Coachs!.Select(c => c.Affichage));
		// Filtering on support players keeps a single player and no teams.
		Assert.Equal(("Chouette", 0), (supports.Joueurs.Single().Texte, supports.Equipes.Count));
	}

	[Fact]
	public async Task Genea_la_toile_les_liens_la_fiche_et_le_coffre()
	{
		var arbre = new ApiGenea(await ServeurLance.Connecter("hibou@briberix.test"));
		var toile = await arbre.ToileAsync();
		// The seeded web starts with a starred duo edge, and after the calls below no edge remains
		// starred.
		Assert.Contains(toile.Edges, e => e.Star && e.Kind == "duo");
		var (genre, _) = await arbre.LierAsync(Id("renard_roux"), "ami");
		// A Riot id without a tag is refused on the 'riotId' field.
		var riot = await Assert.ThrowsAsync<ApiErreur>(() => arbre.ConnuAsync("sans-tag", "ami"));
		var fiche = await arbre.PersonneAsync("u" + Id("chouette"));
		// The vault is created from a passphrase and the note is sealed on the client with the
		// returned key. Reopening the vault with the same passphrase must unseal the same text.
		var cle = await arbre.CreerCoffreAsync("une phrase secrète");
		await arbre.NoteAsync("u" + Id("chouette"), ApiGenea.Sceller(cle, "Rencontrée en 2019"));

		Assert.Equal(("ami", "riotId"), (genre, riot.Champ));
		Assert.DoesNotContain((await arbre.ToileAsync()).Edges, e => e.Star);
		// The person card's path runs from the caller through a shared contact to the target.
		Assert.Equal(["Hibou Gris", "Loup Blanc", "Chouette"], fiche.GetProperty("path").EnumerateArray().Select(x => x.GetProperty("name").GetString()));
		var coffre = await arbre.CoffreAsync();
		Assert.Equal("Rencontrée en 2019", ApiGenea.Desceller(ApiGenea.Ouvrir(coffre, "une phrase secrète")!, coffre.Notes["u" + Id("chouette")]));
	}

	[Fact]
	public async Task Une_commande_de_coaching_reste_non_payee_jusqu_a_ce_qu_un_test_la_paie()
	{
		var (hibou, loup) = (await ServeurLance.Connecter("hibou@briberix.test"), await ServeurLance.Connecter("loup@briberix.test"));
		var offre = (await hibou.CoachAsync("loup_blanc")).Offres[0];
		var carte = await hibou.AcheterCoachingAsync("loup_blanc", offre.Id, new AchatCoaching("briberix_carte", true, false));
		var achat = await hibou.AcheterCoachingAsync("loup_blanc", offre.Id, new AchatCoaching("interac", true, true));
		await hibou.InteracEnvoyeAsync(achat.Commande, "C4X9Z2");
		var recu = await Assert.ThrowsAsync<ApiErreur>(() => loup.InteracRecuAsync(achat.Commande, true));
		// Card checkout leaves its order open, and the Interac order moves to envoye once marked
		// as sent. The coach cannot confirm receipt of an unpaid Interac order, error non_paye.
		Assert.Equal(("ouvert", "envoye", "non_paye"), ((await hibou.CommandeCoachingAsync(carte.Commande)).Etat, (await loup.CommandeCoachingAsync(achat.Commande)).Etat, recu.Code));
		Assert.StartsWith("http://127.0.0.1:", carte.Url);

		// Only Monde marks the card order paid. The coach can then declare the session given; the
		// student's problem report is refused, but confirming and reviewing succeed.
		Monde.PayerCommandeCoaching(carte.Commande);
		await loup.SeanceDonneeAsync(carte.Commande);
		await Assert.ThrowsAsync<ApiErreur>(() => hibou.ProblemeSeanceAsync(carte.Commande, "Trop court."));
		await hibou.ConfirmerSeanceAsync(carte.Commande);
		var avis = await hibou.AvisCoachingAsync(carte.Commande, 4, "Des conseils précis sur mon tracé en jungle.", false);
		// A 4-star review leaves the payout in a_verser.
		Assert.Equal(("a_verser", 4), (avis.Versement!.Etat, avis.Avis!.Etoiles));
		// Counts include seeded data: the coach shows 2 reviews and 3 received orders from this
		// student.
		Assert.Equal((2, 3), ((await loup.CoachAsync("loup_blanc")).Avis, (await loup.MesCommandesCoachingAsync()).Recues!.Count(c => c.Eleve!.Nom == "hibou_gris")));
	}

	[Fact]
	public async Task Mon_coaching_fiche_offres_et_etre_paye()
	{
		var api = await ServeurLance.Connecter("chouette@briberix.test");
		Assert.Contains("offre", (await api.MonCoachingAsync()).Manque!);
		// A price of 50 is refused on the prixCents field.
		var prix = await Assert.ThrowsAsync<ApiErreur>(() => api.AjouterOffreCoachingAsync(new OffreModifiee("Revue", "", 50, "seance", 60)));
		await api.AjouterOffreCoachingAsync(new OffreModifiee("Revue de support", "Deux parties revues.", 2000, "seance", 45));
		await api.ModifierMonCoachingAsync(new FicheCoachModifiee(true, "coach", "Le support qui voit tout.", "", "", null, ["support"], ["fr"], ["briberix_carte"], "", ""));
		var interac = await Assert.ThrowsAsync<ApiErreur>(() => api.InteracCoachAsync("pas-un-courriel", "", ""));
		var stripe = await api.ConnecterStripeCoachAsync();
		var calcul = await api.CalculCoachingAsync(3000);

		Assert.Equal(("prixCents", "adresse"), (prix.Champ, interac.Champ));
		var moi = await api.MonCoachingAsync();
		// After an offer is added, only the role is still missing, and the Stripe account stays
		// a_terminer after connecting.
		Assert.Equal(("role", "a_terminer"), (moi.Manque!.Single(), moi.Paiement.Stripe));
		Assert.Equal("a_terminer", (await api.VerifierStripeCoachAsync()).Paiement.Stripe);
		Assert.StartsWith("http://127.0.0.1:", stripe);
		// For 3000 cents, the Interac route leaves the full 3000 in pocket while the card route
		// reports 117 in Stripe fees.
		Assert.Equal((3000, 117), (calcul.Interac.DansTaPoche.Cents, calcul.Carte.FraisStripe.Cents));
	}

	[Fact]
	public async Task La_boutique_fait_un_devis_et_une_commande_non_payee()
	{
		var api = await ServeurLance.Connecter("hibou@briberix.test");
		var maillot = (await api.BoutiqueAsync()).Publique.First(a => a.Tailles.Count > 0);
		var commande = new CommandeBoutique(1, null!, null!, "7", null!, "12 rue des Hiboux, Québec");
		// A quote without a size is refused on 'taille'. With size M it totals 8853 cents, the
		// purchase waits for payment, and paying in tokens fails with jetons_insuffisants.
		var taille = await Assert.ThrowsAsync<ApiErreur>(() => api.DevisBoutiqueAsync(maillot.Id, commande));
		var devis = await api.DevisBoutiqueAsync(maillot.Id, commande with { Taille = "M" });
		var achat = await api.AcheterArticleAsync(maillot.Id, commande with { Taille = "M" });
		var jetons = await Assert.ThrowsAsync<ApiErreur>(() => api.AcheterArticleEnJetonsAsync(maillot.Id, commande with { Taille = "M" }));
		var mienne = (await api.MesCommandesAsync()).Single();
		await api.ConfirmerAdresseCommandeAsync(mienne.Id, null!);

		Assert.Equal(("taille", 8853, "a_payer", "jetons_insuffisants"), (taille.Champ, devis.Total.Cents, achat.Statut, jetons.Code));
		// Confirming the address sets AdresseConfirmee while PayeeLe stays null.
		Assert.Equal((null, true), ((await api.MesCommandesAsync()).Single().PayeeLe, (await api.MesCommandesAsync()).Single().AdresseConfirmee));
		Assert.False((await api.MaCertificationAsync()).Certifie);
	}

	[Fact]
	public async Task Un_don_n_entre_au_registre_qu_une_fois_paye_et_on_postule()
	{
		var api = await ServeurLance.Connecter("renard@briberix.test");
		var avant = (await api.RegistreDonsAsync()).Total.DonneCents;
		// A gift without a donor name is refused on 'nom'.
		var sansNom = await Assert.ThrowsAsync<ApiErreur>(() => api.DonnerBoursesAsync(new NouveauDon(2000, "semaine", null, [], "", "personne", false, null)));
		var don = await api.DonnerBoursesAsync(new NouveauDon(2000, "divise", 4, ["or"], "Renard", "personne", false, "Bonne chance !"));
		var organisme = await api.DonOrganismeAsync((await api.SoutenirAsync()).Organismes[1].Id, 1000);
		// Unpaid gifts leave the register total unchanged, still equal to avant.
		Assert.Equal(("nom", "a_payer", "a_payer", avant), (sansNom.Champ, don.Statut, organisme.Statut, (await api.RegistreDonsAsync()).Total.DonneCents));

		Monde.PayerDon(don.Don!.Value);
		var registre = await api.RegistreDonsAsync();
		// Once Monde pays the gift, the total grows by exactly 2000, and the gift appears split
		// into the 4 parts requested with divise.
		Assert.Equal((avant + 2000, 4), (registre.Total.DonneCents, registre.Dons.Single(d => d.Donateur == "Renard").Repartition.Count));

		// The streamer application with the missing field is refused, and the moderator
		// application is recorded.
		await Assert.ThrowsAsync<ApiErreur>(() => api.PostulerAsync(new CandidatureEmploi("streamer", ["fr"], "twitch", null!, "Je diffuse les Cups depuis un an.")));
		await api.PostulerAsync(new CandidatureEmploi("moderateur", ["fr"], null!, null!, "Je modère un serveur depuis un an."));
		Assert.Equal("moderateur", (await api.SoutenirAsync()).MesCandidatures.Single().Poste);
	}

	[Fact]
	public async Task Commanditaires_publicites_et_paiements_d_une_organisation()
	{
		var (hibou, admin) = (await ServeurLance.Connecter("hibou@briberix.test"), await ServeurLance.Connecter("donotreply@sydario.com"));
		var lien = await Assert.ThrowsAsync<ApiErreur>(() => hibou.AjouterCommanditaireAsync("equipe", null, "Souris Agile", "pas-une-adresse", null, null));
		await hibou.AjouterCommanditaireAsync("equipe", null, "Souris Agile", "https://souris.test/", "Des souris pour gagner.", null);
		var ajoute = (await hibou.MesCommanditairesAsync("equipe", null)).Liste[^1];
		await hibou.MonterCommanditaireAsync(ajoute.Id, "equipe", null);
		// A non-URL link is refused on 'lien'. Moving the new sponsor up puts it first on the
		// public team page.
		Assert.Equal(("lien", "Souris Agile, Café du Nexus"), (lien.Champ, string.Join(", ", (await hibou.CommanditairesEquipeAsync("les-hiboux")).Select(c => c.Nom))));
		// The administrator is refused when listing sponsors in the team scope.
		await Assert.ThrowsAsync<ApiErreur>(() => admin.MesCommanditairesAsync("equipe", null));
		Assert.Contains((await hibou.PublicitesAsync()).Cartes, c => c.Adresse == "/coach/loup_blanc");

		var ordre = Monde.Organisations[0].Id;
		var fiche = await admin.ChangerFichePaiementOrgAsync(ordre, new FichePaiementOrg("Le Clan Modèle inc.", "paiements@clan.test", true, [new TaxeOrg("TPS", null, 5)]));
		var reel = await Assert.ThrowsAsync<ApiErreur>(() => admin.ChangerModePaiementOrgAsync(ordre, "live"));
		await admin.ConnecterStripeOrgAsync(ordre, "test");
		// Saving the payment sheet returns its legal name. Live mode is refused with
		// live_indisponible, while the test-mode account connects and stays a_terminer.
		Assert.Equal(("Le Clan Modèle inc.", "live_indisponible", "a_terminer"), (fiche.Fiche!.NomLegal, reel.Code, (await admin.VerifierStripeOrgAsync(ordre, "test")).Comptes!.Test));
		Assert.Single(await admin.HistoriquePaiementsOrgAsync(ordre));
		// The organisation has one payment history entry, and a regular member cannot read its
		// payments.
		await Assert.ThrowsAsync<ApiErreur>(() => hibou.PaiementsOrgAsync(ordre));
	}
}
