namespace garnevan.sydario.com.Services.Api;

/// <summary>
/// Item du suivi managérial : une action attendue d'un joueur, faite ou non.
/// </summary>
public sealed record RequisJoueur(
    string Cle,
    string Titre,
    bool Fait);

/// <summary>
/// Une ligne de suivi d'un joueur.
/// <list type="bullet">
/// <item><c>Role</c> : rôle du joueur dans l'équipe.</item>
/// <item><c>Requis</c> : items applicables au joueur.</item>
/// <item><c>Manque</c> : nombre d'items non satisfaits.</item>
/// <item><c>RelanceLe</c> : date de la dernière relance, si elle existe.</item>
/// </list>
/// </summary>
public sealed record SuiviJoueur(
    JoueurResume Joueur,
    string Role,
    IReadOnlyList<RequisJoueur> Requis,
    int Manque,
    DateTimeOffset? RelanceLe);

/// <summary>
/// Vue du suivi d'une équipe : l'équipe, le rôle du demandeur sur cette équipe et la liste des
/// joueurs suivis.
/// </summary>
public sealed record SuiviEquipe(
    EquipeResume Equipe,
    string Role,
    IReadOnlyList<SuiviJoueur> Joueurs);
