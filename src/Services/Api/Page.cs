namespace garnevan.sydario.com.Services.Api;

/// <summary>Une page curseur : les éléments et le curseur opaque de la page suivante.</summary>
public sealed record Page<T>(IReadOnlyList<T> Elements, string? CurseurSuivant);
