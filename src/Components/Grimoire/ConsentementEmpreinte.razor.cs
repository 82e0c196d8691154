/*
 * Renders a consent prompt for the computer fingerprint inside a Fenetre component that is always
 * passed Ouverte = true: an intro paragraph, three bullet points, a closing note and two buttons.
 * Both buttons go through Choisir, which writes the answer into the injected Parametres and saves
 * it straight away. The component keeps no state of its own, so whether it stays on screen after a
 * choice depends on whatever renders it.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using garnevan.sydario.com.Services;
using static garnevan.sydario.com.Services.T;

namespace garnevan.sydario.com.Components.Grimoire;

public class ConsentementEmpreinte : ComponentBase
{
    /// <summary>
    /// Shared settings object; Choisir sets its EmpreinteConsentement flag and then saves through
    /// it.
    /// </summary>
    [Inject] private Parametres Reglages { get; set; } = default!;

    /// <summary>
    /// Each integer given to the builder is a Blazor sequence number used to diff renders; it must
    /// stay unique in this method and tied to its own call, so keep the numbers fixed when moving
    /// or adding elements.
    /// </summary>
    protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
    {
        // Ouverte is hard-coded to true, so this component never closes the window itself; it is
        // open for as long as the component is rendered.
        __builder.OpenComponent<Fenetre>(0);
        __builder.AddComponentParameter(1, "Ouverte", true);
        __builder.AddComponentParameter(2, "Titre", X("L'empreinte de ton ordinateur"));
        // The whole body is handed to Fenetre as its ChildContent fragment, written through the
        // inner builder __builder2, so Fenetre decides where it appears.
        __builder.AddAttribute(3, "ChildContent", (RenderFragment)((__builder2) => {
            __builder2.OpenElement(4, "div");
            __builder2.AddAttribute(5, "class", "consentement");
            __builder2.OpenElement(6, "p");
            __builder2.AddAttribute(7, "class", "lettrine");
            __builder2.AddContent(8, X(Textes.Empreinte));
            __builder2.CloseElement();
            __builder2.AddMarkupContent(9, "\n        ");
            __builder2.OpenElement(10, "ul");
            __builder2.AddAttribute(11, "class", "sous-texte");
            __builder2.OpenElement(12, "li");
            __builder2.AddContent(13, X("Ce qui est calculé : une empreinte chiffrée (SHA-256) faite à partir de l'identifiant de Windows et de celui de la carte mère, mélangés à un sel propre à l'application."));
            __builder2.CloseElement();
            __builder2.AddMarkupContent(14, "\n            ");
            __builder2.OpenElement(15, "li");
            __builder2.AddContent(16, X("Ce qui n'est jamais envoyé ni gardé : ces identifiants eux-mêmes, ton nom d'ordinateur, tes fichiers."));
            __builder2.CloseElement();
            __builder2.AddMarkupContent(17, "\n            ");
            __builder2.OpenElement(18, "li");
            __builder2.AddContent(19, X("Si tu refuses : l'application fonctionne, mais tu ne pourras pas jouer les Cups ni les tournois. Tu peux changer d'avis dans Paramètres."));
            __builder2.CloseElement();
            __builder2.CloseElement();
            __builder2.AddMarkupContent(20, "\n        ");
            __builder2.OpenElement(21, "p");
            __builder2.AddAttribute(22, "class", "post-scriptum");
            __builder2.AddContent(23, X(Textes.PostScriptum));
            __builder2.CloseElement();
            __builder2.AddMarkupContent(24, "\n        ");
            __builder2.OpenElement(25, "div");
            __builder2.AddAttribute(26, "class", "ligne-actions");
            __builder2.OpenElement(27, "button");
            __builder2.AddAttribute(28, "class", "bouton");
            __builder2.AddAttribute(29, "type", "button");
            // The callback is created with this component as its receiver, so Blazor re-renders
            // this component after the click has run Choisir(true).
            __builder2.AddAttribute<MouseEventArgs>(30, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Choisir(true)));
            __builder2.OpenElement(31, "span");
            __builder2.AddAttribute(32, "class", "cire cire-vert");
            __builder2.OpenComponent<Ornements.Icone>(33);
            __builder2.AddComponentParameter(34, "Nom", "cle");
            __builder2.AddComponentParameter(35, "Taille", 24);
            __builder2.CloseComponent();
            __builder2.CloseElement();
            __builder2.AddContent(36, X("J'accepte"));
            __builder2.CloseElement();
            __builder2.AddMarkupContent(37, "\n            ");
            __builder2.OpenElement(38, "button");
            __builder2.AddAttribute(39, "class", "bouton-plume");
            __builder2.AddAttribute(40, "type", "button");
            // Refusing also goes through Choisir and stores an explicit false.
            __builder2.AddAttribute<MouseEventArgs>(41, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Choisir(false)));
            __builder2.AddContent(42, X("Je refuse"));
            __builder2.CloseElement();
            __builder2.CloseElement();
            __builder2.CloseElement();
        }
        ));
        __builder.CloseComponent();
    }

    /// <summary>
    /// Stores the user's answer as the consent flag, whichever way it goes, and saves it at once.
    /// </summary>
    private void Choisir(bool accepte)
    {
        Reglages.EmpreinteConsentement = accepte;
        // Saving comes after the assignment so that the stored settings include the new answer;
        // swapping the two lines would save the old value.
        Reglages.Enregistrer();
    }
}
