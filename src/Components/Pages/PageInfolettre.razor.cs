/*
 * Renders the newsletter page: a navigation list of published issues, an optional
 * email-subscription switch and the selected issue's sections, or a loading or coming-soon state
 * in their place. ChargerAsync fills the issue list, takes the route slug or else the list's first
 * entry, fetches that issue and then tries to read the notification settings. After loading,
 * OnParametersSetAsync fetches only the issue again, and only when the route slug points to a
 * different one. The switch writes the settings back through Abonner, and section buttons go
 * through Suivre, which sends a link to an app screen, another site page or an external address.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using garnevan.sydario.com.Components.Grimoire;
using garnevan.sydario.com.Components.Layout;
using garnevan.sydario.com.Services;
using garnevan.sydario.com.Services.Api;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace garnevan.sydario.com.Components.Pages;

/// <summary>
/// L'infolettre : la liste des numéros publiés et le numéro choisi, chacun
/// à son adresse.
/// </summary>
[Route("/infolettre")]
[Route("/infolettre/{Slug}")]
public class InfolettrePage : PageGrimoire
{
    /// <summary>
    /// Starts empty rather than null so the list markup can be built before loading ends; an empty
    /// list shows the "none published" message.
    /// </summary>
    private IReadOnlyList<InfolettreResume> _liste = [];
    /// <summary>
    /// Stays null when no slug was given and the list is empty, in which case no article is
    /// rendered.
    /// </summary>
    private Infolettre? _numero;
    /// <summary>
    /// Null when the settings call failed with ApiErreur; the subscription switch is rendered only
    /// when this is set.
    /// </summary>
    private ReglagesNotifications? _reglages;

    /// <summary>
    /// Le numéro demandé (absent sur l'adresse de base : le plus récent).
    /// </summary>
    [Parameter] public string? Slug { get; set; }

    /// <summary>
    /// Used only by Suivre, for links that are not screens of the app.
    /// </summary>
    [Inject] private NavigationSite Site { get; set; } = null!;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Sequence numbers are fixed per source position so the renderer can diff the tree; keep
        // each unique and unchanged when moving blocks.
        builder.OpenComponent<PageTitle>(0);
        builder.AddAttribute(1, "ChildContent", (RenderFragment)(titre => titre.AddContent(2, T.X("L'infolettre"))));
        builder.CloseComponent();
        builder.AddMarkupContent(3, "\n\n\n");
        builder.OpenElement(4, "div");
        builder.AddAttribute(5, "class", "ecran");
        builder.AddAttribute(6, "b-dgod8wd363");

        builder.OpenComponent<EnTete>(7);
        builder.AddComponentParameter(8, "Rubrique", "Nuntius");
        builder.AddComponentParameter(9, "Titre", T.X("L'infolettre"));
        builder.AddComponentParameter(10, "SousTitre", T.X("Les nouvelles du mois de SydaRio."));
        builder.CloseComponent();
        builder.AddMarkupContent(11, "\n    ");

        builder.OpenComponent<Bandeau>(12);
        builder.AddComponentParameter(13, "Erreur", Erreur);
        builder.AddComponentParameter(14, "Info", Info);
        builder.CloseComponent();

        // The order matters: the loading state wins over the error code, and the page content is
        // shown only when neither applies.
        if (Charge)
        {
            builder.OpenComponent<Chargement>(15);
            builder.CloseComponent();
        }
        else if (CodeErreur == "bientot")
        {
            builder.OpenComponent<Bientot>(16);
            builder.AddComponentParameter(17, "Titre", T.X("L'infolettre"));
            builder.AddComponentParameter(18, "Site", "https://garnevan.sydario.com/infolettre");
            builder.CloseComponent();
        }
        else
        {
            builder.OpenElement(19, "div");
            builder.AddAttribute(20, "class", "infolettre-mise");
            builder.AddAttribute(21, "b-dgod8wd363");

            builder.OpenElement(22, "nav");
            builder.AddAttribute(23, "class", "cadre numeros");
            builder.AddAttribute(24, "aria-label", T.X("Les numéros"));
            builder.AddAttribute(25, "b-dgod8wd363");
            // The empty message is added alongside the list, and the list element below is still
            // emitted with no items.
            if (_liste.Count == 0)
            {
                builder.OpenElement(26, "p");
                builder.AddAttribute(27, "class", "vide");
                builder.AddAttribute(28, "b-dgod8wd363");
                builder.AddContent(29, T.X("Aucune infolettre publiée pour l'instant."));
                builder.CloseElement();
            }
            builder.OpenElement(30, "ul");
            builder.AddAttribute(31, "b-dgod8wd363");
            foreach (var resume in _liste)
            {
                builder.OpenElement(32, "li");
                builder.AddAttribute(33, "b-dgod8wd363");
                builder.OpenElement(34, "a");
                // With no Slug in the route, the issue shown comes from the first summary, so that
                // entry is the one marked active.
                builder.AddAttribute(35, "class", resume.Slug == _numero?.Slug ? "actif" : "");
                // The path has no leading slash, so it is relative rather than rooted.
                builder.AddAttribute(36, "href", "infolettre/" + resume.Slug);
                builder.AddAttribute(37, "b-dgod8wd363");
                builder.OpenElement(38, "strong");
                builder.AddAttribute(39, "b-dgod8wd363");
                // Falls back to the slug when an issue has no label; the article heading uses the
                // same fallback.
                builder.AddContent(40, resume.Libelle ?? resume.Slug);
                builder.CloseElement();
                builder.OpenElement(41, "span");
                builder.AddAttribute(42, "b-dgod8wd363");
                builder.AddContent(43, resume.Titre);
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
            }
            builder.CloseElement();

            if (_reglages is { } reglages)
            {
                builder.OpenComponent<Interrupteur>(44);
                builder.AddComponentParameter(45, "Valeur", reglages.Infolettre);
                // The switch reports the new value, and Abonner both saves it and replaces
                // _reglages with the server's reply.
                builder.AddComponentParameter(46, "ValeurChanged", EventCallback.Factory.Create<bool>(this, Abonner));
                builder.AddComponentParameter(47, "Titre", T.X("La recevoir par courriel"));
                builder.AddComponentParameter(48, "Description", T.X("Une par mois. Chaque courriel a un lien de désabonnement en un clic."));
                builder.CloseComponent();
            }
            builder.CloseElement();

            if (_numero is { } numero)
            {
                builder.OpenElement(49, "article");
                builder.AddAttribute(50, "class", "cadre numero");
                builder.AddAttribute(51, "b-dgod8wd363");
                builder.OpenElement(52, "p");
                builder.AddAttribute(53, "class", "rubrique");
                builder.AddAttribute(54, "b-dgod8wd363");
                builder.AddContent(55, numero.Libelle ?? numero.Slug);
                builder.CloseElement();
                builder.AddMarkupContent(56, "\n                    ");
                builder.OpenElement(57, "h2");
                builder.AddAttribute(58, "class", "titre");
                builder.AddAttribute(59, "b-dgod8wd363");
                builder.AddContent(60, numero.Titre);
                builder.CloseElement();
                if (!string.IsNullOrWhiteSpace(numero.Intro))
                {
                    builder.OpenElement(61, "p");
                    builder.AddAttribute(62, "class", "intro");
                    builder.AddAttribute(63, "b-dgod8wd363");
                    builder.AddContent(64, numero.Intro);
                    builder.CloseElement();
                }
                foreach (var section in numero.Sections)
                {
                    builder.OpenElement(65, "section");
                    builder.AddAttribute(66, "class", "section-infolettre");
                    builder.AddAttribute(67, "b-dgod8wd363");
                    if (!string.IsNullOrWhiteSpace(section.Titre))
                    {
                        builder.OpenElement(68, "h3");
                        builder.AddAttribute(69, "b-dgod8wd363");
                        builder.AddContent(70, section.Titre);
                        builder.CloseElement();
                    }
                    // Paragraphs are separated by a blank line; for example "a\n\nb\n\n\n\nc"
                    // splits into "a", "b", "", "c", and the empty entry is dropped, so three
                    // paragraphs render; a null text renders none.
                    foreach (var paragraphe in (section.Texte ?? "").Split("\n\n", StringSplitOptions.RemoveEmptyEntries))
                    {
                        builder.OpenElement(71, "p");
                        builder.AddAttribute(72, "b-dgod8wd363");
                        builder.AddContent(73, paragraphe);
                        builder.CloseElement();
                    }
                    if (!string.IsNullOrWhiteSpace(section.Url))
                    {
                        builder.OpenElement(74, "button");
                        builder.AddAttribute(75, "class", "bouton-plume");
                        builder.AddAttribute(76, "type", "button");
                        // The lambda captures this loop's section, so each button follows its own
                        // section's link.
                        builder.AddAttribute(77, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Suivre(section.Url)));
                        builder.AddAttribute(78, "b-dgod8wd363");
                        builder.AddContent(79, string.IsNullOrWhiteSpace(section.Bouton) ? T.X("En savoir plus") : section.Bouton);
                        builder.CloseElement();
                    }
                    builder.CloseElement();
                }
                builder.CloseElement();
            }
            builder.CloseElement();
        }
        builder.CloseElement();
    }

    protected override async Task ChargerAsync()
    {
        // Only the settings call is guarded; an exception from the list or issue call propagates
        // out of this method.
        _liste = await Api.InfolettresAsync();
        // A route slug takes priority; otherwise the first summary in the order the API returned
        // is shown.
        var slug = Slug ?? _liste.FirstOrDefault()?.Slug;
        _numero = slug is null ? null : await Api.InfolettreAsync(slug);
        // Only ApiErreur is caught, and it just hides the switch instead of failing the whole
        // page.
        try { _reglages = await Api.ReglagesNotificationsAsync(); }
        catch (ApiErreur) { _reglages = null; }
    }

    protected override async Task OnParametersSetAsync()
    {
        // Skipped while Charge is set, since ChargerAsync picks the issue itself; the slug
        // comparison prevents refetching the issue shown on every parameter update.
        if (!Charge && (Slug ?? _liste.FirstOrDefault()?.Slug) is { } slug && slug != _numero?.Slug)
            await Agir(async () => _numero = await Api.InfolettreAsync(slug));
    }

    /// <summary>
    /// S'abonner à l'infolettre par courriel, ou s'en désabonner.
    /// </summary>
    private async Task Abonner(bool oui)
    {
        // Does nothing when the settings never loaded, which matches the switch being hidden then.
        if (_reglages is { } reglages)
            await Agir(async () =>
            {
                // The record copy changes only Infolettre, so the other notification settings are
                // sent back unchanged.
                _reglages = await Api.ModifierReglagesNotificationsAsync(reglages with { Infolettre = oui });
            }, succes: oui
                ? T.X("Tu recevras l'infolettre par courriel.")
                : T.X("Tu ne recevras plus l'infolettre par courriel."));
    }

    /// <summary>
    /// Un lien d'une section : un écran de l'application, une autre page du
    /// site, ou un site externe.
    /// </summary>
    private void Suivre(string url)
    {
        // A rooted path is checked against the app's screens by its first segment; for
        // "/profil/x?y=1", trimming and splitting on '/' or '?' gives "profil".
        if (url.StartsWith('/'))
        {
            var ecran = url.TrimStart('/').Split('/', '?')[0];
            // A match in any menu group's screens navigates inside the app with the leading slash
            // removed; any other rooted path is opened by Site.
            if (EcransApp.Menu.Any(m => m.Item2.Any(e => e.Ecran == ecran)))
                Nav.NavigateTo(url.TrimStart('/'));
            else Site.Ouvrir(url);
        }
        else if (Uri.TryCreate(url, UriKind.Absolute, out var lien))
            Site.Ouvrir(lien);
    }
}
