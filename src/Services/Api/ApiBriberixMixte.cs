/*
 * Sends each call of the API interface to one of three back ends, chosen by domain: the HTTP
 * client, the on-device simulation, or a per-domain service built by ApiBientot.Pour for domains
 * that are on no site yet. The constructor reads each domain's source from the settings once and
 * fills two lookup tables. V then picks the back end for a key, trying the placeholder first, then
 * the simulation, then the server. Many calls skip V and always go to the HTTP client. The session
 * token and the event stream are shared: the token is written to both back ends, and events from
 * both are forwarded through one event. Profiles returned by sign-in and account calls pass
 * through Completer, which fills missing fields with defaults and, when sign-in is served while
 * some domain is simulated, overlays badges and step status taken from the simulation.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using garnevan.sydario.com.Services.Api.Simulation;

namespace garnevan.sydario.com.Services.Api;

/// <summary>
/// Donne un site à l'application, un domaine à la fois. Une part est prise
/// en charge par le serveur, une autre reste imitée sur l'appareil, et une
/// dernière n'est encore sur aucun site : un service l'annonce à sa place.
///
/// Les trois peuvent cohabiter dans l'application : le choix se fait domaine
/// par domaine, dans les réglages (<see cref="DomainesApi"/>).
/// </summary>
public sealed class ApiBriberixMixte : IApiBriberix
{
    /// <summary>
    /// The server client. It receives every call whose domain is neither simulated nor a
    /// placeholder, every call that bypasses V, and always a copy of the session token.
    /// </summary>
    private readonly ApiBriberixHttp _http;
    /// <summary>
    /// The on-device simulation. Besides the calls routed to it, it receives the server profile in
    /// Completer, and the constructor sets its flags so it knows which reads go to the server.
    /// </summary>
    private readonly ApiBriberixSimulee _sim;
    /// <summary>
    /// Holds one entry per key in DomainesApi.Tous, true when that domain's source setting is
    /// "simulation". Keys not in the table read as false through GetValueOrDefault, so they fall
    /// through to the server unless they are placeholders.
    /// </summary>
    private readonly Dictionary<string, bool> _simule;
    /// <summary>
    /// Holds only the domains whose source is "bientot", each mapped to its own placeholder
    /// instance. DomaineBientot tests membership in this table, so a key absent here is never
    /// treated as a placeholder.
    /// </summary>
    private readonly Dictionary<string, IApiBriberix> _bientot;

    /// <summary>
    /// Settings are read only inside this constructor and parametres is not kept. Changing a
    /// domain's source afterwards has no effect on this instance, whose tables stay as built here.
    /// </summary>
    public ApiBriberixMixte(ApiBriberixHttp http, ApiBriberixSimulee sim, Parametres parametres)
    {
        _http = http;
        _sim = sim;
        // ToDictionary throws on a repeated key, so every key in DomainesApi.Tous must be
        // distinct. Every domain gets an entry, simulated or not, so _simule.Values covers the
        // whole list when Simulee checks for any true value.
        _simule = DomainesApi.Tous.ToDictionary(d => d.Cle, d => DomainesApi.Source(parametres, d.Cle) == "simulation");
        // Ce qui n'est encore sur aucun site : un service qui l'annonce,
        // construit une fois pour chaque domaine concerné.
        _bientot = DomainesApi.Tous.Where(d => DomainesApi.Source(parametres, d.Cle) == "bientot").ToDictionary(d => d.Cle, d => ApiBientot.Pour(d.Cle));
        // La simulation lit les équipes et les organisations au serveur
        // quand ces domaines n'y sont pas imités.
        _sim.EquipesLuesAuServeur = !DomaineSimule("equipes");
        // Organisations are read from the server only when the organisations domain is not
        // simulated and organisations-actions is not on the server, meaning it is simulated or a
        // placeholder. This is the exact condition under which GestionOrganisationAsync takes its
        // _http.OrganisationAsync branch.
        _sim.OrganisationsLuesAuServeur = !DomaineSimule("organisations") && !DomaineEnServeur("organisations-actions");
        // Les événements du flux viennent du serveur comme de la simulation.
        _http.Evenement += e => Evenement?.Invoke(e);
        // Simulation events are forwarded unchanged through the same event as server events, with
        // no filtering by domain.
        _sim.Evenement += e => Evenement?.Invoke(e);
    }

    /// <summary>Le domaine est-il laissé en simulation sur cet appareil ?</summary>
    public bool DomaineSimule(string domaine) => _simule.GetValueOrDefault(domaine, false);

    /// <summary>Le domaine est-il encore à faire, sur aucun site ?</summary>
    public bool DomaineBientot(string domaine) => _bientot.ContainsKey(domaine);

    /// <summary>
    /// True when V would send the domain to the server, that is, when it is neither simulated nor a
    /// placeholder. An unknown key counts as on the server.
    /// </summary>
    private bool DomaineEnServeur(string domaine) => !DomaineSimule(domaine) && !DomaineBientot(domaine);

    /// <summary>
    /// Vrai quand la connexion elle-même tourne sur l'appareil plutôt qu'au site.
    /// </summary>
    public bool EstSimulee => DomaineSimule("connexion");

    /// <summary>
    /// Returns the simulation only when at least one domain is simulated, otherwise null. Completer
    /// uses the null case to skip the overlay entirely when nothing is simulated.
    /// </summary>
    public ApiBriberixSimulee? Simulee => _simule.Values.Any(s => s) ? _sim : null;

    /// <summary>Le site qui répond pour un domaine donné.</summary>
    private IApiBriberix V(string domaine) => _bientot.TryGetValue(domaine, out var bientot) ? bientot : DomaineSimule(domaine) ? _sim : _http;
    /// <summary>Le service qui porte les chemins de ce domaine (son routeur).</summary>
    private IApiBriberix A(string domaine) => V(domaine);

    /// <summary>
    /// Le jeton de session — partagé entre le serveur et l'imitation.
    /// </summary>
    public string? Jeton
    {
        // Reads from whichever back end holds the sign-in: the simulation when the connexion
        // domain is simulated, otherwise the server client.
        get => EstSimulee ? _sim.Jeton : _http.Jeton;
        // Writes to both back ends, so the server and the simulation always carry the same token,
        // whichever side holds the sign-in and whichever domains are simulated.
        set { _http.Jeton = value; _sim.Jeton = value; }
    }

    /// <summary>Reprend une session avec le jeton donné.</summary>
    public void Reprendre(string? jeton)
    {
        // The server client gets the token first, whatever the connexion source. Calls that bypass
        // V therefore carry the resumed token too.
        _http.Jeton = jeton;
        // Only a simulated sign-in runs the simulation's own Reprendre. Otherwise the simulation
        // just stores the token, exactly as the Jeton setter does.
        if (EstSimulee) _sim.Reprendre(jeton); else _sim.Jeton = jeton;
    }
    /// <summary>
    /// Raised for each event from either back end, through the two handlers attached in the
    /// constructor.
    /// </summary>
    public event Action<EvenementFlux>? Evenement;

    /// <summary>
    /// Depends only on the connexion domain. With sign-in on the server, the server stream is
    /// opened even if every other domain is simulated.
    /// </summary>
    public void OuvrirFlux()
    {
        // Le flux ne tourne qu'au serveur : en simulation, rien à écouter.
        if (!EstSimulee) _http.OuvrirFlux();
    }

    // --- Le profil complété ----------------------------------------------

    private Moi Completer(Moi moi)
    {
        // Replaces each null collection or sub-record with a neutral value so callers never see
        // null there: empty lists, a MoiRiot of two false values and three nulls, a MoiDiscord of
        // false, null, false, the "gratuit" plan with no second value, zero counters, "aucun" as
        // admin, an empty matricule and "fr" as language. Fields that are already set are kept.
        moi = moi with
        {
            Roles = moi.Roles ?? [],
            DocumentsASigner = moi.DocumentsASigner ?? [],
            Riot = moi.Riot ?? new MoiRiot(false, false, null, null, null),
            Discord = moi.Discord ?? new MoiDiscord(false, null, false),
            Forfait = moi.Forfait ?? new Forfait("gratuit", null),
            Compteurs = moi.Compteurs ?? new Compteurs(0, 0),
            Etapes = moi.Etapes ?? [],
            Admin = moi.Admin ?? "aucun",
            Matricule = moi.Matricule ?? "",
            Langue = moi.Langue ?? "fr",
        };
        // Quand la connexion passe par le serveur et qu'un domaine est laissé
        // en simulation, ses badges (les notifications, l'équipe suivie, le
        // live, Riot, Discord) et ses étapes viennent de l'imitation.
        if (DomaineSimule("connexion") || Simulee is null) return moi;
        // The server profile is pushed into the simulation before MoiSimule is read. Swapping
        // these two lines would read the simulated profile before the simulation has seen this
        // user.
        _sim.Synchroniser(moi);
        var sim = _sim.MoiSimule();
        // Each badge is taken from the simulated profile only when its own domain is simulated;
        // the others keep the server value. For example, with missives and riot simulated and
        // equipes served, Compteurs and Riot come from the simulation while EquipeActive stays as
        // the server sent it.
        if (DomaineSimule("missives")) moi = moi with { Compteurs = sim.Compteurs };
        if (DomaineSimule("equipes")) moi = moi with { EquipeActive = sim.EquipeActive };
        if (DomaineSimule("evenement")) moi = moi with { EvenementEnDirect = sim.EvenementEnDirect };
        if (DomaineSimule("riot")) moi = moi with { Riot = sim.Riot };
        if (DomaineSimule("connexions")) moi = moi with { Discord = sim.Discord };
        // The server's steps are kept whenever it sent any. Only an empty list, which includes a
        // null already turned into empty above, falls back to the simulated list.
        var etapes = moi.Etapes.Count > 0 ? moi.Etapes : sim.Etapes;
        // Each step keeps its place in the list. For a step whose domain from DomaineDeLEtape is
        // simulated, Faite is copied from the simulated step with the same key, or left unchanged
        // if no such step exists. Example: the server sends riot not done and fiche done, riot is
        // simulated, profils is served and the simulated riot step is done; the result is riot
        // done and fiche done.
        moi = moi with
        {
            Etapes = [.. etapes.Select(e => DomaineSimule(ApiBriberixMixte.DomaineDeLEtape(e.Cle) ?? "") ? e with { Faite = sim.Etapes.FirstOrDefault(x => x.Cle == e.Cle)?.Faite ?? e.Faite } : e)],
        };
        // Reached only when sign-in is on the server and at least one domain is simulated; the
        // other cases returned earlier with defaults only.
        return moi;
    }

    /// <summary>
    /// Completes the user inside a sign-in reply. A reply with no user is returned unchanged.
    /// </summary>
    private ReponseConnexion Completer(ReponseConnexion r)
        => r.Utilisateur is { } m ? r with { Utilisateur = Completer(m) } : r;

    /// <summary>
    /// Complète le profil reçu, sauf quand le compte est lui-même simulé.
    /// </summary>
    private async Task<Moi> Profil(Task<Moi> appel)
        => DomaineSimule("compte") ? await appel : Completer(await appel);

    /// <summary>
    /// All three sign-in calls run Completer whatever the compte domain. Profil, by contrast, skips
    /// Completer when the account is simulated.
    /// </summary>
    public async Task<ReponseConnexion> ConnexionAsync(DemandeConnexion d)
        => Completer(await V("connexion").ConnexionAsync(d));

    public async Task<ReponseConnexion> ConnexionCodeAsync(string defi, string code, bool faireConfiance, Appareil? appareil = null)
        => Completer(await V("connexion").ConnexionCodeAsync(defi, code, faireConfiance, appareil));

    public async Task<ReponseConnexion> InscriptionAsync(DemandeInscription d)
        => Completer(await V("connexion").InscriptionAsync(d));

    /// <summary>
    /// Passed through as is. Unlike the status call below, its result is not run through Completer.
    /// </summary>
    public Task<DemarrageDiscord> DemarrerDiscordAsync(DemandeDiscord d) => V("connexion").DemarrerDiscordAsync(d);

    /// <summary>Le statut de la connexion Discord, avec le profil complété s'il y en a un.</summary>
    public async Task<StatutDiscord> StatutDiscordAsync(string etat)
    {
        // Follows the connexion domain. A status that carries a user gets it completed; one
        // without a user is returned unchanged.
        var statut = await V("connexion").StatutDiscordAsync(etat);
        return statut.Utilisateur is { } m ? statut with { Utilisateur = Completer(m) } : statut;
    }

    /// <summary>
    /// Both player card calls go straight to the server client, ignoring the connexion and profils
    /// settings.
    /// </summary>
    public Task<CarteJoueur> CarteJoueurAsync() => _http.CarteJoueurAsync();
    public Task<CarteJoueur> ModifierCarteJoueurAsync(CarteJoueur c) => _http.ModifierCarteJoueurAsync(c);
    /// <summary>
    /// Password recovery, reset, sign-out, the device list and device revocation all follow the
    /// connexion domain, so they reach the same back end that issued the session.
    /// </summary>
    public Task MotDePasseOublieAsync(string identifiant) => V("connexion").MotDePasseOublieAsync(identifiant);
    public Task ReinitialiserAsync(string jeton, string motDePasse) => V("connexion").ReinitialiserAsync(jeton, motDePasse);
    public Task DeconnexionAsync() => V("connexion").DeconnexionAsync();

    public Task<IReadOnlyList<AppareilConnecte>> AppareilsAsync() => V("connexion").AppareilsAsync();
    public Task RevoquerAppareilAsync(string id) => V("connexion").RevoquerAppareilAsync(id);

    /// <summary>
    /// The caller starts the call on the chosen back end before Profil awaits it. Profil only
    /// decides whether the awaited profile goes through Completer.
    /// </summary>
    public Task<Moi> MoiAsync() => Profil(V("compte").MoiAsync());
    public Task<Moi> ModifierMoiAsync(ModificationMoi m) => Profil(V("compte").ModifierMoiAsync(m));
    /// <summary>
    /// Password change and the two-factor calls below follow compte but return no profile, so
    /// nothing is completed.
    /// </summary>
    public Task ChangerMotDePasseAsync(string actuel, string nouveau) => V("compte").ChangerMotDePasseAsync(actuel, nouveau);
    public Task<Moi> ChoisirRolesAsync(DemandeRoles r) => Profil(V("compte").ChoisirRolesAsync(r));

    public Task<Debut2fa> Commencer2faAsync() => V("compte").Commencer2faAsync();
    public Task<IReadOnlyList<string>> Activer2faAsync(string code) => V("compte").Activer2faAsync(code);
    public Task<IReadOnlyList<string>> NouveauxCodesSecoursAsync(string code) => V("compte").NouveauxCodesSecoursAsync(code);
    public Task Desactiver2faAsync(string code) => V("compte").Desactiver2faAsync(code);

    /// <summary>
    /// Notification settings, the test notification and protection state all follow the reglages
    /// domain.
    /// </summary>
    public Task<ReglagesNotifications> ReglagesNotificationsAsync() => V("reglages").ReglagesNotificationsAsync();
    public Task<ReglagesNotifications> ModifierReglagesNotificationsAsync(ReglagesNotifications r) => V("reglages").ModifierReglagesNotificationsAsync(r);
    public Task EssaiNotificationAsync() => V("reglages").EssaiNotificationAsync();

    public Task<EtatProtection> ProtectionAsync() => V("reglages").ProtectionAsync();
    public Task<EtatProtection> ChangerProtectionAsync(bool active, string? note = null, string? nouveauNom = null) => V("reglages").ChangerProtectionAsync(active, note, nouveauNom);

    /// <summary>
    /// Listing, reading and signing legal documents follow documents. This class does not reload
    /// the profile after a signature.
    /// </summary>
    public Task<IReadOnlyList<DocumentResume>> DocumentsAsync() => V("documents").DocumentsAsync();
    public Task<DocumentLegal> DocumentAsync(string doc) => V("documents").DocumentAsync(doc);
    public Task SignerDocumentAsync(string doc, string version, string prenom, string nom) => V("documents").SignerDocumentAsync(doc, version, prenom, nom);

    /// <summary>
    /// Reading linked accounts follows riot, while every linking or account change below follows
    /// riot-liaison. The list can therefore come from one back end and the changes go to another.
    /// The profile's Riot badge in Completer follows riot only.
    /// </summary>
    public Task<MesComptesRiot> MesComptesRiotAsync() => V("riot").MesComptesRiotAsync();
    public Task<LiaisonEnAttente> DemarrerLiaisonRiotAsync(DemandeLiaisonRiot d) => V("riot-liaison").DemarrerLiaisonRiotAsync(d);
    public Task<ResultatVerification> VerifierLiaisonRiotAsync(long id) => V("riot-liaison").VerifierLiaisonRiotAsync(id);
    public Task AnnulerLiaisonRiotAsync(long id) => V("riot-liaison").AnnulerLiaisonRiotAsync(id);
    public Task<MesComptesRiot> RendrePrincipalAsync(long compteId) => V("riot-liaison").RendrePrincipalAsync(compteId);
    public Task RetirerCompteRiotAsync(long compteId) => V("riot-liaison").RetirerCompteRiotAsync(compteId);
    public Task RafraichirRiotAsync() => V("riot-liaison").RafraichirRiotAsync();
    public Task SignalerPresenceAsync(Presence presence) => V("riot-liaison").SignalerPresenceAsync(presence);

    /// <summary>
    /// Connections are split the same way: listing and visibility follow connexions, while starting
    /// a link and polling its status follow connexions-liaison.
    /// </summary>
    public Task<IReadOnlyList<ConnexionService>> ConnexionsAsync() => V("connexions").ConnexionsAsync();
    public Task<DemarrageConnexion> DemarrerConnexionAsync(string service) => V("connexions-liaison").DemarrerConnexionAsync(service);
    public Task<StatutConnexion> StatutConnexionAsync(string service, string etat) => V("connexions-liaison").StatutConnexionAsync(service, etat);
    public Task ChangerVisibiliteAsync(string service, bool visible) => V("connexions").ChangerVisibiliteAsync(service, visible);

    /// <summary>
    /// Own sheet, player search and public profiles follow profils. The paged search passes its
    /// cursor through unchanged.
    /// </summary>
    public Task<Fiche> FicheAsync() => V("profils").FicheAsync();
    public Task<Fiche> ModifierFicheAsync(Fiche fiche) => V("profils").ModifierFicheAsync(fiche);
    public Task<Page<JoueurResume>> JoueursAsync(string? recherche, string? poste, string? curseur = null) => V("profils").JoueursAsync(recherche, poste, curseur);
    public Task<ProfilJoueur> ProfilAsync(string nomUtilisateur) => V("profils").ProfilAsync(nomUtilisateur);

    /// <summary>
    /// Reading teams follows equipes. Every change from CreerEquipeAsync on goes through A with
    /// equipes-actions, which routes exactly like V.
    /// </summary>
    public Task<Page<EquipeResume>> EquipesAsync(string? recherche, bool? recrute, string? curseur = null) => V("equipes").EquipesAsync(recherche, recrute, curseur);
    public Task<EquipeDetail> EquipeAsync(string slug) => V("equipes").EquipeAsync(slug);
    public Task<IReadOnlyList<MonEquipe>> MesEquipesAsync() => V("equipes").MesEquipesAsync();

    /// <summary>
    /// Team management uses its own path instead of V. A simulated equipes domain goes to the
    /// simulation; otherwise the server is tried first.
    /// </summary>
    public async Task<EquipeDetail> GestionEquipeAsync(long id)
    {
        if (DomaineSimule("equipes")) return await _sim.GestionEquipeAsync(id);
        // The filter runs only for a server ApiErreur with status 403 or 404, and only while cups
        // is simulated and the simulation knows the id as a demo team; the demo team is then
        // loaded from the simulation. Any other error, including a 403 while cups is served,
        // reaches the caller.
        try { return await _http.GestionEquipeAsync(id); }
        // Une équipe de démonstration — jamais au serveur — n'est connue
        // qu'en simulation : sa gestion y est demandée.
        catch (ApiErreur e) when ((e.Statut is 403 or 404) && DomaineSimule("cups") && _sim.EstEquipeDemo(id)) { return await _sim.GestionEquipeDemoAsync(id); }
    }

    /// <summary>
    /// A performs the same lookup as V. Because equipes-actions is a separate key from equipes,
    /// team reads and team changes can come from different back ends.
    /// </summary>
    public Task<EquipeDetail> CreerEquipeAsync(NouvelleEquipe e) => A("equipes-actions").CreerEquipeAsync(e);
    public Task<EquipeDetail> ModifierEquipeAsync(long id, ModificationEquipe m) => A("equipes-actions").ModifierEquipeAsync(id, m);
    public Task ChangerBesoinsAsync(long id, IReadOnlyList<string> besoins) => A("equipes-actions").ChangerBesoinsAsync(id, besoins);
    public Task ChangerWebhookEquipeAsync(long id, string url) => A("equipes-actions").ChangerWebhookEquipeAsync(id, url);
    public Task AnnoncerEquipeAsync(long id, string sorte, string texte) => A("equipes-actions").AnnoncerEquipeAsync(id, sorte, texte);
    public Task<string> RegenererCodeEquipeAsync(long id) => A("equipes-actions").RegenererCodeEquipeAsync(id);
    public Task<EquipeDetail> RejoindreEquipeAsync(string code) => A("equipes-actions").RejoindreEquipeAsync(code);
    /// <summary>
    /// With the account simulated, the reply from the choice is returned as is. Otherwise that
    /// reply is discarded and the profile is reloaded through MoiAsync, so it is completed and
    /// overlaid like any other profile read, at the cost of a second call.
    /// </summary>
    public async Task<Moi> ChoisirEquipeActiveAsync(long id) { var moi = await A("equipes-actions").ChoisirEquipeActiveAsync(id); return DomaineSimule("compte") ? moi : await MoiAsync(); }
    public Task QuitterEquipeAsync(long id) => A("equipes-actions").QuitterEquipeAsync(id);
    public Task DissoudreEquipeAsync(long id) => A("equipes-actions").DissoudreEquipeAsync(id);
    public Task EcrireAEquipeAsync(long id, string texte) => A("equipes-actions").EcrireAEquipeAsync(id, texte);
    public Task<EquipeDetail> ChangerRoleMembreAsync(long e, long j, string role) => A("equipes-actions").ChangerRoleMembreAsync(e, j, role);
    public Task<EquipeDetail> CederCapitanatAsync(long e, long j) => A("equipes-actions").CederCapitanatAsync(e, j);
    public Task<EquipeDetail> RetirerMembreAsync(long e, long j) => A("equipes-actions").RetirerMembreAsync(e, j);
    public Task<EquipeDetail> BannirAsync(long e, long j) => A("equipes-actions").BannirAsync(e, j);
    public Task<EquipeDetail> LeverBannissementAsync(long e, long j) => A("equipes-actions").LeverBannissementAsync(e, j);
    public Task<EquipeDetail> InviterJoueurAsync(long e, string joueur) => A("equipes-actions").InviterJoueurAsync(e, joueur);
    public Task<EquipeDetail> AnnulerInvitationAsync(long e, long j) => A("equipes-actions").AnnulerInvitationAsync(e, j);
    public Task DemanderARejoindreAsync(long e, string message) => A("equipes-actions").DemanderARejoindreAsync(e, message);
    public Task<EquipeDetail> RepondreDemandeAsync(long e, long j, bool accepter) => A("equipes-actions").RepondreDemandeAsync(e, j, accepter);
    public Task<IReadOnlyList<HistoriqueEquipe>> HistoriqueEquipeAsync(long id) => A("equipes-actions").HistoriqueEquipeAsync(id);

    /// <summary>
    /// The directory, organisation detail and own organisations follow organisations.
    /// </summary>
    public Task<Page<OrganisationAnnuaire>> OrganisationsAsync(string? recherche, string? curseur = null) => V("organisations").OrganisationsAsync(recherche, curseur);
    public Task<OrganisationDetail> OrganisationAsync(string slug) => V("organisations").OrganisationAsync(slug);
    public Task<IReadOnlyList<MonOrganisation>> MesOrganisationsAsync() => V("organisations").MesOrganisationsAsync();
    /// <summary>
    /// Example: with organisations served and organisations-actions simulated, the second branch
    /// reads the organisation from the server, passing the numeric id as the slug string. If
    /// organisations is simulated, or organisations-actions is on the server, the call goes through
    /// organisations-actions.
    /// </summary>
    public Task<OrganisationDetail> GestionOrganisationAsync(long id)
        => DomaineSimule("organisations") || DomaineEnServeur("organisations-actions")
            ? A("organisations-actions").GestionOrganisationAsync(id)
            : _http.OrganisationAsync(id.ToString());
    /// <summary>
    /// Every organisation change, including the webhook change below, follows
    /// organisations-actions.
    /// </summary>
    public Task<OrganisationDetail> CreerOrganisationAsync(string nom, string tag, string description) => A("organisations-actions").CreerOrganisationAsync(nom, tag, description);
    public Task<OrganisationDetail> ModifierOrganisationAsync(long id, ModificationOrganisation m) => A("organisations-actions").ModifierOrganisationAsync(id, m);
    public Task<OrganisationDetail> RejoindreOrganisationAsync(string code) => A("organisations-actions").RejoindreOrganisationAsync(code);
    public Task DemanderAdhesionAsync(long id) => A("organisations-actions").DemanderAdhesionAsync(id);
    public Task<OrganisationDetail> RepondreAdhesionAsync(long id, long equipeId, bool accepter) => A("organisations-actions").RepondreAdhesionAsync(id, equipeId, accepter);
    public Task<OrganisationDetail> InviterEquipeAsync(long id, string equipe) => A("organisations-actions").InviterEquipeAsync(id, equipe);
    public Task<OrganisationDetail> RetirerEquipeAsync(long id, long equipeId) => A("organisations-actions").RetirerEquipeAsync(id, equipeId);
    public Task<OrganisationDetail> InviterJoueurOrganisationAsync(long id, string joueur) => A("organisations-actions").InviterJoueurOrganisationAsync(id, joueur);
    public Task<OrganisationDetail> RetirerJoueurOrganisationAsync(long id, long joueurId) => A("organisations-actions").RetirerJoueurOrganisationAsync(id, joueurId);
    public Task QuitterOrganisationAsync(long id) => A("organisations-actions").QuitterOrganisationAsync(id);
    public Task DissoudreOrganisationAsync(long id) => A("organisations-actions").DissoudreOrganisationAsync(id);
    public Task AnnoncerOrganisationAsync(long id, string sorte, string texte) => A("organisations-actions").AnnoncerOrganisationAsync(id, sorte, texte);
    public Task RetirerAnnonceOrganisationAsync(long id, long annonceId) => A("organisations-actions").RetirerAnnonceOrganisationAsync(id, annonceId);

    public Task ChangerWebhookOrganisationAsync(long id, string url) => A("organisations-actions").ChangerWebhookOrganisationAsync(id, url);
    /// <summary>
    /// Registering an organisation for a tournament follows tournois-org, not
    /// organisations-actions.
    /// </summary>
    public Task InscrireTournoiOrgAsync(long tournoiId, bool inscrire) => A("tournois-org").InscrireTournoiOrgAsync(tournoiId, inscrire);

    /// <summary>
    /// Notifications and invitations follow missives. When missives is simulated, Completer also
    /// takes the profile's Compteurs from the simulation, so the counters and these lists come from
    /// the same back end.
    /// </summary>
    public Task<Page<Notification>> NotificationsAsync(bool nonLuesSeulement = false, string? curseur = null) => V("missives").NotificationsAsync(nonLuesSeulement, curseur);
    public Task MarquerLuesAsync(IReadOnlyList<long> ids) => V("missives").MarquerLuesAsync(ids);
    public Task SupprimerNotificationAsync(long id) => V("missives").SupprimerNotificationAsync(id);
    public Task ViderNotificationsAsync() => V("missives").ViderNotificationsAsync();

    public Task<IReadOnlyList<Invitation>> InvitationsAsync() => V("missives").InvitationsAsync();
    public Task RepondreInvitationAsync(string id, bool accepter) => V("missives").RepondreInvitationAsync(id, accepter);

    /// <summary>
    /// Season, weekly cups, own competition and every competition step follow cups. A simulated
    /// cups domain also turns on the demo team fallback in GestionEquipeAsync and the simulated
    /// status of the cup step in Completer.
    /// </summary>
    public Task<SaisonCups> SaisonAsync() => V("cups").SaisonAsync();
    public Task<IReadOnlyList<CupDeLaSemaine>> CupsAsync(string? semaine = null) => V("cups").CupsAsync(semaine);
    public Task<SemainesSaison> SemainesSaisonAsync() => V("cups").SemainesSaisonAsync();
    public Task<MaCompetition> MaCompetitionAsync() => V("cups").MaCompetitionAsync();
    public Task<MaCompetition> VoterCupAsync(string cup) => V("cups").VoterCupAsync(cup);
    public Task<MaCompetition> ChangerCupAsync(string cup) => V("cups").ChangerCupAsync(cup);
    public Task<MaCompetition> ConfirmerCupAsync() => V("cups").ConfirmerCupAsync();
    public Task<MaCompetition> LibererPlaceAsync() => V("cups").LibererPlaceAsync();
    public Task<MaCompetition> ChoisirPlagesAsync(IReadOnlyList<int> indices) => V("cups").ChoisirPlagesAsync(indices);
    public Task<MaCompetition> RepondreHeureAsync(bool oui, int? autrePlage) => V("cups").RepondreHeureAsync(oui, autrePlage);
    public Task<MaCompetition> PigerAsync(int caseChoisie) => V("cups").PigerAsync(caseChoisie);
    public Task<MaCompetition> RemplacerAsync(long titulaireId, long remplacantId) => V("cups").RemplacerAsync(titulaireId, remplacantId);
    public Task<MaCompetition> AnnulerRemplacementAsync(long titulaireId) => V("cups").AnnulerRemplacementAsync(titulaireId);
    public Task<TableauCup> TableauAsync(string cup, string? semaine = null) => V("cups").TableauAsync(cup, semaine);

    /// <summary>
    /// Standings, the season tournament and archives follow classements. Optional filters are
    /// passed through as null when not given.
    /// </summary>
    public Task<ClassementCup> ClassementAsync(string? cup = null, int? saison = null, int? trimestre = null) => V("classements").ClassementAsync(cup, saison, trimestre);
    public Task<ClassementAnnuel> ClassementAnnuelAsync(string? cup = null, int? saison = null) => V("classements").ClassementAnnuelAsync(cup, saison);
    public Task<ClassementJoueurs> ClassementJoueursAsync(string? cup = null, int? saison = null, int? trimestre = null) => V("classements").ClassementJoueursAsync(cup, saison, trimestre);
    public Task<TournoiSaisonCup> TournoiSaisonAsync(string cup) => V("classements").TournoiSaisonAsync(cup);
    public Task<IReadOnlyList<SemaineArchive>> ArchivesAsync() => V("classements").ArchivesAsync();
    public Task<DetailArchive> ArchiveAsync(string semaine) => V("classements").ArchiveAsync(semaine);

    /// <summary>
    /// The live event, own event, call answers, match reports and replacement answers follow
    /// evenement, as do the selection calls below. With evenement simulated, EvenementEnDirect in
    /// the profile also comes from the simulation.
    /// </summary>
    public Task<IReadOnlyList<CupEnDirect>> EvenementAsync() => V("evenement").EvenementAsync();
    public Task<MonEvenement> MonEvenementAsync() => V("evenement").MonEvenementAsync();
    public Task<MessageServeur> RepondreAppelAsync(bool aviserEquipe) => V("evenement").RepondreAppelAsync(aviserEquipe);
    public Task<MessageServeur> SignalerPartieAsync(string cup, int tour, int idx) => V("evenement").SignalerPartieAsync(cup, tour, idx);
    public Task RepondreDemandeRemplacementAsync(long id, bool accepter) => V("evenement").RepondreDemandeRemplacementAsync(id, accepter);

    public Task<Selection> SelectionAsync(string code) => V("evenement").SelectionAsync(code);
    public Task<Selection> RetenirChampionAsync(string code, string champion) => V("evenement").RetenirChampionAsync(code, champion);
    public Task<Selection> VerrouillerAsync(string code, string champion) => V("evenement").VerrouillerAsync(code, champion);
    public Task<Selection> ChoisirSkinAsync(string code, string cote, string champion, int skin) => V("evenement").ChoisirSkinAsync(code, cote, champion, skin);
    public Task<Selection> ExigerClassiqueAsync(string code, string cote, string champion, bool exige) => V("evenement").ExigerClassiqueAsync(code, cote, champion, exige);
    public Task<Selection> AttribuerChampionAsync(string code, string cote, string champion, long joueurId) => V("evenement").AttribuerChampionAsync(code, cote, champion, joueurId);
    public Task<Selection> PretAsync(string code, string cote) => V("evenement").PretAsync(code, cote);

    /// <summary>
    /// Every scrim call, standings included, follows lices. The default state filter is "ouvert".
    /// </summary>
    public Task<IReadOnlyList<Scrim>> ScrimsAsync(string etat = "ouvert", bool miennes = false) => V("lices").ScrimsAsync(etat, miennes);
    public Task<Scrim> ScrimAsync(long id) => V("lices").ScrimAsync(id);
    public Task<Scrim> PublierScrimAsync(NouveauScrim scrim) => V("lices").PublierScrimAsync(scrim);
    public Task<Scrim> ReserverScrimAsync(long id) => V("lices").ReserverScrimAsync(id);
    public Task<Scrim> AnnulerScrimAsync(long id) => V("lices").AnnulerScrimAsync(id);
    public Task<Scrim> ResultatScrimAsync(long id, long gagnantId) => V("lices").ResultatScrimAsync(id, gagnantId);
    public Task<Scrim> PartieScrimAsync(long id, string nom, string motDePasse) => V("lices").PartieScrimAsync(id, nom, motDePasse);
    public Task<IReadOnlyList<LigneClassementScrim>> ClassementScrimsAsync() => V("lices").ClassementScrimsAsync();

    /// <summary>
    /// Searches, teams looking for players and the pool offers below all follow taverne.
    /// </summary>
    public Task<IReadOnlyList<Recherche>> RecherchesAsync() => V("taverne").RecherchesAsync();
    public Task<Recherche> PublierRechercheAsync(NouvelleRecherche r) => V("taverne").PublierRechercheAsync(r);
    public Task<Recherche> RepondreRechercheAsync(long id, string poste) => V("taverne").RepondreRechercheAsync(id, poste);
    public Task FermerRechercheAsync(long id) => V("taverne").FermerRechercheAsync(id);

    public Task<IReadOnlyList<EquipeQuiCherche>> EquipesQuiCherchentAsync() => V("taverne").EquipesQuiCherchentAsync();

    public Task<IReadOnlyList<OffreBassin>> BassinAsync(string sorte) => V("taverne").BassinAsync(sorte);
    public Task<OffreBassin> OffrirAuBassinAsync(NouvelleOffreBassin offre) => V("taverne").OffrirAuBassinAsync(offre);
    public Task RetirerDuBassinAsync() => V("taverne").RetirerDuBassinAsync();
    public Task PrendreDuBassinAsync(long id, bool prendre) => V("taverne").PrendreDuBassinAsync(id, prendre);

    /// <summary>
    /// Help articles, feedback with attached image bytes and feedback kinds follow aide.
    /// </summary>
    public Task<IReadOnlyList<ArticleResume>> AideAsync() => V("aide").AideAsync();
    public Task<Article> ArticleAsync(string slug) => V("aide").ArticleAsync(slug);
    public Task EnvoyerRetourAsync(string texte, IReadOnlyList<(string Nom, byte[] Octets)> images, string? sorte = null, string? page = null) => V("aide").EnvoyerRetourAsync(texte, images, sorte, page);
    public Task<IReadOnlyList<SorteRetour>> SortesRetourAsync() => V("aide").SortesRetourAsync();

    /// <summary>
    /// Reference data has its own referentiel key and follows it alone.
    /// </summary>
    public Task<Referentiel> ReferentielAsync() => V("referentiel").ReferentielAsync();

    /// <summary>
    /// The security calls, from here through EnregistrerHashesAsync, always use the server client
    /// whatever the settings. The first two return raw JSON nodes.
    /// </summary>
    public Task<System.Text.Json.Nodes.JsonObject> AlertesSecuriteAsync(int heures = 24) => _http.AlertesSecuriteAsync(heures);
    public Task<System.Text.Json.Nodes.JsonNode> EvenementsSecuriteAsync(long? apres, int limite = 200) => _http.EvenementsSecuriteAsync(apres, limite);
    public Task BloquerAsync(string sorte, string valeur, string duree, string raison) => _http.BloquerAsync(sorte, valeur, duree, raison);
    public Task DebloquerAsync(long id) => _http.DebloquerAsync(id);
    public Task MarquerCorrectAsync(string sorte, string valeur, string note) => _http.MarquerCorrectAsync(sorte, valeur, note);
    public Task DeconnecterPartoutAsync(long userId) => _http.DeconnecterPartoutAsync(userId);
    public Task<IReadOnlyList<string>> HashesOfficielsAsync() => _http.HashesOfficielsAsync();
    public Task<IReadOnlyList<string>> EnregistrerHashesAsync(IReadOnlyList<string> hashes) => _http.EnregistrerHashesAsync(hashes);

    /// <summary>
    /// Personal and team availability follow disponibilites.
    /// </summary>
    public Task<Disponibilites> MesDisponibilitesAsync() => V("disponibilites").MesDisponibilitesAsync();
    public Task<Disponibilites> ModifierMesDisponibilitesAsync(Disponibilites d) => V("disponibilites").ModifierMesDisponibilitesAsync(d);
    public Task<Disponibilites> MesDisponibilitesEquipeAsync(long equipeId) => V("disponibilites").MesDisponibilitesEquipeAsync(equipeId);
    public Task<Disponibilites> ModifierMesDisponibilitesEquipeAsync(long equipeId, Disponibilites d) => V("disponibilites").ModifierMesDisponibilitesEquipeAsync(equipeId, d);
    public Task<IReadOnlyList<DisponibilitesMembre>> DisponibilitesEquipeAsync(long equipeId) => V("disponibilites").DisponibilitesEquipeAsync(equipeId);

    /// <summary>
    /// Calendars follow calendriers, the search summary follows recherches-resume and help sessions
    /// follow assistance: three separate keys.
    /// </summary>
    public Task<IReadOnlyList<JourCalendrier>> CalendrierAsync(string sorte, DateOnly du, DateOnly au, string? format = null) => V("calendriers").CalendrierAsync(sorte, du, au, format);
    public Task<DetailJour> JourCalendrierAsync(string sorte, DateOnly date, string? poste = null, string? cup = null, string? recherche = null, bool? pret = null, string? format = null) => V("calendriers").JourCalendrierAsync(sorte, date, poste, cup, recherche, pret, format);
    public Task<ResumeRecherches> ResumeRecherchesAsync(string? poste = null, string? cup = null, string? disponibilite = null) => V("recherches-resume").ResumeRecherchesAsync(poste, cup, disponibilite);
    public Task<SessionAide> OuvrirSessionAideAsync() => V("assistance").OuvrirSessionAideAsync();
    public Task FermerSessionAideAsync(string code) => V("assistance").FermerSessionAideAsync(code);
    /// <summary>
    /// The cancellation token is handed to the chosen back end unchanged.
    /// </summary>
    public Task<ICanalAide> RejoindreSessionAideAsync(string code, bool administrateur, CancellationToken ct = default) => V("assistance").RejoindreSessionAideAsync(code, administrateur, ct);
    /// <summary>
    /// Friends, the invitation link, the player list below, friend locations, privacy, invitability
    /// and the friend lists further down all follow amis.
    /// </summary>
    public Task<IReadOnlyList<AmiBriberix>> AmisBriberixAsync() => V("amis").AmisBriberixAsync();
    public Task<IReadOnlyList<AmiBriberix>> AjouterAmisBriberixAsync(IReadOnlyList<NouvelAmi> amis) => V("amis").AjouterAmisBriberixAsync(amis);
    public Task RetirerAmiBriberixAsync(string riotId) => V("amis").RetirerAmiBriberixAsync(riotId);

    public Task<string> LienInvitationAsync() => V("amis").LienInvitationAsync();

    public Task<string> MarquerAmiInviteAsync(string riotId) => V("amis").MarquerAmiInviteAsync(riotId);

    /// <summary>
    /// Even this generic call, which takes a method, a route and an optional body, is routed by the
    /// genea domain. It can therefore be simulated or a placeholder like the typed calls.
    /// </summary>
    public Task<System.Text.Json.JsonElement> GeneaAsync(System.Net.Http.HttpMethod methode, string route, object? corps = null) => V("genea").GeneaAsync(methode, route, corps);

    public Task<ListeQc> JoueursQcAsync(string? recherche = null, string? lieu = null, int limite = 50, int decalage = 0) => V("amis").JoueursQcAsync(recherche, lieu, limite, decalage);
    public Task ChangerLieuAmiAsync(string riotId, string? lieu) => V("amis").ChangerLieuAmiAsync(riotId, lieu);
    public Task<Confidentialite> ConfidentialiteAsync() => V("amis").ConfidentialiteAsync();
    public Task<Confidentialite> ChangerConfidentialiteAsync(bool nePasMInviter) => V("amis").ChangerConfidentialiteAsync(nePasMInviter);
    public Task<Invitabilite> InvitableAsync(string nom) => V("amis").InvitableAsync(nom);
    /// <summary>
    /// Seen computers and computer sharing follow appareils; broadcasts follow diffusions.
    /// </summary>
    public Task<IReadOnlyList<OrdinateurVu>> OrdinateursAsync() => V("appareils").OrdinateursAsync();
    public Task<PartageOrdinateur> PartageOrdinateurAsync() => V("appareils").PartageOrdinateurAsync();
    public Task<PartageOrdinateur> RepondrePartageOrdinateurAsync(ReponsePartage r) => V("appareils").RepondrePartageOrdinateurAsync(r);
    public Task<IReadOnlyList<Diffusion>> DiffusionsAsync() => V("diffusions").DiffusionsAsync();

    /// <summary>
    /// Channels follow chaines and tickets follow billets.
    /// </summary>
    public Task<MesChaines> MesChainesAsync() => V("chaines").MesChainesAsync();
    public Task<MesChaines> ModifierMesChainesAsync(ModificationChaines c) => V("chaines").ModifierMesChainesAsync(c);

    public Task<MesBillets> MesBilletsAsync() => V("billets").MesBilletsAsync();
    public Task<Devis> DevisBilletsAsync(DemandeDevis d) => V("billets").DevisBilletsAsync(d);
    public Task<ResultatAchat> AcheterBilletsAsync(DemandeDevis d) => V("billets").AcheterBilletsAsync(d);
    public Task<ResultatAchat> ReserverBilletsAsync(string cup, int nombre, bool avecJetons) => V("billets").ReserverBilletsAsync(cup, nombre, avecJetons);

    /// <summary>
    /// The site bridge follows connexion, so it uses the back end that holds the session.
    /// </summary>
    public Task<PontSite> PontAsync(string vers) => V("connexion").PontAsync(vers);
    /// <summary>
    /// Tournament templates follow tournois-org.
    /// </summary>
    public Task<GabaritsTournoi> GabaritsTournoiAsync(long? organisationId = null) => V("tournois-org").GabaritsTournoiAsync(organisationId);

    /// <summary>
    /// Match history, match detail and statistics follow profils. History defaults to "toutes" and
    /// page 1.
    /// </summary>
    public Task<PartiesJoueur> PartiesJoueurAsync(string nom, string file = "toutes", int page = 1, string? champion = null, int? parPage = null) => V("profils").PartiesJoueurAsync(nom, file, page, champion, parPage);
    public Task<DetailPartie> PartieJoueurAsync(string nom, string matchId) => V("profils").PartieJoueurAsync(nom, matchId);
    public Task<StatistiquesJoueur> StatistiquesJoueurAsync(string nom) => V("profils").StatistiquesJoueurAsync(nom);

    /// <summary>
    /// From here through ActionEvenementAsync, install reports, presence, app statistics, the
    /// statistics reset, own matches and the event panel always go to the server client, even when
    /// evenement is simulated.
    /// </summary>
    public Task SignalerInstallationAsync(string installation, string version, string os)
        => _http.SignalerInstallationAsync(installation, version, os);

    public Task PingAppAsync(string installation, bool actif = false)
        => _http.PingAppAsync(installation, actif);

    public Task<PresenceApp> PresenceAsync()
        => _http.PresenceAsync();

    public Task<StatistiquesApp> StatistiquesAppAsync()
        => _http.StatistiquesAppAsync();

    public Task<RemiseAZero> RemettreStatistiquesAZeroAsync(string motDePasse, bool deconnecterTout)
        => _http.RemettreStatistiquesAZeroAsync(motDePasse, deconnecterTout);

    public Task<MesMatchs> MesMatchsAsync()
        => _http.MesMatchsAsync();

    public Task<PanneauEvenement> PanneauEvenementAsync(string cup)
        => _http.PanneauEvenementAsync(cup);

    public Task<ReponseActionEvenement> ActionEvenementAsync(string cup, string action, IReadOnlyDictionary<string, object?> champs)
        => _http.ActionEvenementAsync(cup, action, champs);

    /// <summary>
    /// Free tournament settings always use the server client.
    /// </summary>
    public Task<TournoisGratuits> TournoisGratuitsAsync() => _http.TournoisGratuitsAsync();
    public Task<TournoisGratuits> ChangerTournoisGratuitsAsync(ChangementTournoisGratuits c) => _http.ChangerTournoisGratuitsAsync(c);

    /// <summary>
    /// Organisation tournaments follow tournois-org, apart from the fee payment below and the
    /// partner, analysis and boost calls, which go to the server client.
    /// </summary>
    public Task<IReadOnlyList<TournoiOrg>> TournoisOrganisationAsync(long organisationId) => V("tournois-org").TournoisOrganisationAsync(organisationId);
    public Task<TournoiOrg> TournoiOrgAsync(long id) => V("tournois-org").TournoiOrgAsync(id);
    public Task<ResultatAchat> CreerTournoiOrgAsync(long organisationId, NouveauTournoiOrg t) => V("tournois-org").CreerTournoiOrgAsync(organisationId, t);
    /// <summary>
    /// With tournois-org simulated, a tournament created through CreerTournoiOrgAsync comes from
    /// the simulation, while paying its fee still reaches the server.
    /// </summary>
    public Task<ResultatAchat> PayerRedevanceTournoiAsync(long tournoiId) => _http.PayerRedevanceTournoiAsync(tournoiId);
    public Task<IReadOnlyList<ModelePointage>> ModelesPointageAsync() => V("tournois-org").ModelesPointageAsync();

    public Task<SaisonOrg> ChangerSaisonOrganisationAsync(long id, string? modele, ReglesPointage? reglesPerso, string? debut) => V("tournois-org").ChangerSaisonOrganisationAsync(id, modele, reglesPerso, debut);
    public Task<ClassementOrg> ClassementOrganisationAsync(long id) => V("tournois-org").ClassementOrganisationAsync(id);
    /// <summary>
    /// Partners, match analysis and boost hints use the server client directly.
    /// </summary>
    public Task<Partenaires> PartenairesAsync(string nom) => _http.PartenairesAsync(nom);
    public Task<System.Text.Json.Nodes.JsonObject> AnalyseMatchAsync(string cup, int tour, int idx, int partie = 1) => _http.AnalyseMatchAsync(cup, tour, idx, partie);
    public Task<IndicesBoost> IndicesBoostAsync(string nom) => _http.IndicesBoostAsync(nom);
    public Task<string> PrendreCodeTournoiOrgAsync(long id, int tour, int idx) => V("tournois-org").PrendreCodeTournoiOrgAsync(id, tour, idx);

    public Task ActionTournoiOrgAsync(long id, string action, object? corps = null) => V("tournois-org").ActionTournoiOrgAsync(id, action, corps);

    /// <summary>
    /// Tokens and plans follow bourse, as do invoices and invoice PDFs further down; the payment
    /// mode just below does not.
    /// </summary>
    public Task<MesJetons> MesJetonsAsync() => V("bourse").MesJetonsAsync();
    public Task<ResultatAchat> AcheterJetonsAsync(string paquet) => V("bourse").AcheterJetonsAsync(paquet);

    public Task<MonForfait> MonForfaitAsync(string? cup = null) => V("bourse").MonForfaitAsync(cup);
    public Task<ResultatAchat> AcheterForfaitAsync(string cup) => V("bourse").AcheterForfaitAsync(cup);
    public Task<ForfaitCadeau> ForfaitCadeauAsync(string joueur, string? cup = null) => V("bourse").ForfaitCadeauAsync(joueur, cup);
    public Task<ResultatAchat> OffrirForfaitAsync(string joueur, string signature, string cup) => V("bourse").OffrirForfaitAsync(joueur, signature, cup);

    /// <summary>
    /// Payment mode is read and changed on the server client only.
    /// </summary>
    public Task<ModePaiement> ModePaiementAsync() => _http.ModePaiementAsync();
    public Task<ModePaiement> ChangerModePaiementAsync(string mode) => _http.ChangerModePaiementAsync(mode);

    /// <summary>
    /// From tags through certification, these calls go straight to the server client and ignore
    /// every domain setting, placeholders included.
    /// </summary>
    public Task ChangerEtiquettesAsync(long joueurId, bool? riot = null, bool? ancienRiot = null, bool? alphaLady = null, string? cohorte = null, bool? alphaBoy = null)
        => _http.ChangerEtiquettesAsync(joueurId, riot, ancienRiot, alphaLady, cohorte, alphaBoy);

    public Task<string> GroupeInscriptionsAsync() => _http.GroupeInscriptionsAsync();
    public Task<int?> DonnerJetonsAsync(string joueur, int jetons, string? note) => _http.DonnerJetonsAsync(joueur, jetons, note);

    public Task<VersionsOuvertes> VersionsOuvertesAsync() => _http.VersionsOuvertesAsync();
    public Task<string?> RegleVersionMinimaleAsync(string? version) => _http.RegleVersionMinimaleAsync(version);
    public Task<IReadOnlyList<MembreEtapes>> MembresEtapesAsync() => _http.MembresEtapesAsync();
    public Task RelancerMembreAsync(long id, string etape) => _http.RelancerMembreAsync(id, etape);
    public Task<ClientRiot> ClientRiotAsync(string riotId) => _http.ClientRiotAsync(riotId);
    public Task<MaCertification> MaCertificationAsync() => _http.MaCertificationAsync();

    /// <summary>
    /// Every call from here through DissoudreEquipeIronmanAsync uses the server client; none of
    /// them is routed by domain.
    /// </summary>
    public Task<IReadOnlyList<IronmanResume>> IronmansAsync(string etat) => _http.IronmansAsync(etat);
    public Task<IronmanDetail> IronmanAsync(long id) => _http.IronmanAsync(id);
    public Task<IReadOnlyList<LigneLadderIronman>> LadderIronmanAsync(string format, string? carte = null, string? type = null, string? categorie = null)
        => _http.LadderIronmanAsync(format, carte, type, categorie);
    public Task<SaisonIronman> SaisonIronmanAsync(string format, string carte, string type, string categorie, int? annee = null, int? top = null)
        => _http.SaisonIronmanAsync(format, carte, type, categorie, annee, top);

    public Task<RegionsIronman> RegionsListeIronmanAsync() => _http.RegionsListeIronmanAsync();
    public Task<IReadOnlyList<LigneRegionIronman>> ClassementRegionsIronmanAsync(string mode, int? annee = null) => _http.ClassementRegionsIronmanAsync(mode, annee);
    public Task<IronmanCree> CreerIronmanAsync(NouvelIronman n) => _http.CreerIronmanAsync(n);
    public Task<ResultatAchat> OffrirBilletsAAmisAsync(long id, IReadOnlyList<string> pour, bool anonyme, string? nom, string? message) => _http.OffrirBilletsAAmisAsync(id, pour, anonyme, nom, message);
    public Task<AmisAOffrir> AmisAOffrirAsync() => _http.AmisAOffrirAsync();

    public Task<MesBilletsDonnes> MesBilletsDonnesAsync() => _http.MesBilletsDonnesAsync();

    public Task<string> UtiliserBilletDonneAsync(long billet, long ironman, string? coequipier) => _http.UtiliserBilletDonneAsync(billet, ironman, coequipier);

    public Task AnnulerBilletDonneAsync(long billet) => _http.AnnulerBilletDonneAsync(billet);

    public Task<ResultatAchat> PayerMaPlaceCoequipierAsync(long billet) => _http.PayerMaPlaceCoequipierAsync(billet);

    public Task RefuserCoequipierAsync(long billet) => _http.RefuserCoequipierAsync(billet);

    public Task DonnerBilletsAsync(NouveauBilletDonne b) => _http.DonnerBilletsAsync(b);

    public Task<BilletsEnvoyes> BilletsEnvoyesAsync() => _http.BilletsEnvoyesAsync();

    public Task RetirerBilletDonneAsync(long billet) => _http.RetirerBilletDonneAsync(billet);

    public Task<ListeSeries> SeriesIronmanAsync() => _http.SeriesIronmanAsync();
    public Task<SerieIronman> SerieIronmanAsync(long id) => _http.SerieIronmanAsync(id);
    public Task<ResultatAchat> PayerMonBilletIronmanAsync(long id, long entree) => _http.PayerMonBilletIronmanAsync(id, entree);

    /// <summary>
    /// All optional arguments are forwarded unchanged, nulls included.
    /// </summary>
    public Task<ResultatAchat> InscrireIronmanAsync(long id, IReadOnlyList<string>? coequipiers = null, string? nomEquipe = null, string? etat = null, long? equipe = null, IReadOnlyList<long>? joueurs = null, string? paiement = null)
        => _http.InscrireIronmanAsync(id, coequipiers, nomEquipe, etat, equipe, joueurs, paiement);

    public Task<string> CodeMatchIronmanAsync(long id, int tour, int idx, int? categorie = null) => _http.CodeMatchIronmanAsync(id, tour, idx, categorie);
    public Task RemplacerIronmanAsync(long id, long sortant, string entrant) => _http.RemplacerIronmanAsync(id, sortant, entrant);
    public Task SkinRecuIronmanAsync(long id) => _http.SkinRecuIronmanAsync(id);

    public Task<PageSoutenir> SoutenirAsync() => _http.SoutenirAsync();

    public Task<CatalogueIronman> CatalogueIronmanAsync(string? carte) => _http.CatalogueIronmanAsync(carte);
    public Task EnvoyerLimitesIronmanAsync(long id, FichierImage fichier) => _http.EnvoyerLimitesIronmanAsync(id, fichier);
    public Task<IReadOnlyList<SkinChampion>> SkinsChampionAsync(string champion) => _http.SkinsChampionAsync(champion);
    public Task ChoisirSkinIronmanAsync(long id, string champion, int skin, string? nom, int rp) => _http.ChoisirSkinIronmanAsync(id, champion, skin, nom, rp);
    public Task DonnerAdresseInteracAsync(long id, string adresse) => _http.DonnerAdresseInteracAsync(id, adresse);

    /// <summary>
    /// Amounts are whole cents, forwarded unchanged.
    /// </summary>
    public Task<ResultatAchat> CadeauIronmanAsync(long id, int montantCents, string nom, bool anonyme) => _http.CadeauIronmanAsync(id, montantCents, nom, anonyme);
    public Task<IReadOnlyList<GainIronmanAdmin>> GainsIronmanAsync() => _http.GainsIronmanAsync();
    public Task<IReadOnlyList<SkinIronmanAdmin>> SkinsIronmanAdminAsync() => _http.SkinsIronmanAdminAsync();

    public Task VerserGainIronmanAsync(long id) => _http.VerserGainIronmanAsync(id);

    public Task<TitresDiscord> TitresDiscordAsync(long organisationId) => _http.TitresDiscordAsync(organisationId);

    public Task<TitresDiscord> ReglerTitresDiscordAsync(long organisationId, string serveur, IReadOnlyList<string> roles) => _http.ReglerTitresDiscordAsync(organisationId, serveur, roles);

    public Task SynchroniserTitresDiscordAsync(long organisationId) => _http.SynchroniserTitresDiscordAsync(organisationId);

    public Task<ResultatAchat> DonOrganismeAsync(long id, int montantCents) => _http.DonOrganismeAsync(id, montantCents);
    public Task PostulerAsync(CandidatureEmploi c) => _http.PostulerAsync(c);
    public Task<ResultatAchat> DonnerBoursesAsync(NouveauDon don) => _http.DonnerBoursesAsync(don);
    public Task<RegistreDons> RegistreDonsAsync(int page = 1) => _http.RegistreDonsAsync(page);
    public Task EnvoyerBanniereIronmanAsync(long id, FichierImage fichier) => _http.EnvoyerBanniereIronmanAsync(id, fichier);

    public Task RetirerIronmanAsync(long id) => _http.RetirerIronmanAsync(id);
    public Task<bool> AnnulerPaiementIronmanAsync(long id, long entree) => _http.AnnulerPaiementIronmanAsync(id, entree);
    public Task SupprimerIronmanAsync(long id) => _http.SupprimerIronmanAsync(id);
    public Task<ResultatAchat> OffrirBilletsIronmanAsync(long id, int quantite, bool anonyme, string? nom, string? message) => _http.OffrirBilletsIronmanAsync(id, quantite, anonyme, nom, message);
    public Task<string> DemanderBilletOffertAsync(long id) => _http.DemanderBilletOffertAsync(id);
    public Task RetirerDemandeBilletOffertAsync(long id) => _http.RetirerDemandeBilletOffertAsync(id);
    public Task GererIronmanAsync(long id, string action) => _http.GererIronmanAsync(id, action);
    public Task<IronmanJoueur> IronmanJoueurAsync(string nom) => _http.IronmanJoueurAsync(nom);
    /// <summary>
    /// The batch is a raw JSON object, forwarded unchanged.
    /// </summary>
    public Task<EnvoiPartiesClient> EnvoyerPartiesClientAsync(System.Text.Json.Nodes.JsonObject lot) => _http.EnvoyerPartiesClientAsync(lot);
    public Task<string> ChangerGroupeInscriptionsAsync(string groupe) => _http.ChangerGroupeInscriptionsAsync(groupe);
    public Task<AccesApp> AccesAppAsync() => _http.AccesAppAsync();
    public Task<string?> DebutSaisonAsync() => _http.DebutSaisonAsync();
    public Task<string?> ChangerDebutSaisonAsync(string? date) => _http.ChangerDebutSaisonAsync(date);
    public Task<AccesApp> ChangerAccesAppAsync(bool? restreint = null, string? ajouter = null, long? retirer = null) => _http.ChangerAccesAppAsync(restreint, ajouter, retirer);
    public Task<MesEquipesIronman> MesEquipesIronmanAsync() => _http.MesEquipesIronmanAsync();
    public Task<MesEquipesIronman> CreerEquipeIronmanAsync(NouvelleEquipeIronman e) => _http.CreerEquipeIronmanAsync(e);

    public Task<EquipeIronmanDepuisSite> EquipeIronmanDepuisMonEquipeAsync(string format) => _http.EquipeIronmanDepuisMonEquipeAsync(format);

    public Task<MesEquipesIronman> RejoindreEquipeIronmanAsync(string code) => _http.RejoindreEquipeIronmanAsync(code);
    public Task<MesEquipesIronman> QuitterEquipeIronmanAsync(long id) => _http.QuitterEquipeIronmanAsync(id);
    public Task<MesEquipesIronman> RetirerJoueurEquipeIronmanAsync(long id, long joueur) => _http.RetirerJoueurEquipeIronmanAsync(id, joueur);
    public Task<MesEquipesIronman> DissoudreEquipeIronmanAsync(long id) => _http.DissoudreEquipeIronmanAsync(id);

    /// <summary>
    /// Ongoing and live matches and match reports, admin side included, use the server client.
    /// </summary>
    public Task<MesMatchsEnCours> MesMatchsEnCoursAsync() => _http.MesMatchsEnCoursAsync();
    public Task<IReadOnlyList<MatchEnDirect>> MatchsEnDirectAsync(string? sorte = null) => _http.MatchsEnDirectAsync(sorte);
    public Task SignalerAsync(NouveauSignalement s) => _http.SignalerAsync(s);
    public Task<IReadOnlyList<SignalementMatch>> MesSignalementsAsync() => _http.MesSignalementsAsync();

    public Task<IReadOnlyList<SignalementMatch>> SignalementsAdminAsync() => _http.SignalementsAdminAsync();
    public Task DeciderSignalementAsync(long id, string statut, string decision) => _http.DeciderSignalementAsync(id, statut, decision);
    public Task<IReadOnlyList<JoueurResume>> RechercheJoueursAdminAsync(string q) => _http.RechercheJoueursAdminAsync(q);
    public Task<IReadOnlyList<OrganisationTrouvee>> RechercheOrganisationsAdminAsync(string q) => _http.RechercheOrganisationsAdminAsync(q);
    public Task<IReadOnlyList<OrganisationListe>> OrganisationsListeAdminAsync() => _http.OrganisationsListeAdminAsync();

    /// <summary>
    /// Invoices follow bourse. The PDF comes back as a byte array from whichever back end is
    /// chosen.
    /// </summary>
    public Task<MesFactures> FacturesAsync() => V("bourse").FacturesAsync();
    public Task<byte[]> PdfFactureAsync(long id, string code, string motDePasse) => V("bourse").PdfFactureAsync(id, code, motDePasse);

    /// <summary>
    /// Family follows famille, and images follow images.
    /// </summary>
    public Task<EtatFamille> FamilleAsync() => V("famille").FamilleAsync();
    public Task<EtatFamille> DemanderPlaceFamilleAsync(string raison) => V("famille").DemanderPlaceFamilleAsync(raison);

    public Task<LimitesImages> LimitesImagesAsync() => V("images").LimitesImagesAsync();
    public Task<IReadOnlyDictionary<string, string>> MesImagesAsync() => V("images").MesImagesAsync();
    public Task<IReadOnlyDictionary<string, string>> EnvoyerImagesAsync(string cible, string? slug, IReadOnlyList<FichierImage> fichiers, IReadOnlyList<string> retirer) => V("images").EnvoyerImagesAsync(cible, slug, fichiers, retirer);

    /// <summary>
    /// Replays, match videos, recording and uploads follow videos. Starting an upload and finishing
    /// it are separate calls on the same domain, so both reach the same back end.
    /// </summary>
    public Task<Page<Rediffusion>> RediffusionsAsync(string? cup, string semaine, string? curseur = null) => V("videos").RediffusionsAsync(cup, semaine, curseur);
    public Task<VideosMatch> VideosMatchAsync(string cup, int tour, int idx) => V("videos").VideosMatchAsync(cup, tour, idx);
    public Task<VideosMatch> EnregistrerMatchAsync(string cup, int tour, int idx, string place) => V("videos").EnregistrerMatchAsync(cup, tour, idx, place);
    public Task<VideosMatch> AnnulerEnregistrementAsync(string cup, int tour, int idx) => V("videos").AnnulerEnregistrementAsync(cup, tour, idx);
    public Task<VideosMatch> LierVideoAsync(string cup, int tour, int idx, NouvelleVideo video) => V("videos").LierVideoAsync(cup, tour, idx, video);
    public Task<EnvoiVideo> CommencerEnvoiVideoAsync(string cup, int tour, int idx, DebutEnvoiVideo envoi) => V("videos").CommencerEnvoiVideoAsync(cup, tour, idx, envoi);
    public Task<VideoEnvoyee> TerminerEnvoiVideoAsync(string id, string video) => V("videos").TerminerEnvoiVideoAsync(id, video);
    public Task<MesVideos> MesVideosAsync() => V("videos").MesVideosAsync();

    /// <summary>
    /// Newsletters follow infolettre.
    /// </summary>
    public Task<IReadOnlyList<InfolettreResume>> InfolettresAsync() => V("infolettre").InfolettresAsync();
    public Task<Infolettre> InfolettreAsync(string slug) => V("infolettre").InfolettreAsync(slug);

    /// <summary>
    /// Linked accounts follow comptes-lies.
    /// </summary>
    public Task<ComptesLies> ComptesLiesAsync() => V("comptes-lies").ComptesLiesAsync();
    public Task<ComptesLies> LierCompteAsync(string jetonAutre, string sorte, string? note) => V("comptes-lies").LierCompteAsync(jetonAutre, sorte, note);
    public Task<ComptesLies> DelierCompteAsync(long userId) => V("comptes-lies").DelierCompteAsync(userId);
    public Task CreerCompteSecondaireAsync(string nomUtilisateur, string? courriel) => V("comptes-lies").CreerCompteSecondaireAsync(nomUtilisateur, courriel);
    /// <summary>
    /// The sign-in reply for the secondary account is returned as received, without the defaults
    /// and overlay that Completer adds to the connexion calls.
    /// </summary>
    public Task<ReponseConnexion> ConfirmerCompteSecondaireAsync(string code, string motDePasse) => V("comptes-lies").ConfirmerCompteSecondaireAsync(code, motDePasse);

    /// <summary>
    /// Data export and account deletion follow donnees; the export is returned as bytes.
    /// </summary>
    public Task<byte[]> MesDonneesAsync() => V("donnees").MesDonneesAsync();
    public Task SupprimerMonCompteAsync(string motDePasse) => V("donnees").SupprimerMonCompteAsync(motDePasse);

    /// <summary>
    /// Friend list management follows amis, like the other friend calls.
    /// </summary>
    public Task<MesListes> ListesAmisAsync() => V("amis").ListesAmisAsync();
    public Task CreerListeAmisAsync(string nom, string? couleur) => V("amis").CreerListeAmisAsync(nom, couleur);
    public Task ModifierListeAmisAsync(long id, string? nom = null, string? couleur = null, int? position = null) => V("amis").ModifierListeAmisAsync(id, nom, couleur, position);
    public Task SupprimerListeAmisAsync(long id) => V("amis").SupprimerListeAmisAsync(id);
    public Task AjouterAListeAmisAsync(long id, string riotId) => V("amis").AjouterAListeAmisAsync(id, riotId);
    public Task RetirerDeListeAmisAsync(long id, string riotId) => V("amis").RetirerDeListeAmisAsync(id, riotId);

    /// <summary>
    /// Captainless teams, account previews and tournament settings use the server client, even
    /// though most other tournament calls are routed by tournois-org.
    /// </summary>
    public Task<EquipeSansCapitaine> CreerEquipeSansCapitaineAsync(NouvelleEquipeSansCapitaine equipe) => _http.CreerEquipeSansCapitaineAsync(equipe);
    public Task<IReadOnlyList<EquipeSansCapitaine>> MesEquipesSansCapitaineAsync() => _http.MesEquipesSansCapitaineAsync();
    public Task SupprimerEquipeSansCapitaineAsync(long id) => _http.SupprimerEquipeSansCapitaineAsync(id);
    public Task<IReadOnlyList<ApercuCompte>> ApercusComptesAsync(IReadOnlyList<string> jetons) => _http.ApercusComptesAsync(jetons);
    public Task ChangerReglagesTournoiOrgAsync(long id, ReglagesTournoiOrg reglages) => _http.ChangerReglagesTournoiOrgAsync(id, reglages);

    /// <summary>
    /// The card catalogue, decks and results use the server client.
    /// </summary>
    public Task<System.Text.Json.Nodes.JsonObject> CatalogueCartesAsync() => _http.CatalogueCartesAsync();
    public Task<DeckCartes> DeckCartesAsync(string nom) => _http.DeckCartesAsync(nom);
    public Task<BilanCartes> NoterPartieCartesAsync(string adversaire, bool gagne, int tours) => _http.NoterPartieCartesAsync(adversaire, gagne, tours);
    public Task<BilanCartes> BilanCartesAsync(string nom) => _http.BilanCartesAsync(nom);

    /// <summary>
    /// Shop browsing, quotes, purchases in money or in tokens, and orders use the server client;
    /// they do not follow bourse.
    /// </summary>
    public Task<Boutique> BoutiqueAsync() => _http.BoutiqueAsync();
    public Task<ArticleBoutique> ArticleBoutiqueAsync(long id) => _http.ArticleBoutiqueAsync(id);
    public Task<DevisBoutique> DevisBoutiqueAsync(long id, CommandeBoutique commande) => _http.DevisBoutiqueAsync(id, commande);
    public Task<ResultatAchat> AcheterArticleAsync(long id, CommandeBoutique commande) => _http.AcheterArticleAsync(id, commande);
    public Task<AchatJetonsBoutique> AcheterArticleEnJetonsAsync(long id, CommandeBoutique commande) => _http.AcheterArticleEnJetonsAsync(id, commande);
    public Task<IReadOnlyList<MaCommande>> MesCommandesAsync() => _http.MesCommandesAsync();
    public Task<string> ConfirmerAdresseCommandeAsync(long id, string adresse) => _http.ConfirmerAdresseCommandeAsync(id, adresse);

    /// <summary>
    /// Organisation payments use the server client, as do the payment setting calls further down,
    /// except the tournament registration.
    /// </summary>
    public Task<PaiementsOrg> PaiementsOrgAsync(long organisationId) => _http.PaiementsOrgAsync(organisationId);

    /// <summary>
    /// Community calls use the server client.
    /// </summary>
    public Task<EtatCommunaute> CommunauteAsync() => _http.CommunauteAsync();
    public Task<EtatCommunaute> ChoisirCommunauteAsync(string communaute, bool consentement) => _http.ChoisirCommunauteAsync(communaute, consentement);
    public Task<EtatCommunaute> ConfirmerCommunauteAsync(bool consentement) => _http.ConfirmerCommunauteAsync(consentement);
    public Task<EtatCommunaute> AnnulerCommunauteAsync() => _http.AnnulerCommunauteAsync();
    public Task<EtatCommunaute> ReglerCommunauteAsync(string cle, bool? badgeVisible, bool? discret) => _http.ReglerCommunauteAsync(cle, badgeVisible, discret);
    public Task<EtatCommunaute> QuitterCommunauteAsync(string cle) => _http.QuitterCommunauteAsync(cle);

    /// <summary>
    /// Social account and domain calls use the server client.
    /// </summary>
    public Task<EtatSocial> SocialAsync() => _http.SocialAsync();
    public Task<EtatSocial> CreerSocialAsync(string motDePasse) => _http.CreerSocialAsync(motDePasse);
    public Task DelierSocialAsync() => _http.DelierSocialAsync();
    public Task<EtatDomainesDiscord> DomainesDiscordAsync() => _http.DomainesDiscordAsync();
    public Task<EtatDomainesDiscord> EnregistrerCodeDiscordAsync(string etiquette, string code) => _http.EnregistrerCodeDiscordAsync(etiquette, code);
    public Task<EtatDomainesDiscord> DelierDomaineDiscordAsync(string etiquette) => _http.DelierDomaineDiscordAsync(etiquette);
    public Task<EtatDomainesDiscord> ChoisirDomaineAsync(string nom) => _http.ChoisirDomaineAsync(nom);
    public Task<EtatDomainesDiscord> LibererDomaineAsync() => _http.LibererDomaineAsync();
    public Task<PaiementsOrg> ChangerFichePaiementOrgAsync(long organisationId, FichePaiementOrg fiche) => _http.ChangerFichePaiementOrgAsync(organisationId, fiche);
    public Task<PaiementsOrg> ChangerModePaiementOrgAsync(long organisationId, string mode) => _http.ChangerModePaiementOrgAsync(organisationId, mode);
    public Task<string> ConnecterStripeOrgAsync(long organisationId, string mode) => _http.ConnecterStripeOrgAsync(organisationId, mode);
    public Task<PaiementsOrg> VerifierStripeOrgAsync(long organisationId, string mode) => _http.VerifierStripeOrgAsync(organisationId, mode);
    public Task<PaiementsOrg> OublierStripeOrgAsync(long organisationId, string mode) => _http.OublierStripeOrgAsync(organisationId, mode);
    public Task<IReadOnlyList<PaiementRecuOrg>> HistoriquePaiementsOrgAsync(long organisationId) => _http.HistoriquePaiementsOrgAsync(organisationId);
    /// <summary>
    /// Among the server-only organisation payment calls, tournament registration alone follows
    /// tournois-org.
    /// </summary>
    public Task<ResultatAchat> InscriptionTournoiOrgAsync(long tournoiId, bool accepteConditions) => V("tournois-org").InscriptionTournoiOrgAsync(tournoiId, accepteConditions);
    public Task ChangerReglementsOrgAsync(long organisationId, string? conditions, string? reglement) => _http.ChangerReglementsOrgAsync(organisationId, conditions, reglement);
    /// <summary>
    /// Messaging always uses the server client, whatever the settings.
    /// </summary>
    public Task<MaMessagerie> MaMessagerieAsync() => _http.MaMessagerieAsync();
    /// <summary>
    /// The public key, encrypted private key, salt, IV and round count are supplied by the caller
    /// and forwarded unchanged.
    /// </summary>
    public Task<string> NouvelleCleMessagerieAsync(string clePublique, string clePriveeChiffree, string sel, string iv, int tours) => _http.NouvelleCleMessagerieAsync(clePublique, clePriveeChiffree, sel, iv, tours);
    public Task ChangerPhraseMessagerieAsync(string cle, string clePriveeChiffree, string sel, string iv, int tours) => _http.ChangerPhraseMessagerieAsync(cle, clePriveeChiffree, sel, iv, tours);
    public Task<ClePublique> ClePubliqueMessagerieAsync(string cle) => _http.ClePubliqueMessagerieAsync(cle);
    public Task<ListeConversations> ConversationsAsync() => _http.ConversationsAsync();
    public Task<IReadOnlyList<MembreMessagerie>> MembresMessagerieAsync(string recherche) => _http.MembresMessagerieAsync(recherche);
    /// <summary>
    /// marquerLu defaults to true and is forwarded as given.
    /// </summary>
    public Task<FilMessages> FilMessagesAsync(long membre, long? avant = null, bool marquerLu = true) => _http.FilMessagesAsync(membre, avant, marquerLu);
    public Task<long> EnvoyerMessageAsync(long membre, string iv, string texteChiffre, string cleExpediteur, string cleDestinataire) => _http.EnvoyerMessageAsync(membre, iv, texteChiffre, cleExpediteur, cleDestinataire);
    public Task<NouveauxMessages> NouveauxMessagesAsync(long apres) => _http.NouveauxMessagesAsync(apres);
    public Task MarquerMessagesLusAsync(long membre) => _http.MarquerMessagesLusAsync(membre);
    public Task BloquerMessagesAsync(long membre, bool bloque) => _http.BloquerMessagesAsync(membre, bloque);
    public Task SupprimerConversationAsync(long membre) => _http.SupprimerConversationAsync(membre);
    public Task SupprimerMessageAsync(long id) => _http.SupprimerMessageAsync(id);
    public Task SignalerMessageAsync(long id, string? texte, string raison) => _http.SignalerMessageAsync(id, texte, raison);
    public Task ReglerMessagerieAsync(string qui) => _http.ReglerMessagerieAsync(qui);

    /// <summary>
    /// Manager, founder, helper and role administration calls use the server client.
    /// </summary>
    public Task InviterManagerAsync(long equipe, string joueur) => _http.InviterManagerAsync(equipe, joueur);
    public Task AnnulerInvitationManagerAsync(long equipe, long joueur) => _http.AnnulerInvitationManagerAsync(equipe, joueur);
    public Task RetirerManagerAsync(long equipe, long joueur) => _http.RetirerManagerAsync(equipe, joueur);
    public Task RemplacementAsync(long equipe, long sortant, long entrant) => _http.RemplacementAsync(equipe, sortant, entrant);
    public Task<IReadOnlyList<SuiviEquipe>> SuiviManagerAsync() => _http.SuiviManagerAsync();
    public Task RelancerJoueurAsync(long equipe, long joueur) => _http.RelancerJoueurAsync(equipe, joueur);
    public Task AjouterMembreAdminAsync(long equipe, string joueur, string role) => _http.AjouterMembreAdminAsync(equipe, joueur, role);
    public Task<EquipeCreeManager> CreerEquipeManagerAsync(string nom, string tag, string? description) => _http.CreerEquipeManagerAsync(nom, tag, description);
    public Task<MonFondateur> FondateurAsync() => _http.FondateurAsync();
    public Task<MonFondateur> CreerOrganisationFondateurAsync(string nom, string tag, string? description) => _http.CreerOrganisationFondateurAsync(nom, tag, description);
    public Task<string> LienDiscordFondateurAsync() => _http.LienDiscordFondateurAsync();
    public Task<AidantsAdmin> AidantsAdminAsync() => _http.AidantsAdminAsync();
    public Task DeciderAidantAsync(long joueur, bool accepte) => _http.DeciderAidantAsync(joueur, accepte);
    public Task<RolesMembre> RolesMembreAdminAsync(string membre, IReadOnlyList<string> roles) => _http.RolesMembreAdminAsync(membre, roles);
    public Task DelierDiscordFondateurAsync() => _http.DelierDiscordFondateurAsync();

    /// <summary>
    /// Tryouts, saved objectives and team notes use the server client.
    /// </summary>
    public Task<ListeTryouts> TryoutsAsync() => _http.TryoutsAsync();
    public Task<JoueursATester> JoueursATesterAsync() => _http.JoueursATesterAsync();
    public Task<DetailTryout> CreerTryoutAsync(NouveauTryout tryout) => _http.CreerTryoutAsync(tryout);
    public Task<DetailTryout> TryoutAsync(long id) => _http.TryoutAsync(id);
    public Task<DetailTryout> AvisTryoutAsync(long id, string verdict, string commentaire, IReadOnlyList<int> objectifs) => _http.AvisTryoutAsync(id, verdict, commentaire, objectifs);
    public Task<DetailTryout> RelierPartieTryoutAsync(long id, string partie) => _http.RelierPartieTryoutAsync(id, partie);
    public Task<DetailTryout> DelierPartieTryoutAsync(long id, string partie) => _http.DelierPartieTryoutAsync(id, partie);
    public Task<DetailTryout> DeciderTryoutAsync(long id, string decision) => _http.DeciderTryoutAsync(id, decision);
    public Task<IReadOnlyList<ObjectifsGardes>> GarderObjectifsAsync(long equipe, string nom, IReadOnlyList<string> lignes) => _http.GarderObjectifsAsync(equipe, nom, lignes);
    public Task SupprimerObjectifsGardesAsync(long id) => _http.SupprimerObjectifsGardesAsync(id);
    public Task<NotesEquipe> NotesEquipeAsync(long equipe, long joueur) => _http.NotesEquipeAsync(equipe, joueur);
    public Task<NotesEquipe> AjouterNoteEquipeAsync(long equipe, long joueur, string texte) => _http.AjouterNoteEquipeAsync(equipe, joueur, texte);
    public Task SupprimerNoteEquipeAsync(long id) => _http.SupprimerNoteEquipeAsync(id);

    /// <summary>
    /// Recruitment, cup state, billboard, call, chat, cup list, home announcements and the
    /// availability board use the server client.
    /// </summary>
    public Task<Recrutement> RecrutementAsync() => _http.RecrutementAsync();
    public Task<TryoutRecrutementFait> TryoutRecrutementAsync(TryoutRecrutement tryout) => _http.TryoutRecrutementAsync(tryout);
    public Task<AjoutRecrutementFait> AjoutRecrutementAsync(ActionRecrutement ajout) => _http.AjoutRecrutementAsync(ajout);
    public Task<CapitaineRecrutementFait> CapitaineRecrutementAsync(ActionRecrutement capitaine) => _http.CapitaineRecrutementAsync(capitaine);
    public Task<IReadOnlyList<EtatCup>> EtatCupsAsync() => _http.EtatCupsAsync();
    public Task<EtatCup> ReglerCupAsync(string cle, ReglageCup reglage) => _http.ReglerCupAsync(cle, reglage);
    public Task<IReadOnlyList<ElementAffiche>> AfficheAdminAsync() => _http.AfficheAdminAsync();
    public Task<ListeCups> ListeCupsAsync() => _http.ListeCupsAsync();
    public Task<VueAppel> AppelAsync() => _http.AppelAsync();
    public Task<VueAppel> FaireAppelAsync(string texte) => _http.FaireAppelAsync(texte);
    public Task JournalAsync(IReadOnlyList<EvenementJournal> evenements) => _http.JournalAsync(evenements);
    public Task<FilChat> ChatAsync(long? depuis) => _http.ChatAsync(depuis);
    public Task EcrireChatAsync(string texte) => _http.EcrireChatAsync(texte);
    public Task<ListeCups> ReserverPlaceCupsAsync() => _http.ReserverPlaceCupsAsync();
    public Task<ListeCups> RetirerPlaceCupsAsync() => _http.RetirerPlaceCupsAsync();
    public Task<ListeCupsAdmin> ListeCupsAdminAsync() => _http.ListeCupsAdminAsync();
    public Task<ListeCupsAdmin> FermerCupsAsync(bool fermees) => _http.FermerCupsAsync(fermees);
    public Task<ListeCupsAdmin> RetirerDeListeCupsAsync(long joueur) => _http.RetirerDeListeCupsAsync(joueur);
    public Task ReglerAfficheAsync(string cle, bool aLAffiche) => _http.ReglerAfficheAsync(cle, aLAffiche);
    public Task<IReadOnlyList<AnnonceAccueil>> AnnoncesAccueilAsync() => _http.AnnoncesAccueilAsync();
    public Task<IReadOnlyList<OrganisationAnnonces>> MesOrganisationsAnnoncesAsync() => _http.MesOrganisationsAnnoncesAsync();
    public Task<AnnoncePubliee> PublierAnnonceAccueilAsync(long organisation, NouvelleAnnonceAccueil annonce) => _http.PublierAnnonceAccueilAsync(organisation, annonce);
    public Task<long?> AfficherAnnonceAccueilAsync(long organisation, long? annonce) => _http.AfficherAnnonceAccueilAsync(organisation, annonce);
    public Task SupprimerAnnonceAccueilAsync(long annonce) => _http.SupprimerAnnonceAccueilAsync(annonce);
    public Task<TableauDispos> TableauDisposAsync(FiltresDispos filtres) => _http.TableauDisposAsync(filtres);
    /// <summary>
    /// The optional seed is forwarded unchanged.
    /// </summary>
    public Task<DemoTournoi> DemoTournoiAsync(long? graine = null) => _http.DemoTournoiAsync(graine);
    public Task<string> ImageCoachAsync(FichierImage fichier) => _http.ImageCoachAsync(fichier);
    /// <summary>
    /// Sponsors and ads use the server client.
    /// </summary>
    public Task<IReadOnlyList<CommanditaireGroupe>> CommanditairesEquipeAsync(string slug) => _http.CommanditairesEquipeAsync(slug);
    public Task<IReadOnlyList<CommanditaireGroupe>> CommanditairesOrganisationAsync(string slug) => _http.CommanditairesOrganisationAsync(slug);
    public Task<MesCommanditaires> MesCommanditairesAsync(string genre, long? organisation) => _http.MesCommanditairesAsync(genre, organisation);
    public Task AjouterCommanditaireAsync(string genre, long? organisation, string nom, string lien, string message, FichierImage logo) => _http.AjouterCommanditaireAsync(genre, organisation, nom, lien, message, logo);
    public Task SupprimerCommanditaireAsync(long id, string genre, long? organisation) => _http.SupprimerCommanditaireAsync(id, genre, organisation);
    public Task MonterCommanditaireAsync(long id, string genre, long? organisation) => _http.MonterCommanditaireAsync(id, genre, organisation);
    public Task<Publicites> PublicitesAsync() => _http.PublicitesAsync();

    /// <summary>
    /// Coaching, from the directory through payouts and orders, uses the server client.
    /// </summary>
    public Task<AnnuaireCoachs> CoachsAsync() => _http.CoachsAsync();
    public Task<FicheCoach> CoachAsync(string nom) => _http.CoachAsync(nom);
    public Task<AchatCoachingFait> AcheterCoachingAsync(string nom, long offre, AchatCoaching achat) => _http.AcheterCoachingAsync(nom, offre, achat);
    public Task<CommandeCoaching> CommandeCoachingAsync(long id) => _http.CommandeCoachingAsync(id);
    public Task<CommandeCoaching> InteracEnvoyeAsync(long id, string numeroConfirmation) => _http.InteracEnvoyeAsync(id, numeroConfirmation);
    public Task<CommandeCoaching> InteracRecuAsync(long id, bool recu) => _http.InteracRecuAsync(id, recu);
    public Task<CommandeCoaching> AnnulerCommandeCoachingAsync(long id) => _http.AnnulerCommandeCoachingAsync(id);
    public Task<CommandeCoaching> RembourserCommandeCoachingAsync(long id) => _http.RembourserCommandeCoachingAsync(id);
    public Task<CommandeCoaching> EtiquetteCoachingAsync(long id, bool afficher) => _http.EtiquetteCoachingAsync(id, afficher);
    public Task<CommandeCoaching> AvisCoachingAsync(long id, int etoiles, string texte, bool anonyme) => _http.AvisCoachingAsync(id, etoiles, texte, anonyme);
    public Task<CommandeCoaching> SeanceDonneeAsync(long id) => _http.SeanceDonneeAsync(id);
    public Task<CommandeCoaching> ConfirmerSeanceAsync(long id) => _http.ConfirmerSeanceAsync(id);
    public Task<CommandeCoaching> ProblemeSeanceAsync(long id, string texte) => _http.ProblemeSeanceAsync(id, texte);
    public Task<MonCoaching> MonCoachingAsync() => _http.MonCoachingAsync();
    public Task<MonCoaching> ModifierMonCoachingAsync(FicheCoachModifiee fiche) => _http.ModifierMonCoachingAsync(fiche);
    public Task<MonCoaching> AjouterOffreCoachingAsync(OffreModifiee offre) => _http.AjouterOffreCoachingAsync(offre);
    public Task<MonCoaching> ModifierOffreCoachingAsync(long id, OffreModifiee offre) => _http.ModifierOffreCoachingAsync(id, offre);
    public Task<MonCoaching> EtatOffreCoachingAsync(long id, bool active) => _http.EtatOffreCoachingAsync(id, active);
    public Task<MonCoaching> InteracCoachAsync(string adresse, string question, string reponse) => _http.InteracCoachAsync(adresse, question, reponse);
    public Task<MonCoaching> TaxesCoachAsync(bool percevoirTaxes, IReadOnlyList<TaxeCoaching> taxes) => _http.TaxesCoachAsync(percevoirTaxes, taxes);
    public Task<MonCoaching> DonCoachAsync(double pourcentage) => _http.DonCoachAsync(pourcentage);
    public Task<MonCoaching> VersementsCoachAsync(string frequence) => _http.VersementsCoachAsync(frequence);
    /// <summary>
    /// The price in cents and the optional donation percent are forwarded unchanged.
    /// </summary>
    public Task<CalculsCoaching> CalculCoachingAsync(int prixCents, double? donPct = null) => _http.CalculCoachingAsync(prixCents, donPct);
    public Task<string> ConnecterStripeCoachAsync() => _http.ConnecterStripeCoachAsync();
    public Task<MonCoaching> VerifierStripeCoachAsync() => _http.VerifierStripeCoachAsync();
    public Task<MonCoaching> OublierStripeCoachAsync() => _http.OublierStripeCoachAsync();
    /// <summary>
    /// Last of the direct server calls; none of the coaching calls is routed by domain.
    /// </summary>
    public Task<CommandesCoaching> MesCommandesCoachingAsync() => _http.MesCommandesCoachingAsync();

    /// <summary>Le domaine dont dépend une étape du parcours, s'il y en a un.</summary>
    internal static string? DomaineDeLEtape(string cle) => cle switch
    {
        "riot" => "riot",
        "discord" => "connexions",
        "fiche" => "profils",
        "equipe" => "equipes",
        "cup" => "cups",
        _ => null,
    };
}
