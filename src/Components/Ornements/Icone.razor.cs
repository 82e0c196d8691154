/*
 * Renders one line icon as an svg element whose drawing is chosen by matching Nom against a fixed
 * set of names. The outer svg attributes are the same for every name; only the inner markup
 * differs, added as one literal per case with its own sequence number. Because the viewBox stays
 * 24 by 24, Taille scales the whole drawing uniformly.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace garnevan.sydario.com.Components.Ornements;

/// <summary>
/// Icônes au trait, dessinées en SVG sur une grille de 24 × 24 et choisies par leur nom.
/// </summary>
public class Icone : ComponentBase
{
    /// <summary>
    /// Matched case-sensitively and by exact value; a name outside the switch, including the empty
    /// default, produces an empty svg that still takes up Taille by Taille.
    /// </summary>
    [Parameter, EditorRequired] public string Nom { get; set; } = "";
    /// <summary>
    /// Written to both width and height, so the icon is always square; at the default 22 each grid
    /// unit renders slightly below one pixel.
    /// </summary>
    [Parameter] public int Taille { get; set; } = 22;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "svg");
        builder.AddAttribute(1, "class", "icone");
        // Path coordinates below are in these 24 units, which is why one set of strings serves
        // every Taille.
        builder.AddAttribute(2, "viewBox", "0 0 24 24");
        builder.AddAttribute(3, "width", Taille);
        builder.AddAttribute(4, "height", Taille);
        // Hidden from assistive technology, so any accessible label has to come from the
        // surrounding element.
        builder.AddAttribute(5, "aria-hidden", "true");
        builder.AddAttribute(6, "fill", "none");
        // With fill none and stroke currentColor, the icon is drawn only in outline and takes the
        // CSS color of its parent.
        builder.AddAttribute(7, "stroke", "currentColor");
        // Stroke width is in viewBox units and scales with Taille: at the default 22 it renders
        // near 1.7 × 22 / 24 ≈ 1.56 px, at 48 it becomes 3.4 px.
        builder.AddAttribute(8, "stroke-width", "1.7");
        builder.AddAttribute(9, "stroke-linecap", "round");
        builder.AddAttribute(10, "stroke-linejoin", "round");
        // One case or none adds content; each case uses a distinct sequence number from 11 to 41,
        // so a change of Nom swaps the inner markup frame for another.
        switch (Nom)
        {
            // Rectangle body with a trapezoid path on its right and a circle inside.
            case "camera":
                builder.AddMarkupContent(11, "<rect x=\"3\" y=\"7\" width=\"13\" height=\"10\" rx=\"2\"></rect>\n            <path d=\"M16 10.5 L21 8 V16 L16 13.5\"></path>\n            <circle cx=\"9.5\" cy=\"12\" r=\"2.2\"></circle>");
                break;
            // Two arc-and-line paths, each the point reflection of the other about (12,12):
            // (10,14) maps to (14,10), (15.7,14) to (8.3,10).
            case "lien":
                builder.AddMarkupContent(12, "<path d=\"M10 14 A4 4 0 0 0 15.7 14 L18.5 11.2 A4 4 0 0 0 12.8 5.5 L11.5 6.8\"></path>\n            <path d=\"M14 10 A4 4 0 0 0 8.3 10 L5.5 12.8 A4 4 0 0 0 11.2 18.5 L12.5 17.2\"></path>");
                break;
            // Separate from the "livres" case further down; the two names draw different shapes.
            case "livre":
                builder.AddMarkupContent(13, "<path d=\"M12 6 C9 4 5 4 3 5 V19 C5 18 9 18 12 20 C15 18 19 18 21 19 V5 C19 4 15 4 12 6 Z\"></path>\n            <path d=\"M12 6 V20\"></path>");
                break;
            // Two concentric circles plus eight short strokes around them.
            case "astrolabe":
                builder.AddMarkupContent(14, "<circle cx=\"12\" cy=\"12\" r=\"8\"></circle>\n            <circle cx=\"12\" cy=\"12\" r=\"3\"></circle>\n            <path d=\"M12 2 V5 M12 19 V22 M2 12 H5 M19 12 H22 M5 5 L7 7 M17 17 L19 19 M19 5 L17 7 M7 17 L5 19\"></path>");
                break;
            case "parchemin":
                builder.AddMarkupContent(15, "<path d=\"M6 4 H17 A2 2 0 0 1 19 6 V18 A2 2 0 0 0 21 20 H8 A2 2 0 0 1 6 18 Z\"></path>\n            <path d=\"M6 4 A2 2 0 0 0 4 6 V8 H6\"></path>\n            <path d=\"M9 9 H16 M9 12 H16 M9 15 H13\"></path>");
                break;
            // "epees" and "epee" are separate cases; this plural one draws two crossing diagonals.
            case "epees":
                builder.AddMarkupContent(16, "<path d=\"M4 4 L15 15 M20 4 L9 15\"></path>\n            <path d=\"M4 4 H8 M4 4 V8 M20 4 H16 M20 4 V8\"></path>\n            <path d=\"M13 17 L17 13 M7 13 L11 17 M16 16 L20 20 M8 16 L4 20\"></path>");
                break;
            case "oeil":
                builder.AddMarkupContent(17, "<path d=\"M2 12 C5 6.5 8.5 4.5 12 4.5 C15.5 4.5 19 6.5 22 12 C19 17.5 15.5 19.5 12 19.5 C8.5 19.5 5 17.5 2 12 Z\"></path>\n            <circle cx=\"12\" cy=\"12\" r=\"3.2\"></circle>");
                break;
            case "bouclier":
                builder.AddMarkupContent(18, "<path d=\"M12 3 L20 6 V11 C20 16 16.5 19.5 12 21 C7.5 19.5 4 16 4 11 V6 Z\"></path>\n            <path d=\"M12 3 V21 M4 11 H20\"></path>");
                break;
            case "epee":
                builder.AddMarkupContent(19, "<path d=\"M14.5 3 H21 V9.5 L10 20.5 L3.5 14 Z\"></path>\n            <path d=\"M6 11.5 L12.5 18 M3 21 L6.5 17.5\"></path>");
                break;
            case "tour":
                builder.AddMarkupContent(20, "<path d=\"M4 21 V9 L8 6 V3 H10 V5 L12 4 L14 5 V3 H16 V6 L20 9 V21 Z\"></path>\n            <path d=\"M10 21 V15 A2 2 0 0 1 14 15 V21\"></path>");
                break;
            // The second path is a short horizontal stroke below the body, at y 21.
            case "cloche":
                builder.AddMarkupContent(21, "<path d=\"M6 16 V11 A6 6 0 0 1 18 11 V16 L20 18 H4 Z\"></path>\n            <path d=\"M10 21 H14\"></path>");
                break;
            case "lettre":
                builder.AddMarkupContent(22, "<path d=\"M3 6 H21 V18 H3 Z\"></path>\n            <path d=\"M3 6 L12 13 L21 6\"></path>\n            <circle cx=\"12\" cy=\"15.5\" r=\"2.2\"></circle>");
                break;
            case "griffe":
                builder.AddMarkupContent(23, "<path d=\"M5 20 C6 14 8 9 12 4\"></path>\n            <path d=\"M10 21 C11 15 13 11 17 7\"></path>\n            <path d=\"M15 21 C16 17 17 14 20 11\"></path>");
                break;
            case "couronne":
                builder.AddMarkupContent(24, "<path d=\"M3 18 L4 7 L9 12 L12 5 L15 12 L20 7 L21 18 Z\"></path>\n            <path d=\"M3 21 H21\"></path>");
                break;
            case "cor":
                builder.AddMarkupContent(25, "<path d=\"M3 9 C9 9 14 7 19 3 V21 C14 17 9 15 3 15 Z\"></path>\n            <path d=\"M7 15 L8 21 H11 L10 15\"></path>");
                break;
            case "coupe":
                builder.AddMarkupContent(26, "<path d=\"M7 3 H17 V9 A5 5 0 0 1 7 9 Z\"></path>\n            <path d=\"M7 5 H4 A3 3 0 0 0 7 10 M17 5 H20 A3 3 0 0 1 17 10\"></path>\n            <path d=\"M12 14 V18 M8 21 H16 M9 18 H15\"></path>");
                break;
            // The first path is a vertical staff from y 21 up to y 3.
            case "drapeau":
                builder.AddMarkupContent(27, "<path d=\"M5 21 V3\"></path>\n            <path d=\"M5 4 C9 2 12 6 19 4 V13 C12 15 9 11 5 13\"></path>");
                break;
            case "chope":
                builder.AddMarkupContent(28, "<path d=\"M5 7 H15 V20 H5 Z\"></path>\n            <path d=\"M15 10 H18 A2 2 0 0 1 20 12 V15 A2 2 0 0 1 18 17 H15\"></path>\n            <path d=\"M5 7 C5 4 9 3 10 5 C11 3 15 4 15 7\"></path>\n            <path d=\"M8.5 11 V17 M11.5 11 V17\"></path>");
                break;
            case "laurier":
                builder.AddMarkupContent(29, "<path d=\"M12 21 C6 18 4 12 6 5\"></path>\n            <path d=\"M12 21 C18 18 20 12 18 5\"></path>\n            <path d=\"M6 9 C4 9 3 8 3 6 C5 6 6 7 6 9 M7 14 C5 14 4 13 3.5 11 C5.5 11 7 12 7 14 M18 9 C20 9 21 8 21 6 C19 6 18 7 18 9 M17 14 C19 14 20 13 20.5 11 C18.5 11 17 12 17 14\"></path>");
                break;
            case "cle":
                builder.AddMarkupContent(30, "<circle cx=\"8\" cy=\"8\" r=\"4.5\"></circle>\n            <path d=\"M11.5 11.5 L20 20 M17 17 L19.5 14.5 M14.5 14.5 L16.5 12.5\"></path>");
                break;
            case "livres":
                builder.AddMarkupContent(31, "<path d=\"M4 4 H8 V20 H4 Z M9 6 H13 V20 H9 Z\"></path>\n            <path d=\"M14.5 7 L18 6 L21 19 L17.5 20 Z\"></path>");
                break;
            case "plume":
                builder.AddMarkupContent(32, "<path d=\"M20 3 C12 4 7 9 5 19\"></path>\n            <path d=\"M20 3 C19 10 14 15 7 15\"></path>\n            <path d=\"M4 21 L6 17\"></path>");
                break;
            case "sablier":
                builder.AddMarkupContent(33, "<path d=\"M6 3 H18 M6 21 H18\"></path>\n            <path d=\"M7 3 C7 9 12 10 12 12 C12 14 7 15 7 21 M17 3 C17 9 12 10 12 12 C12 14 17 15 17 21\"></path>");
                break;
            // The circle of radius .8 sits left of the vertical line at x 12.
            case "porte":
                builder.AddMarkupContent(34, "<path d=\"M5 21 V9 A7 7 0 0 1 19 9 V21 Z\"></path>\n            <path d=\"M3 21 H21 M12 2 V21\"></path>\n            <circle cx=\"10\" cy=\"14\" r=\".8\"></circle>");
                break;
            // The plus spans 5 to 19 on both axes, crossing at 12; like "fleche", it is a single
            // path.
            case "plus":
                builder.AddMarkupContent(35, "<path d=\"M12 5 V19 M5 12 H19\"></path>");
                break;
            case "fleche":
                builder.AddMarkupContent(36, "<path d=\"M5 12 H19 M13 6 L19 12 L13 18\"></path>");
                break;
            case "copie":
                builder.AddMarkupContent(37, "<path d=\"M8 8 H20 V20 H8 Z\"></path>\n            <path d=\"M16 8 V4 H4 V16 H8\"></path>");
                break;
            // Four paths, the last drawing a horizontal bar and the stem down to y 21.
            case "lys":
                builder.AddMarkupContent(38, "<path d=\"M12 3 C9 7 9 11 12 14 C15 11 15 7 12 3 Z\"></path>\n            <path d=\"M12 14 C8 10 4 11 5 15 C6 17 8 16 9 15\"></path>\n            <path d=\"M12 14 C16 10 20 11 19 15 C18 17 16 16 15 15\"></path>\n            <path d=\"M8 17 H16 M12 14 V21\"></path>");
                break;
            case "arbre":
                builder.AddMarkupContent(39, "<path d=\"M12 21 V12\"></path>\n            <path d=\"M12 12 L7 8 M12 12 L17 8 M12 16 L8 14 M12 16 L16 14\"></path>\n            <circle cx=\"12\" cy=\"5\" r=\"2\"></circle>\n            <circle cx=\"6\" cy=\"7\" r=\"2\"></circle>\n            <circle cx=\"18\" cy=\"7\" r=\"2\"></circle>");
                break;
            case "toile":
                builder.AddMarkupContent(40, "<circle cx=\"12\" cy=\"12\" r=\"2\"></circle>\n            <circle cx=\"5\" cy=\"6\" r=\"1.6\"></circle>\n            <circle cx=\"19\" cy=\"6\" r=\"1.6\"></circle>\n            <circle cx=\"6\" cy=\"19\" r=\"1.6\"></circle>\n            <circle cx=\"19\" cy=\"18\" r=\"1.6\"></circle>\n            <path d=\"M10.5 10.8 L6.3 7 M13.5 10.8 L17.7 7 M10.6 13.4 L7.2 17.8 M13.6 13.3 L17.7 17\"></path>");
                break;
            // The outline is one closed path starting and ending at (12,3), followed by three
            // small circles of radius 1.
            case "palette":
                builder.AddMarkupContent(41, "<path d=\"M12 3 A9 9 0 1 0 12 21 C14 21 14 19 13 18 C12 17 13 15 15 15 H18 A3 3 0 0 0 21 12 A9 9 0 0 0 12 3 Z\"></path>\n            <circle cx=\"7.5\" cy=\"11\" r=\"1\"></circle>\n            <circle cx=\"10\" cy=\"7\" r=\"1\"></circle>\n            <circle cx=\"15\" cy=\"7.5\" r=\"1\"></circle>");
                break;
        }
        // Closes the svg whether or not a case matched.
        builder.CloseElement();
    }
}
