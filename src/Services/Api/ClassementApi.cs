/*
 * Immutable records describe a cup standing: a header record holds a read-only list of ranked
 * rows.
 */
namespace garnevan.sydario.com.Services.Api;

/// <summary>
/// Rang is stored as given, not derived from list position.
/// </summary>
public sealed record LigneClassement(
    int Rang,
    EquipeResume Equipe,
    int Points,
    int Samedis,
    int Ecartes,
    int SeriesGagnees,
    int Titres,
    int MeilleurSamedi);

/// <summary>Classement d&#8217;une cup (v3.1.54, &#167;5.9) &#8212; lecture seule.</summary>
public sealed record ClassementCup(
    string Cup,
    string Nom,
    int Saison,
    int Trimestre,
    IReadOnlyList<LigneClassement> Lignes);
