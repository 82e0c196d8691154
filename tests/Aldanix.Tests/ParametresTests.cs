/*
 * Tests the settings page. Every change is checked twice: through the JavaScript calls bUnit
 * recorded, and by reloading the file with Parametres.Charger. A setting must therefore be both
 * applied and saved. InitializeAsync prepares the layout script's answer before any test renders
 * the page.
 */
using Bunit;
using garnevan.sydario.com.Components;
using garnevan.sydario.com.Services;
using ParametresPage = garnevan.sydario.com.Components.Pages.Parametres;

namespace garnevan.sydario.com.Tests;

/// <summary>La page /parametres : l'habillage, les sources du mode démo, les notifications, gardés dans parametres.json.</summary>
[Collection(nameof(PagesTests))]
public class ParametresTests : BancPages
{
	/// <summary>Le script de disposition donne toujours une liste de modèles (bUnit en mode lâche donnerait null).</summary>
	public override async Task InitializeAsync()
	{
		await base.InitializeAsync();
		// ModeleDisposition is a non-public nested type, so its List<T> is built by reflection.
		// The generic Setup<T>(identifier, arguments) is then called the same way, and its result
		// is set to an empty list.
		var liste = typeof(List<>).MakeGenericType(typeof(ParametresPage).GetNestedType("ModeleDisposition", System.Reflection.BindingFlags.NonPublic)!);
		var reponse = typeof(BunitJSInteropSetupExtensions).GetMethod("Setup", 1, [typeof(BunitJSInterop), typeof(string), typeof(object[])])!
			.MakeGenericMethod(liste).Invoke(null, [JSInterop, "briberixDisposition.modeles", Array.Empty<object>()])!;
		reponse.GetType().GetMethod("SetResult")!.Invoke(reponse, [Activator.CreateInstance(liste)]);
	}

	[Fact]
	public async Task Un_theme_et_une_police_habillent_la_page_et_sont_gardes()
	{
		Render<ReglageEffets>();
		var cut = Render<ParametresPage>();
		await cut.Saisir("input[name=theme][value=nuit]", true);
		await cut.Saisir("input[name=police][value=livre]", true);

		// [^1] takes the last recorded call, so any call made during the first render does not
		// count.
		Assert.Equal("nuit", JSInterop.Invocations["grimoireAffichage.theme"][^1].Arguments[0]);
		Assert.Equal("livre", JSInterop.Invocations["grimoireAffichage.police"][^1].Arguments[0]);
		var relu = Parametres.Charger();
		Assert.Equal(("nuit", "livre"), (relu.Theme, relu.Police));
		// The appearance is also stored per account, keyed by the session's user id as text.
		Assert.Equal(new Parametres.Apparence("nuit", "livre"), relu.Apparences[Session.Moi!.Id.ToString()]);
	}

	[Fact]
	public async Task Une_source_de_la_demo_et_les_notifications_sont_gardees_et_l_essai_part()
	{
		var cut = Render<ParametresPage>();
		// Finds a switch by the exact text of its strong and changes its input inside InvokeAsync,
		// so the handler runs on the renderer's dispatcher.
		Task Basculer(string titre, bool oui) => cut.InvokeAsync(() => cut.FindAll("label.interrupteur")
			.First(l => l.QuerySelector("strong")!.TextContent == titre).QuerySelector("input")!.ChangeAsync(new() { Value = oui }));
		await cut.Saisir("table.sources select", "serveur");
		await Basculer("Partie trouvée", false);
		await Basculer("Nouvelles missives", false);
		await cut.InvokeAsync(() => cut.FindAll("button").First(b => b.TextContent == "Envoyer une notification d'essai").ClickAsync(new()));

		// Changing a source must produce a banner asking to restart the application.
		Assert.StartsWith("Relance l'application", cut.Find("p.bandeau.info").TextContent);
		var relu = Parametres.Charger();
		Assert.Equal("serveur", relu.SourcesApi["connexion"]);
		// Only the two switches turned off change; the start and end of game setting stays true.
		// The test notification must be the only one recorded.
		Assert.Equal((false, true, false), (relu.NotifierPartieTrouvee, relu.NotifierDebutFinPartie, relu.NotifierMissives));
		Assert.Equal(["Tout fonctionne !"], Notifications);
	}
}
