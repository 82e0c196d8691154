using System.Text;
using System.Text.RegularExpressions;

namespace garnevan.sydario.com.Services.Lcu;

/// <summary>Un appel au client, tel que le journal le garde (PUUID masqués).</summary>
/// <param name="Statut">Le code HTTP ; 0 quand le client n'a pas répondu.</param>
public sealed record AppelLcu(DateTime Heure, string Methode, string Route, string? Envoye,
        int Statut, bool Reussi, long DureeMs, string? Reponse, string? Erreur);

/// <summary>
/// Le journal des appels faits au client par l'application (pas ceux de la surveillance),
/// pour le diagnostic : les derniers seulement, PUUID masqués, code de tournoi tronqué.
/// Le mot de passe du client n'y entre jamais : il ne voyage que dans l'en-tête.
/// </summary>
public static class JournalLcu
{
    private const int Taille = 200;
    private static readonly List<AppelLcu> _appels = [];
    private static readonly Regex Puuid = new(@"[0-9a-fA-F]{8}(-[0-9a-fA-F]{4}){3}-[0-9a-fA-F]{12}");
    private static readonly Regex CodeTournoi = new(@"(tournaments/[^/]{4})[^/]*");

    public static event Action? Change;

    /// <summary>Les appels, du plus ancien au plus récent.</summary>
    public static IReadOnlyList<AppelLcu> Tous
    {
        get { lock (_appels) return [.. _appels]; }
    }

    public static void Vider()
    {
        lock (_appels) _appels.Clear();
        Change?.Invoke();
    }

    internal static void Noter(AppelLcu appel)
    {
        appel = appel with
        {
            Route = Masquer(CodeTournoi.Replace(appel.Route, "$1…"))!,
            Envoye = Masquer(appel.Envoye),
            Reponse = Masquer(appel.Reponse is { Length: > 1000 } r ? r[..1000] + "…" : appel.Reponse),
        };
        lock (_appels)
        {
            _appels.Add(appel);
            if (_appels.Count > Taille)
                _appels.RemoveAt(0);
        }
        Change?.Invoke();
    }

    private static string? Masquer(string? texte) =>
        texte is null ? null : Puuid.Replace(texte, m => m.Value[..8] + "-…");

    /// <summary>Le rapport à coller dans une conversation : l'en-tête, puis chaque appel.</summary>
    public static string Rapport(string entete)
    {
        var sb = new StringBuilder($"# {T.X("Diagnostic du client LoL")}\n\n{entete}\n\n## {T.X("Journal des appels")}\n\n");
        foreach (AppelLcu a in Tous)
        {
            sb.Append($"- {a.Heure:HH:mm:ss} `{a.Methode} {a.Route}` → {(a.Statut == 0 ? T.X("échec") : a.Statut.ToString())} · {a.DureeMs} ms\n");
            if (a.Envoye is not null)
                sb.Append($"  - ← `{a.Envoye}`\n");
            if ((a.Erreur ?? a.Reponse) is { Length: > 0 } r)
                sb.Append($"  - → `{r}`\n");
        }
        return sb.ToString();
    }
}
