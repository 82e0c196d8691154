namespace garnevan.sydario.com.Services.Api;

/// <summary>Résultat d'une remise à zéro : sauvegarde faite et nombre d'éléments effacés par sorte.</summary>
public sealed record RemiseAZero(string Sauvegarde, IReadOnlyDictionary<string, int> Efface);
