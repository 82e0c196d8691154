/*
 * Immutable records holding one match in detail: player lines, team totals, per-minute value pairs
 * and minute-stamped events, all compared by value.
 */
using System.Collections.Generic;

namespace garnevan.sydario.com.Services.Api;

/// <summary>Joueur d'un match en détail : stats, objets, note et score.</summary>
public sealed record JoueurPartie(int Pid, int Team, string Name, string Champ, string Pos, bool Win,
    int K, int D, int A, int Cs, int Gold, int Dmg, int Vision, IReadOnlyList<int> Items, bool Me,
    string Grade = null, int? Score = null);

/// <summary>
/// Totals for one side of the match.
/// </summary>
public sealed record EquipePartie(int Id, bool Win, int Kills, int Gold, int Towers, int Dragons, int Barons,
    int Heralds, int Inhibitors);

public sealed record MinutePartie(int Min, int A, int B);

/// <summary>
/// Kind is free text, not an enum.
/// </summary>
public sealed record EvenementPartie(int Min, string Kind, int Team);
