/*
 * Immutable records describe a coaching order from one party's point of view: the two people
 * involved, the amounts, the payment method, the state, timestamps, optional Interac transfer
 * details and a review. The last five parameters have defaults, so callers may omit them.
 */
using System.Net.Http;
using System.Text.Json;

namespace garnevan.sydario.com.Services.Api;

public sealed record InteracCommande(string? Adresse, string? Question, string? Reponse, string? Message);

public sealed record AvisCommande(int Etoiles, string? Texte, bool Anonyme, bool Masque);

public sealed record CommandeCoaching(
    long Id,
    string? Role,
    NomPublic? Coach,
    NomPublic? Eleve,
    string? Offre,
    string? Frequence,
    PrixCoaching? Prix,
    PrixCoaching? Taxes,
    PrixCoaching? Total,
    PrixCoaching? Don,
    string? Moyen,
    string? Etat,
    string? Note,
    DateTimeOffset? CreeeLe,
    DateTimeOffset? EnvoyeeLe,
    DateTimeOffset? PayeeLe,
    bool AfficherCoachePar,
    InteracCommande? Interac,
    string? NumeroConfirmation,
    AvisCommande? Avis,
    PrixCoaching? Frais = null,
    bool ParSydaRio = false,
    VersementCommande? Versement = null,
    string? Probleme = null,
    PrixCoaching? Rembourse = null)
{
    /// <summary>
    /// True only when Role exactly equals the lowercase "acheteur"; null or any other casing gives
    /// false.
    /// </summary>
    public bool Acheteur => Role == "acheteur";
}
