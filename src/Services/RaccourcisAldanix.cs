namespace garnevan.sydario.com.Services;

/// <summary>
/// Les raccourcis (bureau, menu Démarrer, barre des tâches) qui pointent encore l'ancien
/// exécutable GarneVan.exe de la même installation sont repassés sur l'exécutable en cours.
/// </summary>
public static class RaccourcisAldanix
{
    /// <summary>
    /// Repasse tous les .lnk dont la cible est un GarneVan.exe de la même installation
    /// sur l'exécutable en cours, icône comprise.
    /// </summary>
    public static void Reparer()
    {
        // ProcessPath can be null, and WScript.Shell only exists on Windows.
        var exe = Environment.ProcessPath;
        if (exe is null || !OperatingSystem.IsWindows()) return;
        string[] racines =
        [
            Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory),
            Environment.GetFolderPath(Environment.SpecialFolder.StartMenu),
            // Épinglés à la barre des tâches.
            Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), @"Microsoft\Internet Explorer\Quick Launch\User Pinned\TaskBar")
        ];
        // Any exception stops the whole pass and is logged. Shortcuts already saved keep their new
        // target.
        try
        {
            // If the ProgID is not registered, nothing is changed.
            var shell = Type.GetTypeFromProgID("WScript.Shell");
            if (shell is null) return;
            dynamic obj = Activator.CreateInstance(shell)!;
            foreach (var racine in racines.Where(Directory.Exists))
            {
                // The search is recursive, and unreadable folders are skipped instead of throwing.
                foreach (var fichier in Directory.EnumerateFiles(racine, "*.lnk", new EnumerationOptions { RecurseSubdirectories = true, IgnoreInaccessible = true }))
                {
                    dynamic lnk = obj.CreateShortcut(fichier);
                    string cible = (string)lnk.TargetPath;
                    // Seuls les raccourcis vers GarneVan.exe de la même installation sont repassés.
                    if (!string.Equals(Path.GetFileName(cible), "GarneVan.exe", StringComparison.OrdinalIgnoreCase)
                        || !string.Equals(Path.GetDirectoryName(Path.GetDirectoryName(cible)), Path.GetDirectoryName(Path.GetDirectoryName(exe)), StringComparison.OrdinalIgnoreCase)) continue;
                    // "Same installation" means the same grandparent folder, e.g.
                    // C:\App\v1\GarneVan.exe and C:\App\v2\Aldanix.exe both sit under C:\App.
                    lnk.TargetPath = exe;
                    // L'icône ne suit pas la cible d'elle-même : on la remet.
                    lnk.IconLocation = exe + ",0";
                    // Nothing is written to the .lnk until this call.
                    lnk.Save();
                }
            }
        }
        catch (Exception ex) { Journal.Noter(ex, "Raccourcis : passage à Aldanix.exe"); }
    }
}
