using System.IO;
using System.Net.Http.Headers;
using System.Text.Json;

namespace garnevan.sydario.com.Services;

/// Envoi d'une vidéo vers une session de téléversement reprenable de YouTube.
///
/// Le fichier peut être lourd et le téléversement long :
/// on l'envoie en morceaux de 8 Mio (multiple de 256 Kio, exigé par Google),
/// avec plusieurs essais pour ce qui passe mal et reprise là où le serveur en est
/// (une coupure ne fait pas tout recommencer).
public static class EnvoiYoutube
{
    /// <summary>
    /// 8 × 1024 × 1024 = 32 × 256 KiB. A new value must stay a multiple of 262144.
    /// </summary>
    private const int Morceau = 8388608;
    /// <summary>
    /// Attempts per chunk. The waits between them are 2, 4, 6, 8, 10 and 12 s, on top of a 30 s
    /// timeout per try.
    /// </summary>
    private const int Essais = 6;

    // Type de la vidéo d'après son extension.
    public static string TypeVideo(string chemin)
    {
        // A missing or unknown extension falls back to video/mp4.
        return Path.GetExtension(chemin).ToLowerInvariant() switch
        {
            ".mp4" or ".m4v" => "video/mp4",
            ".mov" => "video/quicktime",
            ".mkv" => "video/x-matroska",
            ".webm" => "video/webm",
            ".avi" => "video/x-msvideo",
            ".flv" => "video/x-flv",
            _ => "video/mp4",
        };
    }

    /// Renvoie l'adresse de la vidéo publiée, ou null si Google ne l'a pas donnée ;
    /// lève une exception si un morceau ne passe pas malgré les essais
    /// (la décision de recommencer est de la vue).
    public static async Task<string?> EnvoyerAsync(string session, string chemin,
        string type, IProgress<double>? progression, CancellationToken ct)
    {
        // An empty file never enters the loop and returns null.
        long taille = new FileInfo(chemin).Length;

        // Là où on en est si une tentative a déjà eu lieu.
        long suite = await Position(session, taille, ct) ?? 0;
        if (suite > 0) progression?.Report((double)suite / taille);

        await using FileStream fichier = File.OpenRead(chemin);
        var tampon = new byte[Morceau];

        while (suite < taille)
        {
            // Seek on every pass: lus may have shrunk to what Google kept, so the unsent tail is
            // read again from here.
            fichier.Position = suite;
            int lus = await fichier.ReadAsync(tampon, ct);
            if (lus <= 0) break;

            string? adresse = null;
            bool termine = false;
            for (int essai = 1; essai <= Essais && !termine; essai++)
            {
                try
                {
                    using var requete = new HttpRequestMessage(HttpMethod.Put, session)
                    {
                        Content = new ByteArrayContent(tampon, 0, lus),
                    };
                    // The end byte is inclusive. With suite 0, lus 8388608 and taille 20000000,
                    // the header is bytes 0-8388607/20000000.
                    requete.Content.Headers.ContentRange =
                        new ContentRangeHeaderValue(suite, suite + lus - 1, taille);

                    using CancellationTokenSource delai =
                        ReseauBriberix.Delai(TimeSpan.FromSeconds(30), ct);
                    using HttpResponseMessage rep =
                        await ReseauBriberix.Client.SendAsync(requete, delai.Token);

                    if (rep.StatusCode == System.Net.HttpStatusCode.PermanentRedirect)
                    {
                        // Google garde ce qu'il a reçu ; s'il n'a pas tout pris,
                        // la suite repart de là où il s'est arrêté.
                        termine = true;
                        long? recu = Recu(rep);
                        // With Range bytes=0-4194303 after sending 8 MiB from 0, recu is 4194304
                        // and lus becomes 4194304. Without a Range header, the whole chunk counts
                        // as received.
                        if (recu != null && recu.Value != suite + lus) lus = (int)(recu.Value - suite);
                        continue;
                    }

                    // InvalidOperationException is outside the catch filter below. An error status
                    // is not retried and leaves EnvoyerAsync.
                    if (!rep.IsSuccessStatusCode)
                        throw new InvalidOperationException(
                            $"Le téléversement a échoué ({(int)rep.StatusCode}).");

                    // 200 ou 201 => le dernier morceau est reçu, la réponse
                    // porte la fiche de la vidéo.
                    string json = await rep.Content.ReadAsStringAsync(ct);
                    using JsonDocument doc = JsonDocument.Parse(json);
                    // If the response has no video.id, adresse stays null. The chunk still counts
                    // as sent, and the method returns null once the file is through.
                    if (doc.RootElement.TryGetProperty("video", out JsonElement video)
                        && video.TryGetProperty("id", out JsonElement id))
                        adresse = $"https://youtu.be/{id.GetString()}";
                    termine = true;
                    continue;
                }
                catch (Exception erreur) when (
                    (erreur is HttpRequestException or TaskCanceledException) && !ct.IsCancellationRequested)
                {
                    // Coupure, délai : nouvel essai décalé, on demande d'abord
                    // où Google en est pour repartir juste.
                    await Task.Delay(TimeSpan.FromSeconds(2 * essai), ct);
                    // If Position gives null or nothing past suite, the next attempt resends the
                    // same bytes.
                    long? recu = await Position(session, taille, ct);
                    if (recu != null && recu.Value > suite)
                    {
                        // Google a déjà pris tout ou partie du morceau : on repart de là.
                        lus = (int)Math.Min(recu.Value - suite, lus);
                        termine = true;
                    }
                }
            }

            if (termine && adresse != null)
            {
                progression?.Report(1);
                return adresse;
            }

            // Morceau reçu, la vidéo n'est pas encore complète => morceau suivant.
            if (termine)
            {
                suite += lus;
                progression?.Report((double)suite / taille);
                continue;
            }

            // Tous les essais ont échoué => à la vue de proposer de recommencer.
            throw new InvalidOperationException(
                "Le téléversement n'a pas abouti après plusieurs essais.");
        }

        // Le fichier est passé sans que Google donne la fiche de la vidéo.
        return null;
    }

    // Octet attendu d'après le Range d'un 308 ("bytes=0-N").
    private static long? Recu(HttpResponseMessage r)
    {
        // "bytes=0-N" splits into two parts, and N + 1 is the next expected byte. A missing or
        // malformed header gives null.
        if (r.Headers.TryGetValues("Range", out IEnumerable<string>? plage)
            && plage?.FirstOrDefault() is { } range
            && range.Split('-') is [_, { } fin]
            && long.TryParse(fin, out long n))
            return n + 1;
        return null;
    }

    // Demande à Google où il en est (PUT vide + Content-Range */taille)
    // => après une coupure, on reprend le flux à cet octet exact.
    private static async Task<long?> Position(string session, long taille, CancellationToken ct)
    {
        try
        {
            using var requete = new HttpRequestMessage(HttpMethod.Put, session)
            {
                Content = new ByteArrayContent([]),
            };
            requete.Content.Headers.ContentRange = new ContentRangeHeaderValue(taille);
            using CancellationTokenSource delai =
                ReseauBriberix.Delai(TimeSpan.FromSeconds(30), ct);
            using HttpResponseMessage rep =
                await ReseauBriberix.Client.SendAsync(requete, delai.Token);
            // A 308 without Range means nothing is stored yet, so 0. Any other status gives null,
            // meaning unknown.
            return rep.StatusCode == System.Net.HttpStatusCode.PermanentRedirect
                ? Recu(rep) ?? 0 : null;
        }
        catch (Exception e) when ((e is HttpRequestException
                                    or TaskCanceledException) && !ct.IsCancellationRequested)
        {
            // A network failure or timeout gives null. The caller then starts at 0 or resends the
            // current chunk.
            return null;
        }
    }
}
