using garnevan.sydario.com.Components.Grimoire;
using garnevan.sydario.com.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using System;
using System.Linq;
using System.Text.Json;

namespace garnevan.sydario.com.Components.Pages;

public partial class Genea : PageGrimoire, IAsyncDisposable
{
    #region Onglets

    /// <summary>
    /// Onglet « 👥 Les membres » : la liste de tous les membres et le choix en lot.
    /// Liste réservée au Forfait Parfait.
    /// </summary>
    private RenderFragment ListeMembres(MonArbre m) => __builder =>
    {
        if (!m.Mine.Premium)
        {
            __builder.OpenElement(0, "p");
            __builder.AddAttribute(1, "class", "vide");
            __builder.AddContent(2, T.X("La liste de tous les membres et le choix en lot sont compris dans le Forfait Parfait (La bourse)."));
            __builder.CloseElement();
            return;
        }
        __builder.OpenElement(3, "div");
        __builder.AddAttribute(4, "class", "genea-filtres");
        __builder.OpenElement(5, "span");
        __builder.AddContent(6, T.F("{0} coché(s)", _coches.Count));
        __builder.CloseElement();
        __builder.OpenElement(7, "select");
        __builder.AddAttribute(8, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, Lot));
        __builder.AddAttribute(9, "disabled", _coches.Count == 0 || Occupe);
        __builder.OpenElement(10, "option");
        __builder.AddAttribute(11, "value");
        __builder.AddContent(12, T.X("Tous les cochés sont…"));
        __builder.CloseElement();
        foreach (var (code, libelle) in m.Genres)
        {
            __builder.OpenElement(13, "option");
            __builder.AddAttribute(14, "value", code);
            __builder.AddContent(15, libelle);
            __builder.CloseElement();
        }
        __builder.CloseElement();
        __builder.CloseElement();
        __builder.OpenElement(16, "ul");
        __builder.AddAttribute(17, "class", "liste genea-rangees");
        foreach (var membre in m.Mine.Members ?? [])
        {
            var id = membre.Id;
            __builder.OpenElement(18, "li");
            __builder.OpenElement(19, "input");
            __builder.AddAttribute(20, "type", "checkbox");
            __builder.AddAttribute(21, "checked", _coches.Contains(id));
            __builder.AddAttribute(22, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this,
                (ChangeEventArgs e) => Cocher(id, e)));
            __builder.AddAttribute(23, "aria-label", T.X("Cocher"));
            __builder.CloseElement();
            __builder.OpenElement(24, "span");
            __builder.AddAttribute(25, "class", "liste-corps");
            __builder.OpenElement(26, "strong");
            __builder.AddContent(27, membre.Name);
            __builder.CloseElement();
            __builder.AddContent(28, " ");
            __builder.OpenElement(29, "small");
            __builder.AddAttribute(30, "class", "sous-texte");
            __builder.AddContent(31, membre.Games > 0
                ? T.F("{0} partie(s) ensemble", membre.Games)
                : "");
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.AddContent(32, SelectGenre(membre.Kind, (e) => Brouillon(id, e)));
            __builder.CloseElement();
        }
        __builder.CloseElement();
    };

#if false // Hors construction : ListeParties n'appelle que des membres qui n'existent nulle part (Mine.Lobbies, _coches…).
    /// <summary>
    /// Onglet « Parties » : par partie, ses joueurs (statut, nombre d'entrées, lien),
    /// à cocher, classer, fermer ou détacher.
    /// </summary>
    private RenderFragment ListeParties(MonArbre m) => __builder =>
    {
        if ((m.Mine.Lobbies ?? []).Count <= 0)
        {
            __builder.OpenElement(0, "p");
            __builder.AddAttribute(1, "class", "vide");
            __builder.AddContent(2, T.X("Aucune partie dans le mur."));
            __builder.CloseElement();
            return;
        }
        __builder.OpenElement(3, "div");
        __builder.AddAttribute(4, "class", "genea-filtres");
        __builder.OpenElement(5, "span");
        __builder.AddContent(6, T.F("{0} coché(s)", _coches.Count));
        __builder.CloseElement();
        __builder.OpenElement(7, "button");
        __builder.AddAttribute(8, "class", "lien-plume");
        __builder.AddAttribute(9, "type", "button");
        __builder.AddAttribute(10, "disabled", _coches.Count == 0 || Occupe);
        __builder.AddAttribute(11, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, FermerParties));
        __builder.AddContent(12, T.X("Fermer la box des parties"));
        __builder.CloseElement();
        __builder.OpenElement(13, "button");
        __builder.AddAttribute(14, "class", "lien-plume");
        __builder.AddAttribute(15, "type", "button");
        __builder.AddAttribute(16, "disabled", _coches.Count == 0 || Occupe);
        __builder.AddAttribute(17, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Classer));
        __builder.AddContent(18, T.X("Classer"));
        __builder.CloseElement();
        __builder.CloseElement();
        foreach (var partie in m.Mine.Lobbies ?? [])
        {
            var id = partie.Id;
            __builder.OpenElement(19, "section");
            __builder.AddAttribute(20, "class", "carte");
            __builder.OpenElement(21, "h3");
            __builder.AddAttribute(22, "class", "titre");
            __builder.AddContent(23, T.FIntl("{0, date, MMM dd @ HH:mm:ss}", partie.Date));
            __builder.CloseElement();
            __builder.OpenElement(24, "ul");
            __builder.AddAttribute(25, "class", "liste genea-rangees");
            foreach (var j in partie.Players ?? [])
            {
                var qui = j.Name;
                __builder.OpenElement(26, "li");
                __builder.OpenElement(27, "input");
                __builder.AddAttribute(28, "type", "checkbox");
                __builder.AddAttribute(29, "checked", _coches.Contains(id));
                __builder.AddAttribute(30, "disabled", Occupe);
                __builder.AddAttribute(31, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this,
                    (ChangeEventArgs e) => Cocher(id, e)));
                __builder.AddAttribute(32, "aria-label", T.X("Cocher"));
                __builder.CloseElement();
                __builder.OpenElement(33, "span");
                __builder.AddAttribute(34, "class", "liste-corps");
                __builder.OpenElement(35, "strong");
                __builder.AddContent(36, qui);
                __builder.CloseElement();
                if (!string.IsNullOrEmpty(j.Status))
                {
                    __builder.OpenElement(37, "small");
                    __builder.AddAttribute(38, "class", "sous-texte");
                    __builder.AddContent(39, Statut(j.Status));
                    __builder.CloseElement();
                }
                __builder.OpenElement(40, "small");
                __builder.AddAttribute(41, "class", "sous-texte");
                __builder.AddAttribute(42, "style", "color:gold");
                __builder.AddContent(43, $"{CompteEntrees(j):n0}");
                __builder.CloseElement();
                if (j.Link != null && j.Link.Value.TryGetProperty("replay", out var r) && r.ValueKind == JsonValueKind.String)
                {
                    var lien = r.GetString();
                    __builder.OpenElement(44, "a");
                    __builder.AddAttribute(45, "class", "lien-plume");
                    __builder.AddAttribute(46, "href", lien);
                    __builder.AddAttribute(47, "target", "_blank");
                    __builder.AddAttribute(48, "rel", "noopener noreferrer");
                    __builder.AddContent(49, T.X("Lien"));
                    __builder.CloseElement();
                }
                __builder.OpenElement(50, "button");
                __builder.AddAttribute(51, "class", "lien-plume");
                __builder.AddAttribute(52, "type", "button");
                __builder.AddAttribute(53, "disabled", Occupe);
                __builder.AddAttribute(54, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this,
                    (MouseEventArgs e) => Detach(qui)));
                __builder.AddContent(55, T.X("Détacher"));
                __builder.CloseElement();
                __builder.CloseElement();
                __builder.CloseElement();
            }
            __builder.CloseElement();
            __builder.CloseElement();
        }
        if (_toutVu && !_seauPlein)
        {
            __builder.OpenElement(56, "p");
            __builder.AddAttribute(57, "class", "vide");
            __builder.AddContent(58, T.X("Tout le mur est là."));
            __builder.CloseElement();
        }
        else
        {
            __builder.OpenElement(59, "p");
            __builder.AddAttribute(60, "class", "vide");
            __builder.AddContent(61, T.X("Fini de descendre : la mise à jour continue pour charger le mur suivant."));
            __builder.CloseElement();
        }
    };

    /// <summary>
    /// Onglet « ⛓️ Liste noire » : les visées, l'inscrit nommé ou non, le retrait.
    /// </summary>
#endif

    /// <summary>
    /// Onglet « ⛓️ Liste noire » : les visées, l'inscrit nommé ou non, le retrait.
    /// </summary>
    private RenderFragment ListeNoire(MonArbre m) => __builder =>
    {
        __builder.OpenElement(0, "p");
        __builder.AddAttribute(1, "class", "sous-texte");
        __builder.AddContent(2, T.X("« Ne plus jamais jouer avec » : ta liste noire personnelle. Jamais dessinée dans l'arbre, jamais annoncée."));
        __builder.CloseElement();
        if ((m.Mine.Black ?? null) is not { Count: > 0 })
        {
            __builder.OpenElement(3, "p");
            __builder.AddAttribute(4, "class", "vide");
            __builder.AddContent(5, T.X("Ta liste noire est vide."));
            __builder.CloseElement();
        }
        __builder.OpenElement(6, "ul");
        __builder.AddAttribute(7, "class", "liste genea-rangees");
        foreach (var noir in m.Mine.Black ?? [])
        {
            __builder.OpenElement(8, "li");
            __builder.OpenElement(9, "span");
            __builder.AddAttribute(10, "class", "liste-corps");
            __builder.OpenElement(11, "strong");
            __builder.AddContent(12, noir.Name);
            __builder.CloseElement();
            __builder.AddContent(13, noir.Member ? "" : T.X(" (pas inscrit)"));
            __builder.CloseElement();
            __builder.OpenElement(14, "button");
            __builder.AddAttribute(15, "class", "lien-plume");
            __builder.AddAttribute(16, "type", "button");
            __builder.AddAttribute(17, "disabled", Occupe);
            __builder.AddAttribute(18, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this,
                () => Debannir(noir)));
            __builder.AddContent(19, T.X("Retirer de ma liste noire"));
            __builder.CloseElement();
            __builder.CloseElement();
        }
        __builder.CloseElement();
    };

    /// <summary>
    /// Onglet « ⚙️ Réglages » : défi du jour, année de départ, partage, branche, participation.
    /// </summary>
    private RenderFragment Reglages(MonArbre m) => __builder =>
    {
        var branches = (m.Mine.Wall ?? "").Split(',', StringSplitOptions.RemoveEmptyEntries);
        _annee = _annee != 0 ? _annee : (m.Mine.Since ?? m.Mine.Guess ?? DateTime.Now.Year);
        __builder.OpenElement(0, "div");
        __builder.AddAttribute(1, "class", "grille-2");
        __builder.OpenElement(2, "div");
        __builder.OpenElement(3, "h3");
        __builder.AddAttribute(4, "class", "sous-titre");
        __builder.AddContent(5, T.X("Le défi du jour"));
        __builder.CloseElement();
        if (m.Mine.Day is { } jour)
        {
            __builder.OpenElement(6, "p");
            __builder.AddContent(7, T.F("{0} / {1} personnes classées aujourd'hui · série :", Math.Min(jour.Today, jour.Goal), jour.Goal));
            __builder.AddContent(8, " ");
            __builder.OpenElement(9, "strong");
            __builder.AddContent(10, T.F("{0} jour(s)", jour.Streak));
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.OpenElement(11, "div");
            __builder.AddAttribute(12, "class", "genea-barre");
            __builder.OpenElement(13, "i");
            __builder.AddAttribute(14, "style", $"width: {Math.Min(100, jour.Today * 100 / Math.Max(1, jour.Goal))}%");
            __builder.CloseElement();
            __builder.CloseElement();
        }
        __builder.OpenElement(15, "p");
        __builder.AddAttribute(16, "class", "sous-texte");
        __builder.AddContent(17, T.F("Tisserand : {0} personne(s) classée(s) en tout. Badges à 10, 50 et 200, puis après 7 et 30 jours de défi de suite.", m.Mine.Classified));
        __builder.CloseElement();

        __builder.OpenElement(18, "h3");
        __builder.AddAttribute(19, "class", "sous-titre");
        __builder.AddContent(20, T.X("Depuis quand je joue à LoL"));
        __builder.CloseElement();
        if (m.Mine.SinceLocked && m.Mine.Since is { } depuis)
        {
            __builder.OpenElement(21, "p");
            __builder.AddMarkupContent(22, "🎮 Je joue à LoL depuis ");
            __builder.AddContent(23, depuis);
            __builder.AddMarkupContent(24, " 🔒 ");
            __builder.OpenElement(25, "small");
            __builder.AddAttribute(26, "class", "sous-texte");
            __builder.AddContent(27, T.X("Confirmé : ce choix ne change plus."));
            __builder.CloseElement();
            __builder.CloseElement();
        }
        else
        {
            __builder.OpenElement(28, "div");
            __builder.AddAttribute(29, "class", "ligne-actions");
            __builder.OpenElement(30, "select");
            __builder.AddAttribute(31, "value", BindConverter.FormatValue(_annee));
            __builder.AddAttribute(32, "onchange", EventCallback.Factory.CreateBinder(this, (int valeur) => _annee = valeur, _annee));
            __builder.SetUpdatesAttributeName("value");
            for (var a = DateTime.Now.Year; a >= 2009; a--)
            {
                __builder.OpenElement(33, "option");
                __builder.AddAttribute(34, "value", a);
                __builder.AddContent(35, a);
                __builder.CloseElement();
            }
            __builder.CloseElement();
            __builder.OpenElement(36, "button");
            __builder.AddAttribute(37, "class", "bouton-plume");
            __builder.AddAttribute(38, "type", "button");
            __builder.AddAttribute(39, "disabled", Occupe);
            __builder.AddAttribute(40, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, DemanderDepuis));
            __builder.AddContent(41, T.X("Confirmer"));
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.OpenElement(42, "p");
            __builder.AddAttribute(43, "class", "sous-texte");
            __builder.AddContent(44, m.Mine.Guess is { } suppose ? T.F("Tes parties gardées remontent à {0}.", suppose) + " " : "");
            __builder.AddContent(45, T.X("Une fois confirmé, ce choix ne pourra plus jamais être changé."));
            __builder.CloseElement();
        }
        __builder.CloseElement();
        __builder.OpenElement(46, "div");
        __builder.OpenElement(47, "h3");
        __builder.AddAttribute(48, "class", "sous-titre");
        __builder.AddContent(49, T.X("Partager mon Généa-LoL"));
        __builder.CloseElement();
        foreach (var (mode, libelle) in m.Partages)
        {
            __builder.OpenElement(50, "label");
            __builder.AddAttribute(51, "class", "case case-ligne");
            __builder.OpenElement(52, "input");
            __builder.AddAttribute(53, "type", "radio");
            __builder.AddAttribute(54, "name", "partage");
            __builder.AddAttribute(55, "checked", m.Mine.Share == mode);
            __builder.AddAttribute(56, "disabled", Occupe);
            __builder.AddAttribute(57, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, () => ChoisirPartage(mode)));
            __builder.CloseElement();
            __builder.AddContent(58, libelle);
            __builder.CloseElement();
        }
        __builder.OpenElement(59, "p");
        __builder.AddAttribute(60, "class", "sous-texte");
        __builder.AddContent(61, T.X("Partager (entre amis ou public) est compris dans le Forfait Parfait. Révocable en tout temps."));
        __builder.CloseElement();

        __builder.OpenElement(62, "h3");
        __builder.AddAttribute(63, "class", "sous-titre");
        __builder.AddContent(64, T.X("Mon Généa-LoL sur mon mur"));
        __builder.CloseElement();
        foreach (var (branche, info) in m.Branches)
        {
            __builder.OpenElement(65, "label");
            __builder.AddAttribute(66, "class", "case case-ligne");
            __builder.OpenElement(67, "input");
            __builder.AddAttribute(68, "type", "checkbox");
            __builder.AddAttribute(69, "checked", branches.Contains(branche));
            __builder.AddAttribute(70, "disabled", Occupe);
            __builder.AddAttribute(71, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, () => BasculerBranche(branche)));
            __builder.CloseElement();
            __builder.AddContent(72, NomBranche(branche, info));
            __builder.CloseElement();
        }
        __builder.OpenElement(73, "button");
        __builder.AddAttribute(74, "class", "bouton-plume");
        __builder.AddAttribute(75, "type", "button");
        __builder.AddAttribute(76, "disabled", Occupe);
        __builder.AddAttribute(77, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, LienProfil));
        __builder.AddContent(78, T.X("Ajouter « Mon Généa-LoL » à mes liens"));
        __builder.CloseElement();

        __builder.OpenElement(79, "h3");
        __builder.AddAttribute(80, "class", "sous-titre");
        __builder.AddContent(81, T.X("Participer"));
        __builder.CloseElement();
        __builder.OpenElement(82, "p");
        __builder.AddContent(83, m.Choix == "oui" ? T.X("Tu es dans l'arbre.") : T.X("Tu n'es pas dans l'arbre (anonyme)."));
        __builder.CloseElement();
        __builder.OpenElement(84, "button");
        __builder.AddAttribute(85, "class", "bouton-plume");
        __builder.AddAttribute(86, "type", "button");
        __builder.AddAttribute(87, "disabled", Occupe);
        __builder.AddAttribute(88, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, BasculerParticipation));
        __builder.AddContent(89, m.Choix == "oui" ? T.X("Quitter l'arbre (redevenir anonyme)") : T.X("Entrer dans l'arbre"));
        __builder.CloseElement();
        __builder.CloseElement();
        __builder.CloseElement();
    };
    #endregion

    #region Zoom

    private RenderFragment CoteZoom(ZoomEtat z) => __builder =>
    {
        var d = z.Donnees;
        if (z.Sorte == "personne")
        {
            var cible = d.GetProperty("target");
            __builder.OpenElement(0, "h3");
            __builder.AddAttribute(1, "class", "titre");
            __builder.AddContent(2, cible.GetProperty("name").GetString());
            __builder.CloseElement();
            if (cible.TryGetProperty("since", out var jsince) && jsince.ValueKind == JsonValueKind.Number)
            {
                __builder.OpenElement(3, "p");
                __builder.AddAttribute(4, "class", "sous-texte");
                __builder.AddMarkupContent(5, "🎮 ");
                __builder.AddContent(6, T.F("Joue depuis {0}", jsince.GetInt32()));
                __builder.CloseElement();
            }
            __builder.OpenElement(7, "div");
            __builder.AddAttribute(8, "class", "genea-boite");
            __builder.OpenElement(9, "strong");
            __builder.AddContent(10, T.X("🧭 Le chemin entre vous"));
            __builder.CloseElement();
            __builder.OpenElement(11, "small");
            __builder.AddContent(12, Chemin(d));
            __builder.CloseElement();
            __builder.CloseElement();
            if (d.TryGetProperty("link", out var lien))
            {
                __builder.OpenElement(13, "div");
                __builder.AddAttribute(14, "class", "genea-boite");
                __builder.OpenElement(15, "strong");
                __builder.AddContent(16, Statut(lien.GetProperty("status").GetString()));
                __builder.CloseElement();
                if (Texte(lien, "mine") is { Length: > 0 } genre)
                {
                    __builder.OpenElement(17, "small");
                    __builder.AddContent(18, T.F("Toi : {0}", NomGenre(genre)));
                    __builder.CloseElement();
                }
                if (lien.TryGetProperty("met", out var fixe) && fixe.ValueKind == JsonValueKind.Number)
                {
                    __builder.OpenElement(19, "small");
                    __builder.AddContent(20, T.F("Connu en {0}", fixe.GetInt32()));
                    __builder.CloseElement();
                }
                if (Texte(lien, Comment) is { Length: > 0 } comment)
                {
                    __builder.OpenElement(21, "small");
                    __builder.AddContent(22, comment);
                    __builder.CloseElement();
                }
                if (Texte(lien, "first") is { Length: > 0 } premier)
                {
                    __builder.OpenElement(23, "small");
                    __builder.AddContent(24, premier);
                    __builder.CloseElement();
                }
                __builder.CloseElement();
            }
            __builder.AddContent(25, Ensemble(d.TryGetProperty("together", out var ensemble) ? ensemble : default));
        }
        else
        {
            __builder.OpenElement(26, "p");
            __builder.AddAttribute(27, "class", "sous-texte");
            __builder.AddContent(28, T.X("Les ronds bordés d'or sont dans plusieurs toiles à la fois."));
            __builder.CloseElement();
            foreach (var paire in d.GetProperty("pairs").EnumerateArray())
            {
                __builder.OpenElement(29, "div");
                __builder.AddAttribute(30, "class", "genea-boite");
                __builder.OpenElement(31, "strong");
                __builder.AddContent(32, Texte(paire, "a"));
                __builder.AddMarkupContent(33, " ↔ ");
                __builder.AddContent(34, Texte(paire, "b"));
                __builder.CloseElement();
                __builder.OpenElement(35, "small");
                __builder.AddContent(36, Statut(Texte(paire, "status")));
                __builder.CloseElement();
                if (paire.GetProperty("path").GetArrayLength() > 0)
                {
                    __builder.OpenElement(37, "small");
                    __builder.AddMarkupContent(38, "🧭 ");
                    __builder.AddContent(39, string.Join(" → ", paire.GetProperty("path").EnumerateArray().Select(x => x.GetString())));
                    __builder.CloseElement();
                }
                __builder.AddContent(40, Ensemble(paire));
                __builder.CloseElement();
            }
        }
        __builder.OpenElement(41, "p");
        __builder.AddAttribute(42, "class", "sous-texte");
        __builder.AddContent(43, T.X("Double-clic sur un autre rond pour aller plus loin. Clic hors de la fenêtre pour fermer."));
        __builder.CloseElement();
    };
    #endregion
}
