using System.Text.Json.Serialization;

namespace garnevan.sydario.com.Services.Api;

/// <summary>Aidants — demandes en attente + entourage validé.</summary>
public sealed record AidantsAdmin(
    [property: JsonPropertyName("demandes")] IReadOnlyList<AidantAdmin> Demandes,
    [property: JsonPropertyName("approuves")] IReadOnlyList<AidantAdmin> Approuves);
