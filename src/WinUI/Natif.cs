/*
 * Declares the Win32 entry points and constants used for subclassing the app window, the
 * notification-area icon, its popup menu, and showing, focusing or dragging the window.
 * NOTIFYICONDATAW is filled by the caller and passed by reference to Shell_NotifyIconW. The
 * subclass delegate is handed to comctl32 and later removed with the same procedure and id. The
 * two word helpers cast through short, so a parameter whose low word is 0xFFFF reads as -1, not
 * 65535, keeping negative screen coordinates.
 */
using System.Runtime.InteropServices;

namespace garnevan.sydario.com.WinUI;

/// <summary>
/// Les appels Win32 de la fenêtre, de l'icône de notification et de l'activité (user32, shell32, comctl32).
/// </summary>
internal static class Natif
{
  /// <summary>
  /// The native side keeps only a function pointer, so the delegate instance passed to
  /// SetWindowSubclass must stay referenced until RemoveWindowSubclass, or the garbage collector
  /// may free it while Windows still calls it.
  /// </summary>
  public delegate nint SUBCLASSPROC(nint hWnd, uint msg, nint wParam, nint lParam, nuint idSubclass, nuint refData);

  /// <summary>
  /// Field order and the fixed string sizes must match the shell's structure, and cbSize carries
  /// the marshaled size, which the shell reads to decide which fields exist.
  /// </summary>
  [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
  public struct NOTIFYICONDATAW
  {
    public uint cbSize;
    public nint hWnd;
    public uint uID;
    public uint uFlags;
    public uint uCallbackMessage;
    public nint hIcon;
    /// <summary>
    /// ByValTStr counts UTF-16 characters including the terminator, so the tooltip keeps at most
    /// 127 characters and longer text is cut off.
    /// </summary>
    [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)] public string szTip;
    public uint dwState;
    public uint dwStateMask;
    [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)] public string szInfo;
    /// <summary>
    /// With NIM_SETVERSION this field holds NOTIFYICON_VERSION_4, which changes how tray events
    /// arrive in the callback message.
    /// </summary>
    public uint uVersion; // union avec uTimeout
    [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)] public string szInfoTitle;
    public uint dwInfoFlags;
    public Guid guidItem;
    public nint hBalloonIcon;
  }

  public struct POINT
  {
    public int X;
    public int Y;
  }

  const string User32 = "user32.dll", Shell32 = "shell32.dll", ComCtl32 = "comctl32.dll";

  [DllImport(User32, CharSet = CharSet.Unicode)] public static extern uint RegisterWindowMessageW(string message);
  [DllImport(User32, CharSet = CharSet.Unicode)] public static extern nint LoadImageW(nint hinst, string name, uint type, int cx, int cy, uint fuLoad);
  [DllImport(User32)] public static extern int GetSystemMetrics(int index);
  [DllImport(User32)] public static extern nint LoadIconW(nint hInstance, nint iconName);
  /// <summary>
  /// RemoveWindowSubclass finds the subclass by the same procedure and id pair given here.
  /// </summary>
  [DllImport(ComCtl32)] public static extern bool SetWindowSubclass(nint hWnd, SUBCLASSPROC proc, nuint idSubclass, nuint refData);
  [DllImport(ComCtl32)] public static extern bool RemoveWindowSubclass(nint hWnd, SUBCLASSPROC proc, nuint idSubclass);
  [DllImport(ComCtl32)] public static extern nint DefSubclassProc(nint hWnd, uint msg, nint wParam, nint lParam);
  [DllImport(Shell32, CharSet = CharSet.Unicode)] public static extern bool Shell_NotifyIconW(uint message, ref NOTIFYICONDATAW data);
  [DllImport(User32)] public static extern bool GetCursorPos(out POINT point);
  [DllImport(User32)] public static extern nint CreatePopupMenu();
  [DllImport(User32, CharSet = CharSet.Unicode)] public static extern bool AppendMenuW(nint menu, uint flags, nuint idNewItem, string? text);
  [DllImport(User32)] public static extern bool SetForegroundWindow(nint hWnd);
  [DllImport(User32)] public static extern uint TrackPopupMenuEx(nint menu, uint flags, int x, int y, nint hWnd, nint tpm);
  [DllImport(User32)] public static extern bool PostMessageW(nint hWnd, uint msg, nint wParam, nint lParam);
  [DllImport(User32)] public static extern bool DestroyMenu(nint menu);
  [DllImport(User32)] public static extern bool DestroyIcon(nint icon);
  [DllImport(User32)] public static extern bool ShowWindow(nint hWnd, int cmdShow);
  [DllImport(User32)] public static extern bool IsIconic(nint hWnd);
  [DllImport(User32)] public static extern bool ReleaseCapture();
  [DllImport(User32)] public static extern nint SendMessageW(nint hWnd, uint msg, nint wParam, nint lParam);
  [DllImport(User32)] public static extern nint GetForegroundWindow();
  [DllImport(User32)] public static extern uint GetWindowThreadProcessId(nint hWnd, out uint processId);

  /// <summary>Le mot bas d'un paramètre (LOWORD), signé : une coordonnée peut être négative.</summary>
  public static int MotBas(nint valeur) => (short)((long)valeur & 0xFFFF);

  /// <summary>Le mot haut d'un paramètre (HIWORD), signé.</summary>
  public static int MotHaut(nint valeur) => (short)(((long)valeur >> 16) & 0xFFFF);

  // Images et mesures du système.
  public const uint IMAGE_ICON = 1, LR_LOADFROMFILE = 0x10;
  public const int SM_CXSMICON = 49, SM_CYSMICON = 50;
  /// <summary>
  /// An integer resource id rather than a name: LoadIconW with a zero instance returns the stock
  /// application icon.
  /// </summary>
  public const nint IDI_APPLICATION = 32512;

  // L'icône de notification : drapeaux, messages et évènements.
  public const uint NIF_MESSAGE = 1, NIF_ICON = 2, NIF_TIP = 4, NIF_INFO = 0x10, NIF_SHOWTIP = 0x80;
  public const uint NIM_ADD = 0, NIM_MODIFY = 1, NIM_DELETE = 2, NIM_SETVERSION = 4, NOTIFYICON_VERSION_4 = 4, NIIF_INFO = 1;
  /// <summary>
  /// Under version 4 these event codes come in the low word of the callback's lParam, which MotBas
  /// extracts.
  /// </summary>
  public const uint WM_CONTEXTMENU = 0x7B, NIN_SELECT = 0x400, NIN_KEYSELECT = 0x401, NIN_BALLOONUSERCLICK = 0x405;

  // Les menus.
  public const uint MF_STRING = 0, MF_CHECKED = 8, MF_SEPARATOR = 0x800;
  /// <summary>
  /// TPM_RETURNCMD makes TrackPopupMenuEx return the chosen item id, or 0 when the menu is
  /// dismissed, instead of posting a command message.
  /// </summary>
  public const uint TPM_LEFTALIGN = 0, TPM_RIGHTBUTTON = 2, TPM_NONOTIFY = 0x80, TPM_RETURNCMD = 0x100;

  // La fenêtre.
  public const int SW_MINIMIZE = 6, SW_RESTORE = 9, HTCAPTION = 2;
  /// <summary>
  /// Sending WM_NCLBUTTONDOWN with HTCAPTION after ReleaseCapture lets the system drag the window
  /// as if its caption were grabbed.
  /// </summary>
  public const uint WM_NCLBUTTONDOWN = 0xA1;
}
