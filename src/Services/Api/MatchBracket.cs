namespace garnevan.sydario.com.Services.Api;

/// <summary>
/// Un cell du bracket (simple élimination). L'équipe A est celle du haut, B
/// celle du bas ; un cell « bye » fait passer directement son unique participant au tour suivant.
/// </summary>
public sealed record MatchBracket(int Round, int Idx, EquipeCup? A, EquipeCup? B, EquipeCup? Winner, bool Bye);
