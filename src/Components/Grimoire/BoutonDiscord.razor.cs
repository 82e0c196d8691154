/*
 * Runs a Discord sign-in that starts from the app. Pressing the button asks the server to begin a
 * session and opens the returned page in the system browser. The component then polls the server
 * in the background until the sign-in succeeds, is refused, expires or is cancelled. Commencer,
 * Attendre, Annuler and Dispose share _attente, _url, _erreur and the cancellation source, and the
 * render switches between a start button and a waiting panel based on _attente. Outcomes leave
 * through the Termine and Refus callbacks, and error text is handed to Bandeau.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Maui.ApplicationModel;
using garnevan.sydario.com.Services;
using garnevan.sydario.com.Services.Api;

namespace garnevan.sydario.com.Components.Grimoire;

/// <summary>
/// Connexion à Discord : la page d'accord s'ouvre dans le navigateur et
/// l'application suit l'avancement en interrogeant le serveur.
/// </summary>
public class BoutonDiscord : ComponentBase, IDisposable
{
    private const string Site = "https://garnevan.sydario.com";
    private const string Portee = "b-8nndurk1fo";

    /// <summary>
    /// _attente selects the waiting panel, _url is the page to reopen (the reopen button is hidden
    /// while it is null), and _erreur is the text passed to Bandeau.
    /// </summary>
    private bool _attente;
    private string _url;
    private string _erreur;
    /// <summary>
    /// Belongs to the current poll; cancelling or replacing it stops that poll at its next pause.
    /// </summary>
    private CancellationTokenSource _annulation;
    /// <summary>
    /// Default legal links, which a successful start may replace with the server's values.
    /// </summary>
    private string _conditions = "https://garnevan.sydario.com/conditions";
    private string _confidentialite = "https://garnevan.sydario.com/confidentialite";

    [Inject] private SessionBriberix Session { get; set; }
    [Inject] private IApiBriberix Api { get; set; }

    [Parameter] public string Rester { get; set; } = "30j";

    /// <summary>Parrain facultatif, transmis au serveur sans les espaces autour.</summary>
    [Parameter] public string Parrain { get; set; }

    /// <summary>Le « pourquoi je veux un compte », transmis au serveur sans les espaces autour.</summary>
    [Parameter] public string Justification { get; set; }

    /// <summary>Désactive le bouton de départ.</summary>
    [Parameter] public bool Desactive { get; set; }

    /// <summary>Connexion réussie, avec ou sans second facteur.</summary>
    [Parameter] public EventCallback<StatutDiscord> Termine { get; set; }

    /// <summary>
    /// Raised when a poll gets an API error other than a server-side or connection failure. Errors
    /// from the initial start request are only shown, not raised.
    /// </summary>
    [Parameter] public EventCallback<ApiErreur> Refus { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "bouton-discord-bloc");
        builder.AddAttribute(2, Portee);
        if (_attente)
        {
            builder.OpenElement(3, "p");
            builder.AddAttribute(4, "class", "sous-texte");
            builder.AddAttribute(5, "role", "status");
            builder.AddAttribute(6, Portee);
            builder.AddContent(7, T.X("Termine dans ton navigateur : accepte sur Discord, puis reviens ici."));
            builder.CloseElement();
            builder.AddMarkupContent(8, "\n        ");

            builder.OpenElement(9, "div");
            builder.AddAttribute(10, "class", "ligne-actions");
            builder.AddAttribute(11, Portee);
            // The reopen button appears only if the server returned a page address.
            if (_url != null)
            {
                builder.OpenElement(12, "button");
                builder.AddAttribute(13, "class", "lien-plume");
                builder.AddAttribute(14, "type", "button");
                builder.AddAttribute(15, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Rouvrir));
                builder.AddAttribute(16, Portee);
                builder.AddContent(17, T.X("Rouvrir la page Discord"));
                builder.CloseElement();
            }
            builder.OpenElement(18, "button");
            builder.AddAttribute(19, "class", "lien-plume");
            builder.AddAttribute(20, "type", "button");
            builder.AddAttribute(21, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Annuler));
            builder.AddAttribute(22, Portee);
            builder.AddContent(23, T.X("Annuler"));
            builder.CloseElement();
            builder.CloseElement();
        }
        else
        {
            builder.OpenElement(24, "button");
            builder.AddAttribute(25, "class", "bouton-discord");
            builder.AddAttribute(26, "type", "button");
            builder.AddAttribute(27, "disabled", Desactive);
            builder.AddAttribute(28, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Commencer));
            builder.AddAttribute(29, Portee);
            builder.AddMarkupContent(30, "<svg viewBox=\"0 0 24 24\" width=\"22\" height=\"22\" aria-hidden=\"true\" b-8nndurk1fo><path fill=\"currentColor\" d=\"M20.3 4.4A19.6 19.6 0 0 0 15.4 3l-.6 1.3a18 18 0 0 0-5.6 0L8.6 3a19.5 19.5 0 0 0-4.9 1.5C.6 9.1-.3 13.6.1 18a19.7 19.7 0 0 0 6 3l1.3-2.1a12.7 12.7 0 0 1-2-1l.5-.4a14 14 0 0 0 12.2 0l.5.4-2 1 1.3 2.1a19.6 19.6 0 0 0 6-3c.5-5.1-.8-9.6-3.6-13.6ZM8 15.3c-1.2 0-2.2-1.1-2.2-2.4S6.8 10.5 8 10.5s2.2 1.1 2.2 2.4-1 2.4-2.2 2.4Zm8 0c-1.2 0-2.2-1.1-2.2-2.4s1-2.4 2.2-2.4 2.2 1.1 2.2 2.4-1 2.4-2.2 2.4Z\" b-8nndurk1fo></path></svg>\n            ");
            builder.AddContent(31, T.X("Continuer avec Discord"));
            builder.CloseElement();
        }

        builder.OpenElement(32, "small");
        builder.AddAttribute(33, "class", "sous-texte");
        builder.AddAttribute(34, Portee);
        builder.AddContent(35, T.X("En continuant, tu acceptes nos"));
        builder.AddMarkupContent(36, "\n        ");
        builder.OpenElement(37, "a");
        builder.AddAttribute(38, "href", _conditions);
        builder.AddAttribute(39, "target", "_blank");
        builder.AddAttribute(40, "rel", "noopener");
        builder.AddAttribute(41, Portee);
        builder.AddContent(42, T.X("conditions d'utilisation"));
        builder.CloseElement();
        builder.AddMarkupContent(43, "\n        ");
        builder.AddContent(44, T.X("et notre"));
        builder.AddMarkupContent(45, "\n        ");
        builder.OpenElement(46, "a");
        builder.AddAttribute(47, "href", _confidentialite);
        builder.AddAttribute(48, "target", "_blank");
        builder.AddAttribute(49, "rel", "noopener");
        builder.AddAttribute(50, Portee);
        builder.AddContent(51, T.X("politique de confidentialité"));
        builder.CloseElement();
        builder.AddMarkupContent(52, ".\n        ");
        builder.AddContent(53, T.X("Aucun mot de passe à créer."));
        builder.CloseElement();
        builder.AddMarkupContent(54, "\n    ");

        builder.OpenComponent<Bandeau>(55);
        builder.AddComponentParameter(56, "Erreur", _erreur);
        builder.CloseComponent();

        builder.CloseElement();
    }

    /// <summary>
    /// Starting clears the previous error first, so a new press shows only the outcome of the new
    /// attempt.
    /// </summary>
    private async Task Commencer()
    {
        _erreur = null;
        DemarrageDiscord session;
        try
        {
            // The language comes from T.EnAnglais and the client kind is fixed to "app". A blank
            // Parrain or Justification is sent as null rather than as whitespace.
            session = await Api.DemarrerDiscordAsync(new DemandeDiscord(Session.Appareil, Rester, T.EnAnglais ? "en" : "fr", "app",
                string.IsNullOrWhiteSpace(Parrain) ? null : Parrain.Trim(),
                string.IsNullOrWhiteSpace(Justification) ? null : Justification.Trim()));
        }
        catch (ApiErreur e)
        {
            // An API failure here leaves the component out of the waiting state and shows the
            // message. Other exception types are not caught here.
            _erreur = e.Message;
            return;
        }

        _url = session.Url; _attente = true;
        // Server links replace the current ones only when they are present; a null keeps the
        // earlier value.
        _conditions = session.Conditions ?? _conditions;
        _confidentialite = session.Confidentialite ?? _confidentialite;

        Rouvrir();

        // An earlier poll is cancelled before the new source is made, so it stops at its next
        // pause. The new poll is not awaited, so the click handler returns and the waiting panel
        // can render.
        _annulation?.Cancel();
        _annulation = new CancellationTokenSource();
        _ = Attendre(session.Etat, _annulation.Token);
    }

    private void Rouvrir()
    {
        // Only an absolute https address is passed to the system launcher. A null, relative or
        // non-https value is ignored without notice, and the launch itself is not awaited.
        if (_url is not null && Uri.TryCreate(_url, UriKind.Absolute, out var u) && u.Scheme == Uri.UriSchemeHttps)
            Launcher.Default.OpenAsync(u);
    }

    private void Annuler()
    {
        // Cancelling ends the poll quietly. The pending delay throws OperationCanceledException,
        // and the loop also checks the flag, so no expiry message follows.
        _annulation?.Cancel();
        _attente = false; _url = null;
    }

    private async Task Attendre(string etat, CancellationToken annulation)
    {
        // Each pass waits two seconds before asking, so the fifteen-minute window allows no more
        // than about 450 status checks.
        var fin = DateTimeOffset.UtcNow.AddMinutes(15);
        while (!annulation.IsCancellationRequested && DateTimeOffset.UtcNow < fin)
        {
            try
            {
                await Task.Delay(2000, annulation);
                var st = await Api.StatutDiscordAsync(etat);
                // "attente" means the user has not answered yet, so the loop moves on to the next
                // pause.
                if (st.Statut == "attente") continue;

                // Fields and callbacks are updated through InvokeAsync because the poll runs
                // outside the renderer's context. StateHasChanged is needed because nothing else
                // triggers a render from here.
                await InvokeAsync(async () =>
                {
                    _attente = false; _url = null;
                    switch (st.Statut)
                    {
                        case "connecte":
                        case "deux_facteurs":
                            await Termine.InvokeAsync(st);
                            break;
                        default:
                            // Any status other than the two successes ends the wait with the
                            // server's message, or with the expiry text if the server sent none.
                            _erreur = st.Message ?? T.X("La connexion Discord a expiré. Recommence.");
                            break;
                    }
                    StateHasChanged();
                });
                return;
            }
            catch (OperationCanceledException)
            {
                return;
            }
            catch (ApiErreur ex) when (ex.Statut >= 500 || ex.Statut == 0)
            {
                continue; // hors-ligne ou hoquet : on retente après la pause
            }
            catch (ApiErreur ex)
            {
                // Any other API status is final: the wait stops, the message is shown and Refus
                // receives the error.
                await InvokeAsync(async () =>
                {
                    _attente = false; _url = null; _erreur = ex.Message;
                    await Refus.InvokeAsync(ex);
                    StateHasChanged();
                });
                return;
            }
        }
        // The loop ends here only through cancellation or the deadline, and the expiry message is
        // shown only when the deadline was reached.
        if (!annulation.IsCancellationRequested)
        {
            var msg = T.X("La connexion Discord a expiré. Recommence.");
            await InvokeAsync(() => { _attente = false; _url = null; _erreur = msg; StateHasChanged(); });
        }
    }

    /// <summary>
    /// Leaving cancels a running poll so that it stops at its next pause.
    /// </summary>
    public void Dispose() => _annulation?.Cancel();
}
