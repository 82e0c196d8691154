using garnevan.sydario.com.Services;
using Microsoft.AspNetCore.Components;

namespace garnevan.sydario.com.Components;

/// <summary>
/// Relaie les demandes d'ouverture d'un écran venant de l'enseigne. Ne rend rien :
/// il écoute, sans rien montrer, et ramène à l'accueil avant d'ouvrir l'écran demandé.
/// </summary>
public class RelaisLiens : ComponentBase, IDisposable
{
    [Inject] private NavigationSite Site { get; set; } = null!;
    [Inject] private NavigationManager Navigation { get; set; } = null!;

    /// <summary>
    /// Demande is a static event, so the unsubscription in Dispose is what lets this component be
    /// released.
    /// </summary>
    protected override void OnInitialized() => LiensApp.Demande += Ouvrir;

    private void Ouvrir(string ecran) => InvokeAsync(() =>
    {
        // Return home first, then navigate to the requested screen.
        Site.RevenirAccueil();
        Navigation.NavigateTo(ecran);
    });

    public void Dispose() => LiensApp.Demande -= Ouvrir;
}
