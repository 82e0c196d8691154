/*
 * Plays back a scripted Cup tournament as a slideshow of frames (Images) fetched from the API and
 * renders the current frame with Blazor render-tree calls. ChargerAsync loads a demo, optionally
 * keyed by a "graine" query value, then starts playback at frame 0. Lire starts a background loop
 * (Defiler) that advances _i on a timer until the last frame. The buttons either pause that loop
 * and step by hand, or restart it. _i, _lecture and _minuterie are shared between the render code,
 * the button handlers and the loop, and every change of frame goes through them.
 */
using garnevan.sydario.com.Components.Grimoire;
using garnevan.sydario.com.Services;
using garnevan.sydario.com.Services.Api;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using System.Globalization;
using System.Web;

namespace garnevan.sydario.com.Components.Pages;

[Route("/demo-tournoi")]
public class DemoTournoiPage : PageGrimoire
{
    DemoTournoi? _demo;
    int _i;
    bool _lecture;
    string _vitesse = "1";
    CancellationTokenSource? _minuterie;

    /// <summary>
    /// Sequence numbers are fixed literals that Blazor's diff uses to match frames between renders,
    /// so each one must stay unique in this method, including inside loops and the ChildContent
    /// lambdas.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder b)
    {
        b.OpenComponent<PageTitle>(0);
        b.AddAttribute(1, "ChildContent", (RenderFragment)(contenu => contenu.AddContent(2, T.X("Démonstration d'un tournoi"))));
        b.CloseComponent();
        b.AddMarkupContent(3, "\n\n\n");
        b.OpenElement(4, "div");
        b.AddAttribute(5, "class", "ecran demo-tournoi");
        var teinte = _demo?.Cup?.Color;
        // Exposes the cup colour as the CSS custom property --teinte. With no colour the style is
        // empty, so the stylesheet's own default applies.
        b.AddAttribute(6, "style", string.IsNullOrEmpty(teinte) ? "" : "--teinte: " + teinte);

        b.OpenComponent<EnTete>(7);
        b.AddComponentParameter(8, "Rubrique", "Exemplum");
        b.AddComponentParameter(9, "Titre", T.X("Démonstration d'un tournoi"));
        b.AddComponentParameter(10, "SousTitre", T.X("Regarde une Cup se dérouler toute seule, du début à la fin, avec des équipes inventées. Rien de tout ça n'est réel : aucune équipe, aucun joueur et aucun résultat n'est enregistré."));
        b.AddAttribute(11, "ChildContent", (RenderFragment)(contenu =>
        {
            contenu.OpenElement(12, "a");
            contenu.AddAttribute(13, "class", "bouton-plume");
            contenu.AddAttribute(14, "href", "cups");
            contenu.AddMarkupContent(15, "← ");
            contenu.AddContent(16, T.X("Les Cups"));
            contenu.CloseElement();
        }));
        b.CloseComponent();
        b.AddMarkupContent(17, "\n    ");

        b.OpenComponent<Bandeau>(18);
        b.AddComponentParameter(19, "Erreur", Erreur);
        b.AddComponentParameter(20, "Info", Info);
        b.CloseComponent();

        // While the base class reports Charge, only the loading indicator renders and none of the
        // demo markup below is built.
        if (Charge)
        {
            b.OpenComponent<Chargement>(21);
            b.CloseComponent();
        }
        else if (_demo is { Images.Count: > 0 } demo && demo.Images[_i] is { } img)
        {
            // This branch needs a demo with at least one image, and a non-null image at index _i.
            // img is that current frame, and every part below reads from it rather than from _demo
            // directly.
            b.OpenElement(22, "ol");
            b.AddAttribute(23, "class", "demo-etapes");
            // A null Etapes list renders an empty step list instead of throwing.
            foreach (var etape in demo.Etapes ?? [])
            {
                b.OpenElement(24, "li");
                // The current step is "actif", and is checked first, so on the "fin" frame it is
                // not also marked "faite". Earlier steps get "faite" from EtapeFaite, and later
                // ones get no class.
                b.AddAttribute(25, "class", Etape(img.Etape) == etape.Cle ? "actif" : EtapeFaite(etape.Cle) ? "faite" : "");
                b.AddContent(26, etape.Nom);
                b.CloseElement();
            }
            b.CloseElement();

            b.OpenElement(27, "section");
            b.AddAttribute(28, "class", "cadre demo-legende");
            b.OpenElement(29, "p");
            b.AddContent(30, img.Texte);
            b.CloseElement();
            b.AddMarkupContent(31, "\n            ");
            b.OpenElement(32, "div");
            b.AddAttribute(33, "class", "demo-progression");
            b.AddAttribute(34, "role", "progressbar");
            b.AddAttribute(35, "aria-valuemin", "1");
            b.AddAttribute(36, "aria-valuemax", demo.Images.Count);
            b.AddAttribute(37, "aria-valuenow", _i + 1);
            b.OpenElement(38, "span");
            // Fills the bar in proportion to the 1-based position. With 3 images and _i = 0 it
            // gives 33.333…, written "33.3" by the "0.#" format. InvariantCulture keeps the
            // decimal point valid for CSS in any UI culture.
            var largeur = (_i + 1) * 100d / demo.Images.Count;
            b.AddAttribute(39, "style", "width: " + largeur.ToString("0.#", CultureInfo.InvariantCulture) + "%");
            b.CloseElement();
            b.CloseElement();
            b.AddMarkupContent(40, "\n            ");

            b.OpenElement(41, "div");
            b.AddAttribute(42, "class", "ligne-actions");
            b.OpenElement(43, "button");
            b.AddAttribute(44, "class", "bouton-plume");
            b.AddAttribute(45, "type", "button");
            // Already on the first frame, so there is nothing to go back to.
            b.AddAttribute(46, "disabled", _i == 0);
            b.AddAttribute(47, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Precedent));
            b.AddMarkupContent(48, "⏮ ");
            b.AddContent(49, T.X("Précédent"));
            b.CloseElement();
            // One button changes with state: Pause while the loop is running, Lecture when stopped
            // before the last frame, and Rejouer once playback has reached the end.
            if (_lecture)
            {
                b.OpenElement(50, "button");
                b.AddAttribute(51, "class", "bouton");
                b.AddAttribute(52, "type", "button");
                b.AddAttribute(53, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Pause));
                b.AddMarkupContent(54, "⏸ ");
                b.AddContent(55, T.X("Pause"));
                b.CloseElement();
            }
            else if (_i < demo.Images.Count - 1)
            {
                b.OpenElement(56, "button");
                b.AddAttribute(57, "class", "bouton");
                b.AddAttribute(58, "type", "button");
                b.AddAttribute(59, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Lire));
                b.AddMarkupContent(60, "▶ ");
                b.AddContent(61, T.X("Lecture"));
                b.CloseElement();
            }
            else
            {
                b.OpenElement(62, "button");
                b.AddAttribute(63, "class", "bouton");
                b.AddAttribute(64, "type", "button");
                b.AddAttribute(65, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Rejouer));
                b.AddMarkupContent(66, "↻ ");
                b.AddContent(67, T.X("Rejouer"));
                b.CloseElement();
            }
            b.OpenElement(68, "button");
            b.AddAttribute(69, "class", "bouton-plume");
            b.AddAttribute(70, "type", "button");
            // Disabled on the last frame, which matches the clamp in Suivant.
            b.AddAttribute(71, "disabled", _i >= demo.Images.Count - 1);
            b.AddAttribute(72, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Suivant));
            b.AddContent(73, T.X("Suivant"));
            b.AddMarkupContent(74, " ⏭");
            b.CloseElement();
            b.AddMarkupContent(75, "\n                ");
            b.OpenElement(76, "label");
            b.AddAttribute(77, "class", "champ-compact");
            b.AddContent(78, T.X("Vitesse"));
            b.AddMarkupContent(79, "\n                    ");
            b.OpenElement(80, "select");
            b.AddAttribute(81, "value", BindConverter.FormatValue(_vitesse));
            // The binder writes the chosen option straight into _vitesse. Defiler re-reads it
            // before each delay, so a new speed takes effect from the next frame without
            // restarting playback.
            b.AddAttribute(82, "onchange", EventCallback.Factory.CreateBinder(this, valeur => _vitesse = valeur, _vitesse));
            // Tells the renderer that the onchange binding keeps "value" up to date, so the
            // select's value attribute is not reset from stale render data.
            b.SetUpdatesAttributeName("value");
            b.OpenElement(83, "option");
            b.AddAttribute(84, "value", "0.5");
            b.AddMarkupContent(85, "×0,5");
            b.CloseElement();
            b.AddMarkupContent(86, "\n                        ");
            b.OpenElement(87, "option");
            b.AddAttribute(88, "value", "1");
            b.AddMarkupContent(89, "×1");
            b.CloseElement();
            b.AddMarkupContent(90, "\n                        ");
            b.OpenElement(91, "option");
            b.AddAttribute(92, "value", "2");
            b.AddMarkupContent(93, "×2");
            b.CloseElement();
            b.AddMarkupContent(94, "\n                        ");
            b.OpenElement(95, "option");
            b.AddAttribute(96, "value", "4");
            b.AddMarkupContent(97, "×4");
            b.CloseElement();
            b.CloseElement();
            b.CloseElement();
            b.AddMarkupContent(98, "\n                ");
            b.OpenElement(99, "button");
            b.AddAttribute(100, "class", "lien-plume");
            b.AddAttribute(101, "type", "button");
            // Occupe comes from the base class and blocks a second reload while an Agir action is
            // still running.
            b.AddAttribute(102, "disabled", Occupe);
            b.AddAttribute(103, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, AutresEquipes));
            b.AddContent(104, T.X("Autres équipes"));
            b.CloseElement();
            b.AddMarkupContent(105, "\n                ");
            b.OpenElement(106, "span");
            b.AddAttribute(107, "class", "sous-texte");
            // Shows the position 1-based, for example "3 / 12" when _i is 2.
            b.AddContent(108, _i + 1);
            b.AddContent(109, " / ");
            b.AddContent(110, demo.Images.Count);
            b.CloseElement();
            b.CloseElement();
            b.CloseElement();

            b.OpenElement(111, "div");
            b.AddAttribute(112, "class", "grille-2");

            b.OpenElement(113, "section");
            b.AddAttribute(114, "class", "cadre");
            b.OpenElement(115, "h2");
            b.AddAttribute(116, "class", "titre");
            b.AddContent(117, T.X("Équipes"));
            b.AddContent(118, " ");
            b.OpenElement(119, "span");
            b.AddAttribute(120, "class", "sous-texte");
            b.AddMarkupContent(121, "· ");
            // If Cup is null, this and the range render as empty content, leaving only the
            // separator.
            b.AddContent(122, demo.Cup?.Name);
            b.AddContent(123, " ");
            b.AddContent(124, demo.Cup?.Range);
            b.CloseElement();
            b.CloseElement();
            b.AddMarkupContent(125, "\n                ");
            b.OpenElement(126, "ul");
            b.AddAttribute(127, "class", "liste demo-equipes");
            foreach (var equipe in img.Equipes)
            {
                b.OpenElement(128, "li");
                // A team is highlighted when it is the frame's focus or plays in the frame's
                // highlighted match. The state suffix comes from Classe, so an unknown state still
                // yields "demo-attente".
                b.AddAttribute(129, "class", (img.Focus == equipe.Id || EnMatch(img, equipe.Id) ? "demo-vedette" : "") + " demo-" + Classe(equipe.Etat));
                b.OpenElement(130, "span");
                b.AddAttribute(131, "class", "liste-corps");
                b.OpenElement(132, "strong");
                b.AddContent(133, equipe.Nom);
                b.CloseElement();
                b.AddContent(134, " ");
                b.OpenElement(135, "span");
                b.AddAttribute(136, "class", "sous-texte");
                b.AddContent(137, "[");
                b.AddContent(138, equipe.Tag);
                b.AddContent(139, "]");
                b.CloseElement();
                b.AddMarkupContent(140, "\n                                ");
                b.OpenElement(141, "span");
                b.AddAttribute(142, "class", "etiquette");
                b.AddContent(143, TexteAffiche.EtatDemo(equipe.Etat));
                b.CloseElement();
                if (!string.IsNullOrEmpty(equipe.Plage))
                {
                    b.OpenElement(144, "span");
                    b.AddAttribute(145, "class", "sous-texte");
                    b.AddMarkupContent(146, " · ");
                    b.AddContent(147, T.X("Plage"));
                    b.AddContent(148, " ");
                    b.AddContent(149, equipe.Plage);
                    b.CloseElement();
                }
                if (equipe.Case is int numeroCase)
                {
                    b.OpenElement(150, "span");
                    b.AddAttribute(151, "class", "sous-texte");
                    b.AddMarkupContent(152, " · ");
                    b.AddContent(153, T.X("Case"));
                    b.AddContent(154, " ");
                    b.AddContent(155, numeroCase);
                    b.CloseElement();
                }
                // The roster shows only for the focused team, and only when it has at least one
                // player.
                if (img.Focus == equipe.Id && equipe.Joueurs is { Count: > 0 } joueurs)
                {
                    b.AddMarkupContent(156, "<br>");
                    b.OpenElement(157, "span");
                    b.AddAttribute(158, "class", "sous-texte");
                    // Each player reads "Nom (Poste, Rang)", joined with " · ".
                    b.AddContent(159, string.Join(" · ", joueurs.Select(j => $"{j.Nom} ({j.Poste}, {j.Rang})")));
                    b.CloseElement();
                }
                b.CloseElement();
                b.CloseElement();
            }
            b.CloseElement();
            b.CloseElement();
            b.AddMarkupContent(160, "\n\n            ");

            b.OpenElement(161, "section");
            b.AddAttribute(162, "class", "cadre");
            b.OpenElement(163, "h2");
            b.AddAttribute(164, "class", "titre");
            b.AddContent(165, T.X("Tableau"));
            b.CloseElement();
            // Frames before the draw have no rounds, so a placeholder shows and the loop below
            // does nothing.
            if (img.Tours.Count == 0)
            {
                b.OpenElement(166, "p");
                b.AddAttribute(167, "class", "vide");
                b.AddContent(168, T.X("Le tableau sera tiré après la pige."));
                b.CloseElement();
            }
            for (var it = 0; it < img.Tours.Count; it++)
            {
                var tour = img.Tours[it];
                b.OpenElement(169, "h3");
                b.AddAttribute(170, "class", "sous-titre-demo");
                b.AddContent(171, tour.Nom);
                b.CloseElement();
                b.AddMarkupContent(172, "\n                    ");
                b.OpenElement(173, "ul");
                b.AddAttribute(174, "class", "liste");
                for (var im = 0; im < tour.Matchs.Count; im++)
                {
                    var match = tour.Matchs[im];
                    // Matches the frame's two-element Match reference [round index, match index]
                    // against the current loop position. Any other shape of Match highlights
                    // nothing.
                    var vedette = img.Match is [var mt, var mm] && mt == it && mm == im;
                    b.OpenElement(175, "li");
                    b.AddAttribute(176, "class", vedette ? "demo-vedette" : "");
                    b.OpenElement(177, "span");
                    b.AddAttribute(178, "class", "liste-corps");
                    b.OpenElement(179, "span");
                    // If Gagnant equals A, A is styled as winner. Any other set Gagnant makes A
                    // the loser. With no Gagnant neither side is styled. The B side below mirrors
                    // this.
                    b.AddAttribute(180, "class", match.Gagnant == match.A ? "demo-gagnant" : match.Gagnant.HasValue ? "demo-perdant" : "");
                    b.AddContent(181, Nom(img, match.A));
                    b.CloseElement();
                    b.AddMarkupContent(182, "\n                                    ");
                    b.OpenElement(183, "span");
                    b.AddAttribute(184, "class", "sous-texte");
                    b.AddContent(185, T.X("contre"));
                    b.CloseElement();
                    b.AddMarkupContent(186, "\n                                    ");
                    b.OpenElement(187, "span");
                    b.AddAttribute(188, "class", match.Gagnant == match.B ? "demo-gagnant" : match.Gagnant.HasValue ? "demo-perdant" : "");
                    b.AddContent(189, Nom(img, match.B));
                    b.CloseElement();
                    if (!string.IsNullOrEmpty(match.Pointage))
                    {
                        b.OpenElement(190, "span");
                        b.AddAttribute(191, "class", "sous-texte");
                        b.AddMarkupContent(192, " · ");
                        b.AddContent(193, match.Pointage);
                        b.CloseElement();
                    }
                    // The match code shows only on the highlighted match, so older matches in the
                    // bracket stay compact.
                    if (vedette && !string.IsNullOrEmpty(match.Code))
                    {
                        b.AddMarkupContent(194, "<br>");
                        b.OpenElement(195, "span");
                        b.AddAttribute(196, "class", "sous-texte");
                        b.AddContent(197, T.X("Code"));
                        b.AddContent(198, " : ");
                        b.OpenElement(199, "code");
                        b.AddContent(200, match.Code);
                        b.CloseElement();
                        b.CloseElement();
                    }
                    // Bans and each side's picks also show only for the highlighted match. A null
                    // list inside Choix renders as an empty list.
                    if (vedette && match.Choix is { } choix)
                    {
                        b.AddMarkupContent(201, "<br>");
                        b.OpenElement(202, "span");
                        b.AddAttribute(203, "class", "sous-texte");
                        b.AddContent(204, T.X("Bannis"));
                        b.AddContent(205, " : ");
                        b.AddContent(206, string.Join(", ", choix.Bannis ?? []));
                        b.CloseElement();
                        b.AddMarkupContent(207, "\n                                        <br>");
                        b.OpenElement(208, "span");
                        b.AddAttribute(209, "class", "sous-texte");
                        b.AddContent(210, Nom(img, match.A));
                        b.AddContent(211, " : ");
                        b.AddContent(212, string.Join(", ", choix.A ?? []));
                        b.CloseElement();
                        b.AddMarkupContent(213, "\n                                        <br>");
                        b.OpenElement(214, "span");
                        b.AddAttribute(215, "class", "sous-texte");
                        b.AddContent(216, Nom(img, match.B));
                        b.AddContent(217, " : ");
                        b.AddContent(218, string.Join(", ", choix.B ?? []));
                        b.CloseElement();
                    }
                    b.CloseElement();
                    b.CloseElement();
                }
                b.CloseElement();
            }
            b.CloseElement();
            b.CloseElement();

            b.OpenElement(219, "p");
            b.AddAttribute(220, "class", "sous-texte");
            // Shows the seed of the loaded demo. Passing it back as ?graine= makes ChargerAsync
            // request the same demo again.
            b.AddContent(221, T.F("Numéro de cette démonstration : {0}. Le même numéro donne toujours la même démonstration.", demo.Graine));
            b.CloseElement();
        }
        b.CloseElement();
    }

    protected override async Task ChargerAsync()
    {
        // Reads "graine" from the current URL's query string. A missing or non-numeric value
        // becomes null and is passed to the API as no seed.
        var graine = HttpUtility.ParseQueryString(new Uri(Nav.Uri).Query)["graine"];
        _demo = await Api.DemoTournoiAsync(long.TryParse(graine, out var g) ? g : null);
        _i = 0;
        // Playback starts at once after loading, from the first frame.
        Lire();
    }

    /// <summary>
    /// Folds the "code" and "resultat" frame stages into the "selection" step, so these frames
    /// highlight that entry in the step list.
    /// </summary>
    static string Etape(string e) => e is "code" or "resultat" ? "selection" : e;
    /// <summary>
    /// A step counts as done when the current frame's step, after Etape mapping, sits later in
    /// Etapes than it. For example, when the current step has index 3, the steps at indexes 0 to 2
    /// are done. If the current step is not in the list, IndexOf gives -1 and nothing is done,
    /// except on the "fin" frame, which marks every step done.
    /// </summary>
    bool EtapeFaite(string cle) => (_demo?.Etapes ?? []).Select(e => e.Cle).ToList() is var l
        && l.IndexOf(Etape(_demo!.Images[_i].Etape)) > l.IndexOf(cle) || _demo!.Images[_i].Etape == "fin";

    /// <summary>
    /// True when the frame's Match is a two-element pair whose indexes fall within Tours and that
    /// round's Matchs, and the team is side A or B of that match. Other shapes of Match return
    /// false.
    /// </summary>
    static bool EnMatch(ImageDemo img, int equipe)
        => img.Match is [var t, var m] && t < img.Tours.Count && m < img.Tours[t].Matchs.Count
           && (img.Tours[t].Matchs[m] is { } mt && (mt.A == equipe || mt.B == equipe));
    /// <summary>
    /// Looks up a team name in the current frame's team list, returning "?" when the id is not
    /// there.
    /// </summary>
    static string Nom(ImageDemo img, int id) => img.Equipes.FirstOrDefault(e => e.Id == id)?.Nom ?? "?";
    /// <summary>
    /// Turns the displayed French state into a CSS class suffix. Any state not listed, including
    /// null, falls back to "attente".
    /// </summary>
    static string Classe(string etat) => etat switch
    {
        "éliminée" => "eliminee", "championne" => "championne", "inscrite" => "inscrite", _ => "attente"
    };

    /// <summary>
    /// Cancels any running loop before starting a new one, so only one Defiler advances _i at a
    /// time.
    /// </summary>
    void Lire()
    {
        _minuterie?.Cancel();
        _minuterie = new CancellationTokenSource();
        _lecture = true;
        // The task is discarded on purpose. Defiler handles its own cancellation and re-render,
        // and the handler returns without waiting for playback to finish.
        _ = Defiler(_minuterie.Token);
    }
    /// <summary>
    /// Pause clears _lecture itself, because a cancelled Defiler returns without touching it.
    /// </summary>
    void Pause() { _minuterie?.Cancel(); _lecture = false; }
    /// <summary>
    /// Advances one frame per delay until cancelled, until _demo is null, or until the last frame
    /// is reached.
    /// </summary>
    async Task Defiler(CancellationToken ct)
    {
        try
        {
            while (!ct.IsCancellationRequested && _demo is not null && _i < _demo.Images.Count - 1)
            {
                // The speed is parsed again on every pass. A non-numeric value, zero or a negative
                // value falls back to 1, so the delay stays finite.
                var vitesse = double.TryParse(_vitesse, NumberStyles.Float, CultureInfo.InvariantCulture, out var x) && x > 0 ? x : 1;
                // The base interval is 2 seconds divided by the speed: ×0.5 gives 4 s and ×4 gives
                // 0.5 s. Passing ct makes the delay end early with OperationCanceledException when
                // the loop is cancelled.
                await Task.Delay(TimeSpan.FromSeconds(2 / vitesse), ct);
                _i++;
                // The loop continues after an await, possibly off the renderer's context, so the
                // re-render is marshalled through InvokeAsync.
                await InvokeAsync(StateHasChanged);
            }
        }
        catch (OperationCanceledException) { return; }
        // Reached only when the loop ends without cancellation, normally at the last frame. A
        // cancelled run returned above, so a replaced loop cannot clear the _lecture flag that the
        // new Lire just set.
        _lecture = false;
        await InvokeAsync(StateHasChanged);
    }
    /// <summary>
    /// Stepping by hand stops playback first, and the index never goes below 0. The event callback
    /// re-renders after the handler.
    /// </summary>
    void Precedent() { Pause(); _i = Math.Max(0, _i - 1); }
    /// <summary>
    /// Clamps to the last frame. With no demo, the count defaults to 1 and the index stays at 0.
    /// </summary>
    void Suivant() { Pause(); _i = Math.Min((_demo?.Images.Count ?? 1) - 1, _i + 1); }
    /// <summary>
    /// Restarts from the first frame and resumes playback through Lire.
    /// </summary>
    void Rejouer() { _i = 0; Lire(); }
    /// <summary>
    /// Runs inside the base class's Agir wrapper. It stops the current playback, asks the API for a
    /// demo with no seed, and plays it from frame 0.
    /// </summary>
    Task AutresEquipes() => Agir(async () =>
    {
        Pause();
        _demo = await Api.DemoTournoiAsync(null);
        _i = 0;
        Lire();
    }, null);

    /// <summary>
    /// Cancelling here makes the running Defiler exit through its cancellation catch, so it stops
    /// advancing frames once the page is disposed.
    /// </summary>
    public override void Dispose() { _minuterie?.Cancel(); base.Dispose(); }
}
