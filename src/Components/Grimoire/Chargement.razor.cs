/*
 * Renders a loading placeholder shaped like the content it stands in for. It draws a status region
 * marked busy and hidden text for screen readers. When Plein is set, it adds a title bar and an
 * intro bar. It then draws a grid of Cadres empty frames, each with a heading bar, a title bar and
 * four rows made of a dot and a bar. Bar widths come from a fixed formula, so every render with
 * the same parameters looks the same.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using garnevan.sydario.com.Services;

namespace garnevan.sydario.com.Components.Grimoire;

/// <summary>
/// Chargement à la forme du contenu : des cadres vides en attendant les données.
/// </summary>
public class Chargement : ComponentBase
{
    private const string Portee = "b-8ooy4pz92t";

    /// <summary>Annoncé aux lecteurs d'écran.</summary>
    [Parameter] public string Texte { get; set; }
    /// <summary>Un grand titre et un texte d'intro avant les cadres.</summary>
    [Parameter] public bool Plein { get; set; }
    /// <summary>
    /// Number of frames drawn; zero or a negative value leaves the grid empty.
    /// </summary>
    [Parameter] public int Cadres { get; set; } = 2;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "squelette");
        builder.AddAttribute(2, "role", "status");
        builder.AddAttribute(3, "aria-busy", "true");
        builder.AddAttribute(4, Portee);

        builder.OpenElement(5, "span");
        builder.AddAttribute(6, "class", "visuellement-cache");
        builder.AddAttribute(7, Portee);
        // Without Texte, screen readers hear the T.X loading label instead.
        builder.AddContent(8, Texte ?? T.X("Chargement…"));
        builder.CloseElement();

        if (Plein)
        {
            builder.AddMarkupContent(9, "<div class=\"squelette-ligne titre\" b-8ooy4pz92t></div>\n        <div class=\"squelette-ligne courte\" b-8ooy4pz92t></div>");
        }

        builder.OpenElement(10, "div");
        builder.AddAttribute(11, "class", "squelette-grille");
        builder.AddAttribute(12, Portee);
        for (var cadre = 0; cadre < Cadres; cadre++)
        {
            // The same sequence numbers are reused on every loop pass because the builder expects
            // one fixed number for each position in the code.
            builder.OpenElement(13, "div");
            builder.AddAttribute(14, "class", "squelette-cadre");
            builder.AddAttribute(15, Portee);
            builder.AddMarkupContent(16, "<div class=\"squelette-ligne rubrique\" b-8ooy4pz92t></div>\n                <div class=\"squelette-ligne titre\" b-8ooy4pz92t></div>");
            for (var rangee = 0; rangee < 4; rangee++)
            {
                // Widths vary between 55 and 89 percent without any randomness. For example, frame
                // 1, row 2 gives (7 + 26) % 35 = 33, so 88%, and frame 0, row 3 gives 39 % 35 = 4,
                // so 59%.
                var largeur = 55 + (cadre * 7 + rangee * 13) % 35;
                builder.OpenElement(17, "div");
                builder.AddAttribute(18, "class", "squelette-rangee");
                builder.AddAttribute(19, Portee);
                builder.AddMarkupContent(20, "<span class=\"squelette-rond\" b-8ooy4pz92t></span>\n                        ");
                builder.OpenElement(21, "span");
                builder.AddAttribute(22, "class", "squelette-ligne");
                builder.AddAttribute(23, "style", "width:" + largeur + "%");
                builder.AddAttribute(24, Portee);
                builder.CloseElement();
                builder.CloseElement();
            }
            builder.CloseElement();
        }
        builder.CloseElement();

        builder.CloseElement();
    }
}
