/*
 * Record that System.Text.Json binds to a JSON object's "nom" string and "maison" boolean.
 */
using System.Text.Json.Serialization;

namespace garnevan.sydario.com.Services.Api;

public sealed record OrganisateurIronman(
    [property: JsonPropertyName("nom")] string Nom,
    [property: JsonPropertyName("maison")] bool Maison);
