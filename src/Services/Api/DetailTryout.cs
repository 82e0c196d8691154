using System.Text.Json.Serialization;

namespace garnevan.sydario.com.Services.Api;

/// <summary>Le détail d'un try-out (ou d'une revue).</summary>
public sealed record DetailTryout(
    [property: JsonPropertyName("id")]              long   Id,
    [property: JsonPropertyName("sorte")]           string Sorte,
    [property: JsonPropertyName("format")]          string Format,
    [property: JsonPropertyName("etat")]            string Etat,
    [property: JsonPropertyName("cree_le")]         DateTimeOffset? CreeLe,
    [property: JsonPropertyName("decide_le")]       DateTimeOffset? DecideLe,
    [property: JsonPropertyName("equipe")]          EquipeTryout Equipe,
    [property: JsonPropertyName("joueur")]          IdNom Joueur,
    [property: JsonPropertyName("par")]             string Par,
    [property: JsonPropertyName("objectifs")]       IReadOnlyList<string> Objectifs,
    [property: JsonPropertyName("objectifs_atteints")] IReadOnlyList<int> ObjectifsAtteints,
    [property: JsonPropertyName("compte")]          CompteAvis Compte,
    [property: JsonPropertyName("je_suis_evalue")]  bool JeSuisEvalue,
    [property: JsonPropertyName("peut_donner_avis")] bool PeutDonnerAvis,
    [property: JsonPropertyName("peut_decider")]    bool PeutDecider,
    [property: JsonPropertyName("mon_avis")]        MonAvisTryout MonAvis,
    [property: JsonPropertyName("avis")]            IReadOnlyList<AvisTryout> Avis,
    [property: JsonPropertyName("parties")]         IReadOnlyList<PartieTryout> Parties,
    [property: JsonPropertyName("suggestions")]     IReadOnlyList<PartieTryout> Suggestions,
    [property: JsonPropertyName("notes")]           IReadOnlyList<NoteEquipe> Notes,
    [property: JsonPropertyName("invitation_envoyee")] bool? InvitationEnvoyee = null)
{
    /// <summary>Vrai pour une revue.</summary>
    public bool Revue => Sorte == "revue";
}
