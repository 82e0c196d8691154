/*
 * Renders the public page for one coach, named in the route, and lets a signed-in visitor buy one
 * of the coach's offers. ChargerAsync fetches the coach's sheet once, and BuildRenderTree draws it
 * as a header, a two-column grid of profile and offers, then the reviews. The "Choisir" button on
 * an offer stores it in _choisie and picks a payment method, which brings up the purchase form on
 * the next render. Submitting the form calls Acheter, which places the order through the API. For
 * card payments it opens the returned payment page only if PagesStripe accepts it, then always
 * goes to the order page.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using garnevan.sydario.com.Components.Grimoire;
using garnevan.sydario.com.Services;
using garnevan.sydario.com.Services.Api;

namespace garnevan.sydario.com.Components.Pages;

/// <summary>
/// La fiche d'UN coach : son texte, ses postes et ses rangs, ses langues et ses conditions, ses avis,
/// et ses offres, que l'on choisit pour payer (en carte, ou en virement Interac pour ceux qui paient en Interac).
/// </summary>
[Route("/coachs/{Nom}")]
public class CoachFiche : PageGrimoire
{
    /// <summary>Le coach, dans l'adresse : c'est son nom.</summary>
    [Parameter] public string Nom { get; set; } = "";

    /// <summary>Les noms des langues, comme elles apparaissent dans la fiche.</summary>
    private static string NomLangue(string l) => l switch
    {
        "fr" => "Français",
        "en" => "English",
        "es" => "Español",
        _ => l
    };

    /// <summary>
    /// Used only by Acheter, to open the card payment page and then return to the order.
    /// </summary>
    [Inject] private NavigationSite Site { get; set; } = null!;

    /// <summary>
    /// Null until ChargerAsync returns, and also null if the API finds nothing; every branch of the
    /// render reads it.
    /// </summary>
    private FicheCoach? _fiche;
    /// <summary>
    /// The offer whose purchase form is shown, set by Choisir and cleared by the "Annuler" button.
    /// </summary>
    private OffreCoaching? _choisie;
    /// <summary>
    /// An empty string means no payment method is chosen yet, which keeps the submit button
    /// disabled.
    /// </summary>
    private string _methode = "";
    /// <summary>
    /// Bound to the two checkboxes of the purchase form and sent as is in AchatCoaching; they keep
    /// their value when another offer is chosen.
    /// </summary>
    private bool _accepte, _etiquette;

    /// <summary>
    /// The Nom route parameter is the only key used; the returned sheet, or null, is what every
    /// render branch reads.
    /// </summary>
    protected override async Task ChargerAsync() { _fiche = await Api.CoachAsync(Nom); }

    protected override void BuildRenderTree(RenderTreeBuilder b)
    {
        b.OpenComponent<PageTitle>(0);
        // The browser tab shows the coach's display text, or the translated word "Coach" while the
        // sheet is still missing.
        b.AddAttribute(1, "ChildContent", (RenderFragment)(t => t.AddContent(2, _fiche?.Texte ?? T.X("Coach"))));
        b.CloseComponent();

        b.OpenElement(3, "div");
        b.AddAttribute(4, "class", "ecran");
        // While loading, only a generic header and the loading component are drawn. If loading
        // ends with no sheet, the "ecran" div stays empty.
        if (Charge)
        {
            b.OpenComponent<EnTete>(5);
            b.AddComponentParameter(6, "Rubrique", "Magistri");
            b.AddComponentParameter(7, "Titre", T.X("Coach"));
            b.CloseComponent();
            b.OpenComponent<Chargement>(8);
            b.CloseComponent();
        }
        else if (_fiche is { } fiche)
        {
            // The header comes first, then the profile and the offers side by side in "grille-2",
            // then the reviews below the grid.
            RendreEnTete(b, fiche);

            b.OpenElement(9, "div");
            b.AddAttribute(10, "class", "grille-2");
            RendreProfil(b, fiche);
            RendreOffres(b, fiche);
            b.CloseElement();

            RendreAvis(b, fiche);
        }
        b.CloseElement();
    }

    // L'en-tête, le bandeau des messages et l'image du coach.
    private void RendreEnTete(RenderTreeBuilder b, FicheCoach f)
    {
        b.OpenComponent<EnTete>(20);
        b.AddComponentParameter(21, "Rubrique", T.X("Maître d'armes"));
        b.AddComponentParameter(22, "Titre", f.Texte);
        b.AddComponentParameter(23, "SousTitre", f.Accroche);
        b.AddAttribute(24, "ChildContent", (RenderFragment)(e =>
        {
            e.OpenElement(25, "a");
            e.AddAttribute(26, "class", "bouton-plume");
            e.AddAttribute(27, "href", "coachs");
            // Added as raw markup rather than as text content.
            e.AddMarkupContent(28, "← ");
            e.AddContent(29, T.X("Tous les coachs"));
            e.CloseElement();
        }));
        b.CloseComponent();

        b.OpenComponent<Bandeau>(30);
        b.AddComponentParameter(31, "Erreur", Erreur);
        b.AddComponentParameter(32, "Info", Info);
        b.CloseComponent();

        // The image element is left out entirely when the sheet has no image address.
        if (!string.IsNullOrEmpty(f.Image))
        {
            b.OpenElement(33, "img");
            b.AddAttribute(34, "class", "coach-fiche-image");
            b.AddAttribute(35, "src", f.Image);
            b.AddAttribute(36, "alt");
            b.CloseElement();
        }
    }

    // Note, postes, rangs, langues, disponibilités, présentation, conditions et règles.
    private void RendreProfil(RenderTreeBuilder b, FicheCoach f)
    {
        b.OpenElement(40, "section");
        b.AddAttribute(41, "class", "cadre");

        b.OpenElement(42, "p");
        b.AddAttribute(43, "class", "sous-texte");
        // The star rating, the score and the review count appear only when the coach has a rating.
        // With a score of 4.66, "0.0" gives "4.7", and the decimal separator follows the current
        // culture.
        if (f.Note is { } note)
        {
            b.OpenElement(44, "span");
            b.AddContent(45, Coachs.Etoiles(note));
            b.AddContent(46, " ");
            b.AddContent(47, note.ToString("0.0"));
            b.AddMarkupContent(48, " · ");
            b.AddContent(49, T.F("{0} avis", f.Avis));
            b.AddMarkupContent(50, " · ");
            b.CloseElement();
        }
        // The number of paid coachings is always shown, even when there is no rating.
        b.AddContent(51, T.F("{0} coaching(s) payé(s)", f.CoachingsPayes));
        b.CloseElement();

        b.OpenElement(52, "dl");
        b.AddAttribute(53, "class", "fiche-liste");
        if (f.Postes is { Count: > 0 } postes)
        {
            b.OpenElement(54, "dt");
            b.AddContent(55, T.X("Postes"));
            b.CloseElement();
            b.OpenElement(56, "dd");
            // Each post goes through R?.Poste. If R is null or Poste returns null, the raw post
            // code is shown.
            b.AddContent(57, string.Join(" · ", postes.Select(p => R?.Poste(p) ?? p)));
            b.CloseElement();
        }
        b.OpenElement(58, "dt");
        b.AddContent(59, T.X("Rangs coachés"));
        b.CloseElement();
        b.OpenElement(60, "dd");
        // The coached rank range is always listed, unlike the other entries, which are skipped
        // when empty.
        b.AddContent(61, RangsCoaching.Plage(f.RangMin, f.RangMax));
        b.CloseElement();
        if (f.Langues is { Count: > 0 } langues)
        {
            b.OpenElement(62, "dt");
            b.AddContent(63, T.X("Langues"));
            b.CloseElement();
            b.OpenElement(64, "dd");
            // NomLangue turns "fr", "en" and "es" into their native names and passes any other
            // code through unchanged; "de" would print as "de".
            b.AddContent(65, string.Join(", ", langues.Select(NomLangue)));
            b.CloseElement();
        }
        if (!string.IsNullOrWhiteSpace(f.Disponibilites))
        {
            b.OpenElement(66, "dt");
            b.AddContent(67, T.X("Disponible"));
            b.CloseElement();
            b.OpenElement(68, "dd");
            b.AddContent(69, f.Disponibilites);
            b.CloseElement();
        }
        b.CloseElement();

        if (!string.IsNullOrWhiteSpace(f.Presentation))
        {
            b.OpenElement(70, "p");
            b.AddAttribute(71, "class", "texte-libre");
            b.AddContent(72, f.Presentation);
            b.CloseElement();
        }
        // RendreTexteTitre uses six sequence numbers from its start value, so 73–78 and 80–85
        // never overlap each other or the 70–72 and 90+ ranges around them.
        RendreTexteTitre(b, 73, T.X("Ses conditions"), f.Conditions);
        RendreTexteTitre(b, 80, T.X("Ses règles de coach"), f.Regles);

        b.CloseElement();
    }

    // Un sous-titre suivi d'un texte libre, seulement si le texte est renseigné.
    private static void RendreTexteTitre(RenderTreeBuilder b, int seq, string titre, string? texte)
    {
        // Nothing is written for a blank text, so the heading never appears on its own.
        if (string.IsNullOrWhiteSpace(texte)) return;
        b.OpenElement(seq, "h3");
        b.AddAttribute(seq + 1, "class", "sous-titre");
        b.AddContent(seq + 2, titre);
        b.CloseElement();
        b.OpenElement(seq + 3, "p");
        b.AddAttribute(seq + 4, "class", "texte-libre");
        b.AddContent(seq + 5, texte);
        b.CloseElement();
    }

    // Les offres du coach, et le formulaire d'achat de celle qu'on a choisie.
    private void RendreOffres(RenderTreeBuilder b, FicheCoach f)
    {
        b.OpenElement(90, "section");
        b.AddAttribute(91, "class", "cadre");
        b.OpenElement(92, "h2");
        b.AddAttribute(93, "class", "titre");
        b.AddContent(94, T.X("Offres"));
        b.CloseElement();

        // With no offers, the message is shown and an empty list element is still emitted after
        // it.
        if (f.Offres.Count == 0)
        {
            b.OpenElement(95, "p");
            b.AddAttribute(96, "class", "vide");
            b.AddContent(97, T.X("Aucune offre pour l'instant."));
            b.CloseElement();
        }

        b.OpenElement(98, "ul");
        b.AddAttribute(99, "class", "liste");
        foreach (var offre in f.Offres)
        {
            b.OpenElement(100, "li");
            b.OpenElement(101, "span");
            b.AddAttribute(102, "class", "liste-corps");
            b.OpenElement(103, "strong");
            b.AddContent(104, offre.Titre);
            b.CloseElement();
            b.OpenElement(105, "span");
            b.AddAttribute(106, "class", "sous-texte");
            b.AddMarkupContent(107, " — ");
            b.AddContent(108, TexteCoaching.Ligne(offre));
            b.CloseElement();
            // Le total n'apparaît que s'il diffère du prix affiché.
            if (offre.Total is { Cents: not null } total && total.Cents != offre.Prix.Cents)
            {
                b.OpenElement(109, "span");
                b.AddAttribute(110, "class", "sous-texte");
                b.AddMarkupContent(111, " · ");
                b.AddContent(112, T.F("{0} taxes comprises", total));
                b.CloseElement();
            }
            if (!string.IsNullOrWhiteSpace(offre.Details))
            {
                b.AddMarkupContent(113, "<br>");
                b.OpenElement(114, "span");
                b.AddAttribute(115, "class", "sous-texte");
                b.AddContent(116, offre.Details);
                b.CloseElement();
            }
            b.CloseElement();

            b.OpenElement(117, "button");
            b.AddAttribute(118, "class", "bouton-plume");
            b.AddAttribute(119, "type", "button");
            // Each button's lambda captures its own loop variable, so a click selects the offer on
            // that row.
            b.AddAttribute(120, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Choisir(offre)));
            b.AddContent(121, T.X("Choisir"));
            b.CloseElement();
            b.CloseElement();
        }
        b.CloseElement();

        // The purchase form is drawn inside the offers section, under the list, only while an
        // offer is selected.
        if (_choisie is { } choisie)
            RendreAchat(b, f, choisie);

        b.CloseElement();
    }

    private void RendreAchat(RenderTreeBuilder b, FicheCoach f, OffreCoaching choisie)
    {
        b.OpenElement(130, "form");
        b.AddAttribute(131, "class", "formulaire achat-coaching");
        // Submission is routed to Acheter. The preventDefault on the next line stops the browser
        // from posting the form itself.
        b.AddAttribute(132, "onsubmit", EventCallback.Factory.Create<EventArgs>(this, Acheter));
        b.AddEventPreventDefaultAttribute(133, "onsubmit", true);

        b.OpenElement(134, "h3");
        b.AddAttribute(135, "class", "sous-titre");
        b.AddContent(136, T.F("Acheter « {0} »", choisie.Titre));
        b.CloseElement();

        b.OpenElement(137, "div");
        b.AddAttribute(138, "class", "moyens-coaching");
        b.AddAttribute(139, "role", "radiogroup");
        b.AddAttribute(140, "aria-label", T.X("Moyen de paiement"));
        // Uses the same MoyensDe list as Choisir, so the radio buttons match the methods Choisir
        // could preselect.
        foreach (var m in MoyensDe(choisie, f))
        {
            b.OpenElement(141, "label");
            // The selected option gets the "choisi" class; the others keep a trailing space in the
            // class value.
            b.AddAttribute(142, "class", "carte-moyen " + (_methode == m.Moyen ? "choisi" : ""));
            b.OpenElement(143, "span");
            b.AddAttribute(144, "class", "carte-moyen-tete");
            b.OpenElement(145, "input");
            b.AddAttribute(146, "type", "radio");
            b.AddAttribute(147, "name", "moyen");
            b.AddAttribute(148, "checked", _methode == m.Moyen);
            // Each radio writes its own method into _methode. The checked state above is
            // recomputed from _methode on every render.
            b.AddAttribute(149, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, () => { _methode = m.Moyen; }));
            b.CloseElement();
            b.OpenElement(150, "strong");
            // When the option has no label of its own, TexteCoaching.Moyen derives one from the
            // method code.
            b.AddContent(151, m.Libelle ?? TexteCoaching.Moyen(m.Moyen));
            b.CloseElement();
            // The amount is shown only when cents are known. The fallback options built by
            // MoyensDe have null cents, so they never show a total.
            if (m.Total.Cents.HasValue)
            {
                b.OpenElement(152, "strong");
                b.AddAttribute(153, "class", "carte-moyen-total");
                b.AddContent(154, m.Total);
                b.CloseElement();
            }
            b.CloseElement();

            // Le détail du montant, ligne par ligne, et ce qui revient au coach.
            if (m.Lignes is { Count: > 0 } lignes)
            {
                b.OpenElement(155, "dl");
                b.AddAttribute(156, "class", "fiche-liste");
                foreach (var ligne in lignes)
                {
                    b.OpenElement(157, "dt");
                    b.AddContent(158, ligne.Libelle);
                    b.CloseElement();
                    b.OpenElement(159, "dd");
                    b.AddContent(160, ligne.Montant);
                    b.CloseElement();
                }
                // The coach's share is listed only inside the breakdown, so it stays hidden when
                // there are no lines, even if it is known.
                if (m.CoachRecoit is { Cents: not null } recoit)
                {
                    b.OpenElement(161, "dt");
                    b.AddContent(162, T.X("Le coach reçoit"));
                    b.CloseElement();
                    b.OpenElement(163, "dd");
                    b.AddContent(164, recoit);
                    b.CloseElement();
                }
                b.CloseElement();
            }
            if (!string.IsNullOrEmpty(m.Explication))
            {
                b.OpenElement(165, "small");
                b.AddAttribute(166, "class", "texte-libre");
                b.AddContent(167, m.Explication);
                b.CloseElement();
            }
            b.CloseElement();
        }
        b.CloseElement();

        if (!string.IsNullOrEmpty(f.Responsabilite))
        {
            b.OpenElement(168, "p");
            b.AddAttribute(169, "class", "sous-texte");
            b.OpenElement(170, "strong");
            b.AddContent(171, f.Responsabilite);
            b.CloseElement();
            b.CloseElement();
        }

        // The acceptance checkbox appears only when the coach requires it. The submit condition
        // below checks _accepte only in that case.
        if (f.AccepterConditions)
        {
            b.OpenElement(172, "label");
            b.AddAttribute(173, "class", "case");
            b.OpenElement(174, "input");
            b.AddAttribute(175, "type", "checkbox");
            // This is a manual two-way binding. FormatValue writes the state, CreateBinder reads
            // it back on change, and SetUpdatesAttributeName tells the renderer that the event
            // updates "checked".
            b.AddAttribute(176, "checked", BindConverter.FormatValue(_accepte));
            b.AddAttribute(177, "onchange", EventCallback.Factory.CreateBinder(this, v => _accepte = v, _accepte));
            b.SetUpdatesAttributeName("checked");
            b.CloseElement();
            b.AddContent(178, " ");
            b.AddContent(179, T.X("J'ai lu et j'accepte les conditions et les règles de ce coach."));
            b.CloseElement();
        }

        b.OpenElement(180, "label");
        b.AddAttribute(181, "class", "case");
        b.OpenElement(182, "input");
        b.AddAttribute(183, "type", "checkbox");
        b.AddAttribute(184, "checked", BindConverter.FormatValue(_etiquette));
        b.AddAttribute(185, "onchange", EventCallback.Factory.CreateBinder(this, v => _etiquette = v, _etiquette));
        b.SetUpdatesAttributeName("checked");
        b.CloseElement();
        b.AddContent(186, " ");
        b.AddContent(187, T.F("Afficher « Coaché par {0} » sur mon profil (modifiable plus tard).", f.Texte));
        b.CloseElement();

        b.OpenElement(188, "div");
        b.AddAttribute(189, "class", "ligne-actions");
        b.OpenElement(190, "button");
        b.AddAttribute(191, "class", "bouton");
        b.AddAttribute(192, "type", "submit");
        // && binds tighter than ||, so the button is disabled while busy, without a method, signed
        // out, or when conditions are required but not accepted. For example, AccepterConditions
        // true and _accepte false disables it.
        b.AddAttribute(193, "disabled", Occupe || _methode.Length == 0 || f.AccepterConditions && !_accepte || !Session.Connecte);
        // Interac payments are labelled "Commander", and every other method "Payer".
        b.AddContent(194, TexteCoaching.ParInterac(_methode) ? T.X("Commander") : T.X("Payer"));
        b.CloseElement();
        b.OpenElement(195, "button");
        b.AddAttribute(196, "class", "bouton-plume");
        b.AddAttribute(197, "type", "button");
        // Only the selected offer is cleared, which removes the form. The method and checkbox
        // values stay and can be reused by the next Choisir.
        b.AddAttribute(198, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { _choisie = null; }));
        b.AddContent(199, T.X("Annuler"));
        b.CloseElement();
        b.CloseElement();

        b.CloseElement();
    }

    // Les avis des élèves, du plus ancien affiché au plus récent tel que reçu.
    private void RendreAvis(RenderTreeBuilder b, FicheCoach f)
    {
        b.OpenElement(210, "section");
        b.AddAttribute(211, "class", "cadre");
        b.OpenElement(212, "h2");
        b.AddAttribute(213, "class", "titre");
        b.AddContent(214, T.X("Avis des élèves"));
        b.CloseElement();

        if (f.AvisListe is not { Count: > 0 } avis)
        {
            b.OpenElement(215, "p");
            b.AddAttribute(216, "class", "vide");
            b.AddContent(217, T.X("Pas encore d'avis."));
            b.CloseElement();
        }
        else
        {
            b.OpenElement(218, "ul");
            b.AddAttribute(219, "class", "liste");
            foreach (var y in avis)
            {
                b.OpenElement(220, "li");
                b.OpenElement(221, "span");
                b.AddAttribute(222, "class", "liste-corps");
                b.OpenElement(223, "strong");
                b.AddContent(224, Coachs.Etoiles(y.Etoiles));
                b.CloseElement();
                b.OpenElement(225, "span");
                b.AddAttribute(226, "class", "sous-texte");
                b.AddMarkupContent(227, " · ");
                // The author's name is hidden when the review is marked anonymous or has no
                // author.
                b.AddContent(228, y.Anonyme || y.Auteur is null ? T.X("Anonyme") : y.Auteur.Texte);
                // The date is converted to local time and formatted with the current culture's
                // month names; a review without a date adds nothing.
                b.AddContent(229, y.Le is { } le ? " · " + le.ToLocalTime().ToString("d MMMM yyyy") : "");
                b.AddContent(230, y.Modifie ? " · " + T.X("modifié") : "");
                b.CloseElement();
                b.AddMarkupContent(231, "<br>");
                b.AddContent(232, y.Texte);
                b.CloseElement();
                b.CloseElement();
            }
            b.CloseElement();
        }

        b.CloseElement();
    }

    /// <summary>
    /// Called from an offer's button, which only exists once the sheet is loaded.
    /// </summary>
    private void Choisir(OffreCoaching o)
    {
        _choisie = o;
        var moyens = _fiche is null ? Array.Empty<MoyenOffre>() : MoyensDe(o, _fiche);
        // Une seule façon d'acheter : on la prend d'emblée.
        _methode = moyens.Count == 1 ? moyens[0].Moyen : moyens.Any(m => m.Moyen == _methode) ? _methode : "";
        // Clears any error left by an earlier purchase attempt when a new offer is picked.
        Erreur = null;
    }

    // Les moyens de paiement de l'offre ; à défaut, ceux du coach, sans montant connu.
    private static IReadOnlyList<MoyenOffre> MoyensDe(OffreCoaching o, FicheCoach f)
        => o.Moyens is { Count: > 0 } prets
            ? prets
            : (f.Moyens ?? Array.Empty<string>()).Select(x => new MoyenOffre(x, null, new PrixCoaching(null, "CAD"), null, null, null, null)).ToList();

    private async Task Acheter()
    {
        // Nothing is sent without a loaded sheet and a selected offer.
        if (_fiche is null || _choisie is not { } o) return;
        AchatCoachingFait? fait = null;
        // fait is set inside the delegate given to Agir. A false result from Agir, or a null
        // response, ends the method before any navigation.
        if (!await Agir(async () => fait = await Api.AcheterCoachingAsync(_fiche.Nom, o.Id, new AchatCoaching(_methode, _accepte, _etiquette))) || fait is null)
            return;
        // En carte : la page de paiement Stripe s'ouvre à part, puis on revient sur la commande.
        // Seule une adresse reconnue comme page de paiement Stripe est ouverte.
        if (TexteCoaching.ParCarte(_methode))
        {
            if (fait.Url is { } u && Uri.TryCreate(u, UriKind.Absolute, out var page) && PagesStripe.EstPaiement(page))
                await Site.OuvrirPuisAsync($"/coaching/commande/{fait.Commande}", page);
            else
            {
                // Adresse non reconnue : on ne l'ouvre pas, on le note et on dit quoi faire.
                Journal.Noter(new InvalidOperationException("Adresse de paiement Stripe refusée."), "Coaching");
                // The error is set on the component, but the navigation below still runs in this
                // branch.
                Erreur = T.X("Le paiement n'a pas pu s'ouvrir en toute sécurité. Annule cette commande et recommence, ou écris au support.");
            }
        }
        // Reached for every successful order, whether paid by card or by Interac, and goes to the
        // route built from the returned order identifier.
        Nav.NavigateTo($"coaching/{fait.Commande}");
    }
}
