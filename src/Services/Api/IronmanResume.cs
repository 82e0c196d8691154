/*
 * Immutable records describing an event summary and a money pot split into shares, with amounts
 * kept as integer cents. Being records, instances compare by value, field by field.
 */
using System.Text.Json.Serialization;

namespace garnevan.sydario.com.Services.Api;

/// <summary>
/// Fields after ResumeRegles default to null, so a summary can be built from the required values
/// alone.
/// </summary>
public sealed record IronmanResume(
    long Id,
    string Nom,
    string Format,
    string Carte,
    DateTimeOffset Debut,
    int PlacesParCategorie,
    int? Inscrits,
    PrixIronman Prix,
    OrganisateurIronman Organisateur,
    string Etat,
    string Banniere,
    string ResumeRegles,
    int? PotSiCompletCents = null,
    int? JoueursPayes = null,
    int? MinimumJoueurs = null,
    PlacesIronman? Places = null,
    bool? VraiDeVrai = null,
    string? Intro = null,
    string? IntroVideo = null,
    string? CadeauOrganisateur = null,
    DonIronman? Don = null,
    ContributionIronman? Contribution = null,
    FraisRetardIronman? FraisRetard = null,
    string? NomEn = null,
    string? IntroEn = null)
{
    /// <summary>
    /// Returns NomEn only when T.Langue is "en" and NomEn is non-empty; a null NomEn makes the
    /// lifted comparison false, so Nom is used instead.
    /// </summary>
    public string NomAffiche => T.Langue == "en" && NomEn?.Length > 0 ? NomEn : Nom;
}

public sealed record PartPot(
    string Qui,
    double Pct,
    int Cents,
    bool? Don = null);

/// <summary>
/// Gross and net totals are stored as given; nothing here checks that the shares in Parts add up to
/// either.
/// </summary>
public sealed record PotIronman(
    int BrutCents,
    int NetCents,
    IReadOnlyList<PartPot> Parts);
