/*
 * Shows the live matches of the kind given by `Sorte`, each with its players and a `SignalerMatch`
 * control. When `Id` is set, it keeps only the matches whose JSON reference carries that id. The
 * list is fetched again on every parameter change, and an API error empties it. When the list is
 * empty, nothing is rendered at all.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using garnevan.sydario.com.Services;
using garnevan.sydario.com.Services.Api;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;

namespace garnevan.sydario.com.Components.Grimoire;

public class MatchsEnDirect : ComponentBase
{
    /// <summary>
    /// Starts empty so nothing renders before the first fetch completes.
    /// </summary>
    private IReadOnlyList<MatchEnDirect> _matchs = Array.Empty<MatchEnDirect>();

    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        if (_matchs.Count > 0)
        {
            __builder.OpenElement(0, "section");
            __builder.AddAttribute(1, "class", "cadre");
            __builder.OpenElement(2, "h2");
            __builder.AddAttribute(3, "class", "titre");
            __builder.AddContent(4, T.X("Matchs en direct"));
            __builder.CloseElement();
            __builder.AddMarkupContent(5, "\n        ");
            __builder.OpenElement(6, "ul");
            __builder.AddAttribute(7, "class", "liste matchs-en-direct");
            foreach (MatchEnDirect match in _matchs)
            {
                __builder.OpenElement(8, "li");
                __builder.OpenElement(9, "span");
                __builder.AddAttribute(10, "class", "liste-corps");
                __builder.OpenElement(11, "strong");
                __builder.AddContent(12, match.Match);
                __builder.CloseElement();
                __builder.AddMarkupContent(13, "\n                        ");
                __builder.OpenElement(14, "span");
                __builder.AddAttribute(15, "class", "sous-texte");
                __builder.AddMarkupContent(16, " · ");
                // Each player appears by Riot ID when one is present, otherwise by name; a null
                // player list gives an empty string.
                __builder.AddContent(17, string.Join(", ", (match.Joueurs ?? Array.Empty<JoueurResume>()).Select(j => j.Riot?.RiotId ?? j.Nom)));
                __builder.CloseElement();
                __builder.CloseElement();
                __builder.AddMarkupContent(18, "\n                    ");
                __builder.OpenComponent<SignalerMatch>(19);
                __builder.AddComponentParameter(20, "Sorte", match.Sorte);
                __builder.AddComponentParameter(21, "Ref", match.Ref);
                __builder.AddComponentParameter(22, "Joueurs", match.Joueurs ?? Array.Empty<JoueurResume>());
                __builder.AddComponentParameter(23, "MoiId", MoiId);
                __builder.AddComponentParameter(24, "Libelle", T.X("Signaler ce match"));
                __builder.CloseComponent();
                __builder.CloseElement();
            }
            __builder.CloseElement();
            __builder.CloseElement();
        }
    }
    /// <summary>
    /// Passed both to the API query and to each `SignalerMatch`.
    /// </summary>
    [Parameter]
    [EditorRequired]
    public string Sorte { get; set; } = "";

    /// <summary>
    /// When set, restricts the list to matches whose reference carries this id.
    /// </summary>
    [Parameter]
    public long? Id { get; set; }

    [Parameter]
    public long? MoiId { get; set; }

    [Inject]
    private IApiBriberix Api { get; set; } = null!;

    /// <summary>
    /// Refetches on every parameter change, so a new `Sorte` or `Id` replaces the list instead of
    /// filtering an older one.
    /// </summary>
    protected override async Task OnParametersSetAsync()
    {
        try
        {
            IReadOnlyList<MatchEnDirect> tous = await Api.MatchsEnDirectAsync(Sorte);
            // For example, a `Ref` of {"id":42} matches an `Id` of 42. References that yield no id
            // give null and never match.
            _matchs = Id is { } id
                ? tous.Where(m => IdDe(m.Ref) == id).ToList()
                : tous;
        }
        catch (ApiErreur)
        {
            _matchs = Array.Empty<MatchEnDirect>();
        }
    }

    /// <summary>
    /// Returns the id only when the reference is a JSON object whose "id" is an integer that fits
    /// in a long. {"id":"42"}, {"id":4.5}, a bare array, and text that is not JSON all give null.
    /// </summary>
    private static long? IdDe(string reference)
    {
        try
        {
            using JsonDocument document = JsonDocument.Parse(reference);
            return document.RootElement.ValueKind == JsonValueKind.Object
                       && document.RootElement.TryGetProperty("id", out JsonElement element)
                       && element.TryGetInt64(out long id)
                ? id
                : null;
        }
        catch (JsonException)
        {
            return null;
        }
    }
}
