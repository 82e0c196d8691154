// La disposition des écrans (EditeurDisposition, Paramètres, CanevasPerso).
// Chaque élément d'un écran (les enfants de .page-tournee > .ecran) se déplace (✥), s'agrandit (⤡),
// se cache (👁) ou part vers un autre écran (➜, il y devient un extrait) ; rien de l'application ne
// se supprime. Les éléments ajoutés (modules du canevas) vivent dans la disposition et sont rendus
// par CanevasPerso (AjoutsChanges). Ctrl+Maj+E bascule le mode édition.
// L'état : {actif, modeles:[{id, nom, pleinePage, ecrans:{ecran:{blocs:{cle:{x,y,w,h,cache,vers}}, ajouts:[…]}}}]}.
(function () {
	'use strict';
	const racineDoc = document.documentElement;
	let net = null, dico = null, ecrans = [], edition = false, ecranVu = null;
	let etat = null, minuteur = null, prevu = false, calque = null, signature = '', cadres = [];

	// Les types de modules qu'on peut ajouter (CanevasPerso).
	const Types = [
		['stats', 'Mes statistiques'], ['missives', 'Mes missives'], ['amisqc', 'Mes amis Qc'],
		['calendrier', 'Le calendrier'], ['stream', 'En direct'], ['cup', 'Prochaine Cup'],
		['banniere', 'Ma bannière'], ['media', 'Média'], ['profilanime', 'Mon profil animé'],
		['note', 'Note'], ['liens', 'Liens'], ['texte', 'Texte']
	];

	const t = fr => (dico && dico[fr]) || fr;
	const tf = (fr, ...a) => t(fr).replace(/\{(\d)\}/g, (_, i) => a[i]);
	const appeler = (nom, ...args) => { if (net) net.invokeMethodAsync(nom, ...args).catch(() => { }); };
	const neuf = () => ({ actif: 'defaut', modeles: [{ id: 'defaut', nom: t('Ma disposition'), pleinePage: false, ecrans: {} }] });

	function modele() {
		etat = etat || neuf();
		return etat.modeles.find(m => m.id === etat.actif) || etat.modeles[0];
	}
	function donnees(ecran) {
		const m = modele(), e = (m.ecrans = m.ecrans || {});
		e[ecran] = e[ecran] || {};
		e[ecran].blocs = e[ecran].blocs || {}; e[ecran].ajouts = e[ecran].ajouts || [];
		return e[ecran];
	}
	// L'écran affiché : le premier segment de l'adresse (« accueil » pour la racine), comme EcransApp.
	function ecranCourant() {
		const base = new URL(document.baseURI).pathname, chemin = location.pathname;
		const reste = chemin.startsWith(base) ? chemin.slice(base.length) : chemin.replace(/^\//, '');
		return decodeURIComponent(reste.split('/')[0]) || 'accueil';
	}
	const titreEcran = id => (ecrans.find(e => e.id === id) || { titre: id }).titre;

	function enregistrer() {
		clearTimeout(minuteur);
		minuteur = setTimeout(() => appeler('Enregistrer', JSON.stringify(etat)), 500);
	}
	function envoyerAjouts() {
		if (!ecranVu) return;
		appeler('AjoutsChanges', ecranVu, JSON.stringify(donnees(ecranVu).ajouts), edition);
	}

	// Les éléments d'une page (ou d'un extrait) et leur clé : balise.classe:rang.
	function elements(dans) {
		const r = dans.querySelector(':scope > .ecran') || dans, rangs = {}, liste = [];
		for (const el of r.children) {
			if (el.matches('.canevas-perso,script,style,template')) continue;
			const base = el.tagName.toLowerCase() + (el.classList[0] ? '.' + el.classList[0] : '');
			rangs[base] = (rangs[base] || 0) + 1;
			liste.push({ el, cle: base + ':' + rangs[base] });
		}
		return liste;
	}

	// Pose (ou retire) une propriété de style ; on ne retire que ce qu'on a posé soi-même.
	const poses = new WeakMap();
	function mettre(el, prop, val) {
		const p = poses.get(el) || new Set();
		poses.set(el, p);
		if (val) { el.style.setProperty(prop, val); p.add(prop); }
		else if (p.delete(prop)) el.style.removeProperty(prop);
	}

	function habiller(el, b) {
		if (!b && !poses.has(el)) return;
		b = b || {};
		const cache = b.cache || b.vers, bouge = b.x || b.y;
		el.classList.toggle('disposition-cache', !!cache);
		mettre(el, 'display', cache && !edition ? 'none' : '');
		mettre(el, 'opacity', cache && edition ? '.35' : '');
		mettre(el, 'transform', bouge ? 'translate(' + (b.x || 0) + 'px,' + (b.y || 0) + 'px)' : '');
		mettre(el, 'position', bouge ? 'relative' : '');
		mettre(el, 'z-index', bouge ? '2' : '');
		mettre(el, 'width', b.w ? b.w + 'px' : '');
		mettre(el, 'height', b.h ? b.h + 'px' : '');
		mettre(el, 'overflow', b.h ? 'auto' : '');
	}

	function appliquer() {
		prevu = false;
		if (!etat) return;
		const ecran = ecranCourant();
		if (ecran !== ecranVu) { ecranVu = ecran; envoyerAjouts(); }
		racineDoc.classList.toggle('disposition-pleine-page', !!modele().pleinePage);
		const page = document.querySelector('.page-tournee');
		if (page) {
			const d = (modele().ecrans || {})[ecran] || {};
			for (const { el, cle } of elements(page)) habiller(el, (d.blocs || {})[cle]);
		}
		// Un extrait ne montre que son bloc.
		for (const x of document.querySelectorAll('[data-extrait-source]')) {
			const bloc = x.getAttribute('data-extrait-bloc');
			for (const { el, cle } of elements(x)) mettre(el, 'display', cle === bloc ? '' : 'none');
		}
		if (edition) outils();
	}
	function prevoir() {
		if (!prevu) { prevu = true; requestAnimationFrame(appliquer); }
	}
	new MutationObserver(liste => {
		if (liste.some(m => !(calque && calque.contains(m.target)))) prevoir();
	}).observe(document.body || racineDoc, { childList: true, subtree: true });
	addEventListener('popstate', prevoir);

	// ── Le mode édition : un calque fixe par-dessus la page
	function bouton(texte, titre, parent, action) {
		const b = document.createElement('button');
		b.type = 'button'; b.textContent = texte; b.title = titre;
		if (action) b.addEventListener('click', action);
		parent.appendChild(b);
		return b;
	}
	function choix(parent, premier, options, action) {
		const s = document.createElement('select');
		s.add(new Option(premier, ''));
		for (const [v, texte] of options) s.add(new Option(texte, v));
		s.addEventListener('change', () => { if (s.value) action(s.value); s.value = ''; });
		parent.appendChild(s);
		return s;
	}

	// Glisser depuis un outil : chaque déplacement donne (dx, dy), le lâcher enregistre.
	function glisser(poignee, bouge, fin) {
		poignee.addEventListener('pointerdown', e => {
			e.preventDefault();
			const x0 = e.clientX, y0 = e.clientY, debut = bouge(0, 0, true);
			const mv = ev => bouge(ev.clientX - x0, ev.clientY - y0, false, debut);
			const up = () => { removeEventListener('pointermove', mv); removeEventListener('pointerup', up); fin(); };
			addEventListener('pointermove', mv); addEventListener('pointerup', up);
		});
	}

	function barre() {
		const b = calque.querySelector('.disposition-barre');
		b.textContent = '';
		const m = modele();
		const s = choix(b, '', etat.modeles.map(x => [x.id, x.nom]), id => window.briberixDisposition.choisirModele(id));
		s.options[0].remove(); s.value = m.id;
		bouton(t('Nouveau'), t('Un nouveau modèle, vide'), b, () => {
			const nom = prompt(t('Nom du modèle'), t('Mon modèle'));
			if (!nom) return;
			etat.modeles.push({ id: 'm' + Date.now().toString(36), nom, pleinePage: false, ecrans: {} });
			window.briberixDisposition.choisirModele(etat.modeles[etat.modeles.length - 1].id);
		});
		bouton(t('Dupliquer'), t('Une copie de ce modèle'), b, () => {
			const copie = JSON.parse(JSON.stringify(m));
			copie.id = 'm' + Date.now().toString(36); copie.nom = tf('{0} (copie)', m.nom);
			etat.modeles.push(copie);
			window.briberixDisposition.choisirModele(copie.id);
		});
		bouton(t('Renommer'), t('Renommer ce modèle'), b, () => {
			const nom = prompt(t('Nom du modèle'), m.nom);
			if (nom) { m.nom = nom; enregistrer(); barre(); }
		});
		const plein = document.createElement('label');
		plein.innerHTML = '<input type="checkbox"> ';
		plein.append(t('Page entière'));
		plein.firstChild.checked = !!m.pleinePage;
		plein.firstChild.addEventListener('change', e => window.briberixDisposition.pleinePage(e.target.checked));
		b.appendChild(plein);
		choix(b, t('+ Ajouter…'), Types.map(([v, n]) => [v, t(n)]), ajouter);
		bouton(t('Remettre cet écran'), t('Chaque élément de cet écran revient à sa place'), b, () => {
			const d = donnees(ecranVu);
			for (const cle in d.blocs) if (d.blocs[cle].vers) rappeler(ecranVu, cle);
			d.blocs = {};
			enregistrer(); appliquer();
		});
		bouton(t('Exporter'), t('Copier la disposition'), b, () => appeler('Exporter', JSON.stringify(etat, null, 2)));
		bouton(t('Terminer'), 'Ctrl+Maj+E', b, () => window.briberixDisposition.basculer(false));
	}

	function ajouter(type) {
		const d = donnees(ecranVu), n = d.ajouts.length;
		d.ajouts.push({ id: 'a' + Date.now().toString(36), type, x: 20 + 24 * n, y: 20 + 24 * n, w: 300, h: 200, config: {} });
		envoyerAjouts(); enregistrer();
	}

	// Un élément envoyé ailleurs revient : son extrait est retiré partout.
	function rappeler(source, cle) {
		for (const e of Object.values(modele().ecrans || {}))
			if (e.ajouts) e.ajouts = e.ajouts.filter(a => !(a.type === 'extrait' && a.config && a.config.source === source && a.config.bloc === cle));
	}

	function envoyer(cle, vers) {
		const d = donnees(ecranVu);
		(d.blocs[cle] = d.blocs[cle] || {}).vers = vers;
		const cible = donnees(vers);
		cible.ajouts.push({ id: 'a' + Date.now().toString(36), type: 'extrait', x: 20, y: 20, w: 520, h: 360, config: { source: ecranVu, bloc: cle } });
		enregistrer(); appliquer();
		appeler('Message', tf('Envoyé vers « {0} » : il y est maintenant, ici il est caché.', titreEcran(vers)));
	}

	// Les cadres et leurs outils, refaits quand la liste des éléments change.
	function outils() {
		const page = document.querySelector('.page-tournee');
		const liste = page ? elements(page) : [];
		const ajouts = [...document.querySelectorAll('.canevas-perso [data-ajout]')];
		const sig = ecranVu + '|' + liste.map(x => x.cle).join() + '|' + ajouts.map(a => a.getAttribute('data-ajout')).join() + '|' + modele().id;
		if (sig === signature) return;
		signature = sig;
		for (const c of cadres) c.div.remove();
		cadres = [];
		const d = donnees(ecranVu), ici = ecrans.find(e => e.id === ecranVu);
		for (const { el, cle } of liste) {
			const c = cadre(el);
			const b = () => (d.blocs[cle] = d.blocs[cle] || {});
			const fini = () => { enregistrer(); appliquer(); };
			glisser(bouton('✥', t('Déplacer n\'importe où'), c.outils), (dx, dy, debut, o) => {
				if (debut) return { x: b().x || 0, y: b().y || 0 };
				b().x = Math.round(o.x + dx); b().y = Math.round(o.y + dy); habiller(el, b());
			}, fini);
			glisser(bouton('⤡', t('Agrandir ou rétrécir'), c.outils), (dx, dy, debut, o) => {
				if (debut) return { w: el.offsetWidth, h: el.offsetHeight };
				b().w = Math.max(80, Math.round(o.w + dx)); b().h = Math.max(40, Math.round(o.h + dy)); habiller(el, b());
			}, fini);
			bouton('👁', t('Cacher ou montrer'), c.outils, () => {
				if (b().vers) { rappeler(ecranVu, cle); delete b().vers; b().cache = false; }
				else b().cache = !b().cache;
				fini();
			});
			if (ici && ici.integre)
				choix(c.outils, '➜', ecrans.filter(e => e.id !== ecranVu).map(e => [e.id, e.titre]), vers => envoyer(cle, vers)).title = t('Envoyer vers un autre écran');
			bouton('↺', t('Remettre à sa place'), c.outils, () => {
				if (b().vers) rappeler(ecranVu, cle);
				delete d.blocs[cle]; fini();
			});
		}
		for (const el of ajouts) {
			const id = el.getAttribute('data-ajout'), a = d.ajouts.find(x => x.id === id);
			if (!a) continue;
			const c = cadre(el);
			const fini = () => { envoyerAjouts(); enregistrer(); };
			glisser(bouton('✥', t('Déplacer n\'importe où'), c.outils), (dx, dy, debut, o) => {
				if (debut) return { x: a.x, y: a.y };
				a.x = Math.round(o.x + dx); a.y = Math.round(o.y + dy);
				el.style.left = a.x + 'px'; el.style.top = a.y + 'px';
			}, fini);
			glisser(bouton('⤡', t('Agrandir ou rétrécir'), c.outils), (dx, dy, debut, o) => {
				if (debut) return { w: a.w, h: a.h };
				a.w = Math.max(80, Math.round(o.w + dx)); a.h = Math.max(40, Math.round(o.h + dy));
				el.style.width = a.w + 'px'; el.style.height = a.h + 'px';
			}, fini);
			bouton('✕', t('Retirer cet ajout'), c.outils, () => {
				d.ajouts = d.ajouts.filter(x => x !== a);
				if (a.type === 'extrait' && a.config) {
					const source = donnees(a.config.source).blocs[a.config.bloc];
					if (source) delete source.vers;
				}
				fini();
			});
		}
	}

	function cadre(el) {
		const div = document.createElement('div');
		div.className = 'disposition-cadre';
		div.style.cssText = 'position:fixed;pointer-events:none;outline:2px dashed #b8860b;outline-offset:-2px';
		const o = document.createElement('div');
		o.className = 'disposition-outils';
		o.style.cssText = 'position:absolute;top:0;right:0;pointer-events:auto;display:flex;gap:2px';
		div.appendChild(o);
		calque.appendChild(div);
		const c = { el, div, outils: o };
		cadres.push(c);
		return c;
	}

	// Les cadres suivent leurs éléments (défilement, redimensionnement) tant qu'on édite.
	function suivre() {
		if (!edition) return;
		for (const c of cadres) {
			const r = c.el.getBoundingClientRect();
			Object.assign(c.div.style, { left: r.left + 'px', top: r.top + 'px', width: r.width + 'px', height: r.height + 'px' });
		}
		requestAnimationFrame(suivre);
	}

	addEventListener('keydown', e => {
		if (e.ctrlKey && e.shiftKey && (e.key === 'E' || e.key === 'e')) {
			e.preventDefault();
			window.briberixDisposition.basculer();
		}
	});

	window.briberixDisposition = {
		// Au démarrage (et à chaque changement de compte) : la disposition enregistrée, les écrans du menu
		// [{id, titre, integre}], le dictionnaire anglais (null en français).
		demarrer(pont, json, listeEcrans, dictionnaire) {
			// Un enregistrement encore en attente est celui du compte d'avant : il ne part pas
			// sous le compte qui arrive.
			clearTimeout(minuteur);
			net = pont; dico = dictionnaire || null; ecrans = listeEcrans || [];
			etat = null;
			try { const e = json && JSON.parse(json); if (e && Array.isArray(e.modeles) && e.modeles.length) etat = e; } catch (e) { }
			etat = etat || neuf();
			ecranVu = null; signature = '';
			appliquer();
			if (calque) barre();
		},
		modeles() {
			modele();
			return etat.modeles.map(m => ({ id: m.id, nom: m.nom, actif: m.id === modele().id, pleinePage: !!m.pleinePage }));
		},
		basculer(oui) {
			modele();
			edition = oui === undefined ? !edition : !!oui;
			racineDoc.classList.toggle('disposition-edition', edition);
			if (edition && !calque) {
				calque = document.createElement('div');
				calque.id = 'disposition-calque';
				calque.style.cssText = 'position:fixed;inset:0;pointer-events:none;z-index:9000';
				calque.innerHTML = '<div class="disposition-barre" style="position:fixed;top:8px;left:50%;transform:translateX(-50%);pointer-events:auto;display:flex;gap:6px;align-items:center;flex-wrap:wrap"></div>';
				document.body.appendChild(calque);
				barre();
			}
			if (!edition && calque) { calque.remove(); calque = null; cadres = []; signature = ''; }
			ecranVu = ecranVu || ecranCourant();
			appliquer(); envoyerAjouts();
			if (edition) suivre();
			appeler('EditionChangee', edition);
		},
		choisirModele(id) {
			if (!modele() || !etat.modeles.some(m => m.id === id)) return;
			etat.actif = id;
			signature = '';
			appliquer(); envoyerAjouts(); enregistrer();
			if (calque) barre();
		},
		pleinePage(oui) {
			modele().pleinePage = !!oui;
			appliquer(); enregistrer();
			if (calque) barre();
		},
		// Un module ajouté (data-ajout = id) reçoit sa configuration (fusionnée à l'ancienne).
		configurerAjout(id, json) {
			let config = {};
			try { config = JSON.parse(json) || {}; } catch (e) { return; }
			for (const e of Object.values(modele().ecrans || {}))
				for (const a of e.ajouts || []) if (a.id === id) a.config = Object.assign({}, a.config, config);
			envoyerAjouts(); enregistrer();
		}
	};
})();
