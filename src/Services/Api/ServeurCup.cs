/*
 * Records for cup tickets and per-player, per-cup prices, with a raw JSON closure value reduced to
 * a closed flag and reason.
 */
using System.Collections.Generic;
using System.Text.Json;

namespace garnevan.sydario.com.Services.Api;

public sealed record BilletCup(string Cup, int Nombre, string Nom, string Description);

public sealed record PrixCup(
    Prix Prix, Prix Taxes,
    int? Hausse, bool? DejaUnBillet,
    JsonElement? Ferme = null, int? PointsRang = null, double? FacteurRang = null)
{
    // `ferme` peut être absent, `false`/`null` ou porter une valeur indiquant la Cup fermée.
    // On le normalise ici.
    public bool EstFerme => Ferme is { ValueKind: not (JsonValueKind.False or JsonValueKind.Null or JsonValueKind.Undefined) };

    public string? RaisonFermeture
    {
        get
        {
            // A JSON string is the reason itself; other closing values such as true give "Fermée",
            // while false, null or absent give null.
            if (Ferme is { ValueKind: JsonValueKind.String } s) return s.GetString();
            return EstFerme ? "Fermée" : null;
        }
    }
}

public sealed record PrixJoueur(
    JoueurResume Joueur, bool Moi, string? Role,
    IReadOnlyDictionary<string, PrixCup> ParCup);
