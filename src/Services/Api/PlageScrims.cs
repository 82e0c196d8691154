namespace garnevan.sydario.com.Services.Api;

/// <summary>
/// Plage de disponibilité pour les scrims.
/// </summary>
public sealed record PlageScrims(bool Accepte, string?De, string?A);
