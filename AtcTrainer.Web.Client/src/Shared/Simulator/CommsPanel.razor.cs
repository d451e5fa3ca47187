/*
 * Builds the comms panel's render tree from SimulatorUiState.Comms on each render; the only state
 * kept here is the two captured button references. Three fixed slots are always drawn, and the
 * kind of each slot is chosen from its target. An empty slot becomes a placeholder. A target that
 * is not a direct line becomes a phone button, whose ringing or connected look comes from the
 * active call and the incoming list. A direct line becomes a selectable channel, which the bottom
 * push-to-talk button then coordinates over.
 */
using AtcTrainer.Web.Client.Shared;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace AtcTrainer.Web.Client.Shared.Simulator;

/// <summary>
/// The COMMS panel: the push-to-talk hint button, up to three phone or
/// direct-line buttons, and the coordinate-with-channel push-to-talk button.
/// All state lives in <see cref="SimulatorUiState"/>.
///
/// The two button references are owned here and surfaced read-only for
/// <c>Simulators.razor</c>.
/// </summary>
public class CommsPanel : ComponentBase
{
    private const string VoiceOffTitle = "Voice is switched off while our servers are busy. Use the numpad and the buttons instead.";

    /// <summary>
    /// Filled by AddElementReferenceCapture while rendering, so both stay default until the first
    /// render has run.
    /// </summary>
    private ElementReference pttButtonElement;
    private ElementReference channelPttButtonElement;

    // The simulator's one shared UI facade: the state carries every field
    // the comms template reads.
    [Parameter, EditorRequired] public SimulatorUiState State { get; set; } = null!;

    public ElementReference PttButton => pttButtonElement;
    public ElementReference ChannelPttButton => channelPttButtonElement;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        var comms = State.Comms;

        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "comms-panel");
        builder.AddMarkupContent(2, "<div class=\"panel-title\">\n        Comms\n    </div>\n    ");

        builder.OpenElement(3, "button");
        builder.AddAttribute(4, "type", "button");
        builder.AddAttribute(5, "class", "ptt-hint " + comms.PttHintClass);
        // Disabled whenever comms disallows PTT; the title switches to the voice-off text when
        // capacity has paused voice.
        builder.AddAttribute(6, "disabled", !comms.IsPttAllowed());
        builder.AddAttribute(7, "title", State.VoiceAvailable
            ? "Hold SPACE, or hold this button, to transmit to any aircraft under your control — say its callsign"
            : VoiceOffTitle);
        builder.AddElementReferenceCapture(8, value => pttButtonElement = value);
        if (State.PttState == PttState.Processing)
            builder.AddMarkupContent(9, "<span class=\"ptt-hint-spinner\" aria-hidden=\"true\"></span>");
        builder.AddContent(10, comms.PttHintText);
        builder.CloseElement();
        builder.AddMarkupContent(11, "\n    ");

        builder.OpenElement(12, "div");
        builder.AddAttribute(13, "class", "comms-buttons");
        // Three slots are drawn even with fewer targets, so the row keeps its layout; targets past
        // the third are not shown.
        for (var slot = 0; slot < 3; slot++)
        {
            var target = slot < comms.CommsTargets.Count ? comms.CommsTargets[slot] : null;
            if (target == null)
            {
                builder.AddMarkupContent(14, "<span class=\"comms-btn comms-placeholder\"></span>");
            }
            else if (!comms.IsDirectTarget(target))
            {
                var inCall = comms.ActivePhoneCall == target;
                // Traced: during an outgoing call not yet connected, inCall and ringing are true
                // and the button shows "Calling…". Once PhoneCallConnected flips, ringing is false
                // and connected is true. Any other target rings only if it is in
                // IncomingCallTargets.
                var ringing = inCall ? !comms.PhoneCallConnected : comms.IncomingCallTargets.Contains(target);
                var connected = inCall && comms.PhoneCallConnected;

                builder.OpenElement(15, "button");
                builder.AddAttribute(16, "type", "button");
                builder.AddAttribute(17, "class", "comms-btn comms-phone " + (ringing ? "ringing" : "") + " " + (connected ? "connected" : ""));
                builder.AddAttribute(18, "onclick",
                    EventCallback.Factory.Create<MouseEventArgs>(this, () => comms.TogglePhoneCallAsync(target)));
                builder.AddContent(19, target);
                if (ringing)
                {
                    builder.OpenElement(20, "span");
                    builder.AddAttribute(21, "class", "comms-substatus");
                    builder.AddContent(22, inCall ? "Calling…" : "Incoming — click to answer");
                    builder.CloseElement();
                }
                else if (inCall)
                {
                    builder.OpenElement(23, "span");
                    builder.AddAttribute(24, "class", "comms-substatus");
                    builder.AddContent(25, comms.IsLive(target) ? "LIVE · " : "");
                    builder.AddContent(26, "[L-SHIFT] / hold below to speak");
                    builder.CloseElement();
                }
                builder.CloseElement();
            }
            else
            {
                builder.OpenElement(27, "button");
                builder.AddAttribute(28, "type", "button");
                // Highlighted when this line is the selected coordination channel that the bottom
                // button transmits to.
                builder.AddAttribute(29, "class", "comms-btn comms-direct " + (comms.SelectedChannel == target ? "selected" : ""));
                builder.AddAttribute(30, "onclick",
                    EventCallback.Factory.Create<MouseEventArgs>(this, () => comms.SelectDirectLineAsync(target)));
                builder.AddContent(31, target);
                if (comms.IsLive(target))
                    builder.AddMarkupContent(32, "<span class=\"comms-substatus\" title=\"A person holds this seat: your voice goes to them directly\">LIVE</span>");
                builder.CloseElement();
            }
        }
        builder.CloseElement();
        builder.AddMarkupContent(33, "\n    ");

        // A peer route keeps voice usable even while capacity has paused server voice.
        var voiceUsable = State.VoiceAvailable || comms.IsPeerRoute;
        builder.OpenElement(34, "button");
        builder.AddAttribute(35, "type", "button");
        builder.AddAttribute(36, "class", "ptt-hint channel-ptt-btn");
        // With no channel selected, the button is disabled and its label ends in an ellipsis.
        builder.AddAttribute(37, "disabled", comms.SelectedChannel == null || !voiceUsable);
        // A null title is left off the element, so the tooltip appears only while voice is off.
        builder.AddAttribute(38, "title", voiceUsable ? null : VoiceOffTitle);
        builder.AddElementReferenceCapture(39, value => channelPttButtonElement = value);
        builder.AddContent(40, voiceUsable
            ? "[L-Shift] / HOLD - Coordinate with " + (comms.SelectedChannel ?? "…")
            : "Voice off - use the buttons");
        builder.CloseElement();

        builder.CloseElement();
    }
}
