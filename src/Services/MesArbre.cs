/*
 * Immutable records nest into one tree, and Weaver keeps its JSON as an unparsed JsonElement.
 */
using System.Text.Json;

namespace garnevan.sydario.com.Services;

/// <summary>
/// Record equality compares each property, but the list properties compare by reference, not by
/// content.
/// </summary>
public sealed record MesArbre(
    string Wall,
    IReadOnlyList<ClasseArbre> ClassedList,
    string Share,
    IReadOnlyList<NoirArbre> Black,
    int? Since,
    bool SinceLocked,
    int? Guess,
    bool Premium,
    IReadOnlyList<MembreArbre> Members,
    IReadOnlyList<JoueurDeMesParties> MatchPeople,
    int Classified,
    JsonElement? Weaver,
    JourArbre Day,
    string Choice,
    IReadOnlyList<LienMien> Links,
    IReadOnlyList<SuggestionArbre> Suggestions);

/// Le jour : aujourd'hui, l'objectif, la série, le total.
public sealed record JourArbre(int Today, int Goal, int Streak, int? Total);

public sealed record LienMien(
    long Id,
    string Username,
    string Name,
    string Kind,
    bool Draft,
    int Games);

/// <summary>
/// Holds the same Id, Username, Name and Games fields as LienMien, without Kind and Draft.
/// </summary>
public sealed record SuggestionArbre(long Id, string Username, string Name, int Games);
