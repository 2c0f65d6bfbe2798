namespace APIProxiesShared
{
    /// <summary>How a hub feature stands for this client.</summary>
    public enum FeatureUsageState
    {
        Unavailable,
        Available,
        InUseByThis,
        InUseByOther
    }

    /// <summary>How a feature stands for this client over all hubs.</summary>
    public enum AggregateFeatureUsageState
    {
        Unavailable,
        Available,
        InUseByThis,
        InUseWithOther
    }

    public delegate void AggregateFeatureUsageStateEventHandler(AggregateFeatureUsageState state);

    /// <summary>Where a client is in getting and keeping the mode it asked a hub for.</summary>
    public enum HandleLockState
    {
        Open,
        Requested,
        Locked,
        Lost
    }
}
