namespace garnevan.sydario.com.Services;

public interface INotificateur
{
    /// <summary>
    /// AfficherEcran falls back to this and drops ecran and bouton unless an implementation
    /// overrides it.
    /// </summary>
    void Afficher(string titre, string message, Uri? ouvrir = null);

    /// Par défaut, une simple notification sans écran ni bouton.
    public void AfficherEcran(string titre, string message, string ecran, string bouton)
        => Afficher(titre, message);
}
