using System.Net.Http;
using System.Text.Json;

namespace garnevan.sydario.com.Services.Api;

/* Communautés et leurs badges. */
public sealed partial class ApiBriberixHttp
{
    /// <summary>L'état de ma communauté.</summary>
    public Task<EtatCommunaute> CommunauteAsync() =>
        Envoyer<EtatCommunaute>(HttpMethod.Get, "moi/communaute");

    /// <summary>Choisir une communauté.</summary>
    public Task<EtatCommunaute> ChoisirCommunauteAsync(string communaute, bool consentement) =>
        Envoyer<EtatCommunaute>(HttpMethod.Post, "moi/communaute/choisir",
            new { communaute, consentement });

    /// <summary>Confirme le choix.</summary>
    public Task<EtatCommunaute> ConfirmerCommunauteAsync(bool consentement) =>
        Envoyer<EtatCommunaute>(HttpMethod.Post, "moi/communaute/confirmer",
            new { consentement });

    /// <summary>Abandonner un choix pas encore confirmé.</summary>
    public Task<EtatCommunaute> AnnulerCommunauteAsync() =>
        Envoyer<EtatCommunaute>(HttpMethod.Post, "moi/communaute/annuler");

    /// <summary>Réglages d'un badge : champs omis inchangés.</summary>
    public Task<EtatCommunaute> ReglerCommunauteAsync(string cle,
        bool? badgeVisible, bool? discret) =>
        Envoyer<EtatCommunaute>(HttpMethod.Put, "moi/communaute/" + E(cle),
            new { badgeVisible, discret });

    /// <summary>Quitter une communauté.</summary>
    public Task<EtatCommunaute> QuitterCommunauteAsync(string cle) =>
        Envoyer<EtatCommunaute>(HttpMethod.Post,
            "moi/communaute/" + E(cle) + "/quitter");
}
