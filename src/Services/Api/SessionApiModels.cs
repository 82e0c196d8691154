namespace garnevan.sydario.com.Services.Api;

/// <summary>
/// Une offre telle qu'envoyée pour la modifier : titre, détails, prix en cents, fréquence,
/// durée, nombre de parties et façon.
/// </summary>
public record OffreModifiee(string Titre, string Details, int PrixCents, string Frequence, int? Minutes,
    int Parties = 0, string Facon = "");

/// <summary>
/// Traduit en texte lisible les codes de l'API de coaching : fréquence, moyen de paiement,
/// façon et état du versement.
/// </summary>
public static class TexteCoaching
{
    /// <summary>Le paiement passe-t-il par la plateforme ?</summary>
    public static bool ParLaFamille(string moyen) => moyen is "briberix_carte" or "briberix_interac";

    /// <summary>Carte ou Interac ?</summary>
    public static bool ParCarte(string moyen) => moyen is "stripe" or "briberix_carte";
    /// <summary>
    /// True both for Interac paid to the coach and for Interac through the platform, like ParCarte
    /// for cards.
    /// </summary>
    public static bool ParInterac(string moyen) => moyen is "interac" or "briberix_interac";

    public static string Frequence(string? f) => f switch
    {
        "seance" => T.X("la séance"),
        "heure" => T.X("l'heure"),
        "partie" => T.X("la partie"),
        "semaine" => T.X("la semaine"),
        "mois" => T.X("le mois"),
        "forfait" => T.X("le forfait"),
        null => "",
        _ => f,
    };

    /// <summary>
    /// Unknown codes pass through unchanged; only null becomes a dash.
    /// </summary>
    public static string Moyen(string? m) => m switch
    {
        "stripe" => T.X("Carte (au coach)"),
        "interac" => T.X("Interac (au coach)"),
        "briberix_carte" => T.X("Carte (SydaRio)"),
        "briberix_interac" => T.X("Interac (SydaRio)"),
        null => "—",
        _ => m,
    };

    /// <summary>
    /// Null and empty both give "", which makes Ligne leave the method out; unknown codes are shown
    /// raw.
    /// </summary>
    public static string Facon(string? f) => f switch
    {
        "direct" => T.X("En direct sur Discord"),
        "revue" => T.X("Revue de parties enregistrées"),
        "duo" => T.X("On joue ensemble"),
        "theorie" => T.X("Théorie et stratégie"),
        "autre" => T.X("Autre"),
        "" or null => "",
        _ => f,
    };

    /// <summary>Où en est le versement d'une réservation.</summary>
    public static string EtatVersement(string? e) => e switch
    {
        "seance" => T.X("Paiement gardé jusqu'à la séance"),
        "a_verser" => T.X("Séance confirmée : à verser au coach"),
        "verse" => T.X("Versé au coach"),
        "litige" => T.X("Problème signalé : en révision"),
        "rembourse" => T.X("Remboursé"),
        "" or null => "—",
        _ => e,
    };

    /// <summary>Une offre en une ligne : « 30$ / séance · En direct sur Discord · 60 min ».</summary>
    public static string Ligne(OffreCoaching o)
    {
        // Price and frequency always come first. The other parts are added only when set, so zero
        // parts, an empty method or null or zero minutes are skipped.
        var parts = new List<string> { $"{o.Prix} / {Frequence(o.Frequence)}" };
        if (o.Parties > 0) parts.Add(T.F("{0} partie(s)", o.Parties));
        var facon = Facon(o.Facon);
        if (!string.IsNullOrEmpty(facon)) parts.Add(facon);
        if (o.Minutes is > 0) parts.Add(T.F("{0} min", o.Minutes.Value));
        return string.Join(" · ", parts);
    }
}
/// <summary>
/// Les rangs du jeu, de Fer à Challenger, et leur nom affiché.
/// </summary>
public static class RangsCoaching
{
    public static readonly string[] Cles =
        { "IRON", "BRONZE", "SILVER", "GOLD", "PLATINUM", "EMERALD", "DIAMOND", "MASTER", "GRANDMASTER", "CHALLENGER" };

    /// <summary>Le nom traduit d'un rang, à partir de sa clé.</summary>
    public static string Nom(string? cle)
    {
        // The key is upper-cased invariantly, so "gold" and "Gold" both match; null stays null and
        // reaches the null case, and unknown keys come back in their original casing.
        switch (cle?.ToUpperInvariant())
        {
            case "IRON": return T.X("Fer");
            case "BRONZE": return T.X("Bronze");
            case "SILVER": return T.X("Argent");
            case "GOLD": return T.X("Or");
            case "PLATINUM": return T.X("Platine");
            case "EMERALD": return T.X("Émeraude");
            case "DIAMOND": return T.X("Diamant");
            case "MASTER": return T.X("Maître");
            case "GRANDMASTER": return T.X("Grand maître");
            case "CHALLENGER": return T.X("Challenger");
            case null: return "—";
            case "": return "—";
            default: return cle!;
        }
    }

    /// <summary>
    /// Either bound may be empty. For example, min "GOLD" with no max gives "Or et plus", and
    /// neither bound gives "Tous les rangs".
    /// </summary>
    public static string Plage(string? min, string? max)
    {
        if (!string.IsNullOrEmpty(min) && !string.IsNullOrEmpty(max)) return T.F("{0} à {1}", Nom(min), Nom(max));
        if (!string.IsNullOrEmpty(min)) return T.F("{0} et plus", Nom(min));
        if (!string.IsNullOrEmpty(max)) return T.F("jusqu'à {0}", Nom(max));
        return T.X("Tous les rangs");
    }
}
/// <summary>
/// Une équipe vue depuis le recrutement : nom, tag, capitaine et effectifs.
/// </summary>
public sealed record EquipeRecrutement(long Id, string Nom, string? Tag, string? Slug, bool SansCapitaine,
    string? Capitaine, int Principaux, int Joueurs, int CoachsStreamers, string? Organisation)
{
    /// <summary>
    /// With tag "ABC" and name "Lions", this gives "Lions [ABC]".
    /// </summary>
    public string Texte => string.IsNullOrEmpty(Tag) ? Nom : Nom + " [" + Tag + "]";
}
public sealed record JoueurRecrutement(long Id, string Nom, string? Affichage, IReadOnlyList<string> Roles,
    string? Rang, IReadOnlyList<string> Equipes)
{
    /// <summary>
    /// The display name wins over Nom whenever it is non-empty.
    /// </summary>
    public string Texte => !string.IsNullOrEmpty(Affichage) ? Affichage! : Nom;
}
public sealed record ChoixRecrutement(IReadOnlyList<string> Postes, IReadOnlyList<string> Formats, int ObjectifsMax = 15);
