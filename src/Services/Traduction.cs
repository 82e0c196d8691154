using System.Collections.Concurrent;
using System.Diagnostics;
using System.Globalization;
using System.Reflection;
using System.Text.Json;

namespace garnevan.sydario.com.Services;

/// <summary>
/// Traduction des textes affichés. Le français est la langue canonique : en français, l'appel
/// rend le texte tel quel.
/// </summary>
/// <remarks><see cref="Langue"/> change la culture du process.</remarks>
public static class T
{
    public const string Francais = "fr";
    public const string Anglais = "en";

    /// <summary>Langue active, <see cref="Francais"/> par défaut ; valeur inconnue ramenée au français.</summary>
    public static string Langue
    {
        get => _langue;
        set
        {
            // Anything but exactly "en" (null, "EN", "es") becomes French.
            _langue = value == Anglais ? Anglais : Francais;
            var culture = Culture;
            // culture par défaut des nouveaux fils
            CultureInfo.DefaultThreadCurrentUICulture = culture;
            CultureInfo.DefaultThreadCurrentCulture = culture;
            // fil courant
            CultureInfo.CurrentUICulture = culture;
            // Threads already running, other than this one, keep their previous culture.
            CultureInfo.CurrentCulture = culture;
        }
    }

    /// <summary>La culture qui correspond à la langue active.</summary>
    public static CultureInfo Culture => CultureInfo.GetCultureInfo(EnAnglais ? "en-CA" : "fr-CA");

    public static bool EnAnglais => Langue == Anglais;

    /// <summary>Dictionnaire anglais passé aux scripts ; null en français.</summary>
    public static IReadOnlyDictionary<string, string>? PourScripts => EnAnglais ? _anglais.Value : null;

    /// <summary>Texte canonique français → langue active.</summary>
    public static string X(string francais)
    {
        // In French, or for empty text, the dictionary is never loaded.
        if (!EnAnglais || string.IsNullOrEmpty(francais))
            return francais;
        // A text with no English entry falls back to the French text.
        return _anglais.Value.TryGetValue(francais, out var anglais) ? anglais : francais;
    }

    /// <summary>Variante de <c>string.Format</c> : le gabarit est canonique français, la langue décide du traduit.</summary>
    public static string F(string francais, params object[] valeurs) => string.Format(X(francais), valeurs);

    public static string N(string francais) => francais;

    /// <summary>Branche lisible pour les fragments isolés.</summary>
    public static string Ou(string francais, string anglais) => EnAnglais ? anglais : francais;

    // Traductions/{langue}.json, embarquées comme ressources.
    private static Dictionary<string, string> Charger(string langue)
    {
        try
        {
            // A missing resource yields an empty dictionary, so every text stays French.
            using var flux = Assembly.GetExecutingAssembly().GetManifestResourceStream($"Aldanix.Traductions.{langue}.json");
            return flux is null ? [] : JsonSerializer.Deserialize<Dictionary<string, string>>(flux)
                ?? [];
        }
        catch (JsonException e)
        {
            Journal.Noter(e, "Traductions/" + langue + ".json illisible");
            return [];
        }
    }

    /// <summary>
    /// Loaded once, on the first English lookup. An exception other than JsonException is cached by
    /// Lazy and rethrown on every later lookup.
    /// </summary>
    private static readonly Lazy<Dictionary<string, string>> _anglais = new(() => Charger(Anglais));

    /// <summary>Textes déjà notés, pour la trace unique d'une exécution.</summary>
    private static readonly ConcurrentDictionary<string, byte> _manquantes = new();

    private static string _langue = Francais;

    /// <summary>Trace les textes sans anglais. DEBUG seulement.</summary>
    [Conditional("DEBUG")]
    private static void Manquante(string francais)
    {
        if (!_manquantes.TryAdd(francais, 0))
            return;
        try
        {
            // une ligne JSON par texte
            File.AppendAllText(Path.Combine(Parametres.DossierDonnees, "traductions-manquantes.txt"),
                JsonSerializer.Serialize(francais) + Environment.NewLine);
        }
        catch (IOException)
        {
            // dossier momentanément indisponible : on perd des lignes, pas le fil de l'application
        }
    }
}

/// <summary><see cref="T.X"/> écrit à la suite du texte : <c>"…".X()</c>.</summary>
public static class TexteTraduit
{
    public static string X(this string francais) => T.X(francais);
}
