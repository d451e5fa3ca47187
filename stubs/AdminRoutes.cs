// Stand-in server: the Admin routes (filled in by the Admin work).
namespace AtcTrainer.Stubs;

public static class AdminRoutes
{
    public static void MapAdmin(this WebApplication app, RouteGroupBuilder api, RouteGroupBuilder open)
    {
    }
}
