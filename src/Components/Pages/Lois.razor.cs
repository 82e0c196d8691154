/*
 * Shows the legal documents the user has to accept and takes a typed signature for each unsigned
 * one in turn. ChargerAsync fetches every summary, keeps the unsigned ones in _aSigner and loads
 * the full text of the first into _document. BuildRenderTree renders a loading state, an
 * all-signed list, or the current document followed by a signature form, chosen from those fields.
 * Submitting the form runs Signer, which sends the document key, version and trimmed names, then
 * calls RechargerAsync and Session.RafraichirAsync before deciding whether to leave the page.
 */
using garnevan.sydario.com.Components.Grimoire;
using garnevan.sydario.com.Components.Ornements;
using garnevan.sydario.com.Services;
using garnevan.sydario.com.Services.Api;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace garnevan.sydario.com.Components.Pages;

// « Tout le monde + à signer — les attestations et les règlements qu’on accepte officiellement. »
[Route("/lois")]
public class Lois : PageGrimoire
{
    /// <summary>
    /// Every summary returned by the API, signed or not; it is only listed once nothing is left to
    /// sign.
    /// </summary>
    IReadOnlyList<DocumentResume> _tous = Array.Empty<DocumentResume>();
    /// <summary>
    /// Summaries whose Signe flag is false, in API order; its count decides which branch
    /// BuildRenderTree takes.
    /// </summary>
    List<DocumentResume> _aSigner = new();
    /// <summary>
    /// ChargerAsync sets this to 0, so the counter built from _index + 1 reads, for three pending
    /// documents, "1 sur 3".
    /// </summary>
    int _index;
    /// <summary>
    /// Full text of _aSigner[0], or null when _aSigner is empty.
    /// </summary>
    DocumentLegal? _document;

    /// <summary>
    /// Filled by the onchange binders in RendreSignature and trimmed only when Signer sends them.
    /// </summary>
    string _prenom = "";
    string _nom = "";
    /// <summary>
    /// Backs the acceptance checkbox; the submit button stays disabled while it is false.
    /// </summary>
    bool _lu;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        RenderFragment titrePage = titre => titre.AddContent(2, T.X("Règlements"));
        builder.OpenComponent<PageTitle>(0);
        builder.AddAttribute(1, "ChildContent", titrePage);
        builder.CloseComponent();

        builder.OpenElement(4, "div");
        builder.AddAttribute(5, "class", "ecran");

        builder.OpenComponent<EnTete>(7);
        builder.AddComponentParameter(8, "Rubrique", "Lex scripta");
        builder.AddComponentParameter(9, "Titre", T.X("Le parchemin des lois"));
        builder.AddComponentParameter(10, "SousTitre", T.X("Règlements et conditions : lis-les, puis signe de ton prénom et de ton nom."));
        builder.CloseComponent();

        // Branch order matters: loading wins, then the empty list. The third branch also needs a
        // non-null _document, so with pending documents but no loaded text only the header
        // renders.
        if (Charge)
        {
            builder.OpenComponent<Chargement>(11);
            builder.CloseComponent();
        }
        else if (_aSigner.Count == 0)
        {
            RendreToutSigne(builder);
        }
        else if (_document is { } document)
        {
            RendreDocument(builder, document);
            RendreSignature(builder);
        }

        builder.CloseElement();
    }

    /// <summary>
    /// Reached only when _aSigner is empty, so each entry of _tous is unsigned-free here and gets
    /// the same green badge.
    /// </summary>
    void RendreToutSigne(RenderTreeBuilder builder)
    {
        builder.OpenElement(12, "section");
        builder.AddAttribute(13, "class", "cadre");

        builder.OpenElement(15, "h2");
        builder.AddAttribute(16, "class", "titre");
        builder.AddContent(18, T.X("Tout est signé"));
        builder.CloseElement();

        builder.OpenElement(20, "p");
        builder.AddAttribute(21, "class", "vide");
        builder.AddContent(23, T.X("Tu as signé tous les documents en vigueur. Merci !"));
        builder.CloseElement();

        builder.OpenElement(25, "ul");
        builder.AddAttribute(26, "class", "liste");
        // One list item per summary, showing its title and version.
        foreach (var resume in _tous)
        {
            builder.OpenElement(28, "li");

            builder.OpenElement(30, "span");
            builder.AddAttribute(31, "class", "liste-corps");
            builder.OpenElement(33, "strong");
            builder.AddContent(35, resume.Titre);
            builder.CloseElement();
            builder.AddContent(36, " ");
            builder.OpenElement(37, "span");
            builder.AddAttribute(38, "class", "sous-texte");
            builder.AddContent(40, "· version ");
            builder.AddContent(41, resume.Version);
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(42, "span");
            builder.AddAttribute(43, "class", "etiquette vert");
            builder.AddContent(45, T.X("Signé"));
            builder.CloseElement();

            builder.CloseElement();
        }
        builder.CloseElement();

        builder.OpenElement(47, "div");
        builder.AddAttribute(48, "class", "ligne-actions");
        builder.AddAttribute(49, "style", "margin-top: 16px");
        builder.OpenElement(51, "a");
        builder.AddAttribute(52, "class", "bouton");
        builder.AddAttribute(53, "href");
        builder.OpenElement(55, "span");
        builder.AddAttribute(56, "class", "cire cire-or");
        builder.OpenComponent<Icone>(58);
        builder.AddComponentParameter(59, "Nom", "livre");
        builder.AddComponentParameter(60, "Taille", 24);
        builder.CloseComponent();
        builder.CloseElement();
        builder.AddContent(61, T.X("Retour à l'incipit"));
        builder.CloseElement();
        builder.CloseElement();

        builder.CloseElement();
    }

    void RendreDocument(RenderTreeBuilder builder, DocumentLegal document)
    {
        builder.OpenElement(62, "p");
        builder.AddAttribute(63, "class", "vide");
        // T.F fills {0} with the 1-based position and {1} with the number of pending documents.
        builder.AddContent(65, T.F("Document {0} sur {1} à signer.", new object[] { _index + 1, _aSigner.Count }));
        builder.CloseElement();

        builder.OpenElement(67, "article");
        builder.AddAttribute(68, "class", "cadre loi");

        builder.OpenElement(70, "p");
        builder.AddAttribute(71, "class", "rubrique");
        builder.AddContent(73, "Version ");
        builder.AddContent(74, document.Version);
        builder.CloseElement();

        builder.OpenElement(76, "h2");
        builder.AddAttribute(77, "class", "titre");
        builder.AddContent(79, document.Titre);
        builder.CloseElement();

        // A null or empty Changements list skips the whole "what changed" block.
        var changements = document.Changements;
        if (changements != null && changements.Count > 0)
        {
            builder.OpenElement(80, "div");
            builder.AddAttribute(81, "class", "changements");
            builder.OpenElement(83, "h3");
            builder.AddAttribute(84, "class", "sous-titre");
            builder.AddContent(86, T.X("Ce qui a changé depuis ta dernière signature"));
            builder.CloseElement();
            // Each change renders as its old text struck out in del, followed by its new text in
            // ins.
            foreach (var changement in changements)
            {
                builder.OpenElement(87, "p");
                builder.OpenElement(89, "del");
                builder.AddContent(91, changement.Avant);
                builder.CloseElement();
                builder.CloseElement();

                builder.OpenElement(93, "p");
                builder.OpenElement(95, "ins");
                builder.AddContent(97, changement.Apres);
                builder.CloseElement();
                builder.CloseElement();
            }
            builder.CloseElement();
        }

        builder.OpenElement(98, "div");
        builder.AddAttribute(99, "class", "loi-texte");
        // Non-blank Html takes precedence and is inserted as a MarkupString, so Blazor writes it
        // as raw markup instead of encoding it; otherwise the plain Texte is split into
        // paragraphs.
        if (!string.IsNullOrWhiteSpace(document.Html))
        {
            builder.AddContent(101, new MarkupString(document.Html));
        }
        else
        {
            // Each blank-line-separated block of Texte becomes its own paragraph element.
            foreach (var paragraphe in Paragraphes(document.Texte))
            {
                builder.OpenElement(102, "p");
                builder.AddAttribute(103, "class", "paragraphe-brut");
                builder.AddContent(105, paragraphe);
                builder.CloseElement();
            }
        }
        builder.CloseElement();

        builder.CloseElement();
    }

    void RendreSignature(RenderTreeBuilder builder)
    {
        builder.OpenElement(106, "section");
        builder.AddAttribute(107, "class", "cadre");

        builder.OpenElement(109, "h2");
        builder.AddAttribute(110, "class", "titre");
        builder.AddContent(112, T.X("Ta signature"));
        builder.CloseElement();

        builder.OpenElement(114, "form");
        builder.AddAttribute(115, "class", "formulaire");
        // Submitting the form calls Signer; the preventDefault attribute below stops the browser
        // from posting the form itself.
        builder.AddAttribute(116, "onsubmit", EventCallback.Factory.Create<EventArgs>(this, Signer));
        builder.AddEventPreventDefaultAttribute(117, "onsubmit", true);

        builder.OpenElement(119, "div");
        builder.AddAttribute(120, "class", "grille-2");

        builder.OpenElement(122, "label");
        builder.AddAttribute(123, "class", Champ("prenom"));
        builder.OpenElement(125, "span");
        builder.AddContent(127, T.X("Prénom"));
        builder.CloseElement();
        builder.OpenElement(129, "input");
        builder.AddAttribute(130, "autocomplete", "given-name");
        // Same pattern as @bind: the field is formatted into value, onchange writes the typed text
        // back, and SetUpdatesAttributeName tells the renderer which attribute the binder keeps in
        // sync.
        builder.AddAttribute(131, "value", BindConverter.FormatValue(_prenom));
        builder.AddAttribute(132, "onchange", EventCallback.Factory.CreateBinder(this, (string valeur) => _prenom = valeur, _prenom));
        builder.SetUpdatesAttributeName("value");
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(135, "label");
        builder.AddAttribute(136, "class", Champ("nom"));
        builder.OpenElement(138, "span");
        builder.AddContent(140, T.X("Nom de famille"));
        builder.CloseElement();
        builder.OpenElement(142, "input");
        builder.AddAttribute(143, "autocomplete", "family-name");
        builder.AddAttribute(144, "value", BindConverter.FormatValue(_nom));
        builder.AddAttribute(145, "onchange", EventCallback.Factory.CreateBinder(this, (string valeur) => _nom = valeur, _nom));
        builder.SetUpdatesAttributeName("value");
        builder.CloseElement();
        builder.CloseElement();

        builder.CloseElement();

        builder.OpenElement(148, "label");
        builder.AddAttribute(149, "class", "case");
        builder.OpenElement(151, "input");
        builder.AddAttribute(152, "type", "checkbox");
        builder.AddAttribute(153, "checked", BindConverter.FormatValue(_lu));
        // Checkbox binding writes the bool into _lu on change, through the checked attribute
        // instead of value.
        builder.AddAttribute(154, "onchange", EventCallback.Factory.CreateBinder(this, (bool valeur) => _lu = valeur, _lu));
        builder.SetUpdatesAttributeName("checked");
        builder.CloseElement();
        builder.OpenElement(157, "span");
        builder.AddContent(159, T.X("J'ai lu ce document et je l'accepte."));
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenComponent<Bandeau>(161);
        // Bandeau receives the inherited Erreur value, so a failure from Agir can be shown next to
        // the form.
        builder.AddComponentParameter(162, "Erreur", Erreur);
        builder.CloseComponent();

        builder.OpenElement(164, "div");
        builder.AddAttribute(165, "class", "ligne-actions");
        builder.OpenElement(167, "button");
        builder.AddAttribute(168, "class", "bouton");
        builder.AddAttribute(169, "type", "submit");
        // Disabled while the inherited Occupe flag is set or the box is unticked, so a second
        // click cannot submit during a pending request.
        builder.AddAttribute(170, "disabled", Occupe || !_lu);
        builder.OpenElement(172, "span");
        builder.AddAttribute(173, "class", "cire");
        builder.OpenComponent<Icone>(175);
        builder.AddComponentParameter(176, "Nom", "plume");
        builder.AddComponentParameter(177, "Taille", 24);
        builder.CloseComponent();
        builder.CloseElement();
        builder.AddContent(178, T.X("Apposer mon sceau"));
        builder.CloseElement();
        builder.CloseElement();

        builder.CloseElement();

        builder.CloseElement();
    }

    /// <summary>
    /// Runs the two API calls in sequence: the summaries first, then the full text of the first
    /// pending document by its Doc key.
    /// </summary>
    protected override async Task ChargerAsync()
    {
        _tous = await Api.DocumentsAsync();
        _aSigner = _tous.Where(d => !d.Signe).ToList();
        _index = 0;
        // Only the first pending document is fetched; later ones are reached after signing,
        // through RechargerAsync.
        _document = _aSigner.Count > 0 ? await Api.DocumentAsync(_aSigner[0].Doc) : null;
    }

    /// <summary>
    /// Normalises CRLF to LF, then splits on blank lines. "A\r\n\r\nB\n\n\n\nC" becomes
    /// "A\n\nB\n\n\n\nC", splits into "A", "B", "", "C", and RemoveEmptyEntries drops the empty
    /// piece, leaving three paragraphs. Single newlines stay inside a paragraph, and null text
    /// yields none.
    /// </summary>
    static IEnumerable<string> Paragraphes(string? texte) =>
        (texte ?? "").Replace("\r\n", "\n").Split("\n\n", StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);

    async Task Signer()
    {
        // The form only renders in the branch where _document is non-null, which this
        // null-forgiving read relies on. The reference is captured before the call because the
        // reload that follows replaces _document.
        var doc = _document!;
        // Agir returns false on failure; the early return keeps the typed names and the ticked box
        // for another attempt.
        if (!await Agir(() => Api.SignerDocumentAsync(doc.Doc, doc.Version, _prenom.Trim(), _nom.Trim())))
            return;
        // Unticks the box so the next document needs its own acceptance.
        _lu = false;
        await RechargerAsync();
        await Session.RafraichirAsync();
        // Navigates to the root only when both the local list and the session's DocumentsASigner
        // are empty. If Moi is null the comparison is null == 0, which is false, so the page
        // stays.
        if (_aSigner.Count == 0 && Moi?.DocumentsASigner.Count == 0)
            Nav.NavigateTo("", forceLoad: false);
    }
}
