/*
 * Builds the People dialog by hand with RenderTreeBuilder and turns its buttons into calls on
 * State.Session, the active simulation and the collaborators API. A nullable confirm field
 * switches the whole render between the main dialog and a ConfirmDialog. Ask fills the question
 * and resets its follow-ups, CancelConfirm backs out, and ConfirmAsync runs the chosen action,
 * then any block or report, and clears the question. OnInitialized subscribes to Sim.Changed and
 * starts a one-second timer so countdowns and expiring invites redraw, and Dispose undoes both and
 * cancels the token that pending collaborator calls use. Recent collaborators load once after the
 * first render, and only when the viewer may invite.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Json;
using System.Threading;
using System.Threading.Tasks;
using AtcTrainer.Contracts.Enums;
using AtcTrainer.Contracts.Me;
using AtcTrainer.Contracts.Simulation;
using AtcTrainer.Web.Client.Services;
using AtcTrainer.Web.Client.Services.Api;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;

namespace AtcTrainer.Web.Client.Shared.Simulator;

/// <summary>
/// Collects everything about who may join a session: the policy and the audience on
/// top, then the join code, single-use invite links, recent collaborators, join
/// requests and the people in the session.
///
/// Single-use invite links work even when the session is Locked or asks for approval,
/// because handing somebody an invite is the host's decision; a block and the audience
/// still apply. Optionally an invite can be bound to one person, and the dialog offers
/// the people the host played with before.
/// </summary>
public class PeopleDialog : ComponentBase, IDisposable
{

    /// <summary>What the question is about.</summary>
    private enum Confirm
    {
        /// <summary>
        /// Rotates the reusable join code. It needs no person, and it is the only question that
        /// ConfirmDialog does not style as destructive.
        /// </summary>
        NewCode,
        Remove,
        RemoveAndBlock,
        DenyAndBlock,
        RevokeAllInvites,
    }
    /// <summary>
    /// Null while the main People dialog shows. Any value replaces the whole dialog with the
    /// confirmation for that question.
    /// </summary>
    private Confirm? confirm;
    /// <summary>
    /// Follow-up choices. ConfirmAsync reads them only for RemoveAndBlock and DenyAndBlock, and Ask
    /// resets all three so each question starts unchecked and with an empty reason.
    /// </summary>
    private bool blockPermanently;
    private bool reportPerson;
    private string reportReason = "";
    /// <summary>
    /// The person the question is about. It stays Guid.Empty for NewCode and RevokeAllInvites,
    /// because Ask is called for them without a person.
    /// </summary>
    private Guid confirmUser;
    /// <summary>
    /// Display name used in the question's title and message and in the success toasts after a
    /// block or report.
    /// </summary>
    private string confirmName = "";
    /// <summary>
    /// Passed to ConfirmDialog as Busy while ConfirmAsync awaits its session calls.
    /// </summary>
    private bool busy;
    /// <summary>
    /// One-second timer from the simulation's clock. It is created in OnInitialized and disposed in
    /// Dispose.
    /// </summary>
    private System.Threading.ITimer? ticker;

    // Invites.
    private int inviteMinutes = 15;
    /// <summary>
    /// True while CreateInviteAsync awaits. It disables the create button and every collaborator
    /// Invite button, so a second request can't start meanwhile.
    /// </summary>
    private bool creatingInvite;
    /// <summary>
    /// Full link of the last invite created in this dialog. It is held only in this field, and a
    /// successful Revoke all sets it back to null.
    /// </summary>
    private string? createdLink;
    /// <summary>
    /// Name of the collaborator the last invite is bound to. It is null for an invite anyone may
    /// use, and it picks the label above the link.
    /// </summary>
    private string? createdFor;
    /// <summary>
    /// Result text of the last copy attempt. It is shown in a polite live region and reset when a
    /// new invite is created.
    /// </summary>
    private string createdCopyStatus = "";

    // Recent collaborators. Loaded when the dialog opens, only by whoever may invite.
    private List<CollaboratorDto>? collaborators;
    /// <summary>
    /// Set only when loading fails. The render checks it before the list, so a failed load shows
    /// this text instead of Loading….
    /// </summary>
    private string? collaboratorsError;
    /// <summary>
    /// UserId of the collaborator whose Always admit choice is being saved. It disables only that
    /// row's checkbox, so other rows stay usable.
    /// </summary>
    private Guid? savingAutoAdmit;
    /// <summary>
    /// Cancelled in Dispose, so collaborator requests still running stop and their handlers return
    /// without touching the component.
    /// </summary>
    private readonly CancellationTokenSource cts = new();

    /// <summary>
    /// Shared simulator UI state. It supplies the session commands, the viewer's id and moderation
    /// right, the command error and the flag that keeps this dialog open.
    /// </summary>
    [Parameter, EditorRequired] public SimulatorUiState State { get; set; } = null!;
    [Inject] private IToastService Toasts { get; set; } = null!;
    [Inject] private NavigationManager Nav { get; set; } = null!;
    [Inject] private IJSRuntime JS { get; set; } = null!;
    [Inject] private ICollaboratorsApi CollaboratorsClient { get; set; } = null!;

    /// <summary>
    /// Shorthand for the active simulation. It is read for access data, pending requests, the join
    /// code, the clock and the rule locks.
    /// </summary>
    private ActiveSimulationService Sim => State.Sim;

    /// <summary>Whether the join code is hidden on screen.</summary>
    private bool Masked => !Sim.View.AlwaysShowJoinCode;

    /// <summary>
    /// One radio in the Admission group: the policy it sets, the bold label and the hint beside it.
    /// </summary>
    private sealed record PolicyOption(JoinPolicy Policy, string Label, string Hint);

    /// <summary>
    /// Rendered in this order. The checked radio is the one equal to Policy, which falls back to
    /// Open when no access data exists.
    /// </summary>
    private static readonly PolicyOption[] PolicyOptions =
    [
        new(JoinPolicy.Open, "Open", "Anyone with the code can join."),
        new(JoinPolicy.Ask, "Ask to join", "Newcomers wait until you admit them."),
        new(JoinPolicy.Locked, "Locked", "Nobody new can join. People who drop out can still come back."),
    ];

    /// <summary>
    /// Audience radios in display order. Their labels and hints come from AudienceText.Option and
    /// AudienceText.Hint.
    /// </summary>
    private static readonly JoinAudience[] AudienceOptions =
    [
        JoinAudience.Anyone,
        JoinAudience.Organization,
        JoinAudience.Class,
    ];

    /// <summary>The reusable join code and its link.</summary>
    private RenderFragment ReusableSection => builder =>
    {
        // Sequence numbers restart at 0 because this fragment is added with AddContent and so
        // renders in its own region. They only need to stay fixed per source position.
        builder.OpenElement(0, "section");
        builder.AddAttribute(1, "class", "people-section");
        builder.AddAttribute(2, "aria-labelledby", "people-invite-title");
        builder.OpenElement(3, "h3");
        builder.AddAttribute(4, "class", "people-section-title");
        builder.AddAttribute(5, "id", "people-invite-title");
        // When the code is hidden and the viewer may invite, this section sits below the
        // single-use section. The heading then names the reusable code so the two read apart.
        builder.AddContent(6, Masked && CanInvite ? "Reusable code and link" : "Invite");
        builder.CloseElement();
        // Inviters are pointed to single-use links and to New code. Viewers who can't invite are
        // only told the code is hidden and can still be copied.
        if (Masked && CanInvite)
        {
            builder.AddMarkupContent(7, "<p class=\"field-hint\" data-testid=\"reusable-hint\">A reusable code shown on a stream can be used by anyone watching. Prefer a single-use invite link, and press New code afterwards if the code was seen.</p>");
        }
        else if (Masked)
        {
            builder.AddMarkupContent(8, "<p class=\"field-hint\" data-testid=\"reusable-hint\">The code is hidden on screen. Copy it or the link without showing it.</p>");
        }
        builder.OpenElement(9, "div");
        builder.AddAttribute(10, "class", "people-invite");
        // JoinCodeDisplay receives the whole simulation rather than the code string.
        builder.OpenComponent<JoinCodeDisplay>(11);
        builder.AddComponentParameter(12, "Sim", Sim);
        builder.AddComponentParameter(13, "TestId", "people-code");
        builder.CloseComponent();
        // The plain link box is rendered only while the code is shown on screen, because the link
        // is built from the join code.
        if (!Masked)
        {
            builder.OpenElement(14, "input");
            builder.AddAttribute(15, "class", "input people-invite-link");
            builder.AddAttribute(16, "type", "text");
            builder.AddAttribute(17, "readonly");
            builder.AddAttribute(18, "value", InviteLink);
            builder.AddAttribute(19, "aria-label", "Invite link");
            builder.AddAttribute(20, "data-testid", "invite-link");
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.OpenElement(21, "div");
        builder.AddAttribute(22, "class", "people-invite-actions");
        builder.OpenElement(23, "button");
        builder.AddAttribute(24, "type", "button");
        builder.AddAttribute(25, "class", "btn btn-sm");
        builder.AddAttribute(26, "data-testid", "new-code");
        // New code only opens the confirmation. RotateJoinCodeAsync runs later, from ConfirmAsync.
        builder.AddAttribute(27, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Ask(Confirm.NewCode)));
        builder.AddContent(28, "New code");
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
    };

    /// <summary>Single-use invites, which also work when the session is Locked.</summary>
    private RenderFragment SingleUseSection => builder =>
    {
        // Placed first or second in the body depending on Masked and CanInvite, and rendered only
        // for viewers who may invite.
        builder.OpenElement(0, "section");
        builder.AddAttribute(1, "class", "people-section");
        builder.AddAttribute(2, "aria-labelledby", "people-invitelink-title");
        builder.AddMarkupContent(3, "<h3 class=\"people-section-title\" id=\"people-invitelink-title\">Invite link (single use)</h3>");
        builder.AddMarkupContent(4, "<p class=\"field-hint\">One person can use it once, and it stops working after the time you choose. It works even when the session is Locked or asks to admit people, but never past a block or the audience.</p>");
        builder.OpenElement(5, "div");
        builder.AddAttribute(6, "class", "people-invite-create");
        builder.OpenElement(7, "div");
        builder.AddAttribute(8, "class", "people-invite-lifetime");
        builder.AddMarkupContent(9, "<label for=\"invite-lifetime\">Valid for</label>");
        builder.OpenElement(10, "select");
        builder.AddAttribute(11, "id", "invite-lifetime");
        builder.AddAttribute(12, "class", "input");
        builder.AddAttribute(13, "data-testid", "invite-lifetime");
        // Two-way binding written out by hand. The select shows inviteMinutes, CreateBinder parses
        // the chosen option back to int, and SetUpdatesAttributeName tells the renderer the
        // browser changes value itself.
        builder.AddAttribute(14, "value", BindConverter.FormatValue(inviteMinutes));
        builder.AddAttribute(15, "onchange", EventCallback.Factory.CreateBinder(this, (int value) => inviteMinutes = value, inviteMinutes));
        builder.SetUpdatesAttributeName("value");
        // The choices come from SessionInviteRules.AllowedLifetimeMinutes. Each option reuses the
        // same sequence numbers, as loops in a render tree must.
        foreach (var minutes in SessionInviteRules.AllowedLifetimeMinutes)
        {
            builder.OpenElement(16, "option");
            builder.AddAttribute(17, "value", minutes);
            builder.AddContent(18, minutes);
            builder.AddContent(19, " minutes");
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.CloseElement();
        builder.OpenElement(20, "button");
        builder.AddAttribute(21, "type", "button");
        builder.AddAttribute(22, "class", "btn btn-sm btn-primary");
        builder.AddAttribute(23, "data-testid", "create-invite");
        builder.AddAttribute(24, "disabled", creatingInvite);
        // Called with no collaborator, so the invite is not bound to anyone and the label reads
        // Your new invite link.
        builder.AddAttribute(25, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => CreateInviteAsync()));
        builder.AddContent(26, "Create invite link");
        builder.CloseElement();
        builder.CloseElement();
        // Shown only after a successful create. The open invite list below shows who an invite is
        // for and its time left, not the link.
        if (createdLink is not null)
        {
            builder.OpenElement(27, "div");
            builder.AddAttribute(28, "class", "people-created");
            builder.AddAttribute(29, "data-testid", "created-invite");
            builder.OpenElement(30, "label");
            builder.AddAttribute(31, "for", "created-invite-link");
            builder.AddContent(32, createdFor is null
                ? "Your new invite link"
                : "Invite link for " + createdFor);
            builder.CloseElement();
            builder.OpenElement(33, "div");
            builder.AddAttribute(34, "class", "people-invite");
            builder.OpenElement(35, "input");
            builder.AddAttribute(36, "id", "created-invite-link");
            builder.AddAttribute(37, "class", "input people-invite-link");
            builder.AddAttribute(38, "type", "text");
            builder.AddAttribute(39, "readonly");
            builder.AddAttribute(40, "value", createdLink);
            builder.AddAttribute(41, "data-testid", "created-invite-link");
            builder.CloseElement();
            builder.OpenElement(42, "button");
            builder.AddAttribute(43, "type", "button");
            builder.AddAttribute(44, "class", "btn btn-sm");
            builder.AddAttribute(45, "data-testid", "copy-created-invite");
            builder.AddAttribute(46, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CopyCreatedAsync));
            builder.AddContent(47, "Copy");
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(48, "<p class=\"field-hint\">This link is shown only now. Copy it before you close this window.</p>");
            // A polite live region, so screen readers announce whether the copy worked.
            builder.OpenElement(49, "span");
            builder.AddAttribute(50, "class", "people-status");
            builder.AddAttribute(51, "role", "status");
            builder.AddAttribute(52, "aria-live", "polite");
            builder.AddAttribute(53, "data-testid", "created-copy-status");
            builder.AddContent(54, createdCopyStatus);
            builder.CloseElement();
            builder.CloseElement();
        }
        // OpenInvites is rebuilt on every read and filtered against the current time. With the
        // one-second ticker, an invite leaves this list on the first tick after it expires.
        if (OpenInvites.Count == 0)
        {
            builder.AddMarkupContent(55, "<p class=\"field-hint\" data-testid=\"no-invites\">No open invite links.</p>");
        }
        else
        {
            builder.OpenElement(56, "ul");
            builder.AddAttribute(57, "class", "people-requests");
            builder.AddAttribute(58, "data-testid", "invite-list");
            foreach (var invite in OpenInvites)
            {
                builder.OpenElement(59, "li");
                builder.AddAttribute(60, "class", "people-request");
                builder.AddAttribute(61, "data-testid", "invite-row");
                // Keyed by InviteId so Blazor keeps rows matched when invites expire or are
                // revoked and the list shifts.
                builder.SetKey(invite.InviteId);
                builder.OpenElement(62, "div");
                builder.AddAttribute(63, "class", "people-request-who");
                builder.OpenElement(64, "strong");
                builder.AddContent(65, invite.BoundUserName is not null
                    ? "For " + invite.BoundUserName
                    : "Anyone with the link");
                builder.CloseElement();
                builder.OpenElement(66, "span");
                builder.AddAttribute(67, "class", "field-hint");
                builder.AddContent(68, "expires in ");
                // Countdown in minutes and seconds, recomputed on each one-second tick.
                builder.AddContent(69, RemainingInvite(invite));
                builder.CloseElement();
                builder.CloseElement();
                builder.OpenElement(70, "div");
                builder.AddAttribute(71, "class", "people-request-actions");
                builder.OpenElement(72, "button");
                builder.AddAttribute(73, "type", "button");
                builder.AddAttribute(74, "class", "btn btn-sm");
                builder.AddAttribute(75, "data-testid", "revoke-invite");
                builder.AddAttribute(76, "aria-label", "Revoke the invite link " + (invite.BoundUserName is not null
                    ? "for " + invite.BoundUserName : "for anyone"));
                // Revoking a single invite happens at once, with no confirmation. Only Revoke all
                // asks first.
                builder.AddAttribute(77, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => RevokeInviteAsync(invite.InviteId)));
                builder.AddContent(78, "Revoke");
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.OpenElement(79, "div");
            builder.AddAttribute(80, "class", "people-invite-actions");
            builder.OpenElement(81, "button");
            builder.AddAttribute(82, "type", "button");
            builder.AddAttribute(83, "class", "btn btn-sm btn-danger");
            builder.AddAttribute(84, "data-testid", "revoke-all-invites");
            builder.AddAttribute(85, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Ask(Confirm.RevokeAllInvites)));
            builder.AddContent(86, "Revoke all");
            builder.CloseElement();
            builder.CloseElement();
        }
        builder.CloseElement();
    };

    private JoinAudience Audience => Sim.Audience;
    /// <summary>
    /// The same flag disables the Audience radios and hides the Always admit controls for
    /// collaborators.
    /// </summary>
    private bool AudienceLocked => Sim.ConfigLocked;

    /// <summary>Whether the open question blocks a person, so the follow-ups apply.</summary>
    private bool OffersFollowUps => confirm is Confirm.RemoveAndBlock or Confirm.DenyAndBlock;

    /// <summary>
    /// Counts the reason after trimming, so surrounding whitespace doesn't count. For example, 498
    /// letters plus 4 trailing spaces give 498.
    /// </summary>
    private int ReasonLength => reportReason.Trim().Length;
    /// <summary>
    /// Only matters while Report is ticked. Text left in the box with Report unticked neither
    /// blocks confirming nor gets sent.
    /// </summary>
    private bool ReasonTooLong => reportPerson && ReasonLength > 500;

    /// <summary>
    /// Renders exactly one of two dialogs: the People dialog while confirm is null, and the
    /// ConfirmDialog otherwise.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        if (confirm is null)
        {
            builder.OpenComponent<Dialog>(0);
            builder.AddComponentParameter(1, "Title", "People");
            builder.AddComponentParameter(2, "OnClose", EventCallback.Factory.Create(this, Close));
            // Body content as a nested fragment. Its sequence numbers run in their own range from
            // 0, independent of the outer builder.
            builder.AddComponentParameter(3, "ChildContent", (RenderFragment)(body =>
            {
                body.OpenElement(0, "section");
                body.AddAttribute(1, "class", "people-section");
                body.AddAttribute(2, "aria-labelledby", "people-policy-title");
                body.AddMarkupContent(3, "<h3 class=\"people-section-title\" id=\"people-policy-title\">Who can join</h3>");
                body.OpenElement(4, "fieldset");
                body.AddAttribute(5, "class", "people-policy");
                body.AddMarkupContent(6, "<legend class=\"people-subtitle\">Admission</legend>");
                foreach (var option in PolicyOptions)
                {
                    body.OpenElement(7, "label");
                    body.AddAttribute(8, "class", "people-policy-option");
                    body.OpenElement(9, "input");
                    body.AddAttribute(10, "type", "radio");
                    body.AddAttribute(11, "name", "join-policy");
                    body.AddAttribute(12, "value", option.Policy);
                    body.AddAttribute(13, "checked", Policy == option.Policy);
                    // Picking a radio calls the session straight away. The checked state is
                    // derived from Policy on every render rather than stored here, so it shows
                    // whatever the simulation reports.
                    body.AddAttribute(14, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, () => State.Session.SetJoinPolicyAsync(option.Policy)));
                    body.CloseElement();
                    body.OpenElement(15, "span");
                    body.AddAttribute(16, "class", "people-policy-text");
                    body.OpenElement(17, "strong");
                    body.AddContent(18, option.Label);
                    body.CloseElement();
                    body.AddContent(19, " ");
                    body.OpenElement(20, "span");
                    body.AddAttribute(21, "class", "field-hint");
                    body.AddContent(22, option.Hint);
                    body.CloseElement();
                    body.CloseElement();
                    body.CloseElement();
                }
                body.CloseElement();

                body.OpenElement(23, "fieldset");
                body.AddAttribute(24, "class", "people-policy people-audience");
                body.AddAttribute(25, "data-testid", "audience-group");
                // A disabled fieldset disables every radio inside it, so a locked audience can't
                // be changed from here.
                body.AddAttribute(26, "disabled", AudienceLocked);
                body.AddMarkupContent(27, "<legend class=\"people-subtitle\">Audience</legend>");
                foreach (var audience in AudienceOptions)
                {
                    body.OpenElement(28, "label");
                    body.AddAttribute(29, "class", "people-policy-option");
                    body.OpenElement(30, "input");
                    body.AddAttribute(31, "type", "radio");
                    body.AddAttribute(32, "name", "join-audience");
                    body.AddAttribute(33, "value", audience);
                    // The test id is the enum name in lower case, for example
                    // audience-organization.
                    body.AddAttribute(34, "data-testid", "audience-" + audience.ToString().ToLowerInvariant());
                    body.AddAttribute(35, "checked", Audience == audience);
                    // Like the policy radios, this calls the session immediately. Checked comes
                    // from Sim.Audience on the next render.
                    body.AddAttribute(36, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, () => State.Session.SetAudienceAsync(audience)));
                    body.CloseElement();
                    body.OpenElement(37, "span");
                    body.AddAttribute(38, "class", "people-policy-text");
                    body.OpenElement(39, "strong");
                    body.AddContent(40, AtcTrainer.Web.Client.Services.AudienceText.Option(audience));
                    body.CloseElement();
                    body.AddContent(41, " ");
                    body.OpenElement(42, "span");
                    body.AddAttribute(43, "class", "field-hint");
                    body.AddContent(44, AtcTrainer.Web.Client.Services.AudienceText.Hint(audience));
                    body.CloseElement();
                    body.CloseElement();
                    body.CloseElement();
                }
                // The explanation appears only when the group is disabled.
                if (AudienceLocked)
                {
                    body.OpenElement(45, "p");
                    body.AddAttribute(46, "class", "field-hint");
                    body.AddAttribute(47, "data-testid", "audience-locked-reason");
                    body.AddContent(48, "Limited to this assignment's class");
                    body.CloseElement();
                }
                body.CloseElement();
                body.CloseElement();

                // Two layouts. With the code masked and inviting allowed, both sections appear
                // with single use on top. Otherwise the reusable section leads, and single use
                // follows only for viewers who may invite.
                if (Masked && CanInvite)
                {
                    // Single use is the safer way out, so it comes first.
                    body.AddContent(49, SingleUseSection);
                    body.AddContent(50, ReusableSection);
                }
                else
                {
                    body.AddContent(51, ReusableSection);
                    if (CanInvite)
                    {
                        body.AddContent(52, SingleUseSection);
                    }
                }

                // Shown only to inviters, matching the condition under which OnAfterRenderAsync
                // loads the list.
                if (CanInvite)
                {
                    body.OpenElement(53, "section");
                    body.AddAttribute(54, "class", "people-section");
                    body.AddAttribute(55, "aria-labelledby", "people-collab-title");
                    body.AddMarkupContent(56, "<h3 class=\"people-section-title\" id=\"people-collab-title\">Recent collaborators</h3>");
                    // The error is checked before the null test. After a failed load collaborators
                    // is still null, so without this order the section would show Loading… for
                    // good.
                    if (collaboratorsError is not null)
                    {
                        body.OpenElement(57, "p");
                        body.AddAttribute(58, "class", "field-hint");
                        body.AddAttribute(59, "data-testid", "collaborators-error");
                        body.AddContent(60, collaboratorsError);
                        body.CloseElement();
                    }
                    else if (collaborators is null)
                    {
                        body.AddMarkupContent(61, "<p class=\"field-hint\" role=\"status\">Loading…</p>");
                    }
                    else if (collaborators.Count == 0)
                    {
                        body.AddMarkupContent(62, "<p class=\"field-hint\" data-testid=\"no-collaborators\">People you play private sessions with show up here. Only you can see this list.</p>");
                    }
                    else
                    {
                        body.OpenElement(63, "ul");
                        body.AddAttribute(64, "class", "people-requests");
                        body.AddAttribute(65, "data-testid", "collaborator-list");
                        foreach (var collaborator in collaborators)
                        {
                            body.OpenElement(66, "li");
                            body.AddAttribute(67, "class", "people-request");
                            body.AddAttribute(68, "data-testid", "collaborator-row");
                            body.SetKey(collaborator.UserId);
                            body.OpenElement(69, "div");
                            body.AddAttribute(70, "class", "people-request-who");
                            body.OpenElement(71, "strong");
                            body.AddContent(72, collaborator.DisplayName);
                            body.CloseElement();
                            body.OpenElement(73, "span");
                            body.AddAttribute(74, "class", "field-hint");
                            body.AddContent(75, collaborator.SessionCount == 1
                                ? "1 session"
                                : collaborator.SessionCount + " sessions");
                            body.AddContent(76, ", last ");
                            // Converted to local time and formatted as day, abbreviated month and
                            // four-digit year.
                            body.AddContent(77, collaborator.LastSessionAt.ToLocalTime().ToString("d MMM yyyy"));
                            body.CloseElement();
                            body.CloseElement();
                            body.OpenElement(78, "div");
                            body.AddAttribute(79, "class", "people-request-actions");
                            body.OpenElement(80, "button");
                            body.AddAttribute(81, "type", "button");
                            body.AddAttribute(82, "class", "btn btn-sm");
                            body.AddAttribute(83, "data-testid", "invite-collaborator");
                            // Disabled while any invite is being created, and for a collaborator
                            // who already has an open invite bound to them. The label then reads
                            // Invited.
                            body.AddAttribute(84, "disabled", creatingInvite || HasOpenInviteFor(collaborator.UserId));
                            body.AddAttribute(85, "aria-label", "Create an invite link for " + collaborator.DisplayName);
                            // Creates an invite bound to this collaborator, with the lifetime
                            // currently chosen in the select above.
                            body.AddAttribute(86, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => CreateInviteAsync(collaborator)));
                            body.AddContent(87, HasOpenInviteFor(collaborator.UserId) ? "Invited" : "Invite");
                            body.CloseElement();
                            // Always admit is offered only while the configuration is not locked.
                            if (!Sim.ConfigLocked)
                            {
                                body.OpenElement(88, "label");
                                body.AddAttribute(89, "class", "people-followup-option people-autoadmit");
                                body.OpenElement(90, "input");
                                body.AddAttribute(91, "type", "checkbox");
                                body.AddAttribute(92, "data-testid", "auto-admit");
                                body.AddAttribute(93, "checked", collaborator.AutoAdmit);
                                body.AddAttribute(94, "disabled", savingAutoAdmit == collaborator.UserId);
                                body.AddAttribute(95, "aria-label", "Always admit " + collaborator.DisplayName);
                                // e.Value is true maps the checkbox's boolean value, and any value
                                // that isn't true counts as false.
                                body.AddAttribute(96, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, (ChangeEventArgs e) => SetAutoAdmitAsync(collaborator, e.Value is true)));
                                body.CloseElement();
                                body.AddMarkupContent(97, "<span>Always admit</span>");
                                body.CloseElement();
                            }
                            body.CloseElement();
                            body.CloseElement();
                        }
                        body.CloseElement();
                        if (!Sim.ConfigLocked)
                        {
                            body.AddMarkupContent(98, "<p class=\"field-hint\" data-testid=\"auto-admit-note\">Always admit skips the waiting list under Ask to join. It never overrides Locked, a block or the audience.</p>");
                        }
                    }
                    body.CloseElement();
                }

                body.OpenElement(99, "section");
                body.AddAttribute(100, "class", "people-section");
                body.AddAttribute(101, "aria-labelledby", "people-requests-title");
                body.OpenElement(102, "h3");
                body.AddAttribute(103, "class", "people-section-title");
                body.AddAttribute(104, "id", "people-requests-title");
                body.AddContent(105, "Join requests ");
                // The count appears in brackets only when someone is waiting. With 3 requests the
                // heading reads Join requests (3).
                body.AddContent(106, Requests.Count > 0 ? $"({Requests.Count})" : "");
                body.CloseElement();
                if (Requests.Count == 0)
                {
                    body.OpenElement(107, "p");
                    body.AddAttribute(108, "class", "field-hint");
                    body.AddAttribute(109, "data-testid", "no-requests");
                    // With no requests, the text depends on the policy, because requests only
                    // arrive under Ask to join.
                    body.AddContent(110, Policy == JoinPolicy.Ask
                        ? "Nobody is waiting to join."
                        : "Requests appear here when the policy is Ask to join.");
                    body.CloseElement();
                }
                else
                {
                    body.OpenElement(111, "ul");
                    body.AddAttribute(112, "class", "people-requests");
                    foreach (var request in Requests)
                    {
                        body.OpenElement(113, "li");
                        body.AddAttribute(114, "class", "people-request");
                        body.AddAttribute(115, "data-testid", "join-request");
                        body.SetKey(request.UserId);
                        body.OpenElement(116, "div");
                        body.AddAttribute(117, "class", "people-request-who");
                        body.OpenElement(118, "strong");
                        body.AddContent(119, request.DisplayName);
                        body.CloseElement();
                        body.OpenElement(120, "span");
                        body.AddAttribute(121, "class", "field-hint");
                        body.AddContent(122, "expires in ");
                        body.AddContent(123, Remaining(request));
                        body.CloseElement();
                        body.CloseElement();
                        body.OpenElement(124, "div");
                        body.AddAttribute(125, "class", "people-request-actions");
                        body.OpenElement(126, "button");
                        body.AddAttribute(127, "type", "button");
                        body.AddAttribute(128, "class", "btn btn-sm btn-primary");
                        body.AddAttribute(129, "data-testid", "admit");
                        // Admit and Deny act immediately. The final false means no block. Deny and
                        // block goes through the confirmation, and ConfirmAsync passes true there.
                        body.AddAttribute(130, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => State.Session.ResolveJoinRequestAsync(request.UserId, true, false)));
                        body.AddContent(131, "Admit");
                        body.CloseElement();
                        body.OpenElement(132, "button");
                        body.AddAttribute(133, "type", "button");
                        body.AddAttribute(134, "class", "btn btn-sm");
                        body.AddAttribute(135, "data-testid", "deny");
                        body.AddAttribute(136, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => State.Session.ResolveJoinRequestAsync(request.UserId, false, false)));
                        body.AddContent(137, "Deny");
                        body.CloseElement();
                        body.OpenElement(138, "button");
                        body.AddAttribute(139, "type", "button");
                        body.AddAttribute(140, "class", "btn btn-sm btn-danger");
                        body.AddAttribute(141, "data-testid", "deny-block");
                        body.AddAttribute(142, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Ask(Confirm.DenyAndBlock, request.UserId, request.DisplayName)));
                        body.AddContent(143, "Deny and block");
                        body.CloseElement();
                        body.CloseElement();
                        body.CloseElement();
                    }
                    body.CloseElement();
                }
                body.CloseElement();

                body.OpenElement(144, "section");
                body.AddAttribute(145, "class", "people-section");
                body.AddAttribute(146, "aria-labelledby", "people-list-title");
                body.AddMarkupContent(147, "<h3 class=\"people-section-title\" id=\"people-list-title\">In this session</h3>");
                // The participant table comes from the shared DataTable. Columns and row actions
                // are fragments built below.
                body.OpenComponent<DataTable<ParticipantDto>>(148);
                body.AddComponentParameter(149, "Items", Participants);
                body.AddComponentParameter(150, "Caption", "People in this session");
                body.AddComponentParameter(151, "ShowCount", false);
                body.AddComponentParameter(152, "StickyHeader", false);
                // Rows are keyed by user id so the table keeps rows matched as people join and
                // leave.
                body.AddComponentParameter(153, "RowKey", (Func<ParticipantDto, object>)(p => p.UserId));
                body.AddComponentParameter(154, "EmptyTitle", "Nobody else yet");
                body.AddComponentParameter(155, "EmptyBody", "People who join with the code show up here.");
                body.AddComponentParameter(156, "Columns", (RenderFragment)(columns =>
                {
                    columns.OpenComponent<DataColumn<ParticipantDto>>(0);
                    columns.AddComponentParameter(1, "Title", "Name");
                    columns.AddComponentParameter(2, "Sortable", (bool?)false);
                    columns.AddComponentParameter(3, "Cell", (RenderFragment<ParticipantDto>)(p => cell =>
                    {
                        cell.OpenElement(0, "span");
                        cell.AddAttribute(1, "class", "people-name");
                        cell.AddContent(2, p.DisplayName);
                        cell.CloseElement();
                        // When MyUserId is null, no row gets the You chip.
                        if (p.UserId == State.MyUserId)
                        {
                            cell.OpenComponent<StatusChip>(3);
                            cell.AddComponentParameter(4, "Kind", "neutral");
                            cell.AddComponentParameter(5, "ChildContent", (RenderFragment)(chip => chip.AddContent(0, "You")));
                            cell.CloseComponent();
                        }
                        if (p.IsHost)
                        {
                            cell.OpenComponent<StatusChip>(6);
                            cell.AddComponentParameter(7, "Kind", "info");
                            cell.AddComponentParameter(8, "ChildContent", (RenderFragment)(chip => chip.AddContent(0, "Host")));
                            cell.CloseComponent();
                        }
                        if (p.IsSupervisor)
                        {
                            cell.OpenComponent<StatusChip>(9);
                            cell.AddComponentParameter(10, "Kind", "purple");
                            cell.AddComponentParameter(11, "ChildContent", (RenderFragment)(chip => chip.AddContent(0, "Supervisor")));
                            cell.CloseComponent();
                        }
                    }));
                    columns.CloseComponent();
                    columns.OpenComponent<DataColumn<ParticipantDto>>(4);
                    columns.AddComponentParameter(5, "Title", "Seats");
                    columns.AddComponentParameter(6, "Sortable", (bool?)false);
                    columns.AddComponentParameter(7, "Cell", (RenderFragment<ParticipantDto>)(p => cell =>
                    {
                        // An empty seat list reads Spectating. Otherwise the seats are joined with
                        // commas, for example two seats become one comma-separated line.
                        cell.AddContent(0, p.Seats.Count == 0 ? "Spectating" : string.Join(", ", p.Seats));
                    }));
                    columns.CloseComponent();
                }));
                body.AddComponentParameter(157, "RowActions", (RenderFragment<ParticipantDto>)(p => actions =>
                {
                    // CanRemove hides every action for the host, for supervisors and for the
                    // viewer's own row. When MyUserId is null, only the host and supervisors are
                    // excluded.
                    if (CanRemove(p))
                    {
                        actions.OpenElement(0, "div");
                        actions.AddAttribute(1, "class", "people-row-actions");
                        // Release one seat at a time but keep the person in the session.
                        foreach (var seat in p.Seats)
                        {
                            actions.OpenElement(2, "button");
                            actions.AddAttribute(3, "type", "button");
                            actions.AddAttribute(4, "class", "btn btn-sm");
                            actions.AddAttribute(5, "data-testid", "release-seat");
                            // Each seat gets its own button. The lambda captures that row's seat,
                            // so each button releases a different seat.
                            actions.AddAttribute(6, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => State.Session.ReleaseSeatOfAsync(p.UserId, seat)));
                            actions.AddContent(7, "Release ");
                            actions.AddContent(8, seat);
                            actions.CloseElement();
                        }
                        actions.OpenElement(9, "button");
                        actions.AddAttribute(10, "type", "button");
                        actions.AddAttribute(11, "class", "btn btn-sm");
                        actions.AddAttribute(12, "data-testid", "remove");
                        // Remove and Remove and block both go through the confirmation. Only the
                        // blocking one offers the follow-ups.
                        actions.AddAttribute(13, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Ask(Confirm.Remove, p.UserId, p.DisplayName)));
                        actions.AddContent(14, "Remove");
                        actions.CloseElement();
                        actions.OpenElement(15, "button");
                        actions.AddAttribute(16, "type", "button");
                        actions.AddAttribute(17, "class", "btn btn-sm btn-danger");
                        actions.AddAttribute(18, "data-testid", "remove-block");
                        actions.AddAttribute(19, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Ask(Confirm.RemoveAndBlock, p.UserId, p.DisplayName)));
                        actions.AddContent(20, "Remove and block");
                        actions.CloseElement();
                        actions.CloseElement();
                    }
                }));
                body.CloseComponent();
                body.CloseElement();

                // Shows the last session command error under all sections. CreateInviteAsync and
                // ConfirmAsync clear it before they act.
                if (State.CommandError is not null)
                {
                    body.OpenElement(158, "div");
                    body.AddAttribute(159, "class", "alert alert-error form-alert");
                    body.AddAttribute(160, "role", "alert");
                    body.AddContent(161, State.CommandError);
                    body.CloseElement();
                }
            }));
            builder.AddComponentParameter(4, "Footer", (RenderFragment)(footer =>
            {
                footer.OpenElement(0, "button");
                footer.AddAttribute(1, "type", "button");
                footer.AddAttribute(2, "class", "btn btn-primary");
                // data-autofocus marks Done as the button to focus when the dialog opens.
                footer.AddAttribute(3, "data-autofocus");
                footer.AddAttribute(4, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Close));
                footer.AddContent(5, "Done");
                footer.CloseElement();
            }));
            builder.CloseComponent();
        }
        else
        {
            // Replaces the People dialog while a question is open. Confirm runs ConfirmAsync and
            // Cancel runs CancelConfirm, and both end with confirm null.
            builder.OpenComponent<ConfirmDialog>(5);
            builder.AddComponentParameter(6, "Title", ConfirmTitle);
            builder.AddComponentParameter(7, "Message", ConfirmMessage);
            builder.AddComponentParameter(8, "ConfirmLabel", ConfirmLabel);
            // Every question except a new code is styled as destructive.
            builder.AddComponentParameter(9, "Destructive", confirm is not Confirm.NewCode);
            builder.AddComponentParameter(10, "Busy", busy);
            builder.AddComponentParameter(11, "OnConfirm", EventCallback.Factory.Create(this, ConfirmAsync));
            builder.AddComponentParameter(12, "OnCancel", EventCallback.Factory.Create(this, CancelConfirm));
            builder.AddComponentParameter(13, "ChildContent", (RenderFragment)(body =>
            {
                // The block and report options appear only for the two blocking questions.
                if (OffersFollowUps)
                {
                    body.OpenElement(0, "div");
                    body.AddAttribute(1, "class", "people-followups");
                    body.AddAttribute(2, "data-testid", "followups");
                    body.OpenElement(3, "label");
                    body.AddAttribute(4, "class", "people-followup-option");
                    body.OpenElement(5, "input");
                    body.AddAttribute(6, "type", "checkbox");
                    body.AddAttribute(7, "data-testid", "block-permanently");
                    body.AddAttribute(8, "checked", BindConverter.FormatValue(blockPermanently));
                    // Bound like the lifetime select, but on checked. CreateBinder parses the
                    // checkbox value to bool.
                    body.AddAttribute(9, "onchange", EventCallback.Factory.CreateBinder(this, (bool value) => blockPermanently = value, blockPermanently));
                    body.SetUpdatesAttributeName("checked");
                    body.CloseElement();
                    body.AddMarkupContent(10, "<span>Block permanently (also in your future sessions)</span>");
                    body.CloseElement();
                    body.OpenElement(11, "label");
                    body.AddAttribute(12, "class", "people-followup-option");
                    body.OpenElement(13, "input");
                    body.AddAttribute(14, "type", "checkbox");
                    body.AddAttribute(15, "data-testid", "report-person");
                    body.AddAttribute(16, "checked", BindConverter.FormatValue(reportPerson));
                    body.AddAttribute(17, "onchange", EventCallback.Factory.CreateBinder(this, (bool value) => reportPerson = value, reportPerson));
                    body.SetUpdatesAttributeName("checked");
                    body.CloseElement();
                    body.AddMarkupContent(18, "<span>Report this person to the administrators</span>");
                    body.CloseElement();
                    // The reason box and its counter appear only while Report is ticked.
                    if (reportPerson)
                    {
                        body.OpenElement(19, "div");
                        body.AddAttribute(20, "class", "people-report-reason");
                        body.AddMarkupContent(21, "<label for=\"report-reason\">Reason (optional)</label>");
                        body.OpenElement(22, "textarea");
                        body.AddAttribute(23, "id", "report-reason");
                        body.AddAttribute(24, "class", "input");
                        body.AddAttribute(25, "rows", "3");
                        // The browser caps typing at 500 characters. ReasonTooLong checks the
                        // trimmed length against the same 500.
                        body.AddAttribute(26, "maxlength", 500);
                        body.AddAttribute(27, "data-testid", "report-reason");
                        body.AddAttribute(28, "aria-describedby", "report-reason-count");
                        body.AddAttribute(29, "value", BindConverter.FormatValue(reportReason));
                        body.AddAttribute(30, "oninput", EventCallback.Factory.CreateBinder(this, (string value) => reportReason = value, reportReason));
                        body.SetUpdatesAttributeName("value");
                        body.CloseElement();
                        body.OpenElement(31, "span");
                        body.AddAttribute(32, "id", "report-reason-count");
                        // The is-over class marks the counter once the trimmed reason is longer
                        // than 500.
                        body.AddAttribute(33, "class", "field-hint people-report-count " + (ReasonTooLong ? "is-over" : ""));
                        body.AddAttribute(34, "data-testid", "report-reason-count");
                        body.AddContent(35, ReasonLength);
                        body.AddContent(36, " / ");
                        body.AddContent(37, 500);
                        body.CloseElement();
                        if (ReasonTooLong)
                        {
                            body.OpenElement(38, "div");
                            body.AddAttribute(39, "class", "alert alert-error form-alert");
                            body.AddAttribute(40, "role", "alert");
                            body.AddAttribute(41, "data-testid", "report-reason-error");
                            body.AddContent(42, "The reason can be at most ");
                            body.AddContent(43, 500);
                            body.AddContent(44, " characters.");
                            body.CloseElement();
                        }
                        body.CloseElement();
                    }
                    body.CloseElement();
                }
            }));
            builder.CloseComponent();
        }
    }

    /// <summary>
    /// No access data counts as Open, so the first radio is checked.
    /// </summary>
    private JoinPolicy Policy => Sim.Access?.Policy ?? JoinPolicy.Open;

    /// <summary>
    /// Empty when no access data has arrived yet, which makes the table show its empty state.
    /// </summary>
    private IReadOnlyList<ParticipantDto> Participants
        => Sim.Access?.Participants ?? [];

    /// <summary>
    /// Pending join requests come straight from the simulation, not from the access data.
    /// </summary>
    private IReadOnlyList<JoinRequestDto> Requests => Sim.PendingRequests;

    /// <summary>Nobody removes themselves, the host or a supervisor.</summary>
    private bool CanRemove(ParticipantDto p)
        => !p.IsHost && !p.IsSupervisor && (State.MyUserId is null || p.UserId != State.MyUserId);

    /// <summary>
    /// With no join code yet, BuildLink is given an empty string rather than null.
    /// </summary>
    private string InviteLink => JoinFragment.BuildLink(Nav, Sim.JoinCode ?? "");

    /// <summary>
    /// Rounds up to whole seconds, clamps at zero and formats minutes and seconds. For example,
    /// 90.2 s left gives 91, which is 1:31. An expired request shows 0:00, and 3700 s shows 61:40
    /// because minutes are not capped.
    /// </summary>
    private string Remaining(JoinRequestDto request)
    {
        var seconds = Math.Max(0, (int)Math.Ceiling((request.ExpiresAt - Sim.Time.GetUtcNow()).TotalSeconds));
        return $"{seconds / 60}:{seconds % 60:00}";
    }

    /// <summary>
    /// The default branch covers DenyAndBlock. These texts are only rendered while confirm has a
    /// value.
    /// </summary>
    private string ConfirmTitle => confirm switch
    {
        Confirm.NewCode => "Create a new join code?",
        Confirm.Remove => "Remove " + confirmName + "?",
        Confirm.RemoveAndBlock => "Remove and block " + confirmName + "?",
        Confirm.RevokeAllInvites => "Revoke all invite links?",
        _ => "Deny and block " + confirmName + "?",
    };

    /// <summary>
    /// The messages describe what each confirmed action means for the people involved.
    /// </summary>
    private string ConfirmMessage => confirm switch
    {
        Confirm.NewCode => "The current code and its share link stop working for new people. "
            + "Single-use invite links keep working. Everybody already in the session stays.",
        Confirm.Remove => confirmName + " leaves the session and loses their seats. They can join again with the code.",
        Confirm.RemoveAndBlock => confirmName + " leaves the session and loses their seats. They cannot come back to this session.",
        Confirm.RevokeAllInvites => "Every open invite link stops working. People who already joined with one stay.",
        _ => confirmName + "'s request is denied and they cannot ask again for this session.",
    };

    /// <summary>
    /// Becomes the ConfirmDialog button label.
    /// </summary>
    private string ConfirmLabel => confirm switch
    {
        Confirm.NewCode => "Create new code",
        Confirm.Remove => "Remove",
        Confirm.RemoveAndBlock => "Remove and block",
        Confirm.RevokeAllInvites => "Revoke all",
        _ => "Deny and block",
    };

    /// <summary>Whoever may moderate, unless the rules are locked and they may not set them.</summary>
    private bool CanInvite => State.CanModerate && (!Sim.ConfigLocked || Sim.CanSetRules);

    /// <summary>
    /// Keeps invites that have not yet expired by the simulation clock, soonest expiry first.
    /// Missing access data or a missing invite list gives an empty list.
    /// </summary>
    private IReadOnlyList<SessionInviteDto> OpenInvites
        => Sim.Access?.Invites?.Where(i => i.ExpiresAt > Sim.Time.GetUtcNow()).OrderBy(i => i.ExpiresAt).ToList() ?? [];

    /// <summary>
    /// Matches only invites bound to that user. An unbound invite never counts, so a collaborator
    /// stays invitable while a link for anyone is open.
    /// </summary>
    private bool HasOpenInviteFor(Guid userId) => OpenInvites.Any(i => i.BoundUserId == userId);

    /// <summary>
    /// Same countdown and format as Remaining, applied to the invite's expiry.
    /// </summary>
    private string RemainingInvite(SessionInviteDto invite)
    {
        var seconds = Math.Max(0, (int)Math.Ceiling((invite.ExpiresAt - Sim.Time.GetUtcNow()).TotalSeconds));
        return $"{seconds / 60}:{seconds % 60:00}";
    }

    /// <summary>
    /// Runs once, after the first render, and only if the viewer may invite at that moment. Until
    /// the call returns, collaborators stays null and shows Loading….
    /// </summary>
    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        if (firstRender && CanInvite)
        {
            await LoadCollaboratorsAsync();
        }
    }

    private async Task LoadCollaboratorsAsync()
    {
        try
        {
            // A null response becomes an empty list, so the empty-state text shows instead of
            // Loading….
            collaborators = await CollaboratorsClient.GetAsync(cts.Token) ?? [];
        }
        catch (OperationCanceledException) when (cts.IsCancellationRequested)
        {
            // Cancellation caused by Dispose returns without re-rendering a component that is
            // going away.
            return;
        }
        catch (Exception)
        {
            // Any other failure keeps collaborators null and stores a message, which the render
            // shows instead of the list.
            collaboratorsError = "Could not load your recent collaborators. You can still create an invite link for anyone.";
        }

        // Finishing OnAfterRenderAsync does not trigger a render by itself, so the result appears
        // only through this call.
        await InvokeAsync(StateHasChanged);
    }

    private async Task CreateInviteAsync(CollaboratorDto? person = null)
    {
        creatingInvite = true;
        // Clears any earlier command error so a stale message doesn't stay beside the new result.
        State.CommandError = null;
        try
        {
            // The session returns either the created invite or an error text. A collaborator binds
            // the invite to their user id, and no collaborator leaves it unbound.
            var (created, error) = await State.Session.CreateInviteAsync(inviteMinutes, person?.UserId);
            if (created is not null)
            {
                // The token goes after # into the URL fragment, which browsers don't send to the
                // server when they request the page.
                createdLink = Nav.ToAbsoluteUri("/simulator/join-invite") + "#" + created.Token;
                createdFor = person?.DisplayName;
                createdCopyStatus = "";
            }
            else if (error is not null)
            {
                // If neither value is set, nothing changes and no toast appears.
                Toasts.Error(error);
            }
        }
        finally
        {
            // Reset even when the call throws, so the buttons come back. Any exception still
            // propagates to the event handler.
            creatingInvite = false;
        }
    }

    private async Task RevokeInviteAsync(Guid inviteId)
    {
        // Returns null on success or an error text. No local state changes here, so the row
        // disappears only once the simulation's invite list changes.
        var error = await State.Session.RevokeInviteAsync(inviteId);
        if (error is null)
        {
            Toasts.Success("Invite link revoked.");
        }
        else
        {
            Toasts.Error(error);
        }
    }

    private async Task SetAutoAdmitAsync(CollaboratorDto person, bool value)
    {
        // Marks the row as saving, which disables its checkbox until the finally block.
        savingAutoAdmit = person.UserId;
        try
        {
            // The HTTP response is disposed when the method leaves.
            using var response = await CollaboratorsClient.SetAutoAdmitAsync(person.UserId, value, cts.Token);
            if (response.IsSuccessStatusCode)
            {
                // On success only the matching record is replaced, by a copy with the new flag. A
                // null list stays null.
                collaborators = collaborators?.Select(c => c.UserId == person.UserId ? c with { AutoAdmit = value } : c).ToList();
            }
            else
            {
                // Reads the error body for a message, falling back to the fixed text.
                var message = await ApiProblem.ReadMessageAsync(response, "Could not save that. Try again.");
                Toasts.Error(message);
            }
        }
        catch (OperationCanceledException) when (cts.IsCancellationRequested)
        {
            // Cancelled because the dialog was disposed, so no toast is shown.
            return;
        }
        catch (Exception ex)
        {
            // Other failures get a toast built from the exception's description.
            Toasts.Error("Could not save that: " + ApiProblem.Describe(ex));
        }
        finally
        {
            // Cleared on every path, which re-enables the row's checkbox.
            savingAutoAdmit = null;
        }
    }

    private async Task CopyCreatedAsync()
    {
        // Nothing to copy before an invite has been created.
        if (createdLink is null)
        {
            return;
        }

        try
        {
            // Uses the browser clipboard through JS interop. It can throw if the browser rejects
            // the write or the JS connection is gone.
            await JS.InvokeVoidAsync("navigator.clipboard.writeText", createdLink);
            createdCopyStatus = "Invite link copied";
            Toasts.Success("Invite link copied");
        }
        catch (Exception ex) when (ex is JSException or InvalidOperationException or JSDisconnectedException or TaskCanceledException)
        {
            // Only these exception types are caught. The status asks the user to copy by hand, and
            // no toast is shown.
            createdCopyStatus = "Could not copy. Select the link above and copy it.";
        }
    }

    protected override void OnInitialized()
    {
        // Redraws whenever the simulation reports a change. Dispose removes this handler.
        Sim.Changed += OnSimChanged;
        // Fires after one second and then every second on the simulation's clock, the same clock
        // the countdowns read. The timer callback reaches the renderer through InvokeAsync.
        ticker = Sim.Time.CreateTimer(_ => InvokeAsync(StateHasChanged), null,
            TimeSpan.FromSeconds(1), TimeSpan.FromSeconds(1));
    }

    /// <summary>
    /// Dispatched through InvokeAsync so the re-render runs on the renderer's context, whichever
    /// thread raises Sim.Changed.
    /// </summary>
    private void OnSimChanged() => InvokeAsync(StateHasChanged);

    /// <summary>
    /// Opens a question. The default arguments give Guid.Empty and an empty name for questions that
    /// concern no person.
    /// </summary>
    private void Ask(Confirm what, Guid userId = default, string name = "")
    {
        confirm = what;
        confirmUser = userId;
        confirmName = name;
        // Resets the follow-ups so a choice from an earlier question never carries over.
        blockPermanently = false;
        reportPerson = false;
        reportReason = "";
    }

    /// <summary>
    /// Returns to the main dialog without acting. The follow-up values stay until the next Ask
    /// resets them.
    /// </summary>
    private void CancelConfirm() => confirm = null;

    private async Task ConfirmAsync()
    {
        // An over-long report reason leaves the question open and does nothing.
        if (ReasonTooLong)
        {
            return;
        }

        // Marks the dialog busy and clears any old error before the first call.
        busy = true;
        State.CommandError = null;
        // Copies everything the action needs before the first await, because the dialog stays live
        // while calls run and the finally block clears confirm.
        var action = confirm;
        var user = confirmUser;
        var name = confirmName;

        // Follow-ups count only for the two blocking questions, whatever the checkboxes were left
        // at.
        bool offersFollowUps = OffersFollowUps;
        var block = offersFollowUps && blockPermanently;
        var report = offersFollowUps && reportPerson;
        var reason = reportReason;

        try
        {
            // done starts true. Only the two blocking actions overwrite it with the session's
            // result, and only they can have follow-ups.
            var done = true;
            switch (action)
            {
                case Confirm.NewCode:
                    await State.Session.RotateJoinCodeAsync();
                    break;
                case Confirm.Remove:
                    // The result isn't used because a plain removal has no follow-ups.
                    await State.Session.RemoveParticipantAsync(user, false);
                    break;
                case Confirm.RemoveAndBlock:
                    // The second argument true removes and blocks the person for this session.
                    done = await State.Session.RemoveParticipantAsync(user, true);
                    break;
                case Confirm.DenyAndBlock:
                    // Denies the request (false) and blocks for this session (true).
                    done = await State.Session.ResolveJoinRequestAsync(user, false, true);
                    break;
                case Confirm.RevokeAllInvites:
                    // Revoke all shows its own toasts here rather than through ToastOutcome.
                    var revokeError = await State.Session.RevokeAllInvitesAsync();
                    if (revokeError is null)
                    {
                        // The last created link was revoked with the rest, so it is no longer
                        // shown.
                        createdLink = null;
                        Toasts.Success("All invite links revoked.");
                    }
                    else
                    {
                        Toasts.Error(revokeError);
                    }
                    break;
            }

            // The follow-ups only run once the removal or denial went through.
            if (done && block)
            {
                // The block and the report run one after another and toast separately, so a failed
                // block does not stop the report.
                var error = await State.Session.BlockUserPermanentlyAsync(user);
                ToastOutcome(error, name + " is blocked permanently.");
            }

            if (done && report)
            {
                // The reason is sent as typed, untrimmed, and may be empty.
                var error = await State.Session.ReportParticipantAsync(user, reason);
                ToastOutcome(error, "You reported " + name + " to the administrators.");
            }
        }
        finally
        {
            // Runs on success, error or exception, so the People dialog comes back after every
            // confirm attempt.
            busy = false;
            confirm = null;
        }
    }

    /// <summary>
    /// Success toast when the session returned no error, otherwise the error text.
    /// </summary>
    private void ToastOutcome(string? error, string success)
    {
        if (error is null)
        {
            Toasts.Success(success);
        }
        else
        {
            Toasts.Error(error);
        }
    }

    /// <summary>
    /// Closing only clears the flag and notifies State. Whatever renders this dialog reacts to
    /// that.
    /// </summary>
    private void Close()
    {
        State.PeopleOpen = false;
        State.NotifyChanged();
    }

    public void Dispose()
    {
        // Undoes OnInitialized by unsubscribing and stopping the timer, then cancels pending
        // collaborator calls before disposing the token source.
        Sim.Changed -= OnSimChanged;
        ticker?.Dispose();
        cts.Cancel();
        cts.Dispose();
    }
}
