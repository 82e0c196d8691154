/*
 * Builds a carousel of slides from three API sources: up to six upcoming ironmans whose state is
 * "inscriptions", this week's cups that are not hidden by the session's referential, and up to
 * four future community tournaments of one organisation. Each source sits in its own try block, so
 * an ApiErreur from one source only drops that source's slides. Once all slides are loaded, a
 * timer advances the current slide every six seconds unless the carousel is paused, and Dispose
 * stops that timer.
 */
using System.Text.Json;
using Microsoft.AspNetCore.Components;
using garnevan.sydario.com.Components.Pages;
using garnevan.sydario.com.Services;
using garnevan.sydario.com.Services.Api;

namespace garnevan.sydario.com.Components.Grimoire;

/// <summary>Bannière des compétitions ouvertes à l'inscription, en un carrousel.
/// Chaque diapo dit le tournoi, son rythme, ses places et son appel, avec un
/// lien vers sa page.</summary>
public partial class BanniereCompetitions : ComponentBase, IDisposable
{
    [Inject] private SessionBriberix Session { get; set; } = default!;
    [Inject] private IApiBriberix Api { get; set; } = default!;

    /// <summary>
    /// Index of the current slide. Only the timer increments it, and nothing here bounds it.
    /// </summary>
    private int _i;
    /// <summary>
    /// While true, timer ticks leave _i unchanged.
    /// </summary>
    private bool _pause;
    private Timer? _minuterie;
    private List<Diapo> _diapos = new();

    /// <summary>
    /// Couleur is set only for cup slides. Lien is a relative page path, and Appel is the
    /// call-to-action text.
    /// </summary>
    private sealed record Diapo(string Rubrique, string Nom, string Ligne, string? Image, string Lien, string Appel, string? Couleur);

    protected override async Task OnInitializedAsync()
    {
        // Slides are gathered locally and assigned to _diapos only once, after all three sources
        // have been tried.
        var diapos = new List<Diapo>();
        // Les ironmans à venir, ouverts aux inscriptions.
        try
        {
            var ironmans = await Api.IronmansAsync("a-venir");
            foreach (var c in ironmans.Where(c => c.Etat == "inscriptions").Take(6))
            {
                diapos.Add(new Diapo(
                    $"{T.X("Ironman à venir")} · {c.Format} · {Ironman.NomCarte(c.Carte)}",
                    c.Nom,
                    $"{c.Debut.ToLocalTime():dddd d MMMM, HH:mm} · {Ironman.TextePlaces(c.Places, c.PlacesParCategorie)} · {Ironman.Prix(c.Prix)}{(string.IsNullOrEmpty(c.Contribution?.Texte) ? "" : $" · {c.Contribution!.Texte}")}",
                    c.Banniere,
                    $"ironman/{c.Id}",
                    c.Format == "1v1" ? T.X("Acheter mon billet") : T.X("Fais-toi une équipe et inscris-toi"),
                    null));
            }
        }
        catch (ApiErreur) { }
        // Les cups de la semaine, hors celles retirées de l'affiche.
        try
        {
            // If listing the cups fails, fermees stays false and the weekly cups are still
            // fetched.
            var fermees = false;
            try
            {
                fermees = (await Api.ListeCupsAsync()).Fermees;
            }
            catch (ApiErreur) { }
            // Only explicit false flags exclude a cup, so null values keep it on display. A null
            // referential gives an empty set.
            var horsAffiche = Session.Referentiel?.Cups.Where(r => r.ALAffiche == false || r.Actif == false)
                                  .Select(r => r.Cle).ToHashSet() ?? [];
            IReadOnlyList<CupDeLaSemaine> cups = fermees ? Array.Empty<CupDeLaSemaine>() : await Api.CupsAsync(null);
            foreach (var c in cups.Where(c => !horsAffiche.Contains(c.Cup)))
            {
                // A cup gets a slide either when its registrations are upcoming, or when they are
                // open, the cup is neither started nor locked, and seats remain. With 16 places, a
                // null Inscrites counts as 0 and is shown, while 16 registrants are skipped.
                if (c.Inscriptions == "a_venir")
                {
                    diapos.Add(new Diapo($"{T.X("Cup de la semaine")} · {c.PlageRang}", $"{c.Icone} {c.Nom}",
                        T.X("Inscriptions à venir"), null, "cups", T.X("Inscriptions à venir"), c.Couleur));
                }
                else if (c.InscriptionsOuvertes && c is { Demarree: false, Verrouillee: false } && c.Inscrites.GetValueOrDefault() < c.Places)
                {
                    diapos.Add(new Diapo($"{T.X("Cup de la semaine")} · {c.PlageRang}", $"{c.Icone} {c.Nom}",
                        $"{c.Taille}{(c.FermeLe is { } f ? $" · {T.F("inscriptions jusqu'à {0}", f.ToLocalTime().ToString("dddd HH:mm"))}" : "")}",
                        null, "cups", T.X("Inscrire mon équipe"), c.Couleur));
                }
            }
        }
        catch (ApiErreur) { }
        // Les tournois communautaires à venir.
        try
        {
            var org = await Api.OrganisationAsync("sydario");
            // The pattern requires Etat to be "ouvert" or "inscriptions", and the start time must
            // also be in the future.
            foreach (var t in org.Tournois.Where(t => t.Debut > DateTimeOffset.Now && t.Etat is "ouvert" or "inscriptions").Take(4))
            {
                diapos.Add(new Diapo(
                    T.X("Tournoi de SydaRio"),
                    t.Nom,
                    $"{t.Debut.ToLocalTime():dddd d MMMM, HH:mm} · {t.Format}",
                    null, $"tournois/{t.Id}",
                    t.Inscrite ? T.X("Mon équipe est inscrite") : T.X("S'inscrire"),
                    null));
            }
        }
        catch (ApiErreur) { }

        _diapos = diapos;
        // A single slide needs no rotation. The first tick comes after six seconds, then one every
        // six seconds.
        if (diapos.Count > 1)
        {
            // The timer fires on a pool thread, so InvokeAsync moves the update onto the
            // component's context before touching _i and re-rendering.
            _minuterie = new Timer(_ => _ = InvokeAsync(() =>
            {
                if (!_pause) { _i++; StateHasChanged(); }
            }), null, TimeSpan.FromSeconds(6), TimeSpan.FromSeconds(6));
        }
    }

    /// <summary>
    /// _minuterie is null when fewer than two slides were loaded.
    /// </summary>
    public void Dispose() => _minuterie?.Dispose();
}
