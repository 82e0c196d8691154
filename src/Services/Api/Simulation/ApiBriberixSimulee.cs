using System;
using System.Threading.Tasks;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace garnevan.sydario.com.Services.Api.Simulation;

/// <summary>
/// Arrière-scène simulée (mode test) : l'app fonctionne comme si chaque action touchait un véritable serveur.
/// Implémente <see cref="IApiBriberix"/>, mais sans appel HTTP.
/// </summary>
public sealed partial class ApiBriberixSimulee : IApiBriberix
{
    public async Task<MesBillets> MesBilletsAsync() => await Faire(() =>
    {
        var cups = CupsBillets();
        var prix = System.Linq.Enumerable.ToDictionary(cups, c => c.Cle, c => new PrixCup(PrixBillet, new Prix(75, "CAD"), 0, _billets.GetValueOrDefault(c.Cle) > 0));
        return new MesBillets(cups, SemaineCourante(), true, false, 99, 9,
            _billets.Select(b => new BilletCup(b.Key, b.Value, cups.FirstOrDefault(c => c.Cle == b.Key)?.Nom, "Billet de la semaine")).ToList(),
            null, new[] { new PrixJoueur(_m.ResumeJoueur(_m.MoiId), true, null, prix) }, null,
            new ReserveBillets(_reserve), false, _soldeJetons);
    }, true);

    /// <summary>Devis du tirage simulé (pas de coéquipiers en démo).</summary>
    private Devis DevisSimule(DemandeDevis d)
    {
        if (d.Autres.Count > 0 || d.Coequipiers.Count > 0)
            throw Refus("refuse", "Mode démo : seul ton propre billet peut être simulé.", 422);
        if (!d.PourMoi) throw Refus("refuse", "Choisis au moins une personne.", 422);

        var semaines = d.Etendue == "trimestre"
            ? Enumerable.Range(0, 13).Select(i => SemaineCourante() + (i == 0 ? "" : $"+{i}")).ToList()
            : new List<string> { SemaineCourante() };

        var moi = _m.ResumeJoueur(_m.MoiId);
        var lignes = semaines.Select(s => new LigneDevis(moi, moi.Nom, PrixBillet, s)).ToList();
        int total = PrixBillet.Cents * semaines.Count;
        int taxes = (int)Math.Round(total * 0.14975);
        return new Devis(d.Cup, semaines, lignes, new Prix(total, "CAD"), new Prix(taxes, "CAD"), new Prix(total + taxes, "CAD"), false, null, null);
    }

    public async Task<Devis> DevisBilletsAsync(DemandeDevis d) => await Faire(() => DevisSimule(d), true);

    public async Task<ResultatAchat> AcheterBilletsAsync(DemandeDevis d) => await Faire(() =>
    {
        var devis = DevisSimule(d);
        _billets[d.Cup] = _billets.GetValueOrDefault(d.Cup) + 1; // le billet de cette semaine
        _reserve += devis.Semaines.Count - 1;                     // les autres partent en réserve
        _factures.Add(new Facture(_m.Nouvel(), DateTimeOffset.UtcNow, $"Billets de Cup ({d.Etendue})", devis.Total, null));
        return new ResultatAchat("paye", null, null, null, null);
    }, true);

    public async Task<ResultatAchat> ReserverBilletsAsync(string cup, int nombre, bool avecJetons) => await Faire(() =>
    {
        if (nombre < 1) throw Refus("nombre_invalide", "Au moins un billet.", 400, "nombre");
        int cout = PrixBillet.Cents * nombre;
        if (avecJetons)
        {
            if (_soldeJetons < cout) throw Refus("jetons_insuffisants", "Tu n'as pas assez de jetons.", 422);
            _soldeJetons -= cout;
            _mouvements.Insert(0, new MouvementJetons(-cout, "billets", $"Réserve : {nombre} billet(s)", DateTimeOffset.UtcNow));
        }
        _reserve += nombre;
        return new ResultatAchat("paye", null, null, null, null);
    }, true);

    /// <summary>Pont local simulé — pas de vrai partage : on renvoie l'adresse du site pour que l'app l'ouvre au navigateur.</summary>
    public async Task<PontSite> PontAsync(string vers) => await Faire(() =>
        new PontSite(new Uri(NavigationSite.Racine, vers).AbsoluteUri, DateTimeOffset.UtcNow.AddSeconds(60)), true);

    private static ApiErreur PasEnDemo() => Refus("pas_en_demo", "Les tournois d'organisation ne sont pas simulés : ils sont déjà sur le serveur.", 501);

    public Task<GabaritsTournoi> GabaritsTournoiAsync(long? organisationId = null) => Task.FromException<GabaritsTournoi>(PasEnDemo());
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
    private static Prix TaxesDe(int cents) => Cad((int)Math.Round(cents * 0.14975));

    public async Task<MesJetons> MesJetonsAsync() => await Faire(() => new MesJetons(_soldeJetons, true, "demo", "QC",
        PaquetsDemo.Select((p, i) => new PaquetJetons(p.Cle, i + 1, p.Jetons, p.Bonus, p.Jetons + p.Bonus, Cad(p.Prix), TaxesDe(p.Prix), Cad(p.Prix + TaxesDe(p.Prix).Cents), null)).ToList(),
        _mouvements.ToList()), true);

    public async Task<ResultatAchat> AcheterJetonsAsync(string paquet) => await Faire(() =>
    {
        var p = PaquetsDemo.FirstOrDefault(x => x.Cle == paquet);
        if (p.Cle is null) throw Refus("refuse", "Ce paquet n'existe pas.", 422);
        _soldeJetons += p.Jetons + p.Bonus;
        _mouvements.Insert(0, new MouvementJetons(p.Jetons + p.Bonus, "achat", $"Achat de {p.Jetons + p.Bonus} jetons (démo)", DateTimeOffset.UtcNow));
        _factures.Add(new Facture(_m.Nouvel(), DateTimeOffset.UtcNow, $"Jetons ({p.Jetons + p.Bonus})", Cad(p.Prix + TaxesDe(p.Prix).Cents), null));
        return new ResultatAchat("paye", null, null, null, null);
    }, true);

    private DevisForfait DevisDemo(string? cup)
    {
        var cups = CupsBillets();
        string? pris = cups.FirstOrDefault(c => c.Cle == cup)?.Cle ?? cups.FirstOrDefault()?.Cle;
        return new DevisForfait(
            [new LigneForfait("premium", "Premium pour la saison", Cad(1999), Cad(2499), false), new LigneForfait("certification", "Certification", Cad(0), Cad(500), true), new LigneForfait("billet", "Billet de la Cup de ton rang", Cad(1000), Cad(1000), true, pris)],
            Cad(2999), TaxesDe(2999), Cad(2999 + TaxesDe(2999).Cents), Cad(3999), Cad(1000), true, true, pris, null, false,
            cups.Select(c => new ChoixCupForfait(c.Cle, c.Nom, Cad(1000), Cad(0))).ToList(), pris);
    }

    public async Task<MonForfait> MonForfaitAsync(string? cup = null) => await Faire(() => new MonForfait(
        _forfait.Length > 0 ? _forfait : "gratuit", _forfait.Length > 0, true, "demo", "QC",
        _forfait.Length > 0 ? null : DevisDemo(cup),
        [new SignatureCadeau("username", "Ton nom d'utilisateur"), new SignatureCadeau("anonyme", "Anonyme")]), true);

    public async Task<ResultatAchat> AcheterForfaitAsync(string cup) => await Faire(() =>
    {
        if (_forfait.Length > 0) throw Refus("refuse", "Ton forfait est déjà actif.", 422);
        _forfait = "premium";
        _factures.Add(new Facture(_m.Nouvel(), DateTimeOffset.UtcNow, "Forfait Parfait (démo)", DevisDemo(cup).Total, null));
        return new ResultatAchat("paye", null, null, null, null);
    }, true);

    public Task<ForfaitCadeau> ForfaitCadeauAsync(string joueur, string? cup = null) => Faire<ForfaitCadeau>(() => throw Refus("introuvable", "Membre introuvable. Écris son nom d'utilisateur ou son Riot ID.", 404, "joueur"), true);
    public Task<ResultatAchat> OffrirForfaitAsync(string joueur, string signature, string cup) => Faire<ResultatAchat>(() => throw Refus("introuvable", "Membre introuvable. Écris son nom d'utilisateur ou son Riot ID.", 404, "joueur"), true);

    // ---- Mode de paiement simulé (réel / test / démo) ----

    public async Task<ModePaiement> ModePaiementAsync() => await Faire(() => new ModePaiement("demo", ["reel", "test", "demo"], false), true);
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
}
