namespace garnevan.sydario.com.Services.Api;

/// <summary>
/// Immutable positional record for one game; equality is by value, except that Objets and
/// Coequipiers compare by list reference, so equal contents in separate lists make two instances
/// unequal.
/// </summary>
public sealed record PartieJoueur(
    string Id,
    DateTimeOffset Fin,
    int Duree,
    int File,
    bool Victoire,
    bool Reprise,
    string Champion,
    string Poste,
    int K,
    int D,
    int A,
    int Sbires,
    string Adversaire,
    IReadOnlyList<int> Objets,
    IReadOnlyList<string> Coequipiers,
    string Note
);

/// <summary>
/// Nothing here ties Page to Pages or Total, or Parties to Onglet, so whoever builds it must keep
/// them consistent.
/// </summary>
public sealed record PartiesJoueur(
    bool CompteRiotLie,
    IReadOnlyList<OngletParties> Onglets,
    string Onglet,
    int Page,
    int Pages,
    int Total,
    int Victoires,
    int Reprises,
    string Champion,
    IReadOnlyList<string> Favoris,
    NoteGlobale NoteGlobale,
    BilanParties Bilan,
    DateTimeOffset? PlusAncienne,
    bool ToutRecupere,
    bool RecuperationEnCours,
    IReadOnlyList<PartieJoueur> Parties,
    string PageWeb
);
