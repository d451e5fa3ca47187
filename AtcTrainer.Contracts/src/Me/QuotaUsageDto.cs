/*
 * Usage count for one resource kind, with an optional limit, lock state and grace days.
 */
using AtcTrainer.Contracts.Enums;

namespace AtcTrainer.Contracts.Me;

public record QuotaUsageDto(
    ResourceKind Kind,
    int Used,
    int? Limit,
    bool IsLocked,
    int? GraceDaysRemaining);
