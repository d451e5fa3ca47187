/*
 * Asks for a checkout for one tier, identified by its Guid alone.
 */
namespace AtcTrainer.Contracts.Billing;

public record CreateCheckoutRequest(Guid TierId);
