// Stand-in du serveur BRIBERIX : les équipes (les confréries) et leurs actions. L'annuaire (/registres), la page
// publique (/confreries/{slug}), mes équipes et l'équipe active, la gestion de /confrerie : fonder, la charte, les
// besoins, le webhook, les hérauts, le code, rejoindre par le code, convoquer et annuler, demander à entrer et
// répondre, le rôle, retirer, bannir et lever, céder le capitanat, quitter, dissoudre, écrire à l'équipe, son
// historique. Les règles sont celles de la simulation (capitaine, alignement figé pendant une Cup, cinq principaux,
// dix membres) ; les managers (OutilsEquipes.cs) convoquent, retirent et changent principal ↔ remplaçant.
// Les organisations sont dans Organisations.cs, les missives (notifications, invitations) dans Missives.cs.
using System.Text.Json;
using System.Text.Json.Nodes;
using garnevan.sydario.com.Services.Api;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Routing;

namespace ServeurBriberix;

public sealed partial class Compte
{
	/// <summary>L'équipe choisie comme active parmi les siennes (moi/equipe-active).</summary>
	public long? EquipeActive;
}

public sealed partial class Equipe
{
	public bool Recrute, Dissoute;
	public List<string> Horaire = [], Objectifs = [], Besoins = [];
	public string EloMin = "", EloMax = "", Attentes = "";
	public int? Tier;
	public PlageScrims Scrims = new(false, "", "");
	public string? Webhook;
	public Dictionary<long, DateTimeOffset> Demandes = [], Arrivees = [];
	public List<(long Joueur, long Par, DateTimeOffset Le)> Bannis = [];
	public List<Annonce> Annonces = [];
	public List<(long Joueur, string Action, long? Par, DateTimeOffset Le)> Historique = [];
}

public sealed partial class Monde
{
	partial void SemerEquipes()
	{
		foreach (var (slug, code) in new[] { ("les-hiboux", "HIB-4821"), ("la-meute", "MEU-3150"), ("les-ours", "OUR-7264") })
			Equipes.First(e => e.Slug == slug).CodeInvitation = code;
		// Les Ours cherchent des joueurs : « Postuler » du tableau des disponibilités arrive à leur capitaine, grizzli.
		var ours = Equipes.First(e => e.Slug == "les-ours");
		(ours.Recrute, ours.Besoins, ours.Description) = (true, ["mid", "adc", "support"], "Deux joueurs, trois places : on recrute.");
		SemerOrganisations();
	}

	static readonly string[] RolesEffectif = ["main", "sub", "coach", "streamer"];

	Compte Convoque(string? qui) => MembreNomme((qui ?? "").Trim())
		?? throw new Refus("joueur_introuvable", "Joueur introuvable. Écris son nom d'utilisateur ou son Riot ID (Nom#TAG).", 404, "joueur");

	Equipe EquipeVivante(long id) => Equipe(id) is { Dissoute: false } e ? e : throw new Refus("introuvable", "Cette équipe n'existe plus.", 404);

	Equipe CommeCapitaine(Compte moi, long id)
	{
		var e = EquipeVivante(id);
		return e.Capitaine == moi.Id ? e : throw new Refus("pas_capitaine", "Seul le capitaine peut faire ça.", 403);
	}

	/// <summary>Le capitaine ou un manager (ceux qui gèrent l'effectif).</summary>
	Equipe CommeGerant(Compte moi, long id)
	{
		var e = EquipeVivante(id);
		return Gere(moi, e) ? e : throw new Refus("pas_capitaine", "Seuls le capitaine et les managers de l'équipe peuvent faire ça.", 403);
	}

	/// <summary>L'alignement se fige quand l'équipe joue une Cup partie et pas terminée.</summary>
	Verrou? VerrouDe(Equipe e) => EditionsCups.Any(x => x.Equipes.Contains(e.Id) && x.Depart is not null && !x.Terminee)
		? new(true, "Ta Cup est en cours : l'alignement est figé jusqu'à la fin de l'événement.") : null;

	void Figee(Equipe e, string message) { if (VerrouDe(e) is not null) throw new Refus("alignement_fige", message, 422); }

	void Noter(Equipe e, long joueur, string action, long? par = null) => e.Historique.Add((joueur, action, par, DateTimeOffset.UtcNow));

	/// <summary>Dit à ceux de l'équipe (et aux autres donnés) qu'elle a changé : leur /confrerie se relit.</summary>
	void Changee(Equipe e, params long[] autres) => Publier(new EvenementFlux("equipe", e.Id.ToString(), e.Nom), [.. e.Membres.Keys, .. e.Managers.Keys, .. autres]);

	/// <summary>La page publique d'une équipe.</summary>
	EquipeDetail Publique(Equipe e)
	{
		var membres = e.Membres.OrderByDescending(m => e.Capitaine == m.Key).ThenBy(m => Principal(m.Value) ? 0 : 1).Select(m => Membre(m.Key) is var c
			? new Membre(Resume(c), Poste(m.Value), e.Capitaine == c.Id, false, c.Carte.PostePrincipal ?? "", e.Arrivees.GetValueOrDefault(c.Id, e.CreeeLe)) : null!).ToList();
		return new EquipeDetail(Resume(e), e.Description, "", "", membres, e.Membres.Values.Count(Principal) >= 5, e.Horaire, e.Objectifs, e.EloMin, e.EloMax, e.Tier,
			e.Attentes, e.Scrims, e.Besoins, "na1", [.. CommanditairesDe("equipe", e.Id).Select(c => new Commanditaire(c.Nom, c.Logo ?? ""))], [.. e.Annonces.OrderByDescending(a => a.CreeLe)]);
	}

	/// <summary>La gestion (/confrerie) : la page publique, et pour ceux de l'équipe le code, les convocations, les demandes, les bannis, les droits.</summary>
	EquipeDetail GestionEquipe(Equipe e, Compte moi)
	{
		var g = Gestion(e, moi);
		var (capitaine, verrou) = (e.Capitaine == moi.Id, VerrouDe(e));
		return Publique(e) with
		{
			CodeInvitation = g.CodeInvitation, LienInvitation = g.CodeInvitation is { } code ? "garnevan://equipe?code=" + code : null,
			InvitationsEnvoyees = [.. e.InvitationsEnvoyees.Keys.Select(j => new JoueurEnAttente(Resume(Membre(j)), null))],
			Demandes = [.. e.Demandes.Select(d => new JoueurEnAttente(Resume(Membre(d.Key)), d.Value))], Invites = g.Invites,
			Bannis = [.. e.Bannis.Select(b => new Banni(Resume(Membre(b.Joueur)), Resume(Membre(b.Par)), b.Le))], Webhook = capitaine ? e.Webhook : null, Verrou = verrou,
			Peut = g.Peut! with { GererMembres = g.Peut.GererMembres && verrou is null, Dissoudre = g.Peut.Dissoudre && verrou is null },
			MonRole = g.MonRole, Managers = g.Managers, ManagersInvites = g.ManagersInvites,
		};
	}

	/// <summary>Fait entrer un joueur : principal s'il reste une place parmi les cinq, sinon remplaçant ; capitaine d'une équipe qui n'en a pas.</summary>
	void Ajouter(Equipe e, Compte j)
	{
		if (e.Membres.ContainsKey(j.Id)) throw new Refus("deja_membre", "Tu fais déjà partie de cette équipe.", 409);
		if (e.Bannis.Any(b => b.Joueur == j.Id)) throw new Refus("banni", "Ce joueur est banni de cette équipe. Le capitaine doit d'abord lever le bannissement.", 422);
		if (e.Membres.Count >= 10) throw new Refus("equipe_pleine", "L'équipe a déjà 10 membres.", 422);
		e.Membres[j.Id] = e.Capitaine is null ? "capitaine" : e.Membres.Values.Count(Principal) < 5 ? "joueur" : "remplacant";
		e.Capitaine ??= j.Id;
		e.Arrivees[j.Id] = DateTimeOffset.UtcNow;
		e.InvitationsEnvoyees.Remove(j.Id);
		e.Demandes.Remove(j.Id);
		j.ChercheEquipe = false;
		Noter(e, j.Id, "arrivee");
		Changee(e);
	}

	/// <summary>Une équipe qui a joué (Cups, tournois) garde son historique : elle est marquée dissoute, sans membres ; une autre disparaît.</summary>
	void Dissoudre(Equipe e)
	{
		Changee(e);
		if (EditionsCups.Any(x => x.Equipes.Contains(e.Id)) || TournoisOrg.Any(t => t.Equipes.Contains(e.Id)))
			(e.Dissoute, e.Capitaine) = (true, null);
		else Equipes.Remove(e);
		e.Membres.Clear();
		e.Managers.Clear();
		e.Organisation = null;
		foreach (var o in Organisations) { o.InvitationsEquipes.Remove(e.Id); o.Demandes.Remove(e.Id); }
	}

	/// <summary>Fonder une équipe (POST equipes, sans joueurBriberix : OutilsEquipes.cs) : son fondateur en est le capitaine.</summary>
	EquipeDetail CreerEquipe(Compte moi, string? nom, string? tag, string? description)
	{
		nom = (nom ?? "").Trim();
		tag = (tag ?? "").Trim().ToUpperInvariant();
		if (nom.Length is < 3 or > 32) throw new Refus("nom", "Le nom de l'équipe fait de 3 à 32 caractères.", 400, "nom");
		if (tag.Length is < 2 or > 3 || !tag.All(char.IsAsciiLetterOrDigit)) throw new Refus("tag", "Le tag fait 2 ou 3 lettres ou chiffres, comme dans League of Legends.", 400, "tag");
		if (Equipes.Any(e => string.Equals(e.Nom, nom, StringComparison.OrdinalIgnoreCase) || e.Slug == Slug(nom))) throw new Refus("nom_pris", "Une équipe porte déjà ce nom.", 409, "nom");
		var palier = Array.IndexOf(Paliers, moi.Carte.RangActuel);
		var e = new Equipe
		{
			Id = NouvelId(), Slug = Slug(nom), Nom = nom, Tag = tag, Description = (description ?? "").Trim(), Capitaine = moi.Id, CreePar = moi.Id,
			CodeInvitation = $"{tag}-{Random.Shared.Next(1000, 10000)}", Membres = { [moi.Id] = "capitaine" }, Arrivees = { [moi.Id] = DateTimeOffset.UtcNow },
			Cup = palier >= Array.IndexOf(Paliers, "master") ? "supreme_toxicite" : palier >= Array.IndexOf(Paliers, "platinum") ? "division_ultra_toxique" : "division_toxique",
		};
		Noter(e, moi.Id, "creation");
		Equipes.Add(e);
		moi.EquipeActive ??= e.Id;
		return GestionEquipe(e, moi);
	}

	partial void RoutesEquipes(RouteGroupBuilder g)
	{
		RoutesOrganisations(g);
		RoutesMissives(g);

		// ---- Lire ----
		g.MapGet("equipes", (HttpContext h, string? recherche, bool? recrute) =>
		{
			Qui(h);
			bool Trouve(string x) => string.IsNullOrWhiteSpace(recherche) || x.Contains(recherche.Trim(), StringComparison.OrdinalIgnoreCase);
			return new Page<EquipeResume>([.. Equipes.Where(e => !e.Dissoute && (Trouve(e.Nom) || Trouve(e.Tag)) && (recrute != true || e.Recrute)).OrderBy(e => e.Nom).Select(Resume)], null);
		});
		g.MapGet("equipes/{slug}", (HttpContext h, string slug) =>
		{
			Qui(h);
			return Publique(Equipes.FirstOrDefault(e => !e.Dissoute && (e.Slug == slug || e.Id.ToString() == slug)) ?? throw new Refus("introuvable", "Cette équipe n'existe pas.", 404));
		});
		g.MapGet("moi/equipes", (HttpContext h) =>
		{
			var moi = Qui(h);
			var active = EquipeDe(moi);
			return Equipes.Where(e => e.Membres.ContainsKey(moi.Id) || e.Managers.ContainsKey(moi.Id)).Select(e => new MonEquipe(Resume(e),
				e.Membres.TryGetValue(moi.Id, out var r) ? Poste(r) : "manager", e.Capitaine == moi.Id, e == active)).ToList();
		});

		// ---- Fonder, la charte, les besoins, le webhook, les hérauts, le code ----
		g.MapPatch("equipes/{id:long}", (HttpContext h, long id, JsonObject o) =>
		{
			var moi = Qui(h);
			var e = CommeCapitaine(moi, id);
			var m = o.Deserialize<ModificationEquipe>(JsonSerializerOptions.Web)!;
			if (m.Nom?.Trim() is { } nom && nom.Length is < 3 or > 32) throw new Refus("nom", "Le nom de l'équipe fait de 3 à 32 caractères.", 400, "nom");
			if (m.Tag?.Trim().ToUpperInvariant() is { } tag && tag != e.Tag && (tag.Length is < 2 or > 3 || !tag.All(char.IsAsciiLetterOrDigit)))
				throw new Refus("tag", "Un nouveau tag fait 2 ou 3 lettres ou chiffres, comme dans League of Legends.", 400, "tag");
			if (((string?)o["webhookDiscord"] ?? m.Webhook)?.Trim() is { } url)
				e.Webhook = url.Length == 0 || url.StartsWith("https://discord.com/api/webhooks/") ? url
					: throw new Refus("webhook", "Seules les adresses https://discord.com/api/webhooks/… sont acceptées.", 400, "webhook");
			(e.Nom, e.Tag, e.Description) = (m.Nom?.Trim() ?? e.Nom, m.Tag?.Trim().ToUpperInvariant() ?? e.Tag, m.Description?.Trim() ?? e.Description);
			(e.Recrute, e.Horaire, e.Objectifs) = (m.Recrute ?? e.Recrute, m.Horaire?.ToList() ?? e.Horaire, m.Objectifs?.ToList() ?? e.Objectifs);
			(e.EloMin, e.EloMax, e.Tier, e.Attentes, e.Scrims) = (m.EloMin ?? e.EloMin, m.EloMax ?? e.EloMax, m.Tier ?? e.Tier, m.Attentes ?? e.Attentes, m.Scrims ?? e.Scrims);
			return GestionEquipe(e, moi);
		});
		g.MapPut("equipes/{id:long}/besoins", (HttpContext h, long id, JsonObject o) =>
		{
			CommeCapitaine(Qui(h), id).Besoins = [.. o["besoins"]?.AsArray().Select(b => (string?)b ?? "").Where(b => b.Length > 0) ?? []];
			return Results.NoContent();
		});
		g.MapPost("equipes/{id:long}/annonces", (HttpContext h, long id, JsonObject o) =>
		{
			var e = CommeCapitaine(Qui(h), id);
			var texte = ((string?)o["texte"] ?? "").Trim();
			if (texte.Length < 5) throw new Refus("texte", "Écris une annonce d'au moins 5 caractères.", 400, "texte");
			e.Annonces.Add(new Annonce((string?)o["sorte"] ?? "annonce", texte, DateTimeOffset.UtcNow, NouvelId()));
			return Results.NoContent();
		});
		g.MapPost("equipes/{id:long}/code", (HttpContext h, long id) =>
		{
			var e = CommeCapitaine(Qui(h), id);
			e.CodeInvitation = $"{e.Tag}-{Random.Shared.Next(1000, 10000)}";
			return new JsonObject { ["codeInvitation"] = e.CodeInvitation };
		});
		g.MapPost("equipes/rejoindre", (HttpContext h, JsonObject o) =>
		{
			var moi = Qui(h);
			var code = ((string?)o["code"] ?? "").Trim();
			var e = Equipes.FirstOrDefault(x => !x.Dissoute && string.Equals(x.CodeInvitation, code, StringComparison.OrdinalIgnoreCase))
				?? throw new Refus("code_invalide", "Ce code d'invitation ne correspond à aucune équipe.", 404, "code");
			Ajouter(e, moi);
			moi.EquipeActive ??= e.Id;
			return GestionEquipe(e, moi);
		});
		g.MapPut("moi/equipe-active", (HttpContext h, JsonObject o) =>
		{
			var moi = Qui(h);
			var e = EquipeVivante((long?)o["idEquipe"] ?? 0);
			if (!e.Membres.ContainsKey(moi.Id)) throw new Refus("pas_membre", "Tu ne fais pas partie de cette équipe.", 403);
			moi.EquipeActive = e.Id;
			return Results.NoContent();
		});

		// ---- Partir ----
		g.MapPost("equipes/{id:long}/quitter", (HttpContext h, long id) =>
		{
			var moi = Qui(h);
			var e = EquipeVivante(id);
			if (!e.Membres.TryGetValue(moi.Id, out var role)) throw new Refus("pas_membre", "Tu ne fais pas partie de cette équipe.", 403);
			if (Principal(role)) Figee(e, "Ta Cup est en cours : un joueur principal ne peut pas quitter l'équipe avant la fin.");
			if (e.Capitaine == moi.Id && e.Membres.Count > 1) throw new Refus("capitaine_doit_ceder", "Cède d'abord le capitanat à un autre membre, ou dissous l'équipe.", 422);
			e.Membres.Remove(moi.Id);
			Noter(e, moi.Id, "depart");
			Changee(e);
			if (e.Membres.Count == 0) Dissoudre(e);
			return Results.NoContent();
		});
		g.MapDelete("equipes/{id:long}", (HttpContext h, long id) =>
		{
			var moi = Qui(h);
			var e = CommeCapitaine(moi, id);
			Figee(e, "Impossible de dissoudre l'équipe pendant sa Cup.");
			foreach (var m in e.Membres.Keys.Where(m => m != moi.Id)) Notifier(Membre(m), "Confrérie dissoute", $"{moi.NomAffiche} a dissous {e.Nom}.", new LienApp("equipe"));
			Dissoudre(e);
			return Results.NoContent();
		});
		g.MapPost("equipes/{id:long}/messages", (HttpContext h, long id, JsonObject o) =>
		{
			var moi = Qui(h);
			var e = EquipeVivante(id);
			if (!DeLEquipe(moi, e)) throw new Refus("pas_membre", "Tu ne fais pas partie de cette équipe.", 403);
			var texte = ((string?)o["texte"] ?? "").Trim();
			if (texte.Length < 10) throw new Refus("texte", "Écris un message d'au moins 10 caractères.", 400, "texte");
			foreach (var m in e.Membres.Keys.Concat(e.Managers.Keys).Where(m => m != moi.Id).Distinct()) Notifier(Membre(m), $"{moi.NomAffiche} à {e.Nom}", texte, new LienApp("equipe"));
			return Results.NoContent();
		});
		g.MapGet("equipes/{id:long}/historique", (HttpContext h, long id) =>
		{
			var moi = Qui(h);
			var e = EquipeVivante(id);
			if (!DeLEquipe(moi, e)) throw new Refus("pas_membre", "Tu ne fais pas partie de cette équipe.", 403);
			return e.Historique.OrderByDescending(x => x.Le).Select(x => new HistoriqueEquipe(Resume(Membre(x.Joueur)), x.Action, x.Par is { } p ? Resume(Membre(p)) : null!, x.Le)).ToList();
		});

		// ---- L'effectif ----
		g.MapPatch("equipes/{e:long}/membres/{j:long}", (HttpContext h, long e, long j, JsonObject o) =>
		{
			var moi = Qui(h);
			var eq = CommeGerant(moi, e);
			Figee(eq, "Ta Cup est en cours : l'alignement est figé.");
			var role = (string?)o["role"];
			if (!eq.Membres.TryGetValue(j, out var avant)) throw new Refus("introuvable", "Ce joueur ne fait pas partie de l'équipe.", 404);
			if (!RolesEffectif.Contains(role) || (eq.Capitaine != moi.Id && role is not ("main" or "sub"))) throw new Refus("role", "Rôle inconnu.", 400, "role");
			if (eq.Capitaine == j) throw new Refus("capitaine", "Le capitaine reste un joueur principal : cède d'abord le capitanat.", 422);
			if (role == "main" && !Principal(avant) && eq.Membres.Values.Count(Principal) >= 5)
				throw new Refus("equipe_pleine", "L'équipe a déjà 5 joueurs principaux. Passe d'abord un principal en remplaçant.", 422);
			eq.Membres[j] = role switch { "main" => "joueur", "sub" => "remplacant", _ => role! };
			Noter(eq, j, "role", moi.Id);
			Changee(eq);
			return GestionEquipe(eq, moi);
		});
		g.MapPost("equipes/{e:long}/membres/{j:long}/capitaine", (HttpContext h, long e, long j) =>
		{
			var moi = Qui(h);
			var eq = CommeCapitaine(moi, e);
			if (!eq.Membres.TryGetValue(j, out var role)) throw new Refus("introuvable", "Ce joueur ne fait pas partie de l'équipe.", 404);
			// L'ancien capitaine prend la place du nouveau : le compte des principaux ne change pas.
			(eq.Membres[moi.Id], eq.Membres[j], eq.Capitaine) = (Principal(role) ? "joueur" : role, "capitaine", j);
			Noter(eq, j, "capitaine", moi.Id);
			Changee(eq);
			Notifier(Membre(j), "Te voilà capitaine", $"{moi.NomAffiche} te cède le capitanat de {eq.Nom}.", new LienApp("equipe"));
			return GestionEquipe(eq, moi);
		});
		g.MapDelete("equipes/{e:long}/membres/{j:long}", (HttpContext h, long e, long j) =>
		{
			var moi = Qui(h);
			var eq = CommeGerant(moi, e);
			if (!eq.Membres.TryGetValue(j, out var role)) throw new Refus("introuvable", "Ce joueur ne fait pas partie de l'équipe.", 404);
			if (eq.Capitaine == j) throw new Refus("capitaine", "Le capitaine ne peut pas se retirer lui-même : quitte l'équipe ou cède le capitanat.", 422);
			if (Principal(role)) Figee(eq, "Ta Cup est en cours : un joueur principal ne peut pas être retiré.");
			eq.Membres.Remove(j);
			Noter(eq, j, "retrait", moi.Id);
			Changee(eq, j);
			Notifier(Membre(j), "Retiré de l'effectif", $"Tu ne fais plus partie de {eq.Nom}.", new LienApp("equipe"));
			return GestionEquipe(eq, moi);
		});
		g.MapPost("equipes/{e:long}/bannis", (HttpContext h, long e, JsonObject o) =>
		{
			var moi = Qui(h);
			var eq = CommeCapitaine(moi, e);
			var j = Membre((long?)o["idJoueur"] ?? 0);
			if (j == moi) throw new Refus("soi_meme", "Tu ne peux pas te bannir toi-même.", 422);
			if (eq.Membres.TryGetValue(j.Id, out var role) && Principal(role)) Figee(eq, "Ta Cup est en cours : un joueur principal ne peut pas être banni.");
			eq.Membres.Remove(j.Id);
			eq.InvitationsEnvoyees.Remove(j.Id);
			eq.Demandes.Remove(j.Id);
			if (eq.Bannis.All(b => b.Joueur != j.Id)) eq.Bannis.Add((j.Id, moi.Id, DateTimeOffset.UtcNow));
			Noter(eq, j.Id, "banni", moi.Id);
			Changee(eq, j.Id);
			return GestionEquipe(eq, moi);
		});
		g.MapDelete("equipes/{e:long}/bannis/{j:long}", (HttpContext h, long e, long j) =>
		{
			var moi = Qui(h);
			var eq = CommeCapitaine(moi, e);
			eq.Bannis.RemoveAll(b => b.Joueur == j);
			Noter(eq, j, "debanni", moi.Id);
			return GestionEquipe(eq, moi);
		});

		// ---- Convocations et demandes ----
		g.MapPost("equipes/{e:long}/invitations", (HttpContext h, long e, JsonObject o) =>
		{
			var moi = Qui(h);
			var eq = CommeGerant(moi, e);
			var j = Convoque((string?)o["joueur"]);
			if (eq.Membres.ContainsKey(j.Id)) throw new Refus("deja_membre", j.NomAffiche + " fait déjà partie de l'équipe.", 409, "joueur");
			if (eq.InvitationsEnvoyees.ContainsKey(j.Id)) throw new Refus("deja_invite", j.NomAffiche + " est déjà invité.", 409, "joueur");
			eq.InvitationsEnvoyees[j.Id] = "main";
			Notifier(j, "Convocation", $"{eq.Nom} t'invite à rejoindre son effectif.", new LienApp("missives"), "invitation");
			return GestionEquipe(eq, moi);
		});
		g.MapDelete("equipes/{e:long}/invitations/{j:long}", (HttpContext h, long e, long j) =>
		{
			var moi = Qui(h);
			var eq = CommeGerant(moi, e);
			eq.InvitationsEnvoyees.Remove(j);
			return GestionEquipe(eq, moi);
		});
		g.MapPost("equipes/{e:long}/demandes", (HttpContext h, long e) =>
		{
			var moi = Qui(h);
			var eq = EquipeVivante(e);
			if (eq.Membres.ContainsKey(moi.Id)) throw new Refus("deja_membre", "Tu fais déjà partie de cette équipe.", 409);
			if (!eq.Recrute) throw new Refus("ne_recrute_pas", "Cette équipe ne recrute pas en ce moment.", 422);
			eq.Demandes[moi.Id] = DateTimeOffset.UtcNow;
			Changee(eq);
			foreach (var x in eq.Managers.Keys.Append(eq.Capitaine ?? 0).Where(x => x != 0))
				Notifier(Membre(x), "Demande pour rejoindre", $"{moi.NomAffiche} demande à rejoindre {eq.Nom}.", new LienApp("equipe"));
			return Results.NoContent();
		});
		g.MapPost("equipes/{e:long}/demandes/{j:long}/{reponse}", (HttpContext h, long e, long j, string reponse) =>
		{
			var moi = Qui(h);
			var eq = CommeGerant(moi, e);
			if (reponse is not ("accepter" or "refuser") || !eq.Demandes.Remove(j)) throw new Refus("introuvable", "Cette demande n'existe plus.", 404);
			if (reponse == "accepter") Ajouter(eq, Membre(j));
			Notifier(Membre(j), reponse == "accepter" ? "Demande acceptée" : "Demande déclinée",
				reponse == "accepter" ? $"Bienvenue chez {eq.Nom} !" : $"{eq.Nom} ne donne pas suite à ta demande.", new LienApp("equipe"));
			return GestionEquipe(eq, moi);
		});
	}
}
