using System.Text.Json;

// Mappings « ma compétition » : MaCompetition, BracketCup, TableauCup,
// DivisionCup, DepartCup, SuiviPartie.

namespace garnevan.sydario.com.Services.Api;

/// <summary>Mon équipe dans la compétition active pour la semaine courante.</summary>
public sealed record MaCompetition(
    EquipeResume Equipe,
    bool Capitaine,
    string Semaine,
    string LibelleSemaine,
    EtatCompetitionCup Etat);

/// <summary>
/// L'arbre de la cup : les équipes (Entries), la progression (Rounds), le champion
/// désigné et l'état figé (Locked, Masked).
/// </summary>
/// <param name="Champion">Vainqueur de l'arbre ; null tant qu'il n'est pas désigné.</param>
public sealed record BracketCup(
    IReadOnlyList<EquipeCup> Entries,
    IReadOnlyList<IReadOnlyList<MatchBracket>> Rounds,
    EquipeCup? Champion,
    bool? Locked,
    bool? Masked);

/// <summary>Détail de la compétition : Cup, Semaine, Format, Tableau, PageWeb.</summary>
public sealed record TableauCup(
    string Cup,
    string? Semaine,
    string Format,
    BracketCup Tableau,
    string PageWeb);

/// <summary>Une division : Name, Range, Icon, Color.</summary>
public sealed record DivisionCup(string Name, string Range, string Icon, string Color);

/// <summary>Départ officiel du match : started_at + minutes.</summary>
public sealed record DepartCup([property: System.Text.Json.Serialization.JsonPropertyName("started_at")] long StartedAt, int Minutes);

/// <summary>Suivi d'une partie : started_at + by_user + état/note.</summary>
public sealed record SuiviPartie(
    int Game,
    [property: System.Text.Json.Serialization.JsonPropertyName("started_at")] long? StartedAt,
    [property: System.Text.Json.Serialization.JsonPropertyName("by_user")] long? ByUser,
    string? State,
    string? Note);
