namespace garnevan.sydario.com.Services.Api;

/// <summary>Statistiques du joueur : rangs par file, date de mise à jour et
/// bilan des parties analysées.</summary>
/// <param name="CompteRiotLie">Faux tant que le compte Riot n'est pas lié :
/// l'historique n'est alors attribué à aucun compte connu.</param>
/// <param name="Niveau">Niveau d'invocateur ; null quand inconnu.</param>
public sealed record StatistiquesJoueur(
    bool CompteRiotLie,
    int? Niveau,
    RangRiot? SoloDuo,
    RangRiot? Flex,
    RangRiot? Sommet,
    DateTimeOffset? MisAJourLe,
    BilanParties? Bilan,
    int? Parties);

/// <summary>Onglet Parties : identifiant stable (cle) + libellé.</summary>
public sealed record OngletParties(string Cle, string Nom);

/// <summary>Note globale : score, nombre de parties, WR / KDA / CS-min et séries.</summary>
public sealed record NoteGlobale(
    int Score, int N, double Wr, double Kda, double Csm,
    double K, double D, double A, int MaxW, int MaxL);

/// <param name="N">Nombre de parties classées réellement analysées sur
/// lesquelles le bilan est calculé.</param>
public sealed record BilanParties(
    int N,
    IReadOnlyList<FormePartie> Form,
    SerieParties Streak,
    int? BestStreak,
    IReadOnlyDictionary<string, int> Grades,
    int? Graded,
    int? Avg,
    PartieResumee? Best,
    IReadOnlyDictionary<string, PartieResumee> Records,
    IReadOnlyList<StatChampion> Champs,
    StatChampion? Nemesis,
    StatChampion? Victim);
