using System.Runtime.CompilerServices;

namespace garnevan.sydario.com.Tests;

/// <summary>
/// Avant tout test : le dossier de données de l'application (LocalApplicationData) pointe
/// vers un dossier temporaire, pour ne rien écrire dans celui de l'utilisateur.
/// </summary>
static class Environnement
{
	public static readonly string Donnees = Path.Combine(Path.GetTempPath(), "aldanix-tests-" + Environment.ProcessId);

	[ModuleInitializer]
	internal static void Initialiser()
	{
		Directory.CreateDirectory(Donnees);
		Environment.SetEnvironmentVariable("XDG_DATA_HOME", Donnees);
	}
}
