using System.Collections.Generic;

namespace garnevan.sydario.com.Services.Api;

/// <summary>Bloc d'une ligne (Annee/Format/Carte/Type/Categorie) de la saison Ironman.</summary>
public sealed record SaisonIronman(int Annee, string Format, string Carte, string Type, string Categorie, IReadOnlyList<LigneSaisonIronman> Lignes);
