/*
 * Immutable records giving challenge level and points overall and per category; Max and Centile
 * may be null.
 */
namespace garnevan.sydario.com.Services.Api;

public sealed record DefisRiot(
    string Niveau,
    int Points,
    int? Max,
    double? Centile,
    IReadOnlyList<CategorieDefi> Categories,
    IReadOnlyList<DefiRiot> Meilleurs);

public sealed record CategorieDefi(string Cle, string Nom, string Niveau, int Points);
