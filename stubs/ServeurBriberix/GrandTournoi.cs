// Stand-in du serveur BRIBERIX : l'événement du samedi. Au départ d'une Cup, son tableau se tire dans
// l'ordre des piges ; les capitaines répondent à l'appel, la sélection des champions (le Conclave)
// ouvre le match, le code de la partie va à l'alignement, le capitaine signale l'entrée en partie,
// et le résultat s'inscrit (partie du client envoyée, ou l'administration). Les équipes du monde
// jouent d'elles-mêmes : elles acceptent l'heure et font leur sélection.
using System.Text.Json.Nodes;
using garnevan.sydario.com.Services.Api;
using garnevan.sydario.com.Services.Api.Simulation;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Routing;

namespace ServeurBriberix;

/// <summary>La sélection des champions d'une partie : les deux côtés, l'étape, ce qui est retenu, banni, choisi, les skins.</summary>
public sealed class SelectionMonde
{
	public string Code = "", Cup = "";
	public int Tour, Idx;
	public long Bleu, Rouge;
	public int Etape;
	public Dictionary<string, string?> Tenu = new() { ["blue"] = null, ["red"] = null };
	public Dictionary<string, List<string?>> Bans = new() { ["blue"] = [], ["red"] = [] };
	public Dictionary<string, List<ChoixChampion>> Picks = new() { ["blue"] = [], ["red"] = [] };
	public Dictionary<string, bool> ToutClassique = new() { ["blue"] = false, ["red"] = false };
	public Dictionary<string, bool> Pret = new() { ["blue"] = false, ["red"] = false };
	public DateTimeOffset? Echeance;
	public int Version;
	public string Statut => Etape < Ordre.Length ? "draft" : Pret["blue"] && Pret["red"] ? "done" : "skins";
	public long Equipe(string cote) => cote == "red" ? Rouge : Bleu;

	/// <summary>Les vingt étapes : trois bannissements chacun, 1-2-2-1, deux bannissements chacun (rouge d'abord), 1-2-1.</summary>
	public static readonly (string Type, string Cote)[] Ordre =
	[
		("ban", "blue"), ("ban", "red"), ("ban", "blue"), ("ban", "red"), ("ban", "blue"), ("ban", "red"),
		("pick", "blue"), ("pick", "red"), ("pick", "red"), ("pick", "blue"), ("pick", "blue"), ("pick", "red"),
		("ban", "red"), ("ban", "blue"), ("ban", "red"), ("ban", "blue"),
		("pick", "red"), ("pick", "blue"), ("pick", "blue"), ("pick", "red"),
	];
}

public sealed class ChoixChampion
{
	public string Champion = "";
	public long? Joueur;
	public int Skin;
	public bool Classique;
}

/// <summary>Une équipe demande un joueur comme remplaçant pour la semaine.</summary>
public sealed record DemandeRemplacementMonde(long Id, long Equipe, long Joueur, string Semaine)
{
	public bool? Acceptee { get; set; }
}

/// <summary>Une partie personnalisée envoyée par l'application, telle que le client LoL l'a jouée.</summary>
public sealed record PartieClient(long Id, long EnvoyeePar, DateTimeOffset Date, int DureeSec, JsonArray Joueurs, bool Fictive = false);

public sealed partial class Monde
{
	public readonly List<SelectionMonde> Selections = [];
	public readonly List<DemandeRemplacementMonde> DemandesRemplacement = [];
	public readonly List<PartieClient> PartiesClient = [];
	/// <summary>La partie du client rattachée à un match de Cup (cup, semaine, tour, idx).</summary>
	public readonly Dictionary<(string, string, int, int), long> PartiesDesMatchs = [];
	const int SecondesParTour = 30;

	// ---- Le tableau ---------------------------------------------------------------

	/// <summary>Le départ d'une Cup : le tableau se tire dans l'ordre des piges ; sans pige, un numéro au hasard.</summary>
	public void TirerTableau(EditionCup e)
	{
		var libres = Enumerable.Range(1, Math.Max(e.Equipes.Count, Cup(e.Cup).Places)).Except(e.Piges.Values).OrderBy(_ => _hasard.Next()).ToList();
		foreach (var id in e.Equipes.Where(id => !e.Piges.ContainsKey(id))) { e.Piges[id] = libres[0]; libres.RemoveAt(0); }
		e.Tours.Clear();
		e.Tours.AddRange(Arbre(e.Equipes.OrderBy(id => e.Piges[id])));
	}

	/// <summary>Le tableau des équipes dans l'ordre donné, complété d'exemptés jusqu'à une puissance de deux.</summary>
	static List<List<MatchCupMonde>> Arbre(IEnumerable<long> equipes)
	{
		var ordre = equipes.Select(id => (long?)id).ToList();
		var taille = 2;
		while (taille < ordre.Count) taille *= 2;
		while (ordre.Count < taille) ordre.Add(null);
		List<List<MatchCupMonde>> tours = [[.. Enumerable.Range(0, taille / 2).Select(i => new MatchCupMonde { Tour = 1, Idx = i, A = ordre[2 * i], B = ordre[2 * i + 1], Plage = 1 })]];
		AvancerTours(tours);
		return tours;
	}

	/// <summary>Les exemptés passent ; un tour joué ouvre le suivant.</summary>
	public static void AvancerTours(List<List<MatchCupMonde>> tours)
	{
		foreach (var m in tours[^1].Where(m => m.Gagnant is null && (m.A is null || m.B is null)))
			m.Gagnant = m.A ?? m.B;
		while (tours[^1].Count > 1 && tours[^1].All(m => m.Gagnant is not null))
		{
			var tour = tours[^1];
			tours.Add([.. Enumerable.Range(0, tour.Count / 2).Select(i => new MatchCupMonde { Tour = tour[0].Tour + 1, Idx = i, A = tour[2 * i].Gagnant, B = tour[2 * i + 1].Gagnant, Plage = 1 })]);
		}
	}

	/// <summary>Le match de l'équipe qui n'est pas encore joué.</summary>
	static MatchCupMonde? MatchDe(EditionCup e, long equipe) => e.Tours.SelectMany(t => t).LastOrDefault(m => (m.A == equipe || m.B == equipe) && m.Gagnant is null && m.A is not null && m.B is not null);

	/// <summary>L'heure du match ; son code, donné à la fin de la sélection (mode « fictif ») ou par l'administration.</summary>
	HeureMatch HeureDe(MatchCupMonde m) => new(m.Plage, m.Heure ?? PlagesHoraires[m.Plage], m.OkA ? 1 : 0, m.OkB ? 1 : 0, m.Confirmee, m.ProposePar is null, m.ProposePar, m.Code, false);

	MatchCourant MatchCourantDe(EditionCup e, MatchCupMonde m, long equipe) => new(e.Cup,
		new MatchBracket(m.Tour, m.Idx, EnCup(m.A), EnCup(m.B), EnCup(m.Gagnant), false), HeureDe(m), m.A == equipe ? "a" : "b",
		EnCup(m.A == equipe ? m.B : m.A)!, m.Selection is not null);

	/// <summary>L'équipe du monde accepte l'heure que l'autre propose.</summary>
	void JouerPourLeMonde(MatchCupMonde m)
	{
		if (m.A is { } a && EquipesDuMonde.Contains(a)) m.OkA = true;
		if (m.B is { } b && EquipesDuMonde.Contains(b)) m.OkB = true;
	}

	ConvocationCup? ConvocationDe(InscriptionCup i)
	{
		if (i.Division is not { } d || Edition(d, i.Semaine) is not { Depart: { } depart } e || e.Terminee) return null;
		var c = Cup(d);
		return new ConvocationCup(d, c.Nom, c.Couleur, depart.AddMinutes(e.Minutes - 5).ToUnixTimeMilliseconds(),
			$"Rejoins le salon vocal de ton équipe sur Discord avant {depart.AddMinutes(e.Minutes - 5).ToLocalTime():HH:mm}, {(c.Camera == "obligatoire" ? "caméra et micro allumés" : "micro allumé")}.", depart.ToUnixTimeMilliseconds(), e.Minutes);
	}

	static int Mode(EditionCup e) => e.Depart is not { } d ? 0 : e.Terminee ? 4 : Maintenant < d.AddMinutes(e.Minutes) ? 1 : e.Tours[^1].Count == 1 ? 3 : 2;

	/// <summary>Les parties d'une série selon le format de la Cup et le nombre de matchs du tour (1 : la finale).</summary>
	static string Bo(string format, int matchsDuTour) => format == "bo3" || format == "bo3f" && matchsDuTour == 1 || format == "bo3s" && matchsDuTour <= 2 ? "BO3" : "BO1";

	EtatCupDirect EtatDirect(EditionCup e)
	{
		var c = Cup(e.Cup);
		var tour = e.Tours.Count == 0 ? [] : e.Tours.LastOrDefault(t => t.Any(m => m.Gagnant is null)) ?? e.Tours[^1];
		long ms(DateTimeOffset? d) => d?.ToUnixTimeMilliseconds() ?? 0;
		return new EtatCupDirect(c.Cle, new DivisionCup(c.Nom, c.PlageRang, c.Icone, c.Couleur), e.Depart is { } d ? new DepartCup(d.ToUnixTimeMilliseconds(), e.Minutes) : null!,
			e.Semaine, [.. e.Equipes.Select(id => EnCup(Equipe(id)))], e.Equipes.Count, Mode(e), ms(e.Depart?.AddMinutes(e.Minutes)), ms(e.Depart?.AddMinutes(e.Minutes) ?? Samedi(e.Semaine).AddMinutes(15)),
			ms(e.Depart?.AddMinutes(e.Minutes - 5)), e.Depart is null && c.Inscriptions == "ouverte", e.Depart is { } dd && Maintenant >= dd.AddMinutes(e.Minutes),
			tour.FirstOrDefault()?.Tour ?? 0, e.Tours.Count == 0 ? 0 : (int)Math.Log2(e.Tours[0].Count * 2),
			[.. tour.Select(m => MatchDirectDe(e, m))], EnCup(e.Finale?.Gagnant), e.Piges.Count, c.Format, FormatsCup[c.Format], Bo(c.Format, tour.Count));
	}

	MatchDirect MatchDirectDe(EditionCup e, MatchCupMonde m)
	{
		var sel = Selections.FirstOrDefault(s => s.Code == m.Selection);
		var exempt = new EquipeCup(null, "Exempté", "—", null, null, false, null, null, 1, null);
		return new MatchDirect(m.Idx, m.Tour, EnCup(m.A) ?? exempt, EnCup(m.B) ?? exempt, m.Gagnant ?? 0, HeureDe(m), m.Selection ?? "", sel?.Statut ?? "",
			m.Score ?? "", sel is null ? new Dictionary<string, string>() : new Dictionary<string, string> { [sel.Bleu.ToString()] = "blue", [sel.Rouge.ToString()] = "red" },
			m.EnJeuDepuis is { } j ? new SuiviPartie(1, j.ToUnixTimeMilliseconds(), m.SignalePar, m.Gagnant is null ? "en_jeu" : "fini", null) : null!, [], []);
	}

	/// <summary>Les Cups dont l'événement est démarré et pas fini cette semaine.</summary>
	public bool EvenementEnDirect() => LesCups.Any(c => Edition(c.Cle, SemaineCourante) is { Depart: not null } e && !e.Terminee);

	MonEvenement MonEvenementDe(Compte moi)
	{
		var demandes = DemandesRemplacement.Where(d => d.Joueur == moi.Id && d.Semaine == SemaineCourante && d.Acceptee is null)
			.Select(d => new DemandeRemplacementCup(d.Id, Equipe(d.Equipe).Nom, Equipe(d.Equipe).Tag)).ToList();
		if (EquipeDe(moi) is not { } e) return new MonEvenement(false, null, false, null, null, null, demandes);
		var i = InscriptionDe(e);
		var edition = i.Division is { } d ? Edition(d, SemaineCourante) : null;
		var enDirect = edition?.Depart is not null;
		var m = enDirect ? MatchDe(edition!, e.Id) : null;
		return new MonEvenement(enDirect, Resume(e), e.Capitaine == moi.Id, ConvocationDe(i), m is null ? null : MatchCourantDe(edition!, m, e.Id),
			enDirect ? new AppelCapitaine(i.Appel, edition!.Cup, edition.Depart!.Value.ToUnixTimeMilliseconds(), i.AppelRepondu?.ToUnixTimeMilliseconds()) : null, demandes);
	}

	/// <summary>Le résultat d'un match de Cup : le gagnant passe, le tour suivant s'ouvre.</summary>
	public void InscrireResultat(EditionCup e, MatchCupMonde m, long gagnant, string score = "1-0")
	{
		(m.Gagnant, m.Score) = (gagnant, score);
		AvancerTours(e.Tours);
	}

	// ---- La sélection des champions ---------------------------------------------------

	/// <summary>Ouvre la sélection d'un match : les côtés sont tirés au sort.</summary>
	SelectionMonde OuvrirSelection(EditionCup e, MatchCupMonde m)
	{
		var bleuA = _hasard.Next(2) == 0;
		var s = new SelectionMonde { Code = Convert.ToHexString(Guid.NewGuid().ToByteArray())[..8], Cup = e.Cup, Tour = m.Tour, Idx = m.Idx, Bleu = bleuA ? m.A!.Value : m.B!.Value, Rouge = bleuA ? m.B!.Value : m.A!.Value };
		m.Selection = s.Code;
		Selections.Add(s);
		return s;
	}

	static string? CoteDuTour(SelectionMonde s) => s.Etape < SelectionMonde.Ordre.Length ? SelectionMonde.Ordre[s.Etape].Cote : null;

	IEnumerable<string> Pris(SelectionMonde s) => s.Bans.Values.SelectMany(b => b).OfType<string>().Concat(s.Picks.Values.SelectMany(p => p).Select(p => p.Champion));

	/// <summary>Une étape jouée : un champion (null : bannissement passé).</summary>
	void Jouer(SelectionMonde s, string? champion)
	{
		var (type, cote) = SelectionMonde.Ordre[s.Etape];
		if (champion is not null && (Pris(s).Contains(champion) || !SimChampions.Liste.Contains(champion)))
			throw new Refus("champion_pris", "Ce champion est déjà pris ou banni.", 409, "champion");
		if (type == "ban") s.Bans[cote].Add(champion);
		else s.Picks[cote].Add(new ChoixChampion { Champion = champion ?? throw new Refus("champion_requis", "Choisis un champion.", 422, "champion") });
		s.Tenu[cote] = null;
		s.Etape++;
		s.Version++;
		s.Echeance = s.Etape < SelectionMonde.Ordre.Length ? Maintenant.AddSeconds(SecondesParTour) : null;
		if (s.Statut == "done") DonnerCode(s);
	}

	/// <summary>Le temps passé ou le tour d'une équipe du monde : ce qui est retenu est verrouillé, sinon un bannissement passe, une sélection se tire.</summary>
	void Rattraper(SelectionMonde s)
	{
		while (CoteDuTour(s) is { } cote && (EquipesDuMonde.Contains(s.Equipe(cote)) || s.Echeance is { } fin && fin <= Maintenant))
		{
			var expire = EquipesDuMonde.Contains(s.Equipe(cote)) ? null : s.Echeance;
			var libres = SimChampions.Liste.Except(Pris(s)).ToList();
			Jouer(s, s.Tenu[cote] ?? (SelectionMonde.Ordre[s.Etape].Type == "ban" && expire is not null ? null : libres[_hasard.Next(libres.Count)]));
			// Un tour expiré compte depuis la fin du précédent : une absence en fait passer plusieurs.
			if (expire is not null && s.Echeance is not null) s.Echeance = expire.Value.AddSeconds(SecondesParTour);
		}
		foreach (var cote in new[] { "blue", "red" })
			if (s.Statut == "skins" && EquipesDuMonde.Contains(s.Equipe(cote)) && !s.Pret[cote]) { s.Pret[cote] = true; if (s.Statut == "done") DonnerCode(s); }
	}

	/// <summary>La sélection finie, le match a son code de partie (en mode « fictif » ; sinon, l'administration le donne).</summary>
	void DonnerCode(SelectionMonde s)
	{
		var m = Edition(s.Cup, SemaineCourante).Tours.SelectMany(t => t).First(x => x.Selection == s.Code);
		if (Cup(s.Cup).ModeCodes == "fictif") m.Code ??= $"LCM{s.Tour}{s.Idx}-{s.Code}";
	}

	static readonly string[] MotifsSkins = ["de la Faille", "d'Ombre", "Arcanique", "des Étoiles"];

	static List<SkinSel> Skins(string champion) => [new(0, "Classique", false, null), .. MotifsSkins.Select((m, i) => new SkinSel(i + 1, $"{champion} {m}", i == 3, null))];

	Selection SelectionVue(SelectionMonde s, Compte moi)
	{
		Rattraper(s);
		var mien = new[] { "blue", "red" }.Where(c => Equipe(s.Equipe(c)).Membres.ContainsKey(moi.Id)).ToList();
		var tour = CoteDuTour(s);
		CoteSel Cote(string cote)
		{
			var e = Equipe(s.Equipe(cote));
			var roster = e.Membres.Keys.Select(id => new JoueurSel(id, Membre(id).NomAffiche)).ToList();
			return new CoteSel(cote, cote == "red" ? "Rouge" : "Bleu", new EquipeSel(e.Nom, e.Tag, e.Slug, null),
				[.. s.Bans[cote].Select(b => b is null ? null! : new ChampionSel(b, b))],
				[.. s.Picks[cote].Select(p => new PickSel(p.Champion, p.Champion, roster.FirstOrDefault(j => j.Id == p.Joueur), Skins(p.Champion),
					Skins(p.Champion)[p.Classique || s.ToutClassique[cote == "red" ? "blue" : "red"] ? 0 : p.Skin], p.Classique || s.ToutClassique[cote == "red" ? "blue" : "red"]))],
				roster);
		}
		var peut = s.Statut == "draft" && tour is not null && mien.Contains(tour) && Equipe(s.Equipe(tour)).Capitaine == moi.Id;
		var cup = Cup(s.Cup);
		return new Selection(s.Echeance?.ToUnixTimeMilliseconds() ?? 0, SecondesParTour, 1, [new PartieSerie(s.Code, 1, s.Statut)], s.Code, $"{cup.Nom} · tour {s.Tour}", s.Statut, s.Version,
			tour is null ? null : new TourSel(s.Etape, SelectionMonde.Ordre[s.Etape].Type, tour), mien, peut,
			tour is not null && mien.Contains(tour) && s.Tenu[tour] is { } t ? new ChampionSel(t, t) : null,
			new CotesSel(Cote("blue"), Cote("red")), [.. Pris(s)], new ParCote(s.ToutClassique["blue"], s.ToutClassique["red"]), new ParCote(s.Pret["blue"], s.Pret["red"]),
			[.. SelectionMonde.Ordre.Select((o, i) => new OrdreSel(o.Type, o.Cote, i < s.Etape, i == s.Etape))]);
	}

	/// <summary>La sélection après un coup : les deux équipes la voient changer en direct (Conclave, /grand-tournoi).</summary>
	Selection Jouee(SelectionMonde s, Compte moi)
	{
		var vue = SelectionVue(s, moi);
		Publier(new EvenementFlux("selection", s.Code, $"{Cup(s.Cup).Nom} · tour {s.Tour} : la sélection avance.", s.Cup), MembresDe(s.Bleu, s.Rouge));
		return vue;
	}

	SelectionMonde SelectionNommee(string code) => Selections.FirstOrDefault(s => s.Code == code) ?? throw new Refus("introuvable", "Cette sélection n'existe pas.", 404);

	/// <summary>Le côté du joueur dans la sélection (capitaine seulement quand <paramref name="capitaine"/>).</summary>
	string CoteDe(SelectionMonde s, Compte moi, string? cote, bool capitaine = true)
	{
		cote ??= new[] { "blue", "red" }.FirstOrDefault(c => Equipe(s.Equipe(c)).Membres.ContainsKey(moi.Id));
		if (cote is not ("blue" or "red") || !Equipe(s.Equipe(cote)).Membres.ContainsKey(moi.Id) || capitaine && Equipe(s.Equipe(cote)).Capitaine != moi.Id)
			throw new Refus("pas_ton_cote", "Seul le capitaine de ce côté peut le faire.", 403);
		return cote;
	}

	void RoutesGrandTournoi(RouteGroupBuilder g)
	{
		g.MapGet("evenement", (HttpContext h) => { Qui(h); return LesCups.Where(c => c.Actif).Select(c => new CupEnDirect(c.Cle, c.Slug, c.Nom, EtatDirect(Edition(c.Cle, SemaineCourante)))).ToList(); });
		g.MapGet("moi/evenement", (HttpContext h) => MonEvenementDe(Qui(h)));
		g.MapPost("moi/evenement/appel", (HttpContext h, JsonObject o) =>
		{
			var moi = Qui(h);
			var (e, i) = EquipeCupDe(moi);
			Capitaine(moi, e);
			if (!MonEvenementDe(moi).Participe) throw new Refus("hors_evenement", "Ton équipe ne joue pas l'événement en cours.", 409);
			if (i.Appel != "attente") throw new Refus("deja_repondu", "Tu as déjà répondu à l'appel.", 409);
			var aide = (string?)o["choix"] == "aide";
			(i.Appel, i.AppelRepondu) = (aide ? "site" : "avise", Maintenant);
			// « Avisez mes joueurs » : le site les appelle, chacun en direct.
			if (aide) Publier(new EvenementFlux("appel", i.Division!, $"{Cup(i.Division!).Nom} : le Grand Tournoi commence, ton capitaine t'attend.", i.Division), MembresDe(e.Id).Where(id => id != moi.Id));
			return new MessageServeur(aide ? "C'est noté : nous avisons tes joueurs." : "C'est noté : merci d'avoir avisé tes joueurs.");
		});
		g.MapPost("moi/evenement/partie", (HttpContext h, JsonObject o) =>
		{
			var moi = Qui(h);
			var (e, _) = EquipeCupDe(moi);
			Capitaine(moi, e);
			var cup = Cup((string?)o["cup"] ?? "").Cle;
			var m = Edition(cup, SemaineCourante).Tours.SelectMany(t => t)
				.FirstOrDefault(m => m.Tour == (int?)o["tour"] && m.Idx == (int?)o["idx"] && (m.A == e.Id || m.B == e.Id)) ?? throw new Refus("introuvable", "Ce match n'est pas le tien.", 404);
			if (m.Gagnant is not null) throw new Refus("match_joue", "Ce match est déjà joué.", 409);
			if (m.Code is null) throw new Refus("sans_code", "Le code de la partie n'est pas encore donné : finissez la sélection des champions.", 409);
			(m.EnJeuDepuis, m.SignalePar) = (Maintenant, moi.Id);
			Publier(new EvenementFlux("evenement", cup, $"{e.Nom} est en partie.", cup));
			return new MessageServeur("C'est noté : bonne partie ! Le résultat s'inscrit dès que la partie est envoyée.");
		});
		g.MapPost("moi/evenement/demandes-remplacement/{id:long}", (HttpContext h, long id, JsonObject o) =>
		{
			var moi = Qui(h);
			var d = DemandesRemplacement.FirstOrDefault(d => d.Id == id && d.Joueur == moi.Id) ?? throw new Refus("introuvable", "Cette demande n'existe plus.", 404);
			if (d.Acceptee is not null) throw new Refus("deja_repondu", "Tu as déjà répondu.", 409);
			d.Acceptee = (bool?)o["accepter"] == true;
			return Results.NoContent();
		});

		g.MapGet("selections/{code}", (HttpContext h, string code) =>
		{
			var moi = Qui(h);
			var s = SelectionNommee(code);
			// Le chronomètre part dès qu'un joueur d'une des deux équipes ouvre la sélection.
			if (s.Echeance is null && s.Statut == "draft" && (Equipe(s.Bleu).Membres.ContainsKey(moi.Id) || Equipe(s.Rouge).Membres.ContainsKey(moi.Id)))
				s.Echeance = Maintenant.AddSeconds(SecondesParTour);
			return SelectionVue(s, moi);
		});
		g.MapPost("selections/{code}/retenir", (HttpContext h, string code, JsonObject o) =>
		{
			var (moi, s) = (Qui(h), SelectionNommee(code));
			Rattraper(s);
			var cote = CoteDe(s, moi, CoteDuTour(s));
			var champion = (string?)o["champion"] ?? "";
			if (Pris(s).Contains(champion) || !SimChampions.Liste.Contains(champion)) throw new Refus("champion_pris", "Ce champion est déjà pris ou banni.", 409, "champion");
			s.Tenu[cote] = champion;
			s.Version++;
			return Jouee(s, moi);
		});
		g.MapPost("selections/{code}/verrouiller", (HttpContext h, string code, JsonObject o) =>
		{
			var (moi, s) = (Qui(h), SelectionNommee(code));
			Rattraper(s);
			CoteDe(s, moi, CoteDuTour(s));
			var champion = (string?)o["champion"] is { Length: > 0 } c ? c : null;
			if (champion is null && SelectionMonde.Ordre[s.Etape].Type != "ban") throw new Refus("champion_requis", "Choisis un champion.", 422, "champion");
			Jouer(s, champion);
			return Jouee(s, moi);
		});
		g.MapPost("selections/{code}/joueur", (HttpContext h, string code, JsonObject o) =>
		{
			var (moi, s) = (Qui(h), SelectionNommee(code));
			var cote = CoteDe(s, moi, (string?)o["cote"], capitaine: false);
			var p = s.Picks[cote].FirstOrDefault(p => p.Champion == (string?)o["champion"]) ?? throw new Refus("introuvable", "Ce champion n'est pas choisi de ce côté.", 404);
			var joueur = (long?)o["joueurId"] ?? 0;
			if (!Equipe(s.Equipe(cote)).Membres.ContainsKey(joueur)) throw new Refus("joueur_inconnu", "Ce joueur n'est pas de l'équipe.", 422, "joueurId");
			foreach (var autre in s.Picks[cote].Where(x => x.Joueur == joueur)) autre.Joueur = null;
			p.Joueur = joueur;
			s.Version++;
			return Jouee(s, moi);
		});
		g.MapPost("selections/{code}/skin", (HttpContext h, string code, JsonObject o) =>
		{
			var (moi, s) = (Qui(h), SelectionNommee(code));
			var cote = CoteDe(s, moi, (string?)o["cote"], capitaine: false);
			var p = s.Picks[cote].FirstOrDefault(p => p.Champion == (string?)o["champion"]) ?? throw new Refus("introuvable", "Ce champion n'est pas choisi de ce côté.", 404);
			var skin = Skins(p.Champion).FirstOrDefault(k => k.Num == (int?)o["skin"]) ?? throw new Refus("skin_inconnu", "Ce skin n'existe pas.", 422, "skin");
			if (skin.Banned == true) throw new Refus("skin_interdit", "Ce skin est interdit en compétition.", 422, "skin");
			if (p.Classique || s.ToutClassique[cote == "red" ? "blue" : "red"]) throw new Refus("classique_exige", "L'équipe adverse exige le skin classique.", 409, "skin");
			p.Skin = skin.Num;
			s.Version++;
			return Jouee(s, moi);
		});
		g.MapPost("selections/{code}/classique", (HttpContext h, string code, JsonObject o) =>
		{
			var (moi, s) = (Qui(h), SelectionNommee(code));
			// Mon côté exige le classique pour un champion de l'autre côté, ou pour tous.
			var cote = CoteDe(s, moi, (string?)o["cote"], capitaine: false);
			var autre = cote == "red" ? "blue" : "red";
			var exige = (bool?)o["exige"] == true;
			if ((string?)o["champion"] == "tous") s.ToutClassique[cote] = exige;
			else (s.Picks[autre].FirstOrDefault(p => p.Champion == (string?)o["champion"]) ?? throw new Refus("introuvable", "Ce champion n'est pas choisi en face.", 404)).Classique = exige;
			s.Version++;
			return Jouee(s, moi);
		});
		g.MapPost("selections/{code}/pret", (HttpContext h, string code, JsonObject o) =>
		{
			var (moi, s) = (Qui(h), SelectionNommee(code));
			var cote = CoteDe(s, moi, (string?)o["cote"], capitaine: false);
			if (s.Statut != "skins") throw new Refus("pas_aux_skins", "Les champions ne sont pas tous choisis.", 409);
			s.Pret[cote] = true;
			s.Version++;
			if (s.Statut == "done") DonnerCode(s);
			return Jouee(s, moi);
		});
	}

	void SemerGrandTournoi()
	{
		// La DoDo Cup de la semaine est partie il y a quarante minutes : La Meute contre Les Ours, Les Lynx ont battu Les Aigles.
		var dodo = Edition("division_ultra_toxique", SemaineCourante);
		var ordre = new[] { "la-meute", "les-ours", "les-lynx", "les-aigles" }.Select(s => Equipes.First(e => e.Slug == s).Id).ToList();
		for (var k = 0; k < ordre.Count; k++) dodo.Piges[ordre[k]] = k + 1;
		dodo.Depart = Maintenant.AddMinutes(-40);
		TirerTableau(dodo);
		var duel = dodo.Tours[0][0];
		(duel.OkA, duel.OkB, duel.Plage) = (true, true, 1);
		OuvrirSelection(dodo, duel);
		var fini = dodo.Tours[0][1];
		(fini.OkA, fini.OkB) = (true, true);
		fini.EnJeuDepuis = Maintenant.AddMinutes(-25);
		InscrireResultat(dodo, fini, fini.A!.Value);
		// La partie de ce match, envoyée par le site d'essai : ses chiffres sont fictifs.
		var joueurs = new JsonArray();
		for (var k = 0; k < 10; k++)
			joueurs.Add(new JsonObject
			{
				["riotId"] = $"{(k < 5 ? "Lynx" : "Aigle")}{k % 5 + 1}#QC1", ["equipe"] = k < 5 ? 100 : 200, ["champion"] = SimChampions.Liste[k * 7],
				["victoire"] = k < 5, ["k"] = 2 + k % 5 * 2, ["d"] = 1 + (k + 2) % 4, ["a"] = 4 + k % 3 * 3, ["sbires"] = 120 + 15 * (k % 5), ["or"] = 9000 + 400 * (k % 5),
			});
		PartiesClient.Add(new PartieClient(NouvelId(), 0, Maintenant.AddMinutes(-5), 1620, joueurs, Fictive: true));
		PartiesDesMatchs[(dodo.Cup, dodo.Semaine, fini.Tour, fini.Idx)] = PartiesClient[^1].Id;
		// Les Lynx demandent un remplaçant pour la semaine à deux joueurs libres ce samedi.
		foreach (var nom in new[] { "hibou_gris", "corbeau" })
			DemandesRemplacement.Add(new DemandeRemplacementMonde(NouvelId(), ordre[2], MembreNomme(nom)!.Id, SemaineCourante));
	}
}
