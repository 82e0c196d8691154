// Stand-in pour le SDK Windows (Windows.*, WinRT.Interop, la projection CsWinRT de
// System.Runtime.InteropServices.WindowsRuntime et System.IO), pour WebView2 (Microsoft.Web.WebView2.Core)
// et pour les notifications du Windows App SDK : les types que CacheImages, MainPage, FenetreWindows et
// NotificateurWindows appellent. Rien ne les crée sur cette machine, sauf les notifications, écrites sur
// la sortie standard, et le WebView2 que la BlazorWebView stand-in donne en s'initialisant.
namespace Windows.Foundation { internal static class EspaceDeNoms { } }

namespace Windows.Graphics
{
	public record struct PointInt32(int X, int Y);
	public record struct SizeInt32(int Width, int Height);
	public record struct RectInt32(int X, int Y, int Width, int Height);
}

namespace Windows.Storage.Streams
{
	public interface IBuffer
	{
		byte[] Octets { get; }
	}

	public interface IRandomAccessStream { }

	public sealed class InMemoryRandomAccessStream : IRandomAccessStream
	{
		readonly MemoryStream _flux = new();

		public async Task<uint> WriteAsync(IBuffer buffer)
		{
			await _flux.WriteAsync(buffer.Octets);
			return (uint)buffer.Octets.Length;
		}

		public void Seek(ulong position) => _flux.Position = (long)position;
	}
}

namespace System.Runtime.InteropServices.WindowsRuntime
{
	public static class WindowsRuntimeBufferExtensions
	{
		sealed record Tampon(byte[] Octets) : global::Windows.Storage.Streams.IBuffer;
		public static global::Windows.Storage.Streams.IBuffer AsBuffer(this byte[] source) => new Tampon(source);
	}
}

namespace WinRT.Interop
{
	public static class WindowNative
	{
		public static nint GetWindowHandle(object target) => nint.Zero;
	}
}

namespace Microsoft.Windows.ApplicationModel.Resources { internal static class EspaceDeNoms { } }

namespace Microsoft.Web.WebView2.Core
{
	public enum CoreWebView2WebResourceContext { All, Document, Stylesheet, Image }

	public sealed class CoreWebView2WebResourceRequest
	{
		public string Method { get; init; } = "GET";
		public string Uri { get; init; } = "";
	}

	public sealed class CoreWebView2WebResourceResponse { }

	public sealed class CoreWebView2Environment
	{
		public CoreWebView2WebResourceResponse CreateWebResourceResponse(
			global::Windows.Storage.Streams.IRandomAccessStream content, int statusCode, string reasonPhrase, string headers) => new();
	}

	public sealed class CoreWebView2WebResourceRequestedEventArgs : EventArgs
	{
		public CoreWebView2WebResourceRequest Request { get; init; } = new();
		public CoreWebView2WebResourceResponse? Response { get; set; }
		public IDisposable GetDeferral() => new Report();
		sealed class Report : IDisposable { public void Dispose() { } }
	}

	public sealed class CoreWebView2
	{
		public CoreWebView2Environment Environment { get; } = new();
		public event EventHandler<CoreWebView2WebResourceRequestedEventArgs>? WebResourceRequested;
		public void AddWebResourceRequestedFilter(string uri, CoreWebView2WebResourceContext context) { }

		/// <summary>La taille de la vue, que donne la BlazorWebView stand-in (celle de la fenêtre).</summary>
		internal (int Largeur, int Hauteur) Taille { get; set; } = (1, 1);

		/// <summary>
		/// Rien ne dessine la vue ici : la capture est une image PNG blanche de sa taille, quel que soit
		/// le format demandé (pas d'encodeur JPEG ici ; un navigateur lit l'une comme l'autre).
		/// </summary>
		public async Task CapturePreviewAsync(CoreWebView2CapturePreviewImageFormat imageFormat, global::Windows.Storage.Streams.IRandomAccessStream imageStream)
		{
			var (l, h) = Taille;
			var ligne = new byte[1 + l];
			Array.Fill(ligne, (byte)255, 1, l);
			using var pixels = new MemoryStream();
			using (var z = new System.IO.Compression.ZLibStream(pixels, System.IO.Compression.CompressionLevel.Fastest, true))
				for (var y = 0; y < h; y++) z.Write(ligne);
			var entete = new byte[13];
			System.Buffers.Binary.BinaryPrimitives.WriteInt32BigEndian(entete, l);
			System.Buffers.Binary.BinaryPrimitives.WriteInt32BigEndian(entete.AsSpan(4), h);
			entete[8] = 8; // 8 bits, gris (type 0)
			var png = new MemoryStream();
			png.Write([137, 80, 78, 71, 13, 10, 26, 10]);
			foreach (var (type, donnees) in new[] { ("IHDR", entete), ("IDAT", pixels.ToArray()), ("IEND", Array.Empty<byte>()) })
			{
				var m = new byte[12 + donnees.Length];
				System.Buffers.Binary.BinaryPrimitives.WriteInt32BigEndian(m, donnees.Length);
				System.Text.Encoding.ASCII.GetBytes(type, m.AsSpan(4));
				donnees.CopyTo(m, 8);
				var crc = ~0u;
				foreach (var o in m.AsSpan(4, 4 + donnees.Length))
				{
					crc ^= o;
					for (var k = 0; k < 8; k++) crc = (crc >> 1) ^ (0xEDB88320 & (0u - (crc & 1)));
				}
				System.Buffers.Binary.BinaryPrimitives.WriteUInt32BigEndian(m.AsSpan(8 + donnees.Length), ~crc);
				png.Write(m);
			}
			await ((System.IO.WindowsRuntimeStreamExtensions.Flux)imageStream).Octets.WriteAsync(png.ToArray());
		}
	}

	public enum CoreWebView2CapturePreviewImageFormat { Png, Jpeg }
}

namespace System.IO
{
	public static class WindowsRuntimeStreamExtensions
	{
		internal sealed record Flux(Stream Octets) : global::Windows.Storage.Streams.IRandomAccessStream;
		public static global::Windows.Storage.Streams.IRandomAccessStream AsRandomAccessStream(this Stream stream) => new Flux(stream);
	}
}

namespace Microsoft.Windows.AppNotifications
{
	public sealed class AppNotification(string payload)
	{
		public string Payload { get; } = payload;
	}

	public sealed class AppNotificationActivatedEventArgs
	{
		public IDictionary<string, string> Arguments { get; } = new Dictionary<string, string>();
	}

	public sealed class AppNotificationManager
	{
		public static AppNotificationManager Default { get; } = new();
		public event Action<AppNotificationManager, AppNotificationActivatedEventArgs>? NotificationInvoked;
		public void Register() { }

		/// <summary>Sans centre de notifications ici, chaque notification est écrite sur la sortie standard.</summary>
		public void Show(AppNotification notification) => Console.WriteLine($"Notification : {notification.Payload}");
	}
}

namespace Microsoft.Windows.AppNotifications.Builder
{
	public sealed class AppNotificationButton(string content)
	{
		internal string Content { get; } = content;
		public AppNotificationButton AddArgument(string key, string value) => this;
	}

	public sealed class AppNotificationBuilder
	{
		readonly List<string> _textes = [];
		public AppNotificationBuilder AddText(string text) { _textes.Add(text); return this; }
		public AppNotificationBuilder AddArgument(string key, string value) => this;
		public AppNotificationBuilder AddButton(AppNotificationButton button) { _textes.Add($"[{button.Content}]"); return this; }
		public AppNotification BuildNotification() => new(string.Join(" — ", _textes));
	}
}
