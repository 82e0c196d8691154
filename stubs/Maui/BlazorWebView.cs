// Stand-in pour Microsoft.AspNetCore.Components.WebView(.Maui) (la BlazorWebView de MAUI, non servie ici).
// Sans WebView2, la vue est servie à un navigateur : ASP.NET Core, sur 127.0.0.1, rend sa page hôte
// et ses composants racines en rendu interactif côté serveur, avec les services de l'application.
using System.Text.RegularExpressions;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.Hosting.Server;
using Microsoft.AspNetCore.Hosting.Server.Features;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.FileProviders;

namespace Microsoft.AspNetCore.Components.WebView
{
	public class BlazorWebViewInitializedEventArgs : EventArgs
	{
		public Microsoft.UI.Xaml.Controls.WebView2 WebView { get; } = new();
	}
}

namespace Microsoft.AspNetCore.Components.WebView.Maui
{
	public class RootComponent
	{
		public string? Selector { get; set; }
		public Type? ComponentType { get; set; }
	}

	public class BlazorWebView : Microsoft.Maui.Controls.View
	{
		public string? HostPage { get; set; }
		public List<RootComponent> RootComponents { get; } = [];

		/// <summary>Levé quand le WebView2 est prêt : ici au début du service, avec le stand-in du WebView2.</summary>
		public event EventHandler<BlazorWebViewInitializedEventArgs>? BlazorWebViewInitialized;

		/// <summary>La vue servie et sa page hôte, que rend <see cref="PageHote"/>.</summary>
		internal static BlazorWebView? Servie { get; private set; }
		internal string Page { get; private set; } = "";

		/// <summary>La première BlazorWebView d'une page, ou null.</summary>
		internal static BlazorWebView? Trouver(object? element) => element switch
		{
			BlazorWebView vue => vue,
			Microsoft.Maui.Controls.ContentPage page => Trouver(page.Content),
			Microsoft.Maui.Controls.Layout disposition => disposition.Children.Select(Trouver).FirstOrDefault(v => v is not null),
			_ => null,
		};

		/// <summary>
		/// Sert la page hôte (relative au dossier de l'application, comme sous MAUI) et ses fichiers,
		/// à l'adresse de --urls (http://127.0.0.1:5080 sans elle), jusqu'à l'arrêt du processus.
		/// </summary>
		internal async Task ServirAsync(WebApplication web, (int Largeur, int Hauteur) taille)
		{
			var chemin = Path.Combine(AppContext.BaseDirectory, HostPage ?? "wwwroot/index.html");
			// Le script de MAUI, que démarre la WebView2, devient celui du rendu serveur.
			Page = Regex.Replace(File.ReadAllText(chemin), @"_framework/blazor\.webview\.js""[^>]*", "_framework/blazor.web.js\"");
			Servie = this;
			if (string.IsNullOrEmpty(web.Configuration["urls"])) web.Urls.Add("http://127.0.0.1:5080");
			web.UseStaticFiles(new StaticFileOptions { FileProvider = new PhysicalFileProvider(Path.GetDirectoryName(chemin)!) });
			web.UseRouting();
			web.UseAntiforgery();
			web.MapStaticAssets();
			web.MapRazorComponents<PageHote>().AddInteractiveServerRenderMode()
				.AddAdditionalAssemblies([.. RootComponents.Select(r => r.ComponentType!.Assembly).Distinct()]);
			// Comme dans la WebView, toute adresse va au routeur de l'application (sa page « introuvable »).
			web.MapFallback(() => new Microsoft.AspNetCore.Http.HttpResults.RazorComponentResult<PageHote>());
			var initialisee = new BlazorWebViewInitializedEventArgs();
			initialisee.WebView.CoreWebView2.Taille = taille;
			BlazorWebViewInitialized?.Invoke(this, initialisee);
			web.Lifetime.ApplicationStarted.Register(() =>
			{
				foreach (var adresse in web.Services.GetRequiredService<IServer>().Features.Get<IServerAddressesFeature>()!.Addresses)
					Console.WriteLine($"Aldanix : {adresse}/");
			});
			await web.RunAsync();
		}
	}

	/// <summary>La page hôte, où chaque composant racine remplace le contenu de son élément (#id).</summary>
	sealed class PageHote : ComponentBase
	{
		protected override void BuildRenderTree(RenderTreeBuilder b)
		{
			var vue = BlazorWebView.Servie!;
			var page = vue.Page;
			var curseur = 0;
			foreach (var racine in vue.RootComponents)
			{
				var element = page.IndexOf($"id=\"{racine.Selector!.TrimStart('#')}\"", StringComparison.Ordinal);
				var debut = page.IndexOf('>', element) + 1;
				b.AddMarkupContent(0, page[curseur..debut]);
				b.OpenComponent(1, racine.ComponentType!);
				b.AddComponentRenderMode(new InteractiveServerRenderMode(prerender: false)); // la WebView ne prérend pas
				b.CloseComponent();
				curseur = page.IndexOf("</", debut, StringComparison.Ordinal);
			}
			b.AddMarkupContent(2, page[curseur..]);
		}
	}
}

namespace Microsoft.Extensions.DependencyInjection
{
	public static class BlazorWebViewServiceCollectionExtensions
	{
		public static IServiceCollection AddMauiBlazorWebView(this IServiceCollection services)
		{
			services.AddRazorComponents().AddInteractiveServerComponents();
			return services;
		}
	}
}
