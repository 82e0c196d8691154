namespace garnevan.sydario.com.Services.Api;

/// <summary>Un commanditaire, avec son logo.</summary>
public sealed record Commanditaire(string Nom, string Logo);
