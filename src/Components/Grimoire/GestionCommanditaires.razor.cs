/*
 * Lists, adds, reorders and removes the sponsors of one group, identified by Genre and the
 * optional Organisation, through IApiBriberix. A change of parameters triggers one load into _vue,
 * and the render tree stays empty until that load succeeds. The buttons and the form all go
 * through Agir, which lets one action run at a time, reloads the whole view from the server after
 * success, and fills the Bandeau with the API error or a success note. The add form appears only
 * while the list is below the server's cap, and a chosen logo is held in memory until submission.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using garnevan.sydario.com.Services;
using garnevan.sydario.com.Services.Api;

namespace garnevan.sydario.com.Components.Grimoire;

/// <summary>Les commanditaires propres à une équipe ou à une organisation :
/// ils défilent seulement en haut de la page du groupe. Un administrateur
/// peut en cacher un. Gratuit et plafonné.</summary>
public class GestionCommanditaires : ComponentBase
{
    /// <summary>
    /// Genre and Organisation together identify the group, and both are passed to every API call
    /// this component makes.
    /// </summary>
    [Parameter, EditorRequired] public string Genre { get; set; } = "equipe";
    [Parameter] public long? Organisation { get; set; }
    [Inject] private IApiBriberix Api { get; set; } = null!;

    /// <summary>
    /// Stays null until a load succeeds and goes back to null if a later load fails; while it is
    /// null the component renders nothing.
    /// </summary>
    private MesCommanditaires? _vue;
    private string _nom = "", _lien = "", _message = "";
    private FichierImage? _logo;
    private string? _erreur, _info;
    /// <summary>
    /// Holds the last loaded key, e.g. "equipe:" when Organisation is null or "equipe:42" when it
    /// is 42.
    /// </summary>
    private string? _lu;
    /// <summary>
    /// True while an Agir action is running; it disables the buttons and makes any second call to
    /// Agir return at once.
    /// </summary>
    private bool _occupe;

    // Note `_lu` avant l'appel réseau : `<Fenetre>` re-rend son contenu à
    // chaque rendu hôte, et sans cette garde chaque rendu relancerait l'appel
    // (boucle de chargement) alors que les paramètres restent les mêmes.
    protected override async Task OnParametersSetAsync()
    {
        var cle = $"{Genre}:{Organisation}";
        if (cle == _lu) return;
        _lu = cle;
        // On an ApiErreur the view is cleared, but _lu is already set, so the same parameters are
        // not retried. Other exceptions propagate.
        try { _vue = await Api.MesCommanditairesAsync(Genre, Organisation); }
        catch (ApiErreur) { _vue = null; }
    }

    private async Task ChoisirLogo(InputFileChangeEventArgs e)
    {
        // The limit is 5 × 1024 × 1024 = 5,242,880 bytes. A file that is too big leaves any
        // previously chosen logo in place.
        if (e.File.Size > 5L * 1024 * 1024)
        {
            _erreur = T.X("Logo trop lourd : 5 Mo au plus.");
            return;
        }
        using var memoire = new MemoryStream();
        // The read stream has the same ceiling, and the whole file is buffered so it can be sent
        // later as a byte array.
        await e.File.OpenReadStream(5L * 1024 * 1024).CopyToAsync(memoire);
        _logo = new FichierImage("logo", e.File.Name, memoire.ToArray());
    }

    /// <summary>
    /// If the action or the reload throws an ApiErreur, its message replaces the banner and _vue
    /// keeps its previous contents. The finally block releases _occupe for any exception, so the
    /// buttons come back.
    /// </summary>
    private async Task Agir(Func<Task> action, string succes)
    {
        if (_occupe) return;
        _occupe = true;
        _erreur = _info = null;
        try
        {
            await action();
            // The list is fetched again instead of being patched locally, so the order and the
            // count shown are the ones the server now holds.
            _vue = await Api.MesCommanditairesAsync(Genre, Organisation);
            _info = succes;
        }
        catch (ApiErreur e) { _erreur = e.Message; }
        finally { _occupe = false; }
    }

    private Task Ajouter() => Agir(async () =>
    {
        await Api.AjouterCommanditaireAsync(Genre, Organisation,
            _nom.Trim(), _lien.Trim(), _message.Trim(), _logo);
        // The inputs are cleared only after the API accepted the sponsor; on failure they stay
        // filled so the entry can be corrected.
        _nom = _lien = _message = "";
        _logo = null;
    }, T.X("Commanditaire ajouté."));

    private Task Supprimer(CommanditaireGroupe c) => Agir(
        () => Api.SupprimerCommanditaireAsync(c.Id, Genre, Organisation),
        T.F("« {0} » est retiré.", c.Nom));

    /// <summary>
    /// Enabled for every row except the first one.
    /// </summary>
    private Task Monter(CommanditaireGroupe c) => Agir(
        () => Api.MonterCommanditaireAsync(c.Id, Genre, Organisation),
        T.F("« {0} » monte d'une place.", c.Nom));

    protected override void BuildRenderTree(RenderTreeBuilder b)
    {
        var vue = _vue;
        if (vue is null) return;

        b.OpenElement(0, "section");
        b.AddAttribute(1, "class", "cadre");

        b.OpenElement(2, "h2");
        b.AddAttribute(3, "class", "titre");
        b.AddContent(4, T.X("Nos commanditaires"));
        b.AddContent(5, " ");
        b.OpenElement(6, "span");
        b.AddAttribute(7, "class", "sous-texte");
        b.AddMarkupContent(8, "· ");
        b.AddContent(9, vue.Groupe.Nom);
        b.CloseElement();
        b.CloseElement();

        b.OpenElement(11, "p");
        b.AddAttribute(12, "class", "sous-texte");
        b.AddContent(13, T.F("Gratuit. Ils défilent seulement en haut de la page de ton groupe, jamais ailleurs. {0} au plus.", vue.Max));
        b.CloseElement();

        b.OpenComponent<Bandeau>(15);
        b.AddComponentParameter(16, "Erreur", _erreur);
        b.AddComponentParameter(17, "Info", _info);
        b.CloseComponent();

        // The message is shown as well as the ul that follows, which is still emitted even when it
        // is empty.
        if (vue.Liste.Count == 0)
        {
            b.OpenElement(18, "p");
            b.AddAttribute(19, "class", "vide");
            b.AddContent(20, T.X("Aucun commanditaire pour l'instant."));
            b.CloseElement();
        }

        b.OpenElement(21, "ul");
        b.AddAttribute(22, "class", "liste");
        for (var i = 0; i < vue.Liste.Count; i++)
        {
            var c = vue.Liste[i];
            var premier = i == 0;
            b.OpenElement(23, "li");
            if (!string.IsNullOrEmpty(c.Logo))
            {
                b.OpenElement(24, "img");
                b.AddAttribute(25, "class", "commanditaire-logo");
                b.AddAttribute(26, "src", c.Logo);
                b.AddAttribute(27, "alt");
                b.AddAttribute(28, "loading", "lazy");
                b.CloseElement();
            }
            b.OpenElement(29, "span");
            b.AddAttribute(30, "class", "liste-corps");
            b.OpenElement(31, "strong");
            b.AddContent(32, c.Nom);
            b.CloseElement();
            if (c.Cache)
            {
                b.OpenElement(33, "span");
                b.AddAttribute(34, "class", "etiquette sang");
                b.AddContent(35, T.X("caché par un administrateur"));
                b.CloseElement();
            }
            if (!string.IsNullOrEmpty(c.Lien))
            {
                b.OpenElement(36, "span");
                b.AddAttribute(37, "class", "sous-texte");
                b.AddMarkupContent(38, " · ");
                b.AddContent(39, c.Lien);
                b.CloseElement();
            }
            if (!string.IsNullOrEmpty(c.Message))
            {
                b.AddMarkupContent(40, "<br>");
                b.OpenElement(41, "span");
                b.AddAttribute(42, "class", "sous-texte");
                b.AddContent(43, c.Message);
                b.CloseElement();
            }
            b.CloseElement();

            b.OpenElement(45, "button");
            b.AddAttribute(46, "class", "lien-plume");
            b.AddAttribute(47, "type", "button");
            b.AddAttribute(48, "disabled", _occupe || premier);
            b.AddAttribute(49, "title", T.X("Monter d'une place"));
            b.AddAttribute(50, "aria-label", T.F("Monter {0}", c.Nom));
            // c is declared inside the loop body, so each row's closure acts on its own sponsor
            // rather than on the last one.
            b.AddAttribute(51, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Monter(c)));
            b.AddMarkupContent(52, "↑");
            b.CloseElement();

            b.OpenElement(54, "button");
            b.AddAttribute(55, "class", "lien-plume danger");
            b.AddAttribute(56, "type", "button");
            b.AddAttribute(57, "disabled", _occupe);
            b.AddAttribute(58, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Supprimer(c)));
            b.AddContent(59, T.X("Retirer"));
            b.CloseElement();
            b.CloseElement();
        }
        b.CloseElement();

        // Example: with Max = 3 and three sponsors listed, the form disappears until one of them
        // is removed.
        if (vue.Liste.Count < vue.Max)
        {
            b.OpenElement(60, "form");
            b.AddAttribute(61, "class", "formulaire");
            b.AddAttribute(62, "onsubmit", EventCallback.Factory.Create<EventArgs>(this, Ajouter));
            // Prevents the browser from submitting the form natively, so Ajouter runs only through
            // the Blazor handler.
            b.AddEventPreventDefaultAttribute(63, "onsubmit", true);

            b.OpenElement(64, "div");
            b.AddAttribute(65, "class", "grille-2");

            b.OpenElement(66, "label");
            b.AddAttribute(67, "class", "champ");
            b.OpenElement(68, "span");
            b.AddContent(69, T.X("Nom"));
            b.CloseElement();
            b.OpenElement(70, "input");
            b.AddAttribute(71, "maxlength", "80");
            b.AddAttribute(72, "value", BindConverter.FormatValue(_nom));
            // The binder updates _nom on the change event, when the field loses focus, rather than
            // on each keystroke, so the submit button's state follows that timing.
            b.AddAttribute(73, "onchange", EventCallback.Factory.CreateBinder(this, v => _nom = v!, _nom));
            b.SetUpdatesAttributeName("value");
            b.CloseElement();
            b.CloseElement();

            b.OpenElement(75, "label");
            b.AddAttribute(76, "class", "champ");
            b.OpenElement(77, "span");
            b.AddContent(78, T.X("Lien (facultatif)"));
            b.CloseElement();
            b.OpenElement(79, "input");
            b.AddAttribute(80, "maxlength", "300");
            b.AddAttribute(81, "placeholder", "https://…");
            b.AddAttribute(82, "value", BindConverter.FormatValue(_lien));
            b.AddAttribute(83, "onchange", EventCallback.Factory.CreateBinder(this, v => _lien = v!, _lien));
            b.SetUpdatesAttributeName("value");
            b.CloseElement();
            b.CloseElement();
            b.CloseElement();

            b.OpenElement(85, "label");
            b.AddAttribute(86, "class", "champ");
            b.OpenElement(87, "span");
            b.AddContent(88, T.X("Message (facultatif)"));
            b.CloseElement();
            b.OpenElement(89, "input");
            b.AddAttribute(90, "maxlength", "140");
            b.AddAttribute(91, "value", BindConverter.FormatValue(_message));
            b.AddAttribute(92, "onchange", EventCallback.Factory.CreateBinder(this, v => _message = v!, _message));
            b.SetUpdatesAttributeName("value");
            b.CloseElement();
            b.CloseElement();

            b.OpenElement(94, "div");
            b.AddAttribute(95, "class", "ligne-actions");
            b.OpenElement(96, "label");
            b.AddAttribute(97, "class", "bouton-plume");
            // The InputFile is hidden inside the label, so clicking the label text opens the file
            // picker.
            b.AddContent(98, _logo is null ? T.X("Choisir un logo (facultatif)") : T.F("Logo : {0}", _logo.Nom));
            b.OpenComponent<InputFile>(100);
            b.AddComponentParameter(101, "OnChange", EventCallback.Factory.Create<InputFileChangeEventArgs>(this, ChoisirLogo));
            b.AddComponentParameter(102, "accept", "image/png,image/jpeg,image/gif,image/webp");
            b.AddComponentParameter(103, "hidden", true);
            b.CloseComponent();
            b.CloseElement();

            b.OpenElement(105, "button");
            b.AddAttribute(106, "class", "bouton");
            b.AddAttribute(107, "type", "submit");
            // The name must have at least two characters after trimming: " a " trims to "a", of
            // length 1, which keeps the button disabled.
            b.AddAttribute(108, "disabled", _occupe || _nom.Trim().Length < 2);
            b.AddContent(109, T.X("Ajouter le commanditaire"));
            b.CloseElement();
            b.CloseElement();
            b.CloseElement();
        }
        b.CloseElement();
    }
}
