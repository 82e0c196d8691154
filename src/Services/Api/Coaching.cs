using System.Net.Http.Json;

namespace garnevan.sydario.com.Services.Api;

/// <summary>Un avis déposé sur un coach, tel que renvoyé par le serveur.</summary>
public sealed record AvisCoaching(
    long Id,
    int Etoiles,
    string Texte,
    DateTimeOffset? Le,
    bool Modifie,
    bool Anonyme,
    NomPublic Auteur);

/// <summary>La page d'un coach : sa présentation, ses offres et ses avis.</summary>
public sealed record FicheCoach(
    string Nom,
    string Affichage,
    string Titre,
    string Accroche,
    string Presentation,
    string Conditions,
    string Regles,
    IReadOnlyList<string> Postes,
    IReadOnlyList<string> Langues,
    string RangMin,
    string RangMax,
    string Disponibilites,
    IReadOnlyList<string> Moyens,
    double? Note,
    int Avis,
    int CoachingsPayes,
    bool AccepterConditions,
    IReadOnlyList<OffreCoaching> Offres,
    IReadOnlyList<AvisCoaching> AvisListe,
    string? Image = null,
    string? Responsabilite = null)
{
    /// <summary>Le nom d'affichage s'il est renseigné, sinon le nom.</summary>
    public string Texte => !string.IsNullOrEmpty(Affichage) ? Affichage : Nom;
}

/// <summary>Paramètres d'un achat de coaching.</summary>
public sealed record AchatCoaching(string Methode, bool AccepteConditions, bool AfficherCoachePar);

/// <summary>Ce qu'on vous renvoie une fois votre achat de coaching posé.</summary>
public sealed record AchatCoachingFait(long Commande, string? Url);
