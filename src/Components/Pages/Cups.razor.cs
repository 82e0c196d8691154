/*
 * Builds the weekly Cups page for a player and runs every action on it. ChargerAsync loads the
 * waiting list first and stops there while the Cups are closed. Otherwise it starts the season,
 * weekly cups, ticket, live-event and team-state requests together and stores each result in a
 * field. BuildRenderTree picks one branch from those fields, and each helper renders one section
 * of it. Each action calls the API through Agir and stores the server's new team state in _etat,
 * so the next render shows the server's view. Three confirmation windows open and close through
 * _caseVisee, _liberer and _changerPour.
 */
using garnevan.sydario.com.Components.Grimoire;
using garnevan.sydario.com.Components.Ornements;
using garnevan.sydario.com.Services;
using garnevan.sydario.com.Services.Api;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Maui.ApplicationModel.DataTransfer;
using static garnevan.sydario.com.Components.Grimoire.TexteCups;
using static garnevan.sydario.com.Services.Api.ApiBriberixHttp;

namespace garnevan.sydario.com.Components.Pages;

/// <summary>
/// Les Cups de la semaine, côté joueur : réserver sa place dans la liste tant qu'elles sont fermées,
/// voter la Cup de l'équipe, piger sa case, choisir ses plages, l'heure et le code du match, les
/// remplacements et le classement.
/// </summary>
[Route("/cups")]
public class Cups : PageGrimoire
{
    /// <summary>La saison, le trimestre et la semaine en cours, avec le samedi joué.</summary>
    private SaisonCups? _saison;
    /// <summary>
    /// The weeks offered in the week selector. It is loaded once, on the first load that finds the
    /// Cups open, and kept for later reloads.
    /// </summary>
    private IReadOnlyList<SemaineSaison>? _semaines;
    /// <summary>La semaine dont on regarde les Cups (vide : la courante).</summary>
    private string _semaineChoisie = "";
    /// <summary>
    /// The waiting-list state. When its Fermees flag is true, the page shows only the waiting list
    /// and none of the competition fields below are refreshed.
    /// </summary>
    private ListeCups? _liste;
    /// <summary>
    /// Shows the inline "remove my name?" question in place of the single remove button.
    /// RetirerPlace and the "keep my place" button set it back to false.
    /// </summary>
    private bool _retirerPlace;
    /// <summary>
    /// The team's competition state as last returned by the server. It stays null when a role or
    /// document barrier stops the read, and "not captain" is the default while it is null.
    /// </summary>
    private MaCompetition? _etat;
    /// <summary>
    /// What the current player still lacks to play. Null means unknown, so conditions show "?"; an
    /// empty list means nothing is missing.
    /// </summary>
    private IReadOnlyList<string>? _manques;
    /// <summary>
    /// The message shown when the server refuses the team state for a missing role or unsigned
    /// documents. It is reset to null at the start of each load.
    /// </summary>
    private string? _barriere;
    /// <summary>
    /// The case the captain clicked and has not yet confirmed. A value opens the lock window, and
    /// clearing it closes that window.
    /// </summary>
    private int? _caseVisee;
    /// <summary>
    /// Opens the release-place confirmation window while true.
    /// </summary>
    private bool _liberer;
    /// <summary>
    /// The cup key the captain wants to switch to. When it is not null, the change-cup window is
    /// open, and Changer reads it and clears it.
    /// </summary>
    private string? _changerPour;
    /// <summary>
    /// Absent main player chosen in the replacement form. 0 means nobody is chosen, which keeps the
    /// submit button disabled.
    /// </summary>
    private long _titulaire;
    /// <summary>
    /// Substitute chosen in the replacement form, with the same 0-means-nobody rule as _titulaire.
    /// </summary>
    private long _remplacant;
    /// <summary>
    /// Set once the player toggles a slot, so reloads stop overwriting the unsaved choice with the
    /// saved slots. EnregistrerPlages clears it after a successful save.
    /// </summary>
    private bool _plagesModifiees;
    /// <summary>
    /// Cups of the selected week. An empty list means no card is rendered.
    /// </summary>
    private IReadOnlyList<CupDeLaSemaine> _cups = [];
    /// <summary>
    /// Live event divisions, used to find this team's live match, side and draft link.
    /// </summary>
    private IReadOnlyList<CupEnDirect> _direct = [];
    /// <summary>
    /// The case numbers in the order this captain sees them. It is rebuilt only when its length no
    /// longer matches the draw size.
    /// </summary>
    private int[] _ordrePige = [];
    /// <summary>
    /// The slot index picked as a counter-proposal for the match time. -1 is the "—" option and
    /// keeps the Propose button disabled.
    /// </summary>
    private int _autrePlage = -1;
    /// <summary>
    /// Slot indexes currently checked by the player. They are sorted before being sent.
    /// </summary>
    private HashSet<int> _plages = [];

    /// <summary>
    /// Runs when the week selector changes. Choosing the current week sends null rather than its
    /// key, the same choice ChargerAsync makes, so the API serves its default week.
    /// </summary>
    private async Task ChoisirSemaine(ChangeEventArgs e)
    {
        // An event with no value becomes "". That never equals a week key, so it would be sent
        // as-is.
        _semaineChoisie = e.Value?.ToString() ?? "";
        // The key of the week flagged Courante. It is null when no week is flagged or the weeks
        // are not loaded yet.
        string? courante = _semaines?.FirstOrDefault(s => s.Courante)?.Semaine;
        // Only the cup list is reloaded here. Team state, tickets and live data keep the values
        // from the last full load.
        await Agir(async () => _cups = await Api.CupsAsync(_semaineChoisie == courante ? null : _semaineChoisie));
    }

    /// <summary>Les flux en temps réel que la page écoute.</summary>
    protected override IReadOnlyCollection<string> FluxEcoutes { get; } = ["competition", "evenement", "equipe"];
    /// <summary>
    /// Uses the season label when it is non-empty, else a built "season, quarter, week" line, else
    /// a general tagline. Each of the first two adds the Saturday when one is known. Example:
    /// Saison 3, Trimestre 2, Semaine 5 with no label and no Saturday gives "Saison 3, trimestre 2,
    /// semaine 5".
    /// </summary>
    private string SousTitre => _saison?.Libelle is { Length: > 0 } l
        ? l + (_saison.Samedi is { } sa ? " · " + T.F("samedi {0}", sa.ToString("d MMMM")) : "")
        : _saison is { } s
            ? T.F("Saison {0}, trimestre {1}, semaine {2}", s.Saison, s.Trimestre, s.Semaine)
                + (s.Samedi is { } sam ? " · " + T.F("samedi {0}", sam.ToString("d MMMM")) : "")
            : T.X("La compétition de la semaine : 64 équipes par Cup, premier arrivé, premier servi.");
    /// <summary>Une semaine de compétition (ou inconnue) : les votes sont ouverts.</summary>
    private bool SemaineOuverte => _saison?.Sorte is null or "competition";
    /// <summary>Sans état chargé, on n'est pas capitaine.</summary>
    private bool Capitaine => _etat?.Capitaine == true;
    /// <summary>Mon id si je suis capitaine : il marque le capitaine dans la liste des votes.</summary>
    private long? CapitaineId => Capitaine ? Moi?.Id : null;
    /// <summary>
    /// True only when the current player's id is among the team's main players. Without a loaded
    /// state or user it is false.
    /// </summary>
    private bool EstPrincipal => _etat?.Etat?.Mains.Any(m => m.Id == Moi?.Id) == true;
    /// <summary>
    /// Number of main players, or 0 before the team state is loaded.
    /// </summary>
    private int NbPrincipaux => _etat?.Etat?.Mains.Count ?? 0;
    /// <summary>
    /// The minimum number of main players the server requires, or 5 when no state is loaded.
    /// </summary>
    private int MinPrincipaux => _etat?.Etat?.MinMains ?? 5;
    /// <summary>
    /// Gates voting in CarteCup. For example, 4 mains with a minimum of 5 shows the locked "4/5"
    /// notice instead of a vote button.
    /// </summary>
    private bool EquipeComplete => NbPrincipaux >= MinPrincipaux;
    /// <summary>
    /// Alias for _manques used by the readiness checklist. Null keeps every condition in the
    /// "unknown" state.
    /// </summary>
    private IReadOnlyList<string>? MesManques => _manques;
    /// <summary>Pas de barrière et pas de manque : tout est réglé. Avant chargement : false, on ne
    /// promet pas.</summary>
    private bool ToutEstPret => _barriere is null && _manques is { Count: 0 } && (_etat?.Etat is null || EstPrincipal);

    /// <summary>La liste d'attente d'abord ; si les Cups sont ouvertes, la saison, les Cups de la semaine
    /// choisie, mes billets, l'événement en direct et l'état de l'équipe.</summary>
    protected override async Task ChargerAsync()
    {
        // Cleared first so a barrier from an earlier load does not stick once the server accepts
        // the read.
        _barriere = null;
        // The waiting list is read through Lecture, so an API error gives null. The page then
        // falls through to the open-Cups branch instead of failing.
        ListeCups? liste = await Lecture(Api.ListeCupsAsync());
        _liste = liste;
        // While the Cups are closed, nothing else is fetched. The fields below keep whatever they
        // held before.
        if (liste is { Fermees: true })
            return;
        // These four requests start before anything is awaited, so they run alongside the
        // team-state call below. The season and cups tasks are awaited bare, so their errors
        // propagate. Tickets and live data go through Lecture and become null on an API error.
        Task<SaisonCups> saison = Api.SaisonAsync();
        // On the very first load _semaineChoisie is still "", so null is sent and the API picks
        // the current week. A chosen week that is the current one is also sent as null.
        Task<IReadOnlyList<CupDeLaSemaine>> cups = Api.CupsAsync(_semaineChoisie.Length > 0 && _semaineChoisie != _semaines?.FirstOrDefault(s => s.Courante)?.Semaine ? _semaineChoisie : null);
        Task<MesBillets?> billets = Lecture(Api.MesBilletsAsync());
        Task<IReadOnlyList<CupEnDirect>?> direct = Lecture(Api.EvenementAsync());
        // Only the role and document barriers are caught here. Any other ApiErreur from this call
        // leaves the method.
        try { _etat = await Api.MaCompetitionAsync(); }
        catch (ApiErreur ex) when (ex.BarriereRoles || ex.BarriereDocuments)
        {
            // Rôle ou documents manquants : la page affiche la barrière.
            _etat = null;
            // The role barrier takes precedence when the error carries both flags.
            _barriere = ex.BarriereRoles
                ? T.X("Choisis d'abord qui tu es (joueur, coach, streamer…) dans « Le serment ».")
                : T.X("Signe d'abord les documents en vigueur dans « Les lois ».");
        }
        // Awaited after the team state so that call's barrier handling runs first. An error here
        // still leaves the method.
        _saison = await saison;
        // The week list is fetched only once, and that fetch also sets the selected week to the
        // current one. Later loads keep the player's choice.
        if (_semaines is null)
        {
            // An API error gives a null list. _semaines then stays null and is fetched again on
            // the next load.
            var choix = await Lecture(Api.SemainesSaisonAsync());
            _semaines = choix?.Semaines;
            _semaineChoisie = _semaines?.FirstOrDefault(s => s.Courante)?.Semaine ?? "";
        }
        // The list requested at the start of this load is stored now, after the week list may have
        // changed the selection.
        _cups = await cups;
        MesBillets? b = await billets;
        // Null tickets leave _manques null, so the checklist shows every condition as unknown.
        _manques = b?.Manques;
        // A failed live read becomes an empty list, so MonMatchDirect finds nothing.
        _direct = await direct ?? [];
        EtatCompetitionCup? c = _etat?.Etat;
        if (c is not null)
        {
            // Chaque capitaine voit les cases dans son propre ordre, tiré de son id et de la semaine.
            if (_ordrePige.Length != (c.Draw?.Cap ?? 0))
                _ordrePige = c.Draw is { } ter ? TexteCups.OrdrePige(Moi?.Id ?? 0, c.Week, ter.Cap) : [];
            // Unsaved toggles win over the server. Once the player has touched a slot, reloads
            // leave _plages alone until the save succeeds.
            if (!_plagesModifiees)
            {
                // Les plages déjà enregistrées reviennent cochées, tant que le joueur n'y a pas touché.
                _plages = [.. c.TimeSlot.Mine?.GetValueOrDefault((Moi?.Id ?? 0).ToString()) ?? []];
            }
        }
    }

    // ——— Liste d'attente : réservation / retrait ———

    private async Task ReserverPlace()
    {
        // Declared outside the lambda so the response survives it. It is copied to _liste only
        // when Agir reports success, so a failed call leaves the current list on screen.
        ListeCups? liste = null;
        if (await Agir(async () => liste = await Api.ReserverPlaceCupsAsync(), T.X("Ta place est réservée. On te prévient dès que les Cups ouvrent.")))
            _liste = liste;
    }

    private async Task RetirerPlace()
    {
        // Same capture pattern as ReserverPlace: the new list is kept only on success.
        ListeCups? liste = null;
        if (await Agir(async () => liste = await Api.RetirerPlaceCupsAsync(), T.X("Ton nom est retiré de la liste.")))
            _liste = liste;
        // Reset after the call whether it succeeded or not, so the inline question always closes.
        _retirerPlace = false;
    }

    // ——— Lectures facultatives ———

    /// <summary>Une lecture qui peut attendre : si l'API ne sait pas (encore), on la saute.</summary>
    private static async Task<T?> Lecture<T>(Task<T> t) where T : class
    {
        // Turns any ApiErreur into null so optional reads cannot stop a load. The class constraint
        // is what lets null stand for "skipped".
        try { return await t; }
        catch (ApiErreur) { return null; }
    }

    /// <summary>L'état d'un coéquipier : mes propres manques pour moi, ceux que le serveur renvoie pour
    /// les autres ; à défaut, seulement si son compte Riot est vérifié.</summary>
    private IEnumerable<(string Texte, bool Ok)> EtatCoequipier(MembreCup j)
    {
        // The current player's own list wins, because _manques comes from their own tickets. It
        // applies only once that list is known.
        if (j.Id == Moi?.Id && _manques is not null)
        {
            // An empty list yields a single "ready" tag. Otherwise the method yields one tag for
            // each missing item.
            if (_manques.Count == 0)
                yield return (T.X("prêt"), true);
            foreach (string m in _manques)
                yield return ("manque : " + m, false);
        }
        else if (j.Manque is not null)
        {
            // The server's per-member list is used the same way: empty means ready, otherwise one
            // tag for each missing item.
            if (j.Manque.Count == 0)
                yield return (T.X("prêt"), true);
            // Each missing item becomes its own red tag.
            foreach (string m in j.Manque)
                yield return ("manque : " + m, false);
        }
        else
            yield return j.Elo is null ? (T.X("Riot non vérifié"), false) : (T.X("Riot ✓"), true);
    }

    /// <summary>La Cup de la semaine où l'équipe a sa place : sa teinte et son nom.</summary>
    private CupDeLaSemaine? DivisionReservee(EtatCompetitionCup c) =>
        c.Entry is not { } e ? null : _cups.FirstOrDefault(x => x.Cup == e.Division);

    /// <summary>
    /// The name comes from the week's cups first, then from R, and finally falls back to the raw
    /// key. An unknown key therefore shows as itself.
    /// </summary>
    private string NomCup(string cle) => _cups.FirstOrDefault(x => x.Cup == cle)?.Nom ?? R?.NomCup(cle) ?? cle;

    /// <summary>La Cup pour laquelle j'ai voté, s'il y en a une.</summary>
    private string? MonVote(EtatCompetitionCup c) =>
        c.Votes?.GetValueOrDefault((Moi?.Id ?? 0).ToString());

    /// <summary>Mon match dans l'événement en direct : même division, même tour, même case, et mon
    /// équipe d'un des deux côtés.</summary>
    private MatchDirect? MonMatchDirect()
    {
        // Both the current match and the team must be known. Without either there is nothing to
        // look up in the live data.
        if (_etat?.Etat?.Match is not { } m || _etat.Equipe is not { } eq)
            return null;
        // The live event is searched by the match's division key.
        CupEnDirect? division = _direct.FirstOrDefault(x => x.Cup == m.Division);
        if (division?.Etat is not { } e)
            return null;
        // The round and index must match, and the team id must be on side A or side B. That keeps
        // another team's match at the same position from being picked.
        return e.Matches.FirstOrDefault(x => x.Round == m.M.Round && x.Idx == m.M.Idx && (x.A.Id == eq.Id || x.B.Id == eq.Id));
    }

    /// <summary>
    /// The message is picked in this order. A confirmed time always reads "confirmed". If our side
    /// has already said yes, we wait for the other team. With no proposing team, Same decides
    /// between "both chose this slot" and "earliest common slot". Otherwise the other team proposed
    /// it and we must confirm.
    /// </summary>
    private static string EtatHeure(HeureMatch t, string cote) =>
        !t.Confirmed
            ? t.OkDe(cote)
                ? T.X("ton équipe a dit oui, on attend l'autre équipe")
                : t.ByTeam is null
                    ? t.Same != true
                        ? T.X("la plus tôt des plages choisies par les deux équipes")
                        : T.X("vos deux équipes ont choisi cette plage")
                    : T.X("proposée par l'autre équipe, à confirmer")
            : T.X("confirmée par les deux équipes");

    /// <summary>Les étapes de la semaine ; la première qui n'est pas faite est en cours.</summary>
    private IEnumerable<(string Titre, string Detail, bool Fait, bool EnCours)> Etapes(EtatCompetitionCup c)
    {
        // Counts the player's saved slots, not the unsaved checkboxes, so this step turns done
        // only after a save.
        int dispo = c.TimeSlot.Mine?.GetValueOrDefault((Moi?.Id ?? 0).ToString())?.Count ?? 0;
        // The four steps in order, each with a done flag. The last step is never marked done.
        List<(string Titre, string Detail, bool Fait)> ordre =
        [
            (T.X("Choisir la Cup"), c.Entry is { } e ? NomCup(e.Division) : T.X("tous les joueurs principaux votent"), c.Entry is not null),
            (T.X("Dire quand tu peux jouer"), dispo > 0 ? c.TimeSlot.Label : $"coche {c.TimeSlot.Min} ou {c.TimeSlot.Max} plages", dispo > 0),
            (T.X("Piger ta case"), c.Draw?.Mine == true ? T.X("case verrouillée")
                : !Capitaine ? T.X("le capitaine s'en occupe")
                : c.Entry is not null ? T.X("clique une case au hasard")
                : T.X("après la place réservée"), c.Draw?.Mine == true),
            (T.X("Jouer ton match"), c.Live is not null ? T.X("l'événement est démarré") : T.X("le samedi, à l'heure de ton match"), false),
        ];
        // Because the last step is never done, FindIndex always finds a step. So exactly one step
        // is in progress, the first one not done.
        int courante = ordre.FindIndex(x => !x.Fait);
        for (int i = 0; i < ordre.Count; i++)
            yield return (ordre[i].Titre, ordre[i].Detail, ordre[i].Fait, i == courante);
    }

    /// <summary>Le plan d'un changement de Cup : les joueurs dont le rang la ferme, ceux qui manquent de
    /// jetons, et ce qu'il coûte. Le bouton n'apparaît que si le changement est possible.</summary>
    private RenderFragment ChangementCup(CupDeLaSemaine cup, IReadOnlyList<PlanChangement> plan, bool pleine) => __builder =>
    {
        // Players whose rank closes the target cup. Any such player blocks the change and replaces
        // the cost line.
        List<PlanChangement> fermes = [.. plan.Where(p => p.Closed == true)];
        // Players short of tokens. Each is listed with the amount they lack.
        List<PlanChangement> refus = [.. plan.Where(p => p.Short > 0)];
        // The net token cost for the team. For example, deltas of +300 and -100 give "Coût … 200
        // jetons"; -150 gives a refund of 150; 0 reads "Sans frais".
        int delta = plan.Sum(p => p.Delta);
        // Ouvrir uses seq, seq+1 and seq+2, and Bouton up to seq+5. That is why the sequence
        // numbers in this fragment skip values.
        Ouvrir(__builder, 0, "p", "sous-texte");
        if (fermes.Count > 0)
        {
            __builder.AddMarkupContent(3, "Fermée au rang de ");
            __builder.AddContent(4, string.Join(", ", fermes.Select(p => p.Name)));
        }
        else
        {
            __builder.AddContent(5, delta > 0 ? T.F("Coût pour l'équipe : {0} jetons", delta.ToString("N0"))
                : delta < 0 ? T.F("Remboursé à l'équipe : {0} jetons", (-delta).ToString("N0"))
                : T.X("Sans frais"));
            foreach (PlanChangement p in refus)
            {
                // Raw markup is needed here so the line break carries the page scope attribute.
                __builder.AddMarkupContent(6, $"<br {Portee}>");
                Ouvrir(__builder, 7, "span", "texte-d");
                __builder.AddContent(10, p.Name);
                __builder.AddContent(11, " a besoin de ");
                __builder.AddContent(12, p.Short.ToString("N0"));
                __builder.AddContent(13, " jetons de plus");
                __builder.CloseElement();
            }
        }
        __builder.CloseElement();
        // The change button appears only when no player is closed out, no player is short and the
        // cup is not full.
        if (fermes.Count == 0 && refus.Count == 0 && !pleine)
        {
            // Clicking only stores the target cup, which opens the confirmation window. The API
            // call happens later, in Changer.
            Bouton(__builder, 14, "bouton-plume", Occupe, Clic(() => { _changerPour = cup.Cup; }));
            __builder.AddContent(20, "Changer pour cette Cup");
            __builder.CloseElement();
        }
    };

    /// <summary>La gravure de chaque Cup ; les autres prennent la gravure par défaut.</summary>
    private static string Gravure(string cup) => cup switch
    {
        "division_toxique" => "chevauchee-des-champions.jpg",
        "division_ultra_toxique" => "cavaliers-de-runeterra.jpg",
        "supreme_toxicite" => "bataille-gravure.jpg",
        _ => "champions-de-runeterra.jpg",
    };

    /// <summary>Le numéro romain de la carte de chaque Cup.</summary>
    private static string Numero(string cup) => cup switch
    {
        "division_toxique" => "I",
        "division_ultra_toxique" => "II",
        "supreme_toxicite" => "III",
        "elite" => "V",
        _ => "XXI",
    };

    /// <summary>Le vote d'une Cup. Le serveur décide ; la page ne fait qu'annoncer le résultat.</summary>
    private async Task Voter(string cup)
    {
        // The entry before the vote, used to tell whether this vote completed the reservation.
        EntreeCup? avant = _etat?.Etat?.Entry;
        // _etat is replaced only when the call succeeds, and the message below is chosen only
        // then.
        if (await Agir(async () => _etat = await Api.VoterCupAsync(cup)))
        {
            EntreeCup? apres = _etat?.Etat?.Entry;
            // The message is picked in this order: a newly appearing entry means the last vote
            // reserved the place. A ready vote means the captain must confirm. Otherwise the
            // message shows the running count, e.g. "2 sur 5".
            Info = apres is not null && avant is null
                ? T.F("Tous les joueurs principaux ont voté : place réservée en {0}.", NomCup(apres.Division)) // noqa: T0090 — nom de Cup
                : _etat?.Etat?.VoteReady is { } pret
                    ? T.F("Tous les joueurs principaux ont voté pour {0} : le capitaine confirme.", NomCup(pret.Division)) // noqa: T0090
                    : T.F("Vote enregistré ({0} sur {1}). Quand tous les joueurs principaux auront voté, le capitaine confirme.", _etat?.Etat?.Votes?.Count ?? 0, _etat?.Etat?.Mains.Count ?? 0);
        }
    }

    /// <summary>Le capitaine confirme le vote de l'équipe : la place est réservée, les Billets pris,
    /// et l'équipe est rangée dans le salon Discord de sa Cup.</summary>
    private async Task ConfirmerCup()
    {
        // The division is read before the call, and the success message is built from it before
        // Agir runs.
        string? confirme = _etat?.Etat?.VoteReady?.Division;
        await Agir(async () => _etat = await Api.ConfirmerCupAsync(),
            T.F("Place réservée en {0} : toute l'équipe est prévenue par courriel.", NomCup(confirme ?? ""))); // noqa: T0090
    }

    /// <summary>Le capitaine change la place de l'équipe pour une autre Cup ; l'écart de prix des
    /// billets est réglé en jetons.</summary>
    private async Task Changer()
    {
        // Read and cleared before the call, so the confirmation window closes at once whatever the
        // outcome. It is only called from that window, which is open only while _changerPour is
        // set.
        string cup = _changerPour!;
        _changerPour = null;
        await Agir(async () => _etat = await Api.ChangerCupAsync(cup),
            T.F("Ton équipe passe en {0}.", NomCup(cup))); // noqa: T0090 — nom de Cup
    }

    /// <summary>Cocher ou décocher une plage : le site ne fait que suivre, le bouton envoie la liste.</summary>
    private void BasculerPlage(int index)
    {
        // Remove returns false when the index was not checked, and in that case it is added. One
        // call therefore toggles the slot.
        if (!_plages.Remove(index))
            _plages.Add(index);
        // Protects these choices from the next reload, as ChargerAsync skips _plages while this is
        // true.
        _plagesModifiees = true;
    }

    /// <summary>Envoyer les plages cochées : la liste remplace ce que le joueur avait choisi avant.</summary>
    private async Task EnregistrerPlages()
    {
        // The slots are sent in ascending order. The flag is cleared only on success, so a failed
        // save keeps the checked boxes.
        if (await Agir(async () => _etat = await Api.ChoisirPlagesAsync(_plages.Order().ToList()),
            T.X("Tes disponibilités sont enregistrées.")))
            _plagesModifiees = false;
    }

    // ——— Pige, heure du match ———

    /// <summary>L'heure du match : le capitaine accepte l'heure proposée ou propose une autre plage.</summary>
    private Task Heure(bool oui, int? autre) =>
        Agir(async () => _etat = await Api.RepondreHeureAsync(oui, autre),
            oui ? T.X("C'est noté : on attend la réponse de l'autre équipe (ou l'heure est confirmée).")
                : T.X("Proposition envoyée à l'autre équipe."));

    /// <summary>Valider la case visée : une seule pige par semaine, et le numéro reste caché jusqu'à ce
    /// que l'adversaire soit dévoilé.</summary>
    private async Task Piger()
    {
        // The value is taken before clearing, and clearing closes the lock window before the
        // request goes out.
        int n = _caseVisee!.Value;
        _caseVisee = null;
        await Agir(async () => _etat = await Api.PigerAsync(n),
            T.X("Case verrouillée. Ton numéro reste caché : il sera dévoilé en même temps que ton adversaire."));
    }

    /// <summary>Libérer la place : le capitaine renonce à l'inscription de l'équipe ; il faudra revoter.</summary>
    private async Task Liberer()
    {
        // Closes the confirmation window before the call.
        _liberer = false;
        await Agir(async () => _etat = await Api.LibererPlaceAsync(),
            T.X("La place est libérée. Il faudra revoter pour en réserver une autre."));
        // The session is refreshed after the attempt whether it succeeded or not.
        await Session.RafraichirAsync();
    }

    /// <summary>Un remplaçant joue sur le billet d'un joueur principal absent. Le capitaine inscrit ; les
    /// autres suggèrent.</summary>
    private async Task Remplacer()
    {
        // The success message depends on the player's role, because a captain's request registers
        // the replacement while anyone else's is only a suggestion.
        if (await Agir(async () => _etat = await Api.RemplacerAsync(_titulaire, _remplacant),
            Capitaine ? T.X("Remplacement inscrit.") : T.X("Suggestion envoyée au capitaine : lui, ou le joueur remplacé, confirme.")))
        {
            // Both choices reset to 0 only after success, which disables the submit button again.
            // After a failure the form keeps the selection.
            _titulaire = 0;
            _remplacant = 0;
        }
    }

    /// <summary>Annuler un remplacement.</summary>
    private Task AnnulerRemplacement(long titulaireId) =>
        Agir(async () => _etat = await Api.AnnulerRemplacementAsync(titulaireId), T.X("Remplacement annulé."));

    /// <summary>
    /// Uses the MAUI clipboard. If SetTextAsync throws, the message below is not set.
    /// </summary>
    private async Task Copier(string texte)
    {
        // Copies the match code so the player can paste it into the game client.
        await Clipboard.Default.SetTextAsync(texte);
        Info = T.X("Code copié : colle-le dans le client League of Legends.");
    }

    // ——— L'affichage ———

    /// <summary>L'attribut de portée des styles propres à la page.</summary>
    private const string Portee = "b-aitspyf01c";

    /// <summary>
    /// Sequence numbers are fixed for each position because the renderer diffs by them. The main
    /// content fills 100–2702 and the windows start at 8900, so new output must keep numbers that
    /// do not collide.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Sets the page title.
        builder.OpenComponent<PageTitle>(0);
        builder.AddAttribute(1, "ChildContent", (RenderFragment)(titre => titre.AddContent(2, T.X("Les Cups"))));
        builder.CloseComponent();
        builder.AddMarkupContent(3, "\n\n");
        Ouvrir(builder, 4, "div", "ecran");
        builder.OpenComponent<EnTete>(7);
        builder.AddComponentParameter(8, "Rubrique", "Certamen hebdomadis");
        builder.AddComponentParameter(9, "Titre", T.X("Les Cups"));
        builder.AddComponentParameter(10, "SousTitre", SousTitre);
        builder.AddAttribute(11, "ChildContent", (RenderFragment)(entete => Lien(entete, 12, "bouton-plume", "demo-tournoi", T.X("Comment ça marche ?"))));
        builder.CloseComponent();
        builder.AddMarkupContent(17, "\n    ");
        builder.OpenComponent<Bandeau>(18);
        builder.AddComponentParameter(19, "Erreur", Erreur);
        builder.AddComponentParameter(20, "Info", Info);
        builder.CloseComponent();
        // While loading, only the spinner is shown. The closed-list and competition branches need
        // loaded data.
        if (Charge)
        {
            builder.OpenComponent<Chargement>(21);
            builder.CloseComponent();
        }
        else if (_liste is { Fermees: true } liste)
            ListeFermee(builder, liste);
        else
            Competition(builder);
        // The ad band sits inside the screen div, after whichever branch was rendered.
        builder.OpenComponent<BandeauPublicites>(8900);
        builder.CloseComponent();
        builder.CloseElement();
        builder.AddMarkupContent(8901, "\n\n");

        // The lock-case window opens whenever a case is targeted. Closing it or choosing another
        // case clears _caseVisee.
        builder.OpenComponent<Fenetre>(8910);
        builder.AddComponentParameter(8911, "Ouverte", _caseVisee.HasValue);
        builder.AddComponentParameter(8912, "Titre", T.X("Verrouiller cette case ?"));
        builder.AddComponentParameter(8913, "SurFermeture", EventCallback.Factory.Create(this, () => { _caseVisee = null; }));
        builder.AddAttribute(8914, "ChildContent", (RenderFragment)(f => Confirmation(f,
            T.X("Une seule pige par semaine : impossible de changer ensuite."), "cle", T.X("Verrouiller"), Piger,
            T.X("Choisir une autre case"), () => { _caseVisee = null; })));
        builder.CloseComponent();
        builder.AddMarkupContent(8915, "\n\n");

        // The release-place window is driven by _liberer.
        builder.OpenComponent<Fenetre>(8920);
        builder.AddComponentParameter(8921, "Ouverte", _liberer);
        builder.AddComponentParameter(8922, "Titre", T.X("Libérer la place ?"));
        builder.AddComponentParameter(8923, "SurFermeture", EventCallback.Factory.Create(this, () => { _liberer = false; }));
        builder.AddAttribute(8924, "ChildContent", (RenderFragment)(f => Confirmation(f,
            T.X("Ton équipe ne sera plus inscrite à la Cup de la semaine. Il faudra revoter pour en réserver une autre."), "plume", T.X("Libérer"), Liberer,
            T.X("Garder notre place"), () => { _liberer = false; })));
        builder.CloseComponent();
        builder.AddMarkupContent(8925, "\n\n");

        // The change-cup window is open while a target cup is stored. The question names that cup.
        builder.OpenComponent<Fenetre>(8930);
        builder.AddComponentParameter(8931, "Ouverte", _changerPour is not null);
        builder.AddComponentParameter(8932, "Titre", T.X("Changer de Cup ?"));
        builder.AddComponentParameter(8933, "SurFermeture", EventCallback.Factory.Create(this, () => { _changerPour = null; }));
        builder.AddAttribute(8934, "ChildContent", (RenderFragment)(f => Confirmation(f,
            T.F("Changer la place de l'équipe pour la {0} ? L'écart de prix des billets est réglé en jetons pour chaque joueur.", NomCup(_changerPour ?? "")), "coupe", T.X("Changer"), Changer,
            T.X("Rester"), () => { _changerPour = null; })));
        builder.CloseComponent();
    }

    /// <summary>Les Cups fermées : la liste d'attente des joueurs.</summary>
    private void ListeFermee(RenderTreeBuilder b, ListeCups liste)
    {
        // The closed-Cups frame.
        Ouvrir(b, 100, "section", "cadre pret-cups");
        Ouvrir(b, 103, "h2", "titre");
        b.AddMarkupContent(106, "🏆 ");
        b.AddContent(107, T.X("Les Cups sont fermées pour le moment"));
        b.CloseElement();
        b.AddMarkupContent(108, "\n            ");
        Texte(b, 109, "p", null, T.X("Les compétitions ouvrent bientôt. Réserve ta place dès maintenant : ton nom va dans la liste des joueurs, et on te prévient à l'ouverture."));
        // There are three cases: already on the list, which shows the position and remove
        // controls; a player, who can reserve; or neither, which shows a link to choose a role.
        if (liste.MaPlace is { } place)
        {
            Ouvrir(b, 113, "p", "reservee");
            Ouvrir(b, 116, "strong");
            b.AddMarkupContent(119, "✅ ");
            b.AddContent(120, T.F("Ta place est réservée : tu es n° {0} sur la liste.", place));
            b.CloseElement();
            b.AddContent(121, " ");
            b.AddContent(122, T.X("On te prévient dès que les Cups ouvrent."));
            b.CloseElement();
            b.AddMarkupContent(123, "\n                ");
            Ouvrir(b, 124, "div", "ligne-actions");
            // The first click only asks for confirmation, and the second one removes the name.
            if (_retirerPlace)
            {
                Texte(b, 127, "span", null, T.X("Retirer ton nom de la liste ?"));
                b.AddMarkupContent(131, "\n                        ");
                Bouton(b, 132, "bouton-plume", Occupe, Clic(RetirerPlace));
                b.AddContent(138, T.X("Oui, retirer mon nom"));
                b.CloseElement();
                b.AddMarkupContent(139, "\n                        ");
                // Passing null as the disabled flag leaves this button out of the busy state, so
                // it still works during a call.
                Bouton(b, 140, "bouton-plume", null, Clic(() => { _retirerPlace = false; }));
                b.AddContent(146, T.X("Garder ma place"));
                b.CloseElement();
            }
            else
            {
                Bouton(b, 147, "bouton-plume", Occupe, Clic(() => { _retirerPlace = true; }));
                b.AddContent(153, T.X("Retirer mon nom de la liste"));
                b.CloseElement();
            }
            b.CloseElement();
        }
        else if (liste.Joueur)
        {
            Ouvrir(b, 154, "div", "ligne-actions");
            Bouton(b, 157, "bouton", Occupe, Clic(ReserverPlace));
            Cire(b, 163, "coupe");
            b.AddContent(169, T.X("Réserver ma place en tant que joueur"));
            b.CloseElement();
            b.CloseElement();
        }
        else
        {
            Ouvrir(b, 170, "p");
            b.AddContent(173, T.X("Il faut avoir le rôle « Joueur » pour réserver ta place."));
            b.AddContent(174, " ");
            Lien(b, 175, "lien-plume", "serment", T.X("Qui es-tu ?"));
            b.CloseElement();
        }
        Texte(b, 180, "p", "sous-texte", T.F("{0} joueurs dans la liste.", liste.Total));
        // The admin link appears only when Admin equals "complet".
        if (Moi?.Admin == "complet")
        {
            Ouvrir(b, 184, "p", "sous-texte");
            Lien(b, 187, "lien-plume", "admin", T.X("Administration : ouvrir les Cups et voir la liste"));
            b.CloseElement();
        }
        b.CloseElement();
    }

    /// <summary>Les Cups ouvertes : semaine, ce qu'il manque, puis l'équipe ou les Cups à découvrir.</summary>
    private void Competition(RenderTreeBuilder b)
    {
        // The week selector appears only when there is more than one week to choose from.
        if (_semaines is { Count: > 1 } semaines)
        {
            Ouvrir(b, 200, "label", "champ choix-semaine");
            Texte(b, 203, "span", null, T.X("Semaine"));
            b.AddMarkupContent(207, "\n                ");
            Ouvrir(b, 208, "select");
            // The select shows _semaineChoisie. Changes go through ChoisirSemaine, which reloads
            // the cups.
            b.AddAttribute(211, "value", _semaineChoisie);
            b.AddAttribute(212, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, ChoisirSemaine));
            foreach (SemaineSaison semaine in semaines)
            {
                Ouvrir(b, 213, "option");
                b.AddAttribute(216, "value", semaine.Semaine);
                b.AddContent(217, semaine.Libelle);
                b.AddContent(218, semaine.Courante ? " · " + T.X("en cours") : "");
                b.CloseElement();
            }
            b.CloseElement();
            b.CloseElement();
        }
        // A season whose type is not "competition" gets a notice. The wording depends on whether
        // it is "repit", "avant" or another type.
        if (_saison is { } saison && saison.Sorte != "competition")
        {
            Ouvrir(b, 300, "section", "cadre avis-semaine");
            Texte(b, 303, "h2", "titre", TexteCups.Sorte(saison.Sorte));
            b.AddMarkupContent(307, "\n                ");
            Ouvrir(b, 308, "p");
            b.AddContent(311, T.X("Pas de compétition du samedi cette semaine."));
            b.AddContent(312, " ");
            b.AddContent(313, saison.Sorte == "repit" ? T.X("Les équipes qualifiées pour le tournoi sont annoncées.")
                : saison.Sorte == "avant" ? T.X("Les votes ouvriront avec la première semaine.")
                : T.X("Seules les équipes qualifiées jouent."));
            b.AddContent(314, " ");
            b.AddContent(315, T.X("Les votes reprennent lundi prochain."));
            b.CloseElement();
            b.CloseElement();
        }
        // The readiness checklist always shows in the open branch, even before team state exists.
        Pret(b);
        // Shown only when the state was loaded and reports no team. A barrier leaves _etat null
        // and skips this.
        if (_etat is { Equipe: null })
        {
            Ouvrir(b, 600, "section", "cadre");
            Ouvrir(b, 603, "p", "vide-grand");
            b.AddContent(606, T.X("Il te faut une équipe pour t'inscrire."));
            b.AddContent(607, " ");
            Lien(b, 608, null, "confrerie", T.X("Crée ton équipe ou rejoins-en une"));
            b.AddContent(613, T.X(", puis reviens voter pour une Cup."));
            b.CloseElement();
            b.CloseElement();
        }
        // With team state, the full entry flow is shown. Without state or without a team, only the
        // information cards are shown. A team with no competition state gets neither.
        if (_etat?.Etat is { } c)
            Inscription(b, c);
        else if (_etat?.Equipe is null)
            CupsSansEquipe(b);
        // Live matches are always listed, filtered to cups, with the current user's id passed
        // along.
        b.OpenComponent<MatchsEnDirect>(2700);
        b.AddComponentParameter(2701, "Sorte", "cup");
        b.AddComponentParameter(2702, "MoiId", Moi?.Id);
        b.CloseComponent();
    }

    /// <summary>Ce qu'il manque pour jouer, et les joueurs principaux de l'équipe.</summary>
    private void Pret(RenderTreeBuilder b)
    {
        // The "pret" class is added only when ToutEstPret holds.
        Ouvrir(b, 400, "section", "cadre pret-cups " + (ToutEstPret ? "pret" : ""));
        Texte(b, 403, "h2", "titre", ToutEstPret ? T.X("Tu es prêt pour les Cups") : T.X("Ce qu'il te manque pour jouer"));
        if (_barriere is not null)
        {
            Ouvrir(b, 407, "p", "manque-barriere");
            Pictogramme(b, 410, "cle", 18);
            b.AddContent(413, " ");
            b.AddContent(414, _barriere);
            b.CloseElement();
        }
        Ouvrir(b, 415, "ul", "conditions");
        // Each condition has three states. Unknown when the player's gaps are not loaded. Ok when
        // its key is absent from them. Missing when its key is present, and only then is a fix
        // link added.
        foreach (string cle in TexteCups.Conditions)
        {
            (string libelle, string lien) = TexteCups.Condition(cle);
            bool ok = MesManques is { } manques && !manques.Contains(cle);
            Ouvrir(b, 418, "li", MesManques is null ? "inconnu" : ok ? "ok" : "manque");
            Ouvrir(b, 421, "span", "marque");
            b.AddAttribute(424, "aria-hidden", "true");
            b.AddContent(425, MesManques is null ? "?" : ok ? "✓" : "✗");
            b.CloseElement();
            b.AddMarkupContent(426, "\n                        ");
            Texte(b, 427, "span", "liste-corps", libelle);
            if (MesManques is not null && !ok)
                Lien(b, 431, "lien-plume", lien, T.X("Régler"));
            b.CloseElement();
        }
        // The main-player line appears only with loaded competition state. It counts as part of
        // readiness through ToutEstPret.
        if (_etat?.Etat is not null)
        {
            Ouvrir(b, 436, "li", EstPrincipal ? "ok" : "manque");
            Ouvrir(b, 439, "span", "marque");
            b.AddAttribute(442, "aria-hidden", "true");
            b.AddContent(443, EstPrincipal ? "✓" : "✗");
            b.CloseElement();
            b.AddMarkupContent(444, "\n                        ");
            Ouvrir(b, 445, "span", "liste-corps");
            b.AddContent(448, T.F("Joueur principal de {0}", _etat.Equipe.Nom));
            b.AddContent(449, " ");
            Texte(b, 450, "span", "sous-texte", T.X("(seuls les principaux votent et jouent)"));
            b.CloseElement();
            if (!EstPrincipal)
                Lien(b, 454, "lien-plume", "confrerie", T.X("Voir l'équipe"));
            b.CloseElement();
        }
        b.CloseElement();
        if (_etat?.Etat is { } etat)
        {
            Ouvrir(b, 460, "h3", "sous-titre");
            b.AddContent(463, T.X("Les joueurs principaux de l'équipe"));
            b.AddContent(464, " ");
            Ouvrir(b, 465, "small");
            b.AddContent(468, etat.Mains.Count);
            b.CloseElement();
            b.CloseElement();
            b.AddMarkupContent(469, "\n                ");
            Ouvrir(b, 470, "ul", "liste coequipiers");
            foreach (MembreCup j in etat.Mains)
            {
                Ouvrir(b, 473, "li");
                Ouvrir(b, 476, "span", "liste-corps");
                Texte(b, 479, "strong", null, j.Nom);
                b.AddContent(483, j.Id == Moi?.Id ? " (toi)" : "");
                b.CloseElement();
                // Each teammate gets the tags from EtatCoequipier, green when ready and red
                // otherwise.
                foreach ((string texte, bool pret) in EtatCoequipier(j))
                    Texte(b, 484, "span", "etiquette " + (pret ? "vert" : "sang"), texte);
                b.CloseElement();
            }
            b.CloseElement();
            b.AddMarkupContent(488, "\n                ");
            Ouvrir(b, 489, "p", "sous-texte");
            b.AddContent(492, T.X("Chaque joueur principal doit avoir le rôle de joueur, un compte Riot vérifié, Discord, sa fiche et cette équipe."));
            // The extra note appears when no member carries a server-side gap list.
            if (!etat.Mains.Any(m => m.Manque is not null))
                b.AddContent(493, T.X("Le serveur ne détaille pas encore ce qui manque à tes coéquipiers (sauf Riot) : chacun voit sa propre liste ici, dans sa fenêtre."));
            b.CloseElement();
        }
        b.CloseElement();
    }

    /// <summary>L'équipe dans la compétition de la semaine.</summary>
    private void Inscription(RenderTreeBuilder b, EtatCompetitionCup c)
    {
        // When the event has started, a notice in the event's colour comes first, linking to the
        // tournament page.
        if (c.Live is { } live)
        {
            Ouvrir(b, 700, "section", "cadre convocation");
            b.AddAttribute(703, "style", "--teinte: " + live.Color);
            Ouvrir(b, 704, "p", "rubrique");
            b.AddMarkupContent(707, $"<span class=\"pastille-direct\" {Portee}></span> ");
            b.AddContent(708, live.Name);
            b.AddMarkupContent(709, " — ");
            b.AddContent(710, T.X("l'événement est démarré"));
            b.CloseElement();
            b.AddMarkupContent(711, "\n                    ");
            Texte(b, 712, "p", null, live.Text);
            b.AddMarkupContent(716, "\n                    ");
            Ouvrir(b, 717, "a", "bouton");
            b.AddAttribute(720, "href", "grand-tournoi");
            Cire(b, 721, "cor");
            b.AddContent(727, T.X("Suivre l'événement"));
            b.CloseElement();
            b.CloseElement();
        }
        // The step list from Etapes, with done and in-progress items styled differently.
        Ouvrir(b, 800, "ol", "etapes-cup");
        b.AddAttribute(803, "aria-label", T.X("Les étapes de la semaine"));
        foreach ((string titre, string detail, bool fait, bool enCours) in Etapes(c))
        {
            Ouvrir(b, 804, "li", fait ? "fait" : enCours ? "en-cours" : "");
            Ouvrir(b, 807, "span");
            Texte(b, 810, "strong", null, titre);
            b.AddMarkupContent(814, $"<br {Portee}>");
            Texte(b, 815, "small", null, detail);
            b.CloseElement();
            b.CloseElement();
        }
        b.CloseElement();
        // The sections follow this order: summary, next match, cup cards, pending confirmation,
        // tickets and votes, draw, slots, replacements, ranking.
        Resume(b, c);
        if (c.Match is { } match)
            ProchainMatch(b, c, match);
        CartesCups(b, c);
        // When all mains agree but nothing is reserved yet, the captain gets the confirm button
        // and everyone else gets a waiting note.
        if (c.Entry is null && c.VoteReady is { } pret)
        {
            Ouvrir(b, 1800, "section", "cadre");
            Texte(b, 1803, "h2", "titre", T.F("Les joueurs principaux ont choisi : {0}", NomCup(pret.Division)));
            if (Capitaine)
            {
                Texte(b, 1807, "p", "sous-texte", T.X("Confirme pour réserver la place : chaque joueur principal reçoit un avis et un courriel."));
                b.AddMarkupContent(1811, "\n                        ");
                Bouton(b, 1812, "bouton-plume", Occupe, Clic(ConfirmerCup));
                b.AddContent(1818, T.F("Confirmer la {0}", NomCup(pret.Division)));
                b.CloseElement();
            }
            else
            {
                Ouvrir(b, 1819, "p", "sous-texte");
                b.AddMarkupContent(1822, "⏳ ");
                b.AddContent(1823, T.X("En attente de la confirmation du capitaine."));
                b.CloseElement();
            }
            b.CloseElement();
        }
        // Tickets and votes matter only before a place is reserved.
        if (c.Entry is null)
            BilletsEtVotes(b, c);
        Pige(b, c);
        Plages(b, c);
        // Replacements are shown only once a place is reserved.
        if (c.Entry is not null)
            Remplacements(b, c);
        Classement(b, c);
    }

    /// <summary>L'équipe, sa place réservée ou son ELO, ses droits acquis et ses pertes.</summary>
    private void Resume(RenderTreeBuilder b, EtatCompetitionCup c)
    {
        // The reserved cup's display data. It is null when the entry's cup is missing from this
        // week's list, in which case the default tint and the raw key are used.
        CupDeLaSemaine? reservee = DivisionReservee(c);
        Ouvrir(b, 900, "section", "cadre");
        Ouvrir(b, 903, "p", "rubrique");
        b.AddContent(906, _etat.LibelleSemaine);
        b.AddMarkupContent(907, " · ");
        b.AddContent(908, T.F("trimestre {0}, semaine {1}", c.Slot.Quarter, c.Slot.Week));
        b.CloseElement();
        b.AddMarkupContent(909, "\n                ");
        Texte(b, 910, "h2", "titre", _etat.Equipe.Nom);
        // A reserved team sees its cup, a bracket link and, for the captain, release controls. An
        // unreserved team sees its rank status instead.
        if (c.Entry is { } entree)
        {
            Ouvrir(b, 914, "p", "reservee");
            b.AddAttribute(917, "style", "--teinte: " + (reservee?.Couleur ?? "#d6b468"));
            Ouvrir(b, 918, "strong");
            b.AddMarkupContent(921, "✓ ");
            b.AddContent(922, T.F("Place réservée en {0} {1}", reservee?.Icone, reservee?.Nom ?? entree.Division));
            b.CloseElement();
            b.AddMarkupContent(923, ".\n                        ");
            b.AddContent(924, T.X("Le salon Discord de l'équipe est rangé sous cette Cup."));
            b.AddContent(925, " ");
            b.AddContent(926, Capitaine ? "" : T.X("Seul le capitaine peut libérer la place."));
            b.CloseElement();
            b.AddMarkupContent(927, "\n                    ");
            Ouvrir(b, 928, "div", "ligne-actions");
            Ouvrir(b, 931, "a", "bouton-plume");
            b.AddAttribute(934, "href", "palmares?cup=" + entree.Division);
            Pictogramme(b, 935, "livres", 16);
            b.AddContent(938, " ");
            b.AddContent(939, T.X("Voir le tableau"));
            b.CloseElement();
            // The captain can release the place only before the event starts. After that a label
            // replaces the button.
            if (Capitaine)
            {
                if (c.Live is not null)
                    Texte(b, 940, "span", "etiquette", T.X("Événement démarré : la place ne se libère plus"));
                else
                {
                    Bouton(b, 944, "bouton-plume danger", Occupe, Clic(() => { _liberer = true; }));
                    b.AddContent(950, T.X("Libérer la place"));
                    b.CloseElement();
                }
            }
            b.CloseElement();
        }
        else
        {
            Ouvrir(b, 951, "p");
            Texte(b, 954, "strong", null, T.X("Ton équipe n'a pas encore choisi où s'affronter."));
            // A forced level limits the team to a single cup. Otherwise the team Elo and every
            // eligible cup name are listed.
            if (c.Elo?.Forced is { } force)
                b.AddContent(958, T.F("{0} est niveau {1} : l'équipe ne peut jouer qu'en {2}.", force.Player, force.Level, NomCup("troll_smurf")));
            else
                b.AddContent(959, T.F("ELO d'équipe : {0}. Cups ouvertes : {1}.", TexteCups.Elo(c.Elo?.Tier, c.Elo?.Rank), string.Join(", ", c.Eligible.Select(NomCup))));
            b.AddContent(960, EstPrincipal ? T.X("Vote ci-dessous.") : T.X("Seuls les joueurs principaux votent."));
            b.CloseElement();
        }
        // Grace and loss notices are shown whether or not a place is reserved. A null list renders
        // nothing.
        foreach (GraceCup grace in c.Grace ?? [])
        {
            Ouvrir(b, 961, "p", "avis-grace");
            Texte(b, 964, "strong", null, T.F("Droit acquis en {0}", NomCup(grace.Cup)));
            b.AddMarkupContent(968, " — ");
            b.AddContent(969, string.Join(", ", grace.Players));
            b.AddContent(970, " : ");
            b.AddContent(971, T.X("au-dessus du plafond de cette Cup, mais d'un seul palier, et l'équipe y a déjà joué ce trimestre. Elle peut y finir le trimestre."));
            b.CloseElement();
        }
        foreach (PerteCup perte in c.Lost ?? [])
        {
            Ouvrir(b, 972, "p", "avis-perte");
            Texte(b, 975, "strong", null, T.F("L'équipe ne peut plus jouer en {0}", NomCup(perte.Cup)));
            b.AddMarkupContent(979, " — ");
            b.AddContent(980, perte.Reason);
            b.AddContent(981, ".");
            b.CloseElement();
        }
        b.CloseElement();
    }

    /// <summary>Le prochain match : adversaire, numéro pigé, heure, côté, sélection des champions et code.</summary>
    private void ProchainMatch(RenderTreeBuilder b, EtatCompetitionCup c, MatchCourant match)
    {
        // The time proposal, this team's live match and whether the current player is in the
        // lineup, all computed once for this section.
        HeureMatch heure = match.Time;
        MatchDirect? direct = MonMatchDirect();
        // Lineup membership decides whether the code is shown or only mentioned. A missing user
        // counts as id 0.
        bool alignee = c.LineupIds?.Contains(Moi?.Id ?? 0) == true;
        Ouvrir(b, 1000, "section", "cadre match-cup");
        b.AddAttribute(1003, "id", "match");
        Ouvrir(b, 1004, "p", "rubrique");
        b.AddMarkupContent(1007, "Duellum · ");
        b.AddContent(1008, T.F("Tour {0}", match.M.Round));
        b.AddMarkupContent(1009, " · ");
        b.AddContent(1010, NomCup(match.Division));
        b.CloseElement();
        b.AddMarkupContent(1011, "\n                    ");
        Texte(b, 1012, "h2", "titre", T.X("Votre prochain match"));
        b.AddMarkupContent(1016, "\n                    ");
        Ouvrir(b, 1017, "p", "jeu-franc");
        Texte(b, 1020, "strong", null, T.X("Jeu franc : aucun arrangement entre équipes."));
        b.AddContent(1024, " ");
        b.AddContent(1025, T.X("S'arranger pour se retrouver face à face, ou s'échanger des victoires, c'est de la triche, sanctionnée sur-le-champ."));
        b.CloseElement();
        b.AddMarkupContent(1026, "\n                    ");
        Ouvrir(b, 1027, "div", "affrontement");
        Ouvrir(b, 1030, "span", "camp");
        Ecusson(b, 1033, _etat.Equipe.Id, _etat.Equipe.Tag, _etat.Equipe.Logo);
        Texte(b, 1038, "strong", null, _etat.Equipe.Nom);
        b.CloseElement();
        b.AddMarkupContent(1042, "\n                        ");
        Texte(b, 1043, "span", "contre", T.X("contre"));
        // The opponent stays hidden as an unknown crest until MatchOpen.
        if (c.MatchOpen)
        {
            Ouvrir(b, 1047, "span", "camp");
            Ecusson(b, 1050, match.Opponent.Id ?? 0, match.Opponent.Tag, match.Opponent.LogoUrl);
            Ouvrir(b, 1055, "strong");
            b.AddContent(1058, "[");
            b.AddContent(1059, match.Opponent.Tag);
            b.AddContent(1060, "] ");
            b.AddContent(1061, match.Opponent.Name);
            b.CloseElement();
            b.CloseElement();
        }
        else
        {
            Ouvrir(b, 1062, "span", "camp");
            b.AddMarkupContent(1065, $"<span class=\"blason-inconnu\" {Portee}>?</span>");
            Texte(b, 1066, "strong", null, T.X("Équipe mystère"));
            b.CloseElement();
        }
        b.CloseElement();
        if (c.MatchOpen)
        {
            Ouvrir(b, 1070, "p", "pige-revele");
            b.AddContent(1073, T.X("Vous avez pigé le numéro"));
            b.AddContent(1074, " ");
            Ouvrir(b, 1075, "strong", "pige-num");
            // Idx is shown plus one, so index 0 reads as number 1.
            b.AddContent(1078, match.M.Idx + 1);
            b.CloseElement();
            b.AddContent(1079, ".");
            b.CloseElement();
        }
        else
            Texte(b, 1080, "p", "sous-texte", T.X("Ton numéro et ton adversaire sont dévoilés 15 minutes après le début de l'événement."));
        Ouvrir(b, 1084, "p");
        b.AddContent(1087, T.X("Heure proposée :"));
        b.AddContent(1088, " ");
        Texte(b, 1089, "strong", null, heure.Label);
        b.AddMarkupContent(1093, " — ");
        Texte(b, 1094, "span", heure.Confirmed ? "texte-v" : heure.ByTeam is not null && !heure.OkDe(match.Side) ? "texte-d" : "", EtatHeure(heure, match.Side));
        b.CloseElement();
        // The side comes from the live match, keyed by the team id as a string. "blue" shows as
        // blue and any other value as red.
        if (direct?.Sides is { } cotes && cotes.TryGetValue(_etat.Equipe.Id.ToString(), out string? cote))
        {
            Ouvrir(b, 1100, "p");
            b.AddContent(1103, T.X("Ton équipe joue du côté"));
            b.AddContent(1104, " ");
            Texte(b, 1105, "strong", cote == "blue" ? "cote-bleu" : "cote-rouge", cote == "blue" ? T.X("BLEU") : T.X("ROUGE"));
            b.AddContent(1109, " ");
            Texte(b, 1110, "small", "sous-texte", T.X("tiré au sort à l'ouverture de la sélection des champions"));
            b.CloseElement();
        }
        // The draft link appears only when the live match carries a non-empty draft id. "done"
        // changes the label.
        if (direct?.Draft is { Length: > 0 } draft)
        {
            Ouvrir(b, 1115, "div", "ligne-actions");
            Ouvrir(b, 1118, "a", "bouton");
            b.AddAttribute(1121, "href", "conclave/" + draft);
            Cire(b, 1122, "epees");
            b.AddContent(1128, direct!.DraftStatus == "done" ? T.X("Sélection des champions (terminée)") : T.X("Entrer dans la sélection des champions"));
            b.CloseElement();
            b.CloseElement();
        }
        // The code is shown in one of three ways. Players outside the lineup only learn it was
        // sent. A tournament code, flagged by CodeRiot or recognised by its format, opens the
        // tournament-entry component. Any other code is shown with a copy button.
        string? code = heure.Code;
        if (code is { Length: > 0 })
        {
            if (!alignee)
            {
                Ouvrir(b, 1130, "p");
                b.AddContent(1133, T.X("Code de la partie :"));
                b.AddContent(1134, " ");
                Texte(b, 1135, "strong", null, T.X("envoyé aux joueurs de l'alignement"));
                b.AddContent(1139, ".");
                b.CloseElement();
            }
            else if (heure.CodeRiot == true || TexteCups.CodeTournoiRiot(code))
            {
                b.OpenComponent<EntreeTournoi>(1140);
                b.AddComponentParameter(1141, "Code", code);
                b.AddComponentParameter(1142, "Cote", direct?.Sides is { } tirage && tirage.TryGetValue(_etat.Equipe.Id.ToString(), out string? coteTiree) ? TexteCups.Cote(coteTiree) : null);
                b.CloseComponent();
            }
            else
            {
                Ouvrir(b, 1143, "p");
                b.AddContent(1146, T.X("Code de la partie (à copier dans League of Legends) :"));
                b.AddContent(1147, " ");
                Texte(b, 1148, "strong", "code-partie", code);
                b.AddMarkupContent(1152, "\n                                ");
                Bouton(b, 1153, "bouton-plume", null, Clic(() => Copier(code)));
                Pictogramme(b, 1159, "copie", 16);
                b.AddContent(1162, " ");
                b.AddContent(1163, T.X("Copier"));
                b.CloseElement();
                b.CloseElement();
            }
        }
        // The captain can answer only while the time is unconfirmed. The yes button is hidden once
        // our side has already accepted.
        if (Capitaine && !heure.Confirmed)
        {
            Ouvrir(b, 1170, "div", "ligne-actions");
            if (!heure.OkDe(match.Side))
            {
                Bouton(b, 1173, "bouton-plume", Occupe, Clic(() => Heure(true, null)));
                b.AddContent(1179, T.X("Oui, cette heure nous convient"));
                b.CloseElement();
            }
            Ouvrir(b, 1180, "label", "champ en-ligne");
            Texte(b, 1183, "span", null, T.X("Proposer une autre plage"));
            b.AddMarkupContent(1187, "\n                                ");
            Ouvrir(b, 1188, "select");
            // Two-way binding of the select to _autrePlage. CreateBinder parses the option value
            // back to an int.
            b.AddAttribute(1191, "value", BindConverter.FormatValue(_autrePlage));
            b.AddAttribute(1192, "onchange", EventCallback.Factory.CreateBinder(this, (int valeur) => _autrePlage = valeur, _autrePlage));
            b.SetUpdatesAttributeName("value");
            Ouvrir(b, 1193, "option");
            b.AddAttribute(1196, "value", "-1");
            b.AddMarkupContent(1197, "—");
            b.CloseElement();
            // The currently proposed slot is skipped, so the counter-proposal always differs from
            // it.
            for (int i = 0; i < c.TimeSlot.Slots.Count; i++)
            {
                if (i == heure.Slot)
                    continue;
                Ouvrir(b, 1198, "option");
                b.AddAttribute(1201, "value", i);
                b.AddContent(1202, c.TimeSlot.Slots[i]);
                b.CloseElement();
            }
            b.CloseElement();
            b.CloseElement();
            b.AddMarkupContent(1203, "\n                            ");
            // Disabled while busy or while "—" (-1) is selected.
            Bouton(b, 1204, "bouton-plume", Occupe || _autrePlage < 0, Clic(() => Heure(false, _autrePlage)));
            b.AddContent(1210, T.X("Proposer"));
            b.CloseElement();
            b.CloseElement();
        }
        Texte(b, 1211, "p", "sous-texte", T.X("Le capitaine répond pour l'équipe. Proposer une autre plage remplace l'heure proposée : l'autre équipe doit l'accepter. Sans accord, c'est l'heure affichée qui tient. Le code de la partie va aux seuls joueurs de l'alignement."));
        b.CloseElement();
    }

    /// <summary>Les cartes des Cups de la semaine ; l'élite n'apparaît que si l'équipe y est admise.</summary>
    private void CartesCups(RenderTreeBuilder b, EtatCompetitionCup c)
    {
        Ouvrir(b, 1400, "h2", "titre-section");
        b.AddAttribute(1403, "id", "cup");
        b.AddContent(1404, c.Entry is not null ? T.X("Où s'affronter") : T.X("Choisis ta Cup"));
        b.CloseElement();
        b.AddMarkupContent(1405, "\n            ");
        Ouvrir(b, 1406, "section", "cups-tarot");
        b.AddAttribute(1409, "aria-label", T.X("Les Cups de la semaine"));
        // The elite cup is shown only to teams eligible for it. Every other cup is always shown,
        // even when closed to the team.
        foreach (CupDeLaSemaine cup in _cups.Where(x => x.Cup != "elite" || c.Eligible.Contains("elite")))
            CarteCup(b, c, cup);
        b.CloseElement();
    }

    private void CarteCup(RenderTreeBuilder b, EtatCompetitionCup c, CupDeLaSemaine cup)
    {
        // These flags drive the card. Pleine needs a known count, so an unknown count never marks
        // a cup as full. Votes counts the team votes for this cup; for example, votes elite,
        // elite, other give "2 votes" on the elite card.
        bool ouverte = c.Eligible.Contains(cup.Cup);
        bool pleine = cup.Inscrites is { } inscrites && inscrites >= cup.Places;
        bool inscrite = c.Entry?.Division == cup.Cup;
        int votes = c.Votes?.Count(v => v.Value == cup.Cup) ?? 0;
        bool monVote = MonVote(c) == cup.Cup;
        Ouvrir(b, 1500, "article", "tarot " + (inscrite ? "inscrite" : "") + " " + (ouverte ? "" : "fermee"));
        b.AddAttribute(1503, "style", "--teinte: " + cup.Couleur);
        EnteteCarte(b, 1504, cup);
        if (cup.Bourse is { Total: > 0 } bourse)
        {
            Ouvrir(b, 1540, "p", "sous-texte");
            b.AddContent(1543, T.X("Bourse :"));
            b.AddContent(1544, " ");
            Texte(b, 1545, "strong", null, TexteCups.Argent(bourse.Total));
            b.AddContent(1549, " ");
            b.AddContent(1550, T.X("aux gagnants"));
            b.CloseElement();
        }
        if (inscrite)
            Texte(b, 1551, "p", "tarot-etat", T.X("C'est ici que ton équipe est inscrite"));
        else if (!ouverte)
            Texte(b, 1555, "p", "tarot-etat sous-texte", T.X("Pas ouverte à ton équipe (rang)"));
        // The closing time is shown only before a place is reserved. A future time warns with the
        // local hour, and a past one says entries are closed.
        if (c.Entry is null && cup.FermeLe is { } fermeLe)
        {
            bool avantFermeture = fermeLe > DateTimeOffset.UtcNow;
            Texte(b, 1560, "p", "sous-texte " + (avantFermeture ? "texte-d" : ""), avantFermeture
                ? T.F("Dernière chance : inscriptions jusqu'à {0}", fermeLe.ToLocalTime().ToString("HH:mm"))
                : T.X("Inscriptions fermées : la compétition a commencé"));
        }
        // The late-fee notice appears only while entries are not closed. It shows the start hour,
        // or says the fees are already in effect.
        if (c.Entry is null && cup.RetardDes is { } retard && !(cup.FermeLe is { } fermeture && fermeture <= DateTimeOffset.UtcNow))
        {
            Texte(b, 1565, "p", "sous-texte", retard > DateTimeOffset.UtcNow
                ? T.F("Frais de retard à partir de {0}", retard.ToLocalTime().ToString("HH:mm"))
                : T.X("Frais de retard en vigueur"));
        }
        if (c.Entry is null && votes > 0)
        {
            Ouvrir(b, 1570, "p", "tarot-votes");
            Ouvrir(b, 1573, "span", "sous-texte");
            b.AddContent(1576, votes);
            b.AddContent(1577, " vote");
            b.AddContent(1578, votes > 1 ? "s" : "");
            b.CloseElement();
            b.CloseElement();
        }
        // The first matching case wins. Closed entries show a disabled status button. Otherwise a
        // vote is offered only if the cup is open to the team, nothing is reserved, the cup is not
        // full and the week allows votes. A reserved captain with a switch plan for this cup sees
        // the change controls.
        if (!inscrite && !cup.InscriptionsOuvertes)
        {
            Ouvrir(b, 1580, "button", "bouton");
            b.AddAttribute(1583, "type", "button");
            b.AddAttribute(1584, "disabled");
            b.AddContent(1585, TexteAffiche.Inscriptions(cup.Inscriptions));
            b.CloseElement();
        }
        else if (ouverte && c.Entry is null && !pleine && SemaineOuverte)
        {
            // A main player in a team below the minimum sees the lock notice rather than a vote
            // button. Non-mains see nothing.
            if (EstPrincipal && !EquipeComplete)
            {
                Ouvrir(b, 1590, "p", "tarot-etat sous-texte");
                b.AddMarkupContent(1593, "🔒 ");
                b.AddContent(1594, T.F("Le vote s'ouvre quand l'équipe a {1} joueurs principaux ({0}/{1}).", NbPrincipaux, MinPrincipaux));
                b.CloseElement();
            }
            else if (EstPrincipal)
            {
                // The button is disabled while busy or once it holds the player's own vote.
                Bouton(b, 1595, "bouton", Occupe | monVote, Clic(() => Voter(cup.Cup)));
                Cire(b, 1601, "coupe");
                b.AddContent(1607, monVote ? T.X("Mon vote ✓") : T.X("Voter pour cette Cup"));
                b.CloseElement();
            }
        }
        else if (c.Entry is not null && !inscrite && Capitaine && c.SwitchPlans?.GetValueOrDefault(cup.Cup) is { } plan)
            b.AddContent(1608, ChangementCup(cup, plan, pleine));
        b.CloseElement();
    }

    /// <summary>Avant la place réservée : les billets de l'équipe et le vote des joueurs principaux.</summary>
    private void BilletsEtVotes(RenderTreeBuilder b, EtatCompetitionCup c)
    {
        // The ticket block appears only when tickets are required and at least one cup has ticket
        // data.
        if (c.TicketsRequired && c.TicketStatus is { Count: > 0 } billets)
        {
            Ouvrir(b, 1900, "section", "cadre");
            Texte(b, 1903, "h2", "titre", T.X("Billets de l'équipe"));
            b.AddMarkupContent(1907, "\n                        ");
            Ouvrir(b, 1908, "ul", "liste");
            foreach ((string cle, IReadOnlyList<BilletEquipe> joueurs) in billets)
            {
                Ouvrir(b, 1911, "li");
                Ouvrir(b, 1914, "span", "liste-corps");
                Texte(b, 1917, "strong", null, NomCup(cle));
                b.AddMarkupContent(1921, $"<br {Portee}>");
                foreach (BilletEquipe billet in joueurs)
                {
                    // A ticket is green only when it is held and nothing is missing. The label
                    // shows, in order: no ticket, tokens missing, an upgrade cost, or a check
                    // mark.
                    Ouvrir(b, 1922, "span", "etiquette " + (billet.Ok && billet.Short == 0 ? "vert" : "sang"));
                    b.AddContent(1925, billet.Name);
                    b.AddContent(1926, " ");
                    b.AddContent(1927, !billet.Ok ? "· " + T.X("sans billet")
                        : billet.Short > 0 ? "· " + T.F("il manque {0} jetons", billet.Short.ToString("N0"))
                        : billet.Up > 0 ? "· " + T.F("mise à niveau {0} jetons", billet.Up.ToString("N0"))
                        : "✓");
                    b.CloseElement();
                }
                b.CloseElement();
                b.AddMarkupContent(1928, "\n                                    ");
                Lien(b, 1929, "lien-plume", "bourse", T.X("Billets"));
                b.CloseElement();
            }
            b.CloseElement();
            b.AddMarkupContent(1934, "\n                        ");
            Texte(b, 1935, "p", "sous-texte", T.X("Chaque joueur principal doit avoir un billet de la Cup choisie. Les billets sont pris au moment où la place est réservée, et rendus si le capitaine libère la place avant le début du tableau."));
            b.CloseElement();
        }
        Ouvrir(b, 2000, "section", "cadre");
        Ouvrir(b, 2003, "h2", "titre");
        b.AddContent(2006, T.X("Vote des joueurs principaux"));
        b.AddContent(2007, " ");
        Ouvrir(b, 2008, "small");
        // Only votes from current main players are counted. A vote keyed by someone no longer a
        // main does not raise the count.
        b.AddContent(2011, c.Votes?.Count(v => c.Mains.Any(m => m.Id.ToString() == v.Key)) ?? 0);
        b.AddContent(2012, " / ");
        b.AddContent(2013, c.Mains.Count);
        b.CloseElement();
        b.CloseElement();
        b.AddMarkupContent(2014, "\n                    ");
        Ouvrir(b, 2015, "ul", "liste");
        foreach (MembreCup membre in c.Mains)
        {
            string? vote = c.Votes?.GetValueOrDefault(membre.Id.ToString());
            Ouvrir(b, 2018, "li");
            Ouvrir(b, 2021, "span", "liste-corps");
            Texte(b, 2024, "strong", null, membre.Nom);
            // The captain star shows only when the current user is captain, since CapitaineId is
            // null otherwise.
            b.AddContent(2028, membre.Id == CapitaineId ? T.X(" ★ capitaine") : "");
            b.CloseElement();
            b.AddMarkupContent(2029, "\n                                ");
            Texte(b, 2030, "span", vote is null ? "sous-texte" : "", vote is null ? T.X("En attente de son vote") : T.F("A voté : {0}", NomCup(vote)));
            b.CloseElement();
        }
        b.CloseElement();
        b.AddMarkupContent(2034, "\n                    ");
        Texte(b, 2035, "p", "sous-texte", T.X("Quand tous les joueurs principaux ont voté, la place est réservée. La majorité l'emporte ; en cas d'égalité, le hasard tranche."));
        b.CloseElement();
    }

    /// <summary>La pige : le capitaine choisit une case cachée.</summary>
    private void Pige(RenderTreeBuilder b, EtatCompetitionCup c)
    {
        // Without a draw there is no draw section.
        if (c.Draw is not { } pige)
            return;
        Ouvrir(b, 2100, "section", "cadre");
        b.AddAttribute(2103, "id", "pige");
        Ouvrir(b, 2104, "p", "rubrique");
        b.AddMarkupContent(2107, "Sors · ");
        b.AddContent(2108, T.F("{0} / {1} équipes ont pigé", pige.Drawn, pige.Teams));
        b.CloseElement();
        b.AddMarkupContent(2109, "\n                    ");
        Texte(b, 2110, "h2", "titre", T.X("La pige"));
        // The draw has four states: our case locked; draw closed with a random number given;
        // captain still to pick, with the grid; or waiting on the captain.
        if (pige.Mine)
        {
            Ouvrir(b, 2114, "div", "pige-scellee");
            b.AddMarkupContent(2117, $"<span class=\"cire grand\" aria-hidden=\"true\" {Portee}>🔒</span>\n                            ");
            Ouvrir(b, 2118, "p");
            Texte(b, 2121, "strong", null, T.X("Ta case est verrouillée."));
            b.AddContent(2125, " ");
            b.AddContent(2126, T.X("Ton numéro reste caché : il sera dévoilé en même temps que ton adversaire."));
            b.CloseElement();
            b.CloseElement();
        }
        else if (pige.Locked)
            Texte(b, 2127, "p", null, T.X("L'ordre des matchs est figé : un numéro a été attribué au hasard à ton équipe."));
        else if (Capitaine)
        {
            Texte(b, 2131, "p", null, T.X("Ton équipe n'a pas encore pigé. Choisis une case : le serveur tire en secret le numéro qui décide de ton adversaire."));
            b.AddMarkupContent(2135, "\n                        ");
            Ouvrir(b, 2136, "div", "pige-grille");
            // Each card stands for a case number from this captain's order. Clicking only targets
            // it, and the lock happens in the confirmation window.
            foreach (int n in _ordrePige)
            {
                Bouton(b, 2139, "pige-carte " + (_caseVisee == n ? "visee" : ""), Occupe, Clic(() => { _caseVisee = n; }));
                b.AddAttribute(2145, "aria-label", T.X("Case"));
                b.AddContent(2146, "?");
                b.CloseElement();
            }
            b.CloseElement();
        }
        else
            Texte(b, 2147, "p", "vide", T.X("Ton équipe n'a pas encore pigé : c'est le capitaine qui pige."));
        Texte(b, 2151, "p", "sous-texte jeu-franc", T.X("Chaque case cache un numéro tiré au sort, et chaque capitaine voit les cases dans un ordre différent. Les équipes d'une même plage horaire dont les numéros se suivent s'affrontent. Une équipe qui ne pige pas reçoit un numéro au hasard au départ."));
        b.CloseElement();
    }

    /// <summary>Les disponibilités de la semaine, ou l'heure confirmée du match.</summary>
    private void Plages(RenderTreeBuilder b, EtatCompetitionCup c)
    {
        Ouvrir(b, 2200, "section", "cadre");
        b.AddAttribute(2203, "id", "plage");
        Ouvrir(b, 2204, "p", "rubrique");
        b.AddMarkupContent(2207, "Clepsydra · ");
        b.AddContent(2208, _etat.LibelleSemaine);
        b.CloseElement();
        b.AddMarkupContent(2209, "\n                ");
        Texte(b, 2210, "h2", "titre", T.X("Quand voulez-vous jouer ?"));
        // A confirmed match time closes slot picking for the week.
        if (c.Match?.Time is { Confirmed: true } confirmee)
        {
            Ouvrir(b, 2214, "p", "texte-v");
            Ouvrir(b, 2217, "strong");
            b.AddMarkupContent(2220, "✓ ");
            b.AddContent(2221, T.F("Heure du match confirmée par les deux équipes : {0}", confirmee.Label));
            b.CloseElement();
            b.CloseElement();
            b.AddMarkupContent(2222, "\n                    ");
            Texte(b, 2223, "p", "sous-texte", T.X("Les disponibilités sont fermées pour cette semaine."));
        }
        else
        {
            Ouvrir(b, 2227, "p");
            b.AddContent(2230, T.X("Plage de l'équipe :"));
            b.AddContent(2231, " ");
            Texte(b, 2232, "strong", null, c.TimeSlot.Label);
            b.AddMarkupContent(2236, " — ");
            // With no votes the team slot is a default. Otherwise the text shows how many have
            // answered.
            b.AddContent(2237, c.TimeSlot.ByDefault ? T.X("par défaut, personne n'a voté") : T.F("{0} / {1} ont répondu", c.TimeSlot.Voted, c.TimeSlot.Of));
            b.CloseElement();
            if (EstPrincipal)
            {
                Ouvrir(b, 2238, "div", "plages-choix");
                // Slot picking is for main players only.
                for (int i = 0; i < c.TimeSlot.Slots.Count; i++)
                {
                    // Copied per iteration so each click handler toggles its own slot rather than
                    // the loop's final index.
                    int index = i;
                    bool coche = _plages.Contains(index);
                    Ouvrir(b, 2241, "button", "plage " + (coche ? "coche" : ""));
                    b.AddAttribute(2244, "type", "button");
                    b.AddAttribute(2245, "aria-pressed", coche);
                    b.AddAttribute(2246, "disabled", Occupe);
                    b.AddAttribute(2247, "onclick", Clic(() => BasculerPlage(index)));
                    Texte(b, 2248, "strong", null, c.TimeSlot.Slots[index]);
                    b.AddMarkupContent(2252, "\n                                    ");
                    Ouvrir(b, 2253, "small");
                    // Tally is read only within range. A slot with no tally entry shows 0.
                    b.AddContent(2256, index < c.TimeSlot.Tally.Count ? c.TimeSlot.Tally[index] : 0);
                    b.AddContent(2257, " / ");
                    b.AddContent(2258, c.TimeSlot.Of);
                    b.CloseElement();
                    b.CloseElement();
                }
                b.CloseElement();
                b.AddMarkupContent(2259, "\n                        ");
                Ouvrir(b, 2260, "div", "ligne-actions");
                // Saving is allowed only with a count from Min to Max. For example, with Min 2 and
                // Max 3, four checked slots keep the button disabled.
                Bouton(b, 2263, "bouton", Occupe || _plages.Count < c.TimeSlot.Min || _plages.Count > c.TimeSlot.Max, Clic(EnregistrerPlages));
                Cire(b, 2269, "sablier");
                b.AddContent(2275, T.X("Enregistrer mes disponibilités"));
                b.CloseElement();
                b.AddMarkupContent(2276, "\n                            ");
                Texte(b, 2277, "span", "sous-texte", T.F("{0} cochée(s) — il en faut {1} ou {2}.", _plages.Count, c.TimeSlot.Min, c.TimeSlot.Max));
                b.CloseElement();
            }
            else
                Texte(b, 2281, "p", "sous-texte", T.X("Seuls les joueurs principaux choisissent."));
            Texte(b, 2285, "p", "sous-texte", T.X("Coche toutes les plages où tu peux jouer cette semaine. La plage de l'équipe est celle où le plus de ses joueurs sont libres ; pour chaque match, le site propose celle qui convient au plus de joueurs des deux équipes. Prévoyez trois heures."));
        }
        b.CloseElement();
    }

    /// <summary>Les remplacements de l'équipe inscrite.</summary>
    private void Remplacements(RenderTreeBuilder b, EtatCompetitionCup c)
    {
        // Substitutes are roster members with the "sub" role. A null roster means there are none.
        List<MembreCup> remplacants = (c.Roster ?? []).Where(r => r.Role == "sub").ToList();
        Ouvrir(b, 2300, "section", "cadre");
        b.AddAttribute(2303, "id", "remplacements");
        Texte(b, 2304, "h2", "titre", T.X("Remplacements"));
        b.AddMarkupContent(2308, "\n                    ");
        Ouvrir(b, 2309, "ul", "liste");
        foreach (RemplacementCup r in c.Subs ?? [])
        {
            Ouvrir(b, 2312, "li");
            Ouvrir(b, 2315, "span", "liste-corps");
            Texte(b, 2318, "strong", null, T.F("{0} joue à la place de {1}", r.Entrant, r.Sortant));
            b.AddMarkupContent(2322, $"<br {Portee}>");
            Texte(b, 2323, "small", "sous-texte", T.F("Sur le billet de {0}", r.Sortant));
            b.CloseElement();
            // A replacement can be cancelled by the captain or by the player being replaced.
            if (Capitaine || r.OutId == Moi?.Id)
            {
                Bouton(b, 2327, "lien-plume", Occupe, Clic(() => AnnulerRemplacement(r.OutId)));
                b.AddContent(2333, T.X("Annuler"));
                b.CloseElement();
            }
            b.CloseElement();
        }
        b.CloseElement();
        // The form appears only when the team has a substitute. The button stays disabled until
        // both selects hold a non-zero id.
        if (remplacants.Count > 0)
        {
            Ouvrir(b, 2334, "div", "grille-2");
            Ouvrir(b, 2337, "label", "champ");
            Texte(b, 2340, "span", null, T.X("Joueur absent"));
            b.AddMarkupContent(2344, "\n                                ");
            ChoixJoueur(b, 2345, _titulaire, valeur => _titulaire = valeur, c.Mains);
            b.CloseElement();
            b.AddMarkupContent(2360, "\n                            ");
            Ouvrir(b, 2361, "label", "champ");
            Texte(b, 2364, "span", null, T.X("Remplaçant"));
            b.AddMarkupContent(2368, "\n                                ");
            ChoixJoueur(b, 2369, _remplacant, valeur => _remplacant = valeur, remplacants);
            b.CloseElement();
            b.CloseElement();
            b.AddMarkupContent(2385, "\n                        ");
            Bouton(b, 2386, "bouton-plume", Occupe || _titulaire == 0 || _remplacant == 0, Clic(Remplacer));
            b.AddContent(2392, Capitaine ? T.X("Confirmer le remplacement") : T.X("Proposer"));
            b.CloseElement();
        }
        else
            Texte(b, 2393, "p", "sous-texte", T.X("Ton équipe n'a aucun remplaçant. Il doit rejoindre l'équipe avant de pouvoir remplacer quelqu'un."));
        Texte(b, 2397, "p", "sous-texte", T.X("Aucun remplaçant au premier tour. Un remplaçant joue sur le billet du joueur qu'il remplace ; il doit faire partie de l'équipe, être dans la même plage de rang, et ne remplacer personne d'autre cette semaine. Le joueur absent ou le capitaine confirment ; les autres peuvent suggérer."));
        b.CloseElement();
    }

    /// <summary>Le classement de l'équipe au trimestre et le rang de référence des principaux.</summary>
    private void Classement(RenderTreeBuilder b, EtatCompetitionCup c)
    {
        Ouvrir(b, 2400, "div", "grille-2");
        Ouvrir(b, 2403, "section", "cadre");
        Ouvrir(b, 2406, "p", "rubrique");
        b.AddMarkupContent(2409, "Ordo · ");
        b.AddContent(2410, T.F("trimestre {0}", c.Slot.Quarter));
        b.CloseElement();
        b.AddMarkupContent(2411, "\n                    ");
        Texte(b, 2412, "h2", "titre", T.X("Classement de l'équipe"));
        // With no ranks an empty notice is shown. The list below is still opened and stays empty.
        if (c.Ranks is not { Count: > 0 })
            Texte(b, 2416, "p", "vide", T.X("Aucun point ce trimestre. Les points arrivent dès la première série jouée un samedi."));
        Ouvrir(b, 2420, "ul", "liste");
        foreach (RangCup rang in c.Ranks ?? [])
        {
            Ouvrir(b, 2423, "li");
            Ouvrir(b, 2426, "span", "liste-corps");
            Ouvrir(b, 2429, "strong");
            b.AddContent(2432, NomCup(rang.Cup));
            b.AddMarkupContent(2433, " — ");
            b.AddContent(2434, T.F("rang {0} sur {1} · {2} points", rang.Rank, rang.Of, rang.Points ?? 0));
            b.CloseElement();
            b.AddMarkupContent(2435, $"<br {Portee}>\n                                ");
            Ouvrir(b, 2436, "small", "sous-texte");
            b.AddContent(2439, T.F("Samedis joués : {0} · séries gagnées : {1} · titres : {2}", rang.Played ?? 0, rang.Wins ?? 0, rang.Titles ?? 0));
            // A rank no longer open gets a "no longer eligible" suffix.
            b.AddContent(2440, rang.Open ? "" : T.X(" · plus admissible dans cette Cup"));
            b.CloseElement();
            b.CloseElement();
            b.CloseElement();
        }
        b.CloseElement();
        b.CloseElement();
        b.AddMarkupContent(2441, "\n                ");
        Ouvrir(b, 2442, "section", "cadre");
        Texte(b, 2445, "h2", "titre", T.X("Rang de référence des principaux"));
        b.AddMarkupContent(2449, "\n                    ");
        Ouvrir(b, 2450, "ul", "liste");
        foreach (MembreCup principal in c.Mains)
        {
            Ouvrir(b, 2453, "li");
            Ouvrir(b, 2456, "span", "liste-corps");
            Texte(b, 2459, "strong", null, principal.Nom);
            b.CloseElement();
            // Each main shows their Elo, or "Riot non vérifié" without one.
            Texte(b, 2463, "span", "sous-texte", principal.Elo is null ? T.X("Riot non vérifié") : TexteCups.Elo(principal.Elo.Tier, principal.Elo.Rank));
            b.CloseElement();
        }
        b.CloseElement();
        b.AddMarkupContent(2467, "\n                    ");
        Texte(b, 2468, "p", "sous-texte", T.X("Le rang de référence est le plus haut atteint pendant le trimestre, tous comptes confondus. Une montée compte tout de suite ; une baisse, au trimestre suivant."));
        b.CloseElement();
        b.CloseElement();
    }

    /// <summary>Sans équipe : les Cups de la semaine, à titre d'information.</summary>
    private void CupsSansEquipe(RenderTreeBuilder b)
    {
        Ouvrir(b, 2600, "section", "cups-tarot");
        b.AddAttribute(2603, "aria-label", T.X("Les Cups de la semaine"));
        // Without a team, the elite cup is always hidden and the cards carry no actions.
        foreach (CupDeLaSemaine cup in _cups.Where(x => x.Cup != "elite"))
        {
            Ouvrir(b, 2604, "article", "tarot");
            b.AddAttribute(2607, "style", "--teinte: " + cup.Couleur);
            EnteteCarte(b, 2608, cup);
            if (!cup.InscriptionsOuvertes)
                Texte(b, 2650, "p", "tarot-etat sous-texte", TexteAffiche.Inscriptions(cup.Inscriptions));
            b.CloseElement();
        }
        b.CloseElement();
    }

    /// <summary>Le haut d'une carte de Cup : gravure, numéro, nom, plage de rang, taille et format.</summary>
    private static void EnteteCarte(RenderTreeBuilder b, int seq, CupDeLaSemaine cup)
    {
        // This helper uses seq up to seq+27. Callers leave that range free (1504→1540, 2608→2650).
        Ouvrir(b, seq, "div", "tarot-gravure");
        b.AddAttribute(seq + 3, "style", "background-image: url('images/" + Gravure(cup.Cup) + "')");
        b.CloseElement();
        b.AddMarkupContent(seq + 4, "\n                        ");
        Ouvrir(b, seq + 5, "p", "tarot-numero");
        b.AddContent(seq + 8, cup.Icone);
        b.AddContent(seq + 9, " ");
        b.AddContent(seq + 10, Numero(cup.Cup));
        b.CloseElement();
        b.AddMarkupContent(seq + 11, "\n                        ");
        Texte(b, seq + 12, "h2", "tarot-nom", cup.Nom);
        b.AddMarkupContent(seq + 16, "\n                        ");
        Texte(b, seq + 17, "p", "tarot-rang", cup.PlageRang);
        b.AddMarkupContent(seq + 21, "\n                        ");
        Ouvrir(b, seq + 22, "p", "sous-texte");
        b.AddContent(seq + 25, cup.Taille);
        b.AddMarkupContent(seq + 26, " · ");
        b.AddContent(seq + 27, TexteCups.Format(cup.Format));
        b.CloseElement();
    }

    /// <summary>Le contenu d'une fenêtre de confirmation : la question, le bouton qui agit et celui qui renonce.</summary>
    private void Confirmation(RenderTreeBuilder b, string question, string icone, string oui, Func<Task> agir, string non, Action annuler)
    {
        // The numbering starts at 0 because this runs inside its own window fragment.
        Texte(b, 0, "p", null, question);
        b.AddMarkupContent(4, "\n    ");
        Ouvrir(b, 5, "div", "ligne-actions");
        // The confirm button follows the busy state. The cancel button passes null, so it always
        // stays enabled.
        Bouton(b, 8, "bouton", Occupe, Clic(agir));
        Cire(b, 14, icone);
        b.AddContent(20, oui);
        b.CloseElement();
        b.AddMarkupContent(21, "\n        ");
        Bouton(b, 22, "bouton-plume", null, Clic(annuler));
        b.AddContent(28, non);
        b.CloseElement();
        b.CloseElement();
    }

    /// <summary>Une liste déroulante de joueurs, liée à un id (0 : personne).</summary>
    private void ChoixJoueur(RenderTreeBuilder b, int seq, long valeur, Action<long> choisir, IEnumerable<MembreCup> membres)
    {
        // Uses seq up to seq+14. The two callers (2345, 2369) and the button at 2386 leave room
        // for that.
        Ouvrir(b, seq, "select");
        b.AddAttribute(seq + 3, "value", BindConverter.FormatValue(valeur));
        // Two-way binding. CreateBinder parses the chosen option back into a long and passes it to
        // choisir.
        b.AddAttribute(seq + 4, "onchange", EventCallback.Factory.CreateBinder(this, choisir, valeur));
        b.SetUpdatesAttributeName("value");
        // The "—" option has value 0, the id meaning nobody.
        Ouvrir(b, seq + 5, "option");
        b.AddAttribute(seq + 8, "value", "0");
        b.AddMarkupContent(seq + 9, "—");
        b.CloseElement();
        foreach (MembreCup membre in membres)
        {
            Ouvrir(b, seq + 10, "option");
            b.AddAttribute(seq + 13, "value", membre.Id);
            b.AddContent(seq + 14, membre.Nom);
            b.CloseElement();
        }
        b.CloseElement();
    }

    /// <summary>
    /// Wraps a synchronous handler as a click callback on this component.
    /// </summary>
    private EventCallback<MouseEventArgs> Clic(Action action) => EventCallback.Factory.Create<MouseEventArgs>(this, action);

    /// <summary>
    /// The asynchronous variant, awaited by the event system.
    /// </summary>
    private EventCallback<MouseEventArgs> Clic(Func<Task> action) => EventCallback.Factory.Create<MouseEventArgs>(this, action);

    /// <summary>Ouvre un élément avec sa classe éventuelle et l'attribut de portée de la page.</summary>
    private static void Ouvrir(RenderTreeBuilder b, int seq, string element, string? classe = null)
    {
        // This helper takes seq, seq+1 for the class and seq+2 for the scope attribute. Callers
        // that add attributes start at seq+3.
        b.OpenElement(seq, element);
        // Without a class, seq+1 goes unused. The scope attribute is still added.
        if (classe is not null)
            b.AddAttribute(seq + 1, "class", classe);
        b.AddAttribute(seq + 2, Portee);
    }

    /// <summary>Un élément qui ne contient qu'un texte.</summary>
    private static void Texte(RenderTreeBuilder b, int seq, string element, string? classe, string? texte)
    {
        // Uses seq through seq+3. The caller's next number must be at least seq+4.
        Ouvrir(b, seq, element, classe);
        b.AddContent(seq + 3, texte);
        b.CloseElement();
    }

    private static void Lien(RenderTreeBuilder b, int seq, string? classe, string href, string texte)
    {
        // Uses seq through seq+4.
        Ouvrir(b, seq, "a", classe);
        b.AddAttribute(seq + 3, "href", href);
        b.AddContent(seq + 4, texte);
        b.CloseElement();
    }

    /// <summary>Ouvre un bouton ; l'appelant y met le contenu et le ferme.</summary>
    private static void Bouton(RenderTreeBuilder b, int seq, string classe, bool? desactive, EventCallback<MouseEventArgs> clic)
    {
        // Uses seq through seq+5. The caller adds content and closes the element.
        Ouvrir(b, seq, "button", classe);
        b.AddAttribute(seq + 3, "type", "button");
        // A null flag leaves out the disabled attribute entirely. A value sets it on or off.
        if (desactive is { } d)
            b.AddAttribute(seq + 4, "disabled", d);
        b.AddAttribute(seq + 5, "onclick", clic);
    }

    private static void Pictogramme(RenderTreeBuilder b, int seq, string nom, int taille)
    {
        // Uses seq through seq+2.
        b.OpenComponent<Icone>(seq);
        b.AddComponentParameter(seq + 1, "Nom", nom);
        b.AddComponentParameter(seq + 2, "Taille", taille);
        b.CloseComponent();
    }

    /// <summary>Une icône dans son cachet de cire.</summary>
    private static void Cire(RenderTreeBuilder b, int seq, string nom)
    {
        // The icon inside is drawn at size 24. The helper uses seq through seq+5.
        Ouvrir(b, seq, "span", "cire");
        Pictogramme(b, seq + 3, nom, 24);
        b.CloseElement();
    }

    private static void Ecusson(RenderTreeBuilder b, int seq, long id, string? tag, string? logo)
    {
        // The team crest, always at size 56. Uses seq through seq+4.
        b.OpenComponent<Blason>(seq);
        b.AddComponentParameter(seq + 1, "Id", id);
        b.AddComponentParameter(seq + 2, "Tag", tag);
        b.AddComponentParameter(seq + 3, "Logo", logo);
        b.AddComponentParameter(seq + 4, "Taille", 56);
        b.CloseComponent();
    }
}
