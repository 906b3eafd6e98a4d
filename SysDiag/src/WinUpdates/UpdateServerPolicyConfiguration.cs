/*
 * Reads, writes and clears machine-wide Windows Update policy values under two HKLM registry keys:
 * the WindowsUpdate policy key and its AU subkey. Read turns raw values into an
 * UpdateServerPolicySettings record and fills in defaults for anything absent. Apply validates the
 * whole record first, then hands each policy group to a writer that either sets that group's
 * values or deletes them when the group is not configured. Reset deletes the same set of values
 * that Read reads and leaves the keys themselves in place.
 */
using System;
using Microsoft.Win32;

namespace WinUpdates;

/// <summary>
/// Reads and writes documented Microsoft WU policies for intranet WSUS endpoints, per-update-class sources, optional trust policies, and the policy-expired check interval.
/// </summary>
public class UpdateServerPolicyConfiguration
{
    /// <summary>
    /// Most values live directly under this key; the AU subkey below holds only UseWUServer,
    /// UseUpdateClassPolicySource and the two detection-frequency values.
    /// </summary>
    private const string WindowsUpdatePath = @"SOFTWARE\Policies\Microsoft\Windows\WindowsUpdate";
    private const string AutomaticUpdatePath = @"SOFTWARE\Policies\Microsoft\Windows\WindowsUpdate\AU";

    /// <summary>
    /// Reads the effective source and WSUS endpoint policy values.
    /// </summary>
    public UpdateServerPolicySettings Read()
    {
        using RegistryKey? updateKey = Registry.LocalMachine.OpenSubKey(WindowsUpdatePath);
        using RegistryKey? automaticKey = Registry.LocalMachine.OpenSubKey(AutomaticUpdatePath);

        // Missing keys or values fall back to defaults: flags are true only when the stored value
        // is exactly 1, proxy behavior becomes 0, each class source becomes 1, and detection
        // frequency becomes 22. Values are not range-checked here, so an out-of-range stored value
        // is returned as is and Apply will later reject it.
        return new UpdateServerPolicySettings(
            ReadInteger(automaticKey, "UseWUServer") == 1,
            ReadString(updateKey, "WUServer"),
            ReadString(updateKey, "WUStatusServer"),
            ReadString(updateKey, "UpdateServiceUrlAlternate"),
            ReadInteger(updateKey, "FillEmptyContentUrls") == 1,
            ReadInteger(updateKey, "DoNotEnforceEnterpriseTLSCertPinningForUpdateDetection") == 1,
            ReadInteger(updateKey, "SetProxyBehaviorForUpdateDetection") ?? 0,
            ReadInteger(updateKey, "TargetGroupEnabled") == 1,
            ReadString(updateKey, "TargetGroup"),
            ReadInteger(updateKey, "AcceptTrustedPublisherCerts"),
            ReadInteger(updateKey, "DoNotConnectToWindowsUpdateInternetLocations"),
            ReadInteger(automaticKey, "UseUpdateClassPolicySource") == 1,
            ReadInteger(updateKey, "SetPolicyDrivenUpdateSourceForFeatureUpdates") ?? 1,
            ReadInteger(updateKey, "SetPolicyDrivenUpdateSourceForQualityUpdates") ?? 1,
            ReadInteger(updateKey, "SetPolicyDrivenUpdateSourceForDriverUpdates") ?? 1,
            ReadInteger(updateKey, "SetPolicyDrivenUpdateSourceForOtherUpdates") ?? 1,
            ReadInteger(automaticKey, "DetectionFrequencyEnabled") == 1,
            ReadInteger(automaticKey, "DetectionFrequency") ?? 22);
    }

    /// <summary>
    /// Applies settings after validating URLs and documented value ranges.
    /// </summary>
    public UpdateOperationResult Apply(UpdateServerPolicySettings settings)
    {
        // This check sits outside the try block, so a null argument escapes as an exception
        // instead of becoming a failed result.
        ArgumentNullException.ThrowIfNull(settings);

        // Validation errors and registry failures alike are turned into a failed result that
        // carries the exception message and HResult.
        try
        {
            // Validation runs before any key is created or opened, so rejected settings leave the
            // registry untouched.
            Validate(settings);

            using RegistryKey updateKey = Registry.LocalMachine.CreateSubKey(WindowsUpdatePath, true)!;
            using RegistryKey automaticKey = Registry.LocalMachine.CreateSubKey(AutomaticUpdatePath, true)!;

            // The writes are not atomic: if one throws partway through, the groups already written
            // stay changed.
            WriteIntranetService(updateKey, automaticKey, settings);
            WriteTargetGroup(updateKey, settings);
            // A null policy deletes the value, while 0 or 1 is written as a DWORD.
            WriteOptionalInteger(updateKey, "AcceptTrustedPublisherCerts", settings.TrustedPublisherPolicy);
            WriteOptionalInteger(updateKey, "DoNotConnectToWindowsUpdateInternetLocations", settings.DoNotConnectInternetLocationsPolicy);
            WriteUpdateClassSource(updateKey, automaticKey, settings);
            WriteDetectionFrequency(automaticKey, settings);

            return new UpdateOperationResult(
                true,
                "Windows Update server/source policies saved. Domain or MDM policy can override these values.",
                false,
                0,
                0);
        }
        catch (Exception ex)
        {
            return new UpdateOperationResult(false, ex.Message, false, ex.HResult, 0);
        }
    }

    /// <summary>
    /// Removes every managed policy value and returns the UI to not configured.
    /// </summary>
    public UpdateOperationResult Reset()
    {
        // OpenSubKey returns null for a key that does not exist, and DeleteValue ignores a null
        // key, so resetting on a machine with no policy keys still succeeds.
        try
        {
            using RegistryKey? updateKey = Registry.LocalMachine.OpenSubKey(WindowsUpdatePath, true);
            using RegistryKey? automaticKey = Registry.LocalMachine.OpenSubKey(AutomaticUpdatePath, true);
            DeleteManagedValues(updateKey, automaticKey);
            return new UpdateOperationResult(true, "Windows Update server/source policies were reset to Not configured.", false, 0, 0);
        }
        catch (Exception ex)
        {
            return new UpdateOperationResult(false, ex.Message, false, ex.HResult, 0);
        }
    }

    /// <summary>
    /// Checks every field regardless of whether its group is enabled, so a disabled group with
    /// out-of-range data still fails the whole Apply.
    /// </summary>
    private static void Validate(UpdateServerPolicySettings settings)
    {
        // For the WSUS endpoints, only non-blank text is required; the URL format itself is not
        // checked.
        if (settings.IntranetServiceConfigured && (string.IsNullOrWhiteSpace(settings.WsusServer) || string.IsNullOrWhiteSpace(settings.WsusStatusServer)))
        {
            throw new ArgumentException("WSUS update and statistics server URLs are both required.");
        }

        // Each source must be 0 or 1, even when per-class sources are not configured and these
        // values will not be written.
        ValidateSource(settings.FeatureUpdateSource, nameof(settings.FeatureUpdateSource));
        ValidateSource(settings.QualityUpdateSource, nameof(settings.QualityUpdateSource));
        ValidateSource(settings.DriverUpdateSource, nameof(settings.DriverUpdateSource));
        ValidateSource(settings.OtherUpdateSource, nameof(settings.OtherUpdateSource));

        if (settings.ProxyBehavior is < 0 or > 1)
        {
            throw new ArgumentOutOfRangeException(nameof(settings), "Proxy behavior must be 0 or 1.");
        }

        if (settings.TargetGroupConfigured && string.IsNullOrWhiteSpace(settings.TargetGroup))
        {
            throw new ArgumentException("WSUS target group is required when target group policy is configured.");
        }

        ValidateOptionalSwitch(settings.TrustedPublisherPolicy, nameof(settings.TrustedPublisherPolicy), "Trusted publisher policy must be 0 or 1.");
        ValidateOptionalSwitch(settings.DoNotConnectInternetLocationsPolicy, nameof(settings.DoNotConnectInternetLocationsPolicy), "Internet-location policy must be 0 or 1.");

        // With the defaults from Read, 22 passes, but 0 fails even when detection frequency is
        // turned off.
        if (settings.DetectionFrequencyHours is < 1 or > 22)
        {
            throw new ArgumentOutOfRangeException(nameof(settings), "Detection frequency must be 1 to 22 hours.");
        }
    }

    /// <summary>
    /// A null value means the policy stays unset and is always accepted; only a present value is
    /// range-checked.
    /// </summary>
    private static void ValidateOptionalSwitch(int? value, string name, string message)
    {
        // The pattern binds to value.Value, and the && short-circuit keeps .Value from being read
        // when the value is null.
        if (value.HasValue && value.Value is < 0 or > 1)
        {
            throw new ArgumentOutOfRangeException(name, message);
        }
    }

    private static void ValidateSource(int source, string name)
    {
        if (source is < 0 or > 1)
        {
            throw new ArgumentOutOfRangeException(name, "Update source must be 0 for Windows Update or 1 for WSUS.");
        }
    }

    /// <summary>
    /// When intranet service is off, every WSUS-related value is deleted, including the alternate
    /// URL, content-fill and proxy settings, so no stale endpoint stays behind.
    /// </summary>
    private static void WriteIntranetService(RegistryKey update, RegistryKey automatic, UpdateServerPolicySettings settings)
    {
        if (!settings.IntranetServiceConfigured)
        {
            DeleteValue(automatic, "UseWUServer");
            DeleteValue(update, "WUServer");
            DeleteValue(update, "WUStatusServer");
            DeleteValue(update, "UpdateServiceUrlAlternate");
            DeleteValue(update, "FillEmptyContentUrls");
            DeleteValue(update, "DoNotEnforceEnterpriseTLSCertPinningForUpdateDetection");
            DeleteValue(update, "SetProxyBehaviorForUpdateDetection");
            return;
        }

        // The enabling switch goes into the AU key, while the URLs and related options go into the
        // parent key.
        automatic.SetValue("UseWUServer", 1, RegistryValueKind.DWord);
        // Validate has already ensured both URLs are non-blank, so Trim is called on non-null
        // text; surrounding whitespace is stripped before storing.
        update.SetValue("WUServer", settings.WsusServer.Trim(), RegistryValueKind.String);
        update.SetValue("WUStatusServer", settings.WsusStatusServer.Trim(), RegistryValueKind.String);
        // A blank alternate download server removes the value instead of storing an empty string.
        WriteOptionalString(update, "UpdateServiceUrlAlternate", settings.AlternateDownloadServer);
        update.SetValue("FillEmptyContentUrls", settings.FillEmptyContentUrls ? 1 : 0, RegistryValueKind.DWord);
        update.SetValue("DoNotEnforceEnterpriseTLSCertPinningForUpdateDetection", settings.DoNotEnforceEnterpriseTlsPinning ? 1 : 0, RegistryValueKind.DWord);
        update.SetValue("SetProxyBehaviorForUpdateDetection", settings.ProxyBehavior, RegistryValueKind.DWord);
    }

    /// <summary>
    /// Enabling the group writes both the switch and the trimmed name; disabling it removes both.
    /// </summary>
    private static void WriteTargetGroup(RegistryKey update, UpdateServerPolicySettings settings)
    {
        if (!settings.TargetGroupConfigured)
        {
            DeleteValue(update, "TargetGroupEnabled");
            DeleteValue(update, "TargetGroup");
            return;
        }

        update.SetValue("TargetGroupEnabled", 1, RegistryValueKind.DWord);
        update.SetValue("TargetGroup", settings.TargetGroup.Trim(), RegistryValueKind.String);
    }

    /// <summary>
    /// The four per-class values are written only together with UseUpdateClassPolicySource in the
    /// AU key, and all five are removed together.
    /// </summary>
    private static void WriteUpdateClassSource(RegistryKey update, RegistryKey automatic, UpdateServerPolicySettings settings)
    {
        if (!settings.UpdateClassSourceConfigured)
        {
            DeleteValue(automatic, "UseUpdateClassPolicySource");
            DeleteValue(update, "SetPolicyDrivenUpdateSourceForFeatureUpdates");
            DeleteValue(update, "SetPolicyDrivenUpdateSourceForQualityUpdates");
            DeleteValue(update, "SetPolicyDrivenUpdateSourceForDriverUpdates");
            DeleteValue(update, "SetPolicyDrivenUpdateSourceForOtherUpdates");
            return;
        }

        automatic.SetValue("UseUpdateClassPolicySource", 1, RegistryValueKind.DWord);
        update.SetValue("SetPolicyDrivenUpdateSourceForFeatureUpdates", settings.FeatureUpdateSource, RegistryValueKind.DWord);
        update.SetValue("SetPolicyDrivenUpdateSourceForQualityUpdates", settings.QualityUpdateSource, RegistryValueKind.DWord);
        update.SetValue("SetPolicyDrivenUpdateSourceForDriverUpdates", settings.DriverUpdateSource, RegistryValueKind.DWord);
        update.SetValue("SetPolicyDrivenUpdateSourceForOtherUpdates", settings.OtherUpdateSource, RegistryValueKind.DWord);
    }

    /// <summary>
    /// Both values sit in the AU key; hours were already limited to 1 to 22 by Validate.
    /// </summary>
    private static void WriteDetectionFrequency(RegistryKey automatic, UpdateServerPolicySettings settings)
    {
        if (!settings.DetectionFrequencyConfigured)
        {
            DeleteValue(automatic, "DetectionFrequencyEnabled");
            DeleteValue(automatic, "DetectionFrequency");
            return;
        }

        automatic.SetValue("DetectionFrequencyEnabled", 1, RegistryValueKind.DWord);
        automatic.SetValue("DetectionFrequency", settings.DetectionFrequencyHours, RegistryValueKind.DWord);
    }

    /// <summary>
    /// Lists the same 18 values that Read consumes, so after a successful Reset, Read returns every
    /// default.
    /// </summary>
    private static void DeleteManagedValues(RegistryKey? update, RegistryKey? automatic)
    {
        DeleteValue(automatic, "UseWUServer");
        DeleteValue(update, "WUServer");
        DeleteValue(update, "WUStatusServer");
        DeleteValue(update, "UpdateServiceUrlAlternate");
        DeleteValue(update, "FillEmptyContentUrls");
        DeleteValue(update, "DoNotEnforceEnterpriseTLSCertPinningForUpdateDetection");
        DeleteValue(update, "SetProxyBehaviorForUpdateDetection");
        DeleteValue(update, "TargetGroupEnabled");
        DeleteValue(update, "TargetGroup");
        DeleteValue(update, "AcceptTrustedPublisherCerts");
        DeleteValue(update, "DoNotConnectToWindowsUpdateInternetLocations");
        DeleteValue(automatic, "UseUpdateClassPolicySource");
        DeleteValue(update, "SetPolicyDrivenUpdateSourceForFeatureUpdates");
        DeleteValue(update, "SetPolicyDrivenUpdateSourceForQualityUpdates");
        DeleteValue(update, "SetPolicyDrivenUpdateSourceForDriverUpdates");
        DeleteValue(update, "SetPolicyDrivenUpdateSourceForOtherUpdates");
        DeleteValue(automatic, "DetectionFrequencyEnabled");
        DeleteValue(automatic, "DetectionFrequency");
    }

    /// <summary>
    /// Convert.ToInt32 accepts a DWORD or numeric text such as "1"; non-numeric text throws, and
    /// because Read has no try block, that exception reaches its caller.
    /// </summary>
    private static int? ReadInteger(RegistryKey? key, string name) => key?.GetValue(name) is { } value ? Convert.ToInt32(value) : null;

    /// <summary>
    /// An absent key or value reads as an empty string, never null, which Validate then treats as
    /// blank.
    /// </summary>
    private static string ReadString(RegistryKey? key, string name) => key?.GetValue(name)?.ToString() ?? string.Empty;

    /// <summary>
    /// Null, empty or whitespace-only text deletes the value, so clearing a field in the settings
    /// removes the policy.
    /// </summary>
    private static void WriteOptionalString(RegistryKey key, string name, string value)
    {
        if (string.IsNullOrWhiteSpace(value))
        {
            DeleteValue(key, name);
            return;
        }

        key.SetValue(name, value.Trim(), RegistryValueKind.String);
    }

    private static void WriteOptionalInteger(RegistryKey key, string name, int? value)
    {
        if (value.HasValue)
        {
            key.SetValue(name, value.Value, RegistryValueKind.DWord);
        }
        else
        {
            DeleteValue(key, name);
        }
    }

    /// <summary>
    /// Passing throwOnMissingValue as false makes deletion repeatable, and the null-conditional
    /// call makes a missing key a no-op.
    /// </summary>
    private static void DeleteValue(RegistryKey? key, string name) => key?.DeleteValue(name, throwOnMissingValue: false);
}
