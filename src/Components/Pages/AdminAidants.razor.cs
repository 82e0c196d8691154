/*
 * Renders an admin page with three panels: helper requests and approved helpers, a member-role
 * editor, and a form that puts a player straight into a team. The panels appear only when
 * Moi.Admin equals "complet" and Charge is false. ChargerAsync fills _aidants behind the same
 * check, and Decider sends a decision and then reloads through RechargerAsync. Role saving and
 * team adding run inside Agir, and their outcome lands in _rolesLus, Info or Erreur, which the
 * Bandeau at the top displays. Form values live in _membreRoles, _roles, _equipe, _joueur and
 * _role, kept in sync through change binders and checkbox handlers.
 */
using garnevan.sydario.com.Components.Grimoire;
using garnevan.sydario.com.Services;
using garnevan.sydario.com.Services.Api;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace garnevan.sydario.com.Components.Pages;

/// <summary>
/// Les aidants : qui a demandé à en être et qui l'est, à approuver, refuser ou
/// retirer ; les rôles d'un membre, tous cochés d'un coup ; et on peut ajouter
/// un joueur dans une équipe sans invitation.
/// </summary>
[Route("/admin/aidants")]
public class AdminAidants : PageGrimoire
{
    /// <summary>
    /// Used only by the guide button in the header, which opens the manager guide path.
    /// </summary>
    [Inject] private NavigationSite Site { get; set; } = null!;

    /// <summary>
    /// Stays null until ChargerAsync succeeds, and is set back to null when the API answers with
    /// code "bientot". A null value shows the "no pending request" text and hides the approved
    /// list.
    /// </summary>
    private AidantsAdmin? _aidants;
    /// <summary>
    /// Member and roles as returned by the last successful save, shown under the role form until
    /// the next successful save replaces them.
    /// </summary>
    private RolesMembre? _rolesLus;
    /// <summary>
    /// Team and player text fields of the add form; both must be at least 2 characters once trimmed
    /// before Ajouter can be submitted.
    /// </summary>
    private string _equipe = "";
    private string _joueur = "";
    /// <summary>
    /// Defaults to "main" so it matches the first option of the role select.
    /// </summary>
    private string _role = "main";

    // Les rôles d'un membre : tous ceux qu'il a, cochés.
    private string _membreRoles = "";
    /// <summary>
    /// Starts with "joueur" checked, so a role is already selected and the save button enables as
    /// soon as a name is typed. It is not cleared after a save.
    /// </summary>
    private readonly HashSet<string> _roles = new() { "joueur" };

    // Dans l'ordre où les cases sont affichées.
    private static (string Cle, string Libelle)[] RolesCompte =>
    [
        ("joueur", T.X("Joueur")),
        ("coach", T.X("Coach")),
        ("streamer", T.X("Streamer")),
        ("manager", T.X("Manager")),
        ("fondateur", T.X("Fondateur")),
        ("commanditaire", T.X("Commanditaire")),
    ];

    /// <summary>
    /// Sequence numbers are constants tied to each call site, so the same element keeps the same
    /// number on every render and the diff can match it up. Users whose Admin value is not
    /// "complet" see only the notice, while Charge is true a loader is shown, and otherwise the
    /// three sections render in order.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder b)
    {
        b.OpenComponent<PageTitle>(0);
        b.AddAttribute(1, "ChildContent", (RenderFragment)(t => t.AddContent(2, T.X("Aidants et équipes"))));
        b.CloseComponent();
        b.AddMarkupContent(3, "\n\n\n");

        b.OpenElement(4, "div");
        b.AddAttribute(5, "class", "ecran");

        b.OpenComponent<EnTete>(6);
        b.AddComponentParameter(7, "Rubrique", "Administratio");
        b.AddComponentParameter(8, "Titre", T.X("Aidants et équipes"));
        b.AddComponentParameter(9, "SousTitre", T.X("Approuver les aidants, et ajouter un joueur à une équipe sans invitation."));
        b.AddAttribute(10, "ChildContent", (RenderFragment)(t =>
        {
            t.OpenElement(11, "a");
            t.AddAttribute(12, "class", "bouton-plume");
            t.AddAttribute(13, "href", "admin");
            t.AddContent(14, T.X("L'administration"));
            t.CloseElement();
            t.AddMarkupContent(15, "\n        ");
            t.OpenElement(16, "button");
            t.AddAttribute(17, "class", "bouton-plume");
            t.AddAttribute(18, "type", "button");
            t.AddAttribute(19, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Site.Ouvrir("/tableau/guide-manager")));
            t.AddMarkupContent(20, "🎯 ");
            t.AddContent(21, T.X("Guide de la manager"));
            t.CloseElement();
        }));
        b.CloseComponent();
        b.AddMarkupContent(22, "\n    ");

        b.OpenComponent<Bandeau>(23);
        // Erreur and Info are passed again on every render, so a message set by an action shows
        // after the next re-render.
        b.AddComponentParameter(24, "Erreur", Erreur);
        b.AddComponentParameter(25, "Info", Info);
        b.CloseComponent();

        // When Moi is null the comparison is also not equal, so an unknown user gets the
        // restricted notice too.
        if (Moi?.Admin != "complet")
        {
            b.OpenElement(26, "section");
            b.AddAttribute(27, "class", "cadre");
            b.OpenElement(28, "p");
            b.AddAttribute(29, "class", "vide-grand");
            b.AddContent(30, T.X("Réservé aux administrateurs complets."));
            b.CloseElement();
            b.CloseElement();
        }
        else if (Charge)
        {
            b.OpenComponent<Chargement>(31);
            b.CloseComponent();
        }
        else
        {
            RendreAidants(b);
            RendreRoles(b);
            RendreAjout(b);
        }

        b.CloseElement();
    }

    private void RendreAidants(RenderTreeBuilder b)
    {
        b.OpenElement(32, "section");
        b.AddAttribute(33, "class", "cadre");
        b.OpenElement(34, "h2");
        b.AddAttribute(35, "class", "titre");
        b.AddContent(36, T.X("Demandes d'aidants"));
        b.CloseElement();
        b.AddMarkupContent(37, "\n            ");
        b.OpenElement(38, "p");
        b.AddAttribute(39, "class", "sous-texte");
        b.AddContent(40, T.X("Un aidant voit l'application de la personne qui lui donne son code et lui montre où cliquer ; il ne clique jamais. Les écrans privés (messages, sécurité, paiements) ne lui sont pas montrés."));
        b.CloseElement();

        // A null _aidants, a null Demandes list and an empty list all fall into the "no pending
        // request" branch; the pattern binds demandes only when Count is above zero.
        if (_aidants?.Demandes is not { Count: > 0 } demandes)
        {
            b.OpenElement(41, "p");
            b.AddAttribute(42, "class", "vide");
            b.AddContent(43, T.X("Aucune demande en attente."));
            b.CloseElement();
        }
        else
        {
            b.OpenElement(44, "ul");
            b.AddAttribute(45, "class", "liste");
            // Each item reuses sequence numbers 46 to 62 and no key is set, so rows are matched by
            // position when the list changes.
            foreach (var d in demandes)
            {
                b.OpenElement(46, "li");
                b.OpenComponent<Portrait>(47);
                b.AddComponentParameter(48, "Joueur", d.Joueur);
                b.CloseComponent();
                b.AddMarkupContent(49, "\n                            ");
                b.OpenElement(50, "button");
                b.AddAttribute(51, "class", "bouton-plume");
                b.AddAttribute(52, "type", "button");
                // Bound to Occupe, so every approve, refuse and remove button is disabled while
                // any action is running.
                b.AddAttribute(53, "disabled", Occupe);
                // The foreach variable is new on each iteration, so each lambda captures its own
                // request and targets that player.
                b.AddAttribute(54, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Decider(d.Joueur, true)));
                b.AddContent(55, T.X("Approuver"));
                b.CloseElement();
                b.AddMarkupContent(56, "\n                            ");
                b.OpenElement(57, "button");
                b.AddAttribute(58, "class", "bouton-plume danger");
                b.AddAttribute(59, "type", "button");
                b.AddAttribute(60, "disabled", Occupe);
                b.AddAttribute(61, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Decider(d.Joueur, false)));
                b.AddContent(62, T.X("Refuser"));
                b.CloseElement();
                b.CloseElement();
            }
            b.CloseElement();
        }

        // Unlike the requests list, the approved block is left out entirely when it is null or
        // empty.
        if (_aidants?.Approuves is { Count: > 0 } approuves)
        {
            b.OpenElement(63, "h3");
            b.AddAttribute(64, "class", "sous-titre");
            b.AddContent(65, T.X("Aidants approuvés"));
            b.CloseElement();
            b.AddMarkupContent(66, "\n                ");
            b.OpenElement(67, "ul");
            b.AddAttribute(68, "class", "liste");
            foreach (var d in approuves)
            {
                // Only a value equal to true counts as active; anything else gets the "case
                // décochée" label and no green class.
                var actif = d.Actif == true;
                b.OpenElement(69, "li");
                b.OpenComponent<Portrait>(70);
                b.AddComponentParameter(71, "Joueur", d.Joueur);
                b.CloseComponent();
                b.AddContent(72, " ");
                b.OpenElement(73, "span");
                b.AddAttribute(74, "class", "etiquette " + (actif ? "vert" : ""));
                b.AddContent(75, actif ? T.X("actif") : T.X("case décochée"));
                b.CloseElement();
                b.AddMarkupContent(76, "\n                            ");
                b.OpenElement(77, "button");
                b.AddAttribute(78, "class", "lien-plume danger");
                b.AddAttribute(79, "type", "button");
                b.AddAttribute(80, "disabled", Occupe);
                // Removing an approved helper sends the same refusal as declining a request,
                // Decider with false.
                b.AddAttribute(81, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Decider(d.Joueur, false)));
                b.AddContent(82, T.X("Retirer"));
                b.CloseElement();
                b.CloseElement();
            }
            b.CloseElement();
        }

        b.CloseElement();
    }

    private void RendreRoles(RenderTreeBuilder b)
    {
        b.OpenElement(83, "section");
        b.AddAttribute(84, "class", "cadre");
        b.OpenElement(85, "h2");
        b.AddAttribute(86, "class", "titre");
        b.AddContent(87, T.X("Rôles d'un membre"));
        b.CloseElement();
        b.AddMarkupContent(88, "\n            ");
        b.OpenElement(89, "p");
        b.AddAttribute(90, "class", "sous-texte");
        b.AddContent(91, T.X("Coche TOUS ses rôles : ceux qui ne sont pas cochés lui sont retirés. Ses rôles Discord suivent tout seuls."));
        b.CloseElement();
        b.AddMarkupContent(92, "\n            ");

        b.OpenElement(93, "form");
        b.AddAttribute(94, "class", "formulaire");
        b.AddAttribute(95, "onsubmit", EventCallback.Factory.Create<EventArgs>(this, EnregistrerRoles));
        // Prevents the browser's own form post, so submitting only runs EnregistrerRoles.
        b.AddEventPreventDefaultAttribute(96, "onsubmit", true);
        b.OpenElement(97, "label");
        b.AddAttribute(98, "class", "champ");
        b.OpenElement(99, "span");
        b.AddContent(100, T.X("Le membre (nom, Riot ID ou matricule)"));
        b.CloseElement();
        b.OpenElement(101, "input");
        b.AddAttribute(102, "maxlength", "60");
        b.AddAttribute(103, "value", BindConverter.FormatValue(_membreRoles));
        // The binder writes _membreRoles on change, not on each keystroke, so the save button's
        // disabled state updates once the field loses focus.
        b.AddAttribute(104, "onchange", EventCallback.Factory.CreateBinder(this, v => _membreRoles = v, _membreRoles));
        b.SetUpdatesAttributeName("value");
        b.CloseElement();
        b.CloseElement();
        b.AddMarkupContent(105, "\n                ");

        b.OpenElement(106, "div");
        b.AddAttribute(107, "class", "ligne-actions");
        foreach (var (cle, libelle) in RolesCompte)
        {
            b.OpenElement(108, "label");
            b.AddAttribute(109, "class", "case");
            b.OpenElement(110, "input");
            b.AddAttribute(111, "type", "checkbox");
            b.AddAttribute(112, "checked", _roles.Contains(cle));
            // For a checkbox, ChangeEventArgs.Value holds a bool, which is cast and passed to
            // CocherRole together with the key captured for this box.
            b.AddAttribute(113, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, e => CocherRole(cle, (bool)e.Value!)));
            b.CloseElement();
            b.AddContent(114, " ");
            b.OpenElement(115, "span");
            b.AddContent(116, libelle);
            b.CloseElement();
            b.CloseElement();
        }
        b.CloseElement();
        b.AddMarkupContent(117, "\n                ");

        b.OpenElement(118, "button");
        b.AddAttribute(119, "class", "bouton");
        b.AddAttribute(120, "type", "submit");
        // Disabled while busy, when the trimmed name is under 2 characters, or when no box is
        // checked; for example "a " trims to "a", length 1, so the button stays disabled.
        b.AddAttribute(121, "disabled", Occupe || _membreRoles.Trim().Length < 2 || _roles.Count == 0);
        b.AddContent(122, T.X("Enregistrer ses rôles"));
        b.CloseElement();
        b.CloseElement();

        if (_rolesLus is { } lus)
        {
            b.OpenElement(123, "p");
            b.OpenComponent<Portrait>(124);
            b.AddComponentParameter(125, "Joueur", lus.Joueur);
            b.CloseComponent();
            b.AddContent(126, " : ");
            // FirstOrDefault on the tuple array yields a default tuple with a null Libelle when no
            // key matches, so ?? falls back to the raw key; a returned "arbitre" would be shown as
            // "arbitre".
            b.AddContent(127, string.Join(", ", lus.Roles.Select(r =>
                RolesCompte.FirstOrDefault(x => x.Cle == r).Libelle ?? r)));
            b.CloseElement();
        }

        b.CloseElement();
    }

    private void RendreAjout(RenderTreeBuilder b)
    {
        b.OpenElement(128, "section");
        b.AddAttribute(129, "class", "cadre");
        b.OpenElement(130, "h2");
        b.AddAttribute(131, "class", "titre");
        b.AddContent(132, T.X("Ajouter un joueur à une équipe"));
        b.CloseElement();
        b.AddMarkupContent(133, "\n            ");
        b.OpenElement(134, "p");
        b.AddAttribute(135, "class", "sous-texte");
        b.AddContent(136, T.X("Sans invitation : le joueur et le capitaine sont avisés, et c'est noté dans l'historique de l'équipe."));
        b.CloseElement();
        b.AddMarkupContent(137, "\n            ");

        b.OpenElement(138, "form");
        b.AddAttribute(139, "class", "formulaire");
        b.AddAttribute(140, "onsubmit", EventCallback.Factory.Create<EventArgs>(this, Ajouter));
        // Stops the browser submission, so the form only runs Ajouter.
        b.AddEventPreventDefaultAttribute(141, "onsubmit", true);
        b.OpenElement(142, "div");
        b.AddAttribute(143, "class", "grille-3");

        b.OpenElement(144, "label");
        b.AddAttribute(145, "class", "champ");
        b.OpenElement(146, "span");
        b.AddContent(147, T.X("L'équipe (nom ou tag)"));
        b.CloseElement();
        b.OpenElement(148, "input");
        b.AddAttribute(149, "maxlength", "40");
        b.AddAttribute(150, "value", BindConverter.FormatValue(_equipe));
        b.AddAttribute(151, "onchange", EventCallback.Factory.CreateBinder(this, v => _equipe = v, _equipe));
        b.SetUpdatesAttributeName("value");
        b.CloseElement();
        b.CloseElement();
        b.AddMarkupContent(152, "\n                    ");

        b.OpenElement(153, "label");
        b.AddAttribute(154, "class", "champ");
        b.OpenElement(155, "span");
        b.AddContent(156, T.X("Le joueur (nom, Riot ID ou matricule)"));
        b.CloseElement();
        b.OpenElement(157, "input");
        b.AddAttribute(158, "maxlength", "60");
        b.AddAttribute(159, "value", BindConverter.FormatValue(_joueur));
        b.AddAttribute(160, "onchange", EventCallback.Factory.CreateBinder(this, v => _joueur = v, _joueur));
        b.SetUpdatesAttributeName("value");
        b.CloseElement();
        b.CloseElement();
        b.AddMarkupContent(161, "\n                    ");

        b.OpenElement(162, "label");
        b.AddAttribute(163, "class", "champ");
        b.OpenElement(164, "span");
        b.AddContent(165, T.X("Rôle"));
        b.CloseElement();
        b.OpenElement(166, "select");
        // The select is bound like the text inputs; its value is "main" or "sub", passed unchanged
        // to the API.
        b.AddAttribute(167, "value", BindConverter.FormatValue(_role));
        b.AddAttribute(168, "onchange", EventCallback.Factory.CreateBinder(this, v => _role = v, _role));
        b.SetUpdatesAttributeName("value");
        b.OpenElement(169, "option");
        b.AddAttribute(170, "value", "main");
        b.AddContent(171, T.X("Principal"));
        b.CloseElement();
        b.OpenElement(172, "option");
        b.AddAttribute(173, "value", "sub");
        b.AddContent(174, T.X("Remplaçant"));
        b.CloseElement();
        b.CloseElement();
        b.CloseElement();

        b.CloseElement();
        b.AddMarkupContent(175, "\n                ");
        b.OpenElement(176, "button");
        b.AddAttribute(177, "class", "bouton");
        b.AddAttribute(178, "type", "submit");
        // Both text fields must reach 2 characters after trimming; the role always has a value, so
        // it is not checked here.
        b.AddAttribute(179, "disabled", Occupe || _equipe.Trim().Length < 2 || _joueur.Trim().Length < 2);
        b.AddContent(180, T.X("Ajouter"));
        b.CloseElement();
        b.CloseElement();

        b.CloseElement();
    }

    /// <summary>
    /// _roles is a HashSet, so checking an already present key adds nothing and unchecking an
    /// absent key does nothing.
    /// </summary>
    private void CocherRole(string cle, bool coche)
    {
        if (coche) _roles.Add(cle);
        else _roles.Remove(cle);
    }

    /// <summary>
    /// The keys are sent in RolesCompte order filtered by _roles, not in click order: checking
    /// "manager" and then "joueur" sends ["joueur", "manager"]. The list is the full set, matching
    /// the on-screen warning that unchecked roles are removed.
    /// </summary>
    private async Task EnregistrerRoles()
    {
        var membre = _membreRoles.Trim();
        // Assigned inside the lambda passed to Agir; it is read only after Agir returns true.
        RolesMembre? relu = null;
        if (await Agir(async () => relu = await Api.RolesMembreAdminAsync(
                membre, RolesCompte.Select(x => x.Cle).Where(_roles.Contains).ToList())))
        {
            // The saved result is taken from the server reply, not from the local checkboxes, so
            // the line under the form shows what was stored.
            _rolesLus = relu!;
            Info = T.F("Rôles de {0} enregistrés.", relu!.Joueur.Nom);
        }
    }

    /// <summary>
    /// Returns before any API call for users without "complet" rights, matching the notice shown by
    /// BuildRenderTree.
    /// </summary>
    protected override async Task ChargerAsync()
    {
        if (Moi?.Admin != "complet")
        {
            return;
        }

        // Only an ApiErreur with code "bientot" is caught here; any other exception leaves this
        // method.
        try { _aidants = await Api.AidantsAdminAsync(); }
        catch (ApiErreur e) when (e.Code == "bientot") { _aidants = null; }
    }

    /// <summary>
    /// The success text depends on accepte, and the list is reloaded only when Agir returns true,
    /// so a moved player leaves the requests list and shows up among the approved helpers.
    /// </summary>
    private async Task Decider(JoueurResume j, bool accepte)
    {
        if (await Agir(() => Api.DeciderAidantAsync(j.Id, accepte),
                accepte ? T.F("{0} est aidant.", j.Nom) : T.F("{0} n'est plus aidant.", j.Nom)))
        {
            await RechargerAsync();
        }
    }

    private async Task Ajouter()
    {
        // On cherche l'équipe dont le nom ou le tag correspond exactement ;
        // à défaut, on prend la seule trouvée s'il n'y en a qu'une.
        var q = _equipe.Trim();
        await Agir(async () =>
        {
            // The trimmed query text goes to the team search with null as the second argument;
            // only the returned Elements are used.
            var res = await Api.EquipesAsync(q, null);
            // An exact match on name or tag, ignoring case, wins first. Example: the query "abc"
            // returning "ABC Esport" with tag "ABC" and "Abcdef" picks the first through its tag.
            // Without an exact match, a single result is taken as is.
            var e = res.Elements.FirstOrDefault(x =>
                    string.Equals(x.Nom, q, StringComparison.OrdinalIgnoreCase)
                    || string.Equals(x.Tag, q, StringComparison.OrdinalIgnoreCase))
                ?? (res.Elements.Count == 1 ? res.Elements[0] : null);
            if (e is null)
            {
                // With no team chosen, zero results give the "none found" text and two or more
                // give the "several match" text. The lambda then returns without calling the add
                // API.
                Erreur = res.Elements.Count == 0
                    ? T.F("Aucune équipe trouvée pour « {0} ».", q)
                    : T.F("Plusieurs équipes correspondent à « {0} » : écris le nom exact ou le tag.", q);
                return;
            }

            // Uses the team Id from the search and the trimmed player text.
            await Api.AjouterMembreAdminAsync(e.Id, _joueur.Trim(), _role);
            Info = T.F("{0} est ajouté à {1}.", _joueur.Trim(), e.Nom);
            // Only the player field is cleared; the team and role stay filled so another player
            // can be added to the same team.
            _joueur = "";
        });
    }
}
