using System;

namespace garnevan.sydario.com.Services.Api;

/// <summary>Un compte en attente de validation.</summary>
public sealed record JoueurEnAttente(JoueurResume Joueur, DateTimeOffset?CreeLe);
