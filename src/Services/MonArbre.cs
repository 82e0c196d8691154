using System.Text.Json;

namespace garnevan.sydario.com.Services;

/// <summary>Ma place dans l'arbre : mes choix, mes liens et ce que chacun partage.</summary>
public sealed record MonArbre(
    string Choix,
    IReadOnlyDictionary<string, string> Genres,
    IReadOnlyDictionary<string, string> Etiquettes,
    IReadOnlyDictionary<string, string> GenresRiot,
    IReadOnlyDictionary<string, string> PremierPas,
    IReadOnlyDictionary<string, string> Comment,
    IReadOnlyDictionary<string, JsonElement> Branches,
    IReadOnlyDictionary<string, string> Partages,
    MesArbre Mine);

/// <summary>Le coffre — son sel, son marqueur d'authentification et ses notes chiffrées, jamais un mot de passe.</summary>
public sealed record CoffreArbre(string Salt, string Check, IReadOnlyDictionary<string, string> Notes);
