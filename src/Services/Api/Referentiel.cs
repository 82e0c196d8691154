/*
 * Holds reference tables, mostly maps from a key to a display label, and resolves keys to names,
 * colours and labels with fixed fallbacks when a key is unknown.
 */
using System.Net.Http.Json;
using System.Collections.Concurrent;
using System.Text.Json;
using garnevan.sydario.com.Services;

namespace garnevan.sydario.com.Services.Api;

/// <summary>
/// Parameters given a default of null may be absent and stay null. The attribute targets the
/// generated property, so the JSON field "represente" fills RepresenteSortes.
/// </summary>
public sealed record Referentiel(
    IReadOnlyList<CupReferentiel> Cups,
    IReadOnlyDictionary<string, string> Postes,
    IReadOnlyDictionary<string, string> Horaires,
    IReadOnlyDictionary<string, string> Objectifs,
    IReadOnlyDictionary<string, string> Disponibilites,
    IReadOnlyDictionary<string, string> Besoins,
    IReadOnlyDictionary<string, string> RolesCompte,
    [property: System.Text.Json.Serialization.JsonPropertyName("represente")]
    IReadOnlyDictionary<string, string> RepresenteSortes,
    IReadOnlyDictionary<string, string> SortesAnnonce,
    IReadOnlyDictionary<string, ModeRecherche> ModesRecherche,
    IReadOnlyDictionary<string, string> Quand,
    IReadOnlyDictionary<string, string> FormatsScrim,
    IReadOnlyDictionary<string, string> FormatsCup,
    IReadOnlyList<string> ServeursOuverts,
    IReadOnlyDictionary<string, string> RegionsFiscales,
    IReadOnlyDictionary<string, string>? Paliers = null,
    IReadOnlyDictionary<string, string>? Habite = null,
    IReadOnlyDictionary<string, string>? NiveauxLangue = null,
    IReadOnlyDictionary<string, string>? Serveurs = null,
    DataDragonRef? DataDragon = null,
    IReadOnlyDictionary<string, string>? SortesEvenement = null,
    IReadOnlyDictionary<string, string>? Pov = null)
{
    /// <summary>
    /// The first cup with a matching key wins if keys repeat. An unknown key, or a null name,
    /// returns the key itself, so "x" gives "x".
    /// </summary>
    public string NomCup(string cle)
        => Cups.FirstOrDefault(c => c.Cle == cle)?.Nom ?? cle;

    /// <summary>
    /// Falls back to the fixed colour when no cup matches or its colour is null.
    /// </summary>
    public string CouleurCup(string cle)
        => Cups.FirstOrDefault(c => c.Cle == cle)?.Couleur ?? "#5e4029";

    /// <summary>
    /// A null key or a key missing from Postes both give "—".
    /// </summary>
    public string Poste(string? cle)
        => cle is not null && Postes.TryGetValue(cle, out var nom) ? nom : "—";
}
