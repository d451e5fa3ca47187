// Toolbar menus (Replay, the simulator toolbar): a click outside every open menu, or Escape,
// asks the page to close its open menu through CloseToolbarMenu.
let target = null;

function onClick(e) {
    if (!target || e.target.closest?.('.settings-menu-wrap')) return;
    target.invokeMethodAsync('CloseToolbarMenu');
}

function onKeyDown(e) {
    if (target && e.key === 'Escape') target.invokeMethodAsync('CloseToolbarMenu');
}

export function init(dotNetRef) {
    dispose();
    target = dotNetRef;
    document.addEventListener('click', onClick);
    document.addEventListener('keydown', onKeyDown);
}

export function dispose() {
    target = null;
    document.removeEventListener('click', onClick);
    document.removeEventListener('keydown', onKeyDown);
}
