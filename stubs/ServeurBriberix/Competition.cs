// Stand-in du serveur BRIBERIX : la compétition. Les Cups du samedi (Cups.cs), le palmarès calculé
// des résultats (Palmares.cs), l'événement en direct et la sélection des champions (GrandTournoi.cs),
// mes matchs et les signalements (Matchs.cs), les tournois d'organisation (Tournois.cs), l'Ironman
// (Ironman.cs), le jeu de cartes (Cartes.cs) et ce que le serveur sait des joueurs (Joueurs.cs).
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Routing;

namespace ServeurBriberix;

public sealed partial class Monde
{
	/// <summary>L'heure du monde : celle du poste.</summary>
	public static DateTimeOffset Maintenant => DateTimeOffset.UtcNow;

	/// <summary>Le hasard du monde, semé pour que deux démarrages se ressemblent.</summary>
	readonly Random _hasard = new(2026);

	partial void RoutesCompetition(RouteGroupBuilder g)
	{
		RoutesCups(g);
		RoutesPalmares(g);
		RoutesGrandTournoi(g);
		RoutesMatchs(g);
		RoutesTournois(g);
		RoutesIronman(g);
		RoutesCartes(g);
		RoutesJoueurs(g);
	}

	partial void SemerCompetition()
	{
		SemerCups();
		SemerGrandTournoi();
		SemerTournois();
		SemerIronman();
	}

	/// <summary>Un membre semé pour la compétition, avec sa carte de joueur (le rang compte pour les Cups).</summary>
	Compte SemerJoueur(string nom, string affiche, string rang, string poste)
	{
		var c = Semer(nom, affiche, nom.Replace("_", "") + "@briberix.test", affiche.Split(' ')[0], "Joueur", ["joueur"]);
		c.RiotId = affiche.Replace(" ", "") + "#QC1";
		c.Carte = c.Carte with { RangActuel = rang, PostePrincipal = poste, RiotId = c.RiotId };
		return c;
	}

	/// <summary>L'adresse de ce stand-in lui-même, pour les pages web qu'il nomme (rien ne sort de la machine).</summary>
	static string Ici(HttpContext h, string chemin) => $"{h.Request.Scheme}://{h.Request.Host}/{chemin}";
}
