/*
 * Renders one organised tournament's page as a hand-built Blazor render tree: the tournament
 * sheet, prizes and rules, the registration flow for the user's active team, the bracket and, for
 * users allowed to manage it, an owner panel. ChargerAsync fills _t, and the active team's roster
 * in _monEquipe, and BuildRenderTree draws from that state. Clicking a bracket match stores it in
 * _match, which drives both the Riot code section and the owner's match editor. Owner actions and
 * free registration reload the tournament afterwards instead of patching _t locally. Paid
 * registration and the hosting fee leave for a checkout page only after the returned URL passes
 * PagesStripe.EstPaiement.
 */
using System.Globalization;
using System.Text.Json;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using garnevan.sydario.com.Components.Grimoire;
using garnevan.sydario.com.Components.Ornements;
using garnevan.sydario.com.Services;
using garnevan.sydario.com.Services.Api;

namespace garnevan.sydario.com.Components.Pages;

/// <summary>
/// The {Id:long} constraint lets only a numeric segment reach this page; Id then feeds the
/// tournament API calls and the MatchsEnDirect component.
/// </summary>
[Route("/tournois/{Id:long}")]
public class TournoiOrgPage : PageGrimoire
{
    [Parameter] public long Id { get; set; }

    /// <summary>
    /// Opens pages outside the app: the tournament's own page under NavigationSite.Racine, and the
    /// Stripe checkout through OuvrirPuisAsync.
    /// </summary>
    [Inject] private NavigationSite Site { get; set; } = default!;

    /// <summary>
    /// The tournament as last loaded, null until the first successful load; while it is null and
    /// nothing is loading, BuildRenderTree shows only the banner.
    /// </summary>
    private TournoiOrg? _t;
    /// <summary>
    /// The bracket match last picked through Choisir. ChargerAsync swaps it for the matching entry
    /// of the freshly loaded tableau, so it can become null if that match is gone.
    /// </summary>
    private MatchTournoiOrg? _match;
    /// <summary>
    /// Code returned by PrendreCode for the chosen match; it takes precedence over the match's own
    /// Code in RenduCodeDuMatch and is cleared whenever another match is chosen.
    /// </summary>
    private string? _codePris;
    /// <summary>
    /// Arms the two-click cancellation: the first click only sets it and relabels the button, the
    /// second clears it and sends the action.
    /// </summary>
    private bool _confirmerAnnulation;
    /// <summary>
    /// Set on the first toggle of the settings panel so OuvrirReglages copies the tournament's
    /// settings into the form only once.
    /// </summary>
    private bool _reglagesLus;
    /// <summary>
    /// Form values for the chosen match's time and Riot code, prefilled by Choisir and trimmed by
    /// Match before sending.
    /// </summary>
    private string _heure = "";
    private string _code = "";

    // Les 5 joueurs principaux qu'une équipe doit aligner pour jouer. Les remplaçants ne comptent pas.
    private const int JoueursRequis = 5;
    /// <summary>
    /// Scoring models, fetched lazily by OuvrirReglages; while the list is empty the Pointage
    /// selector is not rendered at all.
    /// </summary>
    private IReadOnlyList<ModelePointage> _modeles = Array.Empty<ModelePointage>();
    /// <summary>
    /// Pairing mode bound to the select, which offers only "hasard" and "points".
    /// </summary>
    private string _appariement = "hasard";
    /// <summary>
    /// Key of the chosen scoring model; EnregistrerReglages sends an empty string as null.
    /// </summary>
    private string _modele = "";
    /// <summary>
    /// Prize pool split in percent for 1st, 2nd, and each of 3rd and 4th. The defaults sum to
    /// exactly 100 (60 + 25 + 2 × 7.5), the ceiling checked in RenduPanneau.
    /// </summary>
    private double _p1 = 60, _p2 = 25, _p34 = 7.5;

    // L'effectif de l'équipe active de l'utilisateur, pour compter ses joueurs
    // principaux avant de l'inscrire
    private EquipeDetail? _monEquipe;

    /// <summary>
    /// True while the registration confirmation block is open; the first register button sets it,
    /// and the Annuler button or a successful registration call clears it.
    /// </summary>
    private bool _confirmerInscription;
    /// <summary>
    /// Acceptance checkbox state. It is sent with the registration even when the tournament has no
    /// rules and the box is hidden, and closing the confirmation does not reset it.
    /// </summary>
    private bool _accepte;

    /// <summary>
    /// Label for the team: the loaded roster's name first, then the active team on the user
    /// profile, then a fixed text through T.X.
    /// </summary>
    private string NomEquipe => _monEquipe?.Equipe.Nom ?? Moi?.EquipeActive?.Nom ?? T.X("mon équipe");

    // Les joueurs alignés en titulaires : ceux que le tournoi compte (pas les invités,
    // pas les remplaçants)
    private int? Titulaires => _monEquipe?.Membres.Count(m => !m.Invite && m.Role == "main");

    /// <summary>
    /// Sequence numbers across this method and its helpers increase in the order output is
    /// produced, including helpers called mid-element (RenduInscription uses 120–219 inside
    /// RenduFiche's 9–328, RenduMatch uses 385–409 inside RenduTableau). This keeps Blazor's
    /// diffing stable, so new frames need numbers that fit that order.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<PageTitle>(0);
        builder.AddAttribute(1, "ChildContent", (RenderFragment)(titre => titre.AddContent(2, _t?.Nom ?? T.X("Tournoi"))));
        builder.CloseComponent();

        builder.OpenElement(4, "div");
        builder.AddAttribute(5, "class", "ecran");
        // Three states: the loading spinner, the loaded tournament, or, with no tournament, only
        // the error and info banner.
        if (Charge)
        {
            builder.OpenComponent<Chargement>(7);
            builder.AddComponentParameter(8, "Plein", true);
            builder.CloseComponent();
        }
        else if (_t is { } t)
        {
            RenduFiche(builder, t);
            RenduCodeDuMatch(builder, t);
            RenduTableau(builder, t);
            // The owner panel depends on Peut.Gerer from the server; a missing Peut counts as no
            // right.
            if (t.Peut?.Gerer ?? false)
            {
                RenduPanneau(builder);
            }
            // The live matches component is rendered for every loaded tournament, scoped by this
            // tournament's Id and the current user's Id.
            builder.OpenComponent<MatchsEnDirect>(653);
            builder.AddComponentParameter(654, "Sorte", "tournoi");
            builder.AddComponentParameter(655, "Id", (long?)Id);
            builder.AddComponentParameter(656, "MoiId", Moi?.Id);
            builder.CloseComponent();
        }
        else
        {
            builder.OpenComponent<Bandeau>(657);
            builder.AddComponentParameter(658, "Erreur", Erreur);
            builder.AddComponentParameter(659, "Info", Info);
            builder.CloseComponent();
        }
        builder.CloseElement();
    }

    // L'en-tête, puis la fiche du tournoi, les prix, le règlement et les équipes
    private void RenduFiche(RenderTreeBuilder builder, TournoiOrg t)
    {
        builder.OpenComponent<EnTete>(9);
        // The rubric is the organisation's name when EquipeVue can read one, otherwise the fixed
        // "Certamen" label.
        builder.AddComponentParameter(10, "Rubrique", EquipeVue.Lire(t.Organisation)?.Nom ?? "Certamen");
        builder.AddComponentParameter(11, "Titre", t.Nom);
        builder.AddComponentParameter(12, "SousTitre", SousTitre(t));
        builder.AddAttribute(13, "ChildContent", (RenderFragment)(contenu =>
        {
            if (t.Page != null)
            {
                contenu.OpenElement(14, "button");
                contenu.AddAttribute(15, "class", "bouton-plume");
                contenu.AddAttribute(16, "type", "button");
                // t.Page is resolved against NavigationSite.Racine, so a relative path opens under
                // the site root while an absolute URI replaces the base entirely.
                contenu.AddAttribute(17, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { Site.Ouvrir(new Uri(NavigationSite.Racine, t.Page)); }));
                contenu.AddContent(19, T.X("Sur le site"));
                contenu.CloseElement();
            }
        }));
        builder.CloseComponent();

        builder.OpenComponent<Bandeau>(21);
        builder.AddComponentParameter(22, "Erreur", Erreur);
        builder.AddComponentParameter(23, "Info", Info);
        builder.CloseComponent();

        builder.OpenElement(24, "div");
        builder.AddAttribute(25, "class", "grille-2");

        builder.OpenElement(27, "section");
        builder.AddAttribute(28, "class", "cadre");
        builder.OpenElement(30, "h2");
        builder.AddAttribute(31, "class", "titre");
        // The card title shows the readable state label, falling back to the raw Etat code.
        builder.AddContent(33, t.LibelleEtat ?? t.Etat);
        builder.CloseElement();

        builder.OpenElement(35, "dl");
        builder.AddAttribute(36, "class", "traits-tournoi");
        builder.OpenElement(38, "dt");
        builder.AddContent(40, T.X("Équipes"));
        builder.CloseElement();
        builder.OpenElement(41, "dd");
        // Unknown capacity shows "?". Only managers see the registered count, which falls back to
        // the length of ListeEquipes when Inscrites is missing.
        builder.AddContent(43, t.Places is int places ? T.F("{0} équipes", places) : "?");
        if (t.Peut?.Gerer ?? false)
        {
            builder.OpenElement(44, "span");
            builder.AddAttribute(45, "class", "sous-texte");
            builder.AddMarkupContent(47, " · ");
            builder.AddContent(48, T.F("{0} inscrites", t.Inscrites ?? t.ListeEquipes.Count));
            builder.CloseElement();
        }
        builder.CloseElement();

        builder.OpenElement(50, "dt");
        builder.AddContent(52, T.X("Format"));
        builder.CloseElement();
        builder.OpenElement(53, "dd");
        builder.OpenElement(55, "strong");
        builder.AddContent(57, t.FormatLisible.Length > 0 ? t.FormatLisible : "—");
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(59, "dt");
        builder.AddContent(61, T.X("Tableau"));
        builder.CloseElement();
        builder.OpenElement(62, "dd");
        builder.AddContent(64, t.Type == "double"
            ? T.X("Double élimination (gagnants, perdants, grande finale)")
            : T.X("Élimination simple"));
        builder.CloseElement();

        builder.OpenElement(66, "dt");
        builder.AddContent(68, T.X("Inscriptions"));
        builder.CloseElement();
        builder.OpenElement(69, "dd");
        builder.AddContent(71, t.Portee == "org" ? T.X("Équipes de l'organisation") : T.X("Toutes les équipes"));
        // Droit is a token fee: zero or less reads as free. The region part is left out when it is
        // null or empty.
        builder.AddContent(72, t.Droit > 0 ? $" · {t.Droit} jetons" : T.X(" · gratuit"));
        builder.AddContent(73, string.IsNullOrEmpty(t.Region) ? "" : " · " + t.Region);
        builder.CloseElement();

        builder.OpenElement(75, "dt");
        builder.AddContent(77, T.X("Rangs"));
        builder.CloseElement();
        builder.OpenElement(78, "dd");
        // Missing rank bounds display as the full range IRON to CHALLENGER, as raw keys; NomPalier
        // is not applied here.
        builder.AddContent(80, t.PalierMin ?? "IRON");
        builder.AddMarkupContent(81, " à ");
        builder.AddContent(82, t.PalierMax ?? "CHALLENGER");
        builder.CloseElement();

        builder.OpenElement(84, "dt");
        builder.AddContent(86, T.X("Caméra"));
        builder.CloseElement();
        builder.OpenElement(87, "dd");
        builder.AddContent(89, t.Camera == "obligatoire" ? T.X("obligatoire à la vérification") : T.X("optionnelle"));
        builder.CloseElement();

        // A structured prize pool is an object with total and an optional places array. Each entry
        // must hold place, read with GetProperty, while montant, part and equipe fall back to "?"
        // or empty text.
        if (t.Cagnotte is { ValueKind: JsonValueKind.Object } cagnotte)
        {
            builder.OpenElement(90, "dt");
            builder.AddContent(92, T.X("Prize pool"));
            builder.CloseElement();
            builder.OpenElement(94, "dd");
            builder.AddContent(96, cagnotte.TryGetProperty("total", out var total) ? T.F("{0} jetons", total) : "—");
            if (cagnotte.TryGetProperty("places", out var placesCagnotte) && placesCagnotte.ValueKind == JsonValueKind.Array)
            {
                builder.OpenElement(97, "ul");
                builder.AddAttribute(98, "class", "places-cagnotte");
                foreach (var place in placesCagnotte.EnumerateArray())
                {
                    builder.OpenElement(100, "li");
                    builder.OpenElement(102, "strong");
                    builder.AddContent(104, T.F("Place {0}", place.GetProperty("place")));
                    builder.CloseElement();
                    builder.AddMarkupContent(105, " · ");
                    builder.AddContent(106, T.F("{0} jetons", place.TryGetProperty("montant", out var montant) ? (object)montant : "?"));
                    builder.AddMarkupContent(107, " ");
                    builder.AddContent(108, place.TryGetProperty("part", out var part) ? $" ({part} %)" : "");
                    builder.AddMarkupContent(109, " ");
                    // A winning team is shown only when equipe is present and EquipeVue can read
                    // it.
                    var gagnante = EquipeVue.Lire(place.TryGetProperty("equipe", out var equipe) ? (JsonElement?)equipe : null);
                    builder.AddContent(110, gagnante != null ? " — " + gagnante.Nom : "");
                    builder.CloseElement();
                }
                builder.CloseElement();
            }
            builder.CloseElement();
        }
        else if (Texte(t.Cagnotte) is { } cagnotteTexte)
        {
            builder.OpenElement(111, "dt");
            builder.AddContent(113, T.X("Prize pool"));
            builder.CloseElement();
            builder.OpenElement(114, "dd");
            builder.AddContent(116, cagnotteTexte);
            builder.CloseElement();
        }
        builder.CloseElement();

        if (!string.IsNullOrWhiteSpace(t.Description))
        {
            builder.OpenElement(117, "p");
            builder.AddContent(119, t.Description);
            builder.CloseElement();
        }

        RenduInscription(builder, t);

        builder.OpenElement(220, "p");
        builder.AddAttribute(221, "class", "sous-texte");
        builder.AddContent(223, T.X("Le capitaine inscrit son équipe active (Ma confrérie)."));
        builder.CloseElement();
        builder.CloseElement();

        // The hosting-fee reminder appears only for managers while Redevance reports Payee false;
        // a null Redevance shows nothing. The amount uses the fee's currency, defaulting to CAD.
        if (t.Redevance is { Payee: false } redevance && (t.Peut?.Gerer ?? false))
        {
            builder.OpenElement(224, "section");
            builder.AddAttribute(225, "class", "cadre rappel-adresse");
            builder.OpenElement(227, "strong");
            builder.AddContent(229, T.F("Redevance d'hébergement à payer : {0}", new Argent(redevance.Cents, redevance.Devise ?? "CAD")));
            builder.CloseElement();
            builder.OpenElement(231, "p");
            builder.AddAttribute(232, "class", "sous-texte");
            builder.AddContent(234, T.X("5 % des prix en argent, plus les taxes. Tant qu'elle n'est pas payée, le tournoi reste caché et fermé aux inscriptions ; il est annulé après 24 h."));
            builder.CloseElement();
            builder.OpenElement(236, "button");
            builder.AddAttribute(237, "class", "bouton");
            builder.AddAttribute(238, "type", "button");
            builder.AddAttribute(239, "disabled", Occupe);
            builder.AddAttribute(240, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, PayerRedevance));
            builder.AddContent(242, T.X("Payer la redevance"));
            builder.CloseElement();
            builder.CloseElement();
        }

        // The section appears when there is a fee schedule or at least one cash prize; each part
        // renders independently inside it.
        if (t.Bareme != null || t.PrixArgent is { Count: > 0 })
        {
            builder.OpenElement(243, "section");
            builder.AddAttribute(244, "class", "cadre");
            if (t.Bareme is { } bareme)
            {
                builder.OpenElement(246, "h2");
                builder.AddAttribute(247, "class", "titre");
                builder.AddContent(249, T.X("Droit d'inscription"));
                builder.CloseElement();
                builder.OpenElement(251, "p");
                // "rang" and any unrecognised kind both use bareme.Cents, 0 when missing;
                // "paliers" lists each tier below. The team-specific DroitArgent is appended for
                // every kind except "fixe", unknown kinds included.
                builder.AddContent(253, bareme.Sorte switch
                {
                    "rang" => T.F("Selon le rang de l'équipe : prix de base {0}, de ×0,85 (Fer) à ×1,15 (Challenger).", new Argent(bareme.Cents ?? 0, "CAD")),
                    "paliers" => T.X("Un prix par palier, selon le meilleur rang des joueurs principaux :"),
                    _ => T.F("{0} par équipe.", new Argent(bareme.Cents ?? 0, "CAD")),
                });
                builder.AddContent(254, t.DroitArgent != null && bareme.Sorte != "fixe"
                    ? " " + T.F("Pour ton équipe : {0}.", t.DroitArgent)
                    : "");
                builder.CloseElement();
                if (bareme.Sorte == "paliers")
                {
                    builder.OpenElement(255, "ul");
                    // A null tier list renders an empty list; tier bounds go through NomPalier for
                    // their display names.
                    foreach (var palier in bareme.Paliers ?? Array.Empty<PalierPrix>())
                    {
                        builder.OpenElement(257, "li");
                        builder.AddContent(259, T.F("{0} à {1} : {2}", NomPalier(palier.De), NomPalier(palier.A), new Argent(palier.Cents, "CAD")));
                        builder.CloseElement();
                    }
                    builder.CloseElement();
                }
            }
            if (t.PrixArgent is { Count: > 0 } prix)
            {
                builder.OpenElement(260, "h2");
                builder.AddAttribute(261, "class", "titre");
                builder.AddContent(263, T.X("Prix en argent"));
                builder.CloseElement();
                builder.OpenElement(265, "ul");
                // Prizes are sorted by Place whatever order the server sends, and amounts are
                // always formatted as CAD.
                foreach (var p in prix.OrderBy(p => p.Place))
                {
                    builder.OpenElement(267, "li");
                    builder.AddContent(269, T.F("Place {0}", p.Place));
                    builder.AddContent(270, " : ");
                    builder.OpenElement(271, "strong");
                    builder.AddContent(273, new Argent(p.Cents, "CAD"));
                    builder.CloseElement();
                    builder.CloseElement();
                }
                builder.CloseElement();
                builder.OpenElement(275, "p");
                builder.AddAttribute(276, "class", "sous-texte");
                builder.AddContent(278, T.X("Remis aux gagnants par l'organisation."));
                builder.CloseElement();
            }
            builder.CloseElement();
        }

        // The rules come before the registration conditions, and Paragraphes splits each one into
        // paragraphs on blank lines.
        if (!string.IsNullOrWhiteSpace(t.Conditions) || !string.IsNullOrWhiteSpace(t.Reglement))
        {
            builder.OpenElement(279, "section");
            builder.AddAttribute(280, "class", "cadre reglement-tournoi");
            if (!string.IsNullOrWhiteSpace(t.Reglement))
            {
                builder.OpenElement(282, "h2");
                builder.AddAttribute(283, "class", "titre");
                builder.AddContent(285, T.X("Règlement"));
                builder.CloseElement();
                foreach (var paragraphe in Paragraphes(t.Reglement))
                {
                    builder.OpenElement(286, "p");
                    builder.AddContent(288, paragraphe);
                    builder.CloseElement();
                }
            }
            if (!string.IsNullOrWhiteSpace(t.Conditions))
            {
                builder.OpenElement(289, "h2");
                builder.AddAttribute(290, "class", "titre");
                builder.AddContent(292, T.X("Conditions d'inscription"));
                builder.CloseElement();
                foreach (var paragraphe in Paragraphes(t.Conditions))
                {
                    builder.OpenElement(293, "p");
                    builder.AddContent(295, paragraphe);
                    builder.CloseElement();
                }
            }
            builder.CloseElement();
        }

        builder.OpenElement(296, "section");
        builder.AddAttribute(297, "class", "cadre");
        builder.OpenElement(299, "h2");
        builder.AddAttribute(300, "class", "titre");
        builder.AddContent(302, T.X("Les équipes"));
        builder.CloseElement();
        // After the empty-state paragraph an empty list element is still rendered.
        if (t.ListeEquipes.Count == 0)
        {
            builder.OpenElement(303, "p");
            builder.AddAttribute(304, "class", "vide");
            builder.AddContent(306, T.X("Aucune équipe inscrite pour l'instant."));
            builder.CloseElement();
        }
        builder.OpenElement(307, "ul");
        builder.AddAttribute(308, "class", "liste");
        foreach (var e in t.ListeEquipes)
        {
            builder.OpenElement(310, "li");
            builder.OpenElement(312, "span");
            builder.AddAttribute(313, "class", "liste-corps");
            builder.OpenComponent<Blason>(315);
            // A team without an Id gets Blason Id 0, and a "?" tag when Tag is missing.
            builder.AddComponentParameter(316, "Id", e.Id.GetValueOrDefault());
            builder.AddComponentParameter(317, "Tag", e.Tag ?? "?");
            builder.AddComponentParameter(318, "Logo", e.Logo);
            builder.AddComponentParameter(319, "Taille", 28);
            builder.CloseComponent();
            builder.AddContent(320, " ");
            builder.AddContent(321, e.Nom);
            builder.CloseElement();
            // Withdraw buttons need both the manage right and a team Id, since Retirer sends that
            // Id.
            if ((t.Peut?.Gerer ?? false) && e.Id is long equipeId)
            {
                builder.OpenElement(322, "button");
                builder.AddAttribute(323, "class", "lien-plume");
                builder.AddAttribute(324, "type", "button");
                builder.AddAttribute(325, "disabled", Occupe);
                builder.AddAttribute(326, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Retirer(equipeId, e.Nom)));
                builder.AddContent(328, T.X("Retirer"));
                builder.CloseElement();
            }
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
    }

    // Les boutons d'inscription et la confirmation qui les suit
    private void RenduInscription(RenderTreeBuilder builder, TournoiOrg t)
    {
        builder.OpenElement(120, "div");
        builder.AddAttribute(121, "class", "ligne-actions");
        // Only an explicit true counts as registered; null falls through to the register branch.
        if (t.MonEquipeInscrite == true)
        {
            builder.OpenElement(123, "span");
            builder.AddAttribute(124, "class", "etiquette vert");
            builder.AddContent(126, T.F("{0} est inscrite", NomEquipe));
            builder.CloseElement();
            // Withdrawal reuses the Inscrire right and calls Inscrire(false) directly, with no
            // confirmation step.
            if (t.Peut?.Inscrire ?? false)
            {
                builder.OpenElement(127, "button");
                builder.AddAttribute(128, "class", "bouton-plume");
                builder.AddAttribute(129, "type", "button");
                builder.AddAttribute(130, "disabled", Occupe);
                builder.AddAttribute(131, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Inscrire(false)));
                builder.AddContent(133, T.F("Retirer {0}", NomEquipe));
                builder.CloseElement();
            }
        }
        else if ((t.Peut?.Inscrire ?? false) && !_confirmerInscription)
        {
            builder.OpenElement(134, "button");
            builder.AddAttribute(135, "class", "bouton");
            builder.AddAttribute(136, "type", "button");
            builder.AddAttribute(137, "disabled", Occupe);
            builder.AddAttribute(138, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { _confirmerInscription = true; }));
            builder.OpenElement(140, "span");
            builder.AddAttribute(141, "class", "cire");
            builder.OpenComponent<Icone>(143);
            builder.AddComponentParameter(144, "Nom", "plume");
            builder.AddComponentParameter(145, "Taille", 24);
            builder.CloseComponent();
            builder.CloseElement();
            builder.AddContent(146, t.DroitArgent != null
                ? T.F("Payer et inscrire · {0}", t.DroitArgent)
                : T.F("Inscrire {0}", NomEquipe));
            builder.CloseElement();
        }
        builder.CloseElement();

        // Nothing more is drawn while the confirmation is closed. The same holds once the team is
        // registered, even if _confirmerInscription is still set.
        if (!_confirmerInscription || t.MonEquipeInscrite == true)
        {
            return;
        }

        // Acceptance is required only when the tournament has conditions or rules, the same test
        // RenduFiche uses to show them.
        var aConditions = !string.IsNullOrWhiteSpace(t.Conditions) || !string.IsNullOrWhiteSpace(t.Reglement);

        builder.OpenElement(147, "div");
        builder.AddAttribute(148, "class", "confirmation-inscription");
        builder.OpenElement(150, "p");
        builder.AddContent(152, T.X("Tu vas inscrire"));
        builder.AddContent(153, " ");
        builder.OpenElement(154, "strong");
        builder.AddContent(156, NomEquipe);
        builder.CloseElement();
        builder.AddContent(157, " ");
        builder.AddContent(158, T.F("à « {0} ».", t.Nom));
        builder.AddMarkupContent(159, " ");
        builder.AddContent(160, T.X("C'est ton équipe active : pour en inscrire une autre, change-la dans"));
        builder.AddContent(161, " ");
        builder.OpenElement(162, "a");
        builder.AddAttribute(163, "href", "confrerie");
        builder.AddContent(165, T.X("Ma confrérie"));
        builder.CloseElement();
        builder.AddContent(166, ".");
        builder.CloseElement();

        // Roster check: 3 titulaires shows the warning with 3 of 5, 5 or more shows the complete
        // note, and a null count shows neither. The warning does not disable the confirm button.
        if (Titulaires is int titulaires && titulaires < JoueursRequis)
        {
            builder.OpenElement(167, "p");
            builder.AddAttribute(168, "class", "avertissement");
            builder.AddMarkupContent(170, "⚠ ");
            builder.AddContent(171, T.F("{0} n'a que {1} joueur(s) principal(aux) sur {2}.", NomEquipe, titulaires, JoueursRequis));
            builder.AddMarkupContent(172, " ");
            builder.AddContent(173, T.F("Il faut {0} joueurs principaux pour jouer : complète ton effectif dans", JoueursRequis));
            builder.AddContent(174, " ");
            builder.OpenElement(175, "a");
            builder.AddAttribute(176, "href", "confrerie");
            builder.AddContent(178, T.X("Ma confrérie"));
            builder.CloseElement();
            builder.AddContent(179, " ");
            builder.AddContent(180, T.X(""));
            builder.CloseElement();
        }
        else if (Titulaires is int complet)
        {
            builder.OpenElement(181, "p");
            builder.AddAttribute(182, "class", "sous-texte");
            builder.AddContent(184, T.F("Effectif complet : {0} joueurs principaux.", complet));
            builder.CloseElement();
        }

        if (t.DroitArgent is { } droit)
        {
            builder.OpenElement(185, "p");
            builder.AddContent(187, T.F("Droit d'inscription : {0}, payé par carte sur la page sécurisée de Stripe. Remboursé tout seul si l'équipe se retire, est retirée ou si le tournoi est annulé.", droit));
            builder.CloseElement();
        }

        // Manual two-way binding: checked is formatted from _accepte, onchange writes it back
        // through CreateBinder, and SetUpdatesAttributeName keeps the DOM state in step.
        if (aConditions)
        {
            builder.OpenElement(188, "label");
            builder.AddAttribute(189, "class", "case");
            builder.OpenElement(191, "input");
            builder.AddAttribute(192, "type", "checkbox");
            builder.AddAttribute(193, "checked", BindConverter.FormatValue(_accepte));
            builder.AddAttribute(194, "onchange", EventCallback.Factory.CreateBinder(this, (bool v) => _accepte = v, _accepte));
            builder.SetUpdatesAttributeName("checked");
            builder.CloseElement();
            builder.AddContent(196, T.X("J'ai lu et j'accepte les conditions et le règlement de ce tournoi."));
            builder.CloseElement();
        }

        builder.OpenElement(197, "div");
        builder.AddAttribute(198, "class", "ligne-actions");
        builder.OpenElement(200, "button");
        builder.AddAttribute(201, "class", "bouton");
        builder.AddAttribute(202, "type", "button");
        // Precedence gives Occupe || (!_accepte && aConditions): being busy always disables the
        // button; otherwise it is disabled only when rules exist and are not accepted.
        builder.AddAttribute(203, "disabled", Occupe || !_accepte && aConditions);
        builder.AddAttribute(204, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Inscrire(true)));
        builder.OpenElement(206, "span");
        builder.AddAttribute(207, "class", "cire");
        builder.OpenComponent<Icone>(209);
        builder.AddComponentParameter(210, "Nom", "plume");
        builder.AddComponentParameter(211, "Taille", 24);
        builder.CloseComponent();
        builder.CloseElement();
        builder.AddContent(212, t.DroitArgent != null
            ? T.F("Payer {0} et inscrire {1}", t.DroitArgent, NomEquipe)
            : T.F("Confirmer l'inscription de {0}", NomEquipe));
        builder.CloseElement();
        builder.AddMarkupContent(213, " ");
        builder.OpenElement(214, "button");
        builder.AddAttribute(215, "class", "bouton-plume");
        builder.AddAttribute(216, "type", "button");
        builder.AddAttribute(217, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { _confirmerInscription = false; }));
        builder.AddContent(219, T.X("Annuler"));
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
    }

    // Le code Riot du match choisi, pour le gérant ou les joueurs des deux équipes
    private void RenduCodeDuMatch(RenderTreeBuilder builder, TournoiOrg t)
    {
        // Shown only for a chosen match with no winner at all, where any non-null Gagnant hides
        // it, and with both teams readable by EquipeVue.
        if (_match is not { } choisi || choisi.Gagnant is not null
            || EquipeVue.Lire(choisi.A) is not { } equipeA || EquipeVue.Lire(choisi.B) is not { } equipeB)
        {
            return;
        }
        // Only managers, or users whose active team plays this match, see it; others get nothing
        // even if _match is set.
        if (!(t.Peut?.Gerer ?? false) && !MonEquipeJoue(choisi))
        {
            return;
        }

        builder.OpenElement(329, "section");
        builder.AddAttribute(330, "class", "cadre");
        builder.OpenElement(332, "h2");
        builder.AddAttribute(333, "class", "titre");
        builder.AddContent(335, T.F("{0} contre {1}", equipeA.Nom, equipeB.Nom));
        builder.CloseElement();
        // A code taken during this session overrides the match's stored code, so it shows before
        // any reload.
        var code = _codePris ?? choisi.Code;
        if (!string.IsNullOrEmpty(code))
        {
            builder.OpenComponent<EntreeTournoi>(336);
            builder.AddComponentParameter(337, "Code", code);
            builder.AddComponentParameter(338, "Cote", "");
            builder.CloseComponent();
        }
        else
        {
            builder.OpenElement(339, "button");
            builder.AddAttribute(340, "class", "bouton");
            builder.AddAttribute(341, "type", "button");
            builder.AddAttribute(342, "disabled", Occupe);
            builder.AddAttribute(343, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => PrendreCode(choisi)));
            builder.OpenElement(345, "span");
            builder.AddAttribute(346, "class", "cire");
            builder.OpenComponent<Icone>(348);
            builder.AddComponentParameter(349, "Nom", "epees");
            builder.AddComponentParameter(350, "Taille", 24);
            builder.CloseComponent();
            builder.CloseElement();
            builder.AddContent(351, T.X("Prendre le code Riot"));
            builder.CloseElement();
            builder.OpenElement(353, "p");
            builder.AddAttribute(354, "class", "sous-texte");
            builder.AddContent(356, T.X("Le code n'est remis que s'il fonctionne maintenant : tournoi lancé, deux équipes connues, un joueur au Riot vérifié par équipe."));
            builder.CloseElement();
        }
        builder.CloseElement();
    }

    // Le tableau, tour par tour, séparé en gagnants / perdants / grande finale
    private void RenduTableau(RenderTreeBuilder builder, TournoiOrg t)
    {
        builder.OpenElement(357, "section");
        builder.AddAttribute(358, "class", "cadre");
        builder.OpenElement(360, "h2");
        builder.AddAttribute(361, "class", "titre");
        builder.AddContent(363, T.X("Le tableau"));
        builder.CloseElement();

        // With no rounds yet the section is closed here before returning, which keeps the element
        // stack balanced.
        if (t.Tableau is not { Count: > 0 } tableau)
        {
            builder.OpenElement(364, "p");
            builder.AddAttribute(365, "class", "vide");
            builder.AddContent(367, T.X("Le tableau se dessine au lancement du tournoi."));
            builder.CloseElement();
            builder.CloseElement();
            return;
        }

        // Matches from every round are flattened and regrouped by the bracket kind from Sorte: 0
        // winners, 1 losers, 2 grand final, drawn in that order.
        foreach (var groupe in tableau.SelectMany(x => x).GroupBy(m => Sorte(m.Sorte)).OrderBy(g => g.Key))
        {
            // Subheadings appear only when the raw Sorte strings differ, compared before mapping.
            // For example, "l" and "lb" together count as two values although both map to 1, and
            // when all matches share one value no subheading is drawn.
            if (tableau.SelectMany(x => x).Select(m => m.Sorte).Distinct().Count() > 1)
            {
                builder.OpenElement(368, "h3");
                builder.AddAttribute(369, "class", "sous-titre");
                builder.AddContent(371, groupe.Key switch
                {
                    1 => T.X("Tableau des perdants"),
                    2 => T.X("Grande finale"),
                    _ => T.X("Tableau des gagnants"),
                });
                builder.CloseElement();
            }
            // Within a group, columns follow ascending Tour, but titles use the column position (i
            // + 1), not the Tour value.
            var tours = groupe.GroupBy(m => m.Tour).OrderBy(x => x.Key).ToList();
            builder.OpenElement(372, "div");
            builder.AddAttribute(373, "class", "tableau-defilant");
            builder.OpenElement(375, "div");
            builder.AddAttribute(376, "class", "arbre");
            for (var i = 0; i < tours.Count; i++)
            {
                var tour = tours[i];
                builder.OpenElement(378, "div");
                builder.AddAttribute(379, "class", "arbre-tour");
                builder.OpenElement(381, "p");
                builder.AddAttribute(382, "class", "arbre-titre");
                // "Finale" is used only in a single-elimination winners bracket, for the last
                // column when it holds one match and there is more than one column. Columns of 4,
                // 2 and 1 matches therefore read Tour 1, Tour 2, Finale.
                builder.AddContent(384, groupe.Key == 2
                    ? T.X("Grande finale")
                    : groupe.Key == 0 && i == tours.Count - 1 && tour.Count() == 1 && tours.Count > 1 && !EstDouble
                        ? T.X("Finale")
                        : T.F("Tour {0}", i + 1));
                builder.CloseElement();
                foreach (var m in tour.OrderBy(m => m.Idx))
                {
                    RenduMatch(builder, m);
                }
                builder.CloseElement();
            }
            // The champion column follows the grand final in double elimination, or the winners
            // bracket in single elimination, and only when Championne is readable.
            if ((groupe.Key == 2 || !EstDouble) && EquipeVue.Lire(t.Championne) is { } championne)
            {
                builder.OpenElement(410, "div");
                builder.AddAttribute(411, "class", "arbre-tour");
                builder.OpenElement(413, "p");
                builder.AddAttribute(414, "class", "arbre-titre");
                builder.AddContent(416, T.X("Victrix"));
                builder.CloseElement();
                builder.OpenElement(418, "div");
                builder.AddAttribute(419, "class", "arbre-championne");
                builder.OpenComponent<Blason>(421);
                builder.AddComponentParameter(422, "Id", championne.Id.GetValueOrDefault());
                builder.AddComponentParameter(423, "Tag", championne.Tag ?? "?");
                builder.AddComponentParameter(424, "Logo", championne.Logo);
                builder.AddComponentParameter(425, "Taille", 54);
                builder.CloseComponent();
                builder.OpenElement(426, "strong");
                builder.AddContent(428, championne.Nom);
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.CloseElement();
        }
        builder.CloseElement();
    }

    /// <summary>
    /// Draws one match card; clicking it calls Choisir, which ignores users who may not pick it.
    /// The card gets the "choisi" class when it equals _match, which ChargerAsync keeps pointing
    /// into the current tableau.
    /// </summary>
    private void RenduMatch(RenderTreeBuilder builder, MatchTournoiOrg m)
    {
        var gagnant = EquipeVue.Lire(m.Gagnant);
        builder.OpenElement(385, "div");
        builder.AddAttribute(386, "class", "arbre-match " + (m == _match ? "choisi" : ""));
        builder.AddAttribute(387, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { Choisir(m); }));
        foreach (var (equipe, cote) in new[] { (EquipeVue.Lire(m.A), "a"), (EquipeVue.Lire(m.B), "b") })
        {
            // A side is marked as winner by Id when the winner has one, otherwise by name. A
            // winner with Nom "X" and no Id marks the side whose Nom is "X".
            var aGagne = gagnant != null && equipe != null
                && (gagnant.Id is null ? gagnant.Nom == equipe.Nom : gagnant.Id == equipe.Id);
            builder.OpenElement(389, "div");
            builder.AddAttribute(390, "class", "arbre-equipe " + (aGagne ? "gagnant" : ""));
            if (equipe != null)
            {
                builder.OpenComponent<Blason>(392);
                builder.AddComponentParameter(393, "Id", equipe.Id.GetValueOrDefault());
                builder.AddComponentParameter(394, "Tag", equipe.Tag ?? "?");
                builder.AddComponentParameter(395, "Logo", equipe.Logo);
                builder.AddComponentParameter(396, "Taille", 22);
                builder.CloseComponent();
                builder.AddMarkupContent(397, " ");
                builder.OpenElement(398, "span");
                builder.AddContent(400, equipe.Nom);
                builder.CloseElement();
            }
            else
            {
                builder.OpenElement(401, "span");
                builder.AddAttribute(402, "class", "sous-texte");
                // An empty B side of an exempt match reads as exempted; every other empty side
                // reads as still to come.
                builder.AddContent(404, m.Exempt == true && cote == "b" ? T.X("exempté") : T.X("à venir"));
                builder.CloseElement();
            }
            builder.CloseElement();
        }
        // The info line appears if either the time or the code is set.
        if (m.Heure != null || m.Code != null)
        {
            builder.OpenElement(405, "div");
            builder.AddAttribute(406, "class", "arbre-infos");
            builder.AddContent(408, m.Heure);
            builder.AddContent(409, m.Code != null ? " · code " + m.Code : "");
            builder.CloseElement();
        }
        builder.CloseElement();
    }

    // Le panneau du propriétaire : lancer, remettre les prix, annuler, régler, saisir les matchs
    private void RenduPanneau(RenderTreeBuilder builder)
    {
        builder.OpenElement(429, "section");
        builder.AddAttribute(430, "class", "cadre panneau-proprietaire");
        builder.OpenElement(432, "h2");
        builder.AddAttribute(433, "class", "titre");
        builder.AddContent(435, T.X("Panneau du propriétaire"));
        builder.CloseElement();

        builder.OpenElement(437, "div");
        builder.AddAttribute(438, "class", "ligne-actions");
        builder.OpenElement(440, "button");
        builder.AddAttribute(441, "class", "bouton");
        builder.AddAttribute(442, "type", "button");
        builder.AddAttribute(443, "disabled", Occupe);
        // Launch, prize pool payout and cancel all go through Action and reload on success; these
        // buttons are enabled whatever the tournament state, except while busy.
        builder.AddAttribute(444, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Action("lancer", null, T.X("Le tournoi est lancé : le tableau est tiré."))));
        builder.OpenElement(446, "span");
        builder.AddAttribute(447, "class", "cire");
        builder.OpenComponent<Icone>(449);
        builder.AddComponentParameter(450, "Nom", "epees");
        builder.AddComponentParameter(451, "Taille", 24);
        builder.CloseComponent();
        builder.CloseElement();
        builder.AddContent(452, T.X("Lancer"));
        builder.CloseElement();
        builder.AddMarkupContent(453, " ");
        builder.OpenElement(454, "button");
        builder.AddAttribute(455, "class", "bouton-plume");
        builder.AddAttribute(456, "type", "button");
        builder.AddAttribute(457, "disabled", Occupe);
        builder.AddAttribute(458, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Action("cagnotte", null, T.X("Le prize pool est remis."))));
        builder.AddContent(460, T.X("Remettre le prize pool"));
        builder.CloseElement();
        builder.AddMarkupContent(461, " ");
        builder.OpenElement(462, "button");
        builder.AddAttribute(463, "class", "bouton-plume danger");
        builder.AddAttribute(464, "type", "button");
        builder.AddAttribute(465, "disabled", Occupe);
        builder.AddAttribute(466, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Annuler));
        builder.AddContent(468, _confirmerAnnulation ? T.X("Confirmer l'annulation") : T.X("Annuler le tournoi"));
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(470, "details");
        builder.AddAttribute(471, "class", "reglages-tournoi");
        // ontoggle fires on both opening and closing, but OuvrirReglages acts only on the first
        // call.
        builder.AddAttribute(472, "ontoggle", EventCallback.Factory.Create<EventArgs>(this, OuvrirReglages));
        builder.OpenElement(474, "summary");
        builder.AddContent(476, T.X("Réglages du tournoi"));
        builder.CloseElement();
        builder.OpenElement(478, "div");
        builder.AddAttribute(479, "class", "grille-2 sur-mesure");

        builder.OpenElement(481, "label");
        builder.AddAttribute(482, "class", "champ");
        builder.OpenElement(484, "span");
        builder.AddContent(486, T.X("Appariement"));
        builder.CloseElement();
        builder.AddMarkupContent(487, " ");
        builder.OpenElement(488, "select");
        builder.AddAttribute(489, "value", BindConverter.FormatValue(_appariement));
        // The same manual binding pattern as the checkbox, here on the value attribute.
        builder.AddAttribute(490, "onchange", EventCallback.Factory.CreateBinder(this, (string v) => _appariement = v, _appariement));
        builder.SetUpdatesAttributeName("value");
        builder.OpenElement(492, "option");
        builder.AddAttribute(493, "value", "hasard");
        builder.AddContent(495, T.X("Au hasard"));
        builder.CloseElement();
        builder.OpenElement(497, "option");
        builder.AddAttribute(498, "value", "points");
        builder.AddContent(500, T.X("Par points de rang (têtes de série)"));
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();

        if (_modeles.Count > 0)
        {
            builder.OpenElement(501, "label");
            builder.AddAttribute(502, "class", "champ");
            builder.OpenElement(504, "span");
            builder.AddContent(506, T.X("Pointage"));
            builder.CloseElement();
            builder.AddMarkupContent(507, " ");
            builder.OpenElement(508, "select");
            builder.AddAttribute(509, "value", BindConverter.FormatValue(_modele));
            builder.AddAttribute(510, "onchange", EventCallback.Factory.CreateBinder(this, (string v) => _modele = v, _modele));
            builder.SetUpdatesAttributeName("value");
            foreach (var modele in _modeles)
            {
                builder.OpenElement(512, "option");
                builder.AddAttribute(513, "value", modele.Cle);
                builder.AddContent(515, modele.Nom);
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.CloseElement();
        }

        builder.OpenElement(516, "label");
        builder.AddAttribute(517, "class", "champ");
        builder.OpenElement(519, "span");
        builder.AddContent(521, T.X("1re place (%)"));
        builder.CloseElement();
        builder.OpenElement(522, "input");
        builder.AddAttribute(523, "type", "number");
        builder.AddAttribute(524, "min", "0");
        builder.AddAttribute(525, "max", "100");
        builder.AddAttribute(526, "step", "0.5");
        // Invariant culture formats and parses with a dot, so 7.5 round-trips through the number
        // input whatever the user's culture.
        builder.AddAttribute(527, "value", BindConverter.FormatValue(_p1, CultureInfo.InvariantCulture));
        builder.AddAttribute(528, "onchange", EventCallback.Factory.CreateBinder(this, (double v) => _p1 = v, _p1, CultureInfo.InvariantCulture));
        builder.SetUpdatesAttributeName("value");
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(531, "label");
        builder.AddAttribute(532, "class", "champ");
        builder.OpenElement(534, "span");
        builder.AddContent(536, T.X("2e place (%)"));
        builder.CloseElement();
        builder.OpenElement(537, "input");
        builder.AddAttribute(538, "type", "number");
        builder.AddAttribute(539, "min", "0");
        builder.AddAttribute(540, "max", "100");
        builder.AddAttribute(541, "step", "0.5");
        builder.AddAttribute(542, "value", BindConverter.FormatValue(_p2, CultureInfo.InvariantCulture));
        builder.AddAttribute(543, "onchange", EventCallback.Factory.CreateBinder(this, (double v) => _p2 = v, _p2, CultureInfo.InvariantCulture));
        builder.SetUpdatesAttributeName("value");
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(546, "label");
        builder.AddAttribute(547, "class", "champ");
        builder.OpenElement(549, "span");
        builder.AddContent(551, T.X("3e et 4e places (% chacune)"));
        builder.CloseElement();
        builder.OpenElement(552, "input");
        builder.AddAttribute(553, "type", "number");
        builder.AddAttribute(554, "min", "0");
        // A maximum of 50 keeps twice this share, paid to both 3rd and 4th, within 100 on its own.
        builder.AddAttribute(555, "max", "50");
        builder.AddAttribute(556, "step", "0.5");
        builder.AddAttribute(557, "value", BindConverter.FormatValue(_p34, CultureInfo.InvariantCulture));
        builder.AddAttribute(558, "onchange", EventCallback.Factory.CreateBinder(this, (double v) => _p34 = v, _p34, CultureInfo.InvariantCulture));
        builder.SetUpdatesAttributeName("value");
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();

        // The split must satisfy p1 + p2 + 2 × p34 ≤ 100. For example, 65 + 25 + 2 × 7.5 = 105
        // shows the warning and disables saving, while the defaults give exactly 100 and pass.
        var partageTropGrand = _p1 + _p2 + 2 * _p34 > 100;
        if (partageTropGrand)
        {
            builder.OpenElement(560, "p");
            builder.AddAttribute(561, "class", "avertissement");
            builder.AddMarkupContent(563, "⚠ ");
            builder.AddContent(564, T.X("Le total dépasse 100 %."));
            builder.CloseElement();
        }
        builder.OpenElement(565, "p");
        builder.AddAttribute(566, "class", "sous-texte");
        builder.AddContent(568, T.X("Possible tant que les inscriptions sont ouvertes. Moins de 8 équipes : seules les places 1 et 2 sont payées."));
        builder.CloseElement();
        builder.OpenElement(570, "button");
        builder.AddAttribute(571, "class", "bouton-plume");
        builder.AddAttribute(572, "type", "button");
        builder.AddAttribute(573, "disabled", Occupe || partageTropGrand);
        builder.AddAttribute(574, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, EnregistrerReglages));
        builder.AddContent(576, T.X("Enregistrer les réglages"));
        builder.CloseElement();
        builder.CloseElement();

        // Match editor for the chosen match; since this whole panel is manager-only, players who
        // pick a match see only the code section.
        if (_match is { } m)
        {
            var equipeA = EquipeVue.Lire(m.A);
            var equipeB = EquipeVue.Lire(m.B);
            builder.OpenElement(577, "h3");
            builder.AddAttribute(578, "class", "sous-titre");
            // Idx is shown 1-based while Tour is shown as stored, so this header can differ from
            // the bracket column title, which counts positions.
            builder.AddContent(580, T.F("Match {0} du tour {1}", m.Idx + 1, m.Tour));
            builder.AddContent(581, Sorte(m.Sorte) switch
            {
                1 => T.X(" (perdants)"),
                2 => T.X(" (grande finale)"),
                _ => "",
            });
            builder.CloseElement();

            builder.OpenElement(583, "div");
            builder.AddAttribute(584, "class", "ligne-actions");
            // One victory button per side that has an Id; sides that are empty or have no Id get
            // none.
            foreach (var e in new[] { equipeA, equipeB })
            {
                if (e?.Id is long equipeId)
                {
                    builder.OpenElement(586, "button");
                    builder.AddAttribute(587, "class", "bouton-plume");
                    builder.AddAttribute(588, "type", "button");
                    builder.AddAttribute(589, "disabled", Occupe);
                    builder.AddAttribute(590, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Gagnant(m, equipeId, e.Nom)));
                    builder.AddContent(592, T.F("Victoire de {0}", e.Nom));
                    builder.CloseElement();
                }
            }
            builder.CloseElement();

            builder.OpenElement(594, "div");
            builder.AddAttribute(595, "class", "formulaire ligne-match");
            builder.OpenElement(597, "label");
            builder.AddAttribute(598, "class", "champ");
            builder.OpenElement(600, "span");
            builder.AddContent(602, T.X("Heure"));
            builder.CloseElement();
            builder.OpenElement(603, "input");
            builder.AddAttribute(604, "placeholder", T.X(""));
            builder.AddAttribute(605, "value", BindConverter.FormatValue(_heure));
            builder.AddAttribute(606, "onchange", EventCallback.Factory.CreateBinder(this, (string v) => _heure = v, _heure));
            builder.SetUpdatesAttributeName("value");
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(608, " ");
            builder.OpenElement(609, "label");
            builder.AddAttribute(610, "class", "champ");
            builder.OpenElement(612, "span");
            builder.AddContent(614, T.X("Code de tournoi"));
            builder.CloseElement();
            builder.OpenElement(615, "input");
            builder.AddAttribute(616, "placeholder", T.X("Code Riot du match"));
            builder.AddAttribute(617, "value", BindConverter.FormatValue(_code));
            builder.AddAttribute(618, "onchange", EventCallback.Factory.CreateBinder(this, (string v) => _code = v, _code));
            builder.SetUpdatesAttributeName("value");
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(620, " ");
            builder.OpenElement(621, "button");
            builder.AddAttribute(622, "class", "bouton-plume");
            builder.AddAttribute(623, "type", "button");
            builder.AddAttribute(624, "disabled", Occupe);
            // Saves the time and code typed above; empty fields are sent as empty strings.
            builder.AddAttribute(625, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Match(m)));
            builder.AddContent(627, T.X("Enregistrer le match"));
            builder.CloseElement();
            builder.CloseElement();

            // Le code Riot ne se crée que pour deux équipes connues, tant que le match n'a pas de vainqueur
            if (equipeA?.Id is not null && equipeB?.Id is not null
                && m.Gagnant is not { ValueKind: JsonValueKind.Object or JsonValueKind.Number })
            {
                // A Gagnant that is absent, JSON null or a string still counts as no winner for
                // this button.
                builder.OpenElement(628, "div");
                builder.AddAttribute(629, "class", "ligne-actions");
                builder.OpenElement(631, "button");
                builder.AddAttribute(632, "class", "bouton");
                builder.AddAttribute(633, "type", "button");
                builder.AddAttribute(634, "disabled", Occupe);
                builder.AddAttribute(635, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => CodeRiot(m)));
                builder.OpenElement(637, "span");
                builder.AddAttribute(638, "class", "cire cire-or");
                builder.OpenComponent<Icone>(640);
                builder.AddComponentParameter(641, "Nom", "cle");
                builder.AddComponentParameter(642, "Taille", 24);
                builder.CloseComponent();
                builder.CloseElement();
                builder.AddContent(643, T.X("Code Riot"));
                builder.CloseElement();
                builder.AddMarkupContent(644, " ");
                builder.OpenElement(645, "span");
                builder.AddAttribute(646, "class", "sous-texte");
                builder.AddContent(648, T.X("Crée le code de tournoi Riot de ce match et l'envoie aux joueurs ; le résultat s'inscrit tout seul."));
                builder.CloseElement();
                builder.CloseElement();
            }
        }
        else
        {
            builder.OpenElement(649, "p");
            builder.AddAttribute(650, "class", "sous-texte");
            builder.AddContent(652, T.X("Clique un match du tableau pour donner le vainqueur, l'heure ou le code."));
            builder.CloseElement();
        }
        builder.CloseElement();
    }

    /// <summary>
    /// Loads the roster first, then the tournament, then re-finds the chosen match. The roster is
    /// refetched only when the active team differs from the loaded one; a null _monEquipe compares
    /// unequal, so after a failed fetch every load tries again. An ApiErreur there only hides the
    /// roster check, while TournoiOrgAsync is not caught here.
    /// </summary>
    protected override async Task ChargerAsync()
    {
        // L'effectif de l'équipe active, si l'utilisateur en a une
        if (Moi?.EquipeActive is { } equipe && _monEquipe?.Equipe.Id != equipe.Id)
        {
            try { _monEquipe = await Api.GestionEquipeAsync(equipe.Id); }
            catch (ApiErreur) { _monEquipe = null; }
        }
        _t = await Api.TournoiOrgAsync(Id);
        if (_match is not null)
        {
            // The reloaded tableau holds new instances, so the old selection is looked up by Tour,
            // Idx and Sorte. If Tableau is null or the match is gone, _match becomes null; the !
            // only silences nullability checking.
            _match = _t.Tableau?.SelectMany(x => x)
                .FirstOrDefault(x => x.Tour == _match.Tour && x.Idx == _match.Idx && x.Sorte == _match.Sorte)!;
        }
    }

    /// <summary>
    /// Matching ignores case, so "LB" lowers to "lb" and maps to 1. Null and any unlisted value map
    /// to 0.
    /// </summary>
    private static int Sorte(string? s) => s?.ToLowerInvariant() switch
    {
        "l" or "perdants" or "lb" => 1,          // tableau des perdants (double élim.)
        "gf" or "finale" or "grande_finale" => 2, // grande finale (double élim.)
        _ => 0,                                   // tableau des gagnants
    };

    /// <summary>
    /// True for a "double" tournament, or as soon as any match carries a losers or grand-final
    /// kind, whatever Type says.
    /// </summary>
    private bool EstDouble =>
        _t?.Type == "double" || (_t?.Tableau?.SelectMany(x => x).Any(m => Sorte(m.Sorte) > 0) ?? false);

    // Le résumé du tournoi sous son titre : format, début, serveur
    private static string SousTitre(TournoiOrg t) =>
        t.FormatLisible
        + (t.FormatLisible.Length > 0 ? " · " : "")
        + (t.DebutLe?.ToString("dddd d MMMM yyyy, HH:mm") ?? t.Debut)
        + (t.Serveur is null ? "" : " · " + T.F("serveur {0}", t.Serveur.ToUpperInvariant()));

    // La cagnotte peut arriver sous plusieurs formes selon le tournoi
    private static string? Texte(JsonElement? e) => e?.ValueKind switch
    {
        JsonValueKind.String => e.Value.GetString(),
        JsonValueKind.Number => T.F("{0} jetons", e.Value),
        JsonValueKind.Object => e.Value.TryGetProperty("total", out var t) ? $"{t} jetons" : e.Value.ToString(),
        _ => null,
    };

    // L'équipe active de l'utilisateur est l'une des deux du match
    private bool MonEquipeJoue(MatchTournoiOrg m) =>
        Moi?.EquipeActive is { } mienne && (EquipeVue.Lire(m.A)?.Id == mienne.Id || EquipeVue.Lire(m.B)?.Id == mienne.Id);

    // Les champs du match s'ouvrent sur ce qui est déjà saisi ; un joueur des deux équipes le choisit pour son code
    private void Choisir(MatchTournoiOrg m)
    {
        // Non-managers may pick only matches their active team plays; other clicks change nothing.
        if (_t?.Peut?.Gerer != true && !MonEquipeJoue(m))
        {
            return;
        }
        _match = m;
        // Clearing this keeps a code taken for the previous match from showing on the new one.
        _codePris = null;
        // The fields open on the saved values, or empty when there are none.
        _heure = m.Heure ?? "";
        _code = m.Code ?? "";
    }

    // Après une modification, on recharge le tableau sans passer par le cache du réseau
    private async Task Recharger()
    {
        // ForcerReseau returns a scope that is disposed when this method ends, so only this reload
        // bypasses the cache. EnregistrerReglages calls RechargerAsync directly, outside such a
        // scope.
        using var _ = ApiBriberixHttp.ForcerReseau();
        await RechargerAsync();
    }

    /// <summary>
    /// Display names for rank keys, used by the tier price list. Unknown keys come back unchanged,
    /// and matching is case-sensitive, unlike Sorte.
    /// </summary>
    private static string NomPalier(string p) => p switch
    {
        "IRON" => T.X("Fer"),         "BRONZE" => T.X("Bronze"),   "SILVER" => T.X("Argent"),
        "GOLD" => T.X("Or"),          "PLATINUM" => T.X("Platine"),
        "EMERALD" => T.X("Émeraude"), "DIAMOND" => T.X("Diamant"),
        "MASTER" => T.X("Maître"),    "GRANDMASTER" => T.X("Grand maître"),
        "CHALLENGER" => T.X("Challenger"), _ => p,
    };

    // La redevance d'hébergement : tant qu'elle n'est pas payée le tournoi reste
    // caché et fermé aux inscriptions. Le paiement passe par Stripe
    private async Task PayerRedevance()
    {
        ResultatAchat? paiement = null;
        // paiement is assigned inside the lambda passed to Agir; when Agir returns false the
        // method stops here.
        if (!await Agir(async () => paiement = await Api.PayerRedevanceTournoiAsync(Id)))
        {
            return;
        }
        // A null result, or a URL that is relative or unparsable, fails this check and takes the
        // error path; only an absolute URL accepted by PagesStripe.EstPaiement is opened.
        if (Uri.TryCreate(paiement?.Url, UriKind.Absolute, out var address) && PagesStripe.EstPaiement(address))
        {
            Info = T.X("La redevance s'ouvre (connecté au site, puis Stripe). Une fois payée, ton tournoi est publié : reviens ici, tout sera relu.");
            await Site.OuvrirPuisAsync($"/tournoi/{Id}", address);
        }
        else
        {
            // The refused address is logged with a context label, and the user gets only the
            // generic message.
            Journal.Noter(new InvalidOperationException("Adresse de paiement refusée (pas checkout.stripe.com)."), "Redevance d'un tournoi");
            Erreur = T.X("Le paiement n'a pas pu s'ouvrir en toute sécurité. Réessaie plus tard ou écris au support.");
        }
    }

    // Afficher un règlement ou des conditions sur plusieurs paragraphes
    private static IEnumerable<string> Paragraphes(string texte) =>
        (texte ?? "").Replace("\r\n", "\n")
            .Split("\n\n", StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);

    // Inscrire l'équipe active, ou la retirer. On recharge le tournoi juste après.
    private async Task Inscrire(bool inscrire)
    {
        // The name is captured before any await so success messages use the team name at click
        // time, even if reloading changes it.
        var nom = NomEquipe;
        if (!inscrire)
        {
            if (await Agir(() => Api.InscrireTournoiOrgAsync(Id, false), T.F("{0} est retirée du tournoi.", nom)))
            {
                await Recharger();
            }
            return;
        }

        // L'inscription est payée par Stripe si le tournoi demande un droit d'inscription
        ResultatAchat? paiement = null;
        // The acceptance flag travels with the request; on failure the method returns with the
        // confirmation still open for another try.
        if (!await Agir(async () => paiement = await Api.InscriptionTournoiOrgAsync(Id, _accepte)))
        {
            return;
        }
        // Closed only after the call succeeds.
        _confirmerInscription = false;

        // Tournoi gratuit : l'équipe est inscrite tout de suite
        if (paiement is null)
        {
            Info = T.F("{0} est inscrite !", nom);
            await Recharger();
            return;
        }

        // Tournoi payant : on part chez Stripe ; l'équipe est inscrite quand le
        // paiement est passé, au retour
        if (Uri.TryCreate(paiement.Url, UriKind.Absolute, out var address) && PagesStripe.EstPaiement(address))
        {
            // Unlike the free path, nothing is reloaded here; the team shows as registered only
            // once the page loads again.
            Info = T.X("Le paiement s'ouvre (connecté au site, puis Stripe). Une fois payé, ton équipe est inscrite : reviens ici, tout sera relu.");
            await Site.OuvrirPuisAsync($"/tournoi/{Id}", address);
        }
        else
        {
            Journal.Noter(new InvalidOperationException("Adresse de paiement refusée (pas checkout.stripe.com)."), "Inscription à un tournoi");
            Erreur = T.X("Le paiement n'a pas pu s'ouvrir en toute sécurité. Réessaie plus tard ou écris au support.");
        }
    }

    /// <summary>
    /// Common path for owner actions: posts the action name with an optional body (null for lancer,
    /// cagnotte and annuler), shows succes, and reloads without cache only if Agir reports success.
    /// </summary>
    private async Task Action(string action, object? corps, string succes)
    {
        if (await Agir(() => Api.ActionTournoiOrgAsync(Id, action, corps), succes)) { await Recharger(); }
    }

    /// <summary>
    /// Matches are identified by tour and idx only; the bracket kind from Sorte is not sent.
    /// </summary>
    private Task Gagnant(MatchTournoiOrg m, long equipeId, string nom) =>
        Action("gagnant", new { tour = m.Tour, idx = m.Idx, equipe_id = equipeId }, T.F("Victoire de {0} enregistrée.", nom));

    /// <summary>
    /// Trims the text, so "  20:00 " is sent as "20:00"; cleared fields go as empty strings, not
    /// null.
    /// </summary>
    private Task Match(MatchTournoiOrg m) =>
        Action("match", new { tour = m.Tour, idx = m.Idx, heure = _heure.Trim(), code = _code.Trim() },
            T.X("Match enregistré."));

    /// <summary>
    /// Uses the same match key as Gagnant; the panel offers it only when both sides have an Id and
    /// the winner is neither an object nor a number.
    /// </summary>
    private Task CodeRiot(MatchTournoiOrg m) =>
        Action("code-riot", new { tour = m.Tour, idx = m.Idx }, T.X("Code Riot créé et envoyé aux joueurs du match."));

    /// <summary>
    /// Removes any listed team by its Id, unlike Inscrire(false), which withdraws the user's own
    /// active team.
    /// </summary>
    private Task Retirer(long equipeId, string nom) =>
        Action("retirer", new { equipe_id = equipeId }, T.F("{0} est retirée du tournoi.", nom));

    /// <summary>
    /// Keeps the returned code in _codePris so RenduCodeDuMatch shows it at once without reloading;
    /// a failed call leaves _codePris unchanged.
    /// </summary>
    private async Task PrendreCode(MatchTournoiOrg m)
    {
        string? code = null;
        if (await Agir(async () => code = await Api.PrendreCodeTournoiOrgAsync(Id, m.Tour, m.Idx),
            T.X("Le code est pris : il part aussi aux joueurs des deux équipes.")))
        {
            _codePris = code;
        }
    }

    /// <summary>
    /// Runs once per page instance, and only after the tournament is loaded. _reglagesLus is set
    /// before awaiting the models, so a quick second toggle does not load twice, and later reloads
    /// never overwrite the form. If the models call fails, the list stays empty and the selector
    /// stays hidden.
    /// </summary>
    private async Task OuvrirReglages()
    {
        if (_reglagesLus || _t is not { } t)
        {
            return;
        }
        _reglagesLus = true;
        _appariement = t.Appariement ?? "hasard";
        if (t.Partage is { } p)
        {
            (_p1, _p2, _p34) = (p.P1, p.P2, p.P34);
        }
        try { _modeles = await Api.ModelesPointageAsync(); }
        catch (ApiErreur) { _modeles = Array.Empty<ModelePointage>(); }
        // Prefers the tournament's saved model, then the first available one, else an empty key.
        _modele = t.Modele ?? _modeles.FirstOrDefault()?.Cle ?? "";
    }

    private async Task EnregistrerReglages()
    {
        // Les règles de pointage sur mesure ne partent pas d'ici
        var reglages = new ReglagesTournoiOrg(_appariement, new PartageCagnotte(_p1, _p2, _p34),
            _modele.Length > 0 ? _modele : null, null);
        // On success the page reloads through RechargerAsync, and the form keeps the values
        // already typed.
        if (await Agir(() => Api.ChangerReglagesTournoiOrgAsync(Id, reglages),
            T.X("Réglages du tournoi enregistrés.")))
        {
            await RechargerAsync();
        }
    }

    /// <summary>
    /// Two-step cancel: the first call only arms it and the panel relabels the button. The second
    /// call disarms before sending, so a failed cancel needs two clicks again.
    /// </summary>
    private async Task Annuler()
    {
        if (!_confirmerAnnulation)
        {
            _confirmerAnnulation = true;
            return;
        }
        _confirmerAnnulation = false;
        await Action("annuler", null, T.X("Le tournoi est annulé."));
    }
}
