using garnevan.sydario.com.Services.Api;

namespace garnevan.sydario.com.Services;

/// <summary>
/// Session d'aide à distance : la page capture la fenêtre, et l'image part
/// chaque seconde vers l'administrateur tant qu'il est là.
/// Le canal vit tant que la session vit.
/// </summary>
public sealed class AssistanceAide
{
    private readonly IApiBriberix _api;
    private ICanalAide? _canal;
    private CancellationTokenSource? _boucle;

    public AssistanceAide(IApiBriberix api)
    {
        _api = api;
    }

    // La page branche sa capture quand elle est montée — sans elle
    // (autre page), l'aidé ne voit rien passer.
    public static Func<Task<CaptureAide>>? Capturer { get; set; }

    public SessionAide? Session { get; private set; }
    public string? Administrateur { get; private set; }
    public bool AdminPresent => Administrateur is not null;
    public string? DerniereFin { get; private set; }
    public DateTimeOffset? FinieLe { get; private set; }

    public event Action? Change;

    public async Task DemarrerAsync()
    {
        // Only one session at a time: a call while a session is open does nothing and opens no
        // second one.
        if (Session is not null) return;

        var session = await _api.OuvrirSessionAideAsync();
        ICanalAide canal;
        try
        {
            canal = await _api.RejoindreSessionAideAsync(session.Code, false);
        }
        catch
        {
            // Le canal n'est pas monté : on ferme la session aussitôt plutôt
            // que de la laisser ouverte sans personne.
            try { await _api.FermerSessionAideAsync(session.Code); } catch (ApiErreur) { }
            // The join error is rethrown to the caller after the best-effort close. Only ApiErreur
            // from the close is swallowed.
            throw;
        }

        canal.Presence += nom =>
        {
            Administrateur = string.IsNullOrWhiteSpace(nom) ? T.X("Un administrateur") : nom;
            Change?.Invoke();
        };
        canal.Depart += () => { Administrateur = null; Change?.Invoke(); };
        canal.ClicRecu += (x, y) => Fleche?.Invoke(x, y);
        // The other side ended the session, so nothing is sent back to it (prevenir false). The
        // call is fire-and-forget because event handlers can't await.
        canal.Fin += raison => _ = Nettoyer(raison, prevenir: false);

        // State is set only after the join succeeded and the handlers are attached, so a failed
        // join leaves Session null and DemarrerAsync can be retried.
        Session = session;
        _canal = canal;
        Administrateur = null;
        DerniereFin = null;

        _boucle = new CancellationTokenSource();
        // The loop is not awaited. It stops through this token, which Nettoyer cancels.
        _ = Envoyer(canal, session, _boucle.Token);
        Change?.Invoke();
    }

    public Task ArreterAsync() => Nettoyer(T.X("Tu as arrêté l'assistance."), prevenir: true,
        pourLAutre: T.X("Le membre a arrêté l'assistance."));

    private async Task Envoyer(ICanalAide canal, SessionAide session, CancellationToken ct)
    {
        try
        {
            while (!ct.IsCancellationRequested)
            {
                // Expiry is checked once per turn, so the session ends at most about one Cadence
                // plus one capture after ExpireLe.
                if (DateTimeOffset.UtcNow >= session.ExpireLe)
                {
                    await Nettoyer(T.X("Les 30 minutes sont écoulées : l'assistance s'est arrêtée."),
                        prevenir: true);
                    return;
                }

                // Capture seulement quand l'administrateur est là : JPEG si la
                // capture a marché, sinon un masque (fenêtre qui ne se dessine pas).
                if (AdminPresent && Capturer is { } capter)
                {
                    try
                    {
                        CaptureAide capture;
                        try
                        {
                            // WaitAsync only stops waiting after 3 s; the capture task itself
                            // keeps running. Cancellation through ct throws
                            // OperationCanceledException, which passes the filter below and ends
                            // the loop.
                            capture = await capter().WaitAsync(TimeSpan.FromSeconds(3), ct);
                        }
                        catch (TimeoutException)
                        {
                            capture = new CaptureAide(null,
                                T.X("L'application du membre ne se dessine pas en ce moment (fenêtre cachée ?)."));
                        }
                        if (capture.Jpeg is { } jpeg)
                            await canal.EnvoyerImageAsync(jpeg);
                        else if (capture.Masque is { } masque)
                            await canal.EnvoyerMasqueAsync(masque);
                    }
                    catch (Exception ex) when (ex is not OperationCanceledException)
                    {
                        Journal.Noter(ex, "Assistance : capture impossible");
                    }
                }

                await Task.Delay(Cadence, ct);
            }
        }
        catch (OperationCanceledException) { }
    }

    public event Action<double, double>? Fleche;

    private async Task Nettoyer(string raison, bool prevenir, string? pourLAutre = null)
    {
        // Prise en un bloc, avant tout await : si deux fins de session se
        // recouvrent, la seconde trouve les champs vides et rend la main.
        var (boucle, canal, session) = (_boucle, _canal, Session);
        if (session is null) return;
        Session = null;
        _canal = null;
        _boucle = null;
        Administrateur = null;
        DerniereFin = raison;
        FinieLe = DateTimeOffset.UtcNow;
        boucle?.Cancel();
        Change?.Invoke();

        // Only local stops notify the other side. pourLAutre lets the admin read the message from
        // their own point of view; a failure is ignored because the channel is closed right after.
        if (prevenir && canal is not null)
            try { await canal.TerminerAsync(pourLAutre ?? raison); } catch (Exception) { }

        if (canal is not null)
            await canal.DisposeAsync();

        // The server session is closed last, best effort, after the channel is released.
        try { await _api.FermerSessionAideAsync(session.Code); } catch (Exception) { }
    }

    private static readonly TimeSpan Cadence = TimeSpan.FromSeconds(1);
}
