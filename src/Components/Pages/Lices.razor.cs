/*
 * Renders the scrim board page: a state filter, the list of scrim offers with the actions the
 * server allows on each, a standings table, and a dialog for posting a new offer. ChargerAsync
 * fills _scrims and _classement from the API using the _etat and _miennes filters. Every
 * successful action then calls RechargerAsync, so the board is redrawn from fresh server data.
 * Buttons appear only where a scrim's Peut flags allow them, so the page decides no rules itself.
 * Opening a match goes through the local game client via Lcu, then records the lobby name and
 * password on the server so the other team can read them here.
 */
using System.Globalization;
using System.Security.Cryptography;
using System.Web;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Maui.ApplicationModel.DataTransfer;

using garnevan.sydario.com.Components.Grimoire;
using garnevan.sydario.com.Components.Ornements;
using garnevan.sydario.com.Services;
using garnevan.sydario.com.Services.Api;
using garnevan.sydario.com.Services.Lcu;

namespace garnevan.sydario.com.Components.Pages;

/// <summary>
/// Les lices : le tableau des scrims entre équipes.
///
/// Toute la logique est dans l'API. Le client affiche, et il ouvre la partie
/// personnalisée dans le client du joueur.
/// </summary>
[Route("/lices")]
public class Lices : PageGrimoire
{
    /// <summary>
    /// These start empty rather than null, so any render before ChargerAsync has run can count and
    /// enumerate them without a null check.
    /// </summary>
    private IReadOnlyList<Scrim> _scrims = Array.Empty<Scrim>();
    private IReadOnlyList<LigneClassementScrim> _classement = Array.Empty<LigneClassementScrim>();

    /// <summary>
    /// _publier drives the dialog's Ouverte parameter. It is set by the header button or a
    /// ?proposer link, and cleared by the dialog's close callback, its Annuler button, or a
    /// successful publish.
    /// </summary>
    private bool _publier;
    /// <summary>
    /// _interne goes into a new offer; _miennes is the "my teams only" filter sent with each list
    /// request.
    /// </summary>
    private bool _interne, _miennes;
    /// <summary>
    /// The default start for a new offer is tomorrow at 20:00 local time, since DateTime.Today is
    /// local midnight.
    /// </summary>
    private DateTime _debut = DateTime.Today.AddDays(1).AddHours(20);
    /// <summary>
    /// _format and _note feed the form; _etat is the state code sent to ScrimsAsync and starts on
    /// open offers.
    /// </summary>
    private string _format = "bo3", _note = "", _etat = "ouvert";

    /// <summary>
    /// Filter tabs as (code, label) pairs; the code becomes _etat and is sent to the API as is,
    /// with "tous" as the all-states choice. The getter builds a new array on each read, so T.X
    /// runs again for every render.
    /// </summary>
    private static IReadOnlyList<(string Code, string Nom)> EtatsChoix => new[]
    {
        ("ouvert", T.X("Ouverts")),
        ("reserve", T.X("Réservés")),
        ("a_confirmer", T.X("À confirmer")),
        ("joue", T.X("Joués")),
        ("litige", T.X("Litiges")),
        ("tous", T.X("Tous")),
    };

    // ─── La page ────────────────────────────────────────────────

    protected override void BuildRenderTree(RenderTreeBuilder b)
    {
        // Sequence numbers are fixed per call site so Blazor's diff can match elements between
        // renders; the helpers below take a base number and claim a fixed range after it.
        b.OpenComponent<PageTitle>(0);
        b.AddAttribute(1, "ChildContent", (RenderFragment)(t => t.AddContent(2, T.X("Les lices"))));
        b.CloseComponent();

        b.OpenElement(3, "div");
        b.AddAttribute(4, "class", "ecran");

        b.OpenComponent<EnTete>(5);
        b.AddComponentParameter(6, "Rubrique", "Campus exercitationis");
        b.AddComponentParameter(7, "Titre", T.X("Les lices"));
        b.AddComponentParameter(8, "SousTitre", T.X("Les scrims : matchs d'entraînement entre équipes, proposés par leurs capitaines."));
        // The propose button is passed to the header as its child content.
        b.AddAttribute(9, "ChildContent", (RenderFragment)BoutonProposer);
        b.CloseComponent();

        b.OpenComponent<Bandeau>(10);
        b.AddComponentParameter(11, "Erreur", Erreur);
        b.AddComponentParameter(12, "Info", Info);
        b.CloseComponent();

        // While Charge is set, only the loading indicator shows; the filters, board and standings
        // wait for data.
        if (Charge)
        {
            b.OpenComponent<Chargement>(13);
            b.CloseComponent();
        }
        else
        {
            b.OpenElement(20, "div");
            b.AddAttribute(21, "class", "filtres-scrims");
            b.OpenComponent<Onglets>(22);
            b.AddComponentParameter(23, "Choix", EtatsChoix);
            b.AddComponentParameter(24, "Actif", _etat);
            // Picking a tab stores the new code and reloads the list from the API.
            b.AddComponentParameter(25, "ActifChanged", EventCallback.Factory.Create<string>(this, ChoisirEtat));
            b.CloseComponent();
            b.OpenElement(26, "label");
            b.AddAttribute(27, "class", "case");
            b.OpenElement(28, "input");
            b.AddAttribute(29, "type", "checkbox");
            b.AddAttribute(30, "checked", _miennes);
            // The checkbox is not two-way bound; ChoisirMiennes reads the new value and reloads.
            b.AddAttribute(31, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, ChoisirMiennes));
            b.CloseElement();
            b.AddContent(32, T.X("Seulement les scrims de mes équipes"));
            b.CloseElement();
            b.CloseElement();

            b.OpenElement(40, "div");
            b.AddAttribute(41, "class", "grille-2");

            b.OpenElement(42, "section");
            b.AddAttribute(43, "class", "cadre");
            b.OpenElement(44, "h2");
            b.AddAttribute(45, "class", "titre");
            b.AddContent(46, T.X("Le tableau d'affichage"));
            b.CloseElement();
            // The empty message is added, but the list element below is still emitted, just with
            // no items.
            if (_scrims.Count == 0)
            {
                b.OpenElement(47, "p");
                b.AddAttribute(48, "class", "vide-grand");
                b.AddContent(49, T.X("Aucun scrim proposé. Sois le premier !"));
                b.CloseElement();
            }
            b.OpenElement(50, "ul");
            b.AddAttribute(51, "class", "avis");
            foreach (var s in _scrims)
            {
                Avis(b, s);
            }
            b.CloseElement();
            b.CloseElement();

            // Standings sit next to the board inside the same two-column grid.
            Classement(b);

            b.CloseElement();
        }

        b.CloseElement();

        // The dialog is built on every render, outside the page div, and only its Ouverte
        // parameter shows or hides it. The form's values live in fields of this page, so they
        // survive closing and reopening.
        b.OpenComponent<Fenetre>(60);
        b.AddComponentParameter(61, "Ouverte", _publier);
        b.AddComponentParameter(62, "Titre", T.X("Proposer un scrim"));
        // Closing only hides the dialog; _format, _note and _debut keep their values.
        b.AddComponentParameter(63, "SurFermeture", EventCallback.Factory.Create(this, () => { _publier = false; }));
        b.AddAttribute(64, "ChildContent", (RenderFragment)Formulaire);
        b.CloseComponent();
    }

    /// <summary>
    /// Renders an icon inside a styled span and claims sequence numbers seq to seq+4. Callers skip
    /// past that range: called at 4, the next number used is 10.
    /// </summary>
    private static void Cire(RenderTreeBuilder b, int seq, string classe, string icone)
    {
        b.OpenElement(seq, "span");
        b.AddAttribute(seq + 1, "class", classe);
        b.OpenComponent<Icone>(seq + 2);
        b.AddComponentParameter(seq + 3, "Nom", icone);
        b.AddComponentParameter(seq + 4, "Taille", 24);
        b.CloseComponent();
        b.CloseElement();
    }

    private void BoutonProposer(RenderTreeBuilder b)
    {
        b.OpenElement(0, "button");
        b.AddAttribute(1, "class", "bouton");
        b.AddAttribute(2, "type", "button");
        b.AddAttribute(3, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { _publier = true; }));
        Cire(b, 4, "cire", "plus");
        b.AddContent(10, T.X("Proposer un scrim"));
        b.CloseElement();
    }

    /// <summary>
    /// Renders a team link to "confreries/" plus its slug, with its crest and name. It uses seq to
    /// seq+8, so a call at 118 ends at 126 and the next element starts at 127.
    /// </summary>
    private static void Equipe(RenderTreeBuilder b, int seq, EquipeResume equipe)
    {
        b.OpenElement(seq, "a");
        b.AddAttribute(seq + 1, "class", "avis-equipe");
        b.AddAttribute(seq + 2, "href", "confreries/" + equipe.Slug);
        b.OpenComponent<Blason>(seq + 3);
        b.AddComponentParameter(seq + 4, "Id", equipe.Id);
        b.AddComponentParameter(seq + 5, "Tag", equipe.Tag);
        b.AddComponentParameter(seq + 6, "Logo", equipe.Logo);
        b.AddComponentParameter(seq + 7, "Taille", 34);
        b.CloseComponent();
        b.AddContent(seq + 8, equipe.Nom);
        b.CloseElement();
    }

    /// <summary>
    /// Builds one offer item, and every item reuses the same sequence numbers from 100 upward. The
    /// Equipe and Cire calls here are placed at bases whose ranges end before the next number used.
    /// </summary>
    private void Avis(RenderTreeBuilder b, Scrim s)
    {
        b.OpenElement(100, "li");
        // The state code is also added as a CSS class, so styles can vary by state.
        b.AddAttribute(101, "class", "avis-scrim " + s.Etat);

        b.OpenElement(102, "div");
        b.AddAttribute(103, "class", "avis-tete");
        b.OpenElement(104, "span");
        // Badge colour is "vert" for open offers and "or" for played ones, with no extra class
        // otherwise.
        b.AddAttribute(105, "class", "etiquette " + (s.Etat == "ouvert" ? "vert" : s.Etat == "joue" ? "or" : ""));
        b.AddContent(106, EtatTexte(s.Etat));
        b.CloseElement();
        b.OpenElement(107, "strong");
        // The start time is converted to the device's local zone and formatted with the current
        // culture's day and month names, followed by 24-hour time.
        b.AddContent(108, s.Debut.ToLocalTime().ToString("dddd d MMMM, HH:mm"));
        b.CloseElement();
        b.OpenElement(109, "span");
        b.AddAttribute(110, "class", "sous-texte");
        // The label falls back in order: the server's LibelleFormat, then the name for the code in
        // R's format table, then the raw code when R is null or lacks it.
        b.AddContent(111, s.LibelleFormat ?? R?.FormatsScrim.GetValueOrDefault(s.Format) ?? s.Format);
        b.CloseElement();
        if (s.Interne)
        {
            b.OpenElement(112, "span");
            b.AddAttribute(113, "class", "etiquette");
            b.AddAttribute(114, "title", T.X("Visible seulement par les équipes de l'organisation"));
            b.AddContent(115, T.X("interne"));
            b.CloseElement();
        }
        b.CloseElement();

        b.OpenElement(116, "div");
        b.AddAttribute(117, "class", "avis-equipes");
        Equipe(b, 118, s.Hote);
        b.OpenElement(127, "span");
        b.AddAttribute(128, "class", "contre");
        b.AddContent(129, T.X("contre"));
        b.CloseElement();
        // The guest team is null until someone books the offer; a placeholder text is shown
        // instead.
        if (s.Invite is { } invite)
        {
            Equipe(b, 130, invite);
        }
        else
        {
            b.OpenElement(139, "span");
            b.AddAttribute(140, "class", "sous-texte");
            b.AddContent(141, T.X("une équipe à venir"));
            b.CloseElement();
        }
        b.CloseElement();

        if (!string.IsNullOrWhiteSpace(s.Note))
        {
            b.OpenElement(142, "p");
            b.AddAttribute(143, "class", "avis-note");
            // The quotes are fixed markup, while the note itself goes through AddContent and is
            // rendered as text, not HTML.
            b.AddMarkupContent(144, "« ");
            b.AddContent(145, s.Note);
            b.AddMarkupContent(146, " »");
            b.CloseElement();
        }

        // Lobby details appear once a name and password have been recorded for this scrim.
        if (s.Partie is { } partie)
        {
            Partie(b, partie);
        }

        if (s.Gagnant is { } gagnant)
        {
            b.OpenElement(150, "p");
            b.AddContent(151, T.X("Victoire de"));
            b.AddContent(152, " ");
            b.OpenElement(153, "strong");
            b.AddContent(154, gagnant.Nom);
            b.CloseElement();
            b.CloseElement();
        }

        b.OpenElement(155, "div");
        b.AddAttribute(156, "class", "ligne-actions");
        // Each action button depends only on the server's Peut flags for this scrim.
        if (s.Peut.Partie)
        {
            b.OpenElement(157, "button");
            b.AddAttribute(158, "class", "bouton");
            b.AddAttribute(159, "type", "button");
            // The button is also disabled until the game client is connected and not in a game;
            // the tooltip tells which case applies.
            b.AddAttribute(160, "disabled", Occupe || !ClientPret);
            b.AddAttribute(161, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OuvrirPartie(s)));
            b.AddAttribute(162, "title", ClientPret
                ? T.X("Partie personnalisée en sélection de tournoi, avec mot de passe")
                : T.X("Ouvre et connecte ton client LoL"));
            Cire(b, 163, "cire cire-vert", "epees");
            // The label switches to reopening once a lobby has been recorded; OuvrirPartie then
            // reuses that lobby's name and password.
            b.AddContent(169, s.Partie is null ? T.X("Ouvrir la partie") : T.X("Rouvrir la partie"));
            b.CloseElement();
        }
        if (s.Peut.Reserver)
        {
            b.OpenElement(170, "button");
            b.AddAttribute(171, "class", "bouton-plume");
            b.AddAttribute(172, "type", "button");
            b.AddAttribute(173, "disabled", Occupe);
            b.AddAttribute(174, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Reserver(s)));
            b.AddContent(175, T.X("Relever le défi"));
            b.CloseElement();
        }
        if (s.Peut.Resultat)
        {
            b.OpenElement(176, "button");
            b.AddAttribute(177, "class", "bouton-plume");
            b.AddAttribute(178, "type", "button");
            b.AddAttribute(179, "disabled", Occupe);
            // There are two buttons, one per team, and each sends its team as the winner.
            b.AddAttribute(180, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Resultat(s, s.Hote)));
            b.AddContent(181, T.F("Victoire de {0}", s.Hote.Tag));
            b.CloseElement();
            b.OpenElement(182, "button");
            b.AddAttribute(183, "class", "bouton-plume");
            b.AddAttribute(184, "type", "button");
            b.AddAttribute(185, "disabled", Occupe);
            // Precondition: Peut.Resultat is expected only on booked scrims, since Invite is
            // dereferenced here without a check.
            b.AddAttribute(186, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Resultat(s, s.Invite!)));
            b.AddContent(187, T.F("Victoire de {0}", s.Invite!.Tag));
            b.CloseElement();
        }
        if (s.Peut.Annuler)
        {
            b.OpenElement(188, "button");
            b.AddAttribute(189, "class", "lien-plume");
            b.AddAttribute(190, "type", "button");
            b.AddAttribute(191, "disabled", Occupe);
            b.AddAttribute(192, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Annuler(s)));
            // The host team sees the withdraw-the-offer wording and the guest sees the drop-out
            // wording. With no signed-in user or no active team, the comparison is false and the
            // drop-out wording shows.
            b.AddContent(193, s.Hote.Id == Moi?.EquipeActive?.Id ? T.X("Retirer l'offre") : T.X("Se désister"));
            b.CloseElement();
        }
        b.CloseElement();

        b.CloseElement();
    }

    /// <summary>
    /// Shows the recorded lobby: when it was opened, its name and password with copy buttons, and
    /// how to join it from the client.
    /// </summary>
    private void Partie(RenderTreeBuilder b, PartieScrim p)
    {
        b.OpenElement(0, "div");
        b.AddAttribute(1, "class", "partie-scrim");

        b.OpenElement(2, "p");
        b.OpenElement(3, "strong");
        b.AddContent(4, T.X("La partie est ouverte"));
        b.CloseElement();
        // The opening time appears only when the server supplied one.
        if (p.Le is { } le)
        {
            b.OpenElement(5, "span");
            b.AddAttribute(6, "class", "sous-texte");
            b.AddContent(7, T.F("depuis {0}", le.ToLocalTime().ToString("HH:mm")));
            b.CloseElement();
        }
        b.CloseElement();

        b.OpenElement(8, "dl");
        b.AddAttribute(9, "class", "partie-acces");
        // Each Acces call takes a block of sequence numbers starting at its base.
        Acces(b, 10, T.X("Nom"), p.Nom);
        Acces(b, 20, T.X("Mot de passe"), p.MotDePasse);
        b.CloseElement();

        b.OpenElement(30, "p");
        b.AddAttribute(31, "class", "sous-texte");
        b.AddContent(32, T.X("Pour la rejoindre : dans le client,"));
        b.AddContent(33, " ");
        b.OpenElement(34, "strong");
        b.AddContent(35, T.X("Jouer → Parties personnalisées"));
        b.CloseElement();
        b.AddContent(36, ", ");
        b.AddContent(37, T.F("cherche « {0} », double-clique, puis tape le mot de passe.", p.Nom));
        b.CloseElement();

        b.CloseElement();
    }

    /// <summary>
    /// Renders one term/value pair; its button copies the value and names the label in the
    /// confirmation message.
    /// </summary>
    private void Acces(RenderTreeBuilder b, int seq, string libelle, string valeur)
    {
        b.OpenElement(seq, "dt");
        b.AddContent(seq + 1, libelle);
        b.CloseElement();
        b.OpenElement(seq + 2, "dd");
        b.OpenElement(seq + 3, "code");
        b.AddContent(seq + 4, valeur);
        b.CloseElement();
        b.AddContent(seq + 5, " ");
        b.OpenElement(seq + 6, "button");
        b.AddAttribute(seq + 7, "class", "lien-plume");
        b.AddAttribute(seq + 8, "type", "button");
        b.AddAttribute(seq + 9, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Copier(valeur, libelle)));
        b.AddContent(seq + 10, T.X("Copier"));
        b.CloseElement();
        b.CloseElement();
    }

    /// <summary>
    /// The standings follow the order the API returns. Rank is the position in that list plus one,
    /// so the third line shows 3.
    /// </summary>
    private void Classement(RenderTreeBuilder b)
    {
        b.OpenElement(200, "section");
        b.AddAttribute(201, "class", "cadre");
        b.OpenElement(202, "h2");
        b.AddAttribute(203, "class", "titre");
        b.AddContent(204, T.X("Le classement des lices"));
        b.CloseElement();

        b.OpenElement(205, "table");
        b.AddAttribute(206, "class", "manuscrit");
        b.OpenElement(207, "thead");
        b.OpenElement(208, "tr");
        b.AddMarkupContent(209, "<th>#</th>");
        b.OpenElement(210, "th");
        b.AddContent(211, T.X("Équipe"));
        b.CloseElement();
        b.OpenElement(212, "th");
        b.AddContent(213, T.X("V"));
        b.CloseElement();
        b.OpenElement(214, "th");
        b.AddContent(215, T.X("D"));
        b.CloseElement();
        b.OpenElement(216, "th");
        b.AddContent(217, T.X("Points"));
        b.CloseElement();
        b.CloseElement();
        b.CloseElement();

        b.OpenElement(218, "tbody");
        for (var k = 0; k < _classement.Count; k++)
        {
            var l = _classement[k];
            b.OpenElement(219, "tr");
            // The row of the signed-in user's active team gets the "moi" class.
            b.AddAttribute(220, "class", l.Equipe.Id == Moi?.EquipeActive?.Id ? "moi" : "");
            b.OpenElement(221, "td");
            b.AddContent(222, k + 1);
            b.CloseElement();
            b.OpenElement(223, "td");
            b.AddContent(224, l.Equipe.Nom);
            b.CloseElement();
            b.OpenElement(225, "td");
            b.AddContent(226, l.Victoires);
            b.CloseElement();
            b.OpenElement(227, "td");
            b.AddContent(228, l.Defaites);
            b.CloseElement();
            b.OpenElement(229, "td");
            b.OpenElement(230, "strong");
            b.AddContent(231, l.Points);
            b.CloseElement();
            b.CloseElement();
            b.CloseElement();
        }
        b.CloseElement();
        b.CloseElement();

        b.OpenElement(232, "p");
        b.AddAttribute(233, "class", "sous-texte");
        // This text is only shown; the points in the table come from the API and are not computed
        // here.
        b.AddContent(234, T.X("3 points par victoire, 1 par défaite. Un résultat contesté est tranché par un administrateur."));
        b.CloseElement();
        b.CloseElement();
    }

    private void Formulaire(RenderTreeBuilder b)
    {
        b.OpenElement(300, "form");
        b.AddAttribute(301, "class", "formulaire");
        // Submit runs Publier, and the browser's default submit is suppressed so the page does not
        // navigate.
        b.AddAttribute(302, "onsubmit", EventCallback.Factory.Create<EventArgs>(this, Publier));
        b.AddEventPreventDefaultAttribute(303, "onsubmit", true);

        b.OpenElement(304, "label");
        b.AddAttribute(305, "class", Champ("debut"));
        b.OpenElement(306, "span");
        b.AddContent(307, T.X("Quand"));
        b.CloseElement();
        b.OpenElement(308, "input");
        b.AddAttribute(309, "type", "datetime-local");
        // datetime-local needs the invariant ISO-style layout. The same format is given to the
        // binder so that typed values parse back into _debut.
        b.AddAttribute(310, "value", BindConverter.FormatValue(_debut, "yyyy-MM-ddTHH:mm:ss", CultureInfo.InvariantCulture));
        b.AddAttribute(311, "onchange", EventCallback.Factory.CreateBinder(this, v => { _debut = v; }, _debut, "yyyy-MM-ddTHH:mm:ss", CultureInfo.InvariantCulture));
        b.SetUpdatesAttributeName("value");
        b.CloseElement();
        b.CloseElement();

        b.OpenElement(312, "label");
        b.AddAttribute(313, "class", "champ");
        b.OpenElement(314, "span");
        b.AddContent(315, T.X("Format"));
        b.CloseElement();
        b.OpenElement(316, "select");
        b.AddAttribute(317, "value", BindConverter.FormatValue(_format));
        b.AddAttribute(318, "onchange", EventCallback.Factory.CreateBinder(this, v => { _format = v; }, _format));
        b.SetUpdatesAttributeName("value");
        // Format choices come from R's table of codes to names. With R null, the select has no
        // options and _format keeps its default code.
        foreach (var (code, nom) in R?.FormatsScrim ?? new Dictionary<string, string>())
        {
            b.OpenElement(319, "option");
            b.AddAttribute(320, "value", code);
            b.AddContent(321, nom);
            b.CloseElement();
        }
        b.CloseElement();
        b.CloseElement();

        // The internal option exists only when the active team belongs to an organisation.
        // Otherwise the checkbox is absent and _interne keeps whatever value it held.
        if (Moi?.EquipeActive?.Organisation is { } organisation)
        {
            b.OpenElement(322, "label");
            b.AddAttribute(323, "class", "case");
            b.OpenElement(324, "input");
            b.AddAttribute(325, "type", "checkbox");
            b.AddAttribute(326, "checked", BindConverter.FormatValue(_interne));
            b.AddAttribute(327, "onchange", EventCallback.Factory.CreateBinder(this, v => { _interne = v; }, _interne));
            b.SetUpdatesAttributeName("checked");
            b.CloseElement();
            b.AddContent(328, T.F("Scrim interne : seulement les équipes de {0}", organisation.Nom));
            b.CloseElement();
        }

        b.OpenElement(329, "label");
        b.AddAttribute(330, "class", "champ");
        b.OpenElement(331, "span");
        b.AddContent(332, T.X("Un mot pour les adversaires"));
        b.CloseElement();
        b.OpenElement(333, "textarea");
        b.AddAttribute(334, "rows", "3");
        // maxlength limits typing in the browser to 200 characters; nothing here checks the length
        // again.
        b.AddAttribute(335, "maxlength", "200");
        b.AddAttribute(336, "placeholder", T.X("Niveau recherché, ambiance, règles…"));
        b.AddAttribute(337, "value", BindConverter.FormatValue(_note));
        b.AddAttribute(338, "onchange", EventCallback.Factory.CreateBinder(this, v => { _note = v; }, _note));
        b.SetUpdatesAttributeName("value");
        b.CloseElement();
        b.CloseElement();

        // Errors are also shown inside the dialog, next to the form.
        b.OpenComponent<Bandeau>(339);
        b.AddComponentParameter(340, "Erreur", Erreur);
        b.CloseComponent();

        b.OpenElement(341, "div");
        b.AddAttribute(342, "class", "ligne-actions");
        b.OpenElement(343, "button");
        b.AddAttribute(344, "class", "bouton");
        b.AddAttribute(345, "type", "submit");
        // Submit is disabled while another action is running.
        b.AddAttribute(346, "disabled", Occupe);
        Cire(b, 347, "cire", "epees");
        b.AddContent(353, T.X("Clouer l'avis"));
        b.CloseElement();
        b.OpenElement(354, "button");
        b.AddAttribute(355, "class", "bouton-plume");
        b.AddAttribute(356, "type", "button");
        b.AddAttribute(357, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { _publier = false; }));
        b.AddContent(358, T.X("Annuler"));
        b.CloseElement();
        b.CloseElement();

        b.OpenElement(359, "p");
        b.AddAttribute(360, "class", "sous-texte");
        b.AddContent(361, T.X("Réservé aux capitaines. Cinq offres ouvertes au plus par équipe."));
        b.CloseElement();

        b.CloseElement();
    }

    // ─── Les données ────────────────────────────────────────────

    private async Task ChoisirEtat(string etat)
    {
        // The tab's code is stored before reloading so that ChargerAsync sends it.
        _etat = etat;
        await Lire(ChargerAsync);
    }

    private async Task ChoisirMiennes(ChangeEventArgs e)
    {
        // Only a boolean true counts as checked; null or any other value gives false.
        _miennes = e.Value is true;
        await Lire(ChargerAsync);
    }

    protected override async Task ChargerAsync()
    {
        // Un lien peut ouvrir la proposition à une date : ?proposer=aaaa-mm-jj.
        var ouvrir = HttpUtility.ParseQueryString(new Uri(Nav.Uri).Query)["proposer"];
        // The date is parsed with the invariant culture. The dialog is opened only if it is not
        // already open, so reloads do not overwrite a start time edited meanwhile. The time is
        // fixed at 20:00 on that day.
        if (ouvrir is not null && DateOnly.TryParse(ouvrir, CultureInfo.InvariantCulture, out var jour) && !_publier)
        {
            _publier = true;
            _debut = jour.ToDateTime(new TimeOnly(20, 0));
        }

        // Fetches the filtered list from the API using the current state tab and the "my teams"
        // flag.
        _scrims = await Api.ScrimsAsync(_etat, _miennes);

        // Une notification emmène droit sur un scrim : `?scrim=12` le cherche
        // même s'il n'est pas dans l'état demandé.
        if (long.TryParse(HttpUtility.ParseQueryString(new Uri(Nav.Uri).Query)["scrim"], out var aSucces)
            && _scrims.All(s => s.Id != aSucces))
        {
            // The fetched scrim is put first in the list. If the fetch throws ApiErreur, the list
            // is kept as loaded. With no scrim parameter, TryParse fails on null and nothing is
            // fetched.
            try { _scrims = new[] { await Api.ScrimAsync(aSucces) }.Concat(_scrims).ToArray(); }
            catch (ApiErreur) { }
        }

        // Standings are reloaded every time, independent of the filters.
        _classement = await Api.ClassementScrimsAsync();
    }

    /// <summary>
    /// Any code outside the five listed, including an unknown one, is shown as cancelled.
    /// </summary>
    private static string EtatTexte(string etat) => etat switch
    {
        "ouvert" => T.X("Ouvert"),
        "reserve" => T.X("Réservé"),
        "a_confirmer" => T.X("Résultat à confirmer"),
        "joue" => T.X("Joué"),
        "litige" => T.X("Litige"),
        _ => T.X("Annulé"),
    };

    private async Task Publier()
    {
        // new DateTimeOffset treats _debut as local time unless its Kind is UTC, so the offer
        // carries the device's offset. The success message depends on whether the offer is
        // internal.
        var fait = await Agir(() => Api.PublierScrimAsync(new NouveauScrim(
            new DateTimeOffset(_debut),
            _format,
            _note,
            _interne)), _interne
            ? T.X("Ton avis est cloué, visible par les équipes de ton organisation.")
            : T.X("Ton avis est cloué au tableau."));
        // On success the dialog closes and the note is cleared, while the date, format and
        // internal flag stay for the next offer; then the board reloads.
        if (fait)
        {
            _publier = false;
            _note = "";
            await RechargerAsync();
        }
    }

    private async Task Reserver(Scrim s)
    {
        // The confirmation names the host team whose challenge was taken up.
        var fait = await Agir(() => Api.ReserverScrimAsync(s.Id),
            T.F("Défi relevé : rendez-vous contre {0}.", s.Hote.Nom));
        if (fait) { await RechargerAsync(); }
    }

    private async Task Annuler(Scrim s)
    {
        // The same call serves both button wordings, withdrawing an offer and dropping out.
        var fait = await Agir(() => Api.AnnulerScrimAsync(s.Id), T.X("C'est noté."));
        if (fait) { await RechargerAsync(); }
    }

    // ─── Le client ──────────────────────────────────────────────

    [Inject] private SurveillantLol Surveillant { get; set; } = null!;
    /// <summary>
    /// Lcu drives the local game client, opening lobbies and sending invites.
    /// </summary>
    [Inject] private ActionsLcu Lcu { get; set; } = null!;

    /// <summary>
    /// True only when the watcher reports the client as connected and the player as not in a game.
    /// </summary>
    private bool ClientPret
        => Surveillant.Etat.Client == EtatClient.Connecte && !Surveillant.Etat.EnPartie;

    /// <summary>
    /// Builds eight characters from a cryptographic generator. GetInt32(31) returns 0 to 30, which
    /// matches the 31-character alphabet, so every index is valid.
    /// </summary>
    private static string MotDePasse()
        => new(Enumerable.Range(0, 8).Select(_ => "ABCDEFGHJKMNPQRSTUVWXYZ23456789"[RandomNumberGenerator.GetInt32(31)]).ToArray());

    private async Task OuvrirPartie(Scrim s)
    {
        // Reuses the recorded lobby so both teams land in the same one. Otherwise it builds a name
        // from the two tags, and a missing guest leaves its tag empty.
        var nom = s.Partie?.Nom ?? $"ZQV {s.Hote.Tag} vs {s.Invite?.Tag}";
        var motDePasse = s.Partie?.MotDePasse ?? MotDePasse();
        // Holds an extra sentence about invites, filled inside the action and appended to the
        // success message.
        string? suite = null;

        if (await Agir(async () =>
            {
                // The lobby is opened in the client before anything is recorded on the server.
                var resultat = await Lcu.OuvrirPartiePersonnaliseeAsync(nom, motDePasse);
                // A failed client result becomes an ApiErreur, which ends the action here, so no
                // name is recorded and no invites are sent.
                if (!resultat.Ok) { throw new ApiErreur(0, "lcu", resultat.Message); }

                // La première à arriver nomme la partie pour les deux équipes.
                if (s.Partie is null) { await Api.PartieScrimAsync(s.Id, nom, motDePasse); }

                // Les coéquipiers sont invités sur le roster de l'équipe active.
                var equipe = Moi?.EquipeActive;
                // If there is no active team or no detail is returned, the action ends after the
                // lobby is open, with no invites and no extra sentence.
                var detail = equipe is null ? null : await Api.GestionEquipeAsync(equipe.Id);
                if (detail is null) { return; }

                // Invites every roster member except the user, skipping anyone without a non-empty
                // game account id.
                var comptes = detail.Membres.Where(m => m.Joueur.Id != Moi!.Id
                    && m.Joueur.Riot?.RiotId is { Length: > 0 })
                    .Select(m => m.Joueur.Riot!.RiotId).ToList();

                // The extra sentence gives a count when some invites went through, else a hint
                // when some were refused, else nothing; for example, 0 invited and 2 refused gives
                // the hint.
                var (invites, refuses, _) = await Lcu.InviterAsync(comptes);
                suite = invites > 0 ? " " + T.F("{0} coéquipier(s) invité(s).", invites)
                    : refuses.Count > 0 ? " " + T.X("Tes coéquipiers n'ont pas pu être invités : donne-leur le nom et le mot de passe.")
                    : "";
            }, null))
        {
            // Agir was given no message, so the success text is composed here from the lobby name
            // and the invite outcome.
            Info = T.F("Partie « {0} » ouverte dans ton client.", nom) + suite + " "
                + T.X("L'autre équipe voit le nom et le mot de passe ici.");
            // Reloads so that the recorded lobby appears in this scrim's item.
            await RechargerAsync();
        }
    }

    private async Task Copier(string texte, string quoi)
    {
        // Uses the platform clipboard, then confirms with the label of what was copied.
        await Clipboard.Default.SetTextAsync(texte);
        Info = T.F("{0} copié.", quoi);
    }

    private async Task Resultat(Scrim s, EquipeResume gagnant)
    {
        // Sends the chosen team's id as the winner; the board then reloads to show the new state.
        var fait = await Agir(() => Api.ResultatScrimAsync(s.Id, gagnant.Id), T.X("Résultat inscrit."));
        if (fait) { await RechargerAsync(); }
    }
}
