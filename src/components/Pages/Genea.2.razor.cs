using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.FileProviders;
using garnevan.sydario.com.Components.Grimoire;
using garnevan.sydario.com.Services;
using Microsoft.Extensions.DependencyInjection;

namespace garnevan.sydario.com.Components.Pages;

public partial class Genea
{
    bool _noteOuverte;
    async Task Noter()
    {
        if (_note != null && Moi != null && Arbre.CleCoffre != null && Arbre.Salt != null)
        {
            var (in64, iv64) = await Security.SecretCoffre.ChiffrerAsync(_note, Arbre.CleCoffre, Arbre.Salt);
            var reponse = await PostLycka(Arbre.Slug, "note", new { cible = Moi.Id, in64, iv64 });
            Message(reponse != null ? T.Rien("Note enregistrée.") : T.MalRecu(), false);
        }
    }

    static string LigneJournal(JsonElement j)
    {
        string Lis(string nom)
            => j.TryGetProperty(nom, out var e) && e.ValueKind == JsonValueKind.String ? e.GetString() ?? "" : "";
        var action = Lis("action");
        var mine = Lis("mine");
        var d = DateTime.Now - DateTime.UnixEpoch.ToLocalTime().AddSeconds(j.TryGetProperty("ts", out var t) ? t.GetInt64() : 0);
        var quand = d.TotalMinutes < 1 ? T.X("à l'instant")
            : d.TotalMinutes < 60 ? T.F("il y a {0} min", (int)d.TotalMinutes)
            : d.TotalHours < 24 ? T.F("il y a {0} h", (int)d.TotalHours)
            : T.F("il y a {0} j", (int)d.TotalDays);
        return $"{quand} · {mine} · {action}";
    }

    async Task ChargerHistorique()
    {
        if (_historique != null)
        {
            return;
        }
        var s = await GetLycka($"genea/{Uri.EscapeDataString(Arbre.Slug!)}/historique");
        var els = s != null ? LitLycka(s) : null;
        _historique = els?.Select(e => e.Clone()).ToList() ?? [];
    }

    RenderFragment CartePersonne(NoeudArbre n) => builder =>
    {
        var moi = _toile?.Me;
        var liens = _toile?.Edges.Count(e => e.From == n.Id || e.To == n.Id) ?? 0;

        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "genea-carte-personne");
        if (!string.IsNullOrEmpty(n.Img))
        {
            builder.OpenElement(2, "img");
            builder.AddAttribute(3, "class", "genea-photo");
            builder.AddAttribute(4, "src", Image(n.Img));
            builder.AddAttribute(5, "alt");
            builder.CloseElement();
        }
        builder.OpenElement(6, "h2");
        builder.AddAttribute(7, "class", "titre");
        builder.AddContent(8, n.Name);
        builder.CloseElement();
        builder.OpenElement(9, "p");
        builder.AddAttribute(10, "class", "sous-texte");
        builder.AddContent(11, DescriptionNoeud(n, liens));
        builder.CloseElement();
        if (n.Since is int depuis)
        {
            builder.OpenElement(12, "p");
            builder.AddAttribute(13, "class", "sous-texte");
            builder.AddMarkupContent(14, "🎮 ");
            builder.AddContent(15, T.F("Joue à LoL depuis {0}", depuis));
            builder.CloseElement();
        }
        if (n.Url is { Length: > 1 } url && !n.Anon)
        {
            builder.OpenElement(16, "a");
            builder.AddAttribute(17, "class", "bouton-plume");
            builder.AddAttribute(18, "href", "joueurs/" + url.TrimStart('/'));
            builder.AddContent(19, T.X("Voir le profil"));
            builder.CloseElement();
        }
        builder.OpenElement(20, "h3");
        builder.AddAttribute(21, "class", "sous-titre");
        builder.AddContent(22, _paquet.Contains(n.Id) && _paquet.Count > 1
            ? T.F("Couleur du paquet ({0})", _paquet.Count)
            : T.X("Couleur du rond et du nom"));
        builder.CloseElement();
        builder.AddContent(23, Teintes("col", T.X("Rond"), _couleursChoisi.Item1));
        builder.AddContent(24, Teintes("ncol", T.X("Nom"), _couleursChoisi.Item2));

        if (moi != null && moi.Admin && n.Id.StartsWith('u'))
        {
            builder.OpenElement(25, "details");
            builder.AddAttribute(26, "class", "genea-secret");
            builder.AddAttribute(27, "ontoggle", EventCallback.Factory.Create<EventArgs>(this, () => ChargerHistorique()));
            builder.OpenElement(28, "summary");
            builder.AddContent(29, T.X("🕵 Historique (administration)"));
            builder.CloseElement();
            if (_historique != null)
            {
                if (_historique.Count == 0)
                {
                    builder.OpenElement(30, "small");
                    builder.AddAttribute(31, "class", "sous-texte");
                    builder.AddContent(32, T.X("Rien au journal."));
                    builder.CloseElement();
                }
                foreach (var j in _historique)
                {
                    builder.OpenElement(33, "small");
                    builder.AddAttribute(34, "class", "genea-journal");
                    builder.AddContent(35, LigneJournal(j));
                    builder.CloseElement();
                }
            }
            builder.CloseElement();
        }

        if (moi != null && n.Id != moi.Id && n.Id.StartsWith('u'))
        {
            var id = IdDe(n.Id);
            var actuel = moi.Links?.GetValueOrDefault(n.Id) ?? "";
            var demande = moi.Asks?.GetValueOrDefault(n.Id);
            if (!moi.Inside)
            {
                builder.OpenElement(36, "p");
                builder.AddAttribute(37, "class", "sous-texte");
                builder.AddContent(38, T.X("Entre dans l'arbre pour relier cette personne."));
                builder.CloseElement();
            }
            else
            {
                var different = moi.Uneven?.Contains(n.Id) ?? false;
                if (different)
                {
                    builder.OpenElement(39, "p");
                    builder.AddAttribute(40, "class", "genea-avis");
                    builder.AddContent(41, T.X("⭐ manquante : vous ne voyez pas ce lien de la même façon. Chacun garde sa version ; l'étoile apparaît le jour où vous dites tous les deux la même chose."));
                    builder.CloseElement();
                }
                else if (LienParfait(n.Id))
                {
                    builder.OpenElement(42, "p");
                    builder.AddAttribute(43, "class", "genea-avis ok");
                    builder.AddContent(44, T.X("⭐ Lien parfait : vous dites tous les deux la même chose."));
                    builder.CloseElement();
                }
                if (demande != null && actuel.Length == 0)
                {
                    builder.OpenElement(45, "p");
                    builder.AddAttribute(46, "class", "genea-avis");
                    builder.AddContent(47, T.F("Cette personne t'a ajouté comme : {0}. Est-ce le cas ? Choisis ci-dessous.", NomGenre(demande)));
                    builder.CloseElement();
                }
                builder.OpenElement(48, "h3");
                builder.AddAttribute(49, "class", "sous-titre");
                builder.AddContent(50, T.X("C'est…"));
                builder.CloseElement();

                builder.OpenElement(51, "div");
                builder.AddAttribute(52, "class", "genea-genres");
                foreach (var (genre, libelle) in _moi?.Genres ?? new Dictionary<string, string>())
                {
                    builder.OpenElement(53, "button");
                    builder.AddAttribute(54, "type", "button");
                    builder.AddAttribute(55, "class", $"genre k-{genre} {(genre == actuel ? "choisi" : "")}");
                    builder.AddAttribute(56, "disabled", Occupe);
                    builder.AddAttribute(57, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ChoisirGenre(id, genre)));
                    builder.AddContent(58, libelle);
                    builder.CloseElement();
                }
                builder.CloseElement();

                if (actuel.Length > 0)
                {
                    var meta = moi.Meta?.GetValueOrDefault(n.Id);
                    builder.OpenElement(59, "label");
                    builder.AddAttribute(60, "class", "champ en-ligne");
                    builder.OpenElement(61, "span");
                    builder.AddContent(62, T.X("Je l'ai connu en"));
                    builder.CloseElement();
                    builder.OpenElement(63, "select");
                    builder.AddAttribute(64, "value", meta?.Met?.ToString() ?? "");
                    builder.AddAttribute(65, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, e => ChoisirAnnee(id, e)));
                    builder.OpenElement(66, "option");
                    builder.AddAttribute(67, "value");
                    builder.AddMarkupContent(68, "—");
                    builder.CloseElement();
                    for (var annee = DateTime.Now.Year; annee >= 2009; annee--)
                    {
                        builder.OpenElement(69, "option");
                        builder.AddAttribute(70, "value", annee);
                        builder.AddContent(71, annee);
                        builder.CloseElement();
                    }
                    builder.CloseElement();
                    builder.CloseElement();

                    if (meta != null && meta.Mutual)
                    {
                        var complet = !string.IsNullOrEmpty(meta.Fm) && !string.IsNullOrEmpty(meta.How);
                        builder.OpenElement(72, "div");
                        builder.AddAttribute(73, "class", "genea-rencontre " + (complet ? "" : "a-faire"));
                        builder.OpenElement(74, "small");
                        builder.AddContent(75, T.X("🤝 Lien réciproque"));
                        builder.CloseElement();

                        builder.OpenElement(76, "select");
                        builder.AddAttribute(77, "value", meta.Fm ?? "");
                        builder.AddAttribute(78, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, e => ChoisirPremierPas(id, e)));
                        builder.OpenElement(79, "option");
                        builder.AddAttribute(80, "value");
                        builder.AddContent(81, T.X("Qui a fait le premier pas ?"));
                        builder.CloseElement();
                        foreach (var (cle, libelle) in moi.FirstOpts ?? new Dictionary<string, string>())
                        {
                            builder.OpenElement(82, "option");
                            builder.AddAttribute(83, "value", cle);
                            builder.AddContent(84, libelle);
                            builder.CloseElement();
                        }
                        builder.CloseElement();

                        builder.OpenElement(85, "select");
                        builder.AddAttribute(86, "value", meta.How ?? "");
                        builder.AddAttribute(87, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, e => ChoisirRencontre(id, e)));
                        builder.OpenElement(88, "option");
                        builder.AddAttribute(89, "value");
                        builder.AddContent(90, T.X("Comment vous êtes-vous connus ?"));
                        builder.CloseElement();
                        foreach (var (cle, libelle) in moi.HowOpts ?? new Dictionary<string, string>())
                        {
                            builder.OpenElement(91, "option");
                            builder.AddAttribute(92, "value", cle);
                            builder.AddContent(93, libelle);
                            builder.CloseElement();
                        }
                        builder.CloseElement();
                        builder.CloseElement();
                    }
                    if (meta?.First is long premiere)
                    {
                        builder.OpenElement(94, "p");
                        builder.AddAttribute(95, "class", "genea-avis");
                        builder.AddContent(96, PremierePartie(premiere, meta.Met));
                        builder.CloseElement();
                    }
                }

                builder.OpenElement(97, "details");
                builder.AddAttribute(98, "class", "genea-secret");
                builder.AddAttribute(99, "open", _noteOuverte);
                builder.AddAttribute(100, "ontoggle", EventCallback.Factory.Create<EventArgs>(this, () => BasculerNote(n.Id)));
                builder.OpenElement(101, "summary");
                builder.AddContent(102, T.X("🔒 Note secrète"));
                builder.CloseElement();
                if (Arbre.CleCoffre == null)
                {
                    var creer = _coffre?.Salt is { Length: 0 };
                    builder.OpenElement(103, "small");
                    builder.AddAttribute(104, "class", "sous-texte");
                    builder.AddContent(105, creer
                        ? T.X("Choisis une phrase secrète (10 caractères ou plus). Elle chiffre tes notes ici, dans l'application : le site ne la reçoit jamais et ne peut rien lire. Oubliée = notes perdues.")
                        : T.X("Ta phrase secrète ouvre tes notes. Le site ne la connaît pas."));
                    builder.CloseElement();

                    builder.OpenElement(106, "input");
                    builder.AddAttribute(107, "type", "password");
                    builder.AddAttribute(108, "placeholder", T.X("Phrase secrète"));
                    builder.AddAttribute(109, "value", BindConverter.FormatValue(_phrase1));
                    builder.AddAttribute(110, "onchange", EventCallback.Factory.CreateBinder(this, v => _phrase1 = v, _phrase1));
                    builder.SetUpdatesAttributeName("value");
                    builder.CloseElement();
                    if (creer)
                    {
                        builder.OpenElement(111, "input");
                        builder.AddAttribute(112, "type", "password");
                        builder.AddAttribute(113, "placeholder", T.X("La même, encore"));
                        builder.AddAttribute(114, "value", BindConverter.FormatValue(_phrase2));
                        builder.AddAttribute(115, "onchange", EventCallback.Factory.CreateBinder(this, v => _phrase2 = v, _phrase2));
                        builder.SetUpdatesAttributeName("value");
                        builder.CloseElement();
                    }

                    builder.OpenElement(116, "div");
                    builder.AddAttribute(117, "class", "ligne-actions");
                    builder.OpenElement(118, "button");
                    builder.AddAttribute(119, "class", "bouton-plume");
                    builder.AddAttribute(120, "type", "button");
                    builder.AddAttribute(121, "disabled", Occupe);
                    builder.AddAttribute(122, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OuvrirCoffre(n.Id)));
                    builder.AddContent(123, creer ? T.X("Créer mon coffre") : T.X("Ouvrir mon coffre"));
                    builder.CloseElement();
                    if (!creer && _coffre != null)
                    {
                        builder.OpenElement(124, "button");
                        builder.AddAttribute(125, "class", "lien-plume danger");
                        builder.AddAttribute(126, "type", "button");
                        builder.AddAttribute(127, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, DemanderEffacerCoffre));
                        builder.AddContent(128, T.X("Phrase oubliée : effacer mon coffre"));
                        builder.CloseElement();
                    }
                    builder.CloseElement();
                }
                else
                {
                    builder.OpenElement(129, "textarea");
                    builder.AddAttribute(130, "rows", "4");
                    builder.AddAttribute(131, "maxlength", "2000");
                    builder.AddAttribute(132, "placeholder", T.X("Un élément marquant avec cette personne… (toi seul peux le lire)"));
                    builder.AddAttribute(133, "value", BindConverter.FormatValue(_note));
                    builder.AddAttribute(134, "onchange", EventCallback.Factory.CreateBinder(this, v => _note = v, _note));
                    builder.SetUpdatesAttributeName("value");
                    builder.CloseElement();

                    builder.OpenElement(135, "button");
                    builder.AddAttribute(136, "class", "bouton-plume");
                    builder.AddAttribute(137, "type", "button");
                    builder.AddAttribute(138, "disabled", Occupe);
                    builder.AddAttribute(139, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Noter()));
                    builder.AddContent(140, T.X("💾 Enregistrer chiffré"));
                    builder.CloseElement();

                    builder.OpenElement(141, "small");
                    builder.AddAttribute(142, "class", "sous-texte");
                    builder.AddContent(143, T.X("🔐 Chiffrée avant de partir : même le site ne peut pas la lire."));
                    builder.CloseElement();
                }
                builder.CloseElement();

                builder.OpenElement(144, "h3");
                builder.AddAttribute(145, "class", "sous-titre");
                builder.AddContent(146, T.X("Étiquettes (tu peux en mettre plusieurs)"));
                builder.CloseElement();
                builder.OpenElement(147, "div");
                builder.AddAttribute(148, "class", "genea-genres");
                foreach (var (etiquette, libelle) in _moi?.Etiquettes ?? new Dictionary<string, string>())
                {
                    var mise = (moi.Tags?.GetValueOrDefault(n.Id) ?? Array.Empty<string>()).Contains(etiquette);
                    builder.OpenElement(149, "button");
                    builder.AddAttribute(150, "type", "button");
                    builder.AddAttribute(151, "class", "genre " + (mise ? "choisi" : ""));
                    builder.AddAttribute(152, "disabled", Occupe);
                    builder.AddAttribute(153, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => BasculerEtiquette(id, etiquette, mise)));
                    builder.AddContent(154, mise ? "✓ " : "");
                    builder.AddContent(155, libelle);
                    builder.CloseElement();
                }
                builder.CloseElement();

                builder.OpenElement(156, "details");
                builder.AddAttribute(157, "class", "meme-compte");
                builder.AddAttribute(158, "ontoggle", EventCallback.Factory.Create<EventArgs>(this, () => ChargerMeme(id)));
                builder.OpenElement(159, "summary");
                builder.AddMarkupContent(160, "🧩 ");
                builder.AddContent(161, T.X("Même personne que d'autres comptes ?"));
                builder.CloseElement();
                builder.OpenElement(162, "p");
                builder.AddAttribute(163, "class", "sous-texte");
                builder.AddContent(164, T.X("Coche les autres comptes que tu crois être cette même personne. C'est gardé et vu seulement par les administrateurs, qui le comparent avec ce que la personne déclare elle-même."));
                builder.CloseElement();
                builder.OpenElement(165, "input");
                builder.AddAttribute(166, "placeholder", T.X("Chercher un nom ou un Riot ID"));
                builder.AddAttribute(167, "aria-label", T.X("Chercher un nom ou un Riot ID"));
                builder.AddAttribute(168, "value", BindConverter.FormatValue(_filtreMeme));
                builder.AddAttribute(169, "oninput", EventCallback.Factory.CreateBinder(this, v => _filtreMeme = v, _filtreMeme));
                builder.SetUpdatesAttributeName("value");
                builder.CloseElement();
                builder.OpenElement(170, "ul");
                builder.AddAttribute(171, "class", "liste-meme-compte");
                foreach (var (cle, libelle) in CandidatsMeme(n.Id))
                {
                    var coche = _memeChoisis.Contains(cle);
                    builder.OpenElement(172, "li");
                    builder.OpenElement(173, "label");
                    builder.AddAttribute(174, "class", "case");
                    builder.OpenElement(175, "input");
                    builder.AddAttribute(176, "type", "checkbox");
                    builder.AddAttribute(177, "checked", coche);
                    builder.AddAttribute(178, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, () => BasculerMeme(cle)));
                    builder.CloseElement();
                    builder.AddContent(179, libelle);
                    builder.CloseElement();
                    builder.CloseElement();
                }
                builder.CloseElement();
                builder.OpenElement(180, "div");
                builder.AddAttribute(181, "class", "ligne-actions");
                builder.OpenElement(182, "span");
                builder.AddAttribute(183, "class", "sous-texte");
                builder.AddContent(184, T.F("{0} compte(s) coché(s)", _memeChoisis.Count));
                builder.CloseElement();
                builder.OpenElement(185, "button");
                builder.AddAttribute(186, "class", "bouton-plume");
                builder.AddAttribute(187, "type", "button");
                builder.AddAttribute(188, "disabled", Occupe);
                builder.AddAttribute(189, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => EnregistrerMeme(id)));
                builder.AddContent(190, T.X("Enregistrer"));
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
            }
        }
        builder.CloseElement();
    };
}
