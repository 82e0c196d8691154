
/*
 * Immutable records carry a list of matches with a separate count of those in progress, plus
 * per-file download totals. Each match works out its two sides from MonEquipe.
 */
namespace garnevan.sydario.com.Services.Api;
/// <summary>
/// When A's Id equals MonEquipe, A is Mienne and B is Adversaire. Otherwise, including a null A,
/// Mienne is B and Adversaire is A. For example, with A.Id 5 and MonEquipe 7, Adversaire is A.
/// </summary>
public sealed record MatchMien(
    string Sorte, string Titre, string Organisation, string Format, int? Tour, int? Idx,
    EquipeResume? A, EquipeResume? B, long? Gagnant, long MonEquipe, bool EnCours,
    DateTimeOffset? Date, string Heure, string Code, string Resultat, LienApp? Lien)
{
    /// <summary>L'équipe en face de moi.</summary>
    public EquipeResume? Adversaire => A?.Id == MonEquipe ? B : A;

    /// <summary>Mon équipe.</summary>
    public EquipeResume? Mienne => A?.Id == MonEquipe ? A : B;
}

public sealed record MesMatchs(int EnCours, IReadOnlyList<MatchMien> Matchs);
public sealed record TelechargementApp(string Fichier, int Nombre, DateTimeOffset? Dernier);
