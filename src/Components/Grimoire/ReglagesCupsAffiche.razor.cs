/*
 * Loads the cup states and the admin poster list once, then lets an admin change a cup's setting
 * or put an item on or off the poster. Both changes run through Agir, which allows one action at a
 * time, clears old messages and ends with either a success text or the API error message.
 */
namespace garnevan.sydario.com.Components.Grimoire;

using garnevan.sydario.com.Services;
using garnevan.sydario.com.Services.Api;

using Microsoft.AspNetCore.Components;

/// <summary>
/// Les réglages des <b>Cups</b> : état, inscriptions et mise à l'affiche.
/// </summary>
public partial class ReglagesCupsAffiche
{
    [Inject]
    private SessionBriberix Session { get; set; } = default!;
    [Inject]
    private IApiBriberix Api { get; set; } = default!;

    private List<EtatCup>? _cups;
    private List<ElementAffiche>? _affiche;
    private string? _erreur, _info;
    private bool _occupe;

    protected override async Task OnInitializedAsync()
    {
        // An ApiErreur with code "bientot" is swallowed silently; if the first call fails, both
        // lists stay null.
        try
        {
            _cups = (await Api.EtatCupsAsync()).ToList();
            _affiche = (await Api.AfficheAdminAsync()).ToList();
        }
        catch (ApiErreur ex) when (ex.Code != "bientot")
        {
            _erreur = ex.Message;
        }
        catch (ApiErreur) { }
    }

    private async Task Agir(Func<Task> action, string succes)
    {
        // A request made while another action runs is dropped, not queued.
        if (_occupe)
            return;
        _occupe = true;
        _erreur = _info = null;
        try
        {
            await action();
            _info = succes;
        }
        catch (ApiErreur ex)
        {
            _erreur = ex.Message;
        }
        finally
        {
            _occupe = false;
        }
    }

    private Task Regler(EtatCup c, ReglageCup reglage) =>
        Agir(async () =>
        {
            var maj = await Api.ReglerCupAsync(c.Cle, reglage);
            // The shown entry is replaced, at its own position, by the state the server returned.
            _cups![_cups.IndexOf(c)] = maj;
            await Session.RelireReferentielAsync();
        }, T.F("{0} : réglage enregistré.", c.Nom));

    private Task Afficher(ElementAffiche a, bool afficher) =>
        Agir(async () =>
        {
            await Api.ReglerAfficheAsync(a.Cle, afficher);
            // The server returns nothing here, so the local copy is rebuilt with only ALAffiche
            // changed.
            _affiche![_affiche.IndexOf(a)] = a with { ALAffiche = afficher };
        }, afficher ? T.F("« {0} » est à l'affiche.", a.Titre) : T.F("« {0} » est retiré de l'affiche.", a.Titre));
}
