using System.Collections.Generic;

namespace garnevan.sydario.com.Services.Api;

/// <summary>
/// Demande de création d’un tournoi par un organisateur.
/// Nom, Description, Debut, Places, Regles et Inscription sont obligatoires ; les autres champs sont
/// optionnels (null par défaut).
/// </summary>
public sealed record NouveauTournoiOrg(
    string Nom,
    string Description,
    string Debut,
    int Places,
    string Regles,
    string Inscription,
    string? Type = null,
    string? Format = null,
    string? Camera = null,
    string? Portee = null,
    int? Droit = null,
    string? Region = null,
    string? PalierMin = null,
    string? PalierMax = null,
    string? Serveur = null,
    int? TailleEquipe = null,
    string? Carte = null,
    string? Modele = null,
    ReglesPointage? ReglesPerso = null,
    string? Appariement = null,
    PartageCagnotte? Partage = null,
    int? DroitArgentCents = null,
    string? Reglement = null,
    BaremeArgent? Bareme = null,
    IReadOnlyList<PrixPlace>? PrixArgent = null);

/// <summary>Barème de droit en argent : sorte, montant unique en centimes et/ou paliers.</summary>
public sealed record BaremeArgent(
    string Sorte,
    int? Cents = null,
    IReadOnlyList<PalierPrix>? Paliers = null);

/// <summary>Un palier du barème (De/A, montant en centimes).</summary>
public sealed record PalierPrix(string De, string A, int Cents);

/// <summary>Redevance du tournoi (montant en centimes, devise, statut de paiement).</summary>
public sealed record RedevanceTournoi(
    int    Cents,
    string Devise,
    bool   Payee);
