// Stand-in du serveur BRIBERIX : le panneau d'administration du Grand Tournoi (AdminEvenement : admin/evenement/{cup}
// et ses actions). Chaque Cup réunit les équipes du monde de sa division et les équipes d'essai que l'admin ajoute ;
// « démarrer » ouvre la présence, les adversaires se dévoilent à l'heure dite, puis chaque victoire inscrite fait
// avancer le tableau jusqu'au champion. La liste des Cups en direct (GET evenement) est servie avec la compétition.
// Riot (codes de tournoi), Discord (salons vocaux) et Mastodon n'existent pas ici : leurs actions le disent.
using System.Text.Json.Nodes;
using garnevan.sydario.com.Services.Api;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Routing;

namespace ServeurBriberix;

/// <summary>Une Cup du Grand Tournoi, telle que l'administration la règle et la fait avancer.</summary>
public sealed class CupGrandTournoi
{
	public string Cle = "";
	public string ModeCodes = "manuel", Camera = "optionnelle", Format = "bo1";
	public DepartCup? Depart;
	public long Deadline, Reveal;
	public int Round, Rounds;
	public List<EquipeCup> Factices = [];
	/// <summary>Le tableau : chaque match (tour, index) avec ses équipes, son code, son vainqueur et son pointage.</summary>
	public List<(int Round, int Idx, EquipeCup A, EquipeCup B, string? Code, long Gagnant, string? Score, bool Dimanche)> Matchs = [];
	/// <summary>Les équipes sans adversaire au tour en cours (nombre impair) : elles passent au suivant.</summary>
	public List<EquipeCup> ExemptesDuTour = [];
	public EquipeCup? Champion;
	public HashSet<long> Vus = [];
	public HashSet<(long, long)> Questions = [];
}

public sealed partial class Monde
{
	/// <summary>Les Cups (les divisions du samedi) par clé.</summary>
	public static readonly Dictionary<string, DivisionCup> CupsEvenement = new()
	{
		["or"] = new("Cup Or", "Platine et plus", "🥇", "#d4a017"),
		["argent"] = new("Cup Argent", "Argent et Or", "🥈", "#aab2bd"),
		["bronze"] = new("Cup Bronze", "Fer et Bronze", "🥉", "#b87333"),
	};
	static readonly Dictionary<string, string> FormatsCup = new()
	{
		["bo1"] = "BO1 à tous les tours", ["bo1-finale"] = "BO1, puis finale en BO3", ["bo1-demi"] = "BO1, puis demi-finales et finale en BO3", ["bo3"] = "BO3 à tous les tours",
	};
	static readonly Dictionary<string, string> CamerasCup = new() { ["optionnelle"] = "Caméra optionnelle", ["obligatoire"] = "Caméra obligatoire" };

	public readonly Dictionary<string, CupGrandTournoi> CupsGrandTournoi = [];
	/// <summary>Les retenues sur les dons (taxes, virement), en % du don.</summary>
	public decimal RetenueTaxes, RetenueVirement;

	static long Ms(DateTimeOffset d) => d.ToUnixTimeMilliseconds();

	void RoutesEvenement(RouteGroupBuilder g)
	{
		g.MapGet("admin/evenement/{cup}", (HttpContext h, string cup) => { Administrateur(h); return Panneau(CupGT(cup)); });
		g.MapPost("admin/evenement/{cup}/{action}", (HttpContext h, string cup, string action, JsonObject champs) =>
		{
			Administrateur(h);
			var c = CupGT(cup);
			string Champ(string cle) => champs[cle]?.ToString() ?? "";
			int Entier(string cle) => int.TryParse(Champ(cle), out var n) ? n : throw new Refus("champ_invalide", $"Champ « {cle} » invalide.", 400, cle);
			int MatchVise() => c.Matchs.FindIndex(m => m.Round == Entier("round") && m.Idx == Entier("idx")) is >= 0 and var i ? i : throw new Refus("introuvable", "Ce match n'existe pas.", 404);
			var message = action switch
			{
				"codemode" when Champ("mode") is "manuel" or "fictif" or "riot" => Faire(() => c.ModeCodes = Champ("mode"), "Mode des codes enregistré."),
				"camera" when CamerasCup.ContainsKey(Champ("camera")) => Faire(() => c.Camera = Champ("camera"), "Caméra enregistrée."),
				"format" when FormatsCup.ContainsKey(Champ("format")) && c.Round == 0 => Faire(() => c.Format = Champ("format"), "Format enregistré."),
				"retenues" => Faire(() => (RetenueTaxes, RetenueVirement) = (Pourcent(Champ("tax"), "tax"), Pourcent(Champ("transfer"), "transfer")), "Retenues enregistrées."),
				"factices" when c.Depart is null => Faire(() =>
				{
					for (var n = Math.Clamp(Entier("n"), 1, 32); n > 0; n--)
					{
						var numero = c.Factices.Count + 1;
						c.Factices.Add(new EquipeCup(NouvelId(), $"Essai {numero}", $"E{numero}", $"essai-{numero}", null, false, null, null, 1, null));
					}
				}, "Équipes d'essai ajoutées."),
				"factices-retirer" => Faire(() => { foreach (var x in CupsGrandTournoi.Values.Where(x => x.Depart is null)) x.Factices.Clear(); }, "Équipes d'essai retirées."),
				"demarrer" when c.Depart is null && Inscrites(c).Count >= 2 => Faire(() =>
				{
					var minutes = Math.Clamp(Entier("minutes"), 5, 60);
					c.Depart = new DepartCup(Ms(DateTimeOffset.UtcNow), minutes);
					c.Deadline = Ms(DateTimeOffset.UtcNow.AddMinutes(minutes));
					c.Reveal = c.Deadline + 5 * 60_000;
					foreach (var e in Inscrites(c).Where(e => e.Fake == 0)) Console.WriteLine($"avis au capitaine de {e.Name} : le Grand Tournoi commence, présente-toi dans {minutes} minutes");
				}, "L'événement est démarré : les capitaines sont avisés."),
				"arreter" when c.Depart is not null && c.Champion is null => Faire(() => c.Depart = null, "La convocation est retirée."),
				"vu" => Faire(() => { if (Champ("on") == "1") c.Vus.Add(Entier("user")); else c.Vus.Remove(Entier("user")); }, "Présence notée."),
				"question" => Faire(() => c.Questions.Add((Entier("a"), Entier("b"))), "La question est envoyée aux deux joueurs."),
				"code" when Champ("code").Trim().Length > 0 => Faire(() => c.Matchs[MatchVise()] = c.Matchs[MatchVise()] with { Code = Champ("code").Trim() }, "Le code est envoyé aux deux équipes."),
				"codetest" => Faire(() => c.Matchs[MatchVise()] = c.Matchs[MatchVise()] with { Code = $"ESSAI-{Random.Shared.Next(100000, 999999)}" }, "Un code fictif est envoyé aux deux équipes."),
				"dimanche" => Faire(() => c.Matchs[MatchVise()] = c.Matchs[MatchVise()] with { Dimanche = true }, "Le match est reporté au dimanche."),
				"gagnant" => Faire(() => Gagner(c, MatchVise(), Entier("team"), Champ("score")), "La victoire est inscrite."),
				"verifier" or "fictif" when c.ModeCodes == "fictif" => Faire(() => { var i = MatchVise(); Gagner(c, i, (Random.Shared.Next(2) == 0 ? c.Matchs[i].A : c.Matchs[i].B).Id!.Value, "2-1"); }, "Un résultat fictif est inscrit."),
				"essai-tour" => Faire(() =>
				{
					foreach (var i in c.Matchs.Select((m, i) => (m, i)).Where(x => x.m.Round == c.Round && x.m.Gagnant == 0 && x.m.A.Fake > 0 && x.m.B.Fake > 0).Select(x => x.i).ToList())
						Gagner(c, i, (Random.Shared.Next(2) == 0 ? c.Matchs[i].A : c.Matchs[i].B).Id!.Value, "2-0");
				}, "Les matchs d'essai du tour sont terminés."),
				"vocal" => "Discord n'est pas relié à ce serveur d'essai : personne à déplacer.",
				"coderiot" or "verifier" => throw new Refus("riot_indisponible", "Riot n'est pas joignable d'ici : tape le code toi-même, ou passe en mode essai.", 503),
				"mastodon" => throw new Refus("mastodon_indisponible", "La publication sur Mastodon n'est pas branchée ici.", 503),
				_ => throw new Refus("action_refusee", $"« {action} » n'est pas possible maintenant dans cette Cup.", 409),
			};
			return new ReponseActionEvenement(true, message, null, Etat(c));
		});
	}

	static string Faire(Action a, string message) { a(); return message; }

	static decimal Pourcent(string texte, string champ) =>
		decimal.TryParse(texte.Replace(',', '.'), System.Globalization.NumberStyles.Number, System.Globalization.CultureInfo.InvariantCulture, out var p) && p is >= 0 and <= 100
			? p : throw new Refus("pourcentage_invalide", "Un pourcentage de 0 à 100.", 400, champ);

	CupGrandTournoi CupGT(string cle) => CupsEvenement.ContainsKey(cle)
		? CupsGrandTournoi.TryGetValue(cle, out var c) ? c : CupsGrandTournoi[cle] = new CupGrandTournoi { Cle = cle }
		: throw new Refus("introuvable", "Cette Cup n'existe pas.", 404);

	/// <summary>Les équipes de la Cup : celles du monde dans sa division, puis les équipes d'essai.</summary>
	List<EquipeCup> Inscrites(CupGrandTournoi c) =>
		[.. Equipes.Where(e => e.Cup == c.Cle).Select(e => new EquipeCup(e.Id, e.Nom, e.Tag, e.Slug, null, false, null, null, 0, e.Capitaine)), .. c.Factices];

	/// <summary>Inscrit la victoire ; un tour fini ouvre le suivant, le dernier donne le champion.</summary>
	void Gagner(CupGrandTournoi c, int i, long equipe, string? score)
	{
		var m = c.Matchs[i];
		if (m.Gagnant != 0) throw new Refus("deja_joue", "Ce match a déjà son vainqueur.", 409);
		if (equipe != m.A.Id && equipe != m.B.Id) throw new Refus("equipe_invalide", "Cette équipe ne joue pas ce match.", 400, "team");
		c.Matchs[i] = m with { Gagnant = equipe, Score = score is { Length: > 0 } ? score : "1-0" };
		var tour = c.Matchs.Where(x => x.Round == c.Round).ToList();
		if (tour.Any(x => x.Gagnant == 0)) return;
		var suivants = tour.Select(x => x.Gagnant == x.A.Id ? x.A : x.B).Concat(c.ExemptesDuTour).ToList();
		if (suivants.Count == 1) c.Champion = suivants[0];
		else Tirer(c, suivants);
	}

	void Tirer(CupGrandTournoi c, List<EquipeCup> equipes)
	{
		c.Round++;
		var ordre = equipes.OrderBy(_ => Random.Shared.Next()).ToList();
		for (var k = 0; k + 1 < ordre.Count; k += 2) c.Matchs.Add((c.Round, k / 2, ordre[k], ordre[k + 1], null, 0, null, false));
		c.ExemptesDuTour = ordre.Count % 2 == 1 ? [ordre[^1]] : [];
	}

	EtatCupDirect Etat(CupGrandTournoi c)
	{
		var maintenant = Ms(DateTimeOffset.UtcNow);
		var equipes = Inscrites(c);
		// À l'heure du dévoilement, l'ordre des matchs se fige : le premier tour est tiré.
		if (c.Depart is not null && c.Round == 0 && maintenant >= c.Reveal)
		{
			c.Rounds = (int)Math.Ceiling(Math.Log2(equipes.Count));
			Tirer(c, equipes);
		}
		var mode = c.Champion is not null ? 4 : c.Depart is null ? 0 : c.Round == 0 ? 1 : c.Round >= c.Rounds ? 3 : 2;
		var bo = c.Format == "bo3" || c.Format == "bo1-finale" && mode == 3 || c.Format == "bo1-demi" && c.Round >= c.Rounds - 1 && c.Round > 0 ? "BO3" : "BO1";
		var matchs = c.Matchs.Where(m => m.Round == c.Round).Select(m => new MatchDirect(m.Idx, m.Round, m.A, m.B, m.Gagnant,
			new HeureMatch(0, m.Dimanche ? "Dimanche" : null, 0, 0, false, null, null, m.Code), "", "", m.Score!, new Dictionary<string, string>(), null!, [], [])).ToList();
		var semaine = System.Globalization.ISOWeek.GetWeekOfYear(DateTime.UtcNow);
		return new EtatCupDirect(c.Cle, CupsEvenement[c.Cle], c.Depart!, $"{DateTime.UtcNow.Year}-S{semaine}", equipes, equipes.Count, mode,
			c.Reveal, c.Deadline, c.Deadline, false, c.Round > 0, c.Round, c.Rounds, matchs, c.Champion, c.Round > 0 ? equipes.Count : 0, c.Format, FormatsCup[c.Format], bo);
	}

	PanneauEvenement Panneau(CupGrandTournoi c)
	{
		var etat = Etat(c);
		var reelles = Equipes.Where(e => e.Cup == c.Cle).ToList();
		var presence = etat.Mode is >= 1 and < 4 ? reelles.Select(e => new EquipePresence(e.Id, e.Nom, e.Tag, e.Membres.Select(m => Membre(m.Key)).Select(j =>
			new JoueurPresence(j.Id, j.NomAffiche, e.Membres[j.Id] == "remplacant" ? "sub" : "main", c.Vus.Contains(j.Id), new VoixJoueur(j.Discord is not null, null, null, null, null), e.Tag)).ToList())).ToList() : [];
		var joueurs = presence.SelectMany(p => p.Players).ToList();
		var paires = joueurs.SelectMany((a, i) => joueurs.Skip(i + 1).Where(b => Membre(a.Id).Empreintes.Overlaps(Membre(b.Id).Empreintes))
			.Select(b => new PaireReseau(a, b, "appareil", false, c.Questions.Contains((a.Id, b.Id)) || c.Questions.Contains((b.Id, a.Id))))).ToList();
		var appel = etat.Mode == 1 ? reelles.Where(e => e.Capitaine is not null).Select(e => new AppelListe(e.Id, Ms(DateTimeOffset.UtcNow) - c.Depart!.StartedAt > 300_000 ? "site" : "attente", e.Tag, e.Nom,
			Membre(e.Capitaine!.Value).NomAffiche, Membre(e.Capitaine!.Value).NomUtilisateur, c.Depart!.StartedAt)).ToList() : [];
		var debut = DebutDeSaison().ToDateTime(TimeOnly.MinValue);
		var semaines = (int)((DateTime.UtcNow - debut).TotalDays / 7);
		var saison = DateTime.UtcNow < debut ? new SaisonSemaine(1, 1, 0, "avant", null, null)
			: new SaisonSemaine(1, semaines / 13 % 4 + 1, semaines % 13 + 1, "saison", null, new DateTimeOffset(debut, TimeSpan.Zero));
		return new PanneauEvenement(c.Cle, c.Cle, etat, c.ModeCodes, c.Format, FormatsCup, c.Camera, CamerasCup, presence, paires, appel, saison,
			new EtatMastodon(false, false), null, 300_000);
	}

	void SemerEvenement()
	{
		foreach (var cle in CupsEvenement.Keys) CupGT(cle);
	}
}
