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

    [Parameter] public string Cote { get; set; } = "gauche";

    /// <summary>Un objet posé sur une étagère.</summary>
    private sealed record Objet(string Forme, string Couleur = "", int Hauteur = 70, bool Etiquette = false, bool Fume = false);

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

    protected override void BuildRenderTree(RenderTreeBuilder __b)
    {
        __b.OpenElement(0, "aside");
        __b.AddAttribute(1, "class", "decor decor-" + Cote);
        __b.AddAttribute(2, "aria-hidden", "true");
        __b.AddAttribute(3, Portee);
        __b.OpenElement(4, "div");
        __b.AddAttribute(5, "class", "decor-scene");
        __b.AddAttribute(6, Portee);

        __b.OpenElement(7, "div");
        __b.AddAttribute(8, "class", "pilier");
        __b.AddAttribute(9, Portee);
        __b.AddMarkupContent(10, "<div class=\"pilier-chapiteau\" b-rw42a5difm></div>\n            ");
        __b.OpenElement(11, "div");
        __b.AddAttribute(12, "class", "pilier-fut");
        __b.AddAttribute(13, Portee);
        __b.OpenElement(14, "div");
        __b.AddAttribute(15, "class", "bougeoir");
        __b.AddAttribute(16, Portee);
        __b.OpenComponent<Chandelle>(17);
        __b.AddComponentParameter(18, "Lueur", "bougeoir");
        __b.CloseComponent();
        __b.CloseElement();
        __b.CloseElement();
        __b.AddMarkupContent(19, "\n            <div class=\"pilier-base\" b-rw42a5difm></div>");
        __b.CloseElement();
        __b.AddMarkupContent(20, "\n\n        ");

        __b.OpenElement(21, "div");
        __b.AddAttribute(22, "class", "etageres");
        __b.AddAttribute(23, Portee);
        for (var rang = 0; rang < Etageres.Length; rang++)
        {
            __b.OpenElement(24, "div");
            __b.AddAttribute(25, "class", "etagere");
            __b.AddAttribute(26, "style", "--rang: " + rang);
            __b.AddAttribute(27, Portee);
            __b.OpenElement(28, "div");
            __b.AddAttribute(29, "class", "etagere-objets");
            __b.AddAttribute(30, Portee);
            foreach (var objet in Etageres[rang])
            {
                if (objet.Forme == "chandelle")
                {
                    __b.OpenElement(31, "span");
                    __b.AddAttribute(32, "class", "etagere-chandelle");
                    __b.AddAttribute(33, Portee);
                    __b.OpenComponent<Chandelle>(34);
                    __b.CloseComponent();
                    __b.CloseElement();
                }
                else if (objet.Forme == "livres")
                {
                    __b.OpenElement(35, "span");
                    __b.AddAttribute(36, "class", "livres-poses");
                    __b.AddAttribute(37, "style", "--n: " + objet.Hauteur);
                    __b.AddAttribute(38, Portee);
                    __b.CloseElement();
                }
                else
                {
                    __b.OpenComponent<Flacon>(39);
                    __b.AddComponentParameter(40, "Forme", objet.Forme);
                    __b.AddComponentParameter(41, "Couleur", objet.Couleur);
                    __b.AddComponentParameter(42, "Hauteur", objet.Hauteur);
                    __b.AddComponentParameter(43, "Etiquette", objet.Etiquette);
                    __b.AddComponentParameter(44, "Fume", objet.Fume);
                    __b.CloseComponent();
                }
            }
            __b.CloseElement();
            __b.AddMarkupContent(45, "\n                    <div class=\"planche\" b-rw42a5difm></div>");
            __b.CloseElement();
        }
        __b.CloseElement();
        __b.AddMarkupContent(46, "\n\n        ");

        __b.AddMarkupContent(47, "<div class=\"pilier second\" b-rw42a5difm><div class=\"pilier-chapiteau\" b-rw42a5difm></div>\n            <div class=\"pilier-fut\" b-rw42a5difm></div>\n            <div class=\"pilier-base\" b-rw42a5difm></div></div>\n\n        ");

        __b.OpenElement(48, "div");
        __b.AddAttribute(49, "class", "bibliotheque");
        __b.AddAttribute(50, Portee);
        for (var rayon = 0; rayon < 5; rayon++)
        {
            __b.OpenElement(51, "div");
            __b.AddAttribute(52, "class", "rayon");
            __b.AddAttribute(53, "style", "--decalage: " + (rayon * 137 % 300) + "px");
            __b.AddAttribute(54, Portee);
            __b.CloseElement();
        }
        __b.CloseElement();

        __b.CloseElement();
        __b.CloseElement();
    }
}
