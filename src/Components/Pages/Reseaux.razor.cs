/*
 * Renders the /reseaux page in three independent sections: community membership on Discord, an
 * account on the social platform, and personal domains shown on the Discord profile. ChargerAsync
 * fills one nullable state field per section, each from its own API call, and BuildRenderTree
 * picks what each section shows from that field alone. Every user action goes through Etape, which
 * replaces the section's state with the server's reply, so the next render shows the new server
 * state. When Site raises AccueilAffiche, the page reloads its data and the session and then
 * redraws. The page subscribes in OnInitialized and unsubscribes in Dispose.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Routing;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.JSInterop;
using Microsoft.Maui;
using Microsoft.Maui.ApplicationModel.DataTransfer;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Shapes;
using Microsoft.Maui.Graphics;
using Microsoft.Maui.Storage;
using garnevan.sydario.com.Services;
using garnevan.sydario.com.Services.Api;
using System.Net.Http.Json;
using System.Text.Json;
using garnevan.sydario.com.Components.Grimoire;

namespace garnevan.sydario.com.Components.Pages;

/// <summary>
/// La communauté (salon privé Discord), la plateforme sociale (compte Mastodon)
/// et les domaines personnels affichés sur le profil Discord.
/// </summary>
[Route("/reseaux")]
public class Reseaux : PageGrimoire
{
    /// <summary>
    /// Navigation service. Its AccueilAffiche event drives SurRetour, and it also opens the social
    /// platform address and the /auth/mastodon route.
    /// </summary>
    [Inject] private NavigationSite Site { get; set; } = default!;

    /// <summary>
    /// Null when loading failed with ApiErreur. The community section then shows its "no response"
    /// message instead of any controls. The same rule holds for _social and _domaines.
    /// </summary>
    EtatCommunaute? _communaute;
    EtatSocial? _social;
    EtatDomainesDiscord? _domaines;
    /// <summary>
    /// Key of the community card picked by the radio buttons. Choisir sends it, and the choose
    /// button stays disabled while it is null.
    /// </summary>
    string? _choix;
    /// <summary>
    /// Key of the membership whose leave confirmation is open, so only one warning shows at a time.
    /// Annuler clears it, and so does a successful Quitter.
    /// </summary>
    string? _quitter;
    /// <summary>
    /// First consent gates Choisir. It is sent to the API together with the chosen key.
    /// </summary>
    bool _consentement1;
    /// <summary>
    /// Second consent gates Confirmer. Choisir resets it to false, so the confirmation step always
    /// starts unticked even if it was ticked earlier.
    /// </summary>
    bool _consentement2;
    /// <summary>
    /// Password typed for the social platform. It is updated on every keystroke and emptied only
    /// after CreerSocial succeeds.
    /// </summary>
    string _motDePasseSocial = "";
    /// <summary>
    /// Name for the personal domain, filled from a free text field or from a select list.
    /// ChoisirNom trims it before sending.
    /// </summary>
    string _nomChoisi = "";
    /// <summary>
    /// Discord code typed for each domain, keyed by Etiquette. ChargerAsync seeds the keys with
    /// TryAdd, so a reload keeps text the user has already typed.
    /// </summary>
    readonly Dictionary<string, string> _codes = new();

    /// <summary>
    /// Each builder call takes a sequence number that must stay a fixed constant for its place in
    /// the code. The renderer diffs frames by these numbers, so they must not be reused elsewhere
    /// or computed at runtime. Every OpenElement or OpenComponent needs its matching Close call,
    /// including before any early return.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Sets the document title through PageTitle, using the same translated text as the header.
        builder.OpenComponent<PageTitle>(0);
        builder.AddAttribute(1, "ChildContent", (RenderFragment)(titre => titre.AddContent(2, T.X("Communauté et réseaux"))));
        builder.CloseComponent();
        builder.AddMarkupContent(3, "\n\n");

        builder.OpenElement(4, "div");
        builder.AddAttribute(5, "class", "ecran reseaux");

        builder.OpenComponent<EnTete>(6);
        builder.AddComponentParameter(7, "Rubrique", "Communitas");
        builder.AddComponentParameter(8, "Titre", T.X("Communauté et réseaux"));
        builder.AddComponentParameter(9, "SousTitre", T.X("Ta communauté, ton compte sur la plateforme sociale et ton domaine sur le profil Discord, sans quitter l'application."));
        builder.CloseComponent();
        builder.AddMarkupContent(10, "\n    ");

        // Shows the inherited Erreur and Info messages, which Etape's actions and Copier update.
        builder.OpenComponent<Bandeau>(11);
        builder.AddComponentParameter(12, "Erreur", Erreur);
        builder.AddComponentParameter(13, "Info", Info);
        builder.CloseComponent();

        // While the inherited Charge flag is set, only the loading indicator renders. The outer
        // div is closed before returning so the frame tree stays balanced.
        if (Charge)
        {
            builder.OpenComponent<Chargement>(14);
            builder.CloseComponent();
            builder.CloseElement();
            return;
        }

        // ---------------- Communauté ----------------

        builder.OpenElement(15, "section");
        // Community section. The branches below are tested in order: no response, Discord not
        // linked, existing memberships, a pending choice, free choice, then nothing to choose.
        builder.AddAttribute(16, "class", "cadre");
        builder.AddAttribute(17, "id", "communaute");
        builder.OpenElement(18, "h2");
        builder.AddAttribute(19, "class", "titre");
        builder.AddContent(20, T.X("Rejoindre un salon privé de communauté"));
        builder.CloseElement();

        // The pattern binds a non-null local, so the later branches read communaute without
        // further null checks.
        if (_communaute is not { } communaute)
        {
            builder.OpenElement(21, "p");
            builder.AddAttribute(22, "class", "vide");
            builder.AddContent(23, T.X("Le serveur n'a pas répondu pour la communauté."));
            builder.CloseElement();
        }
        else if (!communaute.DiscordLie)
        {
            // Without a linked Discord account, the only action offered is a link to the Discord
            // tab of the bestiaire page.
            builder.OpenElement(24, "p");
            builder.AddContent(25, T.X("Les salons de communauté sont sur Discord : lie d'abord ton compte Discord."));
            builder.CloseElement();
            builder.AddMarkupContent(26, "\n                ");
            builder.OpenElement(27, "a");
            builder.AddAttribute(28, "class", "bouton");
            builder.AddAttribute(29, "href", "bestiaire?onglet=discord");
            builder.AddContent(30, T.X("Lier Discord"));
            builder.CloseElement();
        }
        else if (communaute.Mienne.Count > 0)
        {
            // Existing memberships take priority: while Mienne has entries, a pending choice or
            // the choice list is never shown.
            foreach (var m in communaute.Mienne)
            {
                builder.OpenElement(31, "p");
                builder.OpenElement(32, "strong");
                builder.AddContent(33, m.Nom);
                builder.CloseElement();
                // The join date is converted to local time and formatted with the pattern "d MMMM
                // yyyy". The month name follows the current culture. When there is no date,
                // nothing is appended.
                builder.AddContent(34, m.Depuis is { } depuis
                    ? " · " + T.F("depuis le {0}", depuis.ToLocalTime().ToString("d MMMM yyyy"))
                    : "");
                builder.CloseElement();
                builder.AddMarkupContent(35, "\n                    ");

                builder.OpenElement(36, "label");
                builder.AddAttribute(37, "class", "case case-ligne");
                builder.OpenElement(38, "input");
                builder.AddAttribute(39, "type", "checkbox");
                builder.AddAttribute(40, "checked", m.BadgeVisible);
                builder.AddAttribute(41, "disabled", Occupe);
                // Each checkbox sends only its own setting and passes null for the other, so
                // ReglerCommunauteAsync changes one flag at a time. Because the foreach variable
                // is captured fresh on each pass, each lambda targets its own membership key.
                builder.AddAttribute(42, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, e => Regler(m.Cle, (bool)e.Value!, null)));
                builder.CloseElement();
                builder.AddContent(43, T.X("Montrer le badge de la communauté sur mon profil"));
                builder.CloseElement();
                builder.AddMarkupContent(44, "\n                    ");

                builder.OpenElement(45, "label");
                builder.AddAttribute(46, "class", "case case-ligne");
                builder.OpenElement(47, "input");
                builder.AddAttribute(48, "type", "checkbox");
                builder.AddAttribute(49, "checked", m.Discret);
                builder.AddAttribute(50, "disabled", Occupe);
                // Same pattern as the badge checkbox, with the badge argument null and the
                // discreet flag carried in the third argument.
                builder.AddAttribute(51, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, e => Regler(m.Cle, null, (bool)e.Value!)));
                builder.CloseElement();
                builder.AddContent(52, T.X("Mode discret"));
                builder.CloseElement();

                // Leaving takes two steps. The first button only sets _quitter, and only "Oui,
                // quitter" calls the API.
                if (_quitter == m.Cle)
                {
                    builder.OpenElement(53, "p");
                    builder.AddAttribute(54, "class", "avertissement");
                    builder.AddMarkupContent(55, "⚠ ");
                    builder.AddContent(56, T.X("Quitter est définitif : seul un administrateur peut te remettre dans cette communauté."));
                    builder.CloseElement();
                    builder.AddMarkupContent(57, "\n                        ");
                    builder.OpenElement(58, "div");
                    builder.AddAttribute(59, "class", "ligne-actions");
                    builder.OpenElement(60, "button");
                    builder.AddAttribute(61, "class", "bouton danger");
                    builder.AddAttribute(62, "type", "button");
                    builder.AddAttribute(63, "disabled", Occupe);
                    builder.AddAttribute(64, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Quitter(m.Cle)));
                    builder.AddContent(65, T.X("Oui, quitter"));
                    builder.CloseElement();
                    builder.AddMarkupContent(66, "\n                            ");
                    builder.OpenElement(67, "button");
                    builder.AddAttribute(68, "class", "bouton-plume");
                    builder.AddAttribute(69, "type", "button");
                    // Cancelling only clears local state and makes no server call. The
                    // EventCallback re-renders the component afterwards.
                    builder.AddAttribute(70, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { _quitter = null; }));
                    builder.AddContent(71, T.X("Annuler"));
                    builder.CloseElement();
                    builder.CloseElement();
                }
                else
                {
                    builder.OpenElement(72, "button");
                    builder.AddAttribute(73, "class", "lien-plume danger");
                    builder.AddAttribute(74, "type", "button");
                    builder.AddAttribute(75, "disabled", Occupe);
                    // Opens the confirmation for this membership. Because _quitter holds a single
                    // key, it replaces any other open one.
                    builder.AddAttribute(76, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { _quitter = m.Cle; }));
                    builder.AddContent(77, T.X("Quitter la communauté"));
                    builder.CloseElement();
                }
            }
        }
        else if (communaute.EnAttente is { } attente)
        {
            // A choice is pending on the server. Its message and community names come from the
            // server reply.
            builder.OpenElement(78, "p");
            builder.AddContent(79, attente.Message);
            builder.CloseElement();
            builder.AddMarkupContent(80, "\n                ");
            builder.OpenElement(81, "p");
            builder.OpenElement(82, "strong");
            // Communautes may be null, in which case the bold line is empty. Otherwise the names
            // are joined with ", ", for example "A, B".
            builder.AddContent(83, string.Join(", ", (attente.Communautes ?? []).Select(x => x.Nom)));
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(84, "\n                ");

            builder.OpenElement(85, "label");
            builder.AddAttribute(86, "class", "case case-ligne");
            builder.OpenElement(87, "input");
            builder.AddAttribute(88, "type", "checkbox");
            // Hand-written two-way binding: FormatValue renders the field's value, CreateBinder
            // writes changes back, and SetUpdatesAttributeName tells the renderer that the event
            // updates "checked".
            builder.AddAttribute(89, "checked", BindConverter.FormatValue(_consentement2));
            builder.AddAttribute(90, "onchange", EventCallback.Factory.CreateBinder(this, valeur => _consentement2 = valeur, _consentement2));
            builder.SetUpdatesAttributeName("checked");
            builder.CloseElement();
            builder.AddContent(91, T.X("Je confirme : je veux être associé à cette communauté."));
            builder.CloseElement();
            builder.AddMarkupContent(92, "\n                ");

            builder.OpenElement(93, "div");
            builder.AddAttribute(94, "class", "ligne-actions");
            builder.OpenElement(95, "button");
            builder.AddAttribute(96, "class", "bouton");
            builder.AddAttribute(97, "type", "button");
            // Confirmation needs the second consent and no action in progress.
            builder.AddAttribute(98, "disabled", Occupe || !_consentement2);
            builder.AddAttribute(99, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Confirmer));
            builder.AddContent(100, T.X("Confirmer"));
            builder.CloseElement();
            builder.AddMarkupContent(101, "\n                    ");
            builder.OpenElement(102, "button");
            builder.AddAttribute(103, "class", "bouton-plume");
            builder.AddAttribute(104, "type", "button");
            builder.AddAttribute(105, "disabled", Occupe);
            // Cancelling the pending choice replaces _communaute with the server reply, which
            // drives the next branch choice.
            builder.AddAttribute(106, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, AnnulerCommunaute));
            builder.AddContent(107, T.X("Annuler"));
            builder.CloseElement();
            builder.CloseElement();
        }
        else if (communaute.PeutChoisir)
        {
            // Free choice: the user picks one card, ticks the first consent, and then passes
            // through the pending confirmation branch.
            builder.OpenElement(108, "p");
            builder.AddAttribute(109, "class", "sous-texte");
            builder.AddContent(110, T.X("Une seule communauté par membre. On te demandera de confirmer une deuxième fois."));
            builder.CloseElement();
            builder.AddMarkupContent(111, "\n                ");

            builder.OpenElement(112, "div");
            builder.AddAttribute(113, "class", "choix-communautes");
            // Communities the user has left are filtered out and cannot be chosen again from here.
            foreach (var x in communaute.Communautes.Where(x => !x.Quittee))
            {
                builder.OpenElement(114, "label");
                builder.AddAttribute(115, "class", "carte-communaute " + (_choix == x.Cle ? "choisie" : ""));
                // Sets the CSS custom property --communaute only when a colour is provided.
                // Otherwise the style attribute is empty.
                builder.AddAttribute(116, "style", string.IsNullOrEmpty(x.Couleur) ? "" : "--communaute: " + x.Couleur);
                builder.OpenElement(117, "input");
                builder.AddAttribute(118, "type", "radio");
                builder.AddAttribute(119, "name", "communaute");
                builder.AddAttribute(120, "checked", _choix == x.Cle);
                // The change handler only stores the key. Each render derives the checked state
                // and the "choisie" class from _choix, so exactly one card looks selected.
                builder.AddAttribute(121, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, () => { _choix = x.Cle; }));
                builder.CloseElement();
                builder.AddMarkupContent(122, "\n                            ");
                builder.OpenElement(123, "strong");
                builder.AddContent(124, x.Nom);
                builder.CloseElement();
                if (!string.IsNullOrEmpty(x.PourQui))
                {
                    builder.OpenElement(125, "span");
                    builder.AddAttribute(126, "class", "sous-texte");
                    builder.AddContent(127, x.PourQui);
                    builder.CloseElement();
                }
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.AddMarkupContent(128, "\n                ");

            builder.OpenElement(129, "label");
            builder.AddAttribute(130, "class", "case case-ligne");
            builder.OpenElement(131, "input");
            builder.AddAttribute(132, "type", "checkbox");
            builder.AddAttribute(133, "checked", BindConverter.FormatValue(_consentement1));
            builder.AddAttribute(134, "onchange", EventCallback.Factory.CreateBinder(this, valeur => _consentement1 = valeur, _consentement1));
            builder.SetUpdatesAttributeName("checked");
            builder.CloseElement();
            builder.AddContent(135, T.X("J'accepte d'être associé à la communauté choisie (visible des autres membres de cette communauté)."));
            builder.CloseElement();
            builder.AddMarkupContent(136, "\n                ");

            builder.OpenElement(137, "button");
            builder.AddAttribute(138, "class", "bouton");
            builder.AddAttribute(139, "type", "button");
            // All three conditions must hold: not busy, a card chosen, and the first consent
            // ticked.
            builder.AddAttribute(140, "disabled", Occupe || _choix == null || !_consentement1);
            builder.AddAttribute(141, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Choisir));
            builder.AddContent(142, T.X("Choisir cette communauté"));
            builder.CloseElement();
        }
        else
        {
            builder.OpenElement(143, "p");
            builder.AddAttribute(144, "class", "vide");
            builder.AddContent(145, T.X("Aucune communauté à choisir pour l'instant."));
            builder.CloseElement();
        }
        builder.CloseElement();

        // ---------------- Plateforme sociale ----------------

        builder.OpenElement(146, "section");
        // Social platform section: either the linked account with its actions, or the creation
        // form.
        builder.AddAttribute(147, "class", "cadre");
        builder.AddAttribute(148, "id", "social");
        builder.OpenElement(149, "h2");
        builder.AddAttribute(150, "class", "titre");
        builder.AddContent(151, T.X("Notre plateforme sociale"));
        builder.CloseElement();

        if (_social is not { } social)
        {
            builder.OpenElement(152, "p");
            builder.AddAttribute(153, "class", "vide");
            builder.AddContent(154, T.X("Le serveur n'a pas répondu pour la plateforme sociale."));
            builder.CloseElement();
        }
        else if (social.Lie)
        {
            builder.OpenElement(155, "p");
            // A null name is shown as an empty string after the "Lié" prefix rather than omitted.
            builder.AddContent(156, T.F("Lié : {0}", social.Nom ?? ""));
            builder.AddContent(157, social.LieLe is { } lieLe
                ? " · " + T.F("depuis le {0}", lieLe.ToLocalTime().ToString("d MMMM yyyy"))
                : "");
            builder.CloseElement();
            builder.AddMarkupContent(158, "\n                ");

            builder.OpenElement(159, "div");
            builder.AddAttribute(160, "class", "ligne-actions");
            // The address is copied into a local so the lambda captures the string. The open
            // button appears only when the address is non-empty.
            var adresse = social.Adresse;
            if (!string.IsNullOrEmpty(adresse))
            {
                builder.OpenElement(161, "button");
                builder.AddAttribute(162, "class", "bouton");
                builder.AddAttribute(163, "type", "button");
                builder.AddAttribute(164, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Site.OuvrirConnexion(new Uri(adresse))));
                builder.AddContent(165, T.X("Ouvrir la plateforme sociale"));
                builder.CloseElement();
            }
            builder.OpenElement(166, "button");
            builder.AddAttribute(167, "class", "lien-plume danger");
            builder.AddAttribute(168, "type", "button");
            builder.AddAttribute(169, "disabled", Occupe);
            builder.AddAttribute(170, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, DelierSocial));
            builder.AddContent(171, T.X("Délier"));
            builder.CloseElement();
            builder.CloseElement();
        }
        else
        {
            builder.OpenElement(172, "p");
            builder.AddContent(173, T.X("Crée ton compte sur social.sydario.com : même nom d'utilisateur et même courriel que ton compte. Mastodon t'envoie un courriel de confirmation, puis un administrateur approuve."));
            builder.CloseElement();
            builder.AddMarkupContent(174, "\n                ");

            // The form submits through CreerSocial. Preventing the default keeps the browser from
            // navigating, so pressing Enter in the password field also triggers creation.
            builder.OpenElement(175, "form");
            builder.AddAttribute(176, "class", "formulaire");
            builder.AddAttribute(177, "onsubmit", EventCallback.Factory.Create<EventArgs>(this, CreerSocial));
            builder.AddEventPreventDefaultAttribute(178, "onsubmit", true);

            builder.OpenElement(179, "label");
            builder.AddAttribute(180, "class", "champ");
            builder.OpenElement(181, "span");
            builder.AddContent(182, T.X("Mot de passe pour la plateforme sociale (8 à 72 caractères)"));
            builder.CloseElement();
            builder.AddMarkupContent(183, "\n                        ");
            builder.OpenElement(184, "input");
            builder.AddAttribute(185, "type", "password");
            // The browser limits input to between 8 and 72 characters. The submit button
            // separately checks the 8-character minimum.
            builder.AddAttribute(186, "minlength", "8");
            builder.AddAttribute(187, "maxlength", "72");
            builder.AddAttribute(188, "autocomplete", "new-password");
            builder.AddAttribute(189, "value", BindConverter.FormatValue(_motDePasseSocial));
            // Binding on oninput updates _motDePasseSocial on every keystroke, so the submit
            // button enables as soon as the 8th character is typed.
            builder.AddAttribute(190, "oninput", EventCallback.Factory.CreateBinder(this, valeur => _motDePasseSocial = valeur, _motDePasseSocial));
            builder.SetUpdatesAttributeName("value");
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(191, "\n                    ");

            builder.OpenElement(192, "div");
            builder.AddAttribute(193, "class", "ligne-actions");
            builder.OpenElement(194, "button");
            builder.AddAttribute(195, "class", "bouton");
            builder.AddAttribute(196, "type", "submit");
            // For example, a 7-character password keeps this button disabled, and an 8-character
            // one enables it unless an action is running.
            builder.AddAttribute(197, "disabled", Occupe || _motDePasseSocial.Length < 8);
            builder.AddContent(198, T.X("Créer mon compte"));
            builder.CloseElement();
            builder.AddMarkupContent(199, "\n                        ");
            builder.OpenElement(200, "button");
            builder.AddAttribute(201, "class", "bouton-plume");
            builder.AddAttribute(202, "type", "button");
            builder.AddAttribute(203, "disabled", Occupe);
            // This button has type "button", so it does not submit the form.
            builder.AddAttribute(204, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, DejaUnCompte));
            builder.AddContent(205, T.X("J'ai déjà un compte"));
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(206, "\n                    ");

            builder.OpenElement(207, "small");
            builder.AddAttribute(208, "class", "sous-texte");
            builder.AddContent(209, T.X("Le mot de passe va directement à la plateforme : il n'est ni gardé ni noté par le site."));
            builder.CloseElement();
            builder.CloseElement();
        }
        builder.CloseElement();

        // ---------------- Domaines personnels ----------------

        builder.OpenElement(210, "section");
        // Personal domains section: shown only when the server reply exists and reports Actif.
        builder.AddAttribute(211, "class", "cadre");
        builder.AddAttribute(212, "id", "discord-domaine");
        builder.OpenElement(213, "h2");
        builder.AddAttribute(214, "class", "titre");
        builder.AddContent(215, T.X("Ta page sur ton profil Discord"));
        builder.CloseElement();

        if (_domaines is not { } domaines)
        {
            builder.OpenElement(216, "p");
            builder.AddAttribute(217, "class", "vide");
            builder.AddContent(218, T.X("Le serveur n'a pas répondu pour les domaines."));
            builder.CloseElement();
        }
        else if (!domaines.Actif)
        {
            builder.OpenElement(219, "p");
            builder.AddAttribute(220, "class", "vide");
            builder.AddContent(221, T.X("Les domaines personnels ne sont pas encore actifs."));
            builder.CloseElement();
        }
        else
        {
            // Server-supplied text shown as is, and only when it is non-empty.
            if (!string.IsNullOrEmpty(domaines.Marche))
            {
                builder.OpenElement(222, "p");
                builder.AddContent(223, domaines.Marche);
                builder.CloseElement();
            }

            builder.OpenElement(224, "details");
            builder.AddAttribute(225, "class", "sous-texte");
            builder.OpenElement(226, "summary");
            builder.AddContent(227, T.X("Enlever ou cacher ce lien de ton profil Discord"));
            builder.CloseElement();
            builder.AddMarkupContent(228, "\n                    ");
            builder.OpenElement(229, "p");
            builder.AddContent(230, T.X("Dans Discord : ton profil → ⚙ Paramètres utilisateur → en haut, cherche « Connexions » et clique dessus → à côté de ton domaine, cache-le (l'œil) ou supprime-le. Tu peux le faire quand tu veux, même après ta certification ; ici, « Délier » efface le code enregistré."));
            builder.CloseElement();
            builder.CloseElement();

            // Non-paying users see a notice and a link to the plans page. Their domains are still
            // listed with Copier, but the code fields and the chosen-name controls appear only
            // when Payant.
            if (!domaines.Payant)
            {
                builder.OpenElement(231, "p");
                builder.AddAttribute(232, "class", "avertissement");
                builder.AddContent(233, T.X("Réservé au Forfait Parfait et aux forfaits d'entreprise."));
                builder.CloseElement();
                builder.AddMarkupContent(234, "\n                    ");
                builder.OpenElement(235, "a");
                builder.AddAttribute(236, "class", "bouton");
                builder.AddAttribute(237, "href", "bourse");
                builder.AddContent(238, T.X("Voir les forfaits"));
                builder.CloseElement();
            }

            // One block per domain. x is captured fresh on each pass, so Copier, EnregistrerCode
            // and Delier act on that domain's address or label.
            foreach (var x in domaines.Domaines)
            {
                builder.OpenElement(239, "div");
                builder.AddAttribute(240, "class", "domaine-discord");
                builder.OpenElement(241, "p");
                builder.OpenElement(242, "strong");
                builder.AddContent(243, x.Quoi);
                builder.CloseElement();
                builder.AddMarkupContent(244, " · ");
                builder.OpenElement(245, "code");
                builder.AddContent(246, x.Adresse);
                builder.CloseElement();
                builder.AddMarkupContent(247, "\n                            ");
                builder.OpenElement(248, "button");
                builder.AddAttribute(249, "class", "lien-plume");
                builder.AddAttribute(250, "type", "button");
                builder.AddAttribute(251, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Copier(x.Adresse)));
                builder.AddContent(252, T.X("Copier"));
                builder.CloseElement();
                // The green label reflects the server flag, not local input.
                if (x.CodeEnregistre)
                {
                    builder.OpenElement(253, "span");
                    builder.AddAttribute(254, "class", "etiquette vert");
                    builder.AddContent(255, T.X("code enregistré"));
                    builder.CloseElement();
                }
                builder.CloseElement();

                if (domaines.Payant)
                {
                    builder.OpenElement(256, "div");
                    builder.AddAttribute(257, "class", "ligne-actions");
                    builder.OpenElement(258, "input");
                    builder.AddAttribute(259, "class", "saisie");
                    builder.AddAttribute(260, "placeholder", "dh=…");
                    builder.AddAttribute(261, "aria-label", T.X("Code de Discord"));
                    // The value is read with GetValueOrDefault, so a label missing from _codes
                    // renders an empty field. The binder writes with the indexer, which adds the
                    // key if needed.
                    builder.AddAttribute(262, "value", BindConverter.FormatValue(_codes.GetValueOrDefault(x.Etiquette, "")));
                    // Binding on onchange updates _codes only when the field loses focus. Until
                    // then, the save button does not see newly typed text.
                    builder.AddAttribute(263, "onchange", EventCallback.Factory.CreateBinder(this, valeur => _codes[x.Etiquette] = valeur, _codes.GetValueOrDefault(x.Etiquette, "")));
                    builder.SetUpdatesAttributeName("value");
                    builder.CloseElement();
                    builder.AddMarkupContent(264, "\n                                ");
                    builder.OpenElement(265, "button");
                    builder.AddAttribute(266, "class", "bouton-plume");
                    builder.AddAttribute(267, "type", "button");
                    // A code counts as valid when, after trimming, it starts with "dh=", compared
                    // case-sensitively. For example, "  dh=abc " passes, while "DH=abc" or an
                    // empty field leaves the button disabled.
                    builder.AddAttribute(268, "disabled", Occupe || !CodeValide(x.Etiquette));
                    builder.AddAttribute(269, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => EnregistrerCode(x.Etiquette)));
                    builder.AddContent(270, T.X("Enregistrer le code"));
                    builder.CloseElement();
                    // Unlinking is offered only for domains whose code the server reports as
                    // stored.
                    if (x.CodeEnregistre)
                    {
                        builder.OpenElement(271, "button");
                        builder.AddAttribute(272, "class", "lien-plume danger");
                        builder.AddAttribute(273, "type", "button");
                        builder.AddAttribute(274, "disabled", Occupe);
                        builder.AddAttribute(275, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Delier(x.Etiquette)));
                        builder.AddContent(276, T.X("Délier"));
                        builder.CloseElement();
                    }
                    builder.CloseElement();
                }
                builder.CloseElement();
            }

            // Chosen-name controls, shown to paying users only.
            if (domaines.Payant)
            {
                builder.OpenElement(277, "h3");
                builder.AddAttribute(278, "class", "sous-titre");
                builder.AddContent(279, T.X("Un nom au choix"));
                builder.CloseElement();

                // If any listed domain is the chosen-name one, only its release is offered.
                // Otherwise the form to take a name is shown.
                if (domaines.Domaines.Any(x => x.AuChoix))
                {
                    builder.OpenElement(280, "button");
                    builder.AddAttribute(281, "class", "lien-plume danger");
                    builder.AddAttribute(282, "type", "button");
                    builder.AddAttribute(283, "disabled", Occupe);
                    builder.AddAttribute(284, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Liberer));
                    builder.AddContent(285, T.X("Libérer mon nom au choix"));
                    builder.CloseElement();
                }
                else
                {
                    builder.OpenElement(286, "div");
                    builder.AddAttribute(287, "class", "ligne-actions");
                    // Enterprise plans type a free name of up to 40 characters. Other plans pick
                    // from the server's NomsProposes list.
                    if (domaines.Entreprise)
                    {
                        builder.OpenElement(288, "input");
                        builder.AddAttribute(289, "class", "saisie");
                        builder.AddAttribute(290, "maxlength", "40");
                        builder.AddAttribute(291, "placeholder", T.X("Ton nom"));
                        builder.AddAttribute(292, "aria-label", T.X("Ton nom"));
                        builder.AddAttribute(293, "value", BindConverter.FormatValue(_nomChoisi));
                        builder.AddAttribute(294, "onchange", EventCallback.Factory.CreateBinder(this, valeur => _nomChoisi = valeur, _nomChoisi));
                        builder.SetUpdatesAttributeName("value");
                        builder.CloseElement();
                    }
                    else
                    {
                        builder.OpenElement(295, "select");
                        builder.AddAttribute(296, "aria-label", T.X("Ton nom"));
                        builder.AddAttribute(297, "value", BindConverter.FormatValue(_nomChoisi));
                        builder.AddAttribute(298, "onchange", EventCallback.Factory.CreateBinder(this, valeur => _nomChoisi = valeur, _nomChoisi));
                        builder.SetUpdatesAttributeName("value");
                        builder.OpenElement(299, "option");
                        // Leading dash option placed before the server's names, so the list starts
                        // on it.
                        builder.AddAttribute(300, "value");
                        builder.AddMarkupContent(301, "—");
                        builder.CloseElement();
                        foreach (var nom in domaines.NomsProposes)
                        {
                            builder.OpenElement(302, "option");
                            builder.AddAttribute(303, "value", nom);
                            builder.AddContent(304, nom);
                            builder.CloseElement();
                        }
                        builder.CloseElement();
                    }
                    builder.OpenElement(305, "button");
                    builder.AddAttribute(306, "class", "bouton-plume");
                    builder.AddAttribute(307, "type", "button");
                    // An empty or whitespace-only name keeps the button disabled, and ChoisirNom
                    // trims the name before sending.
                    builder.AddAttribute(308, "disabled", Occupe || string.IsNullOrWhiteSpace(_nomChoisi));
                    builder.AddAttribute(309, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ChoisirNom));
                    builder.AddContent(310, T.X("Prendre ce nom"));
                    builder.CloseElement();
                    builder.CloseElement();
                }
            }
        }
        builder.CloseElement();

        builder.CloseElement();
    }

    /// <summary>
    /// Subscribes to Site before the base initialisation. The handler must be removed in Dispose,
    /// or Site would keep calling SurRetour on a discarded page.
    /// </summary>
    protected override void OnInitialized()
    {
        Site.AccueilAffiche += SurRetour;
        base.OnInitialized();
    }

    /// <summary>
    /// The event may fire outside the renderer's context, so InvokeAsync runs the work there.
    /// Order: reload the page data, refresh the session, then redraw. The returned task is not
    /// awaited by the handler.
    /// </summary>
    private void SurRetour() => InvokeAsync(async () =>
    {
        await RechargerAsync();
        await Session.RafraichirAsync();
        StateHasChanged();
    });

    /// <summary>
    /// The three calls run one after another, and each has its own catch. An ApiErreur empties only
    /// its own section, while other exception types are not caught here.
    /// </summary>
    protected override async Task ChargerAsync()
    {
        try { _communaute = await Api.CommunauteAsync(); } catch (ApiErreur) { _communaute = null; }
        try { _social = await Api.SocialAsync(); } catch (ApiErreur) { _social = null; }
        try { _domaines = await Api.DomainesDiscordAsync(); } catch (ApiErreur) { _domaines = null; }
        // When domains failed to load, this loop does nothing. TryAdd never overwrites a code the
        // user has already typed.
        foreach (var d in _domaines?.Domaines ?? [])
            _codes.TryAdd(d.Etiquette, "");
    }

    // ---------------- Communauté ----------------

    bool CodeValide(string etiquette) =>
        _codes.GetValueOrDefault(etiquette, "").Trim().StartsWith("dh=", StringComparison.Ordinal);

    /// <summary>Exécute l'action et rafraîchit la session si elle a réussi.</summary>
    private async Task Etape(Func<Task> action, string? succes)
    {
        // Hands the action and success message to the inherited Agir and refreshes the session
        // only when Agir returns true.
        if (await Agir(action, succes))
            await Session.RafraichirAsync();
    }

    /// <summary>
    /// Sends the chosen key and the first consent. The reply usually moves the page into the
    /// pending branch, where the reset second consent must be ticked again.
    /// </summary>
    Task Choisir() => Etape(async () =>
    {
        _communaute = await Api.ChoisirCommunauteAsync(_choix, _consentement1);
        _consentement2 = false;
    }, null);

    /// <summary>
    /// Shows the server's message through Info inside the action and also passes a welcome text to
    /// Etape.
    /// </summary>
    Task Confirmer() => Etape(async () =>
    {
        _communaute = await Api.ConfirmerCommunauteAsync(_consentement2);
        Info = _communaute.Message;
    }, T.X("Bienvenue dans la communauté !"));

    /// <summary>
    /// The server reply replaces the community state, so the next render follows whatever branch it
    /// implies.
    /// </summary>
    Task AnnulerCommunaute() => Etape(async () => _communaute = await Api.AnnulerCommunauteAsync(), null);

    /// <summary>
    /// Either badge or discret is null, as passed by the checkboxes, so only one setting is sent
    /// per click.
    /// </summary>
    Task Regler(string cle, bool? badge, bool? discret) => Etape(async () =>
    {
        _communaute = await Api.ReglerCommunauteAsync(cle, badge, discret);
    }, T.X("Enregistré."));

    /// <summary>
    /// _quitter is cleared only after the API call returns. If the call throws, the confirmation
    /// stays open.
    /// </summary>
    Task Quitter(string cle) => Etape(async () =>
    {
        _communaute = await Api.QuitterCommunauteAsync(cle);
        _quitter = null;
    }, T.X("Tu as quitté la communauté."));

    // ---------------- Plateforme sociale ----------------

    Task CreerSocial() => Etape(async () =>
    {
        // The password is cleared only after a successful reply, since a throwing await skips the
        // reset.
        _social = await Api.CreerSocialAsync(_motDePasseSocial);
        _motDePasseSocial = "";
    }, T.X("Ton compte est créé : confirme le courriel de Mastodon ; un administrateur l'approuve ensuite."));

    /// <summary>
    /// Opens the /auth/mastodon route through Site and makes no API call from this page.
    /// </summary>
    void DejaUnCompte() => Site.Ouvrir("/auth/mastodon");

    /// <summary>
    /// The unlink call returns no state, so the social state is fetched again with a second call.
    /// </summary>
    Task DelierSocial() => Etape(async () =>
    {
        await Api.DelierSocialAsync();
        _social = await Api.SocialAsync();
    }, T.X("La plateforme sociale est déliée."));

    // ---------------- Domaines personnels ----------------

    Task EnregistrerCode(string etiquette) => Etape(async () =>
    {
        // Indexing _codes cannot miss here: the button enables only when CodeValide sees a "dh="
        // entry for this label. The code is sent trimmed, and the field is emptied after success.
        _domaines = await Api.EnregistrerCodeDiscordAsync(etiquette, _codes[etiquette].Trim());
        _codes[etiquette] = "";
    }, T.X("Code enregistré : clique maintenant « Vérifier » dans Discord."));

    Task Delier(string etiquette) => Etape(async () =>
    {
        // Replaces the domain state with the server reply, which clears the stored-code label for
        // this domain.
        _domaines = await Api.DelierDomaineDiscordAsync(etiquette);
    }, T.X("Domaine délié."));

    Task ChoisirNom() => Etape(async () =>
    {
        // The name was checked as non-blank when the button was enabled, and it is trimmed again
        // here.
        _domaines = await Api.ChoisirDomaineAsync(_nomChoisi.Trim());
    }, T.X("Ce nom est à toi."));

    Task Liberer() => Etape(async () =>
    {
        // After release, no domain is marked AuChoix in a normal reply, so the chosen-name form
        // shows again.
        _domaines = await Api.LibererDomaineAsync();
    }, T.X("Nom libéré."));

    async Task Copier(string texte)
    {
        // Runs outside Etape: there is no busy state and no session refresh. Info is set only
        // after the clipboard write completes.
        await Clipboard.Default.SetTextAsync(texte);
        Info = T.X("Adresse copiée.");
    }

    public override void Dispose()
    {
        // Removes the handler added in OnInitialized before the base cleanup, so Site no longer
        // calls back into this page.
        Site.AccueilAffiche -= SurRetour;
        base.Dispose();
    }
}
