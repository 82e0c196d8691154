/*
 * Holds an identifier, a name and a read-only list of tags as one immutable record.
 */
namespace garnevan.sydario.com.Services;

public sealed record ChampionDd(string Id, string Nom, IReadOnlyList<string> Tags);
