/*
 * An in-memory partial implementation of IApiBriberix. Most endpoints forward only a topic label
 * to AuServeur. The others answer from fields on this class: availability, the competition and
 * scrim calendar, remote-help codes and streaming channels. Personal availability lives in
 * _maDispo, and per-team overrides live in _maDispoEquipe; a team read with no override falls back
 * to the personal one. Other players never store availability: DispoFictive rebuilds a seeded week
 * on every call, and the calendar methods depend on it. The computed endpoints run inside Faire,
 * always with true as the second argument.
 */
using System.Globalization;
using System.Security.Cryptography;

namespace garnevan.sydario.com.Services.Api.Simulation;

/// <summary>
/// L'implémentation en mémoire de <see cref="IApiBriberix"/> : l'équipe, les joueurs et les scrims vivent
/// le temps d'une session du bac à sable. Les refus reprennent les codes d'erreur du serveur.
/// </summary>
public sealed partial class ApiBriberixSimulee : IApiBriberix
{
    /// <summary>
    /// Personal availability. It stays null until MesDisponibilitesAsync seeds it from the profile
    /// or ModifierMesDisponibilitesAsync sets it.
    /// </summary>
    Disponibilites? _maDispo;
    /// <summary>
    /// Per-team overrides keyed by team id. A missing key means the team inherits the personal
    /// availability.
    /// </summary>
    readonly Dictionary<long, Disponibilites> _maDispoEquipe = new();
    /// <summary>
    /// The code of the single open help session, or null when there is none.
    /// </summary>
    string? _codeAide;
    /// <summary>
    /// Current channels, replaced as a whole by ModifierMesChainesAsync. YouTube and Facebook start
    /// empty.
    /// </summary>
    ChainesParService _chaines = new(new ChaineService("https://www.twitch.tv/joueurexemple", true),
        new ChaineService("https://kick.com/joueurexemple", false), null, null);
    // Billets d'entrée dans les cups
    readonly Dictionary<string, int> _billets = new();
    int _reserve;
    int _soldeJetons = 200;
    readonly List<MouvementJetons> _mouvements = new();
    readonly List<Facture> _factures = new();
    string _forfait = "";
    Lcu.SurveillantLol _lol;
    readonly object _verrou = new();
    MondeSimule _m = MondeSimule.Neuf();
    // Discord : connexions initiées, défis reçus, amis
    readonly Dictionary<string, string> _connexionsEnCours = new();
    readonly Dictionary<string, (long Joueur, string Courriel)> _defis = new();
    readonly List<AmiBriberix> _amisBriberix = [];
    bool _demandeFamille;
    bool _nePasMInviter;
    PartageOrdinateur? _partage;
    object? _reservation;
    int _evenementEtat;
    readonly List<Invitation> _invitationsJoutes = new();
    // Images par cible et slug
    readonly Dictionary<(string Cible, string Slug), Dictionary<string, string>> _images = new();
    readonly Dictionary<(string Cup, int Tour, int Idx), string> _mesPlaces = new();
    // Rediffusions des cups
    readonly List<Rediffusion> _videos = [];
    long _prochaineVideo;

    /// <summary>
    /// This and the recruitment, cup, poster, call, chat, announcement, sponsor and ad endpoints
    /// below pass only a label to AuServeur. None of them reads its own arguments here.
    /// </summary>
    public Task<Recrutement> RecrutementAsync()
    {
        return AuServeur<Recrutement>("recrutement");
    }

    public Task<TryoutRecrutementFait> TryoutRecrutementAsync(TryoutRecrutement tryout)
    {
        return AuServeur<TryoutRecrutementFait>("recrutement");
    }

    public Task<AjoutRecrutementFait> AjoutRecrutementAsync(ActionRecrutement ajout)
    {
        return AuServeur<AjoutRecrutementFait>("recrutement");
    }

    public Task<CapitaineRecrutementFait> CapitaineRecrutementAsync(ActionRecrutement capitaine)
    {
        return AuServeur<CapitaineRecrutementFait>("recrutement");
    }

    public Task<IReadOnlyList<EtatCup>> EtatCupsAsync()
    {
        return AuServeur<IReadOnlyList<EtatCup>>("cups");
    }

    public Task<EtatCup> ReglerCupAsync(string cle, ReglageCup reglage)
    {
        return AuServeur<EtatCup>("cups");
    }

    public Task<IReadOnlyList<ElementAffiche>> AfficheAdminAsync()
    {
        return AuServeur<IReadOnlyList<ElementAffiche>>("affiche");
    }

    public Task<ListeCups> ListeCupsAsync()
    {
        return AuServeur<ListeCups>("cups");
    }

    public Task<VueAppel> AppelAsync()
    {
        return AuServeur<VueAppel>("appel");
    }

    public Task<VueAppel> FaireAppelAsync(string texte)
    {
        return AuServeur<VueAppel>("appel");
    }

    /// <summary>
    /// Completes at once; the events are neither stored nor forwarded.
    /// </summary>
    public Task JournalAsync(IReadOnlyList<EvenementJournal> evenements)
    {
        return Task.CompletedTask;
    }

    public Task<FilChat> ChatAsync(long? depuis)
    {
        return AuServeur<FilChat>("chat");
    }

    public Task EcrireChatAsync(string texte)
    {
        return AuServeur("chat");
    }

    public Task<ListeCups> ReserverPlaceCupsAsync()
    {
        return AuServeur<ListeCups>("cups");
    }

    public Task<ListeCups> RetirerPlaceCupsAsync()
    {
        return AuServeur<ListeCups>("cups");
    }

    public Task<ListeCupsAdmin> ListeCupsAdminAsync()
    {
        return AuServeur<ListeCupsAdmin>("cups");
    }

    public Task<ListeCupsAdmin> FermerCupsAsync(bool fermees)
    {
        return AuServeur<ListeCupsAdmin>("cups");
    }

    public Task<ListeCupsAdmin> RetirerDeListeCupsAsync(long joueur)
    {
        return AuServeur<ListeCupsAdmin>("cups");
    }

    public Task ReglerAfficheAsync(string cle, bool aLAffiche)
    {
        return AuServeur("affiche");
    }

    public Task<IReadOnlyList<AnnonceAccueil>> AnnoncesAccueilAsync()
    {
        return AuServeur<IReadOnlyList<AnnonceAccueil>>("annonces");
    }

    public Task<IReadOnlyList<OrganisationAnnonces>> MesOrganisationsAnnoncesAsync()
    {
        return AuServeur<IReadOnlyList<OrganisationAnnonces>>("annonces");
    }

    public Task<AnnoncePubliee> PublierAnnonceAccueilAsync(long organisation, NouvelleAnnonceAccueil annonce)
    {
        return AuServeur<AnnoncePubliee>("annonces");
    }

    public Task<long?> AfficherAnnonceAccueilAsync(long organisation, long? annonce)
    {
        return AuServeur<long?>("annonces");
    }

    public Task SupprimerAnnonceAccueilAsync(long annonce)
    {
        return AuServeur("annonces");
    }

    public Task<TableauDispos> TableauDisposAsync(FiltresDispos filtres)
    {
        return AuServeur<TableauDispos>("disponibilites");
    }

    /// <summary>
    /// The seed is not passed on, so every seed reaches AuServeur in the same way.
    /// </summary>
    public Task<DemoTournoi> DemoTournoiAsync(long? graine = null)
    {
        return AuServeur<DemoTournoi>("demo");
    }

    public Task<string> ImageCoachAsync(FichierImage fichier)
    {
        return AuServeur<string>("coaching");
    }

    public Task<IReadOnlyList<CommanditaireGroupe>> CommanditairesEquipeAsync(string slug)
    {
        return AuServeur<IReadOnlyList<CommanditaireGroupe>>("commanditaires");
    }

    public Task<IReadOnlyList<CommanditaireGroupe>> CommanditairesOrganisationAsync(string slug)
    {
        return AuServeur<IReadOnlyList<CommanditaireGroupe>>("commanditaires");
    }

    public Task<MesCommanditaires> MesCommanditairesAsync(string genre, long? organisation)
    {
        return AuServeur<MesCommanditaires>("commanditaires");
    }

    public Task AjouterCommanditaireAsync(string genre, long? organisation, string nom, string? lien,
        string? message, FichierImage? logo)
    {
        return AuServeur("commanditaires");
    }

    public Task SupprimerCommanditaireAsync(long id, string genre, long? organisation)
    {
        return AuServeur("commanditaires");
    }

    public Task MonterCommanditaireAsync(long id, string genre, long? organisation)
    {
        return AuServeur("commanditaires");
    }

    public Task<Publicites> PublicitesAsync()
    {
        return AuServeur<Publicites>("publicites");
    }

    // Une semaine reconstituée, la même à chaque appel pour un même joueur.
    static Disponibilites DispoFictive(long joueurId)
    {
        // The random generator is seeded from the player id, so one id gives the same week on
        // every call. For example, id 42 seeds 42. Any change to the order of the r.Next draws
        // below changes every player's generated week.
        Random r = new((int)(joueurId % int.MaxValue));
        List<Creneau> creneaux = [];
        // Des soirs de semaine : la scrim, parfois aussi la pratique
        int debut = 18 + r.Next(3);
        // Days 0 to 4 are Monday to Friday, and each is kept with two chances in three. The Where
        // is lazy, so its draws interleave with the draws in the loop body.
        foreach (int jour in Enumerable.Range(0, 5).Where(_ => r.Next(3) > 0))
        {
            // The end is three or four hours after the start, capped at 23. For example, a start
            // of 20 plus 4 gives 24, which becomes 23:00.
            creneaux.Add(new Creneau(jour, $"{debut:00}:00", $"{Math.Min(23, debut + 3 + r.Next(2)):00}:00",
                r.Next(2) == 0 ? ["scrim", "pratique"] : ["scrim"]));
        }

        // Le samedi, la compétition ; le dimanche, parfois la pratique et le recrutement
        creneaux.Add(new Creneau(5, "09:00", r.Next(2) == 0 ? "17:00" : "13:00", ["competition"]));
        if (r.Next(2) == 0)
        {
            creneaux.Add(new Creneau(6, "13:00", "18:00", ["pratique", "recrutement"]));
        }

        // No dated entries, not inherited, and the summary is computed from the generated slots.
        return new Disponibilites(creneaux, [], false, Resumer(creneaux));
    }

    // Le résumé d'une liste de créneaux.
    static string Resumer(IReadOnlyList<Creneau> creneaux)
    {
        return Disponibilites.Resumer(creneaux);
    }

    // Mêmes contrôles que le serveur : la liste fait le résumé.
    static Disponibilites Verifier(Disponibilites d)
    {
        foreach (Creneau c in d.Creneaux)
        {
            // The day must be 0 to 6 and both times must parse. The end must come after the start,
            // except that an end of 00:00 stands for midnight. So 22:00 to 00:00 passes, but 20:00
            // to 19:00 is refused.
            if (c.Jour < 0 || c.Jour > 6 || !TimeOnly.TryParse(c.De, out TimeOnly de) ||
                !TimeOnly.TryParse(c.A, out TimeOnly a) || (a <= de && c.A != "00:00"))
            {
                throw Refus("creneau_invalide", "Un créneau va d'une heure à une heure plus tard, le même jour.", 400, "creneaux");
            }

            // Each slot needs at least one kind, and every kind must appear in SortesDispo.
            if (c.Sortes.Count == 0 || c.Sortes.Any(s => !SortesDispo.Contains(s)))
            {
                throw Refus("sorte_invalide", "Sortes permises : compétition, scrim, pratique, recrutement, duo, 3v3, 5v5, coaching.", 400, "creneaux");
            }
        }

        // Herite and Resume are always reset. Any summary or inherited flag sent by the caller is
        // discarded.
        return d with { Herite = false, Resume = Resumer(d.Creneaux) };
    }

    public Task<Disponibilites> MesDisponibilitesAsync()
    {
        // Seeded once from the profile's Disponibilite value through ??=, so later profile changes
        // are not picked up. An unknown value yields an empty set that skips Verifier.
        return Faire(() => _maDispo ??= _m.Moi.Disponibilite switch
        {
            "semaine" => Verifier(new Disponibilites([.. Enumerable.Range(0, 5).Select(j => new Creneau(j, "19:00", "23:00", ["scrim", "pratique"]))], [], false)),
            "deux" => Verifier(new Disponibilites([.. Enumerable.Range(0, 5).Select(j => new Creneau(j, "19:00", "23:00", ["scrim"]))
                .Concat([new Creneau(5, "09:00", "18:00", ["competition"])])], [], false)),
            "fin" => Verifier(new Disponibilites([new Creneau(5, "09:00", "18:00", ["competition", "scrim"]), new Creneau(6, "12:00", "18:00", ["pratique"])], [], false)),
            _ => new Disponibilites([], []),
        }, true);
    }

    public Task<Disponibilites> ModifierMesDisponibilitesAsync(Disponibilites d)
    {
        // Verifier throws before the assignment, so a refused input leaves the previous
        // availability in place.
        return Faire(() => _maDispo = Verifier(d), true);
    }

    // Les miennes pour l'équipe demandée ; à défaut, mes habituelles, marquées héritées.
    public Task<Disponibilites> MesDisponibilitesEquipeAsync(long equipeId)
    {
        // This does not trigger the profile seeding done by MesDisponibilitesAsync. If _maDispo
        // was never set, the result is an empty set marked inherited.
        return Faire(() => _maDispoEquipe.TryGetValue(equipeId, out Disponibilites? d)
            ? d
            : (_maDispo ?? new Disponibilites([], [])) with { Herite = true }, true);
    }

    // Enregistrer les miennes pour l'équipe demandée, ou en effacer le réglage.
    public Task<Disponibilites> ModifierMesDisponibilitesEquipeAsync(long equipeId, Disponibilites d)
    {
        return Faire(() =>
        {
            // An input with no slots and no dates clears the override instead of storing an empty
            // one. The caller then gets the inherited personal availability back.
            if (d.Creneaux.Count == 0 && d.Dates.Count == 0)
            {
                _maDispoEquipe.Remove(equipeId);
                return (_maDispo ?? new Disponibilites([], [])) with { Herite = true };
            }

            // A refused input throws before the store, so the existing override survives.
            return _maDispoEquipe[equipeId] = Verifier(d);
        }, true);
    }

    // Membre par membre, invités exceptés. Soi-même : ses disponibilités pour l'équipe, à défaut
    // les habituelles ; les autres : une semaine reconstituée. Équipe inconnue : soi seul.
    public Task<IReadOnlyList<DisponibilitesMembre>> DisponibilitesEquipeAsync(long equipeId)
    {
        return Faire<IReadOnlyList<DisponibilitesMembre>>(() =>
        {
            JoueurResume moi = _m.ResumeJoueur(_m.MoiId);
            // The self fallback here uses the three-argument constructor instead of the with {
            // Herite = true } form used by MesDisponibilitesEquipeAsync.
            Disponibilites dispoMoi = _maDispoEquipe.TryGetValue(equipeId, out Disponibilites? propre)
                ? propre
                : _maDispo ?? new Disponibilites([], [], true);
            DisponibilitesMembre? vueMoi = new(moi, dispoMoi);
            // For an unknown team id, the answer is a one-element list holding only the current
            // player.
            if (!_m.Equipes.TryGetValue(equipeId, out EquipeS? equipe))
            {
                return new[] { new DisponibilitesMembre(moi, dispoMoi) };
            }

            // Invited members are dropped, including the current player if they are invited. Every
            // other member except self gets a generated week.
            return equipe.Membres.Where(m => !m.Invite).Select(m =>
                m.JoueurId == _m.MoiId ? vueMoi : new DisponibilitesMembre(_m.ResumeJoueur(m.JoueurId), DispoFictive(m.JoueurId)))
                .ToList();
        }, true);
    }

    // Les compétitions du jour, ou les scrims du jour (annulés exclus).
    List<EvenementCalendrier> EvenementsDu(string sorte, DateOnly date)
    {
        List<EvenementCalendrier>? evenements = new();
        // A DateTime built from a DateOnly has an unspecified kind, so this offset is the local
        // one at midnight of that date.
        DateTimeOffset? a = new DateTimeOffset(date.ToDateTime(TimeOnly.MinValue));
        if (sorte == "competitions")
        {
            // On Saturdays, every cup in the referential is listed at 10:00.
            if (date.DayOfWeek == DayOfWeek.Saturday)
            {
                foreach (CupReferentiel item in LeReferentiel.Cups)
                {
                    evenements.Add(new EvenementCalendrier("cup", item.Nom, a.Value.AddHours(10), item.Cle, null, null, "cups"));
                }
            }

            // This matches the last Saturday of a month, because seven days later falls in the
            // next month. For example, Saturday the 27th of a 30-day month plus 7 lands in the
            // following month.
            if (date.DayOfWeek == DayOfWeek.Saturday && date.AddDays(7).Month != date.Month)
            {
                evenements.Add(new EvenementCalendrier("tournoi", "Tournoi de la saison", a.Value.AddHours(13), null, null, null, "grand-tournoi"));
            }

            // A fixed event at 19:00 on the 15th of every month, and another at 20:00 on the 1st.
            if (date.Day == 15)
            {
                evenements.Add(new EvenementCalendrier("tournoi-org", "Tournoi du Cercle des Hiboux", a.Value.AddHours(19), null, null, null, "calendriers"));
            }

            if (date.Day == 1)
            {
                evenements.Add(new EvenementCalendrier("special", "Soirée ARAM de la communauté", a.Value.AddHours(20), null, null, null, "calendriers"));
            }
        }
        else
        {
            // Scrims are matched by the local calendar date of their start, and cancelled ones are
            // skipped.
            foreach (Scrim? s in _m.Scrims.Where(s => DateOnly.FromDateTime(s.Debut.ToLocalTime().Date) == date && s.Etat != "annule"))
            {
                // The kind follows the scrim state. The title names the host alone while there is
                // no guest, otherwise both tags.
                evenements.Add(new EvenementCalendrier(s.Etat switch
                        {
                            "ouvert" => "scrim-ouvert",
                            "joue" => "scrim-joue",
                            _ => "scrim-reserve"
                        }, s.Invite is null ? s.Hote.Nom + " cherche un adversaire" : s.Hote.Tag + " contre " + s.Invite.Tag, s.Debut, null,
                        s.Hote, s.Id, "lices"));
            }
        }

        return evenements;
    }

    List<DisponibleCalendrier> DisponiblesDu(string sorte, DateOnly date)
    {
        // This converts DayOfWeek, where Sunday is 0, to the slot numbering where Monday is 0. For
        // example, Saturday 6 gives (6+6)%7 = 5.
        int jour = ((int)date.DayOfWeek + 6) % 7;
        // Any value other than "competitions" is treated as scrims.
        string voulu = sorte == "competitions" ? "competition" : "scrim";
        List<DisponibleCalendrier> reponse = new();
        foreach (JoueurS? j in _m.Joueurs.Values.Where(j => j.Id != _m.MoiId))
        {
            // Only the first generated slot that matches both the weekday and the wanted kind is
            // used.
            Creneau? c = DispoFictive(j.Id).Creneaux.FirstOrDefault(c => c.Jour == jour && c.Sortes.Contains(voulu));
            if (c is null)
            {
                continue;
            }

            // The team is the first one where the player is a non-invited member.
            EquipeS? equipe = _m.Equipes.Values.FirstOrDefault(e => e.Membres.Any(m => m.JoueurId == j.Id && !m.Invite));
            // Ready means verified, with Discord linked and a team.
            bool pret = j.Verifie && j.Discord is not null && equipe is not null;
            // Empty search values become null. Postes keeps only the non-empty values among Poste
            // and PosteAlt.
            reponse.Add(new DisponibleCalendrier(_m.ResumeJoueur(j.Id), equipe is null ? null : _m.ResumeEquipe(equipe.Id),
                string.IsNullOrEmpty(j.Recherche) ? null : j.Recherche, pret, [.. new[] { j.Poste, j.PosteAlt }.Where(p => !string.IsNullOrEmpty(p))],
                c.De, c.A));
        }

        // Les équipes qui cherchent des joueurs remontent comme des annonces de club
        foreach (EquipeS? e in _m.Equipes.Values.Where(e => e.Besoins.Count > 0))
        {
            // Team lines have no player and no hours, and they appear whatever the date.
            reponse.Add(new DisponibleCalendrier(null, _m.ResumeEquipe(e.Id), "joueurs", true, [], null, null, e.Besoins.ToList()));
        }

        return reponse;
    }

    // Les jours de la période qui ont des événements ou des joueurs disponibles.
    public Task<IReadOnlyList<JourCalendrier>> CalendrierAsync(string sorte, DateOnly du, DateOnly au, string? format = null)
    {
        return Faire(() =>
        {
            // Any other kind is answered as not found.
            if (sorte is not ("competitions" or "scrims"))
            {
                throw Refus("introuvable", "Calendriers : competitions ou scrims.", 404);
            }

            // du may not come after au, and the two may be at most 62 days apart.
            if (au < du || au.DayNumber - du.DayNumber > 62)
            {
                throw Refus("periode", "La période va de 1 à 62 jours.", 400);
            }

            List<JourCalendrier>? jours = new();
            for (DateOnly j = du; j <= au; j = j.AddDays(1))
            {
                List<EvenementCalendrier>? evenements = EvenementsDu(sorte, j);
                // Only lines with a player are counted. Team lines appear on every day, so
                // counting them would keep every day of the period.
                int dispoRepertoriees = DisponiblesDu(sorte, j).Count(x => x.Joueur is not null);
                // Days with no events and no listed players are left out of the result.
                if (evenements.Count > 0 || dispoRepertoriees > 0)
                {
                    jours.Add(new JourCalendrier(j, evenements, dispoRepertoriees));
                }
            }

            return (IReadOnlyList<JourCalendrier>)jours;
        }, true);
    }

    // Le détail d'un jour, filtres combinés
    public Task<DetailJour> JourCalendrierAsync(string sorte, DateOnly date, string? poste = null, string? cup = null,
        string? recherche = null, bool? pret = null, string? format = null)
    {
        return Faire(() =>
        {
            // Each null filter means no constraint. A position matches a player's positions, or
            // any team need that ends with it. A cup filter drops lines with no team.
            List<DisponibleCalendrier>? dispo = DisponiblesDu(sorte, date)
                .Where(x => (poste is null || x.Postes.Contains(poste) ||
                            (x.Besoins is { } besoins && besoins.Any(b => b.EndsWith(poste))))
                            && (cup is null || x.Equipe?.Cup == cup)
                            && (recherche is null || x.Recherche == recherche)
                            && (pret is null || x.Pret == pret)).ToList();
            return new DetailJour(date, EvenementsDu(sorte, date), dispo);
        }, true);
    }

    // La session d'aide à distance : un code à six chiffres, valable trente minutes
    public Task<SessionAide> OuvrirSessionAideAsync()
    {
        return Faire(() =>
        {
            // Any earlier code is closed first, so at most one session is open here.
            if (_codeAide is not null)
            {
                RelaisAideLocal.Fermer(_codeAide); // une seule session à la fois
            }

            // A uniform draw from 0 to 999999, padded to six digits. For example, 4217 becomes
            // "004217".
            _codeAide = RandomNumberGenerator.GetInt32(0, 1_000_000).ToString("000000");
            SessionAide? session = new(_codeAide, DateTimeOffset.UtcNow.AddMinutes(30));
            RelaisAideLocal.Ouvrir(session.Code, session.ExpireLe);
            return session;
        }, true);
    }

    public Task FermerSessionAideAsync(string code)
    {
        return Faire(() =>
        {
            // The stored code is cleared only when it matches, but the relay is asked to close the
            // given code in every case.
            if (code == _codeAide)
            {
                _codeAide = null;
            }

            RelaisAideLocal.Fermer(code);
        }, true);
    }

    public Task<ICanalAide> RejoindreSessionAideAsync(string code, bool administrateur, CancellationToken ct = default)
    {
        // The display name is Affiche when set, otherwise Nom. The cancellation token is not
        // passed on.
        return Faire(() => RelaisAideLocal.Rejoindre(code, administrateur, _m.Moi.Affiche ?? _m.Moi.Nom), true);
    }

    // Les chaînes de diffusion du joueur : twitch, kick, youtube et facebook
    public Task<MesChaines> MesChainesAsync()
    {
        return Faire(() => new MesChaines(_chaines, AideChaines, null), true);
    }

    public Task<MesChaines> ModifierMesChainesAsync(ModificationChaines c)
    {
        return Faire(() =>
        {
            // All four services are rebuilt from the new value, the current value, the service
            // name and a URL prefix. YouTube gets an empty prefix. If any LireChaine call throws,
            // _chaines keeps its old value.
            _chaines = new ChainesParService(
                LireChaine(c.Twitch, _chaines.Twitch, "twitch", "https://www.twitch.tv/"),
                LireChaine(c.Kick, _chaines.Kick, "kick", "https://kick.com/"),
                LireChaine(c.Youtube, _chaines.Youtube, "youtube", ""),
                LireChaine(c.Facebook, _chaines.Facebook, "facebook", "https://www.facebook.com/"));
            return new MesChaines(_chaines, AideChaines, null);
        }, true);
    }

    static string SemaineCourante()
    {
        // The four-digit calendar year followed by the two-digit ISO week number. For example,
        // week 3 ends in "03".
        return $"{DateTime.Today:yyyy}{ISOWeek.GetWeekOfYear(DateTime.Today):00}";
    }

    IReadOnlyList<CupBillet> CupsBillets()
    {
        // A null cup list is treated as empty.
        return (LeReferentiel.Cups ?? []).Select(c => new CupBillet(c.Cle, c.Nom)).ToList();
    }
}
