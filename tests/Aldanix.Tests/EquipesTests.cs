using Bunit;
using garnevan.sydario.com.Components.Pages;
using garnevan.sydario.com.Services.Api;
using Microsoft.AspNetCore.Components;

namespace garnevan.sydario.com.Tests;

/// <summary>Les équipes : les registres, la confrérie, les pages publiques des confréries et des ordres.</summary>
[Collection(nameof(PagesTests))]
public class EquipesTests : BancPages
{
	[Fact]
	public async Task Les_registres_cherchent_confreries_et_joueurs_avec_leurs_filtres()
	{
		await Api.ModifierEquipeAsync((await Api.MesEquipesAsync())[0].Equipe.Id, new ModificationEquipe(Recrute: false));
		var cut = Render<Registres>();
		cut.WaitForElement("a.carte-registre", Delai);
		string[] Noms() => [.. cut.FindAll("a.carte-registre strong").Select(c => c.TextContent)];
		Assert.Equal(["Braises du Nord", "Les Hiboux", "Les Loups de Québec"], Noms());
		await cut.Saisir("form input[type=checkbox]", true);
		await cut.Envoyer();
		Assert.Equal(["Braises du Nord", "Les Loups de Québec"], Noms());
		await cut.InvokeAsync(() => cut.Find("form input:not([type])").InputAsync(new ChangeEventArgs { Value = "zzz" }));
		Assert.Equal("Aucune confrérie ne correspond.", cut.Find(".vide-grand").TextContent);

		await cut.Cliquer("button.onglet:nth-child(2)");
		Assert.Equal("Aucun joueur ne correspond.", cut.Find(".vide-grand").TextContent);
		await cut.InvokeAsync(() => cut.Find("form input:not([type])").InputAsync(new ChangeEventArgs { Value = "" }));
		await cut.Saisir("form select", "jungle");
		await cut.Envoyer();
		Assert.Equal(["croc bleu", "givre nord", "plume vive"], cut.FindAll(".portrait-nom").Select(c => c.TextContent));
	}
}
