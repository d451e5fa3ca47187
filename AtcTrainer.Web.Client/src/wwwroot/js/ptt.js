// Stand-in: the product's push-to-talk module records the microphone while [SPACE] is held.
// Devices are not rebuilt here; this module accepts the simulator's calls and reports that no
// audio device is present.

const NO_DEVICE = "ptt.js: no audio device is present (stand-in)";

export function init(dotNetRef, pttButton) {
    console.info(NO_DEVICE);
}

export function playAudio(audio) {
    console.info(NO_DEVICE);
}

export function dispose() { }
