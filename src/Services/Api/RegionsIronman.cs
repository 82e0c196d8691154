using System.Collections.Generic;

namespace garnevan.sydario.com.Services.Api;

/// <summary>Provinces/Etats de la region Ironman.</summary>
public sealed record RegionsIronman(IReadOnlyList<string> Provinces, IReadOnlyList<string> Etats);
