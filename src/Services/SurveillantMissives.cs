/*
 * Polls the signed-in user's notifications every 60 seconds, with the first pass 15 seconds after
 * Demarrer, and shows a system notification for each one that was not on the previous pass.
 * PasserAsync keeps the set of ids from the last page as its baseline. That set is cleared when
 * the account changes, so the next pass only records a new baseline. A flag switched with
 * Interlocked keeps timer ticks from running passes on top of each other.
 */
using garnevan.sydario.com.Services.Api;

namespace garnevan.sydario.com.Services;

/// <summary>
/// Surveille les notifications pendant que l'app tourne et affiche une notification pour chaque
/// nouveauté — l'utilisateur peut couper dans les paramètres.
/// </summary>
public sealed class SurveillantMissives : IDisposable
{
    private static readonly TimeSpan Cadence = TimeSpan.FromSeconds(60);
    private readonly IApiBriberix _api;
    private readonly SessionBriberix _session;
    private readonly Parametres _parametres;
    private readonly INotificateur _notificateur;
    private Timer? _minuterie;
    /// <summary>
    /// Id of the account whose notification ids are held in _vues; when it differs from the session
    /// user, the baseline is thrown away.
    /// </summary>
    private long? _compte;
    /// <summary>
    /// Null means no baseline yet, so the next pass records ids without notifying anything.
    /// </summary>
    private HashSet<long>? _vues;
    /// <summary>
    /// 1 while a pass runs, 0 otherwise; a tick that finds 1 returns at once instead of queuing.
    /// </summary>
    private int _enCours;

    public SurveillantMissives(IApiBriberix api, SessionBriberix session, Parametres parametres, INotificateur notificateur)
    {
        _api = api;
        _session = session;
        _parametres = parametres;
        _notificateur = notificateur;
    }

    public void Demarrer()
    {
        if (_minuterie is not null)
            return;
        // The timer discards the returned task, so PasserAsync catches its own exceptions.
        _minuterie = new Timer(_ => _ = PasserAsync(), null, TimeSpan.FromSeconds(15), Cadence);
    }

    // Lien web absolu vers l'arbre ou Généa-LoL.
    public static bool EstGenea(Notification n)
    {
        string? lien = n.Lien?.Web;
        return lien is not null && Uri.TryCreate(lien, UriKind.Absolute, out var u)
            && (u.AbsolutePath.StartsWith("/arbre", StringComparison.Ordinal)
                || u.AbsolutePath.StartsWith("/genea-lol", StringComparison.Ordinal));
    }

    /// <summary>Découpe un slug `cup:tour:idx` en ses trois composantes, null si le format n'y est pas.</summary>
    public static (string Cup, int Tour, int Idx)? MatchVideo(string slug)
        => slug.Split(':') is [var cup, var tour, var idx]
            && int.TryParse(tour, out int t) && int.TryParse(idx, out int i)
                ? (cup, t, i)
                : null;

    /// <summary>
    /// The link is resolved against NavigationSite.Racine, so relative and absolute forms both
    /// work: "/messages?fil=3" gives "messages?fil=3", and any other path gives null.
    /// </summary>
    public static string? EcranMessage(string? web)
        => !string.IsNullOrEmpty(web) && Uri.TryCreate(NavigationSite.Racine, web, out var u) && u.AbsolutePath == "/messages"
            ? "messages" + u.Query
            : null;

    // Une notification de rediffusion ouvre la vidéo désignée par son slug `cup:tour:idx`.
    private static string? EcranVideo(Notification n)
        => n.Lien is { Ecran: "rediffusions", Slug: { } slug } && MatchVideo(slug) is (var cup, var tour, var idx)
            ? $"rediffusions?cup={cup}&tour={tour}&idx={idx}"
            : null;

    private async Task PasserAsync()
    {
        if (Interlocked.Exchange(ref _enCours, 1) == 1)
            return;
        try
        {
            var moi = _session.Moi;
            if (moi is null || _api.DomaineBientot("missives"))
                return;
            // nouveau compte : on recale le repère sans notifier l'ancien historique
            if (_compte != moi.Id)
            {
                _compte = moi.Id;
                _vues = null;
            }
            Page<Notification> page;
            using (ApiBriberixHttp.ForcerReseau())
                page = await _api.NotificationsAsync(true);
            var vuesAvant = _vues;
            // The new baseline holds only the ids on the current page; ids that dropped off the
            // page are forgotten.
            _vues = [.. page.Elements.Select(n => n.Id)];
            if (vuesAvant is null)
                return; // premier passage de la session : repère seul, pas de déluge
            // Notifications are shown in the reverse of the page order.
            var nouvelles = page.Elements.Where(n => !vuesAvant.Contains(n.Id)).Reverse().ToList();
            // The session is also refreshed when the count changed without new ids, for example
            // when one notification disappeared.
            if (nouvelles.Count > 0 || _vues.Count != vuesAvant.Count)
                await _session.RafraichirAsync();
            // The setting only silences the system notifications; the baseline and session refresh
            // above still run.
            if (!_parametres.NotifierMissives)
                return;
            foreach (var n in nouvelles)
            {
                // The checks run in order and the first match wins; a notification matching none
                // of them opens the general notifications screen.
                if (EstGenea(n))
                {
                    _notificateur.AfficherEcran(n.Titre, n.Corps, "genea", T.X("Ouvrir Généa-LoL"));
                    continue;
                }
                if (n.Lien?.Web is { } w && Uri.TryCreate(NavigationSite.Racine, w, out var adresse) && adresse.AbsolutePath == "/billets-ironman")
                {
                    _notificateur.AfficherEcran(n.Titre, n.Corps, "ironman/billets", T.X("Mes billets Ironman"));
                    continue;
                }
                var ecranMessage = EcranMessage(n.Lien?.Web);
                if (ecranMessage is not null)
                {
                    _notificateur.AfficherEcran(n.Titre, n.Corps, ecranMessage, T.X("Lire le message"));
                    continue;
                }
                var ecranVideo = EcranVideo(n);
                if (ecranVideo is not null)
                {
                    _notificateur.AfficherEcran(n.Titre, n.Corps, ecranVideo, T.X("Lier ma vidéo"));
                    continue;
                }
                _notificateur.AfficherEcran(n.Titre, n.Corps, "missives", T.X("Voir mes notifications"));
            }
        }
        catch (ApiErreur)
        {
            // erreur d'API : on attend le prochain passage
        }
        catch (Exception e)
        {
            Journal.Noter(e, "Surveillance des missives Généa-LoL");
        }
        finally
        {
            Interlocked.Exchange(ref _enCours, 0);
        }
    }

    public void Dispose() => _minuterie?.Dispose();
}
