namespace garnevan.sydario.com.Services.Api;

/// <summary>Défi issu de Riot.</summary>
public sealed record DefiRiot(
    string Nom,
    string Description,
    string? Niveau,
    double? Valeur,
    double? Centile,
    string? Icone);

/// <summary>Organisme caritatif (montant recueilli et objectif, en cents).</summary>
public sealed record Organisme(
    long Id,
    string Nom,
    string? Description,
    string? Image,
    string? Lien,
    int? RecueilliCents,
    int? ObjectifCents);

/// <summary>Partenaire affiché sur le site public (lien + image/logo).</summary>
public sealed record CommanditaireSite(
    long Id,
    string Nom,
    string? Description,
    string? Logo,
    string? Image,
    string? Lien,
    string Niveau);
