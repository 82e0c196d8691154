using Microsoft.AspNetCore.Components;
using garnevan.sydario.com.Components.Grimoire;
using garnevan.sydario.com.Components.Ornements;
using garnevan.sydario.com.Services;
using garnevan.sydario.com.Services.Api;

namespace garnevan.sydario.com.Components.Pages;

/// <summary>La fiche publique d'une confrérie — ce qu'un visiteur voit, et ce qu'il peut lui dire.</summary>
public partial class ConfreriePublique : PageGrimoire
{
    [Parameter] public string Slug { get; set; } = "";

    private EquipeDetail? _equipe;

    /// <summary>
    /// The nested Equipe's value wins when set; otherwise the outer one is used.
    /// </summary>
    private static bool EquipeComplete(EquipeDetail eq) =>
        eq.Equipe.Complete ?? eq.Complete;

    private bool _demande, _message, _demandee;
    private string _texteDemande = "", _texteMessage = "";

    // Être de la confrérie change ce qu'on propose : on la gère, plutôt qu'on ne la rejoint.
    private bool EstMembre =>
        _equipe is { } e && e.Membres.Any(m => m.Joueur.Id == Moi?.Id);

    protected override async Task ChargerAsync() => _equipe = await Api.EquipeAsync(Slug);

    // Quand on arrive d'un autre lieu nommé, page Blazor unique oblige, le composant est réutilisé :
    // il faut alors la nouvelle confrérie, pas l'ancienne.
    protected override async Task OnParametersSetAsync()
    {
        // This reloads only when not already loading and the loaded slug differs. _demandee is
        // reset so "request sent" doesn't carry over to another confraternity.
        if (!Charge && _equipe?.Equipe.Slug != Slug) { _demandee = false; await RechargerAsync(); }
    }

    /// <summary>
    /// Le palier tel qu'il est ressenti — c'est le jeu qui est le jeu du joueur, pas Riot.
    /// </summary>
    private static string Palier(string cle) => cle switch
    {
        "IRON" => T.X("Fer"),
        "BRONZE" => T.X("Bronze"),
        "SILVER" => T.X("Argent"),
        "GOLD" => T.X("Or"),
        "PLATINUM" => T.X("Platine"),
        "EMERALD" => T.X("Émeraude"),
        "DIAMOND" => T.X("Diamant"),
        "MASTER" => T.X("Maître+"),
        "" => "—",
        _ => cle,
    };

    /// <summary>
    /// An empty list shows "—". Each key shows its name, or the key itself when noms is null or has
    /// no entry.
    /// </summary>
    private static string Liste(IReadOnlyList<string> cles, IReadOnlyDictionary<string, string>? noms) =>
        cles.Count == 0 ? "—" : string.Join(", ", cles.Select(c => noms?.GetValueOrDefault(c) ?? c));

    private async Task Demander()
    {
        if (await Agir(() => Api.DemanderARejoindreAsync(_equipe!.Equipe.Id, _texteDemande),
            T.X("Ta demande est envoyée au capitaine.")))
        {
            // After success _demandee stays true until the slug changes.
            _demande = false;
            _demandee = true;
        }
    }

    private async Task Ecrire()
    {
        // The text is cleared only on success, so a failed send keeps the draft.
        if (await Agir(() => Api.EcrireAEquipeAsync(_equipe!.Equipe.Id, _texteMessage),
            T.X("Ta missive est partie.")))
        {
            _message = false;
            _texteMessage = "";
        }
    }
}
