/*
 * Builds a fixed "coming soon" screen directly on the render tree. An outer div holds one section
 * with a decorative hourglass icon, a small heading label, the required Titre as the main heading,
 * an explanatory paragraph and a closing line that links to Site. The component keeps no state and
 * handles no events, so only Titre and Site change what each render produces.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using garnevan.sydario.com.Components.Ornements;
using garnevan.sydario.com.Services;

namespace garnevan.sydario.com.Components.Grimoire;

public class Bientot : ComponentBase
{
    /// <summary>
    /// Added as a bare, valueless attribute on every element below so that styles scoped with this
    /// marker match them. An element left without it would not get those styles.
    /// </summary>
    private const string Portee = "b-rszu3ktbnu";

    [Parameter, EditorRequired] public string Titre { get; set; } = "";
    [Parameter] public string Site { get; set; } = "https://garnevan.sydario.com/";

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "ecran");
        builder.AddAttribute(2, Portee);

        builder.OpenElement(3, "section");
        builder.AddAttribute(4, "class", "cadre bientot");
        builder.AddAttribute(5, Portee);

        builder.OpenElement(6, "span");
        builder.AddAttribute(7, "class", "cire");
        // The icon is only decoration, so screen readers skip the whole span.
        builder.AddAttribute(8, "aria-hidden", "true");
        builder.AddAttribute(9, Portee);
        builder.OpenComponent<Icone>(10);
        builder.AddComponentParameter(11, "Nom", "sablier");
        builder.AddComponentParameter(12, "Taille", 30);
        builder.CloseComponent();
        builder.CloseElement();
        builder.AddMarkupContent(13, "\n        ");

        builder.OpenElement(14, "p");
        builder.AddAttribute(15, "class", "rubrique");
        builder.AddAttribute(16, Portee);
        builder.AddContent(17, T.X("Bientôt dans l'application"));
        builder.CloseElement();
        builder.AddMarkupContent(18, "\n        ");

        builder.OpenElement(19, "h2");
        builder.AddAttribute(20, "class", "titre");
        builder.AddAttribute(21, Portee);
        // Titre is added as content rather than markup, so it is rendered as plain text even if it
        // contains tags.
        builder.AddContent(22, Titre);
        builder.CloseElement();
        builder.AddMarkupContent(23, "\n        ");

        builder.OpenElement(24, "p");
        builder.AddAttribute(25, Portee);
        builder.AddContent(26, T.X("Cette partie de l'application attend encore le serveur. Elle s'ouvrira d'elle-même dès qu'il sera prêt : rien à faire de ton côté."));
        builder.CloseElement();
        builder.AddMarkupContent(27, "\n        ");

        builder.OpenElement(28, "p");
        builder.AddAttribute(29, "class", "sous-texte");
        builder.AddAttribute(30, Portee);
        builder.AddContent(31, T.X("En attendant, le site garde tout :"));
        builder.AddContent(32, " ");
        builder.OpenElement(33, "a");
        // The link points at whatever Site holds, so callers can send users to another page than
        // the default.
        builder.AddAttribute(34, "href", Site);
        builder.AddAttribute(35, Portee);
        builder.AddContent(36, T.X("ouvrir cette page sur le site"));
        builder.CloseElement();
        builder.AddContent(37, ".");
        builder.CloseElement();

        builder.CloseElement();
        builder.CloseElement();
    }
}
