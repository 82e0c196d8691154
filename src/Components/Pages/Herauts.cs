/*
 * Shows which members are streaming, as a page of cards sorted with live channels first, then
 * channels whose state is unknown, then offline ones. The list is fetched and sorted in
 * ChargerAsync. A timer started in OnInitialized re-runs that load every sixty seconds on the
 * component's dispatcher, and Dispose stops the timer before the base page is disposed. Clicking a
 * card stores it in _choisie and opens its player through the site navigation, or through the
 * system launcher as a fallback. While a stream is chosen, a panel above the list shows it with
 * links to open it elsewhere, close the panel or reopen the player.
 */
namespace garnevan.sydario.com.Components.Pages;

using garnevan.sydario.com.Components.Grimoire;
using garnevan.sydario.com.Services;
using garnevan.sydario.com.Services.Api;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

/// <summary>
/// Les hérauts : qui des membres diffuse, sur Twitch, Kick ou YouTube. En
/// direct d'abord, spectateurs à la place.
/// </summary>
[Route("/herauts")]
public class Herauts : PageGrimoire
{
    /// <summary>Attribut de portée des styles isolés de la page.</summary>
    private const string Portee = "b-x2kzfvfw9r";

    /// <summary>
    /// Starts as an empty array so the count check and the loop in BuildRenderTree work before any
    /// load. ChargerAsync replaces it with a new sorted list.
    /// </summary>
    IReadOnlyList<Diffusion> _diffusions = Array.Empty<Diffusion>();

    /// <summary>
    /// Used by OuvrirLecteur to open a player address inside the application.
    /// </summary>
    [Inject] private NavigationSite Site { get; set; } = default!;

    /// <summary>Le flux en cours de lecture, dans la page.</summary>
    private Diffusion? _choisie;

    /// <summary>Relit les chaînes toutes les minutes.</summary>
    private Timer? _relecture;

    /// <summary>
    /// Sequence numbers are literals that continue through RendreLecteur (24–65) and RendreHeraut
    /// (73–112). Each number then belongs to a single place in the source, which keeps Blazor's
    /// diffing stable; new frames need fresh numbers.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<PageTitle>(0);
        builder.AddAttribute(1, "ChildContent", (RenderFragment)(titre => titre.AddContent(2, T.X("Les hérauts"))));
        builder.CloseComponent();
        builder.AddMarkupContent(3, "\n\n\n");

        builder.OpenElement(4, "div");
        builder.AddAttribute(5, "class", "ecran");
        // A value-less attribute, used on every element, so the page's isolated CSS selectors
        // match it.
        builder.AddAttribute(6, Portee);

        builder.OpenComponent<EnTete>(7);
        builder.AddComponentParameter(8, "Rubrique", "Praecones");
        builder.AddComponentParameter(9, "Titre", T.X("Les hérauts"));
        builder.AddComponentParameter(10, "SousTitre", T.X("Les membres qui diffusent sur Twitch, Kick et YouTube : ceux en direct d'abord."));
        builder.AddAttribute(11, "ChildContent", (RenderFragment)(entete =>
        {
            entete.OpenElement(12, "button");
            entete.AddAttribute(13, "class", "bouton-plume");
            entete.AddAttribute(14, "type", "button");
            // The reload button is disabled while Occupe is true.
            entete.AddAttribute(15, "disabled", Occupe);
            entete.AddAttribute(16, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, RechargerAsync));
            entete.AddAttribute(17, Portee);
            entete.AddContent(18, T.X("Relire"));
            entete.CloseElement();
        }));
        builder.CloseComponent();
        builder.AddMarkupContent(19, "\n    ");

        builder.OpenComponent<Bandeau>(20);
        builder.AddComponentParameter(21, "Erreur", Erreur);
        builder.AddComponentParameter(22, "Info", Info);
        builder.CloseComponent();

        // While Charge is true only the spinner renders, with neither the player panel nor the
        // list.
        if (Charge)
        {
            builder.OpenComponent<Chargement>(23);
            builder.CloseComponent();
        }
        else
        {
            if (_choisie is { } c)
                RendreLecteur(builder, c);

            // The empty-state message renders above the list container, which is still emitted,
            // just without cards.
            if (_diffusions.Count == 0)
            {
                builder.OpenElement(66, "p");
                builder.AddAttribute(67, "class", "vide-grand");
                builder.AddAttribute(68, Portee);
                builder.AddContent(69, T.X("Aucun membre n'a encore lié de chaîne."));
                builder.CloseElement();
            }

            builder.OpenElement(70, "div");
            builder.AddAttribute(71, "class", "herauts");
            builder.AddAttribute(72, Portee);
            foreach (var d in _diffusions)
                RendreHeraut(builder, d);
            builder.CloseElement();
        }

        builder.CloseElement();
    }

    /// <summary>Le bandeau du flux choisi, avec ses liens.</summary>
    private void RendreLecteur(RenderTreeBuilder builder, Diffusion c)
    {
        builder.OpenElement(24, "section");
        builder.AddAttribute(25, "class", "cadre lecteur");
        builder.AddAttribute(26, Portee);

        builder.OpenElement(27, "div");
        builder.AddAttribute(28, "class", "lecteur-tete");
        builder.AddAttribute(29, Portee);
        builder.OpenElement(30, "strong");
        builder.AddAttribute(31, Portee);
        // When the stream has no linked member, the name falls back to the last path segment of
        // its URL.
        builder.AddContent(32, c.Joueur?.Nom ?? Chaine(c));
        builder.CloseElement();
        builder.AddMarkupContent(33, "\n                    ");
        builder.OpenElement(34, "span");
        builder.AddAttribute(35, "class", "sous-texte");
        builder.AddAttribute(36, Portee);
        builder.AddContent(37, NomPlateforme(c.Plateforme));
        // The title is appended after a middle dot only when one exists.
        builder.AddContent(38, c.Titre != null ? " · " + c.Titre : "");
        builder.CloseElement();
        // Raw markup bypasses AddAttribute, so the scope attribute is written into the string by
        // hand.
        builder.AddMarkupContent(39, "\n                    <span class=\"liste-corps\" b-x2kzfvfw9r></span>\n                    ");
        builder.OpenElement(40, "a");
        builder.AddAttribute(41, "class", "lien-plume");
        builder.AddAttribute(42, "href", c.Url);
        builder.AddAttribute(43, "target", "_blank");
        builder.AddAttribute(44, "rel", "noopener");
        builder.AddAttribute(45, Portee);
        builder.AddContent(46, T.F("Ouvrir sur {0}", NomPlateforme(c.Plateforme)));
        builder.CloseElement();
        builder.AddMarkupContent(47, "\n                    ");
        builder.OpenElement(48, "button");
        builder.AddAttribute(49, "class", "lien-plume");
        builder.AddAttribute(50, "type", "button");
        // Closing only clears _choisie. The callback is bound to this component, so the panel
        // disappears on the re-render after the click.
        builder.AddAttribute(51, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { _choisie = null; }));
        builder.AddAttribute(52, Portee);
        builder.AddContent(53, T.X("Fermer"));
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(54, "\n                ");

        builder.OpenElement(55, "p");
        builder.AddAttribute(56, "class", "vide");
        builder.AddAttribute(57, Portee);
        builder.AddContent(58, T.X("Le lecteur s'ouvre en plein cadre dans l'application (page du site : Twitch, Kick et YouTube l'acceptent)."));
        builder.AddMarkupContent(59, "\n                    ");
        builder.OpenElement(60, "button");
        builder.AddAttribute(61, "class", "lien-plume");
        builder.AddAttribute(62, "type", "button");
        // Reopening calls OuvrirLecteur for the same stream without changing _choisie.
        builder.AddAttribute(63, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OuvrirLecteur(c)));
        builder.AddAttribute(64, Portee);
        builder.AddContent(65, T.X("Le rouvrir"));
        builder.CloseElement();
        builder.CloseElement();

        builder.CloseElement();
    }

    /// <summary>Une carte de la liste : vignette, état, spectateurs, nom et titre.</summary>
    private void RendreHeraut(RenderTreeBuilder builder, Diffusion d)
    {
        builder.OpenElement(73, "button");
        builder.AddAttribute(74, "type", "button");
        // Live and selected cards get extra classes. For example, a live card that is not chosen
        // gets "heraut en-direct " and a chosen offline card gets "heraut  choisi". The selection
        // check uses Diffusion's equality against _choisie.
        builder.AddAttribute(75, "class", "heraut " + (d.EnDirect == true ? "en-direct" : "") + " " + (d == _choisie ? "choisi" : ""));
        builder.AddAttribute(76, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Choisir(d)));
        builder.AddAttribute(77, Portee);

        builder.OpenElement(78, "span");
        builder.AddAttribute(79, "class", "heraut-vignette");
        builder.AddAttribute(80, Portee);
        if (d.Vignette != null)
        {
            builder.OpenElement(81, "img");
            builder.AddAttribute(82, "src", d.Vignette);
            // A value-less alt attribute, so the thumbnail carries no alternative text.
            builder.AddAttribute(83, "alt");
            builder.AddAttribute(84, "loading", "lazy");
            builder.AddAttribute(85, Portee);
            builder.CloseElement();
        }
        builder.OpenElement(86, "span");
        builder.AddAttribute(87, "class", "heraut-etat");
        builder.AddAttribute(88, Portee);
        // EnDirect is a nullable bool, so the three arms cover every value, and null shows as an
        // unknown state.
        builder.AddContent(89, d.EnDirect switch
        {
            true => T.X("● En direct"),
            false => T.X("Hors ligne"),
            null => T.X("État inconnu")
        });
        builder.CloseElement();
        // Viewers show only when the stream is live and the count is known. The plural "s" is
        // added above one: 1 gives "1 spectateur", 3 gives "3 spectateurs", 0 gives "0
        // spectateur".
        if (d.Spectateurs is int spectateurs && d.EnDirect == true)
        {
            builder.OpenElement(90, "span");
            builder.AddAttribute(91, "class", "heraut-spectateurs");
            builder.AddAttribute(92, Portee);
            builder.AddContent(93, spectateurs);
            builder.AddContent(94, " spectateur");
            builder.AddContent(95, spectateurs > 1 ? "s" : "");
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.AddMarkupContent(96, "\n                    ");

        builder.OpenElement(97, "span");
        builder.AddAttribute(98, "class", "heraut-texte");
        builder.AddAttribute(99, Portee);
        builder.OpenElement(100, "strong");
        builder.AddAttribute(101, Portee);
        builder.AddContent(102, d.Joueur?.Nom ?? Chaine(d));
        builder.CloseElement();
        builder.AddMarkupContent(103, "\n                        ");
        builder.OpenElement(104, "span");
        builder.AddAttribute(105, "class", "sous-texte");
        builder.AddAttribute(106, Portee);
        builder.AddContent(107, NomPlateforme(d.Plateforme));
        // The game, when known, follows the platform name after a middle dot.
        builder.AddContent(108, d.Jeu != null ? " · " + d.Jeu : "");
        builder.CloseElement();
        if (d.Titre != null)
        {
            builder.OpenElement(109, "span");
            builder.AddAttribute(110, "class", "heraut-titre");
            builder.AddAttribute(111, Portee);
            builder.AddContent(112, d.Titre);
            builder.CloseElement();
        }
        builder.CloseElement();

        builder.CloseElement();
    }

    /// <summary>
    /// Records the selection, so the next render highlights the card and shows the panel, and then
    /// opens the player at once.
    /// </summary>
    private void Choisir(Diffusion d)
    {
        _choisie = d;
        OuvrirLecteur(d);
    }

    /// <summary>
    /// Le flux s'ouvre en plein cadre dans l'application : Twitch, Kick et
    /// YouTube acceptent d'être affichés dans un cadre. Repli : l'appli du
    /// système, si l'adresse ne se laisse pas ouvrir.
    /// </summary>
    private void OuvrirLecteur(Diffusion d)
    {
        // The player address is tried first and must parse as an absolute URI. A null or relative
        // value falls through to the channel URL.
        if (Uri.TryCreate(d.Lecteur, UriKind.Absolute, out var lecteur))
        {
            Site.Ouvrir(lecteur);
            return;
        }

        // The launcher call is not awaited. If neither address parses, nothing opens.
        if (Uri.TryCreate(d.Url, UriKind.Absolute, out var url))
            Microsoft.Maui.ApplicationModel.Launcher.Default.OpenAsync(url);
    }

    /// <summary>En direct d'abord, puis les plus regardés, puis les autres.</summary>
    protected override async Task ChargerAsync()
    {
        // The sort ranks live as 0, unknown as 1 and offline as 2. It then orders by viewers
        // descending, with a missing count counted as 0. Ties fall to the member name, or the URL
        // when there is none, compared case-insensitively in the current culture. For example,
        // offline A, live B with 10 viewers, live C with 50 and unknown D end up as C, B, D, A.
        var liste = await Api.DiffusionsAsync();
        _diffusions = liste
            .OrderBy(d => d.EnDirect == true ? 0 : d.EnDirect is null ? 1 : 2)
            .ThenByDescending(d => d.Spectateurs ?? 0)
            .ThenBy(d => d.Joueur?.Nom ?? d.Url, StringComparer.CurrentCultureIgnoreCase)
            .ToList();
    }

    protected override void OnInitialized()
    {
        // The first tick fires after sixty seconds, then every sixty. The timer callback runs off
        // the render thread, so InvokeAsync moves the reload onto the component's dispatcher. The
        // returned task is discarded.
        _relecture = new Timer(_ => _ = InvokeAsync(() => Lire(ChargerAsync)),
            null, TimeSpan.FromSeconds(60), TimeSpan.FromSeconds(60));
    }

    public override void Dispose()
    {
        // The timer is disposed first so no new tick schedules a reload once the page is going
        // away.
        _relecture?.Dispose();
        base.Dispose();
    }

    /// <summary>
    /// Known platform keys map to translated names, and any other key is shown exactly as received.
    /// </summary>
    private static string NomPlateforme(string p) => p switch
    {
        "twitch" => T.X("Twitch"),
        "kick" => T.X("Kick"),
        "youtube" => T.X("YouTube"),
        "facebook" => T.X("Facebook"),
        _ => p
    };

    private static string Chaine(Diffusion d)
    {
        // A URL that does not parse as absolute is returned unchanged.
        if (!Uri.TryCreate(d.Url, UriKind.Absolute, out var u))
            return d.Url;
        return u.AbsolutePath.Trim('/').Split('/').LastOrDefault() ?? d.Url;
    }
}
