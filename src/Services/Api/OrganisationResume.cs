using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Text.Json;
using System.Web;

namespace garnevan.sydario.com.Services.Api;

public sealed record OrganisationResume(
    long Id,
    string Slug,
    string Nom,
    string? Tag,
    string? Logo);

/// <summary>
/// The trailing parameters default to null or false, so callers can omit them.
/// </summary>
public sealed record JoueurResume(
    long Id,
    string NomUtilisateur,
    string NomAffiche,
    string? Avatar,
    RiotResume? Riot,
    RangReference? RangReference,
    bool Certifie,
    bool? SurDiscord = null,
    bool? PasDInvitation = null,
    IReadOnlyList<string>? Etiquettes = null,
    int? PointsRang = null,
    string? IconeRiot = null,
    string? Banniere = null,
    string? Sceau = null,
    bool BanniAVie = false)
{
    /// <summary>
    /// Falls back to NomUtilisateur when NomAffiche is null or empty, so a player with NomAffiche
    /// "" and NomUtilisateur "abc" shows "abc".
    /// </summary>
    public string? Nom => !string.IsNullOrEmpty(NomAffiche) ? NomAffiche : NomUtilisateur;
    /// <summary>
    /// Prefers Avatar and falls back to IconeRiot when Avatar is null or empty, so it is null when
    /// both are absent.
    /// </summary>
    public string? Image => !string.IsNullOrEmpty(Avatar) ? Avatar : IconeRiot;
}

public sealed record Rang(string File, string Palier, string Division, int Points, int Victoires, int Defaites);
