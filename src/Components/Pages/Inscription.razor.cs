/*
 * Runs a three-step sign-up form. Suivant checks the fields of the current step and moves forward.
 * On the last step it sends one registration request, opens the session and goes to "serment". If
 * the request fails and ChampFautif names a field, the form jumps back to the step that holds that
 * field. DiscordTermine handles sign-in through Discord separately.
 */
using garnevan.sydario.com.Components.Grimoire;
using garnevan.sydario.com.Components.Layout;
using garnevan.sydario.com.Services;
using garnevan.sydario.com.Services.Api;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;

namespace garnevan.sydario.com.Components.Pages;

/// <summary>
/// L'inscription au registre, en trois feuillets (ton identité ; ton nom confidentiel :
/// prénom et nom servent aux règlements et aux factures, jamais affichés ; ta langue).
/// </summary>
[Route("/inscription")]
[Layout(typeof(LayoutSeuil))]
public partial class Inscription : PageGrimoire
{
    /// <summary>
    /// The length of this array sets the last step index, which is 2.
    /// </summary>
    static readonly string[] Feuillets = [T.N("Ton identité"), T.N("Ton nom confidentiel"), T.N("Ta langue")];

    int _feuillet;
    string _nom = "";
    string _courriel = "";
    string _motDePasse = "";
    string _prenom = "";
    string _nomFamille = "";
    string _langue = T.Langue;
    string _parrain = "";

    void Reculer()
    {
        Erreur = null;
        // On the first step, going back leaves the page: to "comptes" if the user is signed in,
        // otherwise to "seuil".
        if (_feuillet > 0) _feuillet--;
        else Nav.NavigateTo(Session.Connecte ? "comptes" : "seuil");
    }

    void Touche(KeyboardEventArgs e)
    {
        if (e.Key == "Escape") Reculer();
    }

    /// <summary>
    /// Maps a field name to its step, so "parrain" gives 2. Unknown names and null give 0.
    /// </summary>
    static int FeuilletDe(string? champ) => champ switch
    {
        "prenom" or "nom" => 1,
        "langue" or "parrain" => 2,
        _ => 0,
    };

    void DiscordTermine(StatutDiscord s)
    {
        var r = s.EnConnexion();
        // With two-factor sign-in, the session is not opened yet; the escaped challenge goes to
        // "seuil".
        if (r.DeuxFacteurs)
        {
            Nav.NavigateTo("seuil?defi=" + Uri.EscapeDataString(r.Defi ?? ""));
            return;
        }
        Session.Ouvrir(r);
        Nav.NavigateTo(s.NouveauCompte ? "carte-joueur" : "");
    }

    async Task Suivant()
    {
        Erreur = null;
        ChampFautif = null;

        // The checks run in order and only the first failure is reported: a name "a" with an empty
        // email flags only "nomUtilisateur".
        if (_feuillet == 0 && (_nom.Trim().Length < 2 || !_courriel.Contains('@') || _motDePasse.Length < 8))
        {
            (Erreur, ChampFautif) = _nom.Trim().Length < 2
                ? (T.X("Choisis un nom d'utilisateur."), "nomUtilisateur")
                : !_courriel.Contains('@')
                    ? (T.X("Écris une adresse courriel valide."), "courriel")
                    : (T.X("Le mot de passe doit contenir au moins 8 caractères."), "motDePasse");
            return;
        }
        if (_feuillet == 1 && (_prenom.Trim().Length == 0 || _nomFamille.Trim().Length == 0))
        {
            (Erreur, ChampFautif) = (T.X("Écris ton prénom et ton nom de famille."),
                _prenom.Trim().Length == 0 ? "prenom" : "nom");
            return;
        }

        // Steps 0 and 1 only move forward; only step 2 submits.
        if (_feuillet < Feuillets.Length - 1) { _feuillet++; return; }

        ReponseConnexion? resultat = null;
        // The user name is trimmed and lowercased, and a blank sponsor is sent as null.
        await Agir(async () => resultat = await Api.InscriptionAsync(new DemandeInscription(
            _nom.Trim().ToLowerInvariant(), _courriel.Trim(), _motDePasse, _prenom.Trim(), _nomFamille.Trim(),
            _langue, string.IsNullOrWhiteSpace(_parrain) ? null : _parrain.Trim(), Session.Appareil)));
        if (resultat is not null)
        {
            Session.Ouvrir(resultat);
            Nav.NavigateTo("serment");
        }
        else if (ChampFautif is not null) _feuillet = FeuilletDe(ChampFautif);
    }
}
