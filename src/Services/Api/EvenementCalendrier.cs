namespace garnevan.sydario.com.Services.Api;

/// <summary>Évènement de l’agenda : un match ou <c>Sorte</c> = <c>ironman</c> <c>Id</c>.</summary>
public sealed record EvenementCalendrier(
    string Sorte, string Titre, DateTimeOffset? Heure, string Cup,
    EquipeResume Equipe, long? Id, string Lien)
{
    /// <summary>
    /// Only an ironman event with an Id links to ironman/Id; otherwise Lien is used.
    /// </summary>
    public string Adresse => Sorte == "ironman" && Id is { } i ? $"ironman/{i}" : Lien;
}
