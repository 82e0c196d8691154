namespace garnevan.sydario.com.Services.Api.Simulation;

/// <summary>
/// Le monde du bac à sable : le compte connecté et tout ce qui l'entoure (joueurs, équipes,
/// organisations, scrims, recherches, bassin, missives). Chaque connexion en crée un neuf ;
/// <see cref="ApiBriberixSimulee"/> y applique les règles du serveur.
/// </summary>
sealed class MondeSimule
{
	/// <summary>L'heure où le monde a été semé : les dates fictives s'y rapportent.</summary>
	public static readonly DateTimeOffset Maintenant0 = DateTimeOffset.UtcNow;

	/// <summary>L'identifiant du i-ème joueur semé : loin des comptes du serveur.</summary>
	public static long P(int i) => 10_000 + i;

	/// <summary>L'icône de profil d'un joueur, sur Data Dragon.</summary>
	public static string Avatar(int icone) => $"https://ddragon.leagueoflegends.com/cdn/15.20.1/img/profileicon/{icone}.png";

	/// <summary>La clé de la semaine ISO d'une date, comme « 2026-W41 ».</summary>
	public static string SemaineCle(DateTimeOffset d) =>
		$"{System.Globalization.ISOWeek.GetYear(d.DateTime)}-W{System.Globalization.ISOWeek.GetWeekOfYear(d.DateTime):00}";

	/// <summary>Le nom réduit en adresse : minuscules sans accents, tirets entre les mots.</summary>
	public static string Slug(string nom)
	{
		var sansAccents = new string(nom.Trim().ToLowerInvariant().Normalize(System.Text.NormalizationForm.FormD)
			.Where(c => System.Globalization.CharUnicodeInfo.GetUnicodeCategory(c) != System.Globalization.UnicodeCategory.NonSpacingMark).ToArray());
		return System.Text.RegularExpressions.Regex.Replace(sansAccents, "[^a-z0-9]+", "-").Trim('-');
	}

	long _prochain = 20_000;

	public long MoiId;
	public string Courriel = "";
	public List<string> Roles = [];
	public bool RolesChoisis, DeuxFacteurs;
	public string? Secret2fa;
	public DateTimeOffset? ProtectionDepuis;
	public HashSet<string> DocumentsSignes = [];
	public ReglagesNotifications ReglagesNotifications = new("", "", true);
	public List<NotificationS> Notifications = [];
	public List<CompteRiotLie> Secondaires = [];
	public LiaisonEnAttente? LiaisonEnAttente;
	public long? EquipeActive;
	public Dictionary<long, JoueurS> Joueurs = [];
	public Dictionary<long, EquipeS> Equipes = [];
	public Dictionary<long, OrgS> Organisations = [];
	public List<Scrim> Scrims = [];
	public List<Recherche> Recherches = [];
	public List<OffreBassin> Bassin = [];

	public JoueurS Moi => Joueurs[MoiId];

	/// <summary>L'équipe active du compte, à défaut la première des siennes.</summary>
	public EquipeS? EquipeDuMoi =>
		EquipeActive is { } id && Equipes.TryGetValue(id, out var e) ? e : EquipesDe(MoiId).FirstOrDefault();

	/// <summary>Un identifiant neuf.</summary>
	public long Nouvel() => ++_prochain;

	/// <summary>Le monde avant toute connexion : un invité parmi les joueurs semés.</summary>
	public static MondeSimule Neuf() => Creer(true, "invite", "", 0, null, connecte: false);

	/// <summary>
	/// Un monde semé autour du compte. <paramref name="neuf"/> : un compte qui vient de s'inscrire,
	/// sans rien de fait. <paramref name="connecte"/> : le compte est celui du serveur, qui a déjà
	/// fait ses étapes ; Riot et Discord viennent de la session. Sinon, le compte de démonstration :
	/// Riot et Discord liés, capitaine d'une équipe.
	/// </summary>
	public static MondeSimule Creer(bool neuf, string nom, string courriel, long id, string? affiche, bool connecte)
	{
		var m = new MondeSimule { MoiId = id, Courriel = courriel };
		m.Joueurs[id] = new JoueurS { Id = id, Nom = nom, Affiche = affiche ?? nom, Icone = 29 };
		m.Semer();
		if (neuf) return m;

		m.Roles = ["joueur"];
		m.RolesChoisis = true;
		m.DocumentsSignes = ["reglements", "conditions"];
		if (connecte) return m;

		var moi = m.Moi;
		(moi.RiotId, moi.Puuid, moi.Verifie, moi.Discord, moi.DiscordVisible) = (nom + "#QC1", "puuid-" + nom, true, nom + "_discord", true);
		(moi.Palier, moi.Division, moi.Points, moi.Victoires, moi.Defaites) = ("GOLD", "II", 47, 38, 31);
		(moi.Poste, moi.PosteAlt, moi.Recherche, moi.Disponibilite) = ("mid", "support", "", "semaine");
		var hiboux = m.Equipes[P(100)];
		hiboux.Membres[0].Capitaine = false;
		hiboux.Membres.Insert(0, new MembreS { JoueurId = id, Capitaine = true, Role = "main", Arrive = Maintenant0.AddDays(-60) });
		m.EquipeActive = hiboux.Id;
		foreach (var o in m.Organisations.Values) o.Joueurs.Add(id);
		m.Missive("Bienvenue dans le bac à sable", "Tout ce que tu fais ici reste sur cet appareil.", new LienApp("accueil"));
		m.Missive("Scrim réservé", "Les Loups de Québec affrontent ton équipe samedi.", new LienApp("scrims"));
		return m;
	}

	/// <summary>Les joueurs, équipes, organisations, scrims, recherches et offres du bassin.</summary>
	void Semer()
	{
		(string Nom, string Palier, string Division, string Poste, string Recherche)[] gens =
		[
			("hibou_gris", "GOLD", "I", "top", ""), ("plume_vive", "PLATINUM", "IV", "jungle", ""),
			("serre_d_or", "GOLD", "III", "adc", ""), ("nuit_blanche", "SILVER", "I", "support", "joueurs"),
			("loup_alpha", "PLATINUM", "II", "top", ""), ("croc_bleu", "EMERALD", "IV", "jungle", ""),
			("lune_rousse", "PLATINUM", "I", "mid", ""), ("meute_vive", "GOLD", "I", "adc", "les_deux"),
			("renard_fou", "SILVER", "II", "mid", "equipe"), ("braise_qc", "BRONZE", "I", "support", "equipe"),
			("givre_nord", "DIAMOND", "III", "jungle", "equipe"), ("cendre_vive", "GOLD", "IV", "top", "joueurs"),
		];
		string[] postes = ["top", "jungle", "mid", "adc", "support"];
		for (var i = 0; i < gens.Length; i++)
		{
			var (nom, palier, division, poste, recherche) = gens[i];
			Joueurs[P(i)] = new JoueurS
			{
				Id = P(i), Nom = nom, Affiche = nom.Replace('_', ' '), RiotId = nom + "#QC" + i, Puuid = "puuid-" + nom,
				Verifie = true, Discord = nom + "_discord", DiscordVisible = i % 2 == 0, Icone = 500 + i,
				Palier = palier, Division = division, Points = 10 + 7 * i, Victoires = 20 + i, Defaites = 15 + i,
				Poste = poste, PosteAlt = postes[(Array.IndexOf(postes, poste) + 2) % 5], Recherche = recherche,
				Disponibilite = i % 3 == 0 ? "fin" : "semaine", Certifie = i % 4 == 0, Favoris = ["Ahri", "LeeSin"],
			};
		}

		EquipeS Equipe(int n, string nom, string tag, string cup, params int[] joueurs)
		{
			var e = new EquipeS
			{
				Id = P(n), Nom = nom, Tag = tag, Slug = Slug(nom), Cup = cup, Code = tag + "-" + (1000 + n),
				Description = "Une équipe de la communauté.", Membres = [.. joueurs.Select((j, k) => new MembreS
				{
					JoueurId = P(j), Capitaine = k == 0, Role = k < 5 ? "main" : "sub", Arrive = Maintenant0.AddDays(-90 + k),
				})],
			};
			return Equipes[e.Id] = e;
		}
		Equipe(100, "Les Hiboux", "HIB", "division_toxique", 0, 1, 2, 3);
		Equipe(101, "Les Loups de Québec", "LQC", "division_ultra_toxique", 4, 5, 6, 7).Besoins = ["sub_support"];
		Equipe(102, "Braises du Nord", "BDN", "division_toxique", 11, 10).Besoins = ["mid", "adc", "support"];

		var cercle = new OrgS
		{
			Id = P(200), ChefId = P(4), Nom = "Le Cercle des Hiboux", Tag = "CDH", Slug = "le-cercle-des-hiboux",
			Description = "Les équipes du Québec, réunies.", Code = "ORDRE-CDH", Joueurs = [P(8)],
			Tournois = [(P(210), "Tournoi du Cercle", null, Maintenant0.AddDays(12), "inscriptions", [])],
		};
		var ligue = new OrgS { Id = P(201), ChefId = P(11), Nom = "Ligue de la Braise", Tag = "LDB", Slug = "ligue-de-la-braise", Code = "ORDRE-LDB" };
		Organisations[cercle.Id] = cercle;
		Organisations[ligue.Id] = ligue;
		Equipes[P(101)].OrgId = cercle.Id;
		Equipes[P(102)].OrgId = ligue.Id;

		var samedi = Maintenant0.Date.AddDays(((int)DayOfWeek.Saturday - (int)Maintenant0.DayOfWeek + 7) % 7 + 7).AddHours(19);
		Scrims.Add(new Scrim(Nouvel(), "ouvert", samedi, "bo3", "Pratique avant la Cup.", ResumeEquipe(P(101)), null, null, new(false, false, false)));
		Scrims.Add(new Scrim(Nouvel(), "ouvert", samedi.AddDays(1), "bo1", "", ResumeEquipe(P(102)), null, null, new(false, false, false)));
		Scrims.Add(new Scrim(Nouvel(), "reserve", samedi.AddDays(-2), "bo1", "Revanche !", ResumeEquipe(P(101)), ResumeEquipe(P(102)), null, new(false, false, false)));

		Recherches.Add(new Recherche(Nouvel(), ResumeJoueur(P(8)), "flex", 2, "mid", ["jungle", "adc"], "soir",
			Maintenant0.Date.AddHours(20), "SILVER", "PLATINUM", "Flex ce soir, ambiance détendue.", [], Maintenant0.AddHours(26)));
		Recherches.Add(new Recherche(Nouvel(), ResumeJoueur(P(9)), "solo", 1, "support", ["adc"], "maintenant",
			Maintenant0, "BRONZE", "GOLD", "Un ADC pour monter ensemble.", [], Maintenant0.AddHours(2)));

		var semaine = SemaineCle(Maintenant0);
		Bassin.Add(new OffreBassin(Nouvel(), ResumeJoueur(P(10)), "sub_jungle", ["jungle"], "Disponible le samedi.", semaine, null));
		Bassin.Add(new OffreBassin(Nouvel(), ResumeJoueur(P(6)), "coach", ["mid"], "Revue de parties.", semaine, null));
	}

	/// <summary>Les équipes dont le joueur est membre (pas seulement invité).</summary>
	public IEnumerable<EquipeS> EquipesDe(long joueur) =>
		Equipes.Values.Where(e => e.Membres.Any(m => m.JoueurId == joueur && !m.Invite));

	public IReadOnlyList<Rang> RangsDe(JoueurS j)
	{
		var rangs = new List<Rang>();
		if (j.Palier.Length > 0) rangs.Add(new("RANKED_SOLO_5x5", j.Palier, j.Division, j.Points, j.Victoires, j.Defaites));
		if (j.FlexPalier.Length > 0) rangs.Add(new("RANKED_FLEX_SR", j.FlexPalier, j.FlexDivision, 0, 0, 0));
		return rangs;
	}

	public JoueurResume ResumeJoueur(long id)
	{
		var j = Joueurs[id];
		return new JoueurResume(j.Id, j.Nom, j.Affiche, Avatar(j.Icone),
			j.RiotId is null ? null : new RiotResume(j.RiotId, j.Puuid ?? "", j.Serveur, j.Verifie),
			j.Palier.Length == 0 ? null : new RangReference(j.Palier, j.Division, $"{j.Palier} {j.Division}"),
			j.Certifie, SurDiscord: j.Discord is not null, PointsRang: j.Points);
	}

	public EquipeResume ResumeEquipe(long id)
	{
		var e = Equipes[id];
		var effectif = e.Membres.Count(m => !m.Invite);
		return new EquipeResume(e.Id, e.Slug, e.Nom, e.Tag, e.Logo, e.Cup, effectif,
			e.Membres.Count(m => m.Role == "main" && !m.Invite) >= 5, e.Recrute, e.Recrute && e.Besoins.Count > 0,
			e.OrgId is { } org && Organisations.ContainsKey(org) ? ResumeOrg(org) : null);
	}

	public OrganisationResume ResumeOrg(long id)
	{
		var o = Organisations[id];
		return new OrganisationResume(o.Id, o.Slug, o.Nom, o.Tag, null);
	}

	public Membre MembreDe(MembreS m) =>
		new(ResumeJoueur(m.JoueurId), m.Role, m.Capitaine, m.Invite, Joueurs[m.JoueurId].Poste, m.Arrive);

	/// <summary>Un joueur par son nom d'utilisateur ou son Riot ID.</summary>
	public JoueurS? Trouver(string qui)
	{
		var q = qui.Trim();
		return Joueurs.Values.FirstOrDefault(j => string.Equals(j.Nom, q, StringComparison.OrdinalIgnoreCase)
			|| string.Equals(j.RiotId, q, StringComparison.OrdinalIgnoreCase));
	}

	/// <summary>Une missive dans la boîte du compte.</summary>
	public void Missive(string titre, string corps, LienApp? lien) =>
		Notifications.Add(new NotificationS { Id = Nouvel(), Titre = titre, Corps = corps, Lien = lien ?? new LienApp("missives"), Le = DateTimeOffset.UtcNow });
}
