/*
 * Immutable records that describe a cup match, its casters and its videos, shaped for
 * System.Text.Json; the attributes bind snake_case keys, and other properties bind by name under
 * the serializer's options.
 */
using System.Text.Json;
using System.Text.Json.Serialization;
using Microsoft.Maui.ApplicationModel;

namespace garnevan.sydario.com.Services.Api;

public sealed record DiffuseurCup(
    [property: JsonPropertyName("team_id")] long TeamId,
    string Username,
    [property: JsonPropertyName("display_name")] string DisplayName,
    string Login);

public sealed record VideoMatch(
    int Round,
    int Idx,
    string Url,
    [property: JsonPropertyName("display_name")] string DisplayName,
    string Username);

/// <summary>
/// Composes the records above: Casters holds DiffuseurCup entries and Vods holds VideoMatch entries
/// for this match.
/// </summary>
public sealed record MatchDirect(
    int Idx,
    int Round,
    EquipeCup A,
    EquipeCup B,
    long Winner,
    HeureMatch Time,
    string Draft,
    string DraftStatus,
    string Score,
    IReadOnlyDictionary<string, string> Sides,
    SuiviPartie Watch,
    IReadOnlyList<DiffuseurCup> Casters,
    IReadOnlyList<VideoMatch> Vods);
