/*
 * Shows the League client running on this machine: invitations the user has received, the current
 * lobby and its members, buttons to open a queue or a custom lobby, a panel to invite missing
 * teammates, the client friend list, and the site's own friend list with its user-made sub-lists.
 * Data comes from three places. The SurveillantLol watcher pushes EtatLol snapshots through
 * SurLol. A 20-second timer rereads client friends through LireAmis. Api calls load the team, the
 * site members, the site friends and their lists. Most client and server actions run inside Agir,
 * directly or through Executer, and their success paths reread the server list they changed. The
 * render only reads fields and computed properties, so anything it shows must already be in a
 * field.
 */
using Microsoft.AspNetCore.Components;
using garnevan.sydario.com.Components.Grimoire;
using garnevan.sydario.com.Services;
using garnevan.sydario.com.Services.Api;
using garnevan.sydario.com.Services.Lcu;
using Microsoft.Maui.ApplicationModel.DataTransfer;

namespace garnevan.sydario.com.Components.Pages;

// Le lobby League of Legends, dans le panneau : ton client ouvert, ton salon en direct,
// les invitations reçues, et un bouton pour convoquer ta confrérie — ou ouvrir un salon —.
// Tout passe par le client ouvert sur ce poste, via ActionsLcu.
[Route("/lobby")]
public class Lobby : PageGrimoire
{
    /// <summary>
    /// Queue choices for the open-lobby buttons. Each pair holds the queue id, which is passed
    /// unchanged to Ouvrir and then to Lcu.OuvrirSalonAsync, and the button label. The expression
    /// body rebuilds the array and calls T.X on every read, so each render gets a fresh result from
    /// T.X. The ARAM entry is a plain literal and never goes through T.X. The order of this array
    /// is the order of the buttons on screen.
    /// </summary>
    static (int File, string Nom)[] Files =>
    [
        (420, T.X("Classé Solo/Duo")),
        (440, T.X("Classé Flex")),
        (400, T.X("Normale (draft)")),
        (480, T.X("Partie rapide")),
        (450, "ARAM"),
    ];

    /// <summary>
    /// Source of the live client state. OnInitializedAsync copies its Etat into _lol and subscribes
    /// SurLol to Change. Dispose removes that subscription so the event no longer reaches a
    /// disposed page.
    /// </summary>
    [Inject] SurveillantLol Surveillant { get; set; } = null!;
    /// <summary>
    /// Every action on the local client goes through this service: answering invitations, opening
    /// lobbies, leaving, chat messages, and the friend list read by LireAmis. Its calls return
    /// either an ActionsLcu.Resultat or a tuple, and the callers turn a failure into an ApiErreur.
    /// </summary>
    [Inject] ActionsLcu Lcu { get; set; } = null!;
    /// <summary>
    /// Consulted only by InviterAmi, before an in-lobby invite is sent. A non-null string from
    /// RefusAsync blocks the invite and becomes the error text.
    /// </summary>
    [Inject] GardeInvitations Garde { get; set; } = null!;

    /// <summary>
    /// Team detail loaded by ChargerAsync; null means the user has no team. It drives the
    /// convocation panel, both Coequipier overloads, Absents, and the default custom-game name.
    /// </summary>
    EquipeDetail? _equipe;
    /// <summary>
    /// Toggled by the button under the client friend list. While false, friends whose Etat is
    /// "hors-ligne" are left out of the rendered rows, but they are still counted in the summary
    /// line.
    /// </summary>
    bool _voirHorsLigne;

    /// <summary>
    /// Builds the whole page on each render, top to bottom: title and header, the message banner,
    /// received invitations, the block chosen by the client state, the client friend list (only
    /// when connected), the site friend list, then three Fenetre windows: add a friend, edit a
    /// list, invite someone to sign up. The integer passed to each builder call is a fixed sequence
    /// number that Blazor's diff uses to match nodes between renders. Existing numbers must stay
    /// unique and unchanged when markup is edited. Nothing here awaits.
    /// </summary>
    protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder) {
        // Sets the document title through the PageTitle component. Its text is the same T.X string
        // used as the header title below.
        __builder.OpenComponent<global::Microsoft.AspNetCore.Components.Web.PageTitle>(0);
        __builder.AddAttribute(1, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder2) => {
            __builder2.AddContent(2, garnevan.sydario.com.Services.T.X("Le lobby"));
        }
        ));
        __builder.CloseComponent();
        __builder.AddMarkupContent(3, "\n\n");
        __builder.OpenElement(4, "div");
        __builder.AddAttribute(5, "class", "ecran");
        // The attribute added to every element ties it to the page's scoped stylesheet. An element
        // built without it does not receive the page's scoped CSS rules.
        __builder.AddAttribute(6, "b-z5n2fcpwtj");
        // Page header with a fixed section name, a title and a subtitle. Its child content is a
        // link to the diagnostic-lcu page.
        __builder.OpenComponent<global::garnevan.sydario.com.Components.Grimoire.EnTete>(7);
        __builder.AddComponentParameter(8, "Rubrique", "Atrium");
        __builder.AddComponentParameter(9, "Titre", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.String>(garnevan.sydario.com.Services.T.X("Le lobby")));
        __builder.AddComponentParameter(10, "SousTitre", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.String>(garnevan.sydario.com.Services.T.X("Ton salon League of Legends en direct, et les invitations reçues dans le client.")));
        __builder.AddAttribute(11, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder2) => {
            __builder2.OpenElement(12, "a");
            __builder2.AddAttribute(13, "class", "bouton-plume");
            __builder2.AddAttribute(14, "href", "diagnostic-lcu");
            __builder2.AddAttribute(15, "b-z5n2fcpwtj");
            __builder2.AddContent(16, garnevan.sydario.com.Services.T.X("Diagnostic du client"));
            __builder2.CloseElement();
        }
        ));
        __builder.CloseComponent();
        __builder.AddMarkupContent(17, "\n    ");
        // Banner fed with the base page's Erreur and Info strings. CopierInvitation,
        // AjouterParRiotId, InviterAmi and Convoquer assign Info, and the next render shows the
        // new text here.
        __builder.OpenComponent<global::garnevan.sydario.com.Components.Grimoire.Bandeau>(18);
        __builder.AddComponentParameter(19, "Erreur", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.String>(Erreur));
        __builder.AddComponentParameter(20, "Info", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.String>(Info));
        __builder.CloseComponent();
#line (35,6)-(57,13) 43 "Components\Pages\Lobby.razor"
// The invitation block appears only while the current snapshot lists at least one received
// invitation. With none, no empty section is rendered.
if (_lol.InvitationsRecues.Count > 0)
{

#line default
#line hidden
#nullable disable
            __builder.OpenElement(21, "section");
            __builder.AddAttribute(22, "class", "cadre");
            __builder.AddAttribute(23, "b-z5n2fcpwtj");
            __builder.OpenElement(24, "h2");
            __builder.AddAttribute(25, "class", "titre");
            __builder.AddAttribute(26, "b-z5n2fcpwtj");
            __builder.AddContent(27, garnevan.sydario.com.Services.T.X("On t'appelle au combat"));
            __builder.CloseElement();
            __builder.AddMarkupContent(28, "\n            ");
            __builder.OpenElement(29, "ul");
            __builder.AddAttribute(30, "class", "liste");
            __builder.AddAttribute(31, "b-z5n2fcpwtj");
#nullable restore
#line 37 "Components\Pages\Lobby.razor"
             // One row per invitation. The lambdas built in this loop capture the foreach variable
             // i, which C# gives a fresh copy on each iteration. Each Accepter or Refuser button
             // therefore answers its own invitation's Id, not the last one in the list.
             foreach (var i in _lol.InvitationsRecues)
            {

#line default
#line hidden
#nullable disable
                __builder.OpenElement(32, "li");
                __builder.AddAttribute(33, "b-z5n2fcpwtj");
                __builder.OpenComponent<global::garnevan.sydario.com.Components.Ornements.Icone>(34);
                __builder.AddComponentParameter(35, "Nom", "cor");
                __builder.AddComponentParameter(36, "Taille", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Int32>(26));
                __builder.CloseComponent();
                __builder.AddMarkupContent(37, "\n                        ");
                __builder.OpenElement(38, "span");
                __builder.AddAttribute(39, "class", "liste-corps");
                __builder.AddAttribute(40, "b-z5n2fcpwtj");
                __builder.OpenElement(41, "strong");
                __builder.AddAttribute(42, "b-z5n2fcpwtj");
#nullable restore
#line 39 "Components\Pages\Lobby.razor"
                                 __builder.AddContent(43, i.De);

#line default
#line hidden
#nullable disable
                __builder.CloseElement();
                __builder.AddContent(44, " ");
                __builder.AddContent(45, garnevan.sydario.com.Services.T.X("t'invite ·"));
                __builder.AddContent(46, " ");
                __builder.OpenElement(47, "span");
                __builder.AddAttribute(48, "class", "sous-texte");
                __builder.AddAttribute(49, "b-z5n2fcpwtj");
#nullable restore
#line 39 "Components\Pages\Lobby.razor"
                                                             // Shows the queue text carried by the invitation
                                                             // itself; no lookup against Files is made.
                                                             __builder.AddContent(50, i.File);

#line default
#line hidden
#nullable disable
                __builder.CloseElement();
                __builder.CloseElement();
                __builder.AddMarkupContent(51, "\n                        ");
                __builder.OpenElement(52, "button");
                __builder.AddAttribute(53, "class", "bouton-plume");
                __builder.AddAttribute(54, "type", "button");
                // Occupe comes from the base page. While it is true, both answer buttons are
                // disabled, as are the other action buttons bound to it.
                __builder.AddAttribute(55, "disabled", 
#nullable restore
#line 40 "Components\Pages\Lobby.razor"
                                                            Occupe

#line default
#line hidden
#nullable disable
                );
                __builder.AddAttribute(56, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, 
#nullable restore
#line 40 "Components\Pages\Lobby.razor"
                                                     () => Repondre(i, true)

#line default
#line hidden
#nullable disable
                ));
                __builder.AddAttribute(57, "b-z5n2fcpwtj");
                __builder.AddContent(58, garnevan.sydario.com.Services.T.X("Accepter"));
                __builder.CloseElement();
                __builder.AddMarkupContent(59, "\n                        ");
                __builder.OpenElement(60, "button");
                __builder.AddAttribute(61, "class", "bouton-plume danger");
                __builder.AddAttribute(62, "type", "button");
                __builder.AddAttribute(63, "disabled", 
#nullable restore
#line 43 "Components\Pages\Lobby.razor"
                                                                     Occupe

#line default
#line hidden
#nullable disable
                );
                __builder.AddAttribute(64, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, 
#nullable restore
#line 43 "Components\Pages\Lobby.razor"
                                                              () => Repondre(i, false)

#line default
#line hidden
#nullable disable
                ));
                __builder.AddAttribute(65, "b-z5n2fcpwtj");
                __builder.AddContent(66, garnevan.sydario.com.Services.T.X("Refuser"));
                __builder.CloseElement();
                __builder.CloseElement();
#nullable restore
#line 47 "Components\Pages\Lobby.razor"
            }

#line default
#line hidden
#nullable disable
                __builder.CloseElement();
                __builder.CloseElement();
#nullable restore
#line 49 "Components\Pages\Lobby.razor"
}

#line default
#line hidden
#nullable disable
#line (49,8)-(161,8) 43 "Components\Pages\Lobby.razor"
// The client state picks the main block. Ferme shows a closed-client message and SansCompte a
// wait-for-login message. Every other value, Connecte included, falls to default, where the
// presence of a lobby decides between the lobby view and the open-a-lobby forms.
switch (_lol.Client)
    {
        case EtatClient.Ferme:

#line default
#line hidden
#nullable disable
            __builder.OpenElement(67, "section");
            __builder.AddAttribute(68, "class", "cadre");
            __builder.AddAttribute(69, "b-z5n2fcpwtj");
            __builder.OpenElement(70, "p");
            __builder.AddAttribute(71, "class", "vide-grand");
            __builder.AddAttribute(72, "b-z5n2fcpwtj");
            __builder.AddContent(73, garnevan.sydario.com.Services.T.X("League of Legends n'est pas ouvert. Lance le client : ton salon apparaîtra ici."));
            __builder.CloseElement();
            __builder.CloseElement();
#nullable restore
#line 54 "Components\Pages\Lobby.razor"
            break;

#line default
#line hidden
#nullable disable
        case EtatClient.SansCompte:

#line default
#line hidden
#nullable disable
            __builder.OpenElement(74, "section");
            __builder.AddAttribute(75, "class", "cadre");
            __builder.AddAttribute(76, "b-z5n2fcpwtj");
            __builder.OpenElement(77, "div");
            __builder.AddAttribute(78, "class", "attente");
            __builder.AddAttribute(79, "b-z5n2fcpwtj");
            __builder.OpenComponent<global::garnevan.sydario.com.Components.Ornements.Fiole>(80);
            __builder.CloseComponent();
            __builder.OpenElement(81, "p");
            __builder.AddAttribute(82, "class", "vide");
            __builder.AddAttribute(83, "b-z5n2fcpwtj");
            __builder.AddContent(84, garnevan.sydario.com.Services.T.X("Le client est ouvert. Connecte-toi à ton compte Riot."));
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.CloseElement();
#nullable restore
#line 62 "Components\Pages\Lobby.razor"
            break;

#line default
#line hidden
#nullable disable
        default:
#nullable restore
#line 64 "Components\Pages\Lobby.razor"
             // The property pattern tests for a lobby and binds it to lobby, the name used for the
             // rest of this branch.
             if (_lol.Lobby is { } lobby)
            {

#line default
#line hidden
#nullable disable
                __builder.OpenElement(85, "div");
                __builder.AddAttribute(86, "class", "grille-2");
                __builder.AddAttribute(87, "b-z5n2fcpwtj");
                __builder.OpenElement(88, "section");
                __builder.AddAttribute(89, "class", "cadre");
                __builder.AddAttribute(90, "b-z5n2fcpwtj");
                __builder.OpenElement(91, "p");
                __builder.AddAttribute(92, "class", "rubrique");
                __builder.AddAttribute(93, "b-z5n2fcpwtj");
                __builder.AddMarkupContent(94, "Atrium · ");
#nullable restore
#line 67 "Components\Pages\Lobby.razor"
                                                         // The header shows the custom-game label for custom
                                                         // lobbies and the generic lobby label otherwise. The
                                                         // queue text follows as the h2 title.
                                                         __builder.AddContent(95, lobby.EstPersonnalise ? garnevan.sydario.com.Services.T.X("Partie personnalisée") : garnevan.sydario.com.Services.T.X("Salon"));

#line default
#line hidden
#nullable disable
                __builder.CloseElement();
                __builder.AddMarkupContent(96, "\n                        ");
                __builder.OpenElement(97, "h2");
                __builder.AddAttribute(98, "class", "titre");
                __builder.AddAttribute(99, "b-z5n2fcpwtj");
#nullable restore
#line 68 "Components\Pages\Lobby.razor"
                         __builder.AddContent(100, lobby.File);

#line default
#line hidden
#nullable disable
                __builder.CloseElement();
                __builder.AddMarkupContent(101, "\n                        ");
                __builder.OpenElement(102, "ul");
                __builder.AddAttribute(103, "class", "liste lobby-membres");
                __builder.AddAttribute(104, "b-z5n2fcpwtj");
#nullable restore
#line 69 "Components\Pages\Lobby.razor"
                         foreach (var m in lobby.Membres)
                        {

#line default
#line hidden
#nullable disable
                    __builder.OpenElement(105, "li");
                    // Members flagged EstMoi get the "moi" class so the user's own row can be
                    // styled apart. Everyone else gets an empty class attribute.
                    __builder.AddAttribute(106, "class", 
#nullable restore
#line 71 "Components\Pages\Lobby.razor"
                                 m.EstMoi ? "moi" : ""

#line default
#line hidden
#nullable disable
                    );
                    __builder.AddAttribute(107, "b-z5n2fcpwtj");
                    __builder.OpenElement(108, "span");
                    __builder.AddAttribute(109, "class", "portrait");
                    __builder.AddAttribute(110, "b-z5n2fcpwtj");
                    __builder.OpenElement(111, "span");
                    __builder.AddAttribute(112, "class", "portrait-medaillon");
                    __builder.AddAttribute(113, "b-z5n2fcpwtj");
                    __builder.OpenElement(114, "img");
                    __builder.AddAttribute(115, "loading", "lazy");
                    __builder.AddAttribute(116, "decoding", "async");
                    // The icon address comes from Dd.ImageIcone with the member's IconeId.
                    // Dd.ChargerAsync is awaited in OnInitializedAsync.
                    __builder.AddAttribute(117, "src", 
#nullable restore
#line 73 "Components\Pages\Lobby.razor"
                                                         Dd.ImageIcone(m.IconeId)

#line default
#line hidden
#nullable disable
                    );
                    __builder.AddAttribute(118, "alt");
                    __builder.AddAttribute(119, "b-z5n2fcpwtj");
                    __builder.CloseElement();
                    __builder.CloseElement();
                    __builder.AddMarkupContent(120, "\n                                        ");
                    __builder.OpenElement(121, "span");
                    __builder.AddAttribute(122, "class", "portrait-texte");
                    __builder.AddAttribute(123, "b-z5n2fcpwtj");
                    __builder.OpenElement(124, "span");
                    __builder.AddAttribute(125, "class", "portrait-nom");
                    __builder.AddAttribute(126, "b-z5n2fcpwtj");
#nullable restore
#line 75 "Components\Pages\Lobby.razor"
                                                    __builder.AddContent(127, m.Nom);

#line default
#line hidden
#nullable disable
                    __builder.CloseElement();
                    __builder.AddMarkupContent(128, "\n                                            ");
                    __builder.OpenElement(129, "span");
                    __builder.AddAttribute(130, "class", "portrait-details");
                    __builder.AddAttribute(131, "b-z5n2fcpwtj");
#nullable restore
#line 76 "Components\Pages\Lobby.razor"
                                                   // Postes(m) turns the member's one or two chosen
                                                   // positions into text, or shows a placeholder when
                                                   // none is chosen yet.
                                                   __builder.AddContent(132, Postes(m));

#line default
#line hidden
#nullable disable
                    __builder.CloseElement();
                    __builder.CloseElement();
                    __builder.CloseElement();
#nullable restore
#line 78 "Components\Pages\Lobby.razor"
                            // Lobby leader tag, shown only for the member whose EstChef is true.
                            if (m.EstChef)
                            {

#line default
#line hidden
#nullable disable
                        __builder.OpenElement(133, "span");
                        __builder.AddAttribute(134, "class", "etiquette sang");
                        __builder.AddAttribute(135, "b-z5n2fcpwtj");
                        __builder.AddContent(136, garnevan.sydario.com.Services.T.X("Chef du salon"));
                        __builder.CloseElement();
#nullable restore
#line 80 "Components\Pages\Lobby.razor"
                            }

#line default
#line hidden
#nullable disable
#nullable restore
#line 82 "Components\Pages\Lobby.razor"
                             // The MembreLobby overload of Coequipier matches this lobby member to
                             // someone on the user's team by Riot ID, ignoring case. When a match
                             // is found, a green tag names that team player.
                             if (Coequipier(m) is { } quelqu)
                            {

#line default
#line hidden
#nullable disable
                        __builder.OpenElement(137, "span");
                        __builder.AddAttribute(138, "class", "etiquette vert");
                        __builder.AddAttribute(139, "b-z5n2fcpwtj");
#nullable restore
#line 84 "Components\Pages\Lobby.razor"
                                                                        __builder.AddContent(140, garnevan.sydario.com.Services.T.F("{0} de ta confrérie", quelqu.Nom));

#line default
#line hidden
#nullable disable
                        __builder.CloseElement();
#nullable restore
#line 85 "Components\Pages\Lobby.razor"
                            }

#line default
#line hidden
#nullable disable
                    __builder.CloseElement();
#nullable restore
#line 87 "Components\Pages\Lobby.razor"
                        }

#line default
#line hidden
#nullable disable
#nullable restore
#line 88 "Components\Pages\Lobby.razor"
                         // Free slots fill the list up to the lobby's capacity: 5 for a custom
                         // game, otherwise TaillePour of the queue id. The loop starts at the
                         // member count, so it runs capacity minus members times. Queue 420 with 1
                         // member gives 2 - 1, one free slot. Queue 440 with 3 members gives 5 -
                         // 3, two free slots. With as many members as the capacity or more, the
                         // condition fails at once and no slot is drawn.
                         for (var libre = lobby.Membres.Count;
                             libre < (lobby.EstPersonnalise ? 5 : TaillePour(lobby.FileId)); libre++)
                        {

#line default
#line hidden
#nullable disable
                    __builder.OpenElement(141, "li");
                    __builder.AddAttribute(142, "class", "place-libre");
                    __builder.AddAttribute(143, "b-z5n2fcpwtj");
                    __builder.OpenElement(144, "span");
                    __builder.AddAttribute(145, "class", "sous-texte");
                    __builder.AddAttribute(146, "b-z5n2fcpwtj");
                    __builder.AddContent(147, garnevan.sydario.com.Services.T.X("Place libre"));
                    __builder.CloseElement();
                    __builder.CloseElement();
#nullable restore
#line 91 "Components\Pages\Lobby.razor"
                        }

#line default
#line hidden
#nullable disable
                    __builder.CloseElement();
#nullable restore
#line 93 "Components\Pages\Lobby.razor"
                         // Pending outgoing invitations are joined with commas into one sentence.
                         // The line is hidden when the lobby has none.
                         if (lobby.Invites.Count > 0)
                        {

#line default
#line hidden
#nullable disable
                    __builder.OpenElement(148, "p");
                    __builder.AddAttribute(149, "class", "sous-texte");
                    __builder.AddAttribute(150, "b-z5n2fcpwtj");
#nullable restore
#line 96 "Components\Pages\Lobby.razor"
                                                                __builder.AddContent(151, garnevan.sydario.com.Services.T.F("Invitations en attente : {0}", string.Join(", ", lobby.Invites)));

#line default
#line hidden
#nullable disable
                    __builder.CloseElement();
#nullable restore
#line 97 "Components\Pages\Lobby.razor"
                        }

#line default
#line hidden
#nullable disable
                    __builder.OpenElement(152, "div");
                    __builder.AddAttribute(153, "class", "ligne-actions");
                    __builder.AddAttribute(154, "b-z5n2fcpwtj");
                    __builder.OpenElement(155, "button");
                    __builder.AddAttribute(156, "class", "bouton-plume danger");
                    __builder.AddAttribute(157, "type", "button");
                    __builder.AddAttribute(158, "disabled", 
#nullable restore
#line 100 "Components\Pages\Lobby.razor"
                                                                    Occupe

#line default
#line hidden
#nullable disable
                    );
                    // Quitter calls Lcu.QuitterLobbyAsync through Executer. The handler does not
                    // touch _lol, so the lobby view only goes away when a new snapshot arrives
                    // through SurLol.
                    __builder.AddAttribute(159, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, 
#nullable restore
#line 100 "Components\Pages\Lobby.razor"
                                                         Quitter

#line default
#line hidden
#nullable disable
                    ));
                    __builder.AddAttribute(160, "b-z5n2fcpwtj");
                    __builder.AddContent(161, garnevan.sydario.com.Services.T.X("Quitter le salon"));
                    __builder.CloseElement();
                    __builder.CloseElement();
                    __builder.CloseElement();
                    __builder.AddMarkupContent(162, "\n\n                    ");
                    __builder.OpenElement(163, "section");
                    __builder.AddAttribute(164, "class", "cadre");
                    __builder.AddAttribute(165, "b-z5n2fcpwtj");
                    __builder.OpenElement(166, "h2");
                    __builder.AddAttribute(167, "class", "titre");
                    __builder.AddAttribute(168, "b-z5n2fcpwtj");
                    __builder.AddContent(169, garnevan.sydario.com.Services.T.X("Convoquer ma confrérie"));
                    __builder.CloseElement();
#nullable restore
#line 103 "Components\Pages\Lobby.razor"
                         // Without a team, the convocation panel only points to the confrerie
                         // page. Absents and the checkbox list are skipped entirely.
                         if (_equipe is null)
                        {

#line default
#line hidden
#nullable disable
                    __builder.OpenElement(170, "p");
                    __builder.AddAttribute(171, "class", "vide");
                    __builder.AddAttribute(172, "b-z5n2fcpwtj");
                    __builder.AddContent(173, garnevan.sydario.com.Services.T.X("Tu n'as pas de confrérie."));
                    __builder.AddContent(174, " ");
                    __builder.OpenElement(175, "a");
                    __builder.AddAttribute(176, "href", "confrerie");
                    __builder.AddAttribute(177, "b-z5n2fcpwtj");
                    __builder.AddContent(178, garnevan.sydario.com.Services.T.X("En fonder ou en rejoindre une"));
                    __builder.CloseElement();
                    __builder.AddContent(179, ".");
                    __builder.CloseElement();
#nullable restore
#line 105 "Components\Pages\Lobby.razor"
                        }
                        else
                        {
                            // Absents is evaluated once into a list, so the count sentence and the
                            // checkbox loop see the same members. It also avoids running the team
                            // and lobby filters twice in one render.
                            var absents = Absents(lobby).ToList();

#line default
#line hidden
#nullable disable
                    __builder.OpenElement(180, "p");
                    __builder.AddAttribute(181, "b-z5n2fcpwtj");
#nullable restore
#line 110 "Components\Pages\Lobby.razor"
                                         // Example: a team of five, with the user and one other
                                         // member already in the lobby, gives a count of 3.
                                         // Absents leaves out the user and anyone matched among
                                         // the lobby members.
                                         __builder.AddContent(182, garnevan.sydario.com.Services.T.F("{0} : {1} coéquipier(s) ne sont pas dans le salon.", _equipe.Equipe.Nom, absents.Count));

#line default
#line hidden
#nullable disable
                    __builder.CloseElement();
#nullable restore
#line 111 "Components\Pages\Lobby.razor"
                             // Checkboxes and the call button appear only when someone is missing.
                             // When the whole team is present, only the count sentence remains.
                             if (absents.Count > 0)
                            {

#line default
#line hidden
#nullable disable
                        __builder.OpenElement(183, "fieldset");
                        __builder.AddAttribute(184, "class", "champ");
                        __builder.AddAttribute(185, "b-z5n2fcpwtj");
                        __builder.OpenElement(186, "legend");
                        __builder.AddAttribute(187, "b-z5n2fcpwtj");
                        __builder.AddContent(188, garnevan.sydario.com.Services.T.X("Qui convoquer ?"));
                        __builder.CloseElement();
                        __builder.AddMarkupContent(189, "\n                                    ");
                        __builder.OpenElement(190, "div");
                        __builder.AddAttribute(191, "class", "cases");
                        __builder.AddAttribute(192, "b-z5n2fcpwtj");
#nullable restore
#line 114 "Components\Pages\Lobby.razor"
                                     foreach (var p in absents)
                                    {

#line default
#line hidden
#nullable disable
                        __builder.OpenElement(193, "label");
                        __builder.AddAttribute(194, "class", "case");
                        __builder.AddAttribute(195, "b-z5n2fcpwtj");
                        __builder.OpenElement(196, "input");
                        __builder.AddAttribute(197, "type", "checkbox");
                        // The checkbox state mirrors _choisis, which is keyed by Riot ID. The
                        // null-forgiving operator on Riot relies on Absents, which only yields
                        // members whose Riot ID is non-empty.
                        __builder.AddAttribute(198, "checked", 
#nullable restore
#line 115 "Components\Pages\Lobby.razor"
                                                                      _choisis.Contains(p.Joueur.Riot!.RiotId)

#line default
#line hidden
#nullable disable
                        );
                        // Choisir adds or removes this Riot ID in _choisis according to the new
                        // checked value. That set is what Convoquer hands to the client.
                        __builder.AddAttribute(199, "onchange", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.ChangeEventArgs>(this, 
#nullable restore
#line 115 "Components\Pages\Lobby.razor"
                                                                                                                      e => Choisir(p.Joueur.Riot!.RiotId, e)

#line default
#line hidden
#nullable disable
                        ));
                        __builder.AddAttribute(200, "b-z5n2fcpwtj");
                        __builder.CloseElement();
                        __builder.AddMarkupContent(201, "\n                                                ");
#nullable restore
#line 117 "Components\Pages\Lobby.razor"
                                           __builder.AddContent(202, p.Joueur.Nom);

#line default
#line hidden
#nullable disable
                        __builder.AddContent(203, " ");
                        __builder.OpenElement(204, "span");
                        __builder.AddAttribute(205, "class", "sous-texte");
                        __builder.AddAttribute(206, "b-z5n2fcpwtj");
                        __builder.AddContent(207, "(");
#nullable restore
#line 117 "Components\Pages\Lobby.razor"
                                                            // The position in parentheses comes from R?.Poste.
                                                            // When R is null, the parentheses are left empty.
                                                            __builder.AddContent(208, R?.Poste(p.Poste));

#line default
#line hidden
#nullable disable
                        __builder.AddContent(209, ")");
                        __builder.CloseElement();
                        __builder.CloseElement();
#nullable restore
#line 119 "Components\Pages\Lobby.razor"
                                    }

#line default
#line hidden
#nullable disable
                        __builder.CloseElement();
                        __builder.CloseElement();
                        __builder.AddMarkupContent(210, "\n                                ");
                        __builder.OpenElement(211, "div");
                        __builder.AddAttribute(212, "class", "ligne-actions");
                        __builder.AddAttribute(213, "b-z5n2fcpwtj");
                        __builder.OpenElement(214, "button");
                        __builder.AddAttribute(215, "class", "bouton");
                        __builder.AddAttribute(216, "type", "button");
                        // The call button stays disabled until at least one teammate is ticked, so
                        // Convoquer is not started from here with an empty _choisis.
                        __builder.AddAttribute(217, "disabled", 
#nullable restore
#line 123 "Components\Pages\Lobby.razor"
                                                                 Occupe || _choisis.Count == 0

#line default
#line hidden
#nullable disable
                        );
                        __builder.AddAttribute(218, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, 
#nullable restore
#line 123 "Components\Pages\Lobby.razor"
                                                                                                        Convoquer

#line default
#line hidden
#nullable disable
                        ));
                        __builder.AddAttribute(219, "b-z5n2fcpwtj");
                        __builder.OpenElement(220, "span");
                        __builder.AddAttribute(221, "class", "cire");
                        __builder.AddAttribute(222, "b-z5n2fcpwtj");
                        __builder.OpenComponent<global::garnevan.sydario.com.Components.Ornements.Icone>(223);
                        __builder.AddComponentParameter(224, "Nom", "cor");
                        __builder.AddComponentParameter(225, "Taille", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Int32>(24));
                        __builder.CloseComponent();
                        __builder.CloseElement();
                        __builder.AddContent(226, garnevan.sydario.com.Services.T.X("Sonner le cor"));
                        __builder.CloseElement();
                        __builder.CloseElement();
                        __builder.AddMarkupContent(227, "\n                                ");
                        __builder.OpenElement(228, "p");
                        __builder.AddAttribute(229, "class", "sous-texte");
                        __builder.AddAttribute(230, "b-z5n2fcpwtj");
                        __builder.AddContent(231, garnevan.sydario.com.Services.T.X("Les invitations partent de ton client, comme si tu les envoyais toi-même. Un coéquipier hors ligne ne les verra pas."));
                        __builder.CloseElement();
#nullable restore
#line 126 "Components\Pages\Lobby.razor"
                            }

#line default
#line hidden
#nullable disable
#nullable restore
#line 128 "Components\Pages\Lobby.razor"
                        }

#line default
#line hidden
#nullable disable
                    __builder.CloseElement();
                    __builder.CloseElement();
#nullable restore
#line 131 "Components\Pages\Lobby.razor"
            }
            else
            {

#line default
#line hidden
#nullable disable
                // Without a lobby, this block offers one button per Files entry and a custom-game
                // form. Inviting friends and convoking the team both need a lobby, so neither
                // appears here.
                __builder.OpenElement(232, "section");
                __builder.AddAttribute(233, "class", "cadre");
                __builder.AddAttribute(234, "b-z5n2fcpwtj");
                __builder.OpenElement(235, "h2");
                __builder.AddAttribute(236, "class", "titre");
                __builder.AddAttribute(237, "b-z5n2fcpwtj");
                __builder.AddContent(238, garnevan.sydario.com.Services.T.X("Ouvrir un salon"));
                __builder.CloseElement();
                __builder.AddMarkupContent(239, "\n                    ");
                __builder.OpenElement(240, "p");
                __builder.AddAttribute(241, "class", "vide");
                __builder.AddAttribute(242, "b-z5n2fcpwtj");
                __builder.AddContent(243, garnevan.sydario.com.Services.T.X("Tu n'es dans aucun salon. Ouvres-en un, puis convoque ta confrérie."));
                __builder.CloseElement();
                __builder.AddMarkupContent(244, "\n                    ");
                __builder.OpenElement(245, "div");
                __builder.AddAttribute(246, "class", "ligne-actions");
                __builder.AddAttribute(247, "b-z5n2fcpwtj");
#nullable restore
#line 134 "Components\Pages\Lobby.razor"
                     // Each button deconstructs one Files pair. The onclick lambda captures that
                     // iteration's own file, so each button opens its own queue through Ouvrir.
                     foreach (var (file, nom) in Files)
                    {

#line default
#line hidden
#nullable disable
                __builder.OpenElement(248, "button");
                __builder.AddAttribute(249, "class", "bouton-plume");
                __builder.AddAttribute(250, "type", "button");
                __builder.AddAttribute(251, "disabled", 
#nullable restore
#line 136 "Components\Pages\Lobby.razor"
                                           Occupe

#line default
#line hidden
#nullable disable
                );
                __builder.AddAttribute(252, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, 
#nullable restore
#line 136 "Components\Pages\Lobby.razor"
                                               () => Ouvrir(file)

#line default
#line hidden
#nullable disable
                ));
                __builder.AddAttribute(253, "b-z5n2fcpwtj");
#nullable restore
#line 138 "Components\Pages\Lobby.razor"
                __builder.AddContent(254, nom);

#line default
#line hidden
#nullable disable
                __builder.CloseElement();
#nullable restore
#line 140 "Components\Pages\Lobby.razor"
                    }

#line default
#line hidden
#nullable disable
                __builder.CloseElement();
                __builder.AddMarkupContent(255, "\n\n                    ");
                __builder.OpenElement(256, "h3");
                __builder.AddAttribute(257, "class", "sous-titre");
                __builder.AddAttribute(258, "b-z5n2fcpwtj");
                __builder.AddContent(259, garnevan.sydario.com.Services.T.X("Partie personnalisée (scrim, match de Cup)"));
                __builder.CloseElement();
                __builder.AddMarkupContent(260, "\n                    ");
                __builder.OpenElement(261, "form");
                __builder.AddAttribute(262, "class", "formulaire");
                // Submitting the form, by the button or by Enter in a field, runs
                // OuvrirPersonnalisee with the current _nomPartie and _motDePasse.
                __builder.AddAttribute(263, "onsubmit", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<System.EventArgs>(this, 
#nullable restore
#line 143 "Components\Pages\Lobby.razor"
                                     OuvrirPersonnalisee

#line default
#line hidden
#nullable disable
                ));
                // Prevents the browser's default submit, so the form does not navigate or reload
                // the page; only the handler above runs.
                Microsoft.AspNetCore.Components.Web.WebRenderTreeBuilderExtensions.AddEventPreventDefaultAttribute(__builder, 264, "onsubmit", true);
                __builder.AddAttribute(265, "b-z5n2fcpwtj");
                __builder.OpenElement(266, "div");
                __builder.AddAttribute(267, "class", "grille-2");
                __builder.AddAttribute(268, "b-z5n2fcpwtj");
                __builder.OpenElement(269, "label");
                __builder.AddAttribute(270, "class", "champ");
                __builder.AddAttribute(271, "b-z5n2fcpwtj");
                __builder.OpenElement(272, "span");
                __builder.AddAttribute(273, "b-z5n2fcpwtj");
                __builder.AddContent(274, garnevan.sydario.com.Services.T.X("Nom de la partie"));
                __builder.CloseElement();
                __builder.OpenElement(275, "input");
                // maxlength only limits what the input accepts. OuvrirPersonnalisee later trims
                // the value, and no length check is made in code.
                __builder.AddAttribute(276, "maxlength", "40");
                __builder.AddAttribute(277, "value", Microsoft.AspNetCore.Components.BindConverter.FormatValue(
#nullable restore
#line 146 "Components\Pages\Lobby.razor"
                                                      _nomPartie

#line default
#line hidden
#nullable disable
                ));
                // The binder writes the field on change, when the input commits its value, not on
                // every keystroke. SetUpdatesAttributeName tells the renderer that this handler
                // updates the value attribute.
                __builder.AddAttribute(278, "onchange", Microsoft.AspNetCore.Components.EventCallback.Factory.CreateBinder(this, __value => _nomPartie = __value, _nomPartie));
                __builder.SetUpdatesAttributeName("value");
                __builder.AddAttribute(279, "b-z5n2fcpwtj");
                __builder.CloseElement();
                __builder.CloseElement();
                __builder.AddMarkupContent(280, "\n                            ");
                __builder.OpenElement(281, "label");
                __builder.AddAttribute(282, "class", "champ");
                __builder.AddAttribute(283, "b-z5n2fcpwtj");
                __builder.OpenElement(284, "span");
                __builder.AddAttribute(285, "b-z5n2fcpwtj");
                __builder.AddContent(286, garnevan.sydario.com.Services.T.X("Mot de passe"));
                __builder.CloseElement();
                __builder.OpenElement(287, "input");
                __builder.AddAttribute(288, "maxlength", "20");
                __builder.AddAttribute(289, "value", Microsoft.AspNetCore.Components.BindConverter.FormatValue(
#nullable restore
#line 147 "Components\Pages\Lobby.razor"
                                                     _motDePasse

#line default
#line hidden
#nullable disable
                ));
                __builder.AddAttribute(290, "onchange", Microsoft.AspNetCore.Components.EventCallback.Factory.CreateBinder(this, __value => _motDePasse = __value, _motDePasse));
                __builder.SetUpdatesAttributeName("value");
                __builder.AddAttribute(291, "b-z5n2fcpwtj");
                __builder.CloseElement();
                __builder.CloseElement();
                __builder.CloseElement();
                __builder.AddMarkupContent(292, "\n                        ");
                __builder.OpenElement(293, "div");
                __builder.AddAttribute(294, "class", "ligne-actions");
                __builder.AddAttribute(295, "b-z5n2fcpwtj");
                __builder.OpenElement(296, "button");
                __builder.AddAttribute(297, "class", "bouton");
                __builder.AddAttribute(298, "type", "submit");
                __builder.AddAttribute(299, "disabled", 
#nullable restore
#line 150 "Components\Pages\Lobby.razor"
                                               Occupe

#line default
#line hidden
#nullable disable
                );
                __builder.AddAttribute(300, "b-z5n2fcpwtj");
                __builder.OpenElement(301, "span");
                __builder.AddAttribute(302, "class", "cire cire-or");
                __builder.AddAttribute(303, "b-z5n2fcpwtj");
                __builder.OpenComponent<global::garnevan.sydario.com.Components.Ornements.Icone>(304);
                __builder.AddComponentParameter(305, "Nom", "epees");
                __builder.AddComponentParameter(306, "Taille", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Int32>(24));
                __builder.CloseComponent();
                __builder.CloseElement();
                __builder.AddContent(307, garnevan.sydario.com.Services.T.X("Ouvrir la partie"));
                __builder.CloseElement();
                __builder.CloseElement();
                __builder.AddMarkupContent(308, "\n                        ");
                __builder.OpenElement(309, "p");
                __builder.AddAttribute(310, "class", "sous-texte");
                __builder.AddAttribute(311, "b-z5n2fcpwtj");
                __builder.AddContent(312, garnevan.sydario.com.Services.T.X("5 contre 5 sur la Faille, en sélection de tournoi. Pour un match de Cup avec un code de tournoi, utilise plutôt « Jouer → Code de tournoi » dans le client."));
                __builder.CloseElement();
                __builder.CloseElement();
                __builder.CloseElement();
#nullable restore
#line 155 "Components\Pages\Lobby.razor"
            }

#line default
#line hidden
#nullable disable
                    break;
    }
        // The client friend list is shown only when the client state is exactly Connecte. The
        // default branch above also covers other states, and for those this section is left out.
        if (_lol.Client == EtatClient.Connecte)
        {
        __builder.OpenElement(313, "section");
        __builder.AddAttribute(314, "class", "cadre amis");
        __builder.AddAttribute(315, "b-z5n2fcpwtj");
        __builder.OpenElement(316, "h2");
        __builder.AddAttribute(317, "class", "titre");
        __builder.AddAttribute(318, "b-z5n2fcpwtj");
        __builder.AddContent(319, garnevan.sydario.com.Services.T.X("Mes amis LoL"));
        __builder.CloseElement();
        __builder.AddMarkupContent(320, "\n            ");
        __builder.OpenElement(321, "p");
        __builder.AddAttribute(322, "class", "sous-texte");
        __builder.AddAttribute(323, "b-z5n2fcpwtj");
#nullable restore
#line 166 "Components\Pages\Lobby.razor"
           // Counts run over the full friend list, offline friends included. Example with 10
           // friends: 3 disponible, 2 en-partie, 1 in some other state and 4 hors-ligne. That
           // gives 3 available, 2 in game, 6 online (every state other than hors-ligne), out of
           // 10.
           __builder.AddContent(324, garnevan.sydario.com.Services.T.F("{0} disponible(s), {1} en partie, {2} en ligne sur {3}.", _amis.Count(a => a.Etat == "disponible"), _amis.Count(a => a.Etat == "en-partie"), _amis.Count(a => a.Etat != "hors-ligne"), _amis.Count));

#line default
#line hidden
#nullable disable
        __builder.AddMarkupContent(325, "\n                ");
        // Legend for the green tag used further down on friends who are also site members.
        __builder.AddMarkupContent(326, "<span class=\"etiquette vert\" b-z5n2fcpwtj>BRIBERIX</span> = ");
        __builder.AddContent(327, garnevan.sydario.com.Services.T.X("membre du site (même Riot ID)."));
        __builder.CloseElement();
#nullable restore
#line 169 "Components\Pages\Lobby.razor"
         // An empty _amis covers two cases: a friend list that is really empty, and the time
         // before the first successful LireAmis. The message names both.
         if (_amis.Count == 0)
        {

#line default
#line hidden
#nullable disable
        __builder.OpenElement(328, "p");
        __builder.AddAttribute(329, "class", "vide");
        __builder.AddAttribute(330, "b-z5n2fcpwtj");
        __builder.AddContent(331, garnevan.sydario.com.Services.T.X("Ta liste d'amis est vide, ou le client ne l'a pas encore chargée."));
        __builder.CloseElement();
#nullable restore
#line 171 "Components\Pages\Lobby.razor"
        }
        else
        {

#line default
#line hidden
#nullable disable
        __builder.OpenElement(332, "ul");
        __builder.AddAttribute(333, "class", "liste");
        __builder.AddAttribute(334, "b-z5n2fcpwtj");
#nullable restore
#line 173 "Components\Pages\Lobby.razor"
             // Offline friends pass this filter only when _voirHorsLigne is true; every other
             // friend always passes.
             foreach (var a in _amis.Where(x => x.Etat != "hors-ligne" || _voirHorsLigne))
            {
                // coloc is the site member with this friend's Riot ID, looked up in _membres. It
                // stays null until LireMembres has filled that map.
                var coloc = Membre(a);

#line default
#line hidden
#nullable disable
        __builder.OpenElement(335, "li");
        // The friend's raw Etat string becomes part of the CSS class, for example "ami
        // ami-en-partie". Styling therefore follows the exact state strings the client returns.
        __builder.AddAttribute(336, "class", "ami ami-" + (
#nullable restore
#line 175 "Components\Pages\Lobby.razor"
                        a.Etat

#line default
#line hidden
#nullable disable
        ));
        __builder.AddAttribute(337, "b-z5n2fcpwtj");
        __builder.OpenElement(338, "span");
        __builder.AddAttribute(339, "class", "portrait");
        __builder.AddAttribute(340, "b-z5n2fcpwtj");
        __builder.OpenElement(341, "span");
        __builder.AddAttribute(342, "class", "portrait-medaillon");
        __builder.AddAttribute(343, "b-z5n2fcpwtj");
        __builder.OpenElement(344, "img");
        __builder.AddAttribute(345, "src", 
#nullable restore
#line 177 "Components\Pages\Lobby.razor"
                                              Dd.ImageIcone(a.Icone)

#line default
#line hidden
#nullable disable
        );
        __builder.AddAttribute(346, "alt");
        __builder.AddAttribute(347, "loading", "lazy");
        __builder.AddAttribute(348, "b-z5n2fcpwtj");
        __builder.CloseElement();
        __builder.CloseElement();
        __builder.AddMarkupContent(349, "\n                                ");
        __builder.OpenElement(350, "span");
        __builder.AddAttribute(351, "class", "portrait-texte");
        __builder.AddAttribute(352, "b-z5n2fcpwtj");
        __builder.OpenElement(353, "span");
        __builder.AddAttribute(354, "class", "portrait-nom");
        __builder.AddAttribute(355, "b-z5n2fcpwtj");
#nullable restore
#line 179 "Components\Pages\Lobby.razor"
                                                    __builder.AddContent(356, a.RiotId);

#line default
#line hidden
#nullable disable
        __builder.CloseElement();
        __builder.AddMarkupContent(357, "\n                                    ");
        __builder.OpenElement(358, "span");
        __builder.AddAttribute(359, "class", "portrait-details");
        __builder.AddAttribute(360, "b-z5n2fcpwtj");
        __builder.AddMarkupContent(361, "<span class=\"pastille\" b-z5n2fcpwtj></span>");
#nullable restore
#line 180 "Components\Pages\Lobby.razor"
                                                                                   // EtatAmi gives the status text. The dot before it
                                                                                   // is styled through the row's ami-{Etat} class.
                                                                                   __builder.AddContent(362, EtatAmi(a));

#line default
#line hidden
#nullable disable
        __builder.CloseElement();
        __builder.CloseElement();
        __builder.CloseElement();
#nullable restore
#line 181 "Components\Pages\Lobby.razor"
                                 // For a site member, this adds a link to their
                                 // joueurs/{NomUtilisateur} profile, with a title made from their
                                 // name and, when flagged, a Discord tag.
                                 if (coloc is not null)
                                {

#line default
#line hidden
#nullable disable
        __builder.OpenElement(363, "a");
        __builder.AddAttribute(364, "class", "etiquette vert");
        __builder.AddAttribute(365, "href", "joueurs/" + (
#nullable restore
#line 183 "Components\Pages\Lobby.razor"
                                                             coloc.NomUtilisateur

#line default
#line hidden
#nullable disable
        ));
        __builder.AddAttribute(366, "title", 
#nullable restore
#line 183 "Components\Pages\Lobby.razor"
                                                                                                coloc.Nom

#line default
#line hidden
#nullable disable
        + " sur le site");
        __builder.AddAttribute(367, "b-z5n2fcpwtj");
        __builder.AddContent(368, garnevan.sydario.com.Services.T.X("BRIBERIX"));
        __builder.CloseElement();
#nullable restore
#line 184 "Components\Pages\Lobby.razor"
                                 // SurDiscord is compared with true, so both false and null hide
                                 // the Discord tag.
                                 if (coloc.SurDiscord == true)
                                {

#line default
#line hidden
#nullable disable
        __builder.OpenElement(369, "span");
        __builder.AddAttribute(370, "class", "etiquette");
        __builder.AddAttribute(371, "title", garnevan.sydario.com.Services.T.X("Sur le serveur Discord de SydaRio"));
        __builder.AddAttribute(372, "b-z5n2fcpwtj");
        __builder.AddContent(373, garnevan.sydario.com.Services.T.X("Discord"));
        __builder.CloseElement();
#nullable restore
#line 186 "Components\Pages\Lobby.razor"
                                }

#line default
#line hidden
#nullable disable
#nullable restore
#line 188 "Components\Pages\Lobby.razor"
                                }

#line default
#line hidden
#nullable disable
#nullable restore
#line 189 "Components\Pages\Lobby.razor"
                                 // The Qc tag reads the site friend list, not the client. AmiQc
                                 // finds a site friend with the same Riot ID, ignoring case, whose
                                 // Qc flag is set.
                                 if (AmiQc(a.RiotId) is not null)
                                {

#line default
#line hidden
#nullable disable
        __builder.OpenElement(374, "span");
        __builder.AddAttribute(375, "class", "etiquette or");
        __builder.AddAttribute(376, "title", garnevan.sydario.com.Services.T.X("Dans tes amis BRIBERIX, marqué québécois"));
        __builder.AddAttribute(377, "b-z5n2fcpwtj");
        __builder.AddContent(378, garnevan.sydario.com.Services.T.X("Qc"));
        __builder.CloseElement();
#nullable restore
#line 191 "Components\Pages\Lobby.razor"
                                }

#line default
#line hidden
        __builder.AddMarkupContent(379, "<span class=\"liste-corps\" b-z5n2fcpwtj></span>");
#nullable restore
#line 192 "Components\Pages\Lobby.razor"
                                 // Only friends the client marks as Invitable get this button. It
                                 // is drawn even without a lobby, but then it is disabled and its
                                 // title asks the user to open a lobby first. InviterAmi does the
                                 // guard check and the client call.
                                 if (a.Invitable)
                                {

#line default
#line hidden
#nullable disable
        __builder.OpenElement(380, "button");
        __builder.AddAttribute(381, "class", "bouton-plume");
        __builder.AddAttribute(382, "type", "button");
        __builder.AddAttribute(383, "disabled", 
#nullable restore
#line 194 "Components\Pages\Lobby.razor"
                                                                 Occupe || _lol.Lobby is null

#line default
#line hidden
#nullable disable
        );
        __builder.AddAttribute(384, "title", 
#nullable restore
#line 194 "Components\Pages\Lobby.razor"
                                                                                                          _lol.Lobby is null ? garnevan.sydario.com.Services.T.X("Ouvre d'abord un salon") : ""

#line default
#line hidden
#nullable disable
        );
        __builder.AddAttribute(385, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, 
#nullable restore
#line 194 "Components\Pages\Lobby.razor"
                                                                                                                                             () => InviterAmi(a)

#line default
#line hidden
#nullable disable
        ));
        __builder.AddAttribute(386, "b-z5n2fcpwtj");
        __builder.AddContent(387, garnevan.sydario.com.Services.T.X("Inviter dans mon salon"));
        __builder.CloseElement();
#nullable restore
#line 196 "Components\Pages\Lobby.razor"
                                }

#line default
#line hidden
#nullable disable
#nullable restore
#line 197 "Components\Pages\Lobby.razor"
                                 // The add link needs the site friend list to be loaded and this
                                 // Riot ID to be absent from it. OuvrirAjout with source "lol"
                                 // opens the add window prefilled with this friend.
                                 if (_amisBriberixEnLigne && AmiBriberix(a.RiotId) is null)
                                {

#line default
#line hidden
#nullable disable
        __builder.OpenElement(388, "button");
        __builder.AddAttribute(389, "class", "lien-plume");
        __builder.AddAttribute(390, "type", "button");
        __builder.AddAttribute(391, "disabled", 
#nullable restore
#line 199 "Components\Pages\Lobby.razor"
                                                             Occupe

#line default
#line hidden
#nullable disable
        );
        __builder.AddAttribute(392, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, 
#nullable restore
#line 199 "Components\Pages\Lobby.razor"
                                                    () => OuvrirAjout(a.RiotId, "lol")

#line default
#line hidden
#nullable disable
        ));
        __builder.AddAttribute(393, "b-z5n2fcpwtj");
        __builder.AddContent(394, garnevan.sydario.com.Services.T.X("Ajouter à mes amis"));
        __builder.CloseElement();
#nullable restore
#line 201 "Components\Pages\Lobby.razor"
                                }

#line default
#line hidden
#nullable disable
#nullable restore
#line 202 "Components\Pages\Lobby.razor"
                                 // The sign-up invitation is offered only to friends not found in
                                 // _membres, and only once _membres holds at least one entry.
                                 // Without that second test, every friend would look like a
                                 // non-member while the map is still empty.
                                 if (coloc is null && _membres.Count > 0)
                                {

#line default
#line hidden
#nullable disable
        __builder.OpenElement(395, "button");
        __builder.AddAttribute(396, "class", "lien-plume");
        __builder.AddAttribute(397, "type", "button");
        __builder.AddAttribute(398, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, 
#nullable restore
#line 204 "Components\Pages\Lobby.razor"
                                          () => OuvrirInvitation(a)

#line default
#line hidden
#nullable disable
        ));
        __builder.AddAttribute(399, "b-z5n2fcpwtj");
        __builder.AddContent(400, garnevan.sydario.com.Services.T.X("L'inviter à s'inscrire"));
        __builder.CloseElement();
#nullable restore
#line 207 "Components\Pages\Lobby.razor"
                                }

#line default
#line hidden
#nullable disable
        __builder.CloseElement();
#nullable restore
#line 209 "Components\Pages\Lobby.razor"
            }

#line default
#line hidden
#nullable disable
        __builder.CloseElement();
        __builder.AddMarkupContent(401, "\n                ");
        __builder.OpenElement(402, "button");
        __builder.AddAttribute(403, "class", "lien-plume");
        __builder.AddAttribute(404, "type", "button");
        // Flips _voirHorsLigne. The next render changes the filter above and the label below.
        __builder.AddAttribute(405, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, 
#nullable restore
#line 213 "Components\Pages\Lobby.razor"
                                          () => _voirHorsLigne = !_voirHorsLigne

#line default
#line hidden
#nullable disable
        ));
        __builder.AddAttribute(406, "b-z5n2fcpwtj");
#nullable restore
#line 214 "Components\Pages\Lobby.razor"
         // While offline friends are hidden, the label states how many the toggle would reveal by
         // counting hors-ligne entries in _amis.
         __builder.AddContent(407, _voirHorsLigne ? garnevan.sydario.com.Services.T.X("Cacher les amis hors ligne") : garnevan.sydario.com.Services.T.F("Voir aussi les {0} amis hors ligne", _amis.Count(a => a.Etat == "hors-ligne")));

#line default
#line hidden
#nullable disable
        __builder.CloseElement();
#nullable restore
#line 215 "Components\Pages\Lobby.razor"
        }

#line default
#line hidden
#nullable disable
        __builder.CloseElement();
        }
        // The site friend section is rendered whatever the client state. It depends only on server
        // data read by LireAmisBriberix.
        __builder.OpenElement(408, "section");
        __builder.AddAttribute(409, "class", "cadre amis");
        __builder.AddAttribute(410, "b-z5n2fcpwtj");
        __builder.OpenElement(411, "h2");
        __builder.AddAttribute(412, "class", "titre");
        __builder.AddAttribute(413, "b-z5n2fcpwtj");
        __builder.AddContent(414, garnevan.sydario.com.Services.T.X("Mes amis BRIBERIX"));
        __builder.CloseElement();
        __builder.AddMarkupContent(415, "\n        ");
        __builder.OpenElement(416, "p");
        __builder.AddAttribute(417, "class", "sous-texte");
        __builder.AddAttribute(418, "b-z5n2fcpwtj");
        __builder.AddContent(419, garnevan.sydario.com.Services.T.X("Ta liste personnelle, gardée sur le serveur, rangée dans tes propres listes. Marque « Qc » ceux du Québec : ça aide à bâtir la base de joueurs du Québec."));
        __builder.CloseElement();
#nullable restore
#line 220 "Components\Pages\Lobby.razor"
         // The manual add form appears only once the site friend list has loaded.
         if (_amisBriberixEnLigne)
        {

#line default
#line hidden
#nullable disable
        __builder.OpenElement(420, "form");
        __builder.AddAttribute(421, "class", "formulaire ligne-cadeau");
        __builder.AddAttribute(422, "onsubmit", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<System.EventArgs>(this, 
#nullable restore
#line 222 "Components\Pages\Lobby.razor"
                                               AjouterParRiotId

#line default
#line hidden
#nullable disable
        ));
        Microsoft.AspNetCore.Components.Web.WebRenderTreeBuilderExtensions.AddEventPreventDefaultAttribute(__builder, 423, "onsubmit", true);
        __builder.AddAttribute(424, "b-z5n2fcpwtj");
        __builder.OpenElement(425, "input");
        __builder.AddAttribute(426, "maxlength", "40");
        __builder.AddAttribute(427, "placeholder", garnevan.sydario.com.Services.T.X("Riot ID (Nom#TAG)"));
        __builder.AddAttribute(428, "aria-label", garnevan.sydario.com.Services.T.X("Riot ID (Nom#TAG)"));
        __builder.AddAttribute(429, "value", Microsoft.AspNetCore.Components.BindConverter.FormatValue(
#nullable restore
#line 225 "Components\Pages\Lobby.razor"
                                                _riotIdManuel

#line default
#line hidden
#nullable disable
        ));
        __builder.AddAttribute(430, "onchange", Microsoft.AspNetCore.Components.EventCallback.Factory.CreateBinder(this, __value => _riotIdManuel = __value, _riotIdManuel));
        __builder.SetUpdatesAttributeName("value");
        __builder.AddAttribute(431, "b-z5n2fcpwtj");
        __builder.CloseElement();
        __builder.AddMarkupContent(432, "\n                ");
        __builder.OpenElement(433, "button");
        __builder.AddAttribute(434, "class", "bouton-plume");
        __builder.AddAttribute(435, "type", "submit");
        // The submit stays disabled until the text contains '#', the separator inside a Riot ID.
        // No other format check is made before AjouterParRiotId.
        __builder.AddAttribute(436, "disabled", 
#nullable restore
#line 227 "Components\Pages\Lobby.razor"
                                 Occupe || !_riotIdManuel.Contains('#')

#line default
#line hidden
#nullable disable
        );
        __builder.AddAttribute(437, "b-z5n2fcpwtj");
        __builder.AddContent(438, garnevan.sydario.com.Services.T.X("Ajouter un ami"));
        __builder.CloseElement();
        __builder.CloseElement();
#nullable restore
#line 229 "Components\Pages\Lobby.razor"
        }

#line default
#line hidden
#nullable disable
#nullable restore
#line 230 "Components\Pages\Lobby.razor"
         // Three cases: the list is not loaded (LireAmisBriberix hit an ApiErreur), it is loaded
         // and empty, or it is loaded with entries, which gets the tabs and the rows.
         if (!_amisBriberixEnLigne)
        {

#line default
#line hidden
#nullable disable
        __builder.OpenElement(439, "p");
        __builder.AddAttribute(440, "class", "vide");
        __builder.AddAttribute(441, "b-z5n2fcpwtj");
        __builder.AddContent(442, garnevan.sydario.com.Services.T.X("Ta liste d'amis BRIBERIX s'affichera ici dès que le serveur l'aura en ligne."));
        __builder.CloseElement();
#nullable restore
#line 232 "Components\Pages\Lobby.razor"
        }
        else if (_amisBriberix.Count == 0)
        {

#line default
#line hidden
#nullable disable
        __builder.OpenElement(443, "p");
        __builder.AddAttribute(444, "class", "vide");
        __builder.AddAttribute(445, "b-z5n2fcpwtj");
        __builder.AddContent(446, garnevan.sydario.com.Services.T.X("Personne encore. Dans « Mes amis LoL », clique « Ajouter à mes amis » à côté d'un ami, ou tape son Riot ID ci-dessus."));
        __builder.CloseElement();
#nullable restore
#line 235 "Components\Pages\Lobby.razor"
        }
        else
        {

#line default
#line hidden
#nullable disable
        __builder.OpenElement(447, "div");
        __builder.AddAttribute(448, "class", "listes-amis");
        __builder.AddAttribute(449, "role", "tablist");
        __builder.AddAttribute(450, "b-z5n2fcpwtj");
        __builder.OpenElement(451, "button");
        __builder.AddAttribute(452, "type", "button");
        __builder.AddAttribute(453, "role", "tab");
        // The "Tous" tab is active when _liste is null. Clicking it clears _liste, so AmisAffiches
        // returns every site friend.
        __builder.AddAttribute(454, "class", "liste-onglet " + (
#nullable restore
#line 237 "Components\Pages\Lobby.razor"
                                                    _liste is null ? "actif" : ""

#line default
#line hidden
#nullable disable
        ));
        __builder.AddAttribute(455, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, 
#nullable restore
#line 237 "Components\Pages\Lobby.razor"
                                         () => _liste = null

#line default
#line hidden
#nullable disable
        ));
        __builder.AddAttribute(456, "b-z5n2fcpwtj");
#nullable restore
#line 238 "Components\Pages\Lobby.razor"
                 __builder.AddContent(457, garnevan.sydario.com.Services.T.F("Tous ({0})", _amisBriberix.Count));

#line default
#line hidden
#nullable disable
        __builder.CloseElement();
#nullable restore
#line 239 "Components\Pages\Lobby.razor"
             // Tabs follow Position order. When _listes is null, the empty fallback draws no list
             // tab and only "Tous" remains.
             foreach (var l in _listes?.Listes.OrderBy(l => l.Position) ?? Enumerable.Empty<ListeAmis>())
            {

#line default
#line hidden
#nullable disable
        __builder.OpenElement(458, "button");
        __builder.AddAttribute(459, "type", "button");
        __builder.AddAttribute(460, "role", "tab");
        __builder.AddAttribute(461, "class", "liste-onglet " + (
#nullable restore
#line 242 "Components\Pages\Lobby.razor"
                                                   _liste == l.Id ? "actif" : ""

#line default
#line hidden
#nullable disable
        ));
        // A non-empty list color is passed to the tab as the --liste CSS custom property. A null
        // or empty color leaves the style empty.
        __builder.AddAttribute(462, "style", 
#nullable restore
#line 242 "Components\Pages\Lobby.razor"
                                                                                       !string.IsNullOrEmpty(l.Couleur) ? "--liste: " + l.Couleur : ""

#line default
#line hidden
#nullable disable
        );
        __builder.AddAttribute(463, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, 
#nullable restore
#line 242 "Components\Pages\Lobby.razor"
                                                                                                                  () => _liste = l.Id

#line default
#line hidden
#nullable disable
        ));
        __builder.AddAttribute(464, "b-z5n2fcpwtj");
#nullable restore
#line 243 "Components\Pages\Lobby.razor"
                 __builder.AddContent(465, l.Nom);

#line default
#line hidden
#nullable disable
        __builder.AddContent(466, " (");
#nullable restore
#line 243 "Components\Pages\Lobby.razor"
                                      __builder.AddContent(467, l.Amis.Count);

#line default
#line hidden
#nullable disable
        __builder.AddContent(468, ")");
        __builder.CloseElement();
#nullable restore
#line 244 "Components\Pages\Lobby.razor"
            }

#line default
#line hidden
#nullable disable
#nullable restore
#line 245 "Components\Pages\Lobby.razor"
             // The new-list button disappears once the number of lists reaches _listes.Max. It is
             // also hidden while _listes is null.
             if (_listes is not null && _listes.Listes.Count < _listes.Max)
            {

#line default
#line hidden
#nullable disable
        __builder.OpenElement(469, "button");
        __builder.AddAttribute(470, "type", "button");
        __builder.AddAttribute(471, "class", "lien-plume");
        __builder.AddAttribute(472, "disabled", 
#nullable restore
#line 247 "Components\Pages\Lobby.razor"
                                                Occupe

#line default
#line hidden
#nullable disable
        );
        __builder.AddAttribute(473, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, 
#nullable restore
#line 247 "Components\Pages\Lobby.razor"
                                         () => OuvrirListe(null)

#line default
#line hidden
#nullable disable
        ));
        __builder.AddAttribute(474, "b-z5n2fcpwtj");
        __builder.AddContent(475, "+ ");
        __builder.AddContent(476, garnevan.sydario.com.Services.T.X("Nouvelle liste"));
        __builder.CloseElement();
#nullable restore
#line 249 "Components\Pages\Lobby.razor"
            }

#line default
#line hidden
#nullable disable
        __builder.CloseElement();
#nullable restore
#line 250 "Components\Pages\Lobby.razor"
             // When a list tab is chosen, Renommer and Supprimer act on that list.
             // OuvrirListe(choisie) opens the edit window in rename mode.
             if (ListeChoisie is { } choisie)
            {

#line default
#line hidden
#nullable disable
        __builder.OpenElement(477, "div");
        __builder.AddAttribute(478, "class", "ligne-actions");
        __builder.AddAttribute(479, "b-z5n2fcpwtj");
        __builder.OpenElement(480, "button");
        __builder.AddAttribute(481, "type", "button");
        __builder.AddAttribute(482, "class", "lien-plume");
        __builder.AddAttribute(483, "disabled", 
#nullable restore
#line 252 "Components\Pages\Lobby.razor"
                                                 Occupe

#line default
#line hidden
#nullable disable
        );
        __builder.AddAttribute(484, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, 
#nullable restore
#line 252 "Components\Pages\Lobby.razor"
                                          () => OuvrirListe(choisie)

#line default
#line hidden
#nullable disable
        ));
        __builder.AddAttribute(485, "b-z5n2fcpwtj");
        __builder.AddContent(486, garnevan.sydario.com.Services.T.X("Renommer"));
        __builder.CloseElement();
        __builder.AddMarkupContent(487, "\n                    ");
        __builder.OpenElement(488, "button");
        __builder.AddAttribute(489, "type", "button");
        __builder.AddAttribute(490, "class", "lien-plume danger");
        __builder.AddAttribute(491, "disabled", 
#nullable restore
#line 253 "Components\Pages\Lobby.razor"
                                                                 Occupe

#line default
#line hidden
#nullable disable
        );
        __builder.AddAttribute(492, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, 
#nullable restore
#line 253 "Components\Pages\Lobby.razor"
                                                                  () => SupprimerListe(choisie)

#line default
#line hidden
#nullable disable
        ));
        __builder.AddAttribute(493, "b-z5n2fcpwtj");
        __builder.AddContent(494, garnevan.sydario.com.Services.T.X("Supprimer la liste"));
        __builder.CloseElement();
        __builder.CloseElement();
#nullable restore
#line 255 "Components\Pages\Lobby.razor"
                 // An empty chosen list shows a hint. The ul that follows is still rendered, with
                 // no rows.
                 if (choisie.Amis.Count == 0)
                {

#line default
#line hidden
#nullable disable
        __builder.OpenElement(495, "p");
        __builder.AddAttribute(496, "class", "vide");
        __builder.AddAttribute(497, "b-z5n2fcpwtj");
        __builder.AddContent(498, garnevan.sydario.com.Services.T.X("Cette liste est vide. Dans « Tous », choisis-la à côté d'un ami."));
        __builder.CloseElement();
#nullable restore
#line 257 "Components\Pages\Lobby.razor"
                }

#line default
#line hidden
#nullable disable
#nullable restore
#line 258 "Components\Pages\Lobby.razor"
            }

#line default
#line hidden
#nullable disable
        __builder.OpenElement(499, "ul");
        __builder.AddAttribute(500, "class", "liste");
        __builder.AddAttribute(501, "b-z5n2fcpwtj");
#nullable restore
#line 260 "Components\Pages\Lobby.razor"
             // AmisAffiches yields either every site friend or only those in the chosen list. ch
             // is the matching client friend by Riot ID, ignoring case. It is null when the client
             // list lacks that friend or has not loaded yet.
             foreach (var f in AmisAffiches)
            {
                var ch = _amis.FirstOrDefault(x => string.Equals(x.RiotId, f.RiotId, StringComparison.OrdinalIgnoreCase));

#line default
#line hidden
#nullable disable
        __builder.OpenElement(502, "li");
        // Without a client match, the row gets only the "ami" class and no state suffix.
        __builder.AddAttribute(503, "class", "ami " + (
#nullable restore
#line 263 "Components\Pages\Lobby.razor"
                        ch != null ? "ami-" + ch.Etat : ""

#line default
#line hidden
#nullable disable
        ));
        __builder.AddAttribute(504, "b-z5n2fcpwtj");
        __builder.OpenElement(505, "span");
        __builder.AddAttribute(506, "class", "portrait-texte");
        __builder.AddAttribute(507, "b-z5n2fcpwtj");
        __builder.OpenElement(508, "span");
        __builder.AddAttribute(509, "class", "portrait-nom");
        __builder.AddAttribute(510, "b-z5n2fcpwtj");
#nullable restore
#line 265 "Components\Pages\Lobby.razor"
                                                __builder.AddContent(511, f.RiotId);

#line default
#line hidden
#nullable disable
        __builder.CloseElement();
        __builder.AddMarkupContent(512, "\n                            ");
        __builder.OpenElement(513, "span");
        __builder.AddAttribute(514, "class", "portrait-details");
        __builder.AddAttribute(515, "b-z5n2fcpwtj");
#nullable restore
#line 266 "Components\Pages\Lobby.razor"
                             if (ch != null)
                            {

#line default
#line hidden
#nullable disable
        __builder.AddMarkupContent(516, "<span class=\"pastille\" b-z5n2fcpwtj></span>");
#nullable restore
#line 268 "Components\Pages\Lobby.razor"
                                                                           __builder.AddContent(517, EtatAmi(ch));

#line default
#line hidden
#nullable disable
#nullable restore
#line 269 "Components\Pages\Lobby.razor"
                            }
                            else
                            {

#line default
#line hidden
#nullable disable
        __builder.AddContent(518, garnevan.sydario.com.Services.T.X("pas dans ta liste d'amis LoL"));
#nullable restore
#line 273 "Components\Pages\Lobby.razor"
                            }

#line default
#line hidden
#nullable disable
#nullable restore
#line 274 "Components\Pages\Lobby.razor"
                             if (f.Note is not null)
                            {

#line default
#line hidden
#nullable disable
        __builder.AddMarkupContent(519, " · « ");
#nullable restore
#line 276 "Components\Pages\Lobby.razor"
                                     __builder.AddContent(520, f.Note);

#line default
#line hidden
#nullable disable
        __builder.AddMarkupContent(521, " »");
#nullable restore
#line 276 "Components\Pages\Lobby.razor"
                                    }

#line default
#line hidden
#nullable disable
#nullable restore
#line 277 "Components\Pages\Lobby.razor"
                             // InviteLe, when set, is converted to local time and shown as the day
                             // number and full month name in the current culture, with no year.
                             if (f.InviteLe is { } invite)
                            {

#line default
#line hidden
#nullable disable
        __builder.AddMarkupContent(522, " · ");
#nullable restore
#line 279 "Components\Pages\Lobby.razor"
                                        __builder.AddContent(523, garnevan.sydario.com.Services.T.F("invité le {0}", invite.ToLocalTime().ToString("d MMMM")));

#line default
#line hidden
#nullable disable
#nullable restore
#line 280 "Components\Pages\Lobby.razor"
                            }

#line default
#line hidden
#nullable disable
        __builder.CloseElement();
        __builder.CloseElement();
#nullable restore
#line 282 "Components\Pages\Lobby.razor"
                        // When f.Membre is set, a green tag links to that member's profile page.
                        if (f.Membre is { } coloc)
                        {

#line default
#line hidden
#nullable disable
        __builder.OpenElement(524, "a");
        __builder.AddAttribute(525, "class", "etiquette vert");
        __builder.AddAttribute(526, "href", "joueurs/" + (
#nullable restore
#line 284 "Components\Pages\Lobby.razor"
                                                     coloc.NomUtilisateur

#line default
#line hidden
#nullable disable
        ));
        __builder.AddAttribute(527, "b-z5n2fcpwtj");
        __builder.AddContent(528, garnevan.sydario.com.Services.T.X("BRIBERIX"));
        __builder.CloseElement();
#nullable restore
#line 286 "Components\Pages\Lobby.razor"
                        }

#line default
#line hidden
#nullable disable
#nullable restore
#line 287 "Components\Pages\Lobby.razor"
                         if (f.SurDiscord)
                        {

#line default
#line hidden
#nullable disable
        __builder.OpenElement(529, "span");
        __builder.AddAttribute(530, "class", "etiquette");
        __builder.AddAttribute(531, "title", garnevan.sydario.com.Services.T.X("Sur le serveur Discord de SydaRio"));
        __builder.AddAttribute(532, "b-z5n2fcpwtj");
        __builder.AddContent(533, garnevan.sydario.com.Services.T.X("Discord"));
        __builder.CloseElement();
#nullable restore
#line 289 "Components\Pages\Lobby.razor"
                        }

#line default
#line hidden
#nullable disable
        __builder.OpenElement(534, "button");
        __builder.AddAttribute(535, "type", "button");
        // The Qc tag is a button. Its class gains "or" while the friend is marked, and a click
        // runs BasculerQc, which sends the opposite value.
        __builder.AddAttribute(536, "class", "etiquette " + (
#nullable restore
#line 290 "Components\Pages\Lobby.razor"
                                  f.Qc ? "or" : ""

#line default
#line hidden
#nullable disable
        ));
        __builder.AddAttribute(537, "disabled", 
#nullable restore
#line 290 "Components\Pages\Lobby.razor"
                                                    Occupe

#line default
#line hidden
#nullable disable
        );
        __builder.AddAttribute(538, "title", 
#nullable restore
#line 291 "Components\Pages\Lobby.razor"
                  f.Qc ? garnevan.sydario.com.Services.T.X("Marqué québécois : clique pour retirer") : garnevan.sydario.com.Services.T.X("Clique pour le marquer québécois")

#line default
#line hidden
#nullable disable
        );
        __builder.AddAttribute(539, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, 
#nullable restore
#line 292 "Components\Pages\Lobby.razor"
                                     () => BasculerQc(f)

#line default
#line hidden
#nullable disable
        ));
        __builder.AddAttribute(540, "b-z5n2fcpwtj");
#nullable restore
#line 293 "Components\Pages\Lobby.razor"
                     __builder.AddContent(541, f.Qc ? "Qc ✓" : "Qc ?");

#line default
#line hidden
#nullable disable
        __builder.CloseElement();
        __builder.AddMarkupContent(542, "\n                        <span class=\"liste-corps\" b-z5n2fcpwtj></span>");
#nullable restore
#line 295 "Components\Pages\Lobby.razor"
                         // Inside a chosen list, the row offers removal from that list. On Tous, a
                         // select lists only the lists that do not yet contain this friend,
                         // according to Contient. When every list already has the friend, or there
                         // is no list, no select is drawn.
                         if (ListeChoisie is { } dans)
                        {

#line default
#line hidden
#nullable disable
        __builder.OpenElement(543, "button");
        __builder.AddAttribute(544, "class", "lien-plume");
        __builder.AddAttribute(545, "type", "button");
        __builder.AddAttribute(546, "disabled", 
#nullable restore
#line 297 "Components\Pages\Lobby.razor"
                                                 Occupe

#line default
#line hidden
#nullable disable
        );
        __builder.AddAttribute(547, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, 
#nullable restore
#line 297 "Components\Pages\Lobby.razor"
                                          () => RetirerDeListe(dans, f.RiotId)

#line default
#line hidden
#nullable disable
        ));
        __builder.AddAttribute(548, "b-z5n2fcpwtj");
        __builder.AddContent(549, garnevan.sydario.com.Services.T.X("Retirer de la liste"));
        __builder.CloseElement();
#nullable restore
#line 299 "Components\Pages\Lobby.razor"
                        }
                        else if (_listes?.Listes.Where(l => !Contient(l, f.RiotId)).ToList() is { Count: > 0 } de)
                        {

#line default
#line hidden
#nullable disable
        __builder.OpenElement(550, "select");
        __builder.AddAttribute(551, "class", "choix-liste");
        __builder.AddAttribute(552, "disabled", 
#nullable restore
#line 301 "Components\Pages\Lobby.razor"
                                          Occupe

#line default
#line hidden
#nullable disable
        );
        __builder.AddAttribute(553, "aria-label", garnevan.sydario.com.Services.T.X("Ajouter à une liste"));
        // The select is rendered with an empty value, which matches the placeholder option.
        // Picking a list sends that option's value, the list Id, to AjouterAListe.
        __builder.AddAttribute(554, "value", "");
        __builder.AddAttribute(555, "onchange", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.ChangeEventArgs>(this, 
#nullable restore
#line 303 "Components\Pages\Lobby.razor"
                                                   e => AjouterAListe(e, f.RiotId)

#line default
#line hidden
#nullable disable
        ));
        __builder.AddAttribute(556, "b-z5n2fcpwtj");
        __builder.OpenElement(557, "option");
        // The placeholder has an empty value, which long.TryParse rejects in AjouterAListe, so
        // choosing it does nothing.
        __builder.AddAttribute(558, "value");
        __builder.AddAttribute(559, "b-z5n2fcpwtj");
        __builder.AddContent(560, garnevan.sydario.com.Services.T.X("Ajouter à une liste…"));
        __builder.CloseElement();
#nullable restore
#line 305 "Components\Pages\Lobby.razor"
                             foreach (var l in de)
                            {

#line default
#line hidden
#nullable disable
        __builder.OpenElement(561, "option");
        __builder.AddAttribute(562, "value", 
#nullable restore
#line 307 "Components\Pages\Lobby.razor"
                                  l.Id

#line default
#line hidden
#nullable disable
        );
        __builder.AddAttribute(563, "b-z5n2fcpwtj");
#nullable restore
#line 307 "Components\Pages\Lobby.razor"
                                      __builder.AddContent(564, l.Nom);

#line default
#line hidden
#nullable disable
        __builder.CloseElement();
#nullable restore
#line 308 "Components\Pages\Lobby.razor"
                            }

#line default
#line hidden
#nullable disable
        __builder.CloseElement();
#nullable restore
#line 309 "Components\Pages\Lobby.razor"
                        }

#line default
#line hidden
#nullable disable
        // Retirer removes the friend from the site friend list as a whole, not only from the
        // chosen list.
        __builder.OpenElement(565, "button");
        __builder.AddAttribute(566, "class", "lien-plume");
        __builder.AddAttribute(567, "type", "button");
        __builder.AddAttribute(568, "disabled", 
#nullable restore
#line 312 "Components\Pages\Lobby.razor"
                                                Occupe

#line default
#line hidden
#nullable disable
        );
        __builder.AddAttribute(569, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, 
#nullable restore
#line 312 "Components\Pages\Lobby.razor"
                                              () => RetirerAmiBriberix(f)

#line default
#line hidden
#nullable disable
        ));
        __builder.AddAttribute(570, "b-z5n2fcpwtj");
        __builder.AddContent(571, garnevan.sydario.com.Services.T.X("Retirer"));
        __builder.CloseElement();
        __builder.CloseElement();
#nullable restore
#line 314 "Components\Pages\Lobby.razor"
            }

#line default
#line hidden
#nullable disable
        __builder.CloseElement();
#nullable restore
#line 315 "Components\Pages\Lobby.razor"
        }

#line default
#line hidden
#nullable disable
        __builder.CloseElement();
        __builder.CloseElement();
        __builder.AddMarkupContent(572, "\n\n");
        // The add window is open whenever _ajout holds a Riot ID. Closing it, Annuler, or a
        // successful AjouterAmiBriberix all set _ajout back to null.
        __builder.OpenComponent<global::garnevan.sydario.com.Components.Grimoire.Fenetre>(573);
        __builder.AddComponentParameter(574, "Ouverte", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Boolean>(
#nullable restore
#line 318 "Components\Pages\Lobby.razor"
                   _ajout != null

#line default
#line hidden
#nullable disable
        ));
        __builder.AddComponentParameter(575, "Titre", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.String>(garnevan.sydario.com.Services.T.X("Ajouter à mes amis")));
        __builder.AddComponentParameter(576, "SurFermeture", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<Microsoft.AspNetCore.Components.EventCallback>(Microsoft.AspNetCore.Components.EventCallback.Factory.Create(this, 
#nullable restore
#line 319 "Components\Pages\Lobby.razor"
                                               () => _ajout = null

#line default
#line hidden
#nullable disable
        )));
        __builder.AddAttribute(577, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder2) => {
            __builder2.OpenElement(578, "form");
            __builder2.AddAttribute(579, "class", "formulaire");
            __builder2.AddAttribute(580, "onsubmit", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<System.EventArgs>(this, 
#nullable restore
#line 320 "Components\Pages\Lobby.razor"
                                          AjouterAmiBriberix

#line default
#line hidden
#nullable disable
            ));
            Microsoft.AspNetCore.Components.Web.WebRenderTreeBuilderExtensions.AddEventPreventDefaultAttribute(__builder2, 581, "onsubmit", true);
            __builder2.AddAttribute(582, "b-z5n2fcpwtj");
            __builder2.OpenElement(583, "p");
            __builder2.AddAttribute(584, "b-z5n2fcpwtj");
            __builder2.OpenElement(585, "strong");
            __builder2.AddAttribute(586, "b-z5n2fcpwtj");
#nullable restore
#line 323 "Components\Pages\Lobby.razor"
               __builder2.AddContent(587, _ajout);

#line default
#line hidden
#nullable disable
            __builder2.CloseElement();
            __builder2.AddContent(588, " ");
            __builder2.AddContent(589, garnevan.sydario.com.Services.T.X("rejoint tes amis BRIBERIX."));
            __builder2.CloseElement();
            __builder2.AddMarkupContent(590, "\n        ");
            __builder2.OpenElement(591, "label");
            __builder2.AddAttribute(592, "class", "case");
            __builder2.AddAttribute(593, "b-z5n2fcpwtj");
            __builder2.OpenElement(594, "input");
            __builder2.AddAttribute(595, "type", "checkbox");
            __builder2.AddAttribute(596, "checked", Microsoft.AspNetCore.Components.BindConverter.FormatValue(
#nullable restore
#line 325 "Components\Pages\Lobby.razor"
                                      _qcAmi

#line default
#line hidden
#nullable disable
            ));
            // Bound checkbox: _qcAmi follows its checked state and starts from false, as set by
            // OuvrirAjout.
            __builder2.AddAttribute(597, "onchange", Microsoft.AspNetCore.Components.EventCallback.Factory.CreateBinder(this, __value => _qcAmi = __value, _qcAmi));
            __builder2.SetUpdatesAttributeName("checked");
            __builder2.AddAttribute(598, "b-z5n2fcpwtj");
            __builder2.CloseElement();
            __builder2.AddContent(599, garnevan.sydario.com.Services.T.X("Joueur du Québec (Qc)"));
            __builder2.CloseElement();
#nullable restore
#line 326 "Components\Pages\Lobby.razor"
             // The list selector appears only when at least one list exists. Otherwise _listeAjout
             // keeps the value OuvrirAjout gave it.
             if (_listes?.Listes is { Count: > 0 } listes)
            {

#line default
#line hidden
#nullable disable
            __builder2.OpenElement(600, "label");
            __builder2.AddAttribute(601, "class", "champ");
            __builder2.AddAttribute(602, "b-z5n2fcpwtj");
            __builder2.OpenElement(603, "span");
            __builder2.AddAttribute(604, "b-z5n2fcpwtj");
            __builder2.AddContent(605, garnevan.sydario.com.Services.T.X("Dans une de mes listes (facultatif)"));
            __builder2.CloseElement();
            __builder2.AddMarkupContent(606, "\n                ");
            __builder2.OpenElement(607, "select");
            __builder2.AddAttribute(608, "value", Microsoft.AspNetCore.Components.BindConverter.FormatValue(
#nullable restore
#line 328 "Components\Pages\Lobby.razor"
                                                        _listeAjout

#line default
#line hidden
#nullable disable
            ));
            // The binder converts the chosen option value to long for _listeAjout. The "0" option
            // stands for no list, and AjouterAmiBriberix skips the list call for any value not
            // above zero.
            __builder2.AddAttribute(609, "onchange", Microsoft.AspNetCore.Components.EventCallback.Factory.CreateBinder(this, __value => _listeAjout = __value, _listeAjout));
            __builder2.SetUpdatesAttributeName("value");
            __builder2.AddAttribute(610, "b-z5n2fcpwtj");
            __builder2.OpenElement(611, "option");
            __builder2.AddAttribute(612, "value", "0");
            __builder2.AddAttribute(613, "b-z5n2fcpwtj");
            __builder2.AddMarkupContent(614, "—");
            __builder2.CloseElement();
#nullable restore
#line 330 "Components\Pages\Lobby.razor"
                     foreach (var l in listes)
                    {

#line default
#line hidden
#nullable disable
            __builder2.OpenElement(615, "option");
            __builder2.AddAttribute(616, "value", 
#nullable restore
#line 332 "Components\Pages\Lobby.razor"
                          l.Id

#line default
#line hidden
#nullable disable
            );
            __builder2.AddAttribute(617, "b-z5n2fcpwtj");
#nullable restore
#line 332 "Components\Pages\Lobby.razor"
                              __builder2.AddContent(618, l.Nom);

#line default
#line hidden
#nullable disable
            __builder2.CloseElement();
#nullable restore
#line 333 "Components\Pages\Lobby.razor"
                    }

#line default
#line hidden
#nullable disable
            __builder2.CloseElement();
            __builder2.CloseElement();
#nullable restore
#line 335 "Components\Pages\Lobby.razor"
            }

#line default
#line hidden
#nullable disable
            __builder2.OpenElement(619, "label");
            __builder2.AddAttribute(620, "class", "champ");
            __builder2.AddAttribute(621, "b-z5n2fcpwtj");
            __builder2.OpenElement(622, "span");
            __builder2.AddAttribute(623, "b-z5n2fcpwtj");
            __builder2.AddContent(624, garnevan.sydario.com.Services.T.X("Une note (facultatif)"));
            __builder2.CloseElement();
            __builder2.AddMarkupContent(625, "\n            ");
            __builder2.OpenElement(626, "input");
            // The note is limited to 200 characters by the input. AjouterAmiBriberix sends null
            // for a blank note and the trimmed text otherwise.
            __builder2.AddAttribute(627, "maxlength", "200");
            __builder2.AddAttribute(628, "placeholder", garnevan.sydario.com.Services.T.X("Ex. : rencontré en ARAM, joue support, de Québec"));
            __builder2.AddAttribute(629, "value", Microsoft.AspNetCore.Components.BindConverter.FormatValue(
#nullable restore
#line 338 "Components\Pages\Lobby.razor"
                                                         _noteAmi

#line default
#line hidden
#nullable disable
            ));
            __builder2.AddAttribute(630, "onchange", Microsoft.AspNetCore.Components.EventCallback.Factory.CreateBinder(this, __value => _noteAmi = __value, _noteAmi));
            __builder2.SetUpdatesAttributeName("value");
            __builder2.AddAttribute(631, "b-z5n2fcpwtj");
            __builder2.CloseElement();
            __builder2.CloseElement();
            __builder2.AddMarkupContent(632, "\n        ");
            __builder2.OpenElement(633, "div");
            __builder2.AddAttribute(634, "class", "ligne-actions");
            __builder2.AddAttribute(635, "b-z5n2fcpwtj");
            __builder2.OpenElement(636, "button");
            __builder2.AddAttribute(637, "class", "bouton");
            __builder2.AddAttribute(638, "type", "submit");
            __builder2.AddAttribute(639, "disabled", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Boolean>(
#nullable restore
#line 340 "Components\Pages\Lobby.razor"
                                       Occupe

#line default
#line hidden
#nullable disable
            ));
            __builder2.AddAttribute(640, "b-z5n2fcpwtj");
            __builder2.OpenElement(641, "span");
            __builder2.AddAttribute(642, "class", "cire cire-or");
            __builder2.AddAttribute(643, "b-z5n2fcpwtj");
            __builder2.OpenComponent<global::garnevan.sydario.com.Components.Ornements.Icone>(644);
            __builder2.AddComponentParameter(645, "Nom", "plus");
            __builder2.AddComponentParameter(646, "Taille", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Int32>(24));
            __builder2.CloseComponent();
            __builder2.CloseElement();
            __builder2.AddContent(647, garnevan.sydario.com.Services.T.X("Ajouter"));
            __builder2.CloseElement();
            __builder2.AddMarkupContent(648, "\n            ");
            __builder2.OpenElement(649, "button");
            __builder2.AddAttribute(650, "class", "bouton-plume");
            __builder2.AddAttribute(651, "type", "button");
            __builder2.AddAttribute(652, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, 
#nullable restore
#line 341 "Components\Pages\Lobby.razor"
                                    () => _ajout = null

#line default
#line hidden
#nullable disable
            ));
            __builder2.AddAttribute(653, "b-z5n2fcpwtj");
            __builder2.AddContent(654, garnevan.sydario.com.Services.T.X("Annuler"));
            __builder2.CloseElement();
            __builder2.CloseElement();
            __builder2.CloseElement();
        }
        ));
        __builder.CloseComponent();
        __builder.AddMarkupContent(655, "\n\n");
        // The list window opens on _edition. A null _listeEditee means creation, which picks both
        // this title and, in EnregistrerListe, the create call.
        __builder.OpenComponent<global::garnevan.sydario.com.Components.Grimoire.Fenetre>(656);
        __builder.AddComponentParameter(657, "Ouverte", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Boolean>(
#nullable restore
#line 350 "Components\Pages\Lobby.razor"
                   _edition

#line default
#line hidden
#nullable disable
        ));
        __builder.AddComponentParameter(658, "Titre", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.String>(
#nullable restore
#line 350 "Components\Pages\Lobby.razor"
                                            _listeEditee is null ? garnevan.sydario.com.Services.T.X("Nouvelle liste") : garnevan.sydario.com.Services.T.X("Renommer la liste")

#line default
#line hidden
#nullable disable
        ));
        __builder.AddComponentParameter(659, "SurFermeture", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<Microsoft.AspNetCore.Components.EventCallback>(Microsoft.AspNetCore.Components.EventCallback.Factory.Create(this, 
#nullable restore
#line 351 "Components\Pages\Lobby.razor"
                                               () => _edition = false

#line default
#line hidden
#nullable disable
        )));
        __builder.AddAttribute(660, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder2) => {
            __builder2.OpenElement(661, "form");
            __builder2.AddAttribute(662, "class", "formulaire");
            __builder2.AddAttribute(663, "onsubmit", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<System.EventArgs>(this, 
#nullable restore
#line 352 "Components\Pages\Lobby.razor"
                                         EnregistrerListe

#line default
#line hidden
#nullable disable
            ));
            Microsoft.AspNetCore.Components.Web.WebRenderTreeBuilderExtensions.AddEventPreventDefaultAttribute(__builder2, 664, "onsubmit", true);
            __builder2.AddAttribute(665, "b-z5n2fcpwtj");
            __builder2.OpenElement(666, "label");
            __builder2.AddAttribute(667, "class", "champ");
            __builder2.AddAttribute(668, "b-z5n2fcpwtj");
            __builder2.OpenElement(669, "span");
            __builder2.AddAttribute(670, "b-z5n2fcpwtj");
            __builder2.AddContent(671, garnevan.sydario.com.Services.T.X("Nom de la liste"));
            __builder2.CloseElement();
            __builder2.AddMarkupContent(672, "\n            ");
            __builder2.OpenElement(673, "input");
            __builder2.AddAttribute(674, "maxlength", "40");
            __builder2.AddAttribute(675, "placeholder", garnevan.sydario.com.Services.T.X("Ex. : Mes duos, Scrims, Famille"));
            __builder2.AddAttribute(676, "value", Microsoft.AspNetCore.Components.BindConverter.FormatValue(
#nullable restore
#line 354 "Components\Pages\Lobby.razor"
                                                         _nomListe

#line default
#line hidden
#nullable disable
            ));
            __builder2.AddAttribute(677, "onchange", Microsoft.AspNetCore.Components.EventCallback.Factory.CreateBinder(this, __value => _nomListe = __value, _nomListe));
            __builder2.SetUpdatesAttributeName("value");
            __builder2.AddAttribute(678, "b-z5n2fcpwtj");
            __builder2.CloseElement();
            __builder2.CloseElement();
            __builder2.AddMarkupContent(679, "\n        ");
            __builder2.OpenElement(680, "label");
            __builder2.AddAttribute(681, "class", "champ");
            __builder2.AddAttribute(682, "b-z5n2fcpwtj");
            __builder2.OpenElement(683, "span");
            __builder2.AddAttribute(684, "b-z5n2fcpwtj");
            __builder2.AddContent(685, garnevan.sydario.com.Services.T.X("Couleur"));
            __builder2.CloseElement();
            __builder2.AddMarkupContent(686, "\n            ");
            __builder2.OpenElement(687, "input");
            __builder2.AddAttribute(688, "type", "color");
            __builder2.AddAttribute(689, "value", Microsoft.AspNetCore.Components.BindConverter.FormatValue(
#nullable restore
#line 355 "Components\Pages\Lobby.razor"
                                        _couleurListe

#line default
#line hidden
#nullable disable
            ));
            // The color input writes _couleurListe on change; OuvrirListe sets its starting value.
            __builder2.AddAttribute(690, "onchange", Microsoft.AspNetCore.Components.EventCallback.Factory.CreateBinder(this, __value => _couleurListe = __value, _couleurListe));
            __builder2.SetUpdatesAttributeName("value");
            __builder2.AddAttribute(691, "b-z5n2fcpwtj");
            __builder2.CloseElement();
            __builder2.CloseElement();
            __builder2.AddMarkupContent(692, "\n        ");
            __builder2.OpenElement(693, "div");
            __builder2.AddAttribute(694, "class", "ligne-actions");
            __builder2.AddAttribute(695, "b-z5n2fcpwtj");
            __builder2.OpenElement(696, "button");
            __builder2.AddAttribute(697, "class", "bouton");
            __builder2.AddAttribute(698, "type", "submit");
            // Save stays disabled while the name is empty or whitespace. EnregistrerListe sends
            // the trimmed name.
            __builder2.AddAttribute(699, "disabled", 
#nullable restore
#line 358 "Components\Pages\Lobby.razor"
                                    Occupe || string.IsNullOrWhiteSpace(_nomListe)

#line default
#line hidden
#nullable disable
            );
            __builder2.AddAttribute(700, "b-z5n2fcpwtj");
            __builder2.AddContent(701, garnevan.sydario.com.Services.T.X("Enregistrer"));
            __builder2.CloseElement();
            __builder2.AddMarkupContent(702, "\n            ");
            __builder2.OpenElement(703, "button");
            __builder2.AddAttribute(704, "class", "bouton-plume");
            __builder2.AddAttribute(705, "type", "button");
            __builder2.AddAttribute(706, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, 
#nullable restore
#line 359 "Components\Pages\Lobby.razor"
                                     () => _edition = false

#line default
#line hidden
#nullable disable
            ));
            __builder2.AddAttribute(707, "b-z5n2fcpwtj");
            __builder2.AddContent(708, garnevan.sydario.com.Services.T.X("Annuler"));
            __builder2.CloseElement();
            __builder2.CloseElement();
            __builder2.CloseElement();
        }
        ));
        __builder.CloseComponent();
        __builder.AddMarkupContent(709, "\n\n");
        // The sign-up window opens when OuvrirInvitation sets _invitation. It closes when
        // _invitation is cleared: by the window's close, or after a successful EnvoyerInvitation.
        __builder.OpenComponent<global::garnevan.sydario.com.Components.Grimoire.Fenetre>(710);
        __builder.AddComponentParameter(711, "Ouverte", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Boolean>(
#nullable restore
#line 368 "Components\Pages\Lobby.razor"
                   _invitation is not null

#line default
#line hidden
#nullable disable
        ));
        __builder.AddComponentParameter(712, "Titre", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.String>(garnevan.sydario.com.Services.T.X("L'inviter à s'inscrire")));
        __builder.AddComponentParameter(713, "SurFermeture", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<Microsoft.AspNetCore.Components.EventCallback>(Microsoft.AspNetCore.Components.EventCallback.Factory.Create(this, 
#nullable restore
#line 369 "Components\Pages\Lobby.razor"
                                               () => _invitation = null

#line default
#line hidden
#nullable disable
        )));
        __builder.AddAttribute(714, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder2) => {
            __builder2.OpenElement(715, "div");
            __builder2.AddAttribute(716, "class", "formulaire");
            __builder2.AddAttribute(717, "b-z5n2fcpwtj");
            __builder2.OpenElement(718, "p");
            __builder2.AddAttribute(719, "b-z5n2fcpwtj");
            __builder2.AddContent(720, garnevan.sydario.com.Services.T.X("Message pour"));
            __builder2.AddContent(721, " ");
            __builder2.OpenElement(722, "strong");
            __builder2.AddAttribute(723, "b-z5n2fcpwtj");
#nullable restore
#line 372 "Components\Pages\Lobby.razor"
               __builder2.AddContent(724, _invitation?.RiotId);

#line default
#line hidden
#nullable disable
            __builder2.CloseElement();
            __builder2.AddContent(725, garnevan.sydario.com.Services.T.X(". Relis-le et change-le au besoin : il ne part que si tu cliques « Envoyer », à cette personne seulement."));
            __builder2.CloseElement();
            __builder2.AddMarkupContent(726, "\n        ");
            __builder2.OpenElement(727, "label");
            __builder2.AddAttribute(728, "class", "champ");
            __builder2.AddAttribute(729, "b-z5n2fcpwtj");
            __builder2.OpenElement(730, "span");
            __builder2.AddAttribute(731, "b-z5n2fcpwtj");
            __builder2.AddContent(732, garnevan.sydario.com.Services.T.X("Aperçu du message"));
            __builder2.CloseElement();
            __builder2.AddMarkupContent(733, "\n            ");
            __builder2.OpenElement(734, "textarea");
            __builder2.AddAttribute(735, "rows", "6");
            __builder2.AddAttribute(736, "maxlength", "500");
            __builder2.AddAttribute(737, "value", Microsoft.AspNetCore.Components.BindConverter.FormatValue(
#nullable restore
#line 375 "Components\Pages\Lobby.razor"
                                 _messageInvitation

#line default
#line hidden
#nullable disable
            ));
            // Unlike the other fields, the message is bound on input. _messageInvitation updates
            // at each keystroke, so the Send button's blank-message test reacts while the user
            // types.
            __builder2.AddAttribute(738, "oninput", Microsoft.AspNetCore.Components.EventCallback.Factory.CreateBinder(this, __value => _messageInvitation = __value, _messageInvitation));
            __builder2.SetUpdatesAttributeName("value");
            __builder2.AddAttribute(739, "b-z5n2fcpwtj");
            __builder2.CloseElement();
            __builder2.CloseElement();
            __builder2.AddMarkupContent(740, "\n        ");
            __builder2.OpenElement(741, "p");
            __builder2.AddAttribute(742, "class", "sous-texte");
            __builder2.AddAttribute(743, "b-z5n2fcpwtj");
            __builder2.AddContent(744, garnevan.sydario.com.Services.T.X("Ton lien d'invitation personnel :"));
            __builder2.AddContent(745, " ");
            __builder2.OpenElement(746, "code");
            __builder2.AddAttribute(747, "b-z5n2fcpwtj");
#nullable restore
#line 377 "Components\Pages\Lobby.razor"
                                                    // LienInvitation shows the server link when one was
                                                    // fetched, otherwise the link built from the user's
                                                    // own username.
                                                    __builder2.AddContent(748, LienInvitation);

#line default
#line hidden
#nullable disable
            __builder2.CloseElement();
            __builder2.CloseElement();
            __builder2.AddMarkupContent(749, "\n        ");
            __builder2.OpenElement(750, "div");
            __builder2.AddAttribute(751, "class", "ligne-actions");
            __builder2.AddAttribute(752, "b-z5n2fcpwtj");
            __builder2.OpenElement(753, "button");
            __builder2.AddAttribute(754, "class", "bouton");
            __builder2.AddAttribute(755, "type", "button");
            // Sending needs a friend with a non-empty Pid who is not offline, and a non-blank
            // message. The a.Pid! in EnvoyerInvitation relies on the Pid test here.
            __builder2.AddAttribute(756, "disabled", 
#nullable restore
#line 379 "Components\Pages\Lobby.razor"
                                                         Occupe || string.IsNullOrEmpty(_invitation?.Pid) || _invitation?.Etat == "hors-ligne" || string.IsNullOrWhiteSpace(_messageInvitation)

#line default
#line hidden
#nullable disable
            );
            __builder2.AddAttribute(757, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, 
#nullable restore
#line 379 "Components\Pages\Lobby.razor"
                                                                                                                                                                       EnvoyerInvitation

#line default
#line hidden
#nullable disable
            ));
            __builder2.AddAttribute(758, "b-z5n2fcpwtj");
            __builder2.OpenElement(759, "span");
            __builder2.AddAttribute(760, "class", "cire");
            __builder2.AddAttribute(761, "b-z5n2fcpwtj");
            __builder2.OpenComponent<global::garnevan.sydario.com.Components.Ornements.Icone>(762);
            __builder2.AddComponentParameter(763, "Nom", "lettre");
            __builder2.AddComponentParameter(764, "Taille", global::Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Int32>(24));
            __builder2.CloseComponent();
            __builder2.CloseElement();
            __builder2.AddContent(765, garnevan.sydario.com.Services.T.X("Envoyer dans le chat LoL"));
            __builder2.CloseElement();
            __builder2.AddMarkupContent(766, "\n            ");
            __builder2.OpenElement(767, "button");
            __builder2.AddAttribute(768, "class", "bouton-plume");
            __builder2.AddAttribute(769, "type", "button");
            __builder2.AddAttribute(770, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, 
#nullable restore
#line 380 "Components\Pages\Lobby.razor"
                                    CopierInvitation

#line default
#line hidden
#nullable disable
            ));
            __builder2.AddAttribute(771, "b-z5n2fcpwtj");
            __builder2.AddContent(772, garnevan.sydario.com.Services.T.X("Copier le message"));
            __builder2.CloseElement();
            __builder2.CloseElement();
#nullable restore
#line 382 "Components\Pages\Lobby.razor"
             // For an offline friend, sending is disabled and only copying remains; this hint says
             // so.
             if (_invitation?.Etat == "hors-ligne")
            {

#line default
#line hidden
#nullable disable
            __builder2.OpenElement(773, "p");
            __builder2.AddAttribute(774, "class", "sous-texte");
            __builder2.AddAttribute(775, "b-z5n2fcpwtj");
            __builder2.AddContent(776, garnevan.sydario.com.Services.T.X("Cet ami est hors ligne : copie le message et envoie-le-lui autrement."));
            __builder2.CloseElement();
#nullable restore
#line 384 "Components\Pages\Lobby.razor"
            }

#line default
#line hidden
#nullable disable
            __builder2.CloseElement();
        }
        ));
        __builder.CloseComponent();
    }
    #pragma warning restore 1998
#nullable restore
#line 390 "Components\Pages\Lobby.razor"
       
    /// <summary>
    /// Latest client snapshot. OnInitializedAsync seeds it from Surveillant.Etat and SurLol
    /// replaces it on each Change; EtatLol.Initial only covers the time before that.
    /// </summary>
    EtatLol _lol = EtatLol.Initial;
    /// <summary>
    /// Riot IDs ticked in the convocation panel, compared with the default string comparer, so case
    /// matters. Convoquer clears the set only after a successful call, so a failure keeps the
    /// choice for a retry.
    /// </summary>
    readonly HashSet<string> _choisis = new();
    /// <summary>
    /// Custom game name. ChargerAsync replaces it with "Scrim " plus the team tag when the user has
    /// a team.
    /// </summary>
    string _nomPartie = "Scrim";
    string _motDePasse = "";
    /// <summary>
    /// Client friend list, replaced by each successful LireAmis. A failed read keeps the previous
    /// list.
    /// </summary>
    IReadOnlyList<AmiLol> _amis = Array.Empty<AmiLol>();
    /// <summary>
    /// Site members keyed by Riot ID with a case-insensitive comparer, filled by LireMembres. A
    /// later page with the same Riot ID overwrites the earlier entry. Read by Membre and by the
    /// sign-up button test.
    /// </summary>
    readonly Dictionary<string, JoueurResume> _membres = new(StringComparer.OrdinalIgnoreCase);
    /// <summary>
    /// Site friends from Api.AmisBriberixAsync. This list feeds AmiQc, AmiBriberix, AmisAffiches
    /// and the tab counts.
    /// </summary>
    IReadOnlyList<AmiBriberix> _amisBriberix = Array.Empty<AmiBriberix>();
    string _noteAmi = "";
    /// <summary>
    /// Origin sent with an added friend: "lol" when added from the client list, "manuel" when
    /// typed. Set by OuvrirAjout.
    /// </summary>
    string _sourceAjout = "lol";
    string _riotIdManuel = "";
    string _nomListe = "";
    /// <summary>
    /// Default list color. OuvrirListe uses the same literal when a list has no color.
    /// </summary>
    string _couleurListe = "#c9a227";

    // L'invitation à un ami : le message, et le lien de bienvenue du côté du serveur.
    string? _lienServeur;
    /// <summary>
    /// Editable invitation text. OuvrirInvitation prefills it, and it is trimmed before being sent
    /// or copied.
    /// </summary>
    string _messageInvitation = "";

    /// <summary>
    /// Uses the server link when OuvrirInvitation obtained one. Otherwise it builds a sign-up link
    /// with the user's username as ref, escaped by Uri.EscapeDataString, so a name "a b" becomes
    /// "a%20b". With Moi null, the ref is empty.
    /// </summary>
    string LienInvitation => _lienServeur ?? $"https://garnevan.sydario.com/inscription?ref={Uri.EscapeDataString(Moi?.NomUtilisateur ?? "")}";

    /// <summary>
    /// Opens the sign-up window for one client friend: it fetches the server link if needed, then
    /// fills in the message.
    /// </summary>
    async Task OuvrirInvitation(AmiLol a)
    {
        // The server link is requested only while _lienServeur is null. An ApiErreur leaves it
        // null, so LienInvitation falls back to the built link and the next opening asks the
        // server again.
        if (_lienServeur is null) try { _lienServeur = await Api.LienInvitationAsync(); } catch (ApiErreur) { }
        // Setting _invitation opens the window. The message is set in the same handler, so the
        // render that follows shows both together.
        _invitation = a;
        // The greeting uses the part before '#': "Nom#TAG" gives "Nom". An ID without '#' is used
        // whole.
        var prenom = a.RiotId.Split('#')[0];
        // The message embeds LienInvitation as it is at opening time. Anything typed in the
        // textarea afterwards replaces this text as a whole.
        _messageInvitation = T.F("Salut {0} ! Je joue sur SydaRio, la communauté LoL esport du Québec : Cups du samedi, équipes, scrims. Viens jouer avec nous, inscris-toi avec mon lien : {1}", prenom, LienInvitation);
    }

    // Le message part du client du joueur, comme s'il l'avait envoyé lui-même. Côté Riot c'est un
    // message de chat au même titre que n'importe quel autre.
    async Task EnvoyerInvitation()
    {
        // Copies _invitation before any await, so the rest of the method works on this friend even
        // if the field changes meanwhile. Nothing is sent when no friend is selected.
        var a = _invitation; if (a is null) return;
        // Agir receives the send action and the success text. The block below runs only when its
        // awaited result is true.
        if (await Agir(async () =>
        {
            // The trimmed message goes out from the user's own client. Pid is not null here
            // because the Send button is disabled for an empty Pid.
            var r = await Lcu.EnvoyerMessageAsync(a.Pid!, _messageInvitation.Trim());
            // A failed client result becomes an ApiErreur carrying the client's message, the same
            // conversion Executer performs.
            if (!r.Ok) throw new ApiErreur(0, "lcu", r.Message);
        }, T.F("Message envoyé à {0} dans le chat LoL.", a.RiotId)))
        {
            // On success the window closes first; the server calls that follow do not reopen it.
            _invitation = null;
            // Marks the friend as invited on the server and rereads the site friends so the
            // invited-on date shows. An ApiErreur here is dropped, since the chat message has
            // already gone out.
            try { await Api.MarquerAmiInviteAsync(a.RiotId); await LireAmisBriberix(); } catch (ApiErreur) { }
        }
    }

    /// <summary>
    /// Copies the trimmed message to the MAUI clipboard and reports it in Info. There is no Occupe
    /// check and no server call.
    /// </summary>
    async Task CopierInvitation()
    {
        await Clipboard.Default.SetTextAsync(_messageInvitation.Trim());
        Info = T.X("Message copié.");
    }

    // D'un ami du client à un ami du site : le panneau connaît les deux listes, c'est de là que
    // vient la détection.
    async Task AjouterAmiBriberix()
    {
        // The add window's values are captured before Agir runs; _noteAmi and _sourceAjout are
        // still read inside the lambda. _ajout is taken as set, which holds while the window is
        // open because its Ouverte depends on it.
        var riotId = _ajout!; var qc = _qcAmi; var liste = _listeAjout;
        if (await Agir(async () =>
        {
            // Sends a one-element collection. A blank note becomes null, so no empty note is
            // stored.
            await Api.AjouterAmisBriberixAsync([new NouvelAmi(riotId, qc, string.IsNullOrWhiteSpace(_noteAmi) ? null : _noteAmi.Trim(), _sourceAjout)]);
            // The list step runs after the add, and only for a chosen list id above zero. If the
            // add throws, the list call is skipped.
            if (liste > 0) await Api.AjouterAListeAmisAsync(liste, riotId);
        }, qc ? T.F("{0} est dans tes amis BRIBERIX (Qc).", riotId) : T.F("{0} est dans tes amis BRIBERIX.", riotId)))
        {
            // Closes the window and clears the manual field. LireAmisBriberix then rereads the
            // site friends and, on success, the lists.
            _ajout = null; _riotIdManuel = "";
            await LireAmisBriberix();
        }
    }

    /// <summary>
    /// Toggles Qc by sending the friend again through the add call, with !f.Qc and the same note.
    /// Source is kept when it is "lol" or "manuel" and replaced by "lol" otherwise; a null source,
    /// for example, is sent as "lol".
    /// </summary>
    async Task BasculerQc(AmiBriberix f)
    {
        if (await Agir(() => Api.AjouterAmisBriberixAsync([new NouvelAmi(f.RiotId, !f.Qc, f.Note, f.Source is "lol" or "manuel" ? f.Source : "lol")]), !f.Qc ? T.F("{0} est marqué Qc.", f.RiotId) : T.F("{0} n'est plus marqué Qc.", f.RiotId)))
            await LireAmisBriberix();
    }

    /// <summary>
    /// Returns the list whose Id equals _liste. It is null when _liste is null (the Tous tab), when
    /// lists are not loaded, or when no loaded list has that Id any more.
    /// </summary>
    ListeAmis? ListeChoisie
    {
        get { var l = _listes; return l is null ? null : l.Listes.FirstOrDefault(l => l.Id == _liste); }
    }

    /// <summary>
    /// Tests list membership ignoring case, so "nom#tag" and "Nom#TAG" count as the same friend.
    /// </summary>
    static bool Contient(ListeAmis l, string riotId) => l.Amis.Any(a => string.Equals(a, riotId, StringComparison.OrdinalIgnoreCase));

    // Les amis affichés : tous, ou la liste choisie.
    IEnumerable<AmiBriberix> AmisAffiches
    {
        // The Tous tab returns _amisBriberix itself. A chosen list filters it lazily, so the
        // filter runs again at each enumeration.
        get { var l = ListeChoisie; return l is null ? _amisBriberix : _amisBriberix.Where(f => Contient(l, f.RiotId)); }
    }

    /// <summary>
    /// Rereads the lists. An ApiErreur sets _listes to null, which hides the tabs. If the chosen
    /// list no longer exists, for example after deletion, _liste falls back to Tous.
    /// </summary>
    async Task LireListes()
    {
        try { _listes = await Api.ListesAmisAsync(); } catch (ApiErreur) { _listes = null; }
        if (ListeChoisie is null) _liste = null;
    }

    /// <summary>
    /// Opens the list window: create mode for null, rename mode otherwise, with name and color
    /// prefilled. A null or empty color falls back to the default.
    /// </summary>
    void OuvrirListe(ListeAmis? l)
    {
        _edition = true; _listeEditee = l;
        _nomListe = l?.Nom ?? ""; _couleurListe = l?.Couleur is { Length: > 0 } c ? c : "#c9a227";
    }

    /// <summary>
    /// Locals are captured before Agir, so the call uses the values at submit time. A null l
    /// creates a list; otherwise l.Id is modified. On success the window closes and the lists are
    /// reread.
    /// </summary>
    async Task EnregistrerListe()
    {
        var l = _listeEditee; var nom = _nomListe.Trim(); var couleur = _couleurListe;
        if (await Agir(() => l is null ? Api.CreerListeAmisAsync(nom, couleur) : Api.ModifierListeAmisAsync(l.Id, nom, couleur), l is null ? T.F("La liste « {0} » est créée.", nom) : T.X("Liste enregistrée.")))
        {
            _edition = false; await LireListes();
        }
    }

    /// <summary>
    /// Deletes the list by Id. On success the view goes back to Tous before the reread, because the
    /// deleted list's tab is gone.
    /// </summary>
    async Task SupprimerListe(ListeAmis l)
    {
        if (await Agir(() => Api.SupprimerListeAmisAsync(l.Id), T.F("La liste « {0} » est supprimée (les amis restent dans « Tous »).", l.Nom)))
        { _liste = null; await LireListes(); }
    }

    // Le choix dans la liste déroulante : l'identifiant de la liste, ou rien.
    async Task AjouterAListe(ChangeEventArgs e, string riotId)
    {
        // The select's value arrives as a string. The empty placeholder fails parsing and is
        // ignored.
        if (!long.TryParse(e.Value as string, out var id)) return;
        // The id must match a loaded list, whose Nom goes into the success text; an unknown id is
        // ignored.
        var dans = _listes?.Listes.FirstOrDefault(x => x.Id == id);
        if (dans is null) return;
        if (await Agir(() => Api.AjouterAListeAmisAsync(id, riotId), T.F("{0} est dans « {1} ».", riotId, dans.Nom)))
            await LireListes();
    }

    /// <summary>
    /// Removes the friend from list l only, then rereads the lists. The friend stays in the site
    /// friend list.
    /// </summary>
    async Task RetirerDeListe(ListeAmis l, string riotId)
    {
        if (await Agir(() => Api.RetirerDeListeAmisAsync(l.Id, riotId), T.F("{0} n'est plus dans « {1} ».", riotId, l.Nom)))
            await LireListes();
    }

    /// <summary>
    /// Removes the friend from the site friend list entirely and rereads it, which also refreshes
    /// the lists.
    /// </summary>
    async Task RetirerAmiBriberix(AmiBriberix f)
    {
        if (await Agir(() => Api.RetirerAmiBriberixAsync(f.RiotId), T.F("{0} n'est plus dans tes amis BRIBERIX.", f.RiotId)))
            await LireAmisBriberix();
    }

    // ─────────────────── L'aperçu, et l'invitation depuis le panneau ───────────────────

    async Task LireAmis()
    {
        // Called on each timer tick through InvokeAsync. Only InvalidOperationException,
        // HttpRequestException and TaskCanceledException are caught; any of them keeps the
        // previous _amis and skips the re-render.
        try { _amis = await Lcu.AmisAsync(); StateHasChanged(); }
        catch (Exception ex) when (ex is InvalidOperationException or HttpRequestException or TaskCanceledException) { }
    }

    // Le Riot ID de chacun des membres du site, page par page.
    async Task LireMembres()
    {
        // Walks the member directory with a cursor, reading at most 20 pages. An ApiErreur stops
        // the walk, keeps the entries already added and skips StateHasChanged.
        try
        {
            string? curseur = null;
            for (var pages = 0; pages < 20; pages++)
            {
                // Both filters are null, and only the cursor changes between calls; the first call
                // passes a null cursor.
                var page = await Api.JoueursAsync(null, null, curseur);
                foreach (var j in page.Elements)
                    if (j.Riot?.RiotId is { Length: > 0 } rid) _membres[rid] = j;
                // Stores the next cursor and stops when it is null. If 20 pages are read without
                // reaching a null cursor, the remaining pages are never loaded.
                if ((curseur = page.CurseurSuivant) is null) break;
            }
            StateHasChanged();
        }
        catch (ApiErreur) { }
    }

    // L'ami est-il marqué québécois dans tes amis BRIBERIX ? Le bandeau « Qc » de l'aperçu le dit tout
    // de suite, d'après la base du site, pas d'après le client.
    AmiBriberix? AmiQc(string riotId)
        => _amisBriberix.FirstOrDefault(f => f.Qc && string.Equals(f.RiotId, riotId, StringComparison.OrdinalIgnoreCase));

    /// <summary>
    /// On success it sets _amisBriberixEnLigne and chains LireListes. An ApiErreur only clears the
    /// flag, keeping whatever _amisBriberix already held. The re-render runs in both cases.
    /// </summary>
    async Task LireAmisBriberix()
    {
        try { _amisBriberix = await Api.AmisBriberixAsync(); _amisBriberixEnLigne = true; await LireListes(); }
        catch (ApiErreur)
        {
            // Pas encore déployé en prod : le bloc qui dit quoi faire prend le relais.
            _amisBriberixEnLigne = false;
        }
        StateHasChanged();
    }

    /// <summary>
    /// Returns the first site friend with this Riot ID, ignoring case. It hides the add link,
    /// detects duplicates in AjouterParRiotId, and gives InviterAmi a second way to find a site
    /// member.
    /// </summary>
    AmiBriberix? AmiBriberix(string riotId)
        => _amisBriberix.FirstOrDefault(f => string.Equals(f.RiotId, riotId, StringComparison.OrdinalIgnoreCase));

    /// <summary>
    /// Opens the add window for a Riot ID with a fresh form: empty note, Qc off, the given source.
    /// The preselected list is the current tab's list, or 0 (none) on Tous.
    /// </summary>
    void OuvrirAjout(string riotId, string source) { _ajout = riotId; _noteAmi = ""; _sourceAjout = source; _qcAmi = false; _listeAjout = _liste ?? 0; }

    // Le même ajout que depuis l'aperçu, à partir d'un Riot ID saisi.
    void AjouterParRiotId()
    {
        // Trims the typed ID, so " Nom#TAG " becomes "Nom#TAG". If that friend already exists
        // (matched ignoring case), Info shows the spelling already stored. Otherwise the add
        // window opens with source "manuel".
        var riotId = _riotIdManuel.Trim();
        if (AmiBriberix(riotId) is not null) { Info = T.F("{0} est déjà dans tes amis.", AmiBriberix(riotId)!.RiotId); return; }
        OuvrirAjout(riotId, "manuel");
    }

    /// <summary>
    /// True once the site friend list has loaded; false at start and after an ApiErreur.
    /// </summary>
    bool _amisBriberixEnLigne;
    /// <summary>
    /// Timer started in OnInitializedAsync to call LireAmis; disposed in Dispose.
    /// </summary>
    System.Threading.Timer? _minuterieAmis;
    /// <summary>
    /// Riot ID being added; a non-null value means the add window is open.
    /// </summary>
    string? _ajout;
    bool _qcAmi;
    /// <summary>
    /// List chosen in the add window; 0 means none.
    /// </summary>
    long _listeAjout;
    /// <summary>
    /// Lists from the server, together with their Max; null before loading and after an error.
    /// </summary>
    MesListes? _listes;
    /// <summary>
    /// Id of the chosen list tab; null for Tous.
    /// </summary>
    long? _liste;
    /// <summary>
    /// Open flag of the list window; _listeEditee below is the list being renamed, null when
    /// creating.
    /// </summary>
    bool _edition;
    ListeAmis? _listeEditee;

    // L'invitation dans le salon passe d'abord par la garde, puis part du client.
    Task InviterAmi(AmiLol a) => Agir(async () =>
    {
        // Looks for the friend's site account, first in _membres, then through the site friend
        // entry. The guard then receives that account's username, or the Riot ID when no account
        // is known.
        var coloc = Membre(a) ?? AmiBriberix(a.RiotId)?.Membre;
        var refus = await Garde.RefusAsync(coloc?.NomUtilisateur ?? a.RiotId, a.RiotId);
        // A refusal from the guard is thrown as an ApiErreur with its text, so the client is never
        // called.
        if (refus is not null) throw new ApiErreur(0, "pas_d_invitation", refus);
        // Invites a single target built from Puuid and Riot ID. The not-found list is ignored
        // here.
        var (nb, _, echec) = await Lcu.InviterAsync([ActionsLcu.Cible(a.Puuid, a.RiotId)]);
        // Either a failure message or zero invitations counts as an error; the fallback text names
        // the friend.
        if (echec is not null || nb == 0) throw new ApiErreur(0, "lcu", echec ?? T.F("Le client ne trouve pas {0}.", a.RiotId));
        Info = T.F("{0} est invité dans ton salon.", a.RiotId);
    });
    /// <summary>
    /// Friend targeted by the sign-up window; a non-null value keeps the window open.
    /// </summary>
    AmiLol? _invitation;

    /// <summary>
    /// Status text: "disponible" is shown as is and "hors-ligne" goes through T.X. Any other state
    /// shows Detail, or the raw state when Detail is null; Etat "en-partie" with no Detail shows
    /// "en-partie".
    /// </summary>
    static string EtatAmi(AmiLol a) => a.Etat switch { "disponible" => "disponible", "hors-ligne" => T.X("hors ligne"), _ => a.Detail ?? a.Etat };

    // L'ami qui est un membre du site : les liens BRIBERIX et Discord de l'aperçu partent de là.
    JoueurResume? Membre(AmiLol a)
        => _membres.GetValueOrDefault(a.RiotId);

    // ─────────────────── Les actions ───────────────────

    Task Executer(Func<Task<ActionsLcu.Resultat>> action)
        => Agir(async () => { var r = await action(); if (!r.Ok) throw new ApiErreur(0, "lcu", r.Message); });

    /// <summary>
    /// Executer runs a client call inside Agir and turns a Resultat with Ok false into an ApiErreur
    /// carrying its Message. Repondre uses it to accept or refuse the invitation by Id.
    /// </summary>
    Task Repondre(InvitationLol i, bool accepter) => Executer(() => accepter ? Lcu.AccepterInvitationAsync(i.Id) : Lcu.RefuserInvitationAsync(i.Id));

    /// <summary>
    /// Opens a lobby in the given queue id; the buttons pass the ids from Files.
    /// </summary>
    Task Ouvrir(int file) => Executer(() => Lcu.OuvrirSalonAsync(file));

    /// <summary>
    /// Name and password are trimmed before the custom game request.
    /// </summary>
    Task OuvrirPersonnalisee() => Executer(() => Lcu.OuvrirPartiePersonnaliseeAsync(_nomPartie.Trim(), _motDePasse.Trim()));

    /// <summary>
    /// QuitterLobbyAsync is passed as a method group, as the Resultat-returning action.
    /// </summary>
    Task Quitter() => Executer(Lcu.QuitterLobbyAsync);

    /// <summary>
    /// A checkbox change carries a bool. True adds the ID and anything else removes it; adding an
    /// existing ID or removing a missing one has no effect.
    /// </summary>
    void Choisir(string riotId, ChangeEventArgs e)
    {
        if (e.Value is true) _choisis.Add(riotId); else _choisis.Remove(riotId);
    }

    /// <summary>
    /// Sends every ticked Riot ID to the client in one call. A failure text aborts the whole
    /// action. IDs the client could not find are shown under their team name when Coequipier finds
    /// one, and raw otherwise.
    /// </summary>
    Task Convoquer() => Agir(async () =>
    {
        var (nb, introuvables, echec) = await Lcu.InviterAsync(_choisis);
        if (echec is not null) throw new ApiErreur(0, "lcu", echec);
        var angles = introuvables.Select(p => Coequipier(p)?.Nom ?? p).ToList();
        // Zero invitations sent is an error. If some IDs were not found, their names are listed;
        // otherwise a generic text is shown.
        if (nb == 0) throw new ApiErreur(0, "lcu", angles.Count > 0
            ? T.F("Le client ne trouve pas {0} (compte d'un autre serveur ?).", string.Join(", ", angles))
            : T.X("Aucune invitation envoyée."));
        // Example: 3 ticked, nb 2, and one not found whose team name is N give "2 convocation(s)
        // envoyée(s). Introuvable(s) : N."
        Info = T.F("{0} convocation(s) envoyée(s).", nb) + (angles.Count > 0 ? " " + T.F("Introuvable(s) : {0}.", string.Join(", ", angles)) : "");
        // Cleared only on success; each throw above leaves the choice in place.
        _choisis.Clear();
    });
    /// <summary>
    /// Unsubscribes from the watcher and stops the friend timer before the base disposal.
    /// </summary>
    public override void Dispose()
    {
        Surveillant.Change -= SurLol;
        _minuterieAmis?.Dispose();
        base.Dispose();
    }

    protected override async Task OnInitializedAsync()
    {
        // Reads the current snapshot before subscribing, so the first render has the latest known
        // state.
        _lol = Surveillant.Etat;
        Surveillant.Change += SurLol;
        // The timer fires at once (due time 0) and then every 20000 ms, that is 20 seconds. Each
        // tick posts LireAmis through InvokeAsync and discards the returned task.
        _minuterieAmis = new System.Threading.Timer(_ => _ = InvokeAsync(LireAmis), null, 0, 20000);
        // Members and site friends load in the background without holding up initialization, and
        // each re-renders on its own when it finishes.
        _ = InvokeAsync(LireMembres);
        _ = InvokeAsync(LireAmisBriberix);
        // Dd.ChargerAsync is awaited before the base initialization runs.
        await Dd.ChargerAsync();
        await base.OnInitializedAsync();
    }

    /// <summary>
    /// Picks the user's team: the first active membership, otherwise the first one. No membership
    /// leaves _equipe null.
    /// </summary>
    protected override async Task ChargerAsync()
    {
        var equipes = await Api.MesEquipesAsync();
        var principale = equipes.FirstOrDefault(m => m.Active) ?? equipes.FirstOrDefault();
        // Fetches the full team detail, members included, for the chosen team's Id.
        _equipe = principale is null ? null : await Api.GestionEquipeAsync(principale.Equipe.Id);
        // A team tagged ABC makes the custom game name "Scrim ABC"; without a team, the default
        // "Scrim" stays.
        if (_equipe is not null) _nomPartie = "Scrim " + _equipe.Equipe.Tag;
    }

    void SurLol(EtatLol etat)
    {
        // Stores the new snapshot, then posts StateHasChanged through InvokeAsync so the render
        // runs on the component's dispatcher whatever thread raised Change.
        _lol = etat;
        _ = InvokeAsync(StateHasChanged);
    }

    /// <summary>
    /// Lobby capacity by queue id: 420 and 1700 give 2, every other id gives 5 (440, for example).
    /// Used only by the free-slot loop.
    /// </summary>
    static int TaillePour(int file) => file switch { 420 => 2, 1700 => 2, _ => 5 };

    /// <summary>
    /// A null Poste1 means nothing chosen yet. Otherwise it shows Poste1 alone, or Poste1 and
    /// Poste2 joined with " · ".
    /// </summary>
    string Postes(MembreLobby m) => m.Poste1 is null
        ? T.X("Postes pas encore choisis")
        : TexteParties.Poste(m.Poste1) + (m.Poste2 is null ? "" : " · " + TexteParties.Poste(m.Poste2));

    /// <summary>
    /// Returns the team player with this Riot ID, ignoring case. Convoquer uses it to name IDs the
    /// client could not find.
    /// </summary>
    JoueurResume? Coequipier(string riotId) => _equipe?.Membres.FirstOrDefault(m => string.Equals(m.Joueur.Riot?.RiotId, riotId, StringComparison.OrdinalIgnoreCase))?.Joueur;

    // Le même compte, client et site pouvant ne pas écrire le Riot ID pareil.
    static bool MemeCompte(MembreLobby x, RiotResume r)
        => x.RiotId is not null && string.Equals(x.RiotId, r.RiotId, StringComparison.OrdinalIgnoreCase);

    /// <summary>
    /// Maps a lobby member to a team player through MemeCompte, which ignores case and never
    /// matches a lobby member whose Riot ID is null.
    /// </summary>
    JoueurResume? Coequipier(MembreLobby x)
        => _equipe?.Membres.FirstOrDefault(m => m.Joueur.Riot is { } r && MemeCompte(x, r))?.Joueur;

    /// <summary>
    /// Team members to convoke: those with a non-empty Riot ID, other than the user (by Moi?.Id),
    /// who match no lobby member through MemeCompte. Returns an empty sequence when there is no
    /// team.
    /// </summary>
    IEnumerable<Membre> Absents(LobbyLol lobby)
        => _equipe?.Membres.Where(m => m.Joueur.Riot is { RiotId.Length: > 0 } r
            && m.Joueur.Id != Moi?.Id
            && lobby.Membres.All(x => !MemeCompte(x, r))) ?? [];
}
