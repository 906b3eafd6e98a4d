namespace WinUpdates;

/// <summary>
/// WSUS endpoint, update-class source and detection-frequency policy values.
/// </summary>
public class UpdateServerPolicySettings
{
    public bool IntranetServiceConfigured { get; private set; }
    public string WsusServer { get; private set; }
    public string WsusStatusServer { get; private set; }
    public string AlternateDownloadServer { get; private set; }
    public bool FillEmptyContentUrls { get; private set; }
    public bool DoNotEnforceEnterpriseTlsPinning { get; private set; }
    public int ProxyBehavior { get; private set; }
    public bool TargetGroupConfigured { get; private set; }
    public string TargetGroup { get; private set; }
    public int? TrustedPublisherPolicy { get; private set; }
    public int? DoNotConnectInternetLocationsPolicy { get; private set; }
    public bool UpdateClassSourceConfigured { get; private set; }
    public int FeatureUpdateSource { get; private set; }
    public int QualityUpdateSource { get; private set; }
    public int DriverUpdateSource { get; private set; }
    public int OtherUpdateSource { get; private set; }
    public bool DetectionFrequencyConfigured { get; private set; }
    public int DetectionFrequencyHours { get; private set; }

    public UpdateServerPolicySettings(
        bool intranetServiceConfigured,
        string wsusServer,
        string wsusStatusServer,
        string alternateDownloadServer,
        bool fillEmptyContentUrls,
        bool doNotEnforceEnterpriseTlsPinning,
        int proxyBehavior,
        bool targetGroupConfigured,
        string targetGroup,
        int? trustedPublisherPolicy,
        int? doNotConnectInternetLocationsPolicy,
        bool updateClassSourceConfigured,
        int featureUpdateSource,
        int qualityUpdateSource,
        int driverUpdateSource,
        int otherUpdateSource,
        bool detectionFrequencyConfigured,
        int detectionFrequencyHours)
    {
        IntranetServiceConfigured = intranetServiceConfigured;
        WsusServer = wsusServer;
        WsusStatusServer = wsusStatusServer;
        AlternateDownloadServer = alternateDownloadServer;
        FillEmptyContentUrls = fillEmptyContentUrls;
        DoNotEnforceEnterpriseTlsPinning = doNotEnforceEnterpriseTlsPinning;
        ProxyBehavior = proxyBehavior;
        TargetGroupConfigured = targetGroupConfigured;
        TargetGroup = targetGroup;
        TrustedPublisherPolicy = trustedPublisherPolicy;
        DoNotConnectInternetLocationsPolicy = doNotConnectInternetLocationsPolicy;
        UpdateClassSourceConfigured = updateClassSourceConfigured;
        FeatureUpdateSource = featureUpdateSource;
        QualityUpdateSource = qualityUpdateSource;
        DriverUpdateSource = driverUpdateSource;
        OtherUpdateSource = otherUpdateSource;
        DetectionFrequencyConfigured = detectionFrequencyConfigured;
        DetectionFrequencyHours = detectionFrequencyHours;
    }
}
