using System.Collections.Generic;

namespace garnevan.sydario.com.Services.Api;

/// <summary>
/// Ce qu'expose la page « Mes factures » : si les factures électroniques sont
/// activées, si la double authentification est requise, et les factures.
/// </summary>
public sealed record MesFactures(
    bool Activees,
    bool DoubleAuthentification,
    IReadOnlyList<FactureResume> Factures);
