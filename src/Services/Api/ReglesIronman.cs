/*
 * Holds one immutable snapshot of an Ironman team's custom rules, sent at registration, as a
 * positional record whose parameters all default to null, so callers set only the rules they need
 * by name. Each property is declared by hand with init and seeded from its same-named parameter,
 * which replaces the compiler-generated property. Equality and with-expressions still cover every
 * one of them.
 */
namespace garnevan.sydario.com.Services.Api;

/// <summary>
/// Snapshot des règles personnalisées Ironman transmis à l'inscription de
/// l'équipe. Toutes les propriétés sont optionnelles.
/// </summary>
public sealed record ReglesIronman(
    bool? VoieMilieu = null,
    IReadOnlyList<string>? ChampionsBannis = null,
    IReadOnlyList<int>? ObjetsBannis = null,
    IReadOnlyList<string>? SortsBannis = null,
    int? TempsLimiteMin = null,
    string? AuTemps = null,
    string? Depart = null,
    string? Texte = null,
    bool? ChampionsBrules = null,
    string? Series = null,
    string? DeuxiemePlace = null,
    string? SkinDeuxieme = null,
    string? EloMin = null,
    string? EloMax = null,
    bool? Crabe = null,
    bool? Dragon = null,
    bool? Heraut = null,
    bool? Baron = null,
    string? ModeChampions = null,
    string? Region = null,
    string? ImageLimites = null,
    IReadOnlyList<string>? ChampionsPermis = null,
    string? ChampionMiroir = null,
    bool? BanAleatoire = null,
    IReadOnlyList<string>? BansTires = null,
    int? SkinValeurRp = null,
    string? Preset = null,
    string? Regional = null,
    IReadOnlyList<CategorieIronman>? Categories = null,
    FinaleIronman? Finale = null,
    int? PrixCents = null,
    string? Intro = null,
    string? IntroVideo = null,
    string? CadeauOrganisateur = null,
    DonIronman? Don = null,
    IReadOnlyList<string>? BilletsOffertsA = null,
    bool? AnnonceDiscord = null,
    bool? RefuserNonClasses = null)
{
    // === Règles globales (gameplay) ===
    public bool? VoieMilieu { get; init; } = VoieMilieu;
    /// <summary>
    /// Lists take part in record equality by reference, not by contents, so two snapshots holding
    /// the same names in separate list objects compare unequal.
    /// </summary>
    public IReadOnlyList<string>? ChampionsBannis { get; init; } = ChampionsBannis;
    /// <summary>
    /// Banned items are integer ids, while banned champions and spells are strings.
    /// </summary>
    public IReadOnlyList<int>? ObjetsBannis { get; init; } = ObjetsBannis;
    public IReadOnlyList<string>? SortsBannis { get; init; } = SortsBannis;
    /// <summary>
    /// Nullable, so an unset limit stays distinct from an explicit 0.
    /// </summary>
    public int? TempsLimiteMin { get; init; } = TempsLimiteMin;
    public string? AuTemps { get; init; } = AuTemps;
    public string? Depart { get; init; } = Depart;
    public string? Texte { get; init; } = Texte;
    public bool? ChampionsBrules { get; init; } = ChampionsBrules;
    public string? Series { get; init; } = Series;

    /// <summary>Nom de la 2ème place custom.</summary>
    public string? DeuxiemePlace { get; init; } = DeuxiemePlace;

    /// <summary>Nom du skin associé à DeuxiemePlace.</summary>
    public string? SkinDeuxieme { get; init; } = SkinDeuxieme;

    /// <summary>Elo minimum pour s'inscrire.</summary>
    public string? EloMin { get; init; } = EloMin;

    /// <summary>Elo maximum pour s'inscrire.</summary>
    public string? EloMax { get; init; } = EloMax;

    /// <summary>
    /// These four objective flags are nullable bools with three states: true, false, or null when
    /// the rule was not given.
    /// </summary>
    public bool? Crabe { get; init; } = Crabe;
    public bool? Dragon { get; init; } = Dragon;
    public bool? Heraut { get; init; } = Heraut;
    public bool? Baron { get; init; } = Baron;

    public string? ModeChampions { get; init; } = ModeChampions;

    // === Règles regio (Sud / Nord) ===
    public string? Region { get; init; } = Region;
    public string? ImageLimites { get; init; } = ImageLimites;
    public IReadOnlyList<string>? ChampionsPermis { get; init; } = ChampionsPermis;
    public string? ChampionMiroir { get; init; } = ChampionMiroir;
    public bool? BanAleatoire { get; init; } = BanAleatoire;
    public IReadOnlyList<string>? BansTires { get; init; } = BansTires;
    /// <summary>
    /// An int, unlike the string-typed EloMin and EloMax, so only this value can be compared
    /// numerically without parsing.
    /// </summary>
    public int? SkinValeurRp { get; init; } = SkinValeurRp;

    public string? Preset { get; init; } = Preset;

    public string? Regional { get; init; } = Regional;

    /// <summary>
    /// Record equality here calls the Equals of the nested types through their references, so it
    /// depends on how those types define it.
    /// </summary>
    public IReadOnlyList<CategorieIronman>? Categories { get; init; } = Categories;

    public FinaleIronman? Finale { get; init; } = Finale;

    // --- Organisation ---

    /// <summary>Prix d'entrée en centimes.</summary>
    public int? PrixCents { get; init; } = PrixCents;

    public string? Intro { get; init; } = Intro;

    public string? IntroVideo { get; init; } = IntroVideo;

    /// <summary>Cadeau de l'organisateur (texte libre).</summary>
    public string? CadeauOrganisateur { get; init; } = CadeauOrganisateur;

    /// <summary>Don au joueur.</summary>
    public DonIronman? Don { get; init; } = Don;

    /// <summary>
    /// A with-expression copies this reference shallowly, so the copy and its source share the same
    /// list object.
    /// </summary>
    public IReadOnlyList<string>? BilletsOffertsA { get; init; } = BilletsOffertsA;

    /// <summary>
    /// As with the other flags, null means the setting was not supplied, which is not the same as
    /// an explicit false.
    /// </summary>
    public bool? AnnonceDiscord { get; init; } = AnnonceDiscord;

    // === Comportement d'inscription ===

    public bool? RefuserNonClasses { get; init; } = RefuserNonClasses;
}
