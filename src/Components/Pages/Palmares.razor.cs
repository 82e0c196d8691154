/*
 * Shows a Cup's results page. It can show the week's bracket, the quarter, year and player
 * standings, the season tournament or the archive of past weeks. OnInitialized reads the cup and
 * the view from the query string. ChargerAsync picks a cup if none was given, then calls LireVue.
 * LireVue fetches only the data of the active view into that view's field. Every user action (cup
 * tab, view tab, week selector, period arrows, archive button) changes a field and runs LireVue
 * again through Agir. BuildRenderTree then draws the fragment of the current view from those
 * fields. The render helpers Texte and DessinerBlason take a base sequence number and use fixed
 * offsets from it, which is why the callers' sequence numbers skip by three or five.
 */
using System.Web;
using garnevan.sydario.com.Components.Grimoire;
using garnevan.sydario.com.Services;
using garnevan.sydario.com.Services.Api;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace garnevan.sydario.com.Components.Pages;

/// <summary>
/// Le palmarès d'une Cup : le tableau de la semaine (en cours ou passée), les classements
/// du trimestre, de l'année et des joueurs, le tournoi de la saison et les archives des
/// semaines. URL de question : `/palmares?cup={Cup}&vue={vue}`.
/// </summary>
[Route("/palmares")]
public class Palmares : PageGrimoire
{
    // Les vues, dans l'ordre des onglets — la première est le défaut.
    private static readonly (string Cle, string Libelle)[] VuesFr =
    [
        ("semaine", T.N("La semaine")), ("trimestre", T.N("Le trimestre")), ("annee", T.N("L'année")),
        ("joueurs", T.N("Les joueurs")), ("tournoi", T.N("Le tournoi")), ("archives", T.N("Les archives")),
    ];
    /// <summary>
    /// Each access builds a new list, passing every stored label through T.X while keeping the key,
    /// so the tabs are recomputed on each render.
    /// </summary>
    private IReadOnlyList<(string Cle, string Libelle)> Vues =>
        VuesFr.Select(v => (v.Cle, T.X(v.Libelle))).ToList();

    /// <summary>
    /// An empty string means no cup is known yet; ChargerAsync fills it in before the first load.
    /// </summary>
    private string _cup = "";
    /// <summary>
    /// Starts on the first tab. It only changes to a key found in VuesFr (from the query string) or
    /// to the key sent back by the view tabs.
    /// </summary>
    private string _vue = "semaine";
    /// <summary>
    /// Shared by the quarter, year and player views, so switching between them keeps the period.
    /// They are null until a standing is loaded and are passed to the API as they are; after each
    /// load they are overwritten with the season and quarter the response reports, so the arrows
    /// step from what is on screen.
    /// </summary>
    private int? _saison, _trimestre;
    /// <summary>
    /// One result field per view. Each keeps its last value when another view is shown, and is
    /// replaced only when LireVue reloads that view.
    /// </summary>
    private TableauCup? _tableau;
    private ClassementCup? _classement;
    private ClassementAnnuel? _annuel;
    private ClassementJoueurs? _joueurs;
    private TournoiSaisonCup? _tournoi;
    /// <summary>
    /// Starts as an empty array rather than null, so VueArchives can test Count directly.
    /// </summary>
    private IReadOnlyList<SemaineArchive> _archives = Array.Empty<SemaineArchive>();
    /// <summary>
    /// Null means the season's week list has not been fetched yet. After the first attempt it is
    /// never null again (an empty array on API error), so the fetch happens only once per page
    /// instance.
    /// </summary>
    private IReadOnlyList<SemaineSaison>? _semaines;
    /// <summary>
    /// Key of the week picked in the selector. An empty string means no week is picked and the live
    /// bracket is used.
    /// </summary>
    private string _semaineChoisie = "";
    /// <summary>
    /// Archive detail of one week, used both by the week view for a past week and by the archives
    /// view for the opened week.
    /// </summary>
    private DetailArchive? _semaine;

    protected override void OnInitialized()
    {
        // Parses the query of the current address. For example, `?cup=x&vue=annee` sets the cup to
        // "x" and the view to "annee". An empty value is ignored, and so is a view key not in
        // VuesFr, which leaves the default "semaine".
        var q = HttpUtility.ParseQueryString(new Uri(Nav.Uri).Query);
        if (q["cup"] is { Length: > 0 } cup) _cup = cup;
        if (q["vue"] is { Length: > 0 } vue && VuesFr.Any(v => v.Cle == vue)) _vue = vue;
    }

    protected override IReadOnlyCollection<string> FluxEcoutes => new[] { "competition", "evenement" };

    protected override async Task ChargerAsync()
    {
        // No cup came from the URL. It takes the Cup of the API's default standing; on an
        // ApiErreur it falls back to the first cup in R, then to a fixed key. Any other exception
        // is not caught here.
        if (_cup.Length == 0)
        {
            try { _cup = (await Api.ClassementAsync()).Cup; }
            catch (ApiErreur) { _cup = R?.Cups.FirstOrDefault()?.Cle ?? "troll_smurf"; }
        }
        // Runs only after _cup is settled, since every per-cup request below uses it.
        await LireVue();
    }

    private async Task LireVue()
    {
        // Loads only what the active view needs. Any key that is not listed, including "archives",
        // ends in the default branch.
        switch (_vue)
        {
            case "semaine":
                // The season's weeks are fetched on the first visit to the week view only. The
                // selection then starts on the week marked current, or on an empty string if none
                // is marked.
                if (_semaines is null)
                {
                    try { _semaines = (await Api.SemainesSaisonAsync()).Semaines; }
                    catch (ApiErreur) { _semaines = Array.Empty<SemaineSaison>(); }
                    _semaineChoisie = _semaines.FirstOrDefault(s => s.Courante)?.Semaine ?? "";
                }
                // A past week is one that is chosen and not the current one. EstCourante also
                // counts every week as current when the list is null or has no current entry, so
                // in that case the live bracket is always loaded.
                if (_semaineChoisie.Length > 0 && !EstCourante(_semaineChoisie))
                {
                    // The archive is fetched only if the one in memory is for a different week. A
                    // 404 leaves _semaine null, which the view shows as "no bracket kept"; other
                    // ApiErreur statuses are not caught here.
                    if (_semaine?.Semaine != _semaineChoisie)
                        try { _semaine = await Api.ArchiveAsync(_semaineChoisie); }
                        catch (ApiErreur ex) when (ex.Statut == 404) { _semaine = null; }
                }
                else
                {
                    // For the current week (or no choice), the live bracket of the selected cup is
                    // fetched on every call, with no caching.
                    _tableau = await Api.TableauAsync(_cup);
                }
                break;
            case "trimestre":
                // Sends the current period (null on first load) and then adopts the period the
                // response describes. If _saison is 3 and _trimestre is 2, the request is for S3
                // Q2, and whatever season and quarter come back become the new state.
                _classement = await Api.ClassementAsync(_cup, _saison, _trimestre);
                _saison = _classement.Saison;
                _trimestre = _classement.Trimestre;
                break;
            case "annee":
                // Only the season is sent and written back; _trimestre is left as it was for the
                // quarter and player views.
                _annuel = await Api.ClassementAnnuelAsync(_cup, _saison);
                _saison = _annuel.Saison;
                break;
            case "joueurs":
                _joueurs = await Api.ClassementJoueursAsync(_cup, _saison, _trimestre);
                _saison = _joueurs.Saison;
                _trimestre = _joueurs.Trimestre;
                break;
            case "tournoi":
                // The tournament is requested by cup alone; the period arrows do not affect it.
                _tournoi = await Api.TournoiSaisonAsync(_cup);
                break;
            default: // archives
                // Archives are not filtered by cup; the Cup filter only applies when a week is
                // opened and its per-cup brackets are shown.
                _archives = await Api.ArchivesAsync();
                break;
        }
    }

    // --- gestes ---

    private async Task ChoisirSemaine(ChangeEventArgs e)
    {
        // A null select value becomes an empty string, which LireVue and VueSemaine treat as the
        // live week.
        _semaineChoisie = e.Value?.ToString() ?? "";
        await Agir(LireVue);
    }
    private async Task ChoisirCup(string cup)
    {
        _cup = cup;
        // Clearing the archive detail makes the week view refetch it for a past week, and closes
        // any week opened in the archives view.
        _semaine = null;
        await Agir(LireVue);
    }
    private async Task ChoisirVue(string vue) { _vue = vue; await Agir(LireVue); }

    /// <summary>Un trimestre de plus ou de moins : passé le quatrième ou avant le premier,
    /// la saison bascule elle aussi ; jamais avant la saison 1.</summary>
    private async Task Trimestre(int sens)
    {
        // Steps the quarter with wrap-around, treating missing values as 1. From S3 Q1 with -1, t
        // becomes 0, so Q4 of S2; from S2 Q4 with +1, t becomes 5, so Q1 of S3. From S1 Q1 with
        // -1, s becomes 0 and the method returns without changing state or reloading. There is no
        // upper bound on the season.
        var t = (_trimestre ?? 1) + sens;
        var s = _saison ?? 1;
        if (t < 1) { t = 4; s--; }
        if (t > 4) { t = 1; s++; }
        if (s < 1) return;
        _saison = s;
        _trimestre = t;
        await Agir(LireVue);
    }

    private async Task Saison(int sens)
    {
        // A missing season counts as 1. A step that would reach season 0 is dropped before any
        // state changes; stepping forward has no upper limit.
        if ((_saison ?? 1) + sens < 1) return;
        _saison = (_saison ?? 1) + sens;
        await Agir(LireVue);
    }

    /// <summary>
    /// Loads the clicked week straight into _semaine, without going through LireVue and without the
    /// 404 handling used in the week view.
    /// </summary>
    private async Task OuvrirSemaine(string semaine) => await Agir(async () => _semaine = await Api.ArchiveAsync(semaine));

    // --- rendu ---

    private bool EstCourante(string semaine) => _semaines is null
        || _semaines.FirstOrDefault(s => s.Courante)?.Semaine is null
        || _semaines.First(s => s.Courante).Semaine == semaine;

    /// <summary>
    /// Looks up the label the week list gives for this key first. Otherwise, a key shorter than six
    /// characters is shown as is, and a longer one is split: everything after the first four
    /// characters fills {0} and the first four fill {1}. For example, "123456" gives {0} = "56" and
    /// {1} = "1234".
    /// </summary>
    private string LibelleSemaine(string semaine)
    {
        if (_semaines?.FirstOrDefault(s => s.Semaine == semaine)?.Libelle is { } libelle) return libelle;
        return semaine.Length < 6 ? semaine : T.F("semaine {0} de {1}", semaine.Substring(4), semaine.Substring(0, 4));
    }

    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        // The page title and the header use the same T.X text; the title fragment takes sequence 2
        // inside its own builder.
        __builder.OpenComponent<PageTitle>(0);
        __builder.AddAttribute(1, "ChildContent", (RenderFragment)(titre => titre.AddContent(2, T.X("Le palmarès"))));
        __builder.CloseComponent();
        __builder.OpenElement(3, "div");
        __builder.AddAttribute(4, "class", "ecran palmares");
        __builder.OpenComponent<EnTete>(5);
        __builder.AddComponentParameter(6, "Rubrique", "Fasti");
        __builder.AddComponentParameter(7, "Titre", T.X("Le palmarès"));
        __builder.AddComponentParameter(8, "SousTitre", T.X("Les tableaux, les classements de la saison, le tournoi du trimestre et les archives, Cup par Cup."));
        __builder.CloseComponent();
        // Cup tabs are drawn only when R is available. Their choices are R's cup keys and names,
        // and picking one calls ChoisirCup.
        if (R is not null)
        {
            __builder.OpenComponent<Onglets>(9);
            __builder.AddComponentParameter(10, "Choix", (IReadOnlyList<(string, string)>)R.Cups.Select(x => (x.Cle, x.Nom)).ToList());
            __builder.AddComponentParameter(11, "Actif", _cup);
            __builder.AddComponentParameter(12, "ActifChanged", EventCallback.Factory.Create<string>(this, ChoisirCup));
            __builder.CloseComponent();
        }
        // View tabs are always drawn from Vues. The active tab is _vue, and picking one calls
        // ChoisirVue, which reloads that view.
        __builder.OpenComponent<Onglets>(13);
        __builder.AddComponentParameter(14, "Choix", Vues);
        __builder.AddComponentParameter(15, "Actif", _vue);
        __builder.AddComponentParameter(16, "ActifChanged", EventCallback.Factory.Create<string>(this, ChoisirVue));
        __builder.CloseComponent();
        // The banner receives the base page's error and info messages, whatever the view.
        __builder.OpenComponent<Bandeau>(17);
        __builder.AddComponentParameter(18, "Erreur", Erreur);
        __builder.AddComponentParameter(19, "Info", Info);
        __builder.CloseComponent();
        // While Charge or Occupe is set, the loading component replaces the whole view content, so
        // no fragment reads half-loaded fields.
        if (Charge || Occupe)
        {
            __builder.OpenComponent<Chargement>(20);
            __builder.CloseComponent();
        }
        else
        {
            // Uses the same keys as LireVue, with the same fallback to archives, so the fragment
            // drawn matches the data that was loaded.
            __builder.AddContent(21, _vue switch
            {
                "semaine" => VueSemaine(),
                "trimestre" => VueTrimestre(),
                "annee" => VueAnnee(),
                "joueurs" => VueJoueurs(),
                "tournoi" => VueTournoi(),
                _ => VueArchives(),
            });
        }
        __builder.CloseElement();
    }

    /// <summary>Le tableau de la semaine en cours, ou celui d'une semaine passée choisie
    /// dans la liste des semaines de la saison.</summary>
    private RenderFragment VueSemaine() => __builder =>
    {
        // Uses the same past-week test as LireVue, so the archive branch is drawn exactly when the
        // archive (not the live bracket) was the one fetched.
        var passee = _semaineChoisie.Length > 0 && !EstCourante(_semaineChoisie);
        // The week selector appears only when the season has at least two weeks; a single week
        // leaves nothing to choose.
        if (_semaines is { Count: > 1 })
        {
            __builder.OpenElement(0, "label");
            __builder.AddAttribute(1, "class", "champ choix-semaine");
            Texte(__builder, 2, "span", null, T.X("Semaine"));
            __builder.OpenElement(5, "select");
            // The select shows _semaineChoisie as its value; a change calls ChoisirSemaine, which
            // reloads through LireVue.
            __builder.AddAttribute(6, "value", _semaineChoisie);
            __builder.AddAttribute(7, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, ChoisirSemaine));
            foreach (var s in _semaines)
            {
                __builder.OpenElement(8, "option");
                __builder.AddAttribute(9, "value", s.Semaine);
                __builder.AddContent(10, s.Libelle);
                // Marks the current week's option with a suffix; the other options get an empty
                // string as their second content.
                __builder.AddContent(11, s.Courante ? " · " + T.X("en cours") : "");
                __builder.CloseElement();
            }
            __builder.CloseElement();
            __builder.CloseElement();
        }
        __builder.OpenElement(12, "section");
        __builder.AddAttribute(13, "class", "cadre");
        // The subtitle with the week label and the cup format is shown only for the live bracket,
        // and only once it has loaded.
        if (!passee && _tableau is { } tableauSemaine)
        {
            __builder.OpenElement(14, "p");
            __builder.AddAttribute(15, "class", "sous-texte");
            __builder.AddContent(16, LibelleSemaine(tableauSemaine.Semaine));
            __builder.AddContent(17, " · ");
            __builder.AddContent(18, TexteCups.Format(tableauSemaine.Format));
            __builder.CloseElement();
        }
        Texte(__builder, 19, "h2", "titre", T.X("Le tableau de la semaine"));
        if (passee)
        {
            // The week's archive holds one bracket per cup; only the selected cup's entry is
            // drawn. It is missing when the archive came back 404 (null) or when the cup has no
            // entry that week.
            var archive = _semaine?.Cups.FirstOrDefault(x => x.Cup == _cup);
            if (archive is not null)
                __builder.AddContent(22, Arbre(archive.Tableau));
            else
                Texte(__builder, 23, "p", "vide", T.X("Aucun tableau gardé pour cette semaine dans cette Cup."));
        }
        else if (_tableau?.Tableau is { Rounds.Count: > 0 } tableau)
        {
            // A masked bracket gets the anonymity notice. Otherwise, a bracket whose Locked is not
            // true (false or null) gets the provisional-order notice.
            if (tableau.Masked == true)
                Texte(__builder, 26, "p", "sous-texte", T.X("Tableau anonyme : les autres équipes sont dévoilées 15 minutes après le départ de l'événement."));
            else if (tableau.Locked != true)
                Texte(__builder, 29, "p", "sous-texte", T.X("Ordre provisoire : il se fige au départ de l'événement (plages horaires et pige)."));
            // Reached only when the live bracket has at least one round.
            __builder.AddContent(32, Arbre(tableau));
        }
        else
        {
            // The count is null when no bracket was loaded. A null compared with 0 is false, so
            // that case gets the "no team" message; one entered team gets the message that at
            // least two are needed.
            var inscrites = _tableau?.Tableau.Entries.Count;
            Texte(__builder, 33, "p", "vide", inscrites > 0
                ? T.F("{0} équipe inscrite : il en faut au moins deux pour dresser le tableau.", inscrites)
                : T.X("Aucune équipe inscrite cette semaine dans cette Cup."));
        }
        __builder.CloseElement();
    };

    private RenderFragment VueTrimestre() => __builder =>
    {
        __builder.OpenElement(0, "section");
        __builder.AddAttribute(1, "class", "cadre");
        // The period header's arrows call Trimestre(-1) and Trimestre(1). A missing season or
        // quarter is shown as 0.
        __builder.AddContent(2, TetePeriode(T.X("Classement du trimestre"),
            T.X("Trimestre précédent"), () => Trimestre(-1),
            T.F("Saison {0} · trimestre {1}", _saison.GetValueOrDefault(), _trimestre.GetValueOrDefault()),
            T.X("Trimestre suivant"), () => Trimestre(1)));
        // The podium and the table appear only when there is at least one row; otherwise the empty
        // message takes their place.
        if (_classement?.Lignes is { Count: > 0 } lignes)
        {
            // The first three rows, in the order the API returned them, feed the podium with their
            // rank, team and points.
            __builder.AddContent(3, Podium(lignes.Take(3).Select(l => (l.Rang, l.Equipe, l.Points))));
            __builder.OpenElement(4, "div");
            __builder.AddAttribute(5, "class", "tableau-defilant");
            __builder.OpenElement(6, "table");
            __builder.AddAttribute(7, "class", "manuscrit palmares-table");
            __builder.OpenElement(8, "thead");
            __builder.OpenElement(9, "tr");
            // Each Texte call uses three sequence numbers, so the header cells step by three (10,
            // 13, 16).
            Texte(__builder, 10, "th", null, "#");
            Texte(__builder, 13, "th", null, T.X("Équipe"));
            Texte(__builder, 16, "th", null, T.X("Points"));
            __builder.OpenElement(19, "th");
            __builder.AddAttribute(20, "title", T.X("Samedis joués"));
            __builder.AddContent(21, T.X("Samedis"));
            __builder.CloseElement();
            __builder.OpenElement(22, "th");
            __builder.AddAttribute(23, "title", T.X("Samedis qui ne comptent pas (les 8 meilleurs sur 11 comptent)"));
            __builder.AddContent(24, T.X("Écartés"));
            __builder.CloseElement();
            Texte(__builder, 25, "th", null, T.X("Séries gagnées"));
            Texte(__builder, 28, "th", null, T.X("Titres"));
            Texte(__builder, 31, "th", null, T.X("Meilleur samedi"));
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.OpenElement(34, "tbody");
            foreach (var v in lignes)
            {
                __builder.OpenElement(35, "tr");
                // Highlights the row of the viewer's active team. A row with no team never
                // matches, even when the viewer has no active team.
                __builder.AddAttribute(36, "class", v.Equipe is not null && v.Equipe.Id == Moi?.EquipeActive?.Id ? "moi" : "");
                Texte(__builder, 37, "td", null, v.Rang);
                __builder.OpenElement(40, "td");
                __builder.AddContent(41, Equipe(v.Equipe));
                __builder.CloseElement();
                __builder.OpenElement(42, "td");
                Texte(__builder, 43, "strong", null, v.Points);
                __builder.CloseElement();
                Texte(__builder, 46, "td", null, v.Samedis);
                Texte(__builder, 49, "td", null, v.Ecartes);
                Texte(__builder, 52, "td", null, v.SeriesGagnees);
                // A team with at least one title shows a trophy and the count; zero shows a dash.
                Texte(__builder, 55, "td", null, v.Titres > 0 ? $"🏆 {v.Titres}" : "—");
                Texte(__builder, 58, "td", null, v.MeilleurSamedi);
                __builder.CloseElement();
            }
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.CloseElement();
        }
        else
        {
            Texte(__builder, 61, "p", "vide", T.X("Aucune équipe classée ce trimestre dans cette Cup."));
        }
        // A fixed footnote describing the scoring rules; it is shown whether or not there are
        // rows.
        Texte(__builder, 64, "p", "sous-texte", T.X("Participation 5 points, séries gagnées 10 à 40, champion +10 ; les 8 meilleurs samedis sur 11 comptent."));
        __builder.CloseElement();
    };

    private RenderFragment VueAnnee() => __builder =>
    {
        __builder.OpenElement(0, "section");
        __builder.AddAttribute(1, "class", "cadre");
        __builder.AddContent(2, TetePeriode(T.X("Classement de l'année"),
            T.X("Saison précédente"), () => Saison(-1),
            T.F("Saison {0}", _saison.GetValueOrDefault()),
            T.X("Saison suivante"), () => Saison(1)));
        if (_annuel?.Lignes is { Count: > 0 } lignes)
        {
            // Same podium as the quarter view, built from the year rows' rank, team and points.
            __builder.AddContent(3, Podium(lignes.Take(3).Select(l => (l.Rang, l.Equipe, l.Points))));
            __builder.OpenElement(4, "div");
            __builder.AddAttribute(5, "class", "tableau-defilant");
            __builder.OpenElement(6, "table");
            __builder.AddAttribute(7, "class", "manuscrit palmares-table");
            __builder.OpenElement(8, "thead");
            __builder.OpenElement(9, "tr");
            Texte(__builder, 10, "th", null, "#");
            Texte(__builder, 13, "th", null, T.X("Équipe"));
            Texte(__builder, 16, "th", null, T.X("Points"));
            Texte(__builder, 19, "th", null, T.X("Samedis"));
            Texte(__builder, 22, "th", null, T.X("Séries gagnées"));
            Texte(__builder, 25, "th", null, T.X("Titres"));
            Texte(__builder, 28, "th", null, T.X("Points de tournoi"));
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.OpenElement(31, "tbody");
            foreach (var ligne in lignes)
            {
                __builder.OpenElement(32, "tr");
                __builder.AddAttribute(33, "class", ligne.Equipe is not null && ligne.Equipe.Id == Moi?.EquipeActive?.Id ? "moi" : "");
                Texte(__builder, 34, "td", null, ligne.Rang);
                __builder.OpenElement(37, "td");
                __builder.AddContent(38, Equipe(ligne.Equipe));
                __builder.CloseElement();
                __builder.OpenElement(39, "td");
                Texte(__builder, 40, "strong", null, ligne.Points);
                __builder.CloseElement();
                // The Played and Wins fields fill the Samedis and Séries gagnées columns;
                // Tournament fills the tournament points column.
                Texte(__builder, 43, "td", null, ligne.Played);
                Texte(__builder, 46, "td", null, ligne.Wins);
                Texte(__builder, 49, "td", null, ligne.Titles > 0 ? $"🏆 {ligne.Titles}" : "—");
                Texte(__builder, 52, "td", null, ligne.Tournament);
                __builder.CloseElement();
            }
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.CloseElement();
        }
        else
        {
            Texte(__builder, 55, "p", "vide", T.X("Aucune équipe classée cette saison dans cette Cup."));
        }
        Texte(__builder, 58, "p", "sous-texte", T.X("Les quatre trimestres de la saison, plus les points gagnés aux tournois de la saison."));
        __builder.CloseElement();
    };

    private RenderFragment VueJoueurs() => __builder =>
    {
        __builder.OpenElement(0, "section");
        __builder.AddAttribute(1, "class", "cadre");
        // Shares Trimestre with the quarter view, so stepping here also moves the period the
        // quarter view will load.
        __builder.AddContent(2, TetePeriode(T.X("Classement des joueurs"),
            T.X("Trimestre précédent"), () => Trimestre(-1),
            T.F("Saison {0} · trimestre {1}", _saison.GetValueOrDefault(), _trimestre.GetValueOrDefault()),
            T.X("Trimestre suivant"), () => Trimestre(1)));
        if (_joueurs?.Lignes is { Count: > 0 } lignes)
        {
            __builder.OpenElement(3, "ol");
            __builder.AddAttribute(4, "class", "palmares-joueurs");
            // The rank shown is the position in the list plus one, not a field of the row, and the
            // first three positions get the podium-1 to podium-3 classes.
            for (var i = 0; i < lignes.Count; i++)
            {
                var joueur = lignes[i];
                // Falls back to the username when there is no display name; the same name feeds
                // the avatar and the bold label.
                var nom = joueur.DisplayName ?? joueur.Username;
                __builder.OpenElement(5, "li");
                // Highlights the viewer's own player row by comparing the player Id with Moi's Id.
                __builder.AddAttribute(6, "class", (joueur.Id == Moi?.Id ? "moi" : "") + " " + (i < 3 ? $"podium-{i + 1}" : ""));
                Texte(__builder, 7, "span", "palmares-rang", i + 1);
                __builder.OpenElement(10, "a");
                __builder.AddAttribute(11, "class", "palmares-joueur");
                // The username is escaped with Uri.EscapeDataString so it forms a single path
                // segment of the relative link.
                __builder.AddAttribute(12, "href", "joueurs/" + Uri.EscapeDataString(joueur.Username));
                __builder.OpenElement(13, "span");
                __builder.AddAttribute(14, "class", "portrait-medaillon");
                __builder.OpenComponent<Avatar>(15);
                __builder.AddComponentParameter(16, "Url", joueur.Avatar);
                __builder.AddComponentParameter(17, "Nom", nom);
                __builder.CloseComponent();
                __builder.CloseElement();
                __builder.OpenElement(18, "span");
                Texte(__builder, 19, "strong", null, nom);
                Texte(__builder, 22, "small", "sous-texte", T.F("{0} samedi(s) · {1} série(s) gagnée(s)", joueur.Played, joueur.Wins));
                __builder.CloseElement();
                __builder.CloseElement();
                Texte(__builder, 25, "strong", "palmares-points", joueur.Points);
                __builder.CloseElement();
            }
            __builder.CloseElement();
        }
        else
        {
            Texte(__builder, 28, "p", "vide", T.X("Aucun joueur classé ce trimestre dans cette Cup."));
        }
        Texte(__builder, 31, "p", "sous-texte", T.X("Chaque joueur principal reçoit les points de son équipe du jour."));
        __builder.CloseElement();
    };

    /// <summary>Le tournoi de la saison : son résumé, la championne, le tableau des
    /// gagnants, celui des perdants, la grande finale et le classement final.</summary>
    private RenderFragment VueTournoi() => __builder =>
    {
        __builder.OpenElement(0, "section");
        __builder.AddAttribute(1, "class", "cadre");
        Texte(__builder, 2, "h2", "titre", T.X("Le tournoi de la saison"));
        // The pattern is true when _tournoi is null or its Tournoi is null; both show the same
        // message.
        if (_tournoi?.Tournoi is not { } tournoi)
        {
            Texte(__builder, 5, "p", "vide", T.X("Pas de tournoi ce trimestre dans cette Cup pour l'instant. Les meilleures équipes du classement y sont qualifiées."));
        }
        else
        {
            __builder.OpenElement(8, "p");
            __builder.AddAttribute(9, "class", "sous-texte");
            // A Kind of "mega" selects the end-of-season wording; any other value gets the quarter
            // tournament wording.
            __builder.AddContent(10, tournoi.Kind == "mega" ? T.X("Le méga-tournoi de fin de saison") : T.X("Le tournoi du trimestre"));
            __builder.AddContent(11, " · ");
            __builder.AddContent(12, T.F("saison {0}, trimestre {1}", tournoi.Season, tournoi.Quarter));
            __builder.AddContent(13, " · ");
            __builder.AddContent(14, T.F("{0} places", tournoi.Size));
            __builder.AddContent(15, " · ");
            __builder.AddContent(16, T.X("double élimination, séries BO3"));
            // Progress counts are added to the summary only when the tournament has a bracket.
            if (tournoi.Tableau is { } avancement)
            {
                __builder.AddContent(17, " · ");
                __builder.AddContent(18, T.F("{0} / {1} matchs joués", avancement.Played, avancement.Total));
            }
            __builder.CloseElement();
            if (tournoi.Tableau is { } tableau)
            {
                if (tableau.Champion is { } championne)
                {
                    __builder.OpenElement(19, "div");
                    __builder.AddAttribute(20, "class", "palmares-sacre");
                    // A champion with no Id is drawn with 0 and a missing tag with an empty
                    // string; DessinerBlason takes sequences 21 to 25, so the next element starts
                    // at 26.
                    DessinerBlason(__builder, 21, championne.Id.GetValueOrDefault(), championne.Tag ?? "", championne.LogoUrl, 64);
                    __builder.OpenElement(26, "span");
                    Texte(__builder, 27, "small", "rubrique", "Victrix");
                    Texte(__builder, 30, "strong", null, $"[{championne.Tag}] {championne.Name}");
                    __builder.CloseElement();
                    __builder.CloseElement();
                }
                Texte(__builder, 33, "h3", "palmares-sous-titre", T.X("Tableau des gagnants"));
                // The winners' bracket is always drawn; the losers' bracket only when it has
                // rounds. The grand final is wrapped as one round holding one match, and sorte "F"
                // switches the column title.
                __builder.AddContent(36, ArbreTournoi(tableau.W, "W"));
                if (tableau.L.Count > 0)
                {
                    Texte(__builder, 37, "h3", "palmares-sous-titre", T.X("Tableau des perdants"));
                    __builder.AddContent(40, ArbreTournoi(tableau.L, "L"));
                }
                if (tableau.Final is { } finale)
                {
                    Texte(__builder, 41, "h3", "palmares-sous-titre", T.X("Grande finale"));
                    __builder.AddContent(44, ArbreTournoi([[finale]], "F"));
                }
                if (tableau.Places is { Count: > 0 } places)
                {
                    Texte(__builder, 45, "h3", "palmares-sous-titre", T.X("Classement final"));
                    __builder.OpenElement(48, "ol");
                    __builder.AddAttribute(49, "class", "liste");
                    foreach (var place in places)
                    {
                        // Names each final place by finding the seed with the same Id. Without a
                        // match, it falls back to "#" and the Id.
                        var equipe = tableau.Seeds.FirstOrDefault(s => s.Id == place.Id);
                        __builder.OpenElement(50, "li");
                        Texte(__builder, 51, "span", "palmares-rang", place.Place);
                        Texte(__builder, 54, "span", "liste-corps", equipe is not null ? "[" + equipe.Tag + "] " + equipe.Name : $"#{place.Id}");
                        __builder.CloseElement();
                    }
                    __builder.CloseElement();
                }
            }
            // The null-forgiving operator holds because this branch is reached only after
            // _tournoi?.Tournoi was found non-null.
            if (_tournoi!.PageWeb is { Length: > 0 } pageWeb)
            {
                __builder.OpenElement(57, "a");
                __builder.AddAttribute(58, "class", "lien-plume");
                __builder.AddAttribute(59, "href", pageWeb);
                __builder.AddContent(60, T.X("Voir sur le site"));
                __builder.CloseElement();
            }
        }
        __builder.CloseElement();
    };

    /// <summary>Les semaines jouées et leurs championnes ; la semaine ouverte montre le
    /// tableau de chaque Cup.</summary>
    private RenderFragment VueArchives() => __builder =>
    {
        __builder.OpenElement(0, "section");
        __builder.AddAttribute(1, "class", "cadre");
        Texte(__builder, 2, "h2", "titre", T.X("Les archives des semaines"));
        // An empty archive list shows only the message; the detail sections below still depend on
        // _semaine alone.
        if (_archives.Count == 0)
        {
            Texte(__builder, 5, "p", "vide", T.X("Aucune semaine jouée pour l'instant."));
        }
        else
        {
            __builder.OpenElement(8, "div");
            __builder.AddAttribute(9, "class", "palmares-semaines");
            foreach (var s in _archives)
            {
                __builder.OpenElement(10, "button");
                __builder.AddAttribute(11, "type", "button");
                // The week button whose key matches the loaded archive gets the "choisie" class.
                __builder.AddAttribute(12, "class", "palmares-semaine " + (s.Semaine == _semaine?.Semaine ? "choisie" : ""));
                // Each iteration's own s is captured by the lambda, so every button opens its own
                // week through OuvrirSemaine.
                __builder.AddAttribute(13, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OuvrirSemaine(s.Semaine)));
                Texte(__builder, 14, "strong", null, s.Libelle);
                // Only champions that have a team are listed. The cup name comes from R when it
                // can be resolved; otherwise the raw cup key is shown.
                foreach (var championne in s.Championnes.Where(x => x.Equipe is not null))
                    Texte(__builder, 17, "small", null, $"🏆 {R?.NomCup(championne.Cup) ?? championne.Cup} : [{championne.Equipe!.Tag}] {championne.Equipe.Nom}");
                // The "no champion" note appears only when the list is empty.
                if (s.Championnes.Count == 0)
                    Texte(__builder, 20, "small", "sous-texte", T.X("pas de championne"));
                __builder.CloseElement();
            }
            __builder.CloseElement();
        }
        __builder.CloseElement();
        // After the archive section comes one section per cup of the opened week, each with the
        // week label, the cup name and its bracket.
        if (_semaine is { } semaine)
        {
            foreach (var cup in semaine.Cups)
            {
                __builder.OpenElement(23, "section");
                __builder.AddAttribute(24, "class", "cadre");
                Texte(__builder, 25, "p", "rubrique", semaine.Libelle);
                Texte(__builder, 28, "h2", "titre", cup.Nom);
                __builder.AddContent(31, Arbre(cup.Tableau));
                __builder.CloseElement();
            }
        }
    };

    /// <summary>L'en-tête d'un classement : son titre et la période, entre un bouton
    /// « précédent » et un bouton « suivant ».</summary>
    private RenderFragment TetePeriode(string titre, string precedent, Func<Task> avant, string periode, string suivant, Func<Task> apres) => __builder =>
    {
        // Both arrows are bound with EventCallback.Factory and this component as receiver, so the
        // component re-renders after the step task finishes.
        __builder.OpenElement(0, "div");
        __builder.AddAttribute(1, "class", "palmares-tete");
        __builder.OpenElement(2, "div");
        Texte(__builder, 3, "h2", "titre", titre);
        __builder.CloseElement();
        __builder.OpenElement(6, "span");
        __builder.AddAttribute(7, "class", "palmares-periode");
        __builder.OpenElement(8, "button");
        __builder.AddAttribute(9, "class", "bouton-plume");
        __builder.AddAttribute(10, "type", "button");
        __builder.AddAttribute(11, "title", precedent);
        __builder.AddAttribute(12, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, avant));
        __builder.AddContent(13, "‹");
        __builder.CloseElement();
        Texte(__builder, 14, "strong", null, periode);
        __builder.OpenElement(17, "button");
        __builder.AddAttribute(18, "class", "bouton-plume");
        __builder.AddAttribute(19, "type", "button");
        __builder.AddAttribute(20, "title", suivant);
        __builder.AddAttribute(21, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, apres));
        __builder.AddContent(22, "›");
        __builder.CloseElement();
        __builder.CloseElement();
        __builder.CloseElement();
    };

    /// <summary>Une équipe en lien vers sa confrérie ; un tiret sans équipe.</summary>
    private RenderFragment Equipe(EquipeResume? e) => __builder =>
    {
        // With no team, a dash is drawn and the method returns before the link is opened, so
        // nothing is left unclosed.
        if (e is null)
        {
            Texte(__builder, 0, "span", "sous-texte", "—");
            return;
        }
        __builder.OpenElement(3, "a");
        __builder.AddAttribute(4, "class", "palmares-equipe");
        // A relative link built from the team slug; the crest takes sequences 6 to 10 and the name
        // starts at 11.
        __builder.AddAttribute(5, "href", "confreries/" + e.Slug);
        DessinerBlason(__builder, 6, e.Id, e.Tag, e.Logo, 28);
        Texte(__builder, 11, "span", null, $"[{e.Tag}] {e.Nom}");
        __builder.CloseElement();
    };

    /// <summary>Les trois premières places, en podium : 🥇 🥈 🥉 et les points au-dessous.</summary>
    private RenderFragment Podium(IEnumerable<(int rang, EquipeResume? equipe, int points)> trois) => __builder =>
    {
        __builder.OpenElement(0, "div");
        __builder.AddAttribute(1, "class", "podium");
        // The medal is picked by rank: 1 is gold, 2 is silver, and any other rank gets bronze.
        foreach (var (rang, equipe, points) in trois)
        {
            __builder.OpenElement(2, "a");
            __builder.AddAttribute(3, "class", $"podium-place podium-{rang}");
            // With no team, the href value is null, and Blazor leaves out an attribute whose value
            // is null, so the place is not a link.
            __builder.AddAttribute(4, "href", equipe is null ? null : $"confreries/{equipe.Slug}");
            Texte(__builder, 5, "span", "podium-medaille", rang == 1 ? "🥇" : rang == 2 ? "🥈" : "🥉");
            if (equipe is not null)
            {
                DessinerBlason(__builder, 8, equipe.Id, equipe.Tag, equipe.Logo, 56);
                Texte(__builder, 13, "strong", null, $"[{equipe.Tag}] {equipe.Nom}");
            }
            // The points are shown even when the place has no team.
            Texte(__builder, 16, "span", "podium-points", T.F("{0} points", points));
            __builder.CloseElement();
        }
        __builder.CloseElement();
    };

    /// <summary>Le tableau d'élimination d'une semaine : une colonne par tour, les matchs
    /// les uns sous les autres, puis la championne.</summary>
    private RenderFragment Arbre(BracketCup t) => __builder =>
    {
        __builder.OpenElement(0, "div");
        __builder.AddAttribute(1, "class", "tableau-defilant");
        __builder.OpenElement(2, "div");
        __builder.AddAttribute(3, "class", "arbre");
        // Draws one column per round, in round order, each with its matches stacked.
        for (var tour = 0; tour < t.Rounds.Count; tour++)
        {
            var matchs = t.Rounds[tour];
            __builder.OpenElement(4, "div");
            __builder.AddAttribute(5, "class", "arbre-tour");
            // Names the round by its position from the end. With three rounds the columns read
            // Tour 1, Demi-finales, Finale; with two, Tour 1 and Finale; with one, just Tour 1.
            Texte(__builder, 6, "p", "arbre-titre", tour == t.Rounds.Count - 1 && t.Rounds.Count > 1
                ? T.X("Finale") : tour == t.Rounds.Count - 2 && t.Rounds.Count > 2
                    ? T.X("Demi-finales") : T.F("Tour {0}", tour + 1));
            foreach (var m in matchs)
            {
                __builder.OpenElement(9, "div");
                // Bye matches get the "exempt" class, and both lines receive the flag so the
                // winner styling is suppressed.
                __builder.AddAttribute(10, "class", "arbre-match " + (m.Bye ? "exempt" : ""));
                __builder.AddContent(11, Ligne(m.A, m.Winner, m.Bye));
                __builder.AddContent(12, Ligne(m.B, m.Winner, m.Bye));
                __builder.CloseElement();
            }
            __builder.CloseElement();
        }
        // A final column with the champion's crest and name is added only when the bracket names a
        // champion.
        if (t.Champion is { } champion)
        {
            __builder.OpenElement(13, "div");
            __builder.AddAttribute(14, "class", "arbre-tour");
            Texte(__builder, 15, "p", "arbre-titre", "Victrix");
            __builder.OpenElement(18, "div");
            __builder.AddAttribute(19, "class", "arbre-championne");
            DessinerBlason(__builder, 20, champion.Id.GetValueOrDefault(), champion.Tag, champion.LogoUrl, 54);
            Texte(__builder, 25, "strong", null, $"[{champion.Tag}] {champion.Name}");
            __builder.CloseElement();
            __builder.CloseElement();
        }
        __builder.CloseElement();
        __builder.CloseElement();
    };

    private RenderFragment Ligne(EquipeCup? e, EquipeCup? gagnant, bool exempt) => __builder =>
    {
        // Matches the line's team with the winner by Id, or by Name when this team has no Id. A
        // null team or a null winner never counts as the winner.
        var estGagnant = e is not null && gagnant is not null
            && (e.Id is null ? e.Name == gagnant.Name : e.Id == gagnant.Id);
        __builder.OpenElement(0, "div");
        // The "moi" class needs a non-null Id equal to the viewer's active team Id; the winner
        // class is dropped in bye matches.
        __builder.AddAttribute(1, "class", $"arbre-equipe {(estGagnant && !exempt ? "gagnant" : "")} {(e?.Id is not null && e.Id == Moi?.EquipeActive?.Id ? "moi" : "")}");
        if (e is not null)
        {
            DessinerBlason(__builder, 2, e.Id.GetValueOrDefault(), e.Tag, e.LogoUrl, 22);
            // A masked team is shown by its name alone, without the bracketed tag.
            Texte(__builder, 7, "span", null, e.Masked == true ? e.Name : $"[{e.Tag}] {e.Name}");
        }
        else
        {
            // An empty slot reads "exempté" in a bye match and a dash otherwise.
            Texte(__builder, 10, "span", "sous-texte", exempt ? T.X("exempté") : "—");
        }
        __builder.CloseElement();
    };

    /// <summary>Un tableau du tournoi de la saison : une colonne par tour, sans les
    /// matchs joués d'office.</summary>
    private RenderFragment ArbreTournoi(IReadOnlyList<IReadOnlyList<MatchTournoi>> tours, string sorte) => __builder =>
    {
        __builder.OpenElement(0, "div");
        __builder.AddAttribute(1, "class", "tableau-defilant");
        __builder.OpenElement(2, "div");
        __builder.AddAttribute(3, "class", "arbre");
        for (var tour = 0; tour < tours.Count; tour++)
        {
            __builder.OpenElement(4, "div");
            __builder.AddAttribute(5, "class", "arbre-tour");
            Texte(__builder, 6, "p", "arbre-titre", sorte == "F" ? T.X("Grande finale") : T.F("Tour {0}", tour + 1));
            // Matches marked Auto are skipped, but the round's column and title are still drawn
            // even if every match in it was skipped.
            foreach (var m in tours[tour].Where(m => !m.Auto))
            {
                __builder.OpenElement(9, "div");
                __builder.AddAttribute(10, "class", "arbre-match");
                __builder.AddContent(11, LigneTournoi(m.A, m));
                __builder.AddContent(12, LigneTournoi(m.B, m));
                __builder.CloseElement();
            }
            __builder.CloseElement();
        }
        __builder.CloseElement();
        __builder.CloseElement();
    };

    private RenderFragment LigneTournoi(EquipeTournoi? e, MatchTournoi m) => __builder =>
    {
        // Only a real team counts as the winner, and only when the match winner's Id equals its
        // own.
        var estGagnant = e is not null && e.Reelle && m.Winner?.Id == e.Id;
        __builder.OpenElement(0, "div");
        __builder.AddAttribute(1, "class", $"arbre-equipe {(estGagnant ? "gagnant" : "")} {(e?.Id is not null && e.Id == Moi?.EquipeActive?.Id ? "moi" : "")}");
        if (e is not null && e.Reelle)
        {
            DessinerBlason(__builder, 2, e.Id.GetValueOrDefault(), e.Tag ?? "", e.LogoUrl, 22);
            // Prefixes the seed number when there is one.
            Texte(__builder, 7, "span", null, (e.Seed is { } s ? $"{s}. " : "") + $"[{e.Tag}] {e.Name}");
            if (estGagnant && m.Score is { Length: > 0 } score)
                Texte(__builder, 10, "small", "arbre-score", score.Replace("-", " – "));
        }
        else
        {
            // A missing or non-real team reads "exempté" when its Bye flag is true, and "à venir"
            // otherwise.
            Texte(__builder, 13, "span", "sous-texte", e?.Bye == true ? T.X("exempté") : T.X("à venir"));
        }
        __builder.CloseElement();
    };

    /// <summary>Un élément avec sa classe (s'il en a une) et son texte.</summary>
    private static void Texte(RenderTreeBuilder __builder, int sequence, string element, string? classe, object? contenu)
    {
        __builder.OpenElement(sequence, element);
        // Sequence + 1 is reserved for the class whether or not one is given, so the content
        // always uses sequence + 2 and every call spans three numbers.
        if (classe is not null) __builder.AddAttribute(sequence + 1, "class", classe);
        __builder.AddContent(sequence + 2, contenu);
        __builder.CloseElement();
    }

    private static void DessinerBlason(RenderTreeBuilder __builder, int sequence, long id, string? tag, string? logo, int taille)
    {
        // Uses five consecutive sequence numbers, from sequence to sequence + 4; callers leave
        // that gap before their next number.
        __builder.OpenComponent<Blason>(sequence);
        __builder.AddComponentParameter(sequence + 1, "Id", id);
        __builder.AddComponentParameter(sequence + 2, "Tag", tag);
        __builder.AddComponentParameter(sequence + 3, "Logo", logo);
        __builder.AddComponentParameter(sequence + 4, "Taille", taille);
        __builder.CloseComponent();
    }
}
