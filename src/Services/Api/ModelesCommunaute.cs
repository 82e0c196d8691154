/*
 * Immutable positional records with value equality; PaiementRecuOrg nests TournoiBref and
 * EquipeBreve, and CommunauteEnAttente wraps a list of Communaute with a message.
 */
namespace garnevan.sydario.com.Services.Api;

/// <summary>
/// PayeLe and RembourseLe are nullable, so readers must handle a missing date.
/// </summary>
public sealed record PaiementRecuOrg(
    long Id,
    TournoiBref Tournoi, EquipeBreve Equipe,
    string Mode, Argent Montant, Argent Taxes, Argent Commission,
    string Etat, DateTimeOffset? PayeLe, DateTimeOffset? RembourseLe);

public sealed record TournoiBref(long Id, string Nom);
public sealed record EquipeBreve(string Tag, string Nom);

public sealed record Communaute(string Cle, string Nom, string PourQui, string Couleur, bool Quittee);

public sealed record MaCommunaute(
    string Cle, string Nom, DateTimeOffset? Depuis,
    bool Discret, bool BadgeVisible);

public sealed record CommunauteEnAttente(IReadOnlyList<Communaute> Communautes, string Message);
