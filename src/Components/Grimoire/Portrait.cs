/*
 * Declares the parameters of a Blazor component showing a JoueurResume: Joueur is required,
 * Details and Lien default to true, and Grand defaults to false.
 */
using Microsoft.AspNetCore.Components;
using garnevan.sydario.com.Services.Api;

namespace garnevan.sydario.com.Components.Grimoire;

/// Joueur : image, lien, coche de certification, détails facultatifs.
public partial class Portrait : ComponentBase
{
	[Parameter, EditorRequired] public JoueurResume Joueur { get; set; } = null!;
	[Parameter] public bool Details { get; set; } = true;
	[Parameter] public bool Lien { get; set; } = true;
	[Parameter] public bool Grand { get; set; }
}
