/*
 * Builds the app window around the main page and keeps its title matching the session's current
 * user.
 */
using garnevan.sydario.com.Services;
namespace garnevan.sydario.com;
public partial class App : Application
{
    private readonly NavigationSite _navigation;
    private readonly SessionBriberix _session;
    /// <summary>
    /// With no signed-in user only the profile title shows; otherwise the user name follows a
    /// middle dot.
    /// </summary>
    private string Titre =>
        _session.Moi is null ? ProfilApp.Titre : ProfilApp.Titre + " · " + _session.Moi.NomUtilisateur;
    public App(NavigationSite navigation, SessionBriberix session)
    {
        InitializeComponent();
        _navigation = navigation;
        _session = session;
    }
    protected override Window CreateWindow(IActivationState? activationState)
    {
        var fenetre = new Window(new MainPage(_navigation))
        {
            Title = Titre,
            Width = 1280, Height = 820, MinimumWidth = 820, MinimumHeight = 560
        };
        // Each session change recomputes the title, and the update is sent to the main thread
        // because the window is UI state.
        _session.Change += () => MainThread.BeginInvokeOnMainThread(() => fenetre.Title = Titre);
        return fenetre;
    }
}
