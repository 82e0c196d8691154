// Stand-in du serveur BRIBERIX : la bourse (/bourse, /boutique) : le solde de jetons (ceux que l'administration donne
// compris) et les paquets à acheter, le Forfait Parfait et son devis selon la Cup du billet, l'offrir à un autre membre,
// les factures et leur PDF, écrit avec PDFsharp et ouvert avec le code de double authentification et le mot de passe.
// Rien n'est payé : un achat reste « a_payer », son adresse est une page de ce poste qui ne paie rien ; les factures
// semées sont celles d'achats payés avant.
using System.Globalization;
using System.Text.Json.Nodes;
using garnevan.sydario.com.Services.Api;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Routing;
using PdfSharp.Drawing;
using PdfSharp.Fonts;
using PdfSharp.Pdf;

namespace ServeurBriberix;

/// <summary>Une facture d'un achat payé : son numéro, sa date, ses lignes et ses taxes (libellé, cents), quand le membre l'a ouverte.</summary>
public sealed class FactureGardee
{
	public long Id, Compte;
	public string Numero = "";
	public DateTimeOffset Le;
	public DateTimeOffset? OuverteLe;
	public List<(string Libelle, int Cents)> Lignes = [], Taxes = [];
}

/// <summary>Un achat de la bourse, qui attend son paiement (jamais fait ici).</summary>
public sealed record AchatBourse(long Id, long Compte, string Quoi, int Cents, DateTimeOffset Le);

/// <summary>La police des factures : celle que PDFsharp livre (Segoe WP), sans dépendre des polices du poste.</summary>
sealed class PoliceFactures : IFontResolver
{
	public FontResolverInfo ResolveTypeface(string famille, bool gras, bool italique) => new(gras ? "gras" : "normal");
	public byte[] GetFont(string nom) => nom == "gras" ? PdfSharp.WPFonts.FontDataHelper.SegoeWPBold : PdfSharp.WPFonts.FontDataHelper.SegoeWP;
}

/// <summary>Le journal des jetons du membre : ceux que l'administration donne, ceux que la boutique prend.</summary>
public sealed partial class Compte
{
	public List<MouvementJetons> MouvementsJetons = [];
}

public sealed partial class Monde
{
	public readonly List<FactureGardee> Factures = [];
	public readonly List<AchatBourse> AchatsBourse = [];
	static readonly (string Cle, int Jetons, int Bonus, int Cents)[] PaquetsJetons = [("p1", 500, 0, 500), ("p2", 1000, 100, 1000), ("p3", 2000, 400, 2000)];
	static readonly List<SignatureCadeau> Signatures = [new("username", "Ton nom d'utilisateur"), new("anonyme", "Anonyme")];

	partial void SemerBourse()
	{
		// Le Forfait Parfait de la saison passée de hibou_gris, payé alors.
		var hibou = MembreNomme("hibou_gris")!;
		var le = DateTimeOffset.UtcNow.AddDays(-150);
		var id = NouvelId();
		Factures.Add(new FactureGardee { Id = id, Compte = hibou.Id, Numero = $"BRX-{le.Year}-{id:00000}", Le = le, Lignes = [("Forfait Parfait : Premium pour la saison", 1999), ("Billet de la Fury Cup", 1000)], Taxes = TaxesSur(hibou, 2999) });
	}

	static Prix Cad(int cents) => new(cents, "CAD");

	/// <summary>Le mode de paiement que s'est choisi un administrateur ; un joueur n'en a pas (il paie comme tous).</summary>
	static string? ModePaiementDe(Compte c) => c.Admin == "complet" ? c.ModePaiement : null;

	/// <summary>Les taxes d'un montant : TPS et TVQ au Québec, TPS seule ailleurs.</summary>
	static List<(string Nom, int Cents)> TaxesSur(Compte c, int cents) =>
		c.RegionFiscale == "QC" ? [("TPS (5 %)", (int)Math.Round(cents * 0.05)), ("TVQ (9,975 %)", (int)Math.Round(cents * 0.09975))] : [("TPS (5 %)", (int)Math.Round(cents * 0.05))];

	/// <summary>Le devis du Forfait Parfait : les taxes de qui paie, le billet de la Cup choisie (par défaut, celle de l'équipe de qui le reçoit).</summary>
	DevisForfait DevisDuForfait(Compte payeur, Compte pour, string? cup)
	{
		var choisie = cup is { Length: > 0 } ? Cup(cup).Cle : LesCups.FirstOrDefault(c => c.Actif && c.Cle == EquipeDe(pour)?.Cup)?.Cle ?? LesCups.First(c => c.Actif).Cle;
		const int montant = 2999, normal = 3999;
		var taxes = TaxesSur(payeur, montant).Sum(t => t.Cents);
		return new DevisForfait([new("premium", "Premium pour la saison", Cad(1999), Cad(2499), false), new("certification", "Certification", Cad(0), Cad(500), true),
			new("billet", $"Billet de la {Cup(choisie).Nom}", Cad(1000), Cad(1000), true, choisie)], Cad(montant), Cad(taxes), Cad(montant + taxes), Cad(normal), Cad(normal - montant),
			true, true, choisie, null, false, [.. LesCups.Where(c => c.Actif).Select(c => new ChoixCupForfait(c.Cle, c.Nom, Cad(1000), Cad(0)))], choisie);
	}

	/// <summary>Un achat à payer : Stripe encaisserait ; ici, une adresse de ce poste qui ne paie rien, et l'achat attend.</summary>
	ResultatAchat NouvelAchat(HttpContext h, Compte moi, string quoi, int cents)
	{
		var a = new AchatBourse(NouvelId(), moi.Id, quoi, cents, DateTimeOffset.UtcNow);
		AchatsBourse.Add(a);
		return new ResultatAchat("a_payer", PaiementFictif(h, $"stripe/bourse/{a.Id}"), $"bourse-{a.Id}");
	}

	Compte Beneficiaire(string? joueur) => MembreNomme((joueur ?? "").Trim()) is { Supprime: false } c ? c
		: throw new Refus("introuvable", "Membre introuvable. Écris son nom d'utilisateur ou son Riot ID.", 404, "joueur");

	void RoutesBourse(RouteGroupBuilder g)
	{
		g.MapGet("moi/jetons", (HttpContext h) =>
		{
			var moi = Qui(h);
			return new MesJetons(moi.Jetons, true, ModePaiementDe(moi), moi.RegionFiscale, [.. PaquetsJetons.Select((p, i) =>
			{
				var taxes = TaxesSur(moi, p.Cents).Sum(t => t.Cents);
				return new PaquetJetons(p.Cle, i + 1, p.Jetons, p.Bonus, p.Jetons + p.Bonus, Cad(p.Cents), Cad(taxes), Cad(p.Cents + taxes));
			})], moi.MouvementsJetons);
		});
		g.MapPost("jetons/achat", (HttpContext h, JsonObject o) =>
		{
			var moi = Qui(h);
			var p = PaquetsJetons.FirstOrDefault(p => p.Cle == (string?)o["paquet"]);
			if (p.Cle is null) throw new Refus("paquet_inconnu", "Ce paquet n'existe pas.", 400, "paquet");
			return NouvelAchat(h, moi, $"{p.Jetons + p.Bonus} jetons", p.Cents + TaxesSur(moi, p.Cents).Sum(t => t.Cents));
		});
		g.MapGet("moi/forfait", (HttpContext h, string? cup) =>
		{
			var moi = Qui(h);
			return new MonForfait("gratuit", false, true, ModePaiementDe(moi)!, moi.RegionFiscale, DevisDuForfait(moi, moi, cup), Signatures);
		});
		g.MapPost("forfait/achat", (HttpContext h, JsonObject o) =>
		{
			var moi = Qui(h);
			var devis = DevisDuForfait(moi, moi, (string?)o["cup"]);
			return NouvelAchat(h, moi, $"Forfait Parfait ({Cup(devis.CupChoisie!).Nom})", devis.Total.Cents);
		});
		g.MapGet("forfait/cadeau", (HttpContext h, string? joueur, string? cup) =>
		{
			var moi = Qui(h);
			var ami = Beneficiaire(joueur);
			return new ForfaitCadeau(Resume(ami), false, DevisDuForfait(moi, ami, cup));
		});
		g.MapPost("forfait/offrir", (HttpContext h, JsonObject o) =>
		{
			var moi = Qui(h);
			var ami = Beneficiaire((string?)o["joueur"]);
			if (Signatures.All(s => s.Cle != (string?)o["signature"])) throw new Refus("signature_invalide", "Signe de ton nom d'utilisateur ou en anonyme.", 400, "signature");
			return NouvelAchat(h, moi, $"Forfait Parfait offert à {ami.NomAffiche}", DevisDuForfait(moi, ami, (string?)o["cup"]).Total.Cents);
		});

		g.MapGet("moi/factures", (HttpContext h) =>
		{
			var moi = Qui(h);
			return new MesFactures(true, moi.DeuxFacteurs, [.. Factures.Where(f => f.Compte == moi.Id).OrderByDescending(f => f.Le).Select(f => new FactureResume(f.Id, f.Numero, f.Le, f.OuverteLe))]);
		});
		g.MapPost("moi/factures/{id:long}/pdf", (HttpContext h, long id, JsonObject o) =>
		{
			var moi = Qui(h);
			var f = Factures.FirstOrDefault(f => f.Id == id && f.Compte == moi.Id) ?? throw new Refus("introuvable", "Cette facture n'existe pas.", 404);
			if (!moi.DeuxFacteurs) throw new Refus("2fa_requise", "Active d'abord la double authentification pour ouvrir tes factures.", 403);
			if (!CodeJuste(moi, (string?)o["code"], secours: false)) throw new Refus("code_invalide", "Code incorrect : six chiffres, tels qu'affichés par ton application.", 400, "code");
			if ((string?)o["motDePasse"] != moi.MotDePasse) throw new Refus("mot_de_passe", "Mot de passe incorrect.", 400, "motDePasse");
			f.OuverteLe ??= DateTimeOffset.UtcNow;
			return Results.File(Pdf(moi, f), "application/pdf", $"facture-{f.Numero}.pdf");
		});
	}

	/// <summary>Le PDF d'une facture : le membre, les lignes, les taxes de sa région et le total.</summary>
	static byte[] Pdf(Compte c, FactureGardee f)
	{
		GlobalFontSettings.FontResolver ??= new PoliceFactures();
		var doc = new PdfDocument();
		doc.Info.Title = $"Facture {f.Numero}";
		var page = doc.AddPage();
		using (var g = XGraphics.FromPdfPage(page))
		{
			// WinAnsi : le texte reste lisible tel quel dans le PDF.
			XFont Police(double taille, bool gras = false) => new("Segoe WP", taille, gras ? XFontStyleEx.Bold : XFontStyleEx.Regular, new XPdfFontOptions(PdfFontEncoding.WinAnsi));
			var y = 70.0;
			void Ecrire(string texte, XFont police, string? montant = null, double saut = 20)
			{
				g.DrawString(texte, police, XBrushes.Black, 60, y);
				if (montant is not null) g.DrawString(montant, police, XBrushes.Black, page.Width.Point - 60, y, XStringFormats.BaseLineRight);
				y += saut;
			}
			Ecrire($"BRIBERIX · Facture {f.Numero}", Police(18, true), saut: 30);
			Ecrire($"Le {f.Le.ToLocalTime().ToString("d MMMM yyyy", CultureInfo.GetCultureInfo("fr-CA"))}", Police(11));
			Ecrire($"Facturé à : {c.Prenom} {c.Nom} ({c.NomUtilisateur}), {c.Courriel}", Police(11), saut: 36);
			var sousTotal = f.Lignes.Sum(l => l.Cents);
			foreach (var (libelle, cents) in f.Lignes) Ecrire(libelle, Police(11), Cad(cents).ToString());
			y += 10;
			Ecrire("Sous-total", Police(11), Cad(sousTotal).ToString());
			foreach (var (nom, cents) in f.Taxes) Ecrire(nom, Police(11), Cad(cents).ToString());
			Ecrire("Total", Police(12, true), Cad(sousTotal + f.Taxes.Sum(t => t.Cents)).ToString(), 36);
			Ecrire("Payé par carte. Merci !", Police(10));
		}
		using var flux = new MemoryStream();
		doc.Save(flux);
		return flux.ToArray();
	}
}
