/*
 * Renders the administration security watch page and carries out its actions through Api.
 * ChargerAsync reads the optional vue query parameter and loads the alert categories for the
 * chosen window of hours. It also loads the official app fingerprints and starts a timer that
 * polls the event feed every five seconds into a capped, newest-first list. Each alert row is
 * flattened into label/value pairs by Champs, and Valeur picks its target value (IP, machine,
 * account or hash), which the row's buttons capture. Block and "correct" actions first store a
 * Cible that opens a modal window; submitting it calls Api through Agir and reloads the alerts
 * when Agir returns true.
 */
using System.Text.Json.Nodes;
using garnevan.sydario.com.Components.Grimoire;
using garnevan.sydario.com.Components.Ornements;
using garnevan.sydario.com.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using ApiErreur = garnevan.sydario.com.Services.Api.ApiErreur;

namespace garnevan.sydario.com.Components.Pages;

// Le guet de l'administration : ce qui est suspect, dit clairement, et les actions pour y répondre.
// Tout ce qui se bloque passe par une fenêtre qui demande une durée et une raison.
[Route("/guet")]
public class Guet : PageGrimoire
{
    /// <summary>
    /// Each tuple gives the key read from the alerts JSON by Lignes, the section label, and the
    /// sorte that decides which field Valeur reads and which buttons a row gets; a null sorte gets
    /// neither Bloquer nor "C'est correct". Being an expression-bodied property, a new array is
    /// built on every access.
    /// </summary>
    private static (string Cle, string Libelle, string? Sorte)[] Categories =>
    [
        ("sondages", T.X("Sondages et tentatives suspectes"), "ip"),
        ("hashInconnus", T.X("Copies inconnues de l'application"), null),
        ("comptesMultiples", T.X("Comptes multiples"), "compte"),
        ("ordinateursPartages", T.X("Ordinateurs partagés"), "ordinateur"),
        ("ipPartagees", T.X("Adresses IP partagées"), "ip"),
        ("blocages", T.X("Blocages en cours"), null)
    ];

    /// <summary>
    /// Last successful response of AlertesSecuriteAsync; it stays at its previous value when a
    /// reload fails, and stays null if the first load fails, in which case Lignes returns empty
    /// lists.
    /// </summary>
    private JsonObject? _alertes;
    /// <summary>
    /// Feed events, newest first, capped at 300 by LireEvenements.
    /// </summary>
    private readonly List<JsonObject> _evenements = [];
    /// <summary>
    /// Highest event id seen so far, sent to the API as the resume point; null until the first
    /// batch that carries an id.
    /// </summary>
    private long? _dernier;
    /// <summary>
    /// Created once in ChargerAsync and disposed in Dispose.
    /// </summary>
    private System.Threading.Timer? _minuterie;
    /// <summary>
    /// Normalised (trimmed, lower-case) set of official fingerprints; _texteHashes is the editable
    /// text form and is rebuilt from this set when it changes.
    /// </summary>
    private HashSet<string> _hashes = [];
    /// <summary>
    /// What the textarea shows and edits; it is only parsed and validated when EnregistrerHashes
    /// runs.
    /// </summary>
    private string _texteHashes = "";

    /// <summary>
    /// Window in hours for the alerts; 24 matches one of the select's option values (1, 24, 168,
    /// 720).
    /// </summary>
    private int _heures = 24;

    // Selon que l'URL nomme une rubrique, le guet ne montre que celle-là.
    private string? _vue;
    /// <summary>
    /// A null _vue shows every block; for example ?vue=empreintes leaves _vue as "empreintes", so
    /// only the fingerprint section renders.
    /// </summary>
    private bool Voir(string bloc) => _vue is null || _vue == bloc;

    // Les actions ouvrent une fenêtre qui rappelle la cible et demande durée et raison.
    private Cible? _blocage;
    /// <summary>
    /// Must equal one of the option values of the duration select ("1h", "24h", "7j", "30j",
    /// "toujours") so the select shows it as chosen; OuvrirBlocage resets it.
    /// </summary>
    private string _duree = "24h";
    private string _raison = "";
    /// <summary>
    /// A non-null value opens the "C'est correct" window; _note holds its free text.
    /// </summary>
    private Cible? _correct;
    private string _note = "";

    /// <summary>
    /// Sequence numbers are literals tied to each source position, so Blazor's diff can match
    /// elements across renders; inside loops the same numbers repeat per item, which is expected,
    /// but they must not be computed or reordered.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<PageTitle>(0);
        builder.AddAttribute(1, "ChildContent", (RenderFragment)(b => b.AddContent(2, T.X("Le guet"))));
        builder.CloseComponent();

        builder.OpenElement(3, "div");
        builder.AddAttribute(4, "class", "ecran");

        builder.OpenComponent<EnTete>(5);
        builder.AddComponentParameter(6, "Rubrique", "Vigiliae");
        builder.AddComponentParameter(7, "Titre", T.X("Le guet"));
        builder.AddComponentParameter(8, "SousTitre", T.X("Comptes multiples, ordinateurs et adresses partagés, copies inconnues de l'application, sondages et blocages."));
        builder.AddAttribute(9, "ChildContent", (RenderFragment)(b =>
        {
            b.OpenElement(10, "label");
            b.AddAttribute(11, "class", "champ guet-fenetre");
            b.OpenElement(12, "span");
            b.AddContent(13, T.X("Sur"));
            b.CloseElement();
            b.OpenElement(14, "select");
            // The manual bind pattern: the value attribute is formatted from the field, the binder
            // parses the option's string back to int, and SetUpdatesAttributeName tells the
            // renderer that onchange updates value.
            b.AddAttribute(15, "value", BindConverter.FormatValue(_heures));
            b.AddAttribute(16, "onchange", EventCallback.Factory.CreateBinder(this,
                async (int v) => { _heures = v; await ChargerAlertes(); }, _heures));
            b.SetUpdatesAttributeName("value");
            b.OpenElement(17, "option");
            b.AddAttribute(18, "value", "1");
            b.AddContent(19, T.X("1 heure"));
            b.CloseElement();
            b.OpenElement(20, "option");
            b.AddAttribute(21, "value", "24");
            b.AddContent(22, T.X("24 heures"));
            b.CloseElement();
            b.OpenElement(23, "option");
            b.AddAttribute(24, "value", "168");
            b.AddContent(25, T.X("7 jours"));
            b.CloseElement();
            b.OpenElement(26, "option");
            b.AddAttribute(27, "value", "720");
            b.AddContent(28, T.X("30 jours"));
            b.CloseElement();
            b.CloseElement();
            b.CloseElement();

            b.OpenElement(29, "button");
            b.AddAttribute(30, "class", "bouton-plume");
            b.AddAttribute(31, "type", "button");
            // Every action button is disabled whenever Occupe is true.
            b.AddAttribute(32, "disabled", Occupe);
            b.AddAttribute(33, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ChargerAlertes));
            b.AddContent(34, T.X("Relire"));
            b.CloseElement();

            b.OpenElement(35, "a");
            b.AddAttribute(36, "class", "bouton-plume");
            b.AddAttribute(37, "href", "admin");
            b.AddContent(38, T.X("← L'administration"));
            b.CloseElement();
        }));
        builder.CloseComponent();

        builder.OpenComponent<Bandeau>(39);
        builder.AddComponentParameter(40, "Erreur", Erreur);
        builder.AddComponentParameter(41, "Info", Info);
        builder.CloseComponent();

        // A null Moi also lands here; ChargerAsync returns early for the same test, so no alerts,
        // fingerprints or timer are loaded for these users.
        if (Moi?.Admin != "complet")
        {
            builder.OpenElement(42, "section");
            builder.AddAttribute(43, "class", "cadre");
            builder.OpenElement(44, "p");
            builder.AddAttribute(45, "class", "vide-grand");
            builder.AddContent(46, T.X("Réservé aux administrateurs complets."));
            builder.CloseElement();
            builder.CloseElement();
        }
        else
        {
            // The predicate ignores the item: it keeps either all six categories or none,
            // depending on whether the "alertes" block is shown.
            foreach (var (cle, libelle, sorte) in Categories.Where(_ => Voir("alertes")))
            {
                var lignes = Lignes(cle);
                // Only probes and unknown app copies get the "alerte" style, and only when they
                // have at least one row.
                var grave = cle is "sondages" or "hashInconnus";
                builder.OpenElement(47, "section");
                builder.AddAttribute(48, "class", "cadre guet-categorie " + (grave && lignes.Count > 0 ? "alerte" : ""));
                builder.OpenElement(49, "p");
                builder.AddAttribute(50, "class", "rubrique");
                // The raw JSON key is shown as the small rubric text above the title.
                builder.AddContent(51, cle);
                builder.CloseElement();
                builder.OpenElement(52, "h2");
                builder.AddAttribute(53, "class", "titre");
                builder.AddContent(54, libelle);
                builder.AddContent(55, " ");
                builder.OpenElement(56, "span");
                builder.AddAttribute(57, "class", "compteur-guet");
                builder.AddContent(58, lignes.Count);
                builder.CloseElement();
                builder.CloseElement();

                if (lignes.Count == 0)
                {
                    builder.OpenElement(59, "p");
                    builder.AddAttribute(60, "class", "vide");
                    builder.AddContent(61, T.X("Rien sur la période."));
                    builder.CloseElement();
                }
                else
                {
                    builder.OpenElement(62, "ul");
                    builder.AddAttribute(63, "class", "liste guet-lignes");
                    foreach (var ligne in lignes)
                    {
                        // Computed once per row and captured by the button lambdas below; foreach
                        // gives each iteration its own variable, so each button targets its own
                        // row.
                        var valeur = Valeur(ligne, sorte);
                        builder.OpenElement(64, "li");
                        builder.OpenElement(65, "span");
                        builder.AddAttribute(66, "class", "liste-corps");
                        foreach (var (texte, donnee) in Champs(ligne))
                        {
                            builder.OpenElement(67, "span");
                            builder.AddAttribute(68, "class", "guet-champ");
                            builder.OpenElement(69, "span");
                            builder.AddAttribute(70, "class", "sous-texte");
                            builder.AddContent(71, texte);
                            builder.CloseElement();
                            builder.AddContent(72, " ");
                            builder.OpenElement(73, "code");
                            builder.AddContent(74, donnee);
                            builder.CloseElement();
                            builder.CloseElement();
                        }
                        builder.CloseElement();

                        builder.OpenElement(75, "span");
                        builder.AddAttribute(76, "class", "ligne-actions");
                        // Active block rows with a numeric id get only the unblock button; every
                        // other row takes the else branch.
                        if (cle == "blocages" && (long?)ligne["id"] is { } idBlocage)
                        {
                            builder.OpenElement(77, "button");
                            builder.AddAttribute(78, "class", "bouton-plume");
                            builder.AddAttribute(79, "type", "button");
                            builder.AddAttribute(80, "disabled", Occupe);
                            builder.AddAttribute(81, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Debloquer(idBlocage)));
                            builder.AddContent(82, T.X("Débloquer"));
                            builder.CloseElement();
                        }
                        else
                        {
                            // Only IP and machine targets can be blocked; for "comptesMultiples",
                            // whose sorte is "compte", the row gets "C'est correct" and the
                            // disconnect links but no Bloquer.
                            if (sorte is "ip" or "ordinateur" && valeur is not null)
                            {
                                builder.OpenElement(83, "button");
                                builder.AddAttribute(84, "class", "bouton-plume danger");
                                builder.AddAttribute(85, "type", "button");
                                builder.AddAttribute(86, "disabled", Occupe);
                                builder.AddAttribute(87, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OuvrirBlocage(sorte, valeur)));
                                builder.AddContent(88, T.X("Bloquer"));
                                builder.CloseElement();
                            }
                            if (sorte is "ip" or "ordinateur" or "compte" && valeur is not null)
                            {
                                builder.OpenElement(89, "button");
                                builder.AddAttribute(90, "class", "bouton-plume");
                                builder.AddAttribute(91, "type", "button");
                                builder.AddAttribute(92, "disabled", Occupe);
                                builder.AddAttribute(93, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OuvrirCorrect(sorte, valeur)));
                                builder.AddContent(94, T.X("C'est correct"));
                                builder.CloseElement();
                            }
                            // Hash rows have a null sorte, so Valeur reads "hash" then "valeur";
                            // the button disappears once the hash is in _hashes, including hashes
                            // added but not yet saved.
                            if (cle == "hashInconnus" && valeur is not null && !_hashes.Contains(valeur))
                            {
                                builder.OpenElement(95, "button");
                                builder.AddAttribute(96, "class", "bouton-plume");
                                builder.AddAttribute(97, "type", "button");
                                builder.AddAttribute(98, "disabled", Occupe);
                                builder.AddAttribute(99, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => AjouterHash(valeur)));
                                builder.AddContent(100, T.X("Déclarer officiel"));
                                builder.CloseElement();
                            }
                            // One disconnect link per distinct account named anywhere in the row,
                            // top level or nested.
                            foreach (var (id, nom) in Comptes(ligne))
                            {
                                builder.OpenElement(101, "button");
                                builder.AddAttribute(102, "class", "lien-plume");
                                builder.AddAttribute(103, "type", "button");
                                builder.AddAttribute(104, "disabled", Occupe);
                                builder.AddAttribute(105, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Deconnecter(id, nom)));
                                builder.AddContent(106, T.F("Déconnecter {0} partout", nom));
                                builder.CloseElement();
                            }
                        }
                        builder.CloseElement();
                        builder.CloseElement();
                    }
                    builder.CloseElement();
                }
                builder.CloseElement();
            }

            if (Voir("temps-reel"))
            {
                builder.OpenElement(107, "section");
                builder.AddAttribute(108, "class", "cadre");
                builder.OpenElement(109, "h2");
                builder.AddAttribute(110, "class", "titre");
                builder.AddContent(111, T.X("En temps réel"));
                builder.CloseElement();
                builder.OpenElement(112, "p");
                builder.AddAttribute(113, "class", "sous-texte");
                builder.AddContent(114, T.X("Relu toutes les 5 secondes. Les plus récents en haut."));
                builder.CloseElement();
                // The list element below is still rendered, empty, after this message.
                if (_evenements.Count == 0)
                {
                    builder.OpenElement(115, "p");
                    builder.AddAttribute(116, "class", "vide");
                    builder.AddContent(117, T.X("Aucun événement pour l'instant."));
                    builder.CloseElement();
                }
                builder.OpenElement(118, "ul");
                builder.AddAttribute(119, "class", "liste guet-flux");
                foreach (var evenement in _evenements)
                {
                    builder.OpenElement(120, "li");
                    builder.OpenElement(121, "span");
                    builder.AddAttribute(122, "class", "liste-corps");
                    foreach (var (texte, donnee) in Champs(evenement))
                    {
                        builder.OpenElement(123, "span");
                        builder.AddAttribute(124, "class", "guet-champ");
                        builder.OpenElement(125, "span");
                        builder.AddAttribute(126, "class", "sous-texte");
                        builder.AddContent(127, texte);
                        builder.CloseElement();
                        builder.AddContent(128, " ");
                        builder.OpenElement(129, "code");
                        builder.AddContent(130, donnee);
                        builder.CloseElement();
                        builder.CloseElement();
                    }
                    builder.CloseElement();
                    builder.CloseElement();
                }
                builder.CloseElement();
                builder.CloseElement();
            }

            if (Voir("empreintes"))
            {
                builder.OpenElement(131, "section");
                builder.AddAttribute(132, "class", "cadre");
                builder.OpenElement(133, "h2");
                builder.AddAttribute(134, "class", "titre");
                builder.AddContent(135, T.X("Empreintes officielles de l'application"));
                builder.CloseElement();
                builder.OpenElement(136, "p");
                builder.AddContent(137, T.X("Une empreinte par ligne (SHA-256, 64 caractères). Une copie dont l'empreinte n'est pas dans cette liste reçoit « appOfficielle : false » et s'arrête. Liste vide = aucune vérification."));
                builder.CloseElement();
                builder.OpenElement(138, "p");
                builder.AddAttribute(139, "class", "sous-texte");
                builder.AddContent(140, T.X("Cette copie-ci :"));
                builder.AddContent(141, " ");
                builder.OpenElement(142, "code");
                builder.AddContent(143, IntegriteApp.Hash);
                builder.CloseElement();
                builder.AddContent(144, " (");
                builder.AddContent(145, LibelleVersion.Libelle);
                builder.AddContent(146, ")");
                builder.CloseElement();

                builder.OpenElement(147, "label");
                builder.AddAttribute(148, "class", "champ");
                builder.OpenElement(149, "span");
                builder.AddContent(150, T.X("Empreintes"));
                builder.CloseElement();
                builder.OpenElement(151, "textarea");
                builder.AddAttribute(152, "rows", "6");
                builder.AddAttribute(153, "spellcheck", "false");
                // Editing only replaces the text; validation and normalisation wait for
                // EnregistrerHashes.
                builder.AddAttribute(154, "value", BindConverter.FormatValue(_texteHashes));
                builder.AddAttribute(155, "onchange", EventCallback.Factory.CreateBinder(this,
                    (string v) => { _texteHashes = v; }, _texteHashes));
                builder.SetUpdatesAttributeName("value");
                builder.CloseElement();
                builder.CloseElement();

                builder.OpenElement(156, "div");
                builder.AddAttribute(157, "class", "ligne-actions");
                builder.OpenElement(158, "button");
                builder.AddAttribute(159, "class", "bouton");
                builder.AddAttribute(160, "type", "button");
                builder.AddAttribute(161, "disabled", Occupe);
                builder.AddAttribute(162, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, EnregistrerHashes));
                builder.OpenElement(163, "span");
                builder.AddAttribute(164, "class", "cire cire-or");
                builder.OpenComponent<Icone>(165);
                builder.AddComponentParameter(166, "Nom", "cle");
                builder.AddComponentParameter(167, "Taille", 24);
                builder.CloseComponent();
                builder.CloseElement();
                builder.AddContent(168, T.X("Enregistrer la liste"));
                builder.CloseElement();
                builder.OpenElement(169, "button");
                builder.AddAttribute(170, "class", "bouton-plume");
                builder.AddAttribute(171, "type", "button");
                // Unlike the other buttons this one is not disabled by Occupe; it only changes the
                // local list.
                builder.AddAttribute(172, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => AjouterHash(IntegriteApp.Hash)));
                builder.AddContent(173, T.X("Ajouter l'empreinte de cette copie"));
                builder.CloseElement();
                builder.CloseElement();

                // When VersionPubliee is false, this copy's fingerprint changes on each build,
                // hence the warning against adding it.
                if (!IntegriteApp.VersionPubliee)
                {
                    builder.OpenElement(174, "p");
                    builder.AddAttribute(175, "class", "sous-texte");
                    builder.AddContent(176, T.X("Cette copie est une version Debug : son empreinte change à chaque compilation, ne l'ajoute pas. Seules les publications Release comptent."));
                    builder.CloseElement();
                }
                builder.CloseElement();
            }
        }
        builder.CloseElement();

        builder.OpenComponent<Fenetre>(177);
        // The window is open exactly while _blocage is set; closing it or clicking Annuler clears
        // the field.
        builder.AddComponentParameter(178, "Ouverte", _blocage is not null);
        builder.AddComponentParameter(179, "Titre", T.X("Bloquer"));
        builder.AddComponentParameter(180, "SurFermeture", EventCallback.Factory.Create(this, () => { _blocage = null; }));
        builder.AddAttribute(181, "ChildContent", (RenderFragment)(b =>
        {
            b.OpenElement(182, "form");
            b.AddAttribute(183, "class", "formulaire");
            b.AddAttribute(184, "onsubmit", EventCallback.Factory.Create<EventArgs>(this, Bloquer));
            // Prevents the browser's native form submission, so only Bloquer handles the submit.
            b.AddEventPreventDefaultAttribute(185, "onsubmit", true);
            b.OpenElement(186, "p");
            // Any sorte other than "ip" is labelled as a machine; only "ip" and "ordinateur" rows
            // can open this window.
            b.AddContent(187, _blocage?.Sorte == "ip" ? T.X("Adresse IP") : T.X("Ordinateur"));
            b.AddContent(188, " : ");
            b.OpenElement(189, "code");
            b.AddContent(190, _blocage?.Valeur);
            b.CloseElement();
            b.CloseElement();

            b.OpenElement(191, "label");
            b.AddAttribute(192, "class", "champ");
            b.OpenElement(193, "span");
            b.AddContent(194, T.X("Durée"));
            b.CloseElement();
            b.OpenElement(195, "select");
            b.AddAttribute(196, "value", BindConverter.FormatValue(_duree));
            b.AddAttribute(197, "onchange", EventCallback.Factory.CreateBinder(this,
                (string v) => { _duree = v; }, _duree));
            b.SetUpdatesAttributeName("value");
            b.OpenElement(198, "option");
            b.AddAttribute(199, "value", "1h");
            b.AddContent(200, T.X("1 heure"));
            b.CloseElement();
            b.OpenElement(201, "option");
            b.AddAttribute(202, "value", "24h");
            b.AddContent(203, T.X("24 heures"));
            b.CloseElement();
            b.OpenElement(204, "option");
            b.AddAttribute(205, "value", "7j");
            b.AddContent(206, T.X("7 jours"));
            b.CloseElement();
            b.OpenElement(207, "option");
            b.AddAttribute(208, "value", "30j");
            b.AddContent(209, T.X("30 jours"));
            b.CloseElement();
            b.OpenElement(210, "option");
            b.AddAttribute(211, "value", "toujours");
            b.AddContent(212, T.X("Pour toujours"));
            b.CloseElement();
            b.CloseElement();
            b.CloseElement();

            b.OpenElement(213, "label");
            b.AddAttribute(214, "class", "champ");
            b.OpenElement(215, "span");
            b.AddContent(216, T.X("Raison"));
            b.CloseElement();
            b.OpenElement(217, "textarea");
            b.AddAttribute(218, "rows", "3");
            b.AddAttribute(219, "maxlength", "500");
            b.AddAttribute(220, "placeholder", T.X("Visible des administrateurs"));
            b.AddAttribute(221, "value", BindConverter.FormatValue(_raison));
            // oninput updates _raison on each keystroke, so the submit button's disabled state
            // below follows the typing; onchange would only fire when the field loses focus.
            b.AddAttribute(222, "oninput", EventCallback.Factory.CreateBinder(this,
                (string v) => { _raison = v; }, _raison));
            b.SetUpdatesAttributeName("value");
            b.CloseElement();
            b.CloseElement();

            b.OpenElement(223, "div");
            b.AddAttribute(224, "class", "ligne-actions");
            b.OpenElement(225, "button");
            b.AddAttribute(226, "class", "bouton");
            b.AddAttribute(227, "type", "submit");
            // A reason made only of spaces keeps submit disabled; Bloquer sends it trimmed.
            b.AddAttribute(228, "disabled", Occupe || string.IsNullOrWhiteSpace(_raison));
            b.OpenElement(229, "span");
            b.AddAttribute(230, "class", "cire");
            b.OpenComponent<Icone>(231);
            b.AddComponentParameter(232, "Nom", "bouclier");
            b.AddComponentParameter(233, "Taille", 24);
            b.CloseComponent();
            b.CloseElement();
            b.AddContent(234, T.X("Bloquer"));
            b.CloseElement();
            b.OpenElement(235, "button");
            b.AddAttribute(236, "class", "bouton-plume");
            b.AddAttribute(237, "type", "button");
            b.AddAttribute(238, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { _blocage = null; }));
            b.AddContent(239, T.X("Annuler"));
            b.CloseElement();
            b.CloseElement();
            b.CloseElement();
        }));
        builder.CloseComponent();

        builder.OpenComponent<Fenetre>(240);
        // Same open/close pattern as the block window, driven by _correct.
        builder.AddComponentParameter(241, "Ouverte", _correct is not null);
        builder.AddComponentParameter(242, "Titre", T.X("C'est correct"));
        builder.AddComponentParameter(243, "SurFermeture", EventCallback.Factory.Create(this, () => { _correct = null; }));
        builder.AddAttribute(244, "ChildContent", (RenderFragment)(b =>
        {
            b.OpenElement(245, "form");
            b.AddAttribute(246, "class", "formulaire");
            b.AddAttribute(247, "onsubmit", EventCallback.Factory.Create<EventArgs>(this, Correct));
            b.AddEventPreventDefaultAttribute(248, "onsubmit", true);
            b.OpenElement(249, "p");
            b.AddContent(250, T.X("L'alerte sur"));
            b.AddContent(251, " ");
            b.OpenElement(252, "code");
            b.AddContent(253, _correct?.Valeur);
            b.CloseElement();
            b.AddContent(254, " ");
            b.AddContent(255, T.X("est retirée (famille confirmée, LAN, ordinateur prêté…)."));
            b.CloseElement();

            b.OpenElement(256, "label");
            b.AddAttribute(257, "class", "champ");
            b.OpenElement(258, "span");
            b.AddContent(259, T.X("Note"));
            b.CloseElement();
            b.OpenElement(260, "textarea");
            b.AddAttribute(261, "rows", "3");
            b.AddAttribute(262, "maxlength", "500");
            b.AddAttribute(263, "value", BindConverter.FormatValue(_note));
            // The note is optional: unlike the block reason, the submit button does not depend on
            // it.
            b.AddAttribute(264, "oninput", EventCallback.Factory.CreateBinder(this,
                (string v) => { _note = v; }, _note));
            b.SetUpdatesAttributeName("value");
            b.CloseElement();
            b.CloseElement();

            b.OpenElement(265, "div");
            b.AddAttribute(266, "class", "ligne-actions");
            b.OpenElement(267, "button");
            b.AddAttribute(268, "class", "bouton");
            b.AddAttribute(269, "type", "submit");
            b.AddAttribute(270, "disabled", Occupe);
            b.OpenElement(271, "span");
            b.AddAttribute(272, "class", "cire cire-vert");
            b.OpenComponent<Icone>(273);
            b.AddComponentParameter(274, "Nom", "cle");
            b.AddComponentParameter(275, "Taille", 24);
            b.CloseComponent();
            b.CloseElement();
            b.AddContent(276, T.X("Retirer l'alerte"));
            b.CloseElement();
            b.OpenElement(277, "button");
            b.AddAttribute(278, "class", "bouton-plume");
            b.AddAttribute(279, "type", "button");
            b.AddAttribute(280, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { _correct = null; }));
            b.AddContent(281, T.X("Annuler"));
            b.CloseElement();
            b.CloseElement();
            b.CloseElement();
        }));
        builder.CloseComponent();
    }

    // Chaque sorte de fiche nomme l'adresse différemment, ici tout ce qui la contient.
    private static string? Valeur(JsonObject o, string? sorte) => sorte switch
    {
        "ip" => Premier(o, "ip", "valeur"),
        "ordinateur" => Premier(o, "empreinte", "ordinateur", "valeur"),
        "compte" => Premier(o, "userId", "valeur", "id"),
        _ => Premier(o, "hash", "valeur")
    };

    /// <summary>
    /// Returns the first key whose node is a JsonValue with a non-empty text form, in the order
    /// given; arrays and objects fail the JsonValue cast and are skipped. For sorte "compte" and
    /// the row {"userId": 42}, the result is "42".
    /// </summary>
    private static string? Premier(JsonObject o, params string[] cles) =>
        cles.Select(c => o[c] as JsonValue)
            .Select(v => v?.ToString())
            .FirstOrDefault(x => !string.IsNullOrEmpty(x));

    /// <summary>
    /// Order matters: the view is read before the permission check so the early return still leaves
    /// it set, then alerts, then fingerprints, then the timer.
    /// </summary>
    protected override async Task ChargerAsync()
    {
        // ParseQueryString returns null for a missing key, which leaves every block visible.
        _vue = System.Web.HttpUtility.ParseQueryString(new Uri(Nav.Uri).Query)["vue"];
        if (Moi?.Admin != "complet") return;
        await ChargerAlertes();
        _hashes = (await Api.HashesOfficielsAsync()).ToHashSet();
        // _hashes holds the raw API values here; AjouterHash lower-cases its own additions.
        _texteHashes = string.Join(Environment.NewLine, _hashes);
        // Le flux est relu toutes les 5 s.
        _minuterie ??= new System.Threading.Timer(_ => _ = InvokeAsync(LireEvenements), null, 0, 5000);
    }

    /// <summary>
    /// An ApiErreur is shown in the banner and _alertes keeps its previous value; other exceptions
    /// propagate.
    /// </summary>
    private async Task ChargerAlertes()
    {
        try { _alertes = await Api.AlertesSecuriteAsync(_heures); }
        catch (ApiErreur e) { Erreur = e.Message; }
    }

    // Le flux : les événements depuis le dernier identifiant vu, les plus récents en haut.
    private async Task LireEvenements()
    {
        try
        {
            // Asks for at most 200 events after _dernier; on the first call _dernier is null.
            var reponse = await Api.EvenementsSecuriteAsync(_dernier, 200);
            // Accepts three response shapes: an object with "elements", an object with
            // "evenements", or a bare array; anything else counts as an empty batch.
            var lus = (reponse as JsonObject)?["elements"] as JsonArray
                   ?? (reponse as JsonObject)?["evenements"] as JsonArray
                   ?? reponse as JsonArray ?? new JsonArray();
            var nouveaux = lus.OfType<JsonObject>().ToList();
            // An empty batch returns before StateHasChanged, so idle ticks cause no re-render.
            if (nouveaux.Count == 0) return;
            foreach (var e in nouveaux)
                if ((long?)e["id"] is { } id && id > _dernier.GetValueOrDefault()) _dernier = id;
            // Reversing the batch before inserting at 0 puts its last element on top: batch [a, b,
            // c] onto [x] gives [c, b, a, x].
            _evenements.InsertRange(0, nouveaux.AsEnumerable().Reverse());
            // Drops the oldest tail beyond 300; for example 290 existing plus 20 new gives 310,
            // and 10 are removed from index 300.
            if (_evenements.Count > 300) _evenements.RemoveRange(300, _evenements.Count - 300);
            // Needed because the update comes from the timer rather than from a UI event, so no
            // render would otherwise be triggered.
            StateHasChanged();
        }
        catch (ApiErreur) { /* le prochain passage retentera */ }
    }

    /// <summary>
    /// A category can be a bare array or an object holding its rows in "elements"; a missing key or
    /// null _alertes gives an empty list, and non-object entries are dropped.
    /// </summary>
    private List<JsonObject> Lignes(string cle) =>
        (_alertes?[cle] as JsonArray
         ?? (_alertes?[cle] as JsonObject)?["elements"] as JsonArray
         ?? new JsonArray()).OfType<JsonObject>().ToList();

    // Une ligne d'alerte : le motif et les chiffres, pour ne rien garder caché.
    private static IEnumerable<(string Texte, string Donnee)> Champs(JsonObject o)
    {
        // Every property of the row is shown, in JSON order, with its key as the label.
        foreach (var (cle, noeud) in o)
        {
            // Nested accounts are shown by name: objects use nomUtilisateur, then nom; array items
            // use nomUtilisateur, then riotId; the raw JSON is used when neither exists. Arrays
            // are joined with ", ".
            string? donnee = noeud switch
            {
                null => null,
                JsonValue v => v.ToString(),
                JsonArray a => string.Join(", ", a.Select(x => x is JsonObject jo
                    ? (string?)jo["nomUtilisateur"] ?? (string?)jo["riotId"] ?? jo.ToJsonString()
                    : x?.ToString())),
                JsonObject jo => (string?)jo["nomUtilisateur"] ?? (string?)jo["nom"] ?? jo.ToJsonString(),
                _ => null
            };
            // Null and empty values are skipped; longer values are cut to 140 characters plus "…",
            // so a 200-character value shows its first 140.
            if (!string.IsNullOrEmpty(donnee))
                yield return (cle, donnee.Length > 140 ? donnee[..140] + "…" : donnee);
        }
    }

    // Les comptes qu'une ligne d'alerte nomme, chaque action vise un compte précis.
    private static IEnumerable<(long Id, string Nom)> Comptes(JsonObject o)
    {
        // Deduplicates by id, so an account named both nested and at the top level yields a single
        // link.
        var vus = new HashSet<long>();
        // Objets includes the row itself, so a top-level object holding both id and nomUtilisateur
        // is also yielded. Objects missing either field are ignored.
        foreach (var l in Objets(o))
            if ((long?)l["id"] is { } id && (string?)l["nomUtilisateur"] is { } nom && vus.Add(id))
                yield return (id, nom);
        // A top-level userId not already seen is added, named by nomUtilisateur or "n° {id}". For
        // {"userId": 7, "comptes": [{"id": 7, "nomUtilisateur": "A"}, {"id": 9, "nomUtilisateur":
        // "B"}]} the result is (7, A) and (9, B), with 7 not repeated.
        if ((long?)o["userId"] is { } donne && vus.Add(donne))
            yield return (donne, (string?)o["nomUtilisateur"] ?? $"n° {donne}");
    }

    // Une ligne nomme son compte comme objet simple (userId + nom), groupe (comptes) ou
    // liste (trouves) : on parcourt tous les objets, imbriqués ou en liste.
    private static IEnumerable<JsonObject> Objets(JsonNode? n) => n switch
    {
        JsonObject o => new[] { o }.Concat(o.SelectMany(p => Objets(p.Value))),
        JsonArray a => a.SelectMany(Objets),
        _ => Array.Empty<JsonObject>()
    };

    /// <summary>
    /// Resets duration and reason each time, so values typed for an earlier target do not carry
    /// over; setting _blocage opens the window.
    /// </summary>
    private void OuvrirBlocage(string sorte, string valeur) =>
        (_blocage, _duree, _raison) = (new Cible(sorte, valeur), "24h", "");

    /// <summary>
    /// Clears the note from any earlier target and opens the window.
    /// </summary>
    private void OuvrirCorrect(string sorte, string valeur) =>
        (_correct, _note) = (new Cible(sorte, valeur), "");

    /// <summary>
    /// Reached only through the open window's submit, so _blocage is set here.
    /// </summary>
    private async Task Bloquer()
    {
        // The target is copied before the await so the call and message still have it if the
        // window is closed meanwhile.
        var c = _blocage!;
        // On success the window closes and the alerts are reloaded, which refreshes the "blocages"
        // category.
        if (await Agir(() => Api.BloquerAsync(c.Sorte, c.Valeur, _duree, _raison.Trim()),
                T.F("{0} est bloqué ({1}).", c.Valeur, _duree))) { _blocage = null; await ChargerAlertes(); }
    }

    private async Task Correct()
    {
        // Same capture-before-await reasoning as in Bloquer.
        var c = _correct!;
        if (await Agir(() => Api.MarquerCorrectAsync(c.Sorte, c.Valeur, _note.Trim()),
                T.X("Alerte retirée.")))
        { _correct = null; await ChargerAlertes(); }
    }

    /// <summary>
    /// The id comes from a "blocages" row; a successful unblock reloads the alerts so the row goes
    /// away.
    /// </summary>
    private async Task Debloquer(long id)
    {
        if (await Agir(() => Api.DebloquerAsync(id), T.X("Blocage levé."))) await ChargerAlertes();
    }

    /// <summary>
    /// Nothing is reloaded afterwards; only the message names the account.
    /// </summary>
    private Task Deconnecter(long id, string nom) =>
        Agir(() => Api.DeconnecterPartoutAsync(id), T.F("{0} est déconnecté de tous ses appareils.", nom));

    // Une copie inconnue déclarée : on l'ajoute à la liste, à enregistrer.
    private void AjouterHash(string hash)
    {
        // Normalises to trimmed lower case; HashSet.Add returns false for a duplicate, so the text
        // is only rebuilt when something was added. The message is shown either way.
        if (_hashes.Add(hash.Trim().ToLowerInvariant()))
            _texteHashes = string.Join(Environment.NewLine, _hashes);
        Info = T.X("Empreinte ajoutée à la liste : clique « Enregistrer la liste ».");
    }

    private async Task EnregistrerHashes()
    {
        // Splitting on '\n' with TrimEntries also strips the '\r' of Windows line ends, so text
        // joined with Environment.NewLine parses back on any platform; blank lines are dropped and
        // duplicates removed after lower-casing.
        var liste = _texteHashes.Split('\n', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries)
                                .Select(h => h.ToLowerInvariant()).Distinct().ToList();
        // A single invalid line stops the whole save; an empty text gives an empty list, which
        // passes this check and is sent as is.
        if (liste.Any(h => h.Length != 64 || !h.All(Uri.IsHexDigit)))
        { Erreur = T.X("Chaque ligne doit être une empreinte SHA-256 de 64 caractères hexadécimaux."); return; }
        if (await Agir(async () =>
            {
                var retour = await Api.EnregistrerHashesAsync(liste);
                // The returned list replaces the local set; the text is rebuilt from it only when
                // Agir returns true. The message counts the lines sent, not the ones returned.
                _hashes = retour.ToHashSet();
            }, T.F("{0} empreinte(s) officielle(s) enregistrée(s).", liste.Count))) _texteHashes = string.Join(Environment.NewLine, _hashes);
    }

    public override void Dispose()
    {
        // Stops further ticks before the base component is disposed.
        _minuterie?.Dispose();
        base.Dispose();
    }

    /// <summary>
    /// Pending target of the block or "correct" window: the row's sorte ("ip", "ordinateur" or
    /// "compte") and the value Valeur picked from it.
    /// </summary>
    private sealed record Cible(string Sorte, string Valeur);
}
