namespace garnevan.sydario.com.Services.Api;

/// <summary>
/// État de l'option « communauté » du propriétaire : Discord est-il relié,
/// quelles communautés se proposent, laquelle il a choisie, où en est sa
/// demande. `PeutChoisir` indique s'il peut rejoindre l'une d'elles, et
/// `Message` la raison quand il ne le peut pas.
/// </summary>
public sealed record EtatCommunaute(
    bool DiscordLie,
    IReadOnlyList<Communaute> Communautes,
    IReadOnlyList<MaCommunaute> Mienne,
    CommunauteEnAttente EnAttente,
    bool PeutChoisir,
    string? Message = null);

/// <summary>
/// L'état de l'option Discord telle que l'affiche « Connexion Discord ».
/// </summary>
public sealed record EtatSocial(
    string Adresse,
    bool Lie,
    string? Nom,
    DateTimeOffset? LieLe);

/// <summary>
/// One Discord domain entry. Every text field may be null, so callers must handle a missing label,
/// address or profile.
/// </summary>
public sealed record DomaineDiscord(
    string? Etiquette,
    string? Adresse,
    string? Profil,
    string? Quoi,
    bool CodeEnregistre,
    bool AuChoix);

/// <summary>
/// State of the Discord domains option. Domaine is declared non-null while Marche may be null, and
/// either list may be empty.
/// </summary>
public sealed record EtatDomainesDiscord(
    bool Actif,
    bool Payant,
    bool Entreprise,
    string Domaine,
    IReadOnlyList<DomaineDiscord> Domaines,
    IReadOnlyList<string> NomsProposes,
    string? Marche);
