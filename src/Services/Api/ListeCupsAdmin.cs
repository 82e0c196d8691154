using System.Text.Json.Serialization;

namespace garnevan.sydario.com.Services.Api;

/// <summary>
/// Cups ouvertes avec la liste de leurs inscrits (voir <see cref="PlaceListeCups"/>).
/// </summary>
public sealed record ListeCupsAdmin(bool Fermees, IReadOnlyList<PlaceListeCups> Joueurs);
