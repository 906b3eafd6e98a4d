namespace WinUpdates;

/// <summary>
/// Local computer Windows Update policy values managed by the Update policy card.
/// </summary>
public class UpdatePolicySettings
{
    public bool ActiveHoursConfigured { get; private set; }
    public int ActiveHoursStart { get; private set; }
    public int ActiveHoursEnd { get; private set; }
    public int? ExcludeDriversPolicy { get; private set; }
    public int? NoAutoRebootWithLoggedOnUsersPolicy { get; private set; }
    public int? OptionalContentPolicy { get; private set; }
    public int? MeteredDownloadPolicy { get; private set; }
    public int? DisablePauseAccessPolicy { get; private set; }
    public int? DisableUpdateUxAccessPolicy { get; private set; }
    public int? NotificationLevelPolicy { get; private set; }
    public int? ActiveHoursMaxRangePolicy { get; private set; }
    public int? NotificationActiveHoursOnlyPolicy { get; private set; }
    public int? EduRestartPolicy { get; private set; }
    public int? TemporaryEnterpriseFeatureControlPolicy { get; private set; }
    public int? AutomaticUpdatePolicy { get; private set; }
    public int? AllowMicrosoftUpdateServicePolicy { get; private set; }
    public int ScheduledInstallDay { get; private set; }
    public int ScheduledInstallTime { get; private set; }
    public bool ScheduledInstallEveryWeek { get; private set; }
    public bool ScheduledInstallFirstWeek { get; private set; }
    public bool ScheduledInstallSecondWeek { get; private set; }
    public bool ScheduledInstallThirdWeek { get; private set; }
    public bool ScheduledInstallFourthWeek { get; private set; }
    public bool TargetReleaseConfigured { get; private set; }
    public string TargetProductVersion { get; private set; }
    public string TargetReleaseVersion { get; private set; }
    public int? DisableSafeguardsPolicy { get; private set; }
    public int? PreviewBuildsPolicy { get; private set; }
    public int? BranchReadinessLevel { get; private set; }
    public bool QualityDeadlineConfigured { get; private set; }
    public int QualityDeadlineDays { get; private set; }
    public int QualityDeadlineGraceDays { get; private set; }
    public bool QualityDeadlineNoAutoReboot { get; private set; }
    public bool FeatureDeadlineConfigured { get; private set; }
    public int FeatureDeadlineDays { get; private set; }
    public int FeatureDeadlineGraceDays { get; private set; }
    public bool FeatureDeadlineNoAutoReboot { get; private set; }
    public string QualityPauseStartDate { get; private set; }
    public string FeaturePauseStartDate { get; private set; }
    public int? QualityDeferralDays { get; private set; }
    public int? FeatureDeferralDays { get; private set; }

    public UpdatePolicySettings(
        bool activeHoursConfigured, int activeHoursStart, int activeHoursEnd,
        int? excludeDriversPolicy, int? noAutoRebootWithLoggedOnUsersPolicy, int? optionalContentPolicy, int? meteredDownloadPolicy,
        int? disablePauseAccessPolicy, int? disableUpdateUxAccessPolicy, int? notificationLevelPolicy, int? activeHoursMaxRangePolicy,
        int? notificationActiveHoursOnlyPolicy, int? eduRestartPolicy, int? temporaryEnterpriseFeatureControlPolicy,
        int? automaticUpdatePolicy, int? allowMicrosoftUpdateServicePolicy, int scheduledInstallDay, int scheduledInstallTime,
        bool scheduledInstallEveryWeek, bool scheduledInstallFirstWeek, bool scheduledInstallSecondWeek, bool scheduledInstallThirdWeek, bool scheduledInstallFourthWeek,
        bool targetReleaseConfigured, string targetProductVersion, string targetReleaseVersion,
        int? disableSafeguardsPolicy, int? previewBuildsPolicy, int? branchReadinessLevel,
        bool qualityDeadlineConfigured, int qualityDeadlineDays, int qualityDeadlineGraceDays, bool qualityDeadlineNoAutoReboot,
        bool featureDeadlineConfigured, int featureDeadlineDays, int featureDeadlineGraceDays, bool featureDeadlineNoAutoReboot,
        string qualityPauseStartDate, string featurePauseStartDate, int? qualityDeferralDays, int? featureDeferralDays)
    {
        ActiveHoursConfigured = activeHoursConfigured; ActiveHoursStart = activeHoursStart; ActiveHoursEnd = activeHoursEnd;
        ExcludeDriversPolicy = excludeDriversPolicy; NoAutoRebootWithLoggedOnUsersPolicy = noAutoRebootWithLoggedOnUsersPolicy;
        OptionalContentPolicy = optionalContentPolicy; MeteredDownloadPolicy = meteredDownloadPolicy;
        DisablePauseAccessPolicy = disablePauseAccessPolicy; DisableUpdateUxAccessPolicy = disableUpdateUxAccessPolicy;
        NotificationLevelPolicy = notificationLevelPolicy; ActiveHoursMaxRangePolicy = activeHoursMaxRangePolicy;
        NotificationActiveHoursOnlyPolicy = notificationActiveHoursOnlyPolicy; EduRestartPolicy = eduRestartPolicy;
        TemporaryEnterpriseFeatureControlPolicy = temporaryEnterpriseFeatureControlPolicy;
        AutomaticUpdatePolicy = automaticUpdatePolicy; AllowMicrosoftUpdateServicePolicy = allowMicrosoftUpdateServicePolicy;
        ScheduledInstallDay = scheduledInstallDay; ScheduledInstallTime = scheduledInstallTime;
        ScheduledInstallEveryWeek = scheduledInstallEveryWeek; ScheduledInstallFirstWeek = scheduledInstallFirstWeek;
        ScheduledInstallSecondWeek = scheduledInstallSecondWeek; ScheduledInstallThirdWeek = scheduledInstallThirdWeek;
        ScheduledInstallFourthWeek = scheduledInstallFourthWeek;
        TargetReleaseConfigured = targetReleaseConfigured; TargetProductVersion = targetProductVersion; TargetReleaseVersion = targetReleaseVersion;
        DisableSafeguardsPolicy = disableSafeguardsPolicy; PreviewBuildsPolicy = previewBuildsPolicy; BranchReadinessLevel = branchReadinessLevel;
        QualityDeadlineConfigured = qualityDeadlineConfigured; QualityDeadlineDays = qualityDeadlineDays;
        QualityDeadlineGraceDays = qualityDeadlineGraceDays; QualityDeadlineNoAutoReboot = qualityDeadlineNoAutoReboot;
        FeatureDeadlineConfigured = featureDeadlineConfigured; FeatureDeadlineDays = featureDeadlineDays;
        FeatureDeadlineGraceDays = featureDeadlineGraceDays; FeatureDeadlineNoAutoReboot = featureDeadlineNoAutoReboot;
        QualityPauseStartDate = qualityPauseStartDate; FeaturePauseStartDate = featurePauseStartDate;
        QualityDeferralDays = qualityDeferralDays; FeatureDeferralDays = featureDeferralDays;
    }
}
