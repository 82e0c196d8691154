namespace garnevan.sydario.com.Services.Api;

/// <summary>
/// Fiche coach telle que montrée par son détenteur (Espace Coach / Modifier --
/// Get-MonCoaching). Contrairement à <see cref="Coach"/> (fiche publique, exclut les
/// coachings inactifs), on y voit aussi inactifs/non visibles. "Manque" n'est présent
/// que si quelque chose manque -- la fiche ne serait pas publiable. "Image" ne remonte
/// QUE si elle reste à valider.
/// </summary>
public sealed record MonCoaching(
    bool Actif, bool Visible, bool RoleCoach,
    string Titre, string Accroche, string Presentation, string Conditions, string Regles,
    IReadOnlyList<string> Postes, IReadOnlyList<string> Langues, IReadOnlyList<string> Moyens,
    string RangMin, string RangMax, string Versements,
    double DonPct, IReadOnlyList<OffreCoaching> Offres,
    double? Note, int Avis, int CoachingsPayes,
    PaiementCoach Paiement,
    CalculCoaching Exemple,
    ChoixCoaching Choix,
    IReadOnlyList<string>? Manque = null,
    string? Image = null);

/// <summary>La fiche modifiable (POST fiche_coach), comme Set-MonCoaching / Req-FicheCoach.</summary>
public sealed record FicheCoachModifiee(
    bool Actif, string Titre, string Accroche, string Presentation, string Conditions, string? Regles,
    IReadOnlyList<string> Postes, IReadOnlyList<string> Langues, IReadOnlyList<string> Moyens,
    string RangMin, string RangMax);
