// Stand-in du serveur BRIBERIX : les échanges entre membres et ce qui les entoure. Chaque part a son
// fichier : Messages.cs (messagerie chiffrée et chat), Reseaux.cs (communauté, plateforme sociale,
// domaines et titres Discord), OutilsEquipes.cs (try-outs, recrutement, managers, notes, dispos),
// Genea.cs (l'arbre), Coaching.cs (coachs et commandes), Boutique.cs (boutique, dons, commanditaires,
// publicités, paiements des organisations). Rien n'y est jamais payé : une adresse de paiement mène
// à PaiementFictif, sur ce poste, qui ne paie rien.
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Routing;

namespace ServeurBriberix;

public sealed partial class Monde
{
	partial void RoutesEchanges(RouteGroupBuilder g)
	{
		RoutesMessages(g);
		RoutesReseaux(g);
		RoutesOutilsEquipes(g);
		RoutesGenea(g);
		RoutesCoaching(g);
		RoutesBoutique(g);
		// Où mène un paiement, un compte Stripe ou un site extérieur : une page de ce poste qui ne fait rien.
		g.MapGet("paiement-fictif/{**quoi}", (string quoi) =>
			Results.Content($"<p>Stand-in du serveur BRIBERIX : « {System.Net.WebUtility.HtmlEncode(quoi)} ». Rien n'est payé ni ouvert ici.</p>", "text/html; charset=utf-8"));
	}

	partial void SemerEchanges()
	{
		SemerMessages();
		SemerReseaux();
		SemerOutilsEquipes();
		SemerGenea();
		SemerCoaching();
		SemerBoutique();
	}

	/// <summary>Une adresse de ce poste, qui ne paie ni n'ouvre rien : là où le serveur enverrait chez Stripe ou ailleurs.</summary>
	static string PaiementFictif(HttpContext h, string quoi) => $"{h.Request.Scheme}://{h.Request.Host}{Serveur.Prefixe}/paiement-fictif/{quoi}";

	/// <summary>Le membre désigné par son nom d'utilisateur, son Riot ID ou son matricule ; sinon, un refus sur le champ donné.</summary>
	Compte Designe(string? qui, string champ = "joueur")
	{
		var q = (qui ?? "").Trim();
		return MembreNomme(q) ?? Membres.FirstOrDefault(m => Matricule(m) == q)
			?? throw new Refus("joueur_introuvable", $"Aucun membre ne répond à « {q} ».", 404, champ);
	}
}
