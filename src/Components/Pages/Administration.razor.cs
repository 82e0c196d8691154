/*
 * Builds the dashboard page for full administrators. On load, it fetches the last 24 hours of
 * security alerts, then the season start, the signup group, the app access list and the payment
 * mode; each of those last four falls back to null when the API throws ApiErreur. A static table
 * of tiles describes each area of administration. Each tile works out its badge from the loaded
 * alert JSON through Compte, Nombre or ARevoir, and Ouvrir sends a click either to an in-app view
 * or to the site dashboard. The action methods all go through Agir and only clear inputs after it
 * reports success.
 */
using garnevan.sydario.com.Components.Grimoire;
using garnevan.sydario.com.Components.Ornements;
using garnevan.sydario.com.Services;
using garnevan.sydario.com.Services.Api;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using System.Text.Json.Nodes;

namespace garnevan.sydario.com.Components.Pages;

/// <summary>
/// L'administration aujourd'hui, en un coup d'œil : ce qui demande une décision
/// (sécurité, appareils), ce qui bouge en direct et les chantiers de l'éternel,
/// chacun rapporté à son endroit (une vue de l'application, ou le tableau de bord du
/// site pour ce qui n'y habite pas encore). Réservée aux administrateurs complets.
/// </summary>
[Route("/admin")]
public partial class Administration : PageGrimoire
{
    /// <summary>
    /// Cle is the value passed to ChangerModePaiementAsync, and ChangerMode looks it up to pick the
    /// title for its confirmation. The property is expression-bodied, so every read builds a new
    /// array and calls T.X again.
    /// </summary>
    private static (string Cle, string Titre, string Explication)[] ModesPaiement =>
    [
        ("reel", T.X("Réel"), T.X("Comme tous les joueurs : Stripe en vrai.")),
        ("test", T.X("Test"), T.X("La clé de test de Stripe : carte 4242 4242 4242 4242, rien n'est débité.")),
        ("demo", T.X("Démo"), T.X("Aucun paiement ne part : l'application simule."))
    ];

    /// <summary>
    /// Badge shown on a tile: its text, and whether it is marked urgent.
    /// </summary>
    private sealed record Compteur(string Texte, bool Urgent);
    /// <summary>
    /// Ouvrir tries Vue first and then Web. The Compteur function receives the page and returns
    /// null when no badge should be shown.
    /// </summary>
    private sealed record Tuile(string Titre, string Icone, string Phrase,
        string? Vue, string? Web,
        Func<Administration, Compteur?> Compteur);

    /// <summary>
    /// A fresh array is built on each read. Counters that read _alertes return null, so they show
    /// no badge, until ChargerAsync has filled it. For example, compteurs.ordinateursARevoir = 3
    /// gives "3 à revoir", marked urgent because 3 &gt; 0, while 0 gives "0 à revoir" and is not
    /// urgent.
    /// </summary>
    static Tuile[] Tuiles => new Tuile[]
    {
        new(T.X("Sécurité et alertes"), "bouclier",
            T.X("Comptes multiples, ordinateurs et adresses partagés, sondages : bloquer, ou marquer « c'est correct »."),
            "alertes", null,
            a => a.ARevoir is { } n ? new Compteur(T.F("{0} à revoir", n), n > 0) : null),
        new(T.X("Signalements de match"), "bouclier",
            T.X("Joueurs et spectateurs signalent pendant un match (Cups, tournois, Ironman) : regarder la partie, puis fondé ou rejeté."),
            "/admin/signalements", null,
            _ => new Compteur(T.X("modération"), false)),
        new(T.X("Temps réel"), "sablier",
            T.X("Connexions, refus et blocages, à mesure qu'ils arrivent (relu toutes les 5 secondes)."),
            "temps-reel", null,
            _ => new Compteur(T.X("en direct"), false)),
        new(T.X("Ordinateurs à revoir"), "oeil",
            T.X("Nouveaux ordinateurs et explications des membres (4e ordinateur et plus) : accepter ou bloquer."),
            null, "/tableau/admin/appareils",
            a => a.Nombre("ordinateursARevoir") is { } n ? new Compteur(T.F("{0} à revoir", n), n > 0) : null),
        new(T.X("Familles"), "couronne",
            T.X("Demandes de place pour une famille à la même adresse : lire la raison, puis accepter ou refuser."),
            null, "/tableau/admin/appareils",
            a => a.Nombre("famillesEnAttente") is { } n ? new Compteur(T.F("{0} en attente", n), n > 0) : null),
        new(T.X("Base Qc"), "drapeau",
            T.X("Les joueurs marqués québécois par les membres (amis Qc) : la base de joueurs du Québec."),
            null, "/tableau/admin/appareils",
            a => a.Nombre("baseQc") is { } n ? new Compteur(T.F("{0} joueur(s)", n), false) : null),
        new(T.X("Codes de tournoi Riot"), "epees",
            T.X("Créer les codes tournament/v5 des matchs de Cup et suivre leurs résultats."),
            null, "/tableau/admin/riot-tournoi",
            a => a.Nombre("codesRiot") is { } n
                ? new Compteur(T.F("{0} code(s)", n) + (a.Nombre("resultatsRiot") is { } r ? " · " + T.F("{0} résultat(s)", r) : ""), false)
                : null),
        new(T.X("Le Grand Tournoi"), "drapeau",
            T.X("L'événement du samedi : démarrer, codes, gagnants, présence, caméra, format, vocal et mode essai."),
            "/admin/evenement", null,
            a => a.Moi?.EvenementEnDirect == true
                ? new Compteur(T.X("en direct"), true)
                : new Compteur(T.X("à faire maintenant"), false)),
        new(T.X("L'application"), "astrolabe",
            T.X("Installations, ouvertures, comptes connectés en direct, versions ouvertes et mise à jour obligatoire."),
            "/admin/app", null, _ => new Compteur(T.X("en direct"), false)),
        new(T.X("Ironman"), "epees",
            T.X("Créer une compétition, gains en argent à verser (adresse Interac) et skins à offrir."),
            "/admin/ironman", null, _ => new Compteur(T.X("gains à remettre"), false)),
        new(T.X("Relancer les membres"), "parchemin",
            T.X("Qui n'a pas fini ses étapes ; un clic sur une étape envoie un message privé Discord au membre."),
            "/admin/relances", null,
            _ => new Compteur(T.X("par Discord"), false)),
        new(T.X("Tournois"), "epees",
            T.X("Les tournois du Cercle Orion (créer, gérer), et qui crée des tournois gratuitement ou au prix par défaut."),
            "/admin/tournois", null, _ => new Compteur(T.X("gratuit ou payant"), false)),
        new(T.X("Aidants et équipes"), "bouclier",
            T.X("Approuver les aidants (assistance entre membres) et ajouter directement un joueur à une équipe."),
            "/admin/aidants", null, _ => new Compteur(T.X("à approuver"), false)),
        new(T.X("Assistance à distance"), "oeil",
            T.X("Le membre te donne son code d'aide : tu vois son application et tu lui montres où cliquer, sans jamais cliquer chez lui."),
            "/admin/aide", null, _ => new Compteur(T.X("code du membre"), false)),
        new(T.X("Compilation"), "parchemin",
            T.X("Compiler, essayer, publier une version, et la copie publique du code pour GitHub."),
            "/admin/compilation", null, _ => new Compteur(T.X("aide-mémoire"), false)),
        new(T.X("Empreintes officielles"), "cle",
            T.X("Les copies de l'application acceptées par le serveur ; une copie inconnue s'arrête."),
            "empreintes", null,
            a => a.Compte("hashInconnus") is { } inconnues and > 0
                ? new Compteur(T.F("{0} inconnue(s)", inconnues), true)
                : a.Compte("hashesOfficiels") is { } officiels
                    ? new Compteur(T.F("{0} enregistrée(s)", officiels), false)
                    : null)
    };

    /// <summary>
    /// JSON from AlertesSecuriteAsync(24). Compte counts its top-level arrays and Nombre reads its
    /// "compteurs" object. It stays null when the viewer is not a full admin.
    /// </summary>
    private JsonObject? _alertes;
    private ModePaiement? _modePaiement;
    private AccesApp? _acces;
    /// <summary>
    /// Signed: a negative count takes tokens away, as the message in DonnerJetons shows.
    /// </summary>
    private int _jetonsNombre;
    private string _jetonsJoueur = "";
    private string _jetonsNote = "";
    private string? _groupe;
    private string _compteAcces = "";
    private DateTime? _debutSaison;

    /// <summary>
    /// Returns the number of elements in the array under the key. It returns null when alerts are
    /// not loaded or the key does not hold an array, and an empty array gives 0.
    /// </summary>
    private int? Compte(string cle) =>
        _alertes?[cle] is JsonArray liste ? liste.Count : null;

    /// <summary>
    /// Returns null when the key is missing or its value does not convert to an int, for example a
    /// string or a fractional number.
    /// </summary>
    private int? Nombre(string cle) =>
        _alertes?["compteurs"]?[cle] is JsonValue valeur && valeur.TryGetValue(out int n) ? n : null;

    /// <summary>
    /// Missing lists count as 0, and the result is null only while alerts are unloaded, so the tile
    /// can tell "not loaded" apart from "nothing to review". For example, 2 multiple accounts and 1
    /// poll, with the other keys absent, give 3.
    /// </summary>
    private int? ARevoir => _alertes is null ? null
        : new[] { "comptesMultiples", "ordinateursPartages", "ipPartagees", "sondages", "hashInconnus" }
            .Sum(c => Compte(c) ?? 0);

    private async Task DonnerJetons()
    {
        // The player and count are copied into locals, so the call uses the values present at
        // click time.
        int? solde = null;
        string joueur = _jetonsJoueur.Trim();
        int jetons = _jetonsNombre;
        // The message is chosen by sign: -5 gives "5 jetons retirés à …", and 0 also takes the
        // "retirés" branch.
        if (await Agir(async () => solde = await Api.DonnerJetonsAsync(joueur, jetons, _jetonsNote.Trim()),
            jetons > 0 ? T.F("{0} jetons donnés à {1}.", jetons, joueur) : T.F("{0} jetons retirés à {1}.", -jetons, joueur)))
        {
            // The balance is appended only when the API returned one. The fields are cleared only
            // after success, so a failed attempt keeps what was typed.
            if (solde is { } s) Info += " " + T.F("Nouveau solde : {0}.", s);
            _jetonsJoueur = "";
            _jetonsNombre = 0;
            _jetonsNote = "";
        }
    }

    /// <summary>
    /// _groupe takes the value the server sends back, not the argument.
    /// </summary>
    private Task ChangerGroupe(string groupe) => Agir(async () => _groupe = await Api.ChangerGroupeInscriptionsAsync(groupe), T.X("Groupe des prochains inscrits enregistré."));

    private async Task ChangerDebut()
    {
        string? retenu = null;
        // With no date chosen, an empty string is sent.
        if (await Agir(async () => retenu = await Api.ChangerDebutSaisonAsync(_debutSaison?.ToString("yyyy-MM-dd") ?? ""),
            T.X("Départ de la saison enregistré.")))
        {
            // If the server's answer does not parse, the date already shown is kept.
            _debutSaison = DateTime.TryParse(retenu, out var d) ? d : _debutSaison;
        }
    }

    /// <summary>
    /// The API returns the whole access state, which replaces _acces.
    /// </summary>
    private Task Restreindre(bool oui) => Agir(async () => _acces = await Api.ChangerAccesAppAsync(restreint: oui),
        oui ? T.X("L'application est maintenant réservée aux comptes choisis.") : T.X("L'application est ouverte à tous."));

    private async Task AjouterAcces()
    {
        // The typed account is cleared only when the addition succeeds.
        if (await Agir(async () => _acces = await Api.ChangerAccesAppAsync(ajouter: _compteAcces.Trim()), T.X("Compte ajouté.")))
            _compteAcces = "";
    }

    private Task RetirerAcces(long id) =>
        Agir(async () => _acces = await Api.ChangerAccesAppAsync(retirer: id), T.X("Compte retiré."));

    protected override async Task ChargerAsync()
    {
        // A null Moi or any level other than "complet" leaves every field null, so the tiles show
        // no counters and the forms have no state.
        if (Moi?.Admin != "complet") return;
        // This call is not wrapped in a try, so an ApiErreur here leaves ChargerAsync before the
        // four later fetches run.
        _alertes = await Api.AlertesSecuriteAsync(24);
        try
        {
            // An empty or unreadable answer leaves the season start null.
            _debutSaison = DateTime.TryParse(await Api.DebutSaisonAsync(), out var deb) ? deb : null;
        }
        catch (ApiErreur) { }
        try { _groupe = await Api.GroupeInscriptionsAsync(); } catch (ApiErreur) { _groupe = null; }
        try { _acces = await Api.AccesAppAsync(); } catch (ApiErreur) { _acces = null; }
        try { _modePaiement = await Api.ModePaiementAsync(); } catch (ApiErreur) { _modePaiement = null; }
    }

    private async Task ChangerMode(string mode)
    {
        // The new mode comes from the API, but the with expression copies back Modes and
        // CleTestInstallee from the previous state; if the mode was never loaded, these become
        // null and false. On failure, the method returns without writing its own Info.
        if (await Agir(async () => _modePaiement = await Api.ChangerModePaiementAsync(mode) with
        { Modes = _modePaiement?.Modes, CleTestInstallee = _modePaiement?.CleTestInstallee ?? false })
            is not true) return;
        // mode must be one of the ModesPaiement keys, otherwise First throws
        // InvalidOperationException.
        Info = T.F("Mode de paiement : {0}.", ModesPaiement.First(m => m.Cle == mode).Titre);
    }

    private void Ouvrir(Tuile t)
    {
        // "/admin/ironman" navigates to "admin/ironman", while "alertes" becomes
        // "guet?vue=alertes". A tile with neither Vue nor Web does nothing.
        if (t.Vue is { } vue) Nav.NavigateTo(vue.StartsWith('/') ? vue[1..] : "guet?vue=" + vue);
        else if (t.Web is { } web) Site.Ouvrir(web);
    }

    /// <summary>
    /// Used only for tiles whose destination is a Web path.
    /// </summary>
    [Inject] private NavigationSite Site { get; set; } = default!;
}
