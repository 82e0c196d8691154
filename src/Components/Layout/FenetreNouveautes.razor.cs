using garnevan.sydario.com.Services;
using garnevan.sydario.com.Services.Api;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;

namespace garnevan.sydario.com.Components.Layout;

/// <summary>
/// Présente les nouveautés et invite à faire une suggestion après la mise à jour — une seule fois
/// par version : une fenêtre affichée à chaque ouverture deviendrait de la publicité et se ferait fermer.
/// </summary>
public partial class FenetreNouveautes : ComponentBase, IDisposable
{
    [Inject] private Parametres Reglages { get; set; } = null!;
    [Inject] private IApiBriberix Api { get; set; } = null!;
    [Inject] private MisesAJour MiseAJour { get; set; } = null!;

    private LibelleVersion.Changements? _changements;
    private string? _libelle, _version, _erreur;
    private bool _envoi, _merci, _focus;
    private ElementReference _fenetre;
    private string _idee = "";

    protected override void OnInitialized()
    {
        MiseAJour.Change += SurChange;
        // At startup, this shows the running version's local notes, but only if that version was
        // never marked as seen.
        if (!LibelleVersion.Meme(Reglages.NouveautesVues, IntegriteApp.Version)
            && LibelleVersion.NouveautesLocales is { } c)
            Ouvrir(c, IntegriteApp.Version, LibelleVersion.Libelle);
    }

    private void SurChange() => InvokeAsync(() =>
    {
        // It opens only when no window is showing, the ready update is the latest published
        // version, its notes exist, and they were not seen.
        if (_changements is null && MiseAJour.EtatActuel == MisesAJour.Etat.Prete && MiseAJour.VersionPrete is { } v
            && LibelleVersion.Meme((string?)LibelleVersion.Derniere?["version"], v)
            && !LibelleVersion.Meme(Reglages.NouveautesVues, v)
            && LibelleVersion.NouveautesDerniere is { } c)
            Ouvrir(c, v, LibelleVersion.LibelleDe(v)!);
    });

    private void Ouvrir(LibelleVersion.Changements c, string version, string libelle)
    {
        (_changements, _version, _libelle) = (c, version, libelle);
        _focus = true;
        StateHasChanged();
    }

    // Le focus passe dans la fenêtre à l'ouverture, pour qu'Échap la ferme.
    protected override async Task OnAfterRenderAsync(bool premier)
    {
        // _focus is cleared before the await so later renders don't steal focus again. A focus
        // failure is ignored, and the window still works.
        if (_focus && _changements is not null) { _focus = false; try { await _fenetre.FocusAsync(); } catch (InvalidOperationException) { } }
    }

    private void Touche(KeyboardEventArgs e) { if (e.Key == "Escape") Fermer(); }

    // Ne revient pas au prochain démarrage.
    private void Fermer()
    {
        // Closing saves the shown version as seen. If no version was set, nothing is saved.
        if (_version is not null) { Reglages.NouveautesVues = _version; Reglages.Enregistrer(); }
        _changements = null;
    }

    private async Task Envoyer()
    {
        // The previous error is cleared before each attempt, and _envoi is reset in finally even
        // on failure. Only ApiErreur is shown; other exceptions propagate.
        _envoi = true; _erreur = null;
        try
        {
            // The subject falls back to the current app label when the window has none.
            await Api.EnvoyerRetourAsync(_idee.Trim(), [], "idee", $"Nouveautés {_libelle ?? LibelleVersion.Libelle}");
            _merci = true; _idee = "";
        }
        catch (ApiErreur e) { _erreur = e.Message; }
        finally { _envoi = false; }
    }

    public void Dispose() => MiseAJour.Change -= SurChange;
}
