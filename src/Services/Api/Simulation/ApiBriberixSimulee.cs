/*
 * Stands in for the real server in test mode. Every method answers from in-memory state or fixed
 * data, with no network call. Billing, tokens, the plan, friends, images and replay videos read
 * and change private fields shared across calls, so a purchase shows up in the next read of the
 * same instance. Features that only exist on the server return a faulted task built from PasEnDemo
 * or ApiBientot.Erreur. Admin security calls throw AdminRequis straight away. Input checks throw
 * Refus errors that carry a code, a message, an HTTP-like status and sometimes a field name, as
 * server validation would.
 */
using System;
using System.Threading.Tasks;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Net.Http;

namespace garnevan.sydario.com.Services.Api.Simulation;

/// <summary>
/// Arrière-scène simulée (mode test) : l'app fonctionne comme si chaque action touchait un véritable serveur.
/// Implémente <see cref="IApiBriberix"/>, mais sans appel HTTP.
/// </summary>
public sealed partial class ApiBriberixSimulee : IApiBriberix
{
    /// <summary>
    /// Builds the ticket summary from the current cups and the _billets counts. Each cup gets a
    /// price entry whose last flag is true only when at least one ticket for that cup has been
    /// bought. The reserve count and the token balance come from the fields that
    /// AcheterBilletsAsync, ReserverBilletsAsync and AcheterJetonsAsync change.
    /// </summary>
    public async Task<MesBillets> MesBilletsAsync() => await Faire(() =>
    {
        var cups = CupsBillets();
        // GetValueOrDefault gives 0 for a cup that was never bought, so the comparison yields
        // false rather than failing on a missing key.
        var prix = System.Linq.Enumerable.ToDictionary(cups, c => c.Cle, c => new PrixCup(PrixBillet, new Prix(75, "CAD"), 0, _billets.GetValueOrDefault(c.Cle) > 0));
        return new MesBillets(cups, SemaineCourante(), true, false, 99, 9,
            _billets.Select(b => new BilletCup(b.Key, b.Value, cups.FirstOrDefault(c => c.Cle == b.Key)?.Nom, "Billet de la semaine")).ToList(),
            null, new[] { new PrixJoueur(_m.ResumeJoueur(_m.MoiId), true, null, prix) }, null,
            new ReserveBillets(_reserve, new Dictionary<string, int>()), false, _soldeJetons);
    }, true);

    /// <summary>Devis du tirage simulé (pas de coéquipiers en démo).</summary>
    private Devis DevisSimule(DemandeDevis d)
    {
        // Teammates and other players are refused before the PourMoi check. A request that names
        // teammates gets the demo-mode message even when PourMoi is false.
        if (d.Autres.Count > 0 || d.Coequipiers.Count > 0)
            throw Refus("refuse", "Mode démo : seul ton propre billet peut être simulé.", 422);
        if (!d.PourMoi) throw Refus("refuse", "Choisis au moins une personne.", 422);

        // The quarter scope yields nine week labels: the current week, then the same label with
        // suffixes +1 to +8. Any other Etendue value yields one week only.
        var semaines = d.Etendue == "trimestre"
            ? Enumerable.Range(0, 9).Select(i => SemaineCourante() + (i == 0 ? "" : $"+{i}")).ToList()
            : new List<string> { SemaineCourante() };

        var moi = _m.ResumeJoueur(_m.MoiId);
        var lignes = semaines.Select(s => new LigneDevis(moi, moi.Nom, PrixBillet, s)).ToList();
        // The price is per week. For a quarter: 500 cents × 9 = 4500. Taxes are Math.Round(4500 ×
        // 0.14975) = Math.Round(673.875) = 674, which gives 5174 with taxes. Math.Round rounds
        // exact halves to the even cent.
        int total = PrixBillet.Cents * semaines.Count;
        int taxes = (int)Math.Round(total * 0.14975);
        return new Devis(d.Cup, semaines, lignes, new Prix(total, "CAD"), new Prix(taxes, "CAD"), new Prix(total + taxes, "CAD"), false, null, null);
    }

    /// <summary>
    /// Returns the same quote that a purchase would use and changes no state, so calling it
    /// repeatedly is harmless.
    /// </summary>
    public async Task<Devis> DevisBilletsAsync(DemandeDevis d) => await Faire(() => DevisSimule(d), true);

    /// <summary>
    /// DevisSimule runs first, so every refusal it raises (teammates, nobody chosen) stops the
    /// purchase before any counter or invoice changes.
    /// </summary>
    public async Task<ResultatAchat> AcheterBilletsAsync(DemandeDevis d) => await Faire(() =>
    {
        var devis = DevisSimule(d);
        _billets[d.Cup] = _billets.GetValueOrDefault(d.Cup) + 1; // le billet de cette semaine
        _reserve += devis.Semaines.Count - 1;                     // les autres partent en réserve
        _factures.Add(new Facture(_m.Nouvel(), DateTimeOffset.UtcNow, $"Billets de Cup ({d.Etendue})", devis.Total, null));
        return new ResultatAchat("paye", null, null, null, null);
    }, true);

    /// <summary>
    /// Adds tickets to the reserve only. Each ticket costs PrixBillet.Cents, and when paid with
    /// tokens that same number is taken from the balance. Three tickets therefore cost 1500 tokens.
    /// </summary>
    public async Task<ResultatAchat> ReserverBilletsAsync(string cup, int nombre, bool avecJetons) => await Faire(() =>
    {
        // Zero or negative counts are refused with field "nombre", before any cost is computed.
        if (nombre < 1) throw Refus("nombre_invalide", "Au moins un billet.", 400, "nombre");
        int cout = PrixBillet.Cents * nombre;
        if (avecJetons)
        {
            // The balance check happens before the subtraction, so the balance never goes below
            // zero through this path.
            if (_soldeJetons < cout) throw Refus("jetons_insuffisants", "Tu n'as pas assez de jetons.", 422);
            _soldeJetons -= cout;
            // Inserting at index 0 keeps the movement list newest-first. MesJetonsAsync returns it
            // in that order.
            _mouvements.Insert(0, new MouvementJetons(-cout, "billets", $"Réserve : {nombre} billet(s)", DateTimeOffset.UtcNow));
        }
        // When avecJetons is false nothing is charged and no invoice is written, yet the reserve
        // still grows by nombre.
        _reserve += nombre;
        return new ResultatAchat("paye", null, null, null, null);
    }, true);

    /// <summary>Pont local simulé — pas de vrai partage : on renvoie l'adresse du site pour que l'app l'ouvre au navigateur.</summary>
    public async Task<PontSite> PontAsync(string vers) => await Faire(() =>
        new PontSite(new Uri(NavigationSite.Racine, vers).AbsoluteUri, DateTimeOffset.UtcNow.AddSeconds(60)), true);

    /// <summary>
    /// Status 501 marks features that this simulation does not reproduce. Each caller wraps the
    /// error in Task.FromException, so the caller only sees it when awaiting.
    /// </summary>
    private static ApiErreur PasEnDemo() => Refus("pas_en_demo", "Les tournois d'organisation ne sont pas simulés : ils sont déjà sur le serveur.", 501);

    /// <summary>
    /// Task.FromException returns an already-faulted task. Calling the method never throws;
    /// awaiting it rethrows the PasEnDemo error.
    /// </summary>
    public Task<GabaritsTournoi> GabaritsTournoiAsync(long? organisationId = null) => Task.FromException<GabaritsTournoi>(PasEnDemo());
    /// <summary>
    /// Answers with an empty page instead of refusing, so player-history screens open with no
    /// games. Paging fields are fixed whatever page is asked for; only file and champion are echoed
    /// back.
    /// </summary>
    public Task<PartiesJoueur> PartiesJoueurAsync(string nom, string file = "toutes", int page = 1, string? champion = null, int? parPage = null) =>
        Task.FromResult(new PartiesJoueur(false, [], file, 1, 1, 0, 0, 0, champion, [], null, null, null, true, false, [], null));
    public Task<DetailPartie> PartieJoueurAsync(string nom, string matchId) => Task.FromException<DetailPartie>(Refus("introuvable", "Partie introuvable.", 404));
    public Task<StatistiquesJoueur> StatistiquesJoueurAsync(string nom) => Task.FromResult(new StatistiquesJoueur(false, null, null, null, null, null, null, 0));
    public Task SignalerInstallationAsync(string installation, string version, string os) => Task.CompletedTask;
    /// <summary>Démo : rien à envoyer — pas de compte ni de serveur.</summary>
    public Task PingAppAsync(string installation, bool actif = false) => Task.CompletedTask;
    public Task<PresenceApp> PresenceAsync() => Task.FromException<PresenceApp>(PasEnDemo());
    public Task<StatistiquesApp> StatistiquesAppAsync() => Task.FromException<StatistiquesApp>(PasEnDemo());
    public Task<RemiseAZero> RemettreStatistiquesAZeroAsync(string motDePasse, bool deconnecterTout) => Task.FromException<RemiseAZero>(PasEnDemo());
    public Task<MesMatchs> MesMatchsAsync() => Task.FromException<MesMatchs>(PasEnDemo());
    public Task<PanneauEvenement> PanneauEvenementAsync(string cup) => Task.FromException<PanneauEvenement>(PasEnDemo());
    public Task<ReponseActionEvenement> ActionEvenementAsync(string cup, string action, IReadOnlyDictionary<string, object?> champs) => Task.FromException<ReponseActionEvenement>(PasEnDemo());
    public Task<TournoisGratuits> TournoisGratuitsAsync() => Task.FromException<TournoisGratuits>(PasEnDemo());
    public Task<TournoisGratuits> ChangerTournoisGratuitsAsync(ChangementTournoisGratuits c) => Task.FromException<TournoisGratuits>(PasEnDemo());

    /// <summary>
    /// The organisation list and scoring models come back empty instead of failing, unlike the
    /// other organisation calls nearby, which fault with PasEnDemo.
    /// </summary>
    public Task<IReadOnlyList<TournoiOrg>> TournoisOrganisationAsync(long organisationId) => Task.FromResult<IReadOnlyList<TournoiOrg>>(Array.Empty<TournoiOrg>());
    public Task<TournoiOrg> TournoiOrgAsync(long id) => Task.FromException<TournoiOrg>(PasEnDemo());
    public Task<ResultatAchat> CreerTournoiOrgAsync(long organisationId, NouveauTournoiOrg t) => Task.FromException<ResultatAchat>(PasEnDemo());
    public Task<ResultatAchat> PayerRedevanceTournoiAsync(long tournoiId) => Task.FromException<ResultatAchat>(PasEnDemo());
    public Task<SaisonOrg> ChangerSaisonOrganisationAsync(long id, string modele, ReglesPointage? reglesPerso, string debut) => Task.FromException<SaisonOrg>(PasEnDemo());
    public Task<ClassementOrg> ClassementOrganisationAsync(long id) => Task.FromException<ClassementOrg>(PasEnDemo());
    public Task<JsonObject> AnalyseMatchAsync(string cup, int tour, int idx, int partie = 1) => Task.FromException<JsonObject>(PasEnDemo());
    public Task<Partenaires> PartenairesAsync(string nom) => Task.FromException<Partenaires>(PasEnDemo());
    public Task<IndicesBoost> IndicesBoostAsync(string nom) => Task.FromException<IndicesBoost>(PasEnDemo());
    public Task<string> PrendreCodeTournoiOrgAsync(long id, int tour, int idx) => Task.FromException<string>(PasEnDemo());
    public Task<IReadOnlyList<ModelePointage>> ModelesPointageAsync() => Task.FromResult<IReadOnlyList<ModelePointage>>(Array.Empty<ModelePointage>());
    public Task ActionTournoiOrgAsync(long id, string action, object? corps = null) => Task.FromException(PasEnDemo());

    // ---- Jetons · forfait (membre) — états simulés ----

    private static Prix Cad(int cents) => new(cents, "CAD");
    /// <summary>
    /// Tax on an amount in cents at the same 0.14975 rate that DevisSimule uses, rounded to a whole
    /// cent. Example: 1000 cents gives Math.Round(149.75) = 150.
    /// </summary>
    private static Prix TaxesDe(int cents) => Cad((int)Math.Round(cents * 0.14975));

    /// <summary>
    /// Lists each demo pack with rank i + 1, total tokens including the bonus, and price plus tax.
    /// For p2: 1000 + 100 = 1100 tokens, 1000 cents plus 150 tax = 1150 cents.
    /// </summary>
    public async Task<MesJetons> MesJetonsAsync() => await Faire(() => new MesJetons(_soldeJetons, true, "demo", "QC",
        PaquetsDemo.Select((p, i) => new PaquetJetons(p.Cle, i + 1, p.Jetons, p.Bonus, p.Jetons + p.Bonus, Cad(p.Prix), TaxesDe(p.Prix), Cad(p.Prix + TaxesDe(p.Prix).Cents), null)).ToList(),
        _mouvements.ToList()), true);

    /// <summary>
    /// Credits tokens and the bonus together, records a positive movement and adds an invoice
    /// priced with tax. For p3 that is 2400 tokens and 2000 + 299 = 2299 cents, since 2000 ×
    /// 0.14975 = 299.5 rounds to the even 299.
    /// </summary>
    public async Task<ResultatAchat> AcheterJetonsAsync(string paquet) => await Faire(() =>
    {
        var p = PaquetsDemo.FirstOrDefault(x => x.Cle == paquet);
        // PaquetsDemo holds value tuples, so FirstOrDefault with no match returns a default tuple
        // whose Cle is null rather than null itself. That null key is what signals an unknown
        // pack.
        if (p.Cle is null) throw Refus("refuse", "Ce paquet n'existe pas.", 422);
        _soldeJetons += p.Jetons + p.Bonus;
        _mouvements.Insert(0, new MouvementJetons(p.Jetons + p.Bonus, "achat", $"Achat de {p.Jetons + p.Bonus} jetons (démo)", DateTimeOffset.UtcNow));
        _factures.Add(new Facture(_m.Nouvel(), DateTimeOffset.UtcNow, $"Jetons ({p.Jetons + p.Bonus})", Cad(p.Prix + TaxesDe(p.Prix).Cents), null));
        return new ResultatAchat("paye", null, null, null, null);
    }, true);

    /// <summary>
    /// Builds the plan quote for MonForfaitAsync and AcheterForfaitAsync. 2999 is the sum of the
    /// first amounts of the three lines (1999 + 0 + 1000), 3999 the sum of the second amounts (2499
    /// + 500 + 1000), and 1000 their difference. Tax on 2999 is Math.Round(449.10025) = 449, giving
    /// 3448.
    /// </summary>
    private DevisForfait DevisDemo(string? cup)
    {
        var cups = CupsBillets();
        // Uses the requested cup's key when CupsBillets contains it, otherwise the first cup's
        // key, and null when the list is empty or the cup is null and no cup exists.
        string? pris = cups.FirstOrDefault(c => c.Cle == cup)?.Cle ?? cups.FirstOrDefault()?.Cle;
        return new DevisForfait(
            [new LigneForfait("premium", "Premium pour la saison", Cad(1999), Cad(2499), false), new LigneForfait("certification", "Certification", Cad(0), Cad(500), true), new LigneForfait("billet", "Billet de la Cup de ton rang", Cad(1000), Cad(1000), true, pris)],
            Cad(2999), TaxesDe(2999), Cad(2999 + TaxesDe(2999).Cents), Cad(3999), Cad(1000), true, true, pris, null, false,
            cups.Select(c => new ChoixCupForfait(c.Cle, c.Nom, Cad(1000), Cad(0))).ToList(), pris);
    }

    /// <summary>
    /// An empty _forfait means no plan. In that case the name reported is "gratuit", the active
    /// flag is false and a quote is attached. Once a plan is set, the quote is null.
    /// </summary>
    public async Task<MonForfait> MonForfaitAsync(string? cup = null) => await Faire(() => new MonForfait(
        _forfait.Length > 0 ? _forfait : "gratuit", _forfait.Length > 0, true, "demo", "QC",
        _forfait.Length > 0 ? null : DevisDemo(cup),
        [new SignatureCadeau("username", "Ton nom d'utilisateur"), new SignatureCadeau("anonyme", "Anonyme")]), true);

    /// <summary>
    /// The plan can be bought only once per instance. The first call sets _forfait, so a second
    /// call is refused before any invoice is added.
    /// </summary>
    public async Task<ResultatAchat> AcheterForfaitAsync(string cup) => await Faire(() =>
    {
        if (_forfait.Length > 0) throw Refus("refuse", "Ton forfait est déjà actif.", 422);
        _forfait = "premium";
        _factures.Add(new Facture(_m.Nouvel(), DateTimeOffset.UtcNow, "Forfait Parfait (démo)", DevisDemo(cup).Total, null));
        return new ResultatAchat("paye", null, null, null, null);
    }, true);

    /// <summary>
    /// The lambda always throws, so a gift plan is never found in the demo. Both gift methods
    /// report a 404 on field "joueur", whatever name is given.
    /// </summary>
    public Task<ForfaitCadeau> ForfaitCadeauAsync(string joueur, string? cup = null) => Faire<ForfaitCadeau>(() => throw Refus("introuvable", "Membre introuvable. Écris son nom d'utilisateur ou son Riot ID.", 404, "joueur"), true);
    public Task<ResultatAchat> OffrirForfaitAsync(string joueur, string signature, string cup) => Faire<ResultatAchat>(() => throw Refus("introuvable", "Membre introuvable. Écris son nom d'utilisateur ou son Riot ID.", 404, "joueur"), true);

    // ---- Mode de paiement simulé (réel / test / démo) ----

    public async Task<ModePaiement> ModePaiementAsync() => await Faire(() => new ModePaiement("demo", ["reel", "test", "demo"], false), true);
    /// <summary>
    /// Echoes the requested mode without checking it against the listed modes and without storing
    /// it. ModePaiementAsync keeps reporting "demo" afterwards.
    /// </summary>
    public async Task<ModePaiement> ChangerModePaiementAsync(string mode) => await Faire(() => new ModePaiement(mode, ["reel", "test", "demo"], false), true);

    // ---- Administration — États speciaux, groupe des inscriptions (non simulé : renvoie PasEnDemo()). ----

    /// <summary>Démo : les états spéciaux requièrent un appel serveur — pas de simulation possible, on réutilise PasEnDemo().</summary>
    public Task ChangerEtiquettesAsync(long joueurId, bool? riot = null, bool? ancienRiot = null, bool? alphaLady = null, string? cohorte = null, bool? alphaBoy = null) => Task.FromException(PasEnDemo());
    public Task<string> GroupeInscriptionsAsync() => Task.FromException<string>(PasEnDemo());
    public Task<int?> DonnerJetonsAsync(string joueur, int jetons, string? note) => Task.FromException<int?>(PasEnDemo());
    public Task<VersionsOuvertes> VersionsOuvertesAsync() => Task.FromException<VersionsOuvertes>(PasEnDemo());
    public Task<string?> RegleVersionMinimaleAsync(string version) => Task.FromException<string?>(PasEnDemo());
    public Task<IReadOnlyList<MembreEtapes>> MembresEtapesAsync() => Task.FromException<IReadOnlyList<MembreEtapes>>(PasEnDemo());
    public Task RelancerMembreAsync(long id, string etape) => Task.FromException(PasEnDemo());

    // ---- Mode démo volontaire : pas de panneau RSO côté app démo. ----
    public Task<ClientRiot> ClientRiotAsync(string riotId) => Task.FromResult(new ClientRiot(true, null, null));

    // ---- Certification Alpha Lady (non simulée — renvoie PasEnDemo(), n'écrit aucune donnée) ----
    public Task<MaCertification> MaCertificationAsync() => Task.FromException<MaCertification>(PasEnDemo());

    // ---- The Ironman (non simulé — renvoie PasEnDemo()) ----
    public Task<IReadOnlyList<IronmanResume>> IronmansAsync(string? etat) => Task.FromException<IReadOnlyList<IronmanResume>>(PasEnDemo());
    public Task<IronmanDetail> IronmanAsync(long id) => Task.FromException<IronmanDetail>(PasEnDemo());
    public Task<IReadOnlyList<LigneLadderIronman>> LadderIronmanAsync(string format, string? carte = null, string? type = null, string? categorie = null) => Task.FromException<IReadOnlyList<LigneLadderIronman>>(PasEnDemo());
    public Task<SaisonIronman> SaisonIronmanAsync(string format, string carte, string type, string categorie, int? annee = null, int? top = null) => Task.FromException<SaisonIronman>(PasEnDemo());
    public Task<RegionsIronman> RegionsListeIronmanAsync() => Task.FromException<RegionsIronman>(PasEnDemo());
    public Task<IReadOnlyList<LigneRegionIronman>> ClassementRegionsIronmanAsync(string mode, int? annee = null) => Task.FromException<IReadOnlyList<LigneRegionIronman>>(PasEnDemo());
    public Task<IronmanCree> CreerIronmanAsync(NouvelIronman n) => Task.FromException<IronmanCree>(PasEnDemo());

    // ---- Billets d'Ironman à offrir aux amis (non simulé, comme tout le reste du bloc). ----
    public Task<ResultatAchat> OffrirBilletsAAmisAsync(long id, IReadOnlyList<string> pour, bool anonyme, string nom, string message) => Task.FromException<ResultatAchat>(PasEnDemo());
    public Task<AmisAOffrir> AmisAOffrirAsync() => Task.FromException<AmisAOffrir>(PasEnDemo());
    public Task<MesBilletsDonnes> MesBilletsDonnesAsync() => Task.FromException<MesBilletsDonnes>(PasEnDemo());
    public Task<string> UtiliserBilletDonneAsync(long billet, long ironman, string coequipier) => Task.FromException<string>(PasEnDemo());
    public Task AnnulerBilletDonneAsync(long billet) => Task.FromException(PasEnDemo());

    // ---- Billets à offrir avec coéquipiers (mode Duo / Team) + l'intégrale, non simulés. ----
    public Task<ResultatAchat> PayerMaPlaceCoequipierAsync(long billet) => Task.FromException<ResultatAchat>(PasEnDemo());
    public Task RefuserCoequipierAsync(long billet) => Task.FromException(PasEnDemo());
    public Task DonnerBilletsAsync(NouveauBilletDonne b) => Task.FromException(PasEnDemo());
    public Task<BilletsEnvoyes> BilletsEnvoyesAsync() => Task.FromException<BilletsEnvoyes>(PasEnDemo());
    public Task RetirerBilletDonneAsync(long billet) => Task.FromException(PasEnDemo());

    // ---- Les Séries The Ironman (multi-jours), non simulées non plus. ----
    public Task<ListeSeries> SeriesIronmanAsync() => Task.FromException<ListeSeries>(PasEnDemo());
    public Task<SerieIronman> SerieIronmanAsync(long id) => Task.FromException<SerieIronman>(PasEnDemo());
    public Task<ResultatAchat> PayerMonBilletIronmanAsync(long id, long entree) => Task.FromException<ResultatAchat>(PasEnDemo());
    public Task<ResultatAchat> InscrireIronmanAsync(long id, IReadOnlyList<string>? coequipiers = null, string? nomEquipe = null, string? etat = null, long? equipe = null, IReadOnlyList<long>? joueurs = null, string? paiement = null) => Task.FromException<ResultatAchat>(PasEnDemo());

    // ---- The Ironman — actes : code de match, remplacement (YT), skin reçu, page Soutenir, catalogue, limites ----
    public Task<string> CodeMatchIronmanAsync(long id, int tour, int idx, int? categorie = null) => Task.FromException<string>(PasEnDemo());
    public Task RemplacerIronmanAsync(long id, long sortant, string entrant) => Task.FromException(PasEnDemo());
    public Task SkinRecuIronmanAsync(long id) => Task.FromException(PasEnDemo());
    public Task<PageSoutenir> SoutenirAsync() => Task.FromException<PageSoutenir>(PasEnDemo());
    public Task<CatalogueIronman> CatalogueIronmanAsync(string carte) => Task.FromException<CatalogueIronman>(PasEnDemo());
    public Task EnvoyerLimitesIronmanAsync(long id, FichierImage fichier) => Task.FromException(PasEnDemo());

    // ---- Catalogue des skins + l'Admin (gains, skins, le geste de verser) : pas simulés côté démo ----
    public Task<IReadOnlyList<SkinChampion>> SkinsChampionAsync(string champion) => Task.FromException<IReadOnlyList<SkinChampion>>(PasEnDemo());
    public Task ChoisirSkinIronmanAsync(long id, string champion, int skin, string nom, int rp) => Task.FromException(PasEnDemo());
    public Task DonnerAdresseInteracAsync(long id, string adresse) => Task.FromException(PasEnDemo());
    public Task<ResultatAchat> CadeauIronmanAsync(long id, int montantCents, string nom, bool anonyme) => Task.FromException<ResultatAchat>(PasEnDemo());
    public Task<IReadOnlyList<GainIronmanAdmin>> GainsIronmanAsync() => Task.FromException<IReadOnlyList<GainIronmanAdmin>>(PasEnDemo());
    public Task<IReadOnlyList<SkinIronmanAdmin>> SkinsIronmanAdminAsync() => Task.FromException<IReadOnlyList<SkinIronmanAdmin>>(PasEnDemo());
    public Task VerserGainIronmanAsync(long id) => Task.FromException(PasEnDemo());

    // Le serveur simulé : un petit monde en mémoire qui fait office de vrai.

    public Task<IReadOnlyList<ArticleResume>> AideAsync() => Faire(() =>
        (IReadOnlyList<ArticleResume>)Articles
            .Select((a, i) => new ArticleResume(a.Slug, a.Titre, i < 2 ? "Premiers pas" : "Compétitions"))
            .ToList());

    /// <summary>
    /// The throw expression after ?? turns an unknown slug into a 404 inside Faire, instead of
    /// returning null.
    /// </summary>
    public Task<Article> ArticleAsync(string slug) => Faire(() =>
        Articles.FirstOrDefault(a => a.Slug == slug)
        ?? throw Refus("introuvable", "Cet article n'existe pas.", 404));

    /// <summary>
    /// Returns the two feedback kinds directly as a completed task, without going through Faire, so
    /// this list has no connected requirement.
    /// </summary>
    public Task<IReadOnlyList<SorteRetour>> SortesRetourAsync()
        => Task.FromResult<IReadOnlyList<SorteRetour>>(new[]
        {
            new SorteRetour("bug", "🐞", "Un bug"),
            new SorteRetour("idee", "💡", "Une idée")
        });

    /// <summary>
    /// Only checks the feedback; nothing is stored or sent. A valid call completes with no result.
    /// </summary>
    public Task EnvoyerRetourAsync(
        string texte,
        IReadOnlyList<(string Nom, byte[] Octets)> images,
        string sorte = null,
        string page = null) => Faire(() =>
    {
        // Length is measured after trimming, so ten spaces or a short word padded with blanks is
        // still refused.
        if (texte.Trim().Length < 10)
            throw Refus("texte", "Écris au moins quelques mots (10 caractères).", 400, "texte");
        // At most six images; the image bytes themselves are not inspected.
        if (images.Count > 6)
            throw Refus("images", "Six images au plus.", 400, "images");
    }, connecte: true);

    // ------------------------------------------------------------ système

    //  La Simulée rend tout le référentiel.
    public Task<Referentiel> ReferentielAsync() => Faire(() => LeReferentiel, connecte: false);

    // Une opération d'administration n'existe que sur le vrai serveur.
    private static ApiErreur AdminRequis() => Refus("admin_requis",
        "Réservé aux administrateurs (et seulement sur le vrai serveur).", 403);

    /// <summary>
    /// These admin members throw as soon as they are called, before any Task exists. Unlike the
    /// Task.FromException stubs, the caller sees the error at the call site even without awaiting.
    /// </summary>
    public Task<JsonObject> AlertesSecuriteAsync(int heures = 24) => throw AdminRequis();
    public Task<JsonNode> EvenementsSecuriteAsync(long? apres, int limite = 200) => throw AdminRequis();
    public Task BloquerAsync(string sorte, string valeur, string duree, string raison) => throw AdminRequis();
    public Task DebloquerAsync(long id) => throw AdminRequis();
    public Task MarquerCorrectAsync(string sorte, string valeur, string note) => throw AdminRequis();
    public Task DeconnecterPartoutAsync(long userId) => throw AdminRequis();
    public Task<IReadOnlyList<string>> HashesOfficielsAsync() => throw AdminRequis();
    public Task<IReadOnlyList<string>> EnregistrerHashesAsync(
        IReadOnlyList<string> hashes) => throw AdminRequis();

    // --------------------------------------------AMIS DU RIOT ADMIS BRIBERIX

    //  Les amis que tu tiens étiquetés BRIBERIX, par ordre alphabétique de Riot ID.
    public Task<IReadOnlyList<AmiBriberix>> AmisBriberixAsync() => Faire(() =>
        (IReadOnlyList<AmiBriberix>)_amisBriberix
            .OrderBy(a => a.RiotId, StringComparer.OrdinalIgnoreCase)
            .ToList(), connecte: true);

    //  Ajout en lot. Les riotId purs se rejoignent à leur joueur au passage.
    public Task<IReadOnlyList<AmiBriberix>> AjouterAmisBriberixAsync(
        IReadOnlyList<NouvelAmi> amis) => Faire(() =>
    {
        // Collects only the entries added by this call for the return value, while each one also
        // goes into _amisBriberix as soon as it passes its checks.
        var ajoutes = new List<AmiBriberix>();
        foreach (var n in amis)
        {
            // The trimmed RiotId is what is checked, compared and stored. Leading or trailing
            // spaces never create a distinct friend.
            var riotId = n.RiotId.Trim();
            // The only format rule is one '#' somewhere and at most 40 characters after trimming.
            // "Nom#TAG" passes and "NomTAG" is refused.
            if (!riotId.Contains('#') || riotId.Length > 40)
                throw Refus("riot_id_invalide",
                    "Un Riot ID ressemble à Nom#TAG.", 400, "riotId");
            // Duplicates are compared without regard to case, against friends already stored,
            // including those added earlier in this same batch. A batch naming the same ID twice
            // fails on the second one, and the entries added before the refusal stay in the list.
            if (_amisBriberix.Any(a => string.Equals(
                a.RiotId, riotId, StringComparison.OrdinalIgnoreCase)))
                throw Refus("deja_ami",
                    riotId + " est déjà dans tes amis BRIBERIX.",
                    409);
            // The length check uses the note as typed, before trimming. A 201-character note with
            // a trailing space is refused even though its trimmed form would fit.
            if (n.Note is { Length: > 200 })
                throw Refus("note_trop_longue",
                    "La note fait 200 caractères au plus.", 400, "note");
            // Links the friend to a known player when any player's RiotId matches without regard
            // to case. With no match, the member summary stays null.
            var j = _m.Joueurs.Values.FirstOrDefault(
                j => string.Equals(j.RiotId, riotId, StringComparison.OrdinalIgnoreCase));
            // Positional record construction. A blank note becomes null and a missing Source
            // defaults to "manuel". The invitation date and the other trailing slots start null;
            // MarquerAmiInviteAsync fills InviteLe later.
            var ami = new AmiBriberix(
                riotId, n.Qc,
                string.IsNullOrWhiteSpace(n.Note) ? null : n.Note.Trim(),
                n.Source ?? "manuel", DateTimeOffset.UtcNow, null,
                j == null ? null : _m.ResumeJoueur(j.Id),
                null,
                // Un Lieu absent ou blanc ne se note pas ; le libellé saisi est trimé.
                string.IsNullOrWhiteSpace(n.Lieu) ? null : n.Lieu.Trim(),
                null);
            // Added at the end of the list. The listing methods sort by RiotId themselves, so
            // insertion order never shows.
            _amisBriberix.Add(ami);
            ajoutes.Add(ami);
        }
        return (IReadOnlyList<AmiBriberix>)ajoutes;
    }, connecte: true);

    /// <summary>
    /// Removes every friend whose RiotId matches without regard to case. A count of zero means
    /// nothing matched, and that is reported as a 404.
    /// </summary>
    public Task RetirerAmiBriberixAsync(string riotId) => Faire(() =>
    {
        if (_amisBriberix.RemoveAll(a => string.Equals(
            a.RiotId, riotId, StringComparison.OrdinalIgnoreCase)) == 0)
            throw Refus("introuvable", "Cet ami n'est plus dans ta liste.", 404);
    }, connecte: true);

    //  Joueurs QC parmi les amis. Tri alphabétique insensible à la casse ;
    //  filtres ET ; le compte se fait avant coupe.
    public Task<ListeQc> JoueursQcAsync(
        string recherche = null, string lieu = null, int limite = 50, int decalage = 0) => Faire(() =>
    {
        // Keeps only friends flagged Qc, then applies the search (substring, case-insensitive,
        // trimmed) and the place (exact match, case-insensitive). Both filters apply together, and
        // a blank value disables a filter.
        var qc = _amisBriberix
            .Where(a => a.Qc)
            .Where(a => string.IsNullOrWhiteSpace(recherche)
                || a.RiotId.Contains(recherche.Trim(), StringComparison.OrdinalIgnoreCase))
            .Where(a => string.IsNullOrWhiteSpace(lieu)
                || string.Equals(a.Lieu, lieu, StringComparison.OrdinalIgnoreCase))
            .OrderBy(a => a.RiotId, StringComparer.OrdinalIgnoreCase)
            .ToList();
        // The total is the filtered count before paging. With 7 matches, decalage 5 and limite 50,
        // the result reports 7 and holds 2 rows. Skip treats a negative offset as 0, and Take with
        // a negative limit returns no rows.
        return new ListeQc(qc.Count, qc.Skip(decalage).Take(limite)
            .Select(a => new JoueurQc(a.RiotId, a.Lieu, 1, a.Membre, true))
            .ToList());
    }, connecte: true);

    //  Ranger un ami ailleurs change son lieu, et rien d'autre : il garde sa
    //  note, son invitation, son membre.
    public Task ChangerLieuAmiAsync(string riotId, string lieu) => Faire(() =>
    {
        // Lookup is case-insensitive, like the other friend operations, so the stored spelling of
        // the RiotId is kept.
        var i = _amisBriberix.FindIndex(a => string.Equals(
            a.RiotId, riotId, StringComparison.OrdinalIgnoreCase));
        if (i < 0) throw Refus("introuvable", "Cet ami n'est plus dans ta liste.", 404);
        // The with expression copies the record and changes only Lieu, then puts the copy back at
        // the same index. A blank place clears it, and any other value is trimmed.
        _amisBriberix[i] = _amisBriberix[i] with {
            Lieu = string.IsNullOrWhiteSpace(lieu) ? null : lieu.Trim() };
    }, connecte: true);

    /// <summary>
    /// Reads the flag that ChangerConfidentialiteAsync sets, so both calls agree within one
    /// instance.
    /// </summary>
    public Task<Confidentialite> ConfidentialiteAsync() =>
        Faire(() => new Confidentialite(_nePasMInviter), connecte: true);

    /// <summary>
    /// The assignment is an expression whose value is the new flag, so the field is stored and
    /// echoed in one step.
    /// </summary>
    public Task<Confidentialite> ChangerConfidentialiteAsync(bool nePasMInviter) =>
        Faire(() => new Confidentialite(_nePasMInviter = nePasMInviter), connecte: true);

    /// <summary>
    /// Every name is reported as invitable, whatever value is given.
    /// </summary>
    public Task<Invitabilite> InvitableAsync(string nom) =>
        Faire(() => new Invitabilite(true, null), connecte: true);

    /// <summary>
    /// The user's name is escaped with Uri.EscapeDataString before going into the query string, so
    /// spaces, '#' and '&amp;' cannot break the parameter.
    /// </summary>
    private string LienSimule() =>
        $"https://garnevan.sydario.example/inscription?ref={Uri.EscapeDataString(_m.Moi.Nom)}";

    /// <summary>
    /// Passing the method group directly works because LienSimule has the parameterless shape that
    /// Faire expects.
    /// </summary>
    public Task<string> LienInvitationAsync() => Faire(LienSimule, connecte: true);

    // L'ami reçoit sa date, et le lien à lui envoyer.
    public Task<string> MarquerAmiInviteAsync(string riotId) => Faire(() =>
    {
        // An unknown RiotId is not an error: the date is only set when a friend is found, and the
        // link is returned either way.
        var i = _amisBriberix.FindIndex(a => string.Equals(
            a.RiotId, riotId, StringComparison.OrdinalIgnoreCase));
        // Each call overwrites InviteLe with the current UTC time, so repeated invitations keep
        // only the latest date.
        if (i >= 0) _amisBriberix[i] = _amisBriberix[i] with { InviteLe = DateTimeOffset.UtcNow };
        return LienSimule();
    }, connecte: true);

    // --------------------------------------------ORDINATEURS

    //  Cette machine, une seule fois.
    public Task<IReadOnlyList<OrdinateurVu>> OrdinateursAsync() => Faire(() =>
        (IReadOnlyList<OrdinateurVu>)new[]
        {
            new OrdinateurVu(Environment.MachineName, "ok",
                DateTimeOffset.UtcNow.AddMonths(-3), DateTimeOffset.UtcNow),
        }, connecte: true);

    // --------------------------------------------PARTAGE D'ORDINATEUR

    public Task<PartageOrdinateur> PartageOrdinateurAsync() => Faire(() => _partage, connecte: true);

    // Une fois la relation donnée, il n'y a plus rien à confirmer.
    public Task<PartageOrdinateur> RepondrePartageOrdinateurAsync(ReponsePartage r) => Faire(() =>
        _partage = _partage with
        {
            RelationBrute = JsonSerializer.SerializeToElement(r.Relation),
            AConfirmer = false,
        }, connecte: true);

    // --------------------------------------------DIFFUSIONS

    //  La Simulée n'en a aucune.
    public Task<IReadOnlyList<Diffusion>> DiffusionsAsync() =>
        Faire(() => (IReadOnlyList<Diffusion>)Array.Empty<Diffusion>(), connecte: true);

    // ------------------------------------------------FAMILLE

    // Mes proches : deux têtes du MondeSimule.
    private EtatFamille Famille() => new(
        new[]
        {
            _m.ResumeJoueur(_m.MoiId),
            _m.ResumeJoueur(MondeSimule.P(6)),
        },
        2, 3, _demandeFamille);

    /// <summary>
    /// Rebuilds the family state on every call, so it reflects the current _demandeFamille flag.
    /// </summary>
    public Task<EtatFamille> FamilleAsync() => Faire(Famille, connecte: true);

    /// <summary>
    /// A request needs a reason of at least 20 characters after trimming. On success the request
    /// flag is set and the refreshed state is returned.
    /// </summary>
    public Task<EtatFamille> DemanderPlaceFamilleAsync(string raison) => Faire(() =>
    {
        if (raison.Trim().Length < 20)
            throw Refus("raison_trop_courte", "Explique en 20 caractères au moins.", 400, "raison");
        // The flag is only ever set to true here. Asking again changes nothing further.
        _demandeFamille = true;
        return Famille();
    }, connecte: true);

    /// <summary>
    /// Discord linking and the player card are left to the server. ApiBientot.Erreur("connexion")
    /// builds the error that the faulted task carries.
    /// </summary>
    public Task<DemarrageDiscord> DemarrerDiscordAsync(DemandeDiscord demande) => AuServeur<DemarrageDiscord>("connexion");
    public Task<StatutDiscord> StatutDiscordAsync(string etat) => AuServeur<StatutDiscord>("connexion");

    /// <summary>
    /// Generic and non-generic helpers so that both Task&lt;T&gt; and plain Task members can answer
    /// with a faulted task carrying the domain name.
    /// </summary>
    private static Task<T> AuServeur<T>(string domaine) => Task.FromException<T>(ApiBientot.Erreur(domaine));
    private static Task AuServeur(string domaine) => Task.FromException(ApiBientot.Erreur(domaine));

    public Task<CarteJoueur> CarteJoueurAsync() => AuServeur<CarteJoueur>("connexion");
    public Task<CarteJoueur> ModifierCarteJoueurAsync(CarteJoueur carte) =>
        AuServeur<CarteJoueur>("connexion");

    /// <summary>
    /// Removes every invitation with this id, so duplicates go too and an unknown id does nothing.
    /// The accepter flag plays no part in the result.
    /// </summary>
    private void RepondreInvitationJoutes(string id, bool accepter)
    {
        // Qu'on accepte ou non, l'invitation disparaît.
        _invitationsJoutes.RemoveAll(i => i.Id == id);
    }

    //  Remet les joutes à zéro.
    private void ReinitialiserJoutes(bool compteNeuf)
    {
        // Clears the reservation and sets the event state counter back to 0.
        _reservation = null;
        _evenementEtat = 0;
    }

    // -------------------------------------------------CUPS

    public Task<SaisonCups> SaisonAsync() => AuServeur<SaisonCups>("cups");
    /// <summary>
    /// The cup calendar, competition steps and brackets all answer with a faulted task for the
    /// "cups" domain, whatever the arguments.
    /// </summary>
    public Task<IReadOnlyList<CupDeLaSemaine>> CupsAsync(string semaine = null) => AuServeur<IReadOnlyList<CupDeLaSemaine>>("cups");
    public Task<SemainesSaison> SemainesSaisonAsync() => AuServeur<SemainesSaison>("cups");
    public Task<MaCompetition> MaCompetitionAsync() => AuServeur<MaCompetition>("cups");
    public Task<MaCompetition> VoterCupAsync(string cup) => AuServeur<MaCompetition>("cups");
    public Task<MaCompetition> ChangerCupAsync(string cup) => AuServeur<MaCompetition>("cups");
    public Task<MaCompetition> ConfirmerCupAsync() => AuServeur<MaCompetition>("cups");
    public Task<MaCompetition> LibererPlaceAsync() => AuServeur<MaCompetition>("cups");
    public Task<MaCompetition> ChoisirPlagesAsync(IReadOnlyList<int> indices) => AuServeur<MaCompetition>("cups");
    public Task<MaCompetition> RepondreHeureAsync(bool oui, int? autrePlage) => AuServeur<MaCompetition>("cups");
    public Task<MaCompetition> PigerAsync(int caseChoisie) => AuServeur<MaCompetition>("cups");
    public Task<MaCompetition> RemplacerAsync(long titulaireId, long remplacantId) => AuServeur<MaCompetition>("cups");
    public Task<MaCompetition> AnnulerRemplacementAsync(long titulaireId) => AuServeur<MaCompetition>("cups");
    public Task<TableauCup> TableauAsync(string cup, string semaine = null) => AuServeur<TableauCup>("cups");

    /// <summary>
    /// Rankings and archives fault with the "classements" domain.
    /// </summary>
    public Task<ClassementCup> ClassementAsync(string? cup = null, int? saison = null, int? trimestre = null) => AuServeur<ClassementCup>("classements");
    public Task<ClassementAnnuel> ClassementAnnuelAsync(string? cup = null, int? saison = null) => AuServeur<ClassementAnnuel>("classements");
    public Task<ClassementJoueurs> ClassementJoueursAsync(string? cup = null, int? saison = null, int? trimestre = null) => AuServeur<ClassementJoueurs>("classements");
    public Task<TournoiSaisonCup> TournoiSaisonAsync(string cup) => AuServeur<TournoiSaisonCup>("classements");
    public Task<IReadOnlyList<SemaineArchive>> ArchivesAsync() => AuServeur<IReadOnlyList<SemaineArchive>>("classements");
    public Task<DetailArchive> ArchiveAsync(string semaine) => AuServeur<DetailArchive>("classements");

    // --------------------------------EVENEMENT JOUTES

    public Task<IReadOnlyList<CupEnDirect>> EvenementAsync() => AuServeur<IReadOnlyList<CupEnDirect>>("evenement");
    /// <summary>
    /// Live event calls, including the champion selection below, fault with the "evenement" domain.
    /// </summary>
    public Task<MonEvenement> MonEvenementAsync() => AuServeur<MonEvenement>("evenement");

    public Task<MessageServeur> RepondreAppelAsync(bool aviserEquipe) =>
        AuServeur<MessageServeur>("evenement");

    public Task<MessageServeur> SignalerPartieAsync(string cup, int tour, int idx) =>
        AuServeur<MessageServeur>("evenement");

    /// <summary>
    /// Uses the non-generic AuServeur, since this member returns a plain Task.
    /// </summary>
    public Task RepondreDemandeRemplacementAsync(long id, bool accepter) => AuServeur("evenement");

    public Task<Selection> SelectionAsync(string code) => AuServeur<Selection>("evenement");
    public Task<Selection> RetenirChampionAsync(string code, string champion) =>
        AuServeur<Selection>("evenement");

    public Task<Selection> VerrouillerAsync(string code, string champion) =>
        AuServeur<Selection>("evenement");

    public Task<Selection> ChoisirSkinAsync(string code, string cote, string champion, int skin) =>
        AuServeur<Selection>("evenement");

    public Task<Selection> ExigerClassiqueAsync(string code, string cote, string champion, bool exige) =>
        AuServeur<Selection>("evenement");

    public Task<Selection> AttribuerChampionAsync(string code, string cote, string champion, long joueurId) =>
        AuServeur<Selection>("evenement");

    public Task<Selection> PretAsync(string code, string cote) =>
        AuServeur<Selection>("evenement");

    // --------------------------------------Généa ∞

    public Task<System.Text.Json.JsonElement> GeneaAsync(
        HttpMethod methode, string route, object corps = null) => AuServeur<JsonElement>("genea");

    // ----------------Images

    public Task<LimitesImages> LimitesImagesAsync() => Faire(() => new LimitesImages(
        LimitesProfil, LimitesEquipe, LimitesOrganisation,
        new[] { "png", "jpg", "gif", "webp" },
        new[] { "mp4", "webm" }), connecte: true);

    /// <summary>
    /// Reading the profile images is an upload with no files and no removals. It returns the
    /// current "moi" map and creates it empty on first use.
    /// </summary>
    public Task<IReadOnlyDictionary<string, string>> MesImagesAsync() =>
        EnvoyerImagesAsync("moi", null, Array.Empty<FichierImage>(), Array.Empty<string>());

    /// <summary>
    /// Validates every file before changing anything, then applies removals, then writes the new
    /// files. A refused file leaves the stored images untouched. A field that is both removed and
    /// uploaded in one call ends up holding the new file.
    /// </summary>
    public Task<IReadOnlyDictionary<string, string>> EnvoyerImagesAsync(
        string cible, string slug, IReadOnlyList<FichierImage> fichiers, IReadOnlyList<string> retirer) =>
        Faire(() =>
        {
            // Any target other than "moi" or "equipes" uses the organisation limits.
            var limites = cible switch
            {
                "moi" => LimitesProfil,
                "equipes" => LimitesEquipe,
                _ => LimitesOrganisation,
            };
            // Images are stored per target and slug, and a null slug is stored under "".
            // MesImagesAsync, which passes null, therefore shares the entry of a "moi" call that
            // passes an empty slug.
            var cle = (cible, slug ?? "");
            // A new entry starts with every allowed field present and set to null, so the returned
            // map always lists all fields of that target.
            if (!_images.TryGetValue(cle, out var courant))
                _images[cle] = courant = limites.Keys.ToDictionary(k => k, _ => (string)null);
            foreach (var f in fichiers)
            {
                // Field names come from the limits table of the target. For "moi", a "logo" field
                // is refused as unknown.
                if (!limites.TryGetValue(f.Champ, out var limite))
                    throw Refus("invalide", "Champ inconnu.", 400, f.Champ);
                // TypesFichier.Type inspects the bytes, not a file name, and returns null for
                // content it does not recognise.
                var type = TypesFichier.Type(f.Contenu);
                // && binds tighter than ||, so the refusal covers unrecognised content, or video
                // sent to a field with no video cap. The message shown depends on whether the
                // field accepts video.
                if (type == null || type.StartsWith("video/") && limite.VideoMo == null)
                    throw Refus(
                        "format",
                        limite.VideoMo == null
                            ? "Image refusée : formats acceptés PNG, JPEG, GIF et WebP."
                            : "Fichier refusé : image PNG, JPEG, GIF ou WebP, ou vidéo MP4 ou WebM.",
                        415,
                        f.Champ);
                // VideoMo is only read for video content, and the check above has already refused
                // video when VideoMo is null, so .Value cannot fail here.
                var plafond = type.StartsWith("video/") ? limite.VideoMo.Value : limite.ImageMo;
                // The cap is in mebibytes. A 20 MB cap allows 20 × 1024 × 1024 = 20,971,520 bytes,
                // and one more byte gets a 413.
                if (f.Contenu.Length > plafond * 1024 * 1024)
                    throw Refus("trop_gros", $"Fichier trop lourd : {plafond} Mo au plus.", 413, f.Champ);
            }
            // Removal names that are not fields of this target are skipped silently instead of
            // refused.
            foreach (var champ in retirer.Where(limites.ContainsKey))
                courant[champ] = null;
            // The MIME type is detected again from the bytes. It is the same value the validation
            // loop saw, since the content has not changed.
            foreach (var f in fichiers)
                // Le monde vit en mémoire : l'image se garde en data URL.
                courant[f.Champ] = $"data:{TypesFichier.Type(f.Contenu)};base64,{Convert.ToBase64String(f.Contenu)}";
            // Returns a new dictionary built from the stored one, so a caller that casts and edits
            // the result does not change the stored images.
            return (IReadOnlyDictionary<string, string>)new Dictionary<string, string>(courant);
        }, connecte: true);

    // --------------------------------------------REDIFFUSIONS

    //  Le match vu par l'enregistreur : la vue que je promets d'enregistrer,
    //  les vues encore libres, les vidéos déjà livrées.
    private VideosMatch EtatVideos(string cup, int tour, int idx)
    {
        // Rebuilds the recording view of one match from _mesPlaces and _videos. Every method that
        // changes a place or a video returns this view.
        var moi = _m.ResumeJoueur(_m.MoiId);
        // Matches are keyed by cup, round and index. The same tuple is used in _mesPlaces, so one
        // user holds at most one place per match.
        var cle = (cup, tour, idx);
        // The promised place is a "side:view" string such as "a:mid", or null when none has been
        // taken.
        var promis = _mesPlaces.GetValueOrDefault(cle);
        // Crosses sides a and b with the six Vues into 12 labels, minus the promised one. That
        // leaves 11 labels while a place is held and 12 otherwise.
        var deposees = new[] { "a", "b" }.SelectMany(c => Vues.Select(v => c + ":" + v))
            .Where(p => p != promis).ToList();
        // The match details are fixed placeholders; only the videos, recorders and places vary.
        var match = new MatchVideos(null, null, false);
        // Lists every video linked to this exact match, of any kind and for any game number.
        var videos = _videos
            .Where(v => v.Cup == cup && v.Tour == tour && v.Idx == idx).ToList();
        // The only possible recorder is the current user, listed once with their place, or nobody
        // at all.
        var enregistreurs = promis == null
            ? Array.Empty<Enregistreur>() : new[] { new Enregistreur(moi, promis) };
        return new VideosMatch(match, videos, enregistreurs, deposees, 
            promis == null ? null : new MaPlace(promis), true);
    }

    //  Une seule page, du plus récent au plus ancien ; pas de curseur suivant.
    public Task<Page<Rediffusion>> RediffusionsAsync(string cup, string semaine, string curseur = null) => Faire(() =>
        new Page<Rediffusion>(
            _videos
                .Where(v => (cup == null || v.Cup == cup)
                         && (semaine == null || v.Semaine == semaine))
                .OrderByDescending(v => v.Le).ToList(),
            null), connecte: true);

    /// <summary>
    /// Read-only; the same view that the recording calls return after changing state.
    /// </summary>
    public Task<VideosMatch> VideosMatchAsync(string cup, int tour, int idx) =>
        Faire(() => EtatVideos(cup, tour, idx), connecte: true);

    /// <summary>
    /// Takes or moves the user's place on one match, checking the place format and the per-round
    /// limit first.
    /// </summary>
    public Task<VideosMatch> EnregistrerMatchAsync(string cup, int tour, int idx, string place) =>
        Faire(() =>
        {
            // The place must split into exactly two parts. "a:top" passes; "a:top:x", "c:top" and
            // "a:coach" are refused with field "place".
            var morceaux = place.Split(':');
            // The side must be "a" or "b" and the view must be one of Vues, compared with case.
            if (morceaux.Length != 2
                || morceaux[0] is not ("a" or "b")
                || !Vues.Contains(morceaux[1]))
                throw Refus("place", "Choisis une vue dans la liste.", 400, "place");
            //  Deux matchs en même temps de la même ronde, jamais plus.
            if (_mesPlaces.Count(p =>
                p.Key.Tour == tour && p.Key != (cup, tour, idx)) >= 2)
                throw Refus("deux_matchs",
                    "Tu enregistres déjà 2 matchs de ce tour, qui se jouent en "
                    + "même temps. Retire-toi d'un des deux pour prendre celui-ci.",
                    422);
            // Overwrites any earlier place on this match, so changing views needs no separate
            // cancel.
            _mesPlaces[(cup, tour, idx)] = place;
            return EtatVideos(cup, tour, idx);
        }, connecte: true);

    /// <summary>
    /// Removing a place that was never taken is not an error; the view is simply returned
    /// unchanged.
    /// </summary>
    public Task<VideosMatch> AnnulerEnregistrementAsync(string cup, int tour, int idx) =>
        Faire(() =>
        {
            _mesPlaces.Remove((cup, tour, idx));
            return EtatVideos(cup, tour, idx);
        }, connecte: true);

    /// <summary>
    /// Accepts a link only after four checks in this order: quality box ticked, known kind, YouTube
    /// URL, and no earlier link of the same kind and game on this match.
    /// </summary>
    public System.Threading.Tasks.Task<VideosMatch> LierVideoAsync(string cup, int tour, int idx, NouvelleVideo video)
        => Faire(() =>
        {
            // The quality flag is what the user declares; nothing in the URL is inspected for
            // resolution or frame rate.
            if (!video.Qualite)
                throw Refus("qualite", "Coche la case : la vidéo doit être en 1080p et 60 images par seconde au minimum.", 400, "qualite");
            // Kinds come from the keys of SortesVideo; the matching value becomes the label stored
            // on the video.
            if (!SortesVideo.ContainsKey(video.Sorte))
                throw Refus("sorte", "Choisis le genre de vidéo.", 400, "sorte");
            if (!System.Text.RegularExpressions.Regex.IsMatch(video.Url.Trim(), @"^https://((www\.|m\.)?youtube\.com/(watch\?v=[\w-]{6,}|live/[\w-]{6,})|youtu\.be/[\w-]{6,})",
                System.Text.RegularExpressions.RegexOptions.IgnoreCase))
                throw Refus("lien", "Colle le lien d'une vidéo YouTube (youtube.com/watch?v=… ou youtu.be/…). Les autres sites ne sont pas acceptés.", 400, "url");
            // A linked video is final: the same kind and game number on this match is refused with
            // 422, and no path removes a video.
            if (_videos.Any(v => v.Cup == cup && v.Tour == tour && v.Idx == idx && v.Sorte == video.Sorte && v.Partie == video.Partie))
                throw Refus("deja_liee", "Tu as déjà lié une vidéo de ce genre à ce match : une vidéo liée ne se remplace pas et ne se retire pas. Écris à un administrateur s'il y a une erreur.", 422, null);
            // The trimmed URL is stored, and heberge is false because the video is only linked,
            // not uploaded.
            AjouterVideo(cup, tour, idx, video.Sorte, video.Partie, video.Url.Trim(), false);
            return EtatVideos(cup, tour, idx);
        }, true);

    /// <summary>
    /// Appends a replay video with the next id, the current ISO week label, the kind's display
    /// label and the user's name as author.
    /// </summary>
    private void AjouterVideo(string cup, int tour, int idx, string sorte, int partie, string url, bool heberge)
    {
        // Uses local time, unlike the UTC stamps elsewhere in this class. The week label therefore
        // follows the machine's calendar.
        System.DateTimeOffset maintenant = System.DateTimeOffset.Now;
        // ISO year followed by a zero-padded two-digit ISO week, so week 7 becomes "07". Near year
        // boundaries, the ISO year can differ from the calendar year.
        string semaine = $"{System.Globalization.ISOWeek.GetYear(maintenant.DateTime)}{System.Globalization.ISOWeek.GetWeekOfYear(maintenant.DateTime):00}";
        // The post-increment hands out ids in order starting from the current _prochaineVideo. The
        // game number is clamped to 1–7, so 0 is stored as 1 and 9 as 7.
        _videos.Add(new Rediffusion(_prochaineVideo++, semaine, cup, tour, idx, null, null, sorte, SortesVideo[sorte],
            System.Math.Clamp(partie, 1, 7), url, _m.ResumeJoueur(_m.MoiId).Nom, heberge, maintenant));
    }

    /// <summary>
    /// Uploads to the video service are always refused in the demo. The message points the user to
    /// linking instead.
    /// </summary>
    public System.Threading.Tasks.Task<EnvoiVideo> CommencerEnvoiVideoAsync(string cup, int tour, int idx, DebutEnvoiVideo envoi)
        => Faire<EnvoiVideo>(() => throw Refus("simulation", "En mode démo, l'envoi vers YouTube est fermé : colle plutôt un lien.", 422, null), true);

    /// <summary>
    /// No upload can have been started, so finishing one always reports it as not found.
    /// </summary>
    public System.Threading.Tasks.Task<VideoEnvoyee> TerminerEnvoiVideoAsync(string id, string video)
        => Faire<VideoEnvoyee>(() => throw Refus("introuvable", "Envoi introuvable.", 404, null), true);

    /// <summary>
    /// Lists every place the user holds, each labelled with the current week. Its flag is true when
    /// any video of any kind is linked to that match. All videos are listed as well.
    /// </summary>
    public System.Threading.Tasks.Task<MesVideos> MesVideosAsync() => Faire(() =>
    {
        // Same ISO year-and-week format as AjouterVideo, computed again at call time from local
        // time.
        string semaine = $"{System.Globalization.ISOWeek.GetYear(System.DateTime.Now)}{System.Globalization.ISOWeek.GetWeekOfYear(System.DateTime.Now):00}";
        return new MesVideos(
            _mesPlaces.Select(p => new EngagementVideo(p.Key.Item1, semaine, p.Key.Item2, p.Key.Item3, null, null, p.Value, false,
                _videos.Any(v => v.Cup == p.Key.Item1 && v.Tour == p.Key.Item2 && v.Idx == p.Key.Item3))).ToList(),
            _videos.ToList());
    }, true);

    /// <summary>
    /// A single newsletter, built from the fixed InfolettreDemo.
    /// </summary>
    public System.Threading.Tasks.Task<System.Collections.Generic.IReadOnlyList<InfolettreResume>> InfolettresAsync()
        => Faire<System.Collections.Generic.IReadOnlyList<InfolettreResume>>(() =>
            [new InfolettreResume(InfolettreDemo.Slug, InfolettreDemo.Titre, InfolettreDemo.Libelle, InfolettreDemo.PublieeLe)], true);

    /// <summary>
    /// Only the demo slug is known; every other slug gets a 404. The same instance is returned each
    /// time.
    /// </summary>
    public System.Threading.Tasks.Task<Infolettre> InfolettreAsync(string slug) => Faire(() =>
    {
        // Comparison is ordinal and case-sensitive.
        if (slug != InfolettreDemo.Slug)
            throw Refus("introuvable", "Infolettre introuvable.", 404, null);
        return InfolettreDemo;
    }, true);

    /// <summary>
    /// The current user is the main account, with no linked accounts.
    /// </summary>
    public System.Threading.Tasks.Task<ComptesLies> ComptesLiesAsync() => Faire(() =>
        new ComptesLies(_m.ResumeJoueur(_m.MoiId), true, System.Array.Empty<CompteLie>(), 4, 6), true);

    /// <summary>
    /// Linking, unlinking and creating secondary accounts always refuse. Linking and creation say
    /// why with a "simulation" code; unlinking reports a missing link.
    /// </summary>
    public System.Threading.Tasks.Task<ComptesLies> LierCompteAsync(string jetonAutre, string sorte, string note)
        => Faire<ComptesLies>(() => throw Refus("simulation", "En mode démo, les comptes ne se lient pas : essaie avec le vrai serveur.", 422, null), true);

    public System.Threading.Tasks.Task<ComptesLies> DelierCompteAsync(long userId)
        => Faire<ComptesLies>(() => throw Refus("introuvable", "Lien introuvable.", 404, null), true);

    public System.Threading.Tasks.Task CreerCompteSecondaireAsync(string nomUtilisateur, string courriel)
        => Faire(() => throw Refus("simulation", "En mode démo, aucun compte n'est créé : essaie avec le vrai serveur.", 422, null), true);

    /// <summary>
    /// Any code is treated as expired, so no secondary login can be completed.
    /// </summary>
    public System.Threading.Tasks.Task<ReponseConnexion> ConfirmerCompteSecondaireAsync(string code, string motDePasse)
        => Faire<ReponseConnexion>(() => throw Refus("code", "Le code a expiré. Recommence.", 400, "code"), true);

    /// <summary>
    /// Exports an indented JSON document with the Web defaults of System.Text.Json (camelCase
    /// names). The top-level names "simulation" and "compte_principal" already start in lower case
    /// and come out unchanged.
    /// </summary>
    public System.Threading.Tasks.Task<byte[]> MesDonneesAsync() => Faire(() =>
        System.Text.Json.JsonSerializer.SerializeToUtf8Bytes(
            new { simulation = true, compte_principal = ConstruireMoi() },
            new System.Text.Json.JsonSerializerOptions(System.Text.Json.JsonSerializerDefaults.Web) { WriteIndented = true }), true);

    /// <summary>
    /// Account deletion is refused, so the demo state survives the call.
    /// </summary>
    public System.Threading.Tasks.Task SupprimerMonCompteAsync(string motDePasse)
        => Faire(() => throw Refus("simulation", "En mode démo, rien n'est supprimé.", 422, null), true);

    /// <summary>
    /// Every try-out and team-note call faults with the "try-outs" domain.
    /// </summary>
    public System.Threading.Tasks.Task<ListeTryouts> TryoutsAsync() => AuServeur<ListeTryouts>("try-outs");
    public System.Threading.Tasks.Task<JoueursATester> JoueursATesterAsync() => AuServeur<JoueursATester>("try-outs");
    public System.Threading.Tasks.Task<DetailTryout> CreerTryoutAsync(NouveauTryout tryout) => AuServeur<DetailTryout>("try-outs");
    public System.Threading.Tasks.Task<DetailTryout> TryoutAsync(long id) => AuServeur<DetailTryout>("try-outs");
    public System.Threading.Tasks.Task<DetailTryout> AvisTryoutAsync(long id, string verdict, string commentaire, System.Collections.Generic.IReadOnlyList<int> objectifs) => AuServeur<DetailTryout>("try-outs");
    public System.Threading.Tasks.Task<DetailTryout> RelierPartieTryoutAsync(long id, string partie) => AuServeur<DetailTryout>("try-outs");
    public System.Threading.Tasks.Task<DetailTryout> DelierPartieTryoutAsync(long id, string partie) => AuServeur<DetailTryout>("try-outs");
    public System.Threading.Tasks.Task<DetailTryout> DeciderTryoutAsync(long id, string decision) => AuServeur<DetailTryout>("try-outs");
    public System.Threading.Tasks.Task<System.Collections.Generic.IReadOnlyList<ObjectifsGardes>>
        GarderObjectifsAsync(long equipe, string nom, System.Collections.Generic.IReadOnlyList<string> lignes)
        => AuServeur<System.Collections.Generic.IReadOnlyList<ObjectifsGardes>>("try-outs");
    public System.Threading.Tasks.Task SupprimerObjectifsGardesAsync(long id) => AuServeur("try-outs");
    public System.Threading.Tasks.Task<NotesEquipe> NotesEquipeAsync(long equipe, long joueur) => AuServeur<NotesEquipe>("try-outs");
    public System.Threading.Tasks.Task<NotesEquipe> AjouterNoteEquipeAsync(long equipe, long joueur, string texte) => AuServeur<NotesEquipe>("try-outs");
    public System.Threading.Tasks.Task SupprimerNoteEquipeAsync(long id) => AuServeur("try-outs");

    /// <summary>
    /// The list of kinds is public and static, so the same array instance is shared by every
    /// reader.
    /// </summary>
    public static readonly string[] SortesDispo = ["competition", "scrim", "pratique", "recrutement", "duo", "3v3", "5v5", "coaching"];
    /// <summary>
    /// Help texts keyed by streaming service, one per supported service.
    /// </summary>
    private static readonly System.Collections.Generic.Dictionary<string, string> AideChaines =
        new()
        {
            ["twitch"] = "Ton nom de chaîne Twitch, ou l'adresse twitch.tv/…",
            ["kick"] = "Ton nom de chaîne Kick, ou l'adresse kick.com/…",
            ["youtube"] = "Seulement l'adresse youtube.com/channel/UC… (dans YouTube Studio → Personnalisation → Informations de base).",
            ["facebook"] = "L'adresse de ta page ou de ton profil Facebook Gaming.",
        };

    internal static ChaineService? LireChaine(string? valeur, ChaineService? avant, string service, string prefixe)
    {
        // A field missing from the request means no change, which is different from an empty
        // field.
        if (valeur is null)
            return avant;
        // A field made only of spaces clears the channel.
        if (valeur.Trim().Length == 0)
            return null;
        var v = valeur.Trim();
        // For "youtube", only a channel address containing youtube.com/channel/UC passes,
        // case-insensitive. Handles and custom addresses are refused with field "youtube".
        if (service == "youtube" && !v.Contains("youtube.com/channel/UC", System.StringComparison.OrdinalIgnoreCase))
            throw Refus("youtube_invalide", "Pour YouTube, seule l'adresse youtube.com/channel/UC… est acceptée.", 400, "youtube");
        // Only a leading '@' is stripped, and only when the prefix is added. An address that
        // starts with http keeps any '@' it contains.
        return new ChaineService(v.StartsWith("http", System.StringComparison.OrdinalIgnoreCase) ? v : prefixe + v.TrimStart('@'), false);
    }
    /// <summary>
    /// The weekly ticket price in cents. It is used for quotes, reserve costs in cents and the
    /// token cost of reserve tickets.
    /// </summary>
    private static readonly Prix PrixBillet = new(500, "CAD");
    /// <summary>
    /// Each pack lists its key, tokens, bonus tokens and pre-tax price in cents. The index of a
    /// pack in this array sets its rank in MesJetonsAsync.
    /// </summary>
    private static readonly (string Cle, int Jetons, int Bonus, int Prix)[] PaquetsDemo =
        [("p1", 500, 0, 500), ("p2", 1000, 100, 1000), ("p3", 2000, 400, 2000)];
    /// <summary>
    /// Policy documents by id, version and title.
    /// </summary>
    private static readonly (string Id, string Version, string Nom)[] Documents =
        [("reglements", "3.0", "Règlements des compétitions"), ("conditions", "1.2", "Conditions d'utilisation")];

    /// <summary>
    /// Help articles with slug, title and HTML body. AideAsync files the first two under "Premiers
    /// pas" and the rest under "Compétitions", so reordering this array changes their sections.
    /// </summary>
    private static readonly Article[] Articles =
    [
        new Article("introduction", "Bienvenue dans le grimoire", "<p>L'application Aldanix réunit tout ce qu'offrait le site : ton compte, ton équipe, les Cups du samedi et l'événement en direct.</p><h2>Par où commencer</h2><ol><li>Dis-nous qui tu es (joueur, coach, streamer).</li><li>Lie ton compte Riot depuis le client LoL ouvert.</li><li>Lie Discord.</li><li>Remplis ta fiche, puis fonde ou rejoins une confrérie.</li></ol>"),
        new Article("liaison-riot", "Lier ton compte Riot", "<p>Ouvre League of Legends et connecte-toi. Dans <b>Mon bestiaire</b>, l'application te propose le compte connecté.</p><h2>La preuve par l'icône</h2><p>Pour prouver que le compte est à toi, l'application change ton icône de profil pour celle que demande le site, attend que Riot la voie, puis remet ton icône d'origine. Tu n'as rien à faire.</p>"),
        new Article("cups", "Les Cups du samedi", "<p>Chaque semaine de compétition, ton équipe choisit une Cup selon son rang : Fury (Fer à Or), DoDo (Platine à Diamant), Amy (Maître et plus) ou Crazy (ouverte à tous).</p><h2>Les étapes</h2><ol><li>Chaque joueur principal vote pour la Cup.</li><li>Vous dites quand vous pouvez jouer.</li><li>Le capitaine pige une case à l'aveugle.</li><li>Le samedi, vous jouez votre match.</li></ol>"),
        new Article("conclave", "La sélection des champions", "<p>Pendant un match de Cup, le capitaine de chaque côté choisit et bannit à son tour. Un clic retient un champion ; le gros cachet <b>LOCK IN</b> le verrouille.</p>"),
        new Article("lobby", "Le lobby et les invitations", "<p>L'écran <b>Le lobby</b> montre ton lobby League of Legends en direct et les invitations reçues. Le bouton « Convoquer ma confrérie » envoie une invitation à tes coéquipiers depuis ton client.</p>"),
    ];

    /// <summary>
    /// Fixed reference data that ReferentielAsync returns with connecte set to false. The arguments
    /// are positional, so their order must match the Referentiel constructor; the null entries fill
    /// slots that the demo leaves empty.
    /// </summary>
    private static readonly Referentiel LeReferentiel = new(
        [
            new CupReferentiel("division_toxique", "Fury Cup", "Fer → Or", "#c2412b", null, 0),
            new CupReferentiel("division_ultra_toxique", "DoDo Cup", "Platine → Diamant", "#b03a78", null, 1),
            new CupReferentiel("supreme_toxicite", "Amy Cup", "Maître → Challenger", "#2d7d9a", null, 2),
            new CupReferentiel("troll_smurf", "Crazy Cup", "Ouverte à tous", "#6a3fb5", null, 3),
        ],
        new System.Collections.Generic.Dictionary<string, string> { ["top"] = "Top", ["jungle"] = "Jungle", ["mid"] = "Mid", ["adc"] = "ADC", ["support"] = "Support" },
        new System.Collections.Generic.Dictionary<string, string> { ["sem_soir"] = "Soirs de semaine", ["sem_jour"] = "Jours de semaine", ["samedi"] = "Samedi", ["dimanche"] = "Dimanche", ["nuit"] = "Tard le soir / nuit" },
        new System.Collections.Generic.Dictionary<string, string> { ["competitions"] = "Compétitions", ["tournois"] = "Tournois", ["ranked"] = "Ranked (Solo/Duo)", ["flex"] = "Flex", ["aram"] = "ARAM" },
        new System.Collections.Generic.Dictionary<string, string> { ["semaine"] = "En semaine", ["fin"] = "La fin de semaine", ["deux"] = "En semaine et la fin de semaine" },
        new System.Collections.Generic.Dictionary<string, string> { ["sub_top"] = "Remplaçant Top", ["sub_jungle"] = "Remplaçant Jungle", ["sub_mid"] = "Remplaçant Mid", ["sub_adc"] = "Remplaçant ADC", ["sub_support"] = "Remplaçant Support", ["coach"] = "Coach", ["streamer"] = "Streamer" },
        new System.Collections.Generic.Dictionary<string, string> { ["joueur"] = "Joueur", ["coach"] = "Coach", ["streamer"] = "Streamer", ["commanditaire"] = "Commanditaire" },
        new System.Collections.Generic.Dictionary<string, string> { ["ecole"] = "École", ["ville"] = "Ville", ["province"] = "Province ou État", ["pays"] = "Pays", ["ligue"] = "Ligue", ["club"] = "Club", ["entreprise"] = "Entreprise" },
        new System.Collections.Generic.Dictionary<string, string> { ["annonce"] = "Annonce", ["recrutement"] = "Recrutement", ["resultat"] = "Résultat", ["evenement"] = "Événement" },
        new System.Collections.Generic.Dictionary<string, ModeRecherche>
        {
            ["solo"] = new("Classé Solo/Duo", 1),
            ["flex"] = new("Classé Flex", 4),
            ["normal"] = new("Faille de l'invocateur (normale)", 4),
            ["aram"] = new("ARAM", 4),
        },
        new System.Collections.Generic.Dictionary<string, string> { ["maintenant"] = "Maintenant", ["h1"] = "Dans 1 heure", ["h2"] = "Dans 2 heures", ["soir"] = "Ce soir" },
        new System.Collections.Generic.Dictionary<string, string> { ["bo1"] = "Une partie", ["bo3"] = "Deux de trois", ["bo5"] = "Trois de cinq" },
        new System.Collections.Generic.Dictionary<string, string> { ["bo1"] = "BO1 à tous les tours", ["bo3f"] = "BO1, puis finale en BO3", ["bo3s"] = "BO1, puis demi-finales et finale en BO3", ["bo3"] = "BO3 à tous les tours" },
        ["na1"],
        new System.Collections.Generic.Dictionary<string, string> { ["QC"] = "Québec", ["ON"] = "Ontario", ["NB"] = "Nouveau-Brunswick", ["US"] = "États-Unis" },
        null,
        null,
        null,
        null,
        null,
        new System.Collections.Generic.Dictionary<string, string> { ["special"] = "Événement spécial", ["competition"] = "Compétition maison", ["tournoi"] = "Tournoi", ["lan"] = "LAN", ["scrim"] = "Scrim", ["stream"] = "Stream", ["communaute"] = "Communauté" },
        new System.Collections.Generic.Dictionary<string, string> { ["auto"] = "Automatique", ["top"] = "Top", ["jungle"] = "Jungle", ["mid"] = "Mid", ["adc"] = "ADC", ["support"] = "Support" });

    /// <summary>
    /// Profile image fields. Only the avatar entry has a second, non-null cap, so it is the only
    /// profile field that accepts video.
    /// </summary>
    private static readonly System.Collections.Generic.Dictionary<string, LimiteImage> LimitesProfil = new()
    {
        ["avatar"] = new(20, 20),
        ["banniere"] = new(5, null),
        ["fond"] = new(5, null),
    };
    /// <summary>
    /// Team fields; banniere and fond also accept video, while logo and bande accept images only.
    /// </summary>
    private static readonly System.Collections.Generic.Dictionary<string, LimiteImage> LimitesEquipe = new()
    {
        ["logo"] = new(15, null),
        ["banniere"] = new(15, 60),
        ["bande"] = new(15, null),
        ["fond"] = new(15, 60),
    };
    /// <summary>
    /// Organisation fields, also used for any image target not listed in EnvoyerImagesAsync.
    /// </summary>
    private static readonly System.Collections.Generic.Dictionary<string, LimiteImage> LimitesOrganisation = new()
    {
        ["logo"] = new(15, null),
        ["banniere"] = new(15, 60),
    };
    /// <summary>
    /// Recording views. EnregistrerMatchAsync checks places against these, and EtatVideos builds
    /// the place labels from them.
    /// </summary>
    private static readonly string[] Vues = ["auto", "top", "jungle", "mid", "adc", "support"];
    /// <summary>
    /// Video kinds accepted by LierVideoAsync. The key is stored as Sorte and the value as its
    /// display label.
    /// </summary>
    private static readonly System.Collections.Generic.Dictionary<string, string> SortesVideo = new()
    {
        ["match"] = "Match",
        ["coach"] = "Version du coach",
        ["joueur"] = "Point de vue d'un joueur",
        ["commentaire"] = "Commentaires",
    };

    /// <summary>
    /// The one newsletter that InfolettresAsync and InfolettreAsync serve. Its slug is the only one
    /// InfolettreAsync accepts.
    /// </summary>
    private static readonly Infolettre InfolettreDemo = new(
        "2026-10",
        "L'infolettre d'essai (démo)",
        "Octobre 2026",
        "Ceci est une infolettre inventée pour le mode démo : la vraie arrive du serveur.",
        new[]
        {
            new SectionInfolettre("Les Cups du samedi", "Chaque samedi, quatre Cups selon ton rang. Inscris ton équipe avant vendredi soir.", "/cups", "Voir les Cups"),
            new SectionInfolettre("Le palmarès", "Les classements du trimestre et de l'année sont maintenant dans l'application.", "/palmares", "Ouvrir le palmarès"),
        },
        new System.DateTimeOffset(2026, 10, 1, 12, 0, 0, System.TimeSpan.Zero));
}
