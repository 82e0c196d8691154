using System.Net.Http.Headers;
using System.Text;

namespace garnevan.sydario.com.Services.Lcu;

/// <summary>
/// Le client HTTP vers un serveur local de Riot : le client LoL (port et mot de passe du
/// lockfile) ou le jeu en cours (Live Client Data, sans mot de passe).
/// </summary>
public static class LcuClient
{
    /// <summary>
    /// Un client vers <paramref name="adresse"/>. Le certificat auto-signé de Riot n'est
    /// accepté que sur cette machine ; l'attente est courte, car un port muet veut dire
    /// « rien ne tourne ».
    /// </summary>
    public static HttpClient CreerHttp(Uri adresse, string? motDePasse = null)
    {
        var http = new HttpClient(new SocketsHttpHandler
        {
            UseProxy = false,
            SslOptions = { RemoteCertificateValidationCallback = (_, _, _, _) => adresse.IsLoopback },
        })
        {
            BaseAddress = adresse,
            Timeout = TimeSpan.FromSeconds(5),
        };
        if (motDePasse is not null)
            http.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Basic",
                Convert.ToBase64String(Encoding.UTF8.GetBytes("riot:" + motDePasse)));
        return http;
    }
}
