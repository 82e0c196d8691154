namespace garnevan.sydario.com.Services;

/// Le journal des erreurs de l'app, dans le dossier de données
/// (Parametres.DossierDonnees). Le fichier est gardé sous ~1 Mo et
/// n'est jamais envoyé nulle part.
public static class Journal
{
    /// <summary>
    /// Both paths are fixed on first use of Journal. A later change of Parametres.DossierDonnees is
    /// not picked up.
    /// </summary>
    private static readonly string Fichier = Path.Combine(Parametres.DossierDonnees, "erreurs.log");
    /// <summary>
    /// One lock covers both files.
    /// </summary>
    private static readonly object Verrou = new();

    private static readonly string FichierRequetes = Path.Combine(Parametres.DossierDonnees, "requetes.log");

    /// En debug seulement : une ligne par requête vers l'api (heure, méthode,
    /// route sans ses paramètres, statut, durée) pour repérer d'un coup d'œil
    /// les appels qui traînent ou qui échouent.
    [System.Diagnostics.Conditional("DEBUG")]
    public static void Requete(string methode, string route, int statut, long millisecondes)
    {
        try
        {
            lock (Verrou)
            {
                // The folder is recreated on each call in case it was removed.
                Directory.CreateDirectory(Parametres.DossierDonnees);
                // Past 1,000,000 bytes the file is deleted, not trimmed, so its whole history is
                // lost at once.
                if (File.Exists(FichierRequetes) && new FileInfo(FichierRequetes).Length > 1_000_000)
                {
                    File.Delete(FichierRequetes);
                }
                // The query string is dropped, so "api/x?a=1" is logged as "/api/x". The method is
                // padded to 6 characters.
                File.AppendAllText(FichierRequetes,
                    $"{DateTime.Now:HH:mm:ss.fff} {methode,-6} /{route.Split('?')[0]} {statut} {millisecondes} ms{Environment.NewLine}");
            }
        }
        catch
        {
        }
    }

    public static void Noter(Exception erreur, string? contexte = null)
    {
        if (erreur == null)
        {
            return;
        }

        // Any file error is swallowed, so logging never throws to the caller.
        try
        {
            lock (Verrou)
            {
                Directory.CreateDirectory(Parametres.DossierDonnees);
                if (File.Exists(Fichier) && new FileInfo(Fichier).Length > 1_000_000)
                {
                    File.Delete(Fichier);
                }
                File.AppendAllText(Fichier,
                    $"[{DateTime.Now:yyyy-MM-dd HH:mm:ss}] {contexte}{Environment.NewLine}{erreur}{Environment.NewLine}{Environment.NewLine}");
            }
        }
        catch
        {
        }
    }
}
