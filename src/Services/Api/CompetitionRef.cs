/*
 * Immutable record that System.Text.Json binds to a JSON object's "id" number and optional "nom"
 * string.
 */
using System.Text.Json.Serialization;

namespace garnevan.sydario.com.Services.Api;

public sealed record CompetitionRef(
    [property: JsonPropertyName("id")] long Id,
    [property: JsonPropertyName("nom")] string? Nom);
