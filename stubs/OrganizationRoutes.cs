// Stand-in server: the Organization routes (filled in by the Organization work).
namespace AtcTrainer.Stubs;

public static class OrganizationRoutes
{
    public static void MapOrganization(this WebApplication app, RouteGroupBuilder api, RouteGroupBuilder open)
    {
    }
}
