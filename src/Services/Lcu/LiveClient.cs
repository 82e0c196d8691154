using System.Text.Json.Nodes;

namespace garnevan.sydario.com.Services.Lcu;

/// <summary>
/// Client de la Live Client Data API : le serveur local du jeu (port 2999, certificat
/// auto-signé comme le LCU). Sert à récupérer les joueurs d'une partie EN COURS.
/// </summary>
public sealed class LiveClient(Uri adresse) : IDisposable
{
    /// <summary>
    /// Uses LcuClient's setup because this server also uses a self-signed certificate.
    /// </summary>
    private readonly HttpClient _http = LcuClient.CreerHttp(adresse);

    /// <summary>
    /// Le joueur actif + les participants + le temps écoulé. Null quand rien ne tourne
    /// (la réponse est alors vide ou l'hôte ne répond pas) — c'est l'état normal hors partie.
    /// </summary>
    public async Task<(TimeSpan? Duree, IReadOnlyList<JoueurPartie> Joueurs)?> LireAsync(CancellationToken annulation)
    {
        // Cancelling through annulation also ends in null, not an exception, because
        // TaskCanceledException is caught below.
        try
        {
            using HttpResponseMessage r = await _http.GetAsync("liveclientdata/allgamedata", annulation);
            // A non-success status is treated like no game running.
            if (!r.IsSuccessStatusCode)
                return null;

            JsonNode? d = JsonNode.Parse(await r.Content.ReadAsStringAsync(annulation));
            if (d is null)
                return null;

            // Riot ID si l'API le fournit, sinon l'ancien pseudo brut.
            string moi = (string?)d["activePlayer"]?["riotId"]
                         ?? (string?)d["activePlayer"]?["summonerName"] ?? "";

            var joueurs = new List<JoueurPartie>();
            // A missing allPlayers gives an empty list, not null.
            foreach (JsonNode? j in d["allPlayers"]?.AsArray() ?? [])
            {
                if (j is null)
                    continue;
                // The current player is found by a case-insensitive comparison with the active
                // player's id. An empty riotId never matches, so blank entries are not taken for
                // the current player.
                string riotId = (string?)j["riotId"] ?? (string?)j["summonerName"] ?? "";
                string gameName = (string?)j["riotIdGameName"] ?? riotId;
                JsonNode? s = j["scores"];
                joueurs.Add(new JoueurPartie(
                    gameName,
                    (string?)j["championName"] ?? "",
                    (string?)j["team"] ?? "",
                    (int?)s?["kills"] ?? 0,
                    (int?)s?["deaths"] ?? 0,
                    (int?)s?["assists"] ?? 0,
                    (int?)s?["creepScore"] ?? 0,
                    riotId.Length > 0 && string.Equals(riotId, moi, StringComparison.OrdinalIgnoreCase)));
            }

            // gameTime is in seconds: 754.5 gives 12 min 34.5 s. When it is missing, the duration
            // is null but the players are still returned.
            double? temps = (double?)d["gameData"]?["gameTime"];
            return (temps.HasValue ? TimeSpan.FromSeconds(temps.Value) : null, joueurs);
        }
        catch (Exception ex) when (ex is HttpRequestException or TaskCanceledException or System.Text.Json.JsonException)
        {
            // Pas de partie, port fermé, JSON inattendu : tous des cas normaux, pas des bugs.
            return null;
        }
    }

    public void Dispose() => _http.Dispose();
}
