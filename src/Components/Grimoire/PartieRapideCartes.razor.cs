/*
 * Runs a quick card game against a bot inside a modal dialog, while the game rules live in a
 * JavaScript engine reached through IJSRuntime calls named PartieCartes.*. On initialization the
 * component loads the card catalogue, which is cached in a static field. It then fetches both
 * decks and the player's record, and starts a game. Each engine call returns a JSON view string,
 * and Appliquer parses it into _vue, which drives the whole render tree. Pending player choices
 * are held in _choisie, _attaquant and _cibles, and the handlers keep at most one of the two
 * choices set. When a view reports the end, the result is sent to the server once per game, and
 * disposal tells the engine to close.
 */
using System.Text.Json;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using garnevan.sydario.com.Services;
using garnevan.sydario.com.Services.Api;

namespace garnevan.sydario.com.Components.Grimoire;

/// <summary>
/// Partie rapide de cartes contre le deck d'un autre joueur, tenu par un bot :
/// la partie se joue sur le moteur JavaScript (PartieCartes) dans une fenêtre
/// modale, Échap ferme. À la fin, le résultat est noté sur le serveur et le
/// bilan des parties s'affiche. Pas d'argent, pas de jetons.
/// </summary>
public class PartieRapideCartes : ComponentBase, IAsyncDisposable
{
    /// <summary>Le catalogue des cartes (cache).</summary>
    private static JsonObject? _catalogue;

    /// <summary>Mon deck et celui de « l'adversaire », résolus en cartes.</summary>
    private DeckCartes? _monDeck, _deckAdverse;

    /// <summary>La dernière vue renvoyée par le moteur.</summary>
    private JsonNode? _vue;

    /// <summary>Bilan contre ce joueur, pour la fin de partie.</summary>
    private BilanCartes? _bilan;

    /// <summary>
    /// Set either by an API failure during initialization or by a JSException in Appliquer; once
    /// set, the render shows only this banner in place of the board, even if a view already exists.
    /// </summary>
    private string? _erreurChargement;
    /// <summary>
    /// _occupe is true while an engine call is awaited and disables the action buttons;
    /// _resultatEnvoye makes sure each finished game is reported to the server at most once.
    /// </summary>
    private bool _occupe, _resultatEnvoye;
    /// <summary>
    /// Engine instance ids, not catalogue ids: _choisie is a hand card waiting for its target,
    /// _attaquant is one of my units about to attack.
    /// </summary>
    private long? _choisie, _attaquant;
    /// <summary>
    /// Targets are kept as strings because the engine lists both unit ids and the word "nexus".
    /// JsonElement.ToString turns the number 12 into "12" and a JSON string into its raw text, so
    /// both compare against iid.ToString() and "nexus".
    /// </summary>
    private List<string> _cibles = [];

    /// <summary>
    /// Message de conseil tant qu'on fait un choix : la cible d'une carte
    /// jouée, ou celle d'une attaque.
    /// </summary>
    private string? Aide =>
        _choisie.HasValue ? T.X("Choisis la cible de cette carte.")
        : _attaquant.HasValue ? T.X("Choisis qui attaquer : un champion adverse ou son Nexus.")
        : null;

    [Inject] private IJSRuntime JS { get; set; } = null!;
    [Inject] private SessionBriberix Session { get; set; } = null!;
    [Inject] private IApiBriberix Api { get; set; } = null!;

    /// <summary>Le pseudo dont on tire le deck adverse.</summary>
    [Parameter, EditorRequired] public string Adversaire { get; set; } = "";
    /// <summary>
    /// Display name for the title; Commencer falls back to Adversaire when it is null.
    /// </summary>
    [Parameter] public string? NomAdversaire { get; set; }
    /// <summary>
    /// Raised by the close button and by Escape when no choice is pending; the parent is the one
    /// that removes the dialog.
    /// </summary>
    [Parameter] public EventCallback SurFermeture { get; set; }

    /// <summary>Un tableau JSON, ou rien s'il ne l'est pas.</summary>
    private static IEnumerable<JsonNode> Liste(JsonNode? n) =>
        n is JsonArray a ? a.OfType<JsonNode>() : [];

    /// <summary>
    /// Sequence numbers are fixed constants, one per call site, so the renderer can match elements
    /// between renders; keep them unique and unchanged when editing. The header is always drawn,
    /// then the error banner, the loading text or the board, then the deck notes.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "fenetre-fond partie-cartes-fond");
        builder.OpenElement(2, "div");
        builder.AddAttribute(3, "class", "partie-cartes");
        builder.AddAttribute(4, "role", "dialog");
        builder.AddAttribute(5, "aria-modal", "true");
        builder.AddAttribute(6, "aria-label", T.X("Partie rapide"));
        builder.AddAttribute(7, "tabindex", "-1");
        // The keydown handler sits on the dialog itself; tabindex -1 lets that element take focus
        // so it can receive keys.
        builder.AddAttribute(8, "onkeydown", EventCallback.Factory.Create<KeyboardEventArgs>(this, Touche));

        builder.OpenElement(9, "header");
        builder.AddAttribute(10, "class", "partie-cartes-tete");
        builder.OpenElement(11, "h2");
        builder.AddAttribute(12, "class", "titre");
        builder.AddMarkupContent(13, "⚔ ");
        builder.AddContent(14, T.F("Partie rapide contre {0}", new object[] { NomAdversaire! }));
        builder.CloseElement();
        builder.AddMarkupContent(15, "\n");
        builder.OpenElement(16, "button");
        builder.AddAttribute(17, "type", "button");
        builder.AddAttribute(18, "class", "nouveautes-fermer");
        builder.AddAttribute(19, "title", T.X("Fermer"));
        builder.AddAttribute(20, "aria-label", T.X("Fermer"));
        builder.AddAttribute(21, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Fermer));
        builder.AddMarkupContent(22, "✕");
        builder.CloseElement();
        builder.CloseElement();

        // The error check comes first, so an engine failure in mid-game hides the board rather
        // than showing a stale view.
        if (_erreurChargement is not null)
        {
            builder.OpenComponent<Bandeau>(23);
            builder.AddComponentParameter(24, "Erreur", _erreurChargement);
            builder.CloseComponent();
        }
        else if (_vue is null)
        {
            builder.OpenComponent<Chargement>(25);
            builder.AddComponentParameter(26, "Texte", T.X("On brasse les decks…"));
            builder.CloseComponent();
        }
        else
        {
            var vue = _vue;
            // Player 0 is always the human and player 1 the bot, matching the order of the array
            // built in Commencer; "tour" 0 and "gagnant" 0 likewise mean me.
            var moi = vue["joueurs"]![0]!;
            var lui = vue["joueurs"]![1]!;
            // False once the game has ended, so every button gated on monTour is disabled on the
            // end screen.
            var monTour = vue["tour"]?.GetValue<int>() == 0 && vue["fin"]?.GetValue<bool>() != true;

            // Le camp adverse : son Nexus et son plateau.
            builder.OpenElement(27, "div");
            builder.AddAttribute(28, "class", "faille-joueur adverse");
            builder.OpenElement(29, "button");
            builder.AddAttribute(30, "type", "button");
            // The adverse Nexus is clickable only when it is a legal target: listed for the chosen
            // card, or during any attack.
            builder.AddAttribute(31, "class", "faille-nexus " + (Ciblable("nexus") ? "ciblable" : ""));
            builder.AddAttribute(32, "disabled", !Ciblable("nexus"));
            builder.AddAttribute(33, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Cibler("nexus")));
            builder.AddAttribute(34, "title", T.X("Nexus adverse"));
            builder.OpenElement(35, "strong");
            builder.AddContent(36, lui["nom"]);
            builder.CloseElement();
            builder.AddMarkupContent(37, " · ♥ ");
            builder.AddContent(38, lui["nexus"]);
            builder.AddMarkupContent(39, " · ");
            builder.AddContent(40, T.F("{0} en main", new object[] { lui["main"]?.GetValue<int>() ?? 0 }));
            builder.AddMarkupContent(41, " · ");
            builder.AddContent(42, T.F("{0} au deck", new object[] { lui["deck"]?.GetValue<int>() ?? 0 }));
            builder.CloseElement();
            builder.AddMarkupContent(43, "\n");
            builder.OpenElement(44, "div");
            builder.AddAttribute(45, "class", "faille-plateau");
            foreach (var unite in Liste(lui["plateau"]))
            {
                // Each iteration declares its own iid, so every button's lambda targets its own
                // unit.
                var iid = (long)unite["iid"]!;
                builder.OpenElement(46, "button");
                builder.AddAttribute(47, "type", "button");
                builder.AddAttribute(48, "class", "faille-carte unite " + (Ciblable(iid) ? "ciblable" : ""));
                builder.AddAttribute(49, "disabled", !Ciblable(iid));
                builder.AddAttribute(50, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Cibler(iid)));
                builder.AddContent(51, Carte(unite));
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.CloseElement();

            // Le centre : le tour en cours, ou la fin de partie.
            builder.OpenElement(52, "div");
            builder.AddAttribute(53, "class", "faille-centre");
            if (vue["fin"]?.GetValue<bool>() == true)
            {
                builder.OpenElement(54, "p");
                builder.AddAttribute(55, "class", "faille-fin");
                builder.AddContent(56, vue["gagnant"]?.GetValue<int>() == 0 ? T.X("Victoire !") : T.X("Défaite."));
                builder.CloseElement();
                // Null when neither the initial record fetch nor the result call succeeded; the
                // line is then left out.
                if (_bilan is { } bilan)
                {
                    builder.OpenElement(57, "p");
                    builder.AddAttribute(58, "class", "sous-texte");
                    builder.AddContent(59, T.F("Mes parties rapides : {0} victoires sur {1}.", new object[] { bilan.Victoires, bilan.Parties }));
                    builder.AddContent(60, bilan.Contre is { } contre
                        ? " " + T.F("Contre ce joueur : {0} sur {1}.", new object[] { contre.Victoires, contre.Parties })
                        : "");
                    builder.CloseElement();
                }
                // Rejouer calls Commencer, which also frees _resultatEnvoye so the new game can be
                // reported.
                builder.OpenElement(61, "button");
                builder.AddAttribute(62, "type", "button");
                builder.AddAttribute(63, "class", "bouton");
                builder.AddAttribute(64, "disabled", _occupe);
                builder.AddAttribute(65, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Commencer));
                builder.AddContent(66, T.X("Rejouer"));
                builder.CloseElement();
            }
            else
            {
                builder.OpenElement(67, "p");
                builder.AddAttribute(68, "class", "sous-texte");
                builder.AddContent(69, T.F("Tour {0}", new object[] { vue["numero"]?.GetValue<int>() ?? 0 }));
                builder.AddMarkupContent(70, " · ");
                builder.AddContent(71, monTour ? T.X("À toi de jouer") : T.X("Le bot joue…"));
                // The cancel link only appears while a card target or an attack is pending.
                if (_choisie.HasValue || _attaquant.HasValue)
                {
                    builder.AddMarkupContent(72, " · ");
                    builder.OpenElement(73, "button");
                    builder.AddAttribute(74, "type", "button");
                    builder.AddAttribute(75, "class", "lien-plume");
                    builder.AddAttribute(76, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Annuler));
                    builder.AddContent(77, T.X("Annuler le choix"));
                    builder.CloseElement();
                }
                builder.CloseElement();
                builder.AddMarkupContent(78, "\n");
                builder.OpenComponent<Bandeau>(79);
                // The engine's "erreur" field, for instance a rejected move, is shown next to the
                // help message that Aide gives for the pending choice.
                builder.AddComponentParameter(80, "Erreur", vue["erreur"]?.ToString());
                builder.AddComponentParameter(81, "Info", Aide);
                builder.CloseComponent();
            }
            builder.CloseElement();

            // Mon camp : mon plateau, mon Nexus, ma main et les actions.
            builder.OpenElement(82, "div");
            builder.AddAttribute(83, "class", "faille-joueur moi");
            builder.OpenElement(84, "div");
            builder.AddAttribute(85, "class", "faille-plateau");
            foreach (var unite in Liste(moi["plateau"]))
            {
                var iid = (long)unite["iid"]!;
                // A unit is ready only when the engine allows it to attack and its attack is above
                // zero; a unit with atk 0 can never be picked as an attacker.
                var peut = unite["peutAttaquer"]?.GetValue<bool>() == true && (unite["atk"]?.GetValue<int>() ?? 0) > 0;
                builder.OpenElement(86, "button");
                builder.AddAttribute(87, "type", "button");
                builder.AddAttribute(88, "class", "faille-carte unite " + (Ciblable(iid) ? "ciblable" : "")
                    + " " + (_attaquant == iid ? "choisie" : "")
                    + " " + (peut && monTour ? "prete" : ""));
                // My units stay clickable on my turn only when they are a listed target for the
                // chosen card or are ready to attack.
                builder.AddAttribute(89, "disabled", !monTour || !(Ciblable(iid) || peut));
                builder.AddAttribute(90, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ClicUnite(iid, peut)));
                builder.AddContent(91, Carte(unite));
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.AddMarkupContent(92, "\n");
            builder.OpenElement(93, "div");
            builder.AddAttribute(94, "class", "faille-nexus moi-nexus");
            builder.OpenElement(95, "strong");
            builder.AddContent(96, moi["nom"]);
            builder.CloseElement();
            builder.AddMarkupContent(97, " · ♥ ");
            builder.AddContent(98, moi["nexus"]);
            builder.AddMarkupContent(99, " · ");
            builder.OpenElement(100, "span");
            builder.AddAttribute(101, "class", "faille-or");
            builder.AddMarkupContent(102, "◆ ");
            builder.AddContent(103, moi["or"]);
            builder.AddContent(104, " / ");
            builder.AddContent(105, moi["orMax"]);
            builder.CloseElement();
            builder.AddMarkupContent(106, " · ");
            builder.AddContent(107, T.F("{0} au deck", new object[] { moi["deck"]?.GetValue<int>() ?? 0 }));
            builder.CloseElement();
            builder.AddMarkupContent(108, "\n");
            builder.OpenElement(109, "div");
            builder.AddAttribute(110, "class", "faille-main");
            foreach (var carte in Liste(moi["main"]))
            {
                var iid = (long)carte["iid"]!;
                // A missing cost counts as 99 and missing gold as 0, so such a card stays
                // unplayable; with cost 3 and 2 gold the button is disabled, and with cost 3 and 3
                // gold it is enabled.
                var jouable = monTour && (carte["cout"]?.GetValue<int>() ?? 99) <= (moi["or"]?.GetValue<int>() ?? 0);
                builder.OpenElement(111, "button");
                builder.AddAttribute(112, "type", "button");
                builder.AddAttribute(113, "class", "faille-carte main " + (_choisie == iid ? "choisie" : ""));
                builder.AddAttribute(114, "disabled", !jouable || _occupe);
                builder.AddAttribute(115, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Jouer(iid)));
                builder.AddContent(116, Carte(carte));
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.AddMarkupContent(117, "\n");
            builder.OpenElement(118, "div");
            builder.AddAttribute(119, "class", "ligne-actions");
            builder.OpenElement(120, "button");
            builder.AddAttribute(121, "type", "button");
            builder.AddAttribute(122, "class", "bouton");
            builder.AddAttribute(123, "disabled", !monTour || _occupe);
            builder.AddAttribute(124, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, FinTour));
            builder.AddContent(125, T.X("Fin du tour"));
            builder.CloseElement();
            builder.AddMarkupContent(126, "\n");
            builder.OpenElement(127, "button");
            builder.AddAttribute(128, "type", "button");
            builder.AddAttribute(129, "class", "bouton-plume danger");
            builder.AddAttribute(130, "disabled", !monTour || _occupe);
            builder.AddAttribute(131, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Abandonner));
            builder.AddContent(132, T.X("Abandonner"));
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();

            // Le journal, du plus récent au plus ancien.
            builder.OpenElement(133, "details");
            builder.AddAttribute(134, "class", "faille-journal");
            builder.OpenElement(135, "summary");
            builder.AddContent(136, T.X("Journal de la partie"));
            builder.CloseElement();
            builder.AddMarkupContent(137, "\n");
            builder.OpenElement(138, "ol");
            // The engine log is reversed so the newest line comes first.
            foreach (var ligne in Liste(vue["log"]).Select(x => x.ToString()).Reverse())
            {
                builder.OpenElement(139, "li");
                builder.AddContent(140, ligne);
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.CloseElement();
        }

        // Shown under every state, loading and error included, once the adverse deck is known: its
        // champions when the server sent some, otherwise a note when the deck came from the
        // "hasard" source.
        if (_deckAdverse?.Champions is { Count: > 0 } champions)
        {
            builder.OpenElement(141, "p");
            builder.AddAttribute(142, "class", "sous-texte");
            builder.AddContent(143, T.X("Ses champions dans son deck :"));
            builder.AddContent(144, " ");
            builder.AddContent(145, string.Join(", ", champions.Select(c =>
                T.F("{0} ({1} parties)", new object[] { c.Champion, c.Parties }))));
            builder.CloseElement();
        }
        else if (_deckAdverse?.Source == "hasard")
        {
            builder.OpenElement(146, "p");
            builder.AddAttribute(147, "class", "sous-texte");
            builder.AddContent(148, T.X("Pas encore assez de parties : son deck est tiré au hasard (toujours le même)."));
            builder.CloseElement();
        }
        builder.OpenElement(149, "p");
        builder.AddAttribute(150, "class", "sous-texte");
        builder.AddContent(151, T.X("Partie amicale : rien à gagner ni à perdre, ni argent ni jetons."));
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
    }

    /// <summary>
    /// Any ApiErreur stops the setup and shows its message; other exceptions are not caught here.
    /// </summary>
    protected override async Task OnInitializedAsync()
    {
        try
        {
            // Fetched only when the static cache is empty, so later instances reuse the same
            // catalogue.
            _catalogue ??= await Api.CatalogueCartesAsync();
            // Both deck requests are started before either is awaited, so they run at the same
            // time.
            var monDeck = Api.DeckCartesAsync(null);
            var deckAdverse = Api.DeckCartesAsync(Adversaire);
            (_monDeck, _deckAdverse) = (await monDeck, await deckAdverse);
            // A failure to fetch the record is ignored; the game still starts without it.
            try { _bilan = await Api.BilanCartesAsync(Adversaire); } catch (ApiErreur) { }
            await Commencer();
        }
        catch (ApiErreur ex) { _erreurChargement = ex.Message; }
    }

    /// <summary>Un deck serveur résolu en cartes du catalogue (copiées), en tableau JSON.</summary>
    private JsonArray Cartes(DeckCartes deck)
    {
        // Indexes the catalogue by id. Entries without an id are skipped, and for duplicate ids
        // the first entry wins.
        var cartes = _catalogue?["cartes"] as JsonArray ?? [];
        var parId = cartes.OfType<JsonObject>().Where(c => c["id"] is not null)
            .GroupBy(c => (long)c["id"]!).ToDictionary(g => g.Key, g => g.First());
        // Deck ids missing from the catalogue are dropped, and repeated ids give repeated cards.
        // Each card is deep-cloned because a JsonNode can belong to only one parent. For example,
        // deck [5, 5, 9] with no card 9 in the catalogue gives two separate copies of card 5.
        return new JsonArray(deck.Deck.Where(parId.ContainsKey)
            .Select(id => parId[id].DeepClone()).ToArray());
    }

    /// <summary>Lance une nouvelle partie sur le moteur avec les deux decks.</summary>
    private async Task Commencer()
    {
        // Does nothing until both decks are loaded, so Rejouer is a no-op after a failed load.
        if (_monDeck is null || _deckAdverse is null)
            return;
        // The order fixes the engine indexes: the human is player 0 and the bot is player 1, which
        // the render and the result check rely on.
        var joueurs = new JsonArray(
            new JsonObject { ["uid"] = "moi", ["nom"] = Session.Moi?.Nom ?? T.X("Moi"), ["bot"] = false, ["cartes"] = Cartes(_monDeck) },
            new JsonObject { ["uid"] = "lui", ["nom"] = NomAdversaire ?? Adversaire, ["bot"] = true, ["cartes"] = Cartes(_deckAdverse) });
        // Clears any choice left from the previous game so its highlights and targets do not carry
        // over.
        _choisie = _attaquant = null;
        _cibles = [];
        // Le droit d'enregistrer le résultat est relâché à chaque nouvelle
        // partie : sinon, un premier résultat perdu sur le réseau vous
        // empêcherait de noter les parties suivantes.
        _resultatEnvoye = false;
        // The decks go to the engine as a single JSON string, and the first view comes back
        // through Appliquer.
        await Appliquer(JS.InvokeAsync<string>("PartieCartes.nouvelle", joueurs.ToJsonString()));
    }

    /// <summary>Reçoit une vue du moteur, et note le résultat une fois la partie finie.</summary>
    private async Task Appliquer(ValueTask<string> action)
    {
        // Blocks the action buttons until the engine answers; the finally resets it even when the
        // call throws.
        _occupe = true;
        try
        {
            _vue = JsonNode.Parse(await action);
        }
        catch (JSException ex) { _erreurChargement = ex.Message; }
        finally { _occupe = false; }

        // The flag is set before the server call, so a failed call is not retried for this game;
        // the next game starts with the flag cleared.
        if (_vue?["fin"]?.GetValue<bool>() == true && !_resultatEnvoye)
        {
            _resultatEnvoye = true;
            try
            {
                // Reports a win when the engine's winner is player 0, with the turn number
                // reached. The server's reply becomes the new record; an ApiErreur keeps the
                // previous one.
                _bilan = await Api.NoterPartieCartesAsync(Adversaire,
                    _vue["gagnant"]?.GetValue<int>() == 0, _vue["numero"]?.GetValue<int>() ?? 0);
            }
            catch (ApiErreur) { }
        }
    }

    // --- Affichage ---

    // Une cible légale : celles que le moteur a listées pour la carte choisie,
    // ou, pendant une attaque, une unité adverse non furtive et le Nexus adverse.
    private bool Ciblable(long iid) => _cibles.Contains(iid.ToString())
        || (_attaquant.HasValue && EstEnnemi(iid));
    /// <summary>
    /// The Nexus is a target whenever the engine lists it for the chosen card or any attack is
    /// pending.
    /// </summary>
    private bool Ciblable(string nexus) => _cibles.Contains(nexus) || _attaquant.HasValue;

    /// <summary>
    /// Only units on the bot's board that are not stealthy count. A stealthy unit can still be hit
    /// by a card if the engine lists it, but it is never offered as an attack target.
    /// </summary>
    private bool EstEnnemi(long iid) => Liste(_vue?["joueurs"]?[1]?["plateau"])
        .Any(u => (long?)u["iid"] == iid && u["furtif"]?.GetValue<bool>() != true);

    /// <summary>
    /// Clicking the card that is already chosen cancels the choice instead of asking the engine
    /// again.
    /// </summary>
    private async Task Jouer(long iid)
    {
        if (_choisie == iid)
        {
            Annuler();
            return;
        }
        // Choosing a card drops any pending attack, so only one kind of choice is live at a time.
        _attaquant = null;
        // Le moteur liste les cibles légales ; sans cible, la carte se joue tout de suite.
        var cibles = JsonSerializer.Deserialize<List<JsonElement>>(
            await JS.InvokeAsync<string>("PartieCartes.cibles", iid)) ?? [];
        if (cibles.Count == 0)
        {
            // With no target to pick, the card is played at once with a null target.
            await Appliquer(JS.InvokeAsync<string>("PartieCartes.jouer", iid, null));
            return;
        }
        _choisie = iid;
        _cibles = cibles.Select(c => c.ToString()).ToList();
    }

    /// <summary>
    /// If a card is waiting for a target and this unit is listed, the unit becomes that target.
    /// Otherwise, a ready unit toggles as the attacker: a second click on the same unit clears it,
    /// and picking one drops any chosen card.
    /// </summary>
    private async Task ClicUnite(long iid, bool peutAttaquer)
    {
        if (_choisie.HasValue && _cibles.Contains(iid.ToString()))
            await Cibler(iid);
        else if (peutAttaquer)
            (_attaquant, _choisie, _cibles) = (_attaquant == iid ? null : iid, null, []);
    }

    /// <summary>
    /// Boxing the id keeps it a number for the engine, while the Nexus passes the string "nexus"
    /// through the same method.
    /// </summary>
    private Task Cibler(long iid) => Cibler((object)iid);

    /// <summary>
    /// A chosen card takes precedence over an attack. The choice is cleared before the engine call
    /// so its highlights vanish whatever the engine replies, and a click with neither choice set
    /// does nothing.
    /// </summary>
    private async Task Cibler(object cible)
    {
        if (_choisie is { } id)
        {
            _choisie = null;
            _cibles = [];
            await Appliquer(JS.InvokeAsync<string>("PartieCartes.jouer", id, cible));
        }
        else if (_attaquant is { } attaquant)
        {
            _attaquant = null;
            await Appliquer(JS.InvokeAsync<string>("PartieCartes.attaquer", attaquant, cible));
        }
    }

    /// <summary>
    /// Clears both choices and the target list in one step.
    /// </summary>
    private void Annuler() => (_choisie, _attaquant, _cibles) = (null, null, []);

    /// <summary>
    /// Drops any half-made choice so it cannot outlive the turn.
    /// </summary>
    private async Task FinTour()
    {
        Annuler();
        await Appliquer(JS.InvokeAsync<string>("PartieCartes.finTour"));
    }

    /// <summary>
    /// The resulting view goes through Appliquer, so a conceded game that ends is reported like any
    /// other.
    /// </summary>
    private Task Abandonner() => Appliquer(JS.InvokeAsync<string>("PartieCartes.abandon"));

    /// <summary>Échap défait le choix en cours, ou ferme la partie.</summary>
    private void Touche(KeyboardEventArgs e)
    {
        if (e.Key == "Escape")
        {
            if (_choisie.HasValue || _attaquant.HasValue)
                Annuler();
            else
                _ = Fermer();
        }
    }

    /// <summary>Rien n'est en jeu : on peut quitter la partie à tout moment.</summary>
    private Task Fermer() => SurFermeture.InvokeAsync();

    /// <summary>Une carte du plateau ou de la main.</summary>
    private RenderFragment Carte(JsonNode c) => builder =>
    {
        var image = c["image"]?.ToString();
        var type = c["type"]?.ToString();
        builder.OpenElement(0, "span");
        builder.AddAttribute(1, "class", "carte-faille rarete-" + c["rarete"] + " type-" + type);
        // The image URL is passed as a CSS custom property so the stylesheet decides how to show
        // it; with no image, the style is empty.
        builder.AddAttribute(2, "style", string.IsNullOrEmpty(image) ? "" : "--image: url('" + image + "')");
        builder.OpenElement(3, "span");
        builder.AddAttribute(4, "class", "carte-cout");
        builder.AddContent(5, c["cout"]);
        builder.CloseElement();
        builder.AddMarkupContent(6, "\n");
        builder.OpenElement(7, "span");
        builder.AddAttribute(8, "class", "carte-nom");
        builder.AddContent(9, c["nom"]);
        builder.CloseElement();
        // Keywords are joined with a middle dot, and the span is left out when the list is missing
        // or empty.
        if (Liste(c["mots_cles"]).Any())
        {
            builder.OpenElement(10, "span");
            builder.AddAttribute(11, "class", "carte-mots");
            builder.AddContent(12, string.Join(" · ", Liste(c["mots_cles"]).Select(m => m.ToString())));
            builder.CloseElement();
        }
        if (c["texte"]?.ToString() is { Length: > 0 } texte)
        {
            builder.OpenElement(13, "span");
            builder.AddAttribute(14, "class", "carte-texte");
            builder.AddContent(15, texte);
            builder.CloseElement();
        }
        // Attack and health are shown only for cards of type "champion" or "objet".
        if (type is "champion" or "objet")
        {
            builder.OpenElement(16, "span");
            builder.AddAttribute(17, "class", "carte-stats");
            builder.OpenElement(18, "span");
            builder.AddMarkupContent(19, "⚔ ");
            builder.AddContent(20, c["atk"]);
            builder.CloseElement();
            builder.OpenElement(21, "span");
            builder.AddMarkupContent(22, "♥ ");
            builder.AddContent(23, c["pv"]);
            builder.CloseElement();
            builder.CloseElement();
        }
        // The shield icon appears only when the node's "bouclier" is true; a missing field counts
        // as no shield.
        if (c["bouclier"]?.GetValue<bool>() == true)
        {
            builder.OpenElement(24, "span");
            builder.AddAttribute(25, "class", "carte-bouclier");
            builder.AddAttribute(26, "title", T.X("Bouclier"));
            builder.AddMarkupContent(27, "🛡");
            builder.CloseElement();
        }
        builder.CloseElement();
    };

    // La partie ne survit pas au composant : on prévient le moteur à sa fermeture.
    public async ValueTask DisposeAsync()
    {
        try { await JS.InvokeVoidAsync("PartieCartes.fermer"); }
        catch (Exception ex) when (ex is JSDisconnectedException or JSException or TaskCanceledException)
        {
        }
    }
}
