using Microsoft.JSInterop;

namespace garnevan.sydario.com.Services;

/// <summary>Activité de l'utilisateur : indique si l'app a été utilisée récemment ou si elle est
/// au premier plan.</summary>
public static class Activite
{
    // Tick (Environment.TickCount64) de la dernière interaction ; un Interlocked.Read garantit
    // une valeur cohérente même écrite depuis le pont JS (thread sans UI MAUI).
    private static long _derniere;

    /// <summary>Appelé depuis la page (JS → .NET) à chaque interaction significative.</summary>
    [JSInvokable("ActiviteApp")]
    public static void Noter() => Interlocked.Exchange(ref _derniere, Environment.TickCount64);

    /// <summary>Vrai si l'app a été utilisée il y a moins d'une minute ; toujours vrai si l'app
    /// est au premier plan.</summary>
    public static bool Recente =>
        Environment.TickCount64 - Interlocked.Read(ref _derniere) < 60_000 || AuPremierPlan();

    /// <summary>Vrai quand Aldanix est la fenêtre au premier plan : la fenêtre active appartient
    /// à ce processus. En cas d'erreur, on retombe sur non-actif.</summary>
    private static bool AuPremierPlan()
    {
        try
        {
            var hwnd = WinUI.Natif.GetForegroundWindow();
            // A zero handle or a zero thread id from GetWindowThreadProcessId means the lookup
            // failed, so the window counts as not ours. The pid is cast to int to compare with
            // Environment.ProcessId.
            return hwnd != IntPtr.Zero && WinUI.Natif.GetWindowThreadProcessId(hwnd, out var pid) != 0 &&
                   (int)pid == Environment.ProcessId;
        }
        catch (Exception)
        {
            // Any native failure reads as background, so Recente then depends only on the
            // one-minute tick window.
            return false;
        }
    }
}
