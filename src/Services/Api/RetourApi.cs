using System.Collections.Generic;

namespace garnevan.sydario.com.Services.Api;

/// <summary>État direct d’une Cup.</summary>
public sealed record EtatCupDirect(
    string Key,
    DivisionCup D,
    DepartCup St,
    string Week,
    IReadOnlyList<EquipeCup> Teams,
    int Count, int Mode,
    long Reveal, long CloseAt, long Deadline,
    bool Late, bool Revealed,
    int Round, int Rounds,
    IReadOnlyList<MatchDirect> Matches,
    EquipeCup? Champion,
    int Drawn,
    string Format,
    string FormatLabel,
    string Bo);

/// <summary>Une Cup référencée au domaine, jointe à son état direct.</summary>
public sealed record CupEnDirect(string Cup, string Slug, string Nom, EtatCupDirect Etat);

/// <summary>État vocal d’un joueur.</summary>
public sealed record VoixJoueur(
    bool Linked,
    bool? InVoice, bool? InTeam, bool? Cam, bool? Mic);

/// <summary>
/// Présence d’un joueur, avec son état vocal et son équipe.
/// </summary>
public sealed record JoueurPresence(
    long Id, string Name, string Role,
    bool Seen, VoixJoueur Voice, string Team);
