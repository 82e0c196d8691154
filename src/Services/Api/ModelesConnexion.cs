/*
 * Records for the sign-in exchange: a direct sign-in reply with optional help contacts, a Discord
 * sign-in request, its start data, and a Discord status that converts into the same reply shape.
 */
namespace garnevan.sydario.com.Services.Api;

public sealed record ReponseConnexion(
    string Jeton,
    DateTimeOffset? ExpireLe,
    Moi Utilisateur,
    bool DeuxFacteurs = false,
    string? Defi = null,
    bool? AppOfficielle = null,
    string? Recuperation = null,
    AideConnexion? Aide = null);

public sealed record AideConnexion(string Courriel, string Discord);

public sealed record DemandeDiscord(
    Appareil Appareil,
    string Rester,
    string Langue,
    string Source = "app",
    string? Parrain = null,
    string? Justification = null);

public sealed record DemarrageDiscord(
    string Url,
    string Etat,
    DateTimeOffset? ExpireLe,
    string Conditions,
    string Confidentialite);

public sealed record StatutDiscord(
    string Statut,
    string? Message = null,
    bool NouveauCompte = false,
    string? Jeton = null,
    DateTimeOffset? ExpireLe = null,
    Moi? Utilisateur = null,
    bool? AppOfficielle = null,
    string? Defi = null,
    string? Recuperation = null)
{
    /// <summary>
    /// DeuxFacteurs becomes true only when Statut is "deux_facteurs", and Aide stays null. The !
    /// marks only silence null warnings, so a status lacking Jeton or Utilisateur yields a reply
    /// holding nulls.
    /// </summary>
    public ReponseConnexion EnConnexion()
        => new(Jeton!, ExpireLe, Utilisateur!, Statut == "deux_facteurs", Defi, AppOfficielle, Recuperation);
}
