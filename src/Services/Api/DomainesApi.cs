using System.Net.Http;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;

namespace garnevan.sydario.com.Services.Api
{
    /// <summary>
    /// Un domaine d'API : sa clé, son nom affiché, ses routes, s'il est en ligne côté serveur
    /// et une remarque facultative.
    /// </summary>
    public sealed record DomaineApi(string Cle, string Nom, string Routes, bool EnLigne, string? Remarque = null);

    /// <summary>
    /// Définition des domaines et choix simulé/serveur de chacun. Lié aux réglages ; les noms
    /// sont dans les deux langues dès l'ouverture (32.9, point 9).
    /// </summary>
    public static class DomainesApi
    {
        /// <summary>Le groupe applicatif « Connexion et appareils ».</summary>
        public const string Connexion = "connexion";
        /// <summary>
        /// Le groupe « Compte » : /moi, /moi/mot-de-passe, /moi/roles, /moi/2fa/*. Serveur,
        /// le 2026-10-13 (3.1.40.0).
        /// </summary>
        public const string Compte = "compte";

        /// <summary>
        /// Le groupe « Réglages des missives » : /moi/notifications/reglages,
        /// /moi/notifications/essai, /moi/protection. En ligne depuis le 2026-10-15.
        /// </summary>
        public const string Reglages = "reglages";

        /// <summary>
        /// Le groupe « Documents » : GET /documents/*, GET /documents/{id}/fichier,
        /// POST /documents/{id}/signer, POST /documents/{id}/retraiter. En ligne depuis le
        /// 2026-10-15.
        /// </summary>
        public const string Documents = "documents";

        /// <summary>
        /// Le groupe « Référentiel » : GET /referentiel. En ligne depuis le 2026-10-15.
        /// </summary>
        public const string Referentiel = "referentiel";

        /// <summary>
        /// Le groupe « Comptes Riot » : GET /moi/riot uniquement. En ligne depuis le 2026-10-15.
        /// </summary>
        public const string Riot = "riot";

        /// <summary>
        /// Le groupe « Liaisons compte / Riot » : /moi/riot/liaisons/*, /moi/riot/rafraichir,
        /// /moi/riot/comptes/{id}/principal, DELETE /moi/riot/comptes/{id}. En ligne depuis
        /// le 2026-10-15.
        /// </summary>
        public const string RiotLiaison = "riot-liaison";

        /// <summary>
        /// Le groupe « Autres comptes » en lecture : GET /moi/connexions, PUT
        /// /moi/connexions/{service}/visibilite. En ligne depuis le 2026-10-13 (3.1.40.0).
        /// </summary>
        public const string Connexions = "connexions";

        /// <summary>
        /// Le groupe « Liaison d'un autre compte » : POST /moi/connexions/{service}/demarrer
        /// (Discord). Serveur, le 2026-10-14 (3.1.42.0, section 35.1). Tant que le serveur n'a
        /// pas la route, elle répond « Bientôt » et l'écran s'ouvre tout seul ensuite.
        /// </summary>
        public const string ConnexionsLiaison = "connexions-liaison";

        /// <summary>
        /// Le groupe « Profils » : GET /moi/fiche, GET /joueurs/*. En ligne depuis le
        /// 2026-10-15.
        /// </summary>
        public const string Profils = "profils";

        /// <summary>
        /// Le groupe « Équipes » en lecture : GET /equipes, /equipes/{id}, /equipes/{id}/gestion,
        /// /moi/equipes. En ligne depuis le 2026-10-15.
        /// </summary>
        public const string Equipes = "equipes";

        /// <summary>
        /// Le groupe « Équipes (actions) » : POST /equipes, POST /equipes/{id}/rejoindre,
        /// POST /moi/equipe-active, PATCH /equipes/{id}, les membres, les bannis, les
        /// invitations, les demandes, le code et les besoins. En ligne depuis le 2026-10-15.
        /// </summary>
        public const string EquipesActions = "equipes-actions";

        /// <summary>
        /// Le groupe « Images du profil et des équipes » : /images/limites, POST /moi/images,
        /// POST /equipes/{slug}/images. En ligne depuis le 2026-10-26 (appapi14.js).
        /// </summary>
        public const string Images = "images";

        /// <summary>
        /// Le groupe « Organisations » en lecture : GET /organisations, /organisations/{id},
        /// /moi/organisations. En ligne depuis le 2026-10-15.
        /// </summary>
        public const string Organisations = "organisations";

        /// <summary>
        /// Le groupe « Organisations (actions) » : création, invitations, adhésions, tournois
        /// d'organisation (/tournois-org/*). Toujours en simulation : rien n'est promis, et les
        /// tournois ne s'appliquent qu'aux organisations de démonstration.
        /// </summary>
        public const string OrganisationsActions = "organisations-actions";

        /// <summary>
        /// Le groupe « Notifications et invitations » : GET /moi/notifications,
        /// GET /moi/invitations. En ligne depuis le 2026-10-15.
        /// </summary>
        public const string Missives = "missives";

        /// <summary>
        /// Le groupe « Cups » : /saison, /cups, /cups/{cup}/tableau, /moi/competition/*.
        /// En ligne depuis le 2026-10-20 (contrat, section 10).
        /// </summary>
        public const string Cups = "cups";

        /// <summary>
        /// Le groupe « Classements » : /classement à /classement/equipe-ses-joueurs-2,
        /// /tournois-saison, /archives, /archives/{saison}/tournois. En ligne depuis le
        /// 2026-10-26 (appapi14.js).
        /// </summary>
        public const string Classements = "classements";

        /// <summary>
        /// Le groupe « Événement du direct » : /evenement, /moi/evenement/*, /selections/*, et
        /// les jetons de sélection dans POST /auth/connexion et /moi/reconnexion.
        /// En ligne depuis le 2026-10-20 (contrat, section 11).
        /// </summary>
        public const string Evenement = "evenement";

        /// <summary>
        /// Le groupe « Scrims » : /scrims/publics, /moi/scrims, /scrims/*. En ligne depuis le
        /// 2026-10-20 (contrat, section 12).
        /// </summary>
        public const string Lices = "lices";

        /// <summary>
        /// Le groupe « Taverne — recherches » : /recherches, /recherches/{id}, /recherches/{id}/
        /// postuler, /moi/recherches. En ligne depuis le 2026-10-16 (documents 57/58/59,
        /// section 29).
        /// </summary>
        public const string Taverne = "taverne";

        /// <summary>
        /// Le groupe « Centre d'aide » : GET /aide/sujets, GET/POST /aide/demandes,
        /// GET/POST /aide/demandes/{id}/fils, POST /aide/demandes/{id}/satisfaction,
        /// POST /retours. Aide en ligne depuis le 2026-10-16 ; /retours ne répond encore que
        /// « Bientôt » (section 30).
        /// </summary>
        public const string Aide = "aide";

        /// <summary>
        /// Le groupe « Mes amis » : GET/POST/DELETE /moi/amis (demande puis acceptation,
        /// une route, un état côté serveur). En ligne depuis le 2026-10-19 (contrat,
        /// section 19.1).
        /// </summary>
        public const string Amis = "amis";

        /// <summary>
        /// Le groupe « Empreinte du poste et nouvel ordinateur » : le champ appareil.empreinte
        /// et la justification dans POST /auth/connexion, et GET /moi/appareils/ordinateurs
        /// (document 64). En ligne depuis le 2026-10-19.
        /// </summary>
        public const string Appareils = "appareils";

        /// <summary>
        /// Le groupe « Ma famille à cette adresse » : /moi/famille, /moi/famille/demande.
        /// En ligne depuis le 2026-10-19 (contrat, section 19.3).
        /// </summary>
        public const string Famille = "famille";

        /// <summary>
        /// Le groupe « Disponibilités » : GET/PUT /moi/disponibilites et GET/PUT/DELETE
        /// /equipes/{id}/disponibilites[/moi]. En ligne depuis le 2026-10-19 (contrat,
        /// section 22).
        /// </summary>
        public const string Disponibilites = "disponibilites";

        /// <summary>
        /// Le groupe « Calendriers » : les feuilles de calendrier/*.ics d'une compétition ou
        /// d'un scrim. En ligne depuis le 2026-10-19 (contrat, section 23).
        /// </summary>
        public const string Calendriers = "calendriers";

        /// <summary>
        /// Le groupe « Ce que les gens recherchent » : GET /recherches/resume, la synthèse
        /// publique ajoutée à la page d'accueil. En ligne depuis le 2026-10-19 (contrat,
        /// section 24).
        /// </summary>
        public const string RecherchesResume = "recherches-resume";

        /// <summary>
        /// Le groupe « Assistance à distance » : POST /moi/evenement/confier-assistance,
        /// GET /moi/assistance-a-distance, POST .../accepter et .../terminer, GET
        /// /aide/session/{id} (section 25) ; /aide/sessions reste listé pour mémoire. En ligne
        /// depuis le 2026-10-19. En simulation, l'administrateur est joué par cette même
        /// application qui s'envoie une demande.
        /// </summary>
        public const string Assistance = "assistance";

        /// <summary>
        /// Le groupe « Diffusions des membres (hérauts) » : GET /diffusions. En ligne le
        /// 2026-10-26 : les diffusions Twitch, Kick et YouTube ressortent du magasin commun.
        /// </summary>
        public const string Diffusions = "diffusions";

        /// <summary>
        /// Le groupe « Mes chaînes (streamer) » : GET/PUT /moi/chaines. En ligne le 2026-10-26.
        /// </summary>
        public const string Chaines = "chaines";

        /// <summary>
        /// Le groupe « Bourse » : GET /moi/jetons, POST /moi/jetons/achat, GET /moi/forfait,
        /// POST /forfait/achat, POST /forfait/souscrire, POST /forfait/resilier. En ligne le
        /// 2026-10-26 (appapi15.js) ; les factures
        /// (GET /moi/factures) ne le sont pas encore.
        /// </summary>
        public const string Bourse = "bourse";
        /// <summary>
        /// Le groupe « Mes billets » : GET /moi/billets, POST /billets/devis, /billets/achat,
        /// /billets/reserve (paiement par pont, section 15.5). En ligne depuis le 2026-10-20.
        /// </summary>
        public const string Billets = "billets";

        /// <summary>
        /// Le groupe « Tournois d'organisation » : GET/POST/PATCH /moi/tournois-org,
        /// GET /tournois-org/{id}, GET /organisations/{id}/tournois (section 8). Contrat reçu
        /// et en ligne depuis le 2026-10-20.
        /// </summary>
        public const string TournoisOrg = "tournois-org";

        /// <summary>
        /// Le groupe « Généa-LoL » : GET /arbre, /arbre/liens, /arbre/commentaires/{compte},
        /// /arbre/carte (section 28). En ligne depuis le 2026-10-20 : le serveur répond au format
        /// du site (les routes sont celles du site) avec { ok: true, … }.
        /// </summary>
        public const string Genea = "genea";

        /// <summary>
        /// Le groupe « Rediffusions et "J'enregistre ce match" » : GET /rediffusions,
        /// POST /moi/evenement/matchs/{id}/videos, POST .../demander-rediffusion,
        /// POST .../enregistrement (section 35.4). Contrat proposé le 2026-10-26.
        /// </summary>
        public const string Videos = "videos";

        /// <summary>
        /// Le groupe « Infolettre » : GET /infolettres, GET /infolettres/{slug} (section 35.5).
        /// Contrat proposé le 2026-10-26.
        /// </summary>
        public const string Infolettre = "infolettre";

        /// <summary>
        /// Le groupe « Comptes secondaires et famille » : /moi/comptes-lies,
        /// /moi/comptes-secondaires. Contrat proposé le 2026-10-26 (section 35.5).
        /// </summary>
        public const string ComptesLies = "comptes-lies";

        /// <summary>
        /// Le groupe « Mes données, supprimer mon compte » : GET /moi/donnees, DELETE /moi
        /// (Loi 25 et 64). En ligne depuis le 2026-10-16 (section 3 du contrat).
        /// </summary>
        public const string Donnees = "donnees";

        /// <summary>
        /// Le choix simulé ou serveur du domaine, lu dans les réglages. Hors démonstration, un
        /// domaine en ligne va au serveur et les autres répondent « Bientôt ». En démonstration,
        /// un choix valide des réglages l'emporte ; sans lui, un domaine en ligne va au serveur
        /// et les autres restent simulés.
        /// </summary>
        public static string Source(Parametres p, string domaine)
        {
            // An unknown domain key finds no entry and is treated as not online, so it gets
            // "bientot" outside demo mode and "simulation" inside it unless the settings name a
            // source. The list is searched in order, so if two entries shared a key only the first
            // would be found.
            var d = Tous.FirstOrDefault(x => x.Cle == domaine);
            bool enLigne = d?.EnLigne ?? false;
            // Outside demo mode the settings are never read. A "simulation" choice left over from
            // demo mode cannot keep a domain off the server, and a domain that is not online
            // always answers "bientot".
            if (!p.ModeDemoActif)
            {
                return enLigne ? Serveur : Bientot;
            }
            // The domain key doubles as the settings key, so renaming a key string silently drops
            // any choice already saved under the old one.
            bool choisi = p.SourcesApi.TryGetValue(domaine, out var valeur);
            // Only the two exact values "serveur" and "simulation" are honoured. A saved
            // "bientot", a value in different case, or anything else is ignored and the default
            // below applies. Renaming the constant values would make saved choices stop matching
            // in the same way.
            if (choisi && (valeur == Serveur || valeur == Simulation))
                return valeur!;
            // In demo mode this method never returns "bientot": a domain that is not online is
            // simulated instead.
            return enLigne ? Serveur : Simulation;
        }
        /// <summary>
        /// An unknown key falls back to the key itself, so a caller always has something to
        /// display.
        /// </summary>
        public static string Nom(string domaine)
        {
            return Tous.FirstOrDefault(x => x.Cle == domaine)?.Nom ?? domaine;
        }
        /// <summary>Libellée comme la réponse du serveur : aucune route disponible.</summary>
        public const string Bientot = "bientot";

        /// <summary>Libellée comme la réponse du serveur : la donnée de vraies personnes.</summary>
        public const string Serveur = "serveur";

        /// <summary>Libellée comme la donnée de démonstration.</summary>
        public const string Simulation = "simulation";


        /// <summary>
        /// This list is the only place that decides whether a domain is online. Source and Nom both
        /// look entries up here by Cle, so each key should appear once and match one of the
        /// constants above.
        /// </summary>
        public static readonly IReadOnlyList<DomaineApi> Tous = new List<DomaineApi>
        {
            new(Connexion, T.N("Connexion et appareils"), "/auth/*", EnLigne: true),
            new(Compte, T.N("Compte, rôles, double authentification"), "/moi, /moi/mot-de-passe, /moi/roles, /moi/2fa/*", EnLigne: true,
                Remarque: T.N("Le serveur ne change pas encore le nom affiché.")),
            new(Reglages, T.N("Réglages des missives, protection"), "/moi/notifications/reglages, /moi/notifications/essai, /moi/protection", EnLigne: true),
            new(Documents, T.N("Documents à signer"), "/documents/*", EnLigne: true),
            new(Referentiel, T.N("Référentiel (listes de choix)"), "/referentiel", EnLigne: true),
            new(Riot, T.N("Comptes Riot (lecture)"), "GET /moi/riot", EnLigne: true),
            new(RiotLiaison, T.N("Comptes Riot : liaison par l'icône"), "/moi/riot/liaisons/*, /moi/riot/rafraichir, /moi/riot/comptes/{id}/principal, DELETE /moi/riot/comptes/{id}", EnLigne: true,
                Remarque: T.N("En ligne (contrat, section 4). Riot ID lu dans le client, jamais de PUUID. POST /moi/presence n'existe pas encore (l'application ne l'appelle pas).")),
            new(Connexions, T.N("Discord et autres comptes (lecture, visibilité)"), "GET /moi/connexions, PUT /moi/connexions/{service}/visibilite", EnLigne: true),
            new(ConnexionsLiaison, T.N("Discord et autres comptes : liaison"), "/moi/connexions/{service}/demarrer", EnLigne: true,
                Remarque: T.N("Section 35.1 : tant que le serveur n'a pas la route, elle répond « Bientôt » et l'écran s'ouvre de lui-même ensuite.")),
            new(Profils, T.N("Fiche joueur et profils"), "/moi/fiche, /joueurs/*", EnLigne: true,
                Remarque: T.N("Les profils n'ont pas encore palmarès, liens ni direct ; les badges n'ont ni clé ni nom.")),
            new(Equipes, T.N("Équipes (lecture)"), "GET /equipes, /equipes/{id}, /equipes/{id}/gestion, /moi/equipes", EnLigne: true),
            new(EquipesActions, T.N("Équipes : actions"), "POST /equipes, rejoindre, /moi/equipe-active, PATCH /equipes/{id}, membres, bannis, invitations, demandes, code, besoins", EnLigne: true),
            new(Images, T.N("Images du profil, des équipes et des organisations"), "/images/limites, POST /moi/images, /equipes/{slug}/images, /organisations/{slug}/images", EnLigne: true,
                Remarque: T.N("En ligne le 2026-10-26 (appapi14.js). Aperçu et recadrage dans l'application, avant l'envoi.")),
            new(Organisations, T.N("Organisations (lecture)"), "GET /organisations, /organisations/{id}, /moi/organisations", EnLigne: true),
            new(OrganisationsActions, T.N("Organisations : actions et tournois"), "créer, inviter, adhésions, /tournois-org/*", EnLigne: false,
                Remarque: T.N("Simulées : elles ne s'appliquent qu'aux organisations de démonstration.")),
            new(Missives, T.N("Notifications et invitations"), "/moi/notifications, /moi/invitations", EnLigne: true),
            new(Cups, T.N("Cups du samedi"), "/saison, /cups, /cups/{cup}/tableau, /moi/competition/*", EnLigne: true,
                Remarque: T.N("En ligne le 2026-10-20 (contrat, section 10).")),
            new(Classements, T.N("Palmarès : classements, tournoi de la saison, archives"), "/classement*, /tournois-saison, /archives*", EnLigne: true,
                Remarque: T.N("En ligne le 2026-10-26 (contrat, section 34).")),
            new(Evenement, T.N("Événement en direct et sélection des champions"), "/evenement, /moi/evenement/*, /selections/*", EnLigne: true,
                Remarque: T.N("En ligne le 2026-10-20 (contrat, section 11).")),
            new(Lices, T.N("Scrims"), "/scrims/*", EnLigne: true,
                Remarque: T.N("En ligne le 2026-10-20 (contrat, section 12).")),
            new(Taverne, T.N("Recherches de joueurs et bassin"), "/recherches/*, /bassin/*, /equipes/qui-cherchent", EnLigne: true,
                Remarque: T.N("En ligne (appapi6.js).")),
            new(Aide, T.N("Centre d'aide et retours"), "/aide/*, /retours", EnLigne: true,
                Remarque: T.N("Aide en ligne (appapi6.js) ; /retours répond « Bientôt » tant qu'il n'existe pas.")),
            new(Amis, T.N("Mes amis BRIBERIX"), "GET/POST/DELETE /moi/amis", EnLigne: true,
                Remarque: T.N("En ligne le 2026-10-19 (contrat, section 19.1).")),
            new(Appareils, T.N("Empreinte et nouvel ordinateur"), "appareil.empreinte et justification dans POST /auth/connexion ; GET /moi/appareils/ordinateurs", EnLigne: true,
                Remarque: T.N("En ligne le 2026-10-19 (section 19.2). La liste GET /moi/appareils/ordinateurs n'est pas encore affichée : sa forme reste à confirmer.")),
            new(Disponibilites, T.N("Disponibilités"), "/moi/disponibilites, /equipes/{id}/disponibilites*", EnLigne: true,
                Remarque: T.N("En ligne le 2026-10-19 (contrat, section 22).")),
            new(Calendriers, T.N("Calendriers (compétitions, scrims)"), "/calendrier/*", EnLigne: true,
                Remarque: T.N("En ligne le 2026-10-19 (contrat, section 23).")),
            new(RecherchesResume, T.N("Ce que les gens recherchent"), "/recherches/resume", EnLigne: true,
                Remarque: T.N("En ligne le 2026-10-19 (contrat, section 24).")),
            new(Assistance, T.N("Assistance à distance"), "/aide/session*", EnLigne: true,
                Remarque: T.N("En ligne le 2026-10-19 (contrat, section 25). En simulation, l'administrateur est joué par cette même application.")),
            new(Famille, T.N("Ma famille à cette adresse"), "/moi/famille, /moi/famille/demande", EnLigne: true,
                Remarque: T.N("En ligne le 2026-10-19 (contrat, section 19.3).")),
            new(Diffusions, T.N("Diffusions des membres (hérauts)"), "GET /diffusions", EnLigne: true,
                Remarque: T.N("En ligne : Twitch, Kick, YouTube.")),
            new(Chaines, T.N("Mes chaînes (streamer)"), "GET/PUT /moi/chaines", EnLigne: true,
                Remarque: T.N("En ligne : Twitch, Kick, YouTube (youtube.com/channel/UC… seulement), Facebook.")),
            new(Billets, T.N("Billets de Cup"), "GET /moi/billets, POST /billets/devis, /billets/achat, /billets/reserve", EnLigne: true,
                Remarque: T.N("En ligne le 2026-10-20 (section 15). Paiement : pont de connexion, puis Stripe dans la vue intégrée.")),
            new(TournoisOrg, T.N("Tournois d'organisation"), "/tournois-org/*, /organisations/{id}/tournois", EnLigne: true,
                Remarque: T.N("En ligne le 2026-10-20 (section 8).")),
            new(Genea, T.N("Généa-LoL"), "/arbre, /arbre/*", EnLigne: true,
                Remarque: T.N("En ligne le 2026-10-20 (section 28) : les routes du site, réponses { ok: true, … }.")),
            new(Bourse, T.N("La bourse : jetons, Forfait Parfait, factures"), "/moi/jetons, /jetons/achat, /moi/forfait, /forfait/*, /moi/factures", EnLigne: true,
                Remarque: T.N("En ligne le 2026-10-26 (appapi15.js), sauf les factures. Paiement : pont, puis Stripe dans la vue intégrée.")),
            new(Videos, T.N("Rediffusions et « J'enregistre ce match »"), "/rediffusions, /evenement/matchs/*/videos, /evenement/matchs/*/enregistrement, /moi/videos", EnLigne: true,
                Remarque: T.N("Contrat proposé le 2026-10-26 (section 35.4).")),
            new(Infolettre, T.N("Infolettre"), "/infolettres, /infolettres/{slug}", EnLigne: true,
                Remarque: T.N("Contrat proposé le 2026-10-26 (section 35.5).")),
            new(ComptesLies, T.N("Comptes secondaires et famille"), "/moi/comptes-lies, /moi/comptes-secondaires", EnLigne: true,
                Remarque: T.N("Contrat proposé le 2026-10-26 (section 35.5).")),
            new(Donnees, T.N("Mes données, supprimer mon compte"), "GET /moi/donnees, DELETE /moi", EnLigne: true,
                Remarque: T.N("Section 3 du contrat.")),
        };
    }

    /// <summary>
    /// Mesure chaque échange avec app.php, par route.
    ///
    /// Un échange réseau sort vers le site et y ajoute son propre temps ; la
    /// réponse en cache, non. Les identifiants (un nombre, un nom d'équipe
    /// encodé, une date de calendrier) sont remplacés par {id} pour que les
    /// routes se regroupent : sans cela, chaque équipe consultée ferait sa
    /// propre ligne.
    /// </summary>
    public static partial class MesuresRoutes
    {
        /// <summary>
        /// One row per method and route template. Cache hits and network exchanges share the row
        /// but are counted separately.
        /// </summary>
        public sealed class Mesure
        {
            /// <summary>
            /// The grouped template, not the raw route: for example "GET /equipes/{id}/membres",
            /// never a specific number.
            /// </summary>
            public required string Route { get; init; }
            /// <summary>
            /// Reseau counts network exchanges and Cache counts answers served from the cache.
            /// Pas304 is raised only when a caller passes pas304, and every such call also counts
            /// in Reseau.
            /// </summary>
            public int Reseau, Cache, Pas304;
            public double TotalMs, MaxMs;
            /// <summary>
            /// The average covers network exchanges only, and cache hits never lower it. For
            /// example, calls of 120, 80 and 100 ms give TotalMs 300, MoyenneMs 100 and MaxMs 120.
            /// A route seen only from the cache averages 0.
            /// </summary>
            public double MoyenneMs => Reseau == 0 ? 0 : TotalMs / Reseau;
            /// <summary>
            /// The divisor is AvecServeur, not Reseau, so responses without a Server-Timing value
            /// do not drag the average down. Of those three calls, if two report 40 and 20 ms, this
            /// gives 30. It is null when no response reported a time.
            /// </summary>
            public double? ServeurMoyenMs => AvecServeur == 0 ? null : ServeurMs / AvecServeur;
            public double ServeurMs;
            public int AvecServeur;
        }

        /// <summary>
        /// Keyed by the template from Gabarit, so one Mesure instance is shared by every caller of
        /// the same method and route shape.
        /// </summary>
        private static readonly System.Collections.Concurrent.ConcurrentDictionary<string, Mesure>
            Mesures = new();

        /// <summary>
        /// This matches a whole path segment that is all digits, a date in yyyy-mm-dd form, or text
        /// containing "%23" (an encoded '#') with characters on both sides. The lookahead does not
        /// consume the following slash, so consecutive identifiers in "/42/43" are both replaced. A
        /// date first fails the digits branch at its first '-', then matches the date branch.
        /// </summary>
        [GeneratedRegex(@"/(\d+|[^/]+%23[^/]+|\d{4}-\d{2}-\d{2})(?=/|$)")]
        private static partial Regex Identifiants();

        /// <summary>
        /// Le temps du traitement côté site, dans le Server-Timing d'app.php.
        /// </summary>
        [GeneratedRegex(@"(?:^|,)\s*app\s*;[^,]*?dur\s*=\s*([\d.]+)", RegexOptions.IgnoreCase)]
        private static partial Regex DureeApp();

        /// <summary>
        /// Both "equipes/42?x=1" and "/equipes/42" become "GET /equipes/{id}". The query string is
        /// dropped first. A slash is prepended so a leading identifier segment can match. TrimStart
        /// then removes every leading slash before exactly one is put back.
        /// </summary>
        private static string Gabarit(string methode, string route)
        {
            string chemin = route.Split('?')[0];
            // The method is concatenated as given, so "get" and "GET" would produce separate rows.
            return methode + " /" + Identifiants().Replace("/" + chemin, "/{id}").TrimStart('/');
        }

        /// <summary>
        /// Under contention GetOrAdd may build more than one Mesure, but only one is stored and
        /// returned to every caller, so no count is split.
        /// </summary>
        private static Mesure Pour(string methode, string route) => Mesures.GetOrAdd(Gabarit(methode, route),
            r => new Mesure { Route = r });

        /// <summary>
        /// Le temps du traitement côté site (Server-Timing), s'il est annoncé.
        /// </summary>
        public static double? Serveur(System.Net.Http.HttpResponseMessage reponse)
        {
            // A response without the header is not an error. The server time is simply unknown,
            // and Reseau then counts the call without it.
            if (!reponse.Headers.TryGetValues("Server-Timing", out var valeurs))
                return null;
            // Several header lines are joined with commas, so the pattern sees one list. Only the
            // first "app" entry is used.
            var match = DureeApp().Match(string.Join(",", valeurs));
            // The invariant culture reads "48.5" as forty-eight and a half, even under a French
            // locale where the comma is the decimal separator. A capture such as "1.2.3" fails to
            // parse and gives null.
            return match.Success && double.TryParse(match.Groups[1].Value,
                System.Globalization.NumberStyles.Float,
                System.Globalization.CultureInfo.InvariantCulture, out double n) ? n : null;
        }

        /// <summary>
        /// Each call counts once in Reseau, whatever pas304 or serveurMs say.
        /// </summary>
        public static void Reseau(string methode, string route, double totalMs, double? serveurMs, bool pas304 = false)
        {
            var m = Pour(methode, route);
            // The dictionary only makes the lookup thread-safe. The lock on the row makes these
            // several field updates land together when two requests for the same route finish at
            // once.
            lock (m)
            {
                m.Reseau++;
                m.TotalMs += totalMs;
                m.MaxMs = Math.Max(m.MaxMs, totalMs);
                if (pas304) m.Pas304++;
                // AvecServeur rises only when a server time is given, keeping ServeurMoyenMs an
                // average over the responses that reported one.
                if (serveurMs is { } s) { m.ServeurMs += s; m.AvecServeur++; }
            }
        }

        /// <summary>
        /// Cache hits are always filed under "GET", so they share a row only with network exchanges
        /// recorded with exactly "GET".
        /// </summary>
        public static void DepuisCache(string route)
        {
            var m = Pour("GET", route);
            lock (m) m.Cache++;
        }

        /// <summary>
        /// Les routes, les plus lentes d'abord.
        /// </summary>
        public static IReadOnlyList<Mesure> Toutes() =>
            Mesures.Values.OrderByDescending(m => m.MoyenneMs).ToList();

        /// <summary>
        /// Every row is removed, and counting starts again from the next call.
        /// </summary>
        public static void Effacer() => Mesures.Clear();
    }
}
