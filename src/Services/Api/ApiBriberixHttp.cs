/*
 * Sends the app's REST calls and turns every failure into an ApiErreur. Each public method maps to
 * one route and calls Envoyer, sometimes reloading state after a write or reshaping the answer.
 * Charger performs a request and retries it at most once. It maps network failures, timeouts and
 * error statuses to ApiErreur. A 304 returns the cached body, and a successful body is written to
 * CacheLocal only while its account is still CompteCache. Revalider re-fetches a cached route at
 * most every 3 s per account and route, and raises Rafraichi only when the bytes differ.
 * OuvrirFlux runs a background loop that reads the server's event stream and reconnects every 15 s
 * until _flux is cancelled.
 */
using System.Net;
using System.Net.Http.Headers;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace garnevan.sydario.com.Services.Api;

/// <summary>Client HTTP du serveur — API REST, erreurs normalisées.</summary>
public sealed partial class ApiBriberixHttp : IApiBriberix, IDisposable
{
    /// <summary>
    /// Deserializes a body with the shared Json options. Parse failures are logged, then rethrown
    /// as ApiErreur with status 0 and code "reponse_illisible", so callers only ever handle
    /// ApiErreur.
    /// </summary>
    private static T Lire<T>(byte[] octets, HttpMethod methode, string route)
    {
        try
        {
            return JsonSerializer.Deserialize<T>(octets, Json)!;
        }
        catch (Exception e) when (e is JsonException or NotSupportedException or InvalidOperationException)
        {
            // Split('?')[0] keeps only the path, so "joueurs?recherche=abc" is logged as "joueurs"
            // and query values stay out of the log.
            Journal.Noter(e, $"Réponse illisible : {methode} /{route.Split('?')[0]}");
            // The message names the JSON path where parsing stopped when it is a JsonException,
            // and the exception type name otherwise.
            throw new ApiErreur(0, "reponse_illisible", $"Réponse du serveur illisible pour {methode} /{route.Split('?')[0]} ({(e as JsonException)?.Path ?? e.GetType().Name}).", null);
        }
    }

    /// <summary>Revalide en arrière-plan une copie en cache ; signale la route si le contenu a changé.</summary>
    private async Task Revalider(long compte, string route, CacheLocal.Copie copie)
    {
        // Débounce : au plus une revalidation toutes les 3 s par clé.
        var maintenant = DateTimeOffset.UtcNow;
        // Keyed on (account, route). If the last check ran at 10.0 s, a call at 12.5 s returns
        // here (2.5 < 3), while one at 13.1 s goes on.
        if (_revalide.TryGetValue((compte, route), out var dernier) && maintenant - dernier < TimeSpan.FromSeconds(3))
            return;
        // The time is stored before the request, so calls arriving while this one is in flight are
        // also skipped.
        _revalide[(compte, route)] = maintenant;
        try
        {
            // Passing compte and copie makes Charger treat a 304 as "unchanged" and return
            // copie.Corps itself, so the comparison below then finds no difference.
            var octets = await Charger(HttpMethod.Get, route, null, null, compte, copie);
            // Changement confirmé seulement (pas de rafraîchissement spéculatif) et seulement pour le compte
            // encore courant au moment de la réponse — sinon on jetterait l'affichage du nouveau compte.
            if (octets is not null && CompteCache == compte && !octets.AsSpan().SequenceEqual(copie.Corps))
                Rafraichi?.Invoke(route);
        }
        catch (ApiErreur e) when (e.NonConnecte) { SessionExpiree?.Invoke(); }
        catch (ApiErreur) { /* hors ligne / serveur : on garde ce qu'on affiche */ }
    }

    /// <summary>
    /// Returns the response bytes, copie.Corps on a 304 when a copy was given, or null on 204.
    /// Every failure is thrown as ApiErreur.
    /// </summary>
    private async Task<byte[]?> Charger(HttpMethod methode, string route, object? corps = null, HttpContent? contenu = null, long? compte = null, CacheLocal.Copie? copie = null)
    {
        // The scope lasts until the method returns, so it covers the retry and the body read as
        // well.
        using var contexteMesure = Suivre(methode, route);

        var chrono = System.Diagnostics.Stopwatch.StartNew();
        // Multipart uploads get five minutes, and other requests pass null to
        // ReseauBriberix.Delai. The one token bounds both attempts and the body read.
        using var delai = ReseauBriberix.Delai(contenu is MultipartFormDataContent ? TimeSpan.FromMinutes(5) : null);
        HttpResponseMessage reponse;
        try
        {
            try
            {
                // Un nouveau HttpRequestMessage à chaque tentative : un message déjà envoyé ne se renvoie pas.
                using var requete = Construire(methode, route, corps, contenu, copie);
                // SendAsync with the default completion option finishes only once the whole
                // response content is buffered.
                reponse = await Client.SendAsync(requete, delai.Token);
            }
            catch (HttpRequestException e) when (RefaisableUneFois(methode, route, contenu, e))
            {
                // Une seule nouvelle tentative, pour les requêtes que l'on peut refaire.
                using var requete = Construire(methode, route, corps, contenu, copie);
                // If this second attempt throws, the exception escapes the inner catch and is
                // mapped by the outer handlers below.
                reponse = await Client.SendAsync(requete, delai.Token);
            }
        }
        catch (HttpRequestException e)
        {
            // A name-resolution failure is reported as "server not responding, check your
            // connection". Any other transport failure is reported as an interrupted connection.
            throw ApiErreur.Hors(e.HttpRequestError == HttpRequestError.NameResolutionError
                ? T.X("Le serveur ne répond pas. Vérifie ta connexion Internet.")
                : T.X("La connexion au serveur a été interrompue. Réessaie."));
        }
        catch (TaskCanceledException)
        {
            // Délai dépassé : message réseau lisible plutôt qu'une exception brute.
            throw ApiErreur.Hors(T.X("Le serveur ne répond pas. Vérifie ta connexion Internet."));
        }
        // The response is disposed on every path below, including the error path after LireErreur
        // has read its body.
        using (reponse)
        {
            var serveur = MesuresRoutes.Serveur(reponse);

            // A 304 counts as a cache hit only when a copy was supplied. Without one,
            // IsSuccessStatusCode is false for 304 (it covers 200–299 only), and it becomes an
            // ApiErreur.
            if (reponse.StatusCode == HttpStatusCode.NotModified && copie is not null)
            {
                // The last argument marks this measurement as served from the local copy.
                MesuresRoutes.Reseau(methode.Method, route, chrono.Elapsed.TotalMilliseconds, serveur, true);
                return copie.Corps;
            }
            if (!reponse.IsSuccessStatusCode)
                throw await LireErreur(reponse);

            // Successful non-GET calls outside the "app/" routes stamp _derniereEcriture. The
            // stamp is set before the 204 check, so empty-bodied writes count too.
            if (methode != HttpMethod.Get && !route.StartsWith("app/", StringComparison.Ordinal))
                _derniereEcriture = DateTimeOffset.UtcNow;
            // A 204 returns before any body read or cache write, so such routes never get a cache
            // entry.
            if (reponse.StatusCode == HttpStatusCode.NoContent)
            {
                MesuresRoutes.Reseau(methode.Method, route, chrono.Elapsed.TotalMilliseconds, serveur, false);
                return null;
            }
            var octets = await reponse.Content.ReadAsByteArrayAsync(delai.Token);
            MesuresRoutes.Reseau(methode.Method, route, chrono.Elapsed.TotalMilliseconds, serveur, false);
            // Caching only for an account still equal to CompteCache keeps a late response for a
            // previous account out of the new account's cache. The ETag is stored beside the
            // bytes.
            if (compte is { } c && CompteCache == c) CacheLocal.Ecrire(c, route, octets, reponse.Headers.ETag?.ToString());
            return octets;
        }
    }

    /// <summary>
    /// A retry is allowed only when there is no HttpContent, the failure is not a DNS failure, and
    /// the call is a GET or its path does not match RoutesArgent. For example, a GET that fails
    /// with NameResolutionError is not retried, and a POST whose path matches RoutesArgent is never
    /// sent twice.
    /// </summary>
    private static bool RefaisableUneFois(HttpMethod methode, string route, HttpContent? contenu, HttpRequestException e) =>
        contenu is null && e.HttpRequestError != HttpRequestError.NameResolutionError
        && (methode == HttpMethod.Get || !RoutesArgent.IsMatch(route.Split('?')[0]));

    /// <summary>Erreur métier normalisée à partir de la réponse d'erreur.</summary>
    private static async Task<ApiErreur> LireErreur(HttpResponseMessage reponse)
    {
        // Never throws. It always returns an ApiErreur carrying the HTTP status, whether or not
        // the body holds the server's error envelope.
        try
        {
            // Parses the error envelope. Its Erreur part supplies code, message, field and
            // details, and a missing code or message falls back to "erreur" or "Erreur <status>".
            var env = await JsonSerializer.DeserializeAsync<Enveloppe>(await reponse.Content.ReadAsStreamAsync(), Json);
            if (env?.Erreur is not null)
                return new ApiErreur((int)reponse.StatusCode, env.Erreur.Code ?? "erreur", env.Erreur.Message ?? $"Erreur {(int)reponse.StatusCode}", env.Erreur.Field, env.Erreur.Details);
        }
        catch (Exception e)
        {
            // Pas l'erreur métier normalisée (corps absent / invalide) : repli générique.
            Journal.Noter(e, "Corps d'erreur illisible");
        }
        // Reached when the body parses but has no Erreur, or fails to parse. A 502 with an HTML
        // body, for example, yields ApiErreur(502, "erreur", "Erreur 502").
        return new ApiErreur((int)reponse.StatusCode, "erreur", $"Erreur {(int)reponse.StatusCode}", null);
    }

    // --- Construction de chemins avec requêtes (échappement) ---
    private static string Q(params (string Cle, object? Val)[] parametres)
    {
        // Null and empty-string values are dropped, and bools are written lowercase because
        // bool.ToString gives "True". For example, ("recherche","a b"), ("poste",null),
        // ("recrute",true) yields "recherche=a%20b&recrute=true".
        var q = string.Join("&", parametres.Where(p => p.Val is not null && p.Val is not "")
            .Select(p => $"{p.Cle}={Uri.EscapeDataString(p.Val is bool b ? (b ? "true" : "false") : p.Val!.ToString()!)}"));
        // With nothing left, the result is empty, so "joueurs" + Q(...) stays "joueurs".
        return q.Length > 0 ? "?" + q : "";
    }
    /// <summary>
    /// Escapes one path segment, so a "/" inside a name becomes %2F and cannot add a segment to the
    /// route.
    /// </summary>
    private static string E(string s) => Uri.EscapeDataString(s);

    // --- Flux d'événements en direct (SSE) ---
    public void OuvrirFlux()
    {
        // Does nothing when there is no token or a stream is already running. _flux is the
        // cancellation source that ends the loop.
        if (_jeton is null || _flux is not null) return;
        _flux = new();
        var annulation = _flux.Token;
        // The token is captured once, so the loop keeps using it even if _jeton changes later.
        var jeton = _jeton;
        _ = Task.Run(async () =>
        {
            while (!annulation.IsCancellationRequested)
            {
                try
                {
                    // A fresh request is built on each connection attempt, because a sent
                    // HttpRequestMessage cannot be reused.
                    using var requete = new HttpRequestMessage(HttpMethod.Get, new Uri(Base, "flux"));
                    AjouterEnTetes(requete);
                    requete.Headers.Authorization = new AuthenticationHeaderValue("Bearer", jeton);
                    requete.Headers.Accept.Add(new MediaTypeWithQualityHeaderValue("text/event-stream"));
                    // ResponseHeadersRead returns as soon as headers arrive, so the open-ended
                    // event stream is read line by line instead of being buffered.
                    using var reponse = await Client.SendAsync(requete, HttpCompletionOption.ResponseHeadersRead, annulation);
                    // A non-success status ends the loop for good, with no delay or reconnection.
                    if (!reponse.IsSuccessStatusCode) break;
                    using var lecteur = new StreamReader(await reponse.Content.ReadAsStreamAsync(annulation));
                    string? ligne;
                    // A null line means the server closed the stream. The loop then waits 15 s and
                    // reconnects.
                    while ((ligne = await lecteur.ReadLineAsync(annulation)) is not null)
                    {
                        // Only "data:" lines are handled, and each one is parsed alone. "data:
                        // {…}" becomes "{…}" after Substring(5).Trim(), while event:, id: and
                        // comment lines are ignored.
                        if (ligne.StartsWith("data:"))
                        {
                            // Invalid JSON here is caught by the generic catch below, which drops
                            // the connection and reconnects after the delay.
                            var evenement = JsonSerializer.Deserialize<EvenementFlux>(ligne.Substring(5).Trim(), Json);
                            if (evenement is not null) Evenement?.Invoke(evenement);
                        }
                    }
                }
                catch (OperationCanceledException) { break; }
                catch (Exception) { /* réseau instable — on réessaie */ }

                // The same 15 s pause follows a closed stream or any error. Cancelling during the
                // pause leaves the loop.
                try { await Task.Delay(TimeSpan.FromSeconds(15), annulation); }
                catch (OperationCanceledException) { break; }
            }
        }, annulation);
    }

    /// <summary>
    /// Typed calls use Envoyer&lt;T&gt; for the parsed body. Untyped calls use Envoyer when the
    /// caller needs no result.
    /// </summary>
    public Task<ReponseConnexion> ConnexionAsync(DemandeConnexion d) => Envoyer<ReponseConnexion>(HttpMethod.Post, "auth/connexion", d);
    public Task<ReponseConnexion> ConnexionCodeAsync(string defi, string code, bool faireConfiance, Appareil? appareil = null) => Envoyer<ReponseConnexion>(HttpMethod.Post, "auth/connexion/code", new { defi, code, faireConfiance, appareil });
    public Task<ReponseConnexion> InscriptionAsync(DemandeInscription d) => Envoyer<ReponseConnexion>(HttpMethod.Post, "auth/inscription", d);
    public Task<DemarrageDiscord> DemarrerDiscordAsync(DemandeDiscord d) => Envoyer<DemarrageDiscord>(HttpMethod.Post, "auth/discord", d);
    public Task<StatutDiscord> StatutDiscordAsync(string etat) => Envoyer<StatutDiscord>(HttpMethod.Get, $"auth/discord/{E(etat)}");
    public Task<CarteJoueur> CarteJoueurAsync() => Envoyer<CarteJoueur>(HttpMethod.Get, "moi/carte-joueur");
    /// <summary>
    /// `with` sends a copy with MisAJourLe and Choix set to null, leaving the caller's record
    /// untouched.
    /// </summary>
    public Task<CarteJoueur> ModifierCarteJoueurAsync(CarteJoueur c) => Envoyer<CarteJoueur>(HttpMethod.Put, "moi/carte-joueur", c with { MisAJourLe = null, Choix = null });
    public Task MotDePasseOublieAsync(string identifiant) => Envoyer(HttpMethod.Post, "auth/mot-de-passe-oublie", new { identifiant });
    public Task ReinitialiserAsync(string jeton, string motDePasse) => Envoyer(HttpMethod.Post, "auth/reinitialiser", new { jeton, motDePasse });
    public Task DeconnexionAsync() => Envoyer(HttpMethod.Post, "auth/deconnexion");
    public Task<IReadOnlyList<AppareilConnecte>> AppareilsAsync() => Envoyer<IReadOnlyList<AppareilConnecte>>(HttpMethod.Get, "auth/appareils");
    public Task RevoquerAppareilAsync(string id) => Envoyer(HttpMethod.Delete, $"auth/appareils/{E(id)}");
    public Task<Moi> MoiAsync() => Envoyer<Moi>(HttpMethod.Get, "moi");
    public Task<Moi> ModifierMoiAsync(ModificationMoi m) => Envoyer<Moi>(HttpMethod.Patch, "moi", m);
    public Task ChangerMotDePasseAsync(string actuel, string nouveau) => Envoyer(HttpMethod.Post, "moi/mot-de-passe", new { actuel, nouveau });
    public Task<Moi> ChoisirRolesAsync(DemandeRoles r) => Envoyer<Moi>(HttpMethod.Put, "moi/roles", r);
    public Task<Debut2fa> Commencer2faAsync() => Envoyer<Debut2fa>(HttpMethod.Post, "moi/2fa/commencer");
    /// <summary>
    /// The answer is read as a loose JSON object, and only its "codesSecours" array is turned into
    /// the list of recovery codes.
    /// </summary>
    public async Task<IReadOnlyList<string>> Activer2faAsync(string code) { var o = await Envoyer<System.Text.Json.Nodes.JsonObject>(HttpMethod.Post, "moi/2fa/activer", new { code }); return JsonSerializer.Deserialize<List<string>>(o["codesSecours"], Json)!; }
    public async Task<IReadOnlyList<string>> NouveauxCodesSecoursAsync(string code) { var o = await Envoyer<System.Text.Json.Nodes.JsonObject>(HttpMethod.Post, "moi/2fa/codes", new { code }); return JsonSerializer.Deserialize<List<string>>(o["codesSecours"], Json)!; }
    public Task Desactiver2faAsync(string code) => Envoyer(HttpMethod.Post, "moi/2fa/desactiver", new { code });

    // --- Notifications push ---
    public Task<ReglagesNotifications> ReglagesNotificationsAsync() => Envoyer<ReglagesNotifications>(HttpMethod.Get, "moi/notifications/reglages");
    public Task<ReglagesNotifications> ModifierReglagesNotificationsAsync(ReglagesNotifications r) => Envoyer<ReglagesNotifications>(HttpMethod.Put, "moi/notifications/reglages", r);
    public Task EssaiNotificationAsync() => Envoyer(HttpMethod.Post, "moi/notifications/essai");

    // --- Compte protégé ---
    public Task<EtatProtection> ProtectionAsync() => Envoyer<EtatProtection>(HttpMethod.Get, "moi/protection");
    public async Task<EtatProtection> ChangerProtectionAsync(bool active, string? note = null, string? nouveauNom = null)
    {
        // A null note is sent as "", and a blank new name is sent as null. Disabling uses DELETE
        // instead.
        if (active) await Envoyer(HttpMethod.Post, "moi/protection", new { note = note ?? "", nouveauNom = string.IsNullOrWhiteSpace(nouveauNom) ? null : nouveauNom });
        else await Envoyer(HttpMethod.Delete, "moi/protection");
        // The state returned is always re-read with a GET after the change, not taken from the
        // write's response.
        return await ProtectionAsync();
    }

    // --- Documents légaux ---
    public Task<IReadOnlyList<DocumentResume>> DocumentsAsync() => Envoyer<IReadOnlyList<DocumentResume>>(HttpMethod.Get, "documents");
    public Task<DocumentLegal> DocumentAsync(string doc) => Envoyer<DocumentLegal>(HttpMethod.Get, $"documents/{E(doc)}");
    public Task SignerDocumentAsync(string doc, string version, string prenom, string nom) => Envoyer(HttpMethod.Post, $"documents/{E(doc)}/signer", new { version, prenom, nom });

    // --- Comptes Riot ---
    public async Task<MesComptesRiot> MesComptesRiotAsync()
        => N(await Envoyer<MesComptesRiot>(HttpMethod.Get, "moi/riot"));

    // Un champ absent d'un compte (serveur antérieur, cache périmé) est normalisé
    // à l'entrée, en un seul point.
    private static CompteRiotLie N(CompteRiotLie c)
        => c with { Rangs = c.Rangs ?? Array.Empty<Rang>(), RiotId = c.RiotId ?? "", Serveur = c.Serveur ?? "" };

    /// <summary>
    /// A null response becomes an empty result with no principal and no secondaries. Otherwise each
    /// account is normalized, and a missing Secondaires becomes an empty list.
    /// </summary>
    private static MesComptesRiot N(MesComptesRiot? m)
        => m is null ? new(null, Array.Empty<CompteRiotLie>(), null)
            : m with { Principal = m.Principal is { } p ? N(p) : null,
                        Secondaires = (m.Secondaires ?? Array.Empty<CompteRiotLie>()).Select(N).ToList() };
    /// <summary>
    /// Numeric ids are interpolated directly into routes, and only string segments go through E.
    /// </summary>
    public Task<LiaisonEnAttente> DemarrerLiaisonRiotAsync(DemandeLiaisonRiot d) => Envoyer<LiaisonEnAttente>(HttpMethod.Post, "moi/riot/liaisons", d);
    public Task<ResultatVerification> VerifierLiaisonRiotAsync(long id) => Envoyer<ResultatVerification>(HttpMethod.Post, $"moi/riot/liaisons/{id}/verifier");
    public Task AnnulerLiaisonRiotAsync(long id) => Envoyer(HttpMethod.Delete, $"moi/riot/liaisons/{id}");
    /// <summary>
    /// The write's body is ignored, and the full account list is reloaded so the new principal
    /// shows up.
    /// </summary>
    public async Task<MesComptesRiot> RendrePrincipalAsync(long id) { await Envoyer(HttpMethod.Post, $"moi/riot/comptes/{id}/principal"); return await MesComptesRiotAsync(); }
    public Task RetirerCompteRiotAsync(long id) => Envoyer(HttpMethod.Delete, $"moi/riot/comptes/{id}");
    public Task RafraichirRiotAsync() => Envoyer(HttpMethod.Post, "moi/riot/rafraichir");
    public Task SignalerPresenceAsync(Presence p) => Envoyer(HttpMethod.Post, "moi/presence", p);

    // --- Connexions Discord/Riot pour la fiche joueur ---
    public Task<IReadOnlyList<ConnexionService>> ConnexionsAsync() => Envoyer<IReadOnlyList<ConnexionService>>(HttpMethod.Get, "moi/connexions");
    public Task<DemarrageConnexion> DemarrerConnexionAsync(string service) => Envoyer<DemarrageConnexion>(HttpMethod.Post, $"moi/connexions/{E(service)}/demarrer");
    public Task<StatutConnexion> StatutConnexionAsync(string service, string etat) => Envoyer<StatutConnexion>(HttpMethod.Get, $"moi/connexions/{E(service)}/demarrer/{E(etat)}");
    public Task ChangerVisibiliteAsync(string service, bool visible) => Envoyer(HttpMethod.Put, $"moi/connexions/{E(service)}/visibilite", new { visible });

    // --- Fiche joueur & annuaire ---
    public async Task<Fiche> FicheAsync() => N(await Envoyer<Fiche>(HttpMethod.Get, "moi/fiche"));
    public async Task<Fiche> ModifierFicheAsync(Fiche f) => N(await Envoyer<Fiche>(HttpMethod.Put, "moi/fiche", f));
    /// <summary>
    /// Null filters are omitted. For example, JoueursAsync(null, "mid") requests
    /// "joueurs?poste=mid".
    /// </summary>
    public Task<Page<JoueurResume>> JoueursAsync(string? recherche, string? poste, string? curseur = null) => Envoyer<Page<JoueurResume>>(HttpMethod.Get, "joueurs" + Q(("recherche", recherche), ("poste", poste), ("curseur", curseur)));
    public async Task<ProfilJoueur> ProfilAsync(string nom) => N(await Envoyer<ProfilJoueur>(HttpMethod.Get, $"joueurs/{E(nom)}"));
    /// <summary>
    /// A null recrute adds no filter, while true or false is sent as "recrute=true" or
    /// "recrute=false".
    /// </summary>
    public Task<Page<EquipeResume>> EquipesAsync(string? recherche, bool? recrute, string? curseur = null) => Envoyer<Page<EquipeResume>>(HttpMethod.Get, "equipes" + Q(("recherche", recherche), ("recrute", recrute), ("curseur", curseur)));
    public async Task<EquipeDetail> EquipeAsync(string slug) => N(await Envoyer<EquipeDetail>(HttpMethod.Get, $"equipes/{E(slug)}"));
    public Task<IReadOnlyList<MonEquipe>> MesEquipesAsync() => Envoyer<IReadOnlyList<MonEquipe>>(HttpMethod.Get, "moi/equipes");
    public async Task<EquipeDetail> GestionEquipeAsync(long id) => N(await Envoyer<EquipeDetail>(HttpMethod.Get, $"equipes/{id}/gestion"));
    public async Task<EquipeDetail> CreerEquipeAsync(NouvelleEquipe e) => G(await Envoyer<EquipeDetail>(HttpMethod.Post, "equipes", e));
    public async Task<EquipeDetail> ModifierEquipeAsync(long id, ModificationEquipe m) => G(await Envoyer<EquipeDetail>(HttpMethod.Patch, $"equipes/{id}", m));
    public Task ChangerBesoinsAsync(long id, IReadOnlyList<string> besoins) => Envoyer(HttpMethod.Put, $"equipes/{id}/besoins", new { besoins });
    /// <summary>
    /// The webhook is set through the team PATCH. A non-empty Message in the answer is raised as
    /// ApiErreur 422, with code and field both set to "webhook".
    /// </summary>
    public async Task ChangerWebhookEquipeAsync(long id, string? url) { var e = G(await Envoyer<EquipeDetail>(HttpMethod.Patch, $"equipes/{id}", new { webhookDiscord = url })); if (e?.Message is { Length: > 0 }) throw new ApiErreur(422, "webhook", e.Message, "webhook"); }
    public Task AnnoncerEquipeAsync(long id, string sorte, string texte) => Envoyer(HttpMethod.Post, $"equipes/{id}/annonces", new { sorte, texte });
    /// <summary>
    /// Reads "codeInvitation" through JsonNode's explicit string conversion.
    /// </summary>
    public async Task<string> RegenererCodeEquipeAsync(long id) { var o = await Envoyer<System.Text.Json.Nodes.JsonObject>(HttpMethod.Post, $"equipes/{id}/code"); return (string)o["codeInvitation"]!; }
    public async Task<EquipeDetail> RejoindreEquipeAsync(string code) => G(await Envoyer<EquipeDetail>(HttpMethod.Post, "equipes/rejoindre", new { code }));
    /// <summary>
    /// After the PUT, the current user is reloaded so the caller gets the updated active team.
    /// </summary>
    public async Task<Moi> ChoisirEquipeActiveAsync(long id) { await Envoyer(HttpMethod.Put, "moi/equipe-active", new { idEquipe = id }); return await MoiAsync(); }
    public Task QuitterEquipeAsync(long id) => Envoyer(HttpMethod.Post, $"equipes/{id}/quitter");
    public Task DissoudreEquipeAsync(long id) => Envoyer(HttpMethod.Delete, $"equipes/{id}");
    public Task EcrireAEquipeAsync(long id, string texte) => Envoyer(HttpMethod.Post, $"equipes/{id}/messages", new { texte });
    /// <summary>
    /// e fills the team segment of the route and j the member segment, and the updated team detail
    /// is returned.
    /// </summary>
    public async Task<EquipeDetail> ChangerRoleMembreAsync(long e, long j, string role) => G(await Envoyer<EquipeDetail>(HttpMethod.Patch, $"equipes/{e}/membres/{j}", new { role }));
    public async Task<EquipeDetail> CederCapitanatAsync(long e, long j) => G(await Envoyer<EquipeDetail>(HttpMethod.Post, $"equipes/{e}/membres/{j}/capitaine"));
    public async Task<EquipeDetail> RetirerMembreAsync(long e, long j) => G(await Envoyer<EquipeDetail>(HttpMethod.Delete, $"equipes/{e}/membres/{j}"));
    public async Task<EquipeDetail> BannirAsync(long e, long j) => G(await Envoyer<EquipeDetail>(HttpMethod.Post, $"equipes/{e}/bannis", new { idJoueur = j }));
    public async Task<EquipeDetail> LeverBannissementAsync(long e, long j) => G(await Envoyer<EquipeDetail>(HttpMethod.Delete, $"equipes/{e}/bannis/{j}"));
    public async Task<EquipeDetail> InviterJoueurAsync(long e, string joueur) => G(await Envoyer<EquipeDetail>(HttpMethod.Post, $"equipes/{e}/invitations", new { joueur }));
}
