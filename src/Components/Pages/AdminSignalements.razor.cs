/*
 * Loads the list of reports through the API and tracks a typed decision per report id in a
 * dictionary. If loading throws an ApiErreur with code "bientot", the page sets a flag instead of
 * a list. Deciding sends the trimmed text, or null when empty, and a status-specific message. On
 * success it drops that draft and reloads.
 */
using garnevan.sydario.com.Components.Grimoire;
using garnevan.sydario.com.Services;
using garnevan.sydario.com.Services.Api;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Routing;
using Microsoft.AspNetCore.Components.Web;

namespace garnevan.sydario.com.Components.Pages;

/// <summary>Censura : suivi des signalements venant de vrais matchs.</summary>
public partial class AdminSignalements : PageGrimoire
{
    private IReadOnlyList<SignalementMatch> _liste = [];
    private readonly Dictionary<long, string> _decisions = [];
    private string _filtre = "ouverts";
    private bool _bientot;

    private static IReadOnlyList<(string Valeur, string Libelle)> Filtres =>
    [
        ("ouverts", T.X("À regarder")),
        ("decides", T.X("Décidés")),
        ("tous", T.X("Tous")),
    ];

    protected override async Task ChargerAsync()
    {
        // Reset on every load so a later successful reload clears the "bientot" state.
        _bientot = false;
        try
        {
            _liste = await Api.SignalementsAdminAsync();
        }
        catch (ApiErreur e) when (e.Code == "bientot")
        {
            _bientot = true;
        }
    }

    private string Decision(long id) => _decisions.GetValueOrDefault(id, "");

    /// <summary>
    /// A null change value is stored as an empty string.
    /// </summary>
    private void Ecrire(long id, ChangeEventArgs e) => _decisions[id] = e.Value?.ToString() ?? "";

    private async Task Decider(long id, string statut)
    {
        string decision = Decision(id).Trim();
        // Any status other than "fonde" or "rejete" gets the "en examen" message.
        string message = statut switch
        {
            "fonde" => T.X("Signalement fondé : la décision est envoyée."),
            "rejete" => T.X("Signalement rejeté : la décision est envoyée."),
            _ => T.X("Marqué « en examen »."),
        };
        if (await Agir(() => Api.DeciderSignalementAsync(
                id, statut, decision.Length > 0 ? decision : null), message))
        {
            // Cleared only after success, so text typed before a failed call is kept.
            _decisions.Remove(id);
            await RechargerAsync();
        }
    }
}
