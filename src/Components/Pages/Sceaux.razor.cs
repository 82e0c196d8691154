/*
 * Account settings page that loads every panel's data in ChargerAsync and renders one of eight
 * tabs from BuildRenderTree. The active tab sits in _onglet, which is seeded once from the
 * "onglet" query parameter and then written back by the Onglets component. Each user action runs
 * its API call through the base class's Agir, often with a confirmation text, and only resets form
 * fields or refreshes the session when Agir's awaited result is true. Markup is built by hand with
 * RenderTreeBuilder. Small helpers open elements and reserve sequence-number offsets, so each
 * caller spaces its own numbers by ten and starts its extra attributes at +3.
 */
using System.Web;
using garnevan.sydario.com.Components.Grimoire;
using garnevan.sydario.com.Components.Ornements;
using garnevan.sydario.com.Services;
using garnevan.sydario.com.Services.Api;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Maui.ApplicationModel.DataTransfer;
using QRCoder;

namespace garnevan.sydario.com.Components.Pages;

/// <summary>
/// Réglages du compte, en huit volets.
/// Depuis l'URL (<c>sceaux?onglet=missives</c>), les notifications arrivent
/// directement sur le bon volet.
/// </summary>
[Route("/sceaux")]
public class Sceaux : PageGrimoire
{
    /// <summary>
    /// Added by Ouvrir as a value-less attribute on every element it opens, so the page's scoped
    /// styles match this hand-built markup.
    /// </summary>
    const string Portee = "b-ghz9o5us3e";

    /// <summary>
    /// Tab key, not label; it must equal one of the OngletsChoix values or the switch in
    /// BuildRenderTree renders no panel at all.
    /// </summary>
    string _onglet = "identite";
    /// <summary>
    /// Expression-bodied, so the list and its translated labels are rebuilt on every access rather
    /// than cached in a static field.
    /// </summary>
    static IReadOnlyList<(string valeur, string nom)> OngletsChoix =>
    [
        ("identite", T.X("Identité")),
        ("securite", T.X("Sécurité")),
        ("missives", T.X("Missives")),
        ("documents", T.X("Documents")),
        ("famille", T.X("Famille")),
        ("comptes", T.X("Comptes liés")),
        ("confidentialite", T.X("Confidentialité")),
        ("donnees", T.X("Mes données")),
    ];
    /// <summary>
    /// Editable copies of the profile fields, filled from Moi in ChargerAsync and sent back by
    /// EnregistrerIdentite.
    /// </summary>
    string _titre = "", _nomAffiche = "", _region = "";
    /// <summary>
    /// Password form fields and the shared code field that all of the two-factor forms bind to
    /// through ChampCode.
    /// </summary>
    string _actuel = "", _nouveau = "", _code2fa = "";
    string _reglageCourriel = "", _reglageWebhook = "", _noteProtection = "", _nouveauNom = "";
    bool _infolettre;
    IReadOnlyList<AppareilConnecte> _appareils = [];
    /// <summary>
    /// Non-null while two-factor enrolment is in progress; this switches the security panel to the
    /// QR code step.
    /// </summary>
    Debut2fa? _debut2fa;
    /// <summary>
    /// Backup codes returned by the server; they are rendered whenever the list is non-empty and
    /// cleared when two-factor is disabled.
    /// </summary>
    IReadOnlyList<string>? _codesSecours;
    IReadOnlyList<OrdinateurVu> _ordinateurs = [];
    PartageOrdinateur? _partage;
    /// <summary>
    /// Controls whether the FenetrePartage dialog, which is always in the render tree, is shown.
    /// </summary>
    bool _partageOuvert;
    EtatProtection? _protection;
    IReadOnlyList<DocumentResume> _documents = [];
    EtatFamille? _famille;
    /// <summary>
    /// True while the family space-request form is open instead of its toggle button.
    /// </summary>
    bool _demandeOuverte;
    string _raisonFamille = "";
    Confidentialite? _confidentialite;
    /// <summary>
    /// Guards the query-string read so that later ChargerAsync calls don't reset a tab the user has
    /// already changed.
    /// </summary>
    bool _ongletLu;

    /// <summary>
    /// Maps a relation key to its display text through FenetrePartage.Relations, falling back to
    /// the raw key when the lookup yields no text.
    /// </summary>
    static string NomRelation(string r) =>
        FenetrePartage.Relations.FirstOrDefault(x => x.cle == r).texte ?? r;

    /// <summary>
    /// Looks the role key up in R's RolesCompte dictionary; when R is null or the key is missing,
    /// the raw key is shown.
    /// </summary>
    string NomRole(string r) => R?.RolesCompte.GetValueOrDefault(r) ?? r;

    /// <summary>
    /// Sends the trimmed reason and replaces _famille with the server's reply; the form is cleared
    /// and closed only when Agir's result is true, so a failed send keeps the typed text.
    /// </summary>
    async Task DemanderPlace()
    {
        // The lambda assigns _famille itself, so the panel re-renders from the returned state
        // rather than from a local flag.
        if (await Agir(async () =>
        {
            _famille = await Api.DemanderPlaceFamilleAsync(_raisonFamille.Trim());
        }, T.X("Ta demande est envoyée aux administrateurs.")))
        {
            _raisonFamille = "";
            _demandeOuverte = false;
        }
    }

    /// <summary>
    /// Handler for the privacy checkbox; it relies on the change event carrying a bool.
    /// </summary>
    async Task ChangerInvitations(ChangeEventArgs e)
    {
        // A pattern match, so any value that is not the boxed bool true, including null, counts as
        // unchecked.
        var non = e.Value is true;
        // The server's reply replaces _confidentialite, and the confirmation text is chosen from
        // the new value.
        await Agir(async () => { _confidentialite = await Api.ChangerConfidentialiteAsync(non); },
            non ? T.X("C'est noté : personne ne t'invitera plus par le site (sauf tes coéquipiers).")
                : T.X("On peut de nouveau t'inviter par le site."));
    }

    /// <summary>
    /// Loads every panel's data in sequence; the calls have different error handling, which decides
    /// what each panel shows when the server fails.
    /// </summary>
    protected override async Task ChargerAsync()
    {
        // Les raccourcis de l'appli arrivent avec l'URL (sceaux?onglet=missives)
        if (!_ongletLu)
        {
            _ongletLu = true;
            // ParseQueryString returns null when "onglet" is absent; for example
            // "sceaux?onglet=missives" yields "missives".
            var demande = HttpUtility.ParseQueryString(new Uri(Nav.Uri).Query)["onglet"];
            // Only known tab keys are accepted: "onglet=famille" selects that panel, while
            // "onglet=xyz" leaves the default "identite".
            if (demande is not null && OngletsChoix.Any(x => x.valeur == demande))
                _onglet = demande;
        }
        // When Moi is null, the profile fields fall back to empty strings rather than null,
        // because the trimming calls later need strings.
        _nomAffiche = Moi?.NomAffiche ?? "";
        _region = Moi?.RegionFiscale ?? "";
        _titre = Moi?.Titre ?? "";
        // These three calls have no catch, so an ApiErreur here propagates out of ChargerAsync.
        _appareils = await Api.AppareilsAsync();
        _documents = await Api.DocumentsAsync();
        _protection = await Api.ProtectionAsync();
        // On ApiErreur both fields keep their previous values; if only the second call fails,
        // _ordinateurs is fresh while _partage is stale.
        try
        {
            _ordinateurs = await Api.OrdinateursAsync();
            _partage = await Api.PartageOrdinateurAsync();
        }
        catch (ApiErreur) { }
        // Set to null on failure, which RenduConfidentialite shows as "server did not answer"
        // instead of a checkbox.
        try { _confidentialite = await Api.ConfidentialiteAsync(); }
        catch (ApiErreur) { _confidentialite = null; }
        // A null _famille makes RenduFamille show its placeholder text instead of the member list.
        try { _famille = await Api.FamilleAsync(); }
        catch (ApiErreur) { _famille = null; }
        // Unprotected like the first three calls; the tuple deconstruction copies the three
        // notification settings into the form fields.
        var reglages = await Api.ReglagesNotificationsAsync();
        (_reglageCourriel, _reglageWebhook, _infolettre) =
            (reglages.Courriel, reglages.Webhook, reglages.Infolettre);
    }

    /// <summary>
    /// Builds a QR code image for the given text and returns it as a PNG data URI, which can go
    /// straight into an img src.
    /// </summary>
    static string Qr(string texte)
    {
        using var generateur = new QRCodeGenerator();
        // Error-correction level M; the generator and the data object are both disposed at the end
        // of the method.
        using var donnees = generateur.CreateQrCode(texte, QRCodeGenerator.ECCLevel.M);
        // Eight pixels per module with dark and light RGBA colours; the final true asks QRCoder to
        // draw the quiet zone.
        var png = new PngByteQRCode(donnees).GetGraphic(8,
            [46, 28, 16, 255], [234, 217, 181, 255], true);
        return "data:image/png;base64," + Convert.ToBase64String(png);
    }

    /// <summary>
    /// Sends the edited region and trimmed title, then stores the returned profile in the session.
    /// </summary>
    Task EnregistrerIdentite() => Agir(async () =>
    {
        // The Session reference is taken before the await, and the returned profile is written
        // into that same object.
        var s = Session;
        // Le serveur n'accepte pas encore de changer le nom affiché : il n'est
        // donc envoyé que si le domaine « compte » est simulé, pour ne pas
        // faire échouer l'enregistrement.
        var moi = await Api.ModifierMoiAsync(new(
            Api.DomaineSimule("compte") ? _nomAffiche.Trim() : null,
            null, _region, null, _titre.Trim()));
        // Mettre receives the server's version of the profile, so whatever it holds replaces the
        // local edits.
        s.Mettre(moi);
    }, T.X("Ton identité est enregistrée."));

    /// <summary>
    /// Clears both password fields only when Agir's result is true, so a rejected current password
    /// can be corrected without retyping the new one.
    /// </summary>
    async Task ChangerMotDePasse()
    {
        if (await Agir(() => Api.ChangerMotDePasseAsync(_actuel, _nouveau),
            T.X("Mot de passe changé. Tes autres appareils sont déconnectés.")))
        {
            // Chained assignment: both fields become the empty string.
            _actuel = _nouveau = "";
        }
    }

    /// <summary>
    /// Starts enrolment; the returned data holds the otpauth URI and the secret shown in the QR
    /// step.
    /// </summary>
    Task Commencer2fa() => Agir(async () =>
    {
        _debut2fa = await Api.Commencer2faAsync();
        // Clears any leftover code so the enrolment form starts empty.
        _code2fa = "";
    });

    /// <summary>
    /// Confirms enrolment with the typed code; the backup codes returned by the server are stored
    /// inside the lambda.
    /// </summary>
    async Task Activer2fa()
    {
        if (await Agir(async () => _codesSecours = await Api.Activer2faAsync(_code2fa.Trim()),
            T.X("Le second sceau protège maintenant ton compte.")))
        {
            // Leaving the QR step means the panel that follows depends on Moi's DeuxFacteurs flag
            // after the session refresh below.
            _debut2fa = null;
            _code2fa = "";
            await Session.RafraichirAsync();
        }
    }

    /// <summary>
    /// One form serves two actions with the same typed code: true disables two-factor, false
    /// replaces the backup codes.
    /// </summary>
    async Task Codes2fa(bool desactiver)
    {
        if (desactiver)
        {
            if (await Agir(() => Api.Desactiver2faAsync(_code2fa.Trim()),
                T.X("La double authentification est désactivée.")))
            {
                // Hides any displayed backup codes once two-factor is off.
                _codesSecours = null;
                await Session.RafraichirAsync();
            }
        }
        else
        {
            await Agir(async () => _codesSecours = await Api.NouveauxCodesSecoursAsync(_code2fa.Trim()),
                T.X("Nouveaux codes de secours : les anciens ne fonctionnent plus."));
        }
        // Runs after either branch whatever the outcome, so a wrong code must be typed again.
        _code2fa = "";
    }

    /// <summary>
    /// Copies the backup codes, one per line, through the MAUI clipboard; it does nothing when no
    /// codes are held.
    /// </summary>
    async Task CopierCodes()
    {
        if (_codesSecours is null) return;
        await Clipboard.Default.SetTextAsync(string.Join(Environment.NewLine, _codesSecours));
        Info = T.X("Codes copiés dans le presse-papiers.");
    }

    /// <summary>
    /// Reloads the device list only after a successful revoke, so the list then comes from the
    /// server rather than from a local removal.
    /// </summary>
    async Task Revoquer(AppareilConnecte a)
    {
        if (await Agir(() => Api.RevoquerAppareilAsync(a.Id), T.F("{0} est déconnecté.", a.Nom)))
            _appareils = await Api.AppareilsAsync();
    }

    /// <summary>
    /// Turns protection on or off, optionally with a new username that is normalised before
    /// sending.
    /// </summary>
    async Task Proteger(bool active)
    {
        // Example: "  Zed " becomes "zed"; an empty result is sent as null, meaning the name is
        // not changed.
        var nouveauNom = _nouveauNom.Trim().ToLowerInvariant();
        if (await Agir(async () =>
        {
            _protection = await Api.ChangerProtectionAsync(active, _noteProtection.Trim(),
                nouveauNom.Length == 0 ? null : nouveauNom);
        }, active ? T.X("Protection activée : ta fiche est cachée et les contacts sont refusés.")
                  : T.X("Protection désactivée.")))
        {
            // Clears the note and name fields only when Agir's result is true.
            _noteProtection = _nouveauNom = "";
            // Le nom a peut-être changé : le jeton embarque le nom d'utilisateur
            if (active && nouveauNom.Length > 0) await Session.RafraichirAsync();
        }
    }

    /// <summary>
    /// Sends the trimmed email and webhook plus the newsletter flag; empty strings are sent as they
    /// are.
    /// </summary>
    Task EnregistrerReglages() => Agir(() => Api.ModifierReglagesNotificationsAsync(
        new(_reglageCourriel.Trim(), _reglageWebhook.Trim(), _infolettre)),
        T.X("Réglages enregistrés."));

    /// <summary>
    /// Passes the API method group directly, since it already matches the delegate Agir expects.
    /// </summary>
    Task Essai() => Agir(Api.EssaiNotificationAsync,
        T.X("Missive d'essai envoyée : regarde dans Missives."));

    /// <summary>
    /// Tab bar, banner and the FenetrePartage dialog are always rendered; the panel area shows the
    /// loading component while Charge is true.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder b)
    {
        b.OpenComponent<PageTitle>(0);
        b.AddAttribute(1, "ChildContent", (RenderFragment)(t => t.AddContent(2, T.X("Les sceaux"))));
        b.CloseComponent();

        Ouvrir(b, 10, "div", "ecran");
        b.OpenComponent<EnTete>(20);
        b.AddComponentParameter(21, "Rubrique", "Sigilla");
        b.AddComponentParameter(22, "Titre", T.X("Les sceaux"));
        b.AddComponentParameter(23, "SousTitre", T.X("Ton compte : identité, sécurité, missives, documents et appareils."));
        b.CloseComponent();

        b.OpenComponent<Onglets>(30);
        b.AddComponentParameter(31, "Choix", OngletsChoix);
        b.AddComponentParameter(32, "Actif", _onglet);
        // Writes the chosen tab straight into _onglet; the callback is bound to this component, so
        // the page re-renders afterwards.
        b.AddComponentParameter(33, "ActifChanged", EventCallback.Factory.Create<string>(this, v => _onglet = v));
        b.CloseComponent();

        b.OpenComponent<Bandeau>(40);
        b.AddComponentParameter(41, "Erreur", Erreur);
        b.AddComponentParameter(42, "Info", Info);
        b.CloseComponent();

        if (Charge)
        {
            b.OpenComponent<Chargement>(50);
            b.CloseComponent();
        }
        else
        {
            // Keys must match OngletsChoix; an unmatched value renders an empty panel area.
            switch (_onglet)
            {
                case "identite": RenduIdentite(b); break;
                case "securite": RenduSecurite(b); break;
                case "missives": RenduMissives(b); break;
                case "documents": RenduDocuments(b); break;
                case "famille": RenduFamille(b); break;
                // These two tabs are self-contained components that receive no parameters from
                // this page.
                case "comptes":
                    b.OpenComponent<ComptesLiesVue>(60);
                    b.CloseComponent();
                    break;
                case "confidentialite": RenduConfidentialite(b); break;
                case "donnees":
                    b.OpenComponent<MesDonneesVue>(70);
                    b.CloseComponent();
                    break;
            }
        }
        b.CloseElement();

        // Placed after the screen div closes; SurReponse replaces _partage with the dialog's
        // result, which updates the sentence in the computers section.
        b.OpenComponent<FenetrePartage>(80);
        b.AddComponentParameter(81, "Ouverte", _partageOuvert);
        b.AddComponentParameter(82, "Partage", _partage);
        b.AddComponentParameter(83, "SurFermeture", EventCallback.Factory.Create(this, () => _partageOuvert = false));
        b.AddComponentParameter(84, "SurReponse", EventCallback.Factory.Create<PartageOrdinateur>(this, p => _partage = p));
        b.CloseComponent();
    }

    /// <summary>
    /// Two-column grid: the editable identity form on the left and the read-only account record on
    /// the right.
    /// </summary>
    void RenduIdentite(RenderTreeBuilder b)
    {
        Ouvrir(b, 100, "div", "grille-2");
        Ouvrir(b, 110, "section", "cadre");
        Texte(b, 120, "h2", T.X("Identité"), "titre");
        // Formulaire leaves the form open; it is closed by the third CloseElement after the submit
        // button.
        Formulaire(b, 130, EnregistrerIdentite);

        Ouvrir(b, 140, "label", "champ");
        Texte(b, 150, "span", T.X("Nom d'utilisateur"));
        // Sequence 163 follows because Ouvrir at 160 uses 160 to 162.
        Ouvrir(b, 160, "input");
        b.AddAttribute(163, "value", Moi?.NomUtilisateur);
        b.AddAttribute(164, "disabled");
        b.CloseElement();
        Texte(b, 170, "small", T.X("Ton adresse publique ; il ne change pas."));
        b.CloseElement();

        Ouvrir(b, 180, "label", Champ("nomAffiche"));
        Texte(b, 190, "span", T.X("Nom affiché"));
        Ouvrir(b, 200, "input");
        b.AddAttribute(203, "maxlength", "32");
        // Editable only when the "compte" domain is simulated, matching the condition
        // EnregistrerIdentite uses when it sends the name.
        b.AddAttribute(204, "disabled", !Api.DomaineSimule("compte"));
        Lier(b, 205, _nomAffiche, v => _nomAffiche = v);
        b.CloseElement();
        if (!Api.DomaineSimule("compte"))
            Texte(b, 210, "small", T.X("Le serveur ne permet pas encore de le changer : pour l'instant, c'est ton nom d'utilisateur ou ton Riot ID."));
        b.CloseElement();

        Ouvrir(b, 220, "label", "champ");
        Texte(b, 230, "span", T.X("Courriel"));
        Ouvrir(b, 240, "input");
        b.AddAttribute(243, "value", Moi?.CourrielAffiche);
        b.AddAttribute(244, "disabled");
        b.CloseElement();
        b.CloseElement();

        Ouvrir(b, 250, "label", "champ");
        Texte(b, 260, "span", T.X("Région (taxes)"));
        Ouvrir(b, 270, "select");
        Lier(b, 273, _region, v => _region = v);
        // The empty-valued option lets the region be cleared; if R is null, only this option is
        // rendered.
        Ouvrir(b, 280, "option");
        b.AddAttribute(283, "value");
        b.AddMarkupContent(284, "—");
        b.CloseElement();
        // Every option shares sequences 290 to 294, which is valid for repeated content in a loop.
        foreach (var (code, nom) in R?.RegionsFiscales ?? new Dictionary<string, string>())
        {
            Ouvrir(b, 290, "option");
            b.AddAttribute(293, "value", code);
            b.AddContent(294, nom);
            b.CloseElement();
        }
        b.CloseElement();
        b.CloseElement();

        Ouvrir(b, 300, "label", "champ");
        Texte(b, 310, "span", T.X("Mon titre personnel (40 caractères, affiché sous mon nom)"));
        Ouvrir(b, 320, "input");
        b.AddAttribute(323, "maxlength", "40");
        b.AddAttribute(324, "placeholder", T.X("Ex. Coach de l'équipe Zeus"));
        Lier(b, 325, _titre, v => _titre = v);
        b.CloseElement();
        b.CloseElement();

        Ouvrir(b, 330, "div", "ligne-actions");
        Ouvrir(b, 340, "button", "bouton");
        b.AddAttribute(343, "type", "submit");
        b.AddAttribute(344, "disabled", Occupe);
        Cire(b, 350, "plume");
        b.AddContent(360, T.X("Enregistrer"));
        b.CloseElement();
        b.CloseElement();
        b.CloseElement();
        b.CloseElement();

        Ouvrir(b, 370, "section", "cadre");
        Texte(b, 380, "h2", T.X("Ton registre"), "titre");
        Ouvrir(b, 390, "dl", "traits-sceaux");
        Texte(b, 400, "dt", T.X("Matricule"));
        Ouvrir(b, 410, "dd");
        b.OpenComponent<Matricule>(413);
        b.AddComponentParameter(414, "Valeur", Moi?.Matricule);
        b.AddComponentParameter(415, "Cohorte", Moi?.Cohorte);
        b.CloseComponent();
        b.CloseElement();

        Texte(b, 420, "dt", T.X("Rôles"));
        Ouvrir(b, 430, "dd");
        // Roles are mapped through NomRole; a null Moi gives an empty string.
        b.AddContent(433, string.Join(", ", Moi?.Roles.Select(NomRole) ?? Array.Empty<string>()));
        b.AddContent(434, " ");
        Ouvrir(b, 440, "a");
        b.AddAttribute(443, "href", "serment");
        b.AddContent(444, T.X("Changer"));
        b.CloseElement();
        b.CloseElement();

        Texte(b, 450, "dt", T.X("Forfait"));
        // Any plan name other than premium or deluxe, including null when Moi is null, shows as
        // the free plan.
        Texte(b, 460, "dd", Moi?.Forfait.Nom switch
        {
            "premium" => T.X("Premium"),
            "deluxe" => T.X("Deluxe"),
            _ => T.X("Gratuit"),
        });

        Texte(b, 470, "dt", T.X("Jetons"));
        Ouvrir(b, 480, "dd");
        // The cast lets AddContent take a missing value as object, so nothing is rendered when Moi
        // is null.
        b.AddContent(483, (object?)Moi?.Jetons);
        b.CloseElement();
        b.CloseElement();
        b.CloseElement();
        b.CloseElement();
    }

    /// <summary>
    /// Security tab: password form, two-factor card and backup codes inside a grid, then devices,
    /// computers and harassment protection as sibling sections.
    /// </summary>
    void RenduSecurite(RenderTreeBuilder b)
    {
        Ouvrir(b, 1000, "div", "grille-2");
        Ouvrir(b, 1010, "section", "cadre");
        Texte(b, 1020, "h2", T.X("Mot de passe"), "titre");
        Formulaire(b, 1030, ChangerMotDePasse);
        Ouvrir(b, 1040, "label", Champ("actuel"));
        Texte(b, 1050, "span", T.X("Mot de passe actuel"));
        Ouvrir(b, 1060, "input");
        b.AddAttribute(1063, "type", "password");
        b.AddAttribute(1064, "autocomplete", "current-password");
        Lier(b, 1065, _actuel, v => _actuel = v);
        b.CloseElement();
        b.CloseElement();
        Ouvrir(b, 1070, "label", Champ("nouveau"));
        Texte(b, 1080, "span", T.X("Nouveau mot de passe"));
        Ouvrir(b, 1090, "input");
        b.AddAttribute(1093, "type", "password");
        b.AddAttribute(1094, "autocomplete", "new-password");
        Lier(b, 1095, _nouveau, v => _nouveau = v);
        b.CloseElement();
        Texte(b, 1100, "small", T.X("Au moins 8 caractères. Tes autres appareils seront déconnectés."));
        b.CloseElement();
        Ouvrir(b, 1110, "div", "ligne-actions");
        Ouvrir(b, 1120, "button", "bouton");
        b.AddAttribute(1123, "type", "submit");
        b.AddAttribute(1124, "disabled", Occupe);
        Cire(b, 1130, "cle");
        b.AddContent(1140, T.X("Changer"));
        b.CloseElement();
        b.CloseElement();
        b.CloseElement();
        b.CloseElement();

        Ouvrir(b, 1150, "section", "cadre");
        Texte(b, 1160, "h2", T.X("Double authentification"), "titre");
        // Three states: already enabled and not enrolling, enrolment in progress (_debut2fa set),
        // or disabled.
        if ((Moi?.DeuxFacteurs ?? false) && _debut2fa is null)
        {
            Ouvrir(b, 1170, "p");
            Texte(b, 1180, "span", T.X("Activée"), "etiquette vert");
            b.AddContent(1190, " ");
            b.AddContent(1191, T.X("Ton compte demande un code à chaque connexion sur un nouvel appareil."));
            b.CloseElement();
            // Submitting this form asks for new backup codes; the danger button beside it disables
            // two-factor with the same code field.
            Formulaire(b, 1200, () => Codes2fa(false));
            Ouvrir(b, 1210, "label", Champ("code"));
            Texte(b, 1220, "span", T.X("Code de ton application"));
            ChampCode(b, 1230);
            b.CloseElement();
            Ouvrir(b, 1240, "div", "ligne-actions");
            Ouvrir(b, 1250, "button", "bouton-plume");
            b.AddAttribute(1253, "type", "submit");
            b.AddAttribute(1254, "disabled", Occupe);
            b.AddContent(1255, T.X("Nouveaux codes de secours"));
            b.CloseElement();
            Ouvrir(b, 1260, "button", "bouton-plume danger");
            b.AddAttribute(1263, "type", "button");
            b.AddAttribute(1264, "disabled", Occupe);
            b.AddAttribute(1265, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Codes2fa(true)));
            b.AddContent(1266, T.X("Désactiver"));
            b.CloseElement();
            b.CloseElement();
            b.CloseElement();
        }
        else if (_debut2fa is { } debut)
        {
            Texte(b, 1270, "p", T.X("Scanne ce code avec ton application d'authentification (Google Authenticator, Authy, 1Password…), puis écris le code qu'elle affiche."));
            Ouvrir(b, 1280, "img", "qr-2fa");
            b.AddAttribute(1283, "loading", "lazy");
            b.AddAttribute(1284, "decoding", "async");
            // The QR image is regenerated on every render while enrolment is active.
            b.AddAttribute(1285, "src", Qr(debut.UriOtpauth));
            b.AddAttribute(1286, "alt", T.X("Code QR de la double authentification"));
            b.AddAttribute(1287, "width", "200");
            b.AddAttribute(1288, "height", "200");
            b.CloseElement();
            Ouvrir(b, 1290, "p", "sous-texte");
            b.AddContent(1293, T.X("Ou entre la clé à la main :"));
            b.AddContent(1294, " ");
            Texte(b, 1300, "code", debut.Secret, "cle-2fa");
            b.CloseElement();
            Formulaire(b, 1310, Activer2fa);
            Ouvrir(b, 1320, "label", Champ("code"));
            Texte(b, 1330, "span", T.X("Code à six chiffres"));
            ChampCode(b, 1340);
            b.CloseElement();
            Ouvrir(b, 1350, "div", "ligne-actions");
            Ouvrir(b, 1360, "button", "bouton");
            b.AddAttribute(1363, "type", "submit");
            b.AddAttribute(1364, "disabled", Occupe);
            Cire(b, 1370, "cle");
            b.AddContent(1380, T.X("Activer"));
            b.CloseElement();
            Ouvrir(b, 1390, "button", "bouton-plume");
            b.AddAttribute(1393, "type", "button");
            // Cancelling only drops local enrolment state; nothing is sent to the server.
            b.AddAttribute(1394, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => _debut2fa = null));
            b.AddContent(1395, T.X("Annuler"));
            b.CloseElement();
            b.CloseElement();
            b.CloseElement();
        }
        else
        {
            Texte(b, 1400, "p", T.X("Un second sceau protège ton compte : même avec ton mot de passe, personne n'entre sans le code de ton téléphone."));
            Ouvrir(b, 1410, "div", "ligne-actions");
            Ouvrir(b, 1420, "button", "bouton");
            b.AddAttribute(1423, "type", "button");
            b.AddAttribute(1424, "disabled", Occupe);
            b.AddAttribute(1425, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Commencer2fa));
            Cire(b, 1430, "cle", "cire cire-or");
            b.AddContent(1440, T.X("Activer la double authentification"));
            b.CloseElement();
            b.CloseElement();
        }

        // Shown under whichever two-factor state is active, as long as the list is non-empty.
        if (_codesSecours is { Count: > 0 } codes)
        {
            Ouvrir(b, 1450, "div", "codes-secours");
            Ouvrir(b, 1460, "p");
            Texte(b, 1470, "strong", T.X("Tes codes de secours."));
            b.AddContent(1480, " ");
            b.AddContent(1481, T.X("Recopie-les en lieu sûr : chacun ne sert qu'une fois, et ils ne seront plus affichés."));
            b.CloseElement();
            Ouvrir(b, 1490, "ul");
            foreach (var code in codes)
            {
                Ouvrir(b, 1500, "li");
                Texte(b, 1510, "code", code);
                b.CloseElement();
            }
            b.CloseElement();
            Ouvrir(b, 1520, "button", "bouton-plume");
            b.AddAttribute(1523, "type", "button");
            b.AddAttribute(1524, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CopierCodes));
            b.OpenComponent<Icone>(1525);
            b.AddComponentParameter(1526, "Nom", "copie");
            b.AddComponentParameter(1527, "Taille", 16);
            b.CloseComponent();
            b.AddContent(1528, " ");
            b.AddContent(1529, T.X("Copier les codes"));
            b.CloseElement();
            b.CloseElement();
        }
        b.CloseElement();
        b.CloseElement();

        Ouvrir(b, 1600, "section", "cadre");
        Texte(b, 1610, "h2", T.X("Appareils connectés"), "titre");
        Ouvrir(b, 1620, "ul", "liste");
        // The device marked Courant gets a label instead of a disconnect button, so the current
        // session cannot be revoked here.
        foreach (var a in _appareils)
        {
            Ouvrir(b, 1630, "li");
            Ouvrir(b, 1640, "span", "liste-corps");
            Texte(b, 1650, "strong", a.Nom);
            b.AddContent(1660, " ");
            Ouvrir(b, 1670, "span", "sous-texte");
            b.AddMarkupContent(1673, "· ");
            // Formatted with the current culture after conversion to local time, for example "3
            // mars, 14:05".
            b.AddContent(1674, T.F("vu le {0}", a.DerniereUtilisation.ToLocalTime().ToString("d MMMM, HH:mm")));
            b.CloseElement();
            b.CloseElement();
            if (a.Courant)
            {
                Texte(b, 1680, "span", T.X("Cet appareil"), "etiquette");
            }
            else
            {
                Ouvrir(b, 1690, "button", "lien-plume");
                b.AddAttribute(1693, "type", "button");
                b.AddAttribute(1694, "disabled", Occupe);
                b.AddAttribute(1695, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Revoquer(a)));
                b.AddContent(1696, T.X("Déconnecter"));
                b.CloseElement();
            }
            b.CloseElement();
        }
        b.CloseElement();
        b.CloseElement();

        Ouvrir(b, 1700, "section", "cadre");
        Texte(b, 1710, "h2", T.X("Mes ordinateurs"), "titre");
        Texte(b, 1720, "p", T.X("Les ordinateurs que le serveur a vus pour ton compte (par leur empreinte). Un administrateur revoit les nouveaux."), "sous-texte");
        // The empty message is added alongside the list, which is still rendered with no items.
        if (_ordinateurs.Count == 0)
            Texte(b, 1730, "p", T.X("Aucun ordinateur connu pour l'instant."), "vide");
        Ouvrir(b, 1740, "ul", "liste");
        foreach (var v in _ordinateurs)
        {
            Ouvrir(b, 1750, "li");
            Ouvrir(b, 1760, "span", "liste-corps");
            Texte(b, 1770, "strong", v.Nom);
            Ouvrir(b, 1780, "span", "sous-texte");
            b.AddContent(1783, v.PremiereFois is { } premiere
                ? " · " + T.F("depuis le {0}", premiere.ToLocalTime().ToString("d MMMM yyyy")) : "");
            b.AddContent(1784, v.DerniereFois is { } derniere
                ? " · " + T.F("vu le {0}", derniere.ToLocalTime().ToString("d MMMM, HH:mm")) : "");
            b.CloseElement();
            b.CloseElement();
            // Known states are translated; any other state string is shown raw.
            Texte(b, 1790, "span", v.Etat switch
            {
                "ok" => T.X("Accepté"),
                "revoir" => T.X("À revoir"),
                "refuse" => T.X("Refusé"),
                _ => v.Etat,
            }, "etiquette " + (v.Etat == "ok" ? "vert" : ""));
            b.CloseElement();
        }
        b.CloseElement();
        // The sentence and its change link appear only when the server reports the computer as
        // shared.
        if (_partage is { Partage: true } partage)
        {
            Ouvrir(b, 1800, "p", "sous-texte");
            b.AddContent(1803, T.F("Cet ordinateur sert aussi à {0} autre(s) compte(s)", partage.AutresComptes));
            b.AddContent(1804, partage.Relation is { } relation ? " : " + NomRelation(relation) : "");
            b.AddMarkupContent(1805, ". ");
            Ouvrir(b, 1810, "button", "lien-plume");
            b.AddAttribute(1813, "type", "button");
            b.AddAttribute(1814, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => _partageOuvert = true));
            b.AddContent(1815, T.X("Changer"));
            b.CloseElement();
            b.CloseElement();
        }
        b.CloseElement();

        Ouvrir(b, 1900, "section", "cadre");
        Texte(b, 1910, "h2", T.X("Je me fais harceler"), "titre");
        Texte(b, 1920, "p", T.X("Ce mode cache ta fiche publique et refuse les contacts d'autres membres par le site. Tes équipes et tes Cups continuent normalement."));
        // When protection is active only a disable button appears; otherwise a form collects an
        // optional note and a new username.
        if (_protection is { Active: true } protection)
        {
            Ouvrir(b, 1930, "p");
            Texte(b, 1940, "span", T.X("Protection active"), "etiquette vert");
            b.AddContent(1950, protection.Depuis is { } depuis
                ? " " + T.F("depuis le {0}", depuis.ToLocalTime().ToString("d MMMM")) : "");
            b.CloseElement();
            Ouvrir(b, 1960, "div", "ligne-actions");
            Ouvrir(b, 1970, "button", "bouton-plume");
            b.AddAttribute(1973, "type", "button");
            b.AddAttribute(1974, "disabled", Occupe);
            b.AddAttribute(1975, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Proteger(false)));
            b.AddContent(1976, T.X("Désactiver la protection"));
            b.CloseElement();
            b.CloseElement();
        }
        else
        {
            // Submits Proteger(true); the note and name are read from the bound fields at that
            // moment.
            Formulaire(b, 1990, () => Proteger(true));
            Ouvrir(b, 2000, "label", Champ("note"));
            Texte(b, 2010, "span", T.X("Ce qui se passe (facultatif)"));
            Ouvrir(b, 2020, "textarea");
            b.AddAttribute(2023, "maxlength", "1000");
            b.AddAttribute(2024, "rows", "3");
            b.AddAttribute(2025, "placeholder", T.X("Seuls les administrateurs le liront."));
            Lier(b, 2026, _noteProtection, v => _noteProtection = v);
            b.CloseElement();
            b.CloseElement();
            Ouvrir(b, 2030, "label", Champ("nouveauNom"));
            Texte(b, 2040, "span", T.X("Nouveau nom d'utilisateur (facultatif)"));
            Ouvrir(b, 2050, "input");
            b.AddAttribute(2053, "maxlength", "24");
            b.AddAttribute(2054, "placeholder", Moi?.NomUtilisateur);
            Lier(b, 2055, _nouveauNom, v => _nouveauNom = v);
            b.CloseElement();
            Texte(b, 2060, "small", T.X("Ton ancien nom est réservé : personne ne pourra le prendre, et il ne mènera plus nulle part."));
            b.CloseElement();
            Ouvrir(b, 2070, "div", "ligne-actions");
            Ouvrir(b, 2080, "button", "bouton");
            b.AddAttribute(2083, "type", "submit");
            b.AddAttribute(2084, "disabled", Occupe);
            Cire(b, 2090, "bouclier");
            b.AddContent(2100, T.X("Activer la protection"));
            b.CloseElement();
            b.CloseElement();
            b.CloseElement();
        }
        b.CloseElement();
    }

    /// <summary>
    /// Notification settings form; its submit saves the settings and a separate button triggers a
    /// test notification.
    /// </summary>
    void RenduMissives(RenderTreeBuilder b)
    {
        Ouvrir(b, 3000, "section", "cadre");
        Texte(b, 3010, "h2", T.X("Où recevoir tes missives"), "titre");
        Formulaire(b, 3020, EnregistrerReglages);
        Ouvrir(b, 3030, "label", Champ("courriel"));
        Texte(b, 3040, "span", T.X("Copie par courriel"));
        Ouvrir(b, 3050, "input");
        b.AddAttribute(3053, "type", "email");
        b.AddAttribute(3054, "placeholder", T.X("Vide = pas de courriel"));
        Lier(b, 3055, _reglageCourriel, v => _reglageCourriel = v);
        b.CloseElement();
        b.CloseElement();
        Ouvrir(b, 3060, "label", Champ("webhook"));
        Texte(b, 3070, "span", T.X("Webhook Discord personnel"));
        Ouvrir(b, 3080, "input");
        b.AddAttribute(3083, "placeholder", T.X("https://discord.com/api/webhooks/…"));
        Lier(b, 3084, _reglageWebhook, v => _reglageWebhook = v);
        b.CloseElement();
        b.CloseElement();
        Ouvrir(b, 3090, "label", "case");
        // Checkbox bound by hand: the checked attribute, a bool binder on onchange, and
        // SetUpdatesAttributeName so the renderer tracks "checked".
        Ouvrir(b, 3100, "input");
        b.AddAttribute(3103, "type", "checkbox");
        b.AddAttribute(3104, "checked", BindConverter.FormatValue(_infolettre));
        b.AddAttribute(3105, "onchange", EventCallback.Factory.CreateBinder(this, (bool v) => _infolettre = v, _infolettre));
        b.SetUpdatesAttributeName("checked");
        b.CloseElement();
        b.AddContent(3110, T.X("Recevoir l'infolettre mensuelle"));
        b.CloseElement();
        Ouvrir(b, 3120, "div", "ligne-actions");
        Ouvrir(b, 3130, "button", "bouton");
        b.AddAttribute(3133, "type", "submit");
        b.AddAttribute(3134, "disabled", Occupe);
        Cire(b, 3140, "lettre");
        b.AddContent(3150, T.X("Enregistrer"));
        b.CloseElement();
        Ouvrir(b, 3160, "button", "bouton-plume");
        b.AddAttribute(3163, "type", "button");
        b.AddAttribute(3164, "disabled", Occupe);
        b.AddAttribute(3165, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Essai));
        b.AddContent(3166, T.X("Envoyer une missive d'essai"));
        b.CloseElement();
        b.CloseElement();
        Ouvrir(b, 3170, "p", "sous-texte");
        b.AddContent(3173, T.X("Les notifications Windows de l'application se règlent dans"));
        b.AddContent(3174, " ");
        Ouvrir(b, 3180, "a");
        b.AddAttribute(3183, "href", "parametres");
        b.AddContent(3184, T.X("Paramètres"));
        b.CloseElement();
        b.AddContent(3190, ".");
        b.CloseElement();
        b.CloseElement();
        b.CloseElement();
    }

    /// <summary>
    /// Lists each policy document with its version and signed state; the sign link appears only
    /// when at least one document is unsigned.
    /// </summary>
    void RenduDocuments(RenderTreeBuilder b)
    {
        Ouvrir(b, 4000, "section", "cadre");
        Texte(b, 4010, "h2", T.X("Mes documents signés"), "titre");
        Ouvrir(b, 4020, "ul", "liste");
        foreach (var document in _documents)
        {
            Ouvrir(b, 4030, "li");
            Ouvrir(b, 4040, "span", "liste-corps");
            Texte(b, 4050, "strong", document.Titre);
            b.AddContent(4060, " ");
            Ouvrir(b, 4070, "span", "sous-texte");
            b.AddMarkupContent(4073, "· ");
            b.AddContent(4074, T.F("version {0}", document.Version));
            b.AddContent(4075, document.EnVigueurLe is { } vigueur
                ? ", " + T.F("en vigueur depuis le {0}", vigueur.ToLocalTime().ToString("d MMMM yyyy")) : "");
            b.CloseElement();
            b.CloseElement();
            // Green for signed and the "sang" class for unsigned documents.
            Texte(b, 4080, "span", document.Signe ? T.X("Signé") : T.X("À signer"),
                "etiquette " + (document.Signe ? "vert" : "sang"));
            b.CloseElement();
        }
        b.CloseElement();
        // With an empty document list, Any is false and no link is rendered.
        if (_documents.Any(d => !d.Signe))
        {
            Ouvrir(b, 4090, "div", "ligne-actions");
            b.AddAttribute(4093, "style", "margin-top: 14px");
            Ouvrir(b, 4100, "a", "bouton");
            b.AddAttribute(4103, "href", "lois");
            Cire(b, 4110, "plume");
            b.AddContent(4120, T.X("Lire et signer"));
            b.CloseElement();
            b.CloseElement();
        }
        b.CloseElement();
    }

    /// <summary>
    /// Family panel: a null _famille shows a placeholder, and otherwise members are listed with one
    /// of three request states.
    /// </summary>
    void RenduFamille(RenderTreeBuilder b)
    {
        Ouvrir(b, 5000, "section", "cadre");
        Texte(b, 5010, "h2", T.X("Ma famille à cette adresse"), "titre");
        Ouvrir(b, 5020, "p");
        b.AddContent(5023, T.X("Les comptes d'une même maison (frères, sœurs, parents) jouent souvent sur le même ordinateur ou le même réseau."));
        b.AddMarkupContent(5024, " ");
        b.AddContent(5025, T.X("Déclarés ici, ils ne sont pas pris pour des comptes partagés."));
        b.CloseElement();
        if (_famille is null)
        {
            Texte(b, 5030, "p", T.X("Ta famille s'affichera ici dès que le serveur l'aura en ligne."), "vide");
        }
        else
        {
            // Example: two members on a limit of four reads "2 compte(s) sur 4 place(s).".
            Texte(b, 5040, "p", T.F("{0} compte(s) sur {1} place(s).", _famille.Membres.Count, _famille.Maximum));
            Ouvrir(b, 5050, "ul", "liste");
            foreach (var membre in _famille.Membres)
            {
                Ouvrir(b, 5060, "li");
                Ouvrir(b, 5070, "span", "portrait");
                Ouvrir(b, 5080, "span", "portrait-medaillon");
                b.OpenComponent<Avatar>(5083);
                b.AddComponentParameter(5084, "Url", membre.Avatar);
                b.AddComponentParameter(5085, "Nom", membre.Nom);
                b.CloseComponent();
                b.CloseElement();
                Ouvrir(b, 5090, "span", "portrait-texte");
                Ouvrir(b, 5100, "a", "portrait-nom");
                b.AddAttribute(5103, "href", "joueurs/" + membre.NomUtilisateur);
                b.AddContent(5104, membre.Nom);
                b.CloseElement();
                Ouvrir(b, 5110, "span", "portrait-details");
                b.AddContent(5113, membre.Riot?.RiotId ?? T.X("Riot non lié"));
                // Marks the signed-in user's own entry by matching ids.
                b.AddContent(5114, membre.Id == Moi?.Id ? T.X(" · toi") : "");
                b.CloseElement();
                b.CloseElement();
                b.CloseElement();
                b.CloseElement();
            }
            b.CloseElement();

            // A pending request hides both the toggle button and the form.
            if (_famille.DemandeEnCours)
            {
                Texte(b, 5120, "p", T.X("Ta demande de place est entre les mains des administrateurs."), "bandeau info");
            }
            else if (!_demandeOuverte)
            {
                Ouvrir(b, 5130, "div", "ligne-actions");
                Ouvrir(b, 5140, "button", "bouton-plume");
                b.AddAttribute(5143, "type", "button");
                b.AddAttribute(5144, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => _demandeOuverte = true));
                b.AddContent(5145, T.X("Besoin de plus de place pour ma famille ? Dites-nous pourquoi"));
                b.CloseElement();
                b.CloseElement();
            }
            else
            {
                Formulaire(b, 5150, DemanderPlace);
                Ouvrir(b, 5160, "label", Champ("raison"));
                Texte(b, 5170, "span", T.X("Pourquoi as-tu besoin de plus de place ?"));
                Ouvrir(b, 5180, "textarea");
                b.AddAttribute(5183, "rows", "4");
                b.AddAttribute(5184, "maxlength", "1000");
                b.AddAttribute(5185, "placeholder", T.X("Qui sont les autres membres de ta famille qui jouent ?"));
                // Bound on oninput rather than onchange so the character counter below updates
                // with each keystroke.
                Lier(b, 5186, _raisonFamille, v => _raisonFamille = v, "oninput");
                b.CloseElement();
                Ouvrir(b, 5190, "small");
                b.AddContent(5193, T.X("Le texte va aux administrateurs."));
                b.AddContent(5194, " ");
                // Counts trimmed characters: "  abc  " counts 3.
                b.AddContent(5195, T.F("{0} caractères (20 au moins)", _raisonFamille.Trim().Length));
                b.AddContent(5196, ".");
                b.CloseElement();
                b.CloseElement();
                Ouvrir(b, 5200, "div", "ligne-actions");
                Ouvrir(b, 5210, "button", "bouton");
                b.AddAttribute(5213, "type", "submit");
                // Submit stays disabled while busy or while the trimmed reason is shorter than 20
                // characters.
                b.AddAttribute(5214, "disabled", Occupe || _raisonFamille.Trim().Length < 20);
                Cire(b, 5220, "lettre");
                b.AddContent(5230, T.X("Envoyer"));
                b.CloseElement();
                Ouvrir(b, 5240, "button", "bouton-plume");
                b.AddAttribute(5243, "type", "button");
                b.AddAttribute(5244, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => _demandeOuverte = false));
                b.AddContent(5245, T.X("Annuler"));
                b.CloseElement();
                b.CloseElement();
                b.CloseElement();
            }
        }
        // The shared postscript text is passed through the translator like the other labels.
        Texte(b, 5250, "p", T.X(Textes.PostScriptum), "post-scriptum");
        b.CloseElement();
    }

    /// <summary>
    /// Shows the invitation opt-out checkbox when the setting loaded, or a retry message when it is
    /// null.
    /// </summary>
    void RenduConfidentialite(RenderTreeBuilder b)
    {
        Ouvrir(b, 6000, "section", "cadre");
        Texte(b, 6010, "h2", T.X("Confidentialité"), "titre");
        if (_confidentialite is { } confidentialite)
        {
            Ouvrir(b, 6020, "label", "case");
            Ouvrir(b, 6030, "input");
            b.AddAttribute(6033, "type", "checkbox");
            // The checked state comes from the last server reply, not from the DOM.
            b.AddAttribute(6034, "checked", confidentialite.NePasMInviter);
            b.AddAttribute(6035, "disabled", Occupe);
            // Takes ChangeEventArgs rather than a bool binder, because ChangerInvitations reads
            // e.Value itself.
            b.AddAttribute(6036, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, ChangerInvitations));
            b.CloseElement();
            b.AddMarkupContent(6039, " ");
            b.AddContent(6040, T.X("Ne pas m'inviter par le site"));
            b.CloseElement();
            Texte(b, 6050, "p", T.X("Coché, personne ne peut t'inviter dans un salon League of Legends depuis le site ou l'application (liste des joueurs du Québec, amis, lobby). Les membres de tes équipes, eux, peuvent toujours t'inviter. Tes amis peuvent encore t'inviter directement dans le client LoL."), "sous-texte");
        }
        else
        {
            Texte(b, 6060, "p", T.X("Le serveur n'a pas répondu pour ce réglage. Réessaie dans un instant."), "vide");
        }
        b.CloseElement();
    }

    /// <summary>
    /// Opens an element and reserves seq+1 for the class and seq+2 for the scope attribute; the
    /// caller must close it and start its own attributes at seq+3.
    /// </summary>
    static void Ouvrir(RenderTreeBuilder b, int seq, string balise, string? classe = null)
    {
        b.OpenElement(seq, balise);
        if (classe is not null) b.AddAttribute(seq + 1, "class", classe);
        b.AddAttribute(seq + 2, Portee);
    }

    /// <summary>
    /// Opens, fills with text at seq+3 and closes in one call; a null text renders no content.
    /// </summary>
    static void Texte(RenderTreeBuilder b, int seq, string balise, string? texte, string? classe = null)
    {
        Ouvrir(b, seq, balise, classe);
        b.AddContent(seq + 3, texte);
        b.CloseElement();
    }

    /// <summary>
    /// Wraps an icon component at size 24 in a span; it uses seq to seq+5, so callers space the
    /// next sequence by ten.
    /// </summary>
    static void Cire(RenderTreeBuilder b, int seq, string icone, string classe = "cire")
    {
        Ouvrir(b, seq, "span", classe);
        b.OpenComponent<Icone>(seq + 3);
        b.AddComponentParameter(seq + 4, "Nom", icone);
        b.AddComponentParameter(seq + 5, "Taille", 24);
        b.CloseComponent();
        b.CloseElement();
    }

    /// <summary>
    /// Opens a form whose submit runs envoi with the browser's default submit prevented; the caller
    /// must close the form element.
    /// </summary>
    void Formulaire(RenderTreeBuilder b, int seq, Func<Task> envoi)
    {
        Ouvrir(b, seq, "form", "formulaire");
        b.AddAttribute(seq + 3, "onsubmit", EventCallback.Factory.Create<EventArgs>(this, envoi));
        b.AddEventPreventDefaultAttribute(seq + 4, "onsubmit", true);
    }

    /// <summary>
    /// Two-way binding for a string: it writes the formatted value, attaches a binder on the chosen
    /// event (onchange by default) and marks "value" as updated by that event.
    /// </summary>
    void Lier(RenderTreeBuilder b, int seq, string valeur, Action<string> ecrire, string evenement = "onchange")
    {
        // Uses seq and seq+1, so callers place it at least three past the element's own Ouvrir
        // sequence.
        b.AddAttribute(seq, "value", BindConverter.FormatValue(valeur));
        b.AddAttribute(seq + 1, evenement, EventCallback.Factory.CreateBinder(this, ecrire, valeur));
        b.SetUpdatesAttributeName("value");
    }

    /// <summary>
    /// Six-character numeric input bound to _code2fa; the enrolled and enrolling two-factor forms
    /// both use it, so they share one typed code.
    /// </summary>
    void ChampCode(RenderTreeBuilder b, int seq)
    {
        Ouvrir(b, seq, "input");
        b.AddAttribute(seq + 3, "inputmode", "numeric");
        b.AddAttribute(seq + 4, "maxlength", "6");
        Lier(b, seq + 5, _code2fa, v => _code2fa = v);
        b.CloseElement();
    }
}
