using System;

namespace garnevan.sydario.com.Services.Api;

/// <summary>
/// Une entrée de la liste des factures — <paramref name="OuverteLe"/> absente
/// tant que la facture n'a pas été ouverte.
/// </summary>
public sealed record FactureResume(
    long Id,
    string Numero,
    System.DateTimeOffset Le,
    System.DateTimeOffset? OuverteLe);
