using System.Text.Json;
using System.Text.Json.Serialization;

namespace garnevan.sydario.com.Services.Api;

/// <summary>
/// Une semaine de cup — saison, trimestre, numéro dans le trimestre — avec
/// son samedi.
/// </summary>
public sealed record SemaineCup(
    string Cle, int Season, int Quarter, int Week, string Kind, DateTimeOffset? Saturday);

/// <summary>
/// La saison de cups en cours : la semaine courante, la saison, les semaines
/// restantes et le libellé.
/// </summary>
public sealed record SaisonCups(
    string SemaineCle,
    int Saison,
    int Trimestre,
    int Semaine,
    string Sorte,
    DateTimeOffset? Samedi,
    IReadOnlyList<SemaineCup> SemainesRestantes,
    string? Libelle = null,
    DateTimeOffset? DebutSaison = null);

/// <summary>
/// Une semaine de la saison esport locale, avec son libellé et l'indication
/// de la semaine courante.
/// </summary>
public sealed record SemaineSaison(
    string Semaine,
    int Numero,
    int Trimestre,
    int SemaineTrimestre,
    string Sorte,
    DateTimeOffset? Samedi,
    string Libelle,
    bool Courante);

/// <summary>
/// La saison esport locale : son début et ses semaines.
/// </summary>
public sealed record SemainesSaison(
    int Saison, DateTimeOffset? Debut, IReadOnlyList<SemaineSaison> Semaines);

/// <summary>
/// La bourse d'une cup : tickets, dons et total.
/// </summary>
public sealed record BourseCup(int Tickets, int Dons, int Total);
