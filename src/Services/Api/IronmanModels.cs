using System.Text.Json;
using System.Text.Json.Serialization;

namespace garnevan.sydario.com.Services.Api;

/// <summary>Détail d'UN tournoi Ironman. Les listes/objets sont null quand pas demandés.</summary>
public sealed record IronmanDetail(
    long Id,
    string Nom,
    string Format,
    string Carte,
    DateTimeOffset Debut,
    int PlacesParCategorie,
    int? Inscrits,
    PrixIronman Prix,
    OrganisateurIronman Organisateur,
    string Etat,                                  // "inscriptions" | "a_venir" | "en_cours" | "termine" | …
    string Banniere,                              // URL relative du bandeau (ou "")
    ReglesIronman Regles,
    PotIronman Pot,
    IReadOnlyList<InscritIronman> Joueurs,        // null = pas demandé
    IReadOnlyList<MatchIronman> Tableau,          // null = pas demandé
    bool JeSuisInscrit,
    bool PeutGerer,
    bool StatsPerso,
    IReadOnlyList<string> MesChampionsJoues = null,
    int? PotSiCompletCents = null,
    int? JoueursPayes = null,
    int? MinimumJoueurs = null,
    MonInscriptionIronman MonInscription = null,
    int? CadeauxCents = null,
    MonSkinIronman MonSkin = null,
    MonGainIronman MonGain = null,
    PlacesIronman Places = null,
    bool? VraiDeVrai = null,
    string Intro = null,                          // note/intro (Markdown, FR)
    string IntroVideo = null,                     // id vidéo YouTube optionnel
    string CadeauOrganisateur = null,
    DonIronman Don = null,
    BilletsOfferts BilletsOfferts = null,
    BilanIronman Bilan = null,
    int? BilletsEnReserve = null,
    string LienVideos = null,                     // URL navigable (pas l'embed)
    ContributionIronman Contribution = null,
    FraisRetardIronman FraisRetard = null,
    string NomEn = null,                          // titre EN — vide ⇒ fallback FR (T.Langue)
    string IntroEn = null)                        // note/intro EN — vide ⇒ fallback FR
{
    /// <summary>Affichage selon T.Langue : EN si traduit, sinon FR.</summary>
    public string NomAffiche => T.Langue == "en" && !string.IsNullOrEmpty(NomEn) ? NomEn : Nom;
    // Same rule as NomAffiche: English only when T.Langue is exactly "en" (ordinal,
    // case-sensitive, so "EN" or "en-US" give French) and IntroEn is non-empty; an empty string
    // counts as untranslated. Otherwise Intro is returned as is, so the result can be null when no
    // intro was set, even in English.
    public string IntroAffichee => T.Langue == "en" && !string.IsNullOrEmpty(IntroEn) ? IntroEn : Intro;
}
