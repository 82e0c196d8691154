using garnevan.sydario.com.Components.Grimoire;
using garnevan.sydario.com.Services;
using garnevan.sydario.com.Services.Api;
using Microsoft.AspNetCore.Components;

namespace garnevan.sydario.com.Components.Pages;

/// <summary>L&apos;annuaire des coachs. Le paiement est direct entre tutee et coach.</summary>
public partial class Coachs : PageGrimoire
{
    /// <summary>
    /// Stays null until ChargerAsync has finished.
    /// </summary>
    AnnuaireCoachs _annuaire;
    string _poste = "";
    string _langue = "";

    protected override async Task ChargerAsync()
    {
        _annuaire = await Api.CoachsAsync();
    }

    /// <summary>
    /// An empty filter keeps every coach; a null Postes or Langues list counts as empty, so that
    /// coach drops out once the matching filter is set.
    /// </summary>
    IEnumerable<CoachResume> Filtres(AnnuaireCoachs a) => a.Coachs
        .Where(c => _poste.Length == 0 || (c.Postes ?? []).Contains(_poste))
        .Where(c => _langue.Length == 0 || (c.Langues ?? []).Contains(_langue));

    /// <summary>Une note arrondie, en étoiles sur cinq.</summary>
    public static string Etoiles(double note) =>
        new string('★', (int)Math.Round(note)) + new string('☆', 5 - (int)Math.Round(note));
}
