namespace garnevan.sydario.com.Services.Api;

/// <summary>La mesure de l'usager en cours et l'historique de ses appels.</summary>
public sealed record VueAppel(
    MesureAppel Mesure,
    IReadOnlyList<AppelMesure> Appels);

/// <summary>Une mesure actuelle : le genre, la sanction, le motif et la date.</summary>
public sealed record MesureAppel(
    string Genre,
    string Sanction,
    string Motif,
    DateTimeOffset? Le);

/// <summary>Un appel soumis sur une mesure de modération, avec la réponse qu'il a reçue.</summary>
public sealed record AppelMesure(
    long Id,
    string Statut,
    string StatutTexte,
    string Texte,
    DateTimeOffset? EnvoyeLe,
    string Reponse,
    DateTimeOffset? ReponduLe);

/// <summary>Une page du fil de messages, <c>Moi</c> portant sur l'usager en cours.</summary>
public sealed record FilChat(
    MoiChat Moi,
    int EnLigne,
    IReadOnlyList<long> Retires,
    IReadOnlyList<MessageChat> Messages);

/// <summary>
/// Per the FilChat summary, this is the part of a chat page about the current user. Its Banni flag
/// is separate from the Banni flag each MessageChat carries for its own author.
/// </summary>
public sealed record MoiChat(bool Banni);

/// <summary>Un message du fil.</summary>
public sealed record MessageChat(
    long Id,
    string Nom,
    string Profil,
    string Texte,
    DateTimeOffset? Le,
    bool Moi,
    bool Banni,
    string Source);
