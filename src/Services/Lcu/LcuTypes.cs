using System.Text.Json;
using System.Text.Json.Nodes;
using System.IO.Pipes;
using System.Collections.Concurrent;

namespace garnevan.sydario.com.Services.Lcu;

/// <summary>Le lobby efficace — celui du jeu, ou l'invitation privée simulée.</summary>
public sealed record LobbyLol(
    int FileId,                               // la file réellement choisie
    string File,                              // son libellé
    bool EstPersonnalise,                     // invitation (locale ou celle créée par le jeu)
    bool JeSuisChef,                          // chef de l'invitation → je peux sélectionner, lancer
    IReadOnlyList<MembreLobby> Membres,       // le salon, dans l'ordre de la file d'attente
    IReadOnlyList<string> Invites);           // en attente de réponse

/// <summary>Un ami.</summary>
public sealed record AmiLol(
    string RiotId,                            // "Pseudo#Tag"
    string Puuid,
    int Icone,
    string Etat,                              // disponible · absent · en-partie · mobile · autre-jeu · hors-ligne
    string Detail,                            // p. ex. « Sélection des champions · Classé Solo/Duo »
    string Pid = "")                          // ressource XMPP
{
    /// <summary>Invitable à une partie personnalisée ?</summary>
    public bool Invitable => Etat is "disponible" or "absent";

    /// <summary>Rang d'affichage (disponibles d'abord, hors-ligne en dernier).</summary>
    public int Ordre => Etat switch
    {
        "disponible" => 0, "absent" => 1, "en-partie" => 2, "mobile" => 3, "autre-jeu" => 4, _ => 5,
    };
}

/// <summary>Une invitation reçue dans le jeu.</summary>
public sealed record InvitationLol(string Id, string De, string File);

/// <summary>L'état complet du LoL à un instant (None = client fermé ou hors-connexion).</summary>
public sealed record EtatLol(
    EtatClient Client,
    CompteRiot Compte,                                 // null si non connecté
    IReadOnlyList<RangClasse> Rangs,                   // vide si non connecté
    string Phase,                                      // None, Lobby, Matchmaking, ChampSelect,
                                                       // ReadyCheck, InProgress, Reconnect…
    string ChampionSelection,                          // "Zoé" en sélection des champions
    PartieEnCours Partie,                              // null si hors partie personnalisée
    LobbyLol? Lobby = null,                            // le lobby efficace (amis) — null si hors salon
    IReadOnlyList<InvitationLol>? Invitations = null,  // invitations reçues dans le jeu
    string? Serveur = null)                            // le serveur du compte
{
    /// <summary>Toujours une liste (jamais null) à l'affichage.</summary>
    public IReadOnlyList<InvitationLol> InvitationsRecues => Invitations ?? [];

    /// <summary>Le mode d'une file.</summary>
    public static string NomFile(int id) => id switch
    {
        -1 or 0 => T.X("Partie personnalisée"),
        400 => T.X("Normale (draft)"),
        420 => T.X("Classé Solo/Duo"),
        430 => T.X("Normale (aveugle)"),
        440 => T.X("Classé Flex"),
        450 => "ARAM",
        480 or 490 => T.X("Partie rapide"),
        900 or 1900 => "URF",
        1700 => T.X("Arena"),
        _ => $"File {id}",
    };

    /// <summary>La phase convertie en texte lisible.</summary>
    public string PhaseTexte => Traduire(Phase);

    /// <summary>La traduction partagée d'une phase du client en français.</summary>
    public static string Traduire(string phase) => phase switch
    {
        "None" or "" or null => T.X("Au repos"),
        "Lobby" => T.X("Dans un salon"),
        "Matchmaking" => T.X("En recherche"),
        "CheckedIntoTournament" => T.X("Inscrit à un tournoi Clash"),
        "ReadyCheck" => T.X("Partie trouvée"),
        "ChampSelect" => T.X("Sélection des champions"),
        "GameStart" => T.X("Chargement de la partie"),
        "InProgress" => T.X("En partie"),
        "Reconnect" => T.X("Reconnexion"),
        "EndOfGame" or "WaitingForStats" or "PreEndOfGame" => T.X("Fin de partie"),
        "FailedToLaunch" => T.X("Échec du lancement"),
        "TerminatedInError" => T.X("Partie interrompue"),
        _ => T.X("Autre état du client"),
    };

    /// <summary>En partie (chargement inclus) ?</summary>
    public bool EnPartie => Phase is "GameStart" or "InProgress" or "Reconnect";

    /// <summary>État vide (client fermé / non connecté).</summary>
    public static readonly EtatLol Initial = new(EtatClient.Ferme, null, [], "None", null, null);
}
