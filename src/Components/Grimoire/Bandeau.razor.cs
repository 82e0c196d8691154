using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace garnevan.sydario.com.Components.Grimoire;

/// <summary>
/// Message d'état d'une page : une action qui a échoué, ou un résultat positif à
/// signaler. N'affiche rien s'il est vide — la page n'a rien à dire.
/// </summary>
public class Bandeau : ComponentBase
{
    /// <summary>Erreur d'une action : une requête refusée, un bouton qui n'a rien atteint.</summary>
    [Parameter] public string? Erreur { get; set; }

    /// <summary>Message positif : une action réussie.</summary>
    [Parameter] public string? Info { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        // When both messages are set, only the error shows. Its alert role is announced at once,
        // while the info's status role waits its turn.
        if (!string.IsNullOrEmpty(Erreur))
        {
            __builder.OpenElement(0, "p");
            __builder.AddAttribute(1, "class", "bandeau erreur"); __builder.AddAttribute(2, "role", "alert");
            __builder.AddContent(3, Erreur);
            __builder.CloseElement();
        }
        else if (!string.IsNullOrEmpty(Info))
        {
            __builder.OpenElement(4, "p");
            __builder.AddAttribute(5, "class", "bandeau info"); __builder.AddAttribute(6, "role", "status");
            __builder.AddContent(7, Info);
            __builder.CloseElement();
        }
    }
}
