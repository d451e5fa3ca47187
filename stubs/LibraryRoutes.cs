// Stand-in server: the Library routes (filled in by the Library work).
namespace AtcTrainer.Stubs;

public static class LibraryRoutes
{
    public static void MapLibrary(this WebApplication app, RouteGroupBuilder api, RouteGroupBuilder open)
    {
    }
}
