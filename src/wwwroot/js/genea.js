// Généa-LoL : la carte de l'arbre (genea.monter) et la petite carte en lecture seule (genea.mini).
// Un SVG : les noms (nœuds) et leurs liens, en quatre modes (toile, arbre, cercle, blocs) et,
// pour l'arbre, quatre sens (bas, droite, haut, gauche). La disposition de chacun (places, angles,
// blocs, couleurs) part vers Genea.Sauver(cle, json) et revient dans le graphe (me.layouts).
(function () {
	'use strict';
	const NS = 'http://www.w3.org/2000/svg';
	const Sens = ['bas', 'droite', 'haut', 'gauche'];
	let numero = 0;

	function svg(nom, attrs, parent) {
		const e = document.createElementNS(NS, nom);
		for (const k in attrs) if (attrs[k] != null) e.setAttribute(k, attrs[k]);
		if (parent) parent.appendChild(e);
		return e;
	}
	function appeler(net, nom, ...args) {
		if (net) net.invokeMethodAsync(nom, ...args).catch(() => { });
	}
	const dedans = (p, b) => p.x >= b.x && p.x <= b.x + b.w && p.y >= b.y && p.y <= b.y + b.h;

	// ── Les dispositions calculées
	// Toutes rendent une Map id → {x, y} (et, pour les blocs, les cadres des groupes).

	function voisins(ids, liens) {
		const v = new Map(ids.map(id => [id, []]));
		for (const l of liens) if (v.has(l.a) && v.has(l.b) && l.a !== l.b) { v.get(l.a).push(l.b); v.get(l.b).push(l.a); }
		return v;
	}

	// Parcours en largeur depuis les centres ; chaque morceau détaché repart de son nœud le plus relié.
	function parcours(ids, v, centres) {
		const prof = new Map(), parent = new Map(), racines = [];
		const parDegre = [...ids].sort((a, b) => v.get(b).length - v.get(a).length);
		const file = [];
		const partir = r => { prof.set(r, 0); parent.set(r, null); racines.push(r); file.push(r); };
		for (const c of centres) if (v.has(c) && !prof.has(c)) partir(c);
		for (let i = 0; ; ) {
			while (i < file.length) {
				const id = file[i++];
				for (const w of v.get(id)) if (!prof.has(w)) { prof.set(w, prof.get(id) + 1); parent.set(w, id); file.push(w); }
			}
			const seul = parDegre.find(id => !prof.has(id));
			if (seul === undefined) break;
			partir(seul);
		}
		return { prof, parent, racines };
	}

	// L'arbre : les feuilles prennent une place chacune, un parent se met au milieu de ses enfants.
	function arbre(ids, v, centres, sens) {
		const { prof, parent, racines } = parcours(ids, v, centres);
		const enfants = new Map(ids.map(id => [id, []]));
		for (const id of ids) if (parent.get(id) != null) enfants.get(parent.get(id)).push(id);
		const pos = new Map();
		let place = 0;
		const poser = id => {
			const e = enfants.get(id);
			let x;
			if (!e.length) x = place++;
			else { e.forEach(poser); x = (pos.get(e[0]).x + pos.get(e[e.length - 1]).x) / 2; }
			pos.set(id, { x, y: prof.get(id) });
		};
		for (const r of racines) { poser(r); place++; }
		for (const p of pos.values()) {
			const a = p.x * 120, b = p.y * 130;
			if (sens === 'haut') { p.x = a; p.y = -b; }
			else if (sens === 'droite') { p.x = b; p.y = a * 0.6; }
			else if (sens === 'gauche') { p.x = -b; p.y = a * 0.6; }
			else { p.x = a; p.y = b; }
		}
		return { pos };
	}

	// Le cercle : un anneau par distance aux centres, chacun rangé près de son parent.
	function cercle(ids, v, centres) {
		const { prof, parent } = parcours(ids, v, centres);
		const anneaux = [];
		for (const id of ids) (anneaux[prof.get(id)] = anneaux[prof.get(id)] || []).push(id);
		// Les morceaux détachés (profondeur 0 hors centres) vont sur l'anneau extérieur.
		const detaches = anneaux[0].filter(id => !centres.includes(id));
		if (detaches.length && detaches.length < anneaux[0].length) {
			anneaux[0] = anneaux[0].filter(id => centres.includes(id));
			anneaux.push(detaches);
		}
		const pos = new Map(), angle = new Map();
		let r = 0;
		anneaux.forEach((anneau, i) => {
			if (!anneau) return;
			r = i === 0 ? (anneau.length > 1 ? anneau.length * 40 / Math.PI : 0) : Math.max(r + 140, anneau.length * 34 / (2 * Math.PI));
			anneau.sort((a, b) => (angle.get(parent.get(a)) || 0) - (angle.get(parent.get(b)) || 0));
			anneau.forEach((id, j) => {
				const t = 2 * Math.PI * j / anneau.length - Math.PI / 2;
				angle.set(id, t);
				pos.set(id, { x: r * Math.cos(t), y: r * Math.sin(t) });
			});
		});
		return { pos };
	}

	// La toile : des ressorts (Fruchterman-Reingold), partis du cercle.
	function toile(ids, v, centres, liens) {
		const depart = cercle(ids, v, centres).pos;
		const n = ids.length, X = new Float64Array(n), Y = new Float64Array(n), i2 = new Map();
		ids.forEach((id, i) => { X[i] = depart.get(id).x + (i % 7); Y[i] = depart.get(id).y + (i % 5); i2.set(id, i); });
		const paires = liens.filter(l => i2.has(l.a) && i2.has(l.b)).map(l => [i2.get(l.a), i2.get(l.b)]);
		const k = 110, tours = Math.max(30, Math.min(300, Math.floor(3e7 / (n * n + 1))));
		const dx = new Float64Array(n), dy = new Float64Array(n);
		for (let t = 0; t < tours; t++) {
			const pas = 80 * (1 - t / tours) + 2;
			dx.fill(0); dy.fill(0);
			for (let i = 0; i < n; i++) for (let j = i + 1; j < n; j++) {
				const ex = X[i] - X[j], ey = Y[i] - Y[j], d2 = Math.max(ex * ex + ey * ey, 1), f = k * k / d2;
				dx[i] += ex * f; dy[i] += ey * f; dx[j] -= ex * f; dy[j] -= ey * f;
			}
			for (const [a, b] of paires) {
				const ex = X[a] - X[b], ey = Y[a] - Y[b], f = Math.sqrt(ex * ex + ey * ey) / k;
				dx[a] -= ex * f; dy[a] -= ey * f; dx[b] += ex * f; dy[b] += ey * f;
			}
			for (let i = 0; i < n; i++) {
				dx[i] -= X[i] * 0.03; dy[i] -= Y[i] * 0.03;
				const d = Math.sqrt(dx[i] * dx[i] + dy[i] * dy[i]) || 1, m = Math.min(d, pas) / d;
				X[i] += dx[i] * m; Y[i] += dy[i] * m;
			}
		}
		return { pos: new Map(ids.map((id, i) => [id, { x: X[i], y: Y[i] }])) };
	}

	// Les blocs : un cadre par genre de lien avec moi (famille, amis, duos…), les autres à part.
	function blocs(ids, graphe, moi) {
		const liens = Object.assign({}, graphe.me && graphe.me.links);
		for (const l of graphe.edges || []) {
			if (l.a === moi && !liens[l.b]) liens[l.b] = l.kind;
			if (l.b === moi && !liens[l.a]) liens[l.a] = l.kind;
		}
		const genres = graphe.kinds || {}, ordre = Object.keys(genres), groupes = new Map();
		for (const id of ids) {
			const g = id === moi ? ' moi' : liens[id] || ' autres';
			if (!groupes.has(g)) groupes.set(g, []);
			groupes.get(g).push(id);
		}
		const rang = g => g === ' moi' ? -1 : g === ' autres' ? 1e9 : (ordre.indexOf(g) + 1 || 1e8);
		const pos = new Map(), cadres = [];
		let x = 0, y = 0, haut = 0;
		for (const g of [...groupes.keys()].sort((a, b) => rang(a) - rang(b))) {
			const membres = groupes.get(g), col = Math.ceil(Math.sqrt(membres.length * 2)), lig = Math.ceil(membres.length / col);
			const w = col * 120 + 20, h = lig * 60 + 50;
			if (x > 0 && x + w > 1800) { x = 0; y += haut + 40; haut = 0; }
			membres.forEach((id, i) => pos.set(id, { x: x + 70 + (i % col) * 120, y: y + 55 + Math.floor(i / col) * 60 }));
			cadres.push({ x, y, w, h, titre: g === ' moi' ? 'Toi' : g === ' autres' ? 'Les autres' : genres[g] || g, genre: g.trim() });
			x += w + 40; haut = Math.max(haut, h);
		}
		return { pos, cadres };
	}

	// ── La carte
	function Carte(hote, net, graphe, options, lecture) {
		options = options || {};
		const no = ++numero;
		const s = {
			mode: options.mode || 'toile', sens: Sens.includes(options.sens) ? options.sens : 'bas',
			base: options.baseUrl || options.base || '', angles: false, choisi: null,
			paquet: new Set(), vue: { x: 0, y: 0, k: 1 }, dispos: {}, minuteurs: {}
		};
		let noeuds = new Map(), liens = [], cadres = [];
		const elsBloc = new WeakMap();

		const racine = svg('svg', { class: lecture ? 'genea-svg genea-svg-mini' : 'genea-svg', width: '100%', height: '100%' });
		racine.style.cssText = 'display:block;width:100%;height:100%;min-height:' + (lecture ? 300 : 460) + 'px;touch-action:none;user-select:none;cursor:grab';
		const defs = svg('defs', {}, racine);
		const clip = svg('clipPath', { id: 'genea-rond-' + no, clipPathUnits: 'objectBoundingBox' }, defs);
		svg('circle', { cx: .5, cy: .5, r: .5 }, clip);
		const vue = svg('g', { class: 'vue' }, racine);
		const couches = {};
		for (const c of ['groupes', 'blocs', 'liens', 'poignees', 'noeuds']) couches[c] = svg('g', { class: c }, vue);
		const lasso = svg('rect', { class: 'lasso', fill: 'rgba(120,150,255,.12)', stroke: '#7896ff', 'stroke-dasharray': '4 3', visibility: 'hidden' }, racine);
		hote.appendChild(racine);

		// La disposition enregistrée d'une clé : {pos:{id:[x,y]}, plis:{lien:[[x,y]]}, blocs:[…]}.
		function lire(cle) {
			if (!s.dispos[cle]) {
				let d = ((graphe.me && graphe.me.layouts) || {})[cle];
				if (typeof d === 'string') try { d = JSON.parse(d); } catch (e) { d = null; }
				s.dispos[cle] = d && typeof d === 'object' ? d : {};
			}
			return s.dispos[cle];
		}
		const cle = () => s.mode === 'arbre' ? 'arbre-' + s.sens : s.mode;
		const dispo = () => {
			const d = lire(cle());
			d.pos = d.pos || {}; d.plis = d.plis || {}; d.blocs = d.blocs || [];
			return d;
		};
		const teintes = () => lire('couleurs');
		function sauver(c) {
			if (lecture) return;
			c = c || cle();
			clearTimeout(s.minuteurs[c]);
			s.minuteurs[c] = setTimeout(() => appeler(net, 'Sauver', c, JSON.stringify(s.dispos[c] || {})), 400);
		}

		function moiId() {
			const n = (graphe.nodes || []).find(n => n.me);
			return n ? n.id : graphe.me && graphe.me.id;
		}
		function centres() {
			const c = [].concat(options.cibles || [], options.racines || []).filter(id => noeuds.has(id));
			if (c.length) return c;
			const m = moiId();
			return noeuds.has(m) ? [m] : [];
		}

		// Calcule le mode courant, puis pose les places enregistrées par-dessus
		// (garder : ceux déjà sur la carte restent où ils sont).
		function disposer(garder) {
			const ids = [...noeuds.keys()], v = voisins(ids, liens), c = centres();
			const r = !ids.length ? { pos: new Map() }
				: s.mode === 'arbre' ? arbre(ids, v, c, s.sens)
					: s.mode === 'cercle' ? cercle(ids, v, c)
						: s.mode === 'blocs' ? blocs(ids, graphe, moiId())
							: toile(ids, v, c, liens);
			cadres = r.cadres || [];
			const d = lecture ? { pos: {} } : dispo();
			for (const [id, n] of noeuds) {
				const p = d.pos[id] || (garder && n.el ? [n.x, n.y] : [r.pos.get(id).x, r.pos.get(id).y]);
				n.x = p[0]; n.y = p[1];
			}
		}

		function charger(g) {
			graphe = g || {};
			const anciens = noeuds;
			noeuds = new Map();
			for (const n of graphe.nodes || []) noeuds.set(n.id, Object.assign({ x: 0, y: 0 }, anciens.get(n.id), { n }));
			liens = (graphe.edges || []).filter(l => noeuds.has(l.a) && noeuds.has(l.b));
			for (const id of [...s.paquet]) if (!noeuds.has(id)) s.paquet.delete(id);
			disposer(true);
		}

		// ── Le dessin
		const cleLien = l => l.a + '|' + l.b + '|' + (l.kind || '');
		const chemin = new Set(options.chemin || []);
		const cibles = new Set([].concat(options.cibles || [], options.racines || []));

		function dessiner() {
			for (const c in couches) couches[c].textContent = '';
			for (const g of cadres) {
				const e = svg('g', { class: 'groupe k-' + g.genre }, couches.groupes);
				svg('rect', { x: g.x, y: g.y, width: g.w, height: g.h, rx: 10, fill: 'none', stroke: '#b8a47e', 'stroke-dasharray': '6 4' }, e);
				svg('text', { x: g.x + 12, y: g.y + 22, 'font-size': 14, fill: '#7a6648' }, e).textContent = g.titre;
			}
			if (!lecture) for (const b of dispo().blocs) {
				const e = svg('g', { class: 'bloc', 'data-bloc': b.id }, couches.blocs);
				const r = {
					cadre: svg('rect', { rx: 12, fill: b.color, 'fill-opacity': .16, stroke: b.color, 'stroke-width': 2 }, e),
					titre: svg('text', { 'font-size': 15, 'font-weight': 'bold', fill: b.color }, e),
					coin: svg('rect', { class: 'bloc-coin', width: 14, height: 14, fill: b.color, style: 'cursor:nwse-resize' }, e)
				};
				r.titre.textContent = b.title || '';
				elsBloc.set(b, r);
			}
			const moi = moiId(), inegaux = new Set((graphe.me && graphe.me.uneven) || []);
			for (const l of liens) {
				const lie = chemin.has(l.a) && chemin.has(l.b);
				const inegal = (l.a === moi && inegaux.has(l.b)) || (l.b === moi && inegaux.has(l.a));
				l.el = svg('path', {
					class: 'lien k-' + (l.kind || 'aucun') + (l.draft ? ' brouillon' : '') + (l.star ? ' parfait' : '') + (inegal ? ' k-uneven' : '') + (lie ? ' chemin' : ''),
					fill: 'none', stroke: lie ? '#d4a017' : '#8a7a66', 'stroke-width': Math.min(6, 1.5 + Math.log2(1 + (l.n || 0)) / 2),
					'stroke-dasharray': l.draft ? '5 4' : null
				}, couches.liens);
				const titre = ((graphe.kinds || {})[l.kind] || l.kind || '') + (l.n ? ' · ' + l.n + ' partie(s)' : '') + (l.first ? ' · ' + l.first : '');
				if (titre) svg('title', {}, l.el).textContent = titre;
				l.etoile = l.star ? svg('text', { class: 'etoile', 'text-anchor': 'middle', 'font-size': 14, fill: '#d4a017' }, couches.liens) : null;
				if (l.etoile) l.etoile.textContent = '★';
			}
			for (const [id, o] of noeuds) {
				const n = o.n, r = n.me ? 14 : n.img ? 12 : 9;
				o.el = svg('g', { 'data-id': id, style: 'cursor:pointer' }, couches.noeuds);
				svg('title', {}, o.el).textContent = n.name || id;
				o.rond = svg('circle', { r }, o.el);
				if (n.img && !n.anon) svg('image', {
					href: /^(https?:|data:|blob:)/.test(n.img) ? n.img : s.base + n.img, x: -r, y: -r, width: 2 * r, height: 2 * r,
					'clip-path': 'url(#genea-rond-' + no + ')', preserveAspectRatio: 'xMidYMid slice'
				}, o.el);
				o.nom = svg('text', { y: r + 14, 'text-anchor': 'middle', 'font-size': n.me ? 14 : 12, 'font-weight': n.me ? 'bold' : null }, o.el);
				o.nom.textContent = n.name || id;
			}
			habiller();
			if (s.angles && !lecture) for (const l of liens) {
				const plis = dispo().plis[cleLien(l)] || [];
				const points = [noeuds.get(l.a), ...plis.map(p => ({ x: p[0], y: p[1] })), noeuds.get(l.b)];
				plis.forEach((p, i) => svg('circle', { class: 'poignee pli', cx: p[0], cy: p[1], r: 5, fill: '#d4a017', 'data-lien': cleLien(l), 'data-i': i, style: 'cursor:move' }, couches.poignees));
				for (let i = 0; i < points.length - 1; i++)
					svg('circle', {
						class: 'poignee nouvelle', cx: (points[i].x + points[i + 1].x) / 2, cy: (points[i].y + points[i + 1].y) / 2, r: 4,
						fill: '#fff', stroke: '#d4a017', 'data-lien': cleLien(l), 'data-i': i, 'data-nouvelle': 1, style: 'cursor:copy'
					}, couches.poignees);
			}
			replacer();
		}

		// Les classes et couleurs des noms : paquet, choisi, teintes (sans tout refaire).
		function habiller() {
			const col = teintes();
			for (const [id, o] of noeuds) {
				if (!o.el) continue;
				const n = o.n, t = col[id] || {}, p = s.paquet.has(id), c = s.choisi === id;
				const classes = { moi: n.me, anonyme: n.anon, riot: n.riotStaff, partage: n.shared, paquet: p, choisi: c, chemin: chemin.has(id), cible: cibles.has(id) };
				o.el.setAttribute('class', 'noeud' + Object.keys(classes).filter(k => classes[k]).map(k => ' ' + k).join(''));
				o.rond.setAttribute('fill', t.col || n.color || '#c9a96e');
				o.rond.setAttribute('stroke', p ? '#7896ff' : c || cibles.has(id) ? '#d4a017' : '#3b2414');
				o.rond.setAttribute('stroke-width', p || c ? 4 : 1.2);
				o.nom.setAttribute('fill', t.ncol || '#2b1a0e');
			}
		}

		// Met chaque chose à sa place (après un glisser, sans tout refaire).
		function replacer() {
			vue.setAttribute('transform', 'translate(' + s.vue.x + ',' + s.vue.y + ') scale(' + s.vue.k + ')');
			for (const o of noeuds.values()) if (o.el) o.el.setAttribute('transform', 'translate(' + o.x + ',' + o.y + ')');
			const plis = lecture ? {} : dispo().plis;
			for (const l of liens) {
				if (!l.el) continue;
				const a = noeuds.get(l.a), b = noeuds.get(l.b), p = plis[cleLien(l)] || [];
				l.el.setAttribute('d', 'M' + a.x + ' ' + a.y + p.map(q => 'L' + q[0] + ' ' + q[1]).join('') + 'L' + b.x + ' ' + b.y);
				if (l.etoile) {
					const m = p.length ? { x: p[0][0], y: p[0][1] } : { x: (a.x + b.x) / 2, y: (a.y + b.y) / 2 };
					l.etoile.setAttribute('x', m.x); l.etoile.setAttribute('y', m.y + 5);
				}
			}
			if (!lecture) for (const b of dispo().blocs) {
				const r = elsBloc.get(b);
				if (!r) continue;
				r.cadre.setAttribute('x', b.x); r.cadre.setAttribute('y', b.y); r.cadre.setAttribute('width', b.w); r.cadre.setAttribute('height', b.h);
				r.titre.setAttribute('x', b.x + 12); r.titre.setAttribute('y', b.y + 22);
				r.coin.setAttribute('x', b.x + b.w - 14); r.coin.setAttribute('y', b.y + b.h - 14);
			}
		}

		const taille = () => ({ w: racine.clientWidth || hote.clientWidth || 800, h: racine.clientHeight || hote.clientHeight || 500 });

		function ajuster() {
			if (!noeuds.size) return;
			let x0 = Infinity, y0 = Infinity, x1 = -Infinity, y1 = -Infinity;
			const voir = (x, y) => { x0 = Math.min(x0, x); y0 = Math.min(y0, y); x1 = Math.max(x1, x); y1 = Math.max(y1, y); };
			for (const o of noeuds.values()) { voir(o.x - 40, o.y - 20); voir(o.x + 40, o.y + 30); }
			if (!lecture) for (const b of dispo().blocs) { voir(b.x, b.y); voir(b.x + b.w, b.y + b.h); }
			for (const g of cadres) { voir(g.x, g.y); voir(g.x + g.w, g.y + g.h); }
			const t = taille(), k = Math.min(2, t.w / (x1 - x0 + 40), t.h / (y1 - y0 + 40));
			s.vue = { k, x: t.w / 2 - k * (x0 + x1) / 2, y: t.h / 2 - k * (y0 + y1) / 2 };
			replacer();
		}

		const vueBloc = b => ({
			id: b.id, title: b.title || '', color: b.color || '',
			inside: [...noeuds.values()].filter(o => dedans(o, b)).length
		});
		const trouverBloc = id => dispo().blocs.find(b => b.id === id);
		const paquet = () => appeler(net, 'Paquet', [...s.paquet]);

		// ── Les gestes
		let geste = null;
		const monde = e => {
			const r = racine.getBoundingClientRect();
			return { x: (e.clientX - r.left - s.vue.x) / s.vue.k, y: (e.clientY - r.top - s.vue.y) / s.vue.k, sx: e.clientX - r.left, sy: e.clientY - r.top };
		};

		function appui(e) {
			if (e.button !== 0) return;
			const p = monde(e), t = e.target;
			const n = t.closest('.noeud'), b = t.closest('.bloc'), pg = t.closest('.poignee');
			geste = { p, bouge: false, maj: e.shiftKey };
			if (lecture) geste.sorte = 'vue';
			else if (pg) {
				const plis = dispo().plis, c = pg.getAttribute('data-lien'), i = +pg.getAttribute('data-i');
				Object.assign(geste, { sorte: 'pli', plis: plis[c] = plis[c] || [], i, nouvelle: pg.hasAttribute('data-nouvelle'), el: pg });
			}
			else if (n) {
				const id = n.getAttribute('data-id');
				const qui = s.paquet.has(id) ? [...s.paquet] : [id];
				Object.assign(geste, { sorte: 'noeud', id, qui: qui.map(q => [noeuds.get(q), noeuds.get(q).x, noeuds.get(q).y]) });
			}
			else if (b) {
				const bloc = trouverBloc(b.getAttribute('data-bloc'));
				if (!bloc) return;
				if (t.classList.contains('bloc-coin')) Object.assign(geste, { sorte: 'taille', bloc, w: bloc.w, h: bloc.h });
				else Object.assign(geste, {
					sorte: 'bloc', bloc, bx: bloc.x, by: bloc.y,
					qui: [...noeuds.values()].filter(o => dedans(o, bloc)).map(o => [o, o.x, o.y])
				});
			}
			else geste.sorte = e.shiftKey ? 'lasso' : 'vue';
			geste.vue = Object.assign({}, s.vue);
		}

		function mouvement(e) {
			if (!geste) return;
			const p = monde(e), dx = p.x - geste.p.x, dy = p.y - geste.p.y;
			if (!geste.bouge && Math.abs(p.sx - geste.p.sx) + Math.abs(p.sy - geste.p.sy) < 4) return;
			if (!geste.bouge) {
				// On ne capture qu'une fois le geste parti : un clic simple garde sa cible (double-clic).
				geste.bouge = true;
				racine.setPointerCapture(e.pointerId);
				if (geste.sorte === 'vue') racine.style.cursor = 'grabbing';
				if (geste.sorte === 'pli' && geste.nouvelle) geste.plis.splice(geste.i, 0, [p.x, p.y]);
			}
			switch (geste.sorte) {
				case 'vue':
					s.vue.x = geste.vue.x + p.sx - geste.p.sx; s.vue.y = geste.vue.y + p.sy - geste.p.sy; break;
				case 'noeud': for (const [o, x, y] of geste.qui) { o.x = x + dx; o.y = y + dy; } break;
				case 'bloc':
					geste.bloc.x = geste.bx + dx; geste.bloc.y = geste.by + dy;
					for (const [o, x, y] of geste.qui) { o.x = x + dx; o.y = y + dy; } break;
				case 'taille': geste.bloc.w = Math.max(80, geste.w + dx); geste.bloc.h = Math.max(50, geste.h + dy); break;
				case 'pli': geste.plis[geste.i] = [p.x, p.y]; geste.el.setAttribute('cx', p.x); geste.el.setAttribute('cy', p.y); break;
				case 'lasso': {
					const x = Math.min(p.sx, geste.p.sx), y = Math.min(p.sy, geste.p.sy);
					lasso.setAttribute('x', x); lasso.setAttribute('y', y);
					lasso.setAttribute('width', Math.abs(p.sx - geste.p.sx)); lasso.setAttribute('height', Math.abs(p.sy - geste.p.sy));
					lasso.setAttribute('visibility', 'visible');
					return;
				}
			}
			replacer();
		}

		function lacher(e) {
			const g = geste;
			geste = null;
			racine.style.cursor = 'grab';
			if (!g) return;
			if (!g.bouge) {
				if (g.sorte === 'noeud' && g.maj) {
					if (!s.paquet.delete(g.id)) s.paquet.add(g.id);
					habiller(); paquet();
				}
				else if (g.sorte === 'noeud') { s.choisi = g.id; habiller(); appeler(net, 'Carte', g.id); }
				else if (g.sorte === 'bloc' || g.sorte === 'taille') appeler(net, 'Bloc', JSON.stringify(vueBloc(g.bloc)));
				else if (!lecture && g.sorte === 'vue') { s.choisi = null; habiller(); appeler(net, 'Rien'); }
				return;
			}
			if (g.sorte === 'lasso') {
				lasso.setAttribute('visibility', 'hidden');
				const p = monde(e), b = { x: Math.min(p.x, g.p.x), y: Math.min(p.y, g.p.y), w: Math.abs(p.x - g.p.x), h: Math.abs(p.y - g.p.y) };
				for (const [id, o] of noeuds) if (dedans(o, b)) s.paquet.add(id);
				habiller(); paquet();
				return;
			}
			if (g.sorte === 'noeud') {
				const d = dispo();
				for (const [o] of g.qui) d.pos[o.n.id] = [Math.round(o.x), Math.round(o.y)];
				const o = noeuds.get(g.id), bloc = d.blocs.find(b => dedans(o, b));
				if (bloc && bloc.title) appeler(net, 'Annonce', 'Dans le bloc « ' + bloc.title + ' ».');
			}
			if (g.sorte === 'bloc') {
				const d = dispo();
				for (const [o] of g.qui) d.pos[o.n.id] = [Math.round(o.x), Math.round(o.y)];
			}
			if (g.sorte === 'pli') dessiner();
			if (g.sorte !== 'vue') sauver();
		}

		function doubleClic(e) {
			const pg = e.target.closest('.poignee.pli');
			if (pg && !lecture) {
				const plis = dispo().plis, c = pg.getAttribute('data-lien');
				plis[c].splice(+pg.getAttribute('data-i'), 1);
				if (!plis[c].length) delete plis[c];
				dessiner(); sauver();
				return;
			}
			const n = e.target.closest('.noeud');
			if (n) appeler(net, 'Toile', n.getAttribute('data-id'));
		}

		function molette(e) {
			e.preventDefault();
			const p = monde(e), k = Math.max(0.08, Math.min(4, s.vue.k * Math.exp(-e.deltaY * 0.0015)));
			s.vue = { k, x: p.sx - p.x * k, y: p.sy - p.y * k };
			replacer();
		}

		racine.addEventListener('pointerdown', appui);
		racine.addEventListener('pointermove', mouvement);
		racine.addEventListener('pointerup', lacher);
		racine.addEventListener('pointercancel', lacher);
		racine.addEventListener('dblclick', doubleClic);
		racine.addEventListener('wheel', molette, { passive: false });

		charger(graphe);
		dessiner();
		ajuster();
		// Le conteneur n'a parfois sa taille qu'après le premier rendu.
		requestAnimationFrame(ajuster);

		if (lecture) return null;

		// ── Ce que Genea (C#) appelle
		return {
			donnees(g) { charger(g); dessiner(); },
			couleurs(id) { const t = teintes()[id] || {}; return { col: t.col || '', ncol: t.ncol || '' }; },
			mode(m) { s.mode = m; disposer(); dessiner(); ajuster(); },
			sens() {
				s.sens = Sens[(Sens.indexOf(s.sens) + 1) % 4];
				if (s.mode === 'arbre') { disposer(); dessiner(); ajuster(); }
				return s.sens;
			},
			angles(oui) { s.angles = !!oui; dessiner(); },
			ajouterBloc() {
				let b;
				const dans = [...s.paquet].map(id => noeuds.get(id)).filter(Boolean);
				if (dans.length) {
					const xs = dans.map(o => o.x), ys = dans.map(o => o.y);
					b = { x: Math.min(...xs) - 70, y: Math.min(...ys) - 50, w: Math.max(...xs) - Math.min(...xs) + 140, h: Math.max(...ys) - Math.min(...ys) + 90 };
				}
				else {
					const t = taille();
					b = { x: (t.w / 2 - s.vue.x) / s.vue.k - 130, y: (t.h / 2 - s.vue.y) / s.vue.k - 90, w: 260, h: 180 };
				}
				for (const k in b) b[k] = Math.round(b[k]);
				Object.assign(b, { id: 'b' + Date.now().toString(36), title: '', color: '#8fb8ff' });
				dispo().blocs.push(b);
				dessiner(); sauver();
				return JSON.stringify(vueBloc(b));
			},
			reinitialiser() { const d = dispo(); d.pos = {}; d.plis = {}; disposer(); dessiner(); ajuster(); sauver(); },
			ajuster,
			viderPaquet() { s.paquet.clear(); habiller(); },
			couleur(ids, quoi, couleur) {
				const t = teintes();
				for (const id of ids || []) {
					const c = t[id] = t[id] || {};
					if (couleur) c[quoi] = couleur; else delete c[quoi];
					if (!c.col && !c.ncol) delete t[id];
				}
				habiller(); sauver('couleurs');
			},
			blocModifier(id, titre, couleur) {
				const b = trouverBloc(id);
				if (!b) return;
				if (titre != null) b.title = titre;
				if (couleur != null && couleur !== '') b.color = couleur;
				dessiner(); sauver();
			},
			blocRetirer(id) { const d = dispo(); d.blocs = d.blocs.filter(b => b.id !== id); dessiner(); sauver(); },
			blocs() { return dispo().blocs.map(vueBloc); },
			centrer(id) {
				const o = noeuds.get(id);
				if (!o) return false;
				const t = taille();
				s.vue.x = t.w / 2 - o.x * s.vue.k; s.vue.y = t.h / 2 - o.y * s.vue.k;
				s.choisi = id; habiller(); replacer();
				return true;
			},
			placer(id, blocId) {
				const o = noeuds.get(id), b = trouverBloc(blocId);
				if (!o || !b) return false;
				const i = [...noeuds.values()].filter(q => q !== o && dedans(q, b)).length, col = Math.max(1, Math.floor((b.w - 20) / 110));
				o.x = b.x + 65 + (i % col) * 110; o.y = b.y + 55 + Math.floor(i / col) * 60;
				b.h = Math.max(b.h, o.y - b.y + 40);
				dispo().pos[id] = [o.x, o.y];
				dessiner(); sauver();
				return true;
			},
			detruire() {
				for (const c in s.minuteurs) clearTimeout(s.minuteurs[c]);
				racine.remove();
				if (hote.__geneaRacine === racine) hote.__geneaRacine = null;
			}
		};
	}

	// Un seul SVG par hôte : remonter remplace l'ancien.
	function monter(hote, net, graphe, options, lecture) {
		if (hote.__geneaRacine) hote.__geneaRacine.remove();
		const carte = Carte(hote, net, graphe, options, lecture);
		hote.__geneaRacine = hote.lastElementChild;
		return carte;
	}

	window.genea = {
		// La carte interactive ; rend l'objet que Genea garde (IJSObjectReference).
		monter(hote, net, graphe, options) { return monter(hote, net, graphe, options, false); },
		// La petite carte en lecture seule : autour de moi, d'une cible et de son chemin, ou de racines.
		// Options : {baseUrl|base, cibles?, chemin?, racines?, anciennete?}. Double-clic : Genea.Toile(id).
		mini(hote, net, graphe, options) { monter(hote, net, graphe, Object.assign({ mode: 'cercle' }, options), true); }
	};
})();
