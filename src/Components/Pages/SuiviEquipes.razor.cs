using garnevan.sydario.com.Components.Grimoire;
using garnevan.sydario.com.Services;
using garnevan.sydario.com.Services.Api;
using Microsoft.AspNetCore.Components;

namespace garnevan.sydario.com.Components.Pages;

/// <summary>
/// Le manager voit, pour ses équipes, où en est chaque joueur dans sa fiche
/// (ce qui manque) et peut envoyer un rappel.
/// </summary>
public partial class SuiviEquipes : PageGrimoire
{
    [Inject] private NavigationSite Site { get; set; } = null!;

    private IReadOnlyList<SuiviEquipe> _equipes = Array.Empty<SuiviEquipe>();
    private bool _bientot;

    protected override async Task ChargerAsync()
    {
        // Reset first, so a "bientot" answer from an earlier load doesn't stick once the call
        // succeeds.
        _bientot = false;
        try { _equipes = await Api.SuiviManagerAsync(); }
        catch (ApiErreur e) when (e.Code == "bientot") { _bientot = true; }
    }

    /// <summary>
    /// A null RelanceLe is never recent; a reminder sent 11 hours ago counts, one 13 hours ago
    /// doesn't.
    /// </summary>
    private static bool RelanceRecente(SuiviJoueur j) =>
        j.RelanceLe is { } d && DateTimeOffset.UtcNow - d < TimeSpan.FromHours(12);

    private async Task Relancer(SuiviEquipe eq, SuiviJoueur j)
    {
        // Reload only when Agir reports success.
        if (await Agir(() => Api.RelancerJoueurAsync(eq.Equipe.Id, j.Joueur.Id), T.F("Rappel envoyé à {0}.", j.Joueur.Nom)))
            await RechargerAsync();
    }
}
