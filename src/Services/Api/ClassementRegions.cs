using System.Collections.Generic;

namespace garnevan.sydario.com.Services.Api;

/// <summary>Classement des regions d'une edition Ironman.</summary>
public sealed record ClassementRegions(string Mode, IReadOnlyList<LigneRegionIronman> Lignes);

/// <summary>Une ligne du classement des regions : Points, Victoires, Parties.</summary>
public sealed record LigneRegionIronman(int Rang, string Region, int Points, int Victoires, int Parties);
