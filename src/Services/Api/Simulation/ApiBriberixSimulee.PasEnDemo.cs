/*
 * Implements the client API contract for a simulated session, answering each call locally instead
 * of making a request. Most members return a faulted task that carries the exception built by
 * PasEnDemo(), so the failure only surfaces when the caller awaits. Listing calls return empty
 * collections, the client-game upload reports zero counts, and tournament registration forwards to
 * InscrireTournoiOrgAsync. Invoices are assembled from the in-memory _factures list and _m through
 * Faire. Every coaching member hands off to AuServeur with the "coaching" key, so those calls
 * share one outcome whatever arguments they receive.
 */
using Microsoft.AspNetCore.Components.Forms;

namespace garnevan.sydario.com.Services.Api.Simulation;

public sealed partial class ApiBriberixSimulee : IApiBriberix
{
    /// <summary>
    /// Task.FromException builds an already-faulted task, so PasEnDemo() runs at call time and a
    /// fresh exception is made on every call. Nothing is thrown synchronously; the caller sees it
    /// only when awaiting or inspecting the task. The organisation id is never read, so every
    /// organisation gets the same result.
    /// </summary>
    public Task<TitresDiscord> TitresDiscordAsync(long organisationId)
        => Task.FromException<TitresDiscord>(PasEnDemo());
    /// <summary>
    /// The server and role list are discarded without being checked, so a null or empty roles list
    /// faults exactly like a filled one.
    /// </summary>
    public Task<TitresDiscord> ReglerTitresDiscordAsync(long organisationId, string serveur, IReadOnlyList<string> roles)
        => Task.FromException<TitresDiscord>(PasEnDemo());
    public Task SynchroniserTitresDiscordAsync(long organisationId)
        => Task.FromException(PasEnDemo());

    /// <summary>
    /// The amount in cents is never validated; zero, negative or huge values all produce the same
    /// faulted ResultatAchat task, and no purchase state is touched.
    /// </summary>
    public Task<ResultatAchat> DonOrganismeAsync(long id, int montantCents)
        => Task.FromException<ResultatAchat>(PasEnDemo());

    public Task PostulerAsync(CandidatureEmploi c) => Task.FromException(PasEnDemo());

    /// <summary>
    /// The donation object is ignored, including when it is null, so the caller cannot tell a
    /// malformed donation from a well-formed one here.
    /// </summary>
    public Task<ResultatAchat> DonnerBoursesAsync(NouveauDon don)
        => Task.FromException<ResultatAchat>(PasEnDemo());

    /// <summary>
    /// The default page of 1 has no effect; any page number yields the same faulted task rather
    /// than an empty register.
    /// </summary>
    public Task<RegistreDons> RegistreDonsAsync(int page = 1)
        => Task.FromException<RegistreDons>(PasEnDemo());

    /// <summary>
    /// The image argument is never opened or read, so no stream it may hold is consumed or disposed
    /// by this method.
    /// </summary>
    public Task EnvoyerBanniereIronmanAsync(long id, FichierImage fichier)
        => Task.FromException(PasEnDemo());
    public Task RetirerIronmanAsync(long id)
        => Task.FromException(PasEnDemo());
    /// <summary>
    /// Even the bool result is never produced; awaiting this throws instead of returning false, so
    /// callers that branch on the flag must catch the exception.
    /// </summary>
    public Task<bool> AnnulerPaiementIronmanAsync(long id, long entree)
        => Task.FromException<bool>(PasEnDemo());
    public Task SupprimerIronmanAsync(long id)
        => Task.FromException(PasEnDemo());
    /// <summary>
    /// Quantity, anonymity, name and message are all ignored; a quantity of zero or below faults
    /// the same way as a valid order.
    /// </summary>
    public Task<ResultatAchat> OffrirBilletsIronmanAsync(long id, int quantite, bool anonyme, string? nom, string? message)
        => Task.FromException<ResultatAchat>(PasEnDemo());
    public Task<string> DemanderBilletOffertAsync(long id)
        => Task.FromException<string>(PasEnDemo());
    public Task RetirerDemandeBilletOffertAsync(long id)
        => Task.FromException(PasEnDemo());
    /// <summary>
    /// The action string is not matched against any known value, so an unknown action and a valid
    /// one behave identically.
    /// </summary>
    public Task GererIronmanAsync(long id, string action)
        => Task.FromException(PasEnDemo());

    public Task<IronmanJoueur> IronmanJoueurAsync(string nom)
        => Task.FromException<IronmanJoueur>(PasEnDemo());

    /// <summary>
    /// Unlike its neighbours this completes successfully with zero counts, so an uploading caller
    /// proceeds without an exception. The JSON batch is discarded unread, whatever its size or
    /// content.
    /// </summary>
    public Task<EnvoiPartiesClient> EnvoyerPartiesClientAsync(System.Text.Json.Nodes.JsonObject lot)
        => Task.FromResult(new EnvoiPartiesClient(0, 0, 0));

    /// <summary>
    /// The group name is ignored, so callers get no confirmation string even for the current group.
    /// </summary>
    public Task<string> ChangerGroupeInscriptionsAsync(string groupe)
        => Task.FromException<string>(PasEnDemo());

    /// <summary>
    /// The friend-list members below fault on every call; creating, renaming, reordering or editing
    /// membership therefore leaves nothing to read back, and ListesAmisAsync faults as well.
    /// </summary>
    public Task<MesListes> ListesAmisAsync() => Task.FromException<MesListes>(PasEnDemo());
    public Task CreerListeAmisAsync(string nom, string? couleur) => Task.FromException(PasEnDemo());
    /// <summary>
    /// All optional fields default to null, but whether zero, one or all are supplied, the result
    /// is the same faulted task.
    /// </summary>
    public Task ModifierListeAmisAsync(long id, string? nom = null, string? couleur = null, int? position = null)
        => Task.FromException(PasEnDemo());
    public Task SupprimerListeAmisAsync(long id) => Task.FromException(PasEnDemo());
    public Task AjouterAListeAmisAsync(long id, string riotId) => Task.FromException(PasEnDemo());
    public Task RetirerDeListeAmisAsync(long id, string riotId) => Task.FromException(PasEnDemo());

    /// <summary>
    /// Creation faults, while the listing below succeeds, so a create-then-list sequence ends with
    /// the create throwing and the list empty.
    /// </summary>
    public Task<EquipeSansCapitaine> CreerEquipeSansCapitaineAsync(NouvelleEquipeSansCapitaine equipe)
        => Task.FromException<EquipeSansCapitaine>(PasEnDemo());

    /// <summary>
    /// The collection expression [] yields an empty list typed as IReadOnlyList, so callers can
    /// enumerate or check Count without a null test.
    /// </summary>
    public Task<IReadOnlyList<EquipeSansCapitaine>> MesEquipesSansCapitaineAsync()
        => Task.FromResult<IReadOnlyList<EquipeSansCapitaine>>([]);

    public Task SupprimerEquipeSansCapitaineAsync(long id)
        => Task.FromException(PasEnDemo());

    /// <summary>
    /// The result is empty regardless of how many tokens are passed, so a caller pairing results
    /// with tokens by index gets no entries and must not assume equal lengths.
    /// </summary>
    public Task<IReadOnlyList<ApercuCompte>> ApercusComptesAsync(IReadOnlyList<string> jetons)
        => Task.FromResult<IReadOnlyList<ApercuCompte>>([]);

    public Task ChangerReglagesTournoiOrgAsync(long id, ReglagesTournoiOrg reglages)
        => Task.FromException(PasEnDemo());

    /// <summary>
    /// The card catalogue faults, and so do the deck, game-recording and summary calls that follow;
    /// none of their arguments are read.
    /// </summary>
    public Task<System.Text.Json.Nodes.JsonObject> CatalogueCartesAsync()
        => Task.FromException<System.Text.Json.Nodes.JsonObject>(PasEnDemo());

    public Task<DeckCartes> DeckCartesAsync(string nom)
        => Task.FromException<DeckCartes>(PasEnDemo());

    /// <summary>
    /// The opponent, win flag and turn count are discarded, so nothing is recorded and no
    /// BilanCartes is returned.
    /// </summary>
    public Task<BilanCartes> NoterPartieCartesAsync(string adversaire, bool gagne, int tours)
        => Task.FromException<BilanCartes>(PasEnDemo());

    public Task<BilanCartes> BilanCartesAsync(string nom)
        => Task.FromException<BilanCartes>(PasEnDemo());

    public Task<Boutique> BoutiqueAsync() => Task.FromException<Boutique>(PasEnDemo());

    public Task<ArticleBoutique> ArticleBoutiqueAsync(long id)
        => Task.FromException<ArticleBoutique>(PasEnDemo());

    /// <summary>
    /// Quote, cash purchase and token purchase all fault, so no price is ever computed from the
    /// CommandeBoutique.
    /// </summary>
    public Task<DevisBoutique> DevisBoutiqueAsync(long id, CommandeBoutique commande)
        => Task.FromException<DevisBoutique>(PasEnDemo());

    public Task<ResultatAchat> AcheterArticleAsync(long id, CommandeBoutique commande)
        => Task.FromException<ResultatAchat>(PasEnDemo());

    public Task<AchatJetonsBoutique> AcheterArticleEnJetonsAsync(long id, CommandeBoutique commande)
        => Task.FromException<AchatJetonsBoutique>(PasEnDemo());

    /// <summary>
    /// Order history is empty rather than faulted, which lets order pages render an empty state
    /// even though the shop calls above fail.
    /// </summary>
    public Task<IReadOnlyList<MaCommande>> MesCommandesAsync()
        => Task.FromResult<IReadOnlyList<MaCommande>>([]);

    /// <summary>
    /// The address is not stored, and no confirmation string is returned.
    /// </summary>
    public Task<string> ConfirmerAdresseCommandeAsync(long id, string adresse)
        => Task.FromException<string>(PasEnDemo());

    /// <summary>
    /// Payment settings, communities, social account and Discord domains all fault on read as well
    /// as on change, so no state carries from one call to the next.
    /// </summary>
    public Task<PaiementsOrg> PaiementsOrgAsync(long organisationId)
        => Task.FromException<PaiementsOrg>(PasEnDemo());
    public Task<EtatCommunaute> CommunauteAsync()
        => Task.FromException<EtatCommunaute>(PasEnDemo());
    public Task<EtatCommunaute> ChoisirCommunauteAsync(string communaute, bool consentement)
        => Task.FromException<EtatCommunaute>(PasEnDemo());
    public Task<EtatCommunaute> ConfirmerCommunauteAsync(bool consentement)
        => Task.FromException<EtatCommunaute>(PasEnDemo());
    public Task<EtatCommunaute> AnnulerCommunauteAsync()
        => Task.FromException<EtatCommunaute>(PasEnDemo());
    /// <summary>
    /// The two nullable flags are ignored; null meaning "leave unchanged" and explicit values
    /// behave the same.
    /// </summary>
    public Task<EtatCommunaute> ReglerCommunauteAsync(string cle, bool? badgeVisible, bool? discret)
        => Task.FromException<EtatCommunaute>(PasEnDemo());
    public Task<EtatCommunaute> QuitterCommunauteAsync(string cle)
        => Task.FromException<EtatCommunaute>(PasEnDemo());
    public Task<EtatSocial> SocialAsync()
        => Task.FromException<EtatSocial>(PasEnDemo());
    /// <summary>
    /// The password argument is never read or kept.
    /// </summary>
    public Task<EtatSocial> CreerSocialAsync(string motDePasse)
        => Task.FromException<EtatSocial>(PasEnDemo());
    public Task DelierSocialAsync()
        => Task.FromException(PasEnDemo());
    public Task<EtatDomainesDiscord> DomainesDiscordAsync()
        => Task.FromException<EtatDomainesDiscord>(PasEnDemo());
    public Task<EtatDomainesDiscord> EnregistrerCodeDiscordAsync(string etiquette, string code)
        => Task.FromException<EtatDomainesDiscord>(PasEnDemo());
    public Task<EtatDomainesDiscord> DelierDomaineDiscordAsync(string etiquette)
        => Task.FromException<EtatDomainesDiscord>(PasEnDemo());
    public Task<EtatDomainesDiscord> ChoisirDomaineAsync(string nom)
        => Task.FromException<EtatDomainesDiscord>(PasEnDemo());
    public Task<EtatDomainesDiscord> LibererDomaineAsync()
        => Task.FromException<EtatDomainesDiscord>(PasEnDemo());

    public Task<PaiementsOrg> ChangerFichePaiementOrgAsync(long organisationId, FichePaiementOrg fiche)
        => Task.FromException<PaiementsOrg>(PasEnDemo());

    public Task<PaiementsOrg> ChangerModePaiementOrgAsync(long organisationId, string mode)
        => Task.FromException<PaiementsOrg>(PasEnDemo());

    /// <summary>
    /// Stripe connection faults before any link string is produced, for every mode value.
    /// </summary>
    public Task<string> ConnecterStripeOrgAsync(long organisationId, string mode)
        => Task.FromException<string>(PasEnDemo());

    public Task<PaiementsOrg> VerifierStripeOrgAsync(long organisationId, string mode)
        => Task.FromException<PaiementsOrg>(PasEnDemo());

    public Task<PaiementsOrg> OublierStripeOrgAsync(long organisationId, string mode)
        => Task.FromException<PaiementsOrg>(PasEnDemo());

    /// <summary>
    /// Received payments come back as an empty list, so a history view works even though the
    /// related payment-settings read faults.
    /// </summary>
    public Task<IReadOnlyList<PaiementRecuOrg>> HistoriquePaiementsOrgAsync(long organisationId)
        => Task.FromResult<IReadOnlyList<PaiementRecuOrg>>([]);

    /// <summary>
    /// Because this method is async, any exception from InscrireTournoiOrgAsync is captured in the
    /// returned task instead of being thrown at the call. The second argument is always true
    /// whatever accepteConditions holds, and null is returned after a successful registration, so
    /// callers must treat a null ResultatAchat as "no purchase step".
    /// </summary>
    public async Task<ResultatAchat?> InscriptionTournoiOrgAsync(long tournoiId, bool accepteConditions)
    {
        await InscrireTournoiOrgAsync(tournoiId, true);
        return null;
    }

    public Task ChangerReglementsOrgAsync(long organisationId, string conditions, string reglement)
        => Task.FromException(PasEnDemo());

    /// <summary>
    /// Season-start reading and changing both fault; the nullable string result type is never
    /// produced here.
    /// </summary>
    public Task<string?> DebutSaisonAsync()
        => Task.FromException<string?>(PasEnDemo());

    public Task<string?> ChangerDebutSaisonAsync(string? date)
        => Task.FromException<string?>(PasEnDemo());

    public Task<AccesApp> AccesAppAsync()
        => Task.FromException<AccesApp>(PasEnDemo());

    /// <summary>
    /// The three optional parameters default to null and are never read, so no access change is
    /// applied.
    /// </summary>
    public Task<AccesApp> ChangerAccesAppAsync(bool? restreint = null, string? ajouter = null, long? retirer = null)
        => Task.FromException<AccesApp>(PasEnDemo());

    public Task<MesEquipesIronman> MesEquipesIronmanAsync()
        => Task.FromException<MesEquipesIronman>(PasEnDemo());

    public Task<MesEquipesIronman> CreerEquipeIronmanAsync(NouvelleEquipeIronman e)
        => Task.FromException<MesEquipesIronman>(PasEnDemo());

    public Task<EquipeIronmanDepuisSite> EquipeIronmanDepuisMonEquipeAsync(string format)
        => Task.FromException<EquipeIronmanDepuisSite>(PasEnDemo());

    public Task<MesEquipesIronman> RejoindreEquipeIronmanAsync(string code)
        => Task.FromException<MesEquipesIronman>(PasEnDemo());

    public Task<MesEquipesIronman> QuitterEquipeIronmanAsync(long id)
        => Task.FromException<MesEquipesIronman>(PasEnDemo());

    public Task<MesEquipesIronman> RetirerJoueurEquipeIronmanAsync(long id, long joueur)
        => Task.FromException<MesEquipesIronman>(PasEnDemo());

    public Task<MesEquipesIronman> DissoudreEquipeIronmanAsync(long id)
        => Task.FromException<MesEquipesIronman>(PasEnDemo());

    /// <summary>
    /// Live and ongoing matches fault instead of returning empty lists, so viewers of these pages
    /// must handle the exception.
    /// </summary>
    public Task<MesMatchsEnCours> MesMatchsEnCoursAsync()
        => Task.FromException<MesMatchsEnCours>(PasEnDemo());

    public Task<IReadOnlyList<MatchEnDirect>> MatchsEnDirectAsync(string? sorte = null)
        => Task.FromException<IReadOnlyList<MatchEnDirect>>(PasEnDemo());

    public Task SignalerAsync(NouveauSignalement s) => Task.FromException(PasEnDemo());

    public Task<IReadOnlyList<SignalementMatch>> MesSignalementsAsync()
        => Task.FromException<IReadOnlyList<SignalementMatch>>(PasEnDemo());

    /// <summary>
    /// The admin searches and listings fault the same way; the query string q is never examined,
    /// including when it is empty.
    /// </summary>
    public Task<IReadOnlyList<SignalementMatch>> SignalementsAdminAsync()
        => Task.FromException<IReadOnlyList<SignalementMatch>>(PasEnDemo());

    public Task DeciderSignalementAsync(long id, string statut, string? decision)
        => Task.FromException(PasEnDemo());

    public Task<IReadOnlyList<JoueurResume>> RechercheJoueursAdminAsync(string q)
        => Task.FromException<IReadOnlyList<JoueurResume>>(PasEnDemo());

    public Task<IReadOnlyList<OrganisationTrouvee>> RechercheOrganisationsAdminAsync(string q)
        => Task.FromException<IReadOnlyList<OrganisationTrouvee>>(PasEnDemo());

    public Task<IReadOnlyList<OrganisationListe>> OrganisationsListeAdminAsync()
        => Task.FromException<IReadOnlyList<OrganisationListe>>(PasEnDemo());

    public Task<MaMessagerie> MaMessagerieAsync()
        => Task.FromException<MaMessagerie>(PasEnDemo());

    /// <summary>
    /// Key material, salt, IV and iteration count are discarded without validation; no key id
    /// string is ever issued, so later messaging calls that need one also fault.
    /// </summary>
    public Task<string> NouvelleCleMessagerieAsync(string clePublique, string clePriveeChiffree,
        string sel, string iv, int tours)
        => Task.FromException<string>(PasEnDemo());

    public Task ChangerPhraseMessagerieAsync(string cle, string clePriveeChiffree,
        string sel, string iv, int tours)
        => Task.FromException(PasEnDemo());

    public Task<ClePublique> ClePubliqueMessagerieAsync(string cle)
        => Task.FromException<ClePublique>(PasEnDemo());

    public Task<ListeConversations> ConversationsAsync()
        => Task.FromException<ListeConversations>(PasEnDemo());

    public Task<IReadOnlyList<MembreMessagerie>> MembresMessagerieAsync(string recherche)
        => Task.FromException<IReadOnlyList<MembreMessagerie>>(PasEnDemo());

    /// <summary>
    /// The paging cursor and read-marking flag are ignored, so no message is marked read.
    /// </summary>
    public Task<FilMessages> FilMessagesAsync(long membre, long? avant = null, bool marquerLu = true)
        => Task.FromException<FilMessages>(PasEnDemo());

    /// <summary>
    /// Ciphertext and both keys are dropped, and no message id is returned.
    /// </summary>
    public Task<long> EnvoyerMessageAsync(long membre, string iv, string texteChiffre,
        string cleExpediteur, string cleDestinataire)
        => Task.FromException<long>(PasEnDemo());

    public Task<NouveauxMessages> NouveauxMessagesAsync(long apres)
        => Task.FromException<NouveauxMessages>(PasEnDemo());

    public Task MarquerMessagesLusAsync(long membre)
        => Task.FromException(PasEnDemo());

    public Task BloquerMessagesAsync(long membre, bool bloque)
        => Task.FromException(PasEnDemo());

    public Task SupprimerConversationAsync(long membre)
        => Task.FromException(PasEnDemo());

    public Task SupprimerMessageAsync(long id)
        => Task.FromException(PasEnDemo());

    public Task SignalerMessageAsync(long id, string texte, string raison)
        => Task.FromException(PasEnDemo());

    public Task ReglerMessagerieAsync(string qui)
        => Task.FromException(PasEnDemo());

    /// <summary>
    /// Manager invitations, removals, substitutions and follow-ups all fault; the team and player
    /// ids are not checked to exist.
    /// </summary>
    public Task InviterManagerAsync(long equipe, string joueur)
        => Task.FromException(PasEnDemo());

    public Task AnnulerInvitationManagerAsync(long equipe, long joueur)
        => Task.FromException(PasEnDemo());

    public Task RetirerManagerAsync(long equipe, long joueur)
        => Task.FromException(PasEnDemo());

    public Task RemplacementAsync(long equipe, long sortant, long entrant)
        => Task.FromException(PasEnDemo());

    public Task<IReadOnlyList<SuiviEquipe>> SuiviManagerAsync()
        => Task.FromException<IReadOnlyList<SuiviEquipe>>(PasEnDemo());

    public Task RelancerJoueurAsync(long equipe, long joueur)
        => Task.FromException(PasEnDemo());

    public Task AjouterMembreAdminAsync(long equipe, string joueur, string role)
        => Task.FromException(PasEnDemo());

    public Task<EquipeCreeManager> CreerEquipeManagerAsync(string nom, string tag, string description)
        => Task.FromException<EquipeCreeManager>(PasEnDemo());

    /// <summary>
    /// Founder reads and changes fault, so the organisation and Discord link flows cannot progress
    /// past their first call.
    /// </summary>
    public Task<MonFondateur> FondateurAsync()
        => Task.FromException<MonFondateur>(PasEnDemo());

    public Task<MonFondateur> CreerOrganisationFondateurAsync(string nom, string tag, string description)
        => Task.FromException<MonFondateur>(PasEnDemo());

    public Task<string> LienDiscordFondateurAsync()
        => Task.FromException<string>(PasEnDemo());

    public Task<AidantsAdmin> AidantsAdminAsync()
        => Task.FromException<AidantsAdmin>(PasEnDemo());

    public Task DeciderAidantAsync(long joueur, bool accepte)
        => Task.FromException(PasEnDemo());

    public Task<RolesMembre> RolesMembreAdminAsync(string membre, IReadOnlyList<string> roles)
        => Task.FromException<RolesMembre>(PasEnDemo());

    public Task DelierDiscordFondateurAsync()
        => Task.FromException(PasEnDemo());

    /// <summary>
    /// Builds the result inside the lambda passed to Faire. Activees is fixed to true, the
    /// two-factor flag is copied from _m.DeuxFacteurs, and invoices are sorted newest first by Le.
    /// Each summary's code is "DEMO-" followed by its id, so id 42 becomes "DEMO-42", and the last
    /// field is null. An empty _factures list yields an empty Factures list rather than an error.
    /// </summary>
    public Task<MesFactures> FacturesAsync() => Faire(() => new MesFactures(
        Activees: true,
        DoubleAuthentification: _m.DeuxFacteurs,
        Factures: _factures.OrderByDescending(f => f.Le)
            .Select(f => new FactureResume(f.Id, $"DEMO-{f.Id}", f.Le, null))
            .ToList()));

    /// <summary>
    /// The explicit byte[] type argument is needed because the lambda only throws and has no return
    /// expression from which to infer it. Refus receives the category "simulation", a message
    /// saying demo mode has no invoice PDF, and 422; the id, code and password are never read.
    /// </summary>
    public Task<byte[]> PdfFactureAsync(long id, string code, string? motDePasse) => Faire<byte[]>(() =>
        throw Refus("simulation", "En mode démo, il n'y a pas de PDF de facture.", 422));

    /// <summary>
    /// Each buyer-side coaching call forwards to AuServeur with the same "coaching" key and differs
    /// only in its result type, so every argument is ignored and all these calls share one outcome.
    /// </summary>
    public Task<AnnuaireCoachs> CoachsAsync() => AuServeur<AnnuaireCoachs>("coaching");
    public Task<FicheCoach> CoachAsync(string nom) => AuServeur<FicheCoach>("coaching");
    public Task<AchatCoachingFait> AcheterCoachingAsync(string nom, long offre, AchatCoaching achat)
        => AuServeur<AchatCoachingFait>("coaching");
    public Task<CommandeCoaching> CommandeCoachingAsync(long id) => AuServeur<CommandeCoaching>("coaching");
    public Task<CommandeCoaching> InteracEnvoyeAsync(long id, string numeroConfirmation)
        => AuServeur<CommandeCoaching>("coaching");
    public Task<CommandeCoaching> InteracRecuAsync(long id, bool recu)
        => AuServeur<CommandeCoaching>("coaching");
    public Task<CommandeCoaching> AnnulerCommandeCoachingAsync(long id)
        => AuServeur<CommandeCoaching>("coaching");
    public Task<CommandeCoaching> RembourserCommandeCoachingAsync(long id)
        => AuServeur<CommandeCoaching>("coaching");
    public Task<CommandeCoaching> EtiquetteCoachingAsync(long id, bool afficher)
        => AuServeur<CommandeCoaching>("coaching");
    public Task<CommandeCoaching> AvisCoachingAsync(long id, int etoiles, string? texte, bool anonyme)
        => AuServeur<CommandeCoaching>("coaching");
    public Task<CommandeCoaching> SeanceDonneeAsync(long id) => AuServeur<CommandeCoaching>("coaching");
    public Task<CommandeCoaching> ConfirmerSeanceAsync(long id) => AuServeur<CommandeCoaching>("coaching");
    /// <summary>
    /// The problem text is discarded like the other arguments in this group.
    /// </summary>
    public Task<CommandeCoaching> ProblemeSeanceAsync(long id, string texte) => AuServeur<CommandeCoaching>("coaching");

    /// <summary>
    /// Coach-side profile, offers, tax, donation, payout and Stripe calls also route through
    /// AuServeur with "coaching"; no coach state is kept between calls.
    /// </summary>
    public Task<MonCoaching> MonCoachingAsync() => AuServeur<MonCoaching>("coaching");
    public Task<MonCoaching> ModifierMonCoachingAsync(FicheCoachModifiee fiche) => AuServeur<MonCoaching>("coaching");
    public Task<MonCoaching> AjouterOffreCoachingAsync(OffreModifiee offre) => AuServeur<MonCoaching>("coaching");
    public Task<MonCoaching> ModifierOffreCoachingAsync(long id, OffreModifiee offre) => AuServeur<MonCoaching>("coaching");
    public Task<MonCoaching> EtatOffreCoachingAsync(long id, bool active) => AuServeur<MonCoaching>("coaching");
    public Task<MonCoaching> InteracCoachAsync(string adresse, string? question, string? reponse) => AuServeur<MonCoaching>("coaching");
    public Task<MonCoaching> TaxesCoachAsync(bool percevoirTaxes, IReadOnlyList<TaxeCoaching> taxes) => AuServeur<MonCoaching>("coaching");
    /// <summary>
    /// The percentage is not range-checked here; any double, including negative or above 100, leads
    /// to the same AuServeur call.
    /// </summary>
    public Task<MonCoaching> DonCoachAsync(double pourcentage) => AuServeur<MonCoaching>("coaching");
    public Task<MonCoaching> VersementsCoachAsync(string frequence) => AuServeur<MonCoaching>("coaching");
    /// <summary>
    /// When donPct is left at its null default the outcome is the same, since neither it nor the
    /// price in cents reaches AuServeur.
    /// </summary>
    public Task<CalculsCoaching> CalculCoachingAsync(int prixCents, double? donPct = null) => AuServeur<CalculsCoaching>("coaching");
    /// <summary>
    /// The string type argument is the only difference from the neighbouring calls; no Stripe link
    /// is built here.
    /// </summary>
    public Task<string> ConnecterStripeCoachAsync() => AuServeur<string>("coaching");
    public Task<MonCoaching> VerifierStripeCoachAsync() => AuServeur<MonCoaching>("coaching");
    public Task<MonCoaching> OublierStripeCoachAsync() => AuServeur<MonCoaching>("coaching");
    public Task<CommandesCoaching> MesCommandesCoachingAsync() => AuServeur<CommandesCoaching>("coaching");
}
