// Stand-in pour Microsoft.Maui.Essentials : le paquet servi ici, dans sa version net10.0 portable,
// lève « not implemented » à chaque appel. Ce stand-in fait le vrai travail sur cette machine :
// les préférences dans un fichier du dossier de données de l'application, le presse-papiers
// en mémoire, le lanceur écrit sur la sortie standard ce qu'il ouvrirait, le sélecteur de fichiers répond
// le fichier que nomme la variable d'environnement ALDANIX_FICHIER.
using System.Text.Json;
using System.Text.Json.Nodes;

namespace Microsoft.Maui.ApplicationModel
{
	public static class MainThread
	{
		/// <summary>Sans fil d'interface ici, l'action s'exécute tout de suite.</summary>
		public static void BeginInvokeOnMainThread(Action action) => action();
		public static Task InvokeOnMainThreadAsync(Func<Task> funcTask) => funcTask();
	}

	public interface ILauncher
	{
		Task<bool> OpenAsync(Uri uri);
		Task<bool> OpenAsync(OpenFileRequest request);
	}

	public static class Launcher
	{
		sealed class Lanceur : ILauncher
		{
			public Task<bool> OpenAsync(Uri uri)
			{
				Console.WriteLine($"Launcher: {uri}");
				return Task.FromResult(true);
			}

			public Task<bool> OpenAsync(OpenFileRequest request)
			{
				Console.WriteLine($"Launcher: {request.File?.FullPath}");
				return Task.FromResult(true);
			}
		}

		public static ILauncher Default { get; } = new Lanceur();
	}

	public class OpenFileRequest(string title, Storage.ReadOnlyFile file)
	{
		public string Title { get; set; } = title;
		public Storage.ReadOnlyFile? File { get; set; } = file;
	}
}

namespace Microsoft.Maui.ApplicationModel.DataTransfer
{
	public interface IClipboard
	{
		Task SetTextAsync(string? text);
	}

	public static class Clipboard
	{
		sealed class PressePapiers : IClipboard
		{
			string? _texte;
			public Task SetTextAsync(string? text) { _texte = text; return Task.CompletedTask; }
		}

		public static IClipboard Default { get; } = new PressePapiers();
	}
}

namespace Microsoft.Maui.Storage
{
	public interface IPreferences
	{
		T Get<T>(string key, T defaultValue, string? sharedName = null);
		void Set<T>(string key, T value, string? sharedName = null);
	}

	public static class Preferences
	{
		/// <summary>Les préférences, gardées en JSON dans le dossier de données de l'application.</summary>
		sealed class Fichier : IPreferences
		{
			static readonly string Chemin = Path.Combine(
				Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "GarneVanBRIBERIX", "preferences.json");
			readonly Lock _verrou = new();

			JsonObject Lire() =>
				File.Exists(Chemin) ? JsonNode.Parse(File.ReadAllText(Chemin)) as JsonObject ?? [] : [];

			public T Get<T>(string key, T defaultValue, string? sharedName = null)
			{
				lock (_verrou)
					return Lire()[key] is { } valeur ? valeur.Deserialize<T>() ?? defaultValue : defaultValue;
			}

			public void Set<T>(string key, T value, string? sharedName = null)
			{
				lock (_verrou)
				{
					var tout = Lire();
					tout[key] = JsonSerializer.SerializeToNode(value);
					Directory.CreateDirectory(Path.GetDirectoryName(Chemin)!);
					File.WriteAllText(Chemin, tout.ToJsonString());
				}
			}
		}

		public static IPreferences Default { get; } = new Fichier();
	}

	public class FileBase(string fullPath)
	{
		public string FullPath { get; } = fullPath;
		public string FileName => Path.GetFileName(FullPath);
	}

	public class ReadOnlyFile(string fullPath) : FileBase(fullPath);

	public class FileResult(string fullPath) : FileBase(fullPath);

	public class FilePickerFileType
	{
		public static FilePickerFileType Videos { get; } = new();
	}

	public class PickOptions
	{
		public string? PickerTitle { get; set; }
		public FilePickerFileType? FileTypes { get; set; }
	}

	public interface IFilePicker
	{
		Task<FileResult?> PickAsync(PickOptions? options = null);
	}

	public static class FilePicker
	{
		/// <summary>Aucune fenêtre de choix ici : le fichier que nomme ALDANIX_FICHIER, sinon comme si l'utilisateur annulait.</summary>
		sealed class Selecteur : IFilePicker
		{
			public Task<FileResult?> PickAsync(PickOptions? options = null) =>
				Task.FromResult(Environment.GetEnvironmentVariable("ALDANIX_FICHIER") is { Length: > 0 } chemin ? new FileResult(chemin) : null);
		}

		public static IFilePicker Default { get; } = new Selecteur();
	}
}

// Espaces de noms importés par le code sans qu'aucun de leurs membres ne serve.
namespace Microsoft.Maui.Networking { internal static class EspaceDeNoms { } }
namespace Microsoft.Maui.Graphics { internal static class EspaceDeNoms { } }
namespace Microsoft.Maui.Controls.Shapes { internal static class EspaceDeNoms { } }
