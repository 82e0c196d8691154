/*
 * Immutable value-equality records; BilletDonne and InvitationCoequipier both reference
 * IronmanRef, which BilletDonne also lists in Choix.
 */
namespace garnevan.sydario.com.Services.Api;

public sealed record IronmanRef(long Id, string Nom, string Format, string Carte, DateTimeOffset Debut, string Etat);

/// <summary>
/// Only A is optional; other fields must be passed.
/// </summary>
public sealed record BilletDonne(
    long Id,
    string De,
    string Message,
    IReadOnlyList<string> Formats,
    string Statut,
    long? Serie,
    IronmanRef? Ironman,
    string? Coequipier,
    IReadOnlyList<IronmanRef> Choix,
    DateTimeOffset? Recu,
    string? A = null);

public sealed record InvitationCoequipier(long Id, string De, IronmanRef Ironman);
