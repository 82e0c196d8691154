using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace garnevan.sydario.com.Services.Api;

/// <summary>Ladder d'une équipe, tous modes confondus (GET /api/ladder/{id}).</summary>
public sealed record LadderEquipe(
    [property: JsonPropertyName("PointsTotal")] int PointsTotal,
    [property: JsonPropertyName("PointsMaxJoueur")] int PointsMaxJoueur,
    [property: JsonPropertyName("Mode")] string Mode,
    [property: JsonPropertyName("Cup")] string Cup,
    [property: JsonPropertyName("CupsPermises")] IReadOnlyList<string> CupsPermises);

/// <summary>Une équipe du joueur, avec son rôle (GET /api/equipes/mes-equipes).</summary>
public sealed record MonEquipe(
    [property: JsonPropertyName("Equipe")] EquipeResume Equipe,
    [property: JsonPropertyName("Role")] string Role,
    [property: JsonPropertyName("Capitaine")] bool Capitaine,
    [property: JsonPropertyName("Active")] bool Active);

/// <summary>Corps de création d'équipe (POST /api/equipes).</summary>
public sealed record NouvelleEquipe(
    string Nom,
    string Tag,
    string Description,
    bool? CommeManager = null);

/// <summary>Corps de modification d'équipe (PUT /api/equipes/{id}), avec les
/// champs de l'offre de scrims.</summary>
public sealed record ModificationEquipe(
    string? Nom = null,
    string? Tag = null,
    string? Description = null,
    bool? Recrute = null,
    IReadOnlyList<string>? Horaire = null,
    IReadOnlyList<string>? Objectifs = null,
    string? EloMin = null,
    string? EloMax = null,
    int? Tier = null,
    string? Attentes = null,
    PlageScrims? Scrims = null,
    long? ContactId = null,
    string? EloAltMin = null,
    string? EloAltMax = null,
    string? NoteHoraire = null,
    string? Webhook = null);
