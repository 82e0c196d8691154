/*
 * Code-behind for the Genea page, which shows a member's link tree and can show another member's
 * tree. Display mode and direction come from saved device preferences, and list filters,
 * selections and a zoom stack are kept in fields. Ensemble turns a JSON summary of games two
 * members played together into markup. The static helpers turn JSON elements and tree records into
 * display strings and fall back to a fixed text when a value is missing.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.JSInterop;
using garnevan.sydario.com.Components.Grimoire;
using garnevan.sydario.com.Services;
using Microsoft.Maui.Storage;
using System.Text.Json;

namespace garnevan.sydario.com.Components.Pages;

/// <summary>
/// Généa-LoL : l'arbre des liens de l'utilisateur connecté.
/// Avec un nom dans l'adresse (/genea/Pseudo), le même arbre vu par
/// un autre membre.
/// </summary>
public partial class Genea : PageGrimoire, IAsyncDisposable
{
    [Inject] private IJSRuntime JS { get; set; } = default!;
    [Inject] private ApiGenea Arbre { get; set; } = default!;

    /// <summary>
    /// Read once when the instance is created, falling back to "toile" and "bas" when nothing has
    /// been saved.
    /// </summary>
    string _mode = Preferences.Default.Get("geneaMode", "toile");
    string _sens = Preferences.Default.Get("geneaSens", "bas");
    List<string> _paquet = [];
    (string, string) _couleursChoisi = ("", "");
    List<BlocCarte> _blocs = [];
    string _liste = "classes";

    /// <summary>Le zoom sur une brique de l'arbre : un titre, la sorte du cadre,
    /// et les données du détail (celles du lien entre deux membres).</summary>
    readonly List<ZoomEtat> _pile = [];
    string _phrase1 = "", _phrase2 = "", _note = "";

    // Les filtres de la liste de membres et ce qui s'affiche.
    string _fq = "", _fgenre = "", _fposte = "", _frole = "", _fchamp = "", _fparties = "";
    int _partiesMontrees = 100;
    readonly HashSet<long> _coches = [];
    readonly HashSet<string> _memeChoisis = [];
    string _filtreMeme = "";

    /// <summary>
    /// Renders nothing unless t is an object with a "count" property. The sequence numbers are
    /// constants, so the renderer can match elements between renders; loop bodies reuse the same
    /// numbers on each pass.
    /// </summary>
    RenderFragment Ensemble(JsonElement t) => b =>
    {
        if (t.ValueKind == JsonValueKind.Object && t.TryGetProperty("count", out var n))
        {
            b.OpenElement(0, "div");
            b.AddAttribute(1, "class", "genea-boite");
            b.OpenElement(2, "strong"); b.AddMarkupContent(3, "🎮 "); b.AddContent(4, T.F("Parties ensemble : {0}", n.GetInt32())); b.CloseElement();

            // "first" and "last" are read only when at least one game was played together.
            if (n.GetInt32() > 0)
            {
                b.OpenElement(5, "small");
                b.AddContent(6, T.F("Première : {0} · dernière : {1}",
                    Date(t.GetProperty("first")), Date(t.GetProperty("last"))));
                b.CloseElement();

                if (t.TryGetProperty("peak", out var pic) && pic.ValueKind == JsonValueKind.Array)
                {
                    b.OpenElement(7, "small");
                    // "peak" is read as a pair: a label string followed by a game count.
                    b.AddContent(8, T.F("Le plus de parties : {0} ({1})", pic[0].GetString(), pic[1].GetInt32()));
                    b.CloseElement();
                }

                if (t.TryGetProperty("months", out var mois) && mois.ValueKind == JsonValueKind.Object)
                {
                    // Months are ordered by their key name, so the bars come out in key order.
                    var tous = mois.EnumerateObject().OrderBy(x => x.Name).ToList();
                    // Max is at least 1, so the height division below never divides by zero.
                    var max = Math.Max(1, tous.Count == 0 ? 1 : tous.Max(x => x.Value.GetInt32()));
                    b.OpenElement(9, "div");
                    b.AddAttribute(10, "class", "genea-mois");

                    foreach (var x in tous)
                    {
                        b.OpenElement(11, "i");
                        // Heights are scaled so the busiest month is 60px, with a 6px floor. With
                        // a max of 12, a month with 3 games gives 3*60/12 = 15px, and a month with
                        // 1 game gives 5, which is raised to 6.
                        b.AddAttribute(12, "style", "height: " + Math.Max(6, x.Value.GetInt32() * 60 / max) + "px");
                        b.AddAttribute(13, "title", $"{x.Name} : {x.Value.GetInt32()} partie(s)");
                        b.CloseElement();
                    }

                    b.CloseElement();
                }
            }

            if (t.TryGetProperty("met", out var met) && met.ValueKind == JsonValueKind.Number)
            {
                b.OpenElement(14, "small"); b.AddContent(15, T.F("Connus en {0}", met.GetInt32())); b.CloseElement();
            }

            if (t.TryGetProperty("common", out var c) && c.ValueKind == JsonValueKind.Array && c.GetArrayLength() > 0)
            {
                b.OpenElement(16, "small"); b.AddContent(17, Communs(t)); b.CloseElement();
                b.AddMarkupContent(18, "\n                    ");
                b.OpenElement(19, "ul");
                b.AddAttribute(20, "class", "genea-communs");

                // Only the first eight common players are listed; the "avant" class marks those
                // flagged as "before".
                foreach (var x in c.EnumerateArray().Take(8))
                {
                    b.OpenElement(21, "li");
                    b.AddAttribute(22, "class", x.GetProperty("before").GetBoolean() ? "avant" : "");
                    b.AddContent(23, Texte(x, "name"));
                    b.AddMarkupContent(24, " — ");
                    b.AddContent(25, Date(x.GetProperty("a")));
                    b.AddContent(26, " / ");
                    b.AddContent(27, Date(x.GetProperty("b")));
                    b.CloseElement();
                }

                b.CloseElement();
            }

            b.CloseElement();
        }
    };

    /// <summary>Les visuels du rapport arrivent du site de l'API, pas de
    /// l'application : un chemin relatif reçoit son adresse de base.</summary>
    string Image(string img) => img.StartsWith("http", StringComparison.Ordinal) ? img : $"{Base}{img}";

    /// <summary>
    /// Seven fixed colour values in this order.
    /// </summary>
    static readonly string[] Couleurs =
        ["#b565d8", "#7dffa8", "#ffd76a", "#8fb8ff", "#ff5d5d", "#ff9a3c", "#6f6a78"];

    /// <summary>
    /// The != true test makes this true when the tree, the current member or their links are null,
    /// as well as when the key is absent.
    /// </summary>
    bool HorsDeMesLiens(KeyValuePair<string, string> m) => _toile?.Me?.Links?.ContainsKey(m.Key) != true;

    /// <summary>
    /// The checks run in order: anonymous first, then ids with the "r:" prefix, and only then the
    /// link count.
    /// </summary>
    static string DescriptionNoeud(NoeudArbre n, int liens) =>
        n.Anon ? T.X("Ce membre ne participe pas : nom anonyme, sans lien vers son profil.")
        : n.Id.StartsWith("r:", StringComparison.Ordinal)
            ? T.X("Membre de Riot croisé en partie par un membre.")
            : T.F("{0} lien(s)", liens);

    /// <summary>
    /// True only when a starred edge joins id to the current member, in either direction.
    /// </summary>
    bool LienParfait(string id)
    {
        var me = _toile?.Me;
        return me is not null
            && _toile!.Edges.Any(e => e.Star && (e.A == id || e.B == id) && (e.A == me.Id || e.B == me.Id));
    }

    record struct BlocCarte(string Id, string Title, string Color, int Inside);
    sealed record ZoomEtat(string Titre, string Sorte, JsonElement Donnees);

    /// <summary>
    /// premiere is in Unix milliseconds and is converted to local time. If the first game's year
    /// comes before the year the members met, for example 2019 against 2021, the second message is
    /// shown; otherwise the full date is shown.
    /// </summary>
    static string PremierePartie(long premiere, int? connu)
    {
        var d = DateTimeOffset.FromUnixTimeMilliseconds(premiere).ToLocalTime();
        return connu is null || d.Year >= connu
            ? T.F("🎮 Première partie ensemble gardée : {0}", d.ToString("d MMMM yyyy"))
            : T.F("😂 Vos chemins se sont croisés dès {0} : vous avez joué ensemble avant de vous connaître !", d.Year);
    }

    /// <summary>
    /// The " : kind" suffix is added only when "kind" is a non-empty string.
    /// </summary>
    static string LigneJournal(JsonElement r) =>
        $"{Date(r.GetProperty("at"))} · {Texte(r, "a")} → {Texte(r, "b")} · {Texte(r, "action")}" + (Texte(r, "kind") is { Length: > 0 } k ? " : " + k : "");

    /// <summary>
    /// Parts that come out empty are dropped before joining. For example, positions ["top","mid"]
    /// with no champions give "top/mid". A position whose mapping through R is null keeps its raw
    /// value.
    /// </summary>
    string DetailClasse(ClasseArbre c) => c.Member != true ? T.X("pas inscrit (pour toi seul)")
        : string.Join(" · ", new[]
        {
            string.Join("/", (c.Pos ?? []).Select(p => R?.Poste(p) ?? p)),
            string.Join(", ", c.Champs ?? [])
        }.Where(x => x.Length > 0)) + (c.Met is { } n ? " · " + T.F("connu en {0}", n) : "");

    /// <summary>
    /// Uses the array's first element as the name and falls back to the key when the array is empty
    /// or that element is null.
    /// </summary>
    static string NomBranche(string cle, JsonElement v) =>
        v.ValueKind == JsonValueKind.Array && v.GetArrayLength() > 0 ? v[0].GetString() ?? cle : cle;
    /// <summary>
    /// A missing or non-string property gives "".
    /// </summary>
    static string Texte(JsonElement e, string cle) => e.TryGetProperty(cle, out var v) && v.ValueKind == JsonValueKind.String ? v.GetString() ?? "" : "";
    static string Chemin(JsonElement v) => v.TryGetProperty("path", out var p) && p.GetArrayLength() > 0
        ? string.Join(" → ", p.EnumerateArray().Select(x => Texte(x, "name"))) : T.X("Aucun chemin dans la toile publique pour l'instant.");
    /// <summary>
    /// The "before" wording is chosen only when commonBefore is a number greater than zero.
    /// </summary>
    static string Communs(JsonElement t) => t.TryGetProperty("commonBefore", out var n) && n.ValueKind == JsonValueKind.Number && n.GetInt32() > 0
        ? T.F("🔀 Ils auraient pu se rencontrer avant : {0} joueur(s) en commun avant leur première partie ensemble", n.GetInt32()) : T.X("Joueurs en commun");

    /// <summary>
    /// Passes true unless the current choice is "oui", including when _moi is null, so each call
    /// flips participation.
    /// </summary>
    Task BasculerParticipation() => Participer(_moi?.Choix != "oui");
}
