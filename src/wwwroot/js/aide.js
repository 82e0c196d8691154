// L'assistance à distance (briberixAide) et le clavier de la grille des disponibilités (briberixGrille).
(function () {
	'use strict';

	// ── L'assistance : où l'aidant dit de cliquer, et le cadre de la session ──
	let fleche = null, minuteur = null;

	window.briberixAide = {
		// (x, y) entre 0 et 1, relatifs à la fenêtre : un repère qui pulse quelques secondes.
		montrer(x, y) {
			if (!fleche) {
				fleche = document.createElement('div');
				fleche.className = 'aide-fleche';
				fleche.setAttribute('aria-hidden', 'true');
				fleche.style.cssText = 'position:fixed;z-index:9500;width:36px;height:36px;margin:-18px 0 0 -18px;border-radius:50%;'
					+ 'border:4px solid #e03c31;box-shadow:0 0 0 6px rgba(224,60,49,.35);pointer-events:none;transition:left .2s,top .2s';
				document.body.appendChild(fleche);
			}
			fleche.style.left = Math.max(0, Math.min(1, x)) * innerWidth + 'px';
			fleche.style.top = Math.max(0, Math.min(1, y)) * innerHeight + 'px';
			fleche.style.display = '';
			fleche.animate && fleche.animate([{ transform: 'scale(1.8)', opacity: .4 }, { transform: 'scale(1)', opacity: 1 }], { duration: 400, iterations: 3 });
			clearTimeout(minuteur);
			minuteur = setTimeout(() => { fleche.style.display = 'none'; }, 6000);
		},
		// La session d'assistance : classe aide-active sur <html> (le CSS borde la fenêtre).
		activer(oui) {
			document.documentElement.classList.toggle('aide-active', !!oui);
			if (!oui && fleche) fleche.style.display = 'none';
		},
		// La taille affichée d'une image (capture de l'aidé) : [largeur, hauteur].
		taille(img) {
			if (!img) return [0, 0];
			const r = img.getBoundingClientRect();
			return [r.width, r.height];
		}
	};

	// ── La grille : flèches, Début/Fin, Pg préc./suiv. pour aller de case en case ;
	// Espace ou Entrée peint la case comme un clic (les gestes de la souris sont en C#).
	const branchees = new WeakMap();

	function touche(grille, e) {
		const ici = e.target.closest && e.target.closest('[data-j][data-h]');
		if (!ici || !grille.contains(ici)) return;
		const j = +ici.dataset.j, h = +ici.dataset.h;
		const cases = [...grille.querySelectorAll('[data-j][data-h]')];
		const heures = cases.map(c => +c.dataset.h), hMin = Math.min(...heures), hMax = Math.max(...heures);
		let vers = null;
		switch (e.key) {
			case 'ArrowLeft': vers = [j - 1, h]; break;
			case 'ArrowRight': vers = [j + 1, h]; break;
			case 'ArrowUp': vers = [j, h - 1]; break;
			case 'ArrowDown': vers = [j, h + 1]; break;
			case 'Home': vers = [0, h]; break;
			case 'End': vers = [6, h]; break;
			case 'PageUp': vers = [j, hMin]; break;
			case 'PageDown': vers = [j, hMax]; break;
			case ' ': case 'Enter':
				e.preventDefault();
				for (const type of ['mousedown', 'mouseup'])
					ici.dispatchEvent(new MouseEvent(type, { bubbles: true, cancelable: true, button: 0 }));
				return;
			default: return;
		}
		e.preventDefault();
		const cible = cases.find(c => +c.dataset.j === vers[0] && +c.dataset.h === vers[1]);
		if (cible) {
			ici.tabIndex = -1; cible.tabIndex = 0;
			cible.focus();
		}
	}

	window.briberixGrille = {
		brancher(grille) {
			if (!grille || branchees.has(grille)) return;
			const f = e => touche(grille, e);
			branchees.set(grille, f);
			grille.addEventListener('keydown', f);
		},
		debrancher(grille) {
			const f = grille && branchees.get(grille);
			if (!f) return;
			grille.removeEventListener('keydown', f);
			branchees.delete(grille);
		}
	};
})();
