namespace garnevan.sydario.com.Services.Api;

/// <summary>Organisation (resume).</summary>
public sealed record OrganisationBreve(
    long Id,
    string Slug,
    string Nom,
    string? Tag,
    string? Maison);

/// <summary>Equipe en recherche d&apos;equipier (pas de capitaine).</summary>
public sealed record EquipeSansCapitaine(
    EquipeResume Equipe,
    string CodeInvitation,
    OrganisationBreve Organisation,
    OrganisationBreve? DemandeEnvoyeeA,
    DateTimeOffset? CreeeLe);

/// <summary>Donnees pour creer une equipe sans capitaine.</summary>
public sealed record NouvelleEquipeSansCapitaine(
    string Nom,
    string? Tag,
    string? Description,
    long? Organisation);

/// <summary>Apercu d&apos;un compte tire d&apos;une importation en masse ou saisi a la main.</summary>
public sealed record ApercuCompte(
    int Index,
    bool Valide,
    long? Id = null,
    string? NomUtilisateur = null,
    string? NomAffiche = null,
    string? Avatar = null,
    bool? AvatarVideo = null,
    string? Banniere = null,
    string? Matricule = null,
    string? Cohorte = null,
    bool? Actif = null);

/// <summary>
/// Vue compacte des reglages tournoi d&apos;une organisation : strategie d&apos;appariement, partage de
/// cagnotte et seuils personnalises. Tous les champs sont facultatifs.
/// </summary>
public sealed record ReglagesTournoiOrg(
    string? Appariement = null,
    PartageCagnotte? Partage = null,
    string? Modele = null,
    ReglesPointage? ReglesPerso = null);
