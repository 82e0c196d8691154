// Stand-in du serveur BRIBERIX : le panneau d'administration du Grand Tournoi (AdminEvenement : admin/evenement/{cup}
// et ses actions). Il agit sur les Cups de la compétition (Cups.cs, GrandTournoi.cs) : l'édition de la semaine de
// chaque Cup, ses équipes inscrites et les équipes d'essai que l'admin ajoute ; « démarrer » tire le tableau dans
// l'ordre des piges, puis chaque victoire inscrite le fait avancer jusqu'au champion. Les joueurs voient la même
// chose dans GET evenement, /grand-tournoi et /cups.
// Riot (codes de tournoi), Discord (salons vocaux) et Mastodon n'existent pas ici : leurs actions le disent.
using System.Text.Json.Nodes;
using garnevan.sydario.com.Services.Api;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Routing;

namespace ServeurBriberix;

public sealed partial class Monde
{
	/// <summary>Les formats des séries d'une Cup, par clé (celles du référentiel de l'application).</summary>
	static readonly Dictionary<string, string> FormatsCup = new()
	{
		["bo1"] = "BO1 à tous les tours", ["bo3f"] = "BO1, puis finale en BO3", ["bo3s"] = "BO1, puis demi-finales et finale en BO3", ["bo3"] = "BO3 à tous les tours",
	};
	static readonly Dictionary<string, string> CamerasCup = new() { ["optionnelle"] = "Caméra optionnelle", ["obligatoire"] = "Caméra obligatoire" };

	/// <summary>Les équipes d'essai que l'admin ajoute : sans joueurs, le monde les fait jouer.</summary>
	public readonly HashSet<long> EquipesEssai = [];
	/// <summary>Les retenues sur les dons (taxes, virement), en % du don.</summary>
	public decimal RetenueTaxes, RetenueVirement;

	static long Ms(DateTimeOffset d) => d.ToUnixTimeMilliseconds();

	void RoutesEvenement(RouteGroupBuilder g)
	{
		g.MapGet("admin/evenement/{cup}", (HttpContext h, string cup) => { Administrateur(h); return Panneau(Cup(cup)); });
		g.MapPost("admin/evenement/{cup}/{action}", (HttpContext h, string cup, string action, JsonObject champs) =>
		{
			Administrateur(h);
			var c = Cup(cup);
			var e = Edition(c.Cle, SemaineCourante);
			string Champ(string cle) => champs[cle]?.ToString() ?? "";
			int Entier(string cle) => int.TryParse(Champ(cle), out var n) ? n : throw new Refus("champ_invalide", $"Champ « {cle} » invalide.", 400, cle);
			MatchCupMonde MatchVise() => e.Tours.SelectMany(t => t).FirstOrDefault(m => m.Tour == Entier("round") && m.Idx == Entier("idx") && m.A is not null && m.B is not null)
				?? throw new Refus("introuvable", "Ce match n'existe pas.", 404);
			string? selection = null;
			MatchCupMonde? code = null;
			var message = action switch
			{
				"codemode" when Champ("mode") is "manuel" or "fictif" or "riot" => Faire(() => c.ModeCodes = Champ("mode"), "Mode des codes enregistré."),
				"camera" when CamerasCup.ContainsKey(Champ("camera")) => Faire(() => c.Camera = Champ("camera"), "Caméra enregistrée."),
				"format" when FormatsCup.ContainsKey(Champ("format")) && Mode(e) <= 1 => Faire(() => c.Format = Champ("format"), "Format enregistré."),
				"retenues" => Faire(() => (RetenueTaxes, RetenueVirement) = (Pourcent(Champ("tax"), "tax"), Pourcent(Champ("transfer"), "transfer")), "Retenues enregistrées."),
				"factices" when e.Depart is null && e.Tours.Count == 0 => Faire(() =>
				{
					for (var n = Math.Min(Math.Clamp(Entier("n"), 1, 32), c.Places - e.Equipes.Count); n > 0; n--)
					{
						var numero = EquipesEssai.Count + 1;
						var essai = new Equipe { Id = NouvelId(), Slug = $"essai-{numero}", Nom = $"Essai {numero}", Tag = $"E{numero}", Cup = c.Cle };
						Equipes.Add(essai);
						EquipesEssai.Add(essai.Id);
						EquipesDuMonde.Add(essai.Id);
						e.Equipes.Add(essai.Id);
					}
				}, "Équipes d'essai ajoutées."),
				"factices-retirer" => Faire(() =>
				{
					foreach (var x in EditionsCups.Where(x => x.Depart is null && x.Tours.Count == 0)) x.Equipes.RemoveAll(EquipesEssai.Contains);
					Equipes.RemoveAll(x => EquipesEssai.Contains(x.Id) && !EditionsCups.Any(ed => ed.Equipes.Contains(x.Id)));
					EquipesEssai.RemoveWhere(id => Equipes.All(x => x.Id != id));
				}, "Équipes d'essai retirées."),
				"demarrer" when e.Depart is null && !e.Terminee && e.Equipes.Count >= 2 => Faire(() =>
				{
					(e.Depart, e.Minutes) = (Maintenant, Math.Clamp(Entier("minutes"), 5, 60));
					if (e.Tours.Count == 0) TirerTableau(e);
					// L'appel des capitaines : chacun l'apprend en direct (le toast « Appel des capitaines »).
					foreach (var x in e.Equipes.Select(Equipe).Where(x => x.Capitaine is not null))
						Publier(new EvenementFlux("appel", c.Cle, $"{c.Nom} : le Grand Tournoi commence, présente-toi dans {e.Minutes} minutes.", c.Cle), [x.Capitaine!.Value]);
				}, "L'événement est démarré : les capitaines sont avisés."),
				"arreter" when e.Depart is not null && !e.Terminee => Faire(() => e.Depart = null, "La convocation est retirée."),
				"vu" => Faire(() => { if (Champ("on") == "1") e.Vus.Add(Entier("user")); else e.Vus.Remove(Entier("user")); }, "Présence notée."),
				"question" => Faire(() => e.Questions.Add((Entier("a"), Entier("b"))), "La question est envoyée aux deux joueurs."),
				"code" when Champ("code").Trim().Length > 0 => Faire(() => (code = MatchVise()).Code = Champ("code").Trim(), "Le code est envoyé aux deux équipes."),
				"codetest" => Faire(() => (code = MatchVise()).Code = $"ESSAI-{Random.Shared.Next(100000, 999999)}", "Un code fictif est envoyé aux deux équipes."),
				"dimanche" => Faire(() => MatchVise().Heure = "Dimanche", "Le match est reporté au dimanche."),
				"gagnant" => Faire(() => Gagner(e, MatchVise(), Entier("team"), Champ("score")), "La victoire est inscrite."),
				"verifier" or "fictif" when c.ModeCodes == "fictif" => Faire(() => { var m = MatchVise(); Gagner(e, m, _hasard.Next(2) == 0 ? m.A!.Value : m.B!.Value, "2-1"); }, "Un résultat fictif est inscrit."),
				"essai-tour" => Faire(() =>
				{
					// Seuls les matchs que le monde joue des deux côtés, sans sélection ouverte : ceux des vraies personnes restent.
					foreach (var m in e.Tours.SelectMany(t => t).Where(m => m.Gagnant is null && m.Selection is null && m.A is { } a && m.B is { } b && EquipesDuMonde.Contains(a) && EquipesDuMonde.Contains(b)).ToList())
						Gagner(e, m, _hasard.Next(2) == 0 ? m.A!.Value : m.B!.Value, "2-0");
				}, "Les matchs d'essai du tour sont terminés."),
				"selection" => Faire(() =>
				{
					long a = Entier("a"), b = Entier("b");
					var m = e.Tours.SelectMany(t => t).FirstOrDefault(m => m.Gagnant is null && ((m.A, m.B) == (a, b) || (m.A, m.B) == (b, a)))
						?? throw new Refus("introuvable", "Ce match n'existe pas.", 404);
					selection = m.Selection ?? OuvrirSelection(e, m).Code;
				}, "La sélection des champions est ouverte."),
				"vocal" => "Discord n'est pas relié à ce serveur d'essai : personne à déplacer.",
				"coderiot" or "verifier" => throw new Refus("riot_indisponible", "Riot n'est pas joignable d'ici : tape le code toi-même, ou passe en mode essai.", 503),
				"mastodon" => throw new Refus("mastodon_indisponible", "La publication sur Mastodon n'est pas branchée ici.", 503),
				_ => throw new Refus("action_refusee", $"« {action} » n'est pas possible maintenant dans cette Cup.", 409),
			};
			// Ce que l'administration change se voit dans /grand-tournoi, en direct ; un code, seulement par les deux équipes.
			Publier(new EvenementFlux("evenement", c.Cle, message, c.Cle, code?.Code), code is null ? null : MembresDe(code.A, code.B));
			return new ReponseActionEvenement(true, message, selection, EtatDirect(e));
		});
	}

	static string Faire(Action a, string message) { a(); return message; }

	static decimal Pourcent(string texte, string champ) =>
		decimal.TryParse(texte.Replace(',', '.'), System.Globalization.NumberStyles.Number, System.Globalization.CultureInfo.InvariantCulture, out var p) && p is >= 0 and <= 100
			? p : throw new Refus("pourcentage_invalide", "Un pourcentage de 0 à 100.", 400, champ);

	/// <summary>Inscrit la victoire qu'écrit l'administration ; le tableau avance (GrandTournoi.cs).</summary>
	void Gagner(EditionCup e, MatchCupMonde m, long equipe, string? score)
	{
		if (m.Gagnant is not null) throw new Refus("deja_joue", "Ce match a déjà son vainqueur.", 409);
		if (equipe != m.A && equipe != m.B) throw new Refus("equipe_invalide", "Cette équipe ne joue pas ce match.", 400, "team");
		InscrireResultat(e, m, equipe, score is { Length: > 0 } ? score : "1-0");
	}

	PanneauEvenement Panneau(CupMonde c)
	{
		var e = Edition(c.Cle, SemaineCourante);
		var etat = EtatDirect(e);
		var reelles = e.Equipes.Where(id => !EquipesEssai.Contains(id)).Select(Equipe).ToList();
		var presence = etat.Mode is >= 1 and < 4 ? reelles.Select(x => new EquipePresence(x.Id, x.Nom, x.Tag, x.Membres.Select(m => Membre(m.Key)).Select(j =>
			new JoueurPresence(j.Id, j.NomAffiche, x.Membres[j.Id] == "remplacant" ? "sub" : "main", e.Vus.Contains(j.Id), new VoixJoueur(j.Discord is not null, null, null, null, null), x.Tag)).ToList())).ToList() : [];
		var joueurs = presence.SelectMany(p => p.Players).ToList();
		var paires = joueurs.SelectMany((a, i) => joueurs.Skip(i + 1).Where(b => Membre(a.Id).Empreintes.Overlaps(Membre(b.Id).Empreintes))
			.Select(b => new PaireReseau(a, b, "appareil", false, e.Questions.Contains((a.Id, b.Id)) || e.Questions.Contains((b.Id, a.Id))))).ToList();
		// L'appel des capitaines : leur réponse (GrandTournoi.cs) ; sans réponse après 5 minutes, toute l'équipe est avisée.
		var appel = etat.Mode == 1 ? reelles.Where(x => x.Capitaine is not null).Select(x => new AppelListe(x.Id,
			InscriptionDe(x).Appel is "attente" && Maintenant - e.Depart!.Value > TimeSpan.FromMinutes(5) ? "relance" : InscriptionDe(x).Appel, x.Tag, x.Nom,
			Membre(x.Capitaine!.Value).NomAffiche, Membre(x.Capitaine!.Value).NomUtilisateur, Ms(e.Depart!.Value))).ToList() : [];
		var n = Numero(SemaineCourante);
		var saison = new SaisonSemaine(NumeroSaison, TrimestreDe(n), SemaineDuTrimestre(n), n < 1 ? "avant" : "saison", Samedi(SemaineCourante), LundiSaison);
		return new PanneauEvenement(c.Cle, c.Slug, etat, c.ModeCodes, c.Format, FormatsCup, c.Camera, CamerasCup, presence, paires, appel, saison,
			new EtatMastodon(false, false), null, 300_000);
	}
}
