/*
 * Backs the bestiary page, where the player edits their profile sheet, availability grids and
 * absences, streaming channels and linked Riot and Discord accounts. ChargerAsync pulls all of
 * this from Api and fills local form copies, which are kept aside to tell edited fields from
 * server values. Grid clicks are debounced through CasesChangees and sent by
 * EnregistrerMaintenant, and every other availability action flushes pending clicks first. Riot
 * accounts are linked either by changing the client icon through Lcu and polling Verifier, or
 * through an OAuth page polled by AttendreDiscordAsync. OnInitializedAsync subscribes to
 * Surveillant.Change and Site.AccueilAffiche, and Dispose unsubscribes.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using garnevan.sydario.com.Components.Grimoire;
using garnevan.sydario.com.Components.Ornements;
using garnevan.sydario.com.Services;
using garnevan.sydario.com.Services.Api;
using garnevan.sydario.com.Services.Api.Simulation;
using static garnevan.sydario.com.Services.DataDragon;
using garnevan.sydario.com.Services.Lcu;

namespace garnevan.sydario.com.Components.Pages;

/// <summary>
/// Le bestiaire : la fiche du joueur, ses comptes Riot, son compte Discord.
/// </summary>
[Route("/bestiaire")]
public partial class Bestiaire : PageGrimoire
{
    [Inject] private NavigationSite Site { get; set; } = null!;
    [Inject] private ActionsLcu Lcu { get; set; } = null!;
    [Inject] private SurveillantLol Surveillant { get; set; } = null!;
    [Inject] private Services.Parametres Reglages { get; set; } = null!;

    /// <summary>
    /// Every connected service. _discord is the entry whose Service is "discord", re-derived
    /// whenever this list is reloaded.
    /// </summary>
    private IReadOnlyList<ConnexionService> _connexions = [];
    /// <summary>
    /// Availability per team id, filled for each team in _mesEquipes and replaced by the server's
    /// answer after each team save.
    /// </summary>
    private readonly Dictionary<long, Disponibilites> _dispoEquipes = [];
    /// <summary>
    /// The slots painted on the editable grid. While _aEnregistrer is true they are ahead of the
    /// server.
    /// </summary>
    private IReadOnlyList<Creneau> _creneaux = [];
    private IReadOnlyList<MonEquipe> _mesEquipes = [];
    private DateOnly _absDu = DateOnly.FromDateTime(DateTime.Today);
    private DateOnly _absAu = DateOnly.FromDateTime(DateTime.Today);
    private string _absNote = "";
    private string _onglet = "fiche";
    private EtatLol _lol = EtatLol.Initial;

    /// <summary>
    /// Zero means the global availability. Any other value is the id of the team whose grid is
    /// being edited.
    /// </summary>
    private long _porteeDispo;
    /// <summary>
    /// Availability of the current scope. Its Dates are reused when the slots are sent back.
    /// </summary>
    private Disponibilites? _dispos;
    private Disponibilites? _dispoGlobale;
    /// <summary>
    /// Debounce token. Each grid click replaces it, and EnregistrerMaintenant cancels it.
    /// </summary>
    private CancellationTokenSource? _attenteEnregistrement;
    private string? _etatEnregistrement;
    /// <summary>
    /// Set by a click and cleared when the send starts. ChargerAsync also reads it so a reload does
    /// not wipe unsent cells.
    /// </summary>
    private bool _aEnregistrer;
    private Fiche? _fiche;
    private MesComptesRiot? _riot;
    private ConnexionService? _discord;
    private LiaisonEnAttente? _liaison;
    private MesChaines? _chaines;
    /// <summary>
    /// Client icon before the linking change, restored once the link succeeds or is cancelled.
    /// </summary>
    private int? _iconeOrigine;
    /// <summary>
    /// Stops Verifier from running twice at once, for example an automatic check plus a click on «
    /// Vérifier ».
    /// </summary>
    private bool _verification;
    private DemarrageConnexion? _oauth;
    private DemarrageConnexion? _oauthRiot;
    /// <summary>
    /// Holds the Etat of a simulated authorization until RepondreSimulation or AnnulerDiscord
    /// consumes it.
    /// </summary>
    private string? _fausseAutorisation;
    private CancellationTokenSource? _attenteDiscord;
    /// <summary>
    /// Snapshot of the form as last filled: main role, alt role, search, banner, presentation,
    /// favorites text and skin. FormulaireModifie compares the fields against it.
    /// </summary>
    private (string, string, string, string, string, string, int) _ficheLue;
    private int _skin;
    /// <summary>
    /// Only when true is the disliked list sent. Otherwise null is sent for that field.
    /// </summary>
    private bool _detestesModifies;

    private static IReadOnlyList<(string Id, string Intitule)> OngletsChoix =>
        [("fiche", T.X("Ma fiche")), ("dispos", T.X("Disponibilités")), ("discord", T.X("Comptes liés")), ("images", T.X("Mes images"))];
    private string _posteMain = "";
    private string _posteAlt = "";
    private string _recherche = "";
    private string _banniere = "";
    private string _presentation = "";
    private List<string> _favoris = [];

    private static (string Poste, string Intitule)[] Postes =>
        [("top", T.X("Top")), ("jungle", T.X("Jungle")), ("mid", T.X("Mid")), ("adc", "ADC"), ("support", T.X("Support"))];

    /// <summary>
    /// Current channel inputs keyed like ServicesChaines. _lues holds the last values received, and
    /// Change compares the two.
    /// </summary>
    private Dictionary<string, string> _saisies = [];
    private Dictionary<string, string> _lues = [];
    private static (string Cle, string Nom)[] ServicesChaines =>
        [("twitch", T.X("Twitch")), ("kick", T.X("Kick")), ("youtube", T.X("YouTube")), ("facebook", T.X("Facebook"))];

    private static (string Cle, string Nom)[] ServicesSociaux =>
        [("twitch", "Twitch"), ("google", "Google")];

    /// <summary>
    /// Takes "icone" while the icon is being changed and "fini" once verified. Set by Lier and
    /// Verifier.
    /// </summary>
    private string _liaisonEtat = "";
    private string _liaisonTexte = "";
    private IReadOnlyList<SkinDd> _skins = [];
    private List<string> _detestes = [];

    /// <summary>Le navigateur vient de revenir du site : on regarde si Discord est lié.</summary>
    private void SurRetourSite()
        => InvokeAsync(async () =>
        {
            // API errors are swallowed here, so the previous connections stay and the page still
            // re-renders.
            try
            {
                // Only this request runs inside the scope returned by ForcerReseau, which is
                // disposed right after it.
                using (ApiBriberixHttp.ForcerReseau())
                    _connexions = await Api.ConnexionsAsync();
                _discord = _connexions.FirstOrDefault(c => c.Service == "discord");
            }
            catch (ApiErreur)
            {
            }
            StateHasChanged();
        });

    /// <summary>
    /// Fallback colors, indexed by the team's rank and wrapping after eight teams.
    /// </summary>
    private static readonly string[] Palette =
        ["#7b4fc4", "#2f8a5a", "#d0761f", "#2b6cb0", "#c2185b", "#00838f", "#8d6e2b", "#5d4037"];

    /// <summary>La couleur d'une équipe sur les grilles : la sienne, ou une de la palette par défaut.</summary>
    private string CouleurEquipe(long id)
    {
        // Custom colors are stored in the settings keyed by the team id as a string.
        if (Reglages.CouleursEquipes.TryGetValue(id.ToString(), out var couleur))
            return couleur;
        // Rank of the id among all team ids sorted ascending. With ids 12, 5 and 40, id 40 has
        // rank 2 and gets Palette[2]. A ninth team (rank 8) wraps to Palette[0], and an unknown id
        // (-1) is clamped to 0.
        var rang = _mesEquipes.Select(e => e.Equipe.Id).Order().ToList().IndexOf(id);
        return Palette[Math.Max(0, rang) % Palette.Length];
    }

    private void ChoisirCouleur(long id, ChangeEventArgs e)
    {
        // Only values starting with '#' are kept. They are saved at once through
        // Reglages.Enregistrer.
        if (e.Value is string codes && codes.StartsWith('#'))
        {
            Reglages.CouleursEquipes[id.ToString()] = codes;
            Reglages.Enregistrer();
        }
    }

    /// <summary>Les calques de la grille : un par équipe, dans sa couleur.</summary>
    private IReadOnlyList<GrilleDisponibilites.CalqueDispo> Calques() =>
        _mesEquipes.Select(e =>
        {
            // A team is treated as inheriting when its availability is missing or marked Herite.
            var recue = _dispoEquipes.GetValueOrDefault(e.Equipe.Id);
            var repris = recue is null || recue.Herite;
            // La portée affichée passe devant : c'est là qu'on peint.
            var montre = _porteeDispo == e.Equipe.Id || (_porteeDispo == 0 && repris);
            // With scope 0, every inheriting team shows the live _creneaux and the others show
            // their own slots. With scope set to team B, B shows _creneaux and inheriting teams
            // show the global slots.
            var creneaux = montre
                ? _creneaux
                : repris ? _dispoGlobale?.Creneaux ?? [] : recue!.Creneaux;
            return new GrilleDisponibilites.CalqueDispo(e.Equipe.Nom, CouleurEquipe(e.Equipe.Id), creneaux, montre);
        }).ToList();

    /// <summary>Lit mes disponibilités globales et celles de chaque équipe (les grilles miniatures).</summary>
    private async Task LireDispos()
        => await Agir(async () =>
        {
            // One request for the global grid, then one per team, awaited one after another.
            _dispoGlobale = await Api.MesDisponibilitesAsync();
            foreach (var e in _mesEquipes)
                _dispoEquipes[e.Equipe.Id] = await Api.MesDisponibilitesEquipeAsync(e.Equipe.Id);
            // A scoped team missing from the dictionary is fetched directly.
            _dispos = _porteeDispo == 0 ? _dispoGlobale : _dispoEquipes.GetValueOrDefault(_porteeDispo)
                ?? await Api.MesDisponibilitesEquipeAsync(_porteeDispo);
            _creneaux = _dispos.Creneaux;
        });

    /// <summary>Changer de portée enregistre d'abord ce qu'on venait de cocher, puis montre l'autre grille.</summary>
    private async Task ChoisirPortee(ChangeEventArgs e)
    {
        // Must run before _porteeDispo changes, because the send picks its endpoint from the
        // scope. Switching first would write the old grid's cells into the new scope.
        await EnregistrerMaintenant();
        // A missing or unparsable value falls back to 0, the global scope.
        _porteeDispo = long.TryParse(e.Value?.ToString(), out var id) ? id : 0;
        _dispos = _porteeDispo == 0 ? _dispoGlobale : _dispoEquipes.GetValueOrDefault(_porteeDispo);
        // Reloads everything only when the chosen scope has no cached availability.
        if (_dispos is null)
            await LireDispos();
        _creneaux = _dispos?.Creneaux ?? [];
        _etatEnregistrement = null;
    }

    /// <summary>Un clic : on attend un peu (d'autres clics peuvent suivre), puis on envoie. « Modifications… » pendant l'attente.</summary>
    private void CasesChangees(IReadOnlyList<Creneau> creneaux)
    {
        // Each click cancels the previous delay, so only the last click in a burst sends. Clicks
        // at 0, 300 and 600 ms give one send at about 1300 ms.
        _creneaux = creneaux;
        _aEnregistrer = true;
        _etatEnregistrement = T.X("Modifications…");
        _attenteEnregistrement?.Cancel();
        _attenteEnregistrement = new CancellationTokenSource();
        var annulation = _attenteEnregistrement.Token;
        // The continuation runs on the default scheduler and re-enters the component through
        // InvokeAsync. A cancelled delay does nothing.
        Task.Delay(700, annulation).ContinueWith(t =>
        {
            if (!t.IsCanceled)
                InvokeAsync(EnregistrerMaintenant);
        }, TaskScheduler.Default);
    }

    /// <summary>Envoie tout de suite, sans attendre la fin du délai.</summary>
    private async Task EnregistrerMaintenant()
    {
        // Also cancels any pending delay so the debounce cannot send a second time. With nothing
        // pending it returns without a request.
        _attenteEnregistrement?.Cancel();
        if (!_aEnregistrer)
            return;
        // Cleared before the await, so clicks made during the send set it again and schedule
        // another send.
        _aEnregistrer = false;
        // Scope captured at send time. If the scope changes during the await, the answer still
        // goes to this scope, and _dispos is replaced only if the scope is unchanged.
        var depuis = _porteeDispo;
        var envoi = new Disponibilites(_creneaux, _dispos?.Dates ?? [], false);
        _etatEnregistrement = T.X("Enregistrement…");
        StateHasChanged();
        try
        {
            var recu = depuis == 0
                ? await Api.ModifierMesDisponibilitesAsync(envoi)
                : await Api.ModifierMesDisponibilitesEquipeAsync(depuis, envoi);
            // A global save also refreshes the availability summary shown on the sheet.
            if (depuis == 0)
            {
                _dispoGlobale = recu;
                if (_fiche is not null)
                    _fiche = _fiche with { Disponibilite = recu.Resume };
            }
            else
            {
                _dispoEquipes[depuis] = recu;
            }
            if (depuis == _porteeDispo)
                _dispos = recu;
            _etatEnregistrement = T.X("Enregistré ✓");
        }
        catch (ApiErreur e)
        {
            // On failure the flag stays cleared, so the cells are sent again only after the next
            // click.
            _etatEnregistrement = null;
            Erreur = e.Message;
        }
        StateHasChanged();
    }

    /// <summary>Les absences, elles vivent avec les disponibilités : on les envoie tout de suite.</summary>
    private async Task EnregistrerAbsences(IReadOnlyList<Absence> absences, string message)
    {
        await EnregistrerMaintenant();     // les cases non encore envoyées ne se perdent pas
        // Read after the flush, so the slots and dates sent with the absences are the freshly
        // saved ones. The whole absence list is replaced.
        var actuel = _dispoGlobale;
        // The local copies are updated only when Agir reports success.
        if (await Agir(async () =>
        {
            _dispoGlobale = await Api.ModifierMesDisponibilitesAsync(
                new Disponibilites(actuel.Creneaux, actuel.Dates, false, null, absences));
        }, message))
        {
            if (_porteeDispo == 0)
                _dispos = _dispoGlobale;
            if (_fiche is not null)
                _fiche = _fiche with { Disponibilite = _dispoGlobale.Resume };
        }
    }

    private async Task AjouterAbsence()
    {
        var note = _absNote.Trim();
        // Copies the existing absences and appends the new one. Two existing absences give an
        // array of three with the new one at index 2. A blank note is sent as null.
        var existantes = _dispoGlobale.Absences ?? [];
        var toutes = new Absence[existantes.Count + 1];
        var i = 0;
        foreach (var a in existantes)
        {
            toutes[i] = a;
            i++;
        }
        toutes[i] = new Absence(_absDu, _absAu, note.Length > 0 ? note : null);
        await EnregistrerAbsences(toutes, T.F("Absence ajoutée : du {0} au {1}", _absDu.ToString("d MMM"), _absAu.ToString("d MMM")));
        // The note box is cleared whatever the outcome.
        _absNote = "";
    }

    /// <summary>
    /// Keeps every absence not equal to the given one under Absence's equality, then saves the
    /// rest.
    /// </summary>
    private Task RetirerAbsence(Absence a)
        => EnregistrerAbsences(
            (_dispoGlobale.Absences ?? []).Where(x => x != a).ToList(),
            T.X("Absence retirée."));

    /// <summary>L'équipe affichée reprend la disponibilité de toutes mes équipes.</summary>
    private async Task ReprendreGlobale()
    {
        await Agir(async () =>
        {
            // Sending empty slots and dates for the team makes it inherit again. The answer is
            // cached under the team id.
            var recu = _dispoEquipes[_porteeDispo] =
                await Api.ModifierMesDisponibilitesEquipeAsync(_porteeDispo, new Disponibilites([], []));
            _dispos = recu;
        }, T.X("Cette équipe reprend ta disponibilité de toutes tes équipes."));
        // Runs even after a failure, re-reading whatever _dispos holds.
        _creneaux = _dispos?.Creneaux ?? [];
    }

    protected override async Task OnInitializedAsync()
    {
        // Takes the current client state before subscribing, so changes are caught from here on.
        _lol = Surveillant.Etat;
        Surveillant.Change += SurLol;
        Site.AccueilAffiche += SurRetourSite;
        // Tab chosen from the query string, falling back to "fiche".
        if (Nav.Uri.Contains("onglet=discord")) _onglet = "discord";
        if (Nav.Uri.Contains("onglet=images")) _onglet = "images";
        else if (Nav.Uri.Contains("onglet=dispos")) _onglet = "dispos";
        await Dd.ChargerAsync();
        await base.OnInitializedAsync();
    }

    /// <summary>
    /// Loads in order: sheet, Riot accounts, connections, channels, then teams and availabilities.
    /// Errors in the first three escape, while the last two fall back to null.
    /// </summary>
    protected override async Task ChargerAsync()
    {
        var f = await Api.FicheAsync();
        var avant = _fiche;
        // When the user had edited the form before this reload, their input is kept rather than
        // overwritten by server values.
        var saisieEnvoyee = avant is not null && FormulaireModifie;
        _fiche = f;
        if (!saisieEnvoyee)
            RemplirFormulaire(f);
        _riot = await Api.MesComptesRiotAsync();
        // Keeps a pending link already known locally when the server reports none.
        _liaison = _riot.EnAttente ?? _liaison;
        _connexions = await Api.ConnexionsAsync();
        _discord = _connexions.FirstOrDefault(c => c.Service == "discord");
        try
        {
            MettreChaines(await Api.MesChainesAsync());
        }
        catch (ApiErreur)
        {
            _chaines = null;
        }
        try
        {
            _mesEquipes = await Api.MesEquipesAsync();
            _dispoGlobale = await Api.MesDisponibilitesAsync();
            foreach (var e in _mesEquipes)
                _dispoEquipes[e.Equipe.Id] = await Api.MesDisponibilitesEquipeAsync(e.Equipe.Id);
            _dispos = _porteeDispo == 0 ? _dispoGlobale : _dispoEquipes.GetValueOrDefault(_porteeDispo)
                ?? await Api.MesDisponibilitesEquipeAsync(_porteeDispo);
            // Unsent grid clicks are not replaced by the server's slots.
            if (!_aEnregistrer)
                _creneaux = _dispos.Creneaux;
        }
        catch (ApiErreur)
        {
            _dispos = null;
        }
    }

    /// <summary>La chaîne enregistrée pour un service de diffusion.</summary>
    private ChaineService? ChaineDe(string cle) => cle switch
    {
        "twitch" => _chaines?.Chaines?.Twitch,
        "kick" => _chaines?.Chaines?.Kick,
        "youtube" => _chaines?.Chaines?.Youtube,
        _ => _chaines?.Chaines?.Facebook,
    };

    /// <summary>Les chaînes reçues remplissent le formulaire et servent de référence.</summary>
    private void MettreChaines(MesChaines c)
    {
        _chaines = c;
        // Every key in ServicesChaines gets an entry, an empty string when no channel is saved.
        // _saisies is a separate copy so edits leave the reference untouched.
        _lues = ServicesChaines.ToDictionary(s => s.Cle, s => ChaineDe(s.Cle)?.Url ?? "");
        _saisies = new Dictionary<string, string>(_lues);
    }

    private void Saisir(string cle, ChangeEventArgs e) => _saisies[cle] = e.Value as string ?? "";

    /// <summary>La nouvelle adresse d'un service, ou null si elle n'a pas changé.</summary>
    private string? Change(string cle) => _saisies[cle].Trim() == _lues[cle] ? null : _saisies[cle].Trim();

    private async Task EnregistrerChaines()
    {
        // Each service holds its new trimmed address, or null when unchanged. " abc " against a
        // stored "abc" gives null, while clearing a field gives "".
        var modif = new ModificationChaines(Change("twitch"), Change("kick"), Change("youtube"), Change("facebook"));
        // Equality with an all-null instance means no service changed, so no request is made.
        if (modif == new ModificationChaines(null, null, null, null))
        {
            Info = T.X("Rien n'a changé.");
            return;
        }
        MesChaines? nouvelles = null;
        // nouvelles is set inside the lambda and is non-null once Agir reports success.
        if (await Agir(async () => nouvelles = await Api.ModifierMesChainesAsync(modif), T.X("Tes chaînes sont enregistrées.")))
            MettreChaines(nouvelles!);
        else if (CodeErreur == "trop_de_liens")
            Erreur = Erreur + " " + T.X("(limite de liens de ton forfait)");
    }

    private void SurLol(EtatLol etat)
    {
        _lol = etat;
        // The event is re-entered through InvokeAsync before rendering.
        InvokeAsync(StateHasChanged);
    }

    /// <summary>
    /// Any unknown value, including an empty one, reads as "nothing for now".
    /// </summary>
    private static string TexteRecherche(string r) => r switch
    {
        "duo" => T.X("Un duo"),
        "equipe" => T.X("Une équipe"),
        "les_deux" => T.X("Un duo ou une équipe"),
        _ => T.X("Rien pour l'instant"),
    };

    /// <summary>Les champions viennent du choix ; on les ajoute un par un.</summary>
    private void AjouterFavori(ChangeEventArgs e)
    {
        // At most five favorites, no duplicates, and empty choices are ignored.
        if (e.Value is string id && id.Length > 0 && _favoris.Count < 5 && !_favoris.Contains(id))
            _favoris.Add(id);
    }

    /// <summary>Les skins du champion choisi, pour la palette.</summary>
    private async Task LireSkins()
    {
        // No banner champion means no skins to offer.
        _skins = string.IsNullOrEmpty(_banniere) ? [] : await Dd.SkinsAsync(_banniere);
        StateHasChanged();
    }

    /// <summary>Un autre champion : on revient au skin de base — la bannière de l'aperçu montre le résultat.</summary>
    private async Task ChoisirBanniere(ChangeEventArgs e)
    {
        _banniere = e.Value as string ?? "";
        // Skin index 0 is selected again whenever the champion changes.
        _skin = 0;
        await LireSkins();
    }

    /// <summary>Les favoris sous la même forme qu'au serveur (pour dire si rien n'a changé).</summary>
    private string TexteFavoris => string.Join(",", _favoris);

    /// <summary>Ce qui a été saisi depuis le dernier enregistrement de la fiche.</summary>
    private bool FormulaireModifie
    {
        // Favorites compare as joined text, so order counts: a,b differs from b,a.
        get
        {
            var (poste, alt, recherche, banniere, presentation, favoris, skin) = _ficheLue;
            return _posteMain != poste || _posteAlt != alt || _recherche != recherche
                || _banniere != banniere || _presentation != presentation
                || TexteFavoris != favoris || _skin != skin;
        }
    }

    private void AjouterDeteste(ChangeEventArgs e)
    {
        // At most three disliked champions. Adding one marks the list as changed.
        if (e.Value is string id && id.Length > 0 && _detestes.Count < 3 && !_detestes.Contains(id))
        {
            _detestes.Add(id);
            _detestesModifies = true;
        }
    }

    /// <summary>Le formulaire prend les valeurs de la fiche reçue.</summary>
    private void RemplirFormulaire(Fiche f)
    {
        // A null disliked list becomes empty, and the modified flag is reset.
        _detestes = [.. f.ChampionsDetestes ?? []];
        _detestesModifies = false;
        var (main, alt, recherche, banniere, presentation) =
            (f.PosteMain, f.PosteAlt, f.Recherche, f.ChampionBanniere, f.Presentation);
        _posteMain = main;
        _posteAlt = alt;
        _recherche = recherche;
        _banniere = banniere;
        _presentation = presentation;
        _favoris = [.. f.ChampionsFavoris];
        _skin = f.SkinBanniere ?? 0;
        // Taken after every field is set, so FormulaireModifie is false right after a fill.
        _ficheLue = (_posteMain, _posteAlt, _recherche, _banniere, _presentation, TexteFavoris, _skin);
        // Skins load without being awaited, and LireSkins re-renders when done.
        _ = LireSkins();
    }

    /// <summary>Enregistre la fiche (le serveur garde les champs laissés vides tels quels).</summary>
    private async Task EnregistrerFiche()
    {
        // The main role is required. ChampFautif names the field to highlight.
        if (_posteMain.Length == 0)
        {
            Erreur = T.X("Choisis ton poste principal : c'est lui qui valide ta fiche.");
            Info = null;
            ChampFautif = "posteMain";
            return;
        }
        ChampFautif = null;
        await Agir(async () =>
        {
            // Presentation is trimmed, disliked champions are sent only if edited, and the skin is
            // 0 when no banner champion is chosen.
            var recu = await Api.ModifierFicheAsync(new Fiche(
                _posteMain, _posteAlt, _recherche, _banniere,
                _favoris, _detestesModifies ? [.. _detestes] : null,
                _presentation.Trim(),
                null,
                string.IsNullOrEmpty(_banniere) ? 0 : _skin));
            _fiche = recu;
            RemplirFormulaire(recu);
            // After a successful save the form is refilled from the server's answer, then the
            // session is refreshed.
            await Session.RafraichirAsync();
        }, T.X("Ta fiche est enregistrée."));
    }

    private async Task Principal(CompteRiotLie c)
    {
        await Agir(async () =>
        {
            _riot = await Api.RendrePrincipalAsync(c.Id);
        }, T.F("{0} est maintenant ton compte principal.", c.RiotId));
        // The session is refreshed whether or not the change succeeded.
        await Session.RafraichirAsync();
    }

    private async Task Retirer(CompteRiotLie c)
    {
        // Reloads the page only when the removal succeeded.
        if (await Agir(() => Api.RetirerCompteRiotAsync(c.Id), T.F("{0} est retiré.", c.RiotId)))
            await RechargerAsync();
    }

    /// <summary>On change l'icône du client pour prouver qu'on est bien sur le compte.</summary>
    private async Task Lier()
    {
        // Linking needs an account reported by the client state.
        var compte = _lol.Compte;
        if (compte is null)
            return;
        // "Joueur" with tag "EUW" gives "Joueur#EUW". An empty tag leaves the name alone.
        var riotId = string.IsNullOrEmpty(compte.Tag) ? compte.NomDeJeu : $"{compte.NomDeJeu}#{compte.Tag}";
        if (!await Agir(async () =>
        {
            // Server defaults to "na1" when the client reports none.
            _liaison = await Api.DemarrerLiaisonRiotAsync(new DemandeLiaisonRiot(riotId, _lol.Serveur ?? "na1"));
        }))
            return;
        // Remembered before the client icon changes, so Verifier and AnnulerLiaison can restore
        // it.
        _iconeOrigine = compte.IconeId;
        _liaisonEtat = "icone";
        _liaisonTexte = T.X("Changement de ton icône dans le client…");
        StateHasChanged();
        // The icon to set comes from the link request the server just created.
        var changee = await Lcu.ChangerIconeAsync(_liaison!.IconeDemandee);
        _liaisonTexte = changee.Ok
            ? T.X("Icône changée. Riot met parfois une minute ou deux à la voir : vérification en cours…")
            : T.F("{0}. Change l'icône toi-même, puis clique « Vérifier ».", changee.Message);
        StateHasChanged();
        // Automatic checking, with 5 retries, starts only when the client accepted the change.
        // Otherwise the user checks manually.
        if (changee.Ok)
            await Verifier(5);
    }

    /// <summary>Riot peut mettre quelques secondes à servir la nouvelle icône : on réessaie.</summary>
    private async Task Verifier(int reprises)
    {
        // Works on a local copy so a cancel during the waits does not null the request mid-loop.
        var liaison = _liaison;
        if (liaison is null || _verification)
            return;
        _verification = true;
        try
        {
            // Attempts run from 0 to reprises, so 5 retries mean up to 6 checks 20 s apart, about
            // 100 s of waiting.
            for (var essai = 0; ; essai++)
            {
                try
                {
                    var resultat = await Api.VerifierLiaisonRiotAsync(liaison.Id);
                    if (resultat.Verifie)
                    {
                        _liaisonEtat = "fini";
                        _liaisonTexte = T.X("Compte lié ! Je remets ton icône d'origine.");
                        StateHasChanged();
                        if (_iconeOrigine is { } origine)
                            await Lcu.ChangerIconeAsync(origine);
                        _liaison = null;
                        Info = T.F("{0} est lié à ton profil.", resultat.Compte?.RiotId);
                        await RechargerAsync();
                        await Session.RafraichirAsync();
                        return;
                    }
                }
                catch (ApiErreur e) when (e.Code == "icone_pas_encore_changee")
                {
                    // Pas encore vue : on réessaie, comme pour une réponse qui n'est pas vérifiée.
                }
                catch (ApiErreur e)
                {
                    // Any other API error stops the retries and shows the message.
                    Erreur = e.Message;
                    return;
                }
                // A plain non-verified answer and the "icone_pas_encore_changee" error both reach
                // this count check.
                if (essai >= reprises)
                {
                    _liaisonTexte = T.X("Riot ne voit pas encore la nouvelle icône. Attends un peu, puis clique « Vérifier ».");
                    return;
                }
                _liaisonTexte = T.F("Riot ne voit pas encore la nouvelle icône… nouvel essai ({0} sur {1}).", essai + 1, reprises);
                StateHasChanged();
                await Task.Delay(TimeSpan.FromSeconds(20));
            }
        }
        finally
        {
            // Runs on every return path, so a later check can start again.
            _verification = false;
            StateHasChanged();
        }
    }

    private async Task AnnulerLiaison()
    {
        if (_liaison is null)
            return;
        // Id captured before the await because _liaison may change meanwhile.
        var id = _liaison.Id;
        if (await Agir(() => Api.AnnulerLiaisonRiotAsync(id), T.X("Demande annulée.")))
        {
            // The icon is restored only if the client currently shows a different one.
            if (_iconeOrigine is { } origine && _lol.Compte?.IconeId != origine)
                await Lcu.ChangerIconeAsync(origine);
            _liaison = null;
        }
    }

    private Task LierDiscord() => LierCompte("discord");

    /// <summary>Discord ou Riot : on ouvre la page du service, on attend le retour du navigateur.</summary>
    private async Task LierCompte(string service)
    {
        DemarrageConnexion? demarrage = null;
        if (!await Agir(async () => demarrage = await Api.DemarrerConnexionAsync(service)))
            return;
        var o = demarrage!;
        // Riot and other services keep separate starts so the page can show each one's pending
        // state.
        if (service == "riot")
            _oauthRiot = o;
        else
            _oauth = o;
        if (o.Url.StartsWith("simulation://"))
            // Hors de l'application : pas de navigateur, pas de retour : la feuille fait office de page.
            _fausseAutorisation = o.Etat;
        else
            Site.OuvrirConnexion(new Uri(o.Url));
        // Polling token. AnnulerDiscord and Dispose cancel it, and the polling task is not
        // awaited.
        _attenteDiscord = new CancellationTokenSource();
        _ = AttendreDiscordAsync(o, _attenteDiscord.Token, service);
    }

    private void RepondreSimulation(bool accepte)
    {
        // Nothing is simulated when Api.Simulee is null. The pending state is cleared either way.
        if (_fausseAutorisation is not null)
            Api.Simulee?.SimulerAutorisation(_fausseAutorisation, accepte);
        _fausseAutorisation = null;
    }

    /// <summary>Toutes les deux secondes, jusqu'à la fin du délai annoncé ; Annuler, ou la navigation, l'arrêtent.</summary>
    private async Task AttendreDiscordAsync(DemarrageConnexion o, CancellationToken annulation, string service = "discord")
    {
        // Polling stops on cancellation or once ExpireLe passes, and expiry ends it silently.
        while (!annulation.IsCancellationRequested && DateTimeOffset.UtcNow < o.ExpireLe)
        {
            try
            {
                // The delay comes first, so the first status check happens 2 s after start. A
                // cancel during it lands in the OperationCanceledException handler.
                await Task.Delay(2000, annulation);
                var statut = await Api.StatutConnexionAsync(service, o.Etat);
                if (statut.Statut == "attente")
                    continue;
                // Any status other than "attente" ends the wait. Both pending OAuth states are
                // cleared whichever service was linked.
                await InvokeAsync(async () =>
                {
                    _oauth = null;
                    _oauthRiot = null;
                    Site.RevenirAccueil();
                    if (statut.Statut == "lie")
                    {
                        Info = service == "riot" ? T.X("Compte Riot ajouté.") : T.X("Discord est lié : les équipes sont débloquées.");
                        await RechargerAsync();
                        await Session.RafraichirAsync();
                    }
                    else
                    {
                        Erreur = statut.Message ?? T.X("La liaison n'a pas abouti.");
                    }
                    StateHasChanged();
                });
                return;
            }
            catch (OperationCanceledException)
            {
                return;
            }
            catch (ApiErreur e)
            {
                // An API error stops polling and clears both pending OAuth states.
                await InvokeAsync(() =>
                {
                    Erreur = e.Message;
                    _oauth = null;
                    _oauthRiot = null;
                    StateHasChanged();
                });
                return;
            }
        }
    }

    private void AnnulerDiscord()
    {
        // Stops polling and drops every pending OAuth or simulated state.
        _attenteDiscord?.Cancel();
        _oauth = null;
        _oauthRiot = null;
        _fausseAutorisation = null;
    }

    private async Task Visibilite(bool visible)
    {
        await Agir(() => Api.ChangerVisibiliteAsync("discord", visible),
            visible ? T.X("Ton nom Discord est visible.") : T.X("Ton nom Discord est caché."));
        // Reloads whatever the outcome of the change.
        await RechargerAsync();
    }

    public override void Dispose()
    {
        // Unsubscribes from both events and stops OAuth polling, so no callbacks reach the
        // component after disposal.
        Surveillant.Change -= SurLol;
        Site.AccueilAffiche -= SurRetourSite;
        _attenteDiscord?.Cancel();
        base.Dispose();
    }
}
