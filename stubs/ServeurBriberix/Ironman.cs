// Stand-in du serveur BRIBERIX : l'Ironman. Les compétitions (liste, fiche, création, bannière, limites),
// l'inscription (gratuite, sur un billet en réserve, sinon à payer : l'adresse de paiement pointe ce stand-in,
// qui n'encaisse rien, et l'inscription attend), le tableau et le code des matchs, le skin et le gain de fin,
// les billets offerts et donnés entre joueurs (tirés de la réserve de billets de chacun), les équipes Ironman,
// le ladder, la saison, les régions et les séries, calculés des compétitions terminées.
using System.Text.Json.Nodes;
using garnevan.sydario.com.Services.Api;
using garnevan.sydario.com.Services.Api.Simulation;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Routing;

namespace ServeurBriberix;

/// <summary>Une inscription à un Ironman : un joueur (1v1) ou une équipe, payée ou pas encore.</summary>
public sealed class EntreeIronman
{
	public long Id, Capitaine;
	public List<long> Joueurs = [];
	public string? NomEquipe, Etat, Paiement;
	/// <summary>« inscrit » ou « a_payer ».</summary>
	public string Statut = "inscrit";
	/// <summary>Payée d'un billet de la réserve : annulée, le billet y revient.</summary>
	public bool SurBillet;
	public List<string> Champions = [];
}

public sealed class IronmanMonde
{
	public long Id, Organisateur;
	public string Nom = "", Format = "1v1", Carte = "faille", Etat = "inscriptions", Banniere = "";
	public DateTimeOffset Debut;
	public int Places = 64, PrixCents;
	public bool StatsPerso, Maison;
	public ReglesIronman Regles = new();
	public List<EntreeIronman> Entrees = [];
	public List<List<MatchCupMonde>> Tours = [];
	public int BilletsOffertsDispo;
	public List<(string Nom, string Message, int Billets)> Donateurs = [];
	public HashSet<long> DemandesBillet = [];
	public Dictionary<long, MonSkinIronman> Skins = [];
	public HashSet<long> SkinsRecus = [];
	public Dictionary<long, string> Virements = [];
	/// <summary>Les gains que l'administration a marqués versés (admin/ironman/gains/{id}/verse), par joueur.</summary>
	public Dictionary<long, DateTimeOffset> Verses = [];
	public long? Serie;
	public long? Champion => Tours.Count > 0 && Tours[^1].Count == 1 ? Tours[^1][0].Gagnant : null;
	public int Taille => Format.Length > 0 && char.IsDigit(Format[0]) ? Format[0] - '0' : 1;
}

public sealed class EquipeIronmanMonde
{
	public long Id, Capitaine;
	public string Nom = "", Tag = "", Format = "2v2", Code = "";
	public List<long> Joueurs = [];
}

/// <summary>Un billet Ironman donné par un joueur à un autre, tiré de sa réserve.</summary>
public sealed class BilletDonneMonde
{
	public long Id, De, A;
	public List<string> Formats = [];
	public long? Ironman;
	public string Statut = "ouvert", Message = "", Signature = "";
	public string? Coequipier;
	public DateTimeOffset Recu = Monde.Maintenant;
}

public sealed record SerieIronmanMonde(long Id, string Nom, string Format, string Carte);

public sealed partial class Monde
{
	public readonly List<IronmanMonde> Ironmans = [];
	public readonly List<EquipeIronmanMonde> EquipesIronman = [];
	public readonly List<BilletDonneMonde> BilletsDonnes = [];
	public readonly List<SerieIronmanMonde> SeriesIronman = [];
	/// <summary>Les billets Ironman déjà payés que chaque compte garde en réserve.</summary>
	public readonly Dictionary<long, int> BilletsEnReserve = [];

	static readonly string[] FormatsIronman = ["1v1", "2v2", "3v3", "4v4", "5v5"];

	IronmanMonde Ironman(long id) => Ironmans.FirstOrDefault(i => i.Id == id) ?? throw new Refus("introuvable", "Cette compétition n'existe pas.", 404);

	static EntreeIronman? EntreeDe(IronmanMonde i, Compte moi) => i.Entrees.FirstOrDefault(e => e.Joueurs.Contains(moi.Id));

	bool GereIronman(Compte moi, IronmanMonde i) => i.Organisateur == moi.Id || moi.Admin == "complet";

	/// <summary>Le nom d'une inscription : son équipe, ou le nom d'utilisateur du joueur (que le tableau compare au joueur connecté).</summary>
	string NomEntree(EntreeIronman e) => e.NomEquipe ?? Membre(e.Joueurs[0]).NomUtilisateur;

	CampIronman? Camp(IronmanMonde i, long? entree) => i.Entrees.FirstOrDefault(e => e.Id == entree) is { } e
		? new CampIronman(e.Id, NomEntree(e), [.. e.Joueurs.Select(j => new InscritIronman(Membre(j).NomUtilisateur, Membre(j).RiotId ?? ""))]) : null;

	IReadOnlyList<MatchIronman> TableauIronman(IronmanMonde i) => [.. i.Tours.SelectMany(t => t).Select(m => new MatchIronman(m.Tour, m.Idx, Camp(i, m.A)!, Camp(i, m.B)!, m.Gagnant,
		i.Regles.Series == "bo3" ? 3 : 1, m.Code!, m.Gagnant is null ? [] : [new PartieIronman(new PointsMatch(m.Gagnant == m.A ? 1 : 0, m.Gagnant == m.B ? 1 : 0), m.Gagnant, false, [])],
		new PointsMatch(m.Gagnant == m.A ? 1 : 0, m.Gagnant == m.B ? 1 : 0)))];

	static string Resume(ReglesIronman r, string carte) => string.Join(" · ", new[]
	{
		carte == "aram" ? "ARAM" : r.VoieMilieu == true ? "voie du milieu" : "Faille", r.ChampionsBrules == true ? "champions brûlés" : null,
		r.Series is { } s ? s.ToUpperInvariant() : null, r.EloMax is { } max ? $"jusqu'à {max}" : null,
	}.Where(x => x is not null));

	PlacesIronman PlacesDe(IronmanMonde i)
	{
		var unite = i.Taille == 1 ? "joueurs" : "équipes";
		var restantes = i.Places - i.Entrees.Count;
		return new PlacesIronman(i.Places, unite, restantes, $"{restantes} {unite} de plus sur {i.Places}", restantes <= 4);
	}

	PotIronman PotDe(IronmanMonde i, int payes)
	{
		var brut = i.PrixCents * payes;
		var net = brut * 85 / 100;
		return new PotIronman(brut, net, [new PartPot("1re", 60, net * 60 / 100), new PartPot("2e", 25, net * 25 / 100), new PartPot("site", 15, brut - net * 85 / 100)]);
	}

	int PlacesPayees(IronmanMonde i) => i.Entrees.Where(e => e.Statut == "inscrit").Sum(e => e.Joueurs.Count);

	/// <summary>Les joueurs des deux finalistes de chaque compétition terminée, avec leur place.</summary>
	IEnumerable<(IronmanMonde Ironman, EntreeIronman Entree, long Joueur, int Place)> Laureats() =>
		from i in Ironmans where i.Etat == "termine" && i.Champion is not null
		from e in i.Entrees where e.Id == i.Tours[^1][0].A || e.Id == i.Tours[^1][0].B
		from j in e.Joueurs
		select (i, e, j, e.Id == i.Champion ? 1 : 2);

	/// <summary>Le gain d'un lauréat : le joueur le voit (MonGain), l'administration le verse (admin/ironman/gains).</summary>
	MonGainIronman GainDe(IronmanMonde i, long joueur, int place)
	{
		var pot = PotDe(i, PlacesPayees(i));
		return new MonGainIronman(place, place == 1 ? pot.Parts[0].Cents : pot.Parts[1].Cents, place == 2 && i.Regles.DeuxiemePlace is "skin" ? "skin" : "argent",
			i.Verses.ContainsKey(joueur) ? "verse" : "du", i.Virements.ContainsKey(joueur));
	}

	/// <summary>Le numéro d'un gain : celui de l'inscription, et le rang du joueur dans l'équipe.</summary>
	static long IdGain(EntreeIronman e, long joueur) => e.Id * 10 + e.Joueurs.IndexOf(joueur);

	IronmanResume ResumeIronman(IronmanMonde i) => new(i.Id, i.Nom, i.Format, i.Carte, i.Debut, i.Places, i.Entrees.Count, new PrixIronman(i.PrixCents, "CAD"),
		new OrganisateurIronman(Membre(i.Organisateur).NomAffiche, i.Maison), i.Etat, i.Banniere, Resume(i.Regles, i.Carte),
		PotDe(i, i.Places * i.Taille).NetCents, PlacesPayees(i), 2 * i.Taille, PlacesDe(i), i.Regles.Preset == "vrai", i.Regles.Intro, i.Regles.IntroVideo, i.Regles.CadeauOrganisateur, i.Regles.Don);

	IronmanDetail DetailIronman(IronmanMonde i, Compte moi)
	{
		var mienne = EntreeDe(i, moi);
		var place = i.Champion is { } ch ? (EntreeDe(i, moi)?.Id == ch ? 1 : i.Tours[^1][0] is var f && mienne is not null && (f.A == mienne.Id || f.B == mienne.Id) ? 2 : 0) : 0;
		var pot = PotDe(i, PlacesPayees(i));
		return new IronmanDetail(i.Id, i.Nom, i.Format, i.Carte, i.Debut, i.Places, i.Entrees.Count, new PrixIronman(i.PrixCents, "CAD"),
			new OrganisateurIronman(Membre(i.Organisateur).NomAffiche, i.Maison), i.Etat, i.Banniere, i.Regles, pot,
			[.. i.Entrees.SelectMany(e => e.Joueurs).Select(j => new InscritIronman(Membre(j).NomAffiche, Membre(j).RiotId ?? ""))], TableauIronman(i),
			mienne?.Statut == "inscrit", GereIronman(moi, i), i.StatsPerso, mienne?.Champions ?? [], PotDe(i, i.Places * i.Taille).NetCents, PlacesPayees(i), 2 * i.Taille,
			mienne is null ? null! : new MonInscriptionIronman(mienne.Id, mienne.Statut, mienne.Capitaine == moi.Id, null,
				[.. mienne.Joueurs.Select(j => new JoueurInscrit(j, Membre(j).NomAffiche))], mienne.Paiement),
			0, i.Skins.GetValueOrDefault(moi.Id)!,
			place == 0 || i.Etat != "termine" ? null! : GainDe(i, moi.Id, place),
			PlacesDe(i), i.Regles.Preset == "vrai", i.Regles.Intro, i.Regles.IntroVideo, i.Regles.CadeauOrganisateur, i.Regles.Don,
			new BilletsOfferts(i.BilletsOffertsDispo > 0, i.DemandesBillet.Contains(moi.Id) ? "attente" : "", [.. i.Donateurs.Select(d => new DonateurBillets(d.Nom, d.Message, d.Billets))]),
			GereIronman(moi, i) ? new BilanIronman([new LigneBilan("Joueurs", "billets payés", pot.BrutCents, "entree"), new LigneBilan("Gagnants", "prix", -(pot.Parts[0].Cents + pot.Parts[1].Cents), "sortie")], i.Etat != "termine") : null!,
			BilletsEnReserve.GetValueOrDefault(moi.Id));
	}

	/// <summary>Inscrit une entrée : gratuite, sur un billet de la réserve de chacun, sinon à payer.</summary>
	ResultatAchat Inscrire(HttpContext h, IronmanMonde i, EntreeIronman e)
	{
		if (i.Etat != "inscriptions") throw new Refus("inscriptions_fermees", "Les inscriptions sont fermées.", 409);
		if (i.Entrees.Count >= i.Places) throw new Refus("complet", "La compétition est complète.", 409);
		if (e.Joueurs.FirstOrDefault(j => i.Entrees.Any(x => x.Joueurs.Contains(j))) is var deja and not 0) throw new Refus("deja_inscrit", $"{Membre(deja).NomAffiche} est déjà inscrit.", 409);
		if (e.Joueurs.Count != i.Taille) throw new Refus("equipe_incomplete", $"Il faut {i.Taille} joueurs.", 422, "coequipiers");
		e.Id = NouvelId();
		i.Entrees.Add(e);
		if (i.PrixCents > 0 && e.Joueurs.All(j => BilletsEnReserve.GetValueOrDefault(j) > 0))
		{
			foreach (var j in e.Joueurs) BilletsEnReserve[j]--;
			e.SurBillet = true;
		}
		else if (i.PrixCents > 0)
		{
			e.Statut = "a_payer";
			return new ResultatAchat("a_payer", AdressePaiement(h, "ironman", e.Id), e.Id.ToString(), e.Id);
		}
		if (i.Entrees.Count >= i.Places) i.Etat = "complet";
		return new ResultatAchat("inscrit", "", null, e.Id);
	}

	void Desinscrire(IronmanMonde i, EntreeIronman e)
	{
		i.Entrees.Remove(e);
		if (e.SurBillet) foreach (var j in e.Joueurs) BilletsEnReserve[j] = BilletsEnReserve.GetValueOrDefault(j) + 1;
		if (i.Etat == "complet") i.Etat = "inscriptions";
	}

	/// <summary>Les compétitions terminées d'un format et d'une carte : pour chaque joueur, ses matchs et ses titres.</summary>
	IEnumerable<(Compte Joueur, IronmanMonde Ironman, EntreeIronman Entree)> Participations(string? format = null, string? carte = null) =>
		Ironmans.Where(i => i.Etat == "termine" && (format is null || i.Format == format) && (carte is null || i.Carte == carte))
			.SelectMany(i => i.Entrees.SelectMany(e => e.Joueurs.Select(j => (Membre(j), i, e))));

	static (int V, int D) Bilan(IronmanMonde i, EntreeIronman e)
	{
		var matchs = i.Tours.SelectMany(t => t).Where(m => (m.A == e.Id || m.B == e.Id) && m.A is not null && m.B is not null && m.Gagnant is not null).ToList();
		return (matchs.Count(m => m.Gagnant == e.Id), matchs.Count(m => m.Gagnant != e.Id));
	}

	/// <summary>Les points de saison, comme la page le dit : 1 par victoire, 10 pour une 1re place, 5 pour une 2e.</summary>
	static int PointsIronman(IronmanMonde i, EntreeIronman e) => Bilan(i, e).V + (i.Champion == e.Id ? 10 : Deuxieme(i, e) ? 5 : 0);

	static bool Deuxieme(IronmanMonde i, EntreeIronman e) => i.Champion is { } c && c != e.Id && i.Tours[^1][0] is var f && (f.A == e.Id || f.B == e.Id);

	/// <summary>Les points du ladder, partie par partie : le gagnant détruit trois tours, un inhibiteur et le nexus (8 points) ;
	/// le perdant marque ce qu'il a détruit (les tours de l'autre, de 0 à 4 points).</summary>
	static int PointsLadder(IronmanMonde i, EntreeIronman e) => i.Tours.SelectMany(t => t)
		.Where(m => (m.A == e.Id || m.B == e.Id) && m.A is not null && m.B is not null && m.Gagnant is not null).Sum(m => m.Gagnant == e.Id ? 8 : (int)((m.A!.Value + m.B!.Value) % 5));

	List<LigneSaisonIronman> ClassementIronman(string? format, string? carte) =>
		[.. Participations(format, carte).GroupBy(p => p.Joueur).Select(g => (j: g.Key, pts: g.Sum(p => PointsIronman(p.Ironman, p.Entree)),
			v: g.Sum(p => Bilan(p.Ironman, p.Entree).V), d: g.Sum(p => Bilan(p.Ironman, p.Entree).D), t: g.Count(p => p.Ironman.Champion == p.Entree.Id),
			dx: g.Count(p => Deuxieme(p.Ironman, p.Entree)), n: g.Count()))
			.OrderByDescending(x => x.pts).ThenByDescending(x => x.v)
			.Select((x, r) => new LigneSaisonIronman(r + 1, x.j.NomAffiche, x.j.RiotId, x.pts, x.v, x.d, x.v + x.d, x.t, x.dx, x.n, r < 8))];

	EquipeIronman VueEquipe(EquipeIronmanMonde e, Compte moi) => new(e.Id, e.Nom, e.Tag, e.Format, e.Code, e.Capitaine == moi.Id, e.Format[0] - '0',
		[.. e.Joueurs.Select(j => new MembreEquipeIronman(j, Membre(j).NomAffiche, Membre(j).RiotId ?? ""))]);

	MesEquipesIronman MesEquipes(Compte moi) => new(new ConditionsIronman(30, 20), [.. EquipesIronman.Where(e => e.Joueurs.Contains(moi.Id)).Select(e => VueEquipe(e, moi))]);

	EquipeIronmanMonde EquipeIronman(long id) => EquipesIronman.FirstOrDefault(e => e.Id == id) ?? throw new Refus("introuvable", "Cette équipe n'existe pas.", 404);

	static string CodeEquipe() => "IRON-" + Convert.ToHexString(Guid.NewGuid().ToByteArray())[..6];

	IronmanRef Ref(IronmanMonde i) => new(i.Id, i.Nom, i.Format, i.Carte, i.Debut, i.Etat);

	BilletDonne VueBillet(BilletDonneMonde b) => new(b.Id, Membre(b.De).NomAffiche, b.Message, b.Formats, b.Statut, null,
		b.Ironman is { } id ? Ref(Ironman(id)) : null, b.Coequipier,
		[.. Ironmans.Where(i => i.Etat == "inscriptions" && (b.Ironman is null || i.Id == b.Ironman) && (b.Formats.Count == 0 || b.Formats.Contains(i.Format))).Select(Ref)],
		b.Recu, Membre(b.A).NomAffiche);

	BilletDonneMonde BilletDonne(long id) => BilletsDonnes.FirstOrDefault(b => b.Id == id) ?? throw new Refus("introuvable", "Ce billet n'existe pas.", 404);

	Compte Joueur(string qui) => MembreNomme(qui.Trim()) ?? (long.TryParse(qui, out var id) ? Membres.FirstOrDefault(m => m.Id == id) : null)
		?? throw new Refus("joueur_inconnu", $"« {qui} » n'est pas un joueur du site.", 422, "joueur");

	void RoutesIronman(RouteGroupBuilder g)
	{
		g.MapGet("ironman", (HttpContext h, string? etat) =>
		{
			Qui(h);
			return Ironmans.Where(i => etat switch { "en-cours" => i.Etat == "en-cours", "termine" => i.Etat is "termine" or "annule", _ => i.Etat is "inscriptions" or "complet" })
				.OrderBy(i => i.Debut).Select(ResumeIronman).ToList();
		});
		g.MapGet("ironman/{id:long}", (HttpContext h, long id) => DetailIronman(Ironman(id), Qui(h)));
		g.MapPost("ironman", (HttpContext h, NouvelIronman n) =>
		{
			var moi = Qui(h);
			if (n.Nom.Trim().Length is < 3 or > 60) throw new Refus("nom_invalide", "Le nom fait de 3 à 60 caractères.", 422, "nom");
			if (!FormatsIronman.Contains(n.Format)) throw new Refus("format_invalide", "Format inconnu.", 422, "format");
			if (n.Carte is not ("faille" or "aram")) throw new Refus("carte_invalide", "La Faille ou ARAM.", 422, "carte");
			if (!DateTimeOffset.TryParse(n.Debut, out var debut) || debut < Maintenant) throw new Refus("debut_invalide", "Le début doit être dans le futur.", 422, "debut");
			if (n.Places is < 2 or > 256) throw new Refus("places_invalides", "De 2 à 256 places.", 422, "places");
			var i = new IronmanMonde { Id = NouvelId(), Organisateur = moi.Id, Nom = n.Nom.Trim(), Format = n.Format, Carte = n.Carte, Debut = debut, Places = n.Places,
				PrixCents = n.Regles.PrixCents ?? 0, StatsPerso = n.StatsPerso, Regles = n.Regles, Maison = moi.Admin == "complet" };
			Ironmans.Add(i);
			return new IronmanCree(i.Id);
		});
		g.MapPost("ironman/{id:long}/banniere", (HttpContext h, long id) =>
		{
			var i = Ironman(id);
			if (!GereIronman(Qui(h), i)) throw new Refus("interdit", "Seul l'organisateur change la bannière.", 403);
			i.Banniere = h.Request.Form.Files.Count > 0 ? $"uploads/ironman-{id}-{h.Request.Form.Files[0].FileName}" : "";
			return new JsonObject { ["banniere"] = i.Banniere };
		});
		g.MapPost("ironman/{id:long}/limites", (HttpContext h, long id) =>
		{
			var i = Ironman(id);
			if (!GereIronman(Qui(h), i)) throw new Refus("interdit", "Seul l'organisateur envoie la photo des limites.", 403);
			i.Regles = i.Regles with { ImageLimites = $"uploads/ironman-{id}-limites-{h.Request.Form.Files.FirstOrDefault()?.FileName}" };
			return new JsonObject { ["image"] = i.Regles.ImageLimites };
		});
		g.MapPost("ironman/{id:long}/inscription", (HttpContext h, long id, JsonObject o) =>
		{
			var moi = Qui(h);
			var i = Ironman(id);
			if (!Ironman_RegionPermise(i.Regles.Region, moi.RegionFiscale)) throw new Refus("region", "Ta région déclarée ne permet pas cette compétition.", 403);
			var e = new EntreeIronman { Capitaine = moi.Id, Joueurs = [moi.Id], Etat = (string?)o["etat"], Paiement = (string?)o["paiement"] };
			if (i.Taille > 1)
			{
				if ((long?)o["equipe"] is { } equipe)
				{
					var eq = EquipeIronman(equipe);
					if (eq.Capitaine != moi.Id || eq.Format != i.Format) throw new Refus("equipe_invalide", "Choisis une de tes équipes de ce format.", 422, "equipe");
					e.Joueurs = o["joueurs"] is JsonArray choisis ? [.. choisis.Select(x => (long)x!)] : [.. eq.Joueurs];
					if (e.Joueurs.Any(j => !eq.Joueurs.Contains(j))) throw new Refus("joueur_hors_equipe", "Ce joueur n'est pas de l'équipe.", 422, "joueurs");
					e.NomEquipe = eq.Nom;
				}
				else
				{
					e.Joueurs.AddRange((o["coequipiers"]?.AsArray() ?? []).Select(x => Joueur((string?)x ?? "").Id));
					e.NomEquipe = (string?)o["nomEquipe"] is { Length: > 0 } nom ? nom : $"Équipe de {moi.NomAffiche}";
				}
			}
			return Inscrire(h, i, e);
		});
		g.MapDelete("ironman/{id:long}/inscription", (HttpContext h, long id) =>
		{
			var (moi, i) = (Qui(h), Ironman(id));
			var e = EntreeDe(i, moi) ?? throw new Refus("pas_inscrit", "Tu n'es pas inscrit.", 409);
			if (i.Etat is not ("inscriptions" or "complet")) throw new Refus("lancee", "La compétition est lancée.", 409);
			Desinscrire(i, e);
			return Results.NoContent();
		});
		g.MapPost("ironman/{id:long}/inscription/{entree:long}/mon-billet", (HttpContext h, long id, long entree) =>
		{
			Qui(h);
			var e = Ironman(id).Entrees.FirstOrDefault(x => x.Id == entree) ?? throw new Refus("introuvable", "Cette inscription n'existe pas.", 404);
			return new ResultatAchat("a_payer", AdressePaiement(h, "ironman", e.Id), e.Id.ToString(), e.Id);
		});
		g.MapPost("ironman/{id:long}/inscription/{entree:long}/annuler-paiement", (HttpContext h, long id, long entree) =>
		{
			var (moi, i) = (Qui(h), Ironman(id));
			var e = i.Entrees.FirstOrDefault(x => x.Id == entree && x.Joueurs.Contains(moi.Id) && x.Statut == "a_payer") ?? throw new Refus("introuvable", "Aucun paiement en attente.", 404);
			Desinscrire(i, e);
			return new JsonObject { ["retiree"] = true };
		});
		g.MapPost("ironman/{id:long}/matchs/{tour:int}/{idx:int}/code", (HttpContext h, long id, int tour, int idx) =>
		{
			var (moi, i) = (Qui(h), Ironman(id));
			var m = i.Tours.SelectMany(t => t).FirstOrDefault(m => m.Tour == tour && m.Idx == idx) ?? throw new Refus("introuvable", "Ce match n'existe pas.", 404);
			if (EntreeDe(i, moi) is not { } e || (m.A != e.Id && m.B != e.Id)) throw new Refus("interdit", "Seuls les joueurs du match prennent le code.", 403);
			if (m.Gagnant is not null) throw new Refus("match_joue", "Ce match est déjà joué.", 409);
			m.Code ??= $"IRON{i.Id % 1000}{tour}{idx}-{Convert.ToHexString(Guid.NewGuid().ToByteArray())[..6]}";
			return new JsonObject { ["code"] = m.Code };
		});
		g.MapPost("ironman/{id:long}/remplacement", (HttpContext h, long id, JsonObject o) =>
		{
			var (moi, i) = (Qui(h), Ironman(id));
			var e = EntreeDe(i, moi) ?? throw new Refus("pas_inscrit", "Tu n'es pas inscrit.", 409);
			if (e.Capitaine != moi.Id) throw new Refus("capitaine_requis", "Le capitaine remplace un joueur.", 403);
			var sortant = (long?)o["sortant"] ?? 0;
			var entrant = Joueur((string?)o["entrant"] ?? "");
			if (!e.Joueurs.Contains(sortant)) throw new Refus("sortant_inconnu", "Ce joueur n'est pas inscrit avec toi.", 422, "sortant");
			if (i.Entrees.Any(x => x.Joueurs.Contains(entrant.Id))) throw new Refus("deja_inscrit", $"{entrant.NomAffiche} est déjà inscrit.", 409, "entrant");
			e.Joueurs[e.Joueurs.IndexOf(sortant)] = entrant.Id;
			return Results.NoContent();
		});
		g.MapGet("ironman/catalogue", (HttpContext h, string? carte) =>
		{
			var moi = Qui(h);
			return new CatalogueIronman([.. SimChampions.Liste.Select(c => new ChampionCatalogue(c, c, "", []))], [.. Objets.Select((o, k) => new ObjetCatalogue(1001 + k, o.Nom, ""))],
				[975, 1350, 1820], new OptionsIronman(true, moi.Admin == "complet" || BilletsEnReserve.GetValueOrDefault(moi.Id) > 0));
		});
		g.MapGet("ironman/skins/{champion}", (HttpContext h, string champion) =>
		{
			Qui(h);
			if (!SimChampions.Liste.Contains(champion)) throw new Refus("champion_inconnu", "Ce champion n'existe pas.", 404, "champion");
			return Skins(champion).Select(s => new SkinChampion(s.Num, s.Name, "")).ToList();
		});
		g.MapPost("ironman/{id:long}/skin", (HttpContext h, long id, JsonObject o) =>
		{
			var (moi, i) = (Qui(h), Ironman(id));
			if (EntreeDe(i, moi) is null) throw new Refus("pas_inscrit", "Tu n'es pas inscrit.", 409);
			if (i.Regles.DeuxiemePlace is not ("skin" or "cash-skin")) throw new Refus("sans_skin", "Cette compétition ne donne pas de skin.", 409);
			var rp = (int?)o["rp"] ?? 0;
			if (rp > (i.Regles.SkinValeurRp ?? 1350)) throw new Refus("skin_trop_cher", $"Le skin vaut {i.Regles.SkinValeurRp ?? 1350} RP au plus.", 422, "skin");
			i.Skins[moi.Id] = new MonSkinIronman((string?)o["champion"] ?? "", (int?)o["skin"] ?? 0, (string?)o["nom"], rp);
			return Results.NoContent();
		});
		g.MapPost("ironman/{id:long}/skin-recu", (HttpContext h, long id) =>
		{
			var (moi, i) = (Qui(h), Ironman(id));
			if (!i.Skins.ContainsKey(moi.Id)) throw new Refus("sans_skin", "Tu n'as pas de skin à recevoir.", 409);
			i.SkinsRecus.Add(moi.Id);
			return Results.NoContent();
		});
		g.MapPost("ironman/{id:long}/virement", (HttpContext h, long id, JsonObject o) =>
		{
			var (moi, i) = (Qui(h), Ironman(id));
			if (DetailIronman(i, moi).MonGain is not { Sorte: "argent" }) throw new Refus("sans_gain", "Tu n'as pas de gain à recevoir.", 409);
			if (!((string?)o["adresse"] ?? "").Contains('@')) throw new Refus("adresse_invalide", "Une adresse courriel Interac.", 422, "adresse");
			i.Virements[moi.Id] = (string)o["adresse"]!;
			return Results.NoContent();
		});
		// L'argent ne passe jamais ici : un cadeau ou des billets offerts restent à payer.
		g.MapPost("ironman/{id:long}/cadeau", (HttpContext h, long id, JsonObject o) =>
		{
			Qui(h);
			if ((int?)o["montantCents"] is not > 0) throw new Refus("montant_invalide", "Choisis un montant.", 422, "montantCents");
			return new ResultatAchat("a_payer", AdressePaiement(h, "cadeau", Ironman(id).Id));
		});
		g.MapPost("ironman/{id:long}/billets-offerts", (HttpContext h, long id, JsonObject o) =>
		{
			Qui(h);
			if ((o["pour"]?.AsArray().Count ?? (int?)o["quantite"] ?? 0) <= 0) throw new Refus("quantite_invalide", "Offre au moins un billet.", 422, "quantite");
			return new ResultatAchat("a_payer", AdressePaiement(h, "billets", Ironman(id).Id));
		});
		g.MapGet("ironman/amis-a-qui-offrir", (HttpContext h) =>
		{
			var moi = Qui(h);
			return new AmisAOffrir([.. Membres.Where(m => m != moi && m.RiotId is not null).Select(m => new AmiAOffrir(m.Id, m.RiotId!, m.NomAffiche))], []);
		});
		g.MapPost("ironman/{id:long}/billet-offert", (HttpContext h, long id) =>
		{
			var (moi, i) = (Qui(h), Ironman(id));
			if (EntreeDe(i, moi) is not null) throw new Refus("deja_inscrit", "Tu es déjà inscrit.", 409);
			if (i.BilletsOffertsDispo > 0 && !i.DemandesBillet.Contains(moi.Id))
			{
				i.BilletsOffertsDispo--;
				BilletsEnReserve[moi.Id] = BilletsEnReserve.GetValueOrDefault(moi.Id) + 1;
				return new JsonObject { ["statut"] = "accorde" };
			}
			i.DemandesBillet.Add(moi.Id);
			return new JsonObject { ["statut"] = "attente" };
		});
		g.MapDelete("ironman/{id:long}/billet-offert", (HttpContext h, long id) => { Ironman(id).DemandesBillet.Remove(Qui(h).Id); return Results.NoContent(); });
		g.MapGet("ironman/etats", (HttpContext h) =>
		{
			Qui(h);
			return new RegionsIronman(["QC", "ON", "NB", "NS", "MB", "AB", "BC"], ["Maine", "New York", "Vermont", "New Hampshire", "Massachusetts"]);
		});
		g.MapGet("ironman/ladder", (HttpContext h, string? format, string? carte, string? type) =>
		{
			Qui(h);
			return Participations(format, carte).GroupBy(p => p.Joueur).Select(g => (j: g.Key, pts: g.Sum(p => PointsLadder(p.Ironman, p.Entree)),
					n: g.Sum(p => Bilan(p.Ironman, p.Entree).V + Bilan(p.Ironman, p.Entree).D), v: g.Sum(p => Bilan(p.Ironman, p.Entree).V)))
				.OrderByDescending(x => x.pts).Select((x, k) => new LigneLadderIronman(k + 1, x.j.NomUtilisateur, x.j.RiotId!, x.pts, x.n, x.v, 0)).ToList();
		});
		g.MapGet("ironman/saison", (HttpContext h, string? format, string? carte, string? type, string? categorie, int? annee, int? top) =>
		{
			Qui(h);
			return new SaisonIronman(annee ?? Maintenant.Year, format ?? "1v1", carte ?? "faille", type ?? "officiel", categorie ?? "",
				[.. ClassementIronman(format, carte).Take(top ?? 64)]);
		});
		g.MapGet("ironman/regions", (HttpContext h, string? mode) =>
		{
			Qui(h);
			var lignes = Participations().Where(p => mode == "etat" ? p.Joueur.RegionFiscale == "US" : p.Joueur.RegionFiscale != "US")
				.GroupBy(p => mode == "etat" ? p.Joueur.Habite : p.Joueur.RegionFiscale)
				.Select(g => (r: g.Key, pts: g.Sum(p => PointsIronman(p.Ironman, p.Entree)), v: g.Sum(p => Bilan(p.Ironman, p.Entree).V), n: g.Sum(p => Bilan(p.Ironman, p.Entree).V + Bilan(p.Ironman, p.Entree).D)))
				.OrderByDescending(x => x.pts).Select((x, k) => new LigneRegionIronman(k + 1, x.r, x.pts, x.v, x.n)).ToList();
			return new ClassementRegions(mode ?? "province", lignes);
		});
		g.MapGet("ironman/series", (HttpContext h) => { Qui(h); return new ListeSeries([.. SeriesIronman.Select(VueSerie)]); });
		g.MapGet("ironman/series/{id:long}", (HttpContext h, long id) =>
		{
			Qui(h);
			return VueSerie(SeriesIronman.FirstOrDefault(s => s.Id == id) ?? throw new Refus("introuvable", "Cette série n'existe pas.", 404));
		});
		g.MapPost("ironman/{id:long}/{action}", (HttpContext h, long id, string action) =>
		{
			var (moi, i) = (Qui(h), Ironman(id));
			if (!GereIronman(moi, i)) throw new Refus("interdit", "Seul l'organisateur gère la compétition.", 403);
			switch (action)
			{
				case "lancer":
					var payees = i.Entrees.Where(e => e.Statut == "inscrit").ToList();
					if (i.Etat is not ("inscriptions" or "complet")) throw new Refus("deja_lancee", "La compétition est déjà lancée.", 409);
					if (payees.Count < 2) throw new Refus("trop_peu", "Il faut au moins deux inscriptions payées pour lancer.", 409);
					i.Entrees.RemoveAll(e => e.Statut != "inscrit");
					var ordre = payees.OrderBy(_ => _hasard.Next()).Select(e => (long?)e.Id).ToList();
					var taille = 2;
					while (taille < ordre.Count) taille *= 2;
					while (ordre.Count < taille) ordre.Add(null);
					i.Tours = [[.. Enumerable.Range(0, taille / 2).Select(k => new MatchCupMonde { Tour = 1, Idx = k, A = ordre[2 * k], B = ordre[2 * k + 1] })]];
					AvancerTours(i.Tours);
					i.Etat = "en-cours";
					break;
				case "annuler":
					if (i.Etat is "termine" or "annule") throw new Refus("deja_finie", "La compétition est déjà finie.", 409);
					foreach (var e in i.Entrees.Where(e => e.Statut == "inscrit" && i.PrixCents > 0))
						foreach (var j in e.Joueurs) BilletsEnReserve[j] = BilletsEnReserve.GetValueOrDefault(j) + 1;
					i.Etat = "annule";
					break;
				default: throw new Refus("action_inconnue", $"Action inconnue : {action}.", 404);
			}
			return Results.NoContent();
		});
		g.MapDelete("ironman/{id:long}", (HttpContext h, long id) =>
		{
			var (moi, i) = (Qui(h), Ironman(id));
			if (!GereIronman(moi, i)) throw new Refus("interdit", "Seul l'organisateur supprime la compétition.", 403);
			if (i.Etat is not ("annule" or "inscriptions")) throw new Refus("pas_supprimable", "Annule d'abord la compétition.", 409);
			if (i.Etat == "inscriptions") foreach (var e in i.Entrees.ToList()) Desinscrire(i, e);
			Ironmans.Remove(i);
			return Results.NoContent();
		});

		// ---- Les équipes Ironman ----
		g.MapGet("ironman/equipes/miennes", (HttpContext h) => MesEquipes(Qui(h)));
		g.MapPost("ironman/equipes", (HttpContext h, NouvelleEquipeIronman n) =>
		{
			var moi = Qui(h);
			if (n.Nom.Trim().Length is < 3 or > 40) throw new Refus("nom_invalide", "Le nom fait de 3 à 40 caractères.", 422, "nom");
			if (n.Format is "1v1" || !FormatsIronman.Contains(n.Format)) throw new Refus("format_invalide", "Une équipe joue du 2v2 au 5v5.", 422, "format");
			EquipesIronman.Add(new EquipeIronmanMonde { Id = NouvelId(), Capitaine = moi.Id, Nom = n.Nom.Trim(), Tag = n.Tag.Trim().ToUpperInvariant(), Format = n.Format, Code = CodeEquipe(), Joueurs = [moi.Id] });
			return MesEquipes(moi);
		});
		g.MapPost("ironman/equipes/depuis-mon-equipe", (HttpContext h, JsonObject o) =>
		{
			var moi = Qui(h);
			var site = EquipeDe(moi) ?? throw new Refus("sans_equipe", "Tu n'as pas d'équipe sur le site.", 409);
			var format = (string?)o["format"] ?? "5v5";
			var e = new EquipeIronmanMonde { Id = NouvelId(), Capitaine = moi.Id, Nom = site.Nom, Tag = site.Tag, Format = format, Code = CodeEquipe(), Joueurs = [moi.Id] };
			var ajoutes = new List<string>();
			var nonAjoutes = new List<JoueurNonAjoute>();
			foreach (var j in Principaux(site).Where(p => p.Id != moi.Id))
				if (j.RiotId is null) nonAjoutes.Add(new JoueurNonAjoute(j.NomAffiche, "compte Riot non vérifié"));
				else if (e.Joueurs.Count >= format[0] - '0') nonAjoutes.Add(new JoueurNonAjoute(j.NomAffiche, "l'équipe est complète"));
				else { e.Joueurs.Add(j.Id); ajoutes.Add(j.NomAffiche); }
			EquipesIronman.Add(e);
			return new EquipeIronmanDepuisSite(e.Id, ajoutes, nonAjoutes, MesEquipes(moi).Equipes);
		});
		g.MapPost("ironman/equipes/rejoindre", (HttpContext h, JsonObject o) =>
		{
			var moi = Qui(h);
			var e = EquipesIronman.FirstOrDefault(e => e.Code == ((string?)o["code"] ?? "").Trim()) ?? throw new Refus("code_inconnu", "Ce code ne mène à aucune équipe.", 404, "code");
			if (e.Joueurs.Contains(moi.Id)) throw new Refus("deja_membre", "Tu fais déjà partie de l'équipe.", 409);
			if (e.Joueurs.Count >= e.Format[0] - '0') throw new Refus("equipe_complete", "L'équipe est complète.", 409);
			e.Joueurs.Add(moi.Id);
			return MesEquipes(moi);
		});
		g.MapPost("ironman/equipes/{id:long}/quitter", (HttpContext h, long id) =>
		{
			var (moi, e) = (Qui(h), EquipeIronman(id));
			if (e.Capitaine == moi.Id) throw new Refus("capitaine", "Le capitaine dissout l'équipe plutôt.", 409);
			e.Joueurs.Remove(moi.Id);
			return MesEquipes(moi);
		});
		g.MapDelete("ironman/equipes/{id:long}/joueurs/{joueur:long}", (HttpContext h, long id, long joueur) =>
		{
			var (moi, e) = (Qui(h), EquipeIronman(id));
			if (e.Capitaine != moi.Id || joueur == moi.Id) throw new Refus("capitaine_requis", "Le capitaine retire un autre joueur.", 403);
			e.Joueurs.Remove(joueur);
			return MesEquipes(moi);
		});
		g.MapDelete("ironman/equipes/{id:long}", (HttpContext h, long id) =>
		{
			var (moi, e) = (Qui(h), EquipeIronman(id));
			if (e.Capitaine != moi.Id) throw new Refus("capitaine_requis", "Seul le capitaine dissout l'équipe.", 403);
			EquipesIronman.Remove(e);
			return MesEquipes(moi);
		});

		// ---- Les billets donnés ----
		g.MapGet("ironman/billets-donnes", (HttpContext h) =>
		{
			var moi = Qui(h);
			return new MesBilletsDonnes([.. BilletsDonnes.Where(b => b.A == moi.Id).Select(VueBillet)],
				[.. BilletsDonnes.Where(b => b.Statut == "attente_coequipier" && b.Coequipier is { } c && MembreNomme(c)?.Id == moi.Id)
					.Select(b => new InvitationCoequipier(b.Id, Membre(b.A).NomAffiche, Ref(Ironman(b.Ironman!.Value))))],
				BilletsEnReserve.GetValueOrDefault(moi.Id) > 0);
		});
		g.MapGet("ironman/billets-donnes/envoyes", (HttpContext h) =>
		{
			var moi = Qui(h);
			return new BilletsEnvoyes([.. BilletsDonnes.Where(b => b.De == moi.Id).Select(VueBillet)]);
		});
		g.MapPost("ironman/billets-donnes", (HttpContext h, NouveauBilletDonne n) =>
		{
			var moi = Qui(h);
			var a = Joueur(n.Destinataire);
			var quantite = Math.Max(1, n.Quantite ?? 1);
			if (a == moi) throw new Refus("soi_meme", "Offre-les à quelqu'un d'autre.", 422, "destinataire");
			if (BilletsEnReserve.GetValueOrDefault(moi.Id) < quantite) throw new Refus("reserve_insuffisante", "Tu n'as pas assez de billets en réserve.", 402, "quantite");
			BilletsEnReserve[moi.Id] -= quantite;
			for (var k = 0; k < quantite; k++)
				BilletsDonnes.Add(new BilletDonneMonde { Id = NouvelId(), De = moi.Id, A = a.Id, Formats = [.. n.Formats], Ironman = n.Ironman, Message = n.Message ?? "", Signature = n.Signature });
			return Results.NoContent();
		});
		g.MapPost("ironman/billets-donnes/{billet:long}/utiliser", (HttpContext h, long billet, JsonObject o) =>
		{
			var moi = Qui(h);
			var b = BilletDonne(billet);
			if (b.A != moi.Id || b.Statut != "ouvert") throw new Refus("billet_indisponible", "Ce billet n'est pas libre.", 409);
			var i = Ironman((long?)o["ironman"] ?? 0);
			if (b.Formats.Count > 0 && !b.Formats.Contains(i.Format) || b.Ironman is { } seul && seul != i.Id) throw new Refus("billet_invalide", "Ce billet ne vaut pas pour cette compétition.", 422, "ironman");
			if (i.Taille == 1)
			{
				// Le billet paie la place : elle entre comme payée.
				if (i.PrixCents > 0) BilletsEnReserve[moi.Id] = BilletsEnReserve.GetValueOrDefault(moi.Id) + 1;
				var r = Inscrire(h, i, new EntreeIronman { Capitaine = moi.Id, Joueurs = [moi.Id] });
				(b.Statut, b.Ironman) = ("utilise", i.Id);
				return new JsonObject { ["statut"] = r.Statut };
			}
			var coequipier = Joueur((string?)o["coequipier"] ?? "");
			(b.Statut, b.Ironman, b.Coequipier) = ("attente_coequipier", i.Id, coequipier.NomUtilisateur);
			return new JsonObject { ["statut"] = "attente" };
		});
		g.MapPost("ironman/billets-donnes/{billet:long}/annuler", (HttpContext h, long billet) =>
		{
			var (moi, b) = (Qui(h), BilletDonne(billet));
			if (b.A != moi.Id || b.Statut != "attente_coequipier") throw new Refus("billet_indisponible", "Ce billet n'attend personne.", 409);
			(b.Statut, b.Coequipier) = ("ouvert", null);
			if (b.Formats.Count == 0) b.Ironman = null;
			return Results.NoContent();
		});
		g.MapPost("ironman/billets-donnes/{billet:long}/payer-ma-place", (HttpContext h, long billet) =>
		{
			var (moi, b) = (Qui(h), BilletDonne(billet));
			if (b.Statut != "attente_coequipier" || MembreNomme(b.Coequipier ?? "")?.Id != moi.Id) throw new Refus("billet_indisponible", "Cette invitation n'est pas pour toi.", 409);
			return new ResultatAchat("a_payer", AdressePaiement(h, "place", b.Id), b.Id.ToString());
		});
		g.MapPost("ironman/billets-donnes/{billet:long}/refuser", (HttpContext h, long billet) =>
		{
			var (moi, b) = (Qui(h), BilletDonne(billet));
			if (b.Statut != "attente_coequipier" || MembreNomme(b.Coequipier ?? "")?.Id != moi.Id) throw new Refus("billet_indisponible", "Cette invitation n'est pas pour toi.", 409);
			(b.Statut, b.Coequipier) = ("ouvert", null);
			return Results.NoContent();
		});
		g.MapDelete("ironman/billets-donnes/{billet:long}", (HttpContext h, long billet) =>
		{
			var (moi, b) = (Qui(h), BilletDonne(billet));
			if (b.De != moi.Id || b.Statut != "ouvert") throw new Refus("billet_utilise", "Seul un billet pas encore utilisé se retire.", 409);
			BilletsDonnes.Remove(b);
			BilletsEnReserve[moi.Id] = BilletsEnReserve.GetValueOrDefault(moi.Id) + 1;
			return Results.NoContent();
		});

		g.MapGet("joueurs/{nom}/ironman", (HttpContext h, string nom) =>
		{
			Qui(h);
			var c = MembreNomme(nom) ?? throw new Refus("introuvable", "Ce joueur n'est pas sur le site.", 404);
			var siens = Ironmans.Where(i => i.Etat is "termine" or "en-cours").SelectMany(i => i.Entrees.Where(e => e.Joueurs.Contains(c.Id)).Select(e => (i, e))).ToList();
			var joues = siens.Select(x =>
			{
				var (v, d) = Bilan(x.i, x.e);
				int? place = x.i.Champion == x.e.Id ? 1 : x.i.Champion is not null && (x.i.Tours[^1][0].A == x.e.Id || x.i.Tours[^1][0].B == x.e.Id) ? 2 : null;
				return new IronmanJoue(x.i.Id, x.i.Nom, x.i.Format, x.i.Carte, x.i.Debut, place, PointsIronman(x.i, x.e), v, d, x.e.Champions, TableauIronman(x.i));
			}).OrderByDescending(j => j.Debut).ToList();
			return new IronmanJoueur(new ResumeIronmanJoueur(joues.Count, joues.Sum(j => j.Victoires + j.Defaites), joues.Sum(j => j.Victoires), joues.Count(j => j.Place == 1), joues.Sum(j => j.Points), 0), joues);
		});
	}

	static bool Ironman_RegionPermise(string? restriction, string? region) => restriction switch
	{
		"qc" => region == "QC",
		"ca" => region is not (null or "" or "US" or "INTL" or "EU"),
		"us" => region == "US",
		"ca-us" => region is not (null or "" or "INTL" or "EU"),
		_ => true,
	};

	SerieIronman VueSerie(SerieIronmanMonde s)
	{
		var semaines = Ironmans.Where(i => i.Serie == s.Id).OrderBy(i => i.Debut).ToList();
		var classement = semaines.Where(i => i.Etat == "termine").SelectMany(i => i.Entrees.Select(e => (i, e))).GroupBy(x => NomEntree(x.e))
			.Select(g => (nom: g.Key, pts: g.Sum(x => PointsIronman(x.i, x.e)), v: g.Sum(x => Bilan(x.i, x.e).V), d: g.Sum(x => Bilan(x.i, x.e).D),
				t: g.Count(x => x.i.Champion == x.e.Id), n: g.Count())).OrderByDescending(x => x.pts).ToList();
		return new SerieIronman(s.Id, s.Nom, s.Format, s.Carte, semaines.FirstOrDefault()?.Debut, semaines.LastOrDefault()?.Debut,
			semaines.All(i => i.Etat is "termine" or "annule") ? "termine" : "en-cours", [.. semaines.Select(Ref)], null,
			[.. classement.Select((x, k) => new LigneSerie(k + 1, x.nom, x.pts, x.v, x.d, x.t, 0, x.n))], [.. classement.Take(4).Select(x => new QualifieSerie(x.nom, false))]);
	}

	void SemerIronman()
	{
		var admin = Membres.First(m => m.Admin == "complet");
		admin.RiotId ??= "Sydario#QC1";
		Compte Nom(string n) => MembreNomme(n)!;
		var serie = new SerieIronmanMonde(NouvelId(), "Série d'hiver", "1v1", "faille");
		SeriesIronman.Add(serie);
		// Deux Ironman 1v1 de la série, joués les samedis passés : huit joueurs, tout le tableau.
		var joueurs = new[] { "hibou_gris", "renard_roux", "loup_blanc", "chouette", "grive", "coyote", "chacal", "pinson" }.Select(Nom).ToList();
		for (var s = 2; s >= 1; s--)
		{
			var passe = new IronmanMonde
			{
				Id = NouvelId(), Organisateur = admin.Id, Maison = true, Nom = $"Ironman du samedi — semaine {3 - s}", Debut = Maintenant.AddDays(-7 * s), Places = 8, Etat = "termine", Serie = serie.Id,
				PrixCents = 500, Regles = new ReglesIronman(VoieMilieu: true, ChampionsBrules: true, Series: "bo1", DeuxiemePlace: "skin", SkinValeurRp: 1350, PrixCents: 500),
			};
			passe.Entrees = [.. joueurs.Select((j, k) => new EntreeIronman { Id = NouvelId(), Capitaine = j.Id, Joueurs = [j.Id], Champions = [.. SimChampions.Liste.Skip(k * 5 + s).Take(3)] })];
			passe.Tours = [[.. Enumerable.Range(0, 4).Select(k => new MatchCupMonde { Tour = 1, Idx = k, A = passe.Entrees[2 * k].Id, B = passe.Entrees[2 * k + 1].Id })]];
			while (passe.Champion is null)
			{
				foreach (var m in passe.Tours[^1]) m.Gagnant = _hasard.Next(3) > 0 ? m.A : m.B;
				AvancerTours(passe.Tours);
			}
			if (s == 2)
			{
				// Le champion a donné son adresse Interac ; l'autre finaliste a choisi son skin.
				var finale = passe.Tours[^1][0];
				var (champion, finaliste) = (passe.Entrees.First(e => e.Id == passe.Champion).Joueurs[0], passe.Entrees.First(e => e.Id != passe.Champion && (e.Id == finale.A || e.Id == finale.B)).Joueurs[0]);
				passe.Virements[champion] = Membre(champion).Courriel;
				passe.Skins[finaliste] = new MonSkinIronman("Ahri", 1, "Ahri de la Faille", 1350);
			}
			Ironmans.Add(passe);
		}
		// À venir : le prochain Ironman du samedi, gratuit ; l'Ironman des Fêtes en 2v2, payant (5 $), avec des billets offerts à demander.
		var prochain = new IronmanMonde
		{
			Id = NouvelId(), Organisateur = admin.Id, Maison = true, Nom = "Ironman du samedi — semaine 3", Debut = Maintenant.AddDays(3), Places = 16, Serie = serie.Id,
			Regles = new ReglesIronman(VoieMilieu: true, ChampionsBrules: true, Series: "bo1", DeuxiemePlace: "skin", SkinValeurRp: 1350, Intro: "Un champion joué est brûlé pour tout le tournoi."),
		};
		prochain.Entrees = [.. new[] { "grive", "coyote", "chacal" }.Select(n => new EntreeIronman { Id = NouvelId(), Capitaine = Nom(n).Id, Joueurs = [Nom(n).Id] })];
		Ironmans.Add(prochain);
		var fetes = new IronmanMonde
		{
			Id = NouvelId(), Organisateur = admin.Id, Maison = true, Nom = "Ironman des Fêtes", Format = "2v2", Carte = "aram", Debut = Maintenant.AddDays(12), Places = 16, PrixCents = 500,
			BilletsOffertsDispo = 1, Donateurs = [("Le Clan Modèle", "Joyeuses Fêtes !", 2)],
			Regles = new ReglesIronman(BanAleatoire: true, Series: "bo3", DeuxiemePlace: "cash", PrixCents: 500),
		};
		Ironmans.Add(fetes);
		// En cours : l'Ironman du vendredi, le premier tour se joue.
		var enCours = new IronmanMonde
		{
			Id = NouvelId(), Organisateur = admin.Id, Maison = true, Nom = "Ironman du vendredi soir", Debut = Maintenant.AddHours(-1), Places = 4, Etat = "en-cours",
			Regles = new ReglesIronman(VoieMilieu: true, ChampionsBrules: true, Series: "bo1"),
		};
		enCours.Entrees = [.. new[] { "loup_blanc", "grizzli", "chouette", "roitelet" }.Select(n => new EntreeIronman { Id = NouvelId(), Capitaine = Nom(n).Id, Joueurs = [Nom(n).Id] })];
		enCours.Tours = [[.. Enumerable.Range(0, 2).Select(k => new MatchCupMonde { Tour = 1, Idx = k, A = enCours.Entrees[2 * k].Id, B = enCours.Entrees[2 * k + 1].Id })]];
		Ironmans.Add(enCours);
		// Une équipe Ironman 2v2, et un billet offert par l'administration aux Hiboux.
		EquipesIronman.Add(new EquipeIronmanMonde { Id = NouvelId(), Capitaine = Nom("hibou_gris").Id, Nom = "Les Hiboux de fer", Tag = "HDF", Format = "2v2", Code = CodeEquipe(), Joueurs = [Nom("hibou_gris").Id, Nom("renard_roux").Id] });
		BilletsEnReserve[admin.Id] = 3;
		BilletsDonnes.Add(new BilletDonneMonde { Id = NouvelId(), De = admin.Id, A = Nom("hibou_gris").Id, Formats = ["1v1", "2v2"], Message = "Bon Ironman !", Signature = admin.NomAffiche, Recu = Maintenant.AddDays(-1) });
	}
}
