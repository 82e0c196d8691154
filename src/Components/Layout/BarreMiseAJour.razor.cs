using garnevan.sydario.com.Services;
using Microsoft.AspNetCore.Components;

namespace garnevan.sydario.com.Components.Layout;

/// <summary>
/// Le liseré de mise à jour : rien quand il n'y a rien à dire, sinon le téléchargement
/// en cours, la mise à jour prête ou l'état à jour, la version nommée via LibelleVersion.
/// </summary>
public partial class BarreMiseAJour : IDisposable
{
    [Inject] private MisesAJour MiseAJour { get; set; } = null!;

    protected override void OnInitialized()
    {
        MiseAJour.Change += SurChange;
    }

    /// <summary>
    /// Change may be raised outside the renderer's context, so InvokeAsync brings the re-render
    /// back onto it.
    /// </summary>
    private void SurChange() => InvokeAsync(StateHasChanged);

    public void Dispose()
    {
        // Unsubscribing keeps the service from re-rendering a component that is already disposed.
        MiseAJour.Change -= SurChange;
    }
}
