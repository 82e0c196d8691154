/*
 * Handles the Genea page's user actions: sorting people in your own list, batch changes on checked
 * rows, blacklist removal, sharing and wall settings, a stack of zoomed web views drawn through
 * JavaScript, and declaring several accounts as one person. Most actions pass an Arbre service
 * call to Agir. They run their follow-up, usually Relire, only when Agir returns true. Zoom views
 * are kept in _pile, and each change sets _zoomADessiner to flag a redraw. Same-person choices
 * live in _memeChoisis as "u<id>" for members and "r:<lowercased Riot name>" for others.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;
using garnevan.sydario.com.Components.Grimoire;
using garnevan.sydario.com.Services;
using garnevan.sydario.com.Services.Api;
using Microsoft.AspNetCore.Components;
using Microsoft.JSInterop;

namespace garnevan.sydario.com.Components.Pages
{
    public partial class Genea : PageGrimoire, IAsyncDisposable
    {
        // La liste elle-même, filtrée.
        private System.Collections.Generic.IEnumerable<ClasseArbre> ClassesFiltres(MonArbre m)
        {
            // Each filter that is empty lets every row through. Name is compared ignoring case by
            // culture, and Champs ignoring case by ordinal rules, while Kind must match exactly. A
            // null Pos or Roles fails its filter once that filter is set, and a null ClassedList
            // yields an empty sequence.
            return (m.Mine.ClassedList ?? System.Array.Empty<ClasseArbre>())
                .Where(c => _fq.Length == 0 || c.Name.Contains(_fq, System.StringComparison.CurrentCultureIgnoreCase))
                .Where(c => _fgenre.Length == 0 || c.Kind == _fgenre)
                .Where(c => _fposte.Length == 0 || c.Pos?.Contains(_fposte) == true)
                .Where(c => _frole.Length == 0 || c.Roles?.Contains(_frole) == true)
                .Where(c => _fchamp.Length == 0 || (c.Champs?.Any(x => x.Contains(_fchamp, System.StringComparison.OrdinalIgnoreCase)) == true));
        }

        // Une ligne : la note (ou l'effacement) part de VOTRE liste.
        private async Task ChangerClasse(ClasseArbre c, ChangeEventArgs e)
        {
            // A null selection becomes "", which clears the note rather than setting one.
            string g = e.Value?.ToString() ?? "";
            // Members are linked by id with the third argument false. Non-members are noted by
            // Riot name. A row with neither is left unchanged.
            if (c.Member && c.Id is { } id) await Relier(id, g, false);
            else if (c.Riot is { } r) await Connu(r, g);
        }

        private async Task Brouillon(long id, ChangeEventArgs e)
        {
            string? genre = e.Value?.ToString();
            // Unlike ChangerClasse, an empty selection here does nothing instead of clearing.
            if (!string.IsNullOrEmpty(genre)) await Relier(id, genre, true);
        }

        private async Task Lot(ChangeEventArgs e)
        {
            string? genre = e.Value?.ToString();
            // Nothing is sent without both a genre and at least one checked row.
            if (string.IsNullOrEmpty(genre) || _coches.Count == 0) return;
            int n = 0;
            // The count comes back through the lambda. It is shown, and the checks are cleared,
            // only on success, so a failed batch keeps the selection.
            if (await Agir(async () => n = await Arbre.LotAsync(_coches.ToArray(), genre)))
            {
                Info = $"{n} personne(s) : {NomGenre(genre)}.";
                _coches.Clear();
                await Relire();
            }
        }

        private void Cocher(long id, ChangeEventArgs e)
        {
            // Only a boolean true checks the row; false, null or any other value unchecks it.
            if (e.Value is bool b and true) _coches.Add(id);
            else _coches.Remove(id);
        }

        private async Task Connu(string riot, string genre)
        {
            JourArbre? jour = null;
            if (await Agir(async () =>
            {
                (string note, JourArbre j) = await Arbre.ConnuAsync(riot, genre);
                jour = j;
                Info = note.Length > 0 ? T.F("Noté : {0} (pour toi seul).", NomGenre(note)) : T.X("Note effacée.");
            }))
            {
                // Defi runs only after a successful call, with the day returned by ConnuAsync.
                Defi(jour);
                await Relire();
            }
        }

        private async Task Riot(string riot, ChangeEventArgs e)
        {
            string genre = e.Value?.ToString() ?? "";
            if (await Agir(async () => await Arbre.RiotAsync(riot, genre), T.X("Enregistré."))) await Relire();
        }

        private async Task Debannir(NoirArbre n)
        {
            if (await Agir(async () =>
            {
                // Removal is done by writing an empty genre, through the same two paths
                // ChangerClasse uses for members and Riot names.
                if (n.Member && n.Id is { } id) await Arbre.LierAsync(id, "", false);
                else if (n.Riot is { } r) await Arbre.ConnuAsync(r, "");
            }, T.X("Retiré de ta liste noire."))) await Relire();
        }

        private void DemanderDepuis()
        {
            // Only the prompt and the action are stored in _confirmer; nothing is sent until that
            // action is invoked.
            _confirmer = (T.F("Tu confirmes : tu joues à LoL depuis {0} ? Une fois confirmé, ce choix ne pourra plus jamais être changé.", _annee), async () =>
            {
                if (await Agir(async () => await Arbre.DepuisAsync(_annee), T.X("Confirmé : ce choix ne change plus."))) await Relire();
            });
        }

        private void ChoisirPartage(string mode)
        {
            Func<Task> appliquer = async () =>
            {
                if (await Agir(async () => await Arbre.PartageAsync(mode))) await Relire();
            };
            // The private mode is applied at once. Any other mode waits for confirmation, and
            // every mode other than "public" gets the linked-people prompt.
            if (mode == "prive")
            {
                _ = appliquer();
                return;
            }
            _confirmer = (mode == "public"
                ? T.X("Rendre ton Généa-LoL PUBLIC ? Tout le monde pourra voir ta toile (en entier pour les membres au forfait).")
                : T.X("Partager ton Généa-LoL avec les personnes reliées à toi ?"), appliquer);
        }

        private async Task BasculerBranche(string branche)
        {
            // Wall holds a comma-separated list of branches, and the click toggles one of them.
            // For example, with "a,b", toggling "b" sends ["a"], while toggling "c" sends
            // ["a","b","c"].
            System.Collections.Generic.List<string> actuelles = (_moi?.Mine.Wall ?? "").Split(',', StringSplitOptions.RemoveEmptyEntries).ToList();
            if (!actuelles.Remove(branche)) actuelles.Add(branche);
            string mur = "";
            if (await Agir(async () => mur = await Arbre.MurAsync(actuelles)))
            {
                // An empty string returned by the server means the wall no longer shows any
                // branch.
                Info = mur.Length > 0
                    ? T.X("Enregistré. Ajoute l'élément « Mon Généa-LoL » sur ton mur du site pour l'afficher.")
                    : T.X("Ton mur ne montre plus ton Généa-LoL.");
                await Relire();
            }
        }

        private async Task LienProfil()
        {
            await Agir(async () =>
            {
                (bool ajoute, string lien) = await Arbre.LienProfilAsync();
                Info = ajoute ? T.F("« Mon Généa-LoL » est dans tes liens : {0}", lien) : T.X("Ce lien est déjà dans ton profil.");
            });
        }

        private async Task OuvrirToile(string id)
        {
            string nom = Noeud(id)?.Name ?? T.X("Toile");
            JsonElement? v = null;
            // A zoom level is pushed only when the call succeeds and returns data. StateHasChanged
            // runs either way, so failures are also rendered.
            if (await Agir(async () => v = await Arbre.PersonneAsync(id)) && v is { } donnees)
            {
                _pile.Add(new ZoomEtat(nom, "personne", donnees));
                _zoomADessiner = true;
            }
            StateHasChanged();
        }

        // Interconnecter : on garde les comptes membres non anonymes de la vue affichée.
        private async Task Interconnecter()
        {
            // The list keeps only keys starting with 'u' that resolve to a known node that is not
            // anonymous.
            System.Collections.Generic.List<string> ids = _paquet!
                .Where(id => id.StartsWith('u') && Noeud(id) is { } n && !n.Anon).ToList();
            JsonElement? v = null;
            if (await Agir(async () => v = await Arbre.InterconnecterAsync(ids)) && v is { } j)
            {
                // The interconnection view replaces the whole stack instead of stacking on top of
                // it.
                _pile.Clear();
                _pile.Add(new ZoomEtat(T.X("Interconnexion"), "multi", j));
                _zoomADessiner = true;
            }
        }

        private async Task DessinerZoom(ZoomEtat z)
        {
            if (z.Sorte == "personne")
            {
                // Person data must contain target.id and ego, while path is optional. Only the ego
                // part is drawn, with the target and path highlighted.
                string? cible = z.Donnees.GetProperty("target").GetProperty("id").GetString();
                string?[] chemin = z.Donnees.TryGetProperty("path", out JsonElement p)
                    ? p.EnumerateArray().Select(x => x.GetProperty("id").GetString()).ToArray()
                    : Array.Empty<string>();
                await JS.InvokeVoidAsync("genea.mini", _hoteZoom, _net, z.Donnees.GetProperty("ego"),
                    new { Base, Cibles = new[] { cible }, Chemin = chemin });
            }
            else
            {
                // Other views pass the whole payload along with the optional root ids.
                string?[] racines = z.Donnees.TryGetProperty("roots", out JsonElement r)
                    ? r.EnumerateArray().Select(x => x.GetString()).ToArray()
                    : Array.Empty<string>();
                await JS.InvokeVoidAsync("genea.mini", _hoteZoom, _net, z.Donnees, new { Base, Racines = racines });
            }
        }

        private void RevenirZoom(int i)
        {
            // Keeps entries 0 through i. For example, with 4 entries and i = 1, two entries are
            // removed from index 2, leaving 2.
            _pile.RemoveRange(i + 1, _pile.Count - i - 1);
            _zoomADessiner = true;
        }

        private void FermerZoom()
        {
            _pile.Clear();
        }

        private static string Date(JsonElement e)
        {
            // The value is read as Unix milliseconds and shown as a local date. Anything that is
            // not a number is shown as a dash.
            if (e.ValueKind != JsonValueKind.Number) return "—";
            return DateTimeOffset.FromUnixTimeMilliseconds(e.GetInt64()).ToLocalTime().ToString("d MMMM yyyy");
        }

        private static string Statut(string s) => s switch
        {
            "parfait" => T.X("⭐ Lien parfait : vous dites la même chose"),
            "reciproque" => T.X("🤝 Réciproque (chacun à sa façon)"),
            "unsens" => T.X("➡ Dans un seul sens pour l'instant"),
            _ => T.X("Pas de lien direct"),
        };

        public async ValueTask DisposeAsync()
        {
            // A JSDisconnectedException means the browser circuit is already gone, so the JS-side
            // cleanup is skipped. The .NET disposal below still runs.
            if (_carte != null)
            {
                try
                {
                    await _carte.InvokeVoidAsync("detruire");
                    await _carte.DisposeAsync();
                }
                catch (JSDisconnectedException)
                {
                }
            }
            _net?.Dispose();
            Dispose();
        }

        private System.Collections.Generic.IEnumerable<(string Cle, string Nom)> CandidatsMeme(string personne)
        {
            // Seeding the set with personne excludes that key. Because Ajouter keeps the first
            // name seen, the sources are searched in this order: web nodes other than yourself,
            // your members, your sorted list, then people from your matches.
            System.Collections.Generic.HashSet<string> vus = new System.Collections.Generic.HashSet<string> { personne };
            System.Collections.Generic.List<(string Cle, string Nom)> tous = new System.Collections.Generic.List<(string Cle, string Nom)>();

            void Ajouter(string cle, string nom)
            {
                if (vus.Add(cle)) tous.Add((cle, nom));
            }

            foreach (NoeudArbre n in _toile?.Nodes ?? Array.Empty<NoeudArbre>())
            {
                if (n.Id.StartsWith('u') && !n.Me) Ajouter(n.Id, n.Name);
            }
            foreach (MembreArbre m in _moi?.Mine.Members ?? Array.Empty<MembreArbre>())
            {
                Ajouter($"u{m.Id}", m.Name);
            }
            foreach (ClasseArbre c in _moi?.Mine.ClassedList ?? Array.Empty<ClasseArbre>())
            {
                Ajouter(c.Cle, c.Name);
            }
            foreach (JoueurDeMesParties j in _moi?.Mine.MatchPeople ?? Array.Empty<JoueurDeMesParties>())
            {
                // Match players map to their member key when they have one, so they merge with the
                // same member found earlier.
                Ajouter(j.MemberId is { } mid ? $"u{mid}" : "r:" + j.Riot.ToLowerInvariant(), j.Riot);
            }
            string filtre = _filtreMeme.Trim();
            // Already chosen keys sort first, then names by ordinal order ignoring case, with at
            // most 40 results.
            return tous
                .Where(t => filtre.Length == 0 || t.Nom.Contains(filtre, StringComparison.CurrentCultureIgnoreCase))
                .OrderByDescending(t => _memeChoisis.Contains(t.Cle))
                .ThenBy(t => t.Nom, StringComparer.OrdinalIgnoreCase)
                .Take(40);
        }

        private void BasculerMeme(string cle)
        {
            if (!_memeChoisis.Remove(cle)) _memeChoisis.Add(cle);
        }

        private async Task OuvrirMemeCompte(long id)
        {
            // Reopening the same account does nothing, which keeps the choices already made.
            if (_memePour == id) return;
            _memePour = id;
            _filtreMeme = "";
            _memeChoisis.Clear();
            try
            {
                MemeCompte m = await Arbre.MemeCompteAsync(id);
                foreach (long x in m.Membres ?? System.Array.Empty<long>()) _memeChoisis.Add($"u{x}");
                foreach (string r in m.Riots ?? System.Array.Empty<string>()) _memeChoisis.Add("r:" + r.ToLowerInvariant());
            }
            catch (ApiErreur) { }
            StateHasChanged();
        }

        private async Task EnregistrerMemeCompte(long id)
        {
            // Member keys are turned back into ids, and keys whose suffix is not a number are
            // skipped.
            System.Collections.Generic.List<long> membres = _memeChoisis.Where(c => c.StartsWith('u') && long.TryParse(c.Substring(1), out _)).Select(c => long.Parse(c.Substring(1))).ToList();
            // Riot keys are mapped back to a displayed name when a candidate has that key.
            // Otherwise the lowercased text after "r:" is used.
            System.Collections.Generic.List<string> riots = _memeChoisis.Where(c => c.StartsWith("r:")).Select(c => CandidatsMeme("").FirstOrDefault(t => t.Cle == c).Nom ?? c.Substring(2)).ToList();
            await Agir(async () => await Arbre.DeclarerMemeCompteAsync(id, membres, riots), T.F("{0} compte(s) noté(s) comme la même personne.", membres.Count + riots.Count));
        }
    }
}
