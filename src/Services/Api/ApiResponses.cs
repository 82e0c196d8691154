/*
 * Immutable positional records carry three counts, and a certification status that nests an
 * optional PrixCertification and a read-only list of AvantageCertification.
 */
using System.Text.Json.Serialization;

namespace garnevan.sydario.com.Services.Api;

public sealed record EnvoiPartiesClient(int Recues, int Ignorees, int Deja);

/// <summary>
/// Every member except Certifie is nullable, so callers must handle null.
/// </summary>
public sealed record MaCertification(bool Certifie, DateTimeOffset? Date, string? Nom,
    string? Message, PrixCertification? Prix, IReadOnlyList<AvantageCertification>? Avantages);

public sealed record PrixCertification(int Cents, string? Devise);

public sealed record AvantageCertification(string? Cle, string? Titre, string? Texte);
