/*
 * Backs a page that loads the user's collaborator list once after the first render, lets them
 * switch Always admit per person, and runs forget, block or forget-all through one confirmation
 * state. Ask and AskForgetAll set the pending action and target, the confirm texts are derived
 * from them, and ConfirmAsync sends the matching request and then clears them whatever the
 * outcome. Every request uses one cancellation source that Dispose cancels, so calls still running
 * when the page goes away end without error toasts. A 404 removes the local row instead of
 * reporting a failure.
 */
using System.Net;
using AtcTrainer.Contracts.Me;
using AtcTrainer.Web.Client.Services;
using AtcTrainer.Web.Client.Services.Api;
using AtcTrainer.Web.Client.Shared;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;

namespace AtcTrainer.Web.Client.Pages;

/// <summary>The people you host private sessions with. The page lists them, toggles Always admit for each, and forgets or blocks
/// one of them or forgets everyone after a confirmation.</summary>
public partial class Collaborators : ComponentBase, IDisposable
{
    [Inject] private IToastService Toasts { get; set; } = default!;
    [Inject] private ICollaboratorsApi PeopleClient { get; set; } = default!;

    enum Choice { Forget, Block, ForgetAll }

    readonly CancellationTokenSource cts = new();
    List<CollaboratorDto>? people;
    string? loadError;
    /// <summary>
    /// Null when nothing awaits confirmation; ConfirmAsync returns at once in that case.
    /// </summary>
    Choice? action;
    CollaboratorDto? target;
    /// <summary>
    /// UserId whose Always admit change is in flight, or null; only one id is held, so whichever
    /// save finishes first clears it.
    /// </summary>
    Guid? savingAutoAdmit;
    bool busy;

    /// <summary>
    /// Null action falls to the forget-all wording too, as do the other two texts.
    /// </summary>
    string ConfirmTitle => action switch
    {
        Choice.Forget => $"Forget {target?.DisplayName}?",
        Choice.Block => $"Block {target?.DisplayName}?",
        _ => "Forget everyone?"
    };

    string ConfirmMessage => action switch
    {
        Choice.Forget => "They are removed from this list and lose Always admit. They can still join your sessions like anyone else, and they show up again after you next play together.",
        Choice.Block => "They are removed from this list and blocked permanently: they cannot join anything you host until you unblock them under Blocked users.",
        _ => "Your whole list is deleted, including every Always admit setting. People reappear after you next play together."
    };

    string ConfirmLabel => action switch { Choice.Forget => "Forget", Choice.Block => "Block", _ => "Forget all" };

    /// <summary>
    /// Because this runs after rendering, LoadAsync has to call StateHasChanged itself for the
    /// loaded list or error to appear.
    /// </summary>
    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        if (firstRender) await LoadAsync();
    }

    async Task LoadAsync()
    {
        loadError = null;
        try
        {
            // A null body becomes an empty list; on failure people keeps its previous value and
            // loadError is set instead.
            people = await PeopleClient.GetAsync(cts.Token) ?? [];
        }
        catch (OperationCanceledException) when (cts.IsCancellationRequested) { return; }
        catch (Exception ex)
        {
            loadError = "Could not load the people you play with: " + ApiProblem.Describe(ex);
        }
        // Reached after success or a reported error, but not after cancellation by Dispose, which
        // returns early.
        StateHasChanged();
    }

    void Ask(Choice what, CollaboratorDto person)
    {
        action = what;
        target = person;
    }

    void AskForgetAll()
    {
        action = Choice.ForgetAll;
        target = null;
    }

    void Cancel()
    {
        action = null;
        target = null;
    }

    async Task SetAutoAdmitAsync(CollaboratorDto person, bool value)
    {
        savingAutoAdmit = person.UserId;
        try
        {
            using var response = await PeopleClient.SetAutoAdmitAsync(person.UserId, value, cts.Token);
            if (response.IsSuccessStatusCode)
            {
                // Rows are replaced with copies rather than changed in place; toggling on for B in
                // [A, B] yields a new list [A, B'] with B'.AutoAdmit true.
                people = people?.Select(c => c.UserId == person.UserId ? c with { AutoAdmit = value } : c).ToList();
            }
            else if (response.StatusCode == HttpStatusCode.NotFound)
            {
                // A 404 is treated as the person being gone: the row is dropped and an info toast
                // shown instead of an error.
                people?.RemoveAll(c => c.UserId == person.UserId);
                Toasts.Info($"{person.DisplayName} was no longer in your list.");
            }
            else Toasts.Error(await ApiProblem.ReadMessageAsync(response, "Could not save that. Try again."));
        }
        catch (OperationCanceledException) when (cts.IsCancellationRequested) { }
        catch (Exception ex)
        {
            Toasts.Error("Could not save that: " + ApiProblem.Describe(ex));
        }
        finally
        {
            savingAutoAdmit = null;
        }
    }

    async Task ConfirmAsync()
    {
        if (action is not { } what) return;
        // Captured before any await because the finally block clears target.
        var person = target;
        busy = true;
        try
        {
            // person is non-null for Forget and Block since Ask always sets target with them; only
            // ForgetAll leaves it null.
            using var response = what switch
            {
                Choice.Forget => await PeopleClient.ForgetAsync(person!.UserId, cts.Token),
                Choice.Block => await PeopleClient.BlockAsync(person!.UserId, cts.Token),
                _ => await PeopleClient.ForgetAllAsync(cts.Token)
            };
            if (response.IsSuccessStatusCode)
            {
                if (what == Choice.ForgetAll)
                {
                    people = [];
                    Toasts.Success("Your list is empty.");
                }
                else
                {
                    people?.RemoveAll(c => c.UserId == person!.UserId);
                    Toasts.Success(what == Choice.Forget ? $"Forgot {person!.DisplayName}." : $"Blocked {person!.DisplayName}.");
                }
            }
            else if (response.StatusCode == HttpStatusCode.NotFound)
            {
                // Already gone on the server: drop the row and say so.
                people?.RemoveAll(c => c.UserId == person?.UserId);
                Toasts.Info($"{person?.DisplayName} was no longer in your list.");
            }
            else if (response.StatusCode == HttpStatusCode.Conflict && what == Choice.Block)
            {
                // A 409 is read as the block limit only for Block; for the other actions it gets
                // the generic server message.
                Toasts.Error("You have blocked the maximum number of people. Unblock someone first.");
            }
            else Toasts.Error(await ApiProblem.ReadMessageAsync(response, "That did not work. Try again."));
        }
        catch (OperationCanceledException) when (cts.IsCancellationRequested) { }
        catch (Exception ex)
        {
            Toasts.Error("That did not work: " + ApiProblem.Describe(ex));
        }
        finally
        {
            // Runs on every outcome, cancellation included, so the confirmation closes and busy
            // resets.
            busy = false;
            action = null;
            target = null;
        }
    }

    public void Dispose()
    {
        // Cancelling first makes in-flight calls see IsCancellationRequested and take their silent
        // catch branches.
        cts.Cancel();
        cts.Dispose();
    }
}
