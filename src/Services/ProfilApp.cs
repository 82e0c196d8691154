namespace garnevan.sydario.com.Services;

/// <summary>
/// Le PROFIL de Aldanix : un nom qui sépare les dossiers de données et change le titre
/// du tableau de bord.
/// </summary>
public static class ProfilApp
{
    /// <summary>Les profils que le moteur reconnaît.</summary>
    public static readonly string[] Permis = ["admin", "joueur1", "joueur2", "essai"];

    /// <summary>Le nom du profil, ou null sans profil.</summary>
    public static string? Nom { get; } = Lire();

    /// <summary>Vrai quand un profil est nommé.</summary>
    public static bool Actif => Nom is not null;

    /// <summary>Le profil des arguments du démarrage (--profil NOM), s'il est permis.</summary>
    private static string? Lire()
    {
        var arguments = Environment.GetCommandLineArgs();
        var i = Array.IndexOf(arguments, "--profil");
        // Takes the word right after the first "--profil". A trailing "--profil" with nothing
        // after it gives null.
        var nom = i >= 0 && i + 1 < arguments.Length ? arguments[i + 1] : null;
        // Any name outside Permis, null included, means no profile: data stays in the root folder
        // and the default title shows.
        return Permis.Contains(nom) ? nom : null;
    }

    /// <summary>Le dossier de données propre au profil, ou la racine telle quelle.</summary>
    public static string DossierDonnees(string racine) =>
        Nom is null ? racine : Path.Combine(racine, "profils", Nom);

    /// <summary>Le titre du tableau de bord : celui du profil quand il y en a un.</summary>
    public static string Titre => Nom is null ? "Aldanix — Le Clan Modèle" : $"Aldanix — {Nom}";
}
