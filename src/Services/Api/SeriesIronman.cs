/*
 * Immutable data records: a series with optional week and final references, standings rows and
 * qualifier entries, a wrapper holding a list of series, and a report made of lines plus a
 * provisional flag.
 */
using System.Text.Json;

namespace garnevan.sydario.com.Services.Api;

/// <summary>
/// The four trailing members default to null, so a series can be built from its header fields alone
/// and readers must null-check them.
/// </summary>
public sealed record SerieIronman(
    long Id, string Nom, string Format, string Carte,
    DateTimeOffset? Debut, DateTimeOffset? Fin, string Etat,
    IReadOnlyList<IronmanRef>? Semaines = null,
    IronmanRef? Finale = null,
    IReadOnlyList<LigneSerie>? Classement = null,
    IReadOnlyList<QualifieSerie>? Qualifies = null);

public sealed record LigneSerie(
    int Rang, string Nom, int Points, int Victoires, int Defaites,
    int Titres, int Deuxiemes, int Semaines);

public sealed record QualifieSerie(string Nom, bool Utilise);

public sealed record ListeSeries(IReadOnlyList<SerieIronman> Series);

// Profitability report for one series. Money values are integer cents.
public sealed record LigneBilan(
    string Qui, string Quoi, int Cents, string? Sens = null);

/// <summary>
/// SeuilRentabiliteBillets is nullable and defaults to null when no value is given.
/// </summary>
public sealed record BilanIronman(
    IReadOnlyList<LigneBilan> Lignes,
    bool Provisoire,
    int? SeuilRentabiliteBillets = null);
