using Microsoft.AspNetCore.Components;
using garnevan.sydario.com.Services;
using garnevan.sydario.com.Services.Api;

namespace garnevan.sydario.com.Components.Layout;

/// <summary>
/// Activité des mises à jour : jauge pendant le téléchargement, bouton une fois prêt, et lien
/// vers les notes de version.
/// </summary>
public partial class EtatMiseAJour : ComponentBase, IDisposable
{
    [Inject] private MisesAJour MiseAJour { get; set; } = null!;

    protected override void OnInitialized() => MiseAJour.Change += SurChange;
    /// <summary>
    /// InvokeAsync routes the re-render through the renderer, so the update service can raise
    /// Change from any thread.
    /// </summary>
    private void SurChange() => InvokeAsync(StateHasChanged);
    /// <summary>
    /// Detaches from the update service when the component goes away.
    /// </summary>
    public void Dispose() => MiseAJour.Change -= SurChange;
}
