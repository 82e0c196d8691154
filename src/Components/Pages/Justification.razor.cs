/*
 * Renders the /justification page, which tells the user that the server does not recognize this
 * computer for their account. The page is built in code through a RenderTreeBuilder: a window
 * title, a header, a Bandeau fed with the inherited Erreur and Info values, an explanation, and
 * one button. Clicking that button runs Reconnecter. Reconnecter hands Session.DeconnecterAsync to
 * the inherited Agir and navigates on only when Agir returns true.
 */
namespace garnevan.sydario.com.Components.Pages;

using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using garnevan.sydario.com.Services;
using garnevan.sydario.com.Components.Grimoire;
using garnevan.sydario.com.Components.Ornements;

[Route("/justification")]
public class Justification : PageGrimoire
{
    /// <summary>
    /// The literal sequence numbers (0 to 40) let Blazor diff renders, so each must stay unique and
    /// unchanged; give any new node a fresh number instead of renumbering.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Titre de la fenêtre
        builder.OpenComponent<PageTitle>(0);
        // The title text is passed as a ChildContent RenderFragment, and its inner sequence number
        // 2 shares the same numbering.
        builder.AddAttribute(1, "ChildContent", (RenderFragment)(contenu =>
            contenu.AddContent(2, T.X("Nouvel ordinateur détecté"))));
        builder.CloseComponent();
        builder.AddMarkupContent(3, "\n\n\n");

        builder.OpenElement(4, "div");
        builder.AddAttribute(5, "class", "ecran");

        // En-tête de la page
        builder.OpenComponent<EnTete>(6);
        builder.AddComponentParameter(7, "Rubrique", "Machina nova");
        builder.AddComponentParameter(8, "Titre", T.X("Nouvel ordinateur détecté"));
        builder.AddComponentParameter(9, "SousTitre", T.X("Le serveur ne reconnaît pas l'empreinte de cet ordinateur pour ton compte."));
        builder.CloseComponent();
        builder.AddMarkupContent(10, "\n    ");

        // Messages d'erreur et d'information
        builder.OpenComponent<Bandeau>(11);
        // Erreur and Info are read on every render, so the banner shows whatever values the base
        // class holds at that moment.
        builder.AddComponentParameter(12, "Erreur", Erreur);
        builder.AddComponentParameter(13, "Info", Info);
        builder.CloseComponent();
        builder.AddMarkupContent(14, "\n\n    ");

        builder.OpenElement(15, "section");
        builder.AddAttribute(16, "class", "cadre");

        builder.OpenElement(17, "p");
        builder.AddContent(18, T.X("Pour continuer, reconnecte-toi : avant d'entrer, on te demandera pourquoi tu utilises cet ordinateur (nouvel ordinateur, ordinateur d'un ami, réparation, LAN…). Un administrateur lira ta réponse. Les comptes partagés, achetés ou boostés ne sont pas permis."));
        builder.CloseElement();
        builder.AddMarkupContent(19, "\n        ");

        // Bouton de reconnexion
        builder.OpenElement(20, "div");
        builder.AddAttribute(21, "class", "ligne-actions");
        builder.OpenElement(22, "button");
        builder.AddAttribute(23, "class", "bouton");
        builder.AddAttribute(24, "type", "button");
        // Blazor drops a bool attribute when it is false, so the button is disabled only while
        // Occupe is true.
        builder.AddAttribute(25, "disabled", Occupe);
        // Because the callback's receiver is this, the page re-renders after Reconnecter
        // completes.
        builder.AddAttribute(26, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, new Func<Task>(Reconnecter)));
        builder.OpenElement(27, "span");
        builder.AddAttribute(28, "class", "cire");
        builder.OpenComponent<Icone>(29);
        builder.AddComponentParameter(30, "Nom", "porte");
        builder.AddComponentParameter(31, "Taille", 24);
        builder.CloseComponent();
        builder.CloseElement();
        builder.AddContent(32, T.X("Me reconnecter et expliquer"));
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(33, "\n        ");

        builder.OpenElement(34, "p");
        builder.AddAttribute(35, "class", "sous-texte");
        builder.AddContent(36, T.X("Tu partages cet ordinateur avec ta famille ? Déclare ses comptes dans Les sceaux → Comptes liés : ils ne seront plus jamais bloqués."));
        builder.CloseElement();
        builder.AddMarkupContent(37, "\n        ");

        builder.OpenElement(38, "p");
        builder.AddAttribute(39, "class", "post-scriptum");
        builder.AddContent(40, T.X(Textes.PostScriptum));
        builder.CloseElement();

        // These two calls close the section and then the outer div, mirroring the order in which
        // they were opened.
        builder.CloseElement();
        builder.CloseElement();
    }

    private async Task Reconnecter()
    {
        // When Agir returns false, no navigation happens and the user stays on this page.
        if (await Agir(Session.DeconnecterAsync))
        {
            Nav.NavigateTo("seuil?ajouter=1");
        }
    }
}
