namespace garnevan.sydario.com.Services.Api;

/// <summary>
/// Une entrée du Cup (inscription d'une équipe dans une division), avec le tally (la
/// composition déclarée).
/// </summary>
public sealed record EntreeCup(string Division, string Tally, [property: System.Text.Json.Serialization.JsonPropertyName("created_at")] long CreatedAt, int? Pos);
