// Stand-in du serveur BRIBERIX : ce que le serveur sait d'un joueur par ses parties. Les partenaires (avec qui et
// contre qui il joue : matchs de Cup et parties personnalisées envoyées du client), les indices de boost pour
// l'administration, le compte du client LoL (est-ce le mien ?), l'envoi des parties personnalisées (une partie
// d'un match de Cup en cours y inscrit le résultat) et l'analyse du combat d'un match.
using System.Text.Json.Nodes;
using garnevan.sydario.com.Services.Api;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Routing;

namespace ServeurBriberix;

public sealed partial class Monde
{
	/// <summary>Un lien vu dans une partie : l'autre joueur, s'il a joué avec (sinon contre), s'il a gagné, quand.</summary>
	sealed record Croisement(string Partie, string RiotId, Compte? Autre, bool Avec, bool Victoire, DateTimeOffset Le, bool Detaillee);

	/// <summary>Les joueurs croisés par un membre : ses matchs de Cup joués, puis ses parties envoyées du client.</summary>
	IEnumerable<Croisement> Croisements(Compte c)
	{
		foreach (var e in Equipes.Where(e => e.Membres.ContainsKey(c.Id)))
			foreach (var (edition, m) in EditionsCups.SelectMany(ed => ed.Tours.SelectMany(t => t).Where(m => (m.A == e.Id || m.B == e.Id) && m.B is not null && m.A is not null && m.Gagnant is not null).Select(m => (ed, m))))
			{
				var face = Equipe(m.A == e.Id ? m.B!.Value : m.A!.Value);
				var partie = $"{edition.Cup}:{edition.Semaine}:{m.Tour}:{m.Idx}";
				foreach (var id in e.Membres.Keys.Where(id => id != c.Id)) yield return new(partie, Membre(id).RiotId ?? Membre(id).NomUtilisateur, Membre(id), true, m.Gagnant == e.Id, edition.Depart ?? Samedi(edition.Semaine), false);
				foreach (var id in face.Membres.Keys) yield return new(partie, Membre(id).RiotId ?? Membre(id).NomUtilisateur, Membre(id), false, m.Gagnant == e.Id, edition.Depart ?? Samedi(edition.Semaine), false);
			}
		foreach (var p in PartiesClient)
		{
			var joueurs = p.Joueurs.OfType<JsonObject>().ToList();
			if (c.RiotId is null || joueurs.FirstOrDefault(j => string.Equals((string?)j["riotId"], c.RiotId, StringComparison.OrdinalIgnoreCase)) is not { } moi) continue;
			foreach (var j in joueurs.Where(j => j != moi))
				yield return new(p.Id.ToString(), (string?)j["riotId"] ?? "?", MembreNomme((string?)j["riotId"] ?? ""), (int?)j["equipe"] == (int?)moi["equipe"], (bool?)moi["victoire"] == true, p.Date, true);
		}
	}

	Partenaires PartenairesDe(string nom)
	{
		if (MembreNomme(nom) is not { } c) return new Partenaires(0, 0, [], [], 0, "Aucune partie de ce joueur n'est lue sur le site.");
		var croises = Croisements(c).ToList();
		List<LienPartenaire> Liens(bool avec) => [.. croises.Where(x => x.Avec == avec).GroupBy(x => x.RiotId).Select(g => new LienPartenaire(
			g.First().Autre is { } a ? Resume(a) : null!, g.Key, g.First().Autre is not null, g.Count(), g.Count(x => x.Victoire), g.Max(x => x.Le)))
			.OrderByDescending(l => l.Parties).ThenBy(l => l.RiotId).Take(10)];
		var parties = croises.Select(x => (x.Partie, x.Detaillee)).Distinct().ToList();
		return new Partenaires(parties.Count, parties.Count(p => p.Detaillee), Liens(true), Liens(false),
			croises.Where(x => x.Autre is null).Select(x => x.RiotId).Distinct().Count(), "Compté des matchs de Cup joués et des parties personnalisées envoyées par l'application.");
	}

	IndicesBoost IndicesDe(string nom)
	{
		var c = MembreNomme(nom) ?? throw new Refus("introuvable", "Ce joueur n'est pas sur le site.", 404);
		var indices = new List<IndiceBoost>();
		// Joue souvent avec des joueurs d'au moins trois paliers au-dessus de lui.
		foreach (var g in Croisements(c).Where(x => x.Avec && x.Autre is not null && Palier(x.Autre) >= Palier(c) + 3).GroupBy(x => x.RiotId).Where(g => g.Count() >= 2))
			indices.Add(new IndiceBoost("partenaire_haut", 20, $"Joue souvent ({g.Count()} parties) avec un joueur bien plus haut classé", g.Key));
		// Son ordinateur sert aussi à un autre compte.
		foreach (var autre in Membres.Where(m => m != c && m.Empreintes.Overlaps(c.Empreintes)))
			indices.Add(new IndiceBoost("appareil_partage", 40, "Son ordinateur sert aussi à un autre compte", autre.RiotId ?? autre.NomUtilisateur));
		var score = Math.Min(100, indices.Sum(i => i.Poids));
		return new IndicesBoost(100 * Palier(c), PartiesClient.Count(p => p.Joueurs.OfType<JsonObject>().Any(j => (string?)j["riotId"] == c.RiotId)), score,
			score >= 60 ? "fort" : score >= 30 ? "moyen" : "faible", indices, null);
	}

	/// <summary>Rattache une partie envoyée au match de Cup en cours de l'une des équipes : la majorité de ses joueurs y sont, le résultat s'inscrit.</summary>
	void Rattacher(PartieClient p)
	{
		var joueurs = p.Joueurs.OfType<JsonObject>().ToList();
		foreach (var edition in EditionsCups.Where(e => e.Semaine == SemaineCourante && e.Depart is not null && !e.Terminee).ToList())
			foreach (var m in edition.Tours.SelectMany(t => t).Where(m => m.Gagnant is null && m.EnJeuDepuis is not null && m.A is not null && m.B is not null).ToList())
				foreach (var equipe in new[] { m.A!.Value, m.B!.Value })
				{
					var siens = joueurs.Where(j => Equipe(equipe).Membres.Keys.Any(id => Membre(id).RiotId is { } r && string.Equals(r, (string?)j["riotId"], StringComparison.OrdinalIgnoreCase))).ToList();
					if (siens.Count < 3) continue;
					PartiesDesMatchs[(edition.Cup, edition.Semaine, m.Tour, m.Idx)] = p.Id;
					InscrireResultat(edition, m, (bool?)siens[0]["victoire"] == true ? equipe : (equipe == m.A ? m.B!.Value : m.A!.Value));
					return;
				}
	}

	static JsonObject Analyse(PartieClient p, Func<string, string> nom)
	{
		var notes = p.Joueurs.OfType<JsonObject>().Select(j =>
		{
			int k = (int?)j["k"] ?? 0, d = (int?)j["d"] ?? 0, a = (int?)j["a"] ?? 0;
			var note = Math.Round((k * 3 + a * 1.5) / Math.Max(1, d) + ((int?)j["sbires"] ?? 0) / 60.0 + ((bool?)j["victoire"] == true ? 2 : 0), 1);
			return (j, k, d, a, note);
		}).OrderByDescending(x => x.note).ToList();
		return new JsonObject
		{
			["fictif"] = p.Fictive, ["duree"] = p.DureeSec,
			["joueurs"] = new JsonArray([.. notes.Select((x, i) => (JsonNode)new JsonObject
			{
				["place"] = i + 1, ["nom"] = nom((string?)x.j["riotId"] ?? "?"), ["champion"] = x.j["champion"]?.ToString(), ["k"] = x.k, ["d"] = x.d, ["a"] = x.a,
				["note"] = x.note, ["lettre"] = i < 2 ? "S" : i < 5 ? "A" : i < 8 ? "B" : "C",
				["verdict"] = i == 0 ? "Le meilleur de la partie" : i < 5 ? "Solide" : i < 8 ? "Discret" : "À revoir",
			})]),
		};
	}

	void RoutesJoueurs(RouteGroupBuilder g)
	{
		g.MapGet("joueurs/{nom}/partenaires", (HttpContext h, string nom) => { Qui(h); return PartenairesDe(nom); });
		g.MapGet("joueurs/{nom}/boost", (HttpContext h, string nom) => { Administrateur(h); return IndicesDe(nom); });
		g.MapGet("moi/client-riot", (HttpContext h, string riotId) =>
		{
			var moi = Qui(h);
			if (string.Equals(moi.RiotId, riotId, StringComparison.OrdinalIgnoreCase)) return new ClientRiot(true, new CompteClientLie(moi.Id, moi.NomAffiche), null);
			return Membres.FirstOrDefault(m => string.Equals(m.RiotId, riotId, StringComparison.OrdinalIgnoreCase)) is { } autre
				? new ClientRiot(false, new CompteClientLie(autre.Id, autre.NomAffiche), $"Le client LoL est sur {riotId}, le compte de {autre.NomAffiche} sur le site.")
				: new ClientRiot(false, null, $"Le client LoL est sur {riotId}, qui n'est lié à aucun compte du site.");
		});
		g.MapPost("moi/parties-client", (HttpContext h, JsonObject lot) =>
		{
			var moi = Qui(h);
			if (!string.Equals(moi.RiotId, (string?)lot["riotId"], StringComparison.OrdinalIgnoreCase))
				throw new Refus("riot_pas_a_toi", "Ce compte League of Legends n'est pas le tien.", 403, "riotId");
			int recues = 0, ignorees = 0, deja = 0;
			foreach (var partie in (lot["parties"]?.AsArray() ?? []).OfType<JsonObject>())
			{
				var joueurs = partie["joueurs"] as JsonArray;
				// Une partie personnalisée où le compte a joué, et rien d'autre.
				if ((long?)partie["id"] is not { } id || (int?)partie["file"] != 0 || joueurs is null
					|| !joueurs.OfType<JsonObject>().Any(j => string.Equals((string?)j["riotId"], moi.RiotId, StringComparison.OrdinalIgnoreCase))) { ignorees++; continue; }
				if (PartiesClient.Any(p => p.Id == id)) { deja++; continue; }
				var p = new PartieClient(id, moi.Id, DateTimeOffset.TryParse((string?)partie["date"], out var d) ? d : Maintenant, (int?)partie["dureeSec"] ?? 0, (JsonArray)joueurs.DeepClone());
				PartiesClient.Add(p);
				Rattacher(p);
				recues++;
			}
			return new EnvoiPartiesClient(recues, ignorees, deja);
		});
		g.MapGet("evenement/matchs/{cup}/{tour:int}/{idx:int}/analyse", (HttpContext h, string cup, int tour, int idx) =>
		{
			Qui(h);
			var c = Cup(cup);
			if (!PartiesDesMatchs.TryGetValue((c.Cle, SemaineCourante, tour, idx), out var id)) throw new Refus("sans_statistiques", "Ce match n'a pas encore ses statistiques.", 404);
			return Analyse(PartiesClient.First(p => p.Id == id), r => MembreNomme(r)?.NomAffiche ?? r);
		});
	}
}
