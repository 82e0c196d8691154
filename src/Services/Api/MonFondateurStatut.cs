/*
 * Three immutable records describe the founder status exchanged as JSON, each property tied to its
 * camelCase key by System.Text.Json attributes. The top record nests an optional organisation and
 * optional Discord settings.
 */
using System.Text.Json.Serialization;

namespace garnevan.sydario.com.Services.Api;

/// <summary>Système Fondateur — statut pour l'utilisateur connecté.</summary>
public sealed record MonFondateur(
    [property: JsonPropertyName("fondateur")] bool Fondateur,
    [property: JsonPropertyName("organisation")] OrganisationFondateur? Organisation,
    [property: JsonPropertyName("lienInscription")] string? LienInscription,
    [property: JsonPropertyName("codeInscription")] string? CodeInscription,
    [property: JsonPropertyName("discord")] DiscordFondateur? Discord);

/// <summary>
/// Id is a non-nullable long, so if the key is missing during deserialization it becomes 0 rather
/// than null.
/// </summary>
public sealed record OrganisationFondateur(
    [property: JsonPropertyName("id")] long Id,
    [property: JsonPropertyName("nom")] string? Nom,
    [property: JsonPropertyName("tag")] string? Tag,
    [property: JsonPropertyName("slug")] string? Slug);

public sealed record DiscordFondateur(
    [property: JsonPropertyName("serveur")] string? Serveur,
    [property: JsonPropertyName("salonNouvelles")] string? SalonNouvelles);
