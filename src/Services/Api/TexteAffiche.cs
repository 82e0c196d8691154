/*
 * Static helpers that turn raw API values into display text: relative paths become full addresses,
 * fixed keys become labels via T.X, and date and hour strings are reformatted. The methods share
 * no state, and unknown or null keys never throw because every switch ends in a default branch.
 */
using System;
using System.Globalization;

namespace garnevan.sydario.com.Services.Api
{
    public static class TexteAffiche
    {
        public static string? Adresse(string? chemin)
        {
            // Null or empty paths yield null rather than the site root.
            if (string.IsNullOrEmpty(chemin)) return null;
            if (chemin.StartsWith("http", StringComparison.Ordinal)) return chemin;
            // A slash is added only when missing, so img/a.png and /img/a.png give the same
            // address.
            return "https://garnevan.sydario.com" + (chemin.StartsWith('/') ? "" : "/") + chemin;
        }

        // --- Traductions fixes : clés envoyées par l'API → texte traduit ---
        public static string Inscriptions(string? i) => i switch
        {
            "a_venir" => T.X("Inscriptions à venir"),
            "fermee"  => T.X("Inscriptions fermées"),
            _         => T.X("Inscriptions ouvertes"),
        };

        public static string Dispo(string? d) => d switch
        {
            "oui" => "✅ " + T.X("Dispo"),
            "non" => "⛔ " + T.X("Pas dispo"),
            _     => "❔ " + T.X("Non indiqué"),
        };

        public static string Recherche(string? r) => r switch
        {
            "equipe"  => T.X("Cherche une équipe"),
            "les_deux"=> T.X("Cherche un duo ou une équipe"),
            "duo"     => T.X("Cherche un duo"),
            _         => T.X("Sans équipe"),
        };

        /// <summary>
        /// Unknown positions are returned unchanged and a null one shows as a dash; these labels
        /// skip T.X.
        /// </summary>
        public static string Poste(string? p) => p switch
        {
            "top"     => "Top",
            "jungle"  => "Jungle",
            "mid"     => "Mid",
            "adc"     => "ADC",
            "support" => "Support",
            _         => p ?? "—",
        };

        /// <summary>
        /// Zero is Monday through six for Sunday; any other number gives a question mark.
        /// </summary>
        public static string Jour(int j) => j switch
        {
            0 => T.X("Lundi"),   1 => T.X("Mardi"),   2 => T.X("Mercredi"),
            3 => T.X("Jeudi"),   4 => T.X("Vendredi"), 5 => T.X("Samedi"),
            6 => T.X("Dimanche"),
            _ => "?",
        };

        public static string EtatDemo(string? e) => e switch
        {
            "inscrite"   => T.X("Inscrite"),
            "éliminée"   => T.X("Éliminée"),
            "championne" => T.X("Championne"),
            _            => T.X("En attente"),
        };

        public static string? Date(string? d)
        {
            // The date is parsed with the invariant culture but formatted with the current one;
            // unparseable or null input is returned as is.
            if (DateOnly.TryParse(d, CultureInfo.InvariantCulture, out var dt))
                return dt.ToString("ddd d MMM");
            return d;
        }

        public static string Heure(string h)
        {
            if (h == "00:00") return T.X("minuit");
            // Whole hours drop the minutes, so 18:00 becomes 18 h; other times swap the colon, so
            // 18:30 becomes 18 h 30.
            return h.EndsWith(":00", StringComparison.Ordinal) ? h[..^3] + " h" : h.Replace(":", " h ");
        }
    }
}
