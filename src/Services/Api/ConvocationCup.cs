using System.Text.Json.Serialization;
namespace garnevan.sydario.com.Services.Api;

/// Descriptif d'une cup en convocation (champ "convocation_cup").
public sealed record ConvocationCup(
    string? Division, string? Name, string? Color, long Deadline, string Text,
    [property: JsonPropertyName("started_at")] long StartedAt, int Minutes);

/// Une ligne du billet d'équipe : nom, état (OK ou ecart), ecart en haut,
/// ecart en bas.
public sealed record BilletEquipe(long Id, string Name, bool Ok, int Up, int Short);

/// Une cup terminée par grâce et les joueurs qui la concernent.
public sealed record GraceCup(string Cup, IReadOnlyList<string> Players);

/// Une cup terminée par perte : la cup et la raison.
public sealed record PerteCup(string Cup, string Reason);

/// Un créneau du calendrier saison : la saison, le trimestre, la semaine
/// et le type du créneau.
public sealed record CreneauSaison(int Season, int Quarter, int Week, string Kind);

/// Le classement d'une cup pour une équipe : rang, nombre d'équipes
/// classées, statistiques facultatives et état ouvert de la cup.
public sealed record RangCup(
    string Cup, int Rank, int Of,
    int? Points, int? Played, int? Dropped, int? Wins, int? Titles, int? Carry,
    bool Open);
