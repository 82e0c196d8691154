/*
 * Renders an owner-only admin page with two parts: a to-do list that the owner can tick, add to
 * and remove from, and a fixed set of build and release instructions. The render tree is built by
 * hand. The helpers Ouvrir, Titre and Point each use a fixed run of sequence numbers, so callers
 * step their own numbers past them. The list is read from ListeAFaire in ChargerAsync only when
 * EstProprietaire passes. Each handler changes _liste in memory and then writes the whole list
 * back through ListeAFaire.Ecrire.
 */
using garnevan.sydario.com.Components.Grimoire;
using garnevan.sydario.com.Services;
using garnevan.sydario.com.Services.Api;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace garnevan.sydario.com.Components.Pages;

/// <summary>
/// La liste de ce qui reste à faire et la marche à suivre pour compiler, essayer et
/// publier l'application. La page n'est ouverte qu'au compte propriétaire.
/// </summary>
[Route("/admin/compilation")]
public class AdminCompilation : PageGrimoire
{
    /// <summary>
    /// Le seul compte à qui la page est ouverte.
    /// </summary>
    public const string CourrielProprietaire = "donotreply@sydario.com";

    /// <summary>
    /// Added as a valueless attribute to every element that this class opens, and written inline in
    /// the literal markup strings, so that the page's scoped style rules match those elements.
    /// </summary>
    private const string Portee = "b-rw7q15mam4";

    /// <summary>
    /// Stays empty for anyone but the owner, because ChargerAsync fills it only after
    /// EstProprietaire passes.
    /// </summary>
    private List<ListeAFaire.Element> _liste = [];
    /// <summary>
    /// Text of the add field, updated on each keystroke; it also decides whether the submit button
    /// is disabled.
    /// </summary>
    private string _nouveau = "";

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<PageTitle>(0);
        builder.AddAttribute(1, "ChildContent", (RenderFragment)(titre => titre.AddContent(2, T.X("Compilation"))));
        builder.CloseComponent();
        builder.AddMarkupContent(3, "\n\n\n");

        Ouvrir(builder, 4, "div", "ecran");
        builder.OpenComponent<EnTete>(7);
        builder.AddComponentParameter(8, "Rubrique", "Officina");
        builder.AddComponentParameter(9, "Titre", T.X("Compilation"));
        builder.AddComponentParameter(10, "SousTitre", T.X("Compiler, essayer, publier, et donner le code à vérifier."));
        builder.CloseComponent();

        // Non-owners get only a notice inside a frame, and neither the list nor the instructions
        // are rendered. The CloseElement after this branch closes the outer div for both cases.
        if (!EstProprietaire(Moi))
        {
            Ouvrir(builder, 11, "section", "cadre");
            Ouvrir(builder, 14, "p", "vide-grand");
            builder.AddContent(17, T.X("Réservé au compte propriétaire."));
            builder.CloseElement();
            builder.CloseElement();
        }
        else
        {
            ConstruireListe(builder);
            ConstruireMarcheASuivre(builder);
        }

        builder.CloseElement();
    }

    private void ConstruireListe(RenderTreeBuilder builder)
    {
        Ouvrir(builder, 18, "section", "cadre a-faire");

        Ouvrir(builder, 21, "h2", "titre");
        builder.AddContent(24, T.X("Ce qui reste à faire"));
        builder.AddContent(25, " ");
        Ouvrir(builder, 26, "small");
        // Shows remaining entries over the total; for example, three entries with one ticked
        // render as 2 / 3.
        builder.AddContent(28, _liste.Count(e => !e.Fait));
        builder.AddContent(29, " / ");
        builder.AddContent(30, _liste.Count);
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(31, "\n            ");

        Ouvrir(builder, 32, "ul");
        foreach (var e in _liste)
        {
            // A ticked entry gets class fait. An unticked one gets an empty string, which is not
            // null, so Ouvrir still adds a class attribute and uses three sequence numbers.
            Ouvrir(builder, 34, "li", e.Fait ? "fait" : "");
            Ouvrir(builder, 37, "label");

            builder.OpenElement(39, "input");
            builder.AddAttribute(40, "type", "checkbox");
            builder.AddAttribute(41, "checked", e.Fait);
            // The lambda captures this iteration's element e, so each checkbox toggles its own
            // entry.
            builder.AddAttribute(42, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, () => Cocher(e)));
            builder.AddAttribute(43, Portee);
            builder.CloseElement();

            builder.AddContent(44, " ");
            Ouvrir(builder, 45, "span");
            builder.AddContent(47, e.Texte);
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(48, "\n                        ");

            builder.OpenElement(49, "button");
            builder.AddAttribute(50, "class", "lien-plume");
            builder.AddAttribute(51, "type", "button");
            builder.AddAttribute(52, "title", T.X("Retirer"));
            builder.AddAttribute(53, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Retirer(e)));
            builder.AddAttribute(54, Portee);
            builder.AddMarkupContent(55, "✕");
            builder.CloseElement();

            builder.CloseElement();
        }
        builder.CloseElement();
        builder.AddMarkupContent(56, "\n            ");

        builder.OpenElement(57, "form");
        builder.AddAttribute(58, "class", "ajout");
        builder.AddAttribute(59, "onsubmit", EventCallback.Factory.Create<EventArgs>(this, Ajouter));
        // Blocks the browser's default form submission, so submitting only runs Ajouter.
        builder.AddEventPreventDefaultAttribute(60, "onsubmit", true);
        builder.AddAttribute(61, Portee);

        builder.OpenElement(62, "input");
        builder.AddAttribute(63, "maxlength", "300");
        builder.AddAttribute(64, "placeholder", T.X("Une chose à faire…"));
        builder.AddAttribute(65, "aria-label", T.X("Une chose à faire…"));
        builder.AddAttribute(66, "value", BindConverter.FormatValue(_nouveau));
        // Sets _nouveau on every input event. SetUpdatesAttributeName marks value as the attribute
        // this event updates, which keeps the rendered value in step with the typed text.
        builder.AddAttribute(67, "oninput", EventCallback.Factory.CreateBinder(this, valeur => _nouveau = valeur, _nouveau));
        builder.SetUpdatesAttributeName("value");
        builder.AddAttribute(68, Portee);
        builder.CloseElement();
        builder.AddMarkupContent(69, "\n                ");

        builder.OpenElement(70, "button");
        builder.AddAttribute(71, "class", "bouton");
        builder.AddAttribute(72, "type", "submit");
        // Disabled while the field is empty or only whitespace; this is re-evaluated on the render
        // after each input.
        builder.AddAttribute(73, "disabled", string.IsNullOrWhiteSpace(_nouveau));
        builder.AddAttribute(74, Portee);
        builder.AddContent(75, T.X("Ajouter"));
        builder.CloseElement();

        builder.CloseElement();
        builder.CloseElement();
    }

    /// <summary>
    /// Static because it reads no instance state, only fixed text: most items go through T.X, while
    /// the command lines are written as literal markup.
    /// </summary>
    private static void ConstruireMarcheASuivre(RenderTreeBuilder builder)
    {
        Ouvrir(builder, 76, "section", "cadre doc-compilation");

        Titre(builder, 79, "Essayer sur ce PC");
        builder.AddMarkupContent(83, "\n            ");
        Ouvrir(builder, 84, "ol");
        Point(builder, 86, "Ouvrir PowerShell 7 dans le dossier du projet.");
        builder.AddMarkupContent(89, "\n                ");
        Ouvrir(builder, 90, "li");
        // Literal markup, not passed through T.X, so the scope attribute is written out by hand
        // inside the code tag.
        builder.AddMarkupContent(92, "<code b-rw7q15mam4>.\\outils\\lancer-3.ps1 -Compiler</code> — ");
        builder.AddContent(93, T.X("trois copies Debug : admin, joueur1, joueur2."));
        builder.CloseElement();
        builder.AddMarkupContent(94, "\n                ");
        Point(builder, 95, "Une copie Debug n'est jamais bloquée et ne se met jamais à jour toute seule.");
        builder.CloseElement();
        builder.AddMarkupContent(98, "\n\n            ");

        Titre(builder, 99, "Publier une nouvelle version");
        builder.AddMarkupContent(103, "\n            ");
        Ouvrir(builder, 104, "ol");
        Point(builder, 106, "Changer le numéro technique dans le .csproj (ApplicationDisplayVersion et ApplicationVersion +1, aux trois endroits) : il monte toujours, sinon les copies installées ne se mettent plus à jour.");
        builder.AddMarkupContent(109, "\n                ");
        Point(builder, 110, "Mettre le même numéro dans Nouveautes.json, avec le nom affiché (« Alpha 0.002 »…) et les nouveautés : la fenêtre « Nouveautés » et le texte de la version sur GitHub.");
        builder.AddMarkupContent(113, "\n                ");
        builder.AddMarkupContent(114, "<li b-rw7q15mam4><code b-rw7q15mam4>.\\outils\\publier-test.ps1 -Notes \"ce qui change\"</code></li>\n                ");
        Point(builder, 115, "Recopier l'empreinte affichée (EmpreinteApplication) et 2-3 lignes « Nouveau » à la fin de docs\\boite\\pour-claude-serveur.md.");
        builder.AddMarkupContent(118, "\n                ");
        Point(builder, 119, "Le serveur récupère publication\\velopack\\ lui-même, enregistre l'empreinte et met la version sur le flux. Les copies installées se mettent à jour seules.");
        builder.AddMarkupContent(122, "\n                ");
        Point(builder, 123, "Installateur à donner à un testeur : publication\\velopack\\Aldanix-win-Setup.exe.");
        builder.CloseElement();
        builder.AddMarkupContent(126, "\n\n            ");

        Titre(builder, 127, "Copie publique du code (GitHub)");
        builder.AddMarkupContent(131, "\n            ");
        Ouvrir(builder, 132, "ol");
        Point(builder, 134, "Le serveur s'en occupe à chaque version : il recopie le code (jamais docs, bin, obj, publication, CLAUDE.md), vérifie qu'aucune clé ne part, pousse sur GitHub avec l'étiquette et crée la version avec l'installateur et les empreintes.");
        builder.AddMarkupContent(137, "\n                ");
        Point(builder, 138, "Garder à jour dans le projet : README.md (la liste des fonctions), TIERS.md (paquets et polices), .gitignore et .github\\workflows\\compiler.yml.");
        builder.CloseElement();
        builder.AddMarkupContent(141, "\n\n            ");

        Titre(builder, 142, "Ce que le serveur protège");
        builder.AddMarkupContent(146, "\n            ");
        Ouvrir(builder, 147, "ul");
        Point(builder, 149, "Aucune clé (Riot, Discord, Stripe) n'est dans l'application : une copie modifiée ne peut pas en voler.");
        builder.AddMarkupContent(152, "\n                ");
        Point(builder, 153, "Le serveur revérifie chaque droit ; une copie modifiée a une autre empreinte et n'est pas « officielle ».");
        builder.AddMarkupContent(156, "\n                ");
        Point(builder, 157, "Ne jamais publier docs\\bio (le code du serveur) ni un fichier .env.");
        builder.CloseElement();

        builder.CloseElement();
    }

    /// <summary>
    /// Ouvre une balise avec sa classe éventuelle et l'attribut de portée des styles.
    /// </summary>
    private static void Ouvrir(RenderTreeBuilder builder, int sequence, string balise, string? classe = null)
    {
        // With a class it uses sequence, sequence+1 and sequence+2; without one it uses only
        // sequence and sequence+1. For example, Ouvrir(builder, 4, "div", "ecran") takes 4 to 6,
        // which is why the next component starts at 7.
        builder.OpenElement(sequence, balise);
        if (classe != null)
        {
            builder.AddAttribute(sequence + 1, "class", classe);
            builder.AddAttribute(sequence + 2, Portee);
        }
        else
        {
            builder.AddAttribute(sequence + 1, Portee);
        }
    }

    /// <summary>
    /// Takes four sequence numbers, three for Ouvrir with a class and one for the text, so Titre at
    /// 79 is followed by 83.
    /// </summary>
    private static void Titre(RenderTreeBuilder builder, int sequence, string texte)
    {
        Ouvrir(builder, sequence, "h2", "titre");
        builder.AddContent(sequence + 3, T.X(texte));
        builder.CloseElement();
    }

    /// <summary>
    /// Takes three sequence numbers, because Ouvrir without a class uses two, so Point at 86 is
    /// followed by 89.
    /// </summary>
    private static void Point(RenderTreeBuilder builder, int sequence, string texte)
    {
        Ouvrir(builder, sequence, "li");
        builder.AddContent(sequence + 2, T.X(texte));
        builder.CloseElement();
    }

    protected override Task ChargerAsync()
    {
        // The list is read only for the owner; for anyone else _liste stays empty. The read is
        // synchronous, so an already completed task is returned.
        if (EstProprietaire(Moi))
            _liste = ListeAFaire.Lire();
        return Task.CompletedTask;
    }

    private void Ajouter()
    {
        // Blank or whitespace-only text adds nothing and leaves the field unchanged. Otherwise the
        // text is stored trimmed, unticked and stamped with the local time.
        if (string.IsNullOrWhiteSpace(_nouveau)) return;
        _liste.Add(new ListeAFaire.Element(_nouveau.Trim(), false, DateTimeOffset.Now));
        ListeAFaire.Ecrire(_liste);
        // Cleared after the write, so the next render empties the input through its value
        // attribute.
        _nouveau = "";
    }

    private void Cocher(ListeAFaire.Element e)
    {
        // The entry is found by equality and replaced by a copy with Fait flipped, so it keeps its
        // place in the list; then the whole list is written back.
        _liste[_liste.IndexOf(e)] = e with { Fait = !e.Fait };
        ListeAFaire.Ecrire(_liste);
    }

    private void Retirer(ListeAFaire.Element e)
    {
        // Removes the first entry equal to e, then writes the whole list back.
        _liste.Remove(e);
        ListeAFaire.Ecrire(_liste);
    }

    /// <summary>
    /// Le grade « complet » du compte propriétaire, et lui seul.
    /// </summary>
    public static bool EstProprietaire(Moi moi)
    {
        // If moi is null, moi?.Admin is null and fails the first test, so the && stops before
        // moi.Courriel is read. Admin must equal complet exactly, case-sensitively, while the
        // address is compared ignoring case.
        return moi?.Admin == "complet"
            && string.Equals(moi.Courriel, CourrielProprietaire, StringComparison.OrdinalIgnoreCase);
    }
}
