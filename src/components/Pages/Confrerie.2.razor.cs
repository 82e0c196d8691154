using garnevan.sydario.com.Components;
using garnevan.sydario.com.Components.Grimoire;
using garnevan.sydario.com.Services;
using garnevan.sydario.com.Services.Api;
using Microsoft.AspNetCore.Components;
using Microsoft.Maui.ApplicationModel.DataTransfer;
using Microsoft.JSInterop;
using QRCoder;

namespace garnevan.sydario.com.Components.Pages;

/// <summary>
/// La mienne : la gestion complète d'une équipe. Membres, capitanat, exclusions, code d'invitation, demandes aux
/// organisations et fiche publique. Et, pour le joueur libre et le capitaine sans organisation, de quoi en
/// devenir une : tag et scrims, ou affiliation à une confrérie reconnue.
/// </summary>
public partial class Confrerie : PageGrimoire
{
    private enum ActionMembre { Capitaine, Retirer, Bannir, Quitter, Dissoudre }

    private IReadOnlyList<MonEquipe> _mes = [];
    private string _onglet = "effectif";
    private Dictionary<long, string> _dispos = [];
    private IReadOnlyList<DisponibilitesMembre> _membresDispo = [];

    // Le hub de scrims : annuaire des organisations.
    private string _scNom = "", _scTag = "", _scDescription = "", _scRecherche = "";
    private IReadOnlyList<OrganisationAnnuaire> _scOrganisations = [];

    // Les équipes restées sans capitaine.
    private IReadOnlyList<EquipeSansCapitaine> _sansCapitaine = [];

    // Formulaire pour joueur libre.
    private string _nouveauNom = "", _nouveauTag = "", _nouvelleDescription = "";

    private EquipeDetail? _equipe;
    private string _code = "", _invite = "", _annonce = "", _annonceSorte = "annonce", _webhook = "", _manager = "";
    private Charte _charte = new();

    private sealed class Charte
    {
        public int Tier;
        public bool Recrute, Scrims;
        public string Nom = "", Tag = "", Description = "", EloMin = "", EloMax = "", Attentes = "";
        public List<string> Horaire = [], Objectifs = [], Besoins = [];
    }

    private async Task Lever(Banni b) => await Agir(async () =>
    {
        EquipeDetail d = await Api.LeverBannissementAsync(_equipe!.Equipe.Id, b.Joueur.Id);
        Mettre(d);
    }, T.F("{0} n'est plus banni.", b.Joueur.Nom));

    /// <summary>Pont vers le JavaScript de la page, pour copier l'image du QR dans le presse-papiers.</summary>
    [Inject] private IJSRuntime JsQr { get; set; } = null!;

    private static byte[] QrPng(string texte)
    {
        using var gen = new QRCodeGenerator();
        using QRCodeData data = gen.CreateQrCode(texte, QRCodeGenerator.ECCLevel.M);
        return new PngByteQRCode(data).GetGraphic(10);
    }

    private static string Qr(string texte) => "data:image/png;base64," + Convert.ToBase64String(QrPng(texte));

    /// <summary>Met le QR dans le presse-papiers, prêt à être collé dans Discord. Si la copie d'image est refusée, invite à l'enregistrer plutôt.</summary>
    private async Task CopierQr(string lien)
    {
        try
        {
            await JsQr.InvokeVoidAsync("briberixCopierImage", Qr(lien));
            Info = T.X("Code QR copié : colle-le dans Discord (Ctrl+V).");
        }
        catch (JSException)
        {
            Erreur = T.X("Le code QR n'a pas pu être copié : enregistre-le plutôt.");
        }
    }

    /// <summary>Écrit le QR dans le dossier Téléchargements du compte. Signale l'échec si le disque refuse.</summary>
    private void EnregistrerQr(string lien, string nomEquipe)
    {
        try
        {
            string dossier = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), "Downloads");
            Directory.CreateDirectory(dossier);
            string nom = string.Concat(nomEquipe.Select(c => Path.GetInvalidFileNameChars().Contains(c) ? '-' : c));
            string chemin = Path.Combine(dossier, $"invitation-{nom}.png");
            File.WriteAllBytes(chemin, QrPng(lien));
            Info = T.F("Code QR enregistré : {0}", chemin);
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
        {
            Erreur = T.X("Le code QR n'a pas pu être enregistré.");
        }
    }

    private async Task Copier(string texte)
    {
        await Clipboard.Default.SetTextAsync(texte);
        Info = T.X("Copié dans le presse-papiers.");
    }

    private async Task RegenererCode() => await Agir(async () =>
    {
        await Api.RegenererCodeEquipeAsync(_equipe!.Equipe.Id);
        Mettre(await Api.GestionEquipeAsync(_equipe!.Equipe.Id));
    }, T.X("Nouveau code créé : l'ancien ne fonctionne plus."));

    private async Task Inviter()
    {
        if (await Agir(async () =>
        {
            Mettre(await Api.InviterJoueurAsync(_equipe!.Equipe.Id, _invite));
        }, T.F("Convocation envoyée à {0}.", _invite.Trim()))) _invite = "";
    }

    private Task AnnulerInvitation(JoueurEnAttente i) => Agir(async () =>
    {
        EquipeDetail d = await Api.AnnulerInvitationAsync(_equipe!.Equipe.Id, i.Joueur.Id);
        Mettre(d);
    }, T.X("Convocation annulée."));

    private Task RepondreDemande(JoueurEnAttente d, bool accepter) => Agir(async () =>
    {
        EquipeDetail det = await Api.RepondreDemandeAsync(_equipe!.Equipe.Id, d.Joueur.Id, accepter);
        Mettre(det);
    }, accepter ? T.F("{0} rejoint l'effectif !", d.Joueur.Nom) : T.X("Demande déclinée."));

    private async Task EnregistrerCharte()
    {
        Charte c = _charte;
        long id = _equipe!.Equipe.Id;
        bool tagChange = !string.Equals(c.Tag.Trim(), _equipe.Equipe.Tag, StringComparison.OrdinalIgnoreCase);
        if (tagChange && !TagValide(c.Tag))
        {
            string message = T.X("Un nouveau tag fait 2 ou 3 lettres ou chiffres, comme dans League of Legends.");
            Erreur = message;
            ChampFautif = "tag";
            return;
        }
        await Agir(async () =>
        {
            EquipeDetail d = await Api.ModifierEquipeAsync(id, new ModificationEquipe(
                c.Nom == _equipe.Equipe.Nom ? null : c.Nom, tagChange ? c.Tag.Trim().ToUpperInvariant() : null,
                c.Description, c.Recrute, c.Horaire, c.Objectifs, c.EloMin, c.EloMax, c.Tier, c.Attentes,
                _equipe.Scrims with { Accepte = c.Scrims }));
            Mettre(d);
            await Api.ChangerBesoinsAsync(id, c.Besoins);
            d = await Api.GestionEquipeAsync(id);
            Mettre(d);
        }, T.X("La charte est scellée."));
    }

    private async Task Annoncer()
    {
        if (await Agir(() => Api.AnnoncerEquipeAsync(_equipe!.Equipe.Id, _annonceSorte, _annonce),
            T.X("Le héraut a crié ton annonce.")))
        {
            _annonce = "";
            Mettre(await Api.GestionEquipeAsync(_equipe!.Equipe.Id));
        }
    }

    private Task EnregistrerWebhook() => Agir(() => Api.ChangerWebhookEquipeAsync(_equipe!.Equipe.Id, _webhook.Trim()),
        T.X("Webhook enregistré."));
}
