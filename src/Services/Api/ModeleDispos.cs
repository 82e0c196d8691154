using System.Collections.Generic;
using System.Text.Json;

#if WINDOWS
namespace garnevan.sydario.com.Services.Api;

public sealed record OptionGarder(string Valeur, string Titre, bool ALAccueil = false);

public sealed record FiltresDispos(
    string? Rang = null,
    string? Dispo = null,
    string? Poste = null,
    int? Jour = null,
    string? Voir = null);

public sealed record ChoixDispos(
    IReadOnlyList<CleNomDispo> Rangs,
    IReadOnlyList<string> Dispo,
    IReadOnlyList<string> Postes,
    IReadOnlyList<int> Jours,
    IReadOnlyList<string> Voir);

public sealed record DateLibre(string Date, string De, string A);

public sealed record JoueurDispo(
    long Id,
    string Nom,
    string Affichage,
    string Rang,
    string RangNom,
    string Division,
    IReadOnlyList<string> Postes,
    string Recherche,
    bool AUneEquipe,
    string Dispo,
    string AbsentJusquau,
    string Semaine,
    IReadOnlyList<DateLibre> Dates)
{
    public string Texte => !string.IsNullOrEmpty(Affichage) ? Affichage : Nom;
}
#endif
