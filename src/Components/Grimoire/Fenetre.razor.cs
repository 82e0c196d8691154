/*
 * Shows a modal dialog only while Ouverte is true. A click on the backdrop invokes SurFermeture,
 * but the component never changes Ouverte itself, so the parent has to set it to false in that
 * callback for the dialog to actually close.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace garnevan.sydario.com.Components.Grimoire;

/// <summary>Une petite surface posée par-dessus la page calme ; un clic sur
/// le fond la ferme.</summary>
public class Fenetre : ComponentBase
{
    [Parameter] public bool Ouverte { get; set; }
    [Parameter] public string Rubrique { get; set; } = "Nota bene";
    [Parameter] public string Titre { get; set; } = "";
    [Parameter] public RenderFragment? ChildContent { get; set; }
    [Parameter] public EventCallback SurFermeture { get; set; }

    private Task Fermer() => SurFermeture.InvokeAsync();

    protected override void BuildRenderTree(RenderTreeBuilder b)
    {
        // When closed, nothing is emitted, not even the backdrop, so ChildContent is not rendered
        // at all.
        if (!Ouverte) return;
        b.OpenElement(0, "div");
        b.AddAttribute(1, "class", "fenetre-fond");
        b.AddAttribute(2, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Fermer));
        b.OpenElement(3, "div");
        b.AddAttribute(4, "class", "fenetre cadre");
        b.AddAttribute(5, "role", "dialog");
        b.AddAttribute(6, "aria-modal", "true");
        b.AddAttribute(7, "aria-label", Titre);
        // This stops clicks inside the dialog from bubbling up to the backdrop's handler, which
        // would otherwise close the dialog on any inner click.
        b.AddEventStopPropagationAttribute(8, "onclick", true);
        b.OpenElement(9, "h2");
        b.AddAttribute(10, "class", "titre");
        b.AddContent(11, Titre);
        b.CloseElement();
        b.AddContent(13, ChildContent);
        b.CloseElement();
        b.CloseElement();
    }
}
