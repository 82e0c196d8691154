namespace garnevan.sydario.com.Services.Api;

/// <summary>
/// Modification des chaînes du joueur, service par service.
/// </summary>
public sealed record ModificationChaines(
    string?Twitch = null,
    string?Kick = null,
    string?Youtube = null,
    string?Facebook = null);
