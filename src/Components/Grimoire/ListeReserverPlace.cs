/*
 * Admin panel for the "Réserver ma place" list. It loads a view from the API on initialisation
 * that says whether the Cups are closed and which players hold a place. It offers two actions:
 * toggling the Cups open or closed, and removing one player. Each action takes two clicks, a first
 * click that arms a prompt and a second that sends the request. Both go through `Agir`, which
 * blocks overlapping calls and replaces the whole view with the one the server returns. It then
 * clears the pending prompts and writes the outcome into the `Bandeau` banner as an error or an
 * info message.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using garnevan.sydario.com.Services;
using garnevan.sydario.com.Services.Api;
using System;
using System.Collections.Generic;
using System.Text.Json;
using System.Threading.Tasks;

namespace garnevan.sydario.com.Components.Grimoire;

public class ListeReserverPlace : ComponentBase
{
    /// <summary>
    /// Stays null when the initial load failed or was skipped; the render then shows only the
    /// "server did not respond" paragraph and no controls.
    /// </summary>
    private ListeCupsAdmin? _vue;
    private string? _erreur;
    private string? _info;
    /// <summary>
    /// True while an `Agir` request is in flight; it disables every button and makes any second
    /// `Agir` call return at once.
    /// </summary>
    private bool _occupe;
    // Confirmation en deux temps : basculer la liste coupe les votes et les
    // inscriptions, des deux cotes d'un seul clic c'est dangereux.
    private bool _confirmer;
    /// <summary>
    /// Id of the row whose "Retirer" was clicked once; only that row shows "Confirmer". Null means
    /// no removal is pending.
    /// </summary>
    private long? _retirer;
    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        __builder.OpenElement(0, "section");
        __builder.AddAttribute(1, "class", "cadre modes-paiement");
        __builder.OpenElement(2, "h2");
        __builder.AddAttribute(3, "class", "titre");
        __builder.AddContent(4, T.X("Liste « Réserver ma place »"));
        __builder.CloseElement();
        __builder.AddMarkupContent(5, "\n    ");
        __builder.OpenComponent<Bandeau>(6);
        __builder.AddComponentParameter(7, "Erreur", _erreur);
        __builder.AddComponentParameter(8, "Info", _info);
        __builder.CloseComponent();
        if (_vue is null)
        {
            __builder.OpenElement(9, "p");
            __builder.AddAttribute(10, "class", "vide");
            __builder.AddContent(11, T.X("Le serveur n\'a pas répondu pour ce réglage."));
            __builder.CloseElement();
        }
        else
        {
            __builder.OpenElement(12, "p");
            if (_vue.Fermees)
            {
                __builder.OpenElement(13, "strong");
                __builder.AddMarkupContent(14, "🔒 ");
                __builder.AddContent(15, T.X("Les Cups sont fermées pour le moment."));
                __builder.CloseElement();
                __builder.AddContent(16, T.X("Les joueurs peuvent seulement réserver leur place dans la liste."));
            }
            else
            {
                __builder.OpenElement(17, "strong");
                __builder.AddMarkupContent(18, "🏆 ");
                __builder.AddContent(19, T.X("Les Cups sont ouvertes."));
                __builder.CloseElement();
                __builder.AddContent(20, T.X("Les équipes votent et s\'inscrivent comme d\'habitude."));
            }
            __builder.CloseElement();
            __builder.AddMarkupContent(21, "\n        ");
            __builder.OpenElement(22, "div");
            __builder.AddAttribute(23, "class", "ligne-actions");
            // The prompt wording follows the current state: when the Cups are closed the question
            // is about opening them, otherwise about closing them.
            if (_confirmer)
            {
                __builder.OpenElement(24, "span");
                __builder.AddContent(25, _vue.Fermees ? T.X("Ouvrir les Cups à tout le monde ?") : T.X("Fermer toutes les Cups ? Les votes et les inscriptions seront refusés."));
                __builder.CloseElement();
                __builder.AddMarkupContent(26, "\n                ");
                __builder.OpenElement(27, "button");
                __builder.AddAttribute(28, "class", "bouton-plume");
                __builder.AddAttribute(29, "type", "button");
                __builder.AddAttribute(30, "disabled", _occupe);
                __builder.AddAttribute(31, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Basculer()));
                __builder.AddContent(32, T.X("Oui"));
                __builder.CloseElement();
                __builder.AddMarkupContent(33, "\n                ");
                __builder.OpenElement(34, "button");
                __builder.AddAttribute(35, "class", "bouton-plume");
                __builder.AddAttribute(36, "type", "button");
                __builder.AddAttribute(37, "disabled", _occupe);
                // "Non" only drops the prompt; no request is sent.
                __builder.AddAttribute(38, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => _confirmer = false));
                __builder.AddContent(39, T.X("Non"));
                __builder.CloseElement();
            }
            else
            {
                __builder.OpenElement(40, "button");
                __builder.AddAttribute(41, "class", "bouton-plume");
                __builder.AddAttribute(42, "type", "button");
                __builder.AddAttribute(43, "disabled", _occupe);
                __builder.AddAttribute(44, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => _confirmer = true));
                __builder.AddContent(45, _vue.Fermees ? T.X("Ouvrir les Cups") : T.X("Fermer les Cups"));
                __builder.CloseElement();
            }
            __builder.CloseElement();
            __builder.OpenElement(46, "h3");
            __builder.AddAttribute(47, "class", "titre");
            __builder.AddContent(48, T.F("{0} joueur(s) dans la liste", _vue.Joueurs.Count));
            __builder.CloseElement();
            if (_vue.Joueurs.Count == 0)
            {
                __builder.OpenElement(49, "p");
                __builder.AddAttribute(50, "class", "vide");
                __builder.AddContent(51, T.X("Personne n\'a encore réservé sa place."));
                __builder.CloseElement();
            }
            else
            {
                __builder.OpenElement(52, "div");
                __builder.AddAttribute(53, "class", "tableau-defilant");
                __builder.OpenElement(54, "table");
                __builder.AddAttribute(55, "class", "manuscrit");
                __builder.OpenElement(56, "thead");
                __builder.OpenElement(57, "tr");
                __builder.OpenElement(58, "th");
                __builder.AddContent(59, T.X("N°"));
                __builder.CloseElement();
                __builder.OpenElement(60, "th");
                __builder.AddContent(61, T.X("Joueur"));
                __builder.CloseElement();
                __builder.OpenElement(62, "th");
                __builder.AddContent(63, T.X("Rang"));
                __builder.CloseElement();
                __builder.OpenElement(64, "th");
                __builder.AddContent(65, T.X("Cup"));
                __builder.CloseElement();
                __builder.OpenElement(66, "th");
                __builder.AddContent(67, T.X("Équipe"));
                __builder.CloseElement();
                __builder.OpenElement(68, "th");
                __builder.AddContent(69, T.X("Réservé le"));
                __builder.CloseElement();
                __builder.AddMarkupContent(70, "<th></th>");
                __builder.CloseElement();
                __builder.CloseElement();
                __builder.AddMarkupContent(71, "\n                    ");
                __builder.OpenElement(72, "tbody");
                foreach (PlaceListeCups joueur in _vue.Joueurs)
                {
                    __builder.OpenElement(73, "tr");
                    __builder.OpenElement(74, "td");
                    __builder.AddContent(75, joueur.Numero);
                    __builder.CloseElement();
                    __builder.AddMarkupContent(76, "\n                                ");
                    __builder.OpenElement(77, "td");
                    __builder.OpenElement(78, "a");
                    // Links by account name and falls back to the display name when there is none;
                    // escaping keeps it a single path segment, e.g. "a b/c" becomes
                    // "joueurs/a%20b%2Fc".
                    __builder.AddAttribute(79, "href", "joueurs/" + Uri.EscapeDataString(joueur.Utilisateur ?? joueur.Nom));
                    __builder.AddContent(80, joueur.Nom);
                    __builder.CloseElement();
                    __builder.CloseElement();
                    __builder.AddMarkupContent(81, "\n                                ");
                    __builder.OpenElement(82, "td");
                    __builder.AddContent(83, joueur.Rang ?? "—");
                    __builder.CloseElement();
                    __builder.AddMarkupContent(84, "\n                                ");
                    __builder.OpenElement(85, "td");
                    // Prefers the cup's display name, then its raw identifier, then a dash.
                    __builder.AddContent(86, joueur.NomCup ?? joueur.Cup ?? "—");
                    __builder.CloseElement();
                    __builder.AddMarkupContent(87, "\n                                ");
                    __builder.OpenElement(88, "td");
                    // A team with a tag shows as name plus bracketed tag, e.g. Nom "Lynx" and Tag
                    // "LYX" give "Lynx [LYX]"; an empty tag shows the name alone, and no team
                    // shows a dash.
                    __builder.AddContent(89, joueur.Equipe is { } e ? (!string.IsNullOrEmpty(e.Tag) ? e.Nom + " [" + e.Tag + "]" : e.Nom) : "—");
                    __builder.CloseElement();
                    __builder.AddMarkupContent(90, "\n                                ");
                    __builder.OpenElement(91, "td");
                    // Converted to the local time of the machine doing the render; the month
                    // abbreviation follows the current culture.
                    __builder.AddContent(92, joueur.InscritLe?.ToLocalTime().ToString("d MMM HH:mm") ?? "—");
                    __builder.CloseElement();
                    __builder.AddMarkupContent(93, "\n                                ");
                    __builder.OpenElement(94, "td");
                    long? retirer = _retirer;
                    long id = joueur.Id;
                    // The `HasValue` test is needed because `GetValueOrDefault` turns a null
                    // `_retirer` into 0, which would otherwise put a row with id 0 in confirm
                    // mode.
                    if (retirer.GetValueOrDefault() == id && retirer.HasValue)
                    {
                        __builder.OpenElement(95, "button");
                        __builder.AddAttribute(96, "class", "bouton-plume");
                        __builder.AddAttribute(97, "type", "button");
                        __builder.AddAttribute(98, "disabled", _occupe);
                        __builder.AddAttribute(99, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Retirer(joueur)));
                        __builder.AddContent(100, T.X("Confirmer"));
                        __builder.CloseElement();
                    }
                    else
                    {
                        __builder.OpenElement(101, "button");
                        __builder.AddAttribute(102, "class", "bouton-plume");
                        __builder.AddAttribute(103, "type", "button");
                        __builder.AddAttribute(104, "disabled", _occupe);
                        // Arming another row moves the pending confirmation there, so at most one
                        // row asks for confirmation at a time.
                        __builder.AddAttribute(105, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => _retirer = joueur.Id));
                        __builder.AddContent(106, T.X("Retirer"));
                        __builder.CloseElement();
                    }
                    __builder.CloseElement();
                    __builder.CloseElement();
                }
                __builder.CloseElement();
                __builder.CloseElement();
                __builder.CloseElement();
            }
        }
        __builder.CloseElement();
    }
    /// <summary>
    /// Any `ApiErreur` whose code is "bientot" is swallowed without a banner, leaving `_vue` null.
    /// Other codes put their message in the banner. Exceptions of any other type propagate.
    /// </summary>
    protected override async Task OnInitializedAsync()
    {
        try
        {
            _vue = await Api.ListeCupsAdminAsync();
        }
        catch (ApiErreur e) when (e.Code != "bientot")
        {
            _erreur = e.Message;
        }
        catch (ApiErreur)
        {
        }
    }

    /// <summary>
    /// Runs one mutating request. The server's updated view becomes the new `_vue` and `succes`
    /// becomes the info message.
    /// </summary>
    private async Task Agir(Func<Task<ListeCupsAdmin>> action, string succes)
    {
        if (_occupe)
        {
            return;
        }
        _occupe = true;
        // Both messages are cleared first so a banner from an earlier action does not linger
        // beside the new outcome.
        _erreur = _info = null;
        try
        {
            // On failure `_vue` keeps its previous value, so the list still shows the last known
            // state.
            _vue = await action();
            _info = succes;
        }
        catch (ApiErreur e)
        {
            _erreur = e.Message;
        }
        finally
        {
            // Runs on success and on failure alike, so a failed request also closes the open
            // prompt and the pending removal.
            _occupe = false;
            _confirmer = false;
            _retirer = null;
        }
    }

    private async Task Basculer()
    {
        // The target state is read before the call; the null-forgiving operator relies on the
        // toggle button being rendered only when `_vue` is set.
        bool fermer = !_vue!.Fermees;
        await Agir(() => Api.FermerCupsAsync(fermer), fermer ? T.X("Les Cups sont fermées.") : T.X("Les Cups sont ouvertes."));
        // Runs after `Agir` whatever its outcome, including when `Agir` returned early because
        // another request was in flight.
        await Session.RelireReferentielAsync();
    }

    /// <summary>
    /// The success message is built from the row's name before the request is sent.
    /// </summary>
    private Task Retirer(PlaceListeCups joueur) => Agir(
        () => Api.RetirerDeListeCupsAsync(joueur.Id),
        T.F("{0} est retiré de la liste.", joueur.Nom));

    [Inject]
    private Services.SessionBriberix Session { get; set; } = null!;

    [Inject]
    private IApiBriberix Api { get; set; } = null!;
}
