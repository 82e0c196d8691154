/*
 * Immutable record: a required Mode string plus optional integer and text fields defaulting to
 * null.
 */
namespace garnevan.sydario.com.Services.Api;

public sealed record ContributionIronman(
    string Mode,
    int? PremierCents = null,
    int? DeuxiemeCents = null,
    int? ParBilletCents = null,
    int? PlafondCents = null,
    int? PctPremier = null,
    int? PctPart = null,
    string? Texte = null);
