/*
 * Bridges the briberixDisposition script with the app's settings. After the first render, Demarrer
 * starts the script with a .NET reference, the layout saved for the current account key, the
 * screen list and T.PourScripts. It runs again whenever the session raises Change and the account
 * id differs from the last start. The script then calls back into the JSInvokable methods to save,
 * export, forward canvas additions to CanevasEtat, or show a status message, which Montrer
 * displays for six seconds. Dispose unsubscribes from the session and releases the reference.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.JSInterop;
using garnevan.sydario.com.Services;

namespace garnevan.sydario.com.Components.Grimoire;

public class EditeurDisposition : ComponentBase, IDisposable
{
    [Inject]
    private IJSRuntime JS { get; set; } = default!;

    [Inject]
    private SessionBriberix Session { get; set; } = default!;

    [Inject]
    private Parametres Reglages { get; set; } = default!;

    [Inject]
    private CanevasEtat Canevas { get; set; } = default!;

    /// <summary>
    /// Created once and reused on every restart, so the script always calls back into this same
    /// instance; it is released in Dispose.
    /// </summary>
    private DotNetObjectReference<EditeurDisposition>? _pont;
    private string? _message;

    /// <summary>
    /// The account id as text, or "0" when no one is signed in, so all signed-out layouts share one
    /// entry.
    /// </summary>
    private string Cle => $"{Session.Moi?.Id ?? 0}";

    /// <summary>
    /// -1 means not started; it differs from a null id, so the first call starts the editor even
    /// without a session.
    /// </summary>
    private long? _compte = -1;

    protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
    {
        if (_message != null)
        {
            __builder.OpenElement(0, "div");
            __builder.AddAttribute(1, "class", "disposition-message");
            __builder.AddAttribute(2, "role", "status");
            __builder.AddContent(3, _message);
            __builder.CloseElement();
        }
    }

    protected override void OnInitialized() => Session.Change += SurSession;

    protected override async Task OnAfterRenderAsync(bool premier)
    {
        if (premier)
        {
            // JS interop is only usable after rendering, so the first start waits for the first
            // render.
            await Demarrer();
        }
    }

    // Identité : l'éditeur démarre des le chargement de la session, puis se rétablit si elle change encore.
    private async Task Demarrer()
    {
        // Skips the restart when the account is unchanged; two null ids compare equal, so repeated
        // signed-out changes do nothing.
        if (_compte == Session.Moi?.Id)
        {
            return;
        }
        _compte = Session.Moi?.Id;
        _pont ??= DotNetObjectReference.Create(this);

        try
        {
            await JS.InvokeVoidAsync("briberixDisposition.demarrer", _pont, Reglages.Dispositions.GetValueOrDefault(Cle), Layout.EcransApp.PourEditeur(), T.PourScripts);
        }
        catch (JSException)
        {
            // Pas encore prêt : la prochaine session relancera.
            _compte = -1;
        }
    }

    /// <summary>
    /// Change may fire outside the renderer's context, so the start is queued through InvokeAsync;
    /// the returned task is not awaited.
    /// </summary>
    private void SurSession() => _ = InvokeAsync(Demarrer);

    [JSInvokable]
    public void Enregistrer(string json)
    {
        Reglages.Dispositions[Cle] = json;
        Reglages.Enregistrer();
    }

    [JSInvokable]
    public async Task Exporter(string json)
    {
        string? fichier = null;
        try
        {
            var dossier = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), "Downloads");
            Directory.CreateDirectory(dossier);
            // The name is precise to the minute, so two exports in the same minute write to the
            // same file and the later one replaces it.
            fichier = Path.Combine(dossier, $"disposition-briberix-{DateTime.Now:yyyy-MM-dd-HHmm}.json");
            await File.WriteAllTextAsync(fichier, json);
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
        {
            fichier = null;
        }

        // The clipboard copy happens whether or not the file was written; only the message
        // differs.
        await Microsoft.Maui.ApplicationModel.DataTransfer.Clipboard.Default.SetTextAsync(json);
        await Montrer(fichier != null ? T.F("Disposition copiée, et enregistrée dans {0}.", fichier) : T.X("Disposition copiée dans le presse-papiers."));
    }

    [JSInvokable]
    public Task EditionChangee(bool actif)
    {
        return actif
            ? Montrer(T.X("Mode édition : toute la page est à toi. Chaque élément a ses outils (✥ n'importe où, ➜ vers un autre écran) ; rien de l'application ne se supprime. Ctrl+Maj+E pour en sortir."))
            : Task.CompletedTask;
    }

    [JSInvokable]
    public Task AjoutsChanges(string ecran, string json, bool edition)
        => InvokeAsync(() => Canevas.Mettre(ecran, json, edition));

    [JSInvokable]
    public Task Message(string texte) => Montrer(texte);

    /// <summary>
    /// Shows a message and clears it after six seconds unless another message has replaced it;
    /// showing the same text twice still lets the first timer clear it.
    /// </summary>
    private async Task Montrer(string message)
    {
        _message = message;
        StateHasChanged();
        await Task.Delay(6000);
        if (_message == message)
        {
            _message = null;
            StateHasChanged();
        }
    }

    public void Dispose()
    {
        Session.Change -= SurSession;
        _pont?.Dispose();
    }
}
