/*
 * Immutable records describe a priced package quote: its lines, totals, savings, promotion flags
 * and per-cup choices, plus a gift signature key and label.
 */
using System.Text.Json;

namespace garnevan.sydario.com.Services.Api;

/// <summary>
/// Cup and Jetons default to null, so callers may leave them out.
/// </summary>
public sealed record LigneForfait(
    string Cle,
    string Libelle,
    Prix Prix,
    Prix PrixNormal,
    bool Compris,
    string? Cup = null,
    int? Jetons = null);

public sealed record ChoixCupForfait(string Cup, string Nom, Prix PrixBillet, Prix Supplement);

public sealed record DevisForfait(
    IReadOnlyList<LigneForfait> Lignes,
    Prix Montant,
    Prix Taxes,
    Prix Total,
    Prix PrixNormal,
    Prix Economie,
    bool Promotion,
    bool CertificationComprise,
    string? CupDuBillet,
    JsonElement? RabaisAmi,
    bool SansRang,
    IReadOnlyList<ChoixCupForfait> ChoixCup,
    string? CupChoisie = null);

public sealed record SignatureCadeau(string Cle, string Libelle);
