/*
 * Builds an EquipeVue from a team fragment sent by the API. A bare number is taken as the id and a
 * bare string as the name. An object may hold the real team under "equipe". A missing element, or
 * any other JSON kind, gives null.
 */
using System.Text.Json;

namespace garnevan.sydario.com.Services.Api;

/// <summary>La forme compatible des objets d'équipe exposés par l'API.</summary>
public sealed record EquipeVue(long? Id, string Nom, string? Tag, string? Logo)
{
    /// <summary>Interprète un fragment JSON d'équipe.</summary>
    public static EquipeVue? Lire(JsonElement? element)
    {
        if (!element.HasValue) return null;
        switch (element.Value.ValueKind)
        {
            case JsonValueKind.Number:
                // GetInt64 throws when the number is fractional or outside the long range. The
                // name is built from the id, so 5 gives "Équipe n° 5".
                return new EquipeVue(element.Value.GetInt64(), $"Équipe n° {element.Value.GetInt64()}", null, null);
            case JsonValueKind.String:
                return new EquipeVue(null, element.Value.GetString() ?? "", null, null);
            case JsonValueKind.Object:
                { if (element.Value.TryGetProperty("equipe", out var imbrique) && imbrique.ValueKind == JsonValueKind.Object) element = imbrique; }
                long? id = element.Value.TryGetProperty("id", out var identifiant) && identifiant.ValueKind == JsonValueKind.Number ? identifiant.GetInt64() : null;
                // The name falls back from "nom" to "tag", then to an id label, then to "?". For
                // example, {"id":7} gives "Équipe n° 7".
                var nom = Texte("nom") ?? Texte("tag") ?? (id is { } valeurId ? $"Équipe n° {valeurId}" : "?");
                return new EquipeVue(id, nom, Texte("tag"), Texte("logo"));
        }
        return null;
        // Reads from element after the "equipe" unwrap above, so the fields come from the nested
        // team when it is there. A property that isn't a string counts as absent.
        string? Texte(string nom) => element.Value.TryGetProperty(nom, out var valeur) && valeur.ValueKind == JsonValueKind.String ? valeur.GetString() : null;
    }
}
