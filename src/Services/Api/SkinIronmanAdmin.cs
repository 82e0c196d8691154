/*
 * Record binding a nested CompetitionRef, a "joueur" string, an optional "valeurMaxRp" int and a
 * "statut" string.
 */
using System.Text.Json.Serialization;

namespace garnevan.sydario.com.Services.Api;

/// <summary>
/// Choix is null when the "choix" key is null or absent; otherwise it holds a SkinChoisiAdmin.
/// </summary>
public sealed record SkinIronmanAdmin(
    [property: JsonPropertyName("competition")] CompetitionRef Competition,
    [property: JsonPropertyName("joueur")] string Joueur,
    [property: JsonPropertyName("valeurMaxRp")] int? ValeurMaxRp,
    [property: JsonPropertyName("choix")] SkinChoisiAdmin? Choix,
    [property: JsonPropertyName("statut")] string Statut);
