/*
 * Shop calls: each method passes a verb and a route to Envoyer. The quote, purchase and
 * token-purchase calls post the same CommandeBoutique to boutique/{id} and differ only in the last
 * path segment.
 */
using System.Net.Http;
using System.Text.Json;

namespace garnevan.sydario.com.Services.Api;

/* Boutique. */
public sealed partial class ApiBriberixHttp
{
    /// <summary>
    /// Reads the whole shop with one GET that takes no parameters.
    /// </summary>
    public Task<Boutique> BoutiqueAsync() =>
        Envoyer<Boutique>(HttpMethod.Get, "boutique");

    /// <summary>
    /// Reads one article by its numeric id, which goes straight into the route.
    /// </summary>
    public Task<ArticleBoutique> ArticleBoutiqueAsync(long id) =>
        Envoyer<ArticleBoutique>(HttpMethod.Get, $"boutique/{id}");

    /// <summary>Estimation sans rien acheter.</summary>
    public Task<DevisBoutique> DevisBoutiqueAsync(long id, CommandeBoutique commande) =>
        Envoyer<DevisBoutique>(HttpMethod.Post, $"boutique/{id}/devis", commande);

    /// <summary>Achète l'article.</summary>
    public Task<ResultatAchat> AcheterArticleAsync(long id, CommandeBoutique commande) =>
        Envoyer<ResultatAchat>(HttpMethod.Post, $"boutique/{id}/achat", commande);

    /// <summary>Achète l'article en jetons.</summary>
    public Task<AchatJetonsBoutique> AcheterArticleEnJetonsAsync(long id,
        CommandeBoutique commande) =>
        Envoyer<AchatJetonsBoutique>(HttpMethod.Post, $"boutique/{id}/achat-jetons", commande);

    /// <summary>
    /// A null reply becomes an empty array, so this method never hands callers null.
    /// </summary>
    public async Task<IReadOnlyList<MaCommande>> MesCommandesAsync() =>
        await Envoyer<IReadOnlyList<MaCommande>>(HttpMethod.Get, "moi/commandes")
        ?? Array.Empty<MaCommande>();
}
