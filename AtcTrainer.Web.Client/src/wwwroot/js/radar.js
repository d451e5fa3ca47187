// Stand-in for the product's radar renderer (not the product's renderer): it draws the geometry it
// is given as plain points and lines on the canvas with a simple equirectangular projection around
// the view centre, and turns clicks and wheel turns into the [JSInvokable] callbacks the Blazor
// components wait for (OnRadarClicked, OnAircraftClicked, OnWheelZoom, OnGroundShapeCompleted).
// Aircraft: draw(canvas, snapshot, …) draws snapshot.aircraft with their callsigns through
// drawAircraft().

const NM_PER_DEG_LAT = 60;
const states = new Map();

// Tool kinds of the ground toolbar → GroundShapeKind names, and how many clicks finish them
// (0: finished by double-click / Enter / finishGroundShapeIfPossible).
const GROUND_KINDS = {
    pavement: { name: 'Pavement', clicks: 0, min: 3 },
    taxiway: { name: 'Taxiway', clicks: 0, min: 2 },
    holdshort: { name: 'HoldShort', clicks: 2, min: 2 },
    runwayexit: { name: 'RunwayExit', clicks: 1, min: 1 },
    runwayexitline: { name: 'RunwayExit', clicks: 2, min: 2 },
    stand: { name: 'ParkingStand', clicks: 1, min: 1 },
};

function stateOf(canvas) {
    let s = states.get(canvas);
    if (!s) {
        s = {
            canvas, dotnet: null, regions: [], waypoints: [], runways: [], groundLayouts: [],
            routePreview: null, regionPreview: null, groundDraft: [], runwayBackdrop: [],
            editMode: false, editKind: null, draft: [], panLat: 0, panLon: 0,
            view: { lat: 0, lon: 0, rangeNm: 10 }, snapshot: null, selected: null,
            measure: false, circle: false, showCoords: false, hits: [],
        };
        states.set(canvas, s);
    }
    return s;
}

function num(v) { return typeof v === 'number' && isFinite(v) ? v : null; }

// Every {lat, lon} the value holds: lat/lon, latitude/longitude and xxxLat/xxxLon pairs.
function pointsOf(value, out = []) {
    if (!value || typeof value !== 'object') return out;
    if (Array.isArray(value)) { value.forEach(v => pointsOf(v, out)); return out; }
    const lat = num(value.lat ?? value.latitude), lon = num(value.lon ?? value.longitude);
    if (lat !== null && lon !== null) out.push({ lat, lon, name: value.name ?? value.designator ?? null });
    for (const [k, v] of Object.entries(value)) {
        if (/lat$/i.test(k) && k.length > 3) {
            const lonKey = k.replace(/lat$/i, m => (m === 'Lat' ? 'Lon' : m === 'LAT' ? 'LON' : 'lon'));
            const a = num(v), b = num(value[lonKey]);
            if (a !== null && b !== null) out.push({ lat: a, lon: b, name: null });
        }
        if (v && typeof v === 'object') pointsOf(v, out);
    }
    return out;
}

function projection(s) {
    const c = s.canvas;
    const w = c.width, h = c.height;
    const lat0 = s.view.lat + s.panLat, lon0 = s.view.lon + s.panLon;
    const pxPerNm = Math.min(w, h) / 2 / Math.max(s.view.rangeNm || 1, 0.05);
    const cos = Math.cos(lat0 * Math.PI / 180) || 1;
    return {
        toPx: (lat, lon) => ({ x: w / 2 + (lon - lon0) * NM_PER_DEG_LAT * cos * pxPerNm, y: h / 2 - (lat - lat0) * NM_PER_DEG_LAT * pxPerNm }),
        toGeo: (x, y) => ({ lat: lat0 - (y - h / 2) / pxPerNm / NM_PER_DEG_LAT, lon: lon0 + (x - w / 2) / pxPerNm / NM_PER_DEG_LAT / cos }),
        pxPerNm,
    };
}

function fitCanvas(canvas) {
    const r = canvas.getBoundingClientRect();
    const w = Math.max(1, Math.round(r.width || canvas.clientWidth || 600));
    const h = Math.max(1, Math.round(r.height || canvas.clientHeight || 400));
    if (canvas.width !== w || canvas.height !== h) { canvas.width = w; canvas.height = h; }
}

function line(ctx, p, pts, close, color, width = 1, fill = null) {
    if (pts.length === 0) return;
    ctx.beginPath();
    pts.forEach((q, i) => { const a = p.toPx(q.lat, q.lon); i ? ctx.lineTo(a.x, a.y) : ctx.moveTo(a.x, a.y); });
    if (close) ctx.closePath();
    if (fill) { ctx.fillStyle = fill; ctx.fill(); }
    ctx.strokeStyle = color; ctx.lineWidth = width; ctx.stroke();
}

function dot(ctx, p, q, color, label) {
    const a = p.toPx(q.lat, q.lon);
    ctx.fillStyle = color;
    ctx.fillRect(a.x - 2, a.y - 2, 4, 4);
    if (label) ctx.fillText(label, a.x + 4, a.y - 4);
}

function hexAlpha(hex, percent) {
    const m = /^#?([0-9a-f]{6})$/i.exec(hex || '');
    if (!m) return null;
    const n = parseInt(m[1], 16);
    return `rgba(${n >> 16},${(n >> 8) & 255},${n & 255},${(percent ?? 15) / 100})`;
}

function vertsOf(shape) { return (shape.vertices ?? shape.Vertices ?? []).map(v => ({ lat: v.lat ?? v.Lat, lon: v.lon ?? v.Lon })); }

function drawRunways(ctx, p, list, color) {
    for (const r of list ?? []) {
        const lat1 = num(r.end1ThresholdLat ?? r.end1Lat), lon1 = num(r.end1ThresholdLon ?? r.end1Lon);
        const lat2 = num(r.end2ThresholdLat ?? r.end2Lat), lon2 = num(r.end2ThresholdLon ?? r.end2Lon);
        if (lat1 === null || lon1 === null) { pointsOf(r).forEach(q => dot(ctx, p, q, color, q.name)); continue; }
        if (lat2 !== null && lon2 !== null) line(ctx, p, [{ lat: lat1, lon: lon1 }, { lat: lat2, lon: lon2 }], false, color, 3);
        dot(ctx, p, { lat: lat1, lon: lon1 }, color, r.end1Designator);
        if (lat2 !== null && lon2 !== null) dot(ctx, p, { lat: lat2, lon: lon2 }, color, r.end2Designator);
    }
}

function drawShape(ctx, p, shape, color) {
    const verts = vertsOf(shape);
    const kind = String(shape.kind ?? shape.Kind ?? '');
    const area = /Pavement|Marking|apron|runway/.test(kind);
    line(ctx, p, verts, area, shape.colorHex || color, area ? 1 : 2, area ? hexAlpha(shape.colorHex || '#888888', shape.fillOpacityPercent ?? 40) : null);
    for (const hole of shape.holes ?? []) line(ctx, p, hole.map(v => ({ lat: v.lat, lon: v.lon })), true, color, 1);
    if (verts.length === 1 || /ParkingStand|RunwayExit/.test(kind)) verts.forEach(v => dot(ctx, p, v, color, shape.name));
}

function drawRegion(ctx, p, region, color) {
    const pts = pointsOf(region.points ?? region.Points ?? []);
    const fill = hexAlpha(region.colorHex, region.fillOpacityPercent);
    const stroke = region.colorHex || color;
    const lat = num(region.lat ?? region.centerLat), lon = num(region.lon ?? region.centerLon);
    const radiusNm = num(region.radiusValue ?? region.radiusNm);
    if (lat !== null && lon !== null && radiusNm !== null) {
        const c = p.toPx(lat, lon);
        ctx.beginPath(); ctx.arc(c.x, c.y, radiusNm * p.pxPerNm, 0, 2 * Math.PI);
        if (fill) { ctx.fillStyle = fill; ctx.fill(); }
        ctx.strokeStyle = stroke; ctx.lineWidth = region.lineWidth || 1; ctx.stroke();
        return;
    }
    line(ctx, p, pts, String(region.shape) !== 'Line', stroke, region.lineWidth || 1, String(region.shape) === 'Line' ? null : fill);
}

/** Draws the aircraft of a snapshot with their callsigns and keeps their hit boxes for clicks. */
function drawAircraft(ctx, p, s, aircraft) {
    s.hits = [];
    ctx.font = '12px monospace';
    for (const a of aircraft ?? []) {
        const lat = num(a.lat ?? a.Lat), lon = num(a.lon ?? a.Lon);
        if (lat === null || lon === null) continue;
        const q = p.toPx(lat, lon);
        const callsign = a.callsign ?? a.Callsign ?? '';
        ctx.strokeStyle = callsign === s.selected ? '#ffd54a' : '#7cf29a';
        ctx.strokeRect(q.x - 4, q.y - 4, 8, 8);
        // The tutorial marks the aircraft it talks about (tutorial.js setAircraftHighlight).
        if (callsign && callsign === document.documentElement.dataset.tutorialAircraft) ctx.strokeRect(q.x - 9, q.y - 9, 18, 18);
        ctx.fillStyle = ctx.strokeStyle;
        const alt = num(a.altitude ?? a.Altitude);
        ctx.fillText(callsign + (alt !== null ? ' ' + Math.round(alt / 100).toString().padStart(3, '0') : ''), q.x + 8, q.y - 8);
        s.hits.push({ x: q.x, y: q.y, callsign });
    }
}

function render(s) {
    const canvas = s.canvas;
    if (!canvas.isConnected) return;
    fitCanvas(canvas);
    const ctx = canvas.getContext('2d');
    const p = projection(s);
    ctx.fillStyle = '#0b1620';
    ctx.fillRect(0, 0, canvas.width, canvas.height);
    ctx.font = '11px sans-serif';
    (s.regions ?? []).forEach(r => drawRegion(ctx, p, r, '#2f6f8f'));
    (s.groundLayouts ?? []).forEach(g => (g.shapes ?? []).forEach(sh => drawShape(ctx, p, sh, '#666')));
    drawRunways(ctx, p, s.runways, '#bbbbbb');
    drawRunways(ctx, p, s.runwayBackdrop, '#777777');
    (s.waypoints ?? []).forEach(w => pointsOf(w).slice(0, 1).forEach(q => dot(ctx, p, q, '#9ec5e0', w.name ?? w.Name)));
    (s.groundDraft ?? []).forEach(sh => drawShape(ctx, p, sh, '#e0c070'));
    if (s.draft.length) line(ctx, p, s.draft, false, '#ffd54a', 2), s.draft.forEach(v => dot(ctx, p, v, '#ffd54a'));
    if (s.routePreview) {
        const pts = pointsOf(s.routePreview.points ?? s.routePreview.legs ?? s.routePreview);
        line(ctx, p, pts, false, '#e08ad0', 2);
        pts.forEach(q => dot(ctx, p, q, '#e08ad0', q.name));
    }
    if (s.regionPreview) drawRegion(ctx, p, s.regionPreview, '#3fd0e0');
    if (s.snapshot) drawAircraft(ctx, p, s, s.snapshot.aircraft ?? s.snapshot.Aircraft);
    ctx.fillStyle = '#5d7a8c';
    ctx.fillText(`${+(+s.view.rangeNm).toFixed(1)} NM`, 8, canvas.height - 8);
    if (s.showCoords && s.mouse) {
        const g = p.toGeo(s.mouse.x, s.mouse.y);
        ctx.fillText(`${g.lat.toFixed(5)} ${g.lon.toFixed(5)}`, 8, 16);
    }
}

function call(s, method, ...args) {
    if (s.dotnet) s.dotnet.invokeMethodAsync(method, ...args).catch(() => { });
}

function completeGroundShape(s) {
    const kind = GROUND_KINDS[s.editKind];
    if (!kind || s.draft.length < kind.min) return false;
    const vertices = s.draft.map(v => ({ lat: v.lat, lon: v.lon }));
    s.draft = [];
    call(s, 'OnGroundShapeCompleted', JSON.stringify({ kind: kind.name, vertices }));
    render(s);
    return true;
}

function onClick(s, e) {
    const r = s.canvas.getBoundingClientRect();
    const x = e.clientX - r.left, y = e.clientY - r.top;
    if (s.editMode && s.editKind) {
        const p = projection(s), last = s.draft[s.draft.length - 1];
        // The two clicks of a double-click (which finishes a shape) add one vertex, not two.
        if (last) { const q = p.toPx(last.lat, last.lon); if (Math.hypot(q.x - x, q.y - y) < 4) return; }
        s.draft.push(p.toGeo(x, y));
        const kind = GROUND_KINDS[s.editKind];
        if (kind && kind.clicks > 0 && s.draft.length >= kind.clicks) completeGroundShape(s);
        else render(s);
        return;
    }
    const hit = s.hits.find(h => Math.abs(h.x - x) <= 8 && Math.abs(h.y - y) <= 8);
    if (hit) call(s, 'OnAircraftClicked', hit.callsign);
    else call(s, 'OnRadarClicked');
}

export function init(canvas, dotnet) {
    const s = stateOf(canvas);
    s.dotnet = dotnet;
    if (s.listening) return;
    s.listening = true;
    s.onClick = e => onClick(s, e);
    s.onDbl = e => { if (s.editMode) { e.preventDefault(); completeGroundShape(s); } };
    s.onWheel = e => { e.preventDefault(); call(s, 'OnWheelZoom', e.deltaY > 0 ? 1 : -1); };
    s.onMove = e => { const r = canvas.getBoundingClientRect(); s.mouse = { x: e.clientX - r.left, y: e.clientY - r.top }; if (s.showCoords) render(s); };
    s.onKey = e => {
        if (!s.editMode) return;
        if (e.key === 'Enter') completeGroundShape(s);
        else if (e.key === 'Escape') { s.draft = []; render(s); }
    };
    s.onContext = e => { if (s.editMode && s.draft.length) { e.preventDefault(); s.draft = []; render(s); } };
    canvas.addEventListener('click', s.onClick);
    canvas.addEventListener('dblclick', s.onDbl);
    canvas.addEventListener('wheel', s.onWheel, { passive: false });
    canvas.addEventListener('mousemove', s.onMove);
    canvas.addEventListener('contextmenu', s.onContext);
    window.addEventListener('keydown', s.onKey);
    render(s);
}

export function setDotNetHelper(canvas, dotnet) { stateOf(canvas).dotnet = dotnet; }

export function setStaticGeometry(canvas, regions, waypoints, runways, groundLayouts) {
    const s = stateOf(canvas);
    Object.assign(s, { regions: regions ?? [], waypoints: waypoints ?? [], runways: runways ?? [], groundLayouts: groundLayouts ?? [] });
    render(s);
}

export function draw(canvas, snapshot, centerLat, centerLon, rangeNm, selectedCallsign) {
    const s = stateOf(canvas);
    s.snapshot = snapshot;
    s.selected = selectedCallsign ?? null;
    s.view = { lat: num(centerLat) ?? 0, lon: num(centerLon) ?? 0, rangeNm: num(rangeNm) ?? 10 };
    render(s);
}

export function setRoutePreview(canvas, payload) { const s = stateOf(canvas); s.routePreview = payload; render(s); }
export function setRegionPreview(canvas, payload) { const s = stateOf(canvas); s.regionPreview = payload; render(s); }
export function setGroundDraft(canvas, shapes) { const s = stateOf(canvas); s.groundDraft = shapes ?? []; render(s); }
export function setGroundRunwayBackdrop(canvas, runways) { const s = stateOf(canvas); s.runwayBackdrop = runways ?? []; render(s); }
export function setShowCoords(canvas, on) { stateOf(canvas).showCoords = !!on; }

export function setGroundEditMode(canvas, on, kind) {
    const s = stateOf(canvas);
    s.editMode = !!on;
    s.editKind = on ? kind : null;
    s.draft = [];
    render(s);
}

export function popGroundDraftVertex(canvas) {
    const s = stateOf(canvas);
    if (!s.draft.length) return false;
    s.draft.pop();
    render(s);
    return true;
}

export function finishGroundShapeIfPossible(canvas) { return completeGroundShape(stateOf(canvas)); }

export function setMeasureMode(canvas, on) { stateOf(canvas).measure = !!on; }
export function setCircleMode(canvas, on) { stateOf(canvas).circle = !!on; }

/** Moves the view by (east, north) nautical miles. */
export function panBy(canvas, dxNm, dyNm) {
    const s = stateOf(canvas);
    const lat0 = s.view.lat + s.panLat;
    s.panLon += (num(dxNm) ?? 0) / NM_PER_DEG_LAT / (Math.cos(lat0 * Math.PI / 180) || 1);
    s.panLat += (num(dyNm) ?? 0) / NM_PER_DEG_LAT;
    render(s);
}

export function resetView(canvas) {
    const s = stateOf(canvas);
    s.panLat = 0; s.panLon = 0;
    render(s);
}

export function setBasemapActive(canvas, active) { }

export async function waitForStableSize(canvas) {
    await new Promise(r => requestAnimationFrame(() => r()));
    return true;
}

export async function toggleFullscreen(element) {
    if (document.fullscreenElement) await document.exitFullscreen();
    else if (element?.requestFullscreen) await element.requestFullscreen();
}

export function dispose(canvas) {
    const s = states.get(canvas);
    if (!s) return;
    if (s.listening) {
        canvas.removeEventListener('click', s.onClick);
        canvas.removeEventListener('dblclick', s.onDbl);
        canvas.removeEventListener('wheel', s.onWheel);
        canvas.removeEventListener('mousemove', s.onMove);
        canvas.removeEventListener('contextmenu', s.onContext);
        window.removeEventListener('keydown', s.onKey);
    }
    states.delete(canvas);
}
