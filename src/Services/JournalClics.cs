using System.Collections.Concurrent;
using Microsoft.JSInterop;
using garnevan.sydario.com.Services.Api;

namespace garnevan.sydario.com.Services;

/// Les clics dans l'interface (relevés par aldanix.js) sont mis en file et
/// envoyés par lots à l'api, en arrière-plan et jamais au moment du geste
/// => même sans réseau, l'app n'est pas gênée. Rien n'est noté hors connexion.
public static class JournalClics
{
    /// <summary>
    /// At most 50 events per API call. 20 queued events trigger a send without waiting for the
    /// timer. The queue is capped at 500, and vers is cut to that same length.
    /// </summary>
    private const int ParLot = 50;
    private const int Seuil = 20;
    private const int Max = 500;

    private static readonly ConcurrentQueue<EvenementJournal> File = new();
    private static IApiBriberix? _api;
    private static SessionBriberix? _session;
    private static System.Threading.Timer? _minuteur;
    private static int _envoi;

    /// Démarre l'envoi régulier (Program.cs).
    public static void Demarrer(IApiBriberix api, SessionBriberix session)
    {
        // Later calls are ignored and keep the first api and session.
        if (_minuteur != null) return; // une seule fois
        _api = api;
        _session = session;
        // First send 2 s after start, then every 2 s.
        _minuteur = new System.Threading.Timer(
            _ => _ = EnvoyerAsync(), null,
            TimeSpan.FromSeconds(2), TimeSpan.FromSeconds(2));
    }

    /// Appelée par aldanix.js sur CHAQUE clic => doit rester légère.
    [JSInvokable("ClicApp")]
    public static void Noter(string quoi, string? ou, string? vers)
    {
        // Pas de session => rien à noter ; file pleine => le clic est ignoré.
        if (_session?.Connecte != true || string.IsNullOrWhiteSpace(quoi)
            || File.Count >= Max) return;

        File.Enqueue(new EvenementJournal(
            Couper(quoi, 120), Couper(ou ?? "/", 300),
            string.IsNullOrWhiteSpace(vers) ? null : Couper(vers, Max)));

        // If a send is already running, this returns at once, and the running loop picks up the
        // new event.
        if (File.Count >= Seuil) _ = EnvoyerAsync();
    }

    // Espaces normalisés et longueur bornée.
    private static string Couper(string s, int max)
    {
        // A null separator array splits on any whitespace, so "a  \n b" becomes "a b".
        s = string.Join(' ', s.Split((char[]?)null, StringSplitOptions.RemoveEmptyEntries));
        return s.Length <= max ? s : s[..max];
    }

    private static async Task EnvoyerAsync()
    {
        IApiBriberix? api = _api;
        // Un seul envoi à la fois.
        if (api == null || Interlocked.Exchange(ref _envoi, 1) == 1) return;
        try
        {
            while (!File.IsEmpty)
            {
                var lot = new List<EvenementJournal>(ParLot);
                while (lot.Count < ParLot && File.TryDequeue(out var ev)) lot.Add(ev);
                // Session perdue entre-temps => le lot est abandonné.
                if (_session?.Connecte != true) continue;
                try
                {
                    await api.JournalAsync(lot).ConfigureAwait(false);
                }
                // Réseau, session expirée : le lot est perdu, ce n'est
                // qu'un relevé de clics.
                catch (ApiErreur) { }
                catch (HttpRequestException) { }
                catch (TaskCanceledException) { }
            }
        }
        finally
        {
            // Released in finally so an unexpected exception cannot block sending for good.
            Interlocked.Exchange(ref _envoi, 0);
        }
    }

    public static void EnvoyerALaFermeture()
    {
        _minuteur?.Dispose();
        // The timer is stopped first so no tick starts during the flush. The wait lasts at most
        // 1.5 s. If a send is already running, this call returns at once and events may remain
        // queued.
        try { Task.Run(() => EnvoyerAsync()).Wait(1500); }
        catch (AggregateException) { }
    }
}
