using System.Globalization;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using WinUpdates;

namespace Selmeren.SysDiag;

public sealed partial class MainWindow : Window
{
    private async Task LoadUpdateSettingsAsync()
    {
        if (isWindowClosing)
        {
            return;
        }

        await LoadAutomaticUpdateSettingsAsync();
        await LoadUpdateSourcesAsync();
        if (UpdateServiceHealthList.ItemsSource is null)
        {
            await CheckUpdateServicesAsync(showStatus: false);
        }

        await LoadUpdatePolicyAsync();
        await LoadUpdateRestartNotificationPolicyAsync();
        await LoadUpdateEngagedRestartPolicyAsync();
        await LoadUpdateAutoRestartDeadlinePolicyAsync();
        await LoadUpdateMaintenanceWindowPolicyAsync();
        await LoadUpdateMaintenanceSchedulerPolicyAsync();
        await LoadDeliveryOptimizationAsync();
        await LoadUpdateServerPolicyAsync();
        await LoadUpdateUserPolicyAsync();
        await LoadUpdateExperiencePolicyAsync();
    }

    private async Task<T?> ReadUpdateSettingsAsync<T>(Func<T> read, string name, TextBlock? summaryText) where T : class
    {
        try
        {
            return await RunShutdownTrackedAsync(read);
        }
        catch (Exception ex)
        {
            if (!isWindowClosing)
            {
                if (summaryText is null)
                {
                    ShowUpdateSettingsStatus($"{name} could not be read: {ex.Message}", InfoBarSeverity.Error);
                }
                else
                {
                    summaryText.Text = $"{name} could not be read: {ex.Message}";
                }
            }

            return null;
        }
    }

    private async Task LoadAutomaticUpdateSettingsAsync()
    {
        if (updateSettingsLoaded || isWindowClosing)
        {
            return;
        }

        var settings = await ReadUpdateSettingsAsync(() => new AutomaticUpdateConfiguration().Read(), "Automatic Updates settings", UpdatePolicyStateText);
        if (settings is null || isWindowClosing)
        {
            return;
        }

        automaticUpdateSettings = settings;
        UpdatePolicyStateText.Text = settings.ReadOnly
            ? "Automatic Updates settings are controlled by policy and are read-only here."
            : settings.ServiceEnabled ? "Automatic Updates is enabled." : "The Automatic Updates service is disabled.";
        LastUpdateSearchText.Text = "Last successful search: " + (settings.LastSearchSuccessDate?.ToString("g", CultureInfo.CurrentCulture) ?? "not reported");
        LastUpdateInstallText.Text = "Last successful installation: " + (settings.LastInstallationSuccessDate?.ToString("g", CultureInfo.CurrentCulture) ?? "not reported");
        SelectComboTag(AutomaticUpdateLevel, settings.NotificationLevel);
        IncludeRecommendedUpdates.IsChecked = settings.IncludeRecommendedUpdates;
        FeaturedUpdatesEnabled.IsChecked = settings.FeaturedUpdatesEnabled == true;
        NonAdministratorsElevated.IsChecked = settings.NonAdministratorsElevated == true;
        SetControlsEnabled(!settings.ReadOnly, AutomaticUpdateLevel, IncludeRecommendedUpdates, SaveUpdateSettingsButton);
        FeaturedUpdatesEnabled.IsEnabled = !settings.ReadOnly && settings.FeaturedUpdatesEnabled.HasValue;
        NonAdministratorsElevated.IsEnabled = !settings.ReadOnly && settings.NonAdministratorsElevated.HasValue;
        updateSettingsLoaded = true;
    }

    private async void SaveUpdateSettingsButton_Click(object sender, RoutedEventArgs e)
    {
        var current = automaticUpdateSettings;
        if (current is null)
        {
            return;
        }

        var requested = new AutomaticUpdateSettings(
            current.ServiceEnabled,
            current.ReadOnly,
            ReadComboTag(AutomaticUpdateLevel, current.NotificationLevel),
            current.ScheduledInstallationDay,
            current.ScheduledInstallationTime,
            IncludeRecommendedUpdates.IsChecked == true,
            current.FeaturedUpdatesEnabled.HasValue ? FeaturedUpdatesEnabled.IsChecked == true : null,
            current.NonAdministratorsElevated.HasValue ? NonAdministratorsElevated.IsChecked == true : null,
            current.LastSearchSuccessDate,
            current.LastInstallationSuccessDate);

        var dialog = new ContentDialog
        {
            XamlRoot = RootGrid.XamlRoot,
            Title = "Save Automatic Updates settings?",
            Content = "This changes the Windows Update Agent settings for this computer. Policy can override them or make them read-only.",
            PrimaryButtonText = "Save settings",
            CloseButtonText = "Cancel",
            DefaultButton = ContentDialogButton.Close
        };
        if (await dialog.ShowAsync() != ContentDialogResult.Primary)
        {
            return;
        }

        var result = await Task.Run(() => new AutomaticUpdateConfiguration().Apply(requested));
        ShowUpdateSettingsStatus(result.Result, result.Success ? InfoBarSeverity.Success : InfoBarSeverity.Error);
        updateSettingsLoaded = false;
        await LoadAutomaticUpdateSettingsAsync();
    }

    private async Task LoadUpdateSourcesAsync()
    {
        if (updateSourcesLoaded || isWindowClosing)
        {
            return;
        }

        var state = await ReadUpdateSettingsAsync(() => new UpdateSourceManager().Read(), "Update sources", UpdateSourceSummaryText);
        if (state is null || isWindowClosing)
        {
            return;
        }

        MicrosoftUpdateToggle.IsOn = state.MicrosoftUpdateEnabled;
        UpdateSourceList.ItemsSource = state.Sources.Select(source => new UpdateSourceRow(
            source.Name,
            string.Join(", ", new[]
            {
                source.IsDefaultAutomaticUpdatesService ? "default Automatic Updates source" : string.Empty,
                source.IsRegisteredWithAutomaticUpdates ? "registered with Automatic Updates" : "not registered with Automatic Updates",
                source.IsManaged ? "managed" : string.Empty,
                source.IsScanPackageService ? "scan package" : string.Empty
            }.Where(part => part.Length > 0)),
            source.IsDefaultAutomaticUpdatesService ? HealthyBrush : source.IsRegisteredWithAutomaticUpdates ? AccentBrush : MutedBrush)).ToList();
        UpdateSourceSummaryText.Text = state.MicrosoftUpdateEnabled
            ? "Microsoft Update is on: Office and other Microsoft products are included in update searches."
            : "Microsoft Update is off: update searches cover Windows only.";
        updateSourcesLoaded = true;
    }

    private async Task LoadUpdatePolicyAsync()
    {
        if (updatePolicyLoaded || isWindowClosing)
        {
            return;
        }

        var settings = await ReadUpdateSettingsAsync(() => new UpdatePolicyConfiguration().Read(), "Windows Update policy", null);
        if (settings is null || isWindowClosing)
        {
            return;
        }

        updatePolicySettings = settings;
        ConfigureUpdateActiveHours.IsChecked = settings.ActiveHoursConfigured;
        UpdateActiveHoursStart.Value = settings.ActiveHoursStart;
        UpdateActiveHoursEnd.Value = settings.ActiveHoursEnd;
        SelectComboTag(DriverUpdatePolicy, settings.ExcludeDriversPolicy ?? -1);
        SelectComboTag(SignedInRestartPolicy, settings.NoAutoRebootWithLoggedOnUsersPolicy ?? -1);
        SelectComboTag(OptionalContentPolicy, settings.OptionalContentPolicy ?? -1);
        SelectComboTag(MeteredDownloadPolicy, settings.MeteredDownloadPolicy ?? -1);
        SelectComboTag(PauseUpdatesAccessPolicy, settings.DisablePauseAccessPolicy ?? -1);
        SelectComboTag(WindowsUpdateUxAccessPolicy, settings.DisableUpdateUxAccessPolicy ?? -1);
        SelectComboTag(UpdateNotificationLevelPolicy, settings.NotificationLevelPolicy ?? -1);
        ConfigureActiveHoursMaxRange.IsChecked = settings.ActiveHoursMaxRangePolicy.HasValue;
        ActiveHoursMaxRangePolicy.Value = settings.ActiveHoursMaxRangePolicy ?? 18;
        SelectComboTag(NotificationActiveHoursOnlyPolicy, settings.NotificationActiveHoursOnlyPolicy ?? -1);
        SelectComboTag(EduRestartPolicy, settings.EduRestartPolicy ?? -1);
        SelectComboTag(TemporaryEnterpriseFeatureControlPolicy, settings.TemporaryEnterpriseFeatureControlPolicy ?? -1);
        SelectComboTag(AutomaticUpdatePolicy, settings.AutomaticUpdatePolicy ?? -1);
        SelectComboTag(MicrosoftUpdateServicePolicy, settings.AllowMicrosoftUpdateServicePolicy ?? -1);
        SelectComboTag(ScheduledInstallDayPolicy, settings.ScheduledInstallDay);
        ScheduledInstallTimePolicy.Value = settings.ScheduledInstallTime;
        ScheduledInstallEveryWeekPolicy.IsChecked = settings.ScheduledInstallEveryWeek;
        ScheduledInstallFirstWeekPolicy.IsChecked = settings.ScheduledInstallFirstWeek;
        ScheduledInstallSecondWeekPolicy.IsChecked = settings.ScheduledInstallSecondWeek;
        ScheduledInstallThirdWeekPolicy.IsChecked = settings.ScheduledInstallThirdWeek;
        ScheduledInstallFourthWeekPolicy.IsChecked = settings.ScheduledInstallFourthWeek;
        ConfigureTargetRelease.IsChecked = settings.TargetReleaseConfigured;
        TargetUpdateProductVersion.Text = settings.TargetProductVersion;
        TargetUpdateReleaseVersion.Text = settings.TargetReleaseVersion;
        SelectComboTag(DisableSafeguardsPolicy, settings.DisableSafeguardsPolicy ?? -1);
        SelectComboTag(PreviewBuildsPolicy, settings.PreviewBuildsPolicy ?? -1);
        SelectComboTag(BranchReadinessLevelPolicy, settings.BranchReadinessLevel ?? 8);
        ConfigureQualityDeadline.IsChecked = settings.QualityDeadlineConfigured;
        QualityDeadlineDays.Value = settings.QualityDeadlineDays;
        QualityDeadlineGraceDays.Value = settings.QualityDeadlineGraceDays;
        QualityDeadlineNoAutoReboot.IsChecked = settings.QualityDeadlineNoAutoReboot;
        ConfigureFeatureDeadline.IsChecked = settings.FeatureDeadlineConfigured;
        FeatureDeadlineDays.Value = settings.FeatureDeadlineDays;
        FeatureDeadlineGraceDays.Value = settings.FeatureDeadlineGraceDays;
        FeatureDeadlineNoAutoReboot.IsChecked = settings.FeatureDeadlineNoAutoReboot;
        ConfigureQualityPauseStart.IsChecked = SetDatePickerValue(QualityPauseStartDate, settings.QualityPauseStartDate);
        ConfigureFeaturePauseStart.IsChecked = SetDatePickerValue(FeaturePauseStartDate, settings.FeaturePauseStartDate);
        ConfigureQualityDeferral.IsChecked = settings.QualityDeferralDays.HasValue;
        QualityDeferralDays.Value = settings.QualityDeferralDays ?? 0;
        ConfigureFeatureDeferral.IsChecked = settings.FeatureDeferralDays.HasValue;
        FeatureDeferralDays.Value = settings.FeatureDeferralDays ?? 0;
        UpdatePolicySelection_Changed(this, new RoutedEventArgs());
        updatePolicyLoaded = true;
    }

    private void UpdatePolicyControl_Changed(object sender, RoutedEventArgs e)
    {
        SetControlsEnabled(ConfigureUpdateActiveHours.IsChecked == true, UpdateActiveHoursStart, UpdateActiveHoursEnd);
        ActiveHoursMaxRangePolicy.IsEnabled = ConfigureActiveHoursMaxRange.IsChecked == true;
        FeaturePauseStartDate.IsEnabled = ConfigureFeaturePauseStart.IsChecked == true;
        QualityPauseStartDate.IsEnabled = ConfigureQualityPauseStart.IsChecked == true;
        FeatureDeferralDays.IsEnabled = ConfigureFeatureDeferral.IsChecked == true;
        QualityDeferralDays.IsEnabled = ConfigureQualityDeferral.IsChecked == true;
        SetControlsEnabled(ConfigureFeatureDeadline.IsChecked == true, FeatureDeadlineDays, FeatureDeadlineGraceDays, FeatureDeadlineNoAutoReboot);
        SetControlsEnabled(ConfigureQualityDeadline.IsChecked == true, QualityDeadlineDays, QualityDeadlineGraceDays, QualityDeadlineNoAutoReboot);
        SetControlsEnabled(ConfigureTargetRelease.IsChecked == true, TargetUpdateProductVersion, TargetUpdateReleaseVersion);
        var scheduledInstall = ReadComboTag(AutomaticUpdatePolicy, -1) == 4;
        SetControlsEnabled(scheduledInstall, ScheduledInstallDayPolicy, ScheduledInstallTimePolicy, ScheduledInstallEveryWeekPolicy);
        SetControlsEnabled(
            scheduledInstall && ScheduledInstallEveryWeekPolicy.IsChecked != true,
            ScheduledInstallFirstWeekPolicy,
            ScheduledInstallSecondWeekPolicy,
            ScheduledInstallThirdWeekPolicy,
            ScheduledInstallFourthWeekPolicy);
    }

    private void UpdatePolicySelection_Changed(object sender, RoutedEventArgs e)
    {
        BranchReadinessLevelPolicy.IsEnabled = ReadComboTag(PreviewBuildsPolicy, -1) == 2;
        UpdatePolicyControl_Changed(sender, e);
    }

    private async Task LoadUpdateRestartNotificationPolicyAsync()
    {
        if (updateRestartNotificationPolicyLoaded || isWindowClosing)
        {
            return;
        }

        var settings = await ReadUpdateSettingsAsync(() => new UpdateRestartNotificationPolicyConfiguration().Read(), "Restart notification policy", RestartNotificationPolicySummaryText);
        if (settings is null || isWindowClosing)
        {
            return;
        }

        updateRestartNotificationPolicySettings = settings;
        SelectComboTag(AlwaysAutoRebootPolicy, settings.AlwaysAutoRebootPolicy ?? -1);
        AlwaysAutoRebootMinutes.Value = settings.AlwaysAutoRebootMinutes;
        SelectComboTag(RebootRelaunchPolicy, settings.RebootRelaunchPolicy ?? -1);
        RebootRelaunchMinutes.Value = settings.RebootRelaunchMinutes;
        SelectComboTag(RebootWarningPolicy, settings.RebootWarningPolicy ?? -1);
        RebootWarningMinutes.Value = settings.RebootWarningMinutes;
        SelectComboTag(RescheduleWaitPolicy, settings.RescheduleWaitPolicy ?? -1);
        RescheduleWaitMinutes.Value = settings.RescheduleWaitMinutes;
        SelectComboTag(RequiredRestartDismissalPolicy, settings.RequiredRestartDismissalPolicy ?? -1);
        SelectComboTag(AutoRestartNotificationSchedulePolicy, settings.AutoRestartNotificationSchedulePolicy ?? -1);
        SelectComboTag(DisableAutoRestartNotificationsPolicy, settings.DisableAutoRestartNotificationsPolicy ?? -1);
        ConfigureRestartWarningSchedule.IsChecked = settings.RestartWarningScheduleConfigured;
        SelectComboTag(ScheduleRestartWarningHours, settings.ScheduleRestartWarningHours);
        SelectComboTag(ScheduleImminentRestartWarningMinutes, settings.ScheduleImminentRestartWarningMinutes);
        var configured = new[]
        {
            settings.AlwaysAutoRebootPolicy, settings.RebootRelaunchPolicy, settings.RebootWarningPolicy, settings.RescheduleWaitPolicy,
            settings.RequiredRestartDismissalPolicy, settings.AutoRestartNotificationSchedulePolicy, settings.DisableAutoRestartNotificationsPolicy
        }.Count(value => value.HasValue) + (settings.RestartWarningScheduleConfigured ? 1 : 0);
        RestartNotificationPolicySummaryText.Text = configured == 0
            ? "No restart-notification policy is configured."
            : $"{configured} of 8 restart-notification policies are configured.";
        UpdateRestartNotificationPolicyControl_Changed(this, new RoutedEventArgs());
        updateRestartNotificationPolicyLoaded = true;
    }

    private void UpdateRestartNotificationPolicyControl_Changed(object sender, RoutedEventArgs e)
    {
        AlwaysAutoRebootMinutes.IsEnabled = ReadComboTag(AlwaysAutoRebootPolicy, -1) == 1;
        RebootRelaunchMinutes.IsEnabled = ReadComboTag(RebootRelaunchPolicy, -1) == 1;
        RebootWarningMinutes.IsEnabled = ReadComboTag(RebootWarningPolicy, -1) == 1;
        RescheduleWaitMinutes.IsEnabled = ReadComboTag(RescheduleWaitPolicy, -1) == 1;
        SetControlsEnabled(ConfigureRestartWarningSchedule.IsChecked == true, ScheduleRestartWarningHours, ScheduleImminentRestartWarningMinutes);
    }

    private async Task LoadUpdateEngagedRestartPolicyAsync()
    {
        if (updateEngagedRestartPolicyLoaded || isWindowClosing)
        {
            return;
        }

        var settings = await ReadUpdateSettingsAsync(() => new UpdateEngagedRestartPolicyConfiguration().Read(), "Engaged restart policy", EngagedRestartPolicySummaryText);
        if (settings is null || isWindowClosing)
        {
            return;
        }

        updateEngagedRestartPolicySettings = settings;
        SelectComboTag(EngagedRestartPolicy, settings.Policy ?? -1);
        QualityEngagedTransitionDays.Value = settings.QualityTransitionDays;
        QualityEngagedSnoozeDays.Value = settings.QualitySnoozeDays;
        QualityEngagedDeadlineDays.Value = settings.QualityDeadlineDays;
        FeatureEngagedTransitionDays.Value = settings.FeatureTransitionDays;
        FeatureEngagedSnoozeDays.Value = settings.FeatureSnoozeDays;
        FeatureEngagedDeadlineDays.Value = settings.FeatureDeadlineDays;
        EngagedRestartPolicySummaryText.Text = settings.Policy == 1
            ? $"Enabled. Quality updates: transition {settings.QualityTransitionDays} days, snooze {settings.QualitySnoozeDays} days, deadline {settings.QualityDeadlineDays} days. " +
              $"Feature updates: transition {settings.FeatureTransitionDays} days, snooze {settings.FeatureSnoozeDays} days, deadline {settings.FeatureDeadlineDays} days."
            : DescribeComboValue(EngagedRestartPolicy, settings.Policy) + ".";
        UpdateEngagedRestartPolicyControl_Changed(this, new RoutedEventArgs());
        updateEngagedRestartPolicyLoaded = true;
    }

    private void UpdateEngagedRestartPolicyControl_Changed(object sender, RoutedEventArgs e)
    {
        SetControlsEnabled(
            ReadComboTag(EngagedRestartPolicy, -1) == 1,
            QualityEngagedTransitionDays,
            QualityEngagedSnoozeDays,
            QualityEngagedDeadlineDays,
            FeatureEngagedTransitionDays,
            FeatureEngagedSnoozeDays,
            FeatureEngagedDeadlineDays);
    }

    private async void SaveEngagedRestartPolicyButton_Click(object sender, RoutedEventArgs e)
    {
        var requested = new UpdateEngagedRestartPolicySettings(
            ToNullablePolicy(ReadComboTag(EngagedRestartPolicy, -1)),
            ReadNumberBox(QualityEngagedTransitionDays, 7),
            ReadNumberBox(QualityEngagedSnoozeDays, 2),
            ReadNumberBox(QualityEngagedDeadlineDays, 0),
            ReadNumberBox(FeatureEngagedTransitionDays, 7),
            ReadNumberBox(FeatureEngagedSnoozeDays, 2),
            ReadNumberBox(FeatureEngagedDeadlineDays, 0));

        var dialog = new ContentDialog
        {
            XamlRoot = RootGrid.XamlRoot,
            Title = "Save engaged restart policy?",
            Content = "This writes the local Windows Update policy that decides when pending restarts switch from automatic to user-scheduled, and how long users can snooze them.",
            PrimaryButtonText = "Save policy",
            CloseButtonText = "Cancel",
            DefaultButton = ContentDialogButton.Close
        };
        if (await dialog.ShowAsync() != ContentDialogResult.Primary)
        {
            return;
        }

        var result = await Task.Run(() => new UpdateEngagedRestartPolicyConfiguration().Apply(requested));
        ShowUpdateSettingsStatus(result.Result, result.Success ? InfoBarSeverity.Success : InfoBarSeverity.Error);
        updateEngagedRestartPolicyLoaded = false;
        await LoadUpdateEngagedRestartPolicyAsync();
    }

    private async Task LoadUpdateAutoRestartDeadlinePolicyAsync()
    {
        if (updateAutoRestartDeadlinePolicyLoaded || isWindowClosing)
        {
            return;
        }

        var settings = await ReadUpdateSettingsAsync(() => new UpdateAutoRestartDeadlinePolicyConfiguration().Read(), "Auto-restart deadline policy", AutoRestartDeadlinePolicySummaryText);
        if (settings is null || isWindowClosing)
        {
            return;
        }

        updateAutoRestartDeadlinePolicySettings = settings;
        SelectComboTag(AutoRestartDeadlinePolicy, settings.Policy ?? -1);
        AutoRestartQualityDeadlineDays.Value = settings.QualityDeadlineDays;
        AutoRestartFeatureDeadlineDays.Value = settings.FeatureDeadlineDays;
        AutoRestartDeadlinePolicySummaryText.Text = settings.Policy == 1
            ? $"Enabled. Windows restarts automatically {settings.QualityDeadlineDays} days after a quality update and {settings.FeatureDeadlineDays} days after a feature update is installed."
            : DescribeComboValue(AutoRestartDeadlinePolicy, settings.Policy) + ".";
        UpdateAutoRestartDeadlinePolicyControl_Changed(this, new RoutedEventArgs());
        updateAutoRestartDeadlinePolicyLoaded = true;
    }

    private void UpdateAutoRestartDeadlinePolicyControl_Changed(object sender, RoutedEventArgs e)
    {
        SetControlsEnabled(ReadComboTag(AutoRestartDeadlinePolicy, -1) == 1, AutoRestartQualityDeadlineDays, AutoRestartFeatureDeadlineDays);
    }

    private async Task LoadUpdateMaintenanceWindowPolicyAsync()
    {
        if (updateMaintenanceWindowPolicyLoaded || isWindowClosing)
        {
            return;
        }

        var settings = await ReadUpdateSettingsAsync(() => new UpdateMaintenanceWindowPolicyConfiguration().Read(), "Maintenance-window policy", MaintenanceWindowSummaryText);
        if (settings is null || isWindowClosing)
        {
            return;
        }

        updateMaintenanceWindowPolicySettings = settings;
        ConfigureMaintenanceWindowPolicy.IsChecked = settings.PolicyConfigured;
        MaintenanceWindowEnabledSwitch.IsOn = settings.Enabled;
        SelectComboTag(MaintenanceWindowUpdateActions, settings.UpdateActions);
        SetDatePickerValue(MaintenanceWindowStartDate, settings.StartDate);
        if (TimeSpan.TryParseExact(settings.StartTime, @"hh\:mm", CultureInfo.InvariantCulture, out var startTime))
        {
            MaintenanceWindowStartTime.Time = startTime;
        }

        MaintenanceWindowDurationHours.Value = settings.DurationHours;
        SelectComboTag(MaintenanceWindowRepeatSchedule, settings.RepeatScheduleOption);
        MaintenanceWindowWeeklySunday.IsChecked = settings.WeeklySunday;
        MaintenanceWindowWeeklyMonday.IsChecked = settings.WeeklyMonday;
        MaintenanceWindowWeeklyTuesday.IsChecked = settings.WeeklyTuesday;
        MaintenanceWindowWeeklyWednesday.IsChecked = settings.WeeklyWednesday;
        MaintenanceWindowWeeklyThursday.IsChecked = settings.WeeklyThursday;
        MaintenanceWindowWeeklyFriday.IsChecked = settings.WeeklyFriday;
        MaintenanceWindowWeeklySaturday.IsChecked = settings.WeeklySaturday;
        SelectComboTag(MaintenanceWindowMonthlySchedule, settings.MonthlySchedule);
        MaintenanceWindowMonthlyDay.Value = settings.MonthlyDayOfMonth;
        SelectComboTag(MaintenanceWindowMonthlyOccurrence, settings.MonthlyOccurrenceInMonth);
        SelectComboTag(MaintenanceWindowMonthlyDayOfWeek, settings.MonthlyDayOfWeek);
        MaintenanceWindowSupportText.Text = settings.SupportText;
        MaintenanceWindowSummaryText.Text = !settings.PolicyConfigured
            ? "Not configured."
            : !settings.Enabled
                ? "Configured as disabled."
                : $"Enabled: {DescribeComboValue(MaintenanceWindowRepeatSchedule, settings.RepeatScheduleOption)} from {settings.StartDate} {settings.StartTime} for {settings.DurationHours} hours." +
                  (settings.SupportedByCurrentOs ? string.Empty : " This Windows build does not apply this policy.");
        UpdateMaintenanceWindowPolicyControl_Changed(this, new RoutedEventArgs());
        updateMaintenanceWindowPolicyLoaded = true;
    }

    private void UpdateMaintenanceWindowPolicyControl_Changed(object sender, RoutedEventArgs e)
    {
        var configured = ConfigureMaintenanceWindowPolicy.IsChecked == true;
        MaintenanceWindowEnabledSwitch.IsEnabled = configured;
        var enabled = configured && MaintenanceWindowEnabledSwitch.IsOn;
        var repeat = ReadComboTag(MaintenanceWindowRepeatSchedule, 1);
        SetControlsEnabled(
            enabled,
            MaintenanceWindowUpdateActions,
            MaintenanceWindowStartDate,
            MaintenanceWindowStartTime,
            MaintenanceWindowDurationHours,
            MaintenanceWindowRepeatSchedule);
        SetControlsEnabled(
            enabled && repeat == 3,
            MaintenanceWindowWeeklySunday,
            MaintenanceWindowWeeklyMonday,
            MaintenanceWindowWeeklyTuesday,
            MaintenanceWindowWeeklyWednesday,
            MaintenanceWindowWeeklyThursday,
            MaintenanceWindowWeeklyFriday,
            MaintenanceWindowWeeklySaturday);
        SetControlsEnabled(
            enabled && repeat == 4,
            MaintenanceWindowMonthlySchedule,
            MaintenanceWindowMonthlyDay,
            MaintenanceWindowMonthlyOccurrence,
            MaintenanceWindowMonthlyDayOfWeek);
    }

    private void UpdateMaintenanceWindowPolicySelection_Changed(object sender, RoutedEventArgs e)
    {
        UpdateMaintenanceWindowPolicyControl_Changed(sender, e);
    }

    private async void SaveMaintenanceWindowPolicyButton_Click(object sender, RoutedEventArgs e)
    {
        var current = updateMaintenanceWindowPolicySettings;
        var requested = new UpdateMaintenanceWindowPolicySettings(
            policyConfigured: ConfigureMaintenanceWindowPolicy.IsChecked == true,
            enabled: MaintenanceWindowEnabledSwitch.IsOn,
            updateActions: ReadComboTag(MaintenanceWindowUpdateActions, 1),
            startDate: FormatDatePickerValue(MaintenanceWindowStartDate),
            startTime: MaintenanceWindowStartTime.Time.ToString(@"hh\:mm", CultureInfo.InvariantCulture),
            durationHours: ReadNumberBox(MaintenanceWindowDurationHours, 2),
            repeatScheduleOption: ReadComboTag(MaintenanceWindowRepeatSchedule, 1),
            weeklySunday: MaintenanceWindowWeeklySunday.IsChecked == true,
            weeklyMonday: MaintenanceWindowWeeklyMonday.IsChecked == true,
            weeklyTuesday: MaintenanceWindowWeeklyTuesday.IsChecked == true,
            weeklyWednesday: MaintenanceWindowWeeklyWednesday.IsChecked == true,
            weeklyThursday: MaintenanceWindowWeeklyThursday.IsChecked == true,
            weeklyFriday: MaintenanceWindowWeeklyFriday.IsChecked == true,
            weeklySaturday: MaintenanceWindowWeeklySaturday.IsChecked == true,
            monthlySchedule: ReadComboTag(MaintenanceWindowMonthlySchedule, 1),
            monthlyDayOfMonth: ReadNumberBox(MaintenanceWindowMonthlyDay, 1),
            monthlyOccurrenceInMonth: ReadComboTag(MaintenanceWindowMonthlyOccurrence, 1),
            monthlyDayOfWeek: ReadComboTag(MaintenanceWindowMonthlyDayOfWeek, 1),
            supportedByCurrentOs: current?.SupportedByCurrentOs ?? false,
            supportText: current?.SupportText ?? string.Empty);

        var dialog = new ContentDialog
        {
            XamlRoot = RootGrid.XamlRoot,
            Title = "Save maintenance-window policy?",
            Content = "This writes the local Windows Update maintenance-window policy. Windows honors it only on supported Windows 11 builds; domain or MDM policy can override it.",
            PrimaryButtonText = "Save policy",
            CloseButtonText = "Cancel",
            DefaultButton = ContentDialogButton.Close
        };
        if (await dialog.ShowAsync() != ContentDialogResult.Primary)
        {
            return;
        }

        var result = await Task.Run(() => new UpdateMaintenanceWindowPolicyConfiguration().Apply(requested));
        ShowUpdateSettingsStatus(result.Result, result.Success ? InfoBarSeverity.Success : InfoBarSeverity.Error);
        updateMaintenanceWindowPolicyLoaded = false;
        await LoadUpdateMaintenanceWindowPolicyAsync();
    }

    private async Task LoadUpdateMaintenanceSchedulerPolicyAsync()
    {
        if (updateMaintenanceSchedulerPolicyLoaded || isWindowClosing)
        {
            return;
        }

        var settings = await ReadUpdateSettingsAsync(() => new UpdateMaintenanceSchedulerPolicyConfiguration().Read(), "Maintenance wake policy", MaintenanceWakePolicySummaryText);
        if (settings is null || isWindowClosing)
        {
            return;
        }

        updateMaintenanceSchedulerPolicySettings = settings;
        SelectComboTag(MaintenanceWakePolicy, settings.WakePolicy ?? -1);
        MaintenanceWakePolicySummaryText.Text = "Automatic Maintenance wake timer policy: " + DescribeComboValue(MaintenanceWakePolicy, settings.WakePolicy) + ".";
        updateMaintenanceSchedulerPolicyLoaded = true;
    }

    private async void SaveMaintenanceWakePolicyButton_Click(object sender, RoutedEventArgs e)
    {
        var requested = new UpdateMaintenanceSchedulerPolicySettings(ToNullablePolicy(ReadComboTag(MaintenanceWakePolicy, -1)));

        var dialog = new ContentDialog
        {
            XamlRoot = RootGrid.XamlRoot,
            Title = "Save maintenance wake policy?",
            Content = "This writes the local Automatic Maintenance policy that decides whether scheduled maintenance, including update installation, may wake the computer.",
            PrimaryButtonText = "Save policy",
            CloseButtonText = "Cancel",
            DefaultButton = ContentDialogButton.Close
        };
        if (await dialog.ShowAsync() != ContentDialogResult.Primary)
        {
            return;
        }

        var result = await Task.Run(() => new UpdateMaintenanceSchedulerPolicyConfiguration().Apply(requested));
        ShowUpdateSettingsStatus(result.Result, result.Success ? InfoBarSeverity.Success : InfoBarSeverity.Error);
        updateMaintenanceSchedulerPolicyLoaded = false;
        await LoadUpdateMaintenanceSchedulerPolicyAsync();
    }

    private async Task LoadDeliveryOptimizationAsync()
    {
        if (deliveryOptimizationLoaded || isWindowClosing)
        {
            return;
        }

        var settings = await ReadUpdateSettingsAsync(() => new DeliveryOptimizationConfiguration().Read(), "Delivery Optimization policy", DeliveryOptimizationSummaryText);
        if (settings is null || isWindowClosing)
        {
            return;
        }

        deliveryOptimizationSettings = settings;
        SelectComboTag(DeliveryOptimizationMode, settings.DownloadMode ?? -1);
        DeliveryOptimizationSummaryText.Text = "Download mode: " + DescribeComboValue(DeliveryOptimizationMode, settings.DownloadMode) + ".";
        deliveryOptimizationLoaded = true;
    }

    private async void SaveDeliveryOptimizationButton_Click(object sender, RoutedEventArgs e)
    {
        var requested = new DeliveryOptimizationSettings(ToNullablePolicy(ReadComboTag(DeliveryOptimizationMode, -1)));

        var dialog = new ContentDialog
        {
            XamlRoot = RootGrid.XamlRoot,
            Title = "Save Delivery Optimization policy?",
            Content = "This writes the local DODownloadMode policy that decides whether Windows may share update downloads with other computers.",
            PrimaryButtonText = "Save policy",
            CloseButtonText = "Cancel",
            DefaultButton = ContentDialogButton.Close
        };
        if (await dialog.ShowAsync() != ContentDialogResult.Primary)
        {
            return;
        }

        var result = await Task.Run(() => new DeliveryOptimizationConfiguration().Apply(requested));
        ShowUpdateSettingsStatus(result.Result, result.Success ? InfoBarSeverity.Success : InfoBarSeverity.Error);
        deliveryOptimizationLoaded = false;
        await LoadDeliveryOptimizationAsync();
    }

    private async Task LoadUpdateServerPolicyAsync()
    {
        if (updateServerPolicyLoaded || isWindowClosing)
        {
            return;
        }

        var settings = await ReadUpdateSettingsAsync(() => new UpdateServerPolicyConfiguration().Read(), "WSUS and update source policy", UpdateServerPolicySummaryText);
        if (settings is null || isWindowClosing)
        {
            return;
        }

        updateServerPolicySettings = settings;
        ConfigureWsusServerPolicy.IsChecked = settings.IntranetServiceConfigured;
        WsusServerTextBox.Text = settings.WsusServer;
        WsusStatusServerTextBox.Text = settings.WsusStatusServer;
        WsusAlternateServerTextBox.Text = settings.AlternateDownloadServer;
        WsusFillEmptyContentUrls.IsChecked = settings.FillEmptyContentUrls;
        WsusDoNotEnforceTlsPinning.IsChecked = settings.DoNotEnforceEnterpriseTlsPinning;
        SelectComboTag(WsusProxyBehaviorPolicy, settings.ProxyBehavior);
        ConfigureWsusTargetGroupPolicy.IsChecked = settings.TargetGroupConfigured;
        WsusTargetGroupTextBox.Text = settings.TargetGroup;
        SelectComboTag(WsusTrustedPublisherPolicy, settings.TrustedPublisherPolicy ?? -1);
        SelectComboTag(WsusInternetFallbackPolicy, settings.DoNotConnectInternetLocationsPolicy ?? -1);
        ConfigureUpdateClassSourcePolicy.IsChecked = settings.UpdateClassSourceConfigured;
        SelectComboTag(FeatureUpdateSourcePolicy, settings.FeatureUpdateSource);
        SelectComboTag(QualityUpdateSourcePolicy, settings.QualityUpdateSource);
        SelectComboTag(DriverUpdateSourcePolicy, settings.DriverUpdateSource);
        SelectComboTag(OtherUpdateSourcePolicy, settings.OtherUpdateSource);
        ConfigureDetectionFrequencyPolicy.IsChecked = settings.DetectionFrequencyConfigured;
        DetectionFrequencyHours.Value = settings.DetectionFrequencyHours;
        UpdateServerPolicySummaryText.Text = (settings.IntranetServiceConfigured
                ? $"Updates come from the WSUS server {settings.WsusServer}."
                : "No WSUS server is configured; updates come from Windows Update.") +
            (settings.DetectionFrequencyConfigured ? $" Windows checks for updates every {settings.DetectionFrequencyHours} hours." : string.Empty);
        UpdateServerPolicyControl_Changed(this, new RoutedEventArgs());
        updateServerPolicyLoaded = true;
    }

    private void UpdateServerPolicyControl_Changed(object sender, RoutedEventArgs e)
    {
        SetControlsEnabled(
            ConfigureWsusServerPolicy.IsChecked == true,
            WsusServerTextBox,
            WsusStatusServerTextBox,
            WsusAlternateServerTextBox,
            WsusFillEmptyContentUrls,
            WsusDoNotEnforceTlsPinning,
            WsusProxyBehaviorPolicy);
        WsusTargetGroupTextBox.IsEnabled = ConfigureWsusTargetGroupPolicy.IsChecked == true;
        SetControlsEnabled(
            ConfigureUpdateClassSourcePolicy.IsChecked == true,
            FeatureUpdateSourcePolicy,
            QualityUpdateSourcePolicy,
            DriverUpdateSourcePolicy,
            OtherUpdateSourcePolicy);
        DetectionFrequencyHours.IsEnabled = ConfigureDetectionFrequencyPolicy.IsChecked == true;
    }

    private async Task LoadUpdateUserPolicyAsync()
    {
        if (updateUserPolicyLoaded || isWindowClosing)
        {
            return;
        }

        var settings = await ReadUpdateSettingsAsync(() => new UpdateUserPolicyConfiguration().Read(), "Current-user Windows Update policy", UpdateUserPolicySummaryText);
        if (settings is null || isWindowClosing)
        {
            return;
        }

        updateUserPolicySettings = settings;
        SelectComboTag(UserRemoveWindowsUpdateFeaturesPolicy, settings.RemoveWindowsUpdateFeaturesPolicy ?? -1);
        SelectComboTag(UserDisableWindowsUpdateAccessPolicy, settings.DisableWindowsUpdateAccessPolicy ?? -1);
        SelectComboTag(UserDisableWindowsUpdateAccessMode, settings.DisableWindowsUpdateAccessMode);
        SelectComboTag(UserHideInstallUpdatesAndShutdownPolicy, settings.HideInstallUpdatesAndShutdownPolicy ?? -1);
        SelectComboTag(UserDefaultShutdownUpdateOptionPolicy, settings.DoNotSetInstallUpdatesAndShutdownDefaultPolicy ?? -1);
        var configured = new[]
        {
            settings.RemoveWindowsUpdateFeaturesPolicy, settings.DisableWindowsUpdateAccessPolicy,
            settings.HideInstallUpdatesAndShutdownPolicy, settings.DoNotSetInstallUpdatesAndShutdownDefaultPolicy
        }.Count(value => value.HasValue);
        UpdateUserPolicySummaryText.Text = configured == 0
            ? "No current-user Windows Update policy is configured."
            : $"{configured} of 4 current-user Windows Update policies are configured.";
        UpdateUserPolicyControl_Changed(this, new RoutedEventArgs());
        updateUserPolicyLoaded = true;
    }

    private void UpdateUserPolicyControl_Changed(object sender, RoutedEventArgs e)
    {
        UserDisableWindowsUpdateAccessMode.IsEnabled = ReadComboTag(UserDisableWindowsUpdateAccessPolicy, -1) == 1;
    }

    private async Task LoadUpdateExperiencePolicyAsync()
    {
        if (updateExperiencePolicyLoaded || isWindowClosing)
        {
            return;
        }

        var settings = await ReadUpdateSettingsAsync(() => new UpdateExperiencePolicyConfiguration().Read(), "Classic update experience policy", UpdateExperiencePolicySummaryText);
        if (settings is null || isWindowClosing)
        {
            return;
        }

        updateExperiencePolicySettings = settings;
        SelectComboTag(HideInstallUpdatesAndShutdownPolicy, settings.HideInstallUpdatesAndShutdownPolicy ?? -1);
        SelectComboTag(DefaultShutdownUpdateOptionPolicy, settings.DoNotSetInstallUpdatesAndShutdownDefaultPolicy ?? -1);
        SelectComboTag(ElevateNonAdminsPolicy, settings.ElevateNonAdminsPolicy ?? -1);
        SelectComboTag(AutoInstallMinorUpdatesPolicy, settings.AutoInstallMinorUpdatesPolicy ?? -1);
        SelectComboTag(RecommendedUpdatesPolicy, settings.IncludeRecommendedUpdatesPolicy ?? -1);
        SelectComboTag(FeaturedSoftwarePolicy, settings.FeaturedSoftwarePolicy ?? -1);
        SelectComboTag(UpdatePowerManagementPolicy, settings.PowerManagementPolicy ?? -1);
        SelectComboTag(DisableDualScanPolicy, settings.DisableDualScanPolicy ?? -1);
        var configured = new[]
        {
            settings.HideInstallUpdatesAndShutdownPolicy, settings.DoNotSetInstallUpdatesAndShutdownDefaultPolicy, settings.ElevateNonAdminsPolicy,
            settings.AutoInstallMinorUpdatesPolicy, settings.IncludeRecommendedUpdatesPolicy, settings.FeaturedSoftwarePolicy,
            settings.PowerManagementPolicy, settings.DisableDualScanPolicy
        }.Count(value => value.HasValue);
        UpdateExperiencePolicySummaryText.Text = configured == 0
            ? "No classic update experience policy is configured."
            : $"{configured} of 8 classic update experience policies are configured.";
        updateExperiencePolicyLoaded = true;
    }

    private static int ReadComboTag(ComboBox comboBox, int fallback)
    {
        return comboBox.SelectedItem is ComboBoxItem { Tag: { } tag } &&
               int.TryParse(tag.ToString(), NumberStyles.Integer, CultureInfo.InvariantCulture, out var value)
            ? value
            : fallback;
    }

    private static void SelectComboTag(ComboBox comboBox, int value)
    {
        comboBox.SelectedItem = FindComboItem(comboBox, value);
    }

    private static ComboBoxItem? FindComboItem(ComboBox comboBox, int value)
    {
        var tag = value.ToString(CultureInfo.InvariantCulture);
        return comboBox.Items.OfType<ComboBoxItem>().FirstOrDefault(item => item.Tag?.ToString() == tag);
    }

    private static string DescribeComboValue(ComboBox comboBox, int? value)
    {
        if (value is null)
        {
            return "Not configured";
        }

        return FindComboItem(comboBox, value.Value)?.Content?.ToString() ?? $"value {value.Value}";
    }

    private static int ReadNumberBox(NumberBox numberBox, int fallback)
    {
        return double.IsNaN(numberBox.Value) ? fallback : (int)Math.Round(numberBox.Value);
    }

    private static int? ToNullablePolicy(int value)
    {
        return value >= 0 ? value : null;
    }

    private static string FormatDatePickerValue(DatePicker datePicker)
    {
        return datePicker.Date.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
    }

    private static bool SetDatePickerValue(DatePicker datePicker, string value)
    {
        if (!DateTime.TryParseExact(value, "yyyy-MM-dd", CultureInfo.InvariantCulture, DateTimeStyles.None, out var date))
        {
            return false;
        }

        datePicker.Date = new DateTimeOffset(date);
        return true;
    }

    private static void SetControlsEnabled(bool enabled, params Control[] controls)
    {
        foreach (var control in controls)
        {
            control.IsEnabled = enabled;
        }
    }
}
