/*
 * Immutable calendar records: a per-day summary holding events and a count, plus a day detail that
 * pairs those events with available players.
 */
namespace garnevan.sydario.com.Services.Api;

public sealed record JourCalendrier(
    DateOnly Date, IReadOnlyList<EvenementCalendrier> Evenements, int Disponibles = 0);

/// <summary>
/// Besoins may be omitted, and then it stays null.
/// </summary>
public sealed record DisponibleCalendrier(
    JoueurResume Joueur, EquipeResume Equipe, string Recherche, bool Pret,
    IReadOnlyList<string> Postes, string De, string A, IReadOnlyList<string>? Besoins = null);

public sealed record DetailJour(
    DateOnly Date, IReadOnlyList<EvenementCalendrier> Evenements,
    IReadOnlyList<DisponibleCalendrier> Disponibles);
