/*
 * Starts the host project as a separate dotnet process under an all-simulated 'essai' profile and
 * checks that it serves the Blazor host page. The test writes the profile settings, climbs from
 * the test binaries to the folder containing stubs/Hote, and launches on a free port. It then
 * reads standard output until the line that announces the address and fetches pages from that
 * address. The process tree is killed in finally, whatever the outcome.
 */
using System.Diagnostics;
using System.Text.Json;
using garnevan.sydario.com.Services;
using garnevan.sydario.com.Services.Api;

namespace garnevan.sydario.com.Tests;

public class DemarrageTests
{
	[Fact]
	public async Task La_tete_sert_la_page_hote_et_y_rend_l_accueil()
	{
		// Le profil « essai » en démonstration, tout simulé, comme le README le lance.
		var reglages = Environnement.ToutSimule();
		// The profile must exist before launch because the host is started with --profil essai.
		var dossier = Path.Combine(Parametres.DossierDonnees, "profils", "essai");
		Directory.CreateDirectory(dossier);
		File.WriteAllText(Path.Combine(dossier, "parametres.json"), JsonSerializer.Serialize(reglages));

		var racine = AppContext.BaseDirectory;
		while (!Directory.Exists(Path.Combine(racine, "stubs", "Hote"))) racine = Path.GetDirectoryName(racine)!;
		// --no-build expects the host to be built already. Port 0 lets the system pick a free
		// port, which is why the address is read from the output.
		var lancement = new ProcessStartInfo("dotnet", "run --no-build --project stubs/Hote -- --urls http://127.0.0.1:0 --profil essai")
		{
			WorkingDirectory = racine,
			RedirectStandardOutput = true,
		};
		// Ce qui voudrait sortir de cette machine passe par un mandataire qui n'existe pas.
		lancement.Environment["HTTP_PROXY"] = lancement.Environment["HTTPS_PROXY"] = "http://127.0.0.1:9";
		lancement.Environment["NO_PROXY"] = "127.0.0.1,localhost";

		using var tete = Process.Start(lancement)!;
		try
		{
			using var delai = new CancellationTokenSource(TimeSpan.FromMinutes(2));
			string? ligne;
			// Stops at the announcement prefix or at end of stream. A null means the process ended
			// without announcing, and the two-minute token bounds the wait.
			do ligne = await tete.StandardOutput.ReadLineAsync(delai.Token);
			while (ligne is not null && !ligne.StartsWith("Aldanix : ", StringComparison.Ordinal));
			Assert.NotNull(ligne);

			using var client = new HttpClient { BaseAddress = new Uri(ligne["Aldanix : ".Length..]) };
			var page = await client.GetStringAsync("/", delai.Token);

			Assert.Contains("<div id=\"app\">", page);
			Assert.Contains("js/aldanix.js", page);
			Assert.Contains("_framework/blazor.web.js", page);
			Assert.Contains("<!--Blazor:", page);
			Assert.DoesNotContain("prerenderId", page); // comme la WebView : rendu dans la vue, sans prérendu
			Assert.Contains("<div id=\"app\">", await client.GetStringAsync("/nulle-part", delai.Token)); // le routeur dira « introuvable »
			Assert.Contains("body", await client.GetStringAsync("css/app.css", delai.Token));
		}
		finally
		{
			// Kills the whole tree because dotnet run starts the host as a child process.
			tete.Kill(entireProcessTree: true);
		}
	}
}
