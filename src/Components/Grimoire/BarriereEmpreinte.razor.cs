/*
 * Renders a full-page notice that competitions stay closed until the user consents to the computer
 * fingerprint, with one button to give that consent. The button writes the consent flag into the
 * injected settings and saves them at once. This component only records the choice. Whether the
 * notice is shown or hidden is decided by whatever renders it. Every visible string passes through
 * T.X before display, including the shared Textes.Empreinte text.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using garnevan.sydario.com.Services;

namespace garnevan.sydario.com.Components.Grimoire;

/// <summary>
/// Écran affiché quand l'empreinte est refusée : le reste de l'application fonctionne, mais les compétitions
/// restent fermées tant que l'empreinte n'est pas acceptée.
/// </summary>
public class BarriereEmpreinte : ComponentBase
{
    /// <summary>
    /// This is the settings object that Accepter mutates and persists, so the click affects every
    /// reader of this settings instance.
    /// </summary>
    [Inject] private Parametres Reglages { get; set; } = default!;

    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        // The sequence numbers are fixed constants per call site, not counters. The diff relies on
        // them to match elements between renders, so each must stay unique within this method.
        __builder.OpenElement(0, "div");
        __builder.AddAttribute(1, "class", "ecran");
        __builder.OpenElement(2, "section");
        __builder.AddAttribute(3, "class", "cadre");
        __builder.OpenElement(4, "h2");
        __builder.AddAttribute(5, "class", "titre");
        __builder.AddContent(6, garnevan.sydario.com.Services.T.X("Les compétitions demandent l'empreinte de ton ordinateur"));
        __builder.CloseElement();
        __builder.AddMarkupContent(7, "\n        ");
        __builder.OpenElement(8, "p");
        __builder.AddContent(9, garnevan.sydario.com.Services.T.X("Tu as refusé l'empreinte de l'ordinateur. Le reste de l'application fonctionne, mais les Cups et les tournois restent fermés : l'empreinte sert à garder les compétitions équitables (comptes partagés, achetés ou boostés)."));
        __builder.CloseElement();
        __builder.AddMarkupContent(10, "\n        ");
        __builder.OpenElement(11, "p");
        __builder.AddAttribute(12, "class", "sous-texte");
        __builder.AddContent(13, garnevan.sydario.com.Services.T.X(Textes.Empreinte));
        __builder.CloseElement();
        __builder.AddMarkupContent(14, "\n        ");
        __builder.OpenElement(15, "div");
        __builder.AddAttribute(16, "class", "ligne-actions");
        __builder.OpenElement(17, "button");
        __builder.AddAttribute(18, "class", "bouton");
        __builder.AddAttribute(19, "type", "button");
        // Because the callback is created with this component as its receiver, the component
        // re-renders after Accepter runs. The markup it produces is the same as before.
        __builder.AddAttribute(20, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<MouseEventArgs>(this, new Action(Accepter)));
        __builder.OpenElement(21, "span");
        __builder.AddAttribute(22, "class", "cire cire-vert");
        __builder.OpenComponent<garnevan.sydario.com.Components.Ornements.Icone>(23);
        __builder.AddComponentParameter(24, "Nom", "cle");
        __builder.AddComponentParameter(25, "Taille", 24);
        __builder.CloseComponent();
        __builder.CloseElement();
        __builder.AddContent(26, garnevan.sydario.com.Services.T.X("J'accepte maintenant"));
        __builder.CloseElement();
        __builder.CloseElement();
        __builder.AddMarkupContent(27, "\n        ");
        __builder.OpenElement(28, "p");
        __builder.AddAttribute(29, "class", "sous-texte");
        __builder.AddContent(30, garnevan.sydario.com.Services.T.X("L'empreinte partira avec ta prochaine connexion. Tu peux aussi changer ce choix dans Paramètres."));
        __builder.CloseElement();
        __builder.CloseElement();
        __builder.CloseElement();
    }

    /// <summary>
    /// The flag is set before Enregistrer is called, so the saved state already contains the
    /// consent. Calling them in the other order would persist the old value. As the final paragraph
    /// tells the user, nothing is sent here; the fingerprint goes out with the next connection.
    /// </summary>
    private void Accepter()
    {
        Reglages.EmpreinteConsentement = true;
        Reglages.Enregistrer();
    }
}
