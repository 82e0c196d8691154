using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using garnevan.sydario.com.Components.Grimoire;

namespace garnevan.sydario.com.Components.Pages
{
    public partial class Genea : PageGrimoire, IAsyncDisposable
    {
#if false // Hors construction : Fiche n'appelle que des membres qui n'existent nulle part (PourSociete, Plus, Moins, PseudoReel, NoeudArbre).
        private RenderFragment Fiche(Services.NoeudArbre n) => builder =>
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "genea-societe");
            foreach (var c in PourSociete(n))
            {
                builder.OpenElement(2, "details");
                builder.AddAttribute(3, "open", c.Vide);
                builder.AddAttribute(4, "class", "genea-chapitre");
                builder.OpenElement(5, "summary");
                builder.AddContent(6, Services.T.X(c.Titre));
                builder.AddContent(7, " ");
                builder.OpenElement(8, "small");
                builder.AddAttribute(9, "class", "sous-texte");
                builder.AddContent(10, c.Vide ? Services.T.X("en attente") : Services.T.F("{0} noms", c.Noms.Count()));
                builder.CloseElement();
                builder.CloseElement();
                builder.OpenElement(11, "div");
                builder.AddAttribute(12, "class", "champ-liste");
                foreach (var p in c.Noms)
                {
                    var lien = c.Lien;
                    builder.OpenElement(13, "span");
                    builder.AddAttribute(14, "class", "puce-barre");
                    builder.OpenElement(15, "small");
                    builder.AddContent(16, p.Valeur);
                    builder.CloseElement();
                    builder.OpenElement(17, "button");
                    builder.AddAttribute(18, "type", "button");
                    builder.AddAttribute(19, "title", Services.T.X("Ce nom n'est pas le mien"));
                    builder.AddAttribute(20, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Moins(lien, p)));
                    builder.AddContent(21, "×");
                    builder.CloseElement();
                    builder.CloseElement();
                }
                builder.OpenElement(22, "div");
                builder.AddAttribute(23, "class", "champ-ajout");
                builder.OpenElement(24, "input");
                builder.AddAttribute(25, "placeholder", Services.T.X("Nom à ajouter"));
                builder.AddAttribute(26, "value", BindConverter.FormatValue(c.Brouillon));
                builder.AddAttribute(27, "onchange", EventCallback.Factory.CreateBinder(this, (string valeur) => c.Brouillon = valeur, c.Brouillon));
                builder.SetUpdatesAttributeName("value");
                builder.AddAttribute(28, "onkeypress", EventCallback.Factory.Create<KeyboardEventArgs>(this, k => Plus(c.Lien, k)));
                builder.CloseElement();
                builder.OpenElement(29, "button");
                builder.AddAttribute(30, "type", "button");
                builder.AddAttribute(31, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Plus(c.Lien)));
                builder.AddContent(32, "+");
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
                builder.OpenElement(33, "p");
                builder.AddAttribute(34, "class", "sous-texte");
                builder.AddContent(35, Services.T.X("Le premier = nom principal. Les suivants = autres noms ; n'est plus appelé."));
                builder.CloseElement();
                builder.CloseElement();
            }
            if (n.Pseudo is Services.MonArbre.Pseudo pseudo)
            {
                builder.OpenElement(36, "details");
                builder.AddAttribute(37, "open", n.Games == 0);
                builder.AddAttribute(38, "class", "genea-chapitre");
                builder.OpenElement(39, "summary");
                builder.AddContent(40, Services.T.X("Parties jouées ensemble (pseudo)"));
                builder.AddContent(41, " ");
                builder.OpenElement(42, "small");
                builder.AddAttribute(43, "class", "sous-texte");
                builder.AddContent(44, n.Games == 0 ? Services.T.X("pas encore") : Services.T.F("{0} partie(s)", n.Games));
                builder.CloseElement();
                builder.CloseElement();
                if (n.Games == 0)
                {
                    builder.OpenElement(45, "p");
                    builder.AddAttribute(46, "class", "sous-texte");
                    builder.AddContent(47, Services.T.X("Aucune partie spontanée avec lui : ta fiche ne porte aucune pourcentage de kill dont tu ne serais pas l'auteur. Rien à faire — tu joues avec lui, c'est ce pseudo qu'il utilise."));
                    builder.CloseElement();
                }
                else
                {
                    builder.OpenElement(48, "label");
                    builder.AddAttribute(49, "class", "champ");
                    builder.AddContent(50, Services.T.X("Son vrai pseudo, si ça peut lui servir"));
                    builder.OpenElement(51, "input");
                    builder.AddAttribute(52, "value", pseudo.Real);
                    builder.AddAttribute(53, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, e => PseudoReel(e)));
                    builder.CloseElement();
                    builder.CloseElement();
                }
                builder.CloseElement();
            }
            builder.CloseElement();
        };
#endif

        private RenderFragment Teintes(string quoi, string libelle, string actuelle) => builder =>
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "genea-teintes");
            builder.OpenElement(2, "small");
            builder.AddContent(3, libelle);
            builder.CloseElement();
            foreach (var c in Couleurs)
            {
                var teinte = c;
                builder.OpenElement(4, "button");
                builder.AddAttribute(5, "type", "button");
                builder.AddAttribute(6, "class", "genea-teinte " + (actuelle == teinte ? "choisie" : ""));
                builder.AddAttribute(7, "style", "background: " + teinte);
                builder.AddAttribute(8, "title", teinte);
                builder.AddAttribute(9, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Couleur(quoi, teinte)));
                builder.CloseElement();
            }
            builder.OpenElement(10, "button");
            builder.AddAttribute(11, "type", "button");
            builder.AddAttribute(12, "class", "genea-teinte aucune " + (actuelle.Length == 0 ? "choisie" : ""));
            builder.AddAttribute(13, "title", Services.T.X("Sans couleur"));
            builder.AddAttribute(14, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Couleur(quoi, string.Empty)));
            builder.AddMarkupContent(15, "∅");
            builder.CloseElement();
            builder.CloseElement();
        };

        private RenderFragment FicheBloc(BlocCarte b) => builder =>
        {
            builder.OpenElement(0, "h2");
            builder.AddAttribute(1, "class", "titre");
            builder.AddContent(2, Services.T.X("Bloc"));
            builder.CloseElement();
            builder.AddMarkupContent(3, " ");
            builder.OpenElement(4, "label");
            builder.AddAttribute(5, "class", "champ");
            builder.OpenElement(6, "span");
            builder.AddContent(7, Services.T.X("Nom du bloc"));
            builder.CloseElement();
            builder.OpenElement(8, "input");
            builder.AddAttribute(9, "value", b.Title);
            builder.AddAttribute(10, "maxlength", "40");
            builder.AddAttribute(11, "placeholder", Services.T.X("Ex. : Famille, Mon équipe"));
            builder.AddAttribute(12, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, BlocTitre));
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(13, " ");
            builder.OpenElement(14, "div");
            builder.AddAttribute(15, "class", "genea-teintes");
            foreach (var d in Couleurs)
            {
                var teinte = d;
                builder.OpenElement(16, "button");
                builder.AddAttribute(17, "type", "button");
                builder.AddAttribute(18, "class", "genea-teinte " + (b.Color == teinte ? "choisie" : ""));
                builder.AddAttribute(19, "style", "background: " + teinte);
                builder.AddAttribute(20, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => BlocCouleur(teinte)));
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.AddMarkupContent(21, " ");
            builder.OpenElement(22, "p");
            builder.AddAttribute(23, "class", "sous-texte");
            builder.AddContent(24, Services.T.F("{0} nom(s) dedans. Glisse le bloc : les noms dedans suivent. Le petit carré du coin change sa taille.", b.Inside));
            builder.CloseElement();
            builder.AddMarkupContent(25, " ");
            builder.OpenElement(26, "button");
            builder.AddAttribute(27, "class", "bouton-plume danger");
            builder.AddAttribute(28, "type", "button");
            builder.AddAttribute(29, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, BlocRetirer));
            builder.AddContent(30, Services.T.X("Retirer le bloc"));
            builder.CloseElement();
        };

        /// <summary>La légende des liens.</summary>
        private RenderFragment Legende() => builder =>
        {
            builder.OpenElement(0, "ul");
            builder.AddAttribute(1, "class", "genea-legende");
            foreach (var (k, v) in (_toile?.Kinds ?? new Dictionary<string, string>()).Where(x => x.Key != "plusjamais"))
            {
                builder.OpenElement(2, "li");
                builder.OpenElement(3, "i");
                builder.AddAttribute(4, "class", "k-" + k);
                builder.CloseElement();
                builder.AddContent(5, v);
                builder.CloseElement();
            }
            builder.OpenElement(6, "li");
            builder.AddMarkupContent(7, "<i class=\"k-partie\"></i>");
            builder.AddContent(8, Services.T.X("Parties ensemble"));
            builder.CloseElement();
            builder.AddMarkupContent(9, " ");
            builder.OpenElement(10, "li");
            builder.AddMarkupContent(11, "<i class=\"k-invitation\"></i>");
            builder.AddContent(12, Services.T.X("Invitation au site"));
            builder.CloseElement();
            builder.AddMarkupContent(13, " ");
            builder.OpenElement(14, "li");
            builder.AddMarkupContent(15, "<i class=\"k-uneven\"></i>");
            builder.AddContent(16, Services.T.X("Pas vu de la même façon"));
            builder.CloseElement();
            builder.AddMarkupContent(17, " ");
            builder.OpenElement(18, "li");
            builder.AddMarkupContent(19, "<span class=\"etoile\">★</span> ");
            builder.AddContent(20, Services.T.X("Lien parfait"));
            builder.CloseElement();
            builder.CloseElement();
        };

        private RenderFragment SelectGenre(string actuel, Func<ChangeEventArgs, System.Threading.Tasks.Task> changer) => builder =>
        {
            builder.OpenElement(0, "select");
            builder.AddAttribute(1, "value", actuel);
            builder.AddAttribute(2, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, changer));
            builder.AddAttribute(3, "disabled", Occupe);
            builder.OpenElement(4, "option");
            builder.AddAttribute(5, "value");
            builder.AddMarkupContent(6, "—");
            builder.CloseElement();
            foreach (var (cle, valeur) in _moi?.Genres ?? new Dictionary<string, string>())
            {
                builder.OpenElement(7, "option");
                builder.AddAttribute(8, "value", cle);
                builder.AddContent(9, valeur);
                builder.CloseElement();
            }
            builder.CloseElement();
        };

        private RenderFragment ListeClasses(Services.MonArbre m) => builder =>
        {
            var resultats = ClassesFiltres(m).ToList();
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "genea-filtres");
            builder.OpenElement(2, "input");
            builder.AddAttribute(3, "placeholder", Services.T.X("Chercher un nom"));
            builder.AddAttribute(4, "value", BindConverter.FormatValue(_fq));
            builder.AddAttribute(5, "oninput", EventCallback.Factory.CreateBinder(this, (string valeur) => _fq = valeur, _fq));
            builder.SetUpdatesAttributeName("value");
            builder.CloseElement();
            builder.AddMarkupContent(6, " ");
            builder.OpenElement(7, "select");
            builder.AddAttribute(8, "value", BindConverter.FormatValue(_fgenre));
            builder.AddAttribute(9, "onchange", EventCallback.Factory.CreateBinder(this, (string valeur) => _fgenre = valeur, _fgenre));
            builder.SetUpdatesAttributeName("value");
            builder.OpenElement(10, "option");
            builder.AddAttribute(11, "value");
            builder.AddContent(12, Services.T.X("Tous les genres"));
            builder.CloseElement();
            foreach (var (cle, valeur) in m.Genres)
            {
                builder.OpenElement(13, "option");
                builder.AddAttribute(14, "value", cle);
                builder.AddContent(15, valeur);
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.AddMarkupContent(16, " ");
            builder.OpenElement(17, "select");
            builder.AddAttribute(18, "value", BindConverter.FormatValue(_fposte));
            builder.AddAttribute(19, "onchange", EventCallback.Factory.CreateBinder(this, (string valeur) => _fposte = valeur, _fposte));
            builder.SetUpdatesAttributeName("value");
            builder.OpenElement(20, "option");
            builder.AddAttribute(21, "value");
            builder.AddContent(22, Services.T.X("Tous les postes"));
            builder.CloseElement();
            foreach (var (cle, valeur) in R?.Postes ?? new Dictionary<string, string>())
            {
                builder.OpenElement(23, "option");
                builder.AddAttribute(24, "value", cle);
                builder.AddContent(25, valeur);
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.AddMarkupContent(26, " ");
            builder.OpenElement(27, "select");
            builder.AddAttribute(28, "value", BindConverter.FormatValue(_frole));
            builder.AddAttribute(29, "onchange", EventCallback.Factory.CreateBinder(this, (string valeur) => _frole = valeur, _frole));
            builder.SetUpdatesAttributeName("value");
            builder.OpenElement(30, "option");
            builder.AddAttribute(31, "value");
            builder.AddContent(32, Services.T.X("Tous les rôles"));
            builder.CloseElement();
            builder.OpenElement(33, "option");
            builder.AddAttribute(34, "value", "joueur");
            builder.AddContent(35, Services.T.X("Joueur"));
            builder.CloseElement();
            builder.OpenElement(36, "option");
            builder.AddAttribute(37, "value", "coach");
            builder.AddContent(38, Services.T.X("Coach"));
            builder.CloseElement();
            builder.OpenElement(39, "option");
            builder.AddAttribute(40, "value", "streamer");
            builder.AddContent(41, Services.T.X("Streamer"));
            builder.CloseElement();
            builder.OpenElement(42, "option");
            builder.AddAttribute(43, "value", "commanditaire");
            builder.AddContent(44, Services.T.X("Commanditaire"));
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(45, " ");
            builder.OpenElement(46, "input");
            builder.AddAttribute(47, "placeholder", "Champion");
            builder.AddAttribute(48, "value", BindConverter.FormatValue(_fchamp));
            builder.AddAttribute(49, "oninput", EventCallback.Factory.CreateBinder(this, (string valeur) => _fchamp = valeur, _fchamp));
            builder.SetUpdatesAttributeName("value");
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(50, " ");
            builder.OpenElement(51, "p");
            builder.AddAttribute(52, "class", "sous-texte");
            builder.AddContent(53, Services.T.F("{0} personne(s) classée(s) sur {1}.", resultats.Count, m.Mine.ClassedList?.Count ?? 0));
            builder.CloseElement();
            builder.AddMarkupContent(54, " ");
            builder.OpenElement(55, "ul");
            builder.AddAttribute(56, "class", "liste genea-rangees");
            builder.AddAttribute(57, "onfocusin", EventCallback.Factory.Create<FocusEventArgs>(this, LireBlocs));
            foreach (var c in resultats)
            {
                var classe = c;
                builder.OpenElement(58, "li");
                builder.AddAttribute(59, "class", classe.Draft ? "temporaire" : "");
                builder.OpenElement(60, "span");
                builder.AddAttribute(61, "class", "liste-corps");
                builder.OpenElement(62, "strong");
                builder.AddContent(63, classe.Name);
                builder.CloseElement();
                builder.AddContent(64, classe.Draft ? " " + Services.T.X("(temporaire)") : "");
                builder.AddMarkupContent(65, " ");
                builder.OpenElement(66, "small");
                builder.AddAttribute(67, "class", "sous-texte");
                builder.AddContent(68, DetailClasse(classe));
                builder.CloseElement();
                builder.CloseElement();
                builder.AddMarkupContent(69, " ");
                builder.AddContent(70, SelectGenre(classe.Kind, e => ChangerClasse(classe, e)));
                if (classe.Member)
                {
                    builder.OpenElement(71, "button");
                    builder.AddAttribute(72, "class", "lien-plume");
                    builder.AddAttribute(73, "type", "button");
                    builder.AddAttribute(74, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Centrer(classe.Cle)));
                    builder.AddContent(75, Services.T.X("Voir sur la carte"));
                    builder.CloseElement();
                    builder.AddMarkupContent(76, " ");
                    builder.OpenElement(77, "select");
                    builder.AddAttribute(78, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, e => Placer(classe.Cle, e)));
                    builder.AddAttribute(79, "aria-label", Services.T.X("Mettre dans un bloc"));
                    builder.OpenElement(80, "option");
                    builder.AddAttribute(81, "value");
                    builder.AddContent(82, Services.T.X("Mettre dans un bloc…"));
                    builder.CloseElement();
                    foreach (var bl in _blocs)
                    {
                        builder.OpenElement(83, "option");
                        builder.AddAttribute(84, "value", bl.Id);
                        builder.AddContent(85, bl.Title.Length > 0 ? bl.Title : Services.T.X("Bloc sans nom"));
                        builder.CloseElement();
                    }
                    builder.CloseElement();
                }
                builder.CloseElement();
            }
            builder.CloseElement();
        };

        private RenderFragment ListeSuggestions(Services.MonArbre m) => builder =>
        {
            builder.OpenElement(0, "p");
            builder.AddAttribute(1, "class", "sous-texte");
            builder.AddContent(2, Services.T.X("Les membres avec qui tu as joué, pas encore dans ton arbre. Ton choix les met sur ta carte en"));
            builder.AddContent(3, " ");
            builder.OpenElement(4, "strong");
            builder.AddContent(5, Services.T.X("temporaire"));
            builder.CloseElement();
            builder.AddContent(6, " ");
            builder.AddContent(7, Services.T.X("(en pointillé) ; tu les affiches à tout le monde d'un coup."));
            builder.CloseElement();
            if (m.Mine.Suggestions is not { Count: > 0 })
            {
                builder.OpenElement(8, "p");
                builder.AddAttribute(9, "class", "vide");
                builder.AddContent(10, Services.T.X("Aucune suggestion pour l'instant."));
                builder.CloseElement();
            }
            builder.OpenElement(11, "ul");
            builder.AddAttribute(12, "class", "liste genea-rangees");
            foreach (var s in m.Mine.Suggestions ?? [])
            {
                var id = s.Id;
                builder.OpenElement(13, "li");
                builder.OpenElement(14, "span");
                builder.AddAttribute(15, "class", "liste-corps");
                builder.OpenElement(16, "strong");
                builder.AddContent(17, s.Name);
                builder.CloseElement();
                builder.AddContent(18, " ");
                builder.OpenElement(19, "small");
                builder.AddAttribute(20, "class", "sous-texte");
                builder.AddContent(21, Services.T.F("{0} partie(s) ensemble", s.Games));
                builder.CloseElement();
                builder.CloseElement();
                builder.AddContent(22, SelectGenre("", e => Brouillon(id, e)));
                builder.CloseElement();
            }
            builder.CloseElement();
        };
    }
}
