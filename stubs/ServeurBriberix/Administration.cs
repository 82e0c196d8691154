// Stand-in du serveur BRIBERIX : l'administration (admin complet) de /admin et de ses pages : jetons, groupe des
// prochains inscrits, départ de la saison, accès à l'application, mode de paiement de l'admin ; l'application
// (statistiques, versions ouvertes, version minimale, remise à zéro) ; aidants et rôles d'un membre ; relances des
// étapes ; tournois gratuits. Le guet est dans Securite.cs, la modération et l'accueil dans Moderation.cs, le Grand
// Tournoi dans Evenement.cs. Tout se lit et s'écrit dans le monde ; rien ne sort de ce poste.
using System.Globalization;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using garnevan.sydario.com.Services.Api;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Routing;

namespace ServeurBriberix;

public sealed partial class Compte
{
	/// <summary>Approuvé comme aidant par un administrateur (il reste approuvé s'il décoche sa case).</summary>
	public bool AidantApprouve;
	/// <summary>La dernière requête faite avec une session de ce compte.</summary>
	public DateTimeOffset? DerniereVisite;
	/// <summary>Les relances envoyées, par étape.</summary>
	public Dictionary<string, DateTimeOffset> Relances = [];
	/// <summary>Crée ses tournois gratuitement (administration des tournois).</summary>
	public bool TournoisGratuits;
	/// <summary>Le mode de paiement que l'administrateur s'est choisi : reel, test ou demo.</summary>
	public string ModePaiement = "reel";
}

public sealed partial class Organisation
{
	public bool TournoisGratuits;
}

public sealed partial class Monde
{
	public string GroupeInscriptions = "normal";
	/// <summary>Le départ de la saison (un samedi), null : le premier samedi de janvier.</summary>
	public DateOnly? DebutSaison;
	/// <summary>Le prix par défaut d'un tournoi (admin/tournois/gratuit) : la redevance d'hébergement que paie son créateur, en cents (Tournois.cs).</summary>
	public int PrixTournoiParDefaut = 500;
	public string VersionMinimale = "";
	/// <summary>Les ouvertures de l'application, la première vue et le compte de chaque installation.</summary>
	public int Ouvertures;
	public readonly Dictionary<string, (DateTimeOffset Premiere, long? Compte, string Hash)> InstallationsVues = [];
	/// <summary>Les statistiques d'avant chaque remise à zéro (la « sauvegarde » du serveur).</summary>
	public readonly List<JsonObject> SauvegardesStatistiques = [];

	partial void RoutesAdministration(RouteGroupBuilder g)
	{
		RoutesSecurite(g);
		RoutesModeration(g);
		RoutesEvenement(g);

		g.MapPost("admin/jetons", (HttpContext h, JsonObject o) =>
		{
			Administrateur(h);
			var c = Designe((string?)o["joueur"]);
			c.Jetons += (int?)o["jetons"] ?? 0;
			c.MouvementsJetons.Insert(0, new((int?)o["jetons"] ?? 0, "don", (string?)o["note"] is { Length: > 0 } note ? note : "Don de l'administration", DateTimeOffset.UtcNow));
			Console.WriteLine($"jetons : {(int?)o["jetons"]} à {c.NomUtilisateur} ({(string?)o["note"]})");
			return new JsonObject { ["solde"] = c.Jetons };
		});
		g.MapGet("admin/inscriptions/groupe", (HttpContext h) => { Administrateur(h); return new JsonObject { ["groupe"] = GroupeInscriptions }; });
		g.MapPut("admin/inscriptions/groupe", (HttpContext h, JsonObject o) =>
		{
			Administrateur(h);
			GroupeInscriptions = (string?)o["groupe"] is "beta" ? "beta" : "normal";
			return new JsonObject { ["groupe"] = GroupeInscriptions };
		});
		g.MapGet("admin/saison/debut", (HttpContext h) => { Administrateur(h); return new JsonObject { ["date"] = DebutDeSaison().ToString("yyyy-MM-dd") }; });
		g.MapPut("admin/saison/debut", (HttpContext h, JsonObject o) =>
		{
			Administrateur(h);
			var texte = ((string?)o["date"] ?? "").Trim();
			if (texte.Length > 0 && !DateOnly.TryParseExact(texte, "yyyy-MM-dd", CultureInfo.InvariantCulture, DateTimeStyles.None, out _))
				throw new Refus("date_invalide", "Date invalide (AAAA-MM-JJ).", 400, "date");
			// Ramené au samedi suivant (ou le jour même si c'est un samedi).
			DebutSaison = texte.Length == 0 ? null : Samedi(DateOnly.ParseExact(texte, "yyyy-MM-dd", CultureInfo.InvariantCulture));
			return new JsonObject { ["date"] = DebutDeSaison().ToString("yyyy-MM-dd") };
		});
		g.MapGet("admin/app/acces", (HttpContext h) => { Administrateur(h); return AccesDeLApp(); });
		g.MapPut("admin/app/acces", (HttpContext h, JsonObject o) =>
		{
			Administrateur(h);
			if ((bool?)o["restreint"] is { } restreint) AccesRestreint = restreint;
			if ((string?)o["ajouter"] is { Length: > 0 } ajouter) AccesPermis.Add(Designe(ajouter).Id);
			if ((long?)o["retirer"] is { } retirer) AccesPermis.Remove(retirer);
			return AccesDeLApp();
		});
		g.MapGet("admin/paiement/mode", (HttpContext h) => ModeDe(Administrateur(h)));
		g.MapPut("admin/paiement/mode", (HttpContext h, JsonObject o) =>
		{
			var moi = Administrateur(h);
			var mode = (string?)o["mode"];
			if (mode is not ("reel" or "demo")) throw new Refus("mode_invalide", mode == "test" ? "La clé de test de Stripe n'est pas installée sur ce serveur." : "Mode inconnu.", 400, "mode");
			moi.ModePaiement = mode;
			return ModeDe(moi);
		});

		// ---- L'application : statistiques, versions, remise à zéro ----
		g.MapGet("admin/app/statistiques", (HttpContext h) => { Administrateur(h); return Statistiques(); });
		g.MapGet("admin/app/versions", (HttpContext h) => { Administrateur(h); return Versions(); });
		g.MapPut("admin/app/version-minimale", (HttpContext h, JsonObject o) =>
		{
			Administrateur(h);
			var v = ((string?)o["version"] ?? "").Trim();
			if (v.Length > 0 && !Regex.IsMatch(v, @"^\d+(\.\d+){1,3}$")) throw new Refus("version_invalide", $"« {v} » n'est pas une version (ex. 1.4.2).", 400, "version");
			VersionMinimale = v;
			return new JsonObject { ["versionMinimale"] = v };
		});
		g.MapPost("admin/app/remise-a-zero", (HttpContext h, JsonObject o) =>
		{
			var moi = Administrateur(h);
			if ((string?)o["confirmation"] != "EFFACER LES STATS") throw new Refus("confirmation", "Écris la phrase de confirmation telle quelle.", 400, "confirmation");
			if ((string?)o["mot_de_passe"] != moi.MotDePasse) throw new Refus("mot_de_passe", "Mot de passe incorrect.", 403, "motDePasse");
			var jeton = h.Request.Headers.Authorization.ToString()[7..];
			var sessions = (bool?)o["deconnecter_tout"] == true ? Sessions.Keys.Where(j => j != jeton).ToList() : [];
			var efface = new Dictionary<string, int>
			{
				["installations"] = Installations.Count, ["ouvertures"] = Ouvertures, ["journal de sécurité"] = EvenementsSecurite.Count,
				["ordinateurs"] = Membres.Sum(m => m.Empreintes.Count), ["alertes correctes"] = AlertesCorrectes.Count, ["sessions"] = sessions.Count,
			};
			// La sauvegarde d'abord : les chiffres et le journal, gardés à côté.
			var sauvegarde = $"statistiques-{DateTimeOffset.UtcNow:yyyyMMdd-HHmmss}";
			SauvegardesStatistiques.Add(new JsonObject
			{
				["nom"] = sauvegarde, ["statistiques"] = System.Text.Json.JsonSerializer.SerializeToNode(Statistiques()),
				["journal"] = new JsonArray([.. EvenementsSecurite.Select(e => (JsonNode)Ligne(e))]),
			});
			Ouvertures = 0;
			Installations.Clear();
			InstallationsVues.Clear();
			EvenementsSecurite.Clear();
			AlertesCorrectes.Clear();
			foreach (var m in Membres) m.Empreintes.Clear();
			foreach (var s in sessions) Sessions.Remove(s);
			return new RemiseAZero(sauvegarde, efface);
		});

		// ---- Aidants, rôles, ajout direct à une équipe ----
		g.MapGet("admin/aidants", (HttpContext h) =>
		{
			Administrateur(h);
			return new AidantsAdmin(Membres.Where(m => m.Aidant == "demande").Select(m => new AidantAdmin(Resume(m))).ToList(),
				Membres.Where(m => m.AidantApprouve && m.Aidant != "demande").Select(m => new AidantAdmin(Resume(m), m.Aidant == "oui")).ToList());
		});
		g.MapPost("admin/aidants/{id:long}", (HttpContext h, long id, JsonObject o) =>
		{
			Administrateur(h);
			var c = Membre(id);
			(c.AidantApprouve, c.Aidant) = (bool?)o["accepte"] == true ? (true, "oui") : (false, null);
			return Results.NoContent();
		});
		g.MapPost("admin/membres/{membre}/roles", (HttpContext h, string membre, JsonObject o) =>
		{
			Administrateur(h);
			var c = Designe(membre);
			var roles = (o["roles"]?.AsArray() ?? []).Select(r => (string?)r ?? "").Distinct().ToList();
			if (roles.FirstOrDefault(r => r is not ("joueur" or "coach" or "streamer" or "manager" or "fondateur" or "commanditaire")) is { } inconnu)
				throw new Refus("role_invalide", $"Rôle inconnu : {inconnu}.", 400, "roles");
			(c.Roles, c.RolesChoisis) = (roles, roles.Count > 0);
			return new RolesMembre(Resume(c), c.Roles);
		});
		g.MapPost("admin/equipes/{id:long}/membres", (HttpContext h, long id, JsonObject o) =>
		{
			Administrateur(h);
			var e = Equipe(id);
			var c = Designe((string?)o["joueur"]);
			if (e.Membres.ContainsKey(c.Id)) throw new Refus("deja_membre", $"{c.NomAffiche} est déjà dans {e.Nom}.", 409, "joueur");
			// Cinq principaux au plus : au-delà, le joueur entre remplaçant.
			e.Membres[c.Id] = (string?)o["role"] == "sub" || e.Membres.Values.Count(Principal) >= 5 ? "remplacant" : "joueur";
			Console.WriteLine($"avis : {c.NomUtilisateur} ajouté à {e.Nom} par l'administration");
			return Results.NoContent();
		});

		// ---- Relances des étapes ----
		g.MapGet("admin/membres/etapes", (HttpContext h) =>
		{
			Administrateur(h);
			return Membres.Select(c => new MembreEtapes(c.Id, c.NomAffiche, c.RiotId!, c.Discord is not null, c.InscritLe, c.DerniereVisite,
				c.Relances.Count > 0 ? c.Relances.Values.Max() : null,
				MoiDe(c).Etapes.Where(e => !e.Faite).Select(e => new EtapeRestante(e.Cle, e.Titre, e.Optionnelle, e.Verrouillee ?? false, c.Relances.TryGetValue(e.Cle, out var le) ? le : null)).ToList())).ToList();
		});
		g.MapPost("admin/membres/{id:long}/relance", (HttpContext h, long id, JsonObject o) =>
		{
			Administrateur(h);
			var c = Membre(id);
			var etape = MoiDe(c).Etapes.FirstOrDefault(e => e.Cle == (string?)o["etape"] && !e.Faite) ?? throw new Refus("etape_faite", "Cette étape est déjà faite.", 409, "etape");
			if (c.Discord is null) throw new Refus("sans_discord", "Ce membre n'a pas lié Discord.", 422);
			if (c.Relances.TryGetValue(etape.Cle, out var avant) && DateTimeOffset.UtcNow - avant < TimeSpan.FromDays(1))
				throw new Refus("deja_relance", "Déjà relancé pour cette étape dans les dernières 24 heures.", 429);
			// Le serveur l'envoie en message privé Discord ; ici, il s'écrit sur la sortie.
			Console.WriteLine($"Discord à {c.Discord} : « {etape.Titre} » t'attend dans l'application.");
			c.Relances[etape.Cle] = DateTimeOffset.UtcNow;
			return Results.NoContent();
		});

		// ---- Tournois : prix par défaut, créateurs gratuits, recherche ----
		g.MapGet("admin/tournois/gratuit", (HttpContext h) => { Administrateur(h); return TournoisGratuits(); });
		g.MapPut("admin/tournois/gratuit", (HttpContext h, ChangementTournoisGratuits c) =>
		{
			Administrateur(h);
			if (c.PrixParDefaut is { } prix)
				PrixTournoiParDefaut = prix >= 0 ? prix : throw new Refus("prix_invalide", "Le prix ne peut pas être négatif.", 400, "prixParDefaut");
			if (c.Joueur is { } joueur) Designe(joueur).TournoisGratuits = c.Gratuit ?? true;
			if (c.OrganisationId is { } org) Organisation(org).TournoisGratuits = c.Gratuit ?? true;
			return TournoisGratuits();
		});
		g.MapGet("admin/organisations/liste", (HttpContext h) =>
		{
			Administrateur(h);
			return Organisations.Select(o => new OrganisationListe(o.Id, o.Slug, o.Nom, o.Tag, o.TournoisGratuits, o.Slug == "sydario", [])).ToList();
		});
		g.MapGet("admin/recherche", (HttpContext h, string type, string? q) =>
		{
			Administrateur(h);
			q = (q ?? "").Trim();
			bool Trouve(params string?[] champs) => q.Length > 0 && champs.Any(c => c?.Contains(q, StringComparison.OrdinalIgnoreCase) == true);
			return type == "organisation"
				? Results.Ok(Organisations.Where(o => Trouve(o.Nom, o.Tag, o.Slug)).Select(o => new OrganisationTrouvee(o.Id, o.Slug, o.Nom, o.Tag, o.TournoisGratuits, 0)).ToList())
				: Results.Ok(Membres.Where(m => Trouve(m.NomUtilisateur, m.NomAffiche, m.RiotId, Matricule(m))).Select(Resume).ToList());
		});
	}

	partial void SemerAdministration()
	{
		var (hibou, loup, chouette) = (MembreNomme("hibou_gris")!, MembreNomme("loup_blanc")!, MembreNomme("chouette")!);
		(hibou.Discord, loup.Discord, chouette.Discord) = ("hibou_gris", "loup.blanc", "chouette");
		(loup.Aidant, loup.AidantApprouve) = ("oui", true);
		chouette.Aidant = "demande";
		loup.TournoisGratuits = true;
		// La maison : l'organisation de SydaRio, dont l'administration crée les tournois.
		var admin = MembreNomme("sydario")!;
		Organisations.Add(new Organisation { Id = NouvelId(), Slug = "sydario", Nom = "SydaRio", Tag = "SYD", Description = "Les tournois de la maison.", Fondateur = admin.Id, Admins = [admin.Id] });
		SemerSecurite();
		SemerModeration();
	}

	/// <summary>Le membre qu'un administrateur nomme : nom d'utilisateur, nom affiché, Riot ID, matricule ou courriel.</summary>
	public Compte Designe(string? qui)
	{
		qui = (qui ?? "").Trim();
		return Membres.FirstOrDefault(m => new[] { m.NomUtilisateur, m.NomAffiche, m.RiotId, Matricule(m), m.Courriel }.Any(x => string.Equals(x, qui, StringComparison.OrdinalIgnoreCase)))
			?? throw new Refus("introuvable", $"Aucun membre ne répond à « {qui} ».", 404, "joueur");
	}

	AccesApp AccesDeLApp() => new(AccesRestreint, AccesPermis.Select(id => Resume(Membre(id))).ToList());

	static ModePaiement ModeDe(Compte c) => new(c.ModePaiement, ["reel", "test", "demo"], CleTestInstallee: false);

	static DateOnly Samedi(DateOnly d) => d.AddDays(((int)DayOfWeek.Saturday - (int)d.DayOfWeek + 7) % 7);

	/// <summary>Le départ de la saison : celui réglé, sinon le premier samedi de janvier.</summary>
	public DateOnly DebutDeSaison() => DebutSaison ?? Samedi(new DateOnly(DateTime.UtcNow.Year, 1, 1));

	JsonObject TournoisGratuits() => new()
	{
		["joueurs"] = new JsonArray([.. Membres.Where(m => m.TournoisGratuits).Select(m => (JsonNode)new JsonObject { ["id"] = m.Id, ["nomUtilisateur"] = m.NomUtilisateur })]),
		["organisations"] = new JsonArray([.. Organisations.Where(o => o.TournoisGratuits).Select(o => (JsonNode)new JsonObject { ["id"] = o.Id, ["nom"] = o.Nom, ["tag"] = o.Tag })]),
		["prixParDefaut"] = PrixTournoiParDefaut,
	};

	StatistiquesApp Statistiques()
	{
		var maintenant = DateTimeOffset.UtcNow;
		var ouvertes = Installations.Where(i => i.Value.Vu > maintenant.AddMinutes(-5)).ToList();
		var enLigne = Membres.Where(m => m.DerniereVisite > maintenant.AddMinutes(-5)).ToList();
		var versions = new JsonObject();
		foreach (var v in Installations.Values.GroupBy(i => i.Version)) versions[v.Key] = v.Count();
		var parJour = new JsonObject();
		foreach (var j in InstallationsVues.Values.GroupBy(i => i.Premiere.ToString("yyyy-MM-dd")).OrderBy(j => j.Key)) parJour[j.Key] = j.Count();
		var officiels = HashesOfficiels.ToHashSet();
		return new StatistiquesApp(Installations.Count, ouvertes.Count, enLigne.Count,
			Installations.Values.Count(i => i.Vu > maintenant.AddDays(-1)), Installations.Values.Count(i => i.Vu > maintenant.AddDays(-7)),
			InstallationsVues.Values.Select(i => i.Compte).OfType<long>().Distinct().Count(), Sessions.Values.Count(s => s.ExpireLe > maintenant), Ouvertures,
			System.Text.Json.JsonSerializer.SerializeToElement(versions), System.Text.Json.JsonSerializer.SerializeToElement(parJour),
			enLigne.Select(m => m.NomAffiche).ToList(),
			// En développement : les copies dont l'empreinte n'est pas officielle (quand la liste en a).
			officiels.Count == 0 ? 0 : InstallationsVues.Values.Count(i => !officiels.Contains(i.Hash)), []);
	}

	VersionsOuvertes Versions()
	{
		var recentes = Installations.Where(i => i.Value.Vu > DateTimeOffset.UtcNow.AddMinutes(-5)).ToList();
		static Version Lue(string v) => System.Version.TryParse(v, out var x) ? x : new Version(0, 0);
		var derniere = Installations.Values.Select(i => i.Version).OrderByDescending(Lue).FirstOrDefault() ?? "";
		var lignes = recentes.GroupBy(i => i.Value.Version).OrderByDescending(v => Lue(v.Key)).Select(v => new VersionOuverte(v.Key, v.Count(),
			v.Select(i => InstallationsVues.GetValueOrDefault(i.Key).Compte).OfType<long>().Distinct().Count(),
			Lue(v.Key) < Lue(derniere), VersionMinimale.Length > 0 && Lue(v.Key) < Lue(VersionMinimale))).ToList();
		return new VersionsOuvertes(derniere, VersionMinimale, 5, lignes.Where(l => l.Ancienne).Sum(l => l.Ouvertes), lignes);
	}
}
