/*
 * Exercises the match pages on the shared bench: tavern, calendars, scrim lists and replays. Each
 * test renders a page, acts through the helpers, then compares the banner with the API's state
 * afterwards. Several expected messages are rebuilt from API data, such as the author of the
 * answered listing or the invited player's name, rather than written out, so they follow whatever
 * the demo data holds.
 */
using Bunit;
using garnevan.sydario.com.Components.Pages;

namespace garnevan.sydario.com.Tests;

/// <summary>Les joutes : la taverne, les calendriers, les lices, les rediffusions.</summary>
[Collection(nameof(PagesTests))]
public class JoutesTests : BancPages
{
	[Fact]
	public async Task La_taverne_repond_a_une_recherche_et_fait_entrer_au_bassin()
	{
		var cut = Render<Taverne>();
		cut.WaitForElement("article.recherche button.poste", Delai);
		// Answers a listing through its first position button. The single listing holding an
		// answer from this player is then found, and the expected banner is rebuilt from its
		// author and the referential's label for the chosen position.
		await cut.Cliquer("article.recherche button.poste");
		var recherche = Assert.Single(await Api.RecherchesAsync(), r => r.Reponses.Any(x => x.Joueur.Id == Session.Moi!.Id));
		Assert.Equal($"{recherche.Auteur.Nom} sait que tu viens jouer {Session.Referentiel!.Poste(recherche.Reponses[0].Poste)}.", cut.Find(".bandeau.info").TextContent);

		// The second tab holds the pool form. Unchecking the role checkbox leaves no role, which
		// the form refuses; checking it again lets the entry through.
		await cut.Cliquer("button.onglet:nth-child(2)");
		await cut.Saisir("fieldset input[type=checkbox]", false);
		await cut.Envoyer();
		Assert.StartsWith("Choisis au moins un rôle", cut.Find(".bandeau.erreur").TextContent);
		await cut.Saisir("fieldset input[type=checkbox]", true);
		await cut.Envoyer();
		Assert.Equal("Te voilà dans le bassin de la semaine.", cut.Find(".bandeau.info").TextContent);
		// The pool must hold exactly one entry for this player, and its kind must be "sub".
		Assert.Equal("sub", Assert.Single(await Api.BassinAsync(null), o => o.Joueur.Id == Session.Moi!.Id).Sorte);
	}

	[Fact]
	public async Task Un_jour_du_calendrier_montre_ses_cups_et_qui_est_libre_et_une_convocation_ne_part_qu_une_fois()
	{
		var cut = Render<Calendriers>();
		cut.WaitForElement(".calendrier-libres", Delai);
		// Picks the first day that shows both a cup marker and a free-player count, so the detail
		// panel contains both lists.
		await cut.InvokeAsync(() => cut.FindAll("button.calendrier-jour")
			.First(j => j.QuerySelector(".ev-cup") != null && j.QuerySelector(".calendrier-libres") != null).ClickAsync(new()));
		// The cups must be listed in exactly this order for that day.
		Assert.Equal(["Fury Cup", "DoDo Cup", "Amy Cup", "Crazy Cup"], cut.FindAll(".calendrier-detail .ev-cup + .liste-corps strong").Select(e => e.TextContent));
		var libres = cut.FindAll(".calendrier-detail .liste:last-child .portrait-nom").Select(e => e.TextContent).ToList();
		Assert.NotEmpty(libres);
		// The badge on the chosen day must read the number of names in the detail's last list; for
		// example, three names give "3 libres".
		Assert.Equal(cut.Find(".calendrier-jour.choisi .calendrier-libres").TextContent, $"{libres.Count} libres");

		// Sends the same convocation twice. The second attempt must end with "est déjà invité",
		// and the team's management view must hold a single sent invitation, naming the player
		// from the first banner.
		await cut.Cliquer(".calendrier-detail li button.bouton-plume");
		var invite = cut.Find(".bandeau.info").TextContent;
		Assert.Matches("^Convocation envoyée à .+ pour Les Hiboux.$", invite);
		await cut.Cliquer(".calendrier-detail li button.bouton-plume");
		Assert.EndsWith("est déjà invité.", cut.Find(".bandeau.erreur").TextContent);
		var envoyee = Assert.Single((await Api.GestionEquipeAsync(Session.Moi!.EquipeActive!.Id)).InvitationsEnvoyees!);
		Assert.Contains(envoyee.Joueur.Nom, invite);
	}

	[Fact]
	public async Task Les_lices_relevent_le_defi_d_une_autre_equipe_et_refusent_une_sixieme_offre()
	{
		var cut = Render<Lices>();
		cut.WaitForElement(".avis button.bouton-plume", Delai);
		// Accepting another team's challenge reserves that team's scrim with the demo team as
		// guest, which ScrimsAsync("reserve") confirms.
		await cut.Cliquer(".avis button.bouton-plume");
		Assert.Equal("Défi relevé : rendez-vous contre Les Loups de Québec.", cut.Find(".bandeau.info").TextContent);
		Assert.Equal("Les Loups de Québec", Assert.Single(await Api.ScrimsAsync("reserve"), s => s.Invite?.Nom == "Les Hiboux").Hote.Nom);

		// Opens and submits the offer dialog six times. The sixth offer is refused because five
		// are already open, and the API still counts five offers hosted by the team.
		for (var i = 0; i < 6; i++)
		{
			await cut.Cliquer("header button.bouton");
			await cut.Envoyer(".fenetre form");
		}
		Assert.Equal("Ton équipe a déjà 5 offres de scrim ouvertes.", cut.Find(".bandeau.erreur").TextContent);
		Assert.Equal(5, (await Api.ScrimsAsync()).Count(s => s.Hote.Nom == "Les Hiboux"));
	}

	[Fact]
	public async Task Une_rediffusion_garde_un_lien_youtube_sur_le_match_et_refuse_un_autre_site()
	{
		// The query names the cup, round and match index, so the page opens that match's dialog
		// directly. These are the same three values later given to VideosMatchAsync.
		Nav.NavigateTo("rediffusions?cup=division_toxique&tour=1&idx=0");
		var cut = Render<Rediffusions>();
		cut.WaitForElement(".fenetre input[type=checkbox]", Delai);
		await cut.Saisir(".fenetre input[type=checkbox]", true);
		// A link to a non-YouTube site is refused with an error inside the dialog. A youtu.be
		// short link is then accepted and stored exactly as typed.
		await cut.Saisir(".fenetre .carte-envoi input", "https://vimeo.com/123456");
		await cut.Cliquer(".fenetre .carte-envoi button");
		Assert.StartsWith("Colle le lien d'une vidéo YouTube", cut.Find(".fenetre .bandeau.erreur").TextContent);
		await cut.Saisir(".fenetre .carte-envoi input", "https://youtu.be/dQw4w9WgXcQ");
		await cut.Cliquer(".fenetre .carte-envoi button");
		Assert.Equal("Vidéo liée au match. Merci !", cut.Find(".fenetre .bandeau.info").TextContent);
		Assert.Equal("https://youtu.be/dQw4w9WgXcQ", Assert.Single((await Api.VideosMatchAsync("division_toxique", 1, 0)).Videos).Url);
	}
}
