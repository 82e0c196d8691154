/*
 * Lets the signed-in user pick one or more roles from a fixed set of cards and, for the coach
 * role, a rank range, then submits them. ChargerAsync first copies the roles and range already
 * stored on Moi into the page state. Each card click toggles its key in _choix through Basculer,
 * and the coach section with its two bound menus appears only while "coach" is selected. Preter
 * sends the selection through Api inside Agir, stores the returned profile in Session and
 * navigates on according to whether documents remain to be signed.
 */
using garnevan.sydario.com.Services;
using garnevan.sydario.com.Services.Api;

using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.Components.Rendering;

using garnevan.sydario.com.Components.Grimoire;
using garnevan.sydario.com.Components.Ornements;

namespace garnevan.sydario.com.Components.Pages;

/// <summary>
/// Prêter serment : on dit ce qu'on EST dans l'espace : joueur, coach...
/// plusieurs à la fois — un coach est souvent joueur aussi. Le coach indique
/// en outre à quels joueurs il se dédie, par palier de rang.
/// </summary>
[Route("/serment")]
public class Serment : PageGrimoire
{
    // Le titre affiché est traduit ; la CLE reste la valeur communiquee a
    // l'API.
    static (string Cle, string Titre, string Texte, string Image)[] Roles => new[]
    {
        ("joueur", T.X("Joueur"), T.X("Tu joues les Cups, les scrims et les tournois avec ton équipe."), "champions-de-runeterra.jpg"),
        ("coach", T.X("Coach"), T.X("Tu guides une équipe : sélection des champions, stratégie, revues de parties."), "cavaliers-de-runeterra.jpg"),
        ("streamer", T.X("Streamer"), T.X("Tu diffuses ou enregistres les matchs de la communauté."), "chevauchee-des-champions.jpg"),
        ("manager", T.X("Manager"), T.X("Tu gères une ou plusieurs équipes sans y jouer : effectif, remplaçants, suivi des profils. Discord suffit, pas besoin de Riot."), "bataille-gravure.jpg"),
        ("fondateur", T.X("Fondateur"), T.X("Tu as fondé une organisation : tes joueurs s'y rattachent avec ton lien, et nos annonces arrivent sur ton Discord. Discord suffit."), "banniere-famille-parfaite.jpg"),
        ("commanditaire", T.X("Commanditaire"), T.X("Tu soutiens les Cups ou une équipe."), "fete-famille-parfaite.jpg")
    };

    // Les paliers dans l'ORDRE de la hiérarchie. La valeur est la clé de
    // rang envoyée à l'API.
    static (string Valeur, string Titre)[] ListePaliers => new[]
    {
        ("IRON", T.X("Fer")), ("BRONZE", T.X("Bronze")), ("SILVER", T.X("Argent")), ("GOLD", T.X("Or")),
        ("PLATINUM", T.X("Platine")), ("EMERALD", T.X("Émeraude")), ("DIAMOND", T.X("Diamant")), ("MASTER", T.X("Maître et plus"))
    };

    /// <summary>
    /// Holds the selected role keys. As a set, toggling and reloading never create duplicates. Its
    /// count drives the disabled state of the submit button and the hint beneath it.
    /// </summary>
    private readonly HashSet<string> _choix = new();
    /// <summary>
    /// These defaults hold until ChargerAsync or the menus replace them. They must be Valeur keys
    /// from ListePaliers for a select to show a matching option.
    /// </summary>
    private string _coachMin = "IRON";
    private string _coachMax = "DIAMOND";

    protected override void BuildRenderTree(RenderTreeBuilder b)
    {
        b.OpenComponent<PageTitle>(0);
        b.AddAttribute(1, "ChildContent", (RenderFragment)(t => t.AddContent(2, T.X("Qui es-tu ?"))));
        b.CloseComponent();
        b.AddMarkupContent(3, "\n\n");
        b.OpenElement(4, "div");
        b.AddAttribute(5, "class", "ecran");

        b.OpenComponent<EnTete>(6);
        b.AddComponentParameter(7, "Rubrique", "Iuramentum");
        b.AddComponentParameter(8, "Titre", T.X("Le serment"));
        b.AddComponentParameter(9, "SousTitre", T.X("Qui es-tu ? Tes rôles décident de ce que le grimoire te propose."));
        b.CloseComponent();
        b.AddMarkupContent(10, "\n\n    ");

        b.OpenElement(11, "div");
        b.AddAttribute(12, "class", "serment-cartes");
        // Roles is an expression-bodied property, so each render builds a fresh array and calls
        // T.X again.
        foreach (var (cle, titre, texte, image) in Roles)
        {
            bool choisie = _choix.Contains(cle);
            b.OpenElement(13, "button");
            b.AddAttribute(14, "type", "button");
            // The cards act as toggle buttons: both the choisie class and aria-pressed follow
            // whether the key is in _choix.
            b.AddAttribute(15, "class", "serment-carte " + (choisie ? "choisie" : ""));
            b.AddAttribute(16, "aria-pressed", choisie);
            // Each lambda captures its own cle, so a click toggles exactly that card's role, and
            // the component re-renders after the callback.
            b.AddAttribute(17, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Basculer(cle)));
            b.OpenElement(18, "img");
            b.AddAttribute(19, "loading", "lazy");
            b.AddAttribute(20, "decoding", "async");
            b.AddAttribute(21, "class", "gravure");
            b.AddAttribute(22, "src", "images/" + image);
            b.AddAttribute(23, "alt");
            b.CloseElement();
            b.AddMarkupContent(24, "\n                ");
            b.OpenElement(25, "strong");
            b.AddContent(26, titre);
            b.CloseElement();
            b.AddMarkupContent(27, "\n                ");
            b.OpenElement(28, "span");
            b.AddContent(29, texte);
            b.CloseElement();
            b.AddMarkupContent(30, "\n                ");
            b.OpenElement(31, "span");
            b.AddAttribute(32, "class", "serment-sceau");
            b.AddAttribute(33, "aria-hidden", "true");
            b.AddContent(34, choisie ? "✓" : "");
            b.CloseElement();
            b.CloseElement();
        }
        b.CloseElement();

        // The range section exists only while "coach" is selected. Unchecking coach hides the
        // menus but keeps _coachMin and _coachMax, which Preter then leaves out of the request.
        if (_choix.Contains("coach"))
        {
            b.OpenElement(35, "section");
            b.AddAttribute(36, "class", "cadre");
            b.OpenElement(37, "h2");
            b.AddAttribute(38, "class", "titre");
            b.AddContent(39, T.X("Les joueurs que tu coaches"));
            b.CloseElement();
            b.AddMarkupContent(40, "\n            ");
            b.OpenElement(41, "div");
            b.AddAttribute(42, "class", "grille-2");

            b.OpenElement(43, "label");
            b.AddAttribute(44, "class", "champ");
            b.OpenElement(45, "span");
            b.AddContent(46, T.X("À partir du rang"));
            b.CloseElement();
            b.AddMarkupContent(47, "\n                    ");
            b.OpenElement(48, "select");
            b.AddAttribute(49, "value", BindConverter.FormatValue(_coachMin));
            // This is the expansion of a two-way binding: the select shows _coachMin, and onchange
            // writes the chosen option value back. SetUpdatesAttributeName lets the renderer treat
            // value as updated by the browser.
            b.AddAttribute(50, "onchange", EventCallback.Factory.CreateBinder(this, valeur => _coachMin = valeur, _coachMin));
            b.SetUpdatesAttributeName("value");
            // Paliers is called once per menu, so each select gets its own fragment over the same
            // eight ranks.
            b.AddContent(51, Paliers());
            b.CloseElement();
            b.CloseElement();
            b.AddMarkupContent(52, "\n                ");

            b.OpenElement(53, "label");
            b.AddAttribute(54, "class", "champ");
            b.OpenElement(55, "span");
            b.AddContent(56, T.X("Jusqu'au rang"));
            b.CloseElement();
            b.AddMarkupContent(57, "\n                    ");
            b.OpenElement(58, "select");
            b.AddAttribute(59, "value", BindConverter.FormatValue(_coachMax));
            b.AddAttribute(60, "onchange", EventCallback.Factory.CreateBinder(this, valeur => _coachMax = valeur, _coachMax));
            b.SetUpdatesAttributeName("value");
            b.AddContent(61, Paliers());
            b.CloseElement();
            b.CloseElement();

            b.CloseElement();
            b.CloseElement();
        }

        b.OpenComponent<Bandeau>(62);
        b.AddComponentParameter(63, "Erreur", Erreur);
        b.CloseComponent();
        b.AddMarkupContent(64, "\n    ");

        b.OpenElement(65, "div");
        b.AddAttribute(66, "class", "ligne-actions");
        b.OpenElement(67, "button");
        b.AddAttribute(68, "class", "bouton");
        b.AddAttribute(69, "type", "button");
        // Submitting is blocked while Occupe is true or no role is chosen, so this button never
        // sends an empty role list.
        b.AddAttribute(70, "disabled", Occupe || _choix.Count == 0);
        b.AddAttribute(71, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Preter));
        b.OpenElement(72, "span");
        b.AddAttribute(73, "class", "cire");
        b.OpenComponent<Icone>(74);
        b.AddComponentParameter(75, "Nom", "plume");
        b.AddComponentParameter(76, "Taille", 24);
        b.CloseComponent();
        b.CloseElement();
        b.AddContent(77, T.X("Prêter serment"));
        b.CloseElement();
        if (_choix.Count == 0)
        {
            b.OpenElement(78, "span");
            b.AddAttribute(79, "class", "vide");
            b.AddContent(80, T.X("Choisis au moins un rôle."));
            b.CloseElement();
        }
        b.CloseElement();

        b.CloseElement();
    }

    protected override Task ChargerAsync()
    {
        // On reprend ce qu'il a déjà choisi : s'il rouvre le serment plus
        // tard pour ajouter un rôle ou un palier, ce qu'il a déjà signalé
        // doit revenir coché, pas disparaître.
        if (Moi != null)
        {
            // Only stored roles that match a card key are restored. A role that no card offers is
            // not put in _choix, so it is not part of the list that Preter later sends.
            _choix.UnionWith(Moi.Roles.Where(r => Roles.Any(x => x.Cle == r)));
            // A null stored bound keeps the default, so a profile without a range opens on IRON to
            // DIAMOND.
            _coachMin = Moi.CoachMin ?? _coachMin;
            _coachMax = Moi.CoachMax ?? _coachMax;
        }
        return Task.CompletedTask;
    }

    /// <summary>La liste des paliers du menu — deux menus identiques (à
    /// partir / jusqu'à), la plage peut être un seul palier ou toute
    /// l'échelle.</summary>
    private RenderFragment Paliers() => b =>
    {
        // Options follow ListePaliers order, lowest rank first. Each option value is the rank key
        // and its text is the displayed title.
        foreach (var (valeur, titre) in ListePaliers)
        {
            b.OpenElement(0, "option");
            b.AddAttribute(1, "value", valeur);
            b.AddContent(2, titre);
            b.CloseElement();
        }
    };

    private void Basculer(string cle)
    {
        // Remove returns false when the key was absent, and the key is then added instead:
        // clicking "coach" twice selects it and then clears it.
        if (!_choix.Remove(cle)) _choix.Add(cle);
    }

    private async Task Preter()
    {
        Moi? moi = null;
        // Les paliers ne partent que pour un coach : la plage d'une case
        // coach décochée n'est pas envoyée.
        bool coach = _choix.Contains("coach");
        await Agir(async () =>
        {
            moi = await Api.ChoisirRolesAsync(new DemandeRoles(
                _choix.ToList(),
                coach ? _coachMin : null,
                coach ? _coachMax : null));
        });
        // moi is set only inside the callback. When it is still null, the page stays as it is,
        // with no session update and no navigation.
        if (moi == null) return;

        Session.Mettre(moi);
        // Navigation goes to "lois" while the returned profile still lists documents to sign, and
        // otherwise to the application's base address.
        Nav.NavigateTo(moi.DocumentsASigner.Count > 0 ? "lois" : "");
    }
}
