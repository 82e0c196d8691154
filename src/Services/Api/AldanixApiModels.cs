/*
 * Defines two immutable records with value equality: one for a job posting, one for an application
 * to it.
 */
namespace garnevan.sydario.com.Services.Api;

/// <summary>
/// Plateformes may be omitted, in which case it defaults to null.
/// </summary>
public sealed record Emploi(
    string Cle,
    string Titre,
    string Description,
    IReadOnlyList<string> Langues,
    bool Remunere,
    string? Image,
    IReadOnlyList<string>? Plateformes = null);

public sealed record CandidatureEmploi(
    string Poste,
    IReadOnlyList<string> Langues,
    string Plateforme,
    string LienChaine,
    string Message);
