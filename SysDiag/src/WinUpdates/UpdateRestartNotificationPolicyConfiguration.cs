/*
 * Maps a settings record to and from DWORD values under the machine WindowsUpdate policy key and
 * its AU subkey. Read opens both keys read-only, accepts missing keys or values and fills in
 * default minute and hour counts where a number is absent. Apply validates the whole record first,
 * then opens or creates the keys and writes each policy as a switch value plus a companion value,
 * deleting the values of any null policy so that they read back as not configured. Reset deletes
 * every value the class manages but leaves the keys. Both report registry and validation errors as
 * failed results; only a null settings argument to Apply throws.
 */
using Microsoft.Win32;

namespace WinUpdates;

/// <summary>
/// Reads and changes the Windows Update restart-notification policies
/// stored in the machine policy registry keys.
/// </summary>
public partial class UpdateRestartNotificationPolicyConfiguration {
    const string WindowsUpdatePath =
        @"SOFTWARE\Policies\Microsoft\Windows\WindowsUpdate";
    /// <summary>
    /// The four timed reboot policies live under this AU subkey; the notification and
    /// warning-schedule policies sit in the parent key.
    /// </summary>
    const string AutomaticUpdatePath = WindowsUpdatePath + @"\AU";

    public UpdateRestartNotificationPolicySettings Read() {
        // OpenSubKey returns null for a missing key, and ReadInteger turns a null key into null,
        // so an unconfigured machine reads as null switches with default numbers.
        using var update = Registry.LocalMachine.OpenSubKey(WindowsUpdatePath);
        using var automatic = Registry.LocalMachine.OpenSubKey(AutomaticUpdatePath);
        // For the dismissal and notification-schedule entries, a switch of 1 yields the companion
        // value (default 1 and 15), while any other switch value, including 0 or null, is passed
        // through unchanged. This matches WriteOptionalEnumPolicy, where 0 means switch 0 with no
        // companion. The restart-warning flag becomes true only when its stored value is exactly
        // 1.
        return new UpdateRestartNotificationPolicySettings(
            ReadInteger(automatic, "AlwaysAutoRebootAtScheduledTime"),
            ReadInteger(automatic, "AlwaysAutoRebootAtScheduledTimeMinutes") ?? 15,
            ReadInteger(automatic, "RebootRelaunchTimeoutEnabled"),
            ReadInteger(automatic, "RebootRelaunchTimeout") ?? 10,
            ReadInteger(automatic, "RebootWarningTimeoutEnabled"),
            ReadInteger(automatic, "RebootWarningTimeout") ?? 5,
            ReadInteger(automatic, "RescheduleWaitTimeEnabled"),
            ReadInteger(automatic, "RescheduleWaitTime") ?? 10,
            ReadInteger(update, "SetAutoRestartRequiredNotificationDismissal") == 1
                ? ReadInteger(update, "AutoRestartRequiredNotificationDismissal") ?? 1
                : ReadInteger(update, "SetAutoRestartRequiredNotificationDismissal"),
            ReadInteger(update, "SetAutoRestartNotificationConfig") == 1
                ? ReadInteger(update, "AutoRestartNotificationSchedule") ?? 15
                : ReadInteger(update, "SetAutoRestartNotificationConfig"),
            ReadInteger(update, "SetAutoRestartNotificationDisable"),
            ReadInteger(update, "SetRestartWarningSchd") == 1,
            ReadInteger(update, "ScheduleRestartWarning") ?? 4,
            ReadInteger(update, "ScheduleImminentRestartWarning") ?? 15);
    }

    public UpdateOperationResult Apply(
        UpdateRestartNotificationPolicySettings settings) {
        // A null argument throws here, outside the try, rather than producing a failed result.
        ArgumentNullException.ThrowIfNull(settings);
        try {
            // Validation runs before any key is opened, so an invalid record leaves the registry
            // untouched.
            Validate(settings);
            // CreateSubKey opens the key if it exists or creates it, so Apply also works on a
            // machine without these policy keys.
            using var update = Registry.LocalMachine.CreateSubKey(
                WindowsUpdatePath, writable: true);
            using var automatic = Registry.LocalMachine.CreateSubKey(
                AutomaticUpdatePath, writable: true);
            // Each writer may delete values as well as set them. The writes are not grouped, so an
            // exception partway through leaves the earlier values in place.
            WriteTimedPolicy(automatic, "AlwaysAutoRebootAtScheduledTime",
                "AlwaysAutoRebootAtScheduledTimeMinutes",
                settings.AlwaysAutoRebootPolicy, settings.AlwaysAutoRebootMinutes);
            WriteTimedPolicy(automatic, "RebootRelaunchTimeoutEnabled",
                "RebootRelaunchTimeout", settings.RebootRelaunchPolicy,
                settings.RebootRelaunchMinutes);
            WriteTimedPolicy(automatic, "RebootWarningTimeoutEnabled",
                "RebootWarningTimeout", settings.RebootWarningPolicy,
                settings.RebootWarningMinutes);
            WriteTimedPolicy(automatic, "RescheduleWaitTimeEnabled",
                "RescheduleWaitTime", settings.RescheduleWaitPolicy,
                settings.RescheduleWaitMinutes);
            WriteOptionalEnumPolicy(update, "SetAutoRestartRequiredNotificationDismissal",
                "AutoRestartRequiredNotificationDismissal",
                settings.RequiredRestartDismissalPolicy);
            WriteOptionalEnumPolicy(update, "SetAutoRestartNotificationConfig",
                "AutoRestartNotificationSchedule",
                settings.AutoRestartNotificationSchedulePolicy);
            WriteOptionalInteger(update, "SetAutoRestartNotificationDisable",
                settings.DisableAutoRestartNotificationsPolicy);
            WriteRestartWarningSchedule(update, settings);
            return new UpdateOperationResult(true,
                "Windows Update restart-notification policies saved. " +
                "Domain or MDM policy can override these values.");
        } catch (Exception ex) {
            return new UpdateOperationResult(false, ex.Message,
                HResult: ex.HResult);
        }
    }

    public UpdateOperationResult Reset() {
        try {
            // OpenSubKey is used here rather than CreateSubKey, so a missing key stays null, its
            // deletes do nothing, and resetting an unconfigured machine succeeds without creating
            // keys.
            using var update = Registry.LocalMachine.OpenSubKey(
                WindowsUpdatePath, writable: true);
            using var automatic = Registry.LocalMachine.OpenSubKey(
                AutomaticUpdatePath, writable: true);
            DeleteManagedValues(update, automatic);
            return new UpdateOperationResult(true,
                "Windows Update restart-notification policies were reset to Not configured.");
        } catch (Exception ex) {
            return new UpdateOperationResult(false, ex.Message,
                HResult: ex.HResult);
        }
    }

    /// <summary>
    /// Null removes both values; 1 writes the switch and the minutes; any other validated value (0)
    /// writes the switch and removes the minutes, so policy 0 with 30 minutes leaves only the
    /// switch at 0.
    /// </summary>
    static void WriteTimedPolicy(RegistryKey key, string policyName,
        string minutesName, int? policy, int minutes) {
        if (policy is null) {
            DeleteValue(key, policyName);
            DeleteValue(key, minutesName);
            return;
        }
        key.SetValue(policyName, policy.Value, RegistryValueKind.DWord);
        if (policy.Value == 1) {
            key.SetValue(minutesName, minutes, RegistryValueKind.DWord);
        } else {
            DeleteValue(key, minutesName);
        }
    }

    /// <summary>
    /// Packs one nullable value into a switch plus a companion: null removes both, 0 sets the
    /// switch to 0 and removes the companion, and any other value sets the switch to 1 and stores
    /// the value, so 30 gives switch 1 and companion 30.
    /// </summary>
    static void WriteOptionalEnumPolicy(RegistryKey key, string policyName,
        string valueName, int? value) {
        if (value is null) {
            DeleteValue(key, policyName);
            DeleteValue(key, valueName);
            return;
        }
        key.SetValue(policyName, value.Value == 0 ? 0 : 1,
            RegistryValueKind.DWord);
        if (value.Value == 0) {
            DeleteValue(key, valueName);
        } else {
            key.SetValue(valueName, value.Value, RegistryValueKind.DWord);
        }
    }

    /// <summary>
    /// Here the on/off state is a bool: false removes all three values, and true writes switch 1
    /// with both numbers, which Validate has already limited to the allowed sets.
    /// </summary>
    static void WriteRestartWarningSchedule(RegistryKey update,
        UpdateRestartNotificationPolicySettings settings) {
        if (!settings.RestartWarningScheduleConfigured) {
            DeleteValue(update, "SetRestartWarningSchd");
            DeleteValue(update, "ScheduleRestartWarning");
            DeleteValue(update, "ScheduleImminentRestartWarning");
            return;
        }
        update.SetValue("SetRestartWarningSchd", 1, RegistryValueKind.DWord);
        update.SetValue("ScheduleRestartWarning",
            settings.ScheduleRestartWarningHours, RegistryValueKind.DWord);
        update.SetValue("ScheduleImminentRestartWarning",
            settings.ScheduleImminentRestartWarningMinutes,
            RegistryValueKind.DWord);
    }

    /// <summary>
    /// Deletes the same names the writers set, and tolerates a null key for either path.
    /// </summary>
    static void DeleteManagedValues(RegistryKey? update,
        RegistryKey? automatic) {
        DeleteValue(automatic, "AlwaysAutoRebootAtScheduledTime");
        DeleteValue(automatic, "AlwaysAutoRebootAtScheduledTimeMinutes");
        DeleteValue(automatic, "RebootRelaunchTimeoutEnabled");
        DeleteValue(automatic, "RebootRelaunchTimeout");
        DeleteValue(automatic, "RebootWarningTimeoutEnabled");
        DeleteValue(automatic, "RebootWarningTimeout");
        DeleteValue(automatic, "RescheduleWaitTimeEnabled");
        DeleteValue(automatic, "RescheduleWaitTime");
        DeleteValue(update, "SetAutoRestartRequiredNotificationDismissal");
        DeleteValue(update, "AutoRestartRequiredNotificationDismissal");
        DeleteValue(update, "SetAutoRestartNotificationConfig");
        DeleteValue(update, "AutoRestartNotificationSchedule");
        DeleteValue(update, "SetAutoRestartNotificationDisable");
        DeleteValue(update, "SetRestartWarningSchd");
        DeleteValue(update, "ScheduleRestartWarning");
        DeleteValue(update, "ScheduleImminentRestartWarning");
    }

    /// <summary>
    /// GetValue is called once for the null check and again for the conversion. Convert.ToInt32
    /// unboxes a DWORD's int, and a non-numeric string value throws, which Read does not catch.
    /// </summary>
    static int? ReadInteger(RegistryKey? key, string name) =>
        key?.GetValue(name) is null
            ? null
            : Convert.ToInt32(key.GetValue(name));

    /// <summary>
    /// Null removes the value; otherwise it is stored as a DWORD with no companion value.
    /// </summary>
    static void WriteOptionalInteger(RegistryKey key, string name, int? value) {
        if (value is null) DeleteValue(key, name);
        else key.SetValue(name, value.Value, RegistryValueKind.DWord);
    }

    /// <summary>
    /// throwOnMissingValue: false makes deleting an absent value a no-op, and the null-conditional
    /// skips a missing key.
    /// </summary>
    static void DeleteValue(RegistryKey? key, string name) =>
        key?.DeleteValue(name, throwOnMissingValue: false);

    /// <summary>
    /// Minute ranges are checked even when their switch is null or 0 and the minutes will not be
    /// written, so a record must still hold in-range numbers, such as Read's defaults of 15, 10, 5
    /// and 10.
    /// </summary>
    static void Validate(UpdateRestartNotificationPolicySettings settings) {
        ValidateSwitch(settings.AlwaysAutoRebootPolicy, nameof(settings.AlwaysAutoRebootPolicy));
        ValidateSwitch(settings.RebootRelaunchPolicy, nameof(settings.RebootRelaunchPolicy));
        ValidateSwitch(settings.RebootWarningPolicy, nameof(settings.RebootWarningPolicy));
        ValidateSwitch(settings.RescheduleWaitPolicy, nameof(settings.RescheduleWaitPolicy));
        ValidateSwitch(settings.DisableAutoRestartNotificationsPolicy,
            nameof(settings.DisableAutoRestartNotificationsPolicy));
        ValidateRange(settings.AlwaysAutoRebootMinutes, 15, 180,
            "Automatic restart delay must be 15 to 180 minutes.");
        ValidateRange(settings.RebootRelaunchMinutes, 1, 1440,
            "Restart re-prompt interval must be 1 to 1440 minutes.");
        ValidateRange(settings.RebootWarningMinutes, 1, 30,
            "Restart warning delay must be 1 to 30 minutes.");
        ValidateRange(settings.RescheduleWaitMinutes, 1, 60,
            "Reschedule wait time must be 1 to 60 minutes.");
        ValidateRestartWarningHours(settings.ScheduleRestartWarningHours);
        ValidateImminentWarningMinutes(settings.ScheduleImminentRestartWarningMinutes);
    }

    static void ValidateSwitch(int? value, string name) {
        // Null passes as not configured; any present value must be exactly 0 or 1.
        if (value.HasValue && value.Value is not (0 or 1)) {
            throw new ArgumentOutOfRangeException(name,
                "Policy switch must be 0 or 1.");
        }
    }

    static void ValidateRange(int value, int minimum, int maximum,
        string message) {
        if (value < minimum || value > maximum) {
            // The exception names the parameter value rather than the settings property; only the
            // message tells which field failed.
            throw new ArgumentOutOfRangeException(nameof(value), message);
        }
    }

    static void ValidateRestartWarningHours(int value) {
        // Read's default of 4 is in this set, so a record read from an unconfigured machine
        // passes.
        if (value is not (2 or 4 or 8 or 12 or 24)) {
            throw new ArgumentOutOfRangeException(nameof(value),
                "Restart reminder warning must be 2, 4, 8, 12, or 24 hours.");
        }
    }

    static void ValidateImminentWarningMinutes(int value) {
        // Read's default of 15 is allowed, so an unconfigured record validates even when the
        // schedule is off.
        if (value is not (15 or 30 or 60)) {
            throw new ArgumentOutOfRangeException(nameof(value),
                "Imminent restart warning must be 15, 30, or 60 minutes.");
        }
    }
}
