// Version de l'application et compteur associe.

namespace garnevan.sydario.com.Services.Api;

/// <summary>
/// Equality requires both Version, compared ordinally, and N to match.
/// </summary>
public sealed record VersionApp(string Version, int N);
