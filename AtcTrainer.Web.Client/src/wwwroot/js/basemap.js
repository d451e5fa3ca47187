// Stand-in for the product's map-tile layer (not the product's renderer): it accepts every call
// the client makes and draws no tiles (there is no tile network here). The radar canvas then draws
// on its own plain background.
const styles = new WeakMap();

export function initBasemap(element, style) {
    if (element) styles.set(element, style);
    return true;
}

export function setBasemapStyle(element, style) {
    if (element) styles.set(element, style);
}

export function isBasemapHealthy(element) {
    return true;
}

export function destroyBasemap(element) {
    if (element) styles.delete(element);
}
