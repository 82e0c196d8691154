using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using garnevan.sydario.com.Services;
using garnevan.sydario.com.Services.Api;

namespace garnevan.sydario.com.Components.Grimoire;

/// <summary>Vue d'équipe : la grille agrégée des disponibilités de tout le monde.</summary>
/// <remarks>
/// Chaque case dit combien de membres sont libres sur ce créneau, et son fond se fonce avec ce
/// nombre ; la plus longue plage où le plus de membres sont libres est mise en évidence. Tout se
/// lit donc d'un coup d'œil : répondre à « quand peut-on jouer ? », c'est choisir la case la plus pleine.
/// </remarks>
public class DisponibilitesEquipe : ComponentBase
{
    // Les jours respectent la morphologie de la semaine grégorienne, de L à D.
    private static string[] Jours => [T.X("Lun"), T.X("Mar"), T.X("Mer"), T.X("Jeu"), T.X("Ven"), T.X("Sam"), T.X("Dim")];
    private const int HeureDebut = 8, HeureFin = 24;

    /// <summary>Les disponibilités du partage : un membre par entrée. L'ordre d'arrivée est
    /// l'ordre des membres dans le panneau d'une case.</summary>
    [Parameter] public IReadOnlyList<DisponibilitesMembre> Membres { get; set; } = [];

    /// <summary>
    /// Indexed by hour 0 to 23, so slots before HeureDebut are filled too, but only rows HeureDebut
    /// and later are drawn or counted for the best range.
    /// </summary>
    private readonly List<(JoueurResume Joueur, IReadOnlyList<string> Sortes)>[,] _libres = new List<(JoueurResume, IReadOnlyList<string>)>[7, HeureFin];

    /// <summary>La case ouverte, pour le panneau qui dit <em>qui</em> est libre là.</summary>
    private (int Jour, int Heure)? _choisie;

    /// <summary>La meilleure plage. L'en-tête et le marquage des cases ne doivent jamais
    /// se contredire : ils lisent la même réponse, donc le même calcul.</summary>
    private (int Jour, int Debut, int Fin, int Libres)? _meilleure;

    /// <summary>
    /// The grid is rebuilt from scratch on every parameter change; without the clearing below,
    /// counts would pile up across renders.
    /// </summary>
    protected override void OnParametersSet()
    {
        // La plage des heures porte sur une semaine entière : on la tient prête, vide,
        // pour n'avoir plus qu'à y déposer les disponibilités des uns et des autres.
        for (var j = 0; j < 7; j++)
            for (var h = 0; h < HeureFin; h++)
                _libres[j, h] = [];
        foreach (var m in Membres)
            foreach (var c in m.Disponibilites.Creneaux)
            {
                // Only the hour is read, so "18:30" counts from 18. The minutes are dropped and
                // the string must start with two digits.
                var debut = int.Parse(c.De[..2]);
                // "00:00" as an end means midnight and takes the range up to HeureFin. Otherwise
                // the end hour is exclusive: "22:30" stops before the 22 slot.
                var fin   = c.A == "00:00" ? HeureFin : int.Parse(c.A[..2]);
                // The HeureFin bound keeps the index inside the array even if an end hour is
                // larger.
                for (var h = debut; h < fin && h < HeureFin; h++)
                    if (!_libres[c.Jour, h].Any(x => x.Joueur.Id == m.Joueur.Id)) // un membre pointé deux fois a un seul visage
                        _libres[c.Jour, h].Add((m.Joueur, c.Sortes));
            }
        // Computed once the grid is full, so the header and the marked cells read the same answer.
        _meilleure = Meilleure();
    }

    protected override void BuildRenderTree(RenderTreeBuilder b)
    {
        if (Membres.Count == 0)
        {
            b.OpenElement(0, "p"); b.AddAttribute(1, "class", "vide");
            b.AddContent(2, T.X("Aucun membre n'a encore rempli sa disponibilité (Mon bestiaire → Disponibilités)."));
            b.CloseElement();
            return;
        }

        b.OpenElement(3, "p"); b.AddAttribute(4, "class", "sous-texte");
        b.AddContent(5, T.F("{0} membre(s).", Membres.Count));
        if (_meilleure is var (j, d, f, n))
        {
            b.AddContent(6, T.X("Meilleure plage :")); b.AddContent(7, " ");
            b.OpenElement(8, "strong"); b.AddContent(9, Jours[j]); b.AddContent(10, " "); b.AddContent(11, d);
            b.AddMarkupContent(12, " h–");
            b.AddContent(13, f == HeureFin ? T.X("minuit") : $"{f} h");
            b.CloseElement();
            b.AddContent(14, ", "); b.AddContent(15, T.F("{0}/{1} libres.", n, Membres.Count));
        }
        b.CloseElement(); // .sous-texte

        b.OpenElement(16, "div");
        b.AddAttribute(17, "class", "grille-equipe");
        b.AddAttribute(18, "role", "grid");
        b.AddAttribute(19, "aria-label", T.X("Disponibilités de l'équipe"));
        b.AddMarkupContent(20, "<span></span>"); // coin
        foreach (var jour in Jours)
        {
            b.OpenElement(21, "span"); b.AddAttribute(22, "class", "grille-dispo-jour"); b.AddAttribute(23, "role", "columnheader");
            b.AddContent(24, jour);
            b.CloseElement();
        }
        for (var i = HeureDebut; i < HeureFin; i++)
        {
            // A copy for the click lambda, which would otherwise capture the shared loop variable.
            var heure = i;
            b.OpenElement(25, "span"); b.AddAttribute(26, "class", "grille-dispo-heure"); b.AddAttribute(27, "role", "rowheader");
            b.AddContent(28, heure); b.AddContent(29, " h");
            b.CloseElement();
            for (var k = 0; k < 7; k++)
            {
                // Same copy for the day, captured by the click handler.
                var jour = k;
                var nombre = _libres[jour, heure].Count;
                b.OpenElement(30, "button");
                b.AddAttribute(31, "type", "button");
                b.AddAttribute(32, "class", $"case-equipe {(DansMeilleure(jour, heure) ? "meilleure" : "")} {(_choisie == (jour, heure) ? "choisie" : "")}");
                b.AddAttribute(33, "style", Fond(nombre));
                // The event callback re-renders after the click, which opens the panel for that
                // cell.
                b.AddAttribute(34, "onclick", EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, () => _choisie = (jour, heure)));
                b.AddAttribute(35, "aria-label", T.F("{0} {1} h : {2} sur {3} libres", Jours[jour], heure, nombre, Membres.Count));
                if (nombre > 0) { b.OpenElement(36, "span"); b.AddContent(37, nombre); b.AddContent(38, "/"); b.AddContent(39, Membres.Count); b.CloseElement(); }
                b.CloseElement();
            }
        }
        b.CloseElement();

        // Cliquer une case liste qui y est libre, la case donne ainsi sa raison.
        if (_choisie is { } c)
        {
            b.OpenElement(40, "div"); b.AddAttribute(41, "class", "qui-est-libre");
            // On the last row c.Heure + 1 is 24 and shows as "24 h", not as midnight.
            b.OpenElement(42, "strong"); b.AddContent(43, Jours[c.Jour]); b.AddContent(44, " "); b.AddContent(45, c.Heure); b.AddMarkupContent(46, " h–"); b.AddContent(47, c.Heure + 1); b.AddContent(48, " h");
            b.CloseElement(); b.AddMarkupContent(49, " :");
            if (_libres[c.Jour, c.Heure].Count == 0)
            {
                b.OpenElement(50, "span"); b.AddAttribute(51, "class", "sous-texte"); b.AddContent(52, T.X("personne n'est libre.")); b.CloseElement();
            }
            else foreach (var (joueur, sortes) in _libres[c.Jour, c.Heure])
            {
                b.OpenElement(53, "span"); b.AddAttribute(54, "class", "libre");
                b.OpenComponent<Portrait>(55); b.AddComponentParameter(56, nameof(Portrait.Joueur), joueur); b.CloseComponent();
                b.AddContent(57, " "); b.OpenElement(58, "span"); b.AddAttribute(59, "class", "sous-texte");
                b.AddContent(60, string.Join(" ", sortes.Select(GrilleDisponibilites.Symbole)));
                b.CloseElement();
                b.CloseElement();
            }
            b.CloseElement();
        }
    }

    /// <summary>Le fond de case : un violet dont l'opacité grandit avec le nombre de libres.</summary>
    private string Fond(int n) => n == 0
        ? ""
        : $"background: rgba(123, 79, 196, {(0.18 + 0.72 * n / Math.Max(1, Membres.Count)).ToString("0.00", System.Globalization.CultureInfo.InvariantCulture)})";

    /// <summary>La plus longue plage d'heures consécutives où le plus de membres sont libres,
    /// pour le marquage qui la signale.</summary>
    private (int Jour, int Debut, int Fin, int Libres)? Meilleure()
    {
        // The peak is taken over the displayed hours only; early-morning slots never win.
        var max = 0;
        for (var j = 0; j < 7; j++)
            for (var h = HeureDebut; h < HeureFin; h++)
                max = Math.Max(max, _libres[j, h].Count);
        // No one is free in the visible hours, so there is no best range, and neither the header
        // nor any marking shows one.
        if (max == 0) return null;
        (int, int, int, int)? meilleure = null;
        for (var j = 0; j < 7; j++)
        {
            var h = HeureDebut;
            while (h < HeureFin)
            {
                // Only runs that reach the peak count; shorter counts are skipped.
                if (_libres[j, h].Count < max) { h++; continue; }
                // Fin is exclusive: a peak over 19, 20 and 21 gives Debut 19 and Fin 22.
                var fin = h; while (fin < HeureFin && _libres[j, fin].Count == max) fin++;
                // With strict ">" a tie in length keeps the first run found, so the earliest day
                // and then the earliest hour win.
                if (meilleure is not { } m || fin - h > m.Item3 - m.Item2) meilleure = (j, h, fin, max);
                h = fin;
            }
        }
        return meilleure;
    }

    /// <summary>
    /// Fin is exclusive here as well, matching the header's end hour.
    /// </summary>
    private bool DansMeilleure(int jour, int heure)
        => _meilleure is var (j, d, f, _) && j == jour && heure >= d && heure < f;
}
