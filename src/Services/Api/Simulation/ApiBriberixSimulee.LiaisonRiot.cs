using System.Linq;
using System.Text.Json;
using System.Text.Json.Serialization;
using garnevan.sydario.com.Services.Lcu;

namespace garnevan.sydario.com.Services.Api.Simulation;

/// <summary>
/// L'API, jouée en RAM.
///
/// Elle existe pour une raison précise : pendant qu'on construit l'application, elle permet
/// de l'ouvrir, de cliquer partout, de voir ce qui coince, sans dépendre du serveur.
/// Toute l'interface tient là-dedans. Le jour où le serveur parle enfin, on coche un
/// interrupteur et rien d'autre ne bouge : la pile est la même qu'en ligne.
/// </summary>
public sealed partial class ApiBriberixSimulee : IApiBriberix
{
    // ---------------- Liaison Riot : la vérification par l'icône ----------------

    /// <summary>
    /// Vérifie que le compte ouvert dans le jeu porte l'icône demandée, puis lie ce compte.
    /// </summary>
    public async Task<ResultatVerification> VerifierLiaisonRiotAsync(long id)
    {
        // The delay runs before the lock is taken, because C# does not allow an await inside a
        // lock body.
        await Pause(400, 900);
        lock (_verrou)
        {
            // Only one pending link is held at a time. An id that differs from it gets the same
            // 404 as a missing request.
            var attente = _m.LiaisonEnAttente
                 ?? throw Refus("introuvable", "Cette demande de liaison n'existe plus.", 404);
            if (attente.Id != id)
                throw Refus("introuvable", "Cette demande de liaison n'existe plus.", 404);
            var compte = _lol.Etat.Compte;
            // Builds the in-game name as "Name#TAG", or just the name when the tag is empty. For
            // example, NomDeJeu "Ahri" with Tag "EUW" gives "Ahri#EUW", which is then compared
            // case-insensitively with the pending Riot id.
            var compteNom = compte is null ? null
                : string.IsNullOrEmpty(compte.Tag) ? compte.NomDeJeu : compte.NomDeJeu + "#" + compte.Tag;
            // Any mismatch gives a 409 and leaves the pending request in place. The client can
            // therefore retry once the icon has changed in game.
            if (compte is null
                || !string.Equals(compteNom, attente.RiotId, StringComparison.OrdinalIgnoreCase)
                || compte.IconeId != attente.IconeDemandee)
                throw Refus("icone_pas_encore_changee", "L'icône demandée n'est pas encore visible sur ton compte.", 409);

            // Copies the game client's ranks into Rang records, so the link keeps its own values
            // from this moment.
            var rangs = _lol.Etat.Rangs.Select(r => new Rang(r.File, r.Palier, r.Division,
                r.Points, r.Victoires, r.Defaites)).ToList();
            // The server falls back to "na1" when the pending request has none. The record is
            // returned in every case but is stored only when it becomes a secondary account.
            var entree = new CompteRiotLie(_m.Nouvel(), null, attente.RiotId, attente.Serveur ?? "na1",
                compte.Niveau, compte.IconeId, rangs, true, DateTimeOffset.UtcNow);
            var moi = _m.Moi;
            // The first verified account becomes the profile's own identity. Each later verified
            // account is added to Secondaires instead.
            if (!moi.Verifie)
            {
                moi.Verifie = true;
                moi.Puuid = compte.Puuid;
                moi.RiotId = attente.RiotId;
                moi.Niveau = compte.Niveau;
                // Only the solo queue entry is copied onto the profile. Without a RANKED_SOLO_5x5
                // rank, the previous rank fields stay as they were.
                if (rangs.FirstOrDefault(r => r.File == "RANKED_SOLO_5x5") is { } solo)
                    (moi.Palier, moi.Division, moi.Points, moi.Victoires, moi.Defaites) =
                        (solo.Palier, solo.Division, solo.Points, solo.Victoires, solo.Defaites);
            }
            else _m.Secondaires.Add(entree);
            // The pending request is cleared only here, after a successful check.
            _m.LiaisonEnAttente = null;
            Missive("Compte Riot lié", $"{attente.RiotId} est maintenant lié à ton profil.", new LienApp("bestiaire"));
            return new ResultatVerification(true, entree);
        }
    }

    /// <summary>
    /// The id is not compared: whatever link is pending gets cancelled.
    /// </summary>
    public Task AnnulerLiaisonRiotAsync(long id) => Faire(() => _m.LiaisonEnAttente = null);

    /// <summary>Rend principal un compte secondaire ; l'ancien principal passe secondaire.</summary>
    public Task<MesComptesRiot> RendrePrincipalAsync(long compteId) => Faire(() =>
    {
        // The current main account is read before the profile fields are overwritten. Without that
        // order, the old main account would be lost instead of demoted.
        var cible = _m.Secondaires.FirstOrDefault(c => c.Id == compteId)
             ?? throw Refus("introuvable", "Compte introuvable.", 404);
        var principal = ComptePrincipal();
        _m.Secondaires.Remove(cible);
        // The demoted account gets a fresh id, so its old id no longer matches anything in
        // Secondaires.
        _m.Secondaires.Add(principal with { Id = _m.Nouvel() });
        (_m.Moi.Puuid, _m.Moi.RiotId, _m.Moi.Niveau, _m.Moi.Icone) =
            (cible.Puuid, cible.RiotId, cible.Niveau, cible.Icone);
        // ComptePrincipal is called again after the swap so the answer shows the new main account.
        // Only Puuid, RiotId, Niveau and Icone move; the profile's rank fields are left unchanged.
        return new MesComptesRiot(ComptePrincipal(), _m.Secondaires.ToList(), _m.LiaisonEnAttente);
    });

    /// <summary>Retire une liaison. Jamais la principale.</summary>
    public Task RetirerCompteRiotAsync(long compteId) => Faire(() =>
    {
        // The main account never sits in Secondaires, so asking to remove it removes nothing and
        // ends in the 422. An unknown id gets the same answer.
        if (_m.Secondaires.RemoveAll(c => c.Id == compteId) == 0)
            throw Refus("deliaison_interdite", "Un compte Riot principal ne se délie pas. Écris au soutien si tu as changé de compte.", 422);
    });

    /// <summary>
    /// Goes through Faire but changes nothing.
    /// </summary>
    public Task RafraichirRiotAsync() => Faire(() => { });

    /// <summary>
    /// Presence is dropped, and the call completes at once without going through Faire.
    /// </summary>
    public Task SignalerPresenceAsync(Presence p) => Task.CompletedTask;

    // ---------------- Connexions à des services : l'autorisation par navigateur ----------------

    /// <summary>Les services connectables : Discord, et Twitch qui n'est pas encore branché.</summary>
    public Task<IReadOnlyList<ConnexionService>> ConnexionsAsync() => Faire<IReadOnlyList<ConnexionService>>(() =>
        [new("discord", _m.Moi.Discord is not null, _m.Moi.Discord,
            _m.Moi.DiscordVisible, _m.Moi.Discord is null ? null : DateTimeOffset.UtcNow.AddDays(-30)),
         new("twitch", false, null, false, null)]);

    /// <summary>
    /// Only the exact lowercase "discord" is accepted.
    /// </summary>
    public Task<DemarrageConnexion> DemarrerConnexionAsync(string service) => Faire(() =>
    {
        if (service != "discord")
            throw Refus("service_inactif", "Ce service n'est pas encore branché.", 422);
        // The state key is the first 12 hex characters of a new GUID. The ten-minute expiry is
        // only part of the answer.
        var etat = Guid.NewGuid().ToString("N")[..12];
        // A key moves from "attente" to "lie" or "refuse", and StatutConnexionAsync reports that
        // value as it is.
        _connexionsEnCours[etat] = "attente";
        return new DemarrageConnexion("simulation://" + service + "?etat=" + etat, etat,
            DateTimeOffset.UtcNow.AddMinutes(10));
    });

    /// <summary>Le clic de l'utilisateur sur la page d'autorisation : à appeler côté tests.</summary>
    public void SimulerAutorisation(string etat, bool accepte)
    {
        // This method is synchronous and does not go through Faire, so it takes _verrou itself.
        lock (_verrou)
        {
            // An unknown state key is ignored without any error.
            if (!_connexionsEnCours.ContainsKey(etat)) return;
            _connexionsEnCours[etat] = accepte ? "lie" : "refuse";
            if (accepte)
            {
                // The linked Discord name is built from the profile name plus "_discord".
                _m.Moi.Discord = _m.Moi.Nom + "_discord";
                Missive("Discord lié", "Ton compte Discord est lié : les équipes sont débloquées.", new LienApp("bestiaire"));
            }
        }
    }

    public Task<StatutConnexion> StatutConnexionAsync(string service, string etat) => Faire(() =>
    {
        // A key that was never issued is reported as expired.
        if (!_connexionsEnCours.TryGetValue(etat, out var resultat))
            return new StatutConnexion("expire", "La demande a expiré. Recommence.");
        // A message comes back only for a refusal. "attente" and "lie" return a null message.
        return new StatutConnexion(resultat, resultat == "refuse" ? "Tu as refusé l'autorisation sur Discord." : null);
    });

    public Task ChangerVisibiliteAsync(string service, bool visible) => Faire(() => _m.Moi.DiscordVisible = visible);

    // ---------------- La fiche ----------------

    private Fiche FicheDe(JoueurS j) => new(j.Poste, j.PosteAlt, j.Recherche, j.Banniere,
        j.Favoris, j.Detestes, j.Presentation, j.Disponibilite);

    public Task<Fiche> FicheAsync() => Faire(() => FicheDe(_m.Moi));

    public Task<Fiche> ModifierFicheAsync(Fiche f)
        => Faire(() =>
        {
            // Checks run in order: the 300-character limit first, then the rule that any disliked
            // champion needs Premium. Both errors name the field at fault.
            if (f.Presentation.Length > 300) throw Refus("presentation", "La présentation fait 300 caractères au plus.", 400, "presentation");
            if ((f.ChampionsDetestes?.Count ?? 0) > 0) throw Refus("forfait_requis", "Les champions détestés viennent avec le forfait Premium.", 403, "championsDetestes");
            var moi = _m.Moi;
            (moi.Poste, moi.PosteAlt, moi.Recherche, moi.Banniere) =
                (f.PosteMain, f.PosteAlt, f.Recherche, f.ChampionBanniere);
            // Only the first five favourites are kept, and extra ones are dropped without an
            // error. The disliked champions are never written here.
            moi.Favoris = [.. f.ChampionsFavoris.Take(5)];
            (moi.Presentation, moi.Disponibilite) = (f.Presentation, f.Disponibilite);
            return FicheDe(moi);
        });

    public Task<Page<JoueurResume>> JoueursAsync(string? recherche, string? poste,
        string? curseur = null)
    {
        // The current player is left out. The search matches the display name or the Riot id, and
        // the role must match exactly. The cursor is ignored, so everything comes in one page with
        // a null next cursor.
        return Faire(() => new Page<JoueurResume>(_m.Joueurs.Values
            .Where(j => j.Id != _m.MoiId)
            .Where(j => string.IsNullOrWhiteSpace(recherche) || j.Affiche.Contains(recherche, StringComparison.OrdinalIgnoreCase)
                || (j.RiotId ?? "").Contains(recherche, StringComparison.OrdinalIgnoreCase))
            .Where(j => string.IsNullOrEmpty(poste) || j.Poste == poste)
            .OrderBy(j => j.Affiche)
            .Select(j => _m.ResumeJoueur(j.Id)).ToList(), null));
    }
    #region Équipes

    private EquipeS EquipeOu404(long id)
    {
        // While teams are read from the server, every lookup fails with code "hors_ligne" but
        // still status 404. Its message depends on ModeMixte.
        if (EquipesLuesAuServeur || !_m.Equipes.TryGetValue(id, out var e))
            throw Refus(EquipesLuesAuServeur ? "hors_ligne" : "introuvable",
                ModeMixte ? "Cette action sur les équipes n'est pas encore en ligne sur le serveur. Fais-la sur le site en attendant." : "Cette équipe n'existe plus.", 404);
        return e;
    }

    /// <summary>
    /// True when the current player id is neither 1 nor at or above MondeSimule.P(0).
    /// </summary>
    private bool ModeMixte => _m.MoiId != 1 && _m.MoiId < MondeSimule.P(0);

    /// <summary>
    /// These two flags are set from outside and switch the team and organisation write paths to
    /// refusals.
    /// </summary>
    public bool EquipesLuesAuServeur { get; set; }
    public bool OrganisationsLuesAuServeur { get; set; }

    /// <summary>Ce que le lot n'a pas encore fait en ligne : dit clairement, jamais silencieusement.</summary>
    private void ActionEquipeHorsLigne()
    {
        // Unlike EquipeOu404, this refusal uses status 501.
        if (EquipesLuesAuServeur)
            throw Refus("hors_ligne", "Cette action sur les équipes n'est pas encore en ligne sur le serveur. Fais-la sur le site en attendant.", 501);
    }

    private void ActionOrganisationHorsLigne()
    {
        if (OrganisationsLuesAuServeur)
            throw Refus("hors_ligne", "Cette action sur les organisations n'est pas encore en ligne sur le serveur. Fais-la sur le site en attendant.", 501);
    }
    /// <summary>
    /// Entries marked Invite are pending invitations and do not count as membership.
    /// </summary>
    private MembreS? MoiDans(EquipeS e) => e.Membres.FirstOrDefault(m => m.JoueurId == _m.MoiId && !m.Invite);

    private EquipeS CommeCapitaine(long id)
    {
        var e = EquipeOu404(id);
        // The property pattern covers both cases: no membership at all, and a member who is not
        // captain.
        if (MoiDans(e) is not { Capitaine: true })
            throw Refus("pas_capitaine", "Seul le capitaine peut faire ça.", 403);
        return e;
    }

    #endregion

    /// <summary>
    /// L'alignement se fige quand l'équipe active participe à un événement qui n'est pas terminé.
    /// </summary>
    private Verrou? VerrouDe(EquipeS e) =>
        _evenementEtat is > 0 and < 6 && _reservation is not null && e.Id == _m.EquipeActive
            ? new(true, "Ta Cup est en cours : l'alignement est figé jusqu'à la fin de l'événement.")
            : null;

    /// <summary>
    /// Each entry stores who the action concerns, the action, who did it, and when.
    /// </summary>
    private void Historique(EquipeS e, long joueur, string action, long? par = null)
        => e.Historique.Add((joueur, action, par, DateTimeOffset.UtcNow));

    private EquipeDetail Detail(EquipeS e, bool gestion)
    {
        var moi = MoiDans(e);
        var aCapitaine = moi?.Capitaine == true;
        var blocage = VerrouDe(e);
        // Counts non-invited members whose role is "main". Five or more sets the complete-roster
        // flag.
        var titulaires = e.Membres.Count(m => m.Role == "main" && !m.Invite);
        // Members are listed with the captain first, then "main" roles, then everyone else.
        // Without gestion, every management field is null. The webhook also needs a captain, and
        // the last two rights also need the roster to be unlocked.
        return new EquipeDetail(
            _m.ResumeEquipe(e.Id), e.Description, null, null,
            [.. e.Membres.Where(m => !m.Invite).OrderByDescending(m => m.Capitaine).ThenBy(m => m.Role == "main" ? 0 : 1).Select(_m.MembreDe)],
            titulaires >= 5,
            e.Horaire, e.Objectifs, e.EloMin, e.EloMax, e.Tier, e.Attentes, e.Scrims, e.Besoins, "na1", [], [.. e.Annonces.OrderByDescending(a => a.CreeLe)],
            gestion ? e.Code : null,
            gestion ? "garnevan://equipe?code=" + e.Code : null,
            gestion ? [.. e.Invitations.Select(i => new JoueurEnAttente(_m.ResumeJoueur(i.Key), i.Value))] : null,
            gestion ? [.. e.Demandes.Select(i => new JoueurEnAttente(_m.ResumeJoueur(i.Key), i.Value))] : null,
            gestion ? [.. e.Membres.Where(m => m.Invite).Select(_m.MembreDe)] : null,
            gestion ? [.. e.Bannis.Select(b => new Banni(_m.ResumeJoueur(b.JoueurId), _m.ResumeJoueur(b.ParId), b.Le))] : null,
            gestion && aCapitaine ? e.Webhook : null,
            gestion ? blocage : null,
            gestion ? new DroitsEquipe(aCapitaine, aCapitaine, aCapitaine && blocage is null,
                aCapitaine && blocage is null) : null);
    }

    /// <summary>
    /// Passing recrute as null or false turns that filter off.
    /// </summary>
    public Task<Page<EquipeResume>> EquipesAsync(string? recherche, bool? recrute, string? curseur = null)
        => Faire(() => new Page<EquipeResume>(_m.Equipes.Values
            .Where(e => string.IsNullOrWhiteSpace(recherche) || e.Nom.Contains(recherche, StringComparison.OrdinalIgnoreCase)
                || e.Tag.Contains(recherche, StringComparison.OrdinalIgnoreCase))
            .Where(e => recrute != true || e.Recrute)
            .OrderBy(e => e.Nom).Select(e => _m.ResumeEquipe(e.Id)).ToList(), null));

    /// <summary>
    /// This public view never includes management data.
    /// </summary>
    public Task<EquipeDetail> EquipeAsync(string slug)
        => Faire(() => Detail(_m.Equipes.Values.FirstOrDefault(e => e.Slug == slug)
             ?? throw Refus("introuvable", "Cette équipe n'existe pas.", 404), gestion: false));

    public Task<IReadOnlyList<MonEquipe>> MesEquipesAsync()
        => Faire<IReadOnlyList<MonEquipe>>(() => _m.EquipesDe(_m.MoiId).Select(e =>
        {
            // The null-forgiving operator assumes each team from EquipesDe holds the current
            // player as a non-invited member.
            var m = MoiDans(e)!;
            return new MonEquipe(_m.ResumeEquipe(e.Id), m.Role, m.Capitaine, e.Id == _m.EquipeActive);
        }).ToList());

    /// <summary>Dit si l'identifiant est celui de l'équipe de démonstration.</summary>
    public bool EstEquipeDemo(long id) { lock (_verrou) { return _m.EquipeDuMoi?.Id == id; } }

    /// <summary>La vue de gestion de l'équipe de démonstration.</summary>
    public Task<EquipeDetail> GestionEquipeDemoAsync(long id) => Faire(() =>
    {
        // Skips EquipeOu404, so the demo team stays manageable even while teams are read from the
        // server.
        var e = _m.EquipeDuMoi;
        if (e is null || e.Id != id)
            throw Refus("introuvable", "Cette équipe n'existe plus.", 404);
        return Detail(e, gestion: true);
    });

    /// <summary>Vue de gestion, réservée aux membres : le code, les en-attente, le verrou.</summary>
    public Task<EquipeDetail> GestionEquipeAsync(long id)
        => Faire(() =>
        {
            var e = EquipeOu404(id);
            // Any non-invited member may open the management view, not only the captain.
            if (MoiDans(e) is null) throw Refus("pas_membre", "Tu ne fais pas partie de cette équipe.", 403);
            return Detail(e, gestion: true);
        });

    public Task<EquipeDetail> CreerEquipeAsync(NouvelleEquipe n) => Faire(() =>
    {
        // The offline check comes first, so no other validation runs in server mode.
        ActionEquipeHorsLigne();
        Barrieres();
        var moi = _m.Moi;
        // Both a verified Riot link and a Discord link are required.
        if (!moi.Verifie || moi.Discord is null)
            throw Refus("riot_discord_requis", "Pour fonder une équipe, lie d'abord ton compte Riot et ton compte Discord.", 403);
        var nom = n.Nom.Trim();
        var tag = n.Tag.Trim().ToUpperInvariant();
        // Lengths are checked after trimming. For example, "  Ab  " becomes "Ab", which has length
        // 2 and is refused.
        if (nom.Length is < 3 or > 32) throw Refus("nom", "Le nom de l'équipe fait de 3 à 32 caractères.", 400, "nom");
        // " gx1 " becomes "GX1", which passes: three ASCII letters or digits.
        if (tag.Length is < 2 or > 3 || !tag.All(char.IsAsciiLetterOrDigit))
            throw Refus("tag", "Le tag fait 2 ou 3 lettres ou chiffres, comme dans League of Legends.", 400, "tag");
        // Names are compared without regard to case, so "Lions" blocks "LIONS".
        if (_m.Equipes.Values.Any(e => string.Equals(e.Nom, nom, StringComparison.OrdinalIgnoreCase)))
            throw Refus("nom_pris", "Une équipe porte déjà ce nom.", 409, "nom");
        var id = _m.Nouvel();
        // The join code is the tag, a dash and a number from 1000 to 9998. The Cup division is
        // chosen from the creator's rank tier.
        var e = new EquipeS
        {
            Id = id, Nom = nom, Tag = tag, Slug = MondeSimule.Slug(nom),
            Description = n.Description.Trim(), Code = $"{tag}-{Random.Shared.Next(1000, 9999)}",
            Cup = moi.Palier is "PLATINUM" or "EMERALD" or "DIAMOND" ? "division_ultra_toxique"
                : moi.Palier is "MASTER" or "GRANDMASTER" or "CHALLENGER" ? "supreme_toxicite" : "division_toxique",
            Membres = [new() { JoueurId = _m.MoiId, Capitaine = true, Role = "main", Arrive = DateTimeOffset.UtcNow }]
        };
        Historique(e, _m.MoiId, "creation");
        _m.Equipes[id] = e;
        // The new team becomes the active team only when none is set yet.
        _m.EquipeActive ??= id;
        Signaler("equipe", id.ToString());
        return Detail(e, gestion: true);
    });

    public Task<EquipeDetail> ModifierEquipeAsync(long id, ModificationEquipe mod)
        => Faire(() =>
        {
            // The captain check runs before any field is changed.
            var e = CommeCapitaine(id);
            if (mod.Nom is not null)
            {
                if (mod.Nom.Trim().Length is < 3 or > 32) throw Refus("nom", "Le nom de l'équipe fait de 3 à 32 caractères.", 400, "nom");
                e.Nom = mod.Nom.Trim();
            }
            if (mod.Tag is not null)
            {
                var t = mod.Tag.Trim().ToUpperInvariant();
                // Resubmitting the current tag skips validation.
                if (t != e.Tag && (t.Length is < 2 or > 3 || !t.All(char.IsAsciiLetterOrDigit)))
                    throw Refus("tag", "Un nouveau tag fait 2 ou 3 lettres ou chiffres, comme dans League of Legends.", 400, "tag");
                e.Tag = t;
            }
            if (mod.Description is not null) e.Description = mod.Description.Trim();
            if (mod.Recrute is not null) e.Recrute = mod.Recrute.Value;
            // The lists are copied, so later changes to the request do not touch the team.
            if (mod.Horaire is not null) e.Horaire = [.. mod.Horaire];
            if (mod.Objectifs is not null) e.Objectifs = [.. mod.Objectifs];
            if (mod.EloMin is not null) e.EloMin = mod.EloMin;
            if (mod.EloMax is not null) e.EloMax = mod.EloMax;
            if (mod.Tier is not null) e.Tier = mod.Tier.Value;
            if (mod.Attentes is not null) e.Attentes = mod.Attentes;
            if (mod.Scrims != null) e.Scrims = mod.Scrims;
            return Detail(e, gestion: true);
        });

    public Task ChangerBesoinsAsync(long id, IReadOnlyList<string> besoins)
        => Faire(() => CommeCapitaine(id).Besoins = [.. besoins]);

    public Task ChangerWebhookEquipeAsync(long id, string url)
        => Faire(() =>
        {
            // An empty string passes and clears the webhook. The prefix check is case-sensitive.
            if (url.Length > 0 && !url.StartsWith("https://discord.com/api/webhooks/"))
                throw Refus("webhook", "Seules les adresses https://discord.com/api/webhooks/… sont acceptées.", 400, "url");
            // The URL is validated before the captain check, so a bad URL gives a 400 even to a
            // non-captain.
            CommeCapitaine(id).Webhook = url;
        });
}
