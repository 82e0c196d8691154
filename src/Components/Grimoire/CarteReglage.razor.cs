/*
 * Renders a settings card by hand through RenderTreeBuilder: a section whose header holds an icon,
 * a title and an optional description, followed by a body div that wraps the caller's child
 * content. Parameters flow straight into attributes and child components.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace garnevan.sydario.com.Components.Grimoire;

public class CarteReglage : ComponentBase
{
    [Parameter, EditorRequired] public string Titre { get; set; } = "";
    [Parameter] public string? Description { get; set; }
    [Parameter] public string Icone { get; set; } = "astrolabe";
    [Parameter] public bool Large { get; set; }
    [Parameter] public string? Classe { get; set; }
    [Parameter] public RenderFragment? ChildContent { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "section");
        // Large adds "large" and Classe is appended after it; with neither set, the string just
        // ends in spaces.
        builder.AddAttribute(1, "class", $"cadre carte-reglage {(Large ? "large" : "")} {Classe}");

        builder.OpenElement(2, "header");
        builder.AddAttribute(3, "class", "carte-reglage-tete");

        builder.OpenElement(4, "span");
        builder.AddAttribute(5, "class", "carte-reglage-icone");
        builder.AddAttribute(6, "aria-hidden", "true");
        // The icon gets its name from Icone at a fixed size of 26, inside a span hidden from
        // screen readers.
        builder.OpenComponent<Ornements.Icone>(7);
        builder.AddComponentParameter(8, "Nom", Icone);
        builder.AddComponentParameter(9, "Taille", 26);
        builder.CloseComponent();
        builder.CloseElement();

        builder.AddMarkupContent(10, "\n        ");

        builder.OpenElement(11, "span");
        builder.OpenElement(12, "h2");
        builder.AddAttribute(13, "class", "titre");
        builder.AddContent(14, Titre);
        builder.CloseElement();
        // Sequence numbers stay fixed whether or not this paragraph renders, so toggling
        // Description doesn't disturb diffing of the body.
        if (Description != null)
        {
            builder.OpenElement(15, "p");
            builder.AddAttribute(16, "class", "sous-texte");
            builder.AddContent(17, Description);
            builder.CloseElement();
        }
        builder.CloseElement();

        builder.CloseElement();

        builder.AddMarkupContent(18, "\n    ");

        builder.OpenElement(19, "div");
        builder.AddAttribute(20, "class", "carte-reglage-corps");
        // A null ChildContent leaves the body div empty.
        builder.AddContent(21, ChildContent);
        builder.CloseElement();

        builder.CloseElement();
    }
}
