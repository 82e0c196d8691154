// Stand-in du client League of Legends (le LCU, HTTPS + Basic riot:mot de passe, trouvé par
// son lockfile) et de l'API de la partie en cours (Live Client Data, HTTPS sans mot de passe),
// pour qu'Aldanix voie un client sur une machine sans LoL. Il sert, depuis son propre état,
// les routes qu'appelle l'application : un invocateur et ses rangs, des amis, un salon,
// les invitations envoyées et reçues, la phase, un historique avec une partie personnalisée.
using System.Net;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Text.Json.Nodes;

namespace ClientLol;

public sealed class ClientSimule : IAsyncDisposable
{
    sealed record Joueur(long Id, string Nom, string Tag, int Icone, string Champion, string Dispo = "", string Statut = "")
    {
        public string Puuid => $"00000000-0000-4000-8000-{Id:D12}";
        public string RiotId => $"{Nom}#{Tag}";
    }

    sealed class Salon(int file, bool perso, long chef)
    {
        public int File = file;
        public bool Perso = perso;
        public long Chef = chef;
        public List<long> Membres = [];
        public Dictionary<long, string> Invites = [];
    }

    // Moi, mes quatre amis, puis cinq inconnus : les dix joueurs de la partie.
    static readonly Joueur[] Joueurs =
    [
        new(1001, "Sydario", "QC1", 29, "Zoé"),
        new(1002, "Brumelune", "QC1", 4568, "Lulu", "chat"),
        new(1003, "Korrigan", "QC2", 588, "Ornn", "away"),
        new(1004, "Vaillance", "CAN", 3150, "Jinx", "dnd", "inGame"),
        new(1005, "Ombrelac", "QC1", 23, "Ahri", "offline"),
        new(1006, "Cendrelin", "NA1", 7, "Garen"),
        new(1007, "Mistral", "NA1", 9, "Lux"),
        new(1008, "Pierrefeu", "NA1", 11, "Darius"),
        new(1009, "Loupgris", "NA1", 13, "Vayne"),
        new(1010, "Rivebrune", "NA1", 15, "Thresh"),
    ];
    static Joueur Moi => Joueurs[0];
    const int ChampionChoisi = 142, FileTournoi = 3140;

    readonly object _v = new();
    readonly string _lockfile, _motDePasse = Convert.ToHexString(RandomNumberGenerator.GetBytes(12));
    readonly List<JsonObject> _recues = [Invitation(1, Joueurs[1], 440)];
    readonly HashSet<string> _conversations = [];
    WebApplication _lcu = null!, _jeu = null!;
    string _phase = "None";
    int _icone = Moi.Icone;
    Salon? _salon;
    DateTime _debut;

    ClientSimule(string dossier) => _lockfile = Path.Combine(dossier, "lockfile");

    public int Port { get; private set; }
    public int PortJeu { get; private set; }

    /// <summary>Démarre le client (port libre) et l'API de partie (<paramref name="portJeu"/>, 0 = libre), puis écrit le lockfile.</summary>
    public static async Task<ClientSimule> DemarrerAsync(string dossier, int portJeu = 2999)
    {
        var c = new ClientSimule(dossier);
        using var cle = ECDsa.Create(ECCurve.NamedCurves.nistP256);
        using var brut = new CertificateRequest("CN=127.0.0.1", cle, HashAlgorithmName.SHA256)
            .CreateSelfSigned(DateTimeOffset.Now.AddDays(-1), DateTimeOffset.Now.AddYears(1));
        var cert = X509CertificateLoader.LoadPkcs12(brut.Export(X509ContentType.Pfx), null);
        c._lcu = Hote(0, cert, c.RoutesClient);
        c._jeu = Hote(portJeu, cert, c.RoutesJeu);
        await c._lcu.StartAsync();
        await c._jeu.StartAsync();
        c.Port = new Uri(c._lcu.Urls.First()).Port;
        c.PortJeu = new Uri(c._jeu.Urls.First()).Port;
        Directory.CreateDirectory(dossier);
        // The process id written is that of the process running this stub, not that of a separate
        // client process.
        File.WriteAllText(c._lockfile, $"LeagueClient:{Environment.ProcessId}:{c.Port}:{c._motDePasse}:https");
        return c;
    }

    static WebApplication Hote(int port, X509Certificate2 cert, Action<WebApplication> routes)
    {
        var b = WebApplication.CreateSlimBuilder();
        b.Logging.ClearProviders();
        b.WebHost.ConfigureKestrel(k => k.Listen(IPAddress.Loopback, port, l => l.UseHttps(cert)));
        var app = b.Build();
        routes(app);
        return app;
    }

    /// <summary>Une commande de l'entrée standard ; renvoie ce qui a changé.</summary>
    public string Commande(string commande)
    {
        lock (_v)
        {
            switch (commande)
            {
                case "invitation":
                    var de = Joueurs[1 + _recues.Count % 4];
                    _recues.Add(Invitation(_recues.Count + 1, de, 420));
                    return $"invitation reçue de {de.RiotId}";
                case "acceptent" when _salon is not null:
                    foreach (var (id, _) in _salon.Invites.Where(i => i.Value == "Pending").ToList())
                    {
                        _salon.Invites[id] = "Accepted";
                        _salon.Membres.Add(id);
                    }
                    return $"{_salon.Membres.Count} dans le salon";
            }
            string? phase = commande switch
            {
                "file" => "Matchmaking",
                "prete" => "ReadyCheck",
                "selection" => "ChampSelect",
                "partie" => "InProgress",
                "fin" => "EndOfGame",
                _ => null,
            };
            if (phase is null)
                return "commande inconnue";
            if (phase == "InProgress")
                _debut = DateTime.UtcNow;
            return _phase = phase;
        }
    }

    static JsonObject Invitation(int id, Joueur de, int file) => new()
    {
        ["invitationId"] = id.ToString(), ["fromSummonerId"] = de.Id, ["fromSummonerName"] = de.Nom,
        ["gameConfig"] = new JsonObject { ["queueId"] = file }, ["state"] = "Pending",
    };

    static IResult Json(JsonNode? n) => Results.Content(n?.ToJsonString() ?? "null", "application/json");

    static IResult Erreur(int statut, string message) => Results.Content(new JsonObject
    {
        ["httpStatus"] = statut, ["errorCode"] = "RPC_ERROR", ["message"] = message,
    }.ToJsonString(), "application/json", statusCode: statut);

    static async Task<JsonNode?> Corps(HttpRequest r) =>
        JsonNode.Parse(await new StreamReader(r.Body).ReadToEndAsync() is { Length: > 0 } t ? t : "null");

    JsonObject Invocateur(Joueur j) => new()
    {
        ["summonerId"] = j.Id, ["puuid"] = j.Puuid, ["gameName"] = j.Nom, ["tagLine"] = j.Tag,
        ["summonerLevel"] = 30 + j.Id % 100 * 17, ["profileIconId"] = j == Moi ? _icone : j.Icone,
    };

    IResult Trouver(Func<Joueur, bool> filtre) =>
        Joueurs.FirstOrDefault(filtre) is { } j ? Json(Invocateur(j)) : Erreur(404, "Invocateur introuvable");

    JsonObject SalonJson(Salon s) => new()
    {
        ["gameConfig"] = new JsonObject { ["queueId"] = s.File, ["isCustom"] = s.Perso },
        ["localMember"] = new JsonObject { ["summonerId"] = Moi.Id, ["isLeader"] = s.Chef == Moi.Id },
        ["members"] = new JsonArray([.. s.Membres.Select(id => Joueurs.First(j => j.Id == id)).Select(j => new JsonObject
        {
            ["summonerId"] = j.Id, ["puuid"] = j.Puuid, ["summonerIconId"] = j == Moi ? _icone : j.Icone,
            ["isLeader"] = j.Id == s.Chef, ["firstPositionPreference"] = "MIDDLE", ["secondPositionPreference"] = "UTILITY",
        })]),
        ["invitations"] = new JsonArray([.. s.Invites.Select(i => new JsonObject
        {
            ["toSummonerName"] = Joueurs.First(j => j.Id == i.Key).Nom, ["state"] = i.Value,
        })]),
    };

    IResult Ouvrir(Salon s)
    {
        s.Membres.Add(Moi.Id);
        _salon = s;
        _phase = "Lobby";
        return Json(SalonJson(s));
    }

    /// <summary>Une partie de l'historique : les dix joueurs, mes cinq premiers gagnent.</summary>
    static JsonObject Partie(long id, int file) => new()
    {
        ["gameId"] = id, ["queueId"] = file, ["gameCreation"] = 1760000000000 + id, ["gameDuration"] = 1850,
        ["gameMode"] = "CLASSIC", ["mapId"] = 11,
        ["participantIdentities"] = new JsonArray([.. Joueurs.Select((j, i) => new JsonObject
        {
            ["participantId"] = i + 1, ["player"] = new JsonObject { ["gameName"] = j.Nom, ["tagLine"] = j.Tag },
        })]),
        ["participants"] = new JsonArray([.. Joueurs.Select((j, i) =>
        {
            var stats = new JsonObject
            {
                ["win"] = i < 5, ["kills"] = 3 + i, ["deaths"] = 2 + i % 4, ["assists"] = 5 + i % 3,
                ["totalMinionsKilled"] = 120 + 9 * i, ["neutralMinionsKilled"] = 4 * i, ["goldEarned"] = 9000 + 300 * i,
                ["totalDamageDealtToChampions"] = 14000 + 900 * i, ["visionScore"] = 20 + i,
            };
            for (int o = 0; o <= 6; o++)
                stats[$"item{o}"] = o < 6 ? 1001 + o + i : 3340;
            return new JsonObject { ["participantId"] = i + 1, ["teamId"] = i < 5 ? 100 : 200, ["championId"] = 10 + i, ["stats"] = stats };
        })]),
    };

    void RoutesClient(WebApplication a)
    {
        string attendu = "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes("riot:" + _motDePasse));
        a.Use(async (ctx, suite) =>
        {
            if (ctx.Request.Headers.Authorization == attendu)
                await suite();
            else
                ctx.Response.StatusCode = 401;
        });

        a.MapGet("/lol-summoner/v1/current-summoner", () => { lock (_v) return Json(Invocateur(Moi)); });
        a.MapPut("/lol-summoner/v1/current-summoner/icon", async (HttpRequest r) =>
        {
            var corps = await Corps(r);
            lock (_v)
            {
                _icone = (int?)corps?["profileIconId"] ?? _icone;
                return Json(Invocateur(Moi));
            }
        });
        a.MapGet("/lol-summoner/v1/summoners/{id:long}", (long id) => Trouver(j => j.Id == id));
        a.MapGet("/lol-summoner/v2/summoners/puuid/{puuid}", (string puuid) => Trouver(j => j.Puuid == puuid));
        a.MapGet("/lol-summoner/v1/summoners-by-puuid-cached/{puuid}", (string puuid) => Trouver(j => j.Puuid == puuid));
        a.MapGet("/lol-summoner/v1/alias/lookup", (string gameName, string tagLine) => Trouver(j =>
            j.Nom.Equals(gameName, StringComparison.OrdinalIgnoreCase) && j.Tag.Equals(tagLine, StringComparison.OrdinalIgnoreCase)));
        // This is a fixed list (7, 23 and the starting icon 29), unlike the real client, which
        // lists the icons the account owns; an icon set through the icon route is not added here.
        a.MapGet("/lol-inventory/v2/inventory/SUMMONER_ICON", () =>
            Json(new JsonArray([.. new[] { 7, 23, Moi.Icone }.Select(i => new JsonObject { ["itemId"] = i })])));
        a.MapGet("/riotclient/region-locale", () =>
            Json(new JsonObject { ["region"] = "NA", ["locale"] = "fr_FR", ["webRegion"] = "na" }));
        a.MapGet("/lol-chat/v1/me", () => Json(new JsonObject
        {
            ["gameName"] = Moi.Nom, ["gameTag"] = Moi.Tag, ["platformId"] = "NA1", ["availability"] = "chat",
        }));
        a.MapGet("/lol-ranked/v1/current-ranked-stats", () => Json(new JsonObject
        {
            ["queues"] = new JsonArray(
                new JsonObject { ["queueType"] = "RANKED_SOLO_5x5", ["tier"] = "GOLD", ["division"] = "II", ["leaguePoints"] = 64, ["wins"] = 48, ["losses"] = 41 },
                new JsonObject { ["queueType"] = "RANKED_FLEX_SR", ["tier"] = "NONE", ["division"] = "NA", ["leaguePoints"] = 0, ["wins"] = 0, ["losses"] = 0 }),
        }));
        a.MapGet("/lol-game-queues/v1/queues", () => Json(new JsonArray([.. new[] { 400, 420, 440, 450, 480 }
            .Select(id => new JsonObject { ["id"] = id, ["category"] = "PvP", ["mapId"] = id == 450 ? 12 : 11, ["gameMode"] = id == 450 ? "ARAM" : "CLASSIC", ["name"] = $"File {id}", ["queueAvailability"] = "Available" })
            .Append(new JsonObject { ["id"] = FileTournoi, ["category"] = "Custom", ["mapId"] = 11, ["gameMode"] = "CLASSIC", ["name"] = "Tournament Draft", ["queueAvailability"] = "Available" })])));

        a.MapGet("/lol-gameflow/v1/gameflow-phase", () => { lock (_v) return Json(_phase); });
        a.MapGet("/lol-gameflow/v1/session", () =>
        {
            lock (_v)
                return Json(new JsonObject
                {
                    ["phase"] = _phase,
                    ["gameData"] = new JsonObject { ["queue"] = _salon is null ? null : new JsonObject { ["id"] = _salon.File } },
                    ["map"] = new JsonObject { ["id"] = 11, ["name"] = "Faille de l'invocateur" },
                });
        });
        a.MapGet("/lol-champ-select/v1/session", () =>
        {
            lock (_v)
                return _phase != "ChampSelect" ? Erreur(404, "Pas de sélection des champions")
                    : Json(new JsonObject
                    {
                        ["localPlayerCellId"] = 2,
                        ["myTeam"] = new JsonArray(new JsonObject { ["cellId"] = 1, ["championId"] = 117 },
                            new JsonObject { ["cellId"] = 2, ["championId"] = ChampionChoisi }),
                    });
        });
        a.MapGet("/lol-game-data/assets/v1/champions/{id:int}.json", (int id) => id == ChampionChoisi
            ? Json(new JsonObject { ["id"] = id, ["name"] = Moi.Champion }) : Erreur(404, "Champion inconnu"));

        a.MapGet("/lol-lobby/v2/lobby", () => { lock (_v) return _salon is null ? Erreur(404, "LOBBY_NOT_FOUND") : Json(SalonJson(_salon)); });
        a.MapPost("/lol-lobby/v2/lobby", async (HttpRequest r) =>
        {
            var corps = await Corps(r);
            if ((int?)corps?["queueId"] is not { } file)
                return Erreur(400, "queueId manquant");
            lock (_v)
                return Ouvrir(new Salon(file, (bool?)corps["isCustom"] ?? false, Moi.Id));
        });
        a.MapDelete("/lol-lobby/v2/lobby", () =>
        {
            lock (_v)
            {
                if (_salon is null)
                    return Erreur(404, "LOBBY_NOT_FOUND");
                _salon = null;
                _phase = "None";
                return Results.NoContent();
            }
        });
        a.MapPost("/lol-lobby/v2/lobby/invitations", async (HttpRequest r) =>
        {
            var ids = (await Corps(r) as JsonArray ?? []).Select(i => (long?)i?["toSummonerId"] ?? 0).ToList();
            lock (_v)
            {
                if (_salon is null)
                    return Erreur(404, "LOBBY_NOT_FOUND");
                if (ids.Any(id => Joueurs.All(j => j.Id != id)))
                    return Erreur(400, "Invocateur inconnu");
                foreach (long id in ids.Where(id => !_salon.Membres.Contains(id)))
                    _salon.Invites[id] = "Pending";
                return Json(SalonJson(_salon)["invitations"]);
            }
        });
        a.MapGet("/lol-lobby/v2/received-invitations", () => { lock (_v) return Json(new JsonArray([.. _recues.Select(i => i.DeepClone())])); });
        a.MapPost("/lol-lobby/v2/received-invitations/{id}/{reponse}", (string id, string reponse) =>
        {
            lock (_v)
            {
                var i = _recues.FirstOrDefault(i => (string?)i["invitationId"] == id && (string?)i["state"] == "Pending");
                if (i is null || reponse is not ("accept" or "decline"))
                    return Erreur(404, "Invitation introuvable");
                i["state"] = reponse == "accept" ? "Accepted" : "Declined";
                if (reponse == "decline")
                    return Results.NoContent();
                long de = (long)i["fromSummonerId"]!;
                var salon = new Salon((int)i["gameConfig"]!["queueId"]!, false, de);
                salon.Membres.Add(de);
                return Ouvrir(salon);
            }
        });
        // The code is ignored, so any code joins, unlike the real client; leader id 0 matches no
        // player, so localMember.isLeader comes out false.
        a.MapPost("/lol-lobby/v1/tournaments/{code}/join", (string code) =>
        {
            lock (_v)
                return Ouvrir(new Salon(FileTournoi, true, 0));
        });

        a.MapGet("/lol-chat/v1/friends", () => Json(new JsonArray([.. Joueurs[1..5].Select(j => new JsonObject
        {
            ["id"] = j.Puuid, ["gameName"] = j.Nom, ["gameTag"] = j.Tag, ["puuid"] = j.Puuid, ["icon"] = j.Icone,
            ["availability"] = j.Dispo, ["product"] = "league_of_legends",
            ["lol"] = new JsonObject { ["gameStatus"] = j.Statut == "" ? "outOfGame" : j.Statut, ["gameQueueType"] = j.Statut == "" ? "" : "RANKED_SOLO_5x5" },
        })])));
        a.MapPost("/lol-chat/v1/conversations", async (HttpRequest r) =>
        {
            var corps = await Corps(r);
            lock (_v)
                _conversations.Add((string?)corps?["id"] ?? "");
            return Json(corps);
        });
        a.MapPost("/lol-chat/v1/conversations/{id}/messages", async (string id, HttpRequest r) =>
        {
            var corps = await Corps(r);
            lock (_v)
                if (!_conversations.Contains(id))
                    return Erreur(404, "Conversation introuvable");
            // The message is only written to standard output and is neither delivered nor stored.
            Console.WriteLine($"message à {Joueurs.FirstOrDefault(j => j.Puuid == id)?.RiotId ?? id} : {(string?)corps?["body"]}");
            return Json(corps);
        });

        // Every call returns the same two games, with the custom game (queue 0) first; only ids
        // 7000 and 7001 resolve below.
        a.MapGet("/lol-match-history/v1/products/lol/current-summoner/matches", () => Json(new JsonObject
        {
            ["games"] = new JsonObject { ["games"] = new JsonArray(Partie(7001, 0), Partie(7000, 420)) },
        }));
        a.MapGet("/lol-match-history/v1/games/{id:long}", (long id) =>
            id is 7000 or 7001 ? Json(Partie(id, id == 7001 ? 0 : 420)) : Erreur(404, "Partie introuvable"));
    }

    /// <summary>L'API de la partie : seulement pendant la partie, les scores suivent le temps.</summary>
    void RoutesJeu(WebApplication a) => a.MapGet("/liveclientdata/allgamedata", () =>
    {
        lock (_v)
        {
            if (_phase != "InProgress")
                return Results.NotFound();
            // Scores are derived from elapsed minutes: after 12 minutes, player 0 has 12/3 = 4
            // kills, 12/4 = 3 deaths, 12/2 = 6 assists and 12*5 = 60 creep score.
            double temps = (DateTime.UtcNow - _debut).TotalSeconds, minutes = temps / 60;
            return Json(new JsonObject
            {
                ["activePlayer"] = new JsonObject { ["riotId"] = Moi.RiotId },
                ["allPlayers"] = new JsonArray([.. Joueurs.Select((j, i) => new JsonObject
                {
                    ["riotId"] = j.RiotId, ["riotIdGameName"] = j.Nom, ["championName"] = j.Champion, ["team"] = i < 5 ? "ORDER" : "CHAOS",
                    ["scores"] = new JsonObject
                    {
                        ["kills"] = (int)(minutes / (3 + i % 4)), ["deaths"] = (int)(minutes / (4 + i % 3)),
                        ["assists"] = (int)(minutes / (2 + i % 5)), ["creepScore"] = (int)(minutes * (5 + i % 3)),
                    },
                })]),
                ["gameData"] = new JsonObject { ["gameTime"] = temps },
            });
        }
    });

    public async ValueTask DisposeAsync()
    {
        File.Delete(_lockfile);
        await _lcu.StopAsync();
        await _jeu.StopAsync();
        await _lcu.DisposeAsync();
        await _jeu.DisposeAsync();
    }
}
