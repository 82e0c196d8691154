/*
 * Serves Data Dragon and site-upload images to a WebView2 from a disk cache, downloading them only
 * when the cached copy is missing or stale. Brancher registers an image filter for each source
 * pattern and sends every matching request to Servir. Servir holds the request open while it reads
 * or downloads the bytes. Each file is named by the SHA-256 hex of its absolute URI, and its media
 * type is stored beside it in a ".type" file.
 */
using System;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;
using Microsoft.Web.WebView2.Core;
using Windows.Storage.Streams;
using System.Runtime.InteropServices.WindowsRuntime;
using garnevan.sydario.com.Services;

namespace garnevan.sydario.com.WinUI;

/// <summary>
/// Garde sur le disque les images de Data Dragon et des envois du site,
/// puis les sert au WebView2 sans repasser par le réseau.
/// </summary>
public static class CacheImages
{
    private static readonly string Dossier = Path.Combine(Parametres.DossierDonnees, "images");

    private static readonly (string Motif, TimeSpan Duree)[] Sources =
    [
        ("https://ddragon.leagueoflegends.com/*", TimeSpan.MaxValue),
        ("https://garnevan.sydario.com/uploads/*", TimeSpan.FromDays(1)),
    ];

    public static void Brancher(CoreWebView2 coeur)
    {
        foreach (var (motif, _) in Sources)
            coeur.AddWebResourceRequestedFilter(motif, CoreWebView2WebResourceContext.Image);

        // The task is discarded, so Servir catches its own I/O and network errors; if it returns
        // without setting Response, WebView2 loads the request normally.
        coeur.WebResourceRequested += (_, e) => _ = Servir(coeur, e);
    }

    private static async Task Servir(CoreWebView2 coeur, CoreWebView2WebResourceRequestedEventArgs e)
    {
        if (e.Request.Method != "GET"
            || !Uri.TryCreate(e.Request.Uri, UriKind.Absolute, out var adresse))
        {
            return;
        }

        // A ddragon host keeps its file forever, while any other host expires after one day.
        var duree = adresse.Host.StartsWith("ddragon", StringComparison.Ordinal)
            ? TimeSpan.MaxValue      // le patch change le nom du lien
            : TimeSpan.FromDays(1);  // l'avatar d'un spectateur peut changer

        // The deferral makes WebView2 wait for Response, and disposing it on every exit, including
        // the early returns, releases the request.
        using var differe = e.GetDeferral();
        try
        {
            // The same absolute URI always gives the same 64-character hex name, so repeated
            // requests share one file.
            var fichier = Path.Combine(Dossier, Convert.ToHexStringLower(
                System.Security.Cryptography.SHA256.HashData(System.Text.Encoding.UTF8.GetBytes(adresse.AbsoluteUri))));

            byte[]? octets = null;
            string? type = null;

            var present = new FileInfo(fichier);
            // For example, a one-day entry written 30 hours ago fails this test and is downloaded
            // again, overwriting the file.
            if (present.Exists && (duree == TimeSpan.MaxValue || DateTime.UtcNow - present.LastWriteTimeUtc < duree))
            {
                octets = await File.ReadAllBytesAsync(fichier);
                type = File.Exists(fichier + ".type") ? await File.ReadAllTextAsync(fichier + ".type") : null;
            }
            else
            {
                // Quinze secondes au plus : un serveur lent ne doit pas retenir la requête.
                using var delai = ReseauBriberix.Delai(TimeSpan.FromSeconds(15));
                using var reponse = await ReseauBriberix.Client.GetAsync(adresse, delai.Token);
                type = reponse.Content.Headers.ContentType?.MediaType;
                // Failed or non-image responses are never cached.
                if (!reponse.IsSuccessStatusCode || type is null || !type.StartsWith("image/", StringComparison.Ordinal)) return;

                octets = await reponse.Content.ReadAsByteArrayAsync(delai.Token);
                Directory.CreateDirectory(Dossier);
                await File.WriteAllBytesAsync(fichier, octets);
                await File.WriteAllTextAsync(fichier + ".type", type);
            }

            var flux = new InMemoryRandomAccessStream();
            await flux.WriteAsync(octets.AsBuffer());
            // The stream is rewound so WebView2 reads it from the start.
            flux.Seek(0);
            // Without a stored type, the response falls back to image/png.
            e.Response = coeur.Environment.CreateWebResourceResponse(
                flux, 200, "OK", $"Content-Type: {type ?? "image/png"}\nCache-Control: max-age=86400\nAccess-Control-Allow-Origin: *");
        }
        catch (Exception exception) when (exception is IOException or UnauthorizedAccessException or HttpRequestException or TaskCanceledException) { }
    }
}
