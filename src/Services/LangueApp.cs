namespace garnevan.sydario.com.Services;

/// Langue de l'interface => français ou anglais. Le choix fait dans l'app
/// est enregistré et prime sur la langue du compte.
public static class LangueApp
{
    /// Au démarrage, avant l'affichage de l'interface.
    public static void Initialiser(Parametres reglages)
    {
        // Null means the setting has never been saved.
        if (reglages.LangueChoisie == null)
        {
            // Installation d'avant ce réglage => une langue anglaise déjà
            // réglée compte comme un choix.
            reglages.LangueChoisie = reglages.Langue == "en";
        }
        // With no explicit choice, the app follows the Windows UI language: French gives "fr",
        // anything else gives "en".
        if (reglages.LangueChoisie != true)
        {
            reglages.Langue = System.Globalization.CultureInfo.CurrentUICulture
                .TwoLetterISOLanguageName == "fr" ? "fr" : "en";
        }
        // Any value other than "en" is shown as French.
        T.Langue = reglages.Langue == "en" ? "en" : "fr";
    }

    /// Choix du joueur via l'interface => prime désormais sur celui du compte.
    /// Retourne true si la langue a changé => l'appelant peut relancer l'app.
    public static bool Choisir(Parametres reglages, string langue)
    {
        // Compared before Appliquer changes T.Langue.
        bool changement = T.Langue != langue;
        // Set even when the language is unchanged, so the account language is ignored from now on.
        reglages.LangueChoisie = true;
        Appliquer(reglages, langue);
        return changement;
    }

    /// Langue venue du compte => sans effet dès qu'un choix local existe,
    /// sinon bascule en anglais si le compte l'est.
    public static bool SuivreCompte(Parametres reglages, string? langueCompte)
    {
        // This only ever switches to English. An account in French never moves an English app
        // back.
        if (reglages.LangueChoisie == true || langueCompte != "en" || T.Langue == "en")
        {
            return false;
        }
        Appliquer(reglages, "en");
        return true;
    }

    private static void Appliquer(Parametres reglages, string langue)
    {
        T.Langue = langue;
        reglages.Langue = langue;
        // The cache is cleared only after saving.
        reglages.Enregistrer();
        // Les réponses gardées en cache sont dans l'ancienne langue.
        Api.CacheLocal.ToutOublier();
    }

    /// Relance l'app sur le fil principal. Retourne false si aucune relance
    /// n'est disponible.
    public static bool Relancer()
    {
        Action? redemarrage = FenetreApp.Redemarrer;
        if (redemarrage == null) return false;
        // The restart is only queued. true is returned before it runs.
        Microsoft.Maui.ApplicationModel.MainThread.BeginInvokeOnMainThread(redemarrage);
        return true;
    }
}
