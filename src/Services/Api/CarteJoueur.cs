/*
 * Immutable record for a player card; each parameter defaults to null, so callers can set only the
 * fields they have.
 */
namespace garnevan.sydario.com.Services.Api;

public sealed record CarteJoueur(
    string? RiotId = null,
    string? Serveur = null,
    string? PostePrincipal = null,
    string? PosteSecondaire = null,
    string? RangActuel = null,
    string? MeilleurRang = null,
    IReadOnlyList<string>? Langues = null,
    DateTimeOffset? MisAJourLe = default,
    IReadOnlyList<string>? Roles = null,
    ChoixCarteJoueur? Choix = null);
