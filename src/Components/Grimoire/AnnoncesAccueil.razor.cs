/*
 * Shows the organisations' homepage announcements as a section of cards, loaded once when the
 * component initialises. OnInitializedAsync fills _annonces from the API. BuildRenderTree then
 * renders one article per announcement with the organisation link and crest, the title, an
 * optional message and the date. When the announcement has a link, it also renders a button that
 * hands the link to Ouvrir. Ouvrir forwards only site-relative paths and absolute https addresses
 * to the site navigation.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using garnevan.sydario.com.Services;
using garnevan.sydario.com.Services.Api;

namespace garnevan.sydario.com.Components.Grimoire;

/// <summary>
/// Annonces des organisations sur la page d'accueil ; « En savoir plus » ouvre le lien de l'annonce.
/// </summary>
public class AnnoncesAccueil : ComponentBase
{
    [Inject] private IApiBriberix Api { get; set; } = default!;
    [Inject] private NavigationSite Site { get; set; } = default!;

    /// <summary>
    /// Stays empty until the API answers, and also if the call throws ApiErreur; in both cases
    /// nothing at all is rendered.
    /// </summary>
    private IReadOnlyList<AnnonceAccueil> _annonces = [];

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // With no announcements the component renders no section, not even the heading.
        if (_annonces.Count == 0) return;

        builder.OpenElement(0, "section");
        builder.AddAttribute(1, "class", "annonces-accueil");
        builder.AddAttribute(2, "aria-label", T.X("Annonces des organisations"));
        builder.OpenElement(3, "h2");
        builder.AddAttribute(4, "class", "titre-section");
        builder.AddContent(5, T.X("Annonces des organisations"));
        builder.CloseElement();
        builder.AddMarkupContent(6, " ");
        builder.OpenElement(7, "div");
        builder.AddAttribute(8, "class", "annonces-accueil-liste");
        foreach (var annonce in _annonces)
        {
            builder.OpenElement(9, "article");
            builder.AddAttribute(10, "class", "cadre annonce-accueil");
            if (annonce.Organisation is { } org)
            {
                builder.OpenElement(11, "a");
                builder.AddAttribute(12, "class", "annonce-accueil-org");
                builder.AddAttribute(13, "href", "ordres/" + org.Slug);
                builder.OpenComponent<Blason>(14);
                // The crest Id is the sum of the slug's character codes, so a given slug always
                // yields the same number; for slug "ab" that is 97 + 98 = 195.
                builder.AddComponentParameter(15, "Id", org.Slug.Sum(c => (long)c));
                builder.AddComponentParameter(16, "Tag", org.Tag ?? "");
                builder.AddComponentParameter(17, "Logo", org.LogoUrl);
                builder.AddComponentParameter(18, "Taille", 28);
                builder.CloseComponent();
                builder.AddMarkupContent(19, " ");
                builder.OpenElement(20, "span");
                builder.AddContent(21, org.Nom);
                builder.CloseElement();
                builder.CloseElement();
            }
            builder.OpenElement(22, "strong");
            builder.AddAttribute(23, "class", "annonce-accueil-titre");
            builder.AddContent(24, annonce.Titre);
            builder.CloseElement();
            if (!string.IsNullOrEmpty(annonce.Message))
            {
                builder.OpenElement(25, "p");
                builder.AddAttribute(26, "class", "annonce-accueil-texte");
                builder.AddContent(27, annonce.Message);
                builder.CloseElement();
            }
            builder.OpenElement(28, "span");
            builder.AddAttribute(29, "class", "sous-texte");
            // When Le is null the null-conditional chain yields null and the span gets no date
            // text; otherwise the value is converted to local time and written as day number and
            // full month name, with no year.
            builder.AddContent(30, annonce.Le?.ToLocalTime().ToString("d MMMM"));
            // Copied into a local so the click handler captures exactly the link that was just
            // tested as non-empty.
            var lien = annonce.Lien;
            if (!string.IsNullOrEmpty(lien))
            {
                builder.OpenElement(31, "button");
                builder.AddAttribute(32, "class", "lien-plume");
                builder.AddAttribute(33, "type", "button");
                builder.AddAttribute(34, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Ouvrir(lien)));
                builder.AddContent(35, T.X("En savoir plus"));
                builder.AddMarkupContent(36, " →");
                builder.CloseElement();
            }
            // Closes the date span, which also holds the link button.
            builder.CloseElement();
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.CloseElement();
    }

    protected override async Task OnInitializedAsync()
    {
        try { _annonces = await Api.AnnoncesAccueilAsync(); }
        catch (ApiErreur) { /* pas d'annonces à situer */ }
    }

    /// <summary>Lien interne (commençant par /) ou adresse https ; tout autre lien est ignoré.</summary>
    private void Ouvrir(string lien)
    {
        // A leading slash marks an internal path, passed on as a string; anything else must parse
        // as an absolute URI with the https scheme, so http links, other schemes and relative
        // paths without a slash are ignored without any message.
        if (lien.StartsWith('/')) Site.Ouvrir(lien);
        else if (Uri.TryCreate(lien, UriKind.Absolute, out var url) && url.Scheme == Uri.UriSchemeHttps)
            Site.Ouvrir(url);
    }
}
