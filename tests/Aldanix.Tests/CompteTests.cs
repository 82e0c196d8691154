/*
 * Drives the account pages as rendered bUnit components, sharing one session and one navigation
 * manager from the BancPages base so each step's effect shows in Session and Nav. Each test types
 * into fields with Saisir, submits with Envoyer or Cliquer, then checks the banner text, the field
 * marked as faulty, the resulting URL or the session state. The sign-up test chains three pages in
 * a fixed order: Inscription leads to the oath page, whose role choice leads to the laws page,
 * where two documents are signed one after the other. The Collection attribute keeps these tests
 * from running in parallel with the rest of the PagesTests group.
 */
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
		// Starts logged out so the login form is shown, since the shared session may still be
		// connected from an earlier test.
		await Session.DeconnecterAsync();
		var cut = Render<Seuil>();
		await cut.Saisir("input[type=email]", "moi-2fa@sydario.com");
		// Submitting with only the e-mail filled gives the same message as wrong credentials.
		await cut.Envoyer();
		Assert.Equal("Courriel ou mot de passe incorrect.", cut.Find(".bandeau.erreur").TextContent);
		await cut.Saisir("input[type=password]", "secret");
		await cut.Envoyer();
		// For this account the password step leads to a second-factor field, where a six-character
		// code containing a letter is refused and the session stays closed.
		await cut.Saisir("input.code-2fa", "12345a");
		await cut.Envoyer();
		Assert.StartsWith("Code incorrect.", cut.Find(".bandeau.erreur").TextContent);
		Assert.False(Session.Connecte);
		// Six digits pass, and a successful login sends navigation back to the base URI.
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
		// Two submits with only username, e-mail and password end on the request for a first and
		// family name.
		await cut.Envoyer();
		await cut.Envoyer();
		Assert.Equal("Écris ton prénom et ton nom de famille.", cut.Find(".bandeau.erreur").TextContent);
		await cut.Saisir("input[autocomplete=given-name]", "Léa");
		await cut.Envoyer();
		// With the given name alone, the missing family name is flagged on the field's wrapper
		// through the 'champ fautif' class.
		Assert.Equal("champ fautif", cut.Find("input[autocomplete=family-name]").ParentElement!.ClassName);
		await cut.Saisir("input[autocomplete=family-name]", "Roy");
		await cut.Envoyer();
		await cut.Envoyer();
		// The username containing a space is then rejected, and the underscore form plus three
		// more submits reaches the oath page.
		Assert.StartsWith("Nom d'utilisateur invalide", cut.Find(".bandeau.erreur").TextContent);
		await cut.Saisir("input[autocomplete=username]", "lea_roy");
		for (var i = 0; i < 3; i++) await cut.Envoyer();
		Assert.EndsWith("/serment", Nav.Uri);

		var serment = Render<Serment>();
		// The confirm button stays disabled with a prompt until a role card is picked, and picking
		// the second card sets the roles to exactly coach.
		Assert.True(serment.Find(".ligne-actions button").HasAttribute("disabled"));
		Assert.Equal("Choisis au moins un rôle.", serment.Find(".ligne-actions .vide").TextContent);
		await serment.Cliquer("button.serment-carte:nth-child(2)");
		await serment.Cliquer(".ligne-actions button");
		Assert.EndsWith("/lois", Nav.Uri);
		Assert.Equal(["coach"], Session.Moi!.Roles);

		var lois = Render<Lois>();
		// Waits up to Delai for the laws page to load its documents before interacting.
		lois.WaitForElement("input[type=checkbox]", Delai);
		await lois.Saisir("input[type=checkbox]", true);
		await lois.Envoyer();
		// Ticking the box without a signature name is refused.
		Assert.Equal("Signe avec ton prénom et ton nom.", lois.Find(".bandeau.erreur").TextContent);
		for (var i = 0; i < 2; i++)
		{
			// The counter goes down as documents are signed, so the first pass expects 'Document 1
			// sur 2' and the second 'Document 1 sur 1'. After both, navigation returns to the base
			// URI and nothing is left to sign.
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
		// Rendered without a token in the URL, the reset page reports an incomplete link.
		Assert.StartsWith("Ce lien est incomplet.", Render<Reinitialiser>().Find(".bandeau.erreur").TextContent);
		Nav.NavigateTo("reinitialiser?jeton=abc");
		var cut = Render<Reinitialiser>();
		await cut.Saisir("input[type=password]", "motdepasse1");
		// The second label's input is the confirmation field. A mismatch shows a banner, and a
		// match replaces the form with a confirmation paragraph.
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
		// The danger button logs out and lands on the threshold page.
		await cut.Cliquer("button.danger");
		Assert.EndsWith("/seuil", Nav.Uri);
		Assert.False(Session.Connecte);
	}

	[Fact]
	public async Task Les_sceaux_gardent_le_nom_affiche_et_changent_le_mot_de_passe()
	{
		var cut = Render<Sceaux>();
		// The field limited to 32 characters holds the display name.
		cut.WaitForElement("input[maxlength='32']", Delai);
		await cut.Saisir("input[maxlength='32']", "La Sorcière");
		await cut.Envoyer();
		Assert.Equal("Ton identité est enregistrée.", cut.Find(".bandeau.info").TextContent);
		Assert.Equal("La Sorcière", Session.Moi!.NomAffiche);
		// A fresh render reads the saved name back, so the value outlives the first component.
		Assert.Equal("La Sorcière", Render<Sceaux>().WaitForElement("input[maxlength='32']", Delai).GetAttribute("value"));

		// The second tab holds the password form. Without the current password the change is
		// refused, and a too-short new password marks its field.
		await cut.Cliquer("button.onglet:nth-child(2)");
		await cut.Saisir("input[autocomplete=new-password]", "nouveau1");
		await cut.Envoyer();
		Assert.Equal("Le mot de passe actuel est incorrect.", cut.Find(".bandeau.erreur").TextContent);
		await cut.Saisir("input[autocomplete=current-password]", "ancien");
		await cut.Saisir("input[autocomplete=new-password]", "court");
		await cut.Envoyer();
		Assert.Equal("champ fautif", cut.Find("input[autocomplete=new-password]").ParentElement!.ClassName);
		await cut.Saisir("input[autocomplete=new-password]", "nouveau1");
		await cut.Envoyer();
		Assert.StartsWith("Mot de passe changé.", cut.Find(".bandeau.info").TextContent);
	}

	[Fact]
	public async Task Le_second_sceau_s_active_avec_ses_codes_de_secours_et_se_retire()
	{
		// The onglet query opens the security tab directly, and its second section holds the
		// two-factor controls.
		Nav.NavigateTo("sceaux?onglet=securite");
		var cut = Render<Sceaux>();
		cut.WaitForElement("section:nth-child(2) button.bouton", Delai);
		await cut.Cliquer("section:nth-child(2) button.bouton");
		await cut.Saisir("input[maxlength='6']", "12345");
		// Five digits are refused. Six digits turn two-factor on and show eight recovery codes.
		await cut.Envoyer("section:nth-child(2) form");
		Assert.StartsWith("Code incorrect", cut.Find(".bandeau.erreur").TextContent);
		await cut.Saisir("input[maxlength='6']", "123456");
		await cut.Envoyer("section:nth-child(2) form");
		Assert.True(Session.Moi!.DeuxFacteurs);
		var codes = cut.FindAll(".codes-secours code").Select(c => c.TextContent).ToList();
		Assert.Equal(8, codes.Count);
		// Submitting another code to the same form while two-factor is on regenerates the recovery
		// codes, checked against the first list.
		await cut.Saisir("input[maxlength='6']", "654321");
		await cut.Envoyer("section:nth-child(2) form");
		Assert.StartsWith("Nouveaux codes de secours", cut.Find(".bandeau.info").TextContent);
		Assert.NotEqual(codes, cut.FindAll(".codes-secours code").Select(c => c.TextContent));
		// The danger button, given a code, turns two-factor off and removes the recovery codes
		// block.
		await cut.Saisir("input[maxlength='6']", "654321");
		await cut.Cliquer("section:nth-child(2) button.danger");
		Assert.False(Session.Moi!.DeuxFacteurs);
		Assert.Empty(cut.FindAll(".codes-secours"));
	}
}
