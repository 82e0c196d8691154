/*
 * Loads the platform's ads once at initialization, then shows a window of cards followed by a
 * looping strip of platform sponsors. When there are more cards than fit at once, a timer moves
 * the window forward by one batch on the component's dispatcher, and skips its ticks while the
 * pointer is over the section. Clicks on cards and sponsors go through Ouvrir, which sends known
 * site paths to in-app pages and opens other paths or absolute web addresses through
 * NavigationSite. Dispose stops the timer; if loading fails, nothing is rendered.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using garnevan.sydario.com.Services;
using garnevan.sydario.com.Services.Api;

namespace garnevan.sydario.com.Components.Grimoire;

/// <summary>
/// Les publicités de la plateforme : des cartes (une image, sinon leur icône),
/// permutées toutes les <c>RotationSecondes</c> quand il y en a plus qu'<c>ALaFois</c>,
/// suivies des commanditaires de la plateforme.
/// </summary>
public class BandeauPublicites : ComponentBase, IDisposable
{
    [Inject] private IApiBriberix Api { get; set; } = default!;

    [Inject] private NavigationManager Nav { get; set; } = default!;

    [Inject] private NavigationSite Site { get; set; } = default!;

    /// <summary>
    /// Stays null when loading throws ApiErreur, and rendering checks for that before drawing
    /// anything.
    /// </summary>
    private Publicites? _pub;

    /// <summary>Indice de la première carte montrée.</summary>
    private int _debut;

    /// <summary>La souris est sur le bandeau : la rotation attend.</summary>
    private bool _pause;

    /// <summary>
    /// Created only when the cards outnumber one batch, so with few cards there is nothing to
    /// dispose.
    /// </summary>
    private Timer? _minuterie;

    protected override async Task OnInitializedAsync()
    {
        // On ApiErreur the method returns before any timer exists, leaving _pub null.
        try { _pub = await Api.PublicitesAsync(); }
        catch (ApiErreur) { return; } // pas de publicité : pas de bandeau
        // A zero or negative ALaFois still shows one card and advances by one.
        var aLaFois = Math.Max(1, _pub.ALaFois);
        if (_pub.Cartes.Count > aLaFois)
        {
            // The period never drops below 3 seconds: a RotationSecondes of 1 gives a tick every 3
            // seconds.
            var pas = TimeSpan.FromSeconds(Math.Max(3, _pub.RotationSecondes));
            // The timer fires on a pool thread, so the update is sent to the renderer's dispatcher
            // through InvokeAsync; the returned task is discarded.
            _minuterie = new Timer(_ => _ = InvokeAsync(() =>
            {
                // A tick during a pause is dropped, not delayed: rotation resumes on the next tick
                // after the pointer leaves.
                if (_pause) return;
                // With 5 cards and 2 at a time, the start goes 0, 2, 4, then (4+2)%5 = 1, then 3,
                // then 0.
                _debut = (_debut + aLaFois) % _pub.Cartes.Count;
                StateHasChanged();
            }), null, pas, pas);
        }
    }

    /// <summary>La fenêtre de rotation : le lot courant, enroulé sur la liste.</summary>
    private IEnumerable<CartePublicite> Visibles(Publicites p)
    {
        // Capped at the card count so no card appears twice in one window. Rendering calls this
        // only when the list is non-empty, which keeps the modulo from dividing by zero.
        var nb = Math.Min(Math.Max(1, p.ALaFois), p.Cartes.Count);
        // Wraps around the list: a start of 4 with 2 cards out of 5 shows indices 4 and 0.
        return Enumerable.Range(0, nb).Select(i => p.Cartes[(_debut + i) % p.Cartes.Count]);
    }

    /// <summary>Ouvre la carte : un chemin connu du site ouvre sa page dans l'application,
    /// un autre chemin passe au site ; une adresse complète ne s'ouvre que si elle est web.</summary>
    private void Ouvrir(string adresse)
    {
        // A card with no address does nothing when clicked.
        if (string.IsNullOrEmpty(adresse)) return;
        if (adresse.StartsWith('/'))
        {
            // Un renvoi du site : une page connue s'ouvre dans l'application, les
            // autres dans le navigateur.
            var morceaux = adresse.Split('?', '#')[0].Trim('/').Split('/');
            // The query and fragment are dropped and the outer slashes trimmed, so
            // "/tournoi/abc?x=1" becomes ["tournoi", "abc"] and maps to "tournois/abc".
            var app = morceaux switch
            {
                ["competitions"] => "cups",
                ["tournoi", var slug] => $"tournois/{slug}",
                ["organisation", var slug] => $"ordres/{slug}",
                ["equipe", var slug] => $"confreries/{slug}",
                ["ironman", var slug] => $"ironman/{slug}",
                ["coachs"] => "coachs",
                ["coach", var slug] => $"coachs/{slug}",
                ["disponibilites"] => "disponibilites",
                ["demo-tournoi"] => "demo-tournoi",
                _ => null, // une page hors de l'application
            };
            // The in-app route is relative and resolved against the application's base address;
            // any other site path goes to Site.Ouvrir unchanged.
            if (app is not null) { Nav.NavigateTo(app); return; }
            Site.Ouvrir(adresse);
            return;
        }
        // Only absolute http or https addresses open; anything else is silently ignored.
        if (Uri.TryCreate(adresse, UriKind.Absolute, out var dest) &&
            (dest.Scheme == Uri.UriSchemeHttps || dest.Scheme == Uri.UriSchemeHttp))
            Site.Ouvrir(dest);
    }

    public void Dispose() => _minuterie?.Dispose();

    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        // The section appears if there is at least one card or one platform sponsor, so either
        // part can show without the other.
        if (_pub is not null
            && (_pub.Cartes.Count > 0 || _pub.CommanditairesPlateforme is { Count: > 0 }))
        {
            __builder.OpenElement(0, "section");
            __builder.AddAttribute(1, "class", "bandeau-publicites");
            __builder.AddAttribute(2, "aria-label", "À l'affiche".X());
            // Hovering sets the pause flag that the timer reads; leaving clears it.
            __builder.AddAttribute(3, "onmouseenter", EventCallback.Factory.Create<MouseEventArgs>(this, () => _pause = true));
            __builder.AddAttribute(4, "onmouseleave", EventCallback.Factory.Create<MouseEventArgs>(this, () => _pause = false));
            if (_pub.Cartes.Count > 0)
            {
                __builder.OpenElement(5, "div");
                __builder.AddAttribute(6, "class", "publicites-cartes");
                foreach (var c in Visibles(_pub))
                {
                    __builder.OpenElement(7, "button");
                    __builder.AddAttribute(8, "type", "button");
                    // The card's Sorte becomes part of its class, which lets each kind of card
                    // carry its own style.
                    __builder.AddAttribute(9, "class", $"cadre publicite publicite-{c.Sorte}");
                    __builder.AddAttribute(10, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Ouvrir(c.Adresse)));
                    // An image takes precedence over the icon; with neither, the card shows only
                    // its text.
                    if (c.Image is { Length: > 0 } image)
                    {
                        __builder.OpenElement(11, "img");
                        __builder.AddAttribute(12, "class", "publicite-image");
                        __builder.AddAttribute(13, "src", image);
                        // An alt attribute with no value marks the image as decorative, since the
                        // title beside it carries the text.
                        __builder.AddAttribute(14, "alt");
                        __builder.AddAttribute(15, "loading", "lazy");
                        __builder.CloseElement();
                    }
                    else if (c.Icone is { Length: > 0 } icone)
                    {
                        __builder.OpenElement(16, "span");
                        __builder.AddAttribute(17, "class", "publicite-icone");
                        __builder.AddAttribute(18, "aria-hidden", "true");
                        __builder.AddContent(19, icone);
                        __builder.CloseElement();
                    }
                    if (c.Etiquette is { Length: > 0 } etiquette)
                    {
                        __builder.OpenElement(20, "span");
                        __builder.AddAttribute(21, "class", "rubrique");
                        __builder.AddContent(22, etiquette);
                        __builder.CloseElement();
                    }
                    __builder.OpenElement(23, "strong");
                    __builder.AddContent(24, c.Titre);
                    __builder.CloseElement();
                    if (c.Texte is { Length: > 0 } texte)
                    {
                        __builder.OpenElement(25, "span");
                        __builder.AddAttribute(26, "class", "sous-texte");
                        __builder.AddContent(27, texte);
                        __builder.CloseElement();
                    }
                    __builder.CloseElement();
                }
                __builder.CloseElement();
            }
            // Les commanditaires de la plateforme : un logo, un nom, un lien.
            if (_pub.CommanditairesPlateforme is { Count: > 0 } cs)
            {
                // Unlike the cards, the sponsors are not rotated; they are all rendered in one
                // strip.
                __builder.OpenElement(28, "div");
                __builder.AddAttribute(29, "class", "bandeau-commanditaires");
                __builder.OpenElement(30, "span");
                __builder.AddAttribute(31, "class", "rubrique");
                __builder.AddContent(32, "Ils nous soutiennent".X());
                __builder.CloseElement();
                __builder.AddMarkupContent(33, "\n                ");
                __builder.OpenElement(34, "div");
                __builder.AddAttribute(35, "class", "bandeau-commanditaires-piste");
                // The strip is written twice so it can scroll in a seamless loop; the second copy
                // is hidden from assistive tools and taken out of the tab order.
                for (var copie = 0; copie < 2; copie++)
                {
                    var deco = copie == 1;
                    foreach (var c in cs)
                    {
                        __builder.OpenElement(36, "button");
                        __builder.AddAttribute(37, "type", "button");
                        __builder.AddAttribute(38, "class", "commanditaire");
                        // A null value leaves the attribute off the first copy entirely.
                        __builder.AddAttribute(39, "aria-hidden", deco ? "true" : null);
                        __builder.AddAttribute(40, "tabindex", deco ? -1 : 0);
                        __builder.AddAttribute(41, "title", c.Message);
                        // Sponsors without a link get a disabled button, and Ouvrir also returns
                        // early on an empty address.
                        __builder.AddAttribute(42, "disabled", string.IsNullOrEmpty(c.Lien));
                        // Each callback captures its own sponsor, so a click opens that sponsor's
                        // link even in the duplicated copy.
                        __builder.AddAttribute(43, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Ouvrir(c.Lien)));
                        if (c.Logo is { Length: > 0 } logo)
                        {
                            __builder.OpenElement(44, "img");
                            __builder.AddAttribute(45, "src", logo);
                            __builder.AddAttribute(46, "alt");
                            __builder.AddAttribute(47, "loading", "lazy");
                            __builder.CloseElement();
                        }
                        __builder.OpenElement(48, "strong");
                        __builder.AddContent(49, c.Nom);
                        __builder.CloseElement();
                        __builder.CloseElement();
                    }
                }
                __builder.CloseElement();
                __builder.CloseElement();
            }
            __builder.CloseElement();
        }
    }
}
