/*
 * Renders a month calendar of one kind of event, either competitions or scrims, and a detail panel
 * for the chosen day that lists its events and the players or teams free that day, with filters
 * and an invite action. ChargerAsync fetches one summary per cell of the Monday-to-Sunday grid
 * built by Cases and stores them in _jours, keyed by date; BuildRenderTree draws the grid from
 * _jours and the side panel from _detail. Clicking a cell sets _choisi, and LireDetail then
 * fetches _detail for that date with the current filter fields. Changing the tab, the month or the
 * format goes through RechargerAsync. The other filters only refetch the detail. All of this state
 * lives in fields, so _sorte, _mois and _format must be set before a reload, and _choisi before a
 * detail read.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using garnevan.sydario.com.Components.Grimoire;
using garnevan.sydario.com.Services;
using garnevan.sydario.com.Services.Api;

namespace garnevan.sydario.com.Components.Pages
{
    /// <summary>
    /// The markup is built by hand with fixed sequence numbers, so each call site keeps its own
    /// number; frames emitted inside loops reuse the same numbers on every pass.
    /// </summary>
    [Route("/calendriers")]
    public class Calendriers : PageGrimoire
    {
        /// <summary>
        /// Recomputed from the local clock on each read, so the today highlight and the today
        /// button follow a change of date without a reload.
        /// </summary>
        private static DateOnly Aujourdhui => DateOnly.FromDateTime(DateTime.Today);

        /// <summary>
        /// Either "competitions" or "scrims", the values offered by OngletsChoix. It is sent to
        /// both API calls and also picks the legend.
        /// </summary>
        private string _sorte = "competitions";
        /// <summary>
        /// Stays on day 1 of a month: it is set to day 1 here and in AujourdHui, and Mois only
        /// moves it with AddMonths, which keeps day 1.
        /// </summary>
        private DateOnly _mois = new(Aujourdhui.Year, Aujourdhui.Month, 1);
        /// <summary>
        /// Starts empty, so the first render shows bare day numbers. Dates the API does not return
        /// also show only their number.
        /// </summary>
        private Dictionary<DateOnly, JourCalendrier> _jours = new();
        /// <summary>
        /// Stays null until a cell is clicked or the today button is used. While it is null,
        /// LireDetail returns at once.
        /// </summary>
        private DateOnly? _choisi;
        /// <summary>
        /// Null shows the placeholder text in the detail panel. ChangerSorte resets it to null.
        /// </summary>
        private DetailJour _detail;
        /// <summary>
        /// An empty string means "all". Vide turns it into null before any API call, so an unset
        /// filter is left out rather than sent as "".
        /// </summary>
        private string _poste = "", _cup = "", _recherche = "", _format = "";
        /// <summary>
        /// When false, the API receives null rather than false, so unready players are not
        /// excluded.
        /// </summary>
        private bool _pretsSeulement;

        // ------------------------------------------------------------------ la page
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<PageTitle>(0);
            builder.AddComponentParameter(1, "ChildContent", (RenderFragment)(titre => titre.AddContent(2, T.X("Les calendriers"))));
            builder.CloseComponent();

            builder.OpenElement(4, "div");
            builder.AddAttribute(5, "class", "ecran");

            builder.OpenComponent<EnTete>(7);
            builder.AddComponentParameter(8, "Rubrique", "Kalendarium");
            builder.AddComponentParameter(9, "Titre", T.X("Les calendriers"));
            builder.AddComponentParameter(10, "SousTitre", T.X("Les compétitions, les tournois et les scrims du mois, et qui est libre pour jouer chaque jour."));
            builder.CloseComponent();

            // ActifChanged routes a tab click to ChangerSorte, which sets _sorte and reloads the
            // month.
            builder.OpenComponent<Onglets>(12);
            builder.AddComponentParameter(13, "Choix", OngletsChoix);
            builder.AddComponentParameter(14, "Actif", _sorte);
            builder.AddComponentParameter(15, "ActifChanged", EventCallback.Factory.Create<string>(this, ChangerSorte));
            builder.CloseComponent();

            builder.OpenComponent<Bandeau>(17);
            builder.AddComponentParameter(18, "Erreur", Erreur);
            builder.AddComponentParameter(19, "Info", Info);
            builder.CloseComponent();

            // The grid section and the detail section are siblings inside this container, rendered
            // in that order.
            builder.OpenElement(21, "div");
            builder.AddAttribute(22, "class", "calendrier-mise");
            RenduCalendrier(builder);
            RenduDetail(builder);
            builder.CloseElement();

            builder.CloseElement();
        }

        private void RenduCalendrier(RenderTreeBuilder builder)
        {
            builder.OpenElement(24, "section");
            builder.AddAttribute(25, "class", "cadre calendrier");

            builder.OpenElement(27, "div");
            builder.AddAttribute(28, "class", "calendrier-tete");

            builder.OpenElement(30, "button");
            builder.AddAttribute(31, "class", "bouton-plume");
            builder.AddAttribute(32, "type", "button");
            // Each arrow button shifts the month by one through Mois, which triggers a reload of
            // the page data.
            builder.AddAttribute(33, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Mois(-1)));
            builder.AddAttribute(34, "aria-label", T.X("Mois précédent"));
            builder.AddMarkupContent(36, "‹");
            builder.CloseElement();

            builder.OpenElement(38, "h2");
            builder.AddAttribute(39, "class", "titre");
            // Formatted with the current culture, so month names follow the running culture, not
            // the strings passed to T.X.
            builder.AddContent(41, _mois.ToString("MMMM yyyy"));
            builder.CloseElement();

            builder.OpenElement(43, "button");
            builder.AddAttribute(44, "class", "bouton-plume");
            builder.AddAttribute(45, "type", "button");
            builder.AddAttribute(46, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Mois(1)));
            builder.AddAttribute(47, "aria-label", T.X("Mois suivant"));
            builder.AddMarkupContent(49, "›");
            builder.CloseElement();

            builder.OpenElement(51, "button");
            builder.AddAttribute(52, "class", "lien-plume");
            builder.AddAttribute(53, "type", "button");
            builder.AddAttribute(54, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, AujourdHui));
            builder.AddContent(56, T.X("Aujourd'hui"));
            builder.CloseElement();

            builder.CloseElement();

            builder.OpenElement(58, "div");
            builder.AddAttribute(59, "class", "calendrier-grille");
            builder.AddAttribute(60, "role", "grid");

            // The headers run Monday to Sunday to match Cases, which always starts the grid on a
            // Monday and ends it on a Sunday.
            foreach (var nomJour in new[] { T.X("Lun"), T.X("Mar"), T.X("Mer"), T.X("Jeu"), T.X("Ven"), T.X("Sam"), T.X("Dim") })
            {
                builder.OpenElement(62, "span");
                builder.AddAttribute(63, "class", "calendrier-nom-jour");
                builder.AddContent(65, nomJour);
                builder.CloseElement();
            }

            // Yields 28, 35 or 42 consecutive dates. The foreach variable is fresh on each pass,
            // so the click lambda below captures its own date.
            foreach (var d in Cases())
            {
                // Returns null for a date with no summary, and then only the number is drawn.
                var jour = _jours.GetValueOrDefault(d);

                builder.OpenElement(66, "button");
                builder.AddAttribute(67, "type", "button");
                // Comparing only the month number is enough, because the grid reaches at most six
                // days into each neighbouring month.
                builder.AddAttribute(68, "class",
                    $"calendrier-jour {(d.Month != _mois.Month ? "hors-mois" : "")} {(d == Aujourdhui ? "aujourdhui" : "")} {(d == _choisi ? "choisi" : "")}");
                builder.AddAttribute(69, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Choisir(d)));

                builder.OpenElement(71, "span");
                builder.AddAttribute(72, "class", "calendrier-numero");
                builder.AddContent(74, d.Day);
                builder.CloseElement();

                if (jour != null)
                {
                    builder.OpenElement(75, "span");
                    builder.AddAttribute(76, "class", "calendrier-pastilles");
                    // Shows at most three dots. With five events, for example, three dots are
                    // drawn and then "+2".
                    foreach (var ev in jour.Evenements.Take(3))
                    {
                        builder.OpenElement(78, "i");
                        builder.AddAttribute(79, "class", "pastille-ev ev-" + ev.Sorte);
                        builder.AddAttribute(80, "title", ev.Titre);
                        builder.CloseElement();
                    }
                    // The overflow count is the event total minus the three dots already drawn.
                    if (jour.Evenements.Count > 3)
                    {
                        builder.OpenElement(82, "small");
                        builder.AddContent(84, "+");
                        builder.AddContent(85, jour.Evenements.Count - 3);
                        builder.CloseElement();
                    }
                    builder.CloseElement();

                    // The free-player badge appears only when the count is positive; zero shows
                    // nothing.
                    if (jour.Disponibles > 0)
                    {
                        builder.OpenElement(86, "span");
                        builder.AddAttribute(87, "class", "calendrier-libres");
                        builder.AddAttribute(88, "title", T.F("{0} joueur(s) disponible(s)", jour.Disponibles));
                        builder.AddContent(90, T.F("{0} libres", jour.Disponibles));
                        builder.CloseElement();
                    }
                }

                builder.CloseElement();
            }

            builder.CloseElement();

            builder.OpenElement(92, "p");
            builder.AddAttribute(93, "class", "sous-texte calendrier-legende");
            foreach (var (sorte, nom) in Legende)
            {
                builder.OpenElement(95, "span");
                builder.OpenElement(97, "i");
                builder.AddAttribute(98, "class", "pastille-ev ev-" + sorte);
                builder.CloseElement();
                builder.AddContent(100, " ");
                builder.AddContent(101, nom);
                builder.CloseElement();
            }
            builder.CloseElement();

            builder.CloseElement();
        }

        private void RenduDetail(RenderTreeBuilder builder)
        {
            builder.OpenElement(103, "section");
            builder.AddAttribute(104, "class", "cadre calendrier-detail");

            // The pattern copies _detail into a local, so the rest of the branch works on one
            // consistent object.
            if (_detail is not { } detail)
            {
                builder.OpenElement(106, "p");
                builder.AddAttribute(107, "class", "vide-grand");
                builder.AddContent(109, T.X("Choisis une date pour voir ses événements et qui est libre ce jour-là."));
                builder.CloseElement();
            }
            else
            {
                builder.OpenElement(110, "p");
                builder.AddAttribute(111, "class", "rubrique");
                builder.AddContent(113, detail.Date.ToString("dddd"));
                builder.CloseElement();

                builder.OpenElement(115, "h2");
                builder.AddAttribute(116, "class", "titre");
                builder.AddContent(118, detail.Date.ToString("d MMMM yyyy"));
                builder.CloseElement();

                // The empty message is followed by an empty list, because the ul below is emitted
                // either way.
                if (detail.Evenements.Count == 0)
                {
                    builder.OpenElement(119, "p");
                    builder.AddAttribute(120, "class", "vide");
                    builder.AddContent(122, T.X("Aucun événement ce jour-là."));
                    builder.CloseElement();
                }

                builder.OpenElement(123, "ul");
                builder.AddAttribute(124, "class", "liste");
                foreach (var ev in detail.Evenements)
                {
                    builder.OpenElement(126, "li");

                    builder.OpenElement(128, "i");
                    builder.AddAttribute(129, "class", "pastille-ev ev-" + ev.Sorte);
                    builder.CloseElement();

                    builder.OpenElement(132, "span");
                    builder.AddAttribute(133, "class", "liste-corps");
                    builder.OpenElement(135, "strong");
                    builder.AddContent(137, ev.Titre);
                    builder.CloseElement();
                    // Heure is converted with ToLocalTime before it is formatted as HH:mm.
                    if (ev.Heure is { } heure)
                    {
                        builder.OpenElement(138, "span");
                        builder.AddAttribute(139, "class", "sous-texte");
                        builder.AddMarkupContent(141, " · ");
                        builder.AddContent(142, heure.ToLocalTime().ToString("HH:mm"));
                        builder.CloseElement();
                    }
                    builder.CloseElement();

                    // The "Ouvrir" link is drawn only when the event carries an address.
                    if (ev.Adresse != null)
                    {
                        builder.OpenElement(143, "a");
                        builder.AddAttribute(144, "class", "lien-plume");
                        builder.AddAttribute(145, "href", ev.Adresse);
                        builder.AddContent(147, T.X("Ouvrir"));
                        builder.CloseElement();
                    }

                    builder.CloseElement();
                }
                builder.CloseElement();

                builder.OpenElement(148, "h3");
                builder.AddAttribute(149, "class", "sous-titre");
                builder.AddContent(151, T.X("Disponibles ce jour-là"));
                builder.CloseElement();

                // The filters live inside the detail panel, so they are only shown once a day has
                // been chosen.
                RenduFiltres(builder);

                // Numbering jumps to 244 because RenduFiltres, rendered just above, uses 153 to
                // 243; keeping the ranges disjoint keeps the frames distinct.
                if (detail.Disponibles.Count == 0)
                {
                    builder.OpenElement(244, "p");
                    builder.AddAttribute(245, "class", "vide");
                    builder.AddContent(247, T.X("Personne avec ces critères."));
                    builder.CloseElement();
                }

                builder.OpenElement(248, "ul");
                builder.AddAttribute(249, "class", "liste");
                // RenduDisponible also needs the detail itself, for its date in the scrim proposal
                // link.
                foreach (var dispo in detail.Disponibles)
                    RenduDisponible(builder, detail, dispo);
                builder.CloseElement();
            }

            builder.CloseElement();
        }

        private void RenduFiltres(RenderTreeBuilder builder)
        {
            builder.OpenElement(153, "div");
            builder.AddAttribute(154, "class", "calendrier-filtres");

            builder.OpenElement(156, "select");
            builder.AddAttribute(157, "aria-label", T.X("Poste"));
            // This is binding done by hand: the field is written into value, and the binder writes
            // the chosen option back into the field.
            builder.AddAttribute(158, "value", BindConverter.FormatValue(_poste));
            // A change of post only refetches the day detail, not the month grid, because
            // CalendrierAsync takes no post filter.
            builder.AddAttribute(159, "onchange", EventCallback.Factory.CreateBinder(this, async (string v) => { _poste = v; await LireDetail(); }, _poste));
            // This tells the renderer that the browser changes value itself, so the DOM and the
            // field stay in step.
            builder.SetUpdatesAttributeName("value");
            Option(builder, 161, "", T.X("Tous les postes"));
            // When R is null, the empty dictionary leaves only the "all posts" option.
            foreach (var (cle, nom) in R?.Postes ?? new Dictionary<string, string>())
                Option(builder, 165, cle, nom);
            builder.CloseElement();

            builder.OpenElement(170, "select");
            builder.AddAttribute(171, "aria-label", T.X("Cup"));
            builder.AddAttribute(172, "value", BindConverter.FormatValue(_cup));
            builder.AddAttribute(173, "onchange", EventCallback.Factory.CreateBinder(this, async (string v) => { _cup = v; await LireDetail(); }, _cup));
            builder.SetUpdatesAttributeName("value");
            Option(builder, 175, "", T.X("Toutes les Cups"));
            // The cup list falls back to an empty array the same way, leaving only "all Cups".
            foreach (var cup in R?.Cups ?? Array.Empty<CupReferentiel>())
                Option(builder, 179, cup.Cle, cup.Nom);
            builder.CloseElement();

            builder.OpenElement(184, "select");
            builder.AddAttribute(185, "aria-label", T.X("Recherche"));
            builder.AddAttribute(186, "value", BindConverter.FormatValue(_recherche));
            builder.AddAttribute(187, "onchange", EventCallback.Factory.CreateBinder(this, async (string v) => { _recherche = v; await LireDetail(); }, _recherche));
            builder.SetUpdatesAttributeName("value");
            Option(builder, 189, "", T.X("Toutes les recherches"));
            Option(builder, 194, "equipe", T.X("Cherche une équipe"));
            Option(builder, 199, "duo", T.X("Cherche un duo"));
            Option(builder, 204, "les_deux", T.X("Duo ou équipe"));
            builder.CloseElement();

            builder.OpenElement(209, "select");
            builder.AddAttribute(210, "aria-label", T.X("Format"));
            builder.AddAttribute(211, "value", BindConverter.FormatValue(_format));
            // Unlike the other filters, format goes through ChangerFormat and reloads the whole
            // month, because CalendrierAsync is also passed _format.
            builder.AddAttribute(212, "onchange", EventCallback.Factory.CreateBinder(this, async (string v) => { _format = v; await ChangerFormat(); }, _format));
            builder.SetUpdatesAttributeName("value");
            Option(builder, 214, "", T.X("Tous les formats"));
            Option(builder, 219, "duo", T.X("Duo"));
            Option(builder, 224, "3v3", "3v3");
            Option(builder, 229, "5v5", "5v5");
            builder.CloseElement();

            builder.OpenElement(234, "label");
            builder.AddAttribute(235, "class", "case");
            builder.OpenElement(237, "input");
            builder.AddAttribute(238, "type", "checkbox");
            builder.AddAttribute(239, "checked", BindConverter.FormatValue(_pretsSeulement));
            // The checkbox binds a bool through checked. Its change refetches only the detail.
            builder.AddAttribute(240, "onchange", EventCallback.Factory.CreateBinder(this, async (bool v) => { _pretsSeulement = v; await LireDetail(); }, _pretsSeulement));
            builder.SetUpdatesAttributeName("checked");
            builder.CloseElement();
            builder.AddContent(242, " ");
            builder.AddContent(243, T.X("Prêts seulement"));
            builder.CloseElement();

            builder.CloseElement();
        }

        /// <summary>
        /// An entry is rendered either as a player or as a team. When Joueur is set, the team only
        /// appears as a tag; when both are null, the li stays empty.
        /// </summary>
        private void RenduDisponible(RenderTreeBuilder builder, DetailJour detail, DisponibleCalendrier dispo)
        {
            builder.OpenElement(251, "li");

            if (dispo.Joueur is { } joueur)
            {
                builder.OpenElement(253, "span");
                builder.AddAttribute(254, "class", "liste-corps");
                builder.OpenComponent<Portrait>(256);
                builder.AddComponentParameter(257, "Joueur", joueur);
                builder.CloseComponent();
                builder.OpenElement(259, "span");
                builder.AddAttribute(260, "class", "sous-texte");
                // Post keys are shown through R?.Poste, falling back to the raw key when R is null
                // or returns null.
                builder.AddContent(262, string.Join(" · ", dispo.Postes.Select(p => R?.Poste(p) ?? p)));
                // The time window is shown only when De is set; A is appended as it is, even if
                // null.
                builder.AddContent(263, dispo.De != null ? " · " + dispo.De + "–" + dispo.A : "");
                builder.AddContent(264, dispo.Recherche != null ? " · cherche " + TexteRecherche(dispo.Recherche) : "");
                builder.CloseElement();
                builder.CloseElement();

                // A player who belongs to a team shows its tag, linking to the team page by slug.
                if (dispo.Equipe is { } equipe)
                {
                    builder.OpenElement(265, "a");
                    builder.AddAttribute(266, "class", "etiquette");
                    builder.AddAttribute(267, "href", "confreries/" + equipe.Slug);
                    builder.AddAttribute(268, "title", equipe.Nom);
                    builder.AddContent(270, "[");
                    builder.AddContent(271, equipe.Tag);
                    builder.AddContent(272, "]");
                    builder.CloseElement();
                }

                builder.OpenElement(273, "span");
                // The "vert" class marks a ready player. Otherwise the class is just "etiquette "
                // with a trailing space.
                builder.AddAttribute(274, "class", "etiquette " + (dispo.Pret ? "vert" : ""));
                builder.AddAttribute(275, "title", T.X("Riot + Discord + rôle + équipe"));
                builder.AddContent(277, dispo.Pret ? T.X("Prêt") : T.X("Pas prêt"));
                builder.CloseElement();

                // Inviting is offered only to a player without a team who has a Riot ID. The
                // pattern variable riotId is what the click lambda captures.
                if (dispo.Equipe == null && joueur.Riot?.RiotId is { } riotId)
                {
                    builder.OpenElement(278, "button");
                    builder.AddAttribute(279, "class", "bouton-plume");
                    builder.AddAttribute(280, "type", "button");
                    // The button is disabled while Occupe is true, so a second invite cannot start
                    // during a running action.
                    builder.AddAttribute(281, "disabled", Occupe);
                    builder.AddAttribute(282, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Inviter(riotId, joueur.Nom)));
                    builder.AddContent(284, T.X("Inviter"));
                    builder.CloseElement();
                }
            }
            else if (dispo.Equipe is { } equipe)
            {
                builder.OpenElement(285, "span");
                builder.AddAttribute(286, "class", "liste-corps");
                builder.OpenElement(288, "a");
                builder.AddAttribute(289, "class", "avis-equipe");
                builder.AddAttribute(290, "href", "confreries/" + equipe.Slug);
                builder.OpenComponent<Blason>(292);
                builder.AddComponentParameter(293, "Id", equipe.Id);
                builder.AddComponentParameter(294, "Tag", equipe.Tag);
                builder.AddComponentParameter(295, "Logo", equipe.Logo);
                builder.AddComponentParameter(296, "Taille", 30);
                builder.CloseComponent();
                builder.AddContent(297, " ");
                builder.AddContent(298, equipe.Nom);
                builder.CloseElement();
                // Needs are shown only when the list is non-null and not empty; each one is worded
                // by TexteBesoin.
                if (dispo.Besoins is { Count: > 0 } besoins)
                {
                    builder.OpenElement(299, "span");
                    builder.AddAttribute(300, "class", "sous-texte");
                    builder.AddMarkupContent(302, " · cherche ");
                    builder.AddContent(303, string.Join(", ", besoins.Select(TexteBesoin)));
                    builder.CloseElement();
                }
                builder.CloseElement();

                builder.OpenElement(305, "a");
                builder.AddAttribute(306, "class", "bouton-plume");
                builder.AddAttribute(307, "href", "confreries/" + equipe.Slug);
                builder.AddContent(309, T.X("Voir l'équipe"));
                builder.CloseElement();

                builder.OpenElement(311, "a");
                builder.AddAttribute(312, "class", "bouton-plume");
                // The chosen day goes into the query string as yyyy-MM-dd, for example 2024-03-09
                // for the ninth of March.
                builder.AddAttribute(313, "href", "lices?proposer=" + detail.Date.ToString("yyyy-MM-dd"));
                builder.AddContent(315, T.X("Proposer un scrim"));
                builder.CloseElement();
            }

            builder.CloseElement();
        }

        /// <summary>
        /// Uses three sequence numbers from one base: the base, base+1 and base+3. Call sites
        /// therefore space their bases at least four apart, as in 161 and 165.
        /// </summary>
        private static void Option(RenderTreeBuilder builder, int sequence, string valeur, string texte)
        {
            builder.OpenElement(sequence, "option");
            builder.AddAttribute(sequence + 1, "value", valeur);
            builder.AddContent(sequence + 3, texte);
            builder.CloseElement();
        }

        // ------------------------------------------------------------------ les onglets
        private static IReadOnlyList<(string Valeur, string Dessus)> OngletsChoix =>
            [("competitions", T.X("Compétitions et tournois")), ("scrims", T.X("Scrims"))];

        /// <summary>
        /// Any _sorte other than "competitions" gets the scrim legend. The keys match the ev-
        /// classes of the dots drawn from each event's Sorte.
        /// </summary>
        private IEnumerable<(string Sorte, string Nom)> Legende =>
            _sorte == "competitions"
                ? [("cup", T.X("Cup du samedi")), ("tournoi", T.X("Tournoi de saison")),
                   ("tournoi-org", T.X("Tournoi d'organisation")), ("ironman", T.X("Ironman")),
                   ("special", T.X("Événement spécial"))]
                : [("scrim-ouvert", T.X("Scrim ouvert")), ("scrim-reserve", T.X("Scrim réservé")),
                   ("scrim-joue", T.X("Scrim joué"))];

        // ------------------------------------------------------------------ le mois
        private IEnumerable<DateOnly> Cases()
        {
            // Une grille de 7 colonnes, qui commence le lundi et finit le dimanche.
            var debut = _mois.AddDays(-(((int)_mois.DayOfWeek + 6) % 7));
            // Last day of the month: step to day 1 of the next month, then go back one day.
            // Together with debut, whose offset (DayOfWeek + 6) % 7 maps Monday to 0 and Sunday to
            // 6, the grid starts on the Monday on or before the first.
            var fin = _mois.AddMonths(1).AddDays(-1);
            // Extends to the Sunday on or after the last day. A 31-day month starting on a Monday
            // ends on a Wednesday with offset 2, so 4 days are added and 35 cells result.
            var dernier = fin.AddDays(6 - ((int)fin.DayOfWeek + 6) % 7);
            for (var d = debut; d <= dernier; d = d.AddDays(1))
                yield return d;
        }

        protected override async Task ChargerAsync()
        {
            // The list is materialised so its first and last cells can bound the request; these
            // can fall in the neighbouring months.
            var cases = Cases().ToList();
            // The range covers every visible cell, spill-over days included, and the format filter
            // is sent as null when unset.
            var jours = await Api.CalendrierAsync(_sorte, cases[0], cases[^1], Vide(_format));
            // ToDictionary throws if the API returns the same date twice.
            _jours = jours.ToDictionary(j => j.Date);

            // When a day is still chosen, the detail is refetched so it matches the new tab, month
            // or format.
            if (_choisi is not null) await LireDetail();
        }

        /// <summary>
        /// The detail is dropped before the reload so that the other kind's detail is never shown
        /// under the new tab. _choisi is kept, so ChargerAsync refetches it.
        /// </summary>
        private async Task ChangerSorte(string sorte)
        {
            _sorte = sorte;
            _detail = null;
            await RechargerAsync();
        }

        private async Task Mois(int decalage)
        {
            // Because _mois sits on day 1, AddMonths lands on day 1 too: 1 January with -1 gives 1
            // December of the previous year.
            _mois = _mois.AddMonths(decalage);
            await RechargerAsync();
        }

        private async Task AujourdHui()
        {
            // The month is reset and reloaded first, so the grid shows the current month before
            // today is selected and its detail fetched.
            _mois = new DateOnly(Aujourdhui.Year, Aujourdhui.Month, 1);
            await RechargerAsync();
            await Choisir(Aujourdhui);
        }

        private async Task Choisir(DateOnly d)
        {
            _choisi = d;
            await LireDetail();
        }

        private async Task LireDetail()
        {
            // Without a chosen day there is nothing to fetch, so filter changes made before any
            // click are only stored.
            if (_choisi is not { } d) return;
            // All filters are sent, with empty ones as null and the ready box as true or null. The
            // second argument of Agir is null here, where Inviter passes a confirmation text.
            await Agir(async () => _detail = await Api.JourCalendrierAsync(
                _sorte, d, Vide(_poste), Vide(_cup), Vide(_recherche), _pretsSeulement ? true : null, Vide(_format)), null);
        }

        /// <summary>
        /// Reloads everything, since the format filter changes the month summaries as well as the
        /// detail.
        /// </summary>
        private Task ChangerFormat() => RechargerAsync();

        /// <summary>
        /// Maps "" to null and returns any other string unchanged. The fields it reads start as "".
        /// </summary>
        private static string Vide(string s) => s.Length != 0 ? s : null;

        /// <summary>
        /// Known search codes get a phrase; any other value is shown as it is.
        /// </summary>
        private static string TexteRecherche(string r) => r switch
        {
            "equipe" => T.X("une équipe"),
            "duo" => T.X("un duo"),
            "les_deux" => T.X("un duo ou une équipe"),
            "joueurs" => T.X("des joueurs"),
            _ => r,
        };

        /// <summary>
        /// A "sub_" prefix is cut off with b[4..] and the rest is worded as a post: "sub_xyz"
        /// becomes a substitute for R?.Poste("xyz"), or for "xyz" when that is null.
        /// </summary>
        private string TexteBesoin(string b) => b switch
        {
            "coach" => T.X("un coach"),
            "streamer" => T.X("un streamer"),
            _ when b.StartsWith("sub_") => "un remplaçant " + (R?.Poste(b[4..]) ?? b[4..]),
            _ => b,
        };

        /// Convoque le joueur dans l'équipe active du visiteur.
        private Task Inviter(string riotId, string nom)
        {
            // Without an active team, Erreur is set and the assigned string is wrapped in a
            // completed task, so no API call is made.
            if (Moi?.EquipeActive is not { } equipe)
                return Task.FromResult(Erreur = T.X("Il te faut une équipe active pour inviter un joueur."));
            // The invite goes to the visitor's active team by its Id and the player's Riot ID. The
            // text built by T.F names both and is handed to Agir with the call.
            return Agir(() => Api.InviterJoueurAsync(equipe.Id, riotId), T.F("Convocation envoyée à {0} pour {1}.", nom, equipe.Nom));
        }
    }
}
