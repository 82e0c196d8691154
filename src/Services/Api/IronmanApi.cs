/*
 * Immutable positional records carrying Ironman team data: teams with member lists, a request
 * holding name, tag and format, and a result that separates added player names from rejected ones
 * with reasons.
 */
using System.Collections.Generic;

namespace garnevan.sydario.com.Services.Api;

public sealed record MembreEquipeIronman(long Id, string Nom, string RiotId);

public sealed record EquipeIronman(
    long Id,
    string Nom,
    string Tag,
    string Format,
    string Code,
    bool Capitaine,
    int Places,
    IReadOnlyList<MembreEquipeIronman> Joueurs);

/// <summary>
/// Bundles a ConditionsIronman value with the team list, so both travel in one object.
/// </summary>
public sealed record MesEquipesIronman(
    ConditionsIronman Conditions,
    IReadOnlyList<EquipeIronman> Equipes);

public sealed record NouvelleEquipeIronman(string Nom, string Tag, string Format);

public sealed record JoueurNonAjoute(string Nom, string Raison);

public sealed record EquipeIronmanDepuisSite(
    long Id,
    IReadOnlyList<string> Ajoutes,
    IReadOnlyList<JoueurNonAjoute> NonAjoutes,
    IReadOnlyList<EquipeIronman> Equipes);
