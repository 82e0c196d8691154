/*
 * Implements the real network client for the server routes: each public method builds a relative
 * path, an optional JSON body or multipart content, and hands it to Envoyer. For eligible GETs,
 * Envoyer returns a locally cached copy and calls Revalider. Otherwise it goes through Charger,
 * which receives the cached copy so Construire can attach its ETag. Some state is static and
 * shared by every instance: the request counter, the in-flight table, the force-network flag and
 * the last write time. The token and the stream cancellation source belong to each instance, and
 * changing the token cancels that source.
 */
using System.Net.Http;
using System.Net.Http.Headers;
using System.Runtime.CompilerServices;
using System.Collections.Concurrent;
using System.Globalization;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.Json.Serialization;
using System.Threading;
using System.Threading.Tasks;
using garnevan.sydario.com.Services;
using garnevan.sydario.com.Services.Api.Simulation;

namespace garnevan.sydario.com.Services.Api;

/// <summary>
/// Appels réseau réels vers les routes du serveur.
/// </summary>
public sealed partial class ApiBriberixHttp : IApiBriberix, IDisposable
{
    /// <summary>
    /// Cancellation source that is cancelled and cleared whenever the token changes and on Dispose,
    /// so anything started under it stops.
    /// </summary>
    private CancellationTokenSource? _flux;
    private string? _jeton;
    /// <summary>
    /// Shared by all instances and incremented atomically in Suivre, so in-flight ids are unique
    /// across threads; the first id handed out is 1.
    /// </summary>
    private static long _numero;

    public string? Jeton
    {
        get => _jeton;
        set
        {
            // Assigning the current value again returns here, so the source in _flux is not
            // cancelled for no reason.
            if (_jeton == value) return;
            _jeton = value;
            // Any new value, null included, cancels whatever runs under the old token; the next
            // user must create a fresh source.
            _flux?.Cancel();
            _flux = null;
        }
    }

    /// <summary>
    /// This client reports itself as the real one: not simulated, no domain simulated or upcoming,
    /// and no simulated counterpart.
    /// </summary>
    public bool EstSimulee => false;

    public bool DomaineSimule(string domaine) => false;
    public bool DomaineBientot(string domaine) => false;

    public ApiBriberixSimulee? Simulee => null;

    /// <summary>
    /// Goes through the Jeton setter, so resuming with a different token also cancels _flux.
    /// </summary>
    public void Reprendre(string jeton) => Jeton = jeton;

    public event Action<EvenementFlux>? Evenement;

    public static event Action<string>? Rafraichi;

    /// <summary>
    /// Raises Rafraichi with the route; when nobody has subscribed, the null-conditional call does
    /// nothing.
    /// </summary>
    public static void SignalerChangement(string route) => Rafraichi?.Invoke(route);

    /// <summary>
    /// When set, eligible GETs are cached under this account id; null turns the cache path in
    /// Envoyer off entirely.
    /// </summary>
    public static long? CompteCache { get; set; }

    public static event Action? SessionExpiree;

    /// <summary>
    /// Saves the flag, forces it on and returns a Retour that restores the saved value. Because the
    /// flag is AsyncLocal, only this async flow and the flows it starts see it. Nested calls unwind
    /// correctly: an outer call (was false) and an inner call (was true) leave the flag true until
    /// the outer one is disposed.
    /// </summary>
    public static IDisposable ForcerReseau()
    {
        var avant = _forcer.Value;
        _forcer.Value = true;
        return new Retour(() => _forcer.Value = avant);
    }

    /// <summary>
    /// True when the flag is forced or the last write was under five seconds ago; a write three
    /// seconds ago means cached copies are skipped.
    /// </summary>
    private static bool ReseauForce => _forcer.Value || DateTimeOffset.UtcNow - _derniereEcriture < TimeSpan.FromSeconds(5);

    public static event Action<string>? AccesBloque;

    // ---- Routes du serveur, au format du serveur ------------------

    public Task<Recrutement> RecrutementAsync() => Envoyer<Recrutement>(HttpMethod.Get, "recrutement");
    public Task<TryoutRecrutementFait> TryoutRecrutementAsync(TryoutRecrutement tryout) => Envoyer<TryoutRecrutementFait>(HttpMethod.Post, "recrutement/try-out", tryout);
    public Task<AjoutRecrutementFait> AjoutRecrutementAsync(ActionRecrutement ajout) => Envoyer<AjoutRecrutementFait>(HttpMethod.Post, "recrutement/ajout", ajout);
    /// <summary>
    /// Only equipe and joueur are sent; web serializer defaults turn the anonymous object into
    /// {"equipe":…,"joueur":…}.
    /// </summary>
    public Task<CapitaineRecrutementFait> CapitaineRecrutementAsync(ActionRecrutement capitaine) =>
        Envoyer<CapitaineRecrutementFait>(HttpMethod.Post, "recrutement/capitaine", new { equipe = capitaine.Equipe, joueur = capitaine.Joueur });

    public Task<IReadOnlyList<EtatCup>> EtatCupsAsync() => Envoyer<IReadOnlyList<EtatCup>>(HttpMethod.Get, "cups/etat");
    /// <summary>
    /// The key goes through E before being placed in the path, unlike numeric ids, which are
    /// interpolated directly.
    /// </summary>
    public Task<EtatCup> ReglerCupAsync(string cle, ReglageCup reglage) => Envoyer<EtatCup>(HttpMethod.Put, "admin/cups/" + E(cle), reglage);
    public Task<ListeCups> ListeCupsAsync() => Envoyer<ListeCups>(HttpMethod.Get, "cups/liste");
    /// <summary>
    /// Posting an empty object gives the request a JSON body "{}"; the DELETE below sends none.
    /// Both return the updated list.
    /// </summary>
    public Task<ListeCups> ReserverPlaceCupsAsync() => Envoyer<ListeCups>(HttpMethod.Post, "cups/liste", new { });
    public Task<ListeCups> RetirerPlaceCupsAsync() => Envoyer<ListeCups>(HttpMethod.Delete, "cups/liste");
    public Task<ListeCupsAdmin> ListeCupsAdminAsync() => Envoyer<ListeCupsAdmin>(HttpMethod.Get, "admin/cups/liste");
    public Task<ListeCupsAdmin> FermerCupsAsync(bool fermees) =>
        Envoyer<ListeCupsAdmin>(HttpMethod.Put, "admin/cups/fermees", new JsonObject { ["fermees"] = fermees });
    public Task<ListeCupsAdmin> RetirerDeListeCupsAsync(long joueur) => Envoyer<ListeCupsAdmin>(HttpMethod.Delete, $"admin/cups/liste/{joueur}");

    public Task<VueAppel> AppelAsync() => Envoyer<VueAppel>(HttpMethod.Get, "appel");
    public Task<VueAppel> FaireAppelAsync(string texte) => Envoyer<VueAppel>(HttpMethod.Post, "appel", new JsonObject { ["texte"] = texte });

    /// <summary>
    /// The non-generic Envoyer discards the response body; the list is wrapped as
    /// {"evenements":[…]}.
    /// </summary>
    public Task JournalAsync(IReadOnlyList<EvenementJournal> evenements) => Envoyer(HttpMethod.Post, "journal", new { evenements });

    /// <summary>
    /// A null depuis is still handed to Q as a pair.
    /// </summary>
    public Task<FilChat> ChatAsync(long? depuis) =>
        Envoyer<FilChat>(HttpMethod.Get, "chat" + Q(new (string, object?)[] { ("depuis", depuis) }));
    /// <summary>
    /// Uses the generic Envoyer only to reach the network path; the parsed JsonObject is dropped by
    /// returning it as a plain Task.
    /// </summary>
    public Task EcrireChatAsync(string texte) => Envoyer<JsonObject>(HttpMethod.Post, "chat", new JsonObject { ["texte"] = texte });

    public Task<IReadOnlyList<ElementAffiche>> AfficheAdminAsync() => Envoyer<IReadOnlyList<ElementAffiche>>(HttpMethod.Get, "admin/affiche");
    public Task ReglerAfficheAsync(string cle, bool aLAffiche) =>
        Envoyer(HttpMethod.Put, "admin/affiche", new JsonObject { ["cle"] = cle, ["aLAffiche"] = aLAffiche });

    public Task<IReadOnlyList<AnnonceAccueil>> AnnoncesAccueilAsync() => Envoyer<IReadOnlyList<AnnonceAccueil>>(HttpMethod.Get, "accueil/annonces");
    public Task<IReadOnlyList<OrganisationAnnonces>> MesOrganisationsAnnoncesAsync() =>
        Envoyer<IReadOnlyList<OrganisationAnnonces>>(HttpMethod.Get, "annonces-accueil/mes-organisations");
    public Task<AnnoncePubliee> PublierAnnonceAccueilAsync(long organisation, NouvelleAnnonceAccueil annonce) =>
        Envoyer<AnnoncePubliee>(HttpMethod.Post, $"organisations/{organisation}/annonces-accueil", annonce);
    /// <summary>
    /// A null annonce is serialized as JSON null. The result is read from "aLAccueil" and is null
    /// when the response or that field is absent.
    /// </summary>
    public async Task<long?> AfficherAnnonceAccueilAsync(long organisation, long? annonce) =>
        (long?)(await Envoyer<JsonObject>(HttpMethod.Put, $"organisations/{organisation}/annonces-accueil/affichee", new JsonObject { ["annonce"] = annonce }))?["aLAccueil"];
    public Task SupprimerAnnonceAccueilAsync(long annonce) => Envoyer(HttpMethod.Delete, $"annonces-accueil/{annonce}");

    public Task<TableauDispos> TableauDisposAsync(FiltresDispos f) =>
        Envoyer<TableauDispos>(HttpMethod.Get, "disponibilites" + Q(new (string, object?)[] { ("rang", f.Rang), ("dispo", f.Dispo), ("poste", f.Poste), ("jour", f.Jour), ("voir", f.Voir) }));

    public Task<DemoTournoi> DemoTournoiAsync(long? graine = null) =>
        Envoyer<DemoTournoi>(HttpMethod.Get, "demo/tournoi" + Q(new (string, object?)[] { ("graine", graine) }));

    /// <summary>
    /// With a file, it sends an "image" part carrying the file name; without one, it sends a
    /// "retirer" field set to "1" instead. It returns the "image" field as a string, or null. The
    /// using disposes the content only after the awaited send finishes.
    /// </summary>
    public async Task<string?> ImageCoachAsync(FichierImage? fichier)
    {
        using var contenu = new MultipartFormDataContent();
        if (fichier is { } f)
            contenu.Add(new ByteArrayContent(f.Contenu), "image", f.Nom);
        else
            contenu.Add(new StringContent("1"), "retirer");
        return (string?)(await Envoyer<JsonObject>(HttpMethod.Post, "moi/coaching/image", contenu: contenu))?["image"];
    }

    public Task<IReadOnlyList<CommanditaireGroupe>> CommanditairesEquipeAsync(string slug) =>
        Envoyer<IReadOnlyList<CommanditaireGroupe>>(HttpMethod.Get, "equipes/" + E(slug) + "/commanditaires");
    public Task<IReadOnlyList<CommanditaireGroupe>> CommanditairesOrganisationAsync(string slug) =>
        Envoyer<IReadOnlyList<CommanditaireGroupe>>(HttpMethod.Get, "organisations/" + E(slug) + "/commanditaires");
    public Task<MesCommanditaires> MesCommanditairesAsync(string genre, long? organisation) =>
        Envoyer<MesCommanditaires>(HttpMethod.Get, "moi/commanditaires" + Q(new (string, object?)[] { ("genre", genre), ("organisation", organisation) }));

    public async Task AjouterCommanditaireAsync(string genre, long? organisation, string nom, string? lien, string? message, FichierImage? logo)
    {
        // The genre and nom parts are always sent; each optional part is added only when present
        // or non-empty.
        using var contenu = new MultipartFormDataContent { { new StringContent(genre), "genre" }, { new StringContent(nom), "nom" } };
        if (organisation is { } o)
            contenu.Add(new StringContent(o.ToString(CultureInfo.InvariantCulture)), "organisation");
        if (!string.IsNullOrEmpty(lien))
            contenu.Add(new StringContent(lien), "lien");
        if (!string.IsNullOrEmpty(message))
            contenu.Add(new StringContent(message), "message");
        if (logo is { } l)
            contenu.Add(new ByteArrayContent(l.Contenu), "logo", l.Nom);
        // The response is parsed but not returned; callers only learn that the call completed.
        await Envoyer<JsonObject>(HttpMethod.Post, "moi/commanditaires", contenu: contenu);
    }

    /// <summary>
    /// genre and organisation travel in the query string here, not in a body.
    /// </summary>
    public Task SupprimerCommanditaireAsync(long id, string genre, long? organisation) =>
        Envoyer(HttpMethod.Delete, $"moi/commanditaires/{id}" + Q(new (string, object?)[] { ("genre", genre), ("organisation", organisation) }));
    public Task MonterCommanditaireAsync(long id, string genre, long? organisation) =>
        Envoyer(HttpMethod.Post, $"moi/commanditaires/{id}/monter" + Q(new (string, object?)[] { ("genre", genre), ("organisation", organisation) }), new { });

    public Task<Publicites> PublicitesAsync() => Envoyer<Publicites>(HttpMethod.Get, "publicites");

    public Task<AnnuaireCoachs> CoachsAsync() => Envoyer<AnnuaireCoachs>(HttpMethod.Get, "coachs");
    public Task<FicheCoach> CoachAsync(string nom) => Envoyer<FicheCoach>(HttpMethod.Get, "coachs/" + E(nom));
    public Task<AchatCoachingFait> AcheterCoachingAsync(string nom, long offre, AchatCoaching achat) =>
        Envoyer<AchatCoachingFait>(HttpMethod.Post, $"coachs/{E(nom)}/offres/{offre}/acheter", achat);
    public Task<CommandeCoaching> CommandeCoachingAsync(long id) => Envoyer<CommandeCoaching>(HttpMethod.Get, $"coaching/commandes/{id}");
    public Task<CommandeCoaching> InteracEnvoyeAsync(long id, string numeroConfirmation) =>
        Envoyer<CommandeCoaching>(HttpMethod.Post, $"coaching/commandes/{id}/envoye", new { numeroConfirmation });
    /// <summary>
    /// The flag chooses the path segment: true posts to ".../recu", false to ".../pas-recu".
    /// </summary>
    public Task<CommandeCoaching> InteracRecuAsync(long id, bool recu) =>
        Envoyer<CommandeCoaching>(HttpMethod.Post, $"coaching/commandes/{id}/{(recu ? "recu" : "pas-recu")}", new { });
    public Task<CommandeCoaching> AnnulerCommandeCoachingAsync(long id) => Envoyer<CommandeCoaching>(HttpMethod.Post, $"coaching/commandes/{id}/annuler", new { });
    public Task<CommandeCoaching> RembourserCommandeCoachingAsync(long id) => Envoyer<CommandeCoaching>(HttpMethod.Post, $"coaching/commandes/{id}/rembourser", new { });
    public Task<CommandeCoaching> EtiquetteCoachingAsync(long id, bool afficher) =>
        Envoyer<CommandeCoaching>(HttpMethod.Put, $"coaching/commandes/{id}/etiquette", new { afficher });
    public Task<CommandeCoaching> AvisCoachingAsync(long id, int etoiles, string texte, bool anonyme) =>
        Envoyer<CommandeCoaching>(HttpMethod.Put, $"coaching/commandes/{id}/avis", new { etoiles, texte, anonyme });
    public Task<CommandeCoaching> SeanceDonneeAsync(long id) => Envoyer<CommandeCoaching>(HttpMethod.Post, $"coaching/commandes/{id}/seance-donnee", new { });
    public Task<CommandeCoaching> ConfirmerSeanceAsync(long id) => Envoyer<CommandeCoaching>(HttpMethod.Post, $"coaching/commandes/{id}/confirmer", new { });
    public Task<CommandeCoaching> ProblemeSeanceAsync(long id, string texte) =>
        Envoyer<CommandeCoaching>(HttpMethod.Post, $"coaching/commandes/{id}/probleme", new { texte });

    public Task<MonCoaching> MonCoachingAsync() => Envoyer<MonCoaching>(HttpMethod.Get, "moi/coaching");
    public Task<MonCoaching> ModifierMonCoachingAsync(FicheCoachModifiee fiche) => Envoyer<MonCoaching>(HttpMethod.Put, "moi/coaching", fiche);
    public Task<MonCoaching> AjouterOffreCoachingAsync(OffreModifiee offre) => Envoyer<MonCoaching>(HttpMethod.Post, "moi/coaching/offres", offre);
    public Task<MonCoaching> ModifierOffreCoachingAsync(long id, OffreModifiee offre) => Envoyer<MonCoaching>(HttpMethod.Put, $"moi/coaching/offres/{id}", offre);
    public Task<MonCoaching> EtatOffreCoachingAsync(long id, bool active) =>
        Envoyer<MonCoaching>(HttpMethod.Put, $"moi/coaching/offres/{id}/etat", new { active });
    public Task<MonCoaching> InteracCoachAsync(string adresse, string question, string reponse) =>
        Envoyer<MonCoaching>(HttpMethod.Put, "moi/coaching/interac", new { adresse, question, reponse });
    public Task<MonCoaching> TaxesCoachAsync(bool percevoirTaxes, IReadOnlyList<TaxeCoaching> taxes) =>
        Envoyer<MonCoaching>(HttpMethod.Put, "moi/coaching/taxes", new { percevoirTaxes, taxes });
    public Task<MonCoaching> DonCoachAsync(double pourcentage) => Envoyer<MonCoaching>(HttpMethod.Put, "moi/coaching/don", new { pourcentage });
    public Task<MonCoaching> VersementsCoachAsync(string frequence) => Envoyer<MonCoaching>(HttpMethod.Put, "moi/coaching/versements", new { frequence });
    public Task<CalculsCoaching> CalculCoachingAsync(int prixCents, double? donPct = null) =>
        Envoyer<CalculsCoaching>(HttpMethod.Get, "moi/coaching/calcul" + Q(new (string, object?)[] { ("prixCents", prixCents), ("donPct", donPct?.ToString(CultureInfo.InvariantCulture)) }));
    public async Task<string> ConnecterStripeCoachAsync() =>
        (string?)(await Envoyer<JsonObject>(HttpMethod.Post, "moi/coaching/stripe/connecter", new { }))?["url"] ?? "";
    public Task<MonCoaching> VerifierStripeCoachAsync() => Envoyer<MonCoaching>(HttpMethod.Post, "moi/coaching/stripe/verifier", new { });
    public Task<MonCoaching> OublierStripeCoachAsync() => Envoyer<MonCoaching>(HttpMethod.Post, "moi/coaching/stripe/oublier", new { });
    public Task<CommandesCoaching> MesCommandesCoachingAsync() => Envoyer<CommandesCoaching>(HttpMethod.Get, "moi/coaching/commandes");

    /// <summary>
    /// Returns a copy with the listed lists and strings replaced by empty values when null; other
    /// members and the original record are untouched.
    /// </summary>
    private static Fiche N(Fiche f) => f with { ChampionsFavoris = f.ChampionsFavoris ?? [], ChampionsDetestes = f.ChampionsDetestes ?? [], Presentation = f.Presentation ?? "", PosteMain = f.PosteMain ?? "", PosteAlt = f.PosteAlt ?? "", Recherche = f.Recherche ?? "", ChampionBanniere = f.ChampionBanniere ?? "" };

    /// <summary>
    /// A missing Fiche becomes a blank one and is then normalized too, so callers can dereference
    /// every list without null checks.
    /// </summary>
    private static ProfilJoueur N(ProfilJoueur p) => p with
    {
        Presentation = p.Presentation ?? "",
        Fiche = N(p.Fiche ?? new Fiche("", "", "", "", Array.Empty<string>(), Array.Empty<string>(), "", null, null)),
        Rangs = p.Rangs ?? Array.Empty<Rang>(),
        Equipes = p.Equipes ?? Array.Empty<EquipeResume>(),
        Organisations = p.Organisations ?? Array.Empty<OrganisationResume>(),
        Badges = p.Badges ?? Array.Empty<Badge>(),
        Palmares = p.Palmares ?? Array.Empty<Palmares>(),
        Liens = p.Liens ?? Array.Empty<LienProfil>(),
    };

    /// <summary>
    /// Serveur falls back to "na1". A null Scrims becomes an inactive range with empty bounds;
    /// otherwise only its De and A are blanked.
    /// </summary>
    private static EquipeDetail N(EquipeDetail e) => e with
    {
        Description = e.Description ?? "",
        Membres = e.Membres ?? Array.Empty<Membre>(),
        Horaire = e.Horaire ?? Array.Empty<string>(),
        Objectifs = e.Objectifs ?? Array.Empty<string>(),
        EloMin = e.EloMin ?? "", EloMax = e.EloMax ?? "",
        Attentes = e.Attentes ?? "",
        Scrims = e.Scrims is null ? new PlageScrims(false, "", "") : e.Scrims with { De = e.Scrims.De ?? "", A = e.Scrims.A ?? "" },
        Besoins = e.Besoins ?? Array.Empty<string>(),
        Serveur = e.Serveur ?? "na1",
        Commanditaires = e.Commanditaires ?? Array.Empty<Commanditaire>(),
        Annonces = e.Annonces ?? Array.Empty<Annonce>(),
    };

    /// <summary>
    /// Null-propagating wrapper: null stays null, anything else goes through N.
    /// </summary>
    private static EquipeDetail? G(EquipeDetail? e) => e is null ? null : N(e);

    /// <summary>
    /// Replaces the listed null strings and lists with empty values; every other member is kept as
    /// it is.
    /// </summary>
    private static OrganisationDetail N(OrganisationDetail o) => o with
    {
        Description = o.Description ?? "",
        Equipes = o.Equipes ?? Array.Empty<EquipeResume>(),
        Joueurs = o.Joueurs ?? Array.Empty<JoueurResume>(),
        Liens = o.Liens ?? Array.Empty<LienProfil>(),
        Annonces = o.Annonces ?? Array.Empty<Annonce>(),
        Tournois = o.Tournois ?? Array.Empty<TournoiOrgResume>(),
    };

    /// <summary>Les chemins encore en cours.</summary>
    public static string RequetesEnCours() =>
        EnCours.IsEmpty ? "aucune" : string.Join(" ; ", EnCours.Values);

    /// <summary>
    /// Records an entry such as "GET /chat depuis" plus the local HH:mm:ss time, with any query
    /// string cut off. The caller must dispose the returned Suivi to remove the entry.
    /// </summary>
    private static Suivi Suivre(HttpMethod methode, string route)
    {
        var id = Interlocked.Increment(ref _numero);
        EnCours[id] = $"{methode.Method} /{route.Split('?')[0]} depuis {DateTime.Now:HH:mm:ss}";
        return new(id);
    }
    private async Task<T?> Envoyer<T>(HttpMethod methode, string route, object? corps = null, HttpContent? contenu = null)
    {
        // Adds the route to the current flow's set only when that flow installed one.
        Lectures.Value?.Add(route);

        // The cache is used only for a GET without multipart content, with an account set and a
        // route that CacheLocal accepts.
        var avecCache = methode == HttpMethod.Get && contenu is null && CompteCache is { } compte && CacheLocal.Cachable(route) ? compte : (long?)null;
        var copie = avecCache is { } c ? CacheLocal.Lire(c, route) : null;
        // Tant que la personne écrit, chaque lecture part du serveur.
        if (avecCache is { } idCompte && copie is not null && !ReseauForce && !CacheLocal.ToujoursRelire(route))
        {
            // On a hit, Revalider gets the copy and the stored body is deserialized and returned
            // at once, without waiting on the network.
            MesuresRoutes.DepuisCache(route);
            Revalider(idCompte, route, copie);
            return Lire<T>(copie.Corps, methode, route);
        }

        // On a miss, the account and copy are passed along so Construire can send the ETag. A null
        // result yields default(T), which is null for reference types.
        var octets = await Charger(methode, route, corps, contenu, avecCache, copie);
        return octets is not null ? Lire<T>(octets, methode, route) : default;
    }

    /// <summary>
    /// Bypasses the cache entirely and discards the response body.
    /// </summary>
    private async Task Envoyer(HttpMethod methode, string route, object? corps = null) =>
        await Charger(methode, route, corps, null, null, null);

    private static HttpClient Client => ReseauBriberix.Client;

    /// <summary>
    /// L'adresse de l'API : celle du site, sauf si la variable d'environnement
    /// <c>ALDANIX_API</c> en nomme une autre (un serveur de test sur ce poste).
    /// </summary>
    public static readonly Uri Base = new(Environment.GetEnvironmentVariable("ALDANIX_API") is { Length: > 0 } autre
        ? autre.TrimEnd('/') + "/"
        : $"https://{NavigationSite.Hote}/api/app/v1/");

    /// <summary>Le format des échanges avec le serveur.</summary>
    public static readonly JsonSerializerOptions Json = new(JsonSerializerDefaults.Web);

    /// <summary>Les routes lues par la page en cours (voir <c>PageGrimoire</c>).</summary>
    public static readonly AsyncLocal<HashSet<string>?> Lectures = new();

    /// <summary>
    /// Per-async-flow flag set by ForcerReseau.
    /// </summary>
    private static readonly AsyncLocal<bool> _forcer = new();
    private static DateTimeOffset _derniereEcriture;
    /// <summary>
    /// In-flight requests by id, filled by Suivre, emptied by Suivi and read by RequetesEnCours.
    /// </summary>
    private static readonly ConcurrentDictionary<long, string> EnCours = new();
    private readonly ConcurrentDictionary<(long, string), DateTimeOffset> _revalide = new();

    /// <summary>Les routes où de l'argent change de main : jamais envoyées deux fois.</summary>
    private static readonly System.Text.RegularExpressions.Regex RoutesArgent =
        new(@"(acheter|payer|paiements?|redevance|billets|dons?|rembourser|commandes?|stripe)(/|$)");

    /// <summary>Une requête toute neuve à chaque tentative, avec le jeton et la copie en cache.</summary>
    private HttpRequestMessage Construire(HttpMethod methode, string route, object? corps, HttpContent? contenu, CacheLocal.Copie? copie)
    {
        // Routes are relative with no leading slash, so resolving against Base keeps the
        // "api/app/v1/" prefix. Multipart content takes precedence over corps. corps is serialized
        // with its runtime type, so every property of an anonymous object is written.
        var requete = new HttpRequestMessage(methode, new Uri(Base, route))
        {
            Content = contenu ?? (corps is null ? null : System.Net.Http.Json.JsonContent.Create(corps, corps.GetType(), options: Json)),
        };
        // The bearer header is added only when a token is set.
        if (_jeton is not null) requete.Headers.Authorization = new AuthenticationHeaderValue("Bearer", _jeton);
        AjouterEnTetes(requete);
        // The stored ETag lets the server answer that the copy is unchanged;
        // TryAddWithoutValidation sends it exactly as stored.
        if (copie?.Etag is { } etag) requete.Headers.TryAddWithoutValidation("If-None-Match", etag);
        return requete;
    }

    public void Dispose()
    {
        // Cancel comes before Dispose so pending work observes cancellation; clearing the field
        // makes a second Dispose a no-op.
        _flux?.Cancel();
        _flux?.Dispose();
        _flux = null;
    }

    /// <summary>Retire la requête des requêtes en cours quand elle se termine.</summary>
    private sealed class Suivi(long id) : IDisposable
    {
        /// <summary>
        /// TryRemove tolerates a double dispose or an already removed id.
        /// </summary>
        public void Dispose() => EnCours.TryRemove(id, out _);
    }

    /// <summary>Remet un réglage comme il était.</summary>
    private sealed class Retour(Action retour) : IDisposable
    {
        /// <summary>
        /// Runs the captured restore action once per Dispose call.
        /// </summary>
        public void Dispose() => retour();
    }

    /// <summary>Le corps d'une réponse d'erreur du serveur.</summary>
    private sealed record Enveloppe(Enveloppe.Detail? Erreur)
    {
        /// <summary>
        /// Shape of the error object: a code, a message, an optional field name and optional
        /// free-form details.
        /// </summary>
        public sealed record Detail(string? Code, string? Message, string? Field, JsonNode? Details = null);
    }

    // ---- Try-outs, objectifs gardés et notes d'équipe ----

    public Task<ListeTryouts> TryoutsAsync() => Envoyer<ListeTryouts>(HttpMethod.Get, "try-outs");
    public Task<JoueursATester> JoueursATesterAsync() => Envoyer<JoueursATester>(HttpMethod.Get, "try-outs/joueurs");
    public Task<DetailTryout> CreerTryoutAsync(NouveauTryout tryout) => Envoyer<DetailTryout>(HttpMethod.Post, "try-outs", tryout);
    public Task<DetailTryout> TryoutAsync(long id) => Envoyer<DetailTryout>(HttpMethod.Get, $"try-outs/{id}");
    public Task<DetailTryout> AvisTryoutAsync(long id, string verdict, string commentaire, IReadOnlyList<int> objectifs) =>
        Envoyer<DetailTryout>(HttpMethod.Post, $"try-outs/{id}/avis", new { verdict, commentaire, objectifs });
    public Task<DetailTryout> RelierPartieTryoutAsync(long id, string partie) =>
        Envoyer<DetailTryout>(HttpMethod.Post, $"try-outs/{id}/parties", new { partie });
    public Task<DetailTryout> DelierPartieTryoutAsync(long id, string partie) =>
        Envoyer<DetailTryout>(HttpMethod.Delete, $"try-outs/{id}/parties/{E(partie)}");
    public Task<DetailTryout> DeciderTryoutAsync(long id, string decision) =>
        Envoyer<DetailTryout>(HttpMethod.Post, $"try-outs/{id}/decision", new { decision });
    public Task<IReadOnlyList<ObjectifsGardes>> GarderObjectifsAsync(long equipe, string nom, IReadOnlyList<string> lignes) =>
        Envoyer<IReadOnlyList<ObjectifsGardes>>(HttpMethod.Post, $"equipes/{equipe}/objectifs-gardes", new { nom, lignes });
    public Task SupprimerObjectifsGardesAsync(long id) => Envoyer(HttpMethod.Delete, $"objectifs-gardes/{id}");
    public Task<NotesEquipe> NotesEquipeAsync(long equipe, long joueur) => Envoyer<NotesEquipe>(HttpMethod.Get, $"equipes/{equipe}/notes/{joueur}");
    public Task<NotesEquipe> AjouterNoteEquipeAsync(long equipe, long joueur, string texte) =>
        Envoyer<NotesEquipe>(HttpMethod.Post, $"equipes/{equipe}/notes/{joueur}", new { texte });
    public Task SupprimerNoteEquipeAsync(long id) => Envoyer(HttpMethod.Delete, $"notes-equipe/{id}");

    // ---- Commandes, organisations et pont vers le site ----

    public async Task<string> ConfirmerAdresseCommandeAsync(long id, string adresse) =>
        (string?)(await Envoyer<JsonObject>(HttpMethod.Put, $"moi/commandes/{id}/adresse", new { adresse }))?["adresse"] ?? adresse;
    /// <summary>
    /// A null response becomes an empty list, so callers never receive null.
    /// </summary>
    public async Task<IReadOnlyList<PaiementRecuOrg>> HistoriquePaiementsOrgAsync(long organisationId) =>
        await Envoyer<IReadOnlyList<PaiementRecuOrg>>(HttpMethod.Get, $"organisations/{organisationId}/paiements/historique") ?? [];
    public Task ChangerReglementsOrgAsync(long organisationId, string? conditions, string? reglement) =>
        Envoyer(HttpMethod.Put, $"organisations/{organisationId}/reglements", new { conditions, reglement });
    public Task<ResultatAchat> InscriptionTournoiOrgAsync(long tournoiId, bool accepteConditions) =>
        Envoyer<ResultatAchat>(HttpMethod.Post, $"tournois-org/{tournoiId}/inscription", new { accepteConditions });
    public Task<PontSite> PontAsync(string vers) => Envoyer<PontSite>(HttpMethod.Post, "auth/pont", new { vers });

    /// <summary>
    /// Runs on every request built by Construire: it adds Accept-Language from T.Langue, the app
    /// version and hash, and "Release" or "Debug" depending on IntegriteApp.VersionPubliee.
    /// Headers.Add validates the values, unlike the ETag line.
    /// </summary>
    private static void AjouterEnTetes(HttpRequestMessage requete)
    {
        requete.Headers.AcceptLanguage.Add(new StringWithQualityHeaderValue(T.Langue));
        requete.Headers.Add("X-App-Version", IntegriteApp.Version);
        requete.Headers.Add("X-App-Hash", IntegriteApp.Hash);
        requete.Headers.Add("X-App-Configuration", IntegriteApp.VersionPubliee ? "Release" : "Debug");
    }
}
