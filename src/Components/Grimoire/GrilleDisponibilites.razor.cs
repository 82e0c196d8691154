using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using garnevan.sydario.com.Services.Api;
using garnevan.sydario.com.Services;

namespace garnevan.sydario.com.Components.Grimoire;

/// <summary>
/// La grille des disponibilités d'un joueur : sept jours, d'heure en heure
/// de 8 h à minuit.
///
/// Un clic pose ou retire la sorte choisie ; les heures contiguës d'un même
/// jour qui portent les mêmes sortes se fondent en un seul créneau.
/// Une case peut n'avoir aucune sorte, une seule ou les huit à la fois : un
/// créneau ne ferme pas ses autres sortes.
///
/// A click lays down or removes the chosen sort; the contiguous hours of a
/// day that carry the same sorts merge into a single slot. A cell can have
/// no sort, one alone or all eight at once: a slot doesn't close its other
/// sorts.
/// </summary>
public class GrilleDisponibilites : ComponentBase, System.IAsyncDisposable
{
    /// <summary>
    /// Only hours 8 to 23 are drawn, but _cases keeps all 24, so a slot starting before 8 survives
    /// a round trip through Publier.
    /// </summary>
    private const int HeureDebut = 8;
    private const int HeureFin = 24;

    [Inject] private IJSRuntime JS { get; set; } = null!;

    [Parameter] public IReadOnlyList<Creneau> Creneaux { get; set; } = [];
    [Parameter] public EventCallback<IReadOnlyList<Creneau>> CreneauxChanged { get; set; }

    [Parameter] public IReadOnlyList<CalqueDispo> Calques { get; set; } = [];
    [Parameter] public string CouleurNeutre { get; set; } = "#8a7356";

    private static string[] Jours =>
        new[] { T.X("Lun"), T.X("Mar"), T.X("Mer"), T.X("Jeu"), T.X("Ven"), T.X("Sam"), T.X("Dim") };

    private static (string Cle, string Nom)[] Sortes =>
    [
        ("competition", T.X("Compétition")),
        ("scrim", T.X("Scrim")),
        ("pratique", T.X("Pratique")),
        ("recrutement", T.X("Recrutement")),
        ("duo", T.X("Duo")),
        ("3v3", "3v3"),
        ("5v5", "5v5"),
        ("coaching", T.X("Coaching")),
    ];
    /// <summary>
    /// Built once at type load. Ordering by Array.IndexOf(Cles, s) gives a stable order, and an
    /// unknown sort (-1) comes first.
    /// </summary>
    private static readonly string[] Cles = Sortes.Select(s => s.Cle).ToArray();

    /// <summary>
    /// A missing key yields the default tuple, whose Nom is null, so the key itself is shown.
    /// </summary>
    private static string NomSorte(string cle) => Sortes.FirstOrDefault(s => s.Cle == cle).Nom ?? cle;

    /// <summary>
    /// Le symbole d'une sorte - repris dans la grille comme dans l'outil.
    /// The symbol of a sort - shown in the grid as well as in the tool.
    /// </summary>
    public static string Symbole(string sorte) => sorte switch
    {
        "competition" => "★",
        "scrim" => "⚔",
        "pratique" => "◎",
        "recrutement" => "✚",
        "duo" => "Ⅱ",
        "3v3" => "Ⅲ",
        "5v5" => "Ⅴ",
        "coaching" => "✦",
        _ => "•",
    };

    /// <summary>
    /// Indexed [day 0–6, hour 0–23]. OnParametersSet fills every cell with a set before the first
    /// render, and BuildRenderTree relies on that.
    /// </summary>
    private readonly HashSet<string>[,] _cases = new HashSet<string>[7, HeureFin];
    private IReadOnlyList<Creneau> _lus = null!;
    private string _sorte = "competition";
    /// <summary>
    /// null means no drag is in progress; true adds the chosen sort to each cell entered, false
    /// removes it.
    /// </summary>
    private bool? _peinture;
    private int _focusJour;
    private int _focusHeure = HeureDebut;
    private ElementReference _grille;
    private bool _clavierBranche;

    protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
    {
        __builder.OpenElement(0, "div");
        __builder.AddAttribute(1, "class", "grille-dispo-outils");
        __builder.AddAttribute(2, "b-wygu4nwgcz");
        foreach ((string cle, string nom) in Sortes)
        {
          __builder.OpenElement(3, "button");
          __builder.AddAttribute(4, "type", "button");
          __builder.AddAttribute(5, "class", "sorte-dispo sorte-" + cle + " " + (_sorte == cle ? "choisie" : ""));
          __builder.AddAttribute(6, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<MouseEventArgs>(this, () => _sorte = cle));
          __builder.AddAttribute(7, "aria-pressed", _sorte == cle);
          __builder.AddAttribute(8, "b-wygu4nwgcz");
          __builder.OpenElement(9, "span");
          __builder.AddAttribute(10, "class", "symbole-dispo");
          __builder.AddAttribute(11, "aria-hidden", "true");
          __builder.AddAttribute(12, "b-wygu4nwgcz");
            __builder.AddContent(13, Symbole(cle));
            __builder.CloseElement();
            __builder.AddContent(14, nom);
            __builder.CloseElement();
        }

        __builder.OpenElement(15, "button");
        __builder.AddAttribute(16, "type", "button");
        __builder.AddAttribute(17, "class", "lien-plume");
        __builder.AddAttribute(18, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<MouseEventArgs>(this, Vider));
        __builder.AddAttribute(19, "b-wygu4nwgcz");
        __builder.AddContent(20, T.X("Tout effacer"));
        __builder.CloseElement();

        __builder.CloseElement();

        if (Calques.Count > 0)
        {
            __builder.OpenElement(21, "div");
            __builder.AddAttribute(22, "class", "legende-equipes");
            __builder.AddAttribute(23, "b-wygu4nwgcz");
            foreach (CalqueDispo c in Calques)
            {
                __builder.OpenElement(24, "span");
                __builder.AddAttribute(25, "class", "legende-equipe " + (c.Edite ? "editee" : ""));
                __builder.AddAttribute(26, "b-wygu4nwgcz");
                __builder.OpenElement(27, "i");
                __builder.AddAttribute(28, "style", "background:" + c.Couleur);
                __builder.AddAttribute(29, "b-wygu4nwgcz");
                __builder.CloseElement();
                __builder.AddContent(30, c.Nom);
                __builder.CloseElement();
            }

            __builder.CloseElement();
        }

        __builder.OpenElement(31, "div");
        __builder.AddAttribute(32, "class", "grille-dispo");
        // Leaving the grid ends the drag, so coming back with the button released does not go on
        // painting.
        __builder.AddAttribute(33, "onmouseleave", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<MouseEventArgs>(this, () => _peinture = null));
        __builder.AddAttribute(34, "role", "grid");
        __builder.AddAttribute(35, "aria-label", T.X("Disponibilités de la semaine"));
        __builder.AddAttribute(36, "b-wygu4nwgcz");
        __builder.AddElementReferenceCapture(37, __value => _grille = __value);
        __builder.AddMarkupContent(38, "<span b-wygu4nwgcz></span>");
        foreach (string nom in Jours)
        {
          __builder.OpenElement(39, "span");
          __builder.AddAttribute(40, "class", "grille-dispo-jour");
          __builder.AddAttribute(41, "role", "columnheader");
          __builder.AddAttribute(42, "b-wygu4nwgcz");
            __builder.AddContent(43, nom);
            __builder.CloseElement();
        }

        for (int h = HeureDebut; h < HeureFin; h++)
        {
            // A for variable is shared by every iteration; these copies let each handler keep its
            // own hour and day.
            int heure = h;
            __builder.OpenElement(44, "span");
            __builder.AddAttribute(45, "class", "grille-dispo-heure");
            __builder.AddAttribute(46, "role", "rowheader");
            __builder.AddAttribute(47, "b-wygu4nwgcz");
            __builder.AddContent(48, heure);
            __builder.AddContent(49, " h");
            __builder.CloseElement();
            for (int j = 0; j < 7; j++)
            {
                int jour = j;
                HashSet<string> sortes = _cases[jour, heure];
                List<string> couleurs = Couleurs(jour, heure);
                __builder.OpenElement(50, "span");
                __builder.AddAttribute(51, "class", "grille-dispo-case " + (sortes.Count > 0 ? "pleine" : "") + " " + (sortes.Contains(_sorte) ? "active" : ""));
                __builder.AddAttribute(52, "role", "gridcell");
                // Only the last focused or pressed cell takes Tab; the others stay out of the tab
                // order.
                __builder.AddAttribute(53, "tabindex", jour == _focusJour && heure == _focusHeure ? 0 : -1);
                __builder.AddAttribute(54, "data-j", jour);
                __builder.AddAttribute(55, "data-h", heure);
                __builder.AddAttribute(56, "aria-selected", sortes.Count > 0);
                // Three colours give hard stops by integer division: c0 0% 33%, c1 33% 66%, c2 66%
                // 100%.
                __builder.AddAttribute(57, "style", Fond(couleurs));
                __builder.AddAttribute(58, "aria-label", Jours[jour] + " " + heure + " h : " + (sortes.Count == 0 ? T.X("pas disponible") : string.Join(", ", sortes.Select(NomSorte))));
                __builder.AddAttribute(59, "title", Titre(jour, heure));
                __builder.AddAttribute(60, "onmousedown", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<MouseEventArgs>(this, () => Commencer(jour, heure)));
                __builder.AddAttribute(61, "onmouseenter", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<MouseEventArgs>(this, () => Continuer(jour, heure)));
                __builder.AddAttribute(62, "onmouseup", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<MouseEventArgs>(this, () => _peinture = null));
                __builder.AddAttribute(63, "onfocus", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<FocusEventArgs>(this, () => { _focusJour = jour; _focusHeure = heure; }));
                __builder.AddAttribute(64, "b-wygu4nwgcz");
                foreach (string c in sortes.OrderBy(s => Array.IndexOf(Cles, s)))
                {
                  __builder.OpenElement(65, "i");
                  __builder.AddAttribute(66, "class", "symbole-dispo sorte-" + c);
                  __builder.AddAttribute(67, "aria-hidden", "true");
                  __builder.AddAttribute(68, "b-wygu4nwgcz");
                    __builder.AddContent(69, Symbole(c));
                    __builder.CloseElement();
                }

                __builder.CloseElement();
            }
        }

        __builder.CloseElement();
    }

    protected override void OnParametersSet()
    {
        // Publier stores its own list in _lus before raising CreneauxChanged, so when the parent
        // hands that same list back, the cells are left as they are. Any other list replaces every
        // cell.
        if (ReferenceEquals(Creneaux, _lus))
        {
            return;
        }

        _lus = Creneaux;
        for (int j = 0; j < 7; j++)
        {
            for (int h = 0; h < HeureFin; h++)
            {
                // All 24 hours are reset, not just the drawn ones, since slots may start before
                // HeureDebut.
                _cases[j, h] = [];
            }
        }

        foreach (Creneau c in Creneaux)
        {
            (int debut, int fin) = Heures(c);
            // Jour must be 0–6 and De/A must start with a two-digit hour. The end is exclusive,
            // with "00:00" read as 24, and h < HeureFin caps the range.
            for (int h = debut; h < fin && h < HeureFin; h++)
            {
                _cases[c.Jour, h].UnionWith(c.Sortes);
            }
        }
    }

    protected override async Task OnAfterRenderAsync(bool premier)
    {
        if (_clavierBranche)
        {
            return;
        }

        // Set before the await, so wiring is tried only once, even if it fails or another render
        // lands while waiting.
        _clavierBranche = true;
        try
        {
            await JS.InvokeVoidAsync("briberixGrille.brancher", _grille);
        }
        catch (Microsoft.JSInterop.JSException)
        {
            // Sans script, la grille garde ses cases et sa souris : le clavier en moins.
        }
    }

    /// <summary>
    /// Les couleurs posées sur une case : une par calque qui la couvre - le
    /// calque édité couvre les cases saisies. Une case saisie qu'aucun calque
    /// ne couvre prend la couleur neutre.
    /// </summary>
    private List<string> Couleurs(int jour, int heure)
    {
        var couleurs = new List<string>();
        foreach (CalqueDispo c in Calques)
        {
            // The edited layer follows the cells being entered rather than its own slots, so it
            // covers every cell holding at least one sort.
            if (c.Edite ? _cases[jour, heure].Count > 0 : c.Contient(jour, heure))
            {
                couleurs.Add(c.Couleur);
            }
        }

        // A filled cell that no layer covers still gets a colour.
        if (couleurs.Count == 0 && _cases[jour, heure].Count > 0)
        {
        couleurs.Add(CouleurNeutre);
    }

    return couleurs;
}

    /// <summary>
    /// Ce que nomme le survol d'une case : son créneau, ses sortes, et les
    /// calques qui l'éclairent.
    /// </summary>
    private string Titre(int jour, int heure)
    {
        HashSet<string> sortes = _cases[jour, heure];
        var cites = Calques
            .Where(c => c.Edite ? sortes.Count > 0 : c.Contient(jour, heure))
            .Select(c => c.Nom)
            .ToList();
        return Jours[jour] + " " + heure + " h–" + (heure + 1) + " h : "
            + (sortes.Count == 0 ? T.X("pas disponible") : string.Join(", ", sortes.Select(NomSorte)))
            + (cites.Count > 0 ? " · " + string.Join(", ", cites) : "");
    }

    /// <summary>Le fond d'une case : sa couleur, une seule couleur la couvrant ; un dégradé angulaire des couleurs de chacun sinon.</summary>
    private static string Fond(List<string> couleurs) =>
        couleurs.Count switch
        {
            0 => "",
            1 => "background:" + couleurs[0],
            _ => "background:linear-gradient(135deg," + string.Join(",",
                couleurs.Select((c, i) => c + " " + (i * 100 / couleurs.Count) + "% " + ((i + 1) * 100 / couleurs.Count) + "%")) + ")",
        };

    private void Commencer(int jour, int heure)
    {
        _focusJour = jour;
        _focusHeure = heure;
        // The mode is fixed on press. A cell lacking the chosen sort starts adding, one holding it
        // starts erasing, and the whole drag keeps that mode.
        _peinture = !_cases[jour, heure].Contains(_sorte);
        Peindre(jour, heure);
    }

    private void Continuer(int jour, int heure)
    {
        if (_peinture is not null)
        {
            Peindre(jour, heure);
        }
    }

    private void Peindre(int jour, int heure)
    {
        if (_peinture == true)
        {
            _cases[jour, heure].Add(_sorte);
        }
        else
        {
            _cases[jour, heure].Remove(_sorte);
        }

        // Every touched cell republishes the whole week.
        Publier();
    }

    private Task Vider()
    {
        foreach (HashSet<string> s in _cases)
        {
            s.Clear();
        }

        return Publier();
    }

    /// <summary>
    /// Des cases aux créneaux : pour chaque jour, les heures contiguës qui
    /// portent les mêmes sortes redeviennent une seule plage.
    /// </summary>
    private Task Publier()
    {
        var creneaux = new List<Creneau>();
        for (int j = 0; j < 7; j++)
        {
            // i advances inside the loop: by one over empty hours, otherwise to the end of the
            // run.
            for (int i = 0; i < HeureFin;)
            {
                HashSet<string> sortes = _cases[j, i];
                if (sortes.Count == 0)
                {
                    i++;
                    continue;
                }

                int fin = i + 1;
                // A run goes on while the next hour holds exactly the same set. {duo} at 9, 10 and
                // 11 followed by {duo, scrim} at 12 gives 09:00–12:00 [duo] and 12:00–13:00 [duo,
                // scrim].
                while (fin < HeureFin && _cases[j, fin].SetEquals(sortes))
                {
                    fin++;
                }

                creneaux.Add(new Creneau(
                    j,
                    i.ToString("00") + ":00",
                    fin == HeureFin ? "00:00" : fin.ToString("00") + ":00",
                    sortes.OrderBy(s => Array.IndexOf(Cles, s)).ToList()));
                i = fin;
            }
        }

        // Must come before the invoke; OnParametersSet compares against this reference.
        _lus = creneaux;
        return CreneauxChanged.InvokeAsync(creneaux);
    }

    public async System.Threading.Tasks.ValueTask DisposeAsync()
    {
        try
        {
            // During disposal, failures from a gone circuit or page are ignored.
            await JS.InvokeVoidAsync("briberixGrille.debrancher", _grille);
        }
        catch (Exception ex) when (ex is Microsoft.JSInterop.JSException or Microsoft.JSInterop.JSDisconnectedException or System.InvalidOperationException or TaskCanceledException)
        {
        }
    }

    private static (int debut, int fin) Heures(Creneau c)
    {
        // Only the first two characters count, so minutes are dropped: "09:30" gives 9.
        int debut = int.Parse(c.De[..2]);
        int fin = c.A == "00:00" ? HeureFin : int.Parse(c.A[..2]);
        return (debut, fin);
    }

    /// <summary>
    /// Un emploi du temps superposé à la grille, sous le nom et la couleur
    /// d'une équipe : il colore les cases qu'il couvre, ce qui laisse voir
    /// où plusieurs disponibilités se recoupent.
    /// </summary>
    public sealed class CalqueDispo
    {
        private readonly bool[,] _cases;

        public CalqueDispo(string nom, string couleur, IReadOnlyList<Creneau> creneaux, bool edite)
        {
            Nom = nom;
            Couleur = couleur;
            Edite = edite;
            _cases = Remplir(creneaux);
        }

        public string Nom { get; }
        public string Couleur { get; }

        /// <summary>
        /// Vrai quand le calque est celui de la saisie en cours : il couvre
        /// alors les cases remplies de la grille, et non ses propres créneaux.
        /// </summary>
        public bool Edite { get; }

        /// <summary>
        /// jour outside 0–6 or heure outside 0–23 throws IndexOutOfRangeException.
        /// </summary>
        public bool Contient(int jour, int heure) => _cases[jour, heure];

        private static bool[,] Remplir(IReadOnlyList<Creneau> creneaux)
        {
            var cases = new bool[7, HeureFin];
            foreach (Creneau c in creneaux)
            {
                (int debut, int fin) = GrilleDisponibilites.Heures(c);
                for (int h = debut; h < fin && h < HeureFin; h++)
                {
                    cases[c.Jour, h] = true;
                }
            }

            return cases;
        }
    }
}
