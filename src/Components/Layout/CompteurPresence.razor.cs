using Microsoft.AspNetCore.Components;
using garnevan.sydario.com.Components.Ornements;
using garnevan.sydario.com.Services;

namespace garnevan.sydario.com.Components.Layout;

/// <summary>
/// Compteur de présence — n'apparaît que lorsque la session connaît la présence.
/// « En ligne » = connectés ; « actifs » = actifs.
/// </summary>
public partial class CompteurPresence : ComponentBase, IDisposable
{
    [Inject] private SessionBriberix Session { get; set; } = null!;

    protected override void OnInitialized() => Session.PresenceChange += SurChange;
    /// <summary>
    /// InvokeAsync moves the re-render onto the renderer, whichever thread raises PresenceChange.
    /// </summary>
    private void SurChange() => InvokeAsync(StateHasChanged);
    /// <summary>
    /// Without this, the session keeps a reference to the component and still calls it after
    /// disposal.
    /// </summary>
    public void Dispose() => Session.PresenceChange -= SurChange;
}
