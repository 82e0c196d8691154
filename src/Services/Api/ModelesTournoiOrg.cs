/*
 * Immutable positional records that carry tournament data as plain values, with no behavior or
 * shared state of their own.
 */
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Json;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.Text.Json;
using System.Text.Json.Serialization;
using Microsoft.Maui.Networking;
using Microsoft.Win32;
using Microsoft.Maui.Storage;
using garnevan.sydario.com;

namespace garnevan.sydario.com.Services.Api;

/// <summary>
/// The two trailing parameters default to null, so callers may omit them; all other members must be
/// supplied in order.
/// </summary>
public sealed record GabaritsTournoi(
    IReadOnlyDictionary<string, RegleTournoi> Regles,
    IReadOnlyDictionary<string, InscriptionTournoi> Inscriptions,
    IReadOnlyList<int> Tailles,
    IReadOnlyDictionary<string, string> Types,
    IReadOnlyDictionary<string, string> Formats,
    IReadOnlyDictionary<string, string> Regions,
    IReadOnlyDictionary<string, string> Portees,
    IReadOnlyDictionary<string, string> Cameras,
    int DroitMax,
    int CoutCreation,
    IReadOnlyList<int>? TaillesEquipe = null,
    IReadOnlyDictionary<string, string>? Cartes = null);

/// <summary>
/// As a record it compares by value, so two instances with the same pair of flags are equal.
/// </summary>
public sealed record DroitsTournoi(bool Inscrire, bool Gerer);

/// <summary>
/// A, B and Gagnant stay as raw nullable JsonElement values, leaving their shape to the reader, and
/// every member after Sorte may be null.
/// </summary>
public sealed record MatchTournoiOrg(
    int Tour, int Idx, string Sorte,
    JsonElement? A, JsonElement? B, JsonElement? Gagnant,
    bool? Exempt, string? Heure, string? Code, string? Selection);
