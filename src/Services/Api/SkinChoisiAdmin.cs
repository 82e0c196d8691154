/*
 * Record whose four members are all nullable, so any of its JSON keys may be null or absent.
 */
using System.Text.Json.Serialization;

namespace garnevan.sydario.com.Services.Api;

public sealed record SkinChoisiAdmin(
    [property: JsonPropertyName("champion")] string? Champion,
    [property: JsonPropertyName("skin")] int? Skin,
    [property: JsonPropertyName("name")] string? Name,
    [property: JsonPropertyName("rp")] int? Rp);
