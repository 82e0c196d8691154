namespace garnevan.sydario.com.Services.Api;

/// <summary>
/// Une facture — le retour du détail : <c>Pdf</c> l'adresse du rendu.
/// </summary>
public sealed record Facture(long Id, System.DateTimeOffset Le, string Description, Prix Total, string Pdf);
