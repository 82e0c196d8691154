using System.Diagnostics;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace garnevan.sydario.com.Services.Lcu;

/// <summary>
/// Surveille le client League of Legends de ce poste. Le client se trouve par son lockfile
/// (nom:pid:port:mot de passe:protocole) dans le dossier de LoL ; il se lit toutes les
/// deux secondes en HTTPS sur 127.0.0.1, avec « riot » et le mot de passe du lockfile.
/// <see cref="Etat"/> est toujours à jour ; <see cref="Change"/> prévient de chaque
/// changement, <see cref="PhaseChangee"/> de chaque changement de phase.
/// </summary>
public sealed class SurveillantLol : IDisposable
{
    private static readonly TimeSpan Cadence = TimeSpan.FromSeconds(2);

    private readonly Parametres _parametres;
    private readonly DataDragon _dd;
    private readonly LiveClient _jeu;
    private readonly object _verrou = new();
    private readonly Dictionary<long, (string Nom, string? RiotId)> _noms = [];
    private readonly Dictionary<int, string> _champions = [];
    private Timer? _minuterie;
    private int _enCours;
    private string? _lockfile;
    private HttpClient? _http;
    private string? _empreinte;

    public SurveillantLol(Parametres parametres, DataDragon dd)
    {
        _parametres = parametres;
        _dd = dd;
        _jeu = new LiveClient(new Uri(parametres.AdresseJeu));
    }

    /// <summary>L'état du client, jamais null.</summary>
    public EtatLol Etat { get; private set; } = EtatLol.Initial;

    public event Action<EtatLol>? Change;

    /// <summary>La phase a changé : l'ancienne, la nouvelle, et l'état qui la porte.</summary>
    public event Action<string, string, EtatLol>? PhaseChangee;

    /// <summary>Le dossier de LoL, où se cherche le lockfile.</summary>
    public string? DossierClient => _parametres.DossierLol;

    /// <summary>Ce que dit le lockfile lu : port, nom du processus, PID.</summary>
    public (int Port, string Processus, int Pid)? Connexion { get; private set; }

    public void Demarrer()
    {
        if (_minuterie is not null)
            return;
        _minuterie = new Timer(_ => _ = Relire(), null, TimeSpan.FromSeconds(1), Cadence);
    }

    /// <summary>
    /// Un appel au client, noté au journal. Lève InvalidOperationException (message à
    /// afficher) sans client ; laisse passer HttpRequestException et TaskCanceledException
    /// quand le client ne répond pas.
    /// </summary>
    public async Task<(int Statut, JsonNode? Reponse)> AppelerAsync(HttpMethod methode, string chemin, JsonNode? corps = null)
    {
        HttpClient http = Connecter()
            ?? throw new InvalidOperationException(T.X("Le client League of Legends n'est pas ouvert."));
        var chrono = Stopwatch.StartNew();
        try
        {
            (int statut, JsonNode? reponse, string texte) = await EnvoyerAsync(http, methode, chemin, corps);
            JournalLcu.Noter(new AppelLcu(DateTime.Now, methode.Method, chemin, corps?.ToJsonString(),
                statut, statut is >= 200 and < 300, chrono.ElapsedMilliseconds, texte, null));
            return (statut, reponse);
        }
        catch (Exception e) when (e is HttpRequestException or TaskCanceledException)
        {
            JournalLcu.Noter(new AppelLcu(DateTime.Now, methode.Method, chemin, corps?.ToJsonString(),
                0, false, chrono.ElapsedMilliseconds, null, e.Message));
            throw;
        }
    }

    /// <summary>Un GET : la réponse, ou null si le statut n'est pas un succès.</summary>
    public async Task<JsonNode?> LireAsync(string chemin)
    {
        (int statut, JsonNode? reponse) = await AppelerAsync(HttpMethod.Get, chemin);
        return statut is >= 200 and < 300 ? reponse : null;
    }

    /// <summary>Relit le client et publie son état.</summary>
    public async Task Relire()
    {
        if (Interlocked.Exchange(ref _enCours, 1) == 1)
            return; // lecture déjà en cours
        try
        {
            Publier(await LireEtatAsync());
        }
        catch (HttpRequestException)
        {
            Publier(EtatLol.Initial); // lockfile resté, mais plus personne sur le port
        }
        catch (TaskCanceledException)
        {
            // client occupé : on attend le prochain passage
        }
        catch (Exception e)
        {
            Journal.Noter(e, "Surveillance du client LoL");
        }
        finally
        {
            Interlocked.Exchange(ref _enCours, 0);
        }
    }

    /// <summary>Le client du lockfile actuel ; un nouveau quand le client a redémarré, null sans lockfile.</summary>
    private HttpClient? Connecter()
    {
        string? texte = null;
        try
        {
            using var f = new FileStream(Path.Combine(DossierClient ?? "", "lockfile"),
                FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete);
            texte = new StreamReader(f).ReadToEnd();
        }
        catch (Exception e) when (e is IOException or UnauthorizedAccessException) { }

        lock (_verrou)
        {
            if (texte == _lockfile)
                return _http;
            // L'ancien client n'est pas fermé : un appel en cours s'y termine.
            _lockfile = texte;
            _http = null;
            Connexion = null;
            _noms.Clear();
            if (texte?.Trim().Split(':') is [var nom, var pid, var port, var motDePasse, _]
                && int.TryParse(pid, out int p) && int.TryParse(port, out int n))
            {
                _http = LcuClient.CreerHttp(new Uri($"https://127.0.0.1:{n}/"), motDePasse);
                Connexion = (n, nom, p);
            }
            return _http;
        }
    }

    private static async Task<(int, JsonNode?, string)> EnvoyerAsync(HttpClient http, HttpMethod methode, string chemin, JsonNode? corps)
    {
        using var requete = new HttpRequestMessage(methode, chemin);
        if (corps is not null)
            requete.Content = new StringContent(corps.ToJsonString(), Encoding.UTF8, "application/json");
        using HttpResponseMessage r = await http.SendAsync(requete);
        string texte = await r.Content.ReadAsStringAsync();
        JsonNode? n = null;
        try { n = texte.Length > 0 ? JsonNode.Parse(texte) : null; }
        catch (JsonException) { }
        return ((int)r.StatusCode, n, texte);
    }

    /// <summary>Lecture de la surveillance : hors journal, null si le statut n'est pas un succès.</summary>
    private static async Task<JsonNode?> Lire(HttpClient http, string chemin)
    {
        (int statut, JsonNode? n, _) = await EnvoyerAsync(http, HttpMethod.Get, chemin, null);
        return statut is >= 200 and < 300 ? n : null;
    }

    private async Task<EtatLol> LireEtatAsync()
    {
        if (Connecter() is not { } http)
            return EtatLol.Initial;
        if (await Lire(http, "lol-summoner/v1/current-summoner") is not { } moi)
            return EtatLol.Initial with { Client = EtatClient.SansCompte };

        int icone = (int?)moi["profileIconId"] ?? 0;
        var compte = new CompteRiot((string?)moi["puuid"] ?? "", (long?)moi["summonerId"] ?? 0,
            (string?)moi["gameName"] ?? "", (string?)moi["tagLine"] ?? "",
            (int?)moi["summonerLevel"] ?? 0, icone, _dd.ImageIcone(icone));
        string phase = (string?)await Lire(http, "lol-gameflow/v1/gameflow-phase") ?? "None";

        var rangs = ((await Lire(http, "lol-ranked/v1/current-ranked-stats"))?["queues"] as JsonArray ?? [])
            .Select(q => new RangClasse((string?)q?["queueType"] ?? "", (string?)q?["tier"] ?? "",
                (string?)q?["division"] ?? "", (int?)q?["leaguePoints"] ?? 0, (int?)q?["wins"] ?? 0, (int?)q?["losses"] ?? 0))
            .ToList();

        string? serveur = Plateforme((string?)(await Lire(http, "riotclient/region-locale"))?["region"])
            ?? ((string?)(await Lire(http, "lol-chat/v1/me"))?["platformId"])?.ToLowerInvariant();

        LobbyLol? lobby = await Lire(http, "lol-lobby/v2/lobby") is { } l ? await LobbyAsync(http, l) : null;

        var invitations = new List<InvitationLol>();
        foreach (JsonNode? i in await Lire(http, "lol-lobby/v2/received-invitations") as JsonArray ?? [])
            if ((string?)i?["state"] == "Pending")
                invitations.Add(new InvitationLol((string?)i["invitationId"] ?? "",
                    (string?)i["fromSummonerName"] ?? (await NomAsync(http, (long?)i["fromSummonerId"] ?? 0)).Nom,
                    EtatLol.NomFile((int?)i["gameConfig"]?["queueId"] ?? -1)));

        string? champion = phase == "ChampSelect" ? await ChampionAsync(http) : null;

        PartieEnCours? partie = null;
        if (phase is "GameStart" or "InProgress" or "Reconnect")
        {
            JsonNode? session = await Lire(http, "lol-gameflow/v1/session");
            int? file = (int?)session?["gameData"]?["queue"]?["id"];
            var jeu = await _jeu.LireAsync(CancellationToken.None);
            partie = new PartieEnCours(file is { } f ? EtatLol.NomFile(f) : "", (string?)session?["map"]?["name"] ?? "",
                jeu?.Duree, jeu?.Joueurs.FirstOrDefault(j => j.EstMoi)?.Champion, jeu?.Joueurs ?? []);
        }

        return new EtatLol(EtatClient.Connecte, compte, rangs, phase, champion, partie, lobby, invitations, serveur);
    }

    /// <summary>La région du client (« NA », « EUW »…) en identifiant de plateforme (« na1 », « euw1 »…).</summary>
    private static string? Plateforme(string? region) => region?.ToLowerInvariant() switch
    {
        null or "" => null,
        "eune" => "eun1",
        "lan" => "la1",
        "las" => "la2",
        "oce" => "oc1",
        "kr" or "ru" => region.ToLowerInvariant(),
        var r when char.IsDigit(r[^1]) => r,
        var r => r + "1",
    };

    private async Task<LobbyLol> LobbyAsync(HttpClient http, JsonNode l)
    {
        int file = (int?)l["gameConfig"]?["queueId"] ?? -1;
        long moi = (long?)l["localMember"]?["summonerId"] ?? 0;
        var membres = new List<MembreLobby>();
        foreach (JsonNode? m in l["members"] as JsonArray ?? [])
        {
            long id = (long?)m?["summonerId"] ?? 0;
            var (nom, riotId) = await NomAsync(http, id);
            membres.Add(new MembreLobby(nom, (string?)m?["puuid"] ?? "", id, (int?)m?["summonerIconId"] ?? 0,
                (bool?)m?["isLeader"] ?? false, id == moi,
                (string?)m?["firstPositionPreference"] ?? "", (string?)m?["secondPositionPreference"] ?? "", riotId));
        }
        var invites = (l["invitations"] as JsonArray ?? [])
            .Where(i => (string?)i?["state"] == "Pending")
            .Select(i => (string?)i?["toSummonerName"] ?? "")
            .ToList();
        return new LobbyLol(file, EtatLol.NomFile(file), (bool?)l["gameConfig"]?["isCustom"] ?? false,
            (bool?)l["localMember"]?["isLeader"] ?? false, membres, invites);
    }

    /// <summary>Le nom d'un invocateur par son identifiant, retenu tant que le client tourne.</summary>
    private async Task<(string Nom, string? RiotId)> NomAsync(HttpClient http, long id)
    {
        lock (_verrou)
            if (_noms.TryGetValue(id, out var connu))
                return connu;
        if (await Lire(http, $"lol-summoner/v1/summoners/{id}") is not { } s)
            return ("", null);
        string nom = (string?)s["gameName"] ?? "";
        var lu = (nom, $"{nom}#{(string?)s["tagLine"]}");
        lock (_verrou)
            _noms[id] = lu;
        return lu;
    }

    /// <summary>Le nom (dans la langue du client) du champion choisi en sélection.</summary>
    private async Task<string?> ChampionAsync(HttpClient http)
    {
        JsonNode? s = await Lire(http, "lol-champ-select/v1/session");
        int cellule = (int?)s?["localPlayerCellId"] ?? -1;
        int id = (s?["myTeam"] as JsonArray ?? [])
            .Where(j => (int?)j?["cellId"] == cellule)
            .Select(j => (int?)j?["championId"] ?? 0)
            .FirstOrDefault();
        if (id <= 0)
            return null;
        if (!_champions.TryGetValue(id, out string? nom)
            && (string?)(await Lire(http, $"lol-game-data/assets/v1/champions/{id}.json"))?["name"] is { } lu)
            _champions[id] = nom = lu;
        return nom;
    }

    /// <summary>Publie l'état s'il a changé, la phase d'abord.</summary>
    private void Publier(EtatLol etat)
    {
        string empreinte = JsonSerializer.Serialize(etat);
        if (empreinte == _empreinte)
            return;
        _empreinte = empreinte;
        EtatLol ancien = Etat;
        Etat = etat;
        if (ancien.Phase != etat.Phase)
            PhaseChangee?.Invoke(ancien.Phase, etat.Phase, etat);
        Change?.Invoke(etat);
    }

    public void Dispose()
    {
        _minuterie?.Dispose();
        _jeu.Dispose();
    }
}
