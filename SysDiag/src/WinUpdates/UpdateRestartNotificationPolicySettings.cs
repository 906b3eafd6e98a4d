namespace WinUpdates;

/// <summary>
/// Windows Update restart-notification policy values. The constructor takes the names the Updates page passes.
/// </summary>
public class UpdateRestartNotificationPolicySettings {
    public int? AlwaysAutoRebootPolicy { get; private set; }
    public int AlwaysAutoRebootMinutes { get; private set; }
    public int? RebootRelaunchPolicy { get; private set; }
    public int RebootRelaunchMinutes { get; private set; }
    public int? RebootWarningPolicy { get; private set; }
    public int RebootWarningMinutes { get; private set; }
    public int? RescheduleWaitPolicy { get; private set; }
    public int RescheduleWaitMinutes { get; private set; }
    public int? RequiredRestartDismissalPolicy { get; private set; }
    public int? AutoRestartNotificationSchedulePolicy { get; private set; }
    public int? DisableAutoRestartNotificationsPolicy { get; private set; }
    public bool RestartWarningScheduleConfigured { get; private set; }
    public int ScheduleRestartWarningHours { get; private set; }
    public int ScheduleImminentRestartWarningMinutes { get; private set; }

    public UpdateRestartNotificationPolicySettings(
        int? AlwaysAutoRebootPolicyEnabled,
        int AlwaysAutoRebootGraceMinutes,
        int? RebootRelaunchPolicyEnabled,
        int RebootRelaunchGraceMinutes,
        int? RebootWarningPolicyEnabled,
        int RebootWarningGraceMinutes,
        int? RescheduleWaitPolicyEnabled,
        int RescheduleWaitGraceMinutes,
        int? RequiredRestartDismissalPolicyEnabled,
        int? AutoRestartNotificationSchedulePolicyEnabled,
        int? DisableAutoRestartNotificationsPolicyEnabled,
        bool ConfigureScheduledNotificationValues,
        int ScheduledWarningHours,
        int ScheduledImminentWarningMinutes) {
        AlwaysAutoRebootPolicy = AlwaysAutoRebootPolicyEnabled;
        AlwaysAutoRebootMinutes = AlwaysAutoRebootGraceMinutes;
        RebootRelaunchPolicy = RebootRelaunchPolicyEnabled;
        RebootRelaunchMinutes = RebootRelaunchGraceMinutes;
        RebootWarningPolicy = RebootWarningPolicyEnabled;
        RebootWarningMinutes = RebootWarningGraceMinutes;
        RescheduleWaitPolicy = RescheduleWaitPolicyEnabled;
        RescheduleWaitMinutes = RescheduleWaitGraceMinutes;
        RequiredRestartDismissalPolicy = RequiredRestartDismissalPolicyEnabled;
        AutoRestartNotificationSchedulePolicy = AutoRestartNotificationSchedulePolicyEnabled;
        DisableAutoRestartNotificationsPolicy = DisableAutoRestartNotificationsPolicyEnabled;
        RestartWarningScheduleConfigured = ConfigureScheduledNotificationValues;
        ScheduleRestartWarningHours = ScheduledWarningHours;
        ScheduleImminentRestartWarningMinutes = ScheduledImminentWarningMinutes;
    }
}
