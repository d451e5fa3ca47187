/*
 * Declares an empty class whose only method has no body.
 */
namespace AtcTrainer.Web.Client.Shared.Simulator;

public class _Imports
{
    protected void Execute()
    {
    }
}
