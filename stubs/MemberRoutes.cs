// Stand-in server: the Member routes (filled in by the Member work).
namespace AtcTrainer.Stubs;

public static class MemberRoutes
{
    public static void MapMember(this WebApplication app, RouteGroupBuilder api, RouteGroupBuilder open)
    {
    }
}
