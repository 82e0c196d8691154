using Bunit;
using Confrerie = garnevan.sydario.com.Components.Pages.Confrerie;
using Ordre = garnevan.sydario.com.Components.Pages.Ordre;

namespace garnevan.sydario.com.Tests;

/// <summary>Les pages partagent les caches statiques de l'API : elles passent seules, après les autres.</summary>
[CollectionDefinition(nameof(PagesTests), DisableParallelization = true)]
public class Seules { }

/// <summary>Les pages rendues par bUnit avec les services de l'application, en mode démo, tout simulé, le compte démo connecté.</summary>
[Collection(nameof(PagesTests))]
public class PagesTests : BancPages
{
	[Fact]
	public void Une_page_lit_sa_liste()
	{
		var cut = Render<Confrerie>();
		// The list loads asynchronously, so the check is retried until the delay runs out.
		cut.WaitForAssertion(() => Assert.Contains("hibou gris", cut.Find("table").TextContent), Delai);
	}

	[Fact]
	public void Une_page_agit_et_le_dit()
	{
		var cut = Render<Ordre>();
		cut.WaitForAssertion(() => cut.Find("input[maxlength='40']"), Delai);
		cut.Find("input[maxlength='40']").Change("Les Veilleurs");
		// The tag is typed in lower case and shown in upper case, as "VEI".
		cut.Find("input[maxlength='5']").Change("vei");
		cut.FindAll("form")[0].Submit();
		cut.WaitForAssertion(() => Assert.Contains("Les Veilleurs [VEI]", cut.Find("button.onglet.actif").TextContent), Delai);
		Assert.Equal("L'ordre est fondé.", cut.Find(".bandeau.info").TextContent);
	}

	[Fact]
	public void Un_refus_se_lit_dans_la_page()
	{
		var cut = Render<Ordre>();
		// Two forms: the first founds an order, the second joins one by code.
		cut.WaitForAssertion(() => Assert.Equal(2, cut.FindAll("form").Count), Delai);
		cut.FindAll("form")[1].QuerySelector("input")!.Change("ORDRE-XYZ");
		cut.FindAll("form")[1].Submit();
		cut.WaitForAssertion(() => Assert.Equal("Ce code ne correspond à aucune organisation.", cut.Find(".bandeau.erreur").TextContent), Delai);
		// The field that caused the refusal gets the "champ fautif" class on its label.
		Assert.Equal("champ fautif", cut.FindAll("form")[1].QuerySelector("label")!.ClassName);
	}
}
