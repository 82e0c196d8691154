// Aldanix : ce que chaque page attend du navigateur.
// - les appels vers .NET : ClicApp (chaque clic), ActiviteApp (activité), DeplacerFenetre (data-glisse) ;
// - les petits services : briberixDefilerEnBas, briberixCopierImage ;
// - l'habillage : grimoireAffichage (classes du document) et grimoireEffets (effets, diagnostic du rendu).
(function () {
	'use strict';

	// Appel statique vers l'assemblage Aldanix ; sans Blazor (encore) prêt, rien.
	function versNet(nom, ...args) {
		if (!window.DotNet) return;
		try { DotNet.invokeMethodAsync('Aldanix', nom, ...args).catch(() => { }); } catch (e) { }
	}

	// ── Le relevé des clics (JournalClics)
	// Ce qui a été cliqué, décrit sans jamais lire une saisie.
	const Cliquables = 'a,button,[role=button],[role=tab],[role=menuitem],[role=radio],[role=checkbox],label,summary,input,select,textarea,[data-clic]';

	function decrire(el) {
		const tag = el.tagName.toLowerCase();
		let texte = el.getAttribute('aria-label') || el.getAttribute('title') || '';
		if (!texte) {
			if (tag === 'input' || tag === 'select' || tag === 'textarea')
				texte = el.getAttribute('name') || el.getAttribute('placeholder') || el.type || '';
			else
				texte = el.getAttribute('data-clic') || el.innerText || el.getAttribute('alt') || '';
		}
		texte = texte.replace(/\s+/g, ' ').trim().slice(0, 120);
		if (texte) return tag + ' : ' + texte;
		const classe = (el.getAttribute('class') || '').trim().split(/\s+/)[0];
		return classe ? tag + '.' + classe : tag;
	}

	document.addEventListener('click', e => {
		if (!(e.target instanceof Element)) return;
		const el = e.target.closest(Cliquables) || e.target;
		const lien = el.closest('a[href]');
		versNet('ClicApp', decrire(el), location.pathname || '/', lien ? lien.href : null);
	}, true);

	// ── L'activité (Activite.Recente) : au plus un signal toutes les 10 s
	let derniere = 0;
	function activite() {
		const maintenant = Date.now();
		if (maintenant - derniere < 10000) return;
		derniere = maintenant;
		versNet('ActiviteApp');
	}
	for (const type of ['pointerdown', 'keydown', 'wheel', 'touchstart'])
		document.addEventListener(type, activite, { capture: true, passive: true });

	// ── Le déplacement de la fenêtre sans bordure
	// Un appui sur un bandeau data-glisse (hors de ses boutons et champs) déplace la fenêtre.
	document.addEventListener('mousedown', e => {
		if (e.button !== 0 || !(e.target instanceof Element)) return;
		if (!e.target.closest('[data-glisse]')) return;
		if (e.target.closest('a,button,input,select,textarea,label,[role=button],[contenteditable]')) return;
		e.preventDefault();
		versNet('DeplacerFenetre');
	});

	// ── Petits services
	// Défile une zone (messages) tout en bas ; si la zone ne défile pas elle-même (hauteur non
	// bornée), c'est la page qui descend jusqu'à son dernier élément.
	window.briberixDefilerEnBas = function (el) {
		if (!el) return;
		el.scrollTop = el.scrollHeight;
		if (el.scrollHeight <= el.clientHeight && el.lastElementChild) el.lastElementChild.scrollIntoView({ block: 'nearest' });
	};

	// Copie une image (URL data:, PNG) dans le presse-papiers ; lève une erreur si c'est refusé.
	window.briberixCopierImage = async function (url) {
		if (!navigator.clipboard || !window.ClipboardItem) throw new Error('Presse-papiers indisponible');
		const blob = await (await fetch(url)).blob();
		await navigator.clipboard.write([new ClipboardItem({ [blob.type || 'image/png']: blob })]);
	};

	// ── L'habillage : des classes sur <html> que le CSS suit
	const racine = document.documentElement;

	// Retire les classes « prefixe… » puis pose prefixe + valeur.
	function poser(prefixe, valeur) {
		for (const c of [...racine.classList]) if (c.startsWith(prefixe)) racine.classList.remove(c);
		if (valeur) racine.classList.add(prefixe + String(valeur).toLowerCase().replace(/[^a-z0-9-]/g, ''));
	}

	window.grimoireAffichage = {
		police(cle) { poser('police-', cle || 'grimoire'); },
		theme(cle) { poser('theme-', cle || 'grimoire'); },
		langue(code) { racine.lang = code || 'fr'; poser('langue-', code || 'fr'); },
		sansBordure(oui) { racine.classList.toggle('sans-bordure', !!oui); }
	};

	// ── Les effets (lueurs des chandelles et fioles, fumées)
	// Ils sont animés par le CSS ; ici : la taille des lueurs (data-lueur-taille → --lueur-taille)
	// et la classe effets-reduits quand on les coupe (réglage, système ou rendu logiciel).
	const effets = { reglage: false, raison: null };
	const moinsDeMouvement = window.matchMedia ? matchMedia('(prefers-reduced-motion: reduce)') : { matches: false };

	// La carte graphique, lue une fois par WebGL.
	let gpu = null;
	function lireGpu() {
		if (gpu) return gpu;
		gpu = { carte: null, vendeur: null, logiciel: true };
		try {
			const c = document.createElement('canvas');
			const gl = c.getContext('webgl2') || c.getContext('webgl') || c.getContext('experimental-webgl');
			if (gl) {
				const ext = gl.getExtension('WEBGL_debug_renderer_info');
				gpu.carte = String(ext ? gl.getParameter(ext.UNMASKED_RENDERER_WEBGL) : gl.getParameter(gl.RENDERER));
				gpu.vendeur = String(ext ? gl.getParameter(ext.UNMASKED_VENDOR_WEBGL) : gl.getParameter(gl.VENDOR));
				gpu.logiciel = /swiftshader|llvmpipe|softpipe|software|basic render|microsoft basic/i.test(gpu.carte);
				const perte = gl.getExtension('WEBGL_lose_context');
				if (perte) perte.loseContext();
			}
		} catch (e) { }
		return gpu;
	}

	function appliquerEffets() {
		const g = lireGpu();
		effets.raison = effets.reglage ? 'réglage « Effets réduits »'
			: moinsDeMouvement.matches ? 'le système demande moins d\'animations'
				: g.logiciel ? 'rendu logiciel : pas de carte graphique' : null;
		racine.classList.toggle('effets-reduits', !!effets.raison);
	}
	if (moinsDeMouvement.addEventListener) moinsDeMouvement.addEventListener('change', appliquerEffets);

	function lueur(el) { el.style.setProperty('--lueur-taille', el.getAttribute('data-lueur-taille')); }
	function taillesLueurs(dans) {
		if (dans.matches && dans.matches('[data-lueur-taille]')) lueur(dans);
		for (const el of dans.querySelectorAll('[data-lueur-taille]')) lueur(el);
	}
	new MutationObserver(liste => {
		for (const m of liste) {
			if (m.type === 'attributes') lueur(m.target);
			else for (const n of m.addedNodes) if (n.nodeType === 1) taillesLueurs(n);
		}
	}).observe(racine, { childList: true, subtree: true, attributes: true, attributeFilter: ['data-lueur-taille'] });

	// Les images par seconde, comptées tant que le diagnostic les demande.
	let images = 0, fps = 0, compte = 0, demandeLe = 0, tourne = false;
	function boucle(t) {
		images++;
		if (t - compte >= 1000) { fps = Math.round(images * 1000 / (t - compte)); images = 0; compte = t; }
		if (Date.now() - demandeLe < 5000) requestAnimationFrame(boucle);
		else { fps = 0; tourne = false; }
	}

	// WebGPU : navigator.gpu existe sans dire s'il y a un adaptateur ; on le demande une fois,
	// au premier relevé du diagnostic.
	let webgpu = null;
	function lireWebgpu() {
		if (webgpu) return webgpu;
		if (!navigator.gpu) return webgpu = 'absent';
		webgpu = 'vérification…';
		navigator.gpu.requestAdapter()
			.then(a => { webgpu = a ? 'disponible' : 'sans adaptateur'; }, () => { webgpu = 'sans adaptateur'; });
		return webgpu;
	}

	window.grimoireEffets = {
		regler(reduits) {
			effets.reglage = !!reduits;
			appliquerEffets();
			taillesLueurs(document);
		},
		// InfoRendu : moteur, raison, carte, vendeur, logiciel, webgpu, fps, qualite, densite, ecran, fenetre.
		info() {
			demandeLe = Date.now();
			if (!tourne) { tourne = true; compte = performance.now(); images = 0; requestAnimationFrame(boucle); }
			const g = lireGpu();
			appliquerEffets();
			const reduits = !!effets.raison;
			const d = window.devicePixelRatio || 1;
			return {
				moteur: reduits ? 'réduits (rien d\'animé)' : 'CSS animé, composé par la carte graphique',
				raison: effets.raison,
				carte: g.carte,
				vendeur: g.vendeur,
				logiciel: g.logiciel,
				webgpu: lireWebgpu(),
				fps: fps,
				qualite: reduits ? 0 : 100,
				densite: Math.round(d * 100) / 100,
				ecran: screen.width + ' × ' + screen.height + (d !== 1 ? ' (×' + Math.round(d * 100) / 100 + ')' : ''),
				fenetre: innerWidth + ' × ' + innerHeight
			};
		}
	};
})();
