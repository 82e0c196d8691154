using System.Diagnostics;
using garnevan.sydario.com.Services;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.UI.Dispatching;
using Microsoft.UI.Input;
using Microsoft.UI.Windowing;
using Microsoft.UI.Xaml;
using Windows.Foundation;
using Windows.Graphics;
using WinRT.Interop;
using AppWindow = Microsoft.UI.Windowing.AppWindow;

namespace garnevan.sydario.com.WinUI;

/// <summary>
/// Comportement de fenêtre et icône de notification, côté Windows (WinUI).
///
/// Tout part de <see cref="Parametres"/> : l'écran d'accueil, le mode d'affichage (fenêtre,
/// fenêtre sans bordure, sans bordure, plein écran), l'incrustation par-dessus les autres
/// fenêtres, le démarrage avec Windows et la fermeture dans la zone de notification.
///
/// Seule cette partie touche aux fenêtres : le reste de l'application reste commun à tous
/// les systèmes. On y accède par <see cref="Instance"/>, les services portables recevant les
/// actions par des délégués.
/// </summary>
internal sealed class FenetreWindows
{
  /// <summary>
  /// Set once by Initialiser and null before that, so callers reaching the window through the
  /// services must allow for its absence.
  /// </summary>
  public static FenetreWindows? Instance { get; private set; }

  readonly Microsoft.UI.Xaml.Window _fenetre;
  readonly nint _hwnd;
  readonly Parametres _parametres;
  readonly NavigationSite _navigation;
  readonly MisesAJour _misesAJour;
  /// <summary>
  /// Raised only by Quitter, so SurFermeture lets the close through instead of hiding the window in
  /// the tray.
  /// </summary>
  bool _quitter;

  readonly PetitMode _petitMode;
  readonly DispatcherQueueTimer _surveillanceReduction;
  /// <summary>
  /// Last minimised state the timer saw; the small mode is shown or hidden only when this changes,
  /// not on every tick.
  /// </summary>
  bool _reduite;

  public IconeNotification Icone { get; }

  bool _premiereActivation = true;

  /// <summary>
  /// Vrai pendant que l'application place elle-même la fenêtre selon ses préférences :
  /// ces déplacements ne sont pas ceux de l'utilisateur et ne doivent rien déclencher.
  /// </summary>
  bool _deplacementInterne;

  // Derniers réglages appliqués, pour savoir ce qui a changé depuis.
  string? _ecranApplique;
  string? _tailleAppliquee;
  string? _modeApplique;

  FenetreWindows(Microsoft.UI.Xaml.Window fenetre, IServiceProvider services)
  {
    _fenetre = fenetre;
    _hwnd = WindowNative.GetWindowHandle(fenetre);
    _parametres = services.GetRequiredService<Parametres>();
    _navigation = services.GetRequiredService<NavigationSite>();
    _misesAJour = services.GetRequiredService<MisesAJour>();

    Icone = new IconeNotification(_hwnd, ProfilApp.Titre)
    {
      DemarrageActif = () => DemarrageWindows.EstActive,
    };
    Icone.AccueilDemande += () => { _navigation.RevenirAccueil(); Afficher(); };
    Icone.SiteDemande += () => { _navigation.Ouvrir("/"); Afficher(); };
    Icone.DemarrageBascule += () => DemarrageWindows.Activer(!DemarrageWindows.EstActive);
    Icone.QuitterDemande += Quitter;

    _fenetre.AppWindow.Closing += SurFermeture;
    _fenetre.Activated += SurActivation;
    _fenetre.AppWindow.Changed += SurChangement;

    FenetreApp.ListerEcrans = ListerEcrans;
    // The services may call these delegates from any thread, so every window action is queued on
    // the window's dispatcher queue.
    FenetreApp.Appliquer = () => _fenetre.DispatcherQueue.TryEnqueue(() => AppliquerSansRisque());
    FenetreApp.RetenirPosition = () => _fenetre.DispatcherQueue.TryEnqueue(RetenirPosition);
    FenetreApp.Redemarrer = Redemarrer;
    FenetreApp.Fermer = () => _fenetre.DispatcherQueue.TryEnqueue(FermerCommeLaCroix);
    FenetreApp.Reduire = () => _fenetre.DispatcherQueue.TryEnqueue(
      () => Natif.ShowWindow(_hwnd, Natif.SW_MINIMIZE));
    FenetreApp.CommencerDeplacement = () => _fenetre.DispatcherQueue.TryEnqueue(() =>
    {
      // Releasing capture and then sending a caption click makes Windows run its own title-bar
      // drag from a custom area of the page.
      Natif.ReleaseCapture();
      Natif.SendMessageW(_hwnd, Natif.WM_NCLBUTTONDOWN, Natif.HTCAPTION, nint.Zero);
    });

    // Any preference change reapplies everything; Appliquer compares against the last applied
    // values, so unchanged settings move nothing.
    _parametres.Modifies += () => _fenetre.DispatcherQueue.TryEnqueue(() => AppliquerSansRisque());

    _petitMode = new PetitMode(services, Afficher);

    // Réduire l'application n'envoie rien en soi : c'est la minimisation de sa fenêtre
    // qui fait apparaître le petit mode. La fenêtre n'emet ni évènement ni jeton pour
    // cela — état connu et interrogation régulière sont les deux seuls moyens.
    _surveillanceReduction = _fenetre.DispatcherQueue.CreateTimer();
    // With one-second polling, the small mode can appear up to a second after the window is
    // minimised.
    _surveillanceReduction.Interval = TimeSpan.FromSeconds(1);
    _surveillanceReduction.Tick += (_, _) =>
    {
      var reduite = Natif.IsIconic(_hwnd);
      if (reduite == _reduite) return;
      _reduite = reduite;
      if (reduite) _petitMode.Montrer(); else _petitMode.Cacher();
    };
    _surveillanceReduction.Start();
  }

  static string Id(DisplayArea d) => d.DisplayId.Value.ToString();

  /// <summary>Les écrans : <c>DisplayArea.FindAll</c> livre une liste, pas un tableau.</summary>
  static List<DisplayArea> TousLesEcrans()
  {
    var liste = new List<DisplayArea>();
    foreach (var d in DisplayArea.FindAll()) liste.Add(d);
    return liste;
  }

  /// <summary>
  /// <see cref="Appliquer"/> appelée depuis les services : une erreur est notée au journal
  /// au lieu de faire planter l'application.
  /// </summary>
  void AppliquerSansRisque(bool demarrage = false)
  {
    try { Appliquer(demarrage); }
    catch (Exception e) { Journal.Noter(e); }
  }

  /// <summary>Les écrans pour le choix, le principal en premier.</summary>
  IReadOnlyList<EcranInfo> ListerEcrans()
  {
    var principal = DisplayArea.Primary?.DisplayId.Value;
    return TousLesEcrans()
      .Select((d, i) => new EcranInfo(
        Id(d),
        T.F("Écran {0}", i + 1) + (d.DisplayId.Value == principal ? " " + T.X("(principal)") : "")
          + $" — {d.OuterBounds.Width} × {d.OuterBounds.Height}",
        d.DisplayId.Value == principal,
        d.OuterBounds.Width,
        d.OuterBounds.Height))
      .OrderByDescending(e => e.Principal)
      .ToList();
  }

  /// <summary>L'écran voulu, et le principal si celui-ci ne nous voit plus.</summary>
  DisplayArea EcranVoulu()
  {
    // A screen that is unplugged or was never chosen matches nothing, and the primary is used.
    var specifique = TousLesEcrans().FirstOrDefault(d => Id(d) == _parametres.EcranDemarrage);
    return specifique ?? DisplayArea.Primary;
  }

  /// <summary>La taille voulue, si les préférences la portent.</summary>
  static (int Larg, int Haut)? TailleVoulue(string? texte)
  {
    // Accepts "1920x1080", "1920X1080" or "1920×1080"; null, a single part, or three parts give
    // null, and so does anything under 640×480, such as "800x400".
    var morceaux = texte?.Split(['x', 'X', '×']);
    if (morceaux is not [var l, var h]) return null;
    if (!int.TryParse(l, out var larg) || !int.TryParse(h, out var haut)) return null;
    return larg >= 640 && haut >= 480 ? (larg, haut) : null;
  }

  /// <summary>
  /// Écran, mode d'affichage et taille, selon les préférences.
  /// </summary>
  void Appliquer(bool demarrage)
  {
    var app = _fenetre.AppWindow;
    // A changed screen choice counts as a first application, so the window moves to the newly
    // chosen screen.
    var premiereApplication = demarrage || _ecranApplique != _parametres.EcranDemarrage;
    var modeChange = _modeApplique != _parametres.ModeFenetre;
    var tailleChange = _tailleAppliquee != _parametres.TailleFenetre;
    // Recorded before anything is applied: if applying throws, the next call sees no change and
    // does not retry until a setting changes again.
    _ecranApplique = _parametres.EcranDemarrage;
    _modeApplique = _parametres.ModeFenetre;
    _tailleAppliquee = _parametres.TailleFenetre;

    // À la première application, c'est l'écran choisi qui compte ; ensuite, sur une
    // configuration à plusieurs écrans, la fenêtre reste là où elle est — sans quoi,
    // changer de mode d'affichage la ramènerait sur l'écran de démarrage.
    var ecran = premiereApplication
      ? EcranVoulu()
      : DisplayArea.GetFromWindowId(app.Id, DisplayAreaFallback.Nearest) ?? EcranVoulu();
    var zone = ecran.WorkArea;
    // True only when the window currently sits on another display than the target, so a window
    // already there is not recentred.
    var changeEcran = premiereApplication
      && DisplayArea.GetFromWindowId(app.Id, DisplayAreaFallback.Nearest)?.DisplayId.Value
         != ecran.DisplayId.Value;

    // Centre la fenêtre à la taille voulue, ramenée à la zone de travail de l'écran.
    void Dimensionner(bool forcer)
    {
      if (TailleVoulue(_parametres.TailleFenetre) is not (var larg, var haut)
        || !(forcer || tailleChange || modeChange)) return;
      // With a 1920×1040 work area at (0, 0), 2560×1440 becomes 1920×1040 at (0, 0), and 1280×720
      // is placed at (320, 160).
      larg = Math.Min(larg, zone.Width);
      haut = Math.Min(haut, zone.Height);
      app.MoveAndResize(new RectInt32(
        zone.X + (zone.Width - larg) / 2,
        zone.Y + (zone.Height - haut) / 2,
        larg,
        haut));
    }

    // These moves raise AppWindow.Changed; the flag makes SurChangement ignore them, and the
    // finally clears it even on the early returns.
    _deplacementInterne = true;
    try
    {
    if (_parametres.ModeFenetre == "plein-ecran")
    {
      // The window is first moved 40 pixels inside the target work area so that full screen takes
      // that display.
      if (demarrage || changeEcran) app.Move(new PointInt32(zone.X + 40, zone.Y + 40));
      app.SetPresenter(AppWindowPresenterKind.FullScreen);
      return;
    }
    else
    {
      // Border, resizing and always-on-top are set through the overlapped presenter only, so
      // leaving full screen switches back to it.
      if (app.Presenter.Kind != AppWindowPresenterKind.Overlapped)
        app.SetPresenter(AppWindowPresenterKind.Overlapped);
      if (app.Presenter is not OverlappedPresenter p) return;
      if (_parametres.ModeFenetre == "fenetre-sans-bordure")
      {
        // Keeps the resizable frame but drops the title bar.
        p.SetBorderAndTitleBar(true, false);
        p.IsResizable = true;
        p.IsMaximizable = true;
        if (p.State == OverlappedPresenterState.Maximized && (tailleChange || modeChange))
          p.Restore();
        if (TailleVoulue(_parametres.TailleFenetre) is not null
          && (demarrage || changeEcran || tailleChange || modeChange))
        {
          Dimensionner(true);
        }
        else if (demarrage || changeEcran)
        {
          if (p.State == OverlappedPresenterState.Maximized) p.Restore();
          // With no valid preferred size, the current size is kept, clamped to the new work area
          // and centred.
          var larg = Math.Min(app.Size.Width, zone.Width);
          var haut = Math.Min(app.Size.Height, zone.Height);
          app.MoveAndResize(new RectInt32(
            zone.X + (zone.Width - larg) / 2,
            zone.Y + (zone.Height - haut) / 2,
            larg,
            haut));
        }
      }
      else if (_parametres.ModeFenetre == "sans-bordure")
      {
        p.SetBorderAndTitleBar(false, false);
        p.IsResizable = false;
        p.IsMaximizable = false;
        // Covers the whole display, taskbar area included, and is reapplied on every call whatever
        // changed.
        app.MoveAndResize(ecran.OuterBounds);
      }
      else
      {
        p.SetBorderAndTitleBar(true, true);
        // Only a PositionFixe of exactly four values (x, y, width, height, as RetenirPosition
        // writes them) pins the window.
        var fixe = _parametres.Incruster && _parametres.IncrusterStatique
          && _parametres.PositionFixe is [_, _, _, _];
        // Une fenêtre incrustée à position fixe n'est ni redimensionnable ni agrandissable.
        p.IsResizable = !fixe;
        p.IsMaximizable = !fixe;
        if (fixe)
        {
          var pos = _parametres.PositionFixe!;
          // Applied on every call, whatever the change flags say.
          app.MoveAndResize(new RectInt32(pos[0], pos[1], pos[2], pos[3]));
        }
        else if (TailleVoulue(_parametres.TailleFenetre) is not null
          && (demarrage || changeEcran || tailleChange || modeChange))
        {
          // Restaurée d'abord : sinon MoveAndResize agirait sur une fenêtre agrandie,
          // et Restore l'y ramènerait de plus belle à la réouverture.
          if (p.State == OverlappedPresenterState.Maximized) p.Restore();
          Dimensionner(true);
        }
        else if (demarrage || changeEcran)
        {
          // Une fenêtre maximisée refuserait le déplacement : il faut la restaurer d'abord.
          if (p.State == OverlappedPresenterState.Maximized) p.Restore();
          var larg = Math.Min(app.Size.Width, zone.Width);
          var haut = Math.Min(app.Size.Height, zone.Height);
          app.MoveAndResize(new RectInt32(
            zone.X + (zone.Width - larg) / 2,
            zone.Y + (zone.Height - haut) / 2,
            larg,
            haut));
        }
      }

      p.IsAlwaysOnTop = _parametres.Incruster;
    }
    }
    finally { _deplacementInterne = false; }
  }

  /// <summary>
  /// Retient la géométrie actuelle de la fenêtre comme position fixe.
  /// </summary>
  void RetenirPosition()
  {
    var app = _fenetre.AppWindow;
    // The order x, y, width, height is the one Appliquer and SurChangement read back.
    _parametres.PositionFixe = [app.Position.X, app.Position.Y, app.Size.Width, app.Size.Height];
    _parametres.Enregistrer();
  }

  /// <summary>
  /// Réagit aux déplacements et redimensionnements de l'utilisateur, jamais aux nôtres.
  ///
  /// Le mode Incrusté, lui, re-fixe la géométrie à chaque bougé.
  /// </summary>
  void SurChangement(AppWindow sender, AppWindowChangedEventArgs e)
  {
    // In static overlay mode any drift from the fixed rectangle is undone, queued rather than done
    // inside the Changed handler.
    if (_deplacementInterne || (!e.DidPositionChange && !e.DidSizeChange)) return;
    if (_parametres.ModeFenetre == "fenetre" && _parametres.Incruster && _parametres.IncrusterStatique
      && _parametres.PositionFixe is [var fx, var fy, var fw, var fh])
    {
      if (sender.Position.X != fx || sender.Position.Y != fy
        || sender.Size.Width != fw || sender.Size.Height != fh)
        _fenetre.DispatcherQueue.TryEnqueue(() => AppliquerSansRisque());
    }
  }

  public static void Initialiser(Microsoft.UI.Xaml.Window fenetre, IServiceProvider services)
  {
    // A second call is ignored, so handlers and delegates are wired only once.
    if (Instance is null) Instance = new FenetreWindows(fenetre, services);
  }

  static bool LanceAuDemarrage =>
    Environment.GetCommandLineArgs().Contains("--demarrage", StringComparer.OrdinalIgnoreCase);

  void SurActivation(object sender, WindowActivatedEventArgs e)
  {
    // Only the first activation applies the preferences as a startup; later activations, such as
    // regaining focus, do nothing here.
    if (!_premiereActivation) return;
    _premiereActivation = false;

    // Lancée avec Windows, l'application démarre cachée dans la zone de notification.
    if (LanceAuDemarrage) _fenetre.DispatcherQueue.TryEnqueue(() => _fenetre.AppWindow.Hide());
    _fenetre.DispatcherQueue.TryEnqueue(() => AppliquerSansRisque(true));
  }

  /// <summary>
  /// La croix ferme pour de bon, ou repasse dans la zone de notification, selon le réglage.
  /// </summary>
  void SurFermeture(AppWindow sender, AppWindowClosingEventArgs e)
  {
    if (_quitter || !_parametres.FermerDansLaZone)
    {
      // Une mise à jour prête s'applique à la fermeture.
      JournalClics.EnvoyerALaFermeture();
      _misesAJour.AppliquerALaFermeture();
      Icone.Dispose();
      return;
    }
    // Cancelling keeps the process and the tray icon alive.
    e.Cancel = true;
    CacherDansLaZone(sender);
  }

  /// <summary>La croix dans sa barre de titre, selon le réglage.</summary>
  void FermerCommeLaCroix()
  {
    if (_parametres.FermerDansLaZone) CacherDansLaZone(_fenetre.AppWindow);
    else Quitter();
  }

  void CacherDansLaZone(AppWindow sender)
  {
    sender.Hide();
    // The balloon is shown only once ever; the flag is saved before it appears.
    if (!_parametres.BulleZoneVue)
    {
      _parametres.BulleZoneVue = true;
      _parametres.Enregistrer();
      Icone.Bulle(T.X("L'application reste ouverte"),
        T.X("Elle continue de surveiller League of Legends ici. Clic droit sur l'icône → Quitter pour la fermer."));
    }
  }

  public void Afficher()
  {
    _fenetre.DispatcherQueue.TryEnqueue(() =>
    {
      _fenetre.AppWindow.Show();
      // Show alone does not restore a minimised window, and SetForegroundWindow brings it in front
      // of other applications.
      if (Natif.IsIconic(_hwnd)) Natif.ShowWindow(_hwnd, Natif.SW_RESTORE);
      _fenetre.Activate();
      Natif.SetForegroundWindow(_hwnd);
    });
  }

  /// <summary>
  /// Relance l'application avec les mêmes arguments, puis quitte celle-ci.
  /// </summary>
  public void Redemarrer()
  {
    try
    {
      var cmd = Environment.ProcessPath ?? "";
      var args = string.Join(" ", Environment.GetCommandLineArgs()
        .Skip(1).Select(a => "\"" + a.Replace("\"", "") + "\""));
      // Three pings to localhost wait about two seconds so this instance can quit before the new
      // one starts; start takes its first quoted argument as the window title, so the program path
      // after it is what runs.
      Process.Start(new ProcessStartInfo("cmd.exe",
        $"/c ping -n 3 127.0.0.1 >nul & start \"\" \"{cmd}\" {args}")
      {
        CreateNoWindow = true,
        UseShellExecute = false,
        WindowStyle = ProcessWindowStyle.Hidden,
      });
    }
    catch (Exception e)
    {
      Journal.Noter(e, "Redémarrage de l'application");
      // If the new process cannot be launched, this instance stays open.
      return;
    }
    Quitter();
  }

  public void Quitter()
  {
    _fenetre.DispatcherQueue.TryEnqueue(() =>
    {
      // Raised inside the queued action before Quit, so a Closing that reaches SurFermeture
      // afterwards closes for real instead of hiding.
      _quitter = true;
      JournalClics.EnvoyerALaFermeture();
      _misesAJour.AppliquerALaFermeture();
      Icone.Dispose();
      Microsoft.Maui.Controls.Application.Current?.Quit();
    });
  }
}
