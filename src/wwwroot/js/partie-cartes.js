// Moteur de la partie rapide de cartes (PartieRapideCartes.razor.cs).
// Deux joueurs : moi (indice 0) et le bot (indice 1). Le C# appelle ces
// fonctions par IJSRuntime et relit la vue renvoyée en texte JSON.
//
// Règles :
// - chaque joueur a un Nexus de 20 PV ; à 0, il perd la partie ;
// - au début de son tour, l'or maximum monte de 1 (plafond 10), l'or est
//   rempli, on pioche une carte (deck vide : fatigue 1, 2, 3… au Nexus) ;
// - une carte coûte son « cout » en or ;
// - champion (et tout type autre qu'objet ou sort) : une unité posée sur le
//   plateau (7 au plus) ; elle peut attaquer à partir du tour suivant ;
// - objet : se pose sur une de mes unités et lui ajoute son atk et ses pv
//   (et son bouclier ou sa furtivité) ;
// - sort : inflige son atk à une unité adverse ou au Nexus adverse ;
// - une attaque : l'attaquant inflige son atk à la cible ; une unité ciblée
//   riposte avec son atk ; une unité à 0 PV est détruite ;
// - furtif : ne peut être ni attaqué ni visé par l'adversaire ; le perd en
//   attaquant ;
// - bouclier : absorbe les premiers dégâts, puis disparaît ;
// - un coup illégal revient avec « erreur » et ne change rien.

(function () {
	"use strict";

	const NEXUS = 20, OR_MAX = 10, MAIN_MAX = 10, PLATEAU_MAX = 7, MAIN_DEPART = 3;

	let partie = null;
	let prochainIid = 1;

	/** Un entier positif, quelle que soit la forme reçue. */
	function entier(x) {
		const n = Math.round(Number(x));
		return isFinite(n) && n > 0 ? n : 0;
	}

	/** Minuscules, sans accents, pour comparer les mots-clés. */
	function simple(s) {
		return String(s).toLowerCase().normalize("NFD").replace(/[\u0300-\u036f]/g, "");
	}

	function motsCles(m) {
		if (Array.isArray(m)) return m.filter(x => x != null).map(String);
		if (typeof m === "string" && m.trim()) return m.split(/[,;·]/).map(x => x.trim()).filter(x => x);
		return [];
	}

	function aMot(mots, re) {
		return mots.some(m => re.test(simple(m)));
	}

	/** Une copie jouable d'une carte du catalogue. */
	function copie(c) {
		const mots = motsCles(c.mots_cles);
		return {
			iid: prochainIid++,
			id: c.id ?? null,
			nom: String(c.nom ?? c.name ?? "?"),
			atk: entier(c.atk),
			pv: entier(c.pv),
			cout: entier(c.cout),
			type: String(c.type ?? "champion"),
			rarete: typeof c.rarete === "string" || typeof c.rarete === "number" ? String(c.rarete) : "",
			image: typeof c.image === "string" ? c.image : "",
			texte: typeof c.texte === "string" ? c.texte : "",
			mots_cles: mots,
			bouclier: c.bouclier === true || aMot(mots, /boucli|shield|barriere|egide/),
			furtif: c.furtif === true || aMot(mots, /furti|camoufl|stealth|invisib/),
			peutAttaquer: false
		};
	}

	function genre(carte) {
		const t = simple(carte.type);
		if (t === "objet" || t === "item") return "objet";
		if (t === "sort" || t === "sortilege" || t === "spell") return "sort";
		return "unite";
	}

	function melanger(t) {
		for (let i = t.length - 1; i > 0; i--) {
			const j = Math.floor(Math.random() * (i + 1));
			[t[i], t[j]] = [t[j], t[i]];
		}
		return t;
	}

	function noter(texte) {
		partie.log.push(texte);
		if (partie.log.length > 300) partie.log.shift();
	}

	function piocher(j) {
		const p = partie.joueurs[j];
		if (!p.deck.length) {
			p.fatigue++;
			p.nexus -= p.fatigue;
			noter(p.nom + " n'a plus de cartes : fatigue, " + p.fatigue + " au Nexus.");
			verifierFin();
			return;
		}
		const carte = p.deck.shift();
		if (p.main.length >= MAIN_MAX) noter(p.nom + " a la main pleine : " + carte.nom + " est défaussée.");
		else p.main.push(carte);
	}

	function debutTour(j) {
		const p = partie.joueurs[j];
		partie.tour = j;
		if (j === 0) partie.numero++;
		p.orMax = Math.min(p.orMax + 1, OR_MAX);
		p.or = p.orMax;
		for (const u of p.plateau) u.peutAttaquer = true;
		for (const u of partie.joueurs[1 - j].plateau) u.peutAttaquer = false;
		noter("Tour " + partie.numero + " : " + p.nom + ".");
		piocher(j);
	}

	function verifierFin() {
		if (partie.fin) return;
		for (let j = 0; j < 2; j++) {
			const p = partie.joueurs[j];
			if (p.nexus <= 0) {
				p.nexus = 0;
				partie.fin = true;
				partie.gagnant = 1 - j;
				noter("Le Nexus de " + p.nom + " tombe. " + partie.joueurs[1 - j].nom + " gagne !");
				return;
			}
		}
	}

	/** Inflige des dégâts à une unité ; le bouclier absorbe le premier coup. */
	function blesser(u, n) {
		if (n <= 0) return;
		if (u.bouclier) {
			u.bouclier = false;
			noter("Le bouclier de " + u.nom + " absorbe le coup.");
		} else u.pv -= n;
	}

	/** Retire les unités détruites des deux plateaux. */
	function nettoyer() {
		for (const p of partie.joueurs)
			p.plateau = p.plateau.filter(u => {
				if (u.pv > 0) return true;
				noter(u.nom + " (" + p.nom + ") est détruite.");
				return false;
			});
	}

	/** Cibles légales d'une carte de la main du joueur j. */
	function ciblesDe(j, carte) {
		const g = genre(carte);
		if (g === "objet") return partie.joueurs[j].plateau.map(u => u.iid);
		if (g === "sort")
			return partie.joueurs[1 - j].plateau.filter(u => !u.furtif).map(u => u.iid).concat(["nexus"]);
		return [];
	}

	function normaliserCible(c) {
		if (c == null || c === "") return null;
		if (c === "nexus") return c;
		const n = Number(c);
		return isFinite(n) ? n : c;
	}

	/** Le joueur j joue une carte ; renvoie un message d'erreur, ou null. */
	function jouerCarte(j, iid, cible) {
		const p = partie.joueurs[j], adv = partie.joueurs[1 - j];
		cible = normaliserCible(cible);
		const carte = p.main.find(c => c.iid === Number(iid));
		if (!carte) return "Cette carte n'est pas dans ta main.";
		if (carte.cout > p.or) return "Pas assez d'or pour jouer " + carte.nom + ".";
		const g = genre(carte), cibles = ciblesDe(j, carte);
		if (g === "unite" && p.plateau.length >= PLATEAU_MAX) return "Ton plateau est plein.";
		if (g === "objet" && !cibles.length) return "Il faut une unité sur ton plateau pour porter cet objet.";
		if (cibles.length && !cibles.includes(cible)) return "Cible invalide pour " + carte.nom + ".";

		p.or -= carte.cout;
		p.main = p.main.filter(c => c !== carte);
		if (g === "unite") {
			carte.peutAttaquer = false;
			carte.pv = Math.max(carte.pv, 1);
			p.plateau.push(carte);
			noter(p.nom + " pose " + carte.nom + " (" + carte.atk + "/" + carte.pv + ").");
		} else if (g === "objet") {
			const u = p.plateau.find(x => x.iid === cible);
			u.atk += carte.atk;
			u.pv += carte.pv;
			if (carte.bouclier) u.bouclier = true;
			if (carte.furtif) u.furtif = true;
			noter(p.nom + " équipe " + u.nom + " de " + carte.nom + ".");
		} else if (cible === "nexus") {
			adv.nexus -= carte.atk;
			noter(p.nom + " lance " + carte.nom + " : " + carte.atk + " au Nexus de " + adv.nom + ".");
		} else {
			const u = adv.plateau.find(x => x.iid === cible);
			noter(p.nom + " lance " + carte.nom + " sur " + u.nom + ".");
			blesser(u, carte.atk);
		}
		nettoyer();
		verifierFin();
		return null;
	}

	/** Le joueur j attaque ; renvoie un message d'erreur, ou null. */
	function attaque(j, attaquant, cible) {
		const p = partie.joueurs[j], adv = partie.joueurs[1 - j];
		cible = normaliserCible(cible);
		const a = p.plateau.find(u => u.iid === Number(attaquant));
		if (!a) return "Cette unité n'est pas sur ton plateau.";
		if (!a.peutAttaquer) return a.nom + " ne peut pas encore attaquer.";
		if (a.atk <= 0) return a.nom + " n'a pas d'attaque.";
		if (cible === "nexus") {
			a.peutAttaquer = false;
			a.furtif = false;
			adv.nexus -= a.atk;
			noter(a.nom + " frappe le Nexus de " + adv.nom + " : " + a.atk + ".");
		} else {
			const d = adv.plateau.find(u => u.iid === cible);
			if (!d) return "Cible invalide.";
			if (d.furtif) return d.nom + " est furtif : on ne peut pas l'attaquer.";
			a.peutAttaquer = false;
			a.furtif = false;
			noter(a.nom + " attaque " + d.nom + ".");
			blesser(d, a.atk);
			blesser(a, d.atk);
		}
		nettoyer();
		verifierFin();
		return null;
	}

	/** Le tour du bot : il joue ce qu'il peut payer, puis attaque. */
	function tourBot() {
		const j = 1, p = partie.joueurs[j], adv = partie.joueurs[0];
		for (let essai = 0; essai < 50 && !partie.fin; essai++) {
			const jouables = p.main.filter(c => c.cout <= p.or).sort((x, y) => y.cout - x.cout);
			let joue = false;
			for (const c of jouables) {
				const cibles = ciblesDe(j, c);
				let cible = null;
				if (genre(c) === "objet")
					cible = p.plateau.slice().sort((x, y) => y.atk - x.atk)[0]?.iid ?? null;
				else if (genre(c) === "sort") {
					const tuable = adv.plateau.filter(u => cibles.includes(u.iid) && !u.bouclier && u.pv <= c.atk)
						.sort((x, y) => y.atk - x.atk)[0];
					cible = tuable ? tuable.iid : "nexus";
				}
				if (!jouerCarte(j, c.iid, cible)) { joue = true; break; }
			}
			if (!joue) break;
		}
		for (const a of p.plateau.slice()) {
			if (partie.fin) break;
			if (!a.peutAttaquer || a.atk <= 0 || !p.plateau.includes(a)) continue;
			// Un échange gagnant contre une unité, sinon le Nexus.
			const proie = adv.plateau.filter(d => !d.furtif && !d.bouclier && d.pv <= a.atk && (a.bouclier || d.atk < a.pv))
				.sort((x, y) => y.atk - x.atk)[0];
			attaque(j, a.iid, proie ? proie.iid : "nexus");
		}
		if (!partie.fin) noter(p.nom + " termine son tour.");
	}

	function vueCarte(c, surPlateau) {
		const v = {
			iid: c.iid, id: c.id, nom: c.nom, atk: c.atk, pv: c.pv, cout: c.cout, type: c.type,
			rarete: c.rarete, image: c.image, texte: c.texte, mots_cles: c.mots_cles,
			bouclier: c.bouclier, furtif: c.furtif
		};
		if (surPlateau) v.peutAttaquer = c.peutAttaquer;
		return v;
	}

	function vue(erreur) {
		if (!partie) throw new Error("Aucune partie en cours.");
		return JSON.stringify({
			joueurs: partie.joueurs.map((p, j) => ({
				nom: p.nom,
				nexus: p.nexus,
				deck: p.deck.length,
				or: p.or,
				orMax: p.orMax,
				main: j === 0 ? p.main.map(c => vueCarte(c, false)) : p.main.length,
				plateau: p.plateau.map(u => vueCarte(u, true))
			})),
			tour: partie.tour,
			fin: partie.fin,
			gagnant: partie.gagnant,
			numero: partie.numero,
			erreur: erreur || null,
			log: partie.log.slice()
		});
	}

	/** Un coup de ma part : refusé si la partie est finie ou si ce n'est pas mon tour. */
	function monCoup(action) {
		if (!partie) throw new Error("Aucune partie en cours.");
		if (partie.fin) return vue("La partie est finie.");
		if (partie.tour !== 0) return vue("Ce n'est pas ton tour.");
		return vue(action());
	}

	window.PartieCartes = {
		/** Nouvelle partie : [{uid, nom, bot, cartes:[…]}, …] (texte JSON ou tableau). */
		nouvelle(joueursJson) {
			const joueurs = typeof joueursJson === "string" ? JSON.parse(joueursJson) : joueursJson;
			if (!Array.isArray(joueurs) || joueurs.length < 2) throw new Error("Il faut deux joueurs.");
			const humain = joueurs.find(x => x && !x.bot) ?? joueurs[0];
			const bot = joueurs.find(x => x && x !== humain) ?? joueurs[1];
			prochainIid = 1;
			partie = {
				joueurs: [humain, bot].map(x => ({
					nom: String(x.nom ?? x.uid ?? "?"),
					nexus: NEXUS, or: 0, orMax: 0, fatigue: 0,
					deck: melanger((Array.isArray(x.cartes) ? x.cartes : []).filter(c => c && typeof c === "object").map(copie)),
					main: [], plateau: []
				})),
				tour: 0, fin: false, gagnant: null, numero: 0, log: []
			};
			noter("La partie commence : " + partie.joueurs[0].nom + " contre " + partie.joueurs[1].nom + ".");
			for (const p of partie.joueurs) p.main = p.deck.splice(0, MAIN_DEPART);
			debutTour(0);
			return vue(null);
		},

		/** Cibles légales d'une carte de ma main ; [] : elle se joue tout de suite. */
		cibles(iid) {
			if (!partie || partie.fin || partie.tour !== 0) return "[]";
			const carte = partie.joueurs[0].main.find(c => c.iid === Number(iid));
			return JSON.stringify(carte ? ciblesDe(0, carte) : []);
		},

		jouer(iid, cible) {
			return monCoup(() => jouerCarte(0, iid, cible));
		},

		attaquer(attaquant, cible) {
			return monCoup(() => attaque(0, attaquant, cible));
		},

		/** Fin de mon tour : le bot joue tout son tour avant que la vue revienne. */
		finTour() {
			return monCoup(() => {
				noter(partie.joueurs[0].nom + " termine son tour.");
				debutTour(1);
				if (!partie.fin) tourBot();
				if (!partie.fin) debutTour(0);
				return null;
			});
		},

		abandon() {
			if (!partie) throw new Error("Aucune partie en cours.");
			if (partie.fin) return vue("La partie est finie.");
			partie.fin = true;
			partie.gagnant = 1;
			noter(partie.joueurs[0].nom + " abandonne.");
			return vue(null);
		},

		fermer() {
			partie = null;
		}
	};
})();
