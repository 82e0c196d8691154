namespace garnevan.sydario.com.Services.Api.Simulation;

using System.Net.Http;
using System.Text.Json;
using System.Text.Json.Nodes;
using garnevan.sydario.com.Services.Api;

/// <summary>
/// Le serveur simulé : un petit monde en mémoire qui fait office de vrai.
/// </summary>
public sealed partial class ApiBriberixSimulee : IApiBriberix
{
    public Task<IReadOnlyList<ArticleResume>> AideAsync() => Faire(() =>
        (IReadOnlyList<ArticleResume>)Articles
            .Select((a, i) => new ArticleResume(a.Slug, a.Titre, i < 2 ? "Premiers pas" : "Compétitions"))
            .ToList());

    public Task<Article> ArticleAsync(string slug) => Faire(() =>
        Articles.FirstOrDefault(a => a.Slug == slug)
        ?? throw Refus("introuvable", "Cet article n'existe pas.", 404));

    public Task<IReadOnlyList<SorteRetour>> SortesRetourAsync()
        => Task.FromResult<IReadOnlyList<SorteRetour>>(new[]
        {
            new SorteRetour("bug", "🐞", "Un bug"),
            new SorteRetour("idee", "💡", "Une idée")
        });

    public Task EnvoyerRetourAsync(
        string texte,
        IReadOnlyList<(string Nom, byte[] Octets)> images,
        string sorte = null,
        string page = null) => Faire(() =>
    {
        if (texte.Trim().Length < 10)
            throw Refus("texte", "Écris au moins quelques mots (10 caractères).", 400, "texte");
        if (images.Count > 6)
            throw Refus("images", "Six images au plus.", 400, "images");
    }, escrit: true);

    // ------------------------------------------------------------ système

    //  La Simulée rend tout le référentiel.
    public Task<Referentiel> ReferentielAsync() => Faire(() => LeReferentiel);

    // Une opération d'administration n'existe que sur le vrai serveur.
    private static ApiErreur AdminRequis() => Refus("admin_requis",
        "Réservé aux administrateurs (et seulement sur le vrai serveur).", 403);

    public Task<JsonObject> AlertesSecuriteAsync(int heures = 24) => throw AdminRequis();
    public Task<JsonNode> EvenementsSecuriteAsync(long? apres, int limite = 200) => throw AdminRequis();
    public Task BloquerAsync(string sorte, string valeur, string duree, string raison) => throw AdminRequis();
    public Task DebloquerAsync(long id) => throw AdminRequis();
    public Task MarquerCorrectAsync(string sorte, string valeur, string note) => throw AdminRequis();
    public Task DeconnecterPartoutAsync(long userId) => throw AdminRequis();
    public Task<IReadOnlyList<string>> HashesOfficielsAsync() => throw AdminRequis();
    public Task<IReadOnlyList<string>> EnregistrerHashesAsync(
        IReadOnlyList<string> hashes) => throw AdminRequis();

    // --------------------------------------------AMIS DU RIOT ADMIS BRIBERIX (12-18-17)

    //  Les amis que tu tiens étiquetés BRIBERIX, par ordre alphabétique de Riot ID.
    public Task<IReadOnlyList<AmiBriberix>> AmisBriberixAsync() => Faire(() =>
        (IReadOnlyList<AmiBriberix>)_amisBriberix
            .OrderBy(a => a.RiotId, StringComparer.OrdinalIgnoreCase)
            .ToList(), escrit: true);

    //  Ajout en lot. Les riotId purs se rejoignent à leur joueur au passage.
    public Task<IReadOnlyList<AmiBriberix>> AjouterAmisBriberixAsync(
        IReadOnlyList<NouvelAmi> amis) => Faire(() =>
    {
        var ajoutes = new List<AmiBriberix>();
        foreach (var n in amis)
        {
            var riotId = n.RiotId.Trim();
            if (!riotId.Contains('#') || riotId.Length > 40)
                throw Refus("riot_id_invalide",
                    "Un Riot ID ressemble à Nom#TAG.", 400, "riotId");
            if (_amisBriberix.Any(a => string.Equals(
                a.RiotId, riotId, StringComparison.OrdinalIgnoreCase)))
                throw Refus("deja_ami",
                    riotId + " est déjà dans tes amis BRIBERIX.",
                    409);
            if (n.Note is { Length: > 200 })
                throw Refus("note_trop_longue",
                    "La note fait 200 caractères au plus.", 400, "note");
            var j = _m.Joueurs.Values.FirstOrDefault(
                j => string.Equals(j.RiotId, riotId, StringComparison.OrdinalIgnoreCase));
            var ami = new AmiBriberix(
                riotId, n.Qc,
                string.IsNullOrWhiteSpace(n.Note) ? null : n.Note.Trim(),
                n.Source ?? "manuel", DateTimeOffset.UtcNow, null,
                j == null ? null : _m.ResumeJoueur(j.Id),
                null,
                // Un Lieu absent ou blanc ne se note pas ; le libellé saisi est trimé.
                string.IsNullOrWhiteSpace(n.Lieu) ? null : n.Lieu.Trim(),
                null);
            _amisBriberix.Add(ami);
            ajoutes.Add(ami);
        }
        return (IReadOnlyList<AmiBriberix>)ajoutes;
    }, escrit: true);

    public Task RetirerAmiBriberixAsync(string riotId) => Faire(() =>
    {
        if (_amisBriberix.RemoveAll(a => string.Equals(
            a.RiotId, riotId, StringComparison.OrdinalIgnoreCase)) == 0)
            throw Refus("introuvable", "Cet ami n'est plus dans ta liste.", 404);
    }, escrit: true);

    //  Joueurs QC parmi les amis. Tri alphabétique insensible à la casse ;
    //  filtres ET ; le compte se fait avant coupe.
    public Task<ListeQc> JoueursQcAsync(
        string recherche = null, string lieu = null, int limite = 50, int decalage = 0) => Faire(() =>
    {
        var france = _amisBriberix
            .Where(a => a.Qc)
            .Where(a => string.IsNullOrWhiteSpace(recherche)
                || a.RiotId.Contains(recherche.Trim(), StringComparison.OrdinalIgnoreCase))
            .Where(a => string.IsNullOrWhiteSpace(lieu)
                || string.Equals(a.Lieu, lieu, StringComparison.OrdinalIgnoreCase))
            .OrderBy(a => a.RiotId, StringComparer.OrdinalIgnoreCase)
            .ToList();
        return new ListeQc(france.Count, france.Skip(decalage).Take(limite)
            .Select(a => new JoueurQc(a.RiotId, a.Lieu, 1, a.Membre, true))
            .ToList());
    }, escrit: true);

    //  Ranger un ami ailleurs change son lieu, et rien d'autre : il garde sa
    //  note, son invitation, son membre.
    public Task ChangerLieuAmiAsync(string riotId, string lieu) => Faire(() =>
    {
        var i = _amisBriberix.FindIndex(a => string.Equals(
            a.RiotId, riotId, StringComparison.OrdinalIgnoreCase));
        if (i < 0) throw Refus("introuvable", "Cet ami n'est plus dans ta liste.", 404);
        _amisBriberix[i] = _amisBriberix[i] with {
            Lieu = string.IsNullOrWhiteSpace(lieu) ? null : lieu.Trim() };
    }, escrit: true);

    public Task<Confidentialite> ConfidentialiteAsync() =>
        Faire(() => new Confidentialite(_nePasMInviter), escrit: true);

    public Task<Confidentialite> ChangerConfidentialiteAsync(bool nePasMInviter) =>
        Faire(() => new Confidentialite(_nePasMInviter = nePasMInviter), escrit: true);

    public Task<Invitabilite> InvitableAsync(string nom) =>
        Faire(() => new Invitabilite(true, null), escrit: true);

    private string LienSimule() =>
        $"https://garnevan.sydario.example/inscription?ref={Uri.EscapeDataString(_m.Moi.Nom)}";

    public Task<string> LienInvitationAsync() => Faire(LienSimule, escrit: true);

    // L'ami reçoit sa date, et le lien à lui envoyer.
    public Task<string> MarquerAmiInviteAsync(string riotId) => Faire(() =>
    {
        var i = _amisBriberix.FindIndex(a => string.Equals(
            a.RiotId, riotId, StringComparison.OrdinalIgnoreCase));
        if (i >= 0) _amisBriberix[i] = _amisBriberix[i] with { InviteLe = DateTimeOffset.UtcNow };
        return LienSimule();
    }, escrit: true);

    // --------------------------------------------ORDINATEURS (12-18-41)

    //  Cette machine, une seule fois.
    public Task<IReadOnlyList<OrdinateurVu>> OrdinateursAsync() => Faire(() =>
        (IReadOnlyList<OrdinateurVu>)new[]
        {
            new OrdinateurVu(Environment.MachineName, "ok",
                DateTimeOffset.UtcNow.AddMonths(-3), DateTimeOffset.UtcNow),
        }, escrit: true);

    // --------------------------------------------PARTAGE D'ORDINATEUR (12-18-35)

    public Task<PartageOrdinateur> PartageOrdinateurAsync() => Faire(() => _partage, escrit: true);

    // Une fois la relation donnée, il n'y a plus rien à confirmer.
    public Task<PartageOrdinateur> RepondrePartageOrdinateurAsync(ReponsePartage r) => Faire(() =>
        _partage = _partage with
        {
            RelationBrute = JsonSerializer.SerializeToElement(r.Relation),
            AConfirmer = false,
        }, escrit: true);

    // --------------------------------------------DIFFUSIONS (12-18-42)

    //  La Simulée n'en a aucune.
    public Task<IReadOnlyList<Diffusion>> DiffusionsAsync() =>
        Faire(() => (IReadOnlyList<Diffusion>)Array.Empty<Diffusion>(), escrit: true);

    // ------------------------------------------------FAMILLE (12-17-30 D13)

    // Mes proches : deux têtes du MondeSimule.
    private EtatFamille Famille() => new(
        new[]
        {
            _m.ResumeJoueur(_m.MoiId),
            _m.ResumeJoueur(MondeSimule.P(6)),
        },
        2, 3, _demandeFamille);

    public Task<EtatFamille> FamilleAsync() => Faire(Famille, escrit: true);

    public Task<EtatFamille> DemanderPlaceFamilleAsync(string raison) => Faire(() =>
    {
        if (raison.Trim().Length < 20)
            throw Refus("raison_trop_courte", "Explique en 20 caractères au moins.", 400, "raison");
        _demandeFamille = true;
        return Famille();
    }, escrit: true);

    public Task<DemarrageDiscord> DemarrerDiscordAsync(DemandeDiscord demande) => AuServeur<DemarrageDiscord>("connexion");
    public Task<StatutDiscord> StatutDiscordAsync(string etat) => AuServeur<StatutDiscord>("connexion");

    private static Task<T> AuServeur<T>(string domaine) => Task.FromException<T>(ApiBientot.Erreur(domaine));
    private static Task AuServeur(string domaine) => Task.FromException(ApiBientot.Erreur(domaine));

    public Task<CarteJoueur> CarteJoueurAsync() => AuServeur<CarteJoueur>("connexion");
    public Task<CarteJoueur> ModifierCarteJoueurAsync(CarteJoueur carte) =>
        AuServeur<CarteJoueur>("connexion");

    private void RepondreInvitationJoutes(string id, bool accepter)
    {
        // Qu'on accepte ou non, l'invitation disparaît.
        _invitationsJoutes.RemoveAll(i => i.Id == id);
    }

    //  Remet les joutes à zéro.
    private void ReinitialiserJoutes(bool compteNeuf)
    {
        _reservation = null;
        _evenementEtat = 0;
    }

    // -------------------------------------------------CUPS (12-17-02 D2)

    public Task<SaisonCups> SaisonAsync() => AuServeur<SaisonCups>("cups");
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

    public Task<ClassementCup> ClassementAsync(string? cup = null, int? saison = null, int? trimestre = null) => AuServeur<ClassementCup>("classements");
    public Task<ClassementAnnuel> ClassementAnnuelAsync(string? cup = null, int? saison = null) => AuServeur<ClassementAnnuel>("classements");
    public Task<ClassementJoueurs> ClassementJoueursAsync(string? cup = null, int? saison = null, int? trimestre = null) => AuServeur<ClassementJoueurs>("classements");
    public Task<TournoiSaisonCup> TournoiSaisonAsync(string cup) => AuServeur<TournoiSaisonCup>("classements");
    public Task<IReadOnlyList<SemaineArchive>> ArchivesAsync() => AuServeur<IReadOnlyList<SemaineArchive>>("classements");
    public Task<DetailArchive> ArchiveAsync(string semaine) => AuServeur<DetailArchive>("classements");

    // --------------------------------EVENEMENT JOUTES (12-17-45)

    public Task<IReadOnlyList<CupEnDirect>> EvenementAsync() => AuServeur<IReadOnlyList<CupEnDirect>>("evenement");
    public Task<MonEvenement> MonEvenementAsync() => AuServeur<MonEvenement>("evenement");

    public Task<MessageServeur> RepondreAppelAsync(bool aviserEquipe) =>
        AuServeur<MessageServeur>("evenement");

    public Task<MessageServeur> SignalerPartieAsync(string cup, int tour, int idx) =>
        AuServeur<MessageServeur>("evenement");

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

    // --------------------------------------Généa ∞ (12-17-00 D14)

    public Task<System.Text.Json.JsonElement> GeneaAsync(
        HttpMethod methode, string route, object corps = null) => AuServeur<JsonElement>("genea");

    // ----------------Images (12-17-31, 42-49-18 A1, B2, B4 : Play bureau)

    public Task<LimitesImages> LimitesImagesAsync() => Faire(() => new LimitesImages(
        LimitesProfil, LimitesEquipe, LimitesOrganisation,
        new[] { "png", "jpg", "gif", "webp" },
        new[] { "mp4", "webm" }), escrit: true);

    public Task<IReadOnlyDictionary<string, string>> MesImagesAsync() =>
        EnvoyerImagesAsync("moi", null, Array.Empty<FichierImage>(), Array.Empty<string>());

    public Task<IReadOnlyDictionary<string, string>> EnvoyerImagesAsync(
        string cible, string slug, IReadOnlyList<FichierImage> fichiers, IReadOnlyList<string> retirer) =>
        Faire(() =>
        {
            var limites = cible switch
            {
                "moi" => LimitesProfil,
                "equipes" => LimitesEquipe,
                _ => LimitesOrganisation,
            };
            var cle = (cible, slug ?? "");
            if (!_images.TryGetValue(cle, out var courant))
                _images[cle] = courant = limites.Keys.ToDictionary(k => k, _ => (string)null);
            foreach (var f in fichiers)
            {
                if (!limites.TryGetValue(f.Champ, out var limite))
                    throw Refus("invalide", "Champ inconnu.", 400, f.Champ);
                var type = TypesFichier.Type(f.Contenu);
                if (type == null || type.StartsWith("video/") && limite.VideoMo == null)
                    throw Refus(
                        "format",
                        limite.VideoMo == null
                            ? "Image refusée : formats acceptés PNG, JPEG, GIF et WebP."
                            : "Fichier refusé : image PNG, JPEG, GIF ou WebP, ou vidéo MP4 ou WebM.",
                        415,
                        f.Champ);
                var plafond = type.StartsWith("video/") ? limite.VideoMo.Value : limite.ImageMo;
                if (f.Contenu.Length > plafond * 1024 * 1024)
                    throw Refus("trop_gros", $"Fichier trop lourd : {plafond} Mo au plus.", 413, f.Champ);
            }
            foreach (var champ in retirer.Where(limites.ContainsKey))
                courant[champ] = null;
            foreach (var f in fichiers)
                // Le monde vit en mémoire : l'image se garde en data URL.
                courant[f.Champ] = $"data:{TypesFichier.Type(f.Contenu)};base64,{Convert.ToBase64String(f.Contenu)}";
            return (IReadOnlyDictionary<string, string>)new Dictionary<string, string>(courant);
        }, escrit: true);

    // --------------------------------------------RIDIFFUSATIONS (12-17-30 D11)

    //  Le match vu par l'enregistreur : la vue que je promets d'enregistrer,
    //  les vues encore libres, les vidéos déjà livrées.
    private VideosMatch EtatVideos(string cup, int tour, int idx)
    {
        var moi = _m.ResumeJoueur(_m.MoiId);
        var cle = (cup, tour, idx);
        var promis = _mesPlaces.GetValueOrDefault(cle);
        var deposees = new[] { "a", "b" }.SelectMany(c => Vues.Select(v => c + ":" + v))
            .Where(p => p != promis).ToList();
        var match = new MatchVideos(null, null, false);
        var videos = _videos
            .Where(v => v.Cup == cup && v.Tour == tour && v.Idx == idx).ToList();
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
            null), escrit: true);

    public Task<VideosMatch> VideosMatchAsync(string cup, int tour, int idx) =>
        Faire(() => EtatVideos(cup, tour, idx), escrit: true);

    public Task<VideosMatch> EnregistrerMatchAsync(string cup, int tour, int idx, string place) =>
        Faire(() =>
        {
            var morceaux = place.Split(':');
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
            _mesPlaces[(cup, tour, idx)] = place;
            return EtatVideos(cup, tour, idx);
        }, escrit: true);

    public Task<VideosMatch> AnnulerEnregistrementAsync(string cup, int tour, int idx) =>
        Faire(() =>
        {
            _mesPlaces.Remove((cup, tour, idx));
            return EtatVideos(cup, tour, idx);
        }, escrit: true);
}
