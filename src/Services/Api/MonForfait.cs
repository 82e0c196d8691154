using System.Collections.Generic;

namespace garnevan.sydario.com.Services.Api;

/// <summary>
/// Ligne de <c>GET /v1/abonnement</c> — l'abonnement et sa signature.
/// </summary>
public sealed record MonForfait(
    string Forfait,
    bool Actif,
    bool PaiementEnLigne,
    string ModePaiement,
    string RegionFiscale,
    DevisForfait Devis,
    IReadOnlyList<SignatureCadeau> SignaturesCadeau);
