/*
 * Shows the signed-in user's team try-outs and peer reviews and lets someone who manages a team
 * start a new one. ChargerAsync reads an optional tab from the query string and loads the try-out
 * list. The list of players to test is fetched only when the "nouveau" tab is opened, either there
 * or later through ChangerOnglet. BuildRenderTree picks one body from the loading state, the list
 * and the active tab; the creation form binds its inputs to private fields, which Creer turns into
 * a NouveauTryout before navigating to the created try-out. Lignes renders the rows for both list
 * tabs.
 */
using System.Web;
using garnevan.sydario.com.Components.Grimoire;
using garnevan.sydario.com.Services;
using garnevan.sydario.com.Services.Api;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace garnevan.sydario.com.Components.Pages;

/// <summary>Les évaluations : les try-outs d'équipe et les revues entre
/// coéquipiers, toujours gratuits.</summary>
[Route("/try-outs")]
public class Tryouts : PageGrimoire
{
    /// <summary>
    /// Active tab key. Values other than "moi" and a usable "nouveau" fall through to the team rows
    /// branch, so an unknown value from the query string still renders something.
    /// </summary>
    private string _onglet = "equipes";

    private string _joueur = "";
    private string _format = "scrim";
    private string _objectifs = "";
    private string _garderSous = "";
    private string _filtre = "";
    /// <summary>
    /// Stays null until ChargerAsync has read the list, or when that read yields nothing; the
    /// render then shows the "could not be read" message.
    /// </summary>
    private ListeTryouts? _liste;
    /// <summary>
    /// Null until ChargerJoueurs has fetched it once; the player panel shows a loading indicator
    /// meanwhile.
    /// </summary>
    private JoueursATester? _joueurs;
    /// <summary>
    /// Selected team id. Zero, or an id not among the managed teams, makes every lookup fall back
    /// to the first managed team.
    /// </summary>
    private long _equipe;

    /// <summary>
    /// The third tab appears only when at least one team is managed; while _liste is null the `?.`
    /// comparison is false, so only two tabs are offered.
    /// </summary>
    private IReadOnlyList<(string obj,string text)> OngletsChoix => _liste?.EquipesGerees.Count > 0
        ? [("equipes",T.X("Mes équipes")), ("moi",T.X("Moi")), ("nouveau",T.X("Nouveau try-out"))]
        : [("equipes",T.X("Mes équipes")), ("moi",T.X("Moi"))];

    protected override void BuildRenderTree(RenderTreeBuilder b)
    {
        // Sequence numbers are fixed per source position and rise through the method so the
        // renderer can diff trees; elements emitted inside loops reuse the same numbers on each
        // pass.
        b.OpenComponent<PageTitle>(0);
        b.AddComponentParameter(1, "ChildContent", (RenderFragment)(t => t.AddContent(2, T.X("Les épreuves"))));
        b.CloseComponent();

        b.OpenElement(3, "div");
        b.AddAttribute(4, "class", "ecran");

        b.OpenComponent<EnTete>(5);
        b.AddComponentParameter(6, "Rubrique", "Probatio");
        b.AddComponentParameter(7, "Titre", T.X("Les épreuves"));
        b.AddComponentParameter(8, "SousTitre", T.X("Try-outs d'équipe et revues entre coéquipiers. Toujours gratuit."));
        b.AddComponentParameter(9, "ChildContent", (RenderFragment)(t =>
        {
            t.OpenElement(10, "a");
            t.AddAttribute(11, "class", "bouton-plume");
            t.AddAttribute(12, "href", "confrerie");
            t.AddMarkupContent(13, "← ");
            t.AddContent(14, T.X("Ma confrérie"));
            t.CloseElement();
        }));
        b.CloseComponent();

        b.OpenComponent<Onglets>(15);
        b.AddComponentParameter(16, "Choix", OngletsChoix);
        b.AddComponentParameter(17, "Actif", _onglet);
        b.AddComponentParameter(18, "ActifChanged", EventCallback.Factory.Create<string>(this, ChangerOnglet));
        b.CloseComponent();

        b.OpenComponent<Bandeau>(19);
        b.AddComponentParameter(20, "Erreur", Erreur);
        b.AddComponentParameter(21, "Info", Info);
        b.CloseComponent();

        // Charge is tested before the null list, so the "could not be read" message does not
        // appear while the first load is still running.
        if (Charge)
        {
            b.OpenComponent<Chargement>(22);
            b.CloseComponent();
        }
        else if (_liste is not { } liste)
        {
            b.OpenElement(23, "p");
            b.AddAttribute(24, "class", "vide-grand");
            b.AddContent(25, T.X("La liste des try-outs n'a pas pu être lue."));
            b.CloseElement();
        }
        else if (_onglet == "moi")
        {
            b.OpenElement(26, "section");
            b.AddAttribute(27, "class", "cadre");
            b.OpenElement(28, "h2");
            b.AddAttribute(29, "class", "titre");
            b.AddContent(30, T.X("Ceux où c'est moi qu'on évalue"));
            b.CloseElement();
            b.OpenElement(31, "p");
            b.AddAttribute(32, "class", "sous-texte");
            b.AddContent(33, T.X("Les avis de l'équipe te sont montrés sans les noms, dans un ordre qui ne trahit personne."));
            b.CloseElement();
            // With moi set to true, each row names the evaluating team rather than the player.
            b.AddContent(34, Lignes(liste.Moi, true));
            b.CloseElement();
        }
        else if (_onglet == "nouveau" && liste.EquipesGerees.Count > 0)
        {
            // The same fallback is used by Creer, so the team shown as selected is the one the
            // try-out is created for, even before the user touches the select.
            var equipe = liste.EquipesGerees.FirstOrDefault(e => e.Id == _equipe) ?? liste.EquipesGerees[0];
            // Falls back to 15 when the server sends no choices. The count uses Objectifs(), so
            // "a\n a \n\nb" counts 2 after trimming, dropping blanks and removing duplicates.
            var max = liste.Choix?.ObjectifsMax ?? 15;
            var nombre = Objectifs().Count;

            b.OpenElement(35, "div");
            b.AddAttribute(36, "class", "grille-2");

            b.OpenElement(37, "section");
            b.AddAttribute(38, "class", "cadre");
            b.OpenElement(39, "h2");
            b.AddAttribute(40, "class", "titre");
            b.AddContent(41, T.X("Nouveau try-out"));
            b.CloseElement();
            b.OpenElement(42, "p");
            b.AddAttribute(43, "class", "sous-texte");
            b.AddContent(44, T.X("Si le joueur est déjà membre de l'équipe, ça devient une revue : ses coéquipiers l'approuvent ou non."));
            b.CloseElement();

            b.OpenElement(45, "form");
            b.AddAttribute(46, "class", "formulaire");
            b.AddAttribute(47, "onsubmit", EventCallback.Factory.Create<EventArgs>(this, Creer));
            // Stops the browser's own form submission, so only Creer handles the submit.
            b.AddEventPreventDefaultAttribute(48, "onsubmit", true);

            b.OpenElement(49, "label");
            b.AddAttribute(50, "class", "champ");
            b.OpenElement(51, "span");
            b.AddContent(52, T.X("Équipe"));
            b.CloseElement();
            b.OpenElement(53, "select");
            // Bound to the effective team id rather than _equipe, so the first render already
            // selects the fallback team.
            b.AddAttribute(54, "value", equipe.Id);
            b.AddAttribute(55, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, e =>
            {
                // An unparsable value resets the selection to 0, which falls back to the first
                // managed team.
                _equipe = long.TryParse(e.Value?.ToString(), out var s) ? s : 0L;
            }));
            foreach (var eq in liste.EquipesGerees)
            {
                b.OpenElement(56, "option");
                b.AddAttribute(57, "value", eq.Id);
                b.AddContent(58, eq.Nom);
                // The tag is appended in brackets only when it is non-empty.
                b.AddContent(59, eq.Tag is { Length: > 0 } tag ? " [" + tag + "]" : "");
                b.CloseElement();
            }
            b.CloseElement();
            b.CloseElement();

            b.OpenElement(60, "label");
            b.AddAttribute(61, "class", "champ");
            b.OpenElement(62, "span");
            b.AddContent(63, T.X("Joueur"));
            b.CloseElement();
            b.OpenElement(64, "input");
            b.AddAttribute(65, "maxlength", "80");
            // Links to the datalist below, which suggests the loaded players by their Nom, the
            // same value that the Choisir buttons write.
            b.AddAttribute(66, "list", "tryout-joueurs");
            b.AddAttribute(67, "placeholder", T.X("Nom d'utilisateur, Riot ID (Nom#TAG) ou matricule"));
            b.AddAttribute(68, "value", BindConverter.FormatValue(_joueur));
            // Updated on every keystroke so the submit button's disabled state is re-evaluated
            // while typing.
            b.AddAttribute(69, "oninput", EventCallback.Factory.CreateBinder(this, v => _joueur = v, _joueur));
            b.SetUpdatesAttributeName("value");
            b.CloseElement();
            b.OpenElement(70, "datalist");
            b.AddAttribute(71, "id", "tryout-joueurs");
            foreach (var m in _joueurs?.Joueurs ?? [])
            {
                b.OpenElement(72, "option");
                b.AddAttribute(73, "value", m.Nom);
                b.AddContent(74, m.Texte);
                b.CloseElement();
            }
            b.CloseElement();
            b.CloseElement();

            b.OpenElement(75, "label");
            b.AddAttribute(76, "class", "champ");
            b.OpenElement(77, "span");
            b.AddContent(78, T.X("Format"));
            b.CloseElement();
            b.OpenElement(79, "select");
            b.AddAttribute(80, "value", BindConverter.FormatValue(_format));
            b.AddAttribute(81, "onchange", EventCallback.Factory.CreateBinder(this, v => _format = v, _format));
            b.SetUpdatesAttributeName("value");
            // Fallback choices for when the server sends none; it contains the default "scrim", so
            // the initial value matches an option.
            IReadOnlyList<string> formats = liste.Choix?.Formats ?? ["soloduo", "scrim", "flex", "2v2", "3v3", "5v5"];
            foreach (var f in formats)
            {
                b.OpenElement(82, "option");
                b.AddAttribute(83, "value", f);
                b.AddContent(84, TexteTryouts.Format(f));
                b.CloseElement();
            }
            b.CloseElement();
            b.CloseElement();

            // Saved objective lists of the selected team, each with a fill button and a delete
            // button.
            if (equipe.ObjectifsGardes is { Count: > 0 } gardes)
            {
                b.OpenElement(85, "div");
                b.AddAttribute(86, "class", "champ");
                b.OpenElement(87, "span");
                b.AddContent(88, T.X("Objectifs gardés"));
                b.CloseElement();
                b.OpenElement(89, "div");
                b.AddAttribute(90, "class", "ligne-actions");
                foreach (var g in gardes)
                {
                    b.OpenElement(91, "button");
                    b.AddAttribute(92, "class", "bouton-plume");
                    b.AddAttribute(93, "type", "button");
                    // The tooltip previews every line of the list joined with " · ".
                    b.AddAttribute(94, "title", string.Join(" · ", g.Lignes));
                    b.AddAttribute(95, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () =>
                    {
                        // Replaces the textarea content instead of appending to it.
                        _objectifs = string.Join('\n', g.Lignes);
                    }));
                    b.AddContent(96, g.Nom);
                    b.CloseElement();
                    b.OpenElement(97, "button");
                    b.AddAttribute(98, "class", "lien-plume danger");
                    b.AddAttribute(99, "type", "button");
                    b.AddAttribute(100, "title", T.X("Supprimer cette liste"));
                    b.AddAttribute(101, "aria-label", T.F("Supprimer la liste « {0} »", g.Nom));
                    b.AddAttribute(102, "disabled", Occupe);
                    // A foreach variable is fresh on each iteration, so each button deletes its
                    // own list.
                    b.AddAttribute(103, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => SupprimerGardes(g)));
                    b.AddMarkupContent(104, "×");
                    b.CloseElement();
                }
                b.CloseElement();
                b.CloseElement();
            }

            b.OpenElement(105, "label");
            b.AddAttribute(106, "class", "champ");
            b.OpenElement(107, "span");
            b.AddContent(108, T.X("Objectifs (un par ligne)"));
            b.CloseElement();
            b.OpenElement(109, "textarea");
            b.AddAttribute(110, "rows", "6");
            b.AddAttribute(111, "maxlength", "3000");
            b.AddAttribute(112, "placeholder", T.X("Ex. : communiquer les timers des sorts"));
            b.AddAttribute(113, "value", BindConverter.FormatValue(_objectifs));
            b.AddAttribute(114, "oninput", EventCallback.Factory.CreateBinder(this, v => _objectifs = v, _objectifs));
            b.SetUpdatesAttributeName("value");
            b.CloseElement();
            b.OpenElement(115, "small");
            // The same over-limit test also disables the submit button.
            b.AddAttribute(116, "class", nombre > max ? "fautif" : "");
            b.AddContent(117, T.F("{0} objectif(s) sur {1} au plus", nombre, max));
            b.CloseElement();
            b.CloseElement();

            b.OpenElement(118, "label");
            b.AddAttribute(119, "class", "champ");
            b.OpenElement(120, "span");
            b.AddContent(121, T.X("Garder ces objectifs sous le nom (facultatif)"));
            b.CloseElement();
            b.OpenElement(122, "input");
            b.AddAttribute(123, "maxlength", "60");
            b.AddAttribute(124, "value", BindConverter.FormatValue(_garderSous));
            // Bound on change rather than on input, since nothing on the page depends on this
            // value while typing.
            b.AddAttribute(125, "onchange", EventCallback.Factory.CreateBinder(this, v => _garderSous = v, _garderSous));
            b.SetUpdatesAttributeName("value");
            b.CloseElement();
            b.CloseElement();

            b.OpenElement(126, "button");
            b.AddAttribute(127, "class", "bouton");
            b.AddAttribute(128, "type", "submit");
            // Example: " a " trims to one character, so the button stays disabled; it also stays
            // disabled while an action runs or the count is above the limit.
            b.AddAttribute(129, "disabled", Occupe || _joueur.Trim().Length < 2 || nombre > max);
            b.AddContent(130, T.X("Faire passer le try-out"));
            b.CloseElement();

            b.CloseElement();
            b.CloseElement();

            b.OpenElement(131, "section");
            b.AddAttribute(132, "class", "cadre");
            b.OpenElement(133, "h2");
            b.AddAttribute(134, "class", "titre");
            b.AddContent(135, T.X("Joueurs"));
            b.CloseElement();
            b.OpenElement(136, "p");
            b.AddAttribute(137, "class", "sous-texte");
            b.AddContent(138, T.X("Ceux qui cherchent une équipe viennent d'abord. Un clic remplit le champ « Joueur »."));
            b.CloseElement();
            b.OpenElement(139, "input");
            b.AddAttribute(140, "class", "recherche");
            b.AddAttribute(141, "placeholder", T.X("Chercher un joueur"));
            b.AddAttribute(142, "aria-label", T.X("Chercher un joueur"));
            b.AddAttribute(143, "value", BindConverter.FormatValue(_filtre));
            b.AddAttribute(144, "oninput", EventCallback.Factory.CreateBinder(this, v => _filtre = v, _filtre));
            b.SetUpdatesAttributeName("value");
            b.CloseElement();
            // The fetch started by ChargerJoueurs has not finished yet.
            if (_joueurs is null)
            {
                b.OpenComponent<Chargement>(145);
                b.CloseComponent();
            }
            else
            {
                // At most 60 matches are rendered, kept in the order the server returned them.
                var trouves = JoueursFiltres().Take(60).ToList();
                // The empty message is still followed by an empty list element.
                if (trouves.Count == 0)
                {
                    b.OpenElement(146, "p");
                    b.AddAttribute(147, "class", "vide");
                    b.AddContent(148, T.X("Aucun joueur trouvé."));
                    b.CloseElement();
                }
                b.OpenElement(149, "ul");
                b.AddAttribute(150, "class", "liste");
                foreach (var j in trouves)
                {
                    b.OpenElement(151, "li");
                    b.OpenElement(152, "span");
                    b.AddAttribute(153, "class", "liste-corps");
                    b.OpenElement(154, "strong");
                    b.AddContent(155, j.Texte);
                    b.CloseElement();
                    b.OpenElement(156, "span");
                    b.AddAttribute(157, "class", "sous-texte");
                    b.AddContent(158, j.Rang ?? T.X("Non classé"));
                    b.AddContent(159, j.Equipe is { Length: > 0 } eqj ? " · " + eqj : "");
                    b.CloseElement();
                    if (j.ChercheEquipe)
                    {
                        b.OpenElement(160, "span");
                        b.AddAttribute(161, "class", "etiquette");
                        b.AddContent(162, T.X("cherche une équipe"));
                        b.CloseElement();
                    }
                    b.CloseElement();
                    b.OpenElement(163, "button");
                    b.AddAttribute(164, "class", "bouton-plume");
                    b.AddAttribute(165, "type", "button");
                    b.AddAttribute(166, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () =>
                    {
                        // Writes Nom, not the displayed Texte, into the player field.
                        _joueur = j.Nom;
                    }));
                    b.AddContent(167, T.X("Choisir"));
                    b.CloseElement();
                    b.CloseElement();
                }
                b.CloseElement();
            }
            b.CloseElement();

            b.CloseElement();
        }
        else
        {
            // Covers "equipes" and every other tab value, including "nouveau" for a user who
            // manages no team.
            b.OpenElement(168, "section");
            b.AddAttribute(169, "class", "cadre");
            b.OpenElement(170, "h2");
            b.AddAttribute(171, "class", "titre");
            b.AddContent(172, T.X("Ceux de mes équipes"));
            b.CloseElement();
            b.OpenElement(173, "p");
            b.AddAttribute(174, "class", "sous-texte");
            b.AddContent(175, T.X("Donne ton avis : approuvé, pas approuvé ou à revoir, avec un commentaire et les objectifs atteints."));
            b.CloseElement();
            b.AddContent(176, Lignes(liste.MesEquipes, false));
            b.CloseElement();
        }

        b.CloseElement();
    }

    /// <summary>
    /// The tab is set before the await so the new tab can render at once; players are loaded
    /// through Lire, and only once per page.
    /// </summary>
    private async Task ChangerOnglet(string o)
    {
        _onglet = o;
        if (o == "nouveau") await Lire(ChargerJoueurs);
    }

    /// <summary>
    /// Order matters: the list must be loaded before ChargerJoueurs, which checks the managed teams
    /// to decide whether to fetch players.
    /// </summary>
    protected override async Task ChargerAsync()
    {
        // L'adresse peut déjà demander un onglet : `?onglet=nouveau` ouvre le formulaire.
        if (HttpUtility.ParseQueryString(new Uri(Nav.Uri).Query)["onglet"] is { Length: > 0 } o)
            _onglet = o;
        _liste = await Api.TryoutsAsync();
        if (_onglet == "nouveau") await ChargerJoueurs();
    }

    private async Task ChargerJoueurs()
    {
        // Once loaded, the player list is kept for the rest of the page's life and never
        // refreshed.
        if (_joueurs is not null) return;
        // La liste des joueurs à tester ne sert qu'à qui gère une équipe.
        if (_liste?.EquipesGerees.Count > 0)
            _joueurs = await Api.JoueursATesterAsync();
    }

    /// <summary>
    /// An empty or blank filter matches every player. Otherwise a player matches when the trimmed
    /// text appears, ignoring case, in Nom or in Affichage, where a null Affichage counts as empty.
    /// </summary>
    private IEnumerable<JoueurATester> JoueursFiltres()
    {
        var cherche = _filtre.Trim();
        return (_joueurs?.Joueurs ?? []).Where(j => cherche.Length == 0
            || j.Nom.Contains(cherche, StringComparison.OrdinalIgnoreCase)
            || (j.Affichage ?? "").Contains(cherche, StringComparison.OrdinalIgnoreCase));
    }

    /// <summary>
    /// Splitting on '\n' and then trimming also removes the '\r' of CRLF line endings. Distinct is
    /// case-sensitive, so "Ward" and "ward" both stay.
    /// </summary>
    private List<string> Objectifs() => _objectifs.Split('\n')
        .Select(x => x.Trim()).Where(x => x.Length > 0).Distinct().ToList();

    /// <summary>
    /// Uses the same team fallback as the form. An empty save name is sent as null, meaning the
    /// objectives are not kept under a name.
    /// </summary>
    private async Task Creer()
    {
        if (_liste is null) return;
        var equipe = _liste.EquipesGerees.FirstOrDefault(e => e.Id == _equipe) ?? _liste.EquipesGerees[0];
        DetailTryout? cree = null;
        var garder = _garderSous.Trim();
        // The lambda stores the created try-out in cree, and navigation happens only when Agir
        // returns true, at which point cree has been set.
        if (await Agir(async () => cree = await Api.CreerTryoutAsync(
            new NouveauTryout(equipe.Id, _joueur.Trim(), _format, Objectifs(),
                garder.Length > 0 ? garder : null))))
            Nav.NavigateTo($"try-outs/{cree!.Id}");
    }

    // Les objectifs gardés sont une affaire du capitaine : on les coche au lieu de les retaper.
    private async Task SupprimerGardes(ObjectifsGardes g)
    {
        // After deleting, the whole try-out list is reloaded so the saved-list buttons match the
        // server; the confirmation text is handed to Agir.
        await Agir(async () =>
        {
            await Api.SupprimerObjectifsGardesAsync(g.Id);
            _liste = await Api.TryoutsAsync();
        }, T.F("Liste « {0} » supprimée.", g.Nom));
    }

    /// <summary>
    /// Builds its own fragment, so its sequence numbers start again at 0. With moi set, rows show
    /// the team; otherwise they show the player, and the team is added to the subtitle.
    /// </summary>
    private RenderFragment Lignes(IReadOnlyList<LigneTryout> lignes, bool moi) => b =>
    {
        b.OpenElement(0, "div");
        if (lignes.Count == 0)
        {
            b.OpenElement(1, "p");
            b.AddAttribute(2, "class", "vide");
            b.AddContent(3, moi ? T.X("Personne ne t'évalue en ce moment.") : T.X("Aucun try-out ni revue dans tes équipes."));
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
            b.AddContent(10, TexteTryouts.Sorte(l.Sorte));
            b.AddMarkupContent(11, " · ");
            b.AddContent(12, moi ? l.Equipe.Texte : l.Joueur.Texte);
            b.CloseElement();
            b.OpenElement(13, "span");
            b.AddAttribute(14, "class", "sous-texte");
            b.AddMarkupContent(15, " · ");
            b.AddContent(16, moi ? TexteTryouts.Format(l.Format) : l.Equipe.Texte + " · " + TexteTryouts.Format(l.Format));
            b.AddMarkupContent(17, " · ");
            b.AddContent(18, TexteTryouts.Etat(l.Etat));
            // The date is converted to local time and formatted as day plus short month using the
            // current culture; a missing date adds nothing.
            b.AddContent(19, l.CreeLe is { } c ? " · " + c.ToLocalTime().ToString("d MMM") : "");
            b.AddMarkupContent(20, " · ");
            b.AddContent(21, T.F("{0} avis", l.Avis));
            b.CloseElement();
            // The badge appears only in the team view, on open items, when the user has not yet
            // given a review.
            if (!moi && l.Etat == "ouvert" && !l.MonAvisDonne)
            {
                b.OpenElement(22, "span");
                b.AddAttribute(23, "class", "etiquette");
                b.AddContent(24, T.X("ton avis est attendu"));
                b.CloseElement();
            }
            b.CloseElement();
            b.OpenElement(25, "a");
            b.AddAttribute(26, "class", "bouton-plume");
            // Same detail route that Creer navigates to after creating a try-out.
            b.AddAttribute(27, "href", "try-outs/" + l.Id);
            b.AddContent(28, T.X("Ouvrir"));
            b.CloseElement();
            b.CloseElement();
        }
        b.CloseElement();
        b.CloseElement();
    };
}
