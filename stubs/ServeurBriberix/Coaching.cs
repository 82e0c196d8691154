// Stand-in du serveur BRIBERIX : le coaching. L'annuaire (/coachs), la page d'un coach (/coachs/{Nom}),
// les commandes (/coaching/{Id}) et l'espace du coach (/mon-coaching : fiche, offres, être payé, calcul).
// Rien n'est jamais payé ici : une commande commence « ouvert » ; la carte mène à une adresse de ce poste
// qui ne paie rien, et un virement Interac déclaré reçu est refusé : il ne la marque pas payée. Seules la commande
// semée déjà close (payée, donnée et notée il y a un mois) et celles qu'un test marque payées (PayerCommandeCoaching) le sont.
using System.Globalization;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using garnevan.sydario.com.Services.Api;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Routing;

namespace ServeurBriberix;

/// <summary>La fiche de coach d'un membre, ses offres et ses moyens d'être payé.</summary>
public sealed class FicheCoaching
{
	public bool Actif;
	public string Titre = "coach", Accroche = "", Presentation = "", Conditions = "", Regles = "", RangMin = "", RangMax = "", Versements = "weekly";
	public List<string> Postes = [], Langues = ["fr"], Moyens = [];
	public double DonPct;
	public List<OffreCoaching> Offres = [];
	/// <summary>Le compte Stripe du coach : « aucun », « a_terminer » ; jamais « pret » ici.</summary>
	public string Stripe = "aucun";
	public string? InteracAdresse, InteracQuestion, InteracReponse, Image;
	public bool PercevoirTaxes;
	public List<TaxeCoaching> Taxes = [];
}

/// <summary>Une commande de coaching : d'un élève à un coach, pour une offre.</summary>
public sealed class CommandeGardee
{
	public long Id, Coach, Eleve, Offre;
	public string Titre = "", Frequence = "seance", Moyen = "interac", Etat = "ouvert";
	public int PrixCents, TaxesCents, DonCents;
	public DateTimeOffset CreeeLe = DateTimeOffset.UtcNow;
	public DateTimeOffset? EnvoyeeLe, PayeeLe, SeanceDonneeLe, ConfirmeeLe, AvisLe;
	public string? Numero, Note, Probleme, Versement;
	public bool AfficherCoachePar;
	public AvisCommande? Avis;
	public int? RembourseCents;
}

public sealed partial class Compte
{
	public FicheCoaching Coaching = new();
}

public sealed partial class Monde
{
	public readonly List<CommandeGardee> CommandesCoaching = [];
	static readonly ChoixCoaching ChoixCoach = new(
		new Dictionary<string, string> { ["coach"] = "Coach", ["analyste"] = "Analyste", ["mental"] = "Coach mental", ["assistant"] = "Assistant" },
		new Dictionary<string, string> { ["seance"] = "La séance", ["heure"] = "L'heure", ["partie"] = "La partie", ["semaine"] = "La semaine", ["mois"] = "Le mois", ["forfait"] = "Le forfait" },
		new Dictionary<string, string> { ["weekly"] = "Chaque semaine", ["monthly"] = "Chaque mois" },
		new Dictionary<string, string> { ["top"] = "Top", ["jungle"] = "Jungle", ["mid"] = "Mid", ["adc"] = "ADC", ["support"] = "Support" },
		new Dictionary<string, string> { ["fr"] = "Français", ["en"] = "Anglais" },
		new Dictionary<string, string> { ["stripe"] = "Carte (au coach)", ["interac"] = "Interac (au coach)", ["briberix_carte"] = "Carte (SydaRio)", ["briberix_interac"] = "Interac (SydaRio)" },
		new Dictionary<string, string> { ["ouvert"] = "En attente du paiement", ["envoye"] = "Virement envoyé", ["paye"] = "Payé", ["annule"] = "Annulé", ["rembourse"] = "Remboursé" },
		8,
		new Dictionary<string, string> { ["direct"] = "En direct sur Discord", ["revue"] = "Revue de parties", ["duo"] = "On joue ensemble", ["theorie"] = "Théorie et stratégie", ["autre"] = "Autre" },
		new Dictionary<string, string> { ["seance"] = "Gardé jusqu'à la séance", ["a_verser"] = "À verser", ["verse"] = "Versé", ["litige"] = "En révision", ["rembourse"] = "Remboursé" },
		0);

	void SemerCoaching()
	{
		var (loup, hibou, corbeau, renard) = (MembreNomme("loup_blanc")!, MembreNomme("hibou_gris")!, MembreNomme("corbeau")!, MembreNomme("renard_roux")!);
		var f = loup.Coaching;
		(f.Actif, f.Titre, f.Accroche, f.Presentation, f.RangMin, f.RangMax) = (true, "coach", "Monte en jungle avec un plan de partie clair.",
			"Jungler Diamant depuis six saisons : je revois tes parties et on joue ensemble pour corriger ton tracé.", "iron", "emerald");
		(f.Postes, f.Langues, f.Moyens, f.InteracAdresse, f.InteracQuestion, f.InteracReponse) = (["jungle", "top"], ["fr", "en"], ["interac", "briberix_carte"], "loup@briberix.test", "Couleur du loup ?", "blanc");
		f.Offres.Add(new OffreCoaching(NouvelId(), "Revue de parties", "Trois parties revues, notes écrites.", Prix(2500), "seance", 60, true, Parties: 3, Facon: "revue"));
		f.Offres.Add(new OffreCoaching(NouvelId(), "Séance en direct", "On joue ensemble sur Discord.", Prix(4000), "heure", 60, true, Facon: "direct"));
		loup.Dispos = VerifierDispos(new([new Creneau(1, "18:00", "21:00", ["coaching"]), new Creneau(3, "18:00", "21:00", ["coaching"])], []));
		// Une commande en attente de son paiement par carte, et une d'il y a un mois, close : payée, donnée et notée.
		NouvelleCommande(loup, corbeau, f.Offres[1], "briberix_carte").CreeeLe = DateTimeOffset.UtcNow.AddDays(-4);
		var ancienne = NouvelleCommande(loup, renard, f.Offres[0], "briberix_carte");
		(ancienne.Etat, ancienne.CreeeLe, ancienne.PayeeLe, ancienne.Versement, ancienne.ConfirmeeLe, ancienne.AvisLe) = ("paye", DateTimeOffset.UtcNow.AddDays(-31), DateTimeOffset.UtcNow.AddDays(-30), "verse", DateTimeOffset.UtcNow.AddDays(-28), DateTimeOffset.UtcNow.AddDays(-28));
		ancienne.Avis = new AvisCommande(5, "Des conseils clairs, mon tracé en jungle a changé du tout au tout.", false, false);
		NouvelleCommande(loup, hibou, f.Offres[0], "interac");
	}

	static PrixCoaching Prix(int? cents) => new(cents, "CAD");

	CommandeGardee NouvelleCommande(Compte coach, Compte eleve, OffreCoaching o, string moyen)
	{
		var c = new CommandeGardee { Id = NouvelId(), Coach = coach.Id, Eleve = eleve.Id, Offre = o.Id, Titre = o.Titre, Frequence = o.Frequence, Moyen = moyen,
			PrixCents = o.Prix.Cents ?? 0, TaxesCents = Taxes(coach.Coaching, o.Prix.Cents ?? 0).Sum(t => t.Montant?.Cents ?? 0), DonCents = (int)Math.Round((o.Prix.Cents ?? 0) * coach.Coaching.DonPct / 100) };
		if (moyen.StartsWith("briberix_")) c.Versement = "seance";
		CommandesCoaching.Add(c);
		return c;
	}

	/// <summary>Pour un test : la commande est payée (le seul chemin qui la paie).</summary>
	public void PayerCommandeCoaching(long id)
	{
		var c = CommandesCoaching.First(c => c.Id == id);
		(c.Etat, c.PayeeLe) = ("paye", DateTimeOffset.UtcNow);
	}

	static List<LigneTaxe> Taxes(FicheCoaching f, int cents) =>
		f.PercevoirTaxes ? [.. f.Taxes.Select(t => new LigneTaxe(t.Nom, Prix((int)Math.Round(cents * t.Taux / 100))))] : [];

	static NomPublic Public(Compte c) => new(c.NomUtilisateur, c.NomAffiche);

	static CalculCoaching Calcul(FicheCoaching f, int cents, double donPct, bool carte)
	{
		var taxes = Taxes(f, cents);
		var totalTaxes = taxes.Sum(t => t.Montant?.Cents ?? 0);
		var total = cents + totalTaxes;
		var frais = carte ? (int)Math.Round(total * 0.029) + 30 : 0;
		var don = (int)Math.Round(cents * donPct / 100);
		return new CalculCoaching(Prix(cents), taxes, Prix(totalTaxes), Prix(total), Prix(frais), Prix(don), donPct, Prix(total - totalTaxes - frais - don));
	}

	/// <summary>Ce qu'une offre coûte à l'élève selon chaque moyen du coach.</summary>
	static List<MoyenOffre> MoyensOffre(FicheCoaching f, OffreCoaching o) => [.. f.Moyens.Select(m =>
	{
		var c = Calcul(f, o.Prix.Cents ?? 0, f.DonPct, TexteCoaching.ParCarte(m));
		return new MoyenOffre(m, ChoixCoach.Moyens![m], c.Total, c.Total.Cents, [.. c.Taxes.Select(t => new LigneMontant(t.Nom ?? "", t.Montant!))], c.DansTaPoche,
			TexteCoaching.ParLaFamille(m) ? "SydaRio garde le paiement jusqu'à la séance." : "Tu paies le coach directement.");
	})];

	List<string> Manque(Compte c)
	{
		var f = c.Coaching;
		var manque = new List<string>();
		if (!c.Roles.Contains("coach")) manque.Add("role");
		if (!f.Actif) manque.Add("actif");
		if (!f.Offres.Any(o => o.Active)) manque.Add("offre");
		if (f.Stripe != "pret" && f.InteracAdresse is null && !f.Moyens.Any(TexteCoaching.ParLaFamille)) manque.Add("paiement");
		return manque;
	}

	IEnumerable<Compte> CoachsVisibles() => Membres.Where(m => Manque(m).Count == 0);

	(double? Note, int Avis) Notes(Compte coach)
	{
		var avis = CommandesCoaching.Where(c => c.Coach == coach.Id && c.Avis is { Masque: false }).Select(c => c.Avis!.Etoiles).ToList();
		return (avis.Count == 0 ? null : Math.Round(avis.Average(), 1), avis.Count);
	}

	int Payes(Compte coach) => CommandesCoaching.Count(c => c.Coach == coach.Id && c.PayeeLe is not null);

	static string Semaine(Compte c) => c.JoursDispo.Count == 0 ? "" : string.Join(", ", c.JoursDispo.Select(j => new[] { "lun.", "mar.", "mer.", "jeu.", "ven.", "sam.", "dim." }[j])) + " · " + c.HeuresDispo;

	MonCoaching MonCoaching(Compte c)
	{
		var f = c.Coaching;
		var (note, avis) = Notes(c);
		var manque = Manque(c);
		return new MonCoaching(f.Actif, manque.Count == 0, c.Roles.Contains("coach"), f.Titre, f.Accroche, f.Presentation, f.Conditions, f.Regles, f.Postes, f.Langues, f.Moyens,
			f.RangMin, f.RangMax, f.Versements, f.DonPct, f.Offres, note, avis, Payes(c),
			new PaiementCoach("test", f.Stripe, f.InteracAdresse is not null, f.InteracAdresse, f.InteracQuestion, f.PercevoirTaxes, f.Taxes, "Les versements de SydaRio partent selon la fréquence choisie."),
			Calcul(f, f.Offres.FirstOrDefault()?.Prix.Cents ?? 3000, f.DonPct, true), ChoixCoach, manque.Count == 0 ? null : manque, f.Image);
	}

	CommandeCoaching Vue(CommandeGardee c, Compte moi)
	{
		var (coach, eleve) = (Membre(c.Coach), Membre(c.Eleve));
		var f = coach.Coaching;
		var interac = c.Moyen == "interac" ? new InteracCommande(f.InteracAdresse, f.InteracQuestion, f.InteracReponse, $"Coaching #{c.Id}")
			: c.Moyen == "briberix_interac" ? new InteracCommande("interac@briberix.test", null, null, $"Coaching #{c.Id}") : null;
		var total = c.PrixCents + c.TaxesCents;
		return new CommandeCoaching(c.Id, moi.Id == c.Eleve ? "acheteur" : "coach", Public(coach), Public(eleve), c.Titre, c.Frequence, Prix(c.PrixCents), Prix(c.TaxesCents), Prix(total), Prix(c.DonCents),
			c.Moyen, c.Etat, c.Note, c.CreeeLe, c.EnvoyeeLe, c.PayeeLe, c.AfficherCoachePar, interac, c.Numero, c.Avis,
			TexteCoaching.ParCarte(c.Moyen) ? Prix((int)Math.Round(total * 0.029) + 30) : null, TexteCoaching.ParLaFamille(c.Moyen),
			c.Versement is null ? null : new VersementCommande(c.Versement, Prix(total - c.TaxesCents - c.DonCents), c.SeanceDonneeLe, c.ConfirmeeLe, c.Versement == "verse" ? c.ConfirmeeLe : null),
			c.Probleme, c.RembourseCents is { } r ? Prix(r) : null);
	}

	LigneCommandeCoaching Ligne(CommandeGardee c) => new(c.Id, c.Titre, c.Frequence, Prix(c.PrixCents + c.TaxesCents), c.Moyen, c.Etat, c.CreeeLe, c.PayeeLe,
		Public(Membre(c.Coach)), Public(Membre(c.Eleve)), c.Avis is not null, c.AfficherCoachePar, c.Versement);

	/// <summary>La commande, si l'appelant en est l'élève (ou le coach quand <paramref name="coach"/>) ; sinon un refus.</summary>
	CommandeGardee Commande(HttpContext h, long id, bool? coach = null)
	{
		var moi = Qui(h);
		var c = CommandesCoaching.FirstOrDefault(c => c.Id == id && (c.Coach == moi.Id || c.Eleve == moi.Id)) ?? throw new Refus("introuvable", "Cette commande n'existe pas.", 404);
		if (coach is { } estCoach && (c.Coach == moi.Id) != estCoach) throw new Refus("interdit", estCoach ? "Seul le coach fait ça." : "Seul l'élève fait ça.", 403);
		return c;
	}

	static void Etat(CommandeGardee c, string attendu, string? versement = null)
	{
		if (c.Etat != attendu || (versement is not null && c.Versement != versement)) throw new Refus("etat_invalide", "La commande n'en est pas là.", 409);
	}

	/// <summary>Les coachs du tableau des disponibilités.</summary>
	List<CoachDispo> CoachsDispo(string? rang, string? poste, int? jour) => [.. CoachsVisibles()
		.Where(c => (poste is null || c.Coaching.Postes.Contains(poste)) && (jour is null || c.JoursDispo.Contains(jour.Value))
			&& (rang is null || (Array.IndexOf(Paliers, rang) is var i && i >= Array.IndexOf(Paliers, c.Coaching.RangMin) && (c.Coaching.RangMax.Length == 0 || i <= Array.IndexOf(Paliers, c.Coaching.RangMax)))))
		.Select(c => Notes(c) is var (note, avis) ? new CoachDispo(c.NomUtilisateur, c.NomAffiche, c.Coaching.Titre, RangNom(c.Coaching.RangMin), RangNom(c.Coaching.RangMax), c.Coaching.Postes,
			c.Coaching.Langues, c.Coaching.Offres.Where(o => o.Active).Min(o => o.Prix.Cents), note, avis, c.JoursDispo.Count > 0 ? "oui" : "inconnu", "", Semaine(c), c.JoursDispo) : null!)];

	void RoutesCoaching(RouteGroupBuilder g)
	{
		g.MapGet("coachs", (HttpContext h) =>
		{
			Qui(h);
			return new AnnuaireCoachs([.. CoachsVisibles().Select(c => Notes(c) is var (note, avis) ? new CoachResume(c.NomUtilisateur, c.NomAffiche, c.Coaching.Titre, c.Coaching.Accroche,
				c.Coaching.Postes, c.Coaching.Langues, RangNom(c.Coaching.RangMin), RangNom(c.Coaching.RangMax), Prix(c.Coaching.Offres.Where(o => o.Active).Min(o => o.Prix.Cents)), c.Coaching.Moyens,
				note, avis, Payes(c), c.Coaching.Image, Semaine(c), [.. CommandesCoaching.Where(x => x.Coach == c.Id && x.Avis is { Masque: false }).OrderByDescending(x => x.AvisLe).Take(2)
					.Select(x => new AvisCourt(x.Avis!.Etoiles, x.Avis.Texte ?? "", x.AvisLe, x.Avis.Anonyme, Public(Membre(x.Eleve))))]) : null!)], ChoixCoach);
		});
		g.MapGet("coachs/{nom}", (HttpContext h, string nom) =>
		{
			var moi = Qui(h);
			var c = MembreNomme(nom) is { } x && (x == moi || Manque(x).Count == 0) ? x : throw new Refus("introuvable", "Ce coach n'existe pas ou n'offre rien pour l'instant.", 404);
			var f = c.Coaching;
			var (note, avis) = Notes(c);
			return new FicheCoach(c.NomUtilisateur, c.NomAffiche, f.Titre, f.Accroche, f.Presentation, f.Conditions, f.Regles, f.Postes, f.Langues, RangNom(f.RangMin) ?? "", RangNom(f.RangMax) ?? "",
				Semaine(c), f.Moyens, note, avis, Payes(c), f.Conditions.Length > 0,
				[.. f.Offres.Where(o => o.Active).Select(o => o with { Total = Calcul(f, o.Prix.Cents ?? 0, f.DonPct, false).Total, Moyens = MoyensOffre(f, o) })],
				[.. CommandesCoaching.Where(x => x.Coach == c.Id && x.Avis is { Masque: false }).OrderByDescending(x => x.AvisLe)
					.Select(x => new AvisCoaching(x.Id, x.Avis!.Etoiles, x.Avis.Texte ?? "", x.AvisLe, false, x.Avis.Anonyme, x.Avis.Anonyme ? new NomPublic("", "Anonyme") : Public(Membre(x.Eleve))))],
				f.Image);
		});
		g.MapPost("coachs/{nom}/offres/{offre:long}/acheter", (HttpContext h, string nom, long offre, AchatCoaching a) =>
		{
			var moi = Qui(h);
			var coach = MembreNomme(nom) is { } x && Manque(x).Count == 0 ? x : throw new Refus("introuvable", "Ce coach n'offre rien pour l'instant.", 404);
			if (coach == moi) throw new Refus("soi_meme", "Tu ne peux pas acheter ton propre coaching.", 400);
			var o = coach.Coaching.Offres.FirstOrDefault(o => o.Id == offre && o.Active) ?? throw new Refus("introuvable", "Cette offre n'est plus offerte.", 404);
			if (!coach.Coaching.Moyens.Contains(a.Methode)) throw new Refus("moyen_invalide", "Ce coach n'accepte pas ce moyen de paiement.", 400, "methode");
			if (coach.Coaching.Conditions.Length > 0 && !a.AccepteConditions) throw new Refus("conditions", "Accepte d'abord les conditions du coach.", 400, "accepteConditions");
			var c = NouvelleCommande(coach, moi, o, a.Methode);
			c.AfficherCoachePar = a.AfficherCoachePar;
			// La carte passerait par Stripe : ici, une adresse de ce poste, qui ne paie rien.
			return new AchatCoachingFait(c.Id, TexteCoaching.ParCarte(a.Methode) ? PaiementFictif(h, $"stripe/coaching/{c.Id}") : null);
		});

		g.MapGet("coaching/commandes/{id:long}", (HttpContext h, long id) => Vue(Commande(h, id), Qui(h)));
		g.MapPost("coaching/commandes/{id:long}/envoye", (HttpContext h, long id, JsonObject o) =>
		{
			var c = Commande(h, id, coach: false);
			Etat(c, "ouvert");
			if (!TexteCoaching.ParInterac(c.Moyen)) throw new Refus("moyen_invalide", "Cette commande ne se paie pas par Interac.", 409);
			var numero = ((string?)o["numeroConfirmation"] ?? "").Trim();
			if (numero.Length is < 3 or > 60) throw new Refus("numero_invalide", "Le numéro de confirmation de ta banque fait de 3 à 60 caractères.", 400, "numeroConfirmation");
			(c.Etat, c.Numero, c.EnvoyeeLe, c.Note) = ("envoye", numero, DateTimeOffset.UtcNow, null);
			return Vue(c, Qui(h));
		});
		g.MapPost("coaching/commandes/{id:long}/recu", (HttpContext h, long id) =>
		{
			Etat(Commande(h, id, coach: true), "envoye");
			// Le stand-in ne confirme aucun paiement : la commande reste non payée.
			throw new Refus("non_paye", "Ce serveur de démonstration ne marque aucune commande payée : elle reste en attente.", 402);
		});
		g.MapPost("coaching/commandes/{id:long}/pas-recu", (HttpContext h, long id) =>
		{
			var c = Commande(h, id, coach: true);
			Etat(c, "envoye");
			(c.Etat, c.EnvoyeeLe, c.Note) = ("ouvert", null, "Le coach n'a pas reçu le virement : vérifie auprès de ta banque.");
			return Vue(c, Qui(h));
		});
		g.MapPost("coaching/commandes/{id:long}/annuler", (HttpContext h, long id) =>
		{
			var c = Commande(h, id);
			Etat(c, "ouvert");
			c.Etat = "annule";
			return Vue(c, Qui(h));
		});
		g.MapPost("coaching/commandes/{id:long}/rembourser", (HttpContext h, long id) =>
		{
			var c = Commande(h, id, coach: true);
			Etat(c, "paye");
			if (c.Moyen != "stripe") throw new Refus("moyen_invalide", "Seul un paiement par carte au coach se rembourse ici.", 409);
			(c.Etat, c.RembourseCents) = ("rembourse", c.PrixCents + c.TaxesCents);
			return Vue(c, Qui(h));
		});
		g.MapPut("coaching/commandes/{id:long}/etiquette", (HttpContext h, long id, JsonObject o) =>
		{
			var c = Commande(h, id, coach: false);
			c.AfficherCoachePar = (bool?)o["afficher"] ?? false;
			return Vue(c, Qui(h));
		});
		g.MapPut("coaching/commandes/{id:long}/avis", (HttpContext h, long id, JsonObject o) =>
		{
			var c = Commande(h, id, coach: false);
			Etat(c, "paye");
			var etoiles = (int?)o["etoiles"] ?? 0;
			var texte = ((string?)o["texte"] ?? "").Trim();
			if (etoiles is < 1 or > 5) throw new Refus("etoiles", "De une à cinq étoiles.", 400, "etoiles");
			if (texte.Length is < 20 or > 2000) throw new Refus("texte_court", "Un avis fait de 20 à 2000 caractères.", 400, "texte");
			(c.Avis, c.AvisLe) = (new AvisCommande(etoiles, texte, (bool?)o["anonyme"] ?? false, false), DateTimeOffset.UtcNow);
			return Vue(c, Qui(h));
		});
		g.MapPost("coaching/commandes/{id:long}/seance-donnee", (HttpContext h, long id) =>
		{
			var c = Commande(h, id, coach: true);
			Etat(c, "paye", "seance");
			c.SeanceDonneeLe ??= DateTimeOffset.UtcNow;
			return Vue(c, Qui(h));
		});
		g.MapPost("coaching/commandes/{id:long}/confirmer", (HttpContext h, long id) =>
		{
			var c = Commande(h, id, coach: false);
			Etat(c, "paye", "seance");
			(c.Versement, c.ConfirmeeLe) = ("a_verser", DateTimeOffset.UtcNow);
			return Vue(c, Qui(h));
		});
		g.MapPost("coaching/commandes/{id:long}/probleme", (HttpContext h, long id, JsonObject o) =>
		{
			var c = Commande(h, id, coach: false);
			Etat(c, "paye", "seance");
			var texte = ((string?)o["texte"] ?? "").Trim();
			if (texte.Length is < 20 or > 1000) throw new Refus("texte_court", "Explique le problème en 20 caractères au moins.", 400, "texte");
			(c.Versement, c.Probleme) = ("litige", texte);
			return Vue(c, Qui(h));
		});

		g.MapGet("moi/coaching", (HttpContext h) => MonCoaching(Qui(h)));
		g.MapPut("moi/coaching", (HttpContext h, FicheCoachModifiee m) =>
		{
			var moi = Qui(h);
			if (!ChoixCoach.Titres!.ContainsKey(m.Titre)) throw new Refus("choix_invalide", "Titre inconnu.", 400, "titre");
			foreach (var (liste, choix, champ) in new[] { (m.Postes, ChoixCoach.Postes!, "postes"), (m.Langues, ChoixCoach.Langues!, "langues"), (m.Moyens, ChoixCoach.Moyens!, "moyens") })
				if (liste.Any(x => !choix.ContainsKey(x))) throw new Refus("choix_invalide", "Choix inconnu.", 400, champ);
			foreach (var (rang, champ) in new[] { (m.RangMin, "rangMin"), (m.RangMax, "rangMax") })
				if (rang.Length > 0 && !Paliers.Contains(rang)) throw new Refus("choix_invalide", "Rang inconnu.", 400, champ);
			if (m.Accroche.Length > 140) throw new Refus("accroche_longue", "L'accroche fait 140 caractères au plus.", 400, "accroche");
			var f = moi.Coaching;
			(f.Actif, f.Titre, f.Accroche, f.Presentation, f.Conditions, f.Regles) = (m.Actif, m.Titre, m.Accroche, m.Presentation, m.Conditions, m.Regles ?? "");
			(f.Postes, f.Langues, f.Moyens, f.RangMin, f.RangMax) = ([.. m.Postes], [.. m.Langues], [.. m.Moyens], m.RangMin, m.RangMax);
			return MonCoaching(moi);
		});
		OffreCoaching Offre(Compte moi, OffreModifiee o, long id, bool active)
		{
			if (o.Titre.Trim().Length is < 3 or > 80) throw new Refus("titre_invalide", "Le titre fait de 3 à 80 caractères.", 400, "titre");
			if (o.PrixCents is < 100 or > 200000) throw new Refus("prix_invalide", "Un prix de 1 $ à 2000 $.", 400, "prixCents");
			if (!ChoixCoach.Frequences!.ContainsKey(o.Frequence)) throw new Refus("choix_invalide", "Fréquence inconnue.", 400, "frequence");
			if (o.Facon.Length > 0 && !ChoixCoach.Facons!.ContainsKey(o.Facon)) throw new Refus("choix_invalide", "Façon inconnue.", 400, "facon");
			return new OffreCoaching(id, o.Titre.Trim(), o.Details.Trim(), Prix(o.PrixCents), o.Frequence, o.Minutes, active, Parties: o.Parties, Facon: o.Facon);
		}
		g.MapPost("moi/coaching/offres", (HttpContext h, OffreModifiee o) =>
		{
			var moi = Qui(h);
			if (moi.Coaching.Offres.Count(x => x.Active) >= ChoixCoach.OffresMax) throw new Refus("trop_d_offres", $"{ChoixCoach.OffresMax} offres actives au plus.", 409);
			moi.Coaching.Offres.Add(Offre(moi, o, NouvelId(), true));
			return MonCoaching(moi);
		});
		g.MapPut("moi/coaching/offres/{id:long}", (HttpContext h, long id, OffreModifiee o) =>
		{
			var moi = Qui(h);
			var i = moi.Coaching.Offres.FindIndex(x => x.Id == id);
			if (i < 0) throw new Refus("introuvable", "Cette offre n'existe pas.", 404);
			moi.Coaching.Offres[i] = Offre(moi, o, id, moi.Coaching.Offres[i].Active);
			return MonCoaching(moi);
		});
		g.MapPut("moi/coaching/offres/{id:long}/etat", (HttpContext h, long id, JsonObject o) =>
		{
			var moi = Qui(h);
			var i = moi.Coaching.Offres.FindIndex(x => x.Id == id);
			if (i < 0) throw new Refus("introuvable", "Cette offre n'existe pas.", 404);
			var active = (bool?)o["active"] ?? false;
			if (active && moi.Coaching.Offres.Count(x => x.Active) >= ChoixCoach.OffresMax) throw new Refus("trop_d_offres", $"{ChoixCoach.OffresMax} offres actives au plus.", 409);
			moi.Coaching.Offres[i] = moi.Coaching.Offres[i] with { Active = active };
			return MonCoaching(moi);
		});
		g.MapPut("moi/coaching/interac", (HttpContext h, JsonObject o) =>
		{
			var moi = Qui(h);
			var (adresse, question, reponse) = (((string?)o["adresse"] ?? "").Trim(), ((string?)o["question"] ?? "").Trim(), ((string?)o["reponse"] ?? "").Trim());
			var f = moi.Coaching;
			if (adresse.Length == 0) (f.InteracAdresse, f.InteracQuestion, f.InteracReponse) = (null, null, null);
			else
			{
				if (!Regex.IsMatch(adresse, @"^[^@\s]+@[^@\s]+\.[^@\s]+$")) throw new Refus("courriel_invalide", "L'adresse Interac est un courriel.", 400, "adresse");
				if (question.Length > 0 && reponse.Length is < 3 or > 25) throw new Refus("reponse_invalide", "La réponse fait de 3 à 25 caractères.", 400, "reponse");
				(f.InteracAdresse, f.InteracQuestion) = (adresse, question.Length > 0 ? question : null);
				if (reponse.Length > 0 || question.Length == 0) f.InteracReponse = reponse.Length > 0 ? reponse : null;
			}
			return MonCoaching(moi);
		});
		g.MapPut("moi/coaching/taxes", (HttpContext h, JsonObject o) =>
		{
			var moi = Qui(h);
			var taxes = o["taxes"]?.AsArray().Select(t => new TaxeCoaching((string?)t?["nom"], (string?)t?["numero"], (double?)t?["taux"] ?? 0)).ToList() ?? [];
			if (taxes.Any(t => t.Taux is < 0 or > 20)) throw new Refus("taux_invalide", "Un taux de 0 à 20 %.", 400, "taxes");
			(moi.Coaching.PercevoirTaxes, moi.Coaching.Taxes) = ((bool?)o["percevoirTaxes"] ?? false, taxes);
			return MonCoaching(moi);
		});
		g.MapPut("moi/coaching/don", (HttpContext h, JsonObject o) =>
		{
			var moi = Qui(h);
			var pct = (double?)o["pourcentage"] ?? 0;
			if (pct is < 0 or > 50) throw new Refus("don_invalide", "Un don de 0 à 50 %.", 400, "pourcentage");
			moi.Coaching.DonPct = pct;
			return MonCoaching(moi);
		});
		g.MapPut("moi/coaching/versements", (HttpContext h, JsonObject o) =>
		{
			var moi = Qui(h);
			var frequence = (string?)o["frequence"] ?? "";
			moi.Coaching.Versements = ChoixCoach.Versements!.ContainsKey(frequence) ? frequence : throw new Refus("choix_invalide", "Fréquence inconnue.", 400, "frequence");
			return MonCoaching(moi);
		});
		g.MapGet("moi/coaching/calcul", (HttpContext h, int prixCents, string? donPct) =>
		{
			var moi = Qui(h);
			if (prixCents is < 100 or > 200000) throw new Refus("prix_invalide", "Un prix de 1 $ à 2000 $.", 400, "prixCents");
			var pct = double.TryParse(donPct, NumberStyles.Float, CultureInfo.InvariantCulture, out var p) ? p : moi.Coaching.DonPct;
			var carte = Calcul(moi.Coaching, prixCents, pct, true);
			var frais = (int)Math.Round(carte.Total.Cents!.Value * 0.05);
			return new CalculsCoaching(carte, Calcul(moi.Coaching, prixCents, pct, false),
				new CalculBriberix(carte.Total, Prix(frais), carte.TotalTaxes, Prix(prixCents - frais - (carte.Don.Cents ?? 0))));
		});
		g.MapPost("moi/coaching/stripe/connecter", (HttpContext h) =>
		{
			var moi = Qui(h);
			moi.Coaching.Stripe = "a_terminer";
			return new { url = PaiementFictif(h, "stripe/connecter/coach/" + moi.Id) };
		});
		// Le compte Stripe n'est jamais prêt ici : rien n'y est encaissé.
		g.MapPost("moi/coaching/stripe/verifier", (HttpContext h) => MonCoaching(Qui(h)));
		g.MapPost("moi/coaching/stripe/oublier", (HttpContext h) =>
		{
			var moi = Qui(h);
			moi.Coaching.Stripe = "aucun";
			return MonCoaching(moi);
		});
		g.MapPost("moi/coaching/image", async (HttpContext h) =>
		{
			var moi = Qui(h);
			var formulaire = await h.Request.ReadFormAsync();
			if (formulaire.Files["image"] is { } fichier)
			{
				if (fichier.Length > 8 * 1024 * 1024) throw new Refus("image_lourde", "Image trop lourde : 8 Mo au plus.", 400, "image");
				using var memoire = new MemoryStream();
				await fichier.CopyToAsync(memoire);
				moi.Coaching.Image = $"data:{(fichier.ContentType is { Length: > 0 } t ? t : "image/png")};base64,{Convert.ToBase64String(memoire.ToArray())}";
			}
			else moi.Coaching.Image = null;
			return new { image = moi.Coaching.Image };
		});
		g.MapGet("moi/coaching/commandes", (HttpContext h) =>
		{
			var moi = Qui(h);
			return new CommandesCoaching([.. CommandesCoaching.Where(c => c.Coach == moi.Id).OrderByDescending(c => c.CreeeLe).Select(Ligne)],
				[.. CommandesCoaching.Where(c => c.Eleve == moi.Id).OrderByDescending(c => c.CreeeLe).Select(Ligne)]);
		});
	}
}
