/*
 * Immutable records that hold entries made of an Id, a RiotId and a Nom, both as one flat list and
 * as named, coloured groups.
 */
namespace garnevan.sydario.com.Services.Api;

public sealed record AmiAOffrir(long Id, string RiotId, string Nom);

public sealed record ListeAmisAOffrir(string Nom, string Couleur, System.Collections.Generic.IReadOnlyList<AmiAOffrir> Amis);

public sealed record AmisAOffrir(System.Collections.Generic.IReadOnlyList<AmiAOffrir> Tous, System.Collections.Generic.IReadOnlyList<ListeAmisAOffrir> Listes);
