namespace garnevan.sydario.com.Services.Api;

/// <summary>Un joueur qui cherche une équipe.</summary>
public sealed record JoueurQuiCherche(
    JoueurResume Joueur, string? Poste, string? PosteAlt, string? Recherche, string? Disponibilite);
