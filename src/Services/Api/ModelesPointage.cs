/*
 * Immutable records holding API data: boost hints with a score, scoring models with their rules,
 * token packs with a price breakdown, and a token balance that bundles the available packs with a
 * movement journal.
 */
using System;
using System.Collections.Generic;

namespace garnevan.sydario.com.Services.Api;

public sealed record IndicesBoost(int PointsRang, int PartiesClasseesLues, int Score, string? Niveau, IReadOnlyList<IndiceBoost> Indices, string? Note);
public sealed record ModelePointage(string Cle, string Nom, string Description, ReglesPointage Regles);

/// <summary>
/// Prix is nullable while Taxes and TotalAPayer are always required; Image may be omitted because
/// it defaults to null.
/// </summary>
public sealed record PaquetJetons(string Cle, int Position, int Jetons, int Bonus, int Total, Prix? Prix, Prix Taxes, Prix TotalAPayer, string? Image = null);
public sealed record MouvementJetons(int Delta, string? Sorte, string? Note, DateTimeOffset Date);
public sealed record MesJetons(int Solde, bool PaiementEnLigne, string? ModePaiement, string? RegionFiscale, IReadOnlyList<PaquetJetons> Paquets, IReadOnlyList<MouvementJetons> Journal);
