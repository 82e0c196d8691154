/*
 * Holds a tournament as read from JSON, with computed read-only views: a readable format label,
 * the start time in local time, and the team list built from the raw Equipes element.
 */
using System.Globalization;
using System.Text.Json;

namespace garnevan.sydario.com.Services.Api;

public sealed record TournoiOrg(
    long Id, string Nom,
    JsonElement? Organisation = null, string? Debut = null, int? Places = null, int? Inscrites = null,
    string? Etat = null, string? LibelleEtat = null, string? Type = null, string? Format = null, string? Portee = null,
    int? Droit = null, string? Region = null, string? Serveur = null, string? PalierMin = null, string? PalierMax = null,
    string? Camera = null, string? Description = null,
    JsonElement? Cagnotte = null, JsonElement? Equipes = null,
    IReadOnlyList<IReadOnlyList<MatchTournoiOrg>>? Tableau = null, JsonElement? Championne = null,
    bool? MonEquipeInscrite = null, DroitsTournoi? Peut = null, string? Page = null,
    int? TailleEquipe = null,
    string? Carte = null,
    string? Appariement = null,
    PartageCagnotte? Partage = null,
    string? Modele = null,
    Argent? DroitArgent = null, string? Conditions = null, string? Reglement = null,
    BaremeArgent? Bareme = null, IReadOnlyList<PrixPlace>? PrixArgent = null,
    RedevanceTournoi? Redevance = null)
{
    public string FormatLisible => FormatTournoi(TailleEquipe, Carte, Format);

    public static string FormatTournoi(int? tailleEquipe, string? carte, string? format)
    {
        var p = new List<string>();
        // Each part is added only when set, so all-null input gives an empty string; for example
        // 5, "aram", "bo3f" gives "5v5 · ARAM · BO1, finale BO3".
        if (tailleEquipe is int t) p.Add($"{t}v{t}");
        if (carte is not null) p.Add(carte switch { "aram" => "ARAM", "faille" => "Faille", _ => carte });
        if (format is not null) p.Add(format == "bo3f" ? "BO1, finale BO3" : format.ToUpperInvariant());
        return string.Join(" · ", p);
    }

    /// <summary>
    /// A Debut without an offset is taken as local time; a null or unparsable value gives null.
    /// </summary>
    public DateTimeOffset? DebutLe =>
        DateTimeOffset.TryParse(Debut, CultureInfo.InvariantCulture, DateTimeStyles.AssumeLocal, out var d)
            ? d.ToLocalTime() : null;

    /// <summary>
    /// A missing or non-array Equipes gives an empty list, and entries that EquipeVue.Lire returns
    /// as null are dropped.
    /// </summary>
    public IReadOnlyList<EquipeVue> ListeEquipes =>
        Equipes is { ValueKind: JsonValueKind.Array } e
            ? e.EnumerateArray().Select(x => EquipeVue.Lire(x)!).Where(x => x is not null).ToList()
            : new List<EquipeVue>();
}
