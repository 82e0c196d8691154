/*
 * Record pairing an integer "cents" value with a "devise" string, so the amount stays an int.
 */
using System.Text.Json.Serialization;

namespace garnevan.sydario.com.Services.Api;

public sealed record PrixIronman(
    [property: JsonPropertyName("cents")] int Cents,
    [property: JsonPropertyName("devise")] string Devise);
