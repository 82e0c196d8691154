/*
 * Holds everything known about one team as an immutable positional record: its summary,
 * presentation, roster, schedule and recruiting criteria, sponsors and announcements, then
 * optional invitation, moderation, permission, ladder and manager data.
 */
using System.Net.Http.Json;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace garnevan.sydario.com.Services.Api;

/// <summary>
/// The first seventeen parameters are required, Tier included even though it is nullable; every
/// later one defaults to null, so callers may omit them and readers must null-check before use.
/// </summary>
public sealed record EquipeDetail(
    EquipeResume Equipe,
    string Description,
    string Banniere,
    string Bande,
    IReadOnlyList<Membre> Membres,
    bool Complete,
    IReadOnlyList<string> Horaire,
    IReadOnlyList<string> Objectifs,
    string EloMin,
    string EloMax,
    int? Tier,
    string Attentes,
    PlageScrims Scrims,
    IReadOnlyList<string> Besoins,
    string Serveur,
    IReadOnlyList<Commanditaire> Commanditaires,
    IReadOnlyList<Annonce> Annonces,
    string? CodeInvitation = null,
    string? LienInvitation = null,
    IReadOnlyList<JoueurEnAttente>? InvitationsEnvoyees = null,
    IReadOnlyList<JoueurEnAttente>? Demandes = null,
    IReadOnlyList<Membre>? Invites = null,
    IReadOnlyList<Banni>? Bannis = null,
    string? Webhook = null,
    Verrou? Verrou = null,
    DroitsEquipe? Peut = null,
    string? Message = null,
    string? Fond = null,
    LadderEquipe? Ladder = null,
    string? MonRole = null,
    IReadOnlyList<ManagerEquipe>? Managers = null,
    IReadOnlyList<ManagerEquipe>? ManagersInvites = null);
