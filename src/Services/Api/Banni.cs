using System;

namespace garnevan.sydario.com.Services.Api;

/// <summary>Un joueur banni, banni par qui, depuis quand.</summary>
public sealed record Banni(JoueurResume Joueur, JoueurResume Par, DateTimeOffset Le);
