/*
 * Builds the MAUI Blazor app by registering a font, a Windows window-created hook and singleton
 * services, then building the container. After the build it resolves several services so they
 * exist at launch, starts watchers, and runs session initialisation and game data loading on the
 * thread pool without awaiting them. It then gives the navigation service a bridge delegate that
 * turns a destination into a URI through the API.
 */
using Microsoft.AspNetCore.Components.WebView.Maui;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Maui.LifecycleEvents;
using garnevan.sydario.com.Services;
using garnevan.sydario.com.Services.Api;
using garnevan.sydario.com.Services.Api.Simulation;
using garnevan.sydario.com.Services.Lcu;
using garnevan.sydario.com.Services.Messagerie;
using garnevan.sydario.com.WinUI;

namespace garnevan.sydario.com;

public static class MauiProgram
{
	public static Microsoft.Maui.Hosting.MauiApp CreateMauiApp()
	{
		var builder = Microsoft.Maui.Hosting.MauiApp.CreateBuilder();
		builder
			.UseMauiApp<App>()
			.ConfigureFonts(polices =>
			{
				polices.AddFont("OpenSans-Regular.ttf", "OpenSansRegular");
			})
			.ConfigureLifecycleEvents(evenements =>
			{
				evenements.AddWindows(windows =>
				{
					windows.OnWindowCreated(fenetre =>
					{
						// The hook only initialises the window when the platform application
						// already exposes its service provider; otherwise the window is left as
						// is.
						var services = Microsoft.Maui.IPlatformApplication.Current?.Services;
						if (services is not null)
						{
							FenetreWindows.Initialiser(fenetre, services);
						}
					});
				});
			});
		builder.Services.AddMauiBlazorWebView();
		// The factory runs on first resolution of Parametres, so loading settings and setting the
		// language happen then, not at registration.
		builder.Services.AddSingleton(_ =>
		{
			var parametres = Parametres.Charger();
			LangueApp.Initialiser(parametres);
			return parametres;
		});
		builder.Services.AddSingleton<NavigationSite>();
		builder.Services.AddSingleton<INotificateur, NotificateurWindows>();
		builder.Services.AddSingleton<SurveillantLol>();
		builder.Services.AddSingleton<AlertesLol>();
		builder.Services.AddSingleton<ActionsLcu>();
		builder.Services.AddSingleton<PartiesClient>();
		builder.Services.AddSingleton<ApiBriberixHttp>();
		builder.Services.AddSingleton<ApiBriberixSimulee>();
		// Interface callers get the mixed implementation, while the HTTP and simulated versions
		// stay resolvable by their own types.
		builder.Services.AddSingleton<IApiBriberix, ApiBriberixMixte>();
		builder.Services.AddSingleton<CoffreJetons>();
		builder.Services.AddSingleton<SessionBriberix>();
		builder.Services.AddSingleton<AssistanceAide>();
		builder.Services.AddSingleton<SurveillantDiffusions>();
		builder.Services.AddSingleton<GardeInvitations>();
		builder.Services.AddSingleton<SurveillantMissives>();
		builder.Services.AddSingleton<CoffreMessagerie>();
		builder.Services.AddSingleton<ApiGenea>();
		builder.Services.AddSingleton<CanevasEtat>();
		builder.Services.AddSingleton<SurveillantMatchs>();
		builder.Services.AddSingleton<MisesAJour>();
		builder.Services.AddSingleton<SignauxApp>();
		builder.Services.AddSingleton<DataDragon>();
		var app = builder.Build();
		// The repair and link registration steps are skipped whenever ProfilApp.Actif is true.
		if (!ProfilApp.Actif)
		{
			DemarrageWindows.Reparer();
			RaccourcisAldanix.Reparer();
			LiensApp.Enregistrer();
		}
		// The task is discarded, so its exceptions are not observed here and startup does not
		// wait.
		_ = Task.Run(() => app.Services.GetRequiredService<SessionBriberix>().InitialiserAsync());
		// Les éléments de base du jeu se chargent en fond ; rien ne les attend au démarrage.
		_ = Task.Run(() => app.Services.GetRequiredService<DataDragon>().ChargerAsync());
		app.Services.GetRequiredService<SurveillantDiffusions>().Demarrer();
		app.Services.GetRequiredService<SurveillantMissives>().Demarrer();
		// Resolved only to create the singleton at launch; no method is called.
		app.Services.GetRequiredService<CoffreMessagerie>();
		app.Services.GetRequiredService<SurveillantMatchs>().Demarrer();
		app.Services.GetRequiredService<MisesAJour>().Demarrer();
		app.Services.GetRequiredService<SignauxApp>().Demarrer();
		JournalClics.Demarrer(app.Services.GetRequiredService<IApiBriberix>(), app.Services.GetRequiredService<SessionBriberix>());
		var session = app.Services.GetRequiredService<SessionBriberix>();
		var api = app.Services.GetRequiredService<IApiBriberix>();
		// The delegate returns null when no user is set, when DomaineBientot("connexion") is true,
		// or when PontAsync throws ApiErreur; other exceptions reach the caller.
		app.Services.GetRequiredService<NavigationSite>().Pont = async vers =>
		{
			if (session.Moi is null || api.DomaineBientot("connexion"))
			{
				return null;
			}
			try
			{
				return new Uri((await api.PontAsync(vers)).Url);
			}
			catch (ApiErreur)
			{
				return null;
			}
		};
		// Resolved only so the singleton is created before the watcher starts.
		app.Services.GetRequiredService<AlertesLol>();
		app.Services.GetRequiredService<SurveillantLol>().Demarrer();
		app.Services.GetRequiredService<PartiesClient>().Demarrer();
		return app;
	}
}
