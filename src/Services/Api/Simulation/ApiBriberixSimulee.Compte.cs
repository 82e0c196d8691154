/*
 * Simulates the account side of the remote API in memory, so the app can run against a throwaway
 * test world. Every public call goes through Faire, which waits a random delay, takes the shared
 * lock and, unless told otherwise, rejects calls made without a token before running the action on
 * the world _m. Failed validations throw the ApiErreur built by Refus, so callers see the same
 * codes and statuses as from a real server. Login, sign-up and Reprendre replace _m and reset the
 * Joutes state. ConstruireMoi turns the current world into the profile returned by most calls, and
 * Missive pushes notifications through the Evenement event.
 */
using System.Security.Cryptography;
using garnevan.sydario.com.Services.Lcu;

namespace garnevan.sydario.com.Services.Api.Simulation;

/// <summary>Implémentation en mémoire : redonne les anciennes données fictives dans un monde de test propre à la session.</summary>
public sealed partial class ApiBriberixSimulee : IApiBriberix
{
    /// <summary>
    /// A null token stands for a guest session: Faire refuses any call made with connecte true
    /// while it is null.
    /// </summary>
    public string? Jeton { get; set; }
    public bool EstSimulee => true;
    public bool DomaineSimule(string domaine) => true;
    public bool DomaineBientot(string domaine) => false;
    /// <summary>
    /// Returns the instance itself, so code holding the interface can reach the simulated world
    /// directly.
    /// </summary>
    public ApiBriberixSimulee Simulee => this;

    public ApiBriberixSimulee(SurveillantLol surveillant) => _lol = surveillant;

    // ---------------------------------------------------------------------------
    public void Synchroniser(Moi moi)
    {
        // Runs under the same lock as Faire, because it may replace _m while another call is
        // reading it.
        lock (_verrou)
        {
            // Un autre compte s'est connecté sur cet appareil : on repart d'un monde vierge.
            if (_m.MoiId != moi.Id) { _m = MondeSimule.Creer(false, moi.NomUtilisateur, moi.Courriel, moi.Id, moi.Nom, connecte: true); ReinitialiserJoutes(false); }
            else { _m.Moi.Nom = moi.NomUtilisateur; _m.Moi.Affiche = moi.Nom; }
            var j = _m.Moi;
            // The pattern only matches a linked Riot account with a non-empty Puuid, so a
            // half-linked account leaves the local player unchanged. A missing server falls back
            // to "na1".
            if (moi.Riot is { Lie: true, Puuid: { } p and not "" } r) { j.RiotId = r.RiotId; j.Puuid = r.Puuid; j.Serveur = r.Serveur ?? "na1"; j.Verifie = r.Verifie; }
            // Only copied when Discord is linked; an unlinked Discord never clears a name already
            // stored locally.
            if (moi.Discord is { Lie: true } d) { j.Discord = d.Nom; j.DiscordVisible = d.Visible; }
        }
    }
    /// <summary>Le mode de test reconstitué depuis la session réelle (retour en mode invité).</summary>
    public Moi MoiSimule() { lock (_verrou) return ConstruireMoi(); }

    /// <summary>
    /// Raised synchronously from Signaler, on the thread that holds the lock, so handlers run
    /// before the simulated call returns.
    /// </summary>
    public event Action<EvenementFlux>? Evenement;
    /// <summary>
    /// Nothing to open: events are raised directly by the simulated calls.
    /// </summary>
    public void OuvrirFlux() { }
    private void Signaler(string type, string? id = null, string? resume = null)
        => Evenement?.Invoke(new EvenementFlux(type, id, resume, null, null, null, null, null));

    /// <summary>
    /// Stores the message in the world first, then announces it as a "notification" event whose
    /// summary is the title. It touches _m, so it is only called from inside Faire.
    /// </summary>
    private void Missive(string titre, string corps, LienApp? lien = null) { _m.Missive(titre, corps, lien); Signaler("notification", null, titre); }

    // ---------------------------------------------------------------- plomberie commune

    /// <summary>Simule le délai d'un vrai appel : suffisant pour faire sentir qu'on attend quelque chose.</summary>
    private static Task Pause(int min = 120, int max = 420) => Task.Delay(Random.Shared.Next(min, max));
    /// <summary>
    /// The status defaults to 422. Validation errors pass 400, conflicts 409 and gates 403, and the
    /// field name lets the form highlight the right input.
    /// </summary>
    private static ApiErreur Refus(string code, string message, int statut = 422, string? champ = null) => new(statut, code, message, champ);

    /// <summary>
    /// The action runs inside the lock, so it sees and changes _m atomically. Any Refus it throws
    /// is carried by the returned Task, because the method is async.
    /// </summary>
    private async Task<T> Faire<T>(Func<T> action, bool connecte = true)
    {
        // Délai AVANT de prendre le verrou : sinon les appels en parallèle (OverlayState le fait) se feraient
        // la queue pendant leur pause et la latence du test s'additionnerait au lieu de se recouvrir.
        await Pause();
        // Everything after this point is serialized: two simulated calls never change the world at
        // the same time.
        lock (_verrou)
        {
            // Comme le vrai serveur : sans session (invité), on n'a pas accès au deuxième domaine.
            if (connecte && Jeton is null) throw Refus("non_connecte", "Ta session a expiré. Reconnecte-toi.", 401, null);
            return action();
        }
    }
    /// <summary>
    /// Adapts an action with no result to the generic Faire by returning null, so both overloads
    /// share the delay, lock and session check.
    /// </summary>
    private Task Faire(Action action, bool connecte = true) => Faire<object?>(() => { action(); return null; }, connecte);

    /// <summary>
    /// Checked in this order: roles first, then unsigned documents. A user missing both only sees
    /// the roles gate.
    /// </summary>
    private void Barrieres()
    {
        if (!_m.RolesChoisis) throw Refus("barriere_roles", "Dis-nous d'abord qui tu es : joueur, coach ou streamer.", 403);
        if (DocumentsASigner().Count > 0) throw Refus("barriere_documents", "Les règlements ont changé : lis-les et signe-les pour continuer.", 403);
    }

    /// <summary>
    /// A document counts as signed as soon as its Id is in DocumentsSignes, whatever version was
    /// signed.
    /// </summary>
    private List<DocumentASigner> DocumentsASigner()
        => Documents.Where(d => !_m.DocumentsSignes.Contains(d.Id)).Select(d => new DocumentASigner(d.Id, d.Version, d.Nom)).ToList();

    // ---------------------------------------------------------------- connexion
    public Task<ReponseConnexion> ConnexionAsync(DemandeConnexion d) => Faire(() =>
    {
        // Only a crude shape check: any address containing "@" and any non-empty password are
        // accepted.
        if (string.IsNullOrWhiteSpace(d.Courriel) || !d.Courriel.Contains('@') || string.IsNullOrEmpty(d.MotDePasse))
            throw Refus("identifiants_invalides", "Courriel ou mot de passe incorrect.", 400);
        // Compte à deux facteurs : on simule avec une adresse qui contient « 2fa ».
        if (d.Courriel.Contains("2fa", StringComparison.OrdinalIgnoreCase))
        {
            // The challenge is a random 32-hex-digit key. Its dictionary entry holds account id 1
            // and the email until ConnexionCodeAsync consumes it.
            var defi = Guid.NewGuid().ToString("N");
            _defis[defi] = (1, d.Courriel); // compte : admin de démonstration
            return new ReponseConnexion(null, null, null, DeuxFacteurs: true, Defi: defi);
        }
        return Ouvrir(d.Courriel, d.Rester);
    }, connecte: false);

    public Task<ReponseConnexion> ConnexionCodeAsync(string defi, string code, bool faireConfiance, Appareil? appareil = null) => Faire(() =>
    {
        // The challenge is removed before the code is checked, so a challenge can only open one
        // session.
        if (!_defis.Remove(defi, out var attente)) throw Refus("defi_expire", "La connexion a expiré. Recommence.", 410);
        // En simulation, n'importe quel code de six chiffres passe (et refuse les codes de secours en deux groupes).
        if (code.Trim().Length != 6 || !code.Trim().All(char.IsAsciiDigit))
        { _defis[defi] = attente; throw Refus("code_invalide", "Code incorrect. Vérifie ton application ou utilise un code de secours.", 400); }
        // A session opened through two-factor always lasts seven days: "7j" matches neither "24h"
        // nor "30j" in Ouvrir.
        var r = Ouvrir(attente.Courriel, "7j");
        _m.DeuxFacteurs = true;
        // Ouvrir built its profile before DeuxFacteurs was set, so the profile is rebuilt to
        // report two-factor as active.
        return r with { Utilisateur = ConstruireMoi() }; // le compte ouvert porte déjà la 2FA
    }, connecte: false);

    /// <summary>
    /// Whatever the email, the world is recreated around the fixed demo user id 1; only the email
    /// is kept from the input.
    /// </summary>
    private ReponseConnexion Ouvrir(string courriel, string rester)
    {
        _m = MondeSimule.Creer(false, "sorciere_pale", courriel, 1, null, connecte: false);
        ReinitialiserJoutes(false);
        Jeton = "sim-" + Guid.NewGuid().ToString("N");
        // "24h" gives 24 hours and "30j" gives 30 days. Any other value, including an unknown one,
        // gives 7 days.
        var duree = rester == "24h" ? TimeSpan.FromHours(24) : rester == "30j" ? TimeSpan.FromDays(30) : TimeSpan.FromDays(7);
        return new ReponseConnexion(Jeton, DateTimeOffset.UtcNow + duree, ConstruireMoi());
    }

    /// <summary>
    /// Runs with connecte false, so it works as a guest. On success it replaces the current world
    /// and token, like a login does.
    /// </summary>
    public Task<ReponseConnexion> InscriptionAsync(DemandeInscription d) => Faire(() =>
    {
        // The name is trimmed and lower-cased before validation, so "Jo_42 " becomes "jo_42" and
        // passes. "a" is too short and "jo-42" fails on the dash.
        var nom = d.NomUtilisateur.Trim().ToLowerInvariant();
        if (nom.Length is < 2 or > 24 || !nom.All(c => char.IsAsciiLetterLower(c) || char.IsAsciiDigit(c) || c == '_'))
            throw Refus("nom_invalide", "Nom d'utilisateur invalide : 2 à 24 caractères, lettres minuscules, chiffres et « _ » seulement.", 400, "nomUtilisateur");
        if (!d.Courriel.Contains('@') || !d.Courriel.Contains('.')) throw Refus("courriel_invalide", "Adresse courriel invalide.", 400, "courriel");
        if (d.MotDePasse.Length < 8) throw Refus("mot_de_passe_court", "Le mot de passe doit contenir au moins 8 caractères.", 400, "motDePasse");
        if (string.IsNullOrWhiteSpace(d.Prenom) || string.IsNullOrWhiteSpace(d.Nom))
            throw Refus("nom_reel_requis", "Écris ton prénom et ton nom de famille (confidentiels, jamais affichés).", 400, "prenom");
        // These names are treated as already taken and return 409, the same message as a duplicate
        // email.
        if (nom is "sorciere_pale" or "admin" or "sydario") throw Refus("deja_utilise", "Ce nom d'utilisateur ou ce courriel est déjà utilisé.", 409, "nomUtilisateur");
        // The first argument is true here and false in Ouvrir, which separates a fresh sign-up
        // world from the demo world.
        _m = MondeSimule.Creer(true, nom, d.Courriel, 1, null, connecte: false);
        ReinitialiserJoutes(true);
        Jeton = "sim-" + Guid.NewGuid().ToString("N");
        return new ReponseConnexion(Jeton, DateTimeOffset.UtcNow.AddDays(7), ConstruireMoi());
    }, connecte: false);

    /// <summary>
    /// Restores a session from a stored token without any check or delay. It always rebuilds the
    /// demo world and keeps the given token.
    /// </summary>
    public void Reprendre(string jeton) { lock (_verrou) { _m = MondeSimule.Creer(false, "sorciere_pale", "demo@sydario.com", 1, null, connecte: false); ReinitialiserJoutes(false); Jeton = jeton; } }
    public Task MotDePasseOublieAsync(string identifiant) => Faire(() => { }, connecte: false);
    public Task ReinitialiserAsync(string jeton, string motDePasse) => Faire(() => { if (motDePasse.Length < 8) throw Refus("mot_de_passe_court", "Le mot de passe doit contenir au moins 8 caractères.", 400, "motDePasse"); }, connecte: false);
    /// <summary>
    /// Requires a session: as a guest this throws 401 instead of doing nothing.
    /// </summary>
    public Task DeconnexionAsync() => Faire(() => { Jeton = null; });

    // ---------------------------------------------------------------- par appareil
    public Task<IReadOnlyList<AppareilConnecte>> AppareilsAsync() => Faire<IReadOnlyList<AppareilConnecte>>(()
        => new[] { new AppareilConnecte("1", Environment.MachineName + " (cet ordinateur)", DateTimeOffset.UtcNow, true), new AppareilConnecte("2", "Navigateur — Chrome", DateTimeOffset.UtcNow.AddDays(-3), false) });
    /// <summary>
    /// Accepts any id and changes nothing, so the list from AppareilsAsync stays the same
    /// afterwards.
    /// </summary>
    public Task RevoquerAppareilAsync(string id) => Faire(() => { });

    // ---------------------------------------------------------------- moi
    private Moi ConstruireMoi()
    {
        // Reads _m without locking, so callers must already hold _verrou (Faire, MoiSimule).
        var j = _m.Moi;
        var eq = _m.EquipeDuMoi;
        // Each step's completion is computed from the world on every call, so it follows changes
        // such as roles chosen or 2FA activated. Only the 2FA step is optional.
        var etapes = new List<Etape>
        {
            new("roles", "Dis-nous qui tu es", _m.RolesChoisis, false),
            new("riot", "Lier ton compte Riot", j.Verifie, false),
            new("discord", "Lier ton compte Discord", j.Discord is not null, false),
            new("fiche", "Remplir ta fiche de joueur", !string.IsNullOrEmpty(j.Poste), false),
            new("equipe", "Créer ou rejoindre une équipe", eq is not null, false),
            new("cup", "Inscrire ton équipe à une Cup", _reservation is not null, false),
            new("2fa", "Activer la double authentification", _m.DeuxFacteurs, Optionnelle: true),
        };
        return new Moi(
            Id: j.Id, NomUtilisateur: j.Nom, NomAffiche: j.Affiche, Avatar: MondeSimule.Avatar(j.Icone),
            Courriel: _m.Courriel, Langue: "fr", Matricule: "1499-0042-0007",
            Roles: _m.Roles, RolesChoisis: _m.RolesChoisis, DocumentsASigner: DocumentsASigner(),
            Riot: new MoiRiot(j.RiotId is not null, j.Verifie, j.RiotId, j.Puuid, j.Serveur),
            Discord: new MoiDiscord(j.Discord is not null, j.Discord, j.DiscordVisible),
            DeuxFacteurs: _m.DeuxFacteurs, Forfait: new Forfait("gratuit", null),
            Jetons: 1250,
            Compteurs: new Compteurs(_m.Notifications.Count(n => n.Lue is null), InvitationsDuMoi().Count),
            EquipeActive: eq is null ? null : _m.ResumeEquipe(eq.Id),
            Etapes: etapes, Admin: "aucun",
            EvenementEnDirect: _evenementEtat > 0,
            RegionFiscale: "QC", Habite: "quebec");
    }

    public Task<Moi> MoiAsync() => Faire(ConstruireMoi);

    /// <summary>
    /// Only NomAffiche can be changed; a null field leaves the display name untouched.
    /// </summary>
    public Task<Moi> ModifierMoiAsync(ModificationMoi mod) => Faire(() =>
    {
        if (mod.NomAffiche is not null)
        {
            var n = mod.NomAffiche.Trim();
            // Length is measured after trimming, so "  A " is one character and is rejected, while
            // a 32-character name passes.
            if (n.Length is < 2 or > 32) throw Refus("nom_affiche", "Le nom affiché doit faire de 2 à 32 caractères.", 400, "nomAffiche");
            _m.Moi.Affiche = n;
        }
        return ConstruireMoi();
    });

    public Task ChangerMotDePasseAsync(string actuel, string nouveau) => Faire(() =>
    {
        // Any non-empty current password is accepted; only the new password's length is checked.
        if (string.IsNullOrEmpty(actuel)) throw Refus("mdp_actuel", "Le mot de passe actuel est incorrect.", 400, "actuel");
        if (nouveau.Length < 8) throw Refus("mdp_court", "Le nouveau mot de passe doit contenir au moins 8 caractères.", 400, "nouveau");
    });

    public Task<Moi> ChoisirRolesAsync(DemandeRoles r) => Faire(() =>
    {
        if (r.Roles.Count == 0) throw Refus("roles_vides", "Choisis au moins un rôle.", 400, "roles");
        // Copied with ToList, so later changes to the caller's collection don't reach the world.
        _m.Roles = r.Roles.ToList();
        _m.RolesChoisis = true;
        return ConstruireMoi();
    });

    // ---------------------------------------------------------------- double authentification
    public Task<Debut2fa> Commencer2faAsync() => Faire(() =>
    {
        // 32 characters drawn from the RFC 4648 base32 alphabet with a cryptographic generator,
        // i.e. 160 bits, the form authenticator apps expect.
        _m.Secret2fa = new string(Enumerable.Range(0, 32).Select(_ => "ABCDEFGHIJKLMNOPQRSTUVWXYZ234567"[RandomNumberGenerator.GetInt32(32)]).ToArray());
        var courriel = Uri.EscapeDataString("Aldanix:" + _m.Courriel);
        // Builds an otpauth URI for a six-digit, 30-second TOTP. The account label is URL-escaped
        // because the email may contain characters such as "+".
        return new Debut2fa(_m.Secret2fa, $"otpauth://totp/{courriel}?secret={_m.Secret2fa}&issuer=LoL%20Esport&digits=6&period=30");
    });
    /// <summary>
    /// Eight codes of two four-digit groups, such as "1234-5678". That format fails VerifierCode,
    /// which wants six digits.
    /// </summary>
    private static IReadOnlyList<string> CodesSecours() => Enumerable.Range(0, 8).Select(_ => $"{RandomNumberGenerator.GetInt32(1000, 9999)}-{RandomNumberGenerator.GetInt32(1000, 9999)}").ToList();
    /// <summary>
    /// Only the format is checked: any six ASCII digits pass after trimming, whatever the secret.
    /// </summary>
    private static void VerifierCode(string code) { if (code.Trim().Length != 6 || !code.Trim().All(char.IsAsciiDigit)) throw Refus("code_invalide", "Code incorrect : six chiffres, tels qu'affichés par ton application.", 400, "code"); }

    public Task<IReadOnlyList<string>> Activer2faAsync(string code) => Faire(() =>
    {
        // Commencer2faAsync must come first. Desactiver2faAsync clears the secret, so enabling
        // again restarts from Commencer.
        if (_m.Secret2fa is null) throw Refus("pas_commence", "Recommence l'activation.", 409);
        VerifierCode(code);
        _m.DeuxFacteurs = true;
        return CodesSecours();
    });
    public Task<IReadOnlyList<string>> NouveauxCodesSecoursAsync(string code) => Faire(() => { VerifierCode(code); return CodesSecours(); });
    public Task Desactiver2faAsync(string code) => Faire(() => { VerifierCode(code); _m.DeuxFacteurs = false; _m.Secret2fa = null; });

    // ----------------------------------------------------------------
    // Notifications
    public Task<ReglagesNotifications> ReglagesNotificationsAsync() => Faire(() => _m.ReglagesNotifications);

    public Task<ReglagesNotifications> ModifierReglagesNotificationsAsync(ReglagesNotifications r) => Faire(() =>
    {
        // Empty strings are allowed, which lets the user clear the email or webhook. Non-empty
        // values are checked only loosely.
        if (r.Courriel.Length > 0 && !r.Courriel.Contains('@')) throw Refus("courriel", "Adresse courriel invalide.", 400, "courriel");
        if (r.Webhook.Length > 0 && !r.Webhook.StartsWith("https://discord.com/api/webhooks/")) throw Refus("webhook", "Seules les adresses https://discord.com/api/webhooks/… sont acceptées.", 400, "webhook");
        // The assignment expression returns the stored settings, so the caller gets back exactly
        // what was kept.
        return _m.ReglagesNotifications = r;
    });

    public Task EssaiNotificationAsync() => Faire(() => Missive("Test de notification", "Si tu lis ceci, tes notifications arrivent bien ici.", new LienApp("missives")));

    // ----------------------------------------------------------------
    // Protection
    public Task<EtatProtection> ProtectionAsync() => Faire(() => new EtatProtection(_m.ProtectionDepuis is not null, _m.ProtectionDepuis));
    public Task<EtatProtection> ChangerProtectionAsync(bool active, string? note = null, string? nouveauNom = null) => Faire(() =>
    {
        // The account name only changes when protection is turned on and a non-blank name is
        // given. Turning it off never renames.
        if (active && !string.IsNullOrWhiteSpace(nouveauNom))
        {
            if (!System.Text.RegularExpressions.Regex.IsMatch(nouveauNom, "^[a-z0-9_]{2,24}$"))
                throw Refus("nom_invalide", "2 à 24 caractères : lettres minuscules, chiffres et « _ ».", 400, "nouveauNom");
            _m.Moi.Nom = nouveauNom;
        }
        // Enabling again resets the start time to now rather than keeping the first activation.
        _m.ProtectionDepuis = active ? DateTimeOffset.UtcNow : null;
        _m.Moi.Protection = active;
        return new EtatProtection(active, _m.ProtectionDepuis);
    });

    // ----------------------------------------------------------------
    // Documents légaux
    public Task<IReadOnlyList<DocumentResume>> DocumentsAsync() => Faire<IReadOnlyList<DocumentResume>>(() =>
        Documents.Select(d => new DocumentResume(d.Id, d.Version, d.Nom, MondeSimule.Maintenant0.AddDays(-20), _m.DocumentsSignes.Contains(d.Id))).ToList());
    public Task<DocumentLegal> DocumentAsync(string doc) => Faire(() =>
    {
        var d = Documents.FirstOrDefault(x => x.Id == doc);
        // FirstOrDefault yields a default entry whose Id is null when nothing matches, which is
        // what this test catches.
        if (d.Id is null) throw Refus("introuvable", "Document introuvable.", 404);
        var corps = doc == "reglements"
            ? "<h2>1. L'esprit des Cups</h2><p>Les Cups du samedi sont des compétitions amicales. Le respect des autres joueurs passe avant la victoire.</p><h2>2. Les équipes</h2><p>Une équipe compte cinq joueurs principaux au plus, capitaine compris, et des remplaçants. Pendant une Cup, l'alignement est figé.</p><h2>3. Le jeu franc</h2><p>La pige est faite à l'aveugle. Toute entente entre équipes pour choisir son adversaire est interdite.</p><h2>4. Les sanctions</h2><p>Un comportement toxique peut mener au retrait de l'équipe de la Cup en cours.</p>"
            : "<h2>1. Ton compte</h2><p>Un compte par personne. Les comptes secondaires et les membres d'une même famille se déclarent dans tes paramètres.</p><h2>2. Tes données</h2><p>Ton prénom et ton nom restent confidentiels et ne sont jamais affichés.</p>";
        // Each change pairs the old wording with the new one. Only the rules document has any.
        var changements = doc == "reglements" ? new[] { new Changement("Une équipe compte six joueurs principaux au plus.", "Une équipe compte cinq joueurs principaux au plus, capitaine compris, et des remplaçants.") } : Array.Empty<Changement>();
        return new DocumentLegal(d.Id, d.Version, d.Nom, corps, changements);
    });
    /// <summary>
    /// Rejects a blank first or last name. The version is not checked and the signature is recorded
    /// against the document id alone.
    /// </summary>
    public Task SignerDocumentAsync(string doc, string version, string prenom, string nom) => Faire(() =>
    {
        if (string.IsNullOrWhiteSpace(prenom) || string.IsNullOrWhiteSpace(nom)) throw Refus("signature", "Signe avec ton prénom et ton nom.", 400, "prenom");
        _m.DocumentsSignes.Add(doc);
    });

    // ----------------------------------------------------------------
    // Mes comptes Riot
    private CompteRiotLie? ComptePrincipal()
    {
        var j = _m.Moi;
        // Only a verified account counts as the main one; an unverified Riot ID gives no main
        // account.
        if (!j.Verifie) return null;
        return new CompteRiotLie(1, j.Puuid, j.RiotId, j.Serveur, j.Niveau, j.Icone, _m.RangsDe(j), true, DateTimeOffset.UtcNow.AddMinutes(-4));
    }
    public Task<MesComptesRiot> MesComptesRiotAsync() => Faire(() => new MesComptesRiot(ComptePrincipal(), _m.Secondaires.ToList(), _m.LiaisonEnAttente));
    public Task<LiaisonEnAttente> DemarrerLiaisonRiotAsync(DemandeLiaisonRiot d) => Faire(() =>
    {
        if (string.IsNullOrWhiteSpace(d.RiotId) || !d.RiotId.Contains('#')) throw Refus("riot_id_invalide", "Ce Riot ID est incomplet (il faut Nom#TAG).", 400);
        // Case-insensitive, so "Name#TAG" and "name#tag" are the same account, whether it is the
        // main one or one of the secondaries.
        if (string.Equals(d.RiotId, _m.Moi.RiotId, StringComparison.OrdinalIgnoreCase) || _m.Secondaires.Any(s => string.Equals(s.RiotId, d.RiotId, StringComparison.OrdinalIgnoreCase))) throw Refus("deja_lie", "Ce compte Riot est déjà lié à ton profil.", 409);
        if (_m.Secondaires.Count >= 5) throw Refus("trop_de_comptes", "Tu as déjà 5 comptes secondaires.", 422);
        // -1 when the client reports no account, which excludes none of the 29 icons 0–28.
        var actuelle = _lol.Etat.Compte?.IconeId ?? -1;
        // Jamais la même icône que le compte en cours de connexion : c'est tout l'objet de la preuve.
        var icone = Enumerable.Range(0, 29).Where(i => i != actuelle).ElementAt(Random.Shared.Next(28));
        // Stores the link as the only pending one, replacing any earlier pending link.
        return _m.LiaisonEnAttente = new LiaisonEnAttente(0, d.RiotId, icone, d.Serveur, DateTimeOffset.UtcNow);
    });
}
