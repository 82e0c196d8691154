/*
 * Draws a labelled on/off switch whose state belongs to the parent: Valeur decides whether the box
 * is checked, and a change only reports the new value through ValeurChanged without updating
 * Valeur here. The title, optional description and child content share one label with the
 * checkbox, and Desactive both greys the label and disables the input.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace garnevan.sydario.com.Components.Grimoire
{

public class Interrupteur : ComponentBase
{
    /// <summary>Ce que l’on règle.</summary>
    [Parameter, EditorRequired]
    public string Titre { get; set; } = "";

    /// <summary>Une phrase de détail en dessous du titre.</summary>
    [Parameter]
    public string? Description { get; set; }

    /// <summary>Vrai pour activé.</summary>
    [Parameter]
    public bool Valeur { get; set; }

    /// <summary>Prévient le parent à chaque bascule.</summary>
    [Parameter]
    public EventCallback<bool> ValeurChanged { get; set; }

    /// <summary>Vrai pour griser la fonction.</summary>
    [Parameter]
    public bool Desactive { get; set; }

    /// <summary>Une explication affichée à côté du titre.</summary>
    [Parameter]
    public RenderFragment? ChildContent { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Wrapping the text and the input in one label makes a click on the text toggle the
        // checkbox too.
        builder.OpenElement(0, "label");
        builder.AddAttribute(1, "class", "interrupteur " + (Desactive ? "desactive" : ""));

        builder.OpenElement(2, "span");
        builder.AddAttribute(3, "class", "interrupteur-texte");
        builder.OpenElement(4, "strong");
        builder.AddContent(5, Titre);
        builder.CloseElement();
        // Only null hides the span; an empty description still renders an empty one.
        if (Description != null)
        {
            builder.OpenElement(6, "span");
            builder.AddAttribute(7, "class", "sous-texte");
            builder.AddContent(8, Description);
            builder.CloseElement();
        }
        builder.AddContent(9, ChildContent);
        builder.CloseElement();

        builder.AddMarkupContent(10, "\n    ");
        builder.OpenElement(11, "input");
        builder.AddAttribute(12, "type", "checkbox");
        builder.AddAttribute(13, "role", "switch");
        builder.AddAttribute(14, "checked", Valeur);
        builder.AddAttribute(15, "disabled", Desactive);
        // For a checkbox the event value is a bool, which the cast relies on.
        builder.AddAttribute(16, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, e => ValeurChanged.InvokeAsync((bool)e.Value!)));
        builder.CloseElement();

        // The track is drawn after the input and hidden from assistive tools, since the input
        // already reports the state.
        builder.AddMarkupContent(17, "\n    <span class=\"interrupteur-piste\" aria-hidden=\"true\"></span>");
        builder.CloseElement();
    }
}
}
