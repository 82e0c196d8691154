namespace garnevan.sydario.com.Components.Pages;

using Microsoft.AspNetCore.Components;
using garnevan.sydario.com.Services;

public partial class RecrutementPage : garnevan.sydario.com.Components.Grimoire.PageGrimoire
{
    private garnevan.sydario.com.Services.Api.Recrutement? _r;

    // Le formulaire d'ajout.
    private string _joueur = "";
    private string _poste = "main";
    private long _equipe;
    private string _format = "scrim";
    private string _objectifs = "";

    // Le filtre de la liste des joueurs.
    private string _filtre = "";

    // Nommer capitaine remplace le capitaine en place — c'est le seul geste du tableau
    // de bord qui a besoin d'une confirmation sèche.
    private bool _confirmerCapitaine;

protected override async Task ChargerAsync()
{
    // Un nom passé dans l'adresse (« joueur ») pré-remplit le formulaire « Recruter ».
    var demande = System.Web.HttpUtility.ParseQueryString(new Uri(Nav.Uri).Query)["joueur"];
    // A missing or empty parameter keeps the current name.
    if (!string.IsNullOrEmpty(demande))
        _joueur = demande;

    _r = await Api.RecrutementAsync();
}

// Sans le niveau complet, une équipe sans capitaine n'est pas permise. Le tableau de
// bord grise l'option plutôt que de laisser le recruteur faire le geste pour rien.
private bool Permise(garnevan.sydario.com.Services.Api.EquipeRecrutement e)
    => _r?.PeutCapitaine == true || !e.SansCapitaine;

private IEnumerable<garnevan.sydario.com.Services.Api.JoueurRecrutement> JoueursFiltres()
{
    var f = _filtre.Trim();
    // An empty filter keeps every player; before loading there is no list, so nothing is shown. A
    // null Affichage matches only through Nom.
    return _r?.Joueurs.Where(j => f.Length == 0
        || j.Nom.Contains(f, StringComparison.OrdinalIgnoreCase)
        || (j.Affichage ?? "").Contains(f, StringComparison.OrdinalIgnoreCase))
        ?? [];
}

// Un objectif par ligne.
private List<string> Objectifs()
    => _objectifs.Split('\n').Select(x => x.Trim()).Where(x => x.Length > 0).Distinct().ToList();

private async Task Relire()
    => _r = await Api.RecrutementAsync();

private async Task TryOut()
{
    garnevan.sydario.com.Services.Api.TryoutRecrutementFait? fait = null;
    // fait is only set inside the lambda, so reading it assumes Agir returns true only after that
    // call has completed.
    if (await Agir(async () => fait = await Api.TryoutRecrutementAsync(
        new garnevan.sydario.com.Services.Api.TryoutRecrutement(
            _equipe, _joueur.Trim(), _poste, _format, Objectifs()))))
        Nav.NavigateTo($"try-outs/{fait!.TryOut}");
}

private Task Ajouter()
    => Agir(async () =>
    {
        var fait = await Api.AjoutRecrutementAsync(
            new garnevan.sydario.com.Services.Api.ActionRecrutement(_equipe, _joueur.Trim(), _poste));
        Info = fait.PosteReduit
            ? T.F("{0} est dans l'équipe, comme remplaçant : sans Riot vérifié, ou l'équipe a déjà 5 principaux.", _joueur.Trim())
            : T.F("{0} est dans l'équipe ({1}).", _joueur.Trim(),
                garnevan.sydario.com.Services.Api.TexteRecrutement.Poste(fait.Poste));
        await Relire();
    });

private Task Capitaine()
    => Agir(async () =>
    {
        // The confirmation closes before the call, so even a failed nomination needs a fresh
        // confirmation next time.
        _confirmerCapitaine = false;
        await Api.CapitaineRecrutementAsync(
            new garnevan.sydario.com.Services.Api.ActionRecrutement(_equipe, _joueur.Trim(), null));
        await Relire();
    }, T.F("{0} est maintenant capitaine.", _joueur.Trim()));
}
