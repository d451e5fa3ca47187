// Filter popouts (Shared/FilterPopout, MultiSelect, SuggestInput, WaypointPicker): an open
// <details class="filter-popout-wrap"> closes on a click outside it, and an opened dropdown is
// scrolled into view.
let listening = false;

function closeOutside(e) {
    for (const wrap of document.querySelectorAll('details.filter-popout-wrap[open]')) {
        if (!wrap.contains(e.target)) wrap.removeAttribute('open');
    }
}

export function init() {
    if (listening) return;
    listening = true;
    document.addEventListener('click', closeOutside);
}

export function scrollDropdownIntoView(element) {
    element?.scrollIntoView({ block: 'nearest', inline: 'nearest' });
}
