/*
 * Loads the signed-in player's current matches once, when the component initializes, and renders
 * one section per match: the match kind, its title, the two sides' names, the game code when there
 * is one, and a SignalerMatch child that receives every player of both sides. The same API call
 * also returns the report motives, which are stored once and handed unchanged to every
 * SignalerMatch. If the call throws ApiErreur, the list stays empty, so the component renders
 * nothing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using garnevan.sydario.com.Services;
using garnevan.sydario.com.Services.Api;

namespace garnevan.sydario.com.Components.Grimoire;

/// <summary>
/// Le match en cours du joueur - ses propres matchs seulement. Un joueur n'en
/// a normalement pas plusieurs à la fois, mais il peut y en avoir : chacun est
/// montré, avec son code de partie et de quoi le signaler. Sans match en
/// cours, rien n'est affiché. La lecture se fait une seule fois, dans
/// OnInitializedAsync, pas à chaque rendu.
///
/// The player's current match - their own matches only. A player doesn't
/// normally have several at once, but they can: each is shown, with its game
/// code and a way to report it. With no current match, nothing is shown. The
/// read happens once, in OnInitializedAsync, not on every render.
/// </summary>
public class MonMatchEnCours : ComponentBase
{
    /// <summary>
    /// Session is used only to pass the current player's id to SignalerMatch; MoiId is null when
    /// Session.Moi is null.
    /// </summary>
    [Inject] private SessionBriberix Session { get; set; } = null!;
    [Inject] private Services.Api.IApiBriberix Api { get; set; } = null!;

    /// <summary>
    /// Starts empty, so the render before the API call completes produces nothing, and an empty
    /// answer renders nothing either.
    /// </summary>
    private IReadOnlyList<MatchEnCours> _matchs = Array.Empty<MatchEnCours>();

    protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
    {
        foreach (MatchEnCours m in _matchs)
        {
            __builder.OpenElement(0, "section");
            __builder.AddAttribute(1, "class", "cadre match-en-cours mon-match-signaler");
            __builder.AddAttribute(2, "b-ht9v6qgij9");
            __builder.OpenElement(3, "p");
            __builder.AddAttribute(4, "class", "rubrique");
            __builder.AddAttribute(5, "b-ht9v6qgij9");
            __builder.AddMarkupContent(6, "<span class=\"pastille-direct\" b-ht9v6qgij9></span> ");
            __builder.AddContent(7, T.X("Mon match en cours"));
            __builder.AddMarkupContent(8, " · ");
            __builder.AddContent(9, Sorte(m.Sorte));
            __builder.CloseElement();
            __builder.AddMarkupContent(10, "\n        ");
            __builder.OpenElement(11, "h2");
            __builder.AddAttribute(12, "class", "titre");
            __builder.AddAttribute(13, "b-ht9v6qgij9");
            __builder.AddContent(14, m.Match);
            __builder.CloseElement();
            __builder.AddMarkupContent(15, "\n        ");
            __builder.OpenElement(16, "div");
            __builder.AddAttribute(17, "class", "affrontement");
            __builder.AddAttribute(18, "b-ht9v6qgij9");
            __builder.OpenElement(19, "span");
            __builder.AddAttribute(20, "class", "camp");
            __builder.AddAttribute(21, "b-ht9v6qgij9");
            __builder.OpenElement(22, "strong");
            __builder.AddAttribute(23, "b-ht9v6qgij9");
            // Noms returns "?" for a null or empty side. The opponents' column goes through the
            // same helper.
            __builder.AddContent(24, Noms(m.Camp));
            __builder.CloseElement();
            __builder.OpenElement(25, "small");
            __builder.AddAttribute(26, "class", "sous-texte");
            __builder.AddAttribute(27, "b-ht9v6qgij9");
            __builder.AddContent(28, T.X("mon camp"));
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.AddMarkupContent(29, "\n            ");
            __builder.OpenElement(30, "span");
            __builder.AddAttribute(31, "class", "contre");
            __builder.AddAttribute(32, "b-ht9v6qgij9");
            __builder.AddContent(33, T.X("contre"));
            __builder.CloseElement();
            __builder.AddMarkupContent(34, "\n            ");
            __builder.OpenElement(35, "span");
            __builder.AddAttribute(36, "class", "camp");
            __builder.AddAttribute(37, "b-ht9v6qgij9");
            __builder.OpenElement(38, "strong");
            __builder.AddAttribute(39, "b-ht9v6qgij9");
            __builder.AddContent(40, Noms(m.Adversaires));
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.CloseElement();

            // The code paragraph appears only for a non-null, non-empty code. A null or "" code
            // leaves the section without it.
            string? code = m.Code;
            if (code is { Length: > 0 })
            {
                __builder.OpenElement(41, "p");
                __builder.AddAttribute(42, "b-ht9v6qgij9");
                __builder.AddContent(43, T.X("Code de la partie :"));
                __builder.AddContent(44, " ");
                __builder.OpenElement(45, "strong");
                __builder.AddAttribute(46, "class", "code-partie");
                __builder.AddAttribute(47, "b-ht9v6qgij9");
                __builder.AddContent(48, code);
                __builder.CloseElement();
                __builder.CloseElement();
            }

            // Both sides are merged into a single list, with a null side counted as empty. For
            // example, two teammates and null opponents give SignalerMatch two players.
            IReadOnlyList<JoueurResume> joueurs =
                [.. (m.Camp ?? Array.Empty<JoueurResume>()), .. (m.Adversaires ?? Array.Empty<JoueurResume>())];
            __builder.OpenComponent<SignalerMatch>(49);
            __builder.AddComponentParameter(50, "Sorte", m.Sorte);
            __builder.AddComponentParameter(51, "Ref", m.Ref);
            __builder.AddComponentParameter(52, "Joueurs", joueurs);
            __builder.AddComponentParameter(53, "Motifs", _motifs);
            __builder.AddComponentParameter(54, "MoiId", Session.Moi?.Id);
            __builder.CloseComponent();
            __builder.CloseElement();
        }
    }

    protected override async Task OnInitializedAsync()
    {
        try
        {
            // One request yields both the matches and the motives, so the two stay consistent with
            // each other.
            MesMatchsEnCours lus = await Api.MesMatchsEnCoursAsync();
            // A null Matchs is turned into an empty list, so BuildRenderTree can loop over it
            // without a null check.
            _matchs = lus.Matchs ?? Array.Empty<MatchEnCours>();
            _motifs = lus.Motifs;
        }
        catch (ApiErreur)
        {
            _matchs = Array.Empty<MatchEnCours>();
        }
    }

    /// <summary>
    /// Declared after its use, but it is still a plain field. It stays null until a load succeeds
    /// and is then passed as-is to each SignalerMatch.
    /// </summary>
    private IReadOnlyDictionary<string, string>? _motifs;

    /// <summary>
    /// Each player is shown by their Riot id when one is present, and by Nom otherwise. Names are
    /// joined with ", ", so a side with one player of each kind reads "RiotId, Nom".
    /// </summary>
    private static string Noms(IReadOnlyList<JoueurResume>? j) =>
        j is not { Count: > 0 } ? "?" : string.Join(", ", j.Select(x => x.Riot?.RiotId ?? x.Nom));

    /// <summary>
    /// Three known match kinds get translated labels. Any other key is shown raw rather than
    /// hidden.
    /// </summary>
    private static string Sorte(string s) => s switch
    {
        "ironman" => T.X("Ironman"),
        "cup" => T.X("Cup du samedi"),
        "tournoi" => T.X("Tournoi d'organisation"),
        _ => s,
    };
}
