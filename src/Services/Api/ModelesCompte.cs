/*
 * Declares sealed positional records with value equality and no behaviour of their own; the
 * nullable context set here marks which members may hold null.
 */
#nullable enable
#pragma warning disable CS1591 // Missing XML comment for publicly visible type or member

using System.Collections.Generic;
using System.Net.Http.Headers;
using System.Runtime.CompilerServices;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace garnevan.sydario.com.Services.Api
{
    /// <summary>
    /// Every parameter defaults to null, so a caller can name only the fields it sets, as in new
    /// ModificationMoi(Langue: x).
    /// </summary>
    public sealed record ModificationMoi(
        string? NomAffiche = null,
        string? Langue = null,
        string? RegionFiscale = null,
        string? Habite = null,
        string? Titre = null,
        bool? Aidant = null);

    /// <summary>
    /// No parameter has a default, so all three must be passed even when CoachMin or CoachMax is
    /// null.
    /// </summary>
    public sealed record DemandeRoles(
        IReadOnlyList<string> Roles,
        string? CoachMin,
        string? CoachMax);

    public sealed record Debut2fa(
        string? Secret,
        string? UriOtpauth);

    public sealed record ReglagesNotifications(
        string? Courriel,
        string? Webhook,
        bool Infolettre);

    public sealed record EtatProtection(
        bool Active,
        global::System.DateTimeOffset? Depuis);

    public sealed record DocumentResume(
        string? Doc,
        string? Version,
        string? Titre,
        global::System.DateTimeOffset? EnVigueurLe,
        bool Signe);

    public sealed record Changement(
        string? Avant,
        string? Apres);
}
