using System;

namespace garnevan.sydario.com.Services.Api;

/// <summary>Une annonce, avec son identifiant facultatif.</summary>
public sealed record Annonce(string Sorte, string Texte, DateTimeOffset CreeLe, long?Id = null);
