using System.Collections.Generic;

namespace garnevan.sydario.com.Services.Api;

/// <summary>
/// Chaînes du joueur par service, avec l'aide et la chaîne en direct.
/// </summary>
public sealed record MesChaines(
    ChainesParService Chaines,
    IReadOnlyDictionary<string, string> Aide,
    ChaineJoueur EnDirect);
