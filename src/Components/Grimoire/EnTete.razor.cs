/*
 * Renders a page header with Titre as the main heading, an optional subtitle and an optional
 * actions block that holds ChildContent.
 */
using Microsoft.AspNetCore.Components;

namespace garnevan.sydario.com.Components.Grimoire;

public class EnTete : ComponentBase
{
    [Parameter, EditorRequired] public string Rubrique { get; set; } = "";
    [Parameter, EditorRequired] public string Titre { get; set; } = "";
    [Parameter] public string? SousTitre { get; set; }
    [Parameter] public RenderFragment? ChildContent { get; set; }

    protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
    {
        __builder.OpenElement(0, "header");
        __builder.AddAttribute(1, "class", "en-tete");
        __builder.OpenElement(2, "div");
        __builder.AddAttribute(3, "class", "en-tete-texte");
        __builder.OpenElement(4, "h1");
        __builder.AddAttribute(5, "class", "grand-titre");
        __builder.AddContent(6, Titre);
        __builder.CloseElement();
        // Only null leaves out the subtitle; an empty string still renders an empty paragraph.
        if (SousTitre != null)
        {
            __builder.OpenElement(7, "p");
            __builder.AddAttribute(8, "class", "en-tete-sous");
            __builder.AddContent(9, SousTitre);
            __builder.CloseElement();
        }
        __builder.CloseElement();
        // The actions wrapper is emitted only when child content is given, so headers without
        // actions carry no empty container.
        if (ChildContent != null)
        {
            __builder.OpenElement(10, "div");
            __builder.AddAttribute(11, "class", "en-tete-actions");
            __builder.AddContent(12, ChildContent);
            __builder.CloseElement();
        }
        __builder.CloseElement();
    }
}
