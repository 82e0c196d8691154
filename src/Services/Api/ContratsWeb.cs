using System.Collections.Generic;

namespace garnevan.sydario.com.Services.Api;

// Contrats HTTP partages, serialises en JSON.

/// <summary>
/// Filtres de liste des offres du bassin : sortes, postes et note.
/// </summary>
public sealed record NouvelleOffreBassin(
    IReadOnlyList<string>? Sortes,
    IReadOnlyList<string>? Postes,
    string? Note);


/// <summary>
/// Article resume pour la liste des articles (titre, slug, section).
/// </summary>
public sealed record ArticleResume(string Slug, string Titre, string Section);


/// <summary>
/// Article detail : slug, titre et contenu HTML.
/// </summary>
public sealed record Article(string Slug, string Titre, string Html);


/// <summary>
/// Cup du referentiel. <paramref name="Cle"/> est la cle technique de la cup.
/// </summary>
public sealed record CupReferentiel(
    string Cle,
    string Nom,
    string PlageRang,
    string Couleur,
    string Logo,
    int Ordre,
    bool? Actif = null,
    string? Inscriptions = null,
    bool? ALAffiche = null);


/// <summary>
/// Mode de recherche summoner : nom du mode et nombre maximal de resultats.
/// </summary>
public sealed record ModeRecherche(string Nom, int Max);


/// <summary>
/// Reference Data Dragon : version et langue.
/// </summary>
public sealed record DataDragonRef(string Version, string Langue);
