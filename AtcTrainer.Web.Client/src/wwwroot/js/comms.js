// Stand-in: the product's comms module drives the microphone and speaker for coordination calls.
// Devices are not rebuilt here; this module accepts the simulator's calls and reports that no
// audio device is present.

const NO_DEVICE = "comms.js: no audio device is present (stand-in)";

export function init(dotNetRef, channelPttButton) {
    console.info(NO_DEVICE);
}

export function setVoiceEnabled(enabled) { }

export function setSelectedChannel(target) { }

export function setPeerRoute(route) { }

export function playChime() {
    console.info(NO_DEVICE);
}

export function playAudio(audio) {
    console.info(NO_DEVICE);
}

export function dispose() { }
