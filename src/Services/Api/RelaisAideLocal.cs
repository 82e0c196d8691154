// RelaisAideLocal.cs – Relais de l'aide à distance sur le poste : les mêmes
// règles que le serveur, sans internet. Le membre envoie ses images et son
// masque, la visionneuse ses clics ; « c'est fini » d'un côté ferme la
// session pour les deux.
using System.Collections.Concurrent;

namespace garnevan.sydario.com.Services.Api;

/// <summary>Le relais des sessions d'aide ouvertes sur ce poste, sans serveur.</summary>
internal static class RelaisAideLocal
{
    /// <summary>Les sessions connues sur <b>ce poste</b>.</summary>
    private static readonly ConcurrentDictionary<string, Session> Sessions = new();

    /// <summary>
    /// Membre and Admin are changed under lock on the session itself.
    /// </summary>
    private sealed class Session
    {
        public CanalLocal? Membre;
        public CanalLocal? Admin;
        public DateTimeOffset ExpireLe;
        public string NomMembre = "le membre";
        public string NomAdmin = "Administrateur (démonstration)";
    }

    /// <summary>
    /// Un bout de canal sur <b>ce poste</b>. Ce qui est dit à l'un est reçu par
    /// l'autre <i>en dehors de l'appel qui le dit</i> : on bascule vers le pool
    /// de threads.
    /// </summary>
    private sealed class CanalLocal(Session s, bool administrateur)
    : ICanalAide, IAsyncDisposable
    {
        private int _fini;
        public event Action<byte[]>? ImageRecue;
        public event Action<string>? MasqueRecu;
        public event Action<double, double>? ClicRecu;
        public event Action<string>? Presence;
        public event Action? Depart;
        public event Action<string>? Fin;
        /// <summary>Ce bout est encore celui de la session, et n'est pas fini.</summary>
        private bool EnPlace => _fini == 0 && (administrateur ? s.Admin : s.Membre) == this;
        /// <summary>Le bout en face.</summary>
        private CanalLocal? Autre => administrateur ? s.Membre : s.Admin;
        /// <summary>
        /// The handler runs on the thread pool: the sender returns before the other side reacts,
        /// and two deliveries may run in either order.
        /// </summary>
        public void Recevoir(Action<CanalLocal> action) => _ = Task.Run(() => action(this));

        public void Annoncer(string nom)
        {
            Presence?.Invoke(nom);
        }

        public void Finir(string raison)
        {
            if (Interlocked.Exchange(ref _fini, 1) == 0)
            {
                Fin?.Invoke(raison);
            }
        }

        /// <summary>Le membre envoie ce qu'il voit.</summary>
        public Task EnvoyerImageAsync(byte[] jpeg)
        {
            // Only the member's current end sends images; a replaced or finished end sends
            // nothing.
            if (!administrateur && EnPlace)
            {
                Autre?.Recevoir(c => c.ImageRecue?.Invoke(jpeg));
            }
            return Task.CompletedTask;
        }

        public Task EnvoyerMasqueAsync(string raison)
        {
            if (!administrateur && EnPlace)
            {
                Autre?.Recevoir(c => c.MasqueRecu?.Invoke(raison));
            }
            return Task.CompletedTask;
        }

        /// <summary>Le clic que la visionneuse envoie est rejoué <b>sur ce poste</b>.</summary>
        public Task EnvoyerClicAsync(double x, double y)
        {
            // Only the viewer's clicks pass, clamped to [0, 1] as over the WebSocket.
            if (administrateur && EnPlace)
            {
                Autre?.Recevoir(c => c.ClicRecu?.Invoke(Math.Clamp(x, 0, 1), Math.Clamp(y, 0, 1)));
            }
            return Task.CompletedTask;
        }

        public Task TerminerAsync(string raison)
        {
            // Only the current end closes for both; a replaced end just finishes itself.
            if (EnPlace)
            {
                Autre?.Recevoir(c => c.Finir(raison));
                // The code is found by reference to the session. If the session is already
                // removed, the key is null and "" finds nothing. Fermer notifies both ends again,
                // but Finir lets only one Fin through per end.
                RelaisAideLocal.Fermer(Sessions.FirstOrDefault(p => p.Value == s).Key ?? "");
            }
            Finir(raison);
            return Task.CompletedTask;
        }

        public ValueTask DisposeAsync()
        {
            // The viewer leaving does not close the session: the member gets Depart and the place
            // is free for another viewer.
            if (administrateur)
            {
                // Prévenir le membre du départ de la visionneuse : sinon il
                // attendrait jusqu'à l'expiration de la session.
                lock (s)
                {
                    if (s.Admin == this)
                    {
                        s.Admin = null;
                        s.Membre?.Recevoir(c => c.Depart?.Invoke());
                    }
                }
            }
            else
            {
                // The member leaving closes the session for both.
                return new ValueTask(TerminerAsync("La session est terminée."));
            }

            Interlocked.Exchange(ref _fini, 1);
            return ValueTask.CompletedTask;
        }
    }

    /// <summary>
    /// A session already under this code is replaced without its ends being told.
    /// </summary>
    public static void Ouvrir(string code, DateTimeOffset expireLe)
        => Sessions[code] = new Session { ExpireLe = expireLe };

    /// <summary>« C'est fini » d'un côté ferme pour les deux : ici, il n'y a que ce poste à prévenir.</summary>
    public static void Fermer(string code)
    {
        if (Sessions.TryRemove(code, out var s))
        {
            s.Membre?.Recevoir(c => c.Finir("La session est terminée."));
            s.Admin?.Recevoir(c => c.Finir("La session est terminée."));
        }
    }

    public static ICanalAide Rejoindre(string code, bool administrateur, string nom)
    {
        // An expired session is refused here but stays in Sessions.
        if (!Sessions.TryGetValue(code, out var s) || s.ExpireLe <= DateTimeOffset.UtcNow)
        {
            throw new ApiErreur(404, "session_introuvable", "Ce code d'aide n'existe pas ou a expiré.");
        }
        lock (s)
        {
            // One member per session. A new viewer instead takes over and the previous one is told
            // to finish.
            if (!administrateur && s.Membre is not null)
            {
                throw new ApiErreur(409, "session_occupee", "Cette session d'aide est déjà ouverte.");
            }
            var canal = new CanalLocal(s, administrateur);
            if (administrateur)
            {
                s.Admin?.Recevoir(c => c.Finir("Visionneuse ouverte ailleurs."));
                s.Admin = canal;
            }
            else
            {
                s.Membre = canal;
                // The caller's name is kept only for the member; the viewer is always announced as
                // NomAdmin.
                s.NomMembre = nom;
            }
            if (s.Membre is not null && s.Admin is not null)
            {
                _ = Task.Run(async () =>
                {
                    // Gives the caller time to subscribe to Presence on the returned channel
                    // before the announcement arrives.
                    await Task.Delay(50);
                    lock (s)
                    {
                        // Nothing is announced if this end was replaced or one side left during
                        // the delay.
                        if (canal != (administrateur ? s.Admin : s.Membre) || s.Membre is null || s.Admin is null)
                        {
                            return;
                        }
                        s.Membre.Recevoir(c => c.Annoncer(s.NomAdmin));
                        s.Admin.Recevoir(c => c.Annoncer(s.NomMembre));
                    }
                });
            }
            return canal;
        }
    }
}
