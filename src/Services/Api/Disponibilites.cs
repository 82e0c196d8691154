using System.Net.Http.Json;

namespace garnevan.sydario.com.Services.Api;

/// <summary>
/// Un créneau récurrent hebdo. <paramref name="Jour"/> 0 = lundi … 6 = dimanche,
/// <paramref name="De"/>/<paramref name="A"/> en <c>HH:mm</c> locaux,
/// <paramref name="Sortes"/> les sortes de match.
/// </summary>
public sealed record Creneau(int Jour, string De, string A, IReadOnlyList<string> Sortes);

/// <summary>
/// Une date ponctuelle — ouverture exceptionnelle ou indisponibilité, selon la
/// sorte.
/// </summary>
public sealed record DateDispo(DateOnly Date, string De, string A, string Sorte);

/// <summary>
/// Une période d'absence — <paramref name="Note"/> est le motif de la période.
/// </summary>
public sealed record Absence(DateOnly Du, DateOnly Au, string? Note = null);

public sealed record Disponibilites(
    IReadOnlyList<Creneau> Creneaux,
    IReadOnlyList<DateDispo> Dates,
    bool Herite = false,
    string? Resume = null,
    IReadOnlyList<Absence>? Absences = null)
{
    private static readonly string[] NomsJours =
        { "lun", "mar", "mer", "jeu", "ven", "sam", "dim" };

    /// <summary>Forme lisible, pour la page perso : « jeu, sam 18 h–23 h · dim
    /// 17 h–22 h ». Les créneaux partageant la même plage horaire se groupent.</summary>
    public static string? Resumer(IReadOnlyList<Creneau> creneaux)
    {
        // Empty input yields null, not an empty string.
        if (creneaux.Count == 0)
            return null;

        // Groups keep the order in which their (De, A) pair first appears. Matching is by exact
        // string, so "18:00" and "18:0" form separate groups.
        return string.Join(" · ", creneaux
            .GroupBy(c => (c.De, c.A))
            .Select(g =>
            {
                // Jour indexes NomsJours directly, so a value outside 0–6 throws. Days are sorted
                // within each time range only.
                var jours = string.Join(", ", g.OrderBy(c => c.Jour).Select(c => NomsJours[c.Jour]));
                return $"{jours} {Heure(g.Key.Item1)}–{Heure(g.Key.Item2)}";
            }));
    }

    /// <summary>
    /// Only the hour is kept: "09:30" gives "9 h". Input shorter than two characters or not numeric
    /// throws.
    /// </summary>
    internal static string Heure(string hhmm)
        => hhmm == "00:00" ? T.X("minuit") : int.Parse(hhmm[..2]) + " h";
}

public sealed record DisponibilitesMembre(JoueurResume Joueur, Disponibilites Disponibilites);
