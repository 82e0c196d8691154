using garnevan.sydario.com.Services;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.UI.Windowing;
using Windows.Graphics;

namespace garnevan.sydario.com.WinUI;

/// <summary>
/// Le petit mode : la fenêtre principale réduite, une petite fenêtre s'épingle au-dessus du jeu,
/// dans un coin de l'écran principal ; un clic y ramène l'application.
/// </summary>
internal sealed class PetitMode
{
  const int Largeur = 300, Hauteur = 48, Marge = 12;

  readonly Parametres _parametres;
  readonly Action _afficher;
  Microsoft.UI.Xaml.Window? _fenetre;

  public PetitMode(IServiceProvider services, Action afficher)
  {
    _parametres = services.GetRequiredService<Parametres>();
    _afficher = afficher;
  }

  public void Montrer()
  {
    // With the setting off or no primary display, nothing is shown and an existing window is left
    // as it was.
    if (!_parametres.PetitMode || DisplayArea.Primary is not { } ecran) return;
    // Created once and reused; Cacher only hides it.
    _fenetre ??= Creer();
    var app = _fenetre.AppWindow;
    // Applied on every call so a change to the pinning setting takes effect on the next Montrer.
    if (app.Presenter is OverlappedPresenter p) p.IsAlwaysOnTop = _parametres.PetitModeEpingle;
    var zone = ecran.WorkArea;
    // Work area 0,0,1920×1040: x = 1920 − 300 − 12 = 1608; y = 12 at the top or 1040 − 48 − 12 =
    // 980 at the bottom.
    app.MoveAndResize(new RectInt32(
      zone.X + zone.Width - Largeur - Marge,
      _parametres.PetitModeEnHaut ? zone.Y + Marge : zone.Y + zone.Height - Hauteur - Marge,
      Largeur,
      Hauteur));
    // Sans prendre le focus : le jeu garde le clavier.
    app.Show(false);
  }

  public void Cacher() => _fenetre?.AppWindow.Hide();

  Microsoft.UI.Xaml.Window Creer()
  {
    var bouton = new Microsoft.UI.Xaml.Controls.Button { Content = $"{ProfilApp.Titre} — {T.X("agrandir")}" };
    bouton.Click += (_, _) => _afficher();
    var fenetre = new Microsoft.UI.Xaml.Window { Content = bouton };
    // Kept out of Alt+Tab and the taskbar.
    fenetre.AppWindow.IsShownInSwitchers = false;
    if (fenetre.AppWindow.Presenter is OverlappedPresenter p)
    {
      p.SetBorderAndTitleBar(false, false);
      p.IsResizable = false;
      p.IsMaximizable = false;
    }
    return fenetre;
  }
}
