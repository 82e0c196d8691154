using System.Text.Json.Serialization;

namespace garnevan.sydario.com.Services.Api;

/// <summary>Corps de la demande qui ouvre un try-out ou une revue.</summary>
public sealed record NouveauTryout(
    [property: JsonPropertyName("equipe")]       long Equipe,
    [property: JsonPropertyName("joueur")]       string Joueur,
    [property: JsonPropertyName("format")]       string Format,
    [property: JsonPropertyName("objectifs")]    IReadOnlyList<string> Objectifs,
    [property: JsonPropertyName("garder_sous")] string GarderSous);
