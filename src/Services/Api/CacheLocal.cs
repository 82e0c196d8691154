// CacheLocal.cs – La copie locale des lectures.
//
// Une base SQLite sur disque, et devant elle une copie en mémoire : la
// mémoire d'abord, la base ensuite, le serveur sinon. Une panne de la base
// ne doit pas faire tomber l'écran : le cache se tait et l'application lit
// le serveur directement.
//
// Le garde-fou numéro un : un compte ne lit JAMAIS la copie d'un autre. La
// clef est donc le COMPTE avant toute chose, puis la route.
//
// `Cachable` dit quelles routes on a le droit de garder ; `ToujoursRelire`
// dit celles dont le contenu est l'adresse ou l'état de quelqu'un d'autre.
namespace garnevan.sydario.com.Services.Api;

using System.Collections.Concurrent;
using Microsoft.Data.Sqlite;

/// <summary>
/// La copie locale des lectures : une base SQLite par compte, et en avant-poste
/// une copie en mémoire.
/// </summary>
public static class CacheLocal
{
    /// <summary>
    /// The file is shared by every account; rows are kept apart by the account column, never by
    /// separate files.
    /// </summary>
    private static readonly string Fichier = Path.Combine(Parametres.DossierDonnees, "cache.db");

    private static bool _pret;

    /// <summary>Une panne du cache local ne doit ni tomber l'écran, ni revenir à chaque lecture : s'il ne sert plus, il se tait.</summary>
    private static bool _hs;
    private static readonly object Verrou = new();

    /// <summary>La mémoire d'abord, la base ensuite, le serveur sinon.</summary>
    private static readonly ConcurrentDictionary<(long, string), Copie> Memoire = new();

    /// <summary>
    /// Peut-on garder ce que cette route renvoie ? <b>Non</b> chaque fois qu'un
    /// compte y lit sa propre situation (carte, factures, paiements…) ou sert de
    /// point de passage (authentification, aide à l'équipe).
    /// </summary>
    public static bool Cachable(string route)
    {
        // Only the path before '?' decides: "moi/factures?page=2" is refused like "moi/factures",
        // while the stored key keeps the whole route, query included.
        var chemin = route.Split('?')[0];
        // Comparisons are ordinal, so case counts. Routes compared with == are refused only on
        // that exact path, so "flux/1" stays cachable. Under "equipes/", only notes and guarded
        // objectives are refused.
        return !(chemin.StartsWith("admin", StringComparison.Ordinal)
            || chemin.StartsWith("auth", StringComparison.Ordinal)
            || chemin.StartsWith("aide/session", StringComparison.Ordinal)
            || chemin == "flux"
            || chemin.StartsWith("moi/2fa", StringComparison.Ordinal)
            || chemin.StartsWith("paiements", StringComparison.Ordinal)
            || chemin.StartsWith("moi/factures", StringComparison.Ordinal)
            || chemin == "moi/donnees"
            || chemin.StartsWith("messages", StringComparison.Ordinal)
            || chemin.StartsWith("coach", StringComparison.Ordinal)
            || chemin.StartsWith("moi/coaching", StringComparison.Ordinal)
            || chemin == "moi/carte-joueur"
            || chemin == "cups/liste"
            || chemin == "appel"
            || chemin == "journal"
            || chemin == "chat"
            || chemin.StartsWith("try-outs", StringComparison.Ordinal)
            || chemin.StartsWith("objectifs-gardes", StringComparison.Ordinal)
            || chemin.StartsWith("notes-equipe", StringComparison.Ordinal)
            || chemin.StartsWith("recrutement", StringComparison.Ordinal)
            || chemin.StartsWith("demo/", StringComparison.Ordinal)
            || (chemin.StartsWith("equipes/", StringComparison.Ordinal)
                && (chemin.Contains("/notes/") || chemin.Contains("/objectifs-gardes"))));
    }

    /// <summary>
    /// Ces routes-là, on les relit <b>toujours</b> : leur contenu a l'air
    /// banal (un lien, une chaîne) mais c'est l'adresse ou l'état de
    /// <i>quelqu'un d'autre</i>.
    /// </summary>
    public static bool ToujoursRelire(string route)
    {
        // As in Cachable, the query string plays no part.
        var base_ = route.Split('?')[0];
        // "joueurs/" is matched only with a single slash: "joueurs/42" is always reread,
        // "joueurs/42/stats" is not.
        return base_ == "diffusions"
            || base_ == "moi/chaines"
            || base_ == "moi/matchs"
            || base_ == "moi/confidentialite"
            || (base_.StartsWith("joueurs/", StringComparison.Ordinal) && base_.Count(c => c == '/') == 1)
            || base_.EndsWith("/invitable", StringComparison.Ordinal);
    }

    private static SqliteConnection Ouvrir()
    {
        // A fresh connection per call; pooling reuses the underlying ones.
        var c = new SqliteConnection($"Data Source={Fichier};Cache=Shared;Pooling=True");
        c.Open();
        // Ouvrir is only called inside Essayer, under Verrou, so this one-time setup never runs
        // twice at once. It runs on the first successful open of the process.
        if (!_pret)
        {
            using var cmd = c.CreateCommand();
            cmd.CommandText = "PRAGMA journal_mode=WAL;\n"  // plusieurs lectrices sans verrou dur
                + "PRAGMA synchronous=NORMAL;\n"
                + "CREATE TABLE IF NOT EXISTS reponses (\n"
                + "    compte INTEGER NOT NULL, route TEXT NOT NULL, corps BLOB NOT NULL, etag TEXT, lu_le INTEGER NOT NULL,\n"
                + "    PRIMARY KEY (compte, route));";
            cmd.ExecuteNonQuery();
            _pret = true;
        }
        return c;
    }

    /// <summary>
    /// Silencieux, sauf à dire pourquoi une fois (<see cref="_hs"/>).
    /// </summary>
    private static T? Essayer<T>(Func<T> action, string contexte)
    {
        // Once set, nothing in this class clears _hs: for the rest of the run every call returns
        // default without touching the disk.
        if (_hs)
        {
            return default;
        }
        try
        {
            // Every database access, background writes from Ecrire included, goes through this
            // lock one at a time.
            lock (Verrou)
            {
                // Recreated each time, so a removed data folder does not put the cache out of
                // service.
                Directory.CreateDirectory(Parametres.DossierDonnees);
                return action();
            }
        }
        catch (Exception e)
        {
            // Any exception turns the cache off for good, so the journal gets one line, not one
            // per read.
            _hs = true;
            Journal.Noter(e, $"Cache local hors service ({contexte}) : l'application lit le serveur directement");
            return default;
        }
    }

    /// <summary>Ce qui est gardé d'une réponse : le corps, son etag et l'heure de lecture.</summary>
    public sealed record Copie(byte[] Corps, string? Etag, DateTimeOffset LuLe);

    public static Copie? Lire(long compte, string route)
    {
        // A memory hit is returned whatever its age; LuLe is there for the caller to judge.
        if (Memoire.TryGetValue((compte, route), out var depuis_la_memoire))
        {
            return depuis_la_memoire;
        }
        var t = Essayer(() =>
        {
            using var c = Ouvrir();
            using var cmd = c.CreateCommand();
            cmd.CommandText = "SELECT corps, etag, lu_le FROM reponses WHERE compte = $c AND route = $r";
            cmd.Parameters.AddWithValue("$c", compte);
            cmd.Parameters.AddWithValue("$r", route);
            using var lec = cmd.ExecuteReader();
            // lu_le is stored as Unix milliseconds, UTC.
            return lec.Read() ? new Copie((byte[])lec["corps"], lec.IsDBNull(1) ? null : lec.GetString(1), DateTimeOffset.FromUnixTimeMilliseconds(lec.GetInt64(2))) : null;
        }, "lecture");
        // A miss is not remembered: the next read asks the base again.
        if (t is not null) Memoire[(compte, route)] = t;
        return t;
    }

    public static void Ecrire(long compte, string route, byte[] corps, string? etag)
    {
        var nouvelle = new Copie(corps, etag, DateTimeOffset.UtcNow);
        // Memory is updated first and synchronously, so a Lire right after sees the new copy
        // before the disk write lands.
        Memoire[(compte, route)] = nouvelle;

        // The disk write is not awaited; a failure there only shows up through Essayer's journal
        // line.
        _ = Task.Run(() => Essayer(() =>
        {
            using var c = Ouvrir();
            using var cmd = c.CreateCommand();
            cmd.CommandText = "INSERT OR REPLACE INTO reponses (compte, route, corps, etag, lu_le) VALUES ($c, $r, $b, $e, $t)";
            cmd.Parameters.AddWithValue("$c", compte);
            cmd.Parameters.AddWithValue("$r", route);
            cmd.Parameters.AddWithValue("$b", corps);
            cmd.Parameters.AddWithValue("$e", (object?)etag ?? DBNull.Value);
            cmd.Parameters.AddWithValue("$t", nouvelle.LuLe.ToUnixTimeMilliseconds());
            return cmd.ExecuteNonQuery();
        }, "écriture"));
    }

    public static void ToutOublier()
    {
        // Memory is emptied first, so even with the base out of service this process stops serving
        // old copies.
        Memoire.Clear();
        Essayer(() =>
        {
            using var c = Ouvrir();
            using var cmd = c.CreateCommand();
            // TRUNCATE also empties the WAL file, so deleted bodies don't stay behind it.
            cmd.CommandText = "DELETE FROM reponses; PRAGMA wal_checkpoint(TRUNCATE);";
            return cmd.ExecuteNonQuery();
        }, "remise à neuf");
    }

    public static void Oublier(long compte)
    {
        // The keys are copied first so removal does not run during enumeration.
        foreach (var cle in Memoire.Keys.Where(k => k.Item1 == compte).ToList())
        {
            Memoire.TryRemove(cle, out _);
        }
        Essayer(() =>
        {
            using var c = Ouvrir();
            using var cmd = c.CreateCommand();
            cmd.CommandText = "DELETE FROM reponses WHERE compte = $c";
            cmd.Parameters.AddWithValue("$c", compte);
            return cmd.ExecuteNonQuery();
        }, "oubli");
    }
}
