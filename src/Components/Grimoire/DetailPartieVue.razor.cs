/*
 * Renders the full breakdown of one match from the Detail parameter, or nothing at all while
 * Detail is null. A header shows queue, duration, local start time and a remake mark, plus buttons
 * that pass the Scene or PageWeb address to NavigationSite.Ouvrir when those strings are present.
 * An optional context paragraph follows, then one heading and one player table per team, built by
 * grouping Players on Team, with champion and item images resolved through DataDragon. When the
 * match has more than one frame, it ends with an SVG curve of the per-frame gold difference and
 * the largest lead each side held.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using garnevan.sydario.com.Services;
using garnevan.sydario.com.Services.Api;
using static garnevan.sydario.com.Services.T;

namespace garnevan.sydario.com.Components.Grimoire;

public class DetailPartieVue : ComponentBase
{
    /// <summary>
    /// Null means nothing is rendered; a new value causes a full re-render of the detail.
    /// </summary>
    [Parameter] public DetailPartie? Detail { get; set; }
    [Inject] private NavigationSite Site { get; set; } = default!;
    [Inject] private DataDragon Dd { get; set; } = default!;

    /// <summary>
    /// Builds the team objectives line; gold is shown in thousands with one decimal, so 45300
    /// becomes 45.3 (written with the current culture's decimal separator, so a comma under French
    /// settings).
    /// </summary>
    private static string Objectifs(EquipePartie o)
        => F("{0} élim. · {1} k or · {2} tours · {3} dragons · {4} barons · {5} hérauts · {6} inhib.",
            o.Kills, (o.Gold / 1000.0).ToString("0.0"), o.Towers, o.Dragons, o.Barons, o.Heralds, o.Inhibitors);


    protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
    {
        // Reading Detail once into a local means every section and every click handler in this
        // render uses the same detail object.
        var d = Detail;
        if (d != null)
        {
            var partie = d.Partie;
            __builder.OpenElement(0, "div");
            __builder.AddAttribute(1, "class", "detail-partie");
            __builder.OpenElement(2, "div");
            __builder.AddAttribute(3, "class", "detail-tete");
            __builder.OpenElement(4, "strong");
            __builder.AddContent(5, TexteParties.File(partie.Queue));
            __builder.AddMarkupContent(6, " · ");
            __builder.AddContent(7, TexteParties.Duree(partie.Dur));
            __builder.CloseElement();
            __builder.AddMarkupContent(8, "\n            ");
            __builder.OpenElement(9, "span");
            __builder.AddAttribute(10, "class", "sous-texte");
            // Ts is read as Unix milliseconds and shown in local time; day and month names follow
            // the current culture.
            __builder.AddContent(11, DateTimeOffset.FromUnixTimeMilliseconds(partie.Ts).ToLocalTime().ToString("dddd d MMMM yyyy, HH:mm"));
            __builder.AddContent(12, partie.Remake ? X(" · reprise") : "");
            __builder.CloseElement();
            __builder.AddMarkupContent(13, "\n            <span class=\"liste-corps\"></span>");
            if (d.Scene != null)
            {
                __builder.OpenElement(14, "button");
                __builder.AddAttribute(15, "class", "bouton");
                __builder.AddAttribute(16, "type", "button");
                // The Uri is built only when the button is clicked, so a Scene string that does
                // not parse as an absolute URI raises its error at click time, not during
                // rendering.
                __builder.AddAttribute<MouseEventArgs>(17, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Site.Ouvrir(new Uri(d.Scene))));
                __builder.OpenElement(18, "span");
                __builder.AddAttribute(19, "class", "cire");
                __builder.OpenComponent<Ornements.Icone>(20);
                __builder.AddComponentParameter(21, "Nom", "sablier");
                __builder.AddComponentParameter(22, "Taille", 24);
                __builder.CloseComponent();
                __builder.CloseElement();
                __builder.AddContent(23, X("Match en accéléré"));
                __builder.CloseElement();
            }
            if (d.PageWeb != null)
            {
                __builder.OpenElement(24, "button");
                __builder.AddAttribute(25, "class", "bouton-plume");
                __builder.AddAttribute(26, "type", "button");
                // Same click-time conversion as the replay button, applied to PageWeb.
                __builder.AddAttribute<MouseEventArgs>(27, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Site.Ouvrir(new Uri(d.PageWeb))));
                __builder.AddContent(28, X("Sur le site"));
                __builder.CloseElement();
            }
            __builder.CloseElement();
            var c = d.Contexte;
            if (c != null)
            {
                __builder.OpenElement(29, "p");
                __builder.AddAttribute(30, "class", "contexte-partie");
                if (c.Champ != null)
                {
                    __builder.OpenElement(31, "span");
                    __builder.AddContent(32, F("Avec {0}", Dd.Nom(c.Champ)));
                    // The win count is added only when WithChamp is present and N is above zero,
                    // so a champion with no recorded games shows just its name.
                    __builder.AddContent(33, c.WithChamp is { N: > 0 } a ? " : " + F("{0} victoires sur {1}", a.W, a.N) : "");
                    __builder.CloseElement();
                }
                if (c.Enemy != null)
                {
                    __builder.OpenElement(34, "span");
                    // The separator sits inside the enemy span, so it is rendered even when no
                    // champion span comes before it.
                    __builder.AddMarkupContent(35, " · ");
                    __builder.AddContent(36, F("contre {0}", Dd.Nom(c.Enemy)));
                    __builder.AddContent(37, c.Vs is { N: > 0 } v ? " : " + F("{0} victoires sur {1}", v.W, v.N) : "");
                    __builder.CloseElement();
                }
                // The duel record appears only with at least one game played; W and N are written
                // as two separate pieces of content.
                if (c.Duel is { N: > 0 } duel)
                {
                    __builder.OpenElement(38, "span");
                    __builder.AddMarkupContent(39, " · ce duel : ");
                    __builder.AddContent(40, duel.W);
                    __builder.AddContent(41, " sur ");
                    __builder.AddContent(42, duel.N);
                    __builder.CloseElement();
                }
                // Comparing with true makes a null value skip the badge just like false; the same
                // test guards the two badges below.
                if (c.RecKills == true)
                {
                    __builder.OpenElement(43, "span");
                    __builder.AddAttribute(44, "class", "etiquette or");
                    __builder.AddContent(45, X("record d'éliminations"));
                    __builder.CloseElement();
                }
                if (c.RecCs == true)
                {
                    __builder.OpenElement(46, "span");
                    __builder.AddAttribute(47, "class", "etiquette or");
                    __builder.AddContent(48, X("record de sbires"));
                    __builder.CloseElement();
                }
                if (c.RecAssists == true)
                {
                    __builder.OpenElement(49, "span");
                    __builder.AddAttribute(50, "class", "etiquette or");
                    __builder.AddContent(51, X("record d'assistances"));
                    __builder.CloseElement();
                }
                __builder.CloseElement();
            }
            // Groups are ordered by ascending Team key, and players keep their original order
            // within each group; a team with no players produces no heading or table.
            foreach (var equipe in from j in partie.Players group j by j.Team into g orderby g.Key select g)
            {
                // Teams can be null or have no entry for this key; the objectives line is then
                // left out of the heading.
                var p = partie.Teams?.FirstOrDefault(t => t.Id == equipe.Key);
                __builder.OpenElement(52, "h3");
                // Victory or defeat is read from the group's first player only, both for this CSS
                // class and for the label below.
                __builder.AddAttribute(53, "class", "sous-titre equipe-partie " + (equipe.First().Win ? "v" : "d"));
                // Only key 100 counts as blue; any other key is labelled red.
                __builder.AddContent(54, equipe.Key == 100 ? X("Équipe bleue") : X("Équipe rouge"));
                __builder.AddMarkupContent(55, " — ");
                __builder.AddContent(56, equipe.First().Win ? X("victoire") : X("défaite"));
                if (p != null)
                {
                    __builder.OpenElement(57, "small");
                    __builder.AddMarkupContent(58, " · ");
                    __builder.AddContent(59, Objectifs(p));
                    __builder.CloseElement();
                }
                __builder.CloseElement();
                __builder.AddMarkupContent(60, "\n            ");
                __builder.OpenElement(61, "div");
                __builder.AddAttribute(62, "class", "tableau-defilant");
                __builder.OpenElement(63, "table");
                __builder.AddAttribute(64, "class", "manuscrit joueurs-partie");
                __builder.OpenElement(65, "tbody");
                foreach (var s in equipe)
                {
                    __builder.OpenElement(66, "tr");
                    // The current player's row gets the moi class; other rows get an empty class.
                    __builder.AddAttribute(67, "class", s.Me ? "moi" : "");
                    __builder.OpenElement(68, "td");
                    __builder.OpenElement(69, "img");
                    __builder.AddAttribute(70, "class", "icone-champion");
                    __builder.AddAttribute(71, "src", Dd.ImageChampion(s.Champ));
                    // An alt attribute with no value marks the champion icon as decorative, so
                    // screen readers skip it; the item images below do the same.
                    __builder.AddAttribute(72, "alt");
                    __builder.AddAttribute(73, "loading", "lazy");
                    __builder.CloseElement();
                    __builder.CloseElement();
                    __builder.AddMarkupContent(74, "\n                                ");
                    __builder.OpenElement(75, "td");
                    __builder.OpenElement(76, "strong");
                    __builder.AddContent(77, s.Name);
                    __builder.CloseElement();
                    __builder.AddMarkupContent(78, "<br>");
                    __builder.OpenElement(79, "small");
                    __builder.AddAttribute(80, "class", "sous-texte");
                    __builder.AddContent(81, Dd.Nom(s.Champ));
                    __builder.AddMarkupContent(82, " · ");
                    __builder.AddContent(83, TexteParties.Poste(s.Pos));
                    __builder.CloseElement();
                    __builder.CloseElement();
                    __builder.AddMarkupContent(84, "\n                                ");
                    __builder.OpenElement(85, "td");
                    __builder.AddContent(86, s.K);
                    __builder.AddContent(87, " / ");
                    __builder.AddContent(88, s.D);
                    __builder.AddContent(89, " / ");
                    __builder.AddContent(90, s.A);
                    __builder.AddMarkupContent(91, "<br>");
                    __builder.OpenElement(92, "small");
                    __builder.AddAttribute(93, "class", "sous-texte");
                    __builder.AddContent(94, "KDA ");
                    __builder.AddContent(95, TexteParties.Kda(s.K, s.D, s.A));
                    __builder.CloseElement();
                    __builder.CloseElement();
                    __builder.AddMarkupContent(96, "\n                                ");
                    __builder.OpenElement(97, "td");
                    __builder.AddContent(98, F("{0} sbires", s.Cs));
                    __builder.AddMarkupContent(99, "<br>");
                    __builder.OpenElement(100, "small");
                    __builder.AddAttribute(101, "class", "sous-texte");
                    // N0 adds the current culture's thousands separators and drops decimals, for
                    // example 12345 as 12 345 under French settings.
                    __builder.AddContent(102, F("{0} or", s.Gold.ToString("N0")));
                    __builder.CloseElement();
                    __builder.CloseElement();
                    __builder.AddMarkupContent(103, "\n                                ");
                    __builder.OpenElement(104, "td");
                    __builder.AddContent(105, F("{0} dégâts", s.Dmg.ToString("N0")));
                    __builder.AddMarkupContent(106, "<br>");
                    __builder.OpenElement(107, "small");
                    __builder.AddAttribute(108, "class", "sous-texte");
                    __builder.AddContent(109, F("vision {0}", s.Vision));
                    __builder.CloseElement();
                    __builder.CloseElement();
                    __builder.AddMarkupContent(110, "\n                                ");
                    __builder.OpenElement(111, "td");
                    __builder.AddAttribute(112, "class", "objets");
                    // A null item list renders no images, but the cell is still emitted so the
                    // columns that follow stay in place.
                    foreach (var item in s.Items ?? Array.Empty<int>())
                    {
                        __builder.OpenElement(113, "img");
                        __builder.AddAttribute(114, "src", Dd.ImageObjet(item));
                        __builder.AddAttribute(115, "alt");
                        __builder.AddAttribute(116, "loading", "lazy");
                        __builder.CloseElement();
                    }
                    __builder.CloseElement();
                    // The grade cell exists only when a grade is present, so rows without one have
                    // one cell fewer.
                    if (s.Grade != null)
                    {
                        __builder.OpenElement(117, "td");
                        __builder.OpenElement(118, "span");
                        __builder.AddAttribute(119, "class", "note " + TexteParties.ClasseNote(s.Grade));
                        __builder.AddContent(120, s.Grade);
                        __builder.CloseElement();
                        __builder.CloseElement();
                    }
                    __builder.CloseElement();
                }
                __builder.CloseElement();
                __builder.CloseElement();
                __builder.CloseElement();
            }
            var frames = partie.Frames;
            // At least two frames are needed: the horizontal step below divides by Count - 1.
            if (frames != null && frames.Count > 1)
            {
                // Each value is A minus B for one frame; the heading describes it as blue minus
                // red.
                var ecarts = frames.Select(f => f.A - f.B).ToList();
                // A floor of 1000 keeps small differences from filling the full height and avoids
                // dividing by zero when every difference is 0.
                var max = Math.Max(1000, ecarts.Max(Math.Abs));
                // Spreads the points evenly over the 600-unit width; with 4 frames the step is
                // 200, giving x values 0, 200, 400 and 600.
                var pas = 600.0 / (frames.Count - 1);
                // y = 60 - e*55/max puts zero on the centre line and keeps the curve between 5 and
                // 115 inside the 120-unit height; with max 4000, a difference of 2000 gives 32.5
                // and one of -4000 gives 115. Invariant culture keeps decimal points valid in SVG
                // whatever the UI language.
                var points = string.Join(" ", ecarts.Select((e, i) => (i * pas).ToString(CultureInfo.InvariantCulture) + "," + (60 - e * 55.0 / max).ToString("0.0", CultureInfo.InvariantCulture)));
                __builder.OpenElement(121, "h3");
                __builder.AddAttribute(122, "class", "sous-titre");
                __builder.AddContent(123, X("Écart d'or (équipe bleue moins rouge), minute par minute"));
                __builder.CloseElement();
                __builder.AddMarkupContent(124, "\n            ");
                __builder.OpenElement(125, "svg");
                __builder.AddAttribute(126, "class", "courbe-or");
                __builder.AddAttribute(127, "viewBox", "0 0 600 120");
                // With no aspect ratio kept, the 600×120 drawing stretches to fill the element's
                // box.
                __builder.AddAttribute(128, "preserveAspectRatio", "none");
                __builder.AddAttribute(129, "role", "img");
                __builder.AddAttribute(130, "aria-label", X("Écart d'or"));
                // The line at y = 60 marks a zero gold difference.
                __builder.AddMarkupContent(131, "<line x1=\"0\" y1=\"60\" x2=\"600\" y2=\"60\" class=\"axe\"></line>\n                ");
                __builder.OpenElement(132, "polyline");
                __builder.AddAttribute(133, "points", points);
                __builder.AddAttribute(134, "class", "ecart");
                __builder.CloseElement();
                __builder.CloseElement();
                __builder.AddMarkupContent(135, "\n            ");
                __builder.OpenElement(136, "p");
                __builder.AddAttribute(137, "class", "sous-texte");
                // The red figure is the negated minimum, so if blue led at every frame it comes
                // out zero or negative.
                __builder.AddContent(138, F("Plus grand écart : {0} pour les bleus, {1} pour les rouges.", ecarts.Max().ToString("N0"), (-ecarts.Min()).ToString("N0")));
                __builder.CloseElement();
            }
            __builder.CloseElement();
        }
    }
}
