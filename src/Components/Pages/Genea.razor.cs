/*
 * Shows a map of the links between members, either the signed-in user's own map or a shared one
 * chosen by the route's Nom. Loading fills _brut, _toile and _moi (or _partage) and raises a flag.
 * OnAfterRenderAsync then mounts or refreshes the JavaScript map once its host element is
 * rendered. The JavaScript side reports clicks, selections and layout changes through the
 * [JSInvokable] methods, and the private handlers send edits to the Arbre service and reload.
 * Risky actions wait in _confirmer until Confirmer runs them. Private notes are encrypted in the
 * app with a key held on Arbre and tied to the account stored in CompteCoffre.
 */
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
    /// <summary>
    /// Route segment; when present, ChargerAsync loads only that shared map into _partage and skips
    /// the user's own data.
    /// </summary>
    [Parameter] public string? Nom { get; set; }
    /// <summary>
    /// The user's own settings and label tables (Genres, Etiquettes) from Arbre.MoiAsync; filled
    /// only when Nom is null.
    /// </summary>
    private MonArbre? _moi;
    /// <summary>
    /// Typed copy of _brut, used by the C# side to look up nodes, edges and the user's links.
    /// </summary>
    private GrapheArbre? _toile;
    /// <summary>
    /// The untyped map as returned by the server, handed unchanged to the JavaScript map on mount
    /// and on every refresh.
    /// </summary>
    private JsonElement _brut;
    private JsonElement? _partage;
    private ElementReference _hote;
    private ElementReference _hoteZoom;
    private ElementReference _hotePartage;
    /// <summary>
    /// Handle to the mounted JavaScript map; null until the first draw, so every call to it is
    /// guarded.
    /// </summary>
    private IJSObjectReference? _carte;
    /// <summary>
    /// Created once and reused across reloads so the JavaScript side can call the [JSInvokable]
    /// methods on this page.
    /// </summary>
    private DotNetObjectReference<Genea>? _net;
    /// <summary>
    /// Set by ChargerAsync and consumed by OnAfterRenderAsync; drawing must wait until after
    /// render, because before that _hote is not attached.
    /// </summary>
    private bool _redessiner;
    /// <summary>
    /// Same pattern for the zoom view: set elsewhere, cleared by OnAfterRenderAsync once _hoteZoom
    /// exists.
    /// </summary>
    private bool _zoomADessiner;
    /// <summary>
    /// Same pattern for the shared map in _hotePartage.
    /// </summary>
    private bool _partageADessiner;
    /// <summary>
    /// Whether the map is in line-bending mode; BasculerAngles flips it and tells the map.
    /// </summary>
    private bool _angles;
    /// <summary>
    /// Node id (u123 form) of the person whose card is open; cleared when a block is selected
    /// instead, so only one panel shows.
    /// </summary>
    private string? _choisi;
    /// <summary>
    /// Block whose sheet is open; mutually exclusive with _choisi.
    /// </summary>
    private BlocCarte? _bloc;
    /// <summary>
    /// Action waiting for confirmation, with its prompt; Confirmer clears it and then runs the
    /// action.
    /// </summary>
    private (string Libelle, Func<Task> Action)? _confirmer;
    /// <summary>
    /// An "ennemi" link parked by Relier until FinirEnnemi learns whether it should be shown to
    /// others.
    /// </summary>
    private (long Id, string Genre, bool Brouillon)? _ennemi;
    /// <summary>
    /// Admin link history of the chosen person; null means not loaded yet, and an empty list means
    /// nothing was logged.
    /// </summary>
    private List<JsonElement>? _historique;
    /// <summary>
    /// The encrypted-note vault, fetched at most once per page through ??= until it is saved to,
    /// created or erased.
    /// </summary>
    private CoffreArbre? _coffre;
    /// <summary>
    /// Mirrors the open state of the note details element; reset whenever another person is
    /// clicked.
    /// </summary>
    private bool _noteOuverte;
    private int _annee;
    private long _memePour;
    /// <summary>
    /// Key passed to Rencontre to mean the "who made the first move" answer; it also selects which
    /// RencontreAsync argument gets the value.
    /// </summary>
    private const string PremierPas = "fm";
    /// <summary>
    /// Key passed to Rencontre to mean the "how did you meet" answer.
    /// </summary>
    private const string Comment = "how";

    /// <summary>
    /// Map modes offered in the toolbar; the list is rebuilt on each read, so labels come from T.X
    /// at that moment.
    /// </summary>
    private static IReadOnlyList<(string Cle, string Nom)> Modes =>
    [
        ("toile", T.X("Toile")),
        ("arbre", T.X("Arbre")),
        ("cercle", T.X("Cercle")),
        ("blocs", T.X("Blocs"))
    ];

    /// <summary>
    /// Entries of the side panel's list picker, rebuilt on each read like Modes.
    /// </summary>
    private static IReadOnlyList<(string Cle, string Nom)> ListesChoix =>
    [
        ("classes", T.X("Mes classés")),
        ("suggestions", T.X("Suggestions")),
        ("membres", T.X("Les membres")),
        ("parties", T.X("Joueurs de mes parties")),
        ("noire", T.X("Ma liste noire")),
        ("reglages", T.X("Réglages"))
    ];
    /// <summary>
    /// The zoom level on top of the _pile stack, or null when the stack is empty.
    /// </summary>
    private ZoomEtat? _zoom => _pile.Count > 0 ? _pile[^1] : null;
    /// <summary>
    /// Arrow shown for the current direction; any value other than bas, droite or haut, including
    /// null, shows the left arrow.
    /// </summary>
    private string Fleche => _sens switch { "bas" => "↓", "droite" => "→", "haut" => "↑", _ => "←" };
    /// <summary>L'adresse du site, pour le texte d'une note et le lien qu'on y met.</summary>
    private string Base => "https://garnevan.sydario.com";

    /// <summary>
    /// Pending requests from other people, minus any entry whose label equals the translated
    /// "Toi-même"; an empty dictionary when the map or user is missing.
    /// </summary>
    private IReadOnlyDictionary<string, string> Asks => (_toile?.Me?.Asks ?? new Dictionary<string, string>())
        .Where(a => a.Value != T.X("Toi-même")).ToDictionary(a => a.Key, a => a.Value);
    /// <summary>Le nœud de la toile qui porte cet identifiant.</summary>
    private NoeudArbre? Noeud(string id) => _toile?.Nodes.FirstOrDefault(n => n.Id == id);
    /// <summary>Le libellé d'un genre de lien, ou sa clé s'il n'en a pas.</summary>
    private string NomGenre(string? k) =>
        k != null && (_moi?.Genres.TryGetValue(k, out var nom) ?? false) ? nom : k ?? "";

    /// <summary>
    /// Runs on every parameter change, including a new Nom from the route, so switching between
    /// shared and own maps reloads through Lire.
    /// </summary>
    protected override async Task OnParametersSetAsync()
    {
        await Lire(ChargerAsync);
        StateHasChanged();
    }

    /// <summary>
    /// Hides the base loader with the page's own; Relire calls it directly to reload after an edit.
    /// </summary>
    private new async Task ChargerAsync()
    {
        // Kept across reloads so the already mounted map goes on calling back the same reference.
        _net ??= DotNetObjectReference.Create(this);

        // Le coffre déverrouillé appartient à un seul compte : on l'oublie au changement.
        if (Session.Moi?.Id != Arbre.CompteCoffre)
        {
            // Dropping the key forces the note vault to be reopened with the phrase for the new
            // account; CompteCoffre then records who owns the next key.
            Arbre.CleCoffre = null;
            Arbre.CompteCoffre = Session.Moi?.Id;
        }

        if (Nom != null)
        {
            // Shared view: only the shared data is needed, so the own map and user data are not
            // fetched.
            _partage = await Arbre.PartageDeAsync(Nom);
            _partageADessiner = true;
            return;
        }

        // The user data request starts before awaiting the map, so the two calls run at the same
        // time; it is awaited only after the map is converted.
        var moi = Arbre.MoiAsync();
        _brut = await Arbre.ToileBruteAsync();
        // The raw element is kept for JavaScript and converted once into the typed graph for C#
        // lookups.
        _toile = ApiGenea.Convertir<GrapheArbre>(_brut);
        _moi = await moi;
        // Drawing is deferred to OnAfterRenderAsync, which needs the host element to exist.
        _redessiner = true;
    }

    private Task Relire() => ChargerAsync();

    /// <summary>La carte se monte dans le <c>div</c> fourni par Razor. Le reste (panneau, zoom, blocs) est
    /// en HTML classique : seul ce div demande du JavaScript.</summary>
    protected override async Task OnAfterRenderAsync(bool premier)
    {
        try
        {
            // An empty map (no nodes) is never mounted; the flag stays set, so a later reload with
            // nodes will draw it.
            if (_redessiner && _hote.Context is not null && _toile is { Nodes.Count: > 0 })
            {
                // The flag is cleared before awaiting, so a render that happens during the
                // JavaScript call does not start a second draw.
                _redessiner = false;
                // First draw creates the map with the current mode, direction and site address;
                // later reloads only send new data, which keeps the map's own state.
                if (_carte is null)
                    _carte = await JS.InvokeAsync<IJSObjectReference>("genea.monter", _hote, _net, _brut,
                        new { mode = _mode, sens = _sens, baseUrl = Base });
                else
                    await _carte.InvokeVoidAsync("donnees", _brut);
            }
            // Draws the zoom level on top of the stack once its host is rendered.
            if (_zoomADessiner && _zoom is not null && _hoteZoom.Context is not null)
            {
                _zoomADessiner = false;
                await DessinerZoom(_zoom);
            }
            // The shared map is drawn only if the server data has an "ego" property; otherwise the
            // flag stays set and nothing is drawn.
            if (_partageADessiner && _partage is { } pp && _hotePartage.Context is not null
                && pp.TryGetProperty("ego", out var mini))
            {
                _partageADessiner = false;
                // The shared mini map gets an empty seniority list.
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
        // Called by the map when a person is clicked: opens that card and resets anything tied to
        // the previous person (block sheet, note, history).
        _choisi = id;
        _bloc = null;
        _noteOuverte = false;
        _historique = null;
        if (_carte is not null)
        {
            // Reads the person's current dot and name colours from the map so the colour pickers
            // start from them; a missing "col" or "ncol" property throws.
            var couleurs = await _carte.InvokeAsync<JsonElement>("couleurs", id);
            _couleursChoisi = (couleurs.GetProperty("col").GetString() ?? "", couleurs.GetProperty("ncol").GetString() ?? "");
        }
        // Called from JavaScript, outside the renderer's context, so the re-render is marshalled
        // through InvokeAsync.
        await InvokeAsync(StateHasChanged);
    }

    /// <summary>Un bloc de tri, cliqué (sa fiche) ou ajouté.</summary>
    [JSInvokable]
    public Task Bloc(string json)
    {
        // Web defaults match camelCase property names from JavaScript without case trouble;
        // opening a block closes any person card.
        _bloc = JsonSerializer.Deserialize<BlocCarte>(json, new JsonSerializerOptions(JsonSerializerDefaults.Web));
        _choisi = null;
        return InvokeAsync(StateHasChanged);
    }

    /// <summary>Enregistre la disposition des blocs (JS, chaque glisser) — propre à chacun.</summary>
    [JSInvokable]
    public async Task Sauver(string cle, string json)
    {
        // Clone gives an element that stays valid after the JsonDocument is disposed at the end of
        // the try; server errors are shown in Erreur instead of thrown back to JavaScript.
        try { using var doc = JsonDocument.Parse(json); await Arbre.DispositionAsync(cle, doc.RootElement.Clone()); }
        catch (ApiErreur e) { Erreur = e.Message; await InvokeAsync(StateHasChanged); }
    }

    /// <summary>Le paquet de personnes sélectionnées sur la carte (identifiants <c>u123</c>).</summary>
    [JSInvokable]
    public Task Paquet(string[] ids) { _paquet = [.. ids]; return InvokeAsync(StateHasChanged); }

    /// <summary>
    /// Called by the map to open a person's own map; OuvrirToile runs on the renderer's context.
    /// </summary>
    [JSInvokable]
    public Task Toile(string id)
        => InvokeAsync(() => OuvrirToile(id));

    /// <summary>
    /// Lets the map show a message in the page's Info area.
    /// </summary>
    [JSInvokable]
    public Task Annonce(string message)
    {
        Info = message;
        return InvokeAsync(StateHasChanged);
    }

    /// <summary>
    /// Called when the map background is clicked: closes both the person card and the block sheet.
    /// </summary>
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
        // The choice is saved in Preferences; if the map is not mounted yet, monter picks up _mode
        // when it first draws.
        _mode = mode;
        Preferences.Default.Set("geneaMode", mode);
        if (_carte is not null) await _carte.InvokeVoidAsync("mode", mode);
    }

    private async Task ChangerSens()
    {
        // The map decides the next direction and returns it; C# only stores it and updates Fleche,
        // so nothing happens before mounting.
        if (_carte is null) return;
        _sens = await _carte.InvokeAsync<string>("sens");
        Preferences.Default.Set("geneaSens", _sens);
    }

    private async Task BasculerAngles()
    {
        _angles = !_angles;
        if (_carte is not null) await _carte.InvokeVoidAsync("angles", _angles);
        // The message changes with the new state: how to bend lines when turning on, a save notice
        // when turning off.
        Info = _angles
            ? T.X("Tire les petits points pour plier les lignes ; double-clic sur un angle pour le retirer.")
            : T.X("Angles enregistrés.");
    }

    private async Task AjouterBloc()
    {
        if (_carte is null) return;
        // The map returns the new block as JSON, or null if none was added; Bloc then opens its
        // sheet as if it had been clicked.
        var json = await _carte.InvokeAsync<string?>("ajouterBloc");
        if (json is not null) await Bloc(json);
    }

    /// <summary>
    /// Nothing is reset yet: the action waits in _confirmer until Confirmer runs it.
    /// </summary>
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
        // Clears the selection in the map first, then the local copy, so both stay in step.
        if (_carte is not null) await _carte.InvokeVoidAsync("viderPaquet");
        _paquet.Clear();
    }

    /// <summary>Teinte (<c>col</c> ou <c>ncol</c>) de la personne choisie, ou de tout le paquet si elle en fait partie.</summary>
    private async Task Couleur(string quoi, string couleur)
    {
        // Needs both a mounted map and a chosen person.
        if (_carte is null || _choisi is null) return;
        // Si la personne cliquée fait partie du paquet → on teinte tout le paquet en bloc.
        var cibles = _paquet.Contains(_choisi) && _paquet.Count > 1
            ? [.. _paquet]
            : new[] { _choisi };
        await _carte.InvokeVoidAsync("couleur", cibles, quoi, couleur);
        // Updates only the changed half of the local pair (Item1 = dot, Item2 = name) so the
        // picker shows the new colour without asking the map.
        _couleursChoisi = quoi == "ncol" ? (_couleursChoisi.Item1, couleur) : (couleur, _couleursChoisi.Item2);
    }

    private async Task BlocTitre(ChangeEventArgs e)
    {
        if (_bloc is null || _carte is null) return;
        // An empty field gives an empty title; null for the colour below tells the map to leave it
        // unchanged.
        var titre = e.Value?.ToString() ?? "";
        // The local copy is updated with a with expression so the open sheet shows the edit
        // without another round trip.
        _bloc = _bloc.Value with { Title = titre };
        await _carte.InvokeVoidAsync("blocModifier", _bloc.Value.Id, titre, null);
    }

    private async Task BlocCouleur(string couleur)
    {
        if (_bloc is null || _carte is null) return;
        _bloc = _bloc.Value with { Color = couleur };
        // Mirror of BlocTitre: null title, new colour.
        await _carte.InvokeVoidAsync("blocModifier", _bloc.Value.Id, null, couleur);
    }

    private async Task BlocRetirer()
    {
        if (_bloc is null || _carte is null) return;
        await _carte.InvokeVoidAsync("blocRetirer", _bloc.Value.Id);
        // The sheet closes once the map has removed the block.
        _bloc = null;
    }

    /// <summary>Les blocs, pour la liste du panneau.</summary>
    private async Task LireBlocs()
    {
        // Copies of the blocks are listed with their colour blanked; the map keeps its own
        // colours.
        if (_carte is not null) _blocs = (await _carte.InvokeAsync<List<BlocCarte>>("blocs")).Select(b => b with { Color = "" }).ToList();
    }

    /// <summary>Centre la carte sur une personne, depuis la liste du panneau.</summary>
    private async Task Centrer(string id)
    {
        // Short-circuits to false when the map is not mounted; the map returns false if the id is
        // not one of its nodes.
        var ok = _carte is not null && await _carte.InvokeAsync<bool>("centrer", id);
        // On success the person is selected exactly as if clicked, so the card opens with their
        // colours.
        if (ok) await Carte(id);
        else Info = T.X("Cette personne n'est pas sur la carte (elle n'est pas dans l'arbre).");
    }

    /// <summary>Place une personne dans le bloc choisi.</summary>
    private async Task Placer(string id, ChangeEventArgs e)
    {
        // The empty "choose" option is ignored; only a real block id is sent.
        if (_carte is null || e.Value?.ToString() is not { Length: > 0 } bloc) return;
        var place = await _carte.InvokeAsync<bool>("placer", id, bloc);
        Info = place ? T.X("Placé dans le bloc.") : T.X("Cette personne n'est pas sur la carte.");
    }

    private async Task Participer(bool oui)
    {
        // Only a successful Agir reloads, so the map reflects the new participation; the two
        // messages match the yes and no answers.
        if (await Agir(async () => await Arbre.ParticiperAsync(oui),
            oui ? T.X("Bienvenue dans l'arbre ! Clique un nom pour le relier.")
                : T.X("C'est noté : tu restes anonyme dans l'arbre.")))
            await Relire();
    }

    /// <summary>L'identifiant de l'arbre (<c>u123</c>) ramené au numérique de l'API (<c>123</c>).</summary>
    private static long IdDe(string noeud) => long.Parse(noeud.TrimStart('u'));

    /// <summary>
    /// Direct, non-draft link from a node id, used by RepondreAutrement.
    /// </summary>
    private Task Lier(string noeud, string genre) => Relier(IdDe(noeud), genre, false);

    /// <summary>Relie une personne. <c>brouillon</c> = un lien temporaire visible de toi seul ; un genre vide
    /// retire le lien, après confirmation.</summary>
    private Task Relier(long id, string genre, bool brouillon)
    {
        // Current link genre to this person, or "" when there is none or the map is not loaded.
        var dejaRelie = _toile?.Me?.Links.GetValueOrDefault($"u{id}") ?? "";
        // Only removing a real, non-draft, existing link asks for confirmation; removal with no
        // link, a "plusjamais" link or a draft goes straight to FaireLien.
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
        // Every other genre is saved at once and kept hidden from others (afficher = false).
        return FaireLien(id, genre, false, brouillon);
    }

    private async Task FinirEnnemi(bool afficher)
    {
        if (_ennemi is not { } ennemi) return;
        // Cleared before awaiting so a second click cannot send the same link twice.
        _ennemi = null;
        await FaireLien(ennemi.Id, ennemi.Genre, afficher, ennemi.Brouillon);
    }

    private async Task FaireLien(long id, string genre, bool afficher, bool brouillon)
    {
        JourArbre? jour = null;
        // The success text is null because the lambda sets Info itself, and jour is filled inside
        // it for Defi afterwards.
        if (await Agir(async () =>
        {
            // Drafts go through the drafts endpoint as a one-item batch; an empty genre is not a
            // draft, so removing falls to LierAsync.
            if (brouillon && genre.Length > 0)
            {
                jour = (await Arbre.BrouillonsAsync([(id, genre, afficher)])).Item2;
                Info = T.X("Sur ta carte en temporaire : affiche-le à tout le monde avec « Les afficher à tout le monde ».");
            }
            else
            {
                // The server returns the genre it stored and the day's challenge; an empty stored
                // genre means the link was removed.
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
        // Announces only when today's count equals the goal exactly; example: Today 3 and Goal 3
        // show the streak, Today 4 does not.
        if (jour is { Today: var c, Goal: var g } && c == g)
            Info = T.F("🎯 Défi du jour réussi ! Série : {0} jour(s).", jour.Streak);
    }

    private async Task RepondreAutrement(string noeud, ChangeEventArgs e)
    {
        // Empty selection values are ignored; anything else is saved as a direct link.
        if (e.Value?.ToString() is { Length: > 0 } p) await Lier(noeud, p);
    }

    private void DemanderRetraitBrouillons()
        => _confirmer = (T.X("Retirer ces liens temporaires ?"), AnnulerBrouillons);

    /// <summary>Affiche à tout le monde les liens temporaires ; le nombre publié revient pour l'info.</summary>
    private async Task Publier()
    {
        var n = 0;
        // The lambda stores the published count in n, which is read only if Agir reports success.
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
        // Cleared before running, so the action can itself set a new _confirmer and a second click
        // cannot run it twice.
        if (_confirmer is not { } confirmer) return;
        _confirmer = null;
        await confirmer.Action();
    }

    /// <summary>Année de la rencontre ; vide = inconnue.</summary>
    private async Task ConnuEn(long id, ChangeEventArgs e)
    {
        // An empty or non-numeric value becomes null, which sends "year unknown".
        int? annee = int.TryParse(e.Value?.ToString(), out var a) ? a : null;
        if (await Agir(async () => await Arbre.ConnuEnAsync(id, annee), T.X("Année enregistrée.")))
            await Relire();
    }

    /// <summary>Comment on s'est rencontrés — <c>quoi</c> dit si c'est le premier pas ou le comment.</summary>
    private async Task Rencontre(long id, string quoi, ChangeEventArgs e)
    {
        var v = e.Value?.ToString() ?? "";
        // Only one answer is sent at a time: with quoi = "fm" the call is (id, v, null), with
        // "how" it is (id, null, v).
        if (await Agir(() => Arbre.RencontreAsync(id, quoi == PremierPas ? v : null, quoi == Comment ? v : null),
            T.X("Merci, c'est noté.")))
            await Relire();
    }

    /// <summary>Pose (<c>mise</c>) ou retire une étiquette sur une personne.</summary>
    private async Task Etiquette(long id, string etiquette, bool mise)
    {
        // mise is true to add the tag and false to remove it; the map reloads on success.
        if (await Agir(async () => await Arbre.EtiquetteAsync(id, etiquette, mise), null))
            await Relire();
    }

    /// <summary>L'historique des liens d'une personne, à la demande (<c>null</c> = pas encore chargé).</summary>
    private Task LireHistorique(string noeud) => Lire(async () =>
    {
        // The elements are copied into a new list and assigned at the end, so _historique stays
        // null, showing nothing, until loading completes.
        var historique = new List<JsonElement>();
        foreach (var element in (await Arbre.HistoriqueAsync(noeud)).EnumerateArray())
        {
            historique.Add(element);
        }
        _historique = historique;
    });

    // ── NOTE CHIFFRÉE ────────────────────────────────────────────────────────

    /// <summary>Ouvre la zone de la note : le coffre est lu une fois, la clé déchiffrée ne tient qu'en mémoire.</summary>
    private async Task OuvrirNote(string cible)
    {
        // Set first so the details element stays open across the re-render while the vault loads.
        _noteOuverte = true;
        await Agir(async () =>
        {
            // The vault is fetched only the first time; LireNote then decrypts the person's note
            // if a key is held.
            _coffre ??= await Arbre.CoffreAsync();
            LireNote(cible);
        }, null);
    }

    private void LireNote(string cible)
    {
        // The text is empty unless a key is held and the vault has an encrypted note for this
        // person.
        _note = "";
        if (Arbre.CleCoffre is { } cle && _coffre?.Notes.GetValueOrDefault(cible) is { } chiffre)
            try { _note = ApiGenea.Desceller(cle, chiffre); }
            catch (CryptographicException) { _note = ""; } // clé périmée (phrase refaite ailleurs)
    }

    /// <summary>Crée le coffre, ou l'ouvre avec la phrase.</summary>
    private async Task CreerOuOuvrirCoffre(string cible)
    {
        // Runs inside Agir, so the ApiErreur thrown below stops the action before any key is set.
        await Agir(async () =>
        {
            _coffre ??= await Arbre.CoffreAsync();
            // An empty salt means no vault exists yet, so the phrase creates one; otherwise it
            // opens the existing one.
            if (string.IsNullOrEmpty(_coffre.Salt))
            {
                // Creation needs at least 10 characters and two identical entries; example: "abc"
                // fails the length check before the comparison.
                if (_phrase1.Length < 10) throw new ApiErreur(0, "phrase", T.X("10 caractères au moins."));
                if (_phrase1 != _phrase2) throw new ApiErreur(0, "phrase", T.X("Les deux phrases sont différentes."));
                // Key creation runs on the thread pool, then the vault is read again so the new
                // salt is known.
                Arbre.CleCoffre = await Task.Run(async () => await Arbre.CreerCoffreAsync(_phrase1));
                _coffre = await Arbre.CoffreAsync();
            }
            else
            {
                // Deriving the key runs on the thread pool; a null result means the phrase is
                // wrong.
                Arbre.CleCoffre = await Task.Run(() => ApiGenea.Ouvrir(_coffre, _phrase1))
                    ?? throw new ApiErreur(0, "phrase", T.X("Phrase incorrecte."));
            }
            // Ties the key to the current account so ChargerAsync drops it if the account changes.
            Arbre.CompteCoffre = Session.Moi?.Id;
            // The typed phrases are cleared only on success; after an error they stay in the
            // fields to be corrected.
            _phrase1 = ""; _phrase2 = "";
            LireNote(cible);
        }, null);
    }

    /// <summary>Enregistre la note de la personne suivie ; vide = efface.</summary>
    private async Task EnregistrerNote(string cible)
    {
        // Without an unlocked key nothing can be sealed, so the call does nothing.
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
                // Local vault and key are cleared only when the server erase succeeds; otherwise
                // both stay.
                if (await Agir(async () => await Arbre.EffacerCoffreAsync(), T.X("Coffre effacé.")))
                { _coffre = null; Arbre.CleCoffre = null; }
            });

    /// <summary>
    /// Builds the "players from my matches" list by hand with a RenderTreeBuilder; each position
    /// has its own fixed sequence number, which Blazor uses to match elements across renders.
    /// </summary>
    private RenderFragment MesParties(MonArbre m) => __builder =>
    {
        // Case-insensitive substring filter on the player id; an empty filter keeps everyone, and
        // a null list gives no rows.
        var joueurs = (m.Mine.MatchPeople ?? Array.Empty<JoueurDeMesParties>())
            .Where(p => _fparties.Length == 0 || p.Riot.Contains(_fparties, StringComparison.OrdinalIgnoreCase))
            .ToList();

        __builder.OpenElement(902, "p");
        __builder.AddAttribute(903, "class", "sous-texte");
        __builder.AddAttribute(904, "b-n1dn2hmtms");
        __builder.AddContent(905, T.X("Les joueurs croisés dans tes parties gardées. Un membre : ton choix va sur ta carte en temporaire. Pas inscrit : noté pour toi seul."));
        __builder.CloseElement();
        __builder.AddMarkupContent(906, "\n        ");

        __builder.OpenElement(907, "input");
        __builder.AddAttribute(908, "class", "genea-recherche");
        __builder.AddAttribute(909, "placeholder", "Chercher un Riot ID");
        __builder.AddAttribute(910, "value", BindConverter.FormatValue(_fparties));
        // Binds on each keystroke, so the list filters while typing.
        __builder.AddAttribute(911, "oninput", EventCallback.Factory.CreateBinder(this, valeur => _fparties = valeur, _fparties));
        __builder.SetUpdatesAttributeName("value");
        __builder.AddAttribute(912, "b-n1dn2hmtms");
        __builder.CloseElement();
        __builder.AddMarkupContent(913, "\n        ");

        __builder.OpenElement(914, "ul");
        __builder.AddAttribute(915, "class", "liste genea-rangees");
        __builder.AddAttribute(916, "b-n1dn2hmtms");
        // Only the first _partiesMontrees players are rendered; the button below raises the limit.
        foreach (var joueur in joueurs.Take(_partiesMontrees))
        {
            __builder.OpenElement(917, "li");
            __builder.AddAttribute(918, "b-n1dn2hmtms");

            __builder.OpenElement(919, "span");
            __builder.AddAttribute(920, "class", "liste-corps");
            __builder.AddAttribute(921, "b-n1dn2hmtms");
            __builder.OpenElement(922, "strong");
            __builder.AddAttribute(923, "b-n1dn2hmtms");
            __builder.AddContent(924, joueur.Riot);
            __builder.CloseElement();
            __builder.AddContent(925, " ");
            __builder.OpenElement(926, "small");
            __builder.AddAttribute(927, "class", "sous-texte");
            __builder.AddAttribute(928, "b-n1dn2hmtms");
            __builder.AddContent(929, T.F("{0} partie(s)", joueur.N));
            __builder.AddContent(930, joueur.MemberId.HasValue ? T.X(" · membre") : "");
            __builder.CloseElement();
            __builder.CloseElement();

            // Members get a genre picker that writes a draft link; non-members get one that only
            // records a note of the genre for this user.
            if (joueur.MemberId is long mid)
            {
                // The picker starts on the member's current link, or "" when there is none.
                var lien = _toile?.Me?.Links?.GetValueOrDefault($"u{mid}") ?? "";
                __builder.AddContent(931, SelectGenre(lien, e => Brouillon(mid, e)));
            }
            else
            {
                __builder.AddContent(932, SelectGenre(joueur.Known ?? "", e => Connu(joueur.Riot, e.Value?.ToString() ?? "")));
            }

            // The extra picker of Riot genres appears only for premium accounts.
            if (m.Mine.Premium)
            {
                __builder.OpenElement(933, "select");
                __builder.AddAttribute(934, "value", joueur.RiotKind ?? "");
                __builder.AddAttribute(935, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, e => Riot(joueur.Riot, e)));
                __builder.AddAttribute(936, "title", T.X("Membre de Riot ?"));
                __builder.AddAttribute(937, "b-n1dn2hmtms");
                __builder.OpenElement(938, "option");
                __builder.AddAttribute(939, "value");
                __builder.AddAttribute(940, "b-n1dn2hmtms");
                __builder.AddContent(941, T.X("Membre de Riot ?"));
                __builder.CloseElement();
                foreach (var (cle, libelle) in m.GenresRiot)
                {
                    __builder.OpenElement(942, "option");
                    __builder.AddAttribute(943, "value", cle);
                    __builder.AddAttribute(944, "b-n1dn2hmtms");
                    __builder.AddContent(945, T.F("Riot : {0}", libelle));
                    __builder.CloseElement();
                }
                __builder.CloseElement();
            }

            __builder.CloseElement();
        }
        __builder.CloseElement();

        // Example: 250 matches and 100 shown gives "150 restants"; one click shows 200, with 50
        // left.
        if (joueurs.Count > _partiesMontrees)
        {
            __builder.OpenElement(946, "button");
            __builder.AddAttribute(947, "class", "bouton-plume");
            __builder.AddAttribute(948, "type", "button");
            __builder.AddAttribute(949, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => _partiesMontrees += 100));
            __builder.AddAttribute(950, "b-n1dn2hmtms");
            __builder.AddContent(951, T.F("Voir 100 de plus ({0} restants)", joueurs.Count - _partiesMontrees));
            __builder.CloseElement();
        }
    };

    /// <summary>La fiche d'une personne de la toile : son lien avec moi, la rencontre, la note secrète, les étiquettes.</summary>
    RenderFragment CartePersonne(NoeudArbre n) => builder =>
    {
        var moi = _toile?.Me;
        // Number of edges that touch this node, passed to DescriptionNoeud; 0 when the map is not
        // loaded.
        var liens = _toile?.Edges.Count(e => e.A == n.Id || e.B == n.Id) ?? 0;

        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "genea-carte-personne");
        if (!string.IsNullOrEmpty(n.Img))
        {
            builder.OpenElement(2, "img");
            builder.AddAttribute(3, "class", "genea-photo");
            builder.AddAttribute(4, "src", Image(n.Img));
            builder.AddAttribute(5, "alt");
            builder.CloseElement();
        }
        builder.OpenElement(6, "h2");
        builder.AddAttribute(7, "class", "titre");
        builder.AddContent(8, n.Name);
        builder.CloseElement();
        builder.OpenElement(9, "p");
        builder.AddAttribute(10, "class", "sous-texte");
        builder.AddContent(11, DescriptionNoeud(n, liens));
        builder.CloseElement();
        if (n.Since is int depuis)
        {
            builder.OpenElement(12, "p");
            builder.AddAttribute(13, "class", "sous-texte");
            builder.AddMarkupContent(14, "🎮 ");
            builder.AddContent(15, T.F("Joue à LoL depuis {0}", depuis));
            builder.CloseElement();
        }
        // The profile button needs a URL longer than one character and a non-anonymous person; a
        // leading slash is removed before prefixing joueurs/.
        if (n.Url is { Length: > 1 } url && !n.Anon)
        {
            builder.OpenElement(16, "a");
            builder.AddAttribute(17, "class", "bouton-plume");
            builder.AddAttribute(18, "href", "joueurs/" + url.TrimStart('/'));
            builder.AddContent(19, T.X("Voir le profil"));
            builder.CloseElement();
        }
        builder.OpenElement(20, "h3");
        builder.AddAttribute(21, "class", "sous-titre");
        // The heading names the group size when the person is part of a multi-person selection,
        // matching what Couleur will colour.
        builder.AddContent(22, _paquet.Contains(n.Id) && _paquet.Count > 1
            ? T.F("Couleur du paquet ({0})", _paquet.Count)
            : T.X("Couleur du rond et du nom"));
        builder.CloseElement();
        builder.AddContent(23, Teintes("col", T.X("Rond"), _couleursChoisi.Item1));
        builder.AddContent(24, Teintes("ncol", T.X("Nom"), _couleursChoisi.Item2));

        // History is shown only to admins and only for member nodes (ids starting with 'u');
        // opening the details loads it.
        if (moi != null && moi.Admin && n.Id.StartsWith('u'))
        {
            builder.OpenElement(25, "details");
            builder.AddAttribute(26, "class", "genea-secret");
            builder.AddAttribute(27, "ontoggle", EventCallback.Factory.Create<EventArgs>(this, () => LireHistorique(n.Id)));
            builder.OpenElement(28, "summary");
            builder.AddContent(29, T.X("🕵 Historique (administration)"));
            builder.CloseElement();
            if (_historique != null)
            {
                if (_historique.Count == 0)
                {
                    builder.OpenElement(30, "small");
                    builder.AddAttribute(31, "class", "sous-texte");
                    builder.AddContent(32, T.X("Rien au journal."));
                    builder.CloseElement();
                }
                foreach (var j in _historique)
                {
                    builder.OpenElement(33, "small");
                    builder.AddAttribute(34, "class", "genea-journal");
                    builder.AddContent(35, LigneJournal(j));
                    builder.CloseElement();
                }
            }
            builder.CloseElement();
        }

        // Link controls are shown only for member nodes other than the user.
        if (moi != null && n.Id != moi.Id && n.Id.StartsWith('u'))
        {
            var id = IdDe(n.Id);
            var actuel = moi.Links?.GetValueOrDefault(n.Id) ?? "";
            var demande = moi.Asks?.GetValueOrDefault(n.Id);
            // Someone not taking part in the map cannot link and only sees an invitation.
            if (!moi.Inside)
            {
                builder.OpenElement(36, "p");
                builder.AddAttribute(37, "class", "sous-texte");
                builder.AddContent(38, T.X("Entre dans l'arbre pour relier cette personne."));
                builder.CloseElement();
            }
            else
            {
                // A disagreeing link shows the missing-star notice and skips the perfect-link
                // check.
                var different = moi.Uneven?.Contains(n.Id) ?? false;
                if (different)
                {
                    builder.OpenElement(39, "p");
                    builder.AddAttribute(40, "class", "genea-avis");
                    builder.AddContent(41, T.X("⭐ manquante : vous ne voyez pas ce lien de la même façon. Chacun garde sa version ; l'étoile apparaît le jour où vous dites tous les deux la même chose."));
                    builder.CloseElement();
                }
                else if (LienParfait(n.Id))
                {
                    builder.OpenElement(42, "p");
                    builder.AddAttribute(43, "class", "genea-avis ok");
                    builder.AddContent(44, T.X("⭐ Lien parfait : vous dites tous les deux la même chose."));
                    builder.CloseElement();
                }
                // The other person's request is shown only while the user has no link to them yet.
                if (demande != null && actuel.Length == 0)
                {
                    builder.OpenElement(45, "p");
                    builder.AddAttribute(46, "class", "genea-avis");
                    builder.AddContent(47, T.F("Cette personne t'a ajouté comme : {0}. Est-ce le cas ? Choisis ci-dessous.", NomGenre(demande)));
                    builder.CloseElement();
                }
                builder.OpenElement(48, "h3");
                builder.AddAttribute(49, "class", "sous-titre");
                builder.AddContent(50, T.X("C'est…"));
                builder.CloseElement();

                builder.OpenElement(51, "div");
                builder.AddAttribute(52, "class", "genea-genres");
                foreach (var (genre, libelle) in _moi?.Genres ?? new Dictionary<string, string>())
                {
                    builder.OpenElement(53, "button");
                    builder.AddAttribute(54, "type", "button");
                    // The current genre's button gets the "choisi" class; clicking any genre goes
                    // through Relier, so an "ennemi" choice still waits for FinirEnnemi.
                    builder.AddAttribute(55, "class", $"genre k-{genre} {(genre == actuel ? "choisi" : "")}");
                    builder.AddAttribute(56, "disabled", Occupe);
                    builder.AddAttribute(57, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Relier(id, genre, false)));
                    builder.AddContent(58, libelle);
                    builder.CloseElement();
                }
                builder.CloseElement();

                // Meeting year, meeting questions and first game only make sense for an existing
                // link.
                if (actuel.Length > 0)
                {
                    var meta = moi.Meta?.GetValueOrDefault(n.Id);
                    builder.OpenElement(59, "label");
                    builder.AddAttribute(60, "class", "champ en-ligne");
                    builder.OpenElement(61, "span");
                    builder.AddContent(62, T.X("Je l'ai connu en"));
                    builder.CloseElement();
                    builder.OpenElement(63, "select");
                    builder.AddAttribute(64, "value", meta?.Met?.ToString() ?? "");
                    builder.AddAttribute(65, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, e => ConnuEn(id, e)));
                    builder.OpenElement(66, "option");
                    builder.AddAttribute(67, "value");
                    builder.AddMarkupContent(68, "—");
                    builder.CloseElement();
                    // Years from the current one down to 2009, newest first.
                    for (var annee = DateTime.Now.Year; annee >= 2009; annee--)
                    {
                        builder.OpenElement(69, "option");
                        builder.AddAttribute(70, "value", annee);
                        builder.AddContent(71, annee);
                        builder.CloseElement();
                    }
                    builder.CloseElement();
                    builder.CloseElement();

                    // The meeting questions appear only for mutual links; "a-faire" marks them
                    // while either answer is missing.
                    if (meta != null && meta.Mutual)
                    {
                        var complet = !string.IsNullOrEmpty(meta.Fm) && !string.IsNullOrEmpty(meta.How);
                        builder.OpenElement(72, "div");
                        builder.AddAttribute(73, "class", "genea-rencontre " + (complet ? "" : "a-faire"));
                        builder.OpenElement(74, "small");
                        builder.AddContent(75, T.X("🤝 Lien réciproque"));
                        builder.CloseElement();

                        builder.OpenElement(76, "select");
                        builder.AddAttribute(77, "value", meta.Fm ?? "");
                        builder.AddAttribute(78, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, e => Rencontre(id, PremierPas, e)));
                        builder.OpenElement(79, "option");
                        builder.AddAttribute(80, "value");
                        builder.AddContent(81, T.X("Qui a fait le premier pas ?"));
                        builder.CloseElement();
                        foreach (var (cle, libelle) in moi.FirstOpts ?? new Dictionary<string, string>())
                        {
                            builder.OpenElement(82, "option");
                            builder.AddAttribute(83, "value", cle);
                            builder.AddContent(84, libelle);
                            builder.CloseElement();
                        }
                        builder.CloseElement();

                        builder.OpenElement(85, "select");
                        builder.AddAttribute(86, "value", meta.How ?? "");
                        builder.AddAttribute(87, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, e => Rencontre(id, Comment, e)));
                        builder.OpenElement(88, "option");
                        builder.AddAttribute(89, "value");
                        builder.AddContent(90, T.X("Comment vous êtes-vous connus ?"));
                        builder.CloseElement();
                        foreach (var (cle, libelle) in moi.HowOpts ?? new Dictionary<string, string>())
                        {
                            builder.OpenElement(91, "option");
                            builder.AddAttribute(92, "value", cle);
                            builder.AddContent(93, libelle);
                            builder.CloseElement();
                        }
                        builder.CloseElement();
                        builder.CloseElement();
                    }
                    // Shown only when the server knows the first game played together.
                    if (meta?.First is long premiere)
                    {
                        builder.OpenElement(94, "p");
                        builder.AddAttribute(95, "class", "genea-avis");
                        builder.AddContent(96, PremierePartie(premiere, meta.Met));
                        builder.CloseElement();
                    }
                }

                builder.OpenElement(97, "details");
                builder.AddAttribute(98, "class", "genea-secret");
                // Open state follows _noteOuverte, and each toggle calls OuvrirNote to load the
                // vault and this person's note.
                builder.AddAttribute(99, "open", _noteOuverte);
                builder.AddAttribute(100, "ontoggle", EventCallback.Factory.Create<EventArgs>(this, () => OuvrirNote(n.Id)));
                builder.OpenElement(101, "summary");
                builder.AddContent(102, T.X("🔒 Note secrète"));
                builder.CloseElement();
                if (Arbre.CleCoffre == null)
                {
                    // True only when the vault is loaded and its salt is empty; before loading it
                    // is false, so the opening text and button are shown.
                    var creer = _coffre?.Salt is { Length: 0 };
                    builder.OpenElement(103, "small");
                    builder.AddAttribute(104, "class", "sous-texte");
                    builder.AddContent(105, creer
                        ? T.X("Choisis une phrase secrète (10 caractères ou plus). Elle chiffre tes notes ici, dans l'application : le site ne la reçoit jamais et ne peut rien lire. Oubliée = notes perdues.")
                        : T.X("Ta phrase secrète ouvre tes notes. Le site ne la connaît pas."));
                    builder.CloseElement();

                    builder.OpenElement(106, "input");
                    builder.AddAttribute(107, "type", "password");
                    builder.AddAttribute(108, "placeholder", T.X("Phrase secrète"));
                    builder.AddAttribute(109, "value", BindConverter.FormatValue(_phrase1));
                    // The phrase is bound on change rather than on each keystroke.
                    builder.AddAttribute(110, "onchange", EventCallback.Factory.CreateBinder(this, v => _phrase1 = v, _phrase1));
                    builder.SetUpdatesAttributeName("value");
                    builder.CloseElement();
                    // The confirmation field is needed only when creating.
                    if (creer)
                    {
                        builder.OpenElement(111, "input");
                        builder.AddAttribute(112, "type", "password");
                        builder.AddAttribute(113, "placeholder", T.X("La même, encore"));
                        builder.AddAttribute(114, "value", BindConverter.FormatValue(_phrase2));
                        builder.AddAttribute(115, "onchange", EventCallback.Factory.CreateBinder(this, v => _phrase2 = v, _phrase2));
                        builder.SetUpdatesAttributeName("value");
                        builder.CloseElement();
                    }

                    builder.OpenElement(116, "div");
                    builder.AddAttribute(117, "class", "ligne-actions");
                    builder.OpenElement(118, "button");
                    builder.AddAttribute(119, "class", "bouton-plume");
                    builder.AddAttribute(120, "type", "button");
                    builder.AddAttribute(121, "disabled", Occupe);
                    builder.AddAttribute(122, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => CreerOuOuvrirCoffre(n.Id)));
                    builder.AddContent(123, creer ? T.X("Créer mon coffre") : T.X("Ouvrir mon coffre"));
                    builder.CloseElement();
                    // Erasing is offered only for an existing, loaded vault that the user cannot
                    // open.
                    if (!creer && _coffre != null)
                    {
                        builder.OpenElement(124, "button");
                        builder.AddAttribute(125, "class", "lien-plume danger");
                        builder.AddAttribute(126, "type", "button");
                        builder.AddAttribute(127, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, DemanderEffacerCoffre));
                        builder.AddContent(128, T.X("Phrase oubliée : effacer mon coffre"));
                        builder.CloseElement();
                    }
                    builder.CloseElement();
                }
                else
                {
                    // With a key held the decrypted note is editable; the 2000-character limit is
                    // enforced only in the browser.
                    builder.OpenElement(129, "textarea");
                    builder.AddAttribute(130, "rows", "4");
                    builder.AddAttribute(131, "maxlength", "2000");
                    builder.AddAttribute(132, "placeholder", T.X("Un élément marquant avec cette personne… (toi seul peux le lire)"));
                    builder.AddAttribute(133, "value", BindConverter.FormatValue(_note));
                    builder.AddAttribute(134, "onchange", EventCallback.Factory.CreateBinder(this, v => _note = v, _note));
                    builder.SetUpdatesAttributeName("value");
                    builder.CloseElement();

                    builder.OpenElement(135, "button");
                    builder.AddAttribute(136, "class", "bouton-plume");
                    builder.AddAttribute(137, "type", "button");
                    builder.AddAttribute(138, "disabled", Occupe);
                    builder.AddAttribute(139, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => EnregistrerNote(n.Id)));
                    builder.AddContent(140, T.X("💾 Enregistrer chiffré"));
                    builder.CloseElement();

                    builder.OpenElement(141, "small");
                    builder.AddAttribute(142, "class", "sous-texte");
                    builder.AddContent(143, T.X("🔐 Chiffrée avant de partir : même le site ne peut pas la lire."));
                    builder.CloseElement();
                }
                builder.CloseElement();

                builder.OpenElement(144, "h3");
                builder.AddAttribute(145, "class", "sous-titre");
                builder.AddContent(146, T.X("Étiquettes (tu peux en mettre plusieurs)"));
                builder.CloseElement();
                builder.OpenElement(147, "div");
                builder.AddAttribute(148, "class", "genea-genres");
                foreach (var (etiquette, libelle) in _moi?.Etiquettes ?? new Dictionary<string, string>())
                {
                    // A person's tags default to none; each button toggles its tag by sending the
                    // opposite of its current state.
                    var mise = (moi.Tags?.GetValueOrDefault(n.Id) ?? Array.Empty<string>()).Contains(etiquette);
                    builder.OpenElement(149, "button");
                    builder.AddAttribute(150, "type", "button");
                    builder.AddAttribute(151, "class", "genre " + (mise ? "choisi" : ""));
                    builder.AddAttribute(152, "disabled", Occupe);
                    builder.AddAttribute(153, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Etiquette(id, etiquette, !mise)));
                    builder.AddContent(154, mise ? "✓ " : "");
                    builder.AddContent(155, libelle);
                    builder.CloseElement();
                }
                builder.CloseElement();

                builder.OpenElement(156, "details");
                builder.AddAttribute(157, "class", "meme-compte");
                // Opening the section calls OuvrirMemeCompte for this person; the checkboxes below
                // toggle entries of _memeChoisis through BasculerMeme.
                builder.AddAttribute(158, "ontoggle", EventCallback.Factory.Create<EventArgs>(this, () => OuvrirMemeCompte(id)));
                builder.OpenElement(159, "summary");
                builder.AddMarkupContent(160, "🧩 ");
                builder.AddContent(161, T.X("Même personne que d'autres comptes ?"));
                builder.CloseElement();
                builder.OpenElement(162, "p");
                builder.AddAttribute(163, "class", "sous-texte");
                builder.AddContent(164, T.X("Coche les autres comptes que tu crois être cette même personne. C'est gardé et vu seulement par les administrateurs, qui le comparent avec ce que la personne déclare elle-même."));
                builder.CloseElement();
                builder.OpenElement(165, "input");
                builder.AddAttribute(166, "placeholder", T.X("Chercher un nom ou un Riot ID"));
                builder.AddAttribute(167, "aria-label", T.X("Chercher un nom ou un Riot ID"));
                builder.AddAttribute(168, "value", BindConverter.FormatValue(_filtreMeme));
                builder.AddAttribute(169, "oninput", EventCallback.Factory.CreateBinder(this, v => _filtreMeme = v, _filtreMeme));
                builder.SetUpdatesAttributeName("value");
                builder.CloseElement();
                builder.OpenElement(170, "ul");
                builder.AddAttribute(171, "class", "liste-meme-compte");
                foreach (var (cle, libelle) in CandidatsMeme(n.Id))
                {
                    var coche = _memeChoisis.Contains(cle);
                    builder.OpenElement(172, "li");
                    builder.OpenElement(173, "label");
                    builder.AddAttribute(174, "class", "case");
                    builder.OpenElement(175, "input");
                    builder.AddAttribute(176, "type", "checkbox");
                    builder.AddAttribute(177, "checked", coche);
                    builder.AddAttribute(178, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, () => BasculerMeme(cle)));
                    builder.CloseElement();
                    builder.AddContent(179, libelle);
                    builder.CloseElement();
                    builder.CloseElement();
                }
                builder.CloseElement();
                builder.OpenElement(180, "div");
                builder.AddAttribute(181, "class", "ligne-actions");
                builder.OpenElement(182, "span");
                builder.AddAttribute(183, "class", "sous-texte");
                // The counter reflects every checked entry, including those hidden by the search
                // filter.
                builder.AddContent(184, T.F("{0} compte(s) coché(s)", _memeChoisis.Count));
                builder.CloseElement();
                builder.OpenElement(185, "button");
                builder.AddAttribute(186, "class", "bouton-plume");
                builder.AddAttribute(187, "type", "button");
                builder.AddAttribute(188, "disabled", Occupe);
                builder.AddAttribute(189, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => EnregistrerMemeCompte(id)));
                builder.AddContent(190, T.X("Enregistrer"));
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
            }
        }
        builder.CloseElement();
    };
}
