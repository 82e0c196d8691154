namespace garnevan.sydario.com.Services.Api;

/// <summary>
/// Une équipe du Cup, telle que la renvoie l'API (nom, tag, slug, logo…).
/// </summary>
public sealed record EquipeCup(
    long? Id, string? Name, string? Tag, string? Slug, string? Logo,
    bool? Masked, string? Banner, string? Strip, int? Fake,
    [property: System.Text.Json.Serialization.JsonPropertyName("captain_id")] long? CaptainId)
{
    /// <summary>
    /// L'URL du logo, absolue — le logo peut venir en relatif, il est alors préfixé par le
    /// dossier des uploads. Null s'il n'y a pas de logo.
    /// </summary>
    public string? LogoUrl => string.IsNullOrEmpty(Logo)
        ? (string?)null
        : (Logo.StartsWith("http", StringComparison.Ordinal) ? Logo : "https://garnevan.sydario.com/uploads/" + Logo);

    /// <summary>Vrai pour une « équipe factice » (placeholder du bracket tant qu'il n'y a pas d'équipe réelle).</summary>
    public bool Factice => Fake == 1;
}
