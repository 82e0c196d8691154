/*
 * Blazor component that shows and edits one organisation's payment setup: which mode it uses, its
 * test and live Stripe accounts, an optional billing form with up to three taxes, and the list of
 * paid registrations. When OrganisationId changes, it loads that state and history through
 * IApiBriberix. Every button goes through Faire, which marks the component busy, clears the banner
 * messages, runs one API call and reports the outcome. The server's reply is passed to Mettre,
 * which replaces the shown state and refills the form. Going live and disconnecting an account
 * each take two clicks, tracked in _confirmerReel and _oublier.
 */
using System.Globalization;
using garnevan.sydario.com.Services;
using garnevan.sydario.com.Services.Api;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace garnevan.sydario.com.Components.Grimoire;

/// Le compte Stripe de l'organisation et sa fiche de facturation.
/// La clé reste chez Stripe : l'application ne la voit jamais.
public class PaiementsOrganisation : ComponentBase
{
    /// <summary>
    /// Changing this value makes OnParametersSetAsync clear the form and read everything again;
    /// setting the same value again does nothing.
    /// </summary>
    [Parameter, EditorRequired] public long OrganisationId { get; set; }

    [Inject] private NavigationSite Site { get; set; } = default!;
    [Inject] private IApiBriberix Api { get; set; } = default!;

    /// <summary>
    /// Last state returned by the server. It stays null until the first read succeeds, and it is
    /// set back to null when a read fails with ApiErreur; the whole body of the section depends on
    /// it.
    /// </summary>
    private PaiementsOrg? _p;
    /// <summary>
    /// Set once the first read has finished, whether or not it succeeded. While _p is null, this
    /// decides between showing "Lecture…" and the "server did not answer" message.
    /// </summary>
    private bool _lu;
    /// <summary>
    /// True while Faire is awaiting an API call. Most action buttons and the submit button are
    /// disabled from it so a second request cannot start meanwhile.
    /// </summary>
    private bool _occupe;
    /// <summary>
    /// First click of the two-step switch to live mode. It is cleared by Annuler or by a successful
    /// ChangerMode.
    /// </summary>
    private bool _confirmerReel;
    /// <summary>
    /// Text shown by Bandeau. Faire clears both messages at the start of each action, and _info is
    /// only filled when the action left _erreur empty.
    /// </summary>
    private string? _erreur;
    private string? _info;
    // Mode dont on demande déconnexion confirmée (jamais un clic sec :
    // oublier, c'est tout couper pour ce mode).
    private string? _oublier;
    /// <summary>
    /// Paid registrations shown at the end of the section. The list stays empty for a Maison
    /// organisation, and the block is hidden when it is empty.
    /// </summary>
    private IReadOnlyList<PaiementRecuOrg> _historique = Array.Empty<PaiementRecuOrg>();

    // Fiche : modifiée librement, enregistrée d'un seul geste.
    private string _nomLegal = "";
    /// <summary>
    /// Rebound from the server fiche by Mettre. Edits here stay local until EnregistrerFiche sends
    /// them.
    /// </summary>
    private string _courriel = "";
    private bool _percevoir;
    /// <summary>
    /// Editable tax rows. The UI stops offering new rows at three, and EnregistrerFiche also keeps
    /// at most three.
    /// </summary>
    private List<Taxe> _taxes = new();
    /// <summary>
    /// Organisation id whose data was last loaded. It starts at -1, so the first parameter set
    /// always triggers a read for any real id.
    /// </summary>
    private long _lue = -1;

    /// <summary>
    /// The render tree is written by hand with one fixed sequence number per source position, which
    /// Blazor uses to diff renders. Elements inside loops reuse the same numbers on each pass, and
    /// any new element needs its own unused number.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "section");
        builder.AddAttribute(1, "class", "cadre paiements-org");
        builder.OpenElement(2, "h2");
        builder.AddAttribute(3, "class", "titre");
        builder.AddContent(4, T.X("Paiements"));
        builder.CloseElement();
        builder.AddMarkupContent(5, "\n    ");
        builder.OpenComponent<Bandeau>(6);
        builder.AddComponentParameter(7, "Erreur", _erreur);
        builder.AddComponentParameter(8, "Info", _info);
        builder.CloseComponent();

        // Three states: nothing loaded yet or the read failed, an organisation marked Maison that
        // only shows the server's message, or the full payment screen.
        if (_p is null)
        {
            builder.OpenElement(9, "p");
            builder.AddAttribute(10, "class", "vide");
            builder.AddContent(11, _lu ? T.X("Le serveur n'a pas répondu pour les paiements.") : T.X("Lecture…"));
            builder.CloseElement();
        }
        else if (_p.Maison)
        {
            builder.OpenElement(12, "p");
            builder.AddContent(13, _p.Message);
            builder.CloseElement();
        }
        else
        {
            builder.OpenElement(14, "p");
            builder.OpenElement(15, "strong");
            // The "0.##" format drops zeros that add nothing: 10 shows as "10", 7.5 as "7.5" and
            // 3.333 as "3.33". The decimal separator follows the current culture.
            builder.AddContent(16, T.F("Commission de la plateforme : {0} % de chaque inscription (tes taxes te restent).",
                _p.CommissionPct.ToString("0.##")));
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(17, "\n        ");
            builder.OpenElement(18, "p");
            builder.AddAttribute(19, "class", "sous-texte");
            builder.AddContent(20, T.X("L'argent va directement sur le compte Stripe de ton organisation. L'application ne voit jamais ta clé ni ton numéro de compte : tu te connectes chez Stripe."));
            builder.CloseElement();

            // Any mode other than exactly "live" is shown and treated as test.
            var reel = _p.Mode == "live";
            builder.OpenElement(21, "div");
            builder.AddAttribute(22, "class", "mode-org");
            builder.OpenElement(23, "span");
            builder.AddContent(24, T.X("Mode :"));
            builder.CloseElement();
            builder.AddMarkupContent(25, "\n            ");
            builder.OpenElement(26, "strong");
            builder.AddAttribute(27, "class", reel ? "mode-reel" : "mode-test");
            builder.AddContent(28, reel ? T.X("Réel (vrais paiements)") : T.X("Test (carte 4242…, rien n'est débité)"));
            builder.CloseElement();
            // Leaving live needs no confirmation. Going live needs a first click that sets
            // _confirmerReel and then a second click on "Oui, passer en réel".
            if (reel)
            {
                builder.OpenElement(29, "button");
                builder.AddAttribute(30, "class", "bouton-plume");
                builder.AddAttribute(31, "type", "button");
                builder.AddAttribute(32, "disabled", _occupe);
                builder.AddAttribute(33, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ChangerMode("test")));
                builder.AddContent(34, T.X("Revenir en test"));
                builder.CloseElement();
            }
            else if (_confirmerReel)
            {
                builder.OpenElement(35, "span");
                builder.AddAttribute(36, "class", "avertissement");
                builder.AddMarkupContent(37, "⚠ ");
                builder.AddContent(38, T.X("Les inscriptions seront débitées pour vrai sur la carte des capitaines."));
                builder.CloseElement();
                builder.AddMarkupContent(39, "\n                ");
                builder.OpenElement(40, "button");
                builder.AddAttribute(41, "class", "bouton");
                builder.AddAttribute(42, "type", "button");
                builder.AddAttribute(43, "disabled", _occupe);
                builder.AddAttribute(44, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ChangerMode("live")));
                builder.AddContent(45, T.X("Oui, passer en réel"));
                builder.CloseElement();
                builder.AddMarkupContent(46, "\n                ");
                builder.OpenElement(47, "button");
                builder.AddAttribute(48, "class", "bouton-plume");
                builder.AddAttribute(49, "type", "button");
                builder.AddAttribute(50, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { _confirmerReel = false; }));
                builder.AddContent(51, T.X("Annuler"));
                builder.CloseElement();
            }
            else
            {
                // A missing LiveDisponible counts as false. The button is then disabled and its
                // title tells the user to connect the live account first.
                var liveDisponible = _p.LiveDisponible.GetValueOrDefault();
                builder.OpenElement(52, "button");
                builder.AddAttribute(53, "class", "bouton-plume");
                builder.AddAttribute(54, "type", "button");
                builder.AddAttribute(55, "disabled", _occupe || !liveDisponible);
                builder.AddAttribute(56, "title", !liveDisponible ? T.X("Connecte d'abord ton compte Stripe réel.") : "");
                builder.AddAttribute(57, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { _confirmerReel = true; }));
                builder.AddContent(58, T.X("Passer en réel"));
                builder.CloseElement();
            }
            builder.CloseElement();

            builder.OpenElement(59, "div");
            builder.AddAttribute(60, "class", "grille-2");
            (string Mode, string Titre)[] comptes =
            [
                ("test", T.X("Compte Stripe de test")),
                ("live", T.X("Compte Stripe réel")),
            ];
            foreach (var (mode, titre) in comptes)
            {
                // Reads the state of the matching account, test or live. A missing Comptes or a
                // missing entry gives null, which EtatCompte renders as "no account connected" and
                // which gets no colour class.
                var etat = mode == "live" ? _p.Comptes?.Live : _p.Comptes?.Test;
                builder.OpenElement(61, "div");
                builder.AddAttribute(62, "class", "compte-stripe");
                builder.OpenElement(63, "h3");
                builder.AddAttribute(64, "class", "sous-titre");
                builder.AddContent(65, titre);
                builder.CloseElement();
                builder.AddMarkupContent(66, "\n                    ");
                builder.OpenElement(67, "p");
                builder.OpenElement(68, "span");
                // "pret" gets the green label, "a_terminer" the gold one, and any other value gets
                // only the base class.
                builder.AddAttribute(69, "class", "etiquette " + (etat == "pret" ? "vert" : etat == "a_terminer" ? "or" : ""));
                builder.AddContent(70, EtatCompte(etat));
                builder.CloseElement();
                builder.CloseElement();
                builder.AddMarkupContent(71, "\n                    ");
                builder.OpenElement(72, "div");
                builder.AddAttribute(73, "class", "ligne-actions");
                // Connecting is offered until the account is "pret". The same button becomes
                // "resume" when Stripe reported the connection as unfinished.
                if (etat != "pret")
                {
                    builder.OpenElement(74, "button");
                    builder.AddAttribute(75, "class", "bouton");
                    builder.AddAttribute(76, "type", "button");
                    builder.AddAttribute(77, "disabled", _occupe);
                    builder.AddAttribute(78, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Connecter(mode)));
                    builder.AddContent(79, etat == "a_terminer" ? T.X("Reprendre la connexion") : T.X("Connecter mon Stripe"));
                    builder.CloseElement();
                }
                builder.OpenElement(80, "button");
                builder.AddAttribute(81, "class", "bouton-plume");
                builder.AddAttribute(82, "type", "button");
                builder.AddAttribute(83, "disabled", _occupe);
                builder.AddAttribute(84, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Verifier(mode)));
                builder.AddContent(85, T.X("Vérifier"));
                builder.CloseElement();
                // Disconnecting is only offered for an account that is ready or half-connected.
                // Its first click stores the mode in _oublier, and only the second click calls
                // Oublier. Since _oublier holds one mode, only one account can be waiting for
                // confirmation at a time.
                if (etat is "pret" or "a_terminer")
                {
                    if (_oublier == mode)
                    {
                        builder.OpenElement(86, "span");
                        builder.AddAttribute(87, "class", "avertissement");
                        builder.AddContent(88, T.X("Déconnecter ce compte Stripe tout de suite ? Plus aucun paiement n'y partira. Les paiements déjà reçus restent remboursables."));
                        builder.CloseElement();
                        builder.AddMarkupContent(89, "\n                                ");
                        builder.OpenElement(90, "button");
                        builder.AddAttribute(91, "class", "bouton danger");
                        builder.AddAttribute(92, "type", "button");
                        builder.AddAttribute(93, "disabled", _occupe);
                        builder.AddAttribute(94, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Oublier(mode)));
                        builder.AddContent(95, T.X("Oui, déconnecter"));
                        builder.CloseElement();
                        builder.AddMarkupContent(96, "\n                                ");
                        builder.OpenElement(97, "button");
                        builder.AddAttribute(98, "class", "bouton-plume");
                        builder.AddAttribute(99, "type", "button");
                        builder.AddAttribute(100, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { _oublier = null; }));
                        builder.AddContent(101, T.X("Annuler"));
                        builder.CloseElement();
                    }
                    else
                    {
                        builder.OpenElement(102, "button");
                        builder.AddAttribute(103, "class", "bouton-plume danger");
                        builder.AddAttribute(104, "type", "button");
                        builder.AddAttribute(105, "disabled", _occupe);
                        builder.AddAttribute(106, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { _oublier = mode; }));
                        builder.AddContent(107, T.X("Changer ma clé"));
                        builder.CloseElement();
                    }
                }
                builder.CloseElement();
                builder.CloseElement();
            }
            builder.CloseElement();

            builder.OpenElement(108, "details");
            builder.AddAttribute(109, "class", "fiche-paiement");
            builder.OpenElement(110, "summary");
            builder.AddContent(111, T.X("Fiche de l'organisation (facultative) : nom légal, courriel, taxes"));
            builder.CloseElement();
            builder.AddMarkupContent(112, "\n            ");
            builder.OpenElement(113, "form");
            builder.AddAttribute(114, "class", "formulaire");
            // Submitting the form saves the whole fiche in one call through EnregistrerFiche. The
            // default browser submit is prevented so the page does not reload.
            builder.AddAttribute(115, "onsubmit", EventCallback.Factory.Create<EventArgs>(this, EnregistrerFiche));
            builder.AddEventPreventDefaultAttribute(116, "onsubmit", true);
            builder.OpenElement(117, "div");
            builder.AddAttribute(118, "class", "grille-2");
            builder.OpenElement(119, "label");
            builder.AddAttribute(120, "class", "champ");
            builder.OpenElement(121, "span");
            builder.AddContent(122, T.X("Nom légal"));
            builder.CloseElement();
            builder.OpenElement(123, "input");
            builder.AddAttribute(124, "maxlength", "120");
            builder.AddAttribute(125, "value", BindConverter.FormatValue(_nomLegal));
            // Each input is bound on change, not on every keystroke. Typed text only reaches the
            // field when the input loses focus or the form is submitted.
            builder.AddAttribute(126, "onchange", EventCallback.Factory.CreateBinder(this, (string v) => _nomLegal = v, _nomLegal));
            builder.SetUpdatesAttributeName("value");
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(127, "\n                    ");
            builder.OpenElement(128, "label");
            builder.AddAttribute(129, "class", "champ");
            builder.OpenElement(130, "span");
            builder.AddContent(131, T.X("Courriel des reçus"));
            builder.CloseElement();
            builder.OpenElement(132, "input");
            builder.AddAttribute(133, "type", "email");
            builder.AddAttribute(134, "maxlength", "160");
            builder.AddAttribute(135, "value", BindConverter.FormatValue(_courriel));
            builder.AddAttribute(136, "onchange", EventCallback.Factory.CreateBinder(this, (string v) => _courriel = v, _courriel));
            builder.SetUpdatesAttributeName("value");
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(137, "\n                ");
            builder.OpenElement(138, "label");
            builder.AddAttribute(139, "class", "case");
            builder.OpenElement(140, "input");
            builder.AddAttribute(141, "type", "checkbox");
            builder.AddAttribute(142, "checked", BindConverter.FormatValue(_percevoir));
            builder.AddAttribute(143, "onchange", EventCallback.Factory.CreateBinder(this, (bool v) => _percevoir = v, _percevoir));
            builder.SetUpdatesAttributeName("checked");
            builder.CloseElement();
            builder.AddContent(144, T.X("Percevoir les taxes (seulement celles qui ont un numéro)"));
            builder.CloseElement();

            // Each row binds directly to the properties of its own mutable Taxe object, so an edit
            // changes the list entry in place.
            foreach (var t in _taxes)
            {
                builder.OpenElement(145, "div");
                builder.AddAttribute(146, "class", "grille-3");
                builder.OpenElement(147, "label");
                builder.AddAttribute(148, "class", "champ");
                builder.OpenElement(149, "span");
                builder.AddContent(150, T.X("Taxe"));
                builder.CloseElement();
                builder.OpenElement(151, "input");
                builder.AddAttribute(152, "maxlength", "20");
                builder.AddAttribute(153, "value", BindConverter.FormatValue(t.Nom));
                builder.AddAttribute(154, "onchange", EventCallback.Factory.CreateBinder(this, (string v) => t.Nom = v, t.Nom));
                builder.SetUpdatesAttributeName("value");
                builder.CloseElement();
                builder.CloseElement();
                builder.AddMarkupContent(155, "\n                        ");
                builder.OpenElement(156, "label");
                builder.AddAttribute(157, "class", "champ");
                builder.OpenElement(158, "span");
                builder.AddContent(159, T.X("Numéro d'inscription"));
                builder.CloseElement();
                builder.OpenElement(160, "input");
                builder.AddAttribute(161, "maxlength", "40");
                builder.AddAttribute(162, "value", BindConverter.FormatValue(t.Numero));
                builder.AddAttribute(163, "onchange", EventCallback.Factory.CreateBinder(this, (string v) => t.Numero = v, t.Numero));
                builder.SetUpdatesAttributeName("value");
                builder.CloseElement();
                builder.CloseElement();
                builder.AddMarkupContent(164, "\n                        ");
                builder.OpenElement(165, "label");
                builder.AddAttribute(166, "class", "champ");
                builder.OpenElement(167, "span");
                builder.AddContent(168, T.X("Taux (%)"));
                builder.CloseElement();
                builder.OpenElement(169, "input");
                builder.AddAttribute(170, "type", "number");
                builder.AddAttribute(171, "step", "0.001");
                builder.AddAttribute(172, "min", "0");
                builder.AddAttribute(173, "max", "30");
                // The rate is formatted and parsed with the invariant culture, so "9.975"
                // round-trips whatever the UI culture is. The min and max of 0 and 30 are only
                // browser hints and are not checked here.
                builder.AddAttribute(174, "value", BindConverter.FormatValue(t.Taux, CultureInfo.InvariantCulture));
                builder.AddAttribute(175, "onchange", EventCallback.Factory.CreateBinder(this, (double v) => t.Taux = v, t.Taux, CultureInfo.InvariantCulture));
                builder.SetUpdatesAttributeName("value");
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
            }

            builder.OpenElement(176, "div");
            builder.AddAttribute(177, "class", "ligne-actions");
            // The add button disappears at three rows, which matches the Take(3) limit in
            // EnregistrerFiche.
            if (_taxes.Count < 3)
            {
                builder.OpenElement(178, "button");
                builder.AddAttribute(179, "class", "bouton-plume");
                builder.AddAttribute(180, "type", "button");
                builder.AddAttribute(181, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { _taxes.Add(new Taxe()); }));
                builder.AddContent(182, "+ ");
                builder.AddContent(183, T.X("Une taxe"));
                builder.CloseElement();
            }
            builder.OpenElement(184, "button");
            builder.AddAttribute(185, "class", "bouton");
            builder.AddAttribute(186, "type", "submit");
            builder.AddAttribute(187, "disabled", _occupe);
            builder.AddContent(188, T.X("Enregistrer la fiche"));
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(189, "\n                ");
            builder.OpenElement(190, "p");
            builder.AddAttribute(191, "class", "sous-texte");
            builder.AddContent(192, T.X("Gardée chiffrée sur le serveur."));
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();

            if (_historique.Count > 0)
            {
                builder.OpenElement(193, "h3");
                builder.AddAttribute(194, "class", "sous-titre");
                builder.AddContent(195, T.X("Inscriptions payées"));
                builder.CloseElement();
                builder.AddMarkupContent(196, "\n            ");
                builder.OpenElement(197, "ul");
                builder.AddAttribute(198, "class", "liste");
                foreach (var m in _historique)
                {
                    builder.OpenElement(199, "li");
                    builder.OpenElement(200, "span");
                    builder.AddAttribute(201, "class", "liste-corps");
                    builder.OpenElement(202, "strong");
                    builder.AddContent(203, "[");
                    // Tag, team name and tournament name may be null and then render as empty
                    // text.
                    builder.AddContent(204, m.Equipe?.Tag);
                    builder.AddContent(205, "] ");
                    builder.AddContent(206, m.Equipe?.Nom);
                    builder.CloseElement();
                    builder.AddMarkupContent(207, " · ");
                    builder.AddContent(208, m.Tournoi?.Nom);
                    builder.AddMarkupContent(209, "\n                            ");
                    builder.OpenElement(210, "span");
                    builder.AddAttribute(211, "class", "sous-texte");
                    builder.AddMarkupContent(212, "· ");
                    builder.AddContent(213, m.Montant);
                    builder.AddContent(214, " (+ ");
                    builder.AddContent(215, m.Taxes);
                    builder.AddMarkupContent(216, ") · ");
                    builder.AddContent(217, T.F("commission {0}", m.Commission));
                    // Only shown when a payment date exists. The date is converted to local time
                    // and formatted as day and month name in the current culture, with no year.
                    builder.AddContent(218, m.PayeLe is { } payeLe ? " · " + payeLe.ToLocalTime().ToString("d MMMM") : "");
                    builder.AddContent(219, m.Mode == "test" ? " · test" : "");
                    builder.CloseElement();
                    builder.CloseElement();
                    builder.AddMarkupContent(220, "\n                        ");
                    builder.OpenElement(221, "span");
                    builder.AddAttribute(222, "class", "etiquette " + (m.Etat == "paye" ? "vert" : ""));
                    // Known states get a label, and any other state string is shown as it is.
                    builder.AddContent(223, m.Etat switch
                    {
                        "paye" => T.X("payé"),
                        "remboursement" => T.X("remboursement en cours"),
                        "rembourse" => T.X("remboursé"),
                        _ => m.Etat,
                    });
                    builder.CloseElement();
                    builder.CloseElement();
                }
                builder.CloseElement();
            }
        }
        builder.CloseElement();
    }

    /// <summary>
    /// Reading only when the id really changes keeps a parent re-render from throwing away unsaved
    /// form edits. The form fields are cleared first so that, if the new organisation has no fiche,
    /// Mettre fills in the default taxes instead of keeping the previous organisation's values.
    /// </summary>
    protected override async Task OnParametersSetAsync()
    {
        if (_lue == OrganisationId) return;
        _lue = OrganisationId;
        _nomLegal = "";
        _courriel = "";
        _percevoir = false;
        _taxes = new();
        await Lire();
    }

    /// <summary>
    /// The history is only requested once the main read succeeded for a non-Maison organisation.
    /// Only ApiErreur is caught here: it clears _p and puts the message in the banner.
    /// </summary>
    private async Task Lire()
    {
        try
        {
            Mettre(await Api.PaiementsOrgAsync(OrganisationId));
            _historique = _p is { Maison: false }
                ? await Api.HistoriquePaiementsOrgAsync(OrganisationId)
                : Array.Empty<PaiementRecuOrg>();
        }
        catch (ApiErreur e)
        {
            _p = null;
            _erreur = e.Message;
        }
        // Set after both the success and the ApiErreur paths, so the empty state changes from
        // "reading" to "server did not answer".
        _lu = true;
    }

    /// <summary>
    /// Called with every server reply, so the shown state always follows the last response. The
    /// form is only overwritten when the reply contains a fiche; otherwise the current edits are
    /// kept.
    /// </summary>
    private void Mettre(PaiementsOrg p)
    {
        _p = p;
        if (p.Fiche is { } fiche)
        {
            _nomLegal = fiche.NomLegal ?? "";
            _courriel = fiche.Courriel ?? "";
            _percevoir = fiche.PercevoirTaxes;
            _taxes = (fiche.Taxes ?? Array.Empty<TaxeOrg>())
                .Select(t => new Taxe { Nom = t.Nom, Numero = t.Numero ?? "", Taux = t.Taux })
                .ToList();
        }
        // An empty tax list, whether the fiche has no taxes or no fiche was ever loaded, is
        // replaced with two default rows, TPS at 5 and TVQ at 9.975. A fiche saved with no taxes
        // therefore shows these rows again after reloading.
        if (_taxes.Count == 0)
        {
            _taxes =
            [
                new Taxe { Nom = "TPS", Taux = 5 },
                new Taxe { Nom = "TVQ", Taux = 9.975 },
            ];
        }
    }

    /// <summary>
    /// Any state other than the two known ones, including null, is shown as no connected account.
    /// </summary>
    private static string EtatCompte(string? etat) => etat switch
    {
        "pret" => T.X("Prêt : les inscriptions peuvent être payées"),
        "a_terminer" => T.X("Connexion à terminer chez Stripe"),
        _ => T.X("Aucun compte connecté"),
    };

    /// <summary>
    /// Shared wrapper for every action. The success text is only shown when the action did not set
    /// _erreur itself; Connecter relies on this to report a refused address without also showing
    /// its success message. An ApiErreur becomes the banner message, and _occupe is always cleared
    /// in finally, even when the call throws.
    /// </summary>
    private async Task Faire(Func<Task> action, string? succes = null)
    {
        _occupe = true;
        _erreur = null;
        _info = null;
        try
        {
            await action();
            if (_erreur is null) _info = succes;
        }
        catch (ApiErreur e)
        {
            _erreur = e.Message;
        }
        finally
        {
            _occupe = false;
        }
    }

    /// <summary>
    /// The server returns the full updated state. The confirmation flag is only cleared after a
    /// successful call, so a failed switch to live leaves the confirmation buttons showing.
    /// </summary>
    private Task ChangerMode(string mode) => Faire(async () =>
    {
        Mettre(await Api.ChangerModePaiementOrgAsync(OrganisationId, mode));
        _confirmerReel = false;
    }, mode == "live" ? T.X("Mode réel : les inscriptions sont payées pour vrai.") : T.X("Mode test."));

    /// <summary>
    /// The server returns the address to open. It must parse as an absolute URI and pass
    /// PagesStripe.EstConnexion; otherwise the attempt is logged, the user gets an error, and
    /// nothing is opened.
    /// </summary>
    private Task Connecter(string mode) => Faire(async () =>
    {
        if (!Uri.TryCreate(await Api.ConnecterStripeOrgAsync(OrganisationId, mode), UriKind.Absolute, out var adresse)
            || !PagesStripe.EstConnexion(adresse))
        {
            Journal.Noter(new InvalidOperationException("Adresse de connexion Stripe refusée."), "Paiements de l'organisation");
            _erreur = T.X("La connexion à Stripe n'a pas pu s'ouvrir en toute sécurité. Réessaie plus tard ou écris au support.");
            return;
        }
        // Passes both the return path to the organisations tab and the Stripe address. The user
        // then comes back and uses Verifier to load the new account state.
        await Site.OuvrirPuisAsync("/tableau?tab=organisations", adresse);
    }, T.X("Stripe s'ouvre : termine la connexion là-bas, puis reviens et clique « Vérifier »."));

    /// <summary>
    /// Asks the server to read this mode's account state again and shows whatever it returns.
    /// </summary>
    private Task Verifier(string mode) => Faire(async () =>
    {
        Mettre(await Api.VerifierStripeOrgAsync(OrganisationId, mode));
    }, T.X("État du compte relu chez Stripe."));

    private Task Oublier(string mode) => Faire(async () =>
    {
        // The confirmation is only cleared once the call succeeds. If the call fails, the
        // confirmation buttons stay showing.
        Mettre(await Api.OublierStripeOrgAsync(OrganisationId, mode));
        _oublier = null;
    }, T.X("Le compte Stripe est déconnecté. Tu peux en connecter un autre."));

    private Task EnregistrerFiche() => Faire(async () =>
    {
        // Rows whose name is blank after trimming are dropped, and at most three are kept. An
        // empty number is sent as null. For example, rows named "TPS ", "" and "TVQ" become "TPS"
        // and "TVQ".
        var taxes = _taxes
            .Where(t => t.Nom.Trim().Length > 0)
            .Take(3)
            .Select(t => new TaxeOrg(t.Nom.Trim(), t.Numero.Trim().Length > 0 ? t.Numero.Trim() : null, t.Taux))
            .ToList();
        // The saved fiche comes back in the reply and passes through Mettre, so the form shows
        // exactly what the server kept.
        Mettre(await Api.ChangerFichePaiementOrgAsync(OrganisationId,
            new FichePaiementOrg(_nomLegal.Trim(), _courriel.Trim(), _percevoir, taxes)));
    }, T.X("Fiche enregistrée."));

    /// <summary>
    /// Mutable editing row used by the form bindings. It is copied from the server's TaxeOrg values
    /// when read and back into TaxeOrg values when saved.
    /// </summary>
    private sealed class Taxe
    {
        public double Taux { get; set; }
        public string Nom { get; set; } = "";
        public string Numero { get; set; } = "";
    }
}
