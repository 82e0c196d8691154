/*
 * Sends custom games from the LoL client's match history to the BRIBERIX API for the Riot account
 * the client is running under. Demarrer subscribes to the watcher's and the session's Change
 * events and starts a timer that fires after 15 seconds and then every 10 minutes; every path ends
 * in Relire, which a flag keeps single-entry. Relire builds a key from the session user and the
 * Riot ID, reloads the account mapping when that key changes or no mapping is held, and raises
 * Change. It calls EnvoyerAsync only when the mapping says AMoi. EnvoyerAsync reads the recent
 * history, converts the new custom games with Partie, posts them as one batch and then records
 * their ids in memory.
 */
using System.Text.Json.Nodes;
using garnevan.sydario.com.Services.Api;

namespace garnevan.sydario.com.Services.Lcu;

/// <summary>
/// Envoie à l'API les parties personnalisées lues dans l'historique du client LoL,
/// pour le compte Riot dont le client tourne.
/// </summary>
public sealed class PartiesClient : IDisposable
{
    /// <summary>
    /// The same value filters the history and fills the "file" field of each game that is sent.
    /// </summary>
    private const int CustomQueueId = 0;
    private static readonly TimeSpan Cadence = TimeSpan.FromMinutes(10);

    private readonly SurveillantLol _lol;
    private readonly garnevan.sydario.com.Services.Api.IApiBriberix _api;
    private readonly SessionBriberix _session;
    /// <summary>
    /// Ids of games whose batch was posted successfully. The set lives only in memory, so a new
    /// instance starts empty.
    /// </summary>
    private readonly HashSet<long> _envoyees = new();
    private System.Threading.Timer? _minuterie;
    private int _enCours; // 0/1, sans lock
    /// <summary>
    /// The last key seen, "userId|RiotId" or null. SurClient and Relire compare against it to
    /// detect an account change.
    /// </summary>
    private string? _cle;

    /// <summary>
    /// Compte Riot reconnu → compte BRIBERIX : relu au changement de session ou de compte
    /// Riot lu. Null si ce compte n'est pas un compte BRIBERIX.
    /// </summary>
    public garnevan.sydario.com.Services.Api.ClientRiot? Correspondance { get; private set; }

    /// <summary>Riot ID pour lequel la correspondance a été vérifiée.</summary>
    public string? RiotIdLu { get; private set; }

    public event Action? Change;

    public PartiesClient(SurveillantLol surveillant, garnevan.sydario.com.Services.Api.IApiBriberix api, SessionBriberix session)
    {
        _lol = surveillant;
        _api = api;
        _session = session;
    }

    public void Demarrer()
    {
        _lol.Change += SurClient;
        _session.Change += SurSession;
        // Timer ticks pass envoyer=true, so they send periodically. Event-driven runs pass false
        // and send only when the mapping has just been reloaded. The ??= keeps a second call from
        // creating another timer.
        _minuterie ??= new System.Threading.Timer(_ => _ = Relire(true), null, TimeSpan.FromSeconds(15), Cadence);
    }

    private void SurClient(EtatLol etat)
    {
        // Client updates that leave the same user and Riot ID produce the same key, so they
        // trigger no API call.
        if (Cle(etat) != _cle)
            _ = Relire(false);
    }

    private void SurSession() => _ = Relire(false);

    private string? Cle(EtatLol etat)
    {
        CompteRiot? compte = etat.Compte;
        Moi? moi = _session.Moi;
        if (compte is null || moi is null)
            return null;
        // Example: user 42 with Riot ID "Name#EUW" gives "42|Name#EUW".
        return $"{moi.Id}|{compte.RiotId}";
    }

    private async Task Relire(bool envoyer)
    {
        // If a run is already in progress, the Exchange returns 1 and this call returns at once.
        // Overlapping timer and event calls are dropped, not queued.
        if (Interlocked.Exchange(ref _enCours, 1) == 1)
            return;
        try
        {
            EtatLol etat = _lol.Etat;
            string? cle = Cle(etat);
            // The comparison must happen before _cle is overwritten on the next line, or every
            // change would be missed.
            bool compteChange = cle != _cle;
            _cle = cle;

            // An account with an empty tag is handled like a disconnection.
            if (cle is null || etat.Compte is not { Tag.Length: > 0 } compte)
            {
                // Déconnecté ou compte masqué : plus de badge.
                if (Correspondance is not null)
                {
                    Correspondance = null;
                    RiotIdLu = null;
                    Change?.Invoke();
                }
                return;
            }

            // A null mapping, whether from "not a BRIBERIX account" or a failed lookup, is looked
            // up again on every run, including each timer tick. ForcerReseau makes the lookup go
            // to the network instead of the cache.
            if (compteChange || Correspondance is null)
            {
                // Un changement de compte Riot doit apparaître sans attendre l'expiration du cache.
                if (compteChange)
                {
                    Correspondance = null;
                    RiotIdLu = null;
                }
                using (garnevan.sydario.com.Services.Api.ApiBriberixHttp.ForcerReseau())
                    Correspondance = await _api.ClientRiotAsync(compte.RiotId);
                RiotIdLu = compte.RiotId;
                Change?.Invoke();
                // A freshly loaded mapping triggers a send even on event-driven runs.
                envoyer = true;
            }

            // N'envoyer que quand le compte appartient à l'utilisateur connecté.
            if (envoyer && Correspondance is { AMoi: true })
                await EnvoyerAsync(compte.RiotId);
        }
        catch (ApiErreur)
        {
            // API BRIBERIX injoignable : on garde l'état actuel.
        }
        catch (Exception ex)
        {
            Journal.Noter(ex, "Parties personnalisées du client");
        }
        finally
        {
            // The flag is reset in finally, so an exception cannot block later runs.
            Interlocked.Exchange(ref _enCours, 0);
        }
    }

    /// <summary>
    /// Historique LCU → parties personnalisées pas encore envoyées, transmises à l'API.
    /// </summary>
    private async Task EnvoyerAsync(string riotId)
    {
        JsonNode? page = await _lol.LireAsync(
            "lol-match-history/v1/products/lol/current-summoner/matches?begIndex=0&endIndex=20");
        JsonArray? liste = page?["games"]?["games"] as JsonArray;

        // Only the 20 most recent games are listed (endIndex=20). The filter keeps queue 0,
        // requires a positive gameId and skips ids already sent.
        List<long> ids = (liste ?? [])
            .Where(g => (int?)g?["queueId"] == CustomQueueId && (long?)g?["gameId"] is > 0)
            .Select(g => (long)g!["gameId"]!)
            .Where(id => !_envoyees.Contains(id))
            .Take(20)
            .ToList();
        if (ids.Count == 0)
            return;

        var jeux = new JsonArray();
        foreach (long id in ids)
        {
            JsonNode? partie = await _lol.LireAsync($"lol-match-history/v1/games/{id}");
            // Unreadable or unconvertible games are left out of the batch. Their ids remain in
            // ids, so they are still recorded as sent if the post succeeds.
            if (partie is null)
                continue;
            JsonObject? conv = Partie(partie);
            if (conv is not null)
                jeux.Add(conv);
        }
        if (jeux.Count == 0)
            return;

        // If the post throws, the exception goes up to Relire and no id is recorded.
        await _api.EnvoyerPartiesClientAsync(new JsonObject
        {
            ["riotId"] = riotId,
            ["parties"] = jeux,
        });

        // Marquées seulement après réussite : un échec d'envoi n'en perd aucune.
        foreach (long id in ids)
            _envoyees.Add(id);
    }

    /// <summary>Une partie LCU → la forme attendue par l'API.</summary>
    private static JsonObject? Partie(JsonNode d)
    {
        // Riot ID de chaque participant, par rang dans la partie.
        var noms = new Dictionary<int, string>();
        // Maps participantId to "gameName#tagLine". Identities missing either part are dropped,
        // and the loop at 247 then skips those participants.
        foreach (JsonNode? ident in d["participantIdentities"] as JsonArray ?? [])
        {
            JsonNode? joueur = ident?["player"];
            string? jeu = (string?)joueur?["gameName"];
            string? tag = (string?)joueur?["tagLine"];
            int? rang = (int?)ident?["participantId"];
            if (rang is int r && !string.IsNullOrEmpty(jeu) && !string.IsNullOrEmpty(tag))
                noms[r] = $"{jeu}#{tag}";
        }

        var participants = new JsonArray();
        foreach (JsonNode? p in (d["participants"] as JsonArray ?? []).Take(10))
        {
            int? rang = (int?)p?["participantId"];
            if (rang is not int r || !noms.TryGetValue(r, out string? riot))
                continue;

            JsonNode? stats = p!["stats"];
            var objets = new JsonArray();
            // Slots item0 through item6 give seven entries; a missing slot becomes 0.
            for (int i = 0; i <= 6; i++)
                objets.Add((int?)stats?[$"item{i}"] ?? 0);

            participants.Add(new JsonObject
            {
                ["riotId"] = riot,
                ["equipe"] = (int?)p["teamId"] ?? 0,
                ["champion"] = (int?)p["championId"] ?? 0,
                ["victoire"] = (bool?)stats?["win"] ?? false,
                ["k"] = (int?)stats?["kills"] ?? 0,
                ["d"] = (int?)stats?["deaths"] ?? 0,
                ["a"] = (int?)stats?["assists"] ?? 0,
                // Sbires + monstres neutres.
                ["sbires"] = ((int?)stats?["totalMinionsKilled"] ?? 0)
                             + ((int?)stats?["neutralMinionsKilled"] ?? 0),
                ["or"] = (int?)stats?["goldEarned"] ?? 0,
                ["degats"] = (int?)stats?["totalDamageDealtToChampions"] ?? 0,
                ["vision"] = (int?)stats?["visionScore"] ?? 0,
                ["objets"] = objets,
            });
        }
        // A game in which no participant could be identified is not sent.
        if (participants.Count == 0)
            return null;

        long? id = (long?)d["gameId"];
        if (id is null)
            return null;

        long? creation = (long?)d["gameCreation"];
        // If gameCreation is missing, the date becomes the Unix epoch, which is sent as
        // "1970-01-01T00:00:00Z".
        var date = DateTimeOffset.FromUnixTimeMilliseconds(creation ?? 0);

        return new JsonObject
        {
            ["id"] = id,
            ["date"] = date.UtcDateTime.ToString("yyyy-MM-ddTHH:mm:ssZ"),
            ["dureeSec"] = (int?)d["gameDuration"] ?? 0,
            ["file"] = CustomQueueId,
            ["mode"] = (string?)d["gameMode"] ?? "",
            ["carte"] = (int?)d["mapId"] ?? 0,
            ["joueurs"] = participants,
        };
    }

    /// <summary>
    /// Disposing stops the timer and unsubscribes from both events; a Relire already running still
    /// completes.
    /// </summary>
    public void Dispose()
    {
        _minuterie?.Dispose();
        _lol.Change -= SurClient;
        _session.Change -= SurSession;
    }
}
