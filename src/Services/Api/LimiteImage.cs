namespace garnevan.sydario.com.Services.Api;

/// <summary>Limite d'une sorte d'image (Mo), et de vidéo s'il y en a une.</summary>
public sealed record LimiteImage(int ImageMo, int? VideoMo);

/// <summary>Limites groupées par sorte (profil, equipe, organisation) et formats acceptés.</summary>
public sealed record LimitesImages(
    IReadOnlyDictionary<string, LimiteImage> Profil,
    IReadOnlyDictionary<string, LimiteImage> Equipe,
    IReadOnlyDictionary<string, LimiteImage> Organisation,
    IReadOnlyList<string> Formats,
    IReadOnlyList<string> FormatsVideo);
