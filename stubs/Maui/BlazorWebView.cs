// Stand-in pour Microsoft.AspNetCore.Components.WebView.Maui (la BlazorWebView de MAUI, non servie ici).
using Microsoft.Extensions.DependencyInjection;

namespace Microsoft.AspNetCore.Components.WebView.Maui
{
	public class BlazorWebView : Microsoft.Maui.Controls.View { }
}

namespace Microsoft.Extensions.DependencyInjection
{
	public static class BlazorWebViewServiceCollectionExtensions
	{
		public static IServiceCollection AddMauiBlazorWebView(this IServiceCollection services) => services;
	}
}
