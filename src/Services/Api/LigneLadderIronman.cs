/*
 * Immutable records for ladder rows (rank, points, game tallies) and daily counts.
 */
namespace garnevan.sydario.com.Services.Api;

public sealed record LigneLadderIronman(int Rang, string Nom, string RiotId, int Points, int Parties, int Victoires, int Abandons);

public sealed record JourInstallations(string Jour, int N);
