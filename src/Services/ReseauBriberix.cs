namespace garnevan.sydario.com.Services;

/// <summary>
/// Le client HTTP de Aldanix. Un SEUL, pour toute l'application, pour réutiliser ses
/// connexions plutôt que d'en monter et démonter à chaque sondage.
///
/// HTTP/2 si le serveur le propose, et un délai par demande (voir Delai) plutôt que
/// sur le client, pour qu'une route bloquée ne fige jamais un sondage.
/// </summary>
public static class ReseauBriberix
{
    /// <summary>Le client HTTP de toute l'application.</summary>
    public static readonly HttpClient Client = new(new SocketsHttpHandler
    {
        AutomaticDecompression = System.Net.DecompressionMethods.All,
        PooledConnectionLifetime = TimeSpan.FromMinutes(15),
        PooledConnectionIdleTimeout = TimeSpan.FromSeconds(60),
        ConnectTimeout = TimeSpan.FromSeconds(10),               // un port qui ne répond plus ne doit pas tarder

        // Plusieurs connexions HTTP/2 parallèles vers la même origine, plutôt qu'un seul tuyau.
        EnableMultipleHttp2Connections = true,

        // Un PING toutes les 30 s ; sans réponse en 10 s, la connexion est fermée.
        KeepAlivePingDelay = TimeSpan.FromSeconds(30),
        KeepAlivePingTimeout = TimeSpan.FromSeconds(10),
        KeepAlivePingPolicy = HttpKeepAlivePingPolicy.Always,
    })
    {
        // HTTP/2 is requested, but RequestVersionOrLower falls back to HTTP/1.1 when the server
        // does not offer it.
        DefaultRequestVersion = System.Net.HttpVersion.Version20,
        DefaultVersionPolicy = HttpVersionPolicy.RequestVersionOrLower,

        // Pas de délai global : chaque demande a le sien (Delai), et un flux peut rester
        // ouvert longtemps.
        Timeout = Timeout.InfiniteTimeSpan,
    };

    /// <summary>Un délai pour UNE demande, rattaché à l'annulation de sa boucle.</summary>
    public static CancellationTokenSource Delai(TimeSpan? delai = null,
        System.Threading.CancellationToken lie = default)
    {
        // 20 s par défaut.
        var cts = CancellationTokenSource.CreateLinkedTokenSource(lie);
        // The source cancels after the delay, or earlier if the linked token is cancelled. 20
        // seconds is used when no delay is given.
        cts.CancelAfter(delai ?? TimeSpan.FromSeconds(20));
        // The caller owns the source and disposes it once the request ends, which releases its
        // timer and its link to the loop's token.
        return cts;
    }
}
