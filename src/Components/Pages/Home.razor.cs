/*
 * Renders the signed-in player's home page and keeps it in step with the game client and the
 * current session. The page reads live game-client state from `SurveillantLol`, the account and
 * its onboarding steps from `SessionBriberix`, and profile statistics through `IApiBriberix`, and
 * it turns them into a hand-built render tree. Three `Change` events are subscribed in
 * `OnInitialized` and must be unsubscribed in `Dispose`; each handler redraws through
 * `InvokeAsync`. Statistics are fetched once per account id, and the "finished" dialog is
 * remembered per account in the persisted `Parametres`.
 */
using System.Text;
using garnevan.sydario.com.Components.Grimoire;
using garnevan.sydario.com.Components.Ornements;
using garnevan.sydario.com.Services;
using garnevan.sydario.com.Services.Api;
using garnevan.sydario.com.Services.Lcu;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace garnevan.sydario.com.Components.Pages;

/// <summary>
/// The page answers the root route, so it is what the app shows when it navigates to "".
/// </summary>
[Route("/")]
public class Home : ComponentBase, IDisposable
{
    /// <summary>
    /// L'URL absolue d'une page du site, prise à partir de sa racine.
    /// </summary>
    private static string Site(string chemin) => new System.Uri(NavigationSite.Racine, chemin).ToString();
    /// <summary>
    /// Used for links that leave the app's own pages (server-given step links and site paths);
    /// in-app rubrics go through `Nav` instead.
    /// </summary>
    [Inject] NavigationSite Pont { get; set; } = null!;

    [Inject] NavigationManager Nav { get; set; } = null!;
    [Inject] SessionBriberix Session { get; set; } = null!;
    [Inject] Services.Parametres Reglages { get; set; } = null!;
    [Inject] PartiesClient Client { get; set; } = null!;
    [Inject] IApiBriberix Api { get; set; } = null!;
    /// <summary>
    /// Supplies the current `EtatLol` snapshot and a `Change` event carrying each new one; the page
    /// keeps only the latest snapshot in `_etat`.
    /// </summary>
    [Inject] SurveillantLol Surveillant { get; set; } = null!;

    /// <summary>
    /// Starts as `EtatLol.Initial` and is replaced whole by `OnInitialized` and then by every
    /// `SurChangement` call; all of the prophecy section and the client line read from it.
    /// </summary>
    private EtatLol _etat = EtatLol.Initial;

    /// <summary>Le nom affiché dans l'accueil : la part avant le # de l'identifiant, ou « invocateur ».</summary>
    private string NomAccueil
    {
        get
        {
            // A null `Moi` or null name becomes "" before the split, so `Split` always yields at
            // least one element; for example "Nom#TAG" gives "Nom" and "#TAG" gives "".
            string nom = (Session.Moi?.NomAffiche ?? "").Split('#')[0];
            // An empty part before the # (no session, empty name, or a name starting with #) falls
            // back to the translated default greeting name.
            return nom.Length > 0 ? nom : T.X("invocateur");
        }
    }

    /// <summary>
    /// Null means not fetched yet, reset for a newly switched account, or the fetch threw
    /// `ApiErreur`; in all three cases the account card shows neither ranks nor the "no linked
    /// account" notice.
    /// </summary>
    private StatistiquesJoueur? _stats;
    /// <summary>
    /// Id of the account whose statistics were last requested; `LireStatsAsync` compares against it
    /// so each account is fetched only once.
    /// </summary>
    private long _statsDe;

    /// <summary>Le folio du grimoire : le niveau du compte LoL, en chiffres romains.</summary>
    private string Folio => _stats?.Niveau is int niveau && niveau > 0
        ? Romain(Math.Min(niveau, 3999)) : "I";

    /// <summary>
    /// Une couleur par phase du client.
    /// </summary>
    private string ClassePhase => _etat.Phase switch
    {
        "ReadyCheck" => "alerte",
        "ChampSelect" or "GameStart" or "InProgress" or "Reconnect" => "active",
        "Matchmaking" => "recherche",
        _ => "",
    };

    /// <summary>
    /// Où la prophétie se place : la carte et la file, ou « en ce jour » quand le client ne dit pas où l'on joue.
    /// </summary>
    private static string LieuProphetie(PartieEnCours partie)
    {
        // Four cases: both empty gives the "this day" wording, only a map gives "in {map}", only a
        // queue gives "this game ({queue})", and both give "in {map} ({queue})".
        string carte = partie.Carte, file = partie.File;
        return carte == "" && file == "" ? T.X("qu'en ce jour")
            : file == "" ? T.F("qu'en {0}", carte)
            : carte == "" ? T.F("qu'en cette partie ({0})", file)
            : T.F("qu'en {0} ({1})", carte, file);
    }

    /// <summary>Un nombre en chiffres romains.</summary>
    private static string Romain(int n)
    {
        (int Valeur, string Chiffre)[] chiffres =
        [
            (1000, "M"), (900, "CM"), (500, "D"), (400, "CD"),
            (100, "C"), (90, "XC"), (50, "L"), (40, "XL"),
            (10, "X"), (9, "IX"), (5, "V"), (4, "IV"), (1, "I"),
        ];
        // Greedy conversion: each value is subtracted as many times as it fits, largest first; for
        // 1994 this appends M (994 left), CM (94), XC (4), IV, giving "MCMXCIV". Zero or a
        // negative number yields "", which is why `Folio` only calls it with a level above zero
        // and caps the level at 3999.
        var romain = new StringBuilder();
        foreach (var (valeur, chiffre) in chiffres)
        {
            while (n >= valeur)
            {
                romain.Append(chiffre);
                n -= valeur;
            }
        }
        return romain.ToString();
    }

    /// <summary>
    /// Every frame carries a fixed sequence number that Blazor's diff uses to match frames between
    /// renders; inside loops the same numbers repeat on each pass, and a new frame needs its own
    /// unused literal rather than a renumbering of the existing ones.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        // The title is passed as the `ChildContent` fragment of `PageTitle`, which sets the
        // document title.
        __builder.OpenComponent<PageTitle>(0);
        __builder.AddComponentParameter(1, "ChildContent", (RenderFragment)(titre => titre.AddContent(2, T.X("Accueil"))));
        __builder.CloseComponent();

        // La fresque d'en-tête, et sa poussière.
        __builder.OpenElement(3, "div");
        __builder.AddAttribute(4, "class", "fresque");
        __builder.OpenElement(5, "img");
        __builder.AddAttribute(6, "loading", "lazy");
        __builder.AddAttribute(7, "decoding", "async");
        __builder.AddAttribute(8, "class", "fresque-img");
        __builder.AddAttribute(9, "src", "images/banniere-famille-parfaite.jpg");
        __builder.AddAttribute(10, "alt", T.X("SydaRio"));
        __builder.CloseElement();
        __builder.OpenElement(11, "div");
        __builder.AddAttribute(12, "class", "poussiere");
        __builder.AddAttribute(13, "aria-hidden", "true");
        // Twelve empty spans inside the aria-hidden dust layer; they carry no content and exist
        // only for styling.
        for (int i = 0; i < 12; i++)
        {
            __builder.OpenElement(14, "span");
            __builder.CloseElement();
        }
        __builder.CloseElement();
        __builder.CloseElement();

        // L'accueil et ses trois boutons.
        __builder.OpenElement(15, "section");
        __builder.AddAttribute(16, "class", "bienvenue");
        __builder.OpenElement(17, "div");
        __builder.AddAttribute(18, "class", "bienvenue-texte");
        __builder.OpenElement(19, "h1");
        __builder.AddAttribute(20, "class", "grand-titre");
        __builder.AddContent(21, T.F("Bienvenue, {0}", NomAccueil));
        __builder.CloseElement();
        __builder.OpenElement(22, "p");
        __builder.AddAttribute(23, "class", "lettrine");
        __builder.AddContent(24, T.X("Voici ton grimoire de SydaRio, et le miroir de tout ce qui se trame dans ton client League of Legends : ta fiche au bestiaire, la prophétie de ta partie en cours, ta confrérie et les Cups du samedi."));
        __builder.CloseElement();
        __builder.CloseElement();
        __builder.OpenElement(25, "div");
        __builder.AddAttribute(26, "class", "actions");

        __builder.OpenElement(27, "a");
        __builder.AddAttribute(28, "class", "bouton");
        __builder.AddAttribute(29, "href", "confrerie");
        __builder.OpenElement(30, "span");
        __builder.AddAttribute(31, "class", "cire");
        __builder.OpenComponent<Icone>(32);
        __builder.AddComponentParameter(33, "Nom", "bouclier");
        __builder.AddComponentParameter(34, "Taille", 24);
        __builder.CloseComponent();
        __builder.CloseElement();
        __builder.AddContent(35, T.X("Ma confrérie"));
        __builder.CloseElement();

        __builder.OpenElement(36, "a");
        __builder.AddAttribute(37, "class", "bouton");
        __builder.AddAttribute(38, "href", "cups");
        __builder.OpenElement(39, "span");
        __builder.AddAttribute(40, "class", "cire cire-vert");
        __builder.OpenComponent<Icone>(41);
        __builder.AddComponentParameter(42, "Nom", "coupe");
        __builder.AddComponentParameter(43, "Taille", 24);
        __builder.CloseComponent();
        __builder.CloseElement();
        __builder.AddContent(44, T.X("Les Cups"));
        __builder.CloseElement();

        __builder.OpenElement(45, "a");
        __builder.AddAttribute(46, "class", "bouton");
        // `Site` resolves "/" against `NavigationSite.Racine`; a leading slash replaces any path
        // in the root, so this points at the root of its host.
        __builder.AddAttribute(47, "href", Site("/"));
        __builder.OpenElement(48, "span");
        __builder.AddAttribute(49, "class", "cire cire-or");
        __builder.OpenComponent<Icone>(50);
        __builder.AddComponentParameter(51, "Nom", "tour");
        __builder.AddComponentParameter(52, "Taille", 24);
        __builder.CloseComponent();
        __builder.CloseElement();
        __builder.AddContent(53, T.X("Ouvrir le site"));
        __builder.CloseElement();

        __builder.CloseElement();
        __builder.CloseElement();

        __builder.OpenComponent<Rinceau>(54);
        __builder.CloseComponent();
        __builder.OpenComponent<BanniereCompetitions>(55);
        __builder.CloseComponent();
        __builder.OpenComponent<AnnoncesAccueil>(56);
        __builder.CloseComponent();

        // Everything in this block needs a signed-in account: the current-match component, the
        // live-event banner and the step guide.
        if (Session.Moi is { } moi)
        {
            __builder.OpenComponent<MonMatchEnCours>(57);
            __builder.CloseComponent();

            // The banner linking to the live tournament page appears only while the account
            // reports an event in progress.
            if (moi.EvenementEnDirect)
            {
                __builder.OpenElement(58, "a");
                __builder.AddAttribute(59, "class", "cadre alerte-tournoi");
                __builder.AddAttribute(60, "href", "grand-tournoi");
                __builder.OpenComponent<Icone>(61);
                __builder.AddComponentParameter(62, "Nom", "drapeau");
                __builder.AddComponentParameter(63, "Taille", 30);
                __builder.CloseComponent();
                __builder.OpenElement(64, "span");
                __builder.OpenElement(65, "strong");
                __builder.AddContent(66, T.X("Le Grand Tournoi a commencé"));
                __builder.CloseElement();
                __builder.OpenElement(67, "span");
                __builder.AddAttribute(68, "class", "sous-texte");
                __builder.AddContent(69, T.X("Une Cup est en direct : appel des capitaines, affrontements et sélection des champions."));
                __builder.CloseElement();
                __builder.CloseElement();
                __builder.OpenComponent<Icone>(70);
                __builder.AddComponentParameter(71, "Nom", "fleche");
                __builder.CloseComponent();
                __builder.CloseElement();
            }

            // Le guide des premiers pas, tant qu'il reste une étape à faire.
            var obligatoires = moi.Etapes.Where(e => !e.Optionnelle).ToList();
            // The guide stays visible while any step is undone, optional ones included, yet its
            // counter below counts only the mandatory steps.
            if (moi.Etapes.Any(e => !e.Faite))
            {
                // The folded state is a persisted setting, so it survives reloads and applies to
                // every account on this device.
                bool plie = Reglages.EtapesPliees;
                __builder.OpenElement(72, "section");
                __builder.AddAttribute(73, "class", "cadre debut " + (plie ? "plie" : ""));
                __builder.OpenElement(74, "h2");
                __builder.AddAttribute(75, "class", "titre");
                __builder.OpenElement(76, "button");
                __builder.AddAttribute(77, "type", "button");
                __builder.AddAttribute(78, "class", "accordeon-titre");
                __builder.AddAttribute(79, "aria-expanded", !plie);
                // `BasculerEtapes` toggles and saves the setting; because the callback is created
                // with this component as receiver, Blazor re-renders after the click and the new
                // fold state shows at once.
                __builder.AddAttribute(80, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, BasculerEtapes));
                __builder.OpenElement(81, "span");
                __builder.AddAttribute(82, "class", "accordeon-fleche");
                __builder.AddAttribute(83, "aria-hidden", "true");
                __builder.AddContent(84, plie ? "▸" : "▾");
                __builder.CloseElement();
                __builder.AddContent(85, T.X("Par où commencer"));
                __builder.CloseElement();
                __builder.OpenElement(86, "small");
                __builder.AddAttribute(87, "class", "sous-texte");
                // For example, with five steps of which three are mandatory and two of those are
                // done, the counter reads "2 / 3".
                __builder.AddContent(88, T.F("{0} / {1}", obligatoires.Count(e => e.Faite), obligatoires.Count));
                __builder.CloseElement();
                __builder.CloseElement();

                // When folded, finished steps are hidden, so this line replaces an otherwise empty
                // mandatory list; it can appear while optional steps are still open.
                if (plie && obligatoires.All(e => e.Faite))
                {
                    __builder.OpenElement(89, "p");
                    __builder.AddContent(90, T.X("Tout est fait ✓"));
                    __builder.CloseElement();
                }

                // Folding keeps only the unfinished steps. The rest are bucketed by `GroupeDe` and
                // shown in ascending group number, so groups 1, 2 and then 3 appear in that order,
                // and a group with no remaining steps vanishes.
                foreach (var groupe in moi.Etapes.Where(e => !plie || !e.Faite).GroupBy(GroupeDe).OrderBy(g => g.Key))
                {
                    __builder.OpenElement(91, "h3");
                    __builder.AddAttribute(92, "class", "sous-titre");
                    __builder.AddContent(93, NomGroupe(groupe.Key));
                    __builder.CloseElement();
                    __builder.OpenElement(94, "ol");
                    __builder.AddAttribute(95, "class", "etapes");
                    foreach (var etape in groupe)
                    {
                        // `Verrouillee` is a nullable flag, so only an explicit true locks a step,
                        // and a step that is already done is never shown as locked.
                        bool verrouillee = etape.Verrouillee == true && !etape.Faite;
                        bool certifiee = etape.Faite && etape.Cle == "certification";
                        __builder.OpenElement(96, "li");
                        // The state class is exactly one of done, locked or to-do; a done step
                        // whose key is "certification" also gets the success class.
                        __builder.AddAttribute(97, "class", (etape.Faite ? "faite" : verrouillee ? "verrouillee" : "a-faire") + " " + (certifiee ? "reussite" : ""));
                        if (certifiee)
                        {
                            __builder.OpenElement(98, "button");
                            __builder.AddAttribute(99, "type", "button");
                            __builder.AddAttribute(100, "class", "etape-lien");
                            // The foreach variable is a fresh one on each pass, so each lambda
                            // opens its own step rather than the last one of the loop.
                            __builder.AddAttribute(101, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OuvrirEtape(etape)));
                            __builder.AddContent(102, etape.Titre);
                            __builder.AddContent(103, " · ");
                            __builder.AddContent(104, T.X("certifié ✓"));
                            __builder.CloseElement();
                        }
                        else if (!etape.Faite && !verrouillee)
                        {
                            __builder.OpenElement(105, "button");
                            __builder.AddAttribute(106, "type", "button");
                            __builder.AddAttribute(107, "class", "etape-lien");
                            __builder.AddAttribute(108, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OuvrirEtape(etape)));
                            __builder.AddContent(109, etape.Titre);
                            __builder.CloseElement();
                        }
                        else
                        {
                            __builder.OpenElement(110, "span");
                            // A done step that is not the certification, and any locked step, is
                            // plain text with no click; only locked ones get the padlock prefix.
                            __builder.AddContent(111, verrouillee ? "🔒 " : "");
                            __builder.AddContent(112, etape.Titre);
                            __builder.CloseElement();
                        }
                        if (etape.Optionnelle)
                        {
                            __builder.OpenElement(113, "span");
                            __builder.AddAttribute(114, "class", "etiquette");
                            __builder.AddContent(115, T.X("optionnelle"));
                            __builder.CloseElement();
                        }
                        __builder.CloseElement();
                    }
                    __builder.CloseElement();
                }
                __builder.CloseElement();
            }
        }

        // Grid holding two cards side by side: the account card and the prophecy card.
        __builder.OpenElement(116, "div");
        __builder.AddAttribute(117, "class", "grille");

        // La fiche du compte.
        __builder.OpenElement(118, "section");
        __builder.AddAttribute(119, "class", "cadre bestiaire");
        __builder.OpenElement(120, "p");
        __builder.AddAttribute(121, "class", "rubrique");
        __builder.AddContent(122, "Bestiarium · Folio ");
        __builder.AddContent(123, Folio);
        __builder.CloseElement();
        __builder.OpenElement(124, "h2");
        __builder.AddAttribute(125, "class", "titre");
        __builder.AddContent(126, T.X("Mon compte"));
        __builder.CloseElement();
        // Signed out, the card only asks the user to sign in; the level numeral in `Folio` then
        // falls back to "I" because `_stats` stays null.
        if (Session.Moi is not { } compte)
        {
            __builder.OpenElement(127, "p");
            __builder.AddAttribute(128, "class", "vide");
            __builder.AddContent(129, T.X("Connecte-toi pour voir ta fiche ici."));
            __builder.CloseElement();
        }
        else
        {
            __builder.OpenElement(130, "div");
            __builder.AddAttribute(131, "class", "compte");
            __builder.OpenElement(132, "div");
            __builder.AddAttribute(133, "class", "medaillon");
            __builder.OpenComponent<Avatar>(134);
            __builder.AddComponentParameter(135, "Url", compte.Avatar);
            __builder.AddComponentParameter(136, "Nom", compte.Nom);
            __builder.CloseComponent();
            __builder.CloseElement();
            __builder.OpenElement(137, "div");
            __builder.AddAttribute(138, "class", "compte-nom");
            __builder.OpenElement(139, "div");
            __builder.AddAttribute(140, "class", "riot-id");
            // Shows the linked game identifier when the link is marked and the identifier is not
            // empty, and the account name otherwise; the name is repeated underneath in either
            // case.
            __builder.AddContent(141, compte.Riot is { Lie: true, RiotId: { Length: > 0 } riotId } ? riotId : compte.Nom);
            __builder.CloseElement();
            __builder.OpenElement(142, "div");
            __builder.AddAttribute(143, "class", "sous-texte");
            __builder.OpenElement(144, "em");
            __builder.AddContent(145, compte.Nom);
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.CloseElement();

            // Rank rows require statistics that report a linked game account; statistics without
            // one fall through to the invitation to add one below.
            if (_stats is { CompteRiotLie: true } stats)
            {
                __builder.OpenElement(146, "dl");
                __builder.AddAttribute(147, "class", "traits");
                __builder.OpenElement(148, "dt");
                __builder.AddContent(149, T.X("Niveau"));
                __builder.CloseElement();
                __builder.OpenElement(150, "dd");
                __builder.AddContent(151, stats.Niveau?.ToString() ?? "—");
                __builder.CloseElement();
                // Solo/Duo and Flex share one row template, fed as label-and-rank pairs.
                foreach (var (libelle, rang) in new[] { (T.X("Solo/Duo"), stats.SoloDuo), (T.X("Flexible"), stats.Flex) })
                {
                    __builder.OpenElement(152, "dt");
                    __builder.AddContent(153, libelle);
                    __builder.CloseElement();
                    __builder.OpenElement(154, "dd");
                    __builder.OpenElement(155, "strong");
                    __builder.AddAttribute(156, "class", "rang");
                    __builder.AddContent(157, TexteParties.Rang(rang));
                    __builder.CloseElement();
                    // The win/loss detail is added only for a non-null rank with at least one game
                    // played.
                    if (rang is { Parties: > 0 })
                    {
                        __builder.OpenElement(158, "span");
                        __builder.AddAttribute(159, "class", "sous-texte");
                        __builder.AddContent(160, " · ");
                        __builder.AddContent(161, T.F("{0} victoires, {1} défaites", rang.Wins, rang.Losses));
                        __builder.CloseElement();
                    }
                    __builder.CloseElement();
                }
                __builder.CloseElement();
            }
            else if (_stats != null)
            {
                // Reached when the fetch succeeded but no game account is linked; a link to the
                // bestiary page lets the user add one.
                __builder.OpenElement(162, "p");
                __builder.AddAttribute(163, "class", "vide");
                __builder.AddContent(164, T.X("Aucun compte Riot lié à ce compte."));
                __builder.AddContent(165, " ");
                __builder.OpenElement(166, "a");
                __builder.AddAttribute(167, "class", "lien-plume");
                __builder.AddAttribute(168, "href", "bestiaire");
                __builder.AddContent(169, T.X("Ajouter un compte Riot"));
                __builder.CloseElement();
                __builder.CloseElement();
            }
            // The client line sits under the account details and is rendered only for a signed-in
            // account.
            __builder.AddContent(170, LigneClient(compte));
        }
        __builder.CloseElement();

        // La prophétie : ce que fait le client LoL en ce moment.
        __builder.OpenElement(171, "section");
        __builder.AddAttribute(172, "class", "cadre prophetie");
        __builder.OpenElement(173, "div");
        __builder.AddAttribute(174, "class", "prophetie-entete");
        __builder.OpenElement(175, "div");
        __builder.OpenElement(176, "p");
        __builder.AddAttribute(177, "class", "rubrique");
        __builder.AddContent(178, "Prophetia · ");
        // The heading switches between the "game in progress" and "omens" wording according to the
        // snapshot's `EnPartie` flag.
        __builder.AddContent(179, _etat.EnPartie ? T.X("Partie en cours") : T.X("Augures"));
        __builder.CloseElement();
        __builder.OpenElement(180, "h2");
        __builder.AddAttribute(181, "class", "titre");
        __builder.AddContent(182, T.X("La prophétie"));
        __builder.CloseElement();
        __builder.CloseElement();
        // The phase ribbon appears only while the client is connected; `ClassePhase` colours it,
        // and any phase it does not list gets no extra class.
        if (_etat.Client == EtatClient.Connecte)
        {
            __builder.OpenElement(183, "span");
            __builder.AddAttribute(184, "class", "ruban " + ClassePhase);
            __builder.AddContent(185, _etat.PhaseTexte);
            __builder.CloseElement();
        }
        __builder.CloseElement();
        __builder.OpenElement(186, "img");
        __builder.AddAttribute(187, "loading", "lazy");
        __builder.AddAttribute(188, "decoding", "async");
        __builder.AddAttribute(189, "class", "gravure sibylle");
        __builder.AddAttribute(190, "src", "images/cavaliers-de-runeterra.jpg");
        __builder.AddAttribute(191, "alt", T.X("Les cavaliers de Runeterra"));
        __builder.CloseElement();

        // The branches are tried in order and the first match wins: disconnected client,
        // searching, ready check, champion select, a known game, and otherwise the "no game"
        // message.
        if (_etat.Client != EtatClient.Connecte)
        {
            __builder.OpenElement(192, "p");
            __builder.AddAttribute(193, "class", "vide");
            __builder.AddContent(194, T.X("Les augures sont muets : aucune partie détectée."));
            __builder.CloseElement();
        }
        else if (_etat.Phase == "Matchmaking")
        {
            __builder.OpenElement(195, "div");
            __builder.AddAttribute(196, "class", "attente");
            __builder.OpenComponent<Fiole>(197);
            __builder.CloseComponent();
            __builder.OpenElement(198, "p");
            __builder.AddAttribute(199, "class", "vide");
            __builder.AddContent(200, T.X("Les augures s'assemblent : recherche d'une partie…"));
            __builder.CloseElement();
            __builder.CloseElement();
        }
        else if (_etat.Phase == "ReadyCheck")
        {
            __builder.OpenElement(201, "p");
            __builder.AddAttribute(202, "class", "oracle");
            __builder.AddContent(203, T.X("Le destin frappe à la porte :"));
            __builder.AddContent(204, " ");
            __builder.OpenElement(205, "strong");
            __builder.AddContent(206, T.X("une partie est trouvée"));
            __builder.CloseElement();
            __builder.AddContent(207, ". ");
            __builder.AddContent(208, T.X("Accepte-la dans le client !"));
            __builder.CloseElement();
        }
        else if (_etat.Phase == "ChampSelect")
        {
            __builder.OpenElement(209, "p");
            __builder.AddAttribute(210, "class", "oracle");
            if (_etat.ChampionSelection is { } champion)
            {
                __builder.AddContent(211, T.X("Les astres s'alignent : tu as choisi"));
                __builder.AddContent(212, " ");
                __builder.OpenElement(213, "strong");
                __builder.AddContent(214, champion);
                __builder.CloseElement();
                __builder.AddContent(215, ".");
            }
            else
            {
                __builder.AddContent(216, T.X("Les astres hésitent… Choisis ton champion dans le client."));
            }
            __builder.CloseElement();
        }
        else if (_etat.Partie is { } partie)
        {
            // Reached for any other phase whose snapshot carries a game, such as an in-progress
            // one; the sentence is assembled from the place, the chosen champion when known, and
            // the elapsed time.
            __builder.OpenElement(217, "p");
            __builder.AddAttribute(218, "class", "oracle lettrine");
            __builder.AddContent(219, T.X("Il est écrit"));
            __builder.AddContent(220, " ");
            __builder.AddContent(221, LieuProphetie(partie));
            if (partie.MonChampion is { } monChampion)
            {
                __builder.AddContent(222, T.X(", tu mèneras"));
                __builder.AddContent(223, " ");
                __builder.OpenElement(224, "strong");
                __builder.AddContent(225, monChampion);
                __builder.CloseElement();
                __builder.AddContent(226, " ");
                __builder.AddContent(227, T.X("au combat."));
            }
            else
            {
                __builder.AddContent(228, ".");
            }
            if (partie.Duree is { } duree)
            {
                __builder.AddContent(229, T.X("Le sablier marque"));
                __builder.AddContent(230, " ");
                __builder.OpenElement(231, "span");
                __builder.AddAttribute(232, "class", "sablier");
                // `TotalMinutes` rather than `Minutes` keeps long games counting past an hour: 1 h
                // 5 min 7 s prints as "65:07", not "05:07".
                __builder.AddContent(233, $"{(int)duree.TotalMinutes:00}:{duree.Seconds:00}");
                __builder.CloseElement();
            }
            __builder.CloseElement();

            // Until the client lists any players the game is treated as still loading, and the
            // loading vial is shown instead of the team tables.
            if (partie.Joueurs.Count > 0)
            {
                __builder.OpenElement(234, "div");
                __builder.AddAttribute(235, "class", "equipes");
                foreach (var equipe in partie.Joueurs.GroupBy(j => j.Equipe).OrderBy(g => g.Key))
                {
                    // Players are grouped by their team value and the groups drawn in sorted key
                    // order; only the key "ORDER" gets the blue caption, and every other key is
                    // drawn as red.
                    bool bleue = equipe.Key == "ORDER";
                    __builder.OpenElement(236, "table");
                    __builder.AddAttribute(237, "class", "equipe");
                    __builder.OpenElement(238, "caption");
                    __builder.AddAttribute(239, "class", bleue ? "bleue" : "rouge");
                    __builder.AddContent(240, bleue ? T.X("Équipe bleue") : T.X("Équipe rouge"));
                    __builder.CloseElement();
                    foreach (var joueur in equipe)
                    {
                        __builder.OpenElement(241, "tr");
                        // The row for the signed-in player is marked so it can be highlighted.
                        __builder.AddAttribute(242, "class", joueur.EstMoi ? "moi" : "");
                        __builder.OpenElement(243, "td");
                        __builder.AddContent(244, joueur.Champion);
                        __builder.CloseElement();
                        __builder.OpenElement(245, "td");
                        __builder.AddAttribute(246, "class", "sous-texte");
                        __builder.AddContent(247, joueur.Nom);
                        __builder.CloseElement();
                        __builder.OpenElement(248, "td");
                        __builder.AddAttribute(249, "class", "nombre");
                        __builder.AddContent(250, joueur.Tues);
                        __builder.AddContent(251, "/");
                        __builder.AddContent(252, joueur.Morts);
                        __builder.AddContent(253, "/");
                        __builder.AddContent(254, joueur.Aides);
                        __builder.CloseElement();
                        __builder.OpenElement(255, "td");
                        __builder.AddAttribute(256, "class", "nombre sous-texte");
                        __builder.AddContent(257, joueur.Sbires);
                        __builder.CloseElement();
                        __builder.CloseElement();
                    }
                    __builder.CloseElement();
                }
                __builder.CloseElement();
            }
            else
            {
                // Shown while a game exists but its player list is still empty.
                __builder.OpenElement(258, "div");
                __builder.AddAttribute(259, "class", "attente");
                __builder.OpenComponent<Fiole>(260);
                __builder.CloseComponent();
                __builder.OpenElement(261, "p");
                __builder.AddAttribute(262, "class", "vide");
                __builder.AddContent(263, T.X("Écran de chargement… les détails arrivent dès le début de la partie."));
                __builder.CloseElement();
                __builder.CloseElement();
            }
        }
        else
        {
            // Connected, in no listed phase, and with no game in the snapshot.
            __builder.OpenElement(264, "p");
            __builder.AddAttribute(265, "class", "vide");
            __builder.AddContent(266, T.X("Pas de partie en cours. Le destin attend ton prochain combat."));
            __builder.CloseElement();
        }
        __builder.CloseElement();
        __builder.CloseElement();

        // The second ornament takes a class parameter, which the first one leaves unset.
        __builder.OpenComponent<Rinceau>(267);
        __builder.AddComponentParameter(268, "Classe", "vert");
        __builder.CloseComponent();

        // Les chapitres : un raccourci par rubrique.
        __builder.OpenElement(269, "section");
        __builder.AddAttribute(270, "class", "chapitres");
        __builder.OpenElement(271, "figure");
        __builder.AddAttribute(272, "class", "cavaliers");
        __builder.OpenElement(273, "img");
        __builder.AddAttribute(274, "loading", "lazy");
        __builder.AddAttribute(275, "decoding", "async");
        __builder.AddAttribute(276, "class", "gravure");
        __builder.AddAttribute(277, "src", "images/bataille-gravure.jpg");
        __builder.AddAttribute(278, "alt", T.X("Une bataille de Runeterra"));
        __builder.CloseElement();
        __builder.CloseElement();
        __builder.OpenElement(279, "div");
        __builder.AddAttribute(280, "class", "chapitres-liste");
        __builder.OpenElement(281, "h2");
        __builder.AddAttribute(282, "class", "titre");
        __builder.AddContent(283, T.X("Les chapitres du grimoire"));
        __builder.CloseElement();
        __builder.OpenElement(284, "div");
        __builder.AddAttribute(285, "class", "raccourcis");
        for (int i = 0; i < Raccourcis.Length; i++)
        {
            // The stored section and description strings are translated through `T.X` here, at
            // draw time, rather than when the array is built.
            var (section, ou, dit) = Raccourcis[i];
            __builder.OpenElement(286, "a");
            __builder.AddAttribute(287, "class", "raccourci");
            __builder.AddAttribute(288, "href", ou);
            __builder.OpenElement(289, "span");
            __builder.AddAttribute(290, "class", "num");
            __builder.AddContent(291, Romain(i + 1));
            __builder.AddContent(292, ".");
            __builder.CloseElement();
            __builder.OpenElement(293, "strong");
            __builder.AddContent(294, T.X(section));
            __builder.CloseElement();
            __builder.OpenElement(295, "span");
            __builder.AddAttribute(296, "class", "sous-texte");
            __builder.AddContent(297, T.X(dit));
            __builder.CloseElement();
            __builder.CloseElement();
        }
        __builder.CloseElement();
        __builder.CloseElement();
        __builder.CloseElement();

        __builder.OpenComponent<BandeauPublicites>(298);
        __builder.CloseComponent();

        __builder.OpenElement(299, "footer");
        __builder.AddAttribute(300, "class", "colophon");
        __builder.OpenElement(301, "img");
        __builder.AddAttribute(302, "loading", "lazy");
        __builder.AddAttribute(303, "decoding", "async");
        __builder.AddAttribute(304, "class", "gravure");
        __builder.AddAttribute(305, "src", "images/fete-famille-parfaite.jpg");
        __builder.AddAttribute(306, "alt", T.X("SydaRio"));
        __builder.CloseElement();
        __builder.CloseElement();

        // La fenêtre qui félicite quand toutes les étapes obligatoires sont faites.
        __builder.OpenComponent<Fenetre>(307);
        // `Respirer` is evaluated on every render, so the dialog opens as soon as the last
        // mandatory step is reported done and stays shut once `FermerRespirer` has run.
        __builder.AddComponentParameter(308, "Ouverte", Respirer);
        __builder.AddComponentParameter(309, "Rubrique", "Requies");
        __builder.AddComponentParameter(310, "Titre", T.X("Voilà, tu peux enfin respirer !"));
        __builder.AddComponentParameter(311, "SurFermeture", EventCallback.Factory.Create(this, FermerRespirer));
        __builder.AddComponentParameter(312, "ChildContent", (RenderFragment)(contenu =>
        {
            // Read inside the fragment, so the wording follows the plan of the account signed in
            // when the dialog is drawn.
            bool payant = Session.Moi?.ForfaitPayant ?? false;
            contenu.OpenElement(313, "p");
            contenu.AddContent(314, T.X("Toutes tes étapes obligatoires sont faites. Bravo !"));
            contenu.CloseElement();
            if (payant)
            {
                contenu.OpenElement(315, "p");
                contenu.AddContent(316, T.X("Avec ton forfait, tu as plusieurs pages à toi : ton profil dynamique et tes profils professionnels. Va les dessiner : vidéos, images, liens, tout se place comme tu veux."));
                contenu.CloseElement();
            }
            else
            {
                contenu.OpenElement(317, "p");
                contenu.AddContent(318, T.X("Tu peux maintenant dessiner ta page : ton profil dynamique, avec ta vidéo, tes images et tes liens. Le Forfait Parfait en donne plusieurs."));
                contenu.CloseElement();
            }
            contenu.OpenElement(319, "div");
            contenu.AddAttribute(320, "class", "ligne-actions");
            contenu.OpenElement(321, "button");
            contenu.AddAttribute(322, "class", "bouton");
            contenu.AddAttribute(323, "type", "button");
            contenu.AddAttribute(324, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, AllerDessiner));
            contenu.AddContent(325, payant ? T.X("Dessiner mes pages") : T.X("Dessiner ma page"));
            contenu.CloseElement();
            if (!payant)
            {
                contenu.OpenElement(326, "a");
                contenu.AddAttribute(327, "class", "bouton-plume");
                contenu.AddAttribute(328, "href", "bourse");
                // The link both navigates through its href and runs `FermerRespirer`, so leaving
                // for the plans page also marks the dialog as seen.
                contenu.AddAttribute(329, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, FermerRespirer));
                contenu.AddContent(330, T.X("Voir les forfaits"));
                contenu.CloseElement();
            }
            contenu.OpenElement(331, "button");
            contenu.AddAttribute(332, "class", "bouton-plume");
            contenu.AddAttribute(333, "type", "button");
            contenu.AddAttribute(334, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, FermerRespirer));
            contenu.AddContent(335, T.X("Plus tard"));
            contenu.CloseElement();
            contenu.CloseElement();
        }));
        __builder.CloseComponent();
    }

    /// <summary>La ligne du client LoL : le compte qui y est connecté et, s'il n'est pas celui de l'application, de quoi changer.</summary>
    private RenderFragment LigneClient(Moi moi) => __builder =>
    {
        __builder.OpenElement(0, "div");
        // The alert style needs an explicit mismatch (`AMoi` false, not null) that also concerns
        // the identifier the client shows right now; a stale result for another identifier keeps
        // the quiet style.
        __builder.AddAttribute(1, "class", "client-lol " + (Client.Correspondance?.AMoi == false && Client.RiotIdLu == _etat.Compte?.RiotId ? "alerte-client" : "sous-texte"));
        // Closed client and an open client with no account get different messages; both cover any
        // state that is not connected.
        if (_etat.Client != EtatClient.Connecte || _etat.Compte is not { } lu)
        {
            __builder.AddContent(2, _etat.Client == EtatClient.Ferme ? T.X("Client LoL : fermé.") : T.X("Client LoL : ouvert, sans compte connecté."));
        }
        else if (Client.Correspondance is not { } c || Client.RiotIdLu != lu.RiotId)
        {
            // No result yet, or a result computed for a different identifier than the one now in
            // the client: the identifier is shown without any verdict.
            __builder.AddContent(3, T.F("Client LoL : {0}", lu.RiotId));
        }
        else if (c.AMoi)
        {
            // The check mark means the client's account matches the one signed in to the
            // application.
            __builder.AddContent(4, T.F("✓ Client LoL : {0}", lu.RiotId));
        }
        else
        {
            __builder.OpenElement(5, "span");
            __builder.AddContent(6, "⚠ ");
            // A message supplied with the result takes precedence over the default explanation.
            __builder.AddContent(7, c.Message ?? T.X("Le client LoL n'est pas sur le compte League of Legends auquel tu es connecté dans l'application."));
            __builder.CloseElement();
            // The switch button is offered only when the linked account is also among the accounts
            // stored in the session, matched by id.
            if (c.CompteLie is { } lie && Session.Comptes.FirstOrDefault(g => g.Id == lie.Id) is { } garde)
            {
                __builder.OpenElement(8, "button");
                __builder.AddAttribute(9, "type", "button");
                __builder.AddAttribute(10, "class", "bouton-plume");
                __builder.AddAttribute(11, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Passer(garde)));
                __builder.AddContent(12, T.F("Changer pour {0}", lie.Nom));
                __builder.CloseElement();
            }
        }
        __builder.CloseElement();
    };

    /// <summary>
    /// Switches the session to the chosen stored account and then returns to the home route without
    /// a full page reload.
    /// </summary>
    private async Task Passer(CompteGarde compte)
    {
        await Session.ChangerDeCompteAsync(compte);
        Nav.NavigateTo("", forceLoad: false);
    }

    /// <summary>Les chiffres du profil, lus une fois par compte.</summary>
    private async Task LireStatsAsync()
    {
        // Skips the request when nobody is signed in or this account's statistics were already
        // requested, so repeated session events do not refetch.
        if (Session.Moi is not { } moi || moi.Id == _statsDe)
        {
            return;
        }
        // The id is recorded before the await, so a second event arriving during the fetch does
        // not start a duplicate request.
        _statsDe = moi.Id;
        // Clearing first keeps the previous account's numbers from showing under the new account.
        _stats = null;
        // An `ApiErreur` is swallowed and leaves `_stats` null; any other exception propagates out
        // of the task.
        try { _stats = await Api.StatistiquesJoueurAsync(moi.NomUtilisateur); }
        catch (ApiErreur) { }
        // The method can resume outside the renderer's context after the await, so the redraw is
        // marshalled through `InvokeAsync`.
        await InvokeAsync(StateHasChanged);
    }

    /// <summary>
    /// Où mène une étape du guide : sur la rubrique où se fait l'action. Les autres ouvrent
    /// le lien donné par le serveur.
    /// </summary>
    private static string? LienEtape(string cle) => cle switch
    {
        "role" or "roles" => "serment",
        "riot" => "bestiaire",
        "discord" => "bestiaire?onglet=discord",
        "fiche" => "bestiaire",
        "equipe" => "confrerie",
        "tournoi" or "cup" => "cups",
        "arbre" or "toile" => "genea",
        "communaute" => "reseaux#communaute",
        "social" => "reseaux#social",
        "discord-profil" => "reseaux#discord-domaine",
        "2fa" => "sceaux?onglet=securite",
        "certification" => "bourse#certification",
        _ => null,
    };

    /// <summary>
    /// Each entry is a label, a target and a description; all but the last target are in-app pages,
    /// while the last one is an absolute address opened as a normal link.
    /// </summary>
    private static readonly (string Section, string Ou, string Dit)[] Raccourcis =
    [
        (T.N("Missives"), "missives", T.N("Tes notifications et les invitations à répondre")),
        (T.N("Mon bestiaire"), "bestiaire", T.N("Ta fiche, tes comptes Riot et Discord")),
        (T.N("Ma confrérie"), "confrerie", T.N("Ton équipe : effectif, charte, convocations")),
        (T.N("L'Ordre"), "ordre", T.N("Tes organisations")),
        (T.N("Le lobby"), "lobby", T.N("Ton salon LoL et les invitations reçues")),
        (T.N("Les Cups"), "cups", T.N("La compétition de la semaine")),
        (T.N("Le Grand Tournoi"), "grand-tournoi", T.N("L'événement en direct")),
        (T.N("Les lices"), "lices", T.N("Les scrims entre équipes")),
        (T.N("La taverne"), "taverne", T.N("Trouver des joueurs, le bassin de remplaçants")),
        (T.N("Le site"), "https://garnevan.sydario.com/", T.N("Le site, pour ce qui n'est pas encore dans l'app")),
    ];

    /// <summary>
    /// Les étapes n'ont pas toutes le même poids : le socle (ton rôle, Riot, Discord, la double authentification) d'abord,
    /// l'équipe et la compétition ensuite, puis les étapes optionnelles. Le serveur peut fixer lui-même le groupe.
    /// </summary>
    private static int GroupeDe(Etape e) => e.Groupe ?? (e.Optionnelle ? 3
        : e.Cle is "role" or "roles" or "riot" or "discord" or "2fa" ? 1 : 2);

    /// <summary>
    /// Any group number other than 1 or 2, including ones fixed by the server, is labelled as
    /// optional steps.
    /// </summary>
    private static string NomGroupe(int g) => g switch
    {
        1 => T.X("Connexion et sécurité"),
        2 => T.X("Équipe et compétition"),
        _ => T.X("Étapes optionnelles"),
    };

    /// <summary>
    /// An in-app page known from the step key wins over the link sent by the server; a step with
    /// neither does nothing when clicked.
    /// </summary>
    private void OuvrirEtape(Etape e)
    {
        if (LienEtape(e.Cle) is { } page)
        {
            Nav.NavigateTo(page);
        }
        else if (!string.IsNullOrEmpty(e.Lien))
        {
            // Server-given links go through `Pont` rather than `Nav`, because they are not pages
            // of this app.
            Pont.Ouvrir(e.Lien);
        }
    }

    /// <summary>
    /// Copies the current snapshot before subscribing, so the first render already reflects the
    /// client even if no change event ever fires.
    /// </summary>
    protected override void OnInitialized()
    {
        _etat = Surveillant.Etat;
        Surveillant.Change += SurChangement;
        Session.Change += SurSession;
        Client.Change += SurClient;
        // Started without being awaited; its own `StateHasChanged` call redraws the page once the
        // statistics arrive.
        LireStatsAsync();
    }

    /// <summary>
    /// A new comparison result only changes the client line, so a redraw is all that is needed.
    /// </summary>
    private void SurClient() => InvokeAsync(StateHasChanged);

    /// <summary>La liste des étapes se plie ou se déroule, et le réglage est enregistré.</summary>
    private void BasculerEtapes()
    {
        // Flips and saves the fold setting; the guide reads it again on the next render.
        Reglages.EtapesPliees = !Reglages.EtapesPliees;
        Reglages.Enregistrer();
    }

    /// <summary>
    /// Closed for the lifetime of this page instance; the persisted `RespirerVu` list of account
    /// ids is what keeps the dialog from returning after a reload. `Respirer` also needs at least
    /// one step, because `All` over an empty list would be true.
    /// </summary>
    private bool _respirerFerme;

    /// <summary>Toutes les étapes obligatoires faites, et le message pas encore montré pour ce compte.</summary>
    private bool Respirer => !_respirerFerme
        && Session.Moi is { Etapes.Count: > 0 } moi
        && moi.Etapes.Where(e => !e.Optionnelle).All(e => e.Faite)
        && !Reglages.RespirerVu.Contains(moi.Id);

    /// <summary>
    /// Marks the dialog closed locally and records the account as having seen it.
    /// </summary>
    private void FermerRespirer()
    {
        _respirerFerme = true;
        // The membership check avoids adding a duplicate id and skips a needless save when the
        // account is already recorded.
        if (Session.Moi is { } moi && !Reglages.RespirerVu.Contains(moi.Id))
        {
            Reglages.RespirerVu.Add(moi.Id);
            Reglages.Enregistrer();
        }
    }

    /// <summary>
    /// Closes first, so the account is recorded as having seen the dialog, then opens the
    /// page-customisation path through `Pont`.
    /// </summary>
    private void AllerDessiner()
    {
        FermerRespirer();
        Pont.Ouvrir("/tableau?tab=personnaliser#dynamique");
    }

    /// <summary>
    /// The snapshot is replaced before the redraw so the render reads the new state; `InvokeAsync`
    /// covers events raised off the renderer's context.
    /// </summary>
    private void SurChangement(EtatLol etat)
    {
        _etat = etat;
        InvokeAsync(StateHasChanged);
    }

    /// <summary>
    /// `LireStatsAsync` itself ignores the event unless the account id changed, so this handler is
    /// cheap for other session changes.
    /// </summary>
    private void SurSession()
    {
        // Un compte est passé à un autre : on relit ses chiffres, et on redessine.
        LireStatsAsync();
        InvokeAsync(StateHasChanged);
    }

    /// <summary>
    /// Removes exactly the three handlers added in `OnInitialized`; without this the services would
    /// keep calling a disposed page.
    /// </summary>
    public void Dispose()
    {
        Surveillant.Change -= SurChangement;
        Session.Change -= SurSession;
        Client.Change -= SurClient;
    }
}
