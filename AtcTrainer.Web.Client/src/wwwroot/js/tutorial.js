// The first-run tutorial's page side, for TutorialService: outlines the element a step's selector
// names, keeps the outline on it while the page changes or scrolls, and reports each new position
// back through the .NET reference it was handed (UpdateTargetRect).
let helper = null;
let selector = null;
let box = null;
let last = null;
let observer = null;
let pending = false;

export function setDotNetHelper(dotNetHelper) {
    helper = dotNetHelper;
}

/** Outlines the element the selector names and returns its placement, or null when the selector
 *  is null or names nothing (yet); an element that turns up later is reported through the helper. */
export function highlight(targetSelector) {
    selector = targetSelector ?? null;
    last = place();
    if (selector) {
        watch();
    } else {
        unwatch();
    }
    return last;
}

/** Leaves the callsign of the aircraft the step points at on the page for the radar to mark. */
export function setAircraftHighlight(callsign) {
    if (callsign) {
        document.documentElement.dataset.tutorialAircraft = callsign;
    } else {
        clearAircraftHighlight();
    }
}

export function clearAircraftHighlight() {
    delete document.documentElement.dataset.tutorialAircraft;
}

/** Ends the walkthrough on the page: no outline, no aircraft mark, nothing watched. */
export function clear() {
    selector = null;
    last = null;
    unwatch();
    place();
    clearAircraftHighlight();
}

function place() {
    const el = selector ? document.querySelector(selector) : null;
    if (!el) {
        if (box) box.hidden = true;
        return null;
    }
    const r = el.getBoundingClientRect();
    if (!box) {
        box = document.createElement('div');
        box.className = 'tutorial-highlight';
        document.body.appendChild(box);
    }
    Object.assign(box.style, { top: r.top + 'px', left: r.left + 'px', width: r.width + 'px', height: r.height + 'px' });
    box.hidden = false;
    return { top: r.top, left: r.left, width: r.width, height: r.height, viewportWidth: window.innerWidth, viewportHeight: window.innerHeight };
}

function refresh() {
    pending = false;
    const rect = place();
    if (rect && !same(rect, last)) {
        helper?.invokeMethodAsync('UpdateTargetRect', rect);
    }
    last = rect;
}

function schedule() {
    if (!pending) {
        pending = true;
        requestAnimationFrame(refresh);
    }
}

function same(a, b) {
    return b !== null && ['top', 'left', 'width', 'height', 'viewportWidth', 'viewportHeight'].every(k => a[k] === b[k]);
}

function watch() {
    if (observer) return;
    // The outline's own moves are left out, or each placement would schedule the next.
    observer = new MutationObserver(records => { if (records.some(r => r.target !== box)) schedule(); });
    observer.observe(document.body, { childList: true, subtree: true, attributes: true });
    window.addEventListener('scroll', schedule, true);
    window.addEventListener('resize', schedule);
}

function unwatch() {
    if (!observer) return;
    observer.disconnect();
    observer = null;
    window.removeEventListener('scroll', schedule, true);
    window.removeEventListener('resize', schedule);
}
