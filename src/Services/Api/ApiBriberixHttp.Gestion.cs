/*
 * Wraps the server's REST routes for team management, organisations, notifications, weekly cups
 * and the player's competition, live events, champion selection, scrims, recruitment listings and
 * help articles, with one async method per route. Each method builds a relative route and passes
 * it to Envoyer with an HTTP verb and an optional anonymous body, either typed or untyped. Text
 * path segments go through E, and query strings are built with Q. Organisation reads arrive as raw
 * JsonObject and are reshaped before being deserialised with the shared Json options. Creating,
 * editing and member-management calls then load the management page again, so the caller gets the
 * state after the change.
 */
using System.Net.Http.Json;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace garnevan.sydario.com.Services.Api;

// Gestion d'équipe, organisations, notifications, cups, scrims, recherches, aide.
public sealed partial class ApiBriberixHttp
{
    // Gestion d'équipe : on annule l'invitation en cours, ou on répond à
    // une demande reçue, et on passe la main : la gestion a changé.
    public async Task<EquipeDetail> AnnulerInvitationAsync(long equipeId, long invitationId) =>
        G(await Envoyer<EquipeDetail>(HttpMethod.Delete, $"equipes/{equipeId}/invitations/{invitationId}"));

    /// <summary>
    /// The body carries the argument as its message member, and nothing is read back, unlike the
    /// cancel and answer calls on either side.
    /// </summary>
    public Task DemanderARejoindreAsync(long equipeId, string? message) =>
        Envoyer(HttpMethod.Post, $"equipes/{equipeId}/demandes", new { message });

    /// <summary>
    /// The accept flag picks the last route segment. True posts to
    /// .../demandes/{demandeId}/accepter and false to .../refuser, and the team that comes back is
    /// passed through G before it is returned.
    /// </summary>
    public async Task<EquipeDetail> RepondreDemandeAsync(long equipeId, long demandeId, bool accepter) =>
        G(await Envoyer<EquipeDetail>(HttpMethod.Post,
            $"equipes/{equipeId}/demandes/{demandeId}/{(accepter ? "accepter" : "refuser")}"));

    public Task<IReadOnlyList<HistoriqueEquipe>> HistoriqueEquipeAsync(long id) =>
        Envoyer<IReadOnlyList<HistoriqueEquipe>>(HttpMethod.Get, $"equipes/{id}/historique");

    // Les ORGANISATIONS sont des groupements d'équipes. L'annuaire renvoie
    // l'organisation, enrobée ou non, avec son nombre d'équipes.
    public async Task<Page<OrganisationAnnuaire>> OrganisationsAsync(string? recherche, string? curseur = null)
    {
        // Elements are read as untyped objects because an entry can be wrapped, with the
        // organisation under an organisation key next to nbEquipes, or flat, with the
        // organisation's own fields and nbEquipes on the same level.
        var page = await Envoyer<Page<JsonObject>>(HttpMethod.Get,
            "organisations" + Q(("recherche", recherche), ("curseur", curseur)));
        // A null Elements becomes an empty list and a missing nbEquipes reads as 0. For example,
        // {organisation:{...}, nbEquipes:3} and a flat object with nbEquipes:3 both give a count
        // of 3. The cursor is passed on unchanged for the next page.
        return new Page<OrganisationAnnuaire>((page.Elements ?? [])
            .Select(o => o["organisation"] is JsonObject org
                ? new OrganisationAnnuaire(org.Deserialize<OrganisationResume>(Json)!, (int?)o["nbEquipes"] ?? 0)
                : new OrganisationAnnuaire(o.Deserialize<OrganisationResume>(Json)!, (int?)o["nbEquipes"] ?? 0))
            .ToList(), page.CurseurSuivant);
    }

    /// <summary>
    /// The slug goes through E before it is placed in the path, and the reshaped detail then goes
    /// through N.
    /// </summary>
    public async Task<OrganisationDetail> OrganisationAsync(string slug) =>
        N(Organisation(await Envoyer<JsonObject>(HttpMethod.Get, "organisations/" + E(slug))));

    // Les organisations de mes équipes.
    public Task<IReadOnlyList<MonOrganisation>> MesOrganisationsAsync() =>
        Envoyer<IReadOnlyList<MonOrganisation>>(HttpMethod.Get, "moi/organisations");

    /// <summary>
    /// This is the management view loaded again after each organisation change further down. It
    /// uses the same reshaping as the public page, but is keyed by numeric id on the .../gestion
    /// route.
    /// </summary>
    public async Task<OrganisationDetail> GestionOrganisationAsync(long id) =>
        N(Organisation(await Envoyer<JsonObject>(HttpMethod.Get, $"organisations/{id}/gestion")));

    // Remet la réponse du serveur en forme avant de la lire : date et titre
    // des annonces repris (demandes et invitations se lisent telles quelles,
    // en équipes).
    private static OrganisationDetail Organisation(JsonObject o)
    {
        // `le` → `creeLe` quand la date manque.
        if (o["annonces"] is JsonArray annonces)
            foreach (var ann in annonces.OfType<JsonObject>())
            {
                // creeLe is filled only when the indexer gives null, whether the key is absent or
                // set to JSON null. The le node is copied with DeepClone because a JsonNode can
                // have only one parent, and assigning le itself would throw. A non-blank titre is
                // then put in front of texte: titre "Tryouts" and texte "Sunday" become "Tryouts —
                // Sunday".
                if (ann["creeLe"] is null && ann["le"] is { } le) ann["creeLe"] = le.DeepClone();
                // `titre` : joint en tête du texte.
                if (ann["titre"] is { } titre && !string.IsNullOrWhiteSpace((string?)titre))
                    ann["texte"] = $"{(string?)titre} — {(string?)ann["texte"]}";
            }
        // Non-object entries, and an annonces value that is not an array, are left as they are.
        // The object, now edited in place, is deserialised, and the null-forgiving operator
        // assumes the result is not null.
        return o.Deserialize<OrganisationDetail>(Json)!;
    }

    // Fonder, modifier, rejoindre une organisation : on renvoie ensuite
    // sa page de gestion.

    public async Task<OrganisationDetail> CreerOrganisationAsync(string nom, string tag, string? description)
    {
        // Only the new organisation's id is read from this reply, and the full detail comes from a
        // second request.
        var o = await Envoyer<JsonObject>(HttpMethod.Post, "organisations",
            new { nom, tag, description });
        // The cast needs an id in the reply. If the id is missing, it throws after the create
        // request has already succeeded.
        return await GestionOrganisationAsync((long)o["id"]!);
    }

    public async Task<OrganisationDetail> ModifierOrganisationAsync(
        long id, ModificationOrganisation modification)
    {
        // The PATCH reply is ignored, and the returned detail is whatever the management route
        // reports afterwards.
        await Envoyer(HttpMethod.Patch, $"organisations/{id}", modification);
        return await GestionOrganisationAsync(id);
    }

    public async Task<OrganisationDetail> RejoindreOrganisationAsync(string code)
    {
        // Joining by code gives back no organisation, so it is looked up afterwards through the
        // player's organisation list.
        await Envoyer(HttpMethod.Post, "organisations/rejoindre", new { code });
        // The scope from ForcerReseau is disposed only when the method returns, so it covers both
        // the list read and the detail read that follow.
        using var _ = ForcerReseau();
        var mes = await MesOrganisationsAsync();
        // The page loaded belongs to the first organisation in that list, found by its slug. An
        // empty list makes First throw InvalidOperationException.
        return await OrganisationAsync(mes.First().Organisation.Slug);
    }

    public Task DemanderAdhesionAsync(long id) =>
        Envoyer(HttpMethod.Post, $"organisations/{id}/demandes");

    // Ceux de l'organisation : valider ou refuser une adhésion, retirer
    // une équipe, inviter une équipe ou un joueur.
    private async Task<OrganisationDetail> PuisGestion(
        long id, HttpMethod methode, string route, object? corps = null)
    {
        // Shared by the member-management calls below. The write's reply is discarded and the
        // management page is fetched next, so each call makes two requests and returns the state
        // after the change.
        await Envoyer(methode, route, corps);
        return await GestionOrganisationAsync(id);
    }

    /// <summary>
    /// equipeId is the request segment. True posts to .../accepter and false to .../refuser.
    /// </summary>
    public Task<OrganisationDetail> RepondreAdhesionAsync(long id, long equipeId, bool accepter) =>
        PuisGestion(id, HttpMethod.Post, $"organisations/{id}/demandes/{equipeId}/{(accepter ? "accepter" : "refuser")}");

    /// <summary>
    /// The team is sent as a string in the body's equipe member, not as a numeric id, while removal
    /// below uses the id in the path.
    /// </summary>
    public Task<OrganisationDetail> InviterEquipeAsync(long id, string equipe) =>
        PuisGestion(id, HttpMethod.Post, $"organisations/{id}/invitations", new { equipe });

    public Task<OrganisationDetail> RetirerEquipeAsync(long id, long equipeId) =>
        PuisGestion(id, HttpMethod.Delete, $"organisations/{id}/equipes/{equipeId}");

    /// <summary>
    /// The player is likewise sent as a string, joueur, while removal uses the numeric joueurId.
    /// </summary>
    public Task<OrganisationDetail> InviterJoueurOrganisationAsync(long id, string joueur) =>
        PuisGestion(id, HttpMethod.Post, $"organisations/{id}/joueurs", new { joueur });

    public Task<OrganisationDetail> RetirerJoueurOrganisationAsync(long id, long joueurId) =>
        PuisGestion(id, HttpMethod.Delete, $"organisations/{id}/joueurs/{joueurId}");

    /// <summary>
    /// Leaving and dissolving return nothing, and no management page is fetched afterwards.
    /// </summary>
    public Task QuitterOrganisationAsync(long id) =>
        Envoyer(HttpMethod.Post, $"organisations/{id}/quitter");

    public Task DissoudreOrganisationAsync(long id) =>
        Envoyer(HttpMethod.Delete, $"organisations/{id}");

    public Task AnnoncerOrganisationAsync(long id, string sorte, string texte)
    {
        // Le titre de l'annonce est sa première ligne, coupée à 80 caractères.
        var titre = texte.Split('\n')[0].Trim();
        // A 100-character first line sends only its first 80 characters as titre, while texte goes
        // out whole, first line included. Trim also removes a trailing \r from CRLF text, and an
        // empty texte gives an empty titre.
        return Envoyer(HttpMethod.Post, $"organisations/{id}/annonces",
            new { sorte, titre = titre.Length > 80 ? titre[..80] : titre, texte });
    }

    public Task RetirerAnnonceOrganisationAsync(long id, long annonceId) =>
        Envoyer(HttpMethod.Delete, $"organisations/{id}/annonces/{annonceId}");

    /// <summary>
    /// The url member takes the argument as it is, including null.
    /// </summary>
    public Task ChangerWebhookOrganisationAsync(long id, string? url) =>
        Envoyer(HttpMethod.Put, $"organisations/{id}/webhook", new { url });

    // Inscrit ou désinscrit son organisation à un tournoi.
    public Task InscrireTournoiOrgAsync(long tournoiId, bool inscrire) =>
        inscrire
            ? Envoyer(HttpMethod.Post, $"tournois-org/{tournoiId}/inscription")
            : Envoyer(HttpMethod.Delete, $"tournois-org/{tournoiId}/inscription");

    /// <summary>
    /// When the flag is false, the nonLues pair carries null rather than false.
    /// </summary>
    public Task<Page<Notification>> NotificationsAsync(
        bool nonLuesSeulement = false, string? curseur = null) =>
        Envoyer<Page<Notification>>(HttpMethod.Get,
            "moi/notifications" + Q(("nonLues", nonLuesSeulement ? true : null), ("curseur", curseur)));

    /// <summary>
    /// A null ids sends {toutes:true}. A list, even an empty one, is sent as {ids:[...]} instead.
    /// </summary>
    public Task MarquerLuesAsync(IReadOnlyList<long>? ids) =>
        Envoyer(HttpMethod.Post, "moi/notifications/lues",
            ids is null ? new { toutes = true } : new { ids });

    public Task SupprimerNotificationAsync(long id) =>
        Envoyer(HttpMethod.Delete, $"moi/notifications/{id}");

    /// <summary>
    /// This is a DELETE on the collection root with no id, unlike the single-notification route
    /// above it.
    /// </summary>
    public Task ViderNotificationsAsync() =>
        Envoyer(HttpMethod.Delete, "moi/notifications");

    public Task<IReadOnlyList<Invitation>> InvitationsAsync() =>
        Envoyer<IReadOnlyList<Invitation>>(HttpMethod.Get, "moi/invitations");

    /// <summary>
    /// Invitation ids are strings, so they go through E before entering the path. The flag picks
    /// accepter or refuser.
    /// </summary>
    public Task RepondreInvitationAsync(string id, bool accepter) =>
        Envoyer(HttpMethod.Post, $"moi/invitations/{E(id)}/{(accepter ? "accepter" : "refuser")}");

    // LES CUPS : la saison, ma compétition, les tableaux des cups en cours.
    public Task<SaisonCups> SaisonAsync() =>
        Envoyer<SaisonCups>(HttpMethod.Get, "saison");

    /// <summary>
    /// Without a week, the semaine pair carries null.
    /// </summary>
    public Task<IReadOnlyList<CupDeLaSemaine>> CupsAsync(string? semaine = null) =>
        Envoyer<IReadOnlyList<CupDeLaSemaine>>(HttpMethod.Get, "cups" + Q(("semaine", semaine)));

    // Les semaines de la saison.
    public Task<SemainesSaison> SemainesSaisonAsync() =>
        Envoyer<SemainesSaison>(HttpMethod.Get, "saison/semaines");

    /// <summary>
    /// Every competition call from here down to the replacement cancel returns the updated
    /// MaCompetition.
    /// </summary>
    public Task<MaCompetition> MaCompetitionAsync() =>
        Envoyer<MaCompetition>(HttpMethod.Get, "moi/competition");

    public Task<MaCompetition> VoterCupAsync(string cup) =>
        Envoyer<MaCompetition>(HttpMethod.Post, "moi/competition/vote", new { cup });

    public Task<MaCompetition> ChangerCupAsync(string cup) =>
        Envoyer<MaCompetition>(HttpMethod.Post, "moi/competition/changer", new { cup });

    /// <summary>
    /// An empty anonymous object is passed as the body, where the other calls without content pass
    /// none.
    /// </summary>
    public Task<MaCompetition> ConfirmerCupAsync() =>
        Envoyer<MaCompetition>(HttpMethod.Post, "moi/competition/confirmer", new { });

    /// <summary>
    /// DELETE on the reservation route frees the held place and returns the updated competition.
    /// </summary>
    public Task<MaCompetition> LibererPlaceAsync() =>
        Envoyer<MaCompetition>(HttpMethod.Delete, "moi/competition/reservation");

    // Choisit les plages horaires.
    public Task<MaCompetition> ChoisirPlagesAsync(IReadOnlyList<int> indices) =>
        Envoyer<MaCompetition>(HttpMethod.Post, "moi/competition/plages", new { indices });

    // Réponse à l'heure proposée : oui, ou une autre plage.
    // `autrePlage` est l'indice de la plage proposée (null si oui).
    public Task<MaCompetition> RepondreHeureAsync(bool oui, int? autrePlage) =>
        Envoyer<MaCompetition>(HttpMethod.Post, "moi/competition/heure",
            new { reponse = oui ? "oui" : "autre", autrePlage });

    // On pige une case ; la compétition mise à jour revient.
    public Task<MaCompetition> PigerAsync(int caseChoisie) =>
        Envoyer<MaCompetition>(HttpMethod.Post, "moi/competition/pige", new { @case = caseChoisie });

    // L'équipe remplace un titulaire.
    public Task<MaCompetition> RemplacerAsync(long titulaireId, long remplacantId) =>
        Envoyer<MaCompetition>(HttpMethod.Post, "moi/competition/remplacements",
            new { titulaireId, remplacantId });

    /// <summary>
    /// Keyed only by the starter's id, the same titulaireId that was sent when the replacement was
    /// made.
    /// </summary>
    public Task<MaCompetition> AnnulerRemplacementAsync(long titulaireId) =>
        Envoyer<MaCompetition>(HttpMethod.Delete, $"moi/competition/remplacements/{titulaireId}");

    /// <summary>
    /// The cup name goes through E into the path, and semaine, when given, goes into the query.
    /// </summary>
    public Task<TableauCup> TableauAsync(string cup, string? semaine = null) =>
        Envoyer<TableauCup>(HttpMethod.Get, $"cups/{E(cup)}/tableau" + Q(("semaine", semaine)));

    /// <summary>
    /// All three filters are optional. For example, cup "x" with saison 2 and no trimestre passes
    /// the trimestre pair as null.
    /// </summary>
    public Task<ClassementCup> ClassementAsync(string? cup = null, int? saison = null, int? trimestre = null) =>
        Envoyer<ClassementCup>(HttpMethod.Get, "classement" + Q(("cup", cup), ("saison", saison), ("trimestre", trimestre)));

    // Le classement annuel.
    public Task<ClassementAnnuel> ClassementAnnuelAsync(string? cup = null, int? saison = null) =>
        Envoyer<ClassementAnnuel>(HttpMethod.Get, "classement/annuel" + Q(("cup", cup), ("saison", saison)));

    // Le classement individuel des joueurs.
    public Task<ClassementJoueurs> ClassementJoueursAsync(string? cup = null, int? saison = null, int? trimestre = null) =>
        Envoyer<ClassementJoueurs>(HttpMethod.Get, "classement/joueurs" + Q(("cup", cup), ("saison", saison), ("trimestre", trimestre)));

    /// <summary>
    /// Unlike TableauAsync, the cup goes in the query string, not in the path.
    /// </summary>
    public Task<TournoiSaisonCup> TournoiSaisonAsync(string cup) =>
        Envoyer<TournoiSaisonCup>(HttpMethod.Get, "tournois-saison" + Q(("cup", cup)));

    // LES ARCHIVES — chaque semaine des cups.
    public Task<IReadOnlyList<SemaineArchive>> ArchivesAsync() =>
        Envoyer<IReadOnlyList<SemaineArchive>>(HttpMethod.Get, "archives");

    /// <summary>
    /// The week goes through E before forming the last path segment.
    /// </summary>
    public Task<DetailArchive> ArchiveAsync(string semaine) =>
        Envoyer<DetailArchive>(HttpMethod.Get, $"archives/{E(semaine)}");

    public Task<IReadOnlyList<CupEnDirect>> EvenementAsync() =>
        Envoyer<IReadOnlyList<CupEnDirect>>(HttpMethod.Get, "evenement");

    public Task<MonEvenement> MonEvenementAsync() =>
        Envoyer<MonEvenement>(HttpMethod.Get, "moi/evenement");

    /// <summary>
    /// aviserEquipe true sends choix "aide", and false sends "avise".
    /// </summary>
    public Task<MessageServeur> RepondreAppelAsync(bool aviserEquipe) =>
        Envoyer<MessageServeur>(HttpMethod.Post, "moi/evenement/appel",
            new { choix = aviserEquipe ? "aide" : "avise" });

    /// <summary>
    /// The cup name, the tour and the idx numbers go together in the body.
    /// </summary>
    public Task<MessageServeur> SignalerPartieAsync(string cup, int tour, int idx) =>
        Envoyer<MessageServeur>(HttpMethod.Post, "moi/evenement/partie", new { cup, tour, idx });

    /// <summary>
    /// The answer travels in the body as accepter, not as a route segment as in the other answer
    /// calls.
    /// </summary>
    public Task RepondreDemandeRemplacementAsync(long id, bool accepter) =>
        Envoyer(HttpMethod.Post, $"moi/evenement/demandes-remplacement/{id}", new { accepter });

    // --- LA SÉLECTION des champions avant une partie ---------------------

    public Task<Selection> SelectionAsync(string code) =>
        Envoyer<Selection>(HttpMethod.Get, $"selections/{E(code)}");

    /// <summary>
    /// The code goes through E into the path and the champion name goes in the body. Every
    /// selection call returns the updated Selection.
    /// </summary>
    public Task<Selection> RetenirChampionAsync(string code, string champion) =>
        Envoyer<Selection>(HttpMethod.Post, $"selections/{E(code)}/retenir", new { champion });

    // champion = null déverrouille.
    public Task<Selection> VerrouillerAsync(string code, string? champion) =>
        Envoyer<Selection>(HttpMethod.Post, $"selections/{E(code)}/verrouiller", new { champion = champion ?? "" });

    /// <summary>
    /// cote is a string sent in the body next to the champion and the skin number.
    /// </summary>
    public Task<Selection> ChoisirSkinAsync(string code, string cote, string champion, int skin) =>
        Envoyer<Selection>(HttpMethod.Post, $"selections/{E(code)}/skin",
            new { cote, champion, skin });

    // L'équipe exige (ou libère) le skin classique de son champion.
    public Task<Selection> ExigerClassiqueAsync(string code, string cote, string champion, bool exige) =>
        Envoyer<Selection>(HttpMethod.Post, $"selections/{E(code)}/classique",
            new { cote, champion, exige });

    // Attribue un champion à un joueur.
    public Task<Selection> AttribuerChampionAsync(string code, string cote, string champion, long joueurId) =>
        Envoyer<Selection>(HttpMethod.Post, $"selections/{E(code)}/joueur",
            new { cote, champion, joueurId });

    // Valide la sélection d'un côté.
    public Task<Selection> PretAsync(string code, string cote) =>
        Envoyer<Selection>(HttpMethod.Post, $"selections/{E(code)}/pret", new { cote });

    // --- LES SCRIMS ------------------------------------------------------
    //
    // Un scrim est publié par une équipe ; une autre le réserve, puis
    // le vainqueur est saisi.

    public Task<IReadOnlyList<Scrim>> ScrimsAsync(
        string etat = "ouvert", bool miennes = false) =>
        Envoyer<IReadOnlyList<Scrim>>(HttpMethod.Get,
            "scrims" + Q(("etat", etat), ("miennes", miennes ? "true" : null)));

    /// <summary>
    /// Every scrim call returns a Scrim, except the ranking, which returns ranking lines.
    /// </summary>
    public Task<Scrim> ScrimAsync(long id) =>
        Envoyer<Scrim>(HttpMethod.Get, $"scrims/{id}");

    public Task<Scrim> PublierScrimAsync(NouveauScrim s) =>
        Envoyer<Scrim>(HttpMethod.Post, "scrims", s);

    /// <summary>
    /// Reserving and cancelling post with no body, with the scrim id in the path.
    /// </summary>
    public Task<Scrim> ReserverScrimAsync(long id) =>
        Envoyer<Scrim>(HttpMethod.Post, $"scrims/{id}/reserver");

    public Task<Scrim> AnnulerScrimAsync(long id) =>
        Envoyer<Scrim>(HttpMethod.Post, $"scrims/{id}/annuler");

    // Le vainqueur, saisi après coup.
    public Task<Scrim> ResultatScrimAsync(long id, long gagnantId) =>
        Envoyer<Scrim>(HttpMethod.Post, $"scrims/{id}/resultat", new { gagnantId });

    /// <summary>
    /// PUT with nom and motDePasse, the latter possibly null, and returns the updated scrim.
    /// </summary>
    public Task<Scrim> PartieScrimAsync(long id, string nom, string? motDePasse) =>
        Envoyer<Scrim>(HttpMethod.Put, $"scrims/{id}/partie", new { nom, motDePasse });

    public Task<IReadOnlyList<LigneClassementScrim>> ClassementScrimsAsync() =>
        Envoyer<IReadOnlyList<LigneClassementScrim>>(HttpMethod.Get, "scrims/classement");

    // Recherches : les offres publiées par les joueurs et les équipes.
    public Task<IReadOnlyList<Recherche>> RecherchesAsync() =>
        Envoyer<IReadOnlyList<Recherche>>(HttpMethod.Get, "recherches");

    public Task<Recherche> PublierRechercheAsync(NouvelleRecherche r) =>
        Envoyer<Recherche>(HttpMethod.Post, "recherches", r);

    /// <summary>
    /// The body holds only poste, and the updated listing comes back.
    /// </summary>
    public Task<Recherche> RepondreRechercheAsync(long id, string poste) =>
        Envoyer<Recherche>(HttpMethod.Post, $"recherches/{id}/repondre", new { poste });

    public Task FermerRechercheAsync(long id) =>
        Envoyer(HttpMethod.Post, $"recherches/{id}/fermer");

    // Les équipes qui recrutent.
    public Task<IReadOnlyList<EquipeQuiCherche>> EquipesQuiCherchentAsync() =>
        Envoyer<IReadOnlyList<EquipeQuiCherche>>(HttpMethod.Get, "equipes/qui-cherchent");

    // Le bassin : les joueurs qui s'offrent, qu'une équipe peut prendre.
    public Task<IReadOnlyList<OffreBassin>> BassinAsync(string sorte) =>
        Envoyer<IReadOnlyList<OffreBassin>>(HttpMethod.Get, "bassin" + Q(("sorte", sorte)));

    public Task<OffreBassin> OffrirAuBassinAsync(NouvelleOffreBassin o) =>
        Envoyer<OffreBassin>(HttpMethod.Post, "bassin", o);

    /// <summary>
    /// Withdraws the caller's own offer through the fixed bassin/moi route, so no id is needed.
    /// </summary>
    public Task RetirerDuBassinAsync() =>
        Envoyer(HttpMethod.Delete, "bassin/moi");

    /// <summary>
    /// For offer id, true posts to .../prendre and false to .../liberer.
    /// </summary>
    public Task PrendreDuBassinAsync(long id, bool prendre) =>
        Envoyer(HttpMethod.Post, $"bassin/{id}/{(prendre ? "prendre" : "liberer")}");

    // --- AIDE & Retours --------------------------------------------------

    public Task<IReadOnlyList<ArticleResume>> AideAsync() =>
        Envoyer<IReadOnlyList<ArticleResume>>(HttpMethod.Get, "aide");

    /// <summary>
    /// The slug goes through E before entering the path.
    /// </summary>
    public Task<Article> ArticleAsync(string slug) =>
        Envoyer<Article>(HttpMethod.Get, $"aide/{E(slug)}");

    /// <summary>
    /// A null list from Envoyer becomes an empty one through ??, so callers get a list instead of
    /// null. The other list reads return whatever Envoyer gives.
    /// </summary>
    public async Task<IReadOnlyList<SorteRetour>> SortesRetourAsync() =>
        await Envoyer<IReadOnlyList<SorteRetour>>(HttpMethod.Get, "retours/sortes") ?? [];
}
