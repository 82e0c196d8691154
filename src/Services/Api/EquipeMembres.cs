namespace garnevan.sydario.com.Services.Api;

/// <summary>
/// Rôles d'un joueur.
/// </summary>
public sealed record RolesMembre(
    JoueurResume Joueur,
    IReadOnlyList<string> Roles);

/// <summary>
/// Aidant rattaché par l'administration. <c>Actif</c> est facultatif.
/// </summary>
public sealed record AidantAdmin(
    JoueurResume Joueur,
    bool? Actif = null);
