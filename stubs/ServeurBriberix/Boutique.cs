// Stand-in du serveur BRIBERIX : la boutique (/boutique : articles, devis, achat, commandes, certification),
// le soutien (/soutenir : dons aux organismes, dons aux bourses et leur registre, commanditaires du site,
// emplois), les commanditaires des équipes et des organisations (BandeauCommanditaires,
// GestionCommanditaires), les publicités (BandeauPublicites) et les paiements d'une organisation
// (PaiementsOrganisation). Rien n'est jamais payé : un achat ou un don reste « a_payer », son adresse de
// paiement est une page de ce poste ; seul un test le marque payé (PayerDon).
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using garnevan.sydario.com.Services.Api;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Routing;

namespace ServeurBriberix;

/// <summary>Un don : à un organisme ou aux bourses des Cups. Payé seulement par un test (ou semé payé).</summary>
public sealed class DonGarde
{
	public long Id, Compte;
	public long? Organisme;
	public NouveauDon? Bourses;
	public int MontantCents;
	public DateTimeOffset Le = DateTimeOffset.UtcNow;
	public DateTimeOffset? PayeLe;
}

/// <summary>Un commanditaire d'un groupe : « equipe », « organisation », ou « site » (ceux de la plateforme).</summary>
public sealed record CommanditaireGarde(long Id, string Genre, long Groupe, string Nom, string? Lien, string? Message, string? Logo);

/// <summary>Les paiements d'une organisation : le mode et l'état de ses comptes Stripe (jamais prêts ici).</summary>
public sealed class PaiementsOrgGardes
{
	public string Mode = "test";
	public Dictionary<string, string> Comptes = new() { ["test"] = "aucun", ["live"] = "aucun" };
	public FichePaiementOrg? Fiche;
	public List<PaiementRecuOrg> Historique = [];
}

public sealed partial class Monde
{
	public readonly List<ArticleBoutique> Articles = [];
	public readonly List<(long Id, long Compte, MaCommande Commande)> CommandesBoutique = [];
	public readonly List<Organisme> Organismes = [];
	public readonly List<DonGarde> Dons = [];
	public readonly List<CommanditaireGarde> Commanditaires = [];
	public readonly List<(long Compte, MaCandidature Candidature, CandidatureEmploi Formulaire)> Candidatures = [];
	/// <summary>Par id d'organisation, celles du monde comme celles de la simulation.</summary>
	public readonly Dictionary<long, PaiementsOrgGardes> PaiementsOrgs = [];
	static readonly List<Emploi> Emplois =
	[
		new("streamer", "Streamer de la communauté", "Diffuse les Cups et tes parties sous la bannière du clan.", ["fr", "en"], false, null, ["twitch", "kick", "youtube", "site"]),
		new("moderateur", "Modérateur Discord", "Garde le Discord accueillant, le soir ou la fin de semaine.", ["fr"], false, null),
	];
	const int CommanditairesMax = 6;

	void SemerBoutique()
	{
		var ordre = Organisations[0];
		var breve = Breve(ordre);
		Articles.Add(new ArticleBoutique(NouvelId(), "Maillot du Clan Modèle", "Le maillot officiel, floqué à ton nom.", new Argent(6500, "CAD"), new Argent(1200, "CAD"), "publique", breve,
			["S", "M", "L", "XL"], new DemandePerso(true, true, false), []));
		Articles.Add(new ArticleBoutique(NouvelId(), "Tasse BRIBERIX", "Pour le café des longues Cups.", new Argent(1800, "CAD"), new Argent(800, "CAD"), "publique", breve, [], new DemandePerso(false, false, true), []));
		Articles.Add(new ArticleBoutique(NouvelId(), "Chandail d'équipe", "Réservé aux équipes de l'organisation.", new Argent(4500, "CAD"), new Argent(1200, "CAD"), "interne", breve,
			["M", "L"], new DemandePerso(true, false, false), []));
		Organismes.Add(new Organisme(NouvelId(), "Fondation Pixel", "Des ordinateurs pour les écoles de quartier.", null, null, null, 100000));
		Organismes.Add(new Organisme(NouvelId(), "Les Petits Joueurs", "Des ateliers de jeu vidéo pour les enfants hospitalisés.", null, null, null, 50000));
		var (chouette, hibou, loup) = (MembreNomme("chouette")!, MembreNomme("hibou_gris")!, MembreNomme("loup_blanc")!);
		// Des dons d'avant, déjà payés alors : le registre et les organismes ont de quoi montrer.
		Dons.Add(new DonGarde { Id = NouvelId(), Compte = chouette.Id, MontantCents = 5000, Le = DateTimeOffset.UtcNow.AddDays(-12), PayeLe = DateTimeOffset.UtcNow.AddDays(-12),
			Bourses = new NouveauDon(5000, "semaine", null, ["or"], chouette.NomAffiche, "personne", false, "Bonne saison à tous !") });
		Dons.Add(new DonGarde { Id = NouvelId(), Compte = loup.Id, MontantCents = 2000, Le = DateTimeOffset.UtcNow.AddDays(-5), PayeLe = DateTimeOffset.UtcNow.AddDays(-5),
			Bourses = new NouveauDon(2000, "divise", 4, [], "", "personne", true, null) });
		Dons.Add(new DonGarde { Id = NouvelId(), Compte = hibou.Id, Organisme = Organismes[0].Id, MontantCents = 2500, PayeLe = DateTimeOffset.UtcNow.AddDays(-3) });
		var hiboux = Equipes.First(e => e.Slug == "les-hiboux");
		Commanditaires.Add(new(NouvelId(), "equipe", hiboux.Id, "Café du Nexus", "https://cafe-du-nexus.test/", "Le café des joueurs de nuit.", null));
		Commanditaires.Add(new(NouvelId(), "organisation", ordre.Id, "Souris Agile", "https://souris-agile.test/", "Des souris pour gagner.", null));
		Commanditaires.Add(new(NouvelId(), "site", 0, "Écran Plat inc.", "https://ecran-plat.test/", "Partenaire de la plateforme.", null));
		PaiementsOrgs[ordre.Id] = new PaiementsOrgGardes
		{
			Historique = [new PaiementRecuOrg(NouvelId(), new TournoiBref(NouvelId(), "Tournoi d'essai"), new EquipeBreve(hiboux.Tag, hiboux.Nom), "test",
				new Argent(2000, "CAD"), new Argent(300, "CAD"), new Argent(100, "CAD"), "paye", DateTimeOffset.UtcNow.AddDays(-20), null)],
		};
	}

	/// <summary>Pour un test : le don est payé (le seul chemin qui le paie).</summary>
	public void PayerDon(long id) => Dons.First(d => d.Id == id).PayeLe = DateTimeOffset.UtcNow;

	IEnumerable<ArticleBoutique> ArticlesVus(Compte moi, string portee) => Articles.Where(a => a.Portee == portee
		&& (portee == "publique" || OrganisationsDe(moi).Any(o => o.Id == a.Organisation.Id)));

	ArticleBoutique Article(Compte moi, long id) => Articles.FirstOrDefault(a => a.Id == id && ArticlesVus(moi, a.Portee).Contains(a)) ?? throw new Refus("introuvable", "Cet article n'existe pas.", 404);

	DevisBoutique Devis(Compte moi, ArticleBoutique a, CommandeBoutique c)
	{
		if (c.Quantite is < 1 or > 20) throw new Refus("quantite_invalide", "De 1 à 20 articles.", 400, "quantite");
		if (a.Tailles.Count > 0 && !a.Tailles.Contains(c.Taille)) throw new Refus("taille_requise", "Choisis une taille.", 400, "taille");
		if (c.NomPersonnalise is { Length: > 0 } nom && (!a.Demande.Nom || nom.Length > 16)) throw new Refus("perso_invalide", "Un nom de 16 caractères au plus, sur un article qui le permet.", 400, "nomPersonnalise");
		if (c.NumeroPersonnalise is { Length: > 0 } numero && (!a.Demande.Numero || !Regex.IsMatch(numero, "^[0-9]{1,2}$"))) throw new Refus("numero_invalide", "Un numéro de 0 à 99.", 400, "numeroPersonnalise");
		if (c.MessagePersonnalise is { Length: > 0 } message && (!a.Demande.Message || message.Length > 60)) throw new Refus("perso_invalide", "Un message de 60 caractères au plus, sur un article qui le permet.", 400, "messagePersonnalise");
		var montant = a.Prix.Cents * c.Quantite + a.Envoi.Cents;
		var taxes = moi.RegionFiscale == "QC" ? (int)Math.Round(montant * 0.14975) : (int)Math.Round(montant * 0.05);
		return new DevisBoutique(c.Quantite, c.Taille, new Argent(montant, "CAD"), new Argent(taxes, "CAD"), new Argent(montant + taxes, "CAD"), (montant + taxes + 9) / 10, moi.Jetons);
	}

	MaCommande NouvelleCommandeBoutique(Compte moi, ArticleBoutique a, CommandeBoutique c, DevisBoutique d, string etat, bool payee)
	{
		if ((c.Adresse ?? "").Trim().Length < 10) throw new Refus("adresse_requise", "Écris l'adresse de livraison complète.", 400, "adresse");
		var commande = new MaCommande(NouvelId(), a.Nom, a.Organisation.Nom, d.Quantite, d.Taille ?? "", d.Total, d.Jetons, etat, c.Adresse!.Trim(), false, payee ? DateTimeOffset.UtcNow : null, null);
		CommandesBoutique.Add((commande.Id, moi.Id, commande));
		return commande;
	}

	List<CommanditaireGroupe> Groupe(string genre, long groupe) =>
		[.. Commanditaires.Where(c => c.Genre == genre && c.Groupe == groupe).Select(c => new CommanditaireGroupe(c.Id, c.Nom, c.Lien ?? "", c.Message ?? "", c.Logo ?? ""))];

	/// <summary>Les commanditaires d'une équipe, pour sa gestion.</summary>
	List<CommanditaireGroupe> CommanditairesDe(string genre, long groupe) => Groupe(genre, groupe);

	/// <summary>Le groupe dont l'appelant gère les commanditaires : son équipe (capitaine) ou une organisation qu'il administre.</summary>
	(long Id, string Nom) GroupeGere(Compte moi, string genre, long? organisation)
	{
		if (genre == "equipe")
			return Equipes.FirstOrDefault(e => e.Capitaine == moi.Id) is { } e ? (e.Id, e.Nom) : throw new Refus("interdit", "Seul le capitaine gère les commanditaires de son équipe.", 403);
		if (genre == "organisation" && organisation is { } id && Organisations.FirstOrDefault(o => o.Id == id) is { } o)
			return o.Admins.Contains(moi.Id) ? (o.Id, o.Nom) : throw new Refus("interdit", "Seul le chef de l'organisation gère ses commanditaires.", 403);
		throw new Refus("groupe_inconnu", "Ce groupe n'existe pas.", 404);
	}

	PaiementsOrgGardes PaiementsDe(HttpContext h, long id)
	{
		var moi = Qui(h);
		if (Organisations.FirstOrDefault(o => o.Id == id) is { } o && !o.Admins.Contains(moi.Id))
			throw new Refus("interdit", "Seul le chef de l'organisation règle ses paiements.", 403);
		return PaiementsOrgs.TryGetValue(id, out var p) ? p : PaiementsOrgs[id] = new PaiementsOrgGardes();
	}

	static PaiementsOrg Vue(long id, PaiementsOrgGardes p) => new(id, false, 5, p.Comptes[p.Mode] == "pret", p.Mode, null,
		new ComptesStripeOrg(p.Comptes["test"], p.Comptes["live"]), p.Comptes["live"] == "pret", p.Fiche);

	static string ModeStripe(JsonObject o) => (string?)o["mode"] is "test" or "live" ? (string)o["mode"]! : throw new Refus("mode_invalide", "Mode « test » ou « live ».", 400, "mode");

	void RoutesBoutique(RouteGroupBuilder g)
	{
		// ---- Boutique ----
		g.MapGet("boutique", (HttpContext h) =>
		{
			var moi = Qui(h);
			return new Boutique(true, [.. ArticlesVus(moi, "publique")], [.. ArticlesVus(moi, "interne")], "");
		});
		g.MapGet("boutique/{id:long}", (HttpContext h, long id) => Article(Qui(h), id));
		g.MapPost("boutique/{id:long}/devis", (HttpContext h, long id, CommandeBoutique c) =>
		{
			var moi = Qui(h);
			return Devis(moi, Article(moi, id), c);
		});
		g.MapPost("boutique/{id:long}/achat", (HttpContext h, long id, CommandeBoutique c) =>
		{
			var moi = Qui(h);
			var a = Article(moi, id);
			var commande = NouvelleCommandeBoutique(moi, a, c, Devis(moi, a, c), "en attente du paiement", false);
			return new ResultatAchat("a_payer", PaiementFictif(h, $"stripe/boutique/{commande.Id}"), $"boutique-{commande.Id}");
		});
		g.MapPost("boutique/{id:long}/achat-jetons", (HttpContext h, long id, CommandeBoutique c) =>
		{
			var moi = Qui(h);
			var a = Article(moi, id);
			var d = Devis(moi, a, c);
			if (moi.Jetons < d.Jetons) throw new Refus("jetons_insuffisants", $"Il te faut {d.Jetons} jetons ; tu en as {moi.Jetons}.", 402);
			NouvelleCommandeBoutique(moi, a, c, d, "payée en jetons", true);
			moi.Jetons -= d.Jetons;
			moi.MouvementsJetons.Insert(0, new(-d.Jetons, "boutique", $"Boutique : {a.Nom}", DateTimeOffset.UtcNow));
			return new AchatJetonsBoutique("paye", $"Commande passée : {d.Jetons} jetons.", moi.Jetons);
		});
		g.MapGet("moi/commandes", (HttpContext h) =>
		{
			var moi = Qui(h);
			return CommandesBoutique.Where(c => c.Compte == moi.Id).OrderByDescending(c => c.Id).Select(c => c.Commande).ToList();
		});
		g.MapPut("moi/commandes/{id:long}/adresse", (HttpContext h, long id, JsonObject o) =>
		{
			var moi = Qui(h);
			var i = CommandesBoutique.FindIndex(c => c.Id == id && c.Compte == moi.Id);
			if (i < 0) throw new Refus("introuvable", "Cette commande n'existe pas.", 404);
			var c = CommandesBoutique[i].Commande;
			if (c.ExpedieeLe is not null) throw new Refus("deja_expediee", "La commande est déjà partie.", 409);
			var adresse = ((string?)o["adresse"] ?? "").Trim();
			if (adresse.Length > 0 && adresse.Length < 10) throw new Refus("adresse_requise", "Écris l'adresse de livraison complète.", 400, "adresse");
			c = c with { Adresse = adresse.Length > 0 ? adresse : c.Adresse, AdresseConfirmee = true };
			CommandesBoutique[i] = (id, moi.Id, c);
			return new { adresse = $"Adresse confirmée : {c.Adresse}" };
		});
		g.MapGet("moi/certification", (HttpContext h) =>
		{
			Qui(h);
			return new MaCertification(false, null, null, "La certification confirme ton identité et ton rang auprès des organisations.", new PrixCertification(1500, "CAD"),
				[new("badge", "Le badge certifié", "Sur ton profil et dans les listes."), new("priorite", "Priorité aux try-outs", "Les recruteurs te voient d'abord.")]);
		});

		// ---- Soutenir ----
		g.MapGet("soutenir", (HttpContext h) =>
		{
			var moi = Qui(h);
			return new PageSoutenir(null, [.. Organismes.Select(o => o with { RecueilliCents = Dons.Where(d => d.Organisme == o.Id && d.PayeLe is not null).Sum(d => d.MontantCents) })],
				[.. Commanditaires.Where(c => c.Genre == "site").Select(c => new CommanditaireSite(c.Id, c.Nom, c.Message, c.Logo, null, c.Lien, "or"))], Emplois,
				[.. Candidatures.Where(c => c.Compte == moi.Id).Select(c => c.Candidature)]);
		});
		g.MapPost("organismes/{id:long}/don", (HttpContext h, long id, JsonObject o) =>
		{
			var moi = Qui(h);
			if (Organismes.All(x => x.Id != id)) throw new Refus("introuvable", "Cet organisme n'existe pas.", 404);
			var cents = (int?)o["montantCents"] ?? 0;
			if (cents is < 500 or > 1000000) throw new Refus("montant_invalide", "Un don de 5 $ au moins.", 400, "montantCents");
			var don = new DonGarde { Id = NouvelId(), Compte = moi.Id, Organisme = id, MontantCents = cents };
			Dons.Add(don);
			return new ResultatAchat("a_payer", PaiementFictif(h, $"stripe/don/{don.Id}"), Don: don.Id);
		});
		g.MapPost("dons", (HttpContext h, NouveauDon n) =>
		{
			var moi = Qui(h);
			if (string.IsNullOrEmpty(moi.RegionFiscale)) throw new Refus("region_requise", "Indique d'abord où tu habites : les reçus en dépendent.", 409);
			if (n.MontantCents is < 500 or > 1000000) throw new Refus("montant_invalide", "Un don de 5 $ au moins.", 400, "montantCents");
			if (n.Mode is not ("semaine" or "divise") || (n.Mode == "divise" && n.Semaines is not (>= 2 and <= 13))) throw new Refus("mode_invalide", "Toute la semaine, ou divisé sur 2 à 13 semaines.", 400, "semaines");
			if (!n.Anonyme && string.IsNullOrWhiteSpace(n.Nom)) throw new Refus("nom_requis", "Écris le nom à afficher, ou coche « anonyme ».", 400, "nom");
			if (n.Sorte is not ("personne" or "entreprise" or "organisation")) throw new Refus("choix_invalide", "Sorte de donateur inconnue.", 400, "sorte");
			var don = new DonGarde { Id = NouvelId(), Compte = moi.Id, MontantCents = n.MontantCents, Bourses = n };
			Dons.Add(don);
			return new ResultatAchat("a_payer", PaiementFictif(h, $"stripe/don/{don.Id}"), Don: don.Id);
		});
		g.MapGet("dons/registre", (HttpContext h, int? page) =>
		{
			Qui(h);
			var payes = Dons.Where(d => d.Bourses is not null && d.PayeLe is not null).OrderByDescending(d => d.PayeLe).ToList();
			static int Frais(int cents) => (int)Math.Round(cents * 0.029) + 30;
			var lignes = payes.Skip(((page ?? 1) - 1) * 20).Take(20).Select(d =>
			{
				var n = d.Bourses!;
				var semaines = n.Mode == "divise" ? n.Semaines ?? 1 : 1;
				var cups = n.Cups is { Count: > 0 } c ? c : [null!];
				var part = (d.MontantCents - Frais(d.MontantCents)) / (semaines * cups.Count);
				var parts = (from s in Enumerable.Range(0, semaines) from cup in cups
					select new PartDon(cup, System.Globalization.ISOWeek.GetWeekOfYear(d.PayeLe!.Value.AddDays(7 * s).DateTime).ToString("'S'00"), part, d.PayeLe!.Value.AddDays(7 * s) < DateTimeOffset.UtcNow)).ToList();
				return new DonRegistre($"D-{d.Id}", n.Anonyme ? null : n.Nom, n.Sorte, d.PayeLe!.Value, d.MontantCents, Frais(d.MontantCents), 0, d.MontantCents - Frais(d.MontantCents),
					n.Mode, n.Mode == "divise" ? semaines : null, n.Message, parts);
			}).ToList();
			var donne = payes.Sum(d => d.MontantCents);
			var frais = payes.Sum(d => Frais(d.MontantCents));
			return new RegistreDons(new TotauxDons(donne, frais, 0, donne - frais, lignes.SelectMany(l => l.Repartition).Where(p => p.Verse).Sum(p => p.Cents)), lignes);
		});
		g.MapPost("emplois/candidature", (HttpContext h, CandidatureEmploi c) =>
		{
			var moi = Qui(h);
			var emploi = Emplois.FirstOrDefault(e => e.Cle == c.Poste) ?? throw new Refus("poste_inconnu", "Choisis un poste.", 400, "poste");
			if (c.Langues.Count == 0) throw new Refus("langue_requise", "Coche au moins une langue.", 400, "langues");
			if ((c.Message ?? "").Trim().Length < 20) throw new Refus("message_court", "Présente-toi en 20 caractères au moins.", 400, "message");
			if (emploi.Cle == "streamer" && c.Plateforme != "site" && !Uri.TryCreate(c.LienChaine, UriKind.Absolute, out _))
				throw new Refus("lien_requis", "Donne le lien de ta chaîne.", 400, "lienChaine");
			if (Candidatures.Any(x => x.Compte == moi.Id && x.Candidature.Poste == c.Poste && x.Candidature.Statut == "attente"))
				throw new Refus("deja_postule", "Ta candidature à ce poste attend déjà une réponse.", 409, "poste");
			Candidatures.Add((moi.Id, new MaCandidature(NouvelId(), c.Poste, "attente", DateTimeOffset.UtcNow, emploi.Titre), c));
			return Results.NoContent();
		});

		// ---- Commanditaires et publicités ----
		g.MapGet("equipes/{slug}/commanditaires", (HttpContext h, string slug) =>
			Equipes.FirstOrDefault(e => e.Slug == slug) is { } e ? Groupe("equipe", e.Id) : throw new Refus("introuvable", "Cette équipe n'existe pas.", 404));
		g.MapGet("organisations/{slug}/commanditaires", (HttpContext h, string slug) =>
			Organisations.FirstOrDefault(o => o.Slug == slug) is { } o ? Groupe("organisation", o.Id) : throw new Refus("introuvable", "Cette organisation n'existe pas.", 404));
		g.MapGet("moi/commanditaires", (HttpContext h, string genre, long? organisation) =>
		{
			var groupe = GroupeGere(Qui(h), genre, organisation);
			return new MesCommanditaires(genre, new IdNomGroupe(groupe.Id, groupe.Nom), CommanditairesMax, Groupe(genre, groupe.Id));
		});
		g.MapPost("moi/commanditaires", async (HttpContext h) =>
		{
			var moi = Qui(h);
			var f = await h.Request.ReadFormAsync();
			var genre = f["genre"].ToString();
			var groupe = GroupeGere(moi, genre, long.TryParse(f["organisation"], out var o) ? o : null);
			if (Commanditaires.Count(c => c.Genre == genre && c.Groupe == groupe.Id) >= CommanditairesMax) throw new Refus("trop", $"{CommanditairesMax} commanditaires au plus.", 409);
			var nom = f["nom"].ToString().Trim();
			if (nom.Length is < 2 or > 60) throw new Refus("nom_invalide", "Le nom fait de 2 à 60 caractères.", 400, "nom");
			var lien = f["lien"].ToString().Trim();
			if (lien.Length > 0 && !(Uri.TryCreate(lien, UriKind.Absolute, out var u) && u.Scheme is "http" or "https")) throw new Refus("lien_invalide", "Le lien est une adresse web complète (https://…).", 400, "lien");
			var message = f["message"].ToString().Trim();
			if (message.Length > 140) throw new Refus("message_long", "Le message fait 140 caractères au plus.", 400, "message");
			string? logo = null;
			if (f.Files["logo"] is { } fichier)
			{
				using var memoire = new MemoryStream();
				await fichier.CopyToAsync(memoire);
				logo = $"data:{(fichier.ContentType is { Length: > 0 } t ? t : "image/png")};base64,{Convert.ToBase64String(memoire.ToArray())}";
			}
			var ajoute = new CommanditaireGarde(NouvelId(), genre, groupe.Id, nom, lien.Length > 0 ? lien : null, message.Length > 0 ? message : null, logo);
			Commanditaires.Add(ajoute);
			return new { id = ajoute.Id };
		});
		g.MapDelete("moi/commanditaires/{id:long}", (HttpContext h, long id, string genre, long? organisation) =>
		{
			var groupe = GroupeGere(Qui(h), genre, organisation);
			if (Commanditaires.RemoveAll(c => c.Id == id && c.Genre == genre && c.Groupe == groupe.Id) == 0) throw new Refus("introuvable", "Ce commanditaire n'existe plus.", 404);
			return Results.NoContent();
		});
		g.MapPost("moi/commanditaires/{id:long}/monter", (HttpContext h, long id, string genre, long? organisation) =>
		{
			var groupe = GroupeGere(Qui(h), genre, organisation);
			var i = Commanditaires.FindIndex(c => c.Id == id && c.Genre == genre && c.Groupe == groupe.Id);
			if (i < 0) throw new Refus("introuvable", "Ce commanditaire n'existe plus.", 404);
			var avant = Commanditaires.FindLastIndex(i, c => c.Id != id && c.Genre == genre && c.Groupe == groupe.Id);
			if (avant >= 0) (Commanditaires[avant], Commanditaires[i]) = (Commanditaires[i], Commanditaires[avant]);
			return Results.NoContent();
		});
		g.MapGet("publicites", (HttpContext h) =>
		{
			// Les cartes viennent du monde : les coachs qui offrent, les équipes qui recrutent, l'organisation.
			var cartes = CoachsVisibles().Select(c => new CartePublicite("coach-" + c.NomUtilisateur, "coaching", "Coaching", c.NomAffiche, c.Coaching.Accroche, "/coach/" + c.NomUtilisateur, "", "🎓"))
				.Concat(Equipes.Where(e => e.Membres.Values.Count(Principal) < 5).Select(e => new CartePublicite("equipe-" + e.Slug, "recrutement", "Recrute", e.Nom, $"{e.Nom} cherche des joueurs.", "/equipe/" + e.Slug, "", "🛡")))
				.Concat(Organisations.Select(o => new CartePublicite("organisation-" + o.Slug, "organisation", "Organisation", o.Nom, o.Description, "/organisation/" + o.Slug, "", "🏰")))
				.Append(new CartePublicite("disponibilites", "site", "Disponibilités", "Qui est libre ce soir ?", "Les joueurs qui cherchent une équipe.", "/disponibilites", "", "🗓")).ToList();
			return new Publicites(cartes, 2, 8, [.. Commanditaires.Where(c => c.Genre == "site").Select(c => new CommanditairePlateforme(c.Nom, c.Lien ?? "", c.Message ?? "", c.Logo ?? ""))]);
		});

		// ---- Paiements d'une organisation ----
		g.MapGet("organisations/{id:long}/paiements", (HttpContext h, long id) => Vue(id, PaiementsDe(h, id)));
		g.MapGet("organisations/{id:long}/paiements/historique", (HttpContext h, long id) => PaiementsDe(h, id).Historique);
		g.MapPut("organisations/{id:long}/paiements", (HttpContext h, long id, FichePaiementOrg f) =>
		{
			var p = PaiementsDe(h, id);
			if ((f.NomLegal ?? "").Trim().Length < 2) throw new Refus("nom_requis", "Écris le nom légal de l'organisation.", 400, "nomLegal");
			if (!Regex.IsMatch((f.Courriel ?? "").Trim(), @"^[^@\s]+@[^@\s]+\.[^@\s]+$")) throw new Refus("courriel_invalide", "Adresse courriel invalide.", 400, "courriel");
			if (f.Taxes.Count > 3 || f.Taxes.Any(t => t.Taux is < 0 or > 20)) throw new Refus("taxes_invalides", "Trois taxes au plus, de 0 à 20 %.", 400, "taxes");
			p.Fiche = f with { NomLegal = f.NomLegal!.Trim(), Courriel = f.Courriel!.Trim() };
			return Vue(id, p);
		});
		g.MapPut("organisations/{id:long}/paiements/mode", (HttpContext h, long id, JsonObject o) =>
		{
			var p = PaiementsDe(h, id);
			var mode = ModeStripe(o);
			if (mode == "live" && p.Comptes["live"] != "pret") throw new Refus("live_indisponible", "Le mode réel demande un compte Stripe réel prêt.", 409, "mode");
			p.Mode = mode;
			return Vue(id, p);
		});
		g.MapPost("organisations/{id:long}/paiements/connecter", (HttpContext h, long id, JsonObject o) =>
		{
			var p = PaiementsDe(h, id);
			var mode = ModeStripe(o);
			p.Comptes[mode] = "a_terminer";
			return new { url = PaiementFictif(h, $"stripe/connecter/organisation/{id}/{mode}") };
		});
		// Le compte Stripe n'est jamais prêt ici : rien n'y est encaissé.
		g.MapPost("organisations/{id:long}/paiements/verifier", (HttpContext h, long id, JsonObject o) =>
		{
			ModeStripe(o);
			return Vue(id, PaiementsDe(h, id));
		});
		g.MapPost("organisations/{id:long}/paiements/oublier", (HttpContext h, long id, JsonObject o) =>
		{
			var p = PaiementsDe(h, id);
			p.Comptes[ModeStripe(o)] = "aucun";
			return Vue(id, p);
		});
	}
}
