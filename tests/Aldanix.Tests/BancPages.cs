using Bunit;
using garnevan.sydario.com.Services;
using garnevan.sydario.com.Services.Api;
using garnevan.sydario.com.Services.Api.Simulation;
using garnevan.sydario.com.Services.Lcu;
using garnevan.sydario.com.Services.Messagerie;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.DependencyInjection;

namespace garnevan.sydario.com.Tests;

/// <summary>
/// Le banc des pages : les services que MauiProgram enregistre, en mode démo, tout simulé (les notifications
/// de Windows notées), le compte démo connecté. Les classes dérivées vont dans la collection de PagesTests.
/// </summary>
public abstract class BancPages : BunitContext, IAsyncLifetime
{
	/// <summary>
	/// Records only the titles of notifications.
	/// </summary>
	protected sealed class Notes : List<string>, INotificateur
	{
		public void Afficher(string titre, string message, Uri? ouvrir = null) => Add(titre);
	}

	protected readonly Parametres Reglages = Environnement.ToutSimule();
	protected readonly Notes Notifications = [];
	protected static readonly TimeSpan Delai = TimeSpan.FromSeconds(20);

	protected SessionBriberix Session => Services.GetRequiredService<SessionBriberix>();
	protected IApiBriberix Api => Services.GetRequiredService<IApiBriberix>();
	protected NavigationManager Nav => Services.GetRequiredService<NavigationManager>();

	public virtual async Task InitializeAsync()
	{
		Services.AddSingleton(Reglages);
		Services.AddSingleton<INotificateur>(Notifications);
		Services.AddSingleton<NavigationSite>();
		Services.AddSingleton<SurveillantLol>();
		Services.AddSingleton<AlertesLol>();
		Services.AddSingleton<ActionsLcu>();
		Services.AddSingleton<PartiesClient>();
		Services.AddSingleton<ApiBriberixHttp>();
		Services.AddSingleton<ApiBriberixSimulee>();
		// The mixed API sends each domain to the HTTP or simulated client according to
		// Reglages.SourcesApi.
		Services.AddSingleton<IApiBriberix, ApiBriberixMixte>();
		Services.AddSingleton<CoffreJetons>();
		Services.AddSingleton<SessionBriberix>();
		Services.AddSingleton<AssistanceAide>();
		Services.AddSingleton<SurveillantDiffusions>();
		Services.AddSingleton<GardeInvitations>();
		Services.AddSingleton<SurveillantMissives>();
		Services.AddSingleton<CoffreMessagerie>();
		Services.AddSingleton<ApiGenea>();
		Services.AddSingleton<CanevasEtat>();
		Services.AddSingleton<SurveillantMatchs>();
		Services.AddSingleton<MisesAJour>();
		Services.AddSingleton<SignauxApp>();
		Services.AddSingleton<DataDragon>();
		// Loose mode makes JS calls that were not set up return defaults instead of failing the
		// render.
		JSInterop.Mode = JSRuntimeMode.Loose;
		// Comme au démarrage de l'application, sans compte gardé par un autre test, puis la connexion au seuil.
		var coffre = Services.GetRequiredService<CoffreJetons>();
		// ToList takes a copy first, so forgetting accounts doesn't change the sequence being
		// walked.
		foreach (var c in coffre.Comptes.ToList()) coffre.Oublier(c.Id);
		// The session starts empty, as at startup, and only then opens with the account from
		// Connexion.
		await Session.InitialiserAsync();
		Session.Ouvrir(await Api.ConnexionAsync(Connexion));
	}

	/// <summary>Le compte qui entre au seuil : le compte démo, dans le monde simulé.</summary>
	protected virtual DemandeConnexion Connexion => new("demo@sydario.com", "secret", "7j", new Appareil("1", "test"));

	public virtual Task DisposeAsync() => Task.CompletedTask;
}

/// <summary>
/// Les gestes sur une page, attendus jusqu'au bout de leur traitement : les gestes sans attente de bUnit
/// partent sans attendre quand le répartiteur de la page est occupé, et la page n'a pas encore changé après.
/// </summary>
static class Gestes
{
	/// <summary>
	/// Each gesture goes through InvokeAsync, so the returned task ends only once the page has
	/// handled it.
	/// </summary>
	public static Task Saisir<T>(this IRenderedComponent<T> cut, string selecteur, object valeur) where T : IComponent
		=> cut.InvokeAsync(() => cut.Find(selecteur).ChangeAsync(new ChangeEventArgs { Value = valeur }));

	public static Task Cliquer<T>(this IRenderedComponent<T> cut, string selecteur) where T : IComponent
		=> cut.InvokeAsync(() => cut.Find(selecteur).ClickAsync(new()));

	public static Task Envoyer<T>(this IRenderedComponent<T> cut, string selecteur = "form") where T : IComponent
		=> cut.InvokeAsync(() => cut.Find(selecteur).SubmitAsync());
}
