using System.Runtime.InteropServices;
using garnevan.sydario.com.Services;

namespace garnevan.sydario.com.WinUI;

/// <summary>
/// Icône dans la zone de notification (systray) Windows, par l'API Win32 Shell_NotifyIcon.
/// </summary>
internal sealed class IconeNotification : IDisposable
{
  // Message propre à l'application (WM_APP + 1).
  const uint MessageIcone = 0x8001;
  /// <summary>
  /// Serves both as the tray icon's uID and as the subclass id.
  /// </summary>
  const uint Id = 1;

  // Commandes du menu.
  const uint CmdAccueil = 1;
  const uint CmdSite = 2;
  const uint CmdDemarrage = 3;
  const uint CmdQuitter = 4;

  readonly nint _fenetre;
  readonly string _infobulle;
  readonly nint _icone;
  /// <summary>
  /// The stock IDI_APPLICATION icon is shared and must not be destroyed; only an icon loaded from
  /// the file is.
  /// </summary>
  readonly bool _iconeAPartager;
  /// <summary>
  /// Explorer broadcasts this registered message when it recreates the taskbar; its value is only
  /// known at run time.
  /// </summary>
  readonly uint _barreRecreee = Natif.RegisterWindowMessageW("TaskbarCreated");
  readonly Natif.SUBCLASSPROC _procedure;
  bool _libere;

  public event Action? AccueilDemande;
  public event Action? SiteDemande;
  public event Action? DemarrageBascule;
  public event Action? QuitterDemande;

  /// <summary>Action lancée une seule fois au prochain clic sur la bulle.</summary>
  public Action? BulleCliquee { get; set; }

  /// <summary>Démarrage avec Windows actif ou non (coche du menu, relu à chaque ouverture).</summary>
  public Func<bool> DemarrageActif { get; set; } = () => false;

  public IconeNotification(nint fenetre, string infobulle)
  {
    _fenetre = fenetre;
    _infobulle = infobulle;

    var icoApp = Path.Combine(AppContext.BaseDirectory, "appicon.ico");
    // Loaded at the small-icon size; if the file is missing or fails to load, the stock icon is
    // used.
    _icone = File.Exists(icoApp)
      ? Natif.LoadImageW(
          nint.Zero,
          icoApp,
          Natif.IMAGE_ICON,
          Natif.GetSystemMetrics(Natif.SM_CXSMICON),
          Natif.GetSystemMetrics(Natif.SM_CYSMICON),
          Natif.LR_LOADFROMFILE)
      : nint.Zero;
    if (_icone == nint.Zero)
    {
      _icone = Natif.LoadIconW(nint.Zero, Natif.IDI_APPLICATION);
      _iconeAPartager = true;
    }

    // Kept in a field so the delegate is not collected while native code calls it, and so the same
    // instance is given to RemoveWindowSubclass.
    _procedure = Procedure;
    Natif.SetWindowSubclass(_fenetre, _procedure, Id, nuint.Zero);
    Ajouter();
  }

  Natif.NOTIFYICONDATAW Donnees(uint drapeaux) => new()
  {
    cbSize = (uint)Marshal.SizeOf<Natif.NOTIFYICONDATAW>(),
    hWnd = _fenetre,
    uID = Id,
    uFlags = drapeaux,
    uCallbackMessage = MessageIcone,
    hIcon = _icone,
    szTip = _infobulle,
    szInfo = "",
    szInfoTitle = "",
  };

  void Ajouter()
  {
    var d = Donnees(Natif.NIF_ICON | Natif.NIF_MESSAGE | Natif.NIF_TIP | Natif.NIF_SHOWTIP);
    Natif.Shell_NotifyIconW(Natif.NIM_ADD, ref d);
    // Version 4 puts the event in lParam's low word and the menu position in wParam, which
    // Procedure relies on; it is set again on every re-add.
    d.uVersion = Natif.NOTIFYICON_VERSION_4;
    Natif.Shell_NotifyIconW(Natif.NIM_SETVERSION, ref d);
  }

  public void Bulle(string titre, string message)
  {
    if (_libere) return;
    var d = Donnees(Natif.NIF_INFO);
    // The title and message fields hold 64 and 256 characters including the terminator, hence 63
    // and 255.
    d.szInfoTitle = Tronquer(titre, 63);
    d.szInfo = Tronquer(message, 255);
    d.dwInfoFlags = Natif.NIIF_INFO;
    Natif.Shell_NotifyIconW(Natif.NIM_MODIFY, ref d);
  }

  static string Tronquer(string texte, int max) => texte.Length <= max ? texte : texte[..max];

  nint Procedure(nint hWnd, uint msg, nint wParam, nint lParam, nuint idSubclass, nuint refData)
  {
    if (msg == MessageIcone)
    {
      var evenement = (uint)Natif.MotBas(lParam);
      switch (evenement)
      {
        case Natif.WM_CONTEXTMENU:
          AfficherMenu(Natif.MotBas(wParam), Natif.MotHaut(wParam));
          break;
        case Natif.NIN_SELECT or Natif.NIN_KEYSELECT:
          AccueilDemande?.Invoke();
          break;
        case Natif.NIN_BALLOONUSERCLICK:
          AccueilDemande?.Invoke();
          BulleCliquee?.Invoke();
          // Cleared after the call, so it runs for one balloon click only.
          BulleCliquee = null;
          break;
      }
      // Tray messages are consumed here; every other message goes to the default subclass
      // procedure.
      return nint.Zero;
    }
    // L'explorateur a recréé la barre des tâches (redémarrage, changement d'écran) :
    // l'icône disparaît sans prévenir et doit être remise.
    if (msg == _barreRecreee) Ajouter();
    return Natif.DefSubclassProc(hWnd, msg, wParam, lParam);
  }

  void AfficherMenu(int x, int y)
  {
    // Quand Windows ne transmet pas de position (menu déclenché au clavier), on prend
    // le curseur de la souris.
    if (x == 0 && y == 0 && Natif.GetCursorPos(out var pt)) { x = pt.X; y = pt.Y; }
    var menu = Natif.CreatePopupMenu();
    try
    {
      Natif.AppendMenuW(menu, Natif.MF_STRING, CmdAccueil, T.X("Ouvrir l'accueil"));
      Natif.AppendMenuW(menu, Natif.MF_STRING, CmdSite, T.X("Ouvrir le site"));
      Natif.AppendMenuW(menu, Natif.MF_SEPARATOR, 0, null);
      Natif.AppendMenuW(menu,
        Natif.MF_STRING | (DemarrageActif() ? Natif.MF_CHECKED : 0),
        CmdDemarrage,
        T.X("Démarrer avec Windows"));
      Natif.AppendMenuW(menu, Natif.MF_SEPARATOR, 0, null);
      Natif.AppendMenuW(menu, Natif.MF_STRING, CmdQuitter, T.X("Quitter"));

      // Exigence d'API : une fenêtre de premier plan doit être active pour que le menu
      // se ferme au clic hors de lui (documentation de TrackPopupMenu).
      Natif.SetForegroundWindow(_fenetre);
      // TPM_RETURNCMD returns the chosen id, or 0 when the menu is dismissed, which matches no
      // case; TPM_NONOTIFY sends no WM_COMMAND.
      var choix = Natif.TrackPopupMenuEx(menu,
        Natif.TPM_RIGHTBUTTON | Natif.TPM_RETURNCMD | Natif.TPM_NONOTIFY | Natif.TPM_LEFTALIGN,
        x, y, _fenetre, nint.Zero);
      // Refermeture incorrecte documentée : un message quelconque débloque le menu resté ouvert.
      Natif.PostMessageW(_fenetre, 0, nint.Zero, nint.Zero);

      switch (choix)
      {
        case CmdAccueil: AccueilDemande?.Invoke(); break;
        case CmdSite: SiteDemande?.Invoke(); break;
        case CmdDemarrage: DemarrageBascule?.Invoke(); break;
        case CmdQuitter: QuitterDemande?.Invoke(); break;
      }
    }
    finally
    {
      // Destroyed even when an event handler throws.
      Natif.DestroyMenu(menu);
    }
  }

  public void Dispose()
  {
    // Both the close path and Quitter call Dispose, so a second call does nothing.
    if (_libere) return;
    _libere = true;
    var d = Donnees(0);
    Natif.Shell_NotifyIconW(Natif.NIM_DELETE, ref d);
    Natif.RemoveWindowSubclass(_fenetre, _procedure, Id);
    if (!_iconeAPartager) Natif.DestroyIcon(_icone);
  }
}
