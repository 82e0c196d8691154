/*
 * Declares sealed positional records that only carry data; being records, two instances with equal
 * property values compare equal.
 */
namespace garnevan.sydario.com.Services.Api;

/// <summary>
/// Le is a DateTimeOffset, so each entry keeps its UTC offset.
/// </summary>
public sealed record HistoriqueEquipe(JoueurResume Joueur, string Action, JoueurResume Par, DateTimeOffset Le);
public sealed record Represente(string Sorte, string Nom);

public sealed record OrganisationAnnuaire(OrganisationResume Organisation, int NbEquipes);

public sealed record TournoiOrgResume(long Id, string Nom, string Format,
    DateTimeOffset Debut, string Etat, bool Inscrite);
