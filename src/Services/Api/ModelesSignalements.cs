/*
 * Immutable records for API data: a match fair-play report with both people involved and any
 * organiser decision, plus organisations and the tournaments they created. They hold values only
 * and carry no logic.
 */
using System.Net.Http.Json;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace garnevan.sydario.com.Services.Api;

/// <summary>Un signalement de fair-play d'un match (et la réponse de l'organisateur, lue sur l'espace orga).</summary>
public sealed record SignalementMatch(
    long Id, string Sorte, string Match, string Role,
    PersonneSignalement Joueur, PersonneSignalement Par,
    string Motif, string MotifLibelle, int? Minute, string? Details,
    string Statut, string StatutLibelle,
    string? Decision, DateTimeOffset? Le, DateTimeOffset? DecideLe);

/// <summary>
/// Here TournoisCrees is a count only.
/// </summary>
public sealed record OrganisationTrouvee(long Id, string Slug, string Nom, string? Tag, bool Gratuit, int TournoisCrees);

public sealed record TournoiCree(long Id, string Nom, string Etat, DateTimeOffset? Debut);

/// <summary>
/// Unlike OrganisationTrouvee, TournoisCrees holds the tournaments themselves.
/// </summary>
public sealed record OrganisationListe(long Id, string Slug, string Nom, string? Tag, bool Gratuit, bool Maison, IReadOnlyList<TournoiCree> TournoisCrees);
