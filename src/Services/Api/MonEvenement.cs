/*
 * Immutable records that System.Text.Json builds from server JSON, with each property bound to a
 * snake_case field name through JsonPropertyName. MonEvenement gathers the user's engagement, and
 * each of its sections is nullable, so a field missing from the JSON becomes null. Missing bool
 * fields become false instead. Ban/pick data nests: PickSel carries a JoueurSel, a list of SkinSel
 * and the chosen SkinSel, and SkinSel.Banned is a nullable bool so an absent flag stays distinct
 * from false. EquipeSel adds one computed property that turns its stored logo value into a usable
 * URL.
 */
using System.Text.Json.Serialization;

namespace garnevan.sydario.com.Services.Api;

/// <summary>Engagement utilisateur sur l'evenement courant.
/// Champs directs <c>demandes_remplacement</c> / <c>match</c> / <c>appel</c> au niveau du wrapper.</summary>
public sealed record MonEvenement(
    [property: JsonPropertyName("participe")] bool Participe,
    [property: JsonPropertyName("equipe")] EquipeResume? Equipe,
    [property: JsonPropertyName("capitaine")] bool Capitaine,
    [property: JsonPropertyName("direct")] ConvocationCup? Direct,
    [property: JsonPropertyName("match")] MatchCourant? Match,
    [property: JsonPropertyName("appel")] AppelCapitaine? Appel,
    [property: JsonPropertyName("demandes_remplacement")] IReadOnlyList<DemandeRemplacementCup>? DemandesRemplacement);

/// <summary>Message du serveur — un seul champ <c>message</c>.</summary>
public sealed record MessageServeur([property: JsonPropertyName("message")] string Message);

/// <summary>Champion ban/pick.</summary>
public sealed record ChampionSel(
    [property: JsonPropertyName("mate_champ_id")] string Id,
    [property: JsonPropertyName("mate_champ_name")] string Name);

/// <summary>Skin (numero, nom, banni, image).</summary>
public sealed record SkinSel(
    [property: JsonPropertyName("num")] int Num,
    [property: JsonPropertyName("name")] string Name,
    [property: JsonPropertyName("banned")] bool? Banned,
    [property: JsonPropertyName("image")] string? Image);

/// <summary>Joueur (identifiant, nom).</summary>
public sealed record JoueurSel(
    [property: JsonPropertyName("id")] long Id,
    [property: JsonPropertyName("name")] string Name);

/// <summary>Joueur + skins + skin choisi + force-classic.</summary>
public sealed record PickSel(
    [property: JsonPropertyName("mate_member_id")] string Id,
    [property: JsonPropertyName("mate_member_name")] string Name,
    [property: JsonPropertyName("player")] JoueurSel? Player,
    [property: JsonPropertyName("skins")] IReadOnlyList<SkinSel>? Skins,
    [property: JsonPropertyName("skin")] SkinSel? Skin,
    [property: JsonPropertyName("forced_classic")] bool ForcedClassic);

/// <summary>Equipe (nom, tag, slug, logo).</summary>
public sealed record EquipeSel(
    [property: JsonPropertyName("mate_team_name")] string Name,
    [property: JsonPropertyName("mate_team_tag")] string? Tag,
    [property: JsonPropertyName("mate_team_slug")] string? Slug,
    [property: JsonPropertyName("mate_team_logo")] string? Logo)
{
    /// <summary>
    /// A null or empty Logo yields null. A value starting with "http" (an ordinal, case-sensitive
    /// check that also matches "https") is returned unchanged. Any other value is treated as a file
    /// name and appended to the uploads base, so "logo.png" becomes the uploads path ending in
    /// "/uploads/logo.png".
    /// </summary>
    public string? LogoUrl => string.IsNullOrEmpty(Logo) ? null : (Logo.StartsWith("http", StringComparison.Ordinal) ? Logo : $"https://garnevan.sydario.com/uploads/{Logo}");
}
