/*
 * Immutable records that System.Text.Json reads from or writes to JSON, with each property bound
 * to the exact camelCase key in its JsonPropertyName attribute, so renaming a C# property leaves
 * the wire format unchanged. Three records hold nested data: VersionsOuvertes carries a list of
 * VersionOuverte, MembreEtapes a list of EtapeRestante, and ClientRiot an optional
 * CompteClientLie.
 */
using System.Text.Json.Serialization;

namespace garnevan.sydario.com.Services.Api;

public sealed record VersionsOuvertes(
    [property: JsonPropertyName("derniere")] string Derniere,
    [property: JsonPropertyName("versionMinimale")] string VersionMinimale,
    [property: JsonPropertyName("fenetreMinutes")] int FenetreMinutes,
    [property: JsonPropertyName("anciennes")] int Anciennes,
    [property: JsonPropertyName("versions")] IReadOnlyList<VersionOuverte> Versions);

public sealed record VersionOuverte(
    [property: JsonPropertyName("version")] string Version,
    [property: JsonPropertyName("ouvertes")] int Ouvertes,
    [property: JsonPropertyName("comptes")] int Comptes,
    [property: JsonPropertyName("ancienne")] bool Ancienne,
    [property: JsonPropertyName("sousMinimale")] bool SousMinimale);

/// <summary>
/// The three DateTimeOffset? properties become null when their key is absent or set to JSON null,
/// so callers must check them before use.
/// </summary>
public sealed record MembreEtapes(
    [property: JsonPropertyName("id")] long Id,
    [property: JsonPropertyName("nom")] string Nom,
    [property: JsonPropertyName("riotId")] string RiotId,
    [property: JsonPropertyName("discordLie")] bool DiscordLie,
    [property: JsonPropertyName("inscritLe")] DateTimeOffset? InscritLe,
    [property: JsonPropertyName("derniereVisite")] DateTimeOffset? DerniereVisite,
    [property: JsonPropertyName("relanceLe")] DateTimeOffset? RelanceLe,
    [property: JsonPropertyName("etapesRestantes")] IReadOnlyList<EtapeRestante> EtapesRestantes);

public sealed record EtapeRestante(
    [property: JsonPropertyName("cle")] string Cle,
    [property: JsonPropertyName("titre")] string Titre,
    [property: JsonPropertyName("optionnelle")] bool Optionnelle,
    [property: JsonPropertyName("verrouillee")] bool Verrouillee,
    [property: JsonPropertyName("relanceLe")] DateTimeOffset? RelanceLe);

/// <summary>
/// CompteLie and Message are nullable, so a payload may omit either of them; AMoi, being a bool,
/// becomes false when its key is missing.
/// </summary>
public sealed record ClientRiot(
    [property: JsonPropertyName("aMoi")] bool AMoi,
    [property: JsonPropertyName("compteLie")] CompteClientLie? CompteLie,
    [property: JsonPropertyName("message")] string? Message);

public sealed record CompteClientLie(
    [property: JsonPropertyName("id")] long Id,
    [property: JsonPropertyName("nom")] string Nom);
