/*
 * Draws up to two decorative image layers for a team page from the team detail it receives: a
 * fixed background and a wide banner. Each layer is a div hidden from assistive technology that
 * wraps the Media component. Each layer is skipped when its URL is null or empty, so a team with
 * neither URL renders nothing.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace garnevan.sydario.com.Components.Grimoire;

/// <summary>Bannière large en haut de la page équipe.</summary>
public class BanniereEquipe : ComponentBase
{
    /// <summary>
    /// Must be set before rendering, because BuildRenderTree reads Fond and Banniere with no null
    /// check on Equipe itself.
    /// </summary>
    [Parameter, EditorRequired] public garnevan.sydario.com.Services.Api.EquipeDetail Equipe { get; set; } = default!;

    /// <summary>Image de fond fixe derrière tout le contenu de la page (équipe).</summary>
    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        if (!string.IsNullOrEmpty(Equipe.Fond))
        {
            // The two blocks use separate sequence numbers (0–4 and 5–10), so the render diff can
            // match each block across renders whether or not the other is present.
            __builder.OpenElement(0, "div");
            __builder.AddAttribute(1, "class", "fond-equipe");
            __builder.AddAttribute(2, "aria-hidden", "true");
            __builder.OpenComponent<Media>(3);
            __builder.AddComponentParameter(4, "Url", Equipe.Fond);
            __builder.CloseComponent();
            __builder.CloseElement();
        }
        if (!string.IsNullOrEmpty(Equipe.Banniere))
        {
            __builder.OpenElement(5, "div");
            __builder.AddAttribute(6, "class", "banniere-equipe");
            __builder.AddAttribute(7, "aria-hidden", "true");
            __builder.OpenComponent<Media>(8);
            __builder.AddComponentParameter(9, "Url", Equipe.Banniere);
            // Only the banner is given a Position; the background layer relies on whatever default
            // Media uses.
            __builder.AddComponentParameter(10, "Position", "center 30%");
            __builder.CloseComponent();
            __builder.CloseElement();
        }
    }
}
