using System.Net.Http.Json;
using System.Text.Json.Serialization;

namespace garnevan.sydario.com.Services.Api;

/// <summary>
/// Synthese des billets offerts a une demande.
/// </summary>
public sealed record BilletsOfferts(bool Disponibles, string MaDemande, IReadOnlyList<DonateurBillets> Donateurs);

/// <summary>
/// Un donateur de billets offerts.
/// </summary>
public sealed record DonateurBillets(string Nom, string Message, int Billets);

/// <summary>
/// Top par annee des finales Ironman.
/// </summary>
public sealed record FinaleIronman(int Annee, int Top);

/// <summary>
/// Ligne du classement Ironman d'une saison.
/// </summary>
public sealed record LigneSaisonIronman(int Rang, string Nom, string? RiotId, int Points,
    int Victoires, int Defaites, int Parties, int Titres, int Deuxiemes, int Competitions, bool? Qualifie);
