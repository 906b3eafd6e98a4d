/*
 * Reads, writes and resets eight classic Windows Update policy switches, split between the
 * WindowsUpdate policy key and its AU subkey. Each setting is a nullable 0 or 1. Read returns null
 * for any absent value or key, and Apply treats null as a request to delete, so one Apply call
 * mirrors the whole settings object onto the registry. Apply validates everything before creating
 * either key. Both Apply and Reset turn any failure inside their try block into an unsuccessful
 * result carrying the exception message and HResult.
 */
using Microsoft.Win32;

namespace WinUpdates;

public class UpdateExperiencePolicyConfiguration
{
    private const string WindowsUpdatePath = @"SOFTWARE\Policies\Microsoft\Windows\WindowsUpdate";
    private const string AutomaticUpdatePath = @"SOFTWARE\Policies\Microsoft\Windows\WindowsUpdate\AU";

    public UpdateExperiencePolicySettings Read()
    {
        using var update = Registry.LocalMachine.OpenSubKey(WindowsUpdatePath);
        // Both keys are opened read-only and either may be null, which ReadInteger maps to null
        // for each of its values.
        using var automaticUpdate = Registry.LocalMachine.OpenSubKey(AutomaticUpdatePath);
        return new UpdateExperiencePolicySettings(
            ReadInteger(automaticUpdate, "NoAUShutdownOption"),
            ReadInteger(automaticUpdate, "NoAUAsDefaultShutdownOption"),
            ReadInteger(update, "ElevateNonAdmins"),
            ReadInteger(automaticUpdate, "AutoInstallMinorUpdates"),
            ReadInteger(automaticUpdate, "IncludeRecommendedUpdates"),
            ReadInteger(automaticUpdate, "EnableFeaturedSoftware"),
            ReadInteger(update, "AUPowerManagement"),
            ReadInteger(update, "DisableDualScan"));
    }

    public UpdateOperationResult Apply(UpdateExperiencePolicySettings settings)
    {
        // Outside the try, so a null argument throws rather than returning a failed result.
        ArgumentNullException.ThrowIfNull(settings);

        try
        {
            // Runs first, so a value such as 2 in any field throws before either key is created or
            // any value changes.
            Validate(settings);
            using var update = Registry.LocalMachine.CreateSubKey(WindowsUpdatePath, true);
            // CreateSubKey creates missing keys and returns them writable, which is why
            // WriteOptionalInteger can take a non-null key.
            using var automaticUpdate = Registry.LocalMachine.CreateSubKey(AutomaticUpdatePath, true);
            WriteOptionalInteger(automaticUpdate, "NoAUShutdownOption", settings.HideInstallUpdatesAndShutdownPolicy);
            WriteOptionalInteger(automaticUpdate, "NoAUAsDefaultShutdownOption", settings.DoNotSetInstallUpdatesAndShutdownDefaultPolicy);
            WriteOptionalInteger(update, "ElevateNonAdmins", settings.ElevateNonAdminsPolicy);
            WriteOptionalInteger(automaticUpdate, "AutoInstallMinorUpdates", settings.AutoInstallMinorUpdatesPolicy);
            WriteOptionalInteger(automaticUpdate, "IncludeRecommendedUpdates", settings.IncludeRecommendedUpdatesPolicy);
            WriteOptionalInteger(automaticUpdate, "EnableFeaturedSoftware", settings.FeaturedSoftwarePolicy);
            WriteOptionalInteger(update, "AUPowerManagement", settings.PowerManagementPolicy);
            WriteOptionalInteger(update, "DisableDualScan", settings.DisableDualScanPolicy);
            return new UpdateOperationResult(
                true,
                "Windows Update classic experience policies saved. Domain or MDM policy can override these values.");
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
            using var update = Registry.LocalMachine.OpenSubKey(WindowsUpdatePath, true);
            // Unlike Apply, these keys are not created; a missing key gives null and its deletes
            // are skipped, so Reset succeeds on a machine with no policy keys.
            using var automaticUpdate = Registry.LocalMachine.OpenSubKey(AutomaticUpdatePath, true);
            DeleteValue(automaticUpdate, "NoAUShutdownOption");
            DeleteValue(automaticUpdate, "NoAUAsDefaultShutdownOption");
            DeleteValue(update, "ElevateNonAdmins");
            DeleteValue(automaticUpdate, "AutoInstallMinorUpdates");
            DeleteValue(automaticUpdate, "IncludeRecommendedUpdates");
            DeleteValue(automaticUpdate, "EnableFeaturedSoftware");
            DeleteValue(update, "AUPowerManagement");
            DeleteValue(update, "DisableDualScan");
            return new UpdateOperationResult(
                true,
                "Windows Update classic experience policies were reset to Not configured.");
        }
        catch (Exception ex)
        {
            return new UpdateOperationResult(false, ex.Message, false, ex.HResult);
        }
    }

    private static void Validate(UpdateExperiencePolicySettings settings)
    {
        ValidateSwitch(settings.HideInstallUpdatesAndShutdownPolicy, nameof(settings.HideInstallUpdatesAndShutdownPolicy));
        ValidateSwitch(settings.DoNotSetInstallUpdatesAndShutdownDefaultPolicy, nameof(settings.DoNotSetInstallUpdatesAndShutdownDefaultPolicy));
        ValidateSwitch(settings.ElevateNonAdminsPolicy, nameof(settings.ElevateNonAdminsPolicy));
        ValidateSwitch(settings.AutoInstallMinorUpdatesPolicy, nameof(settings.AutoInstallMinorUpdatesPolicy));
        ValidateSwitch(settings.IncludeRecommendedUpdatesPolicy, nameof(settings.IncludeRecommendedUpdatesPolicy));
        ValidateSwitch(settings.FeaturedSoftwarePolicy, nameof(settings.FeaturedSoftwarePolicy));
        ValidateSwitch(settings.PowerManagementPolicy, nameof(settings.PowerManagementPolicy));
        ValidateSwitch(settings.DisableDualScanPolicy, nameof(settings.DisableDualScanPolicy));
    }

    private static int? ReadInteger(RegistryKey? key, string name)
        => key?.GetValue(name) is { } value ? Convert.ToInt32(value) : null;

    /// <summary>
    /// For example, 1 is stored as DWORD 1, while null deletes the value, which is what Read later
    /// reports as null.
    /// </summary>
    private static void WriteOptionalInteger(RegistryKey key, string name, int? value)
    {
        if (value.HasValue)
        {
            key.SetValue(name, value.Value, RegistryValueKind.DWord);
            return;
        }

        DeleteValue(key, name);
    }

    /// <summary>
    /// false tells DeleteValue to ignore a value that is not present.
    /// </summary>
    private static void DeleteValue(RegistryKey? key, string name)
        => key?.DeleteValue(name, false);

    private static void ValidateSwitch(int? value, string name)
    {
        // Only null, 0 and 1 pass; the exception names the offending setting through the name
        // argument.
        if (value is not null and not 0 and not 1)
        {
            throw new ArgumentOutOfRangeException(name, "Policy value must be 0 or 1.");
        }
    }
}
