using System.Globalization;
using System.IO;
using System.Net.Http.Json;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;

namespace garnevan.sydario.com.Services;

/// <summary>
/// Liste des champions de Ligue des légendes, lue sur Data Dragon (Riot, public et
/// sans clé) : le <b>vrai</b> portrait, le nom, et le numéro de la version de jeu.
/// La liste est en cache : elle ne change qu'une fois par patch.
/// </summary>
public sealed class DataDragon
{
    const string Cdn = "https://ddragon.leagueoflegends.com";

    static readonly string Cache = Path.Combine(Parametres.DossierDonnees, "ddragon.json");

    sealed record Contenu(string Version, List<ChampionDd> Champions);

    public sealed record SkinDd(int Num, string Nom, string Image, string? Video, string Illustration);

    public sealed record SkinCd(string? Chargement, string? Illustration, string? Video);

    /// <summary>
    /// This is a placeholder until the cache or the network supplies the real list. The seed ids
    /// double as names, and the seed has no tags.
    /// </summary>
    Contenu _contenu = new("15.20.1",
        Api.Simulation.SimChampions.Liste.Select(c => new ChampionDd(c, c, Array.Empty<string>())).ToList());
    Dictionary<string, ChampionDd> _parId = new();
    Task? _chargement;

    public DataDragon()
    {
        // le cache d'abord : l'affichage ne « pop » plus à chaque démarrage
        try
        {
            // Count > 0 keeps the seed when the cache file is empty.
            if (File.Exists(Cache)
                && JsonSerializer.Deserialize<Contenu>(File.ReadAllText(Cache)) is { Champions.Count: > 0 } c)
                _contenu = c;
        }
        catch (Exception e) when (e is JsonException or IOException) { }
        // This is needed even without a cache, so that Nom works on the seed.
        Indexer();
    }

    public string Version => _contenu.Version;
    public IReadOnlyList<ChampionDd> Champions => _contenu.Champions;

    /// <summary>
    /// An unknown id is returned as is; a null id gives "".
    /// </summary>
    public string Nom(string? id) => id is not null && _parId.TryGetValue(id, out var c) ? c.Nom : id ?? "";

    /// <summary>Portrait officiel du champion (carré).</summary>
    public string ImageChampion(string id) => $"{Cdn}/cdn/{Version}/img/champion/{id}.png";

    /// <summary>Grande illustration (splash art) du skin indiqué.</summary>
    public static string Illustration(string id, int skin = 0) => $"{Cdn}/cdn/img/champion/splash/{id}_{skin}.jpg";

    /// <summary>Icône de profil (niveau d'invocateur).</summary>
    public string ImageIcone(int icone) => $"{Cdn}/cdn/{Version}/img/profileicon/{icone}.png";

    /// <summary>Icône d'un objet.</summary>
    public string ImageObjet(int objet) => $"{Cdn}/cdn/{Version}/img/item/{objet}.png";

    /// <summary>Charge la liste du patch en cours ; sans réseau, la liste précédente reste affichée.</summary>
    public Task ChargerAsync() => _chargement ??= ChargerInterneAsync();

    async Task ChargerInterneAsync()
    {
        try
        {
            using var delai = ReseauBriberix.Delai(TimeSpan.FromSeconds(15));
            var http = ReseauBriberix.Client;
            var versions = JsonNode.Parse(await http.GetStringAsync(
                "https://ddragon.leagueoflegends.com/api/versions.json", delai.Token))?.AsArray();
            // Stop when the remote version is unknown, or when it matches and the list is larger
            // than the simulation seed. A list only the seed's size is still the placeholder, so
            // it gets downloaded again.
            if ((string?)versions?.FirstOrDefault() is not string version
                || version == _contenu.Version && _contenu.Champions.Count > Api.Simulation.SimChampions.Liste.Length)
                return;

            var data = JsonNode.Parse(await http.GetStringAsync(
                $"https://ddragon.leagueoflegends.com/cdn/{version}/data/fr_FR/champion.json", delai.Token))?["data"]?.AsObject()
                ?? [];
            var champions = data
                .Select(p => new ChampionDd(p.Key, (string?)p.Value?["name"] ?? p.Key,
                    p.Value?["tags"]?.AsArray().Select(t => (string?)t ?? "").ToList() ?? []))
                .OrderBy(c => c.Nom, StringComparer.Create(new CultureInfo("fr-CA"), true)).ToList();
            // An empty list would wipe the display, so the previous list is kept.
            if (champions.Count == 0) return;

            _contenu = new(version, champions);
            Indexer();
            Directory.CreateDirectory(Parametres.DossierDonnees);
            // Memory is updated first; if the write fails, only the next start loses the new list.
            await File.WriteAllTextAsync(Cache, JsonSerializer.Serialize(_contenu));
        }
        catch (Exception e) when (e is HttpRequestException or TaskCanceledException or JsonException or IOException) { }
    }

    /// <summary>
    /// ToDictionary throws on a duplicate Id.
    /// </summary>
    void Indexer() => _parId = _contenu.Champions.ToDictionary(c => c.Id);

    /// <summary>
    /// Les skins du champion, dans la langue de l'interface. Les variantes liées à une
    /// quête (skins par tiers) prennent leurs visuels de la base communautaire
    /// Community Dragon. Sans réseau, le skin classique seul.
    /// </summary>
    public Task<IReadOnlyList<SkinDd>> SkinsAsync(string champion)
    {
        lock (_skins)
        {
            // Skin names are localized, so the language is part of the key.
            var cle = T.Langue + ":" + champion;
            // Only a faulted task is replaced. A fallback list with only the classic skin stays
            // cached for this language.
            if (!_skins.TryGetValue(cle, out var t) || t.IsFaulted)
                _skins[cle] = t = LireSkinsAsync(champion);
            return t;
        }
    }
    readonly Dictionary<string, Task<IReadOnlyList<SkinDd>>> _skins = [];

    static readonly string CacheSkins = Path.Combine(Parametres.DossierDonnees, "skins-cdragon.json");
    const string CDragon = "https://raw.communitydragon.org/latest/plugins/rcp-be-lol-game-data/global/default/";

    /// <summary>Chemin Community Dragon ⇒ adresse du CDN, sans le préfixe <c>/lol-game-data/assets/</c>.</summary>
    static string CheminCd(string chemin) =>
        CDragon + Regex.Replace(chemin, "^/lol-game-data/assets/", "", RegexOptions.IgnoreCase).ToLowerInvariant();

    /// <summary>
    /// One shared task serves all champions. An empty result is kept for the life of the instance.
    /// </summary>
    private Task<Dictionary<long, SkinCd>> SkinsCdAsync() => _skinsCd ??= LireSkinsCdAsync();
    Task<Dictionary<long, SkinCd>>? _skinsCd;

    async Task<Dictionary<long, SkinCd>> LireSkinsCdAsync()
    {
        // un jour max : un patch apporte des skins
        Dictionary<long, SkinCd>? cache = null;
        try
        {
            // The assignment keeps the cache even when it is over a day old. If the download
            // fails, it is still returned at the end as the stale fallback.
            if (File.Exists(CacheSkins)
                && (cache = JsonSerializer.Deserialize<Dictionary<long, SkinCd>>(await File.ReadAllTextAsync(CacheSkins))) is { Count: > 0 }
                && DateTime.UtcNow - File.GetLastWriteTimeUtc(CacheSkins) < TimeSpan.FromDays(1))
                return cache;
        }
        catch (Exception e) when (e is JsonException or IOException) { }

        // plus long qu'une requête ordinaire, et facultatif
        try
        {
            using var du = ReseauBriberix.Delai(TimeSpan.FromSeconds(60));
            using var flux = await ReseauBriberix.Client.GetStreamAsync(CDragon + "v1/skins.json", du.Token);
            var json = await JsonNode.ParseAsync(flux, cancellationToken: du.Token);
            var skins = new Dictionary<long, SkinCd>();
            foreach (var (_, item) in json?.AsObject() ?? [])
            {
                AjouterSkin(item);
                // The parent is looked up only after AjouterSkin(item) has stored it, so its tier
                // variants can inherit its missing visuals. Swapping these two lines would leave
                // every parent null.
                var parent = long.TryParse(item?["id"]?.ToString(), out var id) ? skins.GetValueOrDefault(id) : null;
                foreach (var tier in item?["questSkinInfo"]?["tiers"]?.AsArray() ?? [])
                    AjouterSkin(tier, parent);
            }
            // An empty result is never written, so the previous cache file survives.
            if (skins.Count > 0)
            {
                Directory.CreateDirectory(Parametres.DossierDonnees);
                await File.WriteAllTextAsync(CacheSkins, JsonSerializer.Serialize(skins));
                try { File.Delete(Path.Combine(Parametres.DossierDonnees, "illustrations-animees.json")); }
                catch (IOException) { }  // le cache périmé de la V1 — déjà absent le plus souvent
                return skins;
            }

            // [_, ..] rejects empty strings, so an empty path falls back to the parent or to null.
            static string? Chemin(JsonNode? x, string nom) => (string?)x?[nom] is [_, ..] v ? CheminCd(v) : null;

            // parent : skin parent pour les variantes, dont elles reprennent les visuels manquants
            void AjouterSkin(JsonNode? x, SkinCd? parent = null)
            {
                if (!long.TryParse(x?["id"]?.ToString(), out var id)) return;
                skins[id] = new(
                    // le portrait de l'écran de chargement, jamais rogné en bandeau
                    Chemin(x, "loadScreenPath") ?? parent?.Chargement,
                    Chemin(x, "uncenteredSplashPath") ?? Chemin(x, "splashPath") ?? parent?.Illustration,
                    // la vidéo animée du splash, si elle existe
                    Chemin(x, "splashVideoPath") ?? Chemin(x, "collectionSplashVideoPath"));
            }
        }
        catch (Exception e) when (e is HttpRequestException or TaskCanceledException or JsonException or IOException) { }
        // This covers a failed download or an empty result: the older file, if any was read, or
        // else an empty dictionary.
        return cache ?? [];
    }

    async Task<IReadOnlyList<SkinDd>> LireSkinsAsync(string champion)
    {
        // les noms de skins suivent la <b>langue de l'interface</b>
        var langue = T.EnAnglais ? "en_US" : "fr_FR";
        try
        {
            using var delai = ReseauBriberix.Delai(TimeSpan.FromSeconds(15));
            var reponse = JsonNode.Parse(await ReseauBriberix.Client.GetStringAsync(
                $"{Cdn}/cdn/{Version}/data/{langue}/champion/{Uri.EscapeDataString(champion)}.json", delai.Token));
            // The champion must be the exact Data Dragon id, since it indexes "data" directly.
            var data = reponse?["data"]?[champion];
            // sans cette clé, pas le moyen d'apparier les deux sources : on s'en tient au simple
            if (!long.TryParse((string?)data?["key"], out var cle))
                return [Classique(champion)];
            var cd = await SkinsCdAsync();

            var skins = data?["skins"]?.AsArray() ?? [];
            return skins
                .OfType<JsonNode>().Select(s => (Num: (int?)s["num"] ?? 0, Nom: (string?)s["name"] ?? "", Tier: s["parentSkin"] != null))
                .Select(s => (s.Num, s.Nom, Tier: s.Tier, Cd: cd.GetValueOrDefault(cle * 1000 + s.Num)))
                // les variantes de tiers ne restent que si Community Dragon en a la vidéo
                .Where(s => !s.Tier || s.Cd?.Video != null)
                .Select(s => new SkinDd(s.Num, s.Num == 0 ? T.X("Classique") : s.Nom,
                    // le portrait de l'écran de chargement uniquement — jamais la
                    // grande illustration rognée, qui tronquerait le personnage
                    s.Tier ? s.Cd?.Chargement ?? $"{Cdn}/cdn/img/champion/loading/{Uri.EscapeDataString(champion)}_{s.Num}.jpg"
                    : $"https://ddragon.leagueoflegends.com/cdn/img/champion/loading/{Uri.EscapeDataString(champion)}_{s.Num}.jpg",
                    s.Cd?.Video,
                    // l'illustration Community Dragon des variantes, sinon le splash du skin
                    (s.Tier ? s.Cd?.Illustration : null) ?? Illustration(champion, s.Num)))
                .ToList();
        }
        catch (Exception e) when (e is HttpRequestException or TaskCanceledException or JsonException)
        {
            return [Classique(champion)];
        }
    }

    SkinDd Classique(string champion) => new(0, T.X("Classique"),
        $"https://ddragon.leagueoflegends.com/cdn/img/champion/loading/{Uri.EscapeDataString(champion)}_0.jpg",
        null, Illustration(champion));

    /// <summary>
    /// La bannière de l'écran de chargement du champion jouable : splash animé du
    /// skin en jeu s'il existe, sinon la grande illustration classique du skin.
    /// Jamais le portrait de chargement comme recours : il rogne le personnage en
    /// bandeau large (le bloc central des bannières est étiré).
    /// </summary>
    public async Task<(string Image, string? Video)> BanniereSkinAsync(string champion, int skin)
    {
        // This never throws on network errors, since LireSkinsAsync falls back to the classic
        // skin.
        var ref_ = (await SkinsAsync(champion)).FirstOrDefault(x => x.Num == skin);
        // l'illustration en jeu fournie par les skins ; le splash classique si le skin reste inconnu
        return ref_ is not null ? (ref_.Illustration, ref_.Video) : (Illustration(champion, skin), null);
    }
}
