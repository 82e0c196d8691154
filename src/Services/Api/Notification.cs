using System.Text.Json;
using System.Text.Json.Serialization;

namespace garnevan.sydario.com.Services.Api;

/// <summary>Notification (<c>notifications.md</c>).</summary>
public sealed record Notification(long Id, string Titre, string Corps, LienApp Lien, DateTimeOffset CreeLe, DateTimeOffset? LueLe);
