// Stand-in pour le Windows App SDK (Microsoft.UI.*) : la fenêtre WinUI et ce que FenetreWindows
// en appelle. Ces types n'existent que sur Windows ; ici rien ne les crée ni ne les déclenche.
using Windows.Graphics;

namespace Microsoft.UI
{
	public readonly record struct WindowId(ulong Value);
	public readonly record struct DisplayId(ulong Value);
}

namespace Microsoft.UI.Xaml
{
	public class Application
	{
		public event EventHandler<UnhandledExceptionEventArgs>? UnhandledException;

		/// <summary>Lance l'application WinUI : ici, seulement sa création.</summary>
		public static void Start(Action<ApplicationInitializationCallbackParams> rappel) => rappel(new());
	}

	public sealed class ApplicationInitializationCallbackParams { }

	public sealed class UnhandledExceptionEventArgs(Exception exception) : EventArgs
	{
		public Exception Exception { get; } = exception;
	}

	public sealed class WindowActivatedEventArgs : EventArgs { }

	public delegate void RoutedEventHandler(object sender, RoutedEventArgs e);
	public class RoutedEventArgs : EventArgs { }

	public class Window
	{
		public object? Content { get; set; }
		public Windowing.AppWindow AppWindow { get; } = new();
		public Dispatching.DispatcherQueue DispatcherQueue { get; } = new();
		public event Action<object, WindowActivatedEventArgs>? Activated;
		public void Activate() { }
	}
}

namespace Microsoft.UI.Xaml.Controls
{
	public class Button
	{
		public object? Content { get; set; }
		public event RoutedEventHandler? Click;
	}

	/// <summary>Le contrôle WebView2 de WinUI, que la BlazorWebView de MAUI tient sous Windows.</summary>
	public class WebView2
	{
		public Microsoft.Web.WebView2.Core.CoreWebView2 CoreWebView2 { get; } = new();
	}
}

namespace Microsoft.UI.Xaml.Input { internal static class EspaceDeNoms { } }
namespace Microsoft.UI.Input { internal static class EspaceDeNoms { } }

namespace Microsoft.UI.Dispatching
{
	public class DispatcherQueue
	{
		/// <summary>
		/// Runs the handler at once on the calling thread and returns true, unlike WinUI, which
		/// queues it to run later on the dispatcher's thread.
		/// </summary>
		public bool TryEnqueue(Action handler) { handler(); return true; }
		public DispatcherQueueTimer CreateTimer() => new();
	}

	public class DispatcherQueueTimer
	{
		public TimeSpan Interval { get; set; }
		public event Action<DispatcherQueueTimer, object?>? Tick;
		/// <summary>
		/// Start arms no timer here, so Tick is never raised, unlike WinUI, which raises it every
		/// Interval.
		/// </summary>
		public void Start() { }
	}
}

namespace Microsoft.UI.Windowing
{
	public enum AppWindowPresenterKind { Default, CompactOverlay, FullScreen, Overlapped }
	public enum OverlappedPresenterState { Maximized, Minimized, Restored }
	public enum DisplayAreaFallback { None, Primary, Nearest }

	public class AppWindowPresenter
	{
		public AppWindowPresenterKind Kind { get; protected init; }
	}

	public class OverlappedPresenter : AppWindowPresenter
	{
		public OverlappedPresenter() => Kind = AppWindowPresenterKind.Overlapped;
		public bool IsResizable { get; set; } = true;
		public bool IsMaximizable { get; set; } = true;
		public bool IsAlwaysOnTop { get; set; }
		public OverlappedPresenterState State { get; private set; } = OverlappedPresenterState.Restored;
		public void SetBorderAndTitleBar(bool hasBorder, bool hasTitleBar) { }
		public void Restore() => State = OverlappedPresenterState.Restored;
	}

	public sealed class AppWindowClosingEventArgs : EventArgs
	{
		public bool Cancel { get; set; }
	}

	public sealed class AppWindowChangedEventArgs : EventArgs
	{
		public bool DidPositionChange { get; init; }
		public bool DidSizeChange { get; init; }
	}

	public class AppWindow
	{
		public Microsoft.UI.WindowId Id { get; } = new(1);
		public AppWindowPresenter Presenter { get; private set; } = new OverlappedPresenter();
		public SizeInt32 Size { get; private set; }
		public PointInt32 Position { get; private set; }
		public event Action<AppWindow, AppWindowClosingEventArgs>? Closing;
		public event Action<AppWindow, AppWindowChangedEventArgs>? Changed;

		public void SetPresenter(AppWindowPresenterKind kind) { }
		public void Move(PointInt32 position) => Position = position;
		public void MoveAndResize(RectInt32 rect) { Position = new(rect.X, rect.Y); Size = new(rect.Width, rect.Height); }
		public bool IsShownInSwitchers { get; set; } = true;
		public void Show() { }
		public void Show(bool activateWindow) { }
		public void Hide() { }
	}

	public class DisplayArea
	{
		public Microsoft.UI.DisplayId DisplayId { get; init; }
		public RectInt32 OuterBounds { get; init; }
		public RectInt32 WorkArea { get; init; }
		/// <summary>
		/// Primary, FindAll and GetFromWindowId give null or an empty list in this stub, whereas
		/// WinUI reports the attached displays.
		/// </summary>
		public static DisplayArea? Primary => null;
		public static IReadOnlyList<DisplayArea> FindAll() => [];
		public static DisplayArea? GetFromWindowId(Microsoft.UI.WindowId id, DisplayAreaFallback fallback) => null;
	}
}
