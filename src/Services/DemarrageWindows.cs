using Microsoft.Win32;

namespace garnevan.sydario.com.Services;

/// Le lancement au démarrage de Windows => entrée dans la clé Run de
/// l'utilisateur (Software\Microsoft\Windows\CurrentVersion\Run). L'entrée
/// pointe le chemin du .exe suivi de l'argument --demarrage.
public static class DemarrageWindows
{
    /// <summary>
    /// The value name identifies the entry. Renaming it would leave any existing entry under the
    /// old name in the Run key.
    /// </summary>
    private const string Cle = @"Software\Microsoft\Windows\CurrentVersion\Run";
    private const string Nom = "GarneVanBRIBERIX";

    /// Argument qui désigne un démarrage automatique (cf. Program.cs).
    public const string ArgumentDemarrage = "--demarrage";

    /// Les guillemets autour du chemin servent quand l'installation a lieu
    /// dans un dossier aux espaces : Windows lit le chemin jusqu'au guillemet
    /// fermant, le reste de la ligne restant l'argument de démarrage.
    private static string Commande => "\"" + Environment.ProcessPath + "\" " + ArgumentDemarrage;

    /// Le lancement au démarrage de Windows est actif.
    public static bool EstActive
    {
        get
        {
            using RegistryKey? cle = Registry.CurrentUser?.OpenSubKey(Cle);
            // A value that is missing or not a string counts as off, and so does an empty string.
            string? valeur = cle?.GetValue(Nom) as string;
            return valeur is { Length: > 0 };
        }
    }

    /// L'entrée pointe un autre .exe que celui-ci => l'installation a bougé
    /// ou l'app a été remplacée => le chemin est périmé.
    public static bool PointeAilleurs
    {
        get
        {
            using RegistryKey? cle = Registry.CurrentUser?.OpenSubKey(Cle);
            string? valeur = cle?.GetValue(Nom) as string;
            // An entry that differs from the current command only in letter case is not stale. An
            // empty or non-string value never counts as pointing elsewhere.
            return valeur is { Length: > 0 }
                && !string.Equals(valeur, Commande, StringComparison.OrdinalIgnoreCase);
        }
    }

    /// Active, ou désactive, l'entrée au démarrage de Windows.
    public static void Activer(bool actif)
    {
        using RegistryKey cle = Registry.CurrentUser.CreateSubKey(Cle);
        if (actif)
        {
            cle.SetValue(Nom, Commande);
        }
        else
        {
            // Turning it off when no entry exists does not throw.
            cle.DeleteValue(Nom, throwOnMissingValue: false);
        }
    }

    /// Répare en silence une entrée périmée (l'app a été installée ailleurs) :
    /// on ne touche rien quand le démarrage n'a jamais été demandé.
    public static void Reparer()
    {
        if (PointeAilleurs)
        {
            Activer(true);
        }
    }
}
