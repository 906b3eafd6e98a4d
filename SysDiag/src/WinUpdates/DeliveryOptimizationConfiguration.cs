/*
 * Reads, writes and clears one DWORD policy value under HKEY_LOCAL_MACHINE. Read returns the
 * stored integer or null, Apply validates and then writes or removes the value, and Reset removes
 * it. Apply and Reset turn any exception into a failed UpdateOperationResult carrying the message
 * and HResult, while Read lets exceptions reach the caller.
 */
using System;
using Microsoft.Win32;

namespace WinUpdates
{
    public class DeliveryOptimizationConfiguration
    {
        private const string PolicyPath = @"SOFTWARE\Policies\Microsoft\Windows\DeliveryOptimization";
        private const string DownloadModeName = "DODownloadMode";

        /// <summary>
        /// A missing policy key opens as null, which ReadInteger turns into a null download mode.
        /// </summary>
        public DeliveryOptimizationSettings Read() { using (var key = Registry.LocalMachine.OpenSubKey(PolicyPath)) { return new DeliveryOptimizationSettings(ReadInteger(key, DownloadModeName)); } }

        public UpdateOperationResult Apply(DeliveryOptimizationSettings settings)
        {
            // This check runs before the try block, so a null argument throws instead of returning
            // a failed result.
            ArgumentNullException.ThrowIfNull(settings, nameof(settings));
            try
            {
                // An out-of-range mode, for example 4, throws here and is caught below, so nothing
                // is written.
                Validate(settings.DownloadMode);
                // CreateSubKey opens the key for writing, or creates it first if it is missing.
                using (var key = Registry.LocalMachine.CreateSubKey(PolicyPath, true))
                {
                    if (settings.DownloadMode.HasValue) { key.SetValue(DownloadModeName, settings.DownloadMode.Value, RegistryValueKind.DWord); }
                    else { key.DeleteValue(DownloadModeName, false); }
                    return new UpdateOperationResult(true, "Delivery Optimization download mode saved. Domain or MDM policy can still override it.", false, 0, 0);
                }
            }
            catch (Exception exception) { return new UpdateOperationResult(false, exception.Message, false, exception.HResult, 0); }
        }

        public UpdateOperationResult Reset()
        {
            try
            {
                // OpenSubKey does not create the key, so when it is missing, key is null, the
                // delete is skipped and success is still reported.
                using (var key = Registry.LocalMachine.OpenSubKey(PolicyPath, true)) { key?.DeleteValue(DownloadModeName, false); return new UpdateOperationResult(true, "Delivery Optimization download mode reset to Not configured.", false, 0, 0); }
            }
            catch (Exception exception) { return new UpdateOperationResult(false, exception.Message, false, exception.HResult, 0); }
        }

        private static void Validate(int? downloadMode)
        {
            if (downloadMode == null) { return; }
            // Only 0, 1, 2, 3 and 99 are accepted; null returned on the previous line.
            if (downloadMode == 0 || downloadMode == 1 || downloadMode == 2 || downloadMode == 3 || downloadMode == 99) { return; }
            throw new ArgumentOutOfRangeException(nameof(downloadMode), "Delivery Optimization download mode must be Not configured, 0, 1, 2, 3, or 99.");
        }

        /// <summary>
        /// Convert.ToInt32 converts whatever object the registry returns, so a stored value that
        /// cannot convert throws here.
        /// </summary>
        private static int? ReadInteger(RegistryKey key, string name) { var value = key?.GetValue(name); return value == null ? null : Convert.ToInt32(value); }
    }
}
