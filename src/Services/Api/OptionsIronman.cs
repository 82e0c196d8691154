using System.Net.Http.Json;
using System.Text.Json.Serialization;

namespace garnevan.sydario.com.Services.Api;

/// <summary>
/// Options de creation d'une collection Ironman.
/// </summary>
public sealed record OptionsIronman(bool DeuxiemeArgentSkin = false, bool BilletNominatif = false);

/// <summary>
/// Identifiant d'un Ironman cree.
/// </summary>
public sealed record IronmanCree(long Id);
