// Stand-in pour Microsoft.Maui.Hosting, Microsoft.Maui.Controls.Hosting et Microsoft.Maui.LifecycleEvents
// (MAUI n'est pas servi ici) : un MauiAppBuilder dont Services est une vraie IServiceCollection
// et dont Build() donne le vrai IServiceProvider. Ce sont ceux de l'hôte web qui sert la BlazorWebView
// (BlazorWebView.cs) : un [Inject] reçoit le singleton même que l'application a démarré.
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;

namespace Microsoft.Maui
{
	public interface IActivationState { }

	public interface IPlatformApplication
	{
		static IPlatformApplication? Current { get; set; }
		IServiceProvider Services { get; }
	}

	/// <summary>L'application MAUI vue de sa tête de plateforme : elle crée sa fenêtre.</summary>
	public interface IApplication
	{
		Controls.Window CreateWindow(IActivationState? activationState);
	}

	/// <summary>Base de l'application WinUI de MAUI.</summary>
	public abstract class MauiWinUIApplication : Microsoft.UI.Xaml.Application
	{
		protected abstract Microsoft.Maui.Hosting.MauiApp CreateMauiApp();
	}
}

namespace Microsoft.Maui.Hosting
{
	public sealed class MauiApp
	{
		readonly WebApplication _web;
		internal MauiApp(WebApplication web) => _web = web;
		public IServiceProvider Services => _web.Services;
		public static MauiAppBuilder CreateBuilder() => new();

		/// <summary>
		/// Propre au stand-in, pour stubs/Hote : ce que font les gestionnaires natifs quand la fenêtre
		/// s'ouvre, ici servir la BlazorWebView de sa page jusqu'à l'arrêt du processus.
		/// </summary>
		public Task HebergerAsync(Controls.Window fenetre) =>
			(Microsoft.AspNetCore.Components.WebView.Maui.BlazorWebView.Trouver(fenetre.Page)
				?? throw new InvalidOperationException("La page de la fenêtre ne tient aucune BlazorWebView.")).ServirAsync(_web, ((int)fenetre.Width, (int)fenetre.Height));
	}

	public sealed class MauiAppBuilder
	{
		readonly WebApplicationBuilder _web = WebApplication.CreateBuilder(new WebApplicationOptions
		{
			Args = Environment.GetCommandLineArgs()[1..],
			ContentRootPath = AppContext.BaseDirectory,
		});

		internal MauiAppBuilder()
		{
			_web.Logging.SetMinimumLevel(LogLevel.Warning);
			// Les fichiers du cadre (_framework/blazor.web.js) là où la construction les a laissés.
			_web.WebHost.UseStaticWebAssets();
			// Comme MAUI : les services ne sont pas validés à la construction.
			_web.Host.UseDefaultServiceProvider(o => o.ValidateScopes = o.ValidateOnBuild = false);
		}

		public IServiceCollection Services => _web.Services;
		public MauiApp Build() => new(_web.Build());
	}

	public interface IFontCollection
	{
		IFontCollection AddFont(string nomFichier, string? alias = null);
	}

	public static class FontsMauiAppBuilderExtensions
	{
		sealed class Polices : IFontCollection
		{
			public IFontCollection AddFont(string nomFichier, string? alias = null) => this;
		}

		/// <summary>Les polices ne servent qu'aux contrôles natifs, que le stand-in ne dessine pas.</summary>
		public static MauiAppBuilder ConfigureFonts(this MauiAppBuilder builder, Action<IFontCollection> configurer)
		{
			configurer(new Polices());
			return builder;
		}
	}
}

namespace Microsoft.Maui.Controls.Hosting
{
	public static class AppHostBuilderExtensions
	{
		public static Microsoft.Maui.Hosting.MauiAppBuilder UseMauiApp<TApp>(this Microsoft.Maui.Hosting.MauiAppBuilder builder) where TApp : Application
		{
			builder.Services.AddSingleton<TApp>();
			builder.Services.AddSingleton<IApplication>(s => s.GetRequiredService<TApp>());
			return builder;
		}
	}
}

namespace Microsoft.Maui.LifecycleEvents
{
	public interface ILifecycleBuilder { }
	public interface IWindowsLifecycleBuilder
	{
		IWindowsLifecycleBuilder OnWindowCreated(Action<Microsoft.UI.Xaml.Window> action);
	}

	/// <summary>
	/// Les évènements de cycle de vie de Windows sont notés, mais ce stand-in ne les déclenche
	/// jamais : cette machine n'est pas Windows.
	/// </summary>
	public static class LifecycleExtensions
	{
		sealed class Cycle : ILifecycleBuilder, IWindowsLifecycleBuilder
		{
			public IWindowsLifecycleBuilder OnWindowCreated(Action<Microsoft.UI.Xaml.Window> action) => this;
		}

		public static Microsoft.Maui.Hosting.MauiAppBuilder ConfigureLifecycleEvents(this Microsoft.Maui.Hosting.MauiAppBuilder builder, Action<ILifecycleBuilder> configurer)
		{
			configurer(new Cycle());
			return builder;
		}

		public static ILifecycleBuilder AddWindows(this ILifecycleBuilder builder, Action<IWindowsLifecycleBuilder> configurer)
		{
			configurer((IWindowsLifecycleBuilder)builder);
			return builder;
		}
	}
}
