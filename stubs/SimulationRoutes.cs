// Stand-in server: the Simulation routes (filled in by the Simulation work).
namespace AtcTrainer.Stubs;

public static class SimulationRoutes
{
    public static void MapSimulation(this WebApplication app, RouteGroupBuilder api, RouteGroupBuilder open)
    {
    }
}
