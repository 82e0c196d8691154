// Stand-in du serveur BRIBERIX : les tournois d'organisation. Les gabarits (règles, inscriptions), la création
// (gratuite ; la redevance d'hébergement, au prix que règle l'administration, reste à payer sauf pour les membres
// et organisations que l'administration en dispense : l'adresse de paiement pointe ce stand-in, qui
// n'encaisse rien, et le tournoi ne se lance pas sans elle), les réglages,
// l'inscription des équipes (le droit en argent aussi reste à payer), le lancement qui tire le tableau, les
// matchs (heure, code, gagnant), la remise du prize pool, l'annulation ; la saison d'une organisation et son
// classement, calculé des tournois joués avec le modèle de pointage choisi. Une organisation que ce serveur ne
// connaît pas est gardée par son numéro, sans autre contrôle.
using System.Text.Json;
using System.Text.Json.Nodes;
using garnevan.sydario.com.Services.Api;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Routing;

namespace ServeurBriberix;

/// <summary>Un tournoi d'organisation : ses règles, ses équipes, son tableau, son état.</summary>
public sealed class TournoiOrgMonde
{
	public long Id, Organisation, Createur;
	public string Nom = "", Description = "", Debut = "", Regles = "rapide", Inscription = "ouvert", Type = "simple", Format = "bo1", Camera = "optionnelle";
	public string Portee = "tous", Region = "", PalierMin = "IRON", PalierMax = "CHALLENGER", Carte = "faille", Appariement = "hasard";
	public string? Modele, Reglement;
	public ReglesPointage? ReglesPerso;
	public int Places = 8, TailleEquipe = 5, Droit;
	public int? DroitArgentCents;
	public PartageCagnotte Partage = new(60, 25, 7.5);
	/// <summary>« inscriptions », « en_cours », « termine » ou « annule ».</summary>
	public string Etat = "inscriptions";
	public bool RedevancePayee, CagnotteRemise;
	public List<long> Equipes = [];
	public List<List<MatchCupMonde>> Tours = [];
	public long? Championne => Tours.Count > 0 && Tours[^1].Count == 1 ? Tours[^1][0].Gagnant : null;
}

/// <summary>La saison d'une organisation : son modèle de pointage et son début.</summary>
public sealed record SaisonOrgMonde(string Modele, ReglesPointage? ReglesPerso, string Debut);

public sealed partial class Monde
{
	public readonly List<TournoiOrgMonde> TournoisOrg = [];
	public readonly Dictionary<long, SaisonOrgMonde> SaisonsOrg = [];

	static readonly List<ModelePointage> ModelesPointage =
	[
		new("classique", "Classique", "3 points par victoire, 1 de participation, 5 pour le titre.", new ReglesPointage(3, 0, 1, 5)),
		new("participation", "Participation", "Chaque tournoi joué compte : 2 points par victoire, 1 par défaite, 2 de participation.", new ReglesPointage(2, 1, 2, 3)),
		new("libre", "Sur mesure", "Tes propres règles de pointage.", new ReglesPointage(3, 0, 1, 5)),
	];

	static readonly Dictionary<string, RegleTournoi> ReglesTournoi = new()
	{
		["rapide"] = new("Rapide", "Un soir suffit : BO1 à tous les tours, élimination simple.", "simple", "bo1", "optionnelle"),
		["classique"] = new("Classique", "La finale se joue en deux de trois.", "simple", "bo3f", "optionnelle"),
		["mesure"] = new("Sur mesure", "Tu choisis le format et la caméra.", "simple", "bo1", "optionnelle"),
	};

	static readonly Dictionary<string, InscriptionTournoi> InscriptionsTournoi = new()
	{
		["ouvert"] = new("Ouvert à tous", "Toutes les équipes, tous les rangs, sans droit d'entrée.", "tous", null, "", "IRON", "CHALLENGER"),
		["org"] = new("Entre nous", "Seulement les équipes de l'organisation.", "org", null, "", "IRON", "CHALLENGER"),
		["debutants"] = new("Débutants", "Jusqu'à Or : pour apprendre sans se faire écraser.", "tous", null, "", "IRON", "GOLD"),
		["mesure"] = new("Sur mesure", "Tu choisis qui peut s'inscrire.", "tous", null, "", "IRON", "CHALLENGER"),
	};

	TournoiOrgMonde TournoiOrg(long id) => TournoisOrg.FirstOrDefault(t => t.Id == id) ?? throw new Refus("introuvable", "Ce tournoi n'existe pas.", 404);

	/// <summary>Gère l'organisation : un de ses administrateurs, ou l'administration du site. Une organisation inconnue d'ici (simulée) n'a pas d'autre contrôle.</summary>
	bool GereOrganisation(Compte moi, long organisation) =>
		moi.Admin == "complet" || Organisations.FirstOrDefault(o => o.Id == organisation) is not { } o || o.Admins.Contains(moi.Id);

	Compte GerantDe(HttpContext h, TournoiOrgMonde t)
	{
		var moi = Qui(h);
		if (!GereOrganisation(moi, t.Organisation)) throw new Refus("interdit", "Seuls les gérants de l'organisation gèrent ce tournoi.", 403);
		return moi;
	}

	JsonElement EnJson(object o) => JsonSerializer.SerializeToElement(o, JsonSerializerOptions.Web);

	object? EquipeJson(long? id) => id is { } i && Equipes.FirstOrDefault(e => e.Id == i) is { } e ? new { id = e.Id, nom = e.Nom, tag = e.Tag, slug = e.Slug } : null;

	string NomOrganisation(long id) => Organisations.FirstOrDefault(o => o.Id == id)?.Nom ?? $"Ordre n° {id}";

	TournoiOrg TournoiVue(TournoiOrgMonde t, Compte moi)
	{
		var org = Organisations.FirstOrDefault(o => o.Id == t.Organisation);
		var total = t.Droit * t.Equipes.Count;
		var parts = new[] { (1, t.Partage.P1), (2, t.Partage.P2), (3, t.Partage.P34), (4, t.Partage.P34) };
		var demies = t.Tours.Count >= 2 ? t.Tours[^2].Select(m => m.Gagnant == m.A ? m.B : m.A).ToList() : [];
		long? Place(int p) => p == 1 ? t.Championne : p == 2 && t.Championne is { } c ? (t.Tours[^1][0].A == c ? t.Tours[^1][0].B : t.Tours[^1][0].A) : p > 2 && demies.Count > p - 3 ? demies[p - 3] : null;
		var mienne = EquipeDe(moi);
		var gere = GereOrganisation(moi, t.Organisation);
		return new TournoiOrg(t.Id, t.Nom, EnJson(new { id = t.Organisation, nom = NomOrganisation(t.Organisation), slug = org?.Slug, tag = org?.Tag }), t.Debut, t.Places, t.Equipes.Count,
			t.Etat, t.Etat switch { "inscriptions" => "Inscriptions ouvertes", "en_cours" => "En cours", "termine" => "Terminé", _ => "Annulé" },
			t.Type, t.Format, t.Portee, t.Droit, t.Region, "na1", t.PalierMin, t.PalierMax, t.Camera, t.Description,
			EnJson(new { total, places = parts.Select(p => new { place = p.Item1, part = p.Item2, montant = (int)(total * p.Item2 / 100), equipe = t.Etat == "termine" ? EquipeJson(Place(p.Item1)) : null }) }),
			EnJson(t.Equipes.Select(id => EquipeJson(id))),
			[.. t.Tours.Select(tour => (IReadOnlyList<MatchTournoiOrg>)[.. tour.Select(m => new MatchTournoiOrg(m.Tour, m.Idx, "W", m.A is null ? null : EnJson(EquipeJson(m.A)!),
				m.B is null ? null : EnJson(EquipeJson(m.B)!), m.Gagnant is null ? null : EnJson(EquipeJson(m.Gagnant)!), m.A is null || m.B is null, m.Heure, m.Code, m.Selection))])],
			t.Championne is null ? null : EnJson(EquipeJson(t.Championne)!), mienne is not null && t.Equipes.Contains(mienne.Id),
			new DroitsTournoi(t.Etat == "inscriptions" && mienne?.Capitaine == moi.Id, gere), $"/tournoi/{t.Id}", t.TailleEquipe, t.Carte, t.Appariement, t.Partage,
			t.Modele, t.DroitArgentCents is { } d ? new Argent(d, "CAD") : null, null, t.Reglement, null, null,
			new RedevanceTournoi(PrixTournoiParDefaut, "CAD", t.RedevancePayee));
	}

	/// <summary>Pas de redevance : l'administration du site, un prix à zéro, ou un membre ou une organisation aux tournois gratuits (admin/tournois/gratuit).</summary>
	bool SansRedevance(Compte moi, long organisation) => moi.Admin == "complet" || PrixTournoiParDefaut == 0 || moi.TournoisGratuits
		|| Organisations.FirstOrDefault(o => o.Id == organisation)?.TournoisGratuits == true;

	/// <summary>Une adresse de paiement sur ce stand-in même : elle ne paie rien.</summary>
	static string AdressePaiement(HttpContext h, string quoi, long id) => Ici(h, $"paiement/{quoi}/{id}");

	MatchCupMonde MatchOrg(TournoiOrgMonde t, JsonObject o) =>
		t.Tours.SelectMany(x => x).FirstOrDefault(m => m.Tour == (int?)o["tour"] && m.Idx == (int?)o["idx"]) ?? throw new Refus("introuvable", "Ce match n'existe pas.", 404);

	/// <summary>Tire le tableau : au hasard, ou les têtes de série par points de rang (le plus haut contre le plus bas).</summary>
	void LancerTournoi(TournoiOrgMonde t)
	{
		if (t.Etat != "inscriptions") throw new Refus("pas_ouvert", "Le tournoi n'est plus aux inscriptions.", 409);
		if (!t.RedevancePayee) throw new Refus("redevance_due", "La redevance d'hébergement n'est pas payée : le tournoi ne peut pas être lancé.", 402);
		if (t.Equipes.Count < 2) throw new Refus("trop_peu", "Il faut au moins deux équipes pour lancer le tournoi.", 409);
		var ordre = t.Appariement == "points" ? t.Equipes.OrderByDescending(id => PalierEquipe(Equipe(id))).ToList() : t.Equipes.OrderBy(_ => _hasard.Next()).ToList();
		var taille = 2;
		while (taille < ordre.Count) taille *= 2;
		var places = Enumerable.Range(0, taille).Select(i => (long?)null).ToList();
		// La tête de série k affronte la taille − 1 − k : les exemptions vont aux meilleures.
		for (var k = 0; k < ordre.Count; k++) places[k < taille / 2 ? 2 * k : 2 * (taille - 1 - k) + 1] = ordre[k];
		t.Tours = [[.. Enumerable.Range(0, taille / 2).Select(i => new MatchCupMonde { Tour = 1, Idx = i, A = places[2 * i], B = places[2 * i + 1] })]];
		AvancerTours(t.Tours);
		t.Etat = "en_cours";
	}

	/// <summary>Les matchs de mes tournois d'organisation.</summary>
	IEnumerable<MatchMien> MatchsTournoisDe(Equipe eq) =>
		TournoisOrg.Where(t => t.Equipes.Contains(eq.Id) && t.Etat != "annule").SelectMany(t => t.Tours.SelectMany(x => x)
			.Where(m => (m.A == eq.Id || m.B == eq.Id) && m.A is not null && m.B is not null).Select(m =>
			{
				var enCours = t.Etat == "en_cours" && m.Gagnant is null;
				return new MatchMien("tournoi-org", t.Nom, NomOrganisation(t.Organisation), garnevan.sydario.com.Services.Api.TournoiOrg.FormatTournoi(t.TailleEquipe, t.Carte, t.Format), m.Tour, m.Idx,
					Resume(Equipe(m.A!.Value)), Resume(Equipe(m.B!.Value)), m.Gagnant, eq.Id, enCours, DateTimeOffset.TryParse(t.Debut, out var d) ? d : null,
					m.Heure ?? "", m.Code ?? "", m.Gagnant is null ? "" : m.Gagnant == eq.Id ? "victoire" : "defaite", new LienApp("tournoi", Id: t.Id));
			}));

	IEnumerable<MatchVivant> MatchsVivantsTournois() => TournoisOrg.Where(t => t.Etat == "en_cours").SelectMany(t => t.Tours.SelectMany(x => x)
		.Where(m => m.Gagnant is null && m.A is not null && m.B is not null)
		.Select(m => new MatchVivant("tournoi", JsonSerializer.Serialize(new { id = t.Id, tour = m.Tour, idx = m.Idx }), $"{t.Nom} · tour {m.Tour} · {Duel(Equipe(m.A!.Value), Equipe(m.B!.Value))}",
			m.Code, Equipe(m.A!.Value), Equipe(m.B!.Value))));

	ReglesPointage ReglesDe(string modele, ReglesPointage? perso) => modele == "libre" && perso is not null ? perso : (ModelesPointage.FirstOrDefault(m => m.Cle == modele) ?? ModelesPointage[0]).Regles;

	ClassementOrg ClassementOrgDe(long organisation)
	{
		var saison = SaisonsOrg.GetValueOrDefault(organisation) ?? new SaisonOrgMonde("classique", null, "");
		var r = ReglesDe(saison.Modele, saison.ReglesPerso);
		var joues = TournoisOrg.Where(t => t.Organisation == organisation && t.Etat is "en_cours" or "termine"
			&& (saison.Debut.Length == 0 || string.CompareOrdinal(t.Debut, saison.Debut) >= 0)).ToList();
		var lignes = joues.SelectMany(t => t.Equipes).Distinct().Select(id =>
		{
			var siens = joues.Where(t => t.Equipes.Contains(id)).ToList();
			var matchs = siens.SelectMany(t => t.Tours.SelectMany(x => x)).Where(m => (m.A == id || m.B == id) && m.A is not null && m.B is not null && m.Gagnant is not null).ToList();
			int v = matchs.Count(m => m.Gagnant == id), d = matchs.Count - v, titres = siens.Count(t => t.Championne == id);
			var points = v * (r.PointsVictoire ?? 0) + d * (r.PointsDefaite ?? 0) + siens.Count * (r.PointsParticipation ?? 0) + titres * (r.BonusTitre ?? 0);
			return (Id: id, Points: r.PlafondEquipe is { } p ? Math.Min(p, points) : points, v, d, siens.Count, titres);
		}).OrderByDescending(l => l.Points).ThenByDescending(l => l.v).ToList();
		return new ClassementOrg(saison.Modele, r, [.. lignes.Select((l, i) => new LigneClassementOrg(i + 1, Resume(Equipe(l.Id)), l.Points, l.v, l.d, l.Count, l.titres))]);
	}

	void RoutesTournois(RouteGroupBuilder g)
	{
		g.MapGet("modeles-pointage", (HttpContext h) => { Qui(h); return ModelesPointage; });
		g.MapGet("tournois-org/gabarits", (HttpContext h, long? organisation) =>
		{
			var moi = Qui(h);
			return new GabaritsTournoi(ReglesTournoi, InscriptionsTournoi, [4, 8, 16, 32], new Dictionary<string, string> { ["simple"] = "Élimination simple" },
				new Dictionary<string, string> { ["bo1"] = "BO1 à tous les tours", ["bo3f"] = "BO1, puis finale en BO3", ["bo3"] = "BO3 à tous les tours" },
				new Dictionary<string, string> { [""] = "Partout", ["quebec"] = "Québec" }, new Dictionary<string, string> { ["tous"] = "Toutes les équipes", ["org"] = "Équipes de l'organisation" },
				new Dictionary<string, string> { ["optionnelle"] = "Caméra optionnelle", ["obligatoire"] = "Caméra obligatoire" }, 500,
				0, [1, 2, 3, 5], new Dictionary<string, string> { ["faille"] = "La Faille de l'invocateur", ["aram"] = "ARAM" });
		});
		g.MapGet("organisations/{id:long}/tournois", (HttpContext h, long id) =>
		{
			var moi = Qui(h);
			return TournoisOrg.Where(t => t.Organisation == id).Select(t => TournoiVue(t, moi)).ToList();
		});
		g.MapPost("organisations/{id:long}/tournois", (HttpContext h, long id, NouveauTournoiOrg n) =>
		{
			var moi = Qui(h);
			if (!GereOrganisation(moi, id)) throw new Refus("interdit", "Seuls les gérants de l'organisation créent ses tournois.", 403);
			if (n.Nom.Trim().Length is < 3 or > 60) throw new Refus("nom_invalide", "Le nom fait de 3 à 60 caractères.", 422, "nom");
			if (!ReglesTournoi.TryGetValue(n.Regles, out var regle)) throw new Refus("regles_inconnues", "Choisis des règles.", 422, "regles");
			if (!InscriptionsTournoi.TryGetValue(n.Inscription, out var inscription)) throw new Refus("inscription_inconnue", "Choisis qui peut s'inscrire.", 422, "inscription");
			if (n.Places is not (4 or 8 or 16 or 32)) throw new Refus("places_invalides", "4, 8, 16 ou 32 équipes.", 422, "places");
			if (n.DroitArgentCents is < 100 or > 50000) throw new Refus("droit_invalide", "Le droit d'inscription va de 1 $ à 500 $.", 422, "droitArgentCents");
			var t = new TournoiOrgMonde
			{
				Id = NouvelId(), Organisation = id, Createur = moi.Id, Nom = n.Nom.Trim(), Description = n.Description.Trim(), Debut = n.Debut, Places = n.Places,
				Regles = n.Regles, Inscription = n.Inscription, Type = n.Type ?? regle.Type, Format = n.Format ?? regle.Format, Camera = n.Camera ?? regle.Camera,
				Portee = n.Portee ?? inscription.Portee, Droit = n.Droit ?? inscription.Droit ?? 0, Region = n.Region ?? inscription.Region,
				PalierMin = n.PalierMin ?? inscription.PalierMin, PalierMax = n.PalierMax ?? inscription.PalierMax, TailleEquipe = n.TailleEquipe ?? 5, Carte = n.Carte ?? "faille",
				Modele = n.Modele, ReglesPerso = n.ReglesPerso, Appariement = n.Appariement ?? "hasard", Partage = n.Partage ?? new(60, 25, 7.5), DroitArgentCents = n.DroitArgentCents,
				Reglement = n.Reglement, RedevancePayee = SansRedevance(moi, id),
			};
			TournoisOrg.Add(t);
			return new JsonObject { ["statut"] = "cree", ["tournoi"] = new JsonObject { ["id"] = t.Id } };
		});
		g.MapGet("tournois-org/{id:long}", (HttpContext h, long id) => TournoiVue(TournoiOrg(id), Qui(h)));
		g.MapPost("tournois-org/{id:long}/redevance", (HttpContext h, long id) =>
		{
			var t = TournoiOrg(id);
			GerantDe(h, t);
			if (t.RedevancePayee) throw new Refus("deja_payee", "La redevance est déjà payée.", 409);
			return new ResultatAchat("a_payer", AdressePaiement(h, "redevance", t.Id), t.Id.ToString());
		});
		g.MapPut("tournois-org/{id:long}/reglages", (HttpContext h, long id, ReglagesTournoiOrg r) =>
		{
			var t = TournoiOrg(id);
			GerantDe(h, t);
			if (r.Partage is { } p && (p.P1 < 0 || p.P2 < 0 || p.P34 < 0 || p.P1 + p.P2 + 2 * p.P34 > 100)) throw new Refus("partage_invalide", "Le partage dépasse 100 %.", 422, "partage");
			if (r.Appariement is "hasard" or "points") t.Appariement = r.Appariement;
			if (r.Partage is not null) t.Partage = r.Partage;
			if (r.Modele is not null) (t.Modele, t.ReglesPerso) = (r.Modele, r.ReglesPerso ?? t.ReglesPerso);
			return Results.NoContent();
		});
		g.MapPost("tournois-org/{id:long}/inscription", (HttpContext h, long id, JsonObject? o) =>
		{
			var moi = Qui(h);
			var t = TournoiOrg(id);
			var e = EquipeDe(moi) ?? throw new Refus("sans_equipe", "Il te faut une équipe.", 409);
			if (e.Capitaine != moi.Id) throw new Refus("capitaine_requis", "Seul le capitaine inscrit l'équipe.", 403);
			if (t.Etat != "inscriptions") throw new Refus("inscriptions_fermees", "Les inscriptions sont fermées.", 409);
			if (t.Equipes.Contains(e.Id)) throw new Refus("deja_inscrite", "Ton équipe est déjà inscrite.", 409);
			if (t.Equipes.Count >= t.Places) throw new Refus("complet", "Le tournoi est complet.", 409);
			if (t.Portee == "org" && e.Organisation != t.Organisation) throw new Refus("hors_organisation", "Ce tournoi est réservé aux équipes de l'organisation.", 403);
			if (PalierEquipe(e) > Array.IndexOf(Paliers, t.PalierMax.ToLowerInvariant())) throw new Refus("rang_trop_haut", "Ton équipe dépasse le rang permis.", 403);
			// Un droit en argent : l'inscription attend le paiement, qui ne se fait jamais ici.
			if (t.DroitArgentCents is not null) return Results.Ok(new ResultatAchat("a_payer", AdressePaiement(h, "inscription", t.Id), t.Id.ToString()));
			t.Equipes.Add(e.Id);
			return Results.NoContent();
		});
		g.MapDelete("tournois-org/{id:long}/inscription", (HttpContext h, long id) =>
		{
			var moi = Qui(h);
			var t = TournoiOrg(id);
			var e = EquipeDe(moi) ?? throw new Refus("sans_equipe", "Il te faut une équipe.", 409);
			if (e.Capitaine != moi.Id) throw new Refus("capitaine_requis", "Seul le capitaine retire l'équipe.", 403);
			if (t.Etat != "inscriptions") throw new Refus("tournoi_lance", "Le tournoi est lancé : l'équipe ne se retire plus.", 409);
			t.Equipes.Remove(e.Id);
			return Results.NoContent();
		});
		g.MapPost("tournois-org/{id:long}/matchs/{tour:int}/{idx:int}/code", (HttpContext h, long id, int tour, int idx) =>
		{
			var moi = Qui(h);
			var t = TournoiOrg(id);
			var m = MatchOrg(t, new JsonObject { ["tour"] = tour, ["idx"] = idx });
			if (!GereOrganisation(moi, t.Organisation) && !new[] { m.A, m.B }.Any(x => x is { } e && Equipe(e).Membres.ContainsKey(moi.Id)))
				throw new Refus("interdit", "Seuls les joueurs du match et les gérants prennent le code.", 403);
			if (m.Gagnant is not null) throw new Refus("match_joue", "Ce match est déjà joué.", 409);
			m.Code ??= $"ORG{t.Id % 1000}{tour}{idx}-{Convert.ToHexString(Guid.NewGuid().ToByteArray())[..6]}";
			return new JsonObject { ["code"] = m.Code };
		});
		g.MapPost("tournois-org/{id:long}/{action}", (HttpContext h, long id, string action, JsonObject? o) =>
		{
			var t = TournoiOrg(id);
			GerantDe(h, t);
			o ??= [];
			switch (action)
			{
				case "lancer": LancerTournoi(t); break;
				case "match":
					var m = MatchOrg(t, o);
					(m.Heure, m.Code) = ((string?)o["heure"] is { Length: > 0 } heure ? heure : m.Heure, (string?)o["code"] is { Length: > 0 } code ? code : m.Code);
					break;
				case "gagnant":
					var joue = MatchOrg(t, o);
					var gagnant = (long?)o["equipe_id"];
					if (t.Etat != "en_cours") throw new Refus("pas_en_cours", "Le tournoi n'est pas en cours.", 409);
					if (gagnant != joue.A && gagnant != joue.B || gagnant is null) throw new Refus("equipe_invalide", "Cette équipe ne joue pas ce match.", 422, "equipe_id");
					joue.Gagnant = gagnant;
					AvancerTours(t.Tours);
					if (t.Championne is not null) t.Etat = "termine";
					break;
				case "code-riot": throw new Refus("riot_indisponible", "Riot n'est pas joignable d'ici : écris le code du match toi-même.", 503);
				case "retirer":
					if (t.Etat != "inscriptions") throw new Refus("tournoi_lance", "Le tournoi est lancé : l'équipe ne se retire plus.", 409);
					t.Equipes.Remove((long?)o["equipe_id"] ?? 0);
					break;
				case "cagnotte":
					if (t.Etat != "termine") throw new Refus("pas_termine", "Le prize pool se remet à la fin du tournoi.", 409);
					t.CagnotteRemise = true;
					break;
				case "annuler":
					if (t.Etat is "termine" or "annule") throw new Refus("deja_fini", "Ce tournoi est déjà fini.", 409);
					t.Etat = "annule";
					break;
				default: throw new Refus("action_inconnue", $"Action inconnue : {action}.", 404);
			}
			return Results.NoContent();
		});
		g.MapPut("organisations/{id:long}/saison", (HttpContext h, long id, JsonObject o) =>
		{
			var moi = Qui(h);
			if (!GereOrganisation(moi, id)) throw new Refus("interdit", "Seuls les gérants de l'organisation règlent sa saison.", 403);
			var modele = (string?)o["modele"] ?? "classique";
			if (ModelesPointage.All(m => m.Cle != modele)) throw new Refus("modele_inconnu", "Choisis un modèle de pointage.", 422, "modele");
			var debut = (string?)o["debut"] ?? DateOnly.FromDateTime(Maintenant.UtcDateTime).ToString("yyyy-MM-dd");
			var saison = SaisonsOrg[id] = new SaisonOrgMonde(modele, o["regles_perso"]?.Deserialize<ReglesPointage>(JsonSerializerOptions.Web), debut);
			var semaine = DateOnly.TryParse(debut, out var d) ? (int)((Maintenant.UtcDateTime - d.ToDateTime(TimeOnly.MinValue)).TotalDays / 7) + 1 : (int?)null;
			return new SaisonOrg(saison.Modele, ReglesDe(saison.Modele, saison.ReglesPerso), saison.Debut, semaine);
		});
		g.MapGet("organisations/{id:long}/classement", (HttpContext h, long id) => { Qui(h); return ClassementOrgDe(id); });
	}

	void SemerTournois()
	{
		var clan = Organisations[0];
		long Id(string slug) => Equipes.First(e => e.Slug == slug).Id;
		// Le Tournoi du Clan : huit équipes, le premier tour presque joué ; le match des Hiboux se joue ce soir.
		var tournoi = new TournoiOrgMonde
		{
			Id = NouvelId(), Organisation = clan.Id, Createur = clan.Fondateur, Nom = "Tournoi du Clan", Description = "Le tournoi d'hiver de l'organisation, ouvert à tous.",
			Debut = Maintenant.AddHours(-2).ToString("yyyy-MM-ddTHH:mm"), Regles = "classique", Format = "bo3f", Droit = 100, RedevancePayee = true, Modele = "classique",
			Equipes = [.. new[] { "les-hiboux", "les-castors", "la-meute", "les-ours", "les-sangliers", "les-herons", "les-lynx", "les-aigles" }.Select(Id)],
		};
		TournoisOrg.Add(tournoi);
		LancerTournoi(tournoi);
		foreach (var m in tournoi.Tours[0].Where(m => m.A != Id("les-hiboux") && m.B != Id("les-hiboux")))
			m.Gagnant = m.A;
		AvancerTours(tournoi.Tours);
		tournoi.Tours[0].First(m => m.A == Id("les-hiboux") || m.B == Id("les-hiboux")).Heure = "ce soir, 20 h";
		// La Coupe des Neiges ouvre ses inscriptions ; la Coupe des Braises demande un droit en argent.
		TournoisOrg.Add(new TournoiOrgMonde
		{
			Id = NouvelId(), Organisation = clan.Id, Createur = clan.Fondateur, Nom = "Coupe des Neiges", Description = "Quatre équipes, un soir, BO1.",
			Debut = Maintenant.AddDays(9).ToString("yyyy-MM-ddTHH:mm"), Places = 4, RedevancePayee = true, Equipes = [Id("les-lynx")],
		});
		TournoisOrg.Add(new TournoiOrgMonde
		{
			Id = NouvelId(), Organisation = clan.Id, Createur = clan.Fondateur, Nom = "Coupe des Braises", Description = "Le tournoi à bourse : le droit d'inscription paie le prize pool.",
			Debut = Maintenant.AddDays(16).ToString("yyyy-MM-ddTHH:mm"), DroitArgentCents = 1000, RedevancePayee = true, Reglement = "Chaque équipe joue avec ses cinq joueurs principaux.",
		});
		SaisonsOrg[clan.Id] = new SaisonOrgMonde("classique", null, DateOnly.FromDateTime(Maintenant.UtcDateTime.AddDays(-30)).ToString("yyyy-MM-dd"));
	}
}
