using System.Linq;

namespace garnevan.sydario.com.Services.Api.Simulation
{
    public sealed partial class ApiBriberixSimulee : IApiBriberix
    {
        public System.Threading.Tasks.Task<VideosMatch> LierVideoAsync(string cup, int tour, int idx, NouvelleVideo video)
            => Faire(() =>
            {
                if (!video.Qualite)
                    throw Refus("qualite", "Coche la case : la vidéo doit être en 1080p et 60 images par seconde au minimum.", 400, "qualite");
                if (!SortesVideo.ContainsKey(video.Sorte))
                    throw Refus("sorte", "Choisis le genre de vidéo.", 400, "sorte");
                if (!System.Text.RegularExpressions.Regex.IsMatch(video.Url.Trim(), @"^https://((www\.|m\.)?youtube\.com/(watch\?v=[\w-]{6,}|live/[\w-]{6,})|youtu\.be/[\w-]{6,})",
                    System.Text.RegularExpressions.RegexOptions.IgnoreCase))
                    throw Refus("lien", "Colle le lien d'une vidéo YouTube (youtube.com/watch?v=… ou youtu.be/…). Les autres sites ne sont pas acceptés.", 400, "url");
                if (_videos.Any(v => v.Cup == cup && v.Tour == tour && v.Idx == idx && v.Sorte == video.Sorte && v.Partie == video.Partie))
                    throw Refus("deja_liee", "Tu as déjà lié une vidéo de ce genre à ce match : une vidéo liée ne se remplace pas et ne se retire pas. Écris à un administrateur s'il y a une erreur.", 422, null);
                AjouterVideo(cup, tour, idx, video.Sorte, video.Partie, video.Url.Trim(), false);
                return EtatVideos(cup, tour, idx);
            }, true);

        private void AjouterVideo(string cup, int tour, int idx, string sorte, int partie, string url, bool heberge)
        {
            System.DateTimeOffset maintenant = System.DateTimeOffset.Now;
            string semaine = $"{System.Globalization.ISOWeek.GetYear(maintenant.DateTime)}{System.Globalization.ISOWeek.GetWeekOfYear(maintenant.DateTime):00}";
            _videos.Add(new Rediffusion(_prochaineVideo++, semaine, cup, tour, idx, null, null, sorte, SortesVideo[sorte],
                System.Math.Clamp(partie, 1, 7), url, _m.ResumeJoueur(_m.MoiId).Nom, heberge, maintenant));
        }

        public System.Threading.Tasks.Task<EnvoiVideo> CommencerEnvoiVideoAsync(string cup, int tour, int idx, DebutEnvoiVideo envoi)
            => Faire<EnvoiVideo>(() => throw Refus("simulation", "En mode démo, l'envoi vers YouTube est fermé : colle plutôt un lien.", 422, null), true);

        public System.Threading.Tasks.Task<VideoEnvoyee> TerminerEnvoiVideoAsync(string id, string video)
            => Faire<VideoEnvoyee>(() => throw Refus("introuvable", "Envoi introuvable.", 404, null), true);

        public System.Threading.Tasks.Task<MesVideos> MesVideosAsync() => Faire(() =>
        {
            string semaine = $"{System.Globalization.ISOWeek.GetYear(System.DateTime.Now)}{System.Globalization.ISOWeek.GetWeekOfYear(System.DateTime.Now):00}";
            return new MesVideos(
                _mesPlaces.Select(p => new EngagementVideo(p.Key.Item1, semaine, p.Key.Item2, p.Key.Item3, null, null, p.Value, false,
                    _videos.Any(v => v.Cup == p.Key.Item1 && v.Tour == p.Key.Item2 && v.Idx == p.Key.Item3))).ToList(),
                _videos.ToList());
        }, true);

        public System.Threading.Tasks.Task<System.Collections.Generic.IReadOnlyList<InfolettreResume>> InfolettresAsync()
            => Faire<System.Collections.Generic.IReadOnlyList<InfolettreResume>>(() =>
                [new InfolettreResume(InfolettreDemo.Slug, InfolettreDemo.Titre, InfolettreDemo.Libelle, InfolettreDemo.PublieeLe)], true);

        public System.Threading.Tasks.Task<Infolettre> InfolettreAsync(string slug) => Faire(() =>
        {
            if (slug != InfolettreDemo.Slug)
                throw Refus("introuvable", "Infolettre introuvable.", 404, null);
            return InfolettreDemo;
        }, true);

        public System.Threading.Tasks.Task<ComptesLies> ComptesLiesAsync() => Faire(() =>
            new ComptesLies(_m.ResumeJoueur(_m.MoiId), true, System.Array.Empty<CompteLie>(), 4, 6), true);

        public System.Threading.Tasks.Task<ComptesLies> LierCompteAsync(string jetonAutre, string sorte, string note)
            => Faire<ComptesLies>(() => throw Refus("simulation", "En mode démo, les comptes ne se lient pas : essaie avec le vrai serveur.", 422, null), true);

        public System.Threading.Tasks.Task<ComptesLies> DelierCompteAsync(long userId)
            => Faire<ComptesLies>(() => throw Refus("introuvable", "Lien introuvable.", 404, null), true);

        public System.Threading.Tasks.Task CreerCompteSecondaireAsync(string nomUtilisateur, string courriel)
            => Faire(() => throw Refus("simulation", "En mode démo, aucun compte n'est créé : essaie avec le vrai serveur.", 422, null), true);

        public System.Threading.Tasks.Task<ReponseConnexion> ConfirmerCompteSecondaireAsync(string code, string motDePasse)
            => Faire<ReponseConnexion>(() => throw Refus("code", "Le code a expiré. Recommence.", 400, "code"), true);

        public System.Threading.Tasks.Task<byte[]> MesDonneesAsync() => Faire(() =>
            System.Text.Json.JsonSerializer.SerializeToUtf8Bytes(
                new { simulation = true, compte_principal = ConstruireMoi() },
                new System.Text.Json.JsonSerializerOptions(System.Text.Json.JsonSerializerDefaults.Web) { WriteIndented = true }), true);

        public System.Threading.Tasks.Task SupprimerMonCompteAsync(string motDePasse)
            => Faire(() => throw Refus("simulation", "En mode démo, rien n'est supprimé.", 422, null), true);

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

        public static readonly string[] SortesDispo = ["competition", "scrim", "pratique", "recrutement"];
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
            if (valeur is null)
                return avant;
            if (valeur.Trim().Length == 0)
                return null;
            var v = valeur.Trim();
            if (service == "youtube" && !v.Contains("youtube.com/channel/UC", System.StringComparison.OrdinalIgnoreCase))
                throw Refus("youtube_invalide", "Pour YouTube, seule l'adresse youtube.com/channel/UC… est acceptée.", 400, "youtube");
            return new ChaineService(v.StartsWith("http", System.StringComparison.OrdinalIgnoreCase) ? v : prefixe + v.TrimStart('@'), false);
        }
        private static readonly Prix PrixBillet = new(500, "CAD");
        private static readonly (string Id, int Jetons, int Cadeau, int Valeur)[] PaquetsDemo =
            [("p1", 500, 0, 500), ("p2", 1000, 100, 1000), ("p3", 2000, 400, 2000)];
        private static readonly (string Slug, string Version, string Titre)[] Documents =
            [("reglements", "3.0", "Règlements des compétitions"), ("conditions", "1.2", "Conditions d'utilisation")];

        private static readonly Article[] Articles =
        [
            new Article("introduction", "Bienvenue dans le grimoire", "<p>L'application Aldanix réunit tout ce qu'offrait le site : ton compte, ton équipe, les Cups du samedi et l'événement en direct.</p><h2>Par où commencer</h2><ol><li>Dis-nous qui tu es (joueur, coach, streamer).</li><li>Lie ton compte Riot depuis le client LoL ouvert.</li><li>Lie Discord.</li><li>Remplis ta fiche, puis fonde ou rejoins une confrérie.</li></ol>"),
            new Article("liaison-riot", "Lier ton compte Riot", "<p>Ouvre League of Legends et connecte-toi. Dans <b>Mon bestiaire</b>, l'application te propose le compte connecté.</p><h2>La preuve par l'icône</h2><p>Pour prouver que le compte est à toi, l'application change ton icône de profil pour celle que demande le site, attend que Riot la voie, puis remet ton icône d'origine. Tu n'as rien à faire.</p>"),
            new Article("cups", "Les Cups du samedi", "<p>Chaque semaine de compétition, ton équipe choisit une Cup selon son rang : Fury (Fer à Or), DoDo (Platine à Diamant), Amy (Maître et plus) ou Crazy (ouverte à tous).</p><h2>Les étapes</h2><ol><li>Chaque joueur principal vote pour la Cup.</li><li>Vous dites quand vous pouvez jouer.</li><li>Le capitaine pige une case à l'aveugle.</li><li>Le samedi, vous jouez votre match.</li></ol>"),
            new Article("conclave", "La sélection des champions", "<p>Pendant un match de Cup, le capitaine de chaque côté choisit et bannit à son tour. Un clic retient un champion ; le gros cachet <b>LOCK IN</b> le verrouille.</p>"),
            new Article("lobby", "Le lobby et les invitations", "<p>L'écran <b>Le lobby</b> montre ton lobby League of Legends en direct et les invitations reçues. Le bouton « Convoquer ma confrérie » envoie une invitation à tes coéquipiers depuis ton client.</p>"),
        ];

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

        private static readonly System.Collections.Generic.Dictionary<string, LimiteImage> LimitesProfil = new()
        {
            ["avatar"] = new(20, 20),
            ["banniere"] = new(5, null),
            ["fond"] = new(5, null),
        };
        private static readonly System.Collections.Generic.Dictionary<string, LimiteImage> LimitesEquipe = new()
        {
            ["logo"] = new(15, null),
            ["banniere"] = new(15, 60),
            ["bande"] = new(15, null),
            ["fond"] = new(15, 60),
        };
        private static readonly System.Collections.Generic.Dictionary<string, LimiteImage> LimitesOrganisation = new()
        {
            ["logo"] = new(15, null),
            ["banniere"] = new(15, 60),
        };
        private static readonly string[] Vues = ["auto", "top", "jungle", "mid", "adc", "support"];
        private static readonly System.Collections.Generic.Dictionary<string, string> SortesVideo = new()
        {
            ["match"] = "Match",
            ["coach"] = "Version du coach",
            ["joueur"] = "Point de vue d'un joueur",
            ["commentaire"] = "Commentaires",
        };

        private static readonly Infolettre InfolettreDemo = new(
            "2026-10",
            "L'infolettre d'essai (démo)",
            "Octobre 2026",
            "Ceci est une infolettre inventée pour le mode démo : la vraie arrive du serveur.",
            new[]
            {
                new SectionInfolettre("Les Cups du samedi", "Chaque samedi, quatre Cups selon ton rang. Inscris ton équipe avant vendredi soir.", "cups", "Voir les Cups"),
                new SectionInfolettre("Le palmarès", "Les classements du trimestre et de l'année sont maintenant dans l'application.", "palmares", "Ouvrir le palmarès"),
            },
            new System.DateTimeOffset(2026, 10, 1, 12, 0, 0, System.TimeSpan.Zero));
    }
}
