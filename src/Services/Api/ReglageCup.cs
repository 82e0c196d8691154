/*
 * Holds three optional cup settings, each null by default, read and written as JSON under the
 * names its attributes fix.
 */
using System.Text.Json.Serialization;

namespace garnevan.sydario.com.Services.Api;

public sealed record ReglageCup(bool? Actif = null, string? Inscriptions = null, bool? ALAffiche = null)
{
    [JsonPropertyName("actif")]
    public bool? Actif { get; init; } = Actif;

    [JsonPropertyName("inscriptions")]
    public string? Inscriptions { get; init; } = Inscriptions;

    /// <summary>
    /// Keeps the capital L; the default camel-case policy would produce "alAffiche".
    /// </summary>
    [JsonPropertyName("aLAffiche")]
    public bool? ALAffiche { get; init; } = ALAffiche;
}
