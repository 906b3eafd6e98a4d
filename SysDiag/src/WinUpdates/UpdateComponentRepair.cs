/*
 * Resets the Windows Update cache by stopping four services, renaming the SoftwareDistribution and
 * catroot2 folders to timestamped backups, and then trying to restart the required services,
 * logging one line per step. Service state is read and changed through WMI Win32_Service objects.
 * Exceptions from the stop and rename phases are caught rather than thrown, so the restart in
 * finally still runs. The failure is then reported in the returned UpdateOperationResult along
 * with the collected messages.
 */
using System.Diagnostics;
using System.Management;

namespace WinUpdates;

public class UpdateComponentRepair
{
    /// <summary>
    /// Services are stopped in this array order; the first one that fails aborts the remaining
    /// stops and both folder renames.
    /// </summary>
    private static readonly string[] StopOrder = ["usosvc", "wuauserv", "bits", "cryptsvc"];

    public UpdateOperationResult ResetUpdateCache()
    {
        var messages = new List<string>();
        Exception? failure = null;
        try
        {
            foreach (var service in StopOrder) StopService(service, messages);
            // The folders are renamed only after every service has stopped; if the first rename
            // throws, catroot2 is left untouched.
            RenameUpdateCacheFolder(Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.Windows),
                "SoftwareDistribution"), messages);
            RenameUpdateCacheFolder(Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.Windows),
                "System32", "catroot2"), messages);
        }
        catch (Exception exception)
        {
            failure = exception;
        }
        finally
        {
            // StartRequiredServices catches its own exceptions, so it cannot replace the failure
            // captured above.
            StartRequiredServices(messages);
        }

        if (failure is not null)
        {
            // A newline separator is added only when messages exist, then the exception text
            // follows; the exception's HResult is passed through.
            return new UpdateOperationResult(false,
                "Windows Update cache reset failed.\n" + string.Join("\n", messages) +
                (messages.Count == 0 ? string.Empty : "\n") + failure.Message,
                false, failure.HResult, 0);
        }
        return new UpdateOperationResult(true,
            "Windows Update cache reset completed.\n" + string.Join("\n", messages),
            false, 0, 0);
    }

    private static void StopService(string serviceName, List<string> messages)
    {
        using var service = GetService(serviceName);
        // A missing State counts as "Unknown", so the stop request is still sent.
        var state = service["State"]?.ToString() ?? "Unknown";
        if (state.Equals("Stopped", StringComparison.OrdinalIgnoreCase))
        {
            messages.Add($"{serviceName}: already stopped.");
            return;
        }
        var result = Convert.ToUInt32(service.InvokeMethod("StopService", null));
        // Codes 0 and 10 are accepted and followed by a wait of up to 30 seconds; any other code
        // throws and ends the reset.
        if (result is 0 or 10)
        {
            WaitForState(service, serviceName, "Stopped", TimeSpan.FromSeconds(30));
            messages.Add($"{serviceName}: stopped.");
            return;
        }
        throw new UpdateServiceException(serviceName, $"Could not stop the service. Result code: {result}.");
    }

    private static void StartRequiredServices(List<string> messages)
    {
        try
        {
            var services = new UpdateServices();
            services.EnsureRunning();
            foreach (var service in services.Services)
            {
                // Produces lines such as "bits: Running (started)." or "wuauserv: Running
                // (started) (enabled).".
                messages.Add($"{service.Name}: {service.State}" +
                    (service.Started ? " (started)" : string.Empty) +
                    (service.StartModeChanged ? " (enabled)" : string.Empty) + ".");
            }
        }
        catch (Exception exception)
        {
            messages.Add("Could not start all required update services: " + exception.Message);
        }
    }

    private static void RenameUpdateCacheFolder(string path, List<string> messages)
    {
        if (!Directory.Exists(path))
        {
            messages.Add(path + ": not found.");
            return;
        }
        var backup = CreateBackupPath(path);
        // Directory.Move renames within the same parent; a folder still in use throws here and is
        // caught by ResetUpdateCache.
        Directory.Move(path, backup);
        messages.Add($"{path}: renamed to {backup}.");
    }

    private static string CreateBackupPath(string path)
    {
        var parent = Path.GetDirectoryName(path)
            ?? throw new InvalidOperationException("Unable to read parent folder for " + path + ".");
        var name = Path.GetFileName(path);
        // The local-time stamp has one-second resolution; collisions get ".1" through ".99"
        // suffixes before giving up.
        var stamp = DateTime.Now.ToString("yyyyMMdd-HHmmss");
        for (var attempt = 0; attempt < 100; attempt++)
        {
            var candidate = Path.Combine(parent,
                $"{name}.SysDiagBackup.{stamp}{(attempt == 0 ? string.Empty : $".{attempt}")}");
            if (!Directory.Exists(candidate)) return candidate;
        }
        throw new IOException("Could not create a unique backup name for " + path + ".");
    }

    private static ManagementObject GetService(string name)
    {
        // Backslashes and single quotes are escaped so the name stays inside the WQL string
        // literal.
        var escapedName = name.Replace("\\", "\\\\").Replace("'", "\\'");
        using var searcher = new ManagementObjectSearcher(
            $"SELECT * FROM Win32_Service WHERE Name = '{escapedName}'");
        using var collection = searcher.Get();
        // The first match is returned; the searcher and result collection are disposed here, while
        // the caller disposes the returned object.
        foreach (ManagementObject service in collection) return service;
        throw new UpdateServiceException(name, "The service is not installed.");
    }

    private static void WaitForState(ManagementObject service, string serviceName,
        string expectedState, TimeSpan timeout)
    {
        var timer = Stopwatch.StartNew();
        while (timer.Elapsed < timeout)
        {
            // Get re-reads the WMI instance; without it State would remain the cached value.
            // Polling every 250 ms gives about 120 checks in 30 seconds.
            service.Get();
            if ((service["State"]?.ToString() ?? "Unknown")
                .Equals(expectedState, StringComparison.OrdinalIgnoreCase)) return;
            Thread.Sleep(250);
        }
        throw new UpdateServiceException(serviceName, $"The service did not reach {expectedState}.");
    }
}
