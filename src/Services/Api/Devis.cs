using System.Text.Json;

namespace garnevan.sydario.com.Services.Api
{
    /// <summary>
    /// Devis d'un tournoi : semaines, lignes, montant, taxes et total.
    /// </summary>
    public sealed record Devis(
        string Cup,
        IReadOnlyList<String> Semaines,
        IReadOnlyList<LigneDevis> Lignes,
        Prix Montant,
        Prix Taxes,
        Prix Total,
        bool EnRetard,
        JsonElement? Inconnus = null,
        JsonElement? DejaPayes = null
    );

    /// <summary>
    /// R&#233;sultat d'un achat : statut et URL de paiement.
    /// </summary>
    public sealed record ResultatAchat(
        string Statut,
        string Url,
        string? PaiementId = null,
        long? Inscription = null,
        long? Don = null
    );

    /// <summary>Lien vers le site, avec son expiration.</summary>
    public sealed record PontSite(
        string Url,
        DateTimeOffset? ExpireLe
    );

    /// <summary>R&#232;gle d'un tournoi.</summary>
    public sealed record RegleTournoi(
        string Nom,
        string Pourquoi,
        string Type,
        string Format,
        string Camera
    );

    /// <summary>Inscription d'une &#233;quipe &#224; un tournoi.</summary>
    public sealed record InscriptionTournoi(
        string Nom,
        string Pourquoi,
        string Portee,
        int? Droit,
        string Region,
        string PalierMin,
        string PalierMax
    );
}
