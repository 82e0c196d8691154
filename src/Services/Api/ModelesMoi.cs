namespace garnevan.sydario.com.Services.Api
{
    /// <summary>Compte Riot du joueur.</summary>
    public sealed record MoiRiot(bool Lie, bool Verifie, string RiotId, string Puuid, string Serveur);

    /// <summary>Compte Discord du joueur.</summary>
    public sealed record MoiDiscord(bool Lie, string Nom, bool Visible);

    /// <summary>
    /// Forfait du joueur. <paramref name="ExpireLe"/> est null pour les forfaits sans fin.
    /// </summary>
    public sealed record Forfait(string Nom, System.DateTimeOffset? ExpireLe);

    /// <summary>Compteurs de notifications non lues et d'invitations.</summary>
    public sealed record Compteurs(int NotificationsNonLues, int Invitations);

    /// <summary>
    /// Etape d'un tournoi.
    /// </summary>
    public sealed record Etape(
        string Cle,
        string Titre,
        bool Faite,
        bool Optionnelle,
        int? Groupe = null,
        bool? Verrouillee = null,
        string? Lien = null);
}
