// Stand-in du serveur BRIBERIX : mes données (/sceaux, onglet « Mes données ») : l'export en JSON de ce que ce
// serveur garde sur le membre, et la suppression du compte avec son mot de passe : ses sessions finissent, son
// courriel ne connecte plus, son nom réel et sa fiche s'effacent ; ses vidéos liées restent, au nom du site.
using System.Security.Cryptography;
using System.Text.Json;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Routing;

namespace ServeurBriberix;

public sealed partial class Compte
{
	public bool Supprime;
}

public sealed partial class Monde
{
	static readonly JsonSerializerOptions JsonExport = new(JsonSerializerDefaults.Web) { WriteIndented = true };

	void RoutesDonnees(RouteGroupBuilder g)
	{
		g.MapGet("moi/donnees", (HttpContext h) =>
		{
			var moi = Qui(h);
			return Results.Bytes(JsonSerializer.SerializeToUtf8Bytes(new
			{
				compte = MoiDe(moi), nomReel = new { moi.Prenom, moi.Nom }, moi.InscritLe, carteJoueur = moi.Carte,
				sessions = Sessions.Values.Where(s => s.Compte == moi.Id).Select(s => new { appareil = s.Appareil.Nom, s.Debut, s.ExpireLe }),
				comptesLies = ComptesLiesDe(moi), liensDefaits = LiensDefaits.Where(l => l.Maitre == moi.Id || l.Compte == moi.Id),
				achats = AchatsBourse.Where(a => a.Compte == moi.Id),
				factures = Factures.Where(f => f.Compte == moi.Id).Select(f => new { f.Numero, f.Le, lignes = f.Lignes.Select(l => new { l.Libelle, l.Cents }) }),
				videos = VideosGardees.Where(v => v.Auteur == moi.Id).Select(EnRediffusion),
			}, JsonExport), "application/json");
		});
		g.MapDelete("moi", (HttpContext h, [FromBody] JsonObject o) =>
		{
			var moi = Qui(h);
			if ((string?)o["motDePasse"] != moi.MotDePasse) throw new Refus("mot_de_passe", "Mot de passe incorrect.", 400, "motDePasse");
			FermerSessions(moi.Id);
			foreach (var lie in Membres.Where(m => m.Maitre == moi.Id)) lie.Maitre = null;
			(moi.Supprime, moi.Courriel, moi.MotDePasse, moi.NomAffiche, moi.Prenom, moi.Nom, moi.RiotId, moi.Discord, moi.Carte, moi.Maitre) =
				(true, "", Convert.ToHexString(RandomNumberGenerator.GetBytes(16)), "Compte supprimé", "", "", null, null, new(), null);
			moi.Empreintes.Clear();
			return Results.NoContent();
		});
	}
}
