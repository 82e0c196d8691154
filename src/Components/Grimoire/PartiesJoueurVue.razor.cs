/*
 * Code-behind for a Blazor view of a player's games, which reports champion-filter and page
 * changes to the parent through SurFiltre while keeping the current tab, or "toutes" when Parties
 * is null.
 */
using garnevan.sydario.com.Services;
using garnevan.sydario.com.Services.Api;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;

namespace garnevan.sydario.com.Components.Grimoire;

public partial class PartiesJoueurVue
{
	[Parameter]
	public PartiesJoueur? Parties { get; set; }
	[Parameter]
	public EventCallback<string> SurPartie { get; set; }
	[Parameter]
	public EventCallback<(string Onglet, string? Champion, int Page)> SurFiltre { get; set; }
	[Inject]
	private DataDragon Dd { get; set; } = null!;

	/// <summary>
	/// An empty selection clears the champion filter, and any change restarts at page 1.
	/// </summary>
	private Task ChoisirChampion(ChangeEventArgs e)
		=> SurFiltre.InvokeAsync((Parties?.Onglet ?? "toutes", e.Value is string v && v.Length > 0 ? v : null, 1));

	private Task AllerA(int page) => SurFiltre.InvokeAsync((Parties?.Onglet ?? "toutes", Parties?.Champion, page));

	/// <summary>
	/// Merges champions from stats, favourites and the active filter, so the selected champion
	/// stays in the list.
	/// </summary>
	private static IEnumerable<string> Champions(PartiesJoueur p)
		=> (p.Bilan?.Champs?.Select(c => c.Champ) ?? [])
			.Concat(p.Favoris ?? [])
			.Concat(p.Champion is { } c ? [c] : [])
			.Distinct().Order();
}
