using System.Text.Json;

namespace garnevan.sydario.com.Services.Api;

/// <summary>Une ligne du classement interne : le rang, l'équipe et ses points.</summary>
public sealed record LigneClassementOrg(int Rang, EquipeResume Equipe, int Points, int Victoires, int Defaites,
    int Tournois, int Titres);

/// <summary>Le classement du modèle, toutes les lignes.</summary>
public sealed record ClassementOrg(string Modele, ReglesPointage ReglesPointage, IReadOnlyList<LigneClassementOrg> Lignes);
