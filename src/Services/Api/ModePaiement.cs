using System.Collections.Generic;

namespace garnevan.sydario.com.Services.Api;

/// <summary>
/// Les modes de paiement — <c>GET /v1/abonnement/mode-paiement</c>.
/// <paramref name="CleTestInstallee"/> est faux par défaut — jamais présumer la
/// capacité d'encaissement.
/// </summary>
public sealed record ModePaiement(string Mode, IReadOnlyList<string> Modes = null, bool CleTestInstallee = false);
