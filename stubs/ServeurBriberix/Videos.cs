// Stand-in du serveur BRIBERIX : les vidéos des matchs des Cups de la semaine (/rediffusions, « Vidéos et enregistrement »
// du Grand Tournoi). Un membre s'engage à enregistrer un match (la vue d'une équipe), lie un lien YouTube, ou envoie le
// fichier : l'adresse d'envoi est sur ce poste et répond comme l'envoi reprenable de YouTube (morceaux PUT avec
// Content-Range, 308 et Range pour reprendre) ; le fichier reçu est gardé en mémoire, servi ici, et lié au match à la fin.
using System.Net.Http.Headers;
using System.Security.Cryptography;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using garnevan.sydario.com.Services.Api;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Routing;

namespace ServeurBriberix;

/// <summary>Une vidéo liée à un match : un lien YouTube, ou un fichier envoyé ici (hébergé).</summary>
public sealed record VideoGardee(long Id, string Cup, string Semaine, int Tour, int Idx, string Sorte, int Partie, string Url, long Auteur, bool Heberge, DateTimeOffset Le);

/// <summary>Un membre qui enregistre un match, et sa vue (« a:mid » : le mid de l'équipe 1).</summary>
public sealed record EnregistreurGarde(string Cup, string Semaine, int Tour, int Idx, long Compte, string Place);

/// <summary>Un envoi de fichier : ce qui est annoncé, ce qui est reçu, et la vidéo qu'il est devenu.</summary>
public sealed class EnvoiGarde
{
	public string Id = "", Cup = "", Semaine = "", Sorte = "", Type = "";
	public long Compte, Taille;
	public int Tour, Idx, Partie;
	public DateTimeOffset Le = DateTimeOffset.UtcNow;
	public MemoryStream Recu = new();
	public VideoGardee? Video;
}

public sealed partial class Monde
{
	public readonly List<VideoGardee> VideosGardees = [];
	public readonly List<EnregistreurGarde> Enregistreurs = [];
	public readonly List<EnvoiGarde> EnvoisVideo = [];
	static readonly string[] PlacesVideo = [.. new[] { "a", "b" }.SelectMany(c => new[] { "auto", "top", "jungle", "mid", "adc", "support" }.Select(v => c + ":" + v))];
	static readonly Dictionary<string, string> SortesVideo = new() { ["match"] = "Match", ["coach"] = "Version du coach", ["joueur"] = "Point de vue d'un joueur", ["commentaire"] = "Commentaires" };
	const long TailleVideoMax = 128L << 30;

	/// <summary>Un match d'une Cup (de la semaine, pour les routes), ses deux équipes connues.</summary>
	MatchCupMonde MatchFilme(string cup, string semaine, int tour, int idx) =>
		EditionsCups.FirstOrDefault(e => e.Cup == cup && e.Semaine == semaine)?.Tours.ElementAtOrDefault(tour - 1)?.ElementAtOrDefault(idx) is { A: not null, B: not null } m ? m
			: throw new Refus("introuvable", "Ce match n'existe pas.", 404);

	bool Meme(string cup, string semaine, int tour, int idx, string c2, string s2, int t2, int i2) => (cup, semaine, tour, idx) == (c2, s2, t2, i2);

	Rediffusion EnRediffusion(VideoGardee v)
	{
		var m = MatchFilme(v.Cup, v.Semaine, v.Tour, v.Idx);
		return new Rediffusion(v.Id, v.Semaine, v.Cup, v.Tour, v.Idx, Resume(Equipe(m.A!.Value)), Resume(Equipe(m.B!.Value)), v.Sorte, SortesVideo[v.Sorte], v.Partie, v.Url,
			Membre(v.Auteur) is { Supprime: false } a ? a.NomAffiche : "BRIBERIX", v.Heberge, v.Le);
	}

	VideosMatch VueVideos(Compte moi, string cup, string semaine, int tour, int idx)
	{
		var m = MatchFilme(cup, semaine, tour, idx);
		var ici = Enregistreurs.Where(r => Meme(r.Cup, r.Semaine, r.Tour, r.Idx, cup, semaine, tour, idx)).ToList();
		return new VideosMatch(new MatchVideos(Resume(Equipe(m.A!.Value)), Resume(Equipe(m.B!.Value)), m.Gagnant is not null),
			[.. VideosGardees.Where(v => Meme(v.Cup, v.Semaine, v.Tour, v.Idx, cup, semaine, tour, idx)).Select(EnRediffusion)],
			[.. ici.Select(r => new Enregistreur(Resume(Membre(r.Compte)), r.Place))], [.. PlacesVideo.Except(ici.Select(r => r.Place))],
			ici.FirstOrDefault(r => r.Compte == moi.Id) is { } mien ? new MaPlace(mien.Place) : null!, true);
	}

	/// <summary>Ce qu'une vidéo annonce : la qualité promise, un genre connu, une seule vidéo par genre et par jour sur le match.</summary>
	void VideoPermise(string cup, string semaine, int tour, int idx, string sorte, int partie, bool qualite)
	{
		if (!qualite) throw new Refus("qualite", "Coche la case : la vidéo doit être en 1080p et 60 images par seconde au minimum.", 400, "qualite");
		if (!SortesVideo.ContainsKey(sorte)) throw new Refus("sorte", "Choisis le genre de vidéo.", 400, "sorte");
		if (VideosGardees.Any(v => Meme(v.Cup, v.Semaine, v.Tour, v.Idx, cup, semaine, tour, idx) && v.Sorte == sorte && v.Partie == partie))
			throw new Refus("deja_liee", "Une vidéo de ce genre est déjà liée à ce match : une vidéo liée ne se remplace pas et ne se retire pas. Écris à un administrateur s'il y a une erreur.", 422);
	}

	VideoGardee AjouterVideo(string cup, string semaine, int tour, int idx, string sorte, int partie, string url, long auteur, bool heberge)
	{
		var v = new VideoGardee(NouvelId(), cup, semaine, tour, idx, sorte, partie, url, auteur, heberge, DateTimeOffset.UtcNow);
		VideosGardees.Add(v);
		return v;
	}

	void RoutesVideos(RouteGroupBuilder g)
	{
		g.MapGet("rediffusions", (HttpContext h, string? cup, string? semaine, string? curseur) =>
		{
			Qui(h);
			var toutes = VideosGardees.Where(v => (cup is null || v.Cup == cup) && (semaine is null || v.Semaine == semaine)).OrderByDescending(v => v.Le).ToList();
			var debut = int.TryParse(curseur, out var n) ? n : 0;
			return new Page<Rediffusion>([.. toutes.Skip(debut).Take(20).Select(EnRediffusion)], debut + 20 < toutes.Count ? $"{debut + 20}" : null);
		});
		g.MapGet("evenement/matchs/{cup}/{tour:int}/{idx:int}/videos", (HttpContext h, string cup, int tour, int idx) => VueVideos(Qui(h), Cup(cup).Cle, SemaineCourante, tour, idx));
		g.MapPost("evenement/matchs/{cup}/{tour:int}/{idx:int}/enregistrement", (HttpContext h, string cup, int tour, int idx, JsonObject o) =>
		{
			var moi = Qui(h);
			var (c, s) = (Cup(cup).Cle, SemaineCourante);
			var place = (string?)o["place"] ?? "";
			if (!PlacesVideo.Contains(place)) throw new Refus("place", "Choisis une vue dans la liste.", 400, "place");
			if (MatchFilme(c, s, tour, idx).Gagnant is not null) throw new Refus("match_joue", "Ce match est déjà joué : lie plutôt ta vidéo.", 409);
			if (Enregistreurs.Any(r => Meme(r.Cup, r.Semaine, r.Tour, r.Idx, c, s, tour, idx) && r.Place == place && r.Compte != moi.Id))
				throw new Refus("place_prise", "Quelqu'un enregistre déjà cette vue : choisis-en une autre.", 409, "place");
			// Deux matchs en même temps de la même ronde, jamais plus (deux OBS).
			if (Enregistreurs.Count(r => r.Compte == moi.Id && r.Semaine == s && r.Tour == tour && !Meme(r.Cup, r.Semaine, r.Tour, r.Idx, c, s, tour, idx)) >= 2)
				throw new Refus("deux_matchs", "Tu enregistres déjà 2 matchs de ce tour, qui se jouent en même temps. Retire-toi d'un des deux pour prendre celui-ci.", 422);
			Enregistreurs.RemoveAll(r => r.Compte == moi.Id && Meme(r.Cup, r.Semaine, r.Tour, r.Idx, c, s, tour, idx));
			Enregistreurs.Add(new EnregistreurGarde(c, s, tour, idx, moi.Id, place));
			return VueVideos(moi, c, s, tour, idx);
		});
		g.MapDelete("evenement/matchs/{cup}/{tour:int}/{idx:int}/enregistrement", (HttpContext h, string cup, int tour, int idx) =>
		{
			var moi = Qui(h);
			var (c, s) = (Cup(cup).Cle, SemaineCourante);
			Enregistreurs.RemoveAll(r => r.Compte == moi.Id && Meme(r.Cup, r.Semaine, r.Tour, r.Idx, c, s, tour, idx));
			return VueVideos(moi, c, s, tour, idx);
		});
		g.MapPost("evenement/matchs/{cup}/{tour:int}/{idx:int}/videos", (HttpContext h, string cup, int tour, int idx, NouvelleVideo v) =>
		{
			var moi = Qui(h);
			var (c, s, partie) = (Cup(cup).Cle, SemaineCourante, Math.Clamp(v.Partie, 1, 7));
			MatchFilme(c, s, tour, idx);
			VideoPermise(c, s, tour, idx, v.Sorte, partie, v.Qualite);
			if (!Regex.IsMatch((v.Url ?? "").Trim(), @"^https://((www\.|m\.)?youtube\.com/(watch\?v=[\w-]{6,}|live/[\w-]{6,})|youtu\.be/[\w-]{6,})", RegexOptions.IgnoreCase))
				throw new Refus("lien", "Colle le lien d'une vidéo YouTube (youtube.com/watch?v=… ou youtu.be/…). Les autres sites ne sont pas acceptés.", 400, "url");
			AjouterVideo(c, s, tour, idx, v.Sorte, partie, v.Url!.Trim(), moi.Id, false);
			return VueVideos(moi, c, s, tour, idx);
		});
		g.MapPost("evenement/matchs/{cup}/{tour:int}/{idx:int}/videos/envoi", (HttpContext h, string cup, int tour, int idx, DebutEnvoiVideo d) =>
		{
			var moi = Qui(h);
			var (c, s, partie) = (Cup(cup).Cle, SemaineCourante, Math.Clamp(d.Partie, 1, 7));
			MatchFilme(c, s, tour, idx);
			VideoPermise(c, s, tour, idx, d.Sorte, partie, d.Qualite);
			if (d.Taille is < 1 or > TailleVideoMax) throw new Refus("taille", "Le fichier fait 128 Go au plus.", 400, "taille");
			if (!(d.Type ?? "").StartsWith("video/")) throw new Refus("type", "Ce fichier n'est pas une vidéo.", 400, "type");
			if (EnvoisVideo.Count(e => e.Compte == moi.Id && e.Le > DateTimeOffset.UtcNow.AddDays(-1)) >= 6) throw new Refus("six_par_jour", "Six envois par jour au plus : reprends demain.", 429);
			var envoi = new EnvoiGarde { Id = Convert.ToHexString(RandomNumberGenerator.GetBytes(16)).ToLowerInvariant(), Compte = moi.Id, Cup = c, Semaine = s, Tour = tour, Idx = idx,
				Sorte = d.Sorte, Partie = partie, Taille = d.Taille, Type = d.Type! };
			EnvoisVideo.Add(envoi);
			// YouTube donnerait l'adresse d'une session d'envoi reprenable ; celle-ci est sur ce poste.
			return new EnvoiVideo(envoi.Id, $"{h.Request.Scheme}://{h.Request.Host}{Serveur.Prefixe}/videos/televersement/{envoi.Id}");
		});
		// L'envoi reprenable, comme YouTube : « bytes */N » demande où l'on en est, « bytes a-b/N » apporte un morceau ;
		// 308 avec Range tant qu'il manque des octets, puis la fiche de la vidéo. L'adresse seule vaut autorisation.
		g.MapPut("videos/televersement/{id}", async (HttpContext h, string id) =>
		{
			var envoi = EnvoisVideo.FirstOrDefault(e => e.Id == id) ?? throw new Refus("introuvable", "Cette session d'envoi n'existe pas.", 404);
			var plage = ContentRangeHeaderValue.TryParse(h.Request.Headers.ContentRange, out var p) ? p : null;
			if (plage is { From: { } debut, Length: { } total } && debut == envoi.Recu.Length && total == envoi.Taille && envoi.Recu.Length < envoi.Taille)
				await h.Request.Body.CopyToAsync(envoi.Recu);
			if (envoi.Recu.Length >= envoi.Taille)
				return Results.Json(new { kind = "youtube#video", id = envoi.Id, status = new { uploadStatus = "uploaded" } });
			if (envoi.Recu.Length > 0) h.Response.Headers["Range"] = $"bytes=0-{envoi.Recu.Length - 1}";
			return Results.StatusCode(308);
		});
		g.MapPost("videos/envoi/{id}/fin", (HttpContext h, string id) =>
		{
			var moi = Qui(h);
			var envoi = EnvoisVideo.FirstOrDefault(e => e.Id == id && e.Compte == moi.Id) ?? throw new Refus("introuvable", "Envoi introuvable.", 404);
			if (envoi.Recu.Length < envoi.Taille) throw new Refus("envoi_incomplet", "Le fichier n'est pas encore tout reçu : reprends l'envoi.", 409);
			if (envoi.Video is null)
			{
				VideoPermise(envoi.Cup, envoi.Semaine, envoi.Tour, envoi.Idx, envoi.Sorte, envoi.Partie, true);
				envoi.Video = AjouterVideo(envoi.Cup, envoi.Semaine, envoi.Tour, envoi.Idx, envoi.Sorte, envoi.Partie,
					$"{h.Request.Scheme}://{h.Request.Host}{Serveur.Prefixe}/videos/fichiers/{envoi.Id}", moi.Id, true);
			}
			return new VideoEnvoyee($"{envoi.Video.Id}", envoi.Video.Url);
		});
		// La vidéo hébergée, comme sur la chaîne : son adresse suffit pour la regarder.
		g.MapGet("videos/fichiers/{id}", (string id) =>
			EnvoisVideo.FirstOrDefault(e => e.Id == id && e.Video is not null) is { } envoi ? Results.Bytes(envoi.Recu.ToArray(), envoi.Type) : throw new Refus("introuvable", "Cette vidéo n'existe pas.", 404));
		g.MapGet("moi/videos", (HttpContext h) =>
		{
			var moi = Qui(h);
			return new MesVideos([.. Enregistreurs.Where(r => r.Compte == moi.Id).Select(r =>
			{
				var m = MatchFilme(r.Cup, r.Semaine, r.Tour, r.Idx);
				return new EngagementVideo(r.Cup, r.Semaine, r.Tour, r.Idx, Resume(Equipe(m.A!.Value)), Resume(Equipe(m.B!.Value)), r.Place, m.Gagnant is not null,
					VideosGardees.Any(v => v.Auteur == moi.Id && Meme(v.Cup, v.Semaine, v.Tour, v.Idx, r.Cup, r.Semaine, r.Tour, r.Idx)));
			})], [.. VideosGardees.Where(v => v.Auteur == moi.Id).OrderByDescending(v => v.Le).Select(EnRediffusion)]);
		});
	}
}
