/*
 * Admin page that lists members who still have steps to do and lets an admin send a member a
 * Discord private message about one step, through the server. ChargerAsync fills _membres from the
 * API, and BuildRenderTree draws the filter controls bound to _recherche, _filtre and
 * _avecDiscord. It then draws the list from Visibles, which is recomputed from those fields on
 * every access. Each step button calls Relancer, which asks the server to send the message and, on
 * success, patches the matching record in _membres so the button shows as recently relaunched.
 * Both loading and rendering are gated on Moi.Admin being "complet".
 */
using garnevan.sydario.com.Components.Grimoire;
using garnevan.sydario.com.Services;
using garnevan.sydario.com.Services.Api;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace garnevan.sydario.com.Components.Pages;

/// <summary>
/// Les relances : l'admin voit les membres pas assez avancés dans leur
/// cheminement et les relance par message privé Discord. Tout passe par le
/// serveur.
/// </summary>
[Route("/admin/relances")]
public class AdminRelances : PageGrimoire
{
    /// <summary>
    /// Null before loading and also when the server answers with code "bientot"; entries are
    /// immutable records that Relancer replaces whole.
    /// </summary>
    private List<MembreEtapes>? _membres;
    private string _recherche = "";
    /// <summary>
    /// Values must match the option values of the select and the cases in Visibles; any other value
    /// falls through to showing every member.
    /// </summary>
    private string _filtre = "obligatoires"; // obligatoires | toutes | tous
    /// <summary>
    /// When true, Visibles keeps only members whose DiscordLie is set.
    /// </summary>
    private bool _avecDiscord;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<PageTitle>(0);
        builder.AddAttribute(1, "ChildContent", (RenderFragment)(b =>
            b.AddContent(2, T.X("Relancer les membres"))));
        builder.CloseComponent();

        builder.OpenElement(4, "div");
        builder.AddAttribute(5, "class", "ecran");

        builder.OpenComponent<EnTete>(6);
        builder.AddComponentParameter(7, "Rubrique", "Admonitio");
        builder.AddComponentParameter(8, "Titre", T.X("Relancer les membres"));
        builder.AddComponentParameter(9, "SousTitre",
            T.X("Qui n'a pas fini ses étapes. Clique une étape pour envoyer un message privé Discord au membre."));
        builder.AddAttribute(10, "ChildContent", (RenderFragment)(b =>
        {
            b.OpenElement(11, "button");
            b.AddAttribute(12, "class", "bouton-plume");
            b.AddAttribute(13, "type", "button");
            // Disabled while Occupe is true; the click calls RechargerAsync from the base page.
            b.AddAttribute(14, "disabled", Occupe);
            b.AddAttribute(15, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, RechargerAsync));
            b.AddContent(16, T.X("Relire"));
            b.CloseElement();
        }));
        builder.CloseComponent();

        builder.OpenComponent<Bandeau>(18);
        builder.AddComponentParameter(19, "Erreur", Erreur);
        builder.AddComponentParameter(20, "Info", Info);
        builder.CloseComponent();

        // ChargerAsync checks the same condition, so a non-admin sees this notice and no API call
        // is made.
        if (Moi?.Admin != "complet")
        {
            builder.OpenElement(21, "section");
            builder.AddAttribute(22, "class", "cadre");
            builder.OpenElement(23, "p");
            builder.AddAttribute(24, "class", "vide-grand");
            builder.AddContent(25, T.X("Réservé aux administrateurs complets."));
            builder.CloseElement();
            builder.CloseElement();
        }
        else if (Charge)
        {
            builder.OpenComponent<Chargement>(26);
            builder.CloseComponent();
        }
        else if (_membres == null)
        {
            // Reached once loading is done and _membres is still null, which ChargerAsync sets
            // when the server replies with code "bientot".
            builder.OpenElement(27, "section");
            builder.AddAttribute(28, "class", "cadre");
            builder.OpenElement(29, "p");
            builder.AddAttribute(30, "class", "vide-grand");
            builder.AddContent(31, T.X("Bientôt : le serveur ne donne pas encore cette liste."));
            builder.CloseElement();
            builder.CloseElement();
        }
        else
        {
            // Les filtres.
            builder.OpenElement(32, "section");
            builder.AddAttribute(33, "class", "cadre");
            builder.OpenElement(34, "div");
            builder.AddAttribute(35, "class", "grille-3");

            builder.OpenElement(36, "label");
            builder.AddAttribute(37, "class", "champ");
            builder.OpenElement(38, "span");
            builder.AddContent(39, T.X("Chercher (nom ou Riot ID)"));
            builder.CloseElement();
            builder.OpenElement(40, "input");
            // Manual two-way binding: the binder writes _recherche on every keystroke, which
            // re-renders and recomputes Visibles, and SetUpdatesAttributeName keeps the DOM value
            // in step.
            builder.AddAttribute(41, "value", BindConverter.FormatValue(_recherche));
            builder.AddAttribute(42, "oninput",
                EventCallback.Factory.CreateBinder(this, v => _recherche = v, _recherche));
            builder.SetUpdatesAttributeName("value");
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(44, "label");
            builder.AddAttribute(45, "class", "champ");
            builder.OpenElement(46, "span");
            builder.AddContent(47, T.X("Afficher"));
            builder.CloseElement();
            builder.OpenElement(49, "select");
            // Same binding pattern, but on change, so the filter applies when a new option is
            // chosen.
            builder.AddAttribute(50, "value", BindConverter.FormatValue(_filtre));
            builder.AddAttribute(51, "onchange",
                EventCallback.Factory.CreateBinder(this, v => _filtre = v, _filtre));
            builder.SetUpdatesAttributeName("value");
            builder.OpenElement(52, "option");
            builder.AddAttribute(53, "value", "obligatoires");
            builder.AddContent(54, T.X("Étapes obligatoires à faire"));
            builder.CloseElement();
            builder.OpenElement(56, "option");
            builder.AddAttribute(57, "value", "toutes");
            builder.AddContent(58, T.X("Toute étape à faire"));
            builder.CloseElement();
            builder.OpenElement(60, "option");
            builder.AddAttribute(61, "value", "tous");
            builder.AddContent(62, T.X("Tous les membres"));
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(64, "label");
            builder.AddAttribute(65, "class", "case case-ligne");
            builder.OpenElement(66, "input");
            builder.AddAttribute(67, "type", "checkbox");
            // A checkbox binds through "checked" rather than "value".
            builder.AddAttribute(68, "checked", BindConverter.FormatValue(_avecDiscord));
            builder.AddAttribute(69, "onchange",
                EventCallback.Factory.CreateBinder(this, v => _avecDiscord = v, _avecDiscord));
            builder.SetUpdatesAttributeName("checked");
            builder.CloseElement();
            builder.AddContent(70, T.X("Seulement ceux qui ont lié Discord"));
            builder.CloseElement();

            builder.CloseElement();

            builder.OpenElement(72, "p");
            builder.AddAttribute(73, "class", "sous-texte");
            // Visibles is rebuilt on each access, here and again for the empty test and the loop
            // below. Example: 40 loaded members of which 12 pass the filters gives "12 membre(s)
            // sur 40.".
            builder.AddContent(74, T.F("{0} membre(s) sur {1}.", Visibles.Count, _membres.Count));
            builder.CloseElement();
            builder.CloseElement();

            // La liste.
            builder.OpenElement(75, "section");
            builder.AddAttribute(76, "class", "cadre");
            // The empty message is shown, but the list element below is still emitted, just with
            // no items.
            if (Visibles.Count == 0)
            {
                builder.OpenElement(77, "p");
                builder.AddAttribute(78, "class", "vide");
                builder.AddContent(79, T.X("Personne ne correspond."));
                builder.CloseElement();
            }
            builder.OpenElement(80, "ul");
            builder.AddAttribute(81, "class", "liste relances");
            foreach (MembreEtapes m in Visibles)
            {
                builder.OpenElement(82, "li");
                builder.OpenElement(83, "span");
                builder.AddAttribute(84, "class", "liste-corps");
                builder.OpenElement(85, "strong");
                builder.AddContent(86, m.Nom);
                builder.CloseElement();
                // The pattern match skips members with no RiotId.
                if (m.RiotId is string riotId)
                {
                    builder.OpenElement(87, "span");
                    builder.AddAttribute(88, "class", "sous-texte");
                    builder.AddMarkupContent(89, " · ");
                    builder.AddContent(90, riotId);
                    builder.CloseElement();
                }
                if (!m.DiscordLie)
                {
                    builder.OpenElement(91, "span");
                    builder.AddAttribute(92, "class", "etiquette sang");
                    builder.AddContent(93, T.X("sans Discord"));
                    builder.CloseElement();
                }
                builder.AddMarkupContent(94, "<br>");

                builder.OpenElement(95, "small");
                builder.AddAttribute(96, "class", "sous-texte");
                // Each of the three dates adds an empty string when null. Only the second and
                // third are prefixed with " · ", so a member with no InscritLe gets a line that
                // starts with the separator. ToLocalTime uses the time zone of the machine running
                // this code.
                builder.AddContent(97, m.InscritLe is DateTimeOffset inscrit
                    ? T.F("inscrit le {0}", inscrit.ToLocalTime().ToString("d MMM yyyy"))
                    : "");
                builder.AddContent(99, m.DerniereVisite is DateTimeOffset vu
                    ? " · " + T.F("vu le {0}", vu.ToLocalTime().ToString("d MMM, HH:mm"))
                    : "");
                builder.AddContent(101, m.RelanceLe is DateTimeOffset relance
                    ? " · " + T.F("relancé le {0}", relance.ToLocalTime().ToString("d MMM, HH:mm"))
                    : "");
                builder.CloseElement();

                builder.OpenElement(103, "span");
                builder.AddAttribute(104, "class", "etapes-relance");
                // Only reachable under the "tous" filter, since the other two filters drop members
                // with no remaining steps.
                if (m.EtapesRestantes.Count == 0)
                {
                    builder.OpenElement(105, "span");
                    builder.AddAttribute(106, "class", "etiquette vert");
                    builder.AddContent(107, T.X("Tout est fait"));
                    builder.CloseElement();
                }
                foreach (EtapeRestante e in m.EtapesRestantes)
                {
                    // Une relance par étape et par jour au plus.
                    bool recente = e.RelanceLe is DateTimeOffset le
                                   && DateTimeOffset.Now - le < TimeSpan.FromDays(1);
                    // Example of the 24-hour rule: a step relaunched yesterday at 10:00 is still
                    // recent at 09:00 today (23 hours) and its button is disabled, but becomes
                    // clickable again after 10:00.
                    builder.OpenElement(108, "button");
                    builder.AddAttribute(109, "type", "button");
                    builder.AddAttribute(110, "class",
                        "pastille-etape " + (e.Optionnelle ? "optionnelle" : "") + " " + (recente ? "relancee" : ""));
                    // Three separate reasons block the button: an action already running, no
                    // linked Discord, or a relaunch within the last day.
                    builder.AddAttribute(111, "disabled", Occupe || !m.DiscordLie || recente);
                    // The lambda captures this iteration's member and step, so each button
                    // relaunches its own pair.
                    builder.AddAttribute(112, "onclick",
                        EventCallback.Factory.Create<MouseEventArgs>(this, () => Relancer(m, e)));
                    // When both apply, the recent-relaunch message takes priority over the
                    // missing-Discord message.
                    builder.AddAttribute(113, "title", recente
                        ? T.X("Déjà relancé dans les dernières 24 heures")
                        : !m.DiscordLie
                            ? T.X("Ce membre n'a pas lié Discord")
                            : T.X("Envoyer un message privé Discord pour cette étape"));
                    builder.AddContent(114, e.Verrouillee ? "🔒 " : "");
                    builder.AddContent(115, e.Titre);
                    builder.AddContent(116, e.Optionnelle ? " · " + T.X("optionnelle") : "");
                    builder.AddContent(117, e.RelanceLe is DateTimeOffset envoye
                        ? " · ✉ " + envoye.ToLocalTime().ToString("d MMM")
                        : "");
                    builder.CloseElement();
                }
                builder.CloseElement();

                builder.CloseElement();
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.CloseElement();
        }

        builder.CloseElement();
    }

    protected override async Task ChargerAsync()
    {
        if (Moi?.Admin != "complet")
            return;
        try
        {
            // La liste bouge, il faut la voir fraîche.
            using var fresh = ApiBriberixHttp.ForcerReseau();
            // The scope returned by ForcerReseau stays open until the end of the try block, so
            // this call runs inside it. ToList copies the result into a mutable list that Relancer
            // can patch.
            _membres = (await Api.MembresEtapesAsync()).ToList();
        }
        catch (ApiErreur ex) when (ex.Code == "bientot")
        {
            // Only the "bientot" code is caught here; any other ApiErreur propagates out of this
            // method.
            _membres = null;
        }
    }

    /// <summary>
    /// Les membres qui ont quelque chose à faire dans ce cheminement.
    /// Les plus en retard sur les étapes obligatoires d'abord, puis par nom.
    /// </summary>
    private List<MembreEtapes> Visibles
    {
        // Steps run in order: the filter choice, then the Discord restriction, then the text
        // search, then sorting. Sorting counts only mandatory steps, so members with 3, 1 and 3
        // mandatory steps named Zoé, Ana and Bob come out as Bob, Zoé, Ana.
        get
        {
            IEnumerable<MembreEtapes> q = _membres ?? [];
            // "obligatoires" keeps members with at least one non-optional step left, and "toutes"
            // keeps anyone with any step left.
            q = _filtre switch
            {
                "obligatoires" => q.Where(m =>
                    m.EtapesRestantes.Any(e => !e.Optionnelle)),
                "toutes" => q.Where(m => m.EtapesRestantes.Count > 0),
                _ => q,
            };
            if (_avecDiscord)
                q = q.Where(m => m.DiscordLie);
            // Trimming means a search box holding only spaces applies no text filter.
            string txt = _recherche.Trim();
            // Case-insensitive substring match on the name or the Riot ID; a null RiotId counts as
            // no match.
            if (txt.Length > 0)
                q = q.Where(m => m.Nom.Contains(txt, StringComparison.OrdinalIgnoreCase)
                              || (m.RiotId?.Contains(txt, StringComparison.OrdinalIgnoreCase) ?? false));
            // ToList fixes the result so the count and the loop in one access see the same
            // members.
            return q.OrderByDescending(m => m.EtapesRestantes
                        .Count(e => !e.Optionnelle))
                .ThenBy(m => m.Nom, StringComparer.OrdinalIgnoreCase)
                .ToList();
        }
    }

    private async Task Relancer(MembreEtapes m, EtapeRestante e)
    {
        // Agir runs the API call with the success text and returns whether it succeeded; on
        // failure nothing is changed locally.
        bool ok = await Agir(
            () => Api.RelancerMembreAsync(m.Id, e.Cle),
            T.F("Message envoyé à {0} pour l'étape « {1} ».", m.Nom, e.Titre));
        if (!ok)
            return;

        // Marqué localement : le serveur refera foi au prochain chargement.
        DateTimeOffset maintenant = DateTimeOffset.Now;
        // Records are immutable, so a new step list is built in which only the step with the same
        // Cle gets RelanceLe set to now.
        List<EtapeRestante> nouvelles = m.EtapesRestantes
            .Select(x => x.Cle == e.Cle
                            ? x with { RelanceLe = maintenant }
                            : x)
            .ToList();
        // IndexOf uses record equality to find the entry; if the list was reloaded in between and
        // no entry matches, i is -1 and the local update is skipped.
        int i = _membres!.IndexOf(m);
        if (i >= 0)
            _membres[i] = m with { RelanceLe = maintenant, EtapesRestantes = nouvelles };
    }
}
