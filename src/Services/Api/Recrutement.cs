/*
 * Defines the recruitment records read from the API and turns raw role and action codes into
 * display text, passing known codes through T.X and falling back to the raw code or a dash.
 */
using System;
using System.Collections.Generic;
using System.Text.Json;

namespace garnevan.sydario.com.Services.Api;

public sealed record CapitaineRecrutementFait(long Joueur, long? AncienCapitaine);

public static class TexteRecrutement
{
    /// <summary>
    /// Unknown codes come back unchanged, so "analyst" shows as "analyst"; only empty or null
    /// becomes a dash.
    /// </summary>
    public static string Poste(string? p) => p switch
    {
        "main" => T.X("Joueur principal"),
        "sub" => T.X("Remplaçant"),
        "coach" => T.X("Coach"),
        "streamer" => T.X("Streamer"),
        "manager" => T.X("Manager"),
        "" or null => "—",
        _ => p,
    };

    /// <summary>
    /// An empty string is returned as is here, unlike Poste; only null becomes a dash.
    /// </summary>
    public static string Action(string? a) => a switch
    {
        "tryout" => T.X("Try-out"),
        "ajout" => T.X("Mis dans l'équipe"),
        "capitaine" => T.X("Nommé capitaine"),
        _ => a ?? "—",
    };
}

public sealed record IdNom(long Id, string? Nom = null, string? Affichage = null)
{
    /// <summary>
    /// Affichage wins when non-empty, then Nom, then "?"; for example (3, "Léa", "") gives "Léa".
    /// </summary>
    public string Texte => string.IsNullOrEmpty(Affichage) ? Nom ?? "?" : Affichage;
}

public sealed record LigneTryout(
    long Id,
    IdNom? Equipe,
    IdNom? Joueur,
    string? Sorte,
    string? Format,
    string? Etat,
    DateTimeOffset? CreeLe,
    int Avis,
    bool MonAvisDonne
);

public sealed record ObjectifsGardes(long Id, string? Nom, IReadOnlyList<string> Lignes);

public sealed record EquipeGeree(long Id, string? Nom, string? Tag, IReadOnlyList<ObjectifsGardes>? ObjectifsGardes);

/// <summary>
/// ObjectifsMax is 15 when the caller omits it.
/// </summary>
public sealed record ChoixTryouts(
    IReadOnlyList<string> Formats,
    IReadOnlyList<string> Verdicts,
    IReadOnlyList<string> Etats,
    int ObjectifsMax = 15
);
