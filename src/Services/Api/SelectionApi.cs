/*
 * Immutable selection snapshot with nullable parts and read-only lists.
 */
namespace garnevan.sydario.com.Services.Api;

/// <summary>
/// Record equality compares list members by reference, so equal contents in new lists compare
/// unequal.
/// </summary>
public sealed record Selection(
    long Deadline,
    int Seconds,
    int Game,
    IReadOnlyList<PartieSerie> Series,
    string Code,
    string Label,
    string Status,
    int Version,
    TourSel? Turn,
    IReadOnlyList<string> Mine,
    bool CanAct,
    ChampionSel? Hold,
    CotesSel? Sides,
    IReadOnlyList<string> Taken,
    ParCote? AllClassic,
    ParCote? Ready,
    IReadOnlyList<OrdreSel> Order);
