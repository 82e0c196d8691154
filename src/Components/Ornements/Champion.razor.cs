/*
 * Renders a champion portrait as a square, lazily loaded img, taking its address and display name
 * from the injected DataDragon service by Id.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace garnevan.sydario.com.Components.Ornements;

public class Champion : ComponentBase
{
    [Parameter, EditorRequired] public string Id { get; set; } = "";
    [Parameter] public int Taille { get; set; } = 40;
    [Parameter] public string? Classe { get; set; }
    [Inject] private Services.DataDragon Dd { get; set; } = default!;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "img");
        builder.AddAttribute(1, "class", $"champion {Classe}");
        builder.AddAttribute(2, "src", Dd.ImageChampion(Id));
        // The looked-up name serves as both alt text and hover title.
        builder.AddAttribute(3, "alt", Dd.Nom(Id));
        builder.AddAttribute(4, "title", Dd.Nom(Id));
        // Taille drives both dimensions, so the image is always square, 40 by default.
        builder.AddAttribute(5, "width", Taille);
        builder.AddAttribute(6, "height", Taille);
        builder.AddAttribute(7, "loading", "lazy");
        builder.CloseElement();
    }
}
