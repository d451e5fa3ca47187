// Reloads a landing page when only the address's fragment changes, so the page reads the new
// invite or join code on its fresh start (a hash-only change does not restart the page).

let joinFragmentWatched = false;
let fragmentChangeWatched = false;

/** On the play page: reload when a `#join=CODE` fragment arrives. */
export function reloadOnJoinFragment() {
    if (joinFragmentWatched) return;
    joinFragmentWatched = true;
    window.addEventListener("hashchange", () => {
        if (location.pathname === "/simulation" && location.hash.toLowerCase().startsWith("#join=")) {
            location.reload();
        }
    });
}

/** On the invite page: reload when a new invite token arrives in the fragment. */
export function reloadOnFragmentChange() {
    if (fragmentChangeWatched) return;
    fragmentChangeWatched = true;
    window.addEventListener("hashchange", () => {
        if (location.pathname === "/simulator/join-invite" && location.hash.length > 1) {
            location.reload();
        }
    });
}
