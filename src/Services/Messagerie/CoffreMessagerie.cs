using System.Collections.Concurrent;
using System.Security.Cryptography;
using System.Text.Json;
using garnevan.sydario.com.Services.Api;
using garnevan.sydario.com.Services;
using static garnevan.sydario.com.Services.Messagerie.ChiffreMessages;

namespace garnevan.sydario.com.Services.Messagerie;

/// <summary>
/// Les clés privées, en mémoire, jamais écrites en clair — et ce qu'on peut en
/// tirer : les clés symétriques de chaque correspondance, gardées le temps de l'ouverture, parce que
/// refaire CONCAT(HKDF(AGREEMENT(...)) pour chaque message d'une même conversation coûterait une
/// dérivation ECDH par message à l'affichage.
///
/// Les clés publiques, elles, sont gardées en mémoire (demandées au serveur une fois par clé).
/// </summary>
public sealed class CoffreMessagerie : IDisposable
{
    /// <summary>
    /// DPAPI entropy. Changing it makes existing local copies unreadable, and EssayerCopieLocale
    /// then deletes them.
    /// </summary>
    private static readonly byte[] Entropie = "BRIBERIX-messagerie-v1"u8.ToArray();

    /// <summary>
    /// Guards the three dictionaries, _compte and the Suivre reset. Garder and Effacer are called
    /// while it is held.
    /// </summary>
    private readonly Lock _verrou = new();
    private readonly Dictionary<string, byte[]> _privees = []; // cléId → PKCS8
    private readonly Dictionary<string, string> _publiques = []; // cléId → PEM, gardées en mémoire
    private readonly Dictionary<string, byte[]> _paires = []; // "maCle|saCle" → AGREEMENT, le temps d'un affichage
    private readonly IApiBriberix _api;
    private readonly SessionBriberix _session;
    private readonly Timer _minuterie;
    private long? _compte;
    /// <summary>
    /// -1 means no baseline yet for this account, and Interroger then reads one without raising
    /// Arrives.
    /// </summary>
    private long _dernierId = -1;
    /// <summary>
    /// Interlocked flag that is 1 while Interroger runs.
    /// </summary>
    private int _enCours;
    private bool _rapide;
    private static readonly TimeSpan Rapide = TimeSpan.FromSeconds(5);
    private static readonly TimeSpan Lent = TimeSpan.FromSeconds(60);

    public CoffreMessagerie(IApiBriberix api, SessionBriberix session)
    {
        _api = api;
        _session = session;
        // On interroge : toutes les 60 s, 5 s en mode rapide.
        _minuterie = new Timer(_ => _ = Interroger(), null, TimeSpan.FromSeconds(20), Lent);
    }

    public int NonLus { get; private set; }

    /// <summary>Prévenu quand le nombre de non-lus change.</summary>
    public event Action? Change;

    /// <summary>Les messages reçus depuis la dernière interrogation.</summary>
    public event Action<IReadOnlyList<MessageChiffre>>? Arrives;

    /// <summary>5 s en mode rapide, 60 s au repos.</summary>
    public bool Rapidement
    {
        get => _rapide;
        set
        {
            if (_rapide == value)
            {
                return;
            }

            _rapide = value;
            // Switching to fast polls at once and then every 5 s. Switching back to slow waits a
            // full 60 s before the next poll.
            _minuterie.Change(value ? TimeSpan.Zero : Lent, value ? Rapide : Lent);
        }
    }

    /// <summary>Clés privées en mémoire : le coffre a été déverrouillé depuis l'ouverture de la session.</summary>
    public bool Deverrouillee
    {
        get
        {
            lock (_verrou)
            {
                // Suivre runs first, so keys of a previously logged-in account are not counted.
                Suivre();
                return _privees.Count > 0;
            }
        }
    }

    /// <summary>Une clé privée est en mémoire pour cet identifiant.</summary>
    public bool PeutLire(string cle)
    {
        lock (_verrou)
        {
            Suivre();
            return _privees.ContainsKey(cle);
        }
    }

    /// <summary>
    /// On rentre dans l'appli alors qu'on a déjà la copie chez soi, sans re-taper la phrase ni
    /// refaire les tours de dérivation. La copie est chiffrée par ProtectedData (compte courant) :
    /// pas une clé en clair sur le disque.
    /// </summary>
    public bool EssayerCopieLocale(MaMessagerie moi)
    {
        lock (_verrou)
        {
            Suivre();
            if (_compte is not { } compte || !File.Exists(Fichier(compte)))
            {
                // With no file, this still returns true if keys were already unlocked in this
                // session.
                return _privees.Count > 0;
            }

            try
            {
                var contenu = System.Security.Cryptography.ProtectedData.Unprotect(File.ReadAllBytes(Fichier(compte)), Entropie, System.Security.Cryptography.DataProtectionScope.CurrentUser);
                var paires = JsonSerializer.Deserialize<Dictionary<string, string>>(contenu) ?? [];
                // The decrypted JSON bytes are wiped once parsed.
                CryptographicOperations.ZeroMemory(contenu);
                foreach (var c in moi.Cles)
                {
                    if (!paires.TryGetValue(c.Cle, out var pkcs8Base64))
                    {
                        continue; // une clé nouvelle depuis la copie : verrouillée pour celle-là, normal
                    }

                    // Only keys the account still lists are loaded. File entries for other keys
                    // are ignored.
                    _privees[c.Cle] = Convert.FromBase64String(pkcs8Base64);
                    _publiques[c.Cle] = c.ClePublique;
                }
            }
            catch (Exception ex) when (ex is CryptographicException or JsonException or IOException or FormatException)
            {
                // Illisible (changement de compte Windows, fichier corrompu, système qui a changé de
                // clé de chiffrement) : on efface et on repart du mot de passe, sans bruit.
                Journal.Noter(new InvalidOperationException("Copie locale de la messagerie illisible : effacée."), "Messagerie");
                // The unreadable file is deleted, so the next start asks for the phrase again.
                Effacer(compte);
            }

            return _privees.Count > 0;
        }
    }

    /// <remarks>
    /// <paramref name="garder"/> : laisser l'appareil rouvrir sans la phrase (copie locale chiffrée).
    /// Décoché, on efface la copie locale.
    /// </remarks>
    public bool Deverrouiller(MaMessagerie moi, string phrase, bool garder)
    {
        // PBKDF2 runs once per copy, outside the lock. Each copy costs its own round count, 600
        // 000 or more for copies sealed here.
        var trouvees = new Dictionary<string, byte[]>();
        foreach (var c in moi.Cles)
        {
            var pkcs8 = Deballer(new CopieChiffree(c.ClePriveeChiffree, c.Sel, c.Iv, c.Tours), phrase);
            if (pkcs8 is not null)
            {
                trouvees[c.Cle] = pkcs8;
            }
        }

        // Keys that open are stored even when the active one doesn't. Only the return value tells
        // whether the active key is usable.
        if (trouvees.Count == 0)
        {
            return false;
        }

        lock (_verrou)
        {
            Suivre();
            foreach (var (cle, pkcs8) in trouvees)
            {
                _privees[cle] = pkcs8;
                // First cannot fail, because every key in trouvees comes from moi.Cles.
                _publiques[cle] = moi.Cles.First(x => x.Cle == cle).ClePublique;
            }

            if (garder)
            {
                Garder();
            }
            else if (_compte is { } compte)
            {
                // When unchecked, any earlier local copy is deleted, so this device no longer
                // opens without the phrase.
                Effacer(compte);
            }
        }

        var active = moi.Cles.FirstOrDefault(c => c.Active);
        // False when the account has no active key or its copy did not open with this phrase.
        return active is not null && trouvees.ContainsKey(active.Cle);
    }

    /// <summary>
    /// Nouvelle clé : créée ici, envoyée chiffrée au serveur, qui rend son identifiant
    /// (calculé ici s'il n'en rend pas). Retourne l'ID de la clé.
    /// </summary>
    public async Task<string> ActiverAsync(string phrase, bool garder, int tours)
    {
        // Key creation runs PBKDF2, so it leaves the calling thread. The round count never drops
        // below 600 000.
        var nouvelle = await Task.Run(() => CreerCle(phrase, Math.Max(tours, ToursParDefaut)));
        var copie = nouvelle.Copie;
        var idServeur = await _api.NouvelleCleMessagerieAsync(
            nouvelle.ClePublique, copie.ClePriveeChiffree, copie.Sel, copie.Iv, copie.Tours);
        // When the server returns an empty id, the local IdCle is used instead.
        if (idServeur.Length == 0)
        {
            idServeur = IdCle(nouvelle.ClePublique);
        }

        lock (_verrou)
        {
            Suivre();
            _privees[idServeur] = nouvelle.Pkcs8;
            _publiques[idServeur] = nouvelle.ClePublique;
            _paires.Clear();
            if (garder)
            {
                Garder();
            }
        }

        return idServeur;
    }

    /// <summary>Le changement passe par le coffre : la clé privée en clair au serveur, jamais.</summary>
    public async Task ChangerPhraseAsync(string cleActive, string nouvellePhrase, int tours)
    {
        byte[] pkcs8;
        lock (_verrou)
        {
            Suivre();
            // Only the reference is taken under the lock. Emballer runs after the lock is
            // released.
            pkcs8 = _privees.TryGetValue(cleActive, out var p) ? p : throw new InvalidOperationException("Clé verrouillée.");
        }

        // 600 000 tours minimum : on ne va pas régresser. Plus si le serveur en annonce.
        var copie = await Task.Run(() => Emballer(pkcs8, nouvellePhrase, Math.Max(tours, ToursParDefaut)));
        // Only the resealed copy leaves the device. The local DPAPI copy does not depend on the
        // phrase and stays as it is.
        await _api.ChangerPhraseMessagerieAsync(cleActive, copie.ClePriveeChiffree, copie.Sel, copie.Iv, copie.Tours);
    }

    /// <summary>Appelé à la déconnexion : les clés disparaissent de la mémoire.</summary>
    public void Verrouiller()
    {
        lock (_verrou)
        {
            foreach (var k in _privees.Values)
            {
                // Zeroed before Clear so the key bytes don't wait in memory for collection.
                // _publiques is kept.
                CryptographicOperations.ZeroMemory(k);
            }

            foreach (var k in _paires.Values)
            {
                CryptographicOperations.ZeroMemory(k);
            }

            _privees.Clear();
            _paires.Clear();
            if (_compte is { } compte)
            {
                Effacer(compte); // se déconnecter, c'est "je veux plus y accéder d'ici", pas juste "j'efface en mémoire"
            }
        }
    }

    /// <summary>Une copie de la messagerie est gardée sur cet appareil.</summary>
    public bool GardeeSurCetAppareil => _compte is { } compte && File.Exists(Fichier(compte));

    // ── messages ───────────────────────────────────────────────────

    private async Task<string> PubliqueAsync(string cle)
    {
        lock (_verrou)
        {
            if (_publiques.TryGetValue(cle, out var p))
            {
                return p;
            }
        }

        var pub = await _api.ClePubliqueMessagerieAsync(cle);
        // The id must equal IdCle of the returned key, the first 16 hex characters of its SHA-256.
        if (IdCle(pub.Valeur) != cle)
        {
            // L'ID ne colle pas à la clé publique : c'est le serveur qui ment. On ne chiffre pas
            // vers une clé qui ne correspond à rien de connu.
            throw new CryptographicException("Clé publique reçue qui ne correspond pas à son identifiant.");
        }

        lock (_verrou)
        {
            _publiques[cle] = pub.Valeur;
        }

        return pub.Valeur;
    }

    private async Task<byte[]?> PaireAsync(string maCle, string saCle)
    {
        byte[] pkcs8;
        lock (_verrou)
        {
            if (_paires.TryGetValue(maCle + "|" + saCle, out var dejaL))
            {
                return dejaL;
            }

            if (!_privees.TryGetValue(maCle, out pkcs8))
            {
                return null; // verrouillée
            }
        }

        // The fetch and ECDH run outside the lock. Two concurrent callers may both derive, and the
        // later write stores the same value.
        var saPublique = await PubliqueAsync(saCle);
        var cle = CleDePaire(pkcs8, maCle, saPublique, saCle);
        lock (_verrou)
        {
            _paires[maCle + "|" + saCle] = cle;
        }

        return cle;
    }

    public async Task<string?> DechiffrerAsync(MessageChiffre m, long moi)
    {
        // Le message porte les deux ID : pas besoin de nous en souvenir, on sait de quel côté on est.
        var (maCle, saCle) = m.De == moi ? (m.CleExpediteur, m.CleDestinataire) : (m.CleDestinataire, m.CleExpediteur);
        try
        {
            // Null when our private key for this message isn't unlocked.
            var cle = await PaireAsync(maCle, saCle);
            // The AAD uses m.De and m.A as stored, whichever side we are on.
            return cle is null ? null : Dechiffrer(cle, m.De, m.A, m.Iv, m.TexteChiffre);
        }
        catch (Exception ex) when (ex is ApiErreur or CryptographicException or FormatException)
        {
            // Un message qu'on n'ouvre pas reste "verrouillé" dans la conversation : pas besoin
            // de tout casser pour ça.
            return null;
        }
    }

    public async Task<(string Texte, string Iv)> ChiffrerAsync(long moi, string maCle, long autre, string saCle, string texte)
    {
        // Unlike DechiffrerAsync, a locked key throws here.
        var cle = await PaireAsync(maCle, saCle) ?? throw new InvalidOperationException("Clé verrouillée.");
        return Chiffrer(cle, moi, autre, texte);
    }

    /// <summary>Oublie une clé publique et les clés de paire qui en dépendent.</summary>
    public void OublierCle(string cle)
    {
        lock (_verrou)
        {
            _publiques.Remove(cle);
            // Entries are keyed "maCle|saCle", so the suffix match removes the pairs where cle is
            // the other party's key.
            foreach (var k in _paires.Keys.Where(k => k.EndsWith("|" + cle, StringComparison.Ordinal)).ToList())
            {
                _paires.Remove(k);
            }
        }
    }

    // ── notifications ──────────────────────────────────────────────

    public void MettreNonLus(int n)
    {
        // Change fires only when the count actually changes.
        if (n == NonLus)
        {
            return;
        }

        NonLus = n;
        Change?.Invoke();
    }

    /// <summary>
    /// Relève les nouveaux messages : le compteur de non-lus, et Arrives pour ceux reçus
    /// depuis la dernière interrogation.
    /// </summary>
    private async Task Interroger()
    {
        if (Interlocked.Exchange(ref _enCours, 1) == 1)
        {
            return; // deux minuteurs qui se croisent : un seul passage.
        }

        try
        {
            if (_session.Moi is null)
            {
                return; // déconnecté : rien à interroger.
            }

            lock (_verrou)
            {
                Suivre();
            }

            if (_dernierId < 0)
            {
                // Première fois (cette session) : on prend le point de départ SANS rien envoyer à
                // Arrives. On l'avance jusqu'à la fin (20 pages au plus) sans s'arrêter à 200
                // messages (sinon, les messages entre le 200e et le dernier seraient rejoués
                // comme "nouveaux").
                long dernierPage = 0;
                for (var page = 0; page < 20; page++)
                {
                    var reponse = await _api.NouveauxMessagesAsync(dernierPage);
                    MettreNonLus(reponse.NonLus);
                    if (reponse.Messages.Count == 0)
                    {
                        break;
                    }

                    // The next page starts after the highest id seen. Example: 450 messages arrive
                    // as 200, 200 and 50, and the short third page ends the loop. Twenty pages
                    // cover at most 4 000 messages.
                    dernierPage = reponse.Messages.Max(m => m.Id);
                    if (reponse.Messages.Count < 200)
                    {
                        break;
                    }
                }

                // This pass only sets the baseline, and Arrives is not raised.
                _dernierId = dernierPage;
                return;
            }

            var nouveaux = await _api.NouveauxMessagesAsync(_dernierId);
            MettreNonLus(nouveaux.NonLus);
            if (nouveaux.Messages.Count > 0)
            {
                // Math.Max keeps the cursor from moving back if a page returns lower ids.
                _dernierId = Math.Max(_dernierId, nouveaux.Messages.Max(m => m.Id));
                Arrives?.Invoke(nouveaux.Messages);
            }
        }
        catch (ApiErreur)
        {
            // Connexion perdue, déconnexion pendant l'appel : rien. La prochaine interrogation dira la suite.
        }
        catch (Exception ex)
        {
            Journal.Noter(ex, "Messagerie : nouveaux messages");
        }
        finally
        {
            Interlocked.Exchange(ref _enCours, 0);
        }
    }

    private void Suivre()
    {
        // Also true while logged out once _compte is already null.
        if (_session.Moi?.Id == _compte)
        {
            return;
        }

        // Un autre compte se connecte : on remet à zéro le chiffré, et l'état de la
        // collecte de notifications — autrement le nouveau compte ouvrirait avec
        // l'identifiant le plus élevé du précédent : tout ce qu'il a reçu entre-temps
        // serait sauté.
        // Les notifications seront demandées à la prochaine interrogation, pas avec
        // un appel au serveur ici (cette méthode est appelée sous verrou).
        foreach (var k in _privees.Values)
        {
            CryptographicOperations.ZeroMemory(k);
        }
        foreach (var k in _paires.Values)
        {
            CryptographicOperations.ZeroMemory(k);
        }

        _privees.Clear();
        _paires.Clear();
        // Public keys are cleared here too, unlike in Verrouiller.
        _publiques.Clear();
        // Null after a logout, so Garder and GardeeSurCetAppareil do nothing until someone logs
        // in.
        _compte = _session.Moi?.Id;
        _dernierId = -1;
        // Reset without raising Change.
        NonLus = 0;
    }

    // ── copie locale de la messagerie (cet appareil à la place du mot de passe au démarrage) ──
    //
    // Une par compte : le JSON {cle: pkcs8 en base64} passe par ProtectedData (compte
    // courant), avec l'entropie "BRIBERIX-messagerie-v1".

    private static string Fichier(long compte)
        => Path.Combine(Parametres.DossierDonnees, $"messagerie-{compte}.bin");

    /// <summary>
    /// Callers hold _verrou. The file receives every private key in memory for this account and
    /// replaces any previous copy.
    /// </summary>
    private void Garder()
    {
        if (_compte is not { } compte)
        {
            return;
        }

        try
        {
            // ProtectedData is Windows-only. Elsewhere, PlatformNotSupportedException lands in the
            // catch below and nothing is kept.
            Directory.CreateDirectory(Parametres.DossierDonnees);
            var json = JsonSerializer.SerializeToUtf8Bytes(_privees.ToDictionary(x => x.Key, x => Convert.ToBase64String(x.Value)));
            File.WriteAllBytes(Fichier(compte), System.Security.Cryptography.ProtectedData.Protect(json, Entropie, System.Security.Cryptography.DataProtectionScope.CurrentUser));
            CryptographicOperations.ZeroMemory(json);
        }
        catch (Exception ex) when (ex is CryptographicException or IOException or UnauthorizedAccessException or PlatformNotSupportedException)
        {
            // Le chiffrement a échoué ou le fichier n'est pas accessible : rien n'est gardé.
            Journal.Noter(new InvalidOperationException("Copie locale de la messagerie impossible : " + ex.GetType().Name), "Messagerie");
        }
    }

    private static void Effacer(long compte)
    {
        try
        {
            // File.Delete does not throw for a missing file, so this runs even when there is no
            // copy.
            File.Delete(Fichier(compte));
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
        {
            // Fichier occupé ou interdit : on le laisse.
        }
    }

    /// <summary>
    /// Only the timer is released. Keys stay in memory until Verrouiller.
    /// </summary>
    public void Dispose() => _minuterie.Dispose();
}
