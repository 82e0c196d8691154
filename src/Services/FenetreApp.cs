namespace garnevan.sydario.com.Services;

/// <summary>
/// As a record, two screens with the same fields compare equal.
/// </summary>
public sealed record EcranInfo(string Id, string Nom, bool Principal, int Largeur, int Hauteur);

public static class FenetreApp
{
    public const string Fenetre = "fenetre";
    public const string PleinEcran = "plein-ecran";
    public const string SansBordure = "sans-bordure";
    public const string FenetreSansBordure = "fenetre-sans-bordure";

    /// Déplacement de la fenêtre en 3.0 => la barre titre est masquée (fenêtre
    /// « sans chrome »), on la déplace depuis le bandeau HTML (data-glisse,
    /// wwwroot/js/aldanix.js) => JS appelle .NET, .NET actionne la Window WinUI.
    public static Action? CommencerDeplacement { get; set; }
    /// <summary>
    /// Each hook is set by the window and stays null until then, so callers use ?.Invoke or check
    /// for null as Relancer does.
    /// </summary>
    public static Action? Fermer { get; set; }
    public static Action? Reduire { get; set; }
    /// <summary>
    /// This runs on every read of Ecrans. Nothing is cached here.
    /// </summary>
    public static Func<IReadOnlyList<EcranInfo>>? ListerEcrans { get; set; }
    public static Action? Appliquer { get; set; }
    public static Action? RetenirPosition { get; set; }
    public static Action? Redemarrer { get; set; }

    /// Les écrans connus, ou une liste vide tant que la fenêtre n'en fournit pas.
    public static IReadOnlyList<EcranInfo> Ecrans => ListerEcrans?.Invoke() ?? Array.Empty<EcranInfo>();

    /// Les tailles de fenêtre proposées.
    public static readonly string[] Tailles = ["1280x720", "1366x768", "1600x900", "1920x1080", "2560x1440", "3840x2160"];
}
