namespace garnevan.sydario.com.Services.Api;

/// <summary>Une vidéo hébergée.</summary>
public sealed record NouvelleVideo(string Sorte, int Partie, string? Url, bool Qualite);

/// <summary>Début d'un envoi de vidéo (taille et type du fichier).</summary>
public sealed record DebutEnvoiVideo(string Sorte, int Partie, long Taille, string Type, bool Qualite);

/// <summary>Envoi de vidéo : identifiant et URL.</summary>
public sealed record EnvoiVideo(string Id, string Url);

/// <summary>Vidéo envoyée : vidéo et URL.</summary>
public sealed record VideoEnvoyee(string Video, string Url);

/// <summary>Mes vidéos : un engagement joué.</summary>
public sealed record EngagementVideo(string Cup, string Semaine, int Tour, int Idx, EquipeResume? A, EquipeResume? B,
                                      string? Place, bool Joue, bool VideoLiee);

/// <summary>Mes vidéos : paire (engagements, vidéos).</summary>
public sealed record MesVideos(IReadOnlyList<EngagementVideo> Engagements,
                               IReadOnlyList<Rediffusion> Videos);

/// <summary>Annuaire des infolettres.</summary>
public sealed record InfolettreResume(string Slug, string Titre, string? Libelle, DateTimeOffset? PublieeLe);
