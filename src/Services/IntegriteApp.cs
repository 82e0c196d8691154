using System.Reflection;
using System.Security.Cryptography;
using System.Text;

namespace garnevan.sydario.com.Services;

/// Empreinte du programme en cours => SHA-256 de l'.exe et de l'assembly
/// principale, combinés en un seul SHA-256. Calculée une fois par lancement,
/// puisqu'une mise à jour peut changer les fichiers entre deux lancements.
public static class IntegriteApp
{
    // Version de l'app telle qu'affichée => sans le suffixe +build.
    public static string Version { get; } = typeof(IntegriteApp).Assembly
        .GetCustomAttribute<AssemblyInformationalVersionAttribute>()?.InformationalVersion
        .Split('+')[0]
        ?? typeof(IntegriteApp).Assembly.GetName().Version?.ToString()
        ?? "0";

    public static bool VersionPubliee => true;

    /// <summary>
    /// Computed on the first read of Hash and then kept for the whole process.
    /// </summary>
    private static readonly Lazy<string> _hash = new(Calculer);

    public static string Hash => _hash.Value;

    // Liste locale des empreintes officielles, copiée à côté du programme.
    public const string FichierListe = "hashes-officiels.txt";

    private static string Calculer()
    {
        try
        {
            string? exe = Environment.ProcessPath;
            string coeur = typeof(IntegriteApp).Assembly.Location;
            // The order is exe first, then the assembly, and a missing path is dropped. If neither
            // exists, the result is still a 64-character hash, not "inconnu".
            IEnumerable<string> morceaux = new[] { exe, coeur }
                .Where(f => !string.IsNullOrEmpty(f) && File.Exists(f))
                .Select(f => Convert.ToHexStringLower(SHA256.HashData(File.ReadAllBytes(f))));
            return Convert.ToHexStringLower(
                SHA256.HashData(Encoding.UTF8.GetBytes(string.Join("|", morceaux))));
        }
        catch
        {
            // "inconnu" is never 64 characters, so it is never in the list. With a non-empty list,
            // HorsListeLocale then returns true.
            return "inconnu";
        }
    }

    /// Vrai quand la liste locale existe, n'est pas vide, et que l'empreinte
    /// de ce programme n'y figure pas. Sans liste lisible => faux.
    public static bool HorsListeLocale
    {
        get
        {
            try
            {
                string chemin = Path.Combine(AppContext.BaseDirectory, FichierListe);
                if (!File.Exists(chemin)) return false;
                // Entries are trimmed and lowercased to match Hash. Only 64-character lines count,
                // so blank lines and notes are ignored.
                HashSet<string> liste = File.ReadAllLines(chemin)
                    .Select(l => l.Trim().ToLowerInvariant())
                    .Where(l => l.Length == 64)
                    .ToHashSet();
                // A list without a single valid line gives false.
                return liste.Count > 0 && !liste.Contains(Hash);
            }
            catch
            {
                return false;
            }
        }
    }
}
