/*
 * Builds a player's statistics view by hand in BuildRenderTree rather than from markup, choosing
 * one of three outcomes from the Stats parameter: a loading placeholder, a notice that no Riot
 * account is linked, or the full view. The full view always shows the rank cards and, when a
 * summary is present, the recent form, the grade histogram, the records and the champions table.
 * The Partie helper builds the clickable card used for the best game and for each record. The form
 * buttons and those cards both raise SurPartie with the game's Id, so the parent decides how a
 * game is opened.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using garnevan.sydario.com.Services;

namespace garnevan.sydario.com.Components.Grimoire;

/// <summary>Les statistiques d'un joueur — bilan de ses parties gardées, records et champions.</summary>
public class StatistiquesJoueurVue : ComponentBase
{
    /// <summary>
    /// Null means the data is still loading, and the whole render is then replaced by the
    /// Chargement component.
    /// </summary>
    [Parameter] public Services.Api.StatistiquesJoueur? Stats { get; set; }
    /// <summary>Déclenché quand on ouvre une partie.</summary>
    [Parameter] public EventCallback<string> SurPartie { get; set; }
    [Inject] private DataDragon Dd { get; set; } = null!;

    /// <summary>
    /// Sequence numbers are fixed literals tied to each source position so the renderer can match
    /// frames between renders. Inside loops the same numbers repeat on every iteration, and any new
    /// element needs its own unused number.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        // While Stats is null, only Chargement is drawn, with Cadres set to 2, and the method
        // returns early.
        if (Stats is null) { __builder.OpenComponent<Chargement>(0); __builder.AddComponentParameter(1, "Cadres", 2); __builder.CloseComponent(); return; }
        // An unlinked account gets a single section with a message and an early return, so
        // everything below can assume a linked account.
        if (!Stats.CompteRiotLie) { __builder.OpenElement(2, "section"); __builder.AddAttribute(3, "class", "cadre"); __builder.OpenElement(4, "p"); __builder.AddAttribute(5, "class", "vide-grand"); __builder.AddContent(6, T.X("Ce joueur n'a pas encore lié de compte Riot : pas de statistiques.")); __builder.CloseElement(); __builder.CloseElement(); return; }
        // The summary may be null. The rank cards below are still drawn, and the rest is guarded
        // by the test on b further down.
        var b = Stats.Bilan;

        __builder.OpenElement(7, "div"); __builder.AddAttribute(8, "class", "rangs");
        // Three cards in a fixed order: Solo/Duo, Flex and the season peak. Any of the three ranks
        // may be null and is still passed to TexteParties.Rang.
        foreach (var (nom, r) in new[] { (T.X("Classé Solo/Duo"), Stats.SoloDuo), (T.X("Classé Flex"), Stats.Flex), (T.X("Sommet de la saison"), Stats.Sommet) })
        {
            __builder.OpenElement(9, "div"); __builder.AddAttribute(10, "class", "carte-rang");
            __builder.OpenElement(11, "span"); __builder.AddAttribute(12, "class", "rubrique"); __builder.AddContent(13, nom); __builder.CloseElement();
            __builder.AddMarkupContent(14, "\n                ");
            __builder.OpenElement(15, "strong"); __builder.AddContent(16, TexteParties.Rang(r)); __builder.CloseElement();
            // The win/loss line appears only when the rank exists and has games, so a rank with
            // Parties = 0 shows just its rank text.
            if (r is not null && r.Parties > 0) { __builder.OpenElement(17, "span"); __builder.AddAttribute(18, "class", "sous-texte"); __builder.AddContent(19, r.Wins); __builder.AddMarkupContent(20, " V · "); __builder.AddContent(21, r.Losses); __builder.AddMarkupContent(22, " D · "); __builder.AddContent(23, TexteParties.Pourcent(r.Taux)); __builder.CloseElement(); }
            __builder.CloseElement();
        }
        // A fourth card for the account itself, whose heading is static markup.
        __builder.OpenElement(24, "div"); __builder.AddAttribute(25, "class", "carte-rang"); __builder.AddMarkupContent(26, "<span class=\"rubrique\">Compte</span>\n            ");
        // A null level is shown as an em dash instead of a number.
        __builder.OpenElement(27, "strong"); __builder.AddContent(28, "Niveau "); __builder.AddContent(29, Stats.Niveau?.ToString() ?? "—"); __builder.CloseElement();
        __builder.AddMarkupContent(30, "\n            ");
        // A null game count is shown as 0, and the update time is appended only when MisAJourLe
        // has a value.
        __builder.OpenElement(31, "span"); __builder.AddAttribute(32, "class", "sous-texte"); __builder.AddContent(33, T.F("{0} parties gardées", Stats.Parties ?? 0)); __builder.AddContent(34, Stats.MisAJourLe is { } d ? " · " + T.F("mis à jour {0}", TexteParties.Quand(d)) : ""); __builder.CloseElement();
        __builder.CloseElement(); // carte-rang
        __builder.CloseElement(); // div.rangs

        if (b is not null)
        {
            // A two-column grid holding the form and records sections. It is closed after the
            // records, so the Champions section sits below it.
            __builder.OpenElement(35, "div"); __builder.AddAttribute(36, "class", "grille-2");

            // La forme
            __builder.OpenElement(37, "section"); __builder.AddAttribute(38, "class", "cadre");
            __builder.OpenElement(39, "h2"); __builder.AddAttribute(40, "class", "titre"); __builder.AddContent(41, T.X("La forme")); __builder.CloseElement();
            __builder.AddMarkupContent(42, "\n                ");
            __builder.OpenElement(43, "div"); __builder.AddAttribute(44, "class", "forme");
            // A null Form list produces no buttons and leaves the container empty.
            foreach (var f in b.Form ?? [])
            {
                // The Id is read into a local so the click lambda carries this game's Id.
                var id = f.Id;
                // The class suffix "v" or "d" marks a win or a loss, and the tooltip combines the
                // result with the champion name.
                __builder.OpenElement(45, "button"); __builder.AddAttribute(46, "type", "button"); __builder.AddAttribute(47, "class", "forme-partie " + (f.Win ? "v" : "d")); __builder.AddAttribute(48, "title", (f.Win ? T.X("Victoire") : T.X("Défaite")) + " · " + Dd.Nom(f.Champ));
                // The callback is created with this component as receiver, so after SurPartie
                // completes the component is re-rendered.
                __builder.AddAttribute(49, "onclick", EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, () => SurPartie.InvokeAsync(id)));
                __builder.OpenElement(50, "img"); __builder.AddAttribute(51, "src", Dd.ImageChampion(f.Champ)); __builder.AddAttribute(52, "alt", Dd.Nom(f.Champ)); __builder.AddAttribute(53, "loading", "lazy"); __builder.CloseElement();
                __builder.CloseElement();
            }
            __builder.CloseElement();
            __builder.AddMarkupContent(54, "\n                ");
            __builder.OpenElement(55, "p");
            // The current streak is shown only when N is above zero. For example, N = 3 with Win
            // false reads as "3 défaite(s)" with class texte-d.
            if (b.Streak is { N: > 0 } sr)
            {
                __builder.OpenElement(56, "span"); __builder.AddContent(57, T.X("Série en cours :")); __builder.AddContent(58, " ");
                __builder.OpenElement(59, "strong"); __builder.AddAttribute(60, "class", sr.Win ? "texte-v" : "texte-d"); __builder.AddContent(61, sr.Win ? T.F("{0} victoire(s)", sr.N) : T.F("{0} défaite(s)", sr.N));
                __builder.CloseElement();
                __builder.CloseElement();
            }
            // The best streak is tested separately from the current streak, so the paragraph can
            // hold either, both or neither.
            if (b.BestStreak is { } bs) { __builder.OpenElement(62, "span"); __builder.AddContent(63, T.X("· meilleure série :")); __builder.AddContent(64, " "); __builder.OpenElement(65, "strong"); __builder.AddContent(66, T.F("{0} victoires", bs)); __builder.CloseElement(); __builder.CloseElement(); }
            __builder.CloseElement();

            __builder.AddMarkupContent(67, "\n\n                ");
            // A null Graded count is shown as 0, and the average is appended only when Avg has a
            // value.
            __builder.OpenElement(68, "h3"); __builder.AddAttribute(69, "class", "sous-titre"); __builder.AddContent(70, T.F("Les notes ({0} parties notées)", b.Graded ?? 0)); __builder.AddContent(71, b.Avg is { } avg ? " · " + T.F("moyenne {0}/100", avg) : ""); __builder.CloseElement();
            // The Count > 0 test also keeps Max from running on an empty collection.
            if (b.Grades is { Count: > 0 } grades)
            {
                // The Math.Max(1, …) floor keeps the divisor at least 1, so an all-zero histogram
                // draws every bar at 0% instead of dividing by zero.
                var max = Math.Max(1, grades.Values.Max());
                __builder.OpenElement(72, "div"); __builder.AddAttribute(73, "class", "notes");
                // The six grades are always listed in this order. A grade missing from the
                // dictionary shows 0, and keys outside this list are never drawn.
                foreach (var g in new[] { "S+", "S", "A", "B", "C", "D" })
                {
                    var n = grades.GetValueOrDefault(g);
                    __builder.OpenElement(74, "div"); __builder.AddAttribute(75, "class", "note-barre");
                    __builder.OpenElement(76, "span"); __builder.AddAttribute(77, "class", "note " + TexteParties.ClasseNote(g)); __builder.AddContent(78, g); __builder.CloseElement();
                    // Bar widths are relative to the most frequent grade, which gets 100%. For
                    // example, 3 against a maximum of 6 gives width:50%.
                    __builder.OpenElement(79, "span"); __builder.AddAttribute(80, "class", "barre"); __builder.OpenElement(81, "i"); __builder.AddAttribute(82, "style", $"width:{n * 100 / max}%"); __builder.CloseElement(); __builder.CloseElement();
                    __builder.OpenElement(83, "span"); __builder.AddContent(84, n); __builder.CloseElement();
                    __builder.CloseElement();
                }
                __builder.CloseElement();
            }
            __builder.CloseElement();

            __builder.AddMarkupContent(85, "\n\n            ");
            __builder.OpenElement(86, "section"); __builder.AddAttribute(87, "class", "cadre");
            __builder.OpenElement(88, "h2"); __builder.AddAttribute(89, "class", "titre"); __builder.AddContent(90, T.X("Records")); __builder.CloseElement();
            // The best game's detail line shows its grade and its score out of 100.
            if (b.Best is { } meilleure) __builder.AddContent(91, Partie(T.X("Meilleure partie"), meilleure, $"{meilleure.Grade} · {meilleure.Score}/100"));
            // Four record keys are checked in a fixed order. A null Records or a missing key
            // simply skips that card.
            foreach (var (cle, titre) in new[] { ("kills", T.X("Le plus d'éliminations")), ("kda", T.X("Le meilleur KDA")), ("cs", T.X("Le plus de sbires")), ("long", T.X("La plus longue partie")) })
                if (b.Records?.GetValueOrDefault(cle) is { } p)
                {
                    // The detail text depends on the key, and "long" falls to the default arm,
                    // which shows the game's duration.
                    __builder.AddContent(92, Partie(titre, p, cle switch
                    {
                        "kills" => T.F("{0} éliminations", p.K),
                        "kda" => "KDA " + TexteParties.Kda(p.K, p.D, p.A),
                        "cs" => T.F("{0} sbires", p.Cs),
                        _ => TexteParties.Duree(p.Dur)
                    }));
                }
            __builder.CloseElement();
            __builder.CloseElement(); // grille-2

            // The Champions section is outside the two-column grid but still inside the test on b,
            // so it is absent when there is no summary.
            __builder.OpenElement(93, "section"); __builder.AddAttribute(94, "class", "cadre");
            __builder.OpenElement(95, "h2"); __builder.AddAttribute(96, "class", "titre"); __builder.AddContent(97, T.X("Champions")); __builder.CloseElement();
            __builder.AddMarkupContent(98, "\n            ");
            __builder.OpenElement(99, "div"); __builder.AddAttribute(100, "class", "tableau-defilant");
            __builder.OpenElement(101, "table"); __builder.AddAttribute(102, "class", "manuscrit champions-stats");
            __builder.OpenElement(103, "thead"); __builder.OpenElement(104, "tr");
            __builder.OpenElement(105, "th"); __builder.AddContent(106, T.X("Champion")); __builder.CloseElement();
            __builder.OpenElement(107, "th"); __builder.AddContent(108, T.X("Parties")); __builder.CloseElement();
            __builder.OpenElement(109, "th"); __builder.AddContent(110, T.X("Victoires")); __builder.CloseElement();
            __builder.OpenElement(111, "th"); __builder.AddContent(112, T.X("KDA")); __builder.CloseElement();
            __builder.OpenElement(113, "th"); __builder.AddContent(114, T.X("K / D / A moyens")); __builder.CloseElement();
            __builder.CloseElement(); __builder.CloseElement();
            __builder.AddMarkupContent(115, "\n                    ");
            __builder.OpenElement(116, "tbody");
            // A null Champs list leaves the body empty while the header row still renders.
            foreach (var c in b.Champs ?? [])
            {
                __builder.OpenElement(117, "tr");
                __builder.OpenElement(118, "td"); __builder.OpenElement(119, "img"); __builder.AddAttribute(120, "class", "icone-champion"); __builder.AddAttribute(121, "src", Dd.ImageChampion(c.Champ)); __builder.AddAttribute(122, "alt"); __builder.AddAttribute(123, "loading", "lazy"); __builder.CloseElement(); __builder.AddContent(124, " "); __builder.AddContent(125, Dd.Nom(c.Champ)); __builder.CloseElement();
                __builder.AddMarkupContent(126, "\n                                ");
                __builder.OpenElement(127, "td"); __builder.AddContent(128, c.N); __builder.CloseElement();
                __builder.AddMarkupContent(129, "\n                                ");
                __builder.OpenElement(130, "td"); __builder.AddContent(131, TexteParties.Pourcent(c.Taux)); __builder.CloseElement();
                __builder.AddMarkupContent(132, "\n                                ");
                // The KDA is formatted with two decimals using the current culture.
                __builder.OpenElement(133, "td"); __builder.AddContent(134, c.Kda.ToString("0.00")); __builder.CloseElement();
                __builder.AddMarkupContent(135, "\n                                ");
                // Per-game averages divide totals by the game count, with a floor of 1 to avoid
                // dividing by zero. For example, K = 18 over N = 4 shows 4.5.
                __builder.OpenElement(136, "td"); __builder.AddContent(137, ((double)c.K / Math.Max(1, c.N)).ToString("0.0")); __builder.AddContent(138, " / "); __builder.AddContent(139, ((double)c.D / Math.Max(1, c.N)).ToString("0.0")); __builder.AddContent(140, " / "); __builder.AddContent(141, ((double)c.A / Math.Max(1, c.N)).ToString("0.0")); __builder.CloseElement();
                __builder.CloseElement();
            }
            __builder.CloseElement(); __builder.CloseElement(); __builder.CloseElement();
            __builder.AddMarkupContent(142, "\n            ");
            // les bêtes noires
            __builder.OpenElement(143, "div"); __builder.AddAttribute(144, "class", "duo-champions");
            // The nemesis shows W wins out of N games against that champion, and nothing is drawn
            // when Nemesis is null.
            if (b.Nemesis is { } mauvais) { __builder.OpenElement(145, "p"); __builder.OpenElement(146, "img"); __builder.AddAttribute(147, "class", "icone-champion"); __builder.AddAttribute(148, "src", Dd.ImageChampion(mauvais.Champ)); __builder.AddAttribute(149, "alt"); __builder.AddAttribute(150, "loading", "lazy"); __builder.CloseElement(); __builder.AddContent(151, " "); __builder.AddContent(152, T.X("Bête noire :")); __builder.AddContent(153, " "); __builder.OpenElement(154, "strong"); __builder.AddContent(155, Dd.Nom(mauvais.Champ)); __builder.CloseElement(); __builder.AddMarkupContent(156, "\n                        "); __builder.OpenElement(157, "span"); __builder.AddAttribute(158, "class", "sous-texte"); __builder.AddContent(159, T.F("({0} victoires sur {1} contre lui)", mauvais.W, mauvais.N)); __builder.CloseElement(); __builder.CloseElement(); }
            // The favourite victim uses the same layout, with its own text and its own sequence
            // numbers.
            if (b.Victim is { } docile) { __builder.OpenElement(160, "p"); __builder.OpenElement(161, "img"); __builder.AddAttribute(162, "class", "icone-champion"); __builder.AddAttribute(163, "src", Dd.ImageChampion(docile.Champ)); __builder.AddAttribute(164, "alt"); __builder.AddAttribute(165, "loading", "lazy"); __builder.CloseElement(); __builder.AddContent(166, " "); __builder.AddContent(167, T.X("Victime préférée :")); __builder.AddContent(168, " "); __builder.OpenElement(169, "strong"); __builder.AddContent(170, Dd.Nom(docile.Champ)); __builder.CloseElement(); __builder.AddMarkupContent(171, "\n                        "); __builder.OpenElement(172, "span"); __builder.AddAttribute(173, "class", "sous-texte"); __builder.AddContent(174, T.F("({0} victoires sur {1})", docile.W, docile.N)); __builder.CloseElement(); __builder.CloseElement(); }
            __builder.CloseElement();

            __builder.CloseElement(); // section Champions
        }
    }

    /// <summary>Une partie mise en avant : un record ou la meilleure partie. On y revient pour la relire.</summary>
    private RenderFragment Partie(string titre, Services.Api.PartieResumee p, string detail) => __builder =>
    {
        // The Id is captured in a local so the click handler of this card opens the game it shows.
        var id = p.Id;
        // The class suffix "v" or "d" marks the game as a win or a loss, as on the form buttons.
        __builder.OpenElement(175, "button"); __builder.AddAttribute(176, "type", "button"); __builder.AddAttribute(177, "class", "record " + (p.Win ? "v" : "d"));
        __builder.AddAttribute(178, "onclick", EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, () => SurPartie.InvokeAsync(id)));
        __builder.OpenElement(179, "img"); __builder.AddAttribute(180, "class", "icone-champion"); __builder.AddAttribute(181, "src", Dd.ImageChampion(p.Champ)); __builder.AddAttribute(182, "alt"); __builder.AddAttribute(183, "loading", "lazy"); __builder.CloseElement();
        __builder.AddMarkupContent(184, "\n            ");
        __builder.OpenElement(185, "span"); __builder.AddAttribute(186, "class", "liste-corps");
        __builder.OpenElement(187, "strong"); __builder.AddContent(188, titre); __builder.CloseElement();
        __builder.AddMarkupContent(189, "\n                ");
        // The subtitle gives the champion, the raw K/D/A values, the duration and the result, in
        // that order.
        __builder.OpenElement(190, "span"); __builder.AddAttribute(191, "class", "sous-texte"); __builder.AddContent(192, Dd.Nom(p.Champ)); __builder.AddMarkupContent(193, " · "); __builder.AddContent(194, p.K); __builder.AddContent(195, "/"); __builder.AddContent(196, p.D); __builder.AddContent(197, "/"); __builder.AddContent(198, p.A);
        __builder.AddMarkupContent(199, " · "); __builder.AddContent(200, TexteParties.Duree(p.Dur)); __builder.AddMarkupContent(201, " · "); __builder.AddContent(202, p.Win ? T.X("victoire") : T.X("défaite")); __builder.CloseElement();
        __builder.CloseElement();
        __builder.AddMarkupContent(203, "\n            ");
        // The highlighted detail is the caller's string, such as the score or the record value, so
        // this card stays the same for every record type.
        __builder.OpenElement(204, "span"); __builder.AddAttribute(205, "class", "record-detail"); __builder.AddContent(206, detail); __builder.CloseElement();
        __builder.CloseElement();
    };
}
