/*
 * Immutable positional records that nest into two shapes: DemoTournoi, whose Images each hold
 * teams and rounds of matches, and MesCommanditaires, which pairs one group with a Max value and a
 * list of sponsor entries.
 */
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Json;
using System.Text.Json;

namespace garnevan.sydario.com.Services.Api;

public sealed record TourDemo(
    string Nom,
    IReadOnlyList<MatchDemo> Matchs);

/// <summary>
/// Focus is nullable, so an image may have no focus value.
/// </summary>
public sealed record ImageDemo(
    string Etape,
    string Texte,
    int? Focus,
    IReadOnlyList<int> Match,
    IReadOnlyList<EquipeDemo> Equipes,
    IReadOnlyList<TourDemo> Tours);

public sealed record DemoTournoi(
    long Graine,
    CupDemo Cup,
    IReadOnlyList<string> Plages,
    IReadOnlyList<CleNomDispo> Etapes,
    IReadOnlyList<ImageDemo> Images);

/// <summary>
/// Cache defaults to false, so callers may leave it out.
/// </summary>
public sealed record CommanditaireGroupe(
    long Id,
    string Nom,
    string Lien,
    string Message,
    string Logo,
    bool Cache = false);

public sealed record MesCommanditaires(
    string Genre,
    IdNomGroupe Groupe,
    int Max,
    IReadOnlyList<CommanditaireGroupe> Liste);

public sealed record IdNomGroupe(
    long Id,
    string Nom);
