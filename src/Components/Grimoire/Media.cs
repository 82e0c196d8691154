/*
 * Holds two small display components. `Matricule` shows a badge whose style and tooltip depend on
 * the cohort. `Media` renders a URL as a looping silent video or a lazy-loaded image, chosen by
 * the file extension, and forwards load errors to its parent's `Erreur` callback.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using ErrorEventArgs = Microsoft.AspNetCore.Components.Web.ErrorEventArgs;
using garnevan.sydario.com.Services;
using System.Threading.Tasks;

namespace garnevan.sydario.com.Components.Grimoire;

/// <summary>
/// Renders nothing when `Valeur` is empty. The CSS class suffix comes from `Cohorte`, and only the
/// "alpha" and "beta" cohorts get a tooltip.
/// </summary>
public class Matricule : ComponentBase
{
    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        if (!string.IsNullOrEmpty(Valeur))
        {
            __builder.OpenElement(0, "span");
            // For example, Cohorte "beta" gives "matricule matricule-beta", and a null cohort
            // gives "matricule matricule-normal".
            __builder.AddAttribute(1, "class", "matricule matricule-" + (Cohorte ?? "normal"));
            __builder.AddAttribute(2, "title", Titre);
            __builder.AddContent(3, Valeur);
            __builder.CloseElement();
        }
    }
    [Parameter]
    public string? Valeur { get; set; }
    [Parameter]
    public string? Cohorte { get; set; }
    /// <summary>
    /// Any other cohort maps to null, which leaves the title attribute off the element.
    /// </summary>
    private string? Titre => Cohorte switch
    {
        "alpha" => T.X("Inscrit pendant l\'alpha"),
        "beta" => T.X("Inscrit pendant la bêta"),
        _ => null,
    };
}

public class Media : ComponentBase
{
    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        if (string.IsNullOrEmpty(Url))
        {
            return;
        }

        // The video has no alt text, so it is marked aria-hidden. It is muted and set to play
        // inline so that it can start on its own as a silent loop.
        if (EstVideo(Url))
        {
            __builder.OpenElement(0, "video");
            // A null `Classe` leaves only "media " as the class.
            __builder.AddAttribute(1, "class", "media " + Classe);
            __builder.AddAttribute(2, "src", Url);
            __builder.AddAttribute(3, "autoplay");
            __builder.AddAttribute(4, "muted");
            __builder.AddAttribute(5, "loop");
            __builder.AddAttribute(6, "playsinline");
            __builder.AddAttribute(7, "disablepictureinpicture");
            __builder.AddAttribute(8, "style", Style);
            __builder.AddAttribute(9, "aria-hidden", "true");
            __builder.AddAttribute(10, "onerror", EventCallback.Factory.Create<ErrorEventArgs>(this, SurErreur));
            __builder.CloseElement();
            return;
        }

        __builder.OpenElement(11, "img");
        __builder.AddAttribute(12, "class", "media " + Classe);
        __builder.AddAttribute(13, "src", Url);
        __builder.AddAttribute(14, "alt", Alt);
        __builder.AddAttribute(15, "style", Style);
        __builder.AddAttribute(16, "loading", "lazy");
        __builder.AddAttribute(17, "onerror", EventCallback.Factory.Create<ErrorEventArgs>(this, SurErreur));
        __builder.CloseElement();
    }
    [Parameter]
    public string? Url { get; set; }
    [Parameter]
    public string? Classe { get; set; }
    [Parameter]
    public string? Position { get; set; }
    [Parameter]
    public EventCallback Erreur { get; set; }

    [Parameter]
    public string Alt { get; set; } = "";
    /// <summary>
    /// For example, Position "center top" gives "object-position: center top"; a null position sets
    /// no style attribute.
    /// </summary>
    private string? Style => Position == null ? null : "object-position: " + Position;

    /// <summary>
    /// Reconnu a l'extension plutot qu'au type de fichier : un lien peut avoir
    /// ete colle sans que rien d'autre n'en dise la nature.
    /// </summary>
    public static bool EstVideo(string url)
    {
        if (string.IsNullOrEmpty(url))
        {
            return false;
        }
        // La query et l'ancre ne comptent pas pour l'extension.
        string chemin = url.Split('?', '#')[0];
        // For example, "clip.MP4?v=2#t" is cut down to "clip.MP4" and matches without regard to
        // case.
        return chemin.EndsWith(".mp4", System.StringComparison.OrdinalIgnoreCase)
            || chemin.EndsWith(".webm", System.StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// Forwards the element's error without its event data; when the parent binds no `Erreur`,
    /// invoking the callback does nothing.
    /// </summary>
    private Task SurErreur() => Erreur.InvokeAsync();
}
