using System.Text.Json;
using System.Text.Json.Serialization;

namespace garnevan.sydario.com.Services.Api;

/// <summary>Une équipe en bref, telle que la listent les écrans.</summary>
public sealed record EquipeResume(
	long Id,
	string Slug,
	string Nom,
	string Tag,
	string? Logo,
	string Cup,
	int? Effectif = null,
	bool? Complete = null,
	bool Recrute = false,
	bool RecruteOuvert = false,
	OrganisationResume? Organisation = null);

/// <summary>Un membre d'équipe : son rôle (« main » ou remplaçant), s'il est capitaine ou invité, son poste.</summary>
public sealed record Membre(JoueurResume Joueur, string Role, bool Capitaine, bool Invite, string Poste);

/// <summary>Une chaîne en direct d'un joueur.</summary>
public sealed record Diffusion(
	string Url,
	string? Plateforme,
	string? Cle,
	string? Lecteur,
	bool? EnDirect,
	string? Titre,
	JoueurResume? Joueur,
	string? Jeu,
	int? Spectateurs,
	string? Vignette);

/// <summary>Un ordinateur d'où le compte s'est connecté ; Etat : « ok », « revoir » ou « refuse ».</summary>
public sealed record OrdinateurVu(string Nom, string Etat, DateTimeOffset? PremiereFois, DateTimeOffset? DerniereFois);

/// <summary>
/// Cet ordinateur sert-il à d'autres comptes ? La relation vient du serveur brute : la réponse
/// déjà donnée (une chaîne), ou les choix qu'il propose (<c>[{cle, texte}]</c>).
/// </summary>
public sealed record PartageOrdinateur(
	bool Partage,
	bool AConfirmer,
	int? AutresComptes,
	[property: JsonPropertyName("relation")] JsonElement? RelationBrute)
{
	[JsonIgnore]
	public string? Relation => RelationBrute is { ValueKind: JsonValueKind.String } r ? r.GetString() : null;

	public IReadOnlyList<(string cle, string? texte)> Relations() =>
		RelationBrute is { ValueKind: JsonValueKind.Array } choix
			? [.. choix.EnumerateArray().Select(c => (c.GetProperty("cle").GetString()!,
				c.TryGetProperty("texte", out var t) ? t.GetString() : null))]
			: [];
}

public sealed record ReponsePartage(string Relation, string? Note);

/// <summary>Un prix de coaching ; sans montant tant que le coach ne l'a pas fixé.</summary>
public sealed record PrixCoaching(int? Cents, string Devise)
{
	public override string ToString() => Cents is { } c ? (c / 100m).ToString("C", T.Culture) : "—";
}

/// <summary>Le nom qu'un membre montre au public.</summary>
public sealed record NomPublic(string Texte);

/// <summary>Où mène un lien : un écran de l'application, une fiche (slug, id), ou le site.</summary>
public sealed record LienApp(string? Ecran, string? Slug = null, string? Web = null, long? Id = null);

public sealed record LienInvitation(string Lien);

/// <summary>Lit « moi » tel que le serveur l'envoie : la place seule, ou rien.</summary>
public sealed class MaPlaceRacineConverter : JsonConverter<MaPlace>
{
	public override MaPlace? Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
	{
		if (reader.TokenType == JsonTokenType.String) return new MaPlace(reader.GetString()!);
		reader.Skip();
		return null;
	}

	public override void Write(Utf8JsonWriter writer, MaPlace value, JsonSerializerOptions options) =>
		writer.WriteStringValue(value.Place);
}
