using System.Collections.Generic;

namespace garnevan.sydario.com.Services.Api;

/// <summary>
/// Une organisation, telle qu'une équipe la mentionne comme affiliée.
/// </summary>
public sealed record OrganisationLien(string? Nom, string? Slug) : IEquatable<OrganisationLien>
{
    /// <summary>
    /// Le nom de l'organisation
    /// </summary>
    public string? Nom { get; init; } = Nom;
    /// <summary>
    /// Le slug de l'organisation
    /// </summary>
    public string? Slug { get; init; } = Slug;
}
/// <summary>
/// Une équipe cherchant activement un membre.
/// </summary>
public sealed record EquipeDispo(long Id, string? Nom, string? Tag, string? Slug, string? Logo, OrganisationLien? Organisation, string? RangMin, string? RangMax, int Principaux, int Manque, IReadOnlyList<string>? Cherche) : IEquatable<EquipeDispo>
{
    /// <summary>
    /// L'identifiant
    /// </summary>
#pragma warning disable CS1591
    public long Id { get; init; } = Id;
#pragma warning restore CS1591
    /// <summary>
    /// Le nom
    /// </summary>
#pragma warning disable CS1591
    public string? Nom { get; init; } = Nom;
#pragma warning restore CS1591
    /// <summary>
    /// Le tag
    /// </summary>
#pragma warning disable CS1591
    public string? Tag { get; init; } = Tag;
#pragma warning restore CS1591
    /// <summary>
    /// Le slug
    /// </summary>
#pragma warning disable CS1591
    public string? Slug { get; init; } = Slug;
#pragma warning restore CS1591
    /// <summary>
    /// L'image
    /// </summary>
#pragma warning disable CS1591
    public string? Logo { get; init; } = Logo;
#pragma warning restore CS1591
    /// <summary>
    /// Une affiliation organisation.
    /// </summary>
#pragma warning disable CS1591
    public OrganisationLien? Organisation { get; init; } = Organisation;
#pragma warning restore CS1591
    /// <summary>
    /// Le rang min
    /// </summary>
#pragma warning disable CS1591
    public string? RangMin { get; init; } = RangMin;
#pragma warning restore CS1591
    /// <summary>
    /// Le rang max
    /// </summary>
#pragma warning disable CS1591
    public string? RangMax { get; init; } = RangMax;
#pragma warning restore CS1591
    /// <summary>
    /// Le principaux
    /// </summary>
#pragma warning disable CS1591
    public int Principaux { get; init; } = Principaux;
#pragma warning restore CS1591
    /// <summary>
    /// Le manque
    /// </summary>
#pragma warning disable CS1591
    public int Manque { get; init; } = Manque;
#pragma warning restore CS1591
    /// <summary>
    /// Le cherche
    /// </summary>
#pragma warning disable CS1591
    public IReadOnlyList<string>? Cherche { get; init; } = Cherche;
#pragma warning restore CS1591
    /// <summary>
    /// L'adresse du logo
    /// </summary>
#pragma warning disable CS1591
    public string? LogoUrl => TexteAffiche.Adresse(this.Logo);
#pragma warning restore CS1591
}
/// <summary>
/// Une organisation qui a des équipes à placer — vue côté organisation.
/// </summary>
public sealed record OrganisationDispo(string? Slug, string? Nom, IReadOnlyList<string>? EquipesQuiCherchent, int EquipesSansCapitaine) : IEquatable<OrganisationDispo>
{
    /// <summary>
    /// Le slug
    /// </summary>
#pragma warning disable CS1591
    public string? Slug { get; init; } = Slug;
#pragma warning restore CS1591
    /// <summary>
    /// Le nom
    /// </summary>
#pragma warning disable CS1591
    public string? Nom { get; init; } = Nom;
#pragma warning restore CS1591
    /// <summary>
    /// Le equipes qui cherchent
    /// </summary>
#pragma warning disable CS1591
    public IReadOnlyList<string>? EquipesQuiCherchent { get; init; } = EquipesQuiCherchent;
#pragma warning restore CS1591
    /// <summary>
    /// Le equipes sans capitaine
    /// </summary>
#pragma warning disable CS1591
    public int EquipesSansCapitaine { get; init; } = EquipesSansCapitaine;
#pragma warning restore CS1591
}
/// <summary>
/// Un membre de coach-staff disponible — vue amateur.
/// </summary>
public sealed record CoachDispo(string? Nom, string? Affichage, string? Titre, string? RangMin, string? RangMax, IReadOnlyList<string>? Postes, IReadOnlyList<string>? Langues, int? APartirDeCents, double? Note, int Avis, string? Dispo, string? AbsentJusquau, string? Semaine, IReadOnlyList<int>? Jours) : IEquatable<CoachDispo>
{
    /// <summary>
    /// Le nom
    /// </summary>
#pragma warning disable CS1591
    public string? Nom { get; init; } = Nom;
#pragma warning restore CS1591
    /// <summary>
    /// Le affichage
    /// </summary>
#pragma warning disable CS1591
    public string? Affichage { get; init; } = Affichage;
#pragma warning restore CS1591
    /// <summary>
    /// Le titre
    /// </summary>
#pragma warning disable CS1591
    public string? Titre { get; init; } = Titre;
#pragma warning restore CS1591
    /// <summary>
    /// Le rang min
    /// </summary>
#pragma warning disable CS1591
    public string? RangMin { get; init; } = RangMin;
#pragma warning restore CS1591
    /// <summary>
    /// Le rang max
    /// </summary>
#pragma warning disable CS1591
    public string? RangMax { get; init; } = RangMax;
#pragma warning restore CS1591
    /// <summary>
    /// Le postes
    /// </summary>
#pragma warning disable CS1591
    public IReadOnlyList<string>? Postes { get; init; } = Postes;
#pragma warning restore CS1591
    /// <summary>
    /// Le langues
    /// </summary>
#pragma warning disable CS1591
    public IReadOnlyList<string>? Langues { get; init; } = Langues;
#pragma warning restore CS1591
    /// <summary>
    /// En centimes
    /// </summary>
#pragma warning disable CS1591
    public int? APartirDeCents { get; init; } = APartirDeCents;
#pragma warning restore CS1591
    /// <summary>
    /// Le note
    /// </summary>
#pragma warning disable CS1591
    public double? Note { get; init; } = Note;
#pragma warning restore CS1591
    /// <summary>
    /// Le avis
    /// </summary>
#pragma warning disable CS1591
    public int Avis { get; init; } = Avis;
#pragma warning restore CS1591
    /// <summary>
    /// Le dispo
    /// </summary>
#pragma warning disable CS1591
    public string? Dispo { get; init; } = Dispo;
#pragma warning restore CS1591
    /// <summary>
    /// Le absent jusquau
    /// </summary>
#pragma warning disable CS1591
    public string? AbsentJusquau { get; init; } = AbsentJusquau;
#pragma warning restore CS1591
    /// <summary>
    /// Le semaine
    /// </summary>
#pragma warning disable CS1591
    public string? Semaine { get; init; } = Semaine;
#pragma warning restore CS1591
    /// <summary>
    /// Le jours
    /// </summary>
#pragma warning disable CS1591
    public IReadOnlyList<int>? Jours { get; init; } = Jours;
#pragma warning restore CS1591
    /// <summary>
    /// Le Texte
    /// </summary>
#pragma warning disable CS1591
    public string Texte => (string.IsNullOrEmpty(this.Affichage) ? this.Nom : this.Affichage)!;
#pragma warning restore CS1591
}
