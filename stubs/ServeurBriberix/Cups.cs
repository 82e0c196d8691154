// Stand-in du serveur BRIBERIX : les Cups du samedi. La saison et ses semaines, les quatre Cups et leur
// état (l'administration les règle), la liste d'attente quand elles sont fermées, et la semaine de
// chaque équipe : le vote des joueurs principaux, la place confirmée par le capitaine, les plages,
// la pige, l'heure du match et les remplacements. Le tableau de chaque Cup se tire au départ de
// l'événement (GrandTournoi.cs).
using System.Globalization;
using System.Text.Json.Nodes;
using garnevan.sydario.com.Services.Api;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Routing;

namespace ServeurBriberix;

/// <summary>Une Cup du samedi : clé, nom, plage de rang (paliers admis), teinte, places, format ; l'administration règle son état.</summary>
public sealed class CupMonde
{
	public string Cle = "", Slug = "", Nom = "", PlageRang = "", Couleur = "", Icone = "", Format = "bo1";
	public int Places, PalierMin, PalierMax;
	public bool Actif = true, ALAffiche = true;
	/// <summary>« ouverte », « a_venir » ou « fermee ».</summary>
	public string Inscriptions = "ouverte";
	/// <summary>Les codes des parties (« fictif » : donné seul à la fin de la sélection ; « manuel » ou « riot » : par l'administration) et la caméra exigée.</summary>
	public string ModeCodes = "fictif", Camera = "optionnelle";
}

/// <summary>Un match d'un tableau de Cup : les deux équipes (null : exempté), le gagnant, l'heure, le code, la sélection.</summary>
public sealed class MatchCupMonde
{
	public int Tour, Idx;
	public long? A, B, Gagnant;
	public string? Score, Code, Selection;
	public int Plage;
	/// <summary>L'heure d'un match telle que le gérant d'un tournoi l'écrit, ou « Dimanche » (un match de Cup reporté).</summary>
	public string? Heure;
	public bool OkA, OkB;
	public long? ProposePar;
	public DateTimeOffset? EnJeuDepuis;
	public long? SignalePar;
	public bool Confirmee => OkA && OkB;
}

/// <summary>Une Cup d'une semaine : les équipes inscrites dans l'ordre, leur pige, le départ de l'événement et son tableau.</summary>
public sealed class EditionCup
{
	public string Cup = "", Semaine = "";
	public List<long> Equipes = [];
	public Dictionary<long, int> Piges = [];
	public DateTimeOffset? Depart;
	public List<List<MatchCupMonde>> Tours = [];
	/// <summary>Les minutes pour se présenter au départ ; les joueurs vus et les paires questionnées par l'administration.</summary>
	public int Minutes = 15;
	public HashSet<long> Vus = [];
	public HashSet<(long, long)> Questions = [];
	public MatchCupMonde? Finale => Tours.Count > 0 && Tours[^1].Count == 1 ? Tours[^1][0] : null;
	public bool Terminee => Finale?.Gagnant is not null;
}

/// <summary>La semaine d'une équipe : les votes de ses principaux, sa place, leurs plages, ses remplacements, l'appel au départ.</summary>
public sealed class InscriptionCup
{
	public long Equipe;
	public string Semaine = "";
	public Dictionary<long, string> Votes = [];
	public string? Division;
	public DateTimeOffset? Le;
	public Dictionary<long, List<int>> Plages = [];
	/// <summary>Titulaire absent → remplaçant.</summary>
	public Dictionary<long, long> Remplacements = [];
	/// <summary>« attente », « avise », « site » ou « relance ».</summary>
	public string Appel = "attente";
	public DateTimeOffset? AppelRepondu;
}

public sealed partial class Monde
{
	public readonly List<CupMonde> LesCups =
	[
		new() { Cle = "division_toxique", Slug = "fury", Nom = "Fury Cup", PlageRang = "Fer → Or", Couleur = "#c2412b", Icone = "🔥", Places = 32, PalierMin = 0, PalierMax = 3 },
		new() { Cle = "division_ultra_toxique", Slug = "dodo", Nom = "DoDo Cup", PlageRang = "Platine → Diamant", Couleur = "#b03a78", Icone = "🦤", Places = 32, PalierMin = 4, PalierMax = 6 },
		new() { Cle = "supreme_toxicite", Slug = "amy", Nom = "Amy Cup", PlageRang = "Maître → Challenger", Couleur = "#2d7d9a", Icone = "👑", Places = 16, PalierMin = 7, PalierMax = 9, Format = "bo3f" },
		new() { Cle = "troll_smurf", Slug = "crazy", Nom = "Crazy Cup", PlageRang = "Ouverte à tous", Couleur = "#6a3fb5", Icone = "🃏", Places = 64, PalierMin = 0, PalierMax = 9 },
	];

	public readonly List<EditionCup> EditionsCups = [];
	public readonly List<InscriptionCup> InscriptionsCups = [];
	/// <summary>Les équipes semées que le monde fait jouer lui-même (sélection des champions, heure du match).</summary>
	public readonly HashSet<long> EquipesDuMonde = [];

	public int NumeroSaison = 1;
	DateTimeOffset LundiSaison => Lundi(new DateTimeOffset(DebutDeSaison().ToDateTime(TimeOnly.MinValue), TimeSpan.Zero));

	static readonly string[] Paliers = ["iron", "bronze", "silver", "gold", "platinum", "emerald", "diamond", "master", "grandmaster", "challenger"];
	static readonly string[] PlagesHoraires = ["13 h", "15 h 30", "18 h", "20 h 30"];
	const int PlagesMin = 2, PlagesMax = 3, PrincipauxMin = 5;
	static readonly CultureInfo Fr = CultureInfo.GetCultureInfo("fr-CA");

	public CupMonde Cup(string cle) => LesCups.FirstOrDefault(c => c.Cle == cle || c.Slug == cle) ?? throw new Refus("cup_inconnue", "Cette Cup n'existe pas.", 404, "cup");

	// ---- Le calendrier de la saison ----------------------------------------

	static DateTimeOffset Lundi(DateTimeOffset d) => new(d.UtcDateTime.Date.AddDays(-(((int)d.UtcDateTime.DayOfWeek + 6) % 7)), TimeSpan.Zero);
	static string CleSemaine(DateTimeOffset lundi) => $"{ISOWeek.GetYear(lundi.UtcDateTime)}{ISOWeek.GetWeekOfYear(lundi.UtcDateTime):00}";
	public string SemaineCourante => CleSemaine(Lundi(Maintenant));
	/// <summary>Le lundi d'une semaine donnée par sa clé (AAAASS).</summary>
	static DateTimeOffset LundiDe(string cle) => new(ISOWeek.ToDateTime(int.Parse(cle[..4]), int.Parse(cle[4..]), DayOfWeek.Monday), TimeSpan.Zero);
	/// <summary>Le numéro de la semaine dans la saison (1 : la première).</summary>
	int Numero(string cle) => (int)((LundiDe(cle) - LundiSaison).TotalDays / 7) + 1;
	static int TrimestreDe(int numero) => (numero - 1) / 13 + 1;
	static int SemaineDuTrimestre(int numero) => (numero - 1) % 13 + 1;
	static string SorteDe(int numero) => numero < 1 ? "avant" : SemaineDuTrimestre(numero) switch { 12 => "repit", 13 => "tournoi", _ => "competition" };
	/// <summary>Le samedi de la semaine, à 13 h (heure de l'Est).</summary>
	static DateTimeOffset Samedi(string cle) => LundiDe(cle).AddDays(5).AddHours(18);
	string Libelle(string cle) => $"Semaine {SemaineDuTrimestre(Numero(cle))} · samedi {Samedi(cle).ToString("d MMMM", Fr)}";
	IEnumerable<string> SemainesDeLaSaison() => Enumerable.Range(0, 26).Select(i => CleSemaine(LundiSaison.AddDays(7 * i)));

	// ---- Les équipes et leurs joueurs ----------------------------------------

	/// <summary>Les joueurs principaux d'une équipe (sans les remplaçants), le capitaine d'abord.</summary>
	IEnumerable<Compte> Principaux(Equipe e) => e.Membres.Where(m => Principal(m.Value)).OrderBy(m => m.Key != e.Capitaine).Select(m => Membre(m.Key));

	static int Palier(Compte c) => Math.Max(0, Array.IndexOf(Paliers, c.Carte.RangActuel ?? ""));

	/// <summary>Le palier de l'équipe : le plus haut de ses principaux.</summary>
	int PalierEquipe(Equipe e) => Principaux(e).Select(Palier).DefaultIfEmpty(0).Max();

	IEnumerable<CupMonde> CupsOuvertes(Equipe e) => LesCups.Where(c => c.Actif && PalierEquipe(e) >= c.PalierMin && PalierEquipe(e) <= c.PalierMax);

	public EquipeCup EnCup(Equipe e) => new(e.Id, e.Nom, e.Tag, e.Slug, null, false, null, null, EquipesEssai.Contains(e.Id) ? 1 : 0, e.Capitaine);

	public EquipeCup? EnCup(long? id) => id is { } i ? EnCup(Equipe(i)) : null;

	MembreCup EnMembreCup(Compte c, Equipe e) => new(c.Id, c.NomUtilisateur, c.NomAffiche, null, e.Membres.GetValueOrDefault(c.Id) == "remplacant" ? "sub" : "main", null,
		c.Carte.RangActuel is { } r ? new EloJoueurCup(r.ToUpperInvariant(), null, null, null, "RANKED_SOLO_5x5", c.RiotId) : null, null);

	// ---- Les éditions de la semaine -------------------------------------------

	public EditionCup Edition(string cup, string semaine)
	{
		var e = EditionsCups.FirstOrDefault(x => x.Cup == cup && x.Semaine == semaine);
		if (e is null) EditionsCups.Add(e = new EditionCup { Cup = cup, Semaine = semaine });
		return e;
	}

	public InscriptionCup InscriptionDe(Equipe e)
	{
		var i = InscriptionsCups.FirstOrDefault(x => x.Equipe == e.Id && x.Semaine == SemaineCourante);
		if (i is null) InscriptionsCups.Add(i = new InscriptionCup { Equipe = e.Id, Semaine = SemaineCourante });
		return i;
	}

	/// <summary>L'équipe du joueur pour les Cups, ou un refus.</summary>
	(Equipe Equipe, InscriptionCup Inscription) EquipeCupDe(Compte moi)
	{
		var e = EquipeDe(moi) ?? throw new Refus("sans_equipe", "Il te faut une équipe pour t'inscrire.", 409);
		return (e, InscriptionDe(e));
	}

	void Capitaine(Compte moi, Equipe e)
	{
		if (e.Capitaine != moi.Id) throw new Refus("capitaine_requis", "Seul le capitaine peut le faire.", 403);
	}

	void AvantDepart(InscriptionCup i)
	{
		if (i.Division is { } d && Edition(d, SemaineCourante).Depart is not null)
			throw new Refus("evenement_demarre", "L'événement est démarré : la place ne change plus.", 409);
	}

	// ---- Les vues ----------------------------------------------------------------

	SaisonCups SaisonVue()
	{
		var n = Numero(SemaineCourante);
		return new SaisonCups(SemaineCourante, NumeroSaison, TrimestreDe(n), SemaineDuTrimestre(n), SorteDe(n), Samedi(SemaineCourante),
			[.. SemainesDeLaSaison().Where(s => Numero(s) > n).Take(5).Select(s => new SemaineCup(s, NumeroSaison, TrimestreDe(Numero(s)), SemaineDuTrimestre(Numero(s)), SorteDe(Numero(s)), Samedi(s)))],
			$"Saison {NumeroSaison} · trimestre {TrimestreDe(n)} · semaine {SemaineDuTrimestre(n)}", LundiSaison);
	}

	CupDeLaSemaine CupVue(CupMonde c, string semaine)
	{
		var e = Edition(c.Cle, semaine);
		// La moitié du prix des billets (5 $ par joueur principal) va aux gagnants.
		var tickets = e.Equipes.Count * PrincipauxMin * 250;
		return new CupDeLaSemaine(c.Cle, c.Slug, c.Nom, c.PlageRang, c.Couleur, c.Icone, e.Equipes.Count, c.Places, e.Depart is not null, e.Tours.Count > 0,
			Samedi(semaine).AddMinutes(15), c.Format, new BourseCup(tickets, 0, tickets), null, c.Places - e.Equipes.Count <= 4, Samedi(semaine).AddMinutes(-60), c.Inscriptions);
	}

	MaCompetition CompetitionDe(Compte moi)
	{
		if (!moi.Roles.Contains("joueur")) throw new Refus("barriere_roles", "Choisis d'abord qui tu es.", 403);
		var semaine = SemaineCourante;
		if (EquipeDe(moi) is not { } e)
			return new MaCompetition(null!, false, semaine, Libelle(semaine), null!);
		var i = InscriptionDe(e);
		var principaux = Principaux(e).ToList();
		var edition = i.Division is { } d ? Edition(d, semaine) : null;
		var match = edition is null ? null : MatchDe(edition, e.Id);
		var n = Numero(semaine);
		VoteCupPret? pret = null;
		if (i.Division is null && principaux.Count > 0 && principaux.All(p => i.Votes.ContainsKey(p.Id)))
		{
			var tally = i.Votes.Where(v => principaux.Any(p => p.Id == v.Key)).GroupBy(v => v.Value).OrderByDescending(g => g.Count()).First();
			pret = new VoteCupPret(tally.Key, tally.Count());
		}
		var compte = new int[PlagesHoraires.Length];
		foreach (var choix in i.Plages.Where(p => principaux.Any(x => x.Id == p.Key)).SelectMany(p => p.Value)) compte[choix]++;
		var plage = compte.Max() == 0 ? 1 : Array.IndexOf(compte, compte.Max());
		var palier = PalierEquipe(e);
		var meilleur = principaux.OrderByDescending(Palier).FirstOrDefault();
		var ouvertes = CupsOuvertes(e).ToList();
		var pige = edition is null ? null : new PigeEquipe(Cup(edition.Cup).Places, edition.Piges.ContainsKey(e.Id), edition.Piges.GetValueOrDefault(e.Id), edition.Tours.Count > 0, edition.Equipes.Count, edition.Piges.Count);
		var rangs = LesCups.Select(c => (c, l: Classement(c.Cle, NumeroSaison, TrimestreDe(n)))).Where(x => x.l.Any(l => l.Equipe == e.Id))
			.Select(x => { var l = x.l.First(l => l.Equipe == e.Id); return new RangCup(x.c.Cle, l.Rang, x.l.Count, l.Points, l.Samedis, l.Ecartes, l.Series, l.Titres, 0, ouvertes.Contains(x.c)); }).ToList();
		var etat = new EtatCompetitionCup(semaine, Libelle(semaine),
			i.Division is { } div ? new EntreeCup(div, $"{i.Votes.Count(v => v.Value == div)}/{principaux.Count}", i.Le!.Value.ToUnixTimeSeconds(), edition!.Equipes.IndexOf(e.Id) + 1) : null!,
			[.. principaux.Select(p => EnMembreCup(p, e))], i.Votes.ToDictionary(v => v.Key.ToString(), v => v.Value),
			match is null ? null! : MatchCourantDe(edition!, match, e.Id), match is not null && edition!.Depart is { } dep && Maintenant >= dep.AddMinutes(edition.Minutes),
			[.. principaux.Where(p => !i.Remplacements.ContainsKey(p.Id)).Select(p => p.Id).Concat(i.Remplacements.Values)],
			new PlageEquipe(plage, PlagesHoraires[plage], compte.Max() == 0, compte, i.Plages.Count(p => principaux.Any(x => x.Id == p.Key)), principaux.Count,
				i.Plages.ToDictionary(p => p.Key.ToString(), p => (IReadOnlyList<int>)p.Value), PlagesHoraires, PlagesMin, PlagesMax),
			pige!, [.. i.Remplacements.Select(r => new RemplacementCup(r.Key, r.Value, Membre(r.Key).NomUtilisateur, Membre(r.Key).NomAffiche, Membre(r.Value).NomUtilisateur, Membre(r.Value).NomAffiche))],
			[.. e.Membres.Keys.Select(id => EnMembreCup(Membre(id), e))], ConvocationDe(i)!,
			false, new Dictionary<string, IReadOnlyList<BilletEquipe>>(), [.. ouvertes.Select(c => c.Cle)], [], [],
			new CreneauSaison(NumeroSaison, TrimestreDe(n), SemaineDuTrimestre(n), SorteDe(n)), rangs,
			new EloEquipe(Paliers[palier].ToUpperInvariant(), null, meilleur?.NomAffiche, null),
			ouvertes.ToDictionary(c => c.Cle, c => (IReadOnlyList<PlanChangement>)[.. principaux.Select(p => new PlanChangement(p.Id, p.NomAffiche, 0, false, 0))]),
			LesCups.ToDictionary(c => c.Cle, c => c.Places - Edition(c.Cle, semaine).Equipes.Count), PrincipauxMin, pret);
		return new MaCompetition(Resume(e), e.Capitaine == moi.Id, semaine, Libelle(semaine), etat);
	}

	static EtatCup EtatDe(CupMonde c) => new(c.Cle, c.Nom, c.Actif, c.Inscriptions,
		c.Inscriptions switch { "a_venir" => "Inscriptions à venir", "fermee" => "Inscriptions fermées", _ => "Inscriptions ouvertes" }, c.ALAffiche);

	ListeCups ListeDe(Compte moi) => new(CupsFermees, ListeCups.Count, moi.Roles.Contains("joueur"),
		ListeCups.OrderBy(p => p.Le).ToList().FindIndex(p => p.Compte == moi.Id) is var p and >= 0 ? p + 1 : null, CupsFermees ? "Les Cups ouvrent bientôt." : null);

	// ---- Les routes -------------------------------------------------------------

	void RoutesCups(RouteGroupBuilder g)
	{
		g.MapGet("saison", (HttpContext h) => { Qui(h); return SaisonVue(); });
		g.MapGet("saison/semaines", (HttpContext h) =>
		{
			Qui(h);
			return new SemainesSaison(NumeroSaison, LundiSaison, [.. SemainesDeLaSaison().Take(13).Select(s => new SemaineSaison(s, Numero(s), TrimestreDe(Numero(s)),
				SemaineDuTrimestre(Numero(s)), SorteDe(Numero(s)), Samedi(s), Libelle(s), s == SemaineCourante))]);
		});
		g.MapGet("cups", (HttpContext h, string? semaine) => { Qui(h); return LesCups.Where(c => c.Actif).Select(c => CupVue(c, semaine ?? SemaineCourante)).ToList(); });
		g.MapGet("cups/etat", () => LesCups.Select(EtatDe).ToList());
		// L'administration règle l'état de chaque Cup et son affiche (ReglagesCupsAffiche, sur /admin) : les joueurs le voient ici.
		g.MapPut("admin/cups/{cle}", (HttpContext h, string cle, ReglageCup r) =>
		{
			Administrateur(h);
			var c = Cup(cle);
			if (r.Inscriptions is not (null or "ouverte" or "a_venir" or "fermee")) throw new Refus("inscriptions_invalides", "Inscriptions ouvertes, à venir ou fermées.", 400, "inscriptions");
			(c.Actif, c.Inscriptions, c.ALAffiche) = (r.Actif ?? c.Actif, r.Inscriptions ?? c.Inscriptions, r.ALAffiche ?? c.ALAffiche);
			Publier(new EvenementFlux("competition", c.Cle, $"{c.Nom} : {EtatDe(c).InscriptionsLibelle}.", c.Cle));
			return EtatDe(c);
		});
		g.MapGet("admin/affiche", (HttpContext h) => { Administrateur(h); return LesCups.Select(c => new ElementAffiche(c.Cle, "cup", c.Nom, c.ALAffiche)).ToList(); });
		g.MapPut("admin/affiche", (HttpContext h, JsonObject o) =>
		{
			Administrateur(h);
			Cup((string?)o["cle"] ?? "").ALAffiche = (bool?)o["aLAffiche"] ?? true;
			return Results.NoContent();
		});
		g.MapGet("cups/liste", (HttpContext h) => ListeDe(Qui(h)));
		g.MapPost("cups/liste", (HttpContext h) =>
		{
			var moi = Qui(h);
			if (!moi.Roles.Contains("joueur")) throw new Refus("role_joueur", "Il faut avoir le rôle « Joueur » pour réserver ta place.", 403);
			// La place est gardée pour la Cup de l'équipe du joueur.
			if (!ListeCups.Any(p => p.Compte == moi.Id)) ListeCups.Add((moi.Id, EquipeDe(moi)?.Cup ?? "", Maintenant));
			return ListeDe(moi);
		});
		g.MapDelete("cups/liste", (HttpContext h) =>
		{
			var moi = Qui(h);
			ListeCups.RemoveAll(p => p.Compte == moi.Id);
			return ListeDe(moi);
		});

		g.MapGet("moi/competition", (HttpContext h) => CompetitionDe(Qui(h)));
		g.MapPost("moi/competition/vote", (HttpContext h, JsonObject o) =>
		{
			var moi = Qui(h);
			var (e, i) = EquipeCupDe(moi);
			var cup = Cup((string?)o["cup"] ?? "");
			CupsOuvertesParLAdministration();
			if (!Principaux(e).Any(p => p.Id == moi.Id)) throw new Refus("pas_principal", "Seuls les joueurs principaux votent.", 403);
			if (Principaux(e).Count() < PrincipauxMin) throw new Refus("equipe_incomplete", $"Le vote s'ouvre quand l'équipe a {PrincipauxMin} joueurs principaux.", 409);
			if (i.Division is not null) throw new Refus("deja_inscrite", "Ton équipe a déjà sa place cette semaine.", 409);
			if (!CupsOuvertes(e).Contains(cup)) throw new Refus("cup_fermee", $"La {cup.Nom} n'est pas ouverte au rang de ton équipe.", 422, "cup");
			i.Votes[moi.Id] = cup.Cle;
			return Changee(moi, MembresDe(e.Id));
		});
		g.MapPost("moi/competition/confirmer", (HttpContext h) =>
		{
			var moi = Qui(h);
			var (e, i) = EquipeCupDe(moi);
			Capitaine(moi, e);
			CupsOuvertesParLAdministration();
			var pret = CompetitionDe(moi).Etat.VoteReady ?? throw new Refus("votes_manquants", "Tous les joueurs principaux doivent d'abord voter.", 409);
			Inscrire(e, i, Cup(pret.Division));
			return Changee(moi);
		});
		g.MapPost("moi/competition/changer", (HttpContext h, JsonObject o) =>
		{
			var moi = Qui(h);
			var (e, i) = EquipeCupDe(moi);
			Capitaine(moi, e);
			if (i.Division is null) throw new Refus("sans_place", "Ton équipe n'a pas encore de place.", 409);
			AvantDepart(i);
			CupsOuvertesParLAdministration();
			var cup = Cup((string?)o["cup"] ?? "");
			if (!CupsOuvertes(e).Contains(cup)) throw new Refus("cup_fermee", $"La {cup.Nom} n'est pas ouverte au rang de ton équipe.", 422, "cup");
			Liberer(e, i);
			Inscrire(e, i, cup);
			return Changee(moi);
		});
		g.MapDelete("moi/competition/reservation", (HttpContext h) =>
		{
			var moi = Qui(h);
			var (e, i) = EquipeCupDe(moi);
			Capitaine(moi, e);
			if (i.Division is null) throw new Refus("sans_place", "Ton équipe n'a pas de place à libérer.", 409);
			AvantDepart(i);
			Liberer(e, i);
			i.Votes.Clear();
			return Changee(moi);
		});
		g.MapPost("moi/competition/plages", (HttpContext h, JsonObject o) =>
		{
			var moi = Qui(h);
			var (e, i) = EquipeCupDe(moi);
			if (!Principaux(e).Any(p => p.Id == moi.Id)) throw new Refus("pas_principal", "Seuls les joueurs principaux choisissent.", 403);
			var choix = (o["indices"]?.AsArray() ?? []).Select(x => (int)x!).Distinct().Order().ToList();
			if (choix.Count is < PlagesMin or > PlagesMax || choix.Any(x => x < 0 || x >= PlagesHoraires.Length))
				throw new Refus("plages_invalides", $"Coche {PlagesMin} ou {PlagesMax} plages.", 422, "indices");
			i.Plages[moi.Id] = choix;
			return Changee(moi, MembresDe(e.Id));
		});
		g.MapPost("moi/competition/pige", (HttpContext h, JsonObject o) =>
		{
			var moi = Qui(h);
			var (e, i) = EquipeCupDe(moi);
			Capitaine(moi, e);
			if (i.Division is not { } d) throw new Refus("sans_place", "La pige vient après la place réservée.", 409);
			var edition = Edition(d, SemaineCourante);
			if (edition.Piges.ContainsKey(e.Id)) throw new Refus("deja_pige", "Une seule pige par semaine.", 409);
			if (edition.Tours.Count > 0) throw new Refus("pige_figee", "L'ordre des matchs est figé.", 409);
			// La case choisie ne dit rien : le numéro caché est tiré parmi ceux qui restent.
			var libres = Enumerable.Range(1, Cup(d).Places).Except(edition.Piges.Values).ToList();
			edition.Piges[e.Id] = libres[_hasard.Next(libres.Count)];
			return Changee(moi);
		});
		g.MapPost("moi/competition/heure", (HttpContext h, JsonObject o) =>
		{
			var moi = Qui(h);
			var (e, i) = EquipeCupDe(moi);
			Capitaine(moi, e);
			var m = (i.Division is { } d ? MatchDe(Edition(d, SemaineCourante), e.Id) : null) ?? throw new Refus("sans_match", "Ton équipe n'a pas de match à venir.", 409);
			if (m.Confirmee) throw new Refus("heure_confirmee", "L'heure est déjà confirmée par les deux équipes.", 409);
			var cote = m.A == e.Id ? "a" : "b";
			if ((string?)o["reponse"] == "oui") { if (cote == "a") m.OkA = true; else m.OkB = true; }
			else
			{
				var autre = (int?)o["autrePlage"] ?? -1;
				if (autre < 0 || autre >= PlagesHoraires.Length) throw new Refus("plage_invalide", "Choisis une autre plage.", 422, "autrePlage");
				(m.Plage, m.ProposePar, m.OkA, m.OkB) = (autre, e.Id, cote == "a", cote == "b");
			}
			JouerPourLeMonde(m);
			return Changee(moi, MembresDe(m.A, m.B));
		});
		g.MapPost("moi/competition/remplacements", (HttpContext h, JsonObject o) =>
		{
			var moi = Qui(h);
			var (e, i) = EquipeCupDe(moi);
			long titulaire = (long?)o["titulaireId"] ?? 0, remplacant = (long?)o["remplacantId"] ?? 0;
			if (i.Division is null) throw new Refus("sans_place", "Ton équipe n'a pas de place cette semaine.", 409);
			if (!Principaux(e).Any(p => p.Id == titulaire)) throw new Refus("titulaire_inconnu", "Ce joueur n'est pas un joueur principal de l'équipe.", 422, "titulaireId");
			if (e.Membres.GetValueOrDefault(remplacant) != "remplacant") throw new Refus("remplacant_inconnu", "Le remplaçant doit faire partie de l'équipe.", 422, "remplacantId");
			if (i.Remplacements.ContainsValue(remplacant)) throw new Refus("deja_remplacant", "Il remplace déjà quelqu'un cette semaine.", 409, "remplacantId");
			i.Remplacements[titulaire] = remplacant;
			return Changee(moi, MembresDe(e.Id));
		});
		g.MapDelete("moi/competition/remplacements/{titulaireId:long}", (HttpContext h, long titulaireId) =>
		{
			var moi = Qui(h);
			var (e, i) = EquipeCupDe(moi);
			if (e.Capitaine != moi.Id && moi.Id != titulaireId) throw new Refus("capitaine_requis", "Le capitaine ou le joueur remplacé annule.", 403);
			i.Remplacements.Remove(titulaireId);
			return Changee(moi, MembresDe(e.Id));
		});
	}

	/// <summary>La semaine des Cups a changé : les membres donnés (tous, sans liste) l'apprennent en direct (/cups, /palmares, /grand-tournoi).</summary>
	MaCompetition Changee(Compte moi, IEnumerable<long>? membres = null)
	{
		Publier(new EvenementFlux("competition", SemaineCourante, "La semaine des Cups a changé."), membres);
		return CompetitionDe(moi);
	}

	void Inscrire(Equipe e, InscriptionCup i, CupMonde cup)
	{
		var edition = Edition(cup.Cle, SemaineCourante);
		if (cup.Inscriptions != "ouverte" || edition.Depart is not null) throw new Refus("inscriptions_fermees", $"Les inscriptions de la {cup.Nom} sont fermées.", 409);
		if (edition.Equipes.Count >= cup.Places) throw new Refus("cup_pleine", $"La {cup.Nom} est pleine.", 409);
		edition.Equipes.Add(e.Id);
		(i.Division, i.Le) = (cup.Cle, Maintenant);
	}

	/// <summary>Fermées par l'administration (admin/cups/fermees), les Cups refusent votes et inscriptions : reste la liste d'attente.</summary>
	void CupsOuvertesParLAdministration()
	{
		if (CupsFermees) throw new Refus("cups_fermees", "Les Cups sont fermées : réserve ta place dans la liste d'attente.", 409);
	}

	void Liberer(Equipe e, InscriptionCup i)
	{
		var edition = Edition(i.Division!, SemaineCourante);
		edition.Equipes.Remove(e.Id);
		edition.Piges.Remove(e.Id);
		(i.Division, i.Le) = (null, null);
	}

	void SemerCups()
	{
		DebutSaison = DateOnly.FromDateTime(Lundi(Maintenant).AddDays(-7 * 8 + 5).UtcDateTime);
		var hiboux = Equipes.First(e => e.Slug == "les-hiboux");
		var meute = Equipes.First(e => e.Slug == "la-meute");
		// Les Hiboux et La Meute ont cinq joueurs principaux ; les Hiboux, un remplaçant.
		foreach (var (nom, affiche, rang, poste) in new[] { ("grive", "Grive", "gold", "mid"), ("pinson", "Pinson", "silver", "adc"), ("roitelet", "Roitelet", "silver", "support") })
			hiboux.Membres[SemerJoueur(nom, affiche, rang, poste).Id] = "joueur";
		hiboux.Membres[SemerJoueur("colibri", "Colibri", "gold", "top").Id] = "remplacant";
		foreach (var (nom, affiche, rang, poste) in new[] { ("coyote", "Coyote", "diamond", "mid"), ("chacal", "Chacal", "emerald", "adc"), ("dingo", "Dingo", "platinum", "support") })
			meute.Membres[SemerJoueur(nom, affiche, rang, poste).Id] = "joueur";
		// Les autres équipes des Cups, que le monde fait jouer.
		Equipe Autre(string nom, string tag, params Compte[] joueurs)
		{
			var e = new Equipe { Id = NouvelId(), Slug = Slug(nom), Nom = nom, Tag = tag, Capitaine = joueurs.FirstOrDefault()?.Id };
			foreach (var j in joueurs) e.Membres[j.Id] = e.Capitaine == j.Id ? "capitaine" : "joueur";
			Equipes.Add(e);
			EquipesDuMonde.Add(e.Id);
			return e;
		}
		var fury = new[] { hiboux, Autre("Les Sangliers", "SAN"), Autre("Les Castors", "CAS"), Autre("Les Hérons", "HER") };
		var dodo = new[] { meute, Autre("Les Ours", "OUR", SemerJoueur("grizzli", "Grizzli", "platinum", "top"), SemerJoueur("kodiak", "Kodiak", "diamond", "jungle")),
			Autre("Les Lynx", "LYN"), Autre("Les Aigles", "AIG") };
		var amy = new[] { Autre("Les Dragons", "DRA"), Autre("Les Phénix", "PHX"), Autre("Les Griffons", "GRI"), Autre("Les Wyvernes", "WYV") };
		var toutes = fury.Concat(dodo).Concat(amy).ToArray();
		// La Cup de chaque équipe (celle de sa liste d'attente), par les clés du référentiel.
		foreach (var (cup, equipes) in new[] { ("division_toxique", fury), ("division_ultra_toxique", dodo), ("supreme_toxicite", amy) })
			foreach (var e in equipes) e.Cup = cup;
		// Les huit samedis déjà joués : chaque Cup, un tableau de quatre équipes, tout joué.
		for (var s = 0; s < 8; s++)
		{
			var semaine = CleSemaine(LundiSaison.AddDays(7 * s));
			foreach (var (cup, equipes) in new[] { ("division_toxique", fury), ("division_ultra_toxique", dodo), ("supreme_toxicite", amy), ("troll_smurf", toutes.OrderBy(_ => _hasard.Next()).Take(4).ToArray()) })
			{
				var edition = Edition(cup, semaine);
				edition.Equipes.AddRange(equipes.Select(e => e.Id));
				edition.Depart = Samedi(semaine);
				TirerTableau(edition);
				while (!edition.Terminee)
				{
					foreach (var m in edition.Tours[^1].Where(m => m.Gagnant is null))
						(m.Gagnant, m.Score) = (_hasard.Next(2) == 0 ? m.A : m.B, cup == "supreme_toxicite" && m.Tour == 2 ? "2-1" : "1-0");
					AvancerTours(edition.Tours);
				}
			}
		}
		// Cette semaine : des équipes inscrites en Fury et en Amy ; quatre principaux des Hiboux ont voté.
		Edition("division_toxique", SemaineCourante).Equipes.AddRange([fury[1].Id, fury[2].Id]);
		Edition("supreme_toxicite", SemaineCourante).Equipes.AddRange(amy.Select(e => e.Id));
		var i = InscriptionDe(hiboux);
		foreach (var p in Principaux(hiboux).Skip(1)) i.Votes[p.Id] = "division_toxique";
		i.Plages[Principaux(hiboux).Skip(1).First().Id] = [1, 2];
		// La DoDo Cup de la semaine est en cours : La Meute y joue contre Les Ours.
		foreach (var e in dodo)
		{
			var ins = InscriptionDe(e);
			(ins.Division, ins.Le) = ("division_ultra_toxique", Maintenant.AddDays(-3));
			Edition("division_ultra_toxique", SemaineCourante).Equipes.Add(e.Id);
		}
	}
}
