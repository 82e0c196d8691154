using System.Net.Http.Json;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace garnevan.sydario.com.Services.Api;

public record JoueurEnAttente(string puuid, string pseudo, string role, string rank, string lol_ingame_name, string lol_ingame_role, string? image, string added, string? added_by_pseudo, string? message, bool? refused, string? one_tricks = null, string? points_forts = null, string? points_faible = null);

public record Banni(string puuid, string pseudo, string reason, string banned_by, string banned_at, string role = "");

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
