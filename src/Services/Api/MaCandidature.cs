/*
 * Immutable value records for an application entry, a new donation request, and a donation ledger
 * entry whose cent amounts come with a PartDon breakdown.
 */
namespace garnevan.sydario.com.Services.Api;

/// <summary>
/// Libelle may be left out and then defaults to null.
/// </summary>
public sealed record MaCandidature(
    long Id, string Poste, string Statut, DateTimeOffset Le, string? Libelle = null);

public sealed record NouveauDon(
    int MontantCents, string Mode, int? Semaines,
    IReadOnlyList<string> Cups, string? Nom, string Sorte, bool Anonyme, string? Message);

/// <summary>Une part déclarée sur un don : unité (cup/semaine) + montant.</summary>
public sealed record PartDon(string Cup, string Semaine, int Cents, bool Verse);

/// <summary>
/// Every amount is a whole number of cents held as an int.
/// </summary>
public sealed record DonRegistre(
    string Id, string? Donateur, string Sorte, DateTimeOffset Le,
    int MontantCents, int FraisStripeCents, int TaxesCents, int NetCents,
    string Mode, int? Semaines, string? Message,
    IReadOnlyList<PartDon> Repartition);
