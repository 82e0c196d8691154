namespace garnevan.sydario.com.Services.Api;

/// <summary>
/// Une partie dans la sérialisation de la liste côté client (JS groupe_deck,
/// fetchPlayerStats). Forme terse : Win + Id + Champ seulement.
/// </summary>
public sealed record FormePartie(bool Win, string Id, string Champ);

/// <summary>Une série de parties consécutives — équivalent de Series côté JS, et de IRecord.Serie cote serveur.</summary>
public sealed record SerieParties(bool Win, int N);

/// <summary>
/// Résumé d'une partie pour le mini-scoreboard côté client/main. Équivalent
/// de l'objet retourné par /api/match/recent (handler C#) et calculé côté JS
/// dans summarizeMatch.
/// </summary>
public sealed record PartieResumee(string Id, string Champ, int K, int D, int A, int Cs, int Dur, bool Win, int? Score = null, string? Grade = null);

/// <summary>Stats agrégées par champion — équivalent de computeChampionStatsFromMatches côté JS.</summary>
public sealed record StatChampion(string Champ, int N, int W, int K, int D, int A)
{
    /// <summary>
    /// Zero deaths count as one, so the ratio never divides by zero: K=5, A=3, D=0 gives 8.0, and
    /// D=4 gives 2.0.
    /// </summary>
    public double Kda => (double)(K + A) / Math.Max(1, D);
    /// <summary>
    /// With no games the win rate is 0 rather than NaN.
    /// </summary>
    public double Taux => N != 0 ? (double)W / N : 0;
}

/// <summary>
/// Rang Riot actuel pour un joueur (Solo ou Flex). At = timestamp ms si dispo.
/// LP, Wins, Losses : valeurs brutes Riot. Tier/Rank : valeurs Riot
/// ("DIAMOND"/"IV", etc.) à formatter côté client.
/// </summary>
public sealed record RangRiot(string Tier, string Rank, int Lp, int Wins, int Losses, long? At = null)
{
    public int Parties => Wins + Losses;
    /// <summary>
    /// Zero wins and losses give 0 rather than NaN.
    /// </summary>
    public double Taux => Parties != 0 ? (double)Wins / Parties : 0;
}
