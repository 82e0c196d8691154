namespace garnevan.sydario.com.Services.Api;

/// <summary>
/// Un forfait offert à un joueur. Porte la composition du forfait
/// (<paramref name="Devis"/>).
/// </summary>
public sealed record ForfaitCadeau(JoueurResume Joueur, bool DejaPremium, DevisForfait Devis);
