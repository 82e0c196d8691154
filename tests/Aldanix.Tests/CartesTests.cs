/*
 * Tests the quick card game in two ways. The first renders the PartieRapideCartes component under
 * bUnit, with a proxied API and scripted JS interop. The second runs the partie-cartes.js engine
 * directly under node. The component test holds back the engine's end-of-turn answer while two
 * clicks are pending, then checks that the finished game is recorded once. The engine test plays a
 * short scripted opening and compares the JSON views before and after refused moves.
 */
using System.Diagnostics;
using System.Reflection;
using System.Text.Json.Nodes;
using Bunit;
using garnevan.sydario.com.Components.Grimoire;
using garnevan.sydario.com.Services;
using garnevan.sydario.com.Services.Api;
using Microsoft.Extensions.DependencyInjection;

namespace garnevan.sydario.com.Tests;

/// <summary>La partie rapide de cartes : son moteur (partie-cartes.js, par node) et le composant qui le joue.</summary>
public class CartesTests
{
	/// <summary>Le serveur des cartes de ce test : catalogue, decks et bilan ; il retient les parties notées.</summary>
	public class ApiCartes : DispatchProxy
	{
		/// <summary>
		/// Each NoterPartieCartesAsync call appends its arguments, so the test can see how many
		/// times a game end was recorded.
		/// </summary>
		public readonly List<(string Adversaire, bool Gagne, int Tours)> Notees = [];

		/// <summary>
		/// DispatchProxy routes every IApiBriberix call here by method name; the arguments are
		/// unboxed in order as opponent, won and turns.
		/// </summary>
		protected override object? Invoke(MethodInfo? methode, object?[]? a) => methode!.Name switch
		{
			"CatalogueCartesAsync" => Task.FromResult(JsonNode.Parse("""{"cartes":[{"id":1,"nom":"Garen","cout":1}]}""")!.AsObject()),
			"DeckCartesAsync" => Task.FromResult(new DeckCartes(null!, [1, 1], "hasard", [])),
			"BilanCartesAsync" => Task.FromResult(new BilanCartes(0, 0, null!)),
			"NoterPartieCartesAsync" => Noter((string)a![0]!, (bool)a[1]!, (int)a[2]!),
			_ => null, // l'abonnement aux évènements
		};

		Task<BilanCartes> Noter(string adversaire, bool gagne, int tours)
		{
			Notees.Add((adversaire, gagne, tours));
			// The returned tally's first value is the number of games recorded so far.
			return Task.FromResult(new BilanCartes(Notees.Count, 1, null!));
		}
	}

	/// <summary>
	/// With fin set, the opponent's nexus is 0, the game is over and player 0 wins, which the
	/// component shows as a victory; numero 4 is the turn count that ends up recorded.
	/// </summary>
	static string Vue(bool fin) =>
		$$"""{"joueurs":[{"nom":"Moi","nexus":20,"deck":1,"or":1,"orMax":1,"main":[],"plateau":[]},{"nom":"Lui","nexus":{{(fin ? 0 : 20)}},"deck":1,"main":1,"plateau":[]}],"tour":0,"fin":{{(fin ? "true" : "false")}},"gagnant":{{(fin ? "0" : "null")}},"numero":4,"erreur":null,"log":[]}""";

	[Fact]
	public async Task La_fin_d_une_partie_est_notee_une_seule_fois()
	{
		var api = DispatchProxy.Create<IApiBriberix, ApiCartes>();
		var p = new Parametres();
		using var ctx = new BunitContext();
		ctx.JSInterop.Mode = JSRuntimeMode.Loose;
		// The session is built over the same proxy with SansNotification, so the component
		// resolves both from the container.
		ctx.Services.AddSingleton(api).AddSingleton(new SessionBriberix(api, new CoffreJetons(), p, new SansNotification()));
		// The matcher accepts any arguments, and the opening view is returned at once.
		ctx.JSInterop.Setup<string>("PartieCartes.nouvelle", _ => true).SetResult(Vue(false));
		// No result is set yet, so every finTour call stays pending until SetResult below.
		var finTour = ctx.JSInterop.Setup<string>("PartieCartes.finTour");
		var partie = ctx.Render<PartieRapideCartes>(ps => ps.Add(c => c.Adversaire, "hibou_gris"));
		partie.WaitForAssertion(() => Assert.Contains("À toi de jouer", partie.Markup));

		// Deux clics sur « Fin du tour » avant que le moteur réponde : la partie finit une fois.
		var bouton = partie.FindAll("button").First(b => b.TextContent == "Fin du tour");
		// Both clicks start before the engine answers, which is the double submit under test.
		var clics = new[] { bouton.ClickAsync(new()), bouton.ClickAsync(new()) };
		finTour.SetResult(Vue(true));
		await Task.WhenAll(clics);

		partie.WaitForAssertion(() => Assert.Contains("Victoire !", partie.Markup));
		// Exactly one record, with 4 turns taken from the view's numero.
		Assert.Equal([("hibou_gris", true, 4)], ((ApiCartes)api).Notees);
	}

	[Fact]
	public void Le_moteur_refuse_un_coup_illegal_sans_rien_changer_et_fait_payer_une_carte()
	{
		var racine = AppContext.BaseDirectory;
		while (!Directory.Exists(Path.Combine(racine, "src", "wwwroot"))) racine = Path.GetDirectoryName(racine)!;
		// Runs node from the PATH and redirects only standard output.
		var lancement = new ProcessStartInfo("node") { RedirectStandardOutput = true };
		lancement.ArgumentList.Add("-e");
		// The script makes window the global object so the engine file, loaded through
		// process.argv[1], can attach PartieCartes. It attacks the nexus with a card still in
		// hand, plays that card, then tries to play a second card with no gold left.
		lancement.ArgumentList.Add("""
			globalThis.window = globalThis;
			require(process.argv[1]);
			const P = window.PartieCartes, deck = Array(10).fill({ nom: 'Garen', type: 'champion', cout: 1, atk: 2, pv: 3 });
			const debut = JSON.parse(P.nouvelle(JSON.stringify([{ uid: 'moi', nom: 'Moi', bot: false, cartes: deck }, { uid: 'lui', nom: 'Bot', bot: true, cartes: deck }])));
			const iid = debut.joueurs[0].main[0].iid;
			const refus = JSON.parse(P.attaquer(iid, 'nexus'));
			const joue = JSON.parse(P.jouer(iid, null));
			const pauvre = JSON.parse(P.jouer(joue.joueurs[0].main[0].iid, null));
			console.log(JSON.stringify({ debut, refus, joue, pauvre }));
			""");
		lancement.ArgumentList.Add(Path.Combine(racine, "src", "wwwroot", "js", "partie-cartes.js"));
		using var node = Process.Start(lancement)!;
		// Reading all of stdout before WaitForExit keeps a full pipe buffer from blocking the
		// child process.
		var r = JsonNode.Parse(node.StandardOutput.ReadToEnd())!;
		node.WaitForExit();

		// Sans son erreur, la vue d'un coup refusé est celle d'avant.
		JsonNode SansErreur(string cle) { var v = r[cle]!.DeepClone(); v.AsObject().Remove("erreur"); return v; }
		Assert.NotNull(r["refus"]!["erreur"]);
		// The refused attack left the state exactly as it was at the start.
		Assert.True(JsonNode.DeepEquals(SansErreur("debut"), SansErreur("refus")));
		Assert.NotNull(r["pauvre"]!["erreur"]);
		// Starting gold is 1 and the first card costs 1, so the second play fails and changes
		// nothing.
		Assert.True(JsonNode.DeepEquals(SansErreur("joue"), SansErreur("pauvre")));

		// Jouée, la carte coûte son or et passe de la main au plateau, sans attaquer ce tour-ci.
		var (avant, apres) = (r["debut"]!["joueurs"]![0]!, r["joue"]!["joueurs"]![0]!);
		Assert.Equal((1, 0), ((int)avant["or"]!, (int)apres["or"]!));
		Assert.Equal(avant["main"]!.AsArray().Count - 1, apres["main"]!.AsArray().Count);
		// A champion just played cannot attack in the same turn.
		Assert.False((bool)apres["plateau"]![0]!["peutAttaquer"]!);
	}
}
