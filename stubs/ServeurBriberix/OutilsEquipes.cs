// Stand-in du serveur BRIBERIX : les outils des équipes. Try-outs et revues (/try-outs, TryoutFiche),
// objectifs gardés et bloc-notes de l'équipe, recrutement (/recrutement, MainLayout), managers et suivi
// des joueurs (/equipes/suivi, Confrerie), équipes créées sans capitaine, remplacement, gestion d'une
// équipe, mes disponibilités et celles d'une équipe (/bestiaire, Confrerie), et le tableau qu'on en dresse
// (/disponibilites).
using System.Text.Json.Nodes;
using garnevan.sydario.com.Services.Api;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Routing;

namespace ServeurBriberix;

public sealed partial class Compte
{
	/// <summary>Au tableau des disponibilités : cherche une équipe.</summary>
	public bool ChercheEquipe;
	/// <summary>Les jours (0 = lundi) et les heures de mes disponibilités, que lit le coaching.</summary>
	public List<int> JoursDispo => [.. Dispos.Creneaux.Select(c => c.Jour).Distinct().Order()];
	public string HeuresDispo => string.Join(", ", Dispos.Creneaux.Select(c => $"{c.De}–{c.A}").Distinct());
	/// <summary>Mes disponibilités (« Mes disponibilités » de /bestiaire), et celles propres à une équipe, par son id.</summary>
	public Disponibilites Dispos = new([], []);
	public Dictionary<long, Disponibilites> DisposEquipes = [];
}

public sealed partial class Equipe
{
	public Dictionary<long, DateTimeOffset> Managers = [];
	public Dictionary<long, DateTimeOffset> ManagersInvites = [];
	public List<ObjectifsGardes> ObjectifsGardes = [];
	public Dictionary<long, DateTimeOffset> RelancesSuivi = [];
	/// <summary>Les invitations d'équipe parties d'un try-out accepté ou d'une recrue : joueur → poste.</summary>
	public Dictionary<long, string> InvitationsEnvoyees = [];
	public long? CreePar;
	public string? CodeInvitation;
	public long? DemandeOrganisation;
}

/// <summary>Un try-out (ou une revue quand le joueur est déjà de l'équipe) et ses avis.</summary>
public sealed class Tryout
{
	public long Id, Equipe, Joueur, Par;
	public string Sorte = "tryout", Format = "scrim", Etat = "ouvert", Poste = "main";
	public DateTimeOffset CreeLe = DateTimeOffset.UtcNow;
	public DateTimeOffset? DecideLe;
	public bool? InvitationEnvoyee;
	public List<string> Objectifs = [];
	public Dictionary<long, AvisTryout> Avis = [];
	public List<string> Parties = [];
}

public sealed partial class Monde
{
	public readonly List<Tryout> Tryouts = [];
	public readonly List<(long Id, long Equipe, long Joueur, NoteEquipe Note, long Auteur)> NotesEquipes = [];
	/// <summary>Les recruteurs du site au niveau « équipe » ; l'administration a le niveau complet.</summary>
	public readonly HashSet<long> Recruteurs = [];
	public readonly List<HistoriqueRecrutement> HistoriqueRecrutement = [];
	static readonly string[] FormatsTryout = ["soloduo", "scrim", "flex", "2v2", "3v3", "5v5"];
	static readonly string[] PostesRecrutement = ["main", "sub", "coach", "streamer", "manager"];
	static readonly string[] NomsRangs = ["Fer", "Bronze", "Argent", "Or", "Platine", "Émeraude", "Diamant", "Maître", "Grand maître", "Challenger"];

	void SemerOutilsEquipes()
	{
		var (admin, hibou, renard, corbeau, chouette) = (MembreNomme("sydario")!, MembreNomme("hibou_gris")!, MembreNomme("renard_roux")!, MembreNomme("corbeau")!, MembreNomme("chouette")!);
		var mesange = Semer("mesange", "Mésange", "mesange@briberix.test", "Maude", "Bleue", ["joueur"]);
		var hiboux = Equipes.First(e => e.Slug == "les-hiboux");
		hiboux.Membres[mesange.Id] = "remplacant";
		hiboux.Managers[admin.Id] = DateTimeOffset.UtcNow.AddDays(-20);
		hiboux.ObjectifsGardes.Add(new ObjectifsGardes(NouvelId(), "Jungle", ["Placer les balises avant 3 min", "Communiquer les timers des sorts"]));
		Recruteurs.Add(corbeau.Id);
		Equipes.Add(new Equipe { Id = NouvelId(), Slug = "les-faucons", Nom = "Les Faucons", Tag = "FAU", CreePar = admin.Id, CodeInvitation = "FAU-2718", Organisation = hiboux.Organisation });
		foreach (var (c, poste, rang, jours) in new[] { (corbeau, "mid", "gold", new[] { 0, 2, 4 }), (chouette, "support", "platinum", [1, 3, 5]), (mesange, "jungle", "silver", [5, 6]), (renard, "adc", "silver", [0, 1]) })
		{
			c.Carte = c.Carte with { PostePrincipal = poste, RangActuel = rang, Serveur = "na" };
			(c.Dispos, c.ChercheEquipe) = (VerifierDispos(new([.. jours.Select(j => new Creneau(j, "19:00", "23:00", ["scrim", "competition"]))], [])), c == corbeau || c == chouette);
		}
		var t = new Tryout { Id = NouvelId(), Equipe = hiboux.Id, Joueur = corbeau.Id, Par = hibou.Id, Format = "scrim", CreeLe = DateTimeOffset.UtcNow.AddDays(-2), Objectifs = ["Communiquer les timers des sorts", "Garder la vague sous sa tour"] };
		t.Avis[renard.Id] = new AvisTryout("oui", "Très bonne communication pendant la scrim.", [true, false], Le: DateTimeOffset.UtcNow.AddDays(-1));
		Tryouts.Add(t);
		NotesEquipes.Add((NouvelId(), hiboux.Id, corbeau.Id, new NoteEquipe(0, "Disponible les soirs de semaine.", hibou.NomAffiche, DateTimeOffset.UtcNow.AddDays(-1)), hibou.Id));
	}

	static string Poste(string role) => role switch { "capitaine" or "joueur" => "main", "remplacant" => "sub", _ => role };
	static bool Principal(string role) => Poste(role) == "main";

	bool Gere(Compte c, Equipe e) => e.Capitaine == c.Id || e.Managers.ContainsKey(c.Id);
	bool DeLEquipe(Compte c, Equipe e) => e.Membres.ContainsKey(c.Id) || e.Managers.ContainsKey(c.Id);

	/// <summary>Les contrôles de la simulation, sur les sortes de la grille ; la liste des créneaux fait le résumé.</summary>
	static Disponibilites VerifierDispos(Disponibilites d)
	{
		foreach (var c in d.Creneaux)
		{
			if (c.Jour is < 0 or > 6 || !TimeOnly.TryParseExact(c.De, "HH:mm", out var de) || !TimeOnly.TryParseExact(c.A, "HH:mm", out var a) || (a <= de && c.A != "00:00"))
				throw new Refus("creneau_invalide", "Un créneau va d'une heure à une heure plus tard, le même jour.", 400, "creneaux");
			if (c.Sortes.Count == 0 || c.Sortes.Any(s => !garnevan.sydario.com.Services.Api.Simulation.ApiBriberixSimulee.SortesDispo.Contains(s)))
				throw new Refus("sorte_invalide", "Sortes permises : compétition, scrim, pratique, recrutement, duo, 3v3, 5v5, coaching.", 400, "creneaux");
		}
		return d with { Herite = false, Resume = Disponibilites.Resumer(d.Creneaux) };
	}

	/// <summary>Mes disponibilités pour une équipe : les siennes, sinon les habituelles, marquées héritées.</summary>
	static Disponibilites DisposPour(Compte c, long equipe) => c.DisposEquipes.TryGetValue(equipe, out var d) ? d : c.Dispos with { Herite = true };

	/// <summary>L'équipe, si j'en suis ; une équipe de la simulation (inconnue ici) a été vérifiée par l'application : null.</summary>
	Equipe? EquipeDesDispos(Compte moi, long id) => Equipes.FirstOrDefault(e => e.Id == id) is not { } e ? null
		: DeLEquipe(moi, e) ? e : throw new Refus("interdit", "Tu n'es pas de cette équipe.", 403);

	/// <summary>Au tableau : absent aujourd'hui (« non », jusqu'au dernier jour), des créneaux (« oui »), sinon « inconnu ».</summary>
	static (string Dispo, string Jusquau) EtatDispo(Compte c) =>
		c.Dispos.Absences?.FirstOrDefault(a => a.Du <= DateOnly.FromDateTime(DateTime.Today) && DateOnly.FromDateTime(DateTime.Today) <= a.Au) is { } absence
			? ("non", absence.Au.ToString("yyyy-MM-dd")) : (c.Dispos.Creneaux.Count > 0 ? "oui" : "inconnu", "");

	Equipe EquipeGeree(Compte moi, long id)
	{
		var e = Equipe(id);
		return Gere(moi, e) ? e : throw new Refus("interdit", "Seuls le capitaine et les managers de l'équipe peuvent faire ça.", 403);
	}

	static IdNom IdNomDe(Compte c) => new(c.Id, c.NomUtilisateur, c.NomAffiche);

	LigneTryout Ligne(Tryout t, Compte moi) => new(t.Id, new IdNom(t.Equipe, Equipe(t.Equipe).Nom), IdNomDe(Membre(t.Joueur)), t.Sorte, t.Format, t.Etat, t.CreeLe, t.Avis.Count, t.Avis.ContainsKey(moi.Id));

	DetailTryout Detail(Tryout t, Compte moi)
	{
		var e = Equipe(t.Equipe);
		var evalue = t.Joueur == moi.Id;
		if (!evalue && !DeLEquipe(moi, e) && t.Par != moi.Id) throw new Refus("interdit", "Ce try-out ne te concerne pas.", 403);
		var avis = t.Avis.Values.ToList();
		var compte = new CompteAvis(avis.Count(a => a.Verdict == "oui"), avis.Count(a => a.Verdict == "non"), avis.Count(a => a.Verdict == "revoir"), avis.Count);
		var atteints = t.Objectifs.Select((_, i) => avis.Count(a => i < a.Objectifs.Count && a.Objectifs[i])).ToList();
		var monAvis = t.Avis.GetValueOrDefault(moi.Id) is { } m ? new MonAvisTryout(m.Verdict, m.Commentaire, m.Objectifs) : null;
		// Le joueur évalué lit les avis sans les noms, dans un ordre qui ne suit pas celui des auteurs.
		var montres = evalue ? avis.OrderBy(a => a.Commentaire, StringComparer.Ordinal).Select(a => a with { Auteur = null, Le = null }).ToList() : avis;
		return new DetailTryout(t.Id, t.Sorte, t.Format, t.Etat, t.CreeLe, t.DecideLe, new EquipeTryout(e.Id, e.Nom, Tag: e.Tag, Slug: e.Slug), IdNomDe(Membre(t.Joueur)),
			Membre(t.Par).NomAffiche, t.Objectifs, atteints, compte, evalue, t.Etat == "ouvert" && !evalue && DeLEquipe(moi, e), t.Etat == "ouvert" && Gere(moi, e),
			monAvis!, montres, [.. t.Parties.Select(p => new PartieTryout(p, null, "", false, null, null, null))], [],
			evalue ? [] : Notes(e.Id, t.Joueur), t.InvitationEnvoyee);
	}

	List<NoteEquipe> Notes(long equipe, long joueur) => [.. NotesEquipes.Where(n => n.Equipe == equipe && n.Joueur == joueur).OrderByDescending(n => n.Id).Select(n => n.Note with { Id = n.Id })];

	Tryout NouveauTryout(Compte par, Equipe e, string? joueur, string? format, IReadOnlyList<string>? objectifs, string poste)
	{
		var j = Designe(joueur);
		if (j == par) throw new Refus("soi_meme", "Tu ne peux pas te faire passer un try-out.", 400, "joueur");
		if (!FormatsTryout.Contains(format)) throw new Refus("format_invalide", "Format inconnu.", 400, "format");
		var liste = (objectifs ?? []).Select(o => o.Trim()).Where(o => o.Length > 0).Distinct().ToList();
		if (liste.Count > 15 || liste.Any(o => o.Length > 200)) throw new Refus("objectifs_invalides", "15 objectifs au plus, de 200 caractères au plus.", 400, "objectifs");
		if (Tryouts.Any(t => t.Equipe == e.Id && t.Joueur == j.Id && t.Etat == "ouvert")) throw new Refus("deja_ouvert", $"{j.NomAffiche} a déjà un try-out ouvert dans cette équipe.", 409, "joueur");
		var t = new Tryout { Id = NouvelId(), Equipe = e.Id, Joueur = j.Id, Par = par.Id, Sorte = e.Membres.ContainsKey(j.Id) ? "revue" : "tryout", Format = format!, Objectifs = liste, Poste = poste };
		Tryouts.Add(t);
		return t;
	}

	Tryout TryoutVu(long id) => Tryouts.FirstOrDefault(t => t.Id == id) ?? throw new Refus("introuvable", "Ce try-out n'existe pas.", 404);

	/// <summary>Le niveau de recruteur du compte : « complet » (administration), « equipe », ou un refus.</summary>
	string NiveauRecruteur(Compte c) => c.Admin == "complet" ? "complet" : Recruteurs.Contains(c.Id) ? "equipe" : throw new Refus("interdit", "Réservé aux recruteurs du site.", 403);

	Equipe EquipeRecrutable(Compte moi, long id)
	{
		var e = Equipe(id);
		if (e.Capitaine is null && NiveauRecruteur(moi) != "complet") throw new Refus("interdit", "Une équipe sans capitaine demande le niveau complet.", 403, "equipe");
		return e;
	}

	Recrutement EtatRecrutement(Compte moi)
	{
		var niveau = NiveauRecruteur(moi);
		var equipes = Equipes.Select(e => new EquipeRecrutement(e.Id, e.Nom, e.Tag, e.Slug, e.Capitaine is null, e.Capitaine is { } c ? Membre(c).NomAffiche : null,
			e.Membres.Values.Count(Principal), e.Membres.Count, e.Membres.Values.Count(r => r is "coach" or "streamer"), e.Organisation is { } o ? Organisation(o).Nom : null)).ToList();
		var joueurs = Membres.Where(m => m.Roles.Contains("joueur")).OrderBy(m => EquipeDe(m) is not null).ThenBy(m => m.NomUtilisateur)
			.Select(m => new JoueurRecrutement(m.Id, m.NomUtilisateur, m.NomAffiche, m.Roles, RangNom(m.Carte.RangActuel), [.. Equipes.Where(e => e.Membres.ContainsKey(m.Id)).Select(e => e.Nom)])).ToList();
		return new Recrutement(niveau, niveau == "complet", equipes, joueurs, new ChoixRecrutement(PostesRecrutement, FormatsTryout), [.. Enumerable.Reverse(HistoriqueRecrutement)]);
	}

	static string? RangNom(string? rang) => Array.IndexOf(Paliers, rang) is var i and >= 0 ? NomsRangs[i] : null;

	void Historique(string action, Compte par, Compte joueur, Equipe e, string poste, long? tryout) =>
		HistoriqueRecrutement.Add(new(action, par.NomAffiche, joueur.NomAffiche, e.Nom, poste, tryout, DateTimeOffset.UtcNow));

	IReadOnlyList<RequisJoueur> Requis(Compte c) =>
	[
		new("riot", "Compte Riot lié", c.RiotId is not null),
		new("discord", "Compte Discord lié", c.Discord is not null),
		new("fiche", "Fiche de joueur remplie", c.Carte.PostePrincipal is not null),
	];

	ManagerEquipe Manager(long id, DateTimeOffset le) => new(Resume(Membre(id)), le, le);

	EquipeSansCapitaine SansCapitaine(Equipe e) => new(Resume(e), e.CodeInvitation ?? "", e.Organisation is { } o ? Breve(Organisation(o)) : null!,
		e.DemandeOrganisation is { } d ? Breve(Organisation(d)) : null, e.CreeeLe);

	static OrganisationBreve Breve(Organisation o) => new(o.Id, o.Slug, o.Nom, o.Tag, null);

	/// <summary>Une équipe neuve sans capitaine ; le premier qui entre avec son code le devient.</summary>
	Equipe EquipeSansCapitaine(Compte par, string? nom, string? tag, string? description)
	{
		nom = (nom ?? "").Trim();
		tag = (tag ?? "").Trim().ToUpperInvariant();
		if (nom.Length is < 2 or > 32) throw new Refus("nom_invalide", "Le nom fait de 2 à 32 caractères.", 400, "nom");
		if (tag.Length is < 2 or > 3 || !tag.All(char.IsAsciiLetterOrDigit)) throw new Refus("tag_invalide", "Le tag fait 2 ou 3 lettres ou chiffres, comme dans League of Legends.", 400, "tag");
		if (Equipes.Any(e => string.Equals(e.Nom, nom, StringComparison.OrdinalIgnoreCase) || e.Slug == Slug(nom))) throw new Refus("nom_pris", "Une équipe porte déjà ce nom.", 409, "nom");
		var e = new Equipe { Id = NouvelId(), Slug = Slug(nom), Nom = nom, Tag = tag, Description = (description ?? "").Trim(), CreePar = par.Id, CodeInvitation = $"{tag}-{Random.Shared.Next(1000, 10000)}" };
		Equipes.Add(e);
		return e;
	}

	EquipeDetail Gestion(Equipe e, Compte moi)
	{
		if (!DeLEquipe(moi, e)) throw new Refus("interdit", "Tu n'es ni membre ni manager de cette équipe.", 403);
		var capitaine = e.Capitaine == moi.Id;
		var gere = Gere(moi, e);
		var membres = e.Membres.Select(m => new Membre(Resume(Membre(m.Key)), Poste(m.Value), e.Capitaine == m.Key, false, Membre(m.Key).Carte.PostePrincipal ?? "", e.CreeeLe)).ToList();
		var invites = e.InvitationsEnvoyees.Select(i => new Membre(Resume(Membre(i.Key)), i.Value, false, true, "", e.CreeeLe)).ToList();
		return new EquipeDetail(Resume(e), e.Description, "", "", membres, membres.Count(m => m.Role == "main") >= 5, [], [], "", "", null, "", new PlageScrims(false, null, null), [], "na1",
			[.. CommanditairesDe("equipe", e.Id).Select(c => new Commanditaire(c.Nom, c.Logo ?? ""))], [], gere ? e.CodeInvitation : null, null, Invites: invites,
			Peut: new DroitsEquipe(capitaine, gere, gere, capitaine, gere, capitaine, gere), MonRole: capitaine ? "capitaine" : e.Managers.ContainsKey(moi.Id) ? "manager" : Poste(e.Membres[moi.Id]),
			Managers: [.. e.Managers.Select(m => Manager(m.Key, m.Value))], ManagersInvites: [.. e.ManagersInvites.Select(m => Manager(m.Key, m.Value))]);
	}

	void RoutesOutilsEquipes(RouteGroupBuilder g)
	{
		// ---- Try-outs et revues ----
		g.MapGet("try-outs", (HttpContext h) =>
		{
			var moi = Qui(h);
			var gerees = Equipes.Where(e => Gere(moi, e)).Select(e => new EquipeGeree(e.Id, e.Nom, e.Tag, e.ObjectifsGardes)).ToList();
			return new ListeTryouts([.. Tryouts.Where(t => t.Joueur != moi.Id && DeLEquipe(moi, Equipe(t.Equipe))).OrderByDescending(t => t.CreeLe).Select(t => Ligne(t, moi))],
				[.. Tryouts.Where(t => t.Joueur == moi.Id).OrderByDescending(t => t.CreeLe).Select(t => Ligne(t, moi))], gerees,
				new ChoixTryouts(FormatsTryout, ["oui", "non", "revoir"], ["ouvert", "accepte", "refuse", "ferme"]));
		});
		g.MapGet("try-outs/joueurs", (HttpContext h) =>
		{
			var moi = Qui(h);
			if (!Equipes.Any(e => Gere(moi, e))) throw new Refus("interdit", "Réservé à qui gère une équipe.", 403);
			return new JoueursATester([.. Membres.Where(m => m != moi).OrderByDescending(m => m.ChercheEquipe).ThenBy(m => m.NomUtilisateur)
				.Select(m => new JoueurATester(m.NomUtilisateur, m.NomAffiche, EquipeDe(m)?.Nom, RangNom(m.Carte.RangActuel), m.ChercheEquipe))]);
		});
		g.MapPost("try-outs", (HttpContext h, NouveauTryout n) =>
		{
			var moi = Qui(h);
			var e = EquipeGeree(moi, n.Equipe);
			var t = NouveauTryout(moi, e, n.Joueur, n.Format, n.Objectifs, "main");
			if (n.GarderSous?.Trim() is { Length: > 0 } nom && t.Objectifs.Count > 0)
			{
				e.ObjectifsGardes.RemoveAll(o => string.Equals(o.Nom, nom, StringComparison.OrdinalIgnoreCase));
				e.ObjectifsGardes.Add(new ObjectifsGardes(NouvelId(), nom, t.Objectifs));
			}
			return Detail(t, moi);
		});
		g.MapGet("try-outs/{id:long}", (HttpContext h, long id) => Detail(TryoutVu(id), Qui(h)));
		g.MapPost("try-outs/{id:long}/avis", (HttpContext h, long id, JsonObject o) =>
		{
			var moi = Qui(h);
			var t = TryoutVu(id);
			if (!Detail(t, moi).PeutDonnerAvis) throw new Refus("interdit", "Tu ne peux pas donner d'avis sur ce try-out.", 403);
			var verdict = (string?)o["verdict"];
			if (verdict is not ("oui" or "non" or "revoir")) throw new Refus("verdict_invalide", "Choisis approuvé, pas approuvé ou à revoir.", 400, "verdict");
			var commentaire = ((string?)o["commentaire"] ?? "").Trim();
			if (commentaire.Length is < 10 or > 1500) throw new Refus("commentaire_court", "Le commentaire fait de 10 à 1500 caractères.", 400, "commentaire");
			var coches = o["objectifs"]?.AsArray().Select(x => (int?)x ?? -1).ToHashSet() ?? [];
			t.Avis[moi.Id] = new AvisTryout(verdict, commentaire, [.. t.Objectifs.Select((_, i) => coches.Contains(i))], IdNomDe(moi), DateTimeOffset.UtcNow);
			return Detail(t, moi);
		});
		g.MapPost("try-outs/{id:long}/parties", (HttpContext h, long id, JsonObject o) =>
		{
			var moi = Qui(h);
			var t = TryoutVu(id);
			if (t.Joueur == moi.Id || !DeLEquipe(moi, Equipe(t.Equipe))) throw new Refus("interdit", "Seule l'équipe relie des parties.", 403);
			var partie = ((string?)o["partie"] ?? "").Trim().ToUpperInvariant();
			if (!System.Text.RegularExpressions.Regex.IsMatch(partie, "^[A-Z]{2,4}[0-9]?_[0-9]{6,14}$")) throw new Refus("partie_invalide", "Un numéro de partie ressemble à NA1_5677646436.", 400, "partie");
			if (t.Parties.Contains(partie)) throw new Refus("deja_reliee", "Cette partie est déjà reliée.", 409, "partie");
			t.Parties.Add(partie);
			return Detail(t, moi);
		});
		g.MapDelete("try-outs/{id:long}/parties/{partie}", (HttpContext h, long id, string partie) =>
		{
			var moi = Qui(h);
			var t = TryoutVu(id);
			if (t.Joueur == moi.Id || !DeLEquipe(moi, Equipe(t.Equipe))) throw new Refus("interdit", "Seule l'équipe retire des parties.", 403);
			t.Parties.Remove(partie);
			return Detail(t, moi);
		});
		g.MapPost("try-outs/{id:long}/decision", (HttpContext h, long id, JsonObject o) =>
		{
			var moi = Qui(h);
			var t = TryoutVu(id);
			var e = Equipe(t.Equipe);
			if (!Detail(t, moi).PeutDecider) throw new Refus("interdit", "Seuls le capitaine et les managers décident, tant que le try-out est ouvert.", 403);
			var decision = (string?)o["decision"];
			if (decision is not ("accepte" or "refuse" or "ferme") || (t.Sorte == "revue" && decision != "ferme")) throw new Refus("decision_invalide", "Décision impossible.", 400, "decision");
			(t.Etat, t.DecideLe) = (decision, DateTimeOffset.UtcNow);
			if (decision == "accepte" && !e.Membres.ContainsKey(t.Joueur))
				(e.InvitationsEnvoyees[t.Joueur], t.InvitationEnvoyee) = (t.Poste, true);
			return Detail(t, moi);
		});

		// ---- Objectifs gardés et bloc-notes de l'équipe ----
		g.MapPost("equipes/{equipe:long}/objectifs-gardes", (HttpContext h, long equipe, JsonObject o) =>
		{
			var e = EquipeGeree(Qui(h), equipe);
			var nom = ((string?)o["nom"] ?? "").Trim();
			var lignes = o["lignes"]?.AsArray().Select(x => ((string?)x ?? "").Trim()).Where(x => x.Length > 0).Distinct().ToList() ?? [];
			if (nom.Length is 0 or > 40) throw new Refus("nom_invalide", "Donne un nom de 1 à 40 caractères.", 400, "nom");
			if (lignes.Count is 0 or > 15) throw new Refus("objectifs_invalides", "De 1 à 15 objectifs.", 400, "lignes");
			e.ObjectifsGardes.RemoveAll(x => string.Equals(x.Nom, nom, StringComparison.OrdinalIgnoreCase));
			e.ObjectifsGardes.Add(new ObjectifsGardes(NouvelId(), nom, lignes));
			return e.ObjectifsGardes;
		});
		g.MapDelete("objectifs-gardes/{id:long}", (HttpContext h, long id) =>
		{
			var moi = Qui(h);
			var e = Equipes.FirstOrDefault(e => e.ObjectifsGardes.Any(x => x.Id == id)) ?? throw new Refus("introuvable", "Cette liste n'existe plus.", 404);
			EquipeGeree(moi, e.Id).ObjectifsGardes.RemoveAll(x => x.Id == id);
			return Results.NoContent();
		});
		g.MapGet("equipes/{equipe:long}/notes/{joueur:long}", (HttpContext h, long equipe, long joueur) =>
		{
			var moi = Qui(h);
			if (moi.Id == joueur || !DeLEquipe(moi, Equipe(equipe))) throw new Refus("interdit", "Le bloc-notes est à l'équipe seulement.", 403);
			return new NotesEquipe(Notes(equipe, joueur));
		});
		g.MapPost("equipes/{equipe:long}/notes/{joueur:long}", (HttpContext h, long equipe, long joueur, JsonObject o) =>
		{
			var moi = Qui(h);
			if (moi.Id == joueur || !DeLEquipe(moi, Equipe(equipe))) throw new Refus("interdit", "Le bloc-notes est à l'équipe seulement.", 403);
			Membre(joueur);
			var texte = ((string?)o["texte"] ?? "").Trim();
			if (texte.Length is < 2 or > 1000) throw new Refus("texte_invalide", "Une note fait de 2 à 1000 caractères.", 400, "texte");
			NotesEquipes.Add((NouvelId(), equipe, joueur, new NoteEquipe(0, texte, moi.NomAffiche, DateTimeOffset.UtcNow), moi.Id));
			return new NotesEquipe(Notes(equipe, joueur));
		});
		g.MapDelete("notes-equipe/{id:long}", (HttpContext h, long id) =>
		{
			var moi = Qui(h);
			var n = NotesEquipes.FirstOrDefault(n => n.Id == id);
			if (n.Id == 0) throw new Refus("introuvable", "Cette note n'existe plus.", 404);
			if (n.Auteur != moi.Id && !Gere(moi, Equipe(n.Equipe))) throw new Refus("interdit", "Seuls son auteur, le capitaine et les managers retirent une note.", 403);
			NotesEquipes.RemoveAll(x => x.Id == id);
			return Results.NoContent();
		});

		// ---- Recrutement ----
		g.MapGet("recrutement", (HttpContext h) => EtatRecrutement(Qui(h)));
		g.MapPost("recrutement/try-out", (HttpContext h, TryoutRecrutement r) =>
		{
			var moi = Qui(h);
			var e = EquipeRecrutable(moi, r.Equipe);
			if (!PostesRecrutement.Contains(r.Poste)) throw new Refus("poste_invalide", "Poste inconnu.", 400, "poste");
			var t = NouveauTryout(moi, e, r.Joueur, r.Format, r.Objectifs, r.Poste);
			Historique("tryout", moi, Membre(t.Joueur), e, r.Poste, t.Id);
			return new TryoutRecrutementFait(t.Id);
		});
		g.MapPost("recrutement/ajout", (HttpContext h, ActionRecrutement a) =>
		{
			var moi = Qui(h);
			var e = EquipeRecrutable(moi, a.Equipe);
			var j = Designe(a.Joueur);
			if (!PostesRecrutement.Contains(a.Poste)) throw new Refus("poste_invalide", "Poste inconnu.", 400, "poste");
			if (e.Membres.ContainsKey(j.Id) || e.Managers.ContainsKey(j.Id)) throw new Refus("deja_membre", $"{j.NomAffiche} est déjà dans cette équipe.", 409, "joueur");
			var poste = a.Poste!;
			var reduit = poste == "main" && (j.RiotId is null || e.Membres.Values.Count(Principal) >= 5);
			if (reduit) poste = "sub";
			if (poste == "manager") e.Managers[j.Id] = DateTimeOffset.UtcNow; else e.Membres[j.Id] = poste switch { "main" => "joueur", "sub" => "remplacant", _ => poste };
			j.ChercheEquipe = false;
			Historique("ajout", moi, j, e, poste, null);
			return new AjoutRecrutementFait(j.Id, poste, reduit);
		});
		g.MapPost("recrutement/capitaine", (HttpContext h, JsonObject o) =>
		{
			var moi = Qui(h);
			if (NiveauRecruteur(moi) != "complet") throw new Refus("interdit", "Nommer un capitaine demande le niveau complet.", 403);
			var e = Equipe((long?)o["equipe"] ?? 0);
			var j = Designe((string?)o["joueur"]);
			var ancien = e.Capitaine;
			if (ancien is { } a) e.Membres[a] = "joueur";
			(e.Capitaine, e.Membres[j.Id]) = (j.Id, "capitaine");
			Historique("capitaine", moi, j, e, "main", null);
			return new CapitaineRecrutementFait(j.Id, ancien);
		});

		// ---- Managers, suivi, équipes sans capitaine, remplacement, gestion ----
		g.MapPost("equipes", (HttpContext h, JsonObject o) =>
		{
			var moi = Qui(h);
			if ((bool?)o["joueurBriberix"] != true) return Results.Ok(CreerEquipe(moi, (string?)o["nom"], (string?)o["tag"], (string?)o["description"]));
			var e = EquipeSansCapitaine(moi, (string?)o["nom"], (string?)o["tag"], (string?)o["description"]);
			e.Managers[moi.Id] = DateTimeOffset.UtcNow;
			return Results.Ok(new EquipeCreeManager(Resume(e), "manager", true, e.CodeInvitation, null));
		});
		g.MapPost("equipes/sans-capitaine", (HttpContext h, NouvelleEquipeSansCapitaine n) =>
		{
			var moi = Qui(h);
			var org = n.Organisation is { } id ? Organisations.FirstOrDefault(o => o.Id == id) ?? throw new Refus("introuvable", "Cette organisation n'existe pas.", 404, "organisation") : null;
			var e = EquipeSansCapitaine(moi, n.Nom, n.Tag, n.Description);
			// Une organisation que je gère prend l'équipe tout de suite ; une autre reçoit une demande.
			if (org is not null && org.Admins.Contains(moi.Id)) e.Organisation = org.Id; else e.DemandeOrganisation = org?.Id;
			return SansCapitaine(e);
		});
		g.MapGet("moi/equipes-sans-capitaine", (HttpContext h) =>
		{
			var moi = Qui(h);
			return Equipes.Where(e => e.CreePar == moi.Id && e.Capitaine is null).Select(SansCapitaine).ToList();
		});
		g.MapDelete("moi/equipes-sans-capitaine/{id:long}", (HttpContext h, long id) =>
		{
			var moi = Qui(h);
			var e = Equipe(id);
			if (e.CreePar != moi.Id || e.Capitaine is not null) throw new Refus("interdit", "Seule une équipe que tu as créée, encore sans capitaine, se supprime ici.", 403);
			Equipes.Remove(e);
			return Results.NoContent();
		});
		g.MapPost("equipes/{equipe:long}/managers", (HttpContext h, long equipe, JsonObject o) =>
		{
			var moi = Qui(h);
			var e = Equipe(equipe);
			if (e.Capitaine != moi.Id) throw new Refus("interdit", "Seul le capitaine peut inviter un manager.", 403);
			var j = Designe((string?)o["joueur"]);
			if (e.Membres.ContainsKey(j.Id) || e.Managers.ContainsKey(j.Id) || e.ManagersInvites.ContainsKey(j.Id)) throw new Refus("deja_la", $"{j.NomAffiche} est déjà dans l'équipe, manager ou invité.", 409, "joueur");
			if (j.Discord is null) throw new Refus("discord_requis", $"{j.NomAffiche} doit d'abord lier son compte Discord.", 409, "joueur");
			e.ManagersInvites[j.Id] = DateTimeOffset.UtcNow;
			Notifier(j, "Invitation de manager", $"{e.Nom} te veut comme manager.", new LienApp("missives"), "invitation");
			return Results.NoContent();
		});
		g.MapDelete("equipes/{equipe:long}/managers/invitations/{joueur:long}", (HttpContext h, long equipe, long joueur) =>
		{
			var e = Equipe(equipe);
			if (e.Capitaine != Qui(h).Id) throw new Refus("interdit", "Seul le capitaine gère les invitations de managers.", 403);
			if (!e.ManagersInvites.Remove(joueur)) throw new Refus("introuvable", "Cette invitation n'existe plus.", 404);
			return Results.NoContent();
		});
		g.MapDelete("equipes/{equipe:long}/managers/{joueur:long}", (HttpContext h, long equipe, long joueur) =>
		{
			var moi = Qui(h);
			var e = Equipe(equipe);
			if (e.Capitaine != moi.Id && moi.Id != joueur) throw new Refus("interdit", "Seul le capitaine retire un manager.", 403);
			if (!e.Managers.Remove(joueur)) throw new Refus("introuvable", "Ce membre n'est pas manager de l'équipe.", 404);
			return Results.NoContent();
		});
		g.MapPost("equipes/{equipe:long}/remplacement", (HttpContext h, long equipe, JsonObject o) =>
		{
			var e = EquipeGeree(Qui(h), equipe);
			long sortant = (long?)o["sortant"] ?? 0, entrant = (long?)o["entrant"] ?? 0;
			if (!e.Membres.TryGetValue(sortant, out var rs) || !Principal(rs) || e.Capitaine == sortant) throw new Refus("sortant_invalide", "Celui qui sort est un joueur principal, pas le capitaine.", 400, "sortant");
			if (e.Membres.GetValueOrDefault(entrant) != "remplacant") throw new Refus("entrant_invalide", "Celui qui entre est un remplaçant de l'équipe.", 400, "entrant");
			(e.Membres[sortant], e.Membres[entrant]) = ("remplacant", "joueur");
			return Results.NoContent();
		});
		g.MapGet("equipes/{id:long}/gestion", (HttpContext h, long id) => GestionEquipe(EquipeVivante(id), Qui(h)));
		g.MapGet("manager/equipes", (HttpContext h) =>
		{
			var moi = Qui(h);
			return Equipes.Where(e => Gere(moi, e)).Select(e => new SuiviEquipe(Resume(e), e.Capitaine == moi.Id ? "capitaine" : "manager",
				[.. e.Membres.Select(m => Membre(m.Key) is var c && Requis(c) is var r
					? new SuiviJoueur(Resume(c), Poste(m.Value), r, r.Count(x => !x.Fait), e.RelancesSuivi.TryGetValue(c.Id, out var le) ? le : null) : null!)])).ToList();
		});
		g.MapPost("manager/equipes/{equipe:long}/relancer", (HttpContext h, long equipe, JsonObject o) =>
		{
			var e = EquipeGeree(Qui(h), equipe);
			var j = Membre((long?)o["joueur"] ?? 0);
			if (!e.Membres.ContainsKey(j.Id)) throw new Refus("introuvable", "Ce joueur n'est pas dans l'équipe.", 404);
			if (Requis(j).All(x => x.Fait)) throw new Refus("profil_complet", "Son profil est déjà complet.", 409);
			if (e.RelancesSuivi.TryGetValue(j.Id, out var le) && DateTimeOffset.UtcNow - le < TimeSpan.FromHours(12)) throw new Refus("trop_tot", "Il a déjà été relancé il y a moins de 12 heures.", 429);
			e.RelancesSuivi[j.Id] = DateTimeOffset.UtcNow;
			return Results.NoContent();
		});

		// ---- Mes disponibilités, celles d'une équipe, et le tableau qu'on en dresse ----
		g.MapGet("moi/disponibilites", (HttpContext h) => Qui(h).Dispos);
		g.MapPut("moi/disponibilites", (HttpContext h, Disponibilites d) =>
		{
			var moi = Qui(h);
			return moi.Dispos = VerifierDispos(d);
		});
		g.MapGet("equipes/{equipe:long}/disponibilites/moi", (HttpContext h, long equipe) =>
		{
			var moi = Qui(h);
			EquipeDesDispos(moi, equipe);
			return DisposPour(moi, equipe);
		});
		// Rien de coché efface le réglage de l'équipe : elle reprend mes disponibilités habituelles.
		g.MapPut("equipes/{equipe:long}/disponibilites/moi", (HttpContext h, long equipe, Disponibilites d) =>
		{
			var moi = Qui(h);
			EquipeDesDispos(moi, equipe);
			if (d.Creneaux.Count == 0 && d.Dates.Count == 0) moi.DisposEquipes.Remove(equipe); else moi.DisposEquipes[equipe] = VerifierDispos(d);
			return DisposPour(moi, equipe);
		});
		g.MapGet("equipes/{equipe:long}/disponibilites", (HttpContext h, long equipe) =>
		{
			var moi = Qui(h);
			var e = EquipeDesDispos(moi, equipe);
			return (e is null ? [moi] : e.Membres.Keys.Select(Membre)).Select(c => new DisponibilitesMembre(Resume(c), DisposPour(c, equipe))).ToList();
		});
		g.MapGet("disponibilites", (HttpContext h, string? rang, string? dispo, string? poste, int? jour, string? voir) =>
		{
			Qui(h);
			var filtres = new FiltresDispos(rang, dispo, poste, jour, voir);
			bool Voir(string quoi) => voir is null || voir == quoi;
			int Ordre(string? r) => Array.IndexOf(Paliers, r);
			var joueurs = !Voir("joueurs") ? [] : Membres.Where(m => m.ChercheEquipe && (rang is null || m.Carte.RangActuel == rang) && (dispo is null || EtatDispo(m).Dispo == dispo)
					&& (poste is null || m.Carte.PostePrincipal == poste || m.Carte.PosteSecondaire == poste) && (jour is null || m.Dispos.Creneaux.Any(c => c.Jour == jour)))
				.OrderByDescending(m => Ordre(m.Carte.RangActuel))
				.Select(m => new JoueurDispo(m.Id, m.NomUtilisateur, m.NomAffiche, m.Carte.RangActuel ?? "unranked", RangNom(m.Carte.RangActuel) ?? "Non classé", "",
					new[] { m.Carte.PostePrincipal, m.Carte.PosteSecondaire }.OfType<string>().ToList(), "equipe", EquipeDe(m) is not null, EtatDispo(m).Dispo, EtatDispo(m).Jusquau,
					m.Dispos.Resume ?? "", [])).ToList();
			var cherchent = Equipes.Where(e => e.Membres.Values.Count(Principal) < 5).ToList();
			var equipes = !Voir("equipes") ? [] : cherchent.Select(e => new EquipeDispo(e.Id, e.Nom, e.Tag, e.Slug, null,
				e.Organisation is { } o ? new OrganisationLien(Organisation(o).Nom, Organisation(o).Slug) : null, null, null, e.Membres.Values.Count(Principal), 5 - e.Membres.Values.Count(Principal),
				poste is null ? null : [poste])).ToList();
			var organisations = !Voir("organisations") ? [] : Organisations.Where(o => cherchent.Any(e => e.Organisation == o.Id))
				.Select(o => new OrganisationDispo(o.Slug, o.Nom, [.. cherchent.Where(e => e.Organisation == o.Id).Select(e => e.Nom)], Equipes.Count(e => e.Organisation == o.Id && e.Capitaine is null))).ToList();
			var coachs = !Voir("coachs") ? [] : CoachsDispo(rang, poste, jour);
			return new TableauDispos(filtres, new ChoixDispos([.. Paliers.Select((r, i) => new CleNomDispo(r, NomsRangs[i]))], ["oui", "non", "inconnu"], ["top", "jungle", "mid", "adc", "support"],
				[0, 1, 2, 3, 4, 5, 6], ["joueurs", "equipes", "organisations", "coachs"]), joueurs, equipes, organisations, coachs);
		});
	}
}
