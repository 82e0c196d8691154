using System.Net.Http.Json;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Text.Json.Serialization;
using garnevan.sydario.com.Services.Api;

namespace garnevan.sydario.com.Services;

/// <summary>
/// L'arbre généalogique et les comptes liés.
/// Le cadre de l'arbre (toile, liens, rencontres, mur, partage, pont avec le profil) ;
/// les brouillons, les étiquettes et les comptes Riot déclarés ;
/// et le coffre des notes chiffrées sur place.
/// Tout passe par l'API.
/// </summary>
public sealed class ApiGenea(IApiBriberix api)
{
    private readonly IApiBriberix api = api;

    /// <summary>
    /// Web defaults give camelCase names and case-insensitive reading. Null members are left out of
    /// request bodies.
    /// </summary>
    private static readonly JsonSerializerOptions Json = new(JsonSerializerDefaults.Web)
    {
        DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull,
    };

    /// <summary>
    /// The ! hides a null result when the response is the JSON literal null.
    /// </summary>
    private static T Lire<T>(JsonElement e) => JsonSerializer.Deserialize<T>(e, Json)!;

    /// <summary>Convertit un élément JSON avec les réglages de l'arbre, sans passer par l'API.</summary>
    public static T Convertir<T>(JsonElement e) => Lire<T>(e);

    private Task<JsonElement> Get(string route) => api.GeneaAsync(HttpMethod.Get, route);
    /// <summary>
    /// With no body given, an empty object is sent, so every POST carries a JSON object.
    /// </summary>
    private Task<JsonElement> Post(string route, object? corps = null) => api.GeneaAsync(HttpMethod.Post, route, corps ?? new { });

    // === Le cadre de l'arbre — la toile, mes liens, mes rencontres, le mur, le partage, le pont ===

    /// <summary>La toile de l'arbre — les personnes et leurs liens.</summary>
    public async Task<GrapheArbre> ToileAsync() => Lire<GrapheArbre>(await Get("arbre"));

    /// <summary>Ce qu'on sait d'un compte partagé par des membres de l'arbre.</summary>
    public async Task<MemeCompte> MemeCompteAsync(long id) =>
        Lire<MemeCompte>(await Get($"arbre/meme-compte/{id}"));

    /// <summary>
    /// Déclare qu'un compte est celui de membres de l'arbre, et saisit les comptes Riot du groupe d'un coup.
    /// </summary>
    public async Task<MemeCompte> DeclarerMemeCompteAsync(long id, IReadOnlyList<long> membres, IReadOnlyList<string> riots) =>
        Lire<MemeCompte>(await Post("arbre/meme-compte", new { id, membres, riots }));

    /// <summary>La toile brute, sans conversion.</summary>
    public Task<JsonElement> ToileBruteAsync() => Get("arbre");

    /// <summary>Ma place dans l'arbre.</summary>
    public async Task<MonArbre> MoiAsync() => Lire<MonArbre>(await Get("arbre/moi"));

    /// <summary>Participer ou non à l'arbre. Renvoie le choix pris.</summary>
    public async Task<string> ParticiperAsync(bool oui) =>
        (await Post("arbre/participer", new { choix = oui ? "oui" : "non" })).GetProperty("choix").GetString() ?? "";

    /// <summary>La fiche d'une personne de l'arbre.</summary>
    public Task<JsonElement> PersonneAsync(string id) =>
        Get("arbre/personne/" + Uri.EscapeDataString(id.TrimStart('u')));

    /// <summary>Je confirme que ces personnes sont liées entre elles, et l'arbre apprend le lien.</summary>
    public Task<JsonElement> InterconnecterAsync(IReadOnlyList<string> ids) =>
        Post("arbre/interconnecter", new { ids });

    /// <summary>Ce qu'un membre a partagé, retrouvé par son nom.</summary>
    public Task<JsonElement> PartageDeAsync(string nom) =>
        Get("arbre/partage/" + Uri.EscapeDataString(nom));

    /// <summary>L'évolution d'un lien.</summary>
    public Task<JsonElement> HistoriqueAsync(string id) =>
        Get("arbre/historique/" + Uri.EscapeDataString(id.TrimStart('u')));

    /// <summary>Je me lie à un membre de l'arbre — renvoie le genre retenu et le jour éventuel.</summary>
    public async Task<(string Kind, JourArbre? Day)> LierAsync(long id, string genre, bool afficher = false)
    {
        // The display flag is sent under the name "shown".
        var r = await Post("arbre/lien", new { id, genre, shown = afficher });
        return (Texte(r, "kind"), Jour(r));
    }

    /// <summary>Je réponds au lien qu'un autre membre a déclaré.</summary>
    public Task RepondreAsync(long id, string genre) => Post("arbre/repondre", new { id, genre });

    /// <summary>Le mur de l'arbre pour les branches choisies.</summary>
    public async Task<string> MurAsync(IReadOnlyList<string> branches) =>
        Texte(await Post("arbre/mur", new { branches }), "wall");

    /// <summary>Partager ou effacer premier pas et commentaire d'une rencontre.</summary>
    public Task RencontreAsync(long id, string premierPas, string comment) =>
        Post("arbre/rencontre", new { id, premierPas = premierPas ?? "", comment = comment ?? "" });

    /// <summary>Le mode de partage — renvoie le mode retenu.</summary>
    public async Task<string> PartageAsync(string mode) => Texte(await Post("arbre/partage", new { mode }), "mode");

    /// <summary>Le lien de l'arbre sur mon profil — s'il a été ajouté, et son adresse.</summary>
    public async Task<(bool Added, string Url)> LienProfilAsync()
    {
        var r = await Post("arbre/lien-profil");
        // A missing "added" counts as false. A non-boolean value makes GetBoolean throw.
        return (r.TryGetProperty("added", out var ad) && ad.GetBoolean(), Texte(r, "url"));
    }

    /// <summary>Ma disposition d'affichage entre appareils, enregistrée telle quelle.</summary>
    public Task DispositionAsync(string cle, JsonElement donnees) => Post("arbre/disposition", new { key = cle, data = donnees });

    // === Brouillons, publication, étiquettes, notes chiffrées ===

    /// <summary>Un lot de liens à préparer en brouillon.</summary>
    public async Task<(int Draft, JourArbre? Day)> BrouillonsAsync(IReadOnlyList<(long Id, string Genre, bool Show)> elements)
    {
        // Tuple fields are renamed to id, genre and shown in the body.
        var r = await Post("arbre/brouillon", new { elements = elements.Select(e => new { id = e.Id, genre = e.Genre, shown = e.Show }).ToList() });
        return (Nombre(r, "n"), Jour(r));
    }

    /// <summary>Publie les brouillons — renvoie leur nombre.</summary>
    public async Task<int> PublierAsync() => Nombre(await Post("arbre/publier"), "n");

    /// <summary>Annule les brouillons — renvoie leur nombre.</summary>
    public async Task<int> AnnulerBrouillonsAsync() => Nombre(await Post("arbre/annuler"), "n");

    /// <summary>Applique un même genre à plusieurs membres.</summary>
    public async Task<int> LotAsync(IReadOnlyList<long> ids, string genre) => Nombre(await Post("arbre/lot", new { ids, genre }), "n");

    /// <summary>Mes étiquettes d'un membre — pose ou retire une étiquette et renvoie la liste.</summary>
    public async Task<IReadOnlyList<string>> EtiquetteAsync(long id, string etiquette, bool mise) =>
        JsonSerializer.Deserialize<List<string>>((await Post("arbre/etiquette", new { id, tag = etiquette, mise })).GetProperty("tags"), Json) ?? new();

    /// <summary>Mon année de départ.</summary>
    public async Task<int?> DepuisAsync(int annee) => NombreOuNul(await Post("arbre/depuis", new { since = annee }), "since");

    /// <summary>Année approximative de la rencontre avec un membre — vide pour effacer.</summary>
    public async Task<int?> ConnuEnAsync(long id, int? annee)
    {
        // A null year is sent as an empty string, which clears it. The answer is read from "met".
        return NombreOuNul(await Post("arbre/connu-en", new { id, year = annee?.ToString() ?? "" }), "met");
    }

    /// <summary>Je fais entrer dans l'arbre une connaissance, par son Riot ID.</summary>
    public async Task<(string Kind, JourArbre? Day)> ConnuAsync(string riotId, string genre)
    {
        var r = await Post("arbre/connu", new { riotId, genre });
        return (Texte(r, "kind"), Jour(r));
    }

    /// <summary>Lie le compte trouvé par un Riot ID — renvoie le genre retenu.</summary>
    public async Task<string> RiotAsync(string riotId, string genre)
    {
        return Texte(await Post("arbre/riot", new { riotId, genre }), "kind");
    }

    /// <summary>Le coffre — sel et marqueur d'authentification ; clé jamais reçue.</summary>
    public async Task<CoffreArbre> CoffreAsync() => Lire<CoffreArbre>(await Get("arbre/coffre"));

    /// <summary>Efface mes notes.</summary>
    public Task EffacerCoffreAsync() => Post("arbre/coffre/effacer");

    /// <summary>Enregistre une note déjà chiffrée.</summary>
    public Task NoteAsync(string cible, string chiffre) => Post("arbre/note", new { cible, chiffre });

    /// <summary>Création du coffre, au premier accès — le sel et le témoin sont envoyés, la clé jamais.</summary>
    public async Task<byte[]> CreerCoffreAsync(string phrase)
    {
        // 16 random bytes of salt per vault. The key is derived locally, and only the salt and the
        // sealed witness go to the server.
        var sel = Convert.ToBase64String(RandomNumberGenerator.GetBytes(16));
        var cle = Deriver(phrase, sel);
        await Post("arbre/coffre", new { salt = sel, check = Sceller(cle, TEMOIN) });
        // The caller must keep the key, because it is never stored or sent.
        return cle;
    }

    /// <summary>Déverrouille le coffre — null si la phrase est fausse. Ni trace ni clé jamais envoyée.</summary>
    public static byte[]? Ouvrir(CoffreArbre coffre, string phrase)
    {
        // This expects a created vault with both Salt and Check set.
        var cle = Deriver(phrase, coffre.Salt!);
        // A wrong phrase fails the GCM tag check, which throws a CryptographicException and yields
        // null. The literal must stay equal to TEMOIN.
        try { return Desceller(cle, coffre.Check!) == "coffre-ok" ? cle : null; }
        catch (CryptographicException) { return null; }
    }

    /// <summary>Clé de 32 octets — PBKDF2-SHA256 310k, la phrase jamais stockée.</summary>
    public static byte[] Deriver(string phrase, string selBase64) =>
        Rfc2898DeriveBytes.Pbkdf2(Encoding.UTF8.GetBytes(phrase), Convert.FromBase64String(selBase64),
            310_000, HashAlgorithmName.SHA256, 32);

    /// <summary>AES-256-GCM, nonce de 12 octets, tag de 16.</summary>
    public static string Sceller(byte[] cle, string texte)
    {
        // A fresh nonce for every seal, because reusing a nonce with the same GCM key breaks
        // confidentiality. It also means the same text seals differently each time.
        var nonce = RandomNumberGenerator.GetBytes(12);
        var clair = Encoding.UTF8.GetBytes(texte);
        var chiffre = new byte[clair.Length];
        var tag = new byte[16];
        // AesGcm accepts only 16-, 24- or 32-byte keys. Deriver gives 32, hence AES-256.
        using (var gcm = new AesGcm(cle, 16)) gcm.Encrypt(nonce, clair, chiffre, tag);
        // Format is base64(nonce) "." base64(ciphertext followed by tag). GCM ciphertext has the
        // plaintext's length, so 9 bytes of text give 25 bytes after the dot.
        return Convert.ToBase64String(nonce) + "." + Convert.ToBase64String([.. chiffre, .. tag]);
    }

    /// <summary>Déchiffre une note scellée.</summary>
    public static string Desceller(byte[] cle, string scelle)
    {
        // There must be exactly one dot, and the tag is always the last 16 bytes.
        var p = scelle.Split('.');
        if (p.Length != 2) throw new CryptographicException("Note illisible.");
        var nonce = Convert.FromBase64String(p[0]);
        var tout = Convert.FromBase64String(p[1]);
        if (tout.Length < 16) throw new CryptographicException("Note illisible.");
        var chiffre = tout[..^16];
        var tag = tout[^16..];
        using var gcm = new AesGcm(cle, 16);
        var clair = new byte[chiffre.Length];
        // A wrong key or altered data makes Decrypt throw a CryptographicException instead of
        // returning garbage.
        gcm.Decrypt(nonce, chiffre, tag, clair);
        return Encoding.UTF8.GetString(clair);
    }

    // Le témoin scellé dans le coffre — prouve que la phrase l'ouvre.
    private const string TEMOIN = "coffre-ok";

    // --- lecture des réponses sans gérer les clés absentes à la main ---
    private static string Texte(JsonElement r, string cle) => r.TryGetProperty(cle, out var v) && v.ValueKind == JsonValueKind.String ? v.GetString() ?? "" : "";
    /// <summary>
    /// A missing or wrongly typed key gives 0 instead of an exception. Same for the neighbouring
    /// helpers, which give "", null or no day.
    /// </summary>
    private static int Nombre(JsonElement r, string cle) => r.TryGetProperty(cle, out var v) && v.ValueKind == JsonValueKind.Number ? v.GetInt32() : 0;
    private static int? NombreOuNul(JsonElement r, string cle) => r.TryGetProperty(cle, out var v) && v.ValueKind == JsonValueKind.Number ? v.GetInt32() : null;
    private static JourArbre? Jour(JsonElement r) => r.TryGetProperty("day", out var v) && v.ValueKind == JsonValueKind.Object ? JsonSerializer.Deserialize<JourArbre>(v, Json) : null;

    /// <summary>La clé du coffre ouvert et le compte auquel il appartient.</summary>
    public byte[]? CleCoffre { get; set; }
    public long? CompteCoffre { get; set; }
}
