/*
 * Renders the missives page: the user's notifications and any pending invitations, with buttons to
 * mark notifications read, delete them, clear them all, or accept or refuse an invitation.
 * ChargerAsync fills the two lists. Every action goes through the inherited Agir helper, then
 * reloads the page data and refreshes the session, so the lists are always re-fetched rather than
 * edited in place. BuildRenderTree builds the markup by hand with fixed sequence numbers and tags
 * each element with the Portee attribute. Clearing everything is a two-step flow: a button sets
 * _confirmerVider, which opens a confirmation window whose own button calls Vider.
 */
using garnevan.sydario.com.Components.Grimoire;
using garnevan.sydario.com.Components.Ornements;
using garnevan.sydario.com.Services;
using garnevan.sydario.com.Services.Api;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.Components.Web.Virtualization;

namespace garnevan.sydario.com.Components.Pages;

/// <summary>
/// Les missives : la boîte commune où atterrissent les notifications et les invitations —
/// lues ou non, et de quoi répondre aux invitations d'un clic.
/// </summary>
[Route("/missives")]
public class Missives : PageGrimoire
{
    /// <summary>
    /// Added as a valueless attribute on every element this page renders, including inside raw
    /// markup strings, so that stylesheet rules scoped to this attribute match the page's elements.
    /// </summary>
    private const string Portee = "b-97adpqmyk6";

    /// <summary>
    /// Kept as a mutable list because ChargerAsync rebuilds it from the Elements of the returned
    /// page; the rest of the page only reads it.
    /// </summary>
    private List<Notification> _missives = [];
    /// <summary>
    /// Drives the "À répondre" section, which is rendered only when this list is non-empty.
    /// </summary>
    private IReadOnlyList<Invitation> _invitations = [];
    /// <summary>
    /// True while the clear-all confirmation window is open. It is set by the "Vider" button, and
    /// reset by closing the window, by "Garder" and at the start of Vider.
    /// </summary>
    private bool _confirmerVider;

    /// <summary>
    /// Recomputed on every read by scanning the list. For example, three notifications of which one
    /// has a null LueLe give 1. At 0 the "Tout marquer comme lu" button is disabled.
    /// </summary>
    private int NonLues => _missives.Count(n => n.LueLe is null);

    /// <summary>
    /// The stream names this page declares to its base class: one for notifications and one for
    /// invitations.
    /// </summary>
    protected override IReadOnlyCollection<string> FluxEcoutes => ["notification", "invitation"];

    /// <summary>
    /// The two requests run one after the other. If the notifications call throws, the invitations
    /// are not fetched and both fields keep their previous values.
    /// </summary>
    protected override async Task ChargerAsync()
    {
        Page<Notification> notifs = await Api.NotificationsAsync(false);
        // Only the Elements of the returned page are kept; any other data carried by the page
        // object is dropped.
        _missives = notifs.Elements.ToList();
        _invitations = await Api.InvitationsAsync();
    }

    /// <summary>
    /// Le nom de la sorte d'invitation, en mots lisibles — et non l'identifiant d'API
    /// (`organisation_equipe` ne veut rien dire au commun des mortels).
    /// </summary>
    private static string SorteInvitation(string sorte) => sorte switch
    {
        "equipe" => T.X("Confrérie"),
        "manager" => T.X("Gérer une équipe (manager)"),
        "organisation_equipe" => T.X("Ordre (pour ton équipe)"),
        "organisation_joueur" => T.X("Ordre (à titre personnel)"),
        "remplacement" or "remplacement_direct" => T.X("Remplacement"),
        _ => T.X("Invitation"),
    };

    /// <summary>
    /// Où mène une missive. Le lien tel que l'API le donne est pour l'envoyeur web : nos propres
    /// liens profonds se lisent sur le site, transcodés en l'écran qui convient ; le reste part tel
    /// quel.
    /// </summary>
    private static string? Destination(LienApp? lien) => lien switch
    {
        { Web: { } web } => DestinationWeb(web),
        { Ecran: "accueil" } => "",
        { Ecran: "equipe" } => "confrerie",
        { Ecran: "organisation" } => "ordre",
        { Ecran: "evenement" } => "grand-tournoi",
        { Ecran: "selection", Slug: { } s } => $"conclave/{s}",
        { Ecran: "joueur", Slug: { } s } => $"joueurs/{s}",
        { Ecran: "aide", Slug: { } s } => $"bibliotheque/{s}",
        { Ecran: "try-outs", Slug: { } s } => $"try-outs/{s}",
        { Ecran: "rediffusions", Slug: { } slug } => SurveillantMissives.MatchVideo(slug) is { } video
            ? $"rediffusions?cup={video.Item1}&tour={video.Item2}&idx={video.Item3}"
            : lien.Ecran,
        { Ecran: { } ecran } => ecran,
        _ => null,
    };

    private static string DestinationWeb(string web)
    {
        // TryCreate with UriKind.Absolute fails for relative links, so those skip the first two
        // checks.
        if (Uri.TryCreate(web, UriKind.Absolute, out Uri? arbre)
            && arbre.AbsolutePath.StartsWith("/arbre", StringComparison.Ordinal))
            return "genea" + arbre.Fragment;
        if (Uri.TryCreate(web, UriKind.Absolute, out Uri? genea)
            && genea.AbsolutePath.StartsWith("/genea-lol/", StringComparison.Ordinal))
            return "genea/" + genea.AbsolutePath.Substring("/genea-lol/".Length);
        // A non-null result from SurveillantMissives.EcranMessage is used as the route as is.
        if (SurveillantMissives.EcranMessage(web) is { } ecran) return ecran;
        // Only this check resolves the link against NavigationSite.Racine. A relative
        // "/billets-ironman" and an absolute link to the same path therefore both match, and the
        // comparison is exact on the path, so any extra segment fails.
        if (Uri.TryCreate(NavigationSite.Racine, web, out Uri? billets) && billets.AbsolutePath == "/billets-ironman")
            return "ironman/billets";
        // The fallback: the link is returned exactly as the API sent it.
        return web;
    }

    /// <summary>
    /// Formats the age of a missive. Under a minute gives "à l'instant". Under an hour gives whole
    /// minutes, so 45 min 50 s shows "il y a 45 min". Under a day gives whole hours, truncated, so
    /// 5 h 50 shows "il y a 5 h". Anything older is shown as a local date and time in T.Culture.
    /// </summary>
    private static string Quand(DateTimeOffset d)
    {
        // A date in the future gives a negative gap, which is below one minute and so also shows
        // "à l'instant".
        TimeSpan ecart = DateTimeOffset.UtcNow - d;
        if (ecart.TotalMinutes < 1) return T.X("à l'instant");
        if (ecart.TotalHours < 1) return T.F("il y a {0} min", (int)ecart.TotalMinutes);
        if (ecart.TotalDays < 1) return T.F("il y a {0} h", (int)ecart.TotalHours);
        return d.ToLocalTime().ToString("d MMMM, HH:mm", T.Culture);
    }

    private async Task Lire(Notification n)
    {
        // Leaves at once for a missive that is already read. Opening a read missive through its
        // "Ouvrir" link therefore sends no request and causes no reload.
        if (n.LueLe is not null) return;
        // Sends a one-element id list, whereas ToutLire passes null instead of any list.
        await Agir(() => Api.MarquerLuesAsync([n.Id]));
        // The reload always runs after Agir, whatever the outcome of the call, so the list shows
        // the server's state.
        await RechargerAsync();
        await Session.RafraichirAsync();
    }

    /// <summary>
    /// Called from the header button, which stays disabled while Occupe is set or NonLues is 0.
    /// </summary>
    private async Task ToutLire()
    {
        await Agir(() => Api.MarquerLuesAsync(null));
        await RechargerAsync();
        await Session.RafraichirAsync();
    }

    /// <summary>
    /// Runs straight from the per-missive "Jeter au feu" button, with no confirmation step; only
    /// Vider goes through the window.
    /// </summary>
    private async Task Supprimer(Notification n)
    {
        await Agir(() => Api.SupprimerNotificationAsync(n.Id));
        await RechargerAsync();
        await Session.RafraichirAsync();
    }

    private async Task Vider()
    {
        // Clearing the flag first closes the confirmation window before the request starts, so it
        // does not stay open during the call and reload.
        _confirmerVider = false;
        // The method group is passed directly, along with a success message handed to Agir.
        await Agir(Api.ViderNotificationsAsync, T.X("Les missives sont parties en fumée."));
        await RechargerAsync();
        await Session.RafraichirAsync();
    }

    /// <summary>
    /// The message depends on the choice: accepting names the inviter from i.De.Nom, refusing uses
    /// a fixed text.
    /// </summary>
    private async Task Repondre(Invitation i, bool accepter)
    {
        bool ok = await Agir(() => Api.RepondreInvitationAsync(i.Id, accepter),
            accepter ? T.F("Bienvenue chez {0} !", i.De.Nom) : T.X("Invitation refusée."));
        // Unlike the other actions, the data is reloaded only when Agir reports success. A failed
        // answer leaves both lists as they were.
        if (ok)
        {
            await RechargerAsync();
            await Session.RafraichirAsync();
        }
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Sets the document title through the PageTitle component; the title content is a nested
        // fragment.
        builder.OpenComponent<PageTitle>(0);
        builder.AddAttribute(1, "ChildContent", (RenderFragment)(titre => titre.AddContent(2, T.X("Missives"))));
        builder.CloseComponent();
        builder.AddMarkupContent(3, "\n\n");

        builder.OpenElement(4, "div");
        builder.AddAttribute(5, "class", "ecran");
        builder.AddAttribute(6, Portee);

        builder.OpenComponent<EnTete>(7);
        builder.AddComponentParameter(8, "Rubrique", "Epistolae");
        builder.AddComponentParameter(9, "Titre", T.X("Missives"));
        builder.AddComponentParameter(10, "SousTitre", T.X("Tes notifications, et les invitations qui attendent ta réponse."));
        builder.AddAttribute(11, "ChildContent", (RenderFragment)(actions =>
        {
            actions.OpenElement(12, "button");
            actions.AddAttribute(13, "class", "bouton-plume");
            actions.AddAttribute(14, "type", "button");
            // Disabled while another action is running or when nothing is unread.
            actions.AddAttribute(15, "disabled", Occupe || NonLues == 0);
            actions.AddAttribute(16, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ToutLire));
            actions.AddAttribute(17, Portee);
            actions.AddContent(18, T.X("Tout marquer comme lu"));
            actions.CloseElement();
            actions.AddMarkupContent(19, "\n        ");
            actions.OpenElement(20, "button");
            actions.AddAttribute(21, "class", "bouton-plume danger");
            actions.AddAttribute(22, "type", "button");
            // Disabled while busy or when there is nothing to clear; invitations do not count
            // toward this.
            actions.AddAttribute(23, "disabled", Occupe || _missives.Count == 0);
            // Only opens the confirmation window. Nothing is deleted until its "Tout jeter au feu"
            // button calls Vider.
            actions.AddAttribute(24, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { _confirmerVider = true; }));
            actions.AddAttribute(25, Portee);
            actions.AddContent(26, T.X("Vider"));
            actions.CloseElement();
        }));
        builder.CloseComponent();
        builder.AddMarkupContent(27, "\n\n    ");

        builder.OpenComponent<Bandeau>(28);
        // Passes the inherited Erreur and Info values on, so messages from Agir can be shown here.
        builder.AddComponentParameter(29, "Erreur", Erreur);
        builder.AddComponentParameter(30, "Info", Info);
        builder.CloseComponent();

        // While loading, a Chargement component replaces both sections; the header and the
        // confirmation window are still rendered.
        if (Charge)
        {
            builder.OpenComponent<Chargement>(31);
            builder.CloseComponent();
        }
        else
        {
            if (_invitations.Count > 0)
            {
                builder.OpenElement(32, "section");
                builder.AddAttribute(33, "class", "cadre");
                builder.AddAttribute(34, Portee);
                builder.OpenElement(35, "h2");
                builder.AddAttribute(36, "class", "titre");
                builder.AddAttribute(37, Portee);
                builder.AddContent(38, T.X("À répondre"));
                builder.CloseElement();
                builder.AddMarkupContent(39, "\n                ");
                builder.OpenElement(40, "ul");
                builder.AddAttribute(41, "class", "liste");
                builder.AddAttribute(42, Portee);
                // Each iteration reuses the same fixed sequence numbers, 43 to 80, for its row.
                // The diff matches rows by position because no key is set.
                foreach (Invitation i in _invitations)
                {
                    builder.OpenElement(43, "li");
                    builder.AddAttribute(44, Portee);

                    builder.OpenComponent<Blason>(45);
                    builder.AddComponentParameter(46, "Id", i.De.Id);
                    builder.AddComponentParameter(47, "Tag", i.De.Tag);
                    builder.AddComponentParameter(48, "Logo", i.De.Logo);
                    builder.AddComponentParameter(49, "Taille", 38);
                    builder.CloseComponent();
                    builder.AddMarkupContent(50, "\n                            ");

                    builder.OpenElement(51, "span");
                    builder.AddAttribute(52, "class", "liste-corps");
                    builder.AddAttribute(53, Portee);
                    builder.OpenElement(54, "strong");
                    builder.AddAttribute(55, Portee);
                    // Shows the readable kind of invitation, then the inviter's name.
                    builder.AddContent(56, SorteInvitation(i.Sorte));
                    builder.AddMarkupContent(57, " · ");
                    builder.AddContent(58, i.De.Nom);
                    builder.CloseElement();
                    builder.AddMarkupContent(59, "\n                                ");
                    builder.OpenElement(60, "span");
                    builder.AddAttribute(61, "class", "sous-texte");
                    builder.AddAttribute(62, Portee);
                    builder.AddMarkupContent(63, " — ");
                    builder.AddContent(64, i.Message);
                    builder.CloseElement();
                    builder.CloseElement();
                    builder.AddMarkupContent(65, "\n                            ");

                    builder.OpenElement(66, "button");
                    builder.AddAttribute(67, "class", "bouton-plume");
                    builder.AddAttribute(68, "type", "button");
                    builder.AddAttribute(69, "disabled", Occupe);
                    // In C#, the foreach variable is fresh for each iteration, so each lambda
                    // captures its own invitation i.
                    builder.AddAttribute(70, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Repondre(i, true)));
                    builder.AddAttribute(71, Portee);
                    builder.AddContent(72, T.X("Accepter"));
                    builder.CloseElement();
                    builder.AddMarkupContent(73, "\n                            ");

                    builder.OpenElement(74, "button");
                    builder.AddAttribute(75, "class", "bouton-plume danger");
                    builder.AddAttribute(76, "type", "button");
                    // Both answer buttons are disabled together while any action is running.
                    builder.AddAttribute(77, "disabled", Occupe);
                    builder.AddAttribute(78, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Repondre(i, false)));
                    builder.AddAttribute(79, Portee);
                    builder.AddContent(80, T.X("Refuser"));
                    builder.CloseElement();

                    builder.CloseElement();
                }
                builder.CloseElement();
                builder.CloseElement();
            }

            builder.OpenElement(81, "section");
            builder.AddAttribute(82, "class", "cadre");
            builder.AddAttribute(83, Portee);
            builder.OpenElement(84, "h2");
            builder.AddAttribute(85, "class", "titre");
            builder.AddAttribute(86, Portee);
            builder.AddContent(87, T.X("Toutes les missives"));
            builder.CloseElement();

            // An empty list shows a placeholder paragraph instead of the virtualized list.
            if (_missives.Count == 0)
            {
                builder.OpenElement(88, "p");
                builder.AddAttribute(89, "class", "vide-grand");
                builder.AddAttribute(90, Portee);
                builder.AddContent(91, T.X("Aucune missive. Le messager reviendra."));
                builder.CloseElement();
            }
            else
            {
                builder.OpenElement(92, "ul");
                builder.AddAttribute(93, "class", "missives");
                builder.AddAttribute(94, Portee);
                // Virtualize renders only the rows near the viewport. ItemSize is the estimated
                // row height in pixels used to size the spacers, OverscanCount adds six rows
                // beyond the visible ones, and SpacerElement "li" keeps the spacers valid children
                // of the ul.
                builder.OpenComponent<Virtualize<Notification>>(95);
                builder.AddComponentParameter(96, "Items", _missives);
                builder.AddComponentParameter(97, "ItemSize", 150f);
                builder.AddComponentParameter(98, "OverscanCount", 6);
                builder.AddComponentParameter(99, "SpacerElement", "li");
                builder.AddComponentParameter(100, "ChildContent", (RenderFragment<Notification>)(n => missive =>
                {
                    missive.OpenElement(101, "li");
                    // Unread missives get "missive scellee"; read ones get "missive " with a
                    // trailing space.
                    missive.AddAttribute(102, "class", "missive " + (n.LueLe is null ? "scellee" : ""));
                    missive.AddAttribute(103, Portee);
                    // Raw markup takes no attribute calls, so the Portee attribute is concatenated
                    // into the string by hand.
                    missive.AddMarkupContent(104, "<span class=\"missive-cachet\" aria-hidden=\"true\" " + Portee + "></span>\n                            ");

                    missive.OpenElement(105, "div");
                    missive.AddAttribute(106, "class", "missive-corps");
                    missive.AddAttribute(107, Portee);

                    missive.OpenElement(108, "div");
                    missive.AddAttribute(109, "class", "missive-tete");
                    missive.AddAttribute(110, Portee);
                    missive.OpenElement(111, "strong");
                    missive.AddAttribute(112, Portee);
                    missive.AddContent(113, n.Titre);
                    missive.CloseElement();
                    missive.AddMarkupContent(114, "\n                                    ");
                    missive.OpenElement(115, "time");
                    missive.AddAttribute(116, "class", "sous-texte");
                    missive.AddAttribute(117, Portee);
                    missive.AddContent(118, Quand(n.CreeLe));
                    missive.CloseElement();
                    missive.CloseElement();
                    missive.AddMarkupContent(119, "\n                                ");

                    missive.OpenElement(120, "p");
                    missive.AddAttribute(121, Portee);
                    missive.AddContent(122, n.Corps);
                    missive.CloseElement();
                    missive.AddMarkupContent(123, "\n                                ");

                    missive.OpenElement(124, "div");
                    missive.AddAttribute(125, "class", "ligne-actions");
                    missive.AddAttribute(126, Portee);
                    // A null destination, from a missing link or one that no rule handles, means
                    // no "Ouvrir" link is rendered.
                    string? cible = Destination(n.Lien);
                    if (cible is not null)
                    {
                        missive.OpenElement(127, "a");
                        missive.AddAttribute(128, "class", "bouton-plume");
                        missive.AddAttribute(129, "href", cible);
                        // The link navigates through its href while the click handler also marks
                        // the missive read; Lire does nothing for a missive already read.
                        missive.AddAttribute(130, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Lire(n)));
                        missive.AddAttribute(131, Portee);
                        missive.AddContent(132, T.X("Ouvrir"));
                        missive.CloseElement();
                    }
                    // The explicit "Marquer comme lue" button appears only for unread missives.
                    if (n.LueLe is null)
                    {
                        missive.OpenElement(133, "button");
                        missive.AddAttribute(134, "class", "lien-plume");
                        missive.AddAttribute(135, "type", "button");
                        missive.AddAttribute(136, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Lire(n)));
                        missive.AddAttribute(137, Portee);
                        missive.AddContent(138, T.X("Marquer comme lue"));
                        missive.CloseElement();
                    }
                    missive.OpenElement(139, "button");
                    missive.AddAttribute(140, "class", "lien-plume");
                    missive.AddAttribute(141, "type", "button");
                    missive.AddAttribute(142, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Supprimer(n)));
                    missive.AddAttribute(143, Portee);
                    missive.AddContent(144, T.X("Jeter au feu"));
                    missive.CloseElement();
                    missive.CloseElement();

                    missive.CloseElement();
                    missive.CloseElement();
                }));
                builder.CloseComponent();
                builder.CloseElement();
            }
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.AddMarkupContent(145, "\n\n");

        builder.OpenComponent<Fenetre>(146);
        // The window's visibility is bound to the flag, so re-rendering after any state change
        // opens or closes it.
        builder.AddComponentParameter(147, "Ouverte", _confirmerVider);
        builder.AddComponentParameter(148, "Titre", T.X("Vider toutes les missives ?"));
        // Closing the window by its own means resets the flag, so the next render keeps it closed.
        builder.AddComponentParameter(149, "SurFermeture", EventCallback.Factory.Create(this, () => { _confirmerVider = false; }));
        builder.AddAttribute(150, "ChildContent", (RenderFragment)(fenetre =>
        {
            fenetre.OpenElement(151, "p");
            fenetre.AddAttribute(152, Portee);
            fenetre.AddContent(153, T.X("Toutes tes missives seront jetées au feu. Les invitations en attente restent."));
            fenetre.CloseElement();
            fenetre.AddMarkupContent(154, "\n    ");

            fenetre.OpenElement(155, "div");
            fenetre.AddAttribute(156, "class", "ligne-actions");
            fenetre.AddAttribute(157, Portee);

            fenetre.OpenElement(158, "button");
            fenetre.AddAttribute(159, "class", "bouton");
            fenetre.AddAttribute(160, "type", "button");
            // The confirming button calls Vider, which resets the flag itself before clearing.
            fenetre.AddAttribute(161, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Vider));
            fenetre.AddAttribute(162, Portee);
            fenetre.OpenElement(163, "span");
            fenetre.AddAttribute(164, "class", "cire");
            fenetre.AddAttribute(165, Portee);
            fenetre.OpenComponent<Icone>(166);
            fenetre.AddComponentParameter(167, "Nom", "lettre");
            fenetre.AddComponentParameter(168, "Taille", 24);
            fenetre.CloseComponent();
            fenetre.CloseElement();
            fenetre.AddContent(169, T.X("Tout jeter au feu"));
            fenetre.CloseElement();
            fenetre.AddMarkupContent(170, "\n        ");

            fenetre.OpenElement(171, "button");
            fenetre.AddAttribute(172, "class", "bouton-plume");
            fenetre.AddAttribute(173, "type", "button");
            // "Garder" only closes the window; no request is sent.
            fenetre.AddAttribute(174, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { _confirmerVider = false; }));
            fenetre.AddAttribute(175, Portee);
            fenetre.AddContent(176, T.X("Garder"));
            fenetre.CloseElement();

            fenetre.CloseElement();
        }));
        builder.CloseComponent();
    }
}
