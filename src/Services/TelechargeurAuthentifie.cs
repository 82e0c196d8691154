using Velopack.Sources;

namespace garnevan.sydario.com.Services;

/// <summary>
/// Téléchargeur Velopack qui joint un jeton Bearer aux en-têtes de chaque téléchargement. Le
/// jeton est lu à chaque appel (il peut changer en cours de route).
/// </summary>
public sealed class TelechargeurAuthentifie(Func<string?> jeton) : IFileDownloader
{
    /// <summary>
    /// Every call delegates here; only the headers differ.
    /// </summary>
    private readonly HttpClientFileDownloader _base = new();

    private IDictionary<string, string> Entetes(IDictionary<string, string>? entetes)
    {
        // The caller's dictionary is copied, so adding Authorization never modifies it. Null
        // becomes a new empty one.
        var sortie = entetes is null ? [] : new Dictionary<string, string>(entetes);
        // With a null or empty token, no header is added and any caller-supplied Authorization is
        // kept. A non-empty token overwrites it.
        if (jeton() is { Length: > 0 } courant)
            sortie["Authorization"] = "Bearer " + courant;
        return sortie;
    }

    public Task<byte[]> DownloadBytes(string url, IDictionary<string, string>? headers = null, double timeout = 30) =>
        _base.DownloadBytes(url, Entetes(headers), timeout);

    public Task DownloadFile(
        string url,
        string targetFile,
        Action<int> progress,
        IDictionary<string, string>? headers = null,
        double timeout = 30,
        CancellationToken cancelToken = default) =>
        _base.DownloadFile(url, targetFile, progress, Entetes(headers), timeout, cancelToken);

    public Task<string> DownloadString(string url, IDictionary<string, string>? headers = null, double timeout = 30) =>
        _base.DownloadString(url, Entetes(headers), timeout);
}
