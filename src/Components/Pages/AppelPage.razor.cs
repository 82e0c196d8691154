/*
 * Loads the current appeal view, then sends the trimmed appeal text. When Agir reports success,
 * the page shows the returned view and empties the input.
 */
using garnevan.sydario.com.Components.Grimoire;
using garnevan.sydario.com.Services;
using garnevan.sydario.com.Services.Api;
using Microsoft.AspNetCore.Components;

namespace garnevan.sydario.com.Components.Pages;

/// <summary>La mesure que je subis, puis mon appel devant un humain.</summary>
public partial class AppelPage : PageGrimoire
{
    private VueAppel? _vue;
    private string _texte = "";

    protected override async Task ChargerAsync()
    {
        _vue = await Api.AppelAsync();
    }

    private async Task Envoyer()
    {
        // Set inside the lambda passed to Agir, and read only after success.
        VueAppel? mise = null;
        if (await Agir(async () => mise = await Api.FaireAppelAsync(_texte.Trim()),
            T.X("Ton appel est envoyé.")))
        {
            _vue = mise;
            _texte = "";
        }
    }
}
