using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text.Json;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using Microsoft.Maui.ApplicationModel.DataTransfer;
using garnevan.sydario.com.Components.Grimoire;
using garnevan.sydario.com.Components.Ornements;
using garnevan.sydario.com.Services;
using garnevan.sydario.com.Services.Api;
using garnevan.sydario.com.Services.Lcu;

namespace garnevan.sydario.com.Components.Pages;

/// <summary>
/// Vérifie sur ce poste que chaque route du client que l'application utilise répond, et
/// montre le résultat. Sans ce test, rien ne prouve que le client, sa version ou l'état
/// d'un salon n'a pas changé sans prévenir : l'interface affiche alors un vide dont personne
/// ne comprend la cause.
/// </summary>
[Route("/diagnostic-lcu")]
public class DiagnosticLcu : ComponentBase, IDisposable
{
    private readonly List<(string Route, string Usage, int Statut)> _lectures = [];
    private EtatLol _lol = EtatLol.Initial;
    private IReadOnlyList<AppelLcu> _journal = [];
    private string? _brut;
    private string _routeBrute = "";
    private bool _enCours;
    private string? _message;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<PageTitle>(0);
        builder.AddAttribute(1, "ChildContent", (RenderFragment)(titre =>
            titre.AddContent(2, T.X("Diagnostic du client LoL"))));
        builder.CloseComponent();

        builder.OpenElement(3, "div");
        builder.AddAttribute(4, "class", "ecran");

        builder.OpenComponent<EnTete>(5);
        builder.AddComponentParameter(6, "Rubrique", "Inspectio");
        builder.AddComponentParameter(7, "Titre", T.X("Diagnostic du client LoL"));
        builder.AddComponentParameter(8, "SousTitre", T.X("Ce que l'application voit de ton client League of Legends, et la réponse de chaque route qu'elle utilise."));
        builder.AddAttribute(9, "ChildContent", (RenderFragment)(entete =>
        {
            entete.OpenElement(10, "button");
            entete.AddAttribute(11, "class", "bouton");
            entete.AddAttribute(12, "type", "button");
            entete.AddAttribute(13, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Copier));
            entete.OpenElement(14, "span");
            entete.AddAttribute(15, "class", "cire cire-or");
            entete.OpenComponent<Icone>(16);
            entete.AddComponentParameter(17, "Nom", "copie");
            entete.AddComponentParameter(18, "Taille", 24);
            entete.CloseComponent();
            entete.CloseElement();
            entete.AddContent(19, T.X("Copier le rapport"));
            entete.CloseElement();
            entete.OpenElement(20, "button");
            entete.AddAttribute(21, "class", "bouton-plume");
            entete.AddAttribute(22, "type", "button");
            entete.AddAttribute(23, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, EnregistrerFichier));
            entete.AddContent(24, T.X("Enregistrer dans un fichier"));
            entete.CloseElement();
        }));
        builder.CloseComponent();

        if (_message != null)
        {
            builder.OpenElement(25, "p");
            builder.AddAttribute(26, "class", "bandeau info");
            builder.AddContent(27, _message);
            builder.CloseElement();
        }

        // ─── la connexion au client ──────────────────────────────────────────────────────
        builder.OpenElement(28, "section");
        builder.AddAttribute(29, "class", "cadre");
        builder.OpenElement(30, "h2");
        builder.AddAttribute(31, "class", "titre");
        builder.AddContent(32, T.X("La connexion au client"));
        builder.CloseElement();
        builder.OpenElement(33, "dl");
        builder.AddAttribute(34, "class", "traits-diag");

        builder.OpenElement(35, "dt");
        builder.AddContent(36, T.X("Application"));
        builder.CloseElement();
        builder.OpenElement(37, "dd");
        builder.AddContent(38, LibelleVersion.Libelle);
        builder.AddMarkupContent(39, " · ");
        builder.AddContent(40, T.X("empreinte"));
        builder.AddContent(41, " ");
        builder.OpenElement(42, "code");
        builder.AddContent(43, IntegriteApp.Hash);
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(44, "dt");
        builder.AddContent(45, T.X("Client"));
        builder.CloseElement();
        builder.OpenElement(46, "dd");
        builder.AddContent(47, _lol.Client switch
        {
            EtatClient.Ferme => T.X("fermé (aucun lockfile trouvé)"),
            EtatClient.SansCompte => T.X("ouvert, aucun compte connecté"),
            _ => T.X("ouvert et connecté"),
        });
        builder.CloseElement();

        builder.OpenElement(48, "dt");
        builder.AddContent(49, T.X("Dossier"));
        builder.CloseElement();
        builder.OpenElement(50, "dd");
        builder.OpenElement(51, "code");
        builder.AddContent(52, Surveillant.DossierClient ?? "—");
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(53, "dt");
        builder.AddContent(54, T.X("Connexion"));
        builder.CloseElement();
        builder.OpenElement(55, "dd");
        builder.AddContent(56, Surveillant.Connexion is { } connexion
            ? $"https://127.0.0.1:{connexion.Item1} (processus {connexion.Item3}, {connexion.Item2})"
            : "—");
        builder.CloseElement();

        builder.OpenElement(57, "dt");
        builder.AddContent(58, T.X("Compte"));
        builder.CloseElement();
        builder.OpenElement(59, "dd");
        builder.AddContent(60, _lol.Compte is { } compte
            ? $"{compte.RiotId} · niveau {compte.Niveau} · icône {compte.IconeId}"
            : "—");
        builder.CloseElement();

        builder.OpenElement(61, "dt");
        builder.AddContent(62, T.X("Serveur"));
        builder.CloseElement();
        builder.OpenElement(63, "dd");
        builder.AddContent(64, _lol.Serveur ?? T.X("inconnu (riotclient/region-locale n'a pas répondu)"));
        builder.CloseElement();

        builder.OpenElement(65, "dt");
        builder.AddContent(66, T.X("Phase"));
        builder.CloseElement();
        builder.OpenElement(67, "dd");
        builder.AddContent(68, _lol.PhaseTexte);
        builder.CloseElement();

        builder.OpenElement(69, "dt");
        builder.AddContent(70, T.X("Salon"));
        builder.CloseElement();
        builder.OpenElement(71, "dd");
        builder.AddContent(72, _lol.Lobby is { } salon
            ? $"{salon.File} · {salon.Membres.Count} membre(s){(salon.JeSuisChef ? T.X(" · tu es chef") : "")}"
            : "aucun");
        builder.CloseElement();

        builder.OpenElement(73, "dt");
        builder.AddContent(74, T.X("Invitations reçues"));
        builder.CloseElement();
        builder.OpenElement(75, "dd");
        builder.AddContent(76, _lol.InvitationsRecues.Count);
        builder.CloseElement();

        builder.CloseElement();
        builder.CloseElement();

        // ─── le rendu ────────────────────────────────────────────────────────────────────
        builder.OpenElement(77, "section");
        builder.AddAttribute(78, "class", "cadre");
        builder.OpenElement(79, "h2");
        builder.AddAttribute(80, "class", "titre");
        builder.AddContent(81, T.X("Le rendu"));
        builder.CloseElement();
        builder.OpenElement(82, "dl");
        builder.AddAttribute(83, "class", "traits-diag");

        builder.OpenElement(84, "dt");
        builder.AddContent(85, T.X("Carte graphique"));
        builder.CloseElement();
        builder.OpenElement(86, "dd");
        builder.AddContent(87, _rendu?.Carte ?? "…");
        if (_rendu is { Vendeur: { Length: > 0 } vendeur })
        {
            builder.OpenElement(88, "span");
            builder.AddAttribute(89, "class", "sous-texte");
            builder.AddMarkupContent(90, " · ");
            builder.AddContent(91, vendeur);
            builder.CloseElement();
        }
        builder.CloseElement();

        builder.OpenElement(92, "dt");
        builder.AddContent(93, T.X("Accélération matérielle"));
        builder.CloseElement();
        builder.OpenElement(94, "dd");
        if (_rendu == null)
        {
            builder.AddMarkupContent(95, "…");
        }
        else if (_rendu.Logiciel)
        {
            builder.OpenElement(96, "span");
            builder.AddAttribute(97, "class", "etiquette sang");
            builder.AddContent(98, T.X("désactivée : rendu logiciel"));
            builder.CloseElement();
        }
        else
        {
            builder.OpenElement(99, "span");
            builder.AddAttribute(100, "class", "etiquette vert");
            builder.AddContent(101, T.X("active"));
            builder.CloseElement();
        }
        builder.CloseElement();

        builder.OpenElement(102, "dt");
        builder.AddContent(103, T.X("Effets"));
        builder.CloseElement();
        builder.OpenElement(104, "dd");
        builder.AddContent(105, _rendu?.Moteur ?? "…");
        builder.AddContent(106, _rendu?.Raison is { Length: > 0 } raison ? " — " + raison : "");
        builder.CloseElement();

        builder.OpenElement(107, "dt");
        builder.AddContent(108, T.X("WebGPU"));
        builder.CloseElement();
        builder.OpenElement(109, "dd");
        builder.AddContent(110, _rendu?.Webgpu ?? "…");
        builder.CloseElement();

        builder.OpenElement(111, "dt");
        builder.AddContent(112, T.X("Images par seconde"));
        builder.CloseElement();
        builder.OpenElement(113, "dd");
        builder.AddContent(114, _rendu is { Fps: > 0 } images
            ? $"{images.Fps} (qualité {images.Qualite} %, densité {images.Densite})"
            : "—");
        builder.CloseElement();

        builder.OpenElement(115, "dt");
        builder.AddContent(116, T.X("Écran"));
        builder.CloseElement();
        builder.OpenElement(117, "dd");
        builder.AddContent(118, _rendu?.Ecran ?? "…");
        builder.AddMarkupContent(119, " · fenêtre ");
        builder.AddContent(120, _rendu?.Fenetre ?? "…");
        builder.CloseElement();

        builder.CloseElement();
        builder.CloseElement();

        // ─── 1. les lectures ─────────────────────────────────────────────────────────────
        builder.OpenElement(121, "section");
        builder.AddAttribute(122, "class", "cadre");
        builder.OpenElement(123, "h2");
        builder.AddAttribute(124, "class", "titre");
        builder.AddContent(125, T.X("1. Les lectures (sans effet sur ton client)"));
        builder.CloseElement();
        builder.OpenElement(126, "p");
        builder.AddContent(127, T.X("Interroge toutes les routes que l'application lit. Rien ne change dans ton client."));
        builder.CloseElement();
        builder.OpenElement(128, "div");
        builder.AddAttribute(129, "class", "ligne-actions");
        builder.OpenElement(130, "button");
        builder.AddAttribute(131, "class", "bouton");
        builder.AddAttribute(132, "type", "button");
        builder.AddAttribute(133, "disabled", _enCours || _lol.Client == EtatClient.Ferme);
        builder.AddAttribute(134, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Lectures));
        builder.OpenElement(135, "span");
        builder.AddAttribute(136, "class", "cire cire-vert");
        builder.OpenComponent<Icone>(137);
        builder.AddComponentParameter(138, "Nom", "oeil");
        builder.AddComponentParameter(139, "Taille", 24);
        builder.CloseComponent();
        builder.CloseElement();
        builder.AddContent(140, T.X("Lancer les lectures"));
        builder.CloseElement();
        if (_enCours)
        {
            builder.OpenComponent<Fiole>(141);
            builder.CloseComponent();
        }
        builder.CloseElement();

        if (_lectures.Count > 0)
        {
            builder.OpenElement(142, "table");
            builder.AddAttribute(143, "class", "manuscrit diag");
            builder.OpenElement(144, "thead");
            builder.OpenElement(145, "tr");
            builder.OpenElement(146, "th");
            builder.AddContent(147, T.X("Route"));
            builder.CloseElement();
            builder.OpenElement(148, "th");
            builder.AddContent(149, T.X("Sert à"));
            builder.CloseElement();
            builder.OpenElement(150, "th");
            builder.AddContent(151, T.X("Statut"));
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.OpenElement(152, "tbody");
            foreach (var (route, usage, statut) in _lectures)
            {
                builder.OpenElement(153, "tr");
                builder.OpenElement(154, "td");
                builder.OpenElement(155, "code");
                builder.AddContent(156, route);
                builder.CloseElement();
                builder.CloseElement();
                builder.OpenElement(157, "td");
                builder.AddContent(158, usage);
                builder.CloseElement();
                builder.OpenElement(159, "td");
                builder.OpenElement(160, "span");
                builder.AddAttribute(161, "class", "etiquette " + (Normal(route, statut) ? "vert" : "sang"));
                builder.AddContent(162, statut == 0 ? "échec" : statut.ToString());
                builder.AddContent(163, statut == 404 && route == "lol-lobby/v2/lobby" ? " · aucun salon (normal)" : "");
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.CloseElement();
        }
        builder.CloseElement();

        // ─── 2. les actions ──────────────────────────────────────────────────────────────
        builder.OpenElement(164, "section");
        builder.AddAttribute(165, "class", "cadre");
        builder.OpenElement(166, "h2");
        builder.AddAttribute(167, "class", "titre");
        builder.AddContent(168, T.X("2. Les actions (elles agissent sur ton client)"));
        builder.CloseElement();
        builder.OpenElement(169, "p");
        builder.AddAttribute(170, "class", "sous-texte");
        builder.AddContent(171, T.X("Chaque bouton fait une seule chose, visible dans le client. Le résultat apparaît au journal plus bas."));
        builder.CloseElement();

        builder.OpenElement(172, "h3");
        builder.AddAttribute(173, "class", "sous-titre");
        builder.AddContent(174, T.X("Icône de profil (preuve de propriété du compte)"));
        builder.CloseElement();
        builder.OpenElement(175, "div");
        builder.AddAttribute(176, "class", "ligne-actions");
        builder.OpenElement(177, "button");
        builder.AddAttribute(178, "class", "bouton-plume");
        builder.AddAttribute(179, "type", "button");
        builder.AddAttribute(180, "disabled", _enCours || _lol.Compte == null);
        builder.AddAttribute(181, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, IconeIdentique));
        builder.AddContent(182, T.X("Remettre mon icône actuelle (aucun changement visible)"));
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(183, "div");
        builder.AddAttribute(184, "class", "ligne-actions");
        builder.AddAttribute(185, "style", "margin-top: 8px");
        builder.OpenElement(186, "label");
        builder.AddAttribute(187, "class", "champ");
        builder.OpenElement(188, "span");
        builder.AddContent(189, T.X("Icône gratuite d'essai"));
        builder.CloseElement();
        builder.OpenElement(190, "select");
        builder.AddAttribute(191, "class", "saisie");
        builder.AddAttribute(192, "value", BindConverter.FormatValue(_iconeEssai));
        builder.AddAttribute(193, "onchange", EventCallback.Factory.CreateBinder(this, (int valeur) => _iconeEssai = valeur, _iconeEssai));
        builder.SetUpdatesAttributeName("value");
        for (int numero = 0; numero <= 28; numero++)
        {
            builder.OpenElement(194, "option");
            builder.AddAttribute(195, "value", numero);
            builder.AddMarkupContent(196, "n° ");
            builder.AddContent(197, numero);
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.CloseElement();
        builder.OpenElement(198, "button");
        builder.AddAttribute(199, "class", "bouton-plume");
        builder.AddAttribute(200, "type", "button");
        builder.AddAttribute(201, "disabled", _enCours || _lol.Compte == null);
        builder.AddAttribute(202, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, IconeAllerRetour));
        builder.AddContent(203, T.X("Mettre cette icône 5 secondes, puis remettre la mienne"));
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(204, "h3");
        builder.AddAttribute(205, "class", "sous-titre");
        builder.AddContent(206, T.X("Salon"));
        builder.CloseElement();
        builder.OpenElement(207, "div");
        builder.AddAttribute(208, "class", "ligne-actions");
        builder.OpenElement(209, "button");
        builder.AddAttribute(210, "class", "bouton-plume");
        builder.AddAttribute(211, "type", "button");
        builder.AddAttribute(212, "disabled", _enCours || _lol.Client != EtatClient.Connecte);
        builder.AddAttribute(213, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Faire(Lcu.OuvrirSalonAsync(400))));
        builder.AddContent(214, T.X("Ouvrir un salon Normale (draft)"));
        builder.CloseElement();
        builder.OpenElement(215, "button");
        builder.AddAttribute(216, "class", "bouton-plume");
        builder.AddAttribute(217, "type", "button");
        builder.AddAttribute(218, "disabled", _enCours || _lol.Client != EtatClient.Connecte);
        builder.AddAttribute(219, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Faire(Lcu.OuvrirPartiePersonnaliseeAsync("Diagnostic BRIBERIX", "diag"))));
        builder.AddContent(220, T.X("Ouvrir une partie personnalisée"));
        builder.CloseElement();
        builder.OpenElement(221, "button");
        builder.AddAttribute(222, "class", "bouton-plume");
        builder.AddAttribute(223, "type", "button");
        builder.AddAttribute(224, "disabled", _enCours || _lol.Lobby == null);
        builder.AddAttribute(225, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Faire(Lcu.QuitterLobbyAsync())));
        builder.AddContent(226, T.X("Quitter le salon"));
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(227, "h3");
        builder.AddAttribute(228, "class", "sous-titre");
        builder.AddContent(229, T.X("Inviter un ami par son Riot ID (comme « Convoquer ma confrérie »)"));
        builder.CloseElement();
        if (_amis.Count == 0)
        {
            builder.OpenElement(230, "p");
            builder.AddAttribute(231, "class", "vide");
            builder.AddContent(232, T.X("Lance d'abord les lectures : la liste de tes amis en ligne apparaîtra ici."));
            builder.CloseElement();
        }
        else
        {
            builder.OpenElement(233, "div");
            builder.AddAttribute(234, "class", "ligne-actions");
            builder.OpenElement(235, "label");
            builder.AddAttribute(236, "class", "champ");
            builder.OpenElement(237, "span");
            builder.AddContent(238, T.X("Ami en ligne"));
            builder.CloseElement();
            builder.OpenElement(239, "select");
            builder.AddAttribute(240, "class", "saisie");
            builder.AddAttribute(241, "value", BindConverter.FormatValue(_ami));
            builder.AddAttribute(242, "onchange", EventCallback.Factory.CreateBinder(this, (string valeur) => _ami = valeur, _ami));
            builder.SetUpdatesAttributeName("value");
            builder.OpenElement(243, "option");
            builder.AddAttribute(244, "value", "");
            builder.AddMarkupContent(245, "—");
            builder.CloseElement();
            foreach (var (riotId, _, etat) in _amis)
            {
                builder.OpenElement(246, "option");
                builder.AddAttribute(247, "value", riotId);
                builder.AddContent(248, riotId);
                builder.AddContent(249, " (");
                builder.AddContent(250, etat);
                builder.AddContent(251, ")");
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.CloseElement();
            builder.OpenElement(252, "button");
            builder.AddAttribute(253, "class", "bouton-plume");
            builder.AddAttribute(254, "type", "button");
            builder.AddAttribute(255, "disabled", _enCours || _lol.Lobby == null || string.IsNullOrEmpty(_ami));
            builder.AddAttribute(256, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Inviter));
            builder.AddContent(257, T.X("Envoyer l'invitation"));
            builder.CloseElement();
            builder.CloseElement();
            builder.OpenElement(258, "p");
            builder.AddAttribute(259, "class", "sous-texte");
            builder.AddContent(260, T.X("Il faut être dans un salon. L'ami reçoit une vraie invitation : préviens-le."));
            builder.CloseElement();
        }

        builder.OpenElement(261, "h3");
        builder.AddAttribute(262, "class", "sous-titre");
        builder.AddContent(263, T.X("Entrer avec un code de tournoi Riot"));
        builder.CloseElement();
        builder.OpenElement(264, "p");
        builder.AddAttribute(265, "class", "sous-texte");
        builder.AddContent(266, T.X("Route du client :"));
        builder.AddContent(267, " ");
        builder.AddMarkupContent(268, "<code>POST lol-lobby/v1/tournaments/{code}/join</code>. ");
        builder.AddContent(269, T.X("Colle le code créé par le serveur ; sans code (ou avec un faux), le client refuse et rien ne change. Le code est tronqué dans le rapport."));
        builder.CloseElement();
        builder.OpenElement(270, "div");
        builder.AddAttribute(271, "class", "ligne-actions");
        builder.OpenElement(272, "label");
        builder.AddAttribute(273, "class", "champ");
        builder.AddAttribute(274, "style", "flex: 1 1 360px");
        builder.OpenElement(275, "span");
        builder.AddContent(276, T.X("Code de tournoi"));
        builder.CloseElement();
        builder.OpenElement(277, "input");
        builder.AddAttribute(278, "class", "saisie");
        builder.AddAttribute(279, "placeholder", T.X("NA04…"));
        builder.AddAttribute(280, "spellcheck", "false");
        builder.AddAttribute(281, "value", BindConverter.FormatValue(_codeTournoi));
        builder.AddAttribute(282, "oninput", EventCallback.Factory.CreateBinder(this, (string valeur) => _codeTournoi = valeur, _codeTournoi));
        builder.SetUpdatesAttributeName("value");
        builder.CloseElement();
        builder.CloseElement();
        builder.OpenElement(283, "button");
        builder.AddAttribute(284, "class", "bouton-plume");
        builder.AddAttribute(285, "type", "button");
        builder.AddAttribute(286, "disabled", _enCours || _lol.Client != EtatClient.Connecte || _lol.EnPartie || string.IsNullOrWhiteSpace(_codeTournoi));
        builder.AddAttribute(287, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Faire(Lcu.EntrerTournoiAsync(_codeTournoi))));
        builder.AddContent(288, T.X("Entrer dans la partie"));
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();

        // ─── 3. le journal ───────────────────────────────────────────────────────────────
        builder.OpenElement(289, "section");
        builder.AddAttribute(290, "class", "cadre");
        builder.OpenElement(291, "h2");
        builder.AddAttribute(292, "class", "titre");
        builder.AddContent(293, T.X("3. Le journal"));
        builder.CloseElement();
        builder.OpenElement(294, "div");
        builder.AddAttribute(295, "class", "ligne-actions");
        builder.OpenElement(296, "button");
        builder.AddAttribute(297, "class", "bouton-plume");
        builder.AddAttribute(298, "type", "button");
        builder.AddAttribute(299, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, (Action)JournalLcu.Vider));
        builder.AddContent(300, T.X("Vider le journal"));
        builder.CloseElement();
        builder.OpenElement(301, "span");
        builder.AddAttribute(302, "class", "sous-texte");
        builder.AddContent(303, T.F("{0} appel(s) · les PUUID sont masqués, le mot de passe du client n'y figure jamais.", _journal.Count));
        builder.CloseElement();
        builder.CloseElement();
        builder.OpenElement(304, "div");
        builder.AddAttribute(305, "class", "tableau-defilant");
        builder.OpenElement(306, "table");
        builder.AddAttribute(307, "class", "manuscrit diag");
        builder.OpenElement(308, "thead");
        builder.OpenElement(309, "tr");
        builder.OpenElement(310, "th");
        builder.AddContent(311, T.X("Heure"));
        builder.CloseElement();
        builder.OpenElement(312, "th");
        builder.AddContent(313, T.X("Appel"));
        builder.CloseElement();
        builder.OpenElement(314, "th");
        builder.AddContent(315, T.X("Statut"));
        builder.CloseElement();
        builder.OpenElement(316, "th");
        builder.AddContent(317, T.X("Réponse"));
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        builder.OpenElement(318, "tbody");
        foreach (var appel in _journal)
        {
            builder.OpenElement(319, "tr");
            builder.AddAttribute(320, "class", appel.Reussi ? "" : "echec");
            builder.OpenElement(321, "td");
            builder.AddContent(322, appel.Heure.ToString("HH:mm:ss"));
            builder.CloseElement();
            builder.OpenElement(323, "td");
            builder.OpenElement(324, "code");
            builder.AddContent(325, appel.Methode);
            builder.AddContent(326, " ");
            builder.AddContent(327, appel.Route);
            builder.CloseElement();
            if (appel.Envoye != null)
            {
                builder.AddMarkupContent(328, "<br>");
                builder.OpenElement(329, "small");
                builder.AddMarkupContent(330, "← ");
                builder.AddContent(331, appel.Envoye);
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.OpenElement(332, "td");
            builder.OpenElement(333, "span");
            builder.AddAttribute(334, "class", "etiquette " + (appel.Reussi ? "vert" : "sang"));
            builder.AddContent(335, appel.Statut == 0 ? "échec" : appel.Statut.ToString());
            builder.CloseElement();
            builder.AddContent(336, " ");
            builder.OpenElement(337, "small");
            builder.AddContent(338, appel.DureeMs);
            builder.AddContent(339, " ms");
            builder.CloseElement();
            builder.CloseElement();
            builder.OpenElement(340, "td");
            builder.AddAttribute(341, "class", "reponse");
            builder.OpenElement(342, "code");
            builder.AddContent(343, appel.Erreur ?? appel.Reponse);
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();

        if (EstDebug)
        {
            builder.OpenElement(344, "section");
            builder.AddAttribute(345, "class", "cadre");
            builder.OpenElement(346, "h2");
            builder.AddAttribute(347, "class", "titre");
            builder.AddContent(348, T.X("Réponse brute d'une route (Debug)"));
            builder.CloseElement();
            builder.OpenElement(349, "form");
            builder.AddAttribute(350, "class", "formulaire");
            builder.AddAttribute(351, "onsubmit", EventCallback.Factory.Create<EventArgs>(this, LireBrut));
            builder.AddEventPreventDefaultAttribute(352, "onsubmit", true);
            builder.OpenElement(353, "label");
            builder.AddAttribute(354, "class", "champ");
            builder.OpenElement(355, "span");
            builder.AddContent(356, T.X("Route GET (sans /api/app/v1)"));
            builder.CloseElement();
            builder.OpenElement(357, "input");
            builder.AddAttribute(358, "id", "route-brute");
            builder.AddAttribute(359, "placeholder", T.X("moi/billets"));
            builder.AddAttribute(360, "value", BindConverter.FormatValue(_routeBrute));
            builder.AddAttribute(361, "onchange", EventCallback.Factory.CreateBinder(this, (string valeur) => _routeBrute = valeur, _routeBrute));
            builder.SetUpdatesAttributeName("value");
            builder.CloseElement();
            builder.CloseElement();
            builder.OpenElement(362, "div");
            builder.AddAttribute(363, "class", "ligne-actions");
            builder.OpenElement(364, "button");
            builder.AddAttribute(365, "id", "lire-brut");
            builder.AddAttribute(366, "class", "bouton-plume");
            builder.AddAttribute(367, "type", "submit");
            builder.AddContent(368, T.X("Lire"));
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            if (_brut != null)
            {
                builder.OpenElement(369, "pre");
                builder.AddAttribute(370, "id", "reponse-brute");
                builder.AddAttribute(371, "class", "reponse-brute");
                builder.AddContent(372, _brut);
                builder.CloseElement();
            }
            builder.CloseElement();
        }

        // ─── temps par route ─────────────────────────────────────────────────────────────
        builder.OpenElement(373, "section");
        builder.AddAttribute(374, "class", "cadre");
        builder.OpenElement(375, "h2");
        builder.AddAttribute(376, "class", "titre");
        builder.AddContent(377, T.X("Temps par route (serveur BRIBERIX)"));
        builder.CloseElement();
        builder.OpenElement(378, "div");
        builder.AddAttribute(379, "class", "ligne-actions");
        builder.OpenElement(380, "button");
        builder.AddAttribute(381, "class", "bouton-plume");
        builder.AddAttribute(382, "type", "button");
        builder.AddAttribute(383, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => _mesures = MesuresRoutes.Toutes()));
        builder.AddContent(384, T.X("Relire"));
        builder.CloseElement();
        builder.OpenElement(385, "button");
        builder.AddAttribute(386, "class", "lien-plume");
        builder.AddAttribute(387, "type", "button");
        builder.AddAttribute(388, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, (Action)EffacerMesures));
        builder.AddContent(389, T.X("Remettre à zéro"));
        builder.CloseElement();
        builder.CloseElement();
        if (_mesures.Count == 0)
        {
            builder.OpenElement(390, "p");
            builder.AddAttribute(391, "class", "vide");
            builder.AddContent(392, T.X("Aucune requête depuis le démarrage (ou depuis la remise à zéro)."));
            builder.CloseElement();
        }
        else
        {
            builder.OpenElement(393, "div");
            builder.AddAttribute(394, "class", "tableau-defilant");
            builder.OpenElement(395, "table");
            builder.AddAttribute(396, "class", "manuscrit");
            builder.OpenElement(397, "thead");
            builder.OpenElement(398, "tr");
            builder.OpenElement(399, "th");
            builder.AddContent(400, T.X("Route"));
            builder.CloseElement();
            builder.OpenElement(401, "th");
            builder.AddAttribute(402, "title", T.X("Réponses venues du serveur"));
            builder.AddContent(403, T.X("Réseau"));
            builder.CloseElement();
            builder.OpenElement(404, "th");
            builder.AddAttribute(405, "title", T.X("Écrans servis tout de suite par la copie locale"));
            builder.AddContent(406, T.X("Copie locale"));
            builder.CloseElement();
            builder.OpenElement(407, "th");
            builder.AddAttribute(408, "title", T.X("304 Not Modified (ETag)"));
            builder.AddContent(409, "304");
            builder.CloseElement();
            builder.OpenElement(410, "th");
            builder.AddContent(411, T.X("App moy."));
            builder.CloseElement();
            builder.OpenElement(412, "th");
            builder.AddContent(413, T.X("App max"));
            builder.CloseElement();
            builder.OpenElement(414, "th");
            builder.AddAttribute(415, "title", T.X("Server-Timing app;dur"));
            builder.AddContent(416, T.X("Serveur moy."));
            builder.CloseElement();
            builder.OpenElement(417, "th");
            builder.AddAttribute(418, "title", T.X("App − serveur"));
            builder.AddContent(419, T.X("Réseau moy."));
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.OpenElement(420, "tbody");
            foreach (var mesure in _mesures)
            {
                builder.OpenElement(421, "tr");
                builder.OpenElement(422, "td");
                builder.OpenElement(423, "code");
                builder.AddContent(424, mesure.Route);
                builder.CloseElement();
                builder.CloseElement();
                builder.OpenElement(425, "td");
                builder.AddContent(426, mesure.Reseau);
                builder.CloseElement();
                builder.OpenElement(427, "td");
                builder.AddContent(428, mesure.Cache);
                builder.CloseElement();
                builder.OpenElement(429, "td");
                builder.AddContent(430, mesure.Pas304);
                builder.CloseElement();
                builder.OpenElement(431, "td");
                builder.AddContent(432, Ms(mesure.MoyenneMs));
                builder.CloseElement();
                builder.OpenElement(433, "td");
                builder.AddContent(434, Ms(mesure.MaxMs));
                builder.CloseElement();
                builder.OpenElement(435, "td");
                builder.AddContent(436, mesure.ServeurMoyenMs is { } serveur ? Ms(serveur) : "—");
                builder.CloseElement();
                builder.OpenElement(437, "td");
                builder.AddContent(438, mesure.ServeurMoyenMs is { } cote && mesure.Reseau > 0
                    ? Ms(Math.Max(0d, mesure.MoyenneMs - cote))
                    : "—");
                builder.CloseElement();
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
        }
        builder.CloseElement();

        builder.CloseElement();
    }

    [Inject] private ApiBriberixHttp Http { get; set; } = null!;
    private static bool EstDebug =>
#if DEBUG
        true;
#else
        false;
#endif

    private async Task LireBrut()
    {
        if (!EstDebug || string.IsNullOrWhiteSpace(_routeBrute)) return;
        try
        {
            _brut = await Http.BrutAsync(_routeBrute);
        }
        catch (ApiErreur erreur)
        {
            _brut = $"{erreur.Statut} {erreur.Code} : {erreur.Message}";
        }
    }

    private IReadOnlyList<MesuresRoutes.Mesure> _mesures = MesuresRoutes.Toutes();

    private static string Ms(double ms) => ms < 10 ? $"{ms:0.0} ms" : $"{ms:0} ms";

    private void EffacerMesures()
    {
        MesuresRoutes.Effacer();
        _mesures = [];
    }

    /// <summary>
    /// La route est appelée telle que l'application l'utilise. Les gabarits {puuid},
    /// {summonerId}, {nom} et {tag} sont remplis avec ta propre fiche, obtenue en lisant
    /// current-summoner : ainsi on vérifie la route réelle et non un montage de test.
    /// </summary>
    private static (string Route, string Usage)[] Routes =>
    [
        ("lol-summoner/v1/current-summoner", T.X("Compte connecté (Riot ID, niveau, icône)")),
        ("riotclient/region-locale", T.X("Serveur du compte (région)")),
        ("lol-chat/v1/me", T.X("Serveur et présence (autre source)")),
        ("lol-ranked/v1/current-ranked-stats", T.X("Rangs Solo/Duo et Flex")),
        ("lol-gameflow/v1/gameflow-phase", T.X("Phase (salon, recherche, partie…)")),
        ("lol-lobby/v2/lobby", T.X("Le salon et ses membres")),
        ("lol-lobby/v2/received-invitations", T.X("Invitations reçues")),
        ("lol-summoner/v1/alias/lookup?gameName={nom}&tagLine={tag}", T.X("Trouver un joueur par son Riot ID (pour l'inviter)")),
        ("lol-summoner/v2/summoners/puuid/{puuid}", T.X("Fiche d'un joueur trouvé (étape interne de l'invitation)")),
        ("lol-summoner/v1/summoners-by-puuid-cached/{puuid}", T.X("Même chose, route de secours")),
        ("lol-summoner/v1/summoners/{summonerId}", T.X("Nom d'un membre du salon")),
        ("lol-inventory/v2/inventory/SUMMONER_ICON", T.X("Icônes possédées (preuve par l'icône)")),
        ("lol-chat/v1/friends", T.X("Amis en ligne (à qui envoyer une invitation)")),
    ];

    private static bool Normal(string route, int statut) =>
        statut is >= 200 and < 300 || (statut == 404 && route == "lol-lobby/v2/lobby");

    protected override void OnInitialized()
    {
        _lol = Surveillant.Etat;
        _journal = JournalLcu.Tous;
        Surveillant.Change += SurLol;
        JournalLcu.Change += SurJournal;
    }

    private void SurLol(EtatLol etat)
    {
        _lol = etat;
        _ = InvokeAsync(StateHasChanged);
    }

    private void SurJournal() => _ = InvokeAsync(() =>
    {
        _journal = JournalLcu.Tous;
        StateHasChanged();
    });

    private async Task Lectures()
    {
        _enCours = true;
        _lectures.Clear();
        try
        {
            // L'identifiant du compte et son puuid viennent de current-summoner. Les routes
            // qui en dépendent s'appellent avec ces vraies valeurs, comme le fait le client,
            // pour vérifier la route telle que l'application l'utilise.
            var moi = await Surveillant.AppelerAsync(HttpMethod.Get,
                Routes[0].Route).ContinueWith(t => t.IsCompletedSuccessfully ? t.Result.Item2 : null);
            string puuid = (string?)moi?["puuid"] ?? "";
            long summonerId = (long?)moi?["summonerId"] ?? 0;

            foreach (var (modele, usage) in Routes)
            {
                string route = modele
                    .Replace("{puuid}", puuid)
                    .Replace("{summonerId}", summonerId.ToString())
                    .Replace("{nom}", Uri.EscapeDataString((string?)moi?["gameName"] ?? ""))
                    .Replace("{tag}", Uri.EscapeDataString((string?)moi?["tagLine"] ?? ""));
                System.Text.Json.Nodes.JsonNode? corps = null;
                int statut;
                try { (statut, corps) = await Surveillant.AppelerAsync(HttpMethod.Get, route); }
                catch (Exception e) when (e is InvalidOperationException or HttpRequestException or TaskCanceledException)
                { statut = 0; }
                _lectures.Add((modele, usage, statut));

                if (modele == "lol-chat/v1/friends" && corps is System.Text.Json.Nodes.JsonArray amis)
                {
                    _amis = amis
                        .Where(a => (string?)a?["availability"] is "chat" or "away" or "dnd" or "mobile")
                        .Select(a => (((string?)a!["gameName"] ?? (string?)a["name"]) + "#" + (string?)a["gameTag"],
                                      (string?)a["puuid"] ?? "", (string?)a["availability"] ?? ""))
                        .Where(a => a.Item2.Length > 0)
                        .OrderBy(a => a.Item1)
                        .ToList();
                }
                StateHasChanged();
                corps = null; // libère immédiatement la réponse lue pour ce test
            }
            _message = T.X("Lectures terminées. Clique « Copier le rapport » et colle-le dans la conversation.");
        }
        finally { _enCours = false; }
    }

    // ─── actions : chaque bouton fait une seule chose, visible dans le client ─────────

    private async Task Faire(Task<ActionsLcu.Resultat> action)
    {
        _enCours = true; StateHasChanged();
        try { _message = (await action).Message; }
        finally { _enCours = false; }
    }

    /// <summary>Met l'icône courante : rien ne change, mais la route est bien appelée.</summary>
    private Task IconeIdentique() => Faire(Lcu.ChangerIconeAsync(_lol.Compte!.IconeId));

    /// <summary>
    /// Met une icône, attend 5 s, remet la tienne : la preuve se fait à l'œil, sur ton profil.
    /// </summary>
    private async Task IconeAllerRetour()
    {
        int origine = _lol.Compte!.IconeId;
        await Faire(Lcu.ChangerIconeAsync(_iconeEssai));
        _message = T.F("Icône n° {0} : {1} Regarde ton profil dans le client. Retour à ta propre icône dans 5 secondes…", _iconeEssai, _message);
        StateHasChanged();
        await Task.Delay(5000);
        await Faire(Lcu.ChangerIconeAsync(origine));
        _message = $"Icône d'origine (n° {origine}) : {_message}";
    }

    private async Task Inviter()
    {
        _enCours = true;
        try
        {
            var (invites, trouves, message) = await Lcu.InviterAsync([_ami]);
            _message = message
                ?? (invites > 0 ? T.X("Invitation envoyée.") : T.F("Le client ne trouve pas ce joueur ({0}).", trouves.Count));
        }
        finally { _enCours = false; }
    }

    private string Entete() => string.Join(Environment.NewLine,
        $"- Application : {IntegriteApp.Version} · empreinte {IntegriteApp.Hash} · {DateTime.Now:yyyy-MM-dd HH:mm}",
        $"- Client : {_lol.Client switch { EtatClient.Ferme => T.X("fermé"), EtatClient.SansCompte => T.X("ouvert, sans compte"), _ => T.X("ouvert et connecté") }} · {_lol.PhaseTexte} · serveur {_lol.Serveur ?? "inconnu"}",
        $"- Dossier : {Surveillant.DossierClient ?? "—"} · port {(Surveillant.Connexion is { } c ? c.Port.ToString() : "—")}",
        $"- Compte : {(_lol.Compte is { } compte ? $"{compte.RiotId}, niveau {compte.Niveau}, icône {compte.IconeId}" : "—")}",
        $"- Salon : {(_lol.Lobby is { } salon ? $"{salon.File}, {salon.Membres.Count} membre(s), chef = {salon.JeSuisChef}" : "aucun")} · invitations reçues : {_lol.InvitationsRecues.Count}",
        $"- Carte graphique : {_rendu?.Carte ?? "—"} · accélération {(_rendu?.Logiciel == true ? "DÉSACTIVÉE" : "active")} · effets {_rendu?.Moteur ?? "—"}{(_rendu?.Raison is { Length: > 0 } r ? $" ({_rendu.Raison})" : "")} · {_rendu?.Fps ?? 0} images/s · écran {_rendu?.Ecran ?? "—"}");

    private async Task Copier()
    {
        await Clipboard.Default.SetTextAsync(JournalLcu.Rapport(Entete()));
        _message = T.X("Rapport copié : colle-le dans la conversation (Ctrl+V).");
    }

    private async Task EnregistrerFichier()
    {
        string fichier = Path.Combine(Services.Parametres.DossierDonnees,
            $"diagnostic-lcu-{DateTime.Now:yyyyMMdd-HHmmss}.md");
        Directory.CreateDirectory(Services.Parametres.DossierDonnees);
        await File.WriteAllTextAsync(fichier, JournalLcu.Rapport(Entete()));
        _message = T.F("Rapport enregistré : {0}", fichier);
    }

    // ─── le rendu ────────────────────────────────────────────────────────────────────

    /// <summary>
    /// Ce que WebView2 dit réellement du rendu.
    /// </summary>
    private InfoRendu? _rendu;
    private System.Threading.Timer? _minuterieRendu;

    protected override void OnAfterRender(bool premiere)
    {
        if (premiere)
            _minuterieRendu = new System.Threading.Timer(
                _ => _ = InvokeAsync(LireRendu), null, 0, 2000);
    }

    private async Task LireRendu()
    {
        try { _rendu = await JS.InvokeAsync<InfoRendu>("grimoireEffets.info"); StateHasChanged(); }
        catch (Exception e) when (e is Microsoft.JSInterop.JSException or
            Microsoft.JSInterop.JSDisconnectedException or TaskCanceledException or ObjectDisposedException)
        { }
    }

    private sealed record InfoRendu(
        string Moteur,
        string? Raison,
        string? Carte,
        string? Vendeur,
        bool Logiciel,
        string Webgpu,
        int Fps,
        int Qualite,
        double Densite,
        string Ecran,
        string Fenetre);

    public void Dispose()
    {
        _minuterieRendu?.Dispose();
        Surveillant.Change -= SurLol;
        JournalLcu.Change -= SurJournal;
    }

    [Inject] private IJSRuntime JS { get; set; } = null!;
    [Inject] private ActionsLcu Lcu { get; set; } = null!;
    [Inject] private SurveillantLol Surveillant { get; set; } = null!;

    private string _codeTournoi = "";
    private string _ami = "";
    private List<(string RiotId, string Puuid, string Etat)> _amis = new();
    private int _iconeEssai = 7;
}
