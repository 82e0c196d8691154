// Stand-in du serveur BRIBERIX (l'API app.php du site, /api/app/v1/) : ASP.NET Core sur 127.0.0.1.
// Ses routes, méthodes et JSON sont ceux qu'envoie et lit ApiBriberixHttp ; il répond d'après un
// monde en mémoire (Monde), semé au démarrage, qui garde ce qu'on lui envoie. Ses erreurs ont la
// forme de celles du serveur : { "erreur": { "code", "message", "field" } }. Aucun paiement n'est
// jamais fait ici.
using System.Text.Json;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;

namespace ServeurBriberix;

/// <summary>Une erreur métier : le statut, le code, le message, le champ fautif et ce qui aide à choisir (details).</summary>
public sealed class Refus(string code, string message, int statut = 422, string? champ = null, object? details = null) : Exception(message)
{
	public object? Details { get; } = details;
	public string Code { get; } = code;
	public int Statut { get; } = statut;
	public string? Champ { get; } = champ;
}

/// <summary>Le serveur démarré : son adresse, son monde ; l'arrêter le ferme.</summary>
public sealed class Serveur : IAsyncDisposable
{
	public const string Prefixe = "/api/app/v1";

	readonly WebApplication _app;
	public Monde Monde { get; }
	public string Adresse { get; }

	Serveur(WebApplication app, Monde monde, string adresse) { _app = app; Monde = monde; Adresse = adresse; }

	/// <summary>Démarre le serveur à l'adresse donnée (« http://127.0.0.1:PORT »).</summary>
	public static async Task<Serveur> DemarrerAsync(string urls)
	{
		var b = WebApplication.CreateSlimBuilder();
		b.Logging.ClearProviders();
		b.WebHost.UseUrls(urls);
		b.Services.ConfigureHttpJsonOptions(o => o.SerializerOptions.PropertyNameCaseInsensitive = true);
		var app = b.Build();
		var monde = new Monde();
		// Une requête à la fois : le monde n'a qu'un fil (le flux en direct le lâche, Flux.cs).
		var verrou = monde.Verrou;
		app.Use(async (c, suite) =>
		{
			await verrou.WaitAsync();
			try { await suite(c); }
			catch (Refus r) { await Erreur(c, r.Statut, r.Code, r.Message, r.Champ, r.Details); }
			catch (BadHttpRequestException e) { await Erreur(c, 400, "requete_invalide", e.Message, null); }
			finally { verrou.Release(); }
			if (c.Response is { StatusCode: 404, HasStarted: false })
				await Erreur(c, 404, "route_inconnue", $"Route inconnue : {c.Request.Method} {c.Request.Path}", null);
		});
		monde.Routes(app.MapGroup(Prefixe));
		await app.StartAsync();
		return new Serveur(app, monde, app.Urls.First().TrimEnd('/') + Prefixe + "/");
	}

	static Task Erreur(HttpContext c, int statut, string code, string message, string? champ, object? details = null)
	{
		c.Response.StatusCode = statut;
		return c.Response.WriteAsJsonAsync(new { erreur = new { code, message, field = champ, details } });
	}

	public Task Fini => _app.WaitForShutdownAsync();

	public ValueTask DisposeAsync() => _app.DisposeAsync();
}
