/*
 * Lets the user manage homepage announcements for each of their organisations: one section per
 * organisation, each with a publish form and a list of its announcements with buttons to feature,
 * unfeature or delete them. All sections share one draft (_titre, _message, _lien), one banner and
 * one pending choice, tied to the organisation whose Id is in _organisation; typing in another
 * section through Saisir switches that Id and clears them. Every action goes through Agir, which
 * blocks concurrent actions and reloads the list after success. Agir also turns a "choix_requis"
 * error into options whose buttons resend Publier with the chosen value.
 */
using System.Text.Json;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using garnevan.sydario.com.Services;
using garnevan.sydario.com.Services.Api;

namespace garnevan.sydario.com.Components.Grimoire;

/// <summary>
/// Annonces de l'organisation : publier, lister, mettre à l'accueil ou en retirer, supprimer,
/// et le choix « garder » quand une autre annonce est déjà sur l'accueil.
/// </summary>
public class AnnoncesAccueilOrganisation : ComponentBase
{
    [Inject] private IApiBriberix Api { get; set; } = default!;

    /// <summary>
    /// Each entry carries its announcements, its maximum count Max and the Id of the announcement
    /// on the homepage (ALAccueil); the whole list is replaced after every successful action.
    /// </summary>
    private IReadOnlyList<OrganisationAnnonces> _organisations = [];
    /// <summary>
    /// Options sent with a "choix_requis" error; a non-empty list shows the "which to keep" panel
    /// in the current section. Cleared by Annuler, by a successful publish and by switching
    /// organisation.
    /// </summary>
    private List<OptionGarder>? _options;
    /// <summary>
    /// Id of the organisation that the draft, banner and pending choice belong to; 0 when there are
    /// no organisations.
    /// </summary>
    private long _organisation;
    private string _titre = "", _message = "", _lien = "";
    private string? _erreur, _info;
    /// <summary>
    /// True while an action is in flight; it disables the action buttons and makes Agir ignore
    /// further calls.
    /// </summary>
    private bool _occupe;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        foreach (var org in _organisations)
        {
            // Only the current section shows the draft values, the banner and the choice panel;
            // the others render empty fields.
            var courante = org.Id == _organisation;

            builder.OpenElement(0, "section");
            builder.AddAttribute(1, "class", "cadre");
            builder.OpenElement(2, "h2");
            builder.AddAttribute(3, "class", "titre");
            builder.AddMarkupContent(4, "📣 ");
            builder.AddContent(5, T.X("Annonces sur l'accueil"));
            builder.AddContent(6, " ");
            builder.OpenElement(7, "span");
            builder.AddAttribute(8, "class", "sous-texte");
            builder.AddMarkupContent(9, "· ");
            builder.AddContent(10, org.Nom);
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(11, " ");
            builder.OpenElement(12, "p");
            builder.AddAttribute(13, "class", "sous-texte");
            builder.AddContent(14, T.F("Une seule annonce de l'organisation paraît sur la page d'accueil du site et de l'application. {0} annonces au plus.", org.Max));
            builder.CloseElement();

            if (courante && (_erreur is not null || _info is not null))
            {
                builder.OpenComponent<Bandeau>(15);
                builder.AddComponentParameter(16, "Erreur", _erreur);
                builder.AddComponentParameter(17, "Info", _info);
                builder.CloseComponent();
            }

            if (courante && _options is { Count: > 0 } options)
            {
                builder.OpenElement(18, "div");
                builder.AddAttribute(19, "class", "cadre-interne");
                builder.OpenElement(20, "p");
                builder.OpenElement(21, "strong");
                builder.AddContent(22, T.X("Une autre annonce est déjà sur l'accueil. Laquelle garder ?"));
                builder.CloseElement();
                builder.CloseElement();
                builder.AddMarkupContent(23, " ");
                builder.OpenElement(24, "div");
                builder.AddAttribute(25, "class", "ligne-actions");
                foreach (var opt in options)
                {
                    builder.OpenElement(26, "button");
                    builder.AddAttribute(27, "class", "bouton-plume");
                    builder.AddAttribute(28, "type", "button");
                    builder.AddAttribute(29, "disabled", _occupe);
                    // Each option republishes the draft still held in the fields, this time with
                    // the option's Valeur as the announcement to keep.
                    builder.AddAttribute(30, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Publier(org, opt.Valeur)));
                    builder.AddContent(31, opt.Titre);
                    builder.AddContent(32, opt.ALAccueil ? " · " + T.X("à l'accueil maintenant") : "");
                    builder.CloseElement();
                }
                builder.OpenElement(33, "button");
                builder.AddAttribute(34, "class", "lien-plume");
                builder.AddAttribute(35, "type", "button");
                // Cancel only hides the choice; the draft stays so the user can edit it and
                // publish again.
                builder.AddAttribute(36, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { _options = null; }));
                builder.AddContent(37, T.X("Annuler"));
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
            }

            builder.OpenElement(38, "form");
            builder.AddAttribute(39, "class", "formulaire");
            // A form submission publishes with no keep choice; the preventDefault on the next line
            // stops the browser's own form submission.
            builder.AddAttribute(40, "onsubmit", EventCallback.Factory.Create<EventArgs>(this, () => Publier(org, null)));
            builder.AddEventPreventDefaultAttribute(41, "onsubmit", true);

            builder.OpenElement(42, "label");
            builder.AddAttribute(43, "class", "champ");
            builder.OpenElement(44, "span");
            builder.AddContent(45, T.X("Titre"));
            builder.CloseElement();
            builder.OpenElement(46, "input");
            builder.AddAttribute(47, "value", courante ? _titre : "");
            // Routed through Saisir so that typing in a non-current section first makes it current
            // and clears the old draft, then stores the text.
            builder.AddAttribute(48, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, e => Saisir(org, () => _titre = Texte(e))));
            builder.AddAttribute(49, "maxlength", "80");
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(50, " ");

            builder.OpenElement(51, "label");
            builder.AddAttribute(52, "class", "champ");
            builder.OpenElement(53, "span");
            builder.AddContent(54, T.X("Message (facultatif)"));
            builder.CloseElement();
            builder.OpenElement(55, "textarea");
            builder.AddAttribute(56, "value", courante ? _message : "");
            builder.AddAttribute(57, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, e => Saisir(org, () => _message = Texte(e))));
            builder.AddAttribute(58, "rows", "3");
            builder.AddAttribute(59, "maxlength", "600");
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(60, " ");

            builder.OpenElement(61, "label");
            builder.AddAttribute(62, "class", "champ");
            builder.OpenElement(63, "span");
            builder.AddContent(64, T.X("Lien (facultatif)"));
            builder.CloseElement();
            builder.AddMarkupContent(65, " ");
            builder.OpenElement(66, "input");
            builder.AddAttribute(67, "value", courante ? _lien : "");
            builder.AddAttribute(68, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, e => Saisir(org, () => _lien = Texte(e))));
            builder.AddAttribute(69, "maxlength", "300");
            builder.AddAttribute(70, "placeholder", T.X("/tournoi/12 ou https://…"));
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(71, " ");

            builder.OpenElement(72, "div");
            builder.AddAttribute(73, "class", "ligne-actions");
            builder.OpenElement(74, "button");
            builder.AddAttribute(75, "class", "bouton");
            builder.AddAttribute(76, "type", "submit");
            // Enabled only when idle, in the current section, with a trimmed title of at least 3
            // characters and fewer announcements than Max; with Max 5 and 5 announcements the
            // button stays disabled.
            builder.AddAttribute(77, "disabled", _occupe || !courante || _titre.Trim().Length < 3 || !(org.Annonces.Count < org.Max));
            builder.AddContent(78, T.X("Publier l'annonce"));
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();

            if (org.Annonces.Count == 0)
            {
                builder.OpenElement(79, "p");
                builder.AddAttribute(80, "class", "vide");
                builder.AddContent(81, T.X("Aucune annonce."));
                builder.CloseElement();
            }
            else
            {
                builder.OpenElement(82, "ul");
                builder.AddAttribute(83, "class", "liste");
                foreach (var a in org.Annonces)
                {
                    // Only the announcement whose Id equals org.ALAccueil gets the homepage badge
                    // and the remove button; every other one gets "Mettre à l'accueil".
                    var alAccueil = org.ALAccueil == a.Id;
                    builder.OpenElement(84, "li");
                    builder.OpenElement(85, "span");
                    builder.AddAttribute(86, "class", "liste-corps");
                    builder.OpenElement(87, "strong");
                    builder.AddContent(88, a.Titre);
                    builder.CloseElement();
                    if (alAccueil)
                    {
                        builder.OpenElement(89, "span");
                        builder.AddAttribute(90, "class", "etiquette vert");
                        builder.AddContent(91, T.X("à l'accueil"));
                        builder.CloseElement();
                    }
                    builder.OpenElement(92, "span");
                    builder.AddAttribute(93, "class", "sous-texte");
                    builder.AddMarkupContent(94, " · ");
                    builder.AddContent(95, a.Le?.ToLocalTime().ToString("d MMMM"));
                    builder.CloseElement();
                    if (!string.IsNullOrEmpty(a.Message))
                    {
                        builder.AddMarkupContent(96, "<br>");
                        builder.OpenElement(97, "span");
                        builder.AddAttribute(98, "class", "sous-texte");
                        builder.AddContent(99, a.Message);
                        builder.CloseElement();
                    }
                    builder.CloseElement();

                    if (alAccueil)
                    {
                        builder.OpenElement(100, "button");
                        builder.AddAttribute(101, "class", "lien-plume");
                        builder.AddAttribute(102, "type", "button");
                        builder.AddAttribute(103, "disabled", _occupe);
                        // Passing null asks the API to show no announcement of this organisation
                        // on the homepage.
                        builder.AddAttribute(104, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Afficher(org, null)));
                        builder.AddContent(105, T.X("Retirer de l'accueil"));
                        builder.CloseElement();
                    }
                    else
                    {
                        builder.OpenElement(106, "button");
                        builder.AddAttribute(107, "class", "bouton-plume");
                        builder.AddAttribute(108, "type", "button");
                        builder.AddAttribute(109, "disabled", _occupe);
                        builder.AddAttribute(110, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Afficher(org, a.Id)));
                        builder.AddContent(111, T.X("Mettre à l'accueil"));
                        builder.CloseElement();
                    }
                    builder.OpenElement(112, "button");
                    builder.AddAttribute(113, "class", "lien-plume danger");
                    builder.AddAttribute(114, "type", "button");
                    builder.AddAttribute(115, "disabled", _occupe);
                    builder.AddAttribute(116, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Supprimer(org, a)));
                    builder.AddContent(117, T.X("Supprimer"));
                    builder.CloseElement();
                    builder.CloseElement();
                }
                builder.CloseElement();
            }
            builder.CloseElement();
        }
    }

    protected override async Task OnInitializedAsync()
    {
        try { _organisations = await Api.MesOrganisationsAnnoncesAsync(); }
        catch (ApiErreur) { }
        // Defaults to the first organisation so its form works at once; 0 when the list is empty,
        // which includes the case where the load threw ApiErreur.
        _organisation = _organisations.FirstOrDefault()?.Id ?? 0;
    }

    /// <summary>
    /// A null input value becomes an empty string, so the draft fields never hold null.
    /// </summary>
    private static string Texte(ChangeEventArgs e) => e.Value?.ToString() ?? "";

    /// <summary>En changeant d'organisation, on vide le brouillon et le choix en attente.</summary>
    private void Saisir(OrganisationAnnonces org, Action ecrire)
    {
        // Switching organisation drops the previous draft, the pending choice and any banner, so
        // none of them shows up under the wrong section.
        if (org.Id != _organisation) { _organisation = org.Id; _titre = _message = _lien = ""; _options = null; _erreur = _info = null; }
        ecrire();
    }

    private async Task Agir(OrganisationAnnonces org, Func<Task> action, string succes)
    {
        // Re-entry guard: a second click while an action runs does nothing.
        if (_occupe) return;
        // Setting _organisation here makes the result banner appear in the section where the
        // action started, even when a list button started it.
        _occupe = true; _organisation = org.Id; _erreur = _info = null;
        try
        {
            await action();
            _info = succes;
            // Reloads so the counts, the homepage marker and the list reflect the change; if this
            // reload throws ApiErreur, the success text stays and the error is shown beside it.
            _organisations = await Api.MesOrganisationsAnnoncesAsync();
        }
        catch (ApiErreur ex) when (ex.Code == "choix_requis")
        {
            // A missing piece (no Details, no "options" key) yields null through the
            // null-conditional chain; deserialisation uses the shared ApiBriberixHttp.Json
            // settings.
            _options = ex.Details?["options"]?.Deserialize<List<OptionGarder>>(ApiBriberixHttp.Json);
            // Without usable options the error message is shown instead of an empty choice panel.
            if (_options is not { Count: > 0 }) _erreur = ex.Message;
        }
        catch (ApiErreur ex) { _erreur = ex.Message; }
        finally { _occupe = false; }
    }

    /// <summary>
    /// Trims the draft and sends null for a blank message or link; garder is null from the form and
    /// an option value from the choice panel.
    /// </summary>
    private Task Publier(OrganisationAnnonces org, string? garder) => Agir(org, async () =>
    {
        await Api.PublierAnnonceAccueilAsync(org.Id, new(_titre.Trim(),
            string.IsNullOrWhiteSpace(_message) ? null : _message.Trim(),
            string.IsNullOrWhiteSpace(_lien) ? null : _lien.Trim(), garder));
        // The draft is cleared only after the API call returns, so a "choix_requis" error leaves
        // it in place for the retry with a chosen option.
        _titre = _message = _lien = "";
        _options = null;
    }, T.X("Annonce publiée."));

    /// <summary>
    /// The success text depends on annonce: null means the organisation is taken off the homepage,
    /// an Id means that announcement is now featured.
    /// </summary>
    private Task Afficher(OrganisationAnnonces org, long? annonce) => Agir(org,
        () => Api.AfficherAnnonceAccueilAsync(org.Id, annonce),
        annonce is null ? T.X("Plus aucune annonce de l'organisation sur l'accueil.") : T.X("Cette annonce est maintenant sur l'accueil."));

    /// <summary>
    /// Deletes by announcement Id; the success text quotes the title of the deleted announcement.
    /// </summary>
    private Task Supprimer(OrganisationAnnonces org, AnnonceAccueil a) => Agir(org,
        () => Api.SupprimerAnnonceAccueilAsync(a.Id), T.F("Annonce « {0} » supprimée.", a.Titre));
}
