namespace garnevan.sydario.com.Services.Api;

/// <summary>
/// Droits concrets d'un membre sur une équipe.
/// </summary>
/// <param name="Remplacer">Droit de remplacement. Valeur par défaut <c>false</c>.</param>
/// <param name="InviterManager">Droit d'inviter des managers. Valeur par défaut <c>false</c>.</param>
/// <param name="Suivi">Droit de suivi managérial des joueurs de l'équipe. Valeur par défaut <c>false</c>.</param>
public sealed record DroitsEquipe(
    bool Modifier,
    bool Inviter,
    bool GererMembres,
    bool Dissoudre,
    bool Remplacer = false,
    bool InviterManager = false,
    bool Suivi = false);
