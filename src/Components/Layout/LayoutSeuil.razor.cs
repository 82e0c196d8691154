using Microsoft.AspNetCore.Components;
using garnevan.sydario.com.Services;

namespace garnevan.sydario.com.Components.Layout;

/// <summary>
/// La coquille des pages du seuil : la feuille encadrée, un logo discret en haut, deux chandelles
/// en bas, et un bouton pour changer de langue.
/// </summary>
public partial class LayoutSeuil : LayoutComponentBase
{
    [Inject] private NavigationManager Navigation { get; set; } = null!;
    [Inject] private Parametres Reglages { get; set; } = null!;

    /// <summary>Changer de langue depuis le seuil : l'appli se relance, ou à défaut la page se
    /// recharge.</summary>
    private void ChangerLangue()
    {
        // This toggles between French and English depending on the current language.
        LangueApp.Choisir(Reglages, T.EnAnglais ? "fr" : "en");
        // If no relaunch happens, a forced reload of the same URL applies the new language.
        if (!LangueApp.Relancer()) Navigation.NavigateTo(Navigation.Uri, forceLoad: true);
    }
}
