// Le recadrage des images (EnvoiImages) : un aperçu (URL blob:), le cadre où l'on glisse et zoome
// l'image (zoom 1 = l'image entière couvre le cadre), la découpe à la taille demandée par un canvas.
(function () {
	'use strict';
	const cadres = new WeakMap();

	// La place de l'image dans le cadre : échelle s, coin (x, y) en pixels du cadre.
	function mesurer(c) {
		const fw = c.cadre.clientWidth || 1, fh = c.cadre.clientHeight || 1;
		const s = Math.max(fw / c.img.naturalWidth, fh / c.img.naturalHeight) * c.zoom;
		const w = c.img.naturalWidth * s, h = c.img.naturalHeight * s;
		// Le décalage est borné : le cadre reste couvert.
		c.dx = Math.max(Math.min(c.dx, (w - fw) / 2), -(w - fw) / 2);
		c.dy = Math.max(Math.min(c.dy, (h - fh) / 2), -(h - fh) / 2);
		return { s, x: (fw - w) / 2 + c.dx, y: (fh - h) / 2 + c.dy, w, h, fw, fh };
	}

	function dessiner(c) {
		if (!c.pret) return;
		const m = mesurer(c);
		Object.assign(c.img.style, {
			position: 'absolute', maxWidth: 'none', left: m.x + 'px', top: m.y + 'px', width: m.w + 'px', height: m.h + 'px'
		});
	}

	function oublier(cadre) {
		const c = cadre && cadres.get(cadre);
		if (!c) return;
		c.fin.abort();
		URL.revokeObjectURL(c.url);
		cadres.delete(cadre);
	}

	window.briberixRecadrage = {
		// Octets + type → une URL blob: pour un <img src>.
		apercu(octets, type) {
			return URL.createObjectURL(new Blob([octets], { type: type || 'application/octet-stream' }));
		},

		charger(cadre, octets, type) {
			if (!cadre) return;
			oublier(cadre);
			const img = cadre.querySelector('img') || cadre.appendChild(document.createElement('img'));
			const c = { cadre, img, zoom: 1, dx: 0, dy: 0, pret: false, fin: new AbortController() };
			c.url = URL.createObjectURL(new Blob([octets], { type }));
			cadres.set(cadre, c);
			Object.assign(cadre.style, { position: 'relative', overflow: 'hidden', touchAction: 'none', cursor: 'grab' });
			img.draggable = false;
			img.onload = () => { c.pret = true; dessiner(c); };
			img.src = c.url;

			const o = { signal: c.fin.signal };
			let depart = null;
			cadre.addEventListener('pointerdown', e => {
				depart = { x: e.clientX - c.dx, y: e.clientY - c.dy };
				cadre.setPointerCapture(e.pointerId);
				e.preventDefault();
			}, o);
			cadre.addEventListener('pointermove', e => {
				if (!depart) return;
				c.dx = e.clientX - depart.x; c.dy = e.clientY - depart.y;
				dessiner(c);
			}, o);
			cadre.addEventListener('pointerup', () => { depart = null; }, o);
			cadre.addEventListener('wheel', e => {
				e.preventDefault();
				c.zoom = Math.max(1, Math.min(8, c.zoom * Math.exp(-e.deltaY * 0.0015)));
				dessiner(c);
			}, Object.assign({ passive: false }, o));
			addEventListener('resize', () => dessiner(c), o);
		},

		zoom(cadre, z) {
			const c = cadre && cadres.get(cadre);
			if (!c) return;
			c.zoom = Math.max(1, Math.min(8, +z || 1));
			dessiner(c);
		},

		// Ce qui est dans le cadre, à largeur × hauteur, encodé en type (png, jpeg, webp) → Uint8Array.
		async couper(cadre, largeur, hauteur, type) {
			const c = cadre && cadres.get(cadre);
			if (!c || !c.pret) return new Uint8Array(0);
			const m = mesurer(c);
			const toile = document.createElement('canvas');
			toile.width = largeur; toile.height = hauteur;
			const g = toile.getContext('2d');
			g.imageSmoothingQuality = 'high';
			if (type === 'image/jpeg') { g.fillStyle = '#fff'; g.fillRect(0, 0, largeur, hauteur); }
			g.drawImage(c.img, -m.x / m.s, -m.y / m.s, m.fw / m.s, m.fh / m.s, 0, 0, largeur, hauteur);
			const blob = await new Promise(r => toile.toBlob(r, type || 'image/png', 0.92));
			return blob ? new Uint8Array(await blob.arrayBuffer()) : new Uint8Array(0);
		},

		liberer(url) {
			if (typeof url === 'string' && url.startsWith('blob:')) URL.revokeObjectURL(url);
		},

		oublier
	};
})();
