/*
 * Maps a settings object onto a fixed set of maintenance-window policy values under the
 * local-machine Windows Update policy key, and back again. Read fills defaults for absent values
 * and adds an OS support check and a text that shows the current version. Apply runs Validate
 * before touching the registry. It then removes every managed value when the policy is not
 * configured. If the policy is configured but not enabled, it writes only the enabled flag.
 * Otherwise it writes all values. Reset deletes the same set of values that the not-configured
 * path of Apply deletes. Failures come back as an UpdateOperationResult rather than exceptions.
 */
using Microsoft.Win32;
using System.Globalization;

namespace WinUpdates;

/// <summary>
/// Reads and applies the local managed Windows Update maintenance-window policy.
/// </summary>
public class UpdateMaintenanceWindowPolicyConfiguration
{
    private const string WindowsUpdatePath =
        @"SOFTWARE\Policies\Microsoft\Windows\WindowsUpdate";

    /// <summary>
    /// Each name here must appear in Read, in WritePolicy and in DeletePolicyElementValues or
    /// DeleteManagedValues, or a value could be written but never read or cleared.
    /// </summary>
    private const string EnabledName = "MaintenanceWindowEnabled";
    private const string UpdateActionsName = "MaintenanceWindowUpdateActions";
    private const string StartDateName = "MaintenanceWindowStartDate";
    private const string StartTimeName = "MaintenanceWindowStartTime";
    private const string DurationHoursName = "MaintenanceWindowDurationHours";
    private const string RepeatScheduleOptionName = "MaintenanceWindowRepeatScheduleOption";
    private const string WeeklySundayName = "MaintenanceWindowWeeklySunday";
    private const string WeeklyMondayName = "MaintenanceWindowWeeklyMonday";
    private const string WeeklyTuesdayName = "MaintenanceWindowWeeklyTuesday";
    private const string WeeklyWednesdayName = "MaintenanceWindowWeeklyWednesday";
    private const string WeeklyThursdayName = "MaintenanceWindowWeeklyThursday";
    private const string WeeklyFridayName = "MaintenanceWindowWeeklyFriday";
    private const string WeeklySaturdayName = "MaintenanceWindowWeeklySaturday";
    private const string MonthlyScheduleName = "MaintenanceWindowMonthlySchedule";
    private const string MonthlyDayOfMonthName = "MaintenanceWindowMonthlyMonthBasedDayOfMonth";
    private const string MonthlyOccurrenceName = "MaintenanceWindowMonthlyWeekBasedOccurrenceInMonth";
    private const string MonthlyDayOfWeekName = "MaintenanceWindowMonthlyWeekBasedDayOfTheWeek";

    /// <summary>
    /// Reads the local Windows Update maintenance-window policy.
    /// </summary>
    public UpdateMaintenanceWindowPolicySettings Read()
    {
        using RegistryKey? update = Registry.LocalMachine.OpenSubKey(WindowsUpdatePath);
        // The presence of this one value decides whether the whole policy counts as configured.
        // The other values are not consulted for that.
        int? enabled = ReadInteger(update, EnabledName);

        // For example, an Enabled DWORD of 0 gives configured true and enabled false, and an
        // absent one gives false and false. Any absent numeric element falls back to the default
        // shown, such as 2 hours. Any weekday whose value is absent or not exactly 1 reads as
        // false.
        return new UpdateMaintenanceWindowPolicySettings(
            policyConfigured: enabled is not null,
            enabled: enabled == 1,
            updateActions: ReadInteger(update, UpdateActionsName) ?? 1,
            startDate: ReadString(update, StartDateName),
            startTime: ReadString(update, StartTimeName),
            durationHours: ReadInteger(update, DurationHoursName) ?? 2,
            repeatScheduleOption: ReadInteger(update, RepeatScheduleOptionName) ?? 1,
            weeklySunday: ReadInteger(update, WeeklySundayName) == 1,
            weeklyMonday: ReadInteger(update, WeeklyMondayName) == 1,
            weeklyTuesday: ReadInteger(update, WeeklyTuesdayName) == 1,
            weeklyWednesday: ReadInteger(update, WeeklyWednesdayName) == 1,
            weeklyThursday: ReadInteger(update, WeeklyThursdayName) == 1,
            weeklyFriday: ReadInteger(update, WeeklyFridayName) == 1,
            weeklySaturday: ReadInteger(update, WeeklySaturdayName) == 1,
            monthlySchedule: ReadInteger(update, MonthlyScheduleName) ?? 1,
            monthlyDayOfMonth: ReadInteger(update, MonthlyDayOfMonthName) ?? 1,
            monthlyOccurrenceInMonth: ReadInteger(update, MonthlyOccurrenceName) ?? 1,
            monthlyDayOfWeek: ReadInteger(update, MonthlyDayOfWeekName) ?? 1,
            supportedByCurrentOs: IsSupportedByCurrentOs(),
            supportText: GetSupportText());
    }

    /// <summary>
    /// Applies the local Windows Update maintenance-window policy.
    /// </summary>
    public UpdateOperationResult Apply(UpdateMaintenanceWindowPolicySettings settings)
    {
        // This check is outside the try, so a null argument throws to the caller instead of
        // returning a failed result.
        ArgumentNullException.ThrowIfNull(settings);

        try
        {
            // Validate runs before the key is created or changed, so invalid settings leave the
            // registry untouched and return a failure result through the catch.
            Validate(settings);

            using RegistryKey update = Registry.LocalMachine.CreateSubKey(
                WindowsUpdatePath,
                writable: true)!;

            // Not configured removes the enabled flag together with every element value. This
            // matches Reset, except that the key is created here if it is missing.
            if (!settings.PolicyConfigured)
            {
                DeleteManagedValues(update);
            }
            else
            {
                WritePolicy(update, settings);
            }

            return new UpdateOperationResult(
                success: true,
                message:
                "Windows Update maintenance-window policy saved. This policy is honored only on supported Windows 11 24H2 and newer builds.",
                restartRequired: false,
                errorCode: 0,
                exitCode: 0);
        }
        catch (Exception exception)
        {
            return new UpdateOperationResult(
                success: false,
                message: exception.Message,
                restartRequired: false,
                errorCode: exception.HResult,
                exitCode: 0);
        }
    }

    /// <summary>
    /// Removes the local Windows Update maintenance-window policy.
    /// </summary>
    public UpdateOperationResult Reset()
    {
        // OpenSubKey does not create the key, and a null key makes each delete a no-op, so Reset
        // on a machine without the key still reports success.
        try
        {
            using RegistryKey? update = Registry.LocalMachine.OpenSubKey(
                WindowsUpdatePath,
                writable: true);

            DeleteManagedValues(update);

            return new UpdateOperationResult(
                success: true,
                message: "Windows Update maintenance-window policy reset to Not configured.",
                restartRequired: false,
                errorCode: 0,
                exitCode: 0);
        }
        catch (Exception exception)
        {
            return new UpdateOperationResult(
                success: false,
                message: exception.Message,
                restartRequired: false,
                errorCode: exception.HResult,
                exitCode: 0);
        }
    }

    private static void WritePolicy(
        RegistryKey update,
        UpdateMaintenanceWindowPolicySettings settings)
    {
        // The flag is written as 1 only when Enabled is exactly true, so any other value is stored
        // as 0, which Read later reports as configured but disabled.
        update.SetValue(
            EnabledName,
            settings.Enabled == true ? 1 : 0,
            RegistryValueKind.DWord);

        // A disabled policy keeps only the flag and clears all element values. This matches
        // Validate, which checks nothing in this case.
        if (settings.Enabled != true)
        {
            DeletePolicyElementValues(update);
            return;
        }

        update.SetValue(UpdateActionsName, settings.UpdateActions, RegistryValueKind.DWord);
        // Both strings are trimmed the same way Validate trims them, so the stored text is exactly
        // what passed the format checks.
        update.SetValue(StartDateName, settings.StartDate.Trim(), RegistryValueKind.String);
        update.SetValue(StartTimeName, settings.StartTime.Trim(), RegistryValueKind.String);
        update.SetValue(DurationHoursName, settings.DurationHours, RegistryValueKind.DWord);
        update.SetValue(
            RepeatScheduleOptionName,
            settings.RepeatScheduleOption,
            RegistryValueKind.DWord);
        // Each weekday is stored as a 0 or 1 DWORD, and Read counts only 1 as set.
        update.SetValue(WeeklySundayName, settings.WeeklySunday ? 1 : 0, RegistryValueKind.DWord);
        update.SetValue(WeeklyMondayName, settings.WeeklyMonday ? 1 : 0, RegistryValueKind.DWord);
        update.SetValue(
            WeeklyTuesdayName,
            settings.WeeklyTuesday ? 1 : 0,
            RegistryValueKind.DWord);
        update.SetValue(
            WeeklyWednesdayName,
            settings.WeeklyWednesday ? 1 : 0,
            RegistryValueKind.DWord);
        update.SetValue(
            WeeklyThursdayName,
            settings.WeeklyThursday ? 1 : 0,
            RegistryValueKind.DWord);
        update.SetValue(WeeklyFridayName, settings.WeeklyFriday ? 1 : 0, RegistryValueKind.DWord);
        update.SetValue(
            WeeklySaturdayName,
            settings.WeeklySaturday ? 1 : 0,
            RegistryValueKind.DWord);
        // The monthly values are written whatever the repeat option is, which is why Validate
        // range-checks them in every enabled case.
        update.SetValue(
            MonthlyScheduleName,
            settings.MonthlySchedule,
            RegistryValueKind.DWord);
        update.SetValue(
            MonthlyDayOfMonthName,
            settings.MonthlyDayOfMonth,
            RegistryValueKind.DWord);
        update.SetValue(
            MonthlyOccurrenceName,
            settings.MonthlyOccurrenceInMonth,
            RegistryValueKind.DWord);
        update.SetValue(MonthlyDayOfWeekName, settings.MonthlyDayOfWeek, RegistryValueKind.DWord);
    }

    private static void Validate(UpdateMaintenanceWindowPolicySettings settings)
    {
        // Nothing is checked when the policy is not configured, because Apply then only deletes
        // values.
        if (!settings.PolicyConfigured)
        {
            return;
        }

        if (settings.Enabled != true)
        {
            return;
        }

        if (settings.UpdateActions is < 1 or > 3)
        {
            throw new ArgumentOutOfRangeException(
                nameof(settings),
                "Maintenance update action must be 1, 2, or 3.");
        }

        // The date must match yyyy-MM-dd exactly after trimming, so a month or day without its
        // leading zero fails.
        if (!DateTime.TryParseExact(
                settings.StartDate.Trim(),
                "yyyy-MM-dd",
                CultureInfo.InvariantCulture,
                DateTimeStyles.None,
                out _))
        {
            throw new ArgumentException("Maintenance start date must use yyyy-MM-dd.");
        }

        // The hh\:mm pattern requires two-digit hours from 00 to 23 and two-digit minutes. For
        // example, "09:30" passes, while "9:30" and "24:00" fail.
        if (!TimeSpan.TryParseExact(
                settings.StartTime.Trim(),
                @"hh\:mm",
                CultureInfo.InvariantCulture,
                out _))
        {
            throw new ArgumentException("Maintenance start time must use HH:mm.");
        }

        // For example, 1 fails, and 2 and 24 both pass.
        if (settings.DurationHours is < 2 or > 24)
        {
            throw new ArgumentOutOfRangeException(
                nameof(settings),
                "Maintenance duration must be 2 to 24 hours.");
        }

        if (settings.RepeatScheduleOption is < 1 or > 4)
        {
            throw new ArgumentOutOfRangeException(
                nameof(settings),
                "Maintenance repeat option must be 1, 2, 3, or 4.");
        }

        // Repeat option 3 is the only one tied to the weekday flags, and it needs at least one of
        // them set.
        if (settings.RepeatScheduleOption == 3 && !HasAnyWeeklyDay(settings))
        {
            throw new ArgumentException("Weekly maintenance requires at least one day.");
        }

        if (settings.MonthlySchedule is < 1 or > 3)
        {
            throw new ArgumentOutOfRangeException(
                nameof(settings),
                "Monthly schedule must be 1, 2, or 3.");
        }

        // The range stops at 28, so any value accepted here exists in every month.
        if (settings.MonthlyDayOfMonth is < 1 or > 28)
        {
            throw new ArgumentOutOfRangeException(
                nameof(settings),
                "Monthly day-of-month must be 1 to 28.");
        }

        if (settings.MonthlyOccurrenceInMonth is < 1 or > 5)
        {
            throw new ArgumentOutOfRangeException(
                nameof(settings),
                "Monthly occurrence must be 1 to 5.");
        }

        if (settings.MonthlyDayOfWeek is < 1 or > 7)
        {
            throw new ArgumentOutOfRangeException(
                nameof(settings),
                "Monthly day-of-week must be 1 to 7.");
        }
    }

    /// <summary>
    /// Returns true as soon as any of the seven weekday flags is set.
    /// </summary>
    private static bool HasAnyWeeklyDay(UpdateMaintenanceWindowPolicySettings settings)
    {
        return settings.WeeklySunday ||
            settings.WeeklyMonday ||
            settings.WeeklyTuesday ||
            settings.WeeklyWednesday ||
            settings.WeeklyThursday ||
            settings.WeeklyFriday ||
            settings.WeeklySaturday;
    }

    /// <summary>
    /// The enabled flag is removed along with the element values, so Read afterwards reports the
    /// policy as not configured.
    /// </summary>
    private static void DeleteManagedValues(RegistryKey? update)
    {
        DeleteValue(update, EnabledName);
        DeletePolicyElementValues(update);
    }

    /// <summary>
    /// Every element name is removed, but the enabled flag is not. WritePolicy relies on this to
    /// leave a disabled policy with only its flag.
    /// </summary>
    private static void DeletePolicyElementValues(RegistryKey? update)
    {
        DeleteValue(update, UpdateActionsName);
        DeleteValue(update, StartDateName);
        DeleteValue(update, StartTimeName);
        DeleteValue(update, DurationHoursName);
        DeleteValue(update, RepeatScheduleOptionName);
        DeleteValue(update, WeeklySundayName);
        DeleteValue(update, WeeklyMondayName);
        DeleteValue(update, WeeklyTuesdayName);
        DeleteValue(update, WeeklyWednesdayName);
        DeleteValue(update, WeeklyThursdayName);
        DeleteValue(update, WeeklyFridayName);
        DeleteValue(update, WeeklySaturdayName);
        DeleteValue(update, MonthlyScheduleName);
        DeleteValue(update, MonthlyDayOfMonthName);
        DeleteValue(update, MonthlyOccurrenceName);
        DeleteValue(update, MonthlyDayOfWeekName);
    }

    private static int? ReadInteger(RegistryKey? key, string name)
    {
        object? value = key?.GetValue(name);

        // A DWORD comes back as a boxed int. Anything Convert.ToInt32 cannot handle throws out of
        // Read, which has no catch.
        return value is null ? null : Convert.ToInt32(value);
    }

    private static string ReadString(RegistryKey? key, string name)
    {
        // A missing key or value gives an empty string, which Validate would reject if the policy
        // were then saved as enabled.
        return key?.GetValue(name)?.ToString() ?? string.Empty;
    }

    private static void DeleteValue(RegistryKey? key, string name)
    {
        // Missing values are ignored, so repeated deletes and resets succeed.
        key?.DeleteValue(name, throwOnMissingValue: false);
    }

    private static bool IsSupportedByCurrentOs()
    {
        Version version = Environment.OSVersion.Version;
        // Major 10 needs build above 26100, or build 26100 with revision of at least 7840. For
        // example, 10.0.26100.7839 gives false, 10.0.26100.7840 gives true and 10.0.26200.0 gives
        // true.
        return version.Major > 10 ||
            (version.Major == 10 &&
                (version.Build > 26100 ||
                    (version.Build == 26100 && version.Revision >= 7840)));
    }

    private static string GetSupportText()
    {
        Version version = Environment.OSVersion.Version;
        // The current version is printed as four dot-separated parts, for example "Current OS
        // reports 10.0.26100.7840.", so the text can be compared directly with the documented
        // build.
        return "Documented for Windows 11 version 24H2 build 26100.7840 and newer. " +
            $"Current OS reports {version.Major}.{version.Minor}." +
            $"{version.Build}.{version.Revision}.";
    }
}
