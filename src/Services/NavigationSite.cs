namespace garnevan.sydario.com.Services;

/// <summary>
/// Le plan du site : comment aller d'une page à l'autre.
/// Une page se contente de demander où aller ; l'aiguillage se fait ici.
/// </summary>
public class NavigationSite
{
    /// <summary>
    /// Subdomains also count as the site: EstLeSite accepts this host exactly or any name ending in
    /// "." plus this host.
    /// </summary>
    public const string Hote = "garnevan.sydario.com";
    public static readonly Uri Racine = new("https://" + Hote + "/");

    /// <summary>On ouvre la page demandée.</summary>
    public event Action<Uri, Uri?>? OuvertureDemandee;

    /// <summary>On demande à revenir à l'accueil (la racine, l'app principale).</summary>
    public event Action? RetourAccueilDemande;

    /// <summary>L'accueil vient d'être affiché.</summary>
    public event Action? AccueilAffiche;

    /// <summary>On demande sur quel écran on veut atterrir.</summary>
    public event Action<string>? EcranDemande;

    /// <summary>
    /// Le pont d'identité, branché depuis l'Hôte : il reçoit le chemin (avec sa requête)
    /// et rend l'adresse à ouvrir, ou null pour garder celle demandée.
    /// </summary>
    public Func<string, Task<Uri?>>? Pont { get; set; }

    /// <summary>Ouvre la page demandée.</summary>
    public void Ouvrir(string chemin = "/") => Ouvrir(new Uri(Racine, chemin));
    public void Ouvrir(Uri adresse)
    {
        _ = OuvrirAsync(adresse, null);
    }

    /// <summary>
    /// Ouvre une page du site en retenant l'adresse où revenir ensuite.
    /// </summary>
    public Task OuvrirPuisAsync(string vers, Uri? ensuite) =>
        OuvrirAsync(new Uri(Racine, vers), ensuite);

    /// <summary>
    /// Order matters: foreign addresses leave first, then the bridge may swap the address, and only
    /// then are subscribers told. The return address is passed along unchanged.
    /// </summary>
    async Task OuvrirAsync(Uri adresse, Uri? ensuite)
    {
        // Une adresse qui n'est pas la nôtre quitte l'application : on l'envoie au navigateur.
        if (!EstLeSite(adresse))
        {
            Launcher.Default.OpenAsync(adresse);
            return;
        }
        // Le pont ne passe que sur une page du site, et jamais sur l'API :
        // l'API n'est pas un endroit où on « arrive ».
        if (EstLeSite(adresse)
            && Pont is { } pont
            && !adresse.AbsolutePath.StartsWith("/api/", StringComparison.Ordinal))
        {
            // If the bridge fails, the failure is logged and the requested address still opens.
            try
            {
                // La requête voyage avec le chemin, pour que le pont retrouve la même page.
                var signe = await pont(adresse.PathAndQuery);
                // A null answer keeps the requested address.
                if (signe is not null) adresse = signe;
            }
            catch (Exception ex) { Journal.Noter(ex, "Pont de connexion au site"); }
        }
        // With no subscriber, nothing opens for a site page.
        OuvertureDemandee?.Invoke(adresse, ensuite);
    }

    /// <summary>Retour à l'accueil par les boutons de navigation de l'application.</summary>
    public void RevenirAccueil() => RetourAccueilDemande?.Invoke();

    /// <summary>
    /// Ouvre une page de connexion : le site reste dans l'application, les domaines intégrés
    /// (Discord, Stripe, Riot, Twitch, Google…) s'ouvrent dans le WebView, toute autre
    /// adresse part au navigateur.
    /// </summary>
    public void OuvrirConnexion(Uri adresse)
    {
        // Site pages go through Ouvrir so the bridge still applies. Integrated domains skip the
        // bridge and carry no return address.
        if (EstLeSite(adresse)) Ouvrir(adresse);
        else if (ResteDansLApplication(adresse)) OuvertureDemandee?.Invoke(adresse, null);
        else Launcher.Default.OpenAsync(adresse);
    }

    /// <summary>
    /// Both events fire synchronously in this order, so subscribers see the return home before the
    /// screen name.
    /// </summary>
    public void OuvrirEcran(string ecran)
    {
        RevenirAccueil();
        EcranDemande?.Invoke(ecran);
    }

    // Le tableau de bord signale qu'il est affiché.
    public void SignalerAccueil() => AccueilAffiche?.Invoke();

    public static bool EstLeSite(Uri adresse)
        => adresse.Scheme == Uri.UriSchemeHttps
           && (adresse.Host.Equals(Hote, StringComparison.OrdinalIgnoreCase)
               || adresse.Host.EndsWith("." + Hote, StringComparison.OrdinalIgnoreCase));

    /// <summary>
    /// Vrai pour le site et pour la liste fermée des domaines intégrés (connexions,
    /// paiements) : ceux-là s'ouvrent dans le WebView. Tout le reste est étranger.
    /// </summary>
    public static bool ResteDansLApplication(Uri adresse)
    {
        if (EstLeSite(adresse)) return true;
        // An integrated domain reached without HTTPS is treated as foreign.
        if (adresse.Scheme != Uri.UriSchemeHttps) return false;
        return DomainesIntegres.Any(d => adresse.Host.Equals(d, StringComparison.OrdinalIgnoreCase)
                                         || adresse.Host.EndsWith("." + d, StringComparison.OrdinalIgnoreCase));
    }

    // LISTE FERMÉE — rien d'autre ne s'ouvre dans le WebView : tout le reste reste étranger.
    private static readonly string[] DomainesIntegres =
        ["discord.com",
         "auth.riotgames.com", "authenticate.riotgames.com",
         "id.twitch.tv",
         "accounts.google.com",
         "facebook.com",
         "checkout.stripe.com", "verify.stripe.com", "stripe.com",
         "hooks.stripe.com",
         "social.sydario.com"];
}

/// <summary>
/// Pages Stripe reconnues. Seules les adresses sûres sont acceptées :
/// HTTPS, port par défaut, sans « userinfo ».
/// </summary>
public static class PagesStripe
{
    /// <summary>La page de paiement Stripe (Checkout hébergé).</summary>
    public static bool EstPaiement(Uri u)
        => Sure(u) && u.Host is "checkout.stripe.com" or "pay.stripe.com";

    /// <summary>L'onboarding de compte connecté.</summary>
    public static bool EstConnexion(Uri u)
        => Sure(u) && u.Host is "connect.stripe.com" or "dashboard.stripe.com";

    /// <summary>
    /// HTTPS, port par défaut, sans userinfo.
    /// </summary>
    private static bool Sure(Uri u) =>
        u.Scheme == Uri.UriSchemeHttps && u.IsDefaultPort && string.IsNullOrEmpty(u.UserInfo);
}
