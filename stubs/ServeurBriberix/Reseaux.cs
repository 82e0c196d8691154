// Stand-in du serveur BRIBERIX : /reseaux (la communauté et son salon Discord, la plateforme sociale,
// les domaines personnels du profil Discord) et les titres Discord d'une organisation (/ordre). Discord
// et la plateforme sociale sont des stand-ins : quelques serveurs Discord semés, des adresses de ce poste.
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using garnevan.sydario.com.Services.Api;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Routing;

namespace ServeurBriberix;

public sealed partial class Compte
{
	public List<MaCommunaute> MesCommunautes = [];
	public string? CommunauteEnAttente;
	public HashSet<string> CommunautesQuittees = [];
	public string? SocialNom;
	public DateTimeOffset? SocialLieLe;
	/// <summary>Les codes « dh=… » enregistrés, par étiquette de domaine.</summary>
	public Dictionary<string, string> CodesDiscord = [];
	public string? NomAuChoix;
}

public sealed partial class Organisation
{
	/// <summary>Un forfait d'entreprise : ses membres ont leur domaine sur le profil Discord.</summary>
	public bool ForfaitEntreprise;
}

/// <summary>Les titres Discord d'une organisation : son serveur et les rôles qui sont des titres.</summary>
public sealed class TitresOrganisation
{
	public string? Serveur;
	public List<string> Roles = [];
	public DateTimeOffset? SynchronisesLe;
}

public sealed partial class Monde
{
	public readonly List<Communaute> Communautes =
	[
		new("qc", "Québec", "Les joueurs qui vivent au Québec.", "#2f6fd6", false),
		new("joueuses", "Joueuses", "Les femmes et les personnes non binaires.", "#c25bd6", false),
		new("arc-en-ciel", "Arc-en-ciel", "Les joueurs LGBTQ+ et leurs alliés.", "#e0a020", false),
	];
	/// <summary>Les serveurs Discord où le robot est présent (stand-in de Discord) : id → nom et rôles.</summary>
	public readonly Dictionary<string, (string Nom, List<RoleDiscord> Roles)> ServeursDiscord = [];
	/// <summary>Par id d'organisation, celles du monde comme celles de la simulation (L'Ordre la lit en mode mixte).</summary>
	public readonly Dictionary<long, TitresOrganisation> TitresDiscordOrg = [];

	void SemerReseaux()
	{
		static RoleDiscord Role(string id, string nom, int couleur) => new(id, nom, System.Text.Json.JsonSerializer.SerializeToElement(couleur), false);
		ServeursDiscord["734000000000000001"] = ("Le Clan Modèle", [Role("734000000000000011", "Capitaine", 0xf1c40f), Role("734000000000000012", "Joueur", 0x3498db),
			Role("734000000000000013", "Coach", 0x2ecc71), Role("734000000000000014", "Streamer", 0x9b59b6)]);
		var ordre = Organisations[0];
		ordre.ForfaitEntreprise = true;
		TitresDiscordOrg[ordre.Id] = new TitresOrganisation { Serveur = "734000000000000001", Roles = ["734000000000000011"] };
		foreach (var (nom, discord) in new[] { ("sydario", "sydario"), ("hibou_gris", "hibou_gris"), ("loup_blanc", "loup.blanc") })
			MembreNomme(nom)!.Discord = discord;
		MembreNomme("loup_blanc")!.MesCommunautes.Add(new MaCommunaute("qc", "Québec", DateTimeOffset.UtcNow.AddDays(-60), false, true));
	}

	EtatCommunaute Communaute(Compte c, string? message = null)
	{
		var offertes = Communautes.Select(x => x with { Quittee = c.CommunautesQuittees.Contains(x.Cle) }).ToList();
		var attente = Communautes.FirstOrDefault(x => x.Cle == c.CommunauteEnAttente) is { } a
			? new CommunauteEnAttente([a], $"Tu as choisi « {a.Nom} ». Confirme une deuxième fois pour entrer dans son salon Discord.") : null;
		return new EtatCommunaute(c.Discord is not null, offertes, c.MesCommunautes, attente!,
			c.Discord is not null && c.MesCommunautes.Count == 0 && attente is null && offertes.Any(x => !x.Quittee), message);
	}

	/// <summary>Les organisations d'un membre : celles de ses équipes et celles qu'il administre.</summary>
	IEnumerable<Organisation> OrganisationsDe(Compte c) => Organisations.Where(o => o.Admins.Contains(c.Id) || Equipes.Any(e => e.Organisation == o.Id && e.Membres.ContainsKey(c.Id)));

	EtatDomainesDiscord Domaines(Compte c)
	{
		var payant = OrganisationsDe(c).Any(o => o.ForfaitEntreprise);
		var domaines = new List<DomaineDiscord>
		{
			new("sydario", $"{c.NomAuChoix ?? c.NomUtilisateur.Replace('_', '-')}.sydario.com", "/" + c.NomUtilisateur, c.NomAuChoix is null ? "SydaRio" : "Mon nom au choix",
				c.CodesDiscord.ContainsKey("sydario"), c.NomAuChoix is not null),
		};
		foreach (var o in OrganisationsDe(c).Where(o => o.Tag.Length > 0))
		{
			var etiquette = o.Tag.ToLowerInvariant();
			domaines.Add(new(etiquette, $"{c.NomUtilisateur.Replace('_', '-')}.{etiquette}.sydario.com", "/ordres/" + o.Slug, o.Nom, c.CodesDiscord.ContainsKey(etiquette), false));
		}
		return new EtatDomainesDiscord(true, payant, payant, "sydario.com", domaines, ["le-" + c.NomUtilisateur.Replace('_', '-'), c.NomUtilisateur.Replace('_', '-') + "-lol"],
			"Copie l'adresse, ajoute-la dans Discord (Paramètres → Connexions → Domaine), colle ici le code « dh=… » que Discord te donne, puis clique « Vérifier » dans Discord.");
	}

	TitresDiscord Titres(HttpContext h, TitresOrganisation t) =>
		t.Serveur is { } id && ServeursDiscord.TryGetValue(id, out var s)
			? new TitresDiscord(new ServeurDiscord(id, s.Nom), PaiementFictif(h, "discord/" + id), [.. s.Roles.Select(r => r with { Titre = t.Roles.Contains(r.Id) })])
			: new TitresDiscord(new ServeurDiscord("", "—"), "", []);

	/// <summary>Les titres d'une organisation que l'appelant dirige. Une organisation de la simulation (inconnue ici) a été vérifiée par l'application.</summary>
	TitresOrganisation TitresDe(HttpContext h, long id)
	{
		var moi = Qui(h);
		if (Organisations.FirstOrDefault(o => o.Id == id) is { } o && !o.Admins.Contains(moi.Id))
			throw new Refus("interdit", "Seul le chef de l'organisation règle ses titres.", 403);
		return TitresDiscordOrg.TryGetValue(id, out var t) ? t : TitresDiscordOrg[id] = new TitresOrganisation();
	}

	void RoutesReseaux(RouteGroupBuilder g)
	{
		g.MapGet("moi/communaute", (HttpContext h) => Communaute(Qui(h)));
		g.MapPost("moi/communaute/choisir", (HttpContext h, JsonObject o) =>
		{
			var moi = Qui(h);
			if (moi.Discord is null) throw new Refus("discord_requis", "Lie d'abord ton compte Discord.", 409);
			if (moi.MesCommunautes.Count > 0) throw new Refus("deja_membre", "Une seule communauté par membre.", 409);
			var choix = Communautes.FirstOrDefault(x => x.Cle == (string?)o["communaute"] && !moi.CommunautesQuittees.Contains(x.Cle))
				?? throw new Refus("communaute_inconnue", "Cette communauté n'est pas offerte.", 400, "communaute");
			if (!((bool?)o["consentement"] ?? false)) throw new Refus("consentement_requis", "Coche la case pour accepter d'être associé à la communauté.", 400, "consentement");
			moi.CommunauteEnAttente = choix.Cle;
			return Communaute(moi);
		});
		g.MapPost("moi/communaute/confirmer", (HttpContext h, JsonObject o) =>
		{
			var moi = Qui(h);
			var choix = Communautes.FirstOrDefault(x => x.Cle == moi.CommunauteEnAttente) ?? throw new Refus("rien_a_confirmer", "Choisis d'abord une communauté.", 409);
			if (!((bool?)o["consentement"] ?? false)) throw new Refus("consentement_requis", "Coche la case pour confirmer.", 400, "consentement");
			moi.CommunauteEnAttente = null;
			moi.MesCommunautes.Add(new MaCommunaute(choix.Cle, choix.Nom, DateTimeOffset.UtcNow, false, true));
			return Communaute(moi, $"Le salon « {choix.Nom} » t'est ouvert sur Discord.");
		});
		g.MapPost("moi/communaute/annuler", (HttpContext h) =>
		{
			var moi = Qui(h);
			moi.CommunauteEnAttente = null;
			return Communaute(moi);
		});
		g.MapPut("moi/communaute/{cle}", (HttpContext h, string cle, JsonObject o) =>
		{
			var moi = Qui(h);
			var i = moi.MesCommunautes.FindIndex(x => x.Cle == cle);
			if (i < 0) throw new Refus("introuvable", "Tu n'es pas dans cette communauté.", 404);
			moi.MesCommunautes[i] = moi.MesCommunautes[i] with { BadgeVisible = (bool?)o["badgeVisible"] ?? moi.MesCommunautes[i].BadgeVisible, Discret = (bool?)o["discret"] ?? moi.MesCommunautes[i].Discret };
			return Communaute(moi);
		});
		g.MapPost("moi/communaute/{cle}/quitter", (HttpContext h, string cle) =>
		{
			var moi = Qui(h);
			if (moi.MesCommunautes.RemoveAll(x => x.Cle == cle) == 0) throw new Refus("introuvable", "Tu n'es pas dans cette communauté.", 404);
			moi.CommunautesQuittees.Add(cle);
			return Communaute(moi);
		});

		g.MapGet("moi/social", (HttpContext h) => Qui(h) is var moi ? new EtatSocial(PaiementFictif(h, "social"), moi.SocialNom is not null, moi.SocialNom, moi.SocialLieLe) : null);
		g.MapPost("moi/social/creer", (HttpContext h, JsonObject o) =>
		{
			var moi = Qui(h);
			if (moi.SocialNom is not null) throw new Refus("deja_lie", "Ton compte sur la plateforme sociale existe déjà.", 409);
			if (((string?)o["motDePasse"] ?? "").Length is < 8 or > 72) throw new Refus("mot_de_passe", "Le mot de passe fait de 8 à 72 caractères.", 400, "motDePasse");
			(moi.SocialNom, moi.SocialLieLe) = ("@" + moi.NomUtilisateur, DateTimeOffset.UtcNow);
			return new EtatSocial(PaiementFictif(h, "social"), true, moi.SocialNom, moi.SocialLieLe);
		});
		g.MapDelete("moi/social", (HttpContext h) =>
		{
			var moi = Qui(h);
			(moi.SocialNom, moi.SocialLieLe) = (null, null);
			return Results.NoContent();
		});

		g.MapGet("moi/domaines-discord", (HttpContext h) => Domaines(Qui(h)));
		g.MapPost("moi/domaines-discord/au-choix", (HttpContext h, JsonObject o) =>
		{
			var moi = Qui(h);
			if (!Domaines(moi).Payant) throw new Refus("forfait_requis", "Réservé au Forfait Parfait et aux forfaits d'entreprise.", 402);
			var nom = ((string?)o["nom"] ?? "").Trim().ToLowerInvariant();
			if (!Regex.IsMatch(nom, "^[a-z0-9][a-z0-9-]{1,38}[a-z0-9]$")) throw new Refus("nom_invalide", "Un nom de 3 à 40 lettres, chiffres ou tirets.", 400, "nom");
			if (Membres.Any(m => m != moi && (m.NomAuChoix == nom || m.NomUtilisateur.Replace('_', '-') == nom))) throw new Refus("nom_pris", "Ce nom est déjà pris.", 409, "nom");
			moi.NomAuChoix = nom;
			moi.CodesDiscord.Remove("sydario");
			return Domaines(moi);
		});
		g.MapDelete("moi/domaines-discord/au-choix", (HttpContext h) =>
		{
			var moi = Qui(h);
			moi.NomAuChoix = null;
			moi.CodesDiscord.Remove("sydario");
			return Domaines(moi);
		});
		g.MapPut("moi/domaines-discord/{etiquette}", (HttpContext h, string etiquette, JsonObject o) =>
		{
			var moi = Qui(h);
			var etat = Domaines(moi);
			if (!etat.Payant) throw new Refus("forfait_requis", "Réservé au Forfait Parfait et aux forfaits d'entreprise.", 402);
			if (etat.Domaines.All(d => d.Etiquette != etiquette)) throw new Refus("introuvable", "Ce domaine n'est pas à toi.", 404);
			var code = ((string?)o["code"] ?? "").Trim();
			if (!Regex.IsMatch(code, "^dh=[0-9a-f]{16,64}$")) throw new Refus("code_invalide", "Ce n'est pas un code de Discord : « dh= » suivi de chiffres et de lettres de a à f.", 400, "code");
			moi.CodesDiscord[etiquette] = code;
			return Domaines(moi);
		});
		g.MapDelete("moi/domaines-discord/{etiquette}", (HttpContext h, string etiquette) =>
		{
			var moi = Qui(h);
			moi.CodesDiscord.Remove(etiquette);
			return Domaines(moi);
		});

		g.MapGet("organisations/{id:long}/titres-discord", (HttpContext h, long id) => Titres(h, TitresDe(h, id)));
		g.MapPut("organisations/{id:long}/titres-discord", (HttpContext h, long id, JsonObject o) =>
		{
			var titres = TitresDe(h, id);
			var serveur = ((string?)o["serveur"] ?? "").Trim();
			if (!ServeursDiscord.TryGetValue(serveur, out var s)) throw new Refus("serveur_inconnu", "Le robot BRIBERIX n'est pas sur ce serveur Discord : invite-le d'abord, puis donne l'identifiant du serveur.", 400, "serveur");
			var roles = o["roles"]?.AsArray().Select(r => (string?)r ?? "").ToList() ?? [];
			// Des rôles d'un autre serveur ne valent rien ici : changer de serveur repart de ceux qui y sont.
			(titres.Serveur, titres.Roles) = (serveur, [.. roles.Where(r => s.Roles.Any(x => x.Id == r))]);
			return Titres(h, titres);
		});
		g.MapPost("organisations/{id:long}/titres-discord/synchroniser", (HttpContext h, long id) =>
		{
			var titres = TitresDe(h, id);
			if (titres.Serveur is null || titres.Roles.Count == 0) throw new Refus("rien_a_synchroniser", "Règle d'abord le serveur et choisis les rôles qui sont des titres.", 409, "serveur");
			titres.SynchronisesLe = DateTimeOffset.UtcNow;
			return Results.NoContent();
		});
	}
}
