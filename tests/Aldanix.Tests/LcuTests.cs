/*
 * Tests the League client watcher and its actions against a simulated client started for each test
 * in a fresh folder. InitializeAsync starts the client, points a SurveillantLol at that folder and
 * at the client's game port, and reads once. Tests then move the client with Commande, call Relire
 * so the watcher catches up, and check Etat, the PhaseChangee event or the notifications.
 * DisposeAsync releases the watcher, then the client.
 */
using ClientLol;
using garnevan.sydario.com.Services;
using garnevan.sydario.com.Services.Lcu;

namespace garnevan.sydario.com.Tests;

/// <summary>SurveillantLol et ActionsLcu face au stand-in du client (stubs/ClientLol), un par test.</summary>
public class LcuTests : IAsyncLifetime
{
    /// <summary>
    /// Each instance gets its own folder, and xUnit creates one instance per test, so no two tests
    /// share a lockfile.
    /// </summary>
    readonly string _dossier = Path.Combine(Environnement.Donnees, "lol-" + Guid.NewGuid().ToString("N"));
    ClientSimule _client = null!;
    SurveillantLol _lol = null!;

    public async Task InitializeAsync()
    {
        // After the start, the client's real ports are read back as Port and PortJeu.
        _client = await ClientSimule.DemarrerAsync(_dossier, 0);
        _lol = new SurveillantLol(new Parametres { DossierLol = _dossier, AdresseJeu = $"https://127.0.0.1:{_client.PortJeu}/" }, new DataDragon());
        // This first read means every test begins with the client already seen as connected.
        await _lol.Relire();
    }

    public async Task DisposeAsync()
    {
        _lol.Dispose();
        await _client.DisposeAsync();
    }

    /// <summary>
    /// Keeps only the titles, so a test can compare the exact sequence of notifications shown.
    /// </summary>
    sealed class Notes : List<string>, INotificateur
    {
        public void Afficher(string titre, string message, Uri? ouvrir = null) => Add(titre);
    }

    [Fact]
    public void Lockfile_et_invocateur_donnent_un_client_connecte()
    {
        EtatLol e = _lol.Etat;
        Assert.Equal(EtatClient.Connecte, e.Client);
        Assert.Equal(_client.Port, _lol.Connexion?.Port);
        Assert.Equal("Sydario#QC1", e.Compte.RiotId);
        Assert.Equal("na1", e.Serveur);
        Assert.Contains(e.Rangs, r => r is { File: "RANKED_SOLO_5x5", Palier: "GOLD", Division: "II", Points: 64 });
        Assert.Equal("Brumelune", Assert.Single(e.InvitationsRecues).De);
    }

    [Fact]
    public async Task Sans_lockfile_le_client_est_ferme_et_une_action_le_dit()
    {
        // Deleting the lockfile and reading again must show the client as closed and drop the
        // connection. The actions then return a failure with a message instead of reaching the
        // client.
        File.Delete(Path.Combine(_dossier, "lockfile"));
        await _lol.Relire();

        Assert.Equal(EtatClient.Ferme, _lol.Etat.Client);
        Assert.Null(_lol.Connexion);
        var r = await new ActionsLcu(_lol).OuvrirSalonAsync(420);
        Assert.Equal((false, "Le client League of Legends n'est pas ouvert."), (r.Ok, r.Message));
        // InviterAsync returns a total, the unresolved ids and an error. Without a client the
        // total is 0 and the error carries the closed-client message.
        var (total, _, erreur) = await new ActionsLcu(_lol).InviterAsync(["Brumelune#QC1"]);
        Assert.Equal((0, "Le client League of Legends n'est pas ouvert."), (total, erreur));
    }

    [Fact]
    public async Task Les_phases_previennent_une_fois_chacune_avec_la_partie_en_cours()
    {
        var notes = new Notes();
        // The alert object is not kept in a variable; its notifications go to notes through the
        // INotificateur it was given.
        _ = new AlertesLol(_lol, new Parametres(), notes);
        var phases = new List<string>();
        _lol.PhaseChangee += (ancienne, nouvelle, _) => phases.Add($"{ancienne}>{nouvelle}");

        _client.Commande("selection");
        await _lol.Relire();
        Assert.Equal("Zoé", _lol.Etat.ChampionSelection);
        // The test reads twice after "partie" before checking the ten players and this player's
        // champion.
        _client.Commande("partie");
        await _lol.Relire();
        await _lol.Relire();
        Assert.Equal(10, _lol.Etat.Partie.Joueurs.Count);
        Assert.Equal("Zoé", _lol.Etat.Partie.MonChampion);
        _client.Commande("fin");
        await _lol.Relire();

        // Each phase change must be raised exactly once. Notifications come only for the start and
        // end of a game, not for champion select.
        Assert.Equal(["None>ChampSelect", "ChampSelect>InProgress", "InProgress>EndOfGame"], phases);
        Assert.Equal(["Partie commencée", "Partie terminée"], notes);
    }

    [Fact]
    public async Task Le_salon_se_lit_et_un_404_veut_dire_aucun_salon()
    {
        Assert.Null(_lol.Etat.Lobby);
        // The lobby route answering 404 reads as null, meaning no lobby, rather than as an error.
        Assert.Null(await _lol.LireAsync("lol-lobby/v2/lobby"));

        // Opening queue 420 gives a lobby that the watcher reports with the label "Classé
        // Solo/Duo", led by this player, who is its only member.
        Assert.True((await new ActionsLcu(_lol).OuvrirSalonAsync(420)).Ok);
        await _lol.Relire();

        var salon = _lol.Etat.Lobby!;
        Assert.Equal((420, "Classé Solo/Duo", false, true), (salon.FileId, salon.File, salon.EstPersonnalise, salon.JeSuisChef));
        var moi = Assert.Single(salon.Membres);
        Assert.Equal(("Sydario#QC1", true), (moi.RiotId, moi.EstMoi));
    }

    [Fact]
    public async Task Une_partie_personnalisee_s_ouvre_et_invite_par_riot_id()
    {
        var actions = new ActionsLcu(_lol);
        Assert.True((await actions.OuvrirPartiePersonnaliseeAsync("ZQV A vs B", "secret")).Ok);
        // One Riot id resolves and the unknown one comes back in nonResolus. The total counts only
        // the invitations actually sent, here 1.
        var (total, nonResolus, erreur) = await actions.InviterAsync(["Brumelune#QC1", "Personne#XX"]);
        await _lol.Relire();

        Assert.Equal((1, null), (total, erreur));
        Assert.Equal(["Personne#XX"], nonResolus);
        var salon = _lol.Etat.Lobby!;
        Assert.True(salon.EstPersonnalise);
        Assert.Equal(3140, salon.FileId); // la file tournoi que le client annonce
        Assert.Equal(["Brumelune"], salon.Invites);
        // Le journal masque les PUUID (la route de l'invitation en porte un).
        Assert.Contains(JournalLcu.Tous, a => a.Route.StartsWith("lol-summoner/v2/summoners/puuid/"));
        // The pattern matches the start of a GUID, eight hex digits then four. No route or
        // response in the journal may contain one.
        Assert.DoesNotContain(JournalLcu.Tous, a => System.Text.RegularExpressions.Regex.IsMatch(a.Route + a.Reponse, "[0-9a-f]{8}-[0-9a-f]{4}-"));
    }
}
