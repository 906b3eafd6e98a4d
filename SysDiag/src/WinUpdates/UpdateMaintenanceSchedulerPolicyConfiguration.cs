/*
 * Reads, writes and removes one optional DWORD under the local-machine Automatic Maintenance
 * policy key, and treats an absent value as Not configured. Read turns a missing key or value into
 * null. Apply validates first, then creates the key and either writes the DWORD or deletes it when
 * the setting is null. Reset only opens an existing key and deletes the value. Apply and Reset
 * report failures as an UpdateOperationResult that carries the exception message and HResult,
 * instead of throwing.
 */
using Microsoft.Win32;

namespace WinUpdates;

/// <summary>
/// Reads and applies local Automatic Maintenance scheduler policy values.
/// </summary>
public class UpdateMaintenanceSchedulerPolicyConfiguration
{
    private const string MaintenancePath =
        @"SOFTWARE\Policies\Microsoft\Windows\Task Scheduler\Maintenance";

    private const string WakePolicyName = "WakeUp";

    /// <summary>
    /// Reads the local Automatic Maintenance scheduler policy.
    /// </summary>
    public UpdateMaintenanceSchedulerPolicySettings Read()
    {
        using RegistryKey? maintenance = Registry.LocalMachine.OpenSubKey(MaintenancePath);

        // A missing key or missing value both give a null wake policy, which callers see as Not
        // configured.
        return new UpdateMaintenanceSchedulerPolicySettings(
            ReadInteger(maintenance, WakePolicyName));
    }

    /// <summary>
    /// Applies local Automatic Maintenance scheduler policy values.
    /// </summary>
    public UpdateOperationResult Apply(UpdateMaintenanceSchedulerPolicySettings settings)
    {
        // This check sits outside the try, so a null argument throws to the caller rather than
        // becoming a failed result.
        ArgumentNullException.ThrowIfNull(settings);

        try
        {
            // Validation runs before CreateSubKey, so an out-of-range value is reported without
            // creating the policy key.
            Validate(settings.WakePolicy);

            using RegistryKey maintenance =
                Registry.LocalMachine.CreateSubKey(MaintenancePath, writable: true)!;

            WriteOptionalInteger(maintenance, WakePolicyName, settings.WakePolicy);

            return new UpdateOperationResult(
                success: true,
                message:
                "Automatic Maintenance wake policy saved. This controls whether scheduled maintenance can request a wake timer.",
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
    /// Removes Automatic Maintenance scheduler policy values.
    /// </summary>
    public UpdateOperationResult Reset()
    {
        // OpenSubKey is used instead of CreateSubKey, so resetting on a machine without the key
        // creates nothing. The null key then makes DeleteValue a no-op, and the result is still
        // success.
        try
        {
            using RegistryKey? maintenance = Registry.LocalMachine.OpenSubKey(
                MaintenancePath,
                writable: true);

            DeleteValue(maintenance, WakePolicyName);

            return new UpdateOperationResult(
                success: true,
                message: "Automatic Maintenance wake policy reset to Not configured.",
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

    private static void Validate(int? wakePolicy)
    {
        // Null passes because it means delete the value. For example, 1 passes and 2 throws, and
        // the catch in Apply turns that into a failure result.
        if (wakePolicy is not null && wakePolicy.Value is < 0 or > 1)
        {
            throw new ArgumentOutOfRangeException(
                nameof(wakePolicy),
                "Wake policy must be Not configured, 0, or 1.");
        }
    }

    private static int? ReadInteger(RegistryKey? key, string name)
    {
        object? value = key?.GetValue(name);

        // Convert.ToInt32 accepts the boxed int that a DWORD value returns. A value it cannot
        // convert raises an exception out of Read, which has no catch.
        return value is null ? null : Convert.ToInt32(value);
    }

    private static void WriteOptionalInteger(RegistryKey key, string name, int? value)
    {
        if (value is not null)
        {
            key.SetValue(name, value.Value, RegistryValueKind.DWord);
            return;
        }

        // A null setting removes any stored value, so saving Not configured through Apply has the
        // same effect as Reset.
        DeleteValue(key, name);
    }

    private static void DeleteValue(RegistryKey? key, string name)
    {
        // A missing value is ignored, so repeated deletes and resets succeed.
        key?.DeleteValue(name, throwOnMissingValue: false);
    }
}
