/*
 * Renders the page for one Ironman competition, chosen by the route id, and handles the actions a
 * player, a gift giver or an organiser can take on it. ChargerAsync fetches the competition detail
 * into _c and, depending on its state, also the player's Ironman teams and the list of states.
 * BuildRenderTree then builds the whole page by hand from _c and from the form fields kept on the
 * component. Most button handlers call one Api method through Agir and, when Agir returns true,
 * call RechargerAsync to reload. Card payment is not taken on the page: handlers that receive a
 * ResultatAchat open its URL only when it is a Stripe checkout address. A NavigationSite event,
 * subscribed in OnInitialized and removed in Dispose, reloads the page when the player comes back
 * from the site.
 */
using garnevan.sydario.com.Components.Grimoire;
using garnevan.sydario.com.Components.Ornements;
using garnevan.sydario.com.Services;
using garnevan.sydario.com.Services.Api;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;

namespace garnevan.sydario.com.Components.Pages;

/// <summary>
/// Une compétition Ironman : inscription (billet non remboursable), organisation,
/// règles, tableau.
/// </summary>
[Route("/ironman/{Id:long}")]
public class IronmanFiche : PageGrimoire
{
    /// <summary>
    /// The competition returned by Api.IronmanAsync. It stays null until the first successful load,
    /// and every section below the banner is drawn only when it is set.
    /// </summary>
    private IronmanDetail? _c;
    /// <summary>
    /// Set when loading fails with the "bientot" API code. It is cleared at the start of each load,
    /// and the render checks it before _c, so an earlier competition kept in _c is not shown while
    /// it is set.
    /// </summary>
    private bool _bientot;
    /// <summary>
    /// State names for a competition whose rules set Regional to "etat". They are fetched once, on
    /// the first load that needs them, and feed the "Pour quel état" select.
    /// </summary>
    private RegionsIronman? _etats;
    /// <summary>
    /// Opens the thank-you window. ChargerAsync sets it only when Reglages.MarquerVu returns true
    /// for this inscription, and FermerMerci is the only thing that clears it.
    /// </summary>
    private bool _merci;
    /// <summary>
    /// The player's Ironman teams and the eligibility conditions. It is loaded lazily while
    /// registration is open and the player is not yet registered. A failed load leaves it null, so
    /// the next load tries again.
    /// </summary>
    private MesEquipesIronman? _mesEquipes;
    /// <summary>
    /// Id of the team picked in the team select; 0 means "no Ironman team, name teammates by hand".
    /// LireMesEquipes and ChoisirEquipe set it, and EquipeChoisie resolves it to a team.
    /// </summary>
    private long _equipe;
    /// <summary>
    /// Players who could not be moved into the Ironman team created by DepuisMonEquipe, each with a
    /// reason. It is shown as a notice and is never cleared afterwards.
    /// </summary>
    private IReadOnlyList<JoueurNonAjoute>? _nonAjoutes;
    /// <summary>
    /// True after "Changer" is clicked, so the skin picker shows even though a skin is already
    /// chosen. ChoisirSkin resets it on success.
    /// </summary>
    private bool _choixSkin;
    /// <summary>
    /// Anonymity flag for the winner gift buttons. When it is set, Cadeau sends a null name.
    /// </summary>
    private bool _cadeauAnonyme;
    /// <summary>
    /// Num of the skin tile the player clicked. 0 means none, which keeps "Choisir ce skin"
    /// disabled; LireSkins resets it to 0 for each new champion list.
    /// </summary>
    private int _skinNum;
    /// <summary>
    /// RP price the player types for the chosen skin. It must be above 0 for the choose button to
    /// enable. The input's max is only an HTML attribute and is not checked here.
    /// </summary>
    private int _skinRp;
    /// <summary>
    /// Bracket tab the player picked. Null, or a category no longer present in the bracket, falls
    /// back to the first category found.
    /// </summary>
    private string? _categorie;
    /// <summary>
    /// Id of the player leaving in a 5v5 replacement; 0 is the "—" option. Remplacer resets it to 0
    /// after a successful call.
    /// </summary>
    private long _sortant;
    /// <summary>
    /// Free-text name, Riot ID or number of the incoming player. It is trimmed before being sent.
    /// </summary>
    private string _entrant = "";
    /// <summary>
    /// Who pays a team's tickets: "capitaine" or "chacun". The radio buttons write these two
    /// literals, and Inscrire passes the value for team formats only.
    /// </summary>
    private string _paiement = "capitaine";
    /// <summary>
    /// Comma-separated names typed for the friend gift. PourAmis splits and merges them with the
    /// ticked friend ids.
    /// </summary>
    private string _billetA = "";
    /// <summary>
    /// Optional note for the friend gift. It is sent as null when blank, and OffrirAuxAmis clears
    /// it after a successful call.
    /// </summary>
    private string _billetAMot = "";

    [Inject] private Services.Parametres Reglages { get; set; } = null!;
    [Inject] private NavigationSite Site { get; set; } = null!;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Every builder call carries a sequence number fixed to its place in the source. Blazor's
        // diff matches frames by these numbers, so they must not change between renders. Reusing
        // the same numbers inside loops is expected; gaps are allowed.
        builder.OpenComponent<PageTitle>(0);
        // Before the first load _c is null, so the browser title falls back to the generic label.
        builder.AddAttribute(1, "ChildContent", (RenderFragment)(b => b.AddContent(2, _c?.NomAffiche ?? T.X("Ironman"))));
        builder.CloseComponent();
        builder.OpenElement(4, "div");
        builder.AddAttribute(5, "class", "ecran");

        builder.OpenComponent<EnTete>(6);
        builder.AddComponentParameter(7, "Rubrique", "Certamen ferreum");
        builder.AddComponentParameter(8, "Titre", _c?.NomAffiche ?? T.X("Ironman"));
        // The subtitle stays empty until the detail arrives. Debut is converted to the browser's
        // local time before it is formatted.
        builder.AddComponentParameter(9, "SousTitre", _c is null
            ? ""
            : $"{_c.Format} · {Ironman.NomCarte(_c.Carte)} · {_c.Debut.ToLocalTime():dddd d MMMM, HH:mm}");
        builder.AddAttribute(10, "ChildContent", (RenderFragment)(b =>
        {
            b.OpenElement(11, "a");
            b.AddAttribute(12, "class", "bouton-plume");
            // The relative href resolves against the document base, so the link leads to the
            // competition list wherever the app is mounted.
            b.AddAttribute(13, "href", "ironman");
            b.AddContent(14, T.X("Toutes les compétitions"));
            b.CloseElement();
            b.OpenElement(16, "button");
            b.AddAttribute(17, "class", "bouton-plume");
            b.AddAttribute(18, "type", "button");
            // The handler builds an absolute link and tries the clipboard. When the browser
            // refuses, it shows the link in Info instead.
            b.AddAttribute(19, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CopierLien));
            b.AddMarkupContent(20, "🔗 ");
            b.AddContent(21, T.X("Copier le lien à partager"));
            b.CloseElement();
        }));
        builder.CloseComponent();

        // Erreur and Info come from the base page and are filled by the handlers below, for
        // example OuvrirStripe's refusal message or a copied code.
        builder.OpenComponent<Bandeau>(23);
        builder.AddComponentParameter(24, "Erreur", Erreur);
        builder.AddComponentParameter(25, "Info", Info);
        builder.CloseComponent();

        // Exactly one body is chosen: the loading indicator, the "coming soon" notice, or the full
        // competition. If loading ended with no competition and no "bientot" flag, only the header
        // and banner show.
        if (Charge)
        {
            builder.OpenComponent<Chargement>(26);
            builder.CloseComponent();
        }
        else if (_bientot)
        {
            builder.OpenElement(27, "section");
            builder.AddAttribute(28, "class", "cadre");
            builder.OpenElement(29, "p");
            builder.AddAttribute(30, "class", "vide-grand");
            builder.AddContent(31, T.X("Bientôt : le mode Ironman arrive sur le serveur."));
            builder.CloseElement();
            builder.CloseElement();
        }
        else if (_c is { } c)
        {
            // The list pattern `{ Length: > 0 }` skips both a null contribution and an empty text
            // in one test.
            if (c.Contribution?.Texte is { Length: > 0 } contribution)
            {
                builder.OpenElement(32, "section");
                builder.AddAttribute(33, "class", "cadre ironman-contribution");
                builder.OpenElement(34, "p");
                builder.AddMarkupContent(35, "💰 ");
                builder.AddContent(36, contribution);
                builder.CloseElement();
                builder.CloseElement();
            }

            // Le mot de l'organisateur
            var video = IdVideo(c.IntroVideo);
            // IdVideo returns null for any link it cannot read. The section therefore shows when
            // there is intro text, a recognised video, or both.
            if (!string.IsNullOrEmpty(c.IntroAffichee) || video is not null)
            {
                builder.OpenElement(37, "section");
                builder.AddAttribute(38, "class", "cadre ironman-intro");
                builder.OpenElement(39, "h2");
                builder.AddAttribute(40, "class", "titre");
                builder.AddContent(41, T.X("Le mot de l'organisateur"));
                builder.CloseElement();
                if (!string.IsNullOrEmpty(c.IntroAffichee))
                {
                    builder.OpenElement(42, "p");
                    builder.AddAttribute(43, "class", "texte-regles");
                    builder.AddContent(44, c.IntroAffichee);
                    builder.CloseElement();
                }
                if (video is not null)
                {
                    builder.OpenElement(45, "a");
                    builder.AddAttribute(46, "class", "ironman-intro-video");
                    // The id comes from IdVideo, whose pattern allows only 11 letters, digits,
                    // underscores or dashes. It is appended straight into the watch and thumbnail
                    // URLs.
                    builder.AddAttribute(47, "href", "https://www.youtube.com/watch?v=" + video);
                    builder.AddAttribute(48, "target", "_blank");
                    builder.AddAttribute(49, "rel", "noopener");
                    builder.AddAttribute(50, "title", T.X("Vidéo de présentation"));
                    builder.OpenElement(51, "img");
                    builder.AddAttribute(52, "src", "https://i.ytimg.com/vi/" + video + "/hqdefault.jpg");
                    builder.AddAttribute(53, "alt", T.X("Vidéo de présentation"));
                    builder.AddAttribute(54, "loading", "lazy");
                    builder.CloseElement();
                    // A fixed markup literal, so no escaping is needed. Text from data always goes
                    // through AddContent, which Blazor encodes.
                    builder.AddMarkupContent(55, "<span>▶</span>");
                    builder.CloseElement();
                }
                builder.CloseElement();
            }

            // Cadeau de l'organisateur et don
            if (!string.IsNullOrEmpty(c.CadeauOrganisateur) || c.Don is not null)
            {
                // The section appears when there is an organiser gift text, a donation, or both.
                // Each paragraph inside checks its own part.
                builder.OpenElement(56, "section");
                builder.AddAttribute(57, "class", "cadre ironman-cadeau");
                if (!string.IsNullOrEmpty(c.CadeauOrganisateur))
                {
                    builder.OpenElement(58, "p");
                    builder.AddMarkupContent(59, "🎁 ");
                    builder.OpenElement(60, "strong");
                    builder.AddContent(61, T.X("Cadeau de l'organisateur au gagnant :"));
                    builder.CloseElement();
                    builder.AddContent(62, " ");
                    builder.AddContent(63, c.CadeauOrganisateur);
                    builder.CloseElement();
                }
                if (c.Don is { } don)
                {
                    builder.OpenElement(64, "p");
                    builder.AddMarkupContent(65, "🍞 ");
                    builder.OpenElement(66, "strong");
                    // A null donation name is shown as a dash. The percentage is shown as
                    // received.
                    builder.AddContent(67, T.F("{0} % du pot va à {1}, contre la faim au Québec.", don.Pct, don.Nom ?? "—"));
                    builder.CloseElement();
                    builder.AddContent(68, " ");
                    builder.AddContent(69, T.X("Pris sur la part du site : la part des joueurs ne change pas."));
                    builder.CloseElement();
                }
                builder.CloseElement();
            }

            builder.OpenElement(70, "div");
            builder.AddAttribute(71, "class", "grille-2 grille-tournois");

            // -- Inscription ------------------------------------------------------
            builder.OpenElement(72, "section");
            builder.AddAttribute(73, "class", "cadre");
            builder.OpenElement(74, "h2");
            builder.AddAttribute(75, "class", "titre");
            builder.AddContent(76, T.X("Inscription"));
            builder.CloseElement();
            builder.OpenElement(78, "p");
            builder.OpenElement(79, "span");
            // Only the open-registration state gets the green label; every other state uses the
            // plain class.
            builder.AddAttribute(80, "class", "etiquette " + (c.Etat == "inscriptions" ? "vert" : ""));
            builder.AddContent(81, Ironman.NomEtat(c.Etat));
            builder.CloseElement();
            builder.AddContent(83, Ironman.TextePlaces(c.Places, c.PlacesParCategorie));
            builder.AddMarkupContent(84, " · ");
            builder.AddContent(85, Ironman.Prix(c.Prix));
            builder.CloseElement();

            // The minimum counter is for managers only. It needs both counts present and paid
            // players still below the minimum, and only while registration is open or full.
            // Example: minimum 8 and 6 paid shows "6 / 8"; at 8 paid it disappears.
            if (c.PeutGerer && c.MinimumJoueurs is int minimum && c.JoueursPayes is int payes && payes < minimum
                && c.Etat is "inscriptions" or "complet")
            {
                builder.OpenElement(86, "p");
                builder.AddAttribute(87, "class", "sous-texte");
                builder.AddContent(88, T.F("{0} / {1} joueurs minimum.", payes, minimum));
                builder.CloseElement();
            }

            builder.OpenElement(89, "p");
            builder.AddAttribute(90, "class", "sous-texte");
            // When the organiser has the Maison flag, the house name written in the code replaces
            // the organiser's own name. A missing organiser shows a dash.
            builder.AddContent(91, T.F("Organisée par {0}.",
                (c.Organisateur?.Maison ?? false) ? "SydaRio" : c.Organisateur?.Nom ?? "—"));
            builder.CloseElement();

            builder.OpenElement(93, "p");
            builder.AddAttribute(94, "class", "sous-texte");
            builder.AddContent(95, T.X("Ouvert à :"));
            builder.AddContent(96, " ");
            builder.AddContent(97, Ironman.NomRegion(c.Regles?.Region));
            // The rank range shows when either bound is set. A missing bound falls back to the
            // "IRON" or "CHALLENGER" literal before it is named, so a minimum alone shows as
            // "minimum to CHALLENGER".
            if (c.Regles?.EloMin != null || c.Regles?.EloMax != null)
            {
                builder.OpenElement(98, "span");
                builder.AddMarkupContent(99, " · ");
                builder.AddContent(100, T.F("rang {0} à {1}",
                    Ironman.NomPalier(c.Regles?.EloMin ?? "IRON"), Ironman.NomPalier(c.Regles?.EloMax ?? "CHALLENGER")));
                builder.CloseElement();
            }
            builder.CloseElement();

            builder.OpenElement(102, "div");
            builder.AddAttribute(103, "class", "ta-journee");
            builder.OpenElement(104, "strong");
            builder.AddContent(105, T.X("Ta journée"));
            builder.CloseElement();
            builder.OpenElement(107, "ul");
            // The "true Ironman" wording applies when the preset is "vrai" or when the separate
            // VraiDeVrai flag is true. Either one is enough.
            var vrai = c.Regles?.Preset == "vrai" || (c.VraiDeVrai ?? false);
            // The day plan depends on places per category, the series setting, the vrai flag and
            // burned champions. The refund rule is always added as the last bullet.
            foreach (var ligne in Ironman.TaJournee(c.PlacesParCategorie, c.Regles?.Series, vrai, c.Regles?.ChampionsBrules ?? false))
            {
                builder.OpenElement(108, "li");
                builder.AddContent(109, ligne);
                builder.CloseElement();
            }
            builder.OpenElement(110, "li");
            builder.AddContent(111, T.X("Billet non remboursable. Si tu te retires avant le début, il reste dans ton compte pour un autre Ironman au même prix."));
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();

            // The reserve-ticket notice is only for players not yet registered. A registered
            // player has already used or paid their ticket.
            if (c.BilletsEnReserve > 0 && !c.JeSuisInscrit)
            {
                builder.OpenElement(112, "p");
                builder.AddAttribute(113, "class", "etiquette vert");
                builder.AddContent(114, T.F("Tu as {0} billet(s) Ironman en réserve : ton inscription l'utilisera.", c.BilletsEnReserve));
                builder.CloseElement();
            }

            // The branches are tried in order: registered; a pending payment; no tax region;
            // region not allowed; open registration. Only the first one that matches is drawn, so
            // a registered player never sees the sign-up form.
            if (c.JeSuisInscrit)
            {
                builder.OpenElement(115, "p");
                builder.OpenElement(116, "strong");
                builder.AddMarkupContent(117, "✓ ");
                builder.AddContent(118, T.X("Tu es inscrit."));
                builder.CloseElement();
                if (c.MonInscription?.Categorie is { Length: > 0 } categorie)
                {
                    builder.OpenElement(119, "span");
                    builder.AddMarkupContent(120, " · ");
                    builder.AddContent(121, T.F("catégorie {0}", categorie));
                    builder.CloseElement();
                }
                builder.CloseElement();

                // Chacun paie son billet : qui a payé, qui non.
                if (c.MonInscription is { Paiement: "chacun", Billets: { Count: > 0 } billets } mi)
                {
                    // This list shows only for split payment ("chacun") with at least one ticket.
                    // mi is captured so the pay button knows which inscription entry to settle.
                    builder.OpenElement(122, "ul");
                    builder.AddAttribute(123, "class", "liste billets-equipe");
                    foreach (var billet in billets)
                    {
                        builder.OpenElement(124, "li");
                        builder.OpenElement(125, "span");
                        builder.AddAttribute(126, "class", "liste-corps");
                        builder.AddContent(127, billet.Nom);
                        builder.CloseElement();
                        // Each ticket line shows one of three states: paid, the current player's
                        // own unpaid ticket with a pay button, or someone else's unpaid ticket.
                        if (billet.Statut == "paye")
                        {
                            builder.OpenElement(128, "span");
                            builder.AddAttribute(129, "class", "etiquette vert");
                            builder.AddContent(130, T.X("payé"));
                            builder.CloseElement();
                        }
                        else if (billet.Moi)
                        {
                            builder.OpenElement(131, "button");
                            builder.AddAttribute(132, "class", "bouton");
                            builder.AddAttribute(133, "type", "button");
                            builder.AddAttribute(134, "disabled", Occupe);
                            // The lambda captures mi.Id, the inscription entry, not the ticket.
                            // PayerMonBillet sends that entry to the API.
                            builder.AddAttribute(135, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => PayerMonBillet(mi.Id)));
                            builder.AddContent(136, T.X("Payer mon billet"));
                            builder.CloseElement();
                        }
                        else
                        {
                            builder.OpenElement(137, "span");
                            builder.AddAttribute(138, "class", "etiquette");
                            builder.AddContent(139, T.X("pas encore payé"));
                            builder.CloseElement();
                        }
                        builder.CloseElement();
                    }
                    builder.CloseElement();
                }

                builder.OpenElement(140, "p");
                builder.AddAttribute(141, "class", "bonne-chance");
                // Date and time are formatted separately from the local Debut to fill the two
                // placeholders of the message.
                builder.AddContent(142, T.F("Bonne chance ! On se voit le {0}, sur Discord, à {1}. Apporte ta bonne humeur, mon guerrier ou ma guerrière !",
                    c.Debut.ToLocalTime().ToString("dddd d MMMM"), c.Debut.ToLocalTime().ToString("HH:mm")));
                builder.CloseElement();

                // "autorise" means the card was only authorised. "echec" means the debit failed at
                // launch. Any other status adds no line.
                if (c.MonInscription?.Statut == "autorise")
                {
                    builder.OpenElement(143, "p");
                    builder.AddAttribute(144, "class", "sous-texte");
                    builder.AddContent(145, T.X("Carte autorisée : débitée seulement si la compétition a lieu."));
                    builder.CloseElement();
                }
                else if (c.MonInscription?.Statut == "echec")
                {
                    builder.OpenElement(146, "p");
                    builder.AddAttribute(147, "class", "texte-sang");
                    builder.AddContent(148, T.X("Le débit de ta carte a été refusé au lancement : ton inscription est retirée."));
                    builder.CloseElement();
                }

                // Le capitaine d'un 5v5 remplace un joueur.
                if (c.Format == "5v5" && c.Regles?.Preset != "vrai"
                    && c.MonInscription is { Capitaine: true, Joueurs: { Count: > 0 } inscrits }
                    && c.Etat is "inscriptions" or "complet" or "en-cours")
                {
                    // The replacement panel needs a 5v5 outside the "vrai" preset, a registered
                    // captain with a non-empty roster, and a state before the end. It stays usable
                    // while the competition is running.
                    builder.OpenElement(149, "div");
                    builder.AddAttribute(150, "class", "grille-3");
                    builder.OpenElement(151, "label");
                    builder.AddAttribute(152, "class", "champ");
                    builder.OpenElement(153, "span");
                    builder.AddContent(154, T.X("Qui sort"));
                    builder.CloseElement();
                    builder.OpenElement(156, "select");
                    // The "—" option carries value 0, the same value _sortant starts with. The
                    // binder parses the selected option back to a long, and
                    // SetUpdatesAttributeName keeps the DOM value in step with the field.
                    builder.AddAttribute(157, "value", BindConverter.FormatValue(_sortant));
                    builder.AddAttribute(158, "onchange", EventCallback.Factory.CreateBinder(this, (long v) => _sortant = v, _sortant));
                    builder.SetUpdatesAttributeName("value");
                    builder.OpenElement(159, "option");
                    builder.AddAttribute(160, "value", "0");
                    builder.AddMarkupContent(161, "—");
                    builder.CloseElement();
                    foreach (var joueur in inscrits)
                    {
                        builder.OpenElement(162, "option");
                        builder.AddAttribute(163, "value", joueur.Id);
                        builder.AddContent(164, joueur.Nom);
                        builder.CloseElement();
                    }
                    builder.CloseElement();
                    builder.CloseElement();
                    builder.OpenElement(166, "label");
                    builder.AddAttribute(167, "class", "champ");
                    builder.OpenElement(168, "span");
                    builder.AddContent(169, T.X("Qui entre (nom, Riot ID ou matricule)"));
                    builder.CloseElement();
                    builder.OpenElement(170, "input");
                    builder.AddAttribute(171, "maxlength", "60");
                    builder.AddAttribute(172, "value", BindConverter.FormatValue(_entrant));
                    builder.AddAttribute(173, "onchange", EventCallback.Factory.CreateBinder(this, (string v) => _entrant = v, _entrant));
                    builder.SetUpdatesAttributeName("value");
                    builder.CloseElement();
                    builder.CloseElement();
                    builder.OpenElement(175, "div");
                    builder.AddAttribute(176, "class", "ligne-actions");
                    builder.OpenElement(177, "button");
                    builder.AddAttribute(178, "class", "bouton-plume");
                    builder.AddAttribute(179, "type", "button");
                    // Replacing stays disabled until a leaving player is picked and an incoming
                    // name is typed.
                    builder.AddAttribute(180, "disabled", Occupe || _sortant == 0 || string.IsNullOrWhiteSpace(_entrant));
                    builder.AddAttribute(181, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Remplacer));
                    builder.AddContent(182, T.X("Remplacer"));
                    builder.CloseElement();
                    builder.CloseElement();
                    builder.CloseElement();
                }

                // Withdrawal is offered only before launch. Once the competition is running or
                // finished the button is gone.
                if (c.Etat is "inscriptions" or "complet")
                {
                    builder.OpenElement(183, "button");
                    builder.AddAttribute(184, "class", "bouton-plume");
                    builder.AddAttribute(185, "type", "button");
                    builder.AddAttribute(186, "disabled", Occupe);
                    builder.AddAttribute(187, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Retirer));
                    builder.AddContent(188, T.X("Me retirer (mon billet reste dans mon compte)"));
                    builder.CloseElement();
                }
            }
            else if (c.MonInscription is { Statut: "a_payer" } enAttente && c.Etat == "inscriptions")
            {
                // A "a_payer" entry during open registration means checkout was started but not
                // finished. enAttente is captured so the cancel button targets that exact entry.
                builder.OpenElement(189, "p");
                builder.AddAttribute(190, "class", "texte-sang");
                builder.OpenElement(191, "strong");
                builder.AddContent(192, T.X("Paiement pas terminé."));
                builder.CloseElement();
                builder.AddContent(193, " ");
                builder.AddContent(194, T.X("Tu n'es pas encore inscrit."));
                builder.CloseElement();
                builder.OpenElement(196, "div");
                builder.AddAttribute(197, "class", "ligne-actions");
                if (c.Format == "1v1")
                {
                    // Only a 1v1 can resume payment, by calling Inscrire again. A team has to
                    // cancel the pending entry and start over.
                    builder.OpenElement(198, "button");
                    builder.AddAttribute(199, "class", "bouton");
                    builder.AddAttribute(200, "type", "button");
                    builder.AddAttribute(201, "disabled", Occupe);
                    builder.AddAttribute(202, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Inscrire));
                    builder.AddContent(203, T.X("Reprendre le paiement"));
                    builder.CloseElement();
                }
                builder.OpenElement(204, "button");
                builder.AddAttribute(205, "class", "bouton-plume");
                builder.AddAttribute(206, "type", "button");
                builder.AddAttribute(207, "disabled", Occupe);
                builder.AddAttribute(208, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => AnnulerPaiement(enAttente.Id)));
                builder.AddContent(209, T.X("Annuler ce paiement"));
                builder.CloseElement();
                builder.CloseElement();
                builder.OpenElement(211, "p");
                builder.AddAttribute(212, "class", "sous-texte");
                builder.AddContent(213, T.X("Si tu viens de payer, attends une minute : l'inscription se confirme toute seule."));
                builder.CloseElement();
            }
            else if (c.Etat == "inscriptions" && string.IsNullOrEmpty(Moi?.RegionFiscale))
            {
                // A missing region, including the case where there is no signed-in player, blocks
                // sign-up. The player gets a link to the settings page.
                builder.OpenElement(214, "p");
                builder.AddAttribute(215, "class", "texte-sang");
                builder.AddContent(216, T.X("Indique d'abord où tu habites (les taxes du billet en dépendent) : Les sceaux → Identité → Région."));
                builder.CloseElement();
                builder.OpenElement(218, "a");
                builder.AddAttribute(219, "class", "bouton-plume");
                builder.AddAttribute(220, "href", "sceaux");
                builder.AddContent(221, T.X("Les sceaux"));
                builder.CloseElement();
            }
            else if (c.Etat == "inscriptions" && !Ironman.RegionPermise(c.Regles?.Region, Moi?.RegionFiscale))
            {
                // Ironman.RegionPermise decides whether the declared region fits the competition's
                // region rule. When it does not, the form is replaced by this notice.
                builder.OpenElement(222, "p");
                builder.AddAttribute(223, "class", "texte-sang");
                builder.AddContent(224, T.F("Cette compétition est réservée : {0}. Ta région déclarée ne correspond pas.", Ironman.NomRegion(c.Regles?.Region)));
                builder.CloseElement();
            }
            else if (c.Etat == "inscriptions")
            {
                // A regional "etat" competition asks which state the player plays for. The empty
                // option is sent as null by Inscrire.
                if (c.Regles?.Regional == "etat")
                {
                    builder.OpenElement(225, "label");
                    builder.AddAttribute(226, "class", "champ");
                    builder.OpenElement(227, "span");
                    builder.AddContent(228, T.X("Pour quel état joues-tu ?"));
                    builder.CloseElement();
                    builder.OpenElement(230, "select");
                    builder.AddAttribute(231, "value", BindConverter.FormatValue(_etat));
                    builder.AddAttribute(232, "onchange", EventCallback.Factory.CreateBinder(this, (string v) => _etat = v, _etat));
                    builder.SetUpdatesAttributeName("value");
                    builder.OpenElement(233, "option");
                    builder.AddAttribute(234, "value", "");
                    builder.AddMarkupContent(235, "—");
                    builder.CloseElement();
                    // Before _etats is loaded the select offers only the empty option.
                    foreach (var etat in _etats?.Etats ?? Array.Empty<string>())
                    {
                        builder.OpenElement(236, "option");
                        builder.AddAttribute(237, "value", etat);
                        builder.AddContent(238, etat);
                        builder.CloseElement();
                    }
                    builder.CloseElement();
                    builder.CloseElement();
                }

                // The eligibility line appears only when the team data came back with its
                // conditions.
                if (_mesEquipes?.Conditions is { } conditions)
                {
                    builder.OpenElement(239, "p");
                    builder.AddAttribute(240, "class", "sous-texte");
                    builder.AddContent(241, T.F("Chaque joueur doit avoir : son compte Riot vérifié, Discord lié, le niveau {0} ou plus et au moins {1} champions joués.",
                        conditions.Niveau, conditions.Champions));
                    builder.CloseElement();
                }

                if (c.Format != "1v1")
                {
                    // Only teams of the same format where the player is captain can be used to
                    // register. Other teams are ignored here.
                    var equipes = (_mesEquipes?.Equipes ?? Array.Empty<EquipeIronman>())
                        .Where(e => e.Format == c.Format && e.Capitaine).ToList();
                    if (equipes.Count > 0)
                    {
                        builder.OpenElement(242, "label");
                        builder.AddAttribute(243, "class", "champ");
                        builder.OpenElement(244, "span");
                        builder.AddContent(245, T.X("Avec quelle équipe ?"));
                        builder.CloseElement();
                        builder.OpenElement(247, "select");
                        // The raw id is written as the value and ChoisirEquipe parses changes. The
                        // trailing option with value 0 switches to naming teammates by hand.
                        builder.AddAttribute(248, "value", _equipe);
                        builder.AddAttribute(249, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, ChoisirEquipe));
                        foreach (var equipe in equipes)
                        {
                            builder.OpenElement(250, "option");
                            builder.AddAttribute(251, "value", equipe.Id);
                            builder.AddContent(252, NomEquipe(equipe));
                            builder.CloseElement();
                        }
                        builder.OpenElement(253, "option");
                        builder.AddAttribute(254, "value", "0");
                        builder.AddContent(255, T.X("Sans équipe Ironman : je nomme mes coéquipiers"));
                        builder.CloseElement();
                        builder.CloseElement();
                        builder.CloseElement();
                    }
                    else
                    {
                        builder.OpenElement(256, "p");
                        builder.AddAttribute(257, "class", "sous-texte");
                        builder.AddContent(258, T.X("Tu n'as pas d'équipe Ironman de ce format."));
                        builder.OpenElement(260, "a");
                        builder.AddAttribute(261, "class", "lien-plume");
                        builder.AddAttribute(262, "href", "ironman?onglet=equipes");
                        builder.AddContent(263, T.X("Mes équipes Ironman"));
                        builder.CloseElement();
                        builder.CloseElement();
                        // Only a 5v5 offers to convert the player's site team. The API call inside
                        // DepuisMonEquipe is hard-wired to "5v5".
                        if (c.Format == "5v5")
                        {
                            builder.OpenElement(264, "button");
                            builder.AddAttribute(265, "class", "bouton-plume");
                            builder.AddAttribute(266, "type", "button");
                            builder.AddAttribute(267, "disabled", Occupe);
                            builder.AddAttribute(268, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, DepuisMonEquipe));
                            builder.AddContent(269, T.X("Faire de mon équipe une équipe Ironman 5v5"));
                            builder.CloseElement();
                        }
                    }

                    // Filled only after DepuisMonEquipe succeeds. It lists who still has to join
                    // with the team code.
                    if (_nonAjoutes is { Count: > 0 } nonAjoutes)
                    {
                        builder.OpenElement(270, "p");
                        builder.AddAttribute(271, "class", "sous-texte");
                        builder.AddContent(272, T.X("Pas encore entrés (ils pourront entrer plus tard avec le code) :"));
                        builder.AddContent(273, " ");
                        builder.AddContent(274, string.Join(", ", nonAjoutes.Select(x => x.Nom + " (" + x.Raison + ")")));
                        builder.CloseElement();
                    }

                    if (EquipeChoisie is { } choisie)
                    {
                        // A team larger than the format shows ticks to pick the players. A smaller
                        // team shows what is missing. A team of exactly the right size needs
                        // nothing more. Example, 5v5: 7 members asks for 5 ticks, 3 members shows
                        // "3 / 5".
                        if (choisie.Joueurs.Count > Taille(c.Format))
                        {
                            builder.OpenElement(275, "p");
                            builder.AddContent(276, T.F("Choisis les {0} joueurs de cette compétition (toi compris) :", Taille(c.Format)));
                            builder.CloseElement();
                            builder.OpenElement(278, "div");
                            builder.AddAttribute(279, "class", "ligne-actions");
                            foreach (var j in choisie.Joueurs)
                            {
                                builder.OpenElement(280, "label");
                                builder.AddAttribute(281, "class", "case case-ligne");
                                builder.OpenElement(282, "input");
                                builder.AddAttribute(283, "type", "checkbox");
                                // The current player is always shown ticked and cannot be
                                // unticked. JoueursChoisis adds their id anyway, so the box is
                                // only a display.
                                builder.AddAttribute(284, "checked", _joueursChoisis.Contains(j.Id) || j.Id == Moi?.Id);
                                builder.AddAttribute(285, "disabled", j.Id == Moi?.Id);
                                builder.AddAttribute(286, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, e => Cocher(j.Id, (bool)e.Value!)));
                                builder.CloseElement();
                                builder.AddContent(287, j.RiotId ?? j.Nom);
                                builder.CloseElement();
                            }
                            builder.CloseElement();
                        }
                        else if (choisie.Joueurs.Count < Taille(c.Format))
                        {
                            builder.OpenElement(288, "p");
                            builder.AddAttribute(289, "class", "texte-sang");
                            builder.AddContent(290, T.F("Il manque des joueurs : {0} / {1}. Donne le code de l'équipe à tes coéquipiers.",
                                choisie.Joueurs.Count, Taille(c.Format)));
                            builder.CloseElement();
                        }
                    }
                    else
                    {
                        // Without a chosen team the player types a team name and teammates.
                        // Coequipiers splits and dedupes the list.
                        builder.OpenElement(291, "div");
                        builder.AddAttribute(292, "class", "grille-2");
                        builder.OpenElement(293, "label");
                        builder.AddAttribute(294, "class", "champ");
                        builder.OpenElement(295, "span");
                        builder.AddContent(296, T.X("Nom de l'équipe"));
                        builder.CloseElement();
                        builder.OpenElement(297, "input");
                        builder.AddAttribute(298, "maxlength", "40");
                        builder.AddAttribute(299, "value", BindConverter.FormatValue(_nomEquipe));
                        builder.AddAttribute(300, "onchange", EventCallback.Factory.CreateBinder(this, (string v) => _nomEquipe = v, _nomEquipe));
                        builder.SetUpdatesAttributeName("value");
                        builder.CloseElement();
                        builder.CloseElement();
                        builder.OpenElement(302, "label");
                        builder.AddAttribute(303, "class", "champ");
                        builder.OpenElement(304, "span");
                        // The label asks for one fewer than the team size, because the player
                        // counts as the first member: "5v5" gives 4 and "2v2" gives 1.
                        builder.AddContent(305, T.F("Tes {0} coéquipiers (nom, Riot ID ou matricule, séparés par des virgules)", Taille(c.Format) - 1));
                        builder.CloseElement();
                        builder.OpenElement(306, "input");
                        builder.AddAttribute(307, "value", BindConverter.FormatValue(_coequipiers));
                        builder.AddAttribute(308, "onchange", EventCallback.Factory.CreateBinder(this, (string v) => _coequipiers = v, _coequipiers));
                        builder.SetUpdatesAttributeName("value");
                        builder.CloseElement();
                        builder.CloseElement();
                        builder.CloseElement();
                    }
                }

                // The payment choice is shown for team formats only. A 1v1 always pays its own
                // single ticket.
                if (c.Format != "1v1")
                {
                    builder.OpenElement(309, "div");
                    builder.AddAttribute(310, "class", "choix-paiement");
                    builder.OpenElement(311, "span");
                    builder.AddContent(312, T.X("Qui paie les billets ?"));
                    builder.CloseElement();
                    builder.OpenElement(314, "label");
                    builder.AddAttribute(315, "class", "case case-ligne");
                    builder.OpenElement(316, "input");
                    builder.AddAttribute(317, "type", "radio");
                    builder.AddAttribute(318, "name", "paiement");
                    builder.AddAttribute(319, "checked", _paiement == "capitaine");
                    builder.AddAttribute(320, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, () => _paiement = "capitaine"));
                    builder.CloseElement();
                    builder.AddContent(321, T.X("Moi, le capitaine, pour toute l'équipe"));
                    builder.CloseElement();
                    builder.OpenElement(323, "label");
                    builder.AddAttribute(324, "class", "case case-ligne");
                    builder.OpenElement(325, "input");
                    builder.AddAttribute(326, "type", "radio");
                    builder.AddAttribute(327, "name", "paiement");
                    builder.AddAttribute(328, "checked", _paiement == "chacun");
                    builder.AddAttribute(329, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, () => _paiement = "chacun"));
                    builder.CloseElement();
                    builder.AddContent(330, T.X("Chaque joueur paie son propre billet"));
                    builder.CloseElement();
                    // The explanation appears only while "chacun" is selected, and it redraws as
                    // the radio changes.
                    if (_paiement == "chacun")
                    {
                        builder.OpenElement(331, "small");
                        builder.AddAttribute(332, "class", "sous-texte");
                        builder.AddContent(333, T.X("Chacun reçoit un avis pour payer. L'équipe est inscrite quand tous les billets sont payés, avant le début."));
                        builder.CloseElement();
                    }
                    builder.CloseElement();
                }

                // A late fee shows only when it has a positive amount and a start time. Comparing
                // DateTimeOffset values compares instants, so the server's offset does not matter.
                // Example: a start an hour ago turns the line red with the "already late" wording.
                if (c.FraisRetard is { Cents: > 0, Des: { } des })
                {
                    var passe = des <= DateTimeOffset.UtcNow;
                    builder.OpenElement(334, "p");
                    builder.AddAttribute(335, "class", passe ? "texte-sang" : "sous-texte");
                    builder.AddContent(336, passe
                        ? T.F("Inscription tardive : {0} de frais de retard s'ajoutent au billet (hors du pot).", Argent(c.FraisRetard.Cents))
                        : T.F("À partir de {0}, {1} de frais de retard s'ajoutent au billet.",
                            des.ToLocalTime().ToString("dddd HH:mm"), Argent(c.FraisRetard.Cents)));
                    builder.CloseElement();
                }

                builder.OpenElement(337, "button");
                builder.AddAttribute(338, "class", "bouton");
                builder.AddAttribute(339, "type", "button");
                // EquipePrete gates the button. For a team this means the right number of
                // teammates named or players ticked; a 1v1 is always ready.
                builder.AddAttribute(340, "disabled", Occupe || !EquipePrete(c.Format));
                builder.AddAttribute(341, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Inscrire));
                builder.OpenElement(342, "span");
                builder.AddAttribute(343, "class", "cire");
                builder.OpenComponent<Icone>(344);
                builder.AddComponentParameter(345, "Nom", "epees");
                builder.AddComponentParameter(346, "Taille", 24);
                builder.CloseComponent();
                builder.CloseElement();
                // The price shown is per ticket. For a team the label says "per player", since
                // each member needs a ticket.
                builder.AddContent(347, c.Format == "1v1"
                    ? T.F("M'inscrire ({0})", Ironman.Prix(c.Prix))
                    : T.F("Inscrire l'équipe ({0} par joueur)", Ironman.Prix(c.Prix)));
                builder.CloseElement();
                builder.OpenElement(349, "p");
                builder.AddAttribute(350, "class", "sous-texte");
                builder.AddContent(351, c.Format == "1v1"
                    ? T.X("Le billet se paie par carte chez Stripe.")
                    : T.X("Le capitaine inscrit l'équipe : un billet par joueur."));
                builder.AddContent(352, " ");
                builder.AddContent(353, T.X("Non remboursable."));
                builder.CloseElement();
            }

            // Offrir un billet à des amis
            if (c.Etat == "inscriptions")
            {
                // The friend-gift block exists only during open registration. ontoggle fires on
                // open and on close, but LireAmis loads the friends only once.
                builder.OpenElement(354, "details");
                builder.AddAttribute(355, "class", "plus-options");
                builder.AddAttribute(356, "ontoggle", EventCallback.Factory.Create<EventArgs>(this, LireAmis));
                builder.OpenElement(357, "summary");
                builder.AddContent(358, T.X("Offrir un billet à un ami"));
                builder.CloseElement();
                builder.OpenElement(360, "p");
                builder.AddContent(361, T.X("C'est gentil de ta part ! Offre un billet à un ami ou à un adversaire : il a sa place dès que c'est payé, et il reçoit un avis."));
                builder.CloseElement();
                // Nothing about friends is drawn until LireAmis has stored a result. If that call
                // fails, an empty result is stored and the "no friends yet" line shows.
                if (_amis is { } amis)
                {
                    if (amis.Tous.Count == 0)
                    {
                        builder.OpenElement(362, "p");
                        builder.AddAttribute(363, "class", "sous-texte");
                        builder.AddContent(364, T.X("Aucun ami avec un compte vérifié pour l'instant. Écris son nom ci-dessous."));
                        builder.CloseElement();
                    }
                    // Custom lists are used when there are any. Otherwise every friend goes into
                    // one uncoloured default list, so the loop below always has something to walk.
                    IReadOnlyList<ListeAmisAOffrir> listes = amis.Listes is { Count: > 0 } propres
                        ? propres
                        : [new ListeAmisAOffrir(T.X("Mes amis"), null, amis.Tous)];
                    foreach (var liste in listes)
                    {
                        builder.OpenElement(365, "h4");
                        builder.AddAttribute(366, "class", "sous-titre");
                        // The list colour is used straight as an inline CSS colour. An empty
                        // colour leaves the style attribute empty.
                        builder.AddAttribute(367, "style", !string.IsNullOrEmpty(liste.Couleur) ? "color: " + liste.Couleur : "");
                        builder.AddContent(368, liste.Nom);
                        builder.CloseElement();
                        builder.OpenElement(370, "div");
                        builder.AddAttribute(371, "class", "ligne-actions");
                        foreach (var ami in liste.Amis)
                        {
                            builder.OpenElement(372, "label");
                            builder.AddAttribute(373, "class", "case case-ligne");
                            builder.OpenElement(374, "input");
                            builder.AddAttribute(375, "type", "checkbox");
                            // Ticks are kept in _amisChoisis by friend id and survive re-renders
                            // until OffrirAuxAmis clears them.
                            builder.AddAttribute(376, "checked", _amisChoisis.Contains(ami.Id));
                            builder.AddAttribute(377, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, e => CocherAmi(ami.Id, (bool)e.Value!)));
                            builder.CloseElement();
                            builder.AddContent(378, ami.RiotId ?? ami.Nom);
                            builder.CloseElement();
                        }
                        builder.CloseElement();
                    }
                }
                builder.OpenElement(379, "label");
                builder.AddAttribute(380, "class", "champ");
                builder.OpenElement(381, "span");
                builder.AddContent(382, T.X("Ou d'autres personnes (nom, Riot ID ou matricule, séparés par des virgules)"));
                builder.CloseElement();
                builder.OpenElement(383, "input");
                builder.AddAttribute(384, "maxlength", "300");
                builder.AddAttribute(385, "value", BindConverter.FormatValue(_billetA));
                builder.AddAttribute(386, "onchange", EventCallback.Factory.CreateBinder(this, (string v) => _billetA = v, _billetA));
                builder.SetUpdatesAttributeName("value");
                builder.CloseElement();
                builder.CloseElement();
                builder.OpenElement(388, "div");
                builder.AddAttribute(389, "class", "grille-2");
                builder.OpenElement(390, "label");
                builder.AddAttribute(391, "class", "champ");
                builder.OpenElement(392, "span");
                builder.AddContent(393, T.X("Un mot (facultatif)"));
                builder.CloseElement();
                builder.OpenElement(394, "input");
                builder.AddAttribute(395, "maxlength", "200");
                builder.AddAttribute(396, "value", BindConverter.FormatValue(_billetAMot));
                builder.AddAttribute(397, "onchange", EventCallback.Factory.CreateBinder(this, (string v) => _billetAMot = v, _billetAMot));
                builder.SetUpdatesAttributeName("value");
                builder.CloseElement();
                builder.CloseElement();
                builder.OpenElement(399, "label");
                builder.AddAttribute(400, "class", "case case-ligne");
                builder.OpenElement(401, "input");
                builder.AddAttribute(402, "type", "checkbox");
                // This box and the one in the requested-tickets form both bind _billetsAnonyme, so
                // ticking either one ticks the other and affects both gifts.
                builder.AddAttribute(403, "checked", BindConverter.FormatValue(_billetsAnonyme));
                builder.AddAttribute(404, "onchange", EventCallback.Factory.CreateBinder(this, (bool v) => _billetsAnonyme = v, _billetsAnonyme));
                builder.SetUpdatesAttributeName("checked");
                builder.CloseElement();
                builder.AddContent(405, T.X("Anonyme"));
                builder.CloseElement();
                builder.CloseElement();
                builder.OpenElement(407, "button");
                builder.AddAttribute(408, "class", "bouton");
                builder.AddAttribute(409, "type", "button");
                // PourAmis is recomputed on every render. The count on the button is the number of
                // distinct recipients after merging ticks and typed names.
                builder.AddAttribute(410, "disabled", Occupe || PourAmis.Count == 0);
                builder.AddAttribute(411, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OffrirAuxAmis));
                builder.AddContent(412, T.F("Offrir {0} billet(s) ({1} chacun)", PourAmis.Count, Ironman.Prix(c.Prix)));
                builder.CloseElement();
                builder.CloseElement();
            }

            // Billets offerts à ceux qui en demandent
            if (c.Etat == "inscriptions" && c.BilletsOfferts is { } offerts)
            {
                // Offered tickets show only while registration is open and the detail includes the
                // offered-ticket data.
                builder.OpenElement(413, "h3");
                builder.AddAttribute(414, "class", "sous-titre");
                builder.AddContent(415, T.X("Billets offerts"));
                builder.CloseElement();
                if (offerts.Donateurs is { Count: > 0 } donateurs)
                {
                    builder.OpenElement(416, "ul");
                    builder.AddAttribute(417, "class", "liste");
                    foreach (var donateur in donateurs)
                    {
                        builder.OpenElement(418, "li");
                        builder.OpenElement(419, "span");
                        builder.AddAttribute(420, "class", "liste-corps");
                        builder.OpenElement(421, "strong");
                        // A donor without a name is shown as anonymous. The message is added only
                        // when present.
                        builder.AddContent(422, !string.IsNullOrEmpty(donateur.Nom) ? donateur.Nom : T.X("Anonyme"));
                        builder.CloseElement();
                        builder.AddMarkupContent(423, " · ");
                        builder.AddContent(424, T.F("{0} billet(s)", donateur.Billets));
                        if (!string.IsNullOrEmpty(donateur.Message))
                        {
                            builder.OpenElement(425, "em");
                            builder.AddMarkupContent(426, " — ");
                            builder.AddContent(427, donateur.Message);
                            builder.CloseElement();
                        }
                        builder.CloseElement();
                        builder.CloseElement();
                    }
                    builder.CloseElement();
                }
                if (!c.JeSuisInscrit)
                {
                    // While a request is waiting, granted or used, its status replaces the request
                    // button. Any other value, including null or "expire", shows the button again.
                    if (offerts.MaDemande is "attente" or "accorde" or "utilise")
                    {
                        builder.OpenElement(428, "p");
                        builder.AddContent(429, offerts.MaDemande switch
                        {
                            "accorde" => T.X("Un billet t'est offert : ta place est payée. Inscris-toi dans les 48 h, sinon il passe au suivant."),
                            "utilise" => T.X("Ton billet offert a servi à ton inscription."),
                            _ => T.X("Ta demande est dans la file : les billets offerts vont aux demandeurs dans l'ordre d'arrivée."),
                        });
                        builder.CloseElement();
                        // A used ticket cannot be withdrawn, so only waiting or granted requests
                        // get the withdraw button.
                        if (offerts.MaDemande != "utilise")
                        {
                            builder.OpenElement(430, "button");
                            builder.AddAttribute(431, "class", "bouton-plume");
                            builder.AddAttribute(432, "type", "button");
                            builder.AddAttribute(433, "disabled", Occupe);
                            builder.AddAttribute(434, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, RetirerDemandeBillet));
                            builder.AddContent(435, T.X("Retirer ma demande"));
                            builder.CloseElement();
                        }
                    }
                    else
                    {
                        if (offerts.MaDemande == "expire")
                        {
                            builder.OpenElement(436, "p");
                            builder.AddAttribute(437, "class", "sous-texte");
                            builder.AddContent(438, T.X("Ton billet offert a expiré (pas d'inscription en 48 h). Tu peux en redemander un."));
                            builder.CloseElement();
                        }
                        builder.OpenElement(439, "button");
                        builder.AddAttribute(440, "class", "bouton-plume");
                        builder.AddAttribute(441, "type", "button");
                        builder.AddAttribute(442, "disabled", Occupe);
                        builder.AddAttribute(443, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, DemanderBillet));
                        // The wording changes with availability. The same DemanderBillet call is
                        // made either way, and its returned status decides the message.
                        builder.AddContent(444, offerts.Disponibles ? T.X("Prendre un billet offert") : T.X("Demander un billet offert"));
                        builder.CloseElement();
                    }
                }
                builder.OpenElement(445, "details");
                builder.AddAttribute(446, "class", "plus-options");
                builder.OpenElement(447, "summary");
                builder.AddContent(448, T.X("Offrir des billets à ceux qui en demandent"));
                builder.CloseElement();
                builder.OpenElement(450, "p");
                builder.AddAttribute(451, "class", "sous-texte");
                builder.AddContent(452, T.F("Le prix d'un billet ({0}) × le nombre, plus les taxes de ta région. Les billets vont aux joueurs qui en demandent, dans l'ordre d'arrivée.",
                    Ironman.Prix(c.Prix)));
                builder.CloseElement();
                builder.OpenElement(454, "div");
                builder.AddAttribute(455, "class", "grille-3");
                builder.OpenElement(456, "label");
                builder.AddAttribute(457, "class", "champ");
                builder.OpenElement(458, "span");
                builder.AddContent(459, T.X("Combien (1 à 100)"));
                builder.CloseElement();
                builder.OpenElement(460, "input");
                builder.AddAttribute(461, "type", "number");
                builder.AddAttribute(462, "min", "1");
                builder.AddAttribute(463, "max", "100");
                builder.AddAttribute(464, "step", "1");
                // Number binding uses the invariant culture, so the value parses the same way
                // whatever the page language is.
                builder.AddAttribute(465, "value", BindConverter.FormatValue(_billetsQuantite, CultureInfo.InvariantCulture));
                builder.AddAttribute(466, "onchange", EventCallback.Factory.CreateBinder(this, (int v) => _billetsQuantite = v, _billetsQuantite, CultureInfo.InvariantCulture));
                builder.SetUpdatesAttributeName("value");
                builder.CloseElement();
                builder.CloseElement();
                builder.OpenElement(468, "label");
                builder.AddAttribute(469, "class", "champ");
                builder.OpenElement(470, "span");
                builder.AddContent(471, T.X("Ton nom affiché"));
                builder.CloseElement();
                builder.OpenElement(472, "input");
                builder.AddAttribute(473, "maxlength", "60");
                // The displayed name is disabled while anonymous. OffrirBillets ignores it then
                // and sends a null name.
                builder.AddAttribute(474, "disabled", _billetsAnonyme);
                builder.AddAttribute(475, "value", BindConverter.FormatValue(_billetsNom));
                builder.AddAttribute(476, "onchange", EventCallback.Factory.CreateBinder(this, (string v) => _billetsNom = v, _billetsNom));
                builder.SetUpdatesAttributeName("value");
                builder.CloseElement();
                builder.CloseElement();
                builder.OpenElement(478, "label");
                builder.AddAttribute(479, "class", "champ");
                builder.OpenElement(480, "span");
                builder.AddContent(481, T.X("Un mot (facultatif)"));
                builder.CloseElement();
                builder.OpenElement(482, "input");
                builder.AddAttribute(483, "maxlength", "200");
                builder.AddAttribute(484, "value", BindConverter.FormatValue(_billetsMessage));
                builder.AddAttribute(485, "onchange", EventCallback.Factory.CreateBinder(this, (string v) => _billetsMessage = v, _billetsMessage));
                builder.SetUpdatesAttributeName("value");
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
                builder.OpenElement(487, "div");
                builder.AddAttribute(488, "class", "ligne-actions");
                builder.OpenElement(489, "label");
                builder.AddAttribute(490, "class", "case case-ligne");
                builder.OpenElement(491, "input");
                builder.AddAttribute(492, "type", "checkbox");
                builder.AddAttribute(493, "checked", BindConverter.FormatValue(_billetsAnonyme));
                builder.AddAttribute(494, "onchange", EventCallback.Factory.CreateBinder(this, (bool v) => _billetsAnonyme = v, _billetsAnonyme));
                builder.SetUpdatesAttributeName("checked");
                builder.CloseElement();
                builder.AddContent(495, T.X("Anonyme"));
                builder.CloseElement();
                builder.OpenElement(497, "button");
                builder.AddAttribute(498, "class", "bouton");
                builder.AddAttribute(499, "type", "button");
                // The button follows the same 1 to 100 range as the input. A typed 0 or 150
                // disables it, even though the browser still lets the value be entered.
                builder.AddAttribute(500, "disabled", Occupe || _billetsQuantite is < 1 or > 100);
                builder.AddAttribute(501, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OffrirBillets));
                builder.AddContent(502, T.X("Offrir ces billets"));
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
            }

            // Le skin de la 2e place
            if (c.Regles?.DeuxiemePlace is "skin" or "cash-skin" && c.JeSuisInscrit
                && c.Etat is "inscriptions" or "complet" or "en-cours")
            {
                // The skin choice applies only when second place pays a skin, the player is
                // registered, and the competition has not finished.
                builder.OpenElement(503, "h3");
                builder.AddAttribute(504, "class", "sous-titre");
                builder.AddContent(505, T.X("Mon skin si je finis 2e"));
                builder.CloseElement();
                // An existing choice shows as name (or champion if unnamed) plus RP, with 0 for an
                // unknown price.
                if (c.MonSkin is { } monSkin)
                {
                    builder.OpenElement(506, "p");
                    builder.AddContent(507, T.F("{0} ({1} RP)", monSkin.Nom ?? monSkin.Champion, monSkin.Rp ?? 0));
                    builder.AddContent(508, " ");
                    builder.OpenElement(509, "button");
                    builder.AddAttribute(510, "class", "lien-plume");
                    builder.AddAttribute(511, "type", "button");
                    builder.AddAttribute(512, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => _choixSkin = true));
                    builder.AddContent(513, T.X("Changer"));
                    builder.CloseElement();
                    builder.CloseElement();
                }
                // The picker shows when no skin is chosen yet, or after "Changer". Both cases
                // share the same form.
                if (c.MonSkin is null || _choixSkin)
                {
                    builder.OpenElement(514, "div");
                    builder.AddAttribute(515, "class", "grille-3");
                    builder.OpenElement(516, "label");
                    builder.AddAttribute(517, "class", "champ");
                    builder.OpenElement(518, "span");
                    builder.AddContent(519, T.X("Champion"));
                    builder.CloseElement();
                    builder.OpenElement(520, "input");
                    builder.AddAttribute(521, "placeholder", "Ahri");
                    builder.AddAttribute(522, "value", BindConverter.FormatValue(_skinChampion));
                    builder.AddAttribute(523, "onchange", EventCallback.Factory.CreateBinder(this, (string v) => _skinChampion = v, _skinChampion));
                    builder.SetUpdatesAttributeName("value");
                    builder.CloseElement();
                    builder.CloseElement();
                    builder.OpenElement(525, "div");
                    builder.AddAttribute(526, "class", "ligne-actions");
                    builder.OpenElement(527, "button");
                    builder.AddAttribute(528, "class", "bouton-plume");
                    builder.AddAttribute(529, "type", "button");
                    builder.AddAttribute(530, "disabled", Occupe || string.IsNullOrWhiteSpace(_skinChampion));
                    builder.AddAttribute(531, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, LireSkins));
                    builder.AddContent(532, T.X("Voir ses skins"));
                    builder.CloseElement();
                    builder.CloseElement();
                    builder.CloseElement();
                    // Tiles appear only after LireSkins has returned a non-empty list for the
                    // typed champion.
                    if (_skins.Count > 0)
                    {
                        builder.OpenElement(533, "div");
                        builder.AddAttribute(534, "class", "grille-images-liste skins-ironman");
                        foreach (var sk in _skins)
                        {
                            builder.OpenElement(535, "button");
                            builder.AddAttribute(536, "type", "button");
                            // The tile whose Num equals _skinNum gets the "choisi" class. Clicking
                            // a tile only stores its Num.
                            builder.AddAttribute(537, "class", "grille-image " + (sk.Num == _skinNum ? "choisi" : ""));
                            builder.AddAttribute(538, "title", sk.Nom);
                            builder.AddAttribute(539, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => _skinNum = sk.Num));
                            if (!string.IsNullOrEmpty(sk.Image))
                            {
                                builder.OpenElement(540, "img");
                                builder.AddAttribute(541, "src", sk.Image);
                                builder.AddAttribute(542, "alt", "");
                                builder.AddAttribute(543, "loading", "lazy");
                                builder.CloseElement();
                            }
                            builder.OpenElement(544, "span");
                            builder.AddContent(545, sk.Nom);
                            builder.CloseElement();
                            builder.CloseElement();
                        }
                        builder.CloseElement();
                        // The RP ceiling comes from the rules, falling back to 1820 when the rules
                        // give none. The null-forgiving operator relies on the section test above,
                        // which already needed Regles.
                        var rpMax = c.Regles!.SkinValeurRp ?? 1820;
                        builder.OpenElement(547, "div");
                        builder.AddAttribute(548, "class", "grille-3");
                        builder.OpenElement(549, "label");
                        builder.AddAttribute(550, "class", "champ");
                        builder.OpenElement(551, "span");
                        builder.AddContent(552, T.F("Son prix en RP (maximum {0})", rpMax));
                        builder.CloseElement();
                        builder.OpenElement(553, "input");
                        builder.AddAttribute(554, "type", "number");
                        builder.AddAttribute(555, "min", "1");
                        builder.AddAttribute(556, "max", rpMax);
                        builder.AddAttribute(557, "value", BindConverter.FormatValue(_skinRp, CultureInfo.InvariantCulture));
                        builder.AddAttribute(558, "onchange", EventCallback.Factory.CreateBinder(this, (int v) => _skinRp = v, _skinRp, CultureInfo.InvariantCulture));
                        builder.SetUpdatesAttributeName("value");
                        builder.CloseElement();
                        builder.CloseElement();
                        builder.OpenElement(560, "div");
                        builder.AddAttribute(561, "class", "ligne-actions");
                        builder.OpenElement(562, "button");
                        builder.AddAttribute(563, "class", "bouton");
                        builder.AddAttribute(564, "type", "button");
                        // Choosing needs a clicked tile and a positive price. The price is not
                        // compared with rpMax here.
                        builder.AddAttribute(565, "disabled", Occupe || _skinNum <= 0 || _skinRp <= 0);
                        builder.AddAttribute(566, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ChoisirSkin));
                        builder.AddContent(567, T.X("Choisir ce skin"));
                        builder.CloseElement();
                        builder.CloseElement();
                        builder.CloseElement();
                        builder.OpenElement(569, "p");
                        builder.AddAttribute(570, "class", "sous-texte");
                        builder.AddContent(571, T.X("Vérifie le prix dans la boutique du client LoL."));
                        builder.CloseElement();
                    }
                }
            }

            // Mon gain en argent : l'adresse Interac
            if (c.MonGain is { Sorte: "argent" } gain)
            {
                // A cash prize shows its place and amount. The Interac form appears until the
                // winner's address has been given.
                builder.OpenElement(572, "h3");
                builder.AddAttribute(573, "class", "sous-titre");
                builder.AddContent(574, T.F("Bravo ! {0}e place : {1}", gain.Place, Argent(gain.Cents)));
                builder.CloseElement();
                if (!gain.AdresseDonnee)
                {
                    builder.OpenElement(575, "form");
                    builder.AddAttribute(576, "class", "formulaire ligne-actions");
                    builder.AddAttribute(577, "onsubmit", EventCallback.Factory.Create<EventArgs>(this, DonnerInterac));
                    // Default is prevented so the browser does not submit and reload the page.
                    // DonnerInterac runs instead.
                    builder.AddEventPreventDefaultAttribute(578, "onsubmit", true);
                    builder.OpenElement(579, "label");
                    builder.AddAttribute(580, "class", "champ");
                    builder.OpenElement(581, "span");
                    builder.AddContent(582, T.X("Ton adresse Interac (courriel ou cellulaire)"));
                    builder.CloseElement();
                    builder.OpenElement(583, "input");
                    builder.AddAttribute(584, "maxlength", "120");
                    builder.AddAttribute(585, "value", BindConverter.FormatValue(_interac));
                    builder.AddAttribute(586, "onchange", EventCallback.Factory.CreateBinder(this, (string v) => _interac = v, _interac));
                    builder.SetUpdatesAttributeName("value");
                    builder.CloseElement();
                    builder.CloseElement();
                    builder.OpenElement(588, "button");
                    builder.AddAttribute(589, "class", "bouton");
                    builder.AddAttribute(590, "type", "submit");
                    builder.AddAttribute(591, "disabled", Occupe || string.IsNullOrWhiteSpace(_interac));
                    builder.AddContent(592, T.X("Envoyer"));
                    builder.CloseElement();
                    builder.CloseElement();
                }
                else
                {
                    builder.OpenElement(593, "p");
                    builder.AddAttribute(594, "class", "sous-texte");
                    // Once the address is given, "verse" marks the transfer done; any other status
                    // shows that it is pending.
                    builder.AddContent(595, gain.Statut == "verse" ? T.X("Versé ✓") : T.X("Adresse reçue : le virement arrive bientôt."));
                    builder.CloseElement();
                }
            }

            // Cadeau au gagnant
            if (c.Etat is "inscriptions" or "complet")
            {
                // Winner gifts are accepted only before launch, while registration is open or
                // full.
                builder.OpenElement(596, "h3");
                builder.AddAttribute(597, "class", "sous-titre");
                builder.AddContent(598, T.X("Offrir un cadeau au gagnant"));
                builder.CloseElement();
                // The running total shows only when it is present and above zero.
                if (c.CadeauxCents is int deja && deja > 0)
                {
                    builder.OpenElement(599, "p");
                    builder.AddAttribute(600, "class", "sous-texte");
                    builder.AddContent(601, T.F("{0} en cadeaux jusqu'ici.", Argent(deja)));
                    builder.CloseElement();
                }
                builder.OpenElement(602, "div");
                builder.AddAttribute(603, "class", "ligne-actions");
                // Amounts are in cents. Argent turns 2500 into 2500 / 100 = 25.00, formats it with
                // N2 in the current culture, and appends " $".
                foreach (var montant in new[] { 500, 1000, 2500 })
                {
                    builder.OpenElement(604, "button");
                    builder.AddAttribute(605, "class", "bouton-plume");
                    builder.AddAttribute(606, "type", "button");
                    builder.AddAttribute(607, "disabled", Occupe);
                    // Each button's lambda captures its own montant. A foreach variable is fresh
                    // on each iteration, so every button sends its own amount.
                    builder.AddAttribute(608, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Cadeau(montant)));
                    builder.AddContent(609, Argent(montant));
                    builder.CloseElement();
                }
                builder.OpenElement(610, "label");
                builder.AddAttribute(611, "class", "case case-ligne");
                builder.OpenElement(612, "input");
                builder.AddAttribute(613, "type", "checkbox");
                builder.AddAttribute(614, "checked", BindConverter.FormatValue(_cadeauAnonyme));
                builder.AddAttribute(615, "onchange", EventCallback.Factory.CreateBinder(this, (bool v) => _cadeauAnonyme = v, _cadeauAnonyme));
                builder.SetUpdatesAttributeName("checked");
                builder.CloseElement();
                builder.AddContent(616, T.X("Anonyme"));
                builder.CloseElement();
                builder.CloseElement();
            }

            if (c.Regles?.DeuxiemePlace is "skin" or "cash-skin" && c.Etat == "termine" && c.JeSuisInscrit)
            {
                // After the end, a registered player can confirm that the second-place skin
                // arrived. The page does not check whether this player actually came second.
                builder.OpenElement(617, "button");
                builder.AddAttribute(618, "class", "bouton-plume");
                builder.AddAttribute(619, "type", "button");
                builder.AddAttribute(620, "disabled", Occupe);
                builder.AddAttribute(621, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, SkinRecu));
                builder.AddContent(622, T.X("J'ai reçu mon skin (2e place)"));
                builder.CloseElement();
            }

            // Le bilan, pour l'organisateur
            if (c.PeutGerer && c.Bilan is { Lignes: { Count: > 0 } lignes } bilan)
            {
                // The breakdown is for managers and needs at least one line. A provisional
                // breakdown adds the note that amounts are fixed at lock time.
                builder.OpenElement(623, "h3");
                builder.AddAttribute(624, "class", "sous-titre");
                builder.AddContent(625, T.X("Qui fait quoi"));
                builder.CloseElement();
                if (bilan.Provisoire)
                {
                    builder.OpenElement(626, "p");
                    builder.AddAttribute(627, "class", "sous-texte");
                    builder.AddContent(628, T.X("Estimation : les montants finaux sont fixés au verrouillage. Les joueurs ne voient pas ces chiffres."));
                    builder.CloseElement();
                }
                builder.OpenElement(629, "table");
                builder.AddAttribute(630, "class", "manuscrit bilan-ironman");
                builder.OpenElement(631, "tbody");
                foreach (var ligne in lignes)
                {
                    builder.OpenElement(632, "tr");
                    // A "verse" line is an outgoing payment. It gets the row class and a minus
                    // sign before the amount.
                    builder.AddAttribute(633, "class", ligne.Sens == "verse" ? "verse" : "");
                    builder.OpenElement(634, "td");
                    builder.AddContent(635, ligne.Qui);
                    builder.CloseElement();
                    builder.OpenElement(636, "td");
                    builder.AddContent(637, ligne.Quoi);
                    builder.CloseElement();
                    builder.OpenElement(638, "td");
                    builder.AddAttribute(639, "class", "montant");
                    builder.AddContent(640, ligne.Sens == "verse" ? "− " : "");
                    builder.AddContent(641, Argent(ligne.Cents));
                    builder.CloseElement();
                    builder.CloseElement();
                }
                builder.CloseElement();
                builder.CloseElement();
                // The break-even line shows only when the server sends a ticket count.
                if (bilan.SeuilRentabiliteBillets is int seuil)
                {
                    builder.OpenElement(642, "p");
                    builder.AddAttribute(643, "class", "sous-texte");
                    builder.AddContent(644, T.F("Tu rentres dans ton argent à partir de {0} billets vendus.", seuil));
                    builder.CloseElement();
                }
            }

            // Le pot
            if (c.Pot is { } pot)
            {
                // The pot shows its net amount, then one line per share. A share marked Don gets
                // the bread mark.
                builder.OpenElement(645, "h3");
                builder.AddAttribute(646, "class", "sous-titre");
                builder.AddContent(647, T.X("Le pot"));
                builder.CloseElement();
                builder.OpenElement(649, "p");
                builder.AddContent(650, T.F("{0} après Stripe et taxes.", Argent(pot.NetCents)));
                builder.CloseElement();
                builder.OpenElement(652, "ul");
                builder.AddAttribute(653, "class", "liste");
                foreach (var part in pot.Parts)
                {
                    builder.OpenElement(654, "li");
                    builder.OpenElement(655, "span");
                    builder.AddAttribute(656, "class", "liste-corps");
                    builder.AddContent(657, (part.Don ?? false) ? "🍞 " : "");
                    builder.AddContent(658, NomPart(part.Qui));
                    // A zero or negative percentage is hidden. "0.#" keeps at most one decimal, so
                    // 12.5 shows as "12.5 %" (or "12,5 %", depending on culture) and 30 shows as
                    // "30 %".
                    builder.AddContent(659, part.Pct > 0d ? $" · {part.Pct:0.#} %" : "");
                    builder.CloseElement();
                    builder.OpenElement(660, "strong");
                    builder.AddContent(661, Argent(part.Cents));
                    builder.CloseElement();
                    builder.CloseElement();
                }
                builder.CloseElement();
            }

            // Les catégories
            if (c.Regles?.Categories is { Count: > 0 } categories)
            {
                // Categories need at least one entry. Each line shows its rank range and then only
                // the optional parts that are set.
                builder.OpenElement(662, "h3");
                builder.AddAttribute(663, "class", "sous-titre");
                builder.AddContent(664, T.X("Catégories"));
                builder.CloseElement();
                builder.OpenElement(666, "ul");
                builder.AddAttribute(667, "class", "liste");
                foreach (var cat in categories)
                {
                    builder.OpenElement(668, "li");
                    builder.OpenElement(669, "span");
                    builder.AddAttribute(670, "class", "liste-corps");
                    builder.OpenElement(671, "strong");
                    builder.AddContent(672, cat.Nom);
                    builder.CloseElement();
                    builder.AddMarkupContent(673, " · ");
                    builder.AddContent(674, Ironman.NomRang(cat.EloMin));
                    builder.AddMarkupContent(675, " → ");
                    builder.AddContent(676, Ironman.NomRang(cat.EloMax));
                    if (cat.PrixCents is int prix)
                    {
                        builder.OpenElement(677, "span");
                        builder.AddMarkupContent(678, " · ");
                        // A category price in cents is wrapped as a CAD PrixIronman so that it
                        // goes through the same Ironman.Prix formatter as the main price.
                        builder.AddContent(679, Ironman.Prix(new PrixIronman(prix, "CAD")));
                        builder.CloseElement();
                    }
                    if (cat.Vagues > 1)
                    {
                        builder.OpenElement(680, "span");
                        builder.AddMarkupContent(681, " · ");
                        builder.AddContent(682, T.F("{0} vagues", cat.Vagues));
                        builder.CloseElement();
                    }
                    if (cat.BonusDebloque ?? false)
                    {
                        builder.OpenElement(683, "span");
                        builder.AddAttribute(684, "class", "etiquette vert");
                        builder.AddContent(685, T.X("Bonus débloqué ✓"));
                        builder.CloseElement();
                    }
                    builder.CloseElement();
                    builder.OpenElement(687, "span");
                    builder.AddAttribute(688, "class", "sous-texte");
                    // Per-category sign-up counts are shown to managers only. Everyone else gets
                    // an empty span, so the line layout stays the same.
                    builder.AddContent(689, c.PeutGerer && cat.Inscrits is int nombre ? T.F("{0} inscrits", nombre) : "");
                    builder.CloseElement();
                    builder.CloseElement();
                }
                builder.CloseElement();
            }

            // L'organisateur
            if (c.PeutGerer)
            {
                builder.OpenElement(690, "h3");
                builder.AddAttribute(691, "class", "sous-titre");
                builder.AddContent(692, T.X("Organisateur"));
                builder.CloseElement();
                // The contribution button is for house competitions or full admins. It opens the
                // competition path through Site.Ouvrir.
                if ((c.Organisateur?.Maison ?? false) || Moi?.Admin == "complet")
                {
                    builder.OpenElement(693, "button");
                    builder.AddAttribute(694, "class", "bouton-plume");
                    builder.AddAttribute(695, "type", "button");
                    builder.AddAttribute(696, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Site.Ouvrir($"/ironman/{Id}")));
                    builder.AddMarkupContent(697, "💰 ");
                    builder.AddContent(698, T.X("Régler la contribution (sur le site)"));
                    builder.CloseElement();
                }
                builder.OpenElement(699, "a");
                builder.AddAttribute(700, "class", "lien-plume");
                builder.AddAttribute(701, "href", "admin/signalements");
                builder.AddContent(702, T.X("Les signalements de mes matchs"));
                builder.CloseElement();
                builder.OpenElement(704, "label");
                builder.AddAttribute(705, "class", "champ");
                builder.OpenElement(706, "span");
                builder.AddContent(707, T.X("Photo de la carte avec les zones permises"));
                builder.CloseElement();
                // The map-limits photo is uploaded as soon as a file is picked. The accept list
                // only filters the browser's file dialog.
                builder.OpenComponent<InputFile>(709);
                builder.AddComponentParameter(710, "OnChange", EventCallback.Factory.Create<InputFileChangeEventArgs>(this, EnvoyerLimites));
                builder.AddComponentParameter(711, "accept", "image/png,image/jpeg,image/webp");
                builder.CloseComponent();
                builder.CloseElement();
                builder.OpenElement(713, "div");
                builder.AddAttribute(714, "class", "ligne-actions");
                // Launch and cancel exist only before launch. Deletion is allowed for a cancelled
                // competition or one still open, so a full competition must be cancelled first.
                if (c.Etat is "inscriptions" or "complet")
                {
                    builder.OpenElement(715, "button");
                    builder.AddAttribute(716, "class", "bouton-plume");
                    builder.AddAttribute(717, "type", "button");
                    builder.AddAttribute(718, "disabled", Occupe);
                    builder.AddAttribute(719, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Gerer("lancer")));
                    builder.AddContent(720, T.X("Lancer"));
                    builder.CloseElement();
                    builder.OpenElement(722, "button");
                    builder.AddAttribute(723, "class", "bouton-plume danger");
                    builder.AddAttribute(724, "type", "button");
                    builder.AddAttribute(725, "disabled", Occupe);
                    builder.AddAttribute(726, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Gerer("annuler")));
                    builder.AddContent(727, T.X("Annuler (les billets restent dans les comptes)"));
                    builder.CloseElement();
                }
                if (c.Etat is "annule" or "inscriptions")
                {
                    builder.OpenElement(728, "button");
                    builder.AddAttribute(729, "class", "bouton-plume danger");
                    builder.AddAttribute(730, "type", "button");
                    builder.AddAttribute(731, "disabled", Occupe);
                    builder.AddAttribute(732, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Supprimer));
                    // The first click arms the confirmation and relabels the button. Only a second
                    // click deletes.
                    builder.AddContent(733, _confirmerSuppression ? T.X("Oui, supprimer pour de bon") : T.X("Supprimer"));
                    builder.CloseElement();
                }
                builder.CloseElement();
            }
            // Closes the registration section, which opened inside the two-column grid.
            builder.CloseElement();

            // -- Les règles -------------------------------------------------------
            builder.OpenElement(735, "section");
            // The rules column. The nexus rule is always listed; every other line depends on a
            // rule being set.
            builder.AddAttribute(736, "class", "cadre");
            builder.OpenElement(737, "h2");
            builder.AddAttribute(738, "class", "titre");
            builder.AddContent(739, T.X("Les règles"));
            builder.CloseElement();
            builder.OpenElement(741, "ul");
            builder.AddAttribute(742, "class", "nouveautes-liste");
            builder.OpenElement(743, "li");
            builder.AddContent(744, T.X("Le gagnant est celui qui détruit le nexus adverse."));
            builder.CloseElement();
            if (c.Regles?.DeuxiemePlace is "skin" or "rien" or "cash-skin")
            {
                // Regles is known to be non-null here because the `is` test above matched one of
                // three values.
                var regles = c.Regles!;
                builder.OpenElement(745, "li");
                builder.AddContent(746, regles.DeuxiemePlace switch
                {
                    "skin" => regles.SkinValeurRp is int rpSkin
                        ? T.F("2e place : un skin jusqu'à {0} RP.", rpSkin)
                        : T.X("2e place : un skin."),
                    "cash-skin" => regles.SkinValeurRp is int rpCash
                        ? T.F("2e place : de l'argent et un skin jusqu'à {0} RP.", rpCash)
                        : T.X("2e place : de l'argent et un skin."),
                    _ => T.X("2e place : rien ; sa part va au gagnant."),
                });
                builder.CloseElement();
            }
            if (c.Regles?.ChampionsBrules ?? false)
            {
                builder.OpenElement(747, "li");
                builder.OpenElement(748, "strong");
                builder.AddContent(749, T.X("Vrai Iron Man : un champion joué par l'un ou l'autre joueur d'une partie est brûlé pour les deux ; aucun des deux ne peut le reprendre de toute la compétition. Le rejouer = partie perdue."));
                builder.CloseElement();
                builder.CloseElement();
            }
            // Any series value other than the two named ones reads as Bo1 everywhere.
            if (c.Regles?.Series is { } series)
            {
                builder.OpenElement(750, "li");
                builder.AddContent(751, series switch
                {
                    "bo1-bo3-bo5" => T.X("Bo1, puis Bo3 en demi-finale et Bo5 en finale."),
                    "bo1-bo3" => T.X("Bo1, puis Bo3 en demi-finale et en finale."),
                    _ => T.X("Bo1 partout."),
                });
                builder.CloseElement();
            }
            if (c.Regles is { } r)
            {
                if (r.VoieMilieu ?? false)
                {
                    builder.OpenElement(752, "li");
                    builder.AddContent(753, T.X("Voie du milieu seulement : pas de jungle (ni camps, ni objectifs) ; on ne sort de la voie que pour retourner à la base."));
                    builder.OpenElement(755, "small");
                    builder.AddAttribute(756, "class", "sous-texte");
                    builder.AddContent(757, T.X("Le serveur vérifie la position de chaque joueur à chaque minute ; un écart est montré à l'organisateur, jamais puni tout seul."));
                    builder.CloseElement();
                    builder.CloseElement();
                }
                if (r.TempsLimiteMin is int minutes)
                {
                    builder.OpenElement(758, "li");
                    // AuTemps "points" picks the points winner. Any other value, or none, picks
                    // the gold winner.
                    builder.AddContent(759, T.F("Temps limite : {0} minutes. Ensuite, gagne {1}.", minutes,
                        r.AuTemps == "points" ? T.X("celui qui a le plus de points Ironman") : T.X("celui qui a le plus d'or")));
                    builder.CloseElement();
                }
                // A fixed mirror champion takes precedence. The generic mirror line shows only
                // when no champion is named.
                if (!string.IsNullOrEmpty(r.ChampionMiroir))
                {
                    builder.OpenElement(760, "li");
                    builder.AddContent(761, T.F("Champion imposé : {0} (les deux joueurs).", r.ChampionMiroir));
                    builder.CloseElement();
                }
                else if (r.ModeChampions == "miroir")
                {
                    builder.OpenElement(762, "li");
                    builder.AddContent(763, T.X("Miroir : les deux joueurs jouent le même champion."));
                    builder.CloseElement();
                }
                if (r.ChampionsPermis is { Count: > 0 } permis)
                {
                    builder.OpenElement(764, "li");
                    builder.AddContent(765, T.X("Champions permis :"));
                    builder.AddContent(766, " ");
                    builder.AddContent(767, string.Join(", ", permis));
                    builder.CloseElement();
                }
                if (r.BanAleatoire ?? false)
                {
                    builder.OpenElement(768, "li");
                    // Once the bans have been drawn they are listed. Before that, the line
                    // describes the draw that happens at launch.
                    builder.AddContent(769, r.BansTires is { Count: > 0 } tires
                        ? T.X("Tirés au hasard :") + " " + string.Join(", ", tires)
                        : T.X("5 champions tirés au hasard au lancement (un par poste)."));
                    builder.CloseElement();
                }
                // Objectives are listed only for the "faille" map; on other maps the line is left
                // out.
                if (c.Carte == "faille")
                {
                    builder.OpenElement(770, "li");
                    builder.AddContent(771, T.X("Objectifs :"));
                    builder.AddContent(772, " ");
                    builder.AddContent(773, ObjectifsPermis(r));
                    builder.CloseElement();
                }
                if (r.ChampionsBannis is { Count: > 0 } champions)
                {
                    builder.OpenElement(774, "li");
                    builder.AddContent(775, T.X("Champions bannis :"));
                    builder.AddContent(776, " ");
                    builder.AddContent(777, string.Join(", ", champions));
                    builder.CloseElement();
                }
                if (r.ObjetsBannis is { Count: > 0 } objets)
                {
                    builder.OpenElement(778, "li");
                    builder.AddContent(779, T.X("Objets bannis :"));
                    builder.AddContent(780, " ");
                    builder.AddContent(781, string.Join(", ", objets));
                    builder.CloseElement();
                }
                if (r.SortsBannis is { Count: > 0 } sorts)
                {
                    builder.OpenElement(782, "li");
                    builder.AddContent(783, T.X("Sorts bannis :"));
                    builder.AddContent(784, " ");
                    builder.AddContent(785, string.Join(", ", sorts));
                    builder.CloseElement();
                }
                if (!string.IsNullOrEmpty(r.Depart))
                {
                    builder.OpenElement(786, "li");
                    builder.AddContent(787, T.X("Départ imposé :"));
                    builder.AddContent(788, " ");
                    builder.AddContent(789, r.Depart);
                    builder.CloseElement();
                }
            }
            builder.CloseElement();

            // Burned champions are shown only to a registered player in a burned-champion
            // competition.
            if ((c.Regles?.ChampionsBrules ?? false) && c.JeSuisInscrit)
            {
                builder.OpenElement(790, "h3");
                builder.AddAttribute(791, "class", "sous-titre");
                builder.AddContent(792, T.X("Mes champions brûlés"));
                builder.CloseElement();
                builder.OpenElement(794, "p");
                builder.AddContent(795, c.MesChampionsJoues is { Count: > 0 } joues
                    ? string.Join(", ", joues)
                    : T.X("Aucun pour l'instant."));
                builder.CloseElement();
            }
            if (!string.IsNullOrEmpty(c.Regles?.Texte))
            {
                builder.OpenElement(796, "p");
                builder.AddAttribute(797, "class", "texte-regles");
                builder.AddContent(798, c.Regles.Texte);
                builder.CloseElement();
            }
            if (!string.IsNullOrEmpty(c.Regles?.ImageLimites))
            {
                builder.OpenElement(799, "h3");
                builder.AddAttribute(800, "class", "sous-titre");
                builder.AddContent(801, T.X("Les limites de la carte"));
                builder.CloseElement();
                builder.OpenElement(803, "img");
                builder.AddAttribute(804, "class", "image-limites");
                builder.AddAttribute(805, "src", c.Regles.ImageLimites);
                builder.AddAttribute(806, "alt", T.X("Les limites de la carte"));
                builder.AddAttribute(807, "loading", "lazy");
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.CloseElement();

            // -- Le tableau -------------------------------------------------------
            if (c.Tableau is { Count: > 0 } tableau)
            {
                // The bracket section exists only when there is at least one match.
                builder.OpenElement(808, "section");
                builder.AddAttribute(809, "class", "cadre");
                builder.OpenElement(810, "h2");
                builder.AddAttribute(811, "class", "titre");
                builder.AddContent(812, T.X("Le tableau"));
                builder.CloseElement();
                IReadOnlyList<MatchIronman> matchs = tableau;
                // Distinct non-null categories decide whether tabs are needed. One category or
                // none shows the bracket without tabs.
                var categoriesMatchs = tableau.Where(m => m.Categorie != null).Select(m => m.Categorie!).Distinct().ToList();
                if (categoriesMatchs.Count > 1)
                {
                    // A stale or missing _categorie falls back to the first category found, so the
                    // active tab always exists in the current bracket.
                    var actif = _categorie is not null && categoriesMatchs.Contains(_categorie) ? _categorie : categoriesMatchs[0];
                    builder.OpenComponent<Onglets>(813);
                    builder.AddComponentParameter(814, "Choix", (IReadOnlyList<(string, string)>)categoriesMatchs.Select(x => (x, x)).ToList());
                    builder.AddComponentParameter(815, "Actif", actif);
                    builder.AddComponentParameter(816, "ActifChanged", EventCallback.Factory.Create<string>(this, (string n) => _categorie = n));
                    builder.CloseComponent();
                    // Matches with no category stay visible in every tab; only matches of other
                    // categories are hidden.
                    matchs = tableau.Where(m => m.Categorie == null || m.Categorie == actif).ToList();
                }
                builder.OpenComponent<TableauIronman>(817);
                builder.AddComponentParameter(818, "Matchs", matchs);
                builder.AddComponentParameter(819, "Joueur", Moi?.NomUtilisateur);
                builder.AddComponentParameter(820, "RiotId", Moi?.Riot?.RiotId);
                // TableauIronman raises SurCode with a match to fetch its lobby code, and
                // SurCopier with a code to put on the clipboard.
                builder.AddComponentParameter(821, "SurCode", EventCallback.Factory.Create<MatchIronman>(this, ObtenirCode));
                builder.AddComponentParameter(822, "SurCopier", EventCallback.Factory.Create<string>(this, Copier));
                builder.CloseComponent();
                builder.OpenElement(824, "p");
                builder.AddAttribute(825, "class", "sous-texte");
                builder.AddContent(826, T.X("Pour jouer ton match : obtiens le code, puis dans le client LoL → Jouer → le trophée → colle le code."));
                builder.CloseElement();
                builder.CloseElement();
            }

            // -- Le merci après l'inscription --------------------------------------
            builder.OpenComponent<Fenetre>(827);
            // The thank-you window is always part of the tree; _merci decides whether it is open.
            // Closing it from either the window or the button clears the flag.
            builder.AddComponentParameter(828, "Ouverte", _merci);
            builder.AddComponentParameter(829, "Rubrique", "Gratias");
            builder.AddComponentParameter(830, "Titre", T.X("Merci, tu es inscrit !"));
            builder.AddComponentParameter(831, "SurFermeture", EventCallback.Factory.Create(this, FermerMerci));
            builder.AddAttribute(832, "ChildContent", (RenderFragment)(b =>
            {
                b.OpenElement(833, "p");
                b.AddContent(834, T.F("Bonne chance dans ton match du {0}, à {1}. Merci à toi !",
                    c.Debut.ToLocalTime().ToString("dddd d MMMM"), c.Debut.ToLocalTime().ToString("HH:mm")));
                b.CloseElement();
                b.OpenElement(836, "p");
                b.AddContent(837, T.X("N'oublie pas : si tu streames, partage ta chaîne et mets-toi en ligne."));
                b.AddContent(838, " ");
                b.OpenElement(839, "a");
                b.AddAttribute(840, "class", "lien-plume");
                b.AddAttribute(841, "href", "reseaux");
                b.AddContent(842, T.X("Ma chaîne"));
                b.CloseElement();
                b.CloseElement();
                b.OpenElement(844, "p");
                b.AddContent(845, T.X("Si tu enregistres chacun de tes matchs Ironman, partage-les avec nous pour qu'on les garde pour toujours !"));
                var lienVideos = c.LienVideos;
                // The video link is offered only when it parses as an absolute URL whose host ends
                // with the site's own domain. Any other value falls back to the replays page.
                if (!string.IsNullOrEmpty(lienVideos)
                    && Uri.TryCreate(lienVideos, UriKind.Absolute, out var adresse)
                    && adresse.Host.EndsWith("sydario.com", StringComparison.OrdinalIgnoreCase))
                {
                    b.OpenElement(846, "a");
                    b.AddAttribute(847, "class", "lien-plume");
                    b.AddAttribute(848, "href", lienVideos);
                    b.AddAttribute(849, "target", "_blank");
                    b.AddAttribute(850, "rel", "noopener");
                    b.AddContent(851, T.X("Partager mes vidéos"));
                    b.CloseElement();
                }
                else
                {
                    b.OpenElement(852, "a");
                    b.AddAttribute(853, "class", "lien-plume");
                    b.AddAttribute(854, "href", "rediffusions");
                    b.AddContent(855, T.X("Les rediffusions"));
                    b.CloseElement();
                }
                b.CloseElement();
                b.OpenElement(857, "div");
                b.AddAttribute(858, "class", "ligne-actions");
                b.OpenElement(859, "button");
                b.AddAttribute(860, "class", "bouton");
                b.AddAttribute(861, "type", "button");
                b.AddAttribute(862, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, FermerMerci));
                b.AddContent(863, T.X("Bonne chance à moi !"));
                b.CloseElement();
                b.CloseElement();
            }));
            builder.CloseComponent();

            // Live matches show only while the competition is running, filtered to this
            // competition and highlighted for the current player.
            if (c.Etat == "en-cours")
            {
                builder.OpenComponent<MatchsEnDirect>(864);
                builder.AddComponentParameter(865, "Sorte", "ironman");
                builder.AddComponentParameter(866, "Id", (long?)Id);
                builder.AddComponentParameter(867, "MoiId", Moi?.Id);
                builder.CloseComponent();
            }
        }
        // Closes the outer screen div opened at the top of the method, whichever body was chosen.
        builder.CloseElement();
    }

    /// <summary>
    /// Bound from the {Id:long} route segment. The route constraint rejects non-numeric ids before
    /// the page is created.
    /// </summary>
    [Parameter] public long Id { get; set; }

    protected override void OnInitialized()
    {
        // Subscribes before the base initialisation so a return from the site triggers
        // SurRetourSite. Dispose removes the handler.
        Site.AccueilAffiche += SurRetourSite;
        base.OnInitialized();
    }

    /// <summary>
    /// Used both as the window's close callback and by the button inside it.
    /// </summary>
    private void FermerMerci() => _merci = false;

    protected override async Task ChargerAsync()
    {
        // The flag is cleared first so a successful reload after an earlier "bientot" error shows
        // the competition again.
        _bientot = false;
        try
        {
            // On success this also loads the player's teams (open registration, not registered,
            // not yet loaded) and the state list (regional "etat", not yet loaded), each at most
            // once. Only an ApiErreur with code "bientot" is caught here; other failures leave
            // this method.
            _c = await Api.IronmanAsync(Id);
            // Le message s'affiche une fois.
            if (_c is { JeSuisInscrit: true, MonInscription: { } m, Etat: "inscriptions" or "complet" })
            {
                // MarquerVu is keyed by player and inscription id. The window opens only when that
                // call returns true for the key.
                if (Moi is not null && Reglages.MarquerVu(Moi.Id, $"ironman-merci:{m.Id}")) _merci = true;
            }
            // Les équipes du joueur, pour l'inscription d'une équipe.
            if (_c.Etat == "inscriptions" && !_c.JeSuisInscrit && _mesEquipes is null) await LireMesEquipes();
            // Les états, pour une compétition régionale.
            if (_c.Regles?.Regional == "etat" && _etats is null)
                _etats = await Api.RegionsListeIronmanAsync();
        }
        catch (ApiErreur ex) when (ex.Code == "bientot")
        {
            // Le mode n'est pas ouvert au public : on n'affiche rien d'une compétition en aperçu.
            _bientot = true;
        }
    }

    /// <summary>
    /// The event handler is not async, so the work is posted through InvokeAsync onto the
    /// renderer's context and the returned task is discarded. StateHasChanged then redraws with the
    /// reloaded data.
    /// </summary>
    private void SurRetourSite() => _ = InvokeAsync(async () =>
    {
        // Retour du site : on relit le serveur, pas la copie gardée.
        using (ApiBriberixHttp.ForcerReseau()) await RechargerAsync();
        StateHasChanged();
    });

    /// <summary>
    /// Loads the teams and preselects a default. Clearing the ticks keeps choices from an earlier
    /// team from carrying over.
    /// </summary>
    private async Task LireMesEquipes()
    {
        // An API error is swallowed and leaves _mesEquipes unchanged. The default team is not
        // recomputed, so the form falls back to naming teammates.
        try { _mesEquipes = await Api.MesEquipesIronmanAsync(); }
        catch (ApiErreur) { return; }
        // Picks the first team of the competition's format that the player captains. With none, 0
        // selects the by-hand option.
        _equipe = _mesEquipes.Equipes?.FirstOrDefault(e => e.Format == _c?.Format && e.Capitaine)?.Id ?? 0;
        _joueursChoisis.Clear();
    }

    /// <summary>
    /// Selected state name for regional sign-up. The empty string is the "—" option and is sent as
    /// null.
    /// </summary>
    private string _etat = "";
    /// <summary>
    /// Team name typed when registering without an Ironman team. It is trimmed when sent.
    /// </summary>
    private string _nomEquipe = "";
    /// <summary>
    /// Raw comma-separated teammate list. Coequipiers parses it on every read.
    /// </summary>
    private string _coequipiers = "";
    /// <summary>
    /// Ticked member ids for a team larger than the format. It is cleared whenever the chosen team
    /// changes or is reloaded.
    /// </summary>
    private readonly HashSet<long> _joueursChoisis = new();
    /// <summary>
    /// Resolves _equipe against the loaded teams. 0, a missing team list or an id not found all
    /// give null, which switches the form to naming teammates.
    /// </summary>
    private EquipeIronman? EquipeChoisie
        => _equipe != 0 ? _mesEquipes?.Equipes?.FirstOrDefault(e => e.Id == _equipe) : null;

    /// <summary>
    /// Example: "Loups", tag "LP" and 6 members give "Loups [LP] · " followed by the formatted "6
    /// joueurs" text. An empty tag adds no brackets.
    /// </summary>
    private static string NomEquipe(EquipeIronman e)
        => e.Nom + (string.IsNullOrEmpty(e.Tag) ? "" : $" [{e.Tag}]") + " · " + T.F("{0} joueurs", e.Joueurs.Count);

    private void ChoisirEquipe(ChangeEventArgs e)
    {
        // A value that is not a number, including the "0" option parsing to 0 anyway, leaves no
        // team selected.
        _equipe = long.TryParse(e.Value?.ToString(), out var v) ? v : 0;
        // Ticks belong to the previous team's members, so they are dropped when the selection
        // changes.
        _joueursChoisis.Clear();
    }

    private void Cocher(long id, bool oui)
    {
        // Adding an id already present or removing one that is absent leaves the set unchanged.
        if (oui) _joueursChoisis.Add(id); else _joueursChoisis.Remove(id);
    }

    /// <summary>Les joueurs cochés, toi compris.</summary>
    private List<long> JoueursChoisis
        => (_joueursChoisis.Append(Moi?.Id ?? 0).Where(id => id != 0)).Distinct().ToList();

    /// <summary>L'équipe est assez pour s'inscrire.</summary>
    private bool EquipePrete(string format)
    {
        // A 1v1 has no teammates to check.
        if (format == "1v1") return true;
        var equipe = EquipeChoisie;
        // Without a team, the typed list must name exactly size minus one distinct teammates.
        // Example: in 5v5, "A, B, C, D" is ready and "A, B, a" (two distinct names) is not.
        if (equipe is null) return Coequipiers.Count == Taille(format) - 1;
        // Au complet, ou plus de joueurs qu'il n'en faut et choisis.
        return equipe.Joueurs.Count == Taille(format)
            || (equipe.Joueurs.Count > Taille(format) && JoueursChoisis.Count == Taille(format));
    }

    /// <summary>
    /// L'équipe 5v5 du joueur devient une équipe Ironman ;
    /// ceux qui n'y entrent pas encore sont signalés (code d'invitation).
    /// </summary>
    private async Task DepuisMonEquipe()
    {
        // The result is captured by the lambda, so it is read only after Agir returns true.
        EquipeIronmanDepuisSite? r = null;
        if (await Agir(async () => r = await Api.EquipeIronmanDepuisMonEquipeAsync("5v5"),
                T.X("Ton équipe est maintenant une équipe Ironman 5v5.")))
        {
            // The non-added list comes from the API result. Reloading the teams then preselects
            // the new Ironman team when the player captains it.
            _nonAjoutes = r!.NonAjoutes;
            await LireMesEquipes();
        }
    }

    /// <summary>Noms séparés par des virgules, sans doublons.</summary>
    private List<string> Coequipiers
        => _coequipiers.Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries)
                       .Distinct(StringComparer.OrdinalIgnoreCase).ToList();

    /// <summary>
    /// Reads only the first character of the format. "5v5" gives '5' minus '0' = 5; an empty or
    /// non-digit format gives 1. Only one digit is read, so a format starting with "10" would count
    /// as 1.
    /// </summary>
    private static int Taille(string format) => format.Length > 0 && char.IsDigit(format[0]) ? format[0] - '0' : 1;


    /// <summary>
    /// Used for the browser clipboard calls in Copier and CopierLien.
    /// </summary>
    [Inject] private IJSRuntime Js { get; set; } = null!;

    /// <summary>Obtient le code d'un match de l'Ironman et l'affiche.</summary>
    private async Task ObtenirCode(MatchIronman m)
    {
        string? code = null;
        // The round, index and category index identify the match. The code is shown only when Agir
        // returns true and a code came back.
        if (await Agir(async () => code = await Api.CodeMatchIronmanAsync(Id, m.Tour, m.Idx, m.CategorieIndex))
            && code is not null)
        {
            Info = T.F("Code de la partie : {0}", code);
            // Reload after showing the code; the code stays in Info.
            await RechargerAsync();
        }
    }

    private async Task Copier(string code)
    {
        // When the browser's clipboard call throws a JSException, the code is shown in Info so it
        // can still be copied by hand.
        try { await Js.InvokeVoidAsync("navigator.clipboard.writeText", code); Info = T.X("Code copié."); }
        catch (JSException) { Info = T.F("Code de la partie : {0}", code); }
    }

    /// <summary>
    /// Champion typed for the skin lookup; it is trimmed before each API call.
    /// </summary>
    private string _skinChampion = "";
    /// <summary>
    /// Interac address typed by a cash winner; it is cleared after a successful send.
    /// </summary>
    private string _interac = "";
    /// <summary>
    /// Skins returned for the typed champion. It stays empty until a lookup succeeds and is cleared
    /// after a skin is chosen.
    /// </summary>
    private IReadOnlyList<SkinChampion> _skins = Array.Empty<SkinChampion>();

    private async Task LireSkins()
    {
        IReadOnlyList<SkinChampion>? liste = null;
        // On success the old tile choice is reset, because skin numbers belong to the previous
        // champion.
        if (await Agir(async () => liste = await Api.SkinsChampionAsync(_skinChampion.Trim())) && liste is not null)
        { _skins = liste; _skinNum = 0; }
    }

    private async Task ChoisirSkin()
    {
        // Looks up the clicked tile in the current list. If the list changed since the click,
        // nothing is sent.
        var sk = _skins.FirstOrDefault(x => x.Num == _skinNum);
        if (sk is null) return;
        // The champion, skin number, skin name and typed RP are sent together. On success the
        // picker closes and its list is emptied.
        if (await Agir(() => Api.ChoisirSkinIronmanAsync(Id, _skinChampion.Trim(), sk.Num, sk.Nom, _skinRp),
                T.X("Ton skin est noté.")))
        { _choixSkin = false; _skins = Array.Empty<SkinChampion>(); await RechargerAsync(); }
    }

    private async Task DonnerInterac()
    {
        // The address is trimmed. It is cleared only on success, so a failed send keeps what was
        // typed.
        if (await Agir(() => Api.DonnerAdresseInteracAsync(Id, _interac.Trim()),
                T.X("Adresse reçue : le virement arrive bientôt.")))
        { _interac = ""; await RechargerAsync(); }
    }

    private async Task Cadeau(int cents)
    {
        ResultatAchat? r = null;
        // The gift is sent in cents. Anonymous sends a null name; otherwise the player's name goes
        // with the gift.
        if (!await Agir(async () => r = await Api.CadeauIronmanAsync(Id, cents, _cadeauAnonyme ? null : Moi?.Nom, _cadeauAnonyme)))
            return;
        // The checkout opens only for an absolute https URL on Stripe's checkout host, the same
        // test OuvrirStripe makes. Without such a URL, a "paye" status just thanks the player; any
        // other status shows nothing.
        if (Uri.TryCreate(r!.Url, UriKind.Absolute, out var u)
            && u.Scheme == Uri.UriSchemeHttps && u.Host == "checkout.stripe.com")
        {
            Info = T.X("Le paiement s'ouvre (connecté au site, puis Stripe). "
                      + "Reviens à l'accueil une fois payé : tout sera relu.");
            // The site is opened first and then the checkout. The page reloads through
            // SurRetourSite when the player comes back.
            await Site.OuvrirPuisAsync($"/ironman/{Id}", u);
        }
        else if (r!.Statut == "paye")
        {
            Info = T.X("Merci pour ton cadeau !");
        }
    }

    // -- L'inscription ---------------------------------------------------------

    private async Task Remplacer()
    {
        // The incoming name is trimmed. Both fields reset only after a successful replacement.
        if (await Agir(() => Api.RemplacerIronmanAsync(Id, _sortant, _entrant.Trim()),
                T.X("Remplacement fait.")))
        { _sortant = 0; _entrant = ""; await RechargerAsync(); }
    }

    private async Task EnvoyerLimites(InputFileChangeEventArgs e)
    {
        // The size check runs before any read. 15 × 1024 × 1024 = 15,728,640 bytes; anything
        // larger is refused with a message.
        if (e.File.Size > 15 * 1024 * 1024)
        { Erreur = T.X("Image trop lourde : 15 Mo au plus."); return; }
        using var memoire = new MemoryStream();
        // Blazor's OpenReadStream defaults to a much smaller limit, so the same 15 MiB cap is
        // passed again. The whole file is copied into memory before it is sent.
        await e.File.OpenReadStream(15 * 1024 * 1024).CopyToAsync(memoire);
        // The image goes up with the field name "limites" and the browser's file name. The page
        // reloads so the new photo shows in the rules.
        if (await Agir(() => Api.EnvoyerLimitesIronmanAsync(Id,
                new FichierImage("limites", e.File.Name, memoire.ToArray())),
                T.X("La photo des limites est en place.")))
        {
            await RechargerAsync();
        }
    }

    private async Task SkinRecu()
    {
        // Tells the server the skin was received, then reloads.
        if (await Agir(() => Api.SkinRecuIronmanAsync(Id),
                T.X("Merci ! L'organisateur est prévenu.")))
        { await RechargerAsync(); }
    }

    private async Task Inscrire()
    {
        ResultatAchat? r = null;
        // Without a loaded competition the format counts as 1v1.
        var format = _c?.Format ?? "1v1";
        // The "—" state is sent as null rather than an empty string.
        var etat = _etat.Length > 0 ? _etat : null;
        // Registering with a team needs a team format and a resolved EquipeChoisie. Otherwise the
        // typed teammates and team name are sent.
        var avecEquipe = format != "1v1" && EquipeChoisie is not null;
        // The player list is sent only when the team is larger than the format. For an exact-size
        // team the server gets null. Example: 7 members in 5v5 sends the 5 picked ids.
        var joueurs = avecEquipe && EquipeChoisie!.Joueurs.Count > Taille(format) ? JoueursChoisis : null;
        // With a team, names and team name are null and the team id goes in. Without one, a 1v1
        // sends nulls for teammates, team name and payment mode, and a team format sends the typed
        // list, the trimmed name and the payment mode.
        if (!await Agir(async () => r = avecEquipe
                ? await Api.InscrireIronmanAsync(Id, null, null, etat, _equipe, joueurs, _paiement)
                : await Api.InscrireIronmanAsync(Id,
                    format == "1v1" ? null : Coequipiers,
                    format == "1v1" ? null : _nomEquipe.Trim(),
                    etat,
                    null,
                    null,
                    format == "1v1" ? null : _paiement)))
            return;
        // "paye" or "inscrit" means the place is already settled, for instance by a reserve or
        // offered ticket. Any other status goes to Stripe checkout.
        if (r!.Statut is "paye" or "inscrit")
        { Info = T.X("Tu es inscrit."); await RechargerAsync(); }
        else await OuvrirStripe(r.Url, "Ironman");
    }

    private async Task Retirer()
    {
        // Withdrawal keeps the ticket for later; the page reloads to show the sign-up form again.
        if (await Agir(() => Api.RetirerIronmanAsync(Id),
                T.X("Tu es retiré : ton billet reste dans ton compte pour un autre Ironman.")))
        { await RechargerAsync(); }
    }

    /// <summary>Régler mon billet resté dans un 5v5 inscrit (tout ou rien).</summary>
    private async Task PayerMonBillet(long entree)
    {
        ResultatAchat? r = null;
        // Stops when Agir returns false or when no result came back.
        if (!await Agir(async () => r = await Api.PayerMonBilletIronmanAsync(Id, entree)) || r is null) return;
        // An already-settled ticket just reloads; otherwise its checkout URL goes through
        // OuvrirStripe.
        if (r.Statut is "paye" or "inscrit") await RechargerAsync();
        else await OuvrirStripe(r.Url, "Ironman : mon billet");
    }

    /// <summary>Le lien à partager.</summary>
    private async Task CopierLien()
    {
        // The relative path is resolved against NavigationSite.Racine. By Uri rules, a root
        // without a trailing slash has its last segment replaced rather than extended.
        var lien = new Uri(Services.NavigationSite.Racine, $"ironman/{Id}").ToString();
        // When the clipboard call throws, the bare link is shown in Info.
        try { await Js.InvokeVoidAsync("navigator.clipboard.writeText", lien); Info = T.F("Lien copié : {0}", lien); }
        catch (JSException) { Info = lien; }
    }

    private async Task AnnulerPaiement(long entree)
    {
        // Cancels the given pending entry, then reloads so the pending-payment branch is replaced
        // by the sign-up form.
        if (await Agir(() => Api.AnnulerPaiementIronmanAsync(Id, entree),
                T.X("Paiement annulé : tu n'es pas inscrit.")))
        { await RechargerAsync(); }
    }

    /// <summary>
    /// Armed by the first Delete click. It stays armed until the next click on that button.
    /// </summary>
    private bool _confirmerSuppression;

    private async Task Supprimer()
    {
        // The first click only arms the confirmation and returns, so the render shows the confirm
        // label.
        if (!_confirmerSuppression) { _confirmerSuppression = true; return; }
        _confirmerSuppression = false;
        // Success leaves the deleted competition for the list page. On failure the page stays,
        // with the confirmation reset.
        if (await Agir(() => Api.SupprimerIronmanAsync(Id), T.X("Compétition supprimée.")))
            Nav.NavigateTo("ironman", replace: false);
    }


    /// <summary>
    /// Anonymity shared by the friend gift and the requested-ticket gift, since both checkboxes
    /// bind it.
    /// </summary>
    private bool _billetsAnonyme;
    /// <summary>
    /// Requested-ticket quantity. It starts at 1, and the button is disabled outside 1 to 100.
    /// </summary>
    private int _billetsQuantite = 1;
    /// <summary>
    /// Optional display name for the requested-ticket gift.
    /// </summary>
    private string _billetsNom = "";
    /// <summary>
    /// Optional message for the requested-ticket gift; sent as null when blank.
    /// </summary>
    private string _billetsMessage = "";

    private async Task OffrirBillets()
    {
        ResultatAchat? r = null;
        // Anonymous sends no name. A blank name falls back to the player's own name, and otherwise
        // the typed name is trimmed.
        var nom = _billetsAnonyme ? null
            : (string.IsNullOrWhiteSpace(_billetsNom) ? Moi?.Nom : _billetsNom.Trim());
        var message = string.IsNullOrWhiteSpace(_billetsMessage) ? null : _billetsMessage.Trim();
        if (!await Agir(async () => r = await Api.OffrirBilletsIronmanAsync(Id, _billetsQuantite, _billetsAnonyme, nom, message)))
            return;
        // After a successful call the URL always goes through OuvrirStripe. A URL that is not a
        // Stripe checkout address ends as an error message.
        await OuvrirStripe(r!.Url, "Billets offerts");
    }


    /// <summary>Les amis vérifiés du joueur : la liste riche s'il en a, sinon une liste sans couleur.</summary>
    private AmisAOffrir? _amis;

    private async Task LireAmis()
    {
        // Loads at most once per page instance. Later toggles of the details element reuse the
        // stored result.
        if (_amis is not null) return;
        // On an API error an empty result is stored, so the "no friends" notice shows and the call
        // is not retried.
        try { _amis = await Api.AmisAOffrirAsync(); }
        catch (ApiErreur) { _amis = new AmisAOffrir(Array.Empty<AmiAOffrir>(), null); }
    }

    /// <summary>
    /// Ticked friend ids for the friend gift. OffrirAuxAmis clears it after a successful call.
    /// </summary>
    private readonly HashSet<long> _amisChoisis = new();

    private void CocherAmi(long id, bool oui)
    {
        // Same add or remove rule as Cocher, applied to the friend set.
        if (oui) _amisChoisis.Add(id); else _amisChoisis.Remove(id);
    }

    /// <summary>Les identifiants cochés plus ce qui est écrit à la main (Riot ID, matricule).</summary>
    private List<string> PourAmis
        => _amisChoisis.Select(i => i.ToString())
                       .Concat(_billetA.Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries))
                       .Distinct(StringComparer.OrdinalIgnoreCase).ToList();

    private async Task OffrirAuxAmis()
    {
        ResultatAchat? r = null;
        // A blank note is sent as null, otherwise it is trimmed.
        var mot = string.IsNullOrWhiteSpace(_billetAMot) ? null : _billetAMot.Trim();
        // Recipients are the merged PourAmis list. The sender's name goes only when the gift is
        // not anonymous.
        if (!await Agir(async () => r = await Api.OffrirBilletsAAmisAsync(Id, PourAmis, _billetsAnonyme,
                _billetsAnonyme ? null : Moi?.Nom, mot)) || r is null)
            return;
        // The inputs are cleared before checkout opens, so a return to the page starts with an
        // empty form.
        _billetA = ""; _billetAMot = ""; _amisChoisis.Clear();
        await OuvrirStripe(r.Url, "Billets offerts à des amis");
    }

    private async Task DemanderBillet()
    {
        string? statut = null;
        // A returned "accorde" means a ticket was granted at once; any other status means the
        // request is queued.
        if (await Agir(async () => statut = await Api.DemanderBilletOffertAsync(Id)))
        { Info = statut == "accorde" ? T.X("Un billet t'est offert ! Inscris-toi dans les 48 h.") : T.X("Ta demande est notée."); await RechargerAsync(); }
    }

    private async Task RetirerDemandeBillet()
    {
        // Withdraws the request and reloads so the request button shows again.
        if (await Agir(() => Api.RetirerDemandeBilletOffertAsync(Id), T.X("Demande retirée.")))
        { await RechargerAsync(); }
    }

    private async Task OuvrirStripe(string? url, string quoi)
    {
        // Accepts only an absolute https URL whose host is exactly Stripe's checkout host. A null,
        // relative or other-host URL is refused.
        if (!Uri.TryCreate(url, UriKind.Absolute, out var uri)
            || uri.Scheme != Uri.UriSchemeHttps
            || uri.Host != "checkout.stripe.com")
        {
            // The refusal is passed to the journal with the label of what was being paid, and the
            // player sees only a generic message.
            Services.Journal.Noter(new InvalidOperationException("Adresse de paiement refusée (pas checkout.stripe.com)."), quoi);
            Erreur = T.X("Le paiement n'a pas pu s'ouvrir en toute sécurité. Réessaie plus tard ou écris au support.");
            return;
        }
        Info = T.X("Le paiement s'ouvre (connecté au site, puis Stripe). "
                  + "Reviens à l'accueil une fois payé : tout sera relu.");
        // Opens the site at this competition's path and then the checkout. SurRetourSite reloads
        // the page when the player returns.
        await Site.OuvrirPuisAsync($"/ironman/{Id}", uri);
    }

    // -- Le pavillon -----------------------------------------------------------

    private static string? IdVideo(string? lien)
    {
        // No link means no video section unless there is intro text.
        if (string.IsNullOrEmpty(lien)) return null;
        // The pattern accepts watch?v=, shorts/, live/ and short youtu.be links, anywhere in the
        // string. Example: a youtu.be link with id "abcdefghijk" and "?t=5" after it gives
        // "abcdefghijk". A watch link where v is not the first query parameter does not match.
        var m = Regex.Match(lien, @"(?:youtube\.com/(?:watch\?v=|shorts/|live/)|youtu\.be/)([A-Za-z0-9_-]{11})");
        // Only the first match is used; group 1 is the 11-character id.
        return m.Success ? m.Groups[1].Value : null;
    }

    private async Task Gerer(string action)
    {
        // The action is either "lancer" or "annuler", and the success message follows that value.
        // The page reloads to show the new state.
        if (await Agir(() => Api.GererIronmanAsync(Id, action),
                action == "lancer" ? T.X("La compétition est lancée.")
                                   : T.X("La compétition est annulée : chaque billet reste dans le compte de son joueur.")))
        { await RechargerAsync(); }
    }

    /// <summary>
    /// Lists the allowed objectives. A null flag counts as not allowed.
    /// </summary>
    private static string ObjectifsPermis(ReglesIronman r)
    {
        var liste = new List<string>();
        if (r.Crabe ?? false) liste.Add(T.X("crabe"));
        if (r.Dragon ?? false) liste.Add(T.X("dragons"));
        if (r.Heraut ?? false) liste.Add(T.X("Héraut et larves"));
        if (r.Baron ?? false) liste.Add(T.X("Baron"));
        // Example: only Dragon and Baron set gives "permis : dragons, Baron". With none set, the
        // explicit "none" wording is used.
        return liste.Count == 0
            ? T.X("aucun (ni crabe, ni dragon, ni Héraut, ni Baron)")
            : T.X("permis :") + " " + string.Join(", ", liste);
    }

    /// <summary>
    /// Decimal division keeps the cents exact: 1999 becomes 19.99. N2 adds group separators and the
    /// decimal mark of the current culture.
    /// </summary>
    private static string Argent(int cents) => (cents / 100m).ToString("N2") + " $";

    /// <summary>
    /// Both short and long codes for first and second place are accepted. Any unknown share code is
    /// shown as it is.
    /// </summary>
    private static string NomPart(string qui) => qui switch
    {
        "1re" or "premiere" => T.X("1re place"),
        "2e" or "deuxieme" => T.X("2e place"),
        "site" => T.X("Le site"),
        "organisateur" => T.X("L'organisateur (en jetons)"),
        _ => qui,
    };

    public override void Dispose()
    {
        // Removes the handler added in OnInitialized. Without it, the long-lived NavigationSite
        // event would keep calling a disposed page.
        Site.AccueilAffiche -= SurRetourSite;
        base.Dispose();
    }
}
