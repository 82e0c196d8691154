using System.Text.Json;

namespace garnevan.sydario.com.Services.Api;

/// <summary>Statistiques d'usage de l'application.</summary>
// Le détail (versions, nouvelles par jour) est en JsonElement : il peut être un objet ou un tableau,
// lu ici comme des paires (nom, nombre).
public sealed record StatistiquesApp(
    int Installations,
    int OuvertesMaintenant,
    int ComptesConnectesMaintenant,
    int Actives24h,
    int Actives7j,
    int ComptesAvecApp,
    int SessionsActives,
    int OuverturesTotal,
    JsonElement? Versions,
    JsonElement? NouvellesParJour,
    IReadOnlyList<string> EnLigne,
    int Developpement,
    IReadOnlyList<TelechargementApp> Telechargements = null)
{
    // Versions déclarées, ramenées en paires (version, nombre d'appareils).
    public IReadOnlyList<(string Nom, int N)> ListeVersions => Paires(Versions, "version");

    // Nouvelles installations par jour, ramenées en paires (jour, nombre), du plus ancien au plus récent.
    public IReadOnlyList<(string Jour, int N)> ParJour =>
        Paires(NouvellesParJour, "jour").OrderBy(p => p.Item1).ToList();

    /// <summary>
    /// Null and non-object/array kinds give an empty list. An object maps each property to (name,
    /// count). In an array, an object entry reads its label from cle, then "nom", then "?", and its
    /// count from "n", then "nombre", then 0. Any other entry gives (text, 0). Example:
    /// [{"version":"2.0","n":7}] → ("2.0", 7).
    /// </summary>
    private static IReadOnlyList<(string, int)> Paires(JsonElement? e, string cle)
    {
        if (e is not JsonElement x) return Array.Empty<(string, int)>();
        return x.ValueKind switch
        {
            JsonValueKind.Object =>
                x.EnumerateObject().Select(p => (p.Name, Num(p.Value))).ToList(),
            JsonValueKind.Array =>
                x.EnumerateArray().Select(v => v.ValueKind == JsonValueKind.Object
                    ? (
                        v.TryGetProperty(cle, out var k) ? k.ToString()
                        : v.TryGetProperty("nom", out var nom) ? nom.ToString()
                        : "?",
                        v.TryGetProperty("n", out var n) ? Num(n)
                           : v.TryGetProperty("nombre", out var nombre) ? Num(nombre) : 0)
                    : (v.ToString(), 0)).ToList(),
            _ => new List<(string, int)>(),
        };
    }

    /// <summary>
    /// Non-numbers count as 0. GetInt32 throws for numbers that aren't Int32, such as 2.5.
    /// </summary>
    internal static int Num(JsonElement x) => x.ValueKind == JsonValueKind.Number ? x.GetInt32() : 0;
}
