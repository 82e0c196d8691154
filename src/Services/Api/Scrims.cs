/*
 * Immutable records holding a scrim and its lobby details, a creation request, a ranking row and a
 * search reply; they only carry data.
 */
using System;




namespace garnevan.sydario.com.Services.Api;



/// <summary>
/// The last three parameters have defaults, so callers may stop after Peut.
/// </summary>
public sealed record Scrim(

    long Id,

    string Etat,

    DateTimeOffset Debut,

    string Format,

    string Note,

    EquipeResume Hote,

    EquipeResume Invite,

    EquipeResume Gagnant,

    DroitsScrim Peut,

    PartieScrim? Partie = null,

    bool Interne = false,

    string? LibelleFormat = null);



public sealed record PartieScrim(string Nom, string MotDePasse, DateTimeOffset? Le);



public sealed record NouveauScrim(DateTimeOffset Debut, string Format, string Note, bool Interne = false);



/// <summary>
/// Joues defaults to null and is never derived from Victoires and Defaites.
/// </summary>
public sealed record LigneClassementScrim(EquipeResume Equipe, int Points, int Victoires, int Defaites, int? Joues = null);



public sealed record ReponseRecherche(JoueurResume Joueur, string Poste, bool ViaDiscord);
