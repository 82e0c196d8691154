/*
 * Renders a page listing players looking for a team, recruiting teams, coaches and recruiting
 * organisations, with a filter form above them. The filter values live in five string fields.
 * ChargerAsync seeds the section filter from the voir query value and fetches the first table;
 * later fetches happen only when the form is submitted or cleared, both going through Appliquer
 * and Agir. Select changes only update the fields, so the data shown stays as it was until
 * Appliquer runs. BuildRenderTree reads the fetched TableauDispos both for the filter option lists
 * and for the four sections, and _voir decides which sections appear.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using garnevan.sydario.com.Services.Api;
using garnevan.sydario.com.Services;

namespace garnevan.sydario.com.Components.Pages;

/// <summary>
/// The route template has no parameters, so the section choice arrives only through the query
/// string, which ChargerAsync reads separately.
/// </summary>
[Route("/disponibilites")]
public class DisponibilitesPage : Grimoire.PageGrimoire
{
    // ── Les filtres ──────────────
    private string _rang = "";
    private string _dispo = "";
    private string _poste = "";
    /// <summary>
    /// The day number is kept as text, for example "3", and is parsed only when Filtres is built.
    /// </summary>
    private string _jour = "";
    /// <summary>« joueurs », « equipes », « coachs » ou « organisations » pour ne montrer que l'un.</summary>
    private string _voir = "";

    /// <summary>
    /// Holds the last fetched table and is null until ChargerAsync finishes. It supplies both the
    /// filter option lists and the rows, so while it is null the selects use built-in lists (or,
    /// for ranks, none) and no section renders.
    /// </summary>
    private TableauDispos? _tableau;

    /// <summary>
    /// True when any of the five fields is non-empty, found by summing their lengths: with only
    /// _voir = "coachs" the sum is 6 &gt; 0. It decides whether the "Tout effacer" button is
    /// rendered, so arriving with a voir value in the address also shows it.
    /// </summary>
    private bool FiltreActif => _rang.Length + _dispo.Length + _poste.Length + _jour.Length + _voir.Length > 0;

    /// <summary>
    /// Builds a new filter object on every read and turns empty strings into null. The day goes
    /// through int.TryParse, so "" or any non-numeric text becomes null and "3" becomes 3.
    /// </summary>
    private FiltresDispos Filtres => new(
        Vide(_rang), Vide(_dispo), Vide(_poste),
        int.TryParse(_jour, out var j) ? j : null,
        Vide(_voir));

    /// <summary>
    /// Maps the empty string to null, so unset filters are sent as null rather than "". Any other
    /// string, whitespace included, passes unchanged.
    /// </summary>
    private static string? Vide(string s) => s.Length == 0 ? null : s;

    /// <summary>
    /// Runs on load and sets _voir from the address before the first fetch, so the first request
    /// and the first render already use it.
    /// </summary>
    protected override async Task ChargerAsync()
    {
        // ?voir=joueurs|equipes|coachs|organisations dans l'adresse.
        var voir = System.Web.HttpUtility.ParseQueryString(new Uri(Nav.Uri).Query)["voir"];
        // A missing or empty voir leaves _voir as it is. Any other value is copied verbatim. The
        // section checks in BuildRenderTree match only "", "joueurs", "equipes", "coachs" and
        // "organisations", so a different value shows none of the four sections.
        if (voir != null && voir.Length > 0) _voir = voir;

        // The first fetch assigns _tableau directly instead of going through Agir as the later
        // fetches do.
        _tableau = await Api.TableauDisposAsync(Filtres);
    }

    /// <summary>
    /// Refetches the table with the current field values, wrapped in Agir. This is the form's
    /// submit handler, so a select change takes effect only here. The result replaces _tableau,
    /// which also refreshes the option lists shown in the selects.
    /// </summary>
    private Task Appliquer() => Agir(async () => _tableau = await Api.TableauDisposAsync(Filtres));
    /// <summary>
    /// Clears every filter, including the section choice, then fetches again.
    /// </summary>
    private Task Effacer()
    {
        // The chained assignment sets all five fields to "". It must run before Appliquer, because
        // Appliquer reads Filtres and would otherwise send the old values.
        _rang = _dispo = _poste = _jour = _voir = "";
        return Appliquer();
    }

    /// <summary>Les joueurs, rangés par rang (les joueurs sont renvoyés déjà triés par rang).</summary>
    private IEnumerable<(string NomRang, List<JoueurDispo> Joueurs)> Groupes(IReadOnlyList<JoueurDispo> joueurs)
    {
        // Splits the list into runs of consecutive players with the same Rang. Each run is yielded
        // with its label when the rank changes, and the last run is yielded after the loop.
        // Nothing is sorted here, so grouping follows input order: ranks A, A, B, A give three
        // groups, with A appearing twice. Empty input yields nothing.
        List<JoueurDispo>? groupe = null; string? rang = null, nomRang = null;
        foreach (var j in joueurs)
        {
            // The first player always opens a group. After that, a new group starts whenever Rang
            // differs from the previous player's, and null is compared like any other value.
            if (groupe is null || j.Rang != rang)
            {
                // Emits the finished previous group before starting a new one. The iterator is
                // lazy, so this happens only as the render loop pulls items.
                if (groupe is not null) yield return (nomRang!, groupe);
                // The label is the first player's RangNom, or else a lookup of the rank key.
                // NomRang receives the rank as both key and default, so a null or empty Rang falls
                // back to the same value.
                groupe = new(); rang = j.Rang; nomRang = j.RangNom ?? NomRang(j.Rang, j.Rang);
            }
            groupe.Add(j);
        }
        // Flushes the last group, which the loop never yields itself. This is skipped when the
        // list was empty.
        if (groupe is not null) yield return (nomRang!, groupe);
    }

    /// <summary>Libellé d'un rang par sa clé.</summary>
    private string NomRang(string? cle, string defaut)
        => _tableau?.Choix?.Rangs?.FirstOrDefault(r => r.Cle == (string.IsNullOrEmpty(cle) ? defaut : cle))?.Nom
           ?? (!string.IsNullOrEmpty(cle) ? cle! : defaut);

    /// <summary>
    /// Sends a join request for team e with an empty string as the second argument. It runs through
    /// Agir together with a message built from the team's name.
    /// </summary>
    private Task Postuler(EquipeDispo e)
        => Agir(() => Api.DemanderARejoindreAsync(e.Id, ""), T.F("Ta demande est envoyée au capitaine de {0}.", e.Nom));

    /// <summary>
    /// Builds the page by hand with RenderTreeBuilder. Sequence numbers are fixed per source
    /// position and repeat on every loop iteration, which is what lets the diff match repeated
    /// rows. Any inserted element needs new unique numbers, not numbers computed per iteration.
    /// Every Open must be matched by a Close in nesting order, or the tree is malformed.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // The document title is set through the PageTitle component, whose content is passed as a
        // nested fragment.
        builder.OpenComponent<PageTitle>(0);
        builder.AddAttribute(1, "ChildContent", (RenderFragment)(titre => titre.AddContent(2, T.X("Disponibilités"))));
        builder.CloseComponent();
        builder.AddMarkupContent(3, "\n");

        // This outer container wraps everything down to the ad banner and is closed by the last
        // CloseElement of the method.
        builder.OpenElement(4, "div");
        builder.AddAttribute(5, "class", "ecran");

        // En-tête
        builder.OpenComponent<Grimoire.EnTete>(6);
        // The header component gets its texts as parameters and a child fragment holding the link
        // to the user's own availability tab.
        builder.AddComponentParameter(7, "Rubrique", "Tempora");
        builder.AddComponentParameter(8, "Titre", T.X("Disponibilités"));
        builder.AddComponentParameter(9, "SousTitre", T.X("Les joueurs qui cherchent une équipe, rangés par rang, avec quand ils peuvent jouer ; les équipes et les organisations qui recrutent."));
        builder.AddAttribute(10, "ChildContent", (RenderFragment)(entete =>
        {
            entete.OpenElement(11, "a");
            entete.AddAttribute(12, "class", "bouton-plume");
            // A relative link to the bestiaire page with onglet=dispos. The hint under the player
            // section repeats it.
            entete.AddAttribute(13, "href", "bestiaire?onglet=dispos");
            entete.AddContent(14, T.X("Mes disponibilités"));
            entete.CloseElement();
        }));
        builder.CloseComponent();
        builder.AddMarkupContent(15, "\n");

        builder.OpenComponent<Grimoire.Bandeau>(16);
        // Passes the Erreur and Info values inherited from the base page to the banner on every
        // render.
        builder.AddComponentParameter(17, "Erreur", Erreur);
        builder.AddComponentParameter(18, "Info", Info);
        builder.CloseComponent();
        builder.AddMarkupContent(19, "\n");

        // Filtres
        builder.OpenElement(20, "form");
        builder.AddAttribute(21, "class", "cadre formulaire filtres-dispos");
        // Submitting the form runs Appliquer. Prevent-default stops the browser's own submission,
        // so the page does not reload, and pressing Enter in the form also fetches.
        builder.AddAttribute(22, "onsubmit", EventCallback.Factory.Create<EventArgs>(this, Appliquer));
        builder.AddEventPreventDefaultAttribute(23, "onsubmit", true);
        builder.OpenElement(24, "div");
        builder.AddAttribute(25, "class", "grille-3");

        // Rang
        builder.OpenElement(26, "label");
        builder.AddAttribute(27, "class", "champ");
        builder.OpenElement(28, "span");
        builder.AddContent(29, T.X("Rang"));
        builder.CloseElement();
        builder.AddMarkupContent(30, "\n");
        builder.OpenElement(31, "select");
        // Manual two-way binding, the same trio that @bind produces. The value attribute shows the
        // field, the onchange binder writes the chosen option's value back into _rang, and
        // SetUpdatesAttributeName tells the renderer that the browser changes value. No fetch
        // happens here.
        builder.AddAttribute(32, "value", BindConverter.FormatValue(_rang));
        builder.AddAttribute(33, "onchange", EventCallback.Factory.CreateBinder(this, v => _rang = v, _rang));
        builder.SetUpdatesAttributeName("value");
        // The first option has an empty value, so choosing it resets the filter to "".
        builder.OpenElement(34, "option");
        builder.AddAttribute(35, "value");
        builder.AddContent(36, T.X("Tous"));
        builder.CloseElement();
        // Rank options come only from the fetched table, so before the first fetch, or without
        // Choix.Rangs, only the empty option is offered. Each option's value is the rank key and
        // its visible text is the label.
        foreach (var rang in _tableau?.Choix?.Rangs ?? Array.Empty<CleNomDispo>())
        {
            builder.OpenElement(37, "option");
            builder.AddAttribute(38, "value", rang.Cle);
            builder.AddContent(39, rang.Nom);
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(40, "\n");

        // Disponibilité
        builder.OpenElement(41, "label");
        builder.AddAttribute(42, "class", "champ");
        builder.OpenElement(43, "span");
        builder.AddContent(44, T.X("Disponibilité"));
        builder.CloseElement();
        builder.AddMarkupContent(45, "\n");
        builder.OpenElement(46, "select");
        builder.AddAttribute(47, "value", BindConverter.FormatValue(_dispo));
        builder.AddAttribute(48, "onchange", EventCallback.Factory.CreateBinder(this, v => _dispo = v, _dispo));
        builder.SetUpdatesAttributeName("value");
        builder.OpenElement(49, "option");
        builder.AddAttribute(50, "value");
        builder.AddContent(51, T.X("Tous"));
        builder.CloseElement();
        // Without server choices, a fixed list of three values is offered, and TexteAffiche.Dispo
        // supplies the visible text for each.
        foreach (var dispo in _tableau?.Choix?.Dispo ?? ["oui", "non", "inconnu"])
        {
            builder.OpenElement(52, "option");
            builder.AddAttribute(53, "value", dispo);
            builder.AddContent(54, TexteAffiche.Dispo(dispo));
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(55, "\n");

        // Poste
        builder.OpenElement(56, "label");
        builder.AddAttribute(57, "class", "champ");
        builder.OpenElement(58, "span");
        builder.AddContent(59, T.X("Poste"));
        builder.CloseElement();
        builder.AddMarkupContent(60, "\n");
        builder.OpenElement(61, "select");
        builder.AddAttribute(62, "value", BindConverter.FormatValue(_poste));
        builder.AddAttribute(63, "onchange", EventCallback.Factory.CreateBinder(this, v => _poste = v, _poste));
        builder.SetUpdatesAttributeName("value");
        builder.OpenElement(64, "option");
        builder.AddAttribute(65, "value");
        builder.AddContent(66, T.X("Tous"));
        builder.CloseElement();
        // Same fallback pattern, with five fixed position keys labelled by TexteAffiche.Poste.
        foreach (var poste in _tableau?.Choix?.Postes ?? ["top", "jungle", "mid", "adc", "support"])
        {
            builder.OpenElement(67, "option");
            builder.AddAttribute(68, "value", poste);
            builder.AddContent(69, TexteAffiche.Poste(poste));
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(70, "\n");

        // Jour
        builder.OpenElement(71, "label");
        builder.AddAttribute(72, "class", "champ");
        builder.OpenElement(73, "span");
        builder.AddContent(74, T.X("Jour"));
        builder.CloseElement();
        builder.AddMarkupContent(75, "\n");
        builder.OpenElement(76, "select");
        builder.AddAttribute(77, "value", BindConverter.FormatValue(_jour));
        builder.AddAttribute(78, "onchange", EventCallback.Factory.CreateBinder(this, v => _jour = v, _jour));
        builder.SetUpdatesAttributeName("value");
        builder.OpenElement(79, "option");
        builder.AddAttribute(80, "value");
        builder.AddContent(81, T.X("Tous"));
        builder.CloseElement();
        // Days are ints, and the value attribute renders each number as text, so the binder stores
        // for example "0" in _jour and Filtres parses it back. The fallback covers 0 through 6,
        // each labelled by TexteAffiche.Jour.
        foreach (var jour in _tableau?.Choix?.Jours ?? [0, 1, 2, 3, 4, 5, 6])
        {
            builder.OpenElement(82, "option");
            builder.AddAttribute(83, "value", jour);
            builder.AddContent(84, TexteAffiche.Jour(jour));
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(85, "\n");

        // Voir
        builder.OpenElement(86, "label");
        builder.AddAttribute(87, "class", "champ");
        builder.OpenElement(88, "span");
        builder.AddContent(89, T.X("Voir"));
        builder.CloseElement();
        builder.AddMarkupContent(90, "\n");
        builder.OpenElement(91, "select");
        // The section selector has fixed options whose values are exactly the strings tested
        // before each section below. The empty option shows all four sections.
        builder.AddAttribute(92, "value", BindConverter.FormatValue(_voir));
        builder.AddAttribute(93, "onchange", EventCallback.Factory.CreateBinder(this, v => _voir = v, _voir));
        builder.SetUpdatesAttributeName("value");
        builder.OpenElement(94, "option");
        builder.AddAttribute(95, "value");
        builder.AddContent(96, T.X("Tout"));
        builder.CloseElement();
        builder.AddMarkupContent(97, "\n");
        builder.OpenElement(98, "option");
        builder.AddAttribute(99, "value", "joueurs");
        builder.AddContent(100, T.X("Joueurs"));
        builder.CloseElement();
        builder.AddMarkupContent(101, "\n");
        builder.OpenElement(102, "option");
        builder.AddAttribute(103, "value", "equipes");
        builder.AddContent(104, T.X("Équipes"));
        builder.CloseElement();
        builder.AddMarkupContent(105, "\n");
        builder.OpenElement(106, "option");
        builder.AddAttribute(107, "value", "organisations");
        builder.AddContent(108, T.X("Organisations"));
        builder.CloseElement();
        builder.AddMarkupContent(109, "\n");
        builder.OpenElement(110, "option");
        builder.AddAttribute(111, "value", "coachs");
        builder.AddContent(112, T.X("Coachs"));
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        // Closes the select, its label, and then the three-column grid. The action row below is
        // still inside the form.
        builder.CloseElement();
        builder.AddMarkupContent(113, "\n");

        // Actions
        builder.OpenElement(114, "div");
        builder.AddAttribute(115, "class", "ligne-actions");
        builder.OpenElement(116, "button");
        builder.AddAttribute(117, "class", "bouton");
        builder.AddAttribute(118, "type", "submit");
        // The submit button is disabled whenever the inherited Occupe flag is set.
        builder.AddAttribute(119, "disabled", Occupe);
        builder.AddContent(120, T.X("Appliquer"));
        builder.CloseElement();
        // The clear button appears only when some filter is set. It is type button, so clicking it
        // runs Effacer without submitting the form.
        if (FiltreActif)
        {
            builder.OpenElement(121, "button");
            builder.AddAttribute(122, "class", "lien-plume");
            builder.AddAttribute(123, "type", "button");
            builder.AddAttribute(124, "disabled", Occupe);
            builder.AddAttribute(125, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Effacer));
            builder.AddContent(126, T.X("Tout effacer"));
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.CloseElement();

        // While Charge is set, the loading component replaces every section. Otherwise sections
        // render only once a table exists, so if loading is over but _tableau is still null,
        // nothing appears between the form and the ad banner.
        if (Charge)
        {
            builder.OpenComponent<Grimoire.Chargement>(127);
            builder.CloseComponent();
        }
        else if (_tableau is { } tableau)
        {
            // ── Joueurs ──
            if (_voir is "" or "joueurs")
            {
                // The player section shows when _voir is "" or "joueurs". The count in its heading
                // is the total across all rank groups.
                builder.OpenElement(128, "section");
                builder.AddAttribute(129, "class", "cadre");
                builder.OpenElement(130, "h2");
                builder.AddAttribute(131, "class", "titre");
                builder.AddMarkupContent(132, "👥 ");
                builder.AddContent(133, T.X("Joueurs qui cherchent une équipe"));
                builder.AddContent(134, " ");
                builder.OpenElement(135, "span");
                builder.AddAttribute(136, "class", "sous-texte");
                builder.AddContent(137, tableau.Joueurs.Count);
                builder.CloseElement();
                builder.CloseElement();
                // With zero players the message is shown and Groupes yields nothing, so no group
                // follows, but the hint paragraph still renders.
                if (tableau.Joueurs.Count == 0)
                {
                    builder.OpenElement(138, "p");
                    builder.AddAttribute(139, "class", "vide");
                    builder.AddContent(140, T.X("Aucun joueur ne correspond à ces filtres."));
                    builder.CloseElement();
                }
                // Each group becomes a details element, open by default, headed by the rank label,
                // the group size, and how many players have Dispo exactly "oui". For example, four
                // players with oui, non, oui and inconnu give a count of 4 and 2 available.
                foreach (var (nomRang, joueurs) in Groupes(tableau.Joueurs))
                {
                    var disponibles = joueurs.Count(j => j.Dispo == "oui");
                    builder.OpenElement(141, "details");
                    builder.AddAttribute(142, "class", "groupe-dispos");
                    builder.AddAttribute(143, "open");
                    builder.OpenElement(144, "summary");
                    builder.OpenElement(145, "strong");
                    builder.AddContent(146, nomRang);
                    builder.CloseElement();
                    builder.AddMarkupContent(147, "\n");
                    builder.OpenElement(148, "span");
                    builder.AddAttribute(149, "class", "sous-texte");
                    builder.AddMarkupContent(150, "— ");
                    builder.AddContent(151, T.F("{0} joueur(s)", joueurs.Count));
                    builder.AddMarkupContent(152, " · ");
                    builder.AddContent(153, T.F("{0} dispo", disponibles));
                    builder.CloseElement();
                    builder.CloseElement();
                    builder.AddMarkupContent(154, "\n");
                    builder.OpenElement(155, "div");
                    builder.AddAttribute(156, "class", "tableau-defilant");
                    builder.OpenElement(157, "table");
                    builder.AddAttribute(158, "class", "manuscrit");
                    builder.OpenElement(159, "thead");
                    builder.OpenElement(160, "tr");
                    builder.OpenElement(161, "th");
                    builder.AddContent(162, T.X("Joueur"));
                    builder.CloseElement();
                    builder.OpenElement(163, "th");
                    builder.AddContent(164, T.X("Rang"));
                    builder.CloseElement();
                    builder.OpenElement(165, "th");
                    builder.AddContent(166, T.X("Postes"));
                    builder.CloseElement();
                    builder.OpenElement(167, "th");
                    builder.AddContent(168, T.X("Dispo"));
                    builder.CloseElement();
                    builder.AddMarkupContent(169, "\n");
                    builder.OpenElement(170, "th");
                    builder.AddContent(171, T.X("Quand"));
                    builder.CloseElement();
                    builder.OpenElement(172, "th");
                    builder.AddContent(173, T.X("Prochaines dates"));
                    builder.CloseElement();
                    builder.OpenElement(174, "th");
                    builder.AddContent(175, T.X("Cherche"));
                    builder.CloseElement();
                    builder.CloseElement();
                    builder.CloseElement();
                    builder.AddMarkupContent(176, "\n");
                    builder.OpenElement(177, "tbody");
                    foreach (var joueur in joueurs)
                    {
                        builder.OpenElement(178, "tr");
                        // The row class is "dispo-" plus the raw value, for example "dispo-oui",
                        // so styling depends on the exact Dispo strings the server sends.
                        builder.AddAttribute(179, "class", "dispo-" + joueur.Dispo);
                        builder.OpenElement(180, "td");
                        builder.OpenElement(181, "a");
                        // The link uses Nom escaped by Uri.EscapeDataString, so a space becomes
                        // %20 and a slash %2F, while the visible text is Texte.
                        builder.AddAttribute(182, "href", "joueurs/" + Uri.EscapeDataString(joueur.Nom));
                        builder.OpenElement(183, "strong");
                        builder.AddContent(184, joueur.Texte);
                        builder.CloseElement();
                        builder.CloseElement();
                        builder.CloseElement();
                        builder.AddMarkupContent(185, "\n");
                        builder.OpenElement(186, "td");
                        // The rank cell falls back to the raw key. A non-empty Division is
                        // appended after a space, so label "Gold" and division "II" give "Gold
                        // II".
                        builder.AddContent(187, joueur.RangNom ?? joueur.Rang);
                        builder.AddContent(188, joueur.Division is { Length: > 0 } division ? " " + division : "");
                        builder.CloseElement();
                        builder.AddMarkupContent(189, "\n");
                        builder.OpenElement(190, "td");
                        // Positions are joined as given, without TexteAffiche.Poste. A null or
                        // empty list shows a dash.
                        builder.AddContent(191, joueur.Postes is { Count: > 0 } postes ? string.Join(", ", postes) : "—");
                        builder.CloseElement();
                        builder.AddMarkupContent(192, "\n");
                        builder.OpenElement(193, "td");
                        builder.AddContent(194, TexteAffiche.Dispo(joueur.Dispo));
                        // A non-empty absence end date adds a small "jusqu'au" note after the
                        // availability text, formatted by TexteAffiche.Date.
                        if (joueur.AbsentJusquau is { Length: > 0 } absent)
                        {
                            builder.OpenElement(195, "small");
                            builder.AddContent(196, T.F("jusqu'au {0}", TexteAffiche.Date(absent)));
                            builder.CloseElement();
                        }
                        builder.CloseElement();
                        builder.AddMarkupContent(197, "\n");
                        builder.OpenElement(198, "td");
                        // The weekly availability text is shown as given, with a dash when it is
                        // null or empty.
                        builder.AddContent(199, joueur.Semaine is { Length: > 0 } semaine ? semaine : "—");
                        builder.CloseElement();
                        builder.AddMarkupContent(200, "\n");
                        builder.OpenElement(201, "td");
                        // Each upcoming date gets its own line: the date, a space, the start time,
                        // an en dash, then the end time, all formatted by TexteAffiche. With no
                        // dates, a single dash is written as markup.
                        if (joueur.Dates is { Count: > 0 } dates)
                        {
                            foreach (var date in dates)
                            {
                                builder.OpenElement(202, "div");
                                builder.AddContent(203, TexteAffiche.Date(date.Date));
                                builder.AddContent(204, " ");
                                builder.AddContent(205, TexteAffiche.Heure(date.De));
                                builder.AddMarkupContent(206, "–");
                                builder.AddContent(207, TexteAffiche.Heure(date.A));
                                builder.CloseElement();
                            }
                        }
                        else
                        {
                            builder.AddMarkupContent(208, "—");
                        }
                        builder.CloseElement();
                        builder.AddMarkupContent(209, "\n");
                        builder.OpenElement(210, "td");
                        builder.AddContent(211, TexteAffiche.Recherche(joueur.Recherche));
                        builder.CloseElement();
                        builder.CloseElement();
                    }
                    builder.CloseElement();
                    builder.CloseElement();
                    builder.CloseElement();
                    builder.CloseElement();
                }
                // A hint with a link to the availability tab, rendered after the groups whatever
                // the player count.
                builder.OpenElement(212, "p");
                builder.AddAttribute(213, "class", "sous-texte");
                builder.AddContent(214, T.X("Tu cherches une équipe ? Coche « Cherche une équipe » dans ta fiche joueur et remplis tes disponibilités."));
                builder.AddContent(215, " ");
                builder.OpenElement(216, "a");
                builder.AddAttribute(217, "href", "bestiaire?onglet=dispos");
                builder.AddContent(218, T.X("Mes disponibilités"));
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
            }

            // ── Équipes ──
            if (_voir is "" or "equipes")
            {
                // The team section shows for "" or "equipes". An empty list shows only the message
                // and no table header.
                builder.OpenElement(219, "section");
                builder.AddAttribute(220, "class", "cadre");
                builder.OpenElement(221, "h2");
                builder.AddAttribute(222, "class", "titre");
                builder.AddMarkupContent(223, "🛡 ");
                builder.AddContent(224, T.X("Équipes qui cherchent"));
                builder.AddContent(225, " ");
                builder.OpenElement(226, "span");
                builder.AddAttribute(227, "class", "sous-texte");
                builder.AddContent(228, tableau.Equipes.Count);
                builder.CloseElement();
                builder.CloseElement();
                if (tableau.Equipes.Count == 0)
                {
                    builder.OpenElement(229, "p");
                    builder.AddAttribute(230, "class", "vide");
                    builder.AddContent(231, T.X("Aucune équipe ne cherche de joueur avec ces filtres."));
                    builder.CloseElement();
                }
                else
                {
                    builder.OpenElement(232, "div");
                    builder.AddAttribute(233, "class", "tableau-defilant");
                    builder.OpenElement(234, "table");
                    builder.AddAttribute(235, "class", "manuscrit");
                    builder.OpenElement(236, "thead");
                    builder.OpenElement(237, "tr");
                    builder.OpenElement(238, "th");
                    builder.AddContent(239, T.X("Équipe"));
                    builder.CloseElement();
                    builder.OpenElement(240, "th");
                    builder.AddContent(241, T.X("Organisation"));
                    builder.CloseElement();
                    builder.OpenElement(242, "th");
                    builder.AddContent(243, T.X("Rang recherché"));
                    builder.CloseElement();
                    builder.OpenElement(244, "th");
                    builder.AddContent(245, T.X("Principaux"));
                    builder.CloseElement();
                    builder.OpenElement(246, "th");
                    builder.AddContent(247, T.X("Cherche"));
                    builder.CloseElement();
                    // An empty header cell sits above the column that holds the Postuler buttons.
                    builder.AddMarkupContent(248, "<th></th>");
                    builder.CloseElement();
                    builder.CloseElement();
                    builder.AddMarkupContent(249, "\n");
                    builder.OpenElement(250, "tbody");
                    foreach (var e in tableau.Equipes)
                    {
                        builder.OpenElement(251, "tr");
                        builder.OpenElement(252, "td");
                        // A team with a non-empty Slug gets a link to confreries/ plus the slug,
                        // with the tag in brackets, as in "Nom [TAG]". Without a slug only the
                        // bold name is shown and the tag is not displayed.
                        if (e.Slug is { Length: > 0 } slug)
                        {
                            builder.OpenElement(253, "a");
                            builder.AddAttribute(254, "href", "confreries/" + slug);
                            builder.OpenElement(255, "strong");
                            builder.AddContent(256, e.Nom);
                            builder.CloseElement();
                            builder.AddContent(257, e.Tag is { Length: > 0 } tag ? " [" + tag + "]" : "");
                            builder.CloseElement();
                        }
                        else
                        {
                            builder.OpenElement(258, "strong");
                            builder.AddContent(259, e.Nom);
                            builder.CloseElement();
                        }
                        builder.CloseElement();
                        builder.AddMarkupContent(260, "\n");
                        builder.OpenElement(261, "td");
                        // The organisation cell links to ordres/ plus the organisation's Slug; a
                        // null organisation shows a dash.
                        if (e.Organisation is { } organisation)
                        {
                            builder.OpenElement(262, "a");
                            builder.AddAttribute(263, "href", "ordres/" + organisation.Slug);
                            builder.AddContent(264, organisation.Nom);
                            builder.CloseElement();
                        }
                        else
                        {
                            builder.AddMarkupContent(265, "—");
                        }
                        builder.CloseElement();
                        builder.AddMarkupContent(266, "\n");
                        builder.OpenElement(267, "td");
                        // When both bounds are empty, the cell reads as all ranks. Otherwise a
                        // missing bound is replaced by the key IRON or CHALLENGER before the
                        // lookup. For example, RangMin null and RangMax "GOLD" give the label for
                        // IRON, an arrow, and then the label for GOLD, each falling back to the
                        // key itself when Choix.Rangs has no match.
                        builder.AddContent(268, string.IsNullOrEmpty(e.RangMin) && string.IsNullOrEmpty(e.RangMax)
                            ? T.X("Tous les rangs")
                            : NomRang(e.RangMin, "IRON") + " → " + NomRang(e.RangMax, "CHALLENGER"));
                        builder.CloseElement();
                        builder.AddMarkupContent(269, "\n");
                        builder.OpenElement(270, "td");
                        // The count of main players is shown out of five, for example "3/5".
                        builder.AddContent(271, e.Principaux);
                        builder.AddContent(272, "/5");
                        builder.CloseElement();
                        builder.AddMarkupContent(273, "\n");
                        builder.OpenElement(274, "td");
                        // Each sought role passes through T.X before the items are joined with
                        // commas. A null or empty list shows a default label instead.
                        builder.AddContent(275, e.Cherche is { Count: > 0 } cherche
                            ? string.Join(", ", cherche.Select(T.X))
                            : T.X("Joueurs principaux"));
                        builder.CloseElement();
                        builder.AddMarkupContent(276, "\n");
                        builder.OpenElement(277, "td");
                        builder.OpenElement(278, "button");
                        builder.AddAttribute(279, "class", "bouton-plume");
                        builder.AddAttribute(280, "type", "button");
                        builder.AddAttribute(281, "disabled", Occupe);
                        // The lambda captures this iteration's e, because a foreach variable is
                        // new on each iteration, so each button applies to its own row's team.
                        builder.AddAttribute(282, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Postuler(e)));
                        builder.AddContent(283, T.X("Postuler"));
                        builder.CloseElement();
                        builder.CloseElement();
                        builder.CloseElement();
                    }
                    builder.CloseElement();
                    builder.CloseElement();
                    builder.CloseElement();
                }
                builder.CloseElement();
            }

            // ── Coachs ──
            if (_voir is "" or "coachs" && tableau.Coachs is { } coachs)
            {
                // The coach section needs both a matching _voir and a non-null Coachs list. A null
                // list omits the section entirely, while an empty list shows the message.
                builder.OpenElement(284, "section");
                builder.AddAttribute(285, "class", "cadre");
                builder.OpenElement(286, "h2");
                builder.AddAttribute(287, "class", "titre");
                builder.AddMarkupContent(288, "🎓 ");
                builder.AddContent(289, T.X("Coachs"));
                builder.AddContent(290, " ");
                builder.OpenElement(291, "span");
                builder.AddAttribute(292, "class", "sous-texte");
                builder.AddContent(293, coachs.Count);
                builder.CloseElement();
                builder.CloseElement();
                if (coachs.Count == 0)
                {
                    builder.OpenElement(294, "p");
                    builder.AddAttribute(295, "class", "vide");
                    builder.AddContent(296, T.X("Aucun coach ne correspond à ces filtres."));
                    builder.CloseElement();
                }
                else
                {
                    builder.OpenElement(297, "div");
                    builder.AddAttribute(298, "class", "tableau-defilant");
                    builder.OpenElement(299, "table");
                    builder.AddAttribute(300, "class", "manuscrit");
                    builder.OpenElement(301, "thead");
                    builder.OpenElement(302, "tr");
                    builder.OpenElement(303, "th");
                    builder.AddContent(304, T.X("Coach"));
                    builder.CloseElement();
                    builder.OpenElement(305, "th");
                    builder.AddContent(306, T.X("Rangs coachés"));
                    builder.CloseElement();
                    builder.OpenElement(307, "th");
                    builder.AddContent(308, T.X("Postes"));
                    builder.CloseElement();
                    builder.OpenElement(309, "th");
                    builder.AddContent(310, T.X("Dispo"));
                    builder.CloseElement();
                    builder.OpenElement(311, "th");
                    builder.AddContent(312, T.X("Quand"));
                    builder.CloseElement();
                    builder.OpenElement(313, "th");
                    builder.AddContent(314, T.X("Note"));
                    builder.CloseElement();
                    builder.OpenElement(315, "th");
                    builder.AddContent(316, T.X("À partir de"));
                    builder.CloseElement();
                    builder.CloseElement();
                    builder.CloseElement();
                    builder.AddMarkupContent(317, "\n");
                    builder.OpenElement(318, "tbody");
                    foreach (var coach in coachs)
                    {
                        builder.OpenElement(319, "tr");
                        // Coach rows get the same "dispo-" class pattern as player rows, built
                        // from the raw Dispo value.
                        builder.AddAttribute(320, "class", "dispo-" + coach.Dispo);
                        builder.OpenElement(321, "td");
                        builder.OpenElement(322, "a");
                        builder.AddAttribute(323, "href", "coachs/" + Uri.EscapeDataString(coach.Nom));
                        builder.OpenElement(324, "strong");
                        builder.AddContent(325, coach.Texte);
                        builder.CloseElement();
                        builder.CloseElement();
                        builder.CloseElement();
                        builder.AddMarkupContent(326, "\n");
                        builder.OpenElement(327, "td");
                        // RangsCoaching.Plage builds the coached-rank text from both bounds.
                        builder.AddContent(328, RangsCoaching.Plage(coach.RangMin, coach.RangMax));
                        builder.CloseElement();
                        builder.AddMarkupContent(329, "\n");
                        builder.OpenElement(330, "td");
                        // Coach positions go through TexteAffiche.Poste before being joined; an
                        // empty list shows a dash.
                        builder.AddContent(331, coach.Postes is { Count: > 0 } postes
                            ? string.Join(", ", postes.Select(TexteAffiche.Poste))
                            : "—");
                        builder.CloseElement();
                        builder.AddMarkupContent(332, "\n");
                        builder.OpenElement(333, "td");
                        builder.AddContent(334, TexteAffiche.Dispo(coach.Dispo));
                        if (coach.AbsentJusquau is { Length: > 0 } absent)
                        {
                            builder.OpenElement(335, "small");
                            builder.AddContent(336, T.F("jusqu'au {0}", TexteAffiche.Date(absent)));
                            builder.CloseElement();
                        }
                        builder.CloseElement();
                        builder.AddMarkupContent(337, "\n");
                        builder.OpenElement(338, "td");
                        builder.AddContent(339, coach.Semaine is { Length: > 0 } semaine ? semaine : "—");
                        builder.CloseElement();
                        builder.AddMarkupContent(340, "\n");
                        builder.OpenElement(341, "td");
                        // With a Note, the stars from Coachs.Etoiles are followed by Avis in
                        // parentheses; without one, a dash is shown.
                        builder.AddContent(342, coach.Note is double note ? $"{Coachs.Etoiles(note)} ({coach.Avis})" : "—");
                        builder.CloseElement();
                        builder.AddMarkupContent(343, "\n");
                        builder.OpenElement(344, "td");
                        // The starting price is held in cents and divided as a decimal, so 2500
                        // becomes 25 and 1999 becomes 19.99. The result is then formatted with the
                        // "C" currency format of T.Culture.
                        builder.AddContent(345, coach.APartirDeCents is int cents
                            ? (cents / 100m).ToString("C", T.Culture)
                            : "—");
                        builder.CloseElement();
                        builder.CloseElement();
                    }
                    builder.CloseElement();
                    builder.CloseElement();
                    builder.CloseElement();
                }
                builder.CloseElement();
            }

            // ── Organisations ──
            if (_voir is "" or "organisations")
            {
                // The organisation section shows for "" or "organisations", with its own empty
                // message when the list has no entries.
                builder.OpenElement(346, "section");
                builder.AddAttribute(347, "class", "cadre");
                builder.OpenElement(348, "h2");
                builder.AddAttribute(349, "class", "titre");
                builder.AddMarkupContent(350, "🏰 ");
                builder.AddContent(351, T.X("Organisations qui recrutent"));
                builder.AddContent(352, " ");
                builder.OpenElement(353, "span");
                builder.AddAttribute(354, "class", "sous-texte");
                builder.AddContent(355, tableau.Organisations.Count);
                builder.CloseElement();
                builder.CloseElement();
                if (tableau.Organisations.Count == 0)
                {
                    builder.OpenElement(356, "p");
                    builder.AddAttribute(357, "class", "vide");
                    builder.AddContent(358, T.X("Aucune organisation ne recrute en ce moment."));
                    builder.CloseElement();
                }
                else
                {
                    builder.OpenElement(359, "div");
                    builder.AddAttribute(360, "class", "tableau-defilant");
                    builder.OpenElement(361, "table");
                    builder.AddAttribute(362, "class", "manuscrit");
                    builder.OpenElement(363, "thead");
                    builder.OpenElement(364, "tr");
                    builder.OpenElement(365, "th");
                    builder.AddContent(366, T.X("Organisation"));
                    builder.CloseElement();
                    builder.OpenElement(367, "th");
                    builder.AddContent(368, T.X("Équipes qui cherchent"));
                    builder.CloseElement();
                    builder.OpenElement(369, "th");
                    builder.AddContent(370, T.X("Équipes sans capitaine"));
                    builder.CloseElement();
                    // An empty header cell sits above the column of "Voir" links.
                    builder.AddMarkupContent(371, "<th></th>");
                    builder.CloseElement();
                    builder.CloseElement();
                    builder.AddMarkupContent(372, "\n");
                    builder.OpenElement(373, "tbody");
                    foreach (var organisation in tableau.Organisations)
                    {
                        builder.OpenElement(374, "tr");
                        builder.OpenElement(375, "td");
                        builder.OpenElement(376, "strong");
                        builder.AddContent(377, organisation.Nom);
                        builder.CloseElement();
                        builder.CloseElement();
                        builder.AddMarkupContent(378, "\n");
                        builder.OpenElement(379, "td");
                        // The names of teams looking for players are joined with commas, or
                        // replaced by a dash when there are none.
                        builder.AddContent(380, organisation.EquipesQuiCherchent is { Count: > 0 } equipes
                            ? string.Join(", ", equipes)
                            : "—");
                        builder.CloseElement();
                        builder.AddMarkupContent(381, "\n");
                        builder.OpenElement(382, "td");
                        // The count of teams without a captain is shown only when positive; zero
                        // shows a dash.
                        builder.AddContent(383, organisation.EquipesSansCapitaine > 0 ? organisation.EquipesSansCapitaine.ToString() : "—");
                        builder.CloseElement();
                        builder.AddMarkupContent(384, "\n");
                        builder.OpenElement(385, "td");
                        builder.OpenElement(386, "a");
                        builder.AddAttribute(387, "class", "bouton-plume");
                        // The "Voir" button links to ordres/ followed by the raw Slug.
                        builder.AddAttribute(388, "href", "ordres/" + organisation.Slug);
                        builder.AddContent(389, T.X("Voir"));
                        builder.CloseElement();
                        builder.CloseElement();
                        builder.CloseElement();
                    }
                    builder.CloseElement();
                    builder.CloseElement();
                    builder.CloseElement();
                }
                builder.CloseElement();
            }
        }

        // The ad banner renders after the sections whatever the loading state, inside the outer
        // div, which is closed right after it.
        builder.OpenComponent<Grimoire.BandeauPublicites>(390);
        builder.CloseComponent();
        builder.CloseElement();
    }
}
