using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace garnevan.sydario.com.Components.Ornements;

/// <summary>
/// Une chandelle, pour l'ornement de fond des vitrines.
///
/// Une flamme sur une bougie posée dans son bougeoir, et un halo autour d'elle. Le
/// composant ne fait que rendre ; la lueur choisie est exposée par data-lueur, et les
/// classes flamme et halo sont animées côté CSS.
/// </summary>
public class Chandelle : ComponentBase
{
    /// <summary>
    /// Passed through as data-lueur exactly as given. The component never checks it, and the CSS
    /// picks the glow from it.
    /// </summary>
    [Parameter] public string Lueur { get; set; } = "chandelle";

    // La flamme, la mèche, la bougie, sa coulure de cire et le bougeoir.
    private const string Dessin =
        "<svg viewBox=\"0 0 46 78\" width=\"46\" height=\"78\">" +
        "<g class=\"flamme\"><path d=\"M23 3 C30 14 31 22 23 31 C15 22 16 14 23 3 Z\" fill=\"#f0a93a\"></path>" +
        "<path d=\"M23 12 C27 19 27 25 23 29 C19 25 19 19 23 12 Z\" fill=\"#fff0c0\"></path></g>" +
        "<line x1=\"23\" y1=\"29\" x2=\"23\" y2=\"35\" stroke=\"#2b1a0e\" stroke-width=\"1.6\"></line>" +
        "<path d=\"M15 35 H31 V70 H15 Z\" fill=\"#efe2c4\" stroke=\"#5e4029\"></path>" +
        "<path d=\"M17 35 C17 41 20 43 20 48\" fill=\"none\" stroke=\"#d6c39a\" stroke-width=\"2.4\" stroke-linecap=\"round\"></path>" +
        "<ellipse cx=\"23\" cy=\"72\" rx=\"20\" ry=\"5\" fill=\"#7c5a2c\" stroke=\"#3b2414\"></ellipse></svg>";

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "chandelle");
        builder.AddAttribute(2, "aria-hidden", "true");
        builder.AddAttribute(3, "data-lueur", Lueur);
        // The halo comes before the drawing, so in document order it sits behind the candle.
        builder.AddMarkupContent(4, "<div class=\"halo\"></div>");
        // Inserted as raw markup. Dessin is a constant, so the same SVG is emitted on every
        // render.
        builder.AddMarkupContent(5, Dessin);
        builder.CloseElement();
    }
}
