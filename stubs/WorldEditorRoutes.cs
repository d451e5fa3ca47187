// Stand-in server: the WorldEditor routes (filled in by the WorldEditor work).
namespace AtcTrainer.Stubs;

public static class WorldEditorRoutes
{
    public static void MapWorldEditor(this WebApplication app, RouteGroupBuilder api, RouteGroupBuilder open)
    {
    }
}
