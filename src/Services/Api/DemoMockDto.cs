/*
 * Immutable records holding demo data: each team carries its player list, and each match carries a
 * score string, an optional winner and code, and its ChoixDemo selections.
 */
namespace garnevan.sydario.com.Services.Api;

public sealed record CupDemo(string Name, string Range, string Color);
public sealed record JoueurDemo(string Nom, string Poste, string Rang);

public sealed record EquipeDemo(
    int Id,
    string Nom,
    string Tag,
    string Etat,
    string Plage,
    int? Case,
    IReadOnlyList<JoueurDemo> Joueurs);

public sealed record ChoixDemo(
    IReadOnlyList<string> A,
    IReadOnlyList<string> B,
    IReadOnlyList<string> Bannis);

public sealed record MatchDemo(
    int A,
    int B,
    int? Gagnant,
    string Pointage,
    string? Code,
    ChoixDemo Choix);
