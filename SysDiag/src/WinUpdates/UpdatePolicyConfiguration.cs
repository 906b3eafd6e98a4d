/*
 * Reads, writes and clears Windows Update policy values under the machine-wide WindowsUpdate
 * policy key and its AU subkey. Read turns registry values into an UpdatePolicySettings and fills
 * in defaults where values are absent. Apply checks the pause dates, then opens or creates both
 * keys and writes each group of settings through helpers that either set the values or delete them
 * when the setting is unset. Reset deletes the managed values and leaves both keys in place. Apply
 * and Reset catch any exception and return it as a failed UpdateOperationResult, while Read lets
 * exceptions reach its caller.
 */
using System;
using Microsoft.Win32;
using System.Globalization;

namespace WinUpdates;

public partial class UpdatePolicyConfiguration
{
    /// <summary>
    /// Both paths are under HKEY_LOCAL_MACHINE; the AU subkey is opened as its own key, so each
    /// value name must be paired with the right key handle.
    /// </summary>
    private const string WindowsUpdatePath = @"SOFTWARE\Policies\Microsoft\Windows\WindowsUpdate";
    private const string AutomaticUpdatePath = @"SOFTWARE\Policies\Microsoft\Windows\WindowsUpdate\AU";

    /// <summary>
    /// Opens both keys read-only; either may be null when absent, and the helpers then return null
    /// or an empty string. In that case active hours read as 8 to 17, the install day as 0, the
    /// install time as 3 and the deadline days as 0. The arguments are positional, so their order
    /// must match the UpdatePolicySettings constructor.
    /// </summary>
    public UpdatePolicySettings Read()
    {
        using RegistryKey update = Registry.LocalMachine.OpenSubKey(WindowsUpdatePath);
        using RegistryKey automatic = Registry.LocalMachine.OpenSubKey(AutomaticUpdatePath);
        // A deferral period is reported only when its enable flag is exactly 1. For example,
        // DeferQualityUpdates 0 with a period of 7 gives null, and a flag of 1 with no period
        // value also gives null.
        int? qualityDeferralDays = ReadInteger(update, "DeferQualityUpdates") == 1 ? ReadInteger(update, "DeferQualityUpdatesPeriodInDays") : null;
        int? featureDeferralDays = ReadInteger(update, "DeferFeatureUpdates") == 1 ? ReadInteger(update, "DeferFeatureUpdatesPeriodInDays") : null;
        // A missing deadline or target-release flag reads as false, because null == 1 is false.
        bool qualityDeadlineConfigured = ReadInteger(update, "SetComplianceDeadlineForQU") == 1;
        bool featureDeadlineConfigured = ReadInteger(update, "SetComplianceDeadlineForFU") == 1;
        bool targetReleaseConfigured = ReadInteger(update, "TargetReleaseVersion") == 1;
        // NoAutoUpdate and AUOptions are folded into one nullable code that
        // WriteAutomaticUpdatePolicy turns back into the same pair of values.
        int? automaticUpdatePolicy = this.ReadAutomaticUpdatePolicy(automatic);
        return new UpdatePolicySettings(
            ReadInteger(update, "SetActiveHours") == 1,
            ReadInteger(update, "ActiveHoursStart") ?? 8,
            ReadInteger(update, "ActiveHoursEnd") ?? 17,
            ReadInteger(update, "ExcludeWUDriversInQualityUpdate"),
            ReadInteger(automatic, "NoAutoRebootWithLoggedOnUsers"),
            ReadInteger(update, "SetAllowOptionalContent"),
            ReadInteger(update, "AllowAutoWindowsUpdateDownloadOverMeteredNetwork"),
            ReadInteger(update, "SetDisablePauseUXAccess"),
            ReadInteger(update, "SetDisableUXWUAccess"),
            ReadInteger(update, "SetUpdateNotificationLevel"),
            ReadInteger(update, "SetActiveHoursMaxRange") == 1 ? ReadInteger(update, "ActiveHoursMaxRange") ?? 18 : null,
            ReadInteger(update, "NoUpdateNotificationsDuringActiveHours"),
            ReadInteger(update, "SetEDURestart"),
            ReadInteger(update, "AllowTemporaryEnterpriseFeatureControl"),
            automaticUpdatePolicy,
            ReadInteger(automatic, "AllowMUUpdateService"),
            ReadInteger(automatic, "ScheduledInstallDay") ?? 0,
            ReadInteger(automatic, "ScheduledInstallTime") ?? 3,
            ReadInteger(automatic, "ScheduledInstallEveryWeek") == 1,
            ReadInteger(automatic, "ScheduledInstallFirstWeek") == 1,
            ReadInteger(automatic, "ScheduledInstallSecondWeek") == 1,
            ReadInteger(automatic, "ScheduledInstallThirdWeek") == 1,
            ReadInteger(automatic, "ScheduledInstallFourthWeek") == 1,
            targetReleaseConfigured,
            ReadString(update, "ProductVersion"),
            ReadString(update, "TargetReleaseVersionInfo"),
            ReadInteger(update, "DisableWUfBSafeguards"),
            ReadInteger(update, "ManagePreviewBuildsPolicyValue"),
            ReadInteger(update, "BranchReadinessLevel"),
            qualityDeadlineConfigured,
            ReadInteger(update, "ConfigureDeadlineForQualityUpdates") ?? 0,
            ReadInteger(update, "ConfigureDeadlineGracePeriod") ?? 0,
            ReadInteger(update, "ConfigureDeadlineNoAutoRebootForQualityUpdates") == 1,
            featureDeadlineConfigured,
            ReadInteger(update, "ConfigureDeadlineForFeatureUpdates") ?? 0,
            ReadInteger(update, "ConfigureDeadlineGracePeriodForFeatureUpdates") ?? 0,
            ReadInteger(update, "ConfigureDeadlineNoAutoRebootForFeatureUpdates") == 1,
            ReadString(update, "PauseQualityUpdatesStartTime"),
            ReadString(update, "PauseFeatureUpdatesStartTime"),
            qualityDeferralDays,
            featureDeferralDays);
    }

    /// <summary>
    /// Not transactional: if a write throws partway through, the values already written stay in the
    /// registry, and the failure is reported only through the returned result.
    /// </summary>
    public UpdateOperationResult Apply(UpdatePolicySettings settings)
    {
        // This check is outside the try, so a null argument throws to the caller instead of
        // becoming a failed result.
        ArgumentNullException.ThrowIfNull(settings);
        try
        {
            // Validation runs before CreateSubKey, so a malformed pause date fails before either
            // key is created or any value is written.
            Validate(settings);
            using RegistryKey update = Registry.LocalMachine.CreateSubKey(WindowsUpdatePath, true);
            using RegistryKey automatic = Registry.LocalMachine.CreateSubKey(AutomaticUpdatePath, true);
            // Each helper either writes its values or deletes them, so values left from an earlier
            // Apply do not outlive a setting that has since been cleared.
            this.WriteActiveHours(update, settings);
            this.WriteOptionalInteger(update, "ExcludeWUDriversInQualityUpdate", settings.ExcludeDriversPolicy);
            this.WriteOptionalInteger(automatic, "NoAutoRebootWithLoggedOnUsers", settings.NoAutoRebootWithLoggedOnUsersPolicy);
            this.WriteOptionalInteger(update, "SetAllowOptionalContent", settings.OptionalContentPolicy);
            this.WriteOptionalInteger(update, "AllowAutoWindowsUpdateDownloadOverMeteredNetwork", settings.MeteredDownloadPolicy);
            this.WriteOptionalInteger(update, "SetDisablePauseUXAccess", settings.DisablePauseAccessPolicy);
            this.WriteOptionalInteger(update, "SetDisableUXWUAccess", settings.DisableUpdateUxAccessPolicy);
            this.WriteOptionalInteger(update, "SetUpdateNotificationLevel", settings.NotificationLevelPolicy);
            this.WriteActiveHoursMaxRange(update, settings);
            this.WriteOptionalInteger(update, "NoUpdateNotificationsDuringActiveHours", settings.NotificationActiveHoursOnlyPolicy);
            this.WriteOptionalInteger(update, "SetEDURestart", settings.EduRestartPolicy);
            this.WriteOptionalInteger(update, "AllowTemporaryEnterpriseFeatureControl", settings.TemporaryEnterpriseFeatureControlPolicy);
            this.WriteAutomaticUpdatePolicy(automatic, settings);
            this.WriteOptionalInteger(automatic, "AllowMUUpdateService", settings.AllowMicrosoftUpdateServicePolicy);
            this.WriteTargetRelease(update, settings);
            this.WriteOptionalInteger(update, "DisableWUfBSafeguards", settings.DisableSafeguardsPolicy);
            this.WritePreviewBuilds(update, settings);
            // The quality and feature deadlines share one helper and differ only in the value
            // names passed. For quality updates the grace value is named
            // ConfigureDeadlineGracePeriod, with no suffix.
            this.WriteComplianceDeadline(update, "SetComplianceDeadlineForQU", "ConfigureDeadlineForQualityUpdates", "ConfigureDeadlineGracePeriod", "ConfigureDeadlineNoAutoRebootForQualityUpdates",
                settings.QualityDeadlineConfigured, settings.QualityDeadlineDays, settings.QualityDeadlineGraceDays, settings.QualityDeadlineNoAutoReboot);
            this.WriteComplianceDeadline(update, "SetComplianceDeadlineForFU", "ConfigureDeadlineForFeatureUpdates", "ConfigureDeadlineGracePeriodForFeatureUpdates", "ConfigureDeadlineNoAutoRebootForFeatureUpdates",
                settings.FeatureDeadlineConfigured, settings.FeatureDeadlineDays, settings.FeatureDeadlineGraceDays, settings.FeatureDeadlineNoAutoReboot);
            // The type word is spliced into the value names, so "Quality" yields
            // DeferQualityUpdates, DeferQualityUpdatesPeriodInDays and
            // PauseQualityUpdatesStartTime.
            this.WriteDeferral(update, "Quality", settings.QualityDeferralDays, settings.QualityPauseStartDate);
            this.WriteDeferral(update, "Feature", settings.FeatureDeferralDays, settings.FeaturePauseStartDate);
            return new UpdateOperationResult(true, "Local Windows Update policies saved. Domain or MDM policy can override these values.", false, 0, 0);
        }
        catch (Exception ex)
        {
            // The exception's HResult goes into the fourth field of the result. A validation error
            // arrives here as an ArgumentException whose message is the text given in
            // ValidatePauseDate.
            return new UpdateOperationResult(false, ex.Message, false, ex.HResult, 0);
        }
    }

    /// <summary>
    /// Uses OpenSubKey rather than CreateSubKey, so a missing key comes back as null and
    /// DeleteValue skips it. Reset therefore succeeds on a machine that has neither key, and it
    /// never removes the keys themselves.
    /// </summary>
    public UpdateOperationResult Reset()
    {
        try
        {
            using RegistryKey update = Registry.LocalMachine.OpenSubKey(WindowsUpdatePath, true);
            using RegistryKey automatic = Registry.LocalMachine.OpenSubKey(AutomaticUpdatePath, true);
            DeleteValue(update, "SetActiveHours");
            DeleteValue(update, "ActiveHoursStart");
            DeleteValue(update, "ActiveHoursEnd");
            DeleteValue(update, "ExcludeWUDriversInQualityUpdate");
            DeleteValue(update, "DeferQualityUpdates");
            DeleteValue(update, "DeferQualityUpdatesPeriodInDays");
            DeleteValue(update, "PauseQualityUpdatesStartTime");
            DeleteValue(update, "DeferFeatureUpdates");
            DeleteValue(update, "DeferFeatureUpdatesPeriodInDays");
            DeleteValue(update, "PauseFeatureUpdatesStartTime");
            DeleteValue(automatic, "NoAutoRebootWithLoggedOnUsers");
            DeleteValue(update, "SetAllowOptionalContent");
            DeleteValue(update, "AllowAutoWindowsUpdateDownloadOverMeteredNetwork");
            DeleteValue(update, "SetDisablePauseUXAccess");
            DeleteValue(update, "SetDisableUXWUAccess");
            DeleteValue(update, "SetUpdateNotificationLevel");
            DeleteValue(update, "SetActiveHoursMaxRange");
            DeleteValue(update, "ActiveHoursMaxRange");
            DeleteValue(update, "NoUpdateNotificationsDuringActiveHours");
            DeleteValue(update, "SetEDURestart");
            DeleteValue(update, "AllowTemporaryEnterpriseFeatureControl");
            DeleteValue(automatic, "NoAutoUpdate");
            DeleteValue(automatic, "AUOptions");
            DeleteValue(automatic, "AllowMUUpdateService");
            DeleteValue(automatic, "ScheduledInstallDay");
            DeleteValue(automatic, "ScheduledInstallTime");
            DeleteValue(automatic, "ScheduledInstallEveryWeek");
            DeleteValue(automatic, "ScheduledInstallFirstWeek");
            DeleteValue(automatic, "ScheduledInstallSecondWeek");
            DeleteValue(automatic, "ScheduledInstallThirdWeek");
            DeleteValue(automatic, "ScheduledInstallFourthWeek");
            DeleteValue(update, "TargetReleaseVersion");
            DeleteValue(update, "ProductVersion");
            DeleteValue(update, "TargetReleaseVersionInfo");
            DeleteValue(update, "DisableWUfBSafeguards");
            DeleteValue(update, "ManagePreviewBuildsPolicyValue");
            DeleteValue(update, "BranchReadinessLevel");
            DeleteValue(update, "SetComplianceDeadlineForQU");
            DeleteValue(update, "ConfigureDeadlineForQualityUpdates");
            DeleteValue(update, "ConfigureDeadlineGracePeriod");
            DeleteValue(update, "ConfigureDeadlineNoAutoRebootForQualityUpdates");
            DeleteValue(update, "SetComplianceDeadlineForFU");
            DeleteValue(update, "ConfigureDeadlineForFeatureUpdates");
            DeleteValue(update, "ConfigureDeadlineGracePeriodForFeatureUpdates");
            DeleteValue(update, "ConfigureDeadlineNoAutoRebootForFeatureUpdates");
            return new UpdateOperationResult(true, "The local Windows Update policies managed by SysDiag were reset to Not configured.", false, 0, 0);
        }
        catch (Exception ex)
        {
            return new UpdateOperationResult(false, ex.Message, false, ex.HResult, 0);
        }
    }

    /// <summary>
    /// When active hours are not configured, all three values are removed, so a later Read returns
    /// false with the 8 and 17 defaults.
    /// </summary>
    private void WriteActiveHours(RegistryKey update, UpdatePolicySettings settings)
    {
        if (!settings.ActiveHoursConfigured)
        {
            DeleteValue(update, "SetActiveHours");
            DeleteValue(update, "ActiveHoursStart");
            DeleteValue(update, "ActiveHoursEnd");
            return;
        }
        update.SetValue("SetActiveHours", 1, RegistryValueKind.DWord);
        update.SetValue("ActiveHoursStart", settings.ActiveHoursStart, RegistryValueKind.DWord);
        update.SetValue("ActiveHoursEnd", settings.ActiveHoursEnd, RegistryValueKind.DWord);
    }

    /// <summary>
    /// The enable flag is written when either a period or a pause date is present. With no period
    /// and a pause date, the flag is set to 1 and the period is deleted, so Read then reports that
    /// deferral as null.
    /// </summary>
    private void WriteDeferral(RegistryKey update, string updateType, int? days, string pauseStartDate)
    {
        string daysName = "Defer" + updateType + "Updates";
        string periodName = "Defer" + updateType + "UpdatesPeriodInDays";
        string pauseName = "Pause" + updateType + "UpdatesStartTime";
        // A whitespace-only date counts as absent. A present date is stored trimmed, matching the
        // trimmed form that ValidatePauseDate checked.
        bool hasPauseStartDate = !string.IsNullOrWhiteSpace(pauseStartDate);
        if (!days.HasValue && !hasPauseStartDate)
        {
            DeleteValue(update, daysName);
            DeleteValue(update, periodName);
            DeleteValue(update, pauseName);
            return;
        }
        update.SetValue(daysName, 1, RegistryValueKind.DWord);
        if (days.HasValue) update.SetValue(periodName, days.Value, RegistryValueKind.DWord); else DeleteValue(update, periodName);
        if (hasPauseStartDate) update.SetValue(pauseName, pauseStartDate.Trim(), RegistryValueKind.String); else DeleteValue(update, pauseName);
    }

    /// <summary>
    /// A non-null maximum range writes the enable flag and the range together. On the way back,
    /// Read substitutes 18 when the flag is set but the range value is missing.
    /// </summary>
    private void WriteActiveHoursMaxRange(RegistryKey update, UpdatePolicySettings settings)
    {
        if (!settings.ActiveHoursMaxRangePolicy.HasValue)
        {
            DeleteValue(update, "SetActiveHoursMaxRange");
            DeleteValue(update, "ActiveHoursMaxRange");
            return;
        }
        update.SetValue("SetActiveHoursMaxRange", 1, RegistryValueKind.DWord);
        update.SetValue("ActiveHoursMaxRange", settings.ActiveHoursMaxRangePolicy.Value, RegistryValueKind.DWord);
    }

    /// <summary>
    /// Codes map as follows: null removes everything; 0 sets NoAutoUpdate to 1; any other value
    /// sets NoAutoUpdate to 0 with AUOptions equal to the code. The schedule values are kept only
    /// for code 4, which is also the value Read returns when AUOptions is missing.
    /// </summary>
    private void WriteAutomaticUpdatePolicy(RegistryKey automatic, UpdatePolicySettings settings)
    {
        if (!settings.AutomaticUpdatePolicy.HasValue)
        {
            DeleteValue(automatic, "NoAutoUpdate");
            DeleteValue(automatic, "AUOptions");
            DeleteValue(automatic, "ScheduledInstallDay");
            DeleteValue(automatic, "ScheduledInstallTime");
            DeleteValue(automatic, "ScheduledInstallEveryWeek");
            DeleteValue(automatic, "ScheduledInstallFirstWeek");
            DeleteValue(automatic, "ScheduledInstallSecondWeek");
            DeleteValue(automatic, "ScheduledInstallThirdWeek");
            DeleteValue(automatic, "ScheduledInstallFourthWeek");
            return;
        }
        // Code 0 means automatic updates are off. AUOptions and the schedule are removed so that
        // no stale mode remains beside NoAutoUpdate = 1.
        if (settings.AutomaticUpdatePolicy.Value == 0)
        {
            automatic.SetValue("NoAutoUpdate", 1, RegistryValueKind.DWord);
            DeleteValue(automatic, "AUOptions");
            DeleteValue(automatic, "ScheduledInstallDay");
            DeleteValue(automatic, "ScheduledInstallTime");
            DeleteValue(automatic, "ScheduledInstallEveryWeek");
            DeleteValue(automatic, "ScheduledInstallFirstWeek");
            DeleteValue(automatic, "ScheduledInstallSecondWeek");
            DeleteValue(automatic, "ScheduledInstallThirdWeek");
            DeleteValue(automatic, "ScheduledInstallFourthWeek");
            return;
        }
        automatic.SetValue("NoAutoUpdate", 0, RegistryValueKind.DWord);
        automatic.SetValue("AUOptions", settings.AutomaticUpdatePolicy.Value, RegistryValueKind.DWord);
        // The code is written to AUOptions unchanged, without a range check. Only code 4 keeps a
        // schedule; for example, code 3 deletes all seven schedule values.
        if (settings.AutomaticUpdatePolicy.Value != 4)
        {
            DeleteValue(automatic, "ScheduledInstallDay");
            DeleteValue(automatic, "ScheduledInstallTime");
            DeleteValue(automatic, "ScheduledInstallEveryWeek");
            DeleteValue(automatic, "ScheduledInstallFirstWeek");
            DeleteValue(automatic, "ScheduledInstallSecondWeek");
            DeleteValue(automatic, "ScheduledInstallThirdWeek");
            DeleteValue(automatic, "ScheduledInstallFourthWeek");
            return;
        }
        // Day and time are written as given. The week flags become 1 or 0, and Read treats only 1
        // as true.
        automatic.SetValue("ScheduledInstallDay", settings.ScheduledInstallDay, RegistryValueKind.DWord);
        automatic.SetValue("ScheduledInstallTime", settings.ScheduledInstallTime, RegistryValueKind.DWord);
        automatic.SetValue("ScheduledInstallEveryWeek", settings.ScheduledInstallEveryWeek ? 1 : 0, RegistryValueKind.DWord);
        automatic.SetValue("ScheduledInstallFirstWeek", settings.ScheduledInstallFirstWeek ? 1 : 0, RegistryValueKind.DWord);
        automatic.SetValue("ScheduledInstallSecondWeek", settings.ScheduledInstallSecondWeek ? 1 : 0, RegistryValueKind.DWord);
        automatic.SetValue("ScheduledInstallThirdWeek", settings.ScheduledInstallThirdWeek ? 1 : 0, RegistryValueKind.DWord);
        automatic.SetValue("ScheduledInstallFourthWeek", settings.ScheduledInstallFourthWeek ? 1 : 0, RegistryValueKind.DWord);
    }

    /// <summary>
    /// When target release is configured, both strings must be non-null: Trim on null throws, and
    /// Apply's catch turns that into a failed result after the earlier groups have already been
    /// written.
    /// </summary>
    private void WriteTargetRelease(RegistryKey update, UpdatePolicySettings settings)
    {
        if (!settings.TargetReleaseConfigured)
        {
            DeleteValue(update, "TargetReleaseVersion");
            DeleteValue(update, "ProductVersion");
            DeleteValue(update, "TargetReleaseVersionInfo");
            return;
        }
        update.SetValue("TargetReleaseVersion", 1, RegistryValueKind.DWord);
        update.SetValue("ProductVersion", settings.TargetProductVersion.Trim(), RegistryValueKind.String);
        update.SetValue("TargetReleaseVersionInfo", settings.TargetReleaseVersion.Trim(), RegistryValueKind.String);
    }

    /// <summary>
    /// BranchReadinessLevel is kept only when the preview-builds policy is 2. Any other value, null
    /// included, deletes it, even if a level is set.
    /// </summary>
    private void WritePreviewBuilds(RegistryKey update, UpdatePolicySettings settings)
    {
        this.WriteOptionalInteger(update, "ManagePreviewBuildsPolicyValue", settings.PreviewBuildsPolicy);
        if (settings.PreviewBuildsPolicy == 2) this.WriteOptionalInteger(update, "BranchReadinessLevel", settings.BranchReadinessLevel);
        else DeleteValue(update, "BranchReadinessLevel");
    }

    /// <summary>
    /// The deadline and grace days are written without a range check. The no-auto-reboot flag is
    /// always written as 1 or 0 while the deadline is configured, and all four values are removed
    /// when it is not.
    /// </summary>
    private void WriteComplianceDeadline(RegistryKey update, string enabledName, string deadlineName, string graceName, string noAutoRebootName,
        bool configured, int deadlineDays, int graceDays, bool noAutoReboot)
    {
        if (!configured)
        {
            DeleteValue(update, enabledName);
            DeleteValue(update, deadlineName);
            DeleteValue(update, graceName);
            DeleteValue(update, noAutoRebootName);
            return;
        }
        update.SetValue(enabledName, 1, RegistryValueKind.DWord);
        update.SetValue(deadlineName, deadlineDays, RegistryValueKind.DWord);
        update.SetValue(graceName, graceDays, RegistryValueKind.DWord);
        update.SetValue(noAutoRebootName, noAutoReboot ? 1 : 0, RegistryValueKind.DWord);
    }

    /// <summary>
    /// Null means "not configured" and deletes the value instead of writing 0.
    /// </summary>
    private void WriteOptionalInteger(RegistryKey key, string name, int? value)
    {
        if (value.HasValue)
        {
            key.SetValue(name, value.Value, RegistryValueKind.DWord);
            return;
        }
        DeleteValue(key, name);
    }

    /// <summary>
    /// Only the two pause dates are checked here; every other value is written without range
    /// checks.
    /// </summary>
    private static void Validate(UpdatePolicySettings settings)
    {
        ValidatePauseDate(settings.QualityPauseStartDate, nameof(settings.QualityPauseStartDate));
        ValidatePauseDate(settings.FeaturePauseStartDate, nameof(settings.FeaturePauseStartDate));
    }

    private static void ValidatePauseDate(string value, string name)
    {
        if (string.IsNullOrWhiteSpace(value)) return;
        // The format is exact: a four-digit year, a two-digit month and a two-digit day joined by
        // hyphens. A single-digit month or day, or any other separator, is rejected. The parsed
        // value is discarded because the trimmed string itself is what gets stored.
        if (!DateTime.TryParseExact(value.Trim(), "yyyy-MM-dd", CultureInfo.InvariantCulture, DateTimeStyles.None, out _)) throw new ArgumentException("Pause start date must use yyyy-MM-dd.", name);
    }

    /// <summary>
    /// A DWORD value converts directly, and a string value is parsed as a number. A non-numeric
    /// string makes Convert.ToInt32 throw, which in Read reaches the caller because Read has no
    /// catch.
    /// </summary>
    private static int? ReadInteger(RegistryKey key, string name)
    {
        object value = key?.GetValue(name);
        return value == null ? null : Convert.ToInt32(value);
    }

    /// <summary>
    /// This is the inverse of WriteAutomaticUpdatePolicy: NoAutoUpdate 1 gives code 0.
    /// </summary>
    private int? ReadAutomaticUpdatePolicy(RegistryKey automatic)
    {
        int? noAuto = ReadInteger(automatic, "NoAutoUpdate");
        if (noAuto == 1)
        {
            return 0;
        }
        // NoAutoUpdate 0 gives the stored AUOptions, or 4 when AUOptions is missing. A missing
        // NoAutoUpdate, or any value other than 0 or 1, gives null.
        return noAuto == 0 ? ReadInteger(automatic, "AUOptions") ?? 4 : null;
    }

    /// <summary>
    /// Never returns null: a missing key or value yields an empty string, so callers cannot tell
    /// absent from empty.
    /// </summary>
    private static string ReadString(RegistryKey key, string name)
    {
        return key?.GetValue(name)?.ToString() ?? string.Empty;
    }

    /// <summary>
    /// Passing false makes deleting an absent value a no-op instead of an error, and a null key is
    /// skipped, so the clearing helpers can run on a partly configured machine.
    /// </summary>
    private static void DeleteValue(RegistryKey key, string name)
    {
        key?.DeleteValue(name, false);
    }
}
