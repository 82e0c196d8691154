using System.Collections.Generic;
using System.Net.Http;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace garnevan.sydario.com.Services.Api;

/// <summary>
/// The prize amount is a whole number of cents, so no fractional currency value is stored.
/// </summary>
public sealed record PrixPlace(int Place, int Cents);

public sealed record PartageCagnotte(double P1, double P2, double P34);

/// <summary>
/// Every rule defaults to null, so a caller can set only the rules it needs and leave the rest
/// unset rather than zero.
/// </summary>
public sealed record ReglesPointage(
    int?    PointsVictoire      = null,
    int?    PointsDefaite       = null,
    int?    PointsParticipation = null,
    int?    BonusTitre          = null,
    int?    PlafondEquipe       = null,
    string? RangMin             = null,
    string? RangMax             = null,
    string? File                = null);

public sealed record AccesApp(bool Restreint, IReadOnlyList<JoueurResume> Comptes);
public sealed record SorteRetour(string Cle, string Icone, string Nom);
/// <summary>
/// Debut is kept as a raw string, and SemaineEnCours may be null.
/// </summary>
public sealed record SaisonOrg(string Modele, ReglesPointage ReglesPointage, string Debut, int? SemaineEnCours);
