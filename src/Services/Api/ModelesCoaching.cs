// ApiModels.cs — Contrats pour le backend
using System.Text.Json;
using System.Text.Json.Serialization;

namespace garnevan.sydario.com.Services.Api;

/// <summary>
/// Réponses de /api/coaching/options : toutes les constantes côté serveur
/// (titres, fréquences, versements, langues, moyens de contact, états des
/// sessions, façons directes vers l'athlète), pour ne rien dupliquer.
/// </summary>
public sealed record ChoixCoaching(
    IReadOnlyDictionary<string, string>? Titres = null,
    IReadOnlyDictionary<string, string>? Frequences = null,
    IReadOnlyDictionary<string, string>? Versements = null,
    IReadOnlyDictionary<string, string>? Postes = null,
    IReadOnlyDictionary<string, string>? Langues = null,
    IReadOnlyDictionary<string, string>? Moyens = null,
    IReadOnlyDictionary<string, string>? Etats = null,
    int OffresMax = 8,
    IReadOnlyDictionary<string, string>? Facons = null,
    IReadOnlyDictionary<string, string>? EtatsVersement = null,
    int? FraisVirementCoachCents = null
)
{
    /// <summary>Libellé français d'une clé ; clé inconnue = la clé elle-même, clé null = tiret.</summary>
    public static string Libelle(IReadOnlyDictionary<string, string>? d, string? cle) =>
        cle is not null && d is not null && d.TryGetValue(cle, out var l) ? l : cle ?? "—";
}

/// <summary>
/// Coach dans le catalogue public. <paramref name="RangMin"/> et
/// <paramref name="RangMax"/> sont des libellés de rang, null si le
/// coach ne fournit pas de preuve.
/// </summary>
public sealed record CoachResume(
    string Nom,
    string Affichage,
    string Titre,
    string Accroche,
    IReadOnlyList<string> Postes,
    IReadOnlyList<string> Langues,
    string? RangMin,
    string? RangMax,
    PrixCoaching APartirDe,
    IReadOnlyList<string> Moyens,
    double? Note,              // moyenne 1-5 ; null = pas encore d'avis vérifié
    int Avis,                  // nombre d'avis vérifiés
    int CoachingsPayes,        // sessions payées via la plateforme
    string? Image = null,      // URL ou data: ; null = initiales
    string? Disponibilites = null,
    IReadOnlyList<AvisCourt>? DerniersAvis = null)
{
    /// <summary>
    /// Display name: Affichage when it has at least one character, otherwise Nom. A null or empty
    /// Affichage falls back to Nom, but a whitespace-only Affichage is still returned and shows as
    /// blank. Nom is returned as is, with no fallback of its own, so an empty Nom with an empty
    /// Affichage gives an empty text.
    /// </summary>
    public string Texte =>
        string.IsNullOrEmpty(Affichage) ? Nom : Affichage;
}
