/*
 * Runs the team management page. ChargerAsync reads the player's teams, the captainless teams and
 * the organisation directory. It then picks which team to show: the one in _vue, else the one
 * flagged active, else the first. It loads that team's management detail and availabilities.
 * Member, charter, invitation and manager actions go through Agir, then either pass the returned
 * detail to Mettre or call RechargerAsync to reload everything. Mettre is where _equipe is set and
 * the editable copy in _charte is rebuilt; actions that change membership also refresh Session
 * before reloading.
 */
using garnevan.sydario.com.Components.Grimoire;
using garnevan.sydario.com.Services;
using garnevan.sydario.com.Services.Api;
using Microsoft.AspNetCore.Components;
using Microsoft.Maui.ApplicationModel.DataTransfer;
using Microsoft.JSInterop;
using QRCoder;

namespace garnevan.sydario.com.Components.Pages;

/// <summary>
/// Gestion des confréries : fondation, effectif, managers, charte et
/// équipes créées sans capitaine.
/// La mienne : la gestion complète d'une équipe. Membres, capitanat, exclusions, code d'invitation, demandes aux
/// organisations et fiche publique. Et, pour le joueur libre et le capitaine sans organisation, de quoi en
/// devenir une : tag et scrims, ou affiliation à une confrérie reconnue.
/// </summary>
public partial class Confrerie : PageGrimoire
{
    /// <summary>Détail de la confrérie active du confrère (capitaine ou
    /// manager) — null s'il n'en a aucune.</summary>
    EquipeDetail? _equipe;
    /// <summary>
    /// Set when ChargerAsync finds an invitation code in the URL; cleared after a successful
    /// founding or join.
    /// </summary>
    bool _creation;

    /// <summary>
    /// Organisation chosen for a new captainless team; 0 means none and is sent as null.
    /// ChercherOrganisations resets it when it leaves the listed results.
    /// </summary>
    long _scOrganisation;
    (ActionMembre Action, Membre M)? _aConfirmer;
    /// <summary>
    /// Players the API reported as not added when the team became an Ironman team.
    /// </summary>
    IReadOnlyList<JoueurNonAjoute>? _nonAjoutesIronman;
    /// <summary>
    /// Team the user picked to view. ChargerAsync prefers it over the API's active team, and it is
    /// dropped when the user stops managing it.
    /// </summary>
    long? _vue;
    /// <summary>
    /// When true, Fonder uses the manager creation endpoint instead of the captain one.
    /// </summary>
    bool _commeManager;
    /// <summary>
    /// Player ids for Remplacer, both reset to 0 after a successful replacement.
    /// </summary>
    long _sortant;
    long _entrant;
    EquipeSansCapitaine? _imagesSc;

    /// <summary>
    /// The completeness flag on the team summary wins when it is not null; otherwise the detail's
    /// own flag is used.
    /// </summary>
    static bool EquipeComplete(EquipeDetail eq) => eq.Equipe.Complete ?? eq.Complete;

    /// <summary>Onglets choisissables depuis le sélecteur.</summary>
    static IReadOnlyList<(string Id, string Libelle)> OngletsChoix =>
        [
            ("effectif", T.X("L'effectif")),
            ("dispos-equipe", T.X("Disponibilités de l'équipe")),
            ("convocations", T.X("Convocations")),
            ("charte", T.X("La charte")),
            ("herauts", T.X("Les hérauts")),
        ];

    /// <summary>
    /// The values are the role codes sent to the API; NomRole maps a code back to its label.
    /// </summary>
    static (string Valeur, string Label)[] RolesEffectif => [
        ("main", T.X("Principal")),
        ("sub", T.X("Remplaçant")),
        ("coach", T.X("Coach")),
        ("streamer", T.X("Streamer")),
    ];

    /// <summary>
    /// The empty value comes first so the list can show no tier ("—").
    /// </summary>
    static (string Valeur, string Label)[] Paliers => [
        ("", "—"), ("IRON", T.X("Fer")), ("BRONZE", T.X("Bronze")), ("SILVER", T.X("Argent")), ("GOLD", T.X("Or")),
        ("PLATINUM", T.X("Platine")), ("EMERALD", T.X("Émeraude")), ("DIAMOND", T.X("Diamant")), ("MASTER", T.X("Maître+")),
    ];

    /// <summary>
    /// Builds _dispos keyed by player id. The value is the summary text; when there is no summary,
    /// it is a fixed "like their other teams" text if the availabilities are inherited, otherwise
    /// null.
    /// </summary>
    async Task LireDispos(long equipeId)
    {
        try
        {
            // If the call throws ApiErreur, _dispos is emptied but _membresDispo keeps whatever it
            // held before.
            _membresDispo = await Api.DisponibilitesEquipeAsync(equipeId);
            _dispos = _membresDispo.ToDictionary(d => d.Joueur.Id, d => d.Disponibilites.Resume
                ?? (d.Disponibilites.Herite ? T.X("comme ses autres équipes") : null));
        }
        catch (ApiErreur) { _dispos = new(); }
    }

    /// <summary>Charge les confréries créées sans capitaine et, au besoin,
    /// les organisations de l'annuaire.</summary>
    async Task LireSansCapitaine()
    {
        // An API error empties the list instead of failing the whole page load.
        try { _sansCapitaine = await Api.MesEquipesSansCapitaineAsync(); }
        catch (ApiErreur) { _sansCapitaine = []; }
        // The directory is fetched only while the list is empty, so reloads keep the results of
        // the last search.
        if (_scOrganisations.Count == 0) await ChercherOrganisations();
    }

    async Task ChercherOrganisations()
    {
        try
        {
            // A blank search is sent as null; otherwise the trimmed text is sent.
            var page = await Api.OrganisationsAsync(string.IsNullOrWhiteSpace(_scRecherche) ? null : _scRecherche.Trim());
            _scOrganisations = page.Elements;
        }
        catch (ApiErreur) { _scOrganisations = []; }
        // Keeps the selected organisation consistent with the list shown: if it is missing from
        // the new results, the selection goes back to none.
        if (_scOrganisation != 0 && _scOrganisations.All(o => o.Organisation.Id != _scOrganisation))
            _scOrganisation = 0;
    }

    async Task CreerSansCapitaine()
    {
        // The tag is trimmed and uppercased. A blank description becomes null, and organisation 0
        // becomes null.
        var nouvelle = new NouvelleEquipeSansCapitaine(_scNom.Trim(), _scTag.Trim().ToUpperInvariant(),
            string.IsNullOrWhiteSpace(_scDescription) ? null : _scDescription.Trim(),
            _scOrganisation != 0 ? _scOrganisation : null);
        // Assigned inside the lambda; read only once Agir has returned true.
        EquipeSansCapitaine? creee = null;
        if (await Agir(async () => creee = await Api.CreerEquipeSansCapitaineAsync(nouvelle),
            T.F("L'équipe {0} est créée.", nouvelle.Nom)))
        {
            // When an organisation was chosen, the response names where the membership request
            // went, and that is added to the success text.
            if (creee?.DemandeEnvoyeeA is { } org)
                Info += " " + T.F("Une demande d'adhésion est partie à {0}.", org.Nom);
            // The form is cleared only on success, so a failed attempt keeps what was typed.
            _scNom = _scTag = _scDescription = "";
            await LireSansCapitaine();
        }
    }

    async Task SupprimerSansCapitaine(EquipeSansCapitaine s)
    {
        if (await Agir(() => Api.SupprimerEquipeSansCapitaineAsync(s.Equipe.Id), T.F("L'équipe {0} est supprimée.", s.Equipe.Nom)))
            await LireSansCapitaine();
    }

    /// <summary>
    /// Text copy through the MAUI clipboard; exceptions from it are not caught here.
    /// </summary>
    async Task CopierCode(string code)
    {
        await Microsoft.Maui.ApplicationModel.DataTransfer.Clipboard.Default.SetTextAsync(code);
        Info = T.X("Code copié.");
    }

    /// <summary>
    /// Asks the API to turn the current team into a 5v5 Ironman team, keeps the players it could
    /// not add, and lists the added ones in Info.
    /// </summary>
    async Task FaireEquipeIronman()
    {
        EquipeIronmanDepuisSite? resultat = null;
        if (await Agir(async () => resultat = await Api.EquipeIronmanDepuisMonEquipeAsync("5v5"), T.X("Ton équipe est maintenant une équipe Ironman 5v5.")))
        {
            // Agir returned true, so the lambda has assigned resultat.
            _nonAjoutesIronman = resultat!.NonAjoutes;
            if (resultat.Ajoutes is { Count: > 0 } ajoutes)
                Info += " " + T.X("Sont entrés :") + " " + string.Join(", ", ajoutes);
        }
    }

    /// <summary>
    /// True only when the current player appears among members flagged captain; false with no team
    /// or no Moi.
    /// </summary>
    bool Capitaine => _equipe is not null && _equipe.Membres.Any(m => m.Capitaine && m.Joueur.Id == Moi?.Id);

    protected override IReadOnlyCollection<string> FluxEcoutes => ["equipe", "invitation"];

    protected override async Task ChargerAsync()
    {
        // Un lien d'invitation pré-remplit le code.
        var code = System.Web.HttpUtility.ParseQueryString(new Uri(Nav.Uri).Query)["code"];
        // Only fills the code when the field is still empty, so a reload does not overwrite a code
        // the user edited.
        if (!string.IsNullOrEmpty(code) && _code.Length == 0)
        {
            _code = code;
            _creation = true;
            Info = T.X("Lien d'invitation reçu : vérifie le code, puis clique « Rejoindre ».");
        }

        _mes = await Api.MesEquipesAsync();
        await LireSansCapitaine();
        // Example: if _vue is 12 but team 12 is no longer in _mes, the active team is used, then
        // the first one.
        var active = (_vue is { } vue ? _mes.FirstOrDefault(m => m.Equipe.Id == vue) : null)
            ?? _mes.FirstOrDefault(m => m.Active) ?? _mes.FirstOrDefault();
        // With no team, _equipe is cleared and neither the detail nor the availabilities are
        // requested.
        if (active is null) { _equipe = null; return; }
        Mettre(await Api.GestionEquipeAsync(active.Equipe.Id));
        await LireDispos(active.Equipe.Id);
    }

    /// <summary>Applique le détail reçu et recopie la charte éditable.</summary>
    void Mettre(EquipeDetail? e)
    {
        // A detail without its team summary never replaces _equipe. If a team is shown, its detail
        // is re-read in a fire-and-forget InvokeAsync whose result comes back through Mettre.
        if (e is not null && e.Equipe == null && _equipe is { } courante)
        {
            // Détail sans équipe : on relit la confrérie affichée.
            _ = InvokeAsync(async () => Mettre(await Api.GestionEquipeAsync(courante.Equipe.Id)));
            return;
        }

        // The same case with nothing displayed is ignored and leaves the state unchanged.
        if (e is not null && e.Equipe == null) return;

        // Un message peut venir avec le détail.
        if (e is null) { _ = InvokeAsync(RechargerAsync); return; }
        // Only a non-empty message overwrites Info.
        if (e.Message is { Length: > 0 } msg) Info = msg;
        _equipe = e;
        // A null webhook becomes an empty string for the input field.
        _webhook = e.Webhook ?? "";
        // A new Charte is built each time. The lists are copied with spreads, so checkbox edits
        // through Cocher never alter the received detail. A null tier becomes 0.
        _charte = new Charte
        {
            Nom = e.Equipe.Nom,
            Tag = e.Equipe.Tag,
            Description = e.Description,
            EloMin = e.EloMin,
            EloMax = e.EloMax,
            Attentes = e.Attentes,
            Tier = e.Tier ?? 0,
            Recrute = e.Equipe.Recrute,
            Scrims = e.Scrims.Accepte,
            Horaire = [.. e.Horaire],
            Objectifs = [.. e.Objectifs],
            Besoins = [.. e.Besoins],
        };
    }

    /// <summary>
    /// Renders one option per tier. Reusing sequence numbers 0 to 2 on every loop pass is how
    /// Blazor builders are written for loops.
    /// </summary>
    RenderFragment OptionsPaliers => b =>
    {
        foreach (var (valeur, label) in Paliers)
        {
            b.OpenElement(0, "option");
            b.AddAttribute(1, "value", valeur);
            b.AddContent(2, label);
            b.CloseElement();
        }
    };

    /// <summary>
    /// For an unknown code, FirstOrDefault yields the default tuple whose Label is null, so the raw
    /// code is returned: "captain" stays "captain".
    /// </summary>
    static string NomRole(string role) => RolesEffectif.FirstOrDefault(r => r.Valeur == role).Label ?? role;


    /// <summary>
    /// Removing before adding keeps at most one copy from a repeated check: checking "evening" on
    /// ["evening"] still gives one entry, now placed last.
    /// </summary>
    static void Cocher(List<string> liste, string cle, ChangeEventArgs e)
    {
        liste.Remove(cle);
        if (e.Value is true) liste.Add(cle);
    }

    /// <summary>
    /// Counts the trimmed text: " ab " passes, "a" fails, "é1" fails because only ASCII letters and
    /// digits are accepted.
    /// </summary>
    static bool TagValide(string tag)
    {
        var n = tag.Trim().Length;
        return n is 2 or 3 && tag.Trim().All(char.IsAsciiLetterOrDigit);
    }

    async Task Fonder()
    {
        // Le tag est bien le champ en cause ici : on pointe l'erreur dessus.
        if (!TagValide(_nouveauTag))
        {
            Erreur = T.X("Le tag fait 2 ou 3 lettres ou chiffres, comme dans League of Legends.");
            ChampFautif = "tag";
            return;
        }
        // Fondée comme manager : le créateur gère la confrérie sans en être
        // capitaine.
        if (_commeManager)
        {
            EquipeCreeManager? cree = null;
            // The manager path trims the name, tag and description and uppercases the tag. The new
            // id goes into _vue so the reload shows the new team.
            if (await Agir(
                async () => cree = await Api.CreerEquipeManagerAsync(_nouveauNom.Trim(), _nouveauTag.Trim().ToUpperInvariant(), _nouvelleDescription.Trim()),
                T.F("La confrérie {0} est fondée ! Tu la gères ; donne le code à ton futur capitaine.", _nouveauNom.Trim())) && cree is not null)
            {
                var creeId = cree.Equipe.Id;
                _creation = false;
                _vue = creeId;
                await RechargerAsync();
            }
            // Returns whether or not the manager creation succeeded, so captain creation never
            // runs after it.
            return;
        }
        EquipeDetail? eq = null;
        // The captain path sends the fields as typed; Session is refreshed before the reload so
        // the new membership is known.
        if (await Agir(
            async () => eq = await Api.CreerEquipeAsync(new NouvelleEquipe(_nouveauNom, _nouveauTag, _nouvelleDescription)),
            T.F("La confrérie {0} est fondée !", _nouveauNom.Trim())))
        {
            _creation = false;
            await Session.RafraichirAsync();
            await RechargerAsync();
        }
    }

    async Task Rejoindre()
    {
        EquipeDetail? eq = null;
        // No success text is passed because the welcome needs the team name, which is only known
        // from the response.
        if (await Agir(async () => eq = await Api.RejoindreEquipeAsync(_code.Trim()), null))
        {
            Info = T.F("Bienvenue chez {0} !", eq!.Equipe.Nom);
            _creation = false;
            await Session.RafraichirAsync();
            await RechargerAsync();
        }
    }

    bool EstManager => _equipe?.MonRole == "manager";

    /// <summary>Effectue un remplacement dans l'effectif : le sortant laisse
    /// sa place à l'entrant.</summary>
    async Task Remplacer()
    {
        if (_equipe is null) return;
        // Sends the outgoing and incoming player ids as they stand, including 0 when nothing was
        // picked.
        if (await Agir(() => Api.RemplacementAsync(_equipe.Equipe.Id, _sortant, _entrant), T.X("Remplacement fait.")))
        { _sortant = _entrant = 0; await RechargerAsync(); }
    }

    async Task InviterManager()
    {
        if (_equipe is null) return;
        if (await Agir(() => Api.InviterManagerAsync(_equipe.Equipe.Id, _manager.Trim()), T.F("Invitation envoyée à {0}.", _manager.Trim())))
        { _manager = ""; await RechargerAsync(); }
    }

    async Task AnnulerManager(long joueur)
    {
        if (_equipe is not null && await Agir(() => Api.AnnulerInvitationManagerAsync(_equipe.Equipe.Id, joueur), T.X("Invitation annulée.")))
            await RechargerAsync();
    }

    async Task RetirerManager(long joueur)
    {
        if (_equipe is null) return;
        // Removing oneself changes the message and clears _vue, so ChargerAsync falls back to the
        // API's active team.
        var moiMeme = joueur == Moi?.Id;
        if (await Agir(() => Api.RetirerManagerAsync(_equipe.Equipe.Id, joueur), moiMeme ? T.X("Tu ne gères plus cette équipe.") : T.X("Manager retiré.")))
        {
            if (moiMeme) _vue = null;
            await RechargerAsync();
        }
    }

    async Task ChangerActive(ChangeEventArgs e)
    {
        // Values that do not parse as an id, such as an empty choice, change nothing.
        if (!long.TryParse(e.Value?.ToString(), out var id)) return;
        _vue = id;
        // Pour une équipe gérée comme manager, la vue reste locale ; sinon
        // l'équipe devient aussi l'équipe active côté API.
        if (_mes.FirstOrDefault(m => m.Equipe.Id == id) is not { Role: "manager" })
            await Agir(async () => Session.Mettre(await Api.ChoisirEquipeActiveAsync(id)));
        // Reloads even when the active-team call failed, so the local choice in _vue is still
        // shown.
        await RechargerAsync();
    }

    /// <summary>Change le rôle d'un membre dans l'effectif.</summary>
    Task ChangerRole(Membre m, string role) => Agir(async () =>
    {
        // The success message shows the role label in lower case.
        Mettre(await Api.ChangerRoleMembreAsync(_equipe!.Equipe.Id, m.Joueur.Id, role));
    }, T.F("{0} est maintenant {1}.", m.Joueur.Nom, NomRole(role).ToLowerInvariant()));

    /// <summary>Arme la confirmation ; l'action est exécutée par le dialogue
    /// (<see cref="Executer"/>), une fois validée.</summary>
    void Confirmer(ActionMembre action, Membre m) => _aConfirmer = (action, m);

    string TitreConfirmation => _aConfirmer?.Action switch
    {
        ActionMembre.Capitaine => T.F("Céder le capitanat à {0} ?", _aConfirmer?.M?.Joueur.Nom),
        ActionMembre.Retirer => T.F("Retirer {0} ?", _aConfirmer?.M?.Joueur.Nom),
        ActionMembre.Bannir => T.F("Bannir {0} ?", _aConfirmer?.M?.Joueur.Nom),
        ActionMembre.Quitter => T.X("Quitter la confrérie ?"),
        ActionMembre.Dissoudre => T.X("Dissoudre la confrérie ?"),
        _ => "",
    };

    string TexteConfirmation => _aConfirmer?.Action switch
    {
        ActionMembre.Capitaine => T.X("Tu deviens un membre ordinaire : c'est le nouveau capitaine qui gère l'équipe."),
        ActionMembre.Retirer => T.X("Le joueur quitte l'effectif. Il pourra revenir avec le code ou une convocation."),
        ActionMembre.Bannir => T.X("Le joueur quitte l'effectif et ne pourra plus revenir tant que le bannissement n'est pas levé."),
        ActionMembre.Quitter => T.X("Tu quittes l'effectif de la confrérie. Un capitaine doit d'abord céder le capitanat."),
        ActionMembre.Dissoudre => T.X("La confrérie disparaît pour tous ses membres. Son historique est gardé."),
        _ => "",
    };

    async Task Executer()
    {
        // Does nothing when no action is armed or no team is loaded. The action is cleared before
        // the call, so a failing call does not leave it armed.
        if (_aConfirmer is not (var action, var m) || _equipe is not { } eq) return;
        _aConfirmer = null;
        var id = eq.Equipe.Id;
        switch (action)
        {
            // Captain transfer, removal and ban return the new detail, which Mettre applies
            // directly.
            case ActionMembre.Capitaine:
                await Agir(async () => { Mettre(await Api.CederCapitanatAsync(id, m.Joueur.Id)); },
                    T.F("{0} est le nouveau capitaine.", m.Joueur.Nom));
                break;
            case ActionMembre.Retirer:
                await Agir(async () => { Mettre(await Api.RetirerMembreAsync(id, m.Joueur.Id)); },
                    T.F("{0} a quitté l'effectif.", m.Joueur.Nom));
                break;
            case ActionMembre.Bannir:
                await Agir(async () => { Mettre(await Api.BannirAsync(id, m.Joueur.Id)); },
                    T.F("{0} est banni de la confrérie.", m.Joueur.Nom));
                break;
            // Leaving or dissolving can remove the user from the team, so the session is refreshed
            // and the whole page reloaded instead.
            case ActionMembre.Quitter:
                if (await Agir(() => Api.QuitterEquipeAsync(id), T.F("Tu as quitté {0}.", eq.Equipe.Nom)))
                { await Session.RafraichirAsync(); await RechargerAsync(); }
                break;
            case ActionMembre.Dissoudre:
                if (await Agir(() => Api.DissoudreEquipeAsync(id), T.F("{0} est dissoute.", eq.Equipe.Nom)))
                { await Session.RafraichirAsync(); await RechargerAsync(); }
                break;
        }
    }

    private enum ActionMembre { Capitaine, Retirer, Bannir, Quitter, Dissoudre }

    /// <summary>
    /// Teams of the current player, as listed by MesEquipesAsync; also used to tell managed teams
    /// apart in ChangerActive.
    /// </summary>
    private IReadOnlyList<MonEquipe> _mes = [];
    private string _onglet = "effectif";
    private Dictionary<long, string> _dispos = [];
    private IReadOnlyList<DisponibilitesMembre> _membresDispo = [];

    // Le hub de scrims : annuaire des organisations.
    private string _scNom = "", _scTag = "", _scDescription = "", _scRecherche = "";
    private IReadOnlyList<OrganisationAnnuaire> _scOrganisations = [];

    // Les équipes restées sans capitaine.
    private IReadOnlyList<EquipeSansCapitaine> _sansCapitaine = [];

    // Formulaire pour joueur libre.
    private string _nouveauNom = "", _nouveauTag = "", _nouvelleDescription = "";

    /// <summary>
    /// The announcement kind starts as "annonce"; _invite and _manager hold the names typed for a
    /// convocation or a manager invitation.
    /// </summary>
    private string _code = "", _invite = "", _annonce = "", _annonceSorte = "annonce", _webhook = "", _manager = "";
    private Charte _charte = new();

    /// <summary>
    /// Editable copy of the charter, bound to the form and rebuilt by Mettre from each applied
    /// detail.
    /// </summary>
    private sealed class Charte
    {
        public int Tier;
        public bool Recrute, Scrims;
        public string Nom = "", Tag = "", Description = "", EloMin = "", EloMax = "", Attentes = "";
        public List<string> Horaire = [], Objectifs = [], Besoins = [];
    }

    private async Task Lever(Banni b) => await Agir(async () =>
    {
        Mettre(await Api.LeverBannissementAsync(_equipe!.Equipe.Id, b.Joueur.Id));
    }, T.F("{0} n'est plus banni.", b.Joueur.Nom));

    /// <summary>Pont vers le JavaScript de la page, pour copier l'image du QR dans le presse-papiers.</summary>
    [Inject] private IJSRuntime JsQr { get; set; } = null!;

    /// <summary>
    /// Error correction level M, 10 pixels per module, returned as PNG bytes.
    /// </summary>
    private static byte[] QrPng(string texte)
    {
        using var gen = new QRCodeGenerator();
        using QRCodeData data = gen.CreateQrCode(texte, QRCodeGenerator.ECCLevel.M);
        return new PngByteQRCode(data).GetGraphic(10);
    }

    /// <summary>
    /// Wraps the PNG as a base64 data URL usable as an image source or passed to JavaScript.
    /// </summary>
    private static string Qr(string texte) => "data:image/png;base64," + Convert.ToBase64String(QrPng(texte));

    /// <summary>Met le QR dans le presse-papiers, prêt à être collé dans Discord. Si la copie d'image est refusée, invite à l'enregistrer plutôt.</summary>
    private async Task CopierQr(string lien)
    {
        try
        {
            // Only a JSException is turned into the error message; other exceptions propagate.
            await JsQr.InvokeVoidAsync("briberixCopierImage", Qr(lien));
            Info = T.X("Code QR copié : colle-le dans Discord (Ctrl+V).");
        }
        catch (JSException)
        {
            Erreur = T.X("Le code QR n'a pas pu être copié : enregistre-le plutôt.");
        }
    }

    /// <summary>Écrit le QR dans le dossier Téléchargements du compte. Signale l'échec si le disque refuse.</summary>
    private void EnregistrerQr(string lien, string nomEquipe)
    {
        try
        {
            // Writes into the Downloads folder under the user profile, created if missing.
            string dossier = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), "Downloads");
            Directory.CreateDirectory(dossier);
            // Each character not allowed in file names becomes '-': "A/B" gives
            // "invitation-A-B.png". An existing file with that name is overwritten.
            string nom = string.Concat(nomEquipe.Select(c => Path.GetInvalidFileNameChars().Contains(c) ? '-' : c));
            string chemin = Path.Combine(dossier, $"invitation-{nom}.png");
            File.WriteAllBytes(chemin, QrPng(lien));
            Info = T.F("Code QR enregistré : {0}", chemin);
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
        {
            Erreur = T.X("Le code QR n'a pas pu être enregistré.");
        }
    }

    private async Task Copier(string texte)
    {
        await Clipboard.Default.SetTextAsync(texte);
        Info = T.X("Copié dans le presse-papiers.");
    }

    /// <summary>
    /// The regeneration response is not used; the detail is re-read so the new code shows.
    /// </summary>
    private async Task RegenererCode() => await Agir(async () =>
    {
        await Api.RegenererCodeEquipeAsync(_equipe!.Equipe.Id);
        Mettre(await Api.GestionEquipeAsync(_equipe!.Equipe.Id));
    }, T.X("Nouveau code créé : l'ancien ne fonctionne plus."));

    private async Task Inviter()
    {
        if (await Agir(async () =>
        {
            // The name is sent as typed; the field is cleared only on success.
            Mettre(await Api.InviterJoueurAsync(_equipe!.Equipe.Id, _invite));
        }, T.F("Convocation envoyée à {0}.", _invite.Trim()))) _invite = "";
    }

    private Task AnnulerInvitation(JoueurEnAttente i) => Agir(async () =>
    {
        Mettre(await Api.AnnulerInvitationAsync(_equipe!.Equipe.Id, i.Joueur.Id));
    }, T.X("Convocation annulée."));

    private Task RepondreDemande(JoueurEnAttente d, bool accepter) => Agir(async () =>
    {
        Mettre(await Api.RepondreDemandeAsync(_equipe!.Equipe.Id, d.Joueur.Id, accepter));
    }, accepter ? T.F("{0} rejoint l'effectif !", d.Joueur.Nom) : T.X("Demande déclinée."));

    /// <summary>
    /// The tag is checked only when it differs from the current one ignoring case: current "ABC"
    /// with "abc " typed counts as unchanged and is not sent. The name is likewise sent only when
    /// changed.
    /// </summary>
    private async Task EnregistrerCharte()
    {
        Charte c = _charte;
        long id = _equipe!.Equipe.Id;
        bool tagChange = !string.Equals(c.Tag.Trim(), _equipe.Equipe.Tag, StringComparison.OrdinalIgnoreCase);
        if (tagChange && !TagValide(c.Tag))
        {
            Erreur = T.X("Un nouveau tag fait 2 ou 3 lettres ou chiffres, comme dans League of Legends.");
            ChampFautif = "tag";
            return;
        }
        await Agir(async () =>
        {
            // Scrim settings are copied from the current detail with only Accepte replaced by the
            // checkbox value.
            EquipeDetail d = await Api.ModifierEquipeAsync(id, new ModificationEquipe(
                c.Nom == _equipe.Equipe.Nom ? null : c.Nom, tagChange ? c.Tag.Trim().ToUpperInvariant() : null,
                c.Description, c.Recrute, c.Horaire, c.Objectifs, c.EloMin, c.EloMax, c.Tier, c.Attentes,
                _equipe.Scrims with { Accepte = c.Scrims }));
            Mettre(d);
            // c still points to the edited charter even though Mettre replaced _charte, so the
            // needs sent are the user's edits. The detail is then re-read to show them.
            await Api.ChangerBesoinsAsync(id, c.Besoins);
            d = await Api.GestionEquipeAsync(id);
            Mettre(d);
        }, T.X("La charte est scellée."));
    }

    private async Task Annoncer()
    {
        if (await Agir(() => Api.AnnoncerEquipeAsync(_equipe!.Equipe.Id, _annonceSorte, _annonce),
            T.X("Le héraut a crié ton annonce.")))
        {
            _annonce = "";
            // Re-reads the detail after a successful announcement.
            Mettre(await Api.GestionEquipeAsync(_equipe!.Equipe.Id));
        }
    }

    /// <summary>
    /// Sends the trimmed webhook; the detail is not re-read.
    /// </summary>
    private Task EnregistrerWebhook() => Agir(() => Api.ChangerWebhookEquipeAsync(_equipe!.Equipe.Id, _webhook.Trim()),
        T.X("Webhook enregistré."));
}
