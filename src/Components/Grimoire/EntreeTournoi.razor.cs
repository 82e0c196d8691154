/*
 * Shows a tournament code with a button that asks the League client to join it, a button that
 * copies the code, and steps for joining by hand. On initialization the component reads the
 * watcher's current client state and subscribes to its change event; each change stores the new
 * state and re-renders through InvokeAsync, and Dispose unsubscribes. The join button is enabled
 * only when the code is not a demo code, the client is connected, the player is not in a game and
 * no join is running. Joining and copying both leave a message whose success flag sets the banner
 * style and whether the manual steps start open.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using garnevan.sydario.com.Components.Ornements;
using garnevan.sydario.com.Services;
using garnevan.sydario.com.Services.Lcu;

namespace garnevan.sydario.com.Components.Grimoire;

/// <summary>La porte d'une confrontation : le code de tournoi et la marche à suivre pour entrer.</summary>
/// <remarks>
/// <para>
/// Entrer se fait en trois clics dans le client LoL, mais il faut savoir où :
/// cette page le dit, et permet aussi de copier le code.
/// </para>
/// <para>
/// Le bouton principal suit l'état du client LoL : il s'active dès que le client
/// est connecté et que le joueur n'est pas déjà en partie.
/// </para>
/// </remarks>
public class EntreeTournoi : ComponentBase, IDisposable
{
    /// <summary>Le code de tournoi, tel que délivré par l'API.</summary>
    [Parameter, EditorRequired] public string Code { get; set; } = "";

    /// <summary>Côté du joueur, s'il le sait.</summary>
    [Parameter] public string? Cote { get; set; }

    [Inject] private SurveillantLol Surveillant { get; set; } = default!;
    [Inject] private ActionsLcu Lcu { get; set; } = default!;

    /// <summary>
    /// Holds the watcher's initial state until OnInitialized replaces it with the current one.
    /// </summary>
    private EtatLol _lol = EtatLol.Initial;
    private bool _enCours;
    private bool _reussi;
    private string? _message;

    /// <summary>
    /// Any code containing "DEMO" in any case, such as "abc-demo-1", counts as a demo code and
    /// keeps the join button disabled.
    /// </summary>
    private bool Demo => Code.Contains("DEMO", StringComparison.OrdinalIgnoreCase);
    private bool PeutEntrer => !Demo && _lol.Client == EtatClient.Connecte && !_lol.EnPartie;

    protected override void BuildRenderTree(RenderTreeBuilder b)
    {
        b.OpenElement(0, "div"); b.AddAttribute(1, "class", "entree-tournoi");

        b.OpenElement(2, "p"); b.AddAttribute(3, "class", "entree-etiquette");
        b.AddContent(4, T.X("Code de tournoi"));
        b.AddContent(5, Cote != null ? " · " + T.F("côté {0}", Cote) : "");
        b.CloseElement();

        b.OpenElement(6, "p"); b.AddAttribute(7, "class", "entree-code");
        b.AddContent(8, Code);
        b.CloseElement();

        b.OpenElement(9, "div"); b.AddAttribute(10, "class", "ligne-actions");
        b.OpenElement(11, "button");
        b.AddAttribute(12, "class", "bouton");
        b.AddAttribute(13, "type", "button");
        // Also disabled while _enCours is set, so a second click cannot start another join before
        // the first one returns.
        b.AddAttribute(14, "disabled", !PeutEntrer || _enCours);
        b.AddAttribute(15, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Entrer));
        b.OpenElement(16, "span"); b.AddAttribute(17, "class", "cire cire-vert");
        b.OpenComponent<Icone>(18); b.AddComponentParameter(19, nameof(Icone.Nom), "porte"); b.AddComponentParameter(20, nameof(Icone.Taille), 24); b.CloseComponent();
        b.CloseElement();
        b.AddContent(21, T.X("Entrer dans la partie"));
        b.CloseElement();
        b.OpenElement(22, "button");
        b.AddAttribute(23, "class", "bouton-plume");
        b.AddAttribute(24, "type", "button");
        b.AddAttribute(25, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Copier));
        b.OpenComponent<Icone>(26); b.AddComponentParameter(27, nameof(Icone.Nom), "copie"); b.AddComponentParameter(28, nameof(Icone.Taille), 16); b.CloseComponent();
        b.AddContent(29, " "); b.AddContent(30, T.X("Copier le code"));
        b.CloseElement();
        b.CloseElement(); // .ligne-actions

        // Pourquoi le bouton principal reste éteint.
        if (Demo)
        {
            // These reasons are checked in the same order as PeutEntrer's conditions, so only the
            // first failing condition is explained: demo, then a disconnected client, then a game
            // in progress.
            b.OpenElement(31, "p"); b.AddAttribute(32, "class", "sous-texte");
            b.AddContent(33, T.X("Code de démonstration : il n'existe pas chez Riot, le bouton est désactivé."));
            b.CloseElement();
        }
        else if (_lol.Client != EtatClient.Connecte)
        {
            b.OpenElement(34, "p"); b.AddAttribute(35, "class", "sous-texte");
            b.AddContent(36, T.X("Ouvre ton client League of Legends et connecte-toi : le bouton s'activera."));
            b.CloseElement();
        }
        else if (_lol.EnPartie)
        {
            b.OpenElement(37, "p"); b.AddAttribute(38, "class", "sous-texte");
            b.AddContent(39, T.X("Tu es déjà en partie : attends qu'elle finisse."));
            b.CloseElement();
        }

        if (_message != null)
        {
            // A success gives the class "bandeau info" and a failure gives "bandeau erreur".
            b.OpenElement(40, "p"); b.AddAttribute(41, "class", "bandeau " + (_reussi ? "info" : "erreur"));
            b.AddContent(42, _message);
            b.CloseElement();
        }

        // La marche à suivre à la main, ouverte d'office après un échec.
        b.OpenElement(43, "details");
        b.AddAttribute(44, "class", "entree-main");
        // Opens only after a failed join, because copying the code also sets _reussi to true.
        b.AddAttribute(45, "open", !_reussi && _message != null);
        b.OpenElement(46, "summary"); b.AddContent(47, T.X("Entrer à la main")); b.CloseElement();
        b.OpenElement(48, "ol");

        b.OpenElement(49, "li");
        b.AddContent(50, T.X("Dans le client LoL, clique")); b.AddContent(51, " ");
        b.OpenElement(52, "strong"); b.AddContent(53, T.X("Jouer")); b.CloseElement();
        b.AddContent(54, ".");
        b.CloseElement();

        b.OpenElement(55, "li");
        b.AddContent(56, T.X("En haut, clique l'"));
        b.OpenElement(57, "strong"); b.AddContent(58, T.X("icône trophée")); b.CloseElement();
        b.AddContent(59, " "); b.AddContent(60, T.X("(à côté de « Partie personnalisée »)."));
        b.CloseElement();

        b.OpenElement(61, "li");
        b.AddContent(62, T.X("Colle le code ("));
        b.OpenElement(63, "kbd"); b.AddContent(64, T.X("Ctrl")); b.CloseElement();
        b.AddContent(65, "+");
        b.OpenElement(66, "kbd"); b.AddContent(67, T.X("V")); b.CloseElement();
        b.AddContent(68, T.X("), puis")); b.AddContent(69, " ");
        b.OpenElement(70, "strong"); b.AddContent(71, T.X("Rejoindre")); b.CloseElement();
        b.AddContent(72, ".");
        b.CloseElement();

        b.CloseElement(); // ol
        b.CloseElement(); // details
        b.CloseElement(); // .entree-tournoi
    }

    protected override void OnInitialized()
    {
        // Reading the current state before subscribing lets the first render reflect the client
        // without waiting for a change.
        _lol = Surveillant.Etat;
        Surveillant.Change += SurLol;
    }

    private void SurLol(EtatLol etat)
    {
        _lol = etat;
        // InvokeAsync lets the event be raised from any thread, and the returned task is
        // deliberately discarded.
        _ = InvokeAsync(StateHasChanged);
    }

    private async Task Entrer()
    {
        // Clearing the message before the await removes the previous banner while the join request
        // runs, because the event callback re-renders once the method first yields.
        _enCours = true;
        _message = null;
        var resultat = await Lcu.EntrerTournoiAsync(Code);
        _reussi = resultat.Ok;
        // On failure, the text returned with the result is followed by a pointer to the manual
        // steps below.
        _message = resultat.Ok
            ? T.X("Tu es dans la partie : regarde ton client.")
            : T.F("{0}. Entre à la main ci-dessous.", resultat.Message);
        _enCours = false;
    }

    private async Task Copier()
    {
        // Uses the MAUI clipboard to place the raw code there for Ctrl+V in the client.
        await Microsoft.Maui.ApplicationModel.DataTransfer.Clipboard.Default.SetTextAsync(Code);
        // Marks the message as a success so it shows as info and the manual steps stay closed.
        _reussi = true;
        _message = T.X("Code copié : Jouer → icône trophée → Ctrl+V.");
    }

    /// <summary>
    /// Removes the handler so the watcher stops calling SurLol and re-rendering this component once
    /// it is disposed.
    /// </summary>
    public void Dispose() => Surveillant.Change -= SurLol;
}
