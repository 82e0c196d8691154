using System.Text.Json;
using System.Text.Json.Serialization;

namespace garnevan.sydario.com.Services;

/// <summary>
/// Ce qui se retient entre deux démarrages. Pour Aldanix : le thème, la langue, ce qu'on
/// veut voir au démarrage, et ce qui est déjà vu (pour ne pas re-notifier les vieilles
/// missives du site).
/// </summary>
public class Parametres
{
    public static readonly string DossierDonnees = ProfilApp.DossierDonnees(
        Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "GarneVanBRIBERIX"));
    private static readonly string Fichier = Path.Combine(DossierDonnees, "parametres.json");

    /// <summary>Le thème du site (les classes CSS .theme-…).</summary>
    public string Theme { get; set; } = "grimoire";
    /// <summary>La police du site.</summary>
    public string Police { get; set; } = "grimoire";
    /// <summary>
    /// L'habillage (thème + police) de CHAQUE identité, retenu pour ne pas aller le redemander.
    /// </summary>
    public Dictionary<string, Apparence> Apparences { get; set; } = new();

    // Thème ET police à la fois : conservés ensemble derrière chaque identité.
    public sealed record Apparence(string Theme, string Police);

    // La disposition de CHAQUE bloc du tableau de bord.
    public Dictionary<string, string> Dispositions { get; set; } = new();

    /// <summary>Le petit mode : la fenêtre rétrécit et s'épingle au-dessus du jeu.</summary>
    public bool PetitMode { get; set; } = true;

    /// <summary>La boîte où atterrir en petit mode.</summary>
    public string PetitModeSorte { get; set; } = "qc"; // qc|ic|hd|bd

    /// <summary>Vrai = épinglé au-dessus du jeu.</summary>
    public bool PetitModeEpingle { get; set; } = true;

    public bool PetitModeEnHaut { get; set; }

    public int[]? PositionFixe { get; set; }

    // Les blocs retenus en petit mode, dans l'ordre.
    public List<string> PetitModeListe { get; set; } = new();
    public bool FermerDansLaZone { get; set; } = true;

    /// <summary>L'écran à afficher au démarrage.</summary>
    public string EcranDemarrage { get; set; } = "";

    /// <summary>Le mode de la fenêtre du tableau de bord.</summary>
    public string ModeFenetre { get; set; } = "fenetre";
    public string TailleFenetre { get; set; } = "";

    public List<string> Vus { get; set; } = new();  // "compte:cle"
    public Dictionary<string, string> SourcesApi { get; set; } = new();
    public Dictionary<string, string> CouleursEquipes { get; set; } = new();
    public bool NotifierMissives { get; set; } = true;
    public bool NotifierPartieTrouvee { get; set; } = true;  // les parties trouvées dans la file

    public bool? EmpreinteConsentement { get; set; }
    public List<long> RespirerVu { get; set; } = new();      // jetons déjà vus
    public string NouveautesVues { get; set; } = "";         // date des nouveautés
    public string Langue { get; set; } = "fr";
    public string AppareilId { get; set; } = "";
    public string RemiseANeufVue { get; set; } = "";         // build déjà acceptée (sinon on repropose après chaque update)

    /// <summary>Retient le thème et la police de cette identité.</summary>
    public void RetenirApparence(long? compte)
    {
        if (compte is { } c) Apparences[c.ToString()] = new Apparence(Theme, Police);
    }

    /// <summary>
    /// L'habillage de cette identité, si on le connaît — et s'il diffère : revoir la
    /// page pour rien est exactement ce qu'on cherche à éviter.
    /// </summary>
    public bool ReprendreApparence(long compte)
    {
        if (!Apparences.TryGetValue(compte.ToString(), out var apparence)
            || (apparence.Theme == Theme && apparence.Police == Police))
            return false;
        var (theme, police) = apparence;
        Theme = theme;
        Police = police;
        return true;
    }

    public bool EtapesPliees { get; set; }

    public bool EstVu(long compte, string cle) => Vus.Contains($"{compte}:{cle}");

    /// <summary>Premier passage ici pour CE mot-là — `false` s'il avait déjà servi.</summary>
    public bool MarquerVu(long compte, string cle)
    {
        var jeton = $"{compte}:{cle}";
        if (compte == 0 || Vus.Contains(jeton)) return false;
        Vus.Add(jeton);
        Enregistrer();
        return true;
    }

    /// <summary>Les paramètres viennent d'être enregistrés.</summary>
    public event Action? Modifies;

    /// <summary>Relit le fichier ; des paramètres neufs s'il manque ou ne se lit pas.</summary>
    public static Parametres Charger()
    {
        try
        {
            if (File.Exists(Fichier))
                return JsonSerializer.Deserialize<Parametres>(File.ReadAllText(Fichier)) ?? new Parametres();
        }
        catch { }
        return new Parametres();
    }

    public void Enregistrer()
    {
        try
        {
            Directory.CreateDirectory(DossierDonnees);
            File.WriteAllText(Fichier, JsonSerializer.Serialize(this, new JsonSerializerOptions { WriteIndented = true }));
        }
        catch { }
        Modifies?.Invoke();
    }

    public bool IncrusterStatique { get; set; }

    public bool ModeDemo { get; set; }

    public bool Incruster { get; set; }

    public bool BulleZoneVue { get; set; }

    public bool? LangueChoisie { get; set; }

    public bool NotifierDebutFinPartie { get; set; } = true;

    /// <summary>Le dossier de League of Legends, où le client écrit son lockfile.</summary>
    public string DossierLol { get; set; } = @"C:\Riot Games\League of Legends";

    /// <summary>L'adresse de l'API de la partie en cours (Live Client Data).</summary>
    public string AdresseJeu { get; set; } = "https://127.0.0.1:2999/";

    public bool EffetsReduits { get; set; }

    [JsonIgnore]
    public bool ModeDemoActif =>
#if DEBUG
        ModeDemo;
#else
        false;
#endif
}
