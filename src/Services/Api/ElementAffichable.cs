using System.Text.Json.Serialization;

namespace garnevan.sydario.com.Services.Api;

/// <summary>
/// Un objet de la liste d'affichage : cible du statut « A l'affiche ».
/// </summary>
public sealed record ElementAffiche(string Cle, string Sorte, string Titre, bool ALAffiche)
{
    /// <summary>
    /// Each property is set from its positional parameter, so deconstruction and with-expressions
    /// still work.
    /// </summary>
    public string Cle { get; init; } = Cle;
    public string Sorte { get; init; } = Sorte;
    public string Titre { get; init; } = Titre;
    public bool ALAffiche { get; init; } = ALAffiche;
}
