/*
 * Converts raw codes, cent amounts and Unix-millisecond timestamps from competition data into
 * display strings. Most of it switches on fixed codes and translates the label through T.X, while
 * unknown codes come back as they are. Rank names are delegated to TexteParties.Palier. It also
 * derives a reproducible per-player draw order by hashing, and checks the shape of a tournament
 * code against a generated regex.
 */
using System.Security.Cryptography;
using System.Text;

namespace garnevan.sydario.com.Components.Grimoire;

public static partial class TexteCups
{
    // Montant en cents.
    public static string Argent(int cents) => (cents / 100m).ToString("C", Services.T.Culture);

    /// <summary>
    /// Apex tiers have no division, so the rank is dropped for them. For other tiers, a null or
    /// empty rank leaves a trailing space that Trim removes, so ("GOLD", null) gives Palier("GOLD")
    /// alone.
    /// </summary>
    public static string Elo(string? tier, string? rank)
    {
        if (string.IsNullOrEmpty(tier)) { return Services.T.X("Non classé"); }
        return tier is "MASTER" or "GRANDMASTER" or "CHALLENGER" ? TexteParties.Palier(tier)
            : $"{TexteParties.Palier(tier)} {rank}".Trim();
    }

    /// <summary>
    /// Unknown codes are returned unchanged, and a null code reaches the default arm and comes back
    /// as null.
    /// </summary>
    public static string Sorte(string? sorte) => sorte switch
    {
        "competition" => Services.T.X("Samedi de compétition"),
        "repit"       => Services.T.X("Semaine de répit"),
        "tournoi"     => Services.T.X("Semaine du tournoi"),
        "mega"        => Services.T.X("Semaine du méga tournoi"),
        "avant"       => Services.T.X("La saison n'a pas encore commencé"),
        _             => sorte!,
    };

    /// <summary>
    /// Same pattern: listed formats are translated, and anything else, null included, is returned
    /// as given.
    /// </summary>
    public static string Format(string? format) => format switch
    {
        "bo1"  => Services.T.X("BO1 à tous les tours"),
        "bo3f" => Services.T.X("BO1, puis finale en BO3"),
        "bo3s" => Services.T.X("BO1, puis demi-finales et finale en BO3"),
        "bo3"  => Services.T.X("BO3 à tous les tours"),
        _      => format!,
    };

    /// <summary>
    /// Same pattern for the call states of a captain's notice.
    /// </summary>
    public static string EtatAppel(string? etat) => etat switch
    {
        "attente" => Services.T.X("En attente du capitaine"),
        "avise"   => Services.T.X("Le capitaine a avisé ses joueurs"),
        "site"    => Services.T.X("Le site a avisé l'équipe, à la demande du capitaine"),
        "relance" => Services.T.X("Capitaine sans réponse : toute l'équipe a été avisée"),
        _         => etat!,
    };

    /// <summary>
    /// Only modes 0 through 4 have a label; any other number yields an empty string.
    /// </summary>
    public static string ModeDirect(int mode) => mode switch
    {
        0 => Services.T.X("Pas encore démarrée"),
        1 => Services.T.X("Départ : présence sur Discord"),
        2 => Services.T.X("Matchs en cours"),
        3 => Services.T.X("La finale"),
        4 => Services.T.X("Terminée"),
        _ => "",
    };

    /// <summary>
    /// Only the exact string "red" gives rouge; anything else, null included, gives bleu, and
    /// neither word is translated.
    /// </summary>
    public static string Cote(string? cote) => cote == "red" ? "rouge" : "bleu";

    /// <summary>
    /// Reads the value as Unix milliseconds and shifts it to the machine's local offset.
    /// </summary>
    public static DateTimeOffset Date(long ms)
        => DateTimeOffset.FromUnixTimeMilliseconds(ms).ToLocalTime();

    /// <summary>
    /// Counts down to a Unix-millisecond instant, and an instant now or past gives the untranslated
    /// word maintenant.
    /// </summary>
    public static string Rebours(long ms)
    {
        var d = DateTimeOffset.FromUnixTimeMilliseconds(ms) - DateTimeOffset.UtcNow;
        if (d <= TimeSpan.Zero) { return "maintenant"; }
        // From one hour on it shows whole hours and padded minutes, so 2 h 5 min left gives dans 2
        // h 05. Below an hour it shows minutes and padded seconds.
        return d.TotalHours >= 1 ? Services.T.F("dans {0} h {1}", (int)d.TotalHours, d.Minutes.ToString("00"))
            : Services.T.F("dans {0} min {1} s", d.Minutes, d.Seconds.ToString("00"));
    }

    // Ordre de pige propre à un joueur et à une semaine : les cases triées selon le
    // hachage SHA-256 de « grille:{joueur}:{semaine}:{case} », stable et reproductible.
    public static int[] OrdrePige(long joueurId, string semaine, int cases)
    {
        // Builds a lowercase SHA-256 hex key for each case 1..cases and sorts ordinally on it, so
        // the same player, week and count always give the same permutation. A count of zero gives
        // an empty array, and a negative count throws from Enumerable.Range.
        return Enumerable.Range(1, cases)
            .Select(n => (n, cle: Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes($"grille:{joueurId}:{semaine}:{n}"))).ToLowerInvariant()))
            .OrderBy(x => x.cle, StringComparer.Ordinal)
            .Select(x => x.n)
            .ToArray();
    }

    // Forme d'un code de tournoi Riot : préfixe de région, puis deux blocs hexadécimaux.
    public static bool CodeTournoiRiot(string? code)
        => code is not null && CodeRiot().IsMatch(code.Trim());

    /// <summary>
    /// Requires two to four capital letters, at least two digits, optional alphanumerics, a dash,
    /// eight hex digits, a dash, then twenty or more hex digits or dashes.
    /// </summary>
    [System.Text.RegularExpressions.GeneratedRegex(@"^[A-Z]{2,4}\d{2,}[0-9A-Za-z]*-[0-9a-fA-F]{8}-[0-9a-fA-F-]{20,}$")]
    private static partial System.Text.RegularExpressions.Regex CodeRiot();

    // Une condition manquante n'est pas une liste : c'est un lien vers là où se
    // règle le problème.
    public static readonly string[] Conditions = ["rôle de joueur", "compte Riot", "Discord", "fiche joueur", "équipe"];

    /// <summary>
    /// Keys match the Conditions strings, and each returns translated text plus a relative route.
    /// An unknown key keeps its own text and points to bestiaire.
    /// </summary>
    public static (string Texte, string? Lien) Condition(string manque) => manque switch
    {
        "rôle de joueur" => (Services.T.X("Rôle de joueur"), "serment"),
        "compte Riot" => (Services.T.X("Compte Riot lié et vérifié"), "bestiaire"),
        "Discord" => (Services.T.X("Compte Discord lié"), "bestiaire?onglet=discord"),
        "fiche joueur" => (Services.T.X("Fiche joueur (poste principal)"), "bestiaire"),
        "équipe" => (Services.T.X("Une équipe"), "confrerie"),
        _ => (manque, "bestiaire"),
    };
}
