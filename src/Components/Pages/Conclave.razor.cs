/*
 * Shows one game's champion draft at /conclave/{Code}, with a header holding the turn and
 * countdown, a strip of draft steps, the blue and red team panels around a centre area, and two
 * confirmation dialogs. During the draft the centre holds search and role filters and the champion
 * grid. Afterwards it shows each side's skin choices and, once done, a closing panel. All server
 * state sits in _s, and every API call through Agir replaces it with the selection the server
 * returns. OnInitialized starts a one-second timer whose loop in Battre redraws the countdown and
 * reloads on every second tick, and DisposeAsync stops it. A click on the grid only holds a
 * champion: LOCK IN opens the dialog, and only its button calls Verrouiller.
 */
using garnevan.sydario.com.Components.Grimoire;
using garnevan.sydario.com.Components.Ornements;
using garnevan.sydario.com.Services;
using garnevan.sydario.com.Services.Api;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using static garnevan.sydario.com.Services.T;

namespace garnevan.sydario.com.Components.Pages;

// Le Conclave : la sélection des champions d'une partie, suivie en direct.
// Si le tour expire, le serveur verrouille ce qui est retenu, passe un
// bannissement ou tire au sort : la partie n'attend jamais quelqu'un qui ne
// répond pas.
//
// Classes et sous-titres des six rôles : le jeu, pas des réglages de l'appli.
[Route("/conclave/{Code}")]
public class Conclave : PageGrimoire, IAsyncDisposable
{
    /// <summary>
    /// Sent by the Skins panel in place of a champion id when one side demands the classic skin for
    /// every champion of the other.
    /// </summary>
    private const string TousLesChampions = "tous";

    /// <summary>
    /// Route value naming the game; when it changes on the same component, OnParametersSetAsync
    /// reloads.
    /// </summary>
    [Parameter] public string Code { get; set; } = "";

    /// <summary>
    /// Tag is matched against each champion's Tags in ChampionsVisibles, and Titre labels the role
    /// button; being an expression-bodied property, it builds a new array on each read.
    /// </summary>
    private static (string Tag, string Titre)[] Roles =>
    [
        ("Assassin", X("Assassins")),
        ("Fighter", X("Combattants")),
        ("Mage", X("Mages")),
        ("Marksman", X("Tireurs")),
        ("Support", X("Supports")),
        ("Tank", X("Tanks")),
    ];

    /// <summary>
    /// Latest selection returned by the server; while it is null and nothing is loading, the page
    /// renders the not-found branch.
    /// </summary>
    private Selection? _s;
    /// <summary>
    /// Text of the search box; when it is empty, ChampionsVisibles applies no text filter.
    /// </summary>
    private string _filtre = "";
    /// <summary>
    /// Active role tag; null means every role is shown.
    /// </summary>
    private string? _role;
    /// <summary>
    /// Opens the LOCK IN dialog and, while true, also stops Battre from reloading so the Hold shown
    /// in the dialog is not replaced mid-confirmation.
    /// </summary>
    private bool _confirmer;
    /// <summary>
    /// Opens the pass-ban dialog.
    /// </summary>
    private bool _passer;
    /// <summary>
    /// Drives Battre; DisposeAsync sets it to null so the loop condition fails on its next check.
    /// </summary>
    private PeriodicTimer? _minuterie;
    /// <summary>
    /// Counts ticks so that only every second one reloads.
    /// </summary>
    private int _tic;

    /// <summary>
    /// The only stream name this page hands to the base page.
    /// </summary>
    protected override IReadOnlyCollection<string> FluxEcoutes =>
    [
        "selection",
    ];

    /// <summary>
    /// Sequence numbers are fixed literals per call site so the renderer can match frames between
    /// renders; inside loops the same numbers repeat for each item, which are then matched by
    /// position since no keys are set.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        __builder.OpenComponent<PageTitle>(0);
        __builder.AddAttribute(1, "ChildContent", (RenderFragment)(titre =>
            titre.AddContent(2, X("La sélection des champions"))));
        __builder.CloseComponent();

        __builder.OpenElement(4, "div");
        __builder.AddAttribute(5, "class", "ecran conclave");
        // Three states: loading, a selection to show, or no selection (the final else) rendering
        // the not-found header and a link back.
        if (Charge)
        {
            __builder.OpenComponent<Chargement>(7);
            __builder.CloseComponent();
        }
        else if (_s is { } a)
        {
            __builder.OpenElement(8, "header");
            __builder.AddAttribute(9, "class", "conclave-tete");

            __builder.OpenElement(11, "p");
            __builder.AddAttribute(12, "class", "rubrique");
            __builder.AddMarkupContent(14, "Conclave · ");
            __builder.AddContent(15, F("partie {0}", a.Game));
            __builder.AddContent(16, string.IsNullOrEmpty(a.Label) ? "" : " · " + a.Label);
            __builder.CloseElement();

            __builder.OpenElement(18, "h1");
            // Colours the heading by the side whose turn it is; with no current turn, no side
            // class is added.
            __builder.AddAttribute(19, "class", "conclave-tour " + (a.Turn is { } tour ? Classe(tour.Side) : ""));
            __builder.AddContent(21, Annonce(a));
            __builder.CloseElement();

            // A Deadline above zero means the turn clock is running; a draft without one shows the
            // per-turn duration instead of a countdown.
            if (a.Status == "draft" && a.Deadline > 0)
            {
                __builder.OpenElement(22, "p");
                // Reste rounds the remaining time up and clamps at zero: 4.2 s left shows 5, a
                // deadline passed by 1.5 s gives -1 and shows 0; at 10 or below the presse class
                // is added.
                __builder.AddAttribute(23, "class", "conclave-chrono " + (Reste(a) <= 10 ? "presse" : ""));
                __builder.AddAttribute(24, "aria-live", "polite");
                __builder.AddContent(26, Reste(a));
                __builder.CloseElement();
            }
            else if (a.Status == "draft")
            {
                __builder.OpenElement(27, "p");
                __builder.AddAttribute(28, "class", "sous-texte");
                __builder.AddContent(30, F("{0} s par tour : le chronomètre part dès qu'un joueur d'une des deux équipes ouvre la sélection.", a.Seconds));
                __builder.CloseElement();
            }

            // Tabs for the other games of a series appear only when the series has at least two
            // games; the tab whose code equals this game's code gets the actif class.
            if (a.Series is { Count: > 1 } serie)
            {
                __builder.OpenElement(31, "div");
                __builder.AddAttribute(32, "class", "ligne-actions");
                foreach (var partie in serie)
                {
                    __builder.OpenElement(34, "a");
                    __builder.AddAttribute(35, "class", "onglet " + (partie.Code == a.Code ? "actif" : ""));
                    __builder.AddAttribute(36, "href", "conclave/" + partie.Code);
                    __builder.AddContent(38, "Partie ");
                    __builder.AddContent(39, partie.Game);
                    __builder.CloseElement();
                }
                __builder.CloseElement();
            }

            __builder.OpenElement(40, "div");
            __builder.AddAttribute(41, "class", "conclave-bandeau");
            __builder.AddAttribute(42, "aria-label", X("Les 20 étapes"));
            // One mark per entry of Order, in order; the tooltip numbers steps from 1, so index 0
            // reads "1.".
            for (var g = 0; g < a.Order.Count; g++)
            {
                var etape = a.Order[g];
                __builder.OpenElement(44, "i");
                // Done steps get fait and the current step maintenant, on top of the side colour.
                __builder.AddAttribute(45, "class", Classe(etape.Side) + " " + (etape.Done ? "fait" : "") + " " + (etape.Now ? "maintenant" : ""));
                __builder.AddAttribute(46, "title", $"{g + 1}. " + F("côté {0}", TexteCups.Cote(etape.Side)) + " — "
                    + (etape.Type == "ban" ? X("bannissement") : X("sélection")));
                __builder.AddContent(48, etape.Type == "ban" ? "✕" : "●");
                __builder.CloseElement();
            }
            __builder.CloseElement();
            __builder.CloseElement();

            __builder.OpenComponent<Bandeau>(49);
            __builder.AddComponentParameter(50, "Erreur", Erreur);
            __builder.AddComponentParameter(51, "Info", Info);
            __builder.CloseComponent();

            __builder.OpenElement(52, "div");
            __builder.AddAttribute(53, "class", "conclave-plateau");
            // Blue is added before the centre and red after it, which fixes their left and right
            // placement.
            __builder.AddContent(55, Camp(a, "blue"));

            __builder.OpenElement(57, "section");
            __builder.AddAttribute(58, "class", "conclave-centre");
            // Only the draft status shows the filters and grid; any other status falls to the
            // skins branch.
            if (a.Status == "draft")
            {
                __builder.OpenElement(60, "div");
                __builder.AddAttribute(61, "class", "conclave-filtres");
                __builder.OpenElement(63, "input");
                __builder.AddAttribute(64, "class", "saisie");
                __builder.AddAttribute(65, "placeholder", X("Chercher un champion"));
                __builder.AddAttribute(66, "aria-label", X("Chercher un champion"));
                __builder.AddAttribute(67, "value", BindConverter.FormatValue(_filtre));
                // The binder runs on oninput, so _filtre and the grid update on every keystroke
                // rather than on blur.
                __builder.AddAttribute(68, "oninput", EventCallback.Factory.CreateBinder(this, valeur => _filtre = valeur, _filtre));
                // Tells the renderer the browser itself changes value, so re-rendering does not
                // overwrite what the user is typing.
                __builder.SetUpdatesAttributeName("value");
                __builder.CloseElement();

                __builder.OpenElement(71, "div");
                __builder.AddAttribute(72, "class", "conclave-roles");
                foreach (var (tag, titre) in Roles)
                {
                    __builder.OpenElement(74, "button");
                    __builder.AddAttribute(75, "type", "button");
                    __builder.AddAttribute(76, "class", "onglet " + (_role == tag ? "actif" : ""));
                    // Clicking the active role again clears the filter; clicking another role
                    // replaces it.
                    __builder.AddAttribute(77, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { _role = _role == tag ? null : tag; }));
                    __builder.AddContent(79, titre);
                    __builder.CloseElement();
                }
                __builder.CloseElement();
                __builder.CloseElement();

                // The hold and lock panel is drawn only for the user the server lets act on this
                // turn.
                if (a.CanAct)
                {
                    __builder.OpenElement(80, "div");
                    __builder.AddAttribute(81, "class", "conclave-verrou");
                    if (a.Hold is { } tenu)
                    {
                        __builder.OpenComponent<Champion>(83);
                        __builder.AddComponentParameter(84, "Id", tenu.Id);
                        __builder.AddComponentParameter(85, "Taille", 54);
                        __builder.CloseComponent();

                        __builder.OpenElement(87, "span");
                        __builder.AddContent(89, X("Tu vas"));
                        __builder.AddContent(90, " ");
                        __builder.OpenElement(91, "strong");
                        // The verb follows the current turn type: ban turns say BANNIR, any other
                        // says JOUER.
                        __builder.AddContent(93, a.Turn?.Type == "ban" ? "BANNIR" : "JOUER");
                        __builder.CloseElement();
                        __builder.AddContent(94, " ");
                        __builder.AddContent(95, tenu.Name);
                        __builder.AddMarkupContent(96, "<br>");
                        __builder.OpenElement(97, "small");
                        __builder.AddAttribute(98, "class", "sous-texte");
                        __builder.AddContent(100, X("Sans confirmation, il est verrouillé d'office à la fin du temps."));
                        __builder.CloseElement();
                        __builder.CloseElement();

                        __builder.OpenElement(102, "button");
                        __builder.AddAttribute(103, "class", "cachet-lock");
                        __builder.AddAttribute(104, "type", "button");
                        __builder.AddAttribute(105, "disabled", Occupe);
                        // This button only opens the confirmation dialog; the lock request is sent
                        // by Verrouiller from the dialog.
                        __builder.AddAttribute(106, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { _confirmer = true; }));
                        __builder.AddContent(108, X("LOCK IN"));
                        __builder.CloseElement();
                    }
                    else
                    {
                        __builder.OpenElement(109, "span");
                        __builder.AddAttribute(110, "class", "sous-texte");
                        __builder.AddContent(112, X("Clique un champion pour le retenir, puis confirme avec LOCK IN. Tu peux changer d'idée tant que tu n'as pas confirmé."));
                        __builder.CloseElement();
                    }
                    __builder.CloseElement();
                }

                __builder.OpenElement(113, "div");
                __builder.AddAttribute(114, "class", "conclave-grille");
                foreach (var c in ChampionsVisibles())
                {
                    // Taken champions are greyed and disabled; the held one is marked retenu but
                    // stays clickable.
                    var pris = a.Taken.Contains(c.Id);
                    var retenu = a.Hold?.Id == c.Id;
                    __builder.OpenElement(116, "button");
                    __builder.AddAttribute(117, "type", "button");
                    __builder.AddAttribute(118, "class", "conclave-champion " + (pris ? "pris" : "") + " " + (retenu ? "retenu" : ""));
                    // Disabled when taken, when the user cannot act, or while another action is
                    // running.
                    __builder.AddAttribute(119, "disabled", pris || !a.CanAct || Occupe);
                    // The foreach variable is fresh per iteration, so each lambda holds its own
                    // champion id.
                    __builder.AddAttribute(120, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Retenir(c.Id)));
                    __builder.AddAttribute(121, "title", c.Nom);
                    __builder.OpenComponent<Champion>(123);
                    __builder.AddComponentParameter(124, "Id", c.Id);
                    __builder.AddComponentParameter(125, "Taille", 58);
                    __builder.CloseComponent();
                    __builder.OpenElement(127, "span");
                    __builder.AddContent(129, c.Nom);
                    __builder.CloseElement();
                    __builder.CloseElement();
                }
                __builder.CloseElement();

                // Passing is offered only on ban turns; a pick turn with CanAct shows neither the
                // pass button nor the spectator note.
                if (a.CanAct && a.Turn?.Type == "ban")
                {
                    __builder.OpenElement(130, "button");
                    __builder.AddAttribute(131, "class", "bouton-plume");
                    __builder.AddAttribute(132, "type", "button");
                    __builder.AddAttribute(133, "disabled", Occupe);
                    __builder.AddAttribute(134, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { _passer = true; }));
                    __builder.AddContent(136, X("Passer ce bannissement"));
                    __builder.CloseElement();
                }
                else if (!a.CanAct)
                {
                    __builder.OpenElement(137, "p");
                    __builder.AddAttribute(138, "class", "sous-texte");
                    // A user with at least one side in Mine is on a team but is not its acting
                    // captain; with none, they are a spectator.
                    __builder.AddContent(140, a.Mine.Count > 0
                        ? X("Seul le capitaine de l'équipe dont c'est le tour peut cliquer.")
                        : X("Tu regardes en spectateur."));
                    __builder.AddContent(141, " ");
                    __builder.AddContent(142, X("La sélection se met à jour toute seule."));
                    __builder.CloseElement();
                }
            }
            else
            {
                // Outside the draft both skin panels are shown, blue first.
                __builder.AddContent(143, Skins(a, "blue"));
                __builder.AddContent(144, Skins(a, "red"));
                // The done status adds the closing panel below the read-only skin panels.
                if (a.Status == "done")
                {
                    __builder.OpenElement(145, "div");
                    __builder.AddAttribute(146, "class", "conclave-fin");
                    __builder.OpenElement(148, "h2");
                    __builder.AddAttribute(149, "class", "titre");
                    __builder.AddContent(151, X("Sélection terminée. Bonne partie !"));
                    __builder.CloseElement();
                    __builder.OpenElement(153, "p");
                    __builder.AddContent(155, X("Le code de la partie arrive aux joueurs de l'alignement : il s'affiche dans « L'événement en direct »."));
                    __builder.CloseElement();
                    __builder.OpenElement(157, "div");
                    __builder.AddAttribute(158, "class", "ligne-actions");
                    __builder.OpenElement(160, "a");
                    __builder.AddAttribute(161, "class", "bouton");
                    __builder.AddAttribute(162, "href", "grand-tournoi");
                    __builder.OpenElement(164, "span");
                    __builder.AddAttribute(165, "class", "cire");
                    __builder.OpenComponent<Icone>(167);
                    __builder.AddComponentParameter(168, "Nom", "cor");
                    __builder.AddComponentParameter(169, "Taille", 24);
                    __builder.CloseComponent();
                    __builder.CloseElement();
                    __builder.AddContent(170, X("Retour à l'événement"));
                    __builder.CloseElement();
                    __builder.CloseElement();
                    __builder.CloseElement();
                }
            }
            __builder.CloseElement();

            // Red panel after the centre section, closing the board.
            __builder.AddContent(172, Camp(a, "red"));
            __builder.CloseElement();

            __builder.OpenElement(173, "p");
            __builder.AddAttribute(174, "class", "sous-texte regles");
            // The rules sentence embeds the per-turn duration from the server.
            __builder.AddContent(176, F("Règles : bleu et rouge bannissent trois champions à tour de rôle, puis bleu choisit 1, rouge 2, bleu 2, rouge 1 ; deux bannissements chacun en commençant par rouge, puis rouge 1, bleu 2, rouge 1. Chaque tour dure {0} secondes : à zéro, un champion retenu est verrouillé, un bannissement est passé et une sélection est tirée au hasard.", a.Seconds));
            __builder.CloseElement();
        }
        else
        {
            // Reached when loading is over and _s is still null.
            __builder.OpenComponent<EnTete>(177);
            __builder.AddComponentParameter(178, "Rubrique", "Conclave");
            __builder.AddComponentParameter(179, "Titre", X("Sélection introuvable"));
            __builder.CloseComponent();
            __builder.OpenComponent<Bandeau>(181);
            __builder.AddComponentParameter(182, "Erreur", Erreur);
            __builder.AddComponentParameter(183, "Info", Info);
            __builder.CloseComponent();
            __builder.OpenElement(185, "a");
            __builder.AddAttribute(186, "class", "bouton-plume");
            __builder.AddAttribute(187, "href", "grand-tournoi");
            __builder.AddContent(189, X("Retour à l'événement"));
            __builder.CloseElement();
        }
        __builder.CloseElement();

        // Both dialogs sit outside the main div and are always rendered; their Ouverte flag
        // decides whether they show.
        __builder.OpenComponent<Fenetre>(191);
        __builder.AddComponentParameter(192, "Ouverte", _confirmer);
        __builder.AddComponentParameter(193, "Rubrique", "Sigillum");
        __builder.AddComponentParameter(194, "Titre", X("LOCK IN ?"));
        // Closing the dialog by any means clears _confirmer, which also lets Battre resume
        // reloading.
        __builder.AddComponentParameter(195, "SurFermeture", EventCallback.Factory.Create(this, () => { _confirmer = false; }));
        __builder.AddAttribute(196, "ChildContent", (RenderFragment)(contenu =>
        {
            // Hold is read again at render time, since _s may have been replaced since the dialog
            // was opened.
            if (_s?.Hold is { } tenu)
            {
                contenu.OpenElement(197, "p");
                contenu.AddContent(199, X("Tu vas"));
                contenu.AddContent(200, " ");
                contenu.OpenElement(201, "strong");
                contenu.AddContent(203, _s.Turn?.Type == "ban" ? "BANNIR" : "JOUER");
                contenu.AddContent(204, " ");
                contenu.AddContent(205, tenu.Name);
                contenu.CloseElement();
                contenu.AddContent(206, X(". Impossible de revenir en arrière."));
                contenu.CloseElement();
            }
            contenu.OpenElement(207, "div");
            contenu.AddAttribute(208, "class", "ligne-actions");
            contenu.OpenElement(210, "button");
            contenu.AddAttribute(211, "class", "cachet-lock");
            contenu.AddAttribute(212, "type", "button");
            contenu.AddAttribute(213, "disabled", Occupe);
            // Verrouiller closes the dialog and sends the lock request for whatever Hold is at
            // click time.
            contenu.AddAttribute(214, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Verrouiller));
            contenu.AddContent(216, X("LOCK IN"));
            contenu.CloseElement();
            contenu.OpenElement(218, "button");
            contenu.AddAttribute(219, "class", "bouton-plume");
            contenu.AddAttribute(220, "type", "button");
            contenu.AddAttribute(221, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { _confirmer = false; }));
            contenu.AddContent(223, X("Attendre"));
            contenu.CloseElement();
            contenu.CloseElement();
        }));
        __builder.CloseComponent();

        // Same pattern as the lock dialog, driven by _passer and ending in Passer.
        __builder.OpenComponent<Fenetre>(225);
        __builder.AddComponentParameter(226, "Ouverte", _passer);
        __builder.AddComponentParameter(227, "Titre", X("Passer ce bannissement ?"));
        __builder.AddComponentParameter(228, "SurFermeture", EventCallback.Factory.Create(this, () => { _passer = false; }));
        __builder.AddAttribute(229, "ChildContent", (RenderFragment)(contenu =>
        {
            contenu.OpenElement(230, "p");
            contenu.AddContent(232, X("Ne bannir personne à cette étape ?"));
            contenu.CloseElement();
            contenu.OpenElement(234, "div");
            contenu.AddAttribute(235, "class", "ligne-actions");
            contenu.OpenElement(237, "button");
            contenu.AddAttribute(238, "class", "bouton");
            contenu.AddAttribute(239, "type", "button");
            contenu.AddAttribute(240, "disabled", Occupe);
            contenu.AddAttribute(241, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Passer));
            contenu.AddContent(243, X("Passer"));
            contenu.CloseElement();
            contenu.OpenElement(245, "button");
            contenu.AddAttribute(246, "class", "bouton-plume");
            contenu.AddAttribute(247, "type", "button");
            contenu.AddAttribute(248, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { _passer = false; }));
            contenu.AddContent(250, X("Bannir quelqu'un"));
            contenu.CloseElement();
            contenu.CloseElement();
        }));
        __builder.CloseComponent();
    }

    /// <summary>
    /// Disposes the timer and clears the field so Battre's loop stops, then runs the base page's
    /// Dispose.
    /// </summary>
    public ValueTask DisposeAsync()
    {
        _minuterie?.Dispose();
        _minuterie = null;

        Dispose();
        return ValueTask.CompletedTask;
    }

    /// <summary>
    /// Awaits Dd.ChargerAsync before fetching the selection; ChampionsVisibles later reads
    /// Dd.Champions for the grid.
    /// </summary>
    protected override async Task ChargerAsync()
    {
        await Dd.ChargerAsync();

        // Le Conclave se regarde en direct : un navigateur qui mémoriserait la
        // sélection n'afficherait jamais qu'elle se construit.
        using (ApiBriberixHttp.ForcerReseau())
        {
            // The result replaces _s whole; a null result leads to the not-found branch.
            _s = await Api.SelectionAsync(Code);
        }
    }

    /// <summary>
    /// Loads on first display, and again when a series tab routes to another code on the same
    /// component instance.
    /// </summary>
    protected override async Task OnParametersSetAsync()
    {
        if (_s is null || _s.Code != Code)
            await Lire(ChargerAsync);
    }

    /// <summary>
    /// Runs before the first OnParametersSetAsync, so early ticks can see a null _s; the Status
    /// pattern in Battre then fails and no reload is triggered.
    /// </summary>
    protected override void OnInitialized()
    {
        _minuterie = new PeriodicTimer(TimeSpan.FromSeconds(1));
        // Deliberately not awaited: the loop runs for the page's lifetime and ends when the timer
        // is disposed.
        _ = Battre();
    }

    // Un passage par seconde, recalculé depuis `deadline` : le compte ne dépend
    // d'aucun compteur du serveur. Un rechargement toutes les deux secondes suffit
    // pour que voir apparaître le choix de l'autre et agir ne se fasse pas attendre.
    private async Task Battre()
    {
        try
        {
            // WaitForNextTickAsync returns false once the timer is disposed, which ends the loop
            // as well as the null check does.
            while (_minuterie is not null && await _minuterie.WaitForNextTickAsync())
            {
                // Ticks complete off the renderer's context, so state changes and StateHasChanged
                // are marshalled through InvokeAsync.
                await InvokeAsync(async () =>
                {
                    // Reloads on even ticks only (2, 4, 6…), and never once done, while an action
                    // is busy, or while the lock dialog is open.
                    if (++_tic % 2 == 0
                        && _s is { Status: not "done" }
                        && !Occupe
                        && !_confirmer)
                        await Lire(ChargerAsync);
                    // Runs on every tick, even without a reload, so the countdown from Reste moves
                    // each second.
                    StateHasChanged();
                });
            }
        }
        catch (ObjectDisposedException)
        {
        }
    }

    /// <summary>
    /// Any value other than "red" maps to bleu, including an empty side.
    /// </summary>
    private static string Classe(string cote) =>
        cote == "red" ? "rouge" : "bleu";

    // Identifiant stable tiré du tag de l'équipe, pour son blason.
    private static long IdStable(string tag) =>
        tag.Aggregate(17L, (a, c) => (a * 31) + c);

    // Reste entier (on n'affiche pas une décimale que le chronomètre a déjà dépassée).
    private static int Reste(Selection s) =>
        Math.Max(0, (int)Math.Ceiling((DateTimeOffset.FromUnixTimeMilliseconds(s.Deadline) - DateTimeOffset.UtcNow).TotalSeconds));

    /// <summary>
    /// Checked in order: done and skins statuses first, then a missing turn, then whose move it is.
    /// </summary>
    private static string Annonce(Selection s)
    {
        if (s.Status == "done") return X("La sélection est terminée");
        if (s.Status == "skins") return X("Champions choisis : les skins");
        var t = s.Turn;
        if (t is null) return X("Sélection des champions");
        // Names the team on the side whose turn it is.
        var camp = s.Sides.De(t.Side).Team.Name;
        if (s.CanAct)
            return t.Type == "ban" ? X("À toi : tu bannis") : X("À toi : tu choisis");
        // Steps are numbered from 1: a turn with N = 0 in a 20-step order reads "étape 1 sur 20".
        return t.Type == "ban"
            ? F("{0} bannit… (étape {1} sur {2})", camp, t.N + 1, s.Order.Count)
            : F("{0} choisit… (étape {1} sur {2})", camp, t.N + 1, s.Order.Count);
    }

    /// <summary>
    /// Both filters must pass: with _role "Mage" and _filtre "an", a champion needs the Mage tag
    /// and "an" in its name (current culture, case-insensitive) or in its id (ordinal,
    /// case-insensitive).
    /// </summary>
    private IEnumerable<ChampionDd> ChampionsVisibles() =>
        Dd.Champions
            .Where(c => _role is null || c.Tags.Contains(_role))
            .Where(c => _filtre.Length == 0
                       || c.Nom.Contains(_filtre, StringComparison.CurrentCultureIgnoreCase)
                       || c.Id.Contains(_filtre, StringComparison.OrdinalIgnoreCase));

    /// <summary>
    /// Draws one side's panel: team header, five ban slots and five pick slots.
    /// </summary>
    private RenderFragment Camp(Selection s, string cote) => __builder =>
    {
        var c = s.Sides.De(cote);
        __builder.OpenElement(251, "aside");
        // The side is highlighted only during the draft and only when the current turn belongs to
        // it.
        __builder.AddAttribute(252, "class", "conclave-camp " + Classe(cote) + " " + (s.Turn?.Side == cote && s.Status == "draft" ? "a-son-tour" : ""));

        __builder.OpenElement(254, "div");
        __builder.AddAttribute(255, "class", "conclave-equipe");
        __builder.OpenComponent<Blason>(257);
        // IdStable starts at 17 and, for each character, multiplies by 31 and adds the character
        // code: "AB" gives 17×31+65 = 592, then 592×31+66 = 18418; unlike string.GetHashCode,
        // which .NET randomizes per process, this stays the same across loads.
        __builder.AddComponentParameter(258, "Id", IdStable(c.Team.Tag));
        __builder.AddComponentParameter(259, "Tag", c.Team.Tag);
        __builder.AddComponentParameter(260, "Logo", c.Team.LogoUrl);
        __builder.AddComponentParameter(261, "Taille", 42);
        __builder.CloseComponent();
        __builder.OpenElement(263, "div");
        __builder.OpenElement(265, "strong");
        __builder.AddContent(267, "[");
        __builder.AddContent(268, c.Team.Tag);
        __builder.AddContent(269, "] ");
        __builder.AddContent(270, c.Team.Name);
        __builder.CloseElement();
        __builder.OpenElement(272, "span");
        __builder.AddAttribute(273, "class", "sous-texte");
        __builder.AddMarkupContent(275, "Côté ");
        __builder.AddContent(276, TexteCups.Cote(cote));
        // Marks the user's own side and whether the server reports the side as ready.
        __builder.AddContent(277, s.Mine.Contains(cote) ? X(" · ton équipe") : "");
        __builder.AddContent(278, s.Ready.De(cote) ? X(" · prête") : "");
        __builder.CloseElement();
        __builder.CloseElement();
        __builder.CloseElement();

        __builder.OpenElement(280, "div");
        __builder.AddAttribute(281, "class", "conclave-bans");
        __builder.AddAttribute(282, "aria-label", "Bannissements");
        // Always five slots; entries of Bans past index 4 are not drawn.
        for (var i = 0; i < 5; i++)
        {
            if (i < c.Bans.Count)
            {
                // A null entry inside the list is a ban that was passed, shown as a dash rather
                // than an empty slot.
                if (c.Bans[i] is { } ban)
                {
                    __builder.OpenElement(284, "span");
                    __builder.AddAttribute(285, "class", "ban");
                    __builder.AddAttribute(286, "title", ban.Name);
                    __builder.OpenComponent<Champion>(288);
                    __builder.AddComponentParameter(289, "Id", ban.Id);
                    __builder.AddComponentParameter(290, "Taille", 34);
                    __builder.CloseComponent();
                    __builder.CloseElement();
                }
                else
                {
                    __builder.OpenElement(291, "span");
                    __builder.AddAttribute(292, "class", "ban passe");
                    __builder.AddAttribute(293, "title", X("Bannissement passé"));
                    __builder.AddMarkupContent(295, "—");
                    __builder.CloseElement();
                }
            }
            else
            {
                // Slots past the list length are bans not yet reached.
                __builder.AddMarkupContent(296, "<span class=\"ban\"></span>");
            }
        }
        __builder.CloseElement();

        __builder.OpenElement(298, "ol");
        __builder.AddAttribute(299, "class", "conclave-picks");
        // Always five slots; entries of Picks past index 4 are not drawn.
        for (var i = 0; i < 5; i++)
        {
            var p = i < c.Picks.Count ? c.Picks[i] : null;
            // The slot right after the last pick is marked in progress on this side's pick turn:
            // with 2 picks made, slot index 2 gets en-cours.
            var enCours = p is null && i == c.Picks.Count && s.Turn is { Type: "pick" } t && t.Side == cote;
            __builder.OpenElement(301, "li");
            __builder.AddAttribute(302, "class", enCours ? "en-cours" : "");
            if (p is not null)
            {
                __builder.OpenComponent<Champion>(304);
                __builder.AddComponentParameter(305, "Id", p.Id);
                __builder.AddComponentParameter(306, "Taille", 46);
                __builder.CloseComponent();
                __builder.OpenElement(307, "span");
                __builder.AddContent(309, p.Name);
                __builder.AddContent(310, p.Player is not null ? " · " + p.Player.Name : "");
                __builder.CloseElement();
            }
            else if (enCours && s.Hold is { } tenu && s.Mine.Contains(cote))
            {
                __builder.OpenComponent<Champion>(311);
                __builder.AddComponentParameter(312, "Id", tenu.Id);
                __builder.AddComponentParameter(313, "Taille", 46);
                __builder.AddComponentParameter(314, "Classe", "fantome");
                __builder.CloseComponent();
                __builder.OpenElement(315, "span");
                __builder.AddAttribute(316, "class", "sous-texte");
                __builder.AddContent(318, tenu.Name);
                __builder.AddMarkupContent(319, "…");
                __builder.CloseElement();
            }
            else
            {
                __builder.AddMarkupContent(320, "<span class=\"pick-vide\"></span>");
                __builder.OpenElement(321, "span");
                __builder.AddAttribute(322, "class", "sous-texte");
                // Only the in-progress slot shows the choosing text; other empty slots get an
                // empty span.
                __builder.AddContent(324, enCours ? "choisit…" : "");
                __builder.CloseElement();
            }
            __builder.CloseElement();
        }
        __builder.CloseElement();
        __builder.CloseElement();
    };

    /// <summary>
    /// Skin-phase panel for one side; once the status is done, every control is hidden and it
    /// becomes read-only.
    /// </summary>
    private RenderFragment Skins(Selection s, string cote) => __builder =>
    {
        var c = s.Sides.De(cote);
        var autre = cote == "red" ? "blue" : "red";
        // mien means the user is on this side and may set players, skins and readiness; eux means
        // the user is on the opposing side and may only demand classic skins.
        var mien = s.Mine.Contains(cote) && s.Status != "done";
        var eux = s.Mine.Contains(autre) && s.Status != "done";

        __builder.OpenElement(325, "div");
        __builder.AddAttribute(326, "class", "conclave-skins " + Classe(cote));
        __builder.OpenElement(328, "h2");
        __builder.AddAttribute(329, "class", "titre");
        __builder.AddContent(331, c.Team.Name);
        __builder.AddContent(332, " ");
        __builder.OpenElement(333, "small");
        __builder.AddContent(335, s.Ready.De(cote) ? X("prête") : X("choisit ses skins"));
        __builder.CloseElement();
        __builder.CloseElement();
        // AllClassic is keyed by the side making the demand, so this panel reads the opposing
        // side's entry.
        if (s.AllClassic.De(autre))
        {
            __builder.AddMarkupContent(336, "<p class=\"sous-texte\">L'équipe adverse demande le skin classique pour tous les champions.</p>");
        }

        __builder.OpenElement(337, "div");
        __builder.AddAttribute(338, "class", "skins-rangee");
        foreach (var p in c.Picks)
        {
            __builder.OpenElement(340, "div");
            __builder.AddAttribute(341, "class", "carte-skin");
            if (p.Skin?.Image is { } image)
            {
                __builder.OpenElement(343, "img");
                __builder.AddAttribute(344, "src", image);
                __builder.AddAttribute(345, "alt");
                __builder.AddAttribute(346, "loading", "lazy");
                __builder.CloseElement();
            }
            __builder.OpenElement(348, "strong");
            __builder.AddContent(350, p.Name);
            __builder.CloseElement();
            if (p.Player is not null)
            {
                __builder.OpenElement(351, "span");
                __builder.AddAttribute(352, "class", "joueur-skin");
                __builder.AddContent(354, p.Player.Name);
                __builder.CloseElement();
            }
            __builder.OpenElement(355, "small");
            __builder.AddContent(357, p.Skin?.Name ?? X("Classique"));
            __builder.AddContent(358, p.ForcedClassic ? X(" · classique exigé") : "");
            __builder.CloseElement();

            // The player select appears only for the user's own side, and only when the roster has
            // at least one player.
            if (mien && c.Roster is { Count: > 0 } joueurs)
            {
                __builder.OpenElement(359, "select");
                __builder.AddAttribute(360, "aria-label", "Qui le joue ?");
                // The value is the assigned player's id as text; no player selects the empty
                // placeholder option.
                __builder.AddAttribute(361, "value", p.Player?.Id.ToString() ?? "");
                // Picking the empty placeholder sends an empty value, which Attribuer fails to
                // parse as a long and ignores.
                __builder.AddAttribute(362, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, e => Attribuer(cote, p.Id, e)));
                __builder.OpenElement(364, "option");
                __builder.AddAttribute(365, "value");
                __builder.AddContent(367, "Qui le joue ?");
                __builder.CloseElement();
                foreach (var j in joueurs)
                {
                    __builder.OpenElement(368, "option");
                    __builder.AddAttribute(369, "value", j.Id);
                    __builder.AddContent(371, j.Name);
                    __builder.CloseElement();
                }
                __builder.CloseElement();
            }
            // The skin list is offered only when the champion is not forced to classic and has at
            // least two skins to choose between.
            if (mien && !p.ForcedClassic && p.Skins is { Count: > 1 } liste)
            {
                __builder.OpenElement(372, "details");
                __builder.AddMarkupContent(374, "<summary>Changer de skin</summary>");
                __builder.OpenElement(375, "div");
                __builder.AddAttribute(376, "class", "liste-skins");
                foreach (var k in liste)
                {
                    __builder.OpenElement(378, "button");
                    __builder.AddAttribute(379, "type", "button");
                    // Banned is nullable, so only an explicit true marks and disables a skin; null
                    // counts as allowed.
                    __builder.AddAttribute(380, "class", (k.Num == p.Skin?.Num ? "choisi" : "") + " " + (k.Banned == true ? "interdit" : ""));
                    __builder.AddAttribute(381, "disabled", k.Banned == true || Occupe);
                    __builder.AddAttribute(382, "title", k.Banned == true ? "Interdit en compétition" : k.Name);
                    __builder.AddAttribute(383, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Skin(cote, p.Id, k.Num)));
                    if (k.Image is { } imageSkin)
                    {
                        __builder.OpenElement(385, "img");
                        __builder.AddAttribute(386, "src", imageSkin);
                        __builder.AddAttribute(387, "alt");
                        __builder.AddAttribute(388, "loading", "lazy");
                        __builder.CloseElement();
                    }
                    __builder.OpenElement(390, "span");
                    __builder.AddContent(392, k.Name);
                    __builder.AddContent(393, k.Banned == true ? X(" — interdit") : "");
                    __builder.CloseElement();
                    __builder.CloseElement();
                }
                __builder.CloseElement();
                __builder.CloseElement();
            }
            // The opposing team sees, per champion, a toggle for demanding the classic skin.
            if (eux)
            {
                // A champion forced to classic only because the opposing side demanded it for all
                // does not count as an individual demand: then exige is false and the button sends
                // true.
                var exige = p.ForcedClassic && !s.AllClassic.De(autre);
                __builder.OpenElement(394, "button");
                __builder.AddAttribute(395, "class", "lien-plume");
                __builder.AddAttribute(396, "type", "button");
                __builder.AddAttribute(397, "disabled", Occupe);
                // The side passed to the server is the user's own (the other side from this
                // panel's), not the side that owns the champion.
                __builder.AddAttribute(398, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Classique(autre, p.Id, !exige)));
                __builder.AddContent(400, exige ? X("Ne plus exiger le classique") : X("Exiger le classique"));
                __builder.CloseElement();
            }
            __builder.CloseElement();
        }
        __builder.CloseElement();

        __builder.OpenElement(402, "div");
        __builder.AddAttribute(403, "class", "ligne-actions");
        // The ready button is shown once per side and disappears after the server reports the side
        // as ready.
        if (mien && !s.Ready.De(cote))
        {
            __builder.OpenElement(405, "button");
            __builder.AddAttribute(406, "class", "bouton");
            __builder.AddAttribute(407, "type", "button");
            __builder.AddAttribute(408, "disabled", Occupe);
            __builder.AddAttribute(409, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Pret(cote)));
            __builder.OpenElement(411, "span");
            __builder.AddAttribute(412, "class", "cire cire-vert");
            __builder.OpenComponent<Icone>(414);
            __builder.AddComponentParameter(415, "Nom", "cle");
            __builder.AddComponentParameter(416, "Taille", 24);
            __builder.CloseComponent();
            __builder.CloseElement();
            __builder.AddContent(417, "Nos skins sont choisis");
            __builder.CloseElement();
        }
        if (eux)
        {
            __builder.OpenElement(418, "button");
            __builder.AddAttribute(419, "class", "bouton-plume");
            __builder.AddAttribute(420, "type", "button");
            __builder.AddAttribute(421, "disabled", Occupe);
            // Toggles the demand for all of this side's champions, sending TousLesChampions in
            // place of a champion id and the opposite of the current state.
            __builder.AddAttribute(422, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Classique(autre, TousLesChampions, !s.AllClassic.De(autre))));
            __builder.AddContent(424, s.AllClassic.De(autre)
                ? X("Ne plus exiger le classique pour tous")
                : F("Exiger le classique pour tous les champions de {0}", c.Team.Name));
            __builder.CloseElement();
        }
        __builder.CloseElement();
        __builder.CloseElement();
    };

    /// <summary>
    /// Holds a champion without locking it; the returned selection carries the new Hold, which
    /// feeds the lock panel and the ghost pick slot.
    /// </summary>
    private async Task Retenir(string champion)
    {
        await Agir(async () => { _s = await Api.RetenirChampionAsync(Code, champion); });
    }

    private async Task Verrouiller()
    {
        // Closes the dialog before the request, so reloads resume even if the action fails.
        _confirmer = false;
        // With nothing held at click time, no request is sent.
        if (_s?.Hold is { } tenu)
            await Agir(async () => { _s = await Api.VerrouillerAsync(Code, tenu.Id); });
    }

    private async Task Passer()
    {
        _passer = false;
        // A null champion id in the lock request is how a ban is skipped; the second argument
        // passes the text confirming the pass.
        await Agir(async () => { _s = await Api.VerrouillerAsync(Code, null); }, X("Bannissement passé."));
    }

    /// <summary>
    /// Assigns a roster player to one of the side's champions from the select's change event.
    /// </summary>
    private Task Attribuer(string cote, string champion, ChangeEventArgs e)
    {
        // Non-numeric or empty values, such as the placeholder option, return without calling the
        // server.
        if (!long.TryParse(e.Value?.ToString(), out var id))
            return Task.CompletedTask;
        return Agir(async () => { _s = await Api.AttribuerChampionAsync(Code, cote, champion, id); });
    }

    /// <summary>
    /// The skin number comes from the clicked entry's Num.
    /// </summary>
    private Task Skin(string cote, string champion, int skin) =>
        Agir(async () => { _s = await Api.ChoisirSkinAsync(Code, cote, champion, skin); });

    /// <summary>
    /// monCote is the requesting side; champion may be TousLesChampions.
    /// </summary>
    private Task Classique(string monCote, string champion, bool exige) =>
        Agir(async () => { _s = await Api.ExigerClassiqueAsync(Code, monCote, champion, exige); });

    /// <summary>
    /// Passes a confirmation text along with the ready request; the returned selection updates the
    /// ready flags shown in both panels.
    /// </summary>
    private Task Pret(string cote) =>
        Agir(async () => { _s = await Api.PretAsync(Code, cote); }, X("C'est noté : vos skins sont choisis."));
}
