/*
 * Renders the page routed at /not-found inside MainLayout. It shows a heading, a sentence and a
 * link back to the root path, and each visible text goes through T.X before it is added as
 * content.
 */
#pragma warning disable 1591

namespace garnevan.sydario.com.Components.Pages
{
    using garnevan.sydario.com;
    using garnevan.sydario.com.Services;
    using Microsoft.AspNetCore.Components;
    using Microsoft.AspNetCore.Components.Web;
    [global::Microsoft.AspNetCore.Components.LayoutAttribute(typeof(global::garnevan.sydario.com.Components.Layout.MainLayout))]
    [global::Microsoft.AspNetCore.Components.RouteAttribute("/not-found")]
    public class NotFound : global::Microsoft.AspNetCore.Components.ComponentBase
    {
        #pragma warning disable 1998
        protected override void BuildRenderTree(global::Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
        {
            __builder.OpenElement(0, "h1");
            __builder.AddContent(1, T.X("Page introuvable"));
            __builder.CloseElement();
            __builder.AddMarkupContent(2, "\n");
            __builder.OpenElement(3, "p");
            __builder.AddContent(4, T.X("Cette page n'existe pas."));
            __builder.AddContent(5, " ");
            __builder.OpenElement(6, "a");
            // The href is the absolute path "/", so the link leads to the site root whatever path
            // the visitor came from. The space added just before it keeps the sentence and the
            // link text apart.
            __builder.AddAttribute(7, "href", "/");
            __builder.AddContent(8, T.X("Retour à l'accueil"));
            __builder.CloseElement();
            __builder.CloseElement();
        }
        #pragma warning restore 1998
    }
}
#pragma warning restore 1591
