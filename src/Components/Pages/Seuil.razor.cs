/*
 * Runs the sign-in page as three steps: email and password, the second-factor code, and the
 * forgotten-password request. BuildRenderTree picks one step renderer from `_etape`. Each submit
 * goes to the API through the inherited `Agir` wrapper, and the result feeds back into the fields.
 * A "justification_requise" error code opens an explanation box. A two-factor answer stores the
 * challenge and switches to the code step. Any other success goes through `Entrer`, which opens a
 * session and navigates. ChargerAsync reads the query string first, and the Discord button's
 * callbacks reuse the same fields.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using garnevan.sydario.com.Components.Layout;
using garnevan.sydario.com.Components.Grimoire;
using garnevan.sydario.com.Components.Ornements;
using garnevan.sydario.com.Services;
using garnevan.sydario.com.Services.Api;

namespace garnevan.sydario.com.Components.Pages;

/// <summary>
/// Renders inside LayoutSeuil rather than the default layout. The query parameters "defi",
/// "expire", "ajouter", "smurf" and "retour" steer ChargerAsync, DiscordTermine, Entrer and Retour.
/// </summary>
[Layout(typeof(LayoutSeuil))]
[Route("/seuil")]
public class Seuil : PageGrimoire
{
    /// <summary>
    /// `_courriel` is bound by both the sign-in form and the forgotten-password form, so an address
    /// typed on one step is still there on the other. It is trimmed before every API call.
    /// </summary>
    private string _courriel = "", _motDePasse = "";
    /// <summary>
    /// Must equal one of the option values "24h", "7j" or "30j" for the select to show it as
    /// chosen. It is sent with the password sign-in and handed to the Discord button.
    /// </summary>
    private string _rester = "7j";

    // Double authentification (étape 2).
    private Etape _etape = Etape.Connexion;
    /// <summary>
    /// Holds the challenge from a two-factor answer or from the "defi" query parameter. It really
    /// starts as null, and ChargerAsync's `_defi is null` test depends on that.
    /// </summary>
    private string _defi = default!;
    /// <summary>
    /// Cleared by Reculer but not by the code step's own Retour button, which only changes the
    /// step.
    /// </summary>
    private string _code = "";
    /// <summary>
    /// Recovery link sent by the server. While it is null, the code step's "lost device" link uses
    /// its built-in fallback.
    /// </summary>
    private string? _recuperation;
    /// <summary>
    /// Contact help from the server, read by AideBloque. Only Connecter sets it; the Discord path
    /// leaves it as it was.
    /// </summary>
    private AideConnexion? _aide;
    /// <summary>
    /// Starts checked, so the code is sent as trusted unless the user unticks the box.
    /// </summary>
    private bool _confiance = true;

    // Ordinateur inconnu : explication obligatoire avant l'envoi.
    private bool _justificationDemandee;
    /// <summary>
    /// The explanation text. Its trimmed length must reach 20 before the submit button turns on.
    /// Only the trimmed text is sent.
    /// </summary>
    private string _justification = "";
    /// <summary>
    /// Changes only one thing: the extra hint telling the user to press the Discord button again
    /// after writing.
    /// </summary>
    private bool _viaDiscord;

    /// <summary>
    /// Sequence numbers run from 0 to 260 across this method, the three step renderers and
    /// AideBloque, with none reused. A new element needs a new number, or the diff may match frames
    /// across steps.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<PageTitle>(0);
        builder.AddAttribute(1, "ChildContent", (RenderFragment)(titre => titre.AddContent(2, T.X("Connexion"))));
        builder.CloseComponent();
        builder.AddMarkupContent(3, "\n\n");

        builder.OpenElement(4, "div");
        builder.AddAttribute(5, "class", "seuil-cadre");
        // A single key handler on the whole frame catches Escape from any field inside it. Touche
        // decides whether to go back.
        builder.AddAttribute(6, "onkeydown", EventCallback.Factory.Create<KeyboardEventArgs>(this, Touche));
        // The back button appears only when PeutReculer is true. Escape checks the same rule.
        if (PeutReculer)
        {
            builder.OpenElement(7, "button");
            builder.AddAttribute(8, "class", "lien-plume seuil-retour");
            builder.AddAttribute(9, "type", "button");
            builder.AddAttribute(10, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Reculer));
            builder.AddMarkupContent(11, "← ");
            builder.AddContent(12, T.X("Retour"));
            builder.CloseElement();
        }

        // The default branch renders the Connexion step, which is also the starting value of
        // `_etape`.
        switch (_etape)
        {
            case Etape.Code:
                RendreCode(builder);
                break;
            case Etape.Oubli:
                RendreOubli(builder);
                break;
            default:
                RendreConnexion(builder);
                break;
        }
        builder.CloseElement();
    }

    private void RendreCode(RenderTreeBuilder builder)
    {
        builder.OpenElement(13, "h1");
        builder.AddAttribute(14, "class", "grand-titre titre-seuil");
        builder.AddContent(15, T.X("Le second sceau"));
        builder.CloseElement();
        builder.AddMarkupContent(16, "\n        ");
        builder.OpenElement(17, "p");
        builder.AddAttribute(18, "class", "vide");
        builder.AddContent(19, T.X("Ton compte est protégé par la double authentification. Écris le code à six chiffres de ton application, ou un code de secours."));
        builder.CloseElement();
        builder.AddMarkupContent(20, "\n        ");

        builder.OpenElement(21, "form");
        builder.AddAttribute(22, "class", "formulaire");
        builder.AddAttribute(23, "onsubmit", EventCallback.Factory.Create<EventArgs>(this, EnvoyerCode));
        // Stops the browser's own form post so that only EnvoyerCode runs. The same line is on
        // each of the three forms.
        builder.AddEventPreventDefaultAttribute(24, "onsubmit", true);

        builder.OpenElement(25, "label");
        builder.AddAttribute(26, "class", Champ("code"));
        builder.OpenElement(27, "span");
        builder.AddContent(28, T.X("Code"));
        builder.CloseElement();
        builder.AddMarkupContent(29, "\n                ");
        builder.OpenElement(30, "input");
        builder.AddAttribute(31, "class", "code-2fa");
        builder.AddAttribute(32, "inputmode", "numeric");
        builder.AddAttribute(33, "autocomplete", "one-time-code");
        builder.AddAttribute(34, "maxlength", "9");
        builder.AddAttribute(35, "autofocus");
        builder.AddAttribute(36, "value", BindConverter.FormatValue(_code));
        builder.AddAttribute(37, "onchange", EventCallback.Factory.CreateBinder(this, v => _code = v, _code));
        // Tells the renderer that the "onchange" binder updates "value". The diff then treats the
        // browser's copy as possibly changed.
        builder.SetUpdatesAttributeName("value");
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(38, "\n            ");

        builder.OpenElement(39, "label");
        builder.AddAttribute(40, "class", "case");
        builder.OpenElement(41, "input");
        builder.AddAttribute(42, "type", "checkbox");
        builder.AddAttribute(43, "checked", BindConverter.FormatValue(_confiance));
        builder.AddAttribute(44, "onchange", EventCallback.Factory.CreateBinder(this, (bool v) => _confiance = v, _confiance));
        builder.SetUpdatesAttributeName("checked");
        builder.CloseElement();
        builder.AddMarkupContent(45, "\n                ");
        builder.OpenElement(46, "span");
        builder.AddContent(47, T.X("Faire confiance à cet ordinateur"));
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(48, "\n            ");

        builder.OpenComponent<Bandeau>(49);
        builder.AddComponentParameter(50, "Erreur", Erreur);
        builder.CloseComponent();
        builder.AddMarkupContent(51, "\n            ");

        builder.OpenElement(52, "div");
        builder.AddAttribute(53, "class", "ligne-actions");
        builder.OpenElement(54, "button");
        builder.AddAttribute(55, "class", "bouton");
        builder.AddAttribute(56, "type", "submit");
        builder.AddAttribute(57, "disabled", Occupe);
        builder.OpenElement(58, "span");
        builder.AddAttribute(59, "class", "cire");
        builder.OpenComponent<Icone>(60);
        builder.AddComponentParameter(61, "Nom", "cle");
        builder.AddComponentParameter(62, "Taille", 24);
        builder.CloseComponent();
        builder.CloseElement();
        builder.AddContent(63, T.X("Briser le sceau"));
        builder.CloseElement();
        builder.AddMarkupContent(64, "\n                ");
        builder.OpenElement(65, "button");
        builder.AddAttribute(66, "class", "bouton-plume");
        builder.AddAttribute(67, "type", "button");
        // Returns to the password step but keeps `_defi` and `_code`, unlike Reculer, which also
        // clears the code.
        builder.AddAttribute(68, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { _etape = Etape.Connexion; }));
        builder.AddContent(69, T.X("Retour"));
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(70, "\n            ");

        builder.OpenElement(71, "a");
        builder.AddAttribute(72, "class", "lien-plume");
        // Uses the server's recovery link when there is one, otherwise a fixed fallback link.
        builder.AddAttribute(73, "href", _recuperation ?? "https://grimoire.example/recuperer-2fa");
        builder.AddAttribute(74, "target", "_blank");
        builder.AddAttribute(75, "rel", "noopener");
        builder.AddContent(76, T.X("J'ai perdu mon appareil et mes codes de secours"));
        builder.CloseElement();
        builder.AddMarkupContent(77, "\n            ");
        // The help block sits inside the code form here. In RendreOubli it comes after the form.
        builder.AddContent(78, AideBloque);
        builder.CloseElement();
    }

    private void RendreOubli(RenderTreeBuilder builder)
    {
        builder.OpenElement(79, "h1");
        builder.AddAttribute(80, "class", "grand-titre titre-seuil");
        builder.AddContent(81, T.X("Mot de passe oublié"));
        builder.CloseElement();
        builder.AddMarkupContent(82, "\n        ");
        builder.OpenElement(83, "p");
        builder.AddAttribute(84, "class", "vide");
        builder.AddContent(85, T.X("Écris ton nom d'utilisateur ou ton courriel : une missive part avec un lien pour choisir un nouveau mot de passe."));
        builder.CloseElement();
        builder.AddMarkupContent(86, "\n        ");

        builder.OpenElement(87, "form");
        builder.AddAttribute(88, "class", "formulaire");
        builder.AddAttribute(89, "onsubmit", EventCallback.Factory.Create<EventArgs>(this, EnvoyerOubli));
        builder.AddEventPreventDefaultAttribute(90, "onsubmit", true);

        builder.OpenElement(91, "label");
        builder.AddAttribute(92, "class", "champ");
        builder.OpenElement(93, "span");
        builder.AddContent(94, T.X("Nom d'utilisateur ou courriel"));
        builder.CloseElement();
        builder.AddMarkupContent(95, "\n                ");
        builder.OpenElement(96, "input");
        builder.AddAttribute(97, "autocomplete", "username");
        builder.AddAttribute(98, "value", BindConverter.FormatValue(_courriel));
        builder.AddAttribute(99, "onchange", EventCallback.Factory.CreateBinder(this, v => _courriel = v, _courriel));
        builder.SetUpdatesAttributeName("value");
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(100, "\n            ");

        builder.OpenComponent<Bandeau>(101);
        builder.AddComponentParameter(102, "Erreur", Erreur);
        // Only this step passes `Info`, so the confirmation from EnvoyerOubli shows here and
        // nowhere else.
        builder.AddComponentParameter(103, "Info", Info);
        builder.CloseComponent();
        builder.AddMarkupContent(104, "\n            ");

        builder.OpenElement(105, "div");
        builder.AddAttribute(106, "class", "ligne-actions");
        builder.OpenElement(107, "button");
        builder.AddAttribute(108, "class", "bouton");
        builder.AddAttribute(109, "type", "submit");
        builder.AddAttribute(110, "disabled", Occupe);
        builder.OpenElement(111, "span");
        builder.AddAttribute(112, "class", "cire");
        builder.OpenComponent<Icone>(113);
        builder.AddComponentParameter(114, "Nom", "lettre");
        builder.AddComponentParameter(115, "Taille", 24);
        builder.CloseComponent();
        builder.CloseElement();
        builder.AddContent(116, T.X("Envoyer le lien"));
        builder.CloseElement();
        builder.AddMarkupContent(117, "\n                ");
        builder.OpenElement(118, "button");
        builder.AddAttribute(119, "class", "bouton-plume");
        builder.AddAttribute(120, "type", "button");
        // Clears `Info` on the way out, so an old confirmation does not come back if the user
        // opens this step again.
        builder.AddAttribute(121, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { _etape = Etape.Connexion; Info = null; }));
        builder.AddContent(122, T.X("Retour à la connexion"));
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        builder.AddContent(123, AideBloque);
    }

    private void RendreConnexion(RenderTreeBuilder builder)
    {
        builder.OpenElement(124, "h1");
        builder.AddAttribute(125, "class", "grand-titre titre-seuil");
        builder.AddContent(126, T.X("Le seuil"));
        builder.CloseElement();
        builder.AddMarkupContent(127, "\n        ");
        builder.OpenElement(128, "p");
        builder.AddAttribute(129, "class", "vide");
        builder.AddContent(130, T.X("Entre dans le grimoire avec ton compte Maison Exemple, le même que sur le site."));
        builder.CloseElement();

        // The Discord button and its "or" divider are hidden in demo mode. There, only the email
        // form works, as the note at the bottom explains.
        if (!Session.EstSimulee)
        {
            builder.OpenComponent<BoutonDiscord>(131);
            builder.AddComponentParameter(132, "Rester", _rester);
            // The explanation goes to the Discord flow only after the server has asked for it.
            // Before that it sends null.
            builder.AddComponentParameter(133, "Justification", _justificationDemandee ? _justification : null);
            // Success and refusal come back through these two callbacks, DiscordTermine and
            // DiscordRefus, which use the same fields as the password path.
            builder.AddComponentParameter(134, "Termine", EventCallback.Factory.Create<StatutDiscord>(this, DiscordTermine));
            builder.AddComponentParameter(135, "Refus", EventCallback.Factory.Create<ApiErreur>(this, DiscordRefus));
            builder.CloseComponent();
            builder.AddMarkupContent(136, "\n            ");
            builder.OpenElement(137, "p");
            builder.AddAttribute(138, "class", "separateur-ou");
            builder.AddContent(139, T.X("ou avec ton courriel"));
            builder.CloseElement();
        }

        builder.OpenElement(140, "form");
        builder.AddAttribute(141, "class", "formulaire");
        builder.AddAttribute(142, "onsubmit", EventCallback.Factory.Create<EventArgs>(this, Connecter));
        builder.AddEventPreventDefaultAttribute(143, "onsubmit", true);

        builder.OpenElement(144, "label");
        builder.AddAttribute(145, "class", "champ");
        builder.OpenElement(146, "span");
        builder.AddContent(147, T.X("Courriel"));
        builder.CloseElement();
        builder.AddMarkupContent(148, "\n                ");
        builder.OpenElement(149, "input");
        builder.AddAttribute(150, "type", "email");
        builder.AddAttribute(151, "autocomplete", "email");
        builder.AddAttribute(152, "autofocus");
        builder.AddAttribute(153, "value", BindConverter.FormatValue(_courriel));
        builder.AddAttribute(154, "onchange", EventCallback.Factory.CreateBinder(this, v => _courriel = v, _courriel));
        builder.SetUpdatesAttributeName("value");
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(155, "\n            ");

        builder.OpenElement(156, "label");
        builder.AddAttribute(157, "class", "champ");
        builder.OpenElement(158, "span");
        builder.AddContent(159, T.X("Mot de passe"));
        builder.CloseElement();
        builder.AddMarkupContent(160, "\n                ");
        builder.OpenElement(161, "input");
        builder.AddAttribute(162, "type", "password");
        builder.AddAttribute(163, "autocomplete", "current-password");
        builder.AddAttribute(164, "value", BindConverter.FormatValue(_motDePasse));
        builder.AddAttribute(165, "onchange", EventCallback.Factory.CreateBinder(this, v => _motDePasse = v, _motDePasse));
        builder.SetUpdatesAttributeName("value");
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(166, "\n            ");

        builder.OpenElement(167, "label");
        builder.AddAttribute(168, "class", "champ");
        builder.OpenElement(169, "span");
        builder.AddContent(170, T.X("Rester connecté"));
        builder.CloseElement();
        builder.AddMarkupContent(171, "\n                ");
        builder.OpenElement(172, "select");
        builder.AddAttribute(173, "value", BindConverter.FormatValue(_rester));
        builder.AddAttribute(174, "onchange", EventCallback.Factory.CreateBinder(this, v => _rester = v, _rester));
        builder.SetUpdatesAttributeName("value");
        builder.OpenElement(175, "option");
        builder.AddAttribute(176, "value", "24h");
        builder.AddContent(177, T.X("24 heures"));
        builder.CloseElement();
        builder.AddMarkupContent(178, "\n                    ");
        builder.OpenElement(179, "option");
        builder.AddAttribute(180, "value", "7j");
        builder.AddContent(181, T.X("7 jours"));
        builder.CloseElement();
        builder.AddMarkupContent(182, "\n                    ");
        builder.OpenElement(183, "option");
        builder.AddAttribute(184, "value", "30j");
        builder.AddContent(185, T.X("30 jours"));
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();

        // This section appears after a "justification_requise" error from either the password
        // submit or the Discord refusal. Reculer or a later successful sign-in hides it again.
        if (_justificationDemandee)
        {
            builder.OpenElement(186, "div");
            builder.AddAttribute(187, "class", "nouvel-ordinateur");
            if (_viaDiscord)
            {
                builder.OpenElement(188, "p");
                builder.AddAttribute(189, "class", "sous-texte");
                builder.AddContent(190, T.X("Écris ton explication ici, puis clique de nouveau « Continuer avec Discord »."));
                builder.CloseElement();
            }
            builder.OpenElement(191, "p");
            builder.OpenElement(192, "strong");
            builder.AddContent(193, T.X("Nouvel ordinateur détecté."));
            builder.CloseElement();
            builder.AddContent(194, " ");
            builder.AddContent(195, T.X("Explique pourquoi tu te connectes d'ici : nouvel ordinateur, ordinateur d'un ami, réparation, LAN… Un administrateur lira ta réponse. Les comptes partagés, achetés ou boostés ne sont pas permis."));
            builder.CloseElement();
            builder.AddMarkupContent(196, "\n                    ");
            builder.OpenElement(197, "label");
            builder.AddAttribute(198, "class", "champ");
            builder.OpenElement(199, "span");
            builder.AddContent(200, T.X("Pourquoi cet ordinateur ?"));
            builder.CloseElement();
            builder.AddMarkupContent(201, "\n                        ");
            builder.OpenElement(202, "textarea");
            builder.AddAttribute(203, "rows", "4");
            builder.AddAttribute(204, "maxlength", "1000");
            builder.AddAttribute(205, "value", BindConverter.FormatValue(_justification));
            // Binds on "oninput" rather than "onchange", so the character counter and the button's
            // disabled state update on every keystroke.
            builder.AddAttribute(206, "oninput", EventCallback.Factory.CreateBinder(this, v => _justification = v, _justification));
            builder.SetUpdatesAttributeName("value");
            builder.CloseElement();
            builder.AddMarkupContent(207, "\n                        ");
            builder.OpenElement(208, "small");
            // Counts the trimmed text, as the button rule and Connecter do. For example, "  abc  "
            // shows 3 characters.
            builder.AddContent(209, T.F("{0} caractères (20 au moins)", _justification.Trim().Length));
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(210, "\n                    ");
            builder.OpenElement(211, "p");
            builder.AddAttribute(212, "class", "sous-texte");
            builder.AddContent(213, T.X("Tu partages cet ordinateur avec ta famille ? Déclare ses comptes dans Les sceaux → Comptes liés : ils ne seront plus jamais bloqués."));
            builder.CloseElement();
            builder.CloseElement();
        }

        builder.OpenComponent<Bandeau>(214);
        // Hides the banner when its error is the explanation request itself, since the section
        // above already says it. Any other error still shows.
        builder.AddComponentParameter(215, "Erreur",
            _justificationDemandee && CodeErreur == "justification_requise" ? null : Erreur);
        builder.CloseComponent();
        builder.AddMarkupContent(216, "\n            ");

        builder.OpenElement(217, "div");
        builder.AddAttribute(218, "class", "ligne-actions");
        builder.OpenElement(219, "button");
        builder.AddAttribute(220, "class", "bouton");
        builder.AddAttribute(221, "type", "submit");
        // `&&` binds tighter than `||`, so this is Occupe || (asked && too short). For example,
        // not busy, asked, and 19 trimmed characters gives disabled; 20 characters turns the
        // button on.
        builder.AddAttribute(222, "disabled", Occupe || _justificationDemandee && _justification.Trim().Length < 20);
        builder.OpenElement(223, "span");
        builder.AddAttribute(224, "class", "cire");
        builder.OpenComponent<Icone>(225);
        builder.AddComponentParameter(226, "Nom", "porte");
        builder.AddComponentParameter(227, "Taille", 24);
        builder.CloseComponent();
        builder.CloseElement();
        builder.AddContent(228, _justificationDemandee ? T.X("Envoyer et entrer") : T.X("Entrer"));
        builder.CloseElement();
        builder.AddMarkupContent(229, "\n                ");
        builder.OpenElement(230, "button");
        builder.AddAttribute(231, "class", "lien-plume");
        builder.AddAttribute(232, "type", "button");
        // Switching to the forgotten-password step clears the error but keeps `_courriel`, which
        // fills that step's field in advance.
        builder.AddAttribute(233, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { _etape = Etape.Oubli; Erreur = null; }));
        builder.AddContent(234, T.X("Mot de passe oublié ?"));
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(235, "\n        ");

        builder.OpenComponent<Rinceau>(236);
        builder.CloseComponent();
        builder.AddMarkupContent(237, "\n        ");
        builder.OpenElement(238, "p");
        builder.AddAttribute(239, "class", "seuil-pied");
        builder.AddContent(240, T.X("Pas encore de compte ?"));
        builder.AddContent(241, " ");
        builder.OpenElement(242, "a");
        // A relative href, resolved against the app's base address.
        builder.AddAttribute(243, "href", "inscription");
        builder.AddContent(244, T.X("S'inscrire au registre"));
        builder.CloseElement();
        builder.CloseElement();

        if (Session.EstSimulee)
        {
            builder.OpenElement(245, "p");
            builder.AddAttribute(246, "class", "demo");
            builder.AddContent(247, T.X("Mode démonstration : n'importe quel courriel et mot de passe ouvrent le compte d'essai. Un courriel qui contient « 2fa » montre la double authentification (n'importe quel code à six chiffres)."));
            builder.CloseElement();
        }
    }

    /// <summary>
    /// Works in a set order: first the challenge from the link, then the session refresh for an
    /// expired token, and last the redirect of a user who is already signed in.
    /// </summary>
    protected override async Task ChargerAsync()
    {
        var liste = System.Web.HttpUtility.ParseQueryString(new Uri(Nav.Uri).Query);

        // Défi transmis par le lien : on passe au second facteur.
        var defi = liste["defi"];
        // The `_defi is null` guard makes the link's challenge apply once. After Reculer, which
        // keeps `_defi`, a later call does not force the code step back.
        if (!string.IsNullOrEmpty(defi) && _defi is null) { _defi = defi; _etape = Etape.Code; }

        // Jeton expiré : on rafraîchit la session.
        var expire = liste["expire"] == "1";
        // The refresh is tried only when a session exists. With none, "expire=1" changes nothing
        // here.
        if (expire && Session.Connecte) await Session.RafraichirAsync();

        // Ajout d'un compte : on reste sur le seuil même connecté.
        var ajout = Nav.Uri.Contains("ajouter=1");
        if (Session.Connecte && !ajout)
            Nav.NavigateTo(expire ? "" : Retour, false, false);
    }

    private async Task Connecter()
    {
        ReponseConnexion? r = null;
        // The explanation is sent only once the server has asked for it, and null otherwise.
        var justification = _justificationDemandee ? _justification.Trim() : null;
        await Agir(async () => r = await Api.ConnexionAsync(
            new DemandeConnexion(_courriel.Trim(), _motDePasse, _rester, Session.Appareil, justification)));
        // Checked before the null test, because a refused call leaves `r` null. Setting the flag
        // here lets the next render show the explanation box.
        if (CodeErreur == "justification_requise") _justificationDemandee = true;
        // `r` stays null unless the API call completed inside `Agir`. A failed call therefore just
        // leaves the page to show its error.
        if (r is null) return;
        // Any answer at all means the explanation was accepted or not needed, so the box closes.
        _justificationDemandee = false;
        if (r.DeuxFacteurs)
        {
            (_defi, _recuperation, _aide) = (r.Defi, r.Recuperation, r.Aide);
            _etape = Etape.Code;
            return;
        }
        await Entrer(r);
    }

    // Fin de « Continuer avec Discord » : second facteur, nouveau compte
    // (vers la carte du joueur) ou entrée directe.
    private async Task DiscordTermine(StatutDiscord s)
    {
        // Turns the Discord status into the same answer type as the password sign-in, so the
        // branches below match Connecter.
        var r = s.EnConnexion();
        _justificationDemandee = false;
        if (r.DeuxFacteurs)
        {
            (_defi, _recuperation) = (r.Defi, r.Recuperation);
            _etape = Etape.Code;
            return;
        }
        // A brand-new account goes to the player card, unless this is a "smurf=1" second-account
        // sign-in. That case falls through to Entrer.
        if (s.NouveauCompte && !Nav.Uri.Contains("smurf=1"))
        {
            // Opens the session directly instead of calling Entrer, because the destination here
            // is "carte-joueur" and not the "retour" target.
            Session.Ouvrir(r);
            Nav.NavigateTo("carte-joueur", false, false);
            return;
        }
        await Entrer(r);
    }

    // Refus d'entrée via Discord : nouvel ordinateur ⇒ on ouvre le champ.
    private void DiscordRefus(ApiErreur e)
    {
        // Only the explanation request is handled here. Other error codes leave the page
        // unchanged.
        if (e.Code == "justification_requise") { _justificationDemandee = true; _viaDiscord = true; }
    }

    private async Task EnvoyerCode()
    {
        ReponseConnexion? r = null;
        await Agir(async () => r = await Api.ConnexionCodeAsync(
            _defi ?? "", _code.Trim(), _confiance, Session.Appareil));
        if (r is not null) await Entrer(r);
    }

    /// <summary>
    /// The confirmation text is the same whether or not the account exists. It is given to `Agir`
    /// together with the request.
    /// </summary>
    private Task EnvoyerOubli()
        => Agir(() => Api.MotDePasseOublieAsync(_courriel.Trim()),
                T.X("Si ce compte existe, une missive vient de partir. Le lien est valide une heure."));

    // Détour par la double authentification : retour au seuil.
    private bool PeutReculer => _etape != Etape.Connexion || _justificationDemandee || Session.Connecte;

    private void Reculer()
    {
        // Both messages are cleared before either branch, so no old banner follows the user.
        Erreur = Info = null;
        // Local steps are unwound first: back to Connexion, with the box closed and the code
        // cleared. The page leaves for "comptes" only from the plain sign-in form while signed in.
        if (_etape != Etape.Connexion || _justificationDemandee)
        { _etape = Etape.Connexion; _justificationDemandee = false; _code = ""; }
        else if (Session.Connecte)
            Nav.NavigateTo("comptes", false, false);
    }

    private void Touche(KeyboardEventArgs e)
    {
        // Escape follows the same rule as the back button, so it never does anything the button
        // could not.
        if (e.Key == "Escape" && PeutReculer) Reculer();
    }

    // Aide de contact (courriel, serveur Discord) renvoyée par le serveur,
    // sinon l'aide par défaut.
    private RenderFragment AideBloque => builder =>
    {
        builder.OpenElement(248, "p");
        builder.AddAttribute(249, "class", "sous-texte aide-bloque");
        builder.AddContent(250, T.X("Tu ne reçois pas le courriel ou tu es bloqué ?"));
        builder.AddMarkupContent(251, "\n        ");
        builder.OpenElement(252, "a");
        // The same fallback feeds both the mailto link and its visible text, so the two always
        // show one address.
        builder.AddAttribute(253, "href", "mailto:" + (_aide?.Courriel ?? "support@grimoire.example"));
        builder.AddContent(254, _aide?.Courriel ?? "support@grimoire.example");
        builder.CloseElement();
        builder.AddMarkupContent(255, " ·\n        ");
        builder.OpenElement(256, "a");
        // Uses the server's help-server link when given, otherwise the fixed fallback.
        builder.AddAttribute(257, "href", _aide?.Discord ?? "https://discord.gg/exemple");
        builder.AddAttribute(258, "target", "_blank");
        builder.AddAttribute(259, "rel", "noopener");
        builder.AddContent(260, T.X("le Discord d'aide"));
        builder.CloseElement();
        builder.CloseElement();
    };

    private async Task Entrer(ReponseConnexion r)
    {
        // Both conditions must hold. A "smurf=1" link without a session takes the normal path and
        // opens a main session.
        if (Nav.Uri.Contains("smurf=1") && Session.Connecte)
        {
            // Le compte second : on ouvre SA session, sans fermer le principal.
            await Session.OuvrirSmurfAsync(r);
            // The main session stays open, and the user goes to the accounts page rather than to
            // the "retour" target.
            Nav.NavigateTo("comptes", false, false);
        }
        else
        {
            Session.Ouvrir(r);
            Nav.NavigateTo(Retour, false, false);
        }
    }

    // Destination de retour portée par le lien : un chemin local uniquement,
    // jamais une adresse externe.
    private string Retour
    {
        get
        {
            // Accepts only a non-empty value with no "//", ":" or backslash, then strips leading
            // slashes so navigation resolves against the base address. For example, "/carnet/3"
            // gives "carnet/3", while any value with a colon gives "", which is the root.
            var cible = System.Web.HttpUtility.ParseQueryString(new Uri(Nav.Uri).Query)["retour"];
            return cible is { Length: > 0 } && !cible.Contains("//") && !cible.Contains(':') && !cible.Contains('\\')
                ? cible.TrimStart('/') : "";
        }
    }

    /// <summary>
    /// Connexion is listed first, so it is the enum's default value and matches the field's
    /// starting state.
    /// </summary>
    private enum Etape { Connexion, Code, Oubli }
}
