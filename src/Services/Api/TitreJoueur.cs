/*
 * Immutable records for a player title tied to an organisation, and for a Discord server's
 * invitation and roles.
 */
namespace garnevan.sydario.com.Services.Api;

public sealed record TitreJoueur(string Texte, OrganisationTitre Organisation, bool Verifie);

public sealed record OrganisationTitre(string Slug, string Nom, string Tag);

public sealed record TitresDiscord(
    ServeurDiscord Serveur,
    string Invitation,
    IReadOnlyList<RoleDiscord> Roles);

public sealed record ServeurDiscord(string Id, string Nom);

/// <summary>
/// Couleur holds an unconverted JSON element and may be null.
/// </summary>
public sealed record RoleDiscord(string Id, string Nom, System.Text.Json.JsonElement? Couleur, bool Titre);
