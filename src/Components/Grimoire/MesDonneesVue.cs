/*
 * Renders the account data page in two parts: an export of everything the server returns as JSON,
 * and a two-step account deletion. The export calls Api.MesDonneesAsync, writes the bytes to the
 * Downloads folder (or the user profile folder) and asks the system launcher to open the file.
 * Deletion starts with the form, whose submit only opens the Fenetre confirmation dialog; the
 * dialog's final button calls Supprimer, which sends the password, forgets the session and
 * navigates away. The shared _occupe flag disables every action button while either request is
 * running.
 */
namespace garnevan.sydario.com.Components.Grimoire;

using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using garnevan.sydario.com.Components.Ornements;
using garnevan.sydario.com.Services;
using garnevan.sydario.com.Services.Api;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Storage;

/// <summary>
/// Mes données : l'export de ce que le site garde, et la suppression du
/// compte.
/// </summary>
public class MesDonneesVue : ComponentBase
{
    /// <summary>
    /// Nav performs the redirect after deletion, Session supplies the current user's names, and Api
    /// carries both server calls.
    /// </summary>
    [Inject] NavigationManager Nav { get; set; } = null!;
    [Inject] SessionBriberix Session { get; set; } = null!;
    [Inject] IApiBriberix Api { get; set; } = null!;

    /// <summary>
    /// Set at the start of Telecharger and Supprimer and cleared in their finally blocks, so it
    /// never stays true after an exception.
    /// </summary>
    private bool _occupe;
    /// <summary>
    /// Bound on change rather than per keystroke, so the value is committed when the field loses
    /// focus or the form is submitted; it is emptied after every deletion attempt, whether it
    /// succeeds or fails.
    /// </summary>
    private string _motDePasse = "";
    /// <summary>
    /// Drives the dialog's Ouverte parameter: Demander sets it, and cancel, close, success and API
    /// errors clear it.
    /// </summary>
    private bool _confirmer;
    /// <summary>
    /// The confirmation word, reset to empty each time the dialog opens so an earlier entry cannot
    /// enable the final button.
    /// </summary>
    private string _mot = "";
    /// <summary>
    /// _erreur feeds the deletion banner; the two fields below feed the export banner and are both
    /// cleared when a download starts.
    /// </summary>
    private string? _erreur;
    private string? _erreurDonnees;
    private string? _infoDonnees;

    /// <summary>
    /// Sequence numbers are fixed constants the renderer uses to match elements between renders, so
    /// they must stay unique and stable when markup is edited.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
{
        __builder.OpenElement(0, "div");
        __builder.AddAttribute(1, "class", "grille-2");
        __builder.OpenElement(2, "section");
        __builder.AddAttribute(3, "class", "cadre");
        __builder.OpenElement(4, "h2");
        __builder.AddAttribute(5, "class", "titre");
        __builder.AddContent(6, garnevan.sydario.com.Services.T.X("Mes données"));
        __builder.CloseElement();
        __builder.AddMarkupContent(7, "\n        ");
        __builder.OpenElement(8, "p");
        __builder.AddContent(9, garnevan.sydario.com.Services.T.X("Tout ce que le site garde sur toi, dans un fichier JSON : ton compte, ta fiche, tes équipes, tes parties, tes achats, tes missives."));
        __builder.CloseElement();
        __builder.AddMarkupContent(10, "\n        ");
        __builder.OpenComponent<Bandeau>(11);
        __builder.AddComponentParameter(12, "Erreur", _erreurDonnees);
        __builder.AddComponentParameter(13, "Info", _infoDonnees);
        __builder.CloseComponent();
        __builder.AddMarkupContent(14, "\n        ");
        __builder.OpenElement(15, "button");
        __builder.AddAttribute(16, "class", "bouton");
        __builder.AddAttribute(17, "type", "button");
        __builder.AddAttribute(18, "disabled", _occupe);
        __builder.AddAttribute(19, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, Telecharger));
        __builder.OpenElement(20, "span");
        __builder.AddAttribute(21, "class", "cire");
        __builder.OpenComponent<garnevan.sydario.com.Components.Ornements.Icone>(22);
        __builder.AddComponentParameter(23, "Nom", "parchemin");
        __builder.AddComponentParameter(24, "Taille", 24);
        __builder.CloseComponent();
        __builder.CloseElement();
        __builder.AddContent(25, garnevan.sydario.com.Services.T.X("Télécharger mes données"));
        __builder.CloseElement();
        __builder.CloseElement();
        __builder.AddMarkupContent(26, "\n\n    ");
        __builder.OpenElement(27, "section");
        __builder.AddAttribute(28, "class", "cadre zone-grave");
        __builder.OpenElement(29, "h2");
        __builder.AddAttribute(30, "class", "titre");
        __builder.AddContent(31, garnevan.sydario.com.Services.T.X("Supprimer mon compte"));
        __builder.CloseElement();
        __builder.AddMarkupContent(32, "\n        ");
        __builder.OpenElement(33, "p");
        __builder.AddContent(34, garnevan.sydario.com.Services.T.X("Ton compte, ta fiche et tes images disparaissent pour de bon. Les vidéos de match que tu as liées restent, au nom du site. Cela ne se défait pas."));
        __builder.CloseElement();
        __builder.AddMarkupContent(35, "\n        ");
        __builder.OpenComponent<Bandeau>(36);
        __builder.AddComponentParameter(37, "Erreur", _erreur);
        __builder.CloseComponent();
        __builder.AddMarkupContent(38, "\n        ");
        __builder.OpenElement(39, "form");
        __builder.AddAttribute(40, "class", "formulaire");
        __builder.AddAttribute(41, "onsubmit", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<System.EventArgs>(this, Demander));
        // Prevents the browser's default form submission; the submit handler Demander only opens
        // the dialog and never deletes anything.
        __builder.AddEventPreventDefaultAttribute(42, "onsubmit", true);
        __builder.OpenElement(43, "label");
        __builder.AddAttribute(44, "class", "champ");
        __builder.OpenElement(45, "span");
        __builder.AddContent(46, garnevan.sydario.com.Services.T.X("Ton mot de passe"));
        __builder.CloseElement();
        __builder.OpenElement(47, "input");
        __builder.AddAttribute(48, "type", "password");
        __builder.AddAttribute(49, "autocomplete", "current-password");
        __builder.AddAttribute(50, "value", Microsoft.AspNetCore.Components.BindConverter.FormatValue(_motDePasse));
        __builder.AddAttribute(51, "onchange", Microsoft.AspNetCore.Components.EventCallback.Factory.CreateBinder(this, __value => _motDePasse = __value, _motDePasse));
        __builder.SetUpdatesAttributeName("value");
        __builder.CloseElement();
        __builder.CloseElement();
        __builder.AddMarkupContent(52, "\n            ");
        __builder.OpenElement(53, "button");
        __builder.AddAttribute(54, "class", "bouton-plume danger");
        __builder.AddAttribute(55, "type", "submit");
        // Deletion cannot be requested with an empty password or while a request is in flight.
        __builder.AddAttribute(56, "disabled", _occupe || _motDePasse.Length == 0);
        __builder.AddContent(57, garnevan.sydario.com.Services.T.X("Supprimer mon compte…"));
        __builder.CloseElement();
        __builder.CloseElement();
        __builder.CloseElement();
        __builder.CloseElement();
        __builder.AddMarkupContent(58, "\n\n");
        __builder.OpenComponent<Fenetre>(59);
        __builder.AddComponentParameter(60, "Ouverte", _confirmer);
        __builder.AddComponentParameter(61, "Rubrique", "Exitus");
        __builder.AddComponentParameter(62, "Titre", garnevan.sydario.com.Services.T.X("Supprimer ton compte pour de bon ?"));
        // Closing the dialog by its own means only hides it; the password and typed word stay as
        // they are.
        __builder.AddComponentParameter(63, "SurFermeture", Microsoft.AspNetCore.Components.EventCallback.Factory.Create(this, () => _confirmer = false));
        __builder.AddAttribute(64, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder2) => {
            __builder2.OpenElement(65, "p");
            // Falls back to an empty name when no user is loaded.
            __builder2.AddContent(66, garnevan.sydario.com.Services.T.F("Le compte {0} sera supprimé. Écris SUPPRIMER pour confirmer.", [Session.Moi?.Nom ?? ""]));
            __builder2.CloseElement();
            __builder2.AddMarkupContent(67, "\n    ");
            __builder2.OpenElement(68, "label");
            __builder2.AddAttribute(69, "class", "champ");
            __builder2.OpenElement(70, "input");
            __builder2.AddAttribute(71, "aria-label", garnevan.sydario.com.Services.T.X("Confirmation"));
            __builder2.AddAttribute(72, "value", Microsoft.AspNetCore.Components.BindConverter.FormatValue(_mot));
            __builder2.AddAttribute(73, "oninput", Microsoft.AspNetCore.Components.EventCallback.Factory.CreateBinder(this, __value => _mot = __value, _mot));
            __builder2.SetUpdatesAttributeName("value");
            __builder2.CloseElement();
            __builder2.CloseElement();
            __builder2.AddMarkupContent(74, "\n    ");
            __builder2.OpenElement(75, "div");
            __builder2.AddAttribute(76, "class", "ligne-actions");
            __builder2.OpenElement(77, "button");
            __builder2.AddAttribute(78, "class", "bouton-plume danger");
            __builder2.AddAttribute(79, "type", "button");
            // The typed text is trimmed and compared without regard to case against the translated
            // word, so for example " supprimer " enables the button.
            __builder2.AddAttribute(80, "disabled", _occupe || !string.Equals(_mot.Trim(), garnevan.sydario.com.Services.T.X("SUPPRIMER"), StringComparison.OrdinalIgnoreCase));
            __builder2.AddAttribute(81, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, Supprimer));
            __builder2.AddContent(82, garnevan.sydario.com.Services.T.X("Supprimer pour de bon"));
            __builder2.CloseElement();
            __builder2.AddMarkupContent(83, "\n        ");
            __builder2.OpenElement(84, "button");
            __builder2.AddAttribute(85, "class", "bouton-plume");
            __builder2.AddAttribute(86, "type", "button");
            // Cancelling just hides the dialog; the password stays filled, so the user can reopen
            // the dialog without retyping it.
            __builder2.AddAttribute(87, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, () => _confirmer = false));
            __builder2.AddContent(88, garnevan.sydario.com.Services.T.X("Annuler"));
            __builder2.CloseElement();
            __builder2.CloseElement();
        }));
        __builder.CloseComponent();
}
    }

    /// <summary>
    /// Fetches the export, saves it to disk and reports the saved path in the export banner.
    /// </summary>
    private async Task Telecharger()
    {
        _occupe = true; _erreurDonnees = null; _infoDonnees = null;
        try
        {
            // The result is written to disk unchanged as raw bytes, with no parsing or
            // reformatting.
            var json = await Api.MesDonneesAsync();
            // A user named lea gets mes-donnees-lea.json; when there is no user or no user name,
            // the name becomes mes-donnees-briberix.json, and File.WriteAllBytesAsync overwrites
            // an existing file of that name.
            var nom = "mes-donnees-" + (Session.Moi?.NomUtilisateur ?? "briberix") + ".json";
            var profil = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);
            var telechargements = Path.Combine(profil, "Downloads");
            // Uses Downloads only if that folder exists under the profile folder; otherwise the
            // file goes straight into the profile folder.
            var chemin = Path.Combine(Directory.Exists(telechargements) ? telechargements : profil, nom);
            await File.WriteAllBytesAsync(chemin, json);
            _infoDonnees = T.F("Enregistré : {0}", chemin);
            // The launch is not awaited, so a failure to open the file never reaches the catch
            // blocks below, and the saved path is already shown.
            _ = Launcher.Default.OpenAsync(new OpenFileRequest(T.X("Mes données"), new ReadOnlyFile(chemin)));
        }
        catch (ApiErreur a) when (a.Code == "bientot")
        {
            _infoDonnees = T.X("Bientôt dans l'application : le serveur n'a pas encore cette partie.");
        }
        catch (Exception e) when (e is ApiErreur or IOException or UnauthorizedAccessException)
        {
            _erreurDonnees = e.Message;
        }
        finally { _occupe = false; }
    }

    /// <summary>
    /// Opens the confirmation dialog with an empty word and clears any earlier deletion error;
    /// nothing is sent to the server here.
    /// </summary>
    private void Demander() { _confirmer = true; _mot = ""; _erreur = null; }

    /// <summary>
    /// Performs the deletion; it runs only from the dialog, after the word has matched.
    /// </summary>
    private async Task Supprimer()
    {
        _occupe = true;
        try
        {
            // If this throws, the session is left untouched and no navigation happens.
            await Api.SupprimerMonCompteAsync(_motDePasse);
            _confirmer = false;
            // Only after the server accepts does the session forget the account; navigation then
            // goes to the root if the session still reports a connection, and to seuil otherwise.
            await Session.OublierCompteSupprimeAsync();
            Nav.NavigateTo(Session.Connecte ? "" : "seuil");
        }
        catch (ApiErreur e)
        {
            // The bientot code gets a fixed message, other codes show the server's text, and the
            // dialog closes so the banner above the form becomes visible.
            _erreur = e.Code == "bientot"
                ? T.X("Bientôt dans l'application : le serveur n'a pas encore cette partie.") : e.Message;
            _confirmer = false;
        }
        finally { _occupe = false; _motDePasse = ""; }
    }
}
