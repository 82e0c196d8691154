/*
 * Shows one player's page, routed at /joueurs/{Nom}, by building its render tree by hand from the
 * loaded profile and from per-tab data. ChargerAsync loads the profile, asks for a Riot refresh
 * once when the page is the viewer's own, and starts a one-minute timer. Tab data is read only
 * through LireOnglet: when a tab is chosen (ChangerOnglet), when the parties filter changes
 * (Filtrer) or when the timer fires (Relire). The results land in fields that BuildRenderTree
 * reads. Opening a match sets _matchOuvert at once, so the match window shows a loading state
 * before _detail or _erreurPartie is filled. Administrator checkboxes and the group select call
 * the API through Agir and, when it reports success, replace _profil with a copy that carries the
 * new tags.
 */
using garnevan.sydario.com.Components.Grimoire;
using garnevan.sydario.com.Components.Ornements;
using garnevan.sydario.com.Services;
using garnevan.sydario.com.Services.Api;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using System.Text;

namespace garnevan.sydario.com.Components.Pages;

/// <summary>La fiche d'un joueur : son profil, ses statistiques, ses parties et ses partenaires.</summary>
[Route("/joueurs/{Nom}")]
public class Joueur : PageGrimoire
{
    /// <summary>L'attribut de portée des styles propres à cette page.</summary>
    private const string Portee = "b-1zclkkwfap";

    /// <summary>Le joueur dont l'API sera interrogée.</summary>
    [Parameter] public string Nom { get; set; } = "";

    /// <summary>L'onglet affiché : « profil », « statistiques », « parties » ou « partenaires ».</summary>
    private string _onglet = "profil";

    /// <summary>Ouvre la partie rapide contre ce joueur (le jeu de cartes en ligne).</summary>
    private bool _partieCartes;
    /// <summary>
    /// Null until ChargerAsync has read it, and still null if the player was not found. On the
    /// profile tab a null value selects the "not found" block. OnParametersSetAsync compares its
    /// NomUtilisateur with the route name to decide whether a reload is needed.
    /// </summary>
    private ProfilJoueur? _profil;
    /// <summary>
    /// Filled only when the statistics tab is read, and kept when switching away. Coming back shows
    /// the last result until LireOnglet finishes again.
    /// </summary>
    private StatistiquesJoueur? _stats;
    /// <summary>
    /// Filled only when the parties tab is read, using the current _filtre. Like _stats, it keeps
    /// its last value across tab switches.
    /// </summary>
    private PartiesJoueur? _parties;
    /// <summary>
    /// Starts as all modes, no champion, first page. The whole tuple is passed to
    /// PartiesJoueurAsync. A page other than 1 also stops Relire from refreshing the parties tab,
    /// so the user's position in older pages is not disturbed.
    /// </summary>
    private (string mode, string? champion, int page) _filtre = ("toutes", null, 1);
    /// <summary>Relit en silence l'onglet ouvert, toutes les minutes, pour que les
    /// nouvelles parties apparaissent d'elles-mêmes.</summary>
    private System.Threading.Timer? _relecture;
    /// <summary>
    /// Makes the Riot refresh in ChargerAsync run at most once per instance of this page, even if
    /// ChargerAsync runs again through a reload.
    /// </summary>
    private bool _riotRafraichi;

    /// <summary>L'identifiant du match ouvert dans la fenêtre de partie, s'il y en a un.</summary>
    private string? _matchOuvert;
    /// <summary>
    /// Message shown in the match window when reading the detail fails. BuildRenderTree only
    /// reaches it when _detail is null.
    /// </summary>
    private string? _erreurPartie;
    /// <summary>
    /// Detail of the open match. It is cleared on opening and on closing, so the window never shows
    /// the detail of a previously opened match while a new one loads.
    /// </summary>
    private DetailPartie? _detail;
    /// <summary>
    /// Result of PartenairesAsync, read only when the partners tab is opened or reread.
    /// RenduPartenaires skips its lists while this is null.
    /// </summary>
    private Partenaires? _partenaires;
    /// <summary>Les indices de boost : pour les administrateurs, qui fouillent d'eux-mêmes.</summary>
    private IndicesBoost? _boost;

    /// <summary>
    /// Used to present addresses for the page: the site links in RenduOnglets, the stream player in
    /// RenduChaine and the match address in OuvrirPartie.
    /// </summary>
    [Inject] private NavigationSite Site { get; set; } = default!;

    /// <summary>Les onglets de la fiche.</summary>
    private static IReadOnlyList<(string Valeur, string Libelle)> OngletsChoix => [
        ("profil", T.X("Profil")),
        ("statistiques", T.X("Statistiques")),
        ("parties", T.X("Parties")),
        ("partenaires", T.X("Partenaires")),
    ];

    /// <summary>Présente cette page telle qu'on la voit en allant à l'adresse.</summary>
    private void OuvrirSite(string page) => Site.Ouvrir("/" + Uri.EscapeDataString(Nom) + (page.Length > 0 ? "/" + page : ""));

    /// <summary>Le niveau d'un défi Riot, dans la langue de l'écran.</summary>
    private static string NomPalierDefi(string n) => n switch
    {
        "IRON" => T.X("Fer"),
        "BRONZE" => T.X("Bronze"),
        "SILVER" => T.X("Argent"),
        "GOLD" => T.X("Or"),
        "PLATINUM" => T.X("Platine"),
        "EMERALD" => T.X("Émeraude"),
        "DIAMOND" => T.X("Diamant"),
        "MASTER" => T.X("Maître"),
        "GRANDMASTER" => T.X("Grand Maître"),
        "CHALLENGER" => T.X("Challenger"),
        null or "" or "NONE" => "—",
        _ => n,
    };

    /// <summary>Le nom d'une plateforme de direct, dans la langue de l'écran.</summary>
    private static string NomPlateforme(string p) => p switch
    {
        "twitch" => T.X("Twitch"),
        "kick" => T.X("Kick"),
        "youtube" => T.X("YouTube"),
        "facebook" => T.X("Facebook"),
        _ => p,
    };

    /// <summary>Vrai quand la fiche est celle de l'utilisateur connecté.</summary>
    private bool EstMoi => string.Equals(Moi?.NomUtilisateur, Nom, StringComparison.OrdinalIgnoreCase);

    /// <summary>
    /// Builds the whole page. The title comes first, then the screen container with the optional
    /// stream card and the tab bar, then exactly one body chosen in priority order. The loading
    /// state wins over every tab. Then come statistics, partners and parties. After those, the
    /// profile is shown if it is loaded, and the "not found" block otherwise, so any unknown tab
    /// value falls through to the profile. The match window is placed outside the container, so it
    /// can open over any tab. Each element uses fixed sequence numbers, and each branch uses its
    /// own range, so the renderer's diff can match frames between renders.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder b)
    {
        b.OpenComponent<PageTitle>(0);
        // Before the profile loads, or when it is missing, the title falls back to a generic
        // label.
        b.AddAttribute(1, "ChildContent", (RenderFragment)(t => t.AddContent(2, _profil?.Joueur.Nom ?? T.X("Joueur"))));
        b.CloseComponent();
        b.AddMarkupContent(3, "\n\n\n");
        b.OpenElement(4, "div");
        b.AddAttribute(5, "class", "ecran");
        // Adds the scope attribute with no value, as a bare attribute. The page's elements carry
        // it so the scoped styles apply. The same token is also written literally inside a few
        // markup strings below, so changing Portee means changing those strings too.
        b.AddAttribute(6, Portee);
        // The stream card sits above the tab bar, so it appears on every tab whenever the profile
        // has a channel.
        if (_profil?.Chaine is { } chaine)
            RenduChaine(b, chaine);
        RenduOnglets(b);
        // Checked before the tab, so a reload shows the loading component on whichever tab is
        // open.
        if (Charge)
        {
            b.OpenComponent<Chargement>(75);
            b.CloseComponent();
        }
        else if (_onglet == "statistiques")
        {
            b.OpenComponent<Bandeau>(76);
            b.AddComponentParameter(77, "Erreur", Erreur);
            b.AddComponentParameter(78, "Info", Info);
            b.CloseComponent();
            b.AddMarkupContent(79, "\n        ");
            b.OpenComponent<StatistiquesJoueurVue>(80);
            b.AddComponentParameter(81, "Stats", _stats);
            // The statistics view can open a match too; it goes through the same OuvrirPartie as
            // the parties tab, so both share the single match window.
            b.AddComponentParameter(82, "SurPartie", EventCallback.Factory.Create<string>(this, OuvrirPartie));
            b.CloseComponent();
        }
        else if (_onglet == "partenaires")
        {
            RenduPartenaires(b);
        }
        else if (_onglet == "parties")
        {
            b.OpenComponent<Bandeau>(161);
            b.AddComponentParameter(162, "Erreur", Erreur);
            b.AddComponentParameter(163, "Info", Info);
            b.CloseComponent();
            b.AddMarkupContent(164, "\n        ");
            b.OpenComponent<PartiesJoueurVue>(165);
            b.AddComponentParameter(166, "Parties", _parties);
            b.AddComponentParameter(167, "SurPartie", EventCallback.Factory.Create<string>(this, OuvrirPartie));
            // The parties view hands back a full (mode, champion, page) tuple. Filtrer stores it
            // and rereads the tab, so paging and filtering are one path.
            b.AddComponentParameter(168, "SurFiltre", EventCallback.Factory.Create<(string, string?, int)>(this, Filtrer));
            b.CloseComponent();
        }
        else if (_profil is { } p)
        {
            // Reached on the profile tab, and on any tab value not matched above, once the profile
            // exists.
            RenduProfil(b, p);
        }
        else
        {
            // Shown when no profile could be loaded. The banner passes only Erreur here, not Info,
            // so the reason for the failure is what the user sees.
            b.OpenComponent<EnTete>(596);
            b.AddComponentParameter(597, "Rubrique", "Bestiarium");
            b.AddComponentParameter(598, "Titre", T.X("Créature introuvable"));
            b.CloseComponent();
            b.AddMarkupContent(599, "\n        ");
            b.OpenComponent<Bandeau>(600);
            b.AddComponentParameter(601, "Erreur", Erreur);
            b.CloseComponent();
            b.AddMarkupContent(602, "\n        ");
            b.OpenElement(603, "a");
            b.AddAttribute(604, "class", "bouton-plume");
            // Relative href with no leading slash, so the browser resolves it against the
            // document's base address.
            b.AddAttribute(605, "href", "registres");
            b.AddAttribute(606, Portee);
            b.AddContent(607, T.X("Retour aux registres"));
            b.CloseElement();
        }
        b.CloseElement();
        b.AddMarkupContent(608, "\n\n");
        // Ouverte depends only on _matchOuvert. OuvrirPartie sets it before awaiting, so the
        // window opens right away, and FermerPartie clears it through SurFermeture.
        b.OpenComponent<Fenetre>(609);
        b.AddComponentParameter(610, "Ouverte", _matchOuvert != null);
        b.AddComponentParameter(611, "Rubrique", "Proelium");
        b.AddComponentParameter(612, "Titre", T.X("La partie"));
        b.AddComponentParameter(613, "SurFermeture", EventCallback.Factory.Create(this, FermerPartie));
        b.AddAttribute(614, "ChildContent", (RenderFragment)(t =>
        {
            // Order of precedence inside the window: detail, then error, then loading.
            // OuvrirPartie clears both fields first, so a fresh open always starts on the loading
            // state.
            if (_detail != null)
            {
                t.OpenComponent<DetailPartieVue>(615);
                t.AddComponentParameter(616, "Detail", _detail);
                t.CloseComponent();
            }
            else if (_erreurPartie != null)
            {
                t.OpenElement(617, "p");
                t.AddAttribute(618, "class", "bandeau erreur");
                t.AddAttribute(619, Portee);
                t.AddContent(620, _erreurPartie);
                t.CloseElement();
            }
            else
            {
                t.OpenComponent<Chargement>(621);
                t.AddComponentParameter(622, "Cadres", 1);
                t.CloseComponent();
            }
        }));
        b.CloseComponent();
    }

    /// <summary>La carte de la chaîne du joueur, avec le bouton pour regarder quand il est en direct.</summary>
    private void RenduChaine(RenderTreeBuilder b, ChaineJoueur chaine)
    {
        // EnDirect is a nullable bool; comparing with true treats an unknown state the same as
        // offline.
        var enDirect = chaine.EnDirect == true;
        b.OpenElement(7, "section");
        // The "en-direct" class is appended only while live. Otherwise the class string just ends
        // with a space.
        b.AddAttribute(8, "class", "cadre carte-chaine " + (enDirect ? "en-direct" : ""));
        b.AddAttribute(9, Portee);
        b.OpenElement(10, "span");
        b.AddAttribute(11, "class", "liste-corps");
        b.AddAttribute(12, Portee);
        if (enDirect)
        {
            b.OpenElement(13, "span");
            b.AddAttribute(14, "class", "badge-direct");
            b.AddAttribute(15, Portee);
            b.AddContent(16, T.X("EN DIRECT"));
            b.CloseElement();
            b.AddMarkupContent(17, "\n                    ");
            b.OpenElement(18, "strong");
            b.AddAttribute(19, Portee);
            // Uses the route parameter Nom, not the profile's display name, so the text shows the
            // name exactly as it appears in the address.
            b.AddContent(20, T.F("{0} est en direct sur {1}", new object[] { Nom, NomPlateforme(chaine.Plateforme) }));
            b.CloseElement();
            // The stream title line is only added when a title is present. AddContent encodes it
            // as text, while the quote marks around it are fixed markup.
            if (chaine.Titre != null)
            {
                b.OpenElement(21, "span");
                b.AddAttribute(22, "class", "sous-texte");
                b.AddAttribute(23, Portee);
                b.AddMarkupContent(24, "« ");
                b.AddContent(25, chaine.Titre);
                b.AddMarkupContent(26, " »");
                b.CloseElement();
            }
        }
        else
        {
            b.OpenElement(27, "strong");
            b.AddAttribute(28, Portee);
            b.AddContent(29, T.X("Sa chaîne"));
            b.CloseElement();
            b.AddMarkupContent(30, "\n                    ");
            b.OpenElement(31, "span");
            b.AddAttribute(32, "class", "sous-texte");
            b.AddAttribute(33, Portee);
            b.AddContent(34, NomPlateforme(chaine.Plateforme));
            b.AddMarkupContent(35, " · ");
            b.OpenElement(36, "a");
            // The channel link opens in a new tab. The rel value keeps the opened page from
            // reaching back to this one through window.opener.
            b.AddAttribute(37, "href", chaine.Url);
            b.AddAttribute(38, "target", "_blank");
            b.AddAttribute(39, "rel", "noopener");
            b.AddAttribute(40, Portee);
            b.AddContent(41, chaine.Url);
            b.CloseElement();
            b.CloseElement();
        }
        b.CloseElement();
        // The watch button needs both a live channel and a player address. The address string is
        // turned into a Uri only when the button is clicked, not while rendering.
        if (enDirect && chaine.Lecteur is { } lecteur)
        {
            b.OpenElement(42, "button");
            b.AddAttribute(43, "class", "bouton");
            b.AddAttribute(44, "type", "button");
            b.AddAttribute(45, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Site.Ouvrir(new Uri(lecteur))));
            b.AddAttribute(46, Portee);
            b.OpenElement(47, "span");
            b.AddAttribute(48, "class", "cire");
            b.AddAttribute(49, Portee);
            b.OpenComponent<Icone>(50);
            b.AddComponentParameter(51, "Nom", "cloche");
            b.AddComponentParameter(52, "Taille", 24);
            b.CloseComponent();
            b.CloseElement();
            b.AddContent(53, T.X("Regarder"));
            b.CloseElement();
        }
        b.CloseElement();
    }

    /// <summary>Les onglets, puis les liens vers la fiche et le profil animé sur le site.</summary>
    private void RenduOnglets(RenderTreeBuilder b)
    {
        // The tab bar always reflects _onglet. ActifChanged goes to ChangerOnglet, which updates
        // the field and reads the new tab's data.
        b.OpenElement(54, "div");
        b.AddAttribute(55, "class", "profil-onglets");
        b.AddAttribute(56, Portee);
        b.OpenComponent<Onglets>(57);
        b.AddComponentParameter(58, "Choix", OngletsChoix);
        b.AddComponentParameter(59, "Actif", _onglet);
        b.AddComponentParameter(60, "ActifChanged", EventCallback.Factory.Create<string>(this, ChangerOnglet));
        b.CloseComponent();
        // Literal markup that carries the scope token written out, which must stay equal to Portee
        // for the style to apply.
        b.AddMarkupContent(61, "\n        <span class=\"liste-corps\" b-1zclkkwfap></span>\n        ");
        b.OpenElement(62, "button");
        b.AddAttribute(63, "class", "bouton-plume");
        b.AddAttribute(64, "type", "button");
        // OuvrirSite builds the address from the escaped route name. For example, Nom "Jean
        // Dupont" with page "fiche" gives "/Jean%20Dupont/fiche", while the empty page used by the
        // next button gives "/Jean%20Dupont".
        b.AddAttribute(65, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OuvrirSite("fiche")));
        b.AddAttribute(66, Portee);
        b.AddContent(67, T.X("Sa fiche sur le site"));
        b.CloseElement();
        b.AddMarkupContent(68, "\n        ");
        b.OpenElement(69, "button");
        b.AddAttribute(70, "class", "lien-plume");
        b.AddAttribute(71, "type", "button");
        b.AddAttribute(72, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OuvrirSite("")));
        b.AddAttribute(73, Portee);
        b.AddContent(74, T.X("Son profil animé"));
        b.CloseElement();
        b.CloseElement();
    }

    /// <summary>L'onglet des partenaires : avec qui et contre qui le joueur joue, et les indices de boost.</summary>
    private void RenduPartenaires(RenderTreeBuilder b)
    {
        // The banner is drawn even when _partenaires is still null, so an error from the last read
        // stays visible in place of the lists.
        b.OpenComponent<Bandeau>(83);
        b.AddComponentParameter(84, "Erreur", Erreur);
        b.AddComponentParameter(85, "Info", Info);
        b.CloseComponent();
        if (_partenaires is { } d)
        {
            b.OpenElement(86, "div");
            b.AddAttribute(87, "class", "grille-2");
            b.AddAttribute(88, Portee);
            // Both columns come from one loop over two fixed (title, list) pairs, so "with" and
            // "against" share the same markup and sequence numbers.
            foreach (var (titre, liens) in new (string, IReadOnlyList<LienPartenaire>)[] { (T.X("Joue avec"), d.Avec), (T.X("Joue contre"), d.Contre) })
            {
                b.OpenElement(89, "section");
                b.AddAttribute(90, "class", "cadre");
                b.AddAttribute(91, Portee);
                b.OpenElement(92, "h2");
                b.AddAttribute(93, "class", "titre");
                b.AddAttribute(94, Portee);
                b.AddContent(95, titre);
                b.CloseElement();
                // An empty list shows a note, but the empty ul is still emitted below it.
                if (liens.Count == 0)
                {
                    b.OpenElement(96, "p");
                    b.AddAttribute(97, "class", "vide");
                    b.AddAttribute(98, Portee);
                    b.AddContent(99, T.X("Personne de revu assez souvent pour l'instant."));
                    b.CloseElement();
                }
                b.OpenElement(100, "ul");
                b.AddAttribute(101, "class", "liste");
                b.AddAttribute(102, Portee);
                foreach (var lien in liens)
                {
                    b.OpenElement(103, "li");
                    b.AddAttribute(104, Portee);
                    b.OpenElement(105, "span");
                    b.AddAttribute(106, "class", "liste-corps");
                    b.AddAttribute(107, Portee);
                    // A partner with an account on the site gets a link to their page by username.
                    // Anyone else shows their Riot ID, or "?" when that is missing too.
                    if (lien.Joueur is { } autre)
                    {
                        b.OpenElement(108, "a");
                        b.AddAttribute(109, "href", "joueurs/" + autre.NomUtilisateur);
                        b.AddAttribute(110, Portee);
                        b.OpenElement(111, "strong");
                        b.AddAttribute(112, Portee);
                        b.AddContent(113, autre.Nom);
                        b.CloseElement();
                        b.CloseElement();
                    }
                    else
                    {
                        b.OpenElement(114, "strong");
                        b.AddAttribute(115, Portee);
                        b.AddContent(116, lien.RiotId ?? "?");
                        b.CloseElement();
                    }
                    b.OpenElement(117, "span");
                    b.AddAttribute(118, "class", "sous-texte");
                    b.AddAttribute(119, Portee);
                    b.AddMarkupContent(120, " · ");
                    b.AddContent(121, T.F("{0} parties, {1} victoires", new object[] { lien.Parties, lien.Victoires }));
                    // The last-played date is converted to local time and printed as day and month
                    // name only, in the current culture. No date means nothing is appended.
                    b.AddContent(122, lien.Derniere is { } derniere
                        ? " · " + T.F("dernière le {0}", new object[] { derniere.ToLocalTime().ToString("d MMMM") })
                        : "");
                    b.CloseElement();
                    b.CloseElement();
                    b.CloseElement();
                }
                b.CloseElement();
                b.CloseElement();
            }
            b.CloseElement();
            b.AddMarkupContent(123, "\n            ");
            b.OpenElement(124, "p");
            b.AddAttribute(125, "class", "sous-texte");
            b.AddAttribute(126, Portee);
            b.AddContent(127, T.F("{0} parties lues, dont {1} en détail (pour « contre »).", new object[] { d.PartiesLues, d.PartiesDetaillees }));
            // The count of other players off the site appears only when it is positive, with a
            // leading space to separate it from the sentence before.
            b.AddContent(128, d.AutresHorsSite > 0 ? " " + T.F("{0} autres joueurs hors du site.", new object[] { d.AutresHorsSite }) : "");
            b.AddContent(129, " ");
            // The note is appended after a space. A null note adds no text.
            b.AddContent(130, d.Note);
            b.CloseElement();
        }
        // _boost is only assigned for full administrators in LireOnglet, and it is reset to null
        // when that call fails, so this section shows only for them and only after a successful
        // read.
        if (_boost is { } f)
        {
            b.OpenElement(131, "section");
            b.AddAttribute(132, "class", "cadre zone-grave");
            b.AddAttribute(133, Portee);
            b.OpenElement(134, "h2");
            b.AddAttribute(135, "class", "titre");
            b.AddAttribute(136, Portee);
            b.AddContent(137, T.X("Indices de boost (administration)"));
            b.AddContent(138, " ");
            b.OpenElement(139, "span");
            // The level picks the colour: "fort" maps to the "sang" class, "moyen" to "or", and
            // any other value gets the plain label.
            b.AddAttribute(140, "class", "etiquette " + (f.Niveau == "fort" ? "sang" : f.Niveau == "moyen" ? "or" : ""));
            b.AddAttribute(141, Portee);
            b.AddContent(142, f.Niveau);
            b.AddMarkupContent(143, " · ");
            // Printed as "score / 100". The score is passed through as returned, with no scaling
            // here.
            b.AddContent(144, f.Score);
            b.AddContent(145, " / 100");
            b.CloseElement();
            b.CloseElement();
            b.AddMarkupContent(146, "\n                ");
            b.OpenElement(147, "ul");
            b.AddAttribute(148, "class", "liste-puces");
            b.AddAttribute(149, Portee);
            foreach (var indice in f.Indices)
            {
                b.OpenElement(150, "li");
                b.AddAttribute(151, Portee);
                b.AddContent(152, indice.Texte);
                // The Riot ID is added in parentheses only when the hint names an account.
                b.AddContent(153, indice.RiotId != null ? " (" + indice.RiotId + ")" : "");
                b.CloseElement();
            }
            b.CloseElement();
            b.AddMarkupContent(154, "\n                ");
            b.OpenElement(155, "p");
            b.AddAttribute(156, "class", "sous-texte");
            b.AddAttribute(157, Portee);
            b.OpenElement(158, "strong");
            b.AddAttribute(159, Portee);
            // Uses the API's note when present, and a fixed reminder otherwise.
            b.AddContent(160, f.Note ?? T.X("Ce sont des indices, à vérifier par un administrateur."));
            b.CloseElement();
            b.CloseElement();
            b.CloseElement();
        }
    }

    /// <summary>L'onglet du profil : la bannière, l'en-tête, les traits, la présentation et le reste.</summary>
    private void RenduProfil(RenderTreeBuilder b, ProfilJoueur p)
    {
        // Compares account ids, whereas EstMoi compares the route name with the username ignoring
        // case. Both are false for an anonymous viewer.
        var soi = Moi != null && p.Joueur.Id == Moi.Id;
        b.OpenElement(169, "article");
        b.AddAttribute(170, "class", "cadre fiche-joueur");
        b.AddAttribute(171, Portee);
        b.OpenElement(172, "div");
        b.AddAttribute(173, "class", "fiche-joueur-banniere");
        b.AddAttribute(174, Portee);
        // Banner precedence: the banned overlay first, then the profile's own banner, then a
        // champion banner (skin 0 when none is set), then the account banner. When none of these
        // apply, the area stays empty.
        if (p.Joueur.BanniAVie)
        {
            b.OpenElement(175, "div");
            b.AddAttribute(176, "class", "banniere-banni");
            b.AddAttribute(177, "aria-label", T.X("Banni à vie"));
            b.AddAttribute(178, Portee);
            b.OpenElement(179, "span");
            b.AddAttribute(180, Portee);
            b.AddContent(181, T.X("BANNI"));
            b.CloseElement();
            b.CloseElement();
        }
        else if (!string.IsNullOrEmpty(p.Banniere))
        {
            b.OpenComponent<Media>(182);
            b.AddComponentParameter(183, "Url", p.Banniere);
            b.AddComponentParameter(184, "Position", "center 20%");
            b.CloseComponent();
        }
        else if (!string.IsNullOrEmpty(p.Fiche.ChampionBanniere))
        {
            b.OpenComponent<BanniereChampion>(185);
            b.AddComponentParameter(186, "Champion", p.Fiche.ChampionBanniere);
            b.AddComponentParameter(187, "Skin", p.Fiche.SkinBanniere ?? 0);
            b.CloseComponent();
        }
        else if (!string.IsNullOrEmpty(p.Joueur.Banniere))
        {
            b.OpenComponent<Media>(188);
            b.AddComponentParameter(189, "Url", p.Joueur.Banniere);
            b.AddComponentParameter(190, "Position", "center 20%");
            b.CloseComponent();
        }
        // Only the profile's owner sees the link to change the image.
        if (soi)
        {
            b.OpenElement(191, "a");
            b.AddAttribute(192, "class", "bouton-plume fiche-joueur-changer-image");
            b.AddAttribute(193, "href", "bestiaire?onglet=images");
            b.AddAttribute(194, Portee);
            b.AddContent(195, T.X("Changer l'image"));
            b.CloseElement();
        }
        b.CloseElement();
        b.AddMarkupContent(196, "\n            ");
        b.OpenElement(197, "div");
        b.AddAttribute(198, "class", "fiche-joueur-tete");
        b.AddAttribute(199, Portee);
        b.OpenElement(200, "span");
        b.AddAttribute(201, "class", "medaillon-grand");
        b.AddAttribute(202, Portee);
        b.OpenComponent<Avatar>(203);
        b.AddComponentParameter(204, "Url", p.Joueur.Image);
        b.AddComponentParameter(205, "Nom", p.Joueur.Nom);
        b.CloseComponent();
        b.CloseElement();
        b.AddMarkupContent(206, "\n                ");
        b.OpenElement(207, "div");
        b.AddAttribute(208, Portee);
        b.OpenElement(209, "p");
        b.AddAttribute(210, "class", "rubrique");
        b.AddAttribute(211, Portee);
        b.AddMarkupContent(212, "Bestiarium · Folio ");
        // The folio is the account id in Roman numerals. For example, id 1994 gives M (1000), CM
        // (900), XC (90) and IV (4), so "MCMXCIV".
        b.AddContent(213, Romain((int)p.Joueur.Id));
        b.CloseElement();
        b.AddMarkupContent(214, "\n                    ");
        b.OpenElement(215, "h1");
        b.AddAttribute(216, "class", "grand-titre");
        b.AddAttribute(217, Portee);
        b.AddContent(218, p.Joueur.Nom);
        // The certification seal image is added after the name only when a seal address exists.
        if (!string.IsNullOrEmpty(p.Joueur.Sceau))
        {
            b.OpenElement(219, "img");
            b.AddAttribute(220, "class", "sceau-fiche");
            b.AddAttribute(221, "src", p.Joueur.Sceau);
            b.AddAttribute(222, "alt", T.X("Profil certifié"));
            b.AddAttribute(223, "title", T.X("Profil certifié : identité vérifiée"));
            b.AddAttribute(224, Portee);
            b.CloseElement();
        }
        b.OpenComponent<EtiquettesSpeciales>(225);
        b.AddComponentParameter(226, "Etiquettes", p.Joueur.Etiquettes);
        b.AddComponentParameter(227, "Taille", 26);
        b.CloseComponent();
        b.CloseElement();
        // Titles appear only when the list exists and is not empty.
        if (p.Titres is { Count: > 0 } titres)
        {
            b.OpenElement(228, "div");
            b.AddAttribute(229, "class", "titres-joueur");
            b.AddAttribute(230, Portee);
            foreach (var titre in titres)
            {
                b.OpenElement(231, "span");
                // Verified titles get an extra class and a different tooltip from personal ones.
                b.AddAttribute(232, "class", "titre-joueur " + (titre.Verifie ? "verifie" : ""));
                b.AddAttribute(233, "title", titre.Verifie ? T.X("Titre vérifié : un rôle du Discord de l'organisation") : T.X("Titre personnel"));
                b.AddAttribute(234, Portee);
                b.AddContent(235, titre.Texte);
                // The organisation link is shown only on a verified title that names an
                // organisation.
                if (titre.Verifie && titre.Organisation is { } org)
                {
                    b.OpenElement(236, "a");
                    b.AddAttribute(237, "class", "titre-joueur-org");
                    b.AddAttribute(238, "href", "ordres/" + org.Slug);
                    b.AddAttribute(239, Portee);
                    b.AddMarkupContent(240, "✓ ");
                    b.AddContent(241, org.Nom);
                    b.CloseElement();
                }
                b.CloseElement();
            }
            b.CloseElement();
        }
        // A banned player gets the ban notice, the optional free text, and the Riot account that
        // was used.
        if (p.Joueur.BanniAVie)
        {
            b.OpenElement(242, "p");
            b.AddAttribute(243, "class", "pastille-banni");
            b.AddAttribute(244, Portee);
            b.AddMarkupContent(245, "🔒 ");
            b.AddContent(246, T.X("Banni à vie du Discord et des compétitions de SydaRio."));
            b.CloseElement();
            if (!string.IsNullOrEmpty(p.TexteBanni))
            {
                b.OpenElement(247, "p");
                b.AddAttribute(248, "class", "texte-libre");
                b.AddAttribute(249, Portee);
                b.AddContent(250, p.TexteBanni);
                b.CloseElement();
            }
            // The Riot ID is shown in this ban block for banned players. The line further down
            // then stays empty for them.
            if (p.Joueur.Riot?.RiotId is { } compte)
            {
                b.OpenElement(251, "p");
                b.AddAttribute(252, "class", "sous-texte riot-banni");
                b.AddAttribute(253, Portee);
                b.AddMarkupContent(254, "🔒 ");
                b.AddContent(255, T.X("C'était avec ce compte :"));
                b.AddContent(256, " ");
                b.OpenElement(257, "strong");
                b.AddAttribute(258, Portee);
                b.AddContent(259, compte);
                b.CloseElement();
                b.AddMarkupContent(260, " — ");
                b.OpenElement(261, "em");
                b.AddAttribute(262, Portee);
                b.AddContent(263, T.X("je ne peux plus jouer avec les membres de SydaRio : aucune compétition, aucun scrim, aucun tournoi, ni 1v1 ni 2v2, comme joueur, membre, organisateur, coach ou assistant coach"));
                b.CloseElement();
                b.CloseElement();
            }
        }
        // The call entry component is only rendered on the viewer's own profile.
        if (soi)
        {
            b.OpenComponent<EntreeAppel>(264);
            b.CloseComponent();
        }
        b.OpenElement(265, "p");
        b.AddAttribute(266, "class", "sous-texte");
        b.AddAttribute(267, Portee);
        // For an unbanned player, or a banned one with no linked account, this shows the Riot ID
        // or "not linked". For a banned player with an account it shows nothing, because the ban
        // block above already names it.
        b.AddContent(268, !p.Joueur.BanniAVie || p.Joueur.Riot == null
            ? p.Joueur.Riot?.RiotId ?? T.X("Compte Riot non lié")
            : "");
        // Rank points appear only when set and greater than zero.
        if (p.Joueur.PointsRang is int points && points > 0)
        {
            b.AddMarkupContent(269, " · ");
            b.OpenElement(270, "span");
            b.AddAttribute(271, "class", "etiquette or");
            b.AddAttribute(272, "title", T.X("Points de rang : Fer IV = 1 … Challenger = 36 (meilleur entre Solo/Duo et Flex, sommet du trimestre)."));
            b.AddAttribute(273, Portee);
            b.AddContent(274, T.F("{0} points de rang", new object[] { points }));
            b.CloseElement();
        }
        // The Discord handle is appended as is when present.
        if (p.Discord != null)
        {
            b.AddMarkupContent(275, " · Discord : ");
            b.AddContent(276, p.Discord);
        }
        if (p.Joueur.Certifie)
        {
            b.AddMarkupContent(277, " · ");
            b.OpenElement(278, "span");
            b.AddAttribute(279, "class", "etiquette sang");
            b.AddAttribute(280, Portee);
            b.AddContent(281, T.X("Profil certifié"));
            b.CloseElement();
        }
        b.CloseElement();
        // Quick game and private message are offered only to a signed-in viewer looking at someone
        // else's page.
        if (Moi != null && p.Joueur.Id != Moi.Id)
        {
            b.OpenElement(282, "button");
            b.AddAttribute(283, "class", "bouton");
            b.AddAttribute(284, "type", "button");
            // Only raises the flag. The card game component is rendered further down, while the
            // flag stays true.
            b.AddAttribute(285, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { _partieCartes = true; }));
            b.AddAttribute(286, Portee);
            b.AddMarkupContent(287, "⚔ ");
            b.AddContent(288, T.X("Partie rapide"));
            b.CloseElement();
            b.AddMarkupContent(289, "\n                        ");
            b.OpenElement(290, "a");
            b.AddAttribute(291, "class", "bouton-plume");
            // The message link escapes the display name, not the username, for its query value.
            b.AddAttribute(292, "href", "messages?avec=" + Uri.EscapeDataString(p.Joueur.Nom));
            b.AddAttribute(293, Portee);
            b.AddMarkupContent(294, "✉ ");
            b.AddContent(295, T.X("Envoyer un message privé"));
            b.CloseElement();
        }
        b.CloseElement();
        b.CloseElement();
        // The quick game component sits outside the article. It is told the opponent by username,
        // and its close callback lowers the flag again.
        if (_partieCartes)
        {
            b.OpenComponent<PartieRapideCartes>(296);
            b.AddComponentParameter(297, "Adversaire", p.Joueur.NomUtilisateur);
            b.AddComponentParameter(298, "NomAdversaire", p.Joueur.Nom);
            b.AddComponentParameter(299, "SurFermeture", EventCallback.Factory.Create(this, () => { _partieCartes = false; }));
            b.CloseComponent();
        }
        // Two columns: traits on one side, and presentation with the rest on the other.
        b.OpenElement(300, "div");
        b.AddAttribute(301, "class", "grille-2");
        b.AddAttribute(302, Portee);
        // RenduTraits uses sequence numbers 303 to 370, which is why the next literal here is 371.
        RenduTraits(b, p);
        b.AddMarkupContent(371, "\n                ");
        b.OpenElement(372, "div");
        b.AddAttribute(373, Portee);
        b.OpenElement(374, "h2");
        b.AddAttribute(375, "class", "sous-titre");
        b.AddAttribute(376, Portee);
        b.AddContent(377, T.X("Présentation"));
        b.CloseElement();
        b.AddMarkupContent(378, "\n                    ");
        b.OpenElement(379, "p");
        b.AddAttribute(380, "class", "lettrine");
        b.AddAttribute(381, Portee);
        // A presentation that is null, empty or whitespace only is replaced by a placeholder
        // sentence.
        b.AddContent(382, string.IsNullOrWhiteSpace(p.Presentation) ? T.X("Ce joueur ne s'est pas encore présenté.") : p.Presentation);
        b.CloseElement();
        // Teams appear only when the list is not empty. Each card links by slug and shows the
        // crest, the name and the cup name.
        if (p.Equipes.Count > 0)
        {
            b.OpenElement(383, "h2");
            b.AddAttribute(384, "class", "sous-titre");
            b.AddAttribute(385, Portee);
            b.AddContent(386, T.X("Confréries"));
            b.CloseElement();
            b.AddMarkupContent(387, "\n                        ");
            b.OpenElement(388, "div");
            b.AddAttribute(389, "class", "grille-cartes");
            b.AddAttribute(390, Portee);
            foreach (var equipe in p.Equipes)
            {
                b.OpenElement(391, "a");
                b.AddAttribute(392, "class", "carte-registre");
                b.AddAttribute(393, "href", "confreries/" + equipe.Slug);
                b.AddAttribute(394, Portee);
                b.OpenComponent<Blason>(395);
                b.AddComponentParameter(396, "Id", equipe.Id);
                b.AddComponentParameter(397, "Tag", equipe.Tag);
                b.AddComponentParameter(398, "Logo", equipe.Logo);
                b.AddComponentParameter(399, "Taille", 32);
                b.CloseComponent();
                b.OpenElement(400, "span");
                b.AddAttribute(401, Portee);
                b.OpenElement(402, "strong");
                b.AddAttribute(403, Portee);
                b.AddContent(404, equipe.Nom);
                b.CloseElement();
                b.OpenElement(405, "span");
                b.AddAttribute(406, "class", "sous-texte");
                b.AddAttribute(407, Portee);
                // When R is null, the conditional access yields null and the cup line stays empty
                // instead of throwing.
                b.AddContent(408, R?.NomCup(equipe.Cup));
                b.CloseElement();
                b.CloseElement();
                b.CloseElement();
            }
            b.CloseElement();
        }
        // The administration controls need the viewer's Admin value to be exactly "complet".
        if (Moi?.Admin == "complet")
            RenduAdministration(b, p);
        // RenduSceaux returns on its own when no badge has a label, so it is called without a
        // check here.
        RenduSceaux(b, p);
        // The Riot challenges section is skipped when the profile carries no challenge data.
        if (p.Defis is { } defis)
            RenduDefis(b, defis);
        if (p.Palmares.Count > 0)
        {
            b.OpenElement(560, "h2");
            b.AddAttribute(561, "class", "sous-titre");
            b.AddAttribute(562, Portee);
            b.AddContent(563, T.X("Palmarès"));
            b.CloseElement();
            b.AddMarkupContent(564, "\n                        ");
            b.OpenElement(565, "ul");
            b.AddAttribute(566, "class", "liste");
            b.AddAttribute(567, Portee);
            foreach (var palmares in p.Palmares)
            {
                b.OpenElement(568, "li");
                b.AddAttribute(569, Portee);
                b.OpenElement(570, "span");
                b.AddAttribute(571, "class", "liste-corps");
                b.AddAttribute(572, Portee);
                b.OpenElement(573, "strong");
                b.AddAttribute(574, Portee);
                // First place reads as "Champion". Any other place uses the numbered form, for
                // example 3 becomes "3e place".
                b.AddContent(575, palmares.Place == 1 ? T.X("Champion") : T.F("{0}e place", new object[] { palmares.Place }));
                b.CloseElement();
                b.AddMarkupContent(576, " · ");
                b.AddContent(577, R?.NomCup(palmares.Cup));
                b.AddMarkupContent(578, " · ");
                b.AddContent(579, T.F("semaine {0} · avec {1}", new object[] { palmares.Semaine, palmares.Equipe.Nom }));
                b.CloseElement();
                b.CloseElement();
            }
            b.CloseElement();
        }
        if (p.Liens.Count > 0)
        {
            b.OpenElement(580, "h2");
            b.AddAttribute(581, "class", "sous-titre");
            b.AddAttribute(582, Portee);
            b.AddContent(583, T.X("Liens"));
            b.CloseElement();
            b.AddMarkupContent(584, "\n                        ");
            b.OpenElement(585, "div");
            b.AddAttribute(586, "class", "ligne-actions");
            b.AddAttribute(587, Portee);
            foreach (var lien in p.Liens)
            {
                b.OpenElement(588, "a");
                b.AddAttribute(589, "class", "bouton-plume");
                // Each profile link uses its stored URL and label as given.
                b.AddAttribute(590, "href", lien.Url);
                b.AddAttribute(591, Portee);
                b.AddContent(592, lien.Libelle);
                b.CloseElement();
            }
            b.CloseElement();
        }
        b.CloseElement();
        b.CloseElement();
        b.CloseElement();
        b.AddMarkupContent(593, "\n        ");
        // The ironman block follows the article and is identified by username.
        b.OpenComponent<IronmanProfil>(594);
        b.AddComponentParameter(595, "Nom", p.Joueur.NomUtilisateur);
        b.CloseComponent();
    }

    /// <summary>La colonne des traits : postes, rangs, recherche, disponibilité et champions favoris.</summary>
    private void RenduTraits(RenderTreeBuilder b, ProfilJoueur p)
    {
        // The traits column holds a definition list of posts, ranks, search and availability,
        // followed by the favourite champions.
        b.OpenElement(303, "div");
        b.AddAttribute(304, Portee);
        b.OpenElement(305, "h2");
        b.AddAttribute(306, "class", "sous-titre");
        b.AddAttribute(307, Portee);
        b.AddContent(308, T.X("Traits"));
        b.CloseElement();
        b.AddMarkupContent(309, "\n                    ");
        b.OpenElement(310, "dl");
        b.AddAttribute(311, "class", "traits-joueur");
        b.AddAttribute(312, Portee);
        b.OpenElement(313, "dt");
        b.AddAttribute(314, Portee);
        b.AddContent(315, T.X("Postes"));
        b.CloseElement();
        b.AddMarkupContent(316, "\n                        ");
        b.OpenElement(317, "dd");
        b.AddAttribute(318, Portee);
        // The main and alternate posts are always joined by " · ", even when one of them gives no
        // text.
        b.AddContent(319, R?.Poste(p.Fiche.PosteMain));
        b.AddMarkupContent(320, " · ");
        b.AddContent(321, R?.Poste(p.Fiche.PosteAlt));
        b.CloseElement();
        foreach (var rang in p.Rangs)
        {
            b.OpenElement(322, "dt");
            b.AddAttribute(323, Portee);
            // Only "RANKED_SOLO_5x5" is labelled Solo/Duo; every other queue value is labelled
            // Flexible.
            b.AddContent(324, rang.File == "RANKED_SOLO_5x5" ? T.X("Solo/Duo") : T.X("Flexible"));
            b.CloseElement();
            b.AddMarkupContent(325, "\n                            ");
            b.OpenElement(326, "dd");
            b.AddAttribute(327, Portee);
            b.OpenElement(328, "strong");
            b.AddAttribute(329, "class", "rang");
            b.AddAttribute(330, Portee);
            // TexteRang leaves the division out for the three top tiers.
            b.AddContent(331, TexteRang(rang));
            b.CloseElement();
            b.AddMarkupContent(332, " · ");
            b.AddContent(333, rang.Points);
            b.AddContent(334, " LP ");
            b.OpenElement(335, "span");
            b.AddAttribute(336, "class", "sous-texte");
            b.AddAttribute(337, Portee);
            b.AddMarkupContent(338, "— ");
            b.AddContent(339, T.F("{0} victoires, {1} défaites", new object[] { rang.Victoires, rang.Defaites }));
            b.CloseElement();
            b.CloseElement();
        }
        // Search and availability are hidden for banned players.
        if (!p.Joueur.BanniAVie)
        {
            b.OpenElement(340, "dt");
            b.AddAttribute(341, Portee);
            b.AddContent(342, T.X("Cherche"));
            b.CloseElement();
            b.AddMarkupContent(343, "\n                            ");
            b.OpenElement(344, "dd");
            b.AddAttribute(345, Portee);
            // Three known search values have labels; anything else, including null, shows a dash.
            b.AddContent(346, p.Fiche.Recherche switch
            {
                "duo" => T.X("Un duo"),
                "equipe" => T.X("Une équipe"),
                "les_deux" => T.X("Un duo ou une équipe"),
                _ => "—",
            });
            b.CloseElement();
            b.AddMarkupContent(347, "\n                            ");
            b.OpenElement(348, "dt");
            b.AddAttribute(349, Portee);
            b.AddContent(350, T.X("Disponible"));
            b.CloseElement();
            b.OpenElement(351, "dd");
            b.AddAttribute(352, Portee);
            var dispo = p.Fiche.Disponibilite;
            // An empty availability shows a dash. Otherwise the key is looked up in R's table, and
            // the key itself is shown when the lookup finds nothing or R is null.
            b.AddContent(353, string.IsNullOrEmpty(dispo)
                ? "—"
                : R?.Disponibilites.GetValueOrDefault(dispo) ?? dispo);
            b.CloseElement();
        }
        b.CloseElement();
        // Favourite champions appear only when the list is not empty, each as an icon of size 44
        // followed by its name.
        if (p.Fiche.ChampionsFavoris.Count > 0)
        {
            b.OpenElement(354, "h2");
            b.AddAttribute(355, "class", "sous-titre");
            b.AddAttribute(356, Portee);
            b.AddContent(357, T.X("Champions favoris"));
            b.CloseElement();
            b.AddMarkupContent(358, "\n                        ");
            b.OpenElement(359, "div");
            b.AddAttribute(360, "class", "ligne-actions");
            b.AddAttribute(361, Portee);
            foreach (var champion in p.Fiche.ChampionsFavoris)
            {
                b.OpenElement(362, "span");
                b.AddAttribute(363, "class", "favori-lecture");
                b.AddAttribute(364, Portee);
                b.OpenComponent<Champion>(365);
                b.AddComponentParameter(366, "Id", champion);
                b.AddComponentParameter(367, "Taille", 44);
                b.CloseComponent();
                b.OpenElement(368, "span");
                b.AddAttribute(369, Portee);
                b.AddContent(370, Dd.Nom(champion));
                b.CloseElement();
                b.CloseElement();
            }
            b.CloseElement();
        }
        b.CloseElement();
    }

    /// <summary>Les étiquettes et le groupe du joueur, modifiables par un administrateur.</summary>
    private void RenduAdministration(RenderTreeBuilder b, ProfilJoueur p)
    {
        // Administrator block with four tag checkboxes and a group select, both disabled while
        // Occupe is true.
        b.OpenElement(409, "h2");
        b.AddAttribute(410, "class", "sous-titre");
        b.AddAttribute(411, Portee);
        b.AddContent(412, T.X("Étiquettes (administration)"));
        b.CloseElement();
        b.AddMarkupContent(413, "\n                        ");
        b.OpenElement(414, "div");
        b.AddAttribute(415, "class", "cases");
        b.AddAttribute(416, Portee);
        // Each CaseEtiquette call uses its base sequence number plus offsets 0 to 9. The calls
        // start 11 apart so the separating markup has its own number: 417–426, then 427, then 428
        // for the next call.
        CaseEtiquette(b, 417, p, "riot", T.X("Travaille chez Riot Games"));
        b.AddMarkupContent(427, "\n                            ");
        CaseEtiquette(b, 428, p, "ancien_riot", T.X("Ancien Rioter (a quitté Riot)"));
        b.AddMarkupContent(438, "\n                            ");
        CaseEtiquette(b, 439, p, "alpha_lady", "Alpha_Lady");
        b.AddMarkupContent(449, "\n                            ");
        CaseEtiquette(b, 450, p, "alpha_boy", "Alpha_Boy");
        b.CloseElement();
        b.AddMarkupContent(460, "\n                        ");
        b.OpenElement(461, "label");
        b.AddAttribute(462, "class", "champ");
        b.AddAttribute(463, Portee);
        b.OpenElement(464, "span");
        b.AddAttribute(465, Portee);
        b.AddContent(466, T.X("Groupe (changer donne le prochain matricule de ce groupe)"));
        b.CloseElement();
        b.AddMarkupContent(467, "\n                            ");
        b.OpenElement(468, "select");
        // The select's value is derived from the tags through Cohorte, so it shows "normal" when
        // neither alpha nor beta is present.
        b.AddAttribute(469, "value", Cohorte(p.Joueur.Etiquettes));
        b.AddAttribute(470, "disabled", Occupe);
        // The selected option value reaches ChangerCohorte as a string, which does nothing when
        // the value is null or unchanged.
        b.AddAttribute(471, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, (ChangeEventArgs e) => ChangerCohorte(p, (string?)e.Value)));
        b.AddAttribute(472, Portee);
        b.OpenElement(473, "option");
        b.AddAttribute(474, "value", "alpha");
        b.AddAttribute(475, Portee);
        b.AddContent(476, "Alpha");
        b.CloseElement();
        b.AddMarkupContent(477, "\n                                ");
        b.OpenElement(478, "option");
        b.AddAttribute(479, "value", "beta");
        b.AddAttribute(480, Portee);
        b.AddContent(481, T.X("Bêta"));
        b.CloseElement();
        b.AddMarkupContent(482, "\n                                ");
        b.OpenElement(483, "option");
        b.AddAttribute(484, "value", "normal");
        b.AddAttribute(485, Portee);
        b.AddContent(486, T.X("Normal"));
        b.CloseElement();
        b.CloseElement();
        b.CloseElement();
    }

    /// <summary>Une case à cocher pour l'une des étiquettes du joueur.</summary>
    private void CaseEtiquette(RenderTreeBuilder b, int seq, ProfilJoueur p, string cle, string libelle)
    {
        // Uses sequence numbers seq to seq + 9, so callers must leave at least ten numbers free
        // from seq.
        b.OpenElement(seq, "label");
        b.AddAttribute(seq + 1, "class", "case");
        b.AddAttribute(seq + 2, Portee);
        b.OpenElement(seq + 3, "input");
        b.AddAttribute(seq + 4, "type", "checkbox");
        // A null tag list counts as unchecked.
        b.AddAttribute(seq + 5, "checked", p.Joueur.Etiquettes?.Contains(cle) == true);
        b.AddAttribute(seq + 6, "disabled", Occupe);
        // The handler captures the profile p as it was at this render. ChangerEtiquette computes
        // the new tags from that snapshot.
        b.AddAttribute(seq + 7, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, (ChangeEventArgs e) => ChangerEtiquette(p, cle, e)));
        b.AddAttribute(seq + 8, Portee);
        b.CloseElement();
        b.AddContent(seq + 9, libelle);
        b.CloseElement();
    }

    /// <summary>Les sceaux obtenus par le joueur.</summary>
    private void RenduSceaux(RenderTreeBuilder b, ProfilJoueur p)
    {
        // Badges without a label are ignored everywhere. If none has one, the whole section,
        // heading included, is left out.
        if (!p.Badges.Any(x => x.Libelle != null)) return;
        b.OpenElement(487, "h2");
        b.AddAttribute(488, "class", "sous-titre");
        b.AddAttribute(489, Portee);
        b.AddContent(490, T.X("Sceaux obtenus"));
        b.CloseElement();
        b.AddMarkupContent(491, "\n                        ");
        b.OpenElement(492, "div");
        b.AddAttribute(493, "class", "ligne-actions");
        b.AddAttribute(494, Portee);
        foreach (var badge in p.Badges.Where(x => x.Libelle != null))
        {
            b.OpenElement(495, "span");
            b.AddAttribute(496, "class", "sceau-badge");
            // The tooltip shows the award date in local time as day, month name and year. It is an
            // empty string when no date is known.
            b.AddAttribute(497, "title", badge.RemisLe is { } remis
                ? T.F("Remis le {0}", new object[] { remis.ToLocalTime().ToString("d MMMM yyyy") })
                : "");
            b.AddAttribute(498, Portee);
            // A badge with an image gets a lazy-loaded 28×28 picture. One without gets a literal
            // wax-seal glyph carrying the scope token.
            if (badge.Image != null)
            {
                b.OpenElement(499, "img");
                b.AddAttribute(500, "loading", "lazy");
                b.AddAttribute(501, "decoding", "async");
                b.AddAttribute(502, "src", badge.Image);
                b.AddAttribute(503, "alt");
                b.AddAttribute(504, "width", "28");
                b.AddAttribute(505, "height", "28");
                b.AddAttribute(506, Portee);
                b.CloseElement();
            }
            else
            {
                b.AddMarkupContent(507, "<span class=\"cire cire-or\" aria-hidden=\"true\" b-1zclkkwfap>✠</span>");
            }
            b.AddContent(508, badge.Libelle);
            b.CloseElement();
        }
        b.CloseElement();
    }

    /// <summary>Les défis Riot : le niveau global, les catégories et les meilleurs défis.</summary>
    private void RenduDefis(RenderTreeBuilder b, DefisRiot v)
    {
        // Shows the overall challenge tier and points, then the category labels, then the best
        // individual challenges. The last two parts appear only when their lists are not empty.
        b.OpenElement(509, "h2");
        b.AddAttribute(510, "class", "sous-titre");
        b.AddAttribute(511, Portee);
        b.AddContent(512, T.X("Défis Riot"));
        b.CloseElement();
        b.AddMarkupContent(513, "\n                        ");
        b.OpenElement(514, "p");
        b.AddAttribute(515, Portee);
        b.OpenElement(516, "span");
        b.AddAttribute(517, "class", "etiquette or");
        b.AddAttribute(518, Portee);
        // NomPalierDefi maps known tier codes to labels. Null, empty or "NONE" become a dash, and
        // an unknown code is shown raw.
        b.AddContent(519, NomPalierDefi(v.Niveau));
        b.CloseElement();
        b.AddMarkupContent(520, "\n                            ");
        // Points are formatted with group separators in the current culture.
        b.AddContent(521, T.F("{0} points", new object[] { v.Points.ToString("N0") }));
        // The maximum is appended as " / max" only when known.
        b.AddContent(522, v.Max is int max ? " / " + max.ToString("N0") : "");
        // The percentile is read as the fraction of players at or above this one, and is shown as
        // the share below. For example, 0.08 gives (1 − 0.08) × 100 = 92, so "better than 92 %".
        if (v.Centile is double centile)
        {
            b.OpenElement(523, "span");
            b.AddAttribute(524, "class", "sous-texte");
            b.AddAttribute(525, Portee);
            b.AddMarkupContent(526, " · ");
            b.AddContent(527, T.F("meilleur que {0} % des joueurs", new object[] { Math.Round((1d - centile) * 100d) }));
            b.CloseElement();
        }
        b.CloseElement();
        if (v.Categories is { Count: > 0 } categories)
        {
            b.OpenElement(528, "div");
            b.AddAttribute(529, "class", "defis-categories");
            b.AddAttribute(530, Portee);
            foreach (var categorie in categories)
            {
                b.OpenElement(531, "span");
                b.AddAttribute(532, "class", "etiquette");
                // Category points appear only in the tooltip; the visible text is the name and
                // tier.
                b.AddAttribute(533, "title", T.F("{0} points", new object[] { categorie.Points }));
                b.AddAttribute(534, Portee);
                b.AddContent(535, categorie.Nom);
                b.AddMarkupContent(536, " · ");
                b.AddContent(537, NomPalierDefi(categorie.Niveau));
                b.CloseElement();
            }
            b.CloseElement();
        }
        if (v.Meilleurs is { Count: > 0 } meilleurs)
        {
            b.OpenElement(538, "div");
            b.AddAttribute(539, "class", "defis-meilleurs");
            b.AddAttribute(540, Portee);
            foreach (var defi in meilleurs)
            {
                b.OpenElement(541, "div");
                b.AddAttribute(542, "class", "defi");
                b.AddAttribute(543, "title", defi.Description);
                b.AddAttribute(544, Portee);
                if (!string.IsNullOrEmpty(defi.Icone))
                {
                    b.OpenElement(545, "img");
                    b.AddAttribute(546, "src", defi.Icone);
                    b.AddAttribute(547, "alt");
                    b.AddAttribute(548, "loading", "lazy");
                    b.AddAttribute(549, Portee);
                    b.CloseElement();
                }
                b.OpenElement(550, "strong");
                b.AddAttribute(551, Portee);
                b.AddContent(552, defi.Nom);
                b.CloseElement();
                b.AddMarkupContent(553, "\n                                        ");
                b.OpenElement(554, "small");
                b.AddAttribute(555, "class", "sous-texte");
                b.AddAttribute(556, Portee);
                b.AddContent(557, NomPalierDefi(defi.Niveau));
                b.AddContent(558, defi.Valeur is double valeur ? " · " + valeur.ToString("N0") : "");
                // A percentile becomes "top n %", with n rounded and raised to at least 1. For
                // example, 0.002 gives 0.2, which rounds to 0 and is shown as 1. Math.Round rounds
                // halves to even here, so 0.125 gives 12.
                b.AddContent(559, defi.Centile is double top
                    ? " · " + T.F("top {0} %", new object[] { Math.Max(1d, Math.Round(top * 100d)) })
                    : "");
                b.CloseElement();
                b.CloseElement();
            }
            b.CloseElement();
        }
    }

    /// <summary>
    /// Runs on every load and reload. Dd is loaded before the profile. The current tab's data is
    /// reread only when a tab other than the profile is open, which happens on a reload. The
    /// one-time Riot refresh follows. The timer is created only once, thanks to ??=: it first fires
    /// after 60 seconds and then every 60, and each tick is marshalled through InvokeAsync with its
    /// task discarded.
    /// </summary>
    protected override async Task ChargerAsync()
    {
        await Dd.ChargerAsync();
        _profil = await Api.ProfilAsync(Nom);
        // On the first load _onglet is still "profil", so nothing more is read here.
        if (_onglet != "profil") await LireOnglet();
        if (EstMoi && !_riotRafraichi)
        {
            _riotRafraichi = true;
            // The flag is set before the call, so a failed refresh is not retried. ApiErreur is
            // swallowed, so a Riot failure does not block the page; other exceptions still
            // propagate.
            try { await Api.RafraichirRiotAsync(); } catch (ApiErreur) { }
        }
        // L'onglet ouvert se tient à jour tout seul le temps qu'on le regarde.
        _relecture ??= new System.Threading.Timer(_ => _ = InvokeAsync(Relire),
            null, TimeSpan.FromSeconds(60), TimeSpan.FromSeconds(60));
    }

    private async Task ChangerOnglet(string onglet)
    {
        // The tab is changed before reading, so LireOnglet picks the branch for the new tab.
        _onglet = onglet;
        await Lire(LireOnglet);
    }

    private async Task LireOnglet()
    {
        // Reads only what the open tab needs into its field. The profile tab reads nothing here,
        // since ChargerAsync already loaded the profile.
        if (_onglet == "statistiques")
            _stats = await Api.StatistiquesJoueurAsync(Nom);
        else if (_onglet == "parties")
            _parties = await Api.PartiesJoueurAsync(Nom, _filtre.mode, champion: _filtre.champion, page: _filtre.page);
        else if (_onglet == "partenaires")
        {
            // Partner data is read for every viewer. The boost hints are requested only for full
            // administrators.
            _partenaires = await Api.PartenairesAsync(Nom);
            // Les indices de boost sont pour les administrateurs : eux les appellent d'eux-mêmes.
            if (Moi?.Admin == "complet")
            {
                // A failed boost read clears _boost, so an outdated score is never shown after an
                // error.
                try { _boost = await Api.IndicesBoostAsync(Nom); }
                catch (ApiErreur) { _boost = null; }
            }
        }
    }

    /// <summary>Relit l'onglet ouvert par le réseau, sans l'effacer : les nouvelles parties
    /// apparaissent d'elles-mêmes.</summary>
    private async Task Relire()
    {
        // The profile tab is not refreshed, and neither is any parties page other than the first.
        // Only page 1 gains newer matches; later pages stay as the user left them.
        if (_onglet == "profil" || (_onglet == "parties" && _filtre.page != 1)) return;
        // The scope returned by ForcerReseau covers only the read and is disposed as soon as it
        // finishes.
        using (ApiBriberixHttp.ForcerReseau())
            await Lire(LireOnglet);
        // Relire runs from the timer rather than from a UI event, so the page asks for a render
        // itself once the read has finished.
        StateHasChanged();
    }

    /// <summary>Change le filtre des parties.</summary>
    private async Task Filtrer((string mode, string? champion, int page) filtre)
    {
        // The whole tuple is replaced, mode, champion and page together, before the parties are
        // read again.
        _filtre = filtre;
        await Lire(LireOnglet);
    }

    /// <summary>Ouvre le detail d'une partie dans la fenêtre de partie.</summary>
    /// <remarks>La fenêtre s'ouvre tout de suite sur son chargement, puis le détail
    /// arrive ; l'adresse de la partie est aussi présentée.</remarks>
    private async Task OuvrirPartie(string matchId)
    {
        // The window state is set and rendered before any await, so the window opens on its
        // loading view. The address is then presented with the escaped username, or the route
        // name, and the escaped match id. For example, "abc" and "m 42" give "/abc/partie/m%2042".
        _matchOuvert = matchId;
        _detail = null;
        _erreurPartie = null;
        StateHasChanged();
        Site.Ouvrir("/" + Uri.EscapeDataString(_profil?.Joueur.NomUtilisateur ?? Nom) + "/partie/" + Uri.EscapeDataString(matchId));
        // An ApiErreur with status 429 gets a fixed retry message. Any other ApiErreur shows the
        // exception's own message.
        try { _detail = await Api.PartieJoueurAsync(Nom, matchId); }
        catch (ApiErreur ex) { _erreurPartie = ex.Statut == 429 ? T.X("Riot est très sollicité en ce moment : réessaie dans une minute.") : ex.Message; }
    }

    /// <summary>Referme la fenêtre de partie et oublie le détail lu.</summary>
    private void FermerPartie()
    {
        // Clearing _matchOuvert closes the window; the detail and error are cleared so the next
        // open starts from loading.
        _matchOuvert = null;
        _detail = null;
        _erreurPartie = null;
    }

    /// <summary>
    /// The timer is disposed before the base, so no further tick queues a Relire through
    /// InvokeAsync once the timer is released.
    /// </summary>
    public override void Dispose()
    {
        _relecture?.Dispose();
        base.Dispose();
    }

    protected override async Task OnParametersSetAsync()
    {
        // Reloads when the route name no longer matches the loaded username, for example when the
        // user moves from one player's page to another. No reload is started while a load is
        // already running. The comparison here is exact, unlike the case-insensitive one in
        // EstMoi.
        if (!Charge && _profil?.Joueur.NomUtilisateur != Nom)
            await RechargerAsync();
    }

    /// <summary>Le texte d'un rang, comme sur le site.</summary>
    private static string TexteRang(Rang r)
    {
        // Maps the tier code to its label and shows an unknown code raw, like NomPalierDefi but
        // with no dash case.
        var palier = r.Palier switch
        {
            "IRON" => T.X("Fer"), "BRONZE" => T.X("Bronze"), "SILVER" => T.X("Argent"), "GOLD" => T.X("Or"),
            "PLATINUM" => T.X("Platine"), "EMERALD" => T.X("Émeraude"), "DIAMOND" => T.X("Diamant"),
            "MASTER" => T.X("Maître"), "GRANDMASTER" => T.X("Grand Maître"), "CHALLENGER" => T.X("Challenger"), _ => r.Palier,
        };
        // The three top tiers have no division. For example, GOLD with division "II" gives "Or
        // II", while MASTER gives only "Maître".
        var haut = r.Palier is "MASTER" or "GRANDMASTER" or "CHALLENGER";
        return haut ? palier : $"{palier} {r.Division}";
    }

    /// <summary>Un nombre entier écrit en chiffres romains (pour le folio de la fiche).</summary>
    private static string Romain(int n)
    {
        // The pairs are listed from largest to smallest, including the subtractive pairs, so a
        // greedy pass yields standard numerals.
        ReadOnlySpan<(int Valeur, string Lettres)> chiffres =
        [
            (1000, "M"), (900, "CM"), (500, "D"), (400, "CD"), (100, "C"), (90, "XC"),
            (50, "L"), (40, "XL"), (10, "X"), (9, "IX"), (5, "V"), (4, "IV"), (1, "I"),
        ];
        var sb = new StringBuilder();
        foreach (var (valeur, lettres) in chiffres)
            while (n >= valeur) { sb.Append(lettres); n -= valeur; }
        // For zero or a negative number nothing is appended, so the folio falls back to "I".
        return sb.Length > 0 ? sb.ToString() : "I";
    }

    /// <summary>Coche ou décoche l'une des étiquettes du joueur (administration).</summary>
    private async Task ChangerEtiquette(ProfilJoueur p, string cle, ChangeEventArgs e)
    {
        // A null tag list is treated as empty. Checking adds the key and removes duplicates;
        // unchecking removes every copy of it. For example, ["beta"] plus "riot" gives ["beta",
        // "riot"], and the call sends riot = true with every other flag null.
        var avant = p.Joueur.Etiquettes ?? [];
        // e.Value is cast to bool, which is the checkbox's checked state in this change event.
        var apres = (bool)e.Value! ? avant.Append(cle).Distinct().ToList() : avant.Where(x => x != cle).ToList();
        // Seule l'étiquette touchée est envoyée ; les autres restent telles quelles.
        if (await Agir(() => Api.ChangerEtiquettesAsync(p.Joueur.Id,
            cle == "riot" ? apres.Contains("riot") : null,
            cle == "ancien_riot" ? apres.Contains("ancien_riot") : null,
            cle == "alpha_lady" ? apres.Contains("alpha_lady") : null,
            null,
            cle == "alpha_boy" ? apres.Contains("alpha_boy") : null), T.X("Étiquettes enregistrées.")))
            _profil = p with { Joueur = p.Joueur with { Etiquettes = apres } };
    }

    /// <summary>Le groupe du joueur d'après ses étiquettes : alpha, bêta ou normal.</summary>
    private static string Cohorte(IReadOnlyList<string>? etiquettes) =>
        etiquettes?.Contains("alpha") == true ? "alpha"
        : etiquettes?.Contains("beta") == true ? "beta"
        : "normal";

    /// <summary>Change le groupe du joueur, qui reçoit alors un nouveau matricule de ce groupe.</summary>
    private async Task ChangerCohorte(ProfilJoueur p, string? cohorte)
    {
        // A null value, or a value equal to the current group, makes no API call.
        if (cohorte is null || cohorte == Cohorte(p.Joueur.Etiquettes)) return;
        // Only the group is sent. The profile is changed locally only when Agir reports success,
        // and the message shown on success is the one passed here.
        if (await Agir(() => Api.ChangerEtiquettesAsync(p.Joueur.Id, cohorte: cohorte), T.X("Groupe changé : un nouveau matricule est donné.")))
        {
            // The old alpha and beta tags are removed, then the new group is put first unless it
            // is "normal". For example, ["riot", "beta"] switched to "alpha" becomes ["alpha",
            // "riot"], which Cohorte reads back as "alpha".
            var apres = (p.Joueur.Etiquettes ?? []).Where(x => x != "alpha" && x != "beta").ToList();
            if (cohorte != "normal") apres.Insert(0, cohorte);
            _profil = p with { Joueur = p.Joueur with { Etiquettes = apres } };
        }
    }
}
