using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace garnevan.sydario.com.Components.Ornements;

/// <summary>
/// La fiole de potion de l'onglet Grimoire : un verre d'alchimiste et son liquide vert.
///
/// Le liquide ondule dans le verre et des bulles y montent ; une fumée verte est
/// annoncée par data-fumee. Le composant ne fait que rendre : les classes liquide,
/// bulle, verre et col sont animées et habillées côté CSS.
/// </summary>
public class Fiole : ComponentBase
{
    /// <summary>
    /// Width in pixels. The height follows the 48 by 64 viewBox with integer division: 34 gives 34
    /// * 4 / 3 = 45.
    /// </summary>
    [Parameter] public int Taille { get; set; } = 34;

    // Un identifiant propre à l'instance, pour que plusieurs fioles puissent coexister
    // sur la même page sans que leurs masques d'écrêtage se confondent.
    private readonly string _id = "fiole-" + Guid.NewGuid().ToString("N")[..8];

    // Le contour du verre, ouvert au col ; fermé, il sert de masque au liquide.
    private const string Contour =
        "M20 6 V22 C9 26 5 34 5 43 C5 53 13 59 24 59 C35 59 43 53 43 43 C43 34 39 26 28 22 V6";

    /// <summary>
    /// The wave path runs from x -12 to 60, wider than the 48-wide box. The clip path hides
    /// whatever falls outside the glass.
    /// </summary>
    private const string Liquide =
        "<path class=\"liquide\" d=\"M-12 38 Q0 34 12 38 T36 38 T60 38 V64 H-12 Z\"></path>" +
        "<circle class=\"bulle\" cx=\"17\" cy=\"54\" r=\"2.4\"></circle>" +
        "<circle class=\"bulle b2\" cx=\"26\" cy=\"56\" r=\"1.8\"></circle>" +
        "<circle class=\"bulle b3\" cx=\"31\" cy=\"53\" r=\"2.8\"></circle>" +
        "<circle class=\"bulle b4\" cx=\"22\" cy=\"50\" r=\"1.5\"></circle>";

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "svg");
        builder.AddAttribute(1, "class", "fiole");
        builder.AddAttribute(2, "data-fumee", "vert");
        builder.AddAttribute(3, "viewBox", "0 0 48 64");
        builder.AddAttribute(4, "width", Taille);
        builder.AddAttribute(5, "height", Taille * 4 / 3);
        builder.AddAttribute(6, "aria-hidden", "true");

        builder.OpenElement(7, "defs");
        builder.OpenElement(8, "clipPath");
        builder.AddAttribute(9, "id", _id);
        // Contour plus " Z" closes the outline for the clip. The glass stroke at the end uses it
        // unclosed, so the neck stays open.
        builder.AddMarkupContent(10, "<path d=\"" + Contour + " Z\"></path>");
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(11, "g");
        // Must name the same id set on the clipPath above. Each instance therefore clips only with
        // its own mask.
        builder.AddAttribute(12, "clip-path", "url(#" + _id + ")");
        builder.AddMarkupContent(13, Liquide);
        builder.CloseElement();

        builder.AddMarkupContent(14,
            "<path class=\"verre\" d=\"" + Contour + "\"></path>" +
            "<path class=\"col\" d=\"M17 6 H31\"></path>");
        builder.CloseElement();
    }
}
