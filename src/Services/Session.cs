using System.IO;
using System.Text.Json;
using garnevan.sydario.com.Services.Api;

namespace garnevan.sydario.com.Services;

/// <summary>Poste fixe, installation : un identifiant tiré des le premier appareil, jamais du nom.</summary>
public sealed class SessionBriberix : IDisposable
{
    public event Action? Change;
    public event Action<EvenementFlux>? Flux;

    private readonly IApiBriberix _api;
    private readonly CoffreJetons _coffre;
    private readonly Parametres _parametres;
    private readonly INotificateur _notificateur;
    private readonly System.Threading.Timer _minuterie;
    private Task? _initialisation;
    private readonly Dictionary<long, ApercuCompte> _apercus = new();

    public SessionBriberix(IApiBriberix api, CoffreJetons coffre, Parametres parametres, INotificateur notificateur)
    {
        _api = api;
        _coffre = coffre;
        _parametres = parametres;
        _notificateur = notificateur;
        _api.Evenement += SurEvenement;
        ApiBriberixHttp.AccesBloque += SurAccesBloque;
        ApiBriberixHttp.Rafraichi += SurRafraichi;
        // An expired session is settled by re-reading moi: a NonConnecte answer there drops the
        // token.
        ApiBriberixHttp.SessionExpiree += () => _ = RafraichirAsync();
        // Created stopped. Demarrer arms it every 30 seconds, and logout or a deleted account
        // stops it again.
        _minuterie = new System.Threading.Timer(_ => _ = RafraichirAsync(), null, Timeout.Infinite, Timeout.Infinite);
    }

    public Moi? Moi { get; private set; }
    public Referentiel? Referentiel { get; private set; }
    public bool Connecte => Moi is not null;

    /// <summary>
    /// L'application est-elle la version officielle ? Vrai, faux sinon, null tant que le
    /// serveur ne l'a pas dit.
    /// </summary>
    public bool? AppOfficielle { get; private set; }

    /// <summary>
    /// Vrai quand l'application n'est pas celle qu'on publie, ou quand elle ne figure pas
    /// dans la liste que l'application porte elle-même. On ne le sait qu'une
    /// fois qu'une version officielle a été publiée : avant, tout est inconnu et on ne dit
    /// rien.
    /// </summary>
    public bool AppCrackee => IntegriteApp.VersionPubliee && (AppOfficielle == false || IntegriteApp.HorsListeLocale);

    public string? AccesBloque { get; private set; }

    private void SurAccesBloque(string message)
    {
        AccesBloque = message;
        Change?.Invoke();
    }

    /// <summary>
    /// Le serveur a rendu au compte son apparence (ou un autre appareil l'a changée) : on
    /// reprend la valeur au lieu de pusher en arrière le choix qu'il vient d'écraser.
    /// </summary>
    private void ReprendreApparence()
    {
        if (Moi is not null && _parametres.ReprendreApparence(Moi.Id))
        {
            _parametres.Enregistrer();
        }
    }

    private void NoterApp(bool? officielle)
    {
        if (officielle is not null)
        {
            AppOfficielle = officielle;
        }
    }

    /// <summary>Le référentiel est chargé : on peut ouvrir l'appli sans risque de nom en clair.</summary>
    public bool Pret { get; private set; }

    public bool EstSimulee => _api.EstSimulee;
    /// <summary>
    /// Only accounts of the current mode are listed, so a simulated token is never resumed against
    /// the real API, nor the reverse.
    /// </summary>
    public IReadOnlyList<CompteGarde> Comptes =>
        _coffre.Comptes.Where(c => c.Simule == _api.EstSimulee).ToList();

    /// <summary>
    /// Ce poste. Un rechargement de page ne le change plus : l'identifiant vit dans les
    /// réglages du poste, pas en mémoire. (Une page rechargée, c'est du contenu hors-ligne
    /// qui revient ; repartir à neuf à chaque fois fermait des sessions pour rien.)
    /// </summary>
    public Appareil Appareil
    {
        get
        {
            // Created once and saved, so later reads and restarts reuse the same identifier.
            if (string.IsNullOrEmpty(_parametres.AppareilId))
            {
                _parametres.AppareilId = Guid.NewGuid().ToString("N");
                _parametres.Enregistrer();
            }

            return new Appareil(
                _parametres.AppareilId,
                Environment.MachineName,
                _parametres.EmpreinteConsentement == true ? Empreinte.Calculer() : null);
        }
    }

    /// <summary>Tout le démarrage, exécuté une seule fois.</summary>
    public Task InitialiserAsync() => _initialisation ??= InitialiserInterneAsync();

    private async Task InitialiserInterneAsync()
    {
        // Prefers the vault's active account if it matches the current mode, otherwise the first
        // account of that mode.
        CompteGarde? garde = _coffre.Comptes.FirstOrDefault(
                                 c => c.Id == _coffre.Actif?.Id && c.Simule == _api.EstSimulee)
                             ?? Comptes.FirstOrDefault();

        // La version publiée, lue auprès du serveur, pour savoir si cet appareil a raté la
        // dernière remise à neuf : si elle a changé, on vide les caches.
        string? remiseANeuf = await LibelleVersion.LireServeurAsync(garde?.Jeton, TimeSpan.FromSeconds(3));
        // A null answer leaves the caches alone. Only a value different from the last accepted one
        // clears them.
        if (remiseANeuf is not null && remiseANeuf != _parametres.RemiseANeufVue)
        {
            CacheLocal.ToutOublier();
            _parametres.RemiseANeufVue = remiseANeuf;
            _parametres.Enregistrer();
        }

        // Set before any read so cached answers are filed under this account. Zero means no
        // account.
        ApiBriberixHttp.CompteCache = garde?.Id ?? 0;
        // Not awaited yet: the referential loads while the account is being resumed.
        Task referentiel = LireReferentielAsync();

        bool prete = garde is not null;
        if (garde is not null)
        {
            prete = await ReprendreAsync(garde);
        }

        // Le cache du compte se remplit avant que l'application n'apparaisse : les
        // pages le lisent depuis une mémoire déjà remplie.
        if (prete)
        {
            // Not awaited: Pret does not wait for the preload, only for the referential.
            _ = PrechargerAsync();
        }

        await referentiel;
        // Raised even if the referential read failed, in which case Referentiel keeps its previous
        // value, possibly null.
        Pret = true;
        Change?.Invoke();
    }

    private async Task LireReferentielAsync()
    {
        try
        {
            Referentiel = await _api.ReferentielAsync();
        }
        catch (ApiErreur)
        {
        }
    }

    public async Task RelireReferentielAsync()
    {
        await LireReferentielAsync();
        Change?.Invoke();
    }

    /// <summary>
    /// Le serveur prévient qu'une lecture du compte a changé : on la relit à l'avance et on
    /// le dit aux pages, qui actualisent si elles sont à l'écran. Les deux lectures les plus
    /// utilisées se relisent tout de suite ; le reste attend qu'on les rouvre, comme le
    /// préchargement le prévoit.
    /// </summary>
    private void SurRafraichi(string route)
    {
        if (route == "moi")
        {
            _ = RafraichirAsync(depuisCopie: true);
        }
        else if (route == "referentiel")
        {
            // Change is raised on the thread pool once the read ends, whether or not it succeeded.
            _ = LireReferentielAsync().ContinueWith(_ => Change?.Invoke(), TaskScheduler.Default);
        }
    }

    /// <summary>
    /// Charge d'avance ce que la session ouverte lira le plus souvent, logé comme une
    /// vraie lecture : la page qui en a besoin le trouve en mémoire et n'attend rien. Les
    /// erreurs se taisent, la page relira pour de bon et parlera si besoin.
    /// </summary>
    public Task PrechargerAsync() => Task.WhenAll(new Func<Task>[]
    {
        () => _api.MesEquipesAsync(),
        () => _api.NotificationsAsync(),
        () => _api.InvitationsAsync(),
        () => _api.FicheAsync(),
        () => _api.AmisBriberixAsync(),
        () => _api.MesDisponibilitesAsync()
    }.Select(async lecture =>
    {
        // Each read swallows its own ApiErreur, so one failing read does not fault the whole
        // WhenAll. Other exceptions still do.
        try
        {
            await lecture();
        }
        catch (ApiErreur)
        {
        }
    }));

    private async Task<bool> ReprendreAsync(CompteGarde garde)
    {
        // Set before MoiAsync so the account's answer lands in its own cache.
        ApiBriberixHttp.CompteCache = garde.Id;
        _api.Reprendre(garde.Jeton);
        try
        {
            Moi = await _api.MoiAsync();
            // Moi must be set before these steps: they all read it.
            NoterApp(Moi.AppOfficielle);
            ReprendreApparence();
            Demarrer();
            SuivreLangueDuCompte();
            return true;
        }
        catch (ApiErreur e) when (e.NonConnecte)
        {
            // Jeton expiré ou coupé côté serveur : on l'oublie.
            _coffre.Oublier(garde.Id);
            // Only a NonConnecte answer removes the token, both from the vault and from the API.
            // Other errors keep it for a later retry.
            _api.Jeton = null;
            Moi = null;
            return false;
        }
        catch (ApiErreur)
        {
            // Hors-ligne ou indisponible : on garde le jeton pour plus tard.
            Moi = null;
            return false;
        }
    }

    /// <summary>Fait revenir le compte soi-même a l'ecran (modification de la fiche) sans recharger.</summary>
    public void Mettre(Moi moi)
    {
        Moi = moi;
        Change?.Invoke();
    }

    /// <summary>
    /// Ouvre une session avec le jeton renvoyé par un échange. Le compte vient du
    /// retour lui-même : en consommant un lien, le serveur ne crée rien d'autre
    /// qu'une session.
    /// </summary>
    public void Ouvrir(ReponseConnexion reponse)
    {
        if (reponse.Jeton is null || reponse.Utilisateur is null)
        {
            // A missing token or user changes nothing and raises no Change.
            return;
        }

        _api.Jeton = reponse.Jeton;
        Moi = reponse.Utilisateur;
        ApiBriberixHttp.CompteCache = Moi.Id;

        // Les lectures les plus fréquentes partent tout de suite en parallèle, et rangées
        // au nom du compte : le temps que la première page s'affiche, elles seront souvent
        // déjà là.
        _ = PrechargerAsync();

        NoterApp(reponse.AppOfficielle ?? Moi.AppOfficielle);
        ReprendreApparence();
        // Kept with the mode flag so the account only shows up again in the same mode.
        _coffre.Garder(new CompteGarde(Moi.Id, Moi.Nom, Moi.Avatar, reponse.Jeton, _api.EstSimulee));
        Demarrer();
        Change?.Invoke();
        SuivreLangueDuCompte();
    }

    /// <summary>Un profil hérite de la langue de son compte, comme de son thème.</summary>
    private void SuivreLangueDuCompte()
    {
        if (Moi is not null && LangueApp.SuivreCompte(_parametres, Moi.Langue))
        {
            LangueApp.Relancer();
        }
    }

    /// <summary>Le résultat d'un ajout (smurf) encore en attente : consommé par la première page venue.</summary>
    public (bool Ok, string Message)? MessageAjout { get; set; }

    /// <summary>
    /// Ouvre une session par l'ajout d'un compte : un compte nouveau est d'abord lié
    /// au compte d'origine comme smurf, puis la session passe sur lui.
    /// </summary>
    public async Task OuvrirSmurfAsync(ReponseConnexion reponse)
    {
        // Linking is tried only for a different account not already in the vault. In every case
        // Ouvrir still switches to the new account.
        if (reponse.Jeton is not null
            && reponse.Utilisateur is { } nouveau
            && Moi is { } depart
            && depart.Id != nouveau.Id
            && Comptes.All(c => c.Id != nouveau.Id))
        {
            // Le serveur rejette ce que le poste refuse déjà : l'échange réussit
            // mais rien n'est gardé. On le dit, au lieu d'annoncer un lien soi-disant créé.
            try
            {
                // Uses the new token before Ouvrir replaces the session's own.
                await _api.LierCompteAsync(reponse.Jeton, "secondaire", null);
                MessageAjout = (true, T.F("{0} est ton smurf : {1} est le compte principal.", nouveau.Nom, depart.Nom));
            }
            catch (ApiErreur e) when(e.Code != "bientot") { MessageAjout = (false, e.Message); }
            catch (ApiErreur) { }
        }

        Ouvrir(reponse);
    }

    /// <summary>Reçoit un compte sans quitter celui-ci (préparer les comptes, RG-SMURF-001 bis).</summary>
    public void GarderAutreCompte(ReponseConnexion reponse)
    {
        if (reponse.Jeton is null
            || reponse.Utilisateur is not { } nouveau
            || Moi is not { } depart)
        {
            return;
        }

        _coffre.Garder(new CompteGarde(nouveau.Id, nouveau.Nom, nouveau.Avatar, reponse.Jeton, _api.EstSimulee));
        // Reactivating the current account keeps it as the vault's active one after storing the
        // other.
        _coffre.Activer(depart.Id);
        Change?.Invoke();
    }

    /// <summary>
    /// Le compte actif n'existe plus côté serveur (RG-COMPTE-004) : on l'oublie du coffre
    /// de ce poste, on le redescend, et on repart sur le premier compte restant du coffre.
    /// Sans cela, la page suivante reprend le même compte supprimé et boucle de nouveau
    /// sur la même absence.
    /// </summary>
    public async Task OublierCompteSupprimeAsync()
    {
        if (Moi is not null)
        {
            // Forgotten before picking the next account, so the deleted one cannot be chosen
            // again.
            _coffre.Oublier(Moi.Id);
            CacheLocal.Oublier(Moi.Id);
        }

        _api.Jeton = null;
        ApiBriberixHttp.CompteCache = 0;
        Moi = null;
        // Stopped here. A successful ReprendreAsync rearms it through Demarrer.
        _minuterie.Change(Timeout.Infinite, Timeout.Infinite);

        CompteGarde? suivant = Comptes.FirstOrDefault();
        if (suivant is not null)
        {
            await ReprendreAsync(suivant);
        }

        Change?.Invoke();
    }

    /// <summary>
    /// Qui est derrière chaque compte du sélecteur : un nom et un avatar devant les jetons
    /// qui se ressemblent. Remplace ce que le compte disait de lui-même le jour où
    /// il a été gardé.
    /// </summary>
    public IReadOnlyDictionary<long, ApercuCompte> Apercus => _apercus;

    public async Task LireApercusAsync()
    {
        // Six aperçus.
        List<CompteGarde> comptes = Comptes.Where(c => !c.Simule).Take(6).ToList();
        if (comptes.Count == 0)
        {
            return;
        }

        foreach (ApercuCompte apercu in await _api.ApercusComptesAsync(comptes.Select(c => c.Jeton).ToList()))
        {
            // Index is a position in the list just sent. Entries outside it are skipped.
            if (apercu.Index < 0 || apercu.Index >= comptes.Count)
            {
                continue;
            }

            CompteGarde garde = comptes[apercu.Index];
            _apercus[garde.Id] = apercu;

            // La photo d'un compte encore valide est gardée dans le coffre : elle servira
            // encore si la session coupe.
            if (apercu.Valide)
            {
                // Only a valid account's avatar replaces the stored one.
                _coffre.MettreAvatar(garde.Id, apercu.Avatar);
            }
        }
    }

    /// <summary>
    /// Bascule sur un compte déjà gardé (RG-SMURF-001) : son jeton change, lui, pas
    /// l'appareil. Si le jeton a expiré, lui seul est oublié.
    /// </summary>
    public async Task ChangerDeCompteAsync(CompteGarde compte)
    {
        _coffre.Activer(compte.Id);
        // Cleared and announced first so pages drop the old identity during the switch. If the
        // resume fails, Moi stays null.
        Moi = null;
        Change?.Invoke();
        await ReprendreAsync(compte);
        Change?.Invoke();
    }

    public async Task DeconnecterAsync()
    {
        try
        {
            // A failed server logout does not stop the local logout.
            await _api.DeconnexionAsync();
        }
        catch (ApiErreur)
        {
        }

        // Déconnecter un compte, c'est le sortir du coffre : il faudra se reconnecter.
        if (Moi is not null)
        {
            _coffre.Oublier(Moi.Id);
            CacheLocal.Oublier(Moi.Id);
        }

        _api.Jeton = null;

        // Le deuxième compte, s'il y a; sinon personne (RG-COMPTE-006).
        ApiBriberixHttp.CompteCache = 0;
        Moi = null;
        _minuterie.Change(Timeout.Infinite, Timeout.Infinite);
        // The first remaining account of the current mode is resumed, otherwise the session stays
        // anonymous.
        CompteGarde? suivant = Comptes.FirstOrDefault();
        if (suivant is not null)
        {
            await ReprendreAsync(suivant);
        }

        Change?.Invoke();
    }

    /// <summary>La présence sur l'application : connectés, actifs, ouvertes, et l'heure de lecture.</summary>
    public PresenceApp? Presence { get; private set; }
    public event Action? PresenceChange;

    public Task RafraichirAsync() => RafraichirAsync(depuisCopie: false);

    /// <summary>Relit <c>moi</c> : en réseau, sauf quand le serveur vient d'en signaler le changement.</summary>
    private async Task RafraichirAsync(bool depuisCopie)
    {
        // Without a token there is nothing to re-read and no Change is raised.
        if (_api.Jeton is null)
        {
            return;
        }

        try
        {
            // Hors signal du serveur, la lecture passe par le réseau : elle montre l'état d'à l'instant.
            using (depuisCopie ? null : ApiBriberixHttp.ForcerReseau())
            {
                Moi = await _api.MoiAsync();
            }

            NoterApp(Moi.AppOfficielle);
            Change?.Invoke();
        }
        catch (ApiErreur e) when (e.NonConnecte)
        {
            // Jeton expiré ou coupé : redescendu à l'anonyme.
            if (Moi is not null)
            {
                _coffre.Oublier(Moi.Id);
            }

            // This path forgets the vault entry and the token but leaves CacheLocal as it is.
            _api.Jeton = null;
            Moi = null;
            Change?.Invoke();
        }
        catch (ApiErreur)
        {
            // Hors-ligne : on garde le compte affiché plutôt que de le perdre.
        }
    }

    private void Demarrer()
    {
        _ = LirePresenceAsync();
        _api.OuvrirFlux();
        // First re-read 30 seconds after start, then every 30 seconds.
        _minuterie.Change(Relecture, Relecture);
    }

    /// <summary>Lit la présence sur l'application.</summary>
    public async Task LirePresenceAsync()
    {
        try
        {
            Presence = await _api.PresenceAsync();
            PresenceChange?.Invoke();
        }
        catch (ApiErreur)
        {
        }
    }

    private void SurEvenement(EvenementFlux e)
    {
        // Le compte en ligne arrive par le canal : les pages allégées ne montent
        // pas la liste complète juste pour afficher deux chiffres.
        if (e.Type == "presence")
        {
            // Both counts are required. A missing Ouvertes counts as 0, and the time is the local
            // reception time.
            if (e.Connectes is { } connectes && e.Actifs is { } actifs)
            {
                Presence = new PresenceApp(connectes, actifs, e.Ouvertes ?? 0, DateTimeOffset.Now);
                PresenceChange?.Invoke();
            }

            // Presence events never reach Flux subscribers.
            return;
        }

        // Subscribers get the event before any notification or refresh.
        Flux?.Invoke(e);
        if (e.Type is "notification" or "invitation" or "appel")
        {
            if (_parametres.NotifierMissives && !string.IsNullOrEmpty(e.Resume))
            {
                _notificateur.Afficher(e.Type == "appel" ? T.X("Appel des capitaines") : T.X("Nouvelle missive"), e.Resume);
            }

            // Also re-reads moi from the network, with or without a notification shown.
            _ = RafraichirAsync();
        }
        else if (e.Type is "equipe" or "evenement" or "competition")
        {
            _ = RafraichirAsync();
        }
    }

    private static readonly TimeSpan Relecture = TimeSpan.FromSeconds(30);

    public void Dispose()
    {
        _api.Evenement -= SurEvenement;
        ApiBriberixHttp.AccesBloque -= SurAccesBloque;
        _minuterie.Dispose();
    }
}

/// <summary>
/// Les signaux de l'application : un identifiant d'installation, annoncé au démarrage avec
/// la version et le système, puis un battement par minute.
/// </summary>
public sealed class SignauxApp : IDisposable
{
    private IApiBriberix _api = null!;
    private SessionBriberix _session = null!;
    private System.Threading.Timer? _ping;

    public SignauxApp(IApiBriberix api, SessionBriberix session) { _api = api; _session = session; }

    private static readonly string Fichier = Path.Combine(Parametres.DossierDonnees, "installation.txt");

    public static string Installation { get; } = Lire();

    private static string Lire()
    {
        // Un identifiant par installation, gardé dans un fichier texte ; si le fichier ne se
        // lit ni ne s'écrit, un identifiant neuf pour cette fois.
        try
        {
            if (File.Exists(Fichier))
            {
                string lu = File.ReadAllText(Fichier).Trim();
                // Content shorter than 16 characters is replaced by a new identifier. A Guid in
                // "N" format is 32 characters.
                if (lu is { Length: >= 16 })
                {
                    return lu;
                }
            }

            string neuf = Guid.NewGuid().ToString("N");
            Directory.CreateDirectory(Parametres.DossierDonnees);
            File.WriteAllText(Fichier, neuf);
            return neuf;
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
        {
            // Not written to disk, so this fallback changes on every start.
            return Guid.NewGuid().ToString("N");
        }
    }

    public void Demarrer()
    {
        // Une fois par démarrage, puis un battement par minute, léger.
        // Hors-ligne, personne ne le sent.
        if (_ping is not null)
        {
            return;
        }

        _ = System.Threading.Tasks.Task.Run(async () =>
        {
            // L'initialisation de la session passe devant.
            try { await _session.InitialiserAsync(); } catch (Exception) { /* le signal ne dépend pas de la session */ }

            try
            {
                await _api.SignalerInstallationAsync(Installation, IntegriteApp.Version,
                    System.Runtime.InteropServices.RuntimeInformation.OSDescription);
            }
            catch (ApiErreur)
            {
            }
        });
        // First ping one minute after Demarrer, independent of whether the installation signal
        // succeeded.
        _ping = new System.Threading.Timer(_ => _ = Ping(), null, TimeSpan.FromMinutes(1), TimeSpan.FromMinutes(1));
    }

    private async System.Threading.Tasks.Task Ping()
    {
        try { await _api.PingAppAsync(Installation, Activite.Recente); }
        catch (ApiErreur) { }
    }

    public void Dispose() => _ping?.Dispose();
}

/// <summary>Le guetteur RG-MODO-002 : un proche passe en direct, l'annonce arrive.</summary>
/// <remarks>
/// Il compare d'un passage au suivant plutôt que de tenir un drapeau par capitaine : la
/// relecture revient toutes les quatre-vingt-dix secondes.
/// </remarks>
public sealed class SurveillantDiffusions : IDisposable
{
    private IApiBriberix _api = null!;
    private SessionBriberix _session = null!;
    private INotificateur _notificateur = null!;

    public SurveillantDiffusions(IApiBriberix api, SessionBriberix session, INotificateur notificateur)
    { _api = api; _session = session; _notificateur = notificateur; }

    private static readonly TimeSpan Cadence = TimeSpan.FromSeconds(90);
    private static readonly TimeSpan RelectureProches = TimeSpan.FromMinutes(10);
    private System.Threading.Timer? _minuterie;

    public void Demarrer()
    {
        if (_minuterie is not null)
        {
            return;
        }

        // First pass after 20 seconds, then every 90 seconds.
        _minuterie = new System.Threading.Timer(_ => _ = Passer(),
            null, TimeSpan.FromSeconds(20), Cadence);
    }

    private long? _compte;
    private Dictionary<string, bool>? _etats;
    private HashSet<long> _proches = new();
    private DateTimeOffset _prochesLus = DateTimeOffset.MinValue;
    private int _enCours;

    private async Task Passer()
    {
        // Un seul passage à la fois : un passage lent ne se double pas, ni l'annonce
        // d'un même direct.
        if (Interlocked.Exchange(ref _enCours, 1) == 1)
        {
            return;
        }

        try
        {
            await PasserCore();
        }
        finally
        {
            // Reset in finally so an exception never blocks the following passes.
            Interlocked.Exchange(ref _enCours, 0);
        }
    }

    private async Task PasserCore()
    {
        try
        {
            Moi? moi = _session.Moi;
            if (moi is null || _api.DomaineBientot("diffusions"))
            {
                return;
            }

            // A new account restarts from scratch: its first pass only sets a baseline and forces
            // a relatives read.
            if (_compte != moi.Id)
            {
                _compte = moi.Id;
                _etats = null;
                _prochesLus = DateTimeOffset.MinValue;
            }

            // Les capitaines à surveiller : son équipe et ses amis. La liste se relit peu :
            // elle change quand on est invité, pas quand un direct démarre.
            if (DateTimeOffset.UtcNow - _prochesLus > RelectureProches)
            {
                await LireProches(moi.Id);
            }

            // Lecture réseau garantie : c'est l'objet du signal.
            IReadOnlyList<Diffusion> diffusions;
            using (ApiBriberixHttp.ForcerReseau())
            {
                diffusions = await _api.DiffusionsAsync();
            }

            Dictionary<string, bool>? avant = _etats;
            // Keyed by Url: several entries with the same URL count as live if any one is live.
            _etats = diffusions.GroupBy(d => d.Url).ToDictionary(g => g.Key, g => g.Any(d => d.EnDirect == true));
            // The first pass only records states, so streams already live at that moment are never
            // announced.
            if (avant is null)
            {
                return;
            }

            // Dès qu'une diffusion bouge, on le dit aux pages : le panneau du direct s'allume
            // au moment où le capitaine passe en ligne, pas à la prochaine.
            if (_etats.Count != avant.Count || _etats.Any(e => avant.GetValueOrDefault(e.Key) != e.Value))
            {
                ApiBriberixHttp.SignalerChangement("diffusions");
                ApiBriberixHttp.SignalerChangement("moi/chaines");
            }

            foreach (Diffusion diffusion in diffusions)
            {
                // Only a change from offline, or an unknown URL, to live is announced.
                if (diffusion.EnDirect != true || avant.GetValueOrDefault(diffusion.Url))
                {
                    continue;
                }

                // Le diffuseur dont il est question est celui qui passe en direct.
                if (diffusion.Joueur is not { } joueur || joueur.Id == moi.Id || !_proches.Contains(joueur.Id))
                {
                    continue;
                }

                _notificateur.Afficher(
                    T.F("{0} est en direct", joueur.Nom),
                    diffusion.Titre ?? T.F("Sur {0}. Clique pour regarder.", diffusion.Plateforme switch
                    {
                        "twitch" => "Twitch", "kick" => "Kick", "youtube" => "YouTube", var p => p
                    }),
                    Uri.TryCreate(diffusion.Lecteur, UriKind.Absolute, out Uri? lien) ? lien : null);
            }
        }
        catch (ApiErreur)
        {
        }
        catch (Exception ex)
        {
            // Logged, not rethrown: the timer keeps running.
            Journal.Noter(ex, "Surveillance des diffusions");
        }
    }

    private async Task LireProches(long moi)
    {
        // Built separately and swapped in at the end, so a pass never sees a half-filled set. A
        // failed read yields fewer relatives until the next re-read.
        HashSet<long> proches = new();
        try
        {
            foreach (MonEquipe mon in await _api.MesEquipesAsync())
            {
                try
                {
                    // One team that fails to load does not stop the others.
                    foreach (Membre membre in (await _api.GestionEquipeAsync(mon.Equipe.Id)).Membres)
                    {
                        proches.Add(membre.Joueur.Id);
                    }
                }
                catch (ApiErreur)
                {
                }
            }
        }
        catch (ApiErreur)
        {
        }

        try
        {
            foreach (AmiBriberix ami in await _api.AmisBriberixAsync())
            {
                JoueurResume? membre = ami.Membre;
                if (membre is not null)
                {
                    proches.Add(membre.Id);
                }
            }
        }
        catch (ApiErreur)
        {
        }

        // Removed in case you appear among your own team members.
        proches.Remove(moi);
        _proches = proches;
        _prochesLus = DateTimeOffset.UtcNow;
    }

    public void Dispose() => _minuterie?.Dispose();
}
