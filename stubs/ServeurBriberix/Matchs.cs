// Stand-in du serveur BRIBERIX : mes matchs (Cups et tournois d'organisation), celui en cours (le menu
// clignote), les matchs en direct où l'on peut signaler un joueur, mes signalements (SignalementsMatch :
// l'administration les reçoit et les décide), et la démonstration d'un tournoi, inventée à partir d'une graine.
using System.Text.Json;
using System.Text.Json.Nodes;
using garnevan.sydario.com.Services.Api;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Routing;

namespace ServeurBriberix;

/// <summary>Un match en cours où l'on peut signaler : sa sorte, sa référence, son titre, son code et ses deux camps.</summary>
public sealed record MatchVivant(string Sorte, string Ref, string Titre, string? Code, Equipe A, Equipe B);

public sealed partial class Monde
{
	static string Duel(Equipe a, Equipe b) => $"[{a.Tag}] {a.Nom} contre [{b.Tag}] {b.Nom}";

	static string RefCup(EditionCup e, MatchCupMonde m) => JsonSerializer.Serialize(new { cup = e.Cup, semaine = e.Semaine, tour = m.Tour, idx = m.Idx });

	/// <summary>Les matchs de Cup de cette semaine qui se jouent (les deux équipes connues, pas de gagnant).</summary>
	IEnumerable<MatchVivant> MatchsVivants() =>
		EditionsCups.Where(e => e.Semaine == SemaineCourante && e.Depart is not null && !e.Terminee)
			.SelectMany(e => e.Tours.SelectMany(t => t).Where(m => m.Gagnant is null && m.A is not null && m.B is not null)
				.Select(m => new MatchVivant("cup", RefCup(e, m), $"{Cup(e.Cup).Nom} · tour {m.Tour} · {Duel(Equipe(m.A!.Value), Equipe(m.B!.Value))}",
					HeureDe(m).Code, Equipe(m.A!.Value), Equipe(m.B!.Value))))
			.Concat(MatchsVivantsTournois());

	/// <summary>Mes matchs de Cup, du plus récent au plus ancien.</summary>
	IEnumerable<MatchMien> MatchsCupsDe(Equipe eq) =>
		EditionsCups.Where(e => e.Equipes.Contains(eq.Id)).SelectMany(e => e.Tours.SelectMany(t => t)
			.Where(m => (m.A == eq.Id || m.B == eq.Id) && m.A is not null && m.B is not null).Select(m =>
			{
				var enCours = e.Semaine == SemaineCourante && e.Depart is not null && m.Gagnant is null;
				var c = Cup(e.Cup);
				return new MatchMien("cup", $"{c.Nom} · {Libelle(e.Semaine)}", "Le Clan Modèle", Bo(c.Format, e.Tours[m.Tour - 1].Count), m.Tour, m.Idx,
					Resume(Equipe(m.A!.Value)), Resume(Equipe(m.B!.Value)), m.Gagnant, eq.Id, enCours, e.Depart ?? Samedi(e.Semaine),
					m.EnJeuDepuis is { } j && enCours ? $"en jeu depuis {j.ToLocalTime():HH:mm}" : HeureDe(m).Label!, HeureDe(m).Code ?? "",
					m.Gagnant is null ? "" : m.Gagnant == eq.Id ? "victoire" : "defaite", e.Semaine == SemaineCourante ? new LienApp("evenement") : null);
			}));

	MesMatchs MesMatchsDe(Compte moi)
	{
		var matchs = Equipes.Where(e => e.Membres.ContainsKey(moi.Id)).SelectMany(e => MatchsCupsDe(e).Concat(MatchsTournoisDe(e)))
			.OrderByDescending(m => m.EnCours).ThenByDescending(m => m.Date).ToList();
		return new MesMatchs(matchs.Count(m => m.EnCours), matchs);
	}

	void RoutesMatchs(RouteGroupBuilder g)
	{
		g.MapGet("moi/matchs", (HttpContext h) => MesMatchsDe(Qui(h)));
		g.MapGet("moi/matchs-en-cours", (HttpContext h) =>
		{
			var moi = Qui(h);
			return new MesMatchsEnCours(Motifs, [.. MatchsVivants().Where(m => m.A.Membres.ContainsKey(moi.Id) || m.B.Membres.ContainsKey(moi.Id)).Select(m =>
			{
				var (camp, face) = m.A.Membres.ContainsKey(moi.Id) ? (m.A, m.B) : (m.B, m.A);
				return new MatchEnCours(m.Sorte, m.Ref, m.Titre, m.Code, [.. camp.Membres.Keys.Select(id => Resume(Membre(id)))], [.. face.Membres.Keys.Select(id => Resume(Membre(id)))]);
			})]);
		});
		g.MapGet("matchs-en-direct", (HttpContext h, string? sorte) =>
		{
			Qui(h);
			return MatchsVivants().Where(m => sorte is null || m.Sorte == sorte || sorte == "tournoi" && m.Sorte == "tournoi-org")
				.Select(m => new MatchEnDirect(m.Sorte, m.Ref, m.Titre, [.. m.A.Membres.Keys.Concat(m.B.Membres.Keys).Select(id => Resume(Membre(id)))])).ToList();
		});
		g.MapGet("moi/signalements", (HttpContext h) =>
		{
			var moi = Qui(h);
			return SignalementsMatch.Where(s => s.Par.Id == moi.Id).OrderByDescending(s => s.Le).ToList();
		});
		g.MapGet("demo/tournoi", (long? graine) => DemoTournoiDe(graine ?? Random.Shared.NextInt64(1, 1_000_000)));
	}

	static readonly string[] NomsDemo = ["Les Goélands", "Les Marmottes", "Les Orignaux", "Les Renards Bleus", "Les Chouettes", "Les Bisons", "Les Loutres", "Les Carcajous", "Les Harfangs", "Les Caribous"];
	static readonly string[] PostesDemo = ["top", "jungle", "mid", "adc", "support"];

	/// <summary>Une Cup de huit équipes inventées, image par image : inscriptions, plages, pige, puis chaque match (sélection, code, résultat).</summary>
	static DemoTournoi DemoTournoiDe(long graine)
	{
		var r = new Random((int)(graine % int.MaxValue));
		var noms = NomsDemo.OrderBy(_ => r.Next()).Take(8).ToList();
		var equipes = noms.Select((n, i) => new EquipeDemo(i + 1, n, string.Concat(n.Split(' ')[1].Take(3)).ToUpperInvariant(), "attente", "", null,
			[.. PostesDemo.Select((p, k) => new JoueurDemo($"{n.Split(' ')[1][..^1]}{k + 1}", p, Paliers[r.Next(4)].ToUpperInvariant()))])).ToList();
		var images = new List<ImageDemo>();
		var tours = new List<TourDemo>();
		void Image(string etape, string texte, int? focus = null, int[]? match = null) =>
			images.Add(new ImageDemo(etape, texte, focus, match ?? [], [.. equipes], [.. tours.Select(t => t with { Matchs = [.. t.Matchs] })]));
		Image("inscription", "Lundi : les inscriptions ouvrent. Les joueurs principaux de chaque équipe votent pour la Cup.");
		for (var i = 0; i < equipes.Count; i++)
		{
			equipes[i] = equipes[i] with { Etat = "inscrite" };
			Image("inscription", $"{equipes[i].Nom} réserve sa place.", equipes[i].Id);
		}
		for (var i = 0; i < equipes.Count; i++)
			equipes[i] = equipes[i] with { Plage = PlagesHoraires[r.Next(PlagesHoraires.Length)] };
		Image("plages", "Chaque équipe dit quand elle peut jouer : la plage où le plus de joueurs sont libres.");
		var cases = Enumerable.Range(1, 8).OrderBy(_ => r.Next()).ToList();
		for (var i = 0; i < equipes.Count; i++)
		{
			equipes[i] = equipes[i] with { Case = cases[i] };
			Image("pige", $"Le capitaine de {equipes[i].Nom} pige une case à l'aveugle.", equipes[i].Id);
		}
		var restantes = equipes.OrderBy(e => e.Case).Select(e => e.Id).ToList();
		foreach (var nomTour in new[] { "Quarts de finale", "Demi-finales", "Finale" })
		{
			var matchs = Enumerable.Range(0, restantes.Count / 2).Select(i => new MatchDemo(restantes[2 * i], restantes[2 * i + 1], null, "", null, new ChoixDemo([], [], []))).ToList();
			tours.Add(new TourDemo(nomTour, matchs));
			var t = tours.Count - 1;
			Image("pige", $"{nomTour} : les numéros qui se suivent s'affrontent.");
			for (var m = 0; m < matchs.Count; m++)
			{
				var champions = garnevan.sydario.com.Services.Api.Simulation.SimChampions.Liste.OrderBy(_ => r.Next()).Take(16).ToList();
				matchs[m] = matchs[m] with { Choix = new ChoixDemo(champions[..5], champions[5..10], champions[10..16]) };
				tours[t] = tours[t] with { Matchs = [.. matchs] };
				Image("selection", "Les capitaines bannissent et choisissent les champions.", null, [t, m]);
				matchs[m] = matchs[m] with { Code = $"DEMO{t}{m}-{r.Next(1000, 9999)}" };
				tours[t] = tours[t] with { Matchs = [.. matchs] };
				Image("code", "Le code de la partie va aux dix joueurs.", null, [t, m]);
				var gagnant = r.Next(2) == 0 ? matchs[m].A : matchs[m].B;
				var perdant = gagnant == matchs[m].A ? matchs[m].B : matchs[m].A;
				matchs[m] = matchs[m] with { Gagnant = gagnant, Pointage = "1-0" };
				tours[t] = tours[t] with { Matchs = [.. matchs] };
				var ip = equipes.FindIndex(e => e.Id == perdant);
				equipes[ip] = equipes[ip] with { Etat = "éliminée" };
				Image("resultat", $"{equipes.First(e => e.Id == gagnant).Nom} gagne et passe au tour suivant.", gagnant, [t, m]);
			}
			restantes = [.. matchs.Select(m => m.Gagnant!.Value)];
		}
		var ic = equipes.FindIndex(e => e.Id == restantes[0]);
		equipes[ic] = equipes[ic] with { Etat = "championne" };
		Image("fin", $"{equipes[ic].Nom} remporte la Cup !", equipes[ic].Id);
		return new DemoTournoi(graine, new CupDemo("Crazy Cup (démonstration)", "Ouverte à tous", "#6a3fb5"), PlagesHoraires,
			[new("inscription", "Inscription"), new("plages", "Les plages"), new("pige", "La pige"), new("selection", "Les matchs"), new("fin", "Le champion")], images);
	}
}
