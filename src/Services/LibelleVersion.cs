using System.Net.Http.Headers;
using System.Reflection;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace garnevan.sydario.com.Services;

/// <summary>Le libellé de la version et les modifications de chaque version,
/// en français et en anglais. Les notes sont embarquées dans l'exécutable (Nouveautes.json).</summary>
public static class LibelleVersion
{
    /// <summary>Le Nouveautes.json embarqué, une seule lecture.</summary>
    private static readonly JsonNode? Locales = Lire();

    private static JsonNode? Lire()
    {
        try
        {
            // A missing resource gives a null stream and so null Locales. Every reader then falls
            // back: Libelle to "Alpha", the notes to null, Historique to an empty list.
            using var flux = typeof(LibelleVersion).Assembly.GetManifestResourceStream("Aldanix.Nouveautes.json");
            return flux == null ? null : JsonNode.Parse(flux);
        }
        catch (Exception erreur)
        {
            // The error is logged and swallowed, so a malformed file never makes the static
            // initializer throw.
            Journal.Noter(erreur, "Nouveautes.json");
            return null;
        }
    }

    // ---------- Les notes embarquées ---------- //

    public static string Libelle => (string?)Locales?["libelle"] ?? "Alpha";

    /// <summary>Ce qui a changé dans cette version locale, dans la langue de l'utilisateur.</summary>
    public static Changements? NouveautesLocales => Extraire(Locales);

    /// <summary>Les changements d'une version du Nouveautes.json, dans la langue de l'utilisateur.
    /// La langue manquante retombe sur le français.</summary>
    private static Changements? Extraire(JsonNode? version)
    {
        // French is used when changements_en is absent or null. A changements_en that exists but
        // is not an object yields null rather than the French notes.
        var contenu = (T.Langue == "en" ? version?["changements_en"] : null) ?? version?["changements"];
        if (contenu is not JsonObject o) return null;
        var changements = new Changements(Liste(o, "change"), Liste(o, "ajoute"), Liste(o, "modifie"), Liste(o, "enleve"));
        // A version whose four lists are all empty counts as having no notes, so Historique leaves
        // it out.
        return changements.Vide ? null : changements;
    }

    /// <summary>
    /// A missing or non-array key gives an empty list. Null entries and blank or whitespace-only
    /// strings are dropped.
    /// </summary>
    private static List<string> Liste(JsonObject o, string cle) =>
        (o[cle] as JsonArray)?.Select(x => (string?)x).OfType<string>().Where(s => s.Trim() != "").ToList()
        ?? new List<string>();

    /// <summary>Toutes les versions connues qui ont des notes : la version locale d'abord, puis l'historique.</summary>
    public static IReadOnlyList<NotesVersion> Historique
    {
        get
        {
            var liste = new List<NotesVersion>();
            if (NouveautesLocales is { } local)
                liste.Add(new NotesVersion(Libelle, (string?)Locales?["date"], local));

            // A missing or non-array historique adds nothing. Entries without notes are skipped,
            // and an entry without libelle is labelled "".
            foreach (var v in (Locales?["historique"] as JsonArray) ?? new JsonArray())
            {
                if (Extraire(v) is { } c)
                    liste.Add(new NotesVersion((string?)v?["libelle"] ?? "", (string?)v?["date"], c));
            }
            return liste;
        }
    }

    public sealed record NotesVersion(string Libelle, string? Date, Changements Changements);

    public sealed record Changements(List<string> Change, List<string> Ajoute, List<string> Modifie, List<string> Enleve)
    {
        public bool Vide => Change.Count + Ajoute.Count + Modifie.Count + Enleve.Count == 0;
    }

    // ---------- La version minimale (serveur) ---------- //

    /// <summary>La dernière version publiée, telle que le serveur la connaît.
    /// Null tant que le serveur ne l'a pas donnée.</summary>
    public static JsonNode? Derniere { get; private set; }

    /// <summary>La version sous laquelle l'application ne fonctionnera plus, ou null.</summary>
    public static string? VersionMinimale { get; private set; }

    /// <summary>Le libellé d'une version donnée, s'il est connu. L'en-tête n'a que le numéro.</summary>
    public static string? LibelleDe(string? version)
    {
        if (version == null) return null;
        if (Meme(version, IntegriteApp.Version)) return Libelle;
        if (Meme(version, (string?)Derniere?["version"])) return (string?)Derniere?["libelle"];
        return null;
    }

    /// <summary>Ce qui a changé dans la dernière version, selon le serveur. Même format que
    /// <see cref="NouveautesLocales" />.</summary>
    public static Changements? NouveautesDerniere => Extraire(Derniere);

    /// <summary>Vrai si la première version est plus récente que la seconde. On ignore le libellé et
    /// les suffixes : "3.1.78-alpha" et "3.1.78-beta" comptent pour la même chose.</summary>
    public static bool PlusRecente(string? a, string? b) =>
        a != null && b != null
        && System.Version.TryParse(a.Split('-', '+')[0], out var va)
        && System.Version.TryParse(b.Split('-', '+')[0], out var vb)
        && va > vb;

    /// <summary>Vrai si deux versions désignent la même publication, à la révision près ; un numéro
    /// de build absent compte pour zéro.</summary>
    public static bool Meme(string? a, string? b)
    {
        if (a == null || b == null) return false;
        return Base(a) == Base(b);
    }
    internal static string Base(string v) =>
        System.Version.TryParse(v.Split('-', '+')[0], out var p) ? new System.Version(p.Major, p.Minor, Math.Max(0, p.Build)).ToString() : v;

    /// <summary>Interroge /app/version. Null en cas d'échec. Tolère l'ancien format, sans versionMinimale.</summary>
    public static async Task<string?> LireServeurAsync(string? jeton, TimeSpan delai)
    {
        // The token covers both the send and the body read, so the time limit applies to the whole
        // exchange.
        using var cts = ReseauBriberix.Delai(delai);
        try
        {
            using var requete = new HttpRequestMessage(HttpMethod.Get, new Uri(Api.ApiBriberixHttp.Base, "app/version"));
            if (jeton != null)
                requete.Headers.Authorization = new AuthenticationHeaderValue("Bearer", jeton);
            using var rep = await ReseauBriberix.Client.SendAsync(requete, cts.Token);
            // On a failure status, Derniere and VersionMinimale keep their previous values.
            if (!rep.IsSuccessStatusCode) return null;

            var racine = JsonNode.Parse(await rep.Content.ReadAsStringAsync(cts.Token));
            // A reply without derniere keeps the last known value.
            Derniere = racine?["derniere"] ?? Derniere;
            // Reset on every successful reply. A missing, non-string or empty value clears it.
            VersionMinimale = (racine?["versionMinimale"] as JsonValue)?.TryGetValue<string>(out var min) == true && min.Length > 0 ? min : null;
            return (racine?["remiseANeuf"] as JsonValue)?.TryGetValue<string>(out var reset) == true ? reset : null;
        }
        catch (Exception e) when (e is HttpRequestException or OperationCanceledException or JsonException) { return null; }
    }
}
