namespace garnevan.sydario.com.Services.Lcu;

/// <summary>
/// Alertes sur les changements de phase du client (partie trouvée, partie commencée ou terminée),
/// via les notifications.
/// </summary>
public sealed class AlertesLol
{
    private readonly Parametres _parametres;
    private readonly INotificateur _notificateur;

    public AlertesLol(SurveillantLol surveillant, Parametres parametres, INotificateur notificateur)
    {
        _parametres = parametres;
        _notificateur = notificateur;
        // The subscription is never removed, so the monitor keeps this instance alive as long as
        // the monitor exists.
        surveillant.PhaseChangee += SurChangement;
    }

    private void SurChangement(string ancienne, string nouvelle, EtatLol etat)
    {
        switch (nouvelle)
        {
            case "ReadyCheck":
                if (_parametres.NotifierPartieTrouvee)
                    _notificateur.Afficher(
                        T.X("Partie trouvée !"), T.X("Accepte la partie dans le client League of Legends."));
                break;
            case "InProgress":
                // Pas de notification lors d'une reconnexion à une partie déjà commencée.
                if (_parametres.NotifierDebutFinPartie && ancienne != "Reconnect")
                {
                    // With no game data or an empty queue name, the generic message is shown
                    // instead.
                    string? file = etat.Partie?.File;
                    _notificateur.Afficher(T.X("Partie commencée"),
                        string.IsNullOrEmpty(file) ? T.X("Bonne partie !") : T.F("{0} — bonne partie !", file));
                }
                break;
            // A PreEndOfGame followed by EndOfGame notifies once: the second change has
            // PreEndOfGame as its previous phase, which the test below rejects.
            case "PreEndOfGame" or "EndOfGame":
                // Seulement quand on sort réellement d'une partie.
                if (_parametres.NotifierDebutFinPartie && (ancienne == "InProgress" || ancienne == "WaitingForStats"))
                    _notificateur.Afficher(T.X("Partie terminée"),
                        T.X("Les résultats sont dans le client League of Legends."));
                break;
        }
    }
}
