// Stand-in du serveur BRIBERIX : les comptes liés (/sceaux, onglet « Comptes liés », et /comptes qui déclare un smurf).
// Le compte maître lie un autre compte connecté sur ce poste (son jeton le prouve) comme compte secondaire ou membre de
// sa famille, délie (le lien défait reste dans l'historique), ou crée un compte secondaire que confirme le code
// envoyé à son courriel : ici, le code s'écrit sur la sortie, comme le lien du mot de passe oublié.
using System.Security.Cryptography;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using garnevan.sydario.com.Services.Api;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Routing;

namespace ServeurBriberix;

public sealed partial class Compte
{
	/// <summary>Le compte maître auquel ce compte est lié, et le lien : « secondaire » ou « famille », la note, la date.</summary>
	public long? Maitre;
	public string SorteLien = "", NoteLien = "";
	public DateTimeOffset? LieLe;
}

/// <summary>Un lien défait : il reste dans l'historique.</summary>
public sealed record LienDefait(long Maitre, long Compte, string Sorte, DateTimeOffset? LieLe, DateTimeOffset DelieLe);

/// <summary>Un compte secondaire demandé, qui attend le code envoyé à son courriel (15 minutes).</summary>
public sealed record SecondaireEnAttente(string NomUtilisateur, string Courriel, string Code, DateTimeOffset ExpireLe);

public sealed partial class Monde
{
	const int MaxSecondaires = 4, MaxFamille = 6;
	public readonly List<LienDefait> LiensDefaits = [];
	/// <summary>Par compte maître, le compte secondaire qui attend son code.</summary>
	public readonly Dictionary<long, SecondaireEnAttente> SecondairesEnAttente = [];

	/// <summary>Le groupe du compte : son maître (ou lui-même) et les comptes liés au maître.</summary>
	ComptesLies ComptesLiesDe(Compte c)
	{
		var maitre = c.Maitre is { } m ? Membre(m) : c;
		return new ComptesLies(Resume(maitre), maitre == c, [.. Membres.Where(x => x.Maitre == maitre.Id).OrderBy(x => x.LieLe)
			.Select(x => new CompteLie(Resume(x), x.SorteLien, x.NoteLien, x.LieLe))], MaxSecondaires, MaxFamille);
	}

	/// <summary>L'appelant, s'il peut lier un compte de cette sorte : un compte maître (ou seul), sous sa limite.</summary>
	Compte MaitreQuiLie(HttpContext h, string sorte)
	{
		var moi = Qui(h);
		if (moi.Maitre is { } m) throw new Refus("pas_maitre", $"Seul le compte maître ({Membre(m).NomAffiche}) lie d'autres comptes.", 403);
		var (max, quoi) = sorte == "famille" ? (MaxFamille, "membres de la famille") : (MaxSecondaires, "comptes secondaires");
		if (Membres.Count(x => x.Maitre == moi.Id && x.SorteLien == sorte) >= max) throw new Refus("limite", $"Au plus {max} {quoi}.", 422);
		return moi;
	}

	void RoutesComptesLies(RouteGroupBuilder g)
	{
		g.MapGet("moi/comptes-lies", (HttpContext h) => ComptesLiesDe(Qui(h)));
		g.MapPost("moi/comptes-lies", (HttpContext h, JsonObject o) =>
		{
			var sorte = (string?)o["sorte"] ?? "secondaire";
			if (sorte is not ("secondaire" or "famille")) throw new Refus("sorte_invalide", "Un compte secondaire ou un membre de la famille.", 400, "sorte");
			var note = ((string?)o["note"] ?? "").Trim();
			if (sorte == "famille" && note.Length < 2) throw new Refus("note_requise", "Dis qui est cette personne.", 400, "note");
			var moi = MaitreQuiLie(h, sorte);
			if (!Sessions.TryGetValue((string?)o["jetonAutre"] ?? "", out var s) || s.ExpireLe < DateTimeOffset.UtcNow)
				throw new Refus("jeton_invalide", "L'autre compte n'est plus connecté sur ce poste : reconnecte-le dans Mes comptes.", 400, "jetonAutre");
			var autre = Membre(s.Compte);
			if (autre == moi) throw new Refus("soi_meme", "C'est ton propre compte.", 400, "jetonAutre");
			if (autre.Maitre is not null || Membres.Any(x => x.Maitre == autre.Id)) throw new Refus("deja_lie", $"{autre.NomAffiche} est déjà lié à d'autres comptes.", 409, "jetonAutre");
			(autre.Maitre, autre.SorteLien, autre.NoteLien, autre.LieLe) = (moi.Id, sorte, note, DateTimeOffset.UtcNow);
			return ComptesLiesDe(moi);
		});
		g.MapDelete("moi/comptes-lies/{id:long}", (HttpContext h, long id) =>
		{
			// Le maître délie un de ses comptes ; un compte lié se délie lui-même.
			var moi = Qui(h);
			var lie = Membres.FirstOrDefault(x => x.Id == id && x.Maitre is { } m && (m == moi.Id || x == moi)) ?? throw new Refus("introuvable", "Lien introuvable.", 404);
			LiensDefaits.Add(new LienDefait(lie.Maitre!.Value, lie.Id, lie.SorteLien, lie.LieLe, DateTimeOffset.UtcNow));
			(lie.Maitre, lie.SorteLien, lie.NoteLien, lie.LieLe) = (null, "", "", null);
			return ComptesLiesDe(moi);
		});
		g.MapPost("moi/comptes-secondaires", (HttpContext h, JsonObject o) =>
		{
			var moi = MaitreQuiLie(h, "secondaire");
			var nom = ((string?)o["nomUtilisateur"] ?? "").Trim().ToLowerInvariant();
			var courriel = ((string?)o["courriel"] ?? "").Trim();
			if (!Regex.IsMatch(nom, "^[a-z0-9_]{2,24}$"))
				throw new Refus("nom_invalide", "Nom d'utilisateur invalide : 2 à 24 caractères, lettres minuscules, chiffres et « _ » seulement.", 400, "nomUtilisateur");
			if (!Regex.IsMatch(courriel, @"^[^@\s]+@[^@\s]+\.[^@\s]+$")) throw new Refus("courriel_invalide", "Adresse courriel invalide.", 400, "courriel");
			if (string.Equals(courriel, moi.Courriel, StringComparison.OrdinalIgnoreCase)) throw new Refus("meme_courriel", "Le compte secondaire a son propre courriel, différent du tien.", 400, "courriel");
			Libres(nom, courriel);
			var code = RandomNumberGenerator.GetInt32(1_000_000).ToString("000000");
			SecondairesEnAttente[moi.Id] = new SecondaireEnAttente(nom, courriel, code, DateTimeOffset.UtcNow.AddMinutes(15));
			// Le serveur envoie le code par courriel ; ici, il s'écrit sur la sortie.
			Console.WriteLine($"courriel à {courriel} : code {code} (compte secondaire {nom} de {moi.NomUtilisateur})");
			return Results.NoContent();
		});
		g.MapPost("moi/comptes-secondaires/confirmer", (HttpContext h, JsonObject o) =>
		{
			var moi = MaitreQuiLie(h, "secondaire");
			if (!SecondairesEnAttente.TryGetValue(moi.Id, out var a) || a.ExpireLe < DateTimeOffset.UtcNow) throw new Refus("code_expire", "Le code a expiré. Recommence.", 410, "code");
			if (((string?)o["code"] ?? "").Trim() != a.Code) throw new Refus("code_invalide", "Code incorrect : les six chiffres du courriel.", 400, "code");
			var mdp = (string?)o["motDePasse"] ?? "";
			if (mdp.Length < 8) throw new Refus("mot_de_passe_court", "Le mot de passe doit contenir au moins 8 caractères.", 400, "motDePasse");
			Libres(a.NomUtilisateur, a.Courriel);
			SecondairesEnAttente.Remove(moi.Id);
			// La même personne : son nom réel et ses ordinateurs sont ceux du maître.
			var c = new Compte
			{
				Id = NouvelId(), NomUtilisateur = a.NomUtilisateur, NomAffiche = a.NomUtilisateur, Courriel = a.Courriel, MotDePasse = mdp, Prenom = moi.Prenom, Nom = moi.Nom,
				Langue = moi.Langue, RegionFiscale = moi.RegionFiscale, Habite = moi.Habite, Empreintes = [.. moi.Empreintes], Maitre = moi.Id, SorteLien = "secondaire", LieLe = DateTimeOffset.UtcNow,
			};
			Membres.Add(c);
			return Ouvrir(c, "7j", Sessions[h.Request.Headers.Authorization.ToString()[7..]].Appareil);
		});
	}

	/// <summary>Le nom d'utilisateur et le courriel ne sont à personne.</summary>
	void Libres(string nom, string courriel)
	{
		if (Membres.Any(m => m.NomUtilisateur == nom || string.Equals(m.Courriel, courriel, StringComparison.OrdinalIgnoreCase)))
			throw new Refus("deja_utilise", "Ce nom d'utilisateur ou ce courriel est déjà utilisé.", 409, "nomUtilisateur");
	}
}
