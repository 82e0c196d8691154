using System.Net.Http;
using System.Text.Json.Nodes;

namespace garnevan.sydario.com.Services.Lcu;

/// <summary>Actions sur le client League of Legends ouvert.</summary>
public sealed class ActionsLcu
{
    private readonly SurveillantLol _lol;

    public ActionsLcu(SurveillantLol surveillant) => _lol = surveillant;

    /// <summary>Résultat d'une action : réussite et message à afficher.</summary>
    public sealed record Resultat(bool Ok, string Message);

    // Chaque action renvoie un Resultat, jamais d'exception : InvalidOperationException
    // (client absent) et HttpRequestException / TaskCanceledException (client qui ne
    // répond pas) deviennent un texte de Resultat.

    /// <summary>
    /// Construit le résultat d'un statut refusé : annonce l'échec en le commentant du
    /// message d'erreur de l'API quand il y en a un, sinon du code de statut.
    /// </summary>
    private static Resultat Echec(int statut, JsonNode? n, string defaut)
    {
        // With a message: "defaut (msg)"; without one: "defaut (code 404)".
        string? msg = (string?)n?["message"];
        string suffixe = msg is { Length: > 0 } ? $" ({msg})" : $" (code {statut})";
        return new Resultat(false, defaut + suffixe);
    }

    /// <summary>Appelle le client et traduit la réponse en Resultat.</summary>
    private async Task<Resultat> Faire(HttpMethod methode, string chemin, JsonNode? corps, string succes, string echec)
    {
        try
        {
            (int statut, JsonNode? reponse) = await _lol.AppelerAsync(methode, chemin, corps);
            // Only 2xx counts as success. The body of a successful reply is not read, so an empty
            // 204 is fine.
            return statut is >= 200 and < 300 ? new Resultat(true, succes) : Echec(statut, reponse, echec);
        }
        catch (Exception ex) when (ex is InvalidOperationException or HttpRequestException or TaskCanceledException)
        {
            return new Resultat(false, Panne(ex));
        }
    }

    /// <summary>Le texte d'un client absent (InvalidOperationException) ou qui ne répond pas.</summary>
    private static string Panne(Exception ex) =>
        ex is InvalidOperationException ? ex.Message : T.X("Le client League of Legends ne répond pas.");

    /// <summary>Change l'icône de profil du joueur connecté.</summary>
    public Task<Resultat> ChangerIconeAsync(int icone) => Faire(
        HttpMethod.Put, "lol-summoner/v1/current-summoner/icon",
        new JsonObject { ["profileIconId"] = icone }, T.X("Icône changée."), T.X("Le client a refusé de changer l'icône"));

    /// <summary>Accepte une invitation de salon reçue.</summary>
    public Task<Resultat> AccepterInvitationAsync(string id) => Faire(
        HttpMethod.Post, $"lol-lobby/v2/received-invitations/{Uri.EscapeDataString(id)}/accept", null,
        T.X("Invitation acceptée."), T.X("Impossible d'accepter l'invitation"));

    /// <summary>Refuse une invitation de salon reçue.</summary>
    public Task<Resultat> RefuserInvitationAsync(string id) => Faire(
        HttpMethod.Post, $"lol-lobby/v2/received-invitations/{Uri.EscapeDataString(id)}/decline", null,
        T.X("Invitation refusée."), T.X("Impossible de refuser l'invitation"));

    /// <summary>
    /// Entre dans la partie d'un tournoi avec son code. Le code est débarrassé de ses
    /// espaces en bord avant d'être envoyé au client.
    /// </summary>
    public Task<Resultat> EntrerTournoiAsync(string code) => Faire(
        HttpMethod.Post,
        $"lol-lobby/v1/tournaments/{Uri.EscapeDataString(code.Trim())}/join", null,
        T.X("Tu es dans la partie du tournoi."),
        T.X("Le client n'a pas pu entrer avec ce code"));

    /// <summary>File de repli quand aucune file tournoi n'est trouvée dans le client.</summary>
    private const int FileTournoiParDefaut = 3130;

    /// <summary>Ouvre le salon sur la file indiquée.</summary>
    public Task<Resultat> OuvrirSalonAsync(int fileId) => Faire(
        HttpMethod.Post, "lol-lobby/v2/lobby", new JsonObject { ["queueId"] = fileId },
        T.X("Salon ouvert."), T.X("Impossible d'ouvrir le salon"));

    /// <summary>
    /// Ouvre le salon d'une PARTIE PERSONNALISÉE sur la file tournoi (isCustom = true),
    /// avec nom et mot de passe, en 5 contre 5 sur la Faille de l'invocateur.
    /// </summary>
    public async Task<Resultat> OuvrirPartiePersonnaliseeAsync(string nom, string motDePasse)
    {
        // Resolved first because the same id goes both into queueId and into the mutators id.
        int file = await FileTournoiAsync();
        return await Faire(
            HttpMethod.Post, "lol-lobby/v2/lobby",
            new JsonObject
            {
                ["queueId"] = file,
                ["isCustom"] = true,
                ["customGameLobby"] = new JsonObject
                {
                    ["lobbyName"] = nom,
                    ["lobbyPassword"] = motDePasse,
                    ["configuration"] = new JsonObject
                    {
                        ["gameMode"] = "CLASSIC", ["mapId"] = 11, ["mutators"] = new JsonObject { ["id"] = file },
                        ["spectatorPolicy"] = "AllAllowed", ["teamSize"] = 5
                    }
                }
            },
            T.X("Partie personnalisée ouverte."), T.X("Impossible d'ouvrir la partie personnalisée"));
    }

    /// <summary>
    /// Identifiant de la file tournoi disponible dans le client (personnalisée, carte 11,
    /// CLASSIC, nom contenant « Tournament »), sinon la file de repli.
    /// </summary>
    private async Task<int> FileTournoiAsync()
    {
        try
        {
            // The first queue meeting every condition wins. The name test is case-insensitive and
            // a missing name counts as empty.
            if (await _lol.LireAsync("lol-game-queues/v1/queues") is JsonArray files)
                foreach (JsonNode? q in files)
                    if ((string?)q?["category"] == "Custom" && (int?)q?["mapId"] == 11
                     && (string?)q?["gameMode"] == "CLASSIC"
                     && ((string?)q?["name"] ?? "").Contains("Tournament", StringComparison.OrdinalIgnoreCase)
                     && (string?)q?["queueAvailability"] == "Available"
                     && (int?)q?["id"] is { } id)
                        return id;
        }
        catch (Exception ex) when (ex is InvalidOperationException or HttpRequestException or TaskCanceledException)
        { }
        // Reached when nothing matches, when the reply is not an array, or when the client is
        // absent or silent.
        return FileTournoiParDefaut;
    }

    /// <summary>Amis du compte avec leur statut, triés par statut puis par Riot ID.</summary>
    public async Task<IReadOnlyList<AmiLol>> AmisAsync()
    {
        // A reply that is not an array gives an empty list.
        if (await _lol.LireAsync("lol-chat/v1/friends") is not JsonArray liste)
            return [];
        return liste
            .Select(a =>
            {
                string gameName = (string?)a?["gameName"] ?? "";
                string tag = (string?)a?["gameTag"] ?? "";
                string disponibilite = (string?)a?["availability"] ?? "offline";
                string gameStatus = (string?)a?["lol"]?["gameStatus"] ?? "";
                string produit = (string?)a?["product"] ?? "";
                // The order matters: offline, then mobile, then another Riot product, then the LoL
                // game status, then away/dnd. For example availability "chat", product
                // "league_of_legends" and gameStatus "inQueue" give ("en-partie", "en file
                // d'attente"). "dnd" with no game status is also shown as in game.
                var (statut, detail) = disponibilite == "offline"
                    ? ("hors-ligne", (string?)null)
                    : (disponibilite == "mobile"
                        ? (statut: "mobile", detail: (string?)T.X("sur l'appli Riot"))
                        : produit is { Length: > 0 } && produit != "league_of_legends"
                        ? (statut: "autre-jeu", detail: (string?)T.X("Riot Client, pas dans LoL"))
                        : gameStatus switch
                        {
                            "inGame" => ("en-partie", FileLisible((string?)a?["lol"]?["gameQueueType"])),
                            "championSelect" => ("en-partie", T.X("sélection des champions")),
                            "inQueue" => ("en-partie", T.X("en file d'attente")),
                            "spectating" => ("en-partie", T.X("regarde une partie")),
                            _ when disponibilite == "away" => ("absent", "absent"),
                            _ when disponibilite == "dnd" => ("en-partie", T.X("occupé")),
                            _ => ("disponible", (string?)null)
                        });

                // "Name#TAG", or the bare name when there is no tag; entries whose name ends up
                // empty are dropped below. The chat id falls back from id to pid to an empty
                // string.
                return new AmiLol(
                    tag.Length > 0 ? $"{gameName}#{tag}" : gameName,
                    (string?)a?["puuid"] ?? "",
                    (int?)a?["icon"] ?? 0,
                    statut, detail,
                    (string?)a?["id"] ?? (string?)a?["pid"] ?? "");
            })
            .Where(a => a.RiotId.Length > 0)
            .OrderBy(a => a.Ordre).ThenBy(a => a.RiotId, StringComparer.OrdinalIgnoreCase)
            .ToList();
    }

    /// <summary>Traduit le type de file LCU en libellé lisible (« en ARAM »…).</summary>
    private static string FileLisible(string? file) => file switch
    {
        "RANKED_SOLO_5x5" => T.X("en classé Solo/Duo"),
        "RANKED_FLEX_SR" => T.X("en classé Flex"),
        "ARAM_UNRANKED_5x5" => T.X("en ARAM"),
        "NORMAL" or "NORMAL_5x5_DRAFT" or "DRAFT_PICK" => T.X("en normale"),
        "SWIFTPLAY" => T.X("en partie rapide"),
        "CUSTOM" => T.X("en partie personnalisée"),
        _ => T.X("en partie"),
    };

    /// <summary>
    /// Envoie un message dans la conversation privée avec l'ami, par son identifiant chat.
    /// En cas d'échec, crée d'abord la conversation puis retente l'envoi.
    /// </summary>
    public async Task<Resultat> EnvoyerMessageAsync(string pid, string texte)
    {
        // The pid is escaped so that characters such as '/' or '@' stay inside one path segment.
        string chemin = $"lol-chat/v1/conversations/{Uri.EscapeDataString(pid)}/messages";
        var corps = new JsonObject { ["body"] = texte, ["type"] = "chat" };
        Resultat resultat = await Faire(HttpMethod.Post, chemin, corps,
            T.X("Message envoyé dans le chat LoL."), T.X("Le client n'a pas envoyé le message"));
        // The first attempt is enough when the conversation already exists.
        if (resultat.Ok) return resultat;
        // The result of creating the conversation is ignored; the retry alone decides the outcome,
        // so both messages are left empty.
        await Faire(HttpMethod.Post, "lol-chat/v1/conversations",
            new JsonObject { ["id"] = pid, ["type"] = "chat" }, "", "");
        return await Faire(HttpMethod.Post, chemin,
            new JsonObject { ["body"] = texte, ["type"] = "chat" },
            T.X("Message envoyé dans le chat LoL."), T.X("Le client n'a pas envoyé le message"));
    }

    /// <summary>Quitte le salon en cours.</summary>
    public Task<Resultat> QuitterLobbyAsync() => Faire(
        HttpMethod.Delete, "lol-lobby/v2/lobby", null, T.X("Tu as quitté le salon."), T.X("Impossible de quitter le salon"));

    /// <summary>
    /// Cible d'une invitation : le puuid quand il est valide, sinon le Riot ID
    /// (à défaut le puuid tel quel, ou une chaîne vide).
    /// </summary>
    public static string Cible(string puuid, string riotId) => Guid.TryParse(puuid, out _) ? puuid : riotId ?? puuid ?? "";

    /// <summary>
    /// Invite les joueurs dans le salon : chaque cible (puuid ou Riot ID) est résolue en
    /// identifiant d'invocateur, puis toutes les invitations partent en un seul appel.
    /// Renvoie le nombre d'invitations envoyées, les cibles non résolues et l'erreur éventuelle.
    /// </summary>
    public async Task<(int total, IReadOnlyList<string> nonResolus, string? erreur)> InviterAsync(IEnumerable<string> cibles)
    {
        var invitations = new JsonArray();
        var nonResolus = new List<string>();
        try
        {
            // Distinct only removes exact duplicates; the comparison is case-sensitive.
            foreach (string cible in cibles.Distinct())
            {
                string puuid = cible;
                if (!Guid.TryParse(cible, out _))
                {
                    // The split is at the last '#': "Ami#EUW" gives gameName "Ami" and tagLine
                    // "EUW". When the '#' is missing or first, there is no lookup and the target
                    // is unresolved.
                    int dernier = cible.LastIndexOf('#');
                    JsonNode? alias = dernier > 0
                        ? await _lol.LireAsync(
                            $"lol-summoner/v1/alias/lookup?gameName={Uri.EscapeDataString(cible[..dernier])}&tagLine={Uri.EscapeDataString(cible[(dernier + 1)..])}")
                        : null;
                    // A missing or empty puuid records the target as typed.
                    if ((string?)alias?["puuid"] is not { Length: > 0 } trouve)
                    {
                        nonResolus.Add(cible);
                        continue;
                    }
                    puuid = trouve;
                }

                // Le cache du client sert de repli quand la recherche directe ne renvoie rien.
                JsonNode? invocateur = await _lol.LireAsync($"lol-summoner/v2/summoners/puuid/{puuid}")
                    ?? await _lol.LireAsync($"lol-summoner/v1/summoners-by-puuid-cached/{puuid}");
                // The summonerId must be positive. Otherwise the puuid, not the original text, is
                // reported as unresolved.
                if ((long?)invocateur?["summonerId"] is { } idInvocateur and > 0)
                    invitations.Add(new JsonObject { ["toSummonerId"] = idInvocateur });
                else
                    nonResolus.Add(puuid);
            }
        }
        catch (Exception ex) when (ex is InvalidOperationException or HttpRequestException or TaskCanceledException)
        {
            // Any client error aborts the whole batch: no invitation is sent, and only the targets
            // seen so far are listed.
            return (0, nonResolus, Panne(ex));
        }
        // Nothing to send means no call and no error.
        if (invitations.Count == 0)
            return (0, nonResolus, null);
        int envoyees = invitations.Count;
        Resultat invite = await Faire(HttpMethod.Post, "lol-lobby/v2/lobby/invitations", invitations, "", T.X("Le client a refusé les invitations"));
        // If the client refuses, the total is 0 even though invitations were built.
        return invite.Ok ? (envoyees, nonResolus, null) : (0, nonResolus, invite.Message);
    }
}
