using garnevan.sydario.com.Components.Grimoire;
using garnevan.sydario.com.Components.Ornements;
using garnevan.sydario.com.Services;
using garnevan.sydario.com.Services.Api;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using ParametresApp = garnevan.sydario.com.Services.Parametres;

namespace garnevan.sydario.com.Components.Pages;

[Route("/parametres")]
public class Parametres : ComponentBase
{
    /// <summary>Modes d'affichage de la fenêtre : clé et nom.</summary>
    private static readonly (string Cle, string Nom)[] ModesFenetre =
    [
        ("fenetre", T.N("Fenêtré")),
        ("plein-ecran", T.N("Plein écran")),
        ("sans-bordure", T.N("Sans bordure")),
        ("fenetre-sans-bordure", T.N("Fenêtré sans bordure")),
    ];

    /// <summary>Thèmes proposés : clé, nom et description.</summary>
    private static readonly (string Cle, string Nom, string Description)[] Themes =
    [
        ("grimoire", T.N("Grimoire de 1499"), T.N("parchemin, cuir, cire, chandelles et effets (par défaut)")),
        ("epure", T.N("Épuré, style Apple"), T.N("clair et net, coins arrondis, menu en verre ; sombre si Windows est en mode sombre")),
        ("nuit", T.N("Grimoire de nuit"), T.N("le grimoire à la chandelle : cuir sombre, encre claire, mêmes effets")),
        ("faille", T.N("Faille de l'invocateur"), T.N("bleu nuit et or, comme le client League of Legends")),
        ("quebec", T.N("Fleurdelisé"), T.N("bleu du drapeau et blanc, clair et net")),
    ];

    /// <summary>Police des textes, pour soi seul.</summary>
    private static readonly (string Cle, string Nom, string Description)[] Polices =
    [
        ("grimoire", T.N("Grimoire de 1499"), T.N("gothique et lettres anciennes (par défaut)")),
        ("livre", T.N("Livre ancien"), T.N("capitales gravées et Garamond, plus facile à lire")),
        ("apple", T.N("Style Apple"), T.N("Inter, la cousine libre de la police d'Apple")),
        ("windows", T.N("Windows"), T.N("Segoe UI, comme le reste de Windows")),
        ("classique", T.N("Classique"), T.N("Georgia, une police de journal")),
        ("lisible", T.N("Très lisible"), T.N("Atkinson Hyperlegible, faite pour les malvoyants")),
    ];

    /// <summary>Attribut de portée du CSS isolé de la page.</summary>
    private const string Portee = "b-bqi0wlvpuo";

    private bool _demarrage;
    private bool _relancer;
    private string? _erreur;

    protected override void BuildRenderTree(RenderTreeBuilder b)
    {
        b.OpenComponent<PageTitle>(0);
        b.AddAttribute(1, "ChildContent", (RenderFragment)(t => t.AddContent(2, T.X("Paramètres"))));
        b.CloseComponent();

        Ouvrir(b, 10, "div", "reglages");
        Texte(b, 20, "h1", "grand-titre", T.X("Paramètres"));
        Texte(b, 30, "p", "reglages-intro sous-texte", T.X("Chaque changement s'applique tout de suite et reste gardé sur cet ordinateur."));

        Ouvrir(b, 40, "div", "grille-reglages");
        Carte(b, 100, T.X("Thème"), "palette", T.X("L'habillage de toute l'application. Le changement est immédiat, et gardé pour ton compte."), true, CarteTheme);
        Carte(b, 200, T.X("Police"), "plume", T.X("Chaque carte s'affiche dans sa police."), true, CartePolice);
        Carte(b, 300, T.X("Langue"), "parchemin", T.X("La langue de l'application et des messages du serveur."), false, CarteLangue);
        Carte(b, 400, T.X("Disposition des écrans"), "toile", T.X("Déplace, agrandis, cache ou envoie sur un autre écran chaque élément. Rien de l'application ne se supprime."), false, CarteDisposition);

        if (Session.Moi is { } moi)
            Carte(b, 500, T.X("Aider les autres"), "cle", T.X("Aide d'autres membres à distance : tu vois leur application et tu leur montres où cliquer. Tu ne cliques jamais à leur place. Il faut Riot et Discord liés."), false, t => CarteAidant(t, moi));

        if (Session.Connecte)
        {
            b.OpenComponent<EntreeAppel>(600);
            b.AddComponentParameter(601, "EnCarte", true);
            b.CloseComponent();
        }

        Carte(b, 700, "Windows", "porte", T.X("Comment l'application vit à côté de Windows."), false, CarteWindows);
        Carte(b, 800, T.X("La fenêtre"), "tour", T.X("Où et comment l'application s'affiche."), false, CarteFenetre);
        Carte(b, 900, T.X("Effets"), "fleche", T.X("Braises, poussière dorée, fumée et lueurs du grimoire."), false, CarteEffets);
        Carte(b, 1000, T.X("Notifications"), "cloche", T.X("Les alertes Windows, même quand la fenêtre est cachée."), false, CarteNotifications);
        Carte(b, 1100, T.X("Empreinte de l'ordinateur"), "cle", null, false, CarteEmpreinte);
        Carte(b, 1200, T.X("Client League of Legends"), "oeil", T.X("Ce que l'application voit de ton client, et la réponse de chaque route qu'elle utilise. À ouvrir si la liaison Riot ou le lobby ne fonctionne pas."), false, CarteClientLol);
        Carte(b, 1300, T.X("À propos"), "livre", null, false, CarteAPropos);
        Carte(b, 1400, T.X("Parties de l'application"), "livres", T.X("Chaque partie parle au vrai serveur (/api/app/v1). Celles que le serveur n'a pas encore affichent « Bientôt » : jamais de joueurs, d'équipes ni de statistiques inventés."), true, CarteParties);
        b.CloseElement();

        b.CloseElement();
    }

    private void CarteTheme(RenderTreeBuilder b)
    {
        Ouvrir(b, 0, "div", "themes");
        b.AddAttribute(3, "role", "radiogroup");
        b.AddAttribute(4, "aria-label", T.X("Thème"));
        foreach (var (cle, nom, description) in Themes)
        {
            var choisi = Options.Theme == cle;
            Ouvrir(b, 10, "label", "theme-choix " + (choisi ? "choisi" : ""));
            Radio(b, 20, "theme", cle, choisi, EventCallback.Factory.Create<ChangeEventArgs>(this, () => ChoisirTheme(cle)));

            Ouvrir(b, 30, "span", "theme-maquette theme-maquette-" + cle);
            b.AddAttribute(33, "aria-hidden", "true");
            b.AddMarkupContent(34, "<span class=\"m-menu\" b-bqi0wlvpuo><i b-bqi0wlvpuo></i><i b-bqi0wlvpuo></i><i class=\"m-actif\" b-bqi0wlvpuo></i><i b-bqi0wlvpuo></i></span>\n                        ");
            b.AddMarkupContent(35, "<span class=\"m-page\" b-bqi0wlvpuo><b b-bqi0wlvpuo></b><span class=\"m-carte\" b-bqi0wlvpuo></span><span class=\"m-carte\" b-bqi0wlvpuo></span><span class=\"m-bouton\" b-bqi0wlvpuo></span></span>");
            b.CloseElement();

            Ouvrir(b, 40, "span", "theme-nom");
            Texte(b, 50, "strong", null, T.X(nom));
            Texte(b, 60, "span", "sous-texte", T.X(description));
            b.CloseElement();

            if (choisi)
                b.AddMarkupContent(70, "<span class=\"theme-coche\" aria-hidden=\"true\" b-bqi0wlvpuo>✓</span>");
            b.CloseElement();
        }
        b.CloseElement();
    }

    private void CartePolice(RenderTreeBuilder b)
    {
        Ouvrir(b, 0, "div", "polices");
        b.AddAttribute(3, "role", "radiogroup");
        b.AddAttribute(4, "aria-label", T.X("Police"));
        foreach (var (cle, nom, description) in Polices)
        {
            var choisie = Options.Police == cle;
            Ouvrir(b, 10, "label", "police-choix " + (choisie ? "choisie" : ""));
            b.AddAttribute(13, "data-police-apercu", cle);
            Radio(b, 20, "police", cle, choisie, EventCallback.Factory.Create<ChangeEventArgs>(this, () => ChoisirPolice(cle)));

            Texte(b, 30, "span", "police-apercu-titre", T.X("Bienvenue, invocateur"));

            Ouvrir(b, 40, "span", "police-apercu-texte");
            b.AddContent(43, T.X("Ta confrérie t'attend pour la Cup de samedi."));
            b.AddContent(44, " 0123456789");
            b.CloseElement();

            Ouvrir(b, 50, "span", "police-nom");
            Texte(b, 60, "strong", null, T.X(nom));
            b.AddMarkupContent(64, " · ");
            b.AddContent(65, T.X(description));
            b.CloseElement();

            b.CloseElement();
        }
        b.CloseElement();
    }

    private void CarteLangue(RenderTreeBuilder b)
    {
        Ouvrir(b, 0, "div", "choix-segments");
        b.AddAttribute(3, "role", "radiogroup");
        b.AddAttribute(4, "aria-label", T.X("Langue"));

        Ouvrir(b, 10, "label");
        Radio(b, 20, "langue", null, T.Langue == "fr", EventCallback.Factory.Create<ChangeEventArgs>(this, () => ChoisirLangue("fr")));
        b.AddMarkupContent(30, "Français");
        b.CloseElement();

        Ouvrir(b, 40, "label");
        Radio(b, 50, "langue", null, T.Langue == "en", EventCallback.Factory.Create<ChangeEventArgs>(this, () => ChoisirLangue("en")));
        b.AddContent(60, "English");
        b.CloseElement();

        b.CloseElement();
        Texte(b, 70, "p", "sous-texte", T.X("L'application redémarre pour changer de langue."));
    }

    private void CarteDisposition(RenderTreeBuilder b)
    {
        Bascule(b, 0, T.X("Page entière"), ModeleActif?.PleinePage ?? false,
            EventCallback.Factory.Create<bool>(this, PleinePage),
            T.X("Les écrans prennent toute la largeur de la fenêtre, sans colonne ni décors sur les côtés."));

        if (_modeles.Count > 0)
        {
            Ouvrir(b, 10, "label", "champ");
            Texte(b, 20, "span", null, T.X("Mon modèle"));
            b.OpenElement(30, "select");
            b.AddAttribute(31, "value", ModeleActif?.Id);
            b.AddAttribute(32, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, ChoisirModele));
            b.AddAttribute(33, "aria-label", T.X("Modèle de disposition"));
            b.AddAttribute(34, Portee);
            foreach (var modele in _modeles)
                Option(b, 40, modele.Id, modele.Nom);
            b.CloseElement();
            b.CloseElement();
        }

        Ouvrir(b, 50, "div", "ligne-actions");
        Ouvrir(b, 60, "button", "bouton");
        b.AddAttribute(63, "type", "button");
        b.AddAttribute(64, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ModeEdition));
        Cire(b, 70, "toile");
        b.AddContent(80, T.X("Modifier la disposition"));
        b.CloseElement();
        b.CloseElement();

        Texte(b, 90, "p", "sous-texte", T.X("Raccourci : Ctrl+Maj+E. Crée, renomme ou duplique tes modèles dans le mode édition."));
    }

    private void CarteAidant(RenderTreeBuilder b, Moi moi)
    {
        var aidant = moi.Aidant;
        Bascule(b, 0, T.X("Je veux aider les autres avec l'app"), aidant is "oui" or "demande",
            EventCallback.Factory.Create<bool>(this, ChangerAidant));

        Texte(b, 10, "p", "sous-texte", aidant switch
        {
            "oui" => T.X("Tu es aidant : l'assistance à distance t'est ouverte."),
            "demande" => T.X("Ta demande attend l'approbation d'un administrateur."),
            _ => T.X("Coche la case pour devenir aidant."),
        });

        if (aidant == "oui")
        {
            Ouvrir(b, 20, "a", "lien-plume");
            b.AddAttribute(23, "href", "admin/aide");
            b.AddContent(24, T.X("Ouvrir l'assistance à distance"));
            b.CloseElement();
        }

        if (!string.IsNullOrEmpty(_erreurAidant))
            Texte(b, 30, "p", "texte-sang", _erreurAidant);
    }

    private void CarteWindows(RenderTreeBuilder b)
    {
        Bascule(b, 0, T.X("Démarrer avec Windows"), _demarrage,
            EventCallback.Factory.Create<bool>(this, BasculerDemarrage),
            T.X("L'application s'ouvre cachée dans la zone de notification, prête à surveiller tes parties."));
        Bascule(b, 10, T.X("Rester dans la zone de notification"), Options.FermerDansLaZone,
            EventCallback.Factory.Create<bool>(this, v => Changer(() => Options.FermerDansLaZone = v)),
            T.X("La croix cache la fenêtre au lieu de quitter. Pour quitter : clic droit sur l'icône → Quitter."));

        if (_erreur != null)
            Texte(b, 20, "p", "erreur", _erreur);
    }

    private void CarteFenetre(RenderTreeBuilder b)
    {
        Ouvrir(b, 0, "div", "choix-segments");
        b.AddAttribute(3, "role", "radiogroup");
        b.AddAttribute(4, "aria-label", T.X("Mode de la fenêtre"));
        foreach (var (cle, nom) in ModesFenetre)
        {
            Ouvrir(b, 10, "label");
            Radio(b, 20, "mode-fenetre", null, Options.ModeFenetre == cle,
                EventCallback.Factory.Create<ChangeEventArgs>(this, () => Changer(() => Options.ModeFenetre = cle)));
            b.AddContent(30, T.X(nom));
            b.CloseElement();
        }
        b.CloseElement();

        if (Options.ModeFenetre is "fenetre" or "fenetre-sans-bordure")
        {
            Ouvrir(b, 40, "label", "champ");
            Texte(b, 50, "span", null, T.X("Taille de la fenêtre"));
            b.OpenElement(60, "select");
            b.AddAttribute(61, "value", Options.TailleFenetre);
            b.AddAttribute(62, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this,
                (ChangeEventArgs e) => Changer(() => Options.TailleFenetre = e.Value?.ToString() ?? string.Empty)));
            b.AddAttribute(63, Portee);
            Option(b, 70, "", T.X("Libre : tire les bords"));
            foreach (var taille in FenetreApp.Tailles)
                Option(b, 80, taille, taille.Replace("x", " × "));
            b.CloseElement();
            Texte(b, 90, "small", null, T.X("Pratique sur un grand écran (4K) : l'application n'en prend qu'un coin. En « Fenêtré sans bordure », on la déplace en tirant le fond du menu."));
            b.CloseElement();
        }

        Ouvrir(b, 100, "label", "champ");
        Texte(b, 110, "span", null, T.X("Écran où l'application s'ouvre"));
        b.OpenElement(120, "select");
        b.AddAttribute(121, "value", Options.EcranDemarrage);
        b.AddAttribute(122, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this,
            (ChangeEventArgs e) => Changer(() => Options.EcranDemarrage = e.Value?.ToString() ?? string.Empty)));
        b.AddAttribute(123, Portee);
        Option(b, 130, "", T.X("Écran principal"));
        foreach (EcranInfo ecran in FenetreApp.Ecrans)
            Option(b, 140, ecran.Id, ecran.Nom);
        b.CloseElement();
        b.CloseElement();

        Bascule(b, 150, T.X("Toujours au-dessus des autres fenêtres"), Options.Incruster,
            EventCallback.Factory.Create<bool>(this, v => Changer(() => Options.Incruster = v)),
            T.X("L'application reste épinglée par-dessus le jeu (en fenêtré ou sans bordure dans LoL). Pas en plein écran."),
            desactive: Options.ModeFenetre == "plein-ecran");

        if (Options.Incruster && Options.ModeFenetre == "fenetre")
        {
            Bascule(b, 160, T.X("Position et taille fixes"), Options.IncrusterStatique,
                EventCallback.Factory.Create<bool>(this, Statique),
                T.X("Place la fenêtre à côté du jeu, puis active : elle ne bougera plus, comme un panneau."),
                contenu: PositionRetenue);

            if (Options.IncrusterStatique)
            {
                Ouvrir(b, 170, "div", "ligne-actions");
                Bouton(b, 180, "bouton-plume", T.X("Retenir la position actuelle"),
                    EventCallback.Factory.Create<MouseEventArgs>(this, RetenirPosition));
                b.CloseElement();
            }
        }
    }

    private void PositionRetenue(RenderTreeBuilder b)
    {
        if (Options.PositionFixe is { Length: 4 } position)
            Texte(b, 0, "span", "sous-texte", T.F("Retenue : {0} × {1} à ({2}, {3}).", position[2], position[3], position[0], position[1]));
    }

    private void CarteEffets(RenderTreeBuilder b)
    {
        Bascule(b, 0, T.X("Effets réduits"), Options.EffetsReduits,
            EventCallback.Factory.Create<bool>(this, v => Changer(() => Options.EffetsReduits = v)),
            T.X("Moins d'animations, rien de dessiné par la carte graphique. Pour un ordinateur modeste ou sur batterie."));
        Texte(b, 10, "p", "sous-texte", T.X("La carte graphique utilisée et le nombre d'images par seconde sont dans le diagnostic."));
    }

    private void CarteNotifications(RenderTreeBuilder b)
    {
        Bascule(b, 0, T.X("Partie trouvée"), Options.NotifierPartieTrouvee,
            EventCallback.Factory.Create<bool>(this, v => Changer(() => Options.NotifierPartieTrouvee = v)),
            T.X("Pour ne pas rater l'acceptation quand le client est en arrière-plan."));
        Bascule(b, 10, T.X("Début et fin de partie"), Options.NotifierDebutFinPartie,
            EventCallback.Factory.Create<bool>(this, v => Changer(() => Options.NotifierDebutFinPartie = v)));
        Bascule(b, 20, T.X("Nouvelles missives"), Options.NotifierMissives,
            EventCallback.Factory.Create<bool>(this, v => Changer(() => Options.NotifierMissives = v)),
            T.X("Invitations, appel des capitaines, code de la partie…"));

        Ouvrir(b, 30, "div", "ligne-actions");
        Bouton(b, 40, "bouton-plume", T.X("Envoyer une notification d'essai"),
            EventCallback.Factory.Create<MouseEventArgs>(this, Tester));
        b.CloseElement();
    }

    private void CarteEmpreinte(RenderTreeBuilder b)
    {
        Texte(b, 0, "p", null, T.X(Textes.Empreinte));

        Ouvrir(b, 10, "p");
        switch (Options.EmpreinteConsentement)
        {
            case true:
                Texte(b, 20, "span", "etiquette vert", T.X("Acceptée"));
                b.AddContent(30, " ");
                Texte(b, 40, "span", "sous-texte", T.X("Elle part avec chaque connexion. Les Cups et les tournois sont ouverts."));
                break;
            case false:
                Texte(b, 50, "span", "etiquette sang", T.X("Refusée"));
                b.AddContent(60, " ");
                Texte(b, 70, "span", "sous-texte", T.X("L'application fonctionne, mais les Cups et les tournois sont fermés."));
                break;
            default:
                Texte(b, 80, "span", "etiquette", T.X("Pas encore choisie"));
                break;
        }
        b.CloseElement();

        Ouvrir(b, 90, "div", "ligne-actions");
        if (Options.EmpreinteConsentement != true)
            Bouton(b, 100, "bouton-plume", T.X("Accepter l'empreinte"),
                EventCallback.Factory.Create<MouseEventArgs>(this, () => Changer(() => Options.EmpreinteConsentement = true)));
        if (Options.EmpreinteConsentement != false)
            Bouton(b, 110, "bouton-plume danger", T.X("Refuser l'empreinte"),
                EventCallback.Factory.Create<MouseEventArgs>(this, () => Changer(() => Options.EmpreinteConsentement = false)));
        b.CloseElement();

        Texte(b, 120, "p", "post-scriptum", T.X(Textes.PostScriptum));
    }

    private void CarteClientLol(RenderTreeBuilder b)
    {
        Ouvrir(b, 0, "div", "ligne-actions");
        Ouvrir(b, 10, "a", "bouton");
        b.AddAttribute(13, "href", "diagnostic-lcu");
        Cire(b, 20, "oeil");
        b.AddContent(30, T.X("Diagnostic du client LoL"));
        b.CloseElement();
        b.CloseElement();
    }

    private void CarteAPropos(RenderTreeBuilder b)
    {
        Ouvrir(b, 0, "dl", "a-propos");

        Texte(b, 10, "dt", null, T.X("Version"));
        Ouvrir(b, 20, "dd");
        Texte(b, 30, "strong", null, LibelleVersion.Libelle);
        b.CloseElement();

        Texte(b, 40, "dt", null, T.X("Mises à jour"));
        Texte(b, 50, "dd", null, T.X("Une copie installée se met à jour toute seule."));

        Texte(b, 60, "dt", null, T.X("Données"));
        Ouvrir(b, 70, "dd", "sous-texte");
        Texte(b, 80, "code", null, ParametresApp.DossierDonnees);
        b.CloseElement();

        b.CloseElement();
    }

    private void CarteParties(RenderTreeBuilder b)
    {
        if (EstDebug)
        {
            Bascule(b, 0, T.X("Mode démo (Debug seulement)"), Options.ModeDemo,
                EventCallback.Factory.Create<bool>(this, BasculerDemo),
                T.X("Le monde d'essai (joueurs, équipes et Cups fictifs) remplit les parties pas encore en ligne, et chaque partie peut être basculée ci-dessous. N'existe pas dans la version Release."));

            if (Options.ModeDemo)
            {
                Ouvrir(b, 10, "div", "ligne-actions");
                Bouton(b, 20, "bouton-plume", T.X("Serveur pour ce qui est en ligne"),
                    EventCallback.Factory.Create<MouseEventArgs>(this, ParDefaut));
                Bouton(b, 30, "bouton-plume", T.X("Tout simuler"),
                    EventCallback.Factory.Create<MouseEventArgs>(this, () => Tout("simulation")));
                Bouton(b, 40, "bouton-plume", T.X("Tout au serveur"),
                    EventCallback.Factory.Create<MouseEventArgs>(this, () => Tout("serveur")));
                b.CloseElement();
            }
        }

        Ouvrir(b, 50, "div", "tableau-defilant");
        Ouvrir(b, 60, "table", "manuscrit sources");

        Ouvrir(b, 70, "thead");
        Ouvrir(b, 80, "tr");
        Texte(b, 90, "th", null, T.X("Partie"));
        Texte(b, 100, "th", null, T.X("Routes"));
        Texte(b, 110, "th", null, T.X("Source"));
        b.CloseElement();
        b.CloseElement();

        Ouvrir(b, 120, "tbody");
        foreach (DomaineApi domaine in DomainesApi.Tous)
        {
            var source = DomainesApi.Source(Options, domaine.Cle);
            Ouvrir(b, 130, "tr");

            Ouvrir(b, 140, "td");
            Texte(b, 150, "strong", null, T.X(domaine.Nom));
            if (domaine.EnLigne)
                Texte(b, 160, "span", "etiquette vert", T.X("En ligne"));
            if (domaine.Remarque != null)
                Texte(b, 170, "span", "sous-texte", T.X(domaine.Remarque));
            b.CloseElement();

            Ouvrir(b, 180, "td", "sous-texte");
            Texte(b, 190, "code", null, domaine.Routes);
            b.CloseElement();

            Ouvrir(b, 200, "td");
            if (source == "bientot")
            {
                Texte(b, 210, "span", "etiquette", T.X("Bientôt"));
            }
            else if (!Options.ModeDemoActif)
            {
                Texte(b, 220, "span", null, T.X("Serveur"));
            }
            else
            {
                b.OpenElement(230, "select");
                b.AddAttribute(231, "class", "saisie");
                b.AddAttribute(232, "value", source);
                b.AddAttribute(233, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this,
                    (ChangeEventArgs e) => Choisir(domaine.Cle, (string)e.Value!)));
                b.AddAttribute(234, "aria-label", T.X("Source"));
                b.AddAttribute(235, Portee);
                Option(b, 240, "serveur", T.X("Serveur"));
                Option(b, 250, "simulation", T.X("Simulation"));
                b.CloseElement();
            }
            b.CloseElement();

            b.CloseElement();
        }
        b.CloseElement();

        b.CloseElement();
        b.CloseElement();

        if (_relancer)
            Texte(b, 260, "p", "bandeau info", T.X("Relance l'application pour que ce choix prenne effet (clic droit sur l'icône de la zone de notification → Quitter)."));
    }

    /// <summary>Une carte de réglage, avec son titre, son icône et son contenu.</summary>
    private static void Carte(RenderTreeBuilder b, int seq, string titre, string icone, string? description, bool large, RenderFragment contenu)
    {
        b.OpenComponent<CarteReglage>(seq);
        b.AddComponentParameter(seq + 1, "Titre", titre);
        b.AddComponentParameter(seq + 2, "Icone", icone);
        if (large)
            b.AddComponentParameter(seq + 3, "Large", true);
        if (description != null)
            b.AddComponentParameter(seq + 4, "Description", description);
        b.AddComponentParameter(seq + 5, "ChildContent", contenu);
        b.CloseComponent();
    }

    /// <summary>Un interrupteur du grimoire.</summary>
    private static void Bascule(RenderTreeBuilder b, int seq, string titre, bool valeur, EventCallback<bool> changement,
        string? description = null, bool? desactive = null, RenderFragment? contenu = null)
    {
        b.OpenComponent<Interrupteur>(seq);
        b.AddComponentParameter(seq + 1, "Titre", titre);
        b.AddComponentParameter(seq + 2, "Valeur", valeur);
        if (desactive is { } inactif)
            b.AddComponentParameter(seq + 3, "Desactive", inactif);
        b.AddComponentParameter(seq + 4, "ValeurChanged", changement);
        if (description != null)
            b.AddComponentParameter(seq + 5, "Description", description);
        if (contenu != null)
            b.AddComponentParameter(seq + 6, "ChildContent", contenu);
        b.CloseComponent();
    }

    /// <summary>Ouvre un élément, avec la portée CSS de la page.</summary>
    private static void Ouvrir(RenderTreeBuilder b, int seq, string element, string? classe = null)
    {
        b.OpenElement(seq, element);
        if (classe != null)
            b.AddAttribute(seq + 1, "class", classe);
        b.AddAttribute(seq + 2, Portee);
    }

    /// <summary>Un élément qui ne contient qu'un texte.</summary>
    private static void Texte(RenderTreeBuilder b, int seq, string element, string? classe, string? texte)
    {
        Ouvrir(b, seq, element, classe);
        b.AddContent(seq + 3, texte);
        b.CloseElement();
    }

    private static void Radio(RenderTreeBuilder b, int seq, string nom, string? valeur, bool coche, EventCallback<ChangeEventArgs> choix)
    {
        b.OpenElement(seq, "input");
        b.AddAttribute(seq + 1, "type", "radio");
        b.AddAttribute(seq + 2, "name", nom);
        if (valeur != null)
            b.AddAttribute(seq + 3, "value", valeur);
        b.AddAttribute(seq + 4, "checked", coche);
        b.AddAttribute(seq + 5, "onchange", choix);
        b.AddAttribute(seq + 6, Portee);
        b.CloseElement();
    }

    private static void Option(RenderTreeBuilder b, int seq, object? valeur, string? texte)
    {
        b.OpenElement(seq, "option");
        b.AddAttribute(seq + 1, "value", valeur);
        b.AddAttribute(seq + 2, Portee);
        b.AddContent(seq + 3, texte);
        b.CloseElement();
    }

    private static void Bouton(RenderTreeBuilder b, int seq, string classe, string texte, EventCallback<MouseEventArgs> clic)
    {
        Ouvrir(b, seq, "button", classe);
        b.AddAttribute(seq + 3, "type", "button");
        b.AddAttribute(seq + 4, "onclick", clic);
        b.AddContent(seq + 5, texte);
        b.CloseElement();
    }

    /// <summary>Le sceau de cire vert avec son icône.</summary>
    private static void Cire(RenderTreeBuilder b, int seq, string icone)
    {
        Ouvrir(b, seq, "span", "cire cire-vert");
        b.OpenComponent<Icone>(seq + 3);
        b.AddComponentParameter(seq + 4, "Nom", icone);
        b.AddComponentParameter(seq + 5, "Taille", 24);
        b.CloseComponent();
        b.CloseElement();
    }

    [Inject]
    private IJSRuntime JS { get; set; } = default!;

    protected override void OnInitialized() => _demarrage = DemarrageWindows.EstActive;

    [Inject]
    private IApiBriberix ApiAidant { get; set; } = default!;

    private string? _erreurAidant;

    /// <summary>Propose d'aider les autres à distance, ou retire l'aide. Un administrateur approuve la demande.</summary>
    private async Task ChangerAidant(bool oui)
    {
        _erreurAidant = null;
        try
        {
            Session.Mettre(await ApiAidant.ModifierMoiAsync(new ModificationMoi(Aidant: oui)));
        }
        catch (ApiErreur erreur)
        {
            _erreurAidant = erreur.Message;
        }
    }

    private void Statique(bool statique)
    {
        // À activer, on retient tout de suite la position courante si aucune n'est encore retenue.
        if (statique && Options.PositionFixe is not { Length: 4 })
            FenetreApp.RetenirPosition?.Invoke();
        Changer(() => Options.IncrusterStatique = statique);
    }

    /// <summary>Note la position/taille actuelle, utile si on vient de la replacer à la souris.</summary>
    private async Task RetenirPosition()
    {
        FenetreApp.RetenirPosition?.Invoke();
        await Task.Delay(200);
        StateHasChanged();
    }

    /// <summary>Change le réglage et le retient, pour ce compte s'il est connecté.</summary>
    private void ChoisirTheme(string cle) =>
        Changer(() =>
        {
            Options.Theme = cle;
            Options.RetenirApparence(Session.Moi?.Id);
        });

    private void ChoisirPolice(string cle) =>
        Changer(() =>
        {
            Options.Police = cle;
            Options.RetenirApparence(Session.Moi?.Id);
        });

    /// <summary>Change la langue de l'application.</summary>
    private async Task ChoisirLangue(string langue)
    {
        if (!LangueApp.Choisir(Options, langue))
            return;

        // Connecté : la langue suit aussi le compte.
        if (Session.Connecte)
        {
            try
            {
                await Api.ModifierMoiAsync(new ModificationMoi(Langue: langue));
            }
            catch (ApiErreur)
            {
                // Local : la langue du poste est déjà gardée, le prochain démarrage s'en servira.
            }
        }

        // Sans relance possible, le rechargement montre tout dans la nouvelle langue.
        if (!LangueApp.Relancer())
            Navigation.NavigateTo(Navigation.Uri, forceLoad: true);
    }

    /// <summary>Un modèle de disposition, tel que le décrit le script de disposition.</summary>
    private sealed record ModeleDisposition(string Id, string Nom, bool Actif, bool PleinePage);
    private List<ModeleDisposition> _modeles = [];

    /// <summary>Le modèle actif, s'il y en a un.</summary>
    private ModeleDisposition? ModeleActif => _modeles.FirstOrDefault(m => m.Actif);

    protected override async Task OnAfterRenderAsync(bool premier)
    {
        if (premier)
            await LireModeles();
    }

    private async Task LireModeles()
    {
        try
        {
            _modeles = await JS.InvokeAsync<List<ModeleDisposition>>("briberixDisposition.modeles");
            StateHasChanged();
        }
        catch (JSException)
        {
            // Rien : la liste de modèles n'est qu'un réglage d'apparence.
        }
    }

    private async Task ModeEdition()
    {
        try
        {
            await JS.InvokeVoidAsync("briberixDisposition.basculer", true);
        }
        catch (JSException)
        {
            // La liste est relue quand même.
        }

        await LireModeles();
    }

    private async Task ChoisirModele(ChangeEventArgs e)
    {
        var id = e.Value?.ToString();
        if (string.IsNullOrEmpty(id))
            return;

        try
        {
            await JS.InvokeVoidAsync("briberixDisposition.choisirModele", id);
        }
        catch (JSException)
        {
            // La liste est relue quand même.
        }

        await LireModeles();
    }

    private async Task PleinePage(bool oui)
    {
        try
        {
            await JS.InvokeVoidAsync("briberixDisposition.pleinePage", oui);
        }
        catch (JSException)
        {
            // La liste est relue quand même.
        }

        await LireModeles();
    }

    private void BasculerDemarrage(bool actif)
    {
        try
        {
            DemarrageWindows.Activer(actif);
            _erreur = null;
        }
        catch (Exception ex)
        {
            _erreur = T.F("Impossible de modifier le démarrage automatique : {0}", ex.Message);
        }

        _demarrage = DemarrageWindows.EstActive;
    }

    private void Changer(Action modification)
    {
        modification();
        Options.Enregistrer();
    }

    private void Choisir(string domaine, string source)
    {
        Changer(() => Options.SourcesApi[domaine] = source);
        _relancer = true;
    }

    private void Tout(string source)
    {
        Changer(() =>
        {
            foreach (DomaineApi domaine in DomainesApi.Tous)
                Options.SourcesApi[domaine.Cle] = source;
        });
        _relancer = true;
    }

    private static bool EstDebug =>
#if DEBUG
        true;
#else
        false;
#endif

    private void BasculerDemo(bool actif)
    {
        Changer(() => Options.ModeDemo = actif);
        _relancer = true;
    }

    private void ParDefaut()
    {
        Changer(Options.SourcesApi.Clear);
        _relancer = true;
    }

    private void Tester()
    {
        Notificateur.Afficher(
            T.X("Tout fonctionne !"),
            T.X("Les notifications de Aldanix sont bien activées."),
            null);
    }

    [Inject]
    private NavigationManager Navigation { get; set; } = default!;

    [Inject]
    private IApiBriberix Api { get; set; } = default!;

    [Inject]
    private SessionBriberix Session { get; set; } = default!;

    [Inject]
    private INotificateur Notificateur { get; set; } = default!;

    [Inject]
    private ParametresApp Options { get; set; } = default!;
}
