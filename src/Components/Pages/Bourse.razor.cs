/*
 * Drives a payments page with five tabs: Cup tickets, the organisations' shop, tokens, the Forfait
 * Parfait plan and invoices. /boutique opens it on the shop tab. ChargerAsync loads tickets,
 * tokens and the plan directly. Invoices, shop, certification, Ironman events and orders each fall
 * back to null or empty on ApiErreur. Most purchases run an Api call through Agir, with
 * PeutPayerParCarte first for card payments, then hand the ResultatAchat to Regler. Regler either
 * reports an immediate payment or opens a checked Stripe address through NavigationSite. From
 * OnInitialized to Dispose the page listens to NavigationSite.AccueilAffiche and reloads when the
 * user comes back.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Storage;
using garnevan.sydario.com.Components.Grimoire;
using garnevan.sydario.com.Components.Ornements;
using garnevan.sydario.com.Services;
using garnevan.sydario.com.Services.Api;

namespace garnevan.sydario.com.Components.Pages;

/// <summary>
/// La bourse : billets de Cup, boutique des organisations, jetons,
/// Forfait Parfait et factures.
/// </summary>
[Route("/bourse")]
[Route("/boutique")]
public class Bourse : PageGrimoire
{
    /// <summary>Les onglets de la page.</summary>
    private static IReadOnlyList<(string Cle, string Titre)> OngletsChoix =>
    [
        ("billets", T.X("Billets de Cup")),
        ("boutique", T.X("La boutique")),
        ("jetons", T.X("Jetons")),
        ("forfaits", T.X("Forfait Parfait")),
        ("factures", T.X("Factures")),
    ];

    /// <summary>
    /// Shared navigation service. The page subscribes to its AccueilAffiche event and opens site
    /// paths through Ouvrir from header and tab buttons. Regler passes its checked checkout address
    /// to OuvrirPuisAsync together with the site path to return to.
    /// </summary>
    [Inject] private NavigationSite Site { get; set; } = null!;

    /// <summary>
    /// Ticket state from the last load, null until ChargerAsync has run. Its cup list gives _cup
    /// its default and fills the cup select. OngletBillets is rendered only once it is set.
    /// </summary>
    private MesBillets? _billets;
    /// <summary>
    /// Key of the visible tab, one of the keys listed in OngletsChoix. BuildRenderTree compares it
    /// to pick the tab body, so an unknown key renders no body at all. It starts on tickets and
    /// OnInitialized switches it to the shop for the /boutique route.
    /// </summary>
    private string _onglet = "billets";
    /// <summary>
    /// Token data from the last load. Besides feeding the token tab, it is the first source read by
    /// Mode and RegionFiscale, so it decides whether card payments are offered and whether a region
    /// is known.
    /// </summary>
    private MesJetons? _jetons;
    /// <summary>
    /// Plan data, also the fallback source of Mode and RegionFiscale while _jetons is null.
    /// ChoisirCupForfait replaces it with a quote for another cup without reloading the rest of the
    /// page.
    /// </summary>
    private MonForfait? _forfait;
    /// <summary>
    /// Invoices, set to null after an ApiErreur. In that case the invoice tab shows the Bientot
    /// placeholder instead of the list.
    /// </summary>
    private MesFactures? _factures;
    /// <summary>
    /// Shop catalogue, set to null after an ApiErreur, which makes the shop tab show the Bientot
    /// placeholder. Its PaiementEnLigne flag also disables the card button in the article sheet.
    /// </summary>
    private Boutique? _boutique;
    /// <summary>Mes commandes passées dans la boutique.</summary>
    private IReadOnlyList<MaCommande> _commandes = [];
    /// <summary>
    /// Article whose sheet is open; the first Fenetre is open exactly while this is non-null.
    /// OuvrirArticle first sets the showcase entry, then swaps in the fuller record when the API
    /// answers.
    /// </summary>
    private ArticleBoutique? _article;
    /// <summary>
    /// Price quote for _article, taken with the options that were current when it was asked. It is
    /// cleared on open and on close, so a quote never shows under another article.
    /// </summary>
    private DevisBoutique? _devisArticle;
    /// <summary>
    /// Order form fields read by Commande. OuvrirArticle resets quantity, size and the three
    /// personalisation fields for each article but leaves _adresse alone, so a typed delivery
    /// address carries over to the next article.
    /// </summary>
    private int _quantite = 1;
    private string _taille = "";
    private string _persoNom = "";
    private string _persoNumero = "";
    private string _persoMessage = "";
    private string _adresse = "";
    /// <summary>
    /// Id of the order whose address edit form is open; null means every reminder shows its confirm
    /// and change buttons. Only one order can be edited at a time, because a single id is kept.
    /// </summary>
    private long? _adresseCommande;
    /// <summary>
    /// Text of that edit form. It is prefilled with the order's current address when the form
    /// opens, and ConfirmerAdresse sends it on submit.
    /// </summary>
    private string _nouvelleAdresse = "";
    /// <summary>
    /// Invoice chosen for download; non-null opens the invoice dialog. OuvrirFacture clears it, the
    /// code and the password only after the PDF has been saved, so a failed attempt keeps what was
    /// typed.
    /// </summary>
    private FactureResume? _facturePdf;
    private string _codePdf = "";
    private string _motDePassePdf = "";
    /// <summary>
    /// Cup picked in the form for other players. ChargerAsync sets it to the first cup only while
    /// it is empty, so a choice survives reloads. With no cups it stays empty.
    /// </summary>
    private string _cup = "";
    /// <summary>
    /// Raw text of player names for DevisAutres, split by Noms on commas, semicolons and line
    /// breaks.
    /// </summary>
    private string _autres = "";
    /// <summary>
    /// Cup chosen for the plan quote. Empty means no choice yet: callers then send null and keep
    /// the cup the API picked, so later reloads and the purchase ask for that same cup.
    /// </summary>
    private string _cupForfait = "";
    /// <summary>
    /// Gift quote for the player named in _cadeauJoueur. Editing the name clears it, so a quote is
    /// never shown next to a name other than the one it was asked for.
    /// </summary>
    private ForfaitCadeau? _cadeau;
    private string _cadeauJoueur = "";
    /// <summary>
    /// Cup for the gift quote. DevisCadeau fills it from the cup the API chose and ChoisirCupCadeau
    /// changes it. When empty, null is sent so the API chooses.
    /// </summary>
    private string _cupCadeau = "";
    /// <summary>
    /// Key sent as the gift signature. The select lists forfait.SignaturesCadeau; this starting key
    /// is what gets sent if the user never touches the select.
    /// </summary>
    private string _signature = "username";
    /// <summary>
    /// Ticket quote on display. It is shown only under the cup card whose key equals _devisCup, and
    /// AcheterBillets does nothing while it is null.
    /// </summary>
    private Devis? _devis;
    /// <summary>Le paiement par carte réel est ouvert.</summary>
    private const bool CarteReelleOuverte = true;
    /// <summary>
    /// Vrai sur la page <c>/boutique</c> : la boutique s'ouvre par défaut.
    /// Sur <c>/bourse</c>, ce sont les billets.
    /// </summary>
    private bool _parBoutique;
    /// <summary>
    /// Certification status, null after an ApiErreur. Then Certifie falls back to the profile flag,
    /// and the shop tab shows its fixed perks list or the fallback price.
    /// </summary>
    private MaCertification? _certification;
    /// <summary>
    /// Ironman events still open for registration. After an ApiErreur it is empty, which hides the
    /// Ironman section of the shop tab entirely.
    /// </summary>
    private IReadOnlyList<IronmanResume> _ironmans = [];
    private string? _devisCup;
    /// <summary>
    /// The exact request that produced _devis. AcheterBillets resends it, so the purchase carries
    /// the same cup, recipients, typed names and span as the quote the user saw.
    /// </summary>
    private DemandeDevis? _demande;
    /// <summary>
    /// Reserve counts typed per cup key. A cup without an entry counts as 1, and ChoisirReserve
    /// stores only positive values.
    /// </summary>
    private readonly Dictionary<string, int> _reserves = [];

    protected override void OnInitialized()
    {
        // Nav.Uri is made relative to the base and the query string is cut off. Example: the
        // relative path boutique?x=1 gives boutique, so /boutique with or without a query opens
        // the shop tab, while /bourse keeps tickets.
        _parBoutique = Nav.ToBaseRelativePath(Nav.Uri).Split('?')[0] == "boutique";
        if (_parBoutique)
        {
            _onglet = "boutique";
        }
        // Subscribed here and removed in Dispose. Without the removal, NavigationSite would keep
        // calling SurRetourSite on a page that is gone and keep it alive.
        Site.AccueilAffiche += SurRetourSite;
        base.OnInitialized();
    }

    public override void Dispose()
    {
        // Unsubscribes before the base disposal, so the event can no longer reach this instance
        // once it is torn down.
        Site.AccueilAffiche -= SurRetourSite;
        base.Dispose();
    }

    /// <summary>
    /// The certification response wins when it loaded: its flag, true or false, is used even if the
    /// profile says otherwise. The profile flag counts only while _certification is null, and with
    /// no profile either the result is false.
    /// </summary>
    private bool Certifie => _certification?.Certifie ?? Moi?.Certifie ?? false;

    /// <summary>
    /// Le mode de paiement : celui des jetons, sinon celui du forfait.
    /// Vaut <c>"test"</c>, <c>"demo"</c> ou <c>"reel"</c> ; nul avant le
    /// premier chargement.
    /// </summary>
    private string? Mode => _jetons?.ModePaiement ?? _forfait?.ModePaiement;

    /// <summary>
    /// Vrai en <c>test</c> et <c>reel</c>, là où Stripe prend les cartes, et
    /// tant que le mode est inconnu.
    /// </summary>
    private bool CarteOuverte =>
        Mode == "test" || (Mode is null or "reel");

    /// <summary>Le message du paiement fermé.</summary>
    private static string MessageAlpha =>
        T.X("Bientôt : le paiement par carte ouvrira après l'alpha.");

    /// <summary>Le message du mode <c>demo</c>.</summary>
    private static string MessageDemo =>
        T.X("Mode démo : le paiement est simulé, rien n'est envoyé ni débité.");

    /// <summary>
    /// La région fiscale : celle des jetons, sinon celle du forfait, sinon
    /// celle du profil. <c>null</c> tant qu'aucun ne l'a dit.
    /// </summary>
    private string? RegionFiscale =>
        _jetons?.RegionFiscale ?? _forfait?.RegionFiscale ?? Moi?.RegionFiscale;

    /// <summary>Le nom affiché d'un forfait.</summary>
    private static string NomForfait(string f) => f switch
    {
        "premium" => T.X("Premium"),
        "deluxe" => T.X("Deluxe"),
        _ => T.X("Gratuit"),
    };

    /// <summary>L'icône d'un avantage de la certification.</summary>
    private static string IconeAvantage(string cle) => cle switch
    {
        "sceau" => "🛡",
        "badge" => "🏆",
        "billets" => "🎟",
        "discord" => "💬",
        _ => "✦",
    };

    /// <summary>
    /// Au retour du site, la bourse est relue sur le réseau, sans recharger
    /// la page.
    /// </summary>
    private void SurRetourSite() =>
        InvokeAsync(async () =>
        {
            // InvokeAsync runs the reload on the component's dispatcher, so state changes and
            // StateHasChanged happen on the renderer's context whatever thread raises the event.
            // The scope from ApiBriberixHttp.ForcerReseau is disposed as soon as RechargerAsync
            // finishes. It covers only the page data, not the session refresh that follows.
            using (ApiBriberixHttp.ForcerReseau())
            {
                await RechargerAsync();
            }
            // The session is refreshed after the page data, outside the scope above.
            await Session.RafraichirAsync();
            // An explicit render is needed here. A handler of a service event does not trigger one
            // the way a UI event callback does.
            StateHasChanged();
        });

    /// <summary>
    /// Tickets, tokens and the plan are awaited without a catch. An ApiErreur in any of them leaves
    /// ChargerAsync early, and the optional sections after it stay as they were. The calls run one
    /// after another, with tickets first so _cup can take its default before the other forms read
    /// it.
    /// </summary>
    protected override async Task ChargerAsync()
    {
        _billets = await Api.MesBilletsAsync();
        // Only an empty _cup takes the first cup's key, so a user's choice is never overwritten by
        // a reload. With no cups it stays empty.
        if (_cup.Length == 0)
        {
            _cup = _billets.Cups.FirstOrDefault()?.Cle ?? "";
        }
        _jetons = await Api.MesJetonsAsync();
        // La cup choisie est gardée quand la page se recharge.
        _forfait = await Api.MonForfaitAsync(_cupForfait.Length > 0 ? _cupForfait : null);
        // The API's chosen cup is kept so the next load asks for it. Example: the first load sends
        // null, the quote names cup k, _cupForfait becomes k and the next load sends k. If the
        // plan comes back without a quote, the previous value stays.
        _cupForfait = _forfait.Devis?.CupChoisie ?? _cupForfait;
        // Les factures sont facultatives : jamais une panne de la page.
        try
        {
            _factures = await Api.FacturesAsync();
        }
        catch (ApiErreur)
        {
            _factures = null;
        }
        // La boutique est facultative : un build plus ancien ne connaît pas
        // la route, la bourse reste complète.
        try
        {
            _boutique = await Api.BoutiqueAsync();
        }
        catch (ApiErreur)
        {
            _boutique = null;
        }
        // La certification est facultative aussi.
        try
        {
            _certification = await Api.MaCertificationAsync();
        }
        catch (ApiErreur)
        {
            _certification = null;
        }
        try
        {
            // Only upcoming events are requested, and only those in the inscriptions state are
            // kept. Events that are upcoming but not open for registration never get a buy button.
            var tous = await Api.IronmansAsync("a-venir");
            _ironmans = tous.Where(i => i.Etat == "inscriptions").ToList();
        }
        catch (ApiErreur)
        {
            _ironmans = [];
        }
        try
        {
            // Orders feed both the list on the shop tab and the address reminders shown above
            // every tab. On failure both disappear, since the list is empty.
            _commandes = await Api.MesCommandesAsync();
        }
        catch (ApiErreur)
        {
            _commandes = [];
        }
    }

    private string NomCup(string cle) =>
        _billets?.Cups.FirstOrDefault(c => c.Cle == cle)?.Nom ?? R?.NomCup(cle) ?? cle;

    /// <summary>Les noms tapés, séparés par une virgule, un point-virgule ou un retour.</summary>
    private static string[] Noms(string texte) =>
        texte.Split([',', ';', '\n'], StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);

    /// <summary>
    /// Quote for a cup, either for the current user or for teammates given by id. etendue is
    /// semaine or trimestre, passed by the cup card buttons, and no typed names are sent on this
    /// path.
    /// </summary>
    private Task Devis(string cup, bool pourMoi, IReadOnlyList<long> coequipiers, string etendue) =>
        Devis2(new DemandeDevis(cup, pourMoi, coequipiers, Array.Empty<string>(), etendue));

    /// <summary>
    /// Quote for players typed by name in the form for other players, for the cup in _cup and one
    /// week, with no ids. Example: "a, b;" then a line break and " c," gives a, b and c, since
    /// pieces that are empty after trimming are dropped.
    /// </summary>
    private Task DevisAutres() =>
        Devis2(new DemandeDevis(_cup, false, Array.Empty<long>(), Noms(_autres), "semaine"));

    /// <summary>
    /// Le prix, avec ses taxes et ses jetons, avant de taper la carte.
    /// </summary>
    private async Task Devis2(DemandeDevis demande)
    {
        // The result lands in a local first. The three fields change together, and only when Agir
        // returns true, so a failed quote leaves the previous quote, its cup and its request
        // untouched.
        Devis? devis = null;
        if (await Agir(async () => devis = await Api.DevisBilletsAsync(demande)))
        {
            _devis = devis;
            _devisCup = demande.Cup;
            _demande = demande;
        }
    }

    /// <summary>
    /// Avant tout achat par carte : le mode de paiement doit le permettre et
    /// la région fiscale doit être connue.
    /// </summary>
    private bool PeutPayerParCarte()
    {
        // Demo mode is checked first and answered with an info message, not an error. CarteOuverte
        // alone would be false in demo too, and the alpha message would be shown instead.
        if (Mode == "demo")
        {
            Info = MessageDemo;
            return false;
        }
        // Past the demo check, only a mode other than test, reel or unknown reaches this branch,
        // and it gets the alpha message.
        if (!CarteOuverte)
        {
            Info = MessageAlpha;
            return false;
        }
        // Taxes depend on the region, so a card purchase stops until tokens, plan or profile
        // reports one. The CodeErreur value region_requise makes BuildRenderTree add a link to the
        // settings page under the banner.
        if (string.IsNullOrEmpty(RegionFiscale))
        {
            Erreur = T.X("Indique d'abord où tu habites (les taxes en dépendent) : Les sceaux → Identité → Région.");
            CodeErreur = "region_requise";
            return false;
        }
        return true;
    }

    /// <summary>
    /// Le devis n'est pas le prix : l'achat repart avec les mêmes choix,
    /// l'API recalcule tout et ouvre Stripe, ou livre l'achat tout seul
    /// s'il se paie en jetons.
    /// </summary>
    private async Task AcheterBillets()
    {
        // A quote and its request are both required before the gate runs. The pattern copies
        // _demande into a local, so the request sent is the one captured here even if the fields
        // change while the call is awaited.
        if (_devis is null || _demande is not { } demande || !PeutPayerParCarte())
        {
            return;
        }

        ResultatAchat? r = null;
        if (!await Agir(async () => r = await Api.AcheterBilletsAsync(demande)))
        {
            return;
        }

        // The quote, its cup and its request are cleared before Regler, so the table disappears
        // whatever Regler then shows, payment or message.
        _devis = null;
        _devisCup = null;
        _demande = null;
        // The last argument is the site path handed to NavigationSite with the checkout address.
        // Regler does not use it when the purchase comes back already paid.
        await Regler(r!, T.X("Les billets sont à toi."), "/tableau?tab=billets");
    }

    /// <summary>
    /// Le nombre de billets à mettre en réserve pour une cup, 1 par défaut.
    /// </summary>
    private int NombreReserve(string cup) => _reserves.GetValueOrDefault(cup, 1);

    /// <summary>
    /// Any text that is not a positive integer falls back to 1. Example: 3 gives 3, while 0, -2,
    /// 2.5 or an empty field give 1. No upper bound is applied at this point.
    /// </summary>
    private void ChoisirReserve(string cup, ChangeEventArgs e) =>
        _reserves[cup] = int.TryParse(e.Value?.ToString(), out var n) && n > 0 ? n : 1;

    private async Task Reserver(string cup)
    {
        // The count is read at click time from _reserves, so the success message shows the number
        // actually sent.
        var nombre = NombreReserve(cup);
        ResultatAchat? r = null;
        if (await Agir(async () => r = await Api.ReserverBilletsAsync(cup, nombre, false)))
        {
            // Goes through Regler like a card purchase: a paid result reports and reloads, and
            // anything else is treated as a checkout to open.
            await Regler(r!, T.F("{0} billet(s) en réserve.", nombre), "/tableau?tab=billets");
        }
    }

    /// <summary>
    /// Le sort d'un paiement : payé sur-le-champ (jetons) ou une page Stripe à
    /// ouvrir. Seule une adresse de Stripe est ouverte.
    /// </summary>
    private async Task Regler(ResultatAchat r, string succes, string vers)
    {
        // paye means the API settled the purchase itself, for example in tokens. The page only
        // reports it and reloads, and vers is not used.
        if (r.Statut == "paye")
        {
            Info = T.F("C'est payé : {0}", succes);
            await RechargerAsync();
            return;
        }
        // Any other result needs a checkout. If cards are closed, the mode message replaces it and
        // nothing opens.
        if (!CarteOuverte)
        {
            Info = Mode == "demo" ? MessageDemo : MessageAlpha;
            return;
        }
        // The address must parse as absolute and pass EstStripe. An http scheme, an explicit
        // non-default port, user info before the host or a subdomain of the accepted hosts all
        // fail. A failure is logged under Bourse without throwing, an error is shown, and nothing
        // opens.
        if (!Uri.TryCreate(r.Url, UriKind.Absolute, out var d) || !EstStripe(d))
        {
            Journal.Noter(new InvalidOperationException(
                "Adresse de paiement refusée (pas checkout.stripe.com)."), "Bourse");
            Erreur = T.X("Le paiement n'a pas pu s'ouvrir en toute sécurité. Réessaie plus tard ou écris au support.");
            return;
        }

        // The notice is set before opening. In test mode it names the test card; otherwise it asks
        // the user to come back to the home page, which raises AccueilAffiche and triggers
        // SurRetourSite.
        Info = Mode == "test"
            ? T.X("Mode test : Stripe s'ouvre avec la carte d'essai 4242 4242 4242 4242 (rien n'est débité). Reviens à l'accueil une fois payé.")
            : T.X("Le paiement s'ouvre (connecté au site, puis Stripe). Reviens à l'accueil une fois payé : tout sera relu.");
        // NavigationSite receives both the site path and the checkout address. The page does not
        // wait for the payment to finish; the later reload comes from SurRetourSite.
        await Site.OuvrirPuisAsync(vers, d);
    }

    /// <summary>
    /// Un paquet de jetons achetés : son prix et ses taxes vont à Stripe.
    /// </summary>
    private async Task AcheterJetons(PaquetJetons p)
    {
        // The gate runs before any API call, so no purchase is started when cards cannot be used.
        if (!PeutPayerParCarte())
        {
            return;
        }

        ResultatAchat? r = null;
        if (await Agir(async () => r = await Api.AcheterJetonsAsync(p.Cle)))
        {
            // Regler decides from the result whether the pack is already credited or a checkout
            // must open. The success text uses the pack's Total, bonus included.
            await Regler(r!, T.F("{0} jetons.", p.Total), "/tableau?tab=jetons");
        }
    }

    /// <summary>
    /// Le devis du forfait suit la cup choisie : on rappelle l'API avec elle.
    /// </summary>
    private async Task ChoisirCupForfait(string cup)
    {
        // The cup is stored before the call, so the quote view shows the selection at once.
        // _forfait is replaced only when the call returns.
        _cupForfait = cup;
        await Agir(async () => _forfait = await Api.MonForfaitAsync(cup));
    }

    /// <summary>
    /// Le forfait, au prix de la cup choisie.
    /// </summary>
    private async Task AcheterForfait()
    {
        if (!PeutPayerParCarte())
        {
            return;
        }

        ResultatAchat? r = null;
        // An empty cup is sent as null, which leaves the choice to the API, as on the first load.
        if (await Agir(async () => r = await Api.AcheterForfaitAsync(_cupForfait.Length > 0 ? _cupForfait : null)))
        {
            // Plan purchases return to the premium tab of the site's board.
            await Regler(r!, T.X("ton Forfait Parfait est actif."), "/tableau?tab=premium");
        }
    }

    /// <summary>
    /// Le devis du forfait à offrir au joueur nommé, avec la cup que l'API choisit.
    /// </summary>
    private async Task DevisCadeau()
    {
        // The cup is cleared first, then filled from the cup the API chose for this player. It
        // stays empty when no quote came back.
        _cupCadeau = "";
        // The name is trimmed before sending. ChoisirCupCadeau and OffrirForfait trim it the same
        // way, so all three calls name the same player.
        await Agir(async () => _cadeau = await Api.ForfaitCadeauAsync(_cadeauJoueur.Trim()));
        _cupCadeau = _cadeau?.Devis?.CupChoisie ?? "";
    }

    private async Task ChoisirCupCadeau(string cup)
    {
        _cupCadeau = cup;
        // Same player, now with an explicit cup. The quote is replaced only when the call returns.
        await Agir(async () => _cadeau = await Api.ForfaitCadeauAsync(_cadeauJoueur.Trim(), cup));
    }

    /// <summary>
    /// Le forfait offert au joueur qui le nomme.
    /// </summary>
    private async Task OffrirForfait()
    {
        // A gift needs a quote first, then the card gate, so nothing is sent for a player who was
        // never looked up.
        if (_cadeau is null || !PeutPayerParCarte())
        {
            return;
        }

        ResultatAchat? r = null;
        // The display name is read from the quoted player before the call, so the success message
        // names the person the quote was for.
        var nom = _cadeau.Joueur.Nom;
        if (await Agir(async () => r = await Api.OffrirForfaitAsync(
            _cadeauJoueur.Trim(), _signature, _cupCadeau.Length > 0 ? _cupCadeau : null)))
        {
            await Regler(r!, T.F("le Forfait Parfait est offert à {0}.", nom), "/tableau?tab=premium");
            // The quote is dropped only after Regler and only on success, so a failed gift keeps
            // it on screen for another try.
            _cadeau = null;
        }
    }

    /// <summary>
    /// La vitrine d'articles : vignette, nom, organisation, prix.
    /// </summary>
    private RenderFragment Vitrine(IReadOnlyList<ArticleBoutique> articles) => __builder =>
    {
        // Each article card is a button. Sequence numbers here start at 1262 and must stay fixed
        // literals: the renderer's diff matches frames by them. They repeat on every loop pass.
        __builder.OpenElement(1262, "div");
        __builder.AddAttribute(1263, "class", "vitrine");
        foreach (var a in articles)
        {
            __builder.OpenElement(1265, "button");
            __builder.AddAttribute(1266, "type", "button");
            __builder.AddAttribute(1267, "class", "carte-article");
            // The lambda captures the loop variable a, which is a fresh variable on each foreach
            // pass, so each card opens its own article.
            __builder.AddAttribute(1268, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OuvrirArticle(a)));
            // The first image with a non-null Url becomes the thumbnail. Articles without one get
            // the bag placeholder instead.
            if (a.Images?.FirstOrDefault(i => i.Url is not null)?.Url is { } image)
            {
                __builder.OpenElement(1270, "img");
                __builder.AddAttribute(1271, "src", image);
                // alt is added without a value, marking the thumbnail as decorative, since the
                // name follows as text.
                __builder.AddAttribute(1272, "alt");
                __builder.AddAttribute(1273, "loading", "lazy");
                __builder.CloseElement();
            }
            else
            {
                __builder.AddMarkupContent(1275, "<span class=\"carte-article-vide\">🛍</span>");
            }
            __builder.OpenElement(1276, "strong");
            // AddContent encodes text, so names from the API are shown literally. AddMarkupContent
            // is kept for fixed strings only.
            __builder.AddContent(1278, a.Nom);
            __builder.CloseElement();
            __builder.OpenElement(1280, "span");
            __builder.AddAttribute(1281, "class", "sous-texte");
            __builder.AddContent(1283, a.Organisation?.Nom);
            __builder.CloseElement();
            __builder.OpenElement(1285, "span");
            __builder.AddAttribute(1286, "class", "carte-article-prix");
            __builder.AddContent(1288, a.Prix);
            __builder.CloseElement();
            __builder.CloseElement();
        }
        __builder.CloseElement();
    };

    /// <summary>
    /// Payée, expédiée ou livrée : c'est l'état du grimoire, pas un jugement
    /// de la page.
    /// </summary>
    private static string EtatCommande(MaCommande c) =>
        c.ExpedieeLe is { } e ? T.F("expédiée le {0}", e.ToLocalTime().ToString("d MMMM")) :
        c.PayeeLe is { } p ? T.F("payée le {0}", p.ToLocalTime().ToString("d MMMM")) :
        c.Etat is not null ? c.Etat : "";

    private async Task OuvrirArticle(ArticleBoutique a)
    {
        // The showcase entry is shown at once, and the form and quote are reset so choices from a
        // previous article never carry over. The delivery address is kept.
        _article = a;
        _devisArticle = null;
        _quantite = 1;
        _taille = "";
        _persoNom = "";
        _persoNumero = "";
        _persoMessage = "";
        try
        {
            // The fuller record replaces the showcase entry when it arrives. On ApiErreur the
            // entry stays, as the comment below says.
            _article = await Api.ArticleBoutiqueAsync(a.Id);
        }
        catch (ApiErreur)
        {
            // La fiche de la vitrine suffit.
        }
    }

    private void FermerArticle()
    {
        // Closing clears the quote too, so reopening the same article starts without a stale
        // price.
        _article = null;
        _devisArticle = null;
    }

    /// <summary>
    /// Built fresh on each call from the form, so the quote and both purchases send whatever the
    /// form holds at that moment. Example: quantity 0 or 35 gives 1 or 20. An empty size gives
    /// null. Personalisation "  7 " gives 7 and blank text gives null. The address is trimmed and
    /// sent even when empty.
    /// </summary>
    private CommandeBoutique Commande() => new(
        Math.Clamp(_quantite, 1, 20),
        _taille.Length > 0 ? _taille : null,
        _persoNom.Trim() is { Length: > 0 } n ? n : null,
        _persoNumero.Trim() is { Length: > 0 } m ? m : null,
        _persoMessage.Trim() is { Length: > 0 } t ? t : null,
        _adresse.Trim());

    /// <summary>Le prix exact de l'article : livraison incluse, les jetons aussi.</summary>
    private async Task DevisArticle()
    {
        // Does nothing without an open article. The button that calls it also requires a non-blank
        // address.
        if (_article is { } a)
        {
            await Agir(async () => _devisArticle = await Api.DevisBoutiqueAsync(a.Id, Commande()));
        }
    }

    /// <summary>
    /// Payer par carte : Stripe prend les articles comme les billets.
    /// </summary>
    private async Task AcheterArticle()
    {
        // The sheet closes only after the API accepted the order. Regler then reports the result
        // or opens the payment, with /boutique as the return path.
        if (_article is not { } a || !PeutPayerParCarte())
        {
            return;
        }
        ResultatAchat? r = null;
        if (!await Agir(async () => r = await Api.AcheterArticleAsync(a.Id, Commande())))
        {
            return;
        }
        FermerArticle();
        await Regler(r!, T.F("ta commande « {0} » est passée.", a.Nom), "/boutique");
    }

    /// <summary>Payer avec les jetons : la commande part aussitôt.</summary>
    private async Task AcheterArticleEnJetons()
    {
        // Token payment skips PeutPayerParCarte: no card is used, so neither the mode nor the
        // region is checked here.
        if (_article is not { } a)
        {
            return;
        }
        AchatJetonsBoutique? r = null;
        if (!await Agir(async () => r = await Api.AcheterArticleEnJetonsAsync(a.Id, Commande())))
        {
            return;
        }
        FermerArticle();
        // The API's message wins, otherwise a fallback built with the article name. The full
        // reload then refreshes the token balance and the order list.
        Info = r?.Message ?? T.F("C'est payé : {0}", a.Nom);
        await RechargerAsync();
    }

    /// <summary>
    /// Confirme l'adresse de livraison d'une commande, telle quelle ou changée.
    /// </summary>
    private async Task ConfirmerAdresse(MaCommande c, string? adresse)
    {
        string? message = null;
        // A null adresse confirms the address on record; otherwise the trimmed new text is sent.
        // On success the edit form closes and only the order list is fetched again, which removes
        // the reminder once the order reports its address confirmed.
        if (await Agir(async () => message = await Api.ConfirmerAdresseCommandeAsync(c.Id, adresse?.Trim())))
        {
            Info = message ?? T.X("Adresse confirmée.");
            _adresseCommande = null;
            _commandes = await Api.MesCommandesAsync();
        }
    }

    /// <summary>
    /// Le PDF s'ouvre avec le code et le mot de passe : l'API déchiffre, la
    /// page l'enregistre dans Téléchargements et le montre.
    /// </summary>
    private async Task OuvrirFacture()
    {
        if (_facturePdf is not { } f)
        {
            return;
        }

        byte[]? pdf = null;
        // The code is trimmed but the password is sent as typed, since spaces may be part of it.
        if (!await Agir(async () => pdf = await Api.PdfFactureAsync(f.Id, _codePdf.Trim(), _motDePassePdf)))
        {
            return;
        }

        // The file goes to the Downloads folder under the user profile when that folder exists,
        // otherwise to the temporary folder.
        var maison = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), "Downloads");
        var dossier = Directory.Exists(maison) ? maison : Path.GetTempPath();
        // Example: number F-12 gives facture-F-12.pdf; with no number and Id 57 it gives
        // facture-57.pdf. A file with the same name is overwritten.
        var chemin = Path.Combine(dossier, $"facture-{f.Numero ?? f.Id.ToString()}.pdf");
        await File.WriteAllBytesAsync(chemin, pdf!);
        // The dialog closes, and the code and password are cleared, only after the file is
        // written.
        _facturePdf = null;
        _codePdf = "";
        _motDePassePdf = "";
        Info = T.F("Enregistré : {0}", chemin);
        // The open request is not awaited. The saved path is already shown, whether or not a
        // viewer opens.
        _ = Launcher.Default.OpenAsync(new OpenFileRequest(T.X("Facture"), new ReadOnlyFile(chemin)));
    }

    /// <summary>Ouvre une adresse absolue hors de l'application.</summary>
    private void OuvrirPdf(string adresse)
    {
        if (Uri.TryCreate(adresse, UriKind.Absolute, out var u))
        {
            _ = Launcher.Default.OpenAsync(u);
        }
    }

    /// <summary>
    /// Seules les pages de paiement de Stripe, en HTTPS sur le port par
    /// défaut et sans identifiants, sont acceptées.
    /// </summary>
    private static bool EstStripe(Uri u) =>
        u.Scheme == Uri.UriSchemeHttps
        && u.IsDefaultPort
        && u.Host is "checkout.stripe.com" or "pay.stripe.com"
        && string.IsNullOrEmpty(u.UserInfo);

    /// <summary>
    /// Lays out, in order: the page title, then a screen div with header, tabs, message banner,
    /// region and mode notices, address reminders and the tab body. Two dialogs follow outside that
    /// div, one for the article sheet and one for the invoice PDF. Sequence numbers are fixed
    /// literals so the renderer can match frames between renders.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        __builder.OpenComponent<PageTitle>(0);
        // Child content gets its own builder, with its own sequence numbers inside the lambda.
        __builder.AddAttribute(1, "ChildContent", (RenderFragment)(titre => titre.AddContent(2, T.X("La bourse"))));
        __builder.CloseComponent();

        __builder.OpenElement(4, "div");
        __builder.AddAttribute(5, "class", "ecran");

        __builder.OpenComponent<EnTete>(7);
        __builder.AddComponentParameter(8, "Rubrique", "Aerarium");
        // Title and subtitle follow the route flag, not the active tab, so switching tabs on
        // /bourse keeps the bourse title.
        __builder.AddComponentParameter(9, "Titre", _parBoutique ? T.X("La boutique") : T.X("La bourse"));
        __builder.AddComponentParameter(10, "SousTitre", _parBoutique
            ? T.X("Chandails, merch et articles des organisations, et ton maillot en 3D.")
            : T.X("Billets de Cup, jetons, forfaits et factures. Les paiements passent par Stripe."));
        __builder.AddAttribute(11, "ChildContent", (RenderFragment)(entete =>
        {
            entete.OpenElement(12, "button");
            entete.AddAttribute(13, "class", "bouton");
            entete.AddAttribute(14, "type", "button");
            // Opens the site's 3D jersey page. The shop tab has the same button again in its own
            // section.
            entete.AddAttribute(15, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Site.Ouvrir("/boutique/maillot")));
            entete.OpenElement(17, "span");
            entete.AddAttribute(18, "class", "cire cire-or");
            entete.OpenComponent<Icone>(20);
            entete.AddComponentParameter(21, "Nom", "palette");
            entete.AddComponentParameter(22, "Taille", 24);
            entete.CloseComponent();
            entete.CloseElement();
            entete.AddContent(23, T.X("Créer mon maillot en 3D"));
            entete.CloseElement();
        }));
        __builder.CloseComponent();

        __builder.OpenComponent<Onglets>(25);
        __builder.AddComponentParameter(26, "Choix", OngletsChoix);
        __builder.AddComponentParameter(27, "Actif", _onglet);
        // The callback writes the new key back. As an EventCallback on this component, it renders
        // the page again with the new tab.
        __builder.AddComponentParameter(28, "ActifChanged", EventCallback.Factory.Create<string>(this, valeur => _onglet = valeur));
        __builder.CloseComponent();

        __builder.OpenComponent<Bandeau>(30);
        // Erreur and Info are shared by every handler on the page, so the banner shows the last
        // message any of them set.
        __builder.AddComponentParameter(31, "Erreur", Erreur);
        __builder.AddComponentParameter(32, "Info", Info);
        __builder.CloseComponent();

        // Shown only after PeutPayerParCarte has rejected a card purchase for a missing region.
        if (CodeErreur == "region_requise")
        {
            __builder.OpenElement(33, "p");
            __builder.AddAttribute(34, "class", "sous-texte");
            __builder.AddContent(36, T.X("Choisis ta région fiscale dans"));
            __builder.AddContent(37, " ");
            __builder.OpenElement(38, "a");
            __builder.AddAttribute(39, "href", "sceaux");
            __builder.AddContent(41, T.X("Les sceaux → Identité"));
            __builder.CloseElement();
            __builder.AddContent(42, T.X(", puis reviens ici."));
            __builder.CloseElement();
        }

        // Shown whenever a mode is known. The class ends with the mode, for example mode-test, and
        // the text treats any value other than test or demo as the live mode.
        if (Mode is { } mode)
        {
            __builder.OpenElement(43, "section");
            __builder.AddAttribute(44, "class", "cadre mode-paiement mode-" + mode);
            __builder.OpenElement(46, "span");
            __builder.AddAttribute(47, "class", "etiquette");
            __builder.AddContent(49, T.X("Administrateur"));
            __builder.CloseElement();
            __builder.OpenElement(51, "span");
            __builder.AddContent(53, mode switch
            {
                "test" => T.X("Mode Test : tes paiements partent avec la clé de test de Stripe (carte 4242 4242 4242 4242, rien n'est débité)."),
                "demo" => T.X("Mode Démo : aucun paiement ne part ; l'application simule."),
                _ => T.X("Mode Réel : comme tous les joueurs."),
            });
            __builder.CloseElement();
            __builder.OpenElement(55, "a");
            __builder.AddAttribute(56, "class", "lien-plume");
            __builder.AddAttribute(57, "href", "admin");
            __builder.AddContent(59, T.X("Changer dans L'administration"));
            __builder.CloseElement();
            __builder.CloseElement();
        }

        // A general notice, shown once the profile is known and loading is over, when no source
        // gives a region. Unlike the paragraph above, it does not need a failed purchase first.
        if (Moi is not null && !Charge && string.IsNullOrEmpty(RegionFiscale))
        {
            __builder.OpenElement(60, "p");
            __builder.AddAttribute(61, "class", "sous-texte");
            __builder.AddContent(63, T.X("Avant tout achat, indique où tu habites (les taxes en dépendent) :"));
            __builder.AddContent(64, " ");
            __builder.OpenElement(65, "a");
            __builder.AddAttribute(66, "href", "sceaux");
            __builder.AddContent(68, T.X("Les sceaux → Identité"));
            __builder.CloseElement();
            __builder.AddContent(69, ".");
            __builder.CloseElement();
        }

        // One reminder per order whose address is not confirmed. It sits above every tab,
        // whichever one is active.
        foreach (var cmd in _commandes.Where(x => !x.AdresseConfirmee))
        {
            __builder.OpenElement(70, "section");
            __builder.AddAttribute(71, "class", "cadre rappel-adresse");
            __builder.OpenElement(73, "strong");
            __builder.AddMarkupContent(75, "📦 ");
            // Orders without an article name show as # followed by their id.
            __builder.AddContent(76, T.F("Confirme l'adresse de livraison de ta commande « {0} »", cmd.Article ?? "#" + cmd.Id));
            __builder.CloseElement();
            __builder.OpenElement(78, "p");
            __builder.AddAttribute(79, "class", "sous-texte");
            __builder.AddContent(81, T.X("Elle ne part pas avant."));
            __builder.AddContent(82, " ");
            __builder.AddContent(83, cmd.Adresse is { Length: > 0 } actuelle ? T.F("Adresse actuelle : {0}", actuelle) : "");
            __builder.CloseElement();
            // Only the order whose id is in _adresseCommande shows the edit form; every other
            // reminder keeps its two buttons.
            if (_adresseCommande == cmd.Id)
            {
                __builder.OpenElement(84, "form");
                __builder.AddAttribute(85, "class", "formulaire");
                // cmd is the loop variable captured on each pass, so each form confirms its own
                // order. The preventDefault below stops the browser's own form submission.
                __builder.AddAttribute(86, "onsubmit", EventCallback.Factory.Create<EventArgs>(this, () => ConfirmerAdresse(cmd, _nouvelleAdresse)));
                __builder.AddEventPreventDefaultAttribute(87, "onsubmit", true);
                __builder.OpenElement(89, "textarea");
                __builder.AddAttribute(90, "rows", "3");
                __builder.AddAttribute(91, "maxlength", "300");
                __builder.AddAttribute(92, "placeholder", T.X("Nom, numéro et rue, ville, province, code postal"));
                // Two-way binding written out by hand. value is formatted from the field, the
                // onchange binder writes it back, and SetUpdatesAttributeName tells the renderer
                // the element updates value itself.
                __builder.AddAttribute(93, "value", BindConverter.FormatValue(_nouvelleAdresse));
                __builder.AddAttribute(94, "onchange", EventCallback.Factory.CreateBinder(this, valeur => _nouvelleAdresse = valeur, _nouvelleAdresse));
                __builder.SetUpdatesAttributeName("value");
                __builder.CloseElement();
                __builder.OpenElement(97, "div");
                __builder.AddAttribute(98, "class", "ligne-actions");
                __builder.OpenElement(100, "button");
                __builder.AddAttribute(101, "class", "bouton");
                __builder.AddAttribute(102, "type", "submit");
                // Disabled while busy or while the new address is blank.
                __builder.AddAttribute(103, "disabled", Occupe || string.IsNullOrWhiteSpace(_nouvelleAdresse));
                __builder.AddContent(105, T.X("Enregistrer cette adresse"));
                __builder.CloseElement();
                __builder.OpenElement(107, "button");
                __builder.AddAttribute(108, "class", "bouton-plume");
                __builder.AddAttribute(109, "type", "button");
                __builder.AddAttribute(110, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { _adresseCommande = null; }));
                __builder.AddContent(112, T.X("Annuler"));
                __builder.CloseElement();
                __builder.CloseElement();
                __builder.CloseElement();
            }
            else
            {
                __builder.OpenElement(113, "div");
                __builder.AddAttribute(114, "class", "ligne-actions");
                __builder.OpenElement(116, "button");
                __builder.AddAttribute(117, "class", "bouton");
                __builder.AddAttribute(118, "type", "button");
                // Confirming as it stands requires an address on record.
                __builder.AddAttribute(119, "disabled", Occupe || string.IsNullOrWhiteSpace(cmd.Adresse));
                __builder.AddAttribute(120, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ConfirmerAdresse(cmd, null)));
                __builder.AddContent(122, T.X("Confirmer cette adresse"));
                __builder.CloseElement();
                __builder.OpenElement(124, "button");
                __builder.AddAttribute(125, "class", "bouton-plume");
                __builder.AddAttribute(126, "type", "button");
                __builder.AddAttribute(127, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () =>
                {
                    // Opens this order's form, prefilled. Opening it on another order replaces the
                    // previous one, since only one id is kept.
                    _adresseCommande = cmd.Id;
                    _nouvelleAdresse = cmd.Adresse ?? string.Empty;
                }));
                __builder.AddContent(129, T.X("Changer l'adresse"));
                __builder.CloseElement();
                __builder.CloseElement();
            }
            __builder.CloseElement();
        }

        // Loading comes first, then one body by tab. Shop and invoices show Bientot when their
        // data is null; tickets, tokens and plan render nothing when theirs is null.
        if (Charge)
        {
            __builder.OpenComponent<Chargement>(130);
            __builder.CloseComponent();
        }
        else if (_onglet == "boutique" && _boutique is null)
        {
            __builder.OpenComponent<Bientot>(131);
            __builder.AddComponentParameter(132, "Titre", T.X("La boutique"));
            __builder.AddComponentParameter(133, "Site", "https://tournoi.example/boutique");
            __builder.CloseComponent();
        }
        else if (_onglet == "boutique" && _boutique is { } boutique)
        {
            OngletBoutique(__builder, boutique);
        }
        else if (_onglet == "billets" && _billets is { } billets)
        {
            OngletBillets(__builder, billets);
        }
        else if (_onglet == "jetons" && _jetons is { } jetons)
        {
            OngletJetons(__builder, jetons);
        }
        else if (_onglet == "forfaits" && _forfait is { } forfait)
        {
            OngletForfaits(__builder, forfait);
        }
        else if (_onglet == "factures" && _factures is null)
        {
            __builder.OpenComponent<Bientot>(994);
            __builder.AddComponentParameter(995, "Titre", T.X("Les factures"));
            __builder.AddComponentParameter(996, "Site", "https://tournoi.example/tableau?tab=factures");
            __builder.CloseComponent();
        }
        else if (_onglet == "factures" && _factures is { } factures)
        {
            OngletFactures(__builder, factures);
        }
        __builder.CloseElement();

        // The dialog is always in the tree and opens while _article is set. FicheArticle returns
        // at once when there is no article.
        __builder.OpenComponent<Fenetre>(1044);
        __builder.AddComponentParameter(1045, "Ouverte", _article is not null);
        __builder.AddComponentParameter(1046, "Titre", _article?.Nom ?? "");
        __builder.AddComponentParameter(1047, "SurFermeture", EventCallback.Factory.Create(this, FermerArticle));
        __builder.AddAttribute(1048, "ChildContent", (RenderFragment)FicheArticle);
        __builder.CloseComponent();

        __builder.OpenComponent<Fenetre>(1208);
        // Second dialog, open while an invoice is chosen; its title falls back to an empty number.
        __builder.AddComponentParameter(1209, "Ouverte", _facturePdf is not null);
        __builder.AddComponentParameter(1210, "Rubrique", "Rationes");
        __builder.AddComponentParameter(1211, "Titre", T.F("Facture {0}", _facturePdf?.Numero ?? ""));
        __builder.AddComponentParameter(1212, "SurFermeture", EventCallback.Factory.Create(this, () => { _facturePdf = null; }));
        __builder.AddAttribute(1213, "ChildContent", (RenderFragment)(fenetre =>
        {
            fenetre.OpenElement(1214, "form");
            fenetre.AddAttribute(1215, "class", "formulaire");
            // Submitting runs OuvrirFacture. The preventDefault below keeps the browser from
            // submitting the form itself.
            fenetre.AddAttribute(1216, "onsubmit", EventCallback.Factory.Create<EventArgs>(this, OuvrirFacture));
            fenetre.AddEventPreventDefaultAttribute(1217, "onsubmit", true);
            fenetre.OpenElement(1219, "label");
            fenetre.AddAttribute(1220, "class", "champ");
            fenetre.OpenElement(1222, "span");
            fenetre.AddContent(1224, T.X("Code de ton application d'authentification"));
            fenetre.CloseElement();
            fenetre.OpenElement(1225, "input");
            fenetre.AddAttribute(1226, "inputmode", "numeric");
            fenetre.AddAttribute(1227, "maxlength", "6");
            // one-time-code lets the platform offer an authenticator code, and the numeric
            // inputmode asks for a digit keyboard.
            fenetre.AddAttribute(1228, "autocomplete", "one-time-code");
            fenetre.AddAttribute(1229, "value", BindConverter.FormatValue(_codePdf));
            fenetre.AddAttribute(1230, "onchange", EventCallback.Factory.CreateBinder(this, valeur => _codePdf = valeur, _codePdf));
            fenetre.SetUpdatesAttributeName("value");
            fenetre.CloseElement();
            fenetre.CloseElement();
            fenetre.OpenElement(1233, "label");
            fenetre.AddAttribute(1234, "class", "champ");
            fenetre.OpenElement(1236, "span");
            fenetre.AddContent(1238, T.X("Mot de passe"));
            fenetre.CloseElement();
            fenetre.OpenElement(1239, "input");
            fenetre.AddAttribute(1240, "type", "password");
            fenetre.AddAttribute(1241, "autocomplete", "current-password");
            fenetre.AddAttribute(1242, "value", BindConverter.FormatValue(_motDePassePdf));
            fenetre.AddAttribute(1243, "onchange", EventCallback.Factory.CreateBinder(this, valeur => _motDePassePdf = valeur, _motDePassePdf));
            fenetre.SetUpdatesAttributeName("value");
            fenetre.CloseElement();
            fenetre.CloseElement();
            fenetre.OpenElement(1246, "div");
            fenetre.AddAttribute(1247, "class", "ligne-actions");
            fenetre.OpenElement(1249, "button");
            fenetre.AddAttribute(1250, "class", "bouton");
            fenetre.AddAttribute(1251, "type", "submit");
            // The input is limited to 6 characters, so the trimmed code must be exactly six
            // characters long and the password must not be empty. Example: 12345 with a trailing
            // space trims to length 5 and keeps the button disabled.
            fenetre.AddAttribute(1252, "disabled", Occupe || _codePdf.Trim().Length < 6 || _motDePassePdf.Length == 0);
            fenetre.AddContent(1254, T.X("Ouvrir le PDF"));
            fenetre.CloseElement();
            fenetre.OpenElement(1256, "button");
            fenetre.AddAttribute(1257, "class", "bouton-plume");
            fenetre.AddAttribute(1258, "type", "button");
            fenetre.AddAttribute(1259, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { _facturePdf = null; }));
            fenetre.AddContent(1261, T.X("Annuler"));
            fenetre.CloseElement();
            fenetre.CloseElement();
            fenetre.CloseElement();
        }));
        __builder.CloseComponent();
    }

    /// <summary>L'onglet de la boutique : Ironman, jetons, certification, maillot, articles et commandes.</summary>
    private void OngletBoutique(RenderTreeBuilder __builder, Boutique boutique)
    {
        // The Ironman section appears only when ChargerAsync kept at least one event open for
        // registration.
        if (_ironmans.Count > 0)
        {
            __builder.OpenElement(134, "section");
            __builder.AddAttribute(135, "class", "cadre");
            __builder.OpenElement(137, "h2");
            __builder.AddAttribute(138, "class", "titre");
            __builder.AddContent(140, T.X("Billets Ironman"));
            __builder.CloseElement();
            __builder.OpenElement(142, "div");
            __builder.AddAttribute(143, "class", "cartes-ironman");
            foreach (var ironman in _ironmans)
            {
                __builder.OpenElement(145, "div");
                __builder.AddAttribute(146, "class", "cadre carte-ironman");
                // The banner is optional; an empty string counts as none.
                if (ironman.Banniere is { Length: > 0 } banniere)
                {
                    __builder.OpenComponent<Media>(148);
                    __builder.AddComponentParameter(149, "Url", banniere);
                    __builder.AddComponentParameter(150, "Classe", "carte-ironman-banniere");
                    __builder.AddComponentParameter(151, "Alt", "");
                    __builder.CloseComponent();
                }
                __builder.OpenElement(152, "span");
                __builder.AddAttribute(153, "class", "rubrique");
                __builder.AddContent(155, ironman.Format);
                __builder.AddMarkupContent(156, " · ");
                __builder.AddContent(157, Ironman.NomCarte(ironman.Carte));
                __builder.CloseElement();
                __builder.OpenElement(159, "strong");
                __builder.AddAttribute(160, "class", "titre");
                __builder.AddContent(162, ironman.Nom);
                __builder.CloseElement();
                __builder.OpenElement(164, "span");
                // The start time is converted to local time before formatting.
                __builder.AddContent(166, ironman.Debut.ToLocalTime().ToString("dddd d MMMM, HH:mm"));
                __builder.CloseElement();
                __builder.OpenElement(168, "span");
                __builder.AddAttribute(169, "class", "sous-texte");
                // The places text and the price come from static helpers of the Ironman component.
                __builder.AddContent(171, Ironman.TextePlaces(ironman.Places, ironman.PlacesParCategorie));
                __builder.AddMarkupContent(172, " · ");
                __builder.AddContent(173, Ironman.Prix(ironman.Prix));
                __builder.CloseElement();
                __builder.OpenElement(175, "a");
                __builder.AddAttribute(176, "class", "bouton");
                // A plain relative link to the event page, where the ticket itself is bought.
                __builder.AddAttribute(177, "href", "ironman/" + ironman.Id);
                __builder.AddContent(179, T.X("Acheter mon billet"));
                __builder.CloseElement();
                __builder.CloseElement();
            }
            __builder.CloseElement();
            __builder.CloseElement();
        }

        // Token packs appear in the shop only when tokens loaded with at least one pack.
        if (_jetons is { Paquets.Count: > 0 } jetons)
        {
            __builder.OpenElement(180, "section");
            __builder.AddAttribute(181, "class", "cadre");
            __builder.OpenElement(183, "h2");
            __builder.AddAttribute(184, "class", "titre");
            __builder.AddContent(186, T.X("Acheter des jetons"));
            __builder.CloseElement();
            __builder.OpenElement(188, "p");
            __builder.AddAttribute(189, "class", "sous-texte");
            __builder.AddContent(191, T.F("Tu as {0} jetons. Ils paient les billets en réserve, les mises à niveau de billet, les articles de la boutique et les gabarits de mur.", jetons.Solde.ToString("N0")));
            __builder.CloseElement();
            __builder.OpenElement(193, "div");
            __builder.AddAttribute(194, "class", "paquets-jetons");
            foreach (var p in jetons.Paquets)
            {
                __builder.OpenElement(196, "div");
                // The pack at Position 3 gets the populaire class.
                __builder.AddAttribute(197, "class", "paquet-jetons " + (p.Position == 3 ? "populaire" : ""));
                if (p.Image is { Length: > 0 } image)
                {
                    __builder.OpenElement(199, "img");
                    __builder.AddAttribute(200, "src", image);
                    __builder.AddAttribute(201, "alt");
                    __builder.AddAttribute(202, "loading", "lazy");
                    __builder.CloseElement();
                }
                else
                {
                    __builder.AddMarkupContent(204, "<span class=\"paquet-jetons-art\" aria-hidden=\"true\">🪙</span>");
                }
                __builder.OpenElement(205, "strong");
                __builder.AddContent(207, p.Total.ToString("N0"));
                __builder.CloseElement();
                __builder.OpenElement(209, "span");
                __builder.AddContent(211, T.X("jetons"));
                __builder.CloseElement();
                __builder.OpenElement(213, "em");
                // With no bonus a single space is written; otherwise both counts are shown.
                // Example: Jetons 1000 and Bonus 200 show both numbers with N0 grouping.
                __builder.AddContent(215, p.Bonus <= 0
                    ? " "
                    : T.F("{0} + {1} en prime", p.Jetons.ToString("N0"), p.Bonus.ToString("N0")));
                __builder.CloseElement();
                __builder.OpenElement(217, "button");
                __builder.AddAttribute(218, "class", "bouton");
                __builder.AddAttribute(219, "type", "button");
                // Disabled while busy or when the token data reports no online payment.
                __builder.AddAttribute(220, "disabled", Occupe || !jetons.PaiementEnLigne);
                __builder.AddAttribute(221, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => AcheterJetons(p)));
                __builder.AddContent(223, p.Prix);
                __builder.CloseElement();
                __builder.OpenElement(225, "small");
                __builder.AddContent(227, T.X("+ taxes"));
                __builder.CloseElement();
                __builder.CloseElement();
            }
            __builder.CloseElement();
            __builder.CloseElement();
        }

        __builder.OpenElement(228, "section");
        __builder.AddAttribute(229, "id", "certification");
        // The certified class follows Certifie, whichever source it came from.
        __builder.AddAttribute(230, "class", "cadre carte-certification " + (Certifie ? "certifie" : ""));
        // Three cases. Certified, with a certification response that says so: the API's message,
        // date and perks. Certified by the profile flag alone, which only happens while
        // _certification is null: a fixed perks list. Not certified: the price and a button to the
        // site.
        if (Certifie && _certification is { Certifie: true } certification)
        {
            __builder.OpenElement(232, "h2");
            __builder.AddAttribute(233, "class", "titre");
            __builder.AddMarkupContent(235, "🛡 ");
            __builder.AddContent(236, T.X("Je suis certifié"));
            __builder.CloseElement();
            __builder.OpenElement(238, "p");
            __builder.OpenElement(240, "strong");
            // The API's message wins; otherwise a message is built from the public profile name.
            __builder.AddContent(242, certification.Message ?? T.F("Félicitations {0}, tu es maintenant certifié !", Moi!.NomPublic));
            __builder.CloseElement();
            __builder.CloseElement();
            if (certification.Date is { } depuis)
            {
                __builder.OpenElement(243, "p");
                __builder.AddAttribute(244, "class", "sous-texte");
                __builder.AddContent(246, T.F("Certifié depuis le {0}.", depuis.ToLocalTime().ToString("d MMMM yyyy")));
                __builder.CloseElement();
            }
            __builder.OpenElement(247, "div");
            __builder.AddAttribute(248, "class", "avantages-certification");
            // A null perk list leaves only the fixed last row.
            foreach (var avantage in certification.Avantages ?? Array.Empty<AvantageCertification>())
            {
                __builder.OpenElement(250, "div");
                __builder.OpenElement(252, "strong");
                // IconeAvantage maps the known keys to an icon and any other key to a generic
                // mark.
                __builder.AddContent(254, IconeAvantage(avantage.Cle));
                __builder.AddContent(255, " ");
                __builder.AddContent(256, avantage.Titre);
                __builder.CloseElement();
                if (avantage.Texte is { Length: > 0 } texte)
                {
                    __builder.OpenElement(257, "span");
                    __builder.AddContent(259, texte);
                    __builder.CloseElement();
                }
                __builder.CloseElement();
            }
            __builder.OpenElement(260, "div");
            __builder.OpenElement(262, "strong");
            __builder.AddMarkupContent(264, "😤 ");
            __builder.AddContent(265, T.X("Champions que je déteste affronter"));
            __builder.CloseElement();
            __builder.OpenElement(266, "span");
            __builder.AddContent(268, T.X("Débloqués dans Ma fiche."));
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.CloseElement();
        }
        else if (Certifie)
        {
            __builder.OpenElement(269, "h2");
            __builder.AddAttribute(270, "class", "titre");
            __builder.AddMarkupContent(272, "🛡 ");
            __builder.AddContent(273, T.X("Je suis certifié"));
            __builder.CloseElement();
            __builder.OpenElement(275, "p");
            __builder.OpenElement(277, "strong");
            __builder.AddContent(279, T.F("Félicitations {0}, tu es maintenant certifié !", Moi!.NomPublic));
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.OpenElement(281, "div");
            __builder.AddAttribute(282, "class", "avantages-certification");
            __builder.OpenElement(284, "div");
            __builder.OpenElement(286, "strong");
            __builder.AddMarkupContent(288, "🛡 ");
            __builder.AddContent(289, T.X("Sceau « Profil certifié »"));
            __builder.CloseElement();
            __builder.OpenElement(290, "span");
            __builder.AddContent(292, T.X("Affiché à côté de ton nom, sur ta page et dans ton équipe."));
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.OpenElement(294, "div");
            __builder.OpenElement(296, "strong");
            __builder.AddMarkupContent(298, "🏆 ");
            __builder.AddContent(299, T.X("Badge « Compte certifié »"));
            __builder.CloseElement();
            __builder.OpenElement(300, "span");
            __builder.AddContent(302, T.X("Dans la section Badges de ta page."));
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.OpenElement(304, "div");
            __builder.OpenElement(306, "strong");
            __builder.AddMarkupContent(308, "💬 ");
            __builder.AddContent(309, T.X("Salon Discord des joueurs certifiés"));
            __builder.CloseElement();
            __builder.OpenElement(310, "span");
            __builder.AddContent(312, T.X("Accès au salon « je-suis-un-joueur-certifié », réservé aux certifiés."));
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.OpenElement(314, "div");
            __builder.OpenElement(316, "strong");
            __builder.AddMarkupContent(318, "😤 ");
            __builder.AddContent(319, T.X("Champions que je déteste affronter"));
            __builder.CloseElement();
            __builder.OpenElement(320, "span");
            __builder.AddContent(322, T.X("Débloqués dans Ma fiche."));
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.CloseElement();
        }
        else
        {
            __builder.OpenElement(323, "h2");
            __builder.AddAttribute(324, "class", "titre");
            __builder.AddMarkupContent(326, "🛡 ");
            __builder.AddContent(327, T.X("La certification"));
            __builder.CloseElement();
            __builder.OpenElement(329, "p");
            __builder.AddAttribute(330, "class", "prix-certification");
            __builder.OpenElement(332, "strong");
            // A price from the response is used when its Cents is positive: it is divided by 100
            // as a decimal and formatted N2 with a dollar sign. Example: 2500 gives 25.00 with the
            // current culture's separators. Otherwise a fixed text is shown.
            __builder.AddContent(334, _certification?.Prix is { Cents: > 0 } prix
                ? (prix.Cents / 100m).ToString("N2") + " $"
                : "39,99 $");
            __builder.CloseElement();
            __builder.AddContent(335, " ");
            __builder.OpenElement(336, "span");
            __builder.AddAttribute(337, "class", "sous-texte");
            __builder.AddContent(339, T.X("une seule fois"));
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.OpenElement(341, "ul");
            __builder.AddAttribute(342, "class", "nouveautes-liste");
            __builder.OpenElement(344, "li");
            __builder.AddContent(346, T.X("Ton identité vérifiée, une fois pour toutes"));
            __builder.CloseElement();
            __builder.OpenElement(348, "li");
            __builder.AddContent(350, T.X("Sceau « Profil certifié » et badge"));
            __builder.CloseElement();
            __builder.OpenElement(352, "li");
            __builder.AddContent(354, T.X("Salon Discord des joueurs certifiés"));
            __builder.CloseElement();
            __builder.OpenElement(356, "li");
            __builder.AddContent(358, T.X("Les champions que tu détestes affronter, sur ta fiche"));
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.OpenElement(360, "p");
            __builder.AddAttribute(361, "class", "sous-texte");
            __builder.AddContent(363, T.X("Optionnelle : elle ne bloque rien. C'est la même certification que sur le site : faite ici ou là-bas, elle compte partout."));
            __builder.CloseElement();
            __builder.OpenElement(365, "button");
            __builder.AddAttribute(366, "class", "bouton");
            __builder.AddAttribute(367, "type", "button");
            // The certification itself is obtained on the site's board, not in the app.
            __builder.AddAttribute(368, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Site.Ouvrir("/tableau?tab=certification")));
            __builder.AddContent(370, T.X("Obtenir ma certification"));
            __builder.CloseElement();
        }
        __builder.CloseElement();

        __builder.OpenElement(371, "section");
        __builder.AddAttribute(372, "class", "cadre");
        __builder.OpenElement(374, "div");
        __builder.AddAttribute(375, "class", "ligne-actions");
        __builder.OpenElement(377, "button");
        __builder.AddAttribute(378, "class", "bouton");
        __builder.AddAttribute(379, "type", "button");
        __builder.AddAttribute(380, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Site.Ouvrir("/boutique/maillot")));
        __builder.OpenElement(382, "span");
        __builder.AddAttribute(383, "class", "cire cire-or");
        __builder.OpenComponent<Icone>(385);
        __builder.AddComponentParameter(386, "Nom", "palette");
        __builder.AddComponentParameter(387, "Taille", 24);
        __builder.CloseComponent();
        __builder.CloseElement();
        __builder.AddContent(388, T.X("Créer mon maillot en 3D"));
        __builder.CloseElement();
        __builder.OpenElement(390, "span");
        __builder.AddAttribute(391, "class", "sous-texte");
        __builder.AddContent(393, T.X("Le maillot esport de ton équipe, en 3D : couleurs, logo, nom et numéro."));
        __builder.CloseElement();
        __builder.CloseElement();
        __builder.CloseElement();

        // Members-only articles get their own showcase, but only when there are any.
        if (boutique.Interne.Count > 0)
        {
            __builder.OpenElement(394, "h2");
            __builder.AddAttribute(395, "class", "titre");
            __builder.AddContent(397, T.X("Pour les membres de mes organisations"));
            __builder.CloseElement();
            __builder.AddContent(398, Vitrine(boutique.Interne));
        }
        __builder.OpenElement(399, "h2");
        __builder.AddAttribute(400, "class", "titre");
        __builder.AddContent(402, T.X("La boutique des organisations"));
        __builder.CloseElement();
        // With no public article, a help box points organisation managers to the site instead of
        // showing an empty showcase.
        if (boutique.Publique.Count == 0)
        {
            __builder.OpenElement(403, "section");
            __builder.AddAttribute(404, "class", "cadre");
            __builder.OpenElement(406, "p");
            __builder.AddAttribute(407, "class", "vide");
            __builder.AddContent(409, T.X("Aucun article pour l'instant. Les organisations ajoutent leurs articles sur le site."));
            __builder.CloseElement();
            __builder.OpenElement(411, "p");
            __builder.AddAttribute(412, "class", "sous-texte");
            __builder.AddContent(414, T.X("Tu gères une organisation ? Ajoute ses chandails et son merch (images, prix, tailles) dans ton tableau du site : ils apparaissent ici aussitôt."));
            __builder.CloseElement();
            __builder.OpenElement(416, "button");
            __builder.AddAttribute(417, "class", "bouton-plume");
            __builder.AddAttribute(418, "type", "button");
            __builder.AddAttribute(419, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Site.Ouvrir("/tableau?tab=boutique#articles")));
            __builder.AddContent(421, T.X("Ajouter un article (sur le site)"));
            __builder.CloseElement();
            __builder.CloseElement();
        }
        else
        {
            __builder.AddContent(422, Vitrine(boutique.Publique));
        }

        if (_commandes.Count > 0)
        {
            __builder.OpenElement(423, "section");
            __builder.AddAttribute(424, "class", "cadre");
            __builder.OpenElement(426, "h2");
            __builder.AddAttribute(427, "class", "titre");
            __builder.AddContent(429, T.X("Mes commandes"));
            __builder.CloseElement();
            __builder.OpenElement(431, "ul");
            __builder.AddAttribute(432, "class", "liste");
            foreach (var commande in _commandes)
            {
                __builder.OpenElement(434, "li");
                __builder.OpenElement(436, "span");
                __builder.AddAttribute(437, "class", "liste-corps");
                __builder.OpenElement(439, "strong");
                __builder.AddContent(441, commande.Article ?? "#" + commande.Id);
                __builder.CloseElement();
                // The size is appended only when present, and the quantity follows it.
                __builder.AddContent(442, commande.Taille is { } taille ? " · " + taille : "");
                __builder.AddMarkupContent(443, " · × ");
                __builder.AddContent(444, commande.Quantite);
                __builder.OpenElement(446, "span");
                __builder.AddAttribute(447, "class", "sous-texte");
                __builder.AddMarkupContent(449, "· ");
                __builder.AddContent(450, commande.Organisation);
                __builder.AddMarkupContent(451, " · ");
                // The money total when present, otherwise the order's price in tokens.
                __builder.AddContent(452, commande.Total?.ToString() ?? T.F("{0} jetons", commande.Jetons));
                __builder.AddMarkupContent(453, " · ");
                __builder.AddContent(454, EtatCommande(commande));
                __builder.CloseElement();
                __builder.CloseElement();
                __builder.OpenElement(456, "span");
                // Green when the address is confirmed, gold while it is still awaited.
                __builder.AddAttribute(457, "class", "etiquette " + (commande.AdresseConfirmee ? "vert" : "or"));
                __builder.AddContent(459, commande.AdresseConfirmee ? T.X("adresse confirmée") : T.X("adresse à confirmer"));
                __builder.CloseElement();
                __builder.CloseElement();
            }
            __builder.CloseElement();
            __builder.CloseElement();
        }
    }

    /// <summary>L'onglet des billets de Cup : l'état, les prix par cup, les devis et les réserves.</summary>
    private void OngletBillets(RenderTreeBuilder __builder, MesBillets billets)
    {
        // Status bar: week, competition flag, weeks left, token count and reserve total. Labels
        // are added for a late purchase and for no online payment.
        __builder.OpenElement(460, "section");
        __builder.AddAttribute(461, "class", "cadre etat-billets");
        __builder.OpenElement(463, "span");
        __builder.AddContent(465, T.X("Semaine"));
        __builder.AddContent(466, " ");
        __builder.OpenElement(467, "strong");
        __builder.AddContent(469, billets.Semaine);
        __builder.CloseElement();
        __builder.AddContent(470, billets.SemaineDeCompetition ? T.X(" (semaine de compétition)") : T.X(" (pas de compétition)"));
        __builder.CloseElement();
        __builder.OpenElement(472, "span");
        __builder.AddMarkupContent(474, "· ");
        __builder.AddContent(475, T.F("{0} semaine(s) restante(s)", billets.SemainesRestantes));
        __builder.CloseElement();
        __builder.OpenElement(477, "span");
        __builder.AddContent(479, T.X("· Jetons :"));
        __builder.AddContent(480, " ");
        __builder.OpenElement(481, "strong");
        __builder.AddContent(483, billets.Jetons);
        __builder.CloseElement();
        __builder.CloseElement();
        __builder.OpenElement(485, "span");
        __builder.AddContent(487, T.X("· Réserve :"));
        __builder.AddContent(488, " ");
        __builder.OpenElement(489, "strong");
        // A missing reserve counts as 0.
        __builder.AddContent(491, billets.Reserve?.Total ?? 0);
        __builder.CloseElement();
        __builder.CloseElement();
        if (billets.EnRetard)
        {
            __builder.OpenElement(492, "span");
            __builder.AddAttribute(493, "class", "etiquette");
            __builder.AddContent(495, T.X("en retard : prix majoré"));
            __builder.CloseElement();
        }
        if (!billets.PaiementEnLigne)
        {
            __builder.OpenElement(496, "span");
            __builder.AddAttribute(497, "class", "etiquette");
            __builder.AddContent(499, T.X("paiement en ligne indisponible"));
            __builder.CloseElement();
        }
        __builder.CloseElement();

        // Lists what still blocks tickets, as strings from the API, only when there is anything to
        // list.
        if (billets.Manques.Count > 0)
        {
            __builder.OpenElement(500, "section");
            __builder.AddAttribute(501, "class", "cadre");
            __builder.OpenElement(503, "h2");
            __builder.AddAttribute(504, "class", "titre");
            __builder.AddContent(506, T.X("Il manque"));
            __builder.CloseElement();
            __builder.OpenElement(508, "ul");
            __builder.AddAttribute(509, "class", "liste-puces");
            foreach (var manque in billets.Manques)
            {
                __builder.OpenElement(511, "li");
                __builder.AddContent(513, manque);
                __builder.CloseElement();
            }
            __builder.CloseElement();
            __builder.CloseElement();
        }

        __builder.OpenElement(514, "div");
        __builder.AddAttribute(515, "class", "cartes-cups");
        foreach (var cup in billets.Cups)
        {
            // The current user's price for this cup: the first entry flagged Moi, then its entry
            // for the cup key. It is null when either is missing, which disables both the
            // buy-for-me and the trimester buttons.
            var monPrix = billets.Prix.FirstOrDefault(p => p.Moi)?.ParCup.GetValueOrDefault(cup.Cle);
            // Tickets already held for this cup, summed over every ticket entry with its key.
            var nombreBillets = billets.Billets.Where(b => b.Cup == cup.Cle).Sum(b => b.Nombre);
            // Teammates who can still get a ticket: not the current user, with a price for this
            // cup that is neither closed nor already ticketed. Example: entries for me, a closed
            // teammate and an open one give a count of 1. An entry without this cup is left out,
            // since the property pattern fails on null.
            var coequipiers = billets.Prix
                .Where(p => !p.Moi && p.ParCup.GetValueOrDefault(cup.Cle) is { EstFerme: false, DejaUnBillet: not true })
                .ToList();

            __builder.OpenElement(517, "section");
            __builder.AddAttribute(518, "class", "cadre carte-cup");
            __builder.OpenElement(520, "p");
            __builder.AddAttribute(521, "class", "rubrique");
            __builder.AddContent(523, billets.SemaineDeCompetition ? T.F("Semaine {0}", billets.Semaine) : T.X("Pas de compétition cette semaine"));
            __builder.CloseElement();
            __builder.OpenElement(525, "h2");
            __builder.AddAttribute(526, "class", "titre");
            __builder.AddContent(528, cup.Nom);
            __builder.CloseElement();
            if (nombreBillets > 0)
            {
                __builder.OpenElement(529, "p");
                __builder.OpenElement(531, "span");
                __builder.AddAttribute(532, "class", "etiquette vert");
                __builder.AddContent(534, T.F("Tu as {0} billet(s)", nombreBillets));
                __builder.CloseElement();
                __builder.CloseElement();
            }
            __builder.OpenElement(535, "ul");
            __builder.AddAttribute(536, "class", "prix-cup");
            // Every player row, current user included, gets one cell, chosen in this order: no
            // price, closed with its reason, already ticketed, else the price with its extras.
            foreach (var joueur in billets.Prix)
            {
                var prix = joueur.ParCup.GetValueOrDefault(cup.Cle);
                __builder.OpenElement(538, "li");
                __builder.AddAttribute(539, "class", joueur.Moi ? "moi" : "");
                __builder.OpenElement(541, "span");
                __builder.AddAttribute(542, "class", "liste-corps");
                __builder.AddContent(544, joueur.Moi ? T.X("Moi") : joueur.Joueur.Nom);
                __builder.AddContent(545, joueur.Role != null ? " (" + joueur.Role + ")" : "");
                __builder.CloseElement();
                if (prix is null)
                {
                    __builder.AddMarkupContent(546, "<span class=\"sous-texte\">—</span>");
                }
                else if (prix.EstFerme)
                {
                    __builder.OpenElement(547, "span");
                    __builder.AddAttribute(548, "class", "sous-texte");
                    __builder.AddContent(550, prix.RaisonFermeture);
                    __builder.CloseElement();
                }
                else if (prix.DejaUnBillet == true)
                {
                    __builder.OpenElement(551, "span");
                    __builder.AddAttribute(552, "class", "etiquette vert");
                    __builder.AddContent(554, T.X("a son billet"));
                    __builder.CloseElement();
                }
                else
                {
                    __builder.OpenElement(555, "span");
                    __builder.OpenElement(557, "strong");
                    __builder.AddContent(559, prix.Prix);
                    __builder.CloseElement();
                    if (prix.Taxes is { } taxes)
                    {
                        __builder.OpenElement(560, "small");
                        __builder.AddAttribute(561, "class", "sous-texte");
                        __builder.AddContent(563, " + ");
                        __builder.AddContent(564, T.F("{0} taxes", taxes));
                        __builder.CloseElement();
                    }
                    // The increase is shown only when above 0, as a percentage.
                    if (prix.Hausse is > 0)
                    {
                        __builder.OpenElement(565, "small");
                        __builder.AddAttribute(566, "class", "hausse");
                        __builder.AddContent(568, " +");
                        __builder.AddContent(569, prix.Hausse);
                        __builder.AddContent(570, " %");
                        __builder.CloseElement();
                    }
                    // The rank factor is shown only when it differs from 1 by more than 0.001,
                    // with two decimals in T.Culture. Example: 1.15 shows ×1.15, while 1.0004
                    // shows nothing.
                    if (prix.FacteurRang is { } facteur && Math.Abs(facteur - 1d) > 0.001)
                    {
                        __builder.OpenElement(571, "small");
                        __builder.AddAttribute(572, "class", "sous-texte");
                        __builder.AddMarkupContent(574, " · ");
                        __builder.AddContent(575, T.F("prix ajusté à ton rang (×{0})", facteur.ToString("0.00", T.Culture)));
                        __builder.CloseElement();
                    }
                    __builder.CloseElement();
                }
                __builder.CloseElement();
            }
            __builder.CloseElement();

            __builder.OpenElement(577, "div");
            __builder.AddAttribute(578, "class", "actions-cup");
            __builder.OpenElement(580, "button");
            __builder.AddAttribute(581, "class", "bouton");
            __builder.AddAttribute(582, "type", "button");
            // Buying for oneself needs an own price that is open and no ticket yet.
            __builder.AddAttribute(583, "disabled", Occupe || monPrix is null || monPrix.EstFerme || monPrix.DejaUnBillet == true);
            __builder.AddAttribute(584, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Devis(cup.Cle, true, Array.Empty<long>(), "semaine")));
            __builder.OpenElement(586, "span");
            __builder.AddAttribute(587, "class", "cire");
            __builder.OpenComponent<Icone>(589);
            __builder.AddComponentParameter(590, "Nom", "coupe");
            __builder.AddComponentParameter(591, "Taille", 24);
            __builder.CloseComponent();
            __builder.CloseElement();
            __builder.AddContent(592, T.X("Acheter pour moi"));
            __builder.CloseElement();
            __builder.OpenElement(594, "button");
            __builder.AddAttribute(595, "class", "bouton-plume");
            __builder.AddAttribute(596, "type", "button");
            // Enabled when at least one teammate qualifies. The ids sent are those computed for
            // this render.
            __builder.AddAttribute(597, "disabled", Occupe || coequipiers.Count == 0);
            __builder.AddAttribute(598, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this,
                () => Devis(cup.Cle, false, coequipiers.Select(c => c.Joueur.Id).ToList(), "semaine")));
            __builder.AddContent(600, T.F("Pour mes coéquipiers ({0})", coequipiers.Count));
            __builder.CloseElement();
            __builder.OpenElement(602, "button");
            __builder.AddAttribute(603, "class", "bouton-plume");
            __builder.AddAttribute(604, "type", "button");
            // The trimester quote needs at least one week left and an own open price; DejaUnBillet
            // is not part of this condition.
            __builder.AddAttribute(605, "disabled", Occupe || billets.SemainesRestantes < 1 || monPrix is null || monPrix.EstFerme);
            __builder.AddAttribute(606, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Devis(cup.Cle, true, Array.Empty<long>(), "trimestre")));
            __builder.AddContent(608, T.F("Pour le trimestre ({0} sem.)", billets.SemainesRestantes));
            __builder.CloseElement();
            __builder.CloseElement();

            __builder.OpenElement(610, "div");
            __builder.AddAttribute(611, "class", "reserve-cup");
            __builder.OpenElement(613, "input");
            __builder.AddAttribute(614, "type", "number");
            __builder.AddAttribute(615, "min", "1");
            // The input's bounds are 1 and MaxParAchat. The value shown comes from NombreReserve,
            // so a cup nobody touched shows 1.
            __builder.AddAttribute(616, "max", billets.MaxParAchat);
            __builder.AddAttribute(617, "value", NombreReserve(cup.Cle));
            // Each cup's input writes to its own key in _reserves.
            __builder.AddAttribute(618, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, e => ChoisirReserve(cup.Cle, e)));
            __builder.AddAttribute(619, "aria-label", T.X("Billets en réserve"));
            __builder.CloseElement();
            __builder.OpenElement(622, "button");
            __builder.AddAttribute(623, "class", "bouton-plume");
            __builder.AddAttribute(624, "type", "button");
            // Disabled while busy or unless the ticket data reports more than 0 tokens.
            __builder.AddAttribute(625, "disabled", Occupe || !(billets.Jetons > 0));
            __builder.AddAttribute(626, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Reserver(cup.Cle)));
            __builder.AddContent(628, T.X("En réserve (jetons)"));
            __builder.CloseElement();
            // Reserve for this cup from the per-cup map, 0 when the map or the key is missing. It
            // is shown only when above 0.
            var enReserve = billets.Reserve?.ParCup?.GetValueOrDefault(cup.Cle) ?? 0;
            if (enReserve > 0)
            {
                __builder.OpenElement(629, "span");
                __builder.AddAttribute(630, "class", "sous-texte");
                __builder.AddContent(632, T.F("{0} en réserve", enReserve));
                __builder.CloseElement();
            }
            __builder.CloseElement();

            // The quote table shows only under the card of the cup it was asked for.
            if (_devis is { } devisBillets && _devisCup == cup.Cle)
            {
                __builder.OpenElement(633, "div");
                __builder.AddAttribute(634, "class", "devis-cup");
                __builder.OpenElement(636, "table");
                __builder.AddAttribute(637, "class", "manuscrit devis");
                __builder.OpenElement(639, "tbody");
                foreach (var ligne in devisBillets.Lignes)
                {
                    __builder.OpenElement(641, "tr");
                    __builder.OpenElement(643, "td");
                    __builder.AddContent(645, ligne.Joueur?.Nom ?? ligne.Nom);
                    // The week is appended only when the quote spans several weeks and the line
                    // names one, as in a trimester quote.
                    __builder.AddContent(646, devisBillets.Semaines.Count > 1 && ligne.Semaine != null ? " · " + T.F("semaine {0}", ligne.Semaine) : "");
                    __builder.CloseElement();
                    __builder.OpenElement(647, "td");
                    __builder.AddContent(649, ligne.Prix);
                    __builder.CloseElement();
                    __builder.CloseElement();
                }
                __builder.OpenElement(650, "tr");
                __builder.OpenElement(652, "td");
                __builder.AddContent(654, T.X("Montant"));
                __builder.CloseElement();
                __builder.OpenElement(655, "td");
                __builder.AddContent(657, devisBillets.Montant);
                __builder.CloseElement();
                __builder.CloseElement();
                __builder.OpenElement(659, "tr");
                __builder.OpenElement(661, "td");
                __builder.AddContent(663, T.X("Taxes"));
                __builder.CloseElement();
                __builder.OpenElement(664, "td");
                __builder.AddContent(666, devisBillets.Taxes);
                __builder.CloseElement();
                __builder.CloseElement();
                __builder.OpenElement(668, "tr");
                __builder.AddAttribute(669, "class", "total");
                __builder.OpenElement(671, "td");
                __builder.OpenElement(673, "strong");
                __builder.AddContent(675, T.X("Total"));
                __builder.CloseElement();
                __builder.CloseElement();
                __builder.OpenElement(676, "td");
                __builder.OpenElement(678, "strong");
                __builder.AddContent(680, devisBillets.Total);
                __builder.CloseElement();
                __builder.CloseElement();
                __builder.CloseElement();
                __builder.CloseElement();
                __builder.CloseElement();
                if (devisBillets.EnRetard)
                {
                    __builder.OpenElement(681, "p");
                    __builder.AddAttribute(682, "class", "sous-texte");
                    __builder.AddContent(684, T.X("Achat en retard : le prix est majoré."));
                    __builder.CloseElement();
                }
                __builder.OpenElement(685, "div");
                __builder.AddAttribute(686, "class", "ligne-actions");
                // The pay button shows in demo mode too, where PeutPayerParCarte then answers with
                // the demo message instead of paying. In any other closed mode a label replaces
                // the button.
                if (CarteOuverte || Mode == "demo")
                {
                    __builder.OpenElement(688, "button");
                    __builder.AddAttribute(689, "class", "bouton");
                    __builder.AddAttribute(690, "type", "button");
                    // Also disabled when the ticket data reports no online payment.
                    __builder.AddAttribute(691, "disabled", Occupe || !billets.PaiementEnLigne);
                    __builder.AddAttribute(692, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, AcheterBillets));
                    __builder.OpenElement(694, "span");
                    __builder.AddAttribute(695, "class", "cire");
                    __builder.OpenComponent<Icone>(697);
                    __builder.AddComponentParameter(698, "Nom", "coupe");
                    __builder.AddComponentParameter(699, "Taille", 24);
                    __builder.CloseComponent();
                    __builder.CloseElement();
                    __builder.AddContent(700, T.F("Payer {0}", devisBillets.Total));
                    __builder.CloseElement();
                }
                else
                {
                    __builder.OpenElement(701, "span");
                    __builder.AddAttribute(702, "class", "etiquette");
                    __builder.AddContent(704, T.X("Bientôt : paiement par carte après l'alpha"));
                    __builder.CloseElement();
                }
                __builder.OpenElement(705, "button");
                __builder.AddAttribute(706, "class", "bouton-plume");
                __builder.AddAttribute(707, "type", "button");
                // Cancel clears only the quote. AcheterBillets requires it, so the kept request
                // cannot be bought without asking for a new quote.
                __builder.AddAttribute(708, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { _devis = null; }));
                __builder.AddContent(710, T.X("Annuler"));
                __builder.CloseElement();
                __builder.CloseElement();
                __builder.CloseElement();
            }
            __builder.CloseElement();
        }
        __builder.CloseElement();

        // Collapsible form for pricing tickets for players typed by name. DevisAutres reads _cup
        // and _autres when the button is clicked.
        __builder.OpenElement(711, "details");
        __builder.AddAttribute(712, "class", "cadre autres-joueurs");
        __builder.OpenElement(714, "summary");
        __builder.OpenElement(716, "strong");
        __builder.AddContent(718, T.X("Pour d'autres joueurs"));
        __builder.CloseElement();
        __builder.AddContent(719, " ");
        __builder.OpenElement(720, "span");
        __builder.AddAttribute(721, "class", "sous-texte");
        __builder.AddContent(723, T.X("(nom d'utilisateur ou Riot ID)"));
        __builder.CloseElement();
        __builder.CloseElement();
        __builder.OpenElement(725, "div");
        __builder.AddAttribute(726, "class", "formulaire ligne-reserve");
        __builder.OpenElement(728, "select");
        __builder.AddAttribute(729, "aria-label", T.X("Cup"));
        __builder.AddAttribute(730, "value", BindConverter.FormatValue(_cup));
        // Bound to _cup. ChargerAsync gives it the first cup, so the select matches one of the
        // options from the start.
        __builder.AddAttribute(731, "onchange", EventCallback.Factory.CreateBinder(this, valeur => _cup = valeur, _cup));
        __builder.SetUpdatesAttributeName("value");
        foreach (var choix in billets.Cups)
        {
            __builder.OpenElement(733, "option");
            __builder.AddAttribute(734, "value", choix.Cle);
            __builder.AddContent(736, choix.Nom);
            __builder.CloseElement();
        }
        __builder.CloseElement();
        __builder.OpenElement(738, "input");
        __builder.AddAttribute(739, "placeholder", T.X("Nom#TAG, pseudo…"));
        __builder.AddAttribute(740, "aria-label", T.X("Joueurs"));
        __builder.AddAttribute(741, "value", BindConverter.FormatValue(_autres));
        __builder.AddAttribute(742, "onchange", EventCallback.Factory.CreateBinder(this, valeur => _autres = valeur, _autres));
        __builder.SetUpdatesAttributeName("value");
        __builder.CloseElement();
        __builder.OpenElement(745, "button");
        __builder.AddAttribute(746, "class", "bouton-plume");
        __builder.AddAttribute(747, "type", "button");
        // Disabled while busy or while no names are typed.
        __builder.AddAttribute(748, "disabled", Occupe || string.IsNullOrWhiteSpace(_autres));
        __builder.AddAttribute(749, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, DevisAutres));
        __builder.AddContent(751, T.X("Voir le prix"));
        __builder.CloseElement();
        __builder.CloseElement();
        __builder.CloseElement();
    }

    /// <summary>L'onglet des jetons : le solde, le journal et les paquets.</summary>
    private void OngletJetons(RenderTreeBuilder __builder, MesJetons jetons)
    {
        __builder.OpenElement(752, "div");
        __builder.AddAttribute(753, "class", "grille-2");
        __builder.OpenElement(755, "section");
        __builder.AddAttribute(756, "class", "cadre");
        __builder.OpenElement(758, "h2");
        __builder.AddAttribute(759, "class", "titre");
        __builder.AddContent(761, T.X("Mes jetons"));
        __builder.CloseElement();
        __builder.OpenElement(763, "p");
        __builder.AddAttribute(764, "class", "solde-jetons");
        __builder.OpenElement(766, "strong");
        __builder.AddContent(768, jetons.Solde.ToString("N0"));
        __builder.CloseElement();
        __builder.AddContent(769, " ");
        __builder.AddContent(770, T.X("jetons"));
        __builder.CloseElement();
        // An empty journal shows a placeholder instead of the list.
        if (jetons.Journal.Count == 0)
        {
            __builder.OpenElement(771, "p");
            __builder.AddAttribute(772, "class", "vide");
            __builder.AddContent(774, T.X("Aucun mouvement."));
            __builder.CloseElement();
        }
        else
        {
            __builder.OpenElement(775, "ul");
            __builder.AddAttribute(776, "class", "liste");
            foreach (var mouvement in jetons.Journal)
            {
                __builder.OpenElement(778, "li");
                __builder.OpenElement(780, "span");
                __builder.AddAttribute(781, "class", "liste-corps");
                __builder.AddContent(783, mouvement.Note);
                __builder.AddContent(784, " ");
                __builder.OpenElement(785, "span");
                __builder.AddAttribute(786, "class", "sous-texte");
                __builder.AddMarkupContent(788, "· ");
                __builder.AddContent(789, mouvement.Date.ToLocalTime().ToString("d MMMM yyyy"));
                __builder.CloseElement();
                __builder.CloseElement();
                __builder.OpenElement(791, "strong");
                // Negative moves get the negative class; zero and positive moves the positive one.
                // Example: -50 shows -50, 25 shows +25, and 0 shows 0 with no sign.
                __builder.AddAttribute(792, "class", mouvement.Delta < 0 ? "montant-negatif" : "montant-positif");
                __builder.AddContent(794, mouvement.Delta > 0 ? "+" : "");
                __builder.AddContent(795, mouvement.Delta);
                __builder.CloseElement();
                __builder.CloseElement();
            }
            __builder.CloseElement();
        }
        __builder.CloseElement();

        __builder.OpenElement(797, "section");
        __builder.AddAttribute(798, "class", "cadre");
        __builder.OpenElement(800, "h2");
        __builder.AddAttribute(801, "class", "titre");
        __builder.AddContent(803, T.X("Acheter des jetons"));
        __builder.CloseElement();
        __builder.OpenElement(805, "p");
        __builder.AddAttribute(806, "class", "sous-texte");
        __builder.AddContent(808, T.X("Les jetons paient les billets en réserve, les mises à niveau de billet et les gabarits de mur."));
        __builder.CloseElement();
        __builder.OpenElement(810, "div");
        __builder.AddAttribute(811, "class", "offres");
        foreach (var p in jetons.Paquets)
        {
            __builder.OpenElement(813, "div");
            // Packs with a bonus get an extra class, plus a label with the count of tokens
            // offered.
            __builder.AddAttribute(814, "class", "offre " + (p.Bonus > 0 ? "offre-bonus" : ""));
            __builder.OpenElement(816, "span");
            __builder.AddAttribute(817, "class", "offre-chiffre");
            __builder.AddContent(819, p.Total.ToString("N0"));
            __builder.AddContent(820, " ");
            __builder.AddContent(821, T.X("jetons"));
            __builder.CloseElement();
            if (p.Bonus > 0)
            {
                __builder.OpenElement(822, "span");
                __builder.AddAttribute(823, "class", "etiquette or");
                __builder.AddContent(825, T.F("dont {0} offerts", p.Bonus));
                __builder.CloseElement();
            }
            __builder.OpenElement(826, "span");
            __builder.AddAttribute(827, "class", "sous-texte");
            // Price and taxes are shown separately, while the button shows TotalAPayer.
            __builder.AddContent(829, T.F("{0} + {1} de taxes", p.Prix, p.Taxes));
            __builder.CloseElement();
            __builder.OpenElement(831, "button");
            __builder.AddAttribute(832, "class", "bouton");
            __builder.AddAttribute(833, "type", "button");
            __builder.AddAttribute(834, "disabled", Occupe);
            // Goes through AcheterJetons, which applies the card gate before any API call.
            __builder.AddAttribute(835, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => AcheterJetons(p)));
            __builder.OpenElement(837, "span");
            __builder.AddAttribute(838, "class", "cire cire-or");
            __builder.OpenComponent<Icone>(840);
            __builder.AddComponentParameter(841, "Nom", "couronne");
            __builder.AddComponentParameter(842, "Taille", 22);
            __builder.CloseComponent();
            __builder.CloseElement();
            __builder.AddContent(843, p.TotalAPayer);
            __builder.CloseElement();
            __builder.CloseElement();
        }
        __builder.CloseElement();
        __builder.CloseElement();
        __builder.CloseElement();
    }

    /// <summary>L'onglet du Forfait Parfait : pour soi et à offrir.</summary>
    private void OngletForfaits(RenderTreeBuilder __builder, MonForfait forfait)
    {
        __builder.OpenElement(844, "div");
        __builder.AddAttribute(845, "class", "grille-2");
        __builder.OpenElement(847, "section");
        __builder.AddAttribute(848, "class", "cadre carte-forfait");
        __builder.OpenElement(850, "h2");
        __builder.AddAttribute(851, "class", "titre");
        __builder.AddContent(853, T.X("Le Forfait Parfait"));
        __builder.CloseElement();
        // An active plan shows its name through NomForfait, which shows any unknown key as the
        // free plan.
        if (forfait.Actif)
        {
            __builder.OpenElement(854, "p");
            __builder.OpenElement(856, "span");
            __builder.AddAttribute(857, "class", "etiquette vert");
            __builder.AddContent(859, T.X("Actif"));
            __builder.CloseElement();
            __builder.AddContent(860, " ");
            __builder.AddContent(861, T.F("Ton forfait : {0}.", NomForfait(forfait.Forfait)));
            __builder.CloseElement();
            __builder.OpenElement(863, "p");
            __builder.OpenElement(865, "strong");
            __builder.AddMarkupContent(867, "✓ ");
            __builder.AddContent(868, T.X("Tu as tout débloqué."));
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.OpenElement(870, "p");
            __builder.AddAttribute(871, "class", "sous-texte");
            __builder.AddContent(873, T.X("Merci ! Tu peux encore l'offrir à quelqu'un d'autre, à droite."));
            __builder.CloseElement();
            // The deluxe hint shows for any active plan other than deluxe.
            if (forfait.Forfait != "deluxe")
            {
                __builder.OpenElement(874, "p");
                __builder.AddAttribute(875, "class", "sous-texte");
                __builder.AddContent(877, T.X("Deluxe (entreprises et commerces) : sur demande."));
                __builder.AddContent(878, " ");
                __builder.OpenElement(879, "a");
                __builder.AddAttribute(880, "href", "mailto:support@tournoi.example");
                __builder.AddContent(882, T.X("Nous écrire"));
                __builder.CloseElement();
                __builder.CloseElement();
            }
        }
        else if (forfait.Devis is { } devisForfait)
        {
            // Without an active plan, the quote view is shown with the chosen cup, and picking a
            // cup calls ChoisirCupForfait for a new quote. With neither an active plan nor a
            // quote, this side stays empty under its title.
            __builder.OpenComponent<VueDevisForfait>(883);
            __builder.AddComponentParameter(884, "Devis", devisForfait);
            __builder.AddComponentParameter(885, "CupChoisie", _cupForfait);
            __builder.AddComponentParameter(886, "SurCup", EventCallback.Factory.Create<string>(this, ChoisirCupForfait));
            __builder.CloseComponent();
            __builder.OpenElement(888, "div");
            __builder.AddAttribute(889, "class", "ligne-actions");
            __builder.OpenElement(891, "button");
            __builder.AddAttribute(892, "class", "bouton");
            __builder.AddAttribute(893, "type", "button");
            __builder.AddAttribute(894, "disabled", Occupe);
            // Buying sends _cupForfait rather than the quote shown, so the API prices the same cup
            // again.
            __builder.AddAttribute(895, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, AcheterForfait));
            __builder.OpenElement(897, "span");
            __builder.AddAttribute(898, "class", "cire cire-or");
            __builder.OpenComponent<Icone>(900);
            __builder.AddComponentParameter(901, "Nom", "couronne");
            __builder.AddComponentParameter(902, "Taille", 24);
            __builder.CloseComponent();
            __builder.CloseElement();
            __builder.AddContent(903, T.F("Passer au Forfait Parfait — {0}", devisForfait.Total));
            __builder.CloseElement();
            __builder.CloseElement();
        }
        __builder.CloseElement();

        __builder.OpenElement(905, "section");
        __builder.AddAttribute(906, "class", "cadre carte-forfait");
        __builder.OpenElement(908, "h2");
        __builder.AddAttribute(909, "class", "titre");
        __builder.AddContent(911, T.X("L'offrir à quelqu'un"));
        __builder.CloseElement();
        __builder.OpenElement(913, "form");
        __builder.AddAttribute(914, "class", "formulaire ligne-cadeau");
        // Submitting asks for the gift quote. The preventDefault below keeps the browser from
        // submitting the form.
        __builder.AddAttribute(915, "onsubmit", EventCallback.Factory.Create<EventArgs>(this, DevisCadeau));
        __builder.AddEventPreventDefaultAttribute(916, "onsubmit", true);
        __builder.OpenElement(918, "input");
        __builder.AddAttribute(919, "placeholder", T.X("Nom d'utilisateur ou Riot ID"));
        __builder.AddAttribute(920, "aria-label", T.X("Joueur"));
        __builder.AddAttribute(921, "value", BindConverter.FormatValue(_cadeauJoueur));
        // Changing the name drops any gift quote at once.
        __builder.AddAttribute(922, "onchange", EventCallback.Factory.CreateBinder(this, valeur => { _cadeauJoueur = valeur; _cadeau = null; }, _cadeauJoueur));
        __builder.SetUpdatesAttributeName("value");
        __builder.CloseElement();
        __builder.OpenElement(925, "button");
        __builder.AddAttribute(926, "class", "bouton-plume");
        __builder.AddAttribute(927, "type", "submit");
        // Disabled while busy or while the name is blank.
        __builder.AddAttribute(928, "disabled", Occupe || string.IsNullOrWhiteSpace(_cadeauJoueur));
        __builder.AddContent(930, T.X("Voir le prix"));
        __builder.CloseElement();
        __builder.CloseElement();
        if (_cadeau is { } cadeau)
        {
            __builder.OpenElement(931, "span");
            __builder.AddAttribute(932, "class", "portrait destinataire");
            __builder.OpenElement(934, "span");
            __builder.AddAttribute(935, "class", "portrait-medaillon");
            __builder.OpenComponent<Avatar>(937);
            __builder.AddComponentParameter(938, "Url", cadeau.Joueur.Avatar);
            __builder.AddComponentParameter(939, "Nom", cadeau.Joueur.Nom);
            __builder.CloseComponent();
            __builder.CloseElement();
            __builder.OpenElement(941, "span");
            __builder.AddAttribute(942, "class", "portrait-texte");
            __builder.OpenElement(944, "strong");
            __builder.AddAttribute(945, "class", "portrait-nom");
            __builder.AddContent(947, cadeau.Joueur.Nom);
            __builder.CloseElement();
            __builder.OpenElement(949, "span");
            __builder.AddAttribute(950, "class", "portrait-details");
            // Shows the player's RiotId when there is one, otherwise the username.
            __builder.AddContent(952, cadeau.Joueur.Riot?.RiotId ?? cadeau.Joueur.NomUtilisateur);
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.CloseElement();
            // No gift is offered when the player already has a plan or the API returned no quote.
            if (cadeau.DejaPremium || cadeau.Devis is null)
            {
                __builder.OpenElement(953, "p");
                __builder.AddAttribute(954, "class", "vide");
                __builder.AddContent(956, T.X("Cette personne a déjà son forfait."));
                __builder.CloseElement();
            }
            else
            {
                __builder.OpenComponent<VueDevisForfait>(957);
                __builder.AddComponentParameter(958, "Devis", cadeau.Devis);
                // Uses _cupCadeau, which DevisCadeau fills from the API's choice; picking another
                // cup calls ChoisirCupCadeau.
                __builder.AddComponentParameter(959, "CupChoisie", _cupCadeau);
                __builder.AddComponentParameter(960, "SurCup", EventCallback.Factory.Create<string>(this, ChoisirCupCadeau));
                __builder.CloseComponent();
                __builder.OpenElement(962, "label");
                __builder.AddAttribute(963, "class", "champ");
                __builder.OpenElement(965, "span");
                __builder.AddContent(967, T.X("Signé"));
                __builder.CloseElement();
                __builder.OpenElement(969, "select");
                __builder.AddAttribute(970, "value", BindConverter.FormatValue(_signature));
                __builder.AddAttribute(971, "onchange", EventCallback.Factory.CreateBinder(this, valeur => _signature = valeur, _signature));
                __builder.SetUpdatesAttributeName("value");
                // The signature choices come from the user's own plan data, not from the gift
                // quote.
                foreach (var signature in forfait.SignaturesCadeau)
                {
                    __builder.OpenElement(973, "option");
                    __builder.AddAttribute(974, "value", signature.Cle);
                    __builder.AddContent(976, signature.Libelle);
                    __builder.CloseElement();
                }
                __builder.CloseElement();
                __builder.CloseElement();
                __builder.OpenElement(978, "div");
                __builder.AddAttribute(979, "class", "ligne-actions");
                __builder.OpenElement(981, "button");
                __builder.AddAttribute(982, "class", "bouton");
                __builder.AddAttribute(983, "type", "button");
                __builder.AddAttribute(984, "disabled", Occupe);
                __builder.AddAttribute(985, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OffrirForfait));
                __builder.OpenElement(987, "span");
                __builder.AddAttribute(988, "class", "cire cire-or");
                __builder.OpenComponent<Icone>(990);
                __builder.AddComponentParameter(991, "Nom", "couronne");
                __builder.AddComponentParameter(992, "Taille", 24);
                __builder.CloseComponent();
                __builder.CloseElement();
                __builder.AddContent(993, T.F("Offrir — {0}", cadeau.Devis.Total));
                __builder.CloseElement();
                __builder.CloseElement();
            }
        }
        __builder.CloseElement();
        __builder.CloseElement();
    }

    /// <summary>L'onglet des factures : la liste et l'ouverture d'un PDF.</summary>
    private void OngletFactures(RenderTreeBuilder __builder, MesFactures factures)
    {
        __builder.OpenElement(997, "section");
        __builder.AddAttribute(998, "class", "cadre");
        __builder.OpenElement(1000, "h2");
        __builder.AddAttribute(1001, "class", "titre");
        __builder.AddContent(1003, T.X("Mes factures"));
        __builder.CloseElement();
        __builder.OpenElement(1005, "p");
        __builder.AddAttribute(1006, "class", "sous-texte");
        __builder.AddContent(1008, T.X("Le contenu de tes factures est chiffré sur le serveur. Pour ouvrir un PDF : ton code de double authentification et ton mot de passe."));
        __builder.CloseElement();
        // Without two-factor authentication a notice is shown and every PDF button is disabled,
        // since opening a PDF needs a code.
        if (!factures.DoubleAuthentification)
        {
            __builder.OpenElement(1009, "p");
            __builder.AddAttribute(1010, "class", "bandeau info");
            __builder.AddContent(1012, T.X("Active d'abord la double authentification (Les sceaux → Sécurité) pour ouvrir tes factures."));
            __builder.CloseElement();
        }
        // An empty list shows a placeholder, and the empty ul is still written.
        if (factures.Factures.Count == 0)
        {
            __builder.OpenElement(1013, "p");
            __builder.AddAttribute(1014, "class", "vide");
            __builder.AddContent(1016, T.X("Aucune facture."));
            __builder.CloseElement();
        }
        __builder.OpenElement(1017, "ul");
        __builder.AddAttribute(1018, "class", "liste");
        foreach (var f in factures.Factures)
        {
            __builder.OpenElement(1020, "li");
            __builder.OpenElement(1022, "span");
            __builder.AddAttribute(1023, "class", "liste-corps");
            __builder.OpenElement(1025, "strong");
            // Invoices without a number show # and their id.
            __builder.AddContent(1027, f.Numero ?? $"#{f.Id}");
            __builder.CloseElement();
            __builder.AddContent(1028, " ");
            __builder.OpenElement(1029, "span");
            __builder.AddAttribute(1030, "class", "sous-texte");
            __builder.AddMarkupContent(1032, "· ");
            __builder.AddContent(1033, f.Le.ToLocalTime().ToString("d MMMM yyyy"));
            // The opened date is appended only for invoices already opened.
            __builder.AddContent(1034, f.OuverteLe is { } ouverte
                ? " · " + T.F("ouverte le {0}", ouverte.ToLocalTime().ToString("d MMMM"))
                : "");
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.OpenElement(1036, "button");
            __builder.AddAttribute(1037, "class", "lien-plume");
            __builder.AddAttribute(1038, "type", "button");
            __builder.AddAttribute(1039, "disabled", !factures.DoubleAuthentification);
            // Choosing an invoice opens the PDF dialog.
            __builder.AddAttribute(1040, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { _facturePdf = f; }));
            __builder.AddContent(1042, T.X("PDF"));
            __builder.CloseElement();
            __builder.CloseElement();
        }
        __builder.CloseElement();
        __builder.CloseElement();
    }

    /// <summary>
    /// La fiche de l'article ouvert : images, options, adresse, devis et paiement.
    /// </summary>
    private void FicheArticle(RenderTreeBuilder __builder)
    {
        // Passed as the dialog's content even while it is closed, so it must cope with no article
        // being open.
        if (_article is not { } a)
        {
            return;
        }

        __builder.OpenElement(1049, "div");
        __builder.AddAttribute(1050, "class", "formulaire article-boutique");
        // Every image with a Url gets a figure. Its alt is the image's label, or the article name
        // when there is none.
        if (a.Images is { Count: > 0 } images)
        {
            __builder.OpenElement(1052, "div");
            __builder.AddAttribute(1053, "class", "article-images");
            foreach (var image in images.Where(x => x.Url != null))
            {
                __builder.OpenElement(1055, "figure");
                __builder.OpenElement(1057, "img");
                __builder.AddAttribute(1058, "src", image.Url);
                __builder.AddAttribute(1059, "alt", image.Libelle ?? a.Nom);
                __builder.AddAttribute(1060, "loading", "lazy");
                __builder.CloseElement();
                // A caption is added only for a non-empty label.
                if (image.Libelle is { Length: > 0 } libelle)
                {
                    __builder.OpenElement(1062, "figcaption");
                    __builder.AddContent(1064, libelle);
                    __builder.CloseElement();
                }
                __builder.CloseElement();
            }
            __builder.CloseElement();
        }
        __builder.OpenElement(1065, "p");
        __builder.AddAttribute(1066, "class", "sous-texte");
        __builder.AddContent(1068, a.Organisation?.Nom);
        __builder.AddMarkupContent(1069, " · ");
        __builder.AddContent(1070, a.Prix);
        // Shipping is shown only when its Cents is positive.
        __builder.AddContent(1071, a.Envoi is { Cents: > 0 } envoi ? " · " + T.F("envoi {0}", envoi) : "");
        __builder.CloseElement();
        if (!string.IsNullOrWhiteSpace(a.Description))
        {
            __builder.OpenElement(1072, "p");
            __builder.AddContent(1074, a.Description);
            __builder.CloseElement();
        }

        __builder.OpenElement(1075, "div");
        __builder.AddAttribute(1076, "class", "grille-2");
        __builder.OpenElement(1078, "label");
        __builder.AddAttribute(1079, "class", "champ");
        __builder.OpenElement(1081, "span");
        __builder.AddContent(1083, T.X("Quantité"));
        __builder.CloseElement();
        __builder.OpenElement(1084, "input");
        __builder.AddAttribute(1085, "type", "number");
        __builder.AddAttribute(1086, "min", "1");
        __builder.AddAttribute(1087, "max", "20");
        // Integer binding with the invariant culture, so the number is read the same way whatever
        // the user's culture. Commande applies the 1 to 20 bounds again.
        __builder.AddAttribute(1088, "value", BindConverter.FormatValue(_quantite, System.Globalization.CultureInfo.InvariantCulture));
        __builder.AddAttribute(1089, "onchange", EventCallback.Factory.CreateBinder(this, valeur => _quantite = valeur, _quantite, System.Globalization.CultureInfo.InvariantCulture));
        __builder.SetUpdatesAttributeName("value");
        __builder.CloseElement();
        __builder.CloseElement();
        // The size select appears only for articles with sizes. Its first option has an empty
        // value, which Commande sends as null.
        if (a.Tailles is { Count: > 0 } tailles)
        {
            __builder.OpenElement(1091, "label");
            __builder.AddAttribute(1092, "class", "champ");
            __builder.OpenElement(1094, "span");
            __builder.AddContent(1096, T.X("Taille"));
            __builder.CloseElement();
            __builder.OpenElement(1098, "select");
            __builder.AddAttribute(1099, "value", BindConverter.FormatValue(_taille));
            __builder.AddAttribute(1100, "onchange", EventCallback.Factory.CreateBinder(this, valeur => _taille = valeur, _taille));
            __builder.SetUpdatesAttributeName("value");
            __builder.OpenElement(1102, "option");
            __builder.AddAttribute(1103, "value");
            __builder.AddMarkupContent(1105, "—");
            __builder.CloseElement();
            foreach (var taille in tailles)
            {
                __builder.OpenElement(1106, "option");
                __builder.AddAttribute(1107, "value", taille);
                __builder.AddContent(1109, taille);
                __builder.CloseElement();
            }
            __builder.CloseElement();
            __builder.CloseElement();
        }
        // Name, number and message fields appear only when the article asks for them. The inputs
        // cap them at 20, 3 and 200 characters, and Commande trims them.
        if (a.Demande?.Nom == true)
        {
            __builder.OpenElement(1110, "label");
            __builder.AddAttribute(1111, "class", "champ");
            __builder.OpenElement(1113, "span");
            __builder.AddContent(1115, T.X("Nom à imprimer"));
            __builder.CloseElement();
            __builder.OpenElement(1116, "input");
            __builder.AddAttribute(1117, "maxlength", "20");
            __builder.AddAttribute(1118, "value", BindConverter.FormatValue(_persoNom));
            __builder.AddAttribute(1119, "onchange", EventCallback.Factory.CreateBinder(this, valeur => _persoNom = valeur, _persoNom));
            __builder.SetUpdatesAttributeName("value");
            __builder.CloseElement();
            __builder.CloseElement();
        }
        if (a.Demande?.Numero == true)
        {
            __builder.OpenElement(1121, "label");
            __builder.AddAttribute(1122, "class", "champ");
            __builder.OpenElement(1124, "span");
            __builder.AddContent(1126, T.X("Numéro"));
            __builder.CloseElement();
            __builder.OpenElement(1127, "input");
            __builder.AddAttribute(1128, "maxlength", "3");
            __builder.AddAttribute(1129, "value", BindConverter.FormatValue(_persoNumero));
            __builder.AddAttribute(1130, "onchange", EventCallback.Factory.CreateBinder(this, valeur => _persoNumero = valeur, _persoNumero));
            __builder.SetUpdatesAttributeName("value");
            __builder.CloseElement();
            __builder.CloseElement();
        }
        __builder.CloseElement();

        if (a.Demande?.Message == true)
        {
            __builder.OpenElement(1132, "label");
            __builder.AddAttribute(1133, "class", "champ");
            __builder.OpenElement(1135, "span");
            __builder.AddContent(1137, T.X("Message"));
            __builder.CloseElement();
            __builder.OpenElement(1138, "textarea");
            __builder.AddAttribute(1139, "rows", "2");
            __builder.AddAttribute(1140, "maxlength", "200");
            __builder.AddAttribute(1141, "value", BindConverter.FormatValue(_persoMessage));
            __builder.AddAttribute(1142, "onchange", EventCallback.Factory.CreateBinder(this, valeur => _persoMessage = valeur, _persoMessage));
            __builder.SetUpdatesAttributeName("value");
            __builder.CloseElement();
            __builder.CloseElement();
        }

        // Delivery address, required by the price button below and capped at 300 characters.
        __builder.OpenElement(1144, "label");
        __builder.AddAttribute(1145, "class", "champ");
        __builder.OpenElement(1147, "span");
        __builder.AddContent(1149, T.X("Adresse de livraison"));
        __builder.CloseElement();
        __builder.OpenElement(1151, "textarea");
        __builder.AddAttribute(1152, "rows", "3");
        __builder.AddAttribute(1153, "maxlength", "300");
        __builder.AddAttribute(1154, "placeholder", T.X("Nom, numéro et rue, ville, province, code postal"));
        __builder.AddAttribute(1155, "value", BindConverter.FormatValue(_adresse));
        __builder.AddAttribute(1156, "onchange", EventCallback.Factory.CreateBinder(this, valeur => _adresse = valeur, _adresse));
        __builder.SetUpdatesAttributeName("value");
        __builder.CloseElement();
        __builder.CloseElement();

        __builder.OpenElement(1159, "div");
        __builder.AddAttribute(1160, "class", "ligne-actions");
        __builder.OpenElement(1162, "button");
        __builder.AddAttribute(1163, "class", "bouton-plume");
        __builder.AddAttribute(1164, "type", "button");
        // Calculating the price requires a non-blank address.
        __builder.AddAttribute(1165, "disabled", Occupe || string.IsNullOrWhiteSpace(_adresse));
        __builder.AddAttribute(1166, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, DevisArticle));
        __builder.AddContent(1168, T.X("Calculer le prix"));
        __builder.CloseElement();
        __builder.CloseElement();

        // The quote shows the total, the amount, the taxes and the price in tokens next to the
        // current balance.
        if (_devisArticle is { } devis)
        {
            __builder.OpenElement(1169, "p");
            __builder.OpenElement(1171, "strong");
            __builder.AddContent(1173, T.F("Total : {0}", devis.Total));
            __builder.CloseElement();
            __builder.AddContent(1174, " ");
            __builder.OpenElement(1175, "span");
            __builder.AddAttribute(1176, "class", "sous-texte");
            __builder.AddContent(1178, "(");
            __builder.AddContent(1179, devis.Montant);
            __builder.AddContent(1180, " + ");
            __builder.AddContent(1181, T.F("taxes {0}", devis.Taxes));
            __builder.AddMarkupContent(1182, ") · ");
            __builder.AddContent(1183, T.F("ou {0} jetons (tu en as {1})", devis.Jetons, devis.SoldeJetons));
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.OpenElement(1185, "div");
            __builder.AddAttribute(1186, "class", "ligne-actions");
            __builder.OpenElement(1188, "button");
            __builder.AddAttribute(1189, "class", "bouton");
            __builder.AddAttribute(1190, "type", "button");
            // Card payment is disabled only when the shop reports PaiementEnLigne false; a null
            // shop leaves it enabled. PeutPayerParCarte still applies on click.
            __builder.AddAttribute(1191, "disabled", Occupe || _boutique is { PaiementEnLigne: false });
            __builder.AddAttribute(1192, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, AcheterArticle));
            __builder.AddContent(1194, T.X("Payer par carte"));
            __builder.CloseElement();
            __builder.OpenElement(1196, "button");
            __builder.AddAttribute(1197, "class", "bouton-plume");
            __builder.AddAttribute(1198, "type", "button");
            // Token payment needs a large enough balance. Example: 500 tokens against a price of
            // 650 keep the button disabled.
            __builder.AddAttribute(1199, "disabled", Occupe || devis.SoldeJetons < devis.Jetons);
            __builder.AddAttribute(1200, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, AcheterArticleEnJetons));
            __builder.AddContent(1202, T.F("Payer {0} jetons", devis.Jetons));
            __builder.CloseElement();
            __builder.CloseElement();
            // Explains the disabled card button when online payment is off.
            if (_boutique?.PaiementEnLigne == false)
            {
                __builder.OpenElement(1203, "p");
                __builder.AddAttribute(1204, "class", "sous-texte");
                __builder.AddContent(1206, T.X("Le paiement par carte est fermé pour l'instant."));
                __builder.CloseElement();
            }
        }
        __builder.CloseElement();
    }
}
