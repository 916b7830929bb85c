namespace OStudioFramework
{
    /// <summary>
    /// Feature groups a licence can unlock. The integer values are read from serials and from the
    /// stored user option, where 0 (Community) is the default; keep this order.
    /// </summary>
    public enum OStudioFeatureGroups
    {
        Community,
        Standard,
        Professional
    }

    /// <summary>
    /// Time limitations of a licence. The integer values are read from serials, where 0 (Minutes5)
    /// is the default; keep this order.
    /// </summary>
    public enum OStudioLicenseLimitations
    {
        Minutes5,
        Days14,
        Month1,
        Month3,
        Month6,
        Year1,
        Unlimited
    }

    /// <summary>
    /// Features of oStudio itself.
    /// </summary>
    public enum OStudioFeatures
    {
        Languages,
        OnlineResources,
        FullSdkDocumentation,
        KnowledgeBase
    }

    /// <summary>
    /// Features of the Live Tuning plugins.
    /// </summary>
    public enum LiveTuningFeatures
    {
        DynamicExploration,
        WatchRead,
        WatchWrite,
        OcfRetrieverTrace,
        OcfRetrieverDropBox,
        OcfRetrieverLog,
        OcfRetrieverConsole
    }
}
