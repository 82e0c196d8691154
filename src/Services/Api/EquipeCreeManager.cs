/*
 * Binds one JSON object to an immutable positional record, and each attribute fixes the camelCase
 * key that is read or written.
 */
using System.Text.Json.Serialization;

namespace garnevan.sydario.com.Services.Api;

/// <summary>
/// CodeInvitation and DemandeOrganisation are nullable, so callers must check them before use.
/// </summary>
public sealed record EquipeCreeManager(
    [property: JsonPropertyName("equipe")] EquipeResume Equipe,
    [property: JsonPropertyName("role")] string Role,
    [property: JsonPropertyName("enAttenteDeCapitaine")] bool EnAttenteDeCapitaine,
    [property: JsonPropertyName("codeInvitation")] string? CodeInvitation,
    [property: JsonPropertyName("demandeOrganisation")] long? DemandeOrganisation);
