/*
 * Runs a local server at Environnement.PortApi as an xUnit fixture that each test class in its
 * collection receives, then disposes afterwards. Connecter builds a mixed-mode API, logs in a
 * seeded account with Monde.MotDePasseSeme, and keeps the token so later calls act as that
 * account. IdentiteTests uses it to check sign-up, username conflicts and two-factor login.
 */
using garnevan.sydario.com.Services;
using garnevan.sydario.com.Services.Api;
using garnevan.sydario.com.Services.Api.Simulation;
using garnevan.sydario.com.Services.Lcu;
using ServeurBriberix;

namespace garnevan.sydario.com.Tests;

/// <summary>
/// Le stand-in du serveur BRIBERIX (stubs/ServeurBriberix) à l'adresse d'ALDANIX_API, un monde neuf par
/// classe de tests. Les classes qui l'utilisent, et ApiTests qui prend la même adresse, passent l'une après l'autre.
/// </summary>
[CollectionDefinition(nameof(ServeurLance))]
public sealed class ServeurLance : IAsyncLifetime
{
	public Serveur Serveur = null!;

	public async Task InitializeAsync() => Serveur = await Serveur.DemarrerAsync($"http://127.0.0.1:{Environnement.PortApi}");

	public Task DisposeAsync() => Serveur.DisposeAsync().AsTask();

	/// <summary>L'API de l'application en mode mixte (README), connectée au compte semé donné.</summary>
	public static async Task<ApiBriberixMixte> Connecter(string courriel, Parametres? p = null)
	{
		// Falls back to mixed-mode settings when none are passed.
		p ??= Environnement.Mixte();
		var api = Environnement.Api(p);
		// Setting Jeton makes every later call on this API act as the logged-in account.
		api.Jeton = (await api.ConnexionAsync(new DemandeConnexion(courriel, Monde.MotDePasseSeme, "7j", new Appareil("1", "test")))).Jeton;
		return api;
	}
}

[Collection(nameof(ServeurLance))]
public class IdentiteTests(ServeurLance serveur) : IClassFixture<ServeurLance>
{
	/// <summary>
	/// The TOTP step is the Unix time divided by 30; for example, 90 seconds gives step 3. The code
	/// is computed from the secret for the current step.
	/// </summary>
	static string Totp(string secret) => Monde.CodeTotp(secret, DateTimeOffset.UtcNow.ToUnixTimeSeconds() / 30);

	[Fact]
	public async Task Inscription_connexion_et_la_simulation_suit_le_compte_du_serveur()
	{
		var p = Environnement.Mixte();
		var api = Environnement.Api(p);
		// The username is already taken by a seeded member, so this sign-up fails with status 409
		// on the field nomUtilisateur.
		var pris = await Assert.ThrowsAsync<ApiErreur>(() => api.InscriptionAsync(new DemandeInscription("hibou_gris", "autre@briberix.test", "motdepasse1", "A", "B", "fr", "", new Appareil("1", "test"))));
		var r = await api.InscriptionAsync(new DemandeInscription("pic_vert", "pic@briberix.test", "motdepasse1", "Paul", "Vert", "fr", "", new Appareil("1", "test")));
		api.Jeton = r.Jeton;

		Assert.Equal((409, "nomUtilisateur"), (pris.Statut, pris.Champ));
		Assert.Equal("pic_vert", (await api.MoiAsync()).NomUtilisateur);
		// The server's world now holds the new member. The player list still comes from the
		// simulated side, which was built around this account.
		Assert.Contains(serveur.Serveur.Monde.Membres, m => m.NomUtilisateur == "pic_vert");
		// Les joueurs restent simulés, dans un monde fait pour ce compte.
		Assert.NotEmpty((await api.JoueursAsync(null, null)).Elements);
		Assert.Equal("pic_vert", api.Simulee!.MoiSimule().NomUtilisateur);
	}

	[Fact]
	public async Task La_double_authentification_demande_son_code_a_la_connexion()
	{
		var api = await ServeurLance.Connecter("renard@briberix.test");
		var debut = await api.Commencer2faAsync();
		// A wrong code is refused. The TOTP for the current step then turns on 2FA and returns the
		// backup codes.
		await Assert.ThrowsAsync<ApiErreur>(() => api.Activer2faAsync("000000"));
		var secours = await api.Activer2faAsync(Totp(debut.Secret!));
		Assert.True((await api.MoiAsync()).DeuxFacteurs);

		// Logging in from another device now returns a challenge. A five-digit code is refused
		// with code_invalide, and the first backup code opens the session.
		var r = await api.ConnexionAsync(new DemandeConnexion("renard@briberix.test", Monde.MotDePasseSeme, "7j", new Appareil("2", "autre")));
		Assert.True(r.DeuxFacteurs);
		var faux = await Assert.ThrowsAsync<ApiErreur>(() => api.ConnexionCodeAsync(r.Defi!, "12345", false));
		var ouverte = await api.ConnexionCodeAsync(r.Defi!, secours[0], false);

		Assert.Equal("code_invalide", faux.Code);
		Assert.Equal("renard_roux", ouverte.Utilisateur.NomUtilisateur);
		// Un code de secours ne sert qu'une fois.
		var r2 = await api.ConnexionAsync(new DemandeConnexion("renard@briberix.test", Monde.MotDePasseSeme, "7j", new Appareil("2", "autre")));
		await Assert.ThrowsAsync<ApiErreur>(() => api.ConnexionCodeAsync(r2.Defi!, secours[0], false));
	}
}
