/*
 * Shows the player a banner for the help session held by the injected AssistanceAide service.
 * While a session exists, the banner shows either the code to pass on or the administrator who is
 * present, along with the minutes left and a stop button. Once the session ends, an end banner
 * stays for ten seconds unless dismissed. The component subscribes to the service's Change and
 * Fleche events on init and unsubscribes on dispose: Change triggers a re-render, and Fleche
 * forwards screen coordinates to a JavaScript helper. A 20-second timer keeps the minute count
 * fresh, and after each render the JavaScript side is switched on or off whenever session presence
 * changes.
 */
using garnevan.sydario.com.Services;
using garnevan.sydario.com.Services.Api;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;

namespace garnevan.sydario.com.Components.Grimoire;

/// <summary>
/// Assistance à distance, côté joueur : un bandeau montre le code d'aide ou
/// l'administrateur présent — le joueur garde la main sur ses clics. L'administrateur
/// peut seulement lui montrer où cliquer.
/// </summary>
public class AssistanceEnCours : ComponentBase, IDisposable
{
    [Inject] private IJSRuntime JS { get; set; } = default!;
    [Inject] private AssistanceAide Assistance { get; set; } = default!;
    /// <summary>
    /// Fires every 20 s, first 20 s after init, and re-renders only while a session exists, so the
    /// displayed minutes lag by at most that long.
    /// </summary>
    private System.Threading.Timer? _minute;
    /// <summary>
    /// Last value sent to briberixAide.activer; it starts false, so JavaScript is called only when
    /// a session appears or disappears, not on every render.
    /// </summary>
    private bool _actifJs;
    /// <summary>
    /// Set by the OK button to hide the end banner before its ten seconds are up; cleared by
    /// SurChange when a new session starts.
    /// </summary>
    private bool _finVue;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        if (Assistance.Session is { } session)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "bandeau-aide");
            builder.AddAttribute(2, "role", "alert");
            builder.AddMarkupContent(3, "<span class=\"bandeau-aide-point\" aria-hidden=\"true\"></span>");
            if (Assistance.AdminPresent)
            {
                builder.OpenElement(4, "strong");
                builder.AddContent(5, T.X("Un administrateur voit ton application"));
                builder.CloseElement();
                builder.OpenElement(6, "span");
                builder.AddAttribute(7, "class", "bandeau-aide-detail");
                builder.AddContent(8, Assistance.Administrateur);
                builder.AddMarkupContent(9, " · ");
                builder.AddContent(10, T.F("il peut seulement te montrer où cliquer · fin dans {0} min", Minutes(session)));
                builder.CloseElement();
            }
            else
            {
                builder.OpenElement(11, "strong");
                builder.AddContent(12, "Code d'aide ");
                builder.AddContent(13, Espace(session.Code));
                builder.CloseElement();
                builder.OpenElement(14, "span");
                builder.AddAttribute(15, "class", "bandeau-aide-detail");
                builder.AddContent(16, T.F("Donne ce code à l'administrateur · en attente · fin dans {0} min", Minutes(session)));
                builder.CloseElement();
            }
            builder.OpenElement(17, "button");
            builder.AddAttribute(18, "type", "button");
            builder.AddAttribute(19, "class", "bandeau-aide-arreter");
            builder.AddAttribute(20, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Arreter));
            builder.AddContent(21, T.X("Arrêter"));
            builder.CloseElement();
            builder.CloseElement();
        }
        else if (Assistance.FinieLe is { } fin && DateTimeOffset.UtcNow - fin < TimeSpan.FromSeconds(10) && !_finVue)
        {
            builder.OpenElement(22, "div");
            builder.AddAttribute(23, "class", "bandeau-aide fini");
            builder.AddAttribute(24, "role", "status");
            builder.OpenElement(25, "strong");
            builder.AddContent(26, T.X("Assistance terminée"));
            builder.CloseElement();
            builder.OpenElement(27, "span");
            builder.AddAttribute(28, "class", "bandeau-aide-detail");
            builder.AddContent(29, Assistance.DerniereFin);
            builder.CloseElement();
            builder.OpenElement(30, "button");
            builder.AddAttribute(31, "type", "button");
            builder.AddAttribute(32, "class", "bandeau-aide-arreter");
            builder.AddAttribute(33, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { _finVue = true; }));
            builder.AddContent(34, T.X("OK"));
            builder.CloseElement();
            builder.CloseElement();
        }
    }

    /// <summary>
    /// Rounds up: 4.2 minutes left gives 5; once past expiry, Ceiling yields zero or less and
    /// Math.Max clamps it to 0.
    /// </summary>
    private static int Minutes(SessionAide s) =>
        Math.Max(0, (int)Math.Ceiling((s.ExpireLe - DateTimeOffset.UtcNow).TotalMinutes));

    /// <summary>Le serveur donne des codes de six chiffres ;
    /// on les présente par groupes de trois, lisibles à voix haute.</summary>
    public static string Espace(string code) => code.Length switch
    {
        6 => $"{code[..3]} {code[3..]}",
        _ => code
    };

    protected override void OnInitialized()
    {
        Assistance.Change += SurChange;
        Assistance.Fleche += SurFleche;
        // The timer callback runs outside the renderer's context, so StateHasChanged is dispatched
        // through InvokeAsync.
        _minute = new System.Threading.Timer(_ => { if (Assistance.Session is not null) InvokeAsync(StateHasChanged); },
            null, 20_000, 20_000);
    }

    private void SurChange()
    {
        // A fresh session clears the dismissal so the next end banner can show again.
        if (Assistance.Session is not null) _finVue = false;
        // InvokeAsync dispatches the render to the component's context, whatever thread raised
        // Change.
        InvokeAsync(StateHasChanged);
        // Session finie : le bandeau de fin s'affiche, puis un nouveau rendu l'efface
        // une fois son délai passé.
        if (Assistance.Session is null)
            _ = Task.Delay(TimeSpan.FromSeconds(10.5)).ContinueWith(_ => InvokeAsync(StateHasChanged));
    }

    /// <summary>
    /// Coordinates go unchanged to the JavaScript helper; the event raiser does not wait for the
    /// call.
    /// </summary>
    private void SurFleche(double x, double y) => InvokeAsync(() => JS.InvokeVoidAsync("briberixAide.montrer", x, y).AsTask());
    private Task Arreter() => Assistance.ArreterAsync();

    /// <summary>
    /// The premier flag is not consulted; only the comparison with _actifJs decides whether
    /// JavaScript is called.
    /// </summary>
    protected override async Task OnAfterRenderAsync(bool premier)
    {
        var actif = Assistance.Session is not null;
        if (actif != _actifJs)
        {
            _actifJs = actif;
            await JS.InvokeVoidAsync("briberixAide.activer", actif);
        }
    }

    public void Dispose()
    {
        Assistance.Change -= SurChange;
        Assistance.Fleche -= SurFleche;
        // Stops the timer so its callback no longer requests renders after disposal.
        _minute?.Dispose();
    }
}
