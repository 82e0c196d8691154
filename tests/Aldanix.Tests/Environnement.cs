using System.Runtime.CompilerServices;

namespace garnevan.sydario.com.Tests;

/// <summary>
/// Avant tout test : le dossier de données de l'application (LocalApplicationData) pointe
/// vers un dossier temporaire, pour ne rien écrire dans celui de l'utilisateur.
/// </summary>
static class Environnement
{
	/// <summary>
	/// The process id in the folder name keeps concurrent test runs from sharing or wiping each
	/// other's data.
	/// </summary>
	public static readonly string Donnees = Path.Combine(Path.GetTempPath(), "aldanix-tests-" + Environment.ProcessId);

	/// <summary>Le serveur d'API des tests, sur ce poste : l'application n'appelle jamais le vrai.</summary>
	public static readonly int PortApi = PortLibre();

	static int PortLibre()
	{
		// Binding port 0 makes the system pick a free loopback port.
		var l = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
		l.Start();
		var port = ((System.Net.IPEndPoint)l.LocalEndpoint).Port;
		// The port is released at once so the test server can bind it.
		l.Stop();
		return port;
	}

	/// <summary>Les réglages du mode démo, chaque domaine sur la simulation (« Tout simuler »).</summary>
	public static Services.Parametres ToutSimule()
	{
		var p = new Services.Parametres { ModeDemo = true };
		foreach (var d in Services.Api.DomainesApi.Tous) p.SourcesApi[d.Cle] = Services.Api.DomainesApi.Simulation;
		return p;
	}

	/// <summary>
	/// Le mode mixte du README face au stand-in du serveur : la connexion, le compte et les domaines que la
	/// simulation refuse au serveur ; le reste simulé, qui suit le compte du serveur.
	/// </summary>
	public static Services.Parametres Mixte()
	{
		var p = ToutSimule();
		// Only these domains go to the server. Every other key keeps the simulation set by
		// ToutSimule.
		foreach (var d in (string[])["connexion", "compte", "cups", "classements", "evenement", "tournois-org", "genea", "amis", "disponibilites", "diffusions", "chaines", "bourse", "videos", "comptes-lies", "donnees", "equipes", "equipes-actions", "organisations", "organisations-actions", "missives"])
			p.SourcesApi[d] = Services.Api.DomainesApi.Serveur;
		return p;
	}

	/// <summary>L'API de l'application telle que MauiProgram la joint : le mixte, le client du serveur et la simulation.</summary>
	public static Services.Api.ApiBriberixMixte Api(Services.Parametres p) =>
		new(new Services.Api.ApiBriberixHttp(), new Services.Api.Simulation.ApiBriberixSimulee(new Services.Lcu.SurveillantLol(p, new Services.DataDragon())), p);

	/// <summary>
	/// A module initializer runs before any test code in the assembly, so the folder and both
	/// variables exist before the application first reads them.
	/// </summary>
	[ModuleInitializer]
	internal static void Initialiser()
	{
		Directory.CreateDirectory(Donnees);
		// On Linux, .NET resolves LocalApplicationData from XDG_DATA_HOME.
		Environment.SetEnvironmentVariable("XDG_DATA_HOME", Donnees);
		Environment.SetEnvironmentVariable("ALDANIX_API", $"http://127.0.0.1:{PortApi}/api/app/v1/");
	}
}
