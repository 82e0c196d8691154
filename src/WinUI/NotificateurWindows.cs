using garnevan.sydario.com.Services;
using Microsoft.Windows.AppNotifications;
using Microsoft.Windows.AppNotifications.Builder;

namespace garnevan.sydario.com.WinUI;

/// <summary>
/// Les notifications de Windows (Windows App SDK). Un clic sur l'une d'elles ramène la fenêtre
/// et ouvre l'écran ou l'adresse qu'elle porte.
/// </summary>
internal sealed class NotificateurWindows : INotificateur
{
  readonly NavigationSite _navigation;

  public NotificateurWindows(NavigationSite navigation)
  {
    _navigation = navigation;
    // Subscribed before Register so no click delivered right after registration is lost.
    AppNotificationManager.Default.NotificationInvoked += SurClic;
    try { AppNotificationManager.Default.Register(); }
    catch (Exception e) { Journal.Noter(e); }
  }

  public void Afficher(string titre, string message, Uri? ouvrir = null)
  {
    var notification = new AppNotificationBuilder().AddText(titre).AddText(message);
    if (ouvrir is not null) notification.AddArgument("ouvrir", ouvrir.AbsoluteUri);
    Montrer(notification);
  }

  /// <summary>
  /// The same screen argument is on the body and the button, so either click opens it.
  /// </summary>
  public void AfficherEcran(string titre, string message, string ecran, string bouton) =>
    Montrer(new AppNotificationBuilder()
      .AddArgument("ecran", ecran)
      .AddText(titre)
      .AddText(message)
      .AddButton(new AppNotificationButton(bouton).AddArgument("ecran", ecran)));

  static void Montrer(AppNotificationBuilder notification)
  {
    try { AppNotificationManager.Default.Show(notification.BuildNotification()); }
    catch (Exception e) { Journal.Noter(e); }
  }

  // Windows appelle ici hors du fil de la fenêtre : FenetreWindows et la page s'y ramènent.
  void SurClic(AppNotificationManager _, AppNotificationActivatedEventArgs e)
  {
    FenetreWindows.Instance?.Afficher();
    // A screen takes precedence over an address when both are present.
    if (e.Arguments.TryGetValue("ecran", out var ecran)) _navigation.OuvrirEcran(ecran);
    else if (e.Arguments.TryGetValue("ouvrir", out var adresse)) _navigation.Ouvrir(new Uri(adresse));
  }
}
