using System.Collections.Generic;
using System.Text.Json;

namespace garnevan.sydario.com.Services
{
    /// <summary>
    /// One parent edge of a tile: `Fm` connects to its parent via `How`.
    /// `Met` and `First` are optional stamps; `Mutual` indicates whether the
    /// reverse relation is also present.
    /// </summary>
    public sealed record MetaLien(
        int? Met,
        long? First,
        string Fm,
        string How,
        bool Mutual);

    /// <summary>
    /// The root record of the living tree: the viewer's flags, options,
    /// edge metadata, layouts, drafts, links and tags.
    /// </summary>
    public sealed record MoiArbre(
        bool Admin,
        IReadOnlyDictionary<string, string> FirstOpts,
        IReadOnlyDictionary<string, string> HowOpts,
        IReadOnlyDictionary<string, MetaLien> Meta,
        int? Since,
        JsonElement? Layouts,
        IReadOnlyList<string> Uneven,
        IReadOnlyDictionary<string, string> Asks,
        string Id,
        bool Inside,
        bool Premium,
        IReadOnlyList<string> Drafts,
        IReadOnlyDictionary<string, string> Links,
        IReadOnlyDictionary<string, IReadOnlyList<string>> Tags);

    /// <summary>
    /// The graph of the living tree (Arbre de choix): the root record,
    /// kind and tag names, nodes, edges and counts.
    /// </summary>
    public sealed record GrapheArbre(
        MoiArbre Me,
        IReadOnlyDictionary<string, string> Kinds,
        IReadOnlyDictionary<string, string> TagNames,
        IReadOnlyList<NoeudArbre> Nodes,
        IReadOnlyList<LienArbre> Edges,
        int? Total,
        int? InTree);
}
