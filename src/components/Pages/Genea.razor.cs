using System.Security.Cryptography;
using System.Text.Json;
using garnevan.sydario.com.Components.Grimoire;
using garnevan.sydario.com.Services;
using garnevan.sydario.com.Services.Api;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using Microsoft.Maui.Storage;

namespace garnevan.sydario.com.Components.Pages;

/// <summary>La généa-LoL. Changer le mode ou le sens et ajouter un bloc se font sur la carte elle-même,
/// sans recharger.</summary>
[Route("/genea")]
[Route("/genea/{Nom}")]
public partial class Genea : PageGrimoire, IAsyncDisposable
{
    [Parameter] public string? Nom { get; set; }
    private MonArbre? _moi;
    private GrapheArbre? _toile;
    private JsonElement _brut;
    private JsonElement? _partage;
    private ElementReference _hote;
    private ElementReference _hoteZoom;
    private ElementReference _hotePartage;
    private IJSObjectReference? _carte;
    private DotNetObjectReference<Genea>? _net;
    private bool _redessiner;
    private bool _zoomADessiner;
    private bool _partageADessiner;
    private bool _angles;
    private string? _choisi;
    private BlocCarte? _bloc;
    private (string Libelle, Func<Task> Action)? _confirmer;
    private (long Id, string Genre, bool Brouillon)? _ennemi;
    private List<JsonElement>? _historique;
    private CoffreArbre? _coffre;
    private bool _noteOuverte;
    private int _annee;
    private long _memePour;
    private const string PremierPas = "fm";
    private const string Comment = "how";

    private static IReadOnlyList<(string Cle, string Nom)> Modes =>
    [
        ("toile", T.X("Toile")),
        ("arbre", T.X("Arbre")),
        ("cercle", T.X("Cercle")),
        ("blocs", T.X("Blocs"))
    ];

    private static IReadOnlyList<(string Cle, string Nom)> ListesChoix =>
    [
        ("classes", T.X("Mes classés")),
        ("suggestions", T.X("Suggestions")),
        ("membres", T.X("Les membres")),
        ("parties", T.X("Joueurs de mes parties")),
        ("noire", T.X("Ma liste noire")),
        ("reglages", T.X("Réglages"))
    ];
    private ZoomEtat? _zoom => _pile.Count > 0 ? _pile[^1] : null;
    private string Fleche => _sens switch { "bas" => "↓", "droite" => "→", "haut" => "↑", _ => "←" };
    /// <summary>L'adresse du site, pour le texte d'une note et le lien qu'on y met.</summary>
    private string Base => "https://garnevan.sydario.com";

    private IReadOnlyDictionary<string, string> Asks => (_toile?.Me?.Asks ?? [])
        .Where(a => a.Value != T.X("Toi-même")).ToDictionary(a => a.Key, a => a.Value);
    /// <summary>Le nœud de la toile qui porte cet identifiant.</summary>
    private NoeudArbre? Noeud(string id) => _toile?.Nodes.FirstOrDefault(n => n.Id == id);
    /// <summary>Le libellé d'un genre de lien, ou sa clé s'il n'en a pas.</summary>
    private string NomGenre(string? k) =>
        k != null && (_moi?.Genres.TryGetValue(k, out var nom) ?? false) ? nom : k ?? "";

    protected override async Task ChargerAsync()
    {
        if (Session.EstConnecte)
            await Task.WhenAll(SessionAsync(prive: true), Arbre.ToileAsync(Nom, v => _toile = v));
        else
            await SessionAsync(prive: true);
        _moi = Session.EstConnecte ? await Arbre.MoiAsync() : null;
        EnvConfig.BasculerCarte(_moi?.Nom ?? "");
        _mode = Preferences.Default.Get("geneaMode", _mode);
        _sens = Preferences.Default.Get("geneaSens", _sens);
        _couleurs[0] = Preferences.Default.Get("c0", _couleurs[0]);
        _couleurs[1] = Preferences.Default.Get("c1", _couleurs[1]);
        _angles = Preferences.Default.Get("geneaAngles", false);
    }

    private async Task Relire()
    {
        await Task.WhenAll(SessionAsync(prive: true), Arbre.ToileAsync(Nom, v => _toile = v));
        _moi = Session.EstConnecte ? await Arbre.MoiAsync() : null;
        EnvConfig.BasculerCarte(_moi?.Nom ?? "");
    }

    /// <summary>La carte se monte dans le <c>div</c> fourni par Razor. Le reste (panneau, zoom, blocs) est
    /// en HTML classique : seul ce div demande du JavaScript.</summary>
    protected override async Task OnAfterRenderAsync(bool premier)
    {
        try
        {
            if (_redessiner && _hote.Context is not null && _toile is { Nodes.Count: > 0 })
            {
                _redessiner = false;
                if (_carte is null)
                    _carte = await JS.InvokeAsync<IJSObjectReference>("genea.monter", _hote, _net, _brut,
                        new { mode = _mode, sens = _sens, baseUrl = Base });
                else
                    await _carte.InvokeVoidAsync("donnees", _brut);
            }
            if (_zoomADessiner && _zoom is not null && _hoteZoom.Context is not null)
            {
                _zoomADessiner = false;
                await DessinerZoom(_zoom);
            }
            if (_partageADessiner && _partage is { } pp && _hotePartage.Context is not null
                && pp.TryGetProperty("ego", out var mini))
            {
                _partageADessiner = false;
                await JS.InvokeVoidAsync("genea.mini", _hotePartage, _net, mini,
                    new { baseUrl = Base, anciennete = Array.Empty<string>() });
            }
        }
        catch (JSException erreur) { Journal.Noter(erreur, "Généa-LoL : dessin"); }
    }

    // ── ACTIONS ──────────────────────────────────────────────────────────────

    [JSInvokable]
    public async Task Carte(string id)
    {
        _choisi = id;
        _bloc = null;
        _noteOuverte = false;
        _historique = null;
        if (_carte is not null)
        {
            var couleurs = await _carte.InvokeAsync<JsonElement>("couleurs", id);
            _couleursChoisi = (couleurs.GetProperty("col").GetString() ?? "", couleurs.GetProperty("ncol").GetString() ?? "");
        }
        await InvokeAsync(StateHasChanged);
    }

    /// <summary>Un bloc de tri, cliqué (sa fiche) ou ajouté.</summary>
    [JSInvokable]
    public Task Bloc(string json)
    {
        _bloc = JsonSerializer.Deserialize<BlocCarte>(json, new JsonSerializerOptions(JsonSerializerDefaults.Web));
        _choisi = null;
        return InvokeAsync(StateHasChanged);
    }

    /// <summary>Enregistre la disposition des blocs (JS, chaque glisser) — propre à chacun.</summary>
    [JSInvokable]
    public async Task Sauver(string cle, string json)
    {
        try { using var doc = JsonDocument.Parse(json); await Arbre.DispositionAsync(cle, doc.RootElement.Clone()); }
        catch (ApiErreur e) { Erreur = e.Message; await InvokeAsync(StateHasChanged); }
    }

    /// <summary>Le paquet de personnes sélectionnées sur la carte (identifiants <c>u123</c>).</summary>
    [JSInvokable]
    public Task Paquet(string[] ids) { _paquet = [.. ids]; return InvokeAsync(StateHasChanged); }

    [JSInvokable]
    public Task Toile(string id)
        => InvokeAsync(() => OuvrirToile(id));

    [JSInvokable]
    public Task Annonce(string message)
    {
        Info = message;
        return InvokeAsync(StateHasChanged);
    }

    [JSInvokable]
    public Task Rien()
    {
        _choisi = null;
        _bloc = null;
        return InvokeAsync(StateHasChanged);
    }

    /// <summary>Change le mode de la carte (toile / arbre / cercle / blocs).</summary>
    private async Task ChangerMode(string mode)
    {
        _mode = mode;
        Preferences.Default.Set("geneaMode", mode);
        if (_carte is not null) await _carte.InvokeVoidAsync("mode", mode);
    }

    private async Task ChangerSens()
    {
        if (_carte is null) return;
        _sens = await _carte.InvokeAsync<string>("sens");
        Preferences.Default.Set("geneaSens", _sens);
    }

    private async Task BasculerAngles()
    {
        _angles = !_angles;
        if (_carte is not null) await _carte.InvokeVoidAsync("angles", _angles);
        Info = _angles
            ? T.X("Tire les petits points pour plier les lignes ; double-clic sur un angle pour le retirer.")
            : T.X("Angles enregistrés.");
    }

    private async Task AjouterBloc()
    {
        if (_carte is null) return;
        var json = await _carte.InvokeAsync<string?>("ajouterBloc");
        if (json is not null) await Bloc(json);
    }

    private void DemanderReinitialiser() =>
        _confirmer = (T.X("Remettre les noms à leur place calculée ? Tes blocs restent."), Reinitialiser);

    private async Task Reinitialiser()
    {
        if (_carte is not null) await _carte.InvokeVoidAsync("reinitialiser");
    }

    private async Task Ajuster()
    {
        if (_carte is not null) await _carte.InvokeVoidAsync("ajuster");
    }

    /// <summary>Vide le paquet de sélection.</summary>
    private async Task ViderPaquet()
    {
        if (_carte is not null) await _carte.InvokeVoidAsync("viderPaquet");
        _paquet.Clear();
    }

    /// <summary>Teinte (<c>col</c> ou <c>ncol</c>) de la personne choisie, ou de tout le paquet si elle en fait partie.</summary>
    private async Task Couleur(string quoi, string couleur)
    {
        if (_carte is null || _choisi is null) return;
        // Si la personne cliquée fait partie du paquet → on teinte tout le paquet en bloc.
        var cibles = _paquet.Contains(_choisi) && _paquet.Count > 1
            ? [.. _paquet]
            : new[] { _choisi };
        await _carte.InvokeVoidAsync("couleur", cibles, quoi, couleur);
        _couleursChoisi = quoi == "ncol" ? (_couleursChoisi.Item1, couleur) : (couleur, _couleursChoisi.Item2);
    }

    private async Task BlocTitre(ChangeEventArgs e)
    {
        if (_bloc is null || _carte is null) return;
        var titre = e.Value?.ToString() ?? "";
        _bloc = _bloc.Value with { Title = titre };
        await _carte.InvokeVoidAsync("blocModifier", _bloc.Value.Id, titre, null);
    }

    private async Task BlocCouleur(string couleur)
    {
        if (_bloc is null || _carte is null) return;
        _bloc = _bloc.Value with { Color = couleur };
        await _carte.InvokeVoidAsync("blocModifier", _bloc.Value.Id, null, couleur);
    }

    private async Task BlocRetirer()
    {
        if (_bloc is null || _carte is null) return;
        await _carte.InvokeVoidAsync("blocRetirer", _bloc.Value.Id);
        _bloc = null;
    }

    /// <summary>Les blocs, pour la liste du panneau.</summary>
    private async Task LireBlocs()
    {
        if (_carte is not null) _blocs = (await _carte.InvokeAsync<List<BlocCarte>>("blocs")).Select(b => b with { Color = "" }).ToList();
    }

    /// <summary>Centre la carte sur une personne, depuis la liste du panneau.</summary>
    private async Task Centrer(string id)
    {
        var ok = _carte is not null && await _carte.InvokeAsync<bool>("centrer", id);
        if (ok) await Carte(id);
        else Info = T.X("Cette personne n'est pas sur la carte (elle n'est pas dans l'arbre).");
    }

    /// <summary>Place une personne dans le bloc choisi.</summary>
    private async Task Placer(string id, ChangeEventArgs e)
    {
        if (_carte is null || e.Value?.ToString() is not { Length: > 0 } bloc) return;
        var place = await _carte.InvokeAsync<bool>("placer", id, bloc);
        Info = place ? T.X("Placé dans le bloc.") : T.X("Cette personne n'est pas sur la carte.");
    }

    private async Task Participer(bool oui)
    {
        if (await Agir(async () => await Arbre.ParticiperAsync(oui),
            oui ? T.X("Bienvenue dans l'arbre ! Clique un nom pour le relier.")
                : T.X("C'est noté : tu restes anonyme dans l'arbre.")))
            await Relire();
    }

    /// <summary>L'identifiant de l'arbre (<c>u123</c>) ramené au numérique de l'API (<c>123</c>).</summary>
    private static long IdDe(string noeud) => long.Parse(noeud.TrimStart('u'));

    private Task Lier(string noeud, string genre) => Relier(IdDe(noeud), genre, false);

    /// <summary>Relie une personne. <c>brouillon</c> = un lien temporaire visible de toi seul ; un genre vide
    /// retire le lien, après confirmation.</summary>
    private Task Relier(long id, string genre, bool brouillon)
    {
        var dejaRelie = _toile?.Me?.Links.GetValueOrDefault($"u{id}") ?? "";
        if (genre.Length == 0 && dejaRelie.Length > 0 && dejaRelie != "plusjamais" && !brouillon)
        {
            _confirmer = (T.X("Retirer cette personne de ton arbre ? C'est définitif : tu ne pourras pas la rajouter."),
                () => FaireLien(id, "", false, false));
            return Task.CompletedTask;
        }
        // Un ennemi attend le choix de l'afficher ou non (FinirEnnemi).
        if (genre == "ennemi")
        {
            _ennemi = (id, genre, brouillon);
            return Task.CompletedTask;
        }
        return FaireLien(id, genre, false, brouillon);
    }

    private async Task FinirEnnemi(bool afficher)
    {
        if (_ennemi is not { } ennemi) return;
        _ennemi = null;
        await FaireLien(ennemi.Id, ennemi.Genre, afficher, ennemi.Brouillon);
    }

    private async Task FaireLien(long id, string genre, bool afficher, bool brouillon)
    {
        JourArbre? jour = null;
        if (await Agir(async () =>
        {
            if (brouillon && genre.Length > 0)
            {
                jour = (await Arbre.BrouillonsAsync([(id, genre, afficher)])).Item2;
                Info = T.X("Sur ta carte en temporaire : affiche-le à tout le monde avec « Les afficher à tout le monde ».");
            }
            else
            {
                var (sur, retour) = await Arbre.LierAsync(id, genre, afficher);
                jour = retour;
                Info = sur.Length > 0
                    ? T.F("Enregistré : {0}.", NomGenre(sur))
                    : T.X("Retiré de ton arbre.");
            }
        }, null))
        { Defi(jour); await Relire(); }
    }

    /// <summary>Le défi du jour : annoncé quand il est atteint. <c>jour</c> est celui que le serveur a remis
    /// avec la réponse.</summary>
    private void Defi(JourArbre? jour)
    {
        if (jour is { Today: var c, Goal: var g } && c == g)
            Info = T.F("🎯 Défi du jour réussi ! Série : {0} jour(s).", jour.Streak);
    }

    private async Task RepondreAutrement(string noeud, ChangeEventArgs e)
    {
        if (e.Value?.ToString() is { Length: > 0 } p) await Lier(noeud, p);
    }

    private void DemanderRetraitBrouillons()
        => _confirmer = (T.X("Retirer ces liens temporaires ?"), AnnulerBrouillons);

    /// <summary>Affiche à tout le monde les liens temporaires ; le nombre publié revient pour l'info.</summary>
    private async Task Publier()
    {
        var n = 0;
        if (await Agir(async () => n = await Arbre.PublierAsync(), null))
        {
            Info = T.F("{0} lien(s) affiché(s) pour tout le monde.", n);
            await Relire();
        }
    }

    private async Task AnnulerBrouillons()
    {
        if (await Agir(async () => await Arbre.AnnulerBrouillonsAsync(), T.X("Liens temporaires retirés.")))
            await Relire();
    }

    /// <summary>L'action en attente de confirmation, une fois confirmée.</summary>
    private async Task Confirmer()
    {
        if (_confirmer is not { } confirmer) return;
        _confirmer = null;
        await confirmer.Action();
    }

    /// <summary>Année de la rencontre ; vide = inconnue.</summary>
    private async Task ConnuEn(long id, ChangeEventArgs e)
    {
        int? annee = int.TryParse(e.Value?.ToString(), out var a) ? a : null;
        if (await Agir(async () => await Arbre.ConnuEnAsync(id, annee), T.X("Année enregistrée.")))
            await Relire();
    }

    /// <summary>Comment on s'est rencontrés — <c>quoi</c> dit si c'est le premier pas ou le comment.</summary>
    private async Task Rencontre(long id, string quoi, ChangeEventArgs e)
    {
        var v = e.Value?.ToString() ?? "";
        if (await Agir(() => Arbre.RencontreAsync(id, quoi == PremierPas ? v : null, quoi == Comment ? v : null),
            T.X("Merci, c'est noté.")))
            await Relire();
    }

    /// <summary>Pose (<c>mise</c>) ou retire une étiquette sur une personne.</summary>
    private async Task Etiquette(long id, string etiquette, bool mise)
    {
        if (await Agir(async () => await Arbre.EtiquetteAsync(id, etiquette, mise), null))
            await Relire();
    }

    /// <summary>L'historique des liens d'une personne, à la demande (<c>null</c> = pas encore chargé).</summary>
    private async Task LireHistorique(string noeud)
        => await Agir(async () => _historique = await Arbre.HistoriqueAsync(noeud), null);

    // ── NOTE CHIFFRÉE ────────────────────────────────────────────────────────

    /// <summary>Ouvre la zone de la note : le coffre est lu une fois, la clé déchiffrée ne tient qu'en mémoire.</summary>
    private async Task OuvrirNote(string cible)
    {
        _noteOuverte = true;
        await Agir(async () =>
        {
            _coffre ??= await Arbre.CoffreAsync();
            LireNote(cible);
        }, null);
    }

    private void LireNote(string cible)
    {
        _note = "";
        if (Arbre.CleCoffre is { } cle && _coffre?.Notes.GetValueOrDefault(cible) is { } chiffre)
            try { _note = ApiGenea.Desceller(cle, chiffre); }
            catch (CryptographicException) { _note = ""; } // clé périmée (phrase refaite ailleurs)
    }

    /// <summary>Crée le coffre, ou l'ouvre avec la phrase.</summary>
    private async Task CreerOuOuvrirCoffre(string cible)
    {
        await Agir(async () =>
        {
            _coffre ??= await Arbre.CoffreAsync();
            if (string.IsNullOrEmpty(_coffre.Salt))
            {
                if (_phrase1.Length < 10) throw new ApiErreur(0, "phrase", T.X("10 caractères au moins."));
                if (_phrase1 != _phrase2) throw new ApiErreur(0, "phrase", T.X("Les deux phrases sont différentes."));
                Arbre.CleCoffre = await Task.Run(async () => await Arbre.CreerCoffreAsync(_phrase1));
                _coffre = await Arbre.CoffreAsync();
            }
            else
            {
                Arbre.CleCoffre = await Task.Run(() => ApiGenea.Ouvrir(_coffre, _phrase1))
                    ?? throw new ApiErreur(0, "phrase", T.X("Phrase incorrecte."));
            }
            Arbre.CompteCoffre = Session.Moi?.Id;
            _phrase1 = ""; _phrase2 = "";
            LireNote(cible);
        }, null);
    }

    /// <summary>Enregistre la note de la personne suivie ; vide = efface.</summary>
    private async Task EnregistrerNote(string cible)
    {
        if (Arbre.CleCoffre is null) return;
        // On chiffre avant l'envoi : le texte clair ne part jamais.
        var chiffre = _note.Trim().Length > 0 ? ApiGenea.Sceller(Arbre.CleCoffre, _note) : "";
        if (await Agir(async () => await Arbre.NoteAsync(cible, chiffre), T.X("Note chiffrée enregistrée.")))
            _coffre = await Arbre.CoffreAsync();
    }

    private void DemanderEffacerCoffre()
        => _confirmer = (T.X("Effacer ton coffre et TOUTES tes notes secrètes ? Personne ne peut les récupérer."),
            async () =>
            {
                if (await Agir(async () => await Arbre.EffacerCoffreAsync(), T.X("Coffre effacé.")))
                { _coffre = null; Arbre.CleCoffre = null; }
            });
}
