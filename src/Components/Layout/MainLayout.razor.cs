using System.Runtime.CompilerServices;
using garnevan.sydario.com.Components.Grimoire;
using garnevan.sydario.com.Components.Ornements;
using garnevan.sydario.com.Services;
using garnevan.sydario.com.Services.Api;
using garnevan.sydario.com.Services.Lcu;
using garnevan.sydario.com.Services.Messagerie;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Routing;
using Microsoft.AspNetCore.Components.Web;

namespace garnevan.sydario.com.Components.Layout
{
/// <summary>
/// Le cahier : la reliure (le menu, l'état du client et le compte) à gauche
/// et la feuille à droite.
/// </summary>
public partial class MainLayout : LayoutComponentBase, IDisposable
{
    [Inject] private Parametres Reglages { get; set; } = default!;
    [Inject] private SurveillantMatchs Matchs { get; set; } = default!;
    [Inject] private NavigationSite SiteBriberix { get; set; } = default!;
    [Inject] private IApiBriberix Api { get; set; } = default!;
    [Inject] private CoffreMessagerie Messagerie { get; set; } = default!;
    [Inject] private SessionBriberix Session { get; set; } = default!;
    [Inject] private SurveillantLol Surveillant { get; set; } = default!;
    [Inject] private NavigationManager Navigation { get; set; } = default!;

    private int _alertesGuet;
    private System.Threading.Timer? _minuterieGuet;
    private int? _nonLuesAvant;
    private int _nouvelles;
    private PartageOrdinateur? _partage;
    private EtatLol _etat = EtatLol.Initial;

    /// <summary>Les écrans ouverts sans compte actif.</summary>
    private static readonly string[] Publics =
        ["seuil", "inscription", "reinitialiser", "parametres", "bibliotheque", "diagnostic-lcu"];

    /// <summary>Les écrans ouverts avant le serment et les documents à signer.</summary>
    private static readonly string[] HorsBarrieres =
        ["serment", "carte-joueur", "lois", "sceaux", "parametres", "bibliotheque", "missives", "diagnostic-lcu", "justification"];

    /// <summary>Les lectures qui réchauffent un écran avant son ouverture.</summary>
    private static readonly Dictionary<string, Func<IApiBriberix, Task>> Precharges = new()
    {
        ["missives"] = api => Task.WhenAll(api.NotificationsAsync(false, null), api.InvitationsAsync()),
        ["bestiaire"] = api => Task.WhenAll(api.FicheAsync(), api.MesComptesRiotAsync(), api.ConnexionsAsync(),
            api.MesEquipesAsync(), api.MesDisponibilitesAsync()),
        ["confrerie"] = async api =>
        {
            var equipes = await api.MesEquipesAsync();
            // The active team is preferred, falling back to the first. With no team, nothing is
            // loaded.
            var equipe = equipes.FirstOrDefault(m => m.Active) ?? equipes.FirstOrDefault();
            if (equipe is not null)
                await Task.WhenAll(api.GestionEquipeAsync(equipe.Equipe.Id), api.DisponibilitesEquipeAsync(equipe.Equipe.Id));
        },
        ["ordre"] = api => api.MesOrganisationsAsync(),
        ["lobby"] = api => Task.WhenAll(api.MesEquipesAsync(), api.AmisBriberixAsync()),
        ["registres"] = api => api.EquipesAsync(null, null, null),
        ["herauts"] = api => api.DiffusionsAsync(),
        ["sceaux"] = api => Task.WhenAll(api.AppareilsAsync(), api.DocumentsAsync(), api.ProtectionAsync()),
        ["taverne"] = api => api.ResumeRecherchesAsync(null, null, null)
    };

    /// <summary>Les sections du menu et leurs signets.</summary>
    private static (string Section, EcransApp.Entree[] Entrees)[] Menu => EcransApp.Menu;

    // Un écran de compétition attend l'accord sur l'empreinte avant de s'ouvrir.
    private bool EcranDeCompetition =>
        EcransApp.Competitions.Contains(
            Navigation.ToBaseRelativePath(Navigation.Uri).Split('?', '#', '/')[0]);

    // Les écrans qui dépendent d'une partie du serveur pas encore disponible
    // s'affichent « bientôt » plutôt qu'en erreur.
    private static Dictionary<string, (string Domaine, string Titre, string Site)> EcransServeur => EcransApp.EcransServeur;


    private (string Domaine, string Titre, string Site)? EcranBientot =>
        EcransServeur.TryGetValue(Navigation.ToBaseRelativePath(Navigation.Uri).Split('?', '#', '/')[0],
                                  out var b) && Api.DomaineBientot(b.Domaine) ? b : null;
    // Le survol ou le focus d'un signet précharge les données de l'écran
    // visé, au plus une fois toutes les dix secondes par entrée.
    private readonly Dictionary<string, DateTimeOffset> _precharge = new();

    private void Precharger(string chemin)
    {
        // Skipped when signed out, when the path has no preload, or when the last one for this
        // path was under ten seconds ago.
        if (Session.Moi is null || !Precharges.TryGetValue(chemin, out var lecture)
            || (_precharge.TryGetValue(chemin, out var dernier)
                && DateTimeOffset.UtcNow - dernier < TimeSpan.FromSeconds(10)))
            return;
        // The timestamp is stamped before the read starts, so repeated hovers don't stack
        // requests. A failed read still counts toward the ten seconds.
        _precharge[chemin] = DateTimeOffset.UtcNow;
        _ = Task.Run(async () => { try { await lecture(Api); } catch (ApiErreur) { } });
    }

    /// <summary>Un signet dont la partie du serveur est à venir est marqué « bientôt », avant le clic.</summary>
    private bool CheminBientot(string chemin) =>
        EcransServeur.TryGetValue(chemin, out var b) && Api.DomaineBientot(b.Domaine);

    /// <summary>La clé de la feuille : chaque adresse recrée la page.</summary>
    private string Page => Navigation.Uri;

    private int NonLues => Session.Moi?.Compteurs.NotificationsNonLues ?? 0;

    private string TexteVeille => _etat.Client switch
    {
        EtatClient.Ferme => T.X("sommeille"),
        EtatClient.SansCompte => T.X("ouvert, sans compte"),
        _ => _etat.PhaseTexte
    };


    private string ClasseVeille => _etat.Client switch
    {
        EtatClient.Ferme => "",
        EtatClient.SansCompte => "ouvert",
        _ => _etat.EnPartie ? "en-partie" : "connecte"
    };

    private async Task LireGuet()
    {
        // Seuls les comptes d'administration complète voient l'alerte.
        if (Session.Moi?.Admin != "complet") { _alertesGuet = 0; return; }
        try
        {
            // Les sondages et les copies inconnues s'additionnent.
            var g = await Api.AlertesSecuriteAsync(24);
            // A missing or non-array entry counts 0; for example, 2 probes and 3 unknown hashes
            // give 5.
            _alertesGuet = g["sondages"] is System.Text.Json.Nodes.JsonArray arr ? arr.Count : 0;
            _alertesGuet += g["hashInconnus"] is System.Text.Json.Nodes.JsonArray inconnus ? inconnus.Count : 0;
            StateHasChanged();
        }
        catch (ApiErreur) { }
    }

    protected override async Task OnInitializedAsync()
    {
        // The first check runs after five seconds, then every minute. InvokeAsync brings the timer
        // thread back to the renderer.
        _minuterieGuet = new System.Threading.Timer(_ => InvokeAsync(LireGuet),
            null, TimeSpan.FromSeconds(5), TimeSpan.FromMinutes(1));
        Navigation.LocationChanged += SurNavigation;
        _etat = Surveillant.Etat;
        Surveillant.Change += SurChangement;
        Session.Change += SurSession;
        Messagerie.Change += SurSession;
        // Les réglages changés ailleurs se reflètent tout de suite.
        Reglages.Modifies += SurSession;
        SiteBriberix.EcranDemande += SurEcranDemande;
        Matchs.Change += SurMatchs;
        // The session must be initialised before Garder, which does nothing until Session.Pret is
        // set.
        await Session.InitialiserAsync();
        Garder();
        await DemanderPartage();
    }

    /// <summary>Ramène à une page permise quand le compte visible n'y est pas admis.</summary>
    private void Garder()
    {
        if (!Session.Pret) return;
        var uri = Navigation.ToBaseRelativePath(Navigation.Uri);  // le signet pour revenir
        var chemin = uri.Split('?', '#')[0];
        var section = chemin.Split('/')[0];
        // Sans compte actif : seuls les écrans publics restent ouverts ; les
        // autres renvoient au seuil avec l'adresse de retour.
        var membre = Session.Moi;
        if (membre is null)
        {
            if (!Publics.Contains(section))
                Navigation.NavigateTo(chemin.Length == 0 ? "seuil"
                    : "seuil?retour=" + Uri.EscapeDataString(uri),
                    forceLoad: false);
            return;
        }
        // Ces écrans restent accessibles avant le serment et les documents.
        if (HorsBarrieres.Contains(section)) return;
        // Le serment d'abord ; puis les documents qui restent à signer.
        if (!membre.RolesChoisis) Navigation.NavigateTo("serment", forceLoad: false);
        else if (membre.DocumentsASigner.Count > 0) Navigation.NavigateTo("lois", forceLoad: false);
    }

    private void SurNavigation(object? sender, LocationChangedEventArgs e)
    {
        // L'écran ouvert se marque vu ; le chemin seul, sans paramètres.
        if (Session.Moi is { } vu)
            Reglages.MarquerVu(vu.Id, "ecran:" + Navigation.ToBaseRelativePath(e.Location)
                .Split('?', '#', '/')[0]);
        Garder();
        StateHasChanged();
    }

    /// <summary>Les notifications nouvelles depuis le dernier passage.</summary>
    private void SurveillerNonLues()
    {
        var n = NonLues;
        // The first call only records a baseline. Later rises count as new unless the missives
        // screen is open; a rise from 3 to 5 adds 2.
        if (_nonLuesAvant is { } avant && n > avant
            && !Navigation.Uri.Contains("/missives", StringComparison.Ordinal))
            _nouvelles += n - avant;
        // Reaching zero unread clears the new count.
        if (n == 0) _nouvelles = 0;
        _nonLuesAvant = n;
    }

    /// <summary>Les écrans de recrutement sont cachés aux comptes qui ne recrutent pas.</summary>
    private bool Visible(EcransApp.Entree e) =>
        _recruteur || !EcransApp.Recruteurs.Contains(e.Chemin);

    // Le registre des recrues ne compte que le serveur réel : la
    // démonstration n'a pas de recruteur à pister, et l'interroger échouerait.
    private long? _recruteurPour;
    private bool _recruteur;

    private async Task VerifierRecruteur()
    {
        var id = Session.Moi?.Id;
        // The check reruns only when the visible account changes, and the flag is reset first.
        if (id == _recruteurPour) return;
        _recruteurPour = id;
        _recruteur = false;
        if (id is null || Session.EstSimulee) return;
        try
        {
            var r = await Api.RecrutementAsync();
            // The flag is set only if the same account is still visible once the call returns; a
            // successful call is enough.
            _recruteur = Session.Moi?.Id == id;
            StateHasChanged();
        }
        catch (ApiErreur) { }
    }

    private void SurSession()
    {
        _ = InvokeAsync(async () => { _ = VerifierRecruteur(); SurveillerNonLues(); Garder(); StateHasChanged();
            await DemanderPartage(); });
    }

    // La question du partage de l'ordinateur se pose une seule fois par
    // compte pendant la vie de l'application.
    private readonly HashSet<long> _partageDemande = [];

    private async Task DemanderPartage()
    {
        // HashSet.Add is false for an account already asked. The id is recorded before the call,
        // so a failed call doesn't ask again.
        if (Session.Moi is { OrdinateurPartageAConfirmer: true } m && _partageDemande.Add(m.Id))
        { /* on interroge */ }
        else return;
        // The answer is kept only when it still needs confirming.
        try { _partage = await Api.PartageOrdinateurAsync(); if (_partage is { AConfirmer: false }) _partage = null; StateHasChanged(); }
        catch (ApiErreur) { }
    }

    private void SurChangement(EtatLol etat)
    {
        _etat = etat;
        _ = InvokeAsync(StateHasChanged);
    }

    /// <summary>L'écran a déjà été ouvert ; sinon son signet porte une lueur.</summary>
    private bool EcranVu(string chemin)
    {
        var m = Session.Moi;
        // Sans mémoire (le poste, avant connexion) la lueur n'a pas de sens ; ne
        // rien marquer jamais plutôt que d'allumer chaque écran à chaque lancement.
        return m is null || chemin == "" || Reglages.EstVu(m.Id, "ecran:" + chemin);
    }

    // Le signet du grand tournoi s'anime pendant un événement en direct,
    // celui des matchs clignote tant qu'un match est en cours.
    private string ClasseSignet(string chemin) => chemin switch
    {
        "grand-tournoi" when Session.Moi?.EvenementEnDirect == true => "signet en-direct",
        "matchs" when Matchs.EnCours > 0 => "signet clignote",
        _ => "signet"
    };

    /// <summary>Un match a changé d'état : le menu se redessine.</summary>
    private void SurMatchs() => _ = InvokeAsync(StateHasChanged);

    /// <summary>Un autre service demande à changer d'écran ; la navigation
    /// repasse par les gardes.</summary>
    private void SurEcranDemande(string ecran) =>
        _ = InvokeAsync(() => Navigation.NavigateTo(ecran, forceLoad: false));

    /// <summary>
    /// Every handler attached in OnInitializedAsync is detached here; SurSession was attached three
    /// times and is removed three times.
    /// </summary>
    public void Dispose()
    {
        SiteBriberix.EcranDemande -= SurEcranDemande;
        Matchs.Change -= SurMatchs;
        _minuterieGuet?.Dispose();
        Navigation.LocationChanged -= SurNavigation;
        Surveillant.Change -= SurChangement;
        Session.Change -= SurSession;
        Messagerie.Change -= SurSession;
        Reglages.Modifies -= SurSession;
    }
}
}
