using System.Net.Http.Json;
using System.Text.Json.Serialization;

namespace garnevan.sydario.com.Services.Api;

/// <summary>
/// Un don d'organisme a un Ironman.
/// </summary>
public sealed record DonIronman(long Organisme, int Pct, string? Nom = null);
