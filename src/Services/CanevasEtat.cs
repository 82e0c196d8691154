using System.Text.Json;

namespace garnevan.sydario.com.Services;

// Un élément du canevas, avec sa position et sa taille.
public sealed record ElementAjoute(string Id, string Type, int X, int Y, int W, int H, JsonElement? Config);

/// <summary>
/// État du canevas : écran, mode édition et éléments, avec un événement
/// à chaque mise à jour.
/// </summary>
public sealed class CanevasEtat
{
    public string Ecran { get; private set; } = "";
    public bool Edition { get; private set; }
    public IReadOnlyList<ElementAjoute> Elements { get; private set; } = [];

    public event Action? Change;

    private static readonly JsonSerializerOptions Json = new(JsonSerializerDefaults.Web);

    public void Mettre(string ecran, string json, bool edition)
    {
        Ecran = ecran;
        Edition = edition;
        // Malformed JSON clears the elements instead of throwing, so Change still fires.
        try
        {
            // Web defaults match camelCase names; a literal null gives an empty list.
            Elements = JsonSerializer.Deserialize<List<ElementAjoute>>(json, Json) ?? [];
        }
        catch (JsonException) { Elements = []; }
        Change?.Invoke();
    }
}
