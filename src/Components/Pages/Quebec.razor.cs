/*
 * Shows a paged, filterable list of players marked as Québécois and lets the user invite one into
 * their League of Legends lobby or add them to their own Qc friends. ChargerAsync fetches the
 * current page using the search text, the chosen place and the offset, and also fetches the user's
 * friends. Typing, choosing a place and paging each adjust that state and then reload. Lobby state
 * is read from Surveillant at start, refreshed through its Change event, and unsubscribed in
 * Dispose. The add-friend dialog is open whenever _ajout is non-null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using garnevan.sydario.com.Components.Grimoire;
using garnevan.sydario.com.Components.Ornements;
using garnevan.sydario.com.Services;
using garnevan.sydario.com.Services.Api;
using garnevan.sydario.com.Services.Lcu;

namespace garnevan.sydario.com.Components.Pages;

/// Le Québec, alimenté partout : dans le lobby, quelqu'un que je marque québécois entre dans la liste.
[Route("/quebec")]
public class Quebec : PageGrimoire
{
    /// <summary>
    /// Page size sent to the API and the step used by Page; pagination controls appear only when
    /// the total exceeds it.
    /// </summary>
    private const int ParPage = 50;
    /// <summary>
    /// Valueless attribute name placed on every element this component renders, so the selectors of
    /// the component's isolated stylesheet match them.
    /// </summary>
    private const string Portee = "b-jesg2e6trb";
    /// <summary>
    /// Consulted before an invitation to learn whether a site member has refused invitations.
    /// </summary>
    [Inject] private GardeInvitations Garde { get; set; } = null!;
    /// <summary>
    /// Sends the actual lobby invitation through the local client.
    /// </summary>
    [Inject] private ActionsLcu Lcu { get; set; } = null!;
    /// <summary>
    /// Source of client and lobby state; its Change event is subscribed in OnInitializedAsync and
    /// removed in Dispose.
    /// </summary>
    [Inject] private SurveillantLol Surveillant { get; set; } = null!;

    /// <summary>
    /// Null until the first load completes; while null and not loading, no list section is
    /// rendered.
    /// </summary>
    private ListeQc? _liste;
    /// <summary>
    /// Raw input text; it is trimmed only when sent, and blank text means no name filter.
    /// </summary>
    private string _recherche = "";
    /// <summary>
    /// Empty means all of Québec and is sent to the API as null.
    /// </summary>
    private string _lieu = "";
    /// <summary>
    /// Zero-based index of the first row requested. It is reset to 0 by a new search or place and
    /// moved by ParPage when paging.
    /// </summary>
    private int _decalage;
    private EtatLol _lol = EtatLol.Initial;
    /// <summary>
    /// Riot IDs of the user's friends flagged Qc, compared case-insensitively, so "Abc#QC" matches
    /// "abc#qc" in the list.
    /// </summary>
    private readonly HashSet<string> _mesAmis = new(StringComparer.OrdinalIgnoreCase);
    /// <summary>
    /// Places seen in loaded results. The set grows across loads and is never cleared here, so the
    /// place filter keeps earlier places after the filters change.
    /// </summary>
    private readonly SortedSet<string> _lieuxVus = new(StringComparer.CurrentCultureIgnoreCase);
    /// <summary>
    /// False when the friends request failed; this hides every "add to my Qc friends" button.
    /// </summary>
    private bool _amisEnLigne;
    /// <summary>
    /// Debounce source for the latest keystroke. Each new keystroke cancels the previous one.
    /// </summary>
    private CancellationTokenSource? _frappe;

    /// <summary>
    /// Place typed in the add dialog, prefilled from the chosen player.
    /// </summary>
    private string _lieuAmi = "";
    /// <summary>
    /// Player being added; non-null keeps the dialog open.
    /// </summary>
    private JoueurQc? _ajout;

    /// <summary>
    /// Seen places come first in sorted order, followed by suggestions not already seen, in their
    /// own order. The dedupe uses the set's comparer: with seen {"Laval"} and suggestions
    /// ["Montréal", "laval"] the result is Laval, Montréal.
    /// </summary>
    private IEnumerable<string> Lieux => _lieuxVus.Concat(LieuxQc.Suggestions.Where(s => !_lieuxVus.Contains(s)));

    /// <summary>
    /// Each sequence number is fixed per call site; loops reuse the same numbers for every item,
    /// which lets the diff pair rows rendered by the same code.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<PageTitle>(0);
        builder.AddAttribute(1, "ChildContent", (RenderFragment)(titre => titre.AddContent(2, T.X("Les joueurs du Québec"))));
        builder.CloseComponent();
        builder.AddMarkupContent(3, "\n\n");

        builder.OpenElement(4, "div");
        builder.AddAttribute(5, "class", "ecran");
        builder.AddAttribute(6, Portee);

        builder.OpenComponent<EnTete>(7);
        builder.AddComponentParameter(8, "Rubrique", "Lilium");
        builder.AddComponentParameter(9, "Titre", T.X("Les joueurs du Québec"));
        builder.AddComponentParameter(10, "SousTitre", T.X("La liste commune : les joueurs que les membres ont marqués québécois."));
        builder.CloseComponent();
        builder.AddMarkupContent(11, "\n    ");

        builder.OpenComponent<Bandeau>(12);
        builder.AddComponentParameter(13, "Erreur", Erreur);
        builder.AddComponentParameter(14, "Info", Info);
        builder.CloseComponent();
        builder.AddMarkupContent(15, "\n\n    ");

        // Filtres : recherche et lieu
        builder.OpenElement(16, "section");
        builder.AddAttribute(17, "class", "cadre filtres-qc");
        builder.AddAttribute(18, Portee);
        builder.OpenElement(19, "div");
        builder.AddAttribute(20, "class", "grille-2");
        builder.AddAttribute(21, Portee);

        builder.OpenElement(22, "label");
        builder.AddAttribute(23, "class", "champ");
        builder.AddAttribute(24, Portee);
        builder.OpenElement(25, "span");
        builder.AddAttribute(26, Portee);
        builder.AddContent(27, T.X("Chercher un Riot ID"));
        builder.CloseElement();
        builder.AddMarkupContent(28, "\n                ");
        builder.OpenElement(29, "input");
        builder.AddAttribute(30, "value", _recherche);
        // Fires on every keystroke; Chercher debounces so only a pause triggers a load.
        builder.AddAttribute(31, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, Chercher));
        builder.AddAttribute(32, "placeholder", T.X("Nom#TAG"));
        builder.AddAttribute(33, "maxlength", "40");
        builder.AddAttribute(34, Portee);
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(35, "\n            ");

        builder.OpenElement(36, "label");
        builder.AddAttribute(37, "class", "champ");
        builder.AddAttribute(38, Portee);
        builder.OpenElement(39, "span");
        builder.AddAttribute(40, Portee);
        builder.AddContent(41, T.X("Ville ou région"));
        builder.CloseElement();
        builder.AddMarkupContent(42, "\n                ");
        builder.OpenElement(43, "select");
        // The select shows _lieu, so a place chosen earlier stays selected after a re-render.
        builder.AddAttribute(44, "value", _lieu);
        builder.AddAttribute(45, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, ChoisirLieu));
        builder.AddAttribute(46, Portee);
        builder.OpenElement(47, "option");
        // The first option carries an empty value, so choosing it stores "" and removes the place
        // filter.
        builder.AddAttribute(48, "value");
        builder.AddAttribute(49, Portee);
        builder.AddContent(50, T.X("Partout au Québec"));
        builder.CloseElement();
        foreach (var lieu in Lieux)
        {
            builder.OpenElement(51, "option");
            builder.AddAttribute(52, "value", lieu);
            builder.AddAttribute(53, Portee);
            builder.AddContent(54, lieu);
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(55, "\n        ");

        builder.OpenElement(56, "p");
        builder.AddAttribute(57, "class", "sous-texte");
        builder.AddAttribute(58, Portee);
        // For example, a Total of 120 with _lieu "Laval" reads "120 joueur(s) à Laval."
        builder.AddContent(59, T.F("{0} joueur(s)", _liste?.Total ?? 0));
        builder.AddContent(60, _lieu.Length > 0 ? " " + T.F("à {0}", _lieu) : "");
        builder.AddMarkupContent(61, ".\n");
        // Explains why invite buttons are disabled: the client is not connected, or no lobby is
        // open. Once a lobby exists, nothing is added.
        if (_lol.Client != EtatClient.Connecte)
        {
            builder.AddContent(62, T.X("Ouvre League of Legends pour inviter quelqu'un dans ton salon."));
        }
        else if (_lol.Lobby is null)
        {
            builder.AddContent(63, T.X("Ouvre d'abord un salon ("));
            builder.OpenElement(64, "a");
            builder.AddAttribute(65, "href", "lobby");
            builder.AddAttribute(66, Portee);
            builder.AddContent(67, T.X("Le lobby"));
            builder.CloseElement();
            builder.AddContent(68, T.X(") pour y inviter quelqu'un."));
        }
        builder.CloseElement();
        builder.CloseElement();

        // La liste
        if (Charge)
        {
            builder.OpenComponent<Chargement>(69);
            builder.AddComponentParameter(70, "Cadres", 1);
            builder.CloseComponent();
        }
        else if (_liste is { } liste)
        {
            builder.OpenElement(71, "section");
            builder.AddAttribute(72, "class", "cadre");
            builder.AddAttribute(73, Portee);
            // The empty message is followed by the ul, which is still rendered with no items.
            if (liste.Elements.Count == 0)
            {
                builder.OpenElement(74, "p");
                builder.AddAttribute(75, "class", "vide-grand");
                builder.AddAttribute(76, Portee);
                builder.AddContent(77, T.X("Personne avec ces filtres. Dans « Le lobby », marque tes amis québécois pour agrandir la liste."));
                builder.CloseElement();
            }
            builder.OpenElement(78, "ul");
            builder.AddAttribute(79, "class", "liste joueurs-qc");
            builder.AddAttribute(80, Portee);
            foreach (var j in liste.Elements)
            {
                // Case-insensitive lookup against the friends loaded in the last ChargerAsync.
                bool ami = _mesAmis.Contains(j.RiotId);
                builder.OpenElement(81, "li");
                builder.AddAttribute(82, Portee);
                builder.OpenElement(83, "span");
                builder.AddAttribute(84, "class", "liste-corps");
                builder.AddAttribute(85, Portee);
                builder.OpenElement(86, "strong");
                builder.AddAttribute(87, Portee);
                builder.AddContent(88, j.RiotId);
                builder.CloseElement();
                builder.AddMarkupContent(89, "\n                            ");
                builder.OpenElement(90, "small");
                builder.AddAttribute(91, "class", "sous-texte");
                builder.AddAttribute(92, Portee);
                builder.AddContent(93, j.Lieu ?? T.X("lieu inconnu"));
                builder.AddMarkupContent(94, " · ");
                builder.AddContent(95, T.F("marqué par {0} membre(s)", j.MarquePar));
                builder.CloseElement();
                builder.CloseElement();

                // Only players linked to a site member get the link to that member's page.
                if (j.Membre is { } membre)
                {
                    builder.OpenElement(96, "a");
                    builder.AddAttribute(97, "class", "etiquette vert");
                    builder.AddAttribute(98, "href", "joueurs/" + membre.NomUtilisateur);
                    builder.AddAttribute(99, "title", membre.Nom + " sur le site");
                    builder.AddAttribute(100, Portee);
                    builder.AddContent(101, T.X("BRIBERIX"));
                    builder.CloseElement();
                }
                if (ami)
                {
                    builder.OpenElement(102, "span");
                    builder.AddAttribute(103, "class", "etiquette or");
                    builder.AddAttribute(104, Portee);
                    builder.AddContent(105, T.X("mon ami Qc"));
                    builder.CloseElement();
                }
                if (j.Invitable)
                {
                    builder.OpenElement(106, "button");
                    builder.AddAttribute(107, "class", "bouton-plume");
                    builder.AddAttribute(108, "type", "button");
                    // Enabled only when no action is running and a lobby is open; the title below
                    // explains the disabled case.
                    builder.AddAttribute(109, "disabled", Occupe || _lol.Lobby is null);
                    builder.AddAttribute(110, "title", _lol.Lobby is null ? T.X("Ouvre d'abord un salon dans le client") : "");
                    // The foreach variable is a fresh variable per iteration, so each button's
                    // lambda invites its own row's player.
                    builder.AddAttribute(111, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Inviter(j)));
                    builder.AddAttribute(112, Portee);
                    builder.AddContent(113, T.X("Inviter dans mon salon"));
                    builder.CloseElement();
                }
                else
                {
                    builder.OpenElement(114, "span");
                    builder.AddAttribute(115, "class", "etiquette");
                    builder.AddAttribute(116, "title", T.X("Cette personne a demandé de ne pas être invitée par le site"));
                    builder.AddAttribute(117, Portee);
                    builder.AddContent(118, T.X("ne veut pas d'invitation"));
                    builder.CloseElement();
                }
                // Offered only for players who are not yet Qc friends, and only when the friends
                // request succeeded.
                if (!ami && _amisEnLigne)
                {
                    builder.OpenElement(119, "button");
                    builder.AddAttribute(120, "class", "lien-plume");
                    builder.AddAttribute(121, "type", "button");
                    builder.AddAttribute(122, "disabled", Occupe);
                    builder.AddAttribute(123, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OuvrirAjout(j)));
                    builder.AddAttribute(124, Portee);
                    builder.AddContent(125, T.X("Ajouter à mes amis Qc"));
                    builder.CloseElement();
                }
                builder.CloseElement();
            }
            builder.CloseElement();

            // With Total 120 and _decalage 50, the middle reads "51–100 sur 120" and Next stays
            // enabled because 100 < 120. At _decalage 100 it reads "101–120" and Next is disabled
            // because 150 >= 120.
            if (liste.Total > ParPage)
            {
                builder.OpenElement(126, "div");
                builder.AddAttribute(127, "class", "pagination");
                builder.AddAttribute(128, Portee);
                builder.OpenElement(129, "button");
                builder.AddAttribute(130, "class", "bouton-plume");
                builder.AddAttribute(131, "type", "button");
                builder.AddAttribute(132, "disabled", _decalage == 0 || Occupe);
                builder.AddAttribute(133, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Page(-1)));
                builder.AddAttribute(134, Portee);
                builder.AddContent(135, T.X("‹ Précédents"));
                builder.CloseElement();
                builder.AddMarkupContent(136, "\n                    ");
                builder.OpenElement(137, "span");
                builder.AddAttribute(138, Portee);
                builder.AddContent(139, _decalage + 1);
                builder.AddMarkupContent(140, "–");
                builder.AddContent(141, Math.Min(_decalage + ParPage, liste.Total));
                builder.AddContent(142, " sur ");
                builder.AddContent(143, liste.Total);
                builder.CloseElement();
                builder.AddMarkupContent(144, "\n                    ");
                builder.OpenElement(145, "button");
                builder.AddAttribute(146, "class", "bouton-plume");
                builder.AddAttribute(147, "type", "button");
                builder.AddAttribute(148, "disabled", _decalage + ParPage >= liste.Total || Occupe);
                builder.AddAttribute(149, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Page(1)));
                builder.AddAttribute(150, Portee);
                builder.AddContent(151, T.X("Suivants ›"));
                builder.CloseElement();
                builder.CloseElement();
            }
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.AddMarkupContent(152, "\n\n");

        // Fenêtre d'ajout aux amis Qc
        builder.OpenComponent<Fenetre>(153);
        // Open exactly while _ajout is set; closing or cancelling clears it without saving.
        builder.AddComponentParameter(154, "Ouverte", _ajout is not null);
        builder.AddComponentParameter(155, "Titre", T.X("Ajouter à mes amis Qc"));
        builder.AddComponentParameter(156, "SurFermeture", EventCallback.Factory.Create(this, () => { _ajout = null; }));
        builder.AddAttribute(157, "ChildContent", (RenderFragment)(contenu =>
        {
            contenu.OpenElement(158, "form");
            contenu.AddAttribute(159, "class", "formulaire");
            // Ajouter handles submission, and preventDefault keeps the browser from submitting the
            // form itself.
            contenu.AddAttribute(160, "onsubmit", EventCallback.Factory.Create<EventArgs>(this, Ajouter));
            contenu.AddEventPreventDefaultAttribute(161, "onsubmit", true);
            contenu.AddAttribute(162, Portee);

            contenu.OpenElement(163, "p");
            contenu.AddAttribute(164, Portee);
            contenu.OpenElement(165, "strong");
            contenu.AddAttribute(166, Portee);
            contenu.AddContent(167, _ajout?.RiotId);
            contenu.CloseElement();
            contenu.AddContent(168, " ");
            contenu.AddContent(169, T.X("rejoint tes amis BRIBERIX, marqué québécois."));
            contenu.CloseElement();
            contenu.AddMarkupContent(170, "\n        ");

            contenu.OpenElement(171, "label");
            contenu.AddAttribute(172, "class", "champ");
            contenu.AddAttribute(173, Portee);
            contenu.OpenElement(174, "span");
            contenu.AddAttribute(175, Portee);
            contenu.AddContent(176, T.X("De quelle ville ou région ?"));
            contenu.CloseElement();
            contenu.AddMarkupContent(177, "\n            ");
            contenu.OpenElement(178, "input");
            // Links the input to the datalist rendered below by its shared id.
            contenu.AddAttribute(179, "list", "lieux-qc-liste");
            contenu.AddAttribute(180, "maxlength", "60");
            contenu.AddAttribute(181, "placeholder", T.X("Ex. : Québec, Saguenay, Montérégie"));
            contenu.AddAttribute(182, "value", BindConverter.FormatValue(_lieuAmi));
            // Two-way binding on change: the value is formatted into the input, the handler writes
            // back to _lieuAmi, and SetUpdatesAttributeName tells the renderer that "value" is
            // updated by this binder.
            contenu.AddAttribute(183, "onchange", EventCallback.Factory.CreateBinder(this, (string valeur) => _lieuAmi = valeur, _lieuAmi));
            contenu.SetUpdatesAttributeName("value");
            contenu.AddAttribute(184, Portee);
            contenu.CloseElement();
            contenu.CloseElement();
            contenu.AddMarkupContent(185, "\n        ");

            contenu.OpenElement(186, "div");
            contenu.AddAttribute(187, "class", "ligne-actions");
            contenu.AddAttribute(188, Portee);
            contenu.OpenElement(189, "button");
            contenu.AddAttribute(190, "class", "bouton");
            contenu.AddAttribute(191, "type", "submit");
            contenu.AddAttribute(192, "disabled", Occupe);
            contenu.AddAttribute(193, Portee);
            contenu.OpenElement(194, "span");
            contenu.AddAttribute(195, "class", "cire cire-or");
            contenu.AddAttribute(196, Portee);
            contenu.OpenComponent<Icone>(197);
            contenu.AddComponentParameter(198, "Nom", "lys");
            contenu.AddComponentParameter(199, "Taille", 24);
            contenu.CloseComponent();
            contenu.CloseElement();
            contenu.AddContent(200, T.X("Ajouter"));
            contenu.CloseElement();
            contenu.AddMarkupContent(201, "\n            ");
            contenu.OpenElement(202, "button");
            contenu.AddAttribute(203, "class", "bouton-plume");
            contenu.AddAttribute(204, "type", "button");
            contenu.AddAttribute(205, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { _ajout = null; }));
            contenu.AddAttribute(206, Portee);
            contenu.AddContent(207, T.X("Annuler"));
            contenu.CloseElement();
            contenu.CloseElement();
            contenu.CloseElement();
        }));
        builder.CloseComponent();
        builder.AddMarkupContent(208, "\n\n");

        // Only the static suggestions feed this datalist; places seen in results are not included.
        builder.OpenElement(209, "datalist");
        builder.AddAttribute(210, "id", "lieux-qc-liste");
        builder.AddAttribute(211, Portee);
        foreach (var suggestion in LieuxQc.Suggestions)
        {
            builder.OpenElement(212, "option");
            builder.AddAttribute(213, "value", suggestion);
            builder.AddAttribute(214, Portee);
            builder.CloseElement();
        }
        builder.CloseElement();
    }

    /// <summary>
    /// The current state is copied first so the first render reflects the client before any Change
    /// event arrives, and the subscription is made before base initialization runs.
    /// </summary>
    protected override async Task OnInitializedAsync()
    {
        _lol = Surveillant.Etat;
        Surveillant.Change += SurLol;
        await base.OnInitializedAsync();
    }

    /// <summary>
    /// The player request is started without awaiting it, so it runs while the friends request is
    /// awaited. The search is trimmed, and a blank search or empty place becomes null.
    /// </summary>
    protected override async Task ChargerAsync()
    {
        var liste = Api.JoueursQcAsync(_recherche.Trim().Length == 0 ? null : _recherche.Trim(),
            _lieu.Length == 0 ? null : _lieu,
            ParPage, _decalage);
        // Only an ApiErreur from the friends request is caught. _mesAmis has already been cleared,
        // so no stale "mon ami Qc" tags remain after a failure.
        try
        {
            _mesAmis.Clear();
            foreach (var a in await Api.AmisBriberixAsync()) if (a.Qc) _mesAmis.Add(a.RiotId);
            _amisEnLigne = true;
        }
        catch (ApiErreur) { _amisEnLigne = false; }
        // A failure of the player request propagates to the caller, and in that case _liste keeps
        // its previous value.
        _liste = await liste;
        // Places are trimmed before insertion, and blank ones are skipped, so "Laval " and "Laval"
        // count as one entry.
        foreach (var j in _liste.Elements)
            if (!string.IsNullOrWhiteSpace(j.Lieu)) _lieuxVus.Add(j.Lieu.Trim());
    }

    /// <summary>
    /// Change may be raised outside the renderer's synchronization context, so the re-render is
    /// dispatched through InvokeAsync.
    /// </summary>
    private void SurLol(EtatLol etat) { _lol = etat; InvokeAsync(StateHasChanged); }

    /// <summary>
    /// _recherche is updated at once, so the input keeps its value. The load waits 300 ms; typing
    /// "a" then "ab" 100 ms apart cancels the first wait, and only "ab" is searched.
    /// </summary>
    private async Task Chercher(ChangeEventArgs e)
    {
        _recherche = e.Value?.ToString() ?? "";
        _frappe?.Cancel();
        var jeton = _frappe = new CancellationTokenSource();
        // Task.Delay throws TaskCanceledException when its token is cancelled; that superseded
        // keystroke then stops without loading.
        try { await Task.Delay(300, jeton.Token); } catch (TaskCanceledException) { return; }
        // A new search always restarts at the first page.
        _decalage = 0;
        await Lire(ChargerAsync);
    }

    /// <summary>
    /// A new place always restarts at the first page.
    /// </summary>
    private async Task ChoisirLieu(ChangeEventArgs e)
    {
        _lieu = e.Value?.ToString() ?? "";
        _decalage = 0;
        await Lire(ChargerAsync);
    }

    /// <summary>
    /// The offset is clamped at 0, so going back from 50 gives 0, and going back from 0 also gives
    /// 0. Paging runs through Agir rather than Lire.
    /// </summary>
    private Task Page(int sens) { _decalage = Math.Max(0, _decalage + sens * ParPage); return Agir(ChargerAsync); }

    /// <summary>
    /// For a site member, a non-null refusal from Garde becomes an ApiErreur carrying its text, and
    /// no lobby invitation is sent.
    /// </summary>
    private Task Inviter(JoueurQc j) => Agir(async () =>
    {
        if (j.Membre is { } m && await Garde.RefusAsync(m.NomUtilisateur, j.RiotId) is { } refus)
            throw new ApiErreur(0, "pas_d_invitation", refus);
        var (envoyees, _, erreur) = await Lcu.InviterAsync([j.RiotId]);
        // Zero invitations sent without an error still fails, using a message about the client not
        // finding the Riot ID.
        if (erreur is not null || envoyees == 0)
            throw new ApiErreur(0, "lcu", erreur ?? T.F("Le client ne trouve pas {0} (autre serveur, ou Riot ID changé).", j.RiotId));
        Info = T.F("{0} est invité dans ton salon.", j.RiotId);
    });

    /// <summary>
    /// The dialog's place is prefilled with the player's known place, or left empty when none is
    /// known.
    /// </summary>
    private void OuvrirAjout(JoueurQc j) { _ajout = j; _lieuAmi = j.Lieu ?? ""; }

    /// <summary>
    /// _ajout is copied to a local so the request still uses the same player if the dialog is
    /// closed while it runs. A blank place is sent as null.
    /// </summary>
    private async Task Ajouter()
    {
        if (_ajout is null) return;
        var j = _ajout;
        string? lieu = string.IsNullOrWhiteSpace(_lieuAmi) ? null : _lieuAmi.Trim();
        // The result of Agir decides the next step: only on success is the dialog closed and the
        // list reloaded, which brings back the new friend's "mon ami Qc" tag.
        if (await Agir(() => Api.AjouterAmisBriberixAsync([new NouvelAmi(j.RiotId, true, null, "qc", lieu)]),
                T.F("{0} est dans tes amis Qc.", j.RiotId)))
        {
            _ajout = null;
            await Lire(ChargerAsync);
        }
    }

    /// <summary>
    /// Unsubscribing stops Surveillant from calling into a disposed page. Cancelling _frappe makes
    /// a pending Chercher return without loading.
    /// </summary>
    public override void Dispose()
    {
        Surveillant.Change -= SurLol;
        _frappe?.Cancel();
        base.Dispose();
    }
}
