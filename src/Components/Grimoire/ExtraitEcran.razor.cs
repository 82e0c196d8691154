using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using garnevan.sydario.com.Components.Layout;
using garnevan.sydario.com.Services;
using garnevan.sydario.com.Services.Api;

namespace garnevan.sydario.com.Components.Grimoire;

/// <summary>Une page d'écran inscrite dans les extraits est incorporée pour
/// tenir un bloc de sa propre page, telle qu'elle est, déjà câblée : le code
/// de la fonctionnalité reste unique, le document hôte ne se construit qu'une
/// fois. Un domaine pas encore distribué tient sa place comme partout.</summary>
public class ExtraitEcran : ComponentBase
{
    /// <summary>
    /// Names the screen to embed; a name that PageIntegrable does not resolve to a page gets the
    /// note below instead of the page.
    /// </summary>
    [Parameter, EditorRequired] public string Source { get; set; } = "";
    [Parameter, EditorRequired] public string Bloc { get; set; } = "";
    [Inject] private IApiBriberix Api { get; set; } = null!;

    private Type? Page => EcransApp.PageIntegrable(Source);

    protected override void BuildRenderTree(RenderTreeBuilder b)
    {
        // Page is resolved again on every read, so it is taken once here and the same type serves
        // both the check and DynamicComponent.
        var page = Page;
        if (page is null)
        {
            // Sequence numbers 15 to 17 stay apart from those of the frame below, since either
            // branch can render at this position.
            b.OpenElement(15, "p");
            b.AddAttribute(16, "class", "vide");
            b.AddContent(17, T.X("Cet élément ne peut pas être montré ici : remets-le dans sa page."));
            b.CloseElement();
            return;
        }

        b.OpenElement(0, "div");
        b.AddAttribute(1, "class", "extrait-corps");
        b.AddAttribute(2, "data-extrait-source", Source);
        b.AddAttribute(3, "data-extrait-bloc", Bloc);
        // Only a source listed among the server screens can be held back; any other page renders
        // at once.
        if (EcransApp.EcransServeur.TryGetValue(Source, out var serveur) && Api.DomaineBientot(serveur.Famille))
        {
            b.OpenComponent<Bientot>(4);
            b.AddComponentParameter(5, "Titre", serveur.Titre);
            b.AddComponentParameter(6, "Site", serveur.Lien);
            b.CloseComponent();
        }
        else
        {
            // The boundary confines a failure of the embedded page to this block, leaving the host
            // document standing.
            b.OpenComponent<LimiteErreur>(7);
            b.AddAttribute(8, "ChildContent", (RenderFragment)(corps =>
            {
                corps.OpenComponent<DynamicComponent>(9);
                corps.AddComponentParameter(10, "Type", page);
                corps.CloseComponent();
            }));
            b.AddAttribute(11, "ErrorContent", (RenderFragment<Exception>)(_ => erreur =>
            {
                erreur.OpenElement(12, "p");
                erreur.AddAttribute(13, "class", "vide");
                erreur.AddContent(14, T.X("Cet élément a rencontré une erreur : ouvre sa page."));
                erreur.CloseElement();
            }));
            b.CloseComponent();
        }
        b.CloseElement();
    }
}
