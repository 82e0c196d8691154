using garnevan.sydario.com.Services;
using garnevan.sydario.com.Services.Api;

namespace garnevan.sydario.com.Tests;

public class ReglagesTests
{
	[Fact]
	public void Parametres_enregistres_se_relisent_et_signalent_la_modification()
	{
		var p = Parametres.Charger();
		var signale = false;
		p.Modifies += () => signale = true;
		p.Theme = "nuit";
		p.SourcesApi["cartes"] = DomainesApi.Simulation;
		p.Enregistrer();

		Assert.True(signale);
		Assert.StartsWith(Environnement.Donnees, Parametres.DossierDonnees);
		var relu = Parametres.Charger();
		Assert.Equal("nuit", relu.Theme);
		Assert.Equal(DomainesApi.Simulation, relu.SourcesApi["cartes"]);
	}

	[Fact]
	public void Hors_demonstration_un_domaine_en_ligne_va_au_serveur_les_autres_sont_bientot()
	{
		var p = new Parametres();
		var enLigne = DomainesApi.Tous.First(d => d.EnLigne).Cle;
		var horsLigne = DomainesApi.Tous.First(d => !d.EnLigne).Cle;
		p.SourcesApi[horsLigne] = DomainesApi.Simulation;

		Assert.Equal(DomainesApi.Serveur, DomainesApi.Source(p, enLigne));
		Assert.Equal(DomainesApi.Bientot, DomainesApi.Source(p, horsLigne));
		Assert.Equal(DomainesApi.Bientot, DomainesApi.Source(p, "inconnu"));
	}

	[Fact]
	public void Marquer_vu_ne_compte_qu_une_fois_par_compte_et_jamais_sans_compte()
	{
		var p = new Parametres();
		Assert.True(p.MarquerVu(7, "accueil"));
		Assert.False(p.MarquerVu(7, "accueil"));
		Assert.False(p.MarquerVu(0, "accueil"));
		Assert.True(p.EstVu(7, "accueil"));
		Assert.False(p.EstVu(8, "accueil"));
	}
}
