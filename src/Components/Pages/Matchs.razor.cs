/*
 * Displays the signed-in player's matches as a hand-built Blazor render tree: a card for each
 * ongoing match, a table of finished ones, then the player's reports when there are any.
 * ChargerAsync fills the _matchs and _signalements fields. A 30-second timer reruns it through
 * Lire and asks for a re-render, so the page keeps refreshing while it is open. BuildRenderTree
 * shows a loading skeleton while Charge is set and draws nothing more until _matchs is non-null.
 * After that it hands off to the Rendre* helpers. DisposeAsync stops the timer before handing
 * disposal on to Dispose.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Maui.ApplicationModel.DataTransfer;
using garnevan.sydario.com.Components.Grimoire;
using garnevan.sydario.com.Components.Ornements;
using garnevan.sydario.com.Services;
using Contrats = garnevan.sydario.com.Services.Api;

namespace garnevan.sydario.com.Components.Pages;

[Route("/matchs")]
public class Matchs : PageGrimoire, IAsyncDisposable
{
    /// <summary>
    /// Scoped-CSS attribute added to every element this page renders, so that the page's isolated
    /// styles match them; markup written as literal strings carries the same attribute inline.
    /// </summary>
    private const string Portee = "b-14tly2ba2w";

    /// <summary>
    /// Null until the first load completes; BuildRenderTree renders nothing below the banner while
    /// it is null.
    /// </summary>
    private Contrats.MesMatchs _matchs;
    /// <summary>
    /// Refresh timer created in OnInitialized; DisposeAsync disposes it.
    /// </summary>
    private Timer _relecture;
    /// <summary>
    /// Starts as an empty list rather than null, so the Count check in BuildRenderTree needs no
    /// null guard before the first load or after a failed one.
    /// </summary>
    private IReadOnlyList<Contrats.SignalementMatch> _signalements = Array.Empty<Contrats.SignalementMatch>();

    [Inject]
    private SurveillantMatchs Surveillant { get; set; }

    /// <summary>
    /// Sequence numbers are tied to fixed source positions, not to loop iterations, so every
    /// ongoing-match card reuses 17–80 and every history row reuses 127–166; the diffing stays
    /// stable across the 30-second refreshes.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<PageTitle>(0);
        builder.AddAttribute(1, "ChildContent", (RenderFragment)(titre => titre.AddContent(2, T.X("Mes matchs"))));
        builder.CloseComponent();
        builder.AddMarkupContent(3, "\n\n");
        builder.OpenElement(4, "div");
        builder.AddAttribute(5, "class", "ecran");
        builder.AddAttribute(6, Portee);

        builder.OpenComponent<EnTete>(7);
        builder.AddComponentParameter(8, "Rubrique", "Certamina mea");
        builder.AddComponentParameter(9, "Titre", T.X("Mes matchs"));
        builder.AddComponentParameter(10, "SousTitre", T.X("Le match en cours, puis tous mes matchs : tournois, Cups du samedi, scrims."));
        builder.CloseComponent();
        builder.AddMarkupContent(11, "\n    ");

        builder.OpenComponent<Bandeau>(12);
        builder.AddComponentParameter(13, "Erreur", Erreur);
        builder.AddComponentParameter(14, "Info", Info);
        builder.CloseComponent();

        if (Charge)
        {
            builder.OpenComponent<Chargement>(15);
            builder.AddComponentParameter(16, "Cadres", 2);
            builder.CloseComponent();
        }
        else if (_matchs != null)
        {
            var matchs = _matchs;

            // Ongoing matches are picked out by each item's EnCours flag, and every such match
            // gets its own card.
            foreach (var match in matchs.Matchs.Where(x => x.EnCours))
            {
                RendreMatchEnCours(builder, match);
            }

            // The "no match in progress" notice is driven by the contract's EnCours count, not by
            // the filtered list above.
            if (matchs.EnCours == 0)
            {
                builder.OpenElement(81, "section");
                builder.AddAttribute(82, "class", "cadre");
                builder.AddAttribute(83, Portee);
                builder.OpenElement(84, "p");
                builder.AddAttribute(85, "class", "vide");
                builder.AddAttribute(86, Portee);
                builder.AddContent(87, T.X("Aucun match en cours. Le menu « Match en cours » clignote dès qu'un de tes matchs commence."));
                builder.CloseElement();
                builder.CloseElement();
            }

            RendreHistorique(builder, matchs);

            // The reports section is left out entirely when the list is empty, including after
            // MesSignalementsAsync failed and ChargerAsync fell back to an empty list.
            if (_signalements.Count > 0)
            {
                RendreSignalements(builder);
            }
        }

        builder.CloseElement();
    }

    /// <summary>
    /// Builds one ongoing-match card: kind and organisation, title, both teams side by side,
    /// format/round/time, then either the game code or a placeholder, and finally a link when
    /// Destination yields one.
    /// </summary>
    private void RendreMatchEnCours(RenderTreeBuilder builder, Contrats.MatchMien match)
    {
        builder.OpenElement(17, "section");
        builder.AddAttribute(18, "class", "cadre match-en-cours");
        builder.AddAttribute(19, Portee);

        builder.OpenElement(20, "p");
        builder.AddAttribute(21, "class", "rubrique");
        builder.AddAttribute(22, Portee);
        builder.AddMarkupContent(23, "<span class=\"pastille-direct\" b-14tly2ba2w></span> ");
        builder.AddContent(24, T.X("En cours"));
        builder.AddMarkupContent(25, " · ");
        builder.AddContent(26, Sorte(match.Sorte));
        // Organisation is optional; when it is null no separator is written.
        builder.AddContent(27, match.Organisation != null ? " · " + match.Organisation : "");
        builder.CloseElement();
        builder.AddMarkupContent(28, "\n                ");

        builder.OpenElement(29, "h2");
        builder.AddAttribute(30, "class", "titre");
        builder.AddAttribute(31, Portee);
        builder.AddContent(32, match.Titre);
        builder.CloseElement();
        builder.AddMarkupContent(33, "\n                ");

        builder.OpenElement(34, "div");
        builder.AddAttribute(35, "class", "affrontement");
        builder.AddAttribute(36, Portee);
        builder.AddContent(37, Equipe(match.Mienne, true));
        builder.AddMarkupContent(38, "\n                    ");
        builder.OpenElement(39, "span");
        builder.AddAttribute(40, "class", "contre");
        builder.AddAttribute(41, Portee);
        builder.AddContent(42, T.X("contre"));
        builder.CloseElement();
        builder.AddMarkupContent(43, "\n                    ");
        builder.AddContent(44, Equipe(match.Adversaire, false));
        builder.CloseElement();
        builder.AddMarkupContent(45, "\n                ");

        builder.OpenElement(46, "p");
        builder.AddAttribute(47, Portee);
        builder.AddContent(48, match.Format);
        builder.AddContent(49, match.Tour.HasValue
            ? " · " + T.F("tour {0}", new object[] { match.Tour.Value })
            : "");
        // Picks the time text. A server-supplied Heure string wins; otherwise Date is converted to
        // local time, e.g. " · samedi 3 mai, 20:00" in a French culture; with neither, nothing is
        // appended.
        string quand;
        if (match.Heure != null)
        {
            quand = " · " + match.Heure;
        }
        else if (match.Date.HasValue)
        {
            quand = $" · {match.Date.Value.ToLocalTime():dddd d MMMM, HH:mm}";
        }
        else
        {
            quand = "";
        }
        builder.AddContent(50, quand);
        builder.CloseElement();

        string codePartie = match.Code;
        if (!string.IsNullOrEmpty(codePartie))
        {
            // Codes that TexteCups recognises as tournament codes are handed to EntreeTournoi; any
            // other non-empty code is shown as text with a copy button.
            if (TexteCups.CodeTournoiRiot(codePartie))
            {
                builder.OpenComponent<EntreeTournoi>(51);
                builder.AddComponentParameter(52, "Code", codePartie);
                builder.CloseComponent();
            }
            else
            {
                builder.OpenElement(53, "p");
                builder.AddAttribute(54, Portee);
                builder.AddContent(55, T.X("Code de la partie :"));
                builder.AddContent(56, " ");
                builder.OpenElement(57, "strong");
                builder.AddAttribute(58, "class", "code-partie");
                builder.AddAttribute(59, Portee);
                builder.AddContent(60, codePartie);
                builder.CloseElement();
                builder.AddMarkupContent(61, "\n                            ");
                builder.OpenElement(62, "button");
                builder.AddAttribute(63, "class", "bouton-plume");
                builder.AddAttribute(64, "type", "button");
                // The handler captures the local codePartie, so each card's button copies its own
                // code even though all cards share these sequence numbers.
                builder.AddAttribute(65, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Copier(codePartie)));
                builder.AddAttribute(66, Portee);
                builder.OpenComponent<Icone>(67);
                builder.AddComponentParameter(68, "Nom", "copie");
                builder.AddComponentParameter(69, "Taille", 16);
                builder.CloseComponent();
                builder.AddContent(70, " ");
                builder.AddContent(71, T.X("Copier"));
                builder.CloseElement();
                builder.CloseElement();
            }
        }
        else
        {
            builder.OpenElement(72, "p");
            builder.AddAttribute(73, "class", "sous-texte");
            builder.AddAttribute(74, Portee);
            builder.AddContent(75, T.X("Le code de la partie s'affichera ici dès qu'il est envoyé."));
            builder.CloseElement();
        }

        // A null destination means no link at all, so matches with no usable Lien show no button.
        string destination = Destination(match);
        if (destination != null)
        {
            builder.OpenElement(76, "a");
            builder.AddAttribute(77, "class", "bouton-plume");
            builder.AddAttribute(78, "href", destination);
            builder.AddAttribute(79, Portee);
            // The link label follows the match kind: scrim, Saturday cup, or anything else treated
            // as a tournament.
            builder.AddContent(80, match.Sorte == "scrim"
                ? T.X("Voir le scrim")
                : match.Sorte == "cup"
                    ? T.X("Voir le tableau de l'événement")
                    : T.X("Voir le tournoi"));
            builder.CloseElement();
        }

        builder.CloseElement();
    }

    /// <summary>
    /// Renders the "all my matches" section: a heading, then either an empty notice when every
    /// match is ongoing or the list is empty, or a scrollable table with one row per finished
    /// match.
    /// </summary>
    private void RendreHistorique(RenderTreeBuilder builder, Contrats.MesMatchs matchs)
    {
        builder.OpenElement(88, "section");
        builder.AddAttribute(89, "class", "cadre");
        builder.AddAttribute(90, Portee);
        builder.OpenElement(91, "h2");
        builder.AddAttribute(92, "class", "titre");
        builder.AddAttribute(93, Portee);
        builder.AddContent(94, T.X("Tous mes matchs"));
        builder.CloseElement();

        if (!matchs.Matchs.Any(x => !x.EnCours))
        {
            builder.OpenElement(95, "p");
            builder.AddAttribute(96, "class", "vide");
            builder.AddAttribute(97, Portee);
            builder.AddContent(98, T.X("Pas encore de match joué."));
            builder.CloseElement();
        }
        else
        {
            builder.OpenElement(99, "div");
            builder.AddAttribute(100, "class", "tableau-defilant");
            builder.AddAttribute(101, Portee);
            builder.OpenElement(102, "table");
            builder.AddAttribute(103, "class", "manuscrit mes-matchs");
            builder.AddAttribute(104, Portee);

            builder.OpenElement(105, "thead");
            builder.AddAttribute(106, Portee);
            builder.OpenElement(107, "tr");
            builder.AddAttribute(108, Portee);
            // Each EnTeteColonne call uses three consecutive sequence numbers (sequence, +1, +2),
            // so the calls step by three: 109–111, 112–114, … 121–123, leaving 124 for the next
            // literal.
            EnTeteColonne(builder, 109, T.X("Quand"));
            EnTeteColonne(builder, 112, T.X("Quoi"));
            EnTeteColonne(builder, 115, T.X("Qui contre qui"));
            EnTeteColonne(builder, 118, T.X("Format"));
            EnTeteColonne(builder, 121, T.X("Résultat"));
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(124, "\n                        ");

            builder.OpenElement(125, "tbody");
            builder.AddAttribute(126, Portee);
            foreach (var match in matchs.Matchs.Where(x => !x.EnCours))
            {
                RendreLigne(builder, match);
            }
            builder.CloseElement();

            builder.CloseElement();
            builder.CloseElement();
        }

        builder.CloseElement();
    }

    /// <summary>
    /// Static helper that emits one th with the scope attribute and label, at the three sequence
    /// numbers starting at sequence.
    /// </summary>
    private static void EnTeteColonne(RenderTreeBuilder builder, int sequence, string libelle)
    {
        builder.OpenElement(sequence, "th");
        builder.AddAttribute(sequence + 1, Portee);
        builder.AddContent(sequence + 2, libelle);
        builder.CloseElement();
    }

    /// <summary>
    /// Renders one finished-match row. The result string is reused as the row's CSS class, with an
    /// empty class when Resultat is null.
    /// </summary>
    private void RendreLigne(RenderTreeBuilder builder, Contrats.MatchMien match)
    {
        builder.OpenElement(127, "tr");
        builder.AddAttribute(128, "class", match.Resultat ?? "");
        builder.AddAttribute(129, Portee);

        builder.OpenElement(130, "td");
        builder.AddAttribute(131, Portee);
        // Missing dates show an em dash; otherwise the local date, e.g. "3 mai 2025" in a French
        // culture.
        builder.AddContent(132, match.Date.HasValue
            ? match.Date.Value.ToLocalTime().ToString("d MMM yyyy")
            : "—");
        builder.CloseElement();
        builder.AddMarkupContent(133, "\n                                    ");

        builder.OpenElement(134, "td");
        builder.AddAttribute(135, Portee);
        // When Destination returns null the title is plain text, not a link.
        string destination = Destination(match);
        if (destination != null)
        {
            builder.OpenElement(136, "a");
            builder.AddAttribute(137, "href", destination);
            builder.AddAttribute(138, Portee);
            builder.AddContent(139, match.Titre);
            builder.CloseElement();
        }
        else
        {
            builder.AddContent(140, match.Titre);
        }
        builder.AddMarkupContent(141, "<br b-14tly2ba2w>");
        builder.OpenElement(142, "small");
        builder.AddAttribute(143, "class", "sous-texte");
        builder.AddAttribute(144, Portee);
        builder.AddContent(145, Sorte(match.Sorte));
        builder.AddContent(146, match.Organisation != null ? " · " + match.Organisation : "");
        // The round suffix here is built with an interpolated string rather than T.F.
        builder.AddContent(147, match.Tour.HasValue ? $" · tour {match.Tour.Value}" : "");
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(148, "\n                                    ");

        builder.OpenElement(149, "td");
        builder.AddAttribute(150, Portee);
        builder.OpenElement(151, "strong");
        builder.AddAttribute(152, Portee);
        // A missing team on either side shows "?" in place of its name.
        builder.AddContent(153, match.Mienne?.Nom ?? "?");
        builder.CloseElement();
        builder.AddContent(154, " contre ");
        builder.AddContent(155, match.Adversaire?.Nom ?? "?");
        builder.CloseElement();
        builder.AddMarkupContent(156, "\n                                    ");

        builder.OpenElement(157, "td");
        builder.AddAttribute(158, Portee);
        builder.AddContent(159, match.Format);
        builder.CloseElement();
        builder.AddMarkupContent(160, "\n                                    ");

        builder.OpenElement(161, "td");
        builder.AddAttribute(162, Portee);
        builder.OpenElement(163, "span");
        // "victoire" colours the label green, "defaite" red; any other value gets only the base
        // "etiquette" class, and Resultat shows an em dash for it.
        builder.AddAttribute(164, "class", "etiquette " + (match.Resultat == "victoire" ? "vert" : match.Resultat == "defaite" ? "sang" : ""));
        builder.AddAttribute(165, Portee);
        builder.AddContent(166, Resultat(match.Resultat));
        builder.CloseElement();
        builder.CloseElement();

        builder.CloseElement();
    }

    /// <summary>
    /// Lists each report with player, reason, match, optional minute, an optional decision line,
    /// and a status label on the right.
    /// </summary>
    private void RendreSignalements(RenderTreeBuilder builder)
    {
        builder.OpenElement(167, "section");
        builder.AddAttribute(168, "class", "cadre");
        builder.AddAttribute(169, Portee);
        builder.OpenElement(170, "h2");
        builder.AddAttribute(171, "class", "titre");
        builder.AddAttribute(172, Portee);
        builder.AddContent(173, T.X("Mes signalements"));
        builder.CloseElement();
        builder.AddMarkupContent(174, "\n                ");

        builder.OpenElement(175, "ul");
        builder.AddAttribute(176, "class", "liste");
        builder.AddAttribute(177, Portee);
        foreach (var signalement in _signalements)
        {
            builder.OpenElement(178, "li");
            builder.AddAttribute(179, Portee);

            builder.OpenElement(180, "span");
            builder.AddAttribute(181, "class", "liste-corps");
            builder.AddAttribute(182, Portee);
            builder.OpenElement(183, "strong");
            builder.AddAttribute(184, Portee);
            builder.AddContent(185, signalement.Joueur?.Nom ?? "?");
            builder.CloseElement();
            builder.AddMarkupContent(186, " · ");
            // Falls back to the raw Motif code when no display label was sent; the status text
            // below does the same with Statut.
            builder.AddContent(187, signalement.MotifLibelle ?? signalement.Motif);
            builder.AddMarkupContent(188, " · ");
            builder.AddContent(189, signalement.Match);
            builder.AddContent(190, signalement.Minute.HasValue
                ? " · " + T.F("minute {0}", new object[] { signalement.Minute.Value })
                : "");
            string decision = signalement.Decision;
            // The decision line, with its br, is only rendered for a non-empty decision.
            if (!string.IsNullOrEmpty(decision))
            {
                builder.AddMarkupContent(191, "<br b-14tly2ba2w>");
                builder.OpenElement(192, "small");
                builder.AddAttribute(193, "class", "sous-texte");
                builder.AddAttribute(194, Portee);
                builder.AddContent(195, T.X("Décision :"));
                builder.AddContent(196, " ");
                builder.AddContent(197, decision);
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.AddMarkupContent(198, "\n                            ");

            builder.OpenElement(199, "span");
            // A "fonde" status is shown green, "rejete" red, and any other status uncoloured.
            builder.AddAttribute(200, "class", "etiquette " + (signalement.Statut == "fonde" ? "vert" : signalement.Statut == "rejete" ? "sang" : ""));
            builder.AddAttribute(201, Portee);
            builder.AddContent(202, signalement.StatutLibelle ?? signalement.Statut);
            builder.CloseElement();

            builder.CloseElement();
        }
        builder.CloseElement();

        builder.CloseElement();
    }

    /// <summary>
    /// Asks the match watcher to re-read first, then uses its latest snapshot; only when that
    /// snapshot is null does it call the API directly. A failure to load reports is confined to the
    /// reports, which become an empty list, while match errors propagate to the caller.
    /// </summary>
    protected override async Task ChargerAsync()
    {
        await Surveillant.Relire();
        _matchs = Surveillant.Derniers ?? await Api.MesMatchsAsync();
        try
        {
            _signalements = await Api.MesSignalementsAsync();
        }
        catch (Contrats.ApiErreur)
        {
            _signalements = Array.Empty<Contrats.SignalementMatch>();
        }
    }

    protected override void OnInitialized()
    {
        // Runs 30 seconds after initialisation and then every 30 seconds. The callback fires on a
        // thread-pool thread, so InvokeAsync moves the reload and StateHasChanged onto the
        // component's dispatcher; Lire wraps ChargerAsync.
        _relecture = new Timer(_ => InvokeAsync(async () =>
        {
            await Lire(ChargerAsync);
            StateHasChanged();
        }), null, TimeSpan.FromSeconds(30), TimeSpan.FromSeconds(30));
    }

    /// <summary>
    /// Translates the known match-kind codes; an unknown code, or null, is returned as is.
    /// </summary>
    private static string Sorte(string sorte)
    {
        switch (sorte)
        {
            case "tournoi-org":
                return T.X("Tournoi d'organisation");
            case "cup":
                return T.X("Cup du samedi");
            case "scrim":
                return T.X("Scrim");
            default:
                return sorte;
        }
    }

    /// <summary>
    /// Only "victoire" and "defaite" get a label; null or any other value shows an em dash.
    /// </summary>
    private static string Resultat(string resultat)
    {
        switch (resultat)
        {
            case "victoire":
                return T.X("Victoire");
            case "defaite":
                return T.X("Défaite");
            default:
                return "—";
        }
    }

    /// <summary>
    /// Turns a match's Lien into an href. Null Lien gives null. "tournoi" with Id 12 gives
    /// "tournois/12", but "tournoi" without Id falls through to Web. "lices" gives "lices?scrim=7"
    /// for Id 7 or plain "lices". "evenement" gives "grand-tournoi". Anything else gives Web, which
    /// may itself be null. The paths have no leading slash, so the browser resolves them against
    /// the document's base address.
    /// </summary>
    private static string Destination(Contrats.MatchMien match)
    {
        var lien = match.Lien;
        if (lien == null)
        {
            return null;
        }

        switch (lien.Ecran)
        {
            case "tournoi" when lien.Id.HasValue:
                return $"tournois/{lien.Id.Value}";
            case "lices":
                return lien.Id.HasValue ? $"lices?scrim={lien.Id.Value}" : "lices";
            case "evenement":
                return "grand-tournoi";
            default:
                return lien.Web;
        }
    }

    /// <summary>
    /// Returns a fragment for one side of a match. A null team becomes a "?" crest and "à venir";
    /// otherwise it shows the crest plus "[Tag] Nom". The mienne flag adds the "mon équipe" caption
    /// under the player's own side.
    /// </summary>
    private RenderFragment Equipe(Contrats.EquipeResume equipe, bool mienne) => builder =>
    {
        builder.OpenElement(203, "span");
        builder.AddAttribute(204, "class", "camp");
        builder.AddAttribute(205, Portee);
        if (equipe != null)
        {
            builder.OpenComponent<Blason>(206);
            builder.AddComponentParameter(207, "Id", equipe.Id);
            builder.AddComponentParameter(208, "Tag", equipe.Tag);
            builder.AddComponentParameter(209, "Logo", equipe.Logo);
            builder.AddComponentParameter(210, "Taille", 52);
            builder.CloseComponent();
            builder.OpenElement(211, "strong");
            builder.AddAttribute(212, Portee);
            builder.AddContent(213, "[");
            builder.AddContent(214, equipe.Tag);
            builder.AddContent(215, "] ");
            builder.AddContent(216, equipe.Nom);
            builder.CloseElement();
            if (mienne)
            {
                builder.AddMarkupContent(217, "<small class=\"sous-texte\" b-14tly2ba2w>mon équipe</small>");
            }
        }
        else
        {
            builder.AddMarkupContent(218, "<span class=\"blason-inconnu\" b-14tly2ba2w>?</span>");
            builder.AddMarkupContent(219, "<strong b-14tly2ba2w>à venir</strong>");
        }
        builder.CloseElement();
    };

    /// <summary>
    /// Writes the code through the MAUI clipboard, then sets Info for the banner. The message only
    /// appears once the write has completed; if SetTextAsync throws, Info is left unchanged.
    /// </summary>
    private async Task Copier(string texte)
    {
        await Clipboard.Default.SetTextAsync(texte);
        Info = T.X("Code copié : colle-le dans le client League of Legends.");
    }

    /// <summary>
    /// Disposes the timer first so no further reload is queued, then calls Dispose.
    /// </summary>
    public ValueTask DisposeAsync()
    {
        _relecture?.Dispose();
        Dispose();
        return ValueTask.CompletedTask;
    }
}
