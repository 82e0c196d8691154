/*
 * Code-behind for the /soutenir page: it loads the support page and the first page of the donation
 * registry from Api, lets the user give to an organization or to bursaries, and lets them apply
 * for a job. ChargerAsync overrides the base load step, and a "bientot" error code turns a section
 * into an empty state instead of an error. A donation runs through Agir, then either thanks the
 * user or opens a checkout URL that must be HTTPS on checkout.stripe.com. The page subscribes to
 * Site.AccueilAffiche on init, unsubscribes in Dispose, and reloads whenever that event fires.
 */
using garnevan.sydario.com.Services;
using garnevan.sydario.com.Services.Api;
using Microsoft.AspNetCore.Components;

namespace garnevan.sydario.com.Components.Pages;

/// <summary>
/// /soutenir — dons, bourses, commandites, registre des dons, emplois.
/// </summary>
[Microsoft.AspNetCore.Components.Route("/soutenir")]
public partial class Soutenir : Grimoire.PageGrimoire
{
    private bool _en;

    [Inject] private NavigationSite Site { get; set; } = null!;

    private string _onglet = "emplois";
    private string _poste = "";
    private string _plateforme = "";
    private string _lienChaine = "";
    private string _message = "";
    private bool _fr = true;
    private PageSoutenir? _page;
    private RegistreDons? _registre;
    private bool _registreBientot;
    private int _donDollars = 20;
    private int _donSemaines = 4;
    private string _donNom = "";
    private string _donSorte = "personne";
    private string _donMode = "semaine";
    private string _donMessage = "";
    private readonly HashSet<string> _donCups = new();
    private bool _donAnonyme;

    /// <summary>
    /// Preset amounts in cents, so 500 is shown as 5 $ by Argent.
    /// </summary>
    private static readonly int[] Montants = [500, 1000, 2500, 5000]; // en cents

    private static IReadOnlyList<(string Cle, string Nom)> Onglets =>
    [
        ("dons", T.X("Dons aux organismes")),
        ("bourses", T.X("Donner aux bourses")),
        ("registre", T.X("Registre des dons")),
        ("commanditaires", T.X("Nos commanditaires")),
        ("emplois", T.X("Emplois"))
    ];

    protected override void OnInitialized()
    {
        Site.AccueilAffiche += SurRetourSite;
        base.OnInitialized();
    }

    protected override async Task ChargerAsync()
    {
        // Only the "bientot" code is caught here; any other ApiErreur propagates.
        try { _page = await Api.SoutenirAsync(); }
        catch (ApiErreur e) when (e.Code == "bientot") { _page = null; }

        // _registreBientot separates "not open yet" from a registry that is simply absent, and is
        // reset after a successful load.
        try { _registre = await Api.RegistreDonsAsync(1); _registreBientot = false; }
        catch (ApiErreur e) when (e.Code == "bientot") { _registre = null; _registreBientot = true; }

        // A name the user has already typed survives reloads; Moi.Nom only fills an empty field.
        _donNom = _donNom.Length > 0 ? _donNom : Moi?.Nom ?? "";
    }

    private async Task DonnerBourses()
    {
        // Tax receipts depend on the region, so the check runs before any API call.
        if (string.IsNullOrEmpty(Moi?.RegionFiscale))
        {
            Erreur = T.X("Indique d'abord où tu habites (les reçus en dépendent) : Les sceaux → Identité → Région.");
            return;
        }
        // The form holds whole dollars: 20 becomes 2000 cents.
        int cents = _donDollars * 100;
        var mode = _donMode;
        // Weeks are sent only in "divise" mode and clamped to 2..13, so 20 becomes 13 and 1
        // becomes 2.
        int? semaines = _donMode == "divise" ? Math.Clamp(_donSemaines, 2, 13) : null;
        // An empty selection is sent as null, not as an empty list.
        var cups = _donCups.Count > 0 ? _donCups.ToList() : null;
        // Anonymous donors send an empty name with masque set to true.
        var nom = _donAnonyme ? "" : _donNom.Trim();
        var sorte = _donSorte;
        var masque = _donAnonyme;
        var msg = string.IsNullOrWhiteSpace(_donMessage) ? null : _donMessage.Trim();

        ResultatAchat? r = null;
        // r is assigned inside the delegate given to Agir, and a false result returns before r is
        // read.
        if (!await Agir(async () => r = await Api.DonnerBoursesAsync(
            new NouveauDon(cents, mode, semaines, cups, nom, sorte, masque, msg)), null)) return;
        // The host must equal checkout.stripe.com exactly, so any other host or a plain-HTTP URL
        // is logged and refused.
        if (r!.Statut == "paye")
            Info = T.X("Merci pour ton don !");
        else if (Uri.TryCreate(r.Url, UriKind.Absolute, out var url)
                 && url.Scheme == Uri.UriSchemeHttps && url.Host == "checkout.stripe.com")
        {
            Info = T.X("Le paiement s'ouvre (connecté au site, puis Stripe). Reviens à l'accueil une fois payé : tout sera relu.");
            await Site.OuvrirPuisAsync("/dons", url);
        }
        else
        {
            Journal.Noter(new InvalidOperationException("Adresse de paiement refusée (pas checkout.stripe.com)."), "Soutenir");
            Erreur = T.X("Le paiement n'a pas pu s'ouvrir en toute sécurité. Réessaie plus tard ou écris au support.");
        }
    }

    /// <summary>
    /// Any unknown kind is shown as "personne".
    /// </summary>
    private static string NomSorte(string s) => s switch
    {
        "entreprise" => T.X("entreprise"),
        "organisation" => T.X("organisation"),
        _ => T.X("personne"),
    };

    private void SurRetourSite()
    {
        // InvokeAsync runs the reload on the component's dispatcher, and the returned task is
        // deliberately discarded.
        _ = InvokeAsync(async () => { await RechargerAsync(); StateHasChanged(); });
    }

    private async Task Donner(Organisme o, int cents)
    {
        if (string.IsNullOrEmpty(Moi?.RegionFiscale))
        {
            Erreur = T.X("Indique d'abord où tu habites (les reçus en dépendent) : Les sceaux → Identité → Région.");
            return;
        }
        ResultatAchat? r = null;
        if (!await Agir(async () => r = await Api.DonOrganismeAsync(o.Id, cents), null)) return;
        if (r!.Statut == "paye")
            Info = T.X("Merci pour ton don !");
        else if (Uri.TryCreate(r.Url, UriKind.Absolute, out var url)
                 && url.Scheme == Uri.UriSchemeHttps && url.Host == "checkout.stripe.com")
        {
            Info = T.X("Le paiement s'ouvre (connecté au site, puis Stripe). Reviens à l'accueil une fois payé : tout sera relu.");
            await Site.OuvrirPuisAsync("/soutenir", url);
        }
        else
        {
            Journal.Noter(new InvalidOperationException("Adresse de paiement refusée (pas checkout.stripe.com)."), "Soutenir");
            Erreur = T.X("Le paiement n'a pas pu s'ouvrir en toute sécurité. Réessaie plus tard ou écris au support.");
        }
    }

    private async Task Postuler()
    {
        // Both boxes can be unchecked, which sends an empty language list.
        var langues = new List<string>();
        if (_fr) langues.Add("fr");
        if (_en) langues.Add("en");
        // An empty platform and a blank link are sent as null, and the message is always trimmed.
        var formulaire = new CandidatureEmploi(_poste, langues,
            _plateforme.Length > 0 ? _plateforme : null,
            string.IsNullOrWhiteSpace(_lienChaine) ? null : _lienChaine.Trim(),
            _message.Trim());
        if (!await Agir(() => Api.PostulerAsync(formulaire), T.X("Inscription envoyée ! On te répond sur Discord ou par courriel.")))
            return;
        // Only the post, link and message are cleared, so the platform and language choices stay
        // for the next application.
        _poste = "";
        _lienChaine = "";
        _message = "";
        await RechargerAsync();
    }

    private static string Argent(int cents)
    {
        // Decimal division keeps the cents: 2550 becomes 25.50 with N2, while 2000 formats as 20
        // with N0.
        var montant = cents / 100m;
        return montant.ToString(cents % 100 == 0 ? "N0" : "N2") + " $";
    }

    /// <summary>
    /// Unknown keys are shown as they are.
    /// </summary>
    private static string NomPlateforme(string p) => p switch
    {
        "twitch" => "Twitch",
        "kick" => "Kick",
        "facebook" => "Facebook",
        "youtube" => "YouTube",
        "site" => T.X("La plateforme du site"),
        _ => p,
    };

    private static string NomLangue(string l) => l switch
    {
        "fr" => T.X("Français"),
        "en" => T.X("Anglais"),
        _ => l,
    };

    private static string NomStatut(string s) => s switch
    {
        "attente" => T.X("en attente"),
        "accepte" => T.X("acceptée"),
        "refuse" => T.X("refusée"),
        _ => s,
    };

    public override void Dispose()
    {
        // This unsubscribes so the page stops reloading after disposal and Site no longer
        // references it.
        Site.AccueilAffiche -= SurRetourSite;
        base.Dispose();
    }
}
