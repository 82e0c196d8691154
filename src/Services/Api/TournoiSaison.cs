namespace garnevan.sydario.com.Services.Api;

/// <summary>Saison (= tournoi) et tableau d'une Cup Scrim.</summary>
public sealed record TournoiSaison(
    long Id, int Season, int Quarter, string Kind, int Size, TableauTournoi Tableau);

/// <summary>Tournoi d'une cup, avec l'adresse de sa page web.</summary>
public sealed record TournoiSaisonCup(string Cup, TournoiSaison Tournoi, string PageWeb);

/// <summary>Cup championne et son équipe, pour l'archive.</summary>
public sealed record ChampionneArchive(string Cup, EquipeResume Equipe);

/// <summary>Une semaine de l'archive : son libellé de date et les cups championnes.</summary>
public sealed record SemaineArchive(string Semaine, string Libelle, IReadOnlyList<ChampionneArchive> Championnes);

/// <summary>Résumé d'une cup archivée : nom affichable et tableau.</summary>
public sealed record CupArchive(string Cup, string Nom, BracketCup Tableau);

/// <summary>Les cups d'une semaine de l'archive : son libellé de date et les cups.</summary>
public sealed record DetailArchive(string Semaine, string Libelle, IReadOnlyList<CupArchive> Cups);

/// <summary>
/// Droits sur les actions scrim. Reserver gouverne la réservation d'une date, Annuler la
/// suppression, Resultat la saisie/correction d'un résultat, Partie la sélection d'une
/// partie sur une réservation.
/// </summary>
public sealed record DroitsScrim(bool Reserver, bool Annuler, bool Resultat, bool Partie = false);
