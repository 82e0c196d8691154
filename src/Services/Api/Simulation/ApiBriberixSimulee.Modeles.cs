/*
 * Mutable classes holding the simulated API's in-memory state: players, team members, teams,
 * organisations and notifications. Their fields are public and set directly by the simulation
 * code, with empty strings and lists as defaults so reads never meet null collections.
 */
namespace garnevan.sydario.com.Services.Api.Simulation;

/// <summary>Joueur en mémoire.</summary>
sealed class JoueurS
{
    public long Id;
    public string Nom = "", Affiche = "", Serveur = "na1", Palier = "", Division = "";
    public long Niveau = 120;
    /// <summary>
    /// Recherche is compared with "equipe", "joueurs" and "les_deux" when building the search
    /// board; Poste and PosteAlt both count for the post filter there.
    /// </summary>
    public string FlexPalier = "", FlexDivision = "", Poste = "", PosteAlt = "", Recherche = "";
    /// <summary>
    /// Protection makes the profile answer "not found" to everyone but the player.
    /// </summary>
    public bool Verifie, Protection;
    public int Points, Victoires, Defaites;
    public string? Puuid;
    public string? RiotId;
    public int Icone;
    public string Banniere = "";
    public List<string> Favoris = [], Detestes = [];
    public bool Certifie;
    public string? Discord;
    /// <summary>
    /// When false, the Discord value is shown only on the player's own profile.
    /// </summary>
    public bool DiscordVisible;
    public string Presentation = "", Disponibilite = "";
}

/// <summary>Membre d'une équipe en mémoire.</summary>
sealed class MembreS
{
    public long JoueurId;
    public bool Capitaine, Invite;
    public string Role = "main";
    public DateTimeOffset Arrive;
}

/// <summary>Équipe en mémoire.</summary>
sealed class EquipeS
{
    public long Id;
    public string Slug = "", Nom = "", Tag = "", Description = "", Cup = "division_toxique";
    /// <summary>
    /// Teams with an OrgId put that organisation on their members' profiles.
    /// </summary>
    public long? OrgId;
    public bool Recrute = true;
    public List<MembreS> Membres = [];
    /// <summary>
    /// A team shows on the search board only while Besoins holds at least one entry.
    /// </summary>
    public List<string> Horaire = [], Objectifs = [], Besoins = [];
    public string EloMin = "", EloMax = "", Attentes = "";
    public PlageScrims Scrims = new(true, "19:00", "23:00");
    public string Code = "", Webhook = "";
    public int Tier;
    public string? Logo;
    public Dictionary<long, DateTimeOffset> Invitations = [], Demandes = [];
    public List<(long JoueurId, long ParId, DateTimeOffset Le)> Bannis = [];
    public List<Annonce> Annonces = [];
    public List<(long Joueur, string Evenement, long? Acteur, DateTimeOffset Quand)> Historique = [];
}

/// <summary>Organisation en mémoire.</summary>
sealed class OrgS
{
    public long Id, ChefId;
    public string Slug = "", Nom = "", Tag = "", Description = "", Code = "";
    public Represente Represente;
    public List<long> Joueurs = [];
    public HashSet<long> InvitationsEquipes = [], InvitationsJoueurs = [], Demandes = [];
    public List<Annonce> Annonces = [];
    public string Webhook = "";
    public string Charte = "", PagePresentation = "";
    public List<(long Id, string Nom, string? Image, DateTimeOffset Le, string Statut, HashSet<long> EquipesInscrites)> Tournois = [];
}

/// <summary>Notification en mémoire.</summary>
sealed class NotificationS
{
    public long Id;
    public string Titre = "", Corps = "";
    public LienApp Lien;
    public DateTimeOffset Le;
    public DateTimeOffset? Lue;
}
