/*
 * Loads the player's Ironman teams at start, then runs creation, joining, leaving, dissolving,
 * member removal and conversion of the site team through the API. Each of these actions goes
 * through Faire, which blocks overlapping calls with _occupe, clears the messages, replaces _mes
 * with the returned page and passes it to the parent through SurChangement. Creation and joining
 * clear their input fields only when Faire reports success. Copier writes an invite code to the
 * clipboard through JS interop.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.JSInterop;
using garnevan.sydario.com.Services;
using garnevan.sydario.com.Services.Api;

namespace garnevan.sydario.com.Components.Grimoire;

/// <summary>
/// Les équipes Ironman. La création crée une vraie équipe de tournoi : on
/// choisit son format (2v2 à 5v5), et on donne le code aux coéquipiers.
/// </summary>
public partial class EquipesIronman : ComponentBase
{
    private MesEquipesIronman? _mes;
    private EquipeIronmanDepuisSite? _resultat;
    /// <summary>
    /// Set instead of _erreur when the initial load fails with the error code "bientot".
    /// </summary>
    private bool _bientot;
    private bool _occupe;
    private string? _erreur;
    private string? _info;

    private string _nom = "";
    private string _tag = "";
    private string _format = "5v5";
    private string _code = "";

    [Inject] private IJSRuntime Js { get; set; } = default!;
    [Inject] private IApiBriberix Api { get; set; } = default!;

    [Parameter] public long? MoiId { get; set; }
    [Parameter] public EventCallback<MesEquipesIronman> SurChangement { get; set; }

    protected override async Task OnInitializedAsync()
    {
        try { _mes = await Api.MesEquipesIronmanAsync(); }
        catch (ApiErreur e) when (e.Code == "bientot") { _bientot = true; }
        catch (ApiErreur e) { _erreur = e.Message; }
    }

    private async Task<bool> Faire(Func<Task<MesEquipesIronman>> action, string succes)
    {
        // A second click while a call is running returns false at once, so callers keep their
        // inputs.
        if (_occupe) return false;
        _occupe = true; _erreur = null; _info = null;
        try
        {
            var page = await action();
            // A page without Conditions keeps the previous ones, and a null team list becomes an
            // empty array.
            _mes = new MesEquipesIronman(
                page.Conditions ?? _mes?.Conditions, page.Equipes ?? Array.Empty<EquipeIronman>());
            _info = succes;
            await SurChangement.InvokeAsync(_mes);
            return true;
        }
        catch (ApiErreur e) { _erreur = e.Message; return false; }
        finally { _occupe = false; }
    }

    private Task Retirer(EquipeIronman e, MembreEquipeIronman j)
        => Faire(() => Api.RetirerJoueurEquipeIronmanAsync(e.Id, j.Id),
            T.F("{0} est retiré de l'équipe.", j.Nom));

    private Task Quitter(EquipeIronman e)
        => Faire(() => Api.QuitterEquipeIronmanAsync(e.Id), T.X("Tu as quitté l'équipe."));

    private Task Dissoudre(EquipeIronman e)
        => Faire(() => Api.DissoudreEquipeIronmanAsync(e.Id), T.X("L'équipe est dissoute."));

    private async Task Creer()
    {
        var nom = _nom.Trim(); var tag = _tag.Trim();
        if (await Faire(() => Api.CreerEquipeIronmanAsync(new NouvelleEquipeIronman(nom, tag, _format)),
            T.F("L'équipe {0} est créée. Donne le code à tes coéquipiers.", nom)))
        {
            _nom = ""; _tag = "";
        }
    }

    private async Task Rejoindre()
    {
        var code = _code.Trim();
        if (await Faire(() => Api.RejoindreEquipeIronmanAsync(code), T.X("Tu fais partie de l'équipe.")))
            _code = "";
    }

    /// <summary>
    /// Le capitaine transforme son équipe du site en équipe Ironman, avec tous
    /// les joueurs qui remplissent les conditions.
    /// </summary>
    private async Task DepuisMonEquipe()
    {
        EquipeIronmanDepuisSite? resultat = null;
        // The lambda stores the API result in the captured local, and _resultat takes it only
        // after Faire succeeds.
        if (await Faire(async () =>
        {
            resultat = await Api.EquipeIronmanDepuisMonEquipeAsync("5v5");
            // Null conditions here make Faire keep those already shown.
            return new MesEquipesIronman(null, resultat.Equipes);
        }, T.X("Ton équipe est maintenant une équipe Ironman 5v5.")))
        {
            _resultat = resultat;
        }
    }

    private async Task Copier(string code)
    {
        try
        {
            // If the clipboard call throws a JSException, the code is shown in the info message
            // instead.
            await Js.InvokeVoidAsync("navigator.clipboard.writeText", code);
            _info = T.X("Code copié.");
        }
        catch (JSException) { _info = T.F("Code : {0}", code); }
    }
}
