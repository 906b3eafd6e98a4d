/*
 * Three button handlers save local Windows Update policy choices from the page. Each one reads its
 * controls into a settings record and asks for confirmation in a dialog. If the user agrees, it
 * applies the record through a configuration object on a thread-pool thread. Back on the UI
 * thread, it shows the result in the status bar, clears the section's loaded flag and awaits the
 * section's load method. The handlers share no state beyond those flags and the status display.
 */
using WinUpdates;
using Microsoft.UI;
using Microsoft.UI.Windowing;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Animation;
using Windows.ApplicationModel.DataTransfer;
using Windows.Storage.Pickers;
using WinRT.Interop;

namespace Selmeren.SysDiag;

public sealed partial class MainWindow : Window
{
    /// <summary>
    /// Every control is read before the confirmation dialog opens, so the record that gets applied
    /// holds the values shown when the button was clicked.
    /// </summary>
    private async void SaveUpdatePolicyButton_Click(object sender, RoutedEventArgs e)
    {
        // Every value read here with -1 is tested with >= 0 when the record is built. A -1 result
        // is therefore passed as null, while a tag such as 1 is passed as 1.
        var driverUpdates = ReadComboTag(DriverUpdatePolicy, -1);
        var signedInRestart = ReadComboTag(SignedInRestartPolicy, -1);
        var optionalContent = ReadComboTag(OptionalContentPolicy, -1);
        var meteredDownload = ReadComboTag(MeteredDownloadPolicy, -1);
        var pauseUpdatesAccess = ReadComboTag(PauseUpdatesAccessPolicy, -1);
        var windowsUpdateUxAccess = ReadComboTag(WindowsUpdateUxAccessPolicy, -1);
        var notificationLevel = ReadComboTag(UpdateNotificationLevelPolicy, -1);
        // This value is used only when ConfigureActiveHoursMaxRange is checked; otherwise the
        // record gets null, whatever the box holds.
        var activeHoursMaxRange = ReadNumberBox(ActiveHoursMaxRangePolicy, 18);
        var notificationActiveHoursOnly = ReadComboTag(NotificationActiveHoursOnlyPolicy, -1);
        var eduRestart = ReadComboTag(EduRestartPolicy, -1);
        var temporaryEnterpriseFeatureControl = ReadComboTag(TemporaryEnterpriseFeatureControlPolicy, -1);
        var automaticUpdate = ReadComboTag(AutomaticUpdatePolicy, -1);
        var microsoftUpdateService = ReadComboTag(MicrosoftUpdateServicePolicy, -1);
        // The scheduled install day and time are not mapped to null. They are passed as read, with
        // 0 and 3 as the values given to the read helpers.
        var scheduledInstallDay = ReadComboTag(ScheduledInstallDayPolicy, 0);
        var scheduledInstallTime = ReadNumberBox(ScheduledInstallTimePolicy, 3);
        // IsChecked is a nullable bool, so comparing with true turns an unset or indeterminate box
        // into false. The other checkbox reads below work the same way.
        var everyWeek = ScheduledInstallEveryWeekPolicy.IsChecked == true;
        var disableSafeguards = ReadComboTag(DisableSafeguardsPolicy, -1);
        var previewBuilds = ReadComboTag(PreviewBuildsPolicy, -1);
        // This value reaches the record only when previewBuilds is exactly 2. Any other
        // previewBuilds value gives null here, whatever this combo shows.
        var branchReadinessLevel = ReadComboTag(BranchReadinessLevelPolicy, 8);
        var activeHoursStart = ReadNumberBox(UpdateActiveHoursStart, 8);
        var activeHoursEnd = ReadNumberBox(UpdateActiveHoursEnd, 17);
        // The deferral day counts are passed only when their Configure boxes are checked. The
        // deadline day counts are always passed, alongside their own Configure flags.
        var qualityDeferralDays = ReadNumberBox(QualityDeferralDays, 0);
        var featureDeferralDays = ReadNumberBox(FeatureDeferralDays, 0);
        var qualityDeadlineDays = ReadNumberBox(QualityDeadlineDays, 0);
        var qualityDeadlineGraceDays = ReadNumberBox(QualityDeadlineGraceDays, 0);
        var featureDeadlineDays = ReadNumberBox(FeatureDeadlineDays, 0);
        var featureDeadlineGraceDays = ReadNumberBox(FeatureDeadlineGraceDays, 0);

        // The arguments are positional, so their order must match the record's parameter order.
        // Swapping two same-typed arguments would still compile. When everyWeek is true, all four
        // single-week flags are forced to false. The target version texts are trimmed, and an
        // unchecked pause start becomes an empty string.
        var requested = new UpdatePolicySettings(
            ConfigureUpdateActiveHours.IsChecked == true,
            activeHoursStart,
            activeHoursEnd,
            driverUpdates >= 0 ? driverUpdates : null,
            signedInRestart >= 0 ? signedInRestart : null,
            optionalContent >= 0 ? optionalContent : null,
            meteredDownload >= 0 ? meteredDownload : null,
            pauseUpdatesAccess >= 0 ? pauseUpdatesAccess : null,
            windowsUpdateUxAccess >= 0 ? windowsUpdateUxAccess : null,
            notificationLevel >= 0 ? notificationLevel : null,
            ConfigureActiveHoursMaxRange.IsChecked == true ? activeHoursMaxRange : null,
            notificationActiveHoursOnly >= 0 ? notificationActiveHoursOnly : null,
            eduRestart >= 0 ? eduRestart : null,
            temporaryEnterpriseFeatureControl >= 0 ? temporaryEnterpriseFeatureControl : null,
            automaticUpdate >= 0 ? automaticUpdate : null,
            microsoftUpdateService >= 0 ? microsoftUpdateService : null,
            scheduledInstallDay,
            scheduledInstallTime,
            everyWeek,
            !everyWeek && ScheduledInstallFirstWeekPolicy.IsChecked == true,
            !everyWeek && ScheduledInstallSecondWeekPolicy.IsChecked == true,
            !everyWeek && ScheduledInstallThirdWeekPolicy.IsChecked == true,
            !everyWeek && ScheduledInstallFourthWeekPolicy.IsChecked == true,
            ConfigureTargetRelease.IsChecked == true,
            TargetUpdateProductVersion.Text.Trim(),
            TargetUpdateReleaseVersion.Text.Trim(),
            disableSafeguards >= 0 ? disableSafeguards : null,
            previewBuilds >= 0 ? previewBuilds : null,
            previewBuilds == 2 ? branchReadinessLevel : null,
            ConfigureQualityDeadline.IsChecked == true,
            qualityDeadlineDays,
            qualityDeadlineGraceDays,
            QualityDeadlineNoAutoReboot.IsChecked == true,
            ConfigureFeatureDeadline.IsChecked == true,
            featureDeadlineDays,
            featureDeadlineGraceDays,
            FeatureDeadlineNoAutoReboot.IsChecked == true,
            ConfigureQualityPauseStart.IsChecked == true ? FormatDatePickerValue(QualityPauseStartDate) : string.Empty,
            ConfigureFeaturePauseStart.IsChecked == true ? FormatDatePickerValue(FeaturePauseStartDate) : string.Empty,
            ConfigureQualityDeferral.IsChecked == true ? qualityDeferralDays : null,
            ConfigureFeatureDeferral.IsChecked == true ? featureDeferralDays : null);

        // With DefaultButton set to Close, pressing Enter picks Cancel, so saving needs an
        // explicit press of Save policy.
        var dialog = new ContentDialog
        {
            XamlRoot = RootGrid.XamlRoot,
            Title = "Save local Windows Update policy?",
            Content = "These settings are written to the documented computer policy registry paths. Existing domain or MDM management can override them.",
            PrimaryButtonText = "Save policy",
            CloseButtonText = "Cancel",
            DefaultButton = ContentDialogButton.Close
        };

        // ConfigureAwait(true) resumes on the UI thread, which the control and dialog calls after
        // this await need.
        var consent = await dialog.ShowAsync().AsTask().ConfigureAwait(true);
        // Cancel, or closing the dialog any other way, gives a result other than Primary and
        // returns before anything is applied.
        if (consent != ContentDialogResult.Primary)
        {
            return;
        }

        // Apply runs on a thread-pool thread so the window stays responsive. The await then comes
        // back to the UI thread for the status update.
        var result = await Task.Run(() => new UpdatePolicyConfiguration().Apply(requested)).ConfigureAwait(true);

        // The Result text is shown as returned; only the Success flag chooses between the success
        // and error severities.
        ShowUpdateSettingsStatus(result.Result, result.Success ? InfoBarSeverity.Success : InfoBarSeverity.Error);
        // The loaded flag is cleared first, so the section counts as not loaded when
        // LoadUpdatePolicyAsync is awaited to redisplay it.
        updatePolicyLoaded = false;
        await LoadUpdatePolicyAsync().ConfigureAwait(true);
    }

    /// <summary>
    /// This handler uses named arguments, so the mapping from each control to its record field can
    /// be checked line by line. ToNullablePolicy is applied to the results of the -1 combo reads.
    /// The grace minute values are passed whatever their matching combo holds.
    /// </summary>
    private async void SaveRestartNotificationPolicyButton_Click(object sender, RoutedEventArgs e)
    {
        // The scheduled warning hours and imminent warning minutes come from combo tags rather
        // than number boxes, with 4 and 15 passed to the read helper.
        var requested = new UpdateRestartNotificationPolicySettings(
            AlwaysAutoRebootPolicyEnabled: ToNullablePolicy(ReadComboTag(AlwaysAutoRebootPolicy, -1)),
            AlwaysAutoRebootGraceMinutes: ReadNumberBox(AlwaysAutoRebootMinutes, 15),
            RebootRelaunchPolicyEnabled: ToNullablePolicy(ReadComboTag(RebootRelaunchPolicy, -1)),
            RebootRelaunchGraceMinutes: ReadNumberBox(RebootRelaunchMinutes, 10),
            RebootWarningPolicyEnabled: ToNullablePolicy(ReadComboTag(RebootWarningPolicy, -1)),
            RebootWarningGraceMinutes: ReadNumberBox(RebootWarningMinutes, 5),
            RescheduleWaitPolicyEnabled: ToNullablePolicy(ReadComboTag(RescheduleWaitPolicy, -1)),
            RescheduleWaitGraceMinutes: ReadNumberBox(RescheduleWaitMinutes, 10),
            RequiredRestartDismissalPolicyEnabled: ToNullablePolicy(ReadComboTag(RequiredRestartDismissalPolicy, -1)),
            AutoRestartNotificationSchedulePolicyEnabled: ToNullablePolicy(ReadComboTag(AutoRestartNotificationSchedulePolicy, -1)),
            DisableAutoRestartNotificationsPolicyEnabled: ToNullablePolicy(ReadComboTag(DisableAutoRestartNotificationsPolicy, -1)),
            ConfigureScheduledNotificationValues: ConfigureRestartWarningSchedule.IsChecked == true,
            ScheduledWarningHours: ReadComboTag(ScheduleRestartWarningHours, 4),
            ScheduledImminentWarningMinutes: ReadComboTag(ScheduleImminentRestartWarningMinutes, 15));

        // This dialog has the same Cancel-by-default layout as the first handler's, with wording
        // for restart notifications.
        var dialog = new ContentDialog
        {
            XamlRoot = RootGrid.XamlRoot,
            Title = "Save restart notification policy?",
            Content = "This writes the local Windows Update restart notification policy values under the documented computer policy registry paths.",
            PrimaryButtonText = "Save policy",
            CloseButtonText = "Cancel",
            DefaultButton = ContentDialogButton.Close
        };

        var consent = await dialog.ShowAsync().AsTask().ConfigureAwait(true);
        if (consent != ContentDialogResult.Primary)
        {
            return;
        }

        // As in the first handler, the apply work runs on a thread-pool thread, and the UI update
        // follows on the UI thread.
        var result = await Task.Run(() => new UpdateRestartNotificationPolicyConfiguration().Apply(requested)).ConfigureAwait(true);

        ShowUpdateSettingsStatus(result.Result, result.Success ? InfoBarSeverity.Success : InfoBarSeverity.Error);
        // Only the restart notification section is marked unloaded and reloaded here.
        updateRestartNotificationPolicyLoaded = false;
        await LoadUpdateRestartNotificationPolicyAsync().ConfigureAwait(true);
    }

    /// <summary>
    /// All eight values pass through ToNullablePolicy and are named, in the same way as the restart
    /// notification handler.
    /// </summary>
    private async void SaveUpdateExperiencePolicyButton_Click(object sender, RoutedEventArgs e)
    {
        var requested = new UpdateExperiencePolicySettings(
            HideInstallUpdatesAndShutdownPolicy: ToNullablePolicy(ReadComboTag(HideInstallUpdatesAndShutdownPolicy, -1)),
            DefaultShutdownSelectedState: ToNullablePolicy(ReadComboTag(DefaultShutdownUpdateOptionPolicy, -1)),
            ElevateNonAdmins: ToNullablePolicy(ReadComboTag(ElevateNonAdminsPolicy, -1)),
            AllowAutomaticFixedOsUpdates: ToNullablePolicy(ReadComboTag(AutoInstallMinorUpdatesPolicy, -1)),
            IncludeRecommendedUpdates: ToNullablePolicy(ReadComboTag(RecommendedUpdatesPolicy, -1)),
            DisableFeaturedSoftware: ToNullablePolicy(ReadComboTag(FeaturedSoftwarePolicy, -1)),
            ManagePreviewBuildsPolicyValue: ToNullablePolicy(ReadComboTag(UpdatePowerManagementPolicy, -1)),
            DisableDualScan: ToNullablePolicy(ReadComboTag(DisableDualScanPolicy, -1)));

        // The dialog warns that these values can make the Windows Update Agent settings read-only,
        // which is why this handler reloads that section as well.
        var dialog = new ContentDialog
        {
            XamlRoot = RootGrid.XamlRoot,
            Title = "Save classic update experience policy?",
            Content = "This writes classic local computer policy values from WindowsUpdate.admx. These settings can make the Windows Update Agent settings above read-only.",
            PrimaryButtonText = "Save policy",
            CloseButtonText = "Cancel",
            DefaultButton = ContentDialogButton.Close
        };

        var consent = await dialog.ShowAsync().AsTask().ConfigureAwait(true);
        if (consent != ContentDialogResult.Primary)
        {
            return;
        }

        var result = await Task.Run(() => new UpdateExperiencePolicyConfiguration().Apply(requested)).ConfigureAwait(true);

        ShowUpdateSettingsStatus(result.Result, result.Success ? InfoBarSeverity.Success : InfoBarSeverity.Error);
        // Two flags are cleared because two sections are reloaded after this save.
        updateExperiencePolicyLoaded = false;
        updateSettingsLoaded = false;
        // The two loads run one after the other. The automatic update settings load starts only
        // after the experience policy load has finished.
        await LoadUpdateExperiencePolicyAsync().ConfigureAwait(true);
        await LoadAutomaticUpdateSettingsAsync().ConfigureAwait(true);
    }
}
