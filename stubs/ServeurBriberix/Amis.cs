// Stand-in du serveur BRIBERIX : « Mes amis BRIBERIX ». Les amis de chaque membre par Riot ID (marqués Qc ou
// non, note, lieu, invitation) et ses listes d'amis (/lobby), la liste commune des joueurs du Québec, ceux que
// les membres ont marqués Qc (/quebec), et « Ne pas m'inviter » (/sceaux), que GardeInvitations consulte.
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using garnevan.sydario.com.Services.Api;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Routing;

namespace ServeurBriberix;

public sealed partial class Compte
{
	/// <summary>Mes amis tels que je les ai ajoutés ; le membre et les listes se joignent à la lecture.</summary>
	public List<AmiBriberix> Amis = [];
	public List<ListeAmis> ListesAmis = [];
	public bool NePasMInviter;
}

public sealed partial class Monde
{
	const int MaxListesAmis = 10;

	void SemerAmis()
	{
		var (admin, hibou, loup, dingo) = (MembreNomme("sydario")!, MembreNomme("hibou_gris")!, MembreNomme("loup_blanc")!, MembreNomme("dingo")!);
		void Ami(Compte c, string riotId, bool qc, string? lieu, string source = "lol") => c.Amis.Add(new AmiBriberix(riotId, qc, null!, source, DateTimeOffset.UtcNow.AddDays(-c.Amis.Count - 3), null, null, Lieu: lieu));
		Ami(admin, "Brumelune#QC1", true, "Québec");
		Ami(admin, "Korrigan#QC2", true, "Montréal");
		Ami(admin, "Vaillance#CAN", false, null);
		Ami(admin, "Grive#QC1", true, "Québec", "qc");
		Ami(hibou, "Brumelune#QC1", true, "Québec");
		Ami(hibou, "Ombrelac#QC1", true, "Saguenay");
		Ami(hibou, "Coyote#QC1", true, "Montréal", "manuel");
		Ami(loup, "Korrigan#QC2", true, "Montréal");
		Ami(loup, "Dingo#QC1", true, "Gatineau", "manuel");
		// Dingo ne veut pas qu'on l'invite par le site : seuls ses coéquipiers de La Meute le peuvent.
		dingo.NePasMInviter = true;
		admin.ListesAmis.Add(new ListeAmis(NouvelId(), "Duo", "#2f6fd6", 0, ["Brumelune#QC1"]));
	}

	Compte? MembreRiot(string riotId) => Membres.FirstOrDefault(m => string.Equals(m.RiotId, riotId, StringComparison.OrdinalIgnoreCase));

	static bool Meme(string a, string b) => string.Equals(a, b, StringComparison.OrdinalIgnoreCase);

	AmiBriberix VueAmi(Compte c, AmiBriberix a) => a with
	{
		Membre = MembreRiot(a.RiotId) is { } m ? Resume(m) : null,
		Listes = [.. c.ListesAmis.Where(l => l.Amis.Any(x => Meme(x, a.RiotId))).Select(l => l.Id)],
	};

	List<AmiBriberix> AmisDe(Compte c) => [.. c.Amis.OrderBy(a => a.RiotId, StringComparer.OrdinalIgnoreCase).Select(a => VueAmi(c, a))];

	int IndexAmi(Compte c, string riotId) => c.Amis.FindIndex(a => Meme(a.RiotId, riotId)) is var i and >= 0 ? i
		: throw new Refus("introuvable", "Cet ami n'est plus dans ta liste.", 404);

	/// <summary>Le refus d'inviter <paramref name="cible"/>, s'il ne veut pas l'être (ses coéquipiers le peuvent toujours) ; sinon null.</summary>
	string? RefusInvitation(Compte moi, Compte cible) =>
		cible.NePasMInviter && cible != moi && !Equipes.Any(e => e.Membres.ContainsKey(moi.Id) && e.Membres.ContainsKey(cible.Id))
			? $"{cible.NomAffiche} ne veut pas être invité par le site." : null;

	MesListes ListesDe(Compte c) => new(MaxListesAmis, [.. c.ListesAmis.OrderBy(l => l.Position)]);

	int IndexListe(Compte c, long id) => c.ListesAmis.FindIndex(l => l.Id == id) is var i and >= 0 ? i
		: throw new Refus("introuvable", "Cette liste n'existe plus.", 404);

	static string NomListe(string? nom) => (nom ?? "").Trim() is { Length: >= 1 and <= 30 } n ? n : throw new Refus("nom_invalide", "Le nom d'une liste fait de 1 à 30 caractères.", 400, "nom");

	static string CouleurListe(string? couleur) => Regex.IsMatch(couleur ?? "", "^#[0-9a-fA-F]{6}$") ? couleur! : throw new Refus("couleur_invalide", "Une couleur s'écrit #rrggbb.", 400, "couleur");

	void RoutesAmis(RouteGroupBuilder g)
	{
		g.MapGet("moi/amis", (HttpContext h) => AmisDe(Qui(h)));
		// Un ami seul, ou { amis: [...] } ; un ami déjà là est mis à jour (marquer ou démarquer Qc depuis /lobby).
		g.MapPost("moi/amis", (HttpContext h, JsonObject o) =>
		{
			var moi = Qui(h);
			var recus = o["amis"] is JsonArray lot ? lot.Select(x => x!.AsObject()).ToList() : [o];
			var ajoutes = new List<AmiBriberix>();
			foreach (var n in recus)
			{
				var riotId = ((string?)n["riotId"] ?? "").Trim();
				if (!Regex.IsMatch(riotId, "^[^#]{3,16}#[^#]{2,5}$")) throw new Refus("riot_id_invalide", "Un Riot ID ressemble à Nom#TAG.", 400, "riotId");
				var note = ((string?)n["note"])?.Trim() is { Length: > 0 } texte ? texte : null;
				if (note?.Length > 200) throw new Refus("note_trop_longue", "La note fait 200 caractères au plus.", 400, "note");
				var lieu = ((string?)n["lieu"])?.Trim() is { Length: > 0 } l ? l : null;
				var (qc, source) = ((bool?)n["qc"] ?? true, (string?)n["source"] ?? "manuel");
				var i = moi.Amis.FindIndex(a => Meme(a.RiotId, riotId));
				var ami = i < 0 ? new AmiBriberix(riotId, qc, note!, source, DateTimeOffset.UtcNow, null, null, Lieu: lieu)
					: moi.Amis[i] with { Qc = qc, Note = note!, Lieu = lieu ?? moi.Amis[i].Lieu };
				if (i < 0) moi.Amis.Add(ami); else moi.Amis[i] = ami;
				ajoutes.Add(VueAmi(moi, ami));
			}
			return new AmisAjoutes(ajoutes);
		});
		g.MapDelete("moi/amis/{riotId}", (HttpContext h, string riotId) =>
		{
			var moi = Qui(h);
			moi.Amis.RemoveAt(IndexAmi(moi, riotId));
			for (var i = 0; i < moi.ListesAmis.Count; i++)
				moi.ListesAmis[i] = moi.ListesAmis[i] with { Amis = [.. moi.ListesAmis[i].Amis.Where(x => !Meme(x, riotId))] };
			return Results.NoContent();
		});
		g.MapPut("moi/amis/{riotId}/lieu", (HttpContext h, string riotId, JsonObject o) =>
		{
			var moi = Qui(h);
			var i = IndexAmi(moi, riotId);
			moi.Amis[i] = moi.Amis[i] with { Lieu = ((string?)o["lieu"])?.Trim() is { Length: > 0 } l ? l : null };
			return Results.NoContent();
		});
		// Le lien de bienvenue : une adresse de ce stand-in, qui ne sert rien.
		g.MapGet("moi/lien-invitation", (HttpContext h) => new LienInvitation(Ici(h, "inscription?ref=" + Uri.EscapeDataString(Qui(h).NomUtilisateur))));
		g.MapPost("moi/amis/{riotId}/invite", (HttpContext h, string riotId) =>
		{
			var moi = Qui(h);
			// Un ami du client LoL qui n'est pas (encore) dans mes amis BRIBERIX reçoit le lien, sans date.
			if (moi.Amis.FindIndex(a => Meme(a.RiotId, riotId)) is var i and >= 0) moi.Amis[i] = moi.Amis[i] with { InviteLe = DateTimeOffset.UtcNow };
			return new LienInvitation(Ici(h, "inscription?ref=" + Uri.EscapeDataString(moi.NomUtilisateur)));
		});

		// La liste commune : chaque Riot ID marqué Qc par au moins un membre, au lieu le plus souvent donné.
		g.MapGet("qc", (HttpContext h, string? recherche, string? lieu, int? limite, int? decalage) =>
		{
			var moi = Qui(h);
			var tous = Membres.SelectMany(m => m.Amis).Where(a => a.Qc).GroupBy(a => a.RiotId, StringComparer.OrdinalIgnoreCase)
				.Select(x => (RiotId: x.First().RiotId, Lieu: x.Where(a => a.Lieu is not null).GroupBy(a => a.Lieu!, StringComparer.OrdinalIgnoreCase).OrderByDescending(l => l.Count()).FirstOrDefault()?.Key, Par: x.Count()))
				.Where(j => (string.IsNullOrWhiteSpace(recherche) || j.RiotId.Contains(recherche.Trim(), StringComparison.OrdinalIgnoreCase))
					&& (string.IsNullOrWhiteSpace(lieu) || Meme(j.Lieu ?? "", lieu.Trim())))
				.OrderBy(j => j.RiotId, StringComparer.OrdinalIgnoreCase).ToList();
			return new ListeQc(tous.Count, [.. tous.Skip(Math.Max(0, decalage ?? 0)).Take(Math.Clamp(limite ?? 50, 1, 100)).Select(j => MembreRiot(j.RiotId) is var m
				? new JoueurQc(j.RiotId, j.Lieu!, j.Par, m is null ? null : Resume(m), m is null || RefusInvitation(moi, m) is null) : null!)]);
		});

		g.MapGet("moi/confidentialite", (HttpContext h) => new Confidentialite(Qui(h).NePasMInviter));
		g.MapPut("moi/confidentialite", (HttpContext h, JsonObject o) =>
		{
			var moi = Qui(h);
			moi.NePasMInviter = (bool?)o["ne_pas_m_inviter"] ?? throw new Refus("champ_requis", "Dis si on peut t'inviter.", 400, "ne_pas_m_inviter");
			return new Confidentialite(moi.NePasMInviter);
		});
		g.MapGet("joueurs/{nom}/invitable", (HttpContext h, string nom) =>
		{
			var moi = Qui(h);
			var cible = MembreNomme(nom) ?? throw new Refus("introuvable", "Ce joueur n'est pas membre.", 404);
			return RefusInvitation(moi, cible) is { } raison ? new Invitabilite(false, raison) : new Invitabilite(true, null);
		});

		g.MapGet("moi/listes", (HttpContext h) => ListesDe(Qui(h)));
		g.MapPost("moi/listes", (HttpContext h, JsonObject o) =>
		{
			var moi = Qui(h);
			var nom = NomListe((string?)o["nom"]);
			if (moi.ListesAmis.Count >= MaxListesAmis) throw new Refus("trop_de_listes", $"{MaxListesAmis} listes au plus.", 409);
			if (moi.ListesAmis.Any(l => Meme(l.Nom, nom))) throw new Refus("nom_pris", "Tu as déjà une liste de ce nom.", 409, "nom");
			moi.ListesAmis.Add(new ListeAmis(NouvelId(), nom, CouleurListe((string?)o["couleur"] ?? "#c9a227"), moi.ListesAmis.Count, []));
			return ListesDe(moi);
		});
		g.MapPatch("moi/listes/{id:long}", (HttpContext h, long id, JsonObject o) =>
		{
			var moi = Qui(h);
			var i = IndexListe(moi, id);
			var l = moi.ListesAmis[i];
			var nom = o["nom"] is null ? l.Nom : NomListe((string?)o["nom"]);
			if (moi.ListesAmis.Any(x => x.Id != id && Meme(x.Nom, nom))) throw new Refus("nom_pris", "Tu as déjà une liste de ce nom.", 409, "nom");
			moi.ListesAmis[i] = l with { Nom = nom, Couleur = o["couleur"] is null ? l.Couleur : CouleurListe((string?)o["couleur"]) };
			if ((int?)o["position"] is { } position)
			{
				// Déplacer une liste renumérote les autres, dans l'ordre.
				var ordre = moi.ListesAmis.OrderBy(x => x.Position).Where(x => x.Id != id).ToList();
				ordre.Insert(Math.Clamp(position, 0, ordre.Count), moi.ListesAmis[i]);
				moi.ListesAmis = [.. ordre.Select((x, k) => x with { Position = k })];
			}
			return ListesDe(moi);
		});
		g.MapDelete("moi/listes/{id:long}", (HttpContext h, long id) =>
		{
			var moi = Qui(h);
			moi.ListesAmis.RemoveAt(IndexListe(moi, id));
			return Results.NoContent();
		});
		g.MapPost("moi/listes/{id:long}/amis", (HttpContext h, long id, JsonObject o) =>
		{
			var moi = Qui(h);
			var i = IndexListe(moi, id);
			var ami = moi.Amis[IndexAmi(moi, (string?)o["riotId"] ?? "")];
			if (!moi.ListesAmis[i].Amis.Any(x => Meme(x, ami.RiotId))) moi.ListesAmis[i] = moi.ListesAmis[i] with { Amis = [.. moi.ListesAmis[i].Amis, ami.RiotId] };
			return ListesDe(moi);
		});
		g.MapDelete("moi/listes/{id:long}/amis/{riotId}", (HttpContext h, long id, string riotId) =>
		{
			var moi = Qui(h);
			var i = IndexListe(moi, id);
			if (!moi.ListesAmis[i].Amis.Any(x => Meme(x, riotId))) throw new Refus("introuvable", "Cet ami n'est pas dans cette liste.", 404);
			moi.ListesAmis[i] = moi.ListesAmis[i] with { Amis = [.. moi.ListesAmis[i].Amis.Where(x => !Meme(x, riotId))] };
			return Results.NoContent();
		});
	}
}
