using System.Net.Http.Json;

namespace garnevan.sydario.com.Services.Api;

/// <summary>
/// Composition courante d'une famille : membres, places, maximum et demande
/// en cours.
/// </summary>
public sealed record EtatFamille(
    IReadOnlyList<JoueurResume> Membres,
    int Places,
    int Maximum,
    bool DemandeEnCours);
