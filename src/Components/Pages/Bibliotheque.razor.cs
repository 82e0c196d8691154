/*
 * Renders a help library page with an index of help articles next to a reading pane, plus two
 * modal windows: one for sending feedback to the site team and one for starting a
 * remote-assistance session. ChargerAsync fetches the feedback kinds, the article index and the
 * selected article, and reads the query string so a link carrying "mot" opens the feedback window
 * with a kind and page label already chosen. OnParametersSetAsync reloads when the route slug
 * changes. The flags _retour and _aide decide which window is open. Buttons set them, and each
 * window's close callback, Annuler button or successful send clears them.
 */
using garnevan.sydario.com.Components.Grimoire;
using garnevan.sydario.com.Components.Ornements;
using garnevan.sydario.com.Services;
using garnevan.sydario.com.Services.Api;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using System.Web;

namespace garnevan.sydario.com.Components.Pages;

[Route("/bibliotheque")]
[Route("/bibliotheque/{Slug}")]
public class Bibliotheque : PageGrimoire
{
    /// <summary>
    /// Cached index of article summaries. ChargerAsync fetches it only while it is empty, so later
    /// loads reuse it and fetch only the article.
    /// </summary>
    private IReadOnlyList<ArticleResume> _articles = [];
    private bool _aide;
    private Article? _article;
    private string _texte = "";
    /// <summary>
    /// Screenshots picked for the feedback, as file name and full bytes. Choisir replaces the list
    /// on each pick and Envoyer clears it after a successful send.
    /// </summary>
    private List<(string Nom, byte[] Contenu)> _images = [];
    private bool _retour;
    /// <summary>
    /// Feedback kinds offered in the selector. The list is empty when fetching them failed, and
    /// then the selector is hidden and no kind is sent.
    /// </summary>
    private IReadOnlyList<SorteRetour> _sortes = [];
    private string _sorte = "";
    /// <summary>
    /// Page label sent with the feedback. It keeps this default unless the query string carries
    /// "mot", in which case "page" or a translated fallback replaces it.
    /// </summary>
    private string _page = "La bibliothèque";

    [Inject] private AssistanceAide Assistance { get; set; } = null!;
    /// <summary>
    /// Runs through Agir with a success message. Arreter below calls ArreterAsync directly, so
    /// stopping shows no message.
    /// </summary>
    private Task Demarrer() => Agir(Assistance.DemarrerAsync, T.X("Ton code d'aide est prêt."));

    private Task Arreter()
        => Assistance.ArreterAsync();

    [Microsoft.AspNetCore.Components.Parameter] public string? Slug { get; set; }

    protected override async Task ChargerAsync()
    {
        // Query values are read from the current navigation URI, so the page behaves the same
        // whether it was reached by a link or by typing the address.
        var q = HttpUtility.ParseQueryString(new Uri(Nav.Uri).Query);

        // A failed kinds request does not block the page: the list becomes empty and the rest of
        // the load continues.
        try { _sortes = await Api.SortesRetourAsync(); }
        catch (ApiErreur) { _sortes = []; }

        // The preferred key is the "mot" value, or "bug" when it is absent. If no kind has that
        // key, the first kind is used, and "" is used when there are none. Example: with ?mot=idee
        // and kinds keyed "bug" and "idee", _sorte becomes "idee". With ?mot=zzz it becomes "bug",
        // the first key.
        _sorte = _sortes.FirstOrDefault(s => s.Cle == (q["mot"] ?? "bug"))?.Cle
            ?? _sortes.FirstOrDefault()?.Cle ?? "";

        if (q["mot"] is not null)
        {
            // A "mot" parameter opens the feedback window as soon as the page loads. The label
            // comes from "page" when present.
            _page = q["page"] ?? T.X("Trouver un bug");
            _retour = true;
        }

        if (_articles.Count == 0)
            _articles = await Api.AideAsync();
        // Without a slug in the route, the first article of the index is shown. An empty index
        // leaves _article null, and Lecture then shows the "choose an article" text.
        var slug = Slug ?? _articles.FirstOrDefault()?.Slug;
        _article = slug is null ? null : await Api.ArticleAsync(slug);
    }

    protected override async Task OnParametersSetAsync()
    {
        // Chargement initial déjà fait dans ChargerAsync
        if (!Charge && (Slug ?? _articles.FirstOrDefault()?.Slug) != _article?.Slug)
        {
            await RechargerAsync();
        }
    }

    private async Task Choisir(InputFileChangeEventArgs e)
    {
        // Each pick starts from an empty list, so choosing files again replaces the earlier
        // screenshots rather than adding to them.
        _images = [];
        // More than six files gives a warning, and only the first six are read.
        if (e.FileCount > 6) Erreur = T.X("6 captures d'écran au plus : les suivantes sont ignorées.");
        // Passing FileCount as the maximum keeps GetMultipleFiles from throwing when more files
        // arrive than its default limit; Take(6) does the trimming instead.
        foreach (var f in e.GetMultipleFiles(e.FileCount).Take(6))
        {
            // 8_388_608 is 8 × 1024 × 1024 bytes, the "8 Mo" in the message. An oversized file is
            // skipped with an error naming it. A later error overwrites an earlier one, so only
            // the last one stays visible.
            if (f.Size > 8_388_608) { Erreur = T.F("{0} dépasse 8 Mo.", f.Name); continue; }
            using var m = new MemoryStream();
            // The read limit equals the size check above, so a file that passed the check is not
            // refused by OpenReadStream.
            await f.OpenReadStream(8_388_608).CopyToAsync(m);
            _images.Add((f.Name, m.ToArray()));
        }
    }

    private async Task Envoyer()
    {
        // The kind is sent only when kinds were loaded, otherwise null. The page label lets the
        // team know where the message came from.
        var ok = await Agir(
            () => Api.EnvoyerRetourAsync(_texte, _images, _sortes.Count > 0 ? _sorte : null, _page),
            T.X("Merci ! Ton mot est arrivé à l'équipe du site."));
        // Only a successful send closes the window and clears text and screenshots. On failure the
        // draft stays in place so it can be sent again.
        if (ok) { _retour = false; _texte = ""; _images = []; }
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<PageTitle>(0);
        builder.AddAttribute(1, "ChildContent", (RenderFragment)(titre => titre.AddContent(0, T.X("La bibliothèque"))));
        builder.CloseComponent();

        builder.OpenElement(2, "div");
        builder.AddAttribute(3, "class", "ecran");

        builder.OpenComponent<EnTete>(4);
        builder.AddComponentParameter(5, "Rubrique", "Bibliotheca");
        builder.AddComponentParameter(6, "Titre", T.X("La bibliothèque"));
        builder.AddComponentParameter(7, "SousTitre", T.X("Le centre d'aide, et un mot pour l'équipe du site."));
        builder.CloseComponent();

        builder.OpenComponent<Bandeau>(8);
        builder.AddComponentParameter(9, "Erreur", Erreur);
        builder.AddComponentParameter(10, "Info", Info);
        builder.CloseComponent();

        builder.OpenElement(11, "div");
        builder.AddAttribute(12, "class", "bibliotheque");
        // Index and Lecture number their frames from 0. Wrapping each call in a region gives it
        // its own sequence space, so those numbers do not clash with this method's and confuse
        // diffing.
        builder.OpenRegion(13);
        Index(builder);
        builder.CloseRegion();
        builder.OpenRegion(14);
        Lecture(builder);
        builder.CloseRegion();
        builder.CloseElement();

        builder.CloseElement();

        // Both windows sit outside the "ecran" div and are always rendered. Their Ouverte
        // parameter, bound to a flag, decides visibility, and the close callback clears the same
        // flag.
        builder.OpenComponent<Fenetre>(15);
        builder.AddComponentParameter(16, "Ouverte", _retour);
        builder.AddComponentParameter(17, "Titre", T.X("Laisser un mot"));
        builder.AddComponentParameter(18, "SurFermeture", EventCallback.Factory.Create(this, () => _retour = false));
        builder.AddAttribute(19, "ChildContent", (RenderFragment)FenetreRetour);
        builder.CloseComponent();

        builder.OpenComponent<Fenetre>(20);
        builder.AddComponentParameter(21, "Ouverte", _aide);
        builder.AddComponentParameter(22, "Titre", T.X("Demander de l'aide"));
        builder.AddComponentParameter(23, "SurFermeture", EventCallback.Factory.Create(this, () => _aide = false));
        builder.AddAttribute(24, "ChildContent", (RenderFragment)FenetreAide);
        builder.CloseComponent();
    }

    private void Index(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "nav");
        builder.AddAttribute(1, "class", "cadre bibliotheque-index");
        builder.AddAttribute(2, "aria-label", T.X("Articles d'aide"));

        // GroupBy keeps sections in the order each one first appears in the index and keeps
        // article order within a section. The repeated sequence numbers inside the loops are
        // expected for frames built in a loop.
        foreach (var section in _articles.GroupBy(a => a.Section))
        {
            builder.OpenElement(3, "h2");
            builder.AddAttribute(4, "class", "sous-titre");
            builder.AddContent(5, section.Key);
            builder.CloseElement();

            builder.OpenElement(6, "ul");
            builder.AddAttribute(7, "class", "liste-articles");
            foreach (var resume in section)
            {
                builder.OpenElement(8, "li");
                builder.OpenElement(9, "a");
                // The entry whose slug matches the loaded article gets the "actif" class. Because
                // _article changes only after a load, the highlight follows the article actually
                // shown.
                builder.AddAttribute(10, "class", resume.Slug == _article?.Slug ? "actif" : "");
                // Each link changes only the route slug, which leads to OnParametersSetAsync
                // rather than a fresh page.
                builder.AddAttribute(11, "href", "bibliotheque/" + resume.Slug);
                builder.AddContent(12, resume.Titre);
                builder.CloseElement();
                builder.CloseElement();
            }
            builder.CloseElement();
        }

        builder.OpenElement(13, "h2");
        builder.AddAttribute(14, "class", "sous-titre");
        builder.AddContent(15, T.X("Ailleurs"));
        builder.CloseElement();

        builder.OpenElement(16, "ul");
        builder.AddAttribute(17, "class", "liste-articles");
        builder.OpenElement(18, "li");
        builder.OpenElement(19, "a");
        builder.AddAttribute(20, "href", "https://garnevan.sydario.com/aide");
        builder.AddContent(21, T.X("Tout le centre d'aide (site)"));
        builder.CloseElement();
        builder.CloseElement();
        builder.OpenElement(22, "li");
        builder.OpenElement(23, "button");
        builder.AddAttribute(24, "class", "lien-plume");
        builder.AddAttribute(25, "type", "button");
        builder.AddAttribute(26, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => _retour = true));
        builder.AddContent(27, T.X("Laisser un mot"));
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(28, "h2");
        builder.AddAttribute(29, "class", "sous-titre");
        builder.AddContent(30, T.X("Un administrateur à tes côtés"));
        builder.CloseElement();

        builder.OpenElement(31, "p");
        builder.AddAttribute(32, "class", "sous-texte");
        builder.AddContent(33, T.X("Il voit ton application et te montre où cliquer. Il ne peut jamais cliquer à ta place."));
        builder.CloseElement();

        builder.OpenElement(34, "button");
        builder.AddAttribute(35, "class", "bouton");
        builder.AddAttribute(36, "type", "button");
        builder.AddAttribute(37, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => _aide = true));
        builder.OpenRegion(38);
        Cire(builder, "oeil");
        builder.CloseRegion();
        // The label switches to "my help code" once an assistance session exists. The same button
        // reopens the window, and FenetreAide then shows the code instead of the consent text.
        builder.AddContent(39, Assistance.Session is not null ? T.X("Mon code d'aide") : T.X("Demander de l'aide"));
        builder.CloseElement();

        builder.CloseElement();
    }

    private void Lecture(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "article");
        builder.AddAttribute(1, "class", "cadre bibliotheque-article");
        // There are three states: while Charge is set, a loading indicator; otherwise the article;
        // otherwise a prompt to pick one.
        if (Charge)
        {
            builder.OpenComponent<Chargement>(2);
            builder.CloseComponent();
        }
        else if (_article is { } article)
        {
            builder.OpenElement(3, "h2");
            builder.AddAttribute(4, "class", "titre");
            builder.AddContent(5, article.Titre);
            builder.CloseElement();
            builder.OpenElement(6, "div");
            builder.AddAttribute(7, "class", "loi-texte");
            // The article body is inserted as markup, so its HTML renders as elements and not as
            // escaped text.
            builder.AddContent(8, new MarkupString(article.Html));
            builder.CloseElement();
        }
        else
        {
            builder.OpenElement(9, "p");
            builder.AddAttribute(10, "class", "vide");
            builder.AddContent(11, T.X("Choisis un article dans l'index."));
            builder.CloseElement();
        }
        builder.CloseElement();
    }

    private void FenetreRetour(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "p");
        builder.AddContent(1, T.X("Un problème, une idée ? Ton mot arrive directement à l'équipe du site."));
        builder.CloseElement();

        // The kind selector is drawn only when kinds exist, matching the null kind Envoyer sends
        // when the list is empty.
        if (_sortes.Count > 0)
        {
            builder.OpenElement(2, "label");
            builder.AddAttribute(3, "class", "champ");
            builder.OpenElement(4, "span");
            builder.AddContent(5, T.X("C'est"));
            builder.CloseElement();
            builder.OpenElement(6, "select");
            // The value attribute plus an onchange binder is the hand-written form of two-way
            // binding. SetUpdatesAttributeName tells the renderer that the event updates "value",
            // so it does not reset what the user chose.
            builder.AddAttribute(7, "value", BindConverter.FormatValue(_sorte));
            builder.AddAttribute(8, "onchange", EventCallback.Factory.CreateBinder(this, v => _sorte = v, _sorte));
            builder.SetUpdatesAttributeName("value");
            foreach (var sorte in _sortes)
            {
                builder.OpenElement(9, "option");
                builder.AddAttribute(10, "value", sorte.Cle);
                builder.AddContent(11, sorte.Icone);
                builder.AddContent(12, " ");
                builder.AddContent(13, sorte.Nom);
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.CloseElement();
        }

        builder.OpenElement(14, "label");
        builder.AddAttribute(15, "class", Champ("texte"));
        builder.OpenElement(16, "span");
        builder.AddContent(17, T.X("Ton message"));
        builder.CloseElement();
        builder.OpenElement(18, "textarea");
        builder.AddAttribute(19, "rows", "5");
        // The 2000-character limit is enforced only by the browser field; Envoyer sends _texte as
        // it stands.
        builder.AddAttribute(20, "maxlength", "2000");
        builder.AddAttribute(21, "value", BindConverter.FormatValue(_texte));
        builder.AddAttribute(22, "onchange", EventCallback.Factory.CreateBinder(this, v => _texte = v, _texte));
        builder.SetUpdatesAttributeName("value");
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(23, "label");
        builder.AddAttribute(24, "class", "champ");
        builder.AddAttribute(25, "style", "margin-top: 12px");
        builder.OpenElement(26, "span");
        builder.AddContent(27, T.X("Captures d'écran (6 au plus, 8 Mo chacune)"));
        builder.CloseElement();
        builder.OpenComponent<InputFile>(28);
        // Choisir runs on every change of the file input and rebuilds _images from that pick.
        builder.AddComponentParameter(29, "OnChange", EventCallback.Factory.Create<InputFileChangeEventArgs>(this, Choisir));
        builder.AddComponentParameter(30, "multiple", true);
        builder.AddComponentParameter(31, "accept", "image/png,image/jpeg,image/gif,image/webp");
        builder.CloseComponent();
        // The names listed here come from _images, so files skipped as too large or beyond six do
        // not appear.
        if (_images.Count > 0)
        {
            builder.OpenElement(32, "small");
            builder.AddContent(33, _images.Count);
            builder.AddContent(34, " image(s) : ");
            builder.AddContent(35, string.Join(", ", _images.Select(i => i.Nom)));
            builder.CloseElement();
        }
        builder.CloseElement();

        // The window repeats the error banner because the page-level banner may be hidden behind
        // the open window; file-size warnings from Choisir show here.
        builder.OpenComponent<Bandeau>(36);
        builder.AddComponentParameter(37, "Erreur", Erreur);
        builder.CloseComponent();

        builder.OpenElement(38, "div");
        builder.AddAttribute(39, "class", "ligne-actions");
        builder.AddAttribute(40, "style", "margin-top: 14px");
        builder.OpenElement(41, "button");
        builder.AddAttribute(42, "class", "bouton");
        builder.AddAttribute(43, "type", "button");
        // The send button is disabled while Occupe is set, which keeps a second click from sending
        // the message twice.
        builder.AddAttribute(44, "disabled", Occupe);
        builder.AddAttribute(45, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Envoyer));
        builder.OpenRegion(46);
        Cire(builder, "lettre");
        builder.CloseRegion();
        builder.AddContent(47, T.X("Envoyer"));
        builder.CloseElement();
        builder.OpenElement(48, "button");
        builder.AddAttribute(49, "class", "bouton-plume");
        builder.AddAttribute(50, "type", "button");
        builder.AddAttribute(51, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => _retour = false));
        builder.AddContent(52, T.X("Annuler"));
        builder.CloseElement();
        builder.CloseElement();
    }

    private void FenetreAide(RenderTreeBuilder builder)
    {
        // With a session, the window shows the code, the administrator status and the end time,
        // then returns early. Without one, it shows the consent text and the start button.
        if (Assistance.Session is { } session)
        {
            builder.OpenElement(0, "p");
            builder.AddContent(1, T.X("Donne ce code à l'administrateur qui t'aide (sur Discord, par exemple) :"));
            builder.CloseElement();

            builder.OpenElement(2, "p");
            builder.AddAttribute(3, "class", "code-aide");
            builder.AddAttribute(4, "aria-label", T.X("Code d'aide"));
            // The code is displayed through AssistanceEnCours.Espace, while the demonstration link
            // below uses session.Code unchanged.
            builder.AddContent(5, AssistanceEnCours.Espace(session.Code));
            builder.CloseElement();

            builder.OpenElement(6, "p");
            builder.AddAttribute(7, "class", "sous-texte");
            builder.AddContent(8, Assistance.AdminPresent
                ? T.F("{0} voit ton application.", Assistance.Administrateur)
                : T.X("En attente de l'administrateur…"));
            builder.AddContent(9, " ");
            // The expiry is converted to local time and shown as hours and minutes only.
            builder.AddContent(10, T.F("L'assistance s'arrête d'elle-même à {0}.", session.ExpireLe.ToLocalTime().ToString("HH:mm")));
            builder.CloseElement();

            builder.OpenElement(11, "div");
            builder.AddAttribute(12, "class", "ligne-actions");
            builder.OpenElement(13, "button");
            builder.AddAttribute(14, "class", "bouton");
            builder.AddAttribute(15, "type", "button");
            builder.AddAttribute(16, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Arreter));
            builder.OpenRegion(17);
            Cire(builder, "porte");
            builder.CloseRegion();
            builder.AddContent(18, T.X("Arrêter l'assistance"));
            builder.CloseElement();
            // The demonstration link appears only when DomaineSimule reports "assistance".
            // Clicking it closes this window before navigating to the admin page with the code.
            if (Api.DomaineSimule("assistance"))
            {
                builder.OpenElement(19, "a");
                builder.AddAttribute(20, "class", "bouton-plume");
                builder.AddAttribute(21, "href", "admin/aide?code=" + session.Code);
                builder.AddAttribute(22, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => _aide = false));
                builder.AddContent(23, T.X("Jouer l'administrateur (démonstration)"));
                builder.CloseElement();
            }
            builder.CloseElement();
            return;
        }

        builder.OpenElement(24, "p");
        builder.AddContent(25, T.X("Un administrateur pourra"));
        builder.AddContent(26, " ");
        builder.OpenElement(27, "strong");
        builder.AddContent(28, T.X("voir la fenêtre de cette application"));
        builder.CloseElement();
        builder.AddContent(29, " ");
        builder.AddContent(30, T.X("pour t'aider, et te montrer où cliquer avec une flèche."));
        builder.CloseElement();

        builder.OpenElement(31, "ul");
        builder.AddAttribute(32, "class", "liste-puces");

        builder.OpenElement(33, "li");
        builder.AddContent(34, T.X("Il ne voit"));
        builder.AddContent(35, " ");
        builder.OpenElement(36, "strong");
        builder.AddContent(37, T.X("que cette application"));
        builder.CloseElement();
        builder.AddContent(38, T.X(", jamais le reste de ton écran Windows."));
        builder.CloseElement();

        builder.OpenElement(39, "li");
        builder.AddContent(40, T.X("Il ne peut"));
        builder.AddContent(41, " ");
        builder.OpenElement(42, "strong");
        builder.AddContent(43, T.X("jamais cliquer à ta place"));
        builder.CloseElement();
        builder.AddContent(44, " ");
        builder.AddContent(45, T.X(": seulement te montrer l'endroit."));
        builder.CloseElement();

        builder.OpenElement(46, "li");
        builder.AddContent(47, T.X("Tes mots de passe sont floutés, et le site (compte, factures, paiements) n'est pas transmis."));
        builder.CloseElement();

        builder.OpenElement(48, "li");
        builder.AddContent(49, T.X("Un bandeau rouge reste affiché tout le temps, avec un bouton"));
        builder.AddContent(50, " ");
        builder.OpenElement(51, "strong");
        builder.AddContent(52, T.X("Arrêter"));
        builder.CloseElement();
        builder.AddContent(53, ".");
        builder.CloseElement();

        builder.OpenElement(54, "li");
        builder.AddContent(55, T.X("Fin automatique après 30 minutes. Rien n'est enregistré."));
        builder.CloseElement();

        builder.CloseElement();

        // The end of the previous session, when known, is shown under the consent list.
        if (Assistance.DerniereFin is { } derniere)
        {
            builder.OpenElement(56, "p");
            builder.AddAttribute(57, "class", "sous-texte");
            builder.AddContent(58, T.F("Dernière session : {0}", derniere));
            builder.CloseElement();
        }

        builder.OpenComponent<Bandeau>(59);
        builder.AddComponentParameter(60, "Erreur", Erreur);
        builder.CloseComponent();

        builder.OpenElement(61, "div");
        builder.AddAttribute(62, "class", "ligne-actions");
        builder.OpenElement(63, "button");
        builder.AddAttribute(64, "class", "bouton");
        builder.AddAttribute(65, "type", "button");
        builder.AddAttribute(66, "disabled", Occupe);
        // Starting is disabled while Occupe is set. Once DemarrerAsync succeeds, Session is set
        // and the next render takes the branch that shows the code.
        builder.AddAttribute(67, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Demarrer));
        builder.OpenRegion(68);
        Cire(builder, "oeil");
        builder.CloseRegion();
        builder.AddContent(69, T.X("J'accepte, obtenir un code"));
        builder.CloseElement();
        builder.OpenElement(70, "button");
        builder.AddAttribute(71, "class", "bouton-plume");
        builder.AddAttribute(72, "type", "button");
        builder.AddAttribute(73, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => _aide = false));
        builder.AddContent(74, T.X("Annuler"));
        builder.CloseElement();
        builder.CloseElement();
    }

    /// <summary>
    /// Draws a wax-seal style icon of fixed size 24 with its own sequence numbers starting at 0.
    /// That is why every caller wraps it in OpenRegion and CloseRegion.
    /// </summary>
    private static void Cire(RenderTreeBuilder builder, string nom)
    {
        builder.OpenElement(0, "span");
        builder.AddAttribute(1, "class", "cire");
        builder.OpenComponent<Icone>(2);
        builder.AddComponentParameter(3, "Nom", nom);
        builder.AddComponentParameter(4, "Taille", 24);
        builder.CloseComponent();
        builder.CloseElement();
    }
}
