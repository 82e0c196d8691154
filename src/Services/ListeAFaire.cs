using System.Text.Json;

namespace garnevan.sydario.com.Services;

/// <summary>Liste de choses à faire, sur ce poste, mémorisée entre deux lancements dans un fichier local.</summary>
public static class ListeAFaire
{
    /// <summary>
    /// Web defaults give camelCase names on write and case-insensitive names on read. Indented
    /// output keeps the file editable by hand.
    /// </summary>
    private static readonly JsonSerializerOptions Json = new(JsonSerializerDefaults.Web) { WriteIndented = true };

    public static string Chemin => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
        "GarneVanBRIBERIX", "a-faire.json");

    /// <summary>Ce qu'il faut encore pour que le site réel soit une vraie plateforme.
    /// Première fois seulement : ensuite, c'est le fichier qui décide, cochages et ajouts compris.</summary>
    private static readonly string[] Depart =
    [
        "Serveur : enregistrer l'empreinte 1.3.3 (fafc49df…) et la publier",
        "Installer la 1.3.3 avec Aldanix-win-Setup.exe et tout essayer",
        "Mettre le zip source sur le GitHub de l'entreprise, avec l'installateur dans « Releases »",
        "Dire oui ou non à l'ouverture de la carte réelle (paiements Stripe pour les joueurs)",
        "Modèles de pointage des organisations (modèle prédéfini ou règles perso par saison) : attendre les champs du serveur",
        "Ladder par points et prix selon le rang : le serveur le code (oui de Claire)",
        "Ligne 4 : lier Discord depuis l'app (route du serveur)",
        "Ligne 14 : temps réel GET /flux (route du serveur)",
        "Ligne 6 : actions d'organisation (routes du serveur)",
        "Ligne 11 : vidéos et « J'enregistre ce match » (routes du serveur)",
        "Ligne 12 : infolettre, comptes liés, mes données (routes du serveur)",
        "Codes Riot automatiques pour les Cups du samedi (serveur)",
        "Factures : GET /moi/factures (serveur)",
        "Ligne 10 : almanach, ARAM, souhaits de skin, dons à une Cup",
        "Ligne 13 : retours avec images (POST /retours)",
        "Signature de l'exécutable (certificat payant)",
        "Version alpha : envoyer l'app à 2-3 testeurs",
        "Android et iPhone",
    ];

    /// <summary>Lit le fichier ; s'il manque ou ne se lit pas, la liste de départ est écrite et renvoyée.</summary>
    public static List<Element> Lire()
    {
        // A file holding the JSON literal null yields an empty list, which is returned without
        // reseeding. Only a missing file or a failed read falls through to the starting list.
        try { if (File.Exists(Chemin)) return JsonSerializer.Deserialize<List<Element>>(File.ReadAllText(Chemin), Json) ?? new(); }
        catch (Exception err) when (err is IOException or JsonException or UnauthorizedAccessException)
        { Journal.Noter(err, "Liste à faire : lecture"); }
        // All seeded items share one timestamp, taken at the moment of seeding.
        var depart = Depart.Select(t => new Element(t, false, DateTimeOffset.Now)).ToList();
        // This overwrites an unreadable file, so its ticks and additions are replaced by the
        // starting list. A failure while writing is not caught here and reaches the caller.
        Ecrire(depart);
        return depart;
    }

    public static void Ecrire(List<Element> liste)
    {
        // The folder may not exist on a first run. Creating it again when it already exists is
        // harmless.
        Directory.CreateDirectory(Path.GetDirectoryName(Chemin));
        File.WriteAllText(Chemin, JsonSerializer.Serialize(liste, Json));
    }

    public sealed record Element(string Texte, bool Fait, DateTimeOffset Ajoute);
}
