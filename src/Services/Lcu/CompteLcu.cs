using System;
using System.Collections.Generic;

namespace garnevan.sydario.com.Services.Lcu;

/// <summary>Instantané d'un classement (un par file) : palier, division, PL.</summary>
/// <param name="File">Identifiant LCU brut (RANKED_SOLO_5x5, RANKED_FLEX_SR…).</param>
/// <param name="Palier">Palier en anglais (GOLD, DIAMOND…) ou NONE si non classé.</param>
/// <param name="Division">Division si applicable.</param>
/// <param name="Points">PL dans la division.</param>
public sealed record RangClasse(string File, string Palier, string Division,
        int Points, int Victoires, int Defaites)
{
    /// <summary>Vrai quand le joueur a déjà un classement.</summary>
    public bool EstClasse => !string.IsNullOrEmpty(Palier) && Palier != "NONE";

    /// <summary>Nom lisible de la file.</summary>
    public string NomFile => File switch
    {
        "RANKED_SOLO_5x5" => T.X("Solo/Duo"),
        "RANKED_FLEX_SR" => T.X("Flexible"),
        _ => File,
    };

    /// <summary>Texte affiché, traduit.</summary>
    public string Texte => EstClasse
        ? (Palier switch
        {
            "IRON" => T.X("Fer"),
            "BRONZE" => T.X("Bronze"),
            "SILVER" => T.X("Argent"),
            "GOLD" => T.X("Or"),
            "PLATINUM" => T.X("Platine"),
            "EMERALD" => T.X("Émeraude"),
            "DIAMOND" => T.X("Diamant"),
            "MASTER" => T.X("Maître"),
            "GRANDMASTER" => T.X("Grand maître"),
            "CHALLENGER" => T.X("Challenger"),
            _ => Palier,
        })
          + (Division is "" or "NA" ? "" : " " + Division)
          + $" — {Points} LP"
        : T.X("Non classé");
}

/// <summary>Un joueur de la partie en cours, avec son KDA live.</summary>
/// <param name="Nom">Pseudo en jeu.</param>
/// <param name="Champion">Champion joué.</param>
public sealed record JoueurPartie(string Nom, string Champion, string Equipe,
        int Tues, int Morts, int Aides, int Sbires, bool EstMoi);

/// <summary>Instantané de la partie en cours.</summary>
/// <param name="MonChampion">Le champion du compte connecté.</param>
/// <param name="Joueurs">Les joueurs de la partie.</param>
public sealed record PartieEnCours(string File, string Carte, TimeSpan? Duree,
        string MonChampion, IReadOnlyList<JoueurPartie> Joueurs);

/// <summary>
/// One member of the current lobby. RiotId is the only optional field and defaults to null, so a
/// member built without it has no Riot ID at all. Readers must handle null, not an empty string,
/// unlike CompteRiot.RiotId, which is always computed from name and tag. EstChef and EstMoi are
/// separate flags with nothing tying them together, so the connected account can also be the
/// leader.
/// </summary>
public sealed record MembreLobby(string Nom, string Puuid, long SummonerId, int IconeId,
        bool EstChef, bool EstMoi, string Poste1, string Poste2, string? RiotId = null);

/// <summary>Ce que voit l'application du client : fermé, ouvert sans compte, ou connecté.</summary>
public enum EtatClient { Ferme, SansCompte, Connecte }

/// <summary>Le compte connecté au client (lol-summoner/v1/current-summoner).</summary>
/// <param name="Tag">Vide pour un compte masqué.</param>
/// <param name="AdresseIcone">L'image de l'icône de profil, sur Data Dragon.</param>
public sealed record CompteRiot(string Puuid, long SummonerId, string NomDeJeu, string Tag,
        int Niveau, int IconeId, string AdresseIcone)
{
    /// <summary>« Nom#Tag ».</summary>
    public string RiotId => Tag.Length > 0 ? $"{NomDeJeu}#{Tag}" : NomDeJeu;
}
