// Stand-in du serveur BRIBERIX : le guet de l'administration (/guet, les alertes de /admin et du menu). Chaque requête
// passe par un filtre qui note ce que le serveur voit : connexions et refus (adresse, empreinte du poste), copies de
// l'application (X-App-Hash), ouvertures, dernière visite ; et qui refuse la connexion d'un poste ou d'une adresse
// bloqués. Les alertes (comptes multiples, ordinateurs et adresses partagés, sondages, copies inconnues, blocages) se
// calculent de ces relevés. Le journal des clics de l'application (POST journal) arrive au fil du guet.
using System.Text.Json.Nodes;
using garnevan.sydario.com.Services.Api;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Routing;

namespace ServeurBriberix;

/// <summary>Ce que le guet a vu : une connexion, un refus, un blocage, un lot de clics…</summary>
public sealed record EvenementSecurite(long Id, DateTimeOffset Le, string Sorte, string Ip, long? Compte, string? Empreinte, string? Detail);

/// <summary>Un blocage : une adresse IP ou un ordinateur (empreinte), jusqu'à une date ou pour toujours.</summary>
public sealed record Blocage(long Id, string Sorte, string Valeur, string Raison, DateTimeOffset Le, DateTimeOffset? JusquA);

public sealed partial class Monde
{
	public readonly List<EvenementSecurite> EvenementsSecurite = [];
	public readonly List<Blocage> Blocages = [];
	/// <summary>Les alertes marquées « c'est correct » : (sorte, valeur).</summary>
	public readonly HashSet<(string Sorte, string Valeur)> AlertesCorrectes = [];
	/// <summary>Les empreintes des copies officielles de l'application ; vide : aucune vérification.</summary>
	public List<string> HashesOfficiels = [];
	/// <summary>Les copies de l'application vues (X-App-Hash) : version et dernière fois.</summary>
	public readonly Dictionary<string, (string Version, DateTimeOffset Vu)> HashesVus = [];
	/// <summary>Les clics reçus du journal de l'application : compte, quoi, où, vers.</summary>
	public readonly List<(long Compte, DateTimeOffset Le, EvenementJournal Clic)> Clics = [];

	EvenementSecurite Noter(string sorte, string ip, long? compte, string? empreinte = null, string? detail = null, DateTimeOffset? le = null)
	{
		var e = new EvenementSecurite(NouvelId(), le ?? DateTimeOffset.UtcNow, sorte, ip, compte, empreinte, detail);
		EvenementsSecurite.Add(e);
		return e;
	}

	Blocage? Bloque(string sorte, string? valeur) => valeur is null ? null
		: Blocages.FirstOrDefault(b => b.Sorte == sorte && b.Valeur == valeur && (b.JusquA is null || b.JusquA > DateTimeOffset.UtcNow));

	void RoutesSecurite(RouteGroupBuilder g)
	{
		// Ce que le serveur voit de chaque requête (le filtre vaut pour toutes les routes du groupe).
		g.AddEndpointFilter(async (ctx, suite) =>
		{
			var h = ctx.HttpContext;
			var route = h.Request.Path.Value!.Length > Serveur.Prefixe.Length ? h.Request.Path.Value[(Serveur.Prefixe.Length + 1)..] : "";
			var ip = h.Connection.RemoteIpAddress?.ToString() ?? "?";
			var demande = ctx.Arguments.OfType<DemandeConnexion>().FirstOrDefault();
			var empreinte = demande?.Appareil.Empreinte ?? ctx.Arguments.OfType<DemandeInscription>().FirstOrDefault()?.Appareil.Empreinte;
			var entete = h.Request.Headers.Authorization.ToString();
			long? compte = entete.StartsWith("Bearer ") && Sessions.TryGetValue(entete[7..], out var s) ? s.Compte : null;
			if (compte is { } id && Membres.FirstOrDefault(m => m.Id == id) is { } qui) qui.DerniereVisite = DateTimeOffset.UtcNow;
			if (h.Request.Headers["X-App-Hash"].ToString() is { Length: > 0 } hash) HashesVus[hash] = (h.Request.Headers["X-App-Version"].ToString(), DateTimeOffset.UtcNow);
			if (route is "auth/connexion" or "auth/inscription" && (Bloque("ip", ip) ?? Bloque("ordinateur", empreinte)) is { } b)
			{
				Noter("refus", ip, null, empreinte, $"bloqué : {b.Raison}");
				throw new Refus("bloque", "Cet ordinateur ou cette adresse est bloqué. Pour contester : support@sydario.com.", 403);
			}
			if (route is "app/installation" or "app/ping" && ctx.Arguments.OfType<JsonObject>().FirstOrDefault()?["installation"] is { } inst)
			{
				if (route == "app/installation") Ouvertures++;
				var avant = InstallationsVues.GetValueOrDefault((string)inst!);
				InstallationsVues[(string)inst!] = (avant.Premiere == default ? DateTimeOffset.UtcNow : avant.Premiere, compte ?? avant.Compte, h.Request.Headers["X-App-Hash"].ToString());
			}
			try
			{
				var r = await suite(ctx);
				if (r is ReponseConnexion { Jeton.Length: > 0 } ouverte)
					Noter("connexion", ip, ouverte.Utilisateur.Id, empreinte);
				return r;
			}
			catch (Refus e) when (route.StartsWith("auth/connexion"))
			{
				Noter("refus", ip, null, empreinte, $"{demande?.Courriel} : {e.Code}");
				throw;
			}
		});

		g.MapGet("admin/securite/alertes", (HttpContext h, int? heures) => { Administrateur(h); return Alertes(heures ?? 24); });
		g.MapGet("admin/securite/evenements", (HttpContext h, long? apres, int? limite) =>
		{
			Administrateur(h);
			return new JsonObject
			{
				["elements"] = new JsonArray([.. EvenementsSecurite.Where(e => e.Id > (apres ?? 0)).OrderBy(e => e.Id).TakeLast(limite ?? 200).Select(e => (JsonNode)Ligne(e))]),
			};
		});
		g.MapPost("admin/securite/blocages", (HttpContext h, JsonObject o) =>
		{
			var moi = Administrateur(h);
			var (sorte, valeur) = ((string?)o["sorte"] ?? "", ((string?)o["valeur"] ?? "").Trim());
			if (sorte is not ("ip" or "ordinateur") || valeur.Length == 0) throw new Refus("cible_invalide", "Bloquer une adresse IP ou un ordinateur.", 400, "valeur");
			DateTimeOffset? jusqua = (string?)o["duree"] switch
			{
				"1h" => DateTimeOffset.UtcNow.AddHours(1), "24h" => DateTimeOffset.UtcNow.AddHours(24), "7j" => DateTimeOffset.UtcNow.AddDays(7),
				"30j" => DateTimeOffset.UtcNow.AddDays(30), "toujours" => null,
				_ => throw new Refus("duree_invalide", "Durée inconnue.", 400, "duree"),
			};
			Blocages.Add(new Blocage(NouvelId(), sorte, valeur, ((string?)o["raison"] ?? "").Trim(), DateTimeOffset.UtcNow, jusqua));
			Noter("blocage", h.Connection.RemoteIpAddress?.ToString() ?? "?", moi.Id, detail: $"{sorte} {valeur}");
			return Results.NoContent();
		});
		g.MapDelete("admin/securite/blocages/{id:long}", (HttpContext h, long id) =>
		{
			Administrateur(h);
			if (Blocages.RemoveAll(b => b.Id == id) == 0) throw new Refus("introuvable", "Ce blocage n'existe plus.", 404);
			return Results.NoContent();
		});
		g.MapPost("admin/securite/correct", (HttpContext h, JsonObject o) =>
		{
			Administrateur(h);
			AlertesCorrectes.Add(((string?)o["sorte"] ?? "", (string?)o["valeur"] ?? ""));
			return Results.NoContent();
		});
		g.MapPost("admin/securite/deconnecter/{id:long}", (HttpContext h, long id) =>
		{
			var moi = Administrateur(h);
			var c = Membre(id);
			FermerSessions(c.Id);
			Noter("deconnexion", h.Connection.RemoteIpAddress?.ToString() ?? "?", moi.Id, detail: $"{c.NomUtilisateur} déconnecté partout");
			return Results.NoContent();
		});
		g.MapGet("admin/securite/hashes", (HttpContext h) => { Administrateur(h); return new JsonObject { ["hashes"] = new JsonArray([.. HashesOfficiels.Select(x => (JsonNode)x)]) }; });
		g.MapPut("admin/securite/hashes", (HttpContext h, JsonObject o) =>
		{
			Administrateur(h);
			var liste = (o["hashes"]?.AsArray() ?? []).Select(x => ((string?)x ?? "").Trim().ToLowerInvariant()).Distinct().ToList();
			if (liste.Any(x => x.Length != 64 || !x.All(Uri.IsHexDigit))) throw new Refus("empreinte_invalide", "Chaque empreinte est un SHA-256 de 64 caractères hexadécimaux.", 400, "hashes");
			HashesOfficiels = liste;
			return new JsonObject { ["hashes"] = new JsonArray([.. liste.Select(x => (JsonNode)x)]) };
		});

		// Le journal des clics : un lot à la fois, gardé, et vu au fil du guet.
		g.MapPost("journal", (HttpContext h, JsonObject o) =>
		{
			var moi = Qui(h);
			var lot = (o["evenements"]?.AsArray() ?? []).Select(e => new EvenementJournal((string?)e?["quoi"] ?? "", (string?)e?["ou"] ?? "/", (string?)e?["vers"])).ToList();
			if (lot.Count == 0) return Results.NoContent();
			foreach (var clic in lot) Clics.Add((moi.Id, DateTimeOffset.UtcNow, clic));
			Noter("clics", h.Connection.RemoteIpAddress?.ToString() ?? "?", moi.Id, detail: $"{lot.Count} clic(s), dernier : {lot[^1].Quoi} ({lot[^1].Ou})");
			return Results.NoContent();
		});
	}

	JsonObject Ligne(EvenementSecurite e)
	{
		var o = new JsonObject { ["id"] = e.Id, ["le"] = e.Le.ToString("yyyy-MM-dd HH:mm:ss"), ["sorte"] = e.Sorte, ["ip"] = e.Ip };
		if (e.Compte is { } c) (o["userId"], o["nomUtilisateur"]) = (c, Membre(c).NomUtilisateur);
		if (e.Empreinte is { } em) o["empreinte"] = em;
		if (e.Detail is { } d) o["detail"] = d;
		return o;
	}

	JsonObject Nommes(IEnumerable<long> ids) => new() { ["comptes"] = new JsonArray([.. ids.Distinct().Select(id => (JsonNode)new JsonObject { ["id"] = id, ["nomUtilisateur"] = Membre(id).NomUtilisateur })]) };

	JsonObject Alertes(int heures)
	{
		var depuis = DateTimeOffset.UtcNow.AddHours(-heures);
		var recents = EvenementsSecurite.Where(e => e.Le >= depuis).ToList();
		bool Correct(string sorte, string valeur) => AlertesCorrectes.Contains((sorte, valeur));
		JsonArray Tableau(IEnumerable<JsonObject> lignes) => new([.. lignes]);

		// Un ordinateur (empreinte) qui a servi à plusieurs comptes.
		var partages = Membres.SelectMany(m => m.Empreintes.Select(e => (Empreinte: e, m.Id))).GroupBy(x => x.Empreinte)
			.Where(p => p.Select(x => x.Id).Distinct().Count() > 1 && !Correct("ordinateur", p.Key)).ToList();
		var alertes = new JsonObject
		{
			["ordinateursPartages"] = Tableau(partages.Select(p => { var o = Nommes(p.Select(x => x.Id)); o["empreinte"] = p.Key; return o; })),
			["comptesMultiples"] = Tableau(partages.SelectMany(p => p.Select(x => x.Id)).Distinct().Where(id => !Correct("compte", id.ToString())).Select(id =>
			{
				var autres = partages.Where(p => p.Any(x => x.Id == id)).SelectMany(p => p.Select(x => x.Id)).Where(x => x != id);
				var o = new JsonObject { ["userId"] = id, ["nomUtilisateur"] = Membre(id).NomUtilisateur, ["motif"] = "même ordinateur" };
				o["memeOrdinateur"] = Nommes(autres)["comptes"]!.DeepClone();
				return o;
			})),
			// Une adresse d'où plusieurs comptes se sont connectés sur la période.
			["ipPartagees"] = Tableau(recents.Where(e => e.Sorte == "connexion").GroupBy(e => e.Ip)
				.Where(p => p.Select(e => e.Compte).Distinct().Count() > 1 && !Correct("ip", p.Key))
				.Select(p => { var o = Nommes(p.Select(e => e.Compte!.Value)); o["ip"] = p.Key; return o; })),
			// Trois refus ou plus depuis la même adresse : quelqu'un essaie des mots de passe.
			["sondages"] = Tableau(recents.Where(e => e.Sorte == "refus").GroupBy(e => e.Ip).Where(p => p.Count() >= 3 && !Correct("ip", p.Key))
				.Select(p => new JsonObject { ["ip"] = p.Key, ["tentatives"] = p.Count(), ["derniere"] = p.Max(e => e.Le).ToString("yyyy-MM-dd HH:mm"), ["detail"] = string.Join(" · ", p.Select(e => e.Detail).Distinct()) })),
			["hashInconnus"] = Tableau(HashesOfficiels.Count == 0 ? Enumerable.Empty<JsonObject>() : HashesVus.Where(x => x.Value.Vu >= depuis && !HashesOfficiels.Contains(x.Key) && !Correct("hash", x.Key))
				.Select(x => new JsonObject { ["hash"] = x.Key, ["version"] = x.Value.Version, ["vu"] = x.Value.Vu.ToString("yyyy-MM-dd HH:mm") })),
			["blocages"] = Tableau(Blocages.Where(b => b.JusquA is null || b.JusquA > DateTimeOffset.UtcNow).Select(b => new JsonObject
			{
				["id"] = b.Id, ["sorte"] = b.Sorte, ["valeur"] = b.Valeur, ["raison"] = b.Raison, ["jusquA"] = b.JusquA?.ToString("yyyy-MM-dd HH:mm") ?? "toujours",
			})),
			["hashesOfficiels"] = new JsonArray([.. HashesOfficiels.Select(x => (JsonNode)x)]),
		};
		return alertes;
	}

	void SemerSecurite()
	{
		// Deux comptes vus sur le même ordinateur, et une adresse qui essaie des mots de passe.
		var (chouette, corbeau) = (MembreNomme("chouette")!, MembreNomme("corbeau")!);
		const string poste = "5f0c2a9e7d1b4c3a8e6f2d0b9a7c5e3f1d2b4a6c8e0f1a3b5c7d9e1f2a4b6c8d";
		chouette.Empreintes.Add(poste);
		corbeau.Empreintes.Add(poste);
		Noter("connexion", "192.0.2.15", chouette.Id, poste, le: DateTimeOffset.UtcNow.AddHours(-3));
		Noter("connexion", "192.0.2.15", corbeau.Id, poste, le: DateTimeOffset.UtcNow.AddHours(-2));
		foreach (var (qui, il_y_a) in new[] { ("admin", 95), ("sydario", 94), ("sydario", 93), ("donotreply@sydario.com", 92) })
			Noter("refus", "203.0.113.7", null, null, $"{qui} : identifiants_invalides", DateTimeOffset.UtcNow.AddMinutes(-il_y_a));
	}
}
