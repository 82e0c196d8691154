/*
 * Renders the private messaging page as one of four screens: a "not ready yet" notice, the key
 * creation form, the unlock form, or the full messenger. BuildRenderTree chooses the screen from
 * the loaded MaMessagerie, the _oubli flag and whether the injected CoffreMessagerie is unlocked.
 * ChargerAsync fetches the account's messaging data, tries to unlock from a copy kept on the
 * device, then loads the conversation list and possibly one thread. Every thread load passes the
 * server's encrypted messages through Dechiffrer into Lu records, which the render code reads.
 * OnInitialized subscribes to Coffre.Arrives and Dispose unsubscribes, so pushed messages are
 * merged into the open thread while the page is alive.
 */
using garnevan.sydario.com.Components.Grimoire;
using garnevan.sydario.com.Services;
using garnevan.sydario.com.Services.Api;
using garnevan.sydario.com.Services.Messagerie;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;

namespace garnevan.sydario.com.Components.Pages;

/// <summary>
///     La messagerie privée : des messages chiffrés de bout en bout entre deux membres.
/// </summary>
/// <remarks>
///     Le chiffrement vit dans <see cref="CoffreMessagerie"/>, et il se fait sur cet
///     appareil. Le serveur ne transporte que des colis qu'il ne sait pas lire.
/// </remarks>
[Route("/messages")]
public class Messages : PageGrimoire
{
    /// <summary>
    ///     Les clés de chaque conversation déjà rencontrées : un changement de clé
    ///     (réinstallation) fait apparaître le code de sécurité.
    /// </summary>
    private static readonly Dictionary<(long, long), string> ClesVues = new();

    /// <summary>
    /// _phrase and _phrase2 back every passphrase form: activation, unlock and change-phrase. Each
    /// action that finishes, or each switch to forgot mode, clears them explicitly. _phrase2 is the
    /// confirmation copy and must equal _phrase before a key is created or re-protected.
    /// </summary>
    private string _phrase = "";
    private string _phrase2 = "";
    /// <summary>
    /// Text of the member search box, read and trimmed by Chercher. It is bound on change rather
    /// than on each keystroke.
    /// </summary>
    private string _recherche = "";
    /// <summary>
    /// Draft of the message being written. It is bound on input so the send button's disabled state
    /// follows every keystroke, and Envoyer clears it only after a successful send.
    /// </summary>
    private string _texte = "";
    /// <summary>
    /// Optional reason typed for a report. It is trimmed when sent and reset once the report goes
    /// through.
    /// </summary>
    private string _raison = "";

    /// <summary>
    /// The account's messaging data from Api.MaMessagerieAsync. While it is null and _bientot is
    /// false, BuildRenderTree draws nothing below the banner.
    /// </summary>
    private MaMessagerie? _moi;
    /// <summary>
    /// Set when the API answers with the error code "bientot". It is reset at the start of every
    /// ChargerAsync so a later load can leave that screen.
    /// </summary>
    private bool _bientot;
    /// <summary>
    /// Forgot-phrase mode. It forces the activation form even when keys exist, and it makes Activer
    /// report a replaced key instead of a first activation.
    /// </summary>
    private bool _oubli;
    /// <summary>
    /// Value of the "keep unlocked on this device" checkbox. It is passed to Coffre.Deverrouiller
    /// and Coffre.ActiverAsync.
    /// </summary>
    private bool _garder;
    /// <summary>
    /// True while a key is being derived or checked. It disables the submit buttons and swaps their
    /// labels, and it is cleared in finally blocks so a failure never leaves the forms stuck.
    /// </summary>
    private bool _calcul;

    /// <summary>
    /// Conversation list last returned by Api.ConversationsAsync. Verrouiller empties it.
    /// </summary>
    private IReadOnlyList<ConversationMessagerie> _conversations = [];
    /// <summary>
    /// Member search results. Null hides the search panel entirely; an empty list shows the panel
    /// with the "no member found" line.
    /// </summary>
    private IReadOnlyList<MembreMessagerie>? _trouves;
    /// <summary>
    /// The open thread, including both parties' keys and whether writing is allowed. Null shows the
    /// placeholder in place of a conversation.
    /// </summary>
    private FilMessages? _fil;
    /// <summary>
    /// Decrypted messages of the open thread, in ascending order. Index 0 is the oldest loaded
    /// message and serves as the paging cursor for LirePlusAnciens. Older pages are inserted at the
    /// front and pushed arrivals are appended sorted by Id.
    /// </summary>
    private List<Lu> _messages = [];
    /// <summary>
    /// True when the last page fetched held 50 or more messages. In that case older ones may exist,
    /// and the "older messages" button is shown.
    /// </summary>
    private bool _plusAnciens;
    /// <summary>
    /// Set once the other member's key is seen to differ from the one remembered for this pair.
    /// LireFil only ORs into it, so it stays set until Ouvrir resets it for a new thread.
    /// </summary>
    private bool _cleChangee;
    /// <summary>
    /// First click of the two-step conversation deletion. Ouvrir clears it, so the confirmation
    /// never carries over to another thread.
    /// </summary>
    private bool _confirmerSuppression;
    /// <summary>
    /// Message whose report panel is open. Only messages from the other member with readable text
    /// can be chosen.
    /// </summary>
    private Lu? _aSignaler;
    /// <summary>
    /// Reference to the scrolling message container, captured during render and passed to the
    /// scroll script.
    /// </summary>
    private ElementReference _zoneMessages;
    /// <summary>
    /// Request to scroll the message area to the bottom after the next render. OnAfterRenderAsync
    /// consumes it.
    /// </summary>
    private bool _defiler;
    /// <summary>
    /// Makes sure the "avec" query parameter is acted on only by the first load that reaches the
    /// unlocked state.
    /// </summary>
    private bool _avecLu;

    /// <summary>Un message avec son texte, déchiffré sur cet appareil — ou <c>null</c>.</summary>
    private sealed record Lu(MessageChiffre Message, string? Texte);

    /// <summary>
    /// Used only to call the scroll script after rendering.
    /// </summary>
    [Inject] private IJSRuntime Js { get; set; } = default!;
    /// <summary>
    /// Holds the keys and does all encryption and decryption. This page drives it through unlock,
    /// lock, activation and phrase changes, and reads its Deverrouillee and PeutLire state while
    /// rendering.
    /// </summary>
    [Inject] private CoffreMessagerie Coffre { get; set; } = default!;

    #region Affichage

    /// <inheritdoc />
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Sequence numbers are fixed literals tied to each source position so that Blazor's diff
        // can match frames between renders. The helper methods open a region so their own
        // numbering can restart at 0 without clashing with these.
        builder.OpenComponent<PageTitle>(0);
        builder.AddAttribute(1, "ChildContent", (RenderFragment)(titre => titre.AddContent(2, T.X("Messages privés"))));
        builder.CloseComponent();

        builder.OpenElement(3, "div");
        builder.AddAttribute(4, "class", "ecran");

        builder.OpenComponent<EnTete>(5);
        builder.AddComponentParameter(6, "Rubrique", "Epistulae");
        builder.AddComponentParameter(7, "Titre", T.X("Messages privés"));
        builder.AddComponentParameter(8, "SousTitre", T.X("Chiffrés de bout en bout : seuls toi et la personne à qui tu écris pouvez les lire."));
        builder.AddAttribute(9, "ChildContent", (RenderFragment)(entete =>
        {
            // The lock button exists only while the vault is unlocked; otherwise the header keeps
            // no child content.
            if (!Coffre.Deverrouillee)
            {
                return;
            }

            entete.OpenElement(10, "button");
            entete.AddAttribute(11, "class", "bouton-plume");
            entete.AddAttribute(12, "type", "button");
            entete.AddAttribute(13, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Verrouiller));
            entete.AddMarkupContent(14, "🔒 ");
            entete.AddContent(15, T.X("Verrouiller"));
            entete.CloseElement();
        }));
        builder.CloseComponent();

        builder.OpenComponent<Bandeau>(16);
        builder.AddComponentParameter(17, "Erreur", Erreur);
        builder.AddComponentParameter(18, "Info", Info);
        builder.CloseComponent();

        // The order of the branches matters. The loading state wins, then the server notice, then
        // activation, then unlock. Activation is shown when the account has no key or _oubli is
        // set, even if the vault is unlocked. For example, a first visit with Cles.Count of 0
        // lands on activation, and an account with keys but a locked vault lands on unlock.
        if (Charge)
        {
            builder.OpenComponent<Chargement>(19);
            builder.CloseComponent();
        }
        else if (_bientot)
        {
            builder.OpenElement(20, "section");
            builder.AddAttribute(21, "class", "cadre");
            builder.OpenElement(22, "p");
            builder.AddAttribute(23, "class", "vide-grand");
            builder.AddContent(24, T.X("Bientôt : la messagerie privée arrive sur le serveur."));
            builder.CloseElement();
            builder.CloseElement();
        }
        else if ((_moi is not null && _moi.Cles.Count == 0) || _oubli)
        {
            // A region isolates the helper's sequence numbers from the ones used in this method.
            builder.OpenRegion(25);
            AfficherActivation(builder);
            builder.CloseRegion();
        }
        else if (_moi is not null && !Coffre.Deverrouillee)
        {
            builder.OpenRegion(26);
            AfficherDeverrouillage(builder, _moi);
            builder.CloseRegion();
        }
        else if (_moi is not null)
        {
            builder.OpenRegion(27);
            AfficherMessagerie(builder, _moi);
            builder.CloseRegion();
        }

        builder.CloseElement();
    }

    /// <summary>Le formulaire qui crée la clé (première fois, ou phrase oubliée).</summary>
    private void AfficherActivation(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "section");
        builder.AddAttribute(1, "class", "cadre messagerie-cle");

        builder.OpenElement(2, "h2");
        builder.AddAttribute(3, "class", "titre");
        builder.AddContent(4, _oubli ? T.X("Nouvelle phrase secrète") : T.X("Activer ma messagerie"));
        builder.CloseElement();

        // The warning about losing all previous messages only makes sense when an existing key is
        // being replaced.
        if (_oubli)
        {
            builder.OpenElement(5, "p");
            builder.AddAttribute(6, "class", "texte-sang");
            builder.OpenElement(7, "strong");
            builder.AddContent(8, T.X("Attention :"));
            builder.CloseElement();
            builder.AddContent(9, " ");
            builder.AddContent(10, T.X("une nouvelle clé rend tous tes anciens messages illisibles, pour toi comme pour les autres. Personne ne peut les récupérer, pas même l'administration."));
            builder.CloseElement();
        }

        builder.OpenElement(11, "p");
        builder.AddContent(12, T.X("Choisis une phrase secrète. Elle protège ta clé : sans elle, personne (ni le site, ni l'administration) ne peut lire tes messages."));
        builder.CloseElement();

        builder.OpenElement(13, "p");
        builder.AddAttribute(14, "class", "sous-texte");
        builder.AddContent(15, T.X("Si tu l'oublies, tes messages deviennent illisibles pour toujours. Note-la dans un endroit sûr. Au moins 8 caractères ; une petite phrase est plus sûre qu'un mot."));
        builder.CloseElement();

        builder.OpenElement(16, "form");
        builder.AddAttribute(17, "class", "formulaire");
        builder.AddAttribute(18, "onsubmit", EventCallback.Factory.Create<EventArgs>(this, Activer));
        builder.AddEventPreventDefaultAttribute(19, "onsubmit", true);

        ChampPhrase(builder, 20, T.X("Phrase secrète"), "new-password", _phrase, v => _phrase = v);
        ChampPhrase(builder, 21, T.X("La même, encore une fois"), "new-password", _phrase2, v => _phrase2 = v);
        CaseGarder(builder, 22);

        // The mismatch warning waits until something has been typed in the confirmation field, so
        // it does not appear while only the first field is filled.
        if (_phrase2.Length > 0 && _phrase != _phrase2)
        {
            builder.OpenElement(23, "p");
            builder.AddAttribute(24, "class", "texte-sang");
            builder.AddContent(25, T.X("Les deux phrases ne sont pas pareilles."));
            builder.CloseElement();
        }

        builder.OpenElement(26, "div");
        builder.AddAttribute(27, "class", "ligne-actions");

        builder.OpenElement(28, "button");
        builder.AddAttribute(29, "class", "bouton");
        builder.AddAttribute(30, "type", "submit");
        // Applies the same rule that Activer checks again on submit: at least 8 characters and
        // both copies equal. With "abcdefgh" twice the button is enabled; with "abcdefg" twice it
        // stays disabled.
        builder.AddAttribute(31, "disabled", Occupe || _calcul || _phrase.Length < 8 || _phrase != _phrase2);
        builder.AddContent(32, _calcul ? T.X("Préparation de la clé…")
                             : _oubli ? T.X("Créer ma nouvelle clé")
                             : T.X("Activer"));
        builder.CloseElement();

        if (_oubli)
        {
            builder.OpenElement(33, "button");
            builder.AddAttribute(34, "class", "bouton-plume");
            builder.AddAttribute(35, "type", "button");
            // Cancel only clears _oubli. Which screen follows then depends on the account's keys
            // and the vault state, as decided in BuildRenderTree.
            builder.AddAttribute(36, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => _oubli = false));
            builder.AddContent(37, T.X("Annuler"));
            builder.CloseElement();
        }

        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
    }

    /// <summary>Le formulaire qui demande la phrase pour ouvrir la clé.</summary>
    private void AfficherDeverrouillage(RenderTreeBuilder builder, MaMessagerie moi)
    {
        builder.OpenElement(0, "section");
        builder.AddAttribute(1, "class", "cadre messagerie-cle");

        builder.OpenElement(2, "h2");
        builder.AddAttribute(3, "class", "titre");
        builder.AddContent(4, T.X("Déverrouiller mes messages"));
        builder.CloseElement();

        // The unread count comes from the account data, so it can be shown before any key is
        // opened.
        if (moi.NonLus > 0)
        {
            builder.OpenElement(5, "p");
            builder.AddContent(6, T.F("{0} message(s) non lu(s) t'attendent.", moi.NonLus));
            builder.CloseElement();
        }

        builder.OpenElement(7, "form");
        builder.AddAttribute(8, "class", "formulaire");
        builder.AddAttribute(9, "onsubmit", EventCallback.Factory.Create<EventArgs>(this, Deverrouiller));
        builder.AddEventPreventDefaultAttribute(10, "onsubmit", true);

        ChampPhrase(builder, 11, T.X("Phrase secrète"), "current-password", _phrase, v => _phrase = v);
        CaseGarder(builder, 12);

        builder.OpenElement(13, "div");
        builder.AddAttribute(14, "class", "ligne-actions");

        builder.OpenElement(15, "button");
        builder.AddAttribute(16, "class", "bouton");
        builder.AddAttribute(17, "type", "submit");
        // Unlocking accepts any non-empty phrase. The 8-character minimum applies only when a
        // phrase is created or changed.
        builder.AddAttribute(18, "disabled", Occupe || _calcul || _phrase.Length == 0);
        builder.AddContent(19, _calcul ? T.X("Vérification…") : T.X("Déverrouiller"));
        builder.CloseElement();

        builder.OpenElement(20, "button");
        builder.AddAttribute(21, "class", "lien-plume");
        builder.AddAttribute(22, "type", "button");
        // Switches this screen to the activation form in forgot mode.
        builder.AddAttribute(23, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OublierPhrase));
        builder.AddContent(24, T.X("J'ai oublié ma phrase"));
        builder.CloseElement();

        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
    }

    /// <summary>La liste des conversations, les réglages, et la conversation ouverte.</summary>
    private void AfficherMessagerie(RenderTreeBuilder builder, MaMessagerie moi)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "messagerie");

        builder.OpenElement(2, "aside");
        builder.AddAttribute(3, "class", "cadre messagerie-liste");

        // Recherche d'un membre
        builder.OpenElement(4, "form");
        builder.AddAttribute(5, "class", "formulaire");
        builder.AddAttribute(6, "onsubmit", EventCallback.Factory.Create<EventArgs>(this, Chercher));
        builder.AddEventPreventDefaultAttribute(7, "onsubmit", true);
        builder.OpenElement(8, "label");
        builder.AddAttribute(9, "class", "champ");
        builder.OpenElement(10, "span");
        builder.AddContent(11, T.X("Écrire à… (nom, Riot ID ou matricule)"));
        builder.CloseElement();
        builder.OpenElement(12, "input");
        builder.AddAttribute(13, "maxlength", "60");
        builder.AddAttribute(14, "placeholder", T.X("Rechercher un membre"));
        builder.AddAttribute(15, "value", BindConverter.FormatValue(_recherche));
        // The search text is stored when the field fires change, not on each key. Submitting the
        // form runs Chercher on the stored text.
        builder.AddAttribute(16, "onchange", EventCallback.Factory.CreateBinder(this, v => _recherche = v, _recherche));
        builder.SetUpdatesAttributeName("value");
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();

        // The panel appears only after a search has stored a list. The "close" button sets it back
        // to null.
        if (_trouves is { } trouves)
        {
            if (trouves.Count == 0)
            {
                builder.OpenElement(17, "p");
                builder.AddAttribute(18, "class", "vide");
                builder.AddContent(19, T.X("Aucun membre trouvé."));
                builder.CloseElement();
            }

            builder.OpenElement(20, "ul");
            builder.AddAttribute(21, "class", "liste");

            foreach (MembreMessagerie t in trouves)
            {
                builder.OpenElement(22, "li");
                builder.OpenElement(23, "button");
                builder.AddAttribute(24, "type", "button");
                builder.AddAttribute(25, "class", "messagerie-personne");
                // A C# foreach declares a fresh variable for each pass, so each button's closure
                // opens its own member.
                builder.AddAttribute(26, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Ouvrir(t)));

                builder.OpenComponent<Avatar>(27);
                builder.AddComponentParameter(28, "Url", Image(t.Avatar));
                builder.AddComponentParameter(29, "Nom", t.Affiche ?? t.Nom);
                builder.CloseComponent();

                builder.OpenElement(30, "span");
                builder.AddAttribute(31, "class", "liste-corps");
                builder.OpenElement(32, "strong");
                builder.AddContent(33, t.Affiche ?? t.Nom);
                builder.CloseElement();

                // The hint is shown only when the member's Messagerie flag is false. The member
                // can still be opened, and the thread screen then explains that they cannot be
                // written to yet.
                if (t.Messagerie == false)
                {
                    builder.OpenElement(34, "small");
                    builder.AddAttribute(35, "class", "sous-texte");
                    builder.AddContent(36, T.X("messagerie pas activée"));
                    builder.CloseElement();
                }

                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
            }

            builder.CloseElement();

            builder.OpenElement(37, "button");
            builder.AddAttribute(38, "class", "lien-plume");
            builder.AddAttribute(39, "type", "button");
            builder.AddAttribute(40, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () =>
            {
                _trouves = null;
                _recherche = "";
            }));
            builder.AddContent(41, T.X("Fermer la recherche"));
            builder.CloseElement();
        }

        // Conversations
        builder.OpenElement(42, "h2");
        builder.AddAttribute(43, "class", "sous-titre");
        builder.AddContent(44, T.X("Conversations"));
        builder.CloseElement();

        if (_conversations.Count == 0)
        {
            builder.OpenElement(45, "p");
            builder.AddAttribute(46, "class", "vide");
            builder.AddContent(47, T.X("Aucune conversation pour l'instant."));
            builder.CloseElement();
        }

        builder.OpenElement(48, "ul");
        builder.AddAttribute(49, "class", "liste");

        foreach (ConversationMessagerie c in _conversations)
        {
            builder.OpenElement(50, "li");
            // Highlights the entry whose member matches the open thread. When no thread is open,
            // the null comparison leaves every entry plain.
            builder.AddAttribute(51, "class", c.Avec.Id == _fil?.Avec.Id ? "actif" : "");

            builder.OpenElement(52, "button");
            builder.AddAttribute(53, "type", "button");
            builder.AddAttribute(54, "class", "messagerie-personne");
            builder.AddAttribute(55, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Ouvrir(c.Avec)));

            builder.OpenComponent<Avatar>(56);
            builder.AddComponentParameter(57, "Url", Image(c.Avec.Avatar));
            builder.AddComponentParameter(58, "Nom", c.Avec.Affiche ?? c.Avec.Nom);
            builder.CloseComponent();

            builder.OpenElement(59, "span");
            builder.AddAttribute(60, "class", "liste-corps");
            builder.OpenElement(61, "strong");
            builder.AddContent(62, c.Avec.Affiche ?? c.Avec.Nom);
            builder.CloseElement();
            builder.OpenElement(63, "small");
            builder.AddAttribute(64, "class", "sous-texte");
            // The date of the last message goes through Quand. A conversation without one shows an
            // empty date.
            builder.AddContent(65, c.Dernier is { } dernier ? Quand(dernier) : "");
            builder.AddContent(66, c.Bloque ? " · " + T.X("bloqué") : "");
            builder.CloseElement();
            builder.CloseElement();

            if (c.NonLus > 0)
            {
                builder.OpenElement(67, "span");
                builder.AddAttribute(68, "class", "compteur");
                builder.AddContent(69, c.NonLus);
                builder.CloseElement();
            }

            builder.CloseElement();
            builder.CloseElement();
        }

        builder.CloseElement();

        // Réglages
        builder.OpenElement(70, "details");
        builder.AddAttribute(71, "class", "plus-options");
        builder.OpenElement(72, "summary");
        builder.AddContent(73, T.X("Réglages"));
        builder.CloseElement();

        builder.OpenElement(74, "label");
        builder.AddAttribute(75, "class", "champ");
        builder.OpenElement(76, "span");
        builder.AddContent(77, T.X("Qui peut m'écrire ?"));
        builder.CloseElement();
        builder.OpenElement(78, "select");
        // Falls back to "tous" when the account has no stored setting, so the select still matches
        // one of the options.
        builder.AddAttribute(79, "value", moi.Qui ?? "tous");
        builder.AddAttribute(80, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, ChangerQui));

        // When the server sends no list of choices, the three values known to NomQui are offered.
        foreach (string q in moi.ChoixQui ?? ["tous", "connus", "personne"])
        {
            builder.OpenElement(81, "option");
            builder.AddAttribute(82, "value", q);
            builder.AddContent(83, NomQui(q));
            builder.CloseElement();
        }

        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(84, "p");
        builder.AddAttribute(85, "class", "sous-texte");
        builder.AddContent(86, T.X("« Les gens que je connais » : même équipe, même organisation, ou qui m'ont déjà écrit."));
        builder.CloseElement();

        builder.OpenElement(87, "h3");
        builder.AddAttribute(88, "class", "sous-titre");
        builder.AddContent(89, T.X("Changer de phrase secrète"));
        builder.CloseElement();

        builder.OpenElement(90, "form");
        builder.AddAttribute(91, "class", "formulaire");
        builder.AddAttribute(92, "onsubmit", EventCallback.Factory.Create<EventArgs>(this, ChangerPhrase));
        builder.AddEventPreventDefaultAttribute(93, "onsubmit", true);
        // Reuses _phrase and _phrase2. The activation form is never drawn on the same screen, so
        // the fields are never shared by two visible forms at once.
        ChampPhrase(builder, 94, T.X("Nouvelle phrase"), "new-password", _phrase, v => _phrase = v);
        ChampPhrase(builder, 95, T.X("La même, encore une fois"), "new-password", _phrase2, v => _phrase2 = v);
        builder.OpenElement(96, "button");
        builder.AddAttribute(97, "class", "bouton-plume");
        builder.AddAttribute(98, "type", "submit");
        builder.AddAttribute(99, "disabled", Occupe || _calcul || _phrase.Length < 8 || _phrase != _phrase2);
        builder.AddContent(100, T.X("Changer de phrase"));
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(101, "p");
        builder.AddAttribute(102, "class", "sous-texte");
        // Tells whether the vault reports a copy kept on this device. The lock button's info
        // message says that this copy is erased.
        builder.AddContent(103, Coffre.GardeeSurCetAppareil
            ? T.X("Déverrouillée sur cet appareil. « Verrouiller » efface cette copie.")
            : T.X("Pas gardée sur cet appareil : la phrase sera redemandée au prochain démarrage."));
        builder.CloseElement();

        builder.CloseElement();
        builder.CloseElement();

        // La conversation ouverte
        builder.OpenElement(104, "section");
        builder.AddAttribute(105, "class", "cadre messagerie-fil");

        if (_fil is { } fil)
        {
            builder.OpenRegion(106);
            AfficherFil(builder, fil);
            builder.CloseRegion();
        }
        else
        {
            builder.OpenElement(107, "p");
            builder.AddAttribute(108, "class", "vide-grand");
            builder.AddContent(109, T.X("Choisis une conversation, ou cherche un membre pour lui écrire."));
            builder.CloseElement();
        }

        builder.CloseElement();
        builder.CloseElement();
    }

    /// <summary>L'en-tête, les messages et la zone d'écriture d'une conversation.</summary>
    private void AfficherFil(RenderTreeBuilder builder, FilMessages fil)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "messagerie-entete");

        builder.OpenComponent<Avatar>(2);
        builder.AddComponentParameter(3, "Url", Image(fil.Avec.Avatar));
        builder.AddComponentParameter(4, "Nom", fil.Avec.Affiche ?? fil.Avec.Nom);
        builder.CloseComponent();

        builder.OpenElement(5, "div");
        builder.AddAttribute(6, "class", "liste-corps");
        builder.OpenElement(7, "strong");
        builder.AddContent(8, fil.Avec.Affiche ?? fil.Avec.Nom);
        builder.CloseElement();
        builder.OpenElement(9, "a");
        builder.AddAttribute(10, "class", "lien-plume");
        // The profile link is built from Nom, not from the display name, since the display name
        // can differ.
        builder.AddAttribute(11, "href", "joueurs/" + fil.Avec.Nom);
        builder.AddContent(12, T.X("Voir son profil"));
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(13, "div");
        builder.AddAttribute(14, "class", "ligne-actions");
        builder.OpenElement(15, "button");
        builder.AddAttribute(16, "class", "bouton-plume");
        builder.AddAttribute(17, "type", "button");
        builder.AddAttribute(18, "disabled", Occupe);
        // One button toggles the block state: it sends the opposite of the current Bloque value.
        builder.AddAttribute(19, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Bloquer(!fil.Bloque)));
        builder.AddContent(20, fil.Bloque ? T.X("Débloquer") : T.X("Bloquer"));
        builder.CloseElement();
        builder.OpenElement(21, "button");
        builder.AddAttribute(22, "class", "bouton-plume danger");
        builder.AddAttribute(23, "type", "button");
        builder.AddAttribute(24, "disabled", Occupe);
        builder.AddAttribute(25, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, SupprimerConversation));
        // The label changes after the first click to ask for confirmation; SupprimerConversation
        // acts only on the second click.
        builder.AddContent(26, _confirmerSuppression ? T.X("Oui, effacer de mon côté") : T.X("Effacer la conversation"));
        builder.CloseElement();
        builder.CloseElement();

        builder.CloseElement();

        // Raised either by LireFil's key check or by a send refused because the keys changed.
        if (_cleChangee)
        {
            builder.OpenElement(27, "p");
            builder.AddAttribute(28, "class", "texte-sang");
            builder.AddMarkupContent(29, "⚠ ");
            builder.AddContent(30, T.X("Sa clé a changé : vérifiez le code de sécurité ensemble avant de vous écrire des choses importantes."));
            builder.CloseElement();
        }

        // The code is shown only when both parties' keys are known. It is computed from own key
        // then theirs, so each side must compare what their own screen shows.
        if (fil.Cle is { } sienne && fil.MaCle is { } mienne)
        {
            builder.OpenElement(31, "details");
            builder.AddAttribute(32, "class", "plus-options");
            builder.OpenElement(33, "summary");
            builder.AddContent(34, T.X("Code de sécurité"));
            builder.CloseElement();
            builder.OpenElement(35, "p");
            builder.AddAttribute(36, "class", "code-securite");
            builder.AddContent(37, ChiffreMessages.CodeSecurite(mienne.Valeur, sienne.Valeur));
            builder.CloseElement();
            builder.OpenElement(38, "p");
            builder.AddAttribute(39, "class", "sous-texte");
            builder.AddContent(40, T.X("Comparez ce code ensemble (de vive voix, sur Discord…). S'il est le même des deux côtés, personne ne s'est glissé entre vous."));
            builder.CloseElement();
            builder.CloseElement();
        }

        // Les messages
        builder.OpenElement(41, "div");
        builder.AddAttribute(42, "class", "messagerie-messages");
        // Capturing the reference on each render keeps _zoneMessages valid for the scroll call
        // made after rendering.
        builder.AddElementReferenceCapture(43, zone => _zoneMessages = zone);

        if (_plusAnciens)
        {
            builder.OpenElement(44, "button");
            builder.AddAttribute(45, "class", "lien-plume");
            builder.AddAttribute(46, "type", "button");
            builder.AddAttribute(47, "disabled", Occupe);
            builder.AddAttribute(48, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, LirePlusAnciens));
            builder.AddContent(49, T.X("Messages plus anciens"));
            builder.CloseElement();
        }

        if (_messages.Count == 0)
        {
            builder.OpenElement(50, "p");
            builder.AddAttribute(51, "class", "vide");
            builder.AddContent(52, T.X("Aucun message. Écris le premier !"));
            builder.CloseElement();
        }

        foreach (Lu m in _messages)
        {
            // A message is mine when its sender matches the signed-in member. If Moi is null,
            // every message is drawn as the other party's.
            bool mien = m.Message.De == Moi?.Id;

            builder.OpenElement(53, "div");
            builder.AddAttribute(54, "class", "message " + (mien ? "mien" : "sien"));

            // A null Texte means the vault could not decrypt this message with any key it holds
            // open.
            if (m.Texte is { } texte)
            {
                builder.OpenElement(55, "p");
                builder.AddAttribute(56, "class", "message-texte");
                builder.AddContent(57, texte);
                builder.CloseElement();
            }
            else
            {
                builder.OpenElement(58, "p");
                builder.AddAttribute(59, "class", "message-texte illisible");
                builder.AddMarkupContent(60, "🔒 ");
                builder.AddContent(61, T.X("Message illisible (clé ancienne ou oubliée)."));
                builder.CloseElement();
            }

            builder.OpenElement(62, "small");
            builder.AddAttribute(63, "class", "sous-texte");
            builder.AddContent(64, Quand(m.Message.Le));
            // The "read" mark appears only on my own messages that the server has marked with a
            // read time.
            builder.AddContent(65, mien && m.Message.Lu is not null ? " · " + T.X("lu") : "");

            builder.OpenElement(66, "button");
            builder.AddAttribute(67, "class", "lien-plume");
            builder.AddAttribute(68, "type", "button");
            builder.AddAttribute(69, "title", T.X("Effacer de mon côté"));
            // Deletion is offered on every message, readable or not. It removes the message only
            // from this account's view.
            builder.AddAttribute(70, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => SupprimerMessage(m)));
            builder.AddMarkupContent(71, "✕");
            builder.CloseElement();

            // Reporting sends the plain text, so it is offered only on the other member's messages
            // that were actually decrypted.
            if (!mien && m.Texte is not null)
            {
                builder.OpenElement(72, "button");
                builder.AddAttribute(73, "class", "lien-plume");
                builder.AddAttribute(74, "type", "button");
                builder.AddAttribute(75, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => _aSignaler = m));
                builder.AddContent(76, T.X("Signaler"));
                builder.CloseElement();
            }

            builder.CloseElement();
            builder.CloseElement();
        }

        builder.CloseElement();

        // Le signalement en cours
        if (_aSignaler is { } aSignaler)
        {
            // The panel shows the exact text that will leave the device before the member
            // confirms.
            builder.OpenElement(77, "div");
            builder.AddAttribute(78, "class", "cadre messagerie-signaler");

            builder.OpenElement(79, "p");
            builder.OpenElement(80, "strong");
            builder.AddContent(81, T.X("Signaler ce message ?"));
            builder.CloseElement();
            builder.AddContent(82, " ");
            builder.AddContent(83, T.X("Son texte (ci-dessous) sera envoyé à l'administration, en clair, pour qu'elle puisse juger. Rien d'autre de la conversation ne part."));
            builder.CloseElement();

            builder.OpenElement(84, "blockquote");
            builder.AddContent(85, aSignaler.Texte);
            builder.CloseElement();

            builder.OpenElement(86, "label");
            builder.AddAttribute(87, "class", "champ");
            builder.OpenElement(88, "span");
            builder.AddContent(89, T.X("Pourquoi ? (facultatif)"));
            builder.CloseElement();
            builder.OpenElement(90, "input");
            builder.AddAttribute(91, "maxlength", "300");
            builder.AddAttribute(92, "value", BindConverter.FormatValue(_raison));
            builder.AddAttribute(93, "onchange", EventCallback.Factory.CreateBinder(this, v => _raison = v, _raison));
            builder.SetUpdatesAttributeName("value");
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(94, "div");
            builder.AddAttribute(95, "class", "ligne-actions");
            builder.OpenElement(96, "button");
            builder.AddAttribute(97, "class", "bouton danger");
            builder.AddAttribute(98, "type", "button");
            builder.AddAttribute(99, "disabled", Occupe);
            builder.AddAttribute(100, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Signaler));
            builder.AddContent(101, T.X("Envoyer le signalement"));
            builder.CloseElement();
            builder.OpenElement(102, "button");
            builder.AddAttribute(103, "class", "bouton-plume");
            builder.AddAttribute(104, "type", "button");
            builder.AddAttribute(105, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => _aSignaler = null));
            builder.AddContent(106, T.X("Annuler"));
            builder.CloseElement();
            builder.CloseElement();

            builder.CloseElement();
        }

        // L'écriture
        if (fil.Cle is null)
        {
            // The checks run in order. First, the other member has no key. Second, the server
            // forbids writing and may give a reason. Third, my active key is still closed. Only
            // when all three pass does the compose form appear.
            builder.OpenElement(107, "p");
            builder.AddAttribute(108, "class", "vide");
            builder.AddContent(109, T.F("{0} n'a pas encore activé sa messagerie.", (object)(fil.Avec.Affiche ?? fil.Avec.Nom)));
            builder.CloseElement();
        }
        else if (!fil.PeutEcrire)
        {
            builder.OpenElement(110, "p");
            builder.AddAttribute(111, "class", "vide");
            builder.AddContent(112, fil.Raison ?? T.X("Tu ne peux pas écrire à ce membre."));
            builder.CloseElement();
        }
        else if (fil.MaCle is { } active && !Coffre.PeutLire(active.Cle))
        {
            // Reached when the vault is unlocked but not with the active key, as after
            // Deverrouiller returned false because the phrase opened only older keys.
            builder.OpenElement(113, "p");
            builder.AddAttribute(114, "class", "texte-sang");
            builder.AddContent(115, T.X("Ta clé active est verrouillée : déverrouille-la pour écrire."));
            builder.CloseElement();
        }
        else
        {
            builder.OpenElement(116, "form");
            builder.AddAttribute(117, "class", "messagerie-ecrire");
            builder.AddAttribute(118, "onsubmit", EventCallback.Factory.Create<EventArgs>(this, Envoyer));
            builder.AddEventPreventDefaultAttribute(119, "onsubmit", true);

            builder.OpenElement(120, "textarea");
            builder.AddAttribute(121, "rows", "3");
            builder.AddAttribute(122, "maxlength", "4000");
            // Touche catches Ctrl+Enter so a message can be sent without leaving the keyboard.
            builder.AddAttribute(123, "onkeydown", EventCallback.Factory.Create<KeyboardEventArgs>(this, Touche));
            builder.AddAttribute(124, "placeholder", T.X("Ton message (Ctrl+Entrée pour envoyer)"));
            builder.AddAttribute(125, "value", BindConverter.FormatValue(_texte));
            // Bound on input so that _texte already holds what was typed when the keydown handler
            // or the submit button reads it.
            builder.AddAttribute(126, "oninput", EventCallback.Factory.CreateBinder(this, v => _texte = v, _texte));
            builder.SetUpdatesAttributeName("value");
            builder.CloseElement();

            builder.OpenElement(127, "button");
            builder.AddAttribute(128, "class", "bouton");
            builder.AddAttribute(129, "type", "submit");
            // Blank or whitespace-only drafts cannot be sent; Envoyer repeats this check.
            builder.AddAttribute(130, "disabled", Occupe || string.IsNullOrWhiteSpace(_texte));
            builder.AddContent(131, T.X("Envoyer"));
            builder.CloseElement();

            builder.CloseElement();
        }
    }

    /// <summary>Un champ de phrase secrète, relié à son texte à chaque frappe.</summary>
    private void ChampPhrase(RenderTreeBuilder builder, int sequence, string libelle, string remplissage, string valeur, Action<string> poser)
    {
        // Opening a region makes the inner numbers local, so callers spend only one sequence
        // number per field and can place it anywhere.
        builder.OpenRegion(sequence);
        builder.OpenElement(0, "label");
        builder.AddAttribute(1, "class", "champ");
        builder.OpenElement(2, "span");
        builder.AddContent(3, libelle);
        builder.CloseElement();
        builder.OpenElement(4, "input");
        builder.AddAttribute(5, "type", "password");
        // The caller chooses "new-password" for creating or changing a phrase and
        // "current-password" for unlocking, so the browser can offer the right autofill.
        builder.AddAttribute(6, "autocomplete", remplissage);
        builder.AddAttribute(7, "maxlength", "200");
        builder.AddAttribute(8, "value", BindConverter.FormatValue(valeur));
        // The binder pushes every keystroke through the caller's setter, which writes _phrase or
        // _phrase2.
        builder.AddAttribute(9, "oninput", EventCallback.Factory.CreateBinder(this, poser, valeur));
        builder.SetUpdatesAttributeName("value");
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseRegion();
    }

    /// <summary>La case « garder déverrouillé sur cet appareil ».</summary>
    private void CaseGarder(RenderTreeBuilder builder, int sequence)
    {
        builder.OpenRegion(sequence);
        builder.OpenElement(0, "label");
        builder.AddAttribute(1, "class", "case case-ligne");
        builder.OpenElement(2, "input");
        builder.AddAttribute(3, "type", "checkbox");
        // The checkbox is two-way bound to _garder through its checked attribute.
        builder.AddAttribute(4, "checked", BindConverter.FormatValue(_garder));
        builder.AddAttribute(5, "onchange", EventCallback.Factory.CreateBinder(this, v => _garder = v, _garder));
        builder.SetUpdatesAttributeName("checked");
        builder.CloseElement();
        builder.AddContent(6, T.X("Garder déverrouillé sur cet appareil (protégé par ta session Windows)"));
        builder.CloseElement();
        builder.CloseRegion();
    }

    #endregion

    /// <inheritdoc />
    protected override void OnInitialized()
    {
        // Subscribes to pushed messages. Dispose must remove the same handler, or the vault would
        // keep calling into a disposed page.
        Coffre.Rapidement = true;
        Coffre.Arrives += SurArrivee;
        base.OnInitialized();
    }

    /// <inheritdoc />
    protected override async Task ChargerAsync()
    {
        // Cleared first, so a reload after the server becomes ready leaves the notice screen.
        _bientot = false;

        // Only the "bientot" error is handled here. Any other ApiErreur leaves the method and is
        // left to the caller.
        try { _moi = await Api.MaMessagerieAsync(); }
        catch (ApiErreur e) when (e.Code == "bientot")
        {
            _bientot = true;
            return;
        }

        // Passes the unread count to the vault before any key is opened.
        Coffre.MettreNonLus(_moi.NonLus);

        // La phrase, si elle est gardée sur cet appareil, se déverrouille seule.
        if (_moi.Cles.Count > 0)
        {
            // Tries to unlock from a copy kept on this device. This is only attempted when the
            // account has at least one key, since an account with none has nothing to open.
            Coffre.EssayerCopieLocale(_moi);
        }

        // While locked, the render shows the unlock form and no conversation data is fetched.
        if (!Coffre.Deverrouillee)
        {
            return;
        }

        await LireConversations();

        // Un lien qui désigne directement quelqu'un ouvre sa conversation.
        if (!_avecLu)
        {
            _avecLu = true;
            string? cible = System.Web.HttpUtility.ParseQueryString(new Uri(Nav.Uri).Query)["avec"];

            if (!string.IsNullOrEmpty(cible))
            {
                MembreMessagerie? membre = _conversations
                    .Select(c => c.Avec)
                    .FirstOrDefault(a => string.Equals(a.Nom, cible, StringComparison.OrdinalIgnoreCase))
                    ?? (await Api.MembresMessagerieAsync(cible))
                        .FirstOrDefault(a => string.Equals(a.Nom, cible, StringComparison.OrdinalIgnoreCase));

                if (membre is not null)
                {
                    await LireFil(membre.Id);
                }
                else
                {
                    Info = T.F("Membre introuvable : {0}.", (object)cible);
                }
            }
        }
        else if (_fil is not null)
        {
            // Un rechargement : on relit, les nouveaux messages sont là.
            await LireFil(_fil.Avec.Id);
        }
    }

    /// <summary>Recharge la liste des conversations.</summary>
    private async Task LireConversations()
    {
        // Also refreshes the vault's unread count from the same response.
        ListeConversations liste = await Api.ConversationsAsync();
        _conversations = liste.Conversations;
        Coffre.MettreNonLus(liste.NonLus);
    }

    /// <summary>
    ///     Ouvre une conversation : récupère les colis, et déchiffre ceux dont la clé
    ///     est ouverte sur cet appareil.
    /// </summary>
    private async Task LireFil(long membre)
    {
        // Replaces the thread and its decrypted messages. A page of exactly 50 messages turns on
        // the "older messages" button; a page of 49 turns it off.
        FilMessages fil = await Api.FilMessagesAsync(membre);
        _fil = fil;
        _messages = await Dechiffrer(fil.Messages);
        _plusAnciens = fil.Messages.Count >= 50;

        // Surveillance des clés : la première rencontre s'apprend, la suivante est
        // comparée — un changement, c'est à vérifier avant d'écrire dessus.
        Moi? signé = Moi;

        // The remembered keys sit in a static dictionary keyed by (my id, their id). It therefore
        // persists across instances of this page within the process.
        if (signé is not null && fil.Cle is { } sienne)
        {
            (long, long) entre = (signé.Id, fil.Avec.Id);
            // Compares only against an earlier sighting. The first time a pair is seen, nothing is
            // flagged. For example, K1 was remembered and K2 now arrives: the flag is set, K1 is
            // dropped from the vault, and K2 becomes the remembered key.
            _cleChangee = _cleChangee || (ClesVues.TryGetValue(entre, out string? avant) && avant != sienne.Cle);

            // La copie chiffrée de l'ancienne clé de cette personne ne sert plus : on l'oublie.
            if (ClesVues.TryGetValue(entre, out string? precedente) && precedente != sienne.Cle)
            {
                // Dropped only when the stored key differs from the current one; reopening a
                // thread with the same key forgets nothing.
                Coffre.OublierCle(precedente);
            }

            // Stores the current key so the next load compares against it.
            ClesVues[entre] = sienne.Cle;
        }

        // Asks OnAfterRenderAsync to scroll to the newest message once the thread is drawn.
        _defiler = true;
        await LireConversations(); // le « lu » fraîchement posé retire la pastille
    }

    /// <summary>Déchiffre une liste de colis, ou les laisse illisibles s'ils ne le sont pas ici.</summary>
    private async Task<List<Lu>> Dechiffrer(IEnumerable<MessageChiffre> messages)
    {
        // Uses 0 as the member id when no one is signed in.
        long moi = Moi?.Id ?? 0;
        List<Lu> lus = [];

        foreach (MessageChiffre m in messages)
        {
            // Messages are decrypted one at a time in the given order, so the result keeps the
            // server's order.
            lus.Add(new Lu(m, await Coffre.DechiffrerAsync(m, moi)));
        }

        return lus;
    }

    /// <summary>Ouvre la conversation d'un membre depuis la liste ou la recherche.</summary>
    private async Task Ouvrir(MembreMessagerie membre)
    {
        // Per-thread UI state is reset before the new thread loads. Search results, key warnings,
        // a pending report and a pending deletion therefore never carry over to another
        // conversation.
        _trouves = null;
        _recherche = "";
        _cleChangee = false;
        _aSignaler = null;
        _confirmerSuppression = false;
        await Agir(() => LireFil(membre.Id));
    }

    /// <summary>Lit les messages plus anciens, en les ajoutant en haut du fil.</summary>
    private async Task LirePlusAnciens()
    {
        // The oldest loaded message is the paging cursor, so there is nothing to page from without
        // an open thread or at least one message.
        if (_fil is not { } fil || _messages.Count == 0)
        {
            return;
        }

        await Agir(async () =>
        {
            // Fetches the page before the oldest loaded id and inserts it at the front, which
            // keeps the list ascending. The 50 threshold decides again whether the button stays.
            FilMessages avant = await Api.FilMessagesAsync(fil.Avec.Id, _messages[0].Message.Id);
            _messages.InsertRange(0, await Dechiffrer(avant.Messages));
            _plusAnciens = avant.Messages.Count >= 50;
        });
    }

    /// <summary>Le serveur nous prévient qu'un message nous attend (le canal déjà ouvert).</summary>
    private void SurArrivee(IReadOnlyList<MessageChiffre> arrives)
    {
        // The event handler runs through InvokeAsync on the component's dispatcher. ApiErreur is
        // swallowed inside, so the discarded task ends quietly when an API call fails.
        _ = InvokeAsync(async () =>
        {
            try
            {
                // Nothing can be decrypted while locked. In that case the refresh is skipped
                // entirely.
                if (!Coffre.Deverrouillee)
                {
                    return;
                }

                // Only arrivals sent by or to the open thread's member are merged into the visible
                // list.
                if (_fil is { } fil && arrives.Any(m => m.De == fil.Avec.Id || m.A == fil.Avec.Id))
                {
                    // Skips ids already shown, so a message loaded by LireFil and also pushed
                    // appears once.
                    HashSet<long> dejaLa = _messages.Select(x => x.Message.Id).ToHashSet();
                    IEnumerable<MessageChiffre> nouveaux = arrives
                        .Where(m => (m.De == fil.Avec.Id || m.A == fil.Avec.Id) && !dejaLa.Contains(m.Id))
                        .OrderBy(m => m.Id);
                    // Sorted by Id before appending, so the list stays ascending.
                    _messages.AddRange(await Dechiffrer(nouveaux));

                    // Il est devant nous : le message déjà lu ne doit pas revenir en pastille.
                    if (arrives.Any(m => m.De == fil.Avec.Id))
                    {
                        // Marks the thread read only when one of the arrivals came from the other
                        // member. My own messages echoed back do not trigger the call.
                        await Api.MarquerMessagesLusAsync(fil.Avec.Id);
                    }

                    _defiler = true;
                }

                // The conversation list is refreshed for every arrival, even for other threads.
                // StateHasChanged is needed because this work does not run from a UI event that
                // re-renders on its own.
                await LireConversations();
                StateHasChanged();
            }
            catch (ApiErreur) { }
        });
    }

    /// <inheritdoc />
    protected override async Task OnAfterRenderAsync(bool premier)
    {
        // The flag is cleared before the call, so each request scrolls once even if the script
        // call fails.
        if (_defiler)
        {
            _defiler = false;
            // A script failure only means no scroll happens, so the JSException is ignored.
            try { await Js.InvokeVoidAsync("briberixDefilerEnBas", _zoneMessages); }
            catch (JSException) { }
        }
    }

    #region Clé

    /// <summary>Active la messagerie (ou remplace la clé oubliée).</summary>
    private async Task Activer()
    {
        // Repeats the button's rule, since the form can be submitted without the button's state
        // having changed.
        if (_phrase.Length < 8 || _phrase != _phrase2)
        {
            return;
        }

        // The values are copied before any await so that edits made while the key is computed do
        // not change what gets used.
        bool oubli = _oubli;
        bool garder = _garder;
        string phrase = _phrase;

        // Rendering now shows the "preparing the key" label before the long computation starts.
        _calcul = true;
        StateHasChanged();

        try
        {
            // Uses the account's minimum round count, or 0 when none is loaded. The success
            // message depends on whether an old key is being replaced.
            if (await Agir(
                () => Coffre.ActiverAsync(phrase, garder, _moi?.ToursMinimum ?? 0),
                oubli ? T.X("Nouvelle clé créée. Tes anciens messages ne se liront plus.")
                      : T.X("Ta messagerie est activée.")))
            {
                _phrase = "";
                _phrase2 = "";
                _oubli = false;
                // The fields are cleared and the page reloaded only when Agir returns true, so on
                // failure the typed phrase stays.
                await RechargerAsync(); // les clés publiques viennent de changer
            }
        }
        finally { _calcul = false; }
    }

    /// <summary>Déverrouille la clé active avec la phrase secrète.</summary>
    private async Task Deverrouiller()
    {
        // Unlocking checks the phrase against the account's keys, so it needs loaded account data.
        if (_moi is not { } moi)
        {
            return;
        }

        _calcul = true;
        StateHasChanged();

        bool active;
        try
        {
            string phrase = _phrase;
            bool garder = _garder;
            // Task.Run moves the check off the renderer's thread. The result tells whether the
            // phrase opened the active key, as opposed to older ones only.
            active = await Task.Run(() => Coffre.Deverrouiller(moi, phrase, garder));
        }
        finally { _calcul = false; }

        // The phrase is cleared whatever the outcome, so a wrong phrase must be typed again.
        _phrase = "";

        // Success is read from the vault's state after the call, not from the returned value,
        // which only concerns the active key.
        if (!Coffre.Deverrouillee)
        {
            Erreur = T.X("Phrase secrète incorrecte.");
            return;
        }

        Erreur = null;

        // An older key opened but not the active one: past messages can be read, but the compose
        // form stays replaced by a warning.
        if (!active)
        {
            Info = T.X("Cette phrase ouvre seulement d'anciennes clés : tu peux relire, mais pas écrire. Utilise la phrase de ta clé actuelle.");
        }

        // Reloads so the conversations and threads are fetched now that keys are open.
        await RechargerAsync();
    }

    /// <summary>
    ///     Change la phrase secrète de la clé active — sans toucher aux messages :
    ///     la différence avec <see cref="Activer"/>, qui en remplace la clé.
    /// </summary>
    private async Task ChangerPhrase()
    {
        if (_moi is not { } moi)
        {
            return;
        }

        // The new phrase re-protects only the key marked Active. Without one, or with an invalid
        // phrase pair, nothing is sent.
        CleMessagerie? active = moi.Cles.FirstOrDefault(c => c.Active);
        if (active is null || _phrase.Length < 8 || _phrase != _phrase2)
        {
            return;
        }

        string phrase = _phrase;

        _calcul = true;
        StateHasChanged();

        try
        {
            if (await Agir(
                () => Coffre.ChangerPhraseAsync(active.Cle, phrase, _moi!.ToursMinimum),
                T.X("Phrase changée. Utilise la nouvelle partout, sur le site aussi.")))
            {
                // The fields are cleared only on success, so after a failure the member can submit
                // again without retyping.
                _phrase = "";
                _phrase2 = "";
            }
        }
        finally { _calcul = false; }
    }

    /// <summary>Passe en mode « je n'ai plus la phrase ».</summary>
    private void OublierPhrase()
    {
        // Setting _oubli sends BuildRenderTree to the activation form, with empty fields, even
        // though keys exist.
        _oubli = true;
        _phrase = "";
        _phrase2 = "";
    }

    /// <summary>Efface la clé et les messages en mémoire.</summary>
    private void Verrouiller()
    {
        // Clears every piece of decrypted state the page holds. _moi is kept, so the next screen
        // depends on the vault's unlock state.
        Coffre.Verrouiller();
        _messages = [];
        _conversations = [];
        _fil = null;
        _aSignaler = null;
        Info = T.X("Messages verrouillés, et la copie de cet appareil est effacée.");
    }

    #endregion

    #region Messages

    /// <summary>Chiffre et envoie le brouillon à la personne de la conversation ouverte.</summary>
    private async Task Envoyer()
    {
        // Sending requires an open thread with both parties' keys, a signed-in member and a
        // non-blank draft; if any is missing, the call does nothing.
        if (_fil is not { Cle: { } sienne, MaCle: { } mienne } fil
            || Moi is not { } moi
            || string.IsNullOrWhiteSpace(_texte))
        {
            return;
        }

        // The 4000-character limit applies after trimming. A draft of 4005 characters that
        // includes 10 trailing spaces is 3995 characters once trimmed, so it passes.
        string texte = _texte.Trim();
        if (texte.Length > 4000)
        {
            Erreur = T.X("4 000 caractères au plus.");
            return;
        }

        // ChiffrerAsync returns two ciphertexts, de and a. Both are sent with the two key
        // identifiers they were made for.
        if (await Agir(async () =>
        {
            (string de, string a) = await Coffre.ChiffrerAsync(moi.Id, mienne.Cle, fil.Avec.Id, sienne.Cle, texte);
            await Api.EnvoyerMessageAsync(fil.Avec.Id, de, a, mienne.Cle, sienne.Cle);
        }))
        {
            // After a successful send the draft is cleared and the thread re-read, which brings in
            // the stored message.
            _texte = "";
            await Lire(() => LireFil(fil.Avec.Id));
            return;
        }

        // Sa clé a changé depuis que la conversation s'est ouverte et le serveur a
        // refusé : on oublie cette clé, puis on relit — la conversation prend la clé
        // du jour, avec le code de sécurité à comparer.
        if (Erreur?.Contains("clés ont changé", StringComparison.OrdinalIgnoreCase) == true
            || Erreur?.Contains("keys have changed", StringComparison.OrdinalIgnoreCase) == true)
        {
            // The refusal is recognised from the text of Erreur, in either language. The key is
            // forgotten, then the thread reloads and picks up the current key. The flag and
            // message are set after the reload, so they are the last values written.
            Coffre.OublierCle(sienne.Cle);
            await Lire(() => LireFil(fil.Avec.Id));
            _cleChangee = true;
            Erreur = T.X("Sa clé a changé : vérifiez le code de sécurité, puis renvoie ton message.");
        }
    }

    /// <summary>Ctrl+Entrée envoie le message.</summary>
    private async Task Touche(KeyboardEventArgs e)
    {
        // Only Enter pressed with Ctrl sends; plain Enter is left to the textarea.
        if (e.Key == "Enter" && e.CtrlKey)
        {
            await Envoyer();
        }
    }

    /// <summary>Cherche un membre par nom ou Riot ID.</summary>
    private async Task Chercher()
    {
        // Queries shorter than 2 characters after trimming are ignored without calling the API.
        string q = _recherche.Trim();
        if (q.Length < 2)
        {
            return;
        }

        IReadOnlyList<MembreMessagerie>? trouves = null;
        // Results are stored only when Agir returns true, so a failed search keeps the previous
        // list on screen.
        if (await Agir(async () => trouves = await Api.MembresMessagerieAsync(q)))
        {
            _trouves = trouves;
        }
    }

    /// <summary>Bloque (ou débloque) la personne de la conversation ouverte.</summary>
    private async Task Bloquer(bool bloque)
    {
        // Blocking applies to the open thread's member only.
        if (_fil is not { } fil)
        {
            return;
        }

        if (await Agir(() => Api.BloquerMessagesAsync(fil.Avec.Id, bloque),
                      bloque ? T.X("Membre bloqué : il ne peut plus t'écrire.") : T.X("Membre débloqué.")))
        {
            // The thread is re-read so Bloque and PeutEcrire reflect the new state.
            await Lire(() => LireFil(fil.Avec.Id));
        }
    }

    /// <summary>Efface la conversation de CE compte — l'autre la garde encore.</summary>
    private async Task SupprimerConversation()
    {
        if (_fil is not { } fil)
        {
            return;
        }

        // Deux temps : un seul bouton, et une confirmation avant de tout perdre chez soi.
        if (!_confirmerSuppression)
        {
            // The first click only arms the confirmation and changes the button label.
            _confirmerSuppression = true;
            return;
        }

        // Disarmed before the call, so after a failure two clicks are needed again.
        _confirmerSuppression = false;

        if (await Agir(() => Api.SupprimerConversationAsync(fil.Avec.Id),
            T.X("Conversation effacée de ton côté.")))
        {
            // On success the thread closes, and the list is refreshed so the deleted conversation
            // disappears from it as well.
            _fil = null;
            _messages = [];
            await Lire(LireConversations); // la conversation doit s'effacer de la liste, pas seulement du fil
        }
    }

    /// <summary>Enlève un message de son côté.</summary>
    private async Task SupprimerMessage(Lu m)
    {
        // The message leaves the local list only when the server call succeeds.
        if (await Agir(() => Api.SupprimerMessageAsync(m.Message.Id)))
        {
            _messages.Remove(m);
        }
    }

    /// <summary>Envoie le message à l'administration, avec le texte en clair (choix du membre).</summary>
    private async Task Signaler()
    {
        // Only a message with decrypted text can be reported, since the report carries that text.
        if (_aSignaler is not { Texte: { } texte } m)
        {
            return;
        }

        // The reason is trimmed and may be empty.
        if (await Agir(() => Api.SignalerMessageAsync(m.Message.Id, texte, _raison.Trim()),
            T.X("Signalement envoyé. Merci.")))
        {
            _aSignaler = null;
            _raison = "";
        }
    }

    /// <summary>Qui a le droit de m'écrire.</summary>
    private async Task ChangerQui(ChangeEventArgs e)
    {
        // A missing value falls back to "tous".
        string qui = e.Value?.ToString() ?? "tous";
        if (await Agir(() => Api.ReglerMessagerieAsync(qui), T.X("Réglage enregistré.")))
        {
            // Reloads so the select shows the value the server now holds.
            await RechargerAsync();
        }
    }

    #endregion

    /// <summary>Libellé du réglage « qui peut m'écrire ».</summary>
    private static string NomQui(string q) => q switch
    {
        "connus" => T.X("Les gens que je connais"),
        "personne" => T.X("Personne"),
        _ => T.X("Tout le monde"),
    };

    /// <summary>La photo d'un membre, quel que soit le domaine servi.</summary>
    private static string? Image(string? chemin) =>
        string.IsNullOrEmpty(chemin) ? null : new Uri(NavigationSite.Racine, chemin).ToString();

    /// <summary>Heure d'un message : l'heure seule aujourd'hui, la date sinon.</summary>
    private static string Quand(DateTimeOffset d)
    {
        // Converts to the local time zone. A message from today at 14:05 shows "14:05". An older
        // one uses the pattern "d MMM, HH:mm" in T.Culture, so 3 March at 09:07 shows the day 3,
        // the abbreviated month name and "09:07".
        DateTimeOffset local = d.ToLocalTime();
        return local.Date == DateTime.Today ? local.ToString("HH:mm") : local.ToString("d MMM, HH:mm", T.Culture);
    }

    /// <inheritdoc />
    public override void Dispose()
    {
        // Undoes what OnInitialized set. Removing the handler stops the vault from calling into
        // this disposed page.
        Coffre.Rapidement = false;
        Coffre.Arrives -= SurArrivee;
        base.Dispose();
    }
}
