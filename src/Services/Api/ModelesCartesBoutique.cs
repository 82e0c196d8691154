/*
 * Immutable records with value equality that carry card-deck statistics and shop catalogue data,
 * nested inside one another: a deck holds per-champion entries, and a shop holds two lists of
 * articles.
 */
using System.Text.Json.Serialization;

namespace garnevan.sydario.com.Services.Api;

public sealed record DeckCartes(JoueurResume Joueur, IReadOnlyList<long> Deck, string Source, IReadOnlyList<ChampionDeck> Champions);
public sealed record ChampionDeck(string Champion, long Carte, int Parties);
/// <summary>
/// A second set of games and wins is nested under Contre.
/// </summary>
public sealed record BilanCartes(int Parties, int Victoires, BilanContre Contre);
public sealed record BilanContre(int Parties, int Victoires);
public sealed record Boutique(bool PaiementEnLigne, IReadOnlyList<ArticleBoutique> Publique, IReadOnlyList<ArticleBoutique> Interne, string Maillot3d);
/// <summary>
/// Qr is optional and defaults to false when not supplied.
/// </summary>
public sealed record ArticleBoutique(long Id, string Nom, string Description, Argent Prix, Argent Envoi, string Portee, OrganisationBreve Organisation, IReadOnlyList<string> Tailles, DemandePerso Demande, IReadOnlyList<ImageArticle> Images, bool Qr = false);
