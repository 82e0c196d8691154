using System.Net.Http;
using System.Text.Json;

namespace garnevan.sydario.com.Services.Api;

public sealed partial class ApiBriberixHttp
{
    /* ---------- Messagerie ---------- */

    /// <summary>Marque la conversation lue.</summary>
    public Task MarquerMessagesLusAsync(long membre) =>
        Envoyer(HttpMethod.Post, $"messages/avec/{membre}/lu", new { });

    /// <summary>Bloque ou débloque la conversation.</summary>
    public Task BloquerMessagesAsync(long membre, bool bloque) =>
        Envoyer(HttpMethod.Put, $"messages/avec/{membre}/bloque", new { bloque });

    /// <summary>Supprime SA conversation.</summary>
    public Task SupprimerConversationAsync(long membre) =>
        Envoyer(HttpMethod.Delete, $"messages/avec/{membre}");

    /// <summary>Supprime un message.</summary>
    public Task SupprimerMessageAsync(long id) =>
        Envoyer(HttpMethod.Delete, $"messages/{id}");

    /// <summary>Signale un message pour modération.</summary>
    public Task SignalerMessageAsync(long id, string texte, string raison) =>
        Envoyer(HttpMethod.Post, $"messages/{id}/signaler", new { texte, raison });

    /// <summary>Réglage global de la messagerie.</summary>
    public Task ReglerMessagerieAsync(string qui) =>
        Envoyer(HttpMethod.Put, "messages/reglages", new { qui });

    /* ---------- Manager d'équipe ---------- */

    /// <summary>Invite un joueur.</summary>
    public Task InviterManagerAsync(long equipe, string joueur) =>
        Envoyer(HttpMethod.Post, $"equipes/{equipe}/managers", new { joueur });

    /// <summary>Annule une invitation.</summary>
    public Task AnnulerInvitationManagerAsync(long equipe, long joueur) =>
        Envoyer(HttpMethod.Delete, $"equipes/{equipe}/managers/invitations/{joueur}");

    /// <summary>Retire un manager.</summary>
    public Task RetirerManagerAsync(long equipe, long joueur) =>
        Envoyer(HttpMethod.Delete, $"equipes/{equipe}/managers/{joueur}");

    /// <summary>Remplace un joueur.</summary>
    public Task RemplacementAsync(long equipe, long sortant, long entrant) =>
        Envoyer(HttpMethod.Post, $"equipes/{equipe}/remplacement",
            new { sortant, entrant });

    /// <summary>Le pupitre manager.</summary>
    public Task<System.Collections.Generic.IReadOnlyList<SuiviEquipe>> SuiviManagerAsync() =>
        Envoyer<System.Collections.Generic.IReadOnlyList<SuiviEquipe>>(
            HttpMethod.Get, "manager/equipes");

    /// <summary>Relance un joueur.</summary>
    public Task RelancerJoueurAsync(long equipe, long joueur) =>
        Envoyer(HttpMethod.Post, $"manager/equipes/{equipe}/relancer",
            new { joueur });

    /* ---------- Admin lourd ---------- */

    /// <summary>Ajoute un joueur (ou un staff) à une équipe par son pseudo.</summary>
    public Task AjouterMembreAdminAsync(long equipe, string joueur, string role) =>
        Envoyer(HttpMethod.Post, $"admin/equipes/{equipe}/membres",
            new { joueur, role });

    /* ---------- Organisations & fondateurs ---------- */

    /// <summary>Crée une équipe.</summary>
    public Task<EquipeCreeManager> CreerEquipeManagerAsync(string nom, string tag,
        string description) =>
        Envoyer<EquipeCreeManager>(HttpMethod.Post, "equipes",
            new { nom, tag, description, joueurBriberix = true });

    /// <summary>Le statut « fondateur » (null sans droit).</summary>
    public Task<MonFondateur?> FondateurAsync() =>
        Envoyer<MonFondateur?>(HttpMethod.Get, "moi/fondateur");

    /// <summary>Le fondateur crée sa première organisation.</summary>
    public Task<MonFondateur> CreerOrganisationFondateurAsync(string nom, string tag,
        string? description) =>
        Envoyer<MonFondateur>(HttpMethod.Post, "moi/fondateur/organisation",
            new { nom, tag, description });

    /// <summary>Obtient le lien pour lier le compte Discord du fondateur.</summary>
    public async Task<string> LienDiscordFondateurAsync()
    {
        // The empty object still sends a JSON body with this POST. The response is read as a loose
        // JSON object rather than a typed model, so only its "url" field is used.
        var reponse = await Envoyer<System.Text.Json.Nodes.JsonObject>(
            HttpMethod.Post, "moi/fondateur/discord", new { });
        // If there is no response body or no "url" key, this returns null instead of throwing.
        // ConnecterStripeOrgAsync falls back to "" in the same case, so callers of the two methods
        // must check for different values. If "url" holds a value that is not a string, the
        // explicit conversion throws.
        return (string?)reponse?["url"];
    }

    /// <summary>Les demandes de statut d'aidant en attente.</summary>
    public Task<AidantsAdmin> AidantsAdminAsync() =>
        Envoyer<AidantsAdmin>(HttpMethod.Get, "admin/aidants");

    /// <summary>Accorde ou refuse une demande d'aidant.</summary>
    public Task DeciderAidantAsync(long joueur, bool accepte) =>
        Envoyer(HttpMethod.Post, $"admin/aidants/{joueur}", new { accepte });

    /// <summary>Fixe les rôles d'un membre.</summary>
    public Task<RolesMembre> RolesMembreAdminAsync(string membre, System.Collections.Generic.IReadOnlyList<string> roles) =>
        Envoyer<RolesMembre>(HttpMethod.Post, $"admin/membres/{System.Uri.EscapeDataString(membre)}/roles",
            new { roles });

    /// <summary>Retire le lien Discord du fondateur.</summary>
    public Task DelierDiscordFondateurAsync() =>
        Envoyer(HttpMethod.Delete, "moi/fondateur/discord");

    /* ---------- Matchs en cours ---------- */

    /// <summary>Mes matchs en cours.</summary>
    public Task<MesMatchsEnCours> MesMatchsEnCoursAsync() =>
        Envoyer<MesMatchsEnCours>(HttpMethod.Get, "moi/matchs-en-cours");

    /// <summary>Les matchs en direct ; <paramref name="sorte"/> filtre la liste.</summary>
    public Task<System.Collections.Generic.IReadOnlyList<MatchEnDirect>> MatchsEnDirectAsync(
        string? sorte = null) =>
        Envoyer<System.Collections.Generic.IReadOnlyList<MatchEnDirect>>(HttpMethod.Get,
            "matchs-en-direct" + Q(("sorte", sorte)));

    /// <summary>Signale un match.</summary>
    public Task SignalerAsync(NouveauSignalement s) =>
        Envoyer(HttpMethod.Post, "signalements", s);

    /// <summary>Mes signalements.</summary>
    public Task<System.Collections.Generic.IReadOnlyList<SignalementMatch>> MesSignalementsAsync() =>
        Envoyer<System.Collections.Generic.IReadOnlyList<SignalementMatch>>(
            HttpMethod.Get, "moi/signalements");

    /* ---------- Admin des signalements & recherche ---------- */

    /// <summary>La file des signalements.</summary>
    public Task<System.Collections.Generic.IReadOnlyList<SignalementMatch>> SignalementsAdminAsync() =>
        Envoyer<System.Collections.Generic.IReadOnlyList<SignalementMatch>>(HttpMethod.Get,
            "admin/signalements");

    /// <summary>Traite un signalement.</summary>
    public Task DeciderSignalementAsync(long id, string statut, string? decision) =>
        Envoyer(HttpMethod.Post, $"admin/signalements/{id}", new { statut, decision });

    /// <summary>Recherche de joueurs.</summary>
    public Task<System.Collections.Generic.IReadOnlyList<JoueurResume>> RechercheJoueursAdminAsync(string q) =>
        Envoyer<System.Collections.Generic.IReadOnlyList<JoueurResume>>(HttpMethod.Get,
            "admin/recherche" + Q(("type", "joueur"), ("q", q)));

    /// <summary>Recherche d'organisations.</summary>
    public Task<System.Collections.Generic.IReadOnlyList<OrganisationTrouvee>> RechercheOrganisationsAdminAsync(
        string q) =>
        Envoyer<System.Collections.Generic.IReadOnlyList<OrganisationTrouvee>>(HttpMethod.Get,
            "admin/recherche" + Q(("type", "organisation"), ("q", q)));

    /// <summary>Liste des organisations.</summary>
    public Task<System.Collections.Generic.IReadOnlyList<OrganisationListe>> OrganisationsListeAdminAsync() =>
        Envoyer<System.Collections.Generic.IReadOnlyList<OrganisationListe>>(HttpMethod.Get,
            "admin/organisations/liste");

    /* ---------- Accès à l'application (mode privé) ---------- */

    /// <summary>Change le mode d'accès et la liste. Null = inchangé.</summary>
    public Task<AccesApp> ChangerAccesAppAsync(bool? restreint = null, string? ajouter = null,
        long? retirer = null) =>
        Envoyer<AccesApp>(HttpMethod.Put, "admin/app/acces",
            new { restreint, ajouter, retirer });

    /* ---------- Factures ---------- */

    /// <summary>Mes factures.</summary>
    public Task<MesFactures> FacturesAsync() =>
        Envoyer<MesFactures>(HttpMethod.Get, "moi/factures");

    /// <summary>La facture en PDF.</summary>
    public async Task<byte[]> PdfFactureAsync(long id, string code, string? motDePasse) =>
        await Charger(HttpMethod.Post, $"moi/factures/{id}/pdf", new { code, motDePasse })
        ?? Array.Empty<byte>();

    /* ---------- Famille & gabarits d'images ---------- */

    /// <summary>Ma place de famille et mes dérogations.</summary>
    public Task<EtatFamille> FamilleAsync() =>
        Envoyer<EtatFamille>(HttpMethod.Get, "moi/famille");

    /// <summary>Demande un accès famille.</summary>
    public Task<EtatFamille> DemanderPlaceFamilleAsync(string? raison) =>
        Envoyer<EtatFamille>(HttpMethod.Post, "moi/famille/demande", new { raison });

    /// <summary>Les limites des images.</summary>
    public Task<LimitesImages> LimitesImagesAsync() =>
        Envoyer<LimitesImages>(HttpMethod.Get, "images/limites");

    /// <summary>Mes images.</summary>
    public async Task<System.Collections.Generic.IReadOnlyDictionary<string, string>> MesImagesAsync() =>
        await Envoyer<System.Collections.Generic.Dictionary<string, string>>(
            HttpMethod.Get, "moi/images") ?? new System.Collections.Generic.Dictionary<string, string>();

    /// <summary>Envoie les images d'une page en multipart.</summary>
    public async Task<System.Collections.Generic.IReadOnlyDictionary<string, string>> EnvoyerImagesAsync(
        string cible, string? slug, System.Collections.Generic.IReadOnlyList<FichierImage> fichiers,
        System.Collections.Generic.IReadOnlyList<string> retirer)
    {
        // Disposing the multipart content also disposes every part added to it, including each
        // ByteArrayContent and the "retirer" StringContent. That is why the parts are never
        // disposed on their own. The content must stay alive until the awaited send finishes,
        // which the using declaration ensures.
        using var contenu = new MultipartFormDataContent();
        foreach (var f in fichiers)
            contenu.Add(new ByteArrayContent(f.Contenu), f.Champ, f.Nom);
        // The names to remove travel as one comma-joined field: ["a", "b"] is sent as "a,b". An
        // empty list still adds the "retirer" part, with an empty value, so the field is always
        // present even when only uploading. File parts come before it, in the order of the list,
        // each under its own Champ field name with Nom as the file name.
        contenu.Add(new StringContent(string.Join(",", retirer)), "retirer");
        // "moi" maps to the same route that MesImagesAsync reads. Any other target is used as a
        // raw path prefix, and only the slug is escaped through E. A null slug becomes "", which
        // produces a route like "cible//images".
        string route = cible == "moi" ? "moi/images"
            : cible + "/" + E(slug ?? "") + "/images";
        // The body argument is null so the multipart content is what gets sent. A null result
        // becomes an empty dictionary, so callers never receive null.
        return await Envoyer<System.Collections.Generic.Dictionary<string, string>>(
            HttpMethod.Post, route, null, contenu) ?? new System.Collections.Generic.Dictionary<string, string>();
    }

    /* ---------- Vidéos & rediffusions ---------- */

    /// <summary>Identifiant d'un match pour les routes vidéos.</summary>
    private static string M(string cup, int tour, int idx) =>
        $"evenement/matchs/{E(cup)}/{tour}/{idx}";

    /// <summary>Les matchs enregistrés de la semaine.</summary>
    public Task<Page<Rediffusion>> RediffusionsAsync(string cup, string semaine, string? curseur = null) =>
        Envoyer<Page<Rediffusion>>(HttpMethod.Get,
            "rediffusions" + Q(("cup", cup), ("semaine", semaine), ("curseur", curseur)));

    /// <summary>L'enregistrement et les liens d'un match.</summary>
    public Task<VideosMatch> VideosMatchAsync(string cup, int tour, int idx) =>
        Envoyer<VideosMatch>(HttpMethod.Get, M(cup, tour, idx) + "/videos");

    /// <summary>Déclare qu'un match est enregistré, à tel endroit.</summary>
    public Task<VideosMatch> EnregistrerMatchAsync(string cup, int tour, int idx, string place) =>
        Envoyer<VideosMatch>(HttpMethod.Post, M(cup, tour, idx) + "/enregistrement", new { place });

    /// <summary>Revient sur la déclaration d'enregistrement.</summary>
    public Task<VideosMatch> AnnulerEnregistrementAsync(string cup, int tour, int idx) =>
        Envoyer<VideosMatch>(HttpMethod.Delete, M(cup, tour, idx) + "/enregistrement");

    /// <summary>Ajoute un lien vidéo à un match.</summary>
    public Task<VideosMatch> LierVideoAsync(string cup, int tour, int idx, NouvelleVideo video) =>
        Envoyer<VideosMatch>(HttpMethod.Post, M(cup, tour, idx) + "/videos", video);

    /// <summary>Commence l'envoi d'une vidéo.</summary>
    public Task<EnvoiVideo> CommencerEnvoiVideoAsync(string cup, int tour, int idx, DebutEnvoiVideo envoi) =>
        Envoyer<EnvoiVideo>(HttpMethod.Post, M(cup, tour, idx) + "/videos/envoi", envoi);

    /// <summary>Termine l'envoi d'une vidéo.</summary>
    public Task<VideoEnvoyee> TerminerEnvoiVideoAsync(string id, string video) =>
        Envoyer<VideoEnvoyee>(HttpMethod.Post, "videos/envoi/" + E(id) + "/fin",
            new { video });

    /// <summary>Mes vidéos.</summary>
    public Task<MesVideos> MesVideosAsync() =>
        Envoyer<MesVideos>(HttpMethod.Get, "moi/videos");

    /* ---------- Infolettres ---------- */

    /// <summary>Les infolettres.</summary>
    public async Task<System.Collections.Generic.IReadOnlyList<InfolettreResume>> InfolettresAsync() =>
        await Envoyer<System.Collections.Generic.IReadOnlyList<InfolettreResume>>(HttpMethod.Get, "infolettres")
        ?? System.Array.Empty<InfolettreResume>();

    /// <summary>Une infolettre complète.</summary>
    public Task<Infolettre> InfolettreAsync(string slug) =>
        Envoyer<Infolettre>(HttpMethod.Get, "infolettres/" + E(slug));

    /* ---------- Comptes liés ---------- */

    /// <summary>Mes comptes liés.</summary>
    public Task<ComptesLies> ComptesLiesAsync() =>
        Envoyer<ComptesLies>(HttpMethod.Get, "moi/comptes-lies");

    /// <summary>Lie un autre compte.</summary>
    public Task<ComptesLies> LierCompteAsync(string jetonAutre, string? sorte, string? note) =>
        Envoyer<ComptesLies>(HttpMethod.Post, "moi/comptes-lies",
            new { jetonAutre, sorte, note });

    /// <summary>Délie un de mes comptes.</summary>
    public Task<ComptesLies> DelierCompteAsync(long userId) =>
        Envoyer<ComptesLies>(HttpMethod.Delete, $"moi/comptes-lies/{userId}");

    /// <summary>Crée un compte secondaire.</summary>
    public Task CreerCompteSecondaireAsync(string nomUtilisateur, string? courriel) =>
        Envoyer(HttpMethod.Post, "moi/comptes-secondaires",
            new { nomUtilisateur, courriel });

    /// <summary>Confirme le compte secondaire avec le code reçu.</summary>
    public Task<ReponseConnexion> ConfirmerCompteSecondaireAsync(string code, string motDePasse) =>
        Envoyer<ReponseConnexion>(HttpMethod.Post, "moi/comptes-secondaires/confirmer",
            new { code, motDePasse });

    /* ---------- Compte ---------- */

    /// <summary>L'export de mes données.</summary>
    public async Task<byte[]> MesDonneesAsync() =>
        await Charger(HttpMethod.Get, "moi/donnees") ?? System.Array.Empty<byte>();

    /// <summary>Supprime mon compte.</summary>
    public Task SupprimerMonCompteAsync(string? motDePasse) =>
        Envoyer(HttpMethod.Delete, "moi", new { motDePasse });

    /* ---------- Listes d'amis ---------- */

    /// <summary>Mes listes d'amis.</summary>
    public Task<MesListes> ListesAmisAsync() =>
        Envoyer<MesListes>(HttpMethod.Get, "moi/listes");

    /// <summary>Crée une liste d'amis.</summary>
    public Task CreerListeAmisAsync(string nom, string couleur) =>
        Envoyer(HttpMethod.Post, "moi/listes", new { nom, couleur });

    /// <summary>Modifie une liste (nom, couleur, position — champs omis inchangés).</summary>
    public Task ModifierListeAmisAsync(long id, string? nom = null, string? couleur = null,
        int? position = null) =>
        Envoyer(HttpMethod.Patch, $"moi/listes/{id}", new { nom, couleur, position });

    /// <summary>Supprime une liste.</summary>
    public Task SupprimerListeAmisAsync(long id) =>
        Envoyer(HttpMethod.Delete, $"moi/listes/{id}");

    /// <summary>Ajoute un joueur à la liste.</summary>
    public Task AjouterAListeAmisAsync(long id, string riotId) =>
        Envoyer(HttpMethod.Post, $"moi/listes/{id}/amis", new { riotId });

    /// <summary>Retire un joueur de la liste.</summary>
    public Task RetirerDeListeAmisAsync(long id, string riotId) =>
        Envoyer(HttpMethod.Delete, $"moi/listes/{id}/amis/{E(riotId)}");

    /// <summary>Crée une équipe sans capitaine.</summary>
    public Task<EquipeSansCapitaine> CreerEquipeSansCapitaineAsync(
        NouvelleEquipeSansCapitaine equipe) =>
        Envoyer<EquipeSansCapitaine>(HttpMethod.Post, "equipes/sans-capitaine", equipe);

    /// <summary>Mes équipes sans capitaine.</summary>
    public async Task<System.Collections.Generic.IReadOnlyList<EquipeSansCapitaine>> MesEquipesSansCapitaineAsync() =>
        await Envoyer<System.Collections.Generic.IReadOnlyList<EquipeSansCapitaine>>(
            HttpMethod.Get, "moi/equipes-sans-capitaine") ?? System.Array.Empty<EquipeSansCapitaine>();

    /// <summary>Supprime une de mes équipes sans capitaine.</summary>
    public Task SupprimerEquipeSansCapitaineAsync(long id) =>
        Envoyer(HttpMethod.Delete, $"moi/equipes-sans-capitaine/{id}");

    /// <summary>Aperçu public de comptes par jetons.</summary>
    public async Task<System.Collections.Generic.IReadOnlyList<ApercuCompte>> ApercusComptesAsync(
        System.Collections.Generic.IReadOnlyList<string> jetons) =>
        await Envoyer<System.Collections.Generic.IReadOnlyList<ApercuCompte>>(
            HttpMethod.Post, "comptes/apercus", new { jetons })
        ?? System.Array.Empty<ApercuCompte>();

    /* ---------- Tournois d'organisation ---------- */

    /// <summary>Change les réglages d'un tournoi d'organisation.</summary>
    public Task ChangerReglagesTournoiOrgAsync(long id, ReglagesTournoiOrg reglages) =>
        Envoyer(HttpMethod.Put, $"tournois-org/{id}/reglages", reglages);
}
