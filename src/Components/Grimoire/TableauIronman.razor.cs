/*
 * Renders an Ironman bracket in which matches are grouped by Tour in ascending order, with each
 * round's matches sorted by Idx. Each match shows both camps with points and a winner mark, then
 * any disqualification, Bo, abandon and infraction notes. Below that comes either the game code
 * with a copy button or a button that asks the parent for the code. The player's matches and camp
 * lines are highlighted by comparing Joueur and RiotId, ignoring case, against camp names and each
 * listed player's Nom or RiotId. Copying and fetching are left to the parent through the SurCopier
 * and SurCode callbacks.
 */
using System.Linq;
using garnevan.sydario.com.Services;
using garnevan.sydario.com.Services.Api;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace garnevan.sydario.com.Components.Grimoire;

public class TableauIronman : ComponentBase
{
    /// <summary>
    /// Order does not matter, since grouping and sorting happen at render; an empty list renders
    /// only the outer div with --tours set to 1.
    /// </summary>
    [Parameter, EditorRequired] public IReadOnlyList<MatchIronman> Matchs { get; set; } = [];

    // Pseudonyme et Riot ID du joueur, pour repérer sa ligne dans le tableau.
    // Aucun des deux renseigné : aucune ligne n'est en relief, le tableau reste lisible.
    [Parameter] public string? Joueur { get; set; }
    [Parameter] public string? RiotId { get; set; }

    /// <summary>Appelé pour obtenir le code de la partie de la rencontre choisie. Seules les
    /// rencontres en cours, où le joueur figure, offrent le lien.</summary>
    [Parameter] public EventCallback<MatchIronman> SurCode { get; set; }

    [Parameter] public EventCallback<string> SurCopier { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "tableau-ironman");
        // Uses the highest Tour value rather than the number of rounds: tours 1, 2 and 4 give 4;
        // an empty list gives 1, and a maximum of 0 or less is raised to 1.
        builder.AddAttribute(2, "style", "--tours: " + Math.Max(1, Matchs.Select(m => m.Tour).DefaultIfEmpty(1).Max()));
        foreach (var tour in Matchs.GroupBy(m => m.Tour).OrderBy(g => g.Key))
        {
            builder.OpenElement(3, "div");
            builder.AddAttribute(4, "class", "tableau-ironman-tour");
            builder.OpenElement(5, "h4");
            builder.AddAttribute(6, "class", "rubrique");
            builder.AddContent(7, T.F("Tour {0}", tour.Key));
            builder.CloseElement();
            foreach (var m in tour.OrderBy(m => m.Idx))
            {
                // The whole match is marked when either camp belongs to the player.
                var lui = EstLui(m.A) || EstLui(m.B);
                builder.OpenElement(8, "div");
                builder.AddAttribute(9, "class", "tableau-ironman-match " + (lui ? "lui" : ""));
                // The non-null Gagnant check stops a camp whose Id is null from counting as the
                // winner when no winner is set.
                builder.AddContent(10, Ligne(m.A, m.Points?.A, m.Gagnant is not null && m.Gagnant == m.A?.Id));
                builder.AddContent(11, Ligne(m.B, m.Points?.B, m.Gagnant is not null && m.Gagnant == m.B?.Id));
                if (m.Disqualifie == true)
                {
                    builder.OpenElement(12, "small");
                    builder.AddAttribute(13, "class", "etiquette sang");
                    builder.AddContent(14, T.X("disqualifié : reprise à revoir"));
                    builder.CloseElement();
                }
                // Bo appears only above one, so BestOf 3 prints Bo3; Infractions is read directly,
                // so the list is expected to be non-null.
                if (m.BestOf > 1 || m.Abandon || m.Infractions.Count > 0)
                {
                    builder.OpenElement(15, "small");
                    builder.AddAttribute(16, "class", "sous-texte");
                    builder.AddContent(17, m.BestOf > 1 ? "Bo" + m.BestOf : "");
                    builder.AddContent(18, m.Abandon ? " · " + T.X("abandon") : "");
                    foreach (var infraction in m.Infractions)
                    {
                        builder.OpenElement(19, "span");
                        builder.AddMarkupContent(20, " ⚠ ");
                        builder.AddContent(21, infraction);
                        builder.CloseElement();
                    }
                    builder.CloseElement();
                }
                // An empty code counts as no code and falls through to the request button.
                if (m.Code is { Length: > 0 } codePartie)
                {
                    builder.OpenElement(22, "div");
                    builder.AddAttribute(23, "class", "tableau-ironman-code");
                    builder.OpenElement(24, "code");
                    builder.AddContent(25, codePartie);
                    builder.CloseElement();
                    builder.AddContent(26, " ");
                    builder.OpenElement(27, "button");
                    builder.AddAttribute(28, "type", "button");
                    builder.AddAttribute(29, "class", "lien-plume");
                    // codePartie is declared inside this iteration, so each button copies its own
                    // match's code.
                    builder.AddAttribute(30, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => SurCopier.InvokeAsync(codePartie)));
                    builder.AddContent(31, T.X("Copier"));
                    builder.CloseElement();
                    builder.CloseElement();
                }
                else if (SurCode.HasDelegate && lui && m.Gagnant is null && m.A is not null && m.B is not null)
                {
                    builder.OpenElement(32, "button");
                    builder.AddAttribute(33, "type", "button");
                    builder.AddAttribute(34, "class", "lien-plume");
                    builder.AddAttribute(35, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => SurCode.InvokeAsync(m)));
                    builder.AddContent(36, T.X("Obtenir le code de la partie"));
                    builder.CloseElement();
                }
                builder.CloseElement();
            }
            builder.CloseElement();
        }
        builder.CloseElement();
    }

    /// <summary>
    /// A null Joueurs list counts as no match, so only the camp name is checked then.
    /// </summary>
    private bool EstLui(CampIronman? c) =>
        c is not null && (Pareil(c.Nom) || (c.Joueurs?.Any(j => Pareil(j.Nom) || Pareil(j.RiotId)) ?? false));

    /// <summary>
    /// Both sides are compared ignoring case, so Foo#EUW matches foo#euw; a null name never
    /// matches.
    /// </summary>
    private bool Pareil(string? nom) =>
        nom is not null && ((Joueur is not null && string.Equals(nom, Joueur, StringComparison.OrdinalIgnoreCase))
                         || (RiotId is not null && string.Equals(nom, RiotId, StringComparison.OrdinalIgnoreCase)));

    /// <summary>Les pseudonymes Riot d'un camp sont au survol : la ligne
    /// montre un nom lisible dans le tableau, et le détail complet à qui passe dessus.
    /// Un seul joueur inscrit n'apporte rien de plus, donc rien à montrer.</summary>
    private RenderFragment Ligne(CampIronman? camp, int? points, bool gagnant) => builder =>
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "tableau-ironman-ligne " + (gagnant ? "gagnant" : "") + " " + (EstLui(camp) ? "lui" : ""));
        // Falls back to Nom for a player with no RiotId; a null value leaves the title attribute
        // out.
        builder.AddAttribute(2, "title", camp?.Joueurs is { Count: > 1 } j ? string.Join(", ", j.Select(x => x.RiotId ?? x.Nom)) : null);
        builder.OpenElement(3, "span");
        // A missing camp shows a dash, and null points leave the score cell empty.
        builder.AddContent(4, camp?.Nom ?? "—");
        builder.CloseElement();
        builder.OpenElement(5, "strong");
        builder.AddContent(6, points?.ToString() ?? "");
        builder.CloseElement();
        builder.CloseElement();
    };
}
