/*
 * Builds the player-search board and handles publishing and answering searches for the simulated
 * API, working only on the in-memory store held in _m. ResumeRecherchesAsync applies the optional
 * poste, cup and disponibilite filters to players, teams, open searches and open scrims, and packs
 * each group with its count. PublierRechercheAsync replaces the current player's previous search
 * with a new one. RepondreRechercheAsync adds the current player's reply to someone else's search.
 */
namespace garnevan.sydario.com.Services.Api.Simulation;

public sealed partial class ApiBriberixSimulee
{
    public Task<ResumeRecherches> ResumeRecherchesAsync(string? poste = null, string? cup = null, string? disponibilite = null) => Faire(() =>
        {

            // True when there is no poste filter or when any of the given posts equals it exactly.
            bool Contient(params string[] p) => poste is null || p.Contains(poste);

            // With no filter every player passes. Otherwise at least one slot of the player's
            // generated availability must list the value in Sortes; "semaine" also accepts any
            // slot with Jour below 5 and "fin" any slot with Jour 5 or more, so a slot with Jour 6
            // satisfies "fin".
            bool DispoCompatible(long id) => disponibilite is null
                || DispoFictive(id).Creneaux.Any(c => c.Sortes.Contains(disponibilite)
                    || (disponibilite == "semaine" && c.Jour < 5)
                    || (disponibilite == "fin" && c.Jour >= 5));

            // The current player is left out, and a player matches the post filter through either
            // the main or the alternate post.
            List<JoueurS> gens = _m.Joueurs.Values.Where(j => j.Id != _m.MoiId
                && Contient(j.Poste, j.PosteAlt)
                && DispoCompatible(j.Id)).ToList();

            // A player whose Recherche is "les_deux" appears both here and in the dispo list
            // below.
            List<JoueurQuiCherche> solo = gens.Where(j => j.Recherche is "equipe" or "les_deux")
                .Select(j => new JoueurQuiCherche(
                    _m.ResumeJoueur(j.Id), j.Poste, j.PosteAlt, j.Recherche,
                    DispoFictive(j.Id).Resume)).ToList();
            List<JoueurQuiCherche> dispo = gens.Where(j => j.Recherche is "joueurs" or "les_deux")
                .Select(j => new JoueurQuiCherche(
                    _m.ResumeJoueur(j.Id), j.Poste, j.PosteAlt, j.Recherche,
                    DispoFictive(j.Id).Resume)).ToList();

            // Teams with no needs are skipped; a need matches the post filter when it ends with
            // it, so "mid" matches any need ending in "mid".
            List<EquipeQuiCherche> equipes = _m.Equipes.Values
                .Where(e => e.Besoins.Count > 0
                    && (cup is null || e.Cup == cup)
                    && (poste is null || e.Besoins.Any(b => b.EndsWith(poste))))
                .Select(e => new EquipeQuiCherche(_m.ResumeEquipe(e.Id), e.Besoins.ToList()))
                .ToList();

            // Searches whose closing time has passed drop out here without being removed from the
            // store.
            List<Recherche> recherches = _m.Recherches.Where(r => r.FermeLe > DateTimeOffset.UtcNow
                && (poste is null || r.Postes.Contains(poste)))
                .ToList();
            // The cup filter is checked against the host team's cup.
            List<Scrim> scrims = _m.Scrims.Where(s => s.Etat == "ouvert"
                    && (cup is null || s.Hote.Cup == cup))
                .Select(AvecDroits)
                .ToList();

            return new ResumeRecherches(
                new GroupeRecherche<JoueurQuiCherche>(solo.Count, solo),
                new GroupeRecherche<JoueurQuiCherche>(dispo.Count, dispo),
                new GroupeRecherche<EquipeQuiCherche>(equipes.Count, equipes),
                new GroupeRecherche<Recherche>(recherches.Count, recherches),
                new GroupeRecherche<Scrim>(scrims.Count, scrims));
        });

        public Task<Recherche> PublierRechercheAsync(NouvelleRecherche n) => Faire(() =>
        {
            if (!_m.Moi.Verifie) throw Refus("riot_requis", "Lie d'abord ton compte Riot pour publier une recherche.", 403);
            if (n.Postes.Count == 0) throw Refus("postes", "Coche au moins un poste recherché.", 400, "postes");
            // Mode "solo" allows exactly one player and any other mode one to four, so Nb 5 is
            // refused in every mode.
            int max = n.Mode == "solo" ? 1 : 4;
            if (n.Nb < 1 || n.Nb > max)
                throw Refus("nb", $"Tu peux chercher de 1 à {max} joueur(s) dans ce mode.", 400, "nb");

            // An unknown Quand value starts the search now; "soir" is 20:00 on the machine's local
            // date.
            DateTimeOffset quand = n.Quand switch
            {
                "h1" => DateTimeOffset.UtcNow.AddHours(1),
                "h2" => DateTimeOffset.UtcNow.AddHours(2),
                "soir" => new DateTimeOffset(DateTime.Today.AddHours(20)),
                _ => DateTimeOffset.UtcNow,
            };
            // Une seule recherche active par joueur.
            _m.Recherches.RemoveAll(r => r.Auteur.Id == _m.MoiId);
            // The search closes two hours after its start: "h1" published at 14:00 UTC starts at
            // 15:00 and closes at 17:00.
            var r = new Recherche(_m.Nouvel(), _m.ResumeJoueur(_m.MoiId), n.Mode, n.Nb, n.MonPoste, n.Postes,
                n.Quand, quand, n.EloMin, n.EloMax, n.Note.Trim(), [],
                quand.AddHours(2));
            _m.Recherches.Add(r);
            return r;
        });

        public Task<Recherche> RepondreRechercheAsync(long id, string poste) => Faire(() =>
        {
            Recherche r = RechercheOu404(id);
            if (r.Auteur.Id == _m.MoiId) throw Refus("sa_recherche", "C'est ta propre recherche.", 409);
            // A player can reply only once to a given search.
            if (r.Reponses.Any(x => x.Joueur.Id == _m.MoiId)) throw Refus("deja_repondu", "Tu as déjà répondu à cette recherche.", 409);

            r = r with { Reponses = [.. r.Reponses, new ReponseRecherche(_m.ResumeJoueur(_m.MoiId), poste, false)] };
            // The record is immutable, so the copy with the new reply takes the stored one's place
            // in the list.
            _m.Recherches[_m.Recherches.IndexOf(RechercheOu404(id))] = r;
            return r;
        });
}
