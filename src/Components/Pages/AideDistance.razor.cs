/*
 * Runs the helper's side of a remote-assistance session as a Blazor page whose markup is built by
 * hand in BuildRenderTree. A helper who passes Permis types a six-digit code, or arrives with one
 * in the address, and Rejoindre opens an ICanalAide channel; while _canal is null the code form
 * shows, otherwise the live view. The channel's events are brought back onto the page's dispatcher
 * through InvokeAsync and fill in the image, the masking text and the member's name. Fin leads to
 * Fermer, which resets the state and keeps the end reason. Clicks on the image become fractions of
 * its displayed size, sent as a pointer, and _jete stops late work once the page is disposed.
 */
using System.Globalization;
using garnevan.sydario.com;
using garnevan.sydario.com.Components.Grimoire;
using garnevan.sydario.com.Components.Ornements;
using garnevan.sydario.com.Services;
using garnevan.sydario.com.Services.Api;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;

namespace garnevan.sydario.com.Components.Pages;

/// <summary>
/// L'écran de l'aide d'un aidant (espace administration). Il reçoit le code du membre,
/// entre sur le canal et voit s'afficher les images qu'il envoie. Ses clics deviennent
/// une flèche chez le membre, qui reste libre d'arrêter.
/// </summary>
[Route("/admin/aide")]
public class AideDistance : PageGrimoire, IAsyncDisposable
{
    /// <summary>
    /// Bare attribute added to the page's own elements, never to child components such as Icone, so
    /// that styles scoped with this attribute match them.
    /// </summary>
    private const string Portee = "b-u8lfdb90z8";

    /// <summary>
    /// The open channel. Its null or non-null value alone chooses between the code form and the
    /// live view, and between showing and hiding the end button.
    /// </summary>
    private ICanalAide _canal;
    /// <summary>
    /// Raw text of the code field, spaces included. Rejoindre keeps only its digits.
    /// </summary>
    private string _code = "";
    /// <summary>
    /// Last received frame as a data URL that goes straight into the img src, or null before the
    /// first frame.
    /// </summary>
    private string _image;
    /// <summary>
    /// Reason sent by the member for hiding the screen. It is shown alone when there is no frame
    /// yet, and over the last frame otherwise.
    /// </summary>
    private string _masque;
    private string _membre;
    /// <summary>
    /// End reason of the previous session. Fermer sets it and Rejoindre clears it, and the code
    /// form shows it.
    /// </summary>
    private string _fin;
    private DateTimeOffset? _derniere;
    /// <summary>
    /// Byte length of the last JPEG. It is shown in whole Ko by integer division, so 51 200 bytes
    /// shows as 50, and anything under 1024 shows as 0.
    /// </summary>
    private int _taille;
    private ElementReference _img;
    /// <summary>
    /// Last click as fractions from 0 to 1 of the image's width and height, drawn as a marker over
    /// the frame.
    /// </summary>
    private (double X, double Y)? _marque;
    /// <summary>
    /// Set by DisposeAsync. Code that resumes after an await checks it so that it neither keeps a
    /// channel nor re-renders a destroyed page.
    /// </summary>
    private bool _jete;

    [Inject] private IJSRuntime JS { get; set; }

    /// <summary>Réservé aux administrateurs et aux aidants approuvés, ou au domaine simulé.</summary>
    private bool Permis => Moi?.Admin == "complet" || Moi?.Aidant == "oui" || Api.DomaineSimule("assistance");

    /// <summary>
    /// The sequence numbers are fixed literals that Blazor uses to match elements between renders.
    /// They are unique across BoutonTerminer and the Rendre methods, so the branches never share a
    /// number.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder b)
    {
        b.OpenComponent<PageTitle>(0);
        b.AddAttribute(1, "ChildContent", (RenderFragment)(t => t.AddContent(2, T.X("Assistance à distance"))));
        b.CloseComponent();

        b.OpenElement(4, "div");
        b.AddAttribute(5, "class", "ecran");
        b.AddAttribute(6, Portee);

        b.OpenComponent<EnTete>(7);
        b.AddComponentParameter(8, "Rubrique", "Auxilium");
        b.AddComponentParameter(9, "Titre", T.X("Assistance à distance"));
        b.AddComponentParameter(10, "SousTitre", T.X("Le membre te donne son code d'aide ; tu vois son application et tu lui montres où cliquer."));
        // The end button is passed as EnTete's child content. It renders nothing while there is no
        // channel.
        b.AddAttribute(11, "ChildContent", (RenderFragment)BoutonTerminer);
        b.CloseComponent();

        b.OpenComponent<Bandeau>(19);
        b.AddComponentParameter(20, "Erreur", Erreur);
        b.AddComponentParameter(21, "Info", Info);
        b.CloseComponent();

        if (!Permis)
        {
            RendreRefus(b);
        }
        else if (_canal is null)
        {
            RendreCode(b);
        }
        else
        {
            RendreVue(b);
        }

        b.CloseElement();
    }

    private void BoutonTerminer(RenderTreeBuilder b)
    {
        if (_canal is null)
        {
            return;
        }
        b.OpenElement(12, "button");
        b.AddAttribute(13, "class", "bouton-plume");
        b.AddAttribute(14, "type", "button");
        b.AddAttribute(15, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Terminer));
        b.AddAttribute(16, Portee);
        b.AddContent(17, T.X("Terminer l'aide"));
        b.CloseElement();
    }

    private static void RendreRefus(RenderTreeBuilder b)
    {
        b.OpenElement(22, "section");
        b.AddAttribute(23, "class", "cadre");
        b.AddAttribute(24, Portee);
        b.OpenElement(25, "p");
        b.AddAttribute(26, "class", "vide-grand");
        b.AddAttribute(27, Portee);
        b.AddContent(28, T.X("Réservé aux administrateurs et aux aidants approuvés (Paramètres → Aider les autres)."));
        b.CloseElement();
        b.CloseElement();
    }

    private void RendreCode(RenderTreeBuilder b)
    {
        b.OpenElement(29, "section");
        b.AddAttribute(30, "class", "cadre aide-code");
        b.AddAttribute(31, Portee);

        b.OpenElement(32, "h2");
        b.AddAttribute(33, "class", "titre");
        b.AddAttribute(34, Portee);
        b.AddContent(35, T.X("Le code du membre"));
        b.CloseElement();

        b.OpenElement(37, "form");
        b.AddAttribute(38, "class", "formulaire");
        b.AddAttribute(39, "onsubmit", EventCallback.Factory.Create<EventArgs>(this, Rejoindre));
        // Prevents the browser's native submit so that only Rejoindre runs.
        b.AddEventPreventDefaultAttribute(40, "onsubmit", true);
        b.AddAttribute(41, Portee);

        b.OpenElement(42, "label");
        b.AddAttribute(43, "class", Champ("code"));
        b.AddAttribute(44, Portee);
        b.OpenElement(45, "span");
        b.AddAttribute(46, Portee);
        b.AddContent(47, T.X("Code à 6 chiffres (La bibliothèque → Demander de l'aide)"));
        b.CloseElement();
        b.OpenElement(49, "input");
        b.AddAttribute(50, "inputmode", "numeric");
        // Seven characters leave room for the space in the "123 456" layout, which Rejoindre
        // strips.
        b.AddAttribute(51, "maxlength", "7");
        b.AddAttribute(52, "autocomplete", "off");
        b.AddAttribute(53, "placeholder", "123 456");
        b.AddAttribute(54, "value", BindConverter.FormatValue(_code));
        // Two-way binding: onchange writes the field back into _code, and SetUpdatesAttributeName
        // tells the renderer that this handler updates value.
        b.AddAttribute(55, "onchange", EventCallback.Factory.CreateBinder(this, valeur => _code = valeur, _code));
        b.SetUpdatesAttributeName("value");
        b.AddAttribute(56, Portee);
        b.CloseElement();
        b.CloseElement();

        b.OpenElement(58, "div");
        b.AddAttribute(59, "class", "ligne-actions");
        b.AddAttribute(60, Portee);
        b.OpenElement(61, "button");
        b.AddAttribute(62, "class", "bouton");
        b.AddAttribute(63, "type", "submit");
        b.AddAttribute(64, "disabled", Occupe);
        b.AddAttribute(65, Portee);
        b.OpenElement(66, "span");
        b.AddAttribute(67, "class", "cire");
        b.AddAttribute(68, Portee);
        b.OpenComponent<Icone>(69);
        b.AddComponentParameter(70, "Nom", "oeil");
        b.AddComponentParameter(71, "Taille", 24);
        b.CloseComponent();
        b.CloseElement();
        b.AddContent(72, T.X("Voir son application"));
        b.CloseElement();
        b.CloseElement();

        b.CloseElement();

        if (_fin is not null)
        {
            b.OpenElement(73, "p");
            b.AddAttribute(74, "class", "sous-texte");
            b.AddAttribute(75, Portee);
            b.AddContent(76, T.F("Dernière session : {0}", _fin));
            b.CloseElement();
        }

        b.OpenElement(77, "p");
        b.AddAttribute(78, "class", "sous-texte");
        b.AddAttribute(79, Portee);
        b.AddContent(80, T.X("Tu ne peux jamais cliquer chez le membre : ton clic lui montre seulement une flèche. Il voit un bandeau rouge et peut arrêter quand il veut."));
        b.CloseElement();

        b.CloseElement();
    }

    private void RendreVue(RenderTreeBuilder b)
    {
        b.OpenElement(81, "section");
        b.AddAttribute(82, "class", "cadre aide-vue");
        b.AddAttribute(83, Portee);

        b.OpenElement(84, "p");
        b.AddAttribute(85, "class", "sous-texte aide-etat");
        b.AddAttribute(86, Portee);
        b.AddContent(87, _membre ?? T.X("En attente du membre…"));
        if (_derniere is { } derniere)
        {
            b.OpenElement(88, "span");
            b.AddAttribute(89, Portee);
            b.AddMarkupContent(90, " · ");
            b.AddContent(91, T.F("image de {0} ({1} Ko)", derniere.ToLocalTime().ToString("HH:mm:ss"), _taille / 1024));
            b.CloseElement();
        }
        b.OpenElement(92, "span");
        b.AddAttribute(93, Portee);
        b.AddContent(94, T.X("· clique sur l'image pour lui montrer l'endroit"));
        b.CloseElement();
        b.CloseElement();

        // Three states: masking text with no frame, waiting for the first frame, or the frame with
        // an optional mask and marker over it.
        if (_masque is not null && _image is null)
        {
            b.OpenElement(95, "p");
            b.AddAttribute(96, "class", "vide-grand");
            b.AddAttribute(97, Portee);
            b.AddContent(98, _masque);
            b.CloseElement();
        }
        else if (_image is null)
        {
            b.OpenElement(99, "p");
            b.AddAttribute(100, "class", "vide-grand");
            b.AddAttribute(101, Portee);
            b.AddContent(102, T.X("En attente de la première image…"));
            b.CloseElement();
        }
        else
        {
            b.OpenElement(103, "div");
            b.AddAttribute(104, "class", "aide-ecran");
            b.AddAttribute(105, Portee);

            b.OpenElement(106, "img");
            b.AddAttribute(107, "loading", "lazy");
            b.AddAttribute(108, "decoding", "async");
            b.AddAttribute(109, "src", _image);
            b.AddAttribute(110, "alt", T.X("Fenêtre de l'application du membre"));
            b.AddAttribute(111, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Montrer));
            b.AddAttribute(112, "draggable", "false");
            b.AddAttribute(113, Portee);
            // Captures the img reference that Montrer passes to JavaScript to read its displayed
            // size.
            b.AddElementReferenceCapture(114, reference => _img = reference);
            b.CloseElement();

            if (_masque is not null)
            {
                b.OpenElement(115, "div");
                b.AddAttribute(116, "class", "aide-masque");
                b.AddAttribute(117, Portee);
                b.AddContent(118, _masque);
                b.CloseElement();
            }

            if (_marque is { } marque)
            {
                b.OpenElement(119, "span");
                b.AddAttribute(120, "class", "aide-marque");
                b.AddAttribute(121, "style", "left:" + Pct(marque.X) + "; top:" + Pct(marque.Y));
                b.AddAttribute(122, Portee);
                // The key is the coordinate pair, so a click at a new position replaces the span
                // instead of only updating its style.
                b.SetKey(marque);
                b.CloseElement();
            }

            b.CloseElement();
        }

        b.CloseElement();
    }

    protected override Task ChargerAsync()
    {
        // Le code passé dans l'adresse : on entre tout seul.
        string code = System.Web.HttpUtility.ParseQueryString(new Uri(Nav.Uri).Query)["code"];
        // Joins automatically only when no channel is open and the field is still empty, so a
        // later load does not replace what the helper typed or open a second channel.
        if (code is { Length: > 0 } && _canal is null && _code.Length == 0)
        {
            _code = code;
            return Rejoindre();
        }
        return Task.CompletedTask;
    }

    private async Task Rejoindre()
    {
        if (_jete)
        {
            return;
        }
        // Keeps digits only: "123 456" becomes "123456" and passes, while "12 34" gives four
        // digits and is refused.
        string code = new(_code.Where(char.IsDigit).ToArray());
        if (code.Length != 6)
        {
            Erreur = T.X("Le code d'aide a 6 chiffres.");
            ChampFautif = "code";
            return;
        }
        ICanalAide canal = null;
        // If Agir returns false, the method stops without taking a channel or changing the current
        // state.
        if (!await Agir(async () => canal = await Api.RejoindreSessionAideAsync(code, true)))
        {
            return;
        }
        if (_jete) // l'hôte a quitté la page pendant l'aller-retour : on ne prend pas le canal
        {
            await canal.DisposeAsync();
            return;
        }
        _canal = canal;
        // Clears whatever the previous session left, so the view starts at "waiting for the
        // member" and the first frame.
        _image = null;
        _masque = null;
        _membre = null;
        _fin = null;
        _derniere = null;
        // Les événements du canal arrivent hors du fil de l'écran : on s'y remet.
        canal.Presence += nom => InvokeAsync(() =>
        {
            _membre = T.F("Tu vois l'application de {0}", nom);
            StateHasChanged();
        });
        // Each frame is re-encoded as base64 into a data URL, and its arrival time and size feed
        // the status line.
        canal.ImageRecue += jpeg => InvokeAsync(() =>
        {
            _image = "data:image/jpeg;base64," + Convert.ToBase64String(jpeg);
            _masque = null; // une vraie image remplace l'ardoise
            _derniere = DateTimeOffset.Now;
            _taille = jpeg.Length;
            StateHasChanged();
        });
        canal.MasqueRecu += raison => InvokeAsync(() =>
        {
            _masque = raison;
            StateHasChanged();
        });
        // Fin is the only route to Fermer here, including after the helper presses the end button.
        canal.Fin += raison => InvokeAsync(() => Fermer(raison));
    }

    private async Task Montrer(MouseEventArgs e)
    {
        // The JavaScript call must return exactly two positive values, width then height. Any
        // other result, such as a hidden or not yet laid-out image, drops the click.
        if (_canal is null || await JS.InvokeAsync<double[]>("briberixAide.taille", _img) is not [> 0 and var w, > 0 and var h])
        {
            return;
        }
        // The click offset is divided by the displayed size, so the position does not depend on
        // the frame's resolution. For example, an OffsetX of 200 on an 800-pixel-wide image gives
        // 0.25, and clamping keeps edge clicks within 0 to 1.
        double x = Math.Clamp(e.OffsetX / w, 0d, 1d), y = Math.Clamp(e.OffsetY / h, 0d, 1d);
        _marque = (x, y);
        await _canal.EnvoyerClicAsync(x, y);
    }

    /// <summary>
    /// The invariant culture keeps a dot as the decimal separator, which CSS needs even under a
    /// French culture. For example, 0.25 gives "25%" and 0.33333 gives "33.33%".
    /// </summary>
    private static string Pct(double v) => (v * 100d).ToString("0.##", CultureInfo.InvariantCulture) + "%";

    /// <summary>
    /// Only asks the channel to end, passing the reason that the member will see. The page itself
    /// is reset later by Fermer, when Fin arrives.
    /// </summary>
    private Task Terminer() => _canal is null ? Task.CompletedTask : _canal.TerminerAsync(T.X("L'administrateur a terminé l'aide."));

    private async Task Fermer(string raison)
    {
        // The channel is taken and the fields are cleared before the await, so any render during
        // disposal already shows the code form.
        ICanalAide canal = _canal;
        _canal = null;
        _image = null;
        _masque = null;
        _membre = null;
        _marque = null;
        _fin = raison;
        // Emptying the code also lets ChargerAsync join on its own again if it runs with a code in
        // the address.
        _code = "";
        if (canal is not null)
        {
            await canal.DisposeAsync();
        }
        if (!_jete)
        {
            StateHasChanged();
        }
    }

    public async ValueTask DisposeAsync()
    {
        // The flag is set before the await, so a Rejoindre or Fermer that is still in flight sees
        // it.
        _jete = true; // l'hôte a quitté : Fermer ne refait pas le rendu d'une page détruite
        if (_canal is { } canal)
        {
            // The field is cleared before disposal, so nothing else reaches a channel that is
            // being closed.
            _canal = null;
            await canal.DisposeAsync();
        }
    }
}
