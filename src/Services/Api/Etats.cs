using System.Text.Json.Serialization;

namespace garnevan.sydario.com.Services.Api;

/// <summary>Une équipe de la cup et ses joueurs vus sur la page de présence.</summary>
public sealed record EquipePresence(long Id, string Name, string Tag, IReadOnlyList<JoueurPresence> Players);

/// <summary>Deux comptes du même réseau vus proches sur la page de présence.</summary>
public sealed record PaireReseau(JoueurPresence A, JoueurPresence B, string Kind, bool Declared, bool Asked);

/// <summary>Un appel des capitaines toujours ouvert côté serveur.</summary>
public sealed record AppelListe(
    [property: JsonPropertyName("team_id")] long TeamId,
    string State,
    string Tag,
    string Name,
    [property: JsonPropertyName("display_name")] string DisplayName,
    string Username,
    [property: JsonPropertyName("started_at")] long StartedAt);

/// <summary>Contenu du panneau d'événement : état de la cup, référentiels de libellés et session de production.</summary>
public sealed record PanneauEvenement(
    string Cup,
    string Slug,
    EtatCupDirect Etat,
    string ModeCodes,
    string Format,
    IReadOnlyDictionary<string, string> Formats,
    string Camera,
    IReadOnlyDictionary<string, string> Cameras,
    IReadOnlyList<EquipePresence> Presence,
    IReadOnlyList<PaireReseau> ComptesMemeReseau,
    IReadOnlyList<AppelListe> AppelDesCapitaines,
    SaisonSemaine? Saison = null,
    EtatMastodon? Mastodon = null,
    IReadOnlyList<StatistiquesMatch>? StatistiquesMatchs = null,
    long? AppelDelaiMs = null);
