namespace garnevan.sydario.com.Services.Api;

// La messagerie chiffrée de bout en bout : le serveur ne garde que des clés publiques,
// des clés privées chiffrées par le mot de passe et des messages chiffrés.

/// <summary>Ma messagerie : mes clés, mes non-lus et qui peut m'écrire.</summary>
public sealed record MaMessagerie(
	IReadOnlyList<CleMessagerie> Cles,
	int NonLus,
	string? Qui,
	IReadOnlyList<string>? ChoixQui,
	int ToursMinimum);

/// <summary>Une de mes clés : la publique, et la privée chiffrée par mon mot de passe.</summary>
public sealed record CleMessagerie(
	string Cle,
	string ClePublique,
	string ClePriveeChiffree,
	string Sel,
	string Iv,
	int Tours,
	bool Active);

/// <summary>La clé publique d'un membre.</summary>
public sealed record ClePublique(string Cle, string Valeur);

public sealed record MembreMessagerie(long Id, string Nom, string? Affiche, string? Avatar, bool? Messagerie);

public sealed record ListeMembresMessagerie(IReadOnlyList<MembreMessagerie> Membres);

public sealed record ConversationMessagerie(MembreMessagerie Avec, DateTimeOffset? Dernier, int NonLus, bool Bloque);

public sealed record ListeConversations(IReadOnlyList<ConversationMessagerie> Conversations, int NonLus);

/// <summary>Un message chiffré pour son destinataire et pour son expéditeur.</summary>
public sealed record MessageChiffre(
	long Id,
	long De,
	long A,
	string Iv,
	string TexteChiffre,
	string CleExpediteur,
	string CleDestinataire,
	DateTimeOffset Le,
	DateTimeOffset? Lu);

/// <summary>Le fil avec un membre : sa clé, la mienne, et si je peux lui écrire.</summary>
public sealed record FilMessages(
	MembreMessagerie Avec,
	ClePublique? Cle,
	ClePublique? MaCle,
	bool Bloque,
	bool PeutEcrire,
	string? Raison,
	IReadOnlyList<MessageChiffre> Messages);

public sealed record NouveauxMessages(IReadOnlyList<MessageChiffre> Messages, int NonLus);
