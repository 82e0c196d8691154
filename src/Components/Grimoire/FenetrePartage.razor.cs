/*
 * Asks the player, in a modal window, how they relate to the other accounts the server saw on the
 * same computer, then sends the answer through the API and passes the saved result to the parent.
 * BuildRenderTree wraps Formulaire inside a Fenetre component. The radio buttons come from Choix,
 * which merges the keys the server offers with the labels defined locally. Submitting runs
 * Envoyer, which calls the API and then SurReponse and SurFermeture in that order. The fields
 * _relation, _note, _erreur and _envoi are read by the render and written by the event handlers
 * and Envoyer.
 */
using garnevan.sydario.com.Components.Ornements;

using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

using garnevan.sydario.com.Services;
using garnevan.sydario.com.Services.Api;

namespace garnevan.sydario.com.Components.Grimoire;

/// <summary>
/// « Cet ordinateur sert aussi à un autre compte » : le serveur a vu un ou plusieurs autres comptes
/// sur le même ordinateur, on demande au joueur qui c'est. La réponse part par l'API.
/// </summary>
public class FenetrePartage : ComponentBase
{
    /// <summary>Les relations proposées ; la neutre la dernière pour qu'elle soit le plan B sans en faire la première.</summary>
    public static (string cle, string texte)[] Relations => new[]
    {
        ("famille", T.X("Quelqu'un de ma famille")),
        ("ami", T.X("Un ami")),
        ("colocataire", T.X("Un colocataire")),
        ("secondaire", T.X("Mon autre compte")),
        ("public", T.X("Un ordinateur public (LAN, café, école)")),
        ("autre", T.X("Autre")),
    };

    /// <summary>Les choix affichés : ceux du serveur s'il en propose, sinon les nôtres.</summary>
    private IEnumerable<(string cle, string texte)> Choix
    {
        get
        {
            // The server's list sets which keys appear and in what order. Each key takes the local
            // label when Relations has one; otherwise it takes the server text, or the bare key if
            // that text is null.
            var libelles = Partage?.Relations();
            // A null Partage, a null list or an empty list all fall back to the local Relations.
            if (libelles is not { Count: > 0 }) return Relations;
            // FirstOrDefault on a tuple yields a default tuple whose cle is null, so the pattern
            // matches only a real local entry. For example, ("famille", "Family") becomes
            // ("famille", "Quelqu'un de ma famille"), and ("voisin", null) becomes ("voisin",
            // "voisin").
            return libelles.Select(c => Relations.FirstOrDefault(r => r.cle == c.cle) is { cle: not null } r
                ? r
                : (c.cle, c.texte ?? c.cle));
        }
    }

    /// <summary>Ouvre ou ferme la fenêtre.</summary>
    [Parameter] public bool Ouverte { get; set; }

    /// <summary>La question, reprise d'une réponse déjà donnée quand il y en a une.</summary>
    [Parameter] public PartageOrdinateur Partage { get; set; }

    /// <summary>Ferme la fenêtre, avec ou sans réponse.</summary>
    [Parameter] public EventCallback SurFermeture { get; set; }

    /// <summary>Reçoit la réponse telle que le serveur l'a enregistrée.</summary>
    [Parameter] public EventCallback<PartageOrdinateur> SurReponse { get; set; }

    [Inject] private IApiBriberix Api { get; set; }

    private string _relation;
    private string _note = "";
    private string _erreur;
    private bool _envoi;

    /// <summary>La relation d'origine s'il y en a une, sinon aucune cochée.</summary>
    protected override void OnParametersSet()
    {
        // The value is taken from Partage only while nothing is chosen, so a later parameter
        // update does not overwrite the radio button the player already picked.
        if (_relation is null) _relation = Partage?.Relation;
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<Fenetre>(0);
        builder.AddComponentParameter(1, "Ouverte", Ouverte);
        builder.AddComponentParameter(2, "Rubrique", "Machina communis");
        builder.AddComponentParameter(3, "Titre", T.X("Cet ordinateur sert aussi à un autre compte"));
        // The window's own close action and the "Plus tard" button both go through Fermer, which
        // closes without sending anything.
        builder.AddComponentParameter(4, "SurFermeture", EventCallback.Factory.Create(this, Fermer));
        builder.AddComponentParameter(5, "ChildContent", (RenderFragment)Formulaire);
        builder.CloseComponent();
    }

    /// <summary>La question posée, selon le nombre d'autres comptes vus.</summary>
    private string Question() => Partage?.AutresComptes is int autres && autres > 1
        ? T.F("Le serveur a vu {0} autres comptes sur cet ordinateur. Qui est-ce pour toi ?", autres)
        : T.X("Le serveur a vu un autre compte sur cet ordinateur. Qui est-ce pour toi ?");

    private void Formulaire(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "form");
        builder.AddAttribute(1, "class", "formulaire");
        // The submit handler is paired with preventDefault so the browser does not post or reload
        // the page; Envoyer handles the submission instead.
        builder.AddAttribute(2, "onsubmit", EventCallback.Factory.Create<EventArgs>(this, Envoyer));
        builder.AddEventPreventDefaultAttribute(3, "onsubmit", true);

        builder.OpenElement(4, "p");
        builder.AddContent(5, Question());
        builder.CloseElement();

        builder.OpenElement(6, "div");
        builder.AddAttribute(7, "class", "choix-partage");
        builder.AddAttribute(8, "role", "radiogroup");
        builder.AddAttribute(9, "aria-label", T.X("Relation"));
        foreach (var (cle, texte) in Choix)
        {
            builder.OpenElement(10, "label");
            builder.AddAttribute(11, "class", "case");

            builder.OpenElement(12, "input");
            builder.AddAttribute(13, "type", "radio");
            builder.AddAttribute(14, "name", "relation");
            builder.AddAttribute(15, "value", cle);
            // Each radio's checked state is recomputed from _relation on every render.
            builder.AddAttribute(16, "checked", _relation == cle);
            // Each lambda captures its own cle, since a foreach variable is fresh on every
            // iteration. Choosing a radio stores that key.
            builder.AddAttribute(17, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, () => _relation = cle));
            builder.CloseElement();

            builder.OpenElement(18, "span");
            builder.AddContent(19, texte);
            builder.CloseElement();

            builder.CloseElement();
        }
        builder.CloseElement();

        builder.OpenElement(20, "label");
        builder.AddAttribute(21, "class", "champ");
        builder.OpenElement(22, "span");
        builder.AddContent(23, T.X("Une précision (facultatif)"));
        builder.CloseElement();
        builder.OpenElement(24, "input");
        builder.AddAttribute(25, "maxlength", "200");
        builder.AddAttribute(26, "placeholder", T.X("Ex. : mon frère, l'ordinateur du café…"));
        // This is a manual two-way binding on the change event: the value is formatted from _note,
        // and the binder writes the typed text back.
        builder.AddAttribute(27, "value", BindConverter.FormatValue(_note));
        builder.AddAttribute(28, "onchange", EventCallback.Factory.CreateBinder(this, valeur => _note = valeur, _note));
        // This tells the renderer that the change event updates the value attribute, so the field
        // and _note stay in step across renders.
        builder.SetUpdatesAttributeName("value");
        builder.CloseElement();
        builder.CloseElement();

        if (_erreur is not null)
        {
            builder.OpenElement(29, "p");
            builder.AddAttribute(30, "class", "bandeau erreur");
            builder.AddContent(31, _erreur);
            builder.CloseElement();
        }

        builder.OpenElement(32, "div");
        builder.AddAttribute(33, "class", "ligne-actions");

        builder.OpenElement(34, "button");
        builder.AddAttribute(35, "class", "bouton");
        builder.AddAttribute(36, "type", "submit");
        // Sending stays blocked until a relation is picked and while a request is in flight, which
        // prevents a double submission.
        builder.AddAttribute(37, "disabled", _envoi || _relation is null);
        builder.OpenElement(38, "span");
        builder.AddAttribute(39, "class", "cire");
        builder.OpenComponent<Icone>(40);
        builder.AddComponentParameter(41, "Nom", "plume");
        builder.AddComponentParameter(42, "Taille", 24);
        builder.CloseComponent();
        builder.CloseElement();
        builder.AddContent(43, T.X("Répondre"));
        builder.CloseElement();

        builder.OpenElement(44, "button");
        builder.AddAttribute(45, "class", "bouton-plume");
        builder.AddAttribute(46, "type", "button");
        builder.AddAttribute(47, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Fermer));
        builder.AddContent(48, T.X("Plus tard"));
        builder.CloseElement();

        builder.CloseElement();

        builder.OpenElement(49, "p");
        builder.AddAttribute(50, "class", "post-scriptum");
        builder.AddContent(51, T.X(Textes.PostScriptum));
        builder.CloseElement();

        builder.CloseElement();
    }

    private async Task Envoyer()
    {
        // Repeats the disabled-button rule in case a submit event still arrives.
        if (_relation is null) return;
        _envoi = true;
        _erreur = null;
        try
        {
            // A blank or whitespace-only note is sent as null; any other note is trimmed first.
            var reponse = await Api.RepondrePartageOrdinateurAsync(new ReponsePartage(_relation,
                string.IsNullOrWhiteSpace(_note) ? null : _note.Trim()));
            // The parent receives the answer as the server recorded it before being asked to close
            // the window.
            await SurReponse.InvokeAsync(reponse);
            await SurFermeture.InvokeAsync();
        }
        catch (ApiErreur erreur)
        {
            // Only API errors are caught here: their message appears in the banner and the window
            // stays open for a retry. Any other exception propagates.
            _erreur = erreur.Message;
        }
        finally
        {
            // The button is re-enabled whether the call succeeded or failed.
            _envoi = false;
        }
    }

    private Task Fermer() => SurFermeture.InvokeAsync();
}
