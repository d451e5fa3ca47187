// Stand-in server: the Simulation routes: the stand-in simulation hub, its one-second tick, and the
// join-code preview.
using AtcTrainer.Contracts.Enums;
using AtcTrainer.Contracts.Sessions;
using AtcTrainer.Contracts.Simulation;
using Microsoft.AspNetCore.SignalR;
using C = AtcTrainer.Contracts.Simulation.HubClientMethods;

namespace AtcTrainer.Stubs;

public static class SimulationRoutes
{
    public static void MapSimulation(this WebApplication app, RouteGroupBuilder api, RouteGroupBuilder open)
    {
        app.MapHub<SimulationHub>(SimulationProtocol.HubPath);
        var store = app.Services.GetRequiredService<StubStore>();
        var hub = app.Services.GetRequiredService<IHubContext<SimulationHub>>();
        app.Lifetime.ApplicationStarted.Register(() => _ = TickAsync(store, hub, app.Lifetime.ApplicationStopping));

        api.MapPost("sessions/preview", (SessionPreviewRequest request, StubStore s, HttpContext http) =>
        {
            var me = s.CurrentUser(http.User);
            lock (s.Gate)
            {
                if (s.Live.OfCode(request.Code ?? "") is not { } live) return Results.NotFound();
                var host = s.Users.FirstOrDefault(u => u.Id == live.OwnerId)?.DisplayName ?? "";
                var banned = live.Banned.Contains(me!.Id) || s.Blocks.Any(b => b.BlockerId == live.OwnerId && b.BlockedId == me.Id);
                var outsideAudience = live.Audience != JoinAudience.Anyone && me.OrganizationId != live.OwnerOrganizationId;
                var blockedReason = banned ? "The host blocked you from this session."
                    : outsideAudience ? "This session is limited to the host's organization."
                    : live.Policy == JoinPolicy.Locked ? "This session is not taking new people." : "";
                var flows = live.Scenario.Flows;
                return Results.Ok(new SessionPreviewDto(host, live.Scenario.Name, live.Scenario.AreaName, (int)live.SimTime, !live.Running,
                    live.Participants.Count, 0, live.Aircraft.Count, live.Aircraft.Select(a => a.Type).Distinct().ToList(),
                    new PreviewTrafficDto(flows.Count(f => f.FlowType == FlowType.Arrival), flows.Count(f => f.FlowType == FlowType.Departure),
                        flows.Count(f => f.FlowType is FlowType.CivilCrossing or FlowType.MilitaryCrossing)),
                    LiveSession.SeatDefinitions.Select(d => new PreviewSeatDto(d.SeatName, d.Family, d.TelephonyName, live.Seats[d.SeatName] is not null)).ToList(),
                    live.Policy, live.Record.AssignmentScenarioId is not null, blockedReason.Length == 0, blockedReason,
                    Audience: live.Audience, AudienceLabel: live.Audience == JoinAudience.Anyone ? "Anyone with the code" : "The host's organization"));
            }
        });
    }

    /// <summary>The hosted one-second timer: every running session flies one tick and its snapshot is pushed.</summary>
    private static async Task TickAsync(StubStore store, IHubContext<SimulationHub> hub, CancellationToken stop)
    {
        using var timer = new PeriodicTimer(TimeSpan.FromSeconds(1));
        try
        {
            while (await timer.WaitForNextTickAsync(stop))
            {
                var pushes = new List<(List<string> To, string Method, object Arg)>();
                lock (store.Gate)
                {
                    var now = DateTimeOffset.UtcNow;
                    foreach (var s in store.Live.Sessions)
                    {
                        foreach (var (user, (request, connection)) in s.Pending.Where(p => p.Value.Request.ExpiresAt <= now).ToList())
                        {
                            s.Pending.Remove(user);
                            pushes.Add(([connection], C.ReceiveJoinDecision, new JoinDecisionDto(JoinDecisionStatus.Expired, "Nobody answered your request in time.")));
                        }
                        if (s.Atis.Mode == AtisMode.Rotating && now - s.Atis.GeneratedAtUtc >= TimeSpan.FromMinutes(s.Atis.RotationMinutes))
                        {
                            s.Atis = s.Atis with { InfoLetter = SimulationHub.NextLetter(s.Atis.InfoLetter), GeneratedAtUtc = now };
                            pushes.Add((s.Connections.Keys.ToList(), C.ReceiveAtis, s.Atis));
                        }
                        if (s.Running) pushes.Add((s.Connections.Keys.ToList(), C.ReceiveSnapshot, s.Tick(1)));
                        // A session nobody has been connected to for ten minutes ends.
                        s.IdleTicks = s.Connections.Count == 0 ? s.IdleTicks + 1 : 0;
                        if (s.IdleTicks >= 600) s.Record.EndedAt = now;
                    }
                    store.Live.Sessions.RemoveAll(s => s.Record.EndedAt is not null);
                }
                foreach (var (to, method, arg) in pushes.Where(p => p.To.Count > 0))
                {
                    try { await hub.Clients.Clients(to).SendAsync(method, arg, stop); }
                    catch (Exception ex) when (ex is not OperationCanceledException) { store.Log("Warning", "Simulation", ex.Message); }
                }
            }
        }
        catch (OperationCanceledException)
        {
        }
    }
}
