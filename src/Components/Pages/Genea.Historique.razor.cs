/*
 * Encrypts the current person's note before posting it, formats journal JSON entries as
 * relative-time lines, and fetches the history once, caching it in _historique.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.FileProviders;
using garnevan.sydario.com.Components.Grimoire;
using garnevan.sydario.com.Services;
using Microsoft.Extensions.DependencyInjection;

namespace garnevan.sydario.com.Components.Pages;

public partial class Genea
{
    bool _noteOuverte;
    async Task Noter()
    {
        // Nothing is sent, and no message shown, unless the note, person, vault key and salt all
        // exist.
        if (_note != null && Moi != null && Arbre.CleCoffre != null && Arbre.Salt != null)
        {
            var (in64, iv64) = await Security.SecretCoffre.ChiffrerAsync(_note, Arbre.CleCoffre, Arbre.Salt);
            var reponse = await PostLycka(Arbre.Slug, "note", new { cible = Moi.Id, in64, iv64 });
            Message(reponse != null ? T.Rien("Note enregistrée.") : T.MalRecu(), false);
        }
    }

    static string LigneJournal(JsonElement j)
    {
        // Missing or non-string properties become empty text, so the line still formats.
        string Lis(string nom)
            => j.TryGetProperty(nom, out var e) && e.ValueKind == JsonValueKind.String ? e.GetString() ?? "" : "";
        var action = Lis("action");
        var mine = Lis("mine");
        // A missing "ts" counts as the epoch. Example: 90 minutes ago gives TotalHours 1.5, so "il
        // y a 1 h".
        var d = DateTime.UtcNow - DateTime.UnixEpoch.AddSeconds(j.TryGetProperty("ts", out var t) ? t.GetInt64() : 0);
        var quand = d.TotalMinutes < 1 ? T.X("à l'instant")
            : d.TotalMinutes < 60 ? T.F("il y a {0} min", (int)d.TotalMinutes)
            : d.TotalHours < 24 ? T.F("il y a {0} h", (int)d.TotalHours)
            : T.F("il y a {0} j", (int)d.TotalDays);
        return $"{quand} · {mine} · {action}";
    }

    async Task ChargerHistorique()
    {
        // Even an empty list from a failed fetch is cached, so no retry happens.
        if (_historique != null)
        {
            return;
        }
        var s = await GetLycka($"genea/{Uri.EscapeDataString(Arbre.Slug!)}/historique");
        var els = s != null ? LitLycka(s) : null;
        // Clone keeps each element valid independently of its parsed document.
        _historique = els?.Select(e => e.Clone()).ToList() ?? [];
    }

}
