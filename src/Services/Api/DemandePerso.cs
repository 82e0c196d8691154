namespace garnevan.sydario.com.Services.Api;

/// <summary>
/// État simple des options de personnalisation pour le centre de jetons.
/// </summary>
/// <param name="Nom">Active la personnalisation du nom.</param>
/// <param name="Numero">Active la personnalisation du numéro.</param>
/// <param name="Message">Active la personnalisation du message au dos.</param>
public sealed record DemandePerso(bool Nom, bool Numero, bool Message);

/// <summary>
/// Image d'article utilisée par l'écran boutique.
/// </summary>
/// <param name="Cle">Clé de l'image.</param>
/// <param name="Libelle">Libellé de l'image.</param>
/// <param name="Url">URL publique de l'image.</param>
public sealed record ImageArticle(string Cle, string Libelle, string Url);

/// <summary>
/// Demande de commande d'un article boutique.
/// </summary>
/// <param name="Quantite">Quantité demandée.</param>
/// <param name="Taille">Taille sélectionnée.</param>
/// <param name="NomPersonnalise">Nom personnalisé optionnel.</param>
/// <param name="NumeroPersonnalise">Numéro personnalisé optionnel.</param>
/// <param name="MessagePersonnalise">Message personnalisé optionnel.</param>
/// <param name="Adresse">Adresse de livraison.</param>
public sealed record CommandeBoutique(
    int Quantite,
    string Taille,
    string NomPersonnalise,
    string NumeroPersonnalise,
    string MessagePersonnalise,
    string Adresse);

/// <summary>
/// Devis retourné par l'API boutique.
/// </summary>
/// <param name="Quantite">Quantité validée.</param>
/// <param name="Taille">Taille validée.</param>
/// <param name="Montant">Montant avant taxes.</param>
/// <param name="Taxes">Montant des taxes.</param>
/// <param name="Total">Montant total.</param>
/// <param name="Jetons">Jetons requis pour cette commande.</param>
/// <param name="SoldeJetons">Solde de jetons au moment du devis.</param>
public sealed record DevisBoutique(
    int Quantite,
    string Taille,
    Argent Montant,
    Argent Taxes,
    Argent Total,
    int Jetons,
    int SoldeJetons);

/// <summary>
/// Résultat de l'achat de jetons dans la boutique.
/// </summary>
/// <param name="Statut">Statut de l'opération.</param>
/// <param name="Message">Message retourné.</param>
/// <param name="SoldeJetons">Solde de jetons mis à jour.</param>
public sealed record AchatJetonsBoutique(string Statut, string Message, int SoldeJetons);
