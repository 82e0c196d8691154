/*
 * Immutable data records for organisations, their announcements, an announcement to submit and the
 * result of publishing one, plus a journal event serialized under fixed JSON field names.
 */
using System;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Net.Http;
using System.Net.Http.Json;
using System.Net.WebSockets;
using System.Text.Json;
using System.Text.Json.Serialization;
using garnevan.sydario.com.Services;
using Velopack;


namespace garnevan.sydario.com.Services.Api
{
    /// <summary>
    /// The JsonPropertyName attributes fix the serialized keys regardless of the C# property names,
    /// and Vers defaults to null when not passed.
    /// </summary>
    public sealed record EvenementJournal(
        [property: JsonPropertyName("quoi")] string Quoi,
        [property: JsonPropertyName("ou")] string Ou,
        [property: JsonPropertyName("vers")] string? Vers = null);

    public sealed record OrganisationAnnonce(string Slug, string Nom, string Tag, string Logo)
    {
        /// <summary>
        /// Computed from Logo on every access, so it is not stored and takes no part in the
        /// record's equality.
        /// </summary>
        public string LogoUrl => TexteAffiche.Adresse(Logo);
    }

    public sealed record AnnonceAccueil(long Id, string Titre, string Message, string Lien,
        DateTimeOffset? Le, OrganisationAnnonce? Organisation = null);

    /// <summary>
    /// Max is kept beside Annonces and is not checked against the list's count here.
    /// </summary>
    public sealed record OrganisationAnnonces(long Id, string Slug, string Nom, long? ALAccueil,
        IReadOnlyList<AnnonceAccueil> Annonces, int Max);

    public sealed record NouvelleAnnonceAccueil(string Titre, string Message, string Lien, string Garder);

    public sealed record AnnoncePubliee(long Id, long? ALAccueil);
}
