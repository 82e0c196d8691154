/*
 * Card-game calls: player names pass through E before they go into joueurs/ routes. Recording a
 * quick game and reading a record both return a BilanCartes.
 */
using System.Net.Http;
using System.Text.Json;

namespace garnevan.sydario.com.Services.Api;

/* Cartes : catalogue, decks, parties notées et bilan. */
public sealed partial class ApiBriberixHttp
{
    /* ---------- Catalogue ---------- */

    public async Task<System.Text.Json.Nodes.JsonObject?> CatalogueCartesAsync() =>
        await Envoyer<System.Text.Json.Nodes.JsonObject>(HttpMethod.Get,
            "cartes/catalogue");


    /// <summary>Le deck d'un compte ; sans nom, le mien.</summary>
    public Task<DeckCartes> DeckCartesAsync(string? nom) =>
        Envoyer<DeckCartes>(HttpMethod.Get,
            nom == null ? "moi/deck-cartes" : "joueurs/" + E(nom) + "/deck-cartes");


    /// <summary>
    /// Posts the opponent, the result and the turn count together in one body, and returns the
    /// updated BilanCartes.
    /// </summary>
    public Task<BilanCartes> NoterPartieCartesAsync(string adversaire, bool gagne, int tours) =>
        Envoyer<BilanCartes>(HttpMethod.Post, "cartes/parties-rapides",
            new { adversaire, gagne, tours });

    /// <summary>
    /// Unlike DeckCartesAsync, a name is required here and there is no moi route.
    /// </summary>
    public Task<BilanCartes> BilanCartesAsync(string nom) =>
        Envoyer<BilanCartes>(HttpMethod.Get,
            "joueurs/" + E(nom) + "/cartes-bilan");
}
