/*
 * Maps raw try-out codes to display labels passed through T.X, and verdicts to display class
 * names; unknown codes fall back to the raw value or a dash.
 */
namespace garnevan.sydario.com.Services.Api;

/// <summary>Libellés et classes d'affichage des try-outs.</summary>
public static class TexteTryouts
{
    /// <summary>
    /// An empty or null format shows "—"; other unknown codes show as given.
    /// </summary>
    public static string Format(string f) => f switch
    {
        "soloduo" => T.X("Solo/duo"),
        "scrim"   => T.X("Scrim"),
        "flex"    => T.X("Flex"),
        _ => f is "" or null ? "—" : f
    };

    /// <summary>
    /// Only null becomes "—"; an empty verdict stays empty.
    /// </summary>
    public static string Verdict(string v) => v switch
    {
        "oui"    => T.X("Approuvé"),
        "non"    => T.X("Pas approuvé"),
        "revoir" => T.X("À revoir"),
        _ => v ?? "—"
    };

    public static string Etat(string e) => e switch
    {
        "ouvert"  => T.X("En cours"),
        "accepte" => T.X("Accepté"),
        "refuse"  => T.X("Refusé"),
        "ferme"   => T.X("Terminé"),
        _ => e ?? "—"
    };

    /// <summary>
    /// Any kind but "revue", null included, reads as a try-out.
    /// </summary>
    public static string Sorte(string s) => s == "revue" ? T.X("Revue") : T.X("Try-out");

    /// <summary>
    /// Every verdict except "oui" and "non", null included, gets the "revoir" class.
    /// </summary>
    public static string ClasseVerdict(string v) => v switch
    {
        "oui" => "verdict-oui",
        "non" => "verdict-non",
        _     => "verdict-revoir"
    };
}
