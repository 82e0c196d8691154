// Stand-in pour Microsoft.Maui.Controls (MAUI n'est pas servi ici) : l'application, ses fenêtres,
// ses pages et les vues qu'elles tiennent, sans dessin natif. Seule la BlazorWebView d'une page est
// servie (BlazorWebView.cs) ; la WebView garde seulement son adresse.
using System.Xml.Linq;

namespace Microsoft.Maui.Controls
{
	public abstract class VisualElement
	{
		public bool IsVisible { get; set; } = true;
		public Style? Style { get; set; }
	}

	public abstract class View : VisualElement { }

	public abstract class Layout : View
	{
		public List<View> Children { get; } = [];
		public Thickness Padding { get; set; }
	}

	public class HorizontalStackLayout : Layout
	{
		public double Spacing { get; set; }
	}

	public readonly record struct Thickness(double Horizontal, double Vertical);

	public readonly record struct GridLength(double Value)
	{
		public static GridLength Auto { get; } = new(-1);
		public static GridLength Star { get; } = new(1);
	}

	public class RowDefinition(GridLength height)
	{
		public GridLength Height { get; set; } = height;
	}

	public class Grid : Layout
	{
		public List<RowDefinition> RowDefinitions { get; } = [];
		public static void SetRow(View vue, int rangee) { }
	}

	public class Button : View
	{
		public string? Text { get; set; }
		public event EventHandler? Clicked;
	}

	public abstract class WebViewSource { }

	public class UrlWebViewSource : WebViewSource
	{
		public string? Url { get; set; }
	}

	public class WebNavigatingEventArgs(string url) : EventArgs
	{
		public string Url { get; } = url;
		public bool Cancel { get; set; }
	}

	public class WebNavigatedEventArgs(string url) : EventArgs
	{
		public string Url { get; } = url;
	}

	/// <summary>Sans moteur web natif ici, la WebView garde son adresse et ne navigue pas.</summary>
	public class WebView : View
	{
		public WebViewSource? Source { get; set; }
		public event EventHandler<WebNavigatingEventArgs>? Navigating;
		public event EventHandler<WebNavigatedEventArgs>? Navigated;
	}

	public class Page : VisualElement
	{
		public string? Title { get; set; }
	}

	public class ContentPage : Page
	{
		public View? Content { get; set; }
	}

	public class Window
	{
		public Window() { }
		public Window(Page page) => Page = page;
		public Page? Page { get; set; }
		public string? Title { get; set; }
		public double Width { get; set; }
		public double Height { get; set; }
		public double MinimumWidth { get; set; }
		public double MinimumHeight { get; set; }
	}

	public class Style(Type targetType)
	{
		public Type TargetType { get; } = targetType;
	}

	public class ResourceDictionary : Dictionary<string, object> { }

	public class Application : IApplication
	{
		public static Application? Current { get; set; }
		public Application() => Current = this;
		public ResourceDictionary Resources { get; set; } = [];

		protected virtual Window CreateWindow(IActivationState? activationState) => throw new NotImplementedException();
		Window IApplication.CreateWindow(IActivationState? activationState) => CreateWindow(activationState);

		/// <summary>Quitter l'application : sur Windows, MAUI met fin au processus.</summary>
		public void Quit() => Environment.Exit(0);
	}
}

namespace Microsoft.Maui.Controls.Xaml
{
	public static class Extensions
	{
		/// <summary>
		/// Charge le XAML d'une classe, incorporé à son assemblage sous le nom complet de la classe
		/// suivi de « .xaml » : ici seulement les styles nommés des ressources d'une application,
		/// les contrôles natifs n'étant pas dessinés.
		/// </summary>
		public static TXaml LoadFromXaml<TXaml>(this TXaml vue, Type typeAppelant)
		{
			using var flux = typeAppelant.Assembly.GetManifestResourceStream(typeAppelant.FullName + ".xaml");
			if (flux is null || vue is not Application application) return vue;
			XNamespace x = "http://schemas.microsoft.com/winfx/2009/xaml";
			foreach (var style in XDocument.Load(flux).Descendants().Where(e => e.Name.LocalName == "Style"))
			{
				if (style.Attribute(x + "Key")?.Value is { } cle)
					application.Resources[cle] = new Style(
						typeof(Application).Assembly.GetType("Microsoft.Maui.Controls." + style.Attribute("TargetType")?.Value) ?? typeof(View));
			}
			return vue;
		}
	}
}
