/*
 * Renders the League pages with a simulated client behind the app's services. InitializeAsync
 * starts the client, then writes its folder and game address into Reglages before the base
 * initialization, so the services built there see them. It ends with one read so the pages start
 * from a connected state. Tests move the client with Commande and call Relire before looking at
 * the rendered page.
 */
using Bunit;
using ClientLol;
using garnevan.sydario.com.Components.Pages;
using garnevan.sydario.com.Services.Lcu;
using Microsoft.Extensions.DependencyInjection;

namespace garnevan.sydario.com.Tests;

/// <summary>Les pages du client LoL face à son stand-in (stubs/ClientLol) : le lobby, le diagnostic, la prophétie de l'accueil.</summary>
[Collection(nameof(PagesTests))]
public class LolTests : BancPages
{
	ClientSimule _client = null!;
	/// <summary>
	/// Resolved from the test's service provider each time it is used.
	/// </summary>
	SurveillantLol Lol => Services.GetRequiredService<SurveillantLol>();

	public override async Task InitializeAsync()
	{
		var dossier = Path.Combine(Environnement.Donnees, "lol-" + Guid.NewGuid().ToString("N"));
		_client = await ClientSimule.DemarrerAsync(dossier, 0);
		(Reglages.DossierLol, Reglages.AdresseJeu) = (dossier, $"https://127.0.0.1:{_client.PortJeu}/");
		await base.InitializeAsync();
		await Lol.Relire();
	}

	public override async Task DisposeAsync() => await _client.DisposeAsync();

	[Fact]
	public async Task Le_lobby_refuse_une_invitation_et_en_accepte_une_autre()
	{
		// The "invitation" command adds two received invitations. Declining the first leaves the
		// other; accepting it joins a queue-420 lobby with two members, where this player is not
		// the leader.
		_client.Commande("invitation");
		await Lol.Relire();
		var cut = Render<Lobby>();
		// Re-queries the page on every call. It keeps the items that contain "t'invite" and
		// returns each one's name in strong, so each check sees the current render.
		string[] Invitations() => [.. cut.FindAll("li").Where(l => l.TextContent.Contains("t'invite")).Select(l => l.QuerySelector("strong")!.TextContent)];
		Assert.Equal(["Brumelune", "Korrigan"], Invitations());
		await cut.Cliquer("li button.danger");
		await Lol.Relire();
		Assert.Equal(["Korrigan"], Invitations());
		await cut.Cliquer("li button.bouton-plume");
		await Lol.Relire();
		Assert.Empty(Invitations());
		Assert.Equal((420, false), (Lol.Etat.Lobby!.FileId, Lol.Etat.Lobby.JeSuisChef));
		Assert.Equal(2, Lol.Etat.Lobby.Membres.Count);
	}

	[Fact]
	public async Task Le_diagnostic_lit_chaque_route_du_client()
	{
		var cut = Render<DiagnosticLcu>();
		// Starts every read through the button whose text ends with the label.
		await cut.InvokeAsync(() => cut.FindAll("button.bouton").Single(b => b.TextContent.EndsWith("Lancer les lectures")).ClickAsync(new()));
		var lignes = cut.FindAll("table.diag")[0].QuerySelectorAll("tbody tr");
		// Thirteen routes are expected, and every status span must be green. The lobby route's 404
		// counts as green, with its own wording.
		Assert.Equal(13, lignes.Count);
		Assert.All(lignes, l => Assert.Equal("etiquette vert", l.QuerySelector("span")!.ClassName));
		Assert.Equal("404 · aucun salon (normal)", lignes.Single(l => l.TextContent.StartsWith("lol-lobby/v2/lobby")).QuerySelector("span")!.TextContent);
		Assert.StartsWith("Lectures terminées.", cut.Find(".bandeau.info").TextContent);
	}

	[Fact]
	public async Task La_prophetie_de_l_accueil_lit_la_partie_en_cours()
	{
		var cut = Render<Home>();
		Assert.StartsWith("Pas de partie en cours.", cut.Find(".prophetie .vide").TextContent);
		_client.Commande("selection");
		await Lol.Relire();
		_client.Commande("partie");
		await Lol.Relire();
		await Lol.Relire();
		// Waits for the text instead of asserting at once, giving the page time to render again
		// after the reads.
		cut.WaitForAssertion(() => Assert.StartsWith("Il est écrit qu'en Faille de l'invocateur, tu mèneras Zoé au combat.", cut.Find(".prophetie .oracle").TextContent), Delai);
		Assert.Equal(10, cut.FindAll(".prophetie .equipe tr").Count);
		Assert.Equal("Zoé", cut.Find(".prophetie tr.moi td").TextContent);
	}
}
