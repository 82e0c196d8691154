using System;
using System.Collections.Generic;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace garnevan.sydario.com.Services.Api;

/// <summary>
/// Fichier joint à une requête multipart.
/// </summary>
/// <param name="Champ">Nom du champ multipart.</param>
/// <param name="Nom">Nom du fichier (peut être vide).</param>
/// <param name="Contenu">Données brutes du fichier.</param>
public sealed record FichierImage(string Champ, string Nom, byte[] Contenu);

/* ---------------------------- Rediffusion ---------------------------------- */

/// <summary>
/// Une rediffusion publiée.
/// </summary>
public sealed record Rediffusion(long Id, string Semaine, string Cup, int Tour,
    int Idx, EquipeResume A, EquipeResume B, string Sorte, string SorteNom,
    int Partie, string Url, string Auteur,
    [property: JsonPropertyName("heberge")] bool Heberge,
    [property: JsonPropertyName("le")] DateTimeOffset? Le);

/* ------------------------ Enregistreurs & ma place ------------------------- */

/// <summary>Un enregistreur du match (Joueur, Place).</summary>
public sealed record Enregistreur(JoueurResume Joueur, string Place);

/// <summary>Ma place d'enregistreur sur la grille.</summary>
public sealed record MaPlace(string Place);

/// <summary>
/// Match VideosCup : les équipes A et B, et s'il a été joué.
/// </summary>
public sealed record MatchVideos(EquipeResume A, EquipeResume B, bool Joue);

/// <summary>
/// Vue des vidéos d'un match : match, rediffusions, enregistreurs,
/// places libres, ma place et envoi YouTube.
/// </summary>
public sealed record VideosMatch(
    [property: JsonPropertyName("match")]         MatchVideos Match,
    [property: JsonPropertyName("videos")]        IReadOnlyList<Rediffusion> Videos,
    [property: JsonPropertyName("enregistreurs")] IReadOnlyList<Enregistreur> Enregistreurs,
    [property: JsonPropertyName("placesLibres")]  IReadOnlyList<string> PlacesLibres,
    [property: JsonPropertyName("moi"), JsonConverter(typeof(MaPlaceRacineConverter))] MaPlace Moi,
    [property: JsonPropertyName("envoiYoutube")]  bool EnvoiYoutube);
