// Stand-in du serveur BRIBERIX : le palmarès, calculé des tableaux joués (EditionsCups). Le tableau de
// la semaine, le classement du trimestre et de l'année, celui des joueurs, le tournoi du trimestre et
// les archives des semaines. Comme la page le dit : la participation vaut 5 points, une série gagnée
// 10 au premier tour, 20 au deuxième… jusqu'à 40, le titre 10 de plus ; les 8 meilleurs samedis comptent.
using garnevan.sydario.com.Services.Api;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Routing;

namespace ServeurBriberix;

public sealed partial class Monde
{
	/// <summary>Une ligne de classement calculée : l'équipe, son rang et ses chiffres.</summary>
	public sealed record LigneCalculee(long Equipe, int Rang, int Points, int Samedis, int Ecartes, int Series, int Titres, int Meilleur);
	const int SamedisComptes = 8;

	/// <summary>Les tableaux tirés d'une Cup pour une saison (et un trimestre, s'il est donné).</summary>
	IEnumerable<EditionCup> Jouees(string cup, int saison, int? trimestre) => saison != NumeroSaison ? [] :
		EditionsCups.Where(e => e.Cup == cup && e.Tours.Count > 0 && Numero(e.Semaine) >= 1 && (trimestre is null || TrimestreDe(Numero(e.Semaine)) == trimestre));

	static int SeriesGagnees(EditionCup e, long equipe) => e.Tours.SelectMany(t => t).Count(m => m.Gagnant == equipe && m.A is not null && m.B is not null);

	static int PointsDuSamedi(EditionCup e, long equipe) => 5 + e.Tours.SelectMany(t => t).Where(m => m.Gagnant == equipe && m.A is not null && m.B is not null).Sum(m => Math.Min(40, 10 * m.Tour))
		+ (e.Finale?.Gagnant == equipe ? 10 : 0);

	public List<LigneCalculee> Classement(string cup, int saison, int? trimestre)
	{
		var jouees = Jouees(cup, saison, trimestre).ToList();
		// Les équipes d'essai de l'administration ne se classent pas.
		var lignes = jouees.SelectMany(e => e.Equipes).Distinct().Where(id => !EquipesEssai.Contains(id)).Select(id =>
		{
			var siennes = jouees.Where(e => e.Equipes.Contains(id)).ToList();
			var points = siennes.Select(e => PointsDuSamedi(e, id)).OrderDescending().ToList();
			return new LigneCalculee(id, 0, points.Take(SamedisComptes).Sum(), siennes.Count, Math.Max(0, siennes.Count - SamedisComptes), siennes.Sum(e => SeriesGagnees(e, id)),
				siennes.Count(e => e.Finale?.Gagnant == id), points.Max());
		}).OrderByDescending(l => l.Points).ThenByDescending(l => l.Titres).ThenByDescending(l => l.Series).ToList();
		return [.. lignes.Select((l, i) => l with { Rang = i + 1 })];
	}

	/// <summary>
	/// Le tableau d'une Cup ; avant le départ, dès deux inscrites, l'ordre provisoire (non figé) : les équipes
	/// qui ont pigé dans l'ordre de leur pige, puis les autres dans l'ordre d'inscription.
	/// </summary>
	public BracketCup Tableau(EditionCup e)
	{
		var tours = e.Tours.Count > 0 || e.Equipes.Count < 2 ? e.Tours : Arbre(e.Equipes.OrderBy(id => e.Piges.GetValueOrDefault(id, int.MaxValue)));
		return new([.. e.Equipes.Select(id => EnCup(Equipe(id)))],
			[.. tours.Select(t => (IReadOnlyList<MatchBracket>)[.. t.Select(m => new MatchBracket(m.Tour, m.Idx, EnCup(m.A), EnCup(m.B), EnCup(m.Gagnant), m.A is null || m.B is null))])],
			EnCup(e.Finale?.Gagnant), e.Tours.Count > 0, false);
	}

	/// <summary>Les semaines passées dont un tableau est joué, la plus récente d'abord.</summary>
	IEnumerable<string> SemainesArchivees() => EditionsCups.Where(e => e.Terminee && e.Semaine != SemaineCourante).Select(e => e.Semaine).Distinct().OrderDescending();

	void RoutesPalmares(RouteGroupBuilder g)
	{
		g.MapGet("cups/{cup}/tableau", (HttpContext h, string cup, string? semaine) =>
		{
			var c = Cup(cup);
			var e = Edition(c.Cle, semaine ?? SemaineCourante);
			return new TableauCup(c.Cle, e.Semaine, c.Format, Tableau(e), Ici(h, $"cups/{c.Slug}/{e.Semaine}"));
		});
		g.MapGet("classement", (string? cup, int? saison, int? trimestre) =>
		{
			var c = Cup(cup ?? LesCups[0].Cle);
			saison ??= NumeroSaison;
			trimestre ??= TrimestreDe(Numero(SemaineCourante));
			return new ClassementCup(c.Cle, c.Nom, saison.Value, trimestre.Value, [.. Classement(c.Cle, saison.Value, trimestre).Select(l =>
				new LigneClassement(l.Rang, Resume(Equipe(l.Equipe)), l.Points, l.Samedis, l.Ecartes, l.Series, l.Titres, l.Meilleur))]);
		});
		g.MapGet("classement/annuel", (string? cup, int? saison) =>
		{
			var c = Cup(cup ?? LesCups[0].Cle);
			saison ??= NumeroSaison;
			return new ClassementAnnuel(c.Cle, c.Nom, saison.Value, [.. Classement(c.Cle, saison.Value, null).Select(l =>
				new LigneAnnuelle(l.Rang, Resume(Equipe(l.Equipe)), l.Points, l.Samedis, l.Series, l.Titres, l.Meilleur, 0))]);
		});
		g.MapGet("classement/joueurs", (string? cup, int? saison, int? trimestre) =>
		{
			var c = Cup(cup ?? LesCups[0].Cle);
			saison ??= NumeroSaison;
			trimestre ??= TrimestreDe(Numero(SemaineCourante));
			// Chaque joueur principal prend les points des samedis joués par son équipe.
			var jouees = Jouees(c.Cle, saison.Value, trimestre).ToList();
			var lignes = Equipes.SelectMany(e => Principaux(e).Select(p => (e, j: p.Id))).Select(x =>
			{
				var siennes = jouees.Where(e => e.Equipes.Contains(x.e.Id)).ToList();
				var m = Membre(x.j);
				return new LigneJoueurSaison(m.Id, siennes.Sum(e => PointsDuSamedi(e, x.e.Id)), siennes.Sum(e => SeriesGagnees(e, x.e.Id)), siennes.Count, m.NomUtilisateur, m.NomAffiche, "");
			}).Where(l => l.Played > 0).OrderByDescending(l => l.Points).ThenBy(l => l.Username).ToList();
			return new ClassementJoueurs(c.Cle, c.Nom, saison.Value, trimestre.Value, lignes);
		});
		g.MapGet("tournois-saison", (HttpContext h, string? cup) =>
		{
			var c = Cup(cup ?? LesCups[0].Cle);
			var n = Numero(SemaineCourante);
			// Le tournoi du trimestre : les quatre premières équipes du classement, la première contre la quatrième.
			var tetes = Classement(c.Cle, NumeroSaison, TrimestreDe(n)).Take(4).Select(l =>
			{
				var e = Equipe(l.Equipe);
				return new EquipeTournoi(e.Id, e.Nom, e.Tag, e.Slug, null, l.Rang, l.Points, false);
			}).ToList();
			// Double élimination : les gagnants, les perdants, puis la grande finale.
			var plein = tetes.Count == 4;
			MatchTournoi Vide(string b, int tour) => new(b, tour, 0, null, null, null, null, null, false);
			var tableau = new TableauTournoi(tetes,
				plein ? [[new("W", 1, 0, tetes[0], tetes[3], null, null, null, false), new("W", 1, 1, tetes[1], tetes[2], null, null, null, false)], [Vide("W", 2)]] : [],
				plein ? [[Vide("L", 1)], [Vide("L", 2)]] : [], plein ? Vide("F", 1) : null, [], null, plein ? 6 : 0, 0);
			return new TournoiSaisonCup(c.Cle, new TournoiSaison(NumeroSaison * 10 + TrimestreDe(n), NumeroSaison, TrimestreDe(n), "tournoi", tetes.Count, tableau),
				Ici(h, $"tournois-saison/{c.Slug}"));
		});
		g.MapGet("archives", () => SemainesArchivees().Select(s => new SemaineArchive(s, Libelle(s),
			[.. EditionsCups.Where(e => e.Semaine == s && e.Terminee).Select(e => new ChampionneArchive(e.Cup, Resume(Equipe(e.Finale!.Gagnant!.Value))))])).ToList());
		g.MapGet("archives/{semaine}", (string semaine) =>
		{
			if (!SemainesArchivees().Contains(semaine)) throw new Refus("introuvable", "Aucune archive pour cette semaine.", 404);
			return new DetailArchive(semaine, Libelle(semaine), [.. EditionsCups.Where(e => e.Semaine == semaine && e.Tours.Count > 0)
				.Select(e => new CupArchive(e.Cup, Cup(e.Cup).Nom, Tableau(e)))]);
		});
	}
}
