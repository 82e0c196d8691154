/*
 * Shows the Ironman results of one player, loaded from the API whenever the Nom parameter changes.
 * The loaded data and the chosen tab are kept in fields: OnParametersSetAsync fills _ironman and
 * resets _onglet, BuildRenderTree reads both, and the tabs built by Choix write _onglet back when
 * the user picks one. The first tab holds totals over all competitions, and each other tab shows
 * one competition, found by its Id in text form, with its matches below. Nothing at all is
 * rendered until the player has at least one competition.
 */
using garnevan.sydario.com.Services;
using garnevan.sydario.com.Services.Api;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace garnevan.sydario.com.Components.Grimoire
{

public class IronmanProfil : ComponentBase
{
    [Inject] private IApiBriberix Api { get; set; } = default!;
    [Parameter, EditorRequired] public string Nom { get; set; } = "";

    private IronmanJoueur? _ironman;
    /// <summary>
    /// Name of the last fetched player, so a render with an unchanged Nom does not call the API
    /// again.
    /// </summary>
    private string? _lu;
    /// <summary>
    /// Either "resume" or the text form of a competition Id, as produced by Choix.
    /// </summary>
    private string _onglet = "resume";

    protected override async Task OnParametersSetAsync()
    {
        if (Nom == _lu) return;
        // Set before the await, so parameter updates with the same name that arrive during the
        // fetch are ignored. The previous player's data stays in _ironman until the call ends,
        // while the tab is already back on the summary.
        _lu = Nom;
        _onglet = "resume";
        try
        {
            _ironman = await Api.IronmanJoueurAsync(Nom);
        }
        catch (ApiErreur)
        {
            // Only ApiErreur is caught, and it leads to an empty render; other exceptions leave
            // this method.
            _ironman = null;
        }
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        var im = _ironman;
        // Returning before opening any element leaves the component empty, so a missing player, a
        // failed call and a player without competitions all look the same.
        if (im == null || im.Competitions == null || im.Competitions.Count == 0) return;

        builder.OpenElement(0, "section");
        builder.AddAttribute(1, "class", "cadre ironman-profil");

        builder.OpenElement(2, "h2");
        builder.AddAttribute(3, "class", "titre");
        builder.AddContent(4, T.X("Ironman"));
        builder.CloseElement();

        builder.AddMarkupContent(5, "\r\n        ");
        builder.OpenComponent<Onglets>(6);
        builder.AddComponentParameter(7, "Choix", Choix(im));
        builder.AddComponentParameter(8, "Actif", _onglet);
        builder.AddComponentParameter(9, "ActifChanged", EventCallback.Factory.Create<string>(this, valeur =>
        {
            // The callback targets this component, so switching tabs renders it again; the choice
            // is not reported to any parent.
            _onglet = valeur;
        }));
        builder.CloseComponent();

        if (_onglet == "resume")
        {
            // Without a summary, this tab shows only the note about custom games.
            var resume = im.Resume;
            if (resume != null)
            {
                builder.OpenElement(10, "div");
                builder.AddAttribute(11, "class", "gros-chiffres");

                builder.OpenElement(12, "div");
                builder.AddAttribute(13, "class", "gros-chiffre");
                builder.OpenElement(14, "strong");
                builder.AddContent(15, resume.Competitions);
                builder.CloseElement();
                builder.OpenElement(16, "span");
                builder.AddContent(17, T.X("compétitions"));
                builder.CloseElement();
                builder.CloseElement();

                builder.AddMarkupContent(18, "\r\n                    ");
                builder.OpenElement(19, "div");
                builder.AddAttribute(20, "class", "gros-chiffre");
                builder.OpenElement(21, "strong");
                builder.AddContent(22, resume.Victoires);
                // Renders wins over games played, for instance 7 / 12.
                builder.AddContent(23, " / ");
                builder.AddContent(24, resume.Parties);
                builder.CloseElement();
                builder.OpenElement(25, "span");
                builder.AddContent(26, T.X("victoires"));
                builder.CloseElement();
                builder.CloseElement();

                builder.AddMarkupContent(27, "\r\n                    ");
                builder.OpenElement(28, "div");
                builder.AddAttribute(29, "class", "gros-chiffre");
                builder.OpenElement(30, "strong");
                builder.AddContent(31, resume.Titres);
                builder.CloseElement();
                builder.OpenElement(32, "span");
                builder.AddContent(33, T.X("titres"));
                builder.CloseElement();
                builder.CloseElement();

                builder.AddMarkupContent(34, "\r\n                    ");
                builder.OpenElement(35, "div");
                builder.AddAttribute(36, "class", "gros-chiffre");
                builder.OpenElement(37, "strong");
                builder.AddContent(38, resume.Points);
                builder.CloseElement();
                builder.OpenElement(39, "span");
                builder.AddContent(40, T.X("points Ironman"));
                builder.CloseElement();
                builder.CloseElement();

                builder.CloseElement();
            }

            builder.OpenElement(41, "p");
            builder.AddAttribute(42, "class", "sous-texte");
            builder.AddContent(43, T.X("Les parties Ironman sont des parties personnalisées : elles ne comptent pas dans les statistiques classées."));
            builder.CloseElement();
        }
        else
        {
            // Compares against the same Id.ToString() keys that Choix gives the tabs; if none
            // matches, only the title and the tabs are shown.
            var competition = im.Competitions.FirstOrDefault(c => c.Id.ToString() == _onglet);
            if (competition != null)
            {
                builder.OpenElement(44, "p");
                builder.OpenElement(45, "a");
                builder.AddAttribute(46, "href", "ironman/" + competition.Id);
                builder.OpenElement(47, "strong");
                builder.AddContent(48, competition.Nom);
                builder.CloseElement();
                builder.CloseElement();
                builder.AddMarkupContent(49, " · ");
                builder.AddContent(50, competition.Format);
                builder.AddMarkupContent(51, " · ");
                builder.AddContent(52, Pages.Ironman.NomCarte(competition.Carte));
                builder.AddMarkupContent(53, " · ");
                // Converted with ToLocalTime and written as day, full month name and year under
                // the current culture.
                builder.AddContent(54, competition.Debut.ToLocalTime().ToString("d MMMM yyyy"));
                // The place is shown only when set; first place gets the extra "or" class and the
                // champion label, and other places show their number.
                if (competition.Place is int place)
                {
                    builder.OpenElement(55, "span");
                    builder.AddAttribute(56, "class", "etiquette " + (place == 1 ? "or" : ""));
                    builder.AddContent(57, place == 1 ? T.X("Champion") : T.F("{0}e place", place));
                    builder.CloseElement();
                }
                builder.CloseElement();

                builder.AddMarkupContent(58, "\r\n            ");
                builder.OpenElement(59, "p");
                builder.AddAttribute(60, "class", "sous-texte");
                builder.AddContent(61, T.F("{0} victoire(s), {1} défaite(s), {2} points Ironman.", competition.Victoires, competition.Defaites, competition.Points));
                var champions = competition.Champions;
                if (champions != null && champions.Count > 0)
                {
                    builder.OpenElement(62, "span");
                    builder.AddMarkupContent(63, " · ");
                    builder.AddContent(64, T.X("Champions :"));
                    builder.AddContent(65, " ");
                    builder.AddContent(66, string.Join(", ", champions));
                    builder.CloseElement();
                }
                builder.CloseElement();

                var tableau = competition.Tableau;
                // The match table is skipped when the competition has no matches; it also receives
                // Nom, the player this profile is about.
                if (tableau != null && tableau.Count > 0)
                {
                    builder.OpenComponent<TableauIronman>(67);
                    builder.AddComponentParameter(68, "Matchs", tableau);
                    builder.AddComponentParameter(69, "Joueur", Nom);
                    builder.CloseComponent();
                }
            }
        }

        builder.CloseElement();
    }

    private static IReadOnlyList<(string Cle, string Titre)> Choix(IronmanJoueur im)
    {
        // The summary entry always comes first, then one entry per competition in list order,
        // keyed by the Id text so the lookup in BuildRenderTree can find it again.
        var liste = new List<(string, string)> { ("resume", T.X("Résumé")) };
        liste.AddRange(im.Competitions.Select(c => (c.Id.ToString(), c.Nom)));
        return liste;
    }
}
}
