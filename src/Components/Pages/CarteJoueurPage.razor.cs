/*
 * Shows a player-card form at /carte-joueur and saves it through the API. ChargerAsync copies the
 * stored card into private fields, including the option lists when the API returns them.
 * BuildRenderTree shows a loading component while Charge is true; otherwise it builds the form by
 * hand, and each input writes back into those fields. Enregistrer turns blank fields into null,
 * sends the card, refreshes the session and returns to the root page. "Plus tard" leaves without
 * saving.
 */
using garnevan.sydario.com.Services;
using garnevan.sydario.com.Services.Api;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace garnevan.sydario.com.Components.Pages;

/// <summary>« Ma carte de joueur » — page à part entière.</summary>
[Route("/carte-joueur")]
public class CarteJoueurPage : Grimoire.PageGrimoire
{
    /// <summary>
    /// Default option lists, used until ChargerAsync replaces them with a non-null carte.Choix. The
    /// order of each array is the order of the options in its dropdown or checkbox group.
    /// </summary>
    private ChoixCarteJoueur _choix = new(
        ["na", "euw", "eune", "other"],
        ["top", "jungle", "mid", "adc", "support", "fill"],
        ["unranked", "iron", "bronze", "silver", "gold", "platinum",
         "emerald", "diamond", "master", "grandmaster", "challenger"],
        ["en", "fr"]);

    /// <summary>
    /// An empty string means "no choice". It matches the empty first option that Liste renders, and
    /// Vide turns it into null when saving.
    /// </summary>
    private string _riotId = "", _serveur = "", _poste1 = "", _poste2 = "",
        _rang = "", _meilleur = "";
    /// <summary>
    /// Cases and Basculer change these sets in place. ChargerAsync swaps in new instances, and each
    /// render reads whichever sets the fields hold at that moment.
    /// </summary>
    private HashSet<string> _langues = [], _roles = [];
    /// <summary>
    /// Becomes true only once ChargerAsync has finished. Until then, Enregistrer sends Roles as
    /// null even if boxes are ticked.
    /// </summary>
    private bool _rolesLus;

    /// <summary>
    /// Builds a fresh list on every access, so the labels are translated each time the form
    /// renders.
    /// </summary>
    private static IEnumerable<(string Cle, string Nom)> Roles =>
    [
        ("joueur",   T.X("Joueur")),
        ("coach",    T.X("Coach")),
        ("streamer", T.X("Streamer")),
        ("manager",  T.X("Manager")),
        ("visiteur", T.X("Visiteur")),
    ];

    /// <summary>
    /// Sequence numbers are fixed literals so the diff can match frames between renders. Liste and
    /// Cases each take one slot and number their own content inside a region.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder b)
    {
        b.OpenComponent<PageTitle>(0);
        b.AddAttribute(1, "ChildContent",
            (RenderFragment)(t => t.AddContent(0, T.X("Ma carte de joueur"))));
        b.CloseComponent();

        b.OpenElement(2, "div");
        b.AddAttribute(3, "class", "ecran");

        b.OpenComponent<Grimoire.EnTete>(4);
        b.AddComponentParameter(5, "Rubrique", "Tabula");
        b.AddComponentParameter(6, "Titre", T.X("Ma carte de joueur"));
        b.AddComponentParameter(7, "SousTitre", T.X("Bienvenue ! Dis-nous en un peu plus pour qu'on te trouve une équipe. Tout est facultatif."));
        b.CloseComponent();

        b.OpenComponent<Grimoire.Bandeau>(8);
        b.AddComponentParameter(9, "Erreur", Erreur);
        b.AddComponentParameter(10, "Info", Info);
        b.CloseComponent();

        if (Charge)
        {
            b.OpenComponent<Grimoire.Chargement>(11);
            b.CloseComponent();
        }
        else
        {
            b.OpenElement(12, "section");
            b.AddAttribute(13, "class", "cadre");
            b.OpenElement(14, "form");
            b.AddAttribute(15, "class", "formulaire");
            b.AddAttribute(16, "onsubmit", EventCallback.Factory.Create<EventArgs>(this, Enregistrer));
            // Without preventDefault the browser would also perform a normal form submission next
            // to the Enregistrer callback.
            b.AddEventPreventDefaultAttribute(17, "onsubmit", true);

            b.OpenElement(18, "div");
            b.AddAttribute(19, "class", "grille-2");

            b.OpenElement(20, "label");
            b.AddAttribute(21, "class", Champ("riotId"));
            b.OpenElement(22, "span");
            b.AddContent(23, T.X("Riot ID"));
            b.CloseElement();
            b.OpenElement(24, "input");
            b.AddAttribute(25, "placeholder", "Nom#TAG");
            b.AddAttribute(26, "maxlength", "40");
            // These lines are a hand-written @bind. The value is formatted in, the onchange binder
            // assigns _riotId, and SetUpdatesAttributeName tells the renderer that the element
            // itself updates "value".
            b.AddAttribute(27, "value", BindConverter.FormatValue(_riotId));
            b.AddAttribute(28, "onchange", EventCallback.Factory.CreateBinder(
                this, (Action<string>)(v => _riotId = v), _riotId));
            b.SetUpdatesAttributeName("value");
            b.CloseElement();
            b.OpenElement(29, "small");
            b.AddContent(30, T.X("Déclaré seulement : pour les Cups et les équipes, tu le vérifieras plus tard avec ton icône, dans Mon bestiaire."));
            b.CloseElement();
            b.CloseElement();

            // Each call adds one labelled select inside grille-2. Entering the dash option sets
            // the field back to "".
            Liste(b, 31, T.X("Serveur"), _serveur, v => _serveur = v,
                _choix.Serveurs, NomServeur);
            Liste(b, 32, T.X("Poste principal"), _poste1, v => _poste1 = v,
                _choix.Postes, NomPoste);
            Liste(b, 33, T.X("Poste secondaire"), _poste2, v => _poste2 = v,
                _choix.Postes, NomPoste);
            Liste(b, 34, T.X("Rang actuel"), _rang, v => _rang = v,
                _choix.Rangs, NomRang);
            Liste(b, 35, T.X("Meilleur rang"), _meilleur, v => _meilleur = v,
                _choix.Rangs, NomRang);

            b.CloseElement();

            Cases(b, 36, T.X("Langues"), _langues,
                _choix.Langues.Select(l => (l, NomLangue(l))));
            Cases(b, 37, T.X("Je suis"), _roles, Roles);

            b.OpenElement(38, "div");
            b.AddAttribute(39, "class", "ligne-actions");
            b.OpenElement(40, "button");
            b.AddAttribute(41, "class", "bouton");
            b.AddAttribute(42, "type", "submit");
            // Disabled while Occupe is set, so the form cannot be sent again while a save is
            // running.
            b.AddAttribute(43, "disabled", Occupe);
            b.AddContent(44, T.X("Enregistrer ma carte"));
            b.CloseElement();
            b.OpenElement(45, "button");
            b.AddAttribute(46, "class", "bouton-plume");
            b.AddAttribute(47, "type", "button");
            b.AddAttribute(48, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, PlusTard));
            b.AddContent(49, T.X("Plus tard"));
            b.CloseElement();
            b.CloseElement();

            b.CloseElement();
            b.CloseElement();
        }

        b.CloseElement();
    }

    /// <summary>Une liste déroulante libellée, avec un choix vide en tête.</summary>
    private void Liste(RenderTreeBuilder b, int seq, string libelle, string valeur,
        Action<string> affecter, IEnumerable<string> options, Func<string, string> nom)
    {
        // The region gives the inner sequence numbers their own scope. Repeating 10–12 in the loop
        // and reusing 0–12 across calls therefore does not clash.
        b.OpenRegion(seq);
        b.OpenElement(0, "label");
        b.AddAttribute(1, "class", "champ");
        b.OpenElement(2, "span");
        b.AddContent(3, libelle);
        b.CloseElement();
        b.OpenElement(4, "select");
        b.AddAttribute(5, "value", BindConverter.FormatValue(valeur));
        b.AddAttribute(6, "onchange", EventCallback.Factory.CreateBinder(this, affecter, valeur));
        b.SetUpdatesAttributeName("value");
        b.OpenElement(7, "option");
        // An option with an empty value, so choosing the dash stores "" through the binder.
        b.AddAttribute(8, "value");
        b.AddMarkupContent(9, "—");
        b.CloseElement();
        // Each option's value is the raw key and its label comes from nom. For example, "euw" is
        // sent as "euw" but shown through NomServeur as "EUW".
        foreach (var option in options)
        {
            b.OpenElement(10, "option");
            b.AddAttribute(11, "value", option);
            b.AddContent(12, nom(option));
            b.CloseElement();
        }
        b.CloseElement();
        b.CloseElement();
        b.CloseRegion();
    }

    /// <summary>Un groupe de cases à cocher reliées à un ensemble.</summary>
    private void Cases(RenderTreeBuilder b, int seq, string legende,
        HashSet<string> ensemble, IEnumerable<(string Cle, string Nom)> cases)
    {
        b.OpenRegion(seq);
        b.OpenElement(0, "fieldset");
        b.AddAttribute(1, "class", "champ");
        b.OpenElement(2, "legend");
        b.AddContent(3, legende);
        b.CloseElement();
        foreach (var (cle, nom) in cases)
        {
            b.OpenElement(4, "label");
            b.AddAttribute(5, "class", "case");
            b.OpenElement(6, "input");
            b.AddAttribute(7, "type", "checkbox");
            // Reflects membership at render time only. Clicks change the set through Basculer, not
            // through this attribute.
            b.AddAttribute(8, "checked", ensemble.Contains(cle));
            // The lambda captures this iteration's ensemble and cle, so each box toggles its own
            // key.
            b.AddAttribute(9, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(
                this, e => Basculer(ensemble, cle, e)));
            b.CloseElement();
            b.AddContent(10, " ");
            b.AddContent(11, nom);
            b.CloseElement();
        }
        b.CloseElement();
        b.CloseRegion();
    }

    protected override async Task ChargerAsync()
    {
        var carte = await Api.CarteJoueurAsync();
        _choix = carte.Choix ?? _choix;
        _riotId = carte.RiotId ?? "";
        _serveur = carte.Serveur ?? "";
        _poste1 = carte.PostePrincipal ?? "";
        _poste2 = carte.PosteSecondaire ?? "";
        _rang = carte.RangActuel ?? "";
        _meilleur = carte.MeilleurRang ?? "";
        // Copies into new sets: a null list gives an empty set, and duplicate keys collapse into
        // one.
        _langues = [.. carte.Langues ?? []];
        _roles = [.. carte.Roles ?? []];
        _rolesLus = true;
    }

    private static void Basculer(HashSet<string> ensemble, string cle,
        ChangeEventArgs e)
    {
        // Only a boolean true adds the key; any other value removes it. Adding a key that is
        // already present or removing one that is absent changes nothing.
        if (e.Value is bool b && b) ensemble.Add(cle);
        else ensemble.Remove(cle);
    }

    /// <summary>Le nom humain d'un choix serré, traduit.</summary>
    private string NomPoste(string p) => p == "fill"
        ? T.X("N'importe lequel") : R?.Poste(p) is { } n && n != "—" ? n : p;

    /// <summary>
    /// Unknown keys are shown as they are, so extra server-supplied options still get a label.
    /// </summary>
    private static string NomServeur(string s) => s switch
    {
        "na" => "NA", "euw" => "EUW", "eune" => "EUNE",
        "other" => T.X("Autre"),
        _ => s,
    };

    /// <summary>
    /// Same fallback as NomServeur: an unexpected rank key is displayed unchanged.
    /// </summary>
    private static string NomRang(string r) => r switch
    {
        "unranked" => T.X("Non classé"), "iron" => T.X("Fer"),
        "bronze" => T.X("Bronze"), "silver" => T.X("Argent"),
        "gold" => T.X("Or"), "platinum" => T.X("Platine"),
        "emerald" => T.X("Émeraude"), "diamond" => T.X("Diamant"),
        "master" => T.X("Maître"), "grandmaster" => T.X("Grand maître"),
        "challenger" => T.X("Challenger"),
        _ => r,
    };

    /// <summary>
    /// Each language name is written in that language and is not passed through T.X.
    /// </summary>
    private static string NomLangue(string l) =>
        l == "fr" ? "Français" : l == "en" ? "English" : l;

    /// <summary>
    /// For example, "  euw " becomes "euw", while "" or "   " becomes null.
    /// </summary>
    private static string? Vide(string s) =>
        string.IsNullOrWhiteSpace(s) ? null : s.Trim();

    private async Task Enregistrer()
    {
        // Empty sets are sent as null rather than as empty lists. For instance, no ticked language
        // gives Langues: null.
        var carte = new CarteJoueur(
            RiotId: Vide(_riotId),
            Serveur: Vide(_serveur),
            PostePrincipal: Vide(_poste1),
            PosteSecondaire: Vide(_poste2),
            RangActuel: Vide(_rang),
            MeilleurRang: Vide(_meilleur),
            Langues: _langues.Count > 0 ? [.. _langues] : null,
            Roles: _rolesLus && _roles.Count > 0 ? [.. _roles] : null);

        // Refreshing and navigating happen only when Agir reports true; otherwise the page stays
        // as it is with the user's edits.
        if (await Agir(() => Api.ModifierCarteJoueurAsync(carte)))
        {
            await Session.RafraichirAsync();   // la coquille reste à jour
            // An empty relative URI resolves to the app's base address.
            Nav.NavigateTo("");
        }
    }

    /// <summary>
    /// Leaves without calling the API, so any unsaved edits are discarded.
    /// </summary>
    private void PlusTard() => Nav.NavigateTo("");
}
