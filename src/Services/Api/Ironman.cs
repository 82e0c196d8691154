using System;
using System.Collections.Generic;
using System.Text.Json.Serialization;
using System.Linq;

namespace garnevan.sydario.com.Services.Api;

/// <summary>
/// Inscrit à un tournoi Ironman (Nom + RiotId).
/// </summary>
public sealed record InscritIronman(
    string Nom,
    string RiotId);

/// <summary>
/// Points d'un duel Ironman (A = points côté premier camp, B = points côté
/// second camp).
/// </summary>
public sealed record PointsMatch(int A, int B);

/// <summary>
/// Camp d'un duel Ironman : Id, Nom et joueurs inscrits.
/// </summary>
public sealed record CampIronman(
    long Id,
    string Nom,
    IReadOnlyList<InscritIronman> Joueurs);

/// <summary>
/// Partie individuelle d'un duel Ironman : points, gagnant éventuel,
/// abandon et infractions relevées.
/// </summary>
public sealed record PartieIronman(
    PointsMatch Points,
    long? Gagnant,
    bool Abandon,
    IReadOnlyList<string> Infractions);

/// <summary>
/// Duel Ironman : A contre B, gagnant valant l'Id du camp victorieux ou
/// <c>null</c> tant qu'aucun gagnant n'est connu.
/// </summary>
public sealed record MatchIronman(
    int Tour,
    int Idx,
    CampIronman A,
    CampIronman B,
    long? Gagnant,
    int? BestOf,
    string Code,
    IReadOnlyList<PartieIronman> Parties,
    PointsMatch Points,
    string Categorie = null,
    bool? Disqualifie = null,
    int? CategorieIndex = null,
    string Ref = null)
{
    /// <summary>
    /// True si au moins une partie du match est marquée comme abandon.
    /// </summary>
    [JsonIgnore]
    public bool Abandon => Parties?.Any(p => p.Abandon) ?? false;

    /// <summary>
    /// Cumul à plat des infractions déclarées dans les parties du match
    /// (liste vide s'il n'y a aucune partie).
    /// </summary>
    [JsonIgnore]
    public IReadOnlyList<string> Infractions =>
        Parties?.SelectMany(p => p.Infractions ?? Array.Empty<string>()).ToList()
        ?? new List<string>();

    /// <summary>
    /// Nom du camp vainqueur (A OU B), <c>null</c> tant que le match n'a
    /// pas de gagnant identifié ou que l'Id ne correspond à aucun camp.
    /// </summary>
    [JsonIgnore]
    public string NomGagnant
    {
        get
        {
            // The pattern fails when Gagnant is null, so an undecided match yields no name. It
            // also binds the value for the comparisons below.
            if (Gagnant is not long id) return null;
            // A is tested first, so if both camps carried the same Id, A's name would be returned.
            // A null camp gives a null Id, which never equals id.
            if (A?.Id == id) return A.Nom;
            if (B?.Id == id) return B.Nom;
            // An Id that matches neither camp returns null rather than throwing, as documented
            // above.
            return null;
        }
    }
}
