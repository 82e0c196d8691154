using garnevan.sydario.com.Services.Api;

namespace garnevan.sydario.com.Services;

/// <summary>
/// Surveille les matchs en cours de mes suivis à intervalle régulier et signale tout changement
/// du nombre de matchs en cours.
/// </summary>
public sealed class SurveillantMatchs : IDisposable
{
    private static readonly TimeSpan Cadence = TimeSpan.FromSeconds(30);

    private readonly IApiBriberix _api;
    private readonly SessionBriberix _session;
    private Timer? _minuterie;
    private int _enCours;

    public SurveillantMatchs(IApiBriberix api, SessionBriberix session)
    {
        _api = api;
        _session = session;
    }

    /// <summary>Le nombre de matchs en cours a changé.</summary>
    public event Action? Change;

    /// <summary>Nombre de mes suivis en match (0 = rien en cours).</summary>
    public int EnCours { get; private set; }

    /// <summary>Le dernier instantané reçu (null tant qu'aucune lecture n'a abouti).</summary>
    public MesMatchs? Derniers { get; private set; }

    public void Demarrer()
    {
        // Repeat calls do nothing, so only one timer ever exists.
        if (_minuterie is not null)
            return;
        // First read after 8 seconds, then every 30. The returned task is discarded, so Relire
        // must catch everything itself.
        _minuterie = new Timer(
            _ => _ = Relire(),
            null,
            TimeSpan.FromSeconds(8),
            Cadence);
    }

    public async Task Relire()
    {
        // A tick arriving while a read is still pending returns at once instead of overlapping it.
        if (Interlocked.Exchange(ref _enCours, 1) == 1)
            return; // lecture déjà en cours : on n'empile pas les appels
        try
        {
            if (_session.Moi is null)
            {
                // Signed out: state is reset to empty, and left untouched if already empty.
                if (EnCours != 0 || Derniers is not null)
                {
                    EnCours = 0;
                    Derniers = null;
                }
                return;
            }
            MesMatchs instantane;
            using (ApiBriberixHttp.ForcerReseau())
                instantane = await _api.MesMatchsAsync();
            // The snapshot is replaced on every successful read, but Change fires only when the
            // count differs (2 to 2 is silent, 2 to 3 fires).
            var avant = EnCours;
            Derniers = instantane;
            EnCours = instantane.EnCours;
            if (avant != EnCours)
                Change?.Invoke();
        }
        catch (ApiErreur)
        {
            // erreur d'API : on attend le prochain passage
        }
        catch (Exception e)
        {
            Journal.Noter(e, "Surveillance des matchs");
        }
        finally
        {
            // Released even on failure; otherwise no later read would ever run.
            Interlocked.Exchange(ref _enCours, 0);
        }
    }

    public void Dispose() => _minuterie?.Dispose();
}
