/*
 * Shows one coaching order, chosen by the route's Id, and lets users act on it. ChargerAsync loads
 * the order from Api. Each action sends one Api call through Agir together with a message, then
 * passes the returned order to Mettre, so the page shows the server's latest state after every
 * step. Private fields hold form input between renders: the review, the transfer number, the
 * problem text and the refund confirmation.
 */
using Microsoft.AspNetCore.Components;
using garnevan.sydario.com.Services;
using garnevan.sydario.com.Services.Api;

namespace garnevan.sydario.com.Components.Pages;

/// <summary>Une commande de coaching, suivie et payée (/coaching/{Id}).</summary>
[Route("/coaching/{Id:long}")]
public partial class CommandeCoachingPage : Grimoire.PageGrimoire
{
    /// <summary>Identifiant de la commande.</summary>
    [Parameter] public long Id { get; set; }

    /// <summary>
    /// Null until the first load, and Mettre relies on that to spot the first call.
    /// </summary>
    private CommandeCoaching? _c;

    private int _etoiles;
    private string _texte = "";
    private bool _anonyme;
    private string _numero = "";
    private bool _confirmerRemboursement;
    private bool _probleme;
    private string _texteProbleme = "";

    protected override async Task ChargerAsync() => Mettre(await Api.CommandeCoachingAsync(Id));

    private void Mettre(CommandeCoaching c)
    {
        // On the first load only, an existing review fills the form. Later reloads keep whatever
        // the user has typed since then.
        bool premiere = _c is null;
        _c = c;
        if (premiere && c.Avis is not null)
        {
            (_etoiles, _texte, _anonyme) = (c.Avis.Etoiles, c.Avis.Texte, c.Avis.Anonyme);
        }
    }

    /// <summary>
    /// Any state not listed here is shown as its raw code instead of a translated label.
    /// </summary>
    private static string NomEtat(string etat) => etat switch
    {
        "ouvert" => T.X("En attente du paiement"),
        "envoye" => T.X("Virement envoyé, à confirmer par le coach"),
        "paye" => T.X("Payé"),
        "annule" => T.X("Annulé"),
        "rembourse" => T.X("Remboursé"),
        _ => etat,
    };

    /// <summary>Signale que la séance est donnée : l'élève peut confirmer (ou ignorer).</summary>
    private Task SeanceDonnee() => Agir(
        async () => Mettre(await Api.SeanceDonneeAsync(Id)),
        T.X("C'est noté : ton élève est averti et peut confirmer."));

    /// <summary>L'élève confirme la séance reçue : le versement est signalé.</summary>
    private Task ConfirmerSeance() => Agir(
        async () => Mettre(await Api.ConfirmerSeanceAsync(Id)),
        T.X("Merci ! Le paiement sera versé à ton coach."));

    /// <summary>L'élève signale un problème : le versement est suspendu et l'admin le regarde.</summary>
    private async Task SignalerProbleme()
    {
        // The problem form is closed and cleared only when Agir reports success, so the text is
        // kept if the call fails.
        if (await Agir(async () => Mettre(await Api.ProblemeSeanceAsync(Id, _texteProbleme.Trim())), T.X("Problème signalé : le versement est suspendu et un administrateur va regarder.")))
        {
            (_probleme, _texteProbleme) = (false, "");
        }
    }

    private Task Envoye() => Agir(
        async () => Mettre(await Api.InteracEnvoyeAsync(Id, _numero.Trim())),
        T.X("Virement noté : le coach va le confirmer."));

    private Task Recu(bool recu) => Agir(
        async () => Mettre(await Api.InteracRecuAsync(Id, recu)),
        recu ? T.X("Paiement confirmé.") : T.X("L'élève est averti que le virement n'est pas arrivé."));

    private Task Annuler() => Agir(
        async () => Mettre(await Api.AnnulerCommandeCoachingAsync(Id)), T.X("Commande annulée."));

    private async Task Rembourser()
    {
        // The refund confirmation closes before the call is made, so it stays closed even if the
        // call fails.
        _confirmerRemboursement = false;
        await Agir(
            async () => Mettre(await Api.RembourserCommandeCoachingAsync(Id)),
            T.X("Remboursement demandé à Stripe."));
    }

    private Task Aviser() => Agir(
        async () => Mettre(await Api.AvisCoachingAsync(Id, _etoiles, _texte.Trim(), _anonyme)),
        T.X("Merci pour ton avis."));

    /// <summary>
    /// Any value that is not a boolean counts as false.
    /// </summary>
    private Task Etiquette(ChangeEventArgs e) => Agir(
        async () => Mettre(await Api.EtiquetteCoachingAsync(Id, e.Value is bool b && b)), null);
}
