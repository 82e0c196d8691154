namespace garnevan.sydario.com.Services;

/// <summary>
/// Cle prefers Id; without one it uses the lowercased Riot name, so Riot names differing only in
/// case share a key, as do entries lacking both.
/// </summary>
public sealed record ClasseArbre(long? Id, string? Riot, string Name, string Username,
    string Kind, bool Draft, bool Member, IReadOnlyList<string> Pos, IReadOnlyList<string> Roles,
    IReadOnlyList<string> Champs, int? Met)
{
    /// Clé stable au reload (ids / surnoms).
    public string Cle => Id is { } i ? $"u{i}" : $"r:{Riot?.ToLowerInvariant()}";
}

/// Membres reconnus comme un même compte, et leurs surnoms Riot.
public sealed record MemeCompte(IReadOnlyList<long> Membres, IReadOnlyList<string> Riots);

public sealed record NoirArbre(long? Id, string? Riot, string Name, string Username,
    bool Member);

public sealed record MembreArbre(long Id, string Username, string Name,
    string Kind, int Games);

/// Un joueur tiré de mes parties (inconnu du site encore, ou déjà membre).
public sealed record JoueurDeMesParties(string Riot, int N, long? MemberId,
    string Username, string RiotKind, string Known);
