/*
 * Holds a checkout session's result as a single tier name.
 */
namespace AtcTrainer.Contracts.Billing;

public record CheckoutSessionResultDto(string TierName);
