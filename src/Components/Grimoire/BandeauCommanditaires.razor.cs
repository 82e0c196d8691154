using System.Collections.Generic;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using garnevan.sydario.com.Services;
using garnevan.sydario.com.Services.Api;

namespace garnevan.sydario.com.Components.Grimoire;

/// <summary>
/// Les commanditaires d'un groupe (équipe ou organisation) — une pastille avec
/// son logo, son nom et son message, un lien par commanditaire. N'affiche rien
/// s'il n'y en a pas.
/// </summary>
public class BandeauCommanditaires : ComponentBase
{
    /// <summary>Slug de l'équipe ou de l'organisation dont on montre les commanditaires.</summary>
    [Parameter, EditorRequired] public string Slug { get; set; } = "";

    /// <summary>Le groupe est une organisation (sa page) : sinon une équipe.</summary>
    [Parameter] public bool Organisation { get; set; }

    [Inject] private NavigationSite Site { get; set; } = default!;

    [Inject] private IApiBriberix Api { get; set; } = default!;

    private IReadOnlyList<CommanditaireGroupe> _liste = System.Array.Empty<CommanditaireGroupe>();

    private string? _lu;

    protected override async Task OnParametersSetAsync()
    {
        // The prefix keeps a team and an organisation with the same slug apart, e.g. "o:abc"
        // versus "e:abc".
        var cle = (Organisation ? "o:" : "e:") + Slug;
        // An empty slug sends no request.
        if (cle == _lu || Slug.Length == 0) return;
        // The key is recorded before the call, so a failed load is not retried until the key
        // changes.
        _lu = cle;
        try
        {
            _liste = Organisation
                ? await Api.CommanditairesOrganisationAsync(Slug)
                : await Api.CommanditairesEquipeAsync(Slug);
        }
        catch (ApiErreur) { _liste = System.Array.Empty<CommanditaireGroupe>(); }
    }

    /// <summary>La bande défile en boucle : la liste est jouée deux fois, la copie
    /// du fond n'est montrée ni lue (les boutons y sont hors tabulation).</summary>
    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        if (_liste.Count > 0)
        {
            __builder.OpenElement(0, "div");
            __builder.AddAttribute(1, "class", "bandeau-commanditaires");
            __builder.AddAttribute(2, "aria-label", "Nos commanditaires".X());
            __builder.OpenElement(3, "span");
            __builder.AddAttribute(4, "class", "rubrique");
            __builder.AddContent(5, "Nos commanditaires".X());
            __builder.CloseElement();
            __builder.AddMarkupContent(6, "\n        ");
            __builder.OpenElement(7, "div");
            __builder.AddAttribute(8, "class", "bandeau-commanditaires-piste");
            // The second pass repeats the list so the scrolling looks endless.
            for (var copie = 0; copie < 2; copie++)
            {
                var deco = copie == 1;
                foreach (var c in _liste)
                {
                    __builder.OpenElement(9, "button");
                    __builder.AddAttribute(10, "type", "button");
                    __builder.AddAttribute(11, "class", "commanditaire");
                    // A null value leaves the attribute out, so the first copy stays readable.
                    __builder.AddAttribute(12, "aria-hidden", deco ? "true" : null);
                    __builder.AddAttribute(13, "tabindex", deco ? -1 : 0);
                    __builder.AddAttribute(14, "title", c.Message);
                    // False leaves the attribute out. A sponsor without a link gets a button that
                    // cannot be clicked.
                    __builder.AddAttribute(15, "disabled", string.IsNullOrEmpty(c.Lien));
                    // Each iteration captures its own c, so each button opens its own link.
                    __builder.AddAttribute(16, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Ouvrir(c.Lien)));
                    if (c.Logo is { Length: > 0 } logo)
                    {
                        __builder.OpenElement(17, "img");
                        __builder.AddAttribute(18, "src", logo);
                        // The empty alt marks the logo as decorative; the name in strong carries
                        // the text.
                        __builder.AddAttribute(19, "alt");
                        __builder.AddAttribute(20, "loading", "lazy");
                        __builder.CloseElement();
                    }
                    __builder.OpenElement(21, "strong");
                    __builder.AddContent(22, c.Nom);
                    __builder.CloseElement();
                    if (c.Message is { Length: > 0 } message)
                    {
                        __builder.OpenElement(23, "span");
                        __builder.AddAttribute(24, "class", "sous-texte");
                        __builder.AddContent(25, message);
                        __builder.CloseElement();
                    }
                    __builder.CloseElement();
                }
            }
            __builder.CloseElement();
            __builder.CloseElement();
        }
    }

    /// <summary>Ouvre le lien, en sûreté : les adresses reçues viennent du
    /// serveur — seules les adresses web absolues s'ouvrent.</summary>
    private void Ouvrir(string lien)
    {
        // Relative addresses, other schemes and null are ignored without a message.
        if (Uri.TryCreate(lien, UriKind.Absolute, out var dest) &&
            (dest.Scheme == Uri.UriSchemeHttps || dest.Scheme == Uri.UriSchemeHttp))
            Site.Ouvrir(dest);
    }
}
