/*
 * Team and organisation operations of the in-memory simulated API. Each public method wraps its
 * body in Faire to produce the Task, and refusals are exceptions built by Refus from a code, a
 * message, an HTTP-like status and sometimes a field name. Rights are checked through EquipeOu404,
 * CommeCapitaine, OrgOu404 and CommeChef before any state changes. The methods then change the
 * shared world in _m (Equipes, Organisations, EquipeActive) and return a view from Detail or
 * DetailOrg. Arrivals in a team go through Ajouter, which enforces bans, the 10-member cap and the
 * 5 main slots. While VerrouDe reports a Cup lock, main players cannot leave, be removed or be
 * banned.
 */
namespace garnevan.sydario.com.Services.Api.Simulation;

/// <summary>
/// Faux serveur en mémoire : il obéit aux MÊMES règles que le vrai (équipes, organisations, tournois,
/// messagerie, notifications) pour que les écrans et les tests ne mentent pas. Les effets de bord du
/// vrai serveur (webhook Discord du chef, mail, envoi sur le VPS) y sont simplement absents.
/// </summary>
public sealed partial class ApiBriberixSimulee : IApiBriberix
{
    /// <summary>
    /// The length check runs before CommeCapitaine, so a too-short text is refused with 400 before
    /// any rights check. The text is trimmed before it is measured and stored, so "  abcd  " trims
    /// to 4 characters and is refused.
    /// </summary>
    public Task AnnoncerEquipeAsync(long id, string sorte, string texte)
        => Faire(() =>
        {
            if (texte.Trim().Length < 5) throw Refus("texte", "Écris une annonce d'au moins 5 caractères.", 400, "texte");
            CommeCapitaine(id).Annonces.Add(new Annonce(sorte, texte.Trim(), DateTimeOffset.UtcNow, null));
        });

    /// <summary>
    /// Random.Shared.Next(1000, 9999) excludes its upper bound, so the suffix ranges from 1000 to
    /// 9998 (for example "ABC-4821"). Once the code is replaced, the old one no longer matches in
    /// RejoindreEquipeAsync.
    /// </summary>
    public Task<string> RegenererCodeEquipeAsync(long id)
        => Faire(() =>
        {
            var e = CommeCapitaine(id);
            return e.Code = $"{e.Tag}-{Random.Shared.Next(1000, 9999)}";
        });

    public Task<EquipeDetail> RejoindreEquipeAsync(string code)
        => Faire(() =>
        {
            // Checks run in this order: offline and barrier checks, then the Riot/Discord
            // requirement (403), then the code lookup (404). A user without linked accounts
            // therefore never learns whether a code is valid.
            ActionEquipeHorsLigne();
            Barrieres();
            if (!_m.Moi.Verifie || _m.Moi.Discord == null)
                throw Refus("riot_discord_requis", "Pour rejoindre une équipe, lie d'abord ton compte Riot et ton compte Discord.", 403);
            // The code is trimmed and compared case-insensitively, so " abc-1234" matches
            // "ABC-1234". If several teams share a code, the first one found wins.
            var e = _m.Equipes.Values.FirstOrDefault(x => string.Equals(x.Code, code.Trim(), StringComparison.OrdinalIgnoreCase))
                    ?? throw Refus("code_invalide", "Ce code d'invitation ne correspond à aucune équipe.", 404, "code");
            Ajouter(e, _m.MoiId);
            return Detail(e, gestion: true);
        });

    /// <summary>
    /// Shared by RejoindreEquipeAsync and RepondreDemandeAsync. Rows marked Invite are ignored by
    /// every count, so they neither block entry nor take a slot. The role is main while fewer than
    /// 5 non-invite mains exist, otherwise sub. With 5 mains and 2 subs, the 8th arrival becomes a
    /// sub, and an 11th arrival is refused by the cap.
    /// </summary>
    private void Ajouter(EquipeS e, long joueur)
    {
        if (e.Membres.Any(m => m.JoueurId == joueur && !m.Invite)) throw Refus("deja_membre", "Tu fais déjà partie de cette équipe.", 409);
        if (e.Bannis.Any(b => b.JoueurId == joueur)) throw Refus("banni", "Ce joueur est banni de cette équipe. Le capitaine doit d'abord lever le bannissement.", 422);
        if (e.Membres.Count(m => !m.Invite) >= 10) throw Refus("equipe_pleine", "L'équipe a déjà 10 membres.", 422);
        var role = e.Membres.Count(m => m.Role == "main" && !m.Invite) < 5
            ? "main" : "sub";
        e.Membres.Add(new MembreS { JoueurId = joueur, Role = role, Arrive = DateTimeOffset.UtcNow });
        // Arrival consumes any pending invitation and join request for this player. Removing a
        // missing key does nothing.
        e.Invitations.Remove(joueur);
        e.Demandes.Remove(joueur);
        Historique(e, joueur, "arrivee", null);
        // ??= only fills an empty active team, so a user who joins a second team keeps the current
        // one active.
        if (joueur == _m.MoiId) _m.EquipeActive ??= e.Id;
        Signaler("equipe", e.Id.ToString(), null);
    }

    public Task<Moi> ChoisirEquipeActiveAsync(long id)
        => Faire(() =>
        {
            ActionEquipeHorsLigne();
            // The team must exist (404) and the user must be a non-invite member (403) before the
            // active team changes. The returned Moi is rebuilt afterwards, so it reflects the new
            // choice.
            if (MoiDans(EquipeOu404(id)) == null) throw Refus("pas_membre", "Tu ne fais pas partie de cette équipe.", 403);
            _m.EquipeActive = id;
            return ConstruireMoi();
        });

    public Task QuitterEquipeAsync(long id)
        => Faire(() =>
        {
            var e = EquipeOu404(id);
            var mon = MoiDans(e) ?? throw Refus("pas_membre", "Tu ne fais pas partie de cette équipe.", 403);
            // During a Cup only subs may leave. A captain may leave only when alone, so a team is
            // never left with members but no captain through this path.
            if (VerrouDe(e) != null && mon.Role == "main")
                throw Refus("alignement_fige", "Ta Cup est en cours : un joueur principal ne peut pas quitter l'équipe avant la fin.", 422);
            if (mon.Capitaine && e.Membres.Count(m => !m.Invite) > 1)
                throw Refus("capitaine_doit_ceder", "Cède d'abord le capitanat à un autre membre, ou dissous l'équipe.", 422);
            e.Membres.Remove(mon);
            Historique(e, _m.MoiId, "depart", null);
            // The team is deleted once its member list is empty, taking its invitations, requests
            // and history with it.
            if (e.Membres.Count == 0) _m.Equipes.Remove(id);
            // The active team falls back to the user's first remaining team, or null if none is
            // left.
            if (_m.EquipeActive == id) _m.EquipeActive = _m.EquipesDe(_m.MoiId).FirstOrDefault()?.Id;
        });

    public Task DissoudreEquipeAsync(long id)
        => Faire(() =>
        {
            var e = CommeCapitaine(id);
            if (VerrouDe(e) != null) throw Refus("alignement_fige", "Impossible de dissoudre l'équipe pendant sa Cup.", 422);
            _m.Equipes.Remove(id);
            if (_m.EquipeActive == id) _m.EquipeActive = _m.EquipesDe(_m.MoiId).FirstOrDefault()?.Id;
            // A pending reservation is cleared only when the user ends up with no active team at
            // all.
            if (_reservation != null && _m.EquipeActive == null) _reservation = null;
        });

    /// <summary>
    /// Only validates that the team exists and that the trimmed text has at least 10 characters.
    /// Nothing is stored here.
    /// </summary>
    public Task EcrireAEquipeAsync(long id, string texte)
        => Faire(() =>
        {
            EquipeOu404(id);
            if (texte.Trim().Length < 10) throw Refus("texte", "Écris un message d'au moins 10 caractères.", 400, "texte");
        });

    /// <summary>
    /// Invite rows do not count as membership, so an invited player gives 404 here.
    /// </summary>
    MembreS MembreOu404(EquipeS e, long joueurId)
        => e.Membres.FirstOrDefault(m => m.JoueurId == joueurId && !m.Invite)
           ?? throw Refus("introuvable", "Ce joueur ne fait pas partie de l'équipe.", 404);

    public Task<EquipeDetail> ChangerRoleMembreAsync(long equipeId, long joueurId, string role)
        => Faire(() =>
        {
            var e = CommeCapitaine(equipeId);
            if (VerrouDe(e) != null) throw Refus("alignement_fige", "Ta Cup est en cours : l'alignement est figé.", 422);
            var m = MembreOu404(e, joueurId);
            // The cap applies only when promoting a non-main. With 5 mains, promoting a sub is
            // refused, but setting an existing main to "main" passes. Any other role string is
            // stored as is.
            if (role == "main" && m.Role != "main"
                && e.Membres.Count(x => x.Role == "main" && !x.Invite) >= 5)
                throw Refus("equipe_pleine", "L'équipe a déjà 5 joueurs principaux. Passe d'abord un principal en remplaçant.", 422);
            m.Role = role;
            Historique(e, joueurId, "role", _m.MoiId);
            return Detail(e, gestion: true);
        });

    public Task<EquipeDetail> CederCapitanatAsync(long equipeId, long joueurId)
        => Faire(() =>
        {
            var e = CommeCapitaine(equipeId);
            var m = MembreOu404(e, joueurId);
            // Every row is cleared first, so exactly one row ends up as captain. This path is not
            // blocked by the Cup lock.
            foreach (var x in e.Membres) x.Capitaine = false;
            m.Capitaine = true;
            Historique(e, joueurId, "capitaine", _m.MoiId);
            return Detail(e, gestion: true);
        });

    public Task<EquipeDetail> RetirerMembreAsync(long equipeId, long joueurId)
        => Faire(() =>
        {
            var e = CommeCapitaine(equipeId);
            var m = MembreOu404(e, joueurId);
            // The captain is matched by flag, so once the captaincy has moved, the former captain
            // can be removed like anyone else.
            if (m.Capitaine) throw Refus("capitaine", "Le capitaine ne peut pas se retirer lui-même : quitte l'équipe ou cède le capitanat.", 422);
            if (VerrouDe(e) != null && m.Role == "main")
                throw Refus("alignement_fige", "Ta Cup est en cours : un joueur principal ne peut pas être retiré.", 422);
            e.Membres.Remove(m);
            Historique(e, joueurId, "retrait", _m.MoiId);
            return Detail(e, gestion: true);
        });

    public Task<EquipeDetail> BannirAsync(long equipeId, long joueurId)
        => Faire(() =>
        {
            var e = CommeCapitaine(equipeId);
            if (joueurId == _m.MoiId) throw Refus("soi_meme", "Tu ne peux pas te bannir toi-même.", 422);
            // RemoveAll drops every row of the player, including invite rows. The ban is recorded
            // even for a player who was never a member. Banning twice appends a second entry.
            if (VerrouDe(e) != null && e.Membres.Any(m => m.JoueurId == joueurId && m.Role == "main"))
                throw Refus("alignement_fige", "Ta Cup est en cours : un joueur principal ne peut pas être banni.", 422);
            e.Membres.RemoveAll(m => m.JoueurId == joueurId);
            e.Bannis.Add((joueurId, _m.MoiId, DateTimeOffset.UtcNow));
            Historique(e, joueurId, "banni", _m.MoiId);
            return Detail(e, gestion: true);
        });

    public Task<EquipeDetail> LeverBannissementAsync(long equipeId, long joueurId)
        => Faire(() =>
        {
            var e = CommeCapitaine(equipeId);
            // All ban entries for the player are removed at once. The history entry is written
            // even if no ban existed.
            e.Bannis.RemoveAll(b => b.JoueurId == joueurId);
            Historique(e, joueurId, "debanni", _m.MoiId);
            return Detail(e, gestion: true);
        });

    public Task<EquipeDetail> InviterJoueurAsync(long equipeId, string joueur)
        => Faire(() =>
        {
            var e = CommeCapitaine(equipeId);
            // The target is resolved by username or Riot ID. Bans are not checked here, so a
            // banned player can be invited, but Ajouter refuses him when he arrives.
            var cible = _m.Trouver(joueur) ?? throw Refus("joueur_introuvable",
                "Joueur introuvable. Écris son nom d'utilisateur ou son Riot ID (Nom#TAG).", 404, "joueur");
            if (e.Membres.Any(m => m.JoueurId == cible.Id && !m.Invite)) throw Refus("deja_membre", cible.Affiche + " fait déjà partie de l'équipe.", 409, "joueur");
            if (e.Invitations.ContainsKey(cible.Id)) throw Refus("deja_invite", cible.Affiche + " est déjà invité.", 409, "joueur");
            // Keyed by player id, so at most one invitation per player. The timestamp records when
            // it was sent.
            e.Invitations[cible.Id] = DateTimeOffset.UtcNow;
            return Detail(e, gestion: true);
        });

    public Task<EquipeDetail> AnnulerInvitationAsync(long equipeId, long joueurId)
        => Faire(() =>
        {
            var e = CommeCapitaine(equipeId);
            // Cancelling a missing invitation is a no-op that still returns the view, not a 404.
            e.Invitations.Remove(joueurId);
            return Detail(e, gestion: true);
        });

    public Task DemanderARejoindreAsync(long equipeId, string message)
        => Faire(() =>
        {
            // A repeated request overwrites the earlier timestamp through the indexer instead of
            // adding a second entry.
            Barrieres();
            var e = EquipeOu404(equipeId);
            if (MoiDans(e) != null) throw Refus("deja_membre", "Tu fais déjà partie de cette équipe.", 409);
            if (!e.Recrute) throw Refus("ne_recrute_pas", "Cette équipe ne recrute pas en ce moment.", 422);
            e.Demandes[_m.MoiId] = DateTimeOffset.UtcNow;
        });

    public Task<EquipeDetail> RepondreDemandeAsync(long equipeId, long joueurId, bool accepter)
        => Faire(() =>
        {
            var e = CommeCapitaine(equipeId);
            // The request is consumed before Ajouter runs. If Ajouter then refuses (ban, full
            // team), the exception propagates and the request is already gone.
            if (!e.Demandes.Remove(joueurId)) throw Refus("introuvable", "Cette demande n'existe plus.", 404);
            if (accepter) Ajouter(e, joueurId);
            return Detail(e, gestion: true);
        });

    public Task<IReadOnlyList<HistoriqueEquipe>> HistoriqueEquipeAsync(long id)
        => Faire<IReadOnlyList<HistoriqueEquipe>>(() => EquipeOu404(id).Historique
            .OrderByDescending(h => h.Quand)
            .Select(h => new HistoriqueEquipe(_m.ResumeJoueur(h.Joueur), h.Evenement, h.Acteur.HasValue ? _m.ResumeJoueur(h.Acteur.Value) : null, h.Quand))
            .ToList());
    OrgS OrgOu404(long id)
    {
        // When organisations are read from the server, every local lookup throws "hors_ligne" with
        // 404, even for an existing id. The message depends only on ModeMixte, so in mixed mode a
        // truly missing organisation also gets the "not online yet" text.
        if (OrganisationsLuesAuServeur || !_m.Organisations.TryGetValue(id, out var o))
            throw Refus(OrganisationsLuesAuServeur ? "hors_ligne" : "introuvable",
                ModeMixte ? "Cette action sur les organisations n'est pas encore en ligne sur le serveur. Fais-la sur le site en attendant." : "Cette organisation n'existe plus.", 404);
        return o;
    }

    /// <summary>
    /// Runs OrgOu404 first, so a missing organisation gives 404 before the 403 chef check.
    /// </summary>
    OrgS CommeChef(long id) { var o = OrgOu404(id); if (o.ChefId != _m.MoiId) throw Refus("pas_chef", "Seul le chef de l'organisation peut faire ça.", 403); return o; }

    OrganisationDetail DetailOrg(OrgS o, bool gestion)
    {
        // Teams are found by scanning OrgId rather than through a list stored on the organisation,
        // so linking or unlinking a team only has to set e.OrgId.
        var equipes = _m.Equipes.Values.Where(e => e.OrgId == o.Id).ToList();
        var monEquipe = _m.EquipeDuMoi;
        // Management fields are filled only when gestion is true, otherwise null. Team invitations
        // and requests are filtered to teams still in _m.Equipes, so dissolved teams drop out. A
        // tournament is flagged when the user's active team is registered for it.
        return new OrganisationDetail(_m.ResumeOrg(o.Id), o.Description, null, o.Represente,
            equipes.Select(e => _m.ResumeEquipe(e.Id)).ToList(),
            o.Joueurs.Select(_m.ResumeJoueur).ToList(),
            Array.Empty<LienProfil>(),
            o.Annonces.OrderByDescending(a => a.CreeLe).ToList(),
            o.Tournois.Select(t => new TournoiOrgResume(t.Id, t.Nom, t.Image, t.Le, t.Statut, monEquipe != null && t.EquipesInscrites.Contains(monEquipe.Id))).ToList(),
            o.ChefId == _m.MoiId, gestion ? o.Code : null,
            gestion ? o.InvitationsEquipes.Where(_m.Equipes.ContainsKey).Select(_m.ResumeEquipe).ToList() : null,
            gestion ? o.InvitationsJoueurs.Select(_m.ResumeJoueur).ToList() : null,
            gestion ? o.Demandes.Where(_m.Equipes.ContainsKey).Select(_m.ResumeEquipe).ToList() : null,
            gestion ? o.Webhook : null,
            gestion ? o.Charte : null,
            gestion ? o.PagePresentation : null,
            null, null, null);
    }

    // ---- Organisations ----
    public Task<Page<OrganisationAnnuaire>> OrganisationsAsync(string? recherche, string? curseur = null)
        => Faire(() => new Page<OrganisationAnnuaire>(_m.Organisations.Values
            .Where(o => string.IsNullOrWhiteSpace(recherche) || o.Nom.Contains(recherche!, StringComparison.OrdinalIgnoreCase))
            .Select(o => new OrganisationAnnuaire(_m.ResumeOrg(o.Id), _m.Equipes.Values.Count(e => e.OrgId == o.Id))).ToList(), null));

    /// <summary>
    /// The slug must match exactly. This path skips OrgOu404, so it still answers when
    /// organisations are read from the server.
    /// </summary>
    public Task<OrganisationDetail> OrganisationAsync(string slug)
        => Faire(() => DetailOrg(_m.Organisations.Values.FirstOrDefault(o => o.Slug == slug)
                                  ?? throw Refus("introuvable", "Cette organisation n'existe pas.", 404), gestion: false));

    public Task<IReadOnlyList<MonOrganisation>> MesOrganisationsAsync()
        => Faire<IReadOnlyList<MonOrganisation>>(() =>
        {
            var liste = new List<MonOrganisation>();
            foreach (var o in _m.Organisations.Values)
            {
                // An organisation is listed once: as "equipe" when one of the user's teams belongs
                // to it, otherwise as "personnel" when the user is a listed player or its chef.
                if (_m.EquipesDe(_m.MoiId).Any(e => e.OrgId == o.Id))
                    liste.Add(new MonOrganisation(_m.ResumeOrg(o.Id), "equipe", o.ChefId == _m.MoiId));
                else if (o.Joueurs.Contains(_m.MoiId) || o.ChefId == _m.MoiId)
                    liste.Add(new MonOrganisation(_m.ResumeOrg(o.Id), "personnel", o.ChefId == _m.MoiId));
            }
            return liste;
        });

    public Task<OrganisationDetail> GestionOrganisationAsync(long id)
        => Faire(() => DetailOrg(OrgOu404(id), OrgOu404(id).ChefId == _m.MoiId));

    public Task<OrganisationDetail> CreerOrganisationAsync(string nom, string tag, string description)
        => Faire(() =>
        {
            ActionOrganisationHorsLigne();
            Barrieres();
            var e = _m.EquipeDuMoi;
            // The founder must be captain of the active team, and that team must not already
            // belong to an organisation.
            if (e == null || MoiDans(e) is not { Capitaine: true }) throw Refus("pas_capitaine", "Il faut être capitaine d'une équipe pour fonder une organisation.", 403);
            if (e.OrgId != null) throw Refus("deja_dans_org", "Ton équipe fait déjà partie d'une organisation : quitte-la d'abord.", 422);
            // Lengths are measured after trimming. For example, tag " ab " gives Tag "AB" and Code
            // "ORDRE-AB".
            if (nom.Trim().Length is < 3 or > 40) throw Refus("nom", "Le nom fait de 3 à 40 caractères.", 400, "nom");
            if (tag.Trim().Length is < 2 or > 5) throw Refus("tag", "Le tag fait de 2 à 5 caractères.", 400, "tag");
            var id = _m.Nouvel();
            var org = new OrgS { Id = id, Nom = nom.Trim(), Tag = tag.Trim().ToUpperInvariant(),
                                 Slug = MondeSimule.Slug(nom), Description = description.Trim(), ChefId = _m.MoiId, Code = "ORDRE-" + tag.Trim().ToUpperInvariant() };
            _m.Organisations[id] = org;
            // Linking the founding team is what makes MesOrganisationsAsync report this
            // organisation as "equipe".
            e.OrgId = id;
            return DetailOrg(org, gestion: true);
        });

    public Task<OrganisationDetail> ModifierOrganisationAsync(long id, ModificationOrganisation mod)
        => Faire(() =>
        {
            var o = CommeChef(id);
            // Only non-null fields change. An empty string is not null, so it clears the field
            // after trimming.
            if (mod.Nom != null) o.Nom = mod.Nom.Trim();
            if (mod.Tag != null) o.Tag = mod.Tag.Trim().ToUpperInvariant();
            if (mod.Description != null) o.Description = mod.Description.Trim();
            // A representation with a blank name resets it to null instead of storing an empty
            // entry.
            if (mod.Represente != null) o.Represente = string.IsNullOrWhiteSpace(mod.Represente.Nom) ? null : mod.Represente;
            if (mod.Charte != null) o.Charte = mod.Charte.Trim();
            if (mod.PagePresentation != null) o.PagePresentation = mod.PagePresentation.Trim();
            return DetailOrg(o, gestion: true);
        });

    public Task<OrganisationDetail> RejoindreOrganisationAsync(string code)
        => Faire(() =>
        {
            ActionOrganisationHorsLigne();
            var e = _m.EquipeDuMoi;
            if (e == null || MoiDans(e) is not { Capitaine: true }) throw Refus("pas_capitaine", "Seul un capitaine peut faire entrer son équipe dans une organisation.", 403);
            // The code is trimmed and matched case-insensitively, like team codes.
            var o = _m.Organisations.Values.FirstOrDefault(x => string.Equals(x.Code, code.Trim(), StringComparison.OrdinalIgnoreCase))
                    ?? throw Refus("code_invalide", "Ce code ne correspond à aucune organisation.", 404, "code");
            // OrgId is overwritten, so a team already in another organisation moves to this one.
            e.OrgId = o.Id;
            return DetailOrg(o, gestion: false);
        });

    public Task DemanderAdhesionAsync(long organisationId)
        => Faire(() =>
        {
            var e = _m.EquipeDuMoi;
            // Rights and duplicate checks (403, 409) run before the organisation lookup, so they
            // take precedence over a 404.
            if (e == null || MoiDans(e) is not { Capitaine: true }) throw Refus("pas_capitaine", "Seul un capitaine peut demander l'adhésion de son équipe.", 403);
            if (e.OrgId == organisationId) throw Refus("deja_dans_org", "Ton équipe fait déjà partie de cette organisation.", 409);
            OrgOu404(organisationId).Demandes.Add(e.Id);
        });

    public Task<OrganisationDetail> RepondreAdhesionAsync(long organisationId, long equipeId, bool accepter)
        => Faire(() =>
        {
            var o = CommeChef(organisationId);
            if (!o.Demandes.Remove(equipeId)) throw Refus("introuvable", "Cette demande n'existe plus.", 404);
            // The request is removed whatever the answer. An accepted team is linked only if it
            // still exists, so a dissolved team is dropped without an error.
            if (accepter && _m.Equipes.TryGetValue(equipeId, out var e)) e.OrgId = o.Id;
            return DetailOrg(o, gestion: true);
        });
}
