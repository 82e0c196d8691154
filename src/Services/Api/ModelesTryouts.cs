using System.Net.Http;
using System.Net.Http.Json;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace garnevan.sydario.com.Services.Api;

/// <summary>Les tryouts visibles par le gérant (mes équipes, moi, équipes gérées) et les choix associés.</summary>
public sealed record ListeTryouts(
    IReadOnlyList<LigneTryout> MesEquipes,
    IReadOnlyList<LigneTryout> Moi,
    IReadOnlyList<EquipeGeree> EquipesGerees,
    ChoixTryouts Choix);

/// <summary>Un joueur présent à un tryout, prêt pour le tableau.</summary>
public sealed record JoueurATester(
    string Nom,
    string Affichage,
    string? Equipe,
    string? Rang,
    bool ChercheEquipe)
{
    /// <summary>Affichage prioritaire, sinon Nom.</summary>
    public string Texte => string.IsNullOrEmpty(Affichage) ? Nom : Affichage;
}

/// <summary>Joueurs à tester, avec les libellés d'équipe et de rang déjà résolus.</summary>
public sealed record JoueursATester(IReadOnlyList<JoueurATester> Joueurs);

/// <summary>Une équipe gérée par le gérant (nom sur l'API, libellé sur OE).</summary>
public sealed record EquipeTryout(
    long Id,
    string? Nom = null,
    string? Name = null,
    string? Tag = null,
    string? Slug = null)
{
    /// <summary>
    /// Nom wins over Name, and "?" is shown when both are null. Only null falls through, so an
    /// empty Nom is returned as an empty label, unlike JoueurATester.Texte, which also skips empty
    /// strings. Tag and Slug never feed this label.
    /// </summary>
    public string Texte => Nom ?? Name ?? "?";
}

/// <summary>Compteur des avis rendus sur un joueur (roue OE ou tryout).</summary>
public sealed record CompteAvis(int Oui, int Non, int Revoir, int Total);

/// <summary>L'avis du gérant connecté sur un joueur (null si aucun).</summary>
public sealed record MonAvisTryout(
    string Verdict,
    string? Commentaire,
    IReadOnlyList<bool>? Objectifs);
