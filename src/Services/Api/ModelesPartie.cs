// Records du detail d'une partie (banner KDA, highlights, graphes par
// minute).
using System.Collections.Generic;

namespace garnevan.sydario.com.Services.Api;

/// <summary>
/// Record equality compares these lists by reference, so two instances with identical player, team,
/// frame or event contents are unequal unless they share the same list objects.
/// </summary>
public sealed record DonneesPartie(
    string Id,
    long Ts,
    int Dur,
    int Queue,
    IReadOnlyList<JoueurPartie> Players,
    IReadOnlyList<EquipePartie> Teams,
    IReadOnlyList<MinutePartie> Frames,
    IReadOnlyList<EvenementPartie> Events,
    bool Remake);

// n/w = partie et victoires communes (withChamp : ensemble,
// vs : adverse, duel : direct).
public sealed record BilanDuo(int N, int W);

// Contexte du champion et, pour cette partie, records battus
// (kills, cs, assists).
public sealed record ContextePartie(
    string? Champ,
    string? Enemy,
    BilanDuo? WithChamp,
    BilanDuo? Vs,
    BilanDuo? Duel,
    int? Total,
    bool? RecKills,
    bool? RecCs,
    bool? RecAssists);

// Partie + contexte. `PageWeb` et `Scene` peuvent etre null.
public sealed record DetailPartie(
    DonneesPartie Partie,
    ContextePartie Contexte,
    string? PageWeb,
    string? Scene);
