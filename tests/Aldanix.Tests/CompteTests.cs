using Bunit;
using garnevan.sydario.com.Components.Pages;

namespace garnevan.sydario.com.Tests;

/// <summary>Le compte : le seuil, l'inscription, le serment, les lois, le mot de passe perdu, la sortie.</summary>
[Collection(nameof(PagesTests))]
public class CompteTests : BancPages
{
	[Fact]
	public async Task Le_seuil_refuse_un_champ_vide_puis_un_mauvais_code_et_ouvre_la_session()
	{
		await Session.DeconnecterAsync();
		var cut = Render<Seuil>();
		await cut.Saisir("input[type=email]", "moi-2fa@sydario.com");
		await cut.Envoyer();
		Assert.Equal("Courriel ou mot de passe incorrect.", cut.Find(".bandeau.erreur").TextContent);
		await cut.Saisir("input[type=password]", "secret");
		await cut.Envoyer();
		await cut.Saisir("input.code-2fa", "12345a");
		await cut.Envoyer();
		Assert.StartsWith("Code incorrect.", cut.Find(".bandeau.erreur").TextContent);
		Assert.False(Session.Connecte);
		await cut.Saisir("input.code-2fa", "123456");
		await cut.Envoyer();
		Assert.True(Session.Connecte);
		Assert.Equal(Nav.BaseUri, Nav.Uri);
	}

	[Fact]
	public async Task Un_nouveau_compte_s_inscrit_prete_serment_et_signe_les_lois()
	{
		var cut = Render<Inscription>();
		await cut.Saisir("input[autocomplete=username]", "Léa Roy");
		await cut.Saisir("input[type=email]", "lea@sydario.com");
		await cut.Saisir("input[type=password]", "motdepasse");
		await cut.Envoyer();
		await cut.Envoyer();
		Assert.Equal("Écris ton prénom et ton nom de famille.", cut.Find(".bandeau.erreur").TextContent);
		await cut.Saisir("input[autocomplete=given-name]", "Léa");
		await cut.Envoyer();
		Assert.Equal("champ fautif", cut.Find("input[autocomplete=family-name]").ParentElement!.ClassName);
		await cut.Saisir("input[autocomplete=family-name]", "Roy");
		await cut.Envoyer();
		await cut.Envoyer();
		Assert.StartsWith("Nom d'utilisateur invalide", cut.Find(".bandeau.erreur").TextContent);
		await cut.Saisir("input[autocomplete=username]", "lea_roy");
		for (var i = 0; i < 3; i++) await cut.Envoyer();
		Assert.EndsWith("/serment", Nav.Uri);

		var serment = Render<Serment>();
		Assert.True(serment.Find(".ligne-actions button").HasAttribute("disabled"));
		Assert.Equal("Choisis au moins un rôle.", serment.Find(".ligne-actions .vide").TextContent);
		await serment.Cliquer("button.serment-carte:nth-child(2)");
		await serment.Cliquer(".ligne-actions button");
		Assert.EndsWith("/lois", Nav.Uri);
		Assert.Equal(["coach"], Session.Moi!.Roles);

		var lois = Render<Lois>();
		lois.WaitForElement("input[type=checkbox]", Delai);
		await lois.Saisir("input[type=checkbox]", true);
		await lois.Envoyer();
		Assert.Equal("Signe avec ton prénom et ton nom.", lois.Find(".bandeau.erreur").TextContent);
		for (var i = 0; i < 2; i++)
		{
			Assert.Equal($"Document 1 sur {2 - i} à signer.", lois.Find("p.vide").TextContent);
			await lois.Saisir("input[autocomplete=given-name]", "Léa");
			await lois.Saisir("input[autocomplete=family-name]", "Roy");
			await lois.Saisir("input[type=checkbox]", true);
			await lois.Envoyer();
		}
		Assert.Equal(Nav.BaseUri, Nav.Uri);
		Assert.Empty(Session.Moi!.DocumentsASigner);
	}

	[Fact]
	public async Task Le_lien_de_reinitialisation_veut_son_jeton_et_deux_mots_de_passe_pareils()
	{
		Assert.StartsWith("Ce lien est incomplet.", Render<Reinitialiser>().Find(".bandeau.erreur").TextContent);
		Nav.NavigateTo("reinitialiser?jeton=abc");
		var cut = Render<Reinitialiser>();
		await cut.Saisir("input[type=password]", "motdepasse1");
		await cut.Saisir("label:nth-of-type(2) input", "motdepasse2");
		await cut.Envoyer();
		Assert.Equal("Les deux mots de passe ne sont pas pareils.", cut.Find(".bandeau.erreur").TextContent);
		await cut.Saisir("label:nth-of-type(2) input", "motdepasse1");
		await cut.Envoyer();
		Assert.StartsWith("Ton mot de passe est changé.", cut.Find("p").TextContent);
	}

	[Fact]
	public async Task Se_deconnecter_ramene_au_seuil()
	{
		var cut = Render<Comptes>();
		await cut.Cliquer("button.danger");
		Assert.EndsWith("/seuil", Nav.Uri);
		Assert.False(Session.Connecte);
	}
}
