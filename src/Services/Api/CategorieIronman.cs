namespace garnevan.sydario.com.Services.Api;

/// <summary>Une categorie ELO de l'edition Ironman (fenetre, places, prix).</summary>
public sealed record CategorieIronman(string Nom, string EloMin, string EloMax, int? Inscrits = null,
    int? PotSiCompletCents = null, int? PrixCents = null, int? Vagues = null, bool? BonusDebloque = null);

/// <summary>Conditions d'une Ironman : niveau et nombre de champions.</summary>
public sealed record ConditionsIronman(int Niveau, int Champions);
