/*
 * Assembles a player's public profile from the in-memory store, hiding protected profiles from
 * others and filling badges, results and links from the player's id.
 */
namespace garnevan.sydario.com.Services.Api.Simulation;

public sealed partial class ApiBriberixSimulee
{
    public Task<ProfilJoueur> ProfilAsync(string nomUtilisateur) => Faire(() =>
        {
            // The first player whose Nom equals the name exactly is used.
            JoueurS j = _m.Joueurs.Values.FirstOrDefault(x => x.Nom == nomUtilisateur)
                        ?? throw Refus("introuvable", "Ce joueur est introuvable.", 404);
            // Un profil masqué rend la même erreur que l'inexistant.
            if (j.Protection && j.Id != _m.MoiId) throw Refus("introuvable", "Ce joueur est introuvable.", 404);

            List<EquipeS> eq = _m.EquipesDe(j.Id).ToList();
            return new ProfilJoueur(
                _m.ResumeJoueur(j.Id), null,
                Presentation: j.Presentation,
                Fiche: FicheDe(j) with { ChampionsDetestes = [] },
                Rangs: _m.RangsDe(j),
                Equipes: eq.Select(e => _m.ResumeEquipe(e.Id)).ToList(),
                Organisations: eq.Where(e => e.OrgId is not null)
                    .Select(e => _m.ResumeOrg(e.OrgId!.Value)).Distinct().ToList(),
                Badges: j.Id % 3 == 0 || j.Id == _m.MoiId
                    ? [new("bon_joueur", "Bon joueur", null, DateTimeOffset.UtcNow.AddDays(-5), null),
                        new("tisserand_1", "Tisserand", null, DateTimeOffset.UtcNow.AddDays(-30), null)]
                    : [],
                Palmares: eq.Count > 0 && j.Id % 2 == 1
                    ? [new(eq[0].Cup, "2026-W41", 2, _m.ResumeEquipe(eq[0].Id))]
                    : [],
                Liens: j.Id % 4 == 0 ? [new("twitch", "Ma chaîne", $"https://twitch.tv/{j.Nom}")] : [],
                Discord: j.DiscordVisible || j.Id == _m.MoiId ? j.Discord : null,
                EnDirect: null);
        });
}
