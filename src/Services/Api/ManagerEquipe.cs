namespace garnevan.sydario.com.Services.Api;

/// <summary>
/// Manager d'une équipe : un joueur inscrit à l'équipe avec le rôle <c>manager</c>.
/// </summary>
public sealed record ManagerEquipe(
    JoueurResume Joueur,
    DateTimeOffset? Depuis = null,
    DateTimeOffset? CreeLe = null);
