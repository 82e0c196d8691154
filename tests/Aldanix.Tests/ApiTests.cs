/*
 * Tests the HTTP client against a small local server, and checks how the mixed client routes each
 * domain. ServeurApi starts a minimal ASP.NET app on Environnement.PortApi, records every request
 * as one line in Recus, and answers from a fixed table. ApiTests reads those lines to check the
 * method, route, bearer token, If-None-Match header and body that the client sent. The collection
 * attribute places these tests with the ServeurLance ones, so xUnit does not run them in parallel
 * with those.
 */
using garnevan.sydario.com.Services;
using garnevan.sydario.com.Services.Api;
using garnevan.sydario.com.Services.Api.Simulation;
using garnevan.sydario.com.Services.Lcu;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Logging;

namespace garnevan.sydario.com.Tests;

/// <summary>Le serveur BRIBERIX des tests, à l'adresse que donne le réglage ALDANIX_API.</summary>
public sealed class ServeurApi : IAsyncLifetime
{
	/// <summary>
	/// Each entry reads "METHOD route authorization if-none-match body"; the list is locked on
	/// write because requests can arrive concurrently.
	/// </summary>
	public readonly List<string> Recus = [];
	WebApplication _app = null!;

	public async Task InitializeAsync()
	{
		// The slim builder with logging providers cleared keeps the test output free of server
		// logs.
		var b = WebApplication.CreateSlimBuilder();
		b.Logging.ClearProviders();
		b.WebHost.UseUrls($"http://127.0.0.1:{Environnement.PortApi}");
		_app = b.Build();
		// A single terminal handler answers every path.
		_app.Run(Repondre);
		await _app.StartAsync();
	}

	public Task DisposeAsync() => _app.DisposeAsync().AsTask();

	async Task Repondre(HttpContext c)
	{
		// Expects every path to start with /api/app/v1/, and keeps only what follows it.
		var route = c.Request.Path.Value!["/api/app/v1/".Length..];
		var corps = await new StreamReader(c.Request.Body).ReadToEndAsync();
		// Empty fields leave their spaces in place. A POST with no If-None-Match therefore has two
		// spaces before its body, while Trim drops only the trailing spaces of a bare GET.
		lock (Recus) Recus.Add($"{c.Request.Method} {route} {c.Request.Headers.Authorization} {c.Request.Headers.IfNoneMatch} {corps}".Trim());
		switch (c.Request.Method, route)
		{
			// This case must come before the plain documents case, or a request carrying the
			// matching ETag would get the full body instead of 304.
			case ("GET", "documents") when c.Request.Headers.IfNoneMatch == "\"v1\"":
				c.Response.StatusCode = 304;
				break;
			case ("GET", "documents"):
				c.Response.Headers.ETag = "\"v1\"";
				await c.Response.WriteAsync("""[{"doc":"reglements","version":"3.0","titre":"Règlements","signe":true}]""");
				break;
			case ("POST", "equipes"):
				c.Response.StatusCode = 409;
				await c.Response.WriteAsync("""{"erreur":{"code":"nom_pris","message":"Une équipe porte déjà ce nom.","field":"nom"}}""");
				break;
			default:
				// Any other route gets 204 with no body.
				c.Response.StatusCode = 204;
				break;
		}
	}
}

[Collection(nameof(ServeurLance))]
public class ApiTests(ServeurApi serveur) : IClassFixture<ServeurApi>
{
	[Fact]
	public async Task Le_client_http_lit_ecrit_et_rend_l_erreur_du_serveur()
	{
		// Jeton is sent as the Bearer value, visible in the recorded lines.
		var http = new ApiBriberixHttp { Jeton = "j1" };

		var docs = await http.DocumentsAsync();
		await http.AnnoncerEquipeAsync(7, "annonce", "Salut");
		var e = await Assert.ThrowsAsync<ApiErreur>(() => http.CreerEquipeAsync(new NouvelleEquipe("Hiboux", "HIB", "")));

		Assert.Equal(("reglements", "3.0", true), (docs[0].Doc, docs[0].Version, docs[0].Signe));
		Assert.Contains("GET documents Bearer j1", serveur.Recus);
		Assert.Contains("""POST equipes/7/annonces Bearer j1  {"sorte":"annonce","texte":"Salut"}""", serveur.Recus);
		// The 409 body's error object maps to Code, Champ and Message, and the HTTP status maps to
		// Statut.
		Assert.Equal((409, "nom_pris", "nom", "Une équipe porte déjà ce nom."), (e.Statut, e.Code, e.Champ, e.Message));
	}

	[Fact]
	public async Task Une_lecture_en_cache_se_revalide_et_le_304_rend_la_copie()
	{
		var http = new ApiBriberixHttp { Jeton = "j2" };
		// CompteCache is static, so setting it turns on caching for every client; the finally
		// resets it so other tests are not affected.
		ApiBriberixHttp.CompteCache = 42;
		try
		{
			var premiere = await http.DocumentsAsync();
			// ForcerReseau sends the second read to the network despite the cache, carrying the
			// stored ETag; the 304 reply then yields the cached copy, equal to the first.
			using (ApiBriberixHttp.ForcerReseau())
			{
				var seconde = await http.DocumentsAsync();
				Assert.Equal(premiere, seconde);
			}
			// The recorded line shows the quoted ETag "v1" sent back in If-None-Match.
			Assert.Contains("GET documents Bearer j2 \"v1\"", serveur.Recus);
		}
		finally { ApiBriberixHttp.CompteCache = null; }
	}

	[Fact]
	public async Task Le_mixte_envoie_chaque_domaine_a_sa_source()
	{
		var demo = Environnement.ToutSimule();
		// Everything stays simulated except documents, which are routed to the server.
		demo.SourcesApi[DomainesApi.Documents] = DomainesApi.Serveur;
		var api = Environnement.Api(demo);
		await api.ConnexionAsync(new DemandeConnexion("demo@sydario.com", "secret", "7j", new Appareil("1", "test")));

		Assert.True(api.EstSimulee);
		Assert.Contains((await api.EquipesAsync(null, null)).Elements, e => e.Nom == "Les Hiboux");
		var avant = serveur.Recus.Count;
		await api.DocumentsAsync();
		// The first line recorded after the read is the documents call with no Authorization
		// value, because the demo login never reached this server.
		Assert.Equal("GET documents", serveur.Recus[avant]);

		// The same source map on fresh settings is not treated as simulated.
		var horsDemo = Environnement.Api(new Parametres { SourcesApi = demo.SourcesApi });
		Assert.False(horsDemo.EstSimulee);
		var e = await Assert.ThrowsAsync<ApiErreur>(() => horsDemo.CreerOrganisationAsync("Ordre", "ORD", ""));
		// Organisation creation fails with the ApiBientot code in this setup.
		Assert.Equal(ApiBientot.Code, e.Code);
	}
}
