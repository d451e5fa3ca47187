// Stand-in: the product's peer-voice module runs the WebRTC voice mesh between players.
// Devices are not rebuilt here; init reports that no audio device is present, so the simulator
// keeps to the automated pipeline, and the other calls are accepted and do nothing.

export function init(dotNetRef, iceServers, myUserId) {
    throw new Error("No audio device is present (peer-voice.js stand-in).");
}

export function handleSignal(fromUserId, kind, payload) { }

export function call(userId) {
    throw new Error("No audio device is present (peer-voice.js stand-in).");
}

export function hangup(userId, notify) { }

export function hangupAll() { }

export function collectReport() {
    return { directLinks: 0, relayLinks: 0, relayBytesReceived: 0 };
}
