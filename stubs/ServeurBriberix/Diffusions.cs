// Stand-in du serveur BRIBERIX : les chaînes des membres (« Mes chaînes » dans /bestiaire) et les diffusions
// qu'en montrent /herauts et la surveillance des directs. Twitch, Kick et YouTube sont des stand-ins : le monde
// sait lui-même quelles chaînes sont en direct (une semée), sans jamais les appeler.
using garnevan.sydario.com.Services.Api;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Routing;

namespace ServeurBriberix;

public sealed partial class Compte
{
	public ChainesParService Chaines = new(null, null, null, null);
}

public sealed partial class Monde
{
	/// <summary>Les chaînes en direct, par adresse : le titre et les spectateurs.</summary>
	public readonly Dictionary<string, (string Titre, int Spectateurs)> EnDirect = [];

	static readonly Dictionary<string, string> AideChaines = new()
	{
		["twitch"] = "Ton nom de chaîne Twitch, ou l'adresse twitch.tv/…",
		["kick"] = "Ton nom de chaîne Kick, ou l'adresse kick.com/…",
		["youtube"] = "Seulement l'adresse youtube.com/channel/UC… (dans YouTube Studio → Personnalisation → Informations de base).",
		["facebook"] = "L'adresse de ta page ou de ton profil Facebook Gaming.",
	};

	void SemerDiffusions()
	{
		var (chouette, loup) = (MembreNomme("chouette")!, MembreNomme("loup_blanc")!);
		chouette.Chaines = chouette.Chaines with { Twitch = new ChaineService("https://www.twitch.tv/chouette_qc", true) };
		loup.Chaines = loup.Chaines with { Kick = new ChaineService("https://kick.com/loupblanc", true) };
		EnDirect["https://www.twitch.tv/chouette_qc"] = ("Soirée support : on grimpe en Platine", 42);
	}

	/// <summary>Les chaînes d'un membre dont les diffusions sont suivies : Twitch, Kick et YouTube.</summary>
	static IEnumerable<(string Plateforme, string Url)> ChainesDe(Compte c) =>
		new[] { ("twitch", c.Chaines.Twitch?.Url), ("kick", c.Chaines.Kick?.Url), ("youtube", c.Chaines.Youtube?.Url) }.Where(x => x.Item2 is not null).Select(x => (x.Item1, x.Item2!));

	MesChaines MesChaines(Compte c) => new(c.Chaines, AideChaines,
		ChainesDe(c).Where(x => EnDirect.ContainsKey(x.Url)).Select(x => new ChaineJoueur(x.Plateforme, x.Url, Cle(x.Url), null, true, EnDirect[x.Url].Titre)).FirstOrDefault()!);

	static string Cle(string url) => url.TrimEnd('/').Split('/')[^1];

	/// <summary>La chaîne saisie : null la garde, vide l'efface ; un nom devient l'adresse du service, à vérifier.</summary>
	static ChaineService? Chaine(string? valeur, ChaineService? avant, string service, string prefixe)
	{
		if (valeur is null) return avant;
		var v = valeur.Trim().TrimStart('@');
		if (v.Length == 0) return null;
		if (service == "youtube" && !v.Contains("youtube.com/channel/UC", StringComparison.OrdinalIgnoreCase))
			throw new Refus("youtube_invalide", "Pour YouTube, seule l'adresse youtube.com/channel/UC… est acceptée.", 400, "youtube");
		var url = v.StartsWith("http", StringComparison.OrdinalIgnoreCase) ? v : prefixe + v;
		return url == avant?.Url ? avant : new ChaineService(url, false);
	}

	void RoutesDiffusions(RouteGroupBuilder g)
	{
		g.MapGet("moi/chaines", (HttpContext h) => MesChaines(Qui(h)));
		g.MapPut("moi/chaines", (HttpContext h, ModificationChaines m) =>
		{
			var moi = Qui(h);
			var c = moi.Chaines;
			moi.Chaines = new ChainesParService(Chaine(m.Twitch, c.Twitch, "twitch", "https://www.twitch.tv/"), Chaine(m.Kick, c.Kick, "kick", "https://kick.com/"),
				Chaine(m.Youtube, c.Youtube, "youtube", "https://"), Chaine(m.Facebook, c.Facebook, "facebook", "https://www.facebook.com/"));
			return MesChaines(moi);
		});
		// Les chaînes de tous les membres ; en direct ou non, comme le monde le sait.
		g.MapGet("diffusions", (HttpContext h) =>
		{
			Qui(h);
			return Membres.SelectMany(m => ChainesDe(m).Select(x => EnDirect.TryGetValue(x.Url, out var d)
				? new Diffusion(x.Url, x.Plateforme, Cle(x.Url), null, true, d.Titre, Resume(m), "League of Legends", d.Spectateurs, null)
				: new Diffusion(x.Url, x.Plateforme, Cle(x.Url), null, false, null, Resume(m), null, null, null))).ToList();
		});
	}
}
