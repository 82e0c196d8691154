using System.Text.Json.Serialization;

namespace garnevan.sydario.com.Services.Api;

/// <summary>
/// Cups ouvertes, avec la place du joueur (<see cref="MaPlace"/>) et le
/// message d'état à afficher sous les listes.
/// </summary>
public sealed record ListeCups(bool Fermees, int Total, bool Joueur, int? MaPlace, string? Message);
