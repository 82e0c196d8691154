// Stand-in du serveur BRIBERIX : le monde en mémoire que ses routes lisent et changent, semé au
// démarrage (quelques membres dont l'administrateur, deux équipes, une organisation). Chaque
// domaine de routes tient sa part du monde dans son propre fichier (partial class Monde).
using garnevan.sydario.com.Services.Api;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Routing;

namespace ServeurBriberix;

/// <summary>Un compte membre, tel que le serveur le garde.</summary>
public sealed partial class Compte
{
	public long Id;
	public string NomUtilisateur = "", NomAffiche = "", Courriel = "", MotDePasse = "", Prenom = "", Nom = "";
	public List<string> Roles = [];
	public bool RolesChoisis;
	/// <summary>Le grade d'administration : « aucun » ou « complet ».</summary>
	public string Admin = "aucun";
	public string? Secret2fa;
	public bool DeuxFacteurs;
	public List<string> CodesSecours = [];
	public CarteJoueur Carte = new();
	public string? RiotId;
	public string Serveur = "na1";
	public string? Discord;
	public int Jetons;
	public string Langue = "fr", RegionFiscale = "QC", Habite = "quebec";
	public string? Titre, Aidant;
	public HashSet<string> Empreintes = [];
	public DateTimeOffset InscritLe = DateTimeOffset.UtcNow;
}

/// <summary>Une équipe : son nom, son capitaine, ses membres (id → rôle).</summary>
public sealed partial class Equipe
{
	public long Id;
	public string Slug = "", Nom = "", Tag = "", Description = "", Cup = "";
	public long? Capitaine;
	public long? Organisation;
	public Dictionary<long, string> Membres = [];
	public DateTimeOffset CreeeLe = DateTimeOffset.UtcNow;
}

/// <summary>Une organisation (un ordre) : ses équipes et ses administrateurs.</summary>
public sealed partial class Organisation
{
	public long Id;
	public string Slug = "", Nom = "", Tag = "", Description = "";
	public long Fondateur;
	public HashSet<long> Admins = [];
}

/// <summary>Une session ouverte : le compte et l'appareil qui la portent.</summary>
public sealed record SessionOuverte(string Jeton, long Compte, Appareil Appareil, DateTimeOffset Debut, DateTimeOffset ExpireLe);

public sealed partial class Monde
{
	/// <summary>Le mot de passe de chaque compte semé.</summary>
	public const string MotDePasseSeme = "briberix2026";

	public readonly List<Compte> Membres = [];
	public readonly List<Equipe> Equipes = [];
	public readonly List<Organisation> Organisations = [];
	public readonly Dictionary<string, SessionOuverte> Sessions = [];
	long _prochain = 100;

	/// <summary>Un identifiant neuf, unique dans tout le monde.</summary>
	public long NouvelId() => ++_prochain;

	public Monde()
	{
		var admin = Semer("sydario", "Sydario", AdminCompilationCourriel, "Syd", "Ario", ["joueur", "manager"]);
		admin.Admin = "complet";
		var hibou = Semer("hibou_gris", "Hibou Gris", "hibou@briberix.test", "Hugo", "Gris", ["joueur"]);
		var renard = Semer("renard_roux", "Renard Roux", "renard@briberix.test", "Rose", "Roux", ["joueur"]);
		var loup = Semer("loup_blanc", "Loup Blanc", "loup@briberix.test", "Louis", "Blanc", ["joueur", "coach"]);
		var chouette = Semer("chouette", "Chouette", "chouette@briberix.test", "Chloé", "Hulotte", ["joueur", "streamer"]);
		Semer("corbeau", "Corbeau", "corbeau@briberix.test", "Camille", "Noir", ["joueur"]);
		var ordre = new Organisation { Id = NouvelId(), Slug = "le-clan-modele", Nom = "Le Clan Modèle", Tag = "LCM", Description = "L'organisation de la communauté.", Fondateur = admin.Id, Admins = [admin.Id] };
		Organisations.Add(ordre);
		Equipes.Add(new Equipe { Id = NouvelId(), Slug = "les-hiboux", Nom = "Les Hiboux", Tag = "HIB", Cup = "division_toxique", Capitaine = hibou.Id, Organisation = ordre.Id, Membres = { [hibou.Id] = "capitaine", [renard.Id] = "joueur" } });
		Equipes.Add(new Equipe { Id = NouvelId(), Slug = "la-meute", Nom = "La Meute", Tag = "MEU", Cup = "division_ultra_toxique", Capitaine = loup.Id, Organisation = ordre.Id, Membres = { [loup.Id] = "capitaine", [chouette.Id] = "joueur" } });
		Semer();
	}

	/// <summary>Le courriel du propriétaire, que vérifie la page de compilation de l'administration.</summary>
	public const string AdminCompilationCourriel = garnevan.sydario.com.Components.Pages.AdminCompilation.CourrielProprietaire;

	Compte Semer(string nom, string affiche, string courriel, string prenom, string famille, List<string> roles)
	{
		var c = new Compte
		{
			Id = NouvelId(), NomUtilisateur = nom, NomAffiche = affiche, Courriel = courriel, MotDePasse = MotDePasseSeme,
			Prenom = prenom, Nom = famille, Roles = roles, RolesChoisis = true, InscritLe = DateTimeOffset.UtcNow.AddDays(-Membres.Count * 30 - 10),
		};
		Membres.Add(c);
		return c;
	}

	/// <summary>Sème la part de chaque domaine, une fois les membres, les équipes et l'organisation en place.</summary>
	void Semer()
	{
		SemerAdministration();
		SemerCompetition();
		SemerEchanges();
		SemerBourse();
		SemerAmis();
		SemerDiffusions();
		SemerEquipes();
	}
	partial void SemerAdministration();
	partial void SemerCompetition();
	partial void SemerEchanges();
	partial void SemerBourse();
	partial void SemerEquipes();

	/// <summary>Les routes de chaque domaine, sous /api/app/v1/.</summary>
	public void Routes(RouteGroupBuilder g)
	{
		RoutesIdentite(g);
		RoutesAdministration(g);
		RoutesCompetition(g);
		RoutesEchanges(g);
		RoutesComptesLies(g);
		RoutesDonnees(g);
		RoutesBourse(g);
		RoutesVideos(g);
		RoutesAmis(g);
		RoutesDiffusions(g);
		RoutesFlux(g);
		RoutesEquipes(g);
	}
	partial void RoutesFlux(RouteGroupBuilder g);
	partial void RoutesAdministration(RouteGroupBuilder g);
	partial void RoutesCompetition(RouteGroupBuilder g);
	partial void RoutesEchanges(RouteGroupBuilder g);
	partial void RoutesEquipes(RouteGroupBuilder g);

	// ---- Qui parle ------------------------------------------------------

	/// <summary>Le compte dont le jeton accompagne la requête ; sinon, 401.</summary>
	public Compte Qui(HttpContext c)
	{
		var entete = c.Request.Headers.Authorization.ToString();
		if (entete.StartsWith("Bearer ") && Sessions.TryGetValue(entete[7..], out var s) && s.ExpireLe > DateTimeOffset.UtcNow)
			return Membres.First(m => m.Id == s.Compte);
		throw new Refus("non_connecte", "Ta session a expiré. Reconnecte-toi.", 401);
	}

	/// <summary>Ferme les sessions du compte, sauf celle du jeton donné.</summary>
	public void FermerSessions(long compte, string? sauf = null)
	{
		foreach (var s in Sessions.Values.Where(s => s.Compte == compte && s.Jeton != sauf).ToList()) Sessions.Remove(s.Jeton);
	}

	/// <summary>Le compte, s'il a le grade d'administration complet ; sinon, 403.</summary>
	public Compte Administrateur(HttpContext c)
	{
		var moi = Qui(c);
		if (moi.Admin != "complet") throw new Refus("admin_requis", "Réservé aux administrateurs.", 403);
		return moi;
	}

	public Compte Membre(long id) => Membres.FirstOrDefault(m => m.Id == id) ?? throw new Refus("introuvable", "Ce membre n'existe pas.", 404);
	public Compte? MembreNomme(string nom) => Membres.FirstOrDefault(m => string.Equals(m.NomUtilisateur, nom, StringComparison.OrdinalIgnoreCase) || string.Equals(m.RiotId, nom, StringComparison.OrdinalIgnoreCase));
	public Equipe Equipe(long id) => Equipes.FirstOrDefault(e => e.Id == id) ?? throw new Refus("introuvable", "Cette équipe n'existe pas.", 404);
	public Organisation Organisation(long id) => Organisations.FirstOrDefault(o => o.Id == id) ?? throw new Refus("introuvable", "Cette organisation n'existe pas.", 404);
	/// <summary>L'équipe active du compte (moi/equipe-active), sinon la première des siennes.</summary>
	public Equipe? EquipeDe(Compte c) => Equipes.FirstOrDefault(e => e.Id == c.EquipeActive && e.Membres.ContainsKey(c.Id)) ?? Equipes.FirstOrDefault(e => e.Membres.ContainsKey(c.Id));

	// ---- Les résumés, au format de l'application -------------------------

	public JoueurResume Resume(Compte c) => new(c.Id, c.NomUtilisateur, c.NomAffiche, null, c.RiotId is null ? null : new RiotResume(c.RiotId, "", c.Serveur, true), null, false, c.Discord is not null);

	public EquipeResume Resume(Equipe e) => new(e.Id, e.Slug, e.Nom, e.Tag, null, e.Cup, e.Membres.Count, e.Membres.Count >= 5, e.Recrute, e.Recrute && e.Besoins.Count > 0,
		Organisation: e.Organisation is { } o ? Resume(Organisation(o)) : null);

	public OrganisationResume Resume(Organisation o) => new(o.Id, o.Slug, o.Nom, o.Tag, null);

	public static string Slug(string nom) => string.Concat(nom.Trim().ToLowerInvariant().Normalize(System.Text.NormalizationForm.FormD)
		.Where(ch => char.IsAsciiLetterOrDigit(ch) || ch is ' ' or '-').Select(ch => ch == ' ' ? '-' : ch));
}
