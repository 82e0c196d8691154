/*
 * Immutable record of four required string lists, which CarteJoueur holds in its Choix field.
 */
namespace garnevan.sydario.com.Services.Api;

public sealed record ChoixCarteJoueur(
    IReadOnlyList<string> Serveurs,
    IReadOnlyList<string> Postes,
    IReadOnlyList<string> Rangs,
    IReadOnlyList<string> Langues);
