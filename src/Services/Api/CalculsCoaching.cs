/*
 * Immutable positional records with no logic. CalculsCoaching groups two CalculCoaching values,
 * Carte and Interac, and an optional CalculBriberix. PaiementCoach holds a list of TaxeCoaching
 * alongside nullable text fields.
 */
using System.Collections.Generic;

namespace garnevan.sydario.com.Services.Api;

public sealed record CalculCoaching(
    PrixCoaching Prix,
    IReadOnlyList<LigneTaxe> Taxes,
    PrixCoaching TotalTaxes,
    PrixCoaching Total,
    PrixCoaching FraisStripe,
    PrixCoaching Don,
    double DonPct,
    PrixCoaching DansTaPoche);

/// <summary>
/// ParSydaRio defaults to null, so callers may leave it out.
/// </summary>
public sealed record CalculsCoaching(
    CalculCoaching Carte,
    CalculCoaching Interac,
    CalculBriberix? ParSydaRio = null);

public sealed record CalculBriberix(
    PrixCoaching Eleve,
    PrixCoaching Frais,
    PrixCoaching Taxes,
    PrixCoaching CoachRecoit);

public sealed record PaiementCoach(
    string? Mode,
    string? Stripe,
    bool Interac,
    string? InteracAdresse,
    string? InteracQuestion,
    bool PercevoirTaxes,
    IReadOnlyList<TaxeCoaching> Taxes,
    string? NoteVersements);
