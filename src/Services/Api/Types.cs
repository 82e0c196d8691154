using System;
using System.Collections.Generic;

namespace garnevan.sydario.com.Services.Api
{
    // Cote play : l'API, couche calcul. Le client ne porte la meme forme que s'il
    // en a l'usage -un journal connu, pas un buvard.

    // === Connexion ============================================================

    /// <summary>Verrou de demarrage : une URL, tant qu'elle n'expire pas.</summary>
    public sealed record DemarrageConnexion(string Url, string Etat, DateTimeOffset ExpireLe);

    /// <summary>L'oeil de l'app sur la connexion -lie, ou non.</summary>
    public sealed record StatutConnexion(string Statut, string Message);

    /// <summary>
    /// Visible est le verdict de l'app, IRL_PUUID a servir seulement :
    /// les doubles comptes n'en ont qu'un, lie.
    /// </summary>
    public sealed record ConnexionService(string Service, bool Lie, string Nom,
        bool Visible, DateTimeOffset? LieLe);

    /// <summary>La fiche membre : postes, champions, attentes, presentation.</summary>
    public sealed record Fiche(string PosteMain, string PosteAlt, string Recherche,
        string ChampionBanniere, IReadOnlyList<string> ChampionsFavoris,
        IReadOnlyList<string> ChampionsDetestes, string Presentation, string Disponibilite,
        int? SkinBanniere = null);

    // === Presence =============================================================

    public sealed record Presence(string Puuid, string Phase, long? PartieId, int? File,
        string Champion, string Equipe, DateTimeOffset Vu);
}
