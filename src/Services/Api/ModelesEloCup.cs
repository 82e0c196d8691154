/*
 * Immutable records with value equality; an EloEquipe can nest a ForceCup in Forced.
 */
using System.Text.Json.Serialization;

namespace garnevan.sydario.com.Services.Api;

public sealed record ForceCup(string? Player, int? Level);
public sealed record EloEquipe(string? Tier, string? Rank, string? Player, ForceCup? Forced);
/// <summary>
/// Delta and Short cannot be null, unlike every other member here.
/// </summary>
public sealed record PlanChangement(long? Id, string? Name, int Delta, bool? Closed, int Short);
