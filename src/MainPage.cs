using garnevan.sydario.com.Services;
using garnevan.sydario.com.WinUI;
using Microsoft.AspNetCore.Components.WebView.Maui;
using Microsoft.Web.WebView2.Core;

namespace garnevan.sydario.com;

/// <summary>
/// La page de la fenêtre : l'application (la BlazorWebView) et, à sa place quand une page du site
/// est demandée, la vue du site sous la barre qui ramène à l'application.
/// </summary>
public class MainPage : ContentPage
{
    private readonly NavigationSite _navigation;
    private readonly BlazorWebView _app = new() { HostPage = "wwwroot/index.html" };
    private readonly WebView _site = new() { IsVisible = false };
    private readonly HorizontalStackLayout _barre = new() { IsVisible = false, Spacing = 8, Padding = new Thickness(8, 4) };

    /// <summary>L'adresse à ouvrir une fois la première chargée (le site connecté, puis Stripe).</summary>
    private Uri? _ensuite;

    public MainPage(NavigationSite navigation)
    {
        _navigation = navigation;
        _app.RootComponents.Add(new RootComponent { Selector = "#app", ComponentType = typeof(Components.Routes) });
        // Les images du jeu et des envois passent par le cache du disque ; l'aide à distance montre la vue.
        _app.BlazorWebViewInitialized += (_, e) =>
        {
            CacheImages.Brancher(e.WebView.CoreWebView2);
            AssistanceAide.Capturer = () => Capturer(e.WebView.CoreWebView2);
        };

        var retour = new Button { Text = T.X("Revenir à l'application"), Style = (Style)Application.Current!.Resources["BoutonBarre"] };
        retour.Clicked += (_, _) => _navigation.RevenirAccueil();
        _barre.Children.Add(retour);

        _site.Navigating += (_, e) =>
        {
            // Links that leave the application are cancelled here and opened in the system
            // browser. A URL that doesn't parse as absolute is left to load in the view.
            if (Uri.TryCreate(e.Url, UriKind.Absolute, out var adresse) && !NavigationSite.ResteDansLApplication(adresse))
            {
                e.Cancel = true;
                _ = Launcher.Default.OpenAsync(adresse);
            }
        };
        _site.Navigated += (_, _) =>
        {
            if (_ensuite is { } suite)
            {
                // Cleared before Aller, so the follow-up page's own Navigated finds nothing and
                // doesn't start an endless chain of reloads.
                _ensuite = null;
                Aller(suite);
            }
        };

        navigation.OuvertureDemandee += (adresse, ensuite) =>
            MainThread.BeginInvokeOnMainThread(() => _ensuite = Aller(adresse) ? ensuite : null);
        navigation.RetourAccueilDemande += () => MainThread.BeginInvokeOnMainThread(Accueil);

        // The application and the site share row 1, and only one of them is visible at a time. The
        // bar sits in the Auto row above them.
        Grid.SetRow(_app, 1);
        Grid.SetRow(_site, 1);
        Content = new Grid
        {
            RowDefinitions = { new RowDefinition(GridLength.Auto), new RowDefinition(GridLength.Star) },
            Children = { _barre, _app, _site },
        };
    }

    /// <summary>
    /// Montre l'adresse dans la vue du site ; celle qui n'a pas sa place dans l'application part au
    /// navigateur (faux alors).
    /// </summary>
    private bool Aller(Uri adresse)
    {
        if (!NavigationSite.ResteDansLApplication(adresse))
        {
            _ = Launcher.Default.OpenAsync(adresse);
            return false;
        }
        _site.Source = new UrlWebViewSource { Url = adresse.AbsoluteUri };
        _app.IsVisible = false;
        _site.IsVisible = _barre.IsVisible = true;
        return true;
    }

    /// <summary>L'image de l'application pour l'aide à distance, prise par la WebView2 sur le fil d'interface.</summary>
    private static async Task<CaptureAide> Capturer(CoreWebView2 coeur)
    {
        using var image = new MemoryStream();
        // CapturePreviewAsync runs on the UI thread. Awaiting it keeps ToArray from reading the
        // stream before the JPEG is written.
        await MainThread.InvokeOnMainThreadAsync(async () =>
            await coeur.CapturePreviewAsync(CoreWebView2CapturePreviewImageFormat.Jpeg, image.AsRandomAccessStream()));
        return new CaptureAide(image.ToArray(), null);
    }

    /// <summary>Cache la vue du site et remontre l'application, qui l'apprend.</summary>
    private void Accueil()
    {
        if (_app.IsVisible) return;
        // A pending follow-up is dropped so that a late Navigated can't bring the site view back.
        _ensuite = null;
        _site.IsVisible = _barre.IsVisible = false;
        _app.IsVisible = true;
        _navigation.SignalerAccueil();
    }
}
