/*
 * Renders the tournament-creation form by hand with a RenderTreeBuilder and submits it for one
 * organisation. ChargerAsync resolves the organisation from the ?org= query or the one the user
 * leads, loads the template set and the scoring models, then moves every default field value onto
 * an option the templates offer. Each input's binder writes straight into a private field, and
 * Creer reads those fields back, drops the conditional ones outside the "mesure" modes and
 * converts dollars to cents. It then posts the result and either returns to "ordre" or opens a
 * payment link. Choosing IRONMAN leaves for another page, carrying the answers already given.
 */
using System.Globalization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using garnevan.sydario.com.Components.Grimoire;
using garnevan.sydario.com.Components.Ornements;
using garnevan.sydario.com.Services;
using garnevan.sydario.com.Services.Api;

namespace garnevan.sydario.com.Components.Pages;

/// <summary>
/// The optional ?org=ID query on this route picks the organisation; ChargerAsync reads it.
/// </summary>
[Route("/tournois/nouveau")]
public class TournoiNouveau : PageGrimoire
{
    /// <summary>
    /// Used only after a paid creation, to open the payment link and then move to a follow-up page.
    /// </summary>
    [Inject] private NavigationSite Site { get; set; } = null!;

    /// <summary>
    /// Stays null until ChargerAsync has run; BuildRenderTree draws no form while it is null.
    /// </summary>
    private GabaritsTournoi? _g;
    // L'organisation demandée dans le lien (?org=ID), sinon celle dont
    // l'utilisateur est propriétaire.
    private OrganisationResume? _ordre;
    /// <summary>
    /// Stays 0 when no organisation could be resolved; Creer refuses to submit in that case.
    /// </summary>
    private long _orgId;
    private string _nom = "";
    private string _description = "";
    /// <summary>
    /// Defaults that ChargerAsync replaces with the first key of the matching template dictionary
    /// when the template does not offer them.
    /// </summary>
    private string _regles = "rapide";
    private string _inscription = "ouvert";
    /// <summary>
    /// Seven days after today's midnight, at 19:00 local time; for example, from a Monday this
    /// gives the next Monday at 19:00.
    /// </summary>
    private DateTime _debut = DateTime.Today.AddDays(7).AddHours(19);
    /// <summary>
    /// Replaced in ChargerAsync by the first offered size when 8 is not in the template's Tailles.
    /// </summary>
    private int _places = 8;
    /// <summary>
    /// Entry fee in tokens, sent only in the "mesure" registration mode; the input steps by 50 up
    /// to the template's DroitMax.
    /// </summary>
    private int _droit;
    /// <summary>
    /// _type, _format and _camera are sent only when the rules are "mesure"; otherwise Creer passes
    /// null.
    /// </summary>
    private string _type = "simple";
    private string _format = "bo1";
    private string _camera = "optionnelle";
    /// <summary>
    /// _portee, _region, _palierMin and _palierMax are sent only when the registration mode is
    /// "mesure".
    /// </summary>
    private string _portee = "tous";
    private string _region = "";
    private string _palierMin = "IRON";
    private string _palierMax = "CHALLENGER";
    /// <summary>
    /// If the template's team sizes do not include 5, ChargerAsync takes the last one offered.
    /// </summary>
    private int _tailleEquipe = 5;
    private string _carte = "faille";
    /// <summary>
    /// Ordered from lowest to highest tier; it feeds both the minimum and the maximum rank
    /// dropdowns.
    /// </summary>
    private static readonly string[] Paliers =
        ["IRON", "BRONZE", "SILVER", "GOLD", "PLATINUM", "EMERALD", "DIAMOND", "MASTER", "GRANDMASTER", "CHALLENGER"];
    // Le format des séries affiché quand le gabarit ne l'impose pas ; vide =
    // celui du gabarit.
    private string _formatChoisi = "";
    /// <summary>
    /// Left empty when the API call fails, which hides the whole scoring section.
    /// </summary>
    private IReadOnlyList<ModelePointage> _modeles = Array.Empty<ModelePointage>();
    // La sorte : un tournoi normal ou un IRONMAN, un onglet à part.
    private static IReadOnlyList<(string Cle, string Nom)> Sortes =>
        [("tournoi", T.X("Tournoi")), ("ironman", T.X("IRONMAN"))];

    /// <summary>
    /// A null value falls back to "tournoi", which ChoisirSorte ignores.
    /// </summary>
    private void SorteChangee(ChangeEventArgs e) =>
        ChoisirSorte(e.Value?.ToString() ?? "tournoi");

    // L'IRONMAN est un onglet à part : on y passe avec les réponses faites.
    private void ChoisirSorte(string sorte)
    {
        // Any key other than "ironman" keeps the user on this page with nothing changed.
        if (sorte != "ironman") return;
        // With team sizes offered, a size of 5 gives "5v5"; a game with no team-size choice always
        // gives "1v1".
        var format = _g?.TaillesEquipe is { Count: > 0 }
            ? $"{_tailleEquipe}v{_tailleEquipe}" : "1v1";
        // Any map key containing "aram" or "abime", in any case, is sent as "aram"; every other
        // key is sent as "faille".
        var carte = _carte.Contains("aram", StringComparison.OrdinalIgnoreCase)
            || _carte.Contains("abime", StringComparison.OrdinalIgnoreCase)
                ? "aram" : "faille";
        // Only the name and the start date come from user input, so only they are escaped. The
        // format and map values are built from fixed pieces. Passing false as forceLoad keeps the
        // navigation inside the app.
        Nav.NavigateTo("ironman?onglet=creer&nom=" + Uri.EscapeDataString(_nom.Trim())
            + "&debut=" + Uri.EscapeDataString(_debut.ToString("yyyy-MM-ddTHH:mm"))
            + "&format=" + format + "&carte=" + carte, false);
    }
    /// <summary>
    /// Empty means no scoring model is sent; ChargerAsync picks the first model offered.
    /// </summary>
    private string _modele = "";
    // Les réglages d'un modèle sur mesure, du formulaire Pointage.
    private readonly ReglesSaisies _perso = new();
    private sealed class ReglesSaisies
    {
        public int Victoire { get; set; } = 3;
        public int Defaite { get; set; }
        public int Participation { get; set; } = 1;
        public int Titre { get; set; } = 10;
        /// <summary>
        /// 0 means no cap; Creer sends null instead of 0.
        /// </summary>
        public int Plafond { get; set; }
        public string File { get; set; } = "meilleur";
    }
    /// <summary>
    /// Either "hasard" or "points", the two options of the pairing dropdown.
    /// </summary>
    private string _appariement = "hasard";
    /// <summary>
    /// Percentages for the prize pool. Third and fourth place each get _p34, so the defaults total
    /// 60 + 25 + 2 × 7.5 = 100.
    /// </summary>
    private double _p1 = 60, _p2 = 25, _p34 = 7.5;
    /// <summary>
    /// Dollars; nullable so the field can stay empty. It is sent in cents, and only for the "fixe"
    /// and "rang" schemes.
    /// </summary>
    private decimal? _droitArgent;
    private string _bareme = "aucun";
    private static IReadOnlyList<(string Cle, string Nom)> Baremes =>
        [("aucun", T.X("Gratuit")), ("fixe", T.X("Prix fixe")),
         ("rang", T.X("Échelle BRIBERIX selon le rang")), ("paliers", T.X("Un prix par palier"))];
    /// <summary>
    /// Prize amounts in dollars for first, second, and third and fourth place each.
    /// </summary>
    private decimal? _prix1, _prix2, _prix34;
    /// <summary>
    /// Four fixed brackets that cover all ten tiers in order; GRANDMASTER falls inside
    /// MASTER–CHALLENGER and BRONZE inside IRON–SILVER.
    /// </summary>
    private readonly List<PalierSaisi> _paliers =
    [
        new("IRON", "SILVER"), new("GOLD", "PLATINUM"),
        new("EMERALD", "DIAMOND"), new("MASTER", "CHALLENGER"),
    ];
    /// <summary>
    /// Currency formatting with the culture exposed as T.Culture, used for totals and the
    /// rank-scale range.
    /// </summary>
    private static string Dollars(decimal d) => d.ToString("C", T.Culture);
    /// <summary>
    /// Math.Round on a decimal rounds half to even by default: 12.345 $ becomes 1234.5, which
    /// rounds to 1234 cents.
    /// </summary>
    private static int Cents(decimal d) => (int)Math.Round(d * 100);
    /// <summary>
    /// Third and fourth place each receive _prix34, so it counts twice: 100 + 50 + 2 × 25 = 200.
    /// </summary>
    private decimal TotalPrix => (_prix1 ?? 0) + (_prix2 ?? 0) + 2 * (_prix34 ?? 0);

    // Un montant précisé ne rentre pas dans la limite : pas d'envoi.
    private bool MontantsInvalides => _bareme switch
    {
        "fixe" or "rang" => _droitArgent is not (>= 1 and <= 500),
        "paliers" => _paliers.Any(p => p.Montant is not (>= 1 and <= 500)),
        _ => false,
    };

    // Le barème tel que l'API l'attend (montants en cents).
    private BaremeArgent? Bareme() => _bareme switch
    {
        "fixe" or "rang" when _droitArgent is > 0 =>
            new BaremeArgent(_bareme, Cents(_droitArgent.Value)),
        "paliers" => new BaremeArgent("paliers", Paliers: _paliers
            .Select(p => new PalierPrix(p.De, p.A, Cents(p.Montant ?? 0))).ToList()),
        _ => null,
    };

    // Les prix en argent : seuls les rangs où il y a vraiment de l'argent.
    private IReadOnlyList<PrixPlace>? PrixArgent()
    {
        // No prize money at all sends null rather than an empty list.
        if (TotalPrix <= 0) return null;
        // With _prix1 = 100, _prix2 empty and _prix34 = 25, this gives places 1, 3 and 4 with
        // 10000, 2500 and 2500 cents; place 2 is dropped.
        return
        new[]
        {
            (1, _prix1), (2, _prix2), (3, _prix34), (4, _prix34),
        }.Where(x => x.Item2 is > 0)
         .Select(x => new PrixPlace(x.Item1, Cents(x.Item2!.Value)))
         .ToList();
    }

    // Une ligne du seau de paliers.
    private sealed class PalierSaisi(string de, string a)
    {
        public string De { get; } = de;
        public string A { get; } = a;
        /// <summary>
        /// Null until the user types an amount for this bracket.
        /// </summary>
        public decimal? Montant { get; set; }
    }
    /// <summary>
    /// Left blank, Creer sends null; otherwise it sends the trimmed text.
    /// </summary>
    private string _reglementTournoi = "";

    /// <summary>
    /// Order matters here: the organisation id must be known before the templates are requested.
    /// The templates must be loaded before the defaults can be moved onto offered options.
    /// </summary>
    protected override async Task ChargerAsync()
    {
        // Each membership carries the Organisation and a Chef flag, used below as the fallback
        // choice.
        var mes = await Api.MesOrganisationsAsync();
        // L'organisation de l'Ordre (lien ?org=ID), sinon celle dont on est
        // propriétaire.
        _orgId = long.TryParse(
            System.Web.HttpUtility.ParseQueryString(new Uri(Nav.Uri).Query)["org"],
            out var demandee) ? demandee
            : mes.FirstOrDefault(m => m.Chef)?.Organisation.Id ?? 0;
        // The organisation is taken from the user's own list when present, otherwise fetched by
        // id. With id 0 it stays null and the subtitle shows a generic wording.
        _ordre = mes.FirstOrDefault(m => m.Organisation.Id == _orgId)?.Organisation
                 ?? (_orgId > 0
                     ? (await Api.OrganisationAsync(_orgId.ToString())).Organisation
                     : null);

        // Passes null instead of 0 when no organisation was resolved.
        _g = await Api.GabaritsTournoiAsync(_orgId > 0 ? _orgId : null);

        // Les valeurs par défaut viennent du gabarit : elles suivent le jeu.
        if (_g.TaillesEquipe is { Count: > 0 } && !_g.TaillesEquipe.Contains(_tailleEquipe))
            _tailleEquipe = _g.TaillesEquipe[^1];
        // The map is checked only when the template lists maps; the first key in template order
        // becomes the default.
        if (_g.Cartes is { Count: > 0 } && !_g.Cartes.ContainsKey(_carte))
            _carte = _g.Cartes.Keys.First();
        // Rules and registration modes are checked unconditionally, and each falls back to its
        // template's first key.
        if (!_g.Regles.ContainsKey(_regles)) _regles = _g.Regles.Keys.First();
        if (!_g.Inscriptions.ContainsKey(_inscription))
            _inscription = _g.Inscriptions.Keys.First();
        // FirstOrDefault(8) keeps 8 when the template lists no sizes at all.
        if (!_g.Tailles.Contains(_places))
            _places = _g.Tailles.FirstOrDefault(8);
        // Only ApiErreur is caught. The page then works without a scoring model, and the scoring
        // section is not rendered.
        try { _modeles = await Api.ModelesPointageAsync(); }
        catch (ApiErreur) { _modeles = Array.Empty<ModelePointage>(); }
        // Keeps an earlier choice only if it is still offered; otherwise takes the first model's
        // key, or "" when there is none.
        if (_modele.Length == 0 || _modeles.All(m => m.Cle != _modele))
            _modele = _modeles.FirstOrDefault()?.Cle ?? "";
    }

    // "IRON" → "Fer".
    private static string Palier(string p) => p switch
    {
        "IRON" => T.X("Fer"), "BRONZE" => T.X("Bronze"), "SILVER" => T.X("Argent"),
        "GOLD" => T.X("Or"), "PLATINUM" => T.X("Platine"), "EMERALD" => T.X("Émeraude"),
        "DIAMOND" => T.X("Diamant"), "MASTER" => T.X("Maître"),
        "GRANDMASTER" => T.X("Grand maître"), "CHALLENGER" => T.X("Challenger"),
        _ => p ?? "—",
    };

    // Un repère visuel (jamais répété en chiffre) par type de tableau.
    private static string IconeRegle(string? type) => type switch
    {
        "simple" => "⚔", "double" => "⚔⚔", _ => "✎",
    };

    // Un repère visuel pour chaque genre d'inscription.
    private static string IconeInscription(InscriptionTournoi? i)
    {
        // The checks run in priority order, so a fee above 0 shows the trophy even for a Québec
        // region or an org-only scope.
        if (i is null) return "🌍";
        if (i is { Droit: > 0 }) return "🏆";
        if (i?.Region == "quebec") return "⚜";
        // The "org" scope wins over the rank guards. The guards run before the null arm, so a null
        // scope with PalierMax "GOLD" still shows the seedling.
        return i?.Portee switch
        {
            "org" => "🛡",
            _ when i?.PalierMax == "GOLD" => "🌱",
            _ when i?.PalierMin == "PLATINUM" => "💎",
            null => "✎",
            _ => "🌍",
        };
    }

    /// <summary>
    /// Builds the request from the bound fields, checks the money amounts, and posts through Agir.
    /// A null result means a free creation and a return to "ordre". A result means a payment link,
    /// which must pass PagesStripe.EstPaiement before it is opened.
    /// </summary>
    private async Task Creer()
    {
        // Without an organisation there is no id to post to, so this is checked before anything
        // else.
        if (_orgId == 0)
        {
            Erreur = T.X("Il faut être propriétaire d'une organisation (ou administrateur) pour créer un tournoi.");
            return;
        }
        // Les réglages avancés ne se prennent en compte que s'ils sont ouverts
        // (un formulaire caché n'est pas un choix) ; la taille d'équipe non plus
        // quand le jeu n'en a pas le choix ; la carte non plus quand il n'y en a
        // aucune.
        var mesure = _regles == "mesure";
        // The registration fields are sent only in the "mesure" registration mode. The series
        // format, when the rules are not "mesure", comes from the optional override, or null to
        // keep the template's.
        var paliers = _inscription == "mesure";
        // Same condition as the map dropdown in Formulaire, so the map is sent only when it could
        // be chosen.
        var carteChoisie = _g?.Cartes is { Count: > 0 };
        // Les champs conditionnels sont ramenés à null hors du mode « mesure ».
        var t = new NouveauTournoiOrg(
            _nom.Trim(),
            _description.Trim(),
            _debut.ToString("yyyy-MM-ddTHH:mm"),
            _places,
            _regles,
            _inscription,
            mesure ? _type : null,
            mesure ? _format : _formatChoisi.Length > 0 ? _formatChoisi : null,
            mesure ? _camera : null,
            paliers ? _portee : null,
            paliers ? _droit : null,
            paliers ? _region : null,
            paliers ? _palierMin : null,
            paliers ? _palierMax : null,
            null,
            _g?.TaillesEquipe is { Count: > 0 } ? _tailleEquipe : null,
            carteChoisie ? _carte : null,
            _modele.Length > 0 ? _modele : null,
            _modele == "libre"
                ? new ReglesPointage(_perso.Victoire, _perso.Defaite, _perso.Participation,
                    _perso.Titre, _perso.Plafond > 0 ? _perso.Plafond : null, File: _perso.File)
                : null,
            _appariement,
            new PartageCagnotte(_p1, _p2, _p34),
            _bareme is "fixe" or "rang" && _droitArgent is > 0
                ? Cents(_droitArgent.Value) : null,
            string.IsNullOrWhiteSpace(_reglementTournoi) ? null : _reglementTournoi.Trim(),
            Bareme(), PrixArgent());
        // The request is built before this check but is never sent when any money amount is out of
        // range.
        if (MontantsInvalides)
        {
            Erreur = T.X("Le droit d'inscription va de 1 $ à 500 $.");
            return;
        }
        // L'argent passe par Stripe : l'API renvoie alors une adresse de
        // paiement qu'on ouvre dans un onglet (connecté au site, puis Stripe).
        ResultatAchat? paiement = null;
        // paiement is set inside the closure. When Agir reports failure, the method stops and
        // leaves the page as it is.
        if (!await Agir(async () => paiement = await Api.CreerTournoiOrgAsync(_orgId, t), null))
            return;
        if (paiement is null)
        {
            // A null result means no payment is needed; the tournament already exists.
            Info = T.F("Le tournoi « {0} » est créé.", t.Nom);
            Nav.NavigateTo("ordre", false);
        }
        else
        {
            // The link must parse as an absolute URI and pass EstPaiement; otherwise it is logged
            // and never opened.
            if (Uri.TryCreate(paiement.Url, UriKind.Absolute, out var lien) && PagesStripe.EstPaiement(lien))
            {
                Info = T.X("Le paiement s'ouvre (connecté au site, puis Stripe). Reviens dans L'Ordre une fois payé.");
                // A numeric PaiementId gives "/tournoi/{id}" as the follow-up page; anything else
                // gives the organisations tab of the dashboard.
                await Site.OuvrirPuisAsync(long.TryParse(paiement.PaiementId, out var id) ? $"/tournoi/{id}" : "/tableau?tab=organisations", lien);
            }
            else { Journal.Noter(new InvalidOperationException("Adresse de paiement refusée (pas checkout.stripe.com)."), "Création d'un tournoi"); Erreur = T.X("Le paiement n'a pas pu s'ouvrir en toute sécurité. Réessaie plus tard ou écris au support."); }
        }
    }

    /// <summary>
    /// Sequence numbers are fixed constants per call site. Variable parts are wrapped in regions so
    /// their inner numbering can restart at 0 without clashing.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder b)
    {
        b.OpenComponent<PageTitle>(0);
        // The title fragment gets its own builder, so its content uses that builder's sequence 2.
        b.AddAttribute(1, "ChildContent", (RenderFragment)(titre => titre.AddContent(2, T.X("Créer un tournoi"))));
        b.CloseComponent();
        b.OpenElement(3, "div");
        b.AddAttribute(4, "class", "ecran");
        b.OpenComponent<EnTete>(5);
        b.AddComponentParameter(6, "Rubrique", "Certamen novum");
        b.AddComponentParameter(7, "Titre", T.X("Créer un tournoi"));
        b.AddComponentParameter(8, "SousTitre", T.F("Pour {0}. Choisis les règles et qui peut s'inscrire : chaque carte dit pourquoi la choisir.",
            _ordre?.Nom ?? T.X("ton organisation")));
        b.CloseComponent();
        b.OpenComponent<Bandeau>(9);
        b.AddComponentParameter(10, "Erreur", Erreur);
        b.AddComponentParameter(11, "Info", Info);
        b.CloseComponent();
        b.OpenComponent<Onglets>(12);
        // The tab stays on "tournoi"; picking the other tab calls ChoisirSorte, which leaves the
        // page.
        b.AddComponentParameter(13, "Choix", Sortes);
        b.AddComponentParameter(14, "Actif", "tournoi");
        b.AddComponentParameter(15, "ActifChanged", EventCallback.Factory.Create<string>(this, ChoisirSorte));
        b.CloseComponent();
        // While loading, only the spinner shows. If loading ended with no template set, no form is
        // drawn.
        if (Charge)
        {
            b.OpenComponent<Chargement>(16);
            b.CloseComponent();
        }
        else if (_g is not null)
        {
            // The region lets Formulaire number its own sequence from 0.
            b.OpenRegion(17);
            Formulaire(b, _g);
            b.CloseRegion();
        }
        b.CloseElement();
    }

    /// <summary>
    /// Every section writes into the page's fields through the helper methods. Submitting calls
    /// Creer, and preventDefault stops the browser from posting the form itself.
    /// </summary>
    private void Formulaire(RenderTreeBuilder b, GabaritsTournoi g)
    {
        b.OpenElement(0, "form");
        b.AddAttribute(1, "class", "formulaire");
        b.AddAttribute(2, "onsubmit", EventCallback.Factory.Create<EventArgs>(this, Creer));
        b.AddEventPreventDefaultAttribute(3, "onsubmit", true);

        // Le tournoi : nom, début, taille, format.
        b.OpenElement(4, "section");
        b.AddAttribute(5, "class", "cadre");
        TitreSection(b, 6, T.X("Le tournoi"));
        b.OpenElement(7, "div");
        b.AddAttribute(8, "class", "grille-2");
        // The closure runs inside Etiquette's inner region, which is why its sequence starts at 0.
        Etiquette(b, 9, Champ("nom"), T.X("Nom"), () =>
            Texte(b, 0, "input", _nom, v => _nom = v, "80", T.X("Ex. : Tournoi d'automne de SydaRio")));
        Etiquette(b, 10, Champ("debut"), T.X("Début (heure de Montréal)"), () =>
        {
            b.OpenElement(0, "input");
            b.AddAttribute(1, "type", "datetime-local");
            // This pattern matches the datetime-local value, and the invariant culture makes the
            // read and the write independent of the server locale.
            b.AddAttribute(2, "value", BindConverter.FormatValue(_debut, "yyyy-MM-ddTHH:mm:ss", CultureInfo.InvariantCulture));
            b.AddAttribute(3, "onchange", EventCallback.Factory.CreateBinder(this, v => _debut = v, _debut, "yyyy-MM-ddTHH:mm:ss", CultureInfo.InvariantCulture));
            // Tells the renderer that the onchange binding updates "value", so the field keeps the
            // user's edit between renders.
            b.SetUpdatesAttributeName("value");
            b.CloseElement();
        });
        Etiquette(b, 11, Champ("places"), T.X("Nombre d'équipes"), () =>
            Liste(b, 0, _places, v => _places = v, g.Tailles.Select(n => ((object)n, T.F("{0} équipes", n)))));
        // Shown under the same condition Creer uses to send the team size.
        if (g.TaillesEquipe is { Count: > 0 } tailles)
            Etiquette(b, 12, Champ("tailleEquipe"), T.X("Joueurs par équipe"), () =>
                Liste(b, 0, _tailleEquipe, v => _tailleEquipe = v, tailles.Select(n => ((object)n, $"{n} contre {n} ({n}v{n})"))));
        if (g.Cartes is { Count: > 0 } cartes)
            Etiquette(b, 13, Champ("carte"), T.X("Carte"), () =>
                Liste(b, 0, _carte, v => _carte = v, Options(cartes)));
        // The "" option means keep the format of the current rules. Its label shows that format's
        // name, or "au choix" when the rules have none.
        Etiquette(b, 14, Champ("format"), T.X("Format des séries"), () =>
            Liste(b, 0, _formatChoisi, v => _formatChoisi = v, Options(g.Formats).Prepend(((object)"",
                T.F("Celui des règles ({0})", g.Formats.GetValueOrDefault(g.Regles.GetValueOrDefault(_regles)?.Format ?? "", T.X("au choix")))))));
        b.CloseElement();
        Etiquette(b, 15, Champ("description"), T.X("Description (facultatif)"), () =>
            Texte(b, 0, "textarea", _description, v => _description = v, "1000",
                T.X("Ce qui rend ton tournoi spécial, le prix, le diffuseur…"), "3"));
        b.CloseElement();

        // Les règles : une carte par gabarit, et les réglages sur mesure.
        b.OpenElement(16, "section");
        b.AddAttribute(17, "class", "cadre");
        TitreSection(b, 18, T.X("Les règles"));
        // The select always shows "tournoi"; choosing "ironman" goes through SorteChangee and
        // leaves the page, like the tabs at the top.
        Etiquette(b, 19, "champ", T.X("Ironman ou match normal"), () =>
        {
            b.OpenElement(0, "select");
            b.AddAttribute(1, "value", "tournoi");
            b.AddAttribute(2, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, SorteChangee));
            b.OpenElement(3, "option");
            b.AddAttribute(4, "value", "tournoi");
            b.AddContent(5, T.X("Match normal"));
            b.CloseElement();
            b.OpenElement(6, "option");
            b.AddAttribute(7, "value", "ironman");
            b.AddContent(8, T.X("Ironman"));
            b.CloseElement();
            b.CloseElement();
        });
        b.OpenElement(20, "div");
        b.AddAttribute(21, "class", "cartes-gabarits");
        // One card per rules entry, in template order; each card's callback captures its own key.
        // The facts line is drawn only when the entry has a Type.
        foreach (var (cle, r) in g.Regles)
            CarteChoix(b, 22, "regles", _regles == cle, () => _regles = cle, IconeRegle(r.Type), r.Nom, r.Pourquoi,
                r.Type is null ? null : f =>
                {
                    f.AddContent(0, g.Types.GetValueOrDefault(r.Type, r.Type));
                    f.AddContent(1, " · ");
                    f.AddContent(2, g.Formats.GetValueOrDefault(r.Format ?? "", r.Format));
                    f.AddContent(3, " · ");
                    f.AddContent(4, r.Camera == "obligatoire" ? T.X("caméra obligatoire") : T.X("caméra optionnelle"));
                });
        b.CloseElement();
        // The custom fields appear only for "mesure", the same condition under which Creer sends
        // them.
        if (_regles == "mesure")
        {
            b.OpenElement(23, "div");
            b.AddAttribute(24, "class", "grille-2 sur-mesure");
            Etiquette(b, 25, "champ", T.X("Type de tableau"), () => Liste(b, 0, _type, v => _type = v, Options(g.Types)));
            Etiquette(b, 26, "champ", T.X("Format des séries"), () => Liste(b, 0, _format, v => _format = v, Options(g.Formats)));
            Etiquette(b, 27, "champ", T.X("Caméra"), () => Liste(b, 0, _camera, v => _camera = v, Options(g.Cameras)));
            b.CloseElement();
        }
        b.CloseElement();

        // Le pointage : les modèles offerts, et le modèle libre.
        if (_modeles.Count > 0)
        {
            // Drawn only when at least one scoring model was loaded.
            b.OpenElement(28, "section");
            b.AddAttribute(29, "class", "cadre");
            TitreSection(b, 30, T.X("Le pointage"));
            b.OpenElement(31, "div");
            b.AddAttribute(32, "class", "cartes-gabarits");
            foreach (var m in _modeles)
                CarteChoix(b, 33, "modele", _modele == m.Cle, () => _modele = m.Cle,
                    m.Cle == "libre" ? "✎" : "🏅", m.Nom, m.Description, null);
            b.CloseElement();
            // Fields for the free model; their values are sent only while "libre" is selected.
            if (_modele == "libre")
            {
                b.OpenElement(34, "div");
                b.AddAttribute(35, "class", "grille-2 sur-mesure");
                Etiquette(b, 36, "champ", T.X("Points par victoire"), () =>
                    Nombre(b, 0, _perso.Victoire, v => _perso.Victoire = v, "0", "100"));
                Etiquette(b, 37, "champ", T.X("Points par défaite"), () =>
                    Nombre(b, 0, _perso.Defaite, v => _perso.Defaite = v, "0", "100"));
                Etiquette(b, 38, "champ", T.X("Points de participation"), () =>
                    Nombre(b, 0, _perso.Participation, v => _perso.Participation = v, "0", "100"));
                Etiquette(b, 39, "champ", T.X("Bonus du titre"), () =>
                    Nombre(b, 0, _perso.Titre, v => _perso.Titre = v, "0", "500"));
                Etiquette(b, 40, "champ", T.X("Plafond d'équipe (points de rang, 0 = aucun)"), () =>
                    Nombre(b, 0, _perso.Plafond, v => _perso.Plafond = v, "0", "180"));
                Etiquette(b, 41, "champ", T.X("Rang qui compte"), () =>
                    Liste(b, 0, _perso.File, v => _perso.File = v,
                    [
                        ("meilleur", T.X("Le meilleur entre Solo/Duo et Flex")),
                        ("solo", T.X("Solo/Duo seulement")),
                        ("flex", T.X("Flex seulement")),
                    ]));
                b.CloseElement();
            }
            b.CloseElement();
        }

        // L'argent : droit d'inscription et prix.
        b.OpenElement(42, "section");
        b.AddAttribute(43, "class", "cadre argent-tournoi");
        TitreSection(b, 44, T.X("Droit d'inscription en argent"));
        b.OpenElement(45, "div");
        b.AddAttribute(46, "class", "choix-bareme");
        // The radios share the name "bareme", so the browser keeps one checked; each one sets
        // _bareme to its own key.
        foreach (var (cle, nom) in Baremes)
        {
            b.OpenElement(47, "label");
            b.AddAttribute(48, "class", "case");
            b.OpenElement(49, "input");
            b.AddAttribute(50, "type", "radio");
            b.AddAttribute(51, "name", "bareme");
            b.AddAttribute(52, "checked", _bareme == cle);
            b.AddAttribute(53, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, () => _bareme = cle));
            b.CloseElement();
            b.AddContent(54, nom);
            b.CloseElement();
        }
        b.CloseElement();
        if (_bareme is "fixe" or "rang")
        {
            // "fixe" and "rang" share the same amount field; only the label differs.
            Etiquette(b, 55, "champ", _bareme == "rang" ? T.X("Prix de base par équipe ($ CA)") : T.X("Prix par équipe ($ CA)"), () =>
                Nombre(b, 0, _droitArgent, v => _droitArgent = v, "1", "500", "0.01"));
            // The range shown is 85% to 115% of the base: 20 $ gives 17 $ for IRON up to 23 $ for
            // CHALLENGER.
            if (_bareme == "rang" && _droitArgent is { } prix && prix > 0)
                Paragraphe(b, 56, "sous-texte", T.F("Selon le rang de l'équipe (échelle de SydaRio) : de {0} (Fer) à {1} (Challenger).",
                    Dollars(prix * 0.85m), Dollars(prix * 1.15m)));
        }
        else if (_bareme == "paliers")
        {
            b.OpenElement(57, "div");
            b.AddAttribute(58, "class", "grille-2");
            // One input per bracket row, each writing into that row's Montant.
            foreach (var p in _paliers)
                Etiquette(b, 59, "champ", T.F("{0} à {1} ($ CA)", Palier(p.De), Palier(p.A)), () =>
                    Nombre(b, 0, p.Montant, v => p.Montant = v, "1", "500", "0.01"));
            b.CloseElement();
            Paragraphe(b, 60, "sous-texte", T.X("Selon le meilleur rang des joueurs principaux de l'équipe."));
        }
        if (_bareme != "aucun")
            Paragraphe(b, 61, "sous-texte", T.X("Payé par carte par le capitaine, sur le compte Stripe de ton organisation (L'Ordre → Paiements). Remboursé tout seul si l'équipe se retire ou si le tournoi est annulé."));
        // The warning only informs; Creer checks MontantsInvalides again before sending.
        if (MontantsInvalides)
            Paragraphe(b, 62, "avertissement", "⚠ " + T.X("De 1 $ à 500 $."));
        TitreSection(b, 63, T.X("Prix en argent"));
        b.OpenElement(64, "div");
        b.AddAttribute(65, "class", "grille-3");
        Etiquette(b, 66, "champ", T.X("1re place ($ CA)"), () =>
            Nombre(b, 0, _prix1, v => _prix1 = v, "0", "100000", "0.01"));
        Etiquette(b, 67, "champ", T.X("2e place ($ CA)"), () =>
            Nombre(b, 0, _prix2, v => _prix2 = v, "0", "100000", "0.01"));
        Etiquette(b, 68, "champ", T.X("3e et 4e places ($ CA, chacune)"), () =>
            Nombre(b, 0, _prix34, v => _prix34 = v, "0", "100000", "0.01"));
        b.CloseElement();
        // The total appears only once some prize is positive, using the double-counted third and
        // fourth place.
        if (TotalPrix > 0)
        {
            b.OpenElement(69, "p");
            b.OpenElement(70, "strong");
            b.AddContent(71, T.F("Total des prix : {0}", Dollars(TotalPrix)));
            b.CloseElement();
            b.CloseElement();
            Paragraphe(b, 72, "sous-texte", T.X("Les prix, c'est ton organisation qui les remet aux gagnants."));
        }
        Paragraphe(b, 73, "sous-texte", T.X("Tout est en argent : aucun jeton n'est donné ni reçu pour les tournois d'organisation."));
        b.CloseElement();

        // Le règlement propre au tournoi.
        b.OpenElement(74, "section");
        b.AddAttribute(75, "class", "cadre");
        TitreSection(b, 76, T.X("Règlement de ce tournoi (facultatif)"));
        Etiquette(b, 77, "champ", T.X("Règlement"), () =>
        {
            Texte(b, 0, "textarea", _reglementTournoi, v => _reglementTournoi = v, "10000", lignes: "5");
            b.OpenElement(1, "small");
            b.AddContent(2, T.X("Vide : le règlement de l'Ordre (L'Ordre → Conditions et règlement des tournois)."));
            b.CloseElement();
        });
        b.CloseElement();

        // L'appariement et le partage de la cagnotte.
        b.OpenElement(78, "section");
        b.AddAttribute(79, "class", "cadre");
        TitreSection(b, 80, T.X("Appariement et prize pool"));
        b.OpenElement(81, "div");
        b.AddAttribute(82, "class", "grille-2 sur-mesure");
        Etiquette(b, 83, "champ", T.X("Appariement"), () =>
            Liste(b, 0, _appariement, v => _appariement = v,
            [
                ("hasard", T.X("Au hasard")),
                ("points", T.X("Par points de rang (têtes de série)")),
            ]));
        Etiquette(b, 84, "champ", T.X("1re place (%)"), () =>
            Nombre(b, 0, _p1, v => _p1 = v, "0", "100", "0.5"));
        Etiquette(b, 85, "champ", T.X("2e place (%)"), () =>
            Nombre(b, 0, _p2, v => _p2 = v, "0", "100", "0.5"));
        Etiquette(b, 86, "champ", T.X("3e et 4e places (% chacune)"), () =>
            Nombre(b, 0, _p34, v => _p34 = v, "0", "50", "0.5"));
        b.CloseElement();
        // This sum check only warns; nothing here stops the submit.
        if (_p1 + _p2 + 2 * _p34 > 100)
            Paragraphe(b, 87, "avertissement", "⚠ " + T.X("Le total dépasse 100 %."));
        Paragraphe(b, 88, "sous-texte", T.X("Moins de 8 équipes : seules les places 1 et 2 sont payées."));
        b.CloseElement();

        // Qui peut s'inscrire : une carte par genre, et les réglages sur mesure.
        b.OpenElement(89, "section");
        b.AddAttribute(90, "class", "cadre");
        TitreSection(b, 91, T.X("Qui peut s'inscrire"));
        b.OpenElement(92, "div");
        b.AddAttribute(93, "class", "cartes-gabarits");
        foreach (var (cle, i) in g.Inscriptions)
            CarteChoix(b, 94, "inscription", _inscription == cle, () => _inscription = cle, IconeInscription(i), i.Nom, i.Pourquoi,
                i.Portee is null ? null : f =>
                {
                    // A fee above 0 is shown in tokens, otherwise as free; the region part is
                    // added only when the entry has one.
                    f.AddContent(0, i.Droit is > 0 ? T.F("{0} jetons par équipe", i.Droit) : T.X("gratuit"));
                    f.AddContent(1, " · ");
                    f.AddContent(2, T.F("{0} à {1}", Palier(i.PalierMin), Palier(i.PalierMax)));
                    f.AddContent(3, string.IsNullOrEmpty(i.Region) ? "" : " · " + g.Regions.GetValueOrDefault(i.Region, i.Region));
                });
        b.CloseElement();
        if (_inscription == "mesure")
        {
            b.OpenElement(95, "div");
            b.AddAttribute(96, "class", "grille-2 sur-mesure");
            Etiquette(b, 97, "champ", T.X("Qui"), () => Liste(b, 0, _portee, v => _portee = v, Options(g.Portees)));
            Etiquette(b, 98, "champ", T.X("Pays"), () => Liste(b, 0, _region, v => _region = v, Options(g.Regions)));
            Etiquette(b, 99, "champ", T.X("Rang minimum"), () =>
                Liste(b, 0, _palierMin, v => _palierMin = v, Paliers.Select(p => ((object)p, Palier(p)))));
            Etiquette(b, 100, "champ", T.X("Rang maximum"), () =>
                Liste(b, 0, _palierMax, v => _palierMax = v, Paliers.Select(p => ((object)p, Palier(p)))));
            // The maximum comes from the template's DroitMax, and the input moves in steps of 50.
            Etiquette(b, 101, Champ("droit"), T.F("Droit d'inscription (jetons, {0} au plus)", g.DroitMax), () =>
                Nombre(b, 0, _droit, v => _droit = v, "0", g.DroitMax, "50"));
            b.CloseElement();
        }
        b.CloseElement();

        // Les actions.
        b.OpenElement(102, "div");
        b.AddAttribute(103, "class", "ligne-actions");
        b.OpenElement(104, "button");
        b.AddAttribute(105, "class", "bouton");
        b.AddAttribute(106, "type", "submit");
        // Disabled while Occupe is set or while the trimmed name is under 3 characters; "  ab "
        // trims to 2 and keeps the button disabled.
        b.AddAttribute(107, "disabled", Occupe || _nom.Trim().Length < 3);
        b.OpenElement(108, "span");
        b.AddAttribute(109, "class", "cire");
        b.OpenComponent<Icone>(110);
        b.AddComponentParameter(111, "Nom", "epees");
        b.AddComponentParameter(112, "Taille", 24);
        b.CloseComponent();
        b.CloseElement();
        b.AddContent(113, T.X("Créer le tournoi"));
        b.CloseElement();
        b.OpenElement(114, "a");
        b.AddAttribute(115, "class", "bouton-plume");
        b.AddAttribute(116, "href", "ordre");
        b.AddContent(117, T.X("Annuler"));
        b.CloseElement();
        b.OpenElement(118, "span");
        b.AddAttribute(119, "class", "sous-texte");
        b.AddContent(120, T.X("Créer un tournoi est gratuit."));
        b.CloseElement();
        b.CloseElement();

        // Closes the form opened at the top of this method.
        b.CloseElement();
    }

    // Les paires clé → libellé d'un gabarit, en options de liste.
    private static IEnumerable<(object Valeur, string Texte)> Options(IReadOnlyDictionary<string, string> d) =>
        d.Select(p => ((object)p.Key, p.Value));

    /// <summary>
    /// The region isolates the heading's internal numbering from the caller's sequence.
    /// </summary>
    private static void TitreSection(RenderTreeBuilder b, int seq, string texte)
    {
        b.OpenRegion(seq);
        b.OpenElement(0, "h2");
        b.AddAttribute(1, "class", "titre");
        b.AddContent(2, texte);
        b.CloseElement();
        b.CloseRegion();
    }

    /// <summary>
    /// Same region pattern as TitreSection, for a paragraph with a given CSS class.
    /// </summary>
    private static void Paragraphe(RenderTreeBuilder b, int seq, string classe, string texte)
    {
        b.OpenRegion(seq);
        b.OpenElement(0, "p");
        b.AddAttribute(1, "class", classe);
        b.AddContent(2, texte);
        b.CloseElement();
        b.CloseRegion();
    }

    // Un champ : son libellé, puis ce qu'on y saisit.
    private static void Etiquette(RenderTreeBuilder b, int seq, string classe, string libelle, Action contenu)
    {
        // The outer region sits at the caller's sequence. The inner region 4 lets the content
        // start again at 0 without colliding with the label's own 0–3.
        b.OpenRegion(seq);
        b.OpenElement(0, "label");
        b.AddAttribute(1, "class", classe);
        b.OpenElement(2, "span");
        b.AddContent(3, libelle);
        b.CloseElement();
        b.OpenRegion(4);
        contenu();
        b.CloseRegion();
        b.CloseElement();
        b.CloseRegion();
    }

    // Un texte libre (input ou textarea) lié à un champ.
    private void Texte(RenderTreeBuilder b, int seq, string element, string valeur, Action<string> changer,
        string longueurMax, string? indication = null, string? lignes = null)
    {
        // Optional attributes are simply skipped; their sequence numbers stay reserved.
        b.OpenRegion(seq);
        b.OpenElement(0, element);
        if (lignes is not null) b.AddAttribute(1, "rows", lignes);
        b.AddAttribute(2, "maxlength", longueurMax);
        if (indication is not null) b.AddAttribute(3, "placeholder", indication);
        b.AddAttribute(4, "value", BindConverter.FormatValue(valeur));
        // The binder converts the posted text back into a string and hands it to the setter.
        b.AddAttribute(5, "onchange", EventCallback.Factory.CreateBinder(this, changer, valeur));
        b.SetUpdatesAttributeName("value");
        b.CloseElement();
        b.CloseRegion();
    }

    // Un nombre lié à un champ, lu et écrit sans culture.
    private void Nombre<TValeur>(RenderTreeBuilder b, int seq, TValeur valeur, Action<TValeur> changer,
        object min, object max, string? pas = null)
    {
        // Works for int, double and decimal? alike. The invariant culture keeps a decimal point
        // such as "7.5" both in the displayed value and when parsing it back.
        b.OpenRegion(seq);
        b.OpenElement(0, "input");
        b.AddAttribute(1, "type", "number");
        b.AddAttribute(2, "min", min);
        b.AddAttribute(3, "max", max);
        if (pas is not null) b.AddAttribute(4, "step", pas);
        b.AddAttribute(5, "value", BindConverter.FormatValue(valeur, CultureInfo.InvariantCulture));
        b.AddAttribute(6, "onchange", EventCallback.Factory.CreateBinder(this, changer, valeur, CultureInfo.InvariantCulture));
        b.SetUpdatesAttributeName("value");
        b.CloseElement();
        b.CloseRegion();
    }

    // Une liste déroulante liée à un champ.
    private void Liste<TValeur>(RenderTreeBuilder b, int seq, TValeur valeur, Action<TValeur> changer,
        IEnumerable<(object Valeur, string Texte)> options)
    {
        // The current value is formatted into the select's value, and each option's value is
        // written as given. The binder converts the chosen text back to TValeur.
        b.OpenRegion(seq);
        b.OpenElement(0, "select");
        b.AddAttribute(1, "value", BindConverter.FormatValue(valeur));
        b.AddAttribute(2, "onchange", EventCallback.Factory.CreateBinder(this, changer, valeur));
        b.SetUpdatesAttributeName("value");
        foreach (var (v, texte) in options)
        {
            b.OpenElement(3, "option");
            b.AddAttribute(4, "value", v);
            b.AddContent(5, texte);
            b.CloseElement();
        }
        b.CloseElement();
        b.CloseRegion();
    }

    // Une carte à choisir (bouton radio), avec son image, son nom, pourquoi
    // la choisir et, au besoin, ses faits.
    private void CarteChoix(RenderTreeBuilder b, int seq, string groupe, bool choisie, Action choisir,
        string image, string titre, string? sousTexte, RenderFragment? faits)
    {
        // The browser keeps one radio checked per group name, while the checked state shown comes
        // from choisie on each render.
        b.OpenRegion(seq);
        b.OpenElement(0, "label");
        // Adds the "choisie" class when the card is selected, for styling.
        b.AddAttribute(1, "class", "carte-gabarit " + (choisie ? "choisie" : ""));
        b.OpenElement(2, "input");
        b.AddAttribute(3, "type", "radio");
        b.AddAttribute(4, "name", groupe);
        b.AddAttribute(5, "checked", choisie);
        b.AddAttribute(6, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, choisir));
        b.CloseElement();
        b.OpenElement(7, "span");
        b.AddAttribute(8, "class", "carte-gabarit-image");
        // The icon is hidden from screen readers; the title and the text carry the meaning.
        b.AddAttribute(9, "aria-hidden", "true");
        b.AddContent(10, image);
        b.CloseElement();
        b.OpenElement(11, "strong");
        b.AddContent(12, titre);
        b.CloseElement();
        b.OpenElement(13, "span");
        b.AddAttribute(14, "class", "sous-texte");
        b.AddContent(15, sousTexte);
        b.CloseElement();
        // Facts are drawn only when the caller passes a fragment; template entries without a Type
        // or scope pass null.
        if (faits is not null)
        {
            b.OpenElement(16, "span");
            b.AddAttribute(17, "class", "carte-gabarit-faits");
            b.AddContent(18, faits);
            b.CloseElement();
        }
        b.CloseElement();
        b.CloseRegion();
    }
}
