/*
 * Draws a fixed decorative rule as one svg on a 600 by 40 grid: mirrored scroll paths, a diamond
 * centred at x 300 and end dots at x 24 and 576. The grouped paths and dots use currentColor,
 * while the two classed fleuron shapes carry no paint attributes of their own.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace garnevan.sydario.com.Components.Ornements;

/// <summary>
/// Arabesques de l'encadrement — filet à volutes autour d'un fleuron central.
/// </summary>
public class Rinceau : ComponentBase
{
    /// <summary>
    /// Appended after "rinceau "; null adds nothing and leaves "rinceau " with a trailing space,
    /// while "haut" gives "rinceau haut".
    /// </summary>
    [Parameter] public string? Classe { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "svg");
        builder.AddAttribute(1, "class", "rinceau " + Classe);
        // Paths pair off about x 300: the line ending at 254 mirrors the one starting at 346, each
        // 46 units from the centre.
        builder.AddAttribute(2, "viewBox", "0 0 600 40");
        builder.AddAttribute(3, "aria-hidden", "true");
        builder.AddMarkupContent(4, "<g fill=\"none\" stroke=\"currentColor\" stroke-width=\"1.4\" stroke-linecap=\"round\"><path d=\"M24 20 H254\"></path>\n        <path d=\"M346 20 H576\"></path>\n        <path d=\"M254 20 C262 6 284 6 287 18 C289 27 277 30 274 23 C272 18 278 15 281 19\"></path>\n        <path d=\"M346 20 C338 34 316 34 313 22 C311 13 323 10 326 17 C328 22 322 25 319 21\"></path>\n        <path d=\"M110 20 C118 9 134 9 137 18 C139 24 131 26 129 21\"></path>\n        <path d=\"M490 20 C482 31 466 31 463 22 C461 16 469 14 471 19\"></path>\n        <path d=\"M180 20 C186 28 198 28 200 22\"></path>\n        <path d=\"M420 20 C414 12 402 12 400 18\"></path></g>\n    <path class=\"fleuron\" d=\"M300 7 L311 20 L300 33 L289 20 Z\"></path>\n    <circle class=\"fleuron-coeur\" cx=\"300\" cy=\"20\" r=\"3.2\"></circle>\n    <circle cx=\"24\" cy=\"20\" r=\"2.6\" fill=\"currentColor\"></circle>\n    <circle cx=\"576\" cy=\"20\" r=\"2.6\" fill=\"currentColor\"></circle>");
        builder.CloseElement();
    }
}
