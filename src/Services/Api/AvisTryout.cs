/*
 * Immutable records holding a verdict with a list of boolean flags, a played match with optional
 * counts, and timestamped notes that NotesEquipe groups in one list.
 */
namespace garnevan.sydario.com.Services.Api;

public sealed record AvisTryout(
    string Verdict,
    string Commentaire,
    IReadOnlyList<bool> Objectifs,
    IdNom? Auteur = null,
    DateTimeOffset? Le = null);

/// <summary>
/// K, D and A are nullable, so an absent count stays distinct from zero.
/// </summary>
public sealed record PartieTryout(
    string Id,
    DateTimeOffset? Le,
    string Champion,
    bool Victoire,
    int? K,
    int? D,
    int? A,
    string? Url = null);

public sealed record NoteEquipe(
    long Id,
    string Texte,
    string Auteur,
    DateTimeOffset? Le);

public sealed record NotesEquipe(IReadOnlyList<NoteEquipe> Notes);
