/*
 * Reads, writes and clears five Windows Update policy values in three current-user registry
 * subkeys. Read maps each value to a nullable integer, where null means not configured. Apply
 * validates the whole settings object, then creates the keys and writes or deletes each value.
 * Reset opens only keys that already exist and deletes the values. Apply and Reset turn any
 * exception into a failed result that carries its message and HResult.
 */
using System;
using Microsoft.Win32;

namespace WinUpdates;

public class UpdateUserPolicyConfiguration
{
    private const string ExplorerPath =
        @"Software\Microsoft\Windows\CurrentVersion\Policies\Explorer";

    private const string WindowsUpdatePath =
        @"Software\Microsoft\Windows\CurrentVersion\Policies\WindowsUpdate";

    /// <summary>
    /// Built from segments joined by backslashes, giving an HKCU-relative subkey path in the same
    /// form as the two above.
    /// </summary>
    private const string AutomaticUpdatePath =
        @"" + "Software" + "\\" + "Policies" + "\\" + "Microsoft" + "\\" + "Windows" + "\\" + "WindowsUpdate" + "\\" + "AU";

    public UpdateUserPolicySettings Read()
    {
        // OpenSubKey yields null for a missing key, and ReadInteger accepts a null key and returns
        // null, so an absent key reads as not configured instead of throwing.
        using var explorerKey =
            Registry.CurrentUser.OpenSubKey(ExplorerPath);
        using var windowsUpdateKey =
            Registry.CurrentUser.OpenSubKey(WindowsUpdatePath);
        using var automaticUpdateKey =
            Registry.CurrentUser.OpenSubKey(AutomaticUpdatePath);

        var removeFeaturesPolicy =
            ReadInteger(explorerKey, "NoWindowsUpdate");

        var disableUpdateAccessPolicy =
            ReadInteger(windowsUpdateKey, "DisableWindowsUpdateAccess");

        // Unlike the other values, a missing mode defaults to 0, so the settings always carry a
        // concrete mode.
        var disableUpdateAccessMode =
            ReadInteger(windowsUpdateKey, "DisableWindowsUpdateAccessMode") ?? 0;

        var hideInstallUpdatesAndShutdownPolicy =
            ReadInteger(automaticUpdateKey, "NoAUShutdownOption");

        var doNotSetInstallUpdatesAndShutdownDefaultPolicy =
            ReadInteger(
                automaticUpdateKey,
                "NoAUAsDefaultShutdownOption");

        return new UpdateUserPolicySettings(
            removeFeaturesPolicy,
            disableUpdateAccessPolicy,
            disableUpdateAccessMode,
            hideInstallUpdatesAndShutdownPolicy,
            doNotSetInstallUpdatesAndShutdownDefaultPolicy);
    }

    public UpdateOperationResult Apply(
        UpdateUserPolicySettings settings)
    {
        // This runs before the try block, so a null argument reaches the caller as an exception
        // instead of a failed result.
        ArgumentNullException.ThrowIfNull(settings);

        try
        {
            // Runs before any key is created, so out-of-range input returns a failed result with
            // nothing written; if a later write fails, the writes made before it stay in place.
            Validate(settings);

            using var explorerKey =
                Registry.CurrentUser.CreateSubKey(
                    ExplorerPath,
                    true);

            using var windowsUpdateKey =
                Registry.CurrentUser.CreateSubKey(
                    WindowsUpdatePath,
                    true);

            using var automaticUpdateKey =
                Registry.CurrentUser.CreateSubKey(
                    AutomaticUpdatePath,
                    true);

            WriteOptionalInteger(
                explorerKey!,
                "NoWindowsUpdate",
                settings.RemoveWindowsUpdateFeaturesPolicy);

            WriteOptionalInteger(
                windowsUpdateKey!,
                "DisableWindowsUpdateAccess",
                settings.DisableWindowsUpdateAccessPolicy);

            WriteAccessMode(
                windowsUpdateKey!,
                settings.DisableWindowsUpdateAccessPolicy,
                settings.DisableWindowsUpdateAccessMode);

            WriteOptionalInteger(
                automaticUpdateKey!,
                "NoAUShutdownOption",
                settings.HideInstallUpdatesAndShutdownPolicy);

            WriteOptionalInteger(
                automaticUpdateKey!,
                "NoAUAsDefaultShutdownOption",
                settings.DoNotSetInstallUpdatesAndShutdownDefaultPolicy);

            return new UpdateOperationResult(
                true,
                "Current-user Windows Update policies saved. Local computer, " +
                "domain, or MDM policy can still override the visible Windows " +
                "Update experience.",
                false,
                0,
                0);
        }
        catch (Exception ex)
        {
            return new UpdateOperationResult(
                false,
                ex.Message,
                false,
                ex.HResult,
                0);
        }
    }

    public UpdateOperationResult Reset()
    {
        try
        {
            // Uses OpenSubKey instead of CreateSubKey, so Reset never creates keys; a missing key
            // comes back null and DeleteValue skips it.
            using var explorerKey =
                Registry.CurrentUser.OpenSubKey(ExplorerPath, true);

            using var windowsUpdateKey =
                Registry.CurrentUser.OpenSubKey(WindowsUpdatePath, true);

            using var automaticUpdateKey =
                Registry.CurrentUser.OpenSubKey(AutomaticUpdatePath, true);

            DeleteValue(explorerKey, "NoWindowsUpdate");
            DeleteValue(windowsUpdateKey, "DisableWindowsUpdateAccess");
            DeleteValue(windowsUpdateKey, "DisableWindowsUpdateAccessMode");
            DeleteValue(automaticUpdateKey, "NoAUShutdownOption");
            DeleteValue(
                automaticUpdateKey,
                "NoAUAsDefaultShutdownOption");

            return new UpdateOperationResult(
                true,
                "Current-user Windows Update policies were reset to Not configured.",
                false,
                0,
                0);
        }
        catch (Exception ex)
        {
            return new UpdateOperationResult(
                false,
                ex.Message,
                false,
                ex.HResult,
                0);
        }
    }

    private static void WriteAccessMode(
        RegistryKey key,
        int? accessPolicy,
        int accessMode)
    {
        // The mode is stored only when the access policy is exactly 1; with a policy of null or 0
        // and a mode of 1, for example, the mode value is deleted instead.
        if (accessPolicy == 1)
        {
            key.SetValue(
                "DisableWindowsUpdateAccessMode",
                accessMode,
                RegistryValueKind.DWord);

            return;
        }

        DeleteValue(key, "DisableWindowsUpdateAccessMode");
    }

    private static void Validate(
        UpdateUserPolicySettings settings)
    {
        ValidateSwitch(
            settings.RemoveWindowsUpdateFeaturesPolicy,
            nameof(settings.RemoveWindowsUpdateFeaturesPolicy));

        ValidateSwitch(
            settings.DisableWindowsUpdateAccessPolicy,
            nameof(settings.DisableWindowsUpdateAccessPolicy));

        ValidateSwitch(
            settings.HideInstallUpdatesAndShutdownPolicy,
            nameof(settings.HideInstallUpdatesAndShutdownPolicy));

        ValidateSwitch(
            settings.DoNotSetInstallUpdatesAndShutdownDefaultPolicy,
            nameof(
                settings
                    .DoNotSetInstallUpdatesAndShutdownDefaultPolicy));

        // The mode is not nullable, so it is checked directly: 0 and 1 pass, and anything else,
        // such as 2 or -1, throws, which Apply reports as a failed result.
        if (settings.DisableWindowsUpdateAccessMode is not (0 or 1))
        {
            throw new ArgumentOutOfRangeException(
                nameof(settings.DisableWindowsUpdateAccessMode),
                "Windows Update access mode must be 0 or 1.");
        }
    }

    private static int? ReadInteger(
        RegistryKey? key,
        string name)
    {
        // GetValue returns null for a missing value, and the key itself may be null, so both cases
        // come back as null.
        var value = key?.GetValue(name);

        // Convert.ToInt32 accepts a DWORD as it is and also parses numeric strings such as "1"; a
        // non-numeric string or a QWORD beyond the int range throws, and Read does not catch it.
        return value is null
            ? null
            : Convert.ToInt32(value);
    }

    private static void WriteOptionalInteger(
        RegistryKey key,
        string name,
        int? value)
    {
        // Null means not configured, so the value is removed instead of written; a present value
        // is always stored as a DWORD.
        if (value.HasValue)
        {
            key.SetValue(
                name,
                value.Value,
                RegistryValueKind.DWord);

            return;
        }

        DeleteValue(key, name);
    }

    private static void DeleteValue(
        RegistryKey? key,
        string name)
    {
        // Passing false makes a missing value a no-op, and a null key skips the call, so deleting
        // can be repeated without error.
        key?.DeleteValue(name, false);
    }

    private static void ValidateSwitch(
        int? value,
        string name)
    {
        // Null is allowed and means not configured; otherwise only 0 and 1 pass, so 2 throws with
        // the property name as the parameter name.
        if (value is not null && value is not (0 or 1))
        {
            throw new ArgumentOutOfRangeException(
                name,
                "Policy value must be 0 or 1.");
        }
    }
}
