namespace garnevan.sydario.com.Services.Api;

/// <summary>Verrou de la plateforme, avec sa raison quand il est actif.</summary>
public sealed record Verrou(bool Actif, string?Raison);
