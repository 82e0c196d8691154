/*
 * Simulates the interface's organisation, invitation, notification, scrim, search, team-search and
 * pool endpoints in memory, reading and mutating the shared world held in _m. Every public method
 * runs its body through Faire, and rejections are thrown as Refus exceptions carrying a code, a
 * message, an HTTP-style status and sometimes a field name. Organisation changes mostly go through
 * CommeChef, while team actions check the Capitaine flag that MoiDans returns for the player's
 * team. Scrims are records: each change first recomputes rights with AvecDroits, then builds a
 * copy with `with` and swaps it into _m.Scrims with RemplacerScrim. The "kind:id" invitation ids
 * built by InvitationsDuMoi are the ones RepondreInvitationAsync splits back apart.
 */
namespace garnevan.sydario.com.Services.Api.Simulation;

public sealed partial class ApiBriberixSimulee : IApiBriberix
{
    public Task<OrganisationDetail> InviterEquipeAsync(long organisationId, string equipe) => Faire(() =>
    {
        var org = CommeChef(organisationId);
        // The input is trimmed and compared case-insensitively against both name and tag, and the
        // first team matching either is used, so "ABC" finds a team tagged "abc".
        var cible = _m.Equipes.Values.FirstOrDefault(e => string.Equals(e.Nom, equipe.Trim(), StringComparison.OrdinalIgnoreCase)
            || string.Equals(e.Tag, equipe.Trim(), StringComparison.OrdinalIgnoreCase))
            ?? throw Refus("introuvable", "Équipe introuvable : écris son nom ou son tag.", 404, "equipe");
        // Refused with 409 only when the team already belongs to this organisation; a team in
        // another organisation can still be invited.
        if (cible.OrgId == org.Id) throw Refus("deja_dans_org", "Cette équipe fait déjà partie de l'organisation.", 409, "equipe");
        org.InvitationsEquipes.Add(cible.Id);
        return DetailOrg(org, gestion: true);
    });

    public Task<OrganisationDetail> RetirerEquipeAsync(long organisationId, long equipeId) => Faire(() =>
    {
        var org = CommeChef(organisationId);
        // The pending invitation is dropped whether or not the team is a member, so this one call
        // both cancels an invitation and removes a member team.
        org.InvitationsEquipes.Remove(equipeId);
        if (_m.Equipes.TryGetValue(equipeId, out var eq) && eq.OrgId == org.Id)
        {
            // The player's own team is protected only when the player captains it; other teams are
            // detached by clearing OrgId.
            if (_m.EquipesDe(_m.MoiId).Any(x => x.Id == equipeId && MoiDans(x)!.Capitaine))
                throw Refus("equipe_du_chef", "L'équipe du chef reste dans l'organisation.", 422);
            eq.OrgId = null;
        }
        return DetailOrg(org, gestion: true);
    });

    public Task<OrganisationDetail> InviterJoueurOrganisationAsync(long organisationId, string joueur) => Faire(() =>
    {
        var org = CommeChef(organisationId);
        var cible = _m.Trouver(joueur)
            ?? throw Refus("joueur_introuvable", "Joueur introuvable. Écris son nom d'utilisateur ou son Riot ID (Nom#TAG).", 404, "joueur");
        if (org.Joueurs.Contains(cible.Id)) throw Refus("deja_membre", "Ce joueur fait déjà partie de l'organisation.", 409, "joueur");
        org.InvitationsJoueurs.Add(cible.Id); // une invitation personnelle ne change pas l'équipe d'origine
        return DetailOrg(org, gestion: true);
    });

    public Task<OrganisationDetail> RetirerJoueurOrganisationAsync(long organisationId, long joueurId) => Faire(() =>
    {
        // Removing yourself only needs the organisation to exist; removing anyone else requires
        // CommeChef to accept the caller.
        var org = joueurId == _m.MoiId ? OrgOu404(organisationId) : CommeChef(organisationId);
        org.Joueurs.Remove(joueurId);
        org.InvitationsJoueurs.Remove(joueurId);
        // The management view is returned only when the caller is still the leader, for example
        // after a member removes themself.
        return DetailOrg(org, gestion: org.ChefId == _m.MoiId);
    });

    public Task QuitterOrganisationAsync(long organisationId) => Faire(() =>
    {
        var org = OrgOu404(organisationId);
        // The leader's refusal comes before any other check, so a leader who also captains a
        // member team cannot use this path.
        if (org.ChefId == _m.MoiId)
            throw Refus("chef", "Le chef ne quitte pas son organisation : dissous-la, ou passe-la à quelqu'un d'autre sur le site.", 422);
        // Un capitaine retire son ÉQUIPE de l'organisation ; sinon le joueur se retire seul.
        if (_m.EquipeDuMoi?.OrgId == org.Id && MoiDans(_m.EquipeDuMoi)!.Capitaine)
            _m.EquipeDuMoi.OrgId = null;
        else org.Joueurs.Remove(_m.MoiId);
    });

    public Task DissoudreOrganisationAsync(long organisationId) => Faire(() =>
    {
        var org = CommeChef(organisationId);
        // MoiDans(e)?.Capitaine != true also counts teams the player is not in at all, so the only
        // member team allowed to remain is one the player captains; that team is then detached
        // below before the organisation is deleted.
        if (_m.Equipes.Values.Count(e => e.OrgId == org.Id && MoiDans(e)?.Capitaine != true) > 0)
            throw Refus("equipes_restantes", "D'autres équipes font encore partie de l'organisation : retire-les d'abord.", 422);
        foreach (var e in _m.Equipes.Values.Where(e => e.OrgId == org.Id))
            e.OrgId = null;
        _m.Organisations.Remove(org.Id);
    });

    public Task AnnoncerOrganisationAsync(long organisationId, string sorte, string texte) => Faire(() =>
    {
        // Length is checked after trimming: "  abc  " counts as 3 characters and is refused, and
        // the trimmed text is what gets stored with a fresh id from _m.Nouvel().
        if (texte.Trim().Length < 5) throw Refus("texte", "Écris une annonce d'au moins 5 caractères.", 400, "texte");
        CommeChef(organisationId).Annonces.Add(new Annonce(sorte, texte.Trim(), DateTimeOffset.UtcNow, _m.Nouvel()));
    });

    public Task RetirerAnnonceOrganisationAsync(long organisationId, long annonceId) => Faire(() =>
        CommeChef(organisationId).Annonces.RemoveAll(a => a.Id == annonceId));

    public Task ChangerWebhookOrganisationAsync(long organisationId, string url) => Faire(() =>
    {
        // An empty url passes the check and is stored as is; any other value must start with the
        // Discord webhook prefix.
        if (url.Length > 0 && !url.StartsWith("https://discord.com/api/webhooks/"))
            throw Refus("webhook", "Seules les adresses https://discord.com/api/webhooks/… sont acceptées.", 400, "url");
        CommeChef(organisationId).Webhook = url;
    });

    public Task InscrireTournoiOrgAsync(long tournoiId, bool inscrire) => Faire(() =>
    {
        var eq = _m.EquipeDuMoi;
        // The pattern match fails both when the player is not in the team and when they are in it
        // but not captain.
        if (eq == null || MoiDans(eq) is not { Capitaine: true })
            throw Refus("pas_capitaine", "Seul le capitaine inscrit son équipe à un tournoi.", 403);
        // Tournaments are searched across every organisation. When none matches, FirstOrDefault
        // yields the default tuple, whose null Item6 is what triggers the 404 below.
        var t = _m.Organisations.Values.SelectMany(o => o.Tournois).FirstOrDefault(x => x.Item1 == tournoiId);
        // Item6 is the list of registered team ids; adding or removing changes that list in place
        // inside the organisation.
        if (t.Item6 == null) throw Refus("introuvable", "Ce tournoi n'existe plus.", 404);
        if (inscrire) t.Item6.Add(eq.Id);
        else t.Item6.Remove(eq.Id);
    });

    // ---------- Invitations ----------

    private List<Invitation> InvitationsDuMoi()
    {
        var liste = new List<Invitation>();
        // Team invitations keep the time stored in the team's Invitations dictionary, keyed by
        // player id.
        foreach (var e in _m.Equipes.Values)
            if (e.Invitations.TryGetValue(_m.MoiId, out var quand))
                liste.Add(new Invitation($"equipe:{e.Id}", "equipe", new OrganisationResume(e.Id, e.Slug, e.Nom, e.Tag, e.Logo),
                    e.Nom + " t'invite à rejoindre son effectif.", quand, null));
        foreach (var o in _m.Organisations.Values)
        {
            // Organisation invitations store no time, so they are shown as three hours old for
            // personal ones and one hour old for team ones.
            if (o.InvitationsJoueurs.Contains(_m.MoiId))
                liste.Add(new Invitation($"organisation_joueur:{o.Id}", "organisation_joueur", new OrganisationResume(o.Id, o.Slug, o.Nom, o.Tag, null),
                    o.Nom + " t'invite à titre personnel. Tu gardes ton équipe.", DateTimeOffset.UtcNow.AddHours(-3), null));
            if (_m.EquipeDuMoi is { } eq && o.InvitationsEquipes.Contains(eq.Id))
                liste.Add(new Invitation($"organisation_equipe:{o.Id}", "organisation_equipe", new OrganisationResume(o.Id, o.Slug, o.Nom, o.Tag, null),
                    o.Nom + " invite ton équipe " + eq.Nom + ".", DateTimeOffset.UtcNow.AddHours(-1), null));
        }
        // Extra invitations from _invitationsJoutes are appended after the team and organisation
        // ones, so they appear last.
        liste.AddRange(_invitationsJoutes);
        return liste;
    }

    /// <summary>
    /// Returns every matching notification in one page, newest first by Le, with a null second page
    /// argument; nonLuesSeulement keeps only those whose Lue is null.
    /// </summary>
    public Task<Page<Notification>> NotificationsAsync(bool nonLuesSeulement = false, string? curseur = null) => Faire(() =>
        new Page<Notification>(_m.Notifications.Where(n => !nonLuesSeulement || n.Lue == null)
            .OrderByDescending(n => n.Le).Select(n => new Notification(n.Id, n.Titre, n.Corps, n.Lien, n.Le, n.Lue)).ToList(), null));

    public Task MarquerLuesAsync(IReadOnlyList<long>? ids) => Faire(() =>
    {
        // A null ids list marks every unread notification; notifications already read keep their
        // original Lue time.
        foreach (var n in _m.Notifications.Where(n => n.Lue == null && (ids == null || ids.Contains(n.Id))))
            n.Lue = DateTimeOffset.UtcNow;
    });

    public Task SupprimerNotificationAsync(long id) => Faire(() => _m.Notifications.RemoveAll(n => n.Id == id));
    public Task ViderNotificationsAsync() => Faire(() => _m.Notifications.Clear());

    public Task<IReadOnlyList<Invitation>> InvitationsAsync() => Faire<IReadOnlyList<Invitation>>(InvitationsDuMoi);

    public Task RepondreInvitationAsync(string id, bool accepter) => Faire(() =>
    {
        // The id is expected as "kind:number", for example "organisation_equipe:42" gives kind
        // "organisation_equipe" and number 42.
        var (sorte, nId) = (id.Split(':')[0], long.Parse(id.Split(':')[1]));
        switch (sorte)
        {
            case "equipe":
            {
                var eq = EquipeOu404(nId);
                // The invitation is consumed before the answer is checked, so a refusal simply
                // deletes it.
                if (!eq.Invitations.Remove(_m.MoiId)) throw Refus("introuvable", "Cette invitation n'existe plus.", 404);
                if (!accepter) return;
                Barrieres();
                if (!_m.Moi.Verifie || _m.Moi.Discord == null)
                {
                    // When Riot verification or Discord is missing, the invitation is put back
                    // with the current time before the 403, so the player can accept again after
                    // linking both accounts.
                    eq.Invitations[_m.MoiId] = DateTimeOffset.UtcNow;
                    throw Refus("riot_discord_requis", "Pour rejoindre une équipe, lie d'abord ton compte Riot et ton compte Discord.", 403);
                }
                Ajouter(eq, _m.MoiId);
                break;
            }
            case "organisation_joueur":
            {
                var org = OrgOu404(nId);
                if (!org.InvitationsJoueurs.Remove(_m.MoiId)) throw Refus("introuvable", "Cette invitation n'existe plus.", 404);
                // Accepting a personal invitation only adds the player to Joueurs; the player's
                // team and its OrgId are untouched.
                if (accepter) org.Joueurs.Add(_m.MoiId); // son équipe ne change pas
                break;
            }
            case "organisation_equipe":
            {
                var org = OrgOu404(nId);
                // The invitation is looked up through the player's current team, so a player
                // without a team or whose team was not invited gets a 404.
                if (_m.EquipeDuMoi is not { } eq || !org.InvitationsEquipes.Contains(eq.Id)) throw Refus("introuvable", "Cette invitation n'existe plus.", 404);
                if (MoiDans(eq) is not { Capitaine: true }) throw Refus("pas_capitaine", "Seul le capitaine répond pour son équipe.", 403);
                org.InvitationsEquipes.Remove(eq.Id);
                // The invitation is removed before the acceptance is applied; accepting sets the
                // team's OrgId, which is what makes it a member.
                if (accepter) eq.OrgId = org.Id;
                break;
            }
            default:
                // Any kind other than the three above is handed to RepondreInvitationJoutes with
                // the full original id.
                RepondreInvitationJoutes(id, accepter);
                break;
        }
    });

    // ---------- Scrims ----------

    private Scrim AvecDroits(Scrim s)
    {
        // Works out the caller's rights on one scrim from the player's team and captain flag, and
        // returns a copy; the stored scrim is not changed here.
        var eq = _m.EquipeDuMoi;
        var capitaine = eq != null && MoiDans(eq) is { Capitaine: true };
        var estHote = capitaine && s.Hote.Id == eq!.Id;
        // Despite its name, estInvite is true for the captain of either side, host or guest, while
        // estHote is true only for the host's captain.
        var estInvite = capitaine && (s.Hote.Id == eq!.Id || s.Invite?.Id == eq!.Id);
        // Example: a captain of host team 7 on an "ouvert" scrim gets Reserver false, Annuler
        // true, Resultat false and Partie true; a captain of team 9 on the same scrim gets only
        // Reserver.
        bool avecMdp = estInvite && s.Etat is "ouvert" or "reserve";
        // The lobby is hidden from everyone but the captains of the two teams.
        return s with
        {
            Peut = new DroitsScrim(
                Reserver: capitaine && s.Etat == "ouvert" && s.Hote.Id != eq!.Id,
                Annuler: estHote && avecMdp,
                Resultat: estInvite && s.Etat == "reserve" && s.Debut < DateTimeOffset.UtcNow,
                Partie: avecMdp),
            Partie = estInvite ? s.Partie : null // le mot de passe n'appartient qu'aux deux équipes
        };
    }

    /// <summary>
    /// Lookup by id in the list; a missing scrim becomes a 404 before any rights are computed.
    /// </summary>
    private Scrim ScrimOu404(long id) => _m.Scrims.FirstOrDefault(s => s.Id == id)
        ?? throw Refus("introuvable", "Ce scrim n'existe plus.", 404);

    /// <summary>
    /// Records cannot be edited, so the changed copy replaces the entry with the same id; callers
    /// look the scrim up with ScrimOu404 first, so the index exists.
    /// </summary>
    private void RemplacerScrim(Scrim s) => _m.Scrims[_m.Scrims.FindIndex(x => x.Id == s.Id)] = s;

    public Task<Scrim> ScrimAsync(long id) => Faire(() => AvecDroits(ScrimOu404(id)));

    /// <summary>
    /// "tous" lists every state except "annule"; any other value must match Etat exactly. miennes
    /// filters on _m.EquipeActive for host or guest, and results are sorted by start time.
    /// </summary>
    public Task<IReadOnlyList<Scrim>> ScrimsAsync(string etat = "ouvert", bool miennes = false) => Faire<IReadOnlyList<Scrim>>(() =>
        _m.Scrims.Where(s => etat == "tous" ? s.Etat != "annule" : s.Etat == etat)
            .Where(s => !miennes || s.Hote.Id == _m.EquipeActive || s.Invite?.Id == _m.EquipeActive)
            .OrderBy(s => s.Debut).Select(AvecDroits).ToList());

    public Task<Scrim> PublierScrimAsync(NouveauScrim n) => Faire(() =>
    {
        Barrieres();
        var eq = _m.EquipeDuMoi;
        if (eq == null || MoiDans(eq) is not { Capitaine: true })
            throw Refus("pas_capitaine", "Seul un capitaine publie un scrim pour son équipe.", 403);
        // The start must be at least 30 minutes ahead: publishing at 14:00 accepts 14:30 and
        // refuses 14:29.
        if (n.Debut < DateTimeOffset.UtcNow.AddMinutes(30))
            throw Refus("date", "Le scrim doit commencer dans au moins 30 minutes.", 400, "debut");
        // With five open scrims already hosted by the team, the sixth is refused; reserved, played
        // or cancelled ones do not count.
        if (_m.Scrims.Count(s => s.Hote.Id == eq.Id && s.Etat == "ouvert") >= 5)
            throw Refus("trop_d_offres", "Ton équipe a déjà 5 offres de scrim ouvertes.", 422);
        // The guest, result and lobby start as null and all rights false; AvecDroits then fills
        // the rights for the response.
        var s = new Scrim(_m.Nouvel(), "ouvert", n.Debut, n.Format, n.Note.Trim(), _m.ResumeEquipe(eq.Id), null, null,
            new DroitsScrim(false, false, false, false), null);
        _m.Scrims.Add(s);
        return AvecDroits(s);
    });

    public Task<Scrim> ReserverScrimAsync(long id) => Faire(() =>
    {
        // Every scrim action follows the same order: compute rights on the stored scrim, check the
        // matching flag, copy with `with`, replace, then return with rights recomputed for the new
        // state.
        var s = AvecDroits(ScrimOu404(id));
        if (!s.Peut.Reserver) throw Refus("reservation_impossible", "Tu ne peux pas réserver ce scrim (capitaine d'une autre équipe seulement).", 403);
        // The guest becomes the caller's team; Reserver already ensured the caller captains a team
        // other than the host.
        s = s with { Etat = "reserve", Invite = _m.ResumeEquipe(_m.EquipeDuMoi!.Id) };
        RemplacerScrim(s);
        Missive("Scrim réservé", $"Ton équipe affronte {s.Hote.Nom} le {s.Debut.ToLocalTime():dddd d MMMM à HH:mm}.", new LienApp("scrims"));
        return AvecDroits(s);
    });

    public Task<Scrim> AnnulerScrimAsync(long id) => Faire(() =>
    {
        var s = AvecDroits(ScrimOu404(id));
        if (!s.Peut.Annuler) throw Refus("annulation_impossible", "Seul le capitaine de l'équipe qui organisait peut annuler son scrim.", 403);
        s = s with { Etat = "annule" };
        RemplacerScrim(s);
        // The notice is sent only when a guest team had reserved; an unreserved offer is cancelled
        // without one.
        if (s.Invite != null)
            Missive("Scrim annulé", _m.EquipeDuMoi!.Nom + " a annulé le scrim du " + s.Debut.ToLocalTime().ToString("dddd d MMMM") + ".", new LienApp("scrims"));
        return AvecDroits(s);
    });

    public Task<Scrim> ResultatScrimAsync(long id, long gagnantId) => Faire(() =>
    {
        var s = AvecDroits(ScrimOu404(id));
        if (!s.Peut.Resultat) throw Refus("resultat_impossible", "Le résultat s'inscrit après le début du scrim, par un des deux capitaines.", 403);
        // Any id other than the host's picks the guest team as winner.
        var vainqueur = gagnantId == s.Hote.Id ? s.Hote : s.Invite;
        s = s with { Etat = "joue", Gagnant = vainqueur };
        RemplacerScrim(s);
        return AvecDroits(s);
    });

    public Task<Scrim> PartieScrimAsync(long id, string nom, string motDePasse) => Faire(() =>
    {
        var s = AvecDroits(ScrimOu404(id));
        if (!s.Peut.Partie) throw Refus("partie_impossible", "Seuls les joueurs des deux équipes d'un scrim réservé ouvrent sa partie.", 403);
        // The name must be non-blank and at most 40 characters and the password 4 to 20; the name
        // is stored trimmed but the password is stored as given.
        if (string.IsNullOrWhiteSpace(nom) || nom.Length > 40 || motDePasse.Length is < 4 or > 20)
            throw Refus("partie_invalide", "Nom de 1 à 40 caractères, mot de passe de 4 à 20.", 400);
        s = s with { Partie = new PartieScrim(nom.Trim(), motDePasse, DateTimeOffset.UtcNow) };
        RemplacerScrim(s);
        return AvecDroits(s);
    });

    /// <summary>
    /// Takes the first six teams in dictionary order and gives the i-th one 6 - i wins, i losses
    /// and 3 * (6 - i) + i points: i = 0 gives 18 points, i = 5 gives 8, then sorts by points
    /// descending.
    /// </summary>
    public Task<IReadOnlyList<LigneClassementScrim>> ClassementScrimsAsync() => Faire<IReadOnlyList<LigneClassementScrim>>(() =>
        _m.Equipes.Values.Take(6).Select((e, i) => new LigneClassementScrim(_m.ResumeEquipe(e.Id),
            Points: 3 * (6 - i) + i, Victoires: 6 - i, Defaites: i)).OrderByDescending(l => l.Points).ToList());

    // ---------- Recherches ----------

    private Recherche RechercheOu404(long id) => _m.Recherches.FirstOrDefault(r => r.Id == id)
        ?? throw Refus("introuvable", "Cette recherche est fermée.", 404);

    /// <summary>
    /// Only searches whose FermeLe is still in the future are listed, ordered by Heure.
    /// </summary>
    public Task<IReadOnlyList<Recherche>> RecherchesAsync() =>
        Faire<IReadOnlyList<Recherche>>(() => _m.Recherches.Where(r => r.FermeLe > DateTimeOffset.UtcNow).OrderBy(r => r.Heure).ToList());

    public Task FermerRechercheAsync(long id) => Faire(() =>
    {
        var r = RechercheOu404(id);
        // Only the author's player id may close a search; anyone else gets 403.
        if (r.Auteur.Id != _m.MoiId) throw Refus("pas_auteur", "Seul l'auteur ferme sa recherche.", 403);
        _m.Recherches.Remove(r);
    });

    // ---------- Équipes qui cherchent ---------

    public Task<IReadOnlyList<EquipeQuiCherche>> EquipesQuiCherchentAsync() => Faire<IReadOnlyList<EquipeQuiCherche>>(() =>
        _m.Equipes.Values.Where(e => e.Besoins.Count > 0)
            .Select(e => new EquipeQuiCherche(_m.ResumeEquipe(e.Id), e.Besoins)).ToList());

    // ---------- Le bassin : remplaçants, coachs, streamers ----------

    public Task<IReadOnlyList<OffreBassin>> BassinAsync(string sorte) => Faire<IReadOnlyList<OffreBassin>>(() =>
        _m.Bassin.Where(o => string.IsNullOrEmpty(sorte) || o.Sorte == sorte).ToList());

    /// <summary>
    /// Rebuilds the player's pool entry: one offer per chosen kind, all sharing the same positions,
    /// trimmed note and current week key. With Sortes [coach, streamer] two offers are added and
    /// the streamer one is returned.
    /// </summary>
    public Task<OffreBassin> OffrirAuBassinAsync(NouvelleOffreBassin n) => Faire(() =>
    {
        if (n.Sortes.Count == 0) throw Refus("sortes", "Choisis au moins un rôle : remplaçant, coach ou streamer.", 400, "sortes");
        // Every earlier offer by the player is removed first, so re-offering never leaves
        // duplicates.
        _m.Bassin.RemoveAll(o => o.Joueur.Id == _m.MoiId); // une offre par sorte : on repart de zéro
        OffreBassin? derniere = null;
        foreach (var sorte in n.Sortes)
        {
            derniere = new OffreBassin(_m.Nouvel(), _m.ResumeJoueur(_m.MoiId), sorte, n.Postes,
                n.Note.Trim(), MondeSimule.SemaineCle(DateTimeOffset.UtcNow), null);
            _m.Bassin.Add(derniere);
        }
        // The null-forgiving operator is backed by the empty-list check above, which ensures the
        // loop ran at least once.
        return derniere!;
    });

    public Task RetirerDuBassinAsync() => Faire(() => _m.Bassin.RemoveAll(o => o.Joueur.Id == _m.MoiId));

    public Task PrendreDuBassinAsync(long id, bool prendre) => Faire(() =>
    {
        var eq = _m.EquipeDuMoi;
        if (eq == null || MoiDans(eq) is not { Capitaine: true }) throw Refus("pas_capitaine", "Seul un capitaine prend un joueur du bassin.", 403);
        // The offer is found by index so the changed record can be written back at the same
        // position.
        var i = _m.Bassin.FindIndex(o => o.Id == id);
        if (i < 0) throw Refus("introuvable", "Cette offre n'existe plus.", 404);
        var o = _m.Bassin[i];
        // Taking is refused only when another team already holds the player; the same team taking
        // again is allowed.
        if (prendre && o.PrisPar != null && o.PrisPar.Id != eq.Id)
            throw Refus("deja_pris", o.Joueur.Nom + " est déjà pris par " + o.PrisPar.Nom + " cette semaine.", 409);
        // With prendre false the holder is cleared to null, which releases the player back to the
        // pool.
        _m.Bassin[i] = o with { PrisPar = prendre ? _m.ResumeEquipe(eq.Id) : null };
    });
}
