/*
 * Immutable records hold per-side bans, picks and rosters, turn entries and series games; two of
 * them select a value by side string.
 */
using System.Collections.Generic;

namespace garnevan.sydario.com.Services.Api;

public sealed record CoteSel(string? Key, string? Label, EquipeSel? Team, IReadOnlyList<ChampionSel> Bans, IReadOnlyList<PickSel> Picks, IReadOnlyList<JoueurSel> Roster);
public sealed record CotesSel(CoteSel? Blue, CoteSel? Red)
{
    /// <summary>
    /// Only the exact, case-sensitive "red" selects Red; null, "blue" or "Red" all return Blue.
    /// </summary>
    public CoteSel? De(string? cote) => cote == "red" ? Red : Blue;
}
public sealed record TourSel(int N, string? Type, string? Side);
public sealed record OrdreSel(string? Type, string? Side, bool Done, bool Now);
public sealed record PartieSerie(string? Code, int Game, string? Status);
public sealed record ParCote(bool Blue, bool Red)
{
    /// <summary>
    /// Uses the same rule as CotesSel.De: any string except "red" reads Blue.
    /// </summary>
    public bool De(string? cote) => cote == "red" ? Red : Blue;
}
