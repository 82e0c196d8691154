using System;
using System.Collections.Generic;

namespace garnevan.sydario.com.Services.Api
{
    // Recherche d'équipier. Les profils renvoyés sont JoueurResume (pour un joueur)
    // et EquipeResume (pour une équipe).

    // Une recherche publiée, avec son auteur et ses réponses.
    public sealed record Recherche(
        long Id,
        JoueurResume Auteur,
        string Mode,
        int Nb,
        string MonPoste,
        IReadOnlyList<string> Postes,
        string Quand,
        DateTimeOffset Heure,
        string EloMin,
        string EloMax,
        string Note,
        IReadOnlyList<ReponseRecherche> Reponses,
        DateTimeOffset FermeLe);

    // Ce que l'app envoie pour publier une recherche — le créateur n'est pas dans
    // ce corps.
    public sealed record NouvelleRecherche(
        string Mode,
        int Nb,
        string MonPoste,
        IReadOnlyList<string> Postes,
        string Quand,
        string EloMin,
        string EloMax,
        string Note);

    // Une équipe et les postes pour lesquels elle cherche actuellement quelqu'un.
    public sealed record EquipeQuiCherche(EquipeResume Equipe, IReadOnlyList<string> Besoins);
}
