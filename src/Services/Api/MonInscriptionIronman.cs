/*
 * Immutable records hold an entry's id, status and captain flag, with an optional category, player
 * list, payment value and ticket list.
 */
namespace garnevan.sydario.com.Services.Api;

/// <summary>
/// Omitted optional members are null, not empty, so consumers must check Joueurs and Billets before
/// enumerating them.
/// </summary>
public sealed record MonInscriptionIronman(
    long Id,
    string Statut,
    bool Capitaine,
    string? Categorie = null,
    IReadOnlyList<JoueurInscrit>? Joueurs = null,
    string? Paiement = null,
    IReadOnlyList<BilletJoueur>? Billets = null);

public sealed record BilletJoueur(long Id, string Nom, string Statut, bool Moi = false);

public sealed record JoueurInscrit(long Id, string Nom);
