/*
 * Runs account, data, token, invoice and video scenarios against a launched test server through
 * the application's API client. Tests log in with ServeurLance.Connecter. Values only the server
 * knows, such as a pending code, the seeded password or a TOTP code, are read from or computed
 * with the server's Monde. The invoice test opens the returned PDF with PdfSharp and walks its
 * content stream through Chaines to collect the text. The video test writes a random file and
 * sends it through the resumable upload, after first cutting one attempt short on purpose.
 */
using System.Text.Json.Nodes;
using garnevan.sydario.com.Services;
using garnevan.sydario.com.Services.Api;
using PdfSharp.Pdf.Content;
using PdfSharp.Pdf.Content.Objects;
using PdfSharp.Pdf.IO;
using ServeurBriberix;

namespace garnevan.sydario.com.Tests;

/// <summary>
/// Les comptes liés, mes données, la bourse et ses factures, les vidéos des matchs : en mode mixte, face au stand-in
/// du serveur, par l'API de l'application.
/// </summary>
[Collection(nameof(ServeurLance))]
public class ComptesTests(ServeurLance serveur) : IClassFixture<ServeurLance>
{
	/// <summary>
	/// Shortcut to the server's seeded world, used to read pending codes and seeded secrets and to
	/// compute TOTP codes.
	/// </summary>
	Monde Monde => serveur.Serveur.Monde;

	[Fact]
	public async Task Comptes_lies_lier_delier_puis_un_compte_secondaire_confirme_par_son_code()
	{
		var (loup, corbeau) = (await ServeurLance.Connecter("loup@briberix.test"), await ServeurLance.Connecter("corbeau@briberix.test"));
		var lies = await loup.LierCompteAsync(corbeau.Jeton!, "secondaire", null);
		Assert.Equal(["corbeau"], lies.Comptes.Select(c => c.Joueur.NomUtilisateur));
		// Le compte lié n'en lie pas d'autres ; le maître le voit délié.
		Assert.Equal("pas_maitre", (await Assert.ThrowsAsync<ApiErreur>(() => corbeau.LierCompteAsync(loup.Jeton!, "secondaire", null))).Code);
		// Unlinking by the linked player's id leaves the master with an empty list.
		Assert.Empty((await loup.DelierCompteAsync(lies.Comptes[0].Joueur.Id)).Comptes);

		await loup.CreerCompteSecondaireAsync("louveteau", "louveteau@briberix.test");
		// The pending secondary is keyed by the master's member id. Reading its real code lets the
		// test pick one that surely differs: 111111 when the code is 000000, otherwise 000000.
		// That wrong code must fail on the 'code' field.
		var code = Monde.SecondairesEnAttente[Monde.MembreNomme("loup_blanc")!.Id].Code;
		Assert.Equal("code", (await Assert.ThrowsAsync<ApiErreur>(() => loup.ConfirmerCompteSecondaireAsync(code == "000000" ? "111111" : "000000", "louveteau2026"))).Champ);
		Assert.Equal("louveteau", (await loup.ConfirmerCompteSecondaireAsync(code, "louveteau2026")).Utilisateur.NomUtilisateur);

		var api = Environnement.Api(Environnement.Mixte());
		// A fresh client logged in as the new secondary sees loup_blanc as master, itself as not
		// master, and itself as the only linked account.
		api.Jeton = (await api.ConnexionAsync(new DemandeConnexion("louveteau@briberix.test", "louveteau2026", "7j", new Appareil("1", "test")))).Jeton;
		var groupe = await api.ComptesLiesAsync();
		Assert.Equal(("loup_blanc", false, "louveteau"), (groupe.Maitre.NomUtilisateur, groupe.MoiMaitre, groupe.Comptes.Single().Joueur.NomUtilisateur));
	}

	[Fact]
	public async Task Mes_donnees_s_exportent_et_le_compte_se_supprime_avec_son_mot_de_passe()
	{
		var api = Environnement.Api(Environnement.Mixte());
		// Local factory so both sessions log in with identical credentials.
		DemandeConnexion Connexion() => new("pic@briberix.test", "motdepasse1", "7j", new Appareil("1", "test"));
		api.Jeton = (await api.InscriptionAsync(new DemandeInscription("pic_vert", "pic@briberix.test", "motdepasse1", "Paul", "Vert", "fr", "", new Appareil("1", "test")))).Jeton;
		var export = JsonNode.Parse(await api.MesDonneesAsync())!;
		Assert.Equal(("pic_vert", "Paul"), ((string?)export["compte"]!["nomUtilisateur"], (string?)export["nomReel"]!["prenom"]));

		// A wrong password is rejected on the motDePasse field, and nothing is deleted.
		Assert.Equal("motDePasse", (await Assert.ThrowsAsync<ApiErreur>(() => api.SupprimerMonCompteAsync("pas le bon"))).Champ);
		// This second session is opened before deletion and must be cut off afterwards: MoiAsync
		// then fails with 401, and a new login fails with identifiants_invalides.
		var autreSession = Environnement.Api(Environnement.Mixte());
		autreSession.Jeton = (await autreSession.ConnexionAsync(Connexion())).Jeton;
		await api.SupprimerMonCompteAsync("motdepasse1");
		Assert.Equal(401, (await Assert.ThrowsAsync<ApiErreur>(() => autreSession.MoiAsync())).Statut);
		Assert.Equal("identifiants_invalides", (await Assert.ThrowsAsync<ApiErreur>(() => api.ConnexionAsync(Connexion()))).Code);
	}

	[Fact]
	public async Task Bourse_les_jetons_de_l_administration_un_achat_qui_attend_et_le_pdf_d_une_facture()
	{
		// The administrator grants 75 tokens with a note. Buying pack p2 stays a_payer, so the
		// balance is exactly 75 and the journal holds one entry carrying that note. The payment
		// URL points at the test server.
		await (await ServeurLance.Connecter(Monde.AdminCompilationCourriel)).DonnerJetonsAsync("chouette", 75, "bravo");
		var chouette = await ServeurLance.Connecter("chouette@briberix.test");
		var achat = await chouette.AcheterJetonsAsync("p2");
		var jetons = await chouette.MesJetonsAsync();
		Assert.Equal((75, "a_payer", "bravo"), (jetons.Solde, achat.Statut, jetons.Journal.Single().Note));
		Assert.StartsWith(serveur.Serveur.Adresse, achat.Url);

		var hibou = await ServeurLance.Connecter("hibou@briberix.test");
		var facture = (await hibou.FacturesAsync()).Factures.Single();
		// While two-factor is off, downloading the invoice PDF is refused with 403.
		Assert.Equal(403, (await Assert.ThrowsAsync<ApiErreur>(() => hibou.PdfFactureAsync(facture.Id, "000000", Monde.MotDePasseSeme))).Statut);
		var secret = (await hibou.Commencer2faAsync()).Secret!;
		// Computes the code for the current 30-second step since the Unix epoch, so each call
		// yields the code valid at that moment.
		string Totp() => Monde.CodeTotp(secret, DateTimeOffset.UtcNow.ToUnixTimeSeconds() / 30);
		await hibou.Activer2faAsync(Totp());
		// A malformed code fails on the code field. A valid one returns the PDF and marks the
		// invoice as opened (OuverteLe).
		Assert.Equal("code", (await Assert.ThrowsAsync<ApiErreur>(() => hibou.PdfFactureAsync(facture.Id, "12345x", Monde.MotDePasseSeme))).Champ);
		var pdf = await hibou.PdfFactureAsync(facture.Id, Totp(), Monde.MotDePasseSeme);

		// Only the first page is read. Its content objects are flattened to strings and
		// concatenated so the expected words can be searched.
		var texte = string.Concat(Chaines(ContentReader.ReadContent(PdfReader.Open(new MemoryStream(pdf), PdfDocumentOpenMode.Import).Pages[0])));
		Assert.Contains("Billet de la Fury Cup", texte);
		Assert.Contains("Total", texte);
		Assert.NotNull((await hibou.FacturesAsync()).Factures.Single().OuverteLe);
	}

	/// <summary>
	/// Recursively gathers string operands: a CString yields its value, operators and sequences are
	/// walked into, and any other object yields nothing.
	/// </summary>
	static IEnumerable<string> Chaines(CObject o) => o switch
	{
		CString s => [s.Value],
		COperator op => op.Operands.SelectMany(Chaines),
		CSequence suite => suite.SelectMany(Chaines),
		_ => [],
	};

	[Fact]
	public async Task Videos_un_fichier_part_par_l_envoi_reprenable_et_se_lie_au_match()
	{
		var renard = await ServeurLance.Connecter("renard@briberix.test");
		var fichier = Path.Combine(Environnement.Donnees, "match.mp4");
		// 9 MiB plus 123 bytes, so the size is not a multiple of 1 MiB.
		var octets = new byte[9 * 1024 * 1024 + 123];
		Random.Shared.NextBytes(octets);
		await File.WriteAllBytesAsync(fichier, octets);
		var type = EnvoiYoutube.TypeVideo(fichier);

		var envoi = await renard.CommencerEnvoiVideoAsync("division_ultra_toxique", 1, 1, new DebutEnvoiVideo("match", 1, octets.Length, type, true));
		Assert.StartsWith(serveur.Serveur.Adresse, envoi.Url);
		// Finishing before any bytes have arrived fails with envoi_incomplet.
		Assert.Equal("envoi_incomplet", (await Assert.ThrowsAsync<ApiErreur>(() => renard.TerminerEnvoiVideoAsync(envoi.Id, ""))).Code);
		// Un premier essai coupé après un mégaoctet : l'envoi reprend là où l'adresse d'envoi en est.
		using (var coupe = new HttpRequestMessage(HttpMethod.Put, envoi.Url) { Content = new ByteArrayContent(octets, 0, 1 << 20) })
		{
			// Declares the first 1 MiB, bytes 0 to 1048575 out of the total. A 308 answer means
			// the server kept them and waits for the rest.
			coupe.Content.Headers.ContentRange = new(0, (1 << 20) - 1, octets.Length);
			Assert.Equal(308, (int)(await new HttpClient().SendAsync(coupe)).StatusCode);
		}
		// The id returned here is what TerminerEnvoiVideoAsync needs to close the upload.
		var id = await EnvoiYoutube.EnvoyerAsync(envoi.Url, fichier, type, null, CancellationToken.None);
		var envoyee = await renard.TerminerEnvoiVideoAsync(envoi.Id, id!);

		var video = (await renard.RediffusionsAsync(null, null!)).Elements.Single();
		Assert.Equal((envoyee.Url, true, "Renard Roux", "Les Lynx"), (video.Url, video.Heberge, video.Auteur, video.A.Nom));
		// Downloading the hosted video must return exactly the random bytes, so the resumed upload
		// left no gap and no repeated part.
		Assert.Equal(octets, await new HttpClient().GetByteArrayAsync(video.Url));
		// Une vidéo liée ne se remplace pas.
		var doublon = await Assert.ThrowsAsync<ApiErreur>(() => renard.LierVideoAsync("division_ultra_toxique", 1, 1, new NouvelleVideo("match", 1, "https://youtu.be/abcdefgh", true)));
		Assert.Equal("deja_liee", doublon.Code);
	}
}
