using Microsoft.JSInterop;

namespace garnevan.sydario.com.Services;

/// Déplacement de la fenêtre en 3.0 => la barre titre est masquée (fenêtre
/// « sans chrome »), on la déplace depuis le bandeau HTML (data-glisse,
/// wwwroot/js/aldanix.js) => JS appelle .NET, .NET actionne la Window WinUI.
public static class DeplacementFenetre
{
    // [JSInvokable] => appelable depuis aldanix.js via DotNet.invokeMethodAsync.
    [JSInvokable("DeplacerFenetre")]
    public static void Deplacer() => FenetreApp.CommencerDeplacement?.Invoke();
}
