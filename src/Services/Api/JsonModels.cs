/*
 * Immutable records with value equality group integer cent amounts, read-only lists and optional
 * channel fields, and hold no logic of their own.
 */
namespace garnevan.sydario.com.Services.Api;

/// <summary>
/// Every amount is an int count of cents, and nothing here enforces how the five amounts relate to
/// each other.
/// </summary>
public sealed record TotauxDons(
    int DonneCents,
    int FraisStripeCents,
    int TaxesCents,
    int NetCents,
    int VerseCents);

public sealed record RegistreDons(
    TotauxDons Total,
    IReadOnlyList<DonRegistre> Dons);

public sealed record PageSoutenir(
    string? Image,
    IReadOnlyList<Organisme> Organismes,
    IReadOnlyList<CommanditaireSite> Commanditaires,
    IReadOnlyList<Emploi> Emplois,
    IReadOnlyList<MaCandidature> MesCandidatures);

public sealed record ChaineJoueur(
    string? Plateforme,
    string? Url,
    string? Cle,
    string? Lecteur,
    bool? EnDirect,
    string? Titre);

public sealed record ChaineService(
    string? Url,
    bool? Verifie);

/// <summary>
/// Each of the four service slots may be null on its own.
/// </summary>
public sealed record ChainesParService(
    ChaineService? Twitch,
    ChaineService? Kick,
    ChaineService? Youtube,
    ChaineService? Facebook);
