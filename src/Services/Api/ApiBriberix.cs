/*
 * Maps each client operation onto an HTTP method and a relative backend route. Sending,
 * authentication and JSON decoding happen in Envoyer and Charger, which every method here calls.
 * Some wrappers reshape the reply: they accept two shapes of hash list, replace a null reply with
 * an empty list or a default, or pull a single field out of raw JSON. Live help sessions use a
 * WebSocket instead, with the same bearer token and app integrity headers, and a failed handshake
 * is turned into an ApiErreur by HTTP status. BrutAsync lets a caller type a route by hand,
 * optionally as POST with a JSON body, and get readable text back.
 */
using System.Linq;
using System.Net.WebSockets;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace garnevan.sydario.com.Services.Api;

public sealed partial class ApiBriberixHttp : IApiBriberix, IDisposable
{
    /// <summary>
    /// Builds a multipart form where "texte" is always present. "sorte" and "page" are added only
    /// when non-null, so a missing value is left out rather than sent empty. Every image goes under
    /// the same field name "images" with its own file name, so the server gets one repeated part
    /// per image, and an empty list sends only the text fields.
    /// </summary>
    public async Task EnvoyerRetourAsync(string texte, IReadOnlyList<(string, byte[])> images,
        string? sorte = null, string? page = null)
    {
        // The using declaration disposes the form and its parts when the method ends, after the
        // awaited upload, so the content is still alive while it is sent.
        using var contenu = new MultipartFormDataContent { { new StringContent(texte), "texte" } };

        if (sorte is not null) contenu.Add(new StringContent(sorte), "sorte");
        if (page is not null) contenu.Add(new StringContent(page), "page");

        foreach (var (nom, donnees) in images)
            contenu.Add(new ByteArrayContent(donnees), "images", nom);

        await Charger(HttpMethod.Post, "retours", null, contenu);
    }

    public Task<Referentiel> ReferentielAsync() => Envoyer<Referentiel>(HttpMethod.Get, "referentiel");

    public Task<JsonObject> AlertesSecuriteAsync(int heures = 24)
        => Envoyer<JsonObject>(HttpMethod.Get, $"admin/securite/alertes?heures={heures}")!;

    public Task<JsonNode?> EvenementsSecuriteAsync(long? apres, int limite = 200)
        => Envoyer<JsonNode>(HttpMethod.Get,
            "admin/securite/evenements" + Q(("apres", apres), ("limite", limite)));

    /// <summary>
    /// The anonymous object is the request body; its property names give the field names the
    /// backend receives.
    /// </summary>
    public Task BloquerAsync(string sorte, string valeur, string duree, string raison)
        => Envoyer(HttpMethod.Post, "admin/securite/blocages",
            new { sorte, valeur, duree, raison });

    public Task DebloquerAsync(long id) => Envoyer(HttpMethod.Delete, $"admin/securite/blocages/{id}");

    public Task MarquerCorrectAsync(string sorte, string valeur, string note)
        => Envoyer(HttpMethod.Post, "admin/securite/correct", new { sorte, valeur, note });

    public Task DeconnecterPartoutAsync(long userId)
        => Envoyer(HttpMethod.Post, $"admin/securite/deconnecter/{userId}");

    /// <summary>
    /// The GET and the PUT below both pass their reply through ListeHashes, so callers get the same
    /// flat string list whichever shape the server answers with.
    /// </summary>
    public async Task<IReadOnlyList<string>> HashesOfficielsAsync()
        => ListeHashes(await Envoyer<JsonNode>(HttpMethod.Get, "admin/securite/hashes"));

    public async Task<IReadOnlyList<string>> EnregistrerHashesAsync(IReadOnlyList<string> hashes)
        => ListeHashes(await Envoyer<JsonNode>(HttpMethod.Put, "admin/securite/hashes",
            new { hashes }));

    /// <summary>
    /// Accepts either an object whose "hashes" property is an array, or a bare array; a null reply
    /// or any other shape gives an empty list. Each element becomes a string: a plain JSON value is
    /// used as is, an object gives its "hash" property, and anything else gives an empty string,
    /// which is then dropped. Example: {"hashes":["ab",{"hash":"cd"},{"x":1}]} returns ["ab","cd"].
    /// </summary>
    private static IReadOnlyList<string> ListeHashes(JsonNode? n)
    {
        // The as casts bind tighter than ??, so the object form is tried first, then the bare
        // array, then the empty collection.
        var liste = (n as JsonObject)?["hashes"] as JsonArray ?? n as JsonArray ?? [];

        return liste.Select(h => h is JsonValue v ? v.ToString() : (string?)h?["hash"] ?? "")
                    .Where(h => h.Length > 0).ToList();
    }

    public Task<Disponibilites> MesDisponibilitesAsync() =>
        Envoyer<Disponibilites>(HttpMethod.Get, "moi/disponibilites");

    public Task<Disponibilites> ModifierMesDisponibilitesAsync(Disponibilites d) =>
        Envoyer<Disponibilites>(HttpMethod.Put, "moi/disponibilites", d);

    public Task<Disponibilites> MesDisponibilitesEquipeAsync(long equipeId) =>
        Envoyer<Disponibilites>(HttpMethod.Get, $"equipes/{equipeId}/disponibilites/moi");

    public Task<Disponibilites> ModifierMesDisponibilitesEquipeAsync(long equipeId, Disponibilites d) =>
        Envoyer<Disponibilites>(HttpMethod.Put, $"equipes/{equipeId}/disponibilites/moi", d);

    public Task<IReadOnlyList<DisponibilitesMembre>> DisponibilitesEquipeAsync(long equipeId) =>
        Envoyer<IReadOnlyList<DisponibilitesMembre>>(HttpMethod.Get, $"equipes/{equipeId}/disponibilites");

    public Task<IReadOnlyList<JourCalendrier>> CalendrierAsync(string sorte, DateOnly du, DateOnly au, string? format = null) =>
        Envoyer<IReadOnlyList<JourCalendrier>>(HttpMethod.Get,
            $"calendrier/{E(sorte)}" + Q(("du", du.ToString("yyyy-MM-dd")), ("au", au.ToString("yyyy-MM-dd")), ("format", format)));

    public Task<DetailJour> JourCalendrierAsync(string sorte, DateOnly date,
        string? poste = null, string? cup = null, string? recherche = null, bool? pret = null, string? format = null) =>
        Envoyer<DetailJour>(HttpMethod.Get,
            $"calendrier/{E(sorte)}/{date:yyyy-MM-dd}" + Q(("poste", poste), ("cup", cup), ("recherche", recherche), ("pret", pret), ("format", format)));

    public Task<ResumeRecherches> ResumeRecherchesAsync(string? poste = null, string? cup = null, string? disponibilite = null) =>
        Envoyer<ResumeRecherches>(HttpMethod.Get,
            "recherches/resume" + Q(("poste", poste), ("cup", cup), ("disponibilite", disponibilite)));


    public Task<SessionAide> OuvrirSessionAideAsync() => Envoyer<SessionAide>(HttpMethod.Post, "aide/session");

    public Task FermerSessionAideAsync(string code) => Envoyer(HttpMethod.Delete, "aide/session/" + E(code));

    /// <summary>
    /// Opens the live help channel over a WebSocket instead of a plain request; the caller owns the
    /// returned channel.
    /// </summary>
    public async Task<ICanalAide> RejoindreSessionAideAsync(string code, bool administrateur, CancellationToken ct = default)
    {
        var ws = new ClientWebSocket();
        // Keeping the HTTP response details is what makes HttpStatusCode readable in the catch
        // block after a refused handshake.
        ws.Options.CollectHttpResponseDetails = true;
        // The bearer header is sent only when a token is held, while the three app headers are
        // sent every time.
        if (_jeton is not null) ws.Options.SetRequestHeader("Authorization", "Bearer " + _jeton);
        ws.Options.SetRequestHeader("X-App-Version", IntegriteApp.Version);
        ws.Options.SetRequestHeader("X-App-Hash", IntegriteApp.Hash);
        ws.Options.SetRequestHeader("X-App-Configuration", IntegriteApp.VersionPubliee ? "Release" : "Debug");

        // The role travels in the query string, "admin" or "membre", and the same code decides
        // which 403 message is shown below.
        var uri = new Uri(Base, "aide/session/" + E(code) + "?role=" + (administrateur ? "admin" : "membre"));
        // The scheme is forced to wss. Port -1 makes UriBuilder leave the port out, so the default
        // port for wss is used whatever port Base carried.
        var builder = new UriBuilder(uri) { Scheme = "wss", Port = -1 };

        try { await ws.ConnectAsync(builder.Uri, ct); }
        catch (WebSocketException)
        {
            // The status is read before Dispose because the socket is thrown away here. If no HTTP
            // response arrived at all, the value does not match any listed code and ends in the
            // "hors_ligne" case.
            var http = (int)ws.HttpStatusCode;
            ws.Dispose();
            throw http switch
            {
                401 => new ApiErreur(401, "non_connecte", T.X("Ta session a expiré. Reconnecte-toi.")),
                403 => new ApiErreur(403, administrateur ? "admin_requis" : "interdit",
                    administrateur ? T.X("Réservé aux administrateurs complets.") : T.X("Cette session d'aide n'est pas la tienne.")),
                404 or 410 => new ApiErreur(http, "session_introuvable", T.X("Ce code d'aide n'existe pas ou a expiré.")),
                409 => new ApiErreur(409, "session_occupee", T.X("Un administrateur aide déjà ce membre.")),
                _ => new ApiErreur(http, "hors_ligne", T.X("Le relais d'assistance ne répond pas."))
            };
        }

        // On success the socket is handed to the channel, and Demarrer is called before it is
        // returned, so callers do not call it themselves.
        var canal = new CanalAideWebSocket(ws);
        canal.Demarrer();
        return canal;
    }

    public Task<IReadOnlyList<AmiBriberix>> AmisBriberixAsync() => Envoyer<IReadOnlyList<AmiBriberix>>(HttpMethod.Get, "moi/amis");

    /// <summary>
    /// A single friend is sent as a bare object, while several, or none, are wrapped as
    /// {"amis":[...]}. Example: one friend sends that NouvelAmi alone; two send {"amis":[a,b]}. A
    /// null reply or a null Amis list gives an empty list.
    /// </summary>
    public async Task<IReadOnlyList<AmiBriberix>> AjouterAmisBriberixAsync(IReadOnlyList<NouvelAmi> amis) =>
        (await Envoyer<AmisAjoutes>(HttpMethod.Post, "moi/amis", amis.Count == 1 ? amis[0] : new { amis }))
            ?.Amis ?? [];

    public Task RetirerAmiBriberixAsync(string riotId) =>
        Envoyer(HttpMethod.Delete, "moi/amis/" + E(riotId));

    /// <summary>
    /// The null-forgiving operator assumes the server always returns a link object here, and the
    /// same holds for MarquerAmiInviteAsync.
    /// </summary>
    public async Task<string> LienInvitationAsync() =>
        (await Envoyer<LienInvitation>(HttpMethod.Get, "moi/lien-invitation"))!.Lien;

    public async Task<string> MarquerAmiInviteAsync(string riotId) =>
        (await Envoyer<LienInvitation>(HttpMethod.Post, "moi/amis/" + E(riotId) + "/invite"))!.Lien;

    /// <summary>
    /// Passes only the tree routes: exactly "arbre" or anything starting with "arbre/", compared
    /// ordinally, so "arbres" or "Arbre/x" throw ArgumentException before any request.
    /// </summary>
    public Task<JsonElement> GeneaAsync(HttpMethod methode, string route, object? corps = null)
    {
        if (route != "arbre" && !route.StartsWith("arbre/", StringComparison.Ordinal))
            throw new ArgumentException("Seules les routes arbre/… passent ici.", nameof(route));
        // Without a given body, GET sends none and every other method sends an empty JSON object,
        // so non-GET calls always carry a body.
        return Envoyer<JsonElement>(methode, route, corps ?? (methode == HttpMethod.Get ? null : new { }));
    }

    public Task<ListeQc> JoueursQcAsync(string? recherche = null, string? lieu = null,
        int limite = 50, int decalage = 0) =>
        Envoyer<ListeQc>(HttpMethod.Get,
            "qc" + Q(("recherche", recherche), ("lieu", lieu), ("limite", limite), ("decalage", decalage)));

    public Task ChangerLieuAmiAsync(string riotId, string lieu) =>
        Envoyer(HttpMethod.Put, "moi/amis/" + E(riotId) + "/lieu", new { lieu });

    public Task<Confidentialite> ConfidentialiteAsync() => Envoyer<Confidentialite>(HttpMethod.Get, "moi/confidentialite");

    /// <summary>
    /// If the server answers with no content, the result is rebuilt from the value that was asked
    /// for, so the caller still gets a Confidentialite.
    /// </summary>
    public async Task<Confidentialite> ChangerConfidentialiteAsync(bool nePasMInviter) =>
        await Envoyer<Confidentialite>(HttpMethod.Put, "moi/confidentialite", new { ne_pas_m_inviter = nePasMInviter })
        ?? new Confidentialite(nePasMInviter);

    public Task<Invitabilite> InvitableAsync(string nom) => Envoyer<Invitabilite>(HttpMethod.Get, "joueurs/" + E(nom) + "/invitable");

    /// <summary>
    /// A null reply is turned into an empty list; DiffusionsAsync, TournoisOrganisationAsync and
    /// ModelesPointageAsync do the same, so callers can iterate without a null check.
    /// </summary>
    public async Task<IReadOnlyList<OrdinateurVu>> OrdinateursAsync() =>
        await Envoyer<IReadOnlyList<OrdinateurVu>>(HttpMethod.Get, "moi/appareils/ordinateurs") ?? [];

    public Task<PartageOrdinateur> PartageOrdinateurAsync() =>
        Envoyer<PartageOrdinateur>(HttpMethod.Get, "moi/appareils/partage");

    public Task<PartageOrdinateur> RepondrePartageOrdinateurAsync(ReponsePartage r) =>
        Envoyer<PartageOrdinateur>(HttpMethod.Put, "moi/appareils/partage", r);

    public async Task<IReadOnlyList<Diffusion>> DiffusionsAsync() =>
        await Envoyer<IReadOnlyList<Diffusion>>(HttpMethod.Get, "diffusions") ?? [];

    /// <summary>
    /// Turns a typed command into a request. Example: "POST /api/app/v1/retours {\"a\":1}" becomes
    /// a POST to "retours" with body {"a":1}, while "moi/jetons" is a plain GET.
    /// </summary>
    public async Task<string> BrutAsync(string route)
    {
        var methode = HttpMethod.Get;
        HttpContent? contenu = null;

        route = route.Trim();
        // The prefix check ignores case, and the five characters removed are "POST " with its
        // space.
        if (route.StartsWith("POST ", StringComparison.OrdinalIgnoreCase))
        {
            methode = HttpMethod.Post;
            route = route[5..].Trim();
            var acco = route.IndexOf('{');
            // The body starts at the first '{' only if that brace comes after some route text; a
            // brace at index 0 leaves the whole text as the route and sends no body.
            if (acco > 0)
            {
                contenu = new StringContent(route[acco..], Encoding.UTF8, "application/json");
                route = route[..acco].Trim();
            }
        }

        // Leading slashes are removed first so the "api/app/v1/" prefix is found, which lets a
        // full path copied from elsewhere be pasted as is.
        route = route.TrimStart('/');
        if (route.StartsWith("api/app/v1/", StringComparison.Ordinal))
            route = route["api/app/v1/".Length..];

        var octets = await Charger(methode, route, null, contenu);
        // No bytes means an empty reply, which is reported as a readable 204 note rather than an
        // empty string.
        if (octets is null) return "(204 : pas de contenu)";

        try
        {
            return JsonNode.Parse(octets)?.ToJsonString(new JsonSerializerOptions
            {
                WriteIndented = true,
                Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping
            }) ?? "null";
        }
        catch (JsonException) { return Encoding.UTF8.GetString(octets); }
    }

    public Task<MesChaines> MesChainesAsync() => Envoyer<MesChaines>(HttpMethod.Get, "moi/chaines");

    public Task<MesChaines> ModifierMesChainesAsync(ModificationChaines c) =>
        Envoyer<MesChaines>(HttpMethod.Put, "moi/chaines", c);

    public Task<MesBillets> MesBilletsAsync() => Envoyer<MesBillets>(HttpMethod.Get, "moi/billets");

    public Task<Devis> DevisBilletsAsync(DemandeDevis d) => Envoyer<Devis>(HttpMethod.Post, "billets/devis", d);

    public Task<ResultatAchat> AcheterBilletsAsync(DemandeDevis d) => Envoyer<ResultatAchat>(HttpMethod.Post, "billets/achat", d);

    /// <summary>
    /// The snake_case name avec_jetons is written out in the anonymous object, so that is the key
    /// sent.
    /// </summary>
    public Task<ResultatAchat> ReserverBilletsAsync(string cup, int nombre, bool avecJetons) =>
        Envoyer<ResultatAchat>(HttpMethod.Post, "billets/reserve", new { cup, nombre, avec_jetons = avecJetons });

    public Task<GabaritsTournoi> GabaritsTournoiAsync(long? organisationId = null) =>
        Envoyer<GabaritsTournoi>(HttpMethod.Get, "tournois-org/gabarits" + Q(("organisation", organisationId)));

    public Task<PartiesJoueur> PartiesJoueurAsync(string nom, string file = "toutes", int page = 1,
        string? champion = null, int? parPage = null) =>
        Envoyer<PartiesJoueur>(HttpMethod.Get,
            "joueurs/" + E(nom) + "/parties" + Q(("file", file), ("page", page), ("champion", champion), ("parPage", parPage)));

    public Task<DetailPartie> PartieJoueurAsync(string nom, string matchId) =>
        Envoyer<DetailPartie>(HttpMethod.Get, "joueurs/" + E(nom) + "/parties/" + E(matchId));

    public Task<StatistiquesJoueur> StatistiquesJoueurAsync(string nom) =>
        Envoyer<StatistiquesJoueur>(HttpMethod.Get, "joueurs/" + E(nom) + "/statistiques");

    public Task SignalerInstallationAsync(string installation, string version, string os) =>
        Envoyer(HttpMethod.Post, "app/installation", new { installation, version, os });

    public Task PingAppAsync(string installation, bool actif = false) =>
        Envoyer(HttpMethod.Post, "app/ping", new { installation, actif });

    public Task<PresenceApp> PresenceAsync() => Envoyer<PresenceApp>(HttpMethod.Get, "app/en-ligne");

    public Task<StatistiquesApp> StatistiquesAppAsync() => Envoyer<StatistiquesApp>(HttpMethod.Get, "admin/app/statistiques");

    /// <summary>
    /// The confirmation phrase is fixed and sent with every call, so the caller only gives the
    /// password and the disconnect flag.
    /// </summary>
    public Task<RemiseAZero> RemettreStatistiquesAZeroAsync(string motDePasse, bool deconnecterTout) =>
        Envoyer<RemiseAZero>(HttpMethod.Post, "admin/app/remise-a-zero",
            new { mot_de_passe = motDePasse, confirmation = "EFFACER LES STATS", deconnecter_tout = deconnecterTout });

    public Task<MesMatchs> MesMatchsAsync() => Envoyer<MesMatchs>(HttpMethod.Get, "moi/matchs");

    public Task<PanneauEvenement> PanneauEvenementAsync(string cup) =>
        Envoyer<PanneauEvenement>(HttpMethod.Get, "admin/evenement/" + E(cup));

    public Task<ReponseActionEvenement> ActionEvenementAsync(string cup, string action, IReadOnlyDictionary<string, object> champs) =>
        Envoyer<ReponseActionEvenement>(HttpMethod.Post, "admin/evenement/" + E(cup) + "/" + E(action), champs);

    public Task<TournoisGratuits> TournoisGratuitsAsync() => Envoyer<TournoisGratuits>(HttpMethod.Get, "admin/tournois/gratuit");

    public Task<TournoisGratuits> ChangerTournoisGratuitsAsync(ChangementTournoisGratuits c) =>
        Envoyer<TournoisGratuits>(HttpMethod.Put, "admin/tournois/gratuit", c);

    public async Task<IReadOnlyList<TournoiOrg>> TournoisOrganisationAsync(long organisationId) =>
        await Envoyer<IReadOnlyList<TournoiOrg>>(HttpMethod.Get, $"organisations/{organisationId}/tournois") ?? [];

    public Task<TournoiOrg> TournoiOrgAsync(long id) => Envoyer<TournoiOrg>(HttpMethod.Get, $"tournois-org/{id}");

    /// <summary>
    /// Reads the reply as raw JSON. Only statut "a_payer" produces a ResultatAchat holding the
    /// payment url and the tournament id as a string; any other statut or a null reply returns
    /// null. Example: {"statut":"a_payer","url":"u","tournoi":{"id":7}} gives ("a_payer","u","7").
    /// </summary>
    public async Task<ResultatAchat?> CreerTournoiOrgAsync(long organisationId, NouveauTournoiOrg t)
    {
        var j = await Envoyer<JsonObject>(HttpMethod.Post, $"organisations/{organisationId}/tournois", t);
        return (string?)j?["statut"] == "a_payer"
            ? new ResultatAchat("a_payer", (string?)j?["url"], j?["tournoi"]?["id"]?.ToString())
            : null;
    }

    public Task<ResultatAchat> PayerRedevanceTournoiAsync(long tournoiId) =>
        Envoyer<ResultatAchat>(HttpMethod.Post, $"tournois-org/{tournoiId}/redevance");

    public async Task<IReadOnlyList<ModelePointage>> ModelesPointageAsync() =>
        await Envoyer<IReadOnlyList<ModelePointage>>(HttpMethod.Get, "modeles-pointage") ?? [];

    public Task ActionTournoiOrgAsync(long id, string action, object? corps = null) =>
        Envoyer(HttpMethod.Post, $"tournois-org/{id}/{E(action)}", corps);

    public Task<SaisonOrg> ChangerSaisonOrganisationAsync(long id, string modele, ReglesPointage? reglesPerso, string debut) =>
        Envoyer<SaisonOrg>(HttpMethod.Put, $"organisations/{id}/saison",
            new { modele, regles_perso = reglesPerso, debut });

    public Task<ClassementOrg> ClassementOrganisationAsync(long id) =>
        Envoyer<ClassementOrg>(HttpMethod.Get, $"organisations/{id}/classement");

    /// <summary>
    /// The analysed game defaults to partie 1 and is appended as a query parameter after the match
    /// route.
    /// </summary>
    public Task<JsonObject> AnalyseMatchAsync(string cup, int tour, int idx, int partie = 1) =>
        Envoyer<JsonObject>(HttpMethod.Get, M(cup, tour, idx) + $"/analyse?partie={partie}");

    public Task<Partenaires> PartenairesAsync(string nom) => Envoyer<Partenaires>(HttpMethod.Get, "joueurs/" + E(nom) + "/partenaires");

    public Task<IndicesBoost> IndicesBoostAsync(string nom) => Envoyer<IndicesBoost>(HttpMethod.Get, "joueurs/" + E(nom) + "/boost");

    /// <summary>
    /// Expects a JSON object with a string "code"; a null reply or a missing "code" makes the
    /// null-forgiving access fail at runtime instead of returning null.
    /// </summary>
    public async Task<string> PrendreCodeTournoiOrgAsync(long id, int tour, int idx) =>
        (string)(await Envoyer<JsonObject>(HttpMethod.Post, $"tournois-org/{id}/matchs/{tour}/{idx}/code"))!["code"]!;

    public Task<MesJetons> MesJetonsAsync() => Envoyer<MesJetons>(HttpMethod.Get, "moi/jetons");

    public Task<ResultatAchat> AcheterJetonsAsync(string paquet) => Envoyer<ResultatAchat>(HttpMethod.Post, "jetons/achat", new { paquet });
}
