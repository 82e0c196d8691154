using System.Text.Json.Serialization;

namespace garnevan.sydario.com.Services.Api;

/// <summary>
/// Méta-compétition d'une semaine de Cup.
/// </summary>
public sealed record CupDeLaSemaine(
    string Cup,
    string Slug,
    string Nom,
    string PlageRang,
    string Couleur,
    string Icone,
    int? Inscrites,
    int Places,
    bool Demarree,
    bool Verrouillee,
    DateTimeOffset? FermeLe,
    string Format,
    BourseCup Bourse,
    string? TextePlaces = null,
    bool PeuDePlaces = false,
    DateTimeOffset? RetardDes = null,
    string? Inscriptions = null)
{
    /// <summary>
    /// Libellé des places : le texte porté par l'API quand il est présent,
    /// repli sur "{N} équipes" sinon.
    /// </summary>
    public string Taille => TextePlaces is { Length: > 0 } t ? t : T.F("{0} équipes", Places);

    /// <summary>
    /// Statut public des inscriptions : absent ou "ouverte" = ouvertes.
    /// </summary>
    public bool InscriptionsOuvertes =>
        string.IsNullOrEmpty(Inscriptions) || Inscriptions == "ouverte";
}

/// <summary>
/// ELO individuel d'un joueur pour une Cup.
/// </summary>
public sealed record EloJoueurCup(
    string? Tier,
    string? Rank,
    int? Lp,
    int? Tv,
    string? Queue,
    string? Account);

/// <summary>
/// Un membre d'équipe de Cup sérialisé par l'API.
/// </summary>
public sealed record MembreCup(
    long Id,
    string Username,
    [property: JsonPropertyName("display_name")] string? DisplayName,
    string? Avatar,
    string? Role,
    [property: JsonPropertyName("banned_at")] long? BannedAt,
    EloJoueurCup? Elo,
    IReadOnlyList<string>? Manque)
{
    /// <summary>
    /// Nom affiché : le display_name quand il est défini, sinon le username.
    /// </summary>
    public string Nom => string.IsNullOrEmpty(DisplayName) ? Username : DisplayName!;
}
