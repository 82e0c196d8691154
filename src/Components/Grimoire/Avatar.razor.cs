using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using garnevan.sydario.com.Services;

namespace garnevan.sydario.com.Components.Grimoire;

/// <summary>
/// Avatar d'un joueur : son image, ou à défaut deux lettres —
/// les initiales de son pseudo, <c>Nom#TAG</c> réduit à <c>Nom</c>.
/// </summary>
public class Avatar : ComponentBase
{
    /// <summary>Chemin de l'image : <c>null</c> ou vide, l'avatar reste un avatar de texte.</summary>
    [Parameter] public string? Url { get; set; }

    /// <summary>Le pseudo, <c>#</c> et le numéro retirés pour les initiales.</summary>
    [Parameter] public string? Nom { get; set; }

    /// <summary>Texte alternatif de l'image — vide si l'avatar est décoratif.</summary>
    [Parameter] public string Alt { get; set; } = "";

    /// <summary>
    /// L'identité du joueur est <b>vérifiée</b> — un sceau la signale sur l'avatar.
    /// </summary>
    [Parameter] public bool Certifie { get; set; }

    /// <summary>
    /// Le sceau qui accompagne l'avatar quand <see cref="Certifie"/> est vrai. Statique :
    /// <b>tous</b> les avatars l'affichent. Vide au rendu : retombe sur le sceau par défaut.
    /// </summary>
    public static string? ImageSceau { get; set; }

    /// <summary>
    /// The failure flag is cleared only when the address changes. Otherwise every re-render after
    /// an error would retry the same broken image.
    /// </summary>
    protected override void OnParametersSet()
    {
        // Adresse changée, tentative à refaire.
        if (Url != _derniereUrl)
        {
            _derniereUrl = Url;
            _echec = false;
        }
    }

    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        if (!string.IsNullOrEmpty(Url) && !_echec)
        {
            // L'erreur bascule l'avatar sur ses lettres.
            __builder.OpenComponent<Media>(0);
            __builder.AddComponentParameter(1, nameof(Media.Url), Url);
            __builder.AddComponentParameter(2, nameof(Media.Classe), "avatar");
            __builder.AddComponentParameter(3, nameof(Media.Alt), Alt);
            // Creating the callback with this re-renders the avatar after the error, so the
            // initials replace the image straight away.
            __builder.AddComponentParameter(4, nameof(Media.Erreur), EventCallback.Factory.Create(this, () => { _echec = true; }));
            __builder.CloseComponent();
        }
        else
        {
            __builder.OpenElement(5, "span");
            __builder.AddAttribute(6, "class", "avatar avatar-initiales");
            // The letters are hidden from screen readers, so they are not read out as meaningless
            // text.
            __builder.AddAttribute(7, "aria-hidden", "true");
            __builder.AddContent(8, Initiales);
            __builder.CloseElement();
        }

        if (Certifie)
        {
            // Le sceau posé ; à défaut, un bouclier sobre.
            var sceau = ImageSceau;
            // An empty string counts as unset, like null, and gets the shield.
            if (sceau is { Length: > 0 })
            {
                __builder.OpenElement(9, "img");
                __builder.AddAttribute(10, "class", "sceau-certifie");
                __builder.AddAttribute(11, "src", sceau);
                __builder.AddAttribute(12, "alt", "Profil certifié".X());
                __builder.AddAttribute(13, "title", "Profil certifié : identité vérifiée".X());
                __builder.CloseElement();
            }
            else
            {
                __builder.OpenElement(14, "span");
                __builder.AddAttribute(15, "class", "sceau-certifie bouclier");
                __builder.AddAttribute(16, "title", "Profil certifié : identité vérifiée".X());
                __builder.AddMarkupContent(17, "🛡");
                __builder.CloseElement();
            }
        }
    }

    /// <summary>Adresse déjà tentée : la boucle de rendu n'y revient pas.</summary>
    private string? _derniereUrl;

    /// <summary>L'image est tombée : l'avatar montre les lettres.</summary>
    private bool _echec;

    /// <summary>Les lettres du pseudo : la première de chacun de ses deux premiers mots.</summary>
    private string Initiales
    {
        get
        {
            // Only the text before the first '#' is used. "Jean Dupont#EUW" gives ["Jean",
            // "Dupont"], hence "JD"; "x_y" gives "XY". A null, empty or "#TAG" name gives "?".
            var mots = (Nom ?? "?").Split('#')[0]
                .Split(new[] { ' ', '_', '-', '.' }, StringSplitOptions.RemoveEmptyEntries);
            // At most two letters. A single word gives one.
            return mots.Length == 0
                ? "?"
                : string.Concat(mots.Take(2).Select(m => char.ToUpperInvariant(m[0])));
        }
    }
}
