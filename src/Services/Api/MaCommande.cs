/*
 * Immutable positional records, compared by value, for a customer order and an organisation's
 * payment setup, where the payment setup nests account identifiers and a tax sheet holding a list
 * of tax entries.
 */
namespace garnevan.sydario.com.Services.Api;

// Réponses des endpoints de commerce (commandes, paiements).

public sealed record MaCommande(
    long Id, string Article, string Organisation, int Quantite, string Taille,
    Argent Total, int Jetons, string Etat, string Adresse, bool AdresseConfirmee,
    DateTimeOffset? PayeeLe, DateTimeOffset? ExpedieeLe);

/// <summary>
/// The last four parameters default to null, so a caller can build this record without them.
/// </summary>
public sealed record PaiementsOrg(
    long Organisation, bool Maison, double CommissionPct, bool Pret, string Mode,
    string? Message = null, ComptesStripeOrg? Comptes = null,
    bool? LiveDisponible = null, FichePaiementOrg? Fiche = null);
public sealed record ComptesStripeOrg(string? Test, string? Live);
public sealed record FichePaiementOrg(string? NomLegal, string? Courriel, bool PercevoirTaxes, IReadOnlyList<TaxeOrg> Taxes);
public sealed record TaxeOrg(string? Nom, string? Numero, double Taux);
