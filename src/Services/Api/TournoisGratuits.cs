/*
 * Holds the free players and organisations as raw JSON elements, with an optional default price.
 * Its helpers label and identify those elements. ChangementTournoisGratuits carries one change to
 * these relations, with every field optional.
 */
using System.Net.Http.Json;
using System.Text.Json;

namespace garnevan.sydario.com.Services.Api;

/// <summary>Les relations gratuites telles que l'API les expose.</summary>
public sealed record TournoisGratuits(
    IReadOnlyList<JsonElement> Joueurs,
    IReadOnlyList<JsonElement> Organisations,
    int? PrixParDefaut)
{
    /// <summary>Le libellé d'un de ses objets.</summary>
    public static string Libelle(JsonElement e)
    {
        if (e.ValueKind == JsonValueKind.Object)
        {
            // The first string property found in this order wins. Non-string values are skipped.
            foreach (var nom in new[] { "nomAffiche", "nomUtilisateur", "nom", "riotId", "tag" })
                if (e.TryGetProperty(nom, out var valeur) && valeur.ValueKind == JsonValueKind.String)
                    return valeur.GetString()!;
            // With no such property, a wrapped "joueur" or "organisation" is labelled recursively.
            // For example, {"joueur":{"riotId":"x"}} gives "x".
            if (e.TryGetProperty("joueur", out var joueur) || e.TryGetProperty("organisation", out joueur))
                return Libelle(joueur);
            // The id is used whatever its JSON kind, so {"id":12} gives "n° 12".
            if (e.TryGetProperty("id", out var id))
                return $"n° {id}";
        }
        // Values that are neither objects nor strings, and objects with none of these properties,
        // fall back to their raw JSON text.
        return e.ValueKind == JsonValueKind.String ? e.GetString()! : e.ToString();
    }

    /// <summary>L'identifiant d'un objet déjà gratuit.</summary>
    public static long? Identifiant(JsonElement e)
        => e.ValueKind == JsonValueKind.Number ? e.GetInt64()
        : e.ValueKind == JsonValueKind.Object && e.TryGetProperty("id", out var id) && id.ValueKind == JsonValueKind.Number ? id.GetInt64()
        : null;
}

/// <summary>Une modification des relations gratuites.</summary>
public sealed record ChangementTournoisGratuits(string? Joueur = null, long? OrganisationId = null, bool? Gratuit = null, int? PrixParDefaut = null);
