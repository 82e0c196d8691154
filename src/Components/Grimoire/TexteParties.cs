/*
 * Formats match and ranking data for display: queue and position codes, tiers with division and
 * LP, durations, KDA ratios, fractions as percentages, relative dates and grade CSS classes.
 * Labels are translated through T.X or T.F, while game names such as ARAM and URF stay fixed.
 */
using garnevan.sydario.com.Services;
using garnevan.sydario.com.Services.Api;
namespace garnevan.sydario.com.Components.Grimoire;

public static class TexteParties
{
    /// <summary>
    /// Any unlisted id, negative ones included, gets the generic other-mode label, and two ids
    /// share URF.
    /// </summary>
    public static string File(int file) => file switch
    {
        420  => T.X("Classé Solo/Duo"),
        440  => T.X("Classé Flex"),
        400  => T.X("Normale (draft)"),
        430  => T.X("Normale (aveugle)"),
        490  => T.X("Partie rapide"),
        450  => "ARAM",
        1700 => T.X("Arena"),
        900 or 1900 => "URF",
        0    => T.X("Personnalisée"),
        _    => T.X("Autre mode"),
    };

    // Position réellement jouée, choix Riot : TOP, JUNGLE, MIDDLE, BOTTOM, UTILITY.
    public static string Poste(string? p) => p switch
    {
        "TOP"     => T.X("Top"),
        "JUNGLE"  => T.X("Jungle"),
        "MIDDLE"  => T.X("Mid"),
        "BOTTOM"  => "ADC",
        "UTILITY" => T.X("Support"),
        null or "" => "",
        _ => p,
    };

    /// <summary>
    /// An unknown non-empty tier is returned as given, while null and empty read as unranked.
    /// </summary>
    public static string Palier(string? tier) => tier switch
    {
        "IRON" => T.X("Fer"), "BRONZE" => T.X("Bronze"), "SILVER" => T.X("Argent"),
        "GOLD" => T.X("Or"), "PLATINUM" => T.X("Platine"), "EMERALD" => T.X("Émeraude"),
        "DIAMOND" => T.X("Diamant"), "MASTER" => T.X("Maître"),
        "GRANDMASTER" => T.X("Grand maître"), "CHALLENGER" => T.X("Challenger"),
        _ => tier is null or "" ? T.X("Non classé") : tier,
    };

    /// <summary>
    /// Apex tiers omit the division: MASTER with 120 LP gives Palier("MASTER") · 120 LP, while GOLD
    /// II with 40 LP gives Palier("GOLD") II · 40 LP.
    /// </summary>
    public static string Rang(RangRiot? r) => r is null || string.IsNullOrEmpty(r.Tier) ? T.X("Non classé")
        : r.Tier is "MASTER" or "GRANDMASTER" or "CHALLENGER" ? $"{Palier(r.Tier)} · {r.Lp} LP"
        : $"{Palier(r.Tier)} {r.Rank} · {r.Lp} LP";

    /// <summary>
    /// Uses integer division and remainder, so 125 seconds gives 2 min 05 s; the text is not
    /// translated.
    /// </summary>
    public static string Duree(int secondes) => $"{secondes / 60} min {secondes % 60:00} s";

    /// <summary>
    /// Zero deaths shows Parfait instead of dividing by zero; otherwise (5 + 7) / 2 for 5/2/7 gives
    /// 6 to two decimals.
    /// </summary>
    public static string Kda(int k, int d, int a)
        => d == 0 ? T.X("Parfait") : ((k + a) / (double)d).ToString("0.00");

    /// <summary>
    /// Takes a fraction, so 0.537 gives 54 %. Math.Round rounds halves to even, so 0.125 gives 12
    /// %.
    /// </summary>
    public static string Pourcent(double taux) => $"{Math.Round(taux * 100)} %";

    public static string Quand(DateTimeOffset le)
    {
        // A future date or anything under a minute still shows 1 min because of Math.Max, and from
        // seven days on the local calendar date is shown.
        var ecart = DateTimeOffset.Now - le;
        if (ecart.TotalMinutes < 60) return T.F("il y a {0} min", Math.Max(1, (int)ecart.TotalMinutes));
        if (ecart.TotalHours < 24) return T.F("il y a {0} h", (int)ecart.TotalHours);
        if (ecart.TotalDays < 2) return T.X("hier");
        if (ecart.TotalDays < 7) return T.F("il y a {0} jours", (int)ecart.TotalDays);
        return T.F("le {0}", le.ToLocalTime().ToString("d MMMM yyyy"));
    }

    /// <summary>
    /// Any unlisted grade, null included, falls to note-d.
    /// </summary>
    public static string ClasseNote(string? note) => note switch
    {
        "S+" or "S" => "note-s",
        "A" => "note-a",
        "B" => "note-b",
        "C" => "note-c",
        _ => "note-d",
    };
}
