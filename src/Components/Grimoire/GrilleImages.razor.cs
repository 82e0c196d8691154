/*
 * Shows a searchable grid of image buttons and lets the user pick one or several of them by
 * identifier. The search text lives only in this component and narrows what Visibles yields. The
 * choice itself is the Choisis parameter: each click builds a new set, stores it locally and hands
 * it to the parent through ChoisisChanged. The line above the grid counts and names the choice,
 * and its button clears it through Vider.
 */
using garnevan.sydario.com.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace garnevan.sydario.com.Components.Grimoire
{

public class GrilleImages : ComponentBase
{
    /// <summary>Une image de la grille : son identifiant, son nom et son adresse.</summary>
    public sealed record Element(string Id, string Nom, string Image);

    /// <summary>Les éléments entre lesquels on choisit, chacun avec son image.</summary>
    [Parameter, EditorRequired]
    public IReadOnlyList<Element> Elements { get; set; } = Array.Empty<Element>();

    /// <summary>Les identifiants cochés.</summary>
    [Parameter]
    public HashSet<string> Choisis { get; set; } = new();

    /// <summary>Prévient le parent quand le choix change.</summary>
    [Parameter]
    public EventCallback<HashSet<string>> ChoisisChanged { get; set; }

    /// <summary>Vrai pour n’accepter qu’un seul élément à la fois.</summary>
    [Parameter]
    public bool Unique { get; set; }

    /// <summary>
    /// Kept only here and never reported to the parent.
    /// </summary>
    private string _recherche = "";

    /// <summary>Les éléments affichés, filtrés par la recherche.</summary>
    private IEnumerable<Element> Visibles
    {
        get
        {
            // Surrounding spaces are ignored, so a query of only spaces shows every element;
            // otherwise an element stays when its name contains the query, ignoring case under the
            // current culture, so "dragon" keeps an element named "Dragon rouge".
            var q = _recherche.Trim();
            return q.Length == 0
                ? Elements
                : Elements.Where(e => e.Nom.Contains(q, StringComparison.CurrentCultureIgnoreCase));
        }
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "grille-images");

        builder.OpenElement(2, "input");
        builder.AddAttribute(3, "class", "grille-images-recherche");
        builder.AddAttribute(4, "value", _recherche);
        builder.AddAttribute(5, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, e =>
        {
            // The callback targets this component, so it renders again after each keystroke and
            // the grid is filtered at once; a null value becomes an empty query.
            _recherche = e.Value?.ToString() ?? "";
        }));
        builder.AddAttribute(6, "placeholder", T.X("Chercher…"));
        builder.CloseElement();

        if (Choisis.Count > 0)
        {
            builder.OpenElement(7, "p");
            builder.AddAttribute(8, "class", "sous-texte");
            builder.AddContent(9, T.F("{0} choisi(s) :", Choisis.Count));
            builder.AddContent(10, " ");
            // Names follow the order of Elements, and only identifiers found there are named: with
            // Choisis holding a and z where only a is an element, the count reads 2 but one name
            // is listed.
            builder.AddContent(11, string.Join(", ", Elements.Where(e => Choisis.Contains(e.Id)).Select(e => e.Nom)));
            builder.AddMarkupContent(12, "\n            ");
            builder.OpenElement(13, "button");
            builder.AddAttribute(14, "type", "button");
            builder.AddAttribute(15, "class", "lien-plume");
            builder.AddAttribute(16, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Vider));
            builder.AddContent(17, T.X("Tout enlever"));
            builder.CloseElement();
            builder.CloseElement();
        }

        builder.OpenElement(18, "div");
        builder.AddAttribute(19, "class", "grille-images-liste");
        // Filtering only hides buttons; chosen elements that no longer match the search stay in
        // Choisis.
        foreach (var element in Visibles)
        {
            var choisi = Choisis.Contains(element.Id);
            builder.OpenElement(20, "button");
            builder.AddAttribute(21, "type", "button");
            builder.AddAttribute(22, "class", "grille-image " + (choisi ? "choisi" : ""));
            builder.AddAttribute(23, "title", element.Nom);
            builder.AddAttribute(24, "aria-pressed", choisi);
            // The foreach variable is fresh on each pass, so each button toggles its own
            // identifier.
            builder.AddAttribute(25, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Basculer(element.Id)));
            if (!string.IsNullOrEmpty(element.Image))
            {
                builder.OpenElement(26, "img");
                builder.AddAttribute(27, "src", element.Image);
                builder.AddAttribute(28, "alt");
                builder.AddAttribute(29, "loading", "lazy");
                builder.CloseElement();
            }
            builder.OpenElement(30, "span");
            builder.AddContent(31, element.Nom);
            builder.CloseElement();
            builder.CloseElement();
        }
        builder.CloseElement();

        builder.CloseElement();
    }

    /// <summary>Coche ou décoche un élément.</summary>
    private async Task Basculer(string id)
    {
        // Always builds a new set rather than changing the one received. In single mode, clicking
        // the chosen element empties the choice and any other click replaces it: with a chosen,
        // clicking b gives b alone, and clicking b again gives nothing.
        var nouveau = Unique
            ? Choisis.Contains(id) ? new HashSet<string>() : [id]
            : new HashSet<string>(Choisis);
        // In multiple mode Remove reports whether the identifier was there, and if not it is
        // added: with a and b chosen, a click on c gives a, b and c, while a click on b gives a
        // alone.
        if (!Unique && !nouveau.Remove(id))
        {
            nouveau.Add(id);
        }
        // Stored before notifying, so this grid shows the new choice even if the parent does not
        // pass it back.
        Choisis = nouveau;
        await ChoisisChanged.InvokeAsync(nouveau);
    }

    /// <summary>Décoche tout.</summary>
    private async Task Vider()
    {
        Choisis = new HashSet<string>();
        await ChoisisChanged.InvokeAsync(Choisis);
    }
}
}
