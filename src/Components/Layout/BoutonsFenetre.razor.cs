using Microsoft.AspNetCore.Components;
using garnevan.sydario.com.Services;

namespace garnevan.sydario.com.Components.Layout;

/// <summary>
/// Réduire / fermer dans le coin, en boutons natifs. Rendu seulement dans les modes sans bordure.
/// </summary>
public partial class BoutonsFenetre : ComponentBase, IDisposable
{
    [Inject] private Parametres Reglages { get; set; } = null!;

    /// <summary>
    /// Subscribing here and unsubscribing in Dispose keeps the two paired for the component's whole
    /// lifetime.
    /// </summary>
    protected override void OnInitialized() => Reglages.Modifies += SurChange;
    private void SurChange() => InvokeAsync(StateHasChanged);
    /// <summary>
    /// Unsubscribing stops the injected service from holding and re-rendering a disposed component.
    /// </summary>
    public void Dispose() => Reglages.Modifies -= SurChange;
}
