using garnevan.sydario.com.Services.Api;

namespace garnevan.sydario.com.Services;

/// Ce que Aldanix vérifie avant d'envoyer une invitation à un autre joueur :
/// l'api dit si le joueur visé accepte d'être invité, et sinon pourquoi.
public sealed class GardeInvitations
{
    private readonly IApiBriberix _api;

    public GardeInvitations(IApiBriberix api) => _api = api;

    /// Le motif d'un refus, ou null si l'invitation peut partir. On ne
    /// connaît pas le nom => aucun garde-fou => null aussi.
    public async Task<string?> RefusAsync(string? nom, string? affiche = null)
    {
        // A blank name means no API call, and the invitation goes out.
        if (string.IsNullOrWhiteSpace(nom)) return null;
        try
        {
            // Any other ApiErreur or network error reaches the caller.
            Invitabilite sortie = await _api.InvitableAsync(nom);
            // The server's reason comes first. The generic message names affiche, or nom when
            // affiche is missing.
            return sortie.Invitable
                ? null
                : sortie.Raison
                    ?? T.F("{0} ne veut pas être invité par le site.", affiche ?? nom);
        }
        catch (ApiErreur e) when (e.Statut == 404 || e.Code == "bientot")
        {
            // Joueur introuvable ou vérification pas encore disponible
            // côté serveur => pas de refus.
            return null;
        }
    }

    /// Sépare les cibles qui peuvent être invitées de celles qui refusent,
    /// avec le motif de chaque refus.
    public async Task<(List<string> Permis, List<string> Refus)> FiltrerAsync(
        IEnumerable<(string Cible, string? Nom, string? Affiche)> joueurs)
    {
        var permis = new List<string>();
        var refus = new List<string>();
        foreach ((string cible, string? nom, string? affiche) in joueurs)
        {
            // One call per player, in sequence. One failure aborts the whole filter. Refus holds
            // the reasons, not the targets.
            string? motif = await RefusAsync(nom, affiche);
            if (motif != null) refus.Add(motif);
            else permis.Add(cible);
        }
        return (permis, refus);
    }
}
