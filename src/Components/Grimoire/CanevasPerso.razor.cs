/*
 * Draws a canvas of user-placed elements, each as an absolutely positioned section whose content
 * depends on its type string, and keeps the data those modules show up to date. CanevasEtat
 * supplies the element list and the edit flag and raises Change. Both that event and a two-minute
 * timer lead to LireDonnees, which fetches data only for the types present on the canvas and
 * stores it in fields that the render tree reads. Edits made inside an element are never applied
 * locally: Configurer passes the new config as JSON to a JavaScript function, and each render
 * reads the values back from the element's Config. Dispose undoes the event subscription and the
 * timer.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using System.Text.Json;
using garnevan.sydario.com.Services;
using garnevan.sydario.com.Services.Api;

namespace garnevan.sydario.com.Components.Grimoire;

/// <summary>
/// Le canevas perso : chaque élément ajouté s'affiche selon son type. Les
/// modules connus lisent ce dont ils ont besoin ; un type inconnu montre un texte.
/// </summary>
public class CanevasPerso : ComponentBase, IDisposable
{
    [Inject] private NavigationSite Site { get; set; } = null!;
    [Inject] private IJSRuntime JS { get; set; } = null!;
    [Inject] private SessionBriberix Session { get; set; } = null!;
    [Inject] private IApiBriberix Api { get; set; } = null!;
    /// <summary>
    /// Canevas provides Elements, Edition and the Change event. This component subscribes to Change
    /// in OnInitialized and unsubscribes in Dispose, so both must stay paired.
    /// </summary>
    [Inject] private CanevasEtat Canevas { get; set; } = null!;

    /// <summary>
    /// Cached module data. Each field is null until its first successful fetch. The "stats" branch
    /// relies on that null to show the reading text instead of the link-your-account text.
    /// </summary>
    private StatistiquesJoueur? _stats;
    private SaisonCups? _saison;
    private MaCompetition? _competition;
    /// <summary>
    /// The player's images, keyed by ids such as "banniere", "avatar" and "fond". It is filled
    /// through ??=, so it is fetched at most once for the life of the component, even across timer
    /// refreshes.
    /// </summary>
    private IReadOnlyDictionary<string, string>? _mesImages;
    /// <summary>
    /// Periodic refresh timer. It is created in OnInitialized and disposed in Dispose.
    /// </summary>
    private System.Threading.Timer? _relecture;

    /// <summary>
    /// The lists start empty instead of null, so rendering needs no null checks. An empty list
    /// shows the "vide" paragraph.
    /// </summary>
    private IReadOnlyList<Notification> _missives = [];
    private IReadOnlyList<AmiBriberix> _amisQc = [];
    private IReadOnlyList<(DateOnly Jour, EvenementCalendrier Ev)> _calendrier = [];
    private IReadOnlyList<Diffusion> _directs = [];
    /// <summary>
    /// Types already read in the current refresh cycle. LireDonnees filters with HashSet.Add, so a
    /// type is fetched only if it was not yet in the set. Only the timer clears the set, so a
    /// Change event fetches only newly added types.
    /// </summary>
    private readonly HashSet<string> _lus = [];
    private DateTimeOffset _luLe = DateTimeOffset.MinValue;

    // Un lien à ajouter (module « liens »).
    private string _titreLien = "", _urlLien = "";

    /// <summary>
    /// Hand-built render tree. Each sequence number is a constant tied to its call site, so the
    /// diff can match frames between renders. New calls need unused numbers that keep increasing in
    /// source order. Sections inside the loop have no key, so they are matched by position.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder b)
    {
        // An empty canvas renders nothing at all, not even the wrapper div.
        if (Canevas.Elements.Count == 0) return;

        b.OpenElement(0, "div");
        b.AddAttribute(1, "class", "canevas-perso " + (Canevas.Edition ? "edition" : ""));
        foreach (var e in Canevas.Elements)
        {
            b.OpenElement(2, "section");
            // Every type except "extrait" gets the "cadre " frame class. For example, a "note"
            // element gets "cadre element-perso element-note".
            b.AddAttribute(3, "class", (e.Type == "extrait" ? "" : "cadre ") + "element-perso element-" + e.Type);
            // The element id is placed on the DOM node. It is the same id that Configurer passes
            // to the script, which lets a section be matched to its element.
            b.AddAttribute(4, "data-ajout", e.Id);
            b.AddAttribute(5, "style", Style(e));

            switch (e.Type)
            {
                // A screen excerpt. Missing "source" or "bloc" keys in the config reach
                // ExtraitEcran as empty strings.
                case "extrait":
                    b.OpenComponent<ExtraitEcran>(6);
                    b.AddComponentParameter(7, "Source", Texte(e, "source"));
                    b.AddComponentParameter(8, "Bloc", Texte(e, "bloc"));
                    b.CloseComponent();
                    break;

                case "stats":
                    b.OpenElement(9, "p");
                    b.AddAttribute(10, "class", "rubrique");
                    b.AddContent(11, T.X("Mes statistiques"));
                    b.CloseElement();
                    // Detailed stats appear only when the stats are loaded and the Riot account is
                    // linked. Otherwise the else branch shows a single message.
                    if (_stats is { CompteRiotLie: true } stats)
                    {
                        b.OpenElement(12, "p");
                        b.AddContent(13, T.X("Solo/Duo :"));
                        b.AddContent(14, " ");
                        b.OpenElement(15, "strong");
                        b.AddContent(16, TexteParties.Rang(stats.SoloDuo));
                        b.CloseElement();
                        b.CloseElement();

                        b.OpenElement(18, "p");
                        b.AddContent(19, T.X("Flex :"));
                        b.AddContent(20, " ");
                        b.OpenElement(21, "strong");
                        b.AddContent(22, TexteParties.Rang(stats.Flex));
                        b.CloseElement();
                        b.CloseElement();

                        b.OpenElement(24, "p");
                        b.AddAttribute(25, "class", "sous-texte");
                        // A null level shows "—" and a null game count shows 0. For example,
                        // Niveau 120 with Parties null gives "Niveau 120 · 0 parties gardées".
                        b.AddContent(26, T.F("Niveau {0} · {1} parties gardées",
                            new object[] { stats.Niveau?.ToString() ?? "—", stats.Parties ?? 0 }));
                        b.CloseElement();
                    }
                    else
                    {
                        b.OpenElement(27, "p");
                        b.AddAttribute(28, "class", "vide");
                        // Null means nothing has been stored yet. A fetch that threw ApiErreur
                        // also leaves the field null, so the reading text remains.
                        b.AddContent(29, _stats is null
                            ? T.X("Lecture…")
                            : T.X("Lie ton compte Riot pour voir tes statistiques."));
                        b.CloseElement();
                    }
                    break;

                case "missives":
                    b.OpenElement(30, "p");
                    b.AddAttribute(31, "class", "rubrique");
                    b.AddContent(32, T.X("Mes missives"));
                    b.CloseElement();
                    // When the list is empty, the empty-state paragraph and the empty ul are both
                    // emitted, because the list is always written.
                    if (_missives.Count == 0)
                    {
                        b.OpenElement(33, "p");
                        b.AddAttribute(34, "class", "vide");
                        b.AddContent(35, T.X("Rien de nouveau."));
                        b.CloseElement();
                    }
                    b.OpenElement(36, "ul");
                    b.AddAttribute(37, "class", "liste");
                    // At most five unread notifications are shown. Each one links to the
                    // "missives" screen in general, not to that notification.
                    foreach (var n in _missives.Take(5))
                    {
                        b.OpenElement(38, "li");
                        b.OpenElement(39, "a");
                        b.AddAttribute(40, "href", "missives");
                        b.OpenElement(41, "strong");
                        b.AddContent(42, n.Titre);
                        b.CloseElement();
                        b.CloseElement();
                        b.AddContent(43, " ");
                        b.OpenElement(44, "small");
                        b.AddAttribute(45, "class", "sous-texte");
                        // The creation time is converted to local time and formatted with the
                        // current culture's month abbreviation.
                        b.AddContent(46, n.CreeLe.ToLocalTime().ToString("d MMM HH:mm"));
                        b.CloseElement();
                        b.CloseElement();
                    }
                    b.CloseElement();
                    break;

                case "amisqc":
                    b.OpenElement(47, "p");
                    b.AddAttribute(48, "class", "rubrique");
                    b.AddContent(49, T.X("Mes amis Qc"));
                    b.CloseElement();
                    // With no Qc friends, the module invites the user to the lobby but still
                    // writes the empty list and the link to the Québec players.
                    if (_amisQc.Count == 0)
                    {
                        b.OpenElement(50, "p");
                        b.AddAttribute(51, "class", "vide");
                        b.AddContent(52, T.X("Aucun ami marqué Qc."));
                        b.AddContent(53, " ");
                        b.OpenElement(54, "a");
                        b.AddAttribute(55, "href", "lobby");
                        b.AddContent(56, T.X("Le lobby"));
                        b.CloseElement();
                        b.CloseElement();
                    }
                    b.OpenElement(57, "ul");
                    b.AddAttribute(58, "class", "liste");
                    // At most eight friends are listed, already filtered to those flagged Qc in
                    // LireDonnees.
                    foreach (var ami in _amisQc.Take(8))
                    {
                        b.OpenElement(59, "li");
                        b.OpenElement(60, "span");
                        b.AddAttribute(61, "class", "liste-corps");
                        b.AddContent(62, ami.RiotId);
                        b.CloseElement();
                        b.OpenElement(63, "small");
                        b.AddAttribute(64, "class", "sous-texte");
                        b.AddContent(65, ami.Lieu);
                        b.CloseElement();
                        b.CloseElement();
                    }
                    b.CloseElement();
                    b.OpenElement(67, "a");
                    b.AddAttribute(68, "class", "lien-plume");
                    b.AddAttribute(69, "href", "quebec");
                    b.AddContent(70, T.X("Les joueurs du Québec"));
                    b.CloseElement();
                    break;

                case "calendrier":
                    b.OpenElement(71, "p");
                    b.AddAttribute(72, "class", "rubrique");
                    b.AddContent(73, T.X("Le calendrier"));
                    b.CloseElement();
                    if (_calendrier.Count == 0)
                    {
                        b.OpenElement(74, "p");
                        b.AddAttribute(75, "class", "vide");
                        b.AddContent(76, T.X("Rien ces deux prochaines semaines."));
                        b.CloseElement();
                    }
                    b.OpenElement(77, "ul");
                    b.AddAttribute(78, "class", "liste");
                    // Pairs arrive already sorted by day from LireDonnees. Only the first six are
                    // shown.
                    foreach (var (jour, ev) in _calendrier.Take(6))
                    {
                        b.OpenElement(79, "li");
                        b.OpenElement(80, "span");
                        b.AddAttribute(81, "class", "liste-corps");
                        // The title becomes a link only when the event has an Adresse. The address
                        // is used as the href unchanged.
                        if (ev.Adresse is { } adresse)
                        {
                            b.OpenElement(82, "a");
                            b.AddAttribute(83, "href", adresse);
                            b.OpenElement(84, "strong");
                            b.AddContent(85, ev.Titre);
                            b.CloseElement();
                            b.CloseElement();
                        }
                        else
                        {
                            b.OpenElement(86, "strong");
                            b.AddContent(87, ev.Titre);
                            b.CloseElement();
                        }
                        b.CloseElement();
                        b.OpenElement(88, "small");
                        b.AddAttribute(89, "class", "sous-texte");
                        b.AddContent(90, jour.ToString("ddd d MMM"));
                        // When an event has an Heure, ", HH:mm" in local time follows the day
                        // label, for example ", 19:30". Otherwise nothing is added.
                        b.AddContent(91, ev.Heure is { } heure ? $", {heure.ToLocalTime():HH:mm}" : "");
                        b.CloseElement();
                        b.CloseElement();
                    }
                    b.CloseElement();
                    b.OpenElement(93, "a");
                    b.AddAttribute(94, "class", "lien-plume");
                    b.AddAttribute(95, "href", "calendriers");
                    b.AddContent(96, T.X("Les calendriers"));
                    b.CloseElement();
                    break;

                case "stream":
                    b.OpenElement(97, "p");
                    b.AddAttribute(98, "class", "rubrique");
                    b.AddContent(99, T.X("En direct"));
                    b.CloseElement();
                    if (_directs.Count == 0)
                    {
                        b.OpenElement(100, "p");
                        b.AddAttribute(101, "class", "vide");
                        b.AddContent(102, T.X("Personne en direct en ce moment."));
                        b.CloseElement();
                    }
                    b.OpenElement(103, "ul");
                    b.AddAttribute(104, "class", "liste");
                    // At most five live streams are shown, already limited in LireDonnees to those
                    // flagged live.
                    foreach (var d in _directs.Take(5))
                    {
                        b.OpenElement(105, "li");
                        b.OpenElement(106, "button");
                        b.AddAttribute(107, "class", "lien-plume");
                        b.AddAttribute(108, "type", "button");
                        // The lambda captures the loop variable, which is fresh on each iteration,
                        // so each button opens its own stream through Regarder.
                        b.AddAttribute(109, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Regarder(d)));
                        b.AddMarkupContent(110, "● ");
                        // Shows the player's name, or falls back to the stream's Cle when no
                        // player is attached.
                        b.AddContent(111, d.Joueur?.Nom ?? d.Cle);
                        b.CloseElement();
                        b.OpenElement(112, "small");
                        b.AddAttribute(113, "class", "sous-texte");
                        b.AddContent(114, d.Titre);
                        b.CloseElement();
                        b.CloseElement();
                    }
                    b.CloseElement();
                    break;

                case "cup":
                    b.OpenElement(115, "p");
                    b.AddAttribute(116, "class", "rubrique");
                    b.AddContent(117, T.X("Prochaine Cup"));
                    b.CloseElement();
                    // Without a loaded season, only the link to the Cups screen remains.
                    if (_saison is { } saison)
                    {
                        b.OpenElement(118, "p");
                        b.OpenElement(119, "strong");
                        // If the season has a Saturday date, it is shown with the full month name.
                        // Otherwise just "Samedi" is shown.
                        b.AddContent(120, saison.Samedi is { } samedi
                            ? T.F("Samedi {0}", new object[] { samedi.ToString("d MMMM") })
                            : T.X("Samedi"));
                        b.CloseElement();
                        b.AddMarkupContent(121, " · ");
                        b.AddContent(122, TexteCups.Sorte(saison.Sorte));
                        b.CloseElement();

                        b.OpenElement(124, "p");
                        b.AddAttribute(125, "class", "sous-texte");
                        // There are three outcomes. A registration entry shows its division. A
                        // team without an entry is not yet placed. No competition data at all,
                        // including after MaCompetitionAsync failed, asks the user for a team.
                        b.AddContent(126, _competition?.Etat?.Entry is { } entree
                            ? T.F("Ton équipe est inscrite ({0}).", new object[] { entree.Division })
                            : _competition?.Equipe is not null
                                ? T.X("Ton équipe n'a pas encore sa place.")
                                : T.X("Il te faut une équipe."));
                        b.CloseElement();
                    }
                    b.OpenElement(127, "a");
                    b.AddAttribute(128, "class", "lien-plume");
                    b.AddAttribute(129, "href", "cups");
                    b.AddContent(130, T.X("Les Cups"));
                    b.CloseElement();
                    break;

                case "banniere":
                    // The banner comes from the shared image cache. If it is missing or empty, the
                    // module shows a prompt linking to the images tab of the bestiaire screen.
                    var banniere = _mesImages?.GetValueOrDefault("banniere");
                    if (!string.IsNullOrEmpty(banniere))
                    {
                        b.OpenComponent<Media>(131);
                        b.AddComponentParameter(132, "Url", banniere);
                        b.AddComponentParameter(133, "Classe", "element-media");
                        b.AddComponentParameter(134, "Alt", T.X("Ma bannière"));
                        b.CloseComponent();
                    }
                    else
                    {
                        b.OpenElement(135, "p");
                        b.AddAttribute(136, "class", "vide");
                        b.AddContent(137, T.X("Pas encore de bannière."));
                        b.AddContent(138, " ");
                        b.OpenElement(139, "a");
                        b.AddAttribute(140, "href", "bestiaire?onglet=images");
                        b.AddContent(141, T.X("Mes images"));
                        b.CloseElement();
                        b.CloseElement();
                    }
                    break;

                case "media":
                    var adresseMedia = Texte(e, "url");
                    // Only absolute https addresses are displayed. An http or relative value stays
                    // in the config but shows nothing except the input below.
                    if (adresseMedia.Length > 0
                        && Uri.TryCreate(adresseMedia, UriKind.Absolute, out var lienMedia)
                        && lienMedia.Scheme == "https")
                    {
                        // A recognised YouTube ID becomes an embed on youtube-nocookie with rel=0.
                        // Any other https address goes to the Media component.
                        if (YouTube(lienMedia) is { } video)
                        {
                            b.OpenElement(142, "iframe");
                            b.AddAttribute(143, "class", "element-media");
                            b.AddAttribute(144, "src", "https://www.youtube-nocookie.com/embed/" + video + "?rel=0");
                            b.AddAttribute(145, "title", "YouTube");
                            b.AddAttribute(146, "allow", "autoplay; encrypted-media; picture-in-picture");
                            b.AddAttribute(147, "allowfullscreen");
                            b.CloseElement();
                        }
                        else
                        {
                            b.OpenComponent<Media>(148);
                            b.AddComponentParameter(149, "Url", adresseMedia);
                            b.AddComponentParameter(150, "Classe", "element-media");
                            b.AddComponentParameter(151, "Alt", "");
                            b.CloseComponent();
                        }
                    }
                    // The address input appears in edit mode, or whenever no address is set, so a
                    // new media element can be set up without entering edit mode.
                    if (Canevas.Edition || Texte(e, "url").Length == 0)
                    {
                        b.OpenElement(152, "div");
                        b.AddAttribute(153, "class", "ajout-lien");
                        b.OpenElement(154, "input");
                        b.AddAttribute(155, "value", Texte(e, "url"));
                        b.AddAttribute(156, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this,
                            ev => Configurer(e, new { url = ev.Value?.ToString()?.Trim() ?? string.Empty })));
                        b.AddAttribute(157, "placeholder", T.X("Adresse https d'une image, d'une vidéo ou d'une vidéo YouTube"));
                        b.AddAttribute(158, "maxlength", "400");
                        b.CloseElement();
                        // One quick-pick button is written for each of the player's images that
                        // exists. Ids missing from the cache, or empty, are skipped.
                        foreach (var (id, nom) in MesSources)
                        {
                            var source = _mesImages?.GetValueOrDefault(id);
                            if (string.IsNullOrEmpty(source)) continue;
                            b.OpenElement(159, "button");
                            b.AddAttribute(160, "class", "bouton-plume");
                            b.AddAttribute(161, "type", "button");
                            b.AddAttribute(162, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this,
                                () => Configurer(e, new { url = source })));
                            b.AddContent(163, nom);
                            b.CloseElement();
                        }
                        b.CloseElement();
                    }
                    break;

                case "profilanime":
                    b.OpenElement(164, "p");
                    b.AddAttribute(165, "class", "rubrique");
                    b.AddContent(166, T.X("Mon profil animé"));
                    b.CloseElement();
                    // The preview reuses the banner image. Without one, only the action buttons
                    // are written.
                    var apercu = _mesImages?.GetValueOrDefault("banniere");
                    if (!string.IsNullOrEmpty(apercu))
                    {
                        b.OpenComponent<Media>(167);
                        b.AddComponentParameter(168, "Url", apercu);
                        b.AddComponentParameter(169, "Classe", "element-media apercu");
                        b.AddComponentParameter(170, "Alt", "");
                        b.CloseComponent();
                    }
                    // The three buttons open the player's animated profile page, the same page in
                    // edit mode, and the list of other players' works.
                    b.OpenElement(171, "div");
                    b.AddAttribute(172, "class", "ligne-actions");
                    b.OpenElement(173, "button");
                    b.AddAttribute(174, "class", "bouton-plume");
                    b.AddAttribute(175, "type", "button");
                    b.AddAttribute(176, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this,
                        () => Site.Ouvrir("/" + Session.Moi?.NomUtilisateur + "/dynamique")));
                    b.AddContent(177, T.X("Voir"));
                    b.CloseElement();
                    b.OpenElement(179, "button");
                    b.AddAttribute(180, "class", "bouton-plume");
                    b.AddAttribute(181, "type", "button");
                    b.AddAttribute(182, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this,
                        () => Site.Ouvrir("/" + Session.Moi?.NomUtilisateur + "/dynamique?edition=1")));
                    b.AddContent(183, T.X("Modifier"));
                    b.CloseElement();
                    b.OpenElement(185, "button");
                    b.AddAttribute(186, "class", "lien-plume");
                    b.AddAttribute(187, "type", "button");
                    b.AddAttribute(188, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this,
                        () => Site.Ouvrir("/joueurs?v=oeuvres")));
                    b.AddContent(189, T.X("Ceux des autres"));
                    b.CloseElement();
                    b.CloseElement();
                    break;

                case "note":
                    b.OpenElement(190, "p");
                    b.AddAttribute(191, "class", "rubrique");
                    b.AddContent(192, T.X("Note"));
                    b.CloseElement();
                    b.OpenElement(194, "textarea");
                    b.AddAttribute(195, "class", "note-perso");
                    // The note text is read from the config key "texte". Each change sends the
                    // whole text back through Configurer. The 2000-character limit is only a
                    // browser attribute.
                    b.AddAttribute(196, "value", Texte(e, "texte"));
                    b.AddAttribute(197, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this,
                        ev => Configurer(e, new { texte = ev.Value?.ToString() ?? string.Empty })));
                    b.AddAttribute(198, "placeholder", T.X("Écris ce que tu veux garder ici…"));
                    b.AddAttribute(199, "maxlength", "2000");
                    b.CloseElement();
                    break;

                case "liens":
                    b.OpenElement(200, "p");
                    b.AddAttribute(201, "class", "rubrique");
                    b.AddContent(202, T.X("Liens"));
                    b.CloseElement();
                    b.OpenElement(204, "ul");
                    b.AddAttribute(205, "class", "liste");
                    // The links are parsed from the config on every render. Entries without a url
                    // have already been dropped by Liens.
                    foreach (var (titre, url) in Liens(e))
                    {
                        b.OpenElement(206, "li");
                        b.OpenElement(207, "button");
                        b.AddAttribute(208, "class", "lien-plume");
                        b.AddAttribute(209, "type", "button");
                        // Ouvrir decides whether the link opens inside the application, in the
                        // browser, or as a site screen.
                        b.AddAttribute(210, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Ouvrir(url)));
                        b.AddContent(211, titre);
                        b.CloseElement();
                        // Remove buttons appear only in edit mode. RetirerLien filters by URL, so
                        // every link sharing that URL is removed together.
                        if (Canevas.Edition)
                        {
                            b.OpenElement(212, "button");
                            b.AddAttribute(213, "class", "lien-plume danger");
                            b.AddAttribute(214, "type", "button");
                            b.AddAttribute(215, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this,
                                () => RetirerLien(e, url)));
                            b.AddMarkupContent(216, "✕");
                            b.CloseElement();
                        }
                        b.CloseElement();
                    }
                    b.CloseElement();
                    // The add form appears in edit mode, or when there are no links yet, so the
                    // first link can be added outside edit mode.
                    if (Canevas.Edition || Liens(e).Count == 0)
                    {
                        b.OpenElement(217, "div");
                        b.AddAttribute(218, "class", "ajout-lien");
                        b.OpenElement(219, "input");
                        b.AddAttribute(220, "placeholder", T.X("Nom"));
                        b.AddAttribute(221, "maxlength", "40");
                        // This is the manual form of @bind. FormatValue writes the current value,
                        // CreateBinder stores the changed text, and SetUpdatesAttributeName tells
                        // the renderer that the browser updates "value" itself.
                        b.AddAttribute(222, "value", BindConverter.FormatValue(_titreLien));
                        b.AddAttribute(223, "onchange", EventCallback.Factory.CreateBinder(this,
                            valeur => _titreLien = valeur ?? "", _titreLien));
                        b.SetUpdatesAttributeName("value");
                        b.CloseElement();
                        b.OpenElement(225, "input");
                        b.AddAttribute(226, "placeholder", T.X("https://… ou un écran (cups, lobby…)"));
                        b.AddAttribute(227, "maxlength", "300");
                        b.AddAttribute(228, "value", BindConverter.FormatValue(_urlLien));
                        b.AddAttribute(229, "onchange", EventCallback.Factory.CreateBinder(this,
                            valeur => _urlLien = valeur ?? "", _urlLien));
                        b.SetUpdatesAttributeName("value");
                        b.CloseElement();
                        b.OpenElement(231, "button");
                        b.AddAttribute(232, "class", "bouton-plume");
                        b.AddAttribute(233, "type", "button");
                        // Adds a link using whatever the two shared fields hold at click time.
                        b.AddAttribute(234, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => AjouterLien(e)));
                        b.AddContent(235, T.X("Ajouter"));
                        b.CloseElement();
                        b.CloseElement();
                    }
                    break;

                // Any type not listed above, known or unknown, shows the "texte" value from its
                // config. In edit mode that value becomes an input of at most 200 characters.
                default:
                    if (Canevas.Edition)
                    {
                        b.OpenElement(236, "input");
                        b.AddAttribute(237, "class", "texte-perso-saisie");
                        b.AddAttribute(238, "value", Texte(e, "texte"));
                        b.AddAttribute(239, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this,
                            ev => Configurer(e, new { texte = ev.Value?.ToString() ?? string.Empty })));
                        b.AddAttribute(240, "placeholder", T.X("Ton texte"));
                        b.AddAttribute(241, "maxlength", "200");
                        b.CloseElement();
                    }
                    else
                    {
                        b.OpenElement(242, "p");
                        b.AddAttribute(243, "class", "texte-perso");
                        b.AddContent(244, Texte(e, "texte"));
                        b.CloseElement();
                    }
                    break;
            }

            b.CloseElement();
        }
        b.CloseElement();
    }

    /// <summary>
    /// Nothing is fetched here. Data arrive on the first Change from CanevasEtat, or when the timer
    /// first fires two minutes after initialisation and every two minutes after that.
    /// </summary>
    protected override void OnInitialized()
    {
        Canevas.Change += SurChange;
        // Le module relit aussi ce qu'il affiche : les missives, les directs
        // ne se figent pas à l'ouverture.
        _relecture = new System.Threading.Timer(_ => _ = InvokeAsync(async () =>
        {
            _lus.Clear();
            await LireDonnees();
            StateHasChanged();
        }), null, TimeSpan.FromMinutes(2), TimeSpan.FromMinutes(2));
    }

    /// <summary>
    /// Renders once right away so layout or edit changes show without waiting. It then fetches only
    /// the types not yet read and renders again with the new data.
    /// </summary>
    private void SurChange()
        => _ = InvokeAsync(async () =>
        {
            StateHasChanged();
            await LireDonnees();
            StateHasChanged();
        });

    /// <summary>
    /// Does nothing when there is no signed-in user. Each distinct type is fetched at most once per
    /// cycle. Where(_lus.Add) marks a type as read before its fetch, so a failed fetch is not
    /// retried until the timer clears the set.
    /// </summary>
    private async Task LireDonnees()
    {
        var moi = Session.Moi;
        if (moi is null) return;
        // Chaque source de son module : on ne tire que ce qu'on pose.
        foreach (var type in Canevas.Elements.Select(e => e.Type).Distinct().Where(_lus.Add))
            try
            {
                switch (type)
                {
                    case "stats":
                        _stats = await Api.StatistiquesJoueurAsync(moi.NomUtilisateur);
                        break;
                    case "missives":
                        // Only unread notifications are requested, so reading them elsewhere
                        // empties this list at the next timer refresh.
                        _missives = (await Api.NotificationsAsync(nonLuesSeulement: true)).Elements;
                        break;
                    case "amisqc":
                        _amisQc = (await Api.AmisBriberixAsync()).Where(a => a.Qc).ToList();
                        break;
                    case "calendrier":
                        // The "competitions" calendar is read from today through fourteen days
                        // later. It is flattened into (day, event) pairs and sorted by day.
                        // OrderBy is stable, so events on the same day keep the order the API
                        // returned.
                        var du = DateOnly.FromDateTime(DateTime.Today);
                        var jours = await Api.CalendrierAsync("competitions", du, du.AddDays(14));
                        _calendrier = jours.SelectMany(j => j.Evenements.Select(ev => (j.Date, ev)))
                                           .OrderBy(x => x.Date).ToList();
                        break;
                    case "stream":
                        // Only streams whose EnDirect is exactly true are kept.
                        _directs = (await Api.DiffusionsAsync()).Where(d => d.EnDirect == true).ToList();
                        break;
                    // The three image modules share one cache. Because of ??=, it is requested
                    // once and then reused, even after _lus is cleared.
                    case "banniere" or "media" or "profilanime":
                        _mesImages ??= await Api.MesImagesAsync();
                        break;
                    case "cup":
                        // If the season fails, the outer catch ends this case and keeps the
                        // previous values. If only the competition fails, _competition is reset to
                        // null, and the cup module then asks for a team.
                        _saison = await Api.SaisonAsync();
                        try { _competition = await Api.MaCompetitionAsync(); }
                        catch (ApiErreur) { _competition = null; }
                        break;
                }
            }
            catch (ApiErreur) { }
    }

    /// <summary>
    /// Uses invariant formatting so fractional coordinates keep a dot under any culture. For
    /// example, 12.5 gives "left:12.5px" rather than "12,5px".
    /// </summary>
    private static string Style(ElementAjoute e) =>
        FormattableString.Invariant($"left:{e.X}px;top:{e.Y}px;width:{e.W}px;height:{e.H}px");

    /// <summary>
    /// Returns "" when Config is not a JSON object, when the key is missing, or when its value is
    /// not a string. For example, {"texte":42} gives "".
    /// </summary>
    private static string Texte(ElementAjoute e, string cle)
        => e.Config is { ValueKind: JsonValueKind.Object } c
           && c.TryGetProperty(cle, out var v) && v.ValueKind == JsonValueKind.String
            ? v.GetString() ?? "" : "";

    /// <summary>Les liens posés : [{titre,url}].</summary>
    private static List<(string Titre, string Url)> Liens(ElementAjoute e)
    {
        // A config without a "liens" array gives an empty list.
        if (e.Config is not { ValueKind: JsonValueKind.Object } c
            || !c.TryGetProperty("liens", out var l) || l.ValueKind != JsonValueKind.Array)
            return [];
        // Each entry becomes a (titre, url) pair, and entries with an empty url are dropped. For
        // example, [{"titre":"Cups","url":"cups"},{"titre":"x"}] gives only ("Cups","cups"). A
        // missing titre becomes "".
        return l.EnumerateArray()
                .Select(x => (x.TryGetProperty("titre", out var t) ? (t.GetString() ?? "") : "",
                              x.TryGetProperty("url", out var u) ? (u.GetString() ?? "") : ""))
                .Where(x => x.Item2.Length > 0).ToList();
    }

    /// <summary>L'identifiant d'une vidéo YouTube, ou null si le lien n'en
    /// désigne pas une.</summary>
    private static string? YouTube(Uri u)
    {
        // youtu.be/ID, youtube.com/watch?v=ID, youtube.com/shorts/ID…
        string? id = u.Host.EndsWith("youtu.be") ? u.AbsolutePath.Trim('/')
                   : u.Host.EndsWith("youtube.com")
                     ? (u.AbsolutePath.StartsWith("/shorts/") ? u.AbsolutePath[8..]
                        : System.Web.HttpUtility.ParseQueryString(u.Query)["v"])
                   : null;
        // The ID must be exactly 11 characters, each a letter, digit, '-' or '_'. Matching the
        // host with EndsWith also accepts subdomains such as www or m. "/shorts/" is 8 characters,
        // so [8..] keeps the rest of the path, and a path with another segment after the ID fails
        // the length check.
        return id?.Length == 11 && id.All(ch => char.IsLetterOrDigit(ch) || ch is '-' or '_') ? id : null;
    }

    private async Task Configurer(ElementAjoute e, object config)
    {
        try
        {
            await JS.InvokeVoidAsync("briberixDisposition.configurerAjout", e.Id, JsonSerializer.Serialize(config));
        }
        catch (JSException) { }
    }

    // Les images du joueur qu'un module média peut reprendre d'un clic.
    private static (string Id, string Nom)[] MesSources =>
    [
        ("banniere", T.X("Ma bannière")), ("avatar", T.X("Mon avatar")), ("fond", T.X("Mon fond")),
    ];

    /// <summary>
    /// An empty URL does nothing. The title falls back to the URL. For example, title "  " and URL
    /// " lobby " add ("lobby","lobby"). The full list is sent back as titre/url objects, the same
    /// shape Liens reads. The input fields are cleared before the call.
    /// </summary>
    private Task AjouterLien(ElementAjoute e)
    {
        var url = _urlLien.Trim();
        if (url.Length == 0) return Task.CompletedTask;
        var liens = Liens(e).Append((_titreLien.Trim().Length > 0 ? _titreLien.Trim() : url, url))
                            .Select(x => new { titre = x.Item1, url = x.Item2 }).ToList();
        _titreLien = ""; _urlLien = "";
        return Configurer(e, new { liens });
    }

    /// <summary>
    /// Sends back every link whose URL differs from the given one. Any duplicates of that URL
    /// disappear as well.
    /// </summary>
    private Task RetirerLien(ElementAjoute e, string url)
        => Configurer(e, new { liens = Liens(e).Where(x => x.Url != url)
                                               .Select(x => new { titre = x.Titre, url = x.Url }).ToList() });

    /// <summary>Un lien du web ou une adresse du site : ce qui reste dans le
    /// site s'ouvre dans l'application, le reste dans le navigateur.</summary>
    private void Ouvrir(string url)
    {
        // Absolute http or https addresses go to NavigationSite.ResteDansLApplication, which
        // decides between in-app navigation and the system browser launcher. Anything else,
        // including absolute URIs with other schemes, is treated as a site screen with leading
        // slashes removed, so "/cups" becomes "cups".
        if (Uri.TryCreate(url, UriKind.Absolute, out var lien)
            && lien.Scheme is "http" or "https")
        {
            // Une branche du site : ici, dans l'application ; hors du site,
            // le reste passe au navigateur.
            if (NavigationSite.ResteDansLApplication(lien)) Site.Ouvrir(lien);
            else _ = Microsoft.Maui.ApplicationModel.Launcher.Default.OpenAsync(lien);
        }
        else Site.OuvrirEcran(url.TrimStart('/'));  // une adresse du site
    }

    /// <summary>On regarde d'un seul clic : le lecteur du bloc si le joueur en
    /// a un, sinon sa page de diffusion.</summary>
    private void Regarder(Diffusion d)
    {
        // A player URL that parses opens inside the application. Otherwise a stream page URL that
        // parses opens in the external browser. If neither parses, the click does nothing.
        if (Uri.TryCreate(d.Lecteur, UriKind.Absolute, out var lecteur)) Site.Ouvrir(lecteur);
        else if (Uri.TryCreate(d.Url, UriKind.Absolute, out var page))
            _ = Microsoft.Maui.ApplicationModel.Launcher.Default.OpenAsync(page);
    }

    /// <summary>
    /// Detaches from Change so later canvas changes no longer reach this component, and disposes
    /// the timer so no further refresh ticks are scheduled.
    /// </summary>
    public void Dispose()
    {
        Canevas.Change -= SurChange;
        _relecture?.Dispose();
    }
}
