using System.IO;
using System.Web;
using Microsoft.Win32;

namespace garnevan.sydario.com.Services;

/// <summary>J'enregistre le protocole aldanix:// pour Windows, et je traduis l'adresse reçue en une
/// route de l'application. aldanix:// est celui que je publie ; garnevan:// est l'ancien nom,
/// toujours accepté.</summary>
public static class LiensApp
{
    public const string Protocole = "aldanix";
    /// <summary>
    /// Both schemes are registered and recognised. Protocole is only the published one.
    /// </summary>
    private static readonly string[] Protocoles = { "aldanix", "garnevan" };
    private static readonly object Verrou = new();
    /// <summary>Ce qu'une instance ouverte par un lien a laissé en attendant que l'Accueil charge.</summary>
    private static readonly string Depot = Path.Combine(Parametres.DossierDonnees, "lien-a-ouvrir.txt");
    private static string? _enAttente;
    private static Action<string>? _demande;

    /// <summary>Inscrit les protocoles dans le registre utilisateur (HKCU\Software\Classes). La commande
    /// est recomparée à chaque démarrage et réécrite si elle ne désigne plus l'exécutable en cours.</summary>
    public static void Enregistrer()
    {
        foreach (var p in Protocoles) Enregistrer(p);
    }

    private static void Enregistrer(string protocole)
    {
        try
        {
            // The quotes keep an executable path with spaces, and the whole address, as one
            // argument each.
            var commande = $"\"{Environment.ProcessPath}\" \"%1\"";
            using var racine = Registry.CurrentUser.CreateSubKey($@"Software\Classes\{protocole}");
            racine.SetValue("", "URL:Aldanix — SydaRio");
            racine.SetValue("URL Protocol", "");
            using (var icone = racine.CreateSubKey("DefaultIcon"))
                icone.SetValue("", $"\"{Environment.ProcessPath}\",0");
            using var cle = racine.CreateSubKey(@"shell\open\command");
            // The value is rewritten only when it differs, so an unchanged install does not write
            // the registry on every start.
            if (cle.GetValue("") as string != commande) cle.SetValue("", commande);
        }
        catch (Exception e) when (e is UnauthorizedAccessException or System.Security.SecurityException or IOException)
        {
            // Each scheme has its own try, so a failure is logged and the other scheme is still
            // registered.
            Journal.Noter(e);
        }
    }

    /// <summary>L'adresse éventuelle parmi les arguments de la ligne de commande.</summary>
    public static string? DansArguments(IEnumerable<string> arguments) =>
        arguments.FirstOrDefault(a => Protocoles.Any(p => a.StartsWith(p + ":", StringComparison.OrdinalIgnoreCase)));

    /// <summary>La route de l'application pour une adresse, ou null si elle ne concerne pas
    /// l'application.</summary>
    public static string? Traduire(string lien)
    {
        // The scheme is compared in lower case. Relative addresses and other schemes give null.
        if (!Uri.TryCreate(lien.Trim(), UriKind.Absolute, out var uri) || !Protocoles.Contains(uri.Scheme.ToLowerInvariant()))
            return null;
        var hote = uri.Host.ToLowerInvariant();
        var suite = uri.AbsolutePath.Trim('/');
        var parametres = HttpUtility.ParseQueryString(uri.Query);
        string? Code() => Borne(parametres["code"]);
        // Une valeur vide ou de 200 caractères et plus est écartée ; les autres sont échappées.
        static string? Borne(string? v) => v != null && v.Length > 0 && v.Length < 200 ? Uri.EscapeDataString(v) : null;
        // The path is unescaped and then escaped again, so "a%20b" stays "a%20b" instead of
        // "a%2520b". Inner slashes become %2F, so "joueur/x/y" routes to "joueurs/x%2Fy".
        string? Fin() => suite.Length > 0 && suite.Length < 200 ? Uri.EscapeDataString(Uri.UnescapeDataString(suite)) : null;

        // An unknown host gives null. "accueil" or an empty host gives "", the home route.
        return hote switch
        {
            "equipe" or "confrerie" => Code() is { } c ? "confrerie?code=" + c : "confrerie",
            "reinitialiser" => Borne(parametres["jeton"]) is { } j
                ? "reinitialiser?jeton=" + j
                : "seuil",
            "selection" or "conclave" => (Code() ?? Fin()) is { } c ? "conclave/" + c : "grand-tournoi",
            "joueur" or "joueurs" => Fin() is { } f ? "joueurs/" + f : "registres",
            "ordre" => Code() is { } c ? "ordre?code=" + c : "ordre",
            "accueil" or "" => "",
            "taverne" or "sceaux" or "bestiaire" or "registres" or "grand-tournoi" or "missives" or "palmares"
                or "lobby" or "lices" or "cups" or "bibliotheque" or "parametres" => hote,
            _ => null,
        };
    }

    /// <summary>La route demandée par un lien reçu.</summary>
    public static event Action<string>? Demande
    {
        add
        {
            string? attendu;
            // A route stored while nobody listened is handed to the first subscriber only, and is
            // invoked outside the lock.
            lock (Verrou)
            {
                _demande += value;
                attendu = _enAttente;
                _enAttente = null;
            }
            // Le lien arrivé avant l'abonnement (démarrage à froid depuis l'adresse) est rendu maintenant.
            if (attendu != null) value?.Invoke(attendu);
        }
        remove { lock (Verrou) _demande -= value; }
    }

    /// <summary>Une autre instance m'a passé une adresse. Sans abonné, la route est gardée jusqu'à
    /// l'abonnement suivant.</summary>
    public static void Recevoir(string lien)
    {
        // An address that cannot be translated still opens the home route.
        var route = Traduire(lien) ?? "";
        Action<string>? gestionnaire;
        lock (Verrou)
        {
            gestionnaire = _demande;
            // Only the latest route is kept, so an earlier one waiting is overwritten.
            if (gestionnaire == null) _enAttente = route;
        }
        // The call happens outside the lock, so a handler may subscribe or unsubscribe without
        // deadlocking.
        gestionnaire?.Invoke(route);
    }

    /// <summary>L'instance qui part passe le lien à la suivante par un fichier ; l'autre le lit et l'efface.</summary>
    public static void Deposer(string lien)
    {
        try
        {
            Directory.CreateDirectory(Parametres.DossierDonnees);
            // Any link already waiting is overwritten. IO errors are ignored and the link is then
            // lost.
            File.WriteAllText(Depot, lien);
        }
        catch (IOException)
        {
        }
    }

    public static string? Reprendre()
    {
        try
        {
            if (!File.Exists(Depot)) return null;
            // Lu puis effacé, pour ne pas ouvrir le même lien deux fois.
            var lien = File.ReadAllText(Depot);
            File.Delete(Depot);
            return lien;
        }
        catch (IOException)
        {
            return null;
        }
    }
}
