/*
 * Lets a user pick, preview, optionally crop and upload images for a fixed set of fields that
 * depends on the target: own profile, team or organisation. All picked files and all removals are
 * then sent together in one API call. OnParametersSetAsync loads per-field size limits into a
 * static cache shared by every instance, and loads the current images when the parent does not
 * pass them. BuildRenderTree draws one card per field, showing either the pending choice, the
 * removal mark or the current image. Choisir validates a file's size and sniffed type, stores it
 * by field key, and opens the crop sheet for still images; OnAfterRenderAsync then gives the
 * browser cropper the original bytes. Recadrer swaps in the cropped output, while Annuler, Envoyer
 * and DisposeAsync release previews through briberixRecadrage.liberer.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using garnevan.sydario.com.Components.Ornements;
using garnevan.sydario.com.Services;
using garnevan.sydario.com.Services.Api;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;

// Le composant « envoi d'images » de la plume : un point d'envoi par champ. Les images sont
// prises chez l'utilisateur, prévisualisées, recadrées au besoin, puis envoyées ensemble
// avec les champs à retirer.
namespace garnevan.sydario.com.Components.Grimoire
{
    /// <summary>
    /// Implements IAsyncDisposable so that previews still pending when the component goes away are
    /// handed back to the browser script.
    /// </summary>
    public class EnvoiImages : ComponentBase, IAsyncDisposable
    {
        /// <summary>La cible : <c>moi</c>, <c>equipes</c> ou <c>organisation</c>.</summary>
        [Parameter, EditorRequired] public string Cible { get; set; } = "moi";
        [Parameter] public string Titre { get; set; } = "";

        /// <summary>
        /// Vrai par défaut. Faux : la fiche est regardée, pas retouchée — elle montre les images
        /// en place sans offrir d'envoi ni de suppression.
        /// </summary>
        [Parameter] public bool Modifiable { get; set; } = true;

        /// <summary>Slug de la fiche (équipe, organisation) ; laissé vide pour son propre profil.</summary>
        [Parameter] public string Slug { get; set; }

        /// <summary>
        /// Images en place. Fournies par un propriétaire qui lit la fiche avec ses jetons (« Mes
        /// équipes »), pour que ce soit bien la fiche qu'il fait apparaître ; sinon elles sont
        /// relues au compte plume, qui ne vaut que pour les siennes.
        /// </summary>
        [Parameter] public IReadOnlyDictionary<string, string> Actuelles { get; set; }

        /// <summary>Avertie quand l'envoi a abouti, avec les images de la fiche.</summary>
        [Parameter] public EventCallback<IReadOnlyDictionary<string, string>> SurEnvoye { get; set; }

        [Inject] private IJSRuntime JS { get; set; }

        /// <summary>
        /// Provides the limits, the account's own current images, and the endpoint that receives
        /// the batch of files and removals.
        /// </summary>
        [Inject] private IApiBriberix Api { get; set; }

        /// <summary>
        /// Added as a valueless attribute on every element rendered here, including the img written
        /// as raw markup inside the crop sheet.
        /// </summary>
        private const string Portee = "b-uz1u689by6";

        /// <summary>
        /// Maps each field key to the source of its current image, which goes straight into src. It
        /// is replaced wholesale from the Actuelles parameter, from MesImagesAsync, or from the
        /// result of a send.
        /// </summary>
        private Dictionary<string, string> _actuelles = [];
        /// <summary>
        /// Pending files by field key, holding at most one per field because Choisir calls Annuler
        /// first. A field present here is displayed from its own preview instead of from
        /// _actuelles.
        /// </summary>
        private readonly Dictionary<string, Choix> _choix = [];
        /// <summary>
        /// Field keys marked for removal on the next send. Annuler clears both this set and _choix
        /// for a key, so choosing a file for a field also unmarks its removal.
        /// </summary>
        private readonly HashSet<string> _retirer = [];
        /// <summary>
        /// Static, so every instance of the component in the same runtime reuses the first
        /// successful load and skips the API call afterwards.
        /// </summary>
        private static LimitesImages _limitesGardees;
        /// <summary>
        /// Stays null until loaded. While both this and _erreur are null, the component shows only
        /// the Chargement spinner.
        /// </summary>
        private LimitesImages _limites;
        private string _erreur;
        private string _info;
        /// <summary>
        /// Key of the card to mark with the class "fautif". It is set by the checks in Choisir and
        /// by ApiErreur.Champ after a failed send.
        /// </summary>
        private string _champFautif;
        /// <summary>
        /// Holds the "Cible/Slug" key of the last load, so a parent re-render with the same target
        /// does not fetch everything again.
        /// </summary>
        private string _chargePour;
        /// <summary>
        /// True while Envoyer runs. It disables the send button and switches the button's label to
        /// "Envoi…".
        /// </summary>
        private bool _occupe;

        /// <summary>Le recadrage ouvert, s'il y en a un (la feuille apparaît alors).</summary>
        private Recadrage _recadrage;
        /// <summary>
        /// Captured from the crop frame div and passed to every briberixRecadrage call. It only
        /// refers to the frame after the sheet has been rendered.
        /// </summary>
        private ElementReference _cadreRecadrage;
        /// <summary>
        /// Value of the zoom slider, which the input limits to 1 through 8 in steps of 0.05. It is
        /// reset to 1 each time the sheet opens.
        /// </summary>
        private double _zoom = 1;
        /// <summary>
        /// Set by OuvrirRecadrage and consumed by the next OnAfterRenderAsync. This makes loading
        /// the cropper wait until the frame element exists, and run only once per opening.
        /// </summary>
        private bool _chargerRecadrage;

        /// <summary>
        /// Les points d'envoi, dans l'ordre de la page ; l'image tient la proportion qu'elle
        /// doit garder (l'aperçu la montre telle quelle, sans la déformer ni la rogner).
        /// </summary>
        private IReadOnlyList<ChampImage> Champs => Cible switch
        {
            "moi" =>
            [
                new("avatar", T.X("Avatar"), T.X("Carré, affiché dans un cercle. Une image animée ou une courte vidéo est permise."), 512, 512, "rond"),
                new("banniere", T.X("Bannière du profil"), T.X("Très large : le haut de ta fiche."), 1500, 300),
                new("fond", T.X("Arrière-plan du profil"), T.X("Paysage 16:9, derrière ta fiche publique."), 1920, 1080),
            ],
            "equipes" =>
            [
                new("logo", T.X("Logo de l'équipe"), T.X("Un seul symbole centré, lisible en tout petit."), 512, 512),
                new("banniere", T.X("Grande bannière"), T.X("Le haut de la page de l'équipe. Image ou vidéo."), 1500, 400),
                new("bande", T.X("Petite bannière"), T.X("Une bande sans texte : le site écrit le nom par-dessus."), 1200, 120),
                new("fond", T.X("Fond de la page d'équipe"), T.X("Paysage 16:9. Image ou vidéo."), 1920, 1080),
            ],
            _ =>
            [
                new("logo", T.X("Icône de l'organisation"), T.X("Un seul symbole centré, lisible en tout petit."), 512, 512),
                new("banniere", T.X("Bannière de l'organisation"), T.X("Le haut de sa page. Image ou vidéo."), 1500, 400),
            ],
        };


        /// <summary>Les limites propres à la cible.</summary>
        private IReadOnlyDictionary<string, LimiteImage> LimitesCible => Cible switch
        {
            "moi" => _limites?.Profil,
            "equipes" => _limites?.Equipe,
            _ => _limites?.Organisation,
        };

        /// <summary>
        /// Returns null when limits are not loaded yet or when the field is missing from the
        /// target's map. Callers then fall back to 5 MB for images and refuse video.
        /// </summary>
        private LimiteImage LimiteDe(string champ) =>
            LimitesCible is { } limites ? limites.GetValueOrDefault(champ) : null;

        /// <summary>Ce que le champ admet, en mots, pour l'aide sous le geste d'envoi.</summary>
        private string Limite(string champ)
        {
            // With no known limit, the limits line under the card renders empty.
            var limite = LimiteDe(champ);
            if (limite is null)
            {
                return "";
            }
            // The video clause appears only when the field has a video limit. For example, ImageMo
            // 5 and VideoMo 20 gives the sentence with both 5 and 20.
            return limite.VideoMo is { } video
                ? T.F("PNG, JPEG, GIF ou WebP : {0} Mo au plus · vidéo MP4 ou WebM : {1} Mo au plus", limite.ImageMo, video)
                : T.F("PNG, JPEG, GIF ou WebP : {0} Mo au plus", limite.ImageMo);
        }

        /// <summary>Les formats qu'un geste d'envoi accepte pour ce champ (le navigateur filtre).</summary>
        private string Accepte(string champ)
        {
            // This only filters the browser's file dialog; Choisir checks the type again from the
            // file's own bytes.
            var image = "image/png,image/jpeg,image/gif,image/webp";
            // Video MIME types are offered only for fields whose limit carries VideoMo.
            return LimiteDe(champ)?.VideoMo is null ? image : image + ",video/mp4,video/webm";
        }

        /// <summary>
        /// Under 1 MiB the size is shown in whole KiB, never below 1: 300 bytes gives "1 Ko" and
        /// 512000 gives "500 Ko". Larger sizes get one decimal in MiB, so 1572864 gives 1.5 Mo,
        /// with the separator taken from the current culture.
        /// </summary>
        private static string Mo(long octets) =>
            octets < 1024L * 1024 ? $"{Math.Max(1, octets / 1024)} Ko" : $"{octets / (1024.0 * 1024):0.0} Mo";

        /// <summary>
        /// Sequence numbers are fixed per call site rather than per loop pass, so the diff matches
        /// each card's elements by position within the loop on every render.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "section");
            builder.AddAttribute(1, "class", "cadre envoi-images");
            builder.AddAttribute(2, Portee);
            builder.OpenElement(3, "h2");
            builder.AddAttribute(4, "class", "titre");
            builder.AddAttribute(5, Portee);
            builder.AddContent(6, Titre);
            builder.CloseElement();

            // The spinner shows only until the limits arrive or loading fails. After a failure the
            // grid still renders, with the error shown in Bandeau.
            if (_limites is null && _erreur is null)
            {
                builder.OpenComponent<Chargement>(7);
                builder.CloseComponent();
            }
            else
            {
                builder.OpenComponent<Bandeau>(8);
                builder.AddComponentParameter(9, "Erreur", _erreur);
                builder.AddComponentParameter(10, "Info", _info);
                builder.CloseComponent();
                builder.AddMarkupContent(11, " ");
                builder.OpenElement(12, "div");
                builder.AddAttribute(13, "class", "grille-images");
                builder.AddAttribute(14, Portee);

                foreach (var c in Champs)
                {
                    var choix = _choix.GetValueOrDefault(c.Cle);
                    var retiree = _retirer.Contains(c.Cle);
                    // Display priority: a field marked for removal shows nothing, then a pending
                    // preview wins, and only then the current image.
                    var source = retiree ? null : choix?.Apercu ?? _actuelles.GetValueOrDefault(c.Cle);
                    // A pending choice is judged by its sniffed type, while a current image is
                    // judged by Media.EstVideo on its source string.
                    var video = choix is not null ? TypesFichier.EstVideo(choix.Type) : Media.EstVideo(source);

                    builder.OpenElement(15, "article");
                    // "modifiee" marks any card with a pending file or removal, so the user can
                    // see what the next send will change.
                    builder.AddAttribute(16, "class", "carte-image " + (c.Cle == _champFautif ? "fautif" : "") + " " + (choix is not null || retiree ? "modifiee" : ""));
                    builder.AddAttribute(17, Portee);

                    builder.OpenElement(18, "div");
                    builder.AddAttribute(19, "class", "apercu-image " + c.Forme);
                    // The preview keeps the field's proportion. For example, the profile banner
                    // gets "aspect-ratio: 1500 / 300".
                    builder.AddAttribute(20, "style", "aspect-ratio: " + c.Largeur + " / " + c.Hauteur);
                    builder.AddAttribute(21, Portee);
                    if (source is null)
                    {
                        builder.OpenElement(22, "span");
                        builder.AddAttribute(23, "class", "apercu-vide");
                        builder.AddAttribute(24, Portee);
                        builder.OpenComponent<Icone>(25);
                        builder.AddComponentParameter(26, "Nom", "plume");
                        builder.AddComponentParameter(27, "Taille", 28);
                        builder.CloseComponent();
                        builder.AddContent(28, T.X("Aucune image"));
                        builder.CloseElement();
                    }
                    else if (video)
                    {
                        builder.OpenElement(29, "video");
                        builder.AddAttribute(30, "src", source);
                        builder.AddAttribute(31, "autoplay");
                        builder.AddAttribute(32, "muted");
                        builder.AddAttribute(33, "loop");
                        builder.AddAttribute(34, "playsinline");
                        builder.AddAttribute(35, "disablepictureinpicture");
                        builder.AddAttribute(36, "aria-hidden", "true");
                        builder.AddAttribute(37, Portee);
                        builder.CloseElement();
                    }
                    else
                    {
                        builder.OpenElement(38, "img");
                        builder.AddAttribute(39, "src", source);
                        builder.AddAttribute(40, "alt", c.Nom);
                        builder.AddAttribute(41, Portee);
                        builder.CloseElement();
                    }
                    builder.CloseElement();

                    builder.AddMarkupContent(42, " ");
                    builder.OpenElement(43, "h3");
                    builder.AddAttribute(44, Portee);
                    builder.AddContent(45, c.Nom);
                    builder.CloseElement();
                    builder.AddMarkupContent(46, " ");
                    builder.OpenElement(47, "p");
                    builder.AddAttribute(48, "class", "sous-texte");
                    builder.AddAttribute(49, Portee);
                    builder.AddContent(50, c.Conseil);
                    builder.CloseElement();
                    builder.AddMarkupContent(51, " ");
                    builder.OpenElement(52, "p");
                    builder.AddAttribute(53, "class", "sous-texte limites");
                    builder.AddAttribute(54, Portee);
                    builder.AddContent(55, Limite(c.Cle));
                    builder.CloseElement();

                    if (choix is not null)
                    {
                        builder.OpenElement(56, "p");
                        builder.AddAttribute(57, "class", "etat-choix");
                        builder.AddAttribute(58, Portee);
                        builder.OpenElement(59, "span");
                        builder.AddAttribute(60, "class", "etiquette or");
                        builder.AddAttribute(61, Portee);
                        builder.AddContent(62, T.X("Prête à envoyer"));
                        builder.CloseElement();
                        builder.AddContent(63, " ");
                        builder.AddContent(64, choix.Nom);
                        builder.AddContent(65, " (");
                        builder.AddContent(66, Mo(choix.Octets.Length));
                        builder.AddContent(67, ")");
                        builder.CloseElement();
                    }
                    else if (retiree)
                    {
                        builder.OpenElement(68, "p");
                        builder.AddAttribute(69, "class", "etat-choix");
                        builder.AddAttribute(70, Portee);
                        builder.OpenElement(71, "span");
                        builder.AddAttribute(72, "class", "etiquette");
                        builder.AddAttribute(73, Portee);
                        builder.AddContent(74, T.X("Sera retirée"));
                        builder.CloseElement();
                        builder.CloseElement();
                    }

                    if (Modifiable)
                    {
                        builder.OpenElement(75, "div");
                        builder.AddAttribute(76, "class", "ligne-actions");
                        builder.AddAttribute(77, Portee);
                        builder.OpenElement(78, "label");
                        builder.AddAttribute(79, "class", "bouton-plume choisir");
                        builder.AddAttribute(80, Portee);
                        builder.OpenComponent<InputFile>(81);
                        // The foreach variable c is fresh on each pass, so every file input calls
                        // Choisir with its own field.
                        builder.AddComponentParameter(82, "OnChange", EventCallback.Factory.Create<InputFileChangeEventArgs>(this, e => Choisir(c, e)));
                        builder.AddComponentParameter(83, "accept", Accepte(c.Cle));
                        builder.CloseComponent();
                        builder.AddMarkupContent(84, " ");
                        builder.AddContent(85, source is null ? T.X("Choisir…") : T.X("Remplacer…"));
                        builder.CloseElement();

                        // The crop link appears only for pending still images; videos and
                        // animations have Recadrable false.
                        if (choix is not null && choix.Recadrable)
                        {
                            builder.OpenElement(86, "button");
                            builder.AddAttribute(87, "class", "lien-plume");
                            builder.AddAttribute(88, "type", "button");
                            builder.AddAttribute(89, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OuvrirRecadrage(c, choix)));
                            builder.AddAttribute(90, Portee);
                            builder.AddContent(91, T.X("Recadrer"));
                            builder.CloseElement();
                        }

                        // Annuler undoes both a pending file and a pending removal. Otherwise
                        // Retirer is offered, but only when an image is actually shown.
                        if (choix is not null || retiree)
                        {
                            builder.OpenElement(92, "button");
                            builder.AddAttribute(93, "class", "lien-plume");
                            builder.AddAttribute(94, "type", "button");
                            builder.AddAttribute(95, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Annuler(c.Cle)));
                            builder.AddAttribute(96, Portee);
                            builder.AddContent(97, T.X("Annuler"));
                            builder.CloseElement();
                        }
                        else if (source is not null)
                        {
                            builder.OpenElement(98, "button");
                            builder.AddAttribute(99, "class", "lien-plume danger");
                            builder.AddAttribute(100, "type", "button");
                            // This only marks the field; nothing reaches the server until Envoyer.
                            builder.AddAttribute(101, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { _retirer.Add(c.Cle); }));
                            builder.AddAttribute(102, Portee);
                            builder.AddContent(103, T.X("Retirer"));
                            builder.CloseElement();
                        }
                        builder.CloseElement();
                    }
                    builder.CloseElement();
                }
                builder.CloseElement();

                if (Modifiable)
                {
                    builder.OpenElement(104, "div");
                    builder.AddAttribute(105, "class", "ligne-actions");
                    builder.AddAttribute(106, Portee);
                    builder.OpenElement(107, "button");
                    builder.AddAttribute(108, "class", "bouton");
                    builder.AddAttribute(109, "type", "button");
                    // Because && binds tighter than ||, the button is disabled while sending, or
                    // when there is neither a pending file nor a removal.
                    builder.AddAttribute(110, "disabled", _occupe || _choix.Count == 0 && _retirer.Count == 0);
                    builder.AddAttribute(111, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Envoyer));
                    builder.AddAttribute(112, Portee);
                    builder.OpenElement(113, "span");
                    builder.AddAttribute(114, "class", "cire");
                    builder.AddAttribute(115, Portee);
                    builder.OpenComponent<Icone>(116);
                    builder.AddComponentParameter(117, "Nom", "plume");
                    builder.AddComponentParameter(118, "Taille", 24);
                    builder.CloseComponent();
                    builder.CloseElement();
                    builder.AddContent(119, _occupe ? T.X("Envoi…") : T.X("Enregistrer les images"));
                    builder.CloseElement();
                    builder.AddMarkupContent(120, " ");
                    builder.OpenElement(121, "span");
                    builder.AddAttribute(122, "class", "sous-texte");
                    builder.AddAttribute(123, Portee);
                    builder.AddContent(124, T.X("Le site reconnaît le type au contenu du fichier. Jamais de SVG."));
                    builder.CloseElement();
                    builder.CloseElement();
                }
                else
                {
                    builder.OpenElement(125, "p");
                    builder.AddAttribute(126, "class", "sous-texte");
                    builder.AddAttribute(127, Portee);
                    builder.AddContent(128, T.X("Seul le responsable peut changer ces images."));
                    builder.CloseElement();
                }
            }
            builder.CloseElement();

            builder.AddMarkupContent(129, " ");
            // The window is always rendered; Ouverte follows whether a crop is in progress, and
            // its content is empty otherwise.
            builder.OpenComponent<Fenetre>(130);
            builder.AddComponentParameter(131, "Ouverte", _recadrage is not null);
            builder.AddComponentParameter(132, "Rubrique", "Forma");
            builder.AddComponentParameter(133, "Titre", T.X("Recadrer l'image"));
            builder.AddComponentParameter(134, "SurFermeture", EventCallback.Factory.Create(this, FermerRecadrage));
            builder.AddAttribute(135, "ChildContent", (RenderFragment)(contenu =>
            {
                if (_recadrage is not { } recadrage)
                {
                    return;
                }
                contenu.OpenElement(136, "p");
                contenu.AddAttribute(137, "class", "sous-texte");
                contenu.AddAttribute(138, Portee);
                contenu.AddContent(139, T.X("Glisse l'image pour la placer ; la molette ou le curseur zooment. Ce qui est dans le cadre sera envoyé."));
                contenu.CloseElement();
                contenu.AddMarkupContent(140, " ");
                contenu.OpenElement(141, "div");
                contenu.AddAttribute(142, "class", "cadre-recadrage " + recadrage.Champ.Forme);
                contenu.AddAttribute(143, "style", "aspect-ratio: " + recadrage.Champ.Largeur + " / " + recadrage.Champ.Hauteur);
                contenu.AddAttribute(144, Portee);
                // This reference is what OnAfterRenderAsync, Zoomer, Recadrer and FermerRecadrage
                // pass to the browser script.
                contenu.AddElementReferenceCapture(145, valeur => _cadreRecadrage = valeur);
                // The markup string is identical on every render, so the renderer leaves this
                // element as the browser script left it.
                contenu.AddMarkupContent(146, "<img alt draggable=\"false\" " + Portee + ">");
                contenu.CloseElement();
                contenu.AddMarkupContent(147, " ");
                contenu.OpenElement(148, "label");
                contenu.AddAttribute(149, "class", "champ zoom-recadrage");
                contenu.AddAttribute(150, Portee);
                contenu.OpenElement(151, "span");
                contenu.AddAttribute(152, Portee);
                contenu.AddContent(153, T.X("Zoom"));
                contenu.CloseElement();
                contenu.AddMarkupContent(154, " ");
                contenu.OpenElement(155, "input");
                contenu.AddAttribute(156, "type", "range");
                // The slider bounds are 1 to 8, where 1 is the whole image as loaded by
                // OuvrirRecadrage.
                contenu.AddAttribute(157, "min", "1");
                contenu.AddAttribute(158, "max", "8");
                contenu.AddAttribute(159, "step", "0.05");
                contenu.AddAttribute(160, "value", _zoom);
                contenu.AddAttribute(161, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, Zoomer));
                contenu.AddAttribute(162, Portee);
                contenu.CloseElement();
                contenu.CloseElement();
                contenu.AddMarkupContent(163, " ");
                contenu.OpenElement(164, "p");
                contenu.AddAttribute(165, "class", "sous-texte");
                contenu.AddAttribute(166, Portee);
                contenu.AddContent(167, T.F("Taille envoyée : {0} × {1} px (conseillée par le site).", recadrage.Champ.Largeur, recadrage.Champ.Hauteur));
                contenu.CloseElement();
                contenu.AddMarkupContent(168, " ");
                contenu.OpenElement(169, "div");
                contenu.AddAttribute(170, "class", "ligne-actions");
                contenu.AddAttribute(171, Portee);
                contenu.OpenElement(172, "button");
                contenu.AddAttribute(173, "class", "bouton");
                contenu.AddAttribute(174, "type", "button");
                contenu.AddAttribute(175, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Recadrer));
                contenu.AddAttribute(176, Portee);
                contenu.OpenElement(177, "span");
                contenu.AddAttribute(178, "class", "cire");
                contenu.AddAttribute(179, Portee);
                contenu.OpenComponent<Icone>(180);
                contenu.AddComponentParameter(181, "Nom", "plume");
                contenu.AddComponentParameter(182, "Taille", 24);
                contenu.CloseComponent();
                contenu.CloseElement();
                contenu.AddContent(183, T.X("Recadrer"));
                contenu.CloseElement();
                contenu.AddMarkupContent(184, " ");
                contenu.OpenElement(185, "button");
                contenu.AddAttribute(186, "class", "bouton-plume");
                contenu.AddAttribute(187, "type", "button");
                contenu.AddAttribute(188, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, FermerRecadrage));
                contenu.AddAttribute(189, Portee);
                // Closing without cropping keeps Octets equal to the original file, which is then
                // sent untouched.
                contenu.AddContent(190, T.X("Garder l'image entière"));
                contenu.CloseElement();
                contenu.CloseElement();
            }));
            builder.CloseComponent();
        }

        /// <summary>
        /// Runs on every parameter set. The supplied images are copied into a new dictionary each
        /// time, so later send results never write into the parent's dictionary.
        /// </summary>
        protected override async Task OnParametersSetAsync()
        {
            var cle = Cible + "/" + Slug;
            if (Actuelles is { } fournies)
            {
                // Un propriétaire lit la fiche avec ses jetons : ce sont bien les images qu'il voit.
                _actuelles = new(fournies);
            }

            // For example, a parent re-rendering with Cible "equipes" and the same Slug yields the
            // same key and returns here. If limits never loaded, the same key is tried again.
            if (_chargePour == cle && _limites is not null)
            {
                return;
            }
            _chargePour = cle;
            try
            {
                // The first instance awaits the API and fills the static cache; later ones take it
                // straight from there.
                _limites = _limitesGardees ??= await Api.LimitesImagesAsync();
                // Own images are read only for an editable view without supplied images, so a
                // read-only view without Actuelles shows empty cards.
                if (Actuelles is null && Modifiable)
                {
                    _actuelles = new(await Api.MesImagesAsync());
                }
            }
            catch (ApiErreur erreur)
            {
                // _chargePour is already set at this point. A failure while loading limits is
                // retried on the next parameter set, but a failure after the limits loaded is not.
                _erreur = erreur.Message;
            }
        }

        /// <summary>Prend l'image choisie, la prévisualise, et la met au point pour l'envoi.</summary>
        private async Task Choisir(ChampImage c, InputFileChangeEventArgs e)
        {
            // Clears the messages left by any earlier attempt before checking the new file.
            _erreur = null;
            _info = null;
            _champFautif = null;

            var limite = LimiteDe(c.Cle);
            // The type is not known yet, so the pre-check uses the larger of the two limits,
            // defaulting to 5 for images and 0 for video. ImageMo 5 with VideoMo 20 gives 20971520
            // bytes, which also caps OpenReadStream.
            var plafond = Math.Max(limite?.ImageMo ?? 5, limite?.VideoMo ?? 0) * 1024L * 1024;
            if (e.File.Size > plafond)
            {
                _erreur = T.F("{0} est trop lourd : {1} Mo au plus.", e.File.Name, plafond / (1024L * 1024));
                _champFautif = c.Cle;
                return;
            }

            using var tampon = new MemoryStream();
            // OpenReadStream throws if the stream exceeds plafond. The whole file is read into
            // memory before any type check.
            await e.File.OpenReadStream(plafond).CopyToAsync(tampon);
            var octets = tampon.ToArray();
            // The type is sniffed from the content, not taken from the file name or the browser's
            // MIME type.
            var type = TypesFichier.Type(octets);
            // Refuses unknown content, and video on fields that have no video limit; the message
            // depends on whether video is allowed there.
            if (type is null || (TypesFichier.EstVideo(type) && limite?.VideoMo is null))
            {
                _erreur = limite?.VideoMo is null
                    ? T.X("Image refusée : formats acceptés PNG, JPEG, GIF et WebP.")
                    : T.X("Fichier refusé : image PNG, JPEG, GIF ou WebP, ou vidéo MP4 ou WebM.");
                _champFautif = c.Cle;
                return;
            }

            // Once the type is known, the exact limit applies. A 12 MiB PNG passes the 20 MiB
            // pre-check above but fails here against ImageMo 5.
            var max = (TypesFichier.EstVideo(type) ? limite?.VideoMo : limite?.ImageMo) ?? 5;
            if (octets.Length > max * 1024L * 1024)
            {
                _erreur = T.F("Fichier trop lourd : {0} Mo au plus.", max);
                _champFautif = c.Cle;
                return;
            }

            // Un fichier choisi pour un champ remplace tout choix précédent du même champ.
            Annuler(c.Cle);
            var choix = new Choix
            {
                Nom = e.File.Name,
                Type = type,
                Octets = octets,
                Original = octets,
                // Ce qu'on recadre est l'original, pas une copie déjà coupée : ne jamais rogner
                // deux fois. Les animations restent entières — un recadrage les figerait.
                Recadrable = !TypesFichier.EstVideo(type) && !TypesFichier.EstAnime(octets, type),
            };
            // The browser script builds the preview string from the bytes; it becomes the card's
            // src.
            choix.Apercu = await JS.InvokeAsync<string>("briberixRecadrage.apercu", octets, type);
            // Stored only once the preview exists, so a render never sees a choice without one.
            _choix[c.Cle] = choix;

            // Still images go straight into the crop sheet; videos and animations stay pending as
            // they are.
            if (choix.Recadrable)
            {
                OuvrirRecadrage(c, choix);
            }
        }

        /// <summary>Ouvre la feuille de recadrage ; le zoom parti de 100 % = l'image entière.</summary>
        private void OuvrirRecadrage(ChampImage c, Choix choix)
        {
            // Pairs the field, which gives the target size and shape, with the choice being
            // cropped. Setting this makes the window open on the next render.
            _recadrage = new(c, choix);
            _zoom = 1;
            _chargerRecadrage = true;
        }

        /// <summary>
        /// Loading waits until after the render so that _cadreRecadrage points at the new frame.
        /// The flag is cleared before the await so that a render during the call cannot load twice.
        /// </summary>
        protected override async Task OnAfterRenderAsync(bool premier)
        {
            if (_chargerRecadrage && _recadrage is { } recadrage)
            {
                _chargerRecadrage = false;
                // Passes Original, not Octets, so cropping again starts from the full picture
                // rather than a previous crop.
                await JS.InvokeVoidAsync("briberixRecadrage.charger", _cadreRecadrage, recadrage.Choix.Original, recadrage.Choix.Type);
            }
        }

        /// <summary>Le sélecteur de zoom : une proportion de l'image vue en entier.</summary>
        private async Task Zoomer(ChangeEventArgs e)
        {
            // A range input reports values such as "2.35" with a dot, so they are parsed with the
            // invariant culture. Values that do not parse are ignored.
            if (double.TryParse(e.Value?.ToString(), NumberStyles.Float, CultureInfo.InvariantCulture, out var zoom))
            {
                _zoom = zoom;
                await JS.InvokeVoidAsync("briberixRecadrage.zoom", _cadreRecadrage, zoom);
            }
        }

        /// <summary>Coupe ce qui est dans le cadre, en PNG, JPEG ou WebP : le fichier envoyé change.</summary>
        private async Task Recadrer()
        {
            if (_recadrage is not { } recadrage)
            {
                return;
            }
            var original = recadrage.Choix.Original;
            // JPEG and WebP keep their format and anything else becomes PNG. A still GIF therefore
            // comes back as PNG.
            var type = TypesFichier.Type(original) == "image/jpeg" ? "image/jpeg"
                : TypesFichier.Type(original) == "image/webp" ? "image/webp"
                : "image/png";
            // The output has the field's recommended size, for example 512 by 512 for an avatar.
            var recadre = await JS.InvokeAsync<byte[]>(
                "briberixRecadrage.couper", _cadreRecadrage, recadrage.Champ.Largeur, recadrage.Champ.Hauteur, type);
            // An empty or null result leaves the choice as it was; the sheet closes either way.
            if (recadre is { Length: > 0 })
            {
                // The old preview is released before its replacement is made.
                await JS.InvokeVoidAsync("briberixRecadrage.liberer", recadrage.Choix.Apercu);
                recadrage.Choix.Octets = recadre;
                recadrage.Choix.Type = type;
                // Keeps the file name's stem and takes the extension that TypesFichier gives for
                // the new type.
                recadrage.Choix.Nom = Path.GetFileNameWithoutExtension(recadrage.Choix.Nom) + TypesFichier.Extension(type);
                recadrage.Choix.Apercu = await JS.InvokeAsync<string>("briberixRecadrage.apercu", recadre, type);
            }
            await FermerRecadrage();
        }

        private async Task FermerRecadrage()
        {
            // Clearing this first means the window closes on the next render even if the script
            // call below fails.
            _recadrage = null;
            try
            {
                await JS.InvokeVoidAsync("briberixRecadrage.oublier", _cadreRecadrage);
            }
            catch (JSException)
            {
                // La page quitte déjà l'image : rien à libérer.
            }
        }

        /// <summary>
        /// Called from click handlers and loops without awaiting, so the preview release is started
        /// without being awaited.
        /// </summary>
        private void Annuler(string champ)
        {
            _retirer.Remove(champ);
            if (_choix.Remove(champ, out var choix))
            {
                _ = JS.InvokeVoidAsync("briberixRecadrage.liberer", choix.Apercu);
            }
        }

        /// <summary>Envoie le lot au donjon : les images prêtes et les champs à retirer, ensemble.</summary>
        private async Task Envoyer()
        {
            _erreur = null;
            _info = null;
            _champFautif = null;
            _occupe = true;
            try
            {
                // Sends one file per pending field with its current Octets, which are the cropped
                // bytes if the image was cropped.
                var envoi = _choix
                    .Select(p => new FichierImage(p.Key, p.Value.Nom, p.Value.Octets))
                    .ToList();
                // Slug stays null for one's own profile. Files and removals travel in the same
                // call.
                var resultat = await Api.EnvoyerImagesAsync(Cible, Slug, envoi, _retirer.ToList());
                // The server's answer becomes the new set of current images.
                _actuelles = new(resultat);
                // The keys are copied first because Annuler removes entries from _choix inside the
                // loop.
                foreach (var champ in _choix.Keys.ToList())
                {
                    Annuler(champ);
                }
                _retirer.Clear();
                _info = T.X("Images enregistrées.");
                await SurEnvoye.InvokeAsync(resultat);
            }
            catch (ApiErreur erreur)
            {
                _erreur = erreur.Message;
                _champFautif = erreur.Champ;
            }
            finally
            {
                _occupe = false;
            }
        }

        /// <summary>
        /// Releases the previews of files never sent; each failure from a lost connection is
        /// swallowed per item so the loop reaches every choice.
        /// </summary>
        public async ValueTask DisposeAsync()
        {
            foreach (var choix in _choix.Values)
            {
                try
                {
                    await JS.InvokeVoidAsync("briberixRecadrage.liberer", choix.Apercu);
                }
                catch (JSDisconnectedException)
                {
                    // La page quitte : le navigateur libérera tout de lui-même.
                }
            }
        }

        /// <summary>Un point d'envoi : sa clé, ce qu'il désigne, et l'image qu'il tient.</summary>
        private sealed record ChampImage(
            string Cle, string Nom, string Conseil, int Largeur, int Hauteur, string Forme = "");

        /// <summary>
        /// A pending file for one field: what will be sent, what was picked, and the preview shown
        /// in its card.
        /// </summary>
        private sealed class Choix
        {
            public required string Nom { get; set; }
            /// <summary>Format réellement pris. Mis à jour par le recadrage.</summary>
            public required string Type { get; set; }
            public required byte[] Octets { get; set; }
            /// <summary>L'image telle que choisie, intacte : recadrer repart toujours de là.</summary>
            public required byte[] Original { get; init; }
            /// <summary>
            /// Set by Choisir after construction and replaced by Recadrer. It is passed to
            /// briberixRecadrage.liberer whenever the choice is discarded or re-previewed.
            /// </summary>
            public string Apercu { get; set; }
            /// <summary>
            /// Fixed when the file is picked; it stays false for videos and animated images.
            /// </summary>
            public bool Recadrable { get; init; }
        }

        /// <summary>
        /// The presence of this record is what opens the crop window, and its Champ gives the
        /// frame's proportion and the output size.
        /// </summary>
        private sealed record Recadrage(ChampImage Champ, Choix Choix);
    }
}
