/*
 * Reads and writes the engaged-restart Windows Update policy as DWORD values under the local
 * machine policy key. Read fills any missing schedule value with a fixed fallback. Apply validates
 * the whole settings object before touching the registry, then writes or deletes values according
 * to the policy switch. Reset and the null-policy branch of Apply share the same deletion helpers,
 * so both remove only the seven managed values and leave the key itself in place. Failures inside
 * the try blocks of Apply and Reset come back as an unsuccessful result carrying the exception
 * message and HResult.
 */
using Microsoft.Win32;

namespace WinUpdates;

public class UpdateEngagedRestartPolicyConfiguration
{
    private const string WindowsUpdatePath = @"SOFTWARE\Policies\Microsoft\Windows\WindowsUpdate";
    /// <summary>
    /// The switch is read without a fallback, so an absent value stays null and means Not
    /// configured.
    /// </summary>
    private const string PolicyName = "SetEngagedRestartTransitionSchedule";

    public UpdateEngagedRestartPolicySettings Read()
    {
        // Opened read-only; if the key does not exist the result is null, ReadInteger yields null
        // for every name and the fallbacks apply: transition 7, snooze 2 and deadline 0, for both
        // quality and feature updates.
        using var update = Registry.LocalMachine.OpenSubKey(WindowsUpdatePath);
        return new UpdateEngagedRestartPolicySettings(
            ReadInteger(update, PolicyName),
            ReadInteger(update, "EngagedRestartTransitionSchedule") ?? 7,
            ReadInteger(update, "EngagedRestartSnoozeSchedule") ?? 2,
            ReadInteger(update, "EngagedRestartDeadline") ?? 0,
            ReadInteger(update, "EngagedRestartTransitionScheduleForFeatureUpdates") ?? 7,
            ReadInteger(update, "EngagedRestartSnoozeScheduleForFeatureUpdates") ?? 2,
            ReadInteger(update, "EngagedRestartDeadlineForFeatureUpdates") ?? 0);
    }

    public UpdateOperationResult Apply(UpdateEngagedRestartPolicySettings settings)
    {
        // Checked outside the try, so a null argument throws to the caller instead of becoming a
        // failed result.
        ArgumentNullException.ThrowIfNull(settings);

        try
        {
            // Validation runs before the key is created, so an out-of-range field returns a
            // failure with nothing written; schedule fields are checked even when the policy is
            // null or 0 and will not be written.
            Validate(settings);
            using var update = Registry.LocalMachine.CreateSubKey(WindowsUpdatePath, true);

            if (!settings.Policy.HasValue)
            {
                DeleteManagedValues(update);
            }
            else
            {
                update.SetValue(PolicyName, settings.Policy.Value, RegistryValueKind.DWord);

                // Policy 1 writes all six schedule values; policy 0 keeps the switch but removes
                // the schedules so none linger from an earlier enabled save.
                if (settings.Policy.Value == 1)
                {
                    WriteEnabledValues(update, settings);
                }
                else
                {
                    DeleteScheduleValues(update);
                }
            }

            return new UpdateOperationResult(
                true,
                "Windows Update engaged-restart policy saved. Domain or MDM policy can override these values.");
        }
        catch (Exception ex)
        {
            return new UpdateOperationResult(false, ex.Message, false, ex.HResult);
        }
    }

    public UpdateOperationResult Reset()
    {
        try
        {
            // Opened writable without being created; when the key is absent, update is null and
            // every delete is a no-op, so Reset still reports success.
            using var update = Registry.LocalMachine.OpenSubKey(WindowsUpdatePath, true);
            DeleteManagedValues(update);
            return new UpdateOperationResult(
                true,
                "Windows Update engaged-restart policy was reset to Not configured.");
        }
        catch (Exception ex)
        {
            return new UpdateOperationResult(false, ex.Message, false, ex.HResult);
        }
    }

    private static void WriteEnabledValues(RegistryKey update, UpdateEngagedRestartPolicySettings settings)
    {
        update.SetValue("EngagedRestartTransitionSchedule", settings.QualityTransitionDays, RegistryValueKind.DWord);
        update.SetValue("EngagedRestartSnoozeSchedule", settings.QualitySnoozeDays, RegistryValueKind.DWord);
        update.SetValue("EngagedRestartDeadline", settings.QualityDeadlineDays, RegistryValueKind.DWord);

        update.SetValue(
            "EngagedRestartTransitionScheduleForFeatureUpdates",
            settings.FeatureTransitionDays,
            RegistryValueKind.DWord);

        update.SetValue("EngagedRestartSnoozeScheduleForFeatureUpdates", settings.FeatureSnoozeDays, RegistryValueKind.DWord);
        update.SetValue("EngagedRestartDeadlineForFeatureUpdates", settings.FeatureDeadlineDays, RegistryValueKind.DWord);
    }

    private static void Validate(UpdateEngagedRestartPolicySettings settings)
    {
        if (settings.Policy is not null and not 0 and not 1)
        {
            throw new ArgumentOutOfRangeException(nameof(settings), "Engaged restart policy must be Not configured, disabled, or enabled.");
        }

        ValidateTransition(settings.QualityTransitionDays, nameof(settings.QualityTransitionDays));
        ValidateSnooze(settings.QualitySnoozeDays, nameof(settings.QualitySnoozeDays));
        ValidateDeadline(settings.QualityDeadlineDays, nameof(settings.QualityDeadlineDays));
        ValidateTransition(settings.FeatureTransitionDays, nameof(settings.FeatureTransitionDays));
        ValidateSnooze(settings.FeatureSnoozeDays, nameof(settings.FeatureSnoozeDays));
        ValidateDeadline(settings.FeatureDeadlineDays, nameof(settings.FeatureDeadlineDays));
    }

    private static void ValidateTransition(int value, string name)
    {
        if (value is < 0 or > 30)
        {
            throw new ArgumentOutOfRangeException(name, "Transition days must be 0 to 30.");
        }
    }

    private static void ValidateSnooze(int value, string name)
    {
        if (value is < 1 or > 3)
        {
            throw new ArgumentOutOfRangeException(name, "Snooze days must be 1 to 3.");
        }
    }

    private static void ValidateDeadline(int value, string name)
    {
        // Parsed as value != 0 && (value is < 2 or > 30): 0 passes, 1 throws, 2 through 30 pass,
        // and negatives or 31 throw.
        if (value != 0 && value is < 2 or > 30)
        {
            throw new ArgumentOutOfRangeException(name, "Deadline days must be 0 or 2 to 30.");
        }
    }

    private static void DeleteManagedValues(RegistryKey? update)
    {
        DeleteValue(update, PolicyName);
        DeleteScheduleValues(update);
    }

    private static void DeleteScheduleValues(RegistryKey? update)
    {
        DeleteValue(update, "EngagedRestartTransitionSchedule");
        DeleteValue(update, "EngagedRestartSnoozeSchedule");
        DeleteValue(update, "EngagedRestartDeadline");
        DeleteValue(update, "EngagedRestartTransitionScheduleForFeatureUpdates");
        DeleteValue(update, "EngagedRestartSnoozeScheduleForFeatureUpdates");
        DeleteValue(update, "EngagedRestartDeadlineForFeatureUpdates");
    }

    /// <summary>
    /// A null key or a missing value gives null; a stored value goes through Convert.ToInt32, and
    /// Read does not catch a conversion failure.
    /// </summary>
    private static int? ReadInteger(RegistryKey? key, string name)
        => key?.GetValue(name) is { } value ? Convert.ToInt32(value) : null;

    /// <summary>
    /// Passing false makes deleting an absent value a no-op, so the delete helpers can run
    /// repeatedly.
    /// </summary>
    private static void DeleteValue(RegistryKey? key, string name)
        => key?.DeleteValue(name, false);
}
