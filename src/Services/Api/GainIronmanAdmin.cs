/*
 * Record bound to JSON by System.Text.Json. It nests a CompetitionRef under "competition" and a
 * PrixIronman under "montant".
 */
using System.Text.Json.Serialization;

namespace garnevan.sydario.com.Services.Api;

/// <summary>
/// Only VerseLe and Interac are declared nullable, and a key missing from the JSON leaves its
/// member at its default value.
/// </summary>
public sealed record GainIronmanAdmin(
    [property: JsonPropertyName("id")] long Id,
    [property: JsonPropertyName("competition")] CompetitionRef Competition,
    [property: JsonPropertyName("joueur")] string Joueur,
    [property: JsonPropertyName("place")] int Place,
    [property: JsonPropertyName("montant")] PrixIronman Montant,
    [property: JsonPropertyName("statut")] string Statut,
    [property: JsonPropertyName("verseLe")] DateTimeOffset? VerseLe,
    [property: JsonPropertyName("interac")] string? Interac);
