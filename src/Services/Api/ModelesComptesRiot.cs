namespace garnevan.sydario.com.Services.Api;

/// <summary>
/// Un document de la base légale tel que servi par l'API :
/// <c>GET /api/legal</c> le sert en tableau ; <c>GET /api/legal/{doc}</c> en unitaire.
/// </summary>
public sealed record DocumentLegal(
    string Doc,
    string Version,
    string Titre,
    string Html,
    IReadOnlyList<Changement> Changements,
    string? Texte = null
);

/// <summary>
/// Un compte Riot lié à l'utilisateur, le compte <c>principal</c> étant l'identité affichée ;
/// voir <see cref="MesComptesRiot"/>.
/// </summary>
public sealed record CompteRiotLie(
    long Id,
    string? Puuid,
    string? RiotId,
    string? Serveur,
    long Niveau,
    int Icone,
    IReadOnlyList<Rang> Rangs,
    bool Verifie,
    DateTimeOffset MisAJourLe
);

/// <summary>
/// Une demande de liaison en attente : l'utilisateur a donné un RiotID
/// qu'il n'a pas encore prouvé.
/// </summary>
public sealed record LiaisonEnAttente(
    long Id,
    string RiotId,
    int IconeDemandee,
    string? Serveur = null,
    DateTimeOffset? CreeLe = null
);

/// <summary>
/// La liaison Riot de l'utilisateur, comptes secondaires compris :
/// <c>GET /api/me/riot</c>. <paramref name="EnAttente"/> vaut null sans demande en attente.
/// </summary>
public sealed record MesComptesRiot(
    CompteRiotLie Principal,
    IReadOnlyList<CompteRiotLie> Secondaires,
    LiaisonEnAttente? EnAttente
);

/// <summary>Corps de <c>POST /api/riot/link</c> : le RiotID au format <c>nom#tag</c> et le serveur.</summary>
public sealed record DemandeLiaisonRiot(string RiotId, string Serveur);

/// <summary>Réponse de <c>POST /api/riot/verify</c>.</summary>
public sealed record ResultatVerification(
    bool Verifie,
    CompteRiotLie? Compte
);
