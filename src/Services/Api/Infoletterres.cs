/*
 * Immutable records that carry data: a newsletter with its ordered sections, a main account with
 * its linked accounts and two limits, and a user's friend lists with a maximum count.
 */
namespace garnevan.sydario.com.Services.Api;

public sealed record SectionInfolettre(string Titre, string Texte, string Url, string Bouton);

public sealed record Infolettre(
   string Slug,
   string Titre,
   string Libelle,
   string Intro,
   IReadOnlyList<SectionInfolettre> Sections,
   DateTimeOffset? PublieeLe);

/// <summary>
/// LieLe is nullable, so a linked account can be present without a link date.
/// </summary>
public sealed record CompteLie(JoueurResume Joueur, string Sorte, string Note, DateTimeOffset? LieLe);
public sealed record ComptesLies(JoueurResume Maitre, bool MoiMaitre, IReadOnlyList<CompteLie> Comptes, int MaxSecondaires, int MaxFamille);
/// <summary>
/// Amis holds the members as strings.
/// </summary>
public sealed record ListeAmis(long Id, string Nom, string Couleur, int Position, IReadOnlyList<string> Amis);
public sealed record MesListes(int Max, IReadOnlyList<ListeAmis> Listes);
