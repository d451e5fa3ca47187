// The modal dialog shell's script (Shared/Dialog.razor.cs): moves focus into the card, keeps Tab
// inside it while it is open, and gives focus back to where it was once the card is deactivated.
const focusable = 'a[href], button:not([disabled]), input:not([disabled]), select:not([disabled]), textarea:not([disabled]), [tabindex]:not([tabindex="-1"])';
const active = new Map();

export function activate(card) {
    if (!card) return;
    const previous = document.activeElement;
    const onKeyDown = e => {
        if (e.key !== 'Tab') return;
        const items = [...card.querySelectorAll(focusable)];
        if (items.length === 0) { e.preventDefault(); card.focus(); return; }
        const first = items[0], last = items[items.length - 1];
        if (e.shiftKey && (document.activeElement === first || document.activeElement === card)) {
            e.preventDefault(); last.focus();
        } else if (!e.shiftKey && document.activeElement === last) {
            e.preventDefault(); first.focus();
        }
    };
    card.addEventListener('keydown', onKeyDown);
    active.set(card, { previous, onKeyDown });
    const autofocus = card.querySelector('[autofocus]');
    (autofocus ?? card).focus();
}

export function deactivate(card) {
    const entry = active.get(card);
    if (!entry) return;
    active.delete(card);
    card?.removeEventListener('keydown', entry.onKeyDown);
    if (entry.previous && document.contains(entry.previous)) entry.previous.focus();
}
