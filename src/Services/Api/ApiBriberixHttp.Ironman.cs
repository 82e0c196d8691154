/*
 * Maps each operation of IApiBriberix in this part onto one call to the shared Envoyer helper.
 * Each call passes an HTTP verb, a relative path assembled from the arguments and, where needed,
 * an anonymous body object or multipart content. String path segments and most query values go
 * through E, Uri.EscapeDataString or Q before being concatenated, while numeric ids are
 * interpolated directly. Methods that need only one field of the reply ask Envoyer for a
 * JsonObject, read that field by name and convert it with the System.Text.Json explicit casts,
 * using ?? where a default is wanted. Each method here issues exactly one request, and none of
 * them declares fields or keeps anything between calls.
 */
using System.Net.Http.Headers;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace garnevan.sydario.com.Services.Api;

/// <summary>Client HTTP principal de l'API BRIBERIX (réseau + parsing).</summary>
public sealed partial class ApiBriberixHttp : IApiBriberix, IDisposable
{
    /// <summary>Le mien.</summary>
    public Task<MonForfait?> MonForfaitAsync(string? cup = null)
        => Envoyer<MonForfait>(HttpMethod.Get, "moi/forfait" + Q(("cup", cup)));

    /// <summary>Acheter le.</summary>
    public Task<ResultatAchat?> AcheterForfaitAsync(string cup)
        => Envoyer<ResultatAchat>(HttpMethod.Post, "forfait/achat", new { cup });

    /// <summary>Cadeau.</summary>
    public Task<ForfaitCadeau?> ForfaitCadeauAsync(string joueur, string? cup = null)
        => Envoyer<ForfaitCadeau>(HttpMethod.Get,
            "forfait/cadeau" + Q(("joueur", joueur), ("cup", cup)));

    /// <summary>Offrir le.</summary>
    public Task<ResultatAchat?> OffrirForfaitAsync(string joueur, string signature, string cup)
        => Envoyer<ResultatAchat>(HttpMethod.Post, "forfait/offrir",
            new { joueur, signature, cup });
    /// <summary>Mode paiement.</summary>
    public Task<ModePaiement?> ModePaiementAsync()
        => Envoyer<ModePaiement>(HttpMethod.Get, "admin/paiement/mode");

    /// <summary>Changer mode paiement.</summary>
    public Task<ModePaiement?> ChangerModePaiementAsync(string mode)
        => Envoyer<ModePaiement>(HttpMethod.Put, "admin/paiement/mode", new { mode });

    /// <summary>Changer étiquettes.</summary>
    public Task ChangerEtiquettesAsync(long joueurId, bool? riot = null, bool? ancienRiot = null,
        bool? alphaLady = null, string? cohorte = null, bool? alphaBoy = null)
        => Envoyer(HttpMethod.Put, $"admin/joueurs/{joueurId}/etiquettes",
            new { riot, ancienRiot, alphaLady, alphaBoy, cohorte });
    /// <summary>Versions ouvertes.</summary>
    public Task<VersionsOuvertes?> VersionsOuvertesAsync()
        => Envoyer<VersionsOuvertes>(HttpMethod.Get, "admin/app/versions");

    /// <summary>Règle version minimale.</summary>
    public async Task<string?> RegleVersionMinimaleAsync(string version)
        => (string?)(await Envoyer<JsonObject>(HttpMethod.Put, "admin/app/version-minimale",
            new { version }))?["versionMinimale"];
    /// <summary>Membres etapes.</summary>
    public Task<IReadOnlyList<MembreEtapes>> MembresEtapesAsync()
        => Envoyer<IReadOnlyList<MembreEtapes>>(HttpMethod.Get, "admin/membres/etapes");

    /// <summary>Relancer membre.</summary>
    public Task RelancerMembreAsync(long id, string etape)
        => Envoyer(HttpMethod.Post, $"admin/membres/{id}/relance", new { etape });

    // ---- Ironman ----

    /// <summary>Liste des ironmans par état.</summary>
    public Task<IReadOnlyList<IronmanResume>?> IronmansAsync(string etat)
        => Envoyer<IReadOnlyList<IronmanResume>>(HttpMethod.Get, "ironman?etat=" + E(etat));

    /// <summary>Détail d'un ironman.</summary>
    public Task<IronmanDetail?> IronmanAsync(long id)
        => Envoyer<IronmanDetail>(HttpMethod.Get, $"ironman/{id}");

    /// <summary>Ladder ironman.</summary>
    public Task<IReadOnlyList<LigneLadderIronman>?> LadderIronmanAsync(string format,
        string? carte = null, string? type = null, string? categorie = null)
        => Envoyer<IReadOnlyList<LigneLadderIronman>>(HttpMethod.Get,
            "ironman/ladder" + Q(("format", format), ("carte", carte), ("type", type), ("categorie", categorie)));

    /// <summary>Classement d'une saison.</summary>
    public Task<SaisonIronman?> SaisonIronmanAsync(string format, string carte, string type,
        string categorie, int? annee = null, int? top = null)
        => Envoyer<SaisonIronman>(HttpMethod.Get, "ironman/saison" + Q(
            ("format", format), ("carte", carte), ("type", type), ("categorie", categorie),
            ("annee", annee?.ToString()), ("top", top?.ToString())));

    /// <summary>Régions.</summary>
    public Task<RegionsIronman?> RegionsListeIronmanAsync()
        => Envoyer<RegionsIronman>(HttpMethod.Get, "ironman/etats");

    /// <summary>Classement régions.</summary>
    public async Task<IReadOnlyList<LigneRegionIronman>> ClassementRegionsIronmanAsync(string mode, int? annee = null)
        => (await Envoyer<ClassementRegions>(HttpMethod.Get,
            "ironman/regions" + Q(("mode", mode), ("annee", annee?.ToString()))))?.Lignes
           ?? [];

    /// <summary>Créer.</summary>
    public Task<IronmanCree?> CreerIronmanAsync(NouvelIronman n)
        => Envoyer<IronmanCree>(HttpMethod.Post, "ironman", n);

    /// <summary>Payer mon billet.</summary>
    public Task<ResultatAchat?> PayerMonBilletIronmanAsync(long id, long entree)
        => Envoyer<ResultatAchat>(HttpMethod.Post, $"ironman/{id}/inscription/{entree}/mon-billet", new { });

    /// <summary>Offrir des billets à des amis.</summary>
    public Task<ResultatAchat?> OffrirBilletsAAmisAsync(long id, IReadOnlyList<string> pour, bool anonyme, string nom, string message)
        => Envoyer<ResultatAchat>(HttpMethod.Post, $"ironman/{id}/billets-offerts",
            new { pour, anonyme, nom, message });

    /// <summary>Amis à qui offrir des billets.</summary>
    public Task<AmisAOffrir?> AmisAOffrirAsync()
        => Envoyer<AmisAOffrir>(HttpMethod.Get, "ironman/amis-a-qui-offrir");

    /// <summary>Mes billets reçus.</summary>
    public Task<MesBilletsDonnes?> MesBilletsDonnesAsync()
        => Envoyer<MesBilletsDonnes>(HttpMethod.Get, "ironman/billets-donnes");

    /// <summary>Utiliser un billet reçu.</summary>
    public async Task<string?> UtiliserBilletDonneAsync(long billet, long ironman, string coequipier)
        => (string?)(await Envoyer<JsonObject>(HttpMethod.Post, $"ironman/billets-donnes/{billet}/utiliser",
            new { ironman, coequipier }))?["statut"];

    /// <summary>Annuler un billet pas encore utilisé.</summary>
    public Task AnnulerBilletDonneAsync(long billet)
        => Envoyer(HttpMethod.Post, $"ironman/billets-donnes/{billet}/annuler", new { });

    /// <summary>Payer ma place comme coéquipier (billet non utilisé d'un ami).</summary>
    public Task<ResultatAchat?> PayerMaPlaceCoequipierAsync(long billet)
        => Envoyer<ResultatAchat>(HttpMethod.Post, $"ironman/billets-donnes/{billet}/payer-ma-place", new { });

    /// <summary>Refuser une mise en équipe (le billet revient à l'acheteur).</summary>
    public Task RefuserCoequipierAsync(long billet)
        => Envoyer(HttpMethod.Post, $"ironman/billets-donnes/{billet}/refuser", new { });

    /// <summary>Donner des billets (offre privée).</summary>
    public Task DonnerBilletsAsync(NouveauBilletDonne b)
        => Envoyer(HttpMethod.Post, "ironman/billets-donnes", b);

    /// <summary>Billets que j'ai envoyés.</summary>
    public Task<BilletsEnvoyes?> BilletsEnvoyesAsync()
        => Envoyer<BilletsEnvoyes>(HttpMethod.Get, "ironman/billets-donnes/envoyes");

    /// <summary>Retirer un billet envoyé non utilisé.</summary>
    public Task RetirerBilletDonneAsync(long billet)
        => Envoyer(HttpMethod.Delete, $"ironman/billets-donnes/{billet}");

    /// <summary>Séries.</summary>
    public Task<ListeSeries?> SeriesIronmanAsync()
        => Envoyer<ListeSeries>(HttpMethod.Get, "ironman/series");

    /// <summary>Série.</summary>
    public Task<SerieIronman?> SerieIronmanAsync(long id)
        => Envoyer<SerieIronman>(HttpMethod.Get, $"ironman/series/{id}");

    /// <summary>Inscrire.</summary>
    public Task<ResultatAchat?> InscrireIronmanAsync(long id,
        IReadOnlyList<string>? coequipiers = null, string? nomEquipe = null,
        string? etat = null, long? equipe = null, IReadOnlyList<long>? joueurs = null,
        string? paiement = null)
        => Envoyer<ResultatAchat>(HttpMethod.Post, $"ironman/{id}/inscription",
            new { coequipiers, nomEquipe, etat, equipe, joueurs, paiement });
    /// <summary>Code match.</summary>
    public async Task<string?> CodeMatchIronmanAsync(long id, int tour, int idx, int? categorie = null)
    {
        // The three numbers go into the path and categorie goes into the body, so a call with id
        // 12, tour 3 and idx 0 posts to ironman/12/matchs/3/0/code whatever categorie holds. The
        // reply is requested as a loose JsonObject rather than a typed model because only one
        // property of it is read. r is null whenever Envoyer yields no object, and the next line
        // handles that case without a separate check.
        var r = await Envoyer<JsonObject>(HttpMethod.Post, $"ironman/{id}/matchs/{tour}/{idx}/code", new { categorie });
        // The null-conditional indexer gives null when r is null, and a JsonObject indexer gives
        // null for a missing code property or one holding JSON null, so all three cases end as a
        // null string rather than an exception. The explicit string conversion only succeeds on a
        // JSON string value. A number or nested object under code makes the cast throw instead of
        // returning text, so callers only ever see a string or null.
        return (string?)r?["code"];
    }

    /// <summary>Remplacer.</summary>
    public Task RemplacerIronmanAsync(long id, long sortant, string entrant)
        => Envoyer(HttpMethod.Post, $"ironman/{id}/remplacement", new { sortant, entrant });

    /// <summary>Titres discord.</summary>
    public Task<TitresDiscord?> TitresDiscordAsync(long organisationId)
        => Envoyer<TitresDiscord>(HttpMethod.Get, $"organisations/{organisationId}/titres-discord");

    /// <summary>Régler titres discord.</summary>
    public Task<TitresDiscord?> ReglerTitresDiscordAsync(long organisationId, string serveur, IReadOnlyList<string> roles)
        => Envoyer<TitresDiscord>(HttpMethod.Put, $"organisations/{organisationId}/titres-discord", new { serveur, roles });

    /// <summary>Synchroniser titres discord.</summary>
    public Task SynchroniserTitresDiscordAsync(long organisationId)
        => Envoyer(HttpMethod.Post, $"organisations/{organisationId}/titres-discord/synchroniser", new { });

    /// <summary>Envoyer limites ironman.</summary>
    public async Task EnvoyerLimitesIronmanAsync(long id, FichierImage fichier)
    {
        // The image bytes become a single form part named limites, with fichier.Nom given as its
        // file name, through the collection initializer's Add(content, name, fileName) overload.
        // The using declaration keeps the multipart content alive until the awaited request below
        // has finished, then disposes it along with the nested ByteArrayContent. Because the
        // method awaits instead of returning the task directly, the disposal happens only after
        // the send has finished. ByteArrayContent rejects a null Contenu with
        // ArgumentNullException before any request is attempted.
        using var contenu = new MultipartFormDataContent
        {
            { new ByteArrayContent(fichier.Contenu), "limites", fichier.Nom },
        };
        // The body argument is null and the prepared multipart content goes in the fourth
        // parameter. In this file, that overload is used only by this upload and the banner
        // upload. The JsonObject result is discarded, so the caller gets only completion or an
        // exception. The generic overload is still called even though the method itself returns a
        // plain Task.
        await Envoyer<JsonObject>(HttpMethod.Post, $"ironman/{id}/limites", null, contenu);
    }

    /// <summary>Catalogue ironman.</summary>
    public Task<CatalogueIronman?> CatalogueIronmanAsync(string carte)
        => Envoyer<CatalogueIronman>(HttpMethod.Get, "ironman/catalogue?carte=" + E(carte));

    /// <summary>Skins champion.</summary>
    public Task<IReadOnlyList<SkinChampion>?> SkinsChampionAsync(string champion)
        => Envoyer<IReadOnlyList<SkinChampion>>(HttpMethod.Get, "ironman/skins/" + E(champion));

    /// <summary>Choisir skin ironman.</summary>
    public Task ChoisirSkinIronmanAsync(long id, string champion, int skin, string nom, int rp)
        => Envoyer(HttpMethod.Post, $"ironman/{id}/skin", new { champion, skin, nom, rp });

    /// <summary>Donner adresse interac.</summary>
    public Task DonnerAdresseInteracAsync(long id, string adresse)
        => Envoyer(HttpMethod.Post, $"ironman/{id}/virement", new { adresse });

    /// <summary>Cadeau ironman.</summary>
    public Task<ResultatAchat?> CadeauIronmanAsync(long id, int montantCents, string nom, bool anonyme)
        => Envoyer<ResultatAchat>(HttpMethod.Post, $"ironman/{id}/cadeau", new { montantCents, nom, anonyme });

    /// <summary>Gains ironman.</summary>
    public Task<IReadOnlyList<GainIronmanAdmin>?> GainsIronmanAsync()
        => Envoyer<IReadOnlyList<GainIronmanAdmin>>(HttpMethod.Get, "admin/ironman/gains");

    /// <summary>Skins ironman admin.</summary>
    public Task<IReadOnlyList<SkinIronmanAdmin>?> SkinsIronmanAdminAsync()
        => Envoyer<IReadOnlyList<SkinIronmanAdmin>>(HttpMethod.Get, "admin/ironman/skins");

    /// <summary>Verser gain ironman.</summary>
    public Task VerserGainIronmanAsync(long id)
        => Envoyer(HttpMethod.Post, $"admin/ironman/gains/{id}/verse", new { });
    /// <summary>Soutenir.</summary>
    public Task<PageSoutenir?> SoutenirAsync()
        => Envoyer<PageSoutenir>(HttpMethod.Get, "soutenir");

    /// <summary>Don à un organisme.</summary>
    public Task<ResultatAchat?> DonOrganismeAsync(long id, int montantCents)
        => Envoyer<ResultatAchat>(HttpMethod.Post, $"organismes/{id}/don",
            new { montantCents });

    /// <summary>Donner des bourses.</summary>
    public Task<ResultatAchat?> DonnerBoursesAsync(NouveauDon don)
        => Envoyer<ResultatAchat>(HttpMethod.Post, "dons", don);

    /// <summary>Registre dons.</summary>
    public Task<RegistreDons?> RegistreDonsAsync(int page = 1)
        => Envoyer<RegistreDons>(HttpMethod.Get, $"dons/registre?page={page}");

    /// <summary>Postuler.</summary>
    public Task PostulerAsync(CandidatureEmploi c)
        => Envoyer(HttpMethod.Post, "emplois/candidature", c);

    /// <summary>Skin reçu ironman.</summary>
    public Task SkinRecuIronmanAsync(long id)
        => Envoyer(HttpMethod.Post, $"ironman/{id}/skin-recu", new { });

    /// <summary>Envoyer banniere ironman.</summary>
    public async Task EnvoyerBanniereIronmanAsync(long id, FichierImage fichier)
    {
        // Two parts are sent in one form: the image bytes under banniere with fichier.Nom as file
        // name, and a text part named retirer whose value is the empty string. Both parts are
        // added on every call, so the server receives the retirer field alongside each upload.
        // Renaming either part changes which form fields the endpoint sees. As with the limits
        // upload, the using declaration disposes the form and both nested parts only after the
        // await below completes.
        using var contenu = new MultipartFormDataContent
        {
            { new ByteArrayContent(fichier.Contenu), "banniere", fichier.Nom },
            { new StringContent(""), "retirer" },
        };
        // Same call shape as the limits upload: a null body, the multipart content as the fourth
        // argument, and the JsonObject reply ignored. Nothing here inspects the result, so how a
        // refused upload surfaces to the caller is decided entirely inside Envoyer.
        await Envoyer<JsonObject>(HttpMethod.Post, $"ironman/{id}/banniere", null, contenu);
    }

    /// <summary>Retirer inscription ironman.</summary>
    public Task RetirerIronmanAsync(long id)
        => Envoyer(HttpMethod.Delete, $"ironman/{id}/inscription");

    /// <summary>Annuler paiement ironman.</summary>
    public async Task<bool> AnnulerPaiementIronmanAsync(long id, long entree)
        => (bool?)(await Envoyer<JsonObject>(HttpMethod.Post,
            $"ironman/{id}/inscription/{entree}/annuler-paiement", new { }))?["retiree"] ?? false;

    /// <summary>Supprimer ironman.</summary>
    public Task SupprimerIronmanAsync(long id)
        => Envoyer(HttpMethod.Delete, $"ironman/{id}");

    /// <summary>Offrir billets ironman.</summary>
    public Task<ResultatAchat?> OffrirBilletsIronmanAsync(long id, int quantite, bool anonyme,
        string nom, string message)
        => Envoyer<ResultatAchat>(HttpMethod.Post, $"ironman/{id}/billets-offerts",
            new { quantite, anonyme, nom, message });

    /// <summary>Demander billet offert.</summary>
    public async Task<string?> DemanderBilletOffertAsync(long id)
        => (string?)(await Envoyer<JsonObject>(HttpMethod.Post, $"ironman/{id}/billet-offert", new { }))?["statut"];

    /// <summary>Retirer demande billet offert.</summary>
    public Task RetirerDemandeBilletOffertAsync(long id)
        => Envoyer(HttpMethod.Delete, $"ironman/{id}/billet-offert");

    /// <summary>Iron man joueur.</summary>
    public Task<IronmanJoueur?> IronmanJoueurAsync(string nom)
        => Envoyer<IronmanJoueur>(HttpMethod.Get, "joueurs/" + E(nom) + "/ironman");

    /// <summary>Gérer ironman.</summary>
    public Task GererIronmanAsync(long id, string action)
        => Envoyer(HttpMethod.Post, $"ironman/{id}/{E(action)}", new { });
    /// <summary>Certification.</summary>
    public Task<MaCertification?> MaCertificationAsync()
        => Envoyer<MaCertification>(HttpMethod.Get, "moi/certification");

    /// <summary>Client riot.</summary>
    public Task<ClientRiot?> ClientRiotAsync(string riotId)
        => Envoyer<ClientRiot>(HttpMethod.Get, "moi/client-riot?riotId=" + Uri.EscapeDataString(riotId));

    /// <summary>Envoyer parties client.</summary>
    public Task<EnvoiPartiesClient?> EnvoyerPartiesClientAsync(JsonObject lot)
        => Envoyer<EnvoiPartiesClient>(HttpMethod.Post, "moi/parties-client", lot);

    /// <summary>Donner jetons.</summary>
    public async Task<int?> DonnerJetonsAsync(string joueur, int jetons, string note)
    {
        // Posts joueur, jetons and note together to admin/jetons and keeps only the solde field of
        // the reply. jetons is an int passed through unchanged, so zero or a negative count is
        // sent exactly as given; the method itself performs no range or sign check before the
        // request.
        var r = await Envoyer<JsonObject>(HttpMethod.Post, "admin/jetons", new { joueur, jetons, note });
        // The int? conversion turns a null r, a missing solde or a JSON null under solde into
        // null, so a null return means the reply carried no usable solde rather than zero. For a
        // reply of {"solde": 40} the method returns 40. A non-numeric solde, or a number that does
        // not fit an int, makes the cast throw instead of returning null.
        return (int?)r?["solde"];
    }

    /// <summary>Groupe inscriptions.</summary>
    public async Task<string?> GroupeInscriptionsAsync()
        => (string?)(await Envoyer<JsonObject>(HttpMethod.Get, "admin/inscriptions/groupe"))?["groupe"];

    /// <summary>Changer groupe inscriptions.</summary>
    public async Task<string?> ChangerGroupeInscriptionsAsync(string groupe)
        => (string?)(await Envoyer<JsonObject>(HttpMethod.Put, "admin/inscriptions/groupe", new { groupe }))?["groupe"]
           ?? groupe;

    /// <summary>Début saison.</summary>
    public async Task<string?> DebutSaisonAsync()
    {
        // The reply is read under two names. date comes first, and debut is used only when date is
        // missing or holds JSON null, because the JsonObject indexer returns null in both cases
        // and ?? then moves on. If r itself is null, both lookups are null and the method returns
        // null. The GET request sends no body.
        var r = await Envoyer<JsonObject>(HttpMethod.Get, "admin/saison/debut");
        // The string cast applies to whichever node ?? picked. A non-string value under date, such
        // as a number, therefore throws instead of falling back to debut. A reply that has only
        // debut yields that value, and a reply that has both yields date.
        return (string?)(r?["date"] ?? r?["debut"]);
    }

    /// <summary>Changer début saison.</summary>
    public async Task<string?> ChangerDebutSaisonAsync(string date)
    {
        // Sends the new value under date with PUT to the same path that DebutSaisonAsync reads
        // with GET. The string is forwarded without parsing or validation, so its format is
        // whatever the caller supplies. Unlike ChangerGroupeInscriptionsAsync, which falls back to
        // its own argument, this method returns null when the reply has neither field.
        var r = await Envoyer<JsonObject>(HttpMethod.Put, "admin/saison/debut", new { date });
        // Uses the same date-then-debut lookup as DebutSaisonAsync, so reading and changing agree
        // on which reply field wins. When a reply carries both, date is returned and debut is
        // ignored; when it carries neither, or r is null, the result is null.
        return (string?)(r?["date"] ?? r?["debut"]);
    }

    /// <summary>Accès app.</summary>
    public Task<AccesApp?> AccesAppAsync()
        => Envoyer<AccesApp>(HttpMethod.Get, "admin/app/acces");

    /// <summary>Mes equipes ironman.</summary>
    public Task<MesEquipesIronman?> MesEquipesIronmanAsync()
        => Envoyer<MesEquipesIronman>(HttpMethod.Get, "ironman/equipes/miennes");

    /// <summary>Créer équipe ironman.</summary>
    public Task<MesEquipesIronman?> CreerEquipeIronmanAsync(NouvelleEquipeIronman e)
        => Envoyer<MesEquipesIronman>(HttpMethod.Post, "ironman/equipes", e);

    /// <summary>Équipe ironman depuis mon équipe.</summary>
    public Task<EquipeIronmanDepuisSite?> EquipeIronmanDepuisMonEquipeAsync(string format)
        => Envoyer<EquipeIronmanDepuisSite>(HttpMethod.Post, "ironman/equipes/depuis-mon-equipe", new { format });

    /// <summary>Rejoindre équipe ironman.</summary>
    public Task<MesEquipesIronman?> RejoindreEquipeIronmanAsync(string code)
        => Envoyer<MesEquipesIronman>(HttpMethod.Post, "ironman/equipes/rejoindre", new { code });

    /// <summary>Quitter équipe ironman.</summary>
    public Task<MesEquipesIronman?> QuitterEquipeIronmanAsync(long id)
        => Envoyer<MesEquipesIronman>(HttpMethod.Post, $"ironman/equipes/{id}/quitter");

    /// <summary>Retirer joueur équipe ironman.</summary>
    public Task<MesEquipesIronman?> RetirerJoueurEquipeIronmanAsync(long id, long joueur)
        => Envoyer<MesEquipesIronman>(HttpMethod.Delete, $"ironman/equipes/{id}/joueurs/{joueur}");

    /// <summary>Dissoudre équipe ironman.</summary>
    public Task<MesEquipesIronman?> DissoudreEquipeIronmanAsync(long id)
        => Envoyer<MesEquipesIronman>(HttpMethod.Delete, $"ironman/equipes/{id}");

    // ---- Messagerie ----

    /// <summary>Ma messagerie.</summary>
    public Task<MaMessagerie?> MaMessagerieAsync()
        => Envoyer<MaMessagerie>(HttpMethod.Get, "messages/moi");

    /// <summary>Nouvelle clé messagerie.</summary>
    public async Task<string?> NouvelleCleMessagerieAsync(string clePublique,
        string clePriveeChiffree, string sel, string iv, int tours)
        => (string?)(await Envoyer<JsonObject>(HttpMethod.Post, "messages/cle", new
        {
            clePublique, clePriveeChiffree, sel, iv, tours
        }))?["cle"] ?? "";

    /// <summary>Changer phrase messagerie.</summary>
    public Task ChangerPhraseMessagerieAsync(string cle, string clePriveeChiffree, string sel,
        string iv, int tours)
        => Envoyer(HttpMethod.Put, "messages/cle/phrase", new
        {
            cle, clePriveeChiffree, sel, iv, tours
        });

    /// <summary>Clé publique messagerie.</summary>
    public Task<ClePublique?> ClePubliqueMessagerieAsync(string cle)
        => Envoyer<ClePublique>(HttpMethod.Get, "messages/cles/" + E(cle));

    /// <summary>Conversations.</summary>
    public Task<ListeConversations?> ConversationsAsync()
        => Envoyer<ListeConversations>(HttpMethod.Get, "messages/conversations");

    /// <summary>Membres messagerie.</summary>
    public async Task<IReadOnlyList<MembreMessagerie>> MembresMessagerieAsync(string? recherche)
        => (await Envoyer<ListeMembresMessagerie>(HttpMethod.Get,
            "messages/membres" + Q(("q", recherche))))?.Membres
           ?? System.Array.Empty<MembreMessagerie>();

    /// <summary>Fil messages.</summary>
    public Task<FilMessages?> FilMessagesAsync(long membre, long? avant = null, bool marquerLu = true)
        => Envoyer<FilMessages>(HttpMethod.Get,
            $"messages/avec/{membre}" + Q(
                ("avant", avant),
                ("nombre", 50),
                ("marquerLu", marquerLu ? null : "false")));

    /// <summary>Envoyer message.</summary>
    public async Task<long> EnvoyerMessageAsync(long membre, string iv, string texteChiffre,
        string cleExpediteur, string cleDestinataire)
        => (long?)(await Envoyer<JsonObject>(HttpMethod.Post, $"messages/avec/{membre}", new
        {
            iv,
            texte = texteChiffre,
            cleExpediteur,
            cleDestinataire,
        }))?["id"] ?? 0;

    /// <summary>Nouveaux messages.</summary>
    public Task<NouveauxMessages?> NouveauxMessagesAsync(long apres)
        => Envoyer<NouveauxMessages>(HttpMethod.Get,
            "messages/nouveaux" + Q(("apres", apres)));
}
