using System.Net.Http;
using System.Text.Json;

namespace garnevan.sydario.com.Services.Api;

/* Profil social, puis domaines Discord des organisations par étiquette. */
public sealed partial class ApiBriberixHttp
{
    /// <summary>Mon profil social.</summary>
    public Task<EtatSocial> SocialAsync() =>
        Envoyer<EtatSocial>(HttpMethod.Get, "moi/social");

    /// <summary>Crée mon profil social.</summary>
    public Task<EtatSocial> CreerSocialAsync(string? motDePasse) =>
        Envoyer<EtatSocial>(HttpMethod.Post, "moi/social/creer", new { motDePasse });

    /// <summary>Délie le profil social.</summary>
    public Task DelierSocialAsync() => Envoyer(HttpMethod.Delete, "moi/social");

    /* ---------- Domaines Discord des organisations ---------- */

    public Task<EtatDomainesDiscord> DomainesDiscordAsync() =>
        Envoyer<EtatDomainesDiscord>(HttpMethod.Get, "moi/domaines-discord");


    /// <summary>
    /// The label is escaped through E as a path segment. The PUT stores the code under that label
    /// and returns the whole domain state, not just that entry.
    /// </summary>
    public Task<EtatDomainesDiscord> EnregistrerCodeDiscordAsync(string etiquette, string code) =>
        Envoyer<EtatDomainesDiscord>(HttpMethod.Put,
            "moi/domaines-discord/" + E(etiquette), new { code });


    /// <summary>
    /// Removes only the domain under this label. The returned state reflects the remaining entries,
    /// so it can replace the caller's copy directly.
    /// </summary>
    public Task<EtatDomainesDiscord> DelierDomaineDiscordAsync(string etiquette) =>
        Envoyer<EtatDomainesDiscord>(HttpMethod.Delete,
            "moi/domaines-discord/" + E(etiquette));

    /// <summary>Choisit un domaine au choix.</summary>
    public Task<EtatDomainesDiscord> ChoisirDomaineAsync(string nom) =>
        Envoyer<EtatDomainesDiscord>(HttpMethod.Post,
            "moi/domaines-discord/au-choix", new { nom });

    /// <summary>Libère le domaine au choix.</summary>
    public Task<EtatDomainesDiscord> LibererDomaineAsync() =>
        Envoyer<EtatDomainesDiscord>(HttpMethod.Delete, "moi/domaines-discord/au-choix");
}
