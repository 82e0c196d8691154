using System.Globalization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace garnevan.sydario.com.Components.Ornements;

/// <summary>
/// Un flacon d'alchimiste, pour les décors de fond. Quatre formes (rond, haut, fiole et
/// cornue) adossées à une même ligne de verre assombrie et son reflet, du liquide d'une
/// teinte choisie dans une palette de cinq (vert, rouge, bleu, ambre, violet) et, au
/// choix, une étiquette sur la panse.
///
/// Le composant ne fait que rendre ; la lueur, sa taille et la fumée sont exposées par
/// des attributs data- que le CSS de la scène met en forme.
/// </summary>
public class Flacon : ComponentBase
{
    /// <summary>La forme du flacon : rond, haut, fiole ou cornue.</summary>
    [Parameter] public string Forme { get; set; } = "rond";

    /// <summary>Avec ou sans étiquette collée sur la panse du flacon.</summary>
    [Parameter] public bool Etiquette { get; set; }

    /// <summary>La teinte du liquide : vert, rouge, bleu, ambre ou violet.</summary>
    [Parameter] public string Couleur { get; set; } = "vert";

    /// <summary>La hauteur du flacon en pixels ; la largeur suit les proportions de la forme.</summary>
    [Parameter] public int Hauteur { get; set; } = 70;

    /// <summary>Une fumée pâle qui s'élève du col : le bouchon disparaît. La fumée est
    /// violette ou verte avec un liquide de cette teinte, grise sinon.</summary>
    [Parameter] public bool Fume { get; set; }

    // Un identifiant propre à l'instance, pour que plusieurs flacons puissent coexister
    // sur la même page sans que leurs dégradés d'écrêtage se confondent.
    private readonly string _id = Guid.NewGuid().ToString("N")[..8];

    // La palette des liquides : teinte sombre sur les bords du dégradé, teinte claire au milieu.
    private static readonly Dictionary<string, (string Fonce, string Clair)> Teintes =
        new()
        {
            ["vert"] = ("#1f4419", "#7fbf63"),
            ["rouge"] = ("#5f0f0a", "#d6503b"),
            ["bleu"] = ("#16305a", "#5f95da"),
            ["ambre"] = ("#6b3c0e", "#e6a23e"),
            ["violet"] = ("#35184f", "#a77ad8"),
        };

    /// <summary>
    /// An unknown Couleur falls back to the green palette for the liquid. data-lueur still receives
    /// the raw Couleur.
    /// </summary>
    private string Fonce => Teintes.GetValueOrDefault(Couleur, Teintes["vert"]).Fonce;
    private string Clair => Teintes.GetValueOrDefault(Couleur, Teintes["vert"]).Clair;

    /// <summary>
    /// Only violet and green keep their own smoke. Every other colour gives grey. Null when not
    /// smoking, which leaves data-fumee off the element.
    /// </summary>
    private string? TeinteFumee => Fume
        ? Couleur == "violet" ? "violet" : Couleur == "vert" ? "vert" : "gris"
        : null;

    // Le contour de chaque forme, dans une boîte uniforme de 60 sur 100 de côté ;
    // l'élément garde les proportions de la forme choisie, et l'alignement bas-milieu
    // colle le fond du flacon au bas de sa boîte.
    private string Corps => Forme switch
    {
        // Le flacon haut : un col droit, des épaules courtes et une panse droite.
        // Son bouchon est un peu plus large que celui des autres formes.
        "haut" => "M24 6 H36 V22 C44 26 46 30 46 36 V94 C46 97 44 99 41 99 H19 C16 99 14 97 14 94 V36 C14 30 16 26 24 22 Z",
        "fiole" => "M25 30 H35 V44 C42 48 44 56 44 66 V92 C44 96 41 99 37 99 H23 C19 99 16 96 16 92 V66 C16 56 18 48 25 44 Z",
        "cornue" => "M26 8 H34 V40 C50 46 56 58 56 72 C56 88 45 99 30 99 C15 99 4 88 4 72 C4 58 10 46 26 40 Z",
        _ => "M25 10 H35 V42 C48 47 56 57 56 71 C56 87 44 99 30 99 C16 99 4 87 4 71 C4 57 12 47 25 42 Z",
    };

    // Le reflet d'un côté du verre : droit pour le flacon haut et la fiole, courbé le
    // long de la panse pour les formes rondes.
    private string Reflet => Forme switch
    {
        "haut" => "M19 40 V86",
        "fiole" => "M21 64 V88",
        _ => "M14 62 C11 70 12 80 17 87",
    };

    // La hauteur de la ligne de liquide et la place du bouchon, propres à chaque forme.
    private int Niveau => Forme switch
    {
        "haut" => 44,
        "fiole" => 60,
        "cornue" => 58,
        _ => 56,
    };

    /// <summary>
    /// The cork is 9 high and starts 6 above the neck, so it overlaps the neck by 3. For example,
    /// fiole spans 24 to 33 against a neck starting at 30. Cornue, whose neck starts at 8, takes
    /// the default 4.
    /// </summary>
    private int BouchonY => Forme switch
    {
        "haut" => 0,
        "fiole" => 24,
        _ => 4,
    };

    private const string DessinEtiquette =
        "<rect x=\"18\" y=\"66\" width=\"24\" height=\"14\" rx=\"1\" fill=\"#e6d3a6\" stroke=\"#5e4029\" stroke-width=\".8\"></rect>" +
        "<path d=\"M21 71 C25 69 29 74 33 71 S38 72 39 71 M21 75 H35\" stroke=\"#5e4029\" stroke-width=\".9\" fill=\"none\"></path>";

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "span");
        // An unknown Forme draws the round outline, yet the class still carries the raw name.
        builder.AddAttribute(1, "class", "flacon flacon-" + Forme);
        builder.AddAttribute(2, "style", "--h: " + Hauteur + "px");
        builder.AddAttribute(3, "data-lueur", Couleur);
        // Glow scale is Hauteur / 90, written with the invariant culture so the decimal separator
        // is always a point. 70 gives "0.7777777777777778".
        builder.AddAttribute(4, "data-lueur-taille", (Hauteur / 90d).ToString(CultureInfo.InvariantCulture));
        builder.AddAttribute(5, "data-fumee", TeinteFumee);

        builder.OpenElement(6, "svg");
        builder.AddAttribute(7, "viewBox", "0 0 60 100");
        // Meet keeps the whole shape visible. Bottom-middle alignment rests each shape on the base
        // of the element.
        builder.AddAttribute(8, "preserveAspectRatio", "xMidYMax meet");
        builder.AddAttribute(9, "aria-hidden", "true");

        Definitions(builder);

        // Le fond assombri du verre, puis le liquide et sa surface claire.
        builder.OpenElement(30, "g");
        // The "c" and "l" prefixes let the clip and the gradient share one _id. They must match
        // the ids set in Definitions.
        builder.AddAttribute(31, "clip-path", "url(#c" + _id + ")");
        // The darkened glass fills the whole box, and the clip trims it to the flask's outline.
        builder.AddMarkupContent(32, "<rect x=\"0\" y=\"0\" width=\"60\" height=\"100\" fill=\"rgba(40,30,20,.35)\"></rect>");
        builder.OpenElement(33, "rect");
        builder.AddAttribute(34, "x", "0");
        // The liquid runs from Niveau down past the bottom of the box. The clip cuts it to the
        // glass.
        builder.AddAttribute(35, "y", Niveau);
        builder.AddAttribute(36, "width", "60");
        builder.AddAttribute(37, "height", "100");
        builder.AddAttribute(38, "fill", "url(#l" + _id + ")");
        builder.CloseElement();
        builder.OpenElement(39, "ellipse");
        builder.AddAttribute(40, "cx", "30");
        // Same height as the liquid's top edge, so the light ellipse marks its surface.
        builder.AddAttribute(41, "cy", Niveau);
        builder.AddAttribute(42, "rx", "26");
        builder.AddAttribute(43, "ry", "2.2");
        builder.AddAttribute(44, "fill", Clair);
        builder.AddAttribute(45, "opacity", ".7");
        builder.CloseElement();
        builder.CloseElement();

        // La ligne du verre et son reflet.
        builder.OpenElement(50, "path");
        // Drawn after the clipped group and outside it, so the outline lies over the liquid and is
        // never trimmed.
        builder.AddAttribute(51, "d", Corps);
        builder.AddAttribute(52, "fill", "none");
        builder.AddAttribute(53, "stroke", "rgba(230,215,180,.55)");
        builder.AddAttribute(54, "stroke-width", "1.4");
        builder.CloseElement();
        builder.OpenElement(55, "path");
        builder.AddAttribute(56, "d", Reflet);
        builder.AddAttribute(57, "fill", "none");
        builder.AddAttribute(58, "stroke", "rgba(255,255,255,.55)");
        builder.AddAttribute(59, "stroke-width", "2.2");
        builder.AddAttribute(60, "stroke-linecap", "round");
        builder.CloseElement();

        if (Etiquette)
            builder.AddMarkupContent(61, DessinEtiquette);

        // A smoking flask has no cork.
        if (!Fume)
        {
            builder.OpenElement(62, "rect");
            // Either way the cork is centred on x 30: 23 + 14 / 2 = 24 + 12 / 2 = 30.
            builder.AddAttribute(63, "x", Forme == "haut" ? 23 : 24);
            builder.AddAttribute(64, "y", BouchonY);
            builder.AddAttribute(65, "width", Forme == "haut" ? 14 : 12);
            builder.AddAttribute(66, "height", "9");
            builder.AddAttribute(67, "rx", "2");
            builder.AddAttribute(68, "fill", "#7a5530");
            builder.AddAttribute(69, "stroke", "#3b2414");
            builder.AddAttribute(70, "stroke-width", ".8");
            builder.CloseElement();
        }

        // Closes the svg, then the span.
        builder.CloseElement();
        builder.CloseElement();
    }

    // Le dégradé horizontal du liquide et le masque qui le limite à la forme du flacon.
    private void Definitions(RenderTreeBuilder builder)
    {
        // Sequence numbers 10 to 29 fit between the caller's 9 and 30.
        builder.OpenElement(10, "defs");
        builder.OpenElement(11, "linearGradient");
        builder.AddAttribute(12, "id", "l" + _id);
        builder.AddAttribute(13, "x1", "0");
        builder.AddAttribute(14, "y1", "0");
        // x2 = 1 with y2 = 0 makes the gradient horizontal across the shape's bounding box. That
        // gives dark edges and a light band at 45 %.
        builder.AddAttribute(15, "x2", "1");
        builder.AddAttribute(16, "y2", "0");
        Arret(builder, 17, "0", Fonce);
        Arret(builder, 20, ".45", Clair);
        Arret(builder, 23, "1", Fonce);
        builder.CloseElement();
        builder.OpenElement(26, "clipPath");
        builder.AddAttribute(27, "id", "c" + _id);
        builder.OpenElement(28, "path");
        builder.AddAttribute(29, "d", Corps);
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
    }

    /// <summary>
    /// Uses sequence, sequence + 1 and sequence + 2. Calls must therefore step by 3, as 17, 20 and
    /// 23 do.
    /// </summary>
    private static void Arret(RenderTreeBuilder builder, int sequence, string decalage, string teinte)
    {
        builder.OpenElement(sequence, "stop");
        builder.AddAttribute(sequence + 1, "offset", decalage);
        builder.AddAttribute(sequence + 2, "stop-color", teinte);
        builder.CloseElement();
    }
}
