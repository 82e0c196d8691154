using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Routing;

namespace garnevan.sydario.com.Components;

/// <summary>
/// Le routeur de l'application, suivi des composants d'arrière-plan présents sur
/// chaque page : le relais des liens, le réglage des effets et la garde de sécurité.
/// </summary>
public class Routes : ComponentBase
{
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<Router>(0);
        builder.AddComponentParameter(1, nameof(Router.AppAssembly), typeof(MauiProgram).Assembly);
        // Unmatched routes render this page.
        builder.AddComponentParameter(2, nameof(Router.NotFoundPage), typeof(Pages.NotFound));
        builder.AddComponentParameter(3, nameof(Router.Found), (RenderFragment<RouteData>)PageTrouvee);
        builder.CloseComponent();

        // These three render after the Router on every page, whatever the route. The security
        // guard comes last in document order, after the page.
        builder.OpenComponent<RelaisLiens>(4);
        builder.CloseComponent();
        builder.OpenComponent<ReglageEffets>(5);
        builder.CloseComponent();
        builder.OpenComponent<GardeSecurite>(6);
        builder.CloseComponent();
    }

    // La page trouvée, dans la mise en page principale, avec le focus porté sur son titre.
    private static RenderFragment PageTrouvee(RouteData routeData) => suite =>
    {
        suite.OpenComponent<RouteView>(0);
        suite.AddComponentParameter(1, nameof(RouteView.RouteData), routeData);
        suite.AddComponentParameter(2, nameof(RouteView.DefaultLayout), typeof(Layout.MainLayout));
        suite.CloseComponent();
        // After each navigation, focus moves to the first element matching the selector.
        suite.OpenComponent<FocusOnNavigate>(3);
        suite.AddComponentParameter(4, nameof(FocusOnNavigate.RouteData), routeData);
        // Every page is expected to carry an h1 for focus to land on.
        suite.AddComponentParameter(5, nameof(FocusOnNavigate.Selector), "h1");
        suite.CloseComponent();
    };
}
