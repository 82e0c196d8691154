using System.Text.Json.Serialization;

namespace garnevan.sydario.com.Services.Api;

/// <summary>
/// Une place dans la liste d'une cup : qui est inscrit et, s'il joue pour une équipe,
/// laquelle (<see cref="Equipe"/>). <see cref="Id"/> est l'identifiant du joueur.
/// </summary>
public sealed record PlaceListeCups(
    int Numero,
    long Id,
    string Nom,
    string Utilisateur,
    string Rang,
    string Cup,
    string NomCup,
    EquipePlaceCups? Equipe,
    DateTimeOffset? InscritLe);

/// <summary>L'équipe pour laquelle un inscrit joue.</summary>
public sealed record EquipePlaceCups(long Id, string Nom, string Tag);
