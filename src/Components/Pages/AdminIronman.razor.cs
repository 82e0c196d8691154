/*
 * Renders an administration page for ironman competitions that lists cash prizes to pay out and
 * skins to hand out to second-place players. ChargerAsync fills two lists from the API, but only
 * for full administrators. BuildRenderTree then shows one of three things: an access notice, a
 * loading indicator, or both lists. Clicking a gain's button calls Verser, which asks the API to
 * mark it paid through Agir and reloads the lists when that succeeds.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using garnevan.sydario.com.Services;
using garnevan.sydario.com.Services.Api;
using garnevan.sydario.com.Components.Grimoire;

namespace garnevan.sydario.com.Components.Pages;

[Route("/admin/ironman")]
/// <summary>
/// Page des ironmans.
/// Grimoire : certamen ferreum, administrateurs complets.
/// </summary>
public class AdminIronman : Grimoire.PageGrimoire
{
    /// <summary>
    /// Both lists start empty rather than null, so the page can render before loading finishes, and
    /// for users who are never loaded.
    /// </summary>
    IReadOnlyList<GainIronmanAdmin> _gains = [];
    IReadOnlyList<SkinIronmanAdmin> _skins = [];

    protected override void BuildRenderTree(RenderTreeBuilder b)
    {
        b.OpenComponent<PageTitle>(0);
        b.AddAttribute(1, "ChildContent", (RenderFragment)(t => t.AddContent(2, T.X("Ironman — administration"))));
        b.CloseComponent();

        b.OpenElement(4, "div");
        b.AddAttribute(5, "class", "ecran");

        b.OpenComponent<EnTete>(6);
        b.AddComponentParameter(7, "Rubrique", "Certamen ferreum");
        b.AddComponentParameter(8, "Titre", T.X("Ironman"));
        b.AddComponentParameter(9, "SousTitre", T.X("Gains à verser et skins à offrir."));
        b.AddAttribute(10, "ChildContent", (RenderFragment)(t =>
        {
            t.OpenElement(11, "a");
            t.AddAttribute(12, "class", "bouton");
            t.AddAttribute(13, "href", "ironman?onglet=creer");
            t.AddContent(14, T.X("Créer une compétition"));
            t.CloseElement();
        }));
        b.CloseComponent();

        b.OpenComponent<Bandeau>(16);
        b.AddComponentParameter(17, "Erreur", Erreur);
        b.AddComponentParameter(18, "Info", Info);
        b.CloseComponent();

        // Only an Admin value of exactly "complet" reaches the lists; any other value, or a
        // missing user, gets the notice. ChargerAsync checks the same condition, so the lists stay
        // empty for these users.
        if (Moi?.Admin != "complet")
        {
            b.OpenElement(19, "section");
            b.AddAttribute(20, "class", "cadre");
            b.OpenElement(21, "p");
            b.AddAttribute(22, "class", "vide-grand");
            b.AddContent(23, T.X("Réservé aux administrateurs complets."));
            b.CloseElement();
            b.CloseElement();
        }
        else if (Charge)
        {
            b.OpenComponent<Chargement>(24);
            b.CloseComponent();
        }
        else
        {
            b.OpenElement(25, "section");
            b.AddAttribute(26, "class", "cadre");
            b.OpenElement(27, "h2");
            b.AddAttribute(28, "class", "titre");
            b.AddContent(29, T.X("Gains en argent"));
            b.CloseElement();
            // The empty message is shown in addition to the list, so an empty ul is still rendered
            // under it.
            if (_gains.Count == 0)
            {
                b.OpenElement(30, "p");
                b.AddAttribute(31, "class", "vide");
                b.AddContent(32, T.X("Aucun gain pour l'instant."));
                b.CloseElement();
            }
            b.OpenElement(33, "ul");
            b.AddAttribute(34, "class", "liste");
            foreach (var g in _gains)
            {
                b.OpenElement(35, "li");
                b.OpenElement(36, "span");
                b.AddAttribute(37, "class", "liste-corps");
                b.OpenElement(38, "strong");
                b.AddContent(39, g.Joueur);
                b.CloseElement();
                b.AddMarkupContent(40, " · ");
                b.AddContent(41, T.F("{0}e place", g.Place));
                b.AddMarkupContent(42, " · ");
                b.AddContent(43, g.Competition?.Nom);
                b.AddMarkupContent(44, "<br>");
                b.OpenElement(45, "small");
                b.AddAttribute(46, "class", "sous-texte");
                // When no Interac address is set, a translated placeholder is shown instead, and
                // the payout button below stays disabled.
                b.AddContent(47, !string.IsNullOrEmpty(g.Interac)
                    ? "Interac : " + g.Interac
                    : T.X("adresse Interac pas encore donnée"));
                b.CloseElement();
                b.CloseElement();
                b.OpenElement(49, "strong");
                // A missing amount is shown as zero; Argent does the formatting.
                b.AddContent(50, Argent(g.Montant?.Cents ?? 0));
                b.CloseElement();
                // Only a status of "du" offers the payout button; every other status, including
                // unknown ones, shows the paid label.
                if (g.Statut == "du")
                {
                    b.OpenElement(51, "button");
                    b.AddAttribute(52, "class", "bouton-plume");
                    b.AddAttribute(53, "type", "button");
                    // The button is disabled while another action is running and when there is no
                    // Interac address to pay to.
                    b.AddAttribute(54, "disabled", Occupe || string.IsNullOrEmpty(g.Interac));
                    // Since C# 5, each foreach iteration gets its own g, so each button pays the
                    // gain on its own row.
                    b.AddAttribute(55, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Verser(g)));
                    b.AddContent(56, T.X("Marquer versé"));
                    b.CloseElement();
                }
                else
                {
                    b.OpenElement(57, "span");
                    b.AddAttribute(58, "class", "etiquette vert");
                    b.AddContent(59, T.X("versé"));
                    b.CloseElement();
                }
                b.CloseElement();
            }
            b.CloseElement();
            b.CloseElement();

            b.OpenElement(60, "section");
            b.AddAttribute(61, "class", "cadre");
            b.OpenElement(62, "h2");
            b.AddAttribute(63, "class", "titre");
            b.AddContent(64, T.X("Skins à offrir (2e place)"));
            b.CloseElement();
            if (_skins.Count == 0)
            {
                b.OpenElement(65, "p");
                b.AddAttribute(66, "class", "vide");
                b.AddContent(67, T.X("Aucun skin à offrir."));
                b.CloseElement();
            }
            b.OpenElement(68, "ul");
            b.AddAttribute(69, "class", "liste");
            foreach (var s in _skins)
            {
                b.OpenElement(70, "li");
                b.OpenElement(71, "span");
                b.AddAttribute(72, "class", "liste-corps");
                b.OpenElement(73, "strong");
                b.AddContent(74, s.Joueur);
                b.CloseElement();
                b.AddMarkupContent(75, " · ");
                b.AddContent(76, s.Competition?.Nom);
                b.AddMarkupContent(77, "<br>");
                b.OpenElement(78, "small");
                b.AddAttribute(79, "class", "sous-texte");
                var choix = s.Choix;
                // The skin's Name is preferred and Champion is the fallback. For example, a null
                // Name with Champion "Ahri" and Rp 1350 displays "Ahri · 1350 RP".
                b.AddContent(80, choix is null
                    ? T.X("skin pas encore choisi")
                    : $"{choix.Name ?? choix.Champion} · {choix.Rp} RP");
                b.AddMarkupContent(81, " · ");
                // A missing maximum is shown as 0 RP.
                b.AddContent(82, T.F("maximum {0} RP", s.ValeurMaxRp.GetValueOrDefault()));
                b.CloseElement();
                b.CloseElement();
                b.OpenElement(84, "span");
                // The class keeps a trailing space when the status is "du", so only paid or
                // received skins get the green style.
                b.AddAttribute(85, "class", "etiquette " + (s.Statut == "du" ? "" : "vert"));
                b.AddContent(86, s.Statut == "du" ? T.X("à offrir") : T.X("reçu"));
                b.CloseElement();
                b.CloseElement();
            }
            b.CloseElement();
            b.CloseElement();
        }

        b.CloseElement();
    }

    protected override async Task ChargerAsync()
    {
        if (Moi?.Admin != "complet") return;
        // The returned object lives until the method ends, so whatever it sets up applies to both
        // requests below.
        using var _ = ApiBriberixHttp.ForcerReseau();
        // The requests run one after the other. If the first one throws, neither field is
        // reassigned and the earlier lists stay in place.
        _gains = await Api.GainsIronmanAsync();
        _skins = await Api.SkinsIronmanAdminAsync();
    }

    async Task Verser(GainIronmanAdmin g)
    {
        // Agir runs the call and uses the message on success. The reload only happens when Agir
        // reports success, so a failed payout leaves the list as it is. A null player name becomes
        // an empty string in the message.
        if (await Agir(() => Api.VerserGainIronmanAsync(g.Id), T.F("{0} : marqué versé.", g.Joueur ?? "")))
            await RechargerAsync();
    }

    /// <summary>
    /// Dividing by the decimal 100m keeps the cents instead of truncating them. For example, 12345
    /// becomes 123.45, and N2 formats it as "123.45 $"; the separators follow the current culture.
    /// </summary>
    static string Argent(int cents) => (cents / 100m).ToString("N2") + " $";
}
