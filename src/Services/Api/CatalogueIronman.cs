/*
 * Immutable positional records holding catalogue data (champions and objects with names and
 * images, skin values, optional options) plus skin and gain entries.
 */
using System.Text.Json;

namespace garnevan.sydario.com.Services.Api;

public sealed record ChampionCatalogue(
    string Id,
    string Nom,
    string Image,
    IReadOnlyList<string> Postes);

public sealed record ObjetCatalogue(
    int Id,
    string Nom,
    string Image);

/// <summary>
/// Options defaults to null, so a catalogue can be built from its three lists alone.
/// </summary>
public sealed record CatalogueIronman(
    IReadOnlyList<ChampionCatalogue> Champions,
    IReadOnlyList<ObjetCatalogue> Objets,
    IReadOnlyList<int> ValeursSkin,
    OptionsIronman? Options = null);

public sealed record SkinChampion(
    int Num,
    string Nom,
    string Image);

/// <summary>
/// Nom and Rp are nullable, so an entry can hold just a champion and skin number.
/// </summary>
public sealed record MonSkinIronman(
    string Champion,
    int Skin,
    string? Nom,
    int? Rp);

public sealed record MonGainIronman(
    int Place,
    int Cents,
    string Sorte,
    string Statut,
    bool AdresseDonnee);
