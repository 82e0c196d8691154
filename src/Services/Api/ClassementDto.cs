/*
 * Immutable records for yearly team standings and per-quarter player standings, each pairing cup,
 * name and season with a read-only list of ranked rows.
 */
using System.Text.Json.Serialization;

namespace garnevan.sydario.com.Services.Api;

public sealed record LigneAnnuelle(int Rang, EquipeResume Equipe, int Points,
    int Played, int Wins, int Titles, int Best, int Tournament);

public sealed record ClassementAnnuel(string Cup, string Nom, int Saison,
    IReadOnlyList<LigneAnnuelle> Lignes);

/// <summary>
/// The property target puts the JSON name on the generated property, where System.Text.Json reads
/// it; other members keep the serializer's naming settings.
/// </summary>
public sealed record LigneJoueurSaison(long Id, int Points, int Wins, int Played,
    string Username, [property: JsonPropertyName("display_name")] string DisplayName, string Avatar);

public sealed record ClassementJoueurs(string Cup, string Nom, int Saison, int Trimestre,
    IReadOnlyList<LigneJoueurSaison> Lignes);
