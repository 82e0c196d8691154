/*
 * Immutable records hold ticket state, a quote request and its quote lines; only MesBillets adds
 * logic, turning a loosely shaped JSON field into strings.
 */
using System.Text.Json;

namespace garnevan.sydario.com.Services.Api;

public sealed record MesBillets(
    IReadOnlyList<CupBillet> Cups,
    string Semaine,
    bool SemaineDeCompetition,
    bool EnRetard,
    int MaxParAchat,
    int SemainesRestantes,
    IReadOnlyList<BilletCup> Billets,
    JsonElement? Manque,
    IReadOnlyList<PrixJoueur> Prix,
    EquipeBillets Equipe,
    ReserveBillets Reserve,
    bool PaiementEnLigne,
    int Jetons)
{
    /// <summary>
    /// A null or non-array Manque gives an empty list; each array item becomes its string value, or
    /// an object's "message", "texte" or "nom" property in that order, else its raw JSON text, and
    /// blank results are dropped.
    /// </summary>
    public IReadOnlyList<string> Manques =>
        Manque is { ValueKind: JsonValueKind.Array } el
            ? [.. el.EnumerateArray().Select(x => x.ValueKind == JsonValueKind.String ? x.GetString()
                : x.ValueKind == JsonValueKind.Object && (x.TryGetProperty("message", out var m) || x.TryGetProperty("texte", out m) || x.TryGetProperty("nom", out m)) ? m.ToString() : x.ToString()).Where(s => !string.IsNullOrWhiteSpace(s)).Select(s => s!)]
            : [];
}

public sealed record DemandeDevis(string Cup, bool PourMoi, IReadOnlyList<long> Coequipiers, IReadOnlyList<string> Autres, string Etendue);

public sealed record LigneDevis(JoueurResume Joueur, string Nom, Prix Prix, string Semaine);
