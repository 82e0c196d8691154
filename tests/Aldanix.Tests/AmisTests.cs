/*
 * Runs account-level scenarios in mixed mode against the shared test server. They cover friend
 * lists and invitation marks, the do-not-invite flag as read through GardeInvitations, weekly
 * availability grids for players and teams, and streaming channels shown among broadcasts. Each
 * test logs in separate accounts with ServeurLance.Connecter, changes data through one and reads
 * it back through another. The assertions therefore check what the server stored, not only what a
 * call returned. The class reads the fixture's Monde directly when it needs a seeded id.
 */
using garnevan.sydario.com.Services;
using garnevan.sydario.com.Services.Api;
using ServeurBriberix;

namespace garnevan.sydario.com.Tests;

/// <summary>Face au stand-in, en mode mixte : mes amis BRIBERIX et le Québec, les disponibilités, les chaînes et les hérauts.</summary>
[Collection(nameof(ServeurLance))]
public class AmisTests(ServeurLance serveur) : IClassFixture<ServeurLance>
{
	/// <summary>
	/// Gives direct access to the server's in-memory world, so a test can look up seeded ids, such
	/// as a team by its slug, without an API call.
	/// </summary>
	Monde Monde => serveur.Serveur.Monde;

	[Fact]
	public async Task Un_ami_ajoute_se_range_en_liste_est_invite_puis_retire_et_le_Quebec_le_compte()
	{
		var api = await ServeurLance.Connecter("renard@briberix.test");
		// Both friends use the full name#tag form; only the second carries the note "Jungle",
		// which is asserted later through Note.
		await api.AjouterAmisBriberixAsync([new NouvelAmi("Brumelune#QC1", true, null, "lol", "Québec"), new NouvelAmi("Kodiak#QC1", true, "Jungle", "manuel", "Lévis")]);
		// A name without its #tag is refused; the error's Code and Champ are checked afterwards as
		// riot_id_invalide on the riotId field.
		var invalide = await Assert.ThrowsAsync<ApiErreur>(() => api.AjouterAmisBriberixAsync([new NouvelAmi("Kodiak")]));
		await api.CreerListeAmisAsync("Scrims", "#aa0000");
		// Single expects this account to own no other friend list, so the list just created is the
		// only one.
		var liste = (await api.ListesAmisAsync()).Listes.Single();
		await api.AjouterAListeAmisAsync(liste.Id, "Kodiak#QC1");
		// Marking the friend as invited returns a link and sets InviteLe on that friend; both are
		// asserted below.
		var lien = await api.MarquerAmiInviteAsync("Brumelune#QC1");
		var amis = await api.AmisBriberixAsync();

		Assert.Equal(("riot_id_invalide", "riotId"), (invalide.Code, invalide.Champ));
		var kodiak = amis.Single(a => a.RiotId == "Kodiak#QC1");
		// The friend added to the list reports that list's id, and only that one, in Listes.
		Assert.Equal([liste.Id], kodiak.Listes!);
		Assert.Equal(("kodiak", "Jungle"), (kodiak.Membre!.NomUtilisateur, kodiak.Note));
		Assert.NotNull(amis.Single(a => a.RiotId == "Brumelune#QC1").InviteLe);
		// The link must start with the server address cut just before its first /api/, so it
		// points at the site root and not at the API path.
		Assert.StartsWith(serveur.Serveur.Adresse[..serveur.Serveur.Adresse.IndexOf("/api/")], lien);
		// The search by name fragment and city finds the marked friend; its MarquePar count of 3
		// and its Invitable flag come from the world as seeded plus this test's marks.
		var brumelune = (await api.JoueursQcAsync("brume", "québec")).Elements.Single();
		Assert.Equal((3, true), (brumelune.MarquePar, brumelune.Invitable));

		// Removing the friend also takes it out of the list it was in, so the only list is then
		// empty, and the search by name no longer finds it (Total 0).
		await api.RetirerAmiBriberixAsync("Kodiak#QC1");
		Assert.Empty((await api.ListesAmisAsync()).Listes.Single().Amis);
		Assert.Equal(0, (await api.JoueursQcAsync("kodiak")).Total);
	}

	[Fact]
	public async Task Ne_pas_m_inviter_est_garde_et_la_garde_le_dit_sauf_aux_coequipiers()
	{
		var grizzli = await ServeurLance.Connecter("grizzli@briberix.test");
		// Grizzli turns on the do-not-invite flag; hibou and kodiak each wrap their client in a
		// GardeInvitations that checks a target before inviting.
		await grizzli.ChangerConfidentialiteAsync(true);
		var (hibou, kodiak) = (new GardeInvitations(await ServeurLance.Connecter("hibou@briberix.test")), new GardeInvitations(await ServeurLance.Connecter("kodiak@briberix.test")));

		Assert.True((await grizzli.ConfidentialiteAsync()).NePasMInviter);
		// The refusal text comes back when the target is looked up by user name.
		Assert.Equal("Grizzli ne veut pas être invité par le site.", await hibou.RefusAsync("grizzli"));
		// The same player, given by name#tag, yields null for kodiak: the case the test name calls
		// a teammate.
		Assert.Null(await kodiak.RefusAsync("Grizzli#QC1"));
		// An unknown name yields null rather than an error.
		Assert.Null(await hibou.RefusAsync("personne_ici"));
	}

	[Fact]
	public async Task Une_grille_postee_se_voit_au_tableau_d_un_autre_compte_et_dans_l_equipe()
	{
		var corbeau = await ServeurLance.Connecter("corbeau@briberix.test");
		// Day 1 renders as mar and day 6 as dim in the summary, so day 0 is Monday; an end of
		// 00:00 is shown as minuit.
		var recue = await corbeau.ModifierMesDisponibilitesAsync(new Disponibilites([new Creneau(1, "18:00", "21:00", ["duo", "scrim"]), new Creneau(6, "22:00", "00:00", ["pratique"])], []));
		// An end earlier than its start (21:00 to 19:00) is refused with code creneau_invalide.
		var invalide = await Assert.ThrowsAsync<ApiErreur>(() => corbeau.ModifierMesDisponibilitesAsync(new Disponibilites([new Creneau(2, "21:00", "19:00", ["scrim"])], [])));
		var hibou = await ServeurLance.Connecter("hibou@briberix.test");
		// Another account filters the board on day 6 and the player view; Single expects corbeau
		// to be the only player shown for that day.
		var vu = (await hibou.TableauDisposAsync(new FiltresDispos(Jour: 6, Voir: "joueurs"))).Joueurs.Single();

		Assert.Equal(("mar 18 h–21 h · dim 22 h–minuit", "creneau_invalide"), (recue.Resume, invalide.Code));
		Assert.Equal(("Corbeau", "oui", "mar 18 h–21 h · dim 22 h–minuit"), (vu.Texte, vu.Dispo, vu.Semaine));

		// Pour une équipe : la grille propre d'un membre, les habituelles (héritées) des autres ; hors de l'équipe, refusé.
		var hiboux = Monde.Equipes.Single(e => e.Slug == "les-hiboux").Id;
		var mesange = await ServeurLance.Connecter("mesange@briberix.test");
		// Mesange saves a grid for this team only; day 5 renders as sam.
		await mesange.ModifierMesDisponibilitesEquipeAsync(hiboux, new Disponibilites([new Creneau(5, "09:00", "12:00", ["competition"])], []));
		var equipe = await hibou.DisponibilitesEquipeAsync(hiboux);
		// hibou_gris set no team grid, so its entry is flagged Herite.
		Assert.Equal(("sam 9 h–12 h", true), (equipe.Single(m => m.Joueur.NomUtilisateur == "mesange").Disponibilites.Resume, equipe.Single(m => m.Joueur.NomUtilisateur == "hibou_gris").Disponibilites.Herite));
		// Corbeau is not a member of the team, so reading the team's availabilities fails with
		// 403.
		Assert.Equal(403, (await Assert.ThrowsAsync<ApiErreur>(() => corbeau.DisponibilitesEquipeAsync(hiboux))).Statut);
	}

	[Fact]
	public async Task Une_chaine_enregistree_se_voit_chez_les_herauts()
	{
		var pinson = await ServeurLance.Connecter("pinson@briberix.test");
		// A handle with a leading @ comes back as the full channel URL, marked unverified.
		var chaines = await pinson.ModifierMesChainesAsync(new ModificationChaines(Twitch: "@pinson_qc"));
		// A value given as a bare domain path is refused, and the error names the youtube field.
		var youtube = await Assert.ThrowsAsync<ApiErreur>(() => pinson.ModifierMesChainesAsync(new ModificationChaines(Youtube: "youtube.com/@pinson")));
		var diffusions = await (await ServeurLance.Connecter("loup@briberix.test")).DiffusionsAsync();

		Assert.Equal(("https://www.twitch.tv/pinson_qc", false, "youtube"), (chaines.Chaines.Twitch!.Url, chaines.Chaines.Twitch.Verifie, youtube.Champ));
		Assert.Equal((false, "pinson"), (diffusions.Single(d => d.Url == "https://www.twitch.tv/pinson_qc").EnDirect, diffusions.Single(d => d.Url == "https://www.twitch.tv/pinson_qc").Joueur!.NomUtilisateur));
		// Chouette is expected to be live from the seeded world, not from anything this test did.
		Assert.Contains(diffusions, d => d.EnDirect == true && d.Joueur!.NomUtilisateur == "chouette");
	}
}
