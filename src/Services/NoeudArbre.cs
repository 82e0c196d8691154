/*
 * Declares two immutable records with value equality: a node, and a link between endpoints A and
 * B.
 */
namespace garnevan.sydario.com.Services;

/// <summary>
/// The four trailing flags default to false when callers omit them.
/// </summary>
public sealed record NoeudArbre(string Id, string Name, string Url, string Color, string? Img, int? Since,
    bool Me = false, bool Anon = false, bool RiotStaff = false, bool Shared = false);

public sealed record LienArbre(string A, string B, string Kind, int N, bool Draft, bool Star, string? First, long? FirstAt);
