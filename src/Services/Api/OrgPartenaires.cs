using System.Text.Json;

namespace garnevan.sydario.com.Services.Api;

/// <summary>Un lien : un joueur croisé en match, avec les chiffres bruts du lien.</summary>
public sealed record LienPartenaire(JoueurResume Joueur, string RiotId, bool Membre, int Parties, int Victoires,
    DateTimeOffset? Derniere);

/// <summary>
/// Les partenaires d'entraînement d'un joueur — avec qui il joue, et contre qui.
/// </summary>
public sealed record Partenaires(int PartiesLues, int PartiesDetaillees, IReadOnlyList<LienPartenaire> Avec,
    IReadOnlyList<LienPartenaire> Contre, int AutresHorsSite, string Note);

/// <summary>Un indice du moteur du boost — la clé, son poids, et le texte qu'il cite.</summary>
public sealed record IndiceBoost(string Cle, int Poids, string Texte, string RiotId);
