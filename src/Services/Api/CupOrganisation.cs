using System.Text.Json.Serialization;

namespace garnevan.sydario.com.Services.Api;

/// <summary>Tirage d'une équipe : capitaine, cellule, verrouillage, nombre d'équipes et d'équipes tirées.</summary>
public sealed record PigeEquipe(
    int Cap,
    bool Mine,
    int Cell,
    bool Locked,
    int Teams,
    int Drawn);

/// <summary>
/// Match courant du capitaine : division, match du tableau, horaire, côté,
/// adversaire et état de verrouillage.
/// </summary>
public sealed record MatchCourant(
    string Division,
    MatchBracket M,
    HeureMatch Time,
    string Side,
    EquipeCup Opponent,
    bool Locked);

/// <summary>Remplacement d'un joueur en pleine Cup : joueur sortant et joueur entrant.</summary>
public sealed record RemplacementCup(
    [property: JsonPropertyName("out_id")] long OutId,
    [property: JsonPropertyName("in_id")] long InId,
    [property: JsonPropertyName("out_username")] string? OutUsername,
    [property: JsonPropertyName("out_name")] string? OutName,
    [property: JsonPropertyName("in_username")] string? InUsername,
    [property: JsonPropertyName("in_name")] string? InName)
{
    /// <summary>
    /// Display name of the outgoing player: the name first, then the username, then "?", so it is
    /// never null. Only null falls through, so a blank name is shown as is rather than replaced by
    /// the username.
    /// </summary>
    public string Sortant => OutName ?? OutUsername ?? "?";
    /// <summary>
    /// The incoming player follows the same fallback order as Sortant.
    /// </summary>
    public string Entrant => InName ?? InUsername ?? "?";
}

/// <summary>
/// Plage du draft : libellé, décompte des votes des capitaines, postes
/// requis et bornes de durée.
/// </summary>
public sealed record PlageEquipe(
    int Index,
    string Label,
    bool ByDefault,
    IReadOnlyList<int> Tally,
    int Voted,
    int Of,
    IReadOnlyDictionary<string, IReadOnlyList<int>> Mine,
    IReadOnlyList<string> Slots,
    int Min,
    int Max);
