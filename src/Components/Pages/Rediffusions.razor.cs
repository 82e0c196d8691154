/*
 * Shows match videos in two tabs. One tab is a paged list of every linked video, filtered by Cup
 * and grouped by week. The other lists the current user's recording engagements. ChargerAsync
 * loads the first page into _videos, keeps the next-page cursor in _suivant and loads _mes. Suite
 * appends later pages with that cursor, and Filtrer changes _cup and then reloads. Buttons in
 * either tab set _match, which opens a Fenetre holding VideosDuMatch for that match; closing it
 * clears _match. A query string carrying cup, tour and idx opens that window right after loading.
 */
using garnevan.sydario.com.Components.Grimoire;
using garnevan.sydario.com.Components.Ornements;
using garnevan.sydario.com.Services;
using garnevan.sydario.com.Services.Api;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Maui.ApplicationModel;

namespace garnevan.sydario.com.Components.Pages;

/// <summary>Les vidéos des matchs — liées, et mes engagements.</summary>
[Route("/rediffusions")]
public class Rediffusions : PageGrimoire
{
    /// <summary>L'attribut de portée des styles de la page.</summary>
    private const string Portee = "b-cres6efi9c";

    /// <summary>L'onglet courant : « toutes » ou « mes ».</summary>
    private string _onglet = "toutes";

    /// <summary>Le filtre de Cup (vide = toutes).</summary>
    private string _cup = "";

    /// <summary>Les vidéos accumulées, page après page.</summary>
    private List<Rediffusion> _videos = [];
    /// <summary>
    /// Cursor for the next page of videos, taken from the last page loaded; while it is null the
    /// "Plus de vidéos" button is not rendered.
    /// </summary>
    private string? _suivant;
    /// <summary>
    /// Result of MesVideosAsync; when it is null or has no engagements, the "Mes engagements" tab
    /// shows its empty message instead of a list.
    /// </summary>
    private MesVideos? _mes;
    /// <summary>
    /// The match whose videos are shown in the Fenetre; the window is open exactly when this is
    /// non-null.
    /// </summary>
    private MatchOuvert? _match;

    /// <summary>Les onglets proposés sous le bandeau.</summary>
    private static IReadOnlyList<(string Cle, string Nom)> OngletsChoix =>
    [
        ("toutes", T.X("Toutes les vidéos")),
        ("mes", T.X("Mes engagements")),
    ];

    /// <summary>
    /// Sequence numbers are fixed per source position so the renderer can diff frames between
    /// renders. The helper methods own separate ranges (24–77 for ConstruireMes, 78–158 for
    /// ConstruireToutes), so the numbers here jump to 159 after them.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<PageTitle>(0);
        builder.AddAttribute(1, "ChildContent", (RenderFragment)(titre => titre.AddContent(2, T.X("Les rediffusions"))));
        builder.CloseComponent();
        builder.AddMarkupContent(3, "\n\n\n");

        builder.OpenElement(4, "div");
        builder.AddAttribute(5, "class", "ecran");
        builder.AddAttribute(6, Portee);

        builder.OpenComponent<EnTete>(7);
        builder.AddComponentParameter(8, "Rubrique", "Memoria");
        builder.AddComponentParameter(9, "Titre", T.X("Les rediffusions"));
        builder.AddComponentParameter(10, "SousTitre", T.X("Les vidéos des matchs, et ceux que tu t'es engagé à enregistrer."));
        builder.CloseComponent();
        builder.AddMarkupContent(11, "\n    ");

        builder.OpenComponent<Onglets>(12);
        builder.AddComponentParameter(13, "Choix", OngletsChoix);
        // The keys given in OngletsChoix must match the strings compared with _onglet below, or no
        // tab branch would ever be chosen.
        builder.AddComponentParameter(14, "Actif", _onglet);
        // The callback is created with this component as receiver, so updating _onglet re-renders
        // the page and swaps the tab content.
        builder.AddComponentParameter(15, "ActifChanged",
            EventCallback.Factory.Create<string>(this, (string valeur) => { _onglet = valeur; }));
        builder.CloseComponent();
        builder.AddMarkupContent(16, "\n    ");

        builder.OpenComponent<Bandeau>(17);
        // The banner is rendered before the branch below, so errors and information messages also
        // show during loading and on the "bientot" screen.
        builder.AddComponentParameter(18, "Erreur", Erreur);
        builder.AddComponentParameter(19, "Info", Info);
        builder.CloseComponent();

        // Branch order matters: the loading indicator wins over everything, then the "bientot"
        // error code replaces both tabs. Only after that does _onglet pick the tab.
        if (Charge)
        {
            builder.OpenComponent<Chargement>(20);
            builder.CloseComponent();
        }
        else if (CodeErreur == "bientot")
        {
            builder.OpenComponent<Bientot>(21);
            builder.AddComponentParameter(22, "Titre", T.X("Les rediffusions"));
            builder.AddComponentParameter(23, "Site", "https://garnevan.sydario.example/rediffusions");
            builder.CloseComponent();
        }
        else if (_onglet == "mes")
        {
            ConstruireMes(builder);
        }
        else
        {
            ConstruireToutes(builder);
        }

        builder.CloseElement();
        // Sequence numbers resume at 159, past the largest number used by the two tab builders.
        builder.AddMarkupContent(159, "\n\n");

        builder.OpenComponent<Fenetre>(160);
        // The window is always part of the tree; only its Ouverte flag follows _match, so closing
        // it through SurFermeture just resets _match to null.
        builder.AddComponentParameter(161, "Ouverte", _match is not null);
        builder.AddComponentParameter(162, "Rubrique", "Spectacula");
        builder.AddComponentParameter(163, "Titre", _match?.Titre ?? "");
        builder.AddComponentParameter(164, "SurFermeture",
            EventCallback.Factory.Create(this, () => { _match = null; }));
        builder.AddAttribute(165, "ChildContent", (RenderFragment)(contenu =>
        {
            // The content is built lazily and checks _match again, so a closed window renders no
            // VideosDuMatch at all.
            if (_match is { } ouvert)
            {
                contenu.OpenComponent<VideosDuMatch>(166);
                contenu.AddComponentParameter(167, "Cup", ouvert.Cup);
                contenu.AddComponentParameter(168, "Tour", ouvert.Tour);
                contenu.AddComponentParameter(169, "Idx", ouvert.Idx);
                contenu.CloseComponent();
            }
        }));
        builder.CloseComponent();
    }

    /// <summary>L'onglet « Mes engagements ».</summary>
    private void ConstruireMes(RenderTreeBuilder builder)
    {
        builder.OpenElement(24, "section");
        builder.AddAttribute(25, "class", "cadre");
        builder.AddAttribute(26, Portee);
        builder.OpenElement(27, "h2");
        builder.AddAttribute(28, "class", "titre");
        builder.AddAttribute(29, Portee);
        builder.AddContent(30, T.X("Mes engagements"));
        builder.CloseElement();

        // A missing _mes and an empty list are treated the same way.
        IReadOnlyList<EngagementVideo>? engagements = _mes?.Engagements;
        if (engagements is null || engagements.Count == 0)
        {
            builder.OpenElement(31, "p");
            builder.AddAttribute(32, "class", "vide");
            builder.AddAttribute(33, Portee);
            builder.AddContent(34, T.X("Tu n'enregistres aucun match. Dans Le Grand Tournoi, ouvre « Vidéos » sur un match pour t'engager."));
            builder.CloseElement();
        }
        else
        {
            builder.OpenElement(35, "ul");
            builder.AddAttribute(36, "class", "liste");
            builder.AddAttribute(37, Portee);
            foreach (EngagementVideo engagement in engagements)
            {
                builder.OpenElement(38, "li");
                // Marks an engagement for a match that has been played but has no linked video
                // yet. Example: Joue true and VideoLiee false gives "a-lier"; any other
                // combination gives an empty class.
                builder.AddAttribute(39, "class", engagement.Joue && !engagement.VideoLiee ? "a-lier" : "");
                builder.AddAttribute(40, Portee);

                builder.OpenElement(41, "span");
                builder.AddAttribute(42, "class", "cire petite");
                builder.AddAttribute(43, "aria-hidden", "true");
                builder.AddAttribute(44, Portee);
                builder.OpenComponent<Icone>(45);
                builder.AddComponentParameter(46, "Nom", "camera");
                builder.AddComponentParameter(47, "Taille", 18);
                builder.CloseComponent();
                builder.CloseElement();
                builder.AddMarkupContent(48, "\n                            ");

                builder.OpenElement(49, "span");
                builder.AddAttribute(50, "class", "liste-corps");
                builder.AddAttribute(51, Portee);
                builder.OpenElement(52, "strong");
                builder.AddAttribute(53, Portee);
                builder.AddContent(54, Affiche(engagement.A, engagement.B));
                builder.CloseElement();
                builder.AddMarkupContent(55, "\n                                ");
                builder.OpenElement(56, "span");
                builder.AddAttribute(57, "class", "sous-texte");
                builder.AddAttribute(58, Portee);
                builder.AddMarkupContent(59, "· ");
                builder.AddContent(60, NomCup(engagement.Cup));
                builder.AddMarkupContent(61, " · ");
                builder.AddContent(62, T.F("semaine {0}", engagement.Semaine));
                builder.CloseElement();
                // A linked video takes precedence over the played state, so at most one of the two
                // labels appears per engagement.
                if (engagement.VideoLiee)
                {
                    builder.OpenElement(63, "span");
                    builder.AddAttribute(64, "class", "etiquette vert");
                    builder.AddAttribute(65, Portee);
                    builder.AddContent(66, T.X("vidéo liée"));
                    builder.CloseElement();
                }
                else if (engagement.Joue)
                {
                    builder.OpenElement(67, "span");
                    builder.AddAttribute(68, "class", "etiquette or");
                    builder.AddAttribute(69, Portee);
                    builder.AddContent(70, T.X("As-tu enregistré le match ? Lie ta vidéo"));
                    builder.CloseElement();
                }
                builder.CloseElement();
                builder.AddMarkupContent(71, "\n                            ");

                builder.OpenElement(72, "button");
                builder.AddAttribute(73, "class", "bouton-plume");
                builder.AddAttribute(74, "type", "button");
                // The lambda captures this engagement from the loop, so each button opens the
                // window for its own match, titled with the same team text shown in the row.
                builder.AddAttribute(75, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this,
                    () => Ouvrir(engagement.Cup, engagement.Tour, engagement.Idx, Affiche(engagement.A, engagement.B))));
                builder.AddAttribute(76, Portee);
                builder.AddContent(77, T.X("Vidéos du match"));
                builder.CloseElement();

                builder.CloseElement();
            }
            builder.CloseElement();
        }

        builder.CloseElement();
    }

    /// <summary>L'onglet « Toutes les vidéos ».</summary>
    private void ConstruireToutes(RenderTreeBuilder builder)
    {
        builder.OpenElement(78, "section");
        builder.AddAttribute(79, "class", "cadre");
        builder.AddAttribute(80, Portee);
        builder.OpenElement(81, "h2");
        builder.AddAttribute(82, "class", "titre");
        builder.AddAttribute(83, Portee);
        builder.AddContent(84, T.X("Toutes les vidéos"));
        builder.CloseElement();
        builder.AddMarkupContent(85, "\n            ");

        builder.OpenElement(86, "div");
        builder.AddAttribute(87, "class", "formulaire ligne-filtres");
        builder.AddAttribute(88, Portee);
        builder.OpenElement(89, "select");
        // The select shows the current filter; an empty _cup selects the first option, whose value
        // is empty.
        builder.AddAttribute(90, "value", _cup);
        builder.AddAttribute(91, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, Filtrer));
        builder.AddAttribute(92, "aria-label", T.X("Cup"));
        builder.AddAttribute(93, Portee);
        builder.OpenElement(94, "option");
        // The single-argument AddAttribute adds a true-valued attribute, which gives this option
        // the empty value that stands for "all Cups".
        builder.AddAttribute(95, "value");
        builder.AddAttribute(96, Portee);
        builder.AddContent(97, T.X("Toutes les Cups"));
        builder.CloseElement();
        // Without a referential (R null), only the "all Cups" option is offered.
        foreach (CupReferentiel cup in R?.Cups ?? Array.Empty<CupReferentiel>())
        {
            builder.OpenElement(98, "option");
            builder.AddAttribute(99, "value", cup.Cle);
            builder.AddAttribute(100, Portee);
            builder.AddContent(101, cup.Nom);
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.CloseElement();

        // The empty message and the loop below do not exclude each other; with no videos the loop
        // simply renders nothing.
        if (_videos.Count == 0)
        {
            builder.OpenElement(102, "p");
            builder.AddAttribute(103, "class", "vide");
            builder.AddAttribute(104, Portee);
            builder.AddContent(105, T.X("Aucune vidéo liée pour l'instant."));
            builder.CloseElement();
        }

        // GroupBy runs over the whole accumulated list and keeps the order in which each week
        // first appears. Videos appended by Suite therefore join an earlier week's group if their
        // Semaine matches, instead of starting a new heading.
        foreach (IGrouping<string, Rediffusion> groupe in _videos.GroupBy(v => v.Semaine))
        {
            builder.OpenElement(106, "h3");
            builder.AddAttribute(107, "class", "sous-titre");
            builder.AddAttribute(108, Portee);
            builder.AddContent(109, T.F("Semaine {0}", Semaine(groupe.Key)));
            builder.CloseElement();
            builder.AddMarkupContent(110, "\n                ");

            builder.OpenElement(111, "div");
            builder.AddAttribute(112, "class", "cartes-videos");
            builder.AddAttribute(113, Portee);
            foreach (Rediffusion video in groupe)
            {
                builder.OpenElement(114, "article");
                builder.AddAttribute(115, "class", "carte-video");
                builder.AddAttribute(116, Portee);

                builder.OpenElement(117, "span");
                builder.AddAttribute(118, "class", "carte-video-sorte");
                builder.AddAttribute(119, Portee);
                builder.AddContent(120, video.SorteNom ?? video.Sorte);
                // The day suffix appears only from the second part on. Example: Partie 1 adds
                // nothing, and Partie 3 adds " · jour 3".
                builder.AddContent(121, video.Partie > 1 ? " · " + T.F("jour {0}", video.Partie) : "");
                builder.CloseElement();
                builder.AddMarkupContent(122, "\n                            ");

                builder.OpenElement(123, "strong");
                builder.AddAttribute(124, Portee);
                builder.AddContent(125, Affiche(video.A, video.B));
                builder.CloseElement();
                builder.AddMarkupContent(126, "\n                            ");

                builder.OpenElement(127, "span");
                builder.AddAttribute(128, "class", "sous-texte");
                builder.AddAttribute(129, Portee);
                builder.AddContent(130, NomCup(video.Cup));
                builder.AddMarkupContent(131, " · ");
                builder.AddContent(132, T.F("tour {0}", video.Tour));
                builder.AddMarkupContent(133, " · ");
                // A video with no author shows "?" in place of the name.
                builder.AddContent(134, T.F("par {0}", video.Auteur ?? "?"));
                builder.CloseElement();
                builder.AddMarkupContent(135, "\n                            ");

                builder.OpenElement(136, "div");
                builder.AddAttribute(137, "class", "ligne-actions");
                builder.AddAttribute(138, Portee);
                builder.OpenElement(139, "button");
                builder.AddAttribute(140, "class", "bouton-plume");
                builder.AddAttribute(141, "type", "button");
                // Regarder opens only absolute URLs, so a malformed Url makes the button do
                // nothing.
                builder.AddAttribute(142, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Regarder(video.Url)));
                builder.AddAttribute(143, Portee);
                builder.AddContent(144, T.X("Regarder"));
                builder.CloseElement();
                builder.AddMarkupContent(145, "\n                                ");
                builder.OpenElement(146, "button");
                builder.AddAttribute(147, "class", "lien-plume");
                builder.AddAttribute(148, "type", "button");
                builder.AddAttribute(149, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this,
                    () => Ouvrir(video.Cup, video.Tour, video.Idx, Affiche(video.A, video.B))));
                builder.AddAttribute(150, Portee);
                builder.AddContent(151, T.X("Toutes ses vidéos"));
                builder.CloseElement();
                builder.CloseElement();

                builder.CloseElement();
            }
            builder.CloseElement();
        }

        if (_suivant != null)
        {
            builder.OpenElement(152, "button");
            builder.AddAttribute(153, "class", "bouton-plume");
            builder.AddAttribute(154, "type", "button");
            // The button is disabled whenever Occupe is true.
            builder.AddAttribute(155, "disabled", Occupe);
            builder.AddAttribute(156, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Suite));
            builder.AddAttribute(157, Portee);
            builder.AddContent(158, T.X("Plus de vidéos"));
            builder.CloseElement();
        }

        builder.CloseElement();
    }

    protected override async Task ChargerAsync()
    {
        // An empty _cup is sent as null, so no Cup filter is applied. No cursor is passed, so this
        // always fetches the first page.
        Page<Rediffusion> page = await Api.RediffusionsAsync(_cup.Length > 0 ? _cup : null, null);
        // The list is replaced, not appended to, so a reload after a filter change starts the feed
        // over from page one.
        _videos = [.. page.Elements];
        _suivant = page.CurseurSuivant;

        // Engagements are loaded on every reload, whichever tab is active.
        _mes = await Api.MesVideosAsync();

        // Un lien du Journal — ?cup=&tour=&idx= — ouvre tout de suite les vidéos
        // de ce match.
        System.Collections.Specialized.NameValueCollection q =
            System.Web.HttpUtility.ParseQueryString(new Uri(Nav.Uri).Query);
        string? ouvrirCup = q["cup"];
        // All three parameters must be usable: cup non-empty, and tour and idx parsed as integers.
        // Example: ?cup=x&tour=2&idx=5 opens the window for Cup "x", round 2, match 5. The _match
        // null check keeps a reload from replacing a window already open.
        if (ouvrirCup is { Length: > 0 }
            && int.TryParse(q["tour"], out int voulu)
            && int.TryParse(q["idx"], out int matchVoulu)
            && _match is null)
        {
            // The window gets a generic title here, since the team names are not known from the
            // query string alone.
            _match = new MatchOuvert(ouvrirCup, voulu, matchVoulu,
                T.X("Les vidéos du match"));
        }
    }

    private async Task Filtrer(ChangeEventArgs e)
    {
        // A null select value becomes the empty filter. _cup is set before reloading, so the new
        // value is already in place when the reload runs.
        _cup = e.Value?.ToString() ?? "";
        await RechargerAsync();
    }

    /// <summary>Ouvre la fenêtre des vidéos de ce match.</summary>
    private void Ouvrir(string cup, int tour, int idx, string titre) =>
        _match = new MatchOuvert(cup, tour, idx, titre);

    /// <summary>La page suivante du fil.</summary>
    private async Task Suite()
    {
        Page<Rediffusion>? page = null;
        // The page is captured inside the action given to Agir, using the current _cup and
        // _suivant. It is only read when Agir reports success.
        if (await Agir(async () => { page = await Api.RediffusionsAsync(_cup.Length > 0 ? _cup : null, null, _suivant); }, null))
        {
            // Appended to the existing list, so earlier pages stay visible. The new cursor
            // replaces the old one; a null cursor hides the button.
            _videos.AddRange(page!.Elements);
            _suivant = page.CurseurSuivant;
        }
    }

    /// <summary>Le nom d'une Cup, avec le repli sur la clé.</summary>
    private string NomCup(string cle) => R?.NomCup(cle) ?? cle;

    /// <summary>
    /// Both teams are needed for the "A contre B" text; if either is null the generic "Match" label
    /// is used.
    /// </summary>
    private static string Affiche(EquipeResume? a, EquipeResume? b) =>
        a is not null && b is not null ? T.F("{0} contre {1}", a.Nom, b.Nom) : T.X("Match");

    /// <summary>« 202605 » devient « 5 de 2026 ».</summary>
    private static string Semaine(string s) =>
        s.Length == 6 ? T.F("{0} de {1}", int.Parse(s.Substring(4)), s.Substring(0, 4)) : s;

    /// <summary>Une vidéo dans le navigateur.</summary>
    private void Regarder(string url)
    {
        // Relative or unparsable URLs are ignored. A valid one is handed to the MAUI Launcher,
        // which opens it with the system's default handler.
        if (Uri.TryCreate(url, UriKind.Absolute, out Uri? u))
        {
            Launcher.Default.OpenAsync(u);
        }
    }

    /// <summary>Le match ouvert dans sa fenêtre.</summary>
    private sealed record MatchOuvert(string Cup, int Tour, int Idx, string Titre);
}
