// Stand-in du serveur BRIBERIX : la messagerie chiffrée de bout en bout (/messages, CoffreMessagerie) et
// le chat en ligne (/chat). Le serveur ne garde que ce que l'application a chiffré : les clés publiques,
// les clés privées chiffrées par la phrase du membre et les messages chiffrés ; il les relaie sans les lire.
using System.Text.Json.Nodes;
using garnevan.sydario.com.Services.Api;
using garnevan.sydario.com.Services.Messagerie;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Routing;

namespace ServeurBriberix;

public sealed partial class Compte
{
	/// <summary>Mes clés de messagerie, la dernière active.</summary>
	public List<CleMessagerie> Cles = [];
	/// <summary>Qui peut m'écrire : « tous », « connus » ou « personne ».</summary>
	public string QuiMEcrit = "tous";
	public HashSet<long> Bloques = [];
}

/// <summary>Un message chiffré gardé par le serveur, et de quel côté il est effacé.</summary>
public sealed record MessageGarde(MessageChiffre Message)
{
	public DateTimeOffset? Lu;
	public HashSet<long> EffacePour = [];
	public MessageChiffre Vu => Message with { Lu = Lu };
}

public sealed partial class Monde
{
	public const int ToursMinimum = ChiffreMessages.ToursParDefaut;
	/// <summary>La phrase de la clé semée du compte hibou_gris, pour lire ce qu'on lui écrit.</summary>
	public const string PhraseHibou = "hibou-des-bois";
	public readonly List<MessageGarde> MessagesPrives = [];
	/// <summary>Les messages signalés : le texte en clair que le membre a choisi de montrer.</summary>
	public readonly List<(long Message, long Par, string Texte, string Raison)> SignalementsMessages = [];
	public readonly List<(long Id, long Auteur, string Texte, DateTimeOffset Le, string Source)> Chat = [];

	void SemerMessages()
	{
		// Une clé faite comme l'application la fait, pour que le premier message ait un destinataire.
		var hibou = MembreNomme("hibou_gris")!;
		var cle = ChiffreMessages.CreerCle(PhraseHibou);
		hibou.Cles.Add(new CleMessagerie(ChiffreMessages.IdCle(cle.ClePublique), cle.ClePublique, cle.Copie.ClePriveeChiffree, cle.Copie.Sel, cle.Copie.Iv, cle.Copie.Tours, true));
		var maintenant = DateTimeOffset.UtcNow;
		Chat.Add((NouvelId(), MembreNomme("loup_blanc")!.Id, "Qui est partant pour une scrim ce soir ?", maintenant.AddMinutes(-40), "app"));
		Chat.Add((NouvelId(), hibou.Id, "Les Hiboux sont là, 20 h !", maintenant.AddMinutes(-35), "discord"));
		Chat.Add((NouvelId(), MembreNomme("chouette")!.Id, "Je diffuse la partie.", maintenant.AddMinutes(-30), "app"));
	}

	MembreMessagerie Correspondant(Compte c) => new(c.Id, c.NomUtilisateur, c.NomAffiche, null, c.Cles.Any(k => k.Active));

	static ClePublique? Active(Compte c) => c.Cles.FirstOrDefault(k => k.Active) is { } k ? new ClePublique(k.Cle, k.ClePublique) : null;

	IEnumerable<MessageGarde> Visibles(Compte moi) => MessagesPrives.Where(m => !m.EffacePour.Contains(moi.Id) && (m.Message.De == moi.Id || m.Message.A == moi.Id));

	int NonLus(Compte moi) => Visibles(moi).Count(m => m.Message.A == moi.Id && m.Lu is null && !moi.Bloques.Contains(m.Message.De));

	/// <summary>Pourquoi je ne peux pas écrire à ce membre ; null si je le peux.</summary>
	string? Empechement(Compte moi, Compte lui)
	{
		if (moi.Bloques.Contains(lui.Id)) return "Tu as bloqué ce membre : débloque-le pour lui écrire.";
		if (lui.Bloques.Contains(moi.Id)) return "Ce membre ne reçoit pas tes messages.";
		// Connus : même équipe, même organisation, ou qui lui ont déjà écrit.
		var connus = Equipes.Any(e => e.Membres.ContainsKey(moi.Id) && e.Membres.ContainsKey(lui.Id)) || OrganisationsDe(moi).Intersect(OrganisationsDe(lui)).Any()
			|| MessagesPrives.Any(m => m.Message.De == moi.Id && m.Message.A == lui.Id);
		if (lui.QuiMEcrit == "personne" || (lui.QuiMEcrit == "connus" && !connus)) return "Ce membre ne reçoit pas de messages de toi.";
		return null;
	}

	void RoutesMessages(RouteGroupBuilder g)
	{
		g.MapGet("messages/moi", (HttpContext h) =>
		{
			var moi = Qui(h);
			return new MaMessagerie(moi.Cles, NonLus(moi), moi.QuiMEcrit, ["tous", "connus", "personne"], ToursMinimum);
		});
		g.MapPost("messages/cle", (HttpContext h, JsonObject o) =>
		{
			var moi = Qui(h);
			var publique = (string?)o["clePublique"] ?? "";
			if (publique.Length == 0 || string.IsNullOrEmpty((string?)o["clePriveeChiffree"])) throw new Refus("cle_invalide", "La clé envoyée est incomplète.", 400);
			if (((int?)o["tours"] ?? 0) < ToursMinimum) throw new Refus("tours_insuffisants", $"La clé privée doit être chiffrée avec {ToursMinimum} tours au moins.", 400, "tours");
			var id = ChiffreMessages.IdCle(publique);
			moi.Cles = [.. moi.Cles.Where(k => k.Cle != id).Select(k => k with { Active = false }),
				new CleMessagerie(id, publique, (string)o["clePriveeChiffree"]!, (string?)o["sel"] ?? "", (string?)o["iv"] ?? "", (int)o["tours"]!, true)];
			return new { cle = id };
		});
		g.MapPut("messages/cle/phrase", (HttpContext h, JsonObject o) =>
		{
			var moi = Qui(h);
			var i = moi.Cles.FindIndex(k => k.Cle == (string?)o["cle"]);
			if (i < 0) throw new Refus("introuvable", "Cette clé n'est pas à toi.", 404);
			if (((int?)o["tours"] ?? 0) < ToursMinimum) throw new Refus("tours_insuffisants", $"La clé privée doit être chiffrée avec {ToursMinimum} tours au moins.", 400, "tours");
			moi.Cles[i] = moi.Cles[i] with { ClePriveeChiffree = (string?)o["clePriveeChiffree"] ?? "", Sel = (string?)o["sel"] ?? "", Iv = (string?)o["iv"] ?? "", Tours = (int)o["tours"]! };
			return Results.NoContent();
		});
		g.MapGet("messages/cles/{cle}", (HttpContext h, string cle) =>
		{
			Qui(h);
			var k = Membres.SelectMany(m => m.Cles).FirstOrDefault(k => k.Cle == cle) ?? throw new Refus("introuvable", "Clé inconnue.", 404);
			return new ClePublique(k.Cle, k.ClePublique);
		});
		g.MapPut("messages/reglages", (HttpContext h, JsonObject o) =>
		{
			var moi = Qui(h);
			var qui = (string?)o["qui"];
			if (qui is not ("tous" or "connus" or "personne")) throw new Refus("choix_invalide", "Choix inconnu.", 400, "qui");
			moi.QuiMEcrit = qui;
			return Results.NoContent();
		});
		g.MapGet("messages/membres", (HttpContext h, string? q) =>
		{
			var moi = Qui(h);
			var cherche = (q ?? "").Trim();
			return new ListeMembresMessagerie([.. Membres.Where(m => m != moi && cherche.Length > 0 && (m.NomUtilisateur.Contains(cherche, StringComparison.OrdinalIgnoreCase)
				|| m.NomAffiche.Contains(cherche, StringComparison.OrdinalIgnoreCase) || (m.RiotId?.Contains(cherche, StringComparison.OrdinalIgnoreCase) ?? false))).Take(20).Select(Correspondant)]);
		});
		g.MapGet("messages/conversations", (HttpContext h) =>
		{
			var moi = Qui(h);
			var conversations = Visibles(moi).GroupBy(m => m.Message.De == moi.Id ? m.Message.A : m.Message.De)
				.Select(c => new ConversationMessagerie(Correspondant(Membre(c.Key)), c.Max(m => m.Message.Le),
					c.Count(m => m.Message.A == moi.Id && m.Lu is null), moi.Bloques.Contains(c.Key)))
				.OrderByDescending(c => c.Dernier).ToList();
			return new ListeConversations(conversations, NonLus(moi));
		});
		g.MapGet("messages/avec/{membre:long}", (HttpContext h, long membre, long? avant, int? nombre, bool? marquerLu) =>
		{
			var moi = Qui(h);
			var lui = Membre(membre);
			var fil = Visibles(moi).Where(m => (m.Message.De == lui.Id || m.Message.A == lui.Id) && (avant is null || m.Message.Id < avant))
				.OrderByDescending(m => m.Message.Id).Take(Math.Clamp(nombre ?? 50, 1, 200)).Reverse().ToList();
			if (marquerLu ?? true)
				foreach (var m in fil.Where(m => m.Message.A == moi.Id && m.Lu is null)) m.Lu = DateTimeOffset.UtcNow;
			var raison = Active(lui) is null ? null : Empechement(moi, lui);
			return new FilMessages(Correspondant(lui), Active(lui), Active(moi), moi.Bloques.Contains(lui.Id), Active(lui) is not null && raison is null, raison,
				[.. fil.Select(m => m.Vu)]);
		});
		g.MapPost("messages/avec/{membre:long}", (HttpContext h, long membre, JsonObject o) =>
		{
			var moi = Qui(h);
			var lui = Membre(membre);
			if (lui == moi) throw new Refus("soi_meme", "Tu ne peux pas t'écrire à toi-même.");
			if (Empechement(moi, lui) is { } raison) throw new Refus("interdit", raison, 403);
			// Un message chiffré pour une autre clé que l'active ne pourrait plus être lu.
			if (Active(lui)?.Cle != (string?)o["cleDestinataire"] || Active(moi)?.Cle != (string?)o["cleExpediteur"])
				throw new Refus("cles_changees", "Les clés ont changé depuis l'ouverture de la conversation.", 409);
			var texte = (string?)o["texte"] ?? "";
			if (texte.Length == 0 || texte.Length > 12000) throw new Refus("texte_invalide", "Message vide ou trop long.", 400, "texte");
			var m = new MessageChiffre(NouvelId(), moi.Id, lui.Id, (string?)o["iv"] ?? "", texte, (string)o["cleExpediteur"]!, (string)o["cleDestinataire"]!, DateTimeOffset.UtcNow, null);
			MessagesPrives.Add(new MessageGarde(m));
			return new { id = m.Id };
		});
		g.MapGet("messages/nouveaux", (HttpContext h, long? apres) =>
		{
			var moi = Qui(h);
			return new NouveauxMessages([.. Visibles(moi).Where(m => m.Message.Id > (apres ?? 0)).OrderBy(m => m.Message.Id).Take(200).Select(m => m.Vu)], NonLus(moi));
		});
		g.MapPost("messages/avec/{membre:long}/lu", (HttpContext h, long membre) =>
		{
			var moi = Qui(h);
			foreach (var m in Visibles(moi).Where(m => m.Message.De == membre && m.Message.A == moi.Id && m.Lu is null)) m.Lu = DateTimeOffset.UtcNow;
			return Results.NoContent();
		});
		g.MapPut("messages/avec/{membre:long}/bloque", (HttpContext h, long membre, JsonObject o) =>
		{
			var moi = Qui(h);
			Membre(membre);
			if ((bool?)o["bloque"] ?? false) moi.Bloques.Add(membre); else moi.Bloques.Remove(membre);
			return Results.NoContent();
		});
		g.MapDelete("messages/avec/{membre:long}", (HttpContext h, long membre) =>
		{
			var moi = Qui(h);
			foreach (var m in Visibles(moi).Where(m => m.Message.De == membre || m.Message.A == membre).ToList()) m.EffacePour.Add(moi.Id);
			return Results.NoContent();
		});
		g.MapDelete("messages/{id:long}", (HttpContext h, long id) =>
		{
			var moi = Qui(h);
			(Visibles(moi).FirstOrDefault(m => m.Message.Id == id) ?? throw new Refus("introuvable", "Ce message n'existe plus.", 404)).EffacePour.Add(moi.Id);
			return Results.NoContent();
		});
		g.MapPost("messages/{id:long}/signaler", (HttpContext h, long id, JsonObject o) =>
		{
			var moi = Qui(h);
			var m = Visibles(moi).FirstOrDefault(m => m.Message.Id == id && m.Message.A == moi.Id) ?? throw new Refus("introuvable", "On ne signale qu'un message reçu.", 404);
			var texte = ((string?)o["texte"] ?? "").Trim();
			if (texte.Length == 0) throw new Refus("texte_requis", "Le texte du message est requis pour le signaler.", 400, "texte");
			SignalementsMessages.Add((m.Message.Id, moi.Id, texte, ((string?)o["raison"] ?? "").Trim()));
			return Results.NoContent();
		});

		g.MapGet("chat", (HttpContext h, long? depuis) =>
		{
			var moi = Qui(h);
			var lus = depuis is { } d ? Chat.Where(m => m.Id > d) : Chat.TakeLast(50);
			return new FilChat(new MoiChat(false), Presence().Connectes, [], [.. lus.Select(m => Membre(m.Auteur) is var c
				? new MessageChat(m.Id, c.NomAffiche, "/" + c.NomUtilisateur, m.Texte, m.Le, m.Auteur == moi.Id, false, m.Source) : null!)]);
		});
		g.MapPost("chat", (HttpContext h, JsonObject o) =>
		{
			var moi = Qui(h);
			var texte = ((string?)o["texte"] ?? "").Trim();
			if (texte.Length is 0 or > 500) throw new Refus("texte_invalide", "Un message fait de 1 à 500 caractères.", 400, "texte");
			Chat.Add((NouvelId(), moi.Id, texte, DateTimeOffset.UtcNow, "app"));
			return new { ok = true };
		});
	}
}
