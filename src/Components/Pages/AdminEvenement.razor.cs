using garnevan.sydario.com.Components.Grimoire;
using garnevan.sydario.com.Services;
using garnevan.sydario.com.Services.Api;
using Microsoft.AspNetCore.Components;

namespace garnevan.sydario.com.Components.Pages;

/// <summary>
/// Le Grand Tournoi — l'administration : ce qu'il y a à faire dans chaque Cup,
/// dans l'ordre, avec le bouton à côté.
/// </summary>
public partial class AdminEvenement : PageGrimoire
{
    /// <summary>Toutes les Cups.</summary>
    IReadOnlyList<CupEnDirect> _cups = [];

    protected override async Task ChargerAsync()
    {
        // Only full admins load anything. For anyone else `_cups` stays empty and no panel is
        // requested.
        if (Moi?.Admin == "complet")
            try
            {
                _cups = await Api.EvenementAsync();
                // The current cup is kept across reloads. It is picked again only when none is set
                // or it has left the list.
                if (_cup.Length == 0 || _cups.All(c => c.Cup != _cup))
                {
                    var demandee = System.Web.HttpUtility.ParseQueryString(new Uri(Nav.Uri).Query)["cup"];
                    // The fallback order is: the `?cup=` query value matched by Cup or Slug, then
                    // the first live cup (St set and Mode below 4), then the first cup, then ""
                    // when the list is empty.
                    _cup = _cups.FirstOrDefault(c => c.Cup == demandee || c.Slug == demandee)?.Cup
                        ?? _cups.FirstOrDefault(c => c.Etat?.St is not null && c.Etat.Mode < 4)?.Cup
                        ?? _cups.FirstOrDefault()?.Cup ?? "";
                }
                // With no cups, no panel is requested and `_panneau` stays as it was.
                if (_cup.Length > 0)
                    Poser(await Api.PanneauEvenementAsync(_cup));
            }
            catch (ApiErreur) { /* affiché tout seul */ }
    }

    static readonly string[] LibellesServeur =
    [
        T.N("Caméra optionnelle"), T.N("Caméra obligatoire"), T.N("BO1 à tous les tours"),
        T.N("BO1, puis finale en BO3"), T.N("BO1, puis demi-finales et finale en BO3"),
        T.N("BO3 à tous les tours"),
    ];
    string _cup = "";
    /// <summary>
    /// A cup with no state gives a null icon. The leading space that leaves is removed by Trim.
    /// </summary>
    IReadOnlyList<(string, string)> OngletsCups => _cups
        .Select(c => (c.Cup, (c.Etat?.D.Icon + " " + c.Nom + (c.Etat?.St is not null && c.Etat.Mode < 4 ? " · " : "")
            + (c.Etat?.St is not null && c.Etat.Mode < 4 ? T.X("en direct") : "")).Trim()))
        .ToList();
    /// <summary>Un relevé toutes les 10 s : ce qui se passe sur Discord est hors du tableau.</summary>
    System.Threading.Timer? _relecture;
    /// <summary>Un nouvel affichage chaque seconde, pour les comptes à rebours.</summary>
    System.Threading.Timer? _horloge;

    protected override void OnInitialized()
    {
        // Chaque cadran se recalcule à la seconde : une minute de repos
        // n'est plus une minute, c'est un décompte.
        _relecture = new Timer(_ => _ = InvokeAsync(Relire),
            null, TimeSpan.FromSeconds(10), TimeSpan.FromSeconds(10));
        _horloge = new Timer(_ => _ = InvokeAsync(StateHasChanged),
            null, TimeSpan.FromSeconds(1), TimeSpan.FromSeconds(1));
    }

    async Task Relire()
    {
        // Refreshing is skipped while an action runs, while a confirmation is open so the panel
        // cannot change under the question, and when no cup is chosen.
        if (Occupe || _cup.Length == 0 || _confirmation is not null
            || Moi?.Admin != "complet")
            return;
        try
        {
            Poser(await Api.PanneauEvenementAsync(_cup));
            StateHasChanged();
        }
        catch (ApiErreur) { }
    }

    PanneauEvenement? _panneau;
    void Poser(PanneauEvenement p)
    {
        // This is also true for the first panel, since `_panneau` is null. Fields are overwritten
        // only on a cup change or when empty, so edits in progress survive the 10-second refresh.
        var autre = _panneau?.Cup != p.Cup;
        _panneau = p;
        // Un réglage se prépare ici-même : il vaut faire ce que l'écran dit.
        if (autre || _modeCodes.Length == 0) _modeCodes = p.ModeCodes;
        if (autre || _camera.Length == 0) _camera = p.Camera;
        if (autre || _format.Length == 0) _format = p.Format;
        // Codes and scores are keyed by match Idx alone, so they must not carry over to another
        // cup.
        if (autre) { _codes.Clear(); _scores.Clear(); }
    }

    async Task ChoisirCup(string cup)
    {
        if (cup == _cup) return;
        _cup = cup;
        // Clearing here makes Poser treat the incoming panel as another cup and hides the old
        // cup's panel while loading.
        _panneau = null;
        await Agir(async () => Poser(await Api.PanneauEvenementAsync(cup)));
    }

    string _minutes = "15";
    string _factices = "8";
    /// <summary>Comment se prennent les codes : manuel, fictif, ou Riot.</summary>
    string _modeCodes = "";
    string _camera = "";
    string _format = "";
    string _taxe = "";
    string _virement = "";

    /// <summary>Le code saisi pour chaque match, puis son pointage.</summary>
    readonly Dictionary<int, string> _codes = [];
    readonly Dictionary<int, string> _scores = [];

    Task Agir1(string action, Dictionary<string, object?>? champs = null) =>
        Agir(async () =>
        {
            var r = await Api.ActionEvenementAsync(_cup, action, champs ?? []);
            // Un changement de réglage ne valait rien s'il n'était que dans
            // le navigateur : on le pousse, puis on relit ce qu'il en reste.
            Info = r.Message ?? T.X("C'est fait.");
            if (r.Selection is { Length: > 0 } lien)
                Nav.NavigateTo("conclave/" + Uri.EscapeDataString(lien));
            // The panel is reloaded even after a navigation to the selection.
            Poser(await Api.PanneauEvenementAsync(_cup));
        });

    /// <summary>
    /// L'action attend d'être confirmée. Les décisions qui touchent tout le
    /// monde – publier sur Mastodon, inventer un résultat, écrire aux joueurs –
    /// se demandent deux fois.
    /// </summary>
    Demande? _confirmation;

    void Confirmer(string question, string action, Dictionary<string, object?>? champs = null) =>
        _confirmation = new(question, action, champs ?? []);

    async Task ConfirmerOui()
    {
        var a = _confirmation;
        if (a is null) return;
        // The confirmation is cleared before acting so a second click finds nothing to run and the
        // refresh can resume.
        _confirmation = null;
        await Agir1(a.Action, a.Champs);
    }

    Task EnregistrerRetenues() => Agir1("retenues",
        new() { ["tax"] = _taxe.Trim(), ["transfer"] = _virement.Trim() });

    /// <summary>
    /// A match is identified by the cup's current round plus its index.
    /// </summary>
    static Dictionary<string, object?> Match(EtatCupDirect c, MatchDirect m) =>
        new() { ["round"] = c.Round, ["idx"] = m.Idx };
}
