/*
 * Builds the laboratory backdrop as one aside holding a scene div, filled in order with a pillar
 * carrying a candle holder, three shelves read from the static Etageres table, a plain second
 * pillar and a five-shelf bookcase. Each shelf object is sent by its Forme string to a Chandelle,
 * a span of laid books or a Flacon component. Every element opened here gets the Portee attribute
 * so the scoped styles reach it. Layout varies only through the inline CSS variables --rang, --n
 * and --decalage.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace garnevan.sydario.com.Components.Ornements;

/// <summary>
/// Le décor du laboratoire : un pilier portant un bougeoir, des étagères garnies
/// de flacons, de chandelles et de livres, un pilier second et une bibliothèque
/// dont les rayons sont décalés les uns des autres.
/// </summary>
public class Decors : ComponentBase
{
    /// <summary>Attribut de portée des styles isolés du composant.</summary>
    private const string Portee = "b-rw42a5difm";

    /// <summary>
    /// Appended to "decor-" to form the side class, so the default gives "decor decor-gauche"; the
    /// value goes in unchanged, so an empty string yields "decor decor-".
    /// </summary>
    [Parameter] public string Cote { get; set; } = "gauche";

    /// <summary>Un objet posé sur une étagère.</summary>
    private sealed record Objet(string Forme, string Couleur = "", int Hauteur = 70, bool Etiquette = false, bool Fume = false);

    /// <summary>
    /// Three shelves, each an ordered list of objects: the outer index becomes the shelf's --rang
    /// value and the inner order is the left-to-right render order. For "livres" entries Hauteur is
    /// read as the --n value, not passed on as a height.
    /// </summary>
    private static readonly Objet[][] Etageres =
    [
        [
            new("rond", "vert", 78, Etiquette: true, Fume: true),
            new("fiole", "rouge", 54),
            new("livres", Hauteur: 5),
            new("haut", "ambre", 92, Etiquette: true),
            new("fiole", "bleu", 48),
            new("chandelle", Hauteur: 70),
            new("rond", "violet", 64),
        ],
        [
            new("haut", "bleu", 84),
            new("cornue", "violet", 76, Fume: true),
            new("fiole", "vert", 50, Etiquette: true),
            new("chandelle", Hauteur: 70),
            new("livres", Hauteur: 7),
            new("rond", "rouge", 66, Etiquette: true),
        ],
        [
            new("livres", Hauteur: 4),
            new("rond", "ambre", 70, Etiquette: true),
            new("fiole", "violet", 46),
            new("haut", "vert", 88, Etiquette: true, Fume: true),
            new("fiole", "rouge", 52),
            new("rond", "bleu", 60),
        ]
    ];

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "aside");
        builder.AddAttribute(1, "class", "decor decor-" + Cote);
        builder.AddAttribute(2, "aria-hidden", "true");
        // The name-only overload writes a valueless attribute, the same form the scope attribute
        // takes inside the markup strings below.
        builder.AddAttribute(3, Portee);
        builder.OpenElement(4, "div");
        builder.AddAttribute(5, "class", "decor-scene");
        builder.AddAttribute(6, Portee);

        builder.OpenElement(7, "div");
        builder.AddAttribute(8, "class", "pilier");
        builder.AddAttribute(9, Portee);
        builder.AddMarkupContent(10, "<div class=\"pilier-chapiteau\" b-rw42a5difm></div>\n            ");
        builder.OpenElement(11, "div");
        builder.AddAttribute(12, "class", "pilier-fut");
        builder.AddAttribute(13, Portee);
        builder.OpenElement(14, "div");
        builder.AddAttribute(15, "class", "bougeoir");
        builder.AddAttribute(16, Portee);
        // Only this candle receives Lueur; the shelf candles are rendered with no parameters at
        // all.
        builder.OpenComponent<Chandelle>(17);
        builder.AddComponentParameter(18, "Lueur", "bougeoir");
        builder.CloseComponent();
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(19, "\n            <div class=\"pilier-base\" b-rw42a5difm></div>");
        builder.CloseElement();
        builder.AddMarkupContent(20, "\n\n        ");

        builder.OpenElement(21, "div");
        builder.AddAttribute(22, "class", "etageres");
        builder.AddAttribute(23, Portee);
        // Sequence numbers 24 to 45 are fixed literals reused on every pass, so the renderer
        // matches shelves by position between renders; the first shelf gets "--rang: 0" and the
        // third "--rang: 2".
        for (var rang = 0; rang < Etageres.Length; rang++)
        {
            builder.OpenElement(24, "div");
            builder.AddAttribute(25, "class", "etagere");
            builder.AddAttribute(26, "style", "--rang: " + rang);
            builder.AddAttribute(27, Portee);
            builder.OpenElement(28, "div");
            builder.AddAttribute(29, "class", "etagere-objets");
            builder.AddAttribute(30, Portee);
            foreach (var objet in Etageres[rang])
            {
                // Forme is compared by exact string; any value other than "chandelle" or "livres"
                // falls through to Flacon.
                if (objet.Forme == "chandelle")
                {
                    builder.OpenElement(31, "span");
                    builder.AddAttribute(32, "class", "etagere-chandelle");
                    builder.AddAttribute(33, Portee);
                    builder.OpenComponent<Chandelle>(34);
                    builder.CloseComponent();
                    builder.CloseElement();
                }
                else if (objet.Forme == "livres")
                {
                    builder.OpenElement(35, "span");
                    builder.AddAttribute(36, "class", "livres-poses");
                    // For the first shelf's books this writes "--n: 5".
                    builder.AddAttribute(37, "style", "--n: " + objet.Hauteur);
                    builder.AddAttribute(38, Portee);
                    builder.CloseElement();
                }
                else
                {
                    builder.OpenComponent<Flacon>(39);
                    // Every Objet field is forwarded, so where the table omits one Flacon receives
                    // the record defaults: Couleur "", Hauteur 70, Etiquette and Fume false.
                    builder.AddComponentParameter(40, "Forme", objet.Forme);
                    builder.AddComponentParameter(41, "Couleur", objet.Couleur);
                    builder.AddComponentParameter(42, "Hauteur", objet.Hauteur);
                    builder.AddComponentParameter(43, "Etiquette", objet.Etiquette);
                    builder.AddComponentParameter(44, "Fume", objet.Fume);
                    builder.CloseComponent();
                }
            }
            // Closes the objects row; the plank markup is then added inside the shelf, after its
            // objects.
            builder.CloseElement();
            builder.AddMarkupContent(45, "\n                    <div class=\"planche\" b-rw42a5difm></div>");
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.AddMarkupContent(46, "\n\n        ");

        // Unlike the first pillar, this one is static markup with no candle holder.
        builder.AddMarkupContent(47, "<div class=\"pilier second\" b-rw42a5difm><div class=\"pilier-chapiteau\" b-rw42a5difm></div>\n            <div class=\"pilier-fut\" b-rw42a5difm></div>\n            <div class=\"pilier-base\" b-rw42a5difm></div></div>\n\n        ");

        builder.OpenElement(48, "div");
        builder.AddAttribute(49, "class", "bibliotheque");
        builder.AddAttribute(50, Portee);
        for (var rayon = 0; rayon < 5; rayon++)
        {
            builder.OpenElement(51, "div");
            builder.AddAttribute(52, "class", "rayon");
            // Multiplication and modulo bind left to right, so the offsets for rayon 0 to 4 come
            // out as 0, 137, 274, 111 and 248 px.
            builder.AddAttribute(53, "style", "--decalage: " + (rayon * 137 % 300) + "px");
            builder.AddAttribute(54, Portee);
            builder.CloseElement();
        }
        builder.CloseElement();

        // Closes the scene div, then the aside opened first.
        builder.CloseElement();
        builder.CloseElement();
    }
}
