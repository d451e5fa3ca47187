/*
 * Returns a checkout session as nothing more than a URL string.
 */
namespace AtcTrainer.Contracts.Billing;

public record CheckoutSessionDto(string Url);
