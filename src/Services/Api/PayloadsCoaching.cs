/*
 * Immutable positional records for coaching orders: order lines split into received and purchased
 * lists, a payout record, and tax records with amounts.
 */
namespace garnevan.sydario.com.Services.Api;

// Commandes de coaching : côté coach (réception) et côté élève (achats).

public sealed record VersementCommande(
    string? Etat,
    PrixCoaching? CoachRecoit,
    DateTimeOffset? SeanceDonneeLe,
    DateTimeOffset? ConfirmeeLe,
    DateTimeOffset? VerseLe);

/// <summary>
/// Only Versement has a default (null), so callers may omit it; every other parameter must be
/// supplied.
/// </summary>
public sealed record LigneCommandeCoaching(
    long Id,
    string? Offre,
    string? Frequence,
    PrixCoaching? Total,
    string? Moyen,
    string? Etat,
    DateTimeOffset? CreeeLe,
    DateTimeOffset? PayeeLe,
    NomPublic? Coach,
    NomPublic? Eleve,
    bool AvisLaisse,
    bool AfficherCoachePar,
    string? Versement = null);

/// <summary>
/// Either list may be null, so consumers must tell a missing list apart from an empty one.
/// </summary>
public sealed record CommandesCoaching(
    IReadOnlyList<LigneCommandeCoaching>? Recues,
    IReadOnlyList<LigneCommandeCoaching>? Achats);

public sealed record TaxeCoaching(string? Nom, string? Numero, double Taux);

public sealed record LigneTaxe(string? Nom, PrixCoaching? Montant);
