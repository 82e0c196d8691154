using System.Threading.Tasks;
using garnevan.sydario.com.Components.Grimoire;
using garnevan.sydario.com.Services;
using Api = garnevan.sydario.com.Services.Api;

namespace garnevan.sydario.com.Components.Pages;

public partial class Comptes : PageGrimoire
{
    protected override async Task ChargerAsync()
    {
        // Un ajout de compte laisse un message : on l'affiche une fois.
        if (Session.MessageAjout is { } a)
        {
            // Ok decides whether the stored message lands in Info or Erreur; clearing it straight
            // after keeps the next load from showing it again.
            if (a.Ok) Info = a.Message; else Erreur = a.Message;
            Session.MessageAjout = null;
        }
        // Les aperçus des comptes sont relus ; une erreur d'API est ignorée.
        try { await Session.LireApercusAsync(); } catch (Api.ApiErreur) { }
    }

    private async Task Passer(CompteGarde c)
    {
        // Navigation happens only when Agir returns true.
        if (await Agir(() => Session.ChangerDeCompteAsync(c), T.F("Tu es maintenant sur {0}.", c.Nom)))
            Nav.NavigateTo("", false, false);
    }

    private async Task Deconnecter()
    {
        // S'il restait un compte, il est déjà passé au premier plan : sinon, c'est le seuil.
        if (await Agir(() => Session.DeconnecterAsync()))
            Nav.NavigateTo(Session.Connecte ? "comptes" : "seuil", false, false);
    }
}
