/*
 * Holds the side menu as ordered tabs of entries, plus fixed lists of recruiter-only screens,
 * competition screens and screens served by the website with their family, title and address. A
 * lazily built map ties each screen name to the component whose route is a single parameterless
 * segment. PageIntegrable checks a screen against the competition list, the menu and that map.
 * PourEditeur flattens the menu in order into objects carrying the screen id, the title passed
 * through T.X, and whether PageIntegrable finds a page.
 */
using System.Reflection;
using garnevan.sydario.com.Services;
using Microsoft.AspNetCore.Components;

namespace garnevan.sydario.com.Components.Layout;

/// <summary>
/// Le menu latéral : ses onglets, chacun avec son titre de section et ses entrées.
/// </summary>
public static class EcransApp
{
    /// <summary>Chaque entrée d'un onglet.</summary>
    public sealed record Entree(string Chemin, string Icone, string Titre, string Clair)
    {
        /// <summary>Le nom de l'écran (« accueil » pour la racine).</summary>
        public string Ecran => Chemin.Length == 0 ? "accueil" : Chemin;
    }

    /// <summary>Les onglets, dans l'ordre du menu.</summary>
    public static readonly (string Titre, Entree[] Entrees)[] Menu =
    [
        (T.N("Le grimoire"),
        [
            new("", "livre", T.N("Incipit"), T.N("Accueil")),
            new("missives", "lettre", T.N("Missives"), T.N("Notifications et invitations")),
            new("messages", "plume", T.N("Messages privés"), T.N("Chiffrés de bout en bout")),
            new("chat", "chope", T.N("Chat en ligne"), T.N("Relié à notre Discord")),
            new("registres", "parchemin", T.N("Les registres"), T.N("Joueurs, équipes et organisations inscrits")),
            new("ironman", "epees", T.N("Ironman"), T.N("1v1 à 5v5 : s'inscrire ou créer")),
            new("bestiaire", "griffe", T.N("Mon bestiaire"), T.N("Ma fiche, Riot et Discord")),
        ]),
        (T.N("La confrérie"),
        [
            new("confrerie", "bouclier", T.N("Ma confrérie"), T.N("Mon équipe")),
            new("try-outs", "oeil", T.N("Les épreuves"), T.N("Try-outs d'équipe et revues")),
            new("recrutement", "cor", T.N("Le recrutement"), T.N("Recruter pour n'importe quelle équipe")),
            new("ordre", "couronne", T.N("L'Ordre"), T.N("Mes organisations")),
            new("lobby", "cor", T.N("Le lobby"), T.N("Salon LoL et invitations")),
            new("quebec", "lys", T.N("Les joueurs du Québec"), T.N("La liste Qc commune")),
            new("genea", "arbre", T.N("Généa-LoL"), T.N("Mon arbre de joueurs")),
        ]),
        (T.N("Les joutes"),
        [
            new("matchs", "epees", T.N("Match en cours"), T.N("Mes matchs")),
            new("cups", "coupe", T.N("Les Cups"), T.N("Compétition de la semaine")),
            new("soutenir", "couronne", T.N("Soutenir et s'impliquer"), T.N("Dons, commanditaires, emplois")),
            new("grand-tournoi", "drapeau", T.N("Le Grand Tournoi"), T.N("Événement en direct")),
            new("calendriers", "sablier", T.N("Les calendriers"), T.N("Compétitions, scrims, qui est libre")),
            new("lices", "epees", T.N("Les lices"), T.N("Scrims")),
            new("taverne", "chope", T.N("La taverne"), T.N("Trouver des joueurs")),
            new("disponibilites", "sablier", T.N("Disponibilités"), T.N("Qui cherche une équipe, qui recrute")),
            new("coachs", "plume", T.N("Les maîtres d'armes"), T.N("Coaching payé : coachs et analystes")),
            new("palmares", "laurier", T.N("Le palmarès"), T.N("Tableaux et classements")),
            new("rediffusions", "camera", T.N("Les rediffusions"), T.N("Vidéos des matchs")),
        ]),
        (T.N("Le monde"),
        [
            new("herauts", "cloche", T.N("Les hérauts"), T.N("Les membres en direct")),
            new("infolettre", "lettre", T.N("L'infolettre"), T.N("Les nouvelles du mois")),
        ]),
        (T.N("Le cabinet"),
        [
            new("sceaux", "cle", T.N("Les sceaux"), T.N("Compte et sécurité")),
            new("boutique", "palette", T.N("La boutique"), T.N("Chandails, merch, maillot 3D")),
            new("bourse", "coupe", T.N("La bourse"), T.N("Billets, jetons, forfaits")),
            new("bibliotheque", "livres", T.N("La bibliothèque"), T.N("Aide et retours")),
            new("parametres", "astrolabe", T.N("Paramètres"), T.N("Réglages de l'application")),
        ]),
    ];

    /// <summary>Les écrans réservés aux recruteurs.</summary>
    public static readonly string[] Recruteurs = ["recrutement"];

    /// <summary>Les pages compétitives.</summary>
    public static readonly string[] Competitions = ["cups", "grand-tournoi", "conclave"];

    /// <summary>
    /// Les écrans servis par le site. (clé → famille d'accueil, titre, adresse)
    /// </summary>
    public static readonly Dictionary<string, (string Famille, string Titre, string Lien)> EcransServeur = new()
    {
        ["cups"] = ("cups", T.N("Les Cups"), "https://garnevan.sydario.example/cups"),
        ["palmares"] = ("cups", T.N("Le palmarès"), "https://garnevan.sydario.example/classement"),
        ["grand-tournoi"] = ("evenement", T.N("Le Grand Tournoi"), "https://garnevan.sydario.example/evenement"),
        ["conclave"] = ("evenement", T.N("La sélection des champions"), "https://garnevan.sydario.example/evenement"),
        ["lices"] = ("lices", T.N("Les lices"), "https://garnevan.sydario.example/scrims"),
    };

    /// <summary>Un écran de menu → sa page, lue une fois sur les pages livrées.</summary>
    private static readonly Lazy<Dictionary<string, Type>> _pages = new(() =>
        typeof(EcransApp).Assembly.GetTypes()
            .Where(t => typeof(IComponent).IsAssignableFrom(t))
            .SelectMany(t => t.GetCustomAttributes<RouteAttribute>().Select(r => (Page: t, r.Template)))
            .Where(x => !x.Template.Contains('{') && x.Template.Count(c => c == '/') == 1)
            .GroupBy(x => x.Template == "/" ? "accueil" : x.Template[1..])
            .ToDictionary(g => g.Key, g => g.First().Page));

    /// <summary>
    /// La page derrière un écran de menu. null = pas de page livrée, écran compétitif
    /// ou écran absent du menu.
    /// </summary>
    public static Type? PageIntegrable(string ecran)
    {
        // The checks short-circuit in order. First, a competition screen such as "cups" gets null
        // even though it is in the menu. Second, a screen absent from every tab gets null;
        // matching on Ecran lets the root entry with path "" match as "accueil". Third, the first
        // read of _pages.Value scans the assembly once. A route "/missives" is keyed "missives"
        // and "/" is keyed "accueil". Routes like "/a/b" (two slashes) or "/a/{id}" are skipped.
        // If two components share a template, the first one is kept.
        if (Competitions.Contains(ecran)
            || !Menu.Any(s => s.Entrees.Any(e => e.Ecran == ecran))
            || !_pages.Value.TryGetValue(ecran, out var page))
        {
            // A single null covers all three cases, so callers cannot tell a missing page from an
            // excluded or unknown screen.
            return null;
        }
        // This is the component type registered under the screen's route key, so a menu entry like
        // "bestiaire" resolves to whichever component declares the "/bestiaire" route.
        return page;
    }

    /// <summary>
    /// Les entrées du menu, en son ordre : leur identifiant (l'écran du menu), leur titre
    /// et si une page les intègre.
    /// </summary>
    public static IEnumerable<object> PourEditeur() =>
        Menu.SelectMany(s => s.Entrees)
            .Select(e => new { id = e.Ecran, titre = T.X(e.Titre), integre = PageIntegrable(e.Ecran) is not null });
}
