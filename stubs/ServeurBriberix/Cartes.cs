// Stand-in du serveur BRIBERIX : le jeu de cartes. Le catalogue (des champions, des objets, des sorts), le
// deck d'un joueur (ses champions joués en Cup et dans les parties envoyées du client ; sans partie, un deck
// tiré au hasard, toujours le même pour lui), les parties rapides notées et le bilan contre un adversaire.
// Le moteur de la partie est côté application (wwwroot/js/partie-cartes.js) : ce serveur ne fait que garder
// le résultat. Rien à gagner : ni argent ni jetons.
using System.Text.Json.Nodes;
using garnevan.sydario.com.Services.Api;
using garnevan.sydario.com.Services.Api.Simulation;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Routing;

namespace ServeurBriberix;

/// <summary>Une partie rapide notée : qui l'a jouée, contre qui, gagnée ou non, en combien de tours.</summary>
public sealed record PartieCartes(long Joueur, string Adversaire, bool Gagne, int Tours, DateTimeOffset Le);

public sealed partial class Monde
{
	public readonly List<PartieCartes> PartiesCartes = [];
	const int TailleDeck = 20;

	static readonly (string Nom, string Texte, int Atk, int Pv, string? Mot)[] Objets =
	[
		("Épée longue", "+2 d'attaque.", 2, 0, null), ("Bouclier de Doran", "+3 PV et un bouclier.", 0, 3, "bouclier"),
		("Lame du roi déchu", "+3 d'attaque, +1 PV.", 3, 1, null), ("Cape d'ombre", "+1 d'attaque, furtif.", 1, 0, "furtif"),
	];
	static readonly (string Nom, string Texte, int Atk)[] Sorts = [("Embrasement", "2 dégâts.", 2), ("Châtiment", "3 dégâts.", 3), ("Flash de foudre", "1 dégât.", 1)];

	/// <summary>Le catalogue : un champion par nom, puis les objets et les sorts ; les chiffres suivent le nom.</summary>
	static readonly List<JsonObject> Catalogue = BatirCatalogue();

	static List<JsonObject> BatirCatalogue()
	{
		var cartes = SimChampions.Liste.Select((c, i) =>
		{
			var cout = 1 + c.Length % 6;
			return new JsonObject
			{
				["id"] = i + 1, ["nom"] = c, ["type"] = "champion", ["cout"] = cout, ["atk"] = Math.Max(1, cout - 1 + i % 3), ["pv"] = cout + 1 + i % 2,
				["rarete"] = cout >= 5 ? "epique" : cout >= 3 ? "rare" : "commune", ["texte"] = "", ["mots_cles"] = new JsonArray(), ["image"] = "",
			};
		}).ToList();
		cartes.AddRange(Objets.Select((o, i) => new JsonObject
		{
			["id"] = 1001 + i, ["nom"] = o.Nom, ["type"] = "objet", ["cout"] = 1 + o.Atk + o.Pv / 2, ["atk"] = o.Atk, ["pv"] = o.Pv, ["rarete"] = "commune",
			["texte"] = o.Texte, ["mots_cles"] = o.Mot is null ? new JsonArray() : new JsonArray(o.Mot), ["image"] = "",
		}));
		cartes.AddRange(Sorts.Select((s, i) => new JsonObject
		{
			["id"] = 2001 + i, ["nom"] = s.Nom, ["type"] = "sort", ["cout"] = s.Atk, ["atk"] = s.Atk, ["pv"] = 0, ["rarete"] = "commune",
			["texte"] = s.Texte, ["mots_cles"] = new JsonArray(), ["image"] = "",
		}));
		return cartes;
	}

	static long CarteDuChampion(string champion) => Array.IndexOf(SimChampions.Liste, champion) + 1;

	/// <summary>Les champions joués par un membre : ses sélections de Cup, puis les parties envoyées du client.</summary>
	IEnumerable<string> ChampionsJoues(Compte c) =>
		Selections.SelectMany(s => s.Picks.Values.SelectMany(p => p)).Where(p => p.Joueur == c.Id).Select(p => p.Champion)
			.Concat(PartiesClient.SelectMany(p => p.Joueurs.OfType<JsonObject>()).Where(j => c.RiotId is not null && (string?)j["riotId"] == c.RiotId)
				.Select(j => j["champion"]?.GetValueKind() == System.Text.Json.JsonValueKind.String ? (string)j["champion"]! : SimChampions.Liste.ElementAtOrDefault((int?)j["champion"] ?? -1) ?? ""))
			.Where(SimChampions.Liste.Contains);

	DeckCartes DeckDe(string nom)
	{
		var c = MembreNomme(nom);
		var champions = c is null ? [] : ChampionsJoues(c).GroupBy(x => x).OrderByDescending(g => g.Count()).Take(6).Select(g => new ChampionDeck(g.Key, CarteDuChampion(g.Key), g.Count())).ToList();
		// Le hasard est semé par le nom : le deck d'un joueur sans partie est toujours le même.
		var r = new Random(nom.ToLowerInvariant().Aggregate(17, (a, ch) => a * 31 + ch));
		var deck = champions.SelectMany(ch => new[] { ch.Carte, ch.Carte }).ToList();
		while (deck.Count < TailleDeck - 6) deck.Add(1 + r.Next(SimChampions.Liste.Length));
		deck.AddRange(Enumerable.Range(0, 4).Select(_ => 1001L + r.Next(Objets.Length)));
		deck.AddRange(Enumerable.Range(0, 2).Select(_ => 2001L + r.Next(Sorts.Length)));
		return new DeckCartes(c is null ? new JoueurResume(0, nom, nom, null, null, null, false) : Resume(c), deck, champions.Count > 0 ? "champions" : "hasard", champions);
	}

	BilanCartes BilanDe(Compte moi, string adversaire)
	{
		var miennes = PartiesCartes.Where(p => p.Joueur == moi.Id).ToList();
		var contre = miennes.Where(p => string.Equals(p.Adversaire, adversaire, StringComparison.OrdinalIgnoreCase)).ToList();
		return new BilanCartes(miennes.Count, miennes.Count(p => p.Gagne), new BilanContre(contre.Count, contre.Count(p => p.Gagne)));
	}

	void RoutesCartes(RouteGroupBuilder g)
	{
		g.MapGet("cartes/catalogue", (HttpContext h) => { Qui(h); return new JsonObject { ["cartes"] = new JsonArray([.. Catalogue.Select(c => c.DeepClone())]) }; });
		g.MapGet("moi/deck-cartes", (HttpContext h) => DeckDe(Qui(h).NomUtilisateur));
		g.MapGet("joueurs/{nom}/deck-cartes", (HttpContext h, string nom) => { Qui(h); return DeckDe(nom); });
		g.MapPost("cartes/parties-rapides", (HttpContext h, JsonObject o) =>
		{
			var moi = Qui(h);
			var adversaire = ((string?)o["adversaire"] ?? "").Trim();
			if (adversaire.Length == 0) throw new Refus("adversaire_requis", "Contre qui as-tu joué ?", 422, "adversaire");
			PartiesCartes.Add(new PartieCartes(moi.Id, adversaire, (bool?)o["gagne"] == true, Math.Max(0, (int?)o["tours"] ?? 0), Maintenant));
			return BilanDe(moi, adversaire);
		});
		g.MapGet("joueurs/{nom}/cartes-bilan", (HttpContext h, string nom) => BilanDe(Qui(h), nom));
	}
}
