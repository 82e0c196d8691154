// Stand-in du serveur BRIBERIX : la modération et ce que l'administration tient à côté. Signalements de match (un
// joueur signale, l'admin décide ; un signalement fondé devient une mesure), la mesure et son appel (/appel), les
// annonces des organisations sur l'accueil, les gains et skins à remettre des Ironman joués (Ironman.cs), la liste
// « Réserver ma place » des Cups (Cups.cs). Et deux services extérieurs qui n'existent pas ici : la connexion par Discord (refusée, avec un message que
// le seuil affiche) et le pont vers le site (une adresse sur ce serveur même, qui ne sert ni ne paie rien).
using System.Text.Json.Nodes;
using garnevan.sydario.com.Services.Api;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Routing;

namespace ServeurBriberix;

public sealed partial class Compte
{
	/// <summary>La mesure prise contre le compte (sanction ou bannissement), et ses appels.</summary>
	public MesureAppel? Mesure;
	public List<AppelMesure> Appels = [];
}

public sealed partial class Organisation
{
	public List<AnnonceAccueil> AnnoncesAccueil = [];
	public long? ALAccueil;
}

public sealed partial class Monde
{
	public readonly List<SignalementMatch> SignalementsMatch = [];
	/// <summary>La liste « Réserver ma place » des Cups : qui, dans quelle Cup (sa clé, celle de son équipe), depuis quand ; et les Cups fermées.</summary>
	public readonly List<(long Compte, string Cup, DateTimeOffset Le)> ListeCups = [];
	public bool CupsFermees;
	public const int MaxAnnoncesAccueil = 5;

	static readonly Dictionary<string, string> Motifs = new()
	{
		["regle"] = "Règle non respectée", ["champion"] = "Champion déjà joué (Ironman)", ["triche"] = "Triche (programme, compte prêté…)",
		["insulte"] = "Insultes ou propos haineux", ["abandon"] = "Abandon volontaire ou partie sabotée", ["autre"] = "Autre",
	};
	static readonly Dictionary<string, string> StatutsSignalement = new() { ["ouvert"] = "À regarder", ["examen"] = "En examen", ["fonde"] = "Fondé", ["rejete"] = "Rejeté" };

	void RoutesModeration(RouteGroupBuilder g)
	{
		// ---- Signalements de match ----
		g.MapPost("signalements", (HttpContext h, NouveauSignalement s) =>
		{
			var moi = Qui(h);
			if (!Motifs.ContainsKey(s.Motif ?? "")) throw new Refus("motif_requis", "Choisis ce qui s'est passé.", 400, "motif");
			var vise = Membre(s.Joueur);
			if (vise == moi) throw new Refus("soi_meme", "Tu ne peux pas te signaler toi-même.", 400, "joueur");
			// Le match se nomme comme la compétition le montre (les matchs en cours), sinon par sa référence.
			var titre = MatchsVivants().FirstOrDefault(m => m.Sorte == s.Sorte && m.Ref == s.Ref)?.Titre ?? $"{s.Sorte} {s.Ref}";
			SignalementsMatch.Add(new SignalementMatch(NouvelId(), s.Sorte, titre, "joueur", new(vise.Id, vise.NomAffiche), new(moi.Id, moi.NomAffiche),
				s.Motif!, Motifs[s.Motif!], s.Minute, s.Details, "ouvert", StatutsSignalement["ouvert"], null, DateTimeOffset.UtcNow, null));
			return Results.NoContent();
		});
		g.MapGet("admin/signalements", (HttpContext h) => { Administrateur(h); return SignalementsMatch.OrderByDescending(s => s.Le).ToList(); });
		g.MapPost("admin/signalements/{id:long}", (HttpContext h, long id, JsonObject o) =>
		{
			Administrateur(h);
			var i = SignalementsMatch.FindIndex(s => s.Id == id);
			if (i < 0) throw new Refus("introuvable", "Ce signalement n'existe pas.", 404);
			var statut = (string?)o["statut"] ?? "";
			if (statut is not ("examen" or "fonde" or "rejete")) throw new Refus("statut_invalide", "Statut inconnu.", 400, "statut");
			var s = SignalementsMatch[i] = SignalementsMatch[i] with
			{
				Statut = statut, StatutLibelle = StatutsSignalement[statut], Decision = (string?)o["decision"] ?? SignalementsMatch[i].Decision,
				DecideLe = statut == "examen" ? null : DateTimeOffset.UtcNow,
			};
			// Fondé : le joueur signalé reçoit la mesure, qu'il peut contester par un appel.
			if (statut == "fonde")
				Membre(s.Joueur.Id).Mesure = new MesureAppel("sanction", s.Decision ?? "Avertissement", s.MotifLibelle, DateTimeOffset.UtcNow);
			return Results.NoContent();
		});

		// ---- La mesure et son appel ----
		g.MapGet("appel", (HttpContext h) => VueAppelDe(Qui(h)));
		g.MapPost("appel", (HttpContext h, JsonObject o) =>
		{
			var moi = Qui(h);
			if (moi.Mesure is null) throw new Refus("aucune_mesure", "Aucune mesure n'est prise contre ton compte.", 409);
			var texte = ((string?)o["texte"] ?? "").Trim();
			if (texte.Length is < 20 or > 3000) throw new Refus("texte_invalide", "Ton appel doit faire de 20 à 3 000 caractères.", 400, "texte");
			if (moi.Appels.Any(a => a.Statut == "recu")) throw new Refus("appel_en_cours", "Ton appel précédent attend encore sa réponse.", 409);
			moi.Appels.Insert(0, new AppelMesure(NouvelId(), "recu", "Reçu", texte, DateTimeOffset.UtcNow, null!, null));
			return VueAppelDe(moi);
		});

		// ---- Les annonces des organisations sur l'accueil ----
		g.MapGet("accueil/annonces", () => Organisations.Where(o => o.ALAccueil is not null)
			.Select(o => o.AnnoncesAccueil.First(a => a.Id == o.ALAccueil) with { Organisation = new OrganisationAnnonce(o.Slug, o.Nom, o.Tag, "") })
			.OrderByDescending(a => a.Le).ToList());
		g.MapGet("annonces-accueil/mes-organisations", (HttpContext h) =>
		{
			var moi = Qui(h);
			return Organisations.Where(o => o.Admins.Contains(moi.Id)).Select(o => new OrganisationAnnonces(o.Id, o.Slug, o.Nom, o.ALAccueil, o.AnnoncesAccueil, MaxAnnoncesAccueil)).ToList();
		});
		g.MapPost("organisations/{id:long}/annonces-accueil", (HttpContext h, long id, NouvelleAnnonceAccueil n) =>
		{
			var o = OrganisationGeree(h, id);
			if ((n.Titre?.Trim().Length ?? 0) < 3) throw new Refus("titre_court", "Le titre doit faire au moins 3 caractères.", 400, "titre");
			if (n.Lien is { Length: > 0 } lien && !lien.StartsWith('/') && !lien.StartsWith("https://"))
				throw new Refus("lien_invalide", "Le lien commence par / (une page du site) ou par https://.", 400, "lien");
			if (o.AnnoncesAccueil.Count >= MaxAnnoncesAccueil) throw new Refus("max_atteint", $"{MaxAnnoncesAccueil} annonces au plus : supprimes-en une.", 409);
			// Une autre annonce est déjà à l'accueil : la personne choisit laquelle y garder.
			if (o.ALAccueil is { } actuelle && n.Garder is null)
				throw new Refus("choix_requis", "Une autre annonce est déjà sur l'accueil : choisis laquelle garder.", 409, details: new
				{
					options = new[] { new OptionGarder("nouvelle", n.Titre!.Trim()), new OptionGarder("actuelle", o.AnnoncesAccueil.First(x => x.Id == actuelle).Titre, true) },
				});
			var a = new AnnonceAccueil(NouvelId(), n.Titre!.Trim(), n.Message?.Trim()!, n.Lien?.Trim()!, DateTimeOffset.UtcNow);
			o.AnnoncesAccueil.Insert(0, a);
			// La première va à l'accueil ; ensuite, celle déjà à l'accueil reste, sauf si on garde la nouvelle.
			if (o.ALAccueil is null || n.Garder == "nouvelle") o.ALAccueil = a.Id;
			return new AnnoncePubliee(a.Id, o.ALAccueil);
		});
		g.MapPut("organisations/{id:long}/annonces-accueil/affichee", (HttpContext h, long id, JsonObject corps) =>
		{
			var o = OrganisationGeree(h, id);
			var annonce = (long?)corps["annonce"];
			if (annonce is not null && o.AnnoncesAccueil.All(a => a.Id != annonce)) throw new Refus("introuvable", "Cette annonce n'existe plus.", 404);
			o.ALAccueil = annonce;
			return new JsonObject { ["aLAccueil"] = o.ALAccueil };
		});
		g.MapDelete("annonces-accueil/{id:long}", (HttpContext h, long id) =>
		{
			var o = Organisations.FirstOrDefault(o => o.AnnoncesAccueil.Any(a => a.Id == id)) ?? throw new Refus("introuvable", "Cette annonce n'existe plus.", 404);
			OrganisationGeree(h, o.Id).AnnoncesAccueil.RemoveAll(a => a.Id == id);
			if (o.ALAccueil == id) o.ALAccueil = null;
			return Results.NoContent();
		});

		// ---- Ironman : gains et skins à remettre, ceux des finalistes des compétitions jouées ----
		g.MapGet("admin/ironman/gains", (HttpContext h) =>
		{
			Administrateur(h);
			return Laureats().Select(l => (l, gain: GainDe(l.Ironman, l.Joueur, l.Place))).Where(x => x.gain.Sorte == "argent")
				.Select(x => new GainIronmanAdmin(IdGain(x.l.Entree, x.l.Joueur), new CompetitionRef(x.l.Ironman.Id, x.l.Ironman.Nom), Membre(x.l.Joueur).NomAffiche, x.l.Place,
					new PrixIronman(x.gain.Cents, "CAD"), x.gain.Statut, x.l.Ironman.Verses.TryGetValue(x.l.Joueur, out var le) ? le : null, x.l.Ironman.Virements.GetValueOrDefault(x.l.Joueur))).ToList();
		});
		g.MapGet("admin/ironman/skins", (HttpContext h) =>
		{
			Administrateur(h);
			return Laureats().Where(l => l.Place == 2 && l.Ironman.Regles.DeuxiemePlace is "skin" or "cash-skin").Select(l => new SkinIronmanAdmin(new CompetitionRef(l.Ironman.Id, l.Ironman.Nom),
				Membre(l.Joueur).NomAffiche, l.Ironman.Regles.SkinValeurRp ?? 1350, l.Ironman.Skins.GetValueOrDefault(l.Joueur) is { } s ? new SkinChoisiAdmin(s.Champion, s.Skin, s.Nom, s.Rp) : null,
				l.Ironman.SkinsRecus.Contains(l.Joueur) ? "recu" : "du")).ToList();
		});
		g.MapPost("admin/ironman/gains/{id:long}/verse", (HttpContext h, long id) =>
		{
			Administrateur(h);
			// L'administrateur note le virement qu'il a fait lui-même : le serveur ne paie rien.
			var (i, _, joueur, _) = Laureats().FirstOrDefault(l => IdGain(l.Entree, l.Joueur) == id && GainDe(l.Ironman, l.Joueur, l.Place).Sorte == "argent");
			if (i is null) throw new Refus("introuvable", "Ce gain n'existe pas.", 404);
			if (i.Verses.ContainsKey(joueur)) throw new Refus("deja_verse", "Ce gain est déjà versé.", 409);
			if (!i.Virements.ContainsKey(joueur)) throw new Refus("sans_interac", "Le joueur n'a pas encore donné son adresse Interac.", 409);
			i.Verses[joueur] = DateTimeOffset.UtcNow;
			return Results.NoContent();
		});

		// ---- La liste « Réserver ma place » ----
		g.MapGet("admin/cups/liste", (HttpContext h) => { Administrateur(h); return ListeCupsAdmin(); });
		g.MapPut("admin/cups/fermees", (HttpContext h, JsonObject o) =>
		{
			Administrateur(h);
			CupsFermees = (bool?)o["fermees"] ?? CupsFermees;
			return ListeCupsAdmin();
		});
		g.MapDelete("admin/cups/liste/{joueur:long}", (HttpContext h, long joueur) =>
		{
			Administrateur(h);
			if (ListeCups.RemoveAll(p => p.Compte == joueur) == 0) throw new Refus("introuvable", "Ce joueur n'est pas dans la liste.", 404);
			return ListeCupsAdmin();
		});

		// ---- Discord et le pont vers le site : des services extérieurs, absents d'ici ----
		const string SansDiscord = "La connexion par Discord n'existe pas sur ce serveur d'essai : entre avec ton courriel et ton mot de passe.";
		g.MapPost("auth/discord", () => { throw new Refus("discord_indisponible", SansDiscord, 503); });
		g.MapGet("auth/discord/{etat}", (string etat) => new StatutDiscord("expire", SansDiscord));
		g.MapPost("auth/pont", (HttpContext h, JsonObject o) =>
		{
			Qui(h);
			var vers = (string?)o["vers"] ?? "/";
			return new PontSite($"{h.Request.Scheme}://{h.Request.Host}/site{(vers.StartsWith('/') ? vers : "/" + vers)}", DateTimeOffset.UtcNow.AddSeconds(60));
		});
	}

	Organisation OrganisationGeree(HttpContext h, long id)
	{
		var moi = Qui(h);
		var o = Organisation(id);
		if (!o.Admins.Contains(moi.Id)) throw new Refus("interdit", "Seuls les administrateurs de l'organisation publient ses annonces.", 403);
		return o;
	}

	static VueAppel VueAppelDe(Compte c) => new(c.Mesure!, c.Appels);

	ListeCupsAdmin ListeCupsAdmin() => new(CupsFermees, ListeCups.OrderBy(p => p.Le).Select((p, i) =>
	{
		var c = Membre(p.Compte);
		return new PlaceListeCups(i + 1, c.Id, c.NomAffiche, c.NomUtilisateur, c.Carte.RangActuel!, p.Cup, LesCups.FirstOrDefault(x => x.Cle == p.Cup)?.Nom!,
			EquipeDe(c) is { } e ? new EquipePlaceCups(e.Id, e.Nom, e.Tag) : null, p.Le);
	}).ToList());

	void SemerModeration()
	{
		var (renard, loup, chouette, corbeau) = (MembreNomme("renard_roux")!, MembreNomme("loup_blanc")!, MembreNomme("chouette")!, MembreNomme("corbeau")!);
		var il_y_a = (int heures) => DateTimeOffset.UtcNow.AddHours(-heures);
		SignalementsMatch.Add(new SignalementMatch(NouvelId(), "cup", "Crazy Cup · tour 1 · [HIB] Les Hiboux contre [MEU] La Meute", "joueur", new(loup.Id, loup.NomAffiche), new(renard.Id, renard.NomAffiche),
			"insulte", Motifs["insulte"], 14, "Insultes répétées dans le chat de la partie après le premier dragon.", "ouvert", StatutsSignalement["ouvert"], null, il_y_a(20), null));
		SignalementsMatch.Add(new SignalementMatch(NouvelId(), "ironman", "Ironman · Série d'hiver", "spectateur", new(corbeau.Id, corbeau.NomAffiche), new(chouette.Id, chouette.NomAffiche),
			"champion", Motifs["champion"], null, "A rejoué Ahri au troisième match.", "fonde", StatutsSignalement["fonde"], "Suspendu des Ironman deux semaines.", il_y_a(72), il_y_a(48)));
		corbeau.Mesure = new MesureAppel("sanction", "Suspendu des Ironman deux semaines.", Motifs["champion"], il_y_a(48));

		var ordre = Organisations[0];
		ordre.AnnoncesAccueil.Add(new AnnonceAccueil(NouvelId(), "Inscriptions ouvertes pour la Cup de samedi", "Les capitaines réservent leur place d'ici vendredi soir.", "/cups", il_y_a(5)));
		ordre.ALAccueil = ordre.AnnoncesAccueil[0].Id;

		// La liste d'attente, par les clés des Cups (Cups.cs) : la Cup de l'équipe, la Crazy Cup (ouverte à tous) sans équipe.
		ListeCups.Add((chouette.Id, "division_ultra_toxique", il_y_a(30)));
		ListeCups.Add((corbeau.Id, "troll_smurf", il_y_a(26)));
		ListeCups.Add((renard.Id, "division_toxique", il_y_a(4)));
	}
}
