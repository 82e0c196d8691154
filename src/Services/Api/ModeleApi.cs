using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Json;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace garnevan.sydario.com.Services.Api;

/// <summary>Une offre d'un coach, avec, pour chaque moyen de paiement,
/// le total et les lignes de montant.</summary>
public sealed record OffreCoaching(
    long Id, string Titre, string Details, PrixCoaching Prix,
    string Frequence, int? Minutes, bool Active,
    PrixCoaching Total = null, int Parties = 0, string Facon = null,
    IReadOnlyList<MoyenOffre> Moyens = null);

/// <summary>
/// One payment method of an offer, with its total, amount lines and what the coach receives;
/// TotalCents can be null.
/// </summary>
public sealed record MoyenOffre(
    string Moyen, string Libelle, PrixCoaching Total, int? TotalCents,
    IReadOnlyList<LigneMontant> Lignes,
    PrixCoaching CoachRecoit, string Explication);

/// <summary>
/// One labelled amount in a payment method's breakdown.
/// </summary>
public sealed record LigneMontant(string Libelle, PrixCoaching Montant);
