using garnevan.sydario.com.Services;

namespace garnevan.sydario.com.Services.Api;

/// <summary>
/// Record equality compares the lists by reference, not by their contents.
/// </summary>
public sealed record Moi(long Id, string NomUtilisateur, string NomAffiche, string Avatar,
    string Courriel, string Langue, string Matricule, IReadOnlyList<string> Roles,
    bool RolesChoisis, IReadOnlyList<DocumentASigner> DocumentsASigner, MoiRiot Riot,
    MoiDiscord Discord, bool DeuxFacteurs, Forfait Forfait, int Jetons, Compteurs Compteurs,
    EquipeResume EquipeActive, IReadOnlyList<Etape> Etapes, string Admin,
    bool EvenementEnDirect, string RegionFiscale, string Habite, string? CoachMin = null,
    string? CoachMax = null, string? NiveauLangue = null, bool? AppOfficielle = null,
    bool? OrdinateurPartageAConfirmer = null, bool? AccesApp = null, string? Titre = null,
    string? MatriculeBrut = null, string? Cohorte = null, string? Aidant = null)
{
    /// <summary>
    /// A whitespace-only display name still wins over the user name, because only null or empty
    /// falls back.
    /// </summary>
    public string Nom => !string.IsNullOrEmpty(NomAffiche) ? NomAffiche : NomUtilisateur;

    /// Compte cree via Discord uniquement : le courriel interne est un
    /// identifiant technique (@invalid.test), pas une adresse reelle.
    public bool CourrielDiscord =>
        Courriel.EndsWith("@invalid.test", StringComparison.OrdinalIgnoreCase);

    /// Courriel a afficher : la chaine technique est masquee.
    public string CourrielAffiche => CourrielDiscord ? T.X("Connecté avec Discord") : Courriel;

    /// <summary>
    /// With no steps, or no completed "certification" step, this is false.
    /// </summary>
    public bool Certifie => Etapes.Any(e => e.Cle == "certification" && e.Faite);

    /// <summary>
    /// A null or empty plan name counts as unpaid, and so does exactly "gratuit", compared
    /// case-sensitively; any other name counts as paid.
    /// </summary>
    public bool ForfaitPayant => Forfait.Nom is { Length: > 0 } f && f != "gratuit";

    /// Nom public de l'utilisateur : le Riot ID en priorite, puis le pseudo
    /// Discord, puis le nom du compte.
    public string NomPublic =>
        Riot.RiotId is { Length: > 0 } rid ? rid :
        Discord.Nom is { Length: > 0 } dn ? dn :
        Nom;

    /// Peut demarrer une equipe : Discord lie ET compte Riot verifie, sauf pour
    /// les roles d'encadrement (coach, streamer, manager, fondateur) qui peuvent
    /// travailler sans Riot. Aucun forfait requis.
    public bool PeutFaireEquipe => Discord.Lie && (Riot.Verifie || (Roles.Count > 0 && Roles.All(r => r is "coach" or "streamer" or "manager" or "fondateur")));
}
