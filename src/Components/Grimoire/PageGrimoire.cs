using garnevan.sydario.com.Services;
using garnevan.sydario.com.Services.Api;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;


namespace garnevan.sydario.com.Components.Grimoire;

// Base des écrans : les événements en temps réel sont relayés aux écrans qui s'y
// sont abonnés, et le rafraîchissement d'une route déjà lue relance la lecture.
public abstract class PageGrimoire : ComponentBase, IDisposable
{
    /// <summary>
    /// These are the routes this screen has read successfully. Only a refresh of one of them
    /// triggers a reload. Every access is locked.
    /// </summary>
    private readonly HashSet<string> _routesLues = [];
    private bool _relecturePrevue;

    [Inject] protected IApiBriberix Api { get; set; } = default!;
    [Inject] protected SessionBriberix Session { get; set; } = default!;
    [Inject] protected NavigationManager Nav { get; set; } = default!;
    [Inject] protected DataDragon Dd { get; set; } = default!;

    protected Moi? Moi => Session.Moi;
    protected Referentiel? R => Session.Referentiel;

    protected bool Occupe { get; private set; }
    protected string? Erreur { get; set; }
    protected bool Charge { get; set; } = true;
    protected string? ChampFautif { get; set; }
    protected string? CodeErreur { get; set; }

    protected string? Info { get; set; }
    private void SurRafraichi(string route)
    {
        // Refreshes for routes this screen never read are dropped. While a reload is pending,
        // further refreshes are ignored, so a burst gives one reload.
        lock (_routesLues) { if (!_routesLues.Contains(route) || _relecturePrevue) return; }
        _relecturePrevue = true;
        _ = InvokeAsync(async () =>
        {
            // Un court moment pour laisser s'achever la plus longue lecture (en
            // plusieurs appels successifs), puis une seule relecture, dédoublonnée.
            await Task.Delay(120);
            // Cleared before the reload, so a refresh arriving during it schedules another one.
            _relecturePrevue = false;
            // Skipped while an action runs, so a reload never overlaps an action.
            if (!Occupe) await Lire(ChargerAsync);
            StateHasChanged();
        });
    }

    protected override async Task OnInitializedAsync()
    {
        // Both handlers are removed in Dispose. Rafraichi is static, so a missed unsubscribe would
        // keep this component reachable.
        Session.Flux += RelayerFlux;
        ApiBriberixHttp.Rafraichi += SurRafraichi;
        // Cancelled in the finally block, so the watchdog stops as soon as the first read ends,
        // whether it succeeded or failed.
        using var cts = new CancellationTokenSource();
        // Si la lecture initiale traîne plus de 15 s, on note dans le journal les
        // requêtes encore en cours. On n'interrompt jamais la lecture : elle peut
        // encore aboutir.
        _ = Surveiller(cts.Token);
        try
        {
            await Session.InitialiserAsync();

            await Lire(ChargerAsync);
        }
        finally { cts.Cancel(); Charge = false; }
    }
    protected virtual Task ChargerAsync()
    {
        return Task.CompletedTask;
    }
    private async Task Surveiller(CancellationToken ct)
    {
        try
        {

            // Cancellation throws here and is swallowed, so nothing is logged when the read ends
            // within 15 s.
            await Task.Delay(TimeSpan.FromSeconds(15), ct);
            var enCours = ApiBriberixHttp.RequetesEnCours();
            Journal.Noter(new TimeoutException("Chargement toujours en cours après 15 s."), $"{GetType().Name} : requêtes en cours = {enCours}");
            
        }
        catch (OperationCanceledException) { ; }
    }
    protected Task RechargerAsync()
    {
        return Lire(ChargerAsync);
    }
    // En temps réel : on ne refait pas un aller-retour sur toute la page. Seuls les
    // écrans qui montrent un flux précis écoutent, et ne relisent que lorsqu'il en
    // arrive un (dont ils ont besoin), en silence.

    protected virtual IReadOnlyCollection<string> FluxEcoutes => Array.Empty<string>();
    private void RelayerFlux(EvenementFlux e)
    {
        // Ignored unless the subclass lists this event type. The default empty list means no live
        // reload.
        if (FluxEcoutes.Contains(e.Type))
        {
            _ = InvokeAsync(async () =>
            {
                if (!Occupe) await Lire(ChargerAsync);
                StateHasChanged();
            });
        }
    }

    // Chaque lecture note les routes qu'elle a lues : seul le rafraîchissement de
    // l'une d'elles relance l'écran. Comptage par routes distinctes, sans doublon.
    protected async Task Lire(Func<Task> lecture)
    {
        var lues = new HashSet<string>();
        ApiBriberixHttp.Lectures.Value = lues;

        try
        {
            await lecture();
            // Merged only after success. A failed read registers no route, so refreshes of its
            // routes don't reload the screen.
            lock (_routesLues) _routesLues.UnionWith(lues);
        }
        catch (ApiErreur e)
        {
            Traiter(e);
        }
        catch (Exception e) when (e is not OperationCanceledException)
        {
            // Une requête échouée qui n'est pas attendue (réponse décodée de travers,
            // Cloudflare qui répond 200, colonne qui manque côté base) ne doit PAS
            // lâcher l'écran : on dit ce qui se passe, on journalise, et l'écran
            // reste réessayable.
            Journal.Noter(e, $"{GetType().Name} : lecture de l'écran");
            Erreur = T.F("Cet écran n'a pas pu tout lire ({0} : {1}). Le détail est noté dans erreurs.log.", e.GetType().Name, e.Message);
        }
    }

    // Toutes les actions passent ici : elles ne se déclenchent pas deux fois,
    // montrent un état « en cours », et remontent les erreurs proprement.
    protected async Task<bool> Agir(Func<Task> action, string? succes = null)
    {
        // A re-entrant call, such as a double click, returns false without running the action.
        if (Occupe) { return false; }
        Occupe = true;
        Erreur = null;

        ChampFautif = null;
        CodeErreur = null;

        Info = null;
        // Renders the busy state and cleared messages before the action is awaited.
        StateHasChanged();

        try
        {
            await action();
            // An action may set its own Info. The success text applies only when it didn't.
            // Exceptions other than ApiErreur propagate, but the finally block still clears
            // Occupe.
            if (Info is null) { Info = succes; }
            return true;
        }
        catch (ApiErreur e)
        {
            Traiter(e);
            return false;
        }
        finally
        {
            Occupe = false;
            StateHasChanged();
        }
    }

    private void Traiter(ApiErreur e)
    {
        CodeErreur = e.Code;

        // Only signed-in users are redirected. Anyone else falls through to the later checks.
        if (e.Code == "justification_requise" && Session.Moi is not null)
        {
            Nav.NavigateTo("justification");
            return;
        }

        if (e.NonConnecte)
        {
            _ = Session.RafraichirAsync();
            var retour = Nav.ToBaseRelativePath(Nav.Uri);
            // Not redirecting from a seuil page avoids a redirect loop. Example: from "equipe/5"
            // it goes to "seuil?expire=1&retour=equipe%2F5".
            if (!retour.StartsWith("seuil", StringComparison.Ordinal))
            {
                Nav.NavigateTo(retour.Length == 0 ? "seuil?expire=1" : $"seuil?expire=1&retour={Uri.EscapeDataString(retour)}");
            }
            return;
        }
        if (e.BarriereRoles) { Nav.NavigateTo("serment"); return; }
        if (e.BarriereDocuments) { Nav.NavigateTo("lois"); return; }
        // "bientot" is shown as information, not as an error, and marks no field.
        if (e.Code == "bientot") { Info = e.Message; return; }
        Erreur = e.Message;
        ChampFautif = e.Champ;
    }

    protected string Champ(string nom)
    {
        // Returns CSS classes: "champ fautif" applies both classes.
        return ChampFautif == nom ? "champ fautif" : "champ";
    }

    public virtual void Dispose()
    {
        Session.Flux -= RelayerFlux;
        ApiBriberixHttp.Rafraichi -= SurRafraichi;

        GC.SuppressFinalize(this);

    }
}
