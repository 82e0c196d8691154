/*
 * Drives the /ordre page with bUnit in mixed mode, logged in as the compilation admin, to publish
 * and delete home-page announcements for one organisation. The result is then checked through the
 * API. The constructor copies the mixed-mode source map into the settings before InitializeAsync
 * registers them, so announcement calls reach the server. Every gesture runs inside
 * cut.InvokeAsync, and each step waits with WaitForAssertion, because the page changes only after
 * the server answers.
 */
using Bunit;
using garnevan.sydario.com.Services.Api;
using ServeurBriberix;
using Ordre = garnevan.sydario.com.Components.Pages.Ordre;

namespace garnevan.sydario.com.Tests;

/// <summary>Les annonces d'accueil d'un ordre, écrites depuis /ordre en mode mixte : la liste vient du serveur.</summary>
[Collection(nameof(PagesTests))]
public class AnnoncesTests : BancPages, IClassFixture<ServeurLance>
{
	/// <summary>
	/// Overwrites the sources key by key, so any domain absent from the mixed map keeps the
	/// simulated source set by ToutSimule.
	/// </summary>
	public AnnoncesTests() { foreach (var (cle, source) in Environnement.Mixte().SourcesApi) Reglages.SourcesApi[cle] = source; }

	/// <summary>
	/// Replaces the base class's demo account with the admin account and the seeded password.
	/// </summary>
	protected override DemandeConnexion Connexion => new(Monde.AdminCompilationCourriel, Monde.MotDePasseSeme, "7j", new Appareil("1", "test"));

	[Fact]
	public async Task Le_chef_publie_deux_annonces_garde_la_nouvelle_a_l_accueil_et_en_supprime_une()
	{
		var cut = Render<Ordre>();
		// Looks the SydaRio announcements section up again on every call, because a re-render
		// replaces the elements a previous lookup returned.
		AngleSharp.Dom.IElement SydaRio() => cut.FindAll("section.cadre").Single(s => s.TextContent.Contains("Annonces sur l'accueil") && s.TextContent.Contains("SydaRio"));
		async Task Publier(string titre)
		{
			await cut.InvokeAsync(() => SydaRio().QuerySelector("input")!.InputAsync(new() { Value = titre }));
			await cut.InvokeAsync(() => SydaRio().QuerySelector("form")!.SubmitAsync());
		}
		// Waits until the page has loaded and shows the section.
		cut.WaitForAssertion(() => SydaRio(), Delai);

		await Publier("Tournoi maison ouvert");
		cut.WaitForAssertion(() => Assert.Contains("Retirer de l", SydaRio().TextContent), Delai);
		await Publier("Soirée scrims vendredi");
		// A second announcement makes the page ask which one stays on the home page.
		cut.WaitForAssertion(() => Assert.Contains("Laquelle garder ?", SydaRio().TextContent), Delai);
		// Keeps the newer one; both still appear as list items afterwards.
		await cut.InvokeAsync(() => SydaRio().QuerySelectorAll("button").Single(b => b.TextContent == "Soirée scrims vendredi").ClickAsync(new()));
		cut.WaitForAssertion(() => Assert.Equal(2, SydaRio().QuerySelectorAll("li").Length), Delai);
		// Deletes the older one through the danger button inside its list item.
		await cut.InvokeAsync(() => SydaRio().QuerySelectorAll("li").Single(l => l.TextContent.Contains("Tournoi")).QuerySelector("button.danger")!.ClickAsync(new()));
		cut.WaitForAssertion(() => Assert.Single(SydaRio().QuerySelectorAll("li")), Delai);

		// The server now holds only the newer title for the organisation whose slug is sydario.
		Assert.Equal("Soirée scrims vendredi", (await Api.AnnoncesAccueilAsync()).Single(a => a.Organisation!.Slug == "sydario").Titre);
	}
}
