/*
 * Renders and drives a Blazor page where a coach edits their public coaching profile, manages
 * offers, sets up how they get paid and reads their orders, all held in private fields.
 * ChargerAsync reads the active tab from the query string, loads orders and the coach record,
 * copies that record into the editable fields through Remplir, then asks the API for a price
 * breakdown. BuildRenderTree draws one of four tabs from those fields, and inputs write straight
 * back into them through binders. Each save handler sends its fields to the API inside Agir and
 * hands the returned record to Mettre, which replaces only _moi, so typed values stay in the
 * forms. Handlers that change the donation or taxes run Calculer again so the breakdown table
 * matches.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using garnevan.sydario.com.Components.Grimoire;
using garnevan.sydario.com.Services;
using garnevan.sydario.com.Services.Api;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace garnevan.sydario.com.Components.Pages;

/// <summary>
/// Le coaching du coach : sa fiche (active ou non), ses offres, ses paiements
/// (carte via Stripe sur son propre compte, Interac, versements), ses taxes,
/// un don facultatif, l'image de sa carte, puis ses commandes.
/// </summary>
[Route("/mon-coaching")]
public class MonCoachingPage : PageGrimoire
{
    /// <summary>
    /// Navigation helper used only by ConnecterStripe, to open the Stripe address once it has
    /// passed the checks there.
    /// </summary>
    [Inject] private NavigationSite Site { get; set; } = null!;

    /// <summary>
    /// Current tab key: "fiche", "offres", "paiements" or "commandes". It is set by the tab strip,
    /// by the shortcut buttons in the missing-items box and by the onglet query parameter; any
    /// other value renders the profile view through the switch's default branch.
    /// </summary>
    private string _onglet = "fiche";
    /// <summary>
    /// Coach record last returned by the API. While it is null after loading, every tab except
    /// orders shows the could-not-read message. Remplir sets it at load and Mettre replaces it
    /// after each save.
    /// </summary>
    private MonCoaching? _moi;
    /// <summary>
    /// Purchases and received orders, loaded once in ChargerAsync; it stays null when that call
    /// fails, and both lists then render as empty.
    /// </summary>
    private CommandesCoaching? _commandes;

    // Fiche.
    private bool _actif;
    /// <summary>
    /// Profile form fields, filled from the record by Remplir; _titre falls back to "coach" when
    /// the record carries no title.
    /// </summary>
    private string _titre = "coach", _accroche = "", _presentation = "", _conditions = "", _regles = "";
    /// <summary>
    /// An empty string means no rank bound and matches the dash option of both rank selects.
    /// </summary>
    private string _rangMin = "", _rangMax = "";
    /// <summary>
    /// Multi-choice sets edited in place by the Cases fragments and turned into arrays by
    /// EnregistrerFiche. Remplir replaces these instances, and each render captures whichever
    /// instances are current.
    /// </summary>
    private HashSet<string> _postes = [], _langues = [], _moyens = [];

    // Ajout / modification d'une offre.
    private long? _offreId;
    /// <summary>
    /// Offer form fields kept as typed text; _oPrix becomes cents only on save, through Cents.
    /// NouvelleOffre restores these same starting values.
    /// </summary>
    private string _oTitre = "", _oPrix = "", _oFrequence = "seance", _oDetails = "", _oFacon = "";
    /// <summary>
    /// Nullable so that clearing the number input binds to no duration instead of zero; 60 minutes
    /// is the starting value for a new offer.
    /// </summary>
    private int? _oMinutes = 60;
    /// <summary>
    /// Number of games in the offer, 0 meaning none; EnregistrerOffre clamps it to 0–20 before
    /// sending, the same bounds as its input.
    /// </summary>
    private int _oParties;

    // Interac.
    private string _iAdresse = "", _iQuestion = "", _iReponse = "";

    // Taxes + don.
    private bool _percevoir;
    /// <summary>
    /// Editable tax rows, at most three through the add button; when the record holds no taxes,
    /// Remplir seeds two rows at 5 and 9.975.
    /// </summary>
    private List<TaxeEdition> _taxes = [];
    /// <summary>
    /// Donation percentage from the 0–50 slider; every slider move sends it to the calculator, but
    /// only EnregistrerDon saves it.
    /// </summary>
    private double _don;

    // Calcul du prix.
    private string _calculPrix = "30";
    /// <summary>
    /// Last breakdown from the API, or null when the price is out of range or the call failed; null
    /// hides the whole table and both detail lists.
    /// </summary>
    private CalculsCoaching? _calcul;

    /// <summary>Les quatre onglets, dans l'ordre de la page.</summary>
    private static IReadOnlyList<(string Valeur, string Libelle)> OngletsChoix =>
    [
        ("fiche", T.X("Ma fiche")), ("offres", T.X("Mes offres")),
        ("paiements", T.X("Être payé")), ("commandes", T.X("Commandes")),
    ];

    /// <summary>
    /// Builds the page with sequence numbers fixed per source position, which Blazor's diffing
    /// compares between renders; loops reuse the same numbers on each pass. After header, tab strip
    /// and banner, one view is drawn: a loading indicator while Charge is set, the orders tab, a
    /// message when the record could not be read, or the chosen tab for the loaded record.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder b)
    {
        b.OpenComponent<PageTitle>(0);
        // The title text goes in as a child fragment, since PageTitle renders its ChildContent
        // into the document title.
        b.AddComponentParameter(1, "ChildContent", (RenderFragment)(t => t.AddContent(2, T.X("Mon coaching"))));
        b.CloseComponent();
        b.AddMarkupContent(3, "\n\n\n");
        b.OpenElement(4, "div");
        b.AddAttribute(5, "class", "ecran");

        b.OpenComponent<EnTete>(6);
        b.AddComponentParameter(7, "Rubrique", "Magistri");
        b.AddComponentParameter(8, "Titre", T.X("Mon coaching"));
        b.AddComponentParameter(9, "SousTitre", T.X("Offre tes séances, sois payé directement, et suis tes commandes."));
        // The header's extra content is a single link back to the list of coaches.
        b.AddComponentParameter(10, "ChildContent", (RenderFragment)(t =>
        {
            t.OpenElement(11, "a");
            t.AddAttribute(12, "class", "bouton-plume");
            t.AddAttribute(13, "href", "coachs");
            t.AddContent(14, T.X("Les coachs"));
            t.CloseElement();
        }));
        b.CloseComponent();
        b.AddMarkupContent(15, "\n    ");

        b.OpenComponent<Onglets>(16);
        b.AddComponentParameter(17, "Choix", OngletsChoix);
        b.AddComponentParameter(18, "Actif", _onglet);
        // The tab strip reports a click through ActifChanged; only _onglet changes, and the
        // re-render that follows the callback draws the new tab from data already loaded.
        b.AddComponentParameter(19, "ActifChanged", EventCallback.Factory.Create<string>(this, o => { _onglet = o; }));
        b.CloseComponent();
        b.AddMarkupContent(20, "\n    ");

        b.OpenComponent<Bandeau>(21);
        // Handlers and ChargerAsync set Erreur and Info, so the banner shows their messages above
        // whichever tab is open.
        b.AddComponentParameter(22, "Erreur", Erreur);
        b.AddComponentParameter(23, "Info", Info);
        b.CloseComponent();

        // Charge is tested first, so no branch reads _moi or _commandes before loading ends.
        if (Charge)
        {
            b.OpenComponent<Chargement>(24);
            b.CloseComponent();
        }
        else if (_onglet == "commandes")
        {
            // The orders tab is drawn before the null test on _moi, so it works even when the
            // coach record could not be read; absent lists fall back to empty arrays.
            b.OpenElement(25, "div");
            b.AddAttribute(26, "class", "grille-2");
            b.OpenElement(27, "section");
            b.AddAttribute(28, "class", "cadre");
            b.OpenElement(29, "h2");
            b.AddAttribute(30, "class", "titre");
            b.AddContent(31, T.X("Mes achats"));
            b.CloseElement();
            b.AddMarkupContent(32, "\n                ");
            // true selects the purchase wording and names the coach on each row.
            b.AddContent(33, Lignes(_commandes?.Achats ?? [], true));
            b.CloseElement();
            b.AddMarkupContent(34, "\n            ");
            b.OpenElement(35, "section");
            b.AddAttribute(36, "class", "cadre");
            b.OpenElement(37, "h2");
            b.AddAttribute(38, "class", "titre");
            b.AddContent(39, T.X("Commandes reçues"));
            b.CloseElement();
            b.AddMarkupContent(40, "\n                ");
            // false selects the received-order wording and names the student on each row.
            b.AddContent(41, Lignes(_commandes?.Recues ?? [], false));
            b.CloseElement();
            b.CloseElement();
        }
        else if (_moi is not { } moi)
        {
            // Reached only once loading has ended with _moi still null, on any tab other than
            // orders.
            b.OpenElement(42, "p");
            b.AddAttribute(43, "class", "vide-grand");
            b.AddContent(44, T.X("Ta fiche de coach n'a pas pu être lue."));
            b.CloseElement();
        }
        else
        {
            // Ce qui empêche encore la fiche de paraître dans la liste des coachs.
            if (moi.Manque is { Count: > 0 } manque)
            {
                // This box sits above every tab of the loaded record, so the coach sees what is
                // missing wherever they are.
                b.OpenElement(45, "section");
                b.AddAttribute(46, "class", "cadre encadre-manque");
                b.OpenElement(47, "p");
                b.OpenElement(48, "strong");
                b.AddContent(49, T.X("Ta fiche n'apparaît pas encore dans la liste des coachs. Il te manque :"));
                b.CloseElement();
                b.CloseElement();
                b.AddMarkupContent(50, "\n                ");
                b.OpenElement(51, "ul");
                foreach (var raison in manque)
                {
                    // Known reason keys get a translated line plus a way to act; the buttons only
                    // change _onglet, so switching there reloads nothing.
                    switch (raison)
                    {
                        // The role reason links to another page, since roles are not edited on
                        // this page.
                        case "role":
                            b.OpenElement(52, "li");
                            b.AddContent(53, T.X("le rôle « Coach » (ou assistant, analyste…) dans « Qui es-tu ? »"));
                            b.AddMarkupContent(54, " — ");
                            b.OpenElement(55, "a");
                            b.AddAttribute(56, "href", "serment");
                            b.AddContent(57, T.X("Mes rôles"));
                            b.CloseElement();
                            b.CloseElement();
                            break;
                        case "actif":
                            b.OpenElement(58, "li");
                            b.AddContent(59, T.X("cocher « Ma fiche de coach est active »"));
                            b.AddMarkupContent(60, " — ");
                            b.OpenElement(61, "button");
                            b.AddAttribute(62, "class", "lien-plume");
                            b.AddAttribute(63, "type", "button");
                            b.AddAttribute(64, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { _onglet = "fiche"; }));
                            b.AddContent(65, T.X("Ma fiche"));
                            b.CloseElement();
                            b.CloseElement();
                            break;
                        case "offre":
                            b.OpenElement(66, "li");
                            b.AddContent(67, T.X("au moins une offre active"));
                            b.AddMarkupContent(68, " — ");
                            b.OpenElement(69, "button");
                            b.AddAttribute(70, "class", "lien-plume");
                            b.AddAttribute(71, "type", "button");
                            b.AddAttribute(72, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { _onglet = "offres"; }));
                            b.AddContent(73, T.X("Mes offres"));
                            b.CloseElement();
                            b.CloseElement();
                            break;
                        case "paiement":
                            b.OpenElement(74, "li");
                            b.AddContent(75, T.X("un moyen de paiement prêt (Stripe connecté ou Interac rempli)"));
                            b.AddMarkupContent(76, " — ");
                            b.OpenElement(77, "button");
                            b.AddAttribute(78, "class", "lien-plume");
                            b.AddAttribute(79, "type", "button");
                            b.AddAttribute(80, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { _onglet = "paiements"; }));
                            b.AddContent(81, T.X("Être payé"));
                            b.CloseElement();
                            b.CloseElement();
                            break;
                        // A key this switch does not know is printed raw, so a reason added on the
                        // server still appears, untranslated.
                        default:
                            b.OpenElement(82, "li");
                            b.AddContent(83, raison);
                            b.CloseElement();
                            break;
                    }
                }
                b.CloseElement();
                b.CloseElement();
            }

            // Switch on the tab key; "fiche" and every unrecognised key, such as an odd query
            // value, share the default branch.
            switch (_onglet)
            {
                case "offres":
                    b.OpenElement(84, "section");
                    b.AddAttribute(85, "class", "cadre");
                    b.OpenElement(86, "h2");
                    b.AddAttribute(87, "class", "titre");
                    // The limit falls back to 8 when the server sent no choice lists.
                    b.AddContent(88, T.F("Mes offres ({0} actives au plus)", moi.Choix?.OffresMax ?? 8));
                    b.CloseElement();
                    b.AddMarkupContent(89, "\n                    ");
                    b.OpenElement(90, "ul");
                    b.AddAttribute(91, "class", "liste");
                    // One row per offer, active or not; the edit button loads it into the form
                    // below and the toggle sends the opposite of its Active flag.
                    foreach (var offre in moi.Offres)
                    {
                        b.OpenElement(92, "li");
                        b.OpenElement(93, "span");
                        b.AddAttribute(94, "class", "liste-corps");
                        b.OpenElement(95, "strong");
                        b.AddContent(96, offre.Titre);
                        b.CloseElement();
                        b.AddContent(97, " ");
                        b.OpenElement(98, "span");
                        b.AddAttribute(99, "class", "sous-texte");
                        b.AddMarkupContent(100, "— ");
                        b.AddContent(101, TexteCoaching.Ligne(offre));
                        // Inactive offers get an extra suffix; active ones add an empty string.
                        b.AddContent(102, offre.Active ? "" : " · " + T.X("inactive"));
                        b.CloseElement();
                        b.CloseElement();
                        b.AddMarkupContent(103, "\n                                ");
                        b.OpenElement(104, "button");
                        b.AddAttribute(105, "class", "lien-plume");
                        b.AddAttribute(106, "type", "button");
                        // offre is the foreach variable, fresh for each iteration, so every
                        // button's lambda keeps its own offer.
                        b.AddAttribute(107, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Editer(offre)));
                        b.AddContent(108, T.X("Modifier"));
                        b.CloseElement();
                        b.AddMarkupContent(109, "\n                                ");
                        b.OpenElement(110, "button");
                        b.AddAttribute(111, "class", "lien-plume");
                        b.AddAttribute(112, "type", "button");
                        b.AddAttribute(113, "disabled", Occupe);
                        b.AddAttribute(114, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Basculer(offre)));
                        b.AddContent(115, offre.Active ? T.X("Désactiver") : T.X("Activer"));
                        b.CloseElement();
                        b.CloseElement();
                    }
                    b.CloseElement();
                    b.AddMarkupContent(116, "\n                    ");

                    // The same form adds and edits: _offreId picks the heading here and the API
                    // call in EnregistrerOffre.
                    b.OpenElement(117, "form");
                    b.AddAttribute(118, "class", "formulaire");
                    b.AddAttribute(119, "onsubmit", EventCallback.Factory.Create<EventArgs>(this, EnregistrerOffre));
                    // Preventing the default submit keeps the browser from posting the page,
                    // leaving the work to EnregistrerOffre.
                    b.AddEventPreventDefaultAttribute(120, "onsubmit", true);
                    b.OpenElement(121, "h3");
                    b.AddAttribute(122, "class", "sous-titre");
                    b.AddContent(123, _offreId is null ? T.X("Nouvelle offre") : T.X("Modifier l'offre"));
                    b.CloseElement();
                    b.AddMarkupContent(124, "\n                        ");
                    b.OpenElement(125, "div");
                    b.AddAttribute(126, "class", "grille-2");

                    b.OpenElement(127, "label");
                    b.AddAttribute(128, "class", "champ");
                    b.OpenElement(129, "span");
                    b.AddContent(130, T.X("Titre"));
                    b.CloseElement();
                    b.OpenElement(131, "input");
                    b.AddAttribute(132, "maxlength", "80");
                    // Two-way binding written out: the value comes from the field, onchange writes
                    // it back, and SetUpdatesAttributeName tells the renderer the browser changes
                    // this attribute itself.
                    b.AddAttribute(133, "value", BindConverter.FormatValue(_oTitre));
                    b.AddAttribute(134, "onchange", EventCallback.Factory.CreateBinder(this, v => _oTitre = v, _oTitre));
                    b.SetUpdatesAttributeName("value");
                    b.CloseElement();
                    b.CloseElement();
                    b.AddMarkupContent(135, "\n                            ");

                    b.OpenElement(136, "label");
                    b.AddAttribute(137, "class", "champ");
                    b.OpenElement(138, "span");
                    b.AddContent(139, T.X("Prix ($)"));
                    b.CloseElement();
                    b.OpenElement(140, "input");
                    b.AddAttribute(141, "inputmode", "decimal");
                    // The price stays text here; the decimal input mode only hints the keyboard,
                    // and parsing waits for Cents on save.
                    b.AddAttribute(142, "value", BindConverter.FormatValue(_oPrix));
                    b.AddAttribute(143, "onchange", EventCallback.Factory.CreateBinder(this, v => _oPrix = v, _oPrix));
                    b.SetUpdatesAttributeName("value");
                    b.CloseElement();
                    b.CloseElement();
                    b.AddMarkupContent(144, "\n                            ");

                    b.OpenElement(145, "label");
                    b.AddAttribute(146, "class", "champ");
                    b.OpenElement(147, "span");
                    b.AddContent(148, T.X("Fréquence de paiement"));
                    b.CloseElement();
                    b.AddMarkupContent(149, "\n                                ");
                    b.OpenElement(150, "select");
                    b.AddAttribute(151, "value", BindConverter.FormatValue(_oFrequence));
                    b.AddAttribute(152, "onchange", EventCallback.Factory.CreateBinder(this, v => _oFrequence = v, _oFrequence));
                    b.SetUpdatesAttributeName("value");
                    // Options come from the server's frequency map; without it the select is empty
                    // and _oFrequence keeps "seance".
                    foreach (var (valeur, libelle) in moi.Choix?.Frequences ?? new Dictionary<string, string>())
                    {
                        b.OpenElement(153, "option");
                        b.AddAttribute(154, "value", valeur);
                        b.AddContent(155, libelle);
                        b.CloseElement();
                    }
                    b.CloseElement();
                    b.CloseElement();
                    b.AddMarkupContent(156, "\n                            ");

                    b.OpenElement(157, "label");
                    b.AddAttribute(158, "class", "champ");
                    b.OpenElement(159, "span");
                    b.AddContent(160, T.X("Durée (minutes)"));
                    b.CloseElement();
                    b.OpenElement(161, "input");
                    b.AddAttribute(162, "type", "number");
                    b.AddAttribute(163, "min", "0");
                    b.AddAttribute(164, "max", "600");
                    // Invariant culture keeps the number format independent of the display
                    // language; an empty input binds to null.
                    b.AddAttribute(165, "value", BindConverter.FormatValue(_oMinutes, CultureInfo.InvariantCulture));
                    b.AddAttribute(166, "onchange", EventCallback.Factory.CreateBinder(this, v => _oMinutes = v, _oMinutes, CultureInfo.InvariantCulture));
                    b.SetUpdatesAttributeName("value");
                    b.CloseElement();
                    b.CloseElement();
                    b.AddMarkupContent(167, "\n                            ");

                    b.OpenElement(168, "label");
                    b.AddAttribute(169, "class", "champ");
                    b.OpenElement(170, "span");
                    b.AddContent(171, T.X("Nombre de parties (0 = aucune)"));
                    b.CloseElement();
                    b.OpenElement(172, "input");
                    b.AddAttribute(173, "type", "number");
                    b.AddAttribute(174, "min", "0");
                    b.AddAttribute(175, "max", "20");
                    b.AddAttribute(176, "value", BindConverter.FormatValue(_oParties, CultureInfo.InvariantCulture));
                    // Unlike minutes, parties is a plain int, so the input always binds to a
                    // number.
                    b.AddAttribute(177, "onchange", EventCallback.Factory.CreateBinder(this, v => _oParties = v, _oParties, CultureInfo.InvariantCulture));
                    b.SetUpdatesAttributeName("value");
                    b.CloseElement();
                    b.CloseElement();
                    b.AddMarkupContent(178, "\n                            ");

                    b.OpenElement(179, "label");
                    b.AddAttribute(180, "class", "champ");
                    b.OpenElement(181, "span");
                    b.AddContent(182, T.X("Façon"));
                    b.CloseElement();
                    b.AddMarkupContent(183, "\n                                ");
                    b.OpenElement(184, "select");
                    b.AddAttribute(185, "value", BindConverter.FormatValue(_oFacon));
                    b.AddAttribute(186, "onchange", EventCallback.Factory.CreateBinder(this, v => _oFacon = v, _oFacon));
                    b.SetUpdatesAttributeName("value");
                    // The dash option carries an empty value, stored in _oFacon as no approach
                    // chosen.
                    b.OpenElement(187, "option");
                    b.AddAttribute(188, "value");
                    b.AddMarkupContent(189, "—");
                    b.CloseElement();
                    // Without server choices a fixed list of five keys is offered, each labelled
                    // through TexteCoaching.Facon.
                    foreach (var facon in moi.Choix?.Facons?.Keys ?? ["direct", "revue", "duo", "theorie", "autre"])
                    {
                        b.OpenElement(190, "option");
                        b.AddAttribute(191, "value", facon);
                        b.AddContent(192, TexteCoaching.Facon(facon));
                        b.CloseElement();
                    }
                    b.CloseElement();
                    b.CloseElement();
                    b.CloseElement();
                    b.AddMarkupContent(193, "\n                        ");

                    b.OpenElement(194, "label");
                    b.AddAttribute(195, "class", "champ");
                    b.OpenElement(196, "span");
                    b.AddContent(197, T.X("Détails"));
                    b.CloseElement();
                    b.OpenElement(198, "textarea");
                    b.AddAttribute(199, "rows", "3");
                    b.AddAttribute(200, "maxlength", "1000");
                    b.AddAttribute(201, "value", BindConverter.FormatValue(_oDetails));
                    b.AddAttribute(202, "onchange", EventCallback.Factory.CreateBinder(this, v => _oDetails = v, _oDetails));
                    b.SetUpdatesAttributeName("value");
                    b.CloseElement();
                    b.CloseElement();
                    b.AddMarkupContent(203, "\n                        ");

                    b.OpenElement(204, "div");
                    b.AddAttribute(205, "class", "ligne-actions");
                    b.OpenElement(206, "button");
                    b.AddAttribute(207, "class", "bouton");
                    b.AddAttribute(208, "type", "submit");
                    b.AddAttribute(209, "disabled", Occupe);
                    b.AddContent(210, T.X("Enregistrer l'offre"));
                    b.CloseElement();
                    // Cancel appears only while editing; it resets the form to a new offer and
                    // leaves the saved offer untouched.
                    if (_offreId is not null)
                    {
                        b.OpenElement(211, "button");
                        b.AddAttribute(212, "class", "bouton-plume");
                        b.AddAttribute(213, "type", "button");
                        b.AddAttribute(214, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, NouvelleOffre));
                        b.AddContent(215, T.X("Annuler"));
                        b.CloseElement();
                    }
                    b.CloseElement();
                    b.CloseElement();
                    b.CloseElement();
                    break;

                case "paiements":
                    // p holds the payment state from the last record; the forms below read their
                    // current values from the separate _i, _percevoir and _taxes fields instead.
                    var p = moi.Paiement;
                    b.OpenElement(216, "div");
                    b.AddAttribute(217, "class", "grille-2");

                    // Carte, via le compte Stripe du coach.
                    b.OpenElement(218, "section");
                    b.AddAttribute(219, "class", "cadre");
                    b.OpenElement(220, "h2");
                    b.AddAttribute(221, "class", "titre");
                    b.AddContent(222, T.X("Carte (Stripe, sur ton compte)"));
                    b.CloseElement();
                    b.AddMarkupContent(223, "\n                        ");
                    b.OpenElement(224, "p");
                    b.AddAttribute(225, "class", "sous-texte");
                    b.AddContent(226, T.X("Les paiements par carte vont directement sur TON compte Stripe."));
                    b.AddMarkupContent(227, "\n                            ");
                    // Mode "test" adds a note; any other mode adds nothing.
                    b.AddContent(228, p.Mode == "test" ? T.X("(Mode test.)") : "");
                    b.CloseElement();
                    b.AddMarkupContent(229, "\n                        ");
                    b.OpenElement(230, "p");
                    b.OpenElement(231, "strong");
                    // Three-way label: "pret" reads ready, "a_terminer" reads unfinished, and
                    // every other value, "aucun" included, reads not connected.
                    b.AddContent(232, p.Stripe switch
                    {
                        "pret" => T.X("Prêt ✓"),
                        "a_terminer" => T.X("À terminer chez Stripe"),
                        _ => T.X("Pas connecté"),
                    });
                    b.CloseElement();
                    b.CloseElement();
                    b.AddMarkupContent(233, "\n                        ");
                    b.OpenElement(234, "div");
                    b.AddAttribute(235, "class", "ligne-actions");
                    // Connect is hidden once ready and reads connect from "aucun", finish from any
                    // other state; Verify always shows, and disconnect is hidden only for "aucun".
                    if (p.Stripe != "pret")
                    {
                        b.OpenElement(236, "button");
                        b.AddAttribute(237, "class", "bouton");
                        b.AddAttribute(238, "type", "button");
                        b.AddAttribute(239, "disabled", Occupe);
                        b.AddAttribute(240, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ConnecterStripe));
                        b.AddContent(241, p.Stripe == "aucun" ? T.X("Connecter Stripe") : T.X("Terminer chez Stripe"));
                        b.CloseElement();
                    }
                    b.OpenElement(242, "button");
                    b.AddAttribute(243, "class", "bouton-plume");
                    b.AddAttribute(244, "type", "button");
                    b.AddAttribute(245, "disabled", Occupe);
                    b.AddAttribute(246, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, VerifierStripe));
                    b.AddContent(247, T.X("Vérifier"));
                    b.CloseElement();
                    if (p.Stripe != "aucun")
                    {
                        b.OpenElement(248, "button");
                        b.AddAttribute(249, "class", "lien-plume danger");
                        b.AddAttribute(250, "type", "button");
                        b.AddAttribute(251, "disabled", Occupe);
                        b.AddAttribute(252, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OublierStripe));
                        b.AddContent(253, T.X("Déconnecter"));
                        b.CloseElement();
                    }
                    b.CloseElement();
                    b.AddMarkupContent(254, "\n                        ");
                    b.OpenElement(255, "label");
                    b.AddAttribute(256, "class", "champ");
                    b.OpenElement(257, "span");
                    b.AddContent(258, T.X("Versements de Stripe"));
                    b.CloseElement();
                    b.AddMarkupContent(259, "\n                            ");
                    b.OpenElement(260, "select");
                    // The payout select has no bound field: its value comes straight from the
                    // record and each change calls the API at once through ChangerVersements.
                    b.AddAttribute(261, "value", moi.Versements);
                    b.AddAttribute(262, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, ChangerVersements));
                    foreach (var (valeur, libelle) in moi.Choix?.Versements ?? new Dictionary<string, string>())
                    {
                        b.OpenElement(263, "option");
                        b.AddAttribute(264, "value", valeur);
                        b.AddContent(265, libelle);
                        b.CloseElement();
                    }
                    b.CloseElement();
                    b.CloseElement();
                    // The payout note appears only when the server sends a non-empty one.
                    if (!string.IsNullOrEmpty(p.NoteVersements))
                    {
                        b.OpenElement(266, "p");
                        b.AddAttribute(267, "class", "sous-texte");
                        b.AddContent(268, p.NoteVersements);
                        b.CloseElement();
                    }
                    b.CloseElement();
                    b.AddMarkupContent(269, "\n\n                    ");

                    // Interac, rempli à la main.
                    b.OpenElement(270, "section");
                    b.AddAttribute(271, "class", "cadre");
                    b.OpenElement(272, "h2");
                    b.AddAttribute(273, "class", "titre");
                    b.AddContent(274, T.X("Virement Interac"));
                    b.CloseElement();
                    b.AddMarkupContent(275, "\n                        ");
                    b.OpenElement(276, "p");
                    b.AddAttribute(277, "class", "sous-texte");
                    // The status line reflects the saved record, while the fields below hold the
                    // editable copy.
                    b.AddContent(278, p.Interac ? T.F("Actif : {0}", p.InteracAdresse ?? "") : T.X("Pas encore configuré."));
                    b.CloseElement();
                    b.AddMarkupContent(279, "\n                        ");
                    b.OpenElement(280, "form");
                    b.AddAttribute(281, "class", "formulaire");
                    b.AddAttribute(282, "onsubmit", EventCallback.Factory.Create<EventArgs>(this, EnregistrerInterac));
                    b.AddEventPreventDefaultAttribute(283, "onsubmit", true);
                    b.OpenElement(284, "label");
                    b.AddAttribute(285, "class", "champ");
                    b.OpenElement(286, "span");
                    b.AddContent(287, T.X("Adresse (courriel ou téléphone)"));
                    b.CloseElement();
                    b.OpenElement(288, "input");
                    b.AddAttribute(289, "maxlength", "120");
                    b.AddAttribute(290, "autocomplete", "off");
                    b.AddAttribute(291, "value", BindConverter.FormatValue(_iAdresse));
                    b.AddAttribute(292, "onchange", EventCallback.Factory.CreateBinder(this, v => _iAdresse = v, _iAdresse));
                    b.SetUpdatesAttributeName("value");
                    b.CloseElement();
                    b.CloseElement();
                    b.AddMarkupContent(293, "\n                            ");
                    b.OpenElement(294, "label");
                    b.AddAttribute(295, "class", "champ");
                    b.OpenElement(296, "span");
                    b.AddContent(297, T.X("Question secrète"));
                    b.CloseElement();
                    b.OpenElement(298, "input");
                    b.AddAttribute(299, "maxlength", "120");
                    b.AddAttribute(300, "autocomplete", "off");
                    b.AddAttribute(301, "value", BindConverter.FormatValue(_iQuestion));
                    b.AddAttribute(302, "onchange", EventCallback.Factory.CreateBinder(this, v => _iQuestion = v, _iQuestion));
                    b.SetUpdatesAttributeName("value");
                    b.CloseElement();
                    b.CloseElement();
                    b.AddMarkupContent(303, "\n                            ");
                    b.OpenElement(304, "label");
                    b.AddAttribute(305, "class", "champ");
                    b.OpenElement(306, "span");
                    b.AddContent(307, T.X("Réponse"));
                    b.CloseElement();
                    b.AddMarkupContent(308, "\n                                ");
                    // Password input with autocomplete off; Remplir starts it empty and successful
                    // saves clear it, so the page never holds the saved answer.
                    b.OpenElement(309, "input");
                    b.AddAttribute(310, "type", "password");
                    b.AddAttribute(311, "maxlength", "60");
                    b.AddAttribute(312, "autocomplete", "off");
                    b.AddAttribute(313, "value", BindConverter.FormatValue(_iReponse));
                    b.AddAttribute(314, "onchange", EventCallback.Factory.CreateBinder(this, v => _iReponse = v, _iReponse));
                    b.SetUpdatesAttributeName("value");
                    b.CloseElement();
                    b.AddMarkupContent(315, "\n                                ");
                    b.OpenElement(316, "small");
                    b.AddContent(317, T.X("Vide = inchangée. Elle n'est montrée qu'à l'élève qui a commandé, jamais ailleurs."));
                    b.CloseElement();
                    b.CloseElement();
                    b.AddMarkupContent(318, "\n                            ");
                    b.OpenElement(319, "div");
                    b.AddAttribute(320, "class", "ligne-actions");
                    b.OpenElement(321, "button");
                    b.AddAttribute(322, "class", "bouton");
                    b.AddAttribute(323, "type", "submit");
                    b.AddAttribute(324, "disabled", Occupe);
                    b.AddContent(325, T.X("Enregistrer"));
                    b.CloseElement();
                    if (p.Interac)
                    {
                        b.OpenElement(326, "button");
                        b.AddAttribute(327, "class", "lien-plume danger");
                        b.AddAttribute(328, "type", "button");
                        b.AddAttribute(329, "disabled", Occupe);
                        b.AddAttribute(330, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, RetirerInterac));
                        b.AddContent(331, T.X("Retirer Interac"));
                        b.CloseElement();
                    }
                    b.CloseElement();
                    b.CloseElement();
                    b.CloseElement();
                    b.AddMarkupContent(332, "\n\n                    ");

                    // Taxes.
                    b.OpenElement(333, "section");
                    b.AddAttribute(334, "class", "cadre");
                    b.OpenElement(335, "h2");
                    b.AddAttribute(336, "class", "titre");
                    b.AddContent(337, T.X("Taxes"));
                    b.CloseElement();
                    b.AddMarkupContent(338, "\n                        ");
                    b.OpenElement(339, "label");
                    b.AddAttribute(340, "class", "case");
                    b.OpenElement(341, "input");
                    b.AddAttribute(342, "type", "checkbox");
                    b.AddAttribute(343, "checked", BindConverter.FormatValue(_percevoir));
                    b.AddAttribute(344, "onchange", EventCallback.Factory.CreateBinder(this, v => _percevoir = v, _percevoir));
                    b.SetUpdatesAttributeName("checked");
                    b.CloseElement();
                    b.AddContent(345, " ");
                    b.AddContent(346, T.X("Je suis inscrit aux taxes et je les perçois"));
                    b.CloseElement();
                    // An index loop instead of foreach, so each binder can write into its list
                    // element by position.
                    for (var y = 0; y < _taxes.Count; y++)
                    {
                        // Copy of the index: a for loop has one variable y shared by all
                        // iterations, so lambdas capturing it would all see its final value, equal
                        // to _taxes.Count, and reach past the end of the list when fired.
                        var k = y;
                        b.OpenElement(347, "div");
                        b.AddAttribute(348, "class", "grille-3");
                        b.OpenElement(349, "label");
                        b.AddAttribute(350, "class", "champ");
                        b.OpenElement(351, "span");
                        b.AddContent(352, T.X("Nom"));
                        b.CloseElement();
                        b.OpenElement(353, "input");
                        b.AddAttribute(354, "maxlength", "20");
                        b.AddAttribute(355, "placeholder", "TPS");
                        b.AddAttribute(356, "value", BindConverter.FormatValue(_taxes[k].Nom));
                        // Each edit writes into the TaxeEdition object held in _taxes; nothing
                        // reaches the server until the save button.
                        b.AddAttribute(357, "onchange", EventCallback.Factory.CreateBinder(this, v => _taxes[k].Nom = v, _taxes[k].Nom));
                        b.SetUpdatesAttributeName("value");
                        b.CloseElement();
                        b.CloseElement();
                        b.AddMarkupContent(358, "\n                                ");
                        b.OpenElement(359, "label");
                        b.AddAttribute(360, "class", "champ");
                        b.OpenElement(361, "span");
                        b.AddContent(362, T.X("Numéro"));
                        b.CloseElement();
                        b.OpenElement(363, "input");
                        b.AddAttribute(364, "maxlength", "40");
                        b.AddAttribute(365, "autocomplete", "off");
                        b.AddAttribute(366, "value", BindConverter.FormatValue(_taxes[k].Numero));
                        b.AddAttribute(367, "onchange", EventCallback.Factory.CreateBinder(this, v => _taxes[k].Numero = v, _taxes[k].Numero));
                        b.SetUpdatesAttributeName("value");
                        b.CloseElement();
                        b.CloseElement();
                        b.AddMarkupContent(368, "\n                                ");
                        b.OpenElement(369, "label");
                        b.AddAttribute(370, "class", "champ");
                        b.OpenElement(371, "span");
                        b.AddContent(372, T.X("Taux (%)"));
                        b.CloseElement();
                        b.OpenElement(373, "input");
                        b.AddAttribute(374, "inputmode", "decimal");
                        b.AddAttribute(375, "placeholder", "5");
                        // The rate stays text, so a partly typed value such as "9," is kept as
                        // typed; EnregistrerTaxes parses it.
                        b.AddAttribute(376, "value", BindConverter.FormatValue(_taxes[k].Taux));
                        b.AddAttribute(377, "onchange", EventCallback.Factory.CreateBinder(this, v => _taxes[k].Taux = v, _taxes[k].Taux));
                        b.SetUpdatesAttributeName("value");
                        b.CloseElement();
                        b.CloseElement();
                        b.CloseElement();
                    }
                    b.OpenElement(378, "div");
                    b.AddAttribute(379, "class", "ligne-actions");
                    // The add button disappears at three rows, so the list never grows past three
                    // from here.
                    if (_taxes.Count < 3)
                    {
                        b.OpenElement(380, "button");
                        b.AddAttribute(381, "class", "lien-plume");
                        b.AddAttribute(382, "type", "button");
                        // Adds a blank row; on save, rows are kept only when a name or a number
                        // was typed.
                        b.AddAttribute(383, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { _taxes.Add(new TaxeEdition()); }));
                        b.AddContent(384, T.X("Ajouter une taxe"));
                        b.CloseElement();
                    }
                    b.OpenElement(385, "button");
                    b.AddAttribute(386, "class", "bouton");
                    b.AddAttribute(387, "type", "button");
                    b.AddAttribute(388, "disabled", Occupe);
                    b.AddAttribute(389, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, EnregistrerTaxes));
                    b.AddContent(390, T.X("Enregistrer les taxes"));
                    b.CloseElement();
                    b.CloseElement();
                    b.CloseElement();
                    b.AddMarkupContent(391, "\n\n                    ");

                    // Don facultatif.
                    b.OpenElement(392, "section");
                    b.AddAttribute(393, "class", "cadre");
                    b.OpenElement(394, "h2");
                    b.AddAttribute(395, "class", "titre");
                    b.AddContent(396, T.X("Don à la plateforme (optionnel)"));
                    b.CloseElement();
                    b.AddMarkupContent(397, "\n                        ");
                    b.OpenElement(398, "p");
                    b.AddAttribute(399, "class", "sous-texte");
                    b.AddContent(400, T.X("C'est vraiment optionnel. Si tu veux donner une partie de ce que tu reçois pour aider avec l'hébergement, ce serait merveilleux : ça paie l'hydro et Internet. Le reste, je m'en occupe."));
                    b.CloseElement();
                    b.AddMarkupContent(401, "\n                        ");
                    b.OpenElement(402, "label");
                    b.AddAttribute(403, "class", "champ");
                    b.OpenElement(404, "span");
                    // The label follows the slider, showing _don as it moves.
                    b.AddContent(405, T.F("{0} % des paiements par carte", _don));
                    b.CloseElement();
                    b.AddMarkupContent(406, "\n                            ");
                    b.OpenElement(407, "input");
                    b.AddAttribute(408, "type", "range");
                    b.AddAttribute(409, "min", "0");
                    b.AddAttribute(410, "max", "50");
                    b.AddAttribute(411, "step", "1");
                    b.AddAttribute(412, "value", BindConverter.FormatValue(_don));
                    // oninput instead of onchange, so every slider step updates _don and asks the
                    // API for a new breakdown while dragging.
                    b.AddAttribute(413, "oninput", EventCallback.Factory.CreateBinder(this, async (double v) =>
                    {
                        _don = v;
                        await Calculer();
                    }, _don));
                    b.SetUpdatesAttributeName("value");
                    b.CloseElement();
                    b.CloseElement();
                    b.AddMarkupContent(414, "\n                        ");
                    b.OpenElement(415, "button");
                    b.AddAttribute(416, "class", "bouton");
                    b.AddAttribute(417, "type", "button");
                    // Disabled while busy or while the slider still equals the saved percentage,
                    // so only a changed value can be saved.
                    b.AddAttribute(418, "disabled", Occupe || _don == moi.DonPct);
                    b.AddAttribute(419, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, EnregistrerDon));
                    b.AddContent(420, T.X("Enregistrer le don"));
                    b.CloseElement();
                    b.CloseElement();
                    b.CloseElement();

                    // Ce qui reste au coach selon la façon de payer.
                    b.OpenElement(421, "section");
                    b.AddAttribute(422, "class", "cadre");
                    b.OpenElement(423, "h2");
                    b.AddAttribute(424, "class", "titre");
                    b.AddContent(425, T.X("Ce qui reste dans ta poche"));
                    b.CloseElement();
                    b.AddMarkupContent(426, "\n                    ");
                    b.OpenElement(427, "p");
                    b.AddAttribute(428, "class", "sous-texte");
                    b.AddContent(429, T.X("Si tu charges ce montant, tu as les frais de Stripe à payer, et les taxes (TPS, TVQ) si tu es inscrit. Le reste est dans ta poche."));
                    b.CloseElement();
                    b.AddMarkupContent(430, "\n                    ");
                    b.OpenElement(431, "label");
                    b.AddAttribute(432, "class", "champ");
                    b.OpenElement(433, "span");
                    b.AddContent(434, T.X("Prix ($)"));
                    b.CloseElement();
                    b.OpenElement(435, "input");
                    b.AddAttribute(436, "inputmode", "decimal");
                    b.AddAttribute(437, "value", BindConverter.FormatValue(_calculPrix));
                    // Runs when the field commits its value, on blur or Enter; Calculer itself
                    // hides the table for prices it rejects.
                    b.AddAttribute(438, "onchange", EventCallback.Factory.CreateBinder(this, async (string? v) =>
                    {
                        _calculPrix = v ?? "";
                        await Calculer();
                    }, _calculPrix));
                    b.SetUpdatesAttributeName("value");
                    b.CloseElement();
                    b.CloseElement();
                    // The table, the fee note and both detail lists exist only when Calculer got a
                    // result.
                    if (_calcul is { } g)
                    {
                        b.OpenElement(439, "div");
                        b.AddAttribute(440, "class", "tableau-defilant");
                        b.OpenElement(441, "table");
                        b.AddAttribute(442, "class", "manuscrit quatre-facons");
                        b.OpenElement(443, "thead");
                        b.OpenElement(444, "tr");
                        b.OpenElement(445, "th");
                        b.AddContent(446, T.X("Façon de payer"));
                        b.CloseElement();
                        b.OpenElement(447, "th");
                        b.AddContent(448, T.X("L'élève paie"));
                        b.CloseElement();
                        b.OpenElement(449, "th");
                        b.AddContent(450, T.X("Tu reçois"));
                        b.CloseElement();
                        b.OpenElement(451, "th");
                        b.AddContent(452, T.X("Dans ta poche"));
                        b.CloseElement();
                        b.CloseElement();
                        b.CloseElement();
                        b.AddMarkupContent(453, "\n                                ");
                        b.OpenElement(454, "tbody");
                        b.OpenElement(455, "tr");
                        b.OpenElement(456, "td");
                        b.AddContent(457, TexteCoaching.Moyen("stripe"));
                        b.CloseElement();
                        b.OpenElement(458, "td");
                        b.AddContent(459, g.Carte.Total);
                        b.CloseElement();
                        b.OpenElement(460, "td");
                        // What the coach receives is in-pocket plus taxes: 2651 cents in pocket
                        // and 449 cents of taxes give 3100 cents.
                        b.AddContent(461, Plus(g.Carte.DansTaPoche, g.Carte.TotalTaxes));
                        b.CloseElement();
                        b.OpenElement(462, "td");
                        b.OpenElement(463, "strong");
                        b.AddContent(464, g.Carte.DansTaPoche);
                        b.CloseElement();
                        b.CloseElement();
                        b.CloseElement();
                        b.AddMarkupContent(465, "\n                                    ");
                        b.OpenElement(466, "tr");
                        b.OpenElement(467, "td");
                        b.AddContent(468, TexteCoaching.Moyen("interac"));
                        b.CloseElement();
                        b.OpenElement(469, "td");
                        b.AddContent(470, g.Interac.Total);
                        b.CloseElement();
                        b.OpenElement(471, "td");
                        b.AddContent(472, Plus(g.Interac.DansTaPoche, g.Interac.TotalTaxes));
                        b.CloseElement();
                        b.OpenElement(473, "td");
                        b.OpenElement(474, "strong");
                        b.AddContent(475, g.Interac.DansTaPoche);
                        b.CloseElement();
                        b.CloseElement();
                        b.CloseElement();
                        // Extra rows appear only when the breakdown includes the platform-handled
                        // option; its two methods show the same student price and amount received.
                        if (g.ParSydaRio is { } plateforme)
                        {
                            foreach (var moyen in new[] { "briberix_carte", "briberix_interac" })
                            {
                                b.OpenElement(476, "tr");
                                b.OpenElement(477, "td");
                                b.AddContent(478, TexteCoaching.Moyen(moyen));
                                b.CloseElement();
                                b.OpenElement(479, "td");
                                b.AddContent(480, plateforme.Eleve);
                                b.CloseElement();
                                b.OpenElement(481, "td");
                                b.AddContent(482, plateforme.CoachRecoit);
                                b.CloseElement();
                                b.OpenElement(483, "td");
                                b.OpenElement(484, "strong");
                                // In-pocket for these rows subtracts the card row's tax total from
                                // what the coach receives.
                                b.AddContent(485, Moins(plateforme.CoachRecoit, g.Carte.TotalTaxes));
                                b.CloseElement();
                                b.CloseElement();
                                b.CloseElement();
                            }
                        }
                        b.CloseElement();
                        b.CloseElement();
                        b.CloseElement();
                        // A second match on the same value, so the fee note can follow the table.
                        if (g.ParSydaRio is { } parPlateforme)
                        {
                            b.OpenElement(486, "p");
                            b.AddAttribute(487, "class", "sous-texte");
                            b.AddContent(488, T.F("Par SydaRio, l'élève paie aussi les frais de paiement et de versement ({0}) : SydaRio garde l'argent jusqu'à la séance, puis te le verse par Interac.", parPlateforme.Frais));
                            b.CloseElement();
                        }
                        b.OpenElement(489, "div");
                        b.AddAttribute(490, "class", "grille-2");
                        // Card and Interac details side by side, both drawn by the Calcul
                        // fragment.
                        b.AddContent(491, Calcul(T.X("Par carte"), g.Carte));
                        b.AddMarkupContent(492, "\n                            ");
                        b.AddContent(493, Calcul(T.X("Par Interac"), g.Interac));
                        b.CloseElement();
                    }
                    b.CloseElement();
                    break;

                // Profile view: the card image section first, then the profile form.
                default:
                    // Image de la carte.
                    b.OpenElement(494, "section");
                    b.AddAttribute(495, "class", "cadre");
                    b.OpenElement(496, "h2");
                    b.AddAttribute(497, "class", "titre");
                    b.AddContent(498, T.X("Image de ma carte"));
                    b.CloseElement();
                    if (!string.IsNullOrEmpty(moi.Image))
                    {
                        b.OpenElement(499, "img");
                        b.AddAttribute(500, "class", "carte-coach-image");
                        b.AddAttribute(501, "src", moi.Image);
                        b.AddAttribute(502, "alt");
                        b.CloseElement();
                    }
                    b.OpenElement(503, "p");
                    b.AddAttribute(504, "class", "sous-texte");
                    b.AddContent(505, T.X("En haut de ta carte dans la liste des coachs (format 16:9 conseillé). PNG, JPEG, GIF ou WebP, 8 Mo au plus."));
                    b.CloseElement();
                    b.AddMarkupContent(506, "\n                    ");
                    b.OpenElement(507, "div");
                    b.AddAttribute(508, "class", "ligne-actions");
                    b.OpenElement(509, "label");
                    b.AddAttribute(510, "class", "bouton-plume");
                    b.AddContent(511, moi.Image == null ? T.X("Choisir une image") : T.X("Changer l'image"));
                    b.AddMarkupContent(512, "\n                            ");
                    // The file input is hidden inside the label, so a click on the styled label
                    // opens the picker; the accept list matches the formats named above.
                    b.OpenComponent<InputFile>(513);
                    b.AddComponentParameter(514, "OnChange", EventCallback.Factory.Create<InputFileChangeEventArgs>(this, EnvoyerImage));
                    b.AddComponentParameter(515, "accept", "image/png,image/jpeg,image/gif,image/webp");
                    b.AddComponentParameter(516, "hidden", true);
                    b.CloseComponent();
                    b.CloseElement();
                    if (moi.Image != null)
                    {
                        b.OpenElement(517, "button");
                        b.AddAttribute(518, "class", "lien-plume danger");
                        b.AddAttribute(519, "type", "button");
                        b.AddAttribute(520, "disabled", Occupe);
                        b.AddAttribute(521, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, RetirerImage));
                        b.AddContent(522, T.X("Retirer l'image"));
                        b.CloseElement();
                    }
                    b.CloseElement();
                    b.CloseElement();
                    b.AddMarkupContent(523, "\n                ");

                    // La fiche.
                    b.OpenElement(524, "section");
                    b.AddAttribute(525, "class", "cadre");
                    b.OpenElement(526, "form");
                    b.AddAttribute(527, "class", "formulaire");
                    // The form submits through EnregistrerFiche, which sends every field below,
                    // the three checkbox sets included.
                    b.AddAttribute(528, "onsubmit", EventCallback.Factory.Create<EventArgs>(this, EnregistrerFiche));
                    b.AddEventPreventDefaultAttribute(529, "onsubmit", true);
                    b.OpenElement(530, "label");
                    b.AddAttribute(531, "class", "case");
                    b.OpenElement(532, "input");
                    b.AddAttribute(533, "type", "checkbox");
                    b.AddAttribute(534, "checked", BindConverter.FormatValue(_actif));
                    b.AddAttribute(535, "onchange", EventCallback.Factory.CreateBinder(this, v => _actif = v, _actif));
                    b.SetUpdatesAttributeName("checked");
                    b.CloseElement();
                    b.AddContent(536, " ");
                    b.AddContent(537, T.X("Ma fiche de coach est active"));
                    b.CloseElement();
                    b.AddMarkupContent(538, "\n                        ");
                    b.OpenElement(539, "div");
                    b.AddAttribute(540, "class", "grille-2");

                    b.OpenElement(541, "label");
                    b.AddAttribute(542, "class", "champ");
                    b.OpenElement(543, "span");
                    b.AddContent(544, T.X("Titre"));
                    b.CloseElement();
                    b.AddMarkupContent(545, "\n                                ");
                    b.OpenElement(546, "select");
                    b.AddAttribute(547, "value", BindConverter.FormatValue(_titre));
                    b.AddAttribute(548, "onchange", EventCallback.Factory.CreateBinder(this, v => _titre = v, _titre));
                    b.SetUpdatesAttributeName("value");
                    // Titles come from the server; without choices the select has no options and
                    // _titre keeps its loaded value.
                    foreach (var (valeur, libelle) in moi.Choix?.Titres ?? new Dictionary<string, string>())
                    {
                        b.OpenElement(549, "option");
                        b.AddAttribute(550, "value", valeur);
                        b.AddContent(551, libelle);
                        b.CloseElement();
                    }
                    b.CloseElement();
                    b.CloseElement();
                    b.AddMarkupContent(552, "\n                            ");

                    b.OpenElement(553, "label");
                    b.AddAttribute(554, "class", "champ");
                    b.OpenElement(555, "span");
                    b.AddContent(556, T.X("Accroche"));
                    b.CloseElement();
                    b.OpenElement(557, "input");
                    b.AddAttribute(558, "maxlength", "140");
                    b.AddAttribute(559, "value", BindConverter.FormatValue(_accroche));
                    b.AddAttribute(560, "onchange", EventCallback.Factory.CreateBinder(this, v => _accroche = v, _accroche));
                    b.SetUpdatesAttributeName("value");
                    b.CloseElement();
                    b.CloseElement();
                    b.AddMarkupContent(561, "\n                            ");

                    b.OpenElement(562, "label");
                    b.AddAttribute(563, "class", "champ");
                    b.OpenElement(564, "span");
                    b.AddContent(565, T.X("Rang coaché minimum"));
                    b.CloseElement();
                    b.AddMarkupContent(566, "\n                                ");
                    b.OpenElement(567, "select");
                    // Both rank selects list RangsCoaching.Cles in order, labelled by
                    // RangsCoaching.Nom, with a dash option for no bound.
                    b.AddAttribute(568, "value", BindConverter.FormatValue(_rangMin));
                    b.AddAttribute(569, "onchange", EventCallback.Factory.CreateBinder(this, v => _rangMin = v, _rangMin));
                    b.SetUpdatesAttributeName("value");
                    b.OpenElement(570, "option");
                    b.AddAttribute(571, "value");
                    b.AddMarkupContent(572, "—");
                    b.CloseElement();
                    foreach (var rang in RangsCoaching.Cles)
                    {
                        b.OpenElement(573, "option");
                        b.AddAttribute(574, "value", rang);
                        b.AddContent(575, RangsCoaching.Nom(rang));
                        b.CloseElement();
                    }
                    b.CloseElement();
                    b.CloseElement();
                    b.AddMarkupContent(576, "\n                            ");

                    b.OpenElement(577, "label");
                    b.AddAttribute(578, "class", "champ");
                    b.OpenElement(579, "span");
                    b.AddContent(580, T.X("Rang coaché maximum"));
                    b.CloseElement();
                    b.AddMarkupContent(581, "\n                                ");
                    b.OpenElement(582, "select");
                    b.AddAttribute(583, "value", BindConverter.FormatValue(_rangMax));
                    b.AddAttribute(584, "onchange", EventCallback.Factory.CreateBinder(this, v => _rangMax = v, _rangMax));
                    b.SetUpdatesAttributeName("value");
                    b.OpenElement(585, "option");
                    b.AddAttribute(586, "value");
                    b.AddMarkupContent(587, "—");
                    b.CloseElement();
                    foreach (var rang in RangsCoaching.Cles)
                    {
                        b.OpenElement(588, "option");
                        b.AddAttribute(589, "value", rang);
                        b.AddContent(590, RangsCoaching.Nom(rang));
                        b.CloseElement();
                    }
                    b.CloseElement();
                    b.CloseElement();
                    b.CloseElement();
                    b.AddMarkupContent(591, "\n                        ");

                    b.OpenElement(592, "label");
                    b.AddAttribute(593, "class", "champ");
                    b.OpenElement(594, "span");
                    b.AddContent(595, T.X("Présentation"));
                    b.CloseElement();
                    b.OpenElement(596, "textarea");
                    b.AddAttribute(597, "rows", "5");
                    b.AddAttribute(598, "maxlength", "4000");
                    b.AddAttribute(599, "value", BindConverter.FormatValue(_presentation));
                    b.AddAttribute(600, "onchange", EventCallback.Factory.CreateBinder(this, v => _presentation = v, _presentation));
                    b.SetUpdatesAttributeName("value");
                    b.CloseElement();
                    b.CloseElement();
                    b.AddMarkupContent(601, "\n                        ");

                    b.OpenElement(602, "label");
                    b.AddAttribute(603, "class", "champ");
                    b.OpenElement(604, "span");
                    b.AddContent(605, T.X("Mes conditions"));
                    b.CloseElement();
                    b.OpenElement(606, "textarea");
                    b.AddAttribute(607, "rows", "4");
                    b.AddAttribute(608, "maxlength", "4000");
                    b.AddAttribute(609, "placeholder", T.X("Ex. : annulation 24 h avant, remboursement…"));
                    b.AddAttribute(610, "value", BindConverter.FormatValue(_conditions));
                    b.AddAttribute(611, "onchange", EventCallback.Factory.CreateBinder(this, v => _conditions = v, _conditions));
                    b.SetUpdatesAttributeName("value");
                    b.CloseElement();
                    b.CloseElement();
                    b.AddMarkupContent(612, "\n                        ");

                    b.OpenElement(613, "label");
                    b.AddAttribute(614, "class", "champ");
                    b.OpenElement(615, "span");
                    b.AddContent(616, T.X("Mes règles de coach"));
                    b.CloseElement();
                    b.OpenElement(617, "textarea");
                    b.AddAttribute(618, "rows", "4");
                    b.AddAttribute(619, "maxlength", "4000");
                    b.AddAttribute(620, "placeholder", T.X("Ex. : être à l'heure, micro, respect…"));
                    b.AddAttribute(621, "value", BindConverter.FormatValue(_regles));
                    b.AddAttribute(622, "onchange", EventCallback.Factory.CreateBinder(this, v => _regles = v, _regles));
                    b.SetUpdatesAttributeName("value");
                    b.CloseElement();
                    b.CloseElement();
                    b.AddMarkupContent(623, "\n                        ");

                    // The three Cases fragments edit _postes, _langues and _moyens in place; a
                    // missing choice map renders an empty group.
                    b.AddContent(624, Cases(T.X("Postes"), moi.Choix?.Postes, _postes));
                    b.AddMarkupContent(625, "\n                        ");
                    b.AddContent(626, Cases(T.X("Langues"), moi.Choix?.Langues, _langues));
                    b.AddMarkupContent(627, "\n                        ");
                    b.AddContent(628, Cases(T.X("Moyens de paiement acceptés"), moi.Choix?.Moyens, _moyens));
                    b.AddMarkupContent(629, "\n                        ");
                    b.OpenElement(630, "button");
                    b.AddAttribute(631, "class", "bouton");
                    b.AddAttribute(632, "type", "submit");
                    b.AddAttribute(633, "disabled", Occupe);
                    b.AddContent(634, T.X("Enregistrer ma fiche"));
                    b.CloseElement();
                    b.CloseElement();
                    // Statistics appear only after at least one review; a missing note prints a
                    // dash, otherwise it shows one decimal.
                    if (moi.Avis > 0)
                    {
                        b.OpenElement(635, "p");
                        b.AddAttribute(636, "class", "sous-texte");
                        b.AddContent(637, T.F("{0} avis · note {1} · {2} coaching(s) payé(s)",
                            moi.Avis, moi.Note?.ToString("0.0") ?? "—", moi.CoachingsPayes));
                        b.CloseElement();
                    }
                    b.CloseElement();
                    break;
            }
        }

        b.CloseElement();
    }

    /// <summary>
    /// Loads the page: tab from the query string, orders, coach record, then the calculator. Order
    /// errors go to the banner and loading goes on; the coach record call is awaited outside any
    /// try here, so its exceptions leave this method.
    /// </summary>
    protected override async Task ChargerAsync()
    {
        // Parses the current address's query and reads onglet, so ?onglet=paiements opens the
        // payments tab; any non-empty value is taken as is.
        var q = System.Web.HttpUtility.ParseQueryString(new Uri(Nav.Uri).Query)["onglet"];
        if (!string.IsNullOrEmpty(q)) _onglet = q;

        try
        {
            // Orders load first, inside their own try, so an API error leaves _commandes null and
            // still lets the profile load.
            _commandes = await Api.MesCommandesCoachingAsync();
        }
        catch (ApiErreur e)
        {
            Erreur = e.Message;
        }

        // Remplir instead of Mettre, since at load the form fields must be overwritten from the
        // server.
        Remplir(await Api.MonCoachingAsync());

        // Le calcul est facultatif : sans prix valide, pas de tableau.
        await Calculer();
    }

    /// <summary>
    /// Replaces only the record after a save: form fields keep what the user typed, while parts
    /// drawn from _moi show the server's version.
    /// </summary>
    private void Mettre(MonCoaching m) => _moi = m;

    /// <summary>
    /// Copies every editable value from the record into the form fields, turning nulls into empty
    /// strings or defaults and the lists into new sets.
    /// </summary>
    private void Remplir(MonCoaching m)
    {
        _moi = m;
        _actif = m.Actif;
        // Missing title falls back to "coach", the same starting value as the field.
        _titre = m.Titre ?? "coach";
        _accroche = m.Accroche ?? "";
        _presentation = m.Presentation ?? "";
        _conditions = m.Conditions ?? "";
        _regles = m.Regles ?? "";
        _rangMin = m.RangMin ?? "";
        _rangMax = m.RangMax ?? "";
        // New sets, so checking boxes never alters the lists held in the record.
        _postes = new HashSet<string>(m.Postes ?? []);
        _langues = new HashSet<string>(m.Langues ?? []);
        _moyens = new HashSet<string>(m.Moyens ?? []);

        _iAdresse = m.Paiement.InteracAdresse ?? "";
        _iQuestion = m.Paiement.InteracQuestion ?? "";
        // The Interac answer is never copied from the server; the field starts empty, which the
        // form text describes as keeping the saved one.
        _iReponse = "";
        _percevoir = m.Paiement.PercevoirTaxes;
        // Rates are shown in the display culture, so 9.975 reads "9,975" where the comma is the
        // decimal separator; EnregistrerTaxes accepts either separator back.
        _taxes = (m.Paiement.Taxes ?? [])
            .Select(t => new TaxeEdition
            {
                Nom = t.Nom, Numero = t.Numero ?? "",
                Taux = t.Taux.ToString(T.Culture),
            }).ToList();
        // With no saved taxes the form proposes the two default rows; they reach the server only
        // when the user saves the taxes.
        if (_taxes.Count == 0)
        {
            _taxes =
            [
                new TaxeEdition { Nom = "TPS", Taux = 5.0.ToString(T.Culture) },
                new TaxeEdition { Nom = "TVQ", Taux = 9.975.ToString(T.Culture) },
            ];
        }

        // _don starts equal to DonPct, which keeps the donation save button disabled until the
        // slider moves.
        _don = m.DonPct;
    }

    /// <summary>Le choix multiple en cases cochées (postes, langues, moyens).</summary>
    private RenderFragment Cases(string titre, IReadOnlyDictionary<string, string>? choix, HashSet<string> ensemble)
    {
        // The fragment captures the set passed in, so checking a box adds its key to that very
        // HashSet and unchecking removes it; nothing is copied.
        return b =>
        {
            b.OpenElement(0, "fieldset");
            b.AddAttribute(1, "class", "champ");
            b.OpenElement(2, "legend");
            b.AddContent(3, titre);
            b.CloseElement();
            foreach (var (valeur, libelle) in choix ?? new Dictionary<string, string>())
            {
                // Local copy of the key for the handler's closure.
                var v = valeur;
                b.OpenElement(4, "label");
                b.AddAttribute(5, "class", "case");
                b.OpenElement(6, "input");
                b.AddAttribute(7, "type", "checkbox");
                // The checked state is read from the set when the fragment renders.
                b.AddAttribute(8, "checked", ensemble.Contains(v));
                b.AddAttribute(9, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this,
                    (ChangeEventArgs e) =>
                    {
                        // The change event carries the checkbox state; any value other than true
                        // removes the key.
                        if (e.Value is true) ensemble.Add(v);
                        else ensemble.Remove(v);
                    }));
                b.CloseElement();
                b.AddContent(10, " ");
                b.AddContent(11, libelle);
                b.CloseElement();
            }
            b.CloseElement();
        };
    }

    /// <summary>Le détail d'un prix : base, taxes, ce qui part ailleurs.</summary>
    private RenderFragment Calcul(string titre, CalculCoaching c)
    {
        // Builds a definition list for one payment method: price, each tax added, what the student
        // pays, taxes deducted, Stripe fees and donation when above zero, then what remains.
        return b =>
        {
            b.OpenElement(0, "dl");
            b.AddAttribute(1, "class", "fiche-liste");
            b.OpenElement(2, "dt");
            b.OpenElement(3, "strong");
            b.AddContent(4, titre);
            b.CloseElement();
            b.CloseElement();
            b.AddMarkupContent(5, "<dd></dd>");
            b.OpenElement(6, "dt");
            b.AddContent(7, T.X("Prix"));
            b.CloseElement();
            b.OpenElement(8, "dd");
            b.AddContent(9, c.Prix);
            b.CloseElement();
            // A null tax list simply shows no tax lines.
            foreach (var tk in c.Taxes ?? [])
            {
                b.OpenElement(10, "dt");
                b.AddContent(11, tk.Nom);
                b.CloseElement();
                b.OpenElement(12, "dd");
                b.AddContent(13, "+ ");
                b.AddContent(14, tk.Montant);
                b.CloseElement();
            }
            b.OpenElement(15, "dt");
            b.AddContent(16, T.X("L'élève paie"));
            b.CloseElement();
            b.OpenElement(17, "dd");
            b.AddContent(18, c.Total);
            b.CloseElement();
            b.OpenElement(36, "dt");
            b.AddContent(37, T.X("Taxes à remettre"));
            b.CloseElement();
            b.OpenElement(38, "dd");
            b.AddMarkupContent(39, "− ");
            b.AddContent(19, c.TotalTaxes);
            b.CloseElement();
            // Stripe fees and the donation show only when their cents are known and positive; null
            // cents fail the pattern.
            if (c.FraisStripe.Cents is > 0)
            {
                b.OpenElement(20, "dt");
                b.AddContent(21, T.X("Frais Stripe"));
                b.CloseElement();
                b.OpenElement(22, "dd");
                b.AddMarkupContent(23, "− ");
                b.AddContent(24, c.FraisStripe);
                b.CloseElement();
            }
            if (c.Don.Cents is > 0)
            {
                b.OpenElement(25, "dt");
                b.AddContent(26, T.F("Don ({0} %)", c.DonPct));
                b.CloseElement();
                b.OpenElement(27, "dd");
                b.AddMarkupContent(28, "− ");
                b.AddContent(29, c.Don);
                b.CloseElement();
            }
            b.OpenElement(30, "dt");
            b.OpenElement(31, "strong");
            b.AddContent(32, T.X("Dans ta poche"));
            b.CloseElement();
            b.CloseElement();
            b.OpenElement(33, "dd");
            b.OpenElement(34, "strong");
            b.AddContent(35, c.DansTaPoche);
            b.CloseElement();
            b.CloseElement();
            b.CloseElement();
        };
    }

    /// <summary>Une liste de commandes (achats ou reçues).</summary>
    private RenderFragment Lignes(IReadOnlyList<LigneCommandeCoaching> lignes, bool achats)
    {
        // Renders one order list; the achats flag picks the empty-state text, which party each row
        // names and whether the review badge can appear.
        return b =>
        {
            b.OpenElement(0, "div");
            if (lignes.Count == 0)
            {
                b.OpenElement(1, "p");
                b.AddAttribute(2, "class", "vide");
                b.AddContent(3, achats ? T.X("Aucun achat.") : T.X("Aucune commande reçue."));
                b.CloseElement();
            }
            b.OpenElement(4, "ul");
            b.AddAttribute(5, "class", "liste");
            foreach (var l in lignes)
            {
                b.OpenElement(6, "li");
                b.OpenElement(7, "span");
                b.AddAttribute(8, "class", "liste-corps");
                b.OpenElement(9, "strong");
                b.AddContent(10, "#");
                b.AddContent(11, l.Id);
                b.AddMarkupContent(12, " · ");
                b.AddContent(13, l.Offre);
                b.CloseElement();
                b.AddMarkupContent(14, "\n                        ");
                b.OpenElement(15, "span");
                b.AddAttribute(16, "class", "sous-texte");
                b.AddMarkupContent(17, " · ");
                // Purchases name the coach, received orders name the student.
                b.AddContent(18, achats ? l.Coach.Texte : l.Eleve.Texte);
                b.AddMarkupContent(19, " · ");
                b.AddContent(20, l.Total);
                b.AddMarkupContent(21, " · ");
                b.AddContent(22, TexteCoaching.Moyen(l.Moyen));
                b.AddMarkupContent(23, " · ");
                // The state label comes from the states map of the current record; when the record
                // is null, Libelle receives a null map.
                b.AddContent(24, ChoixCoaching.Libelle(_moi?.Choix?.Etats, l.Etat));
                b.AddContent(25, !string.IsNullOrEmpty(l.Versement) ? " · " + TexteCoaching.EtatVersement(l.Versement) : "");
                // The creation date is converted to local time and written as day plus abbreviated
                // month in the current culture; a missing date adds nothing.
                b.AddContent(26, l.CreeeLe is { } d ? " · " + d.ToLocalTime().ToString("d MMM") : "");
                b.CloseElement();
                // The badge shows only on the user's own purchases in the "paye" state with no
                // review left yet.
                if (achats && l.Etat == "paye" && !l.AvisLaisse)
                {
                    b.OpenElement(27, "span");
                    b.AddAttribute(28, "class", "etiquette");
                    b.AddContent(29, T.X("avis à laisser"));
                    b.CloseElement();
                }
                b.CloseElement();
                b.AddMarkupContent(30, "\n                    ");
                b.OpenElement(31, "a");
                b.AddAttribute(32, "class", "bouton-plume");
                // Relative link to the order page, built from the id.
                b.AddAttribute(33, "href", "coaching/" + l.Id);
                b.AddContent(34, T.X("Ouvrir"));
                b.CloseElement();
                b.CloseElement();
            }
            b.CloseElement();
            b.CloseElement();
        };
    }

    /// <summary>Un prix saisi en dollars en cents, ou null.</summary>
    private static int? Cents(string texte)
    {
        // Accepts a comma or dot decimal and an optional dollar sign: "29,99 $" becomes "29.99"
        // and yields 2999. Zero, negatives and unparsable text give null. Since every comma turns
        // into a dot, a comma used as thousands separator makes the text unparsable, as in
        // "1,234.50".
        if (!decimal.TryParse(texte.Replace(',', '.').Replace("$", "").Trim(), NumberStyles.Number,
                CultureInfo.InvariantCulture, out var d) || d <= 0)
        {
            return null;
        }

        // Math.Round defaults to banker's rounding, so a halfway third decimal goes to the even
        // cent: 10.005 gives 1000, 10.015 gives 1002.
        return (int)Math.Round(d * 100);
    }

    /// <summary>
    /// Sends the whole profile with text fields trimmed and the three sets as arrays; ranks go as
    /// picked, empty for no bound. On success only _moi is replaced.
    /// </summary>
    private Task EnregistrerFiche() => Agir(async () =>
        Mettre(await Api.ModifierMonCoachingAsync(new FicheCoachModifiee(
            _actif, _titre, _accroche.Trim(), _presentation.Trim(), _conditions.Trim(), _regles.Trim(),
            _postes.ToArray(), _langues.ToArray(), _moyens.ToArray(), _rangMin, _rangMax))),
        T.X("Fiche enregistrée."));

    /// <summary>
    /// Loads an offer into the form and sets _offreId so the next save modifies it. The price goes
    /// back to text in the display culture, 2999 cents giving 29.99 or 29,99; missing cents become
    /// 0, which EnregistrerOffre refuses until a price is typed.
    /// </summary>
    private void Editer(OffreCoaching o)
    {
        _offreId = o.Id;
        _oTitre = o.Titre;
        _oPrix = (o.Prix.Cents.GetValueOrDefault() / 100m).ToString(T.Culture);
        _oFrequence = o.Frequence;
        _oMinutes = o.Minutes;
        _oDetails = o.Details ?? "";
        _oParties = o.Parties;
        _oFacon = o.Facon ?? "";
    }

    /// <summary>
    /// Resets the form to a blank new offer; called after a successful save and by the cancel
    /// button.
    /// </summary>
    private void NouvelleOffre()
    {
        _offreId = null;
        _oTitre = "";
        _oPrix = "";
        _oFrequence = "seance";
        _oMinutes = 60;
        _oDetails = "";
        _oParties = 0;
        _oFacon = "";
    }

    /// <summary>
    /// La somme (ou la différence) de deux prix en dollars canadiens ; s'il
    /// manque un montant, le premier est rendu tel quel.
    /// </summary>
    private static PrixCoaching Plus(PrixCoaching a, PrixCoaching b) => new(
        a.Cents is { } x && b.Cents is { } y ? x + y : a.Cents, "CAD");

    /// <summary>
    /// Difference counterpart of Plus with the same rule: 3100 minus 449 gives 2651, and a missing
    /// side returns the first amount unchanged.
    /// </summary>
    private static PrixCoaching Moins(PrixCoaching a, PrixCoaching b) => new(
        a.Cents is { } x && b.Cents is { } y ? x - y : a.Cents, "CAD");

    /// <summary>
    /// Validates the price before anything is sent: with no positive amount it sets the error,
    /// marks the prixCents field and makes no API call.
    /// </summary>
    private async Task EnregistrerOffre()
    {
        if (Cents(_oPrix) is not { } cents)
        {
            Erreur = T.X("Écris un prix, par exemple 30 ou 29,99.");
            ChampFautif = "prixCents";
            return;
        }

        // Title and details are trimmed and parties clamped, so 25 goes out as 20 and -3 as 0.
        var o = new OffreModifiee(_oTitre.Trim(), _oDetails.Trim(), cents, _oFrequence, _oMinutes,
            Math.Clamp(_oParties, 0, 20), _oFacon);
        // Agir's boolean result decides whether the form is reset; on failure the typed offer
        // stays for another try.
        var ok = await Agir(async () =>
        {
            // A set _offreId means modify that offer, otherwise add a new one; either way the
            // returned record refreshes the list.
            Mettre(_offreId is { } id ? await Api.ModifierOffreCoachingAsync(id, o) : await Api.AjouterOffreCoachingAsync(o));
        }, T.X("Offre enregistrée."));
        if (ok) NouvelleOffre();
    }

    /// <summary>
    /// Flips the offer by sending the opposite of Active as it was at render time.
    /// </summary>
    private Task Basculer(OffreCoaching o) => Agir(async () =>
    {
        Mettre(await Api.EtatOffreCoachingAsync(o.Id, !o.Active));
    });

    /// <summary>
    /// Asks the server for a Stripe onboarding address, then opens it only if it parses as an
    /// absolute URI and passes PagesStripe.EstConnexion.
    /// </summary>
    private async Task ConnecterStripe()
    {
        string? adresse = null;
        // The lambda stores the address as a side effect; when Agir reports failure the method
        // stops before any check.
        if (!await Agir(async () => adresse = await Api.ConnecterStripeCoachAsync())) return;

        // A null address fails TryCreate and takes the same rejection path: logged under
        // "Coaching", shown as a general error, nothing opened.
        if (!Uri.TryCreate(adresse, UriKind.Absolute, out var page) || !PagesStripe.EstConnexion(page))
        {
            Journal.Noter(new InvalidOperationException("Adresse de connexion Stripe refusée."), "Coaching");
            Erreur = T.X("La connexion à Stripe n'a pas pu s'ouvrir en toute sécurité. Réessaie plus tard ou écris au support.");
            return;
        }

        // Opening comes only after validation; the message then tells the coach to come back and
        // press Verify, which runs VerifierStripe.
        await Site.OuvrirPuisAsync("/tableau/coaching", page);
        Info = T.X("Stripe s'ouvre : termine la connexion là-bas, puis reviens et clique « Vérifier ».");
    }

    /// <summary>
    /// Rereads the account state from the server, for use after onboarding.
    /// </summary>
    private Task VerifierStripe() => Agir(async () =>
        Mettre(await Api.VerifierStripeCoachAsync()), T.X("État du compte relu chez Stripe."));

    private Task OublierStripe() => Agir(async () =>
        Mettre(await Api.OublierStripeCoachAsync()), T.X("Le compte Stripe est déconnecté."));

    /// <summary>
    /// The chosen option's value is sent as is; a null value falls back to "weekly".
    /// </summary>
    private Task ChangerVersements(ChangeEventArgs e) => Agir(async () =>
        Mettre(await Api.VersementsCoachAsync(e.Value?.ToString() ?? "weekly")), T.X("Versements changés."));

    /// <summary>
    /// Sends the address and question trimmed but the answer untouched, then clears the answer
    /// field after success.
    /// </summary>
    private Task EnregistrerInterac() => Agir(async () =>
        {
            Mettre(await Api.InteracCoachAsync(_iAdresse.Trim(), _iQuestion.Trim(), _iReponse));
            _iReponse = "";
        }, T.X("Interac enregistré."));

    /// <summary>
    /// Sends three empty strings, then clears the local fields once the call succeeds.
    /// </summary>
    private Task RetirerInterac() => Agir(async () =>
        {
            Mettre(await Api.InteracCoachAsync("", "", ""));
            _iAdresse = "";
            _iQuestion = "";
            _iReponse = "";
        }, T.X("Interac retiré."));

    /// <summary>
    /// Rejects files over 8 MiB (8 × 1024 × 1024 = 8,388,608 bytes) before reading, buffers the
    /// whole file in memory, uploads it, then rereads the full record, since the upload result is
    /// not used.
    /// </summary>
    private async Task EnvoyerImage(InputFileChangeEventArgs e)
    {
        const long max = 8L * 1024 * 1024;
        if (e.File.Size > max)
        {
            Erreur = T.X("Image trop lourde : 8 Mo au plus.");
            return;
        }

        await using var memoire = new MemoryStream();
        // The limit goes to OpenReadStream as well, because its default cap of 512,000 bytes would
        // otherwise throw for any larger image.
        await e.File.OpenReadStream(max).CopyToAsync(memoire);
        var fichier = new FichierImage("image", e.File.Name, memoire.ToArray());
        await Agir(async () =>
        {
            await Api.ImageCoachAsync(fichier);
            Mettre(await Api.MonCoachingAsync());
        }, T.X("Image enregistrée."));
    }

    /// <summary>
    /// Sending null removes the image; the record is then read again so the view updates.
    /// </summary>
    private Task RetirerImage() => Agir(async () =>
    {
        await Api.ImageCoachAsync(null);
        Mettre(await Api.MonCoachingAsync());
    }, T.X("Image retirée."));

    private Task EnregistrerTaxes()
    {
        // Rows with both name and number blank are dropped and text is trimmed; the rate takes a
        // comma or dot, so "9,975" gives 9.975, and an unparsable rate becomes 0. The list is
        // built before Agir, from the rows as they are at click time.
        var taxes = _taxes.Where(t => t.Nom.Trim().Length > 0 || t.Numero.Trim().Length > 0)
            .Select(t => new TaxeCoaching(t.Nom.Trim(), t.Numero.Trim(),
                double.TryParse(t.Taux.Replace(',', '.'), NumberStyles.Float, CultureInfo.InvariantCulture, out var x) ? x : 0))
            .ToList();
        return Agir(async () =>
        {
            // After saving, Calculer refreshes the breakdown so the table includes the new taxes.
            Mettre(await Api.TaxesCoachAsync(_percevoir, taxes));
            await Calculer();
        }, T.X("Taxes enregistrées."));
    }

    /// <summary>
    /// The success message is chosen when the method is called, from the current _don; zero gets
    /// the no-donation wording.
    /// </summary>
    private Task EnregistrerDon() => Agir(async () =>
    {
        Mettre(await Api.DonCoachAsync(_don));
        await Calculer();
    }, _don == 0 ? T.X("Aucun don : c'est correct.") : T.X("Merci ! Le don est enregistré."));

    /// <summary>
    /// Fetches a breakdown for the calculator price and current donation. The price must lie
    /// between 100 and 200000 cents, that is 1 $ to 2000 $: "30" gives 3000 and is sent, "0,50"
    /// gives 50 and clears the table. API errors also clear it, without touching the banner.
    /// </summary>
    private async Task Calculer()
    {
        if (Cents(_calculPrix) is not { } cents || cents < 100 || cents > 200000)
        {
            _calcul = null;
            return;
        }

        try
        {
            _calcul = await Api.CalculCoachingAsync(cents, _don);
        }
        catch (ApiErreur)
        {
            _calcul = null;
        }
    }

    /// <summary>Une taxe, en cours d'édition.</summary>
    private sealed class TaxeEdition
    {
        /// <summary>
        /// Empty defaults for a new row added by the button.
        /// </summary>
        public string Nom { get; set; } = "";
        public string Numero { get; set; } = "";
        /// <summary>
        /// The rate is kept as text so the input shows exactly what was typed; parsing waits for
        /// EnregistrerTaxes.
        /// </summary>
        public string Taux { get; set; } = "";
    }
}
