/*
 * Immutable records describing a tournament bracket: teams, matches held as lists of rounds in W
 * and L, an optional final, placings, champion and match counts.
 */
namespace garnevan.sydario.com.Services.Api;

public sealed record EquipeTournoi(
    long?  Id,
    string? Name,
    string? Tag,
    string? Slug,
    string? Logo,
    int?   Seed,
    int?   Points,
    bool?  Bye)
{
    /// <summary>
    /// Null or empty Logo gives null; a value starting with "http" is returned unchanged, otherwise
    /// it is appended to the fixed uploads base.
    /// </summary>
    public string? LogoUrl => string.IsNullOrEmpty(Logo)
        ? null
        : (Logo.StartsWith("http", StringComparison.Ordinal) ? Logo : $"https://tournoi.example/uploads/{Logo}");
    /// <summary>
    /// A null Bye counts as not a bye, so only a missing Id or Bye true excludes the team.
    /// </summary>
    public bool Reelle => Bye != true && Id.HasValue;
}

public sealed record MatchTournoi(
    string Bracket, int Round, int Idx,
    EquipeTournoi? A, EquipeTournoi? B, EquipeTournoi? Winner, EquipeTournoi? Loser,
    string? Score, bool Auto);

public sealed record PlaceTournoi(long Id, int Place);

public sealed record TableauTournoi(
    IReadOnlyList<EquipeTournoi>  Seeds,
    IReadOnlyList<IReadOnlyList<MatchTournoi>> W,
    IReadOnlyList<IReadOnlyList<MatchTournoi>> L,
    MatchTournoi?                 Final,
    IReadOnlyList<PlaceTournoi>   Places,
    EquipeTournoi?                Champion,
    int Total, int Played);
