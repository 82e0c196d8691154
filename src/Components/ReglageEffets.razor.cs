using garnevan.sydario.com.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.JSInterop;

namespace garnevan.sydario.com.Components;

/// <summary>
/// S'assure que, sur chaque page, l'interface reflète le réglage d'animations
/// enregistré — y compris sur la première page, avant toute action.
///
/// Sans cela, l'interface n'apprendrait le réglage qu'au moment où on l'inscrit,
/// et la première page s'afficherait en ignorant l'option choisie.
/// </summary>
public class ReglageEffets : ComponentBase, IDisposable
{
    [Inject] private IJSRuntime JS { get; set; } = null!;
    [Inject] private Parametres Reglages { get; set; } = null!;

    protected override void OnInitialized() => Reglages.Modifies += SurReglages;

    /// <summary>
    /// JS interop is called only after the first render. Later changes arrive through Modifies.
    /// </summary>
    protected override async Task OnAfterRenderAsync(bool premiere)
    {
        if (premiere)
            await Regler();
    }

    private async Task Regler()
    {
        try
        {
            await JS.InvokeVoidAsync("grimoireEffets.regler", Reglages.EffetsReduits);
            // La police, le thème et la langue sont eux aussi remis à l'ouverture.
            await JS.InvokeVoidAsync("grimoireAffichage.police", Reglages.Police);
            await JS.InvokeVoidAsync("grimoireAffichage.theme", Reglages.Theme);
            await JS.InvokeVoidAsync("grimoireAffichage.langue", T.Langue);
            // True only for exactly "fenetre-sans-bordure". Every other window mode sends false.
            await JS.InvokeVoidAsync("grimoireAffichage.sansBordure", Reglages.ModeFenetre == "fenetre-sans-bordure");
        }
        catch (JSException) { /* sans interface (tests) : sans effet */ }
    }

    /// <summary>
    /// The returned task is not awaited. Regler runs on the renderer's context.
    /// </summary>
    private void SurReglages() => InvokeAsync(Regler);

    public void Dispose() => Reglages.Modifies -= SurReglages;
}
