using garnevan.sydario.com.Components.Grimoire;
using garnevan.sydario.com.Services;
using garnevan.sydario.com.Services.Api;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace garnevan.sydario.com.Components.Pages;

/// <summary>Les billets Ironman d'un membre — qu'on lui a offerts, et ceux
/// qu'il peut offrir lui-même s'il en a le droit.</summary>
[Route("/ironman/billets")]
public class IronmanBillets : PageGrimoire
{
    [Inject] private NavigationSite Site { get; set; } = default!;

    private MesBilletsDonnes? _mes;
    private IReadOnlyList<BilletDonne>? _envoyes;
    /// <summary>
    /// Starts empty, not null, so the gift form can enumerate it before or without a load.
    /// </summary>
    private IReadOnlyList<IronmanResume> _avenir = [];
    private bool _bientot;

    /// <summary>Par billet reçu : l'Ironman choisi pour l'utiliser.</summary>
    private readonly Dictionary<long, long> _choix = [];

    /// <summary>Par billet reçu en course : le coéquipier à inviter (ses
    /// formulaires respectifs).</summary>
    private readonly Dictionary<long, string> _coequipiers = [];

    // Formulaire de don.
    private string _destinataire = "";
    /// <summary>
    /// Both formats start checked. Unchecking both disables the submit button.
    /// </summary>
    private readonly HashSet<string> _formats = ["1v1", "2v2"];
    private string _signature = "maison";
    private string _messageDon = "";
    private int _quantite = 1;
    /// <summary>
    /// 0 is never a real Ironman here. `Donner` sends it as null.
    /// </summary>
    private long _ironmanDon;  // 0 = au choix de la personne

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Sequence numbers are fixed per source position and must stay constant and increasing.
        // The renderer's diff relies on them, so reuse them in loops rather than computing them.
        builder.OpenComponent<PageTitle>(0);
        builder.AddAttribute(1, "ChildContent", (RenderFragment)(titre =>
            titre.AddContent(2, T.X("Mes billets Ironman"))));
        builder.CloseComponent();

        builder.OpenElement(4, "div");
        builder.AddAttribute(5, "class", "ecran");

        builder.OpenComponent<EnTete>(6);
        builder.AddComponentParameter(7, "Rubrique", "Certamen ferreum");
        builder.AddComponentParameter(8, "Titre", T.X("Mes billets Ironman"));
        builder.AddComponentParameter(9, "SousTitre", T.X("Les billets qu'on t'a offerts : choisis ton Ironman, et c'est réglé."));
        builder.AddAttribute(10, "ChildContent", (RenderFragment)(entete =>
        {
            entete.OpenElement(11, "a");
            entete.AddAttribute(12, "class", "bouton-plume");
            entete.AddAttribute(13, "href", "ironman");
            entete.AddContent(14, T.X("Toutes les compétitions"));
            entete.CloseElement();
        }));
        builder.CloseComponent();

        builder.OpenComponent<Bandeau>(16);
        builder.AddComponentParameter(17, "Erreur", Erreur);
        builder.AddComponentParameter(18, "Info", Info);
        builder.CloseComponent();

        // Order matters: loading first, then the "coming soon" notice, then the tickets. The gift
        // form is added only when the member may give.
        if (Charge)
        {
            builder.OpenComponent<Chargement>(19);
            builder.CloseComponent();
        }
        else if (_bientot)
        {
            builder.OpenElement(20, "section");
            builder.AddAttribute(21, "class", "cadre");
            builder.OpenElement(22, "p");
            builder.AddAttribute(23, "class", "vide-grand");
            builder.AddContent(24, T.X("Bientôt : les billets Ironman arrivent sur le serveur."));
            builder.CloseElement();
            builder.CloseElement();
        }
        else if (_mes is { } mes)
        {
            // The invitations section appears only when there is at least one invitation.
            if (mes.CommeCoequipier is { Count: > 0 } invitations)
            {
                RendreInvitations(builder, invitations);
            }

            RendreMesBillets(builder, mes);

            if (mes.PeutDonner)
            {
                RendreDon(builder);
            }
        }

        builder.CloseElement();
    }

    /// <summary>Les Ironmans où l'on a été choisi comme coéquipier.</summary>
    private void RendreInvitations(RenderTreeBuilder builder, IReadOnlyList<InvitationCoequipier> invitations)
    {
        builder.OpenElement(25, "section");
        builder.AddAttribute(26, "class", "cadre");
        builder.OpenElement(27, "h2");
        builder.AddAttribute(28, "class", "titre");
        builder.AddContent(29, T.X("On t'a choisi comme coéquipier"));
        builder.CloseElement();

        builder.OpenElement(31, "ul");
        builder.AddAttribute(32, "class", "liste");
        foreach (InvitationCoequipier inv in invitations)
        {
            string quand = inv.Ironman is null
                ? ""
                : inv.Ironman.Debut.ToLocalTime().ToString("dddd d MMMM, HH:mm");

            builder.OpenElement(33, "li");
            builder.OpenElement(34, "span");
            builder.AddAttribute(35, "class", "liste-corps");
            builder.AddContent(36, T.F("{0} t'a choisi pour l'Ironman « {1} » ({2}). Paie ta place pour que l'équipe soit inscrite.",
                inv.De ?? "—", inv.Ironman?.Nom ?? "—", quand));
            builder.CloseElement();

            builder.OpenElement(38, "button");
            builder.AddAttribute(39, "class", "bouton");
            builder.AddAttribute(40, "type", "button");
            builder.AddAttribute(41, "disabled", Occupe);
            // The `foreach` variable is a fresh variable per iteration, so each button's lambda
            // keeps its own invitation `Id`.
            builder.AddAttribute(42, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => PayerMaPlace(inv.Id)));
            builder.AddContent(43, T.X("Payer ma place"));
            builder.CloseElement();

            builder.OpenElement(45, "button");
            builder.AddAttribute(46, "class", "bouton-plume");
            builder.AddAttribute(47, "type", "button");
            builder.AddAttribute(48, "disabled", Occupe);
            builder.AddAttribute(49, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Refuser(inv.Id)));
            builder.AddContent(50, T.X("Refuser"));
            builder.CloseElement();
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.CloseElement();
    }

    /// <summary>Les billets reçus par le membre.</summary>
    private void RendreMesBillets(RenderTreeBuilder builder, MesBilletsDonnes mes)
    {
        builder.OpenElement(51, "section");
        builder.AddAttribute(52, "class", "cadre");
        builder.OpenElement(53, "h2");
        builder.AddAttribute(54, "class", "titre");
        builder.AddContent(55, T.X("Mes billets"));
        builder.CloseElement();

        // The empty message is added, but the `ul` is still rendered, empty.
        if (mes.Billets.Count == 0)
        {
            builder.OpenElement(56, "p");
            builder.AddAttribute(57, "class", "vide");
            builder.AddContent(58, T.X("Aucun billet offert pour l'instant."));
            builder.CloseElement();
        }

        builder.OpenElement(59, "ul");
        builder.AddAttribute(60, "class", "liste billets-donnes");
        foreach (BilletDonne billet in mes.Billets)
        {
            RendreBillet(builder, billet);
        }
        builder.CloseElement();
        builder.CloseElement();
    }

    private void RendreBillet(RenderTreeBuilder builder, BilletDonne billet)
    {
        builder.OpenElement(61, "li");
        builder.OpenElement(62, "div");
        builder.AddAttribute(63, "class", "liste-corps");

        builder.OpenElement(64, "strong");
        // A ticket with no sender is shown as offered by the site.
        builder.AddContent(65, T.F("Offert par {0}", billet.De ?? "SydaRio"));
        builder.CloseElement();

        builder.OpenElement(67, "span");
        builder.AddAttribute(68, "class", "sous-texte");
        builder.AddMarkupContent(69, " · ");
        builder.AddContent(70, string.Join(", ", billet.Formats ?? Array.Empty<string>()));
        builder.AddContent(71, billet.Recu is DateTimeOffset recu
            ? " · " + recu.ToLocalTime().ToString("d MMM")
            : "");
        builder.CloseElement();

        if (!string.IsNullOrEmpty(billet.Message))
        {
            builder.OpenElement(72, "p");
            builder.AddAttribute(73, "class", "texte-regles");
            builder.AddMarkupContent(74, "« ");
            builder.AddContent(75, billet.Message);
            builder.AddMarkupContent(76, " »");
            builder.CloseElement();
        }

        // Any status other than these two, including unknown ones, shows the choice form.
        switch (billet.Statut)
        {
            case "utilise":
                builder.OpenElement(77, "p");
                builder.AddAttribute(78, "class", "etiquette vert");
                builder.AddContent(79, T.F("Utilisé : {0}", billet.Ironman?.Nom ?? "—"));
                builder.CloseElement();
                break;

            case "attente_coequipier":
                builder.OpenElement(80, "p");
                builder.AddContent(81, T.F("En attente de ton coéquipier ({0}) pour « {1} ».",
                    billet.Coequipier ?? "—", billet.Ironman?.Nom ?? "—"));
                builder.CloseElement();

                builder.OpenElement(83, "button");
                builder.AddAttribute(84, "class", "bouton-plume");
                builder.AddAttribute(85, "type", "button");
                builder.AddAttribute(86, "disabled", Occupe);
                builder.AddAttribute(87, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Annuler(billet.Id)));
                builder.AddContent(88, T.X("Changer d'idée"));
                builder.CloseElement();
                break;

            default:
                RendreChoix(builder, billet);
                break;
        }

        builder.CloseElement();
        builder.CloseElement();
    }

    /// <summary>Le choix de l'Ironman (et du coéquipier) pour un billet libre.</summary>
    private void RendreChoix(RenderTreeBuilder builder, BilletDonne billet)
    {
        IReadOnlyList<IronmanRef>? choix = billet.Choix;
        // With no choices, the ticket either waits for a series final (when `Serie` has a value)
        // or for an Ironman to open. The method stops there, so no select or button is rendered.
        if (choix is null || choix.Count <= 0)
        {
            builder.OpenElement(89, "p");
            builder.AddAttribute(90, "class", "sous-texte");
            builder.AddContent(91, billet.Serie.HasValue
                ? T.X("Il vaut pour la finale de la série : tu seras prévenu dès qu'elle est annoncée.")
                : T.X("Aucun Ironman ouvert pour ce billet pour l'instant."));
            builder.CloseElement();
            return;
        }

        // Falls back to the first choice until the member picks another. If a stored pick is no
        // longer in the list after a reload, the next line falls back to the first entry as well,
        // so the form always shows an Ironman that is actually offered.
        long choisi = _choix.GetValueOrDefault(billet.Id, choix[0].Id);
        IronmanRef iron = choix.FirstOrDefault(x => x.Id == choisi) ?? choix[0];
        // Any format other than "1v1" counts as a team format, and a team format requires a
        // teammate before the ticket can be used.
        bool enEquipe = iron.Format != "1v1";

        builder.OpenElement(92, "div");
        builder.AddAttribute(93, "class", "grille-2");

        builder.OpenElement(94, "label");
        builder.AddAttribute(95, "class", "champ");
        builder.OpenElement(96, "span");
        builder.AddContent(97, T.X("Pour quel Ironman ?"));
        builder.CloseElement();
        builder.OpenElement(99, "select");
        // Set explicitly because `_choix` has no entry until the first change. Without it, the
        // select could show a different option than the one `Utiliser` would send.
        builder.AddAttribute(100, "value", choisi);
        builder.AddAttribute(101, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, (ChangeEventArgs e) =>
        {
            // Every option value is an `IronmanRef.Id` rendered just below, so parsing it back as
            // a long matches an entry in `choix`.
            _choix[billet.Id] = long.Parse(e.Value!.ToString()!);
        }));
        foreach (IronmanRef option in choix)
        {
            builder.OpenElement(102, "option");
            builder.AddAttribute(103, "value", option.Id);
            builder.AddContent(104, option.Nom);
            builder.AddMarkupContent(105, " · ");
            builder.AddContent(106, option.Format);
            builder.AddMarkupContent(107, " · ");
            builder.AddContent(108, option.Debut.ToLocalTime().ToString("d MMM HH:mm"));
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.CloseElement();

        if (enEquipe)
        {
            builder.OpenElement(109, "label");
            builder.AddAttribute(110, "class", "champ");
            builder.OpenElement(111, "span");
            builder.AddContent(112, T.X("Ton coéquipier (nom, Riot ID ou matricule)"));
            builder.CloseElement();
            builder.OpenElement(114, "input");
            // The teammate is read back from `_coequipiers` on each render. It is stored per
            // ticket, so two team tickets keep separate entries.
            builder.AddAttribute(115, "value", _coequipiers.GetValueOrDefault(billet.Id, ""));
            builder.AddAttribute(116, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, (ChangeEventArgs e) =>
            {
                _coequipiers[billet.Id] = e.Value?.ToString() ?? string.Empty;
            }));
            // Limits the typed teammate to 60 characters in the browser only.
            builder.AddAttribute(117, "maxlength", "60");
            builder.CloseElement();
            builder.CloseElement();
        }
        builder.CloseElement();

        builder.OpenElement(119, "button");
        builder.AddAttribute(120, "class", "bouton");
        builder.AddAttribute(121, "type", "button");
        // `&&` binds tighter than `||`: the button is disabled while busy, or when a team format
        // has no teammate entered yet.
        builder.AddAttribute(122, "disabled",
            Occupe || enEquipe && string.IsNullOrWhiteSpace(_coequipiers.GetValueOrDefault(billet.Id)));
        builder.AddAttribute(123, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Utiliser(billet.Id, iron)));
        builder.AddContent(124, T.X("Utiliser ce billet"));
        builder.CloseElement();

        if (enEquipe)
        {
            builder.OpenElement(125, "p");
            builder.AddAttribute(126, "class", "sous-texte");
            builder.AddContent(127, T.X("Ton coéquipier reçoit un avis et paie sa place (ou utilise son propre billet)."));
            builder.CloseElement();
        }
    }

    /// <summary>Le formulaire de don et la liste des billets envoyés.</summary>
    private void RendreDon(RenderTreeBuilder builder)
    {
        builder.OpenElement(128, "section");
        builder.AddAttribute(129, "class", "cadre");
        builder.OpenElement(130, "h2");
        builder.AddAttribute(131, "class", "titre");
        builder.AddContent(132, T.X("Offrir un billet"));
        builder.CloseElement();

        builder.OpenElement(134, "p");
        builder.AddAttribute(135, "class", "sous-texte");
        builder.AddContent(136, T.X("Gratuit, 0 $ dans le pot. La personne reçoit un courriel et un avis ; sans compte, son billet l'attend."));
        builder.CloseElement();

        builder.OpenElement(138, "form");
        builder.AddAttribute(139, "class", "formulaire");
        builder.AddAttribute(140, "onsubmit", EventCallback.Factory.Create<EventArgs>(this, Donner));
        // Prevents the browser's native submit, so the form is handled only by `Donner` without a
        // page reload.
        builder.AddEventPreventDefaultAttribute(141, "onsubmit", true);

        builder.OpenElement(142, "div");
        builder.AddAttribute(143, "class", "grille-3");

        builder.OpenElement(144, "label");
        builder.AddAttribute(145, "class", "champ");
        builder.OpenElement(146, "span");
        builder.AddContent(147, T.X("À qui ? (nom, Riot ID, matricule ou courriel)"));
        builder.CloseElement();
        builder.OpenElement(148, "input");
        builder.AddAttribute(149, "maxlength", "120");
        builder.AddAttribute(150, "value", BindConverter.FormatValue(_destinataire));
        builder.AddAttribute(151, "onchange", EventCallback.Factory.CreateBinder(this, (string? valeur) => _destinataire = valeur ?? "", _destinataire));
        // Tells the renderer that `value` is the attribute updated by `onchange`, as `@bind` does,
        // so the browser's value is not overwritten mid-edit.
        builder.SetUpdatesAttributeName("value");
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(153, "label");
        builder.AddAttribute(154, "class", "champ");
        builder.OpenElement(155, "span");
        builder.AddContent(156, T.X("Combien (1 à 10)"));
        builder.CloseElement();
        builder.OpenElement(157, "input");
        builder.AddAttribute(158, "type", "number");
        builder.AddAttribute(159, "min", "1");
        builder.AddAttribute(160, "max", "10");
        builder.AddAttribute(161, "value", BindConverter.FormatValue(_quantite, System.Globalization.CultureInfo.InvariantCulture));
        // Invariant culture, so the number round-trips with the browser's number input whatever
        // the page culture is.
        builder.AddAttribute(162, "onchange", EventCallback.Factory.CreateBinder(this, (int valeur) => _quantite = valeur, _quantite, System.Globalization.CultureInfo.InvariantCulture));
        builder.SetUpdatesAttributeName("value");
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(164, "label");
        builder.AddAttribute(165, "class", "champ");
        builder.OpenElement(166, "span");
        builder.AddContent(167, T.X("Pour quel Ironman ?"));
        builder.CloseElement();
        builder.OpenElement(169, "select");
        builder.AddAttribute(170, "value", BindConverter.FormatValue(_ironmanDon));
        builder.AddAttribute(171, "onchange", EventCallback.Factory.CreateBinder(this, (long valeur) => _ironmanDon = valeur, _ironmanDon));
        builder.SetUpdatesAttributeName("value");
        builder.OpenElement(172, "option");
        builder.AddAttribute(173, "value", "0");
        builder.AddContent(174, T.X("Au choix de la personne"));
        builder.CloseElement();
        foreach (IronmanResume ironman in _avenir)
        {
            builder.OpenElement(175, "option");
            builder.AddAttribute(176, "value", ironman.Id);
            builder.AddContent(177, ironman.Nom);
            builder.AddMarkupContent(178, " · ");
            builder.AddContent(179, ironman.Format);
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(181, "div");
        builder.AddAttribute(182, "class", "ligne-actions");
        builder.OpenElement(183, "span");
        builder.AddContent(184, T.X("Formats permis :"));
        builder.CloseElement();
        // Same two formats as the defaults in `_formats`. A format added on one side only would
        // never be checked or never be offered.
        foreach (string format in new[] { "1v1", "2v2" })
        {
            builder.OpenElement(185, "label");
            builder.AddAttribute(186, "class", "case case-ligne");
            builder.OpenElement(187, "input");
            builder.AddAttribute(188, "type", "checkbox");
            builder.AddAttribute(189, "checked", _formats.Contains(format));
            builder.AddAttribute(190, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, (ChangeEventArgs e) =>
            {
                // A checkbox change carries a bool value, so the cast holds for these inputs.
                if ((bool)e.Value!)
                {
                    _formats.Add(format);
                }
                else
                {
                    _formats.Remove(format);
                }
            }));
            builder.CloseElement();
            builder.AddContent(191, format);
            builder.CloseElement();
        }
        builder.AddMarkupContent(192, "<span>·</span>");

        builder.OpenElement(193, "label");
        builder.AddAttribute(194, "class", "case case-ligne");
        builder.OpenElement(195, "input");
        builder.AddAttribute(196, "type", "radio");
        builder.AddAttribute(197, "name", "signature");
        builder.AddAttribute(198, "checked", _signature == "maison");
        // Both radios share the name "signature", so the browser keeps only one checked.
        // `_signature` holds "maison" or "moi".
        builder.AddAttribute(199, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, () => { _signature = "maison"; }));
        builder.CloseElement();
        builder.AddContent(200, "SydaRio");
        builder.CloseElement();

        builder.OpenElement(202, "label");
        builder.AddAttribute(203, "class", "case case-ligne");
        builder.OpenElement(204, "input");
        builder.AddAttribute(205, "type", "radio");
        builder.AddAttribute(206, "name", "signature");
        builder.AddAttribute(207, "checked", _signature == "moi");
        builder.AddAttribute(208, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, () => { _signature = "moi"; }));
        builder.CloseElement();
        builder.AddContent(209, T.X("Mon nom"));
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(211, "label");
        builder.AddAttribute(212, "class", "champ");
        builder.OpenElement(213, "span");
        builder.AddContent(214, T.X("Un mot (facultatif)"));
        builder.CloseElement();
        builder.OpenElement(215, "input");
        builder.AddAttribute(216, "maxlength", "300");
        builder.AddAttribute(217, "value", BindConverter.FormatValue(_messageDon));
        builder.AddAttribute(218, "onchange", EventCallback.Factory.CreateBinder(this, (string? valeur) => _messageDon = valeur ?? "", _messageDon));
        builder.SetUpdatesAttributeName("value");
        builder.CloseElement();
        builder.CloseElement();

        // Mirrors the form's rules. The trimmed recipient needs at least 3 characters, at least
        // one format must be checked, and the quantity must be 1 to 10. The input's `min`/`max` do
        // not stop a typed value from reaching `_quantite` through the binder, so the range is
        // checked here too.
        bool desactive = Occupe
            || _destinataire.Trim().Length < 3
            || _formats.Count == 0
            || _quantite < 1 || _quantite > 10;

        builder.OpenElement(220, "button");
        builder.AddAttribute(221, "class", "bouton");
        builder.AddAttribute(222, "type", "submit");
        builder.AddAttribute(223, "disabled", desactive);
        builder.AddContent(224, T.X("Offrir"));
        builder.CloseElement();
        builder.CloseElement();

        if (_envoyes is { Count: > 0 } envoyes)
        {
            builder.OpenElement(225, "h3");
            builder.AddAttribute(226, "class", "sous-titre");
            builder.AddContent(227, T.X("Billets envoyés"));
            builder.CloseElement();

            builder.OpenElement(229, "ul");
            builder.AddAttribute(230, "class", "liste");
            foreach (BilletDonne envoye in envoyes)
            {
                builder.OpenElement(231, "li");
                builder.OpenElement(232, "span");
                builder.AddAttribute(233, "class", "liste-corps");
                // A sent ticket with no recipient shows "—".
                builder.AddContent(234, envoye.A ?? "—");
                builder.AddMarkupContent(235, " · ");
                builder.AddContent(236, string.Join(", ", envoye.Formats ?? Array.Empty<string>()));
                builder.AddMarkupContent(237, " · ");
                builder.AddContent(238, NomStatut(envoye.Statut));
                builder.AddContent(239, envoye.Ironman is not null ? " · " + envoye.Ironman.Nom : "");
                builder.CloseElement();

                // Only tickets still "ouvert" can be withdrawn. Used or pending ones show no
                // button.
                if (envoye.Statut == "ouvert")
                {
                    builder.OpenElement(240, "button");
                    builder.AddAttribute(241, "class", "lien-plume danger");
                    builder.AddAttribute(242, "type", "button");
                    builder.AddAttribute(243, "disabled", Occupe);
                    builder.AddAttribute(244, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Retirer(envoye.Id)));
                    builder.AddContent(245, T.X("Retirer"));
                    builder.CloseElement();
                }
                builder.CloseElement();
            }
            builder.CloseElement();
        }
        builder.CloseElement();
    }

    protected override async Task ChargerAsync()
    {
        // Reset on every load, so a later load that succeeds shows the tickets again.
        _bientot = false;
        try
        {
            _mes = await Api.MesBilletsDonnesAsync();
        }
        catch (ApiErreur ex) when (ex.Code == "bientot")
        {
            // `_mes` is left as it was on this path. `BuildRenderTree` checks `_bientot` before
            // `_mes`, so stale tickets are not shown.
            _bientot = true;
            return;
        }

        if (_mes.PeutDonner)
        {
            try
            {
                _envoyes = (await Api.BilletsEnvoyesAsync()).Billets;
            }
            catch (ApiErreur)
            {
                // A failure here only hides the list of sent tickets, because it is rendered only
                // when non-empty. The rest of the page still loads.
                _envoyes = null;
            }

            // Les Ironmans pour lesquels on peut choisir d'aller, côté
            // formulaire de don.
            try
            {
                IReadOnlyList<IronmanResume> lesIrons = await Api.IronmansAsync("a-venir");
                // Only Ironmans in the "inscriptions" state can be preset in the gift form.
                _avenir = lesIrons.Where(i => i.Etat == "inscriptions").ToList();
            }
            catch (ApiErreur)
            {
                // On failure, the select keeps only the "recipient's choice" option.
                _avenir = [];
            }
        }
    }

    /// <summary>Consomme un billet pour un Ironman. En course, l'invitation
    /// part aussitôt et le billet attend la confirmation du coéquipier.</summary>
    private async Task Utiliser(long billet, IronmanRef iron)
    {
        // A 1v1 always sends no teammate, even if one was typed earlier for a team Ironman on the
        // same ticket.
        string? coequipier = iron.Format == "1v1"
            ? null
            : _coequipiers.GetValueOrDefault(billet)?.Trim();

        string? statut = null;
        // The lambda captures the status returned by the call. It is read only when `Agir` returns
        // true.
        if (await Agir(async () => statut = await Api.UtiliserBilletDonneAsync(
            billet, iron.Id, coequipier)))
        {
            // Any status other than "inscrit" is shown as waiting for the teammate.
            Info = statut == "inscrit"
                ? T.F("Tu es inscrit à « {0} » !", iron.Nom)
                : T.X("Ton coéquipier est prévenu : l'équipe est inscrite dès qu'il paie sa place.");
            await RechargerAsync();
        }
    }

    /// <summary>Reprend le billet en attente du coéquipier.</summary>
    private async Task Annuler(long billet)
    {
        if (await Agir(() => Api.AnnulerBilletDonneAsync(billet),
                       T.X("Ton billet est de nouveau libre.")))
        {
            await RechargerAsync();
        }
    }

    /// <summary>Le coéquipier paie sa place pour que l'équipe soit inscrite.</summary>
    private async Task PayerMaPlace(long billet)
    {
        ResultatAchat? resultat = null;
        // Stops both when `Agir` returns false and when the call returned no result, so `resultat`
        // is never read while null below.
        if (!await Agir(async () => resultat = await Api.PayerMaPlaceCoequipierAsync(billet))
            || resultat is null)
        {
            return;
        }

        if (resultat.Statut == "inscrit")
        {
            Info = T.X("Ton équipe est inscrite !");
            await RechargerAsync();
        }
        else if (Uri.TryCreate(resultat.Url, UriKind.Absolute, out Uri? urlPaiement)
            && PagesStripe.EstPaiement(urlPaiement))
        {
            Info = T.X("Le paiement s'ouvre (connecté au site, puis Stripe). Reviens ici une fois payé.");
            // Shows the notice first, then hands both the return path and the Stripe URL to
            // `Site`.
            await Site.OuvrirPuisAsync("/billets-ironman", urlPaiement);
        }
        else
        {
            // Garde : on n'ouvre que du Stripe — sa carte n'ira jamais ailleurs.
            Journal.Noter(new InvalidOperationException("Adresse de paiement refusée (pas checkout.stripe.com)."), "Billet donné : ma place");
            Erreur = T.X("Le paiement n'a pas pu s'ouvrir en toute sécurité. Réessaie plus tard ou écris au support.");
        }
    }

    /// <summary>Le coéquipier refuse l'invitation.</summary>
    private async Task Refuser(long billet)
    {
        if (await Agir(() => Api.RefuserCoequipierAsync(billet), T.X("Invitation refusée.")))
        {
            await RechargerAsync();
        }
    }

    private async Task Donner()
    {
        // `_ironmanDon` 0 becomes null, meaning the recipient chooses. A blank message also
        // becomes null. `[.. _formats]` builds a new collection, so toggling boxes afterwards does
        // not alter the request.
        NouveauBilletDonne demande = new(
            _destinataire.Trim(),
            [.. _formats],
            _ironmanDon > 0 ? _ironmanDon : null,
            _quantite,
            _signature,
            string.IsNullOrWhiteSpace(_messageDon) ? null : _messageDon.Trim());

        if (await Agir(() => Api.DonnerBilletsAsync(demande),
                       T.F("Billet(s) offert(s) à {0}.", demande.Destinataire)))
        {
            // Only the recipient, message, quantity and Ironman are reset. The checked formats and
            // the signature carry over to the next gift.
            _destinataire = "";
            _messageDon = "";
            _quantite = 1;
            _ironmanDon = 0;
            await RechargerAsync();
        }
    }

    private async Task Retirer(long billet)
    {
        if (await Agir(() => Api.RetirerBilletDonneAsync(billet), T.X("Billet retiré.")))
        {
            await RechargerAsync();
        }
    }

    /// <summary>Le nom d'un statut, relu en clair.</summary>
    private static string NomStatut(string s) => s switch
    {
        "utilise" => T.X("utilisé"),
        "attente_coequipier" => T.X("attend le coéquipier"),
        _ => T.X("pas encore utilisé"),
    };
}
