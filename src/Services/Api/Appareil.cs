using System.Text.Json;
using System.Text.Json.Serialization;

namespace garnevan.sydario.com.Services.Api;

/// <summary>Appareil (<c>Comptes.md</c>) ; <c>Empreinte</c> est facultative.</summary>
public sealed record Appareil(string Id, string Nom, string? Empreinte = null);
