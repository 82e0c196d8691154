using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Components;
using Microsoft.Maui.ApplicationModel.DataTransfer;
using garnevan.sydario.com.Components.Grimoire;
using garnevan.sydario.com.Services;
using garnevan.sydario.com.Services.Api;

namespace garnevan.sydario.com.Components.Pages;

/// <summary>
/// Le Grand Tournoi : la rubrique "Torneamentum" — l'événement en direct avec, comme sur le
/// site, un onglet pour chaque Cup, l'alignement, l'heure de chaque
/// affrontement, et le code de partie.
/// </summary>
public partial class GrandTournoi : PageGrimoire, IAsyncDisposable
{
    /// <summary>Délai laissé au capitaine pour répondre à l'appel avant qu'on avise son équipe.</summary>
    private const long AttenteAppelMs = 300_000;

    [Inject] private NavigationSite Site { get; set; } = default!;

    private IReadOnlyList<CupEnDirect> _cups = [];
    private IReadOnlyList<long> _alignement = [];
    private string _cup = "";
    private MonEvenement? _moi;
    private (string, int, int, string)? _videos;
    private JsonObject? _analyse;
    private string? _analyseErreur;
    private PeriodicTimer? _minuterie;
    private int _tic;

    /// <summary>La Cup de l'onglet choisi, sinon la première.</summary>
    private CupEnDirect? Cup => _cups.FirstOrDefault(c => c.Cup == _cup) ?? _cups.FirstOrDefault();

    private bool DansAlignement => _alignement.Contains(Moi?.Id ?? 0);

    /// <summary>Le texte d'un onglet d'événement : un petit point rouge devant la Cup en train de se
    /// jouer, pour distinguer d'un coup d'œil celles qui se jouent de celles qui ont fini.</summary>
    private static string Onglet(CupEnDirect c)
        => c.Etat is { St: not null, Mode: < 4 } ? "● " + c.Nom : c.Nom;

    protected override IReadOnlyCollection<string> FluxEcoutes => ["evenement", "appel", "selection", "competition"];

    protected override async Task ChargerAsync()
    {
        // Mode en direct : les lectures passent par le réseau ; l'alignement est facultatif
        // (une erreur de l'API le laisse vide).
        using var _ = ApiBriberixHttp.ForcerReseau();
        // Both requests start before either is awaited, so they run at the same time.
        var cups = Api.EvenementAsync();
        var moi = Api.MonEvenementAsync();
        _cups = await cups;
        _moi = await moi;
        try
        {
            var competition = await Api.MaCompetitionAsync();
            // No state means an empty lineup, just as when the API fails.
            _alignement = competition.Etat?.LineupIds ?? [];
        }
        catch (ApiErreur)
        {
            _alignement = [];
        }
        // A tab is chosen only when none is set or the chosen Cup is no longer listed, so the
        // 15-second reloads keep the user's tab.
        if (_cup.Length == 0 || _cups.All(c => c.Cup != _cup))
        {
            // L'adresse peut porter la Cup voulue (`?cup=...`), par sa clé ou son slug.
            var demande = new Uri(Nav.Uri).Query.Split('&')
                                          .Select(p => p.TrimStart('?'))
                                          .FirstOrDefault(p => p.StartsWith("cup=", StringComparison.Ordinal))?[4..];
            // Order: the Cup named in the address, then the user's own division, then the first
            // Cup with a state, then the first Cup, else an empty key.
            _cup = _cups.FirstOrDefault(c => c.Cup == demande || c.Slug == demande)?.Cup
                   ?? _moi?.Direct?.Division
                   ?? _cups.FirstOrDefault(c => c.Etat?.St is not null)?.Cup
                   ?? _cups.FirstOrDefault()?.Cup
                   ?? "";
        }
    }

    protected override void OnInitialized()
    {
        _minuterie = new PeriodicTimer(TimeSpan.FromSeconds(1));
        _ = Battre();
    }

    /// <summary>Une seconde pour le compte à rebours des sabliers ; le rechargement des données,
    /// lui, toutes les 15 secondes.</summary>
    private async Task Battre()
    {
        try
        {
            // The loop stops when DisposeAsync clears the field or once the disposed timer makes
            // WaitForNextTickAsync return false.
            while (_minuterie is not null && await _minuterie.WaitForNextTickAsync())
            {
                await InvokeAsync(async () =>
                {
                    // Runs on every one-second tick so countdowns move, but reloads only every
                    // 15th tick (15 s) and skips that reload while another action is busy.
                    // InvokeAsync puts both on the component's render context.
                    if (++_tic % 15 == 0 && !Occupe) await Lire(ChargerAsync);
                    StateHasChanged();
                });
            }
        }
        catch (ObjectDisposedException) { }
    }

    // === Appeler l'heure (capitaine) ===

    private async Task Appel(bool aviserEquipe)
    {
        MessageServeur? reponse = null;
        // The reply is captured in the lambda. When Agir returns false, there is no message and no
        // reload.
        if (!await Agir(async () => reponse = await Api.RepondreAppelAsync(aviserEquipe), null))
            return;
        Info = reponse?.Message ?? (aviserEquipe ? T.X("C'est noté : nous avisons tes joueurs.") : T.X("C'est noté : merci d'avoir avisé tes joueurs."));
        await Lire(ChargerAsync);
    }

    // === Code de partie (capitaine) ===

    /// <summary>Le capitaine signale que sa partie est lancée : le site en suit le résultat.</summary>
    private async Task Partie(string cup, MatchDirect m)
    {
        MessageServeur? reponse = null;
        if (!await Agir(async () => reponse = await Api.SignalerPartieAsync(cup, m.Round, m.Idx), null))
            return;
        Info = reponse?.Message ?? T.X("C'est noté : bonne partie !");
        await Lire(ChargerAsync);
    }

    private async Task Copier(string texte)
    {
        await Clipboard.Default.SetTextAsync(texte);
        Info = T.X("Code copié : colle-le dans le client League of Legends.");
    }

    private void OuvrirVideos(string cup, MatchDirect m)
        => _videos = (cup, m.Round, m.Idx, T.F("{0} contre {1}", m.A.Name, m.B.Name));

    /// <summary>L'analyse du combat d'un match terminé ; sans statistiques, un message le dit.</summary>
    private async Task OuvrirAnalyse(string cup, MatchDirect m)
    {
        try { _analyse = await Api.AnalyseMatchAsync(cup, m.Round, m.Idx, 1); }
        catch (ApiErreur e)
        {
            // A 404 means the statistics do not exist yet. Any other error shows the server's
            // message.
            _analyseErreur = e.Statut == 404
                ? T.X("Ce match n'a pas encore ses statistiques.")
                : e.Message;
        }
    }

    /// <summary>
    /// Escaping keeps the login within a single path segment.
    /// </summary>
    private static string LienTwitch(string login)
        => "https://www.twitch.tv/" + Uri.EscapeDataString(login);

    /// <summary>Répond à la demande de remplacement d'une autre équipe, puis recharge la page et
    /// la session.</summary>
    private async Task RepondreDemande(DemandeRemplacementCup d, bool accepter)
    {
        if (!await Agir(() => Api.RepondreDemandeRemplacementAsync(d.Id, accepter),
                        accepter ? T.F("C'est fait : tu es remplaçant de [{0}] {1} pour la semaine. Rejoins son salon Discord.", d.Tag, d.Name) : T.X("Refus noté : cette équipe ne te le redemandera pas cette semaine.")))
            return;
        await Lire(ChargerAsync);
        await Session.RafraichirAsync();
    }

    /// <summary>Ferme la fenêtre d'analyse.</summary>
    private void Fermer() { _analyse = null; _analyseErreur = null; }

    /// <summary>Arrête la minuterie et libère la page.</summary>
    public ValueTask DisposeAsync()
    {
        // The timer is stopped before the base Dispose so that no later tick starts a reload on a
        // released page.
        _minuterie?.Dispose();
        _minuterie = null;
        Dispose();
        return ValueTask.CompletedTask;
    }
}
