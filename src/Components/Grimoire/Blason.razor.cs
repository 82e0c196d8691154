/*
 * Draws a team's crest. When Logo is non-empty, the real image is shown through Media in a square
 * span of Taille pixels. Otherwise it builds an inline SVG shield whose fill, trim colour and
 * pattern are all derived from Id, so the same team always gets the same generic crest. Tag is
 * written in the middle of the shield.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace garnevan.sydario.com.Components.Grimoire;

/// <summary>
/// Blason d'une équipe. S'il a un logo, on l'affiche ; sinon on dessine un blason générique dont
/// les couleurs sont stables par équipe.
/// </summary>
public class Blason : ComponentBase
{
    /// <summary>
    /// This is the only input to the generic crest's colours and pattern. It is unused when a logo
    /// is shown.
    /// </summary>
    [Parameter] public long Id { get; set; }

    /// <summary>URL du logo réel de l'équipe. Vide → blason générique.</summary>
    [Parameter] public string? Logo { get; set; }

    [Parameter] public string Tag { get; set; } = "";
    /// <summary>
    /// The size is in pixels. It is the side of the logo square, or the SVG width, with the SVG
    /// height scaled from it.
    /// </summary>
    [Parameter] public int Taille { get; set; } = 40;

    /// <summary>
    /// These are eight (fill, trim) colour pairs, selected by Id modulo 8.
    /// </summary>
    private static readonly (string, string)[] Teintes =
    {
        ("#8b1a12", "#d6b468"), ("#2f5f28", "#ead9b5"), ("#2b4a8a", "#d6b468"), ("#5e4029", "#8b1a12"),
        ("#6a3fb5", "#ead9b5"), ("#1f4419", "#8b1a12"), ("#7d5f1e", "#2e1c10"), ("#3a2213", "#d6b468"),
    };

    private (string Fond, string Liseré, bool Parti) Couleurs
    {
        // For example, Id 11 gives 11 % 8 = 3, so fill "#5e4029" and trim "#8b1a12", and since 11
        // is odd the crest gets the vertical band. Id -10 gives Abs 10 % 8 = 2 and is even, so it
        // gets the diagonal. Because 8 is even, the index and Id share parity, which means
        // even-index pairs always get the diagonal and odd-index pairs always get the band.
        get { var c = Teintes[(int)(Math.Abs(Id) % Teintes.Length)]; return (c.Item1, c.Item2, Id % 2 == 0); }
    }

    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        if (!string.IsNullOrEmpty(Logo))
        {
            // Vrai logo : on remplace le blason décoratif générique.
            __builder.OpenElement(0, "span");
            __builder.AddAttribute(1, "class", "blason blason-media");
            __builder.AddAttribute(2, "style", "width: " + Taille + "px; height: " + Taille + "px");
            __builder.OpenComponent<Media>(3);
            __builder.AddComponentParameter(4, "Url", Logo);
            __builder.CloseComponent();
            __builder.CloseElement();
            // Returning here means the logo and the SVG are never drawn together.
            return;
        }
        var (fond, lisere, parti) = Couleurs;

        // Écu héraldique : forme en bouclier, bordure dorée, couleurs de l'équipe.
        __builder.OpenElement(5, "svg");
        __builder.AddAttribute(6, "class", "blason");
        __builder.AddAttribute(7, "viewBox", "0 0 40 46");
        __builder.AddAttribute(8, "width", Taille);
        // The height keeps the 40:46 viewBox ratio using integer division. Taille 40 gives 46, and
        // Taille 24 gives 1104 / 40 = 27.
        __builder.AddAttribute(9, "height", Taille * 46 / 40);
        __builder.AddAttribute(10, "aria-hidden", "true");
        __builder.OpenElement(11, "path");
        __builder.AddAttribute(12, "d", "M3 3 H37 V20 C37 32 29 40 20 43 C11 40 3 32 3 20 Z");
        __builder.AddAttribute(13, "fill", fond);
        __builder.AddAttribute(14, "stroke", "#2e1c10");
        __builder.AddAttribute(15, "stroke-width", "1.6");
        __builder.CloseElement();
        // The inner gold outline is the same shield path scaled to 84% about the point (20, 23).
        // It is emitted as fixed markup because nothing in it depends on the parameters.
        __builder.AddMarkupContent(16, "\n        <path d=\"M3 3 H37 V20 C37 32 29 40 20 43 C11 40 3 32 3 20 Z\" fill=\"none\" stroke=\"#d6b468\" stroke-width=\"0.8\" transform=\"translate(20 23) scale(.84) translate(-20 -23)\"></path>");

        // The two branches use different sequence numbers (17–20 and 21–25), so switching Id
        // between parities replaces the element rather than patching it.
        if (parti)
        {
            // Écartelé : une diagonale claire divise le blason.
            __builder.OpenElement(17, "path");
            __builder.AddAttribute(18, "d", "M3 13 L37 25 V31 L3 19 Z");
            __builder.AddAttribute(19, "fill", lisere);
            __builder.AddAttribute(20, "opacity", ".85");
            __builder.CloseElement();
        }
        else
        {
            // Bande verticale centrale.
            __builder.OpenElement(21, "path");
            __builder.AddAttribute(22, "d", "M20 3 V43");
            __builder.AddAttribute(23, "stroke", lisere);
            __builder.AddAttribute(24, "stroke-width", "7");
            __builder.AddAttribute(25, "opacity", ".7");
            __builder.CloseElement();
        }
        // Sigle de l'équipe.
        __builder.OpenElement(26, "text");
        __builder.AddAttribute(27, "x", "20");
        __builder.AddAttribute(28, "y", "27");
        __builder.AddAttribute(29, "text-anchor", "middle");
        __builder.AddAttribute(30, "font-family", "Cinzel Decorative, serif");
        __builder.AddAttribute(31, "font-weight", "700");
        // Tags longer than three characters drop from font size 11 to 8.5 to fit inside the
        // 40-unit-wide shield. The default empty Tag leaves the text element blank.
        __builder.AddAttribute(32, "font-size", Tag.Length > 3 ? 8.5 : 11);
        __builder.AddAttribute(33, "fill", "#f6e7c4");
        __builder.AddAttribute(34, "stroke", "#2e1c10");
        __builder.AddAttribute(35, "stroke-width", ".4");
        __builder.AddContent(36, Tag);
        __builder.CloseElement();
        __builder.CloseElement();
    }
}
