using garnevan.sydario.com.Components.Grimoire;
using garnevan.sydario.com.Services.Api;
using garnevan.sydario.com.Services;
using Microsoft.AspNetCore.Components;

namespace garnevan.sydario.com.Components.Pages;

/// <summary>Le Census de l'application : qui l'a, et où on en est.
/// Les chiffres viennent du chef Census, assemblés ailleurs — l'écran ne sait
/// que les afficher. La remise à zéro demande d'écrire une phrase et le mot de
/// passe du compte — et le serveur fait une sauvegarde complète
/// d'abord, sans laquelle les statistiques ne seraient plus qu'un souvenir.</summary>
[Route("/admin/app")]
public partial class AdminApplication : PageGrimoire, IAsyncDisposable
{
    private StatistiquesApp? _s;
    private DateTime _lu;

    // Le chiffre est vivant mais la page peut rester ouverte des heures : on le
    // relit toute seule, dans l'attente.
    private System.Threading.Timer? _minuterie;

    // Les versions que les apps annoncent, et la version minimale : réglable ici,
    // sans publier. Vide = aucune mise à jour forcée (état d'origine).
    private VersionsOuvertes? _versions;
    private bool _minimaleTouchee;
    private string _minimale = "";

    // La remise à zéro passe par trois étapes distinctes : une demande en direct
    // porterait trop facilement la main — le plus petit geste ouvrirait tout.
    private const string PhraseRemise = "EFFACER LES STATS";
    private int _etapeRemise;
    private string _motDePasse = "", _phrase = "";
    private bool _deconnecterTout;

    /// <summary>La version de l'app qu'on enregistre — ou rien, pour supprimer
    /// la règle. Le serveur normalise et répond avec la valeur retenue : c'est
    /// celle qu'on verse dans le champ. La moindre erreur (« 3.1.x », « abc »)
    /// arrive dans le bandeau sans toucher ce que l'app impose déjà — sur un
    /// Release, une règle mal formée surprendrait tout le monde d'un coup.</summary>
    private async Task RegleMinimale()
    {
        // Set before the call so a failed save keeps the typed value through the reload. It is
        // cleared only once the server has accepted a value.
        _minimaleTouchee = true;
        string voulue = _minimale.Trim();
        string? enregistree = null;
        if (await Agir(async () => enregistree = await Api.RegleVersionMinimaleAsync(voulue),
            voulue.Length == 0
                ? T.X("Aucune mise à jour obligatoire.")
                : T.F("Version minimale : {0}. Les apps plus vieilles se mettront à jour toutes seules.", voulue)))
        {
            // The normalized value from the server replaces the input, and null clears it.
            _minimale = enregistree ?? "";
            _minimaleTouchee = false;
            await RechargerAsync();
        }
    }

    protected override async Task ChargerAsync()
    {
        // Without full admin rights nothing is loaded and no timer is started.
        if (Moi?.Admin != "complet") return;
        // Census et Sanctum cachent chacun leurs appels un court instant : on
        // force le réseau, sinon Relire rendrait les mêmes chiffres.
        using (ApiBriberixHttp.ForcerReseau()) _s = await Api.StatistiquesAppAsync();
        try
        {
            using (ApiBriberixHttp.ForcerReseau()) _versions = await Api.VersionsOuvertesAsync();
            // The stored minimum overwrites the field only while the admin has no unsaved edit
            // there, so the 30-second refresh never wipes what is being typed.
            if (!_minimaleTouchee) _minimale = _versions.VersionMinimale ?? "";
        }
        catch (ApiErreur) { _versions = null; } // un relais absent se montre « bientôt », pas une erreur sale
        _lu = DateTime.Now;
        // Created only once, because ChargerAsync runs again on every reload and a second timer
        // would double the refreshes. The callback runs on a pool thread, so InvokeAsync brings
        // the reload and redraw back onto the component's renderer.
        _minuterie ??= new System.Threading.Timer(_ => InvokeAsync(async () => { await Relire(); StateHasChanged(); }),
            null, TimeSpan.FromSeconds(30), TimeSpan.FromSeconds(30));
    }

    private Task Relire() => RechargerAsync();

    private void FermerRemise()
    {
        _etapeRemise = 0; _motDePasse = ""; _phrase = ""; _deconnecterTout = false;
    }

    private async Task Remettre()
    {
        // Exact, case-sensitive match. Anything else silently does nothing.
        if (_phrase != PhraseRemise) return;
        RemiseAZero? resultat = null;
        if (await Agir(async () => resultat = await Api.RemettreStatistiquesAZeroAsync(_motDePasse, _deconnecterTout), null))
        {
            // The server reports erased rows per table, and these are added up: {a: 3, b: 2} gives
            // 5. A missing result or dictionary shows 0.
            int efface = resultat?.Efface?.Values.Sum() ?? 0;
            FermerRemise();
            Info = T.F("Statistiques remises à zéro : {0} ligne(s) effacée(s).", efface)
                + (resultat?.Sauvegarde is { } sauvegarde ? " " + T.F("Sauvegarde : {0}.", sauvegarde) : "");
            await RechargerAsync();
        }
        else _motDePasse = "";   // un mot de passe faux ne se redemande pas tout seul
    }

    /// <summary>Les statistiques sous la forme que l'écran affiche : un libellé,
    /// le chiffre, et ce qui va avec quand il y en a un.</summary>
    private static IEnumerable<(string Libelle, string Valeur, string? Detail)> Chiffres(StatistiquesApp s) =>
    [
        (T.X("ouvertes maintenant"), s.OuvertesMaintenant.ToString(), T.F("{0} compte(s) connecté(s)", s.ComptesConnectesMaintenant)),
        ("installations", s.Installations.ToString(), s.Developpement > 0 ? T.F("dont {0} en développement", s.Developpement) : null),
        (T.X("actives 24 h"), s.Actives24h.ToString(), T.F("{0} sur 7 jours", s.Actives7j)),
        (T.X("comptes avec l'app"), s.ComptesAvecApp.ToString(), T.F("{0} session(s) active(s)", s.SessionsActives)),
        (T.X("ouvertures au total"), s.OuverturesTotal.ToString(), null),
    ];

    public async ValueTask DisposeAsync()
    {
        _minuterie?.Dispose();
        await ValueTask.CompletedTask;
    }
}
