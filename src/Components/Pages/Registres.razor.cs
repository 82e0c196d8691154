/*
 * A Blazor page at /registres builds its markup by hand and shows three tabs: teams, players and
 * organisations, each with its own search filters and card grid. The tab key, search text and
 * filters live in fields, and ChargerAsync reads them to call the matching Api method and store
 * the result in that tab's list. A tab change, a form submit and a pause in typing each run
 * ChargerAsync through the inherited Agir. Only the active tab's list is reloaded, so the other
 * lists keep whatever they last received.
 */
using garnevan.sydario.com.Components.Grimoire;
using garnevan.sydario.com.Services;
using garnevan.sydario.com.Services.Api;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace garnevan.sydario.com.Components.Pages;

/// <summary>Le registre des confréries et des joueurs.</summary>
[Route("/registres")]
public class Registres : PageGrimoire
{
    /// <summary>
    /// Attribute name added with no value to each element this page opens itself, so the page's
    /// scoped stylesheet matches them; child components such as EnTete or Blason do not receive it
    /// from here.
    /// </summary>
    private const string PorteeCss = "b-bn70kqvn59";

    /// <summary>
    /// Active tab key, compared against "equipes" and "joueurs"; any other value falls to the
    /// default branch in both rendering and loading, which means organisations.
    /// </summary>
    private string _onglet = "equipes";
    /// <summary>
    /// Raw text as typed; it is trimmed, or turned into null if blank, only when ChargerAsync sends
    /// it.
    /// </summary>
    private string _recherche = "";
    /// <summary>
    /// Empty string means every position and is sent to the Api as null.
    /// </summary>
    private string _poste = "";
    /// <summary>
    /// Sent as true when checked and as null otherwise, so an unchecked box does not filter to
    /// teams that are not recruiting.
    /// </summary>
    private bool _recrute;
    /// <summary>
    /// The three result lists start empty, so each tab shows its "no match" message until its first
    /// load completes.
    /// </summary>
    private IReadOnlyList<EquipeResume> _equipes = [];
    private IReadOnlyList<JoueurResume> _joueurs = [];
    private IReadOnlyList<OrganisationAnnuaire> _ordres = [];

    /// <summary>
    /// Built anew on each access, so the labels from T.X follow the current translation at each
    /// render; the keys must match the strings _onglet is compared with.
    /// </summary>
    private static IReadOnlyList<(string cle, string nom)> OngletsChoix =>
        [("equipes", T.X("Confréries")), ("joueurs", T.X("Joueurs")), ("ordres", T.X("Ordres"))];

    /// <summary>
    /// Sequence numbers are fixed per source position, and the renderer's diff relies on that, so
    /// loop bodies reuse the same numbers on every pass and any new element needs numbers not used
    /// elsewhere.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<PageTitle>(0);
        builder.AddAttribute(1, "ChildContent", (RenderFragment)(titre => titre.AddContent(2, T.X("Les registres"))));
        builder.CloseComponent();
        builder.AddMarkupContent(3, "\n\n");
        builder.OpenElement(4, "div");
        builder.AddAttribute(5, "class", "ecran");
        builder.AddAttribute(6, PorteeCss);

        builder.OpenComponent<EnTete>(7);
        builder.AddComponentParameter(8, "Rubrique", "Tabularium");
        builder.AddComponentParameter(9, "Titre", T.X("Les registres"));
        builder.AddComponentParameter(10, "SousTitre", T.X("Toutes les équipes, les joueurs et les organisations."));
        builder.CloseComponent();
        builder.AddMarkupContent(11, "\n\n    ");

        builder.OpenComponent<Onglets>(12);
        builder.AddComponentParameter(13, "Choix", OngletsChoix);
        builder.AddComponentParameter(14, "Actif", _onglet);
        // Onglets reports the chosen key here, and ChangerOnglet both switches the tab and
        // reloads.
        builder.AddComponentParameter(15, "ActifChanged", EventCallback.Factory.Create<string>(this, ChangerOnglet));
        builder.CloseComponent();
        builder.AddMarkupContent(16, "\n\n    ");

        builder.OpenElement(17, "form");
        builder.AddAttribute(18, "class", "recherche-registre");
        builder.AddAttribute(19, "onsubmit", EventCallback.Factory.Create<EventArgs>(this, Chercher));
        // Prevents the browser's own form submission, so pressing Enter or the button only runs
        // Chercher without leaving the page.
        builder.AddEventPreventDefaultAttribute(20, "onsubmit", true);
        builder.AddAttribute(21, PorteeCss);

        builder.OpenElement(22, "label");
        builder.AddAttribute(23, "class", "champ");
        builder.AddAttribute(24, PorteeCss);
        builder.OpenElement(25, "span");
        builder.AddAttribute(26, PorteeCss);
        builder.AddContent(27, T.X("Chercher"));
        builder.CloseElement();
        builder.AddMarkupContent(28, "\n            ");
        builder.OpenElement(29, "input");
        // The value is written one way only; instead of a two-way binding, each keystroke goes to
        // Taper, which delays the load.
        builder.AddAttribute(30, "value", _recherche);
        builder.AddAttribute(31, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, Taper));
        builder.AddAttribute(32, "placeholder", _onglet == "joueurs" ? T.X("Nom, Riot ID ou matricule") : T.X("Nom ou tag"));
        builder.AddAttribute(33, PorteeCss);
        builder.CloseElement();
        builder.CloseElement();

        // The recruiting checkbox appears only on the teams tab, but _recrute keeps its value
        // across tab switches.
        if (_onglet == "equipes")
        {
            builder.OpenElement(34, "label");
            builder.AddAttribute(35, "class", "case");
            builder.AddAttribute(36, PorteeCss);
            builder.OpenElement(37, "input");
            builder.AddAttribute(38, "type", "checkbox");
            builder.AddAttribute(39, "checked", BindConverter.FormatValue(_recrute));
            // The binder writes the new state into _recrute without reloading; it takes effect on
            // the next search, tab change or typing pause.
            builder.AddAttribute(40, "onchange", EventCallback.Factory.CreateBinder(this, (bool valeur) => _recrute = valeur, _recrute));
            // Tells the renderer that this onchange updates "checked", so the box stays in step
            // with _recrute on later renders.
            builder.SetUpdatesAttributeName("checked");
            builder.AddAttribute(41, PorteeCss);
            builder.CloseElement();
            builder.AddContent(42, T.X("Seulement celles qui recrutent"));
            builder.CloseElement();
        }

        if (_onglet == "joueurs")
        {
            builder.OpenElement(43, "label");
            builder.AddAttribute(44, "class", "champ");
            builder.AddAttribute(45, PorteeCss);
            builder.OpenElement(46, "span");
            builder.AddAttribute(47, PorteeCss);
            builder.AddContent(48, T.X("Poste"));
            builder.CloseElement();
            builder.AddMarkupContent(49, "\n                ");
            builder.OpenElement(50, "select");
            builder.AddAttribute(51, "value", BindConverter.FormatValue(_poste));
            // As with the checkbox, picking a position only stores it and does not reload.
            builder.AddAttribute(52, "onchange", EventCallback.Factory.CreateBinder(this, (string valeur) => _poste = valeur, _poste));
            builder.SetUpdatesAttributeName("value");
            builder.AddAttribute(53, PorteeCss);
            builder.OpenElement(54, "option");
            // Option with an empty value, which sets _poste to "" and so sends no position filter.
            builder.AddAttribute(55, "value");
            builder.AddAttribute(56, PorteeCss);
            builder.AddContent(57, T.X("Tous"));
            builder.CloseElement();
            // When R is null an empty dictionary is used, leaving "Tous" as the only choice; each
            // entry's key becomes the option value and its value the visible label.
            foreach (var (cle, nom) in R?.Postes ?? new Dictionary<string, string>())
            {
                builder.OpenElement(58, "option");
                builder.AddAttribute(59, "value", cle);
                builder.AddAttribute(60, PorteeCss);
                builder.AddContent(61, nom);
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.CloseElement();
        }

        builder.OpenElement(62, "button");
        builder.AddAttribute(63, "class", "bouton-plume");
        builder.AddAttribute(64, "type", "submit");
        // Disabling the button while Occupe is true keeps a second submit from starting during a
        // load.
        builder.AddAttribute(65, "disabled", Occupe);
        builder.AddAttribute(66, PorteeCss);
        builder.AddContent(67, T.X("Chercher"));
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(68, "\n\n    ");

        builder.OpenComponent<Bandeau>(69);
        builder.AddComponentParameter(70, "Erreur", Erreur);
        builder.CloseComponent();

        // While either flag is set, the loading indicator takes the place of the whole result area
        // for every tab.
        if (Charge || Occupe)
        {
            builder.OpenComponent<Chargement>(71);
            builder.CloseComponent();
        }
        else
        {
            switch (_onglet)
            {
                case "equipes":
                    // When the list is empty the message is shown, and the empty grid below is
                    // still rendered.
                    if (_equipes.Count == 0)
                    {
                        builder.OpenElement(72, "p");
                        builder.AddAttribute(73, "class", "vide-grand");
                        builder.AddAttribute(74, PorteeCss);
                        builder.AddContent(75, T.X("Aucune confrérie ne correspond."));
                        builder.CloseElement();
                    }
                    builder.OpenElement(76, "div");
                    builder.AddAttribute(77, "class", "grille-cartes");
                    builder.AddAttribute(78, PorteeCss);
                    foreach (var equipe in _equipes)
                    {
                        builder.OpenElement(79, "a");
                        builder.AddAttribute(80, "class", "carte-registre");
                        // The link is relative and built from the team's Slug.
                        builder.AddAttribute(81, "href", "confreries/" + equipe.Slug);
                        builder.AddAttribute(82, PorteeCss);
                        builder.OpenComponent<Blason>(83);
                        builder.AddComponentParameter(84, "Id", equipe.Id);
                        builder.AddComponentParameter(85, "Tag", equipe.Tag);
                        builder.AddComponentParameter(86, "Logo", equipe.Logo);
                        builder.AddComponentParameter(87, "Taille", 40);
                        builder.CloseComponent();
                        builder.AddMarkupContent(88, "\n                            ");
                        builder.OpenElement(89, "span");
                        builder.AddAttribute(90, PorteeCss);
                        builder.OpenElement(91, "strong");
                        builder.AddAttribute(92, PorteeCss);
                        builder.AddContent(93, equipe.Nom);
                        builder.CloseElement();
                        builder.AddMarkupContent(94, "\n                                ");
                        builder.OpenElement(95, "span");
                        builder.AddAttribute(96, "class", "sous-texte");
                        builder.AddAttribute(97, PorteeCss);
                        // If R is null the cup name is null and nothing is written for it.
                        builder.AddContent(98, R?.NomCup(equipe.Cup));
                        var effectif = equipe.Effectif;
                        // A null Effectif adds nothing; with 5 the line gains " · 5 principaux",
                        // formatted through T.F.
                        builder.AddContent(99, effectif != null ? " · " + T.F("{0} principaux", effectif) : "");
                        builder.AddContent(100, equipe.RecruteOuvert ? T.X(" · recrute") : "");
                        builder.CloseElement();
                        builder.CloseElement();
                        builder.CloseElement();
                    }
                    builder.CloseElement();
                    break;

                case "joueurs":
                    if (_joueurs.Count == 0)
                    {
                        builder.OpenElement(101, "p");
                        builder.AddAttribute(102, "class", "vide-grand");
                        builder.AddAttribute(103, PorteeCss);
                        builder.AddContent(104, T.X("Aucun joueur ne correspond."));
                        builder.CloseElement();
                    }
                    builder.OpenElement(105, "div");
                    builder.AddAttribute(106, "class", "grille-cartes");
                    builder.AddAttribute(107, PorteeCss);
                    foreach (var joueur in _joueurs)
                    {
                        builder.OpenElement(108, "div");
                        builder.AddAttribute(109, "class", "carte-registre " + (joueur.Banniere != null ? "avec-banniere" : ""));
                        builder.AddAttribute(110, PorteeCss);
                        // The banner image is drawn only for a non-empty address; its empty alt
                        // marks it as decorative, and lazy loading defers it until it nears the
                        // viewport.
                        if (!string.IsNullOrEmpty(joueur.Banniere))
                        {
                            builder.OpenElement(111, "img");
                            builder.AddAttribute(112, "class", "carte-registre-banniere");
                            builder.AddAttribute(113, "src", joueur.Banniere);
                            builder.AddAttribute(114, "alt");
                            builder.AddAttribute(115, "loading", "lazy");
                            builder.AddAttribute(116, PorteeCss);
                            builder.CloseElement();
                        }
                        builder.OpenComponent<Portrait>(117);
                        builder.AddComponentParameter(118, "Joueur", joueur);
                        builder.CloseComponent();
                        // Players banned for life get an extra ribbon over their card, with a
                        // tooltip.
                        if (joueur.BanniAVie)
                        {
                            builder.OpenElement(119, "span");
                            builder.AddAttribute(120, "class", "banderole-banni");
                            builder.AddAttribute(121, "title", T.X("Banni à vie"));
                            builder.AddAttribute(122, PorteeCss);
                            builder.AddContent(123, T.X("BANNI"));
                            builder.CloseElement();
                        }
                        builder.CloseElement();
                    }
                    builder.CloseElement();
                    break;

                // Covers "ordres" and any unexpected tab key, matching the default branch in
                // ChargerAsync.
                default:
                    if (_ordres.Count == 0)
                    {
                        builder.OpenElement(124, "p");
                        builder.AddAttribute(125, "class", "vide-grand");
                        builder.AddAttribute(126, PorteeCss);
                        builder.AddContent(127, T.X("Aucune organisation ne correspond."));
                        builder.CloseElement();
                    }
                    builder.OpenElement(128, "div");
                    builder.AddAttribute(129, "class", "grille-cartes");
                    builder.AddAttribute(130, PorteeCss);
                    foreach (var ordre in _ordres)
                    {
                        builder.OpenElement(131, "a");
                        builder.AddAttribute(132, "class", "carte-registre");
                        builder.AddAttribute(133, "href", "ordres/" + ordre.Organisation.Slug);
                        builder.AddAttribute(134, PorteeCss);
                        builder.OpenComponent<Blason>(135);
                        builder.AddComponentParameter(136, "Id", ordre.Organisation.Id + 100L);
                        builder.AddComponentParameter(137, "Tag", ordre.Organisation.Tag);
                        builder.AddComponentParameter(138, "Logo", ordre.Organisation.Logo);
                        builder.AddComponentParameter(139, "Taille", 40);
                        builder.CloseComponent();
                        builder.AddMarkupContent(140, "\n                            ");
                        builder.OpenElement(141, "span");
                        builder.AddAttribute(142, PorteeCss);
                        builder.OpenElement(143, "strong");
                        builder.AddAttribute(144, PorteeCss);
                        builder.AddContent(145, ordre.Organisation.Nom);
                        builder.CloseElement();
                        builder.AddMarkupContent(146, "\n                                ");
                        builder.OpenElement(147, "span");
                        builder.AddAttribute(148, "class", "sous-texte");
                        builder.AddAttribute(149, PorteeCss);
                        // The number of teams is formatted through T.F, for example 3 gives "3
                        // confrérie(s)".
                        builder.AddContent(150, T.F("{0} confrérie(s)", ordre.NbEquipes));
                        builder.CloseElement();
                        builder.CloseElement();
                        builder.CloseElement();
                    }
                    builder.CloseElement();
                    break;
            }
        }

        // The ad banner closes the screen whatever the tab or loading state.
        builder.OpenComponent<BandeauPublicites>(151);
        builder.CloseComponent();
        builder.CloseElement();
    }

    /// <summary>
    /// A blank or whitespace-only search becomes null, and otherwise the text is trimmed, so "  Abc
    /// " is sent as "Abc"; only the list for the current tab is replaced, with the Elements of the
    /// Api's reply.
    /// </summary>
    protected override async Task ChargerAsync()
    {
        var mot = string.IsNullOrWhiteSpace(_recherche) ? null : _recherche.Trim();
        switch (_onglet)
        {
            case "equipes":
                // The ternary turns false into null, so only a checked box adds a recruiting
                // filter.
                _equipes = (await Api.EquipesAsync(mot, _recrute ? true : null)).Elements;
                break;
            case "joueurs":
                // An empty position is sent as null, meaning no filter.
                _joueurs = (await Api.JoueursAsync(mot, string.IsNullOrEmpty(_poste) ? null : _poste)).Elements;
                break;
            default:
                _ordres = (await Api.OrganisationsAsync(mot)).Elements;
                break;
        }
    }

    private async Task ChangerOnglet(string onglet)
    {
        // The tab is set before loading, so ChargerAsync calls the new tab's Api; the search text
        // carries over to the new tab.
        _onglet = onglet;
        await Agir(ChargerAsync);
    }

    private Task Chercher() => Agir(ChargerAsync);

    /// <summary>On attend que l'usager ait fini de taper.</summary>
    private CancellationTokenSource? _frappe;

    /// <summary>
    /// Delays the search while the user types: each keystroke stores the text, cancels the pending
    /// wait and starts a new 350 ms one, so only a keystroke followed by 350 ms of silence reaches
    /// the load. Typing "abc" quickly cancels the waits for "a" and "b" and loads once for "abc".
    /// </summary>
    private async Task Taper(ChangeEventArgs e)
    {
        _recherche = e.Value?.ToString() ?? "";
        // Cancelling only stops the previous wait; a load that has already started is not
        // interrupted.
        _frappe?.Cancel();
        // The new source is stored in _frappe before waiting, so the next keystroke can cancel
        // this wait.
        var jeton = (_frappe = new CancellationTokenSource()).Token;
        try
        {
            // Task.Delay throws TaskCanceledException when its token is cancelled, and that ends
            // this call quietly.
            await Task.Delay(350, jeton);
        }
        catch (TaskCanceledException)
        {
            return;
        }
        // Reached only when no newer keystroke arrived during the 350 ms.
        await Agir(ChargerAsync);
    }
}
