/*
 * Renders the full-administrator page for tournaments: the tournaments of one fixed organisation,
 * the default price a creator pays, and the players and organisations exempted from paying.
 * ChargerAsync fills the private fields from the API, and BuildRenderTree draws them through the
 * Rendre* methods. Every button and form ends up in Changer, which sends one
 * ChangementTournoisGratuits and, if Agir reports true, reloads the exemptions and the
 * organisation list. Player search calls the API on each keystroke. Organisation search only
 * filters the already-loaded list in memory.
 */
using garnevan.sydario.com.Services;
using garnevan.sydario.com.Services.Api;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using System.Globalization;
using System.Text.Json;

namespace garnevan.sydario.com.Components.Pages;

/// <summary>
/// Administration des tournois (admin complet) : prix par défaut payé par un créateur,
/// et exemption totale (joueur par joueur ou toute une organisation).
/// </summary>
[Route("/admin/tournois")]
public class AdminTournois : Grimoire.PageGrimoire
{
    /// <summary>
    /// Attribute name, without a value, that Ouvrir adds to every element so the component's scoped
    /// styles match. It is also written by hand into the raw markup in RendreOrganisations.
    /// </summary>
    private const string Portee = "b-8pj884odk2";

    /// <summary>
    /// Organisation loaded by slug in ChargerAsync. Its Id feeds both the tournament list and the
    /// creation link, and the link stays hidden while this is null.
    /// </summary>
    private OrganisationResume? _briberix;
    /// <summary>
    /// Latest exemption snapshot from the API. While it is null, both exemption lists render their
    /// empty message.
    /// </summary>
    private TournoisGratuits? _gratuits;
    private IReadOnlyList<TournoiOrg> _tournois = [];
    private string _joueur = "";
    private string _organisation = "";
    private int _prix; // en jetons, modifiable dans le champ
    /// <summary>
    /// Generation counter for player searches. Each search takes the next value, and only the
    /// search still holding the latest value may publish its results.
    /// </summary>
    private int _recherche;
    /// <summary>
    /// Every organisation returned by the admin list call. RendreOrganisations filters it locally
    /// against _organisation on each render.
    /// </summary>
    private IReadOnlyList<OrganisationListe> _organisations = [];
    /// <summary>
    /// Suggestions for the player field. The list is cleared when the query is shorter than two
    /// characters or after a suggestion is chosen.
    /// </summary>
    private IReadOnlyList<JoueurResume> _joueursTrouves = [];

    protected override void BuildRenderTree(RenderTreeBuilder b)
    {
        b.OpenComponent<PageTitle>(0);
        b.AddAttribute(1, "ChildContent", (RenderFragment)(contenu => contenu.AddContent(2, T.X("Tournois — administration"))));
        b.CloseComponent();

        Ouvrir(b, 10, "div", "ecran");
        b.OpenComponent<Grimoire.EnTete>(20);
        b.AddComponentParameter(21, "Rubrique", "Curia certaminum");
        b.AddComponentParameter(22, "Titre", T.X("Tournois"));
        b.AddComponentParameter(23, "SousTitre", T.X("Les tournois de SydaRio, et qui peut en créer gratuitement."));
        b.CloseComponent();
        b.OpenComponent<Grimoire.Bandeau>(30);
        b.AddComponentParameter(31, "Erreur", Erreur);
        b.AddComponentParameter(32, "Info", Info);
        b.CloseComponent();

        // The admin check comes before the loading state, so a non-full admin sees the refusal
        // message even though ChargerAsync returns early without loading anything.
        if (Moi?.Admin != "complet")
        {
            Ouvrir(b, 40, "section", "cadre");
            Texte(b, 50, "p", "vide-grand", T.X("Réservé aux administrateurs complets."));
            b.CloseElement();
        }
        else if (Charge)
        {
            b.OpenComponent<Grimoire.Chargement>(60);
            b.CloseComponent();
        }
        else
        {
            Ouvrir(b, 70, "div", "grille-2 grille-tournois");
            RendreTournois(b);
            RendreGratuits(b);
            b.CloseElement();
        }
        b.CloseElement();
    }

    /// <summary>Liste des tournois de l'organisation maison, avec le bouton de création.</summary>
    private void RendreTournois(RenderTreeBuilder b)
    {
        Ouvrir(b, 100, "section", "cadre");
        Texte(b, 110, "h2", "titre", T.X("Tournois de SydaRio"));
        if (_briberix is not null)
        {
            Ouvrir(b, 120, "div", "ligne-actions");
            Ouvrir(b, 130, "a", "bouton");
            b.AddAttribute(133, "href", "tournois/nouveau?org=" + _briberix.Id);
            Ouvrir(b, 140, "span", "cire");
            b.OpenComponent<Ornements.Icone>(150);
            b.AddComponentParameter(151, "Nom", "epees");
            b.AddComponentParameter(152, "Taille", 24);
            b.CloseComponent();
            b.CloseElement();
            b.AddContent(160, T.X("Créer un tournoi"));
            b.CloseElement();
            b.CloseElement();
        }
        if (_tournois.Count == 0)
        {
            Texte(b, 170, "p", "vide", T.X("Aucun tournoi pour l'instant."));
        }
        else
        {
            Ouvrir(b, 180, "ul", "liste");
            foreach (var tournoi in _tournois)
            {
                Ouvrir(b, 190, "li");
                Ouvrir(b, 200, "span", "liste-corps");
                Ouvrir(b, 210, "a");
                b.AddAttribute(213, "href", "tournois/" + tournoi.Id);
                Texte(b, 220, "strong", null, tournoi.Nom);
                b.CloseElement();
                Ouvrir(b, 230, "span", "sous-texte");
                b.AddMarkupContent(234, " · ");
                b.AddContent(235, tournoi.FormatLisible);
                b.AddMarkupContent(236, " · ");
                // Missing counts show as zero, so a tournament with no registration count and 16
                // places reads "0/16".
                b.AddContent(237, tournoi.Inscrites.GetValueOrDefault());
                b.AddContent(238, "/");
                b.AddContent(239, tournoi.Places.GetValueOrDefault());
                b.AddMarkupContent(240, " · ");
                // Falls back to the raw state code when no readable label is provided.
                b.AddContent(241, tournoi.LibelleEtat ?? tournoi.Etat);
                b.CloseElement();
                b.CloseElement();
                Ouvrir(b, 250, "a", "bouton-plume");
                b.AddAttribute(253, "href", "tournois/" + tournoi.Id);
                b.AddContent(254, T.X("Gérer"));
                b.CloseElement();
                b.CloseElement();
            }
            b.CloseElement();
        }
        b.CloseElement();
    }

    /// <summary>Prix par défaut, joueurs et organisations exemptés.</summary>
    private void RendreGratuits(RenderTreeBuilder b)
    {
        Ouvrir(b, 260, "section", "cadre");
        Texte(b, 270, "h2", "titre", T.X("Gratuit ou payant"));
        RendrePrix(b);
        RendreJoueurs(b);
        RendreOrganisations(b);
        b.CloseElement();
    }

    private void RendrePrix(RenderTreeBuilder b)
    {
        Ouvrir(b, 300, "div", "bloc-gratuit");
        Texte(b, 310, "h3", "sous-titre", T.X("Prix par défaut"));
        Ouvrir(b, 320, "form", "formulaire ligne-gratuit");
        b.AddAttribute(323, "onsubmit", EventCallback.Factory.Create<EventArgs>(this, ChangerPrix));
        // Cancels the browser's native form submission so that only the ChangerPrix callback runs.
        b.AddEventPreventDefaultAttribute(324, "onsubmit", true);
        Ouvrir(b, 330, "label", "champ");
        Texte(b, 340, "span", null, T.X("Prix par défaut d'un tournoi (jetons)"));
        Ouvrir(b, 350, "input");
        b.AddAttribute(353, "type", "number");
        b.AddAttribute(354, "min", "0");
        b.AddAttribute(355, "step", "50");
        // Formats and parses with the invariant culture, so the number round-trips the same way
        // whatever the user's culture.
        b.AddAttribute(356, "value", BindConverter.FormatValue(_prix, CultureInfo.InvariantCulture));
        // The binder updates _prix only on change. The value is sent to the server only when the
        // form is submitted.
        b.AddAttribute(357, "onchange", EventCallback.Factory.CreateBinder(this, (int v) => _prix = v, _prix, CultureInfo.InvariantCulture));
        b.SetUpdatesAttributeName("value");
        b.CloseElement();
        b.CloseElement();
        Ouvrir(b, 360, "button", "bouton-plume");
        b.AddAttribute(363, "type", "submit");
        b.AddAttribute(364, "disabled", Occupe);
        b.AddContent(365, T.X("Enregistrer le prix"));
        b.CloseElement();
        b.CloseElement();
        b.CloseElement();
    }

    private void RendreJoueurs(RenderTreeBuilder b)
    {
        Ouvrir(b, 400, "div", "bloc-gratuit");
        Texte(b, 410, "h3", "sous-titre", T.X("Joueurs qui créent gratuitement"));
        var joueurs = _gratuits?.Joueurs;
        // Covers both a snapshot that is not loaded yet (null) and an empty list.
        if (joueurs is not { Count: > 0 })
        {
            Texte(b, 420, "p", "vide", T.X("Aucun."));
        }
        else
        {
            Ouvrir(b, 430, "ul", "liste");
            foreach (var joueur in joueurs)
            {
                // The same label string that is displayed is later sent as the player identifier
                // when the row's remove button is clicked.
                var nom = TournoisGratuits.Libelle(joueur);
                Ouvrir(b, 440, "li");
                Texte(b, 450, "span", "liste-corps", nom);
                Ouvrir(b, 460, "button", "lien-plume");
                b.AddAttribute(463, "type", "button");
                b.AddAttribute(464, "disabled", Occupe);
                // Captures the per-iteration local nom, so each button removes its own row's
                // player.
                b.AddAttribute(465, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Joueur(nom, false)));
                b.AddContent(466, T.X("Retirer"));
                b.CloseElement();
                b.CloseElement();
            }
            b.CloseElement();
        }

        Ouvrir(b, 470, "form", "formulaire ligne-gratuit");
        b.AddAttribute(473, "onsubmit", EventCallback.Factory.Create<EventArgs>(this, AjouterJoueur));
        b.AddEventPreventDefaultAttribute(474, "onsubmit", true);
        Ouvrir(b, 480, "label", "champ");
        Texte(b, 490, "span", null, T.X("Chercher un joueur (nom, Riot ID ou matricule)"));
        Ouvrir(b, 500, "input");
        b.AddAttribute(503, "placeholder", T.X("joueur42, Nom#TAG…"));
        b.AddAttribute(504, "value", BindConverter.FormatValue(_joueur));
        // Every keystroke stores the text and starts a new search. ChercherJoueurs discards
        // replies that arrive out of order.
        b.AddAttribute(505, "oninput", EventCallback.Factory.CreateBinder(this, async (string v) =>
        {
            _joueur = v;
            await ChercherJoueurs();
        }, _joueur));
        b.SetUpdatesAttributeName("value");
        b.CloseElement();
        b.CloseElement();
        Ouvrir(b, 510, "button", "bouton-plume");
        b.AddAttribute(513, "type", "submit");
        // Submitting is blocked while an action runs or while the field is blank, so AjouterJoueur
        // never sends an empty name.
        b.AddAttribute(514, "disabled", Occupe || string.IsNullOrWhiteSpace(_joueur));
        b.AddContent(515, T.X("Rendre gratuit"));
        b.CloseElement();
        b.CloseElement();

        if (_joueursTrouves.Count > 0)
        {
            Ouvrir(b, 530, "ul", "liste suggestions");
            foreach (var trouve in _joueursTrouves)
            {
                Ouvrir(b, 540, "li");
                Ouvrir(b, 550, "span", "liste-corps");
                Texte(b, 560, "strong", null, trouve.Nom);
                var riot = trouve.Riot?.RiotId;
                // Players without a Riot account show only their name.
                b.AddContent(570, riot != null ? " · " + riot : "");
                b.CloseElement();
                Ouvrir(b, 580, "button", "bouton-plume");
                b.AddAttribute(583, "type", "button");
                b.AddAttribute(584, "disabled", Occupe);
                // Sends NomUtilisateur, not the displayed Nom, as the player identifier.
                b.AddAttribute(585, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ChoisirJoueur(trouve)));
                b.AddContent(586, T.X("Rendre gratuit"));
                b.CloseElement();
                b.CloseElement();
            }
            b.CloseElement();
        }
        b.CloseElement();
    }

    private void RendreOrganisations(RenderTreeBuilder b)
    {
        Ouvrir(b, 600, "div", "bloc-gratuit");
        Texte(b, 610, "h3", "sous-titre", T.X("Organisations qui créent gratuitement"));
        var gratuites = _gratuits?.Organisations;
        if (gratuites is not { Count: > 0 })
        {
            Texte(b, 620, "p", "vide", T.X("Aucune."));
        }
        else
        {
            Ouvrir(b, 630, "ul", "liste");
            foreach (var gratuite in gratuites)
            {
                var id = TournoisGratuits.Identifiant(gratuite);
                Ouvrir(b, 640, "li");
                Texte(b, 650, "span", "liste-corps", TournoisGratuits.Libelle(gratuite));
                // When Identifiant yields no id, the organisation is listed without a remove
                // button, because Organisation needs a numeric id.
                if (id is long oid)
                {
                    Ouvrir(b, 660, "button", "lien-plume");
                    b.AddAttribute(663, "type", "button");
                    b.AddAttribute(664, "disabled", Occupe);
                    b.AddAttribute(665, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Organisation(oid, false)));
                    b.AddContent(666, T.X("Retirer"));
                    b.CloseElement();
                }
                b.CloseElement();
            }
            b.CloseElement();
        }

        Ouvrir(b, 670, "label", "champ");
        Texte(b, 680, "span", null, T.X("Chercher une organisation (nom, tag ou adresse courte)"));
        Ouvrir(b, 690, "input");
        b.AddAttribute(693, "placeholder", T.X("sydario"));
        b.AddAttribute(694, "value", BindConverter.FormatValue(_organisation));
        // Only stores the text; the re-render that follows the event applies the filter below,
        // with no API call.
        b.AddAttribute(695, "oninput", EventCallback.Factory.CreateBinder(this, (string v) => _organisation = v, _organisation));
        b.SetUpdatesAttributeName("value");
        b.CloseElement();
        b.CloseElement();

        var q = _organisation.Trim();
        Ouvrir(b, 700, "ul", "liste suggestions");
        // An empty or all-space query shows every organisation. Otherwise it is a case-insensitive
        // substring match on name, slug or tag, with a missing tag treated as empty; "ab" matches
        // a tag "LAB".
        foreach (var org in _organisations.Where(o => q.Length == 0
                     || o.Nom.Contains(q, StringComparison.OrdinalIgnoreCase)
                     || o.Slug.Contains(q, StringComparison.OrdinalIgnoreCase)
                     || (o.Tag ?? "").Contains(q, StringComparison.OrdinalIgnoreCase)))
        {
            Ouvrir(b, 710, "li");
            Ouvrir(b, 720, "span", "liste-corps");
            Texte(b, 730, "strong", null, org.Nom);
            b.AddContent(740, string.IsNullOrEmpty(org.Tag) ? "" : " [" + org.Tag + "]");
            if (org.Maison)
                Texte(b, 750, "span", "etiquette or", T.X("maison"));
            if (org.Gratuit)
                Texte(b, 760, "span", "etiquette vert", T.X("gratuite"));
            // AddMarkupContent bypasses Ouvrir, so the scope attribute is written into the tag
            // text directly.
            b.AddMarkupContent(770, $"<br {Portee}>");
            Ouvrir(b, 780, "small", "sous-texte");
            var crees = org.TournoisCrees;
            // The count covers all created tournaments, but at most five names are joined; seven
            // tournaments give the count 7 followed by the first five names.
            b.AddContent(783, crees is { Count: > 0 }
                ? T.F("{0} tournoi(s) créé(s) :", crees.Count) + " " + string.Join(", ", crees.Take(5).Select(x => x.Nom))
                : T.X("Aucun tournoi créé."));
            b.CloseElement();
            b.CloseElement();
            Ouvrir(b, 790, "button", "bouton-plume " + (org.Gratuit ? "danger" : ""));
            b.AddAttribute(793, "type", "button");
            b.AddAttribute(794, "disabled", Occupe);
            // Each button toggles the exemption: a free organisation is made paying and vice
            // versa, matching the label and the danger class above.
            b.AddAttribute(795, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Organisation(org.Id, !org.Gratuit)));
            b.AddContent(796, org.Gratuit ? T.X("Rendre payante") : T.X("Rendre gratuite"));
            b.CloseElement();
            b.CloseElement();
        }
        b.CloseElement();
        b.CloseElement();
    }

    /// <summary>Ouvre un élément portant la portée CSS du composant.</summary>
    private static void Ouvrir(RenderTreeBuilder b, int seq, string element, string? classe = null)
    {
        // Each call uses three sequence numbers (seq, seq+1, seq+2), whether or not a class is
        // given. That is why callers add their own attributes from seq+3 and space their calls ten
        // apart.
        b.OpenElement(seq, element);
        if (classe is not null) b.AddAttribute(seq + 1, "class", classe);
        b.AddAttribute(seq + 2, Portee);
    }

    /// <summary>Élément ne contenant qu'un texte.</summary>
    private static void Texte(RenderTreeBuilder b, int seq, string element, string? classe, string? texte)
    {
        Ouvrir(b, seq, element, classe);
        // Uses seq+3, the first number Ouvrir leaves free.
        b.AddContent(seq + 3, texte);
        b.CloseElement();
    }

    protected override async Task ChargerAsync()
    {
        // Non-full admins load nothing, which leaves every list empty behind the refusal message.
        if (Moi?.Admin != "complet") return;
        _briberix = (await Api.OrganisationAsync("sydario")).Organisation;
        // Must follow the organisation load, since it needs that organisation's Id. Failures of
        // these calls are not caught here.
        _tournois = await Api.TournoisOrganisationAsync(_briberix.Id);
        Mettre(await Api.TournoisGratuitsAsync());
        // A failed organisation list still lets the page render, just with an empty list.
        try { _organisations = await Api.OrganisationsListeAdminAsync(); } catch (ApiErreur) { _organisations = []; }
    }

    /// <summary>Cherche des joueurs pour en rendre un gratuit (saisie temps réel).</summary>
    private async Task ChercherJoueurs()
    {
        var q = _joueur.Trim();
        // The counter is bumped even for short queries, so an earlier reply still in flight is
        // discarded when it arrives. For example, "ab" takes 1 and "abc" takes 2; a late reply for
        // 1 fails the check below.
        var seq = ++_recherche;
        if (q.Length < 2) { _joueursTrouves = []; return; }
        try
        {
            var trouves = await Api.RechercheJoueursAdminAsync(q);
            if (seq == _recherche) _joueursTrouves = trouves;
        }
        catch (ApiErreur) { /* la recherche automatique reste silencieuse */ }
    }

    /// <summary>Rend un joueur trouvé gratuit (ses tournois ne paient plus).</summary>
    private async Task ChoisirJoueur(JoueurResume j)
    {
        // The field and suggestions are cleared after the call returns, whether or not the change
        // succeeded.
        await Joueur(j.NomUtilisateur, true);
        _joueur = "";
        _joueursTrouves = [];
    }

    /// <summary>Rend gratuit le joueur saisi dans le champ.</summary>
    private async Task AjouterJoueur()
    {
        // Clears only the field; any suggestion list stays until the next keystroke.
        await Joueur(_joueur.Trim(), true);
        _joueur = "";
    }

    private void Mettre(TournoisGratuits g)
    {
        _gratuits = g;
        // A snapshot without a default price keeps the value currently in the field.
        _prix = g.PrixParDefaut ?? _prix;
    }

    private async Task Changer(ChangementTournoisGratuits c, string succes)
    {
        // The data is reloaded only when Agir returns true. A failed organisation reload keeps the
        // previous list.
        if (await Agir(() => Api.ChangerTournoisGratuitsAsync(c), succes))
        {
            Mettre(await Api.TournoisGratuitsAsync());
            try { _organisations = await Api.OrganisationsListeAdminAsync(); } catch (ApiErreur) { }
        }
    }

    /// <summary>
    /// Sends only the default price. The success message uses _prix as it was when the form was
    /// submitted.
    /// </summary>
    private Task ChangerPrix() => Changer(new ChangementTournoisGratuits(PrixParDefaut: _prix),
        T.F("Prix par défaut : {0} jetons.", _prix));

    /// <summary>
    /// The same path serves adding (gratuit true) and removing (false) a player exemption, with a
    /// message naming the player.
    /// </summary>
    private Task Joueur(string joueur, bool gratuit) => Changer(
        new ChangementTournoisGratuits(Joueur: joueur, Gratuit: gratuit),
        gratuit ? T.F("{0} crée maintenant ses tournois gratuitement.", joueur)
                : T.F("{0} paie de nouveau ses tournois.", joueur));

    /// <summary>
    /// Organisation exemptions go by numeric id, with messages that do not name the organisation.
    /// </summary>
    private Task Organisation(long id, bool gratuit) => Changer(
        new ChangementTournoisGratuits(OrganisationId: id, Gratuit: gratuit),
        gratuit ? T.X("Cette organisation crée maintenant ses tournois gratuitement.")
                : T.X("Cette organisation paie de nouveau ses tournois."));
}
