/*
 * Immutable positional records that hold API event data, so two instances with equal fields
 * compare equal.
 */
using System.Text.Json;
using System.Text.Json.Serialization;

namespace garnevan.sydario.com.Services.Api;

/// <summary>
/// Saturday and Start are nullable, so either date may be absent.
/// </summary>
public sealed record SaisonSemaine(int Season, int Quarter, int Week,
    string Kind, DateTimeOffset? Saturday, DateTimeOffset? Start);

public sealed record EtatMastodon(bool PeutPublier, bool DejaAnnonce);

public sealed record StatistiquesMatch(int Tour, int Idx, string Page);

public sealed record ReponseActionEvenement(bool Ok, string Message, string? Selection, EtatCupDirect Etat);

/// <summary>
/// StartedAt and AnsweredAt bind to the JSON keys started_at and answered_at; AnsweredAt becomes
/// null when that key is missing or null.
/// </summary>
public sealed record AppelCapitaine(string State,
    string Division,
    [property: JsonPropertyName("started_at")] long StartedAt,
    [property: JsonPropertyName("answered_at")] long? AnsweredAt);

public sealed record DemandeRemplacementCup(
    long Id,
    string Name,
    string Tag);
