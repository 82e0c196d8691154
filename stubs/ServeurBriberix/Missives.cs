// Stand-in du serveur BRIBERIX : les missives (/missives, les compteurs de /moi). Les notifications que le monde
// envoie à un membre (convocation, demande à son équipe, réponse, message à l'équipe…), et les invitations qui
// l'attendent : d'une équipe (convocation, try-out accepté), d'un capitaine qui le veut manager, d'un ordre pour lui
// ou pour l'équipe dont il est capitaine. Accepter fait entrer, selon les règles des équipes (Equipes.cs).
using System.Text.Json.Nodes;
using garnevan.sydario.com.Services.Api;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Routing;

namespace ServeurBriberix;

public sealed partial class Compte
{
	public List<Notification> Notifications = [];
}

public sealed partial class Monde
{
	/// <summary>Une notification au membre, et l'événement du flux (« notification », ou « invitation » pour ce qui attend sa réponse).</summary>
	void Notifier(Compte c, string titre, string corps, LienApp lien, string type = "notification")
	{
		var n = new Notification(NouvelId(), titre, corps, lien, DateTimeOffset.UtcNow, null);
		c.Notifications.Add(n);
		Publier(new EvenementFlux(type, n.Id.ToString(), corps), [c.Id]);
	}

	static OrganisationResume De(Equipe e) => new(e.Id, e.Slug, e.Nom, e.Tag, null);

	public List<Invitation> InvitationsDe(Compte c) =>
	[
		.. Equipes.Where(e => e.InvitationsEnvoyees.ContainsKey(c.Id)).Select(e => new Invitation($"equipe:{e.Id}", "equipe", De(e), $"{e.Nom} t'invite à rejoindre son effectif.", null, null)),
		.. Equipes.Where(e => e.ManagersInvites.ContainsKey(c.Id)).Select(e => new Invitation($"manager:{e.Id}", "manager", De(e), $"{e.Nom} te veut comme manager.", e.ManagersInvites[c.Id], null)),
		.. Organisations.Where(o => o.InvitationsJoueurs.Contains(c.Id))
			.Select(o => new Invitation($"organisation_joueur:{o.Id}", "organisation_joueur", Resume(o), $"{o.Nom} t'invite à titre personnel. Tu gardes ton équipe.", null, null)),
		.. Organisations.SelectMany(o => Equipes.Where(e => e.Capitaine == c.Id && o.InvitationsEquipes.Contains(e.Id))
			.Select(e => new Invitation($"organisation_equipe:{o.Id}", "organisation_equipe", Resume(o), $"{o.Nom} invite ton équipe {e.Nom}.", null, null))),
	];

	void Repondre(Compte moi, string sorte, long id, bool accepter)
	{
		var absente = new Refus("introuvable", "Cette invitation n'existe plus.", 404);
		switch (sorte)
		{
			case "equipe" or "manager":
				var e = EquipeVivante(id);
				if (sorte == "manager")
				{
					if (!e.ManagersInvites.Remove(moi.Id)) throw absente;
					if (accepter) { e.Managers[moi.Id] = DateTimeOffset.UtcNow; Changee(e); }
					break;
				}
				if (!e.InvitationsEnvoyees.TryGetValue(moi.Id, out var poste)) throw absente;
				e.InvitationsEnvoyees.Remove(moi.Id);
				if (!accepter) break;
				if (poste == "manager") { e.Managers[moi.Id] = DateTimeOffset.UtcNow; break; }
				Ajouter(e, moi);
				if (poste is "sub" or "coach" or "streamer" && e.Capitaine != moi.Id) e.Membres[moi.Id] = poste == "sub" ? "remplacant" : poste;
				moi.EquipeActive ??= e.Id;
				if (e.Capitaine is { } capitaine && capitaine != moi.Id) Notifier(Membre(capitaine), "Convocation acceptée", $"{moi.NomAffiche} a rejoint {e.Nom}.", new LienApp("equipe"));
				break;
			case "organisation_joueur":
				var o = Organisation(id);
				if (!o.InvitationsJoueurs.Remove(moi.Id)) throw absente;
				if (accepter) o.Joueurs.Add(moi.Id);
				break;
			case "organisation_equipe":
				var ordre = Organisation(id);
				var eq = Equipes.FirstOrDefault(x => x.Capitaine == moi.Id && ordre.InvitationsEquipes.Contains(x.Id)) ?? throw absente;
				ordre.InvitationsEquipes.Remove(eq.Id);
				if (accepter) { eq.Organisation = ordre.Id; Changee(eq); }
				break;
			default: throw absente;
		}
	}

	void RoutesMissives(RouteGroupBuilder g)
	{
		g.MapGet("moi/notifications", (HttpContext h, bool? nonLues) =>
			new Page<Notification>([.. Qui(h).Notifications.Where(n => nonLues != true || n.LueLe is null).OrderByDescending(n => n.CreeLe)], null));
		g.MapPost("moi/notifications/lues", (HttpContext h, JsonObject o) =>
		{
			var moi = Qui(h);
			var ids = o["ids"]?.AsArray().Select(x => (long?)x).ToHashSet();
			moi.Notifications = [.. moi.Notifications.Select(n => n.LueLe is null && (ids is null || ids.Contains(n.Id)) ? n with { LueLe = DateTimeOffset.UtcNow } : n)];
			return Results.NoContent();
		});
		g.MapDelete("moi/notifications/{id:long}", (HttpContext h, long id) => { Qui(h).Notifications.RemoveAll(n => n.Id == id); return Results.NoContent(); });
		g.MapDelete("moi/notifications", (HttpContext h) => { Qui(h).Notifications.Clear(); return Results.NoContent(); });
		g.MapGet("moi/invitations", (HttpContext h) => InvitationsDe(Qui(h)));
		g.MapPost("moi/invitations/{id}/{reponse}", (HttpContext h, string id, string reponse) =>
		{
			var moi = Qui(h);
			var (sorte, n) = (id.Split(':')[0], long.TryParse(id.Split(':').ElementAtOrDefault(1), out var x) ? x : 0);
			if (reponse is not ("accepter" or "refuser")) throw new Refus("route_inconnue", "Réponds « accepter » ou « refuser ».", 404);
			Repondre(moi, sorte, n, reponse == "accepter");
			return Results.NoContent();
		});
	}
}
