using System.Net.Http;
using System.Text.Json;

namespace garnevan.sydario.com.Services.Api;

/// <summary>Paiements des comptes organisations.</summary>
public sealed partial class ApiBriberixHttp
{
    /// <summary>L'état des paiements.</summary>
    public Task<PaiementsOrg> PaiementsOrgAsync(long organisationId) =>
        Envoyer<PaiementsOrg>(HttpMethod.Get, $"organisations/{organisationId}/paiements");

    /// <summary>Remplace la fiche d'identité et d'adresse.</summary>
    public Task<PaiementsOrg> ChangerFichePaiementOrgAsync(long organisationId,
        FichePaiementOrg fiche) =>
        Envoyer<PaiementsOrg>(HttpMethod.Put, $"organisations/{organisationId}/paiements",
            fiche);

    /// <summary>Choisit le mode.</summary>
    public Task<PaiementsOrg> ChangerModePaiementOrgAsync(long organisationId, string mode) =>
        Envoyer<PaiementsOrg>(HttpMethod.Put,
            $"organisations/{organisationId}/paiements/mode", new { mode });

    /// <summary>Lance la connexion Stripe : l'URL vers laquelle envoyer l'utilisateur.</summary>
    public async Task<string> ConnecterStripeOrgAsync(long organisationId, string mode)
    {
        // The mode goes in the body, not the route. The response is read as a loose JSON object,
        // and only "url" is used.
        var r = await Envoyer<System.Text.Json.Nodes.JsonObject>(HttpMethod.Post,
            $"organisations/{organisationId}/paiements/connecter", new { mode });
        // A missing body or missing "url" gives "" rather than null, so callers must test for an
        // empty string before redirecting. A non-string "url" makes GetValue throw.
        return r?["url"]?.GetValue<string>() ?? "";
    }

    /// <summary>Vérifie l'état Stripe du compte.</summary>
    public Task<PaiementsOrg> VerifierStripeOrgAsync(long organisationId, string mode) =>
        Envoyer<PaiementsOrg>(HttpMethod.Post,
            $"organisations/{organisationId}/paiements/verifier", new { mode });

    /// <summary>Retire le lien Stripe d'un mode.</summary>
    public Task<PaiementsOrg> OublierStripeOrgAsync(long organisationId, string mode) =>
        Envoyer<PaiementsOrg>(HttpMethod.Post,
            $"organisations/{organisationId}/paiements/oublier", new { mode });
}
