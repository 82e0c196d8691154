using Microsoft.AspNetCore.Components;
using garnevan.sydario.com.Services;
using garnevan.sydario.com.Services.Api;

namespace garnevan.sydario.com.Components.Grimoire;

/// <summary>
/// Entrée du recours, dans le grimoire du joueur mesuré : la mesure
/// dite en clair, et un bouton plume vers la page d'appel.
/// </summary>
public partial class EntreeAppel : ComponentBase
{
    [Parameter] public bool EnCarte { get; set; }

    [Inject] private IApiBriberix Api { get; set; } = default!;

    private MesureAppel? _mesure;

    protected override async Task OnInitializedAsync()
    {
        // Any ApiErreur leaves _mesure null, as before loading; other exceptions are not caught
        // here.
        try { _mesure = (await Api.AppelAsync()).Mesure; }
        catch (ApiErreur) { _mesure = null; }
    }
}
