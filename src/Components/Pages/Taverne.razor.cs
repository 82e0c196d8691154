/*
 * Backs a page with three tabs: open player searches, a pool of substitutes, coaches and
 * streamers, and a summary of what people are looking for. ChargerAsync loads the searches, the
 * teams that are searching and the pool. When the "taverne" domain is flagged as coming soon, it
 * loads only the summary and switches to that tab. Every action runs through Agir with a success
 * message, and most of them reload the whole page when Agir reports success. The publish and offer
 * forms keep their state in fields, and Basculer toggles the checkbox sets.
 */
using garnevan.sydario.com.Components.Grimoire;
using garnevan.sydario.com.Services;
using garnevan.sydario.com.Services.Api;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;

namespace garnevan.sydario.com.Components.Pages;

public partial class Taverne : PageGrimoire
{
    private const int ParGroupe = 6;

    /// <summary>
    /// Set to null when loading fails, so an old summary is not shown next to the error.
    /// </summary>
    private ResumeRecherches? _resume;
    private bool _publier;

    /// <summary>
    /// An empty filter means no filter, and V turns it into null before the call.
    /// </summary>
    private string _filtrePoste = "";
    private string _filtreCup = "";
    private string _filtreDispo = "";
    private string _onglet = "recherches";
    private IReadOnlyList<Recherche> _recherches = [];
    private IReadOnlyList<EquipeQuiCherche> _equipesQuiCherchent = [];
    private IReadOnlyList<OffreBassin> _bassin = [];
    private string _sorte = "";
    private string _mode = "flex";
    /// <summary>
    /// This default is replaced by the player's main post in ChargerAsync, but only while it is
    /// still "mid".
    /// </summary>
    private string _monPoste = "mid";
    private string _quand = "maintenant";
    private string _note = "";
    private int _nb = 1;
    private readonly HashSet<string> _postes = [];
    /// <summary>
    /// The pool offer form starts with "sub" already ticked.
    /// </summary>
    private readonly HashSet<string> _sortesOffre = ["sub"];
    private readonly HashSet<string> _postesOffre = [];
    private string _noteOffre = "";

    private static IReadOnlyList<(string Cle, string Nom)> OngletsChoix =>
    [
        ("recherches", T.X("On cherche des joueurs")),
        ("bassin", T.X("Le bassin")),
        ("resume", T.X("Ce que les gens recherchent")),
    ];

    private async Task ChangerOnglet(string onglet)
    {
        _onglet = onglet;
        // The summary is loaded only when its tab is chosen, and it is fetched again on every
        // switch to it.
        if (onglet == "resume") await LireResume();
    }

    private Task AllerAuxRecherches() => ChangerOnglet("recherches");

    private async Task LireResume()
    {
        // On ApiErreur the message goes to Erreur and is not thrown.
        try { _resume = await Api.ResumeRecherchesAsync(V(_filtrePoste), V(_filtreCup), V(_filtreDispo)); }
        catch (ApiErreur e) { _resume = null; Erreur = e.Message; }
    }

    /// <summary>
    /// For example, V("") gives null and V("top") gives "top".
    /// </summary>
    private static string? V(string s) => s.Length == 0 ? null : s;

    /// <summary>
    /// Empty posts are dropped, so Poste "top" with no PosteAlt shows a single label. When R is
    /// null, the raw key is shown.
    /// </summary>
    private string PostesDe(JoueurQuiCherche j) =>
        string.Join(" · ", new[] { j.Poste, j.PosteAlt }.Where(p => !string.IsNullOrEmpty(p)).Select(p => R?.Poste(p) ?? p!));

    private string Besoin(string b) => b switch
    {
        "coach"    => T.X("un coach"),
        "streamer" => T.X("un streamer"),
        _ when b.StartsWith("sub_") => "un remplaçant " + (R?.Poste(b[4..]) ?? b[4..]),
        _          => b,
    };

    private Task InviterDansMonEquipe(string riotId, string nom)
    {
        var e = Moi?.EquipeActive;
        // The assignment sets Erreur and returns a task that is already complete, so no API call
        // is made.
        if (e is null) return Task.FromResult(Erreur = T.X("Il te faut une équipe active pour inviter un joueur."));
        return Agir(() => Api.InviterJoueurAsync(e.Id, riotId), T.F("Convocation envoyée à {0} pour {1}.", nom, e.Nom));
    }

    private Task Postuler(EquipeResume e) =>
        Agir(() => Api.DemanderARejoindreAsync(e.Id, ""), T.F("Ta demande est envoyée au capitaine de {0}.", e.Nom));

    private async Task Relever(Scrim s)
    {
        // After a scrim is reserved, only the summary is refreshed, not the whole page.
        if (await Agir(() => Api.ReserverScrimAsync(s.Id), T.F("Défi relevé : rendez-vous contre {0}.", s.Hote.Nom))) await LireResume();
    }

    /// <summary>
    /// The empty key stands for all sorts, and ChoisirSorte passes null to BassinAsync for it.
    /// </summary>
    private static (string Cle, string Nom)[] SortesBassin =>
    [
        ("", T.X("Tous")),
        ("sub", T.X("Remplaçants")),
        ("coach", T.X("Coachs")),
        ("streamer", T.X("Streamers")),
    ];

    private bool TaverneBientot => Api.DomaineBientot("taverne");

    private static IReadOnlyList<(string Cle, string Nom)> OngletsEnLigne =>
    [
        ("resume", T.X("Ce que les gens recherchent")),
    ];

    protected override async Task ChargerAsync()
    {
        if (TaverneBientot)
        {
            _onglet = "resume";
            await LireResume();
            return;
        }

        _recherches = await Api.RecherchesAsync();
        _equipesQuiCherchent = await Api.EquipesQuiCherchentAsync();
        _bassin = await Api.BassinAsync(_sorte.Length > 0 ? _sorte : null);
        // The player's sheet is read only for a signed-in user whose post is still the default. An
        // empty PosteMain keeps "mid".
        if (Moi is not null && _monPoste == "mid")
        {
            var f = await Api.FicheAsync();
            if (f.PosteMain.Length > 0) _monPoste = f.PosteMain;
        }
    }

    /// <summary>
    /// Every other value, "streamer" included, falls through to Streamer.
    /// </summary>
    private static string NomSorte(string sorte) => sorte switch
    {
        "sub"    => T.X("Remplaçant"),
        "coach"  => T.X("Coach"),
        _        => T.X("Streamer"),
    };

    /// <summary>
    /// A null or empty tier shows an ellipsis, and unknown keys are shown as they are.
    /// </summary>
    private static string Palier(string? cle) => cle switch
    {
        null or "" => "…",
        "IRON"     => T.X("Fer"),
        "BRONZE"   => T.X("Bronze"),
        "SILVER"   => T.X("Argent"),
        "GOLD"     => T.X("Or"),
        "PLATINUM" => T.X("Platine"),
        "EMERALD"  => T.X("Émeraude"),
        "DIAMOND"  => T.X("Diamant"),
        "MASTER"   => T.X("Maître+"),
        _          => cle,
    };

    private static void Basculer(HashSet<string> ensemble, string cle, ChangeEventArgs e)
    {
        // Only a boolean true adds the key; false or null removes it.
        if (e.Value is true) ensemble.Add(cle); else ensemble.Remove(cle);
    }

    private async Task ChoisirSorte(string sorte)
    {
        _sorte = sorte;
        // The list is assigned inside Agir, so a failed call is handled there.
        await Agir(async () => _bassin = await Api.BassinAsync(_sorte.Length > 0 ? _sorte : null));
    }

    // ---- Publication ----

    private async Task Publier()
    {
        // The form closes and the page reloads only on success, so on failure the entered values
        // stay.
        if (await Agir(() => Api.PublierRechercheAsync(new NouvelleRecherche(
            _mode, _nb, _monPoste, _postes.ToList(), _quand, null, null, _note)),
            T.X("Ton avis est cloué à la porte de la taverne.")))
        {
            _publier = false;
            await RechargerAsync();
        }
    }

    // ---- Actions ----

    private async Task Repondre(Recherche r, string poste)
    {
        if (await Agir(() => Api.RepondreRechercheAsync(r.Id, poste),
            T.F("{0} sait que tu viens jouer {1}.", r.Auteur.Nom, R?.Poste(poste))))
            await RechargerAsync();
    }

    private async Task Fermer(Recherche r)
    {
        if (await Agir(() => Api.FermerRechercheAsync(r.Id), T.X("Recherche fermée.")))
            await RechargerAsync();
    }

    private async Task Offrir()
    {
        if (await Agir(() => Api.OffrirAuBassinAsync(new NouvelleOffreBassin(_sortesOffre.ToList(), _postesOffre.ToList(), _noteOffre)),
            T.X("Te voilà dans le bassin de la semaine.")))
            await RechargerAsync();
    }

    private async Task Retirer()
    {
        if (await Agir(Api.RetirerDuBassinAsync, T.X("Tu n'es plus dans le bassin.")))
            await RechargerAsync();
    }

    private async Task Prendre(OffreBassin o, bool prendre)
    {
        // When prendre is true the player is reserved for the team, and when it is false they are
        // released. The message follows the same choice.
        if (await Agir(() => Api.PrendreDuBassinAsync(o.Id, prendre),
            prendre ? T.F("{0} est réservé à ton équipe cette semaine.", o.Joueur.Nom) : T.F("{0} est libéré.", o.Joueur.Nom)))
            await RechargerAsync();
    }
}
