using System.Net.Http;
using System.Text.Json;
using System.Threading;
using garnevan.sydario.com.Services.Api;
using Velopack;
using Velopack.Sources;

namespace garnevan.sydario.com.Services;

/// <summary>Mises à jour automatiques (demande du 08/08 face à la 1.2.1 : un correctif ne doit pas obliger à
/// recréer l'installateur ni à tout refaire).</summary>
/// <remarks>Le dossier de téléchargement est lu avec le jeton d'inscription, comme tout le reste de l'app.</remarks>
public sealed class MisesAJour : IDisposable
{
    public const string Flux = "https://tournois.example/app/telechargement/";

    private static readonly TimeSpan Cadence = TimeSpan.FromMinutes(10);
    private static readonly TimeSpan Rappel = TimeSpan.FromHours(2);
    // Compte à rebours, en secondes, avant le redémarrage obligatoire.
    private static readonly int DelaiObligatoire = 30;

    private readonly UpdateManager _gestionnaire;
    private Timer _minuterie;
    private UpdateInfo _prete;
    private int _enCours;
    private bool _fermetureArmee;
    private readonly IApiBriberix _api;

    /// <summary>La mise à jour obligatoire s'arme UNE fois : deux vérifications qui se croisent ne
    /// lancent pas deux compte à rebours ni deux redémarrages.</summary>
    private int _compteArmé;

    private DateTimeOffset _repliLe;

    public MisesAJour(IApiBriberix api)
    {
        _api = api;
        try
        {
            // The token is read through a lambda at each request, so a token renewed after startup
            // is still used.
            var source = new SimpleWebSource(Flux, new TelechargeurAuthentifie(() => _api.Jeton), 30);
            var gestionnaire = new UpdateManager(source);
            // Outside an installed copy the manager stays null, and every public method then does
            // nothing.
            _gestionnaire = gestionnaire.IsInstalled ? gestionnaire : null;
        }
        catch (Exception err) // dev, exécution sans installateur, dossier local indisponible
        { Journal.Noter(err, "Mises à jour : préparation"); }
    }

    /// <summary>Seules les versions installées par l'installateur vérifient les mises à jour.</summary>
    public bool Installee => _gestionnaire is not null;

    public string VersionInstallee => _gestionnaire?.CurrentVersion is { } v ? v.ToString() : null;

    public enum Etat { Rien, Telechargement, Prete, AJour }

    public Etat EtatActuel { get; private set; }
    public int Progression { get; private set; }
    public string VersionCible { get; private set; }
    public string VersionPrete => _prete?.TargetFullRelease.Version.ToString();

    /// <summary>Bandeau replié par « Plus tard » ; il se déplie de nouveau au bout de deux heures.</summary>
    public bool Repliee { get; private set; }

    /// <summary>Une version installée plus ancienne que la version minimale rend la mise à jour obligatoire :
    /// le bandeau refuse « Plus tard », et l'application redémarre seule après un compte à rebours.</summary>
    public bool Obligatoire
    {
        get
        {
            // A copy that is not installed, or whose version is unknown, is never forced to
            // update.
            if (VersionInstallee is not { } v) return false;
            return LibelleVersion.PlusRecente(LibelleVersion.VersionMinimale, v);
        }
    }

    /// <summary>Secondes restantes avant le redémarrage obligatoire.</summary>
    public int? RedemarrageDans { get; private set; }

    public event Action Change;

    /// <summary>
    /// Raised from timer and thread-pool threads, never marshalled here, so subscribers must switch
    /// to their UI thread themselves.
    /// </summary>
    private void Signaler() => Change?.Invoke();

    public void Demarrer()
    {
        if (_gestionnaire is null) return;
        _ = ControlerAuDemarrage();
        // The ??= stops a second call from adding a second timer. The first periodic check runs
        // ten minutes after start, and the startup check covers the time before it.
        _minuterie ??= new Timer(etat => _ = Verifier(), null, Cadence, Cadence);
    }

    private async Task ControlerAuDemarrage()
    {
        await Task.Delay(TimeSpan.FromSeconds(5));
        try
        {
            // The published version is read right after this call, so the call must come first.
            await LibelleVersion.LireServeurAsync(_api.Jeton, TimeSpan.FromSeconds(20));
            var version = (string)LibelleVersion.Derniere?["version"];
            if (version is not null && MemeVersion(version, VersionInstallee))
            {
                EtatActuel = Etat.AJour;
                VersionCible = VersionInstallee;
                Signaler();
                // The "up to date" state shows for six seconds. It is cleared afterwards only if
                // no check changed the state in the meantime.
                await Task.Delay(TimeSpan.FromSeconds(6));
                if (EtatActuel == Etat.AJour) { EtatActuel = Etat.Rien; Signaler(); }
                return;
            }
        }
        catch (Exception err) { Journal.Noter(err, "Mises à jour : version publiée"); }
        // Reached when the versions differ, when no version was published, or after an error.
        await Verifier();
    }

    /// <summary>Par numéros, pas une chaîne qui diffère : le site sert « 2.29.12 », le manifeste « 2.29.12.0 ».
    /// Les suffixes « -… » et « +… » de la version installée sont ignorés.</summary>
    private static bool MemeVersion(string a, string b)
    {
        if (b is null) return false;
        // If the published version does not parse, an exact string comparison decides.
        if (!Version.TryParse(a, out var va) || !Version.TryParse(b.Split('-', '+')[0], out var vb)) return a == b;
        return Normaliser(va) == Normaliser(vb);
    }

    private static Version Normaliser(Version v) => new(v.Major, v.Minor, Math.Max(0, v.Build), Math.Max(0, v.Revision));

    /// <summary>Interroge le dépôt une fois et télécharge la nouvelle version s'il y en a une.</summary>
    private async Task Verifier()
    {
        var gestionnaire = _gestionnaire;
        // Gate taken atomically. A timer tick that overlaps the startup check returns at once
        // instead of downloading twice.
        if (gestionnaire is null || Interlocked.Exchange(ref _enCours, 1) == 1) return;
        try
        {
            // Refreshed even when a version is already ready, so that a newly raised minimum
            // version can arm the forced restart.
            await LibelleVersion.LireServeurAsync(_api.Jeton, TimeSpan.FromSeconds(20));
            if (_prete is not null) // prêt, mais pas appliqué : on ne retourne pas au guichet
            {
                ForcerSiObligatoire();
                // Checked only on each ten-minute tick, so the banner reopens between two and
                // about two hours ten after "Plus tard".
                if (Repliee && DateTimeOffset.Now - _repliLe >= Rappel) { Repliee = false; Signaler(); }
                return;
            }
            var info = await gestionnaire.CheckForUpdatesAsync();
            // Null means no newer release, and the state is left unchanged.
            if (info is null) return;
            var cible = info.TargetFullRelease.Version.ToString();
            EtatActuel = Etat.Telechargement; VersionCible = cible; Progression = 0; Signaler();
            var dernier = -1;
            await gestionnaire.DownloadUpdatesAsync(info, p =>
            {
                Progression = Math.Clamp(p, 0, 100);
                // Progress is signalled only when the whole percentage changes, not on every
                // callback.
                if (Progression != dernier) { dernier = Progression; Signaler(); }
            });
            _prete = info; EtatActuel = Etat.Prete; Progression = 100; Repliee = false; Signaler();
            // Obligatoire, sinon « Plus tard » suffisait à garder la version en cours.
            ForcerSiObligatoire();
        }
        catch (Exception err)
        {
            Journal.Noter(err, "Mises à jour : vérification");
            // The download failed and _prete stays null, so the next tick tries again from
            // scratch.
            if (EtatActuel == Etat.Telechargement) { EtatActuel = Etat.Rien; Signaler(); }
        }
        finally { Interlocked.Exchange(ref _enCours, 0); }
    }

    /// <summary>Quand la version prête est obligatoire : compte à rebours puis redémarrage, armés une seule fois.</summary>
    private void ForcerSiObligatoire()
    {
        // Atomic one-time arming. Overlapping checks share a single countdown.
        if (_prete is null || !Obligatoire || Interlocked.Exchange(ref _compteArmé, 1) == 1) return;
        _ = Task.Run(async () =>
        {
            Repliee = false; // déplié et présent dans toutes les pages : l'occulter masquerait le compte à rebours
            // Counts 30 down to 1, one signal per second, then 0 just before applying.
            for (var s = DelaiObligatoire; s > 0; s--)
            {
                RedemarrageDans = s;
                Signaler();
                await Task.Delay(TimeSpan.FromSeconds(1));
            }
            RedemarrageDans = 0;
            Signaler();
            try { RedemarrerEtMettreAJour(); }
            catch (Exception err) { Journal.Noter(err, "Mises à jour : redémarrage obligatoire"); Interlocked.Exchange(ref _compteArmé, 0); }
        });
    }

    public void PlusTard()
    {
        // Ignored while the update is mandatory, so the banner cannot be hidden.
        if (Obligatoire) return;
        var maintenant = DateTimeOffset.Now;
        Repliee = true;
        _repliLe = maintenant;
        Signaler();
    }

    public void Deplier() { Repliee = false; Signaler(); }

    /// <summary>Installe la nouvelle version à la fermeture ordinaire : la prochaine ouverture sera la bonne.</summary>
    public void AppliquerALaFermeture()
    {
        if (_fermetureArmee || _gestionnaire is not { } g || _prete is not { } v) return;
        // Silent and without restart. The flag is set only after a successful call, so a failure
        // allows another try on the next call.
        try { g.WaitExitThenApplyUpdates(v.TargetFullRelease, true, false); _fermetureArmee = true; }
        catch (Exception err) { Journal.Noter(err, "Mises à jour : installation à la fermeture"); }
    }

    /// <summary>Pour les correctifs urgents : applique tout de suite et redémarre l'application.</summary>
    public void RedemarrerEtMettreAJour()
    {
        if (_gestionnaire is { } g && _prete is { } v) g.ApplyUpdatesAndExit(v.TargetFullRelease);
    }

    public void Dispose() => _minuterie?.Dispose();
}
