namespace ObleVex.Core.Models.Responses;

/// <summary>
/// Encapsulates the global spatial footprint breakdown and quota configurations of the object store.
/// </summary>
public class StorageSummary
{
    //--------------------------
    // General
    //--------------------------

    /// <summary>
    /// General free space (Unlogged and/or Unassigned capacity at account level).
    /// </summary>
    public long Free { get; init; }

    /// <summary>
    /// Total free space bytes (General + Free Allocated Total).
    /// </summary>
    public long FreeAllocatedTotal { get; init; }

    /// <summary>
    /// Subscription fraction for free tier.
    /// </summary>
    public long RewardedAllocatedTotal { get; init; }

    /// <summary>
    /// Subscription fraction for paying clients.
    /// </summary>
    public long PaidAllocatedTotal { get; init; }

    /// <summary>
    /// Total bytes marked as Used and Delayed.
    /// </summary>
    public long UsedAllocatedTotal { get; init; }

    /// <summary>
    /// Used bytes originating from free pools.
    /// </summary>
    public long UsedFreeAllocated { get; init; }

    /// <summary>
    /// Used bytes originating from rewarded pools.
    /// </summary>
    public long UsedRewardedAllocated { get; init; }

    /// <summary>
    /// Used bytes originating from paid pools.
    /// </summary>
    public long UsedPaidAllocated { get; init; }

    /// <summary>
    /// Data flagged for deletion but awaiting cleanup.
    /// </summary>
    public long DeletedAllocatedTotal { get; init; }

    /// <summary>
    /// Sum of all internal allocations + Free.
    /// </summary>
    public long TotalAllocated { get; init; }


    //--------------------------
    // Percentages
    //--------------------------

    /// <summary>
    /// The percentage of unallocated storage space at the account level (general space outside subscriptions).
    /// </summary>
    public decimal FreePerc { get; init; }

    /// <summary>
    /// The percentage of the total free space, which includes both the account's general balance and the specifically allocated free pool.
    /// </summary>
    public decimal FreeAllocatedPerc { get; init; }

    /// <summary>
    /// The percentage of space originating from subscription tier benefits (rewarded/paid pools).
    /// </summary>
    public decimal RewardedPerc { get; init; }

    /// <summary>
    /// The percentage of space originating from paid subscription pools.
    /// </summary>
    public decimal PaidPerc { get; init; }

    /// <summary>
    /// The total percentage of storage actively consumed by uploaded files (including metadata and active blocks).
    /// </summary>
    public decimal UsedPerc { get; init; }

    /// <summary>
    /// The percentage of storage reclaimed, marked for deletion, and pending background garbage collection.
    /// </summary>
    public decimal DeletedPerc { get; init; }

    /// <summary>
    /// The percentage of the total used storage originating exclusively from the free tier pool allocation.
    /// </summary>
    public decimal UsedFreeAllocatedPerc { get; init; }

    /// <summary>
    /// The percentage of the total used storage originating from rewarded subscription pool allocation.
    /// </summary>
    public decimal UsedRewardedAllocatedPerc { get; init; }

    /// <summary>
    /// The percentage of the total used storage originating from paid subscription pool allocation.
    /// </summary>
    public decimal UsedPaidAllocatedPerc { get; init; }
}
