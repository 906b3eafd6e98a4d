/*
 * Manages the machine-wide auto-restart deadline policy stored as DWORD values under the
 * local-machine Windows Update policy key. Read returns the policy value, which is null when
 * absent, and the two deadline day counts, which fall back to 7 when absent. Apply validates the
 * settings and writes the policy. The two day values are written only when the policy is 1. They
 * are deleted when the policy is 0, and all three values are deleted when the policy is null.
 * Reset deletes all three values without creating the key. Apply and Reset return failures,
 * including validation errors, as an unsuccessful result carrying the exception message and
 * HResult instead of throwing. The null check in Apply runs outside its try, so a null argument
 * still throws.
 */
using Microsoft.Win32;

namespace WinUpdates;

/// <summary>
/// Reads and writes the legacy Windows Update auto-restart deadline policy.
/// </summary>
public class UpdateAutoRestartDeadlinePolicyConfiguration
{
    private const string WindowsUpdatePath = @"SOFTWARE\Policies\Microsoft\Windows\WindowsUpdate";
    private const string PolicyName = "SetAutoRestartDeadline";

    /// <summary>
    /// Reads the legacy auto-restart deadline policy and related machine values.
    /// </summary>
    /// <returns>The current machine-level auto-restart deadline settings.</returns>
    public UpdateAutoRestartDeadlinePolicySettings Read()
    {
        // OpenSubKey returns null when the key does not exist; ReadInteger accepts a null key, so
        // the policy then reads as null and both day counts as 7.
        using var update = Registry.LocalMachine.OpenSubKey(WindowsUpdatePath);
        return new UpdateAutoRestartDeadlinePolicySettings(
            ReadInteger(update, PolicyName),
            ReadInteger(update, "AutoRestartDeadlinePeriodInDays") ?? 7,
            ReadInteger(update, "AutoRestartDeadlinePeriodInDaysForFeatureUpdates") ?? 7);
    }

    /// <summary>
    /// Saves the requested legacy auto-restart deadline policy values.
    /// </summary>
    /// <param name="settings">The auto-restart deadline setting or policy values to save.</param>
    /// <returns>The registry write outcome.</returns>
    public UpdateOperationResult Apply(UpdateAutoRestartDeadlinePolicySettings settings)
    {
        ArgumentNullException.ThrowIfNull(settings);

        try
        {
            Validate(settings);

            // CreateSubKey opens the key, or creates it if missing, with write access, so writes
            // can go ahead even on a machine with no existing policy key.
            using var update = Registry.LocalMachine.CreateSubKey(WindowsUpdatePath, true)!;
            if (settings.Policy is null)
            {
                DeleteManagedValues(update);
            }
            else
            {
                update.SetValue(PolicyName, settings.Policy.Value, RegistryValueKind.DWord);
                // Day counts are stored only while the policy is 1.
                if (settings.Policy.Value == 1)
                {
                    update.SetValue("AutoRestartDeadlinePeriodInDays", settings.QualityDeadlineDays, RegistryValueKind.DWord);
                    update.SetValue("AutoRestartDeadlinePeriodInDaysForFeatureUpdates", settings.FeatureDeadlineDays, RegistryValueKind.DWord);
                }
                else
                {
                    // For policy 0, the leftover day values are removed so no stale deadlines
                    // remain beside the policy.
                    DeleteDeadlineValues(update);
                }
            }

            return new UpdateOperationResult(true, "Windows Update auto-restart deadline policy saved. Newer compliance deadline policies can override this legacy policy.", false, 0, 0);
        }
        catch (Exception ex)
        {
            return new UpdateOperationResult(false, ex.Message, false, ex.HResult, 0);
        }
    }

    /// <summary>
    /// Removes the legacy auto-restart deadline policy values from the machine policy key.
    /// </summary>
    /// <returns>The policy reset outcome.</returns>
    public UpdateOperationResult Reset()
    {
        try
        {
            // When the key is absent, OpenSubKey returns null and the deletes do nothing, so Reset
            // still reports success.
            using var update = Registry.LocalMachine.OpenSubKey(WindowsUpdatePath, true);
            DeleteManagedValues(update);
            return new UpdateOperationResult(true, "Windows Update auto-restart deadline policy was reset to Not configured.", false, 0, 0);
        }
        catch (Exception ex)
        {
            return new UpdateOperationResult(false, ex.Message, false, ex.HResult, 0);
        }
    }

    private static void Validate(UpdateAutoRestartDeadlinePolicySettings settings)
    {
        // Only null, 0 and 1 pass; for example, a value of 2 throws, and the exception is turned
        // into a failed result by Apply.
        if (settings.Policy is not null and not 0 and not 1)
        {
            throw new ArgumentOutOfRangeException(nameof(settings), "Auto-restart deadline policy must be Not configured, disabled, or enabled.");
        }

        // The day counts are checked even when the policy is null or 0. For example, policy null
        // with a quality deadline of 1 fails, and no values are deleted.
        ValidateDays(settings.QualityDeadlineDays, nameof(settings.QualityDeadlineDays));
        ValidateDays(settings.FeatureDeadlineDays, nameof(settings.FeatureDeadlineDays));
    }

    private static void ValidateDays(int value, string name)
    {
        // The range is inclusive: 2 and 30 pass, while 1 and 31 throw.
        if (value is < 2 or > 30)
        {
            throw new ArgumentOutOfRangeException(name, "Auto-restart deadline days must be 2 to 30.");
        }
    }

    private static void DeleteManagedValues(RegistryKey? update)
    {
        DeleteValue(update, PolicyName);
        DeleteDeadlineValues(update);
    }

    private static void DeleteDeadlineValues(RegistryKey? update)
    {
        DeleteValue(update, "AutoRestartDeadlinePeriodInDays");
        DeleteValue(update, "AutoRestartDeadlinePeriodInDaysForFeatureUpdates");
    }

    private static int? ReadInteger(RegistryKey? key, string name)
    {
        var value = key?.GetValue(name);
        // DWORD values come back as int and convert directly. A value that cannot be converted
        // throws out of Read, which has no catch.
        return value is null ? null : Convert.ToInt32(value);
    }

    private static void DeleteValue(RegistryKey? key, string name)
    {
        // With throwOnMissingValue false, a value that is already absent is skipped instead of
        // raising an error.
        key?.DeleteValue(name, throwOnMissingValue: false);
    }
}
