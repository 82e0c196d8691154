/*
 * Page at /reinitialiser that lets a user set a new password using a token taken from the link's
 * query string. It renders one of three states: a success message with a link back to "seuil" once
 * _fait is true, an error banner when the token is null or empty, and otherwise a form with two
 * password fields. Submitting the form compares the two entries and, only when they match, passes
 * the token and the new password to Api.ReinitialiserAsync through Agir, whose boolean result
 * becomes _fait. _jeton is assigned only in ChargerAsync, so until that runs the page shows the
 * incomplete-link banner.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using System.Web;
using garnevan.sydario.com.Components.Grimoire;
using garnevan.sydario.com.Components.Layout;
using garnevan.sydario.com.Components.Ornements;
using garnevan.sydario.com.Services;

namespace garnevan.sydario.com.Components.Pages;

/// <summary>Le seuil parcourt le lien du courriel et pose un nouveau mot de
/// passe, le jeton en main. Le lien est valable une heure.</summary>
[Route("/reinitialiser")]
[Layout(typeof(LayoutSeuil))]
public class Reinitialiser : PageGrimoire
{
    /// <summary>
    /// _jeton stays null until ChargerAsync assigns it. The password fields start as empty strings
    /// so the first render binds "" rather than null.
    /// </summary>
    string _jeton, _motDePasse = "", _confirmation = "";
    /// <summary>
    /// Set only from Agir's result. Once it is true, rendering stops after the success block.
    /// </summary>
    bool _fait;

    protected override void BuildRenderTree(RenderTreeBuilder b)
    {
        // Each branch uses its own range of sequence numbers (7–20, 21–28, 29–77), so switching
        // between states never gives two different frames the same number.
        b.OpenComponent<PageTitle>(0);
        b.AddAttribute(1, "ChildContent", (RenderFragment)(t => t.AddContent(2, T.X("Nouveau mot de passe"))));
        b.CloseComponent();
        b.AddMarkupContent(3, "\n\n");
        b.OpenElement(4, "h1");
        b.AddAttribute(5, "class", "grand-titre titre-seuil");
        b.AddContent(6, T.X("Nouveau mot de passe"));
        b.CloseElement();

        // Checked before the token so that the success message still shows after submission, even
        // though the form is then gone.
        if (_fait)
        {
            b.OpenElement(7, "p");
            b.AddContent(8, T.X("Ton mot de passe est changé. Tu peux maintenant passer le seuil avec le nouveau."));
            b.CloseElement();
            b.AddMarkupContent(9, "\n    ");
            b.OpenElement(10, "div");
            b.AddAttribute(11, "class", "ligne-actions");
            b.OpenElement(12, "a");
            b.AddAttribute(13, "class", "bouton");
            b.AddAttribute(14, "href", "seuil");
            b.OpenElement(15, "span");
            b.AddAttribute(16, "class", "cire");
            b.OpenComponent<Icone>(17);
            b.AddComponentParameter(18, "Nom", "porte");
            b.AddComponentParameter(19, "Taille", 24);
            b.CloseComponent();
            b.CloseElement();
            b.AddContent(20, T.X("Passer le seuil"));
            b.CloseElement();
            b.CloseElement();
            return;
        }

        // Null, meaning the query has no "jeton" key, and "", meaning "?jeton=", both land here.
        if (string.IsNullOrEmpty(_jeton))
        {
            b.OpenElement(21, "p");
            b.AddAttribute(22, "class", "bandeau erreur");
            b.AddContent(23, T.X("Ce lien est incomplet. Demande un nouveau lien depuis « Mot de passe oublié ? »."));
            b.CloseElement();
            b.AddMarkupContent(24, "\n    ");
            b.OpenElement(25, "a");
            b.AddAttribute(26, "class", "bouton-plume");
            b.AddAttribute(27, "href", "seuil");
            b.AddContent(28, T.X("Retour au seuil"));
            b.CloseElement();
            return;
        }

        b.OpenElement(29, "p");
        b.AddAttribute(30, "class", "vide");
        b.AddContent(31, T.X("Choisis un nouveau mot de passe. Le lien reçu par courriel est valide une heure."));
        b.CloseElement();
        b.AddMarkupContent(32, "\n    ");

        b.OpenElement(33, "form");
        b.AddAttribute(34, "class", "formulaire");
        b.AddAttribute(35, "onsubmit", EventCallback.Factory.Create<EventArgs>(this, Enregistrer));
        // Without preventDefault the browser would also perform a native form submission alongside
        // the Enregistrer callback.
        b.AddEventPreventDefaultAttribute(36, "onsubmit", true);

        b.OpenElement(37, "label");
        // The class comes from Champ with the key "motDePasse", the same key Enregistrer puts in
        // ChampFautif on a mismatch. The confirmation label keeps a fixed class.
        b.AddAttribute(38, "class", Champ("motDePasse"));
        b.OpenElement(39, "span");
        b.AddContent(40, T.X("Nouveau mot de passe"));
        b.CloseElement();
        b.AddMarkupContent(41, "\n            ");
        b.OpenElement(42, "input");
        b.AddAttribute(43, "type", "password");
        b.AddAttribute(44, "autocomplete", "new-password");
        b.AddAttribute(45, "autofocus");
        b.AddAttribute(46, "value", BindConverter.FormatValue(_motDePasse));
        // The binder updates _motDePasse on the change event, not on each keystroke.
        // SetUpdatesAttributeName tells the renderer that this binder writes "value".
        b.AddAttribute(47, "onchange", EventCallback.Factory.CreateBinder(this, (string v) => _motDePasse = v, _motDePasse));
        b.SetUpdatesAttributeName("value");
        b.CloseElement();
        b.AddMarkupContent(48, "\n            ");
        b.OpenElement(49, "small");
        b.AddContent(50, T.X("Au moins 8 caractères."));
        b.CloseElement();
        b.CloseElement();
        b.AddMarkupContent(51, "\n        ");

        b.OpenElement(52, "label");
        b.AddAttribute(53, "class", "champ");
        b.OpenElement(54, "span");
        b.AddContent(55, T.X("Encore une fois"));
        b.CloseElement();
        b.AddMarkupContent(56, "\n            ");
        b.OpenElement(57, "input");
        b.AddAttribute(58, "type", "password");
        b.AddAttribute(59, "autocomplete", "new-password");
        b.AddAttribute(60, "value", BindConverter.FormatValue(_confirmation));
        b.AddAttribute(61, "onchange", EventCallback.Factory.CreateBinder(this, (string v) => _confirmation = v, _confirmation));
        b.SetUpdatesAttributeName("value");
        b.CloseElement();
        b.CloseElement();
        b.AddMarkupContent(62, "\n        ");

        b.OpenComponent<Bandeau>(63);
        b.AddComponentParameter(64, "Erreur", Erreur);
        b.CloseComponent();
        b.AddMarkupContent(65, "\n        ");

        b.OpenElement(66, "div");
        b.AddAttribute(67, "class", "ligne-actions");
        b.OpenElement(68, "button");
        b.AddAttribute(69, "class", "bouton");
        b.AddAttribute(70, "type", "submit");
        // The submit button's disabled state follows Occupe from the base page.
        b.AddAttribute(71, "disabled", Occupe);
        b.OpenElement(72, "span");
        b.AddAttribute(73, "class", "cire");
        b.OpenComponent<Icone>(74);
        b.AddComponentParameter(75, "Nom", "cle");
        b.AddComponentParameter(76, "Taille", 24);
        b.CloseComponent();
        b.CloseElement();
        b.AddContent(77, T.X("Enregistrer"));
        b.CloseElement();
        b.CloseElement();

        b.CloseElement();
    }

    protected override Task ChargerAsync()
    {
        // ParseQueryString URL-decodes values and returns null for a missing key. For example,
        // "?jeton=a%2Bb" yields "a+b", and a URL without jeton yields null.
        _jeton = HttpUtility.ParseQueryString(new Uri(Nav.Uri).Query)["jeton"];
        return Task.CompletedTask;
    }

    async Task Enregistrer()
    {
        // Les mots de passe se confirment ici.
        if (_motDePasse != _confirmation)
        {
            // Returning here skips the API call, so _fait stays false and the form is rendered
            // again with the banner. The comparison is ordinal: "abc" and "abc " count as
            // different.
            Erreur = T.X("Les deux mots de passe ne sont pas pareils."); ChampFautif = "motDePasse"; return;
        }
        // If Agir yields false, the form stays in place with the typed values, so the user can
        // retry.
        _fait = await Agir(() => Api.ReinitialiserAsync(_jeton, _motDePasse));
    }
}
