/*
 * Keeps Ironman event templates as a JSON list on this machine. Each change calls Lire, edits the
 * list, then rewrites the whole file through Ecrire in name order. Exporter writes one template to
 * Downloads, and Importer accepts one template or an array and keeps only valid ones.
 */
using System.Text.Json;
using System.Text.Json.Serialization;
using garnevan.sydario.com.Services.Api;

namespace garnevan.sydario.com.Services;

/// <summary>Modèles d'épreuve, sur ce poste : ne pas refaire une annonce à chaque fois.</summary>
public static class ModelesIronman
{
    private static readonly JsonSerializerOptions Json = new(JsonSerializerDefaults.Web)
    { WriteIndented = true, DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull };

    private static string Chemin => Path.Combine(Parametres.DossierDonnees, "modeles-ironman.json");

    public static List<Modele> Lire()
    {
        try { if (File.Exists(Chemin)) return JsonSerializer.Deserialize<List<Modele>>(File.ReadAllText(Chemin), Json) ?? new(); }
        catch (Exception err) when (err is IOException or JsonException or UnauthorizedAccessException)
        { Journal.Noter(err, "Modèles Ironman : lecture"); }
        // A missing, unreadable or malformed file gives an empty list, so a save after a failed
        // read starts a fresh file.
        return new();
    }

    public static void Enregistrer(Modele m)
    {
        var liste = Lire();
        // Names match regardless of case, so saving "Cup" replaces an existing "cup".
        liste.RemoveAll(x => string.Equals(x.Nom, m.Nom, StringComparison.OrdinalIgnoreCase));
        liste.Add(m);
        Ecrire(liste);
    }

    public static void Supprimer(string nom)
    {
        var liste = Lire();
        // Deletion matches the exact name, case included, and writes only when something was
        // removed.
        if (liste.RemoveAll(x => x.Nom == nom) > 0) Ecrire(liste);
    }

    private static void Ecrire(List<Modele> liste)
    {
        Directory.CreateDirectory(Path.GetDirectoryName(Chemin));
        File.WriteAllText(Chemin, JsonSerializer.Serialize(liste.OrderBy(x => x.Nom, StringComparer.CurrentCultureIgnoreCase), Json));
    }

    /// <summary>Écrit le modèle dans le dossier Téléchargements et renvoie le chemin du fichier.</summary>
    public static string Exporter(Modele m)
    {
        var dossier = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), "Downloads");
        Directory.CreateDirectory(dossier);
        var securise = new string(m.Nom.Select(c => Path.GetInvalidFileNameChars().Contains(c) ? '-' : c).ToArray()).Trim();
        // Invalid file-name characters become '-'. A name that is blank after trimming gives
        // modele-ironman-sans-nom.json. An existing file of that name is overwritten.
        var chemin = Path.Combine(dossier, "modele-ironman-" + (securise.Length > 0 ? securise : "sans-nom") + ".json");
        File.WriteAllText(chemin, JsonSerializer.Serialize(m, Json));
        return chemin;
    }

    /// <summary>Lit un modèle, ou un tas écrit à la main : un objet seul comme un tableau sont acceptés, et
    /// les modèles illisibles passent silencieusement (un fichier mêlé d'autre chose reste utilisable).</summary>
    public static IReadOnlyList<Modele> Importer(string json)
    {
        try
        {
            var texte = json.TrimStart();
            // Text whose first non-blank character is '[' is read as an array. Anything else is
            // read as one object and wrapped in a one-item list.
            var liste = texte.StartsWith('[')
                ? JsonSerializer.Deserialize<List<Modele>>(texte, Json)
                : JsonSerializer.Deserialize<Modele>(texte, Json) is { } seul ? [seul] : null;
            // A template is kept only if Type is null or the shared value, and Nom is not blank.
            // It also needs Regles, a non-empty Format and a Carte of "faille" or "aram".
            var utiles = liste?.Where(x => (x.Type is null or "briberix-ironman-modele") && !string.IsNullOrWhiteSpace(x.Nom)
                && x.Regles is not null && x.Format?.Length > 0 && x.Carte is "faille" or "aram").ToList();
            // No usable template and malformed JSON both return null, never an empty list.
            return utiles is { Count: > 0 } ? utiles : null;
        }
        catch (JsonException) { return null; }
    }

    /// <summary>Modèle d'épreuve ; <c>Version</c> vaut 1 désormais.</summary>
    public sealed record Modele(string Nom, string Format, string Carte, int Places, bool StatsPerso,
        ReglesIronman Regles, int Version = 1)
    {
        public const string TypeCommun = "briberix-ironman-modele";

        /// <summary>
        /// Order -1 writes "type" first. A file without it keeps the default TypeCommun.
        /// </summary>
        [JsonPropertyOrder(-1)] public string Type { get; init; } = TypeCommun;
    }
}
