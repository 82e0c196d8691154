namespace garnevan.sydario.com.Services.Api;

/// <summary>Résumé d'un joueur sur l'ensemble des IronMan.</summary>
public sealed record ResumeIronmanJoueur(
    int Competitions,
    int Parties,
    int Victoires,
    int Titres,
    int Points,
    int Abandons);

/// <summary>Participation d'un joueur à une compétition IronMan.</summary>
public sealed record IronmanJoue(long Id, string Nom, string Format, string Carte,
    DateTimeOffset Debut, int? Place, int Points, int Victoires, int Defaites,
    IReadOnlyList<string> Champions, IReadOnlyList<MatchIronman> Tableau);

/// <summary>Profil IronMan d'un joueur : résumé + historique.</summary>
public sealed record IronmanJoueur(ResumeIronmanJoueur Resume,
    IReadOnlyList<IronmanJoue> Competitions);

/// <summary>Données du formulaire de création d'un IronMan.</summary>
public sealed record NouvelIronman(string Nom, string Format, string Carte,
    string Debut, int Places, ReglesIronman Regles, bool StatsPerso);
