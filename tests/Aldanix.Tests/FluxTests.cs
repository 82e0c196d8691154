using garnevan.sydario.com.Services.Api;
using ServeurBriberix;

namespace garnevan.sydario.com.Tests;

// Contre le stand-in du serveur, en mode mixte : le flux en direct, l'achat en boutique, le mot de
// passe changé, le tableau provisoire de la semaine. Un monde neuf pour la classe.

[Collection(nameof(ServeurLance))]
public class FluxTests(ServeurLance serveur) : IClassFixture<ServeurLance>
{
	/// <summary>Ouvre le flux de l'API et rend le premier événement qui répond au filtre (10 s au plus).</summary>
	static Task<EvenementFlux> Attendre(ApiBriberixMixte api, Func<EvenementFlux, bool> filtre)
	{
		// Continuations run asynchronously, and the timeout fails the test after 10 s instead of
		// hanging.
		var recu = new TaskCompletionSource<EvenementFlux>(TaskCreationOptions.RunContinuationsAsynchronously);
		api.Evenement += e => { if (filtre(e)) recu.TrySetResult(e); };
		api.OuvrirFlux();
		return recu.Task.WaitAsync(TimeSpan.FromSeconds(10));
	}

	[Fact]
	public async Task Le_code_que_l_administration_envoie_arrive_en_direct_aux_deux_equipes_seulement()
	{
		var loup = await ServeurLance.Connecter("loup@briberix.test");
		var hibou = await ServeurLance.Connecter("hibou@briberix.test");
		var admin = await ServeurLance.Connecter("donotreply@sydario.com");
		var presence = Attendre(loup, e => e.Type == "presence");
		// Every wait subscribes before the admin acts, so no event is missed.
		var code = Attendre(loup, e => e.Code is not null);
		var ailleurs = Attendre(hibou, e => e.Type == "evenement");
		// Waiting for presence ensures loup's stream is connected before the code is sent.
		await presence;

		await admin.ActionEvenementAsync("division_ultra_toxique", "code", new Dictionary<string, object?> { ["round"] = 1, ["idx"] = 0, ["code"] = "LCM-DIRECT" });
		// Ce qui touche toute la Cup va à tous : c'est le premier événement que reçoit hibou, sans le code.
		await admin.ActionEvenementAsync("division_ultra_toxique", "camera", new Dictionary<string, object?> { ["camera"] = "obligatoire" });

		Assert.Equal(("evenement", "LCM-DIRECT"), ((await code).Type, (await code).Code));
		// At least loup, hibou and admin are connected. Other connections may add to the count.
		Assert.True((await presence).Connectes >= 3);
		Assert.Equal(("Caméra enregistrée.", null), ((await ailleurs).Resume, (await ailleurs).Code));
		(loup.Jeton, hibou.Jeton) = (null, null);
	}

	[Fact]
	public async Task La_boutique_prend_la_carte_et_la_commande_attend_son_paiement()
	{
		var api = await ServeurLance.Connecter("chouette@briberix.test");
		var boutique = await api.BoutiqueAsync();
		// An article with no sizes is chosen so that no size has to be given.
		var achat = await api.AcheterArticleAsync(boutique.Publique.First(a => a.Tailles.Count == 0).Id, new CommandeBoutique(1, null!, null!, null!, null!, "3 rue des Chouettes, Québec"));

		Assert.True(boutique.PaiementEnLigne);
		Assert.Equal("a_payer", achat.Statut);
		// The payment URL points at the local server.
		Assert.StartsWith("http://127.0.0.1:", achat.Url);
		Assert.Null((await api.MesCommandesAsync()).Single().PayeeLe);
	}

	[Fact]
	public async Task Changer_le_mot_de_passe_deconnecte_les_autres_appareils()
	{
		var ici = await ServeurLance.Connecter("renard@briberix.test");
		var ailleurs = await ServeurLance.Connecter("renard@briberix.test");

		await ici.ChangerMotDePasseAsync(Monde.MotDePasseSeme, "renard-2026");

		// The other session's token no longer works once the password changes.
		Assert.True((await Assert.ThrowsAsync<ApiErreur>(() => ailleurs.MoiAsync())).NonConnecte);
		Assert.Equal("renard_roux", (await ici.MoiAsync()).NomUtilisateur);
	}

	[Fact]
	public async Task Le_tableau_de_la_semaine_est_provisoire_avant_le_depart()
	{
		var api = await ServeurLance.Connecter("corbeau@briberix.test");
		var fury = (await api.TableauAsync("division_toxique")).Tableau;
		var dodo = (await api.TableauAsync("division_ultra_toxique")).Tableau;

		// Les deux inscrites de la Fury Cup s'affrontent, dans l'ordre d'inscription faute de pige ; rien n'est figé.
		Assert.Equal((false, false), (fury.Locked, fury.Masked));
		// The entries, in registration order, match A then B of the single match.
		Assert.Equal(fury.Entries.Select(e => e.Id), [fury.Rounds.Single().Single().A!.Id, fury.Rounds.Single().Single().B!.Id]);
		Assert.True(dodo.Locked);
	}
}
