using System.Globalization;
using System.Web;
using garnevan.sydario.com.Components.Grimoire;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using garnevan.sydario.com.Services;
using garnevan.sydario.com.Services.Api;
using static garnevan.sydario.com.Services.ModelesIronman;

namespace garnevan.sydario.com.Components.Pages;

public partial class Ironman
{
    /// <summary>
    /// A format from a link or a model must be one of these.
    /// </summary>
    private static readonly string[] Formats = ["1v1", "2v2", "3v3", "4v4", "5v5"];
    private static readonly string[] Divisions = ["IV", "III", "II", "I"];

    /// <summary>Paliers de classement, du fer au challenger : valeur et nom affiché.
    /// Maître et plus n'ont pas de divisions.</summary>
    private static (string Valeur, string Nom)[] Paliers => [
        ("", "—"), ("IRON", T.X("Fer")), ("BRONZE", T.X("Bronze")), ("SILVER", T.X("Argent")),
        ("GOLD", T.X("Or")), ("PLATINUM", T.X("Platine")), ("EMERALD", T.X("Émeraude")), ("DIAMOND", T.X("Diamant")),
        ("MASTER", T.X("Maître")), ("GRANDMASTER", T.X("Grand Maître")), ("CHALLENGER", T.X("Challenger")),
    ];

    /// <summary>Nom d'un palier, d'une valeur stockée ("MASTER").</summary>
    public static string NomPalier(string? cle) => Paliers.FirstOrDefault(x => x.Valeur == cle).Nom ?? cle ?? "";

    /// <summary>Les paliers, sans divisions, comme options d'une liste.</summary>
    private RenderFragment OptionsPaliers => b =>
    {
        // The "" entry comes first, shown as "—". Paliers is a property, so each use rebuilds the
        // array and calls T.X again.
        var i = 0;
        foreach (var (valeur, nom) in Paliers)
        {
            b.OpenElement(i++, "option"); b.AddAttribute(i++, "value", valeur); b.AddContent(i++, nom); b.CloseElement();
        }
    };

    // ---- états ----
    private IReadOnlyList<IronmanResume> _liste = [];
    private string _onglet = "a-venir";

    // ---- filtre d'onglet (forme + carte) ----
    /// <summary>Forme affichée par l'onglet (défaut 1v1) — indépendante de la forme du formulaire de
    /// création.</summary>
    private string _formatLadder = "1v1";
    /// <summary>Saison : "faille" ou "aram", utilisé par l'onglet saison et le ladder.</summary>
    private string _carteClassement = "faille";
    /// <summary>"libre" ou "officiel" : le type de compétition qui entre au classement.</summary>
    private string _typeClassement = "officiel";
    /// <summary>"province" ou "etat" : l'onglet Régions classe les provinces du Canada ou les États des É.-U.</summary>
    private string _modeRegions = "province";
    private IReadOnlyList<LigneRegionIronman> _regions = [];
    private SaisonIronman? _saison;
    private bool _bientot;
    private IReadOnlyList<LigneLadderIronman> _ladder = [];

    private async Task ChoisirFiltre(string carte, string type)
    {
        _carteClassement = carte;
        _typeClassement = type;
        await RechargerAsync();
    }

    private async Task ChoisirRegions(string mode)
    {
        _modeRegions = mode;
        await RechargerAsync();
    }

    private string _nom = "";
    private string _format = "1v1";
    private string _carte = "faille";
    private bool _statsPerso;
    private DateTime? _debut = SamediProchain();
    private int _places = 64;
    private string _regional = "";
    private bool _crabe, _dragon, _heraut, _baron, _ongletLu;

    /// <summary>La prochaine fin de semaine : le samedi le plus proche, à 10 h (heure d'ici).</summary>
    private static DateTime SamediProchain()
    {
        // The search starts from tomorrow, so on a Saturday this gives the following Saturday,
        // seven days later. On a Friday it gives the next day. DateTime.Today is local, so 10 h is
        // local time.
        var j = DateTime.Today.AddDays(1);
        while (j.DayOfWeek != DayOfWeek.Saturday) j = j.AddDays(1);
        return j.AddHours(10);
    }
    private string _series = "bo1";
    private string _deuxieme = "skin";
    private string _eloMin = "", _eloMax = "";
    private bool _voieMilieu = true; // faille : voie du milieu seulement
    private bool _banAleatoire = true; // ARAM : 5 bans tirés au hasard
    private string _depart = ""; // ex. "Doran seulement" : texte libre
    private string _texte = "";
    private int? _tempsLimite;
    private string _auTemps = "or";
    private string _prix = "";
    private readonly List<CategorieSaisie> _categories = [];
    private string _region = "tous";
    private bool _brules = true; // vrai Iron Man : les champions jouées sont brûlés pour tout le tournoi
    private IReadOnlyList<SerieIronman> _listeSeries = [];

    // détail d'une série
    private SerieIronman? _serie;
    private bool _finale;
    private bool _annonceDiscord = true;
    private bool _refuserNonClasses = true;
    private string _billetsA = "";
    private string _intro = "";
    private string _introVideo = "";
    private string _cadeau = "";
    private long _donOrganisme;
    /// <summary>
    /// ReglesDuFormulaire holds this to 1..25; 5 is also what AppliquerModele restores without a
    /// donation.
    /// </summary>
    private int _donPct = 5;
    private IReadOnlyList<Organisme> _organismes = [];
    private FichierImage? _banniere;
    private CatalogueIronman? _catalogue;
    private string _catalogueCarte = "";

    // modèles : des réglages à soi, enregistrés sur ce PC
    private List<Modele> _modeles = ModelesIronman.Lire();
    private string _modeleChoisi = "";
    private string _nomModele = "";

    // catalogue
    private HashSet<string> _championsBannis = [];
    private HashSet<string> _championsPermis = [];
    private HashSet<string> _objetsBannis = [];
    private HashSet<string> _miroir = [];
    /// <summary>
    /// 1350 is also the value AppliquerModele uses when a model has none.
    /// </summary>
    private int _skinRp = 1350;

    // ---------- chargement ----------

    protected override async Task ChargerAsync()
    {
        // This is reset on every load, so a "bientot" from one tab does not stay after switching.
        // That includes "equipes", which returns early.
        _bientot = false;

        // Préremplissage par les paramètres du lien, à l'arrivée seulement :
        // ensuite les réglages ne reviennent plus en arrière.
        if (!_ongletLu)
        {
            // This is set before reading, so a later reload never reapplies the link's values over
            // what was chosen since.
            _ongletLu = true;
            var q = HttpUtility.ParseQueryString(new Uri(Nav.Uri).Query);
            // Each value is kept only if the form knows it. An unknown onglet, format or carte is
            // ignored and the default stays.
            if (q["onglet"] is { Length: > 0 } o && Onglets.Any(x => x.Valeur == o)) _onglet = o;
            if (q["nom"] is { Length: > 0 } n) _nom = n;
            if (q["format"] is { Length: > 0 } f && Formats.Contains(f)) _format = f;
            if (q["carte"] is "faille" or "aram") _carte = q["carte"]!;
            // The invariant culture lets a link read the same in every browser language. An
            // unreadable date keeps the SamediProchain default.
            if (DateTime.TryParse(q["debut"], CultureInfo.InvariantCulture, DateTimeStyles.None, out var d))
                _debut = d;
        }

        try
        {
            if (_onglet == "ladder")
                _ladder = await Api.LadderIronmanAsync(_formatLadder, _carteClassement, _typeClassement);
            else if (_onglet == "saison")
                _saison = await Api.SaisonIronmanAsync(_formatLadder, _carteClassement, _typeClassement, null, null, 64);
            else if (_onglet == "regions")
                _regions = await Api.ClassementRegionsIronmanAsync(_modeRegions);
            else if (_onglet == "equipes")
                return; // la grille charge ses propres données, à côté
            else if (_onglet == "series")
                _listeSeries = (await Api.SeriesIronmanAsync()).Series;
            else if (_onglet != "creer")
                _liste = await Api.IronmansAsync(_onglet);
            else
                await LireCatalogue(); // l'onglet Créer : le catalogue charge d'avance
        }
        catch (ApiErreur erreur) when (erreur.Code == "bientot")
        {
            // Only the "bientot" code is absorbed; any other ApiErreur leaves this method.
            _bientot = true;
        }
    }

    /// <summary>Ouvre une série (ses détails et son classement).</summary>
    private async Task OuvrirSerie(long id)
        => await Agir(async () => { _serie = await Api.SerieIronmanAsync(id); });

    /// <summary>Change d'onglet (saison, liste, créer) et recharge.</summary>
    private async Task ChoisirOnglet(string onglet)
    {
        _onglet = onglet;
        await RechargerAsync();
    }

    private async Task ChoisirFormat(string f)
    {
        _formatLadder = f;
        await RechargerAsync();
    }

    private async Task Creer()
    {
        var regles = ReglesDuFormulaire();
        // _debut must be set before Creer, because .Value throws on null. The date goes out as
        // local time, without offset or seconds. Places are held to 2..256: 0 becomes 2 and 300
        // becomes 256.
        var nouvelle = new NouvelIronman(_nom.Trim(), _format, _carte,
            _debut!.Value.ToString("yyyy-MM-ddTHH:mm"),
            Math.Clamp(_places, MinimumPlaces(_format), 256),
            regles, _statsPerso);

        IronmanCree? cree = null;
        // Agir returns whether the call succeeded; cree is set inside the lambda.
        var ok = await Agir(async () => { cree = await Api.CreerIronmanAsync(nouvelle); },
            T.X("Compétition créée."));
        // Un refus est gardé au journal, avec son code.
        if (!ok && Erreur is { Length: > 0 } erreurCreation)
            Services.Journal.Noter(new InvalidOperationException("Création Ironman refusée (" + CodeErreur + ") : " + erreurCreation),
                nameof(Ironman));
        // The banner needs the id, so it is sent only after creation returned one. Navigation
        // happens whether the banner upload succeeded or not.
        if (ok && cree is { Id: > 0 } c)
        {
            // La bannière part tout de suite. Un échec d'envoi ne perd pas la compétition :
            // elle est créée, et la fiche le dit.
            if (_banniere is { } b) await Agir(() => Api.EnvoyerBanniereIronmanAsync(c.Id, b));
            Nav.NavigateTo($"ironman/{c.Id}");
        }
    }

    /// <summary>Les règles du formulaire, telles que le serveur les attend.</summary>
    private ReglesIronman ReglesDuFormulaire()
    {
        // ARAM forces bo1 whatever _series holds, unless _vrai is on.
        var series = SeriesBo1Imposees ? "bo1" : _series;
        // An empty choice is sent as null rather than "".
        var regional = _regional.Length > 0 ? _regional : null;
        // Banned objects are ids typed as text: "abc" or "0" is dropped. A time limit of null or 0
        // sends neither TempsLimiteMin nor AuTemps. Cents turns LirePrix's -1 into null, so an
        // unreadable price is sent as no price, and PrixIllisible is what reveals it.
        return new ReglesIronman(
            VoieMilieu: _carte == "faille" ? _voieMilieu : null,
            ChampionsBannis: [.. _championsBannis],
            ObjetsBannis: [.. _objetsBannis.Select(x => int.TryParse(x, out var n) ? n : 0).Where(n => n > 0)],
            null,
            TempsLimiteMin: _tempsLimite > 0 ? _tempsLimite : null,
            AuTemps: _tempsLimite > 0 ? _auTemps : null,
            Depart: string.IsNullOrWhiteSpace(_depart) ? null : _depart.Trim(),
            Texte: string.IsNullOrWhiteSpace(_texte) ? null : _texte.Trim(),
            ChampionsBrules: _brules,
            Series: series,
            DeuxiemePlace: _deuxieme,
            null,
            EloMin: _categories.Count == 0 && _eloMin.Length > 0 ? _eloMin : null, // les catégories limitent les rangs
            EloMax: _categories.Count == 0 && _eloMax.Length > 0 ? _eloMax : null,
            // Crabe, Dragon, Héraut, Baron : sur la Faille seulement.
            Crabe: _carte == "faille" ? _crabe : null,
            Dragon: _carte == "faille" ? _dragon : null,
            Heraut: _carte == "faille" ? _heraut : null,
            Baron: _carte == "faille" ? _baron : null,
            _miroir.Count > 0 ? "miroir" : "libre",
            Region: _region,
            null,
            ChampionsPermis: _championsPermis.Count > 0 ? [.. _championsPermis] : null,
            ChampionMiroir: _miroir.FirstOrDefault(),
            BanAleatoire: _banAleatoire,
            null,
            SkinValeurRp: _deuxieme is "skin" or "cash-skin" ? _skinRp : null,
            Preset: _vrai ? "vrai" : null,
            Regional: regional,
            Categories: _categories.Where(c => c.Nom.Trim().Length > 0).Select(c => new CategorieIronman(
                        c.Nom.Trim(),
                        c.De.Length > 0 ? c.De : null, c.A.Length > 0 ? c.A : null,
                        null, null,
                        PrixCents: Cents(LirePrix(c.Prix)),
                        null, null)).ToList() is { Count: > 0 } cats ? cats : null,
            Finale: _finale ? new FinaleIronman((_debut ?? DateTime.Today).Year, 64) : null,
            PrixCents: Cents(LirePrix(_prix)),
            Intro: string.IsNullOrWhiteSpace(_intro) ? null : _intro.Trim(),
            IntroVideo: string.IsNullOrWhiteSpace(_introVideo) ? null : _introVideo.Trim(),
            CadeauOrganisateur: string.IsNullOrWhiteSpace(_cadeau) ? null : _cadeau.Trim(),
            Don: _donOrganisme > 0 ? new DonIronman(_donOrganisme, Math.Clamp(_donPct, 1, 25), null) : null,
            // Les billets offerts, seulement si le compte le permet.
            BilletsOffertsA: Options.BilletNominatif && PersonnesInvitees is { Count: > 0 }
                ? PersonnesInvitees : null,
            AnnonceDiscord: _annonceDiscord,
            RefuserNonClasses: _refuserNonClasses);
    }

    /// <summary>Les options du compte, qui disent quelles cases dessiner.</summary>
    private OptionsIronman Options => _catalogue?.Options ?? new OptionsIronman(false, false);

    /// <summary>Un montant en cents, écrit en dollars.</summary>
    private static string Argent(int cents) => (cents / 100.0m).ToString("N2") + " $";

    /// <summary>
    /// Names are split on a newline, comma or semicolon and trimmed. Names differing only in case
    /// count once, and at most 50 are sent.
    /// </summary>
    private List<string> PersonnesInvitees => [.. _billetsA
        .Split(['\n', ',', ';'], StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries)
        .Distinct(StringComparer.OrdinalIgnoreCase).Take(50)];

    /// <summary>Bo1 partout à l'ARAM, sauf en vrai de vrai.</summary>
    private bool SeriesBo1Imposees => _carte == "aram" && !_vrai;

    /// <summary>Les réglages tels que le formulaire les tient aujourd'hui, pour un modèle.</summary>
    private Modele ModeleDuFormulaire(string nom)
        => new(nom, _format, _carte, _places, _statsPerso,
            // Les billets nommés sont de cette compétition-là, pas d'un modèle.
            ReglesDuFormulaire() with { BilletsOffertsA = null }, 1);

    private void EnregistrerModele()
    {
        var nom = _nomModele.Trim();
        try
        {
            ModelesIronman.Enregistrer(ModeleDuFormulaire(nom));
            // The list is reread from disk after saving, so the choice shows what was written.
            var modeles = ModelesIronman.Lire();
            (_modeles, _modeleChoisi, _nomModele, Info) =
                (modeles, nom, "", T.F("Modèle « {0} » enregistré sur ce PC.", nom));
        }
        catch (Exception e) when (e is IOException or UnauthorizedAccessException)
        {
            Services.Journal.Noter(e, "Modèles Ironman : écriture");
            Erreur = T.X("Le modèle n'a pas pu être enregistré.");
        }
    }

    /// <summary>Remplit le formulaire avec le modèle choisi : le nom et la date restent à l'écran.</summary>
    private async Task ChargerModele()
    {
        // With no match, for instance when nothing is chosen, nothing happens.
        if (_modeles.FirstOrDefault(x => x.Nom == _modeleChoisi) is not { } m) return;
        AppliquerModele(m);
        // The model may change the map, so the catalogue is reread.
        await LireCatalogue();
        Info = T.F("Formulaire rempli avec « {0} ». Choisis le nom et la date, puis crée.", m.Nom);
    }

    private void ExporterModele()
    {
        if (_modeles.FirstOrDefault(x => x.Nom == _modeleChoisi) is not { } m) return;
        try { Info = T.F("Modèle exporté : {0}", ModelesIronman.Exporter(m)); }
        catch (Exception e) when (e is IOException or UnauthorizedAccessException)
        {
            Services.Journal.Noter(e, "Modèles Ironman : export");
            Erreur = T.X("Le modèle n'a pas pu être exporté.");
        }
    }

    private void SupprimerModele()
    {
        // The selection is cleared, since the model it named is gone.
        ModelesIronman.Supprimer(_modeleChoisi);
        (_modeles, _modeleChoisi) = (ModelesIronman.Lire(), "");
    }

    /// <summary>Importe un modèle d'un fichier .json : l'importé remplace l'enregistré du même nom.</summary>
    private async Task ImporterModele(InputFileChangeEventArgs e)
    {
        // This is checked first to give a message, since OpenReadStream with the same cap would
        // throw on a larger file. The cap is 262,144 bytes.
        if (e.File.Size > 256 * 1024) { Erreur = T.X("Fichier trop lourd pour un modèle."); return; }
        using var lecteur = new StreamReader(e.File.OpenReadStream(256 * 1024));
        var importes = ModelesIronman.Importer(await lecteur.ReadToEndAsync());
        if (importes is null)
        {
            Erreur = T.X("Ce fichier n'est pas un modèle Ironman.");
            return;
        }
        try { foreach (var m in importes) ModelesIronman.Enregistrer(m); }
        catch (Exception x) when (x is IOException or UnauthorizedAccessException)
        {
            Services.Journal.Noter(x, "Modèles Ironman : import");
            // La copie locale a échoué, mais les réglages du modèle peuvent quand même
            // remplir le formulaire : c'est à l'écran seulement.
        }
        (_modeles, _modeleChoisi) = (ModelesIronman.Lire(), importes[0].Nom);
        // The first imported model fills the form even if saving it to disk failed.
        AppliquerModele(importes[0]);
        await LireCatalogue();
        Info = T.F("Modèle « {0} » importé. Choisis le nom et la date, puis crée.", importes[0].Nom);
    }

    /// <summary>Applique un modèle au formulaire : tout sauf le nom et la date.</summary>
    private void AppliquerModele(Modele m)
    {
        var r = m.Regles;
        // Un modèle vient d'un fichier : le format et les places sont vérifiés avant l'affichage.
        var format = Formats.Contains(m.Format) ? m.Format : "1v1";
        // A file may hold any number: 0 becomes 2 and 1000 becomes 256. A format not in Formats
        // falls back to "1v1".
        var places = Math.Clamp(m.Places, 2, 256); // la limite que fait le serveur
        (_format, _carte, _places, _statsPerso) = (format, m.Carte, places, m.StatsPerso);
        // _vrai is set directly, not through VraiIronman, so burned champions, the lane and the
        // four objectives keep the model's values instead of being forced.
        _vrai = r.Preset == "vrai";
        // This reads _carte, so it must stay after the tuple that sets _carte from the model. With
        // no saved value, the middle lane is on for "faille" and off otherwise.
        _voieMilieu = r.VoieMilieu ?? _carte == "faille";
        _championsBannis = [.. r.ChampionsBannis ?? []];
        _objetsBannis = [.. (r.ObjetsBannis ?? []).Select(x => x.ToString())];
        _championsPermis = [.. r.ChampionsPermis ?? []];
        _miroir = r.ChampionMiroir is { Length: > 0 } combat ? [combat] : [];
        // A missing value means off here, while a fresh form starts with random bans on.
        _banAleatoire = r.BanAleatoire ?? false;
        _deuxieme = r.DeuxiemePlace ?? "skin";
        (_skinRp, _regional, _finale) = (r.SkinValeurRp ?? 1350, r.Regional ?? "", r.Finale is not null);
        // Comme le serveur, ce sont les catégories qui limitent les rangs.
        _categories.Clear();
        // Existing categories are replaced, not merged.
        foreach (var c in r.Categories ?? [])
            _categories.Add(new CategorieSaisie { Nom = c.Nom, De = c.EloMin ?? "", A = c.EloMax ?? "", Prix = TextePrix(c.PrixCents) });
        _tempsLimite = r.TempsLimiteMin;
        (_auTemps, _depart, _texte) = (r.AuTemps ?? "or", r.Depart ?? "", r.Texte ?? "");
        (_brules, _series) = (r.ChampionsBrules ?? true, r.Series ?? "bo1");
        // Rank limits are restored even when the model has categories; ReglesDuFormulaire ignores
        // them in that case.
        var (eloMin, eloMax) = (r.EloMin ?? "", r.EloMax ?? "");
        (_eloMin, _eloMax) = (eloMin, eloMax);
        var (crabeCoche, dragonCoche, heraultCoche, baronCoche) = (r.Crabe == true, r.Dragon == true, r.Heraut == true, r.Baron == true);
        (_crabe, _dragon, _heraut, _baron) = (crabeCoche, dragonCoche, heraultCoche, baronCoche);
        _region = r.Region ?? "tous";
        _refuserNonClasses = r.RefuserNonClasses ?? true;
        _annonceDiscord = r.AnnonceDiscord ?? true;
        _prix = TextePrix(r.PrixCents);
        (_intro, _introVideo, _cadeau) = (r.Intro ?? "", r.IntroVideo ?? "", r.CadeauOrganisateur ?? "");
        // Without a donation the pair returns to 0 and 5 %, so the previous form's donation does
        // not carry over.
        if (r.Don is { } don) (_donOrganisme, _donPct) = (don.Organisme, don.Pct);
        else (_donOrganisme, _donPct) = (0, 5);
    }

    /// <summary>"25", "2.5" ou "" (sans prix) en texte, pour la case du prix.</summary>
    private static string TextePrix(int? cents)
        => cents is { } c ? ((decimal)c / 100).ToString("0.00", CultureInfo.CurrentCulture) : "";

    /// <summary>Le catalogue de la carte choisie, relu seulement si la carte a changé.</summary>
    private async Task LireCatalogue()
    {
        // The cache key is the map. A failed load leaves _catalogueCarte unchanged, so the next
        // call tries again.
        if (_catalogueCarte == _carte && _catalogue is not null) return;
        try
        {
            _catalogue = await Api.CatalogueIronmanAsync(_carte);
            _catalogueCarte = _carte;
        }
        catch (ApiErreur) { _catalogue = null; } // le serveur valide
        // Les organismes s'affichent dès la création : ils viennent de Soutenir.
        if (_organismes.Count == 0)
        {
            // The list is loaded once. An empty list or a failure means another try on the next
            // call.
            try { _organismes = (await Api.SoutenirAsync()).Organismes; }
            catch (ApiErreur) { /* la liste ne charge pas : la compétition se crée sans don */ }
        }
    }

    /// <summary>Changer de carte change les objets qu'on peut voir : la liste se relit.</summary>
    private async Task ChangerCarte(ChangeEventArgs e)
    {
        // A null value falls back to "faille". Champion bans and permits are kept; only objects
        // depend on the map.
        _carte = e.Value?.ToString() ?? "faille";
        // Un bannissement d'objet d'une autre carte n'a pas de sens.
        _objetsBannis = [];
        await LireCatalogue();
    }

    /// <summary>Les champions du catalogue, pour la grille de cases à cocher.</summary>
    private static IReadOnlyList<GrilleImages.Element> Champions(CatalogueIronman c)
        => c.Champions.Select(x => new GrilleImages.Element(x.Id, x.Nom, x.Image)).ToList();

    /// <summary>Les objets du catalogue de la carte choisie.</summary>
    private static IReadOnlyList<GrilleImages.Element> Objets(CatalogueIronman c)
        => c.Objets.Select(x => new GrilleImages.Element(x.Id.ToString(), x.Nom, x.Image)).ToList();

    /// <summary>La bannière choisie dans le navigateur : image (15 Mo au plus) ou vidéo (60 Mo au plus).</summary>
    private async Task ChoisirBanniere(InputFileChangeEventArgs e)
    {
        // The type comes from the browser's ContentType. The limit is 60 MiB (62,914,560 bytes)
        // for a video and 15 MiB (15,728,640 bytes) for anything else.
        var video = e.File.ContentType.StartsWith("video/", StringComparison.Ordinal);
        var limite = (video ? 60 : 15) * 1024L * 1024L;
        if (e.File.Size > limite)
        {
            Erreur = video ? T.X("Vidéo trop lourde : 60 Mo au plus.") : T.X("Image trop lourde : 15 Mo au plus.");
            return;
        }
        using var memoire = new MemoryStream();
        // The same limit goes to OpenReadStream, which throws past it. The whole file is held in
        // memory until it is sent.
        await e.File.OpenReadStream(limite).CopyToAsync(memoire);
        _banniere = new FichierImage("banniere", e.File.Name, memoire.ToArray());
    }

    /// <summary>Le nombre de places le plus petit accepté, quel que soit le format.</summary>
    private static int MinimumPlaces(string format) => 2; // le serveur : 2 au moins

    /// <summary>Coche ou décoche le préréglage vrai de vrai, et ajuste les paires qui l'accompagnent :
    /// le vrai de vrai impose « pas deux fois le même champion », la voie du milieu, et lève les
    /// quatre objectifs, quel que soit ce qui était coché avant.</summary>
    private void VraiIronman(bool oui)
    {
        _vrai = oui;
        // Unchecking changes nothing else; the paired settings stay as last set.
        if (!oui) return;
        _brules = true;
        _voieMilieu = true;
        (_crabe, _dragon, _heraut, _baron) = (false, false, false, false);
    }

    private bool _vrai;

    /// <summary>« 25 », « 2,50 », « 2.50 $ », "" (pas de prix) → le montant, ou -1 si le texte n'est pas un prix.</summary>
    public static decimal? LirePrix(string? texte)
    {
        var normalise = (texte ?? "").Replace("$", "").Replace(" ", "").Replace("\u00A0", "").Trim();
        if (normalise.Length == 0) return null; // pas de prix propre : le prix de la compétition vaut
        // The comma becomes a point and the invariant culture is used, so "2,50 $" and "2.50" both
        // give 2.50. Only 1 to 100 with at most two decimals pass. "0.5", "12.345", "150" and "-5"
        // all give -1, since AllowDecimalPoint admits no sign.
        return decimal.TryParse(normalise.Replace(',', '.'), NumberStyles.AllowDecimalPoint,
                   CultureInfo.InvariantCulture, out var d) && d is >= 1m and <= 100m
            && decimal.Round(d, 2) == d ? d : -1m; // -1 : rejet, l'écran le dit
    }

    /// <summary>Le texte signalé s'il ne se lit pas : le prix commun, puis celui
    /// de chaque catégorie.</summary>
    private string? PrixIllisible
        => new[] { _prix }.Concat(_categories.Select(c => c.Prix))
            .FirstOrDefault(p => LirePrix(p) is { } d && d < 0);

    /// <summary>En cents — ce que le serveur attend. Vide ou pas plus que zéro → null : pas de prix.</summary>
    private static int? Cents(decimal? dollars)
        => dollars is > 0 ? (int)Math.Round(dollars.Value * 100) : null;

    /// <summary>Une catégorie vide de la saisie du formulaire de création.</summary>
    private void AjouterCategorie() => _categories.Add(new());

    /// <summary>Les paliers, de Fer à Challenger, en une catégorie par palier.</summary>
    private void CategoriesTypes()
    {
        // Any categories typed so far are replaced. This gives eight: Fer to Diamant, each from "X
        // IV" to "X I" (e.g. "GOLD IV" to "GOLD I"), then Maître+ from MASTER to CHALLENGER. These
        // texts match the OptionsRangs values.
        _categories.Clear();
        foreach (var (valeur, nom) in Paliers.Where(x =>
                     x.Valeur is not ("" or "GRANDMASTER" or "CHALLENGER")))
            _categories.Add(new()
            {
                Nom = valeur is "MASTER" ? T.X("Maître+") : nom,
                De = valeur is "MASTER" ? "MASTER" : valeur + " IV",
                A = valeur is "MASTER" ? "CHALLENGER" : valeur + " I",
            });
    }

    /// <summary>Les options Rang permis : Fer à Diamant avec les quatre échelons de chaque
    /// division, puis Maître, Grand Maître et Challenger.</summary>
    private RenderFragment OptionsRangs => b =>
    {
        // There are 32 options: the empty one, seven tiers times four divisions, then MASTER,
        // GRANDMASTER and CHALLENGER.
        var i = 0;
        b.OpenElement(i++, "option");
        b.AddAttribute(i++, "value", ""); b.AddContent(i++, "—");
        b.CloseElement();
        foreach (var (valeur, nom) in Paliers.Where(x => x.Valeur.Length > 0))
        {
            if (valeur is "MASTER" or "GRANDMASTER" or "CHALLENGER")
            {
                b.OpenElement(i++, "option");
                b.AddAttribute(i++, "value", valeur); b.AddContent(i++, nom);
                b.CloseElement();
                continue;
            }

            // Divisions runs from IV to I, lowest first.
            foreach (var division in Divisions)
            {
                b.OpenElement(i++, "option");
                b.AddAttribute(i++, "value", valeur + " " + division); b.AddContent(i++, nom + " " + division);
                b.CloseElement();
            }
        }
    };

    /// <summary>
    /// Only commas split. Duplicates are compared with case, and at most 30 are kept.
    /// </summary>
    private static List<string> Liste(string s)
        => s.Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries)
            .Distinct().Take(30).ToList();

    /// <summary>Une catégorie par rang, telle que le formulaire la saisit.</summary>
    private sealed class CategorieSaisie
    {
        public string Nom = "";
        public string De = "";
        public string A = "";
        public string Prix = "";
    }
}
