using garnevan.sydario.com.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace garnevan.sydario.com.Components;

/// <summary>
/// Garde de sécurité de l'interface.
///
/// Si l'application est une copie modifiée de Aldanix, l'écran se remplace par un
/// message clair qui couvre toute l'interface, pour que personne ne puisse la
/// réutiliser ou s'en faire passer pour la propriétaire.
///
/// Si l'accès du compte est bloqué, le même écran montre le motif du blocage et
/// l'adresse à laquelle écrire.
/// </summary>
public class GardeSecurite : ComponentBase, IDisposable
{
    [Inject] private SessionBriberix Session { get; set; } = null!;

    /// <summary>
    /// Subscribed here and removed in Dispose, so the session never keeps calling a component that
    /// has been torn down.
    /// </summary>
    protected override void OnInitialized() => Session.Change += SurChangement;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // A modified copy takes precedence. The early return means a blocked account never shows
        // its own screen while the copy screen is up.
        if (Session.AppCrackee)
        {
            OuvrirCarte(builder);

            builder.OpenElement(10, "h1");
            builder.AddAttribute(11, "class", "grand-titre");
            builder.AddContent(12, T.X("Bravo, vous avez réussi à cracker mon app !"));
            builder.CloseElement();

            builder.OpenElement(13, "p");
            builder.AddContent(14, T.X("Cette copie de Aldanix n'est pas une version officielle de SydaRio, alors elle s'arrête ici."));
            builder.AddContent(15, " ");
            builder.AddContent(16, T.X("Télécharge l'application officielle sur"));
            builder.AddContent(17, " ");
            builder.AddMarkupContent(18, "<strong>garnevan.sydario.com</strong>.");
            builder.CloseElement();

            builder.OpenElement(19, "p");
            builder.AddAttribute(20, "class", "post-scriptum");
            builder.AddContent(21, T.X(Grimoire.Textes.PostScriptum));
            builder.CloseElement();

            builder.OpenElement(22, "p");
            builder.AddAttribute(23, "class", "sous-texte");
            builder.AddContent(24, LibelleVersion.Libelle);
            builder.AddMarkupContent(25, " · ");
            // IntegriteApp.Hash must hold at least 12 characters, or the range slice throws during
            // rendering.
            builder.AddContent(26, T.F("empreinte {0}…", IntegriteApp.Hash[..12]));
            builder.CloseElement();

            FermerCarte(builder);
            return;
        }

        // The block screen is drawn only when a reason is set. A null AccesBloque renders nothing
        // at all.
        if (Session.AccesBloque is { } motif)
        {
            OuvrirCarte(builder);

            builder.OpenElement(30, "h1");
            builder.AddAttribute(31, "class", "grand-titre");
            builder.AddContent(32, T.X("Accès bloqué"));
            builder.CloseElement();

            builder.OpenElement(33, "p");
            // AddContent renders the reason as text, so any markup inside it is not interpreted.
            builder.AddContent(34, motif);
            builder.CloseElement();

            builder.OpenElement(35, "p");
            builder.AddContent(36, T.X("Si tu penses que c'est une erreur, écris à"));
            builder.AddContent(37, " ");
            builder.AddMarkupContent(38, "<a href=\"mailto:support@sydario.com\">support@sydario.com</a>.");
            builder.CloseElement();

            FermerCarte(builder);
        }
    }

    // Le voile modal et sa carte, frappée du cachet de cire.
    private static void OuvrirCarte(RenderTreeBuilder builder)
    {
        // Uses sequence numbers 0 to 6, below those of both branches. Only one branch renders per
        // pass, so the numbers never repeat within a frame.
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "garde-securite");
        builder.AddAttribute(2, "role", "alertdialog");
        builder.AddAttribute(3, "aria-modal", "true");
        builder.OpenElement(4, "div");
        builder.AddAttribute(5, "class", "garde-carte");
        builder.AddMarkupContent(6, "<span class=\"cire garde-cachet\" aria-hidden=\"true\">✠</span>");
    }

    /// <summary>
    /// Must pair with OuvrirCarte. It closes the card first, then the veil, in reverse order of
    /// opening.
    /// </summary>
    private static void FermerCarte(RenderTreeBuilder builder)
    {
        builder.CloseElement();
        builder.CloseElement();
    }

    /// <summary>
    /// Change may be raised off the renderer's context. InvokeAsync moves the re-render back onto
    /// it.
    /// </summary>
    private void SurChangement() => InvokeAsync(StateHasChanged);

    public void Dispose() => Session.Change -= SurChangement;
}
