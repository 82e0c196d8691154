// Stand-in du serveur BRIBERIX : les organisations (les ordres) et leurs actions. L'annuaire (/registres), la page
// publique (/ordres/{slug}), mes ordres, la gestion de /ordre : fonder (le capitaine, avec son équipe), la charte, le
// webhook, rejoindre par le code, demander l'adhésion et y répondre, inviter une équipe ou un joueur, les retirer,
// quitter, dissoudre, les hérauts. Le chef est un administrateur de l'ordre ; SydaRio est la maison, dont
// l'administration du site crée les tournois (Tournois.cs), que sa page publique montre.
using System.Text.Json.Nodes;
using garnevan.sydario.com.Services.Api;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Routing;

namespace ServeurBriberix;

public sealed partial class Organisation
{
	public string Code = "";
	/// <summary>Les joueurs entrés à titre personnel (leur équipe ne change pas).</summary>
	public HashSet<long> Joueurs = [], InvitationsEquipes = [], InvitationsJoueurs = [];
	public Dictionary<long, DateTimeOffset> Demandes = [];
	public List<Annonce> Annonces = [];
	public string? Webhook, Charte, PagePresentation;
	public Represente? Represente;
}

public sealed partial class Monde
{
	void SemerOrganisations()
	{
		foreach (var o in Organisations) o.Code = "ORDRE-" + o.Tag;
		Organisations[0].Annonces.Add(new Annonce("annonce", "Le Tournoi du Clan est lancé : bonne chance à toutes les confréries !", DateTimeOffset.UtcNow.AddDays(-1), NouvelId()));
	}

	Organisation CommeChef(Compte moi, long id)
	{
		var o = Organisation(id);
		return o.Admins.Contains(moi.Id) ? o : throw new Refus("pas_chef", "Seul le chef de l'organisation peut faire ça.", 403);
	}

	/// <summary>L'équipe dont le compte est capitaine, pour agir au nom de son équipe.</summary>
	Equipe EquipeCapitaine(Compte moi, string message) =>
		EquipeDe(moi) is { } e && e.Capitaine == moi.Id ? e : throw new Refus("pas_capitaine", message, 403);

	OrganisationDetail DetailOrganisation(Organisation o, Compte moi)
	{
		var chef = o.Admins.Contains(moi.Id);
		var mienne = EquipeDe(moi);
		return new OrganisationDetail(Resume(o), o.Description, "", o.Represente!, [.. Equipes.Where(e => e.Organisation == o.Id).Select(Resume)],
			[.. o.Joueurs.Select(j => Resume(Membre(j)))], [], [.. o.Annonces.OrderByDescending(a => a.CreeLe)],
			[.. TournoisOrg.Where(t => t.Organisation == o.Id).Select(t => new TournoiOrgResume(t.Id, t.Nom, t.Format, DateTimeOffset.TryParse(t.Debut, out var d) ? d : DateTimeOffset.MinValue,
				t.Etat, mienne is not null && t.Equipes.Contains(mienne.Id)))],
			chef, chef ? o.Code : null, chef ? [.. o.InvitationsEquipes.Select(id => Resume(Equipe(id)))] : null, chef ? [.. o.InvitationsJoueurs.Select(j => Resume(Membre(j)))] : null,
			chef ? [.. o.Demandes.Keys.Select(id => Resume(Equipe(id)))] : null, chef ? o.Webhook : null, o.Charte, o.PagePresentation);
	}

	void RoutesOrganisations(RouteGroupBuilder g)
	{
		// ---- Lire ----
		g.MapGet("organisations", (HttpContext h, string? recherche) =>
		{
			Qui(h);
			return new Page<OrganisationAnnuaire>([.. Organisations.Where(o => string.IsNullOrWhiteSpace(recherche) || o.Nom.Contains(recherche.Trim(), StringComparison.OrdinalIgnoreCase))
				.OrderBy(o => o.Nom).Select(o => new OrganisationAnnuaire(Resume(o), Equipes.Count(e => e.Organisation == o.Id)))], null);
		});
		g.MapGet("organisations/{slug}", (HttpContext h, string slug) => DetailOrganisation(Organisations.FirstOrDefault(o => o.Slug == slug || o.Id.ToString() == slug)
			?? throw new Refus("introuvable", "Cette organisation n'existe pas.", 404), Qui(h)));
		g.MapGet("organisations/{id:long}/gestion", (HttpContext h, long id) => DetailOrganisation(Organisation(id), Qui(h)));
		g.MapGet("moi/organisations", (HttpContext h) =>
		{
			var moi = Qui(h);
			return Organisations.Where(o => Equipes.Any(e => e.Organisation == o.Id && e.Membres.ContainsKey(moi.Id)) || o.Joueurs.Contains(moi.Id) || o.Admins.Contains(moi.Id))
				.Select(o => new MonOrganisation(Resume(o), Equipes.Any(e => e.Organisation == o.Id && e.Membres.ContainsKey(moi.Id)) ? "equipe" : "personnel", o.Admins.Contains(moi.Id))).ToList();
		});

		// ---- Fonder, la charte, le webhook, les hérauts ----
		g.MapPost("organisations", (HttpContext h, JsonObject b) =>
		{
			var moi = Qui(h);
			var e = EquipeCapitaine(moi, "Il faut être capitaine d'une équipe pour fonder une organisation.");
			if (e.Organisation is not null) throw new Refus("deja_dans_org", "Ton équipe fait déjà partie d'une organisation : quitte-la d'abord.", 422);
			var (nom, tag) = (((string?)b["nom"] ?? "").Trim(), ((string?)b["tag"] ?? "").Trim().ToUpperInvariant());
			if (nom.Length is < 3 or > 40) throw new Refus("nom", "Le nom fait de 3 à 40 caractères.", 400, "nom");
			if (tag.Length is < 2 or > 5) throw new Refus("tag", "Le tag fait de 2 à 5 caractères.", 400, "tag");
			if (Organisations.Any(o => o.Slug == Slug(nom))) throw new Refus("nom_pris", "Une organisation porte déjà ce nom.", 409, "nom");
			var o = new Organisation { Id = NouvelId(), Slug = Slug(nom), Nom = nom, Tag = tag, Description = ((string?)b["description"] ?? "").Trim(), Fondateur = moi.Id, Admins = [moi.Id], Code = "ORDRE-" + tag };
			Organisations.Add(o);
			e.Organisation = o.Id;
			return new JsonObject { ["id"] = o.Id };
		});
		g.MapPatch("organisations/{id:long}", (HttpContext h, long id, ModificationOrganisation m) =>
		{
			var o = CommeChef(Qui(h), id);
			if (m.Nom?.Trim() is { } nom && nom.Length is < 3 or > 40) throw new Refus("nom", "Le nom fait de 3 à 40 caractères.", 400, "nom");
			if (m.Tag?.Trim() is { } tag && tag.Length is < 2 or > 5) throw new Refus("tag", "Le tag fait de 2 à 5 caractères.", 400, "tag");
			(o.Nom, o.Tag, o.Description) = (m.Nom?.Trim() ?? o.Nom, m.Tag?.Trim().ToUpperInvariant() ?? o.Tag, m.Description?.Trim() ?? o.Description);
			(o.Charte, o.PagePresentation) = (m.Charte?.Trim() ?? o.Charte, m.PagePresentation?.Trim() ?? o.PagePresentation);
			if (m.Represente is { } r) o.Represente = string.IsNullOrWhiteSpace(r.Nom) ? null : r;
			return Results.NoContent();
		});
		g.MapPut("organisations/{id:long}/webhook", (HttpContext h, long id, JsonObject b) =>
		{
			var url = ((string?)b["url"] ?? "").Trim();
			if (url.Length > 0 && !url.StartsWith("https://discord.com/api/webhooks/")) throw new Refus("webhook", "Seules les adresses https://discord.com/api/webhooks/… sont acceptées.", 400, "url");
			CommeChef(Qui(h), id).Webhook = url;
			return Results.NoContent();
		});
		g.MapPost("organisations/{id:long}/annonces", (HttpContext h, long id, JsonObject b) =>
		{
			var texte = ((string?)b["texte"] ?? "").Trim();
			if (texte.Length < 5) throw new Refus("texte", "Écris une annonce d'au moins 5 caractères.", 400, "texte");
			CommeChef(Qui(h), id).Annonces.Add(new Annonce((string?)b["sorte"] ?? "annonce", texte, DateTimeOffset.UtcNow, NouvelId()));
			return Results.NoContent();
		});
		g.MapDelete("organisations/{id:long}/annonces/{annonce:long}", (HttpContext h, long id, long annonce) =>
		{
			CommeChef(Qui(h), id).Annonces.RemoveAll(a => a.Id == annonce);
			return Results.NoContent();
		});

		// ---- Entrer : le code, l'adhésion, les invitations ----
		g.MapPost("organisations/rejoindre", (HttpContext h, JsonObject b) =>
		{
			var e = EquipeCapitaine(Qui(h), "Seul un capitaine peut faire entrer son équipe dans une organisation.");
			var code = ((string?)b["code"] ?? "").Trim();
			e.Organisation = (Organisations.FirstOrDefault(o => string.Equals(o.Code, code, StringComparison.OrdinalIgnoreCase))
				?? throw new Refus("code_invalide", "Ce code ne correspond à aucune organisation.", 404, "code")).Id;
			return Results.NoContent();
		});
		g.MapPost("organisations/{id:long}/demandes", (HttpContext h, long id) =>
		{
			var moi = Qui(h);
			var e = EquipeCapitaine(moi, "Seul un capitaine peut demander l'adhésion de son équipe.");
			var o = Organisation(id);
			if (e.Organisation == o.Id) throw new Refus("deja_dans_org", "Ton équipe fait déjà partie de cette organisation.", 409);
			o.Demandes[e.Id] = DateTimeOffset.UtcNow;
			foreach (var a in o.Admins) Notifier(Membre(a), "Demande d'adhésion", $"{e.Nom} demande à entrer dans {o.Nom}.", new LienApp("organisation"));
			return Results.NoContent();
		});
		g.MapPost("organisations/{id:long}/demandes/{equipe:long}/{reponse}", (HttpContext h, long id, long equipe, string reponse) =>
		{
			var o = CommeChef(Qui(h), id);
			if (reponse is not ("accepter" or "refuser") || !o.Demandes.Remove(equipe)) throw new Refus("introuvable", "Cette demande n'existe plus.", 404);
			var e = Equipe(equipe);
			if (reponse == "accepter") { e.Organisation = o.Id; Changee(e); }
			if (e.Capitaine is { } c) Notifier(Membre(c), reponse == "accepter" ? "Adhésion acceptée" : "Adhésion déclinée",
				reponse == "accepter" ? $"{e.Nom} entre dans {o.Nom}." : $"{o.Nom} ne donne pas suite à la demande de {e.Nom}.", new LienApp("organisation"));
			return Results.NoContent();
		});
		g.MapPost("organisations/{id:long}/invitations", (HttpContext h, long id, JsonObject b) =>
		{
			var o = CommeChef(Qui(h), id);
			var nom = ((string?)b["equipe"] ?? "").Trim();
			var e = Equipes.FirstOrDefault(x => !x.Dissoute && (string.Equals(x.Nom, nom, StringComparison.OrdinalIgnoreCase) || string.Equals(x.Tag, nom, StringComparison.OrdinalIgnoreCase)))
				?? throw new Refus("introuvable", "Équipe introuvable : écris son nom ou son tag.", 404, "equipe");
			if (e.Organisation == o.Id) throw new Refus("deja_dans_org", "Cette équipe fait déjà partie de l'organisation.", 409, "equipe");
			o.InvitationsEquipes.Add(e.Id);
			if (e.Capitaine is { } c) Notifier(Membre(c), "Invitation d'un ordre", $"{o.Nom} invite ton équipe {e.Nom}.", new LienApp("missives"), "invitation");
			return Results.NoContent();
		});
		g.MapDelete("organisations/{id:long}/equipes/{equipe:long}", (HttpContext h, long id, long equipe) =>
		{
			var moi = Qui(h);
			var o = CommeChef(moi, id);
			o.InvitationsEquipes.Remove(equipe);
			if (Equipes.FirstOrDefault(e => e.Id == equipe && e.Organisation == o.Id) is { } e)
			{
				e.Organisation = e.Capitaine != moi.Id ? null : throw new Refus("equipe_du_chef", "L'équipe du chef reste dans l'organisation.", 422);
				Changee(e);
			}
			return Results.NoContent();
		});
		g.MapPost("organisations/{id:long}/joueurs", (HttpContext h, long id, JsonObject b) =>
		{
			var o = CommeChef(Qui(h), id);
			var j = Convoque((string?)b["joueur"]);
			if (o.Joueurs.Contains(j.Id)) throw new Refus("deja_membre", "Ce joueur fait déjà partie de l'organisation.", 409, "joueur");
			// Une invitation personnelle ne change pas l'équipe d'origine.
			o.InvitationsJoueurs.Add(j.Id);
			Notifier(j, "Invitation d'un ordre", $"{o.Nom} t'invite à titre personnel.", new LienApp("missives"), "invitation");
			return Results.NoContent();
		});
		g.MapDelete("organisations/{id:long}/joueurs/{joueur:long}", (HttpContext h, long id, long joueur) =>
		{
			var moi = Qui(h);
			var o = joueur == moi.Id ? Organisation(id) : CommeChef(moi, id);
			o.Joueurs.Remove(joueur);
			o.InvitationsJoueurs.Remove(joueur);
			return Results.NoContent();
		});

		// ---- Partir ----
		g.MapPost("organisations/{id:long}/quitter", (HttpContext h, long id) =>
		{
			var moi = Qui(h);
			var o = Organisation(id);
			if (o.Fondateur == moi.Id) throw new Refus("chef", "Le chef ne quitte pas son organisation : dissous-la, ou passe-la à quelqu'un d'autre sur le site.", 422);
			// Un capitaine retire son ÉQUIPE de l'organisation ; sinon le joueur se retire seul.
			if (EquipeDe(moi) is { } e && e.Organisation == o.Id && e.Capitaine == moi.Id) e.Organisation = null;
			else { o.Joueurs.Remove(moi.Id); o.Admins.Remove(moi.Id); }
			return Results.NoContent();
		});
		g.MapDelete("organisations/{id:long}", (HttpContext h, long id) =>
		{
			var moi = Qui(h);
			var o = CommeChef(moi, id);
			if (Equipes.Any(e => e.Organisation == o.Id && e.Capitaine != moi.Id))
				throw new Refus("equipes_restantes", "D'autres équipes font encore partie de l'organisation : retire-les d'abord.", 422);
			foreach (var e in Equipes.Where(e => e.Organisation == o.Id || e.DemandeOrganisation == o.Id)) (e.Organisation, e.DemandeOrganisation) = (null, null);
			Organisations.Remove(o);
			return Results.NoContent();
		});
	}
}
