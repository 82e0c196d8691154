// Stand-in du serveur BRIBERIX : le Généa-LoL (/genea, /genea/{Nom}), les routes arbre/… de GeneaAsync.
// La toile est calculée des liens que chaque membre déclare : ses nœuds, ses liens (parfaits quand les deux
// disent la même chose), les brouillons, les étiquettes, le défi du jour, le partage, la fiche d'une
// personne et le chemin entre deux membres. Le coffre des notes ne reçoit que ce que l'application a chiffré.
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using garnevan.sydario.com.Services;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Routing;

namespace ServeurBriberix;

/// <summary>Le lien qu'un membre déclare vers un autre dans l'arbre.</summary>
public sealed class LienGenea
{
	public string Genre = "";
	public bool Brouillon, Afficher = true;
	public int? Met;
	public string PremierPas = "", Comment = "";
	public DateTimeOffset Le = DateTimeOffset.UtcNow;
}

public sealed partial class Compte
{
	public string ChoixArbre = "";
	public Dictionary<long, LienGenea> LiensArbre = [];
	/// <summary>Les personnes retirées de mon arbre : on ne les rajoute plus.</summary>
	public HashSet<long> RetiresArbre = [];
	public Dictionary<string, string> ConnusRiot = [], GenresRiot = [];
	public Dictionary<long, HashSet<string>> EtiquettesArbre = [];
	public int? DepuisArbre;
	public string PartageArbre = "prive", MurArbre = "";
	public bool LienProfilArbre;
	public Dictionary<string, JsonElement> DispositionsArbre = [];
	public CoffreArbre? CoffreArbre;
	public Dictionary<long, MemeCompte> MemesComptes = [];
	/// <summary>Les jours où ce membre a classé quelqu'un, et combien de fois.</summary>
	public Dictionary<DateOnly, int> ClassesParJour = [];
}

public sealed partial class Monde
{
	static readonly Dictionary<string, string> GenresArbre = new()
	{
		["ami"] = "Ami", ["famille"] = "Famille", ["duo"] = "Duo", ["coequipier"] = "Coéquipier", ["connaissance"] = "Connaissance", ["ennemi"] = "Ennemi", ["plusjamais"] = "Ne plus jamais jouer avec",
	};
	static readonly Dictionary<string, string> EtiquettesGenea = new() { ["souvent"] = "Joue souvent avec", ["conseil"] = "De bon conseil", ["drole"] = "Drôle", ["fiable"] = "Fiable" };
	static readonly Dictionary<string, string> PremiersPas = new() { ["moi"] = "Moi", ["lui"] = "L'autre", ["ensemble"] = "Les deux à la fois" };
	static readonly Dictionary<string, string> Comments = new() { ["partie"] = "En partie", ["discord"] = "Sur Discord", ["equipe"] = "Dans une équipe", ["ecole"] = "À l'école", ["famille"] = "En famille" };
	static readonly Dictionary<string, string> BranchesMur = new() { ["amis"] = "Mes amis", ["famille"] = "Ma famille", ["duos"] = "Mes duos" };
	public readonly List<(DateTimeOffset Le, long A, long B, string Action, string Genre)> JournalArbre = [];

	void SemerGenea()
	{
		var (admin, hibou, renard, loup, chouette, mesange) = (MembreNomme("sydario")!, MembreNomme("hibou_gris")!, MembreNomme("renard_roux")!, MembreNomme("loup_blanc")!, MembreNomme("chouette")!, MembreNomme("mesange")!);
		foreach (var c in new[] { admin, hibou, renard, loup, chouette }) c.ChoixArbre = "oui";
		(loup.PartageArbre, loup.DepuisArbre, hibou.DepuisArbre) = ("public", 2013, 2016);
		foreach (var (de, a, genre) in new[] { (hibou, renard, "duo"), (renard, hibou, "duo"), (hibou, loup, "ami"), (loup, chouette, "famille"), (chouette, loup, "ami"), (renard, mesange, "coequipier"), (admin, loup, "connaissance") })
		{
			de.LiensArbre[a.Id] = new LienGenea { Genre = genre, Le = DateTimeOffset.UtcNow.AddDays(-10) };
			JournalArbre.Add((DateTimeOffset.UtcNow.AddDays(-10), de.Id, a.Id, "lien", genre));
		}
		hibou.LiensArbre[renard.Id].Met = renard.LiensArbre[hibou.Id].Met = 2019;
	}

	bool Premium(Compte c) => OrganisationsDe(c).Any(o => o.ForfaitEntreprise);

	static string Noeud(long id) => "u" + id;

	/// <summary>Les liens que voit ce membre : publiés, sans les « plus jamais » ni les ennemis cachés des autres ; ses brouillons à lui.</summary>
	IEnumerable<(Compte De, Compte A, LienGenea L)> LiensVus(Compte? moi) =>
		from de in Membres from l in de.LiensArbre let a = Membre(l.Key)
		where l.Value.Genre != "plusjamais" && (de == moi || (!l.Value.Brouillon && (l.Value.Genre != "ennemi" || l.Value.Afficher)))
		select (de, a, l.Value);

	GrapheArbre Toile(Compte? moi, Func<long, bool>? garder = null)
	{
		var liens = LiensVus(moi).Where(x => (x.De.ChoixArbre == "oui" || x.De == moi) && (garder is null || (garder(x.De.Id) && garder(x.A.Id)))).ToList();
		var ids = liens.SelectMany(x => new[] { x.De.Id, x.A.Id }).Concat(Membres.Where(m => m.ChoixArbre == "oui" && (garder is null || garder(m.Id))).Select(m => m.Id))
			.Concat(moi is null || (garder is not null && !garder(moi.Id)) ? [] : [moi.Id]).Distinct().ToList();
		var noeuds = ids.Select(Membre).Select(c => c.ChoixArbre == "oui" || c == moi
			? new NoeudArbre(Noeud(c.Id), c.NomAffiche, "/" + c.NomUtilisateur, "", null, c.DepuisArbre, c == moi)
			: new NoeudArbre(Noeud(c.Id), "Anonyme", "", "", null, null, Anon: true)).ToList();
		var aretes = liens.GroupBy(x => (Math.Min(x.De.Id, x.A.Id), Math.Max(x.De.Id, x.A.Id))).Select(p =>
		{
			var premier = p.OrderBy(x => x.De != moi).First();
			var parfait = p.Count() == 2 && p.All(x => x.L.Genre == premier.L.Genre && !x.L.Brouillon);
			return new LienArbre(Noeud(premier.De.Id), Noeud(premier.A.Id), premier.L.Genre, 0, premier.L.Brouillon, parfait,
				PremiersPas.GetValueOrDefault(premier.L.PremierPas), null);
		}).ToList();
		return new GrapheArbre(MoiArbre(moi), GenresArbre, EtiquettesGenea, noeuds, aretes, Membres.Count, Membres.Count(m => m.ChoixArbre == "oui"));
	}

	MoiArbre MoiArbre(Compte? moi)
	{
		if (moi is null) return new MoiArbre(false, PremiersPas, Comments, new Dictionary<string, MetaLien>(), null, null, [], new Dictionary<string, string>(), "", false, false, [],
			new Dictionary<string, string>(), new Dictionary<string, IReadOnlyList<string>>());
		var meta = moi.LiensArbre.ToDictionary(l => Noeud(l.Key), l => new MetaLien(l.Value.Met, null, l.Value.PremierPas, l.Value.Comment,
			Membre(l.Key).LiensArbre.TryGetValue(moi.Id, out var r) && !r.Brouillon && r.Genre != "plusjamais"));
		var demandes = Membres.Where(m => m.ChoixArbre == "oui" && m.LiensArbre.TryGetValue(moi.Id, out var l) && !l.Brouillon && l.Genre is not ("plusjamais" or "ennemi")
			&& !moi.LiensArbre.ContainsKey(m.Id) && !moi.RetiresArbre.Contains(m.Id)).ToDictionary(m => Noeud(m.Id), m => m.LiensArbre[moi.Id].Genre);
		var inegaux = moi.LiensArbre.Where(l => Membre(l.Key).LiensArbre.TryGetValue(moi.Id, out var r) && r.Genre != l.Value.Genre).Select(l => Noeud(l.Key)).ToList();
		return new MoiArbre(moi.Admin == "complet", PremiersPas, Comments, meta, moi.DepuisArbre, JsonSerializer.SerializeToElement(moi.DispositionsArbre), inegaux, demandes,
			Noeud(moi.Id), moi.ChoixArbre == "oui", Premium(moi), [.. moi.LiensArbre.Where(l => l.Value.Brouillon).Select(l => Noeud(l.Key))],
			moi.LiensArbre.ToDictionary(l => Noeud(l.Key), l => l.Value.Genre), moi.EtiquettesArbre.ToDictionary(e => Noeud(e.Key), e => (IReadOnlyList<string>)[.. e.Value]));
	}

	JourArbre Jour(Compte c)
	{
		var aujourdhui = DateOnly.FromDateTime(DateTime.UtcNow);
		var serie = 0;
		while (c.ClassesParJour.ContainsKey(aujourdhui.AddDays(-serie))) serie++;
		return new JourArbre(c.ClassesParJour.GetValueOrDefault(aujourdhui), 3, serie, c.LiensArbre.Count + c.ConnusRiot.Count);
	}

	MonArbre MonArbre(Compte moi)
	{
		var classes = moi.LiensArbre.Where(l => l.Value.Genre != "plusjamais").Select(l => Membre(l.Key) is var c
			? new ClasseArbre(c.Id, c.RiotId, c.NomAffiche, c.NomUtilisateur, l.Value.Genre, l.Value.Brouillon, true, c.Carte.PostePrincipal is { } p ? [p] : [], c.Roles, [], l.Value.Met) : null!)
			.Concat(moi.ConnusRiot.Where(r => r.Value != "plusjamais").Select(r => new ClasseArbre(null, r.Key, r.Key, "", r.Value, false, false, [], [], [], null))).ToList();
		var noirs = moi.LiensArbre.Where(l => l.Value.Genre == "plusjamais").Select(l => Membre(l.Key) is var c ? new NoirArbre(c.Id, null, c.NomAffiche, c.NomUtilisateur, true) : null!)
			.Concat(moi.ConnusRiot.Where(r => r.Value == "plusjamais").Select(r => new NoirArbre(null, r.Key, r.Key, "", false))).ToList();
		var premium = Premium(moi);
		var equipiers = Equipes.Where(e => e.Membres.ContainsKey(moi.Id)).SelectMany(e => e.Membres.Keys).Where(id => id != moi.Id && !moi.LiensArbre.ContainsKey(id) && !moi.RetiresArbre.Contains(id)).Distinct();
		var mine = new MesArbre(moi.MurArbre, classes, moi.PartageArbre, noirs, moi.DepuisArbre, moi.DepuisArbre is not null, null, premium,
			premium ? [.. Membres.Where(m => m != moi).Select(m => new MembreArbre(m.Id, m.NomUtilisateur, m.NomAffiche, moi.LiensArbre.GetValueOrDefault(m.Id)?.Genre ?? "", 0))] : [],
			[], classes.Count, null, Jour(moi), moi.ChoixArbre,
			[.. moi.LiensArbre.Select(l => new LienMien(l.Key, Membre(l.Key).NomUtilisateur, Membre(l.Key).NomAffiche, l.Value.Genre, l.Value.Brouillon, 0))],
			[.. equipiers.Select(Membre).Select(c => new SuggestionArbre(c.Id, c.NomUtilisateur, c.NomAffiche, 0))]);
		return new MonArbre(moi.ChoixArbre, GenresArbre, EtiquettesGenea, new Dictionary<string, string> { ["staff"] = "Employé de Riot", ["pro"] = "Joueur pro" }, PremiersPas, Comments,
			BranchesMur.ToDictionary(b => b.Key, b => JsonSerializer.SerializeToElement(new[] { b.Value })), new Dictionary<string, string> { ["prive"] = "Privé", ["amis"] = "Entre amis", ["public"] = "Public" }, mine);
	}

	/// <summary>Pose (ou retire, genre vide) le lien de <paramref name="moi"/> vers un membre.</summary>
	void Lier(Compte moi, long id, string? genre, bool brouillon, bool afficher = true)
	{
		var lui = Membre(id);
		if (lui == moi) throw new Refus("soi_meme", "Tu es déjà au centre de ton arbre.", 400, "id");
		genre ??= "";
		if (genre.Length == 0)
		{
			if (moi.LiensArbre.Remove(id, out var ancien) && !ancien.Brouillon && ancien.Genre != "plusjamais") moi.RetiresArbre.Add(id);
			JournalArbre.Add((DateTimeOffset.UtcNow, moi.Id, id, "retrait", ""));
			return;
		}
		if (!GenresArbre.ContainsKey(genre)) throw new Refus("genre_invalide", "Ce genre de lien n'existe pas.", 400, "genre");
		if (moi.ChoixArbre != "oui") throw new Refus("hors_arbre", "Entre d'abord dans l'arbre pour relier quelqu'un.", 409);
		if (moi.RetiresArbre.Contains(id) && genre != "plusjamais") throw new Refus("retire", "Tu as retiré cette personne de ton arbre : on ne l'y remet pas.", 409);
		var l = moi.LiensArbre.TryGetValue(id, out var e) ? e : moi.LiensArbre[id] = new LienGenea();
		(l.Genre, l.Brouillon, l.Afficher, l.Le) = (genre, brouillon, afficher, DateTimeOffset.UtcNow);
		Classer(moi);
		JournalArbre.Add((DateTimeOffset.UtcNow, moi.Id, id, brouillon ? "brouillon" : "lien", genre));
	}

	static void Classer(Compte c)
	{
		var jour = DateOnly.FromDateTime(DateTime.UtcNow);
		c.ClassesParJour[jour] = c.ClassesParJour.GetValueOrDefault(jour) + 1;
	}

	/// <summary>Le plus court chemin dans la toile publique, de a vers b (les ids des membres), ou vide.</summary>
	List<long> Chemin(Compte? moi, long a, long b)
	{
		var voisins = LiensVus(moi).Where(x => !x.L.Brouillon).SelectMany(x => new[] { (x.De.Id, x.A.Id), (x.A.Id, x.De.Id) }).ToLookup(x => x.Item1, x => x.Item2);
		var avant = new Dictionary<long, long> { [a] = a };
		var file = new Queue<long>([a]);
		while (file.TryDequeue(out var id) && id != b)
			foreach (var v in voisins[id].Where(v => avant.TryAdd(v, id))) file.Enqueue(v);
		if (!avant.ContainsKey(b)) return [];
		var chemin = new List<long> { b };
		while (chemin[^1] != a) chemin.Add(avant[chemin[^1]]);
		chemin.Reverse();
		return chemin;
	}

	static string Statut(Compte a, Compte b) =>
		a.LiensArbre.GetValueOrDefault(b.Id) is { Brouillon: false } x && b.LiensArbre.GetValueOrDefault(a.Id) is { Brouillon: false } y ? (x.Genre == y.Genre ? "parfait" : "reciproque")
		: a.LiensArbre.ContainsKey(b.Id) || b.LiensArbre.ContainsKey(a.Id) ? "unsens" : "aucun";

	/// <summary>La toile autour de personnes : elles, leurs voisins directs et les chemins donnés.</summary>
	GrapheArbre Autour(Compte? moi, IEnumerable<long> centres, IEnumerable<long> chemin)
	{
		var garder = centres.Concat(chemin).ToHashSet();
		foreach (var x in LiensVus(moi).Where(x => !x.L.Brouillon).ToList())
			if (centres.Contains(x.De.Id) || centres.Contains(x.A.Id)) garder.UnionWith([x.De.Id, x.A.Id]);
		return Toile(moi, garder.Contains);
	}

	void RoutesGenea(RouteGroupBuilder g)
	{
		g.MapGet("arbre", (HttpContext h) => Toile(Qui(h)));
		g.MapGet("arbre/moi", (HttpContext h) => MonArbre(Qui(h)));
		g.MapPost("arbre/participer", (HttpContext h, JsonObject o) =>
		{
			var moi = Qui(h);
			moi.ChoixArbre = (string?)o["choix"] == "oui" ? "oui" : "non";
			return new { choix = moi.ChoixArbre };
		});
		g.MapPost("arbre/lien", (HttpContext h, JsonObject o) =>
		{
			var moi = Qui(h);
			Lier(moi, (long?)o["id"] ?? 0, (string?)o["genre"], false, (bool?)o["shown"] ?? true);
			return new { kind = moi.LiensArbre.GetValueOrDefault((long?)o["id"] ?? 0)?.Genre ?? "", day = Jour(moi) };
		});
		g.MapPost("arbre/repondre", (HttpContext h, JsonObject o) =>
		{
			var moi = Qui(h);
			Lier(moi, (long?)o["id"] ?? 0, (string?)o["genre"], false);
			return new { kind = (string?)o["genre"] ?? "" };
		});
		g.MapPost("arbre/brouillon", (HttpContext h, JsonObject o) =>
		{
			var moi = Qui(h);
			var elements = o["elements"]?.AsArray() ?? [];
			foreach (var e in elements) Lier(moi, (long?)e?["id"] ?? 0, (string?)e?["genre"], true, (bool?)e?["shown"] ?? true);
			return new { n = elements.Count, day = Jour(moi) };
		});
		g.MapPost("arbre/publier", (HttpContext h) =>
		{
			var brouillons = Qui(h).LiensArbre.Values.Where(l => l.Brouillon).ToList();
			brouillons.ForEach(l => l.Brouillon = false);
			return new { n = brouillons.Count };
		});
		g.MapPost("arbre/annuler", (HttpContext h) =>
		{
			var moi = Qui(h);
			var brouillons = moi.LiensArbre.Where(l => l.Value.Brouillon).Select(l => l.Key).ToList();
			brouillons.ForEach(id => moi.LiensArbre.Remove(id));
			return new { n = brouillons.Count };
		});
		g.MapPost("arbre/lot", (HttpContext h, JsonObject o) =>
		{
			var moi = Qui(h);
			if (!Premium(moi)) throw new Refus("forfait_requis", "Le choix en lot est compris dans le Forfait Parfait.", 402);
			var ids = o["ids"]?.AsArray().Select(x => (long?)x ?? 0).ToList() ?? [];
			foreach (var id in ids) Lier(moi, id, (string?)o["genre"], false);
			return new { n = ids.Count };
		});
		g.MapPost("arbre/etiquette", (HttpContext h, JsonObject o) =>
		{
			var moi = Qui(h);
			var id = Membre((long?)o["id"] ?? 0).Id;
			var etiquette = (string?)o["tag"] ?? "";
			if (!EtiquettesGenea.ContainsKey(etiquette)) throw new Refus("etiquette_invalide", "Étiquette inconnue.", 400, "tag");
			var mises = moi.EtiquettesArbre.TryGetValue(id, out var s) ? s : moi.EtiquettesArbre[id] = [];
			if ((bool?)o["mise"] ?? false) mises.Add(etiquette); else mises.Remove(etiquette);
			return new { tags = mises.ToList() };
		});
		g.MapPost("arbre/depuis", (HttpContext h, JsonObject o) =>
		{
			var moi = Qui(h);
			if (moi.DepuisArbre is not null) throw new Refus("deja_confirme", "Ton année de départ est déjà confirmée : elle ne change plus.", 409);
			var annee = (int?)o["since"] ?? 0;
			if (annee < 2009 || annee > DateTime.UtcNow.Year) throw new Refus("annee_invalide", "LoL existe depuis 2009.", 400, "since");
			moi.DepuisArbre = annee;
			return new { since = annee };
		});
		g.MapPost("arbre/connu-en", (HttpContext h, JsonObject o) =>
		{
			var moi = Qui(h);
			var l = moi.LiensArbre.GetValueOrDefault((long?)o["id"] ?? 0) ?? throw new Refus("sans_lien", "Relie d'abord cette personne.", 409);
			var texte = (string?)o["year"] ?? "";
			int? annee = int.TryParse(texte, out var a) ? a : null;
			if (texte.Length > 0 && (annee is null or < 2009 || annee > DateTime.UtcNow.Year)) throw new Refus("annee_invalide", "Une année depuis 2009.", 400, "year");
			l.Met = annee;
			return new { met = annee };
		});
		g.MapPost("arbre/rencontre", (HttpContext h, JsonObject o) =>
		{
			var moi = Qui(h);
			var id = (long?)o["id"] ?? 0;
			var l = moi.LiensArbre.GetValueOrDefault(id) ?? throw new Refus("sans_lien", "Relie d'abord cette personne.", 409);
			if (!Membre(id).LiensArbre.ContainsKey(moi.Id)) throw new Refus("pas_reciproque", "La rencontre se raconte à deux : le lien doit être réciproque.", 409);
			// Un champ vide laisse ce qui était dit.
			if ((string?)o["premierPas"] is { Length: > 0 } fm) l.PremierPas = PremiersPas.ContainsKey(fm) ? fm : throw new Refus("choix_invalide", "Choix inconnu.", 400, "premierPas");
			if ((string?)o["comment"] is { Length: > 0 } how) l.Comment = Comments.ContainsKey(how) ? how : throw new Refus("choix_invalide", "Choix inconnu.", 400, "comment");
			return new { ok = true };
		});
		g.MapPost("arbre/connu", (HttpContext h, JsonObject o) =>
		{
			var moi = Qui(h);
			var riot = ((string?)o["riotId"] ?? "").Trim();
			var genre = (string?)o["genre"] ?? "";
			if (!Regex.IsMatch(riot, @"^[^#]{3,16}#[^#]{2,5}$")) throw new Refus("riot_id_invalide", "Ce Riot ID est incomplet (il faut Nom#TAG).", 400, "riotId");
			if (Membres.FirstOrDefault(m => string.Equals(m.RiotId, riot, StringComparison.OrdinalIgnoreCase)) is { } membre && membre != moi)
				Lier(moi, membre.Id, genre, false);
			else if (genre.Length == 0) moi.ConnusRiot.Remove(riot);
			else if (!GenresArbre.ContainsKey(genre)) throw new Refus("genre_invalide", "Ce genre de lien n'existe pas.", 400, "genre");
			else { moi.ConnusRiot[riot] = genre; Classer(moi); }
			return new { kind = genre, day = Jour(moi) };
		});
		g.MapPost("arbre/riot", (HttpContext h, JsonObject o) =>
		{
			var moi = Qui(h);
			if (!Premium(moi)) throw new Refus("forfait_requis", "Compris dans le Forfait Parfait.", 402);
			var riot = ((string?)o["riotId"] ?? "").Trim();
			var genre = (string?)o["genre"] ?? "";
			if (genre.Length == 0) moi.GenresRiot.Remove(riot); else moi.GenresRiot[riot] = genre;
			return new { kind = genre };
		});
		g.MapPost("arbre/mur", (HttpContext h, JsonObject o) =>
		{
			var moi = Qui(h);
			moi.MurArbre = string.Join(",", o["branches"]?.AsArray().Select(x => (string?)x ?? "").Where(BranchesMur.ContainsKey).Distinct() ?? []);
			return new { wall = moi.MurArbre };
		});
		g.MapPost("arbre/partage", (HttpContext h, JsonObject o) =>
		{
			var moi = Qui(h);
			var mode = (string?)o["mode"];
			if (mode is not ("prive" or "amis" or "public")) throw new Refus("choix_invalide", "Mode de partage inconnu.", 400, "mode");
			if (mode != "prive" && !Premium(moi)) throw new Refus("forfait_requis", "Partager est compris dans le Forfait Parfait.", 402, "mode");
			moi.PartageArbre = mode;
			return new { mode };
		});
		g.MapPost("arbre/lien-profil", (HttpContext h) =>
		{
			var moi = Qui(h);
			var ajoute = !moi.LienProfilArbre;
			moi.LienProfilArbre = true;
			return new { added = ajoute, url = $"/genea/{moi.NomUtilisateur}" };
		});
		g.MapPost("arbre/disposition", (HttpContext h, JsonObject o) =>
		{
			var moi = Qui(h);
			var cle = (string?)o["key"] ?? "";
			if (cle.Length is 0 or > 80) throw new Refus("cle_invalide", "Disposition sans nom.", 400, "key");
			moi.DispositionsArbre[cle] = JsonSerializer.SerializeToElement(o["data"]);
			return new { ok = true };
		});
		g.MapGet("arbre/personne/{id:long}", (HttpContext h, long id) =>
		{
			var moi = Qui(h);
			var lui = Membre(id);
			if (lui.ChoixArbre != "oui" && lui != moi) throw new Refus("anonyme", "Ce membre ne participe pas à l'arbre.", 403);
			var chemin = Chemin(moi, moi.Id, lui.Id);
			var mien = moi.LiensArbre.GetValueOrDefault(lui.Id);
			return new
			{
				target = new { id = Noeud(lui.Id), name = lui.NomAffiche, since = lui.DepuisArbre },
				path = chemin.Select(Membre).Select(c => new { id = Noeud(c.Id), name = c.ChoixArbre == "oui" || c == moi ? c.NomAffiche : "Anonyme" }),
				ego = Autour(moi, [lui.Id], chemin),
				link = new { status = Statut(moi, lui), mine = mien?.Genre ?? "", met = mien?.Met, how = Comments.GetValueOrDefault(mien?.Comment ?? "") ?? "", first = PremiersPas.GetValueOrDefault(mien?.PremierPas ?? "") ?? "" },
				together = new { count = 0, met = mien?.Met },
			};
		});
		g.MapPost("arbre/interconnecter", (HttpContext h, JsonObject o) =>
		{
			var moi = Qui(h);
			var ids = o["ids"]?.AsArray().Select(x => long.TryParse(((string?)x ?? "").TrimStart('u'), out var i) ? i : 0).Distinct().Select(Membre).ToList() ?? [];
			if (ids.Count < 2) throw new Refus("trop_peu", "Choisis au moins deux membres.", 400, "ids");
			var paires = ids.SelectMany((a, i) => ids.Skip(i + 1).Select(b => (a, b))).ToList();
			var chemins = paires.Select(p => Chemin(moi, p.a.Id, p.b.Id)).ToList();
			var toile = Autour(moi, ids.Select(c => c.Id), chemins.SelectMany(c => c));
			return new
			{
				roots = ids.Select(c => Noeud(c.Id)),
				me = toile.Me, kinds = toile.Kinds, nodes = toile.Nodes, edges = toile.Edges,
				pairs = paires.Select((p, i) => new { a = p.a.NomAffiche, b = p.b.NomAffiche, status = Statut(p.a, p.b), path = chemins[i].Select(id => Membre(id).NomAffiche), count = 0 }),
			};
		});
		g.MapGet("arbre/partage/{nom}", (HttpContext h, string nom) =>
		{
			var moi = Qui(h);
			var lui = MembreNomme(nom) ?? throw new Refus("introuvable", $"Aucun membre ne s'appelle « {nom} ».", 404);
			var permis = lui == moi || lui.PartageArbre == "public" || (lui.PartageArbre == "amis" && (lui.LiensArbre.ContainsKey(moi.Id) || moi.LiensArbre.ContainsKey(lui.Id)));
			if (!permis || lui.ChoixArbre != "oui") throw new Refus("prive", "Ce Généa-LoL n'est pas partagé avec toi.", 403);
			var complet = Premium(moi);
			return new { acces = new { full = complet }, ego = complet ? Toile(lui) : Autour(lui, [lui.Id], []) };
		});
		g.MapGet("arbre/historique/{id:long}", (HttpContext h, long id) =>
		{
			Administrateur(h);
			return JournalArbre.Where(j => j.A == id || j.B == id).OrderByDescending(j => j.Le)
				.Select(j => new { at = j.Le.ToUnixTimeMilliseconds(), a = Membre(j.A).NomAffiche, b = Membre(j.B).NomAffiche, action = j.Action, kind = GenresArbre.GetValueOrDefault(j.Genre) ?? "" }).ToList();
		});
		g.MapGet("arbre/meme-compte/{id:long}", (HttpContext h, long id) => Qui(h).MemesComptes.GetValueOrDefault(id) ?? new MemeCompte([], []));
		g.MapPost("arbre/meme-compte", (HttpContext h, JsonObject o) =>
		{
			var moi = Qui(h);
			var id = Membre((long?)o["id"] ?? 0).Id;
			var membres = o["membres"]?.AsArray().Select(x => (long?)x ?? 0).Where(x => x != id && Membres.Any(m => m.Id == x)).Distinct().ToList() ?? [];
			var riots = o["riots"]?.AsArray().Select(x => ((string?)x ?? "").Trim()).Where(x => x.Length > 0).Distinct().ToList() ?? [];
			return moi.MemesComptes[id] = new MemeCompte(membres, riots);
		});
		g.MapGet("arbre/coffre", (HttpContext h) => Qui(h).CoffreArbre ?? new CoffreArbre("", "", new Dictionary<string, string>()));
		g.MapPost("arbre/coffre", (HttpContext h, JsonObject o) =>
		{
			var moi = Qui(h);
			if (moi.CoffreArbre is not null) throw new Refus("coffre_existe", "Ton coffre existe déjà : ouvre-le avec ta phrase.", 409);
			if (string.IsNullOrEmpty((string?)o["salt"]) || string.IsNullOrEmpty((string?)o["check"])) throw new Refus("coffre_invalide", "Le coffre envoyé est incomplet.", 400);
			moi.CoffreArbre = new CoffreArbre((string)o["salt"]!, (string)o["check"]!, new Dictionary<string, string>());
			return new { ok = true };
		});
		g.MapPost("arbre/coffre/effacer", (HttpContext h) =>
		{
			Qui(h).CoffreArbre = null;
			return new { ok = true };
		});
		g.MapPost("arbre/note", (HttpContext h, JsonObject o) =>
		{
			var moi = Qui(h);
			var coffre = moi.CoffreArbre ?? throw new Refus("sans_coffre", "Crée d'abord ton coffre.", 409);
			var notes = new Dictionary<string, string>(coffre.Notes);
			var cible = (string?)o["cible"] ?? "";
			if ((string?)o["chiffre"] is { Length: > 0 } chiffre) notes[cible] = chiffre; else notes.Remove(cible);
			moi.CoffreArbre = coffre with { Notes = notes };
			return new { ok = true };
		});
	}
}
