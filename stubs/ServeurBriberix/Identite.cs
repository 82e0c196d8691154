// Stand-in du serveur BRIBERIX : qui est connecté. Connexion (avec l'empreinte du poste et le
// second facteur TOTP), inscription, mot de passe oublié, appareils, /moi et ses réglages, la carte
// du joueur, les aperçus des comptes gardés sur l'appareil, l'installation et la présence de l'app.
using System.Security.Cryptography;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using garnevan.sydario.com.Services.Api;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Routing;

namespace ServeurBriberix;

public sealed partial class Monde
{
	readonly Dictionary<string, (long Compte, string Rester, Appareil Appareil)> _defis = [];
	readonly Dictionary<string, long> _reinitialisations = [];
	/// <summary>Les installations de l'application et leur dernier signe de vie (actif ou non).</summary>
	public readonly Dictionary<string, (string Version, string Os, DateTimeOffset Vu, bool Actif)> Installations = [];
	/// <summary>L'accès à l'application réservé à quelques comptes (Administration).</summary>
	public bool AccesRestreint;
	public readonly HashSet<long> AccesPermis = [];

	void RoutesIdentite(RouteGroupBuilder g)
	{
		g.MapPost("auth/connexion", (DemandeConnexion d) =>
		{
			var c = Membres.FirstOrDefault(m => string.Equals(m.Courriel, d.Courriel.Trim(), StringComparison.OrdinalIgnoreCase) || m.NomUtilisateur == d.Courriel.Trim().ToLowerInvariant());
			if (c is null || c.MotDePasse != d.MotDePasse) throw new Refus("identifiants_invalides", "Courriel ou mot de passe incorrect.", 400);
			// Un poste déjà connu d'un autre compte : la personne explique le partage.
			if (d.Appareil.Empreinte is { Length: > 0 } empreinte && Membres.Any(m => m != c && m.Empreintes.Contains(empreinte)) && !c.Empreintes.Contains(empreinte)
				&& (d.Justification?.Trim().Length ?? 0) < 20)
				throw new Refus("justification_requise", "Cet ordinateur sert déjà à un autre compte. Explique en quelques mots pourquoi (20 caractères au moins).", 403, "justification");
			if (d.Appareil.Empreinte is { Length: > 0 } e) c.Empreintes.Add(e);
			if (!c.DeuxFacteurs) return Ouvrir(c, d.Rester, d.Appareil);
			var defi = Convert.ToHexString(RandomNumberGenerator.GetBytes(16)).ToLowerInvariant();
			_defis[defi] = (c.Id, d.Rester, d.Appareil);
			return new ReponseConnexion(null!, null, null!, DeuxFacteurs: true, Defi: defi);
		});
		g.MapPost("auth/connexion/code", (CodeDefi d) =>
		{
			if (!_defis.TryGetValue(d.Defi, out var attente)) throw new Refus("defi_expire", "La connexion a expiré. Recommence.", 410);
			var c = Membre(attente.Compte);
			if (!CodeJuste(c, d.Code, secours: true)) throw new Refus("code_invalide", "Code incorrect. Vérifie ton application ou utilise un code de secours.", 400, "code");
			_defis.Remove(d.Defi);
			return Ouvrir(c, attente.Rester, d.Appareil ?? attente.Appareil);
		});
		g.MapPost("auth/inscription", (DemandeInscription d) =>
		{
			var nom = d.NomUtilisateur.Trim().ToLowerInvariant();
			if (!Regex.IsMatch(nom, "^[a-z0-9_]{2,24}$"))
				throw new Refus("nom_invalide", "Nom d'utilisateur invalide : 2 à 24 caractères, lettres minuscules, chiffres et « _ » seulement.", 400, "nomUtilisateur");
			if (!Regex.IsMatch(d.Courriel.Trim(), @"^[^@\s]+@[^@\s]+\.[^@\s]+$")) throw new Refus("courriel_invalide", "Adresse courriel invalide.", 400, "courriel");
			if (d.MotDePasse.Length < 8) throw new Refus("mot_de_passe_court", "Le mot de passe doit contenir au moins 8 caractères.", 400, "motDePasse");
			if (string.IsNullOrWhiteSpace(d.Prenom) || string.IsNullOrWhiteSpace(d.Nom))
				throw new Refus("nom_reel_requis", "Écris ton prénom et ton nom de famille (confidentiels, jamais affichés).", 400, "prenom");
			if (Membres.Any(m => m.NomUtilisateur == nom || string.Equals(m.Courriel, d.Courriel.Trim(), StringComparison.OrdinalIgnoreCase)))
				throw new Refus("deja_utilise", "Ce nom d'utilisateur ou ce courriel est déjà utilisé.", 409, "nomUtilisateur");
			var c = new Compte { Id = NouvelId(), NomUtilisateur = nom, Courriel = d.Courriel.Trim(), MotDePasse = d.MotDePasse, Prenom = d.Prenom.Trim(), Nom = d.Nom.Trim(), Langue = d.Langue is "en" ? "en" : "fr" };
			if (d.Appareil.Empreinte is { Length: > 0 } e) c.Empreintes.Add(e);
			Membres.Add(c);
			return Ouvrir(c, "7j", d.Appareil);
		});
		g.MapPost("auth/mot-de-passe-oublie", (JsonObject o) =>
		{
			var id = ((string?)o["identifiant"] ?? "").Trim();
			// Le serveur envoie le lien par courriel ; ici, il s'écrit sur la sortie.
			if (Membres.FirstOrDefault(m => string.Equals(m.Courriel, id, StringComparison.OrdinalIgnoreCase) || m.NomUtilisateur == id.ToLowerInvariant()) is { } c)
			{
				var jeton = Convert.ToHexString(RandomNumberGenerator.GetBytes(16)).ToLowerInvariant();
				_reinitialisations[jeton] = c.Id;
				Console.WriteLine($"courriel à {c.Courriel} : aldanix://reinitialiser?jeton={jeton}");
			}
			return Results.NoContent();
		});
		g.MapPost("auth/reinitialiser", (JsonObject o) =>
		{
			if (!_reinitialisations.TryGetValue((string?)o["jeton"] ?? "", out var id)) throw new Refus("lien_invalide", "Ce lien n'est plus valide. Redemande un courriel.", 410);
			var mdp = (string?)o["motDePasse"] ?? "";
			if (mdp.Length < 8) throw new Refus("mot_de_passe_court", "Le mot de passe doit contenir au moins 8 caractères.", 400, "motDePasse");
			_reinitialisations.Remove((string)o["jeton"]!);
			Membre(id).MotDePasse = mdp;
			// Un nouveau mot de passe ferme les sessions ouvertes.
			FermerSessions(id);
			return Results.NoContent();
		});
		g.MapPost("auth/deconnexion", (HttpContext h) =>
		{
			Qui(h);
			Sessions.Remove(h.Request.Headers.Authorization.ToString()[7..]);
			return Results.NoContent();
		});
		g.MapGet("auth/appareils", (HttpContext h) =>
		{
			var moi = Qui(h);
			var jeton = h.Request.Headers.Authorization.ToString()[7..];
			return Sessions.Values.Where(s => s.Compte == moi.Id).OrderByDescending(s => s.Debut)
				.Select(s => new AppareilConnecte(s.Jeton[..12], s.Appareil.Nom, s.Debut, s.Jeton == jeton)).ToList();
		});
		g.MapDelete("auth/appareils/{id}", (HttpContext h, string id) =>
		{
			var moi = Qui(h);
			var s = Sessions.Values.FirstOrDefault(s => s.Compte == moi.Id && s.Jeton.StartsWith(id)) ?? throw new Refus("introuvable", "Cet appareil n'est plus connecté.", 404);
			Sessions.Remove(s.Jeton);
			return Results.NoContent();
		});

		g.MapGet("moi", (HttpContext h) => MoiDe(Qui(h)));
		g.MapPatch("moi", (HttpContext h, ModificationMoi mod) =>
		{
			var moi = Qui(h);
			if (mod.NomAffiche is not null)
			{
				var n = mod.NomAffiche.Trim();
				if (n.Length is < 2 or > 32) throw new Refus("nom_affiche", "Le nom affiché doit faire de 2 à 32 caractères.", 400, "nomAffiche");
				moi.NomAffiche = n;
			}
			if (mod.Langue is "fr" or "en") moi.Langue = mod.Langue;
			if (mod.RegionFiscale is { Length: > 0 }) moi.RegionFiscale = mod.RegionFiscale;
			if (mod.Habite is { Length: > 0 }) moi.Habite = mod.Habite;
			if (mod.Titre is not null) moi.Titre = mod.Titre.Trim() is { Length: > 0 } t ? t : null;
			if (mod.Aidant is { } aidant) moi.Aidant = aidant ? "demande" : null;
			return MoiDe(moi);
		});
		g.MapPost("moi/mot-de-passe", (HttpContext h, JsonObject o) =>
		{
			var moi = Qui(h);
			if ((string?)o["actuel"] != moi.MotDePasse) throw new Refus("mdp_actuel", "Le mot de passe actuel est incorrect.", 400, "actuel");
			var nouveau = (string?)o["nouveau"] ?? "";
			if (nouveau.Length < 8) throw new Refus("mdp_court", "Le nouveau mot de passe doit contenir au moins 8 caractères.", 400, "nouveau");
			moi.MotDePasse = nouveau;
			// Comme la réinitialisation : les autres sessions du compte se ferment, celle-ci reste.
			FermerSessions(moi.Id, sauf: h.Request.Headers.Authorization.ToString()[7..]);
			return Results.NoContent();
		});
		g.MapPut("moi/roles", (HttpContext h, DemandeRoles r) =>
		{
			var moi = Qui(h);
			if (r.Roles.Count == 0) throw new Refus("roles_vides", "Choisis au moins un rôle.", 400, "roles");
			moi.Roles = [.. r.Roles];
			moi.RolesChoisis = true;
			return MoiDe(moi);
		});
		g.MapPost("moi/2fa/commencer", (HttpContext h) =>
		{
			var moi = Qui(h);
			if (moi.DeuxFacteurs) throw new Refus("deja_active", "La double authentification est déjà active.", 409);
			moi.Secret2fa = new string(Enumerable.Range(0, 32).Select(_ => Base32[RandomNumberGenerator.GetInt32(32)]).ToArray());
			return new Debut2fa(moi.Secret2fa, $"otpauth://totp/{Uri.EscapeDataString("Aldanix:" + moi.Courriel)}?secret={moi.Secret2fa}&issuer=Aldanix&digits=6&period=30");
		});
		g.MapPost("moi/2fa/activer", (HttpContext h, JsonObject o) =>
		{
			var moi = Qui(h);
			if (moi.Secret2fa is null || moi.DeuxFacteurs) throw new Refus("pas_commence", "Recommence l'activation.", 409);
			if (!CodeJuste(moi, (string?)o["code"], secours: false)) throw new Refus("code_invalide", "Code incorrect : six chiffres, tels qu'affichés par ton application.", 400, "code");
			moi.DeuxFacteurs = true;
			return new { codesSecours = NouveauxCodes(moi) };
		});
		g.MapPost("moi/2fa/codes", (HttpContext h, JsonObject o) =>
		{
			var moi = Qui(h);
			if (!moi.DeuxFacteurs || !CodeJuste(moi, (string?)o["code"], secours: false)) throw new Refus("code_invalide", "Code incorrect : six chiffres, tels qu'affichés par ton application.", 400, "code");
			return new { codesSecours = NouveauxCodes(moi) };
		});
		g.MapPost("moi/2fa/desactiver", (HttpContext h, JsonObject o) =>
		{
			var moi = Qui(h);
			if (!moi.DeuxFacteurs || !CodeJuste(moi, (string?)o["code"], secours: true)) throw new Refus("code_invalide", "Code incorrect : six chiffres, ou un code de secours.", 400, "code");
			(moi.DeuxFacteurs, moi.Secret2fa, moi.CodesSecours) = (false, null, []);
			return Results.NoContent();
		});

		g.MapGet("moi/carte-joueur", (HttpContext h) =>
		{
			var moi = Qui(h);
			return moi.Carte with { Roles = moi.Roles, RiotId = moi.Carte.RiotId ?? moi.RiotId, Choix = ChoixCarte };
		});
		g.MapPut("moi/carte-joueur", (HttpContext h, CarteJoueur carte) =>
		{
			var moi = Qui(h);
			foreach (var (valeur, permis, champ) in new[] { (carte.Serveur, ChoixCarte.Serveurs, "serveur"), (carte.PostePrincipal, ChoixCarte.Postes, "postePrincipal"),
				(carte.PosteSecondaire, ChoixCarte.Postes, "posteSecondaire"), (carte.RangActuel, ChoixCarte.Rangs, "rangActuel"), (carte.MeilleurRang, ChoixCarte.Rangs, "meilleurRang") })
				if (valeur is not null && !permis.Contains(valeur)) throw new Refus("choix_invalide", $"Choix inconnu : {valeur}.", 400, champ);
			if (carte.RiotId is { } rid && !Regex.IsMatch(rid, @"^[^#]{3,16}#[^#]{2,5}$")) throw new Refus("riot_id_invalide", "Ce Riot ID est incomplet (il faut Nom#TAG).", 400, "riotId");
			if (carte.Roles is { Count: > 0 } roles) (moi.Roles, moi.RolesChoisis) = ([.. roles], true);
			moi.Carte = carte with { Roles = null, Choix = null, MisAJourLe = DateTimeOffset.UtcNow };
			if (carte.RiotId is not null) (moi.RiotId, moi.Serveur) = (carte.RiotId, carte.Serveur switch { "euw" => "euw1", "eune" => "eun1", _ => "na1" });
			return moi.Carte with { Roles = moi.Roles, Choix = ChoixCarte };
		});

		g.MapPost("comptes/apercus", (JsonObject o) =>
			(o["jetons"]?.AsArray() ?? []).Select((j, i) =>
				Sessions.TryGetValue((string?)j ?? "", out var s) && s.ExpireLe > DateTimeOffset.UtcNow && Membre(s.Compte) is var c
					? new ApercuCompte(i, true, c.Id, c.NomUtilisateur, c.NomAffiche, null, Matricule: Matricule(c), Actif: true)
					: new ApercuCompte(i, false)).ToList());

		g.MapPost("app/installation", (JsonObject o) =>
		{
			var id = (string?)o["installation"] ?? "";
			Installations[id] = ((string?)o["version"] ?? "", (string?)o["os"] ?? "", DateTimeOffset.UtcNow, false);
			return Results.NoContent();
		});
		g.MapPost("app/ping", (JsonObject o) =>
		{
			var id = (string?)o["installation"] ?? "";
			var avant = Installations.GetValueOrDefault(id);
			Installations[id] = (avant.Version ?? "", avant.Os ?? "", DateTimeOffset.UtcNow, (bool?)o["actif"] ?? false);
			return Results.NoContent();
		});
		g.MapGet("app/en-ligne", Presence);
	}

	static readonly ChoixCarteJoueur ChoixCarte = new(["na", "euw", "eune", "other"], ["top", "jungle", "mid", "adc", "support", "fill"],
		["unranked", "iron", "bronze", "silver", "gold", "platinum", "emerald", "diamond", "master", "grandmaster", "challenger"], ["en", "fr"]);

	sealed record CodeDefi(string Defi, string Code, bool FaireConfiance, Appareil? Appareil);

	ReponseConnexion Ouvrir(Compte c, string rester, Appareil appareil)
	{
		var jeton = Convert.ToHexString(RandomNumberGenerator.GetBytes(24)).ToLowerInvariant();
		var expire = DateTimeOffset.UtcNow + (rester == "24h" ? TimeSpan.FromHours(24) : rester == "30j" ? TimeSpan.FromDays(30) : TimeSpan.FromDays(7));
		Sessions[jeton] = new SessionOuverte(jeton, c.Id, appareil, DateTimeOffset.UtcNow, expire);
		return new ReponseConnexion(jeton, expire, MoiDe(c), AppOfficielle: true);
	}

	static string Matricule(Compte c) => $"{c.InscritLe.Year}-{c.Id / 100 % 10000:0000}-{c.Id % 100:0000}";

	/// <summary>Le profil du compte connecté, au format de GET /moi.</summary>
	public Moi MoiDe(Compte c)
	{
		var equipe = EquipeDe(c);
		return new Moi(c.Id, c.NomUtilisateur, c.NomAffiche, "", c.Courriel, c.Langue, Matricule(c), c.Roles, c.RolesChoisis, [],
			new MoiRiot(c.RiotId is not null, c.RiotId is not null, c.RiotId!, null!, c.Serveur), new MoiDiscord(c.Discord is not null, c.Discord!, true),
			c.DeuxFacteurs, new Forfait("gratuit", null), c.Jetons, new Compteurs(c.Notifications.Count(n => n.LueLe is null), InvitationsDe(c).Count), equipe is null ? null! : Resume(equipe),
			[
				new("roles", "Dis-nous qui tu es", c.RolesChoisis, false),
				new("riot", "Lier ton compte Riot", c.RiotId is not null, false),
				new("discord", "Lier ton compte Discord", c.Discord is not null, false),
				new("fiche", "Remplir ta fiche de joueur", c.Carte.PostePrincipal is not null, false),
				new("equipe", "Créer ou rejoindre une équipe", equipe is not null, false),
				new("2fa", "Activer la double authentification", c.DeuxFacteurs, Optionnelle: true),
			],
			c.Admin, EvenementEnDirect(), c.RegionFiscale, c.Habite, AccesApp: !AccesRestreint || AccesPermis.Contains(c.Id), Titre: c.Titre, Aidant: c.Aidant);
	}

	// ---- Second facteur : TOTP (RFC 6238, 30 s, 6 chiffres) et codes de secours ----

	const string Base32 = "ABCDEFGHIJKLMNOPQRSTUVWXYZ234567";

	static List<string> NouveauxCodes(Compte c) =>
		c.CodesSecours = [.. Enumerable.Range(0, 8).Select(_ => $"{RandomNumberGenerator.GetInt32(1000, 10000)}-{RandomNumberGenerator.GetInt32(1000, 10000)}")];

	/// <summary>Le code de l'application d'authentification, à une période près ; ou un code de secours, qui ne sert qu'une fois.</summary>
	static bool CodeJuste(Compte c, string? code, bool secours)
	{
		code = code?.Trim() ?? "";
		if (secours && c.CodesSecours.Remove(code)) return true;
		if (c.Secret2fa is null || !Regex.IsMatch(code, "^[0-9]{6}$")) return false;
		var pas = DateTimeOffset.UtcNow.ToUnixTimeSeconds() / 30;
		return new[] { pas - 1, pas, pas + 1 }.Any(p => CodeTotp(c.Secret2fa, p) == code);
	}

	public static string CodeTotp(string secret, long pas)
	{
		var cle = new List<byte>();
		int tampon = 0, bits = 0;
		foreach (var ch in secret)
		{
			tampon = tampon << 5 | Base32.IndexOf(ch);
			if ((bits += 5) >= 8) cle.Add((byte)(tampon >> (bits -= 8)));
		}
		var h = HMACSHA1.HashData(cle.ToArray(), BitConverter.GetBytes(System.Net.IPAddress.HostToNetworkOrder(pas)));
		var o = h[^1] & 0xf;
		return ((((h[o] & 0x7f) << 24) | (h[o + 1] << 16) | (h[o + 2] << 8) | h[o + 3]) % 1_000_000).ToString("000000");
	}
}
