// Stand-in du serveur BRIBERIX : le flux en direct (GET flux, text/event-stream) que lit
// ApiBriberixHttp.OuvrirFlux. Chaque session ouverte y reçoit des lignes « data: {EvenementFlux} » :
// la présence quand un flux s'ouvre ou se ferme, puis ce que les domaines publient (Publier) quand
// le monde change pour les membres concernés. Le flux dure : il lâche le verrou du monde.
using System.Text.Json;
using System.Threading.Channels;
using garnevan.sydario.com.Services.Api;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Routing;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;

namespace ServeurBriberix;

public sealed partial class Monde
{
	/// <summary>Le verrou du monde : une requête à la fois (Serveur.cs).</summary>
	public readonly SemaphoreSlim Verrou = new(1);

	sealed record FluxOuvert(long Compte, string Jeton, Channel<EvenementFlux> File);
	readonly List<FluxOuvert> _flux = [];

	/// <summary>
	/// Envoie l'événement aux membres donnés (tous les connectés sans liste) qui écoutent le flux.
	/// À appeler d'une route, quand le monde change ; le flux d'une session fermée se termine.
	/// </summary>
	public void Publier(EvenementFlux e, IEnumerable<long>? membres = null)
	{
		var vises = membres?.ToHashSet();
		lock (_flux)
			foreach (var f in _flux)
				if (!Sessions.ContainsKey(f.Jeton)) f.File.Writer.TryComplete();
				else if (vises is null || vises.Contains(f.Compte)) f.File.Writer.TryWrite(e);
	}

	/// <summary>Les membres d'une équipe, à qui publier ce qui la touche.</summary>
	public IEnumerable<long> MembresDe(params long?[] equipes) =>
		equipes.OfType<long>().SelectMany(id => Equipes.FirstOrDefault(e => e.Id == id)?.Membres.Keys ?? Enumerable.Empty<long>());

	/// <summary>La présence sur l'application : comptes connectés, installations actives et ouvertes (5 dernières minutes).</summary>
	public PresenceApp Presence()
	{
		var recentes = Installations.Values.Where(i => i.Vu > DateTimeOffset.UtcNow.AddMinutes(-5)).ToList();
		return new PresenceApp(Sessions.Values.Where(s => s.ExpireLe > DateTimeOffset.UtcNow).Select(s => s.Compte).Distinct().Count(),
			recentes.Count(i => i.Actif), recentes.Count, DateTimeOffset.UtcNow);
	}

	void PublierPresence()
	{
		var p = Presence();
		Publier(new EvenementFlux("presence", "", "", Connectes: p.Connectes, Actifs: p.Actifs, Ouvertes: p.Ouvertes));
	}

	partial void RoutesFlux(RouteGroupBuilder g) => g.MapGet("flux", async (HttpContext h) =>
	{
		var moi = Qui(h);
		var ouvert = new FluxOuvert(moi.Id, h.Request.Headers.Authorization.ToString()[7..], Channel.CreateUnbounded<EvenementFlux>());
		lock (_flux) _flux.Add(ouvert);
		PublierPresence();
		h.Response.ContentType = "text/event-stream";
		using var fin = CancellationTokenSource.CreateLinkedTokenSource(h.RequestAborted, h.RequestServices.GetRequiredService<IHostApplicationLifetime>().ApplicationStopping);
		// Les autres requêtes passent pendant que le flux dure ; il reprend le verrou pour se fermer.
		Verrou.Release();
		try
		{
			await h.Response.Body.FlushAsync(fin.Token);
			await foreach (var e in ouvert.File.Reader.ReadAllAsync(fin.Token))
			{
				await h.Response.WriteAsync($"data: {JsonSerializer.Serialize(e, JsonSerializerOptions.Web)}\n\n", fin.Token);
				await h.Response.Body.FlushAsync(fin.Token);
			}
		}
		catch (OperationCanceledException) { }
		finally
		{
			await Verrou.WaitAsync();
			lock (_flux) _flux.Remove(ouvert);
			PublierPresence();
		}
	});
}
