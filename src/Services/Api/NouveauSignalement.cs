using System.Collections.Generic;

namespace garnevan.sydario.com.Services.Api
{
    /// <summary>Le motif d'un signalement, tel qu'il est envoyé au serveur.</summary>
    public sealed record NouveauSignalement(
        string Sorte,
        string Ref,
        long Joueur,
        string Motif,
        int? Minute,
        string? Details);

    /// <summary>
    /// Le récapitulatif d'un match en cours (<c>external-match</c>) : liste les joueurs
    /// <b>déjà signalés dans le match</b>, de chaque côté.
    /// </summary>
    /// <param name="Camp">Signalés côté <b>son</b> équipe.</param>
    /// <param name="Adversaires">Signalés côté <b>l'autre</b> équipe.</param>
    public sealed record MatchEnCours(
        string Sorte,
        string Ref,
        string Match,
        string? Code,
        IReadOnlyList<JoueurResume> Camp,
        IReadOnlyList<JoueurResume> Adversaires);

    /// <summary>
    /// Mes matchs en cours (<c>external-mes-matchs</c>) : tous les matchs de l'exécutif,
    /// avec pour CHACUN la liste de ses joueurs déjà signalés.
    /// </summary>
    /// <param name="Motifs">Vocabulaire du serveur : code du motif → intitulé lisible. Porté
    /// au niveau de l'ENVELOPPE, pas du récapitulatif de match : c'est un référentiel du
    /// serveur, partagé par tous les matchs de la réponse.</param>
    public sealed record MesMatchsEnCours(
        IReadOnlyDictionary<string, string> Motifs,
        IReadOnlyList<MatchEnCours> Matchs);

    /// <summary>
    /// La dénonciation continue, exécutif (<c>external-match/direct</c>) : les joueurs d'un
    /// match réduits au strict nécessaire pour signaler.
    /// </summary>
    public sealed record MatchEnDirect(
        string Sorte,
        string Ref,
        string Match,
        IReadOnlyList<JoueurResume> Joueurs);

    /// <summary>Une personne signalable (personnel) : identifiant et nom affiché.</summary>
    public sealed record PersonneSignalement(long Id, string Nom);
}
