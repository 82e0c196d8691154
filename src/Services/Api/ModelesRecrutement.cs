/*
 * Declares immutable records for recruitment data: one aggregate holding teams, players, a choice
 * and history, request shapes for a tryout or an action, and small result records.
 */
namespace garnevan.sydario.com.Services.Api;

public sealed record Recrutement(
    string Niveau,
    bool PeutCapitaine,
    IReadOnlyList<EquipeRecrutement> Equipes,
    IReadOnlyList<JoueurRecrutement> Joueurs,
    ChoixRecrutement Choix,
    IReadOnlyList<HistoriqueRecrutement> Historique);

public sealed record TryoutRecrutement(
    long Equipe,
    string Joueur,
    string Poste,
    string Format,
    IReadOnlyList<string> Objectifs);

/// <summary>
/// Poste defaults to null, so callers can leave it out.
/// </summary>
public sealed record ActionRecrutement(long Equipe, string Joueur, string? Poste = null);

public sealed record TryoutRecrutementFait(long TryOut);

public sealed record AjoutRecrutementFait(long Joueur, string Poste, bool PosteReduit);

/// <summary>
/// TryOut and Le are nullable, so an entry may have neither.
/// </summary>
public sealed record HistoriqueRecrutement(
    string Action,
    string Par,
    string Joueur,
    string Equipe,
    string Poste,
    long? TryOut,
    DateTimeOffset? Le);
