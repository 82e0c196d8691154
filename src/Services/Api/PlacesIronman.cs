/*
 * Record bound from JSON that holds two counts, a "unite" string, a "texte" string and the
 * "peuDePlaces" flag.
 */
using System.Text.Json.Serialization;

namespace garnevan.sydario.com.Services.Api;

/// <summary>
/// Restantes alone is nullable, so a null or absent "restantes" reads as null while a missing
/// "total" becomes 0.
/// </summary>
public sealed record PlacesIronman(
    [property: JsonPropertyName("total")] int Total,
    [property: JsonPropertyName("unite")] string Unite,
    [property: JsonPropertyName("restantes")] int? Restantes,
    [property: JsonPropertyName("texte")] string Texte,
    [property: JsonPropertyName("peuDePlaces")] bool PeuDePlaces);
